// Stand-in for the LaunchDarkly client SDK: LdClient. There is no flag service to reach, so Init
// and Identify return at once and every flag answers the caller's default value.
using System;

namespace LaunchDarkly.Sdk.Client
{
    public sealed class LdClient : IDisposable
    {
        private LdClient(Configuration configuration, Context context)
        {
            Configuration = configuration;
            Context = context;
        }

        internal Configuration Configuration { get; }

        internal Context Context { get; private set; }

        public static LdClient Init(Configuration configuration, Context context, TimeSpan maxWaitTime)
        {
            return new LdClient(configuration, context);
        }

        /// <summary>
        /// Replaces the context that flags are evaluated for.
        /// </summary>
        public void Identify(Context context, TimeSpan maxWaitTime)
        {
            Context = context;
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
