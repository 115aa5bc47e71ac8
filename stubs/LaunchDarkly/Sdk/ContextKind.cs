// Stand-in for the LaunchDarkly client SDK: the kind of a context, such as "user" or "product".
namespace LaunchDarkly.Sdk
{
    public sealed class ContextKind
    {
        private ContextKind(string name)
        {
            Name = name;
        }

        internal static ContextKind Default { get; } = new ContextKind("user");

        internal string Name { get; }

        public static ContextKind Of(string name)
        {
            return new ContextKind(name);
        }
    }
}
