// Stand-in for the LaunchDarkly client SDK: LdClient. There is no flag service to reach, so Init
// reads the flag values from a JSON file (launchdarkly-flags.json beside the program, or the file
// named by LAUNCHDARKLY_FLAGS), Identify returns at once, and a flag the file does not hold answers
// the caller's default value.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace LaunchDarkly.Sdk.Client
{
    public sealed class LdClient : IDisposable
    {
        private const string FlagsPathVariable = "LAUNCHDARKLY_FLAGS";
        private const string FlagsFileName = "launchdarkly-flags.json";

        private readonly Dictionary<string, bool> _flags;

        private LdClient(Dictionary<string, bool> flags)
        {
            _flags = flags ?? new Dictionary<string, bool>();
        }

        public static LdClient Init(Configuration configuration, Context context, TimeSpan maxWaitTime)
        {
            var named = Environment.GetEnvironmentVariable(FlagsPathVariable);
            var path = string.IsNullOrWhiteSpace(named) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FlagsFileName) : named;
            return new LdClient(File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, bool>>(File.ReadAllText(path)) : null);
        }

        public void Identify(Context context, TimeSpan maxWaitTime)
        {
        }

        public bool BoolVariation(string key, bool defaultValue = false)
        {
            return _flags.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public void Dispose()
        {
        }
    }
}
