/*
 * Keeps an option chain grid in step with live market data. For each expiry month it turns a
 * '|'-separated list of option entries into strike rows, picks an at-the-money strike from the
 * underlying's price, and shows a window of strikes around it in three index-aligned collections
 * (strikes, calls, puts). SetUnderlying starts the build on a worker thread and calls
 * SetOptionData for each month; SetOptionData calls SetATM and queues the collection changes on
 * the view's Dispatcher, while ChangeShowStrike and ShowHideMonth later re-window, expand or
 * collapse months. Quote, greeks, position, working-order and simulated-position events from the
 * module services update the rows found through dict_symbol. SetServiceEvents attaches these
 * handlers and UnSetServiceEvents detaches them, and the shared dictionaries are read and written
 * from worker threads, service callbacks and Dispatcher callbacks alike.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Interfaces.Infrastructure;
using OptionChains.Views;
using System.Windows.Media;
using TCoreAPI;
using System.Threading;
using Prism.Mvvm;
using System.Windows.Controls;
using Puzzle.Predefine.Domains;
using System.Security.Policy;
using System.Windows;
using System.Windows.Threading;

namespace OptionChains.ViewModels
{
    /// <summary>
    /// Only ScrollGroup and HeaderVisibility go through SetProperty. Every other member is a plain
    /// public or private field, so changing it raises no change notification from this class; the
    /// row objects carry their own notifications.
    /// </summary>
    public class TQuoteViewModel : BindableBase
    {
        /// <summary>
        /// Shared module logger. Most methods here catch exceptions and log the message plus stack
        /// trace through it, so a failing update is logged and skipped instead of ending the event
        /// callback or worker thread.
        /// </summary>
        private static readonly ICommonLogs commonLogs = OptionChainsModule.CommonLogs;

        /// <summary>
        /// The chain view and the row view. Most methods dereference view, view.parent or parent
        /// without a null check, so both fields have to be assigned before SetUnderlying,
        /// SetServiceEvents or any Dispatcher work runs.
        /// </summary>
        public OptionChainsView parent = null;
        public TQuoteView view = null;
        /// <summary>
        /// Cleared when SetUnderlying starts. SetOptionData then appends each entry's symbol and
        /// its put form for every month it builds, so the list spans all months of the last
        /// SetUnderlying run.
        /// </summary>
        public List<string> list_all_symbol = new List<string>();

        /// <summary>
        /// Greeks type string used in two ways: as the subscription type for the secondary
        /// underlyings, and in OnGreeksData to route those updates to the month title and IV
        /// surface instead of an option row.
        /// </summary>
        private const string GREEKS_TYPE_VOLATILITY = "Volatility";

        /// <summary>
        /// Set once in the constructor to a value built from this instance; nothing else in this
        /// class writes it.
        /// </summary>
        private string _ScrollGroup = string.Empty;
        public string ScrollGroup
        {
            get { return _ScrollGroup; }
            set { SetProperty(ref _ScrollGroup, value); }
        }

        /// <summary>
        /// Three index-aligned collections. Position i holds the strike row, call row and put row
        /// for the same month and strike, and each month's block starts with its title row. Rows
        /// are added and removed month by month in all three, and only inside view.Dispatcher
        /// callbacks, so that the positions stay aligned.
        /// </summary>
        public ObservableCollection<PriceData> priceDatas = new ObservableCollection<PriceData>();
        public ObservableCollection<OptionData> optionDatasCall = new ObservableCollection<OptionData>();
        public ObservableCollection<OptionData> optionDatasPut = new ObservableCollection<OptionData>();

        /// <summary>
        /// Months whose strike rows are currently expanded. ShowHideMonth uses it to decide between
        /// showing and hiding, and ChangeShowStrike skips any month that is not in it.
        /// </summary>
        public List<string> list_show_month = new List<string>();

        /// <summary>
        /// Number of decimals in the underlying's tick size, recomputed by every SetOptionData
        /// call. It is forced to -1 for non-SSE/SZSE symbols and then passed to every PriceData
        /// built afterwards, title rows included.
        /// </summary>
        private int digit_len = 0;
        /// <summary>
        /// Option symbols subscribed for quotes and greeks. OnQuoteData and OnGreeksData drop
        /// updates for symbols outside the three subscription lists, and half its count is the
        /// threshold for the first-data scrollbar refresh.
        /// </summary>
        public List<string> list_sub_symbols = new List<string>();
        /// <summary>
        /// Underlying symbols subscribed for quotes only; their trading price drives the ATM choice
        /// in OnQuoteData.
        /// </summary>
        public List<string> list_sub_underlyings = new List<string>();
        /// <summary>
        /// Secondary underlyings (dict_Sub_Underlying values) subscribed for quotes and for greeks
        /// of the volatility type.
        /// </summary>
        public List<string> list_sub_underlyings2 = new List<string>(); //for讀取VOLATILITY組合價格

        /// <summary>
        /// Month to its sorted list of strikes, including shifted strikes for adjusted contracts
        /// and filtered by ShowSetPRIADJ. Indexes into this list define the ATM window, so it has
        /// to be sorted before SetATM or ChangeShowStrike reads it.
        /// </summary>
        public Dictionary<string, List<decimal>> dict_list_price = new Dictionary<string, List<decimal>>();
        /// <summary>
        /// Key "month,strike" (using the possibly shifted strike) to the strike text shown for it,
        /// with the SetPRIADJ value appended for adjusted contracts. GetStrikePrice performs the
        /// reverse lookup.
        /// </summary>
        public Dictionary<string, string> strike_strikePrice_map = new Dictionary<string, string>();
        /// <summary>
        /// Option symbol to its row object. Quote, greeks, position, working-order and
        /// simulated-position updates all locate rows only through this map, so a symbol missing
        /// here is silently ignored.
        /// </summary>
        public Dictionary<string, OptionData> dict_symbol = new Dictionary<string, OptionData>();

        /// <summary>
        /// Month to the underlying symbol found by Common.GetUnderlying from that month's entries.
        /// It is an empty string until one is found, and SetUnderlying only builds a month while it
        /// is still empty.
        /// </summary>
        public Dictionary<string, string> dict_Underlying = new Dictionary<string, string>();
        /// <summary>
        /// Month to the symbol returned by TCoreAPI.Util.GetUnderlying_F for the month's first
        /// usable entry. Quotes for it fill the call title's underlying price; volatility greeks
        /// for it fill IV, straddle and the IV surface.
        /// </summary>
        public Dictionary<string, string> dict_Sub_Underlying = new Dictionary<string, string>();

        /// <summary>
        /// Month to the strike chosen as ATM by SetATM. A missing entry or zero means no ATM yet,
        /// and window code skips such months.
        /// </summary>
        public Dictionary<string, decimal> dict_atm_price = new Dictionary<string, decimal>();
        /// <summary>
        /// Month to the underlying's tick size text, fetched once per month in SetOptionData and
        /// reused for digit_len.
        /// </summary>
        public Dictionary<string, string> dict_target_tick_underlying = new Dictionary<string, string>();

        /// <summary>
        /// Days left to expiry per month. It stays -1 until some entry yields a non-negative day
        /// count, and later code fills it only while it is still negative.
        /// </summary>
        public Dictionary<string, int> dict_leftDay = new Dictionary<string, int>();
        /// <summary>
        /// Expiry per month as a yy/MM/dd string, set together with dict_leftDay.
        /// </summary>
        public Dictionary<string, string> dict_endDate = new Dictionary<string, string>();
        /// <summary>
        /// Strikes of the month currently present in priceDatas. OnQuoteData compares the
        /// underlying price against its first and last value to decide whether to re-window the
        /// month.
        /// </summary>
        public Dictionary<string, List<decimal>> dict_showPriceList = new Dictionary<string, List<decimal>>();

        /// <summary>
        /// Distinct non-empty SetPRIADJ values seen by SetOptionData. Any entry makes the parent's
        /// show-adjusted checkbox visible.
        /// </summary>
        public List<String> list_SetPRIADJ = new List<string>();
        private decimal target_price_future;

        /// <summary>
        /// Rows keyed "month,strike" built from the same decimal values stored in dict_list_price.
        /// Decimal keeps its scale in ToString ("17.50" stays "17.50"), so lookups work only with
        /// those exact values.
        /// </summary>
        public Dictionary<string, PriceData> dict_priceData = new Dictionary<string, PriceData>();
        public Dictionary<string, OptionData> dict_optionDataC = new Dictionary<string, OptionData>();
        public Dictionary<string, OptionData> dict_optionDataP = new Dictionary<string, OptionData>();

        /// <summary>
        /// One title row per month in each collection. Insert positions for a month's strike rows
        /// are computed from the index of its title in priceDatas.
        /// </summary>
        public Dictionary<string, PriceData> dict_priceData_title = new Dictionary<string, PriceData>();
        public Dictionary<string, OptionData> dict_optionDataC_title = new Dictionary<string, OptionData>();
        public Dictionary<string, OptionData> dict_optionDataP_title = new Dictionary<string, OptionData>();
        /// <summary>
        /// Call symbol to its SetPRIADJ text, filled in SetOptionData. ReSetPriceList reads it with
        /// the indexer, so each listed symbol must already have passed through SetOptionData.
        /// </summary>
        public Dictionary<string, string> dict_symbol_setPRIADJ = new Dictionary<string, string>();

        private DataGridHeadersVisibility _HeaderVisibility = DataGridHeadersVisibility.Column;
        public DataGridHeadersVisibility HeaderVisibility
        {
            get { return _HeaderVisibility; }
            set
            {
                // SetProperty already skips equal values; this early return only avoids the call.
                if (_HeaderVisibility == value)
                {
                    return;
                }
                SetProperty(ref _HeaderVisibility, value);
            }
        }

        /// <summary>
        /// Stay true until about half the subscribed symbols have produced call quotes or call
        /// greeks. The flip then calls view.SetScrollBarVisibility once for each kind.
        /// </summary>
        private bool first_time_quote_coming = true;
        private bool first_time_greeks_coming = true;

        /// <summary>
        /// Month to the raw entry string handed to SetUnderlying: '|'-separated entries where only
        /// the text before the first comma, the symbol, is used.
        /// </summary>
        private Dictionary<string, string> dict_m_s = new Dictionary<string, string>();

        /// <summary>
        /// ATM state per month. -1 makes SetATM recompute the ATM from scratch; 0 means the ATM is
        /// an exact, edge or middle strike; 1 means the underlying lies between two strikes and the
        /// window gets one extra strike above.
        /// </summary>
        public Dictionary<string, int> dict_atm_type = new Dictionary<string, int>();
        /// <summary>
        /// True once SetATM has placed the ATM from a real underlying price; false when it fell
        /// back to the middle strike.
        /// </summary>
        public Dictionary<string, bool> dict_hasTargetPrice = new Dictionary<string, bool>();
        /// <summary>
        /// Latest underlying price per month. It starts at 0, and OnQuoteData treats values of 0 or
        /// less as "no price yet".
        /// </summary>
        public Dictionary<string, decimal> dict_target_price = new Dictionary<string, decimal>();
        public bool needSetTQuoteData = false;

        //working order
        private Dictionary<string, Dictionary<string, int>> dict_workingBuyQty = new Dictionary<string, Dictionary<string, int>>();
        private Dictionary<string, Dictionary<string, int>> dict_workingSellQty = new Dictionary<string, Dictionary<string, int>>();

        //position
        private Dictionary<string, Dictionary<string, int>> dict_acc_position = new Dictionary<string, Dictionary<string, int>>();
        private Dictionary<string, Dictionary<string, int>> dict_acc_position_buy = new Dictionary<string, Dictionary<string, int>>();
        private Dictionary<string, Dictionary<string, int>> dict_acc_position_sell = new Dictionary<string, Dictionary<string, int>>();
        private Dictionary<string, Dictionary<string, int>> dict_acc_position_longFrozen = new Dictionary<string, Dictionary<string, int>>();

        //Sim
        public Dictionary<string, int> dict_acc_sim_position = new Dictionary<string, int>();

        /// <summary>
        /// Once true, the target-price branches of SetATM stop scrolling the view. Only the first
        /// ATM found for the first shown month scrolls; the middle-strike fallback ignores this
        /// flag.
        /// </summary>
        private bool isScrollIntoView = false;
        /// <summary>
        /// Number of call quotes and call greeks counted while the first-time flags are still set.
        /// </summary>
        private int quote_count = 0;
        private int greeks_count = 0;

        public TQuoteViewModel()
        {
            // The prefix plus GetHashCode of this instance; for example, a hash code of 4711 gives
            // TQuoteView4711.
            this.ScrollGroup = "TQuoteView" + this.GetHashCode().ToString();
        }

        /// <summary>
        /// Attaches the handlers, each group under a lock on its service object. C# events keep
        /// duplicates, so calling this twice without UnSetServiceEvents runs every handler twice
        /// per event.
        /// </summary>
        public void SetServiceEvents()
        {
            lock (OptionChainsModule.QuoteService)
            {
                OptionChainsModule.QuoteService.OnInitialized += OnInitialized;
                OptionChainsModule.QuoteService.OnQuoteData += OnQuoteData;
                OptionChainsModule.QuoteService.OnGreeksData += OnGreeksData;
            }

            lock (OptionChainsModule.SymbolInfoService)
            {
                OptionChainsModule.SymbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
            }

            lock (OptionChainsModule.OrderService)
            {
                OptionChainsModule.OrderService.OnSimPosition += OnSimPosition;
                OptionChainsModule.OrderService.OnQuerySimPosition += OnQuerySimPosition;

                OptionChainsModule.OrderService.OnPosition += OnPosition;
                OptionChainsModule.OrderService.OnPositionRemove += OnPositionRemove;
                OptionChainsModule.OrderService.OnWorgingOrderQty += OnWorgingOrderQty;
            }
        }

        /// <summary>
        /// Detaches the same handlers. Removing a handler that is not attached leaves the event
        /// unchanged, so this is harmless when called without a prior SetServiceEvents.
        /// </summary>
        public void UnSetServiceEvents()
        {
            lock (OptionChainsModule.QuoteService)
            {
                OptionChainsModule.QuoteService.OnInitialized -= OnInitialized;
                OptionChainsModule.QuoteService.OnQuoteData -= OnQuoteData;
                OptionChainsModule.QuoteService.OnGreeksData -= OnGreeksData;
            }

            lock (OptionChainsModule.SymbolInfoService)
            {
                OptionChainsModule.SymbolInfoService.SymbolInfoUpdate -= SymbolInfoService_SymbolInfoUpdate;
            }

            lock (OptionChainsModule.OrderService)
            {
                OptionChainsModule.OrderService.OnSimPosition -= OnSimPosition;
                OptionChainsModule.OrderService.OnQuerySimPosition -= OnQuerySimPosition;

                OptionChainsModule.OrderService.OnPosition -= OnPosition;
                OptionChainsModule.OrderService.OnPositionRemove -= OnPositionRemove;
                OptionChainsModule.OrderService.OnWorgingOrderQty -= OnWorgingOrderQty;
            }
        }

        /// <summary>
        /// Runs when the quote service finishes initializing: it reloads the option class info for
        /// the parent's exchange and class code, then reconciles the months on screen with the
        /// fresh month list.
        /// </summary>
        protected void OnInitialized()
        {
            try
            {
                // A null result keeps the old class info and month set untouched.
                ClassTypeInfo classTypeInfo = OptionChainsModule.SymbolInfoService.GetClassTypeInfo(view.parent.m_classTypeInfo.ExchangeInfo.Code, view.parent.m_classTypeInfo.Code, SymbolType.Options.ToString());
                if (classTypeInfo != null)
                {
                    view.parent.m_classTypeInfo = classTypeInfo;
                    commonLogs.Debug(this, "0 classTypeInfo.MonthList=" + string.Join(",", view.parent.m_classTypeInfo.MonthList) + " Exchange=" + view.parent.m_classTypeInfo.ExchangeInfo.Code + " Code=" + classTypeInfo.Code);
                    // Recomputes the parent's strike count for the new class type before months
                    // are added or removed.
                    view.parent.SetShowStrikeCountByClassType();

                    // First removes months no longer offered, then adds the new ones below, so
                    // months present in both lists are left as they are.
                    foreach (var vv in view.parent.list_month)
                    {
                        if (!classTypeInfo.MonthList.Contains(vv))
                        {
                            view.parent.DeleteMonth(vv);
                        }
                    }

                    //比對是否有畫面上沒有的月份，有則加入顯示
                    foreach (var vv in classTypeInfo.MonthList)
                    {
                        if (!view.parent.list_month.Contains(vv))
                        {
                            view.parent.AddMonth(vv);
                        }
                    }
                }
            }
            catch(Exception err)
            {
                commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds each month's strike list from the raw strings in dict_m_s using the current
        /// ShowSetPRIADJ setting. Unlike SetOptionData it creates no rows, so ATM and window code
        /// that runs afterwards must find the strikes in the row maps.
        /// </summary>
        public void ReSetPriceList()
        {
            foreach (string m in dict_m_s.Keys)
            {
                string s = dict_m_s[m];
                // The old list is emptied in place rather than replaced, keeping references held
                // elsewhere valid.
                if (dict_list_price.ContainsKey(m))
                    dict_list_price[m].Clear();

                string[] ss = s.Split('|');
                for (int i = 0; i < ss.Length; i++)
                {
                    if (ss[i] != "")
                    {
                        // Only the symbol before the first comma matters; the strike is parsed
                        // from the symbol itself.
                        string symbol = ss[i].Split(',')[0];
                        string[] ymDc = symbol.Split('.');
                        // The strike is the last dot-separated part, e.g. a last part "18000"
                        // gives 18000. If the symbol has more than 7 parts, parts 6 and 7 are
                        // joined with a dot instead, e.g. "17" and "5" give 17.5.
                        decimal dec = decimal.Parse(ymDc[ymDc.Length - 1]);
                        if (ymDc.Length > 7)
                        {
                            dec = decimal.Parse(ymDc[6] + "." + ymDc[7]);
                        }
                        string setPRIADJ = dict_symbol_setPRIADJ[symbol];
                        // With ShowSetPRIADJ "1" every strike is listed; otherwise strikes of
                        // symbols with a non-empty SetPRIADJ are left out.
                        if (view.parent.ShowSetPRIADJ == "1" || string.IsNullOrEmpty(setPRIADJ))
                        {
                            if (!dict_list_price.ContainsKey(m))
                            {
                                dict_list_price[m] = new List<decimal>();
                            }
                            dict_list_price[m].Add(dec);
                        }
                    }
                }
                // Sorted because ATM search and windowing index into this list in ascending order.
                dict_list_price[m].Sort();
            }
        }

        /// <summary>
        /// Forces a full ATM recompute for the month and then re-windows its rows around the new
        /// ATM, but only once any strike rows exist.
        /// </summary>
        public void ReSetATM(string month)
        {
            // Setting -1 sends SetATM into its recompute branch instead of the recolor-only
            // branch.
            dict_atm_type[month] = -1;
            SetATM(month);
            if (priceDatas.Count > 0)
            {
                ChangeShowStrike(month);
            }
        }
        /// <summary>
        /// Handles every quote from the service. Underlying symbols update the target price and the
        /// month titles; option symbols update their row. Anything not in the subscription lists is
        /// ignored, and exceptions are logged.
        /// </summary>
        private void OnQuoteData(string symbol, QuoteData quote)
        {
            try
            {
                if (!list_sub_symbols.Contains(symbol) && !list_sub_underlyings.Contains(symbol) && !list_sub_underlyings2.Contains(symbol))
                {
                    return;
                }

                // Symbols with these prefixes are treated as underlyings. They still need to be in
                // one of the underlying lists, since an option row symbol never takes this path.
                if (symbol.StartsWith("TC.S") || symbol.StartsWith("TC.F"))
                {
                    if (!list_sub_underlyings.Contains(symbol) && !list_sub_underlyings2.Contains(symbol))
                    {
                        return;
                    }

                    // Keys are copied with ToList because ReSetATM and SetATM write into the same
                    // family of per-month dictionaries during the loop.
                    foreach (string m in dict_Underlying.Keys.ToList())
                    {
                        string undl = dict_Underlying[m];
                        if (symbol == undl)
                        {
                            // A trading price of long.MinValue means no value, and it leaves the
                            // month's ATM untouched.
                            if (quote.TradingPrice != long.MinValue)
                            {
                                // First price for the month. The raw value is divided by
                                // 10000000000, e.g. 185000000000000 becomes 18500, and the first
                                // valid price triggers a full ATM recompute.
                                if (dict_target_price[m] <= 0)
                                {
                                    dict_target_price[m] = (decimal)quote.TradingPrice / 10000000000m;
                                    if (!dict_hasTargetPrice.ContainsKey(m) || !dict_hasTargetPrice[m])
                                    {
                                        dict_hasTargetPrice[m] = true;//要搬到最後，GoATM會用到最新的target_price
                                        ReSetATM(m);
                                    }
                                }
                                else
                                {
                                    // A later price. Nothing happens when it equals the stored
                                    // price; otherwise the month is either re-windowed or only
                                    // recolored.
                                    var quote_target_price = (decimal)quote.TradingPrice / 10000000000m;
                                    var last_target_price = dict_target_price[m];
                                    if (dict_target_price[m] != quote_target_price)
                                    {
                                        dict_target_price[m] = quote_target_price;
                                        // This is the live list of shown strikes, so the in-place
                                        // Sort also reorders the month's entry in
                                        // dict_showPriceList.
                                        var show_price_list = dict_showPriceList[m];
                                        bool sub_by_show_price_list = false;
                                        if (show_price_list.Count > 0)
                                        {
                                            show_price_list.Sort();
                                            // Re-windowing happens only when the price lies
                                            // outside the shown strikes. For example, with 17800
                                            // to 18200 shown, 18250 meets the second test and
                                            // ReSetATM recenters the window, while 18010 lies
                                            // inside the range and SetATM just recolors.
                                            if (!(show_price_list[0] <= quote_target_price && quote_target_price <= show_price_list.Last()))
                                            {
                                                if (show_price_list[0] >= quote_target_price)
                                                {
                                                    sub_by_show_price_list = true;
                                                }
                                                else if (show_price_list.Last() <= quote_target_price)
                                                {
                                                    sub_by_show_price_list = true;
                                                }
                                                else if (show_price_list[0] < quote_target_price && show_price_list[1] > quote_target_price)
                                                {
                                                    sub_by_show_price_list = true;
                                                }
                                                else if (show_price_list[(show_price_list.Count - 2)] < quote_target_price && show_price_list.Last() > quote_target_price)
                                                {
                                                    sub_by_show_price_list = true;
                                                }
                                            }
                                        }
                                        // ReSetATM resets the ATM type and rebuilds the window;
                                        // SetATM keeps the stored type and only repaints the rows.
                                        if(sub_by_show_price_list)
                                        {
                                            ReSetATM(m);//change month ATM
                                        }
                                        else
                                        {
                                            SetATM(m);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Updates the call title of the first month whose secondary underlying is this
                    // symbol. Every exit below is a break, so if several months share it, only the
                    // first month's title changes per quote.
                    foreach (string m in dict_Sub_Underlying.Keys.ToList())
                    {
                        if (dict_Sub_Underlying.ContainsKey(m) && dict_Sub_Underlying[m] == symbol)
                        {
                            // No title yet means SetOptionData's Dispatcher work has not run for
                            // this month, so the quote is dropped.
                            if (!dict_optionDataC_title.ContainsKey(m))
                            {
                                break;
                            }
                            dict_optionDataC_title[m].TradingPriceUnderlying = quote.TradingPriceString;
                            // "-" or an empty price clears the change text and resets the color to
                            // 0.
                            if (quote.TradingPriceString == "-" || quote.TradingPriceString == "")
                            {
                                dict_optionDataC_title[m].TradingPriceChange = "";
                                dict_optionDataC_title[m].ColorTrade4 = 0;
                                break;
                            }

                            //add underlying price change.
                            string tradingPriceStringNew = quote.TradingPriceString;
                            // The change text is the tail of the new price string from the first
                            // character that differs from the previous string. For example, old
                            // "18012.5" and new "18015.0" differ at index 4, giving "5.0"; strings
                            // of different length give the whole new string.
                            string resultUnderlyingChange = "";
                            long oldTradingPrice = 0;
                            long tradingPrice = quote.TradingPrice;
                            int colorChange = -1;
                            // Only positive prices are compared and saved. With no earlier price
                            // for the symbol, colorChange stays -1 and the title keeps its
                            // previous color.
                            if (tradingPrice > 0)
                            {
                                if (view.parent.dict_symbol_tradingPrice.TryGetValue(quote.Symbol, out oldTradingPrice))
                                {
                                    // Color 1 marks a rise and 2 a fall; an unchanged price leaves
                                    // the change text empty.
                                    long change = tradingPrice - oldTradingPrice;
                                    if (change > 0)
                                    {
                                        colorChange = 1;
                                    }
                                    else if (change < 0)
                                    {
                                        colorChange = 2;
                                    }

                                    if (change != 0)
                                    {
                                        string tradingPriceStringOld = "";
                                        view.parent.dict_symbol_tradingPriceString.TryGetValue(quote.Symbol, out tradingPriceStringOld);
                                        // A stored "-" counts as no previous text, so its length 0
                                        // differs from the new length and the whole new string
                                        // becomes the change.
                                        if (tradingPriceStringOld == "-")
                                        {
                                            tradingPriceStringOld = "";
                                        }

                                        int lengthTradingPriceNew = tradingPriceStringNew.Length;
                                        int lengthTradingPriceOld = tradingPriceStringOld.Length;
                                        //Position, if new length != old length, left using.
                                        int compIndex = -1;
                                        if (lengthTradingPriceNew == lengthTradingPriceOld)
                                        {
                                            char[] arrNew = tradingPriceStringNew.ToArray();
                                            char[] arrOld = tradingPriceStringOld.ToArray();
                                            for (int i = 0; i < lengthTradingPriceNew; i++)
                                            {
                                                if (arrNew[i] != arrOld[i])
                                                {
                                                    compIndex = i;
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            compIndex = 0;
                                        }

                                        if (compIndex >= 0)
                                        {
                                            resultUnderlyingChange = tradingPriceStringNew.Substring(compIndex);
                                        }
                                    }
                                }

                                //save.
                                view.parent.dict_symbol_tradingPrice[quote.Symbol] = tradingPrice;
                                // The previous price and text are stored on the parent, and the
                                // option branch below reads and writes the same text map.
                                view.parent.dict_symbol_tradingPriceString[quote.Symbol] = quote.TradingPriceString;
                            }

                            // A change text that is not a suffix of the new price is dropped.
                            if (resultUnderlyingChange != "" && !tradingPriceStringNew.EndsWith(resultUnderlyingChange))
                            {
                                resultUnderlyingChange = "";
                            }

                            if (!string.IsNullOrEmpty(resultUnderlyingChange))
                            {
                                dict_optionDataC_title[m].TradingPriceUnderlyingChange = resultUnderlyingChange;
                            }
                            // Also clears change text left by an earlier quote when it no longer
                            // ends the current underlying price.
                            if (!string.IsNullOrEmpty(dict_optionDataC_title[m].TradingPriceUnderlyingChange) &&
                                !dict_optionDataC_title[m].TradingPriceUnderlying.EndsWith(dict_optionDataC_title[m].TradingPriceUnderlyingChange))
                            {
                                dict_optionDataC_title[m].TradingPriceUnderlyingChange = "";
                            }

                            // Without a comparison the previous color is kept.
                            if (colorChange < 0)
                            {
                                break;
                            }

                            dict_optionDataC_title[m].ColorTrade4 = colorChange;
                            break;
                        }
                    }
                }
                else
                {
                    // A non-empty HOT value that differs from the parent's replaces it. For
                    // futures underlyings outside TC.F.TWF., the target quote view then subscribes
                    // the new HOT symbol.
                    string hot = quote.HOT;
                    if (!string.IsNullOrEmpty(hot))
                    {
                        if (parent.HOT != hot)
                        {
                            parent.HOT = hot;
                            if (dict_Underlying[quote.Month].StartsWith("TC.F.") && !dict_Underlying[quote.Month].StartsWith("TC.F.TWF."))
                            {
                                parent.targetQuoteView.SubSymbol(parent.HOT);
                            }
                        }
                    }

                    // Only symbols that have a row in dict_symbol are applied; other subscribed
                    // symbols are ignored.
                    OptionData OptionData_ = null;
                    dict_symbol.TryGetValue(symbol, out OptionData_);
                    if (OptionData_ != null)
                    {
                        OptionData_.Bid = quote.BidString;
                        OptionData_.BidLong = quote.Bid;
                        OptionData_.Ask = quote.AskString;
                        OptionData_.AskLong = quote.Ask;
                        OptionData_.TradingPrice = quote.TradingPriceString;
                        OptionData_.TradingPriceLong = quote.TradingPrice;
                        OptionData_.MidPrice = quote.MidPriceString;
                        OptionData_.BidVolume = quote.BidVolume;
                        OptionData_.AskVolume = quote.AskVolume;
                        OptionData_.TradeVolume = quote.TradeVolumeString;
                        OptionData_.ReferencePrice = quote.ReferencePriceString;
                        OptionData_.ReferencePriceLong = quote.ReferencePrice;
                        OptionData_.OpeningPrice = quote.OpeningPriceString;
                        OptionData_.HighPrice = quote.HighPriceString;
                        OptionData_.LowPrice = quote.LowPriceString;
                        OptionData_.YClosedPrice = quote.YClosedPriceString;
                        OptionData_.UpperLimitPrice = quote.UpperLimitPriceString;
                        OptionData_.UpperLimitPriceLong = quote.UpperLimitPrice;
                        OptionData_.LowerLimitPrice = quote.LowerLimitPriceString;
                        OptionData_.LowerLimitPriceLong = quote.LowerLimitPrice;
                        OptionData_.TradeQuantity = quote.TradeQuantity.ToString();
                        OptionData_.YTradeVolume = quote.YTradeVolumeString;
                        OptionData_.Change = quote.ChangeString;
                        OptionData_.ChangePercent = quote.ChangePercentString;
                        OptionData_.OpenInterest = quote.OpenInterest;
                        OptionData_.YOpenInterest = quote.YOpenInterest;
                        OptionData_.SettlementPrice = quote.SettlementPriceString;
                        OptionData_.UpdateTime = quote.FilledTimeString;
                        OptionData_.TradeSymbol = quote.TradeSymbol;
                        OptionData_.SetPRIADJ = quote.SetPRIADJ;
                        OptionData_.Status = quote.TradeStatus;
                        OptionData_.StatusString = quote.TradeStatusString;//TradeStatus
                        // Logs quotes whose trade status text is empty or "-", along with the
                        // prices, to trace the bad status.
                        if(string.IsNullOrEmpty(OptionData_.StatusString) || OptionData_.StatusString == "-")
                        {
                            commonLogs.Debug(this, "[OnQuoteData] TradeStatus Error!!! Symbol=" +quote.Symbol +" TradeStatus=" + quote.TradeStatus + " TradeStatusString=" +quote.TradeStatusString + " BidString="+quote.BidString+ " AskString="+quote.AskString+ " FilledTimeString="+ quote.FilledTimeString);
                        }

                        // Each price gets a color from Common.getColorType2, comparing it with the
                        // reference price and the upper and lower limits.
                        OptionData_.ColorOpeningPrice = Common.getColorType2(1, quote.OpeningPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                        OptionData_.ColorHighPrice = Common.getColorType2(1, quote.HighPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                        OptionData_.ColorLowPrice = Common.getColorType2(1, quote.LowPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                        OptionData_.ColorYClosedPrice = Common.getColorType2(1, quote.YClosedPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                        OptionData_.ColorUpperLimitPrice = Common.getColorType2(1, quote.UpperLimitPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                        OptionData_.ColorLowerLimitPrice = Common.getColorType2(1, quote.LowerLimitPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);

                        // The previous text is read before the shared map is overwritten below. A
                        // negative color from the helper leaves the row's change text and color as
                        // they were.
                        string new_tradingPriceString = quote.TradingPriceString;
                        string old_tradingPriceString = "";
                        view.parent.dict_symbol_tradingPriceString.TryGetValue(quote.Symbol, out old_tradingPriceString);
                        int colorTradingPriceChange = 0;
                        string tradingPriceChange = "";
                        TCoreAPI.Util.GetPriceChangeStringAndColor(old_tradingPriceString, new_tradingPriceString, ref tradingPriceChange, ref colorTradingPriceChange);
                        OptionData_.TradingPrice = new_tradingPriceString;
                        if (colorTradingPriceChange >= 0)
                        {
                            OptionData_.TradingPriceChange = tradingPriceChange;
                            OptionData_.ColorTrade2 = colorTradingPriceChange;
                        }
                        view.parent.dict_symbol_tradingPriceString[quote.Symbol] = quote.TradingPriceString;

                        // The same change marking is done for the mid price, using its own map of
                        // previous values.
                        string new_midPriceString = quote.MidPriceString;
                        string old_midPriceString = "";
                        view.parent.dict_symbol_midPriceString.TryGetValue(quote.Symbol, out old_midPriceString);
                        int colorMidPriceChange = 0;
                        string midPriceChange = "";
                        TCoreAPI.Util.GetPriceChangeStringAndColor(old_midPriceString, new_midPriceString, ref midPriceChange, ref colorMidPriceChange);
                        OptionData_.MidPrice = new_midPriceString;
                        if (colorMidPriceChange >= 0)
                        {
                            OptionData_.MidPriceChange = midPriceChange;
                            OptionData_.ColorTrade3 = colorMidPriceChange;
                        }
                        view.parent.dict_symbol_midPriceString[quote.Symbol] = quote.MidPriceString;

                        // While the flag is set, every call quote counts, repeats of the same call
                        // included. With 40 subscribed symbols the scrollbars are refreshed after
                        // the 20th call quote; with 41, integer division also gives 20.
                        if(first_time_quote_coming)
                        {
                            if(quote.CallPut == "C")
                            {
                                quote_count += 1;
                            }
                        }
                        if(first_time_quote_coming && quote_count >= list_sub_symbols.Count / 2)
                        {
                             first_time_quote_coming = false;
                            view.SetScrollBarVisibility();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Handles greeks from the service. Volatility-type greeks of secondary underlyings update
        /// the month title, the hot month's target view and the IV surface, then return; all other
        /// greeks update the option row of their symbol.
        /// </summary>
        private void OnGreeksData(string symbol, GreeksData greeks)
        {
            try
            {
                // Plain underlyings get no greeks subscription, so only option symbols and
                // secondary underlyings pass.
                if (!list_sub_symbols.Contains(symbol) && !list_sub_underlyings2.Contains(symbol))
                {
                    return;
                }

                if (greeks.GreeksType == GREEKS_TYPE_VOLATILITY)
                {
                    // Only the first month whose secondary underlying matches is updated, and the
                    // break after it also skips the per-option code.
                    foreach (string m in dict_Sub_Underlying.Keys.ToList())
                    {
                        if (dict_Sub_Underlying.ContainsKey(m) && dict_Sub_Underlying[m] == symbol)
                        {
                            //----process IV.
                            if (dict_priceData_title.ContainsKey(m))
                            {
                                // The call title is not touched; IV goes on the strike title row
                                // and the straddle price on the put title row, each with its own
                                // change marker.
                                dict_priceData_title[m].IV = greeks.VolatilityString;
                                dict_optionDataP_title[m].StraddleTradingPrice = greeks.StraddleString;

                                //IV
                                string iv_new = greeks.VolatilityString;
                                // Previous IV text comes from dict_symbol_ivString under the
                                // secondary underlying's symbol, a map that the option branch also
                                // uses with option symbols.
                                string iv_old = "";
                                view.parent.dict_symbol_ivString.TryGetValue(greeks.Symbol, out iv_old);
                                int iv_colorChange = 0;
                                string iv_change = "";
                                TCoreAPI.Util.GetPriceChangeStringAndColor(iv_old, iv_new, ref iv_change, ref iv_colorChange);
                                dict_priceData_title[m].IV = iv_new;
                                // A negative color keeps the title's previous change text and
                                // color.
                                if (iv_colorChange >= 0)
                                {
                                    dict_priceData_title[m].IVChange = iv_change;
                                    dict_priceData_title[m].ColorIVChange = iv_colorChange;
                                }
                                // Saved after the comparison so the next update compares against
                                // this value.
                                parent.dict_symbol_ivString[greeks.Symbol] = greeks.VolatilityString;

                                //Straddle
                                string strad_new = greeks.StraddleString;
                                // Straddle changes use a separate map of previous values, so IV
                                // and straddle markers never affect each other.
                                string strad_old = "";
                                view.parent.dict_symbol_StraddleTradingPrice.TryGetValue(greeks.Symbol, out strad_old);
                                int strad_colorChange = 0;
                                string strad_change = "";
                                TCoreAPI.Util.GetPriceChangeStringAndColor(strad_old, strad_new, ref strad_change, ref strad_colorChange);
                                dict_optionDataP_title[m].StraddleTradingPrice = strad_new;
                                if (strad_colorChange >= 0)
                                {
                                    dict_optionDataP_title[m].StraddleTradingPriceChange = strad_change;
                                    dict_optionDataP_title[m].ColorStraddleTradingPrice = strad_colorChange;
                                }
                                parent.dict_symbol_StraddleTradingPrice[greeks.Symbol] = greeks.StraddleString;
                            }

                            //如果是hot月才填入
                            if (parent.month_hot == m)
                            {
                                // Only the parent's hot month feeds the target quote view's IV,
                                // change and percentage.
                                var targetOD = parent.targetQuoteView.viewModel;
                                targetOD.IV = greeks.VolatilityString;
                                targetOD.IVChange = greeks.VolatilityChangeString;
                                // The percentage is wrapped in parentheses, e.g. "1.2%" becomes
                                // "(1.2%)"; an empty value stays empty.
                                targetOD.IVChangePercent = (string.IsNullOrEmpty(greeks.VolatilityChangePercentString) ? "" : "(" + greeks.VolatilityChangePercentString + ")");
                                decimal ivChangeDec;
                                // The IV color follows the sign of the parsed change: "-0.35"
                                // gives 2, "0.10" gives 1, and zero or unparsable text gives 0.
                                if (decimal.TryParse(targetOD.IVChange, out ivChangeDec))
                                {
                                    if (ivChangeDec > 0m)
                                        targetOD.ColorIV = 1;
                                    else if (ivChangeDec < 0m)
                                        targetOD.ColorIV = 2;
                                    else
                                        targetOD.ColorIV = 0;
                                }
                                else
                                {
                                    targetOD.ColorIV = 0;
                                }

                                decimal IV = greeks.Volatility;
                                decimal jsonIV = greeks.ImpVol;
                                decimal jsonPreIV = greeks.PreImpVol;
                                string IVString = greeks.VolatilityString;
                                string jsonIVString = greeks.ImpVolString;

                                string jsonPreIVString = greeks.PreImpVolString;

                                // Previous-day implied volatility is passed as the raw number, not
                                // as text.
                                targetOD.PreIVLong = greeks.PreImpVol;

                                //IV for target
                                string new_target_iv_String = greeks.VolatilityString;
                                // Uses its own map of previous values, so the target view's IV
                                // marker is independent of the title's.
                                string old_target_iv_String = "";
                                view.parent.dict_symbol_target_ivString.TryGetValue(greeks.Symbol, out old_target_iv_String);
                                int colorTargetIVChange = 0;
                                string targetIVChange = "";
                                TCoreAPI.Util.GetPriceChangeStringAndColor(old_target_iv_String, new_target_iv_String, ref targetIVChange, ref colorTargetIVChange);
                                // The indexer requires an expiry entry for the hot month;
                                // otherwise the exception ends this update and is logged.
                                parent.targetQuoteView.dict_expiryData[m].IV = new_target_iv_String;
                                if (colorTargetIVChange >= 0)
                                {
                                    parent.targetQuoteView.viewModel.IVChangeString = targetIVChange;
                                    parent.targetQuoteView.viewModel.ColorIVChangeString = colorTargetIVChange;
                                }
                                view.parent.dict_symbol_target_ivString[greeks.Symbol] = greeks.VolatilityString;
                            }

                            //----process IV surface.
                            if (parent.targetQuoteView.dict_expiryData.ContainsKey(m))
                            {
                                //IV
                                string iv_new = greeks.VolatilityString;
                                // IV surface marking keeps yet another map of previous values,
                                // dict_symbol_VolatilityString.
                                string iv_old = "";
                                view.parent.dict_symbol_VolatilityString.TryGetValue(greeks.Symbol, out iv_old);
                                int iv_colorChange = 0;
                                string iv_change = "";
                                TCoreAPI.Util.GetPriceChangeStringAndColor(iv_old, iv_new, ref iv_change, ref iv_colorChange);
                                parent.targetQuoteView.dict_expiryData[m].IV = iv_new;
                                if (iv_colorChange >= 0)
                                {
                                    parent.targetQuoteView.dict_expiryData[m].IVChangeString = iv_change;
                                    parent.targetQuoteView.dict_expiryData[m].ColorIVChangeString = iv_colorChange;
                                }
                                view.parent.dict_symbol_VolatilityString[greeks.Symbol] = greeks.VolatilityString;

                                //IVChange
                                parent.targetQuoteView.dict_expiryData[m].IVChange = greeks.VolatilityChangeString;
                                // Skews and the IV change are copied without any change marking.
                                parent.targetQuoteView.dict_expiryData[m].CSkw = greeks.CSkewString;
                                parent.targetQuoteView.dict_expiryData[m].PSkw = greeks.PSkewString;
                            }
                            //----end IV surface.
                            break;
                        }
                    }
                    // Volatility greeks never reach the per-option code even when no month
                    // matched.
                    return;
                }

                // Per-option greeks; symbols without a row are ignored.
                OptionData greeksData = null;
                dict_symbol.TryGetValue(greeks.Symbol, out greeksData);

                if (greeksData != null)
                {
                    // Each greek is colored 0 when it is zero or long.MinValue, 1 when positive
                    // and 2 when negative; a Theta of -1234, for example, gives 2.
                    int colorDelta = (greeks.Delta == 0 || greeks.Delta == long.MinValue) ? 0 : (greeks.Delta > 0 ? 1 : 2);
                    int colorGamma = (greeks.Gamma == 0 || greeks.Gamma == long.MinValue) ? 0 : (greeks.Gamma > 0 ? 1 : 2);
                    int colorTheta = (greeks.Theta == 0 || greeks.Theta == long.MinValue) ? 0 : (greeks.Theta > 0 ? 1 : 2);
                    int colorVega = (greeks.Vega == 0 || greeks.Vega == long.MinValue) ? 0 : (greeks.Vega > 0 ? 1 : 2);
                    int colorRho = (greeks.Rho == 0 || greeks.Rho == long.MinValue) ? 0 : (greeks.Rho > 0 ? 1 : 2);

                    decimal IV = greeks.Volatility;
                    decimal jsonIv = greeks.ImpVol;
                    decimal jsonPreIV = greeks.PreImpVol;
                    string IVString = greeks.VolatilityString;
                    string jsonIVString = greeks.ImpVolString;
                    string jsonPreIVString = greeks.PreImpVolString;
                    greeksData.TDTime = greeks.TDTimeString;
                    greeksData.Delta = greeks.DeltaString;
                    greeksData.Gamma = greeks.GammaString;
                    greeksData.Theta = greeks.ThetaString;
                    greeksData.Vega = greeks.VegaString;
                    greeksData.Rho = greeks.RhoString;
                    greeksData.IV = greeks.ImpVolString;
                    greeksData.PreIV = greeks.PreImpVolString;
                    // The call/put IV value lands in CIV for symbols containing ".c." and in PIV
                    // for ".p.", compared case-insensitively.
                    if(symbol.ToLower().Contains(".c."))
                    {
                        greeksData.CIV = greeks.CPIVString;
                    }
                    else if(symbol.ToLower().Contains(".p."))
                    {
                        greeksData.PIV = greeks.CPIVString;
                    }
                    
                    greeksData.MIV = greeks.MIVString;
                    greeksData.TimeValue = greeks.ExtValString;
                    greeksData.TV = greeks.TVString;
                    greeksData.ATV = greeks.ATVString;
                    greeksData.InnerValue = greeks.IntValString;
                    greeksData.HV20 = greeks.HV_W4String;
                    greeksData.Theory = greeks.TheoryString;
                    greeksData.BIV = greeks.BIVString;
                    greeksData.SIV = greeks.SIVString;
                    greeksData.Margin = greeks.MarginString;
                    greeksData.IVChange = greeks.ImpVolChangeString;
                    greeksData.IVChangePercent = greeks.ImpVolChangePercentString;
                    greeksData.Leverage = greeks.LRString;
                    greeksData.RealLeverage = greeks.RealLRString;
                    greeksData.PremiumRate = greeks.OPRString;
                    greeksData.SellNakedRate = greeks.ROIString;
                    greeksData.BreakEvenRate = greeks.BERString;
                    greeksData.ColorDelta = colorDelta;
                    greeksData.ColorGamma = colorGamma;
                    greeksData.ColorTheta = colorTheta;
                    greeksData.ColorVega = colorVega;
                    greeksData.ColorRho = colorRho;

                    greeksData.Charm = greeks.CharmString;
                    greeksData.Vanna = greeks.VannaString;
                    greeksData.Vomma = greeks.VommaString;
                    greeksData.Speed = greeks.SpeedString;
                    greeksData.Zomma = greeks.ZommaString;

                    // The change marker compares implied volatility with the value stored for this
                    // option symbol.
                    string iv_new = greeks.ImpVolString;
                    string iv_old = "";
                    view.parent.dict_symbol_ivString.TryGetValue(greeks.Symbol, out iv_old);
                    int iv_colorChange = 0;
                    string iv_change = "";
                    TCoreAPI.Util.GetPriceChangeStringAndColor(iv_old, iv_new, ref iv_change, ref iv_colorChange);
                    greeksData.IV = iv_new;
                    if (iv_colorChange >= 0)
                    {
                        greeksData.IVStringChange = iv_change;
                        greeksData.ColorIVStringChange = iv_colorChange;
                    }
                    view.parent.dict_symbol_ivString[greeks.Symbol] = greeks.ImpVolString;

                    // Counts calls by a case-sensitive ".C." in the symbol, whereas the quote
                    // counter uses the quote's CallPut field; the threshold is the same half of
                    // the subscription count.
                    if (first_time_greeks_coming)
                    {
                        if (greeks.Symbol.Contains(".C."))
                        {
                            greeks_count += 1;
                        }
                    }
                    if (first_time_greeks_coming && greeks_count >= list_sub_symbols.Count / 2)
                    {
                        first_time_greeks_coming = false;
                        view.SetScrollBarVisibility();
                    }
                }
                
            }
            catch (Exception err)
            {
                commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// list_s and list_month are parallel: entry i is the raw option string for month i. All
        /// work runs on a new thread, so this returns before any row exists, and each month's
        /// underlying, expiry and defaults are set up before it is built.
        /// </summary>
        public void SetUnderlying(List<string> list_s, List<string> list_month)
        {
            try
            {
                new Thread(() =>
                {
                    // Starts a fresh symbol list for the months about to be built.
                    list_all_symbol.Clear();
                    for (int idx = 0; idx < list_s.Count; idx++)
                    {
                        string s = list_s[idx];
                        string m = list_month[idx];

                        commonLogs.Debug(this, "SetUnderlying s=" + s + " month=" + m);

                        // Stored first because SetOptionData and ReSetPriceList read the raw
                        // string from this map.
                        dict_m_s[m] = s;

                        string[] ss = dict_m_s[m].Split('|');
                        // Defaults are only added, never overwritten, so a month seen before keeps
                        // its earlier days-left and end date.
                        if (!dict_leftDay.ContainsKey(m))
                        {
                            dict_leftDay[m] = -1;
                        }
                        if (!dict_endDate.ContainsKey(m))
                        {
                            dict_endDate[m] = "";
                        }
                        // Uses the first entry whose expiry is today or later: its day count and
                        // date become the month's values.
                        for (int i = 0; i < ss.Length; i++)
                        {
                            // The expiry text needs at least 8 characters. Characters 2 to 7 are
                            // taken in pairs, so ABCDEFGH becomes CD/EF/GH, and "20" is put back
                            // in front before parsing.
                            string s0 = TCoreAPI.Util.GetExpirationDate(ss[i].Split(',')[0]);
                            if (s0.Length >= 8)
                            {
                                s0 = s0.Substring(2, 2) + "/" + s0.Substring(4, 2) + "/" + s0.Substring(6, 2);
                            }
                            else
                            {
                                continue;
                            }

                            DateTime now;
                            DateTime dt2;
                            int leftDay;
                            // Local time shifted by Common.diff_servertime seconds, then cut to
                            // midnight by formatting and parsing the date, so whole days are
                            // counted: 0 on the expiry day and negative once it has passed.
                            now = System.DateTime.Now;
                            now = now.AddSeconds(Common.diff_servertime);
                            now = Convert.ToDateTime(now.ToString("yyyy/MM/dd"));
                            dt2 = Convert.ToDateTime("20" + s0);
                            leftDay = dt2.Subtract(now).Days;
                            if (leftDay >= 0)
                            {
                                dict_leftDay[m] = leftDay;
                                dict_endDate[m] = s0;
                                break;
                            }
                        }
                        // These per-month defaults must exist before SetOptionData and SetATM
                        // index them.
                        if (!dict_Underlying.ContainsKey(m))
                        {
                            dict_Underlying[m] = "";
                        }
                        if (!dict_atm_type.ContainsKey(m))
                        {
                            dict_atm_type[m] = -1;
                        }
                        if (!dict_target_price.ContainsKey(m))
                        {
                            dict_target_price[m] = 0m;
                        }
                        if (!dict_target_tick_underlying.ContainsKey(m))
                        {
                            dict_target_tick_underlying[m] = "";
                        }
                        if (!dict_showPriceList.ContainsKey(m))
                        {
                            dict_showPriceList[m] = new List<decimal>();
                        }

                        try
                        {
                            for (int i = 0; i < ss.Length; i++)
                            {
                                string symbol = ss[i].Split(',')[0];
                                // Months whose underlying was found on an earlier call are not
                                // rebuilt here; the first entry that yields an underlying builds
                                // the month and ends the scan.
                                if (dict_Underlying[m] == "")
                                {
                                    string Symbol = "";
                                    string TradeSymbol = "";
                                    Common.GetUnderlying(symbol, ref Symbol, ref TradeSymbol);
                                    if (!string.IsNullOrEmpty(Symbol))
                                    {
                                        dict_Underlying[m] = Symbol;
                                        // The secondary underlying is derived from the same option
                                        // symbol that produced the underlying.
                                        string dictSub_symbol = TCoreAPI.Util.GetUnderlying_F(symbol);
                                        dict_Sub_Underlying[m] = dictSub_symbol;
                                        bool isLast = false;
                                        // Compares by value with the last month in the list, so
                                        // only the final month's build runs the resubscribe and
                                        // query steps in SetOptionData.
                                        if (list_month.Last() == m)
                                        {
                                            isLast = true;
                                        }
                                        SetOptionData(m, isLast, 0);

                                        // The exchange flag is overwritten by each month built, so
                                        // the last one built decides it.
                                        if (symbol.Contains(".SSE.") || symbol.Contains(".SZSE."))
                                        {
                                            view.parent.IsSSE = true;
                                        }
                                        else
                                        {
                                            view.parent.IsSSE = false;
                                        }
                                        view.parent.ChangeTitleString();
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
                        }
                    }
                }).Start();
            }
            catch (Exception err)
            {
                commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        public void SubUnderlying(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                if (!list_sub_underlyings.Contains(symbol))
                {
                    list_sub_underlyings.Add(symbol);
                    OptionChainsModule.QuoteService.SubSymbol(symbol);
                }
            }
        }

        public void UnSubUnderlying(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                if (list_sub_underlyings.Contains(symbol))
                {
                    list_sub_underlyings.Remove(symbol);
                    OptionChainsModule.QuoteService.UnSubSymbol(symbol);
                }
            }
        }

        public void SubUnderlying2(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                if (!list_sub_underlyings2.Contains(symbol))
                {
                    list_sub_underlyings2.Add(symbol);
                    OptionChainsModule.QuoteService.SubSymbol(symbol);
                    OptionChainsModule.QuoteService.SubGreeks(symbol, GREEKS_TYPE_VOLATILITY);
                }
            }
        }

        public void UnSubUnderlying2(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                if (list_sub_underlyings2.Contains(symbol))
                {
                    list_sub_underlyings2.Remove(symbol);
                    OptionChainsModule.QuoteService.UnSubSymbol(symbol);
                    OptionChainsModule.QuoteService.UnSubGreeks(symbol, GREEKS_TYPE_VOLATILITY);
                }
            }
        }

        /// <summary>
        /// Builds or updates the rows of one month. AddType 0 is the first build (title rows,
        /// initial window, subscriptions when isLast), 1 shows the month's window below its title,
        /// and -1 removes its strike rows. Strike data are parsed in two passes, the ATM is chosen,
        /// the collections change on the view's Dispatcher, and expiry data fill any missing
        /// days-left.
        /// </summary>
        public void SetOptionData(string month, bool isLast, int AddType)
        {
            commonLogs.Debug(this, "SetOptionData month=" + month);
            string s = dict_m_s[month];
            string[] ss = s.Split('|');

            // The underlying's tick size is fetched once per month and reused by later calls.
            if (string.IsNullOrEmpty(dict_target_tick_underlying[month]))
            {
                TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(dict_Underlying[month]);
                dict_target_tick_underlying[month] = info.TickSize;
                commonLogs.Debug(this, "SetOptionData underlying=" + dict_Underlying[month] + " ticksize=" + info.TickSize);
            }
            // Decimal count of the tick size: "0.05" gives 2 and "1" gives 0; a leading dot such
            // as ".5" also gives 0, since IndexOf must be above 0.
            digit_len = 0;
            string targetUnderlieTick = dict_target_tick_underlying[month];
            if (targetUnderlieTick.IndexOf('.') > 0)
            {
                targetUnderlieTick = targetUnderlieTick.Substring(targetUnderlieTick.IndexOf('.') + 1);
                digit_len = targetUnderlieTick.Length;
            }
            // Copied because digit_len may be set to -1 in the row loop, while the strike shifting
            // still needs the real decimal count.
            int tick_digit_len = digit_len;

            decimal divid_point_value = 0m;
            decimal other_point_value = 0m;
            var ss_symbol = new List<string>();
            // First pass: collects symbols, SetPRIADJ values and point values. A bad entry is
            // logged and skipped without stopping the others.
            for (int i = 0; i < ss.Length; i++)
            {
                if (ss[i] == "")
                {
                    continue;
                }

                try
                {
                    // Each entry yields its symbol and its put form; for an entry without ".C."
                    // both strings are the same.
                    string symbol = ss[i].Split(',')[0];
                    ss_symbol.Add(symbol);
                    ss_symbol.Add(symbol.Replace(".C.", ".P."));

                    list_all_symbol.Add(symbol);
                    list_all_symbol.Add(symbol.Replace(".C.", ".P."));

                    // The SetPRIADJ text is stored per symbol, because the second pass and
                    // ReSetPriceList read it from the map.
                    string setPRIADJ = TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ;
                    dict_symbol_setPRIADJ[symbol] = setPRIADJ;
                    if (setPRIADJ != "")
                    {
                        if (!list_SetPRIADJ.Contains(setPRIADJ))
                        {
                            list_SetPRIADJ.Add(setPRIADJ);
                        }
                        // Only the first non-zero point value of each kind is kept:
                        // divid_point_value from adjusted symbols, other_point_value from regular
                        // ones.
                        if (divid_point_value == 0m)
                        {
                            decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(symbol).PointValue, out divid_point_value);
                        }
                    }
                    else//預設取沒有setPRIAdj的點數
                    {
                        if (other_point_value == 0m)
                        {
                            decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(symbol).PointValue, out other_point_value);
                        }
                    }

                }
                catch (Exception err)
                {
                    commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
                }
            }

            // The visibility is computed before marshaling, so the parent's Dispatcher only
            // applies a fixed value.
            if (parent != null)
            {
                Visibility showSetPriADJVisibility = (list_SetPRIADJ.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
                parent.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    parent.checkBox_showSetPriADJ.Visibility = showSetPriADJVisibility;
                }));
            }

            // The month's strike list is emptied and refilled in place below.
            if (!dict_list_price.ContainsKey(month))
            {
                dict_list_price[month] = new List<decimal>();
            }
            dict_list_price[month].Clear();
            // Second pass: works out each strike, shifts strikes of adjusted contracts that share
            // a strike with a neighbour, fills the strike map and creates missing rows.
            for (int i = 0; i < ss.Length; i++)
            {
                try
                {
                    if (ss[i] != "")
                    {
                        string symbol = ss[i].Split(',')[0];
                        string[] dateArr = symbol.Split('.');
                        decimal dec = decimal.Parse(dateArr[dateArr.Length - 1]);
                        //==是合約調整
                        if (dateArr.Length > 7)
                        {
                            // Same strike parsing as ReSetPriceList: last part, or parts 6 and 7
                            // joined when there are more than 7 parts.
                            dec = decimal.Parse(dateArr[6] + "." + dateArr[7]);
                        }

                        string setPRIADJ = dict_symbol_setPRIADJ[symbol];

                        //--20210720 add for TW 0.5 option.
                        bool changeTarget = false;
                        // An adjusted entry whose next entry has the same strike gets a shifted
                        // strike; otherwise the previous entry is checked the same way. Neighbours
                        // are compared only by strike, and only the entry with a non-empty
                        // SetPRIADJ is shifted.
                        if (i < ss.Length - 1)
                        {
                            string nextSymbol = ss[i + 1].Split(',')[0];
                            string[] dateArrNext = nextSymbol.Split('.');
                            decimal decNext = decimal.Parse(dateArrNext[dateArrNext.Length - 1]);
                            //==是合約調整
                            if (dateArrNext.Length > 7)
                            {
                                decNext = decimal.Parse(dateArrNext[6] + "." + dateArrNext[7]);
                            }

                            if (dec == decNext && setPRIADJ != "") //order change to find setPRIADJ .order change to find setPRIADJ
                            {
                                changeTarget = true;
                            }
                            else
                            {
                                changeTarget = false;
                            }
                        }

                        // Entry 0 can only match its next entry, the last entry only its previous
                        // one.
                        if (i > 0 && !changeTarget)//currend is not 0.5
                        {
                            string prewSymbol = ss[i - 1].Split(',')[0];
                            string[] dateArrPrew = prewSymbol.Split('.');
                            decimal decPrew = decimal.Parse(dateArrPrew[dateArrPrew.Length - 1]);
                            //==是合約調整
                            if (dateArrPrew.Length > 7)
                            {
                                decPrew = decimal.Parse(dateArrPrew[6] + "." + dateArrPrew[7]);
                            }

                            if (dec == decPrew && setPRIADJ != "")//order change to find setPRIADJ
                            {
                                changeTarget = true;
                            }
                            else
                            {
                                changeTarget = false;
                            }
                        }
                        //--end 20210720 add for TW 0.5 option.

                        if (changeTarget) // 0.5 is before 1
                        {
                            // The shifted strike gives the adjusted contract its own key next to
                            // the regular one.
                            decimal tempDec = dec;

                            //strike price change.
                            if (divid_point_value > 0 && other_point_value > 0)
                            {
                                // With both point values known the strike is rescaled, rounded to
                                // the tick's decimals and scaled back. For example, strike 100,
                                // other 50, divid 60 and 2 decimals give 100*50/60 = 83.333…,
                                // rounded 83.33, times 60/50 = 99.996, so the adjusted row sorts
                                // just below 100.
                                tempDec = Math.Round(dec * other_point_value / divid_point_value, tick_digit_len, MidpointRounding.AwayFromZero) * divid_point_value / other_point_value;
                            }
                            else
                            {
                                // Without both point values the strike is nudged up by a twentieth
                                // of the underlying's tick (tick 0.5 makes 100 into 100.025), or
                                // by 0.00005 when the tick text cannot be parsed.
                                string tick = TCoreAPI.Util.GetInstrumentInfo(dict_Underlying[month]).TickSize;
                                decimal target_tick;
                                if (decimal.TryParse(tick, out target_tick))
                                {
                                    tempDec += target_tick / 20m;
                                }
                                else
                                {
                                    tempDec += 0.00005m;
                                }
                            }

                            // The key uses the shifted strike, while the shown text keeps the
                            // original strike followed by the SetPRIADJ text.
                            strike_strikePrice_map[month + "," + tempDec] = dec + setPRIADJ;
                            dec = tempDec;
                        }
                        else if (setPRIADJ != "")
                        {
                            strike_strikePrice_map[month + "," + dec] = dec + setPRIADJ;
                        }
                        else
                        {
                            strike_strikePrice_map[month + "," + dec] = dec.ToString();
                        }

                        //----configure
                        if (view.parent.ShowSetPRIADJ == "1" || string.IsNullOrEmpty(setPRIADJ))
                        {
                            // Rows are built for every strike, but only strikes passing the
                            // ShowSetPRIADJ filter enter the list that windows and ATM search use.
                            dict_list_price[month].Add(dec);
                        }

                        // The -1 is not reset inside the loop, so after the first such symbol
                        // every later row of this call also gets -1.
                        if (!symbol.Contains("SSE") && !symbol.Contains("SZSE"))
                        {
                            digit_len = -1;
                        }

                        // Strike rows are replaced on every call, while call and put rows are
                        // created only when missing, so existing option rows keep their received
                        // data and dict_symbol keeps pointing at them.
                        PriceData data = new PriceData(dec, Common.fontsize, digit_len, this);
                        data.Month = month;
                        dict_priceData[month + "," + dec] = data;
                        if (!dict_optionDataC.ContainsKey(month + "," + dec))
                        {
                            // Row symbols are normalized to call and put forms whichever one the
                            // entry names.
                            string symbolC = symbol.Replace(".P.", ".C.");
                            OptionData optionDataC = new OptionData(symbolC, dec);
                            // Days-left is copied only once it is known; unknown stays at the
                            // row's default.
                            if (dict_leftDay.ContainsKey(month) && dict_leftDay[month] >= 0)
                            {
                                optionDataC.LeftDay = dict_leftDay[month];
                            }
                            optionDataC.Month = month;
                            dict_symbol[symbolC] = optionDataC;
                            dict_optionDataC[month + "," + dec] = optionDataC;
                        }
                        if (!dict_optionDataP.ContainsKey(month + "," + dec))
                        {
                            string symbolP = symbol.Replace(".C.", ".P.");
                            OptionData optionDataP = new OptionData(symbolP, dec);
                            if (dict_leftDay.ContainsKey(month) && dict_leftDay[month] >= 0)
                            {
                                optionDataP.LeftDay = dict_leftDay[month];
                            }
                            optionDataP.Month = month;
                            dict_symbol[symbolP] = optionDataP;
                            dict_optionDataP[month + "," + dec] = optionDataP;
                        }
                        //----end configure
                    }
                }
                catch (Exception err)
                {
                    commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
                }
            }
            // Sorted before SetATM, which walks neighbouring strikes in ascending order.
            dict_list_price[month].Sort();

            try
            {
                // The ATM has to be set before windowing, since the windows below are centred on
                // dict_atm_price.
                SetATM(month);

                foreach (string m in dict_atm_price.Keys)
                {
                    commonLogs.Debug(this, "month=" + m + " atm_price=" + dict_atm_price[m]);
                }

                #region 標題設定
                // Title rows are queued on the UI thread before any strike row of this call, and
                // queued items of equal priority run in order, so the title always precedes its
                // strikes.
                if (AddType == 0)
                {
                    view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        // Titles are created once per month; later calls find them and skip this.
                        if (!dict_priceData_title.ContainsKey(month))
                        {
                            PriceData data = new PriceData(0m, Common.fontsize, digit_len, this);
                            data.IsTitle = true;
                            data.Month = month;
                            priceDatas.Add(data);
                            dict_priceData_title[month] = data;
                            if (view.parent.ShowMonth.Contains(month))
                            {
                                data.VisibilityTitle = Visibility.Visible;
                            }
                            else
                            {
                                data.VisibilityTitle = Visibility.Collapsed;
                            }
                        }

                        if (!dict_optionDataC_title.ContainsKey(month))
                        {
                            OptionData data = new OptionData("", 0);
                            if (dict_leftDay.ContainsKey(month) && dict_leftDay[month] >= 0)
                            {
                                data.LeftDay = dict_leftDay[month];
                            }
                            data.IsTitle = true;
                            data.Month = month;
                            if (dict_leftDay.ContainsKey(month))
                            {
                                data.LeftDay = dict_leftDay[month];
                            }
                            // A month that is neither hot month gets no hot marker.
                            if (view.parent.month_hot == month)
                            {
                                data.VisibilityHOT = Visibility.Visible;
                            }
                            else if (view.parent.month_hot2 == month)
                            {
                                data.VisibilityHOT2 = Visibility.Visible;
                            }
                            optionDatasCall.Add(data);
                            dict_optionDataC_title[month] = data;
                            // Hot months start with their first path visible and the second
                            // collapsed, matching the expanded state set by ShowHideMonth.
                            if (view.parent.list_month_hot.Contains(month))
                            {
                                data.Visibility_path1 = Visibility.Visible;
                                data.Visibility_path2 = Visibility.Collapsed;
                            }
                            if (view.parent.ShowMonth.Contains(month))
                            {
                                data.VisibilityTitle = Visibility.Visible;
                            }
                            else
                            {
                                data.VisibilityTitle = Visibility.Collapsed;
                            }
                        }

                        if (!dict_optionDataP_title.ContainsKey(month))
                        {
                            OptionData data = new OptionData("", 0);
                            if (dict_leftDay.ContainsKey(month) && dict_leftDay[month] >= 0)
                            {
                                data.LeftDay = dict_leftDay[month];
                            }
                            data.IsTitle = true;
                            data.Month = month;

                            optionDatasPut.Add(data);
                            dict_optionDataP_title[month] = data;
                            if (view.parent.ShowMonth.Contains(month))
                            {
                                data.VisibilityTitle = Visibility.Visible;
                            }
                            else
                            {
                                data.VisibilityTitle = Visibility.Collapsed;
                            }
                        }
                    }));
                }
                #endregion
                // First build: only months that are in ShowMonth, are hot and have a non-zero ATM
                // get strike rows now; the others stay collapsed under their titles.
                if (AddType == 0)
                {
                    if (view.parent.ShowMonth.Contains(month) && view.parent.list_month_hot.Contains(month) && dict_atm_price.ContainsKey(month) && dict_atm_price[month] != 0)
                    {
                        if (!list_show_month.Contains(month))
                        {
                            list_show_month.Add(month);
                        }

                        // Window of m_show_strike_count strikes on each side of the ATM, plus one
                        // above when the ATM type is 1, clamped to the list. With 21 strikes, ATM
                        // at index 10 and a count of 5 this gives 5 to 15, or 5 to 16 for type 1;
                        // a count of 0 or less shows all strikes.
                        int atmIdx = dict_list_price[month].IndexOf(dict_atm_price[month]);
                        int startIdx = 0, endIdx = dict_list_price[month].Count - 1;
                        if (parent.m_show_strike_count > 0)
                        {
                            startIdx = atmIdx - parent.m_show_strike_count;
                            endIdx = atmIdx + parent.m_show_strike_count;
                            if (dict_atm_type[month] == 1)
                            {
                                endIdx += 1;
                            }
                        }
                        // An ATM missing from the list gives IndexOf -1, so the window starts at 0
                        // after clamping.
                        if (startIdx < 0)
                        {
                            startIdx = 0;
                        }
                        if (endIdx > dict_list_price[month].Count - 1)
                        {
                            endIdx = dict_list_price[month].Count - 1;
                        }
                        // Rows are appended, which keeps a month's block contiguous because months
                        // are built one after another and each call queues its title first.
                        for (int i = startIdx; i <= endIdx; i++)
                        {
                            decimal p = dict_list_price[month][i];
                            if (dict_priceData.ContainsKey(month + "," + p))
                            {
                                PriceData data = dict_priceData[month + "," + p];
                                view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                {
                                    priceDatas.Add(data);
                                }));
                                // Records which strikes are on screen for OnQuoteData's range
                                // test.
                                if (!dict_showPriceList[month].Contains(data.Price))
                                {
                                    dict_showPriceList[month].Add(data.Price);
                                }
                            }
                            OptionData dataC = null;
                            if (dict_optionDataC.TryGetValue(month + "," + p, out dataC))
                            {
                                if (!optionDatasCall.Contains(dataC))
                                {
                                    
                                    view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                    {
                                        optionDatasCall.Add(dataC);
                                    }));
                                    // Only records the symbols here; the actual subscriptions
                                    // happen at the end of the last month's first build.
                                    if (!list_sub_symbols.Contains(dataC.Symbol)) //==ignore sub when C has sub
                                    {
                                        string symbolP = dataC.Symbol.Replace(".C.", ".P.");
                                        if (!list_sub_symbols.Contains(symbolP))
                                        {
                                            list_sub_symbols.Add(symbolP);
                                        }
                                        string symbol = dataC.Symbol.Replace(".P.", ".C.");
                                        if (!list_sub_symbols.Contains(symbol))
                                        {
                                            list_sub_symbols.Add(symbol);
                                        }
                                    }
                                }
                            }
                            OptionData dataP = null;
                            if (dict_optionDataP.TryGetValue(month + "," + p, out dataP))
                            {
                                if (!optionDatasPut.Contains(dataP))
                                {
                                    view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                    {
                                        optionDatasPut.Add(dataP);
                                    }));
                                }
                            }
                        }
                    }
                }
                else if (AddType == 1)
                {
                    // Show: the window's rows are inserted right below the month's title and then
                    // subscribed.
                    if (!list_show_month.Contains(month))
                    {
                        list_show_month.Add(month);
                    }

                    List<string> list_sub = new List<string>();
                    // Without an ATM nothing is inserted, though the month is already marked as
                    // shown.
                    if (dict_atm_price.ContainsKey(month) && dict_atm_price[month] != 0)
                    {
                        int atmIdx = dict_list_price[month].IndexOf(dict_atm_price[month]);
                        int startIdx = 0, endIdx = dict_list_price[month].Count - 1, monthIdx = -1;
                        if (parent.m_show_strike_count > 0)
                        {
                            startIdx = atmIdx - parent.m_show_strike_count;
                            endIdx = atmIdx + parent.m_show_strike_count;
                            if (dict_atm_type[month] == 1)
                            {
                                endIdx += 1;
                            }
                        }
                        if (startIdx < 0)
                        {
                            startIdx = 0;
                        }
                        if (endIdx > dict_list_price[month].Count - 1)
                        {
                            endIdx = dict_list_price[month].Count - 1;
                        }

                        monthIdx = -1;

                        // Read from this thread; the inserts use this index later on the UI
                        // thread.
                        monthIdx = priceDatas.IndexOf(dict_priceData_title[month]);

                        view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            // Strike index i goes to monthIdx + (i - startIdx) + 1, e.g. with the
                            // title at 30 and startIdx 5, strike 5 goes to 31 and strike 6 to 32,
                            // so the window fills in ascending order.
                            for (int i = startIdx; i <= endIdx; i++)
                            {
                                decimal p = dict_list_price[month][i];

                                //先插入此價格所有的OptionData
                                if (dict_priceData.ContainsKey(month + "," + p))
                                {
                                    // All three collections receive the row at the same index to
                                    // keep them aligned.
                                    PriceData data = dict_priceData[month + "," + p];

                                    //insertIndex=monthIdx+(i-startIdx)+1
                                    priceDatas.Insert(monthIdx + (i - startIdx) + 1, data);

                                    if (!dict_showPriceList[month].Contains(data.Price))
                                    {
                                        dict_showPriceList[month].Add(data.Price);
                                    }
                                }

                                OptionData dataC = null;
                                if (dict_optionDataC.TryGetValue(month + "," + p, out dataC))
                                {
                                    if (!optionDatasCall.Contains(dataC))
                                    {
                                        //insertIndex=monthIdx+(i-startIdx)+1
                                        optionDatasCall.Insert(monthIdx + (i - startIdx) + 1, dataC);

                                        // Symbols gathered here are subscribed only after the rows
                                        // are on screen.
                                        if (!list_sub.Contains(dataC.Symbol)) //==ignore sub when C has sub
                                        {
                                            string symbolP = dataC.Symbol.Replace(".C.", ".P.");
                                            if (!list_sub.Contains(symbolP))
                                            {
                                                list_sub.Add(symbolP);
                                            }
                                            string symbol = dataC.Symbol.Replace(".P.", ".C.");
                                            if (!list_sub.Contains(symbol))
                                            {
                                                list_sub.Add(symbol);
                                            }
                                        }
                                    }
                                }
                                OptionData dataP = null;
                                if (dict_optionDataP.TryGetValue(month + "," + p, out dataP))
                                {
                                    if (!optionDatasPut.Contains(dataP))
                                    {
                                        //insertIndex=monthIdx+(i-startIdx)+1
                                        optionDatasPut.Insert(monthIdx + (i - startIdx) + 1, dataP);
                                    }
                                }
                            }

                            // Subscribing and querying run off the UI thread. Each symbol is
                            // subscribed again even when it is already listed, then positions and
                            // working orders are queried for the set.
                            new Thread(() =>
                            {
                                HashSet<string> query = new HashSet<string>();
                                foreach (string symbol in list_sub)
                                {
                                    if (!list_sub_symbols.Contains(symbol))
                                    {
                                        list_sub_symbols.Add(symbol);
                                    }
                                    OptionChainsModule.QuoteService.SubSymbol(symbol);
                                    OptionChainsModule.QuoteService.SubGreeks(symbol, "");
                                    query.Add(symbol);
                                }

                                QueryPosition(query);
                                QueryWorkingOrderQty();
                            }).Start();
                        }));
                    }
                }
                else if (AddType == -1)
                {
                    //if no show
                    if (list_show_month.Contains(month))
                    {
                        // Hide: the month leaves the shown list at once, while its rows are
                        // removed later on the UI thread.
                        list_show_month.Remove(month);
                    }

                    view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        // Snapshots with ToList allow removing from the collections while
                        // iterating. Titles stay, so the month can be shown again.
                        List<string> list_unsub = new List<string>();
                        foreach (PriceData p in priceDatas.ToList().Cast<PriceData>())
                        {
                            if (p.IsTitle == false)
                            {
                                if (p.Month == month)
                                {
                                    priceDatas.Remove(p);

                                    if (dict_showPriceList[month].Contains(p.Price))
                                    {
                                        dict_showPriceList[month].Remove(p.Price);
                                    }
                                }
                            }
                        }
                        foreach (OptionData od in optionDatasCall.ToList().Cast<OptionData>())
                        {
                            if (od.IsTitle == false)
                            {
                                if (od.Month == month)
                                {
                                    list_unsub.Add(od.Symbol);
                                    optionDatasCall.Remove(od);
                                }
                            }
                        }
                        foreach (OptionData od in optionDatasPut.ToList().Cast<OptionData>())
                        {
                            if (od.IsTitle == false)
                            {
                                if (od.Month == month)
                                {
                                    list_unsub.Add(od.Symbol);
                                    optionDatasPut.Remove(od);
                                }
                            }
                        }
                        // Unsubscribing runs on its own thread and removes the symbols from
                        // list_sub_symbols.
                        new Thread(() =>
                        {
                            foreach (string symbol in list_unsub)
                            {
                                OptionChainsModule.QuoteService.UnSubSymbol(symbol);
                                OptionChainsModule.QuoteService.UnSubGreeks(symbol, "");
                                if (list_sub_symbols.Contains(symbol))
                                {
                                    list_sub_symbols.Remove(symbol);
                                }
                            }
                        }).Start();
                    }));
                }

                //set expiryDate
                if (ss_symbol.Count > 0)
                {
                    // Every symbol of the month gets its end date; days-left is filled only while
                    // the month's value is still negative.
                    try
                    {
                        string endDate = "";
                        foreach (string symbol in ss_symbol)
                        {
                            try
                            {
                                string expirationDate = TCoreAPI.Util.GetExpirationDate(symbol);
                                try
                                {
                                    if (expirationDate.Length >= 8)
                                    {
                                        // Same yy/MM/dd conversion and server-adjusted midnight as
                                        // in SetUnderlying.
                                        endDate = expirationDate.Substring(2, 2) + "/" + expirationDate.Substring(4, 2) + "/" + expirationDate.Substring(6, 2);

                                        DateTime now = System.DateTime.Now;
                                        now = now.AddSeconds(Common.diff_servertime);
                                        DateTime dtNow = Convert.ToDateTime(now.ToString("yyyy/MM/dd"));
                                        DateTime dtEnd = Convert.ToDateTime("20" + endDate);
                                        OptionData od = null;
                                        if (dict_symbol.TryGetValue(symbol, out od) && od != null)
                                        {
                                            od.EndDate = endDate;
                                            // The first symbol giving a non-negative count sets
                                            // the month's days-left, its call title and every call
                                            // and put row whose key starts with the month text.
                                            if (dict_leftDay.ContainsKey(month) && dict_leftDay[month] < 0)
                                            {
                                                int leftDay = dtEnd.Subtract(dtNow).Days;
                                                if (leftDay >= 0)
                                                {
                                                    dict_leftDay[month] = leftDay;
                                                    dict_endDate[month] = endDate;

                                                    if (dict_optionDataC_title.ContainsKey(month))
                                                    {
                                                        dict_optionDataC_title[month].LeftDay = leftDay;
                                                        dict_optionDataC_title[month].EndDate = endDate;
                                                    }

                                                    foreach (var tt in dict_optionDataC.Keys)
                                                    {
                                                        if (tt.StartsWith(month))
                                                        {
                                                            dict_optionDataC[tt].LeftDay = leftDay;
                                                        }
                                                    }
                                                    foreach (var tt in dict_optionDataP.Keys)
                                                    {
                                                        if (tt.StartsWith(month))
                                                        {
                                                            dict_optionDataP[tt].LeftDay = leftDay;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception err)
                                {
                                    // A date that fails to parse sets the month's days-left to 0
                                    // and logs the symbol and its raw date.
                                    dict_leftDay[month] = 0;
                                    commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
                                    commonLogs.Error("Symbol=" + symbol + " EndDate=" + expirationDate);
                                }
                            }
                            catch (Exception err)
                            {
                                commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
                    }
                }

                // Queued after the row changes, so the loading overlay is hidden once they have
                // been applied.
                view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    try
                    {
                        if (view != null)
                        {
                            view.border_loading.Visibility = Visibility.Collapsed;
                        }

                        // Only at the end of the last month's first build are all underlyings and
                        // secondary underlyings unsubscribed and subscribed again, which also
                        // re-adds them to their lists.
                        if (isLast)
                        {
                            if (AddType == 0)
                            {
                                foreach (string m2 in dict_Underlying.Keys.ToList())
                                {
                                    UnSubUnderlying(dict_Underlying[m2]);
                                    SubUnderlying(dict_Underlying[m2]);
                                }

                                foreach (string m2 in dict_Sub_Underlying.Keys.ToList())
                                {
                                    UnSubUnderlying2(dict_Sub_Underlying[m2]);
                                    SubUnderlying2(dict_Sub_Underlying[m2]);
                                }

                                if (parent.targetQuoteView != null)
                                {
                                    // For stock and TC.F.TWF. underlyings the target quote view
                                    // subscribes the underlying itself; other futures use the HOT
                                    // symbol from OnQuoteData.
                                    if (dict_Underlying[month].StartsWith("TC.S.") || dict_Underlying[month].StartsWith("TC.F.TWF."))
                                    {
                                        parent.targetQuoteView.SubSymbol(dict_Underlying[month]);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        I4Framework.Func.SystemLogger(default(I4Framework.Define.LogStatus), this, string.Format("{0}{1}{2}", err.Message, Environment.NewLine, err.StackTrace));
                    }
                }));

                // After the last month's first build, every recorded option is subscribed for
                // quotes and greeks, and positions are queried for the options plus one underlying
                // symbol, along with working orders and simulated positions.
                if (isLast && AddType == 0)
                {
                    HashSet<string> allSymbol = new HashSet<string>();
                    //query position
                    foreach (string symbol in list_sub_symbols)
                    {
                        OptionChainsModule.QuoteService.SubSymbol(symbol);
                        OptionChainsModule.QuoteService.SubGreeks(symbol, "");

                        allSymbol.Add(symbol);
                        // The underlying added is the one of the month passed in, not of each
                        // option's own month; the set removes repeats.
                        if (dict_Underlying[month].StartsWith("TC.F.") && !dict_Underlying[month].StartsWith("TC.F.TWF."))
                        {
                            allSymbol.Add(parent.HOT);
                        }
                        else
                        {
                            allSymbol.Add(dict_Underlying[month]);
                        }
                    }

                    QueryPosition(allSymbol);
                    QueryWorkingOrderQty();
                    OptionChainsModule.OrderService.QuerySimPosition();
                }
            }
            catch (Exception err)
            {
                commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Reverse lookup in strike_strikePrice_map: returns the strike from the first key whose
        /// shown text equals p_string, or 0 when none matches or the strike part cannot be parsed.
        /// For example, key "M,17.5" with text "17.5" returns 17.5 for "17.5".
        /// </summary>
        private decimal GetStrikePrice(string p_string)
        {
            decimal strikePrice = new decimal(0);
            try
            {
                foreach (string monthStrikePrice in strike_strikePrice_map.Keys)
                {
                    if (strike_strikePrice_map[monthStrikePrice] == p_string)
                    {
                        // The key is split on commas and the part after the first comma is the
                        // strike.
                        string[] sArray2 = monthStrikePrice.Split(',');
                        string strikePriceString = sArray2[1];

                        decimal strikePriceDec = new decimal(0);
                        decimal.TryParse(strikePriceString, out strikePriceDec);
                        strikePrice = strikePriceDec;
                        break;
                    }
                }
            }
            catch(Exception err)
            {
                commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
            }
            return strikePrice;
        }

        private void DoSetOptionData(Object state)
        {
        }

        /// <summary>
        /// Places and paints the ATM strike of a month. With an ATM type already set and a real
        /// target price it only repaints around the stored ATM; with no target price it falls back
        /// to the middle strike; otherwise it searches the sorted strikes for the target price and
        /// stores the ATM and its type.
        /// </summary>
        public void SetATM(string month)
        {
            try
            {
                // Repaint only: dict_atm_price and dict_atm_type stay as they are.
                if (dict_atm_type[month] != -1 && dict_hasTargetPrice.ContainsKey(month) && dict_hasTargetPrice[month])
                {
                    decimal atm_price = 0m;
                    if (dict_atm_price.TryGetValue(month, out atm_price))
                    {
                        for (int i = 0; i < dict_list_price[month].Count; i++)
                        {
                            decimal p1 = 0;
                            decimal p2 = 0;
                            // The last strike is paired with itself, so it can only match exactly
                            // or fall through to the grey branch.
                            if (i < dict_list_price[month].Count - 1)
                            {
                                p1 = dict_list_price[month][i];
                                p2 = dict_list_price[month][i + 1];
                            }
                            else
                            {
                                p1 = dict_list_price[month][i];
                                p2 = dict_list_price[month][i];
                            }
                            // An exact match is painted dark orange; a pair bracketing the price
                            // gets the two ATM brushes and white text; any other strike gets light
                            // grey with black text.
                            if (p1 == dict_target_price[month])
                            {
                                dict_priceData[month + "," + p1].PriceBG = Brushes.DarkOrange;
                            }
                            else if (p1 < dict_target_price[month] && p2 > dict_target_price[month])
                            {
                                PriceData pricedata1 = dict_priceData[month + "," + p1];
                                PriceData pricedata2 = dict_priceData[month + "," + p2];
                                pricedata1.PriceBG = OptionChainsView.brush1;
                                pricedata2.PriceBG = OptionChainsView.brush2;
                                pricedata1.PriceFG = Brushes.White;
                                pricedata2.PriceFG = Brushes.White;
                                // Skips the upper strike of the pair so its ATM brush is not
                                // overwritten with grey.
                                i += 1;
                            }
                            else if (dict_priceData.ContainsKey(month + "," + p1))
                            {
                                PriceData pricedata1 = dict_priceData[month + "," + p1];
                                pricedata1.PriceBG = Brushes.LightGray;
                                pricedata1.PriceFG = Brushes.Black;
                            }
                        }
                    }
                }
                else
                {
                    // No underlying price yet: the middle strike becomes the ATM, e.g. index 5 of
                    // 10 strikes (integer division), with type 0 and no target price flag.
                    if (dict_target_price[month] <= 0)
                    {
                        dict_hasTargetPrice[month] = false;
                        if (dict_list_price[month].Count > 0)
                        {
                            dict_atm_price[month] = dict_list_price[month][dict_list_price[month].Count / 2];
                            commonLogs.Debug(this, "SetATM month" + month + " --> " + dict_atm_price[month]);

                            dict_priceData[month + "," + dict_atm_price[month]].PriceBG = Brushes.Orange;
                            dict_atm_type[month] = 0;

                            // Scrolls to the ATM only when this month is the first in ShowMonth;
                            // unlike the branches below, it ignores isScrollIntoView.
                            if(view.parent.ShowMonth.IndexOf(month) == 0)
                            {
                                view.GoATM(month, false);
                            }
                        }
                    }
                    else
                    {
                        if (dict_list_price.ContainsKey(month) && dict_list_price[month].Count > 0)
                        {
                            // A price below the lowest strike makes the lowest strike the ATM, and
                            // one above the highest makes the highest the ATM. Both return early,
                            // so other strikes keep their colors and the target price flag is
                            // unchanged.
                            if (dict_list_price[month].First() > dict_target_price[month])
                            {
                                dict_priceData[month + "," + dict_list_price[month].First()].PriceBG = Brushes.DarkOrange;
                                dict_atm_price[month] = dict_list_price[month].First();
                                commonLogs.Debug(this, "SetATM month" + month + " --> " + dict_atm_price[month]);
                                dict_atm_type[month] = 0;

                                // Only the first ATM placement for the first shown month scrolls
                                // the view; isScrollIntoView blocks later ones.
                                if (!isScrollIntoView && view.parent.ShowMonth.IndexOf(month) == 0)
                                {
                                    isScrollIntoView = true;
                                    view.GoATM(month, false);
                                }
                                return;
                            }
                            else if (dict_list_price[month].Last() < dict_target_price[month])
                            {
                                dict_priceData[month + "," + dict_list_price[month].Last()].PriceBG = Brushes.DarkOrange;
                                dict_atm_price[month] = dict_list_price[month].Last();
                                commonLogs.Debug(this, "SetATM month" + month + " --> " + dict_atm_price[month]);
                                dict_atm_type[month] = 0;

                                if (!isScrollIntoView && view.parent.ShowMonth.IndexOf(month) == 0)
                                {
                                    isScrollIntoView = true;
                                    view.GoATM(month, false);
                                }
                                return;
                            }
                        }

                        // From here the target price is inside the strike range and the search
                        // below places the ATM.
                        dict_hasTargetPrice[month] = true;
                        // For strikes 17900, 18000 and 18100 and a price of 18040, the pair
                        // 18000/18100 brackets it: the ATM becomes 18000 with type 1, 18000 and
                        // 18100 get the ATM brushes, and 17900 turns grey.
                        for (int i = 0; i < dict_list_price[month].Count; i++)
                        {
                            decimal p1 = 0;
                            decimal p2 = 0;
                            if (i < dict_list_price[month].Count - 1)
                            {
                                p1 = dict_list_price[month][i];
                                p2 = dict_list_price[month][i + 1];
                            }
                            else
                            {
                                p1 = dict_list_price[month][i];
                                p2 = dict_list_price[month][i];
                            }
                            // An exact match makes that strike the ATM with type 0, so the window
                            // is symmetric around it.
                            if (p1 == dict_target_price[month])
                            {
                                dict_priceData[month + "," + p1].PriceBG = Brushes.DarkOrange;
                                dict_atm_price[month] = p1;
                                commonLogs.Debug(this, "SetATM month" + month + " --> " + dict_atm_price[month]);
                                dict_atm_type[month] = 0;

                                if (!isScrollIntoView && view.parent.ShowMonth.IndexOf(month) == 0)
                                {
                                    isScrollIntoView = true;
                                    view.GoATM(month, false);
                                }

                            }
                            else if (p1 < dict_target_price[month] && p2 > dict_target_price[month])
                            {
                                PriceData pricedata1 = dict_priceData[month + "," + p1];
                                PriceData pricedata2 = dict_priceData[month + "," + p2];
                                pricedata1.PriceBG = OptionChainsView.brush1;
                                pricedata2.PriceBG = OptionChainsView.brush2;
                                pricedata1.PriceFG = Brushes.White;
                                pricedata2.PriceFG = Brushes.White;

                                // The lower strike of the pair is stored as the ATM, and type 1
                                // makes the windows include one more strike above it.
                                dict_atm_price[month] = p1;
                                commonLogs.Debug(this, "SetATM month" + month + " --> " + dict_atm_price[month]);
                                i += 1;
                                dict_atm_type[month] = 1;

                                if (!isScrollIntoView && view.parent.ShowMonth.IndexOf(month) == 0)
                                {
                                    isScrollIntoView = true;
                                    view.GoATM(month, false);
                                }
                            }
                            else if (dict_priceData.ContainsKey(month + "," + p1))
                            {
                                PriceData pricedata1 = dict_priceData[month + "," + p1];
                                pricedata1.PriceBG = Brushes.LightGray;
                                pricedata1.PriceFG = Brushes.Black;
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Re-windows shown months around their current ATM on a new thread: it works out the rows
        /// to keep, applies removals and sorted inserts on the UI thread, fills missing expiry
        /// data, then brings the subscriptions in line with the new windows. An empty _month
        /// processes every month; otherwise only that month.
        /// </summary>
        public void ChangeShowStrike(string _month = "")
        {
            new Thread(() =>
            {
                try
                {
                    List<string> list_symbol = new List<string>();
                    // Keys are copied because SetATM on other threads may add months to this map.
                    foreach (var month in dict_atm_price.Keys.ToList())
                    {
                        if (!string.IsNullOrEmpty(_month) && month != _month)
                        {
                            continue;
                        }
                        try
                        {
                            decimal atm_price = dict_atm_price[month];
                            // Months without an ATM are skipped entirely.
                            if (atm_price == 0)
                            {
                                continue;
                            }
                            // Same window rule as SetOptionData: m_show_strike_count on each side,
                            // one extra above for type 1, clamped to the list.
                            int atmIdx = dict_list_price[month].IndexOf(atm_price);
                            int startIdx = 0, endIdx = dict_list_price[month].Count - 1;
                            if (parent.m_show_strike_count > 0)
                            {
                                startIdx = atmIdx - parent.m_show_strike_count;
                                endIdx = atmIdx + parent.m_show_strike_count;
                                if (dict_atm_type[month] == 1)
                                {
                                    endIdx += 1;
                                }
                            }
                            if (startIdx < 0)
                            {
                                startIdx = 0;
                            }
                            if (endIdx > dict_list_price[month].Count - 1)
                            {
                                endIdx = dict_list_price[month].Count - 1;
                            }
                            // Months that are collapsed get no rows and add no symbols to the
                            // subscription set, so in the all-months case their subscriptions are
                            // dropped below.
                            if (!list_show_month.Contains(month))
                            {
                                continue;
                            }

                            // These three lists stay index-aligned, because SetOptionData creates
                            // a strike, call and put row for every strike.
                            List<PriceData> list_price_data = new List<PriceData>();
                            List<OptionData> list_option_data_c = new List<OptionData>();
                            List<OptionData> list_option_data_p = new List<OptionData>();
                            for (int i = startIdx; i <= endIdx; i++)
                            {
                                decimal p = dict_list_price[month][i];
                                //先插入此價格所有的OptionData
                                if (dict_priceData.ContainsKey(month + "," + p))
                                {
                                    PriceData data = dict_priceData[month + "," + p];
                                    list_price_data.Add(data);
                                }
                                if (dict_optionDataC.ContainsKey(month + "," + p))
                                {
                                    OptionData dataC = dict_optionDataC[month + "," + p];
                                    list_option_data_c.Add(dataC);
                                    if (!list_symbol.Contains(dataC.Symbol))
                                    {
                                        list_symbol.Add(dataC.Symbol);
                                    }
                                }
                                if (dict_optionDataP.ContainsKey(month + "," + p))
                                {
                                    OptionData dataP = dict_optionDataP[month + "," + p];
                                    list_option_data_p.Add(dataP);
                                    if (!list_symbol.Contains(dataP.Symbol))
                                    {
                                        list_symbol.Add(dataP.Symbol);
                                    }
                                }
                            }

                            // The UI work is queued and runs later, while the expiry code below
                            // goes on at once on this thread.
                            view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                try
                                {
                                    // Removes the month's non-title rows that fall outside the new
                                    // window; rows of other months are left alone.
                                    foreach (PriceData pp in priceDatas.ToList().Cast<PriceData>())
                                    {
                                        if (pp.IsTitle == false)
                                        {
                                            if (!list_price_data.Contains(pp))
                                            {
                                                if (pp.Month == month)
                                                {
                                                    priceDatas.Remove(pp);

                                                    if (dict_showPriceList[month].Contains(pp.Price))
                                                    {
                                                        dict_showPriceList[month].Remove(pp.Price);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    foreach (OptionData od in optionDatasCall.ToList().Cast<OptionData>())
                                    {
                                        if (od.IsTitle == false)
                                        {
                                            if (!list_option_data_c.Contains(od))
                                            {
                                                if (od.Month == month)
                                                {
                                                    optionDatasCall.Remove(od);
                                                }
                                            }
                                        }
                                    }
                                    foreach (OptionData od in optionDatasPut.ToList().Cast<OptionData>())
                                    {
                                        if (od.IsTitle == false)
                                        {
                                            if (!list_option_data_p.Contains(od))
                                            {
                                                if (od.Month == month)
                                                {
                                                    optionDatasPut.Remove(od);
                                                }
                                            }
                                        }
                                    }

                                    int month_idx = -1;

                                    // The title's position marks where the month's block starts
                                    // for the inserts.
                                    month_idx = priceDatas.IndexOf(dict_priceData_title[month]);

                                    for (int i2 = 0; i2 < list_price_data.Count; i2++)
                                    {
                                        PriceData p = list_price_data[i2];
                                        OptionData po = list_option_data_c[i2];
                                        OptionData pp = list_option_data_p[i2];

                                        // Only rows not yet shown are inserted; each is placed in
                                        // ascending strike order inside the month's block, at the
                                        // same index in all three collections.
                                        if (!priceDatas.Contains(p))
                                        {
                                            // With the title as the last item the block is empty
                                            // and at the end, so the row is simply appended.
                                            if (month_idx == priceDatas.Count - 1)
                                            {
                                                priceDatas.Add(p);
                                                optionDatasCall.Add(po);
                                                optionDatasPut.Add(pp);
                                                if (!dict_showPriceList[month].Contains(p.Price))
                                                {
                                                    dict_showPriceList[month].Add(p.Price);
                                                }
                                                continue;
                                            }
                                            // Walks the block after the title. With the title at
                                            // 10, rows 17900 at 11 and 18000 at 12, and another
                                            // month at 13: inserting 18100 lands at 13, inserting
                                            // 17800 at 11.
                                            for (int j = month_idx + 1; j < priceDatas.Count; j++)
                                            {
                                                // Inside the block the row goes before the first
                                                // higher strike, after the last row of the
                                                // collection, or before the next month's first row.
                                                if (priceDatas[j].Month == p.Month)
                                                {
                                                    if (priceDatas[j].Price > p.Price)
                                                    {
                                                        priceDatas.Insert(j, p);
                                                        optionDatasCall.Insert(j, po);
                                                        optionDatasPut.Insert(j, pp);
                                                        if (dict_showPriceList[month].Contains(p.Price))
                                                        {
                                                        }
                                                        else
                                                        {
                                                            dict_showPriceList[month].Add(p.Price);
                                                        }

                                                        break;
                                                    }
                                                    else if (j == priceDatas.Count - 1)
                                                    {
                                                        priceDatas.Insert(j + 1, p);
                                                        optionDatasCall.Insert(j + 1, po);
                                                        optionDatasPut.Insert(j + 1, pp);
                                                        if (dict_showPriceList[month].Contains(p.Price))
                                                        {
                                                        }
                                                        else
                                                        {
                                                            dict_showPriceList[month].Add(p.Price);
                                                        }
                                                        break;
                                                    }
                                                    else if (priceDatas[j + 1].Month != p.Month)
                                                    {
                                                        priceDatas.Insert(j + 1, p);
                                                        optionDatasCall.Insert(j + 1, po);
                                                        optionDatasPut.Insert(j + 1, pp);
                                                        if (dict_showPriceList[month].Contains(p.Price))
                                                        {

                                                        }
                                                        else
                                                        {
                                                            dict_showPriceList[month].Add(p.Price);
                                                        }
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        continue;
                                                    }
                                                }
                                                else
                                                {
                                                    // The item right after the title, or after the
                                                    // current row, belongs to another month, so the
                                                    // block ends here and the row is placed at j.
                                                    priceDatas.Insert(j, p);
                                                    optionDatasCall.Insert(j, po);
                                                    optionDatasPut.Insert(j, pp);
                                                    if (dict_showPriceList[month].Contains(p.Price))
                                                    {
                                                    }
                                                    else
                                                    {
                                                        dict_showPriceList[month].Add(p.Price);
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    if (view != null)
                                    {
                                        // The view resets its item sources after the changes and
                                        // the loading overlay is hidden.
                                        view.SetItemSource();
                                        view.border_loading.Visibility = Visibility.Collapsed;
                                    }
                                }
                                catch (Exception err)
                                {
                                    commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
                                }
                            }));
                            //set expiryDate
                            for (int i = 0; i < list_price_data.Count; i++)
                            {
                                // Fills end dates for window rows not yet in priceDatas, and the
                                // month's days-left while it is still negative, the same way as
                                // SetOptionData.
                                PriceData p = list_price_data[i];
                                OptionData po = list_option_data_c[i];
                                OptionData pp = list_option_data_p[i];

                                if (!priceDatas.Contains(p))
                                {
                                    // Skipped when the row already has an end date.
                                    if (string.IsNullOrEmpty(po.EndDateString))
                                    {
                                        string s0 = TCoreAPI.Util.GetExpirationDate(po.Symbol);
                                        if (s0.Length >= 8)
                                        {
                                            s0 = s0.Substring(2, 2) + "/" + s0.Substring(4, 2) + "/" + s0.Substring(6, 2);

                                            DateTime now;
                                            now = System.DateTime.Now;
                                            now = now.AddSeconds(Common.diff_servertime);
                                            var dtnow = Convert.ToDateTime(now.ToString("yyyy/MM/dd"));
                                            var dt2 = Convert.ToDateTime("20" + s0);
                                            po.EndDate = s0;
                                            if (dict_leftDay.ContainsKey(month) && dict_leftDay[month] < 0)
                                            {
                                                TimeSpan ts = dt2 - dtnow;
                                                int leftDay = ts.Days;
                                                if (leftDay >= 0)
                                                {
                                                    dict_leftDay[month] = leftDay;
                                                    dict_endDate[month] = s0;

                                                    if (dict_optionDataC_title.ContainsKey(month))
                                                    {
                                                        dict_optionDataC_title[month].LeftDay = leftDay;
                                                        dict_optionDataC_title[month].EndDate = s0;
                                                    }

                                                    foreach (var tt in dict_optionDataC.Keys)
                                                    {
                                                        if (tt.StartsWith(month))
                                                        {
                                                            dict_optionDataC[tt].LeftDay = leftDay;
                                                        }
                                                    }
                                                    foreach (var tt in dict_optionDataP.Keys)
                                                    {
                                                        if (tt.StartsWith(month))
                                                        {
                                                            dict_optionDataP[tt].LeftDay = leftDay;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Same conversion for the put row, which can set the month's
                                    // days-left when the call could not.
                                    if (string.IsNullOrEmpty(pp.EndDateString))
                                    {
                                        string s0 = TCoreAPI.Util.GetExpirationDate(pp.Symbol);
                                        if (s0.Length >= 8)
                                        {
                                            s0 = s0.Substring(2, 2) + "/" + s0.Substring(4, 2) + "/" + s0.Substring(6, 2);

                                            DateTime now;
                                            now = System.DateTime.Now;
                                            now = now.AddSeconds(Common.diff_servertime);
                                            DateTime dtnow = Convert.ToDateTime(now.ToString("yyyy/MM/dd"));
                                            DateTime dt2 = Convert.ToDateTime("20" + s0);
                                            pp.EndDate = s0;
                                            if (dict_leftDay.ContainsKey(month) && dict_leftDay[month] < 0)
                                            {
                                                TimeSpan ts = dt2 - dtnow;
                                                int leftDay = ts.Days;
                                                if (leftDay >= 0)
                                                {
                                                    dict_leftDay[month] = leftDay;
                                                    dict_endDate[month] = s0;

                                                    if (dict_optionDataC_title.ContainsKey(month))
                                                    {
                                                        dict_optionDataC_title[month].LeftDay = leftDay;
                                                        dict_optionDataC_title[month].EndDate = s0;
                                                    }

                                                    foreach (var tt in dict_optionDataC.Keys)
                                                    {
                                                        if (tt.StartsWith(month))
                                                        {
                                                            dict_optionDataC[tt].LeftDay = leftDay;
                                                        }
                                                    }
                                                    foreach (var tt in dict_optionDataP.Keys)
                                                    {
                                                        if (tt.StartsWith(month))
                                                        {
                                                            dict_optionDataP[tt].LeftDay = leftDay;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        catch (Exception err)
                        {
                            commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
                        }
                    }

                    // All months: new symbols are subscribed, positions and working orders are
                    // queried for the whole window set, and any subscribed option outside every
                    // window is unsubscribed.
                    if (string.IsNullOrEmpty(_month))
                    {
                        //quote subsciption
                        HashSet<string> query = new HashSet<string>();
                        // Symbols already subscribed are not subscribed again, but they are still
                        // part of the position query.
                        foreach (var symbol in list_symbol)
                        {
                            if (!list_sub_symbols.Contains(symbol))
                            {
                                list_sub_symbols.Add(symbol);
                                OptionChainsModule.QuoteService.SubSymbol(symbol);
                                OptionChainsModule.QuoteService.SubGreeks(symbol, "");
                            }

                            query.Add(symbol);
                        }

                        //query position
                        QueryPosition(query);
                        QueryWorkingOrderQty();

                        //unsub
                        foreach (var symbol in list_sub_symbols.ToList())
                        {
                            // Because list_symbol covers every shown month, options of collapsed
                            // months are unsubscribed here too.
                            if (!list_symbol.Contains(symbol))
                            {
                                list_sub_symbols.Remove(symbol);
                                OptionChainsModule.QuoteService.UnSubSymbol(symbol);
                                OptionChainsModule.QuoteService.UnSubGreeks(symbol, "");
                            }
                        }
                    }
                    else
                    {
                        //quote subsciption
                        HashSet<string> query = new HashSet<string>();
                        // Single month: subscribes and queries the same way, but the unsubscribe
                        // below only touches symbols containing the month text.
                        foreach (var symbol in list_symbol)
                        {
                            if (!list_sub_symbols.Contains(symbol))
                            {
                                list_sub_symbols.Add(symbol);
                                OptionChainsModule.QuoteService.SubSymbol(symbol);
                                OptionChainsModule.QuoteService.SubGreeks(symbol, "");
                            }

                            query.Add(symbol);
                        }

                        //query position
                        QueryPosition(query);
                        QueryWorkingOrderQty();

                        //unsub
                        foreach (var symbol in list_sub_symbols.ToList())
                        {
                            // Matching by substring: a symbol of another month whose text contains
                            // this month string is also unsubscribed.
                            if (!string.IsNullOrEmpty(symbol) && !list_symbol.Contains(symbol) && symbol.Contains(_month))
                            {
                                list_sub_symbols.Remove(symbol);
                                OptionChainsModule.QuoteService.UnSubSymbol(symbol);
                                OptionChainsModule.QuoteService.UnSubGreeks(symbol, "");
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
                }
            }).Start();
        }

        /// <summary>
        /// Subscribes again everything recorded in the three lists, e.g. after UnSubAllSymbol or
        /// when the view reopens, and queries positions and working orders for the option symbols.
        /// </summary>
        public void SubAllSymbol()
        {
            // The lock covers only the option list; the underlying lists are iterated without it.
            lock (list_sub_symbols)
            {
                HashSet<string> query = new HashSet<string>();
                foreach (string symbol in list_sub_symbols)
                {
                    OptionChainsModule.QuoteService.SubSymbol(symbol);
                    OptionChainsModule.QuoteService.SubGreeks(symbol, "");
                    query.Add(symbol);
                }
                QueryPosition(query);
                QueryWorkingOrderQty();
            }

            foreach (var s in list_sub_underlyings)
            {
                OptionChainsModule.QuoteService.SubSymbol(s);
            }

            foreach (var s in list_sub_underlyings2)
            {
                OptionChainsModule.QuoteService.SubSymbol(s);
                OptionChainsModule.QuoteService.SubGreeks(s, GREEKS_TYPE_VOLATILITY);
            }
        }

        /// <summary>
        /// Unsubscribes everything and clears the option list, but keeps both underlying lists. A
        /// later SubAllSymbol therefore restores only the underlying subscriptions until the
        /// windows are rebuilt.
        /// </summary>
        public void UnSubAllSymbol()
        {
            lock (list_sub_symbols)
            {
                foreach (string symbol in list_sub_symbols)
                {
                    OptionChainsModule.QuoteService.UnSubSymbol(symbol);
                    OptionChainsModule.QuoteService.UnSubGreeks(symbol, "");
                }
                list_sub_symbols.Clear();
            }

            foreach (var s in list_sub_underlyings)
            {
                OptionChainsModule.QuoteService.UnSubSymbol(s);
            }

            foreach (var s in list_sub_underlyings2)
            {
                OptionChainsModule.QuoteService.UnSubSymbol(s);
                OptionChainsModule.QuoteService.UnSubGreeks(s, GREEKS_TYPE_VOLATILITY);
            }
        }

        /// <summary>
        /// Stores the simulated quantity, copies it to the option row and, when the symbol is the
        /// target view's underlying, updates its simulated position.
        /// </summary>
        private void OnSimPosition(SimPosition position, bool isLast)
        {
            dict_acc_sim_position[position.Symbol] = position.Quantity;

            //Update Sim.
            UpdateSimQty(position);
            if (parent != null)
            {
                // parent.targetQuoteView is dereferenced without a null check here.
                if (!string.IsNullOrEmpty(parent.targetQuoteView.viewModel.RealSymbol))
                {
                    if (position.Symbol == parent.targetQuoteView.viewModel.RealSymbol)
                    {
                        UpdateUnderlyingSIMPositionQty();
                    }
                }
            }
        }

        /// <summary>
        /// Bulk result of QuerySimPosition: each entry is stored and copied to its row, and the
        /// underlying's simulated position is updated once at the end.
        /// </summary>
        private void OnQuerySimPosition(List<SimPosition> list)
        {
            foreach (var p in list)
            {
                dict_acc_sim_position[p.Symbol] = p.Quantity;

                //Update Sim.
                UpdateSimQty(p);
            }
            UpdateUnderlyingSIMPositionQty();
        }

        /// <summary>
        /// Copies the simulated quantity to the option row; symbols without a row are ignored.
        /// </summary>
        private void UpdateSimQty(SimPosition position)
        {
            try
            {
                if (position == null)
                {
                    return;
                }
                if (dict_symbol.ContainsKey(position.Symbol))
                {
                    dict_symbol[position.Symbol].SimQty = position.Quantity;
                }
            }
            catch (Exception err)
            {
                commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Stores one account's working quantity for a symbol, then recomputes that symbol's
        /// totals.
        /// </summary>
        private void OnWorgingOrderQty(string acct, string exchange, string symbol, int BSType, int workingQty)
        {
            // Reports without an account or symbol are dropped before any map changes.
            if (string.IsNullOrEmpty(acct))
            {
                return;
            }
            if (string.IsNullOrEmpty(symbol))
            {
                return;
            }
            // BSType 0 is a buy and 1 a sell; any other value changes no map but still triggers
            // the recompute.
            if (BSType == 0)
            {
                if (!dict_workingBuyQty.ContainsKey(acct))
                {
                    Dictionary<string, int> dict_symbol_qty = new Dictionary<string, int>();
                    dict_workingBuyQty[acct] = dict_symbol_qty;
                }
                dict_workingBuyQty[acct][symbol] = workingQty;
            }
            else if (BSType == 1)
            {
                if (!dict_workingSellQty.ContainsKey(acct))
                {
                    Dictionary<string, int> dict_symbol_qty = new Dictionary<string, int>();
                    dict_workingSellQty[acct] = dict_symbol_qty;
                }
                dict_workingSellQty[acct][symbol] = workingQty;
            }
            UpdateWorkingOrderQty(symbol);
        }

        /// <summary>
        /// Fills the rows' working buy and sell totals, summed over the accounts passing the
        /// parent's filter, where an empty filter means all accounts. For example, account A with 3
        /// and B with 2 gives 5, or 3 with the filter [A].
        /// </summary>
        public void UpdateWorkingOrderQty(string Symbol = "")
        {
            // Single symbol: both totals are recomputed from scratch, so a symbol absent from
            // every map gets 0.
            if (!string.IsNullOrEmpty(Symbol))
            {
                int workBuy = 0;
                int workSell = 0;

                foreach (var acct in dict_workingBuyQty.Keys.ToList())
                {
                    if (view.parent.list_filter_account.Count == 0 || view.parent.list_filter_account.Contains(acct))
                    {
                        if (dict_workingBuyQty[acct].ContainsKey(Symbol))
                        {
                            workBuy += dict_workingBuyQty[acct][Symbol];
                        }
                    }
                }
                foreach (var acct in dict_workingSellQty.Keys.ToList())
                {
                    if (view.parent.list_filter_account.Count == 0 || view.parent.list_filter_account.Contains(acct))
                    {
                        if (dict_workingSellQty[acct].ContainsKey(Symbol))
                        {
                            workSell += dict_workingSellQty[acct][Symbol];
                        }
                    }
                }

                OptionData od = null;
                if (dict_symbol.TryGetValue(Symbol, out od))
                {
                    od.WorkBuyQty = workBuy;
                    od.WorkSellQty = workSell;
                }
            }
            else
            {
                // All symbols: every row is zeroed first, so rows with no working orders end up at
                // 0.
                if (string.IsNullOrEmpty(Symbol))
                {
                    foreach (var symbol in dict_symbol.Keys)
                    {
                        dict_symbol[symbol].WorkBuyQty = 0;
                        dict_symbol[symbol].WorkSellQty = 0;
                    }
                }
                // Buy totals go in pp and sell totals in pp2, summed per symbol across the
                // accounts that pass.
                Dictionary<string, int> pp = new Dictionary<string, int>();
                Dictionary<string, int> pp2 = new Dictionary<string, int>();

                foreach (var acct in dict_workingBuyQty.Keys.ToList())
                {
                    if (view.parent.list_filter_account.Count == 0 || view.parent.list_filter_account.Contains(acct))
                    {
                        foreach (var symbol in dict_workingBuyQty[acct].Keys.ToList())
                        {
                            if (!pp.ContainsKey(symbol))
                            {
                                pp[symbol] = 0;
                            }

                            pp[symbol] += dict_workingBuyQty[acct][symbol];
                        }
                    }
                }

                foreach (var acct in dict_workingSellQty.Keys.ToList())
                {
                    if (view.parent.list_filter_account.Count == 0 || view.parent.list_filter_account.Contains(acct))
                    {
                        foreach (var symbol in dict_workingSellQty[acct].Keys.ToList())
                        {
                            if (!pp2.ContainsKey(symbol))
                            {
                                pp2[symbol] = 0;
                            }

                            pp2[symbol] += dict_workingSellQty[acct][symbol];
                        }
                    }
                }

                foreach (var symbol in pp.Keys)
                {
                    OptionData od = null;
                    if (dict_symbol.TryGetValue(symbol, out od))
                    {
                        od.WorkBuyQty = pp[symbol];
                    }
                }

                foreach (var symbol in pp2.Keys)
                {
                    OptionData od = null;
                    if (dict_symbol.TryGetValue(symbol, out od))
                    {
                        od.WorkSellQty = pp2[symbol];
                    }
                }
            }
        }

        /// <summary>
        /// Stores one position record per account and symbol, then refreshes that symbol's row and
        /// the underlying's position.
        /// </summary>
        private void OnPosition(Position position, string txid, bool isLast)
        {
            try
            {
                // Accounts are keyed "BrokerID-AccountID", the same key OnPositionRemove uses.
                string acct = position.BrokerID + "-" + position.AccountID;

                if (!dict_acc_position.ContainsKey(acct))
                {
                    dict_acc_position[acct] = new Dictionary<string, int>();
                }
                if (!dict_acc_position_buy.ContainsKey(acct))
                {
                    dict_acc_position_buy[acct] = new Dictionary<string, int>();
                }
                if (!dict_acc_position_sell.ContainsKey(acct))
                {
                    dict_acc_position_sell[acct] = new Dictionary<string, int>();
                }
                if (!dict_acc_position_longFrozen.ContainsKey(acct))
                {
                    dict_acc_position_longFrozen[acct] = new Dictionary<string, int>();
                }
                // All four maps are written together, so each holds the same symbols for an
                // account, which the update methods rely on when they index the buy, sell and
                // frozen maps.
                dict_acc_position[acct][position.Symbol] = position.Quantity;
                dict_acc_position_buy[acct][position.Symbol] = position.SumLongQty;
                dict_acc_position_sell[acct][position.Symbol] = position.SumShortQty;
                dict_acc_position_longFrozen[acct][position.Symbol] = position.LongFrozen;

                UpdatePositionQty(position.Symbol);
                UpdateUnderlyingPositionQty();
            }
            catch (Exception err)
            {
                commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Drops every position of one account, then recomputes every row and the underlying, since
        /// any symbol may have changed.
        /// </summary>
        private void OnPositionRemove(string Exchange, string BrokerID, string AccountID, List<string> Symbols)
        {
            try
            {
                dict_acc_position.Remove(BrokerID + "-" + AccountID);
                dict_acc_position_buy.Remove(BrokerID + "-" + AccountID);
                dict_acc_position_sell.Remove(BrokerID + "-" + AccountID);
                dict_acc_position_longFrozen.Remove(BrokerID + "-" + AccountID);

                foreach (var symbol in dict_symbol.Keys.ToList())
                {
                    UpdatePositionQty(symbol);
                }
                UpdateUnderlyingPositionQty();
            }
            catch (Exception err)
            {
                commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Fills net, long and short position on the rows, summed over the accounts passing the
        /// parent's filter. A single symbol is recomputed from the maps; an empty argument first
        /// zeroes every row's net position and then sums the maps per symbol.
        /// </summary>
        public void UpdatePositionQty(string Symbol = "")
        {
            if (!string.IsNullOrEmpty(Symbol))
            {
                int currentPosition = 0;
                int currentPositionB = 0;
                int currentPositionS = 0;

                foreach (var acct in dict_acc_position.Keys.ToList())
                {
                    // An empty filter counts every account.
                    if (view.parent.list_filter_account.Count == 0 || view.parent.list_filter_account.Contains(acct))
                    {
                        if (dict_acc_position[acct].ContainsKey(Symbol))
                        {
                            currentPosition += dict_acc_position[acct][Symbol];
                        }
                        if (dict_acc_position_buy[acct].ContainsKey(Symbol))
                        {
                            currentPositionB += dict_acc_position_buy[acct][Symbol];
                        }
                        if (dict_acc_position_sell[acct].ContainsKey(Symbol))
                        {
                            currentPositionS += dict_acc_position_sell[acct][Symbol];
                        }
                    }
                }

                if (dict_symbol.ContainsKey(Symbol))
                {
                    dict_symbol[Symbol].Position = currentPosition;
                    dict_symbol[Symbol].BuyPosition = currentPositionB;
                    dict_symbol[Symbol].SellPosition = currentPositionS;
                }
            }
            else
            {
                // Only net positions are zeroed before the sums are written back.
                foreach (var symbol in dict_symbol.Keys)
                {
                    dict_symbol[symbol].Position = 0;
                }

                Dictionary<string, int> dict_symbol_position = new Dictionary<string, int>();
                Dictionary<string, int> dict_symbol_position_buy = new Dictionary<string, int>();
                Dictionary<string, int> dict_symbol_position_sell = new Dictionary<string, int>();

                foreach (var acct in dict_acc_position.Keys.ToList())
                {
                    if (view.parent.list_filter_account.Count == 0 || view.parent.list_filter_account.Contains(acct))
                    {
                        foreach (var symbol in dict_acc_position[acct].Keys.ToList())
                        {
                            if (!dict_symbol_position.ContainsKey(symbol))
                            {
                                dict_symbol_position[symbol] = 0;
                            }
                            if (!dict_symbol_position_buy.ContainsKey(symbol))
                            {
                                dict_symbol_position_buy[symbol] = 0;
                            }
                            if (!dict_symbol_position_sell.ContainsKey(symbol))
                            {
                                dict_symbol_position_sell[symbol] = 0;
                            }

                            // The buy and sell maps are indexed with the net map's keys, relying
                            // on OnPosition having written all of them together.
                            dict_symbol_position[symbol] += dict_acc_position[acct][symbol];
                            dict_symbol_position_buy[symbol] += dict_acc_position_buy[acct][symbol];
                            dict_symbol_position_sell[symbol] += dict_acc_position_sell[acct][symbol];
                        }
                    }
                }

                foreach (var symbol in dict_symbol_position.Keys)
                {
                    if (dict_symbol.ContainsKey(symbol))
                    {
                        dict_symbol[symbol].Position = dict_symbol_position[symbol];
                    }
                }

                foreach (var symbol in dict_symbol_position.Keys)
                {
                    if (dict_symbol.ContainsKey(symbol))
                    {
                        dict_symbol[symbol].BuyPosition = dict_symbol_position_buy[symbol];
                    }
                }

                foreach (var symbol in dict_symbol_position.Keys)
                {
                    if (dict_symbol.ContainsKey(symbol))
                    {
                        dict_symbol[symbol].SellPosition = dict_symbol_position_sell[symbol];
                    }
                }
            }
        }

        /// <summary>
        /// Sums the target underlying's position over the accounts passing the filter; available is
        /// quantity minus the frozen long quantity, e.g. 1000 held with 300 frozen gives 700.
        /// </summary>
        public void UpdateUnderlyingPositionQty()
        {
            int quantity = 0;
            int available = 0;

            // Without a real symbol both values are written as 0.
            if (!string.IsNullOrEmpty(parent.targetQuoteView.viewModel.RealSymbol))
            {
                foreach (var acct in dict_acc_position.Keys.ToList())
                {
                    if (view.parent.list_filter_account.Count == 0 || view.parent.list_filter_account.Contains(acct))
                    {
                        foreach (var symbol in dict_acc_position[acct].Keys.ToList())
                        {
                            if (parent.targetQuoteView.viewModel.RealSymbol == symbol)
                            {
                                quantity += dict_acc_position[acct][symbol];
                                available += dict_acc_position[acct][symbol] - dict_acc_position_longFrozen[acct][symbol];
                                // Stops scanning an account's symbols after the match.
                                break;
                            }
                        }
                    }
                }
            }

            parent.targetQuoteView.viewModel.Position_Underlying = quantity;
            parent.targetQuoteView.viewModel.Available_Underlying = available;
        }

        /// <summary>
        /// Copies the simulated position of the target underlying to the target view, if one has
        /// been received.
        /// </summary>
        public void UpdateUnderlyingSIMPositionQty()
        {
            try
            {
                if (parent != null)
                {
                    if (!string.IsNullOrEmpty(parent.targetQuoteView.viewModel.RealSymbol))
                    {
                        if (dict_acc_sim_position.ContainsKey(parent.targetQuoteView.viewModel.RealSymbol))
                        {
                            parent.targetQuoteView.viewModel.Position_SIM_Underlying = dict_acc_sim_position[parent.targetQuoteView.viewModel.RealSymbol];
                        }
                    }
                }
            }
            catch (Exception err)
            {
                commonLogs.Error(err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Sends a position query only for a non-empty set; the other filter arguments are empty
        /// strings.
        /// </summary>
        private void QueryPosition(HashSet<string> query)
        {
            if (query.Count > 0)
            {
                OptionChainsModule.OrderService.QueryPosition(string.Empty, string.Empty, string.Empty, query, string.Empty);
            }
        }

        /// <summary>
        /// Queries working order quantities with an empty filter argument; the results arrive
        /// through OnWorgingOrderQty.
        /// </summary>
        private void QueryWorkingOrderQty()
        {
            OptionChainsModule.OrderService.QueryWorkingOrderQty(string.Empty);
        }

        /// <summary>
        /// Forwards symbol info updates to the parent when one is set.
        /// </summary>
        private void SymbolInfoService_SymbolInfoUpdate()
        {
            if (parent != null)
            {
                parent.OnSymbolClassificationsUpdate();
            }
        }

        /// <summary>
        /// Toggles a month: a month not yet shown is expanded through SetOptionData with AddType 1,
        /// a shown one collapsed with -1. Passing isLast true has no effect here, since the
        /// resubscribe steps need AddType 0.
        /// </summary>
        public void ShowHideMonth(string month)
        {
            int addType = 1;
            if (!list_show_month.Contains(month))
            {
                addType = 1;
            }
            else
            {
                addType = -1;
            }
            SetOptionData(month, true, addType);

            // The call title's two paths swap: the first is visible when expanded, the second when
            // collapsed.
            if (dict_optionDataC_title.ContainsKey(month))
            {
                if(addType == 1)
                {
                    dict_optionDataC_title[month].Visibility_path1 = Visibility.Visible;
                    dict_optionDataC_title[month].Visibility_path2 = Visibility.Collapsed;
                }
                else
                {
                    dict_optionDataC_title[month].Visibility_path1 = Visibility.Collapsed;
                    dict_optionDataC_title[month].Visibility_path2 = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Makes the month's titles visible and expands it if it is not yet shown. The titles come
        /// from SetOptionData's Dispatcher work, so calling this earlier throws
        /// KeyNotFoundException.
        /// </summary>
        public void AddMonth(string month)
        {
            dict_priceData_title[month].VisibilityTitle = Visibility.Visible;
            dict_optionDataC_title[month].VisibilityTitle = Visibility.Visible;
            dict_optionDataP_title[month].VisibilityTitle = Visibility.Visible;
            if (!list_show_month.Contains(month))
            {
                ShowHideMonth(month);
            }
        }

        /// <summary>
        /// Collapses the month if it is shown, then hides its titles. As in AddMonth, the title
        /// rows must already exist.
        /// </summary>
        public void DeleteMonth(string month)
        {
            if (list_show_month.Contains(month))
            {
                ShowHideMonth(month);
            }
            dict_priceData_title[month].VisibilityTitle = Visibility.Collapsed;
            dict_optionDataC_title[month].VisibilityTitle = Visibility.Collapsed;
            dict_optionDataP_title[month].VisibilityTitle = Visibility.Collapsed;
        }
    }
}
