using System;

namespace Veldalin.Imports.Attributes.Converters
{
    /// <summary>
    /// Marks a property whose CSV column needs its own conversion; CsvMap hands the attribute to
    /// CsvHelper as the column's type converter, so a subclass must also implement
    /// CsvHelper.TypeConversion.ITypeConverter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class ConverterAttribute : Attribute
    {
    }
}
