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
    public class QuikVolAdapterForCrossCombinationsPremiunDaysTrend : QuikVolAdapterBase
    {
        #region Constructors
        /// <summary>
        /// Adapter for the price-ordered combination mode: it follows the contracts of one month
        /// only, ordered by the price encoded in each full spread name.
        /// </summary>
        public QuikVolAdapterForCrossCombinationsPremiunDaysTrend(QuikVolViewModel vm, AutoResetEvent are)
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

        //月合约时候 传入参数是1810 和1811
        public override void InitializeAdapter(List<string> symbols, string month, List<string> symbolsNeedToBeShowed = null)
        {
            WriteLog($"InitializeAdapter(): Initializing");
            // Only symbols whose text contains the month string are kept, so with month "1810"
            // every 1810 contract becomes a spread and later ones are dropped; an empty month
            // keeps all symbols.
            _AllSymbolsMightBeUsedToSub = EditSpreadBatch(symbols.Where(p=>p.Contains(month)).ToList(), true);//所有成员 都建成价差 因为还要计算发哪个
            // Ascending by price, so the first entry is the lowest price; SortTheList uses the
            // same key to keep the chart order consistent.
            _AllSymbolsMightBeUsedToSub = _AllSymbolsMightBeUsedToSub.OrderBy(p => GlobalFunction.FullSpreadToPriceDouble(SPREAD_HEADER, p)).ToList();
            var needToRemove = new List<string>();
            //那被试图订阅的数据 出去 必然是当前数据源的数据 所以修改为在现存数据源里的对应种类的所有合约
            //合约选择 , the selected symbols are of simple format like IFxxxxxx; if null, then not specified
            if (symbolsNeedToBeShowed != null)
            {
                for (int i = 0; i < symbolsNeedToBeShowed.Count; ++i)
                {
                    // A requested symbol survives only if it is in _SymbolInfoHashSet; a put is
                    // turned into its call name because the rest of this mode works on call names.
                    if (_SymbolInfoHashSet.Contains(symbolsNeedToBeShowed[i]))
                    {
                       if(symbolsNeedToBeShowed[i].Contains(".P."))// 如果这个symbol是在分辨代码中是Put 那么把它替换为call代码
                        symbolsNeedToBeShowed[i]= symbolsNeedToBeShowed[i].Replace(".P.", ".C.");
                    }
                    else
                    {
                        needToRemove.Add(symbolsNeedToBeShowed[i]);
                    }
                }
                // Removal happens after the loop because removing inside the index loop would skip
                // the next element.
                for (int x = 0; x < needToRemove.Count; ++x)
                {
                    symbolsNeedToBeShowed.Remove(needToRemove[x]);
                }
            }
            else
            {
                // With nothing requested the selection is empty rather than a default first
                // symbol, unlike the other adapters.
                symbolsNeedToBeShowed=new List<string>();   
            }

            _SelectedSymbols = EditSpreadBatch(symbolsNeedToBeShowed,false);

            // Signals the waiting side that both lists are ready; it must come after
            // _SelectedSymbols is set.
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
        public override void InitializeSeries(List<string> strSymbols, ChartInfo<DateTime, double> chart, ColorManager colorManager, bool useColorManager = true)
        {
            base.InitializeSeries(strSymbols, chart, colorManager, useColorManager);
            foreach (var sInfo in chart.SeriesInfos.Values)
            {
                // The label is price plus the configured adjustment text, so two series with the
                // same price are told apart only by that text.
                string szbj = Util.GetSingleInstrumentInfo("SetPRIADJ", GlobalFunction.FullSpreadToSimpleSymbol(SPREAD_HEADER, sInfo.Name));//设置的 升水 贴水
                string fcbj = GlobalFunction.FullSpreadToPriceString(SPREAD_HEADER, sInfo.Name);
                sInfo.AliasForToggleButton = $"{fcbj}{szbj}";
                sInfo.AliasForLeftTopBorder = $"{fcbj}{szbj}";//追加这个属性
            }
        }

        public override List<string> SortTheList(List<string> unsortedList)
        {
            unsortedList = unsortedList.OrderBy(p => GlobalFunction.FullSpreadToPriceDouble(SPREAD_HEADER, p))//先升序
               .ToList();
            return unsortedList;
        }

        protected override void WriteLog(string strMsg, bool bIsException = false)
        {
            QuikVolModule.WriteLog($"[{HASH}][QuikVolAdapterForCrossCombinationsPremiunDaysTrend]{strMsg}", bIsException);
        }
        #endregion
    }
}
