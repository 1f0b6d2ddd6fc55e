/*
 * Plain data holders for the view model: per-option Greeks kept as display strings, a subscription
 * record with a reference count, kind code and timestamp, and lists of call and put symbols.
 */
using System;
using System.Collections.Generic;

namespace OptionSkew.DataStruct
{
    /// <summary>
    /// Greeks資訊
    /// </summary>
    public class GreeksInfo
    {
        public string Symbol;
        public string Theta;
        public string Delta;
        public string CPIV;
        public string ExpirationDate;
    }

    public class SubscribeInfo
    {
        public string Symbol { get; set; }

        public string Extend { get; set; }

        public int Count { get; set; }

        /// <summary>
        /// The view model's UnsubSymbol uses codes 0 to 3 to choose which service unsubscribe call
        /// to make.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Set when the record is created; the view model's monitor loop measures a delayed
        /// release's age from it.
        /// </summary>
        public DateTime Time { get; set; } = DateTime.Now;
    }

    public class SymbolData
    {
        public List<string> Call = new List<string>();
        public List<string> Put = new List<string>();
    }
}
