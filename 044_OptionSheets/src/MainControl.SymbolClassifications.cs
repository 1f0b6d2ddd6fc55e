/*
 * Loads an option class into the quote sheet and subscribes its market data. The class is recorded
 * first, and the load is deferred until the symbol-info service is ready. Next, on the dispatcher,
 * one quote table per tab is looked up or created and cached under exchange, class code and tab
 * tag. A background task then groups the class's symbols by month, derives a decimal strike for
 * each, and fills the shared month, strike, underlying and symbol collections. A dispatcher
 * callback builds row tables or per-month vertical grids from those collections, subscribes quotes
 * and greeks, and caches point values. SubSymbol and UnSubSymbol share a write lock and the
 * isSubed flag, so a subscription set is added or removed at most once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Interfaces.Infrastructure;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Input;
using System.Timers;
using System.Windows.Threading;
using System.Windows.Data;
using System.Collections.ObjectModel;
using TCoreAPI;

namespace OptionSheets
{
    /// <summary>
    /// MainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MainControl : SimpleSymbolWidget
    {
        /// <summary>
        /// Returns before any data is loaded; the real work runs on a thread-pool task and then on
        /// the dispatcher. UI access goes through Dispatcher.Invoke or BeginInvoke, so callers need
        /// not be on the UI thread. A null class, once the service is ready, clears the shown
        /// quotes and loads nothing.
        /// </summary>
        public void GetSymbolClassifications(ClassTypeInfo classTypeInfo)
        {
            // Stored before the readiness check so that SymbolInfoService_ServiceReady can repeat
            // this call with the same class once the service comes up.
            this.classTypeInfo = classTypeInfo;
            if (!symbolInfoService.IsSymbolInfoServiceReady)
            {
                // The handler removes itself and calls this method again, so the deferred load
                // runs when the service raises ServiceReady.
                symbolInfoService.ServiceReady += SymbolInfoService_ServiceReady;

                return;
            }

            // Runs before the null check, so passing null still clears the previous class's quote
            // data.
            ClearQuoteData();

            if (classTypeInfo == null)
            {
                return;
            }

            // Invoke blocks until the UI thread has set Tag to the class name.
            this.Dispatcher.Invoke(() => { string name = classTypeInfo.Name; return Tag = name; });
            string exchange = classTypeInfo.ExchangeInfo.Code;
            string product = classTypeInfo.Code;

            // Forms the cache prefix for quote tables. For exchange code "EX" and class code "ABC"
            // the key is "EX,ABC", and each tab's table is stored under that key plus the tab tag,
            // such as "EX,ABC" + "BIV_SIV".
            string query_key = exchange + "," + classTypeInfo.Code;
            // Kept in a field because the end of the dispatcher callback reads m_query_key rather
            // than the local key to find the BIV_SIV table, so a newer call replaces it.
            m_query_key = query_key;
            Dispatcher.Invoke(new Action(() =>
            {
                // In this mode each tab gets its cached table or a new one.
                // listQuoteTableDataNeedSetColumn records false for a reused table and true for a
                // newly created one.
                if (IsVertical == "0")
                {
                    listQuoteTableDataNeedSetColumn = new Dictionary<TabItem, bool>();
                    foreach (TabItem item in PART_OptionQuoteView.tabControl.Items)
                    {
                        //建立横式报价界面标签一致
                        UserControlQuoteTable uct = null;
                        var tagValue = item.Tag.ToString();
                        if (dict_quoteTable.ContainsKey(query_key + tagValue))
                        {
                            uct = dict_quoteTable[query_key + tagValue];
                            // Points dict_quoteTableDatas, which is indexed by the bare tab tag,
                            // at the reused table's rows for the current class.
                            dict_quoteTableDatas[tagValue] = uct.datas;
                            listQuoteTableDataNeedSetColumn.Add(item, false);
                        }
                        else
                        {
                            // A new table receives the tab tag and this control. It is cached
                            // under the composed key, so loading the same class again reuses it
                            // instead of building it anew.
                            uct = new UserControlQuoteTable(tagValue, this);
                            uct.Tag = tagValue;
                            dict_quoteTable[query_key + tagValue] = uct;
                            listQuoteTableDataNeedSetColumn.Add(item, true);
                        }
                    }
                }
                else
                {
                    // In the other mode tables are only looked up here; the vertical controls are
                    // created later in the dispatcher callback.
                    foreach (TabItem item in PART_OptionQuoteView.tabControl.Items)
                    {
                        //建立横式报价界面标签一致
                        UserControlQuoteTable uct = null;
                        var tagValue = item.Tag.ToString();
                        if (dict_quoteTable.ContainsKey(query_key + tagValue))
                        {
                            uct = dict_quoteTable[query_key + tagValue];
                        }
                    }
                }
            }));
            // The parsing and strike derivation run off the UI thread. Any exception is logged and
            // not rethrown, so the caller never sees a failure.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ReadAlertSetting(exchange, product);

                    // UnSubSymbol walks list_underlying and list_sub_symbol as they stand from the
                    // previous load, so it runs before those collections are filled again below.
                    UnSubSymbol();

                    ClearData();
                    needJumpToATM = true;
                    // Groups symbols by month. The first time a month appears, it is appended to
                    // list_month and gets an empty strike list in dict_month_strke. Months keep
                    // the iteration order of SymbolInfoHashSet and are not sorted here.
                    Dictionary<string, List<OptionSymbolInfo>> dicMonth = new Dictionary<string, List<OptionSymbolInfo>>();
                    foreach (OptionSymbolInfo symbolInfo in classTypeInfo.SymbolInfoHashSet)
                    {
                        if (!dicMonth.ContainsKey(symbolInfo.Month))
                        {
                            dicMonth.Add(symbolInfo.Month, new List<OptionSymbolInfo>());
                            //报价面板中的列时间
                            list_month.Add(symbolInfo.Month);
                            dict_month_strke[symbolInfo.Month] = new List<decimal>();
                        }
                        dicMonth[symbolInfo.Month].Add(symbolInfo);
                    }

                    // Skipped when no alert setting is loaded.
                    if (alertSetting != null)
                    {
                        alertSetting.ResetData();
                    }
                    foreach (KeyValuePair<string, List<OptionSymbolInfo>> pair in dicMonth)//同一个月份
                    {
                        string month = pair.Key;
                        // The expiration date is taken once per month from that month's first
                        // symbol. A trimmed value in yyyyMMdd form of eight or more characters
                        // becomes yyyy/MM/dd, and anything past the eighth character is dropped.
                        // Shorter values are kept unchanged, and an empty result is not stored.
                        if (!dict_month_enddate.ContainsKey(month) && pair.Value.Count > 0)
                        {
                            string endDate = Util.GetExpirationDate(pair.Value[0].Symbol).Trim();
                            if (endDate.Length >= 8)
                            {
                                endDate = endDate.Substring(0, 4) + @"/" + endDate.Substring(4, 2) + @"/" + endDate.Substring(6, 2);
                            }
                            if (!string.IsNullOrEmpty(endDate))
                            {
                                dict_month_enddate[month] = endDate;
                            }
                        }
                        // Both point values restart at zero for each month. The lookup below
                        // repeats until both are positive. The value from a symbol without an
                        // adjustment suffix goes to strikePointValue, and the value from a symbol
                        // with one goes to priAdjPointValue.
                        decimal strikePointValue = 0;
                        decimal priAdjPointValue = 0;
                        foreach (OptionSymbolInfo optionSymbolInfo in pair.Value)//获取不同mounth strike symbol info
                        {
                            string id = optionSymbolInfo.Symbol;


                            // An empty SetPRIADJ means the contract is not adjusted. A non-empty
                            // value is appended to the strike's display text and to its lookup
                            // key.
                            string setPRIADJ = Util.GetInstrumentInfo(id).SetPRIADJ;

                            if (strikePointValue <= 0 || priAdjPointValue <= 0)
                            {
                                if (setPRIADJ != "")
                                {
                                    // m_SetPRIADJ holds the last non-empty suffix seen before both
                                    // point values were found.
                                    m_SetPRIADJ = setPRIADJ;
                                }
                                string tmpPointValue = Util.GetInstrumentInfo(id).PointValue;
                                if (setPRIADJ == "")
                                {
                                    // A failed parse leaves zero, so the point value is looked up
                                    // again on the next symbol of the month.
                                    decimal.TryParse(tmpPointValue, out strikePointValue);
                                }
                                else
                                {
                                    decimal.TryParse(tmpPointValue, out priAdjPointValue);
                                }
                            }


                            // The strike text is every dot-separated field from the seventh
                            // onward, joined back with dots. For example, "a.b.c.d.e.f.12.5" gives
                            // "12.5". An id with fewer than seven fields gives an empty string,
                            // which parses to a strike of 0.
                            string[] idSplit = id.Split('.');
                            string tmpStrike = "";
                            for (int i = 6; i < idSplit.Length; i++)
                            {
                                if (tmpStrike != "")
                                {
                                    tmpStrike += ".";
                                }
                                tmpStrike += idSplit[i];
                            }
                            string underlying = Util.GetUnderlying(id);
                            //symbol转为strikeDecimal和strikePriceString
                            if (string.IsNullOrEmpty(setPRIADJ))//没有调整
                            {
                                // The unadjusted strike is used as-is and added once to the global
                                // list and once to this month's list.
                                decimal strike = 0;
                                decimal.TryParse(tmpStrike, out strike);
                                if (!list_strike.Contains(strike))
                                {
                                    list_strike.Add(strike);
                                }
                                if (dict_month_strke.ContainsKey(month) && !dict_month_strke[month].Contains(strike))
                                {
                                    dict_month_strke[month].Add(strike);
                                }

                                if (idSplit.Length >= 4)
                                {
                                    // The first four fields form the product id. It is stored
                                    // under the fifth field plus the strike, so "a.b.c.d.e.f.12.5"
                                    // maps key "e.12.5" to "a.b.c.d".
                                    string tmpProductID = idSplit[0] + "." + idSplit[1] + "." + idSplit[2] + "." + idSplit[3];
                                    dict_month_strike_productType[idSplit[4] + "." + strike] = tmpProductID;
                                }
                                // Lets the strike text from a symbol be turned back into the
                                // decimal column key.
                                dict_strikeString_to_strikeDecimal[tmpStrike] = strike;
                            }
                            else
                            {
                                decimal strike = 0;
                                decimal.TryParse(tmpStrike, out strike);

                                // strike_execute is the decimal key an adjusted contract is filed
                                // under; it starts at the face strike.
                                decimal strike_execute = strike;

                                // When both point values are known, the strike is scaled by
                                // priAdj/strike point value. It is rounded to as many decimals as
                                // the underlying's tick size has and scaled back. Example: strike
                                // 2.4, point values 10100 and 10000, tick "0.01" gives 2.424,
                                // which rounds to 2.42 and becomes about 2.39604. A tick size with
                                // no dot, or one starting with a dot, rounds to 0 decimals.
                                if (strikePointValue > 0 && priAdjPointValue > 0)
                                {
                                    int dropDigits = 0;
                                    string tmpPointValue = Util.GetInstrumentInfo(underlying).TickSize;
                                    if (tmpPointValue.IndexOf('.') > 0)
                                    {
                                        tmpPointValue = tmpPointValue.Substring(tmpPointValue.IndexOf('.') + 1);
                                        dropDigits = tmpPointValue.Length;
                                    }
                                    strike_execute = Math.Round(strike * priAdjPointValue / strikePointValue, dropDigits, MidpointRounding.AwayFromZero) * strikePointValue / priAdjPointValue;
                                }
                                else
                                {
                                    // Otherwise a small offset is added: a twentieth of the tick
                                    // size, so tick 0.01 adds 0.0005, or 0.00005 when the tick
                                    // size does not parse. With a nonzero offset the adjusted key
                                    // differs from an unadjusted strike of the same face value,
                                    // and each gets its own column.
                                    string tmpTickSize = Util.GetInstrumentInfo(underlying).TickSize;
                                    decimal tickSize = 0;
                                    if (decimal.TryParse(tmpTickSize, out tickSize))
                                    {
                                        strike_execute += tickSize / 20;
                                    }
                                    else
                                    {
                                        strike_execute += 0.00005m;
                                    }
                                }

                                // The display text is the face strike plus the suffix. For
                                // example, 2.4 with suffix "A" shows "2.4A" even though the column
                                // key is the derived value.
                                strike_strikePrice_map[strike_execute] = strike.ToString() + setPRIADJ;

                                if (!list_strike.Contains(strike_execute))
                                {
                                    list_strike.Add(strike_execute);
                                }
                                if (!dict_month_strke[month].Contains(strike_execute))
                                {
                                    dict_month_strke[month].Add(strike_execute);
                                }

                                if (idSplit.Length >= 4)
                                {
                                    string tmpProductID = idSplit[0] + "." + idSplit[1] + "." + idSplit[2] + "." + idSplit[3];
                                    dict_month_strike_productType[idSplit[4] + "." + strike_execute] = tmpProductID;
                                }
                                // Keyed by raw strike text plus suffix, matching the display form
                                // rather than the derived decimal.
                                dict_strikeString_to_strikeDecimal[tmpStrike + setPRIADJ] = strike_execute;
                            }

                            // Underlyings are kept once each. list_sub_symbol is not deduplicated
                            // here; SubSymbol collects a set for the position query.
                            if (!list_underlying.Contains(underlying))
                            {
                                list_underlying.Add(underlying);
                            }
                            list_sub_symbol.Add(id);
                        }

                    }
                    // Sorted once after all months, so a strike's index in list_strike is its
                    // column or row slot in every month. A month that lacks a strike leaves that
                    // slot empty.
                    list_strike.Sort();
                    // The grid build is queued on the UI thread, and the background task ends
                    // without waiting for it.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
                    {
                        try
                        {
                            if (IsVertical == "0")
                            {
                                // indexOfMonth comes from IndexOf, and months are unique, so it
                                // equals the loop position. It selects the month's five-row block
                                // below.
                                foreach (var month in list_month.ToList())
                                {
                                    int indexOfMonth = list_month.IndexOf(month);
                                    foreach (TabItem item in PART_OptionQuoteView.tabControl.Items)
                                    {
                                        UserControlQuoteTable uct = null;
                                        var tagValue = item.Tag.ToString();
                                        // The earlier Invoke created or found a table for every
                                        // tab under this query_key. If the indexer fails here, the
                                        // outer catch logs the error and subscription still runs.
                                        uct = dict_quoteTable[query_key + tagValue];
                                        dict_quoteTableDatas[tagValue] = uct.datas;
                                        // Only the BIV_SIV tab has its content replaced by its
                                        // table at this point.
                                        if(tagValue== "BIV_SIV")
                                        {
                                            item.Content = uct;
                                        }
                                        // The table keeps one column plus one per strike. Each
                                        // added column starts at zero width and binds to "Data"
                                        // plus its index, with the matching "DataCellStyle"
                                        // resource. For example, the column added at index 3 binds
                                        // Data3 and uses DataCellStyle3. Columns left over from a
                                        // class with more strikes are removed from the end.
                                        while (list_strike.Count + 1 > uct.dataGrid.Columns.Count)//加入用于绑定的列
                                        {
                                            try
                                            {
                                                DataGridTextColumn dataColumn = new DataGridTextColumn();
                                                dataColumn.Width = 0;
                                                dataColumn.MinWidth = 0;
                                                var columnCount = uct.dataGrid.Columns.Count;
                                                Binding b = new Binding("Data" + columnCount);
                                                dataColumn.Binding = b;
                                                Style cellstyle = uct.Resources["DataCellStyle" + columnCount] as Style;
                                                dataColumn.CellStyle = cellstyle;
                                                uct.dataGrid.Columns.Add(dataColumn);
                                            }
                                            catch (Exception ex)
                                            {
                                                logger.Error(this, ex);
                                            }
                                        }
                                        while (uct.dataGrid.Columns.Count > list_strike.Count + 1)
                                        {
                                            uct.dataGrid.Columns.Remove(uct.dataGrid.Columns.Last());
                                        }
                                        // Strike columns 1 through the strike count are widened to
                                        // auto with a 60-pixel minimum, because new columns are
                                        // created with zero width.
                                        for (int i = 1; i <= list_strike.Count; i++)
                                        {
                                            if (i <= uct.dataGrid.Columns.Count - 1)
                                            {
                                                uct.dataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                                                uct.dataGrid.Columns[i].MinWidth = 60;
                                            }
                                        }

                                        // Row titles depend on the tab tag. Price/IV, position and
                                        // today-position tabs pair a resource label with Call or
                                        // Put. Greek and value tabs use a single Call and Put row.
                                        // Any other tag gets buy/sell call and put labels.
                                        string call1 = "";
                                        string call2 = "";
                                        string put1 = "";
                                        string put2 = "";

                                        string tmpTag = uct.Tag.ToString();
                                        if (tmpTag == "TradingPrice_IV")
                                        {
                                            call1 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k06", "Trading Price").ToString() + " Call";
                                            call2 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k07", "IV").ToString() + " Call";
                                            put1 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k06", "Trading Price").ToString() + " Put";
                                            put2 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k07", "IV").ToString() + " Put";
                                        }
                                        else if (tmpTag == "Position")
                                        {
                                            call1 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k08", "Long").ToString() + " Call";
                                            call2 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k09", "Short").ToString() + " Call";
                                            put1 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k08", "Long").ToString() + " Put";
                                            put2 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k09", "Short").ToString() + " Put";
                                        }
                                        else if (tmpTag == "TodayPosition")
                                        {
                                            call1 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.TodayLong", "TdLong").ToString() + " Call";
                                            call2 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.TodayShort", "TdShort").ToString() + " Call";
                                            put1 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.TodayLong", "TdLong").ToString() + " Put";
                                            put2 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.TodayShort", "TdShort").ToString() + " Put";
                                        }
                                        else if (tmpTag == "Delta" || tmpTag == "Gamma" || tmpTag == "Theta" || tmpTag == "Vega" || tmpTag == "TV" || tmpTag == "ATV")
                                        {
                                            call1 = "Call";
                                            call2 = "";
                                            put1 = "Put";
                                            put2 = "";
                                        }
                                        else
                                        {
                                            call1 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k01", "Buy Call").ToString();
                                            call2 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k02", "Sell Call").ToString();
                                            put1 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k03", "Buy Put").ToString();
                                            put2 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k04", "Sell Put").ToString();
                                        }

                                        // Each month appends five rows in this order: month
                                        // header, call1, call2, put1, put2. The strike pass below
                                        // expects the header row of month index m at row m × 5, so
                                        // month 2's header is row 10.
                                        QuoteTableData data = new QuoteTableData();
                                        data.Title = month;
                                        data.Month = month;
                                        uct.datas.Add(data);
                                        data.ExpandarVisibility = Visibility.Visible;
                                        // The header row shows the expiration date only when one
                                        // was derived for that month.
                                        if (dict_month_enddate.ContainsKey(month))
                                        {
                                            data.EndDate = dict_month_enddate[month];
                                        }

                                        data = new QuoteTableData();
                                        data.Title = call1;
                                        data.Month = month;
                                        uct.datas.Add(data);

                                        data = new QuoteTableData();
                                        data.Title = call2;
                                        data.Month = month;
                                        uct.datas.Add(data);
                                        // For greek and value tabs, the second call row and second
                                        // put row are hidden, leaving one visible row per side.
                                        if (tmpTag == "Delta" || tmpTag == "Gamma" || tmpTag == "Theta" || tmpTag == "Vega" || tmpTag == "TV" || tmpTag == "ATV")
                                        {
                                            data.RowVisibility = Visibility.Collapsed;
                                        }

                                        data = new QuoteTableData();
                                        data.Title = put1;
                                        data.Month = month;
                                        uct.datas.Add(data);

                                        data = new QuoteTableData();
                                        data.Title = put2;
                                        data.Month = month;
                                        uct.datas.Add(data);
                                        if (tmpTag == "Delta" || tmpTag == "Gamma" || tmpTag == "Theta" || tmpTag == "Vega" || tmpTag == "TV" || tmpTag == "ATV")
                                        {
                                            data.RowVisibility = Visibility.Collapsed;
                                        }
                                    }

                                    //加入各个Strike对应的数据
                                    foreach (decimal strike in list_strike)
                                    {
                                        // Strikes are unique after deduplication, so IndexOf gives
                                        // the data slot this strike fills on each month's header
                                        // row.
                                        int indexOfStrike = list_strike.IndexOf(strike);

                                        foreach (TabItem item in PART_OptionQuoteView.tabControl.Items)
                                        {
                                            UserControlQuoteTable uct = null;
                                            var tagValue = item.Tag.ToString();
                                            if (dict_quoteTable.ContainsKey(query_key + tagValue))
                                            {
                                                uct = dict_quoteTable[query_key + tagValue];
                                            }

                                            if (uct != null)
                                            {
                                                // indexOfMonth is the month index from the outer
                                                // loop, so every strike in this pass writes into
                                                // that month's header row.
                                                int indexOfGrid = indexOfMonth * 5;
                                                for (int i = 0; i < 50; i++)
                                                {
                                                    uct.datas[indexOfGrid].SetColor(i, 6);
                                                }
                                                uct.datas[indexOfGrid].RowColor = 5;//20170223 状态栏颜色统一

                                                uct.datas[indexOfGrid].DataAlign = System.Windows.HorizontalAlignment.Center;
                                                // Strike text is written only for months that list
                                                // the strike. An adjusted strike shows its suffixed
                                                // text from strike_strikePrice_map, and any other
                                                // strike shows its decimal.
                                                if (dict_month_strke[month].Contains(strike))
                                                {
                                                    string strikeText = "";
                                                    if (strike_strikePrice_map.ContainsKey(strike))
                                                    {
                                                        strikeText = strike_strikePrice_map[strike];
                                                    }
                                                    else
                                                    {
                                                        strikeText = strike.ToString();
                                                    }
                                                    uct.datas[indexOfGrid].SetData(indexOfStrike, strikeText);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //横式界面
                                dic_Month2DGFV.Clear();
                                // In this mode the month-to-grid lists and the month-to-ATM map
                                // are rebuilt from scratch for each load.
                                dic_Month2ATM.Clear();
                                foreach (TabItem item in PART_OptionQuoteView.tabControl.Items)
                                {
                                    UserControlQuoteTableVertical uct_v = null;

                                    // A tab gets a vertical control the first time through and
                                    // keeps it on later loads.
                                    if (item.Content == null)
                                    {
                                        uct_v = new UserControlQuoteTableVertical(this);
                                        uct_v.Tag = item.Tag.ToString();
                                        item.Content = uct_v;
                                    }
                                    else
                                    {
                                        uct_v = item.Content as UserControlQuoteTableVertical;
                                    }

                                    if (uct_v != null)
                                    {
                                        // The condition reduces to more months than panel
                                        // children. Each added DataGridForVertical gets the same
                                        // tag-based call and put titles on columns 0, 1, 3 and 4,
                                        // and column 2 keeps its header. Selection, click and
                                        // double-click events are wired once, when the grid is
                                        // created.
                                        while (list_month.Count + 1 > uct_v.UserControlQuoteTableVertical_Panel.Children.Count + 1)//加入用于绑定的垂直列
                                        {
                                            try
                                            {
                                                string call1 = "";
                                                string call2 = "";
                                                string put1 = "";
                                                string put2 = "";

                                                string tmpTag = uct_v.Tag.ToString();
                                                if (tmpTag == "TradingPrice_IV")
                                                {
                                                    call1 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k06", "Trading Price").ToString() + " Call";
                                                    call2 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k07", "IV").ToString() + " Call";
                                                    put1 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k06", "Trading Price").ToString() + " Put";
                                                    put2 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k07", "IV").ToString() + " Put";
                                                }
                                                else if (tmpTag == "Position")
                                                {
                                                    call1 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k08", "Long").ToString() + " Call";
                                                    call2 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k09", "Short").ToString() + " Call";
                                                    put1 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k08", "Long").ToString() + " Put";
                                                    put2 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k09", "Short").ToString() + " Put";
                                                }
                                                else if (tmpTag == "TodayPosition")
                                                {
                                                    call1 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.TodayLong", "TdLong").ToString() + " Call";
                                                    call2 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.TodayShort", "TdShort").ToString() + " Call";
                                                    put1 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.TodayLong", "TdLong").ToString() + " Put";
                                                    put2 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.TodayShort", "TdShort").ToString() + " Put";
                                                }
                                                else if (tmpTag == "Delta" || tmpTag == "Gamma" || tmpTag == "Theta" || tmpTag == "Vega" || tmpTag == "TV" || tmpTag == "ATV")
                                                {
                                                    call1 = "Call";
                                                    call2 = "";
                                                    put1 = "Put";
                                                    put2 = "";
                                                }
                                                else
                                                {
                                                    call1 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k01", "Buy Call").ToString();
                                                    call2 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k02", "Sell Call").ToString();
                                                    put1 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k03", "Buy Put").ToString();
                                                    put2 = I4Framework.Func.GetResource(@"OptionSheets.UserControlQuote.k04", "Sell Put").ToString();
                                                }

                                                DataGridForVertical data = new DataGridForVertical();
                                                data.VerticalDatagrid.Columns[0].Header = call1;
                                                data.VerticalDatagrid.Columns[1].Header = call2;
                                                data.VerticalDatagrid.Columns[3].Header = put1;
                                                data.VerticalDatagrid.Columns[4].Header = put2;

                                                data.VerticalDatagrid.SelectedCellsChanged += new SelectedCellsChangedEventHandler(uct_v.DataGrid_SelectedCellsChanged);
                                                data.VerticalDatagrid.MouseLeftButtonUp += new MouseButtonEventHandler(uct_v.DataGrid_MouseLeftButtonUp);
                                                data.VerticalDatagrid.MouseDoubleClick += uct_v.DataGrid_MouseDoubleClick;
                                                uct_v.UserControlQuoteTableVertical_Panel.Children.Add(data);
                                            }
                                            catch (Exception ex)
                                            {
                                                logger.Error(this, ex);
                                            }
                                        }
                                        // Grids beyond the current month count are removed from
                                        // the end, so the panel holds exactly one grid per month.
                                        while (uct_v.UserControlQuoteTableVertical_Panel.Children.Count > list_month.Count)
                                        {//移除多余的垂直列
                                            uct_v.UserControlQuoteTableVertical_Panel.Children.Remove(uct_v.UserControlQuoteTableVertical_Panel.Children[uct_v.UserControlQuoteTableVertical_Panel.Children.Count - 1]);
                                        }

                                        // The month-to-rows map is rebuilt. Grid index m serves
                                        // list_month[m], and each month's list in dic_Month2DGFV
                                        // gains one grid per tab.
                                        uct_v.m_dicMonth2data.Clear();
                                        //加入各个Strike对应的数据
                                        foreach (var month in list_month.ToList())
                                        {
                                            int indexOfMonth = list_month.IndexOf(month);

                                            DataGridForVertical data = (uct_v.UserControlQuoteTableVertical_Panel.Children[indexOfMonth] as DataGridForVertical);
                                            if (!dic_Month2DGFV.ContainsKey(month))
                                            {
                                                dic_Month2DGFV[month] = new List<DataGridForVertical>();
                                            }
                                            dic_Month2DGFV[month].Add(data);


                                            data.VerticalDatagrid.Tag = month;
                                            data.m_qtvd.Month = month;
                                            if (dict_month_enddate.ContainsKey(month))
                                            {
                                                data.m_qtvd.EndDate = dict_month_enddate[month];
                                            }

                                            // Clears the month's IV data before its rows are
                                            // rebuilt.
                                            data.m_qtvd.ClearIV();

                                            ObservableCollection<QuoteTableVerticalData> collection = new ObservableCollection<QuoteTableVerticalData>();

                                            //横坐标为strike
                                            foreach (decimal strike in list_strike)
                                            {
                                                int indexOfStrike = list_strike.IndexOf(strike);

                                                QuoteTableVerticalData quotet_data = new QuoteTableVerticalData();
                                                quotet_data.SetColor(2, 6);
                                                if (dict_month_strke[month].Contains(strike))
                                                {
                                                    string strikeText = "";
                                                    if (strike_strikePrice_map.ContainsKey(strike))
                                                    {
                                                        strikeText = strike_strikePrice_map[strike];
                                                    }
                                                    else
                                                    {
                                                        strikeText = strike.ToString();
                                                    }
                                                    quotet_data.Data3 = strikeText;
                                                    quotet_data.StrikePrice = strike;
                                                    collection.Add(quotet_data);
                                                }
                                                else
                                                {
                                                    quotet_data.Data3 = "";
                                                    quotet_data.StrikePrice = 0;
                                                    collection.Add(quotet_data);
                                                }
                                            }


                                            // A new collection replaces the grid's source instead
                                            // of editing the old one in place.
                                            data.VerticalDatagrid.ItemsSource = collection;
                                            uct_v.m_dicMonth2data[list_month[indexOfMonth]] = collection;
                                        }
                                        // Publishes this tab's month-to-rows map under its tag.
                                        dict_quoteTableVerticalDatas[uct_v.Tag.ToString()] = uct_v.m_dicMonth2data;

                                    }
                                }
                            }

                            // The BIV_SIV table is found through m_query_key, the key stored by
                            // the most recent call.
                            PART_OptionQuoteView.border_loading.Visibility = Visibility.Collapsed;
                            dict_quoteTable[m_query_key + "BIV_SIV"].SetData();
                        }
                        catch (Exception ex)
                        {
                            logger.Error(this, ex);
                        }
                        // Placed after the try/catch, so quotes are subscribed even when building
                        // the grids threw.
                        SubSymbol();
                        // Point values are read on a separate thread, but Join blocks the UI
                        // thread until it finishes. A value that is non-positive or fails to parse
                        // is stored as 1; for example, "0" or "" both become 1.
                        Thread thread_update = new Thread(new ThreadStart(() =>
                        {
                            try
                            {
                                foreach (var symbol in list_sub_symbol.ToList())
                                {
                                    Util.InstrumentInfo instrumentInfo = Util.GetInstrumentInfo(symbol);
                                    decimal pv = 0;
                                    decimal.TryParse(instrumentInfo.PointValue, out pv);
                                    if (pv <= 0)
                                    {
                                        pv = 1;
                                    }
                                    dict_pointValue[symbol] = pv;
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.Error(this, ex);
                            }
                        }));
                        thread_update.Start();
                        thread_update.Join();
                    });
                }
                catch (Exception ex)
                {
                    logger.Error(this, ex);
                }
            });
        }

        /// <summary>
        /// Subscribes under the write lock, and does nothing if the current set is already
        /// subscribed. Underlyings get quotes only; option symbols get quotes and greeks. isSubed
        /// becomes true only when at least one subscription is made, so empty lists leave it false.
        /// Positions are queried once for the distinct symbols, and working-order quantities are
        /// queried afterward. The finally block releases the lock even on the early return.
        /// </summary>
        private void SubSymbol()
        {
            try
            {
                subSymbolReaderWriterLockSlim.EnterWriteLock();
                if (isSubed)
                {
                    return;
                }
                // quoteReceived is reset before new subscriptions, so it reflects only data that
                // arrives for this set.
                quoteReceived = false;
                foreach (string id in list_underlying)
                {
                    isSubed = true;
                    quoteService.SubSymbol(id);
                    logger.Debug(this, "SubSymbol  " + id);
                }
                HashSet<string> set = new HashSet<string>();
                foreach (var symbol in list_sub_symbol.ToList())
                {
                    isSubed = true;
                    quoteService.SubSymbol(symbol);
                    quoteService.SubGreeks(symbol, "");
                    if (!set.Contains(symbol))
                    {
                        set.Add(symbol);
                    }
                }
                if (set.Count > 0)
                {
                    orderService.QueryPosition(string.Empty, string.Empty, string.Empty, set, string.Empty);
                }

                orderService.QueryWorkingOrderQty(string.Empty);
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
            finally
            {
                if (subSymbolReaderWriterLockSlim.IsWriteLockHeld)
                {
                    subSymbolReaderWriterLockSlim.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Removes quote and greek subscriptions for the current lists under the same write lock,
        /// and does nothing when nothing is subscribed. isSubed is cleared only after every call
        /// succeeds; if a call throws, the flag stays true and a later call retries.
        /// </summary>
        private void UnSubSymbol()
        {
            try
            {
                subSymbolReaderWriterLockSlim.EnterWriteLock();
                if (!isSubed)
                {
                    return;
                }
                foreach (string id in list_underlying)
                {
                    quoteService.UnSubSymbol(id);
                }
                foreach (string id in list_sub_symbol)
                {
                    quoteService.UnSubSymbol(id);
                    quoteService.UnSubGreeks(id, "");
                }
                isSubed = false;
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
            finally
            {
                if (subSymbolReaderWriterLockSlim.IsWriteLockHeld)
                {
                    subSymbolReaderWriterLockSlim.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Removes itself first so the load is replayed once. It uses the classTypeInfo stored
        /// last, which is the most recent class requested before the service became ready.
        /// </summary>
        void SymbolInfoService_ServiceReady()
        {
            symbolInfoService.ServiceReady -= SymbolInfoService_ServiceReady;
            GetSymbolClassifications(classTypeInfo);
        }
    }
}
