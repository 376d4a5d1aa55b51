/*
 * Checks how ErrorMemoryItem splits one error memory line into timestamp, code, source and texts,
 * and how it turns times in 1970 into uptime. It also lists which lines it refuses with
 * ArgumentException, and how a Source filter, passed in or set later, drives IsVisible, both on a
 * single item and through ErrorMemoryViewItem.
 */
using System;
using Generics.Utils;
using Xunit;

namespace VCIConfig.Tests
{
    // One line of the adapter's error memory: a 26-character timestamp, a space, the code and an
    // optional text.
    public class ErrorMemoryItemTests
    {
        [Fact]
        public void LineGivesTimeCodeSourceAndTexts()
        {
            // The timestamp keeps its first 19 characters and drops the fraction of a second;
            // after the next space come the code "1001" and the text.
            var item = new ErrorMemoryItem("2024-03-01 10:20:30.123456 1001 supply voltage low");

            Assert.Equal("2024-03-01 10:20:30", item.Timestamp);
            Assert.Equal("1001", item.ErrorCode);
            Assert.Equal(ErrorMemoryItem.Source.Warning, item.ErrorSource);
            // The program's own text for the code wins over the line's.
            Assert.Equal("Warning 1001", item.ErrorDescription);
            Assert.Equal("The device logged the warning 1001.", item.ErrorExplanation);
            Assert.Equal("supply voltage low", item.ErrorOriginalDescription);
        }

        [Fact]
        public void CodeWithoutProgramTextKeepsTheLineText()
        {
            // 4711 has no program text, so the line's own text becomes the description and the
            // explanation falls back to a fixed message.
            var item = new ErrorMemoryItem("2024-03-01 10:20:30.123456 4711 sensor fault");

            Assert.Equal(ErrorMemoryItem.Source.Error, item.ErrorSource);
            Assert.Equal("sensor fault", item.ErrorDescription);
            Assert.Equal("<No explanation available>", item.ErrorExplanation);

            var bare = new ErrorMemoryItem("2024-03-01 10:20:30.123456 7");
            // A code shorter than four digits is padded with zeros, turning "7" into "0007"; with
            // no text, the description equals the original description.
            Assert.Equal("0007", bare.ErrorCode);
            Assert.Equal(bare.ErrorDescription, bare.ErrorOriginalDescription);
        }

        // An adapter without clock counts from 1970: only the uptime is shown, hours not folded
        // into days.
        [Fact]
        public void TimeFrom1970IsUptime()
        {
            var item = new ErrorMemoryItem("1970-01-02 03:04:05.000000 1010");

            // 1970-01-02 03:04:05 is 1 day, 3 h, 4 min and 5 s from the start of the count, shown
            // as 24 + 3 = 27 hours.
            Assert.Equal("27h 4m 5s", item.Uptime);
            Assert.Equal(19, item.Timestamp.Length);
            // The timestamp becomes 19 spaces, so its column keeps its width.
            Assert.Equal("", item.Timestamp.Trim());
            Assert.Equal(ErrorMemoryItem.Source.Power, item.ErrorSource);
        }

        /// <summary>
        /// Refused, in order: an empty line, a missing code, month 13, two spaces before the code,
        /// and a code containing a letter.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("2024-03-01 10:20:30.123456 ")]
        [InlineData("2024-13-01 10:20:30.123456 1001")]
        [InlineData("2024-03-01 10:20:30.123456  1001 text")]
        [InlineData("2024-03-01 10:20:30.123456 E100 text")]
        public void MalformedLineIsRejected(string line)
        {
            Assert.Throws<ArgumentException>(() => new ErrorMemoryItem(line));
        }

        [Fact]
        public void FilterShowsTheItemsOfItsSources()
        {
            // The item is built with only Error in its filter, so a Warning stays hidden until
            // Warning joins the filter.
            var item = new ErrorMemoryItem("2024-03-01 10:20:30.123456 1001", ErrorMemoryItem.Source.Error);
            Assert.False(item.IsVisible);

            item.ErrorFilter = ErrorMemoryItem.Source.Warning | ErrorMemoryItem.Source.Error;
            Assert.True(item.IsVisible);
        }

        // The error memory page's filter menu: hiding a source hides its rows; the last source
        // left cannot be dropped.
        [Fact]
        public void PageFilterHidesASourceButKeepsTheLastOne()
        {
            var page = new ErrorMemoryViewItem();
            var powerUp = new ErrorMemoryItem("2024-03-01 10:20:30.123456 1010 Power up", page.ErrorFilter);
            page.ErrorMemoryItems.Add(powerUp);

            // ApplyErrorFilter returns whether the change was taken, and hiding Power hides the
            // power-up row at once.
            Assert.True(page.ApplyErrorFilter(ErrorMemoryItem.Source.Power, false));
            Assert.False(powerUp.IsVisible);
            page.ApplyErrorFilter(ErrorMemoryItem.Source.Warning, false);
            // With Power and Warning off, Error is the last source left, so dropping it is refused
            // and the filter stays Error alone.
            Assert.False(page.ApplyErrorFilter(ErrorMemoryItem.Source.Error, false));
            Assert.Equal(ErrorMemoryItem.Source.Error, page.ErrorFilter);
            Assert.True(page.ApplyErrorFilter(ErrorMemoryItem.Source.Power, true));
            Assert.True(powerUp.IsVisible);
        }
    }
}
