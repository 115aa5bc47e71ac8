using System;

namespace Veldalin.Imports.Annotations
{
    /// <summary>
    /// Defines the way a collection element is accessed.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>
        /// The flags combine by bitwise OR. None is 0, so it cannot be tested with HasFlag.
        /// </summary>
        None = 0,

        /// <summary>
        /// Method only reads the collection contents.
        /// </summary>
        Read = 1,

        /// <summary>
        /// Method can change the collection contents.
        /// </summary>
        ModifyExistingContent = 2,

        /// <summary>
        /// Method can insert new elements into the collection.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4,
    }
}
