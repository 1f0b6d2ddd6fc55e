/*
 * Backs a strategy order screen: it keeps the order legs (SymbolItem) shown in the view,
 * subscribes to quotes and greeks for them, and turns the selected legs into orders through the
 * order service. SetServiceEvents attaches the quote, symbol-info and trade handlers, and
 * UnSetServiceEvents detaches them. SubSymbol fills list_sub_symbol, which the quote and greeks
 * handlers check before they touch a leg; UnSubSymbols reverses that. Greeks updates and
 * underlying quotes store raw values and queue a request, and a one-shot two-second timer then
 * sums portfolio Delta, Gamma, Theta and Vega over symbolItems into bound strings. SendOrder
 * handles the Send, Cancel and Chase keys, and incoming strategy reports update fill fields on the
 * leg whose symbol matches.
 */
using I4Framework;
using Newtonsoft.Json;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using StrategyOrder.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;

namespace StrategyOrder.ViewModels
{
    public class StrategyOrderViewModel : BindableBase
    {
        /// <summary>
        /// Shared logger from the module, used for the debug lines on send, cancel, chase and
        /// resend.
        /// </summary>
        private static readonly Puzzle.Interfaces.Infrastructure.ICommonLogs commonLogs = StrategyOrderModule.CommonLogs;

        /// <summary>
        /// Order service from the module; every send, cancel, chase and resend goes through it, and
        /// SetServiceEvents attaches the account and report handlers to it.
        /// </summary>
        public readonly IOrderService TradeAPI = StrategyOrderModule.OrderService;

        /// <summary>
        /// Quote service shared by every instance; subscriptions for legs, their greeks and their
        /// underlyings all go through it.
        /// </summary>
        private static readonly IQuoteService QuoteAPI = StrategyOrderModule.QuoteService;

        /// <summary>
        /// Assigned from outside; the order methods and report handlers read StrategyGuid,
        /// OrderGuid and Tag from it, so it must be set before any of them run.
        /// </summary>
        public StrategyOrderView view;

        /// <summary>
        /// Legs shown on screen; the greeks sum, Send, Cancel, Chase and the report matching all
        /// walk this collection.
        /// </summary>
        public ObservableCollection<SymbolItem> symbolItems = new ObservableCollection<SymbolItem>();

        /// <summary>
        /// Maps a subscribed symbol to its leg. OnQuoteData indexes it with quote.Symbol for any
        /// symbol in list_sub_symbol, so each subscribed symbol needs an entry here.
        /// </summary>
        public Dictionary<string, SymbolItem> dict_symbol_item = new Dictionary<string, SymbolItem>();

        /// <summary>
        /// Symbols subscribed through SubSymbol. A symbol added twice appears twice and is
        /// unsubscribed twice by UnSubSymbols.
        /// </summary>
        public List<string> list_sub_symbol = new List<string>();

        /// <summary>
        /// Reference count per underlying of "TC.O" legs, so an underlying is subscribed when its
        /// first leg arrives and unsubscribed when the count returns to zero. Its keys also tell
        /// OnQuoteData which quotes are underlying prices. Keys are never removed.
        /// </summary>
        private Dictionary<string, int> dict_underlying_sub_count = new Dictionary<string, int>();

        /// <summary>
        /// Last raw TradingPrice per underlying; the Gamma sum reads it and skips legs whose
        /// underlying has no entry yet.
        /// </summary>
        private Dictionary<string, long> dict_underlying_price = new Dictionary<string, long>();

        /// <summary>
        /// Raw greeks per subscribed symbol, kept unscaled; UpdateGreeks divides them down.
        /// </summary>
        private Dictionary<string, long> dict_symbol_delta = new Dictionary<string, long>();

        private Dictionary<string, long> dict_symbol_gamma = new Dictionary<string, long>();

        private Dictionary<string, long> dict_symbol_theta = new Dictionary<string, long>();

        private Dictionary<string, long> dict_symbol_vega = new Dictionary<string, long>();

        /// <summary>
        /// One timestamp shared by the history entry and by every leg sent in the same Send.
        /// </summary>
        private DateTime SendOrderTime;

        /// <summary>
        /// Delta, Gamma, Theta and Vega hold formatted sums written by UpdateGreeks and are set to
        /// empty by UnSubSymbols.
        /// </summary>
        private string _Delta;
        public string Delta
        {
            get { return _Delta; }
            set { SetProperty(ref _Delta, value); }
        }
        private string _Gamma;
        public string Gamma
        {
            get { return _Gamma; }
            set { SetProperty(ref _Gamma, value); }
        }

        private string _Theta;
        public string Theta
        {
            get { return _Theta; }
            set { SetProperty(ref _Theta, value); }
        }

        private string _Vega;
        public string Vega
        {
            get { return _Vega; }
            set { SetProperty(ref _Vega, value); }
        }

        /// <summary>
        /// Tick count passed to ChaseStrategyOrder for every chased leg; it defaults to 1.
        /// </summary>
        private int _ChaseTick = 1;
        public int ChaseTick
        {
            get { return _ChaseTick; }
            set { SetProperty(ref _ChaseTick, value); }
        }

        private bool _EnableButton;
        public bool EnableButton
        {
            get { return _EnableButton; }
            set { SetProperty(ref _EnableButton, value); }
        }

        private bool _SelectAll;
        public bool SelectAll
        {
            get { return _SelectAll; }
            set { SetProperty(ref _SelectAll, value); }
        }

        /// <summary>
        /// One-shot timer; null means no recalculation is pending. Because StartGreeksTimer creates
        /// it only when null, all updates within two seconds collapse into one UpdateGreeks run.
        /// </summary>
        private Timer greeksTimer;
        /// <summary>
        /// The entries are only markers: a non-empty queue means a recalculation was requested
        /// since the last run.
        /// </summary>
        private Queue<string> greeksQueue = new Queue<string>();

        /// <summary>
        /// Set to true when Send obtains a fresh order guid from the view.
        /// </summary>
        private bool need_LoadHistoryList;

        public StrategyOrderViewModel()
        {
        }

        /// <summary>
        /// Subscribes each service's events while holding a lock on that service, and subscribes
        /// the "App_MarginIsInteger" topic so OnSetTopic fires when that setting changes. Each call
        /// adds the handlers again, so pair each call with one UnSetServiceEvents.
        /// </summary>
        public void SetServiceEvents()
        {
            lock (QuoteAPI)
            {
                QuoteAPI.OnInitialized += OnInitialized;
                QuoteAPI.OnQuoteData += OnQuoteData;
                QuoteAPI.OnGreeksData += OnGreeksData;
                QuoteAPI.OnSetTopic += OnSetTopic;
                QuoteAPI.TopicSub("App_MarginIsInteger");
            }
            lock (StrategyOrderModule.SymbolInfoService)
            {
                StrategyOrderModule.SymbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
            }
            lock (TradeAPI)
            {
                TradeAPI.OnAccountUpdate += OnAccountUpdate;
                TradeAPI.OnStrategyReport += OnStrategyReport;
                TradeAPI.OnQueryStrategyReport += OnQueryStrategyReport;
            }
        }

        /// <summary>
        /// Reverses SetServiceEvents: the topic is unsubscribed first, then every handler is
        /// removed under the same locks.
        /// </summary>
        public void UnSetServiceEvents()
        {
            lock (QuoteAPI)
            {
                QuoteAPI.TopicUnsub("App_MarginIsInteger");
                QuoteAPI.OnInitialized -= OnInitialized;
                QuoteAPI.OnQuoteData -= OnQuoteData;
                QuoteAPI.OnGreeksData -= OnGreeksData;
                QuoteAPI.OnSetTopic -= OnSetTopic;
            }
            lock (StrategyOrderModule.SymbolInfoService)
            {
                StrategyOrderModule.SymbolInfoService.SymbolInfoUpdate -= SymbolInfoService_SymbolInfoUpdate;
            }
            lock (TradeAPI)
            {
                TradeAPI.OnAccountUpdate -= OnAccountUpdate;
                TradeAPI.OnStrategyReport -= OnStrategyReport;
                TradeAPI.OnQueryStrategyReport -= OnQueryStrategyReport;
            }
        }

        private void OnInitialized()
        {
        }

        /// <summary>
        /// Rebuilds Common.list_tradingAccount from the service and keeps the first entry for each
        /// BrokerId and AccountId pair. For example, (B1,A1), (B1,A1), (B2,A1) leaves two accounts.
        /// Each leg then refreshes its own account.
        /// </summary>
        public void OnAccountUpdate()
        {
            Common.list_tradingAccount.Clear();
            foreach (var item in TradeAPI.GetTradingAccount().ToList())
            {
                bool isExist = false;
                foreach (var listedAccount in Common.list_tradingAccount)
                {
                    if (listedAccount.BrokerId == item.BrokerId
                        && listedAccount.AccountId == item.AccountId)
                    {
                        isExist = true;
                        break;
                    }
                }
                if (!isExist)
                {
                    Common.list_tradingAccount.Add(item);
                }
            }

            foreach (var item in symbolItems)
            {
                item.UpdateAccount();
            }
        }

        /// <summary>
        /// Serves two roles. A subscribed leg gets its last, bid and ask copied, plus a Price
        /// chosen by PriceType. An underlying gets its price stored and a greeks recalculation
        /// queued. The membership check uses the symbol argument, but the lookup uses quote.Symbol.
        /// </summary>
        private void OnQuoteData(string symbol, QuoteData quote)
        {
            if (list_sub_symbol.Contains(symbol))
            {
                SymbolItem item = dict_symbol_item[quote.Symbol];
                item.TradingPrice = quote.TradingPriceString;
                item.Bid = quote.BidString;
                item.Ask = quote.AskString;

                // Type 0 takes the price on the far side of the book: a buy (Side 1) gets the ask
                // and a sell (Side 2) gets the bid. Type 1 does the reverse. Types 2 to 4 take the
                // last trade. With bid 100 and ask 101, a buy shows 101 under type 0 and 100 under
                // type 1. Other sides or types leave Price unchanged.
                switch (item.PriceType)
                {
                    case 0:
                        if (item.Side == 1)//´óÂň
                        {
                            item.Price = quote.AskString;
                        }
                        else if (item.Side == 2)//ĂôłöŁ¨ÂôłöŇ˛ČˇÂňĽŰŁ©
                        {
                            item.Price = quote.BidString;
                        }
                        break;
                    case 1:
                        if (item.Side == 1)//´óÂň
                        {
                            item.Price = quote.BidString;
                        }
                        else if (item.Side == 2)//ĂôłöŁ¨ÂôłöŇ˛ČˇÂňĽŰŁ©
                        {
                            item.Price = quote.AskString;
                        }
                        break;
                    case 2:
                        item.Price = quote.TradingPriceString;
                        break;
                    case 3:
                        item.Price = quote.TradingPriceString;
                        break;
                    case 4:
                        item.Price = quote.TradingPriceString;
                        break;
                }
            }

            // Only symbols counted as underlyings go on. A symbol that is both a leg and an
            // underlying gets both updates, and a count of zero still passes because keys stay.
            bool is_Underlying = false;
            if(dict_underlying_sub_count.ContainsKey(quote.Symbol))
            {
                is_Underlying = true;
            }
            if (!is_Underlying)
                return;

            if (dict_underlying_sub_count.ContainsKey(quote.Symbol))
            {
                // The raw long price is stored, not the display string; the Gamma formula scales
                // it by 10^10.
                dict_underlying_price[quote.Symbol] = quote.TradingPrice;
                StartGreeksTimer();
            }
        }

        /// <summary>
        /// Stores each greek for subscribed symbols, keyed by greeks.Symbol. long.MinValue is
        /// stored as 0, so the leg still adds zero rather than a huge negative number. Then it
        /// queues a recalculation.
        /// </summary>
        private void OnGreeksData(string symbol, GreeksData greeks)
        {
            if (list_sub_symbol.Contains(symbol))
            {
                dict_symbol_delta[greeks.Symbol] = greeks.Delta == long.MinValue ? 0 : greeks.Delta;
                dict_symbol_gamma[greeks.Symbol] = greeks.Gamma == long.MinValue ? 0 : greeks.Gamma;
                dict_symbol_theta[greeks.Symbol] = greeks.Theta == long.MinValue ? 0 : greeks.Theta;
                dict_symbol_vega[greeks.Symbol] = greeks.Vega == long.MinValue ? 0 : greeks.Vega;
                StartGreeksTimer();
            }
        }

        /// <summary>
        /// Debounces recalculation: due time 2000 ms with period 0 fires once. The quote, greeks
        /// and topic handlers all call it.
        /// </summary>
        private void StartGreeksTimer()
        {
            greeksQueue.Enqueue("1");
            if (greeksTimer == null)
            {
                greeksTimer = new Timer(UpdateGreeks, null, 2 * 1000, 0);
            }
        }

        /// <summary>
        /// Disposes the timer and nulls it first, so updates that arrive during the sum start a
        /// fresh timer. It returns early when no request is queued.
        /// </summary>
        private void UpdateGreeks(object state)
        {
            if (greeksTimer != null)
            {
                greeksTimer.Dispose();
                greeksTimer = null;
            }

            if (greeksQueue.Count > 0)
            {
                greeksQueue.Clear();
            }
            else
            {
                return;
            }

            //TimerCallbackÓĐż˝±´»úÖĆŁ¬˛»ĐčŇŞÓĂlockŁ¬»áµĽÖÂUIĂ»ČËżŘÖĆµÄ
            string margin = I4Framework.Func.GetAppGlobalPermanentData("MarginIsInteger", "0", false);
            {
                // margin is the global MarginIsInteger value read just above, with "0" as its
                // default; it only chooses the output format.
                decimal sum_Delta = 0;
                decimal sum_Gamma = 0;
                decimal sum_Theta = 0;
                decimal sum_Vega = 0;
                foreach (var item in symbolItems)
                {
                    string symbol = item.Symbol;
                    // Signed quantity: Qty, negated for Side 2. A sell of 3 gives -3, and any
                    // other Side counts as positive.
                    int side = item.Qty;
                    if (item.Side == 2)
                    {
                        side = side * -1;
                    }
                    // The multiplier comes from instrument info field "6".
                    var multiplierText = Util.GetSingleInstrumentInfo("6", symbol);//ĘÇ·ńĽŻÖĐÓĂÓÚĽĆËăGreeks
                    decimal multiplier = 1;
                    // TryParse leaves 0 on failure, so resetting to 1 keeps an unparsable, empty
                    // or null multiplier from zeroing the leg.
                    if (!decimal.TryParse(multiplierText, out multiplier))
                    {
                        multiplier = 1;
                    }
                    // Symbols that do not start with "TC.O" count one unit of delta per contract,
                    // times multiplier and the signed quantity. They never add to Gamma, Theta or
                    // Vega.
                    if (!symbol.StartsWith("TC.O"))
                    {
                        sum_Delta += 1 * multiplier * side;
                        continue;
                    }
                    //Delta=ĆÚČ¨*ŐëĐˇŁEĘ××Ö*ĚáÇ°ĆÚĐÔÁżÖµ
                    if (dict_symbol_delta.TryGetValue(symbol, out long dbl_delta))
                    {
                        // Option delta is scaled down by 10^10 and then by another 100 before
                        // weighting. For example, a raw delta of 5,000,000,000,000 with multiplier =
                        // 1 and Qty 2 on a sell leg adds 5,000,000,000,000 / 10^10 / 100 * -2 =
                        // -10.
                        sum_Delta += (decimal)dbl_delta*multiplier / 10000000000 / 100 * side;
                    }
                    // Theta and Vega are scaled by 10^10 only, without Delta's extra 100. For
                    // example, a raw theta of -20,000,000,000 with multiplier 50 and a buy of 1
                    // adds -100.
                    if (dict_symbol_theta.TryGetValue(symbol, out long dbl_theta))
                    {
                        sum_Theta += (decimal)dbl_theta * multiplier / 10000000000 * side;
                    }
                    if (dict_symbol_vega.TryGetValue(symbol, out long dbl_vega))
                    {
                        sum_Vega += (decimal)dbl_vega * multiplier / 10000000000 * side;
                    }

                    //Gamma={0.5*Gamma*ŐëĐˇŁEĘ××Ö*ĚáÇ°ĆÚĐÔÁżÖµ*ĚáÇ°ŐäŔű*ĚáÇ°ŐäŔű/10000*ĚáÇ°ŐäŔű/10000/100}
                    var underlyingSymbol = Util.GetSingleInstrumentInfo("Underlying", symbol);
                    // Gamma needs both the leg's gamma and its underlying's price. A leg whose
                    // underlying has not quoted yet adds nothing to Gamma, even when its gamma is
                    // known.
                    if (dict_underlying_price.ContainsKey(underlyingSymbol) && dict_symbol_gamma.TryGetValue(symbol, out long dbl_gamma))
                    {
                        // Computes 0.5 × gamma/10^10 × multiplier × side × (S/10^10 × 0.01)²,
                        // where S is the underlying price. With a raw gamma of 10^9 (0.1),
                        // multiplier 1, side 1 and raw S 10^14 (10,000), S × 0.01 = 100, squared
                        // 10,000, so the leg adds 0.5 × 0.1 × 10,000 = 500.
                        sum_Gamma += (decimal)0.5 * (decimal)dbl_gamma * multiplier / 10000000000 * side * ((decimal)dict_underlying_price[underlyingSymbol] / 10000000000 * ((decimal)0.01)) * ((decimal)dict_underlying_price[underlyingSymbol] / 10000000000 * ((decimal)0.01));
                    }
                }
                // "1" formats without decimals, and anything else uses "N", which gives the
                // current culture's default decimals. In en-US, 1234.567 becomes "1,235" or
                // "1,234.57". The setters raise PropertyChanged on the timer's thread-pool thread.
                if (margin == "1")
                {
                    Delta = sum_Delta.ToString("N0");
                    Gamma = sum_Gamma.ToString("N0");
                    Theta = sum_Theta.ToString("N0");
                    Vega = sum_Vega.ToString("N0");
                }
                else
                {
                    Delta = sum_Delta.ToString("N");
                    Gamma = sum_Gamma.ToString("N");
                    Theta = sum_Theta.ToString("N");
                    Vega = sum_Vega.ToString("N");
                }
            }
        }

        private void SymbolInfoService_SymbolInfoUpdate()
        {
        }

        /// <summary>
        /// Subscribes the symbol's quotes and greeks and records it. For a "TC.O" symbol it also
        /// subscribes the underlying the first time that underlying's count leaves zero. Two legs
        /// on one underlying give one underlying subscription and a count of 2.
        /// </summary>
        public void SubSymbol(string symbol)
        {
            QuoteAPI.SubSymbol(symbol);
            QuoteAPI.SubGreeks(symbol, "");
            list_sub_symbol.Add(symbol);

            if (symbol.StartsWith("TC.O"))//¦T¶±şVł”®ń
            {
                var underlyingSymbol = Util.GetSingleInstrumentInfo("Underlying", symbol);
                if (!dict_underlying_sub_count.ContainsKey(underlyingSymbol))
                {
                    dict_underlying_sub_count[underlyingSymbol] = 0;
                }

                if (dict_underlying_sub_count[underlyingSymbol] == 0)
                {
                    QuoteAPI.SubSymbol(underlyingSymbol);
                }
                dict_underlying_sub_count[underlyingSymbol]++;
            }
        }

        /// <summary>
        /// Blanks the displayed greeks and drops any pending timer, then unsubscribes each symbol
        /// and its greeks. It decrements each underlying's count and unsubscribes the underlying at
        /// zero. The stored greeks, underlying prices and symbolItems are kept.
        /// </summary>
        public void UnSubSymbols()
        {
            Delta = "";
            Gamma = "";
            Theta = "";
            Vega = "";
            if (greeksTimer != null)
            {
                greeksTimer.Dispose();
                greeksTimer = null;
            }
            foreach (var item in list_sub_symbol)
            {
                QuoteAPI.UnSubSymbol(item);
                QuoteAPI.UnSubGreeks(item, "");

                if (item.StartsWith("TC.O"))//¦T¶±şVł”®ń
                {
                    var underlyingSymbol = Util.GetSingleInstrumentInfo("Underlying", item);
                    if (dict_underlying_sub_count.ContainsKey(underlyingSymbol))
                    {
                        // The guard stops the count from going below zero.
                        if (dict_underlying_sub_count[underlyingSymbol] > 0)
                            dict_underlying_sub_count[underlyingSymbol]--;
                        if (dict_underlying_sub_count[underlyingSymbol] == 0)
                        {
                            QuoteAPI.UnSubSymbol(underlyingSymbol);
                        }
                    }
                }
            }
            // Cleared only after the loop, since the loop walks this list.
            list_sub_symbol.Clear();
            dict_symbol_item.Clear();
        }

        /// <summary>
        /// Handles the keys "Send", "Cancel" and "Chase"; any other key does nothing.
        /// </summary>
        public void SendOrder(string key)
        {
            if (key == "Send")
            {
                // Send takes legs that are Selected and whose ExecType is still -1. After a report
                // sets ExecType to another value, this button skips the leg.
                var list_symbol = new List<SymbolItem>() { };
                foreach (var item in symbolItems)
                {
                    if (item.Selected)
                    {
                        if (item.ExecType == -1)
                        {
                            list_symbol.Add(item);
                        }
                    }
                }
                SendOrderTime = DateTime.Now;
                // The first Send gets an order guid from the view, and later Sends reuse it, so
                // all orders share the strategy key StrategyGuid_OrderGuid.
                if (string.IsNullOrEmpty(view.OrderGuid))
                {
                    view.GetOrderGuid();
                    need_LoadHistoryList = true;
                }

                // The history section named by the strategy key gets Name and SendTime, and the
                // strategy manager is told to refresh. Both happen before any order goes out, even
                // when no leg was collected.
                Util.WriteString(view.StrategyGuid + "_" + view.OrderGuid, "Name", view.Tag.ToString(), Common.file_history, "utf-8");
                Util.WriteString(view.StrategyGuid + "_" + view.OrderGuid, "SendTime", SendOrderTime.ToString("yyyy/MM/dd HH:mm:ss"), Common.file_history, "utf-8");

                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Global_CrossCommunicate, "", msgReceivers: "StrategyManager.UpdateHistory");

                foreach (var item in list_symbol)
                {
                    item.SendOrderTime = SendOrderTime;

                    // A leg without an account is logged and skipped; the remaining legs are still
                    // sent.
                    TradingAccount account = Common.GetAccount(item.Symbol);
                    if (account == null)
                    { commonLogs.Debug(this, $"[SendOrder] no account"); continue; }

                    OrderData orderData = new OrderData();

                    // Strategy carries the same key as the history section, and OnStrategyReport
                    // matches incoming reports against it.
                    orderData.UserKey3 = "StrategyOrderView";
                    orderData.Strategy = view.StrategyGuid + "_" + view.OrderGuid;
                    orderData.BrokerId = account.BrokerId;
                    orderData.AccountId = account.AccountId;
                    orderData.Symbol = item.Symbol;
                    orderData.OrderQty = item.Qty;
                    orderData.BSType = (item.Side == 1 ? Puzzle.Predefine.Domains.Services.Order.BSType.Buy : BSType.Sell);
                    // Auto is the default, and the selected position-effect item's Tag overrides
                    // it. An unknown Tag keeps Auto. PositionEffectIndex must be a valid index
                    // into ListPositionEffect.
                    orderData.OpenClose = OpenCloseType.Auto;

                    ComboBoxItem PositionEffect = item.ListPositionEffect[item.PositionEffectIndex];
                    switch (PositionEffect.Tag.ToString())
                    {
                        //¶ŔŔłŁĄ
                        case "0":
                            orderData.OpenClose = OpenCloseType.AutoOpen;
                            break;
                        case "1":
                            orderData.OpenClose = OpenCloseType.AutoClose;
                            break;
                        case "2":
                            orderData.OpenClose = OpenCloseType.AutoCloseToday;
                            break;
                        case "3":
                            orderData.OpenClose = OpenCloseType.AutoCloseYesterday;
                            break;
                        case "4":
                            orderData.OpenClose = OpenCloseType.Auto;
                            break;
                        case "5":
                            orderData.OpenClose = OpenCloseType.AutoCover;
                            break;
                        case "10":
                            orderData.OpenClose = OpenCloseType.AutoCoverYesterday;
                            break;
                        case "11":
                            orderData.OpenClose = OpenCloseType.AutoCoverToday;
                            break;
                    }

                    // Tags "1" to "6" and "8" map to a time in force. Any other Tag leaves
                    // TimeInForce at the OrderData default.
                    ComboBoxItem ListTimeInForce = item.ListTimeInForce[item.TimeInForceIndex];
                    switch (ListTimeInForce.Tag.ToString())
                    {
                        case "1": //ŔăÂ§ÓĐł”
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                            break;
                        case "2": //ŔăżDÓĐł”
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                            break;
                        case "3": //ĽÝ¦¨łsł”
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                            break;
                        case "4": //ĽŇ±N
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GTC;
                            break;
                        case "5": //Ľď¤Ń
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GTD;
                            break;
                        case "6": //˛×°˛·|
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.OPG;
                            break;
                        case "8": //ĽŇ±N©ŔŞńłŃ°Č
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.TFXQ;
                            break;
                    }

                    // StrategyType is only written to history. The order itself is LIMIT for types
                    // 0 and 1, MARKET for type 4, and keeps its default OrderType for unknown
                    // types, which are still sent.
                    Puzzle.Predefine.Enum.Services.Order.OrderType StrategyType = Puzzle.Predefine.Enum.Services.Order.OrderType.Undefined;
                    //0 ŔgŞˇ«Ý
                    switch (item.PriceType)
                    {
                        // A buy leg goes out as LIMIT "ASK+0T" and a sell leg as "BID+0T", the
                        // same sides OnQuoteData shows as Price for type 0.
                        case 0://ˇ¸ żýŔJ łć żýŔJ
                            StrategyType = Puzzle.Predefine.Enum.Services.Order.OrderType.HIT;
                            orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
                            if (orderData.BSType == Puzzle.Predefine.Domains.Services.Order.BSType.Buy)
                            {
                                orderData.DisplayPrice = "ASK+0T";
                            }
                            else
                            {
                                orderData.DisplayPrice = "BID+0T";
                            }
                            break;
                        case 1://ˇ¸ ż˛ŔJłć ż˛ŔJ
                            // Type 1 puts buys at "BID+0T" and sells at "ASK+0T".
                            StrategyType = Puzzle.Predefine.Enum.Services.Order.OrderType.JOIN;
                            orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
                            if (orderData.BSType == Puzzle.Predefine.Domains.Services.Order.BSType.Buy)
                            {
                                orderData.DisplayPrice = "BID+0T";
                            }
                            else
                            {
                                orderData.DisplayPrice = "ASK+0T";
                            }
                            break;
                        // Price types 2 and 3 skip this leg: it is not sent and its setting is not
                        // saved, and the later selected legs are still sent.
                        case 2://ˇ¸ ¸Ó»ů

                            continue;
                        case 3://ˇ¸ ¦ÓłŻşĘ

                            continue;
                        case 4://ˇ¸ żâ©Ą
                            StrategyType = Puzzle.Predefine.Enum.Services.Order.OrderType.MARKET;
                            orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MARKET;
                            break;
                        default:
                            break;
                    }
                    // Saves "StrategyType,PositionEffectTag,TimeInForceTag" per symbol, for
                    // example "HIT,0,1", before the order is sent.
                    Util.WriteString(view.StrategyGuid + "_" + view.OrderGuid, $"OrderSetting_{item.Symbol}", $"{StrategyType},{PositionEffect.Tag},{ListTimeInForce.Tag}", Common.file_history, "utf-8");

                    TradeAPI.SendOrder(orderData);

                    commonLogs.Debug(this, $"[NewOrder] Symbol={orderData.Symbol} BrokerId={orderData.BrokerId} AccountId={orderData.AccountId} " +
                        $"OrderQty={orderData.OrderQty} BSType={orderData.BSType} OrderType={orderData.OrderType} TimeInForce={orderData.TimeInForce} " +
                        $"OpenClose={orderData.OpenClose} DisplayPrice={orderData.DisplayPrice} SlicedType={orderData.SlicedType} DiscloseQty={orderData.DiscloseQty} " +
                        $"Strategy={orderData.Strategy}");
                }
            }
            else if (key == "Cancel")
            {
                // Cancel and Chase act on legs whose EnableCancel or EnableChase flag is set,
                // regardless of Selected.
                var list_symbol = new List<string>() { };

                foreach (var item in symbolItems)
                {
                    if (item.EnableCancel)
                    {
                        list_symbol.Add(item.Symbol);
                    }
                }

                CancelOrder(list_symbol);
            }
            else if (key == "Chase")
            {
                var list_symbol = new List<string>() { };

                foreach (var item in symbolItems)
                {
                    if (item.EnableChase)
                    {
                        list_symbol.Add(item.Symbol);
                    }
                }

                ChaseOrder(list_symbol);
            }
        }

        /// <summary>
        /// Converts each symbol with Common.ConvertFromHOT and cancels it within the view's
        /// strategy and order guids. No leg state changes here; the report handlers update the legs
        /// afterwards.
        /// </summary>
        public void CancelOrder(List<string> list_symbol)
        {
            foreach (var item in list_symbol)
            {
                var symbol2 = Common.ConvertFromHOT(item);

                commonLogs.Debug(this, $"[CancelOrder] StrategyGuid={view.StrategyGuid} OrderGuid={view.OrderGuid} symbol2={symbol2}");

                TradeAPI.CancelStrategyOrder(view.StrategyGuid, view.OrderGuid, symbol2);
            }
        }

        /// <summary>
        /// Same flow as CancelOrder, passing the current ChaseTick for every symbol.
        /// </summary>
        public void ChaseOrder(List<string> list_symbol)
        {
            foreach (var item in list_symbol)
            {
                var symbol2 = Common.ConvertFromHOT(item);

                commonLogs.Debug(this, $"[ChaseOrder] StrategyGuid={view.StrategyGuid} OrderGuid={view.OrderGuid} symbol2={symbol2} ChaseTick={ChaseTick}");

                TradeAPI.ChaseStrategyOrder(view.StrategyGuid, view.OrderGuid, symbol2, ChaseTick);
            }
        }

        /// <summary>
        /// Builds the same OrderData as Send but without UserKey3, Strategy, history entries or
        /// send times. The strategy identity goes through ResendStrategyOrder's guid arguments
        /// together with the converted symbol.
        /// </summary>
        public void ResendOrder(List<SymbolItem> list_symbol)
        {
            foreach (var item in list_symbol)
            {
                var symbol2 = Common.ConvertFromHOT(item.Symbol);

                TradingAccount account = Common.GetAccount(item.Symbol);
                // The account check comes before the guid check, so a leg without an account is
                // skipped without a dialog. The log reuses the "[SendOrder]" tag.
                if (account == null)
                { commonLogs.Debug(this, $"[SendOrder] no account"); continue; }

                OrderData orderData = new OrderData();
                orderData.BrokerId = account.BrokerId;
                orderData.AccountId = account.AccountId;
                orderData.Symbol = item.Symbol;
                orderData.BSType = (item.Side == 1 ? Puzzle.Predefine.Domains.Services.Order.BSType.Buy : BSType.Sell);
                orderData.OpenClose = OpenCloseType.Auto;
                orderData.OrderQty = item.Qty;

                ComboBoxItem PositionEffect = item.ListPositionEffect[item.PositionEffectIndex];
                switch (PositionEffect.Tag.ToString())
                {
                    //¶ŔŔłŁĄ
                    case "0":
                        orderData.OpenClose = OpenCloseType.AutoOpen;
                        break;
                    case "1":
                        orderData.OpenClose = OpenCloseType.AutoClose;
                        break;
                    case "2":
                        orderData.OpenClose = OpenCloseType.AutoCloseToday;
                        break;
                    case "3":
                        orderData.OpenClose = OpenCloseType.AutoCloseYesterday;
                        break;
                    case "4":
                        orderData.OpenClose = OpenCloseType.Auto;
                        break;
                    case "5":
                        orderData.OpenClose = OpenCloseType.AutoCover;
                        break;
                    case "10":
                        orderData.OpenClose = OpenCloseType.AutoCoverYesterday;
                        break;
                    case "11":
                        orderData.OpenClose = OpenCloseType.AutoCoverToday;
                        break;
                }

                ComboBoxItem ListTimeInForce = item.ListTimeInForce[item.TimeInForceIndex];
                switch (ListTimeInForce.Tag.ToString())
                {
                    case "1"://ŔăÂ§ÓĐł”
                        orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                        break;
                    case "2"://ŔăżDÓĐł”
                        orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                        break;
                    case "3"://ĽÝ¦¨łsł”
                        orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                        break;
                    case "4"://ĽŇ±N
                        orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GTC;
                        break;
                    case "5"://Ľď¤Ń
                        orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GTD;
                        break;
                    case "6"://˛×°˛·|
                        orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.OPG;
                        break;
                    case "8"://ĽŇ±N©ŔŞńłŃ°Č
                        orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.TFXQ;
                        break;
                }

                // Mirrors Send's price mapping but does not record a StrategyType.
                switch (item.PriceType)
                {
                    case 0://ˇ¸ żýŔJ
                        orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
                        if (orderData.BSType == Puzzle.Predefine.Domains.Services.Order.BSType.Buy)
                        {
                            orderData.DisplayPrice = "ASK+0T";
                        }
                        else
                        {
                            orderData.DisplayPrice = "BID+0T";
                        }
                        break;
                    case 1://ˇ¸ ż˛ŔJ
                        orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
                        if (orderData.BSType == Puzzle.Predefine.Domains.Services.Order.BSType.Buy)
                        {
                            orderData.DisplayPrice = "BID+0T";
                        }
                        else
                        {
                            orderData.DisplayPrice = "ASK+0T";
                        }
                        break;
                    case 2://ˇ¸ ¸Ó»ů
                            // Price types 2 and 3 skip this leg; later legs in list_symbol
                            // are still resent.
                            continue;
                    case 3://ˇ¸ ¦ÓłŻşĘ
                            continue;
                    case 4://ˇ¸ żâ©Ą
                        orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MARKET;
                        break;
                    default:
                        break;
                }

                // The log is written before the guid check, so it also appears when the dialog is
                // shown instead of a resend.
                commonLogs.Debug(this, $"[ResendOrder] StrategyGuid={view.StrategyGuid} OrderGuid={view.OrderGuid} symbol2={symbol2} OrderQty={orderData.OrderQty}");

                // When either guid is empty, every leg reaching this point shows its own modal
                // dialog and nothing is resent.
                if (string.IsNullOrEmpty(view.StrategyGuid) || string.IsNullOrEmpty(view.OrderGuid))
                {
                    new DialogWindow(false)
                    {
                        Owner = Window.GetWindow(view),
                        txtBlock1 = { Text = "参数错误" },
                        btn_no = { Visibility = Visibility.Collapsed }
                    }.ShowDialog();
                }
                else
                {
                    TradeAPI.ResendStrategyOrder(view.StrategyGuid, view.OrderGuid, symbol2, orderData);
                }
            }
        }

        /// <summary>
        /// Ignores reports until an order guid exists and accepts only guids that contain the
        /// strategy key. Only the first leg whose symbol, or converted symbol, equals report.Symbol
        /// is updated, so a second leg on the same symbol gets nothing.
        /// </summary>
        private void OnStrategyReport(StrategyReport report, string guid, bool isLast)
        {
            if (string.IsNullOrEmpty(view.OrderGuid))
                return;
            if (!guid.Contains(view.StrategyGuid + "_" + view.OrderGuid))
                return;

            foreach (var item in symbolItems)
            {
                var symbol2 = Common.ConvertFromHOT(item.Symbol);
                if (item.Symbol == report.Symbol || symbol2 == report.Symbol)
                {
                    UpdateReportData(report, item);
                    break;
                }
            }
        }

        /// <summary>
        /// Query replies are matched by this instance's GetHashCode string instead of the strategy
        /// key. Only replies carrying that value as guid reach the legs.
        /// </summary>
        private void OnQueryStrategyReport(StrategyReport report, string guid, bool isLast)
        {
            if (string.IsNullOrEmpty(view.OrderGuid))
                return;
            if (guid != this.GetHashCode().ToString())
                return;

            foreach (var item in symbolItems)
            {
                var symbol2 = Common.ConvertFromHOT(item.Symbol);
                if (item.Symbol == report.Symbol || symbol2 == report.Symbol)
                {
                    UpdateReportData(report, item);
                    break;
                }
            }
        }

        /// <summary>
        /// Copies the strategy-level cumulative and leaves quantities and the ExecType, which also
        /// decides whether Send picks the leg again. AvgPrice changes only once CumQty is positive,
        /// so an unfilled report keeps the earlier value. SendOrderTime is replaced by the report's
        /// transaction time.
        /// </summary>
        private void UpdateReportData(StrategyReport report, SymbolItem item)
        {
            if (string.IsNullOrEmpty(view.OrderGuid))
                return;

            item.CumQty = report.StrategyCumQty;
            item.LeavesQty = report.StrategyLeavesQty;
            item.ExecType = report.ExecType;
            if (item.CumQty > 0)
                item.AvgPrice = report.AvgPriceString;

            item.SendOrderTime = report.TransactDateTime;
        }

        /// <summary>
        /// A change to the MarginIsInteger topic queues a recalculation so the greeks are
        /// reformatted; other topics are ignored.
        /// </summary>
        private void OnSetTopic(string strTopic, int lParam, string strParam, object pvParam)
        {
            if (strTopic == "App_MarginIsInteger")
            {
                StartGreeksTimer();
            }
        }
    }
}
