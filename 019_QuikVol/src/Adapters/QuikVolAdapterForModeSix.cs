/*
 * Builds a mode whose series are underlyings. One call per year-month is cut to its first five
 * fields, mapped with GetUnderlying_F, sorted by year-month and appended to
 * _AllSymbolsMightBeUsedToSub. Before that, an extra GetUnderlying entry is added when the first
 * key contains .SSE. or .SZSE. Requested symbols are filtered against that list, the default
 * selection is its first entry, and _ARE_ForAdapter is set last. EditSpreadBatch returns its input
 * unchanged, and labels fall back to the fourth name field when no year-month is read.
 */
using QuikVol.DataStructures;
using QuikVol.Tools;
using QuikVol.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using TCoreAPI;
namespace QuikVol.Adapters
{
    /// <summary>
    /// i.e. 010.CFFEX.F.IF
    /// </summary>
    internal class QuikVolAdapterForModeSix : QuikVolAdapterBase
    {
        #region Constructors
        public QuikVolAdapterForModeSix(QuikVolViewModel vm, AutoResetEvent are)
            : base(vm, are)
        {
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
            // 不关心具体价格 只需要年月和call 举例SSE.SO.O.SE.1810.C.2.96875.
            List<string> sliceCallSymbols = new List<string>();
            // Keeps the first call per year-month as its first five fields with no trailing dot,
            // so SSE.SO.O.SE.1810.C.2.96875 gives SSE.SO.O.SE.1810.
            foreach (var symbol in symbols)
            {
                var spliteSymbol = symbol.Split('.');
                string yearAndMonth = spliteSymbol[4];
                string cpType = spliteSymbol[5];
                if (sliceCallSymbols.Where(p => p.Contains(yearAndMonth)).Count() == 0)
                {
                    if (cpType == "C")
                    {
                        string opStr = string.Empty;
                        for (int i = 0; i < 5; ++i)
                        {
                            opStr += string.Format("{0}.", spliteSymbol[i]);
                        }
                        opStr = opStr.Substring(0, opStr.Length - 1);
                        sliceCallSymbols.Add(opStr);
                    }
                }
            }
           // Only the first key is tested for the dotted exchange names, and an empty symbol list
           // throws here. When added, this underlying comes before the month entries and so
           // becomes the default selection.
           if (sliceCallSymbols[0].Contains(".SSE.")||sliceCallSymbols[0].Contains(".SZSE."))
            {
                _AllSymbolsMightBeUsedToSub.Add(TCoreAPI.Util.GetUnderlying(sliceCallSymbols[0]));

            }
            List<string> unSortedMonthTemp = new List<string>();
            foreach (var c in sliceCallSymbols)
            {
                string uls = TCoreAPI.Util.GetUnderlying_F(c);
                unSortedMonthTemp.Add(uls);
            }
            unSortedMonthTemp = SortTheList(unSortedMonthTemp);
            // Appends to whatever the list already holds rather than replacing it, after the month
            // underlyings are sorted by year-month.
            _AllSymbolsMightBeUsedToSub.AddRange(unSortedMonthTemp);
            if (symbolsNeedToBeShowed != null)
            {
                // Unknown requested symbols are removed from the caller's list, and that same list
                // object is kept as _SelectedSymbols.
                List<string> removeUnexist = new List<string>();
                for (int i = 0; i < symbolsNeedToBeShowed.Count; i++)
                {
                    if (_AllSymbolsMightBeUsedToSub.Contains(symbolsNeedToBeShowed[i])){ }
                    else { removeUnexist.Add(symbolsNeedToBeShowed[i]); }
                }
                for (int i = 0; i < removeUnexist.Count; i++)
                {
                    symbolsNeedToBeShowed.Remove(removeUnexist[i]);
                }
                _SelectedSymbols = symbolsNeedToBeShowed;
            }
            else
            {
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

        public override List<string> GetTheSymbolsNeedToBeSub()
        {
            return _SelectedSymbols;
        }
        public override List<string> EditSpreadBatch(List<string> symbolInfoBases, bool isEditSpread)
        {
            return symbolInfoBases;
        }
        /// <summary>
        /// Orders by the year-month parsed with the spread header.
        /// </summary>
        public override List<string> SortTheList(List<string> unsortedList)
        {
            unsortedList = unsortedList.OrderBy(p => GlobalFunction.FullSpreadToYearAndMonthInt(SPREAD_HEADER, p))//再按主力合约
               .ToList();
            return unsortedList;
        }
        public override void InitializeSeries(List<string> strSymbols, ChartInfo<DateTime, double> chart, ColorManager colorManager, bool useColorManager = true)
        {
            base.InitializeSeries(strSymbols, chart, colorManager, useColorManager);
            foreach (var sInfo in chart.SeriesInfos.Values)
            {
                //szyuefen:年份月份
                string szyuefen = GlobalFunction.SymbolToYearAndMonthString(sInfo.Name);
                // When no year-month can be read from the name, the label is the fourth
                // dot-separated field of the name instead.
                if (szyuefen != "None")
                {
                    sInfo.AliasForToggleButton = $"{szyuefen}";
                    sInfo.AliasForLeftTopBorder = $"{szyuefen}";
                }
                else
                {
                    string str = sInfo.Name.Split('.')[3];
                    sInfo.AliasForToggleButton = $"{str}";
                    sInfo.AliasForLeftTopBorder = $"{str}";
                }
            }
        }
        /// <summary>
        /// Prefixes every message with the instance HASH and this adapter's name.
        /// </summary>
        protected override void WriteLog(string strMsg, bool bIsException = false)
        {
            QuikVolModule.WriteLog($"[{HASH}][QuikVolAdapterForModeSix]{strMsg}", bIsException);
        }
        #endregion

    }
}
