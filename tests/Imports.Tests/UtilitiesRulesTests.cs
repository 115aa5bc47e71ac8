/*
 * Pins the helper rules that imports depend on: yes/no text read as bools, schedule dates placed
 * in a project's time zone and formatted back, and rows cut into upload batches. Each case calls
 * one helper directly and compares its result with a value worked out by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veldalin.Utilities.Extensions;
using Veldalin.Utilities.Helpers;
using Xunit;

namespace Imports.Tests
{
    /// <summary>
    /// The rules of 003 that the import jobs rest on: yes/no columns (vendor import), the
    /// schedule's dates in the project's time zone, and the batches the uploaders send.
    /// </summary>
    public class UtilitiesRulesTests
    {
        [Theory]
        [InlineData("Yes", true)]
        [InlineData(" n ", false)]
        [InlineData("TRUE", true)]
        [InlineData("maybe", false)]
        [InlineData("", false)]
        public void ParseToBoolOrDefault_ReadsYesNoAndFallsBackToFalse(string text, bool expected)
        {
            // The text is trimmed and case is ignored; yes and true words give true, and anything
            // else, including empty text, gives false.
            Assert.Equal(expected, text.ParseToBoolOrDefault());
        }

        [Fact]
        public void ParseToBool_RefusesTextThatIsNoBool()
        {
            // The strict parser throws FormatException on text that is not a bool.
            Assert.Throws<FormatException>(() => StringHelper.ParseToBool("perhaps"));
        }

        [Fact]
        public void ConvertDateTime_PlacesAPlainDateInTheProjectTimeZone()
        {
            DateTimeOffset? winter = DateTimeOffsetHelper.ConvertDateTime("01/15/2024 08:00", "America/New_York");
            DateTimeOffset? withOffset = DateTimeOffsetHelper.ConvertDateTime("01/15/2024 08:00 +02:00", "America/New_York");

            // Text with no offset is read as local time in the project's zone, which is UTC-5 in
            // winter.
            Assert.Equal(new DateTimeOffset(2024, 1, 15, 8, 0, 0, TimeSpan.FromHours(-5)), winter);
            // An offset written in the text is kept rather than replaced.
            Assert.Equal(TimeSpan.FromHours(2), withOffset.Value.Offset);
            // Formatting goes the other way: 10:00 UTC shows as 05:00 -05:00.
            Assert.Equal("01/15/2024 05:00 -05:00", DateTimeOffsetHelper.ToString(new DateTimeOffset(2024, 1, 15, 10, 0, 0, TimeSpan.Zero), "America/New_York"));
            Assert.Null(DateTimeOffsetHelper.ConvertDateTime("not a date", "America/New_York"));
            // An unknown zone falls back to the machine's local offset for the parsed time.
            Assert.Equal(new DateTimeOffset(new DateTime(2024, 1, 15, 8, 0, 0)), DateTimeOffsetHelper.ConvertDateTime("01/15/2024 08:00", "Nowhere/Unknown"));
        }

        [Fact]
        public void Chunk_SplitsIntoBatchesOfTheGivenSizeKeepingOrder()
        {
            IList<int> rows = Enumerable.Range(1, 53).ToList();

            List<IList<int>> batches = rows.Chunk(25).ToList();

            // 53 rows in batches of 25 give 25 + 25 + 3.
            Assert.Equal(new[] { 25, 25, 3 }, batches.Select(b => b.Count));
            Assert.Equal(rows, batches.SelectMany(b => b));
        }
    }
}
