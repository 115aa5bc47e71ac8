/*
 * Orders strings naturally by splitting each into runs of digits and runs of non-digits and
 * comparing the runs pairwise. Digit runs compare by numeric value and other runs by
 * string.CompareTo, and the first unequal pair decides the result. Arguments that are not both
 * strings compare as equal.
 */
namespace Imports.Utilities;

using System;
using System.Collections.Generic;

public class AlphanumComparator<T> : IComparer<T>
{
    #region Enums

    private enum ChunkType { Alphanumeric, Numeric }

    #endregion // Enums

    #region Methods

    /// <summary>
    /// True when ch is the same kind as otherCh, both digits or both non-digits, so that ch can
    /// extend the run that began with otherCh.
    /// </summary>
    private static bool _InChunk(char ch, char otherCh)
    {
        var type = ChunkType.Alphanumeric;

        if (char.IsDigit(otherCh))
        {
            type = ChunkType.Numeric;
        }

        return !(type == ChunkType.Alphanumeric && char.IsDigit(ch) || type == ChunkType.Numeric && !char.IsDigit(ch));
    }

    public int Compare(T x, T y)
    {
        if (x is not string s1 || y is not string s2) return 0;

        int thisMarker = 0;
        int thatMarker = 0;

        while (thisMarker < s1.Length || thatMarker < s2.Length)
        {
            // A string that runs out of chunks first sorts before the other: "a" against "a1"
            // returns -1 after the equal "a" chunks.
            if (thisMarker >= s1.Length) return -1;
            if (thatMarker >= s2.Length) return 1;

            char thisCh = s1[thisMarker];
            char thatCh = s2[thatMarker];

            System.Text.StringBuilder thisChunk = new();
            System.Text.StringBuilder thatChunk = new();

            while (thisMarker < s1.Length)
            {
                if (thisChunk.Length == 0 || _InChunk(thisCh, thisChunk[0]))
                {
                    thisChunk.Append(thisCh);
                    thisMarker++;

                    if (thisMarker < s1.Length)
                    {
                        thisCh = s1[thisMarker];
                    }
                }
                else
                {
                    break;
                }
            }

            while (thatMarker < s2.Length)
            {
                if (thatChunk.Length == 0 || _InChunk(thatCh, thatChunk[0]))
                {
                    thatChunk.Append(thatCh);
                    thatMarker++;

                    if (thatMarker < s2.Length)
                    {
                        thatCh = s2[thatMarker];
                    }
                }
                else
                {
                    break;
                }
            }

            int result = 0;
            // If both chunks contain numeric characters, sort them numerically

            if (char.IsDigit(thisChunk[0]) && char.IsDigit(thatChunk[0]))
            {
                // A digit run too long for UInt64 makes Convert.ToUInt64 throw OverflowException.
                // Leading zeros are dropped, so "007" and "7" compare equal and the comparison
                // moves on.
                var thisNumericChunk = Convert.ToUInt64(thisChunk.ToString());
                var thatNumericChunk = Convert.ToUInt64(thatChunk.ToString());

                // For example, "file9" against "file10" gives equal "file" chunks, then 9 < 10
                // yields -1, although plain string order would put "file10" first.
                if (thisNumericChunk < thatNumericChunk)
                {
                    result = -1;
                }

                if (thisNumericChunk > thatNumericChunk)
                {
                    result = 1;
                }
            }
            else
            {
                result = thisChunk.ToString().CompareTo(thatChunk.ToString());
            }

            if (result != 0)
            {
                return result;
            }
        }

        return 0;
    }

    #endregion // Methods
}
