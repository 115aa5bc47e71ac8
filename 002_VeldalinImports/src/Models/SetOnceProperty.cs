/*
 * Computes a value lazily. The first read of Value calls the supplied function and caches the
 * result, even null; if that call throws, nothing is cached and the next read tries again.
 */
using System;

namespace Veldalin.Imports.Models
{
    public class SetOnceProperty<T>
    {
        private T _value;
        private bool _hasValue;
        private readonly Func<T> _setMethod;

        public SetOnceProperty(Func<T> setMethod)
        {
            _setMethod = setMethod;
        }

        public T Value
        {
            get
            {
                if (_hasValue) return _value;
                _value = _setMethod();
                _hasValue = true;
                return _value;
            }
        }
    }
}
