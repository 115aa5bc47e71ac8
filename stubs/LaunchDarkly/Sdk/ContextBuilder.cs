// Stand-in for the LaunchDarkly client SDK: builds a single context from a key and attributes.
using System.Collections.Generic;

namespace LaunchDarkly.Sdk
{
    public sealed class ContextBuilder
    {
        private readonly string _key;
        private readonly Dictionary<string, object> _attributes = new Dictionary<string, object>();
        private ContextKind _kind = ContextKind.Default;
        private bool _anonymous;

        internal ContextBuilder(string key)
        {
            _key = key;
        }

        public ContextBuilder Set(string attributeName, string value)
        {
            _attributes[attributeName] = value;
            return this;
        }

        public ContextBuilder Set(string attributeName, int value)
        {
            _attributes[attributeName] = value;
            return this;
        }

        public ContextBuilder Set(string attributeName, long value)
        {
            _attributes[attributeName] = value;
            return this;
        }

        public ContextBuilder Anonymous(bool anonymous)
        {
            _anonymous = anonymous;
            return this;
        }

        public ContextBuilder Kind(ContextKind kind)
        {
            _kind = kind;
            return this;
        }

        public Context Build()
        {
            return new Context(_kind, _key, _anonymous, new Dictionary<string, object>(_attributes), new Context[0]);
        }
    }
}
