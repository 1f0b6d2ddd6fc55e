/*
 * Builds the subscription list for an at-the-money mode. Option symbols are rewritten to the
 * configured class code and reduced to one call entry per year-month, ending in "C.ATM". They are
 * then optionally filtered to the requested ones, turned into full spreads by EditSpreadBatch, and
 * sorted by year-month. InitializeAdapter fills _AllSymbolsMightBeUsedToSub and _SelectedSymbols
 * and only then sets _ARE_ForAdapter, so the getters are read after that event fires. The other
 * overrides label series with year-month, price and the SetPRIADJ value, order spreads by
 * year-month, and derive display decimals from tick size and point value.
 */
using QuikVol.DataStructures;
using QuikVol.Tools;
using QuikVol.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Linq;
using TCoreAPI;
namespace QuikVol.Adapters
{
    /// <summary>
    /// i.e. 010.CFFEX.F.IF
    /// </summary>
    public class QuikVolAdapterForFreeATM : QuikVolAdapterBase
    {
        #region Constructors
        public QuikVolAdapterForFreeATM(QuikVolViewModel vm, AutoResetEvent are)
            : base(vm, are)
        {
            // Layout settings read by the base class: the widths of the left and right toggle
            // buttons and whether the drop-down toggle button is shown.
            _LeftToggleButtonWidth = 110;
            _RightToggleButtonWidth = 20;
            _IsShowDropDownToggleButton = true;
            _Compensation = 1;
        }
        #endregion
        #region Functions
        /// <summary>
        /// symbols are in E.C.IO or E.P.IO format; "IOxxxxx"
        /// </summary>
        /// <param name="symbols"></param>
        public override void InitializeAdapter(List<string> symbols, string month, List<string> symbolsNeedToBeShowed = null)
        {
            WriteLog($"InitializeAdapter(): Initializing");
            // Rewrites the caller's list in place: field 3 of every symbol is set to
            // _ClassTypeInfoCode whatever code it held, while all other fields stay as they were.
            for (int i = 0; i < symbols.Count; ++i)//这个合约中存在大写的P 小写的P 以及个别的C
                                                   //那么就得到这个合约的类型 如果不是大写的C 那么都修改下
            {
                string[] items = symbols[i].Split('.');
                // An unset code is only logged; the loop still runs and writes the empty string
                // into field 3.
                if (_ClassTypeInfoCode == string.Empty)
                {
                    WriteLog($"InitializeAdapter():  _ClassTypeInfoCode is not set");
                }
                if (items[3] != _ClassTypeInfoCode)
                {
                    items[3] = _ClassTypeInfoCode;//要等于SE 那么这一年那一个月的 都行 只是说全变为call的形式 不想变化code
                }
                string simplestr = string.Empty;
                // Rejoins the fields with '.' after each one, then drops the final trailing dot.
                for (int j = 0; j < items.Length; ++j)
                {
                    simplestr += $"{items[j]}.";
                }
                simplestr = simplestr.Substring(0, simplestr.Length - 1);
                symbols[i] = simplestr;
            }
            // 不关心具体价格 只需要年月和call 举例SSE.SO.O.SE.1810.C.2.96875.
            List<string> modifiedSymbols = new List<string>();
            // Keeps the first call seen for each year-month, so SSE.SO.O.SE.1810.C.2.96875 becomes
            // SSE.SO.O.SE.1810.C.ATM and later 1810 symbols are skipped. A put seen first adds
            // nothing, so a later call of that month still gets in. The month test is a substring
            // search over each whole built string.
            foreach (var symbol in symbols)
            {
                var spliteSymbol = symbol.Split('.');
                string yearAndMonth = spliteSymbol[4];
                string cpType = spliteSymbol[5];
                if (modifiedSymbols.Where(p => p.Contains(yearAndMonth)).Count() == 0)
                {
                    if (cpType == "C")
                    {
                        string modifiedSimpleStr = string.Empty;
                        for (int i = 0; i < 5; ++i)
                        {
                            modifiedSimpleStr += $"{spliteSymbol[i]}.";
                        }
                        modifiedSimpleStr += $"C.ATM";
                        modifiedSymbols.Add(modifiedSimpleStr);
                    }
                }
            }
            // With a requested list, the ATM entries are replaced by those requested symbols found
            // in _SymbolInfoHashSet or among the ATM entries, in requested order. Unknown ones are
            // dropped, and if none match the list becomes empty.
            if (symbolsNeedToBeShowed != null)//如果有默认的实例 那么需要保证这些加个存在于初始合集（一般每个品种一年一季 那么最初的合集里面存在四个及以上 至少四个）
            {
                List<string> symbolsNeedToBeProcessed = new List<string>();
                List<string> theModifiedSelectedSymbols = new List<string>();
                symbolsNeedToBeProcessed.AddRange(_SymbolInfoHashSet);//这里面的这个品种所有合约
                symbolsNeedToBeProcessed.AddRange(modifiedSymbols);//ATM进入这里面这个品种 不管是大写或是小写的T 全部修改为C
                for (int i = 0; i < symbolsNeedToBeShowed.Count; i++)//这个固定显示的数组
                {
                    if (symbolsNeedToBeProcessed.Contains(symbolsNeedToBeShowed[i]))
                    {
                        theModifiedSelectedSymbols.Add(symbolsNeedToBeShowed[i]);//只添加最初始存在的那一个
                    }
                }
                modifiedSymbols = theModifiedSelectedSymbols;
            }
            _AllSymbolsMightBeUsedToSub = EditSpreadBatch(modifiedSymbols, true);
            _AllSymbolsMightBeUsedToSub = _AllSymbolsMightBeUsedToSub.OrderBy(p => GlobalFunction.FullSpreadToYearAndMonthInt(SPREAD_HEADER, p)).ToList();
            if (symbolsNeedToBeShowed != null)
            {//如果外部需求已经指明显示内容 就选用，格外显示的时候 需要对指定的显示内容排序
                _SelectedSymbols = _AllSymbolsMightBeUsedToSub; 
            }
            else//如果没有显示内容 默认显示第一个
            {
                // Without a request only the earliest month is selected; an empty list makes
                // First() throw here, and the event is then never set.
                _SelectedSymbols = new List<string>() { _AllSymbolsMightBeUsedToSub.First() };
            }
            _ARE_ForAdapter.Set();
        }

        /// <summary>
        /// if the selected symbols are not specified in QuikVol.config
        /// , return the the first symbol from the ascendingly-sorted symbols
        /// otherwise return all symbols that will be used to subscribe data
        /// </summary>
        /// <returns></returns>
        public override List<string> GetAllSymbolsMightBeUsedToSub()
        {
            return _AllSymbolsMightBeUsedToSub;
        }

        /// <summary>
        /// Returns the decimals to display from tick size times point value. For example, 0.0001 ×
        /// 10 = 0.001 gives the text "0.001" and 3 digits. A product of 1 or more gives 0, and a
        /// product of 0 has no dot, so it also gives 0.
        /// </summary>
        public override int GetActualTickSize(string symbol)
        {
            //tick size >= 1的都不行
            TCoreAPI.Util.InstrumentInfo ins = TCoreAPI.Util.GetInstrumentInfo(symbol);
            double tickSize = Convert.ToDouble(ins.TickSize, CultureInfo.InvariantCulture);
            double pointValue = Convert.ToDouble(ins.PointValue, CultureInfo.InvariantCulture);
            WriteLog($"TickSize: [{tickSize}] PointValue: [{pointValue}]");
            double actualTickSize = tickSize * pointValue;
            if (actualTickSize >= 1)
            {
                return 0;
            }
            // The decimal cast keeps at most 15 significant digits, which removes binary noise
            // from the multiplication before the digits after the dot are counted.
            string tickText = ((decimal)actualTickSize).ToString("0.############################", CultureInfo.InvariantCulture);
            int dotIndex = tickText.IndexOf('.');
            return dotIndex < 0 ? 0 : tickText.Length - dotIndex - 1;
        }
        public override List<string> GetTheSymbolsNeedToBeSub()
        {
            return _SelectedSymbols;
        }

        /// <summary>
        /// Labels each series on both the toggle button and the top-left border as year-month,
        /// price and the SetPRIADJ value of its simple symbol.
        /// </summary>
        public override void InitializeSeries(List<string> strSymbols, ChartInfo<DateTime, double> chart, ColorManager colorManager, bool useColorManager = true)
        {
            base.InitializeSeries(strSymbols, chart, colorManager, useColorManager);
            foreach (var sInfo in chart.SeriesInfos.Values)
            {
                string szbj = Util.GetSingleInstrumentInfo("SetPRIADJ", GlobalFunction.FullSpreadToSimpleSymbol(SPREAD_HEADER, sInfo.Name));
                string szyuefen = GlobalFunction.FullSpreadToYearAndMonthString(SPREAD_HEADER, sInfo.Name);
                string fcbj = GlobalFunction.FullSpreadToPriceString(SPREAD_HEADER, sInfo.Name);
                sInfo.AliasForToggleButton = $"{szyuefen} - {fcbj}{szbj}";
                sInfo.AliasForLeftTopBorder = $"{szyuefen} - {fcbj}{szbj}";
            }
        }
        /// <summary>
        /// OrderBy is stable, so the second sort sets the order by year-month and keeps the
        /// ascending price order within each month.
        /// </summary>
        public override List<string> SortTheList(List<string> unsortedList)
        {
            unsortedList = unsortedList.OrderBy(p => GlobalFunction.FullSpreadToPriceDouble(SPREAD_HEADER, p))//先升序
                    .ToList();
            unsortedList = unsortedList.OrderBy(p => GlobalFunction.FullSpreadToYearAndMonthInt(SPREAD_HEADER, p))//再按主力合约
                .ToList();
            return unsortedList;
        }
        /// <summary>
        /// Get all symbols corresponding to the given exchange code, class type info code & symbol type
        /// 31.转移至FreeAtmAdapter中,各个底层标的下,各个月份只有行权价是平值的看涨期权,品种记录在Symbol.Txt中,对应到ClassTypeInfoCode
        /// </summary>
        /// <param name="exchangeCode"></param>
        /// <param name="classTypeInfoCode"></param>
        /// <param name="symbolType"></param>
        /// <returns></returns>
        public override List<string> GetAllWantedSymbols(string exchangeCode, string classTypeInfoCode, string symbolType)
        {
            // Exceptions from the base lookup are logged as exceptions and then rethrown to the
            // caller.
            try
            {
                return base.GetAllWantedSymbols(exchangeCode, classTypeInfoCode, symbolType);
            }
            catch (Exception exc)
            {
                WriteLog($"GetAllSymbols(): Exception: {exc}", true);
                throw exc;
            }
        }

        /// <summary>
        /// Prefixes every message with the instance HASH and this adapter's name.
        /// </summary>
        protected override void WriteLog(string strMsg, bool bIsException = false)
        {
            QuikVolModule.WriteLog($"[{HASH}][QuikVolAdapterForFreeATM]{strMsg}", bIsException);
        }
        #endregion
    }
}
