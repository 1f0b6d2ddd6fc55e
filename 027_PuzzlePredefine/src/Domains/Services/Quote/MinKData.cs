namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>
    /// one minute bar of a symbol's chart, read by index from its subscription. Prices are the raw integers
    /// of the feed; each XxxString holds the display text of Xxx.
    /// </summary>
    public class MinKData
    {
        public MinKData(string symbol, long close, int date, long downTick, long downVolume, long high, int itemIndex, long low, long open, int time, long unchVolume, long upTick, long upVolume, long volume)
        {
            Symbol = symbol;
            Close = close;
            Date = date;
            DownTick = downTick;
            DownVolume = downVolume;
            High = high;
            ItemIndex = itemIndex;
            Low = low;
            Open = open;
            Time = time;
            UnchVolume = unchVolume;
            UpTick = upTick;
            UpVolume = upVolume;
            Volume = volume;
        }

        public string Symbol { get; }
        public long Close { get; }
        public int Date { get; }
        public long DownTick { get; }
        public long DownVolume { get; }
        public long High { get; }
        public int ItemIndex { get; }
        public long Low { get; }
        public long Open { get; }
        public int Time { get; }
        public long UnchVolume { get; }
        public long UpTick { get; }
        public long UpVolume { get; }
        public long Volume { get; }
        public string CloseString { get; set; }
        public string HighString { get; set; }
        public string LowString { get; set; }
        public string OpenString { get; set; }
        /// <summary>
        /// Set on the last item of the subscription.
        /// </summary>
        public bool IsLast { get; set; }
    }
}
