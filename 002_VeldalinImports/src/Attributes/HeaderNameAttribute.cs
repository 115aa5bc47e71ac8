/*
 * Attribute carrying a column header name, a column index and a Color; the two-argument
 * constructor defaults Color to Green. ColumnIndex is nullable, but both constructors always set
 * it.
 */
using System;
namespace Veldalin.Imports.Attributes
{
    public class HeaderNameAttribute : Attribute
    {

        public HeaderNameAttribute(string name, Color color, int columnIndex)
        {
            Name = name;
            ColumnIndex = columnIndex;
            Color = color;
        }

        public HeaderNameAttribute(string name, int columnIndex)
        {
            Name = name;
            ColumnIndex = columnIndex;
            Color = Attributes.Color.Green;
        }

        public string Name { get; }
        public int? ColumnIndex { get; }
        public Color Color { get; }
    }
}
