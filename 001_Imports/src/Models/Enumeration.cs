/*
 * Base types for class-based enumerations that pair a fixed value with a display name, both set
 * once by the constructor; the non-generic form uses int values.
 */
namespace Imports.Models {
    public abstract class Enumeration<T> {
        protected Enumeration(T value, string name) {
            Value = value;
            Name = name;
        }

        #region Public Properties...

        public T Value { get; }

        public string Name { get; }

        #endregion Public Properties...
    }

    public abstract class Enumeration : Enumeration<int> {
        protected Enumeration(int value, string name) : base(value, name) {
        }
    }
}
