// Stand-in for the LaunchDarkly client SDK: builds a Configuration.
namespace LaunchDarkly.Sdk.Client
{
    public sealed class ConfigurationBuilder
    {
        private readonly string _mobileKey;
        private bool _offline;

        internal ConfigurationBuilder(string mobileKey)
        {
            _mobileKey = mobileKey;
        }

        public ConfigurationBuilder Offline(bool offline)
        {
            _offline = offline;
            return this;
        }

        public Configuration Build()
        {
            return new Configuration(_mobileKey, _offline);
        }
    }
}
