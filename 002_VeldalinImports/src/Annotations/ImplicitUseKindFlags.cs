using System;

#pragma warning disable 1591

namespace Veldalin.Imports.Annotations
{
    /// <summary>
    /// Indicates the type of member that should be marked as implicitly used.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default equals 7, the combination of Access, Assign and
        /// InstantiatedWithFixedConstructorSignature. It leaves out
        /// InstantiatedNoFixedConstructorSignature (8). It is declared before its operands, which
        /// C# allows for constants.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        /// Indicates implicit access to the member.
        /// </summary>
        Access = 1,

        /// <summary>
        /// Indicates implicit assignment to the member.
        /// </summary>
        Assign = 2,

        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature.
        /// That means any unused constructor parameters will not be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        /// Indicates implicit instantiation of a type.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }
}
