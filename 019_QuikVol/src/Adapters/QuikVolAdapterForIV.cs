/*
 * Prepares an implied-volatility mode. The option list is reduced to one call per year-month, and
 * each call is mapped to its underlying with TCoreAPI.Util.GetUnderlying_F. Those underlyings
 * become the subscription set as they are, with no spread editing or sorting. InitializeAdapter
 * sets _ARE_ForAdapter after _AllSymbolsMightBeUsedToSub and _SelectedSymbols are filled.
 * EditSpreadBatch passes lists through unchanged, series are labelled "year-month - ATM", sorting
 * is by year-month and display precision is fixed at two decimals.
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
    public class QuikVolAdapterForIV : QuikVolAdapterBase
    {
        #region Constructors
        public QuikVolAdapterForIV(QuikVolViewModel vm, AutoResetEvent are)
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
            WriteLog($"InitializeAdapter(): Initializing");
            // 不关心具体执行价格 只需要年月和call 举例SSE.SO.O.SE.1810.C.2.96875.
            List<string> sliceCallSymbols = new List<string>();
            // Keeps the first call per year-month with the strike dropped, so
            // SSE.SO.O.SE.1810.C.2.96875 gives SSE.SO.O.SE.1810.C; puts add nothing.
            foreach (var symbol in symbols)
            {
                var spliteSymbol = symbol.Split('.');
                string yearAndMonth = spliteSymbol[4];
                string cpType = spliteSymbol[5];
                if (sliceCallSymbols.Where(p => p.Contains(yearAndMonth)).Count() == 0)
                {
                    if (cpType == "C")//筛选出取得call 并把执行价格扔掉
                    {
                        string opStr = string.Empty;
                        for (int i = 0; i < 5; ++i)
                        {
                            opStr += string.Format("{0}.", spliteSymbol[i]);
                        }
                        opStr += "C";
                        sliceCallSymbols.Add(opStr);//记录本次IV计算的月份SSE.SO.O.SE.1810.C
                    }
                }
            }
            List<string> impliedVolatilityUnerlying = new List<string>();
            // Each month key maps to one underlying in the same order, so months that share an
            // underlying give repeated entries.
            foreach (var c in sliceCallSymbols)
            {
                string uls = TCoreAPI.Util.GetUnderlying_F(c);
                impliedVolatilityUnerlying.Add(uls);
            }
            //如果是IV 理应只有两个 IO i.e. Since in IV mode all the future symbols are the same, the underlying part should be the same as well.
            _AllSymbolsMightBeUsedToSub = impliedVolatilityUnerlying;
            //默认显示实例 当只有两个合约的时候 不需要 若有其他实例 做如下处理
            if (symbolsNeedToBeShowed != null)
            {
                // Requested symbols not among the underlyings are removed from the caller's own
                // list. That same list object then becomes _SelectedSymbols, so later changes
                // through either reference are shared.
                List<string> removeUnexist = new List<string>();
                //全部可能 在实际操作的时候只有一个 . do a double check 
                for (int i = 0; i < symbolsNeedToBeShowed.Count; i++)
                {
                    if (_AllSymbolsMightBeUsedToSub.Contains(symbolsNeedToBeShowed[i])) { }
                    else{
                        removeUnexist.Add(symbolsNeedToBeShowed[i]);
                        }
                   
                }
                //剔除之后 不处理
                for (int i = 0; i < removeUnexist.Count; i++)
                {
                      symbolsNeedToBeShowed.Remove(removeUnexist[i]);
                }
                _SelectedSymbols = symbolsNeedToBeShowed;
            }
            else
            {
                // The default selects the first underlying; an empty list makes First() throw
                // before the event is set.
                _SelectedSymbols = new List<string>() { _AllSymbolsMightBeUsedToSub.First() };
            }
            _ARE_ForAdapter.Set(); 
        }
        //IV的价差管理工作是传IV模式进来的
        public override List<string> EditSpreadBatch(List<string> symbolInfoBases,bool isEditSpread)
        {
            //直接返回就成了，因为传入的时候就是IFIM了
            //GetPerpareHostSubRequestAndProtocalInformation这个函数已经处理了IO IV转换的问题 从IO转换为IFIM
            //这个是输入原合约字母
            return symbolInfoBases;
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

        /// <summary>
        /// Orders by the year-month parsed with the spread header, near months first.
        /// </summary>
        public override List<string> SortTheList(List<string> unsortedList)
        {
            unsortedList = unsortedList.OrderBy(p => GlobalFunction.FullSpreadToYearAndMonthInt(SPREAD_HEADER, p))//近月在前
               .ToList();
            return unsortedList;
        }
        /// <summary>
        /// Labels take the year-month from the plain series name rather than from a full spread,
        /// and append "ATM".
        /// </summary>
        public override void InitializeSeries(List<string> strSymbols, ChartInfo<DateTime, double> chart, ColorManager colorManager, bool useColorManager = true)
        {
            base.InitializeSeries(strSymbols, chart, colorManager, useColorManager);
            foreach (var sInfo in chart.SeriesInfos.Values)
            {
                string szyuefen = GlobalFunction.SymbolToYearAndMonthString(sInfo.Name);
                sInfo.AliasForToggleButton = $"{szyuefen} - ATM";
                sInfo.AliasForLeftTopBorder = $"{szyuefen} - ATM";
            }
        }

        /// <summary>
        /// Exceptions from the base lookup are logged as exceptions and then rethrown to the
        /// caller.
        /// </summary>
        public override List<string> GetAllWantedSymbols(string exchangeCode, string classTypeInfoCode, string symbolType)
        {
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
        /// Two decimal places are used for every symbol.
        /// </summary>
        public override int GetActualTickSize(string symbol)
        {
            return 2;//小数点后面两位
        }
        /// <summary>
        /// Prefixes every message with the instance HASH and this adapter's name.
        /// </summary>
        protected override void WriteLog(string strMsg, bool bIsException = false)
        {
            QuikVolModule.WriteLog($"[{HASH}][QuikVolAdapterForIV]{strMsg}", bIsException);
        }
        #endregion

    }
}
