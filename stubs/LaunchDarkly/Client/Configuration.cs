// Stand-in for the LaunchDarkly client SDK: the client's configuration.
namespace LaunchDarkly.Sdk.Client
{
    public sealed class Configuration
    {
        internal Configuration()
        {
        }

        public static ConfigurationBuilder Builder(string mobileKey)
        {
            return new ConfigurationBuilder();
        }
    }
}
