// Stand-in for the LaunchDarkly client SDK: the client's configuration.
namespace LaunchDarkly.Sdk.Client
{
    public sealed class Configuration
    {
        internal Configuration(string mobileKey, bool offline)
        {
            MobileKey = mobileKey;
            Offline = offline;
        }

        internal string MobileKey { get; }

        internal bool Offline { get; }

        public static ConfigurationBuilder Builder(string mobileKey)
        {
            return new ConfigurationBuilder(mobileKey);
        }
    }
}
