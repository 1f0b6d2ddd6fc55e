namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>
    /// What arrived for one history request of a symbol: the time range asked and how many items
    /// the reply holds. The quote service keeps the reply and passes this summary on; subscribers
    /// read the items by index. One class per kind of history, so the kinds stay apart.
    /// </summary>
    public abstract class DataCount
    {
        public string Symbol { get; set; }
        public int Count { get; set; }
        public int StartTime { get; set; }
        public int EndTime { get; set; }
    }

    /// <summary>One-second bars.</summary>
    public class SecDataCount : DataCount { }

    /// <summary>Matches (time and sales).</summary>
    public class MatchListDataCount : DataCount { }

    /// <summary>Volume by price.</summary>
    public class PriceListDataCount : DataCount { }

    /// <summary>Minute bars.</summary>
    public class MinKDataCount : DataCount { }

    /// <summary>Day bars.</summary>
    public class DayKDataCount : DataCount { }

    /// <summary>Volume bars.</summary>
    public class VolDataCount : DataCount { }

    /// <summary>History ticks.</summary>
    public class HistoryTickDataCount : DataCount { }
}
