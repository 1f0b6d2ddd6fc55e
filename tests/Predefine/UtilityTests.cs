/*
 * Checks helpers in Utility: counting decimal places, splitting a packed HHmmss time, reading
 * dates, a zip round trip, splitting a flags value into its members, and the ticked items a filter
 * dialog notification hands back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Puzzle.Predefine.Common;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Notifications;
using Puzzle.Predefine.Utilities;
using Xunit;

namespace Client.Tests.Predefine
{
    public class UtilityTests
    {
        [Fact]
        public void DigitsAreCountedUpToEight()
        {
            Assert.Equal(0, Utility.GetDigits(3m));
            Assert.Equal(2, Utility.GetDigits(1.25m));
            // 1.123456789 has nine decimals, but the count stops at 8.
            Assert.Equal(8, Utility.GetDigits(1.123456789m));
        }

        [Fact]
        public void APackedTimeIsSplitAndEachPartOutOfRangeBecomesZero()
        {
            int h = -1, m = -1, s = -1;
            Assert.True(Utility.ParseTimeValue("064856", ref h, ref m, ref s));
            Assert.Equal((6, 48, 56), (h, m, s));
            // Hour 25 and minute 61 are out of range and become 0, while second 30 is kept; the
            // call still returns true.
            Assert.True(Utility.ParseTimeValue("256130", ref h, ref m, ref s));
            Assert.Equal((0, 0, 30), (h, m, s));
            // Text not in the six-digit form returns false and leaves the values from the call
            // before untouched.
            Assert.False(Utility.ParseTimeValue("9:30", ref h, ref m, ref s));
            Assert.Equal((0, 0, 30), (h, m, s));
        }

        [Fact]
        public void DatesAreReadByTheirFormatAndABadDateGivesTheDefault()
        {
            // Without a format the text is read as yyyyMMdd.
            Assert.Equal(new DateTime(2024, 1, 5), Utility.ToDateTime("20240105"));
            Assert.Equal(new DateTime(2024, 1, 5), Utility.ToDateTime("2024-01-05", "yyyy-MM-dd"));
            // Month 13 and letters inside the text both give default(DateTime) rather than an
            // exception.
            Assert.Equal(default(DateTime), Utility.ToDateTime("20241305"));
            Assert.Equal(default(DateTime), Utility.ToDateTime("2024ab05"));
        }

        [Fact]
        public void ZippedTextComesBackWhole()
        {
            // Non-ASCII characters and a long repeated run go through ZipString and back
            // unchanged.
            string text = "台指 FITX 202406, " + new string('x', 500);
            Assert.Equal(text, Utility.UnZipString(Utility.ZipString(text)));
        }

        [Fact]
        public void AFlagsValueSplitsIntoItsSetMembers()
        {
            Assert.Equal(new HashSet<SessionTypeEnum> { SessionTypeEnum.FirstSession, SessionTypeEnum.LastSession },
                (SessionTypeEnum.FirstSession | SessionTypeEnum.LastSession).SplitEnum());
            Assert.Empty(SessionTypeEnum.None.SplitEnum());
            // A plain int is not an enum, so SplitEnum throws ArgumentException.
            Assert.Throws<ArgumentException>(() => 5.SplitEnum());
        }

        [Fact]
        public void AFilterDialogGivesBackTheItemsTheUserTicked()
        {
            var notification = new FilterDialogConfirmNotification
            {
                AllItems = new ObservableCollection<SimpleListItem> { new SimpleListItem("A"), new SimpleListItem("B"), new SimpleListItem("C") }
            };
            notification.AllItems[1].IsSelected = true;

            // SelectedItems already lists the ticked item B while Confirmed is still false.
            Assert.False(notification.Confirmed);
            Assert.Equal(new[] { "B" }, System.Linq.Enumerable.Select(notification.SelectedItems, i => i.Text));
        }
    }
}
