/*
 * Holds one spread-quote sample for a line: its time, a trading price and a flag. Each setter
 * skips the write when the value is unchanged.
 */
using System;

namespace VolatilityTrend
{
    /// <summary>
    /// 存放用來畫線的資料結構
    /// </summary>
    public class SpreadQuoteDataType
    {
        /// <summary>
        /// 時間
        /// </summary>
        DateTime _DateTime;
        public DateTime DateTime
        {
            set
            {
                if (_DateTime == value) return;
                _DateTime = value;
            }
            get
            {
                return _DateTime;
            }
        }
        /// <summary>
        /// The price defaults to -1 and the flag to false until they are set.
        /// </summary>
        double _dbSpreadQuoteTradingPrice = -1;
        public double dbSpreadQuoteTradingPrice
        {
            set
            {
                if (_dbSpreadQuoteTradingPrice == value) return;
                _dbSpreadQuoteTradingPrice = value;
            }
            get
            {
                return _dbSpreadQuoteTradingPrice;
            }
        }
        bool _bSpreadQuote;
        public bool bSpreadQuote
        {
            set
            {
                if (_bSpreadQuote == value) return;
                _bSpreadQuote = value;
            }
            get
            {
                return _bSpreadQuote;
            }
        }
    }
}
