namespace PositionMonitor
{
    public static class EnumList
    {
        /// <summary>The monitor's layout: months as columns or as rows (the view model's GridType).</summary>
        public enum GridType
        {
            Column = 1,
            Row = 2,
        }

        /// <summary>Which of a month's sums a row shows: the position's, today's or yesterday's.</summary>
        public enum DayPos
        {
            position,
            day,
            yesterday,
        }
    }
}
