// Stand-in for the LaunchDarkly client SDK: builds a single context from a key and attributes.
namespace LaunchDarkly.Sdk
{
    public sealed class ContextBuilder
    {
        internal ContextBuilder()
        {
        }

        /// <summary>
        /// The setters here discard their values, whereas LaunchDarkly's built context carries
        /// them.
        /// </summary>
        public ContextBuilder Set(string attributeName, string value)
        {
            return this;
        }

        public ContextBuilder Set(string attributeName, int value)
        {
            return this;
        }

        public ContextBuilder Set(string attributeName, long value)
        {
            return this;
        }

        public ContextBuilder Anonymous(bool anonymous)
        {
            return this;
        }

        public ContextBuilder Kind(ContextKind kind)
        {
            return this;
        }

        public Context Build()
        {
            return new Context();
        }
    }
}
