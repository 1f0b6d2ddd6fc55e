/*
 * Builds a grouped quote grid from classification groups and keeps its rows current from
 * quote-service events. Initial turns each group into a GroupItemModel in ItemsSource and each
 * symbol into a QuoteItemModel, indexing rows by full symbol in m_mapQuoteInfo, which every later
 * update uses to find the rows to write. Start attaches the quote and user-defined data handlers
 * and subscribes every mapped symbol plus two user-defined feeds per symbol named with this
 * instance's guid; Stop detaches and unsubscribes the same names. Working-order and position
 * totals are summed from the public per-account dictionaries, filtered by list_filter_account, and
 * written to matching rows.
 */
using I4Framework;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Quote;
using StockQuote.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace StockQuote.ViewModels
{
    public class StockQuoteViewModel : BindableBase
    {
        public string CategoryCode
        {
            get { return _CategoryCode; }
            set { SetProperty(ref _CategoryCode, value); }
        }
        public string CategoryName
        {
            get { return _CategoryName; }
            set { SetProperty(ref _CategoryName, value); }
        }

        /// <summary>
        /// Read once from StockQuoteModule when the type is first used and shared by every
        /// instance; each instance still attaches and detaches its own handlers in Start and Stop.
        /// </summary>
        private static readonly IQuoteService m_objQuoteAPI = StockQuoteModule.m_objQuoteService;
        /// <summary>
        /// Full symbol to every row showing it; a list because the same symbol can sit in more than
        /// one group, and each update writes to all of them.
        /// </summary>
        private Dictionary<string, List<QuoteItemModel>> m_mapQuoteInfo = new Dictionary<string, List<QuoteItemModel>>();
        public ObservableCollection<BindableBase> ItemsSource { get; } = new ObservableCollection<BindableBase>();
        public List<string> VarietyName { get; set; } = new List<string>();
        /// <summary>
        /// Names of the user-defined subscriptions this instance requested; OnUserDefineData
        /// ignores any event whose name is not in this list.
        /// </summary>
        private List<string> list_ud_quote_sub_key = new List<string>();
        private string _CategoryName = "";
        private string _CategoryCode = "";
        /// <summary>
        /// One guid per instance, appended to user-defined subscription names so two view models
        /// subscribing the same symbol request differently named feeds and can tell their data
        /// apart.
        /// </summary>
        private Guid guid = Guid.NewGuid();
        /// <summary>
        /// Account to symbol to working quantity, filled from outside; UpdateWorkingOrderQty only
        /// reads these, so they must hold the new values before it is called.
        /// </summary>
        public Dictionary<string, Dictionary<string, int>> dict_workingBuyQty = new Dictionary<string, Dictionary<string, int>>();
        public Dictionary<string, Dictionary<string, int>> dict_workingSellQty = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// Accounts to count in the totals; when empty, every account found in the dictionaries is
        /// counted.
        /// </summary>
        public List<string> list_filter_account = new List<string>();
        /// <summary>
        /// Account to symbol to position quantity, read by UpdatePosition under the same account
        /// filter.
        /// </summary>
        public Dictionary<string, Dictionary<string, int>> dict_acc_position = new Dictionary<string, Dictionary<string, int>>();
        public StockQuoteViewModel()
        {
        }

        /// <summary>
        /// Category name and code come from the first entry's ExchangeInfo, while each entry itself
        /// is cast to ClassificationsGroupInfo for its group name and code; a failed cast throws,
        /// is logged, and leaves the groups built so far in ItemsSource. An empty list logs and
        /// returns without changing anything.
        /// </summary>
        public void Initial(List<ClassTypeInfo> arrClassTypeInfo)
        {
            try
            {
                WriteLog("Initial()");

                if (arrClassTypeInfo.Count == 0)
                {
                    WriteLog("Initial() doesn't have symbol");
                    return;
                }

                CategoryName = ((ClassificationsGroupInfo)arrClassTypeInfo[0].ExchangeInfo).Name;
                CategoryCode = ((ClassificationsGroupInfo)arrClassTypeInfo[0].ExchangeInfo).Code;
                VarietyName.Clear();

                for (int i = 0; i < arrClassTypeInfo.Count; i++)
                {
                    GroupItemModel ClassficationsGroupItemModel = new GroupItemModel(ItemsSource);
                    ClassficationsGroupItemModel.GroupName = ((ClassificationsGroupInfo)arrClassTypeInfo[i]).Name;
                    ItemsSource.Add(ClassficationsGroupItemModel);

                    VarietyName.Add(((ClassificationsGroupInfo)arrClassTypeInfo[i]).Code);

                    foreach (SymbolInfoBase tmpSymbolInfoBase in arrClassTypeInfo[i].SymbolInfoHashSet)
                    {
                        QuoteItemModel tmpQuoteItemModel = new QuoteItemModel();
                        // Contract is the fourth dot-separated part of the symbol, e.g. "A.B.C.D"
                        // gives "D"; a symbol with fewer than four parts throws here and aborts
                        // the rest of Initial.
                        tmpQuoteItemModel.Contract = tmpSymbolInfoBase.Symbol.Split('.')[3];
                        tmpQuoteItemModel.ContractName = tmpSymbolInfoBase.Name;
                        ClassficationsGroupItemModel.AddQuoteItem(tmpQuoteItemModel);

                        // A symbol seen again, in this group or another, gets its new row appended
                        // to the existing list instead of a second key.
                        if (!m_mapQuoteInfo.ContainsKey(tmpSymbolInfoBase.Symbol))
                        {
                            m_mapQuoteInfo.Add(tmpSymbolInfoBase.Symbol, new List<QuoteItemModel>());
                        }
                        m_mapQuoteInfo[tmpSymbolInfoBase.Symbol].Add(tmpQuoteItemModel);
                    }

                    ClassficationsGroupItemModel.IsExpanded = true;
                }

                // Subscribes as soon as rows exist; Start calls SubSymbol again after attaching
                // the handlers.
                SubSymbol();
            }
            catch (Exception ex)
            {
                WriteLog($"Initial() {ex}", true);
            }
        }

        public void Start()
        {
            try
            {
                WriteLog("Start()");

                // Handlers are attached before SubSymbol so updates that follow the subscription
                // requests already have a receiver.
                m_objQuoteAPI.OnQuoteData += QuoteService_OnQuoteData;
                m_objQuoteAPI.OnUserDefineData += OnUserDefineData;
                SubSymbol();
            }
            catch (Exception ex)
            {
                WriteLog($"Start() {ex}", true);
            }
        }


        public void Stop()
        {
            try
            {
                WriteLog("Stop()");

                // Detaches before unsubscribing, so no further event reaches this instance once
                // Stop begins.
                m_objQuoteAPI.OnQuoteData -= QuoteService_OnQuoteData;
                m_objQuoteAPI.OnUserDefineData -= OnUserDefineData;
                UnsubSymbol();
            }
            catch (Exception ex)
            {
                WriteLog($"Stop() {ex}", true);
            }
        }

        /// <summary>
        /// For each mapped symbol, requests plain quotes and two user-defined feeds. With symbol S
        /// and guid G the names are "UD.AEQ.S.G_1", asking for RTHV
        /// 1,5,10,20,30,40,60,80,90,120,180, and "UD.AEQ.S.G_2", asking for RTHV 1,245; both names
        /// are recorded so their data passes the filter in OnUserDefineData.
        /// </summary>
        private void SubSymbol()
        {
            // Works on a snapshot of the map so the loop runs over a fixed list of pairs.
            List<KeyValuePair<string, List<QuoteItemModel>>> tmpKeyValuePairSet = m_mapQuoteInfo.ToList();
            for (int i = 0; i < tmpKeyValuePairSet.Count; i++)
            {
                m_objQuoteAPI.SubSymbol(tmpKeyValuePairSet[i].Key);

                WriteLog($"SubSymbol() {tmpKeyValuePairSet[i].Key}");

                string tmpTargetSymbol = $"TargetSymbol={tmpKeyValuePairSet[i].Key};" +
                    $"IVAge=1,30,60,90;" +
                    $"RTHV=1,5,10,20,30,40,60,80,90,120,180";
                string tmpTargetName = $"UD.AEQ.{tmpKeyValuePairSet[i].Key}" +
                    $".{guid.ToString()}_1";
                list_ud_quote_sub_key.Add(tmpTargetName);
                m_objQuoteAPI.SubUserDefine(tmpTargetName, tmpTargetSymbol);
                tmpTargetSymbol = $"TargetSymbol={tmpKeyValuePairSet[i].Key};" +
                    $"IVAge=1,30,60,90;" +
                    $"RTHV=1,245";
                tmpTargetName = $"UD.AEQ.{tmpKeyValuePairSet[i].Key}" +
                    $".{guid.ToString()}_2";
                list_ud_quote_sub_key.Add(tmpTargetName);
                m_objQuoteAPI.SubUserDefine(tmpTargetName, tmpTargetSymbol);
            }
        }

        /// <summary>
        /// Rebuilds the same "_1" and "_2" names from symbol and guid as SubSymbol did, so the
        /// names handed to UnSubUserDefine match those used at subscription.
        /// </summary>
        private void UnsubSymbol()
        {
            List<KeyValuePair<string, List<QuoteItemModel>>> tmpKeyValuePairSet = m_mapQuoteInfo.ToList();
            for (int i = 0; i < tmpKeyValuePairSet.Count; i++)
            {
                m_objQuoteAPI.UnSubSymbol(tmpKeyValuePairSet[i].Key);

                WriteLog($"UnsubSymbol() {tmpKeyValuePairSet[i].Key}");

                string tmpTargetSymbol = $"TargetSymbol={tmpKeyValuePairSet[i].Key};" +
                    $"IVAge=1,30,60,90;" +
                    $"RTHV=1,5,10,20,30,40,60,80,90,120,180,245";
                m_objQuoteAPI.UnSubUserDefine(
                    $"UD.AEQ.{tmpKeyValuePairSet[i].Key}.{guid.ToString()}_1",
                    tmpTargetSymbol);
                tmpTargetSymbol = $"TargetSymbol={tmpKeyValuePairSet[i].Key};" +
                    $"IVAge=1,30,60,90;" +
                    $"RTHV=1,245";
                m_objQuoteAPI.UnSubUserDefine(
                    $"UD.AEQ.{tmpKeyValuePairSet[i].Key}.{guid.ToString()}_2",
                    tmpTargetSymbol);
            }
        }


        /// <summary>
        /// Only names recorded by SubSymbol are processed; the name's suffix decides which
        /// historical volatility fields of the matching rows are written.
        /// </summary>
        private void OnUserDefineData(string symbol, UserDefineData quote)
        {
            // 必須是目前有訂閱的Symbol
            if (!list_ud_quote_sub_key.Contains(symbol)) return;

            // Strips the prefix and this instance's guid suffix back to the plain symbol, e.g.
            // "UD.AEQ.S.G_1" becomes "S", the key used in m_mapQuoteInfo.
            string strCleanSymbol = symbol.Replace("UD.AEQ.", "").Replace("." + guid.ToString() + "_1", "").Replace("." + guid.ToString() + "_2", "");
            try
            {
                if (m_mapQuoteInfo.ContainsKey(strCleanSymbol))
                {
                    List<QuoteItemModel> arrTmp = m_mapQuoteInfo[strCleanSymbol];
                    for (int i = 0; i < arrTmp.Count; i++)
                    {
                        // The "_1" feed fills HV5 through HV180 from RTHV slots 1 to 10 in order;
                        // the "_2" feed fills only HV245, from slot 1.
                        if (symbol.EndsWith("_1"))
                        {
                            arrTmp[i].HV5 = quote.RTHV1String;
                            arrTmp[i].HV10 = quote.RTHV2String;
                            arrTmp[i].HV20 = quote.RTHV3String;
                            arrTmp[i].HV30 = quote.RTHV4String;
                            arrTmp[i].HV40 = quote.RTHV5String;
                            arrTmp[i].HV60 = quote.RTHV6String;
                            arrTmp[i].HV80 = quote.RTHV7String;
                            arrTmp[i].HV90 = quote.RTHV8String;
                            arrTmp[i].HV120 = quote.RTHV9String;
                            arrTmp[i].HV180 = quote.RTHV10String;
                        }
                        else if (symbol.EndsWith("_2"))
                        {
                            arrTmp[i].HV245 = quote.RTHV1String;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"OnUserDefineData() {ex}", true);
            }
        }

        /// <summary>
        /// Copies one quote update into every row for the symbol; symbols not in the map are
        /// ignored and any exception is logged.
        /// </summary>
        private void QuoteService_OnQuoteData(string symbol, QuoteData quoteData)
        {
            try
            {
                if (m_mapQuoteInfo.ContainsKey(symbol))
                {
                    List<QuoteItemModel> arrTmp = m_mapQuoteInfo[symbol];
                    // Split once outside the loop; its third part becomes each row's Exchange,
                    // e.g. "A.B.C.D" gives "C".
                    string[] SymbolSplit = symbol.Split('.');

                    for (int i = 0; i < arrTmp.Count; i++)
                    {
                        arrTmp[i].LastPrice = quoteData.TradingPriceString;
                        arrTmp[i].Ask = quoteData.AskString;
                        arrTmp[i].Bid = quoteData.BidString;
                        arrTmp[i].AskQty = quoteData.AskVolume.ToString();
                        arrTmp[i].BidQty = quoteData.BidVolume.ToString();
                        arrTmp[i].NetChg = quoteData.ChangeString;
                        arrTmp[i].Chg = quoteData.ChangePercentString;
                        arrTmp[i].Volume = quoteData.TradeQuantity.ToString();
                        // Volume-like values pass through ConvertTCoreValue, so long.MinValue
                        // shows as "-" instead of a number.
                        arrTmp[i].TotalVolume = ConvertTCoreValue(quoteData.TradeVolume);
                        arrTmp[i].High = quoteData.HighPriceString;
                        arrTmp[i].Low = quoteData.LowPriceString;
                        arrTmp[i].UpdateTime = quoteData.FilledTimeString;
                        arrTmp[i].OpeningPrice = quoteData.OpeningPriceString;
                        arrTmp[i].UpperLimitPrice = quoteData.UpperLimitPriceString;
                        arrTmp[i].LowerLimitPrice = quoteData.LowerLimitPriceString;
                        arrTmp[i].YesterdayClosedPrice = quoteData.YClosedPriceString;
                        arrTmp[i].YesterdayTradeVolume = ConvertTCoreValue(quoteData.YTradeVolume);
                        arrTmp[i].OpenInterest = ConvertTCoreValue(quoteData.OpenInterest);
                        arrTmp[i].YesterdayOpenInterest = ConvertTCoreValue(quoteData.YOpenInterest);
                        arrTmp[i].TradeStatus = quoteData.TradeStatusString;
                        // The buy/sell flag becomes a colour code through GetColorType.
                        arrTmp[i].ColorVolume = GetColorType(quoteData.FlagOfBuySell);
                        // Tick direction compares the trading price with the reference price, not
                        // with the previous trade.
                        arrTmp[i].LastTickUpDownType = ConvertToTickUpDownType(quoteData.TradingPriceString, quoteData.ReferencePriceString);
                        // Amount is formatted as a money value with digit grouping.
                        arrTmp[i].Amount = ConvertTCoreValue(quoteData.Amount, true);
                        arrTmp[i].Exchange = SymbolSplit[2];
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"QuoteService_OnQuoteData() {ex}", true);
            }
        }

        /// <summary>
        /// A non-empty symbol recomputes just that symbol: counted accounts' quantities are summed
        /// and written to its rows, giving 0 when no account holds it. Null or empty recomputes all
        /// symbols.
        /// </summary>
        public void UpdateWorkingOrderQty(string strSymbol)
        {
            try
            {
                // 若為唯一單改
                if (!string.IsNullOrEmpty(strSymbol))
                {
                    int WorkBuys = 0;
                    int WorkSells = 0;
                    // Iterates over a copy of the keys so the loop works on a fixed set of
                    // accounts.
                    foreach (string account in dict_workingBuyQty.Keys.ToList())
                    {
                        // 如果沒有filter 或是filter 裡有此 account
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {

                            if (dict_workingBuyQty[account].ContainsKey(strSymbol))
                            {
                                WorkBuys += dict_workingBuyQty[account][strSymbol];
                            }
                        }
                    }
                    foreach (string account in dict_workingSellQty.Keys.ToList())
                    {
                        // 如果沒有filter 或是filter 裡有此 account
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            if (dict_workingSellQty[account].ContainsKey(strSymbol))
                            {
                                WorkSells += dict_workingSellQty[account][strSymbol];
                            }
                        }
                    }
                    if (m_mapQuoteInfo.ContainsKey(strSymbol))
                    {
                        List<QuoteItemModel> arrTmp = m_mapQuoteInfo[strSymbol];
                        for (int i = 0; i < arrTmp.Count; i++)
                        {
                            arrTmp[i].WorkBuys = WorkBuys;
                            arrTmp[i].WorkSells = WorkSells;
                        }
                    }

                }
                // 若為Refresh 所有單
                else
                {
                    // Every row is zeroed first because the loops below only write symbols that
                    // still appear in the sums; a symbol whose orders have all gone would
                    // otherwise keep its old total.
                    foreach (string symbol in m_mapQuoteInfo.Keys)
                    {
                        List<QuoteItemModel> arrTmp = m_mapQuoteInfo[symbol];
                        for (int i = 0; i < arrTmp.Count; i++)
                        {
                            arrTmp[i].WorkBuys = 0;
                            arrTmp[i].WorkSells = 0;
                        }
                    }

                    // Per-symbol sums over counted accounts, e.g. buys A {S:2} and B {S:3} give S
                    // = 5 with no filter and S = 2 when the filter holds only A.
                    Dictionary<string, int> dict_buys = new Dictionary<string, int>();
                    Dictionary<string, int> dict_sells = new Dictionary<string, int>();
                    foreach (string account in dict_workingBuyQty.Keys.ToList())
                    {
                        // 如果沒有filter 或是filter 裡有此 account
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            foreach (string symbol in dict_workingBuyQty[account].Keys.ToList())
                            {
                                if (!dict_buys.ContainsKey(symbol))
                                {
                                    dict_buys[symbol] = 0;
                                }
                                dict_buys[symbol] += dict_workingBuyQty[account][symbol];
                            }
                        }
                    }
                    foreach (string account in dict_workingSellQty.Keys.ToList())
                    {
                        // 如果沒有filter 或是filter 裡有此 account
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            foreach (string symbol in dict_workingSellQty[account].Keys.ToList())
                            {
                                if (!dict_sells.ContainsKey(symbol))
                                {
                                    dict_sells[symbol] = 0;
                                }
                                dict_sells[symbol] += dict_workingSellQty[account][symbol];
                            }
                        }
                    }

                    foreach (string symbol in dict_buys.Keys)
                    {
                        // Sums for symbols with no rows in this view are skipped.
                        if (m_mapQuoteInfo.ContainsKey(symbol))
                        {
                            List<QuoteItemModel> arrTmp = m_mapQuoteInfo[symbol];
                            for (int i = 0; i < arrTmp.Count; i++)
                            {
                                arrTmp[i].WorkBuys = dict_buys[symbol];
                            }
                        }
                    }

                    foreach (string symbol in dict_sells.Keys)
                    {
                        if (m_mapQuoteInfo.ContainsKey(symbol))
                        {
                            List<QuoteItemModel> arrTmp = m_mapQuoteInfo[symbol];
                            for (int i = 0; i < arrTmp.Count; i++)
                            {
                                arrTmp[i].WorkSells = dict_sells[symbol];
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                WriteLog($"UpdateWorkingOrderQty() {ex}", true);
            }
        }

        /// <summary>
        /// Only objPosition.Symbol is read; the total comes from dict_acc_position, so that
        /// dictionary must already hold the new quantity. Null refreshes every symbol in the same
        /// zero-then-fill way as UpdateWorkingOrderQty.
        /// </summary>
        public void UpdatePosition(Position objPosition)
        {
            try
            {
                // 若為唯一單改
                if (objPosition != null)
                {
                    string symbol = objPosition.Symbol;

                    int position = 0;
                    foreach (string account in dict_acc_position.Keys.ToList())
                    {
                        // 如果沒有filter 或是filter 裡有此 account
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            if (dict_acc_position[account].ContainsKey(symbol))
                            {
                                position += dict_acc_position[account][symbol];
                            }
                        }
                    }

                    if (m_mapQuoteInfo.ContainsKey(symbol))
                    {
                        List<QuoteItemModel> arrTmp = m_mapQuoteInfo[symbol];
                        for (int i = 0; i < arrTmp.Count; i++)
                        {
                            arrTmp[i].Position = position;
                        }
                    }

                }
                // 若為Refresh 所有單
                else
                {
                    // Zeroed first so symbols absent from every counted account end at 0.
                    foreach (string symbol in m_mapQuoteInfo.Keys)
                    {
                        List<QuoteItemModel> arrTmp = m_mapQuoteInfo[symbol];
                        for (int i = 0; i < arrTmp.Count; i++)
                        {
                            arrTmp[i].Position = 0;
                        }
                    }

                    // Net position per symbol across counted accounts, e.g. A {S:4} and B {S:-1}
                    // give S = 3.
                    Dictionary<string, int> dict_position = new Dictionary<string, int>();
                    foreach (string account in dict_acc_position.Keys.ToList())
                    {
                        // 如果沒有filter 或是filter 裡有此 account
                        if (list_filter_account.Count == 0 || list_filter_account.Contains(account))
                        {
                            foreach (string symbol in dict_acc_position[account].Keys.ToList())
                            {
                                if (!dict_position.ContainsKey(symbol))
                                {
                                    dict_position[symbol] = 0;
                                }
                                dict_position[symbol] += dict_acc_position[account][symbol];
                            }
                        }
                    }

                    foreach (string symbol in dict_position.Keys)
                    {
                        if (m_mapQuoteInfo.ContainsKey(symbol))
                        {
                            List<QuoteItemModel> arrTmp = m_mapQuoteInfo[symbol];
                            for (int i = 0; i < arrTmp.Count; i++)
                            {
                                arrTmp[i].Position = dict_position[symbol];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"UpdatePosition() {ex}", true);
            }
        }
        /// <summary>
        /// long.MinValue is treated as no value and shown as "-". Money values use "N0", grouped
        /// with no decimals, e.g. 1234567 gives "1,234,567" under a culture with comma grouping;
        /// other values are plain digits.
        /// </summary>
        private string ConvertTCoreValue(long lValue, bool bIsMoneyType = false)
        {
            if (lValue == long.MinValue)
            {
                return "-";
            }
            else
            {
                if (bIsMoneyType)
                {
                    return lValue.ToString("N0");
                }
                else
                {
                    return lValue.ToString();
                }
            }
        }
        /// <summary>
        /// Flag 2 maps to 1, flag 1 maps to 2, and every other value maps to 0.
        /// </summary>
        private int GetColorType(long lLower)
        {
            switch (lLower)
            {
                case 2:
                    return 1;
                case 1:
                    return 2;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Both strings must parse as decimals under the current culture; if either fails or the
        /// prices are equal the result is SameTick. E.g. "101.5" against "101" gives UpTick.
        /// </summary>
        private TickUpDownTypeEnum ConvertToTickUpDownType(string strNewPriceString, string strOldPriceString)
        {
            decimal newPrice;
            decimal oldPrice;
            if (decimal.TryParse(strNewPriceString, out newPrice) && decimal.TryParse(strOldPriceString, out oldPrice))
            {
                if (newPrice > oldPrice)
                {
                    return TickUpDownTypeEnum.UpTick;
                }
                else if (newPrice < oldPrice)
                {
                    return TickUpDownTypeEnum.DownTick;
                }
            }
            return TickUpDownTypeEnum.SameTick;
        }
        /// <summary>
        /// Prefixes the category name in brackets; before Initial sets it the prefix is "[]".
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            StockQuoteModule.WriteLog($"[{CategoryName}]{strMsg}", bIsException);
        }
    }
}
