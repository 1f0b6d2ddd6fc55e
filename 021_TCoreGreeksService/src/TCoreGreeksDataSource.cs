using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Utilities;
using System;
using System.Threading;

namespace TCoreGreeksService
{
    /// <summary>
    /// The trading core's Greeks engine as one parameter set sees it: the set is sent as a custom
    /// Greeks setting under its GreeksType, and a symbol's Greeks and PnL are asked by subscribing
    /// that GreeksType for the symbol and reading the one reply (OnQuoteData, Greeks data).
    /// </summary>
    internal class TCoreGreeksDataSource : IDisposable
    {
        /// <summary>How long a query waits for the engine's reply before it gives an empty result.</summary>
        private const int REPLY_TIMEOUT_MS = 5000;
        /// <summary>The reply holds 100 values: 10 rows of 10.</summary>
        private const int ROW_COUNT = 10;

        private readonly TCQuoteAdvAPILib.QuoteAdvAPI quoteAdvAPI;
        private readonly TCQuoteWrapperAPILib.TCQuoteAPIEx quoteAPIEx;
        private readonly object locker = new object();
        private readonly ManualResetEventSlim replied = new ManualResetEventSlim(false);
        private PositionAnalyzerParameterData parameterData;
        private string waitingSymbol;
        private TCQuoteWrapperAPILib.OptionGreeks reply;

        public TCoreGreeksDataSource(TCQuoteAdvAPILib.QuoteAdvAPI quoteAdvAPI, TCQuoteWrapperAPILib.TCQuoteAPIEx quoteAPIEx)
        {
            this.quoteAdvAPI = quoteAdvAPI;
            this.quoteAPIEx = quoteAPIEx;
            if (quoteAPIEx != null)
            {
                quoteAPIEx.OnQuoteData += QuoteAPIEx_OnQuoteData;
            }
        }

        public void SetCustomGreeksSetting(PositionAnalyzerParameterData parameterData)
        {
            this.parameterData = parameterData;
            this.quoteAdvAPI?.SetCustomGreeksSetting(Utility.SerializableToJson(parameterData));
        }

        /// <summary>
        /// Rows keyed by their gap from the target price: 0, Interval, -Interval, 2 x Interval, ...
        /// Slot 0 of a row holds nothing, slots 1 to 6 delta (scaled by 10^12), gamma, vega, theta,
        /// rho and current PnL, slot 8 the underlying price and slot 9 forward PnL (scaled by
        /// 10^10). A row without an underlying price ends the rows; no reply gives none.
        /// </summary>
        public PositionAnalyzerDataCollection GetPositionAnalyzerData(string symbol)
        {
            var result = new PositionAnalyzerDataCollection();
            if (this.quoteAPIEx == null || this.parameterData == null)
            {
                return result;
            }

            lock (this.locker)
            {
                this.waitingSymbol = symbol;
                this.reply = null;
                this.replied.Reset();
            }
            TCoreAPI.Quote.SubGreeks(this.quoteAPIEx, symbol, this.parameterData.GreeksType);
            this.replied.Wait(REPLY_TIMEOUT_MS);
            TCoreAPI.Quote.UnSubGreeks(this.quoteAPIEx, symbol, this.parameterData.GreeksType);

            TCQuoteWrapperAPILib.OptionGreeks greeks;
            lock (this.locker)
            {
                greeks = this.reply;
                this.waitingSymbol = null;
            }
            if (greeks == null)
            {
                return result;
            }

            decimal gapPercent = 0;
            for (int ptr = 0; ptr < ROW_COUNT * 10; ptr += 10)
            {
                var underlyingPrice = Scaled(greeks.GetValueFromIndex(ptr + 8), 10000000000);
                if (underlyingPrice == 0)
                {
                    break;
                }
                result[gapPercent] = new PositionAnalyzerData
                {
                    Symbol = symbol,
                    GapPercent = gapPercent,
                    UnderlyingPrice = underlyingPrice,
                    Delta = Scaled(greeks.GetValueFromIndex(ptr + 1), 1000000000000),
                    Gamma = Scaled(greeks.GetValueFromIndex(ptr + 2), 10000000000),
                    Vega = Scaled(greeks.GetValueFromIndex(ptr + 3), 10000000000),
                    Theta = Scaled(greeks.GetValueFromIndex(ptr + 4), 10000000000),
                    Rho = Scaled(greeks.GetValueFromIndex(ptr + 5), 10000000000),
                    CurrentPNL = Scaled(greeks.GetValueFromIndex(ptr + 6), 10000000000),
                    ForwardPNL = Scaled(greeks.GetValueFromIndex(ptr + 9), 10000000000),
                };
                gapPercent = gapPercent == 0 ? this.parameterData.Interval
                    : gapPercent > 0 ? -gapPercent
                    : -gapPercent + this.parameterData.Interval;
            }
            return result;
        }

        /// <summary>long.MinValue (no value) and 0 both read as 0.</summary>
        private static decimal Scaled(long number, long factor)
        {
            return number == long.MinValue ? 0 : (decimal)number / factor;
        }

        private void QuoteAPIEx_OnQuoteData(int SymbolType, int DataType, object QuoteData)
        {
            var greeks = QuoteData as TCQuoteWrapperAPILib.OptionGreeks;
            if (DataType != (int)TCQuoteWrapperAPILib.ENUM_StorageDataType.SDT_API_WARP_GREEKS_DATA || greeks == null)
            {
                return;
            }
            lock (this.locker)
            {
                if (this.waitingSymbol == null || greeks.Symbol != this.waitingSymbol || greeks.GreeksType != this.parameterData.GreeksType)
                {
                    return;
                }
                this.reply = greeks;
            }
            this.replied.Set();
        }

        public void Dispose()
        {
            if (this.quoteAPIEx != null)
            {
                this.quoteAPIEx.OnQuoteData -= QuoteAPIEx_OnQuoteData;
            }
        }
    }
}
