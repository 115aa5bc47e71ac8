// Stand-in for the LaunchDarkly client SDK: the evaluation context (who is asking), a single
// context or several together. It keeps none of its contents, as no flag depends on them.
namespace LaunchDarkly.Sdk
{
    public sealed class Context
    {
        internal Context()
        {
        }

        public static ContextBuilder Builder(string key)
        {
            return new ContextBuilder();
        }

        public static ContextMultiBuilder MultiBuilder()
        {
            return new ContextMultiBuilder();
        }
    }
}
