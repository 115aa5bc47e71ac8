// Stand-in for the LaunchDarkly client SDK: builds one context out of several of other kinds.
namespace LaunchDarkly.Sdk
{
    public sealed class ContextMultiBuilder
    {
        internal ContextMultiBuilder()
        {
        }

        public ContextMultiBuilder Add(Context context)
        {
            return this;
        }

        public Context Build()
        {
            return new Context();
        }
    }
}
