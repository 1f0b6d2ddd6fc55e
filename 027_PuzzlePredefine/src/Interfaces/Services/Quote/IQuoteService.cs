/*
 * Market-data contract. Each data kind has a Sub/UnSub pair taking a symbol and, for time-series
 * kinds, an int StartTime/EndTime range. Updates arrive through settable Action callbacks. The
 * Get...Data methods read single items by index over the same symbol and range. Further calls
 * cover greeks, user-defined data, topics, holidays, symbol classifications, currency, exchange
 * rates and expiration dates.
 */
using System;
using Puzzle.Predefine.Domains.Services.Quote;

namespace Puzzle.Predefine.Interfaces.Services.Quote
{
    public interface IQuoteService
    {
        #region Properties

        /// <summary>
        /// The quote, greeks and user-defined callbacks receive a string first and the data object
        /// second.
        /// </summary>
        Action<string, QuoteData>                           OnQuoteData { get; set; }

        Action<string, GreeksData>                          OnGreeksData { get; set; }

        Action<string, UserDefineData>                      OnUserDefineData { get; set; }

        /// <summary>
        ///  FuncCategory 增加了名为“ COMMSERVICE”的绑定,1 绑定专属技术图表的1S 数据 2 绑定Mawlab 的 ohlc 数据 3 绑定热度排名 string.Empty 绑定成交量、OI
        /// </summary>
        Action<string, int, int, int>                       On1SecData { get; set; }

        /// <summary>
        /// on1Sec  1 绑定Mawlab 的 ohlc 数据 3 绑定热度排名 string.Empty 绑定成交量、OI
        /// </summary>
        Action<string, int, int, int>                       OnMatchListData { get; set; }

        /// <summary>
        /// on1Sec  1 绑定Mawlab 的 ohlc 数据 3 绑定热度排名 string.Empty 绑定成交量、OI
        /// </summary>
        Action<string, int, int, int>                       OnPriceListData { get; set; }

        /// <summary>
        /// on1K  1 绑定Mawlab 的 ohlc 数据 3 绑定热度排名 string.Empty 绑定成交量、OI
        /// </summary>
        Action<string, int, int, int>                       OnMinKData { get; set; }

        /// <summary>
        ///  FuncCategory 增加了名为“ COMMSERVICE”的绑定  1 绑定Mawlab 的 ohlc 数据 2 绑定技术图形 3 绑定热度排名 4 绑定最近100天的开高收低 string.Empty 绑定成交量、OI
        /// </summary>
        Action<string,int,int,int>                          OnDayKData { get; set; }

        /// <summary>
        /// on3Sec  1 绑定Mawlab 的 ohlc 数据 3 绑定热度排名 string.Empty 绑定成交量、OI
        /// </summary>
        Action<string, int, int, int>                       OnVolData { get; set; }

        /// <summary>
        /// on1Tik  1 绑定Mawlab 的 ohlc 数据 3 绑定热度排名 string.Empty 绑定成交量、OI
        /// </summary>
        Action<string, int, int, int>                       OnHistoryTickData { get; set; }

        /// <summary>
        /// Takes no arguments, unlike IOrderService.OnInitialized, which passes a bool.
        /// </summary>
        Action                                              OnInitialized { get; set; }

        Action<string>                                      OnSubSecurityClear { get; set; }

        // For Topic general event
        Action<string, int, string, object>                 OnSetTopic { get; set; }

        #endregion

        #region Public Methods
        void                                                Initialize();

        /// <summary>
        /// Each Sub method has an UnSub twin with identical parameters, so an unsubscribe can name
        /// exactly the symbol, range or extra parameter that was subscribed.
        /// </summary>
        void                                                SubSymbol(string Symbol);

        void                                                UnSubSymbol(string Symbol);

        void                                                SubUserDefine(string Symbol, string ExtParam);

        void                                                UnSubUserDefine(string Symbol, string ExtParam);

        /// <summary>
        /// GreeksType is optional on both SubGreeks and UnSubGreeks.
        /// </summary>
        void                                                SubGreeks(string Symbol, string GreeksType = "");

        void                                                UnSubGreeks(string Symbol, string GreeksType = "");

        /// <summary>
        /// StartTime and EndTime are ints; the same pair reappears in the matching Get...Data read.
        /// </summary>
        void                                                Sub1Sec(string Symbol, int StartTime, int EndTime);

        void                                                UnSub1Sec(string Symbol, int StartTime, int EndTime);

        void                                                SubMatchList(string Symbol, int StartTime, int EndTime);

        void                                                UnSubMatchList(string Symbol, int StartTime, int EndTime);

        void                                                SubPriceList(string Symbol, int StartTime, int EndTime);

        void                                                UnSubPriceList(string Symbol, int StartTime, int EndTime);

        void                                                SubMinK(string Symbol, int StartTime, int EndTime);

        void                                                UnSubMinK(string Symbol, int StartTime, int EndTime);

        void                                                SubDayK(string Symbol, int StartTime, int EndTime);

        void                                                UnSubDayK(string Symbol, int StartTime, int EndTime);

        void                                                SubVolK(string Symbol, int StartTime, int EndTime);

        void                                                UnSubVolK(string Symbol, int StartTime, int EndTime);

        /// <summary>
        /// Only the history-tick pair adds an optional greeks type string to a time range.
        /// </summary>
        void                                                SubHistoryTick(string Symbol, int StartTime, int EndTime, string strGreeksType = "");

        void                                                UnSubHistoryTick(string Symbol, int StartTime, int EndTime, string strGreeksType = "");

        /// <summary>
        /// The date is passed as a string, not a DateTime.
        /// </summary>
        bool                                                IsHoliday(string strDate, string strSymbol);

        /// <summary>
        /// Five string inputs (classify, exchange, symbol, month, call/put) yield one string.
        /// </summary>
        string                                              GetSymbolClassifications(string Classify, string Exchange, string Symbol, string Month, string CallPut);

        string                                              GetProductCurrency(string Symbol);

        string                                              GetCurrencyExchangeRate(string Currency);

        /// <summary>
        /// Returns the date as a string; ISymbolInfoService declares the same lookup plus a
        /// DateTime variant.
        /// </summary>
        string                                              GetExpirationDate(string Symbol);

        /// <summary>
        /// Takes an int function code, an int, a string and an object, and returns nothing.
        /// </summary>
        void                                                DoSomething(int FuncType, int Param1, string Param2, object Param3);

        /// <summary>
        /// Each Get...Data read takes the symbol, the StartTime/EndTime range and one index; only
        /// GetPriceListData takes two indexes.
        /// </summary>
        SecData                                             Get1SecData(string Symbol, int StartTime, int EndTime, int Index);

        MatchListData                                       GetMatchListData(string Symbol, int StartTime, int EndTime, int Index);

        PriceListData                                       GetPriceListData(string Symbol, int StartTime, int EndTime, int Index1, int Index2);

        MinKData                                            GetMinKData(string Symbol, int StartTime, int EndTime, int Index);

        DayKData                                            GetDayKData(string Symbol, int StartTime, int EndTime, int Index);

        VolData                                             GetVolData(string Symbol, int StartTime, int EndTime, int Index);

        HistoryTickData                                     GetHistoryTickData(string Symbol, int StartTime, int EndTime, int Index);

        string                                              TCoreConvertToDisplay(string Symbol, long Price);

        /// <summary>
        /// Topics are subscribed, unsubscribed and published by topic string. Publishing carries an
        /// int and a string, while OnSetTopic delivers a string, an int, a string and an object.
        /// </summary>
        void                                                TopicSub(string Topic);

        void                                                TopicUnsub(string Topic);

        void                                                TopicPublish(string Topic, int Param1, string Param2);
        #endregion
    }
}
