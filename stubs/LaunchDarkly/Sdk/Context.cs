// Stand-in for the LaunchDarkly client SDK: the evaluation context (who is asking), a single
// context or several together. Its contents change no flag, as there is no flag service.
using System.Collections.Generic;

namespace LaunchDarkly.Sdk
{
    public sealed class Context
    {
        internal Context(ContextKind kind, string key, bool anonymous, IReadOnlyDictionary<string, object> attributes, IReadOnlyList<Context> contexts)
        {
            Kind = kind;
            Key = key;
            Anonymous = anonymous;
            Attributes = attributes;
            Contexts = contexts;
        }

        internal ContextKind Kind { get; }

        internal string Key { get; }

        internal bool Anonymous { get; }

        internal IReadOnlyDictionary<string, object> Attributes { get; }

        // The single contexts of a multi-context; empty for a single one.
        internal IReadOnlyList<Context> Contexts { get; }

        public static ContextBuilder Builder(string key)
        {
            return new ContextBuilder(key);
        }

        public static ContextMultiBuilder MultiBuilder()
        {
            return new ContextMultiBuilder();
        }
    }
}
