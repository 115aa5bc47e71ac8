// Stand-in for the LaunchDarkly client SDK: builds a Configuration.
namespace LaunchDarkly.Sdk.Client
{
    public sealed class ConfigurationBuilder
    {
        internal ConfigurationBuilder()
        {
        }

        public ConfigurationBuilder Offline(bool offline)
        {
            return this;
        }

        public Configuration Build()
        {
            return new Configuration();
        }
    }
}
