// Stand-in for the LaunchDarkly client SDK: LdClient. There is no flag service to reach, so Init
// and Identify return at once and every flag answers the caller's default value.
using System;

namespace LaunchDarkly.Sdk.Client
{
    public sealed class LdClient : IDisposable
    {
        private LdClient()
        {
        }

        public static LdClient Init(Configuration configuration, Context context, TimeSpan maxWaitTime)
        {
            return new LdClient();
        }

        public void Identify(Context context, TimeSpan maxWaitTime)
        {
        }

        public bool BoolVariation(string key, bool defaultValue = false)
        {
            return defaultValue;
        }

        public void Dispose()
        {
        }
    }
}
