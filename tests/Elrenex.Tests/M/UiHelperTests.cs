using System;
using System.Globalization;
using Elrenex._App.Features.CLIENT;
using Xunit;

namespace Elrenex.Tests.M
{
    public sealed class UiHelperTests
    {
        // J105: the "time ago" text of notifications, from unix seconds and from a date string.
        [Fact]
        public void TimeSinceTextNamesTheLargestWholeUnit()
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Assert.Equal("just now", TimeFormatter.FormatTimeSince(now));
            Assert.Equal("1h", TimeFormatter.FormatTimeSince(now - 90 * 60));
            Assert.Equal("2w", TimeFormatter.FormatTimeSince(now - 15 * 86400));
            var longAgo = DateTime.UtcNow.AddDays(-400).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.Equal("1y", TimeFormatter.FormatTimeSince(longAgo));
            Assert.Equal("Unknown time", TimeFormatter.FormatTimeSince("not a date"));
        }
    }
}
