/*
 * Builds straddle time-value spread symbols from call option symbols, registers them with the
 * Greek service and feeds them to the chart. InitializeAdapter rewrites the class-type field of
 * each incoming symbol and keeps one call-at-the-money symbol per year-month. It can narrow those
 * to a list of symbols to show, then turns them into spreads through EditSpreadBatch and sorts
 * them by year-month. It stores the full and selected lists in base-class state before it signals
 * the shared AutoResetEvent, so a waiting caller can read them through
 * GetAllSymbolsMightBeUsedToSub and GetTheSymbolsNeedToBeSub. InitializeSeries and SortTheList
 * rebuild the same header-plus-formula prefix to parse spread names back into year-month and
 * strike.
 */
using Puzzle.Predefine.Interfaces;
using QuikVol.DataStructures;
using QuikVol.Tools;
using QuikVol.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using TCoreAPI;
using Puzzle.Predefine;
using Puzzle;

namespace QuikVol.Adapters
{
    /// <summary> for Adapter, 組合商品內容 : 跨式交易價值 </summary>
    public class QuikVolAdapterForStraddleTimeValue : QuikVolAdapterBase
    {
        /// <summary> 用來和 <see cref="QuikVolAdapterBase.SPREAD_HEADER"/> 組合成 Symbol 或是 Spread Des </summary>
        private string _StraddleTimeValueFormular;

        /// <summary> Constructor </summary>
        public QuikVolAdapterForStraddleTimeValue(QuikVolViewModel vm, AutoResetEvent are) : base(vm, are)
        {
            _LeftToggleButtonWidth = 110;
            _RightToggleButtonWidth = 20;
            _IsShowDropDownToggleButton = true;

            _Compensation = 1;
            _StraddleTimeValueFormular = "StraddleTimeValue";
        }

        /// <summary>
        /// 編輯 Spread List : 
        /// <para> 編輯並存進去 <see cref="GreekServices.Spread"/>; </para> 
        /// <para> 回傳的 List 用來存進 Superfeeder</para> 
        /// </summary>
        /// <param name="symbolInfoBases"> The List want to edit </param>
        /// <param name="isEditSpread"> 實際有進入轉換頭的 <see cref="symbolInfoBases"/>we return should be logged</param>
        /// <returns> Edited <see cref="symbolInfoBases"/>  which can be sent into SF </returns>
        public override List<string> EditSpreadBatch(List<string> symbolInfoBases, bool isEditSpread)
        {
            try
            {
                List<string> spreadInfoBases = new List<string>();
                // Only inputs containing ".C." yield a spread, one each; any other input is
                // dropped without a log entry.
                foreach (string symbolInfoBase in symbolInfoBases)
                {
                    if (symbolInfoBase.Contains(".C."))
                    {
                        // The put leg comes from swapping ".C." for ".P.", and Replace swaps every
                        // occurrence in the string, not just the first.
                        string symbolP = symbolInfoBase.Replace(".C.", ".P.");
                        string symbolA;

                        string formula = _StraddleTimeValueFormular;
                        string pork = _StraddleTimeValueFormular;

                        // The underlying is looked up from the call's instrument info and becomes
                        // SymbolA of the spread setting.
                        symbolA = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying.G", symbolInfoBase);

                        WriteLog($"EditSpreadBatch(): Got Underlying.G {symbolA}");
                        // The spread name joins the header, the formula, the call and the put with
                        // no separator, e.g. call "E.G.K.X.Y.C.ATM" gives header +
                        // "StraddleTimeValue" + "E.G.K.X.Y.C.ATM" + "E.G.K.X.Y.P.ATM".
                        spreadInfoBases.Add($"{SPREAD_HEADER}{formula}{symbolInfoBase}{symbolP}");

                        WriteLog($"EditSpreadBatch(): Making Spread from [{symbolInfoBase}] => [{spreadInfoBases.Last()}]");
                        // When isEditSpread is false, only the names are returned and the Greek
                        // service is left unchanged.
                        if (isEditSpread == true)
                        {
                            SpreadSetting spreadSetting = new SpreadSetting
                            {
                                Symbol = spreadInfoBases.Last(),
                                SymbolA = symbolA,
                                SymbolB = symbolInfoBase,
                                SymbolC = symbolP,
                                Formula = pork
                            };

                            _GreekServices.EditSpread(spreadSetting);

                            WriteLog($"EditSpreadBatch(): Making GreekServices.Spread from [{symbolInfoBase}] => [{spreadInfoBases.Last()}]");
                        }
                    }
                }
                return spreadInfoBases;
            }
            catch (Exception e)
            {
                WriteLog($"EditSpreadBatch(): Exception: {e}", true);
                // The exception is logged with the exception flag and then passed on, so the
                // caller still sees the failure.
                throw e;
            }
        }

        /// <summary> Let the _ARE_ForAdapter autoResetEvent to Set </summary>
        /// <param name="symbols">Current selected symbols, should be (週), (月) and (季)</param>
        /// <param name="month">Current selected _DateTimePicker month</param>
        public override void InitializeAdapter(List<string> symbols, string month, List<string> symbolsNeedToBeShowed = null)
        {
            WriteLog("InitializeAdapter(): Initializing");
        
            // Rewrites the caller's list in place, setting field index 3 of each dot-separated
            // symbol to _ClassTypeInfoCode. Each symbol needs at least six fields, because the
            // next loop reads index 5.
            for (int i = 0; i < symbols.Count; i++)
            {
                var infos = symbols[i].Split('.');

                // An unset code is only logged; the loop goes on and writes the empty value into
                // field 3.
                if (_ClassTypeInfoCode == string.Empty)
                {
                    WriteLog("InitializeAdapter():  _ClassTypeInfoCode is not set");
                }

                if (infos[3] != _ClassTypeInfoCode)
                {
                    infos[3] = _ClassTypeInfoCode;
                }

                // Joins the fields back with dots and trims the trailing dot, e.g. "E.G.K.A.Y.C.S"
                // with code "X" becomes "E.G.K.X.Y.C.S".
                string wholeString = string.Empty;
                for (int j = 0; j < infos.Length; j++)
                {
                    wholeString += $"{infos[j]}.";
                }
                wholeString = wholeString.Substring(0, wholeString.Length - 1);
                symbols[i] = wholeString;
            }




            List<string> allWantedSymbols = new List<string>();
            foreach (var symbol in symbols)
            {
                var infos = symbol.Split('.');
                var yearAndMonth = infos[4];
                var callOrPut = infos[5];

                // Keeps the first call per year-month. The check tests for the year-month as a
                // substring anywhere in an entry already kept, not only in its year-month field.
                if (allWantedSymbols.Where(p => p.Contains(yearAndMonth)).Count() == 0 && callOrPut == "C") // 一個月的 symbol 只需要 call
                {
                    string allSymbols = string.Empty;
                    // Keeps the first five fields and appends "C.ATM", so "E.G.K.X.Y.C.S" becomes
                    // "E.G.K.X.Y.C.ATM" whatever its strike was.
                    for (int j = 0; j < 5; j++)
                    {
                        allSymbols += $"{infos[j]}.";
                    }
                    allSymbols += "C.ATM";

                    allWantedSymbols.Add(allSymbols);
                }

            }
            // With a list to show, the result is that list's entries, in its own order and with
            // its duplicates, that appear in _SymbolInfoHashSet or among the generated symbols.
            if (symbolsNeedToBeShowed != null) // Replay, OneMinute , 所有的 _AllSymbolsMightBeUsedToSub 都在 XMLData 裡面
            {
                var allCurrentSymbols = new List<string>();
                var tempSymbols = new List<string>();

                allCurrentSymbols.AddRange(_SymbolInfoHashSet);
                allCurrentSymbols.AddRange(allWantedSymbols);

                for (int i = 0; i < symbolsNeedToBeShowed.Count; i++)
                {
                    if (allCurrentSymbols.Contains(symbolsNeedToBeShowed[i]))
                    {
                        tempSymbols.Add(symbolsNeedToBeShowed[i]);
                    }
                }

                allWantedSymbols = tempSymbols;
            }

            // Passing true registers every resulting spread with the Greek service. Entries
            // without ".C." are dropped at this step.
            _AllSymbolsMightBeUsedToSub = EditSpreadBatch(allWantedSymbols, true);
            // Orders by the year-month integer parsed after the prefix; OrderBy keeps the input
            // order for equal months.
            _AllSymbolsMightBeUsedToSub = _AllSymbolsMightBeUsedToSub.OrderBy(p => GlobalFunction.FullSpreadToYearAndMonthInt(SPREAD_HEADER + _StraddleTimeValueFormular, p)).ToList();

            if (symbolsNeedToBeShowed != null)
            {
                _SelectedSymbols = _AllSymbolsMightBeUsedToSub;
            }
            else
            {
                // Without a list to show, only the earliest month is selected, and First throws if
                // no spread was built.
                _SelectedSymbols = new List<string>()
                {
                    _AllSymbolsMightBeUsedToSub.First()
                };
            }

            // Signals only after both lists are assigned, which releases one waiter on the shared
            // AutoResetEvent.
            _ARE_ForAdapter.Set();
        }

        public override List<string> GetAllSymbolsMightBeUsedToSub()
        {
            return _AllSymbolsMightBeUsedToSub;
        }

        public override List<string> GetTheSymbolsNeedToBeSub()
        {
            return _SelectedSymbols;
        }

        public override void InitializeSeries(List<string> strSymbols, ChartInfo<DateTime, double> chart,
            ColorManager colorManager, bool useColorManager = true)
        {
            base.InitializeSeries(strSymbols, chart, colorManager, useColorManager);

            // Each series stores the formula in ExtraWords so the header-plus-formula prefix can
            // be rebuilt when its name is parsed.
            foreach (var seriesInfo in chart.SeriesInfos.Values)
            {
                seriesInfo.ExtraWords = _StraddleTimeValueFormular;
                // The "SetPRIADJ" instrument info of the simple symbol is appended after the
                // strike in both labels.
                string addPriceString = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", GlobalFunction.FullSpreadToSimpleSymbol(SPREAD_HEADER + seriesInfo.ExtraWords, seriesInfo.Name));
                string partOfYearAndMonth = GlobalFunction.FullSpreadToYearAndMonthString(SPREAD_HEADER + seriesInfo.ExtraWords, seriesInfo.Name);
                string partOfStrike = GlobalFunction.FullSpreadToPriceString(SPREAD_HEADER + seriesInfo.ExtraWords, seriesInfo.Name);
                // Labels read "yearmonth - strike" followed by that appended text.
                seriesInfo.AliasForToggleButton = $"{partOfYearAndMonth} - {partOfStrike}{addPriceString}";
                seriesInfo.AliasForLeftTopBorder = $"{partOfYearAndMonth} - {partOfStrike}{addPriceString}";
            }
        }

        /// <summary> 依據 <see cref="PeriodModeEnum"/> <see cref="DayModeEnum"/> 不同而排列 <see cref="_TheRealList"/> </summary>
        /// <param name="unsortedList"> </param>
        /// <returns> 排序好的 list</returns>
        public override List<string> SortTheList(List<string> unsortedList)
        {
            // Sorts by strike first and then by year-month. Because OrderBy is stable, the result
            // runs by year-month ascending, with strikes ascending within each month.
            unsortedList = unsortedList.OrderBy(p => GlobalFunction.FullSpreadToPriceDouble(SPREAD_HEADER + _StraddleTimeValueFormular, p)).ToList();
            unsortedList = unsortedList.OrderBy(p => GlobalFunction.FullSpreadToYearAndMonthInt(SPREAD_HEADER + _StraddleTimeValueFormular, p)).ToList();

            return unsortedList;
        }

        public override List<string> GetAllWantedSymbols(string exchangeCode, string classTypeInfoCode, string symbolType)
        {
            try
            {
                return base.GetAllWantedSymbols(exchangeCode, classTypeInfoCode, symbolType);
            }
            catch (Exception e)
            {
                WriteLog($"GetAllSymbols(): Exception: {e}", true);
                throw e;
            }
        }

        public override int GetActualTickSize(string symbol)
        {
            // Returns the number of decimal places in TickSize × PointValue, which is 0 when the
            // product is 1 or more.
            var info = TCoreAPI.Util.GetInstrumentInfo(symbol);
            double tickSize = Convert.ToDouble(info.TickSize, CultureInfo.InvariantCulture);
            double pointValue = Convert.ToDouble(info.PointValue, CultureInfo.InvariantCulture);
            WriteLog($"TickSize: [{tickSize}] PointValue: [{pointValue}]");

            double actualTick = tickSize * pointValue;
            if (actualTick >= 1)
            {
                return 0;
            }
            else
            {
                // The decimal format drops trailing zeros, e.g. 0.05 × 0.1 prints as "0.005",
                // which gives 3.
                string tickText = ((decimal)actualTick).ToString("0.############################", CultureInfo.InvariantCulture);
                int dotIndex = tickText.IndexOf('.');
                // A text with no dot, such as "0" when the product is zero, gives 0.
                return dotIndex < 0 ? 0 : tickText.Length - dotIndex - 1;
            }
        }

        protected override void WriteLog(string strMsg, bool bIsException = false)
        {
            // Every entry carries the HASH value and this class name ahead of the message.
            QuikVolModule.WriteLog($"[{HASH}][QuikVolAdapterForStraddleTimeValue]{strMsg}", bIsException);
        }
    }
}
