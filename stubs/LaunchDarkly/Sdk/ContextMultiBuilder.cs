// Stand-in for the LaunchDarkly client SDK: builds one context out of several of other kinds.
using System.Collections.Generic;

namespace LaunchDarkly.Sdk
{
    public sealed class ContextMultiBuilder
    {
        private readonly List<Context> _contexts = new List<Context>();

        internal ContextMultiBuilder()
        {
        }

        public ContextMultiBuilder Add(Context context)
        {
            _contexts.Add(context);
            return this;
        }

        public Context Build()
        {
            return new Context(ContextKind.Of("multi"), null, false, new Dictionary<string, object>(), _contexts.ToArray());
        }
    }
}
