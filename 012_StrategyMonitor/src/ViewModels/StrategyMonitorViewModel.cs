/*
 * Works as the view model for a strategy monitor. It subscribes each leg symbol, and the
 * underlying of each TC.O leg, to the quote service, copies incoming quotes into the matching
 * SymbolItem, and sums per-leg greeks into the Delta, Gamma, Theta and Vega strings the view binds
 * to. Quote, greeks and topic events only mark a recompute as pending, and a one-shot two-second
 * timer then sums all legs once. Orders are built from each selected leg's combo-box choices and
 * sent under the name StrategyGuid_OrderGuid; cancel, chase and resend use the same pair, and
 * matching strategy reports write fill data back into the legs. The view field must be set before
 * any order or report path runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Prism.Mvvm;
using Prism.Commands;

using I4Framework;
using static I4Framework.Define;

using StrategyMonitor.Models;
using StrategyMonitor.Views;
using Common = StrategyOrder.Common;

using TCoreAPI;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using System.Windows.Controls;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using System.Windows;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Interfaces.Infrastructure;

namespace StrategyMonitor.ViewModels
{
    /// <summary>
    /// Derives from Prism's BindableBase, so each SetProperty call below raises PropertyChanged
    /// only when the value actually changes.
    /// </summary>
    public class StrategyMonitorViewModel : BindableBase
    {
        private static readonly ICommonLogs commonLogs = StrategyMonitorModule.CommonLogs;
        private static readonly IQuoteService QuoteAPI = StrategyMonitorModule.QuoteService;

        /// <summary>
        /// Supplies StrategyGuid, OrderGuid, Tag and Dispatcher. The order methods and the report
        /// handlers read it without a null check.
        /// </summary>
        public StrategyMonitorView view = null;

        public readonly IOrderService TradeAPI = StrategyMonitorModule.OrderService;

        /// <summary>
        /// Readers here copy it under lock(symbolItems) before iterating, so the timer and service
        /// threads never walk the collection while it is being changed under that lock.
        /// </summary>
        public ObservableCollection<SymbolItem> symbolItems = new ObservableCollection<SymbolItem>();
        /// <summary>
        /// OnQuoteData indexes this by the quote's symbol for every symbol in list_sub_symbol, so
        /// each subscribed symbol needs an entry here or the indexer throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, SymbolItem> dict_symbol_item = new Dictionary<string, SymbolItem>();
        /// <summary>
        /// Holds symbols in the order SubSymbol added them, duplicates included. It decides which
        /// quote and greeks events touch legs, and UnSubSymbols walks it to unsubscribe.
        /// </summary>
        public List<string> list_sub_symbol = new List<string>();

        /// <summary>
        /// Counts legs per underlying: the underlying is subscribed when its count leaves zero and
        /// unsubscribed when it returns to zero. A key's presence also marks a quote symbol as an
        /// underlying in OnQuoteData.
        /// </summary>
        private Dictionary<string, int> dict_underlying_sub_count = new Dictionary<string, int>();
        /// <summary>
        /// Holds the raw TradingPrice long of each underlying's latest quote, which the gamma sum
        /// in UpdateGreeks uses squared.
        /// </summary>
        private Dictionary<string, long> dict_underlying_price = new Dictionary<string, long>();

        /// <summary>
        /// These four maps hold the raw greeks of each leg symbol, with long.MinValue already
        /// replaced by 0.
        /// </summary>
        private Dictionary<string, long> dict_symbol_delta = new Dictionary<string, long>();
        private Dictionary<string, long> dict_symbol_gamma = new Dictionary<string, long>();
        private Dictionary<string, long> dict_symbol_theta = new Dictionary<string, long>();
        private Dictionary<string, long> dict_symbol_vega = new Dictionary<string, long>();

        public string Delta
        {
            get { return _Delta; }
            set { SetProperty(ref _Delta, value); }
        }

        public string Gamma
        {
            get { return _Gamma; }
            set { SetProperty(ref _Gamma, value); }
        }

        public string Theta
        {
            get { return _Theta; }
            set { SetProperty(ref _Theta, value); }
        }

        public string Vega
        {
            get { return _Vega; }
            set { SetProperty(ref _Vega, value); }
        }
        /// <summary>
        /// Sent with each chase request; it starts at 1 and is read at call time, so a value edited
        /// in the view applies to the next chase.
        /// </summary>
        public int ChaseTick
        {
            get { return _ChaseTick; }
            set { SetProperty(ref _ChaseTick, value); }
        }
        public bool EnableButton
        {
            get { return _EnableButton; }
            set { SetProperty(ref _EnableButton, value); }
        }

        public bool SelectAll
        {
            get { return _SelectAll; }
            set { SetProperty(ref _SelectAll, value); }
        }

        /// <summary>
        /// One timestamp shared by every leg of a single send; it is also written to the history
        /// file.
        /// </summary>
        private DateTime SendOrderTime;

        private string _Delta;
        private string _Gamma;
        private string _Theta;
        private string _Vega;
        private int _ChaseTick = 1;
        private bool _EnableButton;
        private bool _SelectAll = false;

        /// <summary>
        /// Only whether this queue holds anything matters: any entry means a recompute is pending,
        /// and UpdateGreeks empties it.
        /// </summary>
        private Queue<string> greeksQueue = new Queue<string>();
        /// <summary>
        /// Non-null while a recompute is scheduled, so events in that window only enqueue and do
        /// not start another timer.
        /// </summary>
        private System.Threading.Timer greeksTimer = null;

        public StrategyMonitorViewModel()
        {
        }

        /// <summary>
        /// Handlers are attached under a lock on each service object. A second call without
        /// UnSetServiceEvents adds every handler again, and each event would then be handled twice.
        /// </summary>
        public void SetServiceEvents()
        {
            lock (QuoteAPI)
            {
                QuoteAPI.OnInitialized += OnInitialized;
                QuoteAPI.OnQuoteData += OnQuoteData;
                QuoteAPI.OnGreeksData += OnGreeksData;
                QuoteAPI.OnSetTopic += OnSetTopic;

                // Subscribing this topic is what lets OnSetTopic hear changes to the
                // integer-display setting.
                StrategyMonitorModule.QuoteService.TopicSub("App_MarginIsInteger");
            }
            lock (StrategyMonitorModule.SymbolInfoService)
                StrategyMonitorModule.SymbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
            lock (TradeAPI)
            {
                TradeAPI.OnAccountUpdate += OnAccountUpdate;
                TradeAPI.OnStrategyReport += OnStrategyReport;
                TradeAPI.OnQueryStrategyReport += OnQueryStrategyReport;
            }
        }

        /// <summary>
        /// Mirrors SetServiceEvents: the topic is dropped first and then each handler is removed.
        /// </summary>
        public void UnSetServiceEvents()
        {
            lock (QuoteAPI)
            {
                StrategyMonitorModule.QuoteService.TopicUnsub("App_MarginIsInteger");
                QuoteAPI.OnInitialized -= OnInitialized;
                QuoteAPI.OnQuoteData -= OnQuoteData;
                QuoteAPI.OnGreeksData -= OnGreeksData;
                QuoteAPI.OnSetTopic -= OnSetTopic;
            }
            lock (StrategyMonitorModule.SymbolInfoService)
                StrategyMonitorModule.SymbolInfoService.SymbolInfoUpdate -= SymbolInfoService_SymbolInfoUpdate;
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
        /// Rebuilds the shared Common.list_tradingAccount from the order service, then lets every
        /// leg refresh its account choice against the new list.
        /// </summary>
        public void OnAccountUpdate()
        {
            // Clearing first means the duplicate check below only compares accounts added in this
            // pass. For example, two returned accounts with the same BrokerId and AccountId yield
            // one entry.
            Common.list_tradingAccount.Clear();

            List<Puzzle.Predefine.Domains.Services.Order.TradingAccount> list_tradingAccount = TradeAPI.GetTradingAccount().ToList();

            foreach (Puzzle.Predefine.Domains.Services.Order.TradingAccount account in list_tradingAccount)
            {
                bool listed = false;
                foreach (Puzzle.Predefine.Domains.Services.Order.TradingAccount listedAccount in Common.list_tradingAccount)
                {
                    if (listedAccount.BrokerId == account.BrokerId && listedAccount.AccountId == account.AccountId)
                    {
                        listed = true;
                        break;
                    }
                }
                if (!listed)
                {
                    Common.list_tradingAccount.Add(account);
                }
            }

            List<SymbolItem> items;
            // The legs are copied under the lock so UpdateAccount runs on a snapshot.
            lock (symbolItems)
                items = symbolItems.ToList();
            foreach (SymbolItem item in items)
            {
                item.UpdateAccount();
            }
        }

        /// <summary>
        /// Serves two roles: it refreshes a subscribed leg's prices, and it records the price of
        /// any symbol counted as an underlying.
        /// </summary>
        private void OnQuoteData(string symbol, QuoteData quote)
        {
            // The check uses the symbol argument, while the lookup below uses quote.Symbol.
            if (list_sub_symbol.Contains(symbol))
            {
                SymbolItem item = dict_symbol_item[quote.Symbol];
                item.TradingPrice = quote.TradingPriceString;
                item.Bid = quote.BidString;
                item.Ask = quote.AskString;
                // PriceType picks the quote shown as Price. Type 0 shows Ask for Side 1 and Bid
                // for Side 2, type 1 the reverse, and types 2 to 4 show the last trade. Sides
                // other than 1 or 2 leave Price unchanged for types 0 and 1.
                switch (item.PriceType)
                {
                    case 0:
                        if (item.Side == 1)
                        {
                            item.Price = quote.AskString;
                        }
                        else if (item.Side == 2)
                        {
                            item.Price = quote.BidString;
                        }
                        break;
                    case 1:
                        if (item.Side == 1)
                        {
                            item.Price = quote.BidString;
                        }
                        else if (item.Side == 2)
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

            // Only quotes for counted underlyings go on, to store a price and schedule a
            // recompute. A symbol that is both a leg and an underlying passes through both parts.
            bool o_innd = false;
            if (dict_underlying_sub_count.ContainsKey(quote.Symbol))
            {
                o_innd = true;
            }

            if (!o_innd)
                return;

            if (dict_underlying_sub_count.ContainsKey(quote.Symbol))
            {
                dict_underlying_price[quote.Symbol] = quote.TradingPrice;
                StartGreeksTimer();
            }
        }

        /// <summary>
        /// Stores greeks only for subscribed symbols. A long.MinValue field is stored as 0, so a
        /// missing value adds nothing to the sums instead of a huge negative term.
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
        /// Debounces recomputes. Enqueueing marks work pending, and a timer is created only when
        /// none is scheduled: due in 2000 ms with period 0, so it fires once. Every event in those
        /// two seconds collapses into one UpdateGreeks run.
        /// </summary>
        private void StartGreeksTimer()
        {
            greeksQueue.Enqueue("1");

            if (greeksTimer == null)
            {
                greeksTimer = new System.Threading.Timer(UpdateGreeks, null, 2000, 0);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread from the timer. It disposes the timer first, so the next
        /// event schedules a fresh one.
        /// </summary>
        private void UpdateGreeks(object state)
        {
            if (greeksTimer != null)
            {
                greeksTimer.Dispose();
                greeksTimer = null;
            }

            // An empty queue means nothing arrived since the last run, so the current strings are
            // kept.
            if (greeksQueue.Count > 0)
            {
                greeksQueue.Clear();
            }
            else
            {
                return;
            }

            // A value of "1" formats the results with no decimals (N0). Anything else uses "N",
            // which gives the culture's default number of decimals.
            string intMode = Func.GetAppGlobalPermanentData("MarginIsInteger", "0", false);

            decimal delta = 0;
            decimal gamma = 0;
            decimal theta = 0;
            decimal vega = 0;
            // The legs are copied under the lock the view holds while it adds or clears them.
            List<SymbolItem> legs;
            lock (symbolItems)
                legs = symbolItems.ToList();
            foreach (SymbolItem leg in legs)
            {
                string symbol = leg.Symbol;
                int qty = leg.Qty;
                // Side 2 legs count negative; for example, a quantity of 3 becomes -3.
                if (leg.Side == 2)
                {
                    qty = qty * -1;
                }

                // The multiplier is the instrument-info value under key "6", and it falls back to
                // 1 when that value does not parse as a decimal.
                string strAssetType = Util.GetSingleInstrumentInfo("6", symbol);
                decimal assetType = decimal.One;
                if (!decimal.TryParse(strAssetType, out assetType))
                {
                    assetType = decimal.One;
                }

                // Non-TC.O legs add only multiplier × quantity to delta and nothing to the other
                // greeks. For example, a multiplier of 50 and a quantity of -2 add -100.
                if (!symbol.StartsWith("TC.O"))
                {
                    delta = delta + decimal.One * assetType * qty;
                    continue;
                }

                if (dict_symbol_delta.TryGetValue(symbol, out long d))
                {
                    // Delta is raw × multiplier ÷ 10^10 ÷ 100 × quantity. For example, d =
                    // 5,000,000,000 with multiplier 50 and quantity 2 gives 250,000,000,000 ÷
                    // 10^10 = 25, then 0.25, then 0.5.
                    delta = delta + (d * assetType / new decimal(10000000000) / new decimal(100)) * qty;
                }

                // Theta and vega use the same scaling without the extra ÷ 100. A leg with no
                // stored value adds nothing.
                if (dict_symbol_theta.TryGetValue(symbol, out long th))
                {
                    theta = theta + (th * assetType / new decimal(10000000000)) * qty;
                }

                if (dict_symbol_vega.TryGetValue(symbol, out long v))
                {
                    vega = vega + (v * assetType / new decimal(10000000000)) * qty;
                }

                // Gamma is added only when both the underlying's price and the leg's gamma are
                // known.
                string underlying = Util.GetSingleInstrumentInfo("Underlying", symbol);
                if (dict_underlying_price.ContainsKey(underlying) && dict_symbol_gamma.TryGetValue(symbol, out long gm))
                {
                    // The term is 0.5 × gm × multiplier ÷ 10^10 × quantity × (price ÷ 10^10 ×
                    // 0.01)². For example, gm = 10^10, multiplier 1, quantity 1 and price 10^14
                    // give 10,000 × 0.01 = 100, squared 10,000, and halved 5,000.
                    gamma = gamma + (new decimal(5, 0, 0, false, 1) * gm * assetType / new decimal(10000000000)) * qty * ((dict_underlying_price[underlying] / new decimal(10000000000)) * new decimal(1, 0, 0, false, 2)) * ((dict_underlying_price[underlying] / new decimal(10000000000)) * new decimal(1, 0, 0, false, 2));
                }
            }
            // The setters run on the timer thread, and BindableBase raises PropertyChanged for
            // each changed string.
            if (intMode == "1")
            {
                Delta = delta.ToString("N0");
                Gamma = gamma.ToString("N0");
                Theta = theta.ToString("N0");
                Vega = vega.ToString("N0");
            }
            else
            {
                Delta = delta.ToString("N");
                Gamma = gamma.ToString("N");
                Theta = theta.ToString("N");
                Vega = vega.ToString("N");
            }
        }

        private void SymbolInfoService_SymbolInfoUpdate()
        {
        }

        /// <summary>
        /// Subscribes quotes and greeks and records the symbol. For TC.O symbols it also counts the
        /// underlying: two legs on underlying U subscribe U once and leave its count at 2.
        /// </summary>
        public void SubSymbol(string symbol)
        {
            QuoteAPI.SubSymbol(symbol);
            QuoteAPI.SubGreeks(symbol, "");
            list_sub_symbol.Add(symbol);

            if (symbol.StartsWith("TC.O"))
            {
                string underlying = Util.GetSingleInstrumentInfo("Underlying", symbol);
                if (!dict_underlying_sub_count.ContainsKey(underlying))
                {
                    dict_underlying_sub_count[underlying] = 0;
                }
                if (dict_underlying_sub_count[underlying] == 0)
                {
                    QuoteAPI.SubSymbol(underlying);
                }
                dict_underlying_sub_count[underlying]++;
            }
        }

        /// <summary>
        /// Blanks the four summary strings and cancels any pending recompute before unsubscribing,
        /// so no queued run refills them. symbolItems and the greeks maps are not cleared here.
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

            foreach (string symbol in list_sub_symbol)
            {
                QuoteAPI.UnSubSymbol(symbol);
                QuoteAPI.UnSubGreeks(symbol, "");
                if (symbol.StartsWith("TC.O"))
                {
                    string underlying = Util.GetSingleInstrumentInfo("Underlying", symbol);
                    if (dict_underlying_sub_count.ContainsKey(underlying))
                    {
                        // The count never goes below zero. Reaching zero after the decrement sends
                        // the underlying's unsubscribe: a count of 2 falls to 1 with no call, then
                        // to 0 with the call.
                        if (dict_underlying_sub_count[underlying] > 0)
                        {
                            dict_underlying_sub_count[underlying]--;
                        }
                        if (dict_underlying_sub_count[underlying] == 0)
                        {
                            QuoteAPI.UnSubSymbol(underlying);
                        }
                    }
                }
            }
            // Clearing both collections makes later quotes and greeks for these symbols skip the
            // leg updates.
            list_sub_symbol.Clear();
            dict_symbol_item.Clear();
        }

        /// <summary>
        /// The key selects the action: "Send", "Cancel" or "Chase". Any other key does nothing.
        /// </summary>
        public void SendOrder(string key)
        {
            if (key == "Send")
            {
                bool isFirstItem = true;
                List<SymbolItem> items_send = new List<SymbolItem>();

                // Only legs that are selected and whose ExecType is still -1 are sent. A leg that
                // has received a report carries the report's ExecType.
                foreach (SymbolItem item in symbolItems)
                {
                    if (item.Selected && item.ExecType == -1)
                    {
                        items_send.Add(item);
                    }
                }

                SendOrderTime = DateTime.Now;
                // OrderGuid is fixed before the loop, so every leg shares the name
                // StrategyGuid_OrderGuid that OnStrategyReport matches against.
                if (string.IsNullOrEmpty(view.OrderGuid))
                {
                    view.GetOrderGuid();
                }
                foreach (SymbolItem item in items_send)
                {
                    item.SendOrderTime = SendOrderTime;
                    Puzzle.Predefine.Domains.Services.Order.TradingAccount account = Common.GetAccount(item.Symbol);
                    // A missing account ends the whole send: this leg and all later ones are
                    // skipped, while earlier legs have already been sent.
                    if (account == null)
                    {
                        commonLogs.Debug(this, "[SendOrder] no account");
                        return;
                    }

                    Puzzle.Predefine.Domains.Services.Order.OrderData orderData = new Puzzle.Predefine.Domains.Services.Order.OrderData();
                    // UserKey3 marks the order as coming from this view, and Strategy carries the
                    // shared name.
                    orderData.UserKey3 = "StrategyMonitorView";
                    orderData.Strategy = view.StrategyGuid + "_" + view.OrderGuid;
                    orderData.BrokerId = account.BrokerId;
                    orderData.AccountId = account.AccountId;
                    orderData.Symbol = item.Symbol;
                    orderData.OrderQty = item.Qty;
                    orderData.BSType = item.Side == 1 ? BSType.Buy : BSType.Sell;
                    orderData.OpenClose = OpenCloseType.Auto;

                    // The position-effect tag selects OpenClose. A tag not listed keeps the Auto
                    // value set above.
                    ComboBoxItem cbiPositionEffect = item.ListPositionEffect[item.PositionEffectIndex];                    // 開平倉
                    switch (cbiPositionEffect.Tag.ToString())
                    {
                        case "0":
                            orderData.OpenClose = OpenCloseType.Open;
                            break;
                        case "1":
                            orderData.OpenClose = OpenCloseType.Close;
                            break;
                        case "2":
                            orderData.OpenClose = OpenCloseType.CloseTodayFirst;
                            break;
                        case "3":
                            orderData.OpenClose = OpenCloseType.CloseYesterdayFirst;
                            break;
                        case "4":
                            orderData.OpenClose = OpenCloseType.Auto;
                            break;
                        case "5":
                            orderData.OpenClose = OpenCloseType.CloseTodayOnly;
                            break;
                        case "10":
                            orderData.OpenClose = OpenCloseType.CloseSpread;
                            break;
                        case "11":
                            orderData.OpenClose = OpenCloseType.CloseSpreadFirstByDate;
                            break;
                    }

                    // A TimeInForce tag not listed, for example "7", leaves TimeInForce at
                    // OrderData's default.
                    ComboBoxItem cbiTimeInForce = item.ListTimeInForce[item.TimeInForceIndex];                         // TimeInForce
                    switch (cbiTimeInForce.Tag.ToString())
                    {
                        case "1":
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                            break;
                        case "2":
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                            break;
                        case "3":
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                            break;
                        case "4":
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GTC;
                            break;
                        case "5":
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GTD;
                            break;
                        case "6":
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.OPG;
                            break;
                        case "8":
                            orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.TFXQ;
                            break;
                    }

                    // ordType (HIT, JOIN or MARKET) is only written to history, while
                    // orderData.OrderType gets LIMIT or MARKET. UpdateReportData maps HIT, JOIN
                    // and MARKET back to PriceType 0, 1 and 4.
                    Puzzle.Predefine.Enum.Services.Order.OrderType ordType = OrderType.Undefined;
                    switch (item.PriceType)
                    {
                        case 0:     // Ask
                            ordType = OrderType.HIT;
                            orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
                            // Price type 0 prices at the opposite side (ASK for a buy, BID for a
                            // sell); type 1 below prices at the same side. This matches the Price
                            // mapping in OnQuoteData.
                            if (orderData.BSType == BSType.Buy)
                            {
                                orderData.DisplayPrice = "ASK+0T";
                            }
                            else
                            {
                                orderData.DisplayPrice = "BID+0T";
                            }
                            break;
                        case 1:     // Bid
                            ordType = OrderType.JOIN;
                            orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
                            if (orderData.BSType == BSType.Buy)
                            {
                                orderData.DisplayPrice = "BID+0T";
                            }
                            else
                            {
                                orderData.DisplayPrice = "ASK+0T";
                            }
                            break;
                        // Last and FV leave the method, so neither this leg nor any later leg is
                        // sent.
                        case 2:     // Last
                        case 3:     // FV
                            return;
                        case 4:     // Market
                            ordType = OrderType.MARKET;
                            orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MARKET;
                            break;
                    }

                    // The history header is written once per send, at the first leg that passes
                    // the account and price-type checks. It records Name and SendTime under the
                    // section StrategyGuid_OrderGuid in Common.file_history.
                    if (isFirstItem)            // only 1 time
                    {
                        isFirstItem = false;

                        Util.WriteString(view.StrategyGuid + "_" + view.OrderGuid, "Name", view.Tag.ToString(), Common.file_history, "utf-8");
                        Util.WriteString(view.StrategyGuid + "_" + view.OrderGuid, "SendTime", SendOrderTime.ToString("yyyy/MM/dd HH:mm:ss"), Common.file_history, "utf-8");

                        Func.SendMessage(this, MessageType.AppMessage, "", "StrategyManager.UpdateHistory");      // Refresh History List

                        // The reload is queued at ContextIdle priority, so it runs on the view's
                        // thread after the higher-priority pending work there.
                        view.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (System.Threading.ThreadStart)delegate ()
                        {
                            view.LoadHistoryList();
                        });
                    }

                    // Order Setting
                    Util.WriteString(view.StrategyGuid + "_" + view.OrderGuid, "OrderSetting_" + orderData.Symbol, ordType + "," + cbiPositionEffect.Tag + "," + cbiTimeInForce.Tag, Common.file_history, "utf-8");

                    // Each leg's ordType, position-effect tag and TimeInForce tag are stored under
                    // OrderSetting_<symbol> before the order goes out.
                    TradeAPI.SendOrder(orderData);

                    commonLogs.Debug(this, "[NewOrder]" +
                        " Symbol=" + orderData.Symbol +
                        " BrokerId=" + orderData.BrokerId +
                        " AccountId=" + orderData.AccountId +
                        " OrderQty=" + orderData.OrderQty +
                        " BSType=" + orderData.BSType +
                        " OrderType=" + orderData.OrderType +
                        " TimeInForce=" + orderData.TimeInForce +
                        " OpenClose=" + orderData.OpenClose +
                        " DisplayPrice=" + orderData.DisplayPrice +
                        " SlicedType=" + orderData.SlicedType +
                        " DiscloseQty=" + orderData.DiscloseQty +
                        " Strategy=" + orderData.Strategy);
                }
            }
            else if (key == "Cancel")
            {
                // Cancel and Chase pick legs by their EnableCancel and EnableChase flags, not by
                // Selected.
                List<string> list_cancel = new List<string>();
                foreach (SymbolItem item in symbolItems)
                {
                    if (item.EnableCancel)
                    {
                        list_cancel.Add(item.Symbol);
                    }
                }
                CancelOrder(list_cancel);
            }
            else if (key == "Chase")
            {
                List<string> list_chase = new List<string>();
                foreach (SymbolItem item in symbolItems)
                {
                    if (item.EnableChase)
                    {
                        list_chase.Add(item.Symbol);
                    }
                }
                ChaseOrder(list_chase);
            }
        }

        /// <summary>
        /// Each symbol passes through Common.ConvertFromHOT before being cancelled within the
        /// StrategyGuid and OrderGuid pair.
        /// </summary>
        public void CancelOrder(List<string> list_symbol)
        {
            foreach (string symbol in list_symbol)
            {
                string resolvedSymbol = Common.ConvertFromHOT(symbol);
                TradeAPI.CancelStrategyOrder(view.StrategyGuid, view.OrderGuid, resolvedSymbol);
            }
        }

        /// <summary>
        /// Each symbol passes through Common.ConvertFromHOT and is chased by the current ChaseTick
        /// within the StrategyGuid and OrderGuid pair.
        /// </summary>
        public void ChaseOrder(List<string> list_symbol)
        {
            foreach (string symbol in list_symbol)
            {
                string resolvedSymbol = Common.ConvertFromHOT(symbol);
                TradeAPI.ChaseStrategyOrder(view.StrategyGuid, view.OrderGuid, resolvedSymbol, ChaseTick);
            }
        }

        /// <summary>
        /// Builds each order the same way SendOrder does, but without UserKey3, a Strategy name or
        /// history records. Each order goes through ResendStrategyOrder with the converted symbol.
        /// </summary>
        public void ResendOrder(List<SymbolItem> list_symbol)
        {
            foreach (SymbolItem item in list_symbol)
            {
                string symbol2 = Common.ConvertFromHOT(item.Symbol);
                Puzzle.Predefine.Domains.Services.Order.TradingAccount account = Common.GetAccount(item.Symbol);
                if (account == null)
                {
                    commonLogs.Debug(this, "[SendOrder] no account");
                    // As in SendOrder, a missing account stops the loop for all remaining legs.
                    return;
                }

                Puzzle.Predefine.Domains.Services.Order.OrderData orderData = new Puzzle.Predefine.Domains.Services.Order.OrderData();
                orderData.BrokerId = account.BrokerId;
                orderData.AccountId = account.AccountId;
                orderData.Symbol = item.Symbol;
                orderData.BSType = item.Side == 1 ? BSType.Buy : BSType.Sell;
                orderData.OpenClose = OpenCloseType.Auto;
                orderData.OrderQty = item.Qty;

                ComboBoxItem cbiPositionEffect = item.ListPositionEffect[item.PositionEffectIndex];                    // 開平倉
                switch (cbiPositionEffect.Tag.ToString())
                {
                    case "0":
                        orderData.OpenClose = OpenCloseType.Open;
                        break;
                    case "1":
                        orderData.OpenClose = OpenCloseType.Close;
                        break;
                    case "2":
                        orderData.OpenClose = OpenCloseType.CloseTodayFirst;
                        break;
                    case "3":
                        orderData.OpenClose = OpenCloseType.CloseYesterdayFirst;
                        break;
                    case "4":
                        orderData.OpenClose = OpenCloseType.Auto;
                        break;
                    case "5":
                        orderData.OpenClose = OpenCloseType.CloseTodayOnly;
                        break;
                    case "10":
                        orderData.OpenClose = OpenCloseType.CloseSpread;
                        break;
                    case "11":
                        orderData.OpenClose = OpenCloseType.CloseSpreadFirstByDate;
                        break;
                }

                ComboBoxItem cbiTimeInForce = item.ListTimeInForce[item.TimeInForceIndex];                         // TimeInForce
                switch (cbiTimeInForce.Tag.ToString())
                {
                    case "1":
                        orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                        break;
                    case "2":
                        orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                        break;
                    case "3":
                        orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                        break;
                    case "4":
                        orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GTC;
                        break;
                    case "5":
                        orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GTD;
                        break;
                    case "6":
                        orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.OPG;
                        break;
                    case "8":
                        orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.TFXQ;
                        break;
                }

                switch (item.PriceType)
                {
                    case 0:     // Ask
                        orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
                        if (orderData.BSType == BSType.Buy)
                        {
                            orderData.DisplayPrice = "ASK+0T";
                        }
                        else
                        {
                            orderData.DisplayPrice = "BID+0T";
                        }
                        break;
                    case 1:     // Bid
                        orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
                        if (orderData.BSType == BSType.Buy)
                        {
                            orderData.DisplayPrice = "BID+0T";
                        }
                        else
                        {
                            orderData.DisplayPrice = "ASK+0T";
                        }
                        break;
                    case 2:     // Last
                    case 3:     // FV
                        // Last and FV end the loop here, before the log and resend of this leg and
                        // of every later one.
                        return;
                    case 4:     // Market
                        orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MARKET;
                        break;
                }

                commonLogs.Debug(this, "[ResendOrder]" +
                    " StrategyGuid=" + view.StrategyGuid +
                    " OrderGuid=" + view.OrderGuid +
                    " symbol2=" + symbol2 +
                    " OrderQty=" + orderData.OrderQty);

                // The check follows the build and log, so with either GUID empty a modal dialog
                // appears once per leg and that leg is skipped.
                if (string.IsNullOrEmpty(view.StrategyGuid) || string.IsNullOrEmpty(view.OrderGuid))
                {
                    DialogWindow dialog = new DialogWindow(false);
                    dialog.Owner = Window.GetWindow(view);
                    dialog.txtBlock1.Text = "参数错误";
                    dialog.btn_no.Visibility = Visibility.Collapsed;
                    dialog.ShowDialog();
                    continue;
                }

                TradeAPI.ResendStrategyOrder(view.StrategyGuid, view.OrderGuid, symbol2, orderData);
            }
        }

        /// <summary>
        /// Reports are ignored until the view has an OrderGuid. A report applies when its guid
        /// contains StrategyGuid_OrderGuid, a substring test rather than equality.
        /// </summary>
        private void OnStrategyReport(StrategyReport report, string guid, bool isLast)
        {
            if (string.IsNullOrEmpty(view.OrderGuid))
            {
                return;
            }

            if (!guid.Contains(view.StrategyGuid + "_" + view.OrderGuid))
            {
                return;
            }

            List<SymbolItem> items;
            lock (symbolItems)
                items = symbolItems.ToList();
            // Only the first leg whose symbol, raw or converted by ConvertFromHOT, equals the
            // report's symbol is updated.
            foreach (SymbolItem item in items)
            {
                string symbol2 = Common.ConvertFromHOT(item.Symbol);

                if (item.Symbol == report.Symbol || symbol2 == report.Symbol)
                {
                    UpdateReportData(report, item);
                    break;
                }
            }
        }

        /// <summary>
        /// Query results apply only when their guid equals this instance's GetHashCode() as a
        /// string, so other monitors ignore them.
        /// </summary>
        private void OnQueryStrategyReport(StrategyReport report, string guid, bool isLast)
        {
            if (string.IsNullOrEmpty(view.OrderGuid))
            {
                return;
            }

            if (guid != this.GetHashCode().ToString())          // StrategyMonitor hash
            {
                return;
            }

            List<SymbolItem> items;
            lock (symbolItems)
                items = symbolItems.ToList();
            foreach (SymbolItem item in items)
            {
                string symbol2 = Common.ConvertFromHOT(item.Symbol);

                if (item.Symbol == report.Symbol || symbol2 == report.Symbol)
                {
                    UpdateReportData(report, item);
                    break;
                }
            }
        }

        /// <summary>
        /// Copies the cumulative and remaining quantities and ExecType from the report. Once
        /// ExecType leaves -1, the next Send skips this leg.
        /// </summary>
        private void UpdateReportData(StrategyReport report, SymbolItem item)
        {
            if (string.IsNullOrEmpty(view.OrderGuid))
            {
                return;
            }

            item.CumQty = report.StrategyCumQty;
            item.LeavesQty = report.StrategyLeavesQty;
            item.ExecType = report.ExecType;
            // AvgPrice changes only once something has filled, so a zero-fill report keeps the
            // earlier text.
            if (item.CumQty > 0)
            {
                item.AvgPrice = report.AvgPriceString;
            }

            item.SendOrderTime = report.TransactDateTime;
            // Order types other than HIT, JOIN or MARKET leave PriceType unchanged.
            if (report.OrderType == OrderType.HIT)
            {
                item.PriceType = 0;
            }
            else if (report.OrderType == OrderType.JOIN)
            {
                item.PriceType = 1;
            }
            else if (report.OrderType == OrderType.MARKET)
            {
                item.PriceType = 4;
            }

            item.Order_BrokerID = report.BrokerID;
            item.Order_Account = report.Account;
            item.Order_PriceType = report.OrderType.ToString();
            item.Order_TimeInForce = report.TimeInForce;
        }

        /// <summary>
        /// A change to the App_MarginIsInteger topic schedules a recompute, so the four strings are
        /// reformatted under the new mode.
        /// </summary>
        private void OnSetTopic(string strTopic, int lParam, string strParam, Object pvParam)
        {
            if (strTopic == "App_MarginIsInteger")
            {
                StartGreeksTimer();
            }
        }
    }
}
