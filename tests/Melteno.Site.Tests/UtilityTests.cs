/*
 * Checks the date helpers in DateTimeManager, the Encryption class and the site's cookie handling.
 * Date arithmetic is traced from one start moment, and week numbers are taken at year boundaries.
 * The encryption tests round-trip a string, try a wrong key and feed it broken cipher text.
 */
namespace Melteno.Site.Tests
{
    using System;
    using melteno.Site.Managers;
    using Melteno.Site.Managers;
    using Xunit;

    public class UtilityTests
    {
        [Fact]
        public void CountsAndAddsDateIntervals()
        {
            var start = new DateTime(2026, 1, 1);
            // The end lies 60 days and 6 hours after the start, and the counts below follow from
            // that gap.
            var end = new DateTime(2026, 3, 2, 6, 0, 0);

            // Partial days are dropped: 60 whole days despite the 6 extra hours.
            Assert.Equal(60, DateTimeManager.DateDiff(DateTimeManager.Interval.Day, start, end));
            // Hours keep the remainder: 60 × 24 + 6 = 1446.
            Assert.Equal(1446, DateTimeManager.DateDiff(DateTimeManager.Interval.Hour, start, end));
            // Only whole weeks count: 60 / 7 is 8, with 4 days left over.
            Assert.Equal(8, DateTimeManager.DateDiff(DateTimeManager.Interval.Week, start, end));
            Assert.Equal(2, DateTimeManager.DateDiff(DateTimeManager.Interval.Month, start, end));
            // Swapping the arguments gives a negative count rather than an absolute one.
            Assert.Equal(-60, DateTimeManager.DateDiff(DateTimeManager.Interval.Day, end, start));
            Assert.Equal(2500, DateTimeManager.DateDiff(DateTimeManager.Interval.Miliseconds, start, start.AddMilliseconds(2500)));
            // Two quarters add six months to the start.
            Assert.Equal(new DateTime(2026, 7, 1), DateTimeManager.DateAdd(start, DateTimeManager.Interval.Quarter, 2));
            // A negative amount moves backwards, here by 2 × 7 = 14 days.
            Assert.Equal(new DateTime(2025, 12, 18), DateTimeManager.DateAdd(start, DateTimeManager.Interval.Week, -2));
            Assert.Equal(new DateTime(1, 1, 1), DateTimeManager.DateAdd(start, DateTimeManager.Interval.Miliseconds, 5));
        }

        [Fact]
        public void WeeksCrossYearEnds()
        {
            // Days near a year boundary are expected to take the week number of the neighbouring
            // year, as in ISO week numbering. So a year's first day can fall in week 53 and a
            // year's last days in week 1.
            Assert.Equal(53, DateTimeManager.GetWeek(new DateTime(2021, 1, 1)));
            Assert.Equal(53, DateTimeManager.GetWeek(new DateTime(2020, 12, 31)));
            Assert.Equal(1, DateTimeManager.GetWeek(new DateTime(2024, 12, 30)));
            Assert.Equal(1, DateTimeManager.GetWeek(new DateTime(2026, 1, 1)));
            Assert.Equal(50, DateTimeManager.GetWeek(new DateTime(2026, 12, 13)));
        }

        [Fact]
        public void ParsesDatesWithTheirDashForms()
        {
            // Both year-first and day-first orders with dashes are accepted; an impossible day,
            // plain words and an empty string all give null instead of throwing.
            Assert.Equal(new DateTime(2026, 12, 3), DateTimeManager.Parse("2026-12-03"));
            Assert.Equal(new DateTime(2026, 12, 13), DateTimeManager.Parse("13-12-2026"));
            Assert.Null(DateTimeManager.Parse("31-02-2026"));
            Assert.Null(DateTimeManager.Parse("soon"));
            Assert.Null(DateTimeManager.Parse(""));
        }

        [Fact]
        public void EncryptsAndDecryptsWithTheKey()
        {
            var encryption = new Encryption("secret");
            // The plain text holds angle brackets, spaces and an at sign, so more than letters
            // must survive the round trip.
            var encrypted = encryption.Encrypt("Ann <ann@example.com>");

            Assert.NotEqual("Ann <ann@example.com>", encrypted);
            Assert.Equal("Ann <ann@example.com>", encryption.Decrypt(encrypted));
            // Null input yields null rather than an exception.
            Assert.Null(encryption.Encrypt(null));
            // Another key must not recover the text; the test only requires a different result,
            // whether null or garbage.
            Assert.NotEqual("Ann <ann@example.com>", new Encryption("other").Decrypt(encrypted));
        }

        [Fact]
        public void BadCipherTextGivesNullOrTheInput()
        {
            var encryption = new Encryption("secret");

            // Text that is not base64 gives null by default; passing false returns the input
            // unchanged.
            Assert.Null(encryption.Decrypt("not base64!"));
            Assert.Equal("not base64!", encryption.Decrypt("not base64!", false));
            // Well-formed base64 of bytes that were never encrypted also gives null.
            Assert.Null(encryption.Decrypt(Convert.ToBase64String(new byte[5])));
        }

        [Fact]
        public void HashesAsLowercaseSha1()
        {
            // The digest is expected as forty lowercase hex characters.
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Encryption.GetHash("abc"));
        }

        [Fact]
        public void SetsReadsAndDeletesCookiesInARequest()
        {
            // Compares the six values the host reports for one request that carries two cookies;
            // between the two calls only the first value follows the incoming header.
            Assert.Equal(new[] { "yes", "dark", "/", "dark", "expired", null }, SiteHost.Instance.Cookies("seen=yes; theme=light"));
            // A first visit carries no cookie: the value set is read back, and the delete raises no error.
            Assert.Equal(new[] { null, "dark", "/", "dark", "expired", null }, SiteHost.Instance.Cookies(null));
        }
    }
}
