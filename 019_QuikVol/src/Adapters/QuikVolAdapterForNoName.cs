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
    class QuikVolAdapterForNoName : QuikVolAdapterBase
    {
        /// <summary>
        /// Adapter that asks another module for each month's ATM contract by message and finishes
        /// only when every month has answered.
        /// </summary>
        public readonly Puzzle.Interfaces.Infrastructure.IEventPlatform _QueryParityByRefEventPlatform;
        public readonly Puzzle.Interfaces.Infrastructure.IEventPlatform _ReturnParityByRefEventPlatform;//该pub sub模式是模块通信的机制 各模块具备独立运作能力
        private List<string> _AllMonthsSymbolWithoutPrice;//针对任一结束日的品种 均获取四个合约每个月的平值合约
        private HashSet<string> _AnsweredMonths = new HashSet<string>();
        #region Constructors
        public QuikVolAdapterForNoName(QuikVolViewModel vm, AutoResetEvent are)
            : base(vm, are)
        {
            _QueryParityByRefEventPlatform = QuikVolModule.EventPlatformFactory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.QueryParityByRef);//查询 发送请求是查询消息
            _ReturnParityByRefEventPlatform = QuikVolModule.EventPlatformFactory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.ReturnParityByRef);
            // Subscribed in the constructor so replies published right after InitializeAdapter are
            // not missed.
            _ReturnParityByRefEventPlatform.Subscribe(ReturnParityByRef);
            _AllMonthsSymbolWithoutPrice = new List<string>();
        }
        #endregion

        #region Functions
        /// <summary>
        /// symbols are in E.C.IO or E.P.IO format; "IOxxxxx"
        /// </summary>
        /// <param name="symbols"></param>
        /// <param name="month">Indicate which month, for i.e. "1809"</param>
        public override void InitializeAdapter(List<string> symbols, string month, List<string> symbolsNeedToBeShowed = null)
        {
            #region 被订阅的合约
            // Stored but never returned: GetTheSymbolsNeedToBeSub always gives null in this mode.
            _SelectedSymbols = symbolsNeedToBeShowed;
            #endregion
            
            for (int i = 0; i < symbols.Count; ++i)//遍历所有合约集合的对象
            {
                string[] items = symbols[i].Split('.');
                string str = string.Empty;
                int ii;
                for (ii = 0; ii < 5; ++ii)//SSE.SO.O.SE.1810.C.2.96875
                {
                    str = str + items[ii] + ".";
                }
                str = str.Remove(str.Length - 1);
                int x;
                // A month key is kept once, and only when its fifth field (the year-month) parses
                // as an integer, e.g. 1810 in SSE.SO.O.SE.1810.
                if (!_AllMonthsSymbolWithoutPrice.Contains(str) && int.TryParse(str.Split('.')[4], out x))//无价格合约 且　剩余时间正确解析
                {
                    _AllMonthsSymbolWithoutPrice.Add(str);
                }
            }
            for (int j = 0; j < _AllMonthsSymbolWithoutPrice.Count; j++)
            {
                //输入是年月 输出是对应品种的合约
                var p1 = Tuple.Create<string>(_AllMonthsSymbolWithoutPrice[j]);//把年月这个对象 传进去 以便于找到合约 找的时候通知消息过去
                // One query per month key; the replies arrive in ReturnParityByRef, so
                // _ARE_ForAdapter is not set here.
                _QueryParityByRefEventPlatform.Publish(p1);//没有价格的合约  返回的是具体的合约
            }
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
            return null;
        }
        /// <summary>
        /// Get the year and month from input. 
        /// </summary>
        /// <returns></returns>
        private string GetYearAndMonth(string header, string symbol)
        {
            if (symbol.Contains(header))
            {
                symbol = symbol.Replace(header, "");
            }
            return GlobalFunction.SymbolToYearAndMonthString(symbol);
        }
        public override void InitializeSeries(List<string> strSymbols, ChartInfo<DateTime, double> chart, ColorManager colorManager, bool useColorManager = true)
        {
            base.InitializeSeries(strSymbols, chart, colorManager, useColorManager);
            foreach (var sInfo in chart.SeriesInfos.Values)
            {
                string szbj = Util.GetSingleInstrumentInfo("SetPRIADJ", GlobalFunction.FullSpreadToSimpleSymbol(SPREAD_HEADER, sInfo.Name));
                string szyuefen = GlobalFunction.FullSpreadToYearAndMonthString(SPREAD_HEADER, sInfo.Name);
                string fcbj = GlobalFunction.FullSpreadToPriceString(SPREAD_HEADER, sInfo.Name);
                sInfo.AliasForToggleButton = $"{szyuefen} - 平值";
                sInfo.AliasForLeftTopBorder = $"{szyuefen} - {fcbj}{szbj}";
            }
        }
        /// <summary>
        /// X0XXXXX无价格合约查询回来的数据
        /// </summary>
        /// <param name="obj">First is Symbol without price, second is symbol with price</param>
        void ReturnParityByRef(object obj)
        {
            // A reply is taken only if it is a Tuple<string,string> for a known month key, with a
            // non-empty contract not already collected.
            Tuple<string, string> result = obj as Tuple<string, string>;
            if (result != null)
            {
                if (_AllMonthsSymbolWithoutPrice.Contains(result.Item1))
                {
                    _AnsweredMonths.Add(result.Item1);
                }
                if (_AllMonthsSymbolWithoutPrice.Contains(result.Item1) && result.Item2 != string.Empty && !_AllSymbolsMightBeUsedToSub.Contains(result.Item2))
                {//如果合集里包含了具体的合约 且合约不为空 运行的合集还不包含这个具体的合约
                    _AllSymbolsMightBeUsedToSub.Add(result.Item2);//项合集中添加这个具体合约
                    WriteLog($"{result.Item2} is collected. ");
                }
            }
            // Completion is counted by answered months; the count check also runs for objects
            // that are not Tuple<string,string>.
            if (_AnsweredMonths.Count == _AllMonthsSymbolWithoutPrice.Count)//每个月都有的平值合约的数量足够了（有几个月就统计几个合约）
            {
                _AllSymbolsMightBeUsedToSub = EditSpreadBatch(_AllSymbolsMightBeUsedToSub, true);
                _ARE_ForAdapter.Set();//ARE安排完成后 此时进入运行模式了
                WriteLog("AllFullSpreads are all collected. ");
                // Unsubscribing after completion keeps later replies from adding to a list that
                // has already been converted to spreads.
                _ReturnParityByRefEventPlatform.Unsubscribe(ReturnParityByRef);
            }
        }

        public override List<string> SortTheList(List<string> unsortedList)
        {
            unsortedList = unsortedList.OrderBy(p => GlobalFunction.FullSpreadToYearAndMonthInt(SPREAD_HEADER, p))
                .ToList();
            return unsortedList;
        }
        protected override void WriteLog(string strMsg, bool bIsException = false)
        {
            QuikVolModule.WriteLog($"[{HASH}][QuikVolAdapterForNoName]{strMsg}", bIsException);
        }
        #endregion
    }
}
