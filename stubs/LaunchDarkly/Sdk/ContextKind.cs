// Stand-in for the LaunchDarkly client SDK: the kind of a context, such as "user" or "product".
namespace LaunchDarkly.Sdk
{
    public sealed class ContextKind
    {
        private ContextKind()
        {
        }

        public static ContextKind Of(string name)
        {
            return new ContextKind();
        }
    }
}
