/*
 * Reloads the option sheet for a product selection. A background thread first cancels the previous
 * product's quote subscriptions and clears cached data. It then asks the quote API for the expiry
 * months and call symbols, and stores the results in MainControl's shared fields: the strike
 * lists, expiry dates, point values and the hot underlying. The UI thread, while the worker waits,
 * builds or reuses for every tab either horizontal tables (a five-row block per month, a column
 * per strike) or vertical ones (a grid per month, a row per strike). The worker then subscribes
 * underlyings, options and Greeks, reads point values, refreshes positions and restores order
 * windows once.
 */
using I4Framework;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using Xceed.Wpf.Toolkit;

namespace OptionSheets
{
    /// <summary>
    /// MainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MainControl : UserControl
    {
        /// <summary>
        /// Returns at once; all work runs on a new thread, so callers see the fields change later.
        /// An empty param1 reuses the last class_key. A non-empty param3 is stored as the
        /// SelectProduct app property and alert settings are reloaded before anything else.
        /// </summary>
        public void GetSymbolClassifications(string param1, string param2, string param3)
        {
            // Provisional key only; it is rebuilt below after param1 may be replaced by class_key,
            // and that rebuilt value is the prefix of every cached table key.
            string query_key = param1 + "," + param2 + "," + param3;

            // The slow API calls run here so the UI thread stays free; every UI change is sent
            // back through the Dispatcher.
            Thread trd = new Thread(new ThreadStart(() =>
            {
                try
                {
                    // With an empty param3 the current SelectProduct property and alert settings
                    // are left as they are.
                    if(param3 != "")
                    {
                        Func.SetAppCommonProperty("SelectProduct" , param3);
                        ReadAlertSetting();
                    }
                    try
                    {
                        // Cancels the previous product's subscriptions, iterating a snapshot copy
                        // of list_underlying. This step runs before ClearData and reads
                        // list_underlying, underlying_hot and list_sub_symbol as the previous load
                        // left them.
                        if (list_underlying.Count > 0)
                        {
                            foreach (string underlying in list_underlying.ToList())
                            {
                                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, underlying);
                                Func.SystemLogger(Define.LogStatus.Info, this, "UnSubSymbol  " + underlying);
                                // The hot underlying also has a user-defined UD.AEQ data quote. It
                                // is cancelled with the same Symbol, SecurityType and ExtParam
                                // that the SubQuote call later in this method uses.
                                if (underlying == underlying_hot)
                                {
                                    DataParameters dataParameters = new TCQuoteWrapperAPILib.DataParameters();
                                    dataParameters.Symbol = "UD.AEQ." + underlying_hot;
                                    dataParameters.SecurityType = (byte)TCQuoteWrapperAPILib.SecurityType.UD;
                                    dataParameters.ExtParam = "TargetSymbol=" + underlying_hot + ";IVAge=1,30,60,90;RTHV=1,10,20,30,60";
                                    QuoteAPI.UnsubQuote((short)TCQuoteWrapperAPILib.SubQuoteType.DATAUSEDEFQUOTE, dataParameters);
                                    Func.SystemLogger(Define.LogStatus.Info, this, "UnsubQuote DATA_USEDEF_QUOTE " + dataParameters.ExtParam);
                                }
                            }
                        }
                        // A hot underlying that is not among the option underlyings was subscribed
                        // on its own in the subscribe step below, so it is cancelled on its own
                        // here too.
                        if (!list_underlying.Contains(underlying_hot))
                        {
                            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, underlying_hot);

                            Func.SystemLogger(Define.LogStatus.Info, this, "UnSubSymbol  " + underlying_hot);
                            DataParameters dataParameters = new TCQuoteWrapperAPILib.DataParameters();
                            dataParameters.Symbol = "UD.AEQ." + underlying_hot;
                            dataParameters.SecurityType = (byte)TCQuoteWrapperAPILib.SecurityType.UD;
                            dataParameters.ExtParam = "TargetSymbol=" + underlying_hot + ";IVAge=1,30,60,90;RTHV=1,10,20,30,60";
                            QuoteAPI.UnsubQuote((short)TCQuoteWrapperAPILib.SubQuoteType.DATAUSEDEFQUOTE, dataParameters);
                            Func.SystemLogger(Define.LogStatus.Info, this, "UnsubQuote DATA_USEDEF_QUOTE " + dataParameters.ExtParam);
                        }
                        if (list_sub_symbol.Count > 0)
                        {
                            // Each call and put symbol has both a quote and a Greeks subscription,
                            // so both are dropped. Parallel.ForEach returns only after every
                            // symbol has been processed.
                            System.Threading.Tasks.Parallel.ForEach(list_sub_symbol, (symbol) =>
                            {
                                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                                TCoreAPI.Quote.UnSubGreeks(QuoteAPI, symbol, "");
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while cancelling is logged and loading carries on with
                        // ClearData, so the new product still loads.
                        Func.SystemLogger(Define.LogStatus.Fatal, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                    }


                    // Runs after the old subscriptions are cancelled and before any data for the
                    // new product is collected.
                    ClearData();

                    // An empty param1 falls back to the remembered class_key; if both are empty
                    // the query runs with an empty first argument.
                    if (param1 != "")
                    {
                        class_key = param1;
                    }
                    else if (class_key != "")
                    {
                        param1 = class_key;
                    }
                    query_key = param1 + "," + param2 + "," + param3;
                    needJumpToATM = true;
                    // UserControl4.self is checked for null. When it is set, its data and
                    // old_symbol are reset so it does not keep the previous product's symbol.
                    if (UserControl4.self != null)
                    {
                        UserControl4.self.ClearData(true);
                        UserControl4.self.old_symbol = "";
                    }

                    // With empty month and type arguments the API returns the month list: entries
                    // separated by '|', whose first comma field is the month name.
                    string query_str = QuoteAPI.GetSymbolClassifications(param1, param2, param3, "", "");

                    // An empty answer stops the load. The loading banner shows the Failed text,
                    // the product selector is sent "1", and the method returns before any new
                    // subscription is made.
                    if (query_str == "")
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new ThreadStart(() =>
                            {
                                try
                                {
                                    UserControl2.self.text_loading.Text = Func.GetResource("UserControlQuote.k10", "Failed").ToString();
                                    UserControl2.self.border_loading.Visibility = Visibility.Visible;
                                    Func.SendMessage(this, Define.MessageType.DLLTypeQuote, "1", "OptionSheets_EnableProductSelector");
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.Fatal, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                                }
                            }));

                        return;
                    }
                    else
                    {
                        // "0" is sent while loading continues; "1" is sent again at the end of the
                        // subscribe step.
                        Func.SendMessage(this, Define.MessageType.DLLTypeQuote, "0", "OptionSheets_EnableProductSelector");
                    }
                    foreach (var str in query_str.Split('|'))
                    {
                        // An entry without a comma still yields a month, since Split always
                        // returns at least one element.
                        string month = str.Split(',')[0];

                        // Entries starting with HOT, in any letter case, are skipped and get no
                        // month block.
                        if (!month.ToUpper().StartsWith("HOT"))
                        {
                            // list_month keeps the API order. A month's position in it is its row
                            // block index in the horizontal tables and its grid index in the
                            // vertical view.
                            list_month.Add(month);
                            dict_month_strke[month] = new List<decimal>();
                            // calls is a field and is overwritten by each month's call list.
                            calls = QuoteAPI.GetSymbolClassifications(param1, param2, param3, month, "Call");

                            // An empty call list for any month aborts the whole load the same way
                            // as an empty month list. Earlier months may already be in list_month
                            // and dict_month_strke at that point.
                            if (calls == "")
                            {
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                    new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            UserControl2.self.text_loading.Text = Func.GetResource("UserControlQuote.k10", "Failed").ToString();
                                            UserControl2.self.border_loading.Visibility = Visibility.Visible;
                                            Func.SendMessage(this, Define.MessageType.DLLTypeQuote, "1", "OptionSheets_EnableProductSelector");
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.Fatal, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                                        }
                                    }));

                                return;
                            }

                            // Split never returns an empty array, so the Length check below always
                            // holds.
                            var calls_arr = calls.Split('|');

                            // The expiry date is read only once per month, from the first call
                            // symbol. A trimmed result of eight or more characters becomes the
                            // first four, a slash, the next two, a slash and the next two. A
                            // shorter result is stored as is, and an empty one is not stored.
                            if(!dict_month_enddate.ContainsKey(month) && calls_arr.Length != 0)
                            {
                                var info = TCoreAPI.Util.GetExpirationDate(calls_arr[0].Split(',')[0]).Trim();

                                if (info.Length >= 8)
                                {
                                    info = info.Substring(0, 4) + "/" + info.Substring(4, 2) + "/" + info.Substring(6, 2);
                                }

                                if (!string.IsNullOrEmpty(info))
                                {
                                    dict_month_enddate[month] = info;
                                }
                            }

                            // Two point values are searched among this month's calls: one from a
                            // symbol without a price adjustment and one from a symbol with one.
                            // Either stays 0 if no such symbol is found.
                            var pointValue_Normal = (decimal)0;
                            var pointValue_Adj = (decimal)0;

                            foreach (var call in calls_arr)
                            {
                                // The symbol is the first comma field of each entry.
                                var symbol = call.Split(',')[0];

                                // The scan stops once both point values are known.
                                if(pointValue_Normal > 0 && pointValue_Adj > 0)
                                {
                                    break;
                                }

                                var setPRIADJ = "";

                                // Any non-empty SetPRIADJ seen here is kept in m_SetPRIADJ, so
                                // that field ends up holding the last adjusted one scanned.
                                setPRIADJ = TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ;
                                if (setPRIADJ != "")
                                {
                                    m_SetPRIADJ = setPRIADJ;
                                }
                                // PointValue is read for every scanned symbol; that symbol's
                                // SetPRIADJ decides whether it fills the normal or the adjusted
                                // value.
                                var pointValue_info = TCoreAPI.Util.GetInstrumentInfo(symbol).PointValue;

                                if(setPRIADJ == "")
                                {
                                    // decimal.TryParse writes 0 on failure, so an unparseable
                                    // point value resets the target value instead of keeping an
                                    // earlier one.
                                    decimal.TryParse(pointValue_info, out pointValue_Normal);
                                }
                                else
                                {
                                    decimal.TryParse(pointValue_info, out pointValue_Adj);
                                }
                            }

                            // Second pass: every call yields its underlying, its put, its strike
                            // key and the lookup maps used by the table builders.
                            foreach (var call in calls_arr)
                            {
                                var symbol = call.Split(',')[0];

                                var underlying = TCoreAPI.Util.GetUnderlying(symbol);
                                // list_underlying gathers each distinct underlying across all
                                // months and drives the underlying subscriptions after the UI
                                // build.
                                if (!list_underlying.Contains(underlying))
                                {
                                    list_underlying.Add(underlying);
                                }

                                

                                // The hot underlying is chosen only while underlying_hot is empty,
                                // so the first symbol that resolves one sets it for the rest of
                                // the load.
                                if (underlying_hot == "")
                                {
                                    Func.SystemLogger(Define.LogStatus.Info, this, "[GetSymbolClassifications] GetUnderlying symbol=" +symbol+ " underlying=" + underlying);
                                    // For futures, the first four dot parts plus HOT form a lookup
                                    // symbol. Its HotMonth field names the actual hot contract,
                                    // which then replaces the lookup symbol in underlying_hot.
                                    if (underlying.StartsWith("TC.F."))
                                    {
                                        var und_splits = underlying.Split('.');
                                        var hot_symbol = und_splits[0] + "." + und_splits[1] + "." + und_splits[2] + "." + und_splits[3] + "." + "HOT";
                                        underlying_hot = hot_symbol;
                                        var hotMonth = TCoreAPI.Util.GetInstrumentInfo(underlying_hot).HotMonth;
                                        underlying_hot = hotMonth;

                                        var hotMonth_split = hotMonth.Split('.');
                                        // More than four parts are needed for index 4 to exist;
                                        // otherwise HotMonth keeps its previous value.
                                        if (hotMonth_split.Length > 4)
                                        {
                                            HotMonth = hotMonth_split[4];
                                        }
                                        Func.SystemLogger(Define.LogStatus.Info, this, "[GetSymbolClassifications] GetUnderlying 1 symbol=" + symbol + " underlying_hot=" + underlying);
                                    }
                                    else if (underlying.StartsWith("TC.S."))
                                    {
                                        // Stock underlyings are used directly as the hot
                                        // underlying; HotMonth still comes from that instrument's
                                        // HotMonth field.
                                        underlying_hot = underlying;

                                        var hotMonth_split = TCoreAPI.Util.GetInstrumentInfo(underlying_hot).HotMonth.Split('.');
                                        if (hotMonth_split.Length > 4)
                                        {
                                            HotMonth = hotMonth_split[4];
                                        }
                                        Func.SystemLogger(Define.LogStatus.Info, this, "[GetSymbolClassifications] GetUnderlying 2 symbol=" + symbol + " underlying_hot=" + underlying);
                                    }

                                    // This is also sent when neither prefix matched. In that case
                                    // underlying_hot is still empty, so the block runs again for
                                    // the next symbol.
                                    Func.SendMessage(this, Define.MessageType.DLLTypeQuote, underlying_hot, "OptionSheets_ChangeUnderlyingHot");
                                }
                                
                                // Each call also registers its put by swapping .C. for .P.; both
                                // symbols are later subscribed with Greeks and get point values.
                                list_sub_symbol.Add(symbol);
                                list_sub_symbol.Add(symbol.Replace(".C.", ".P."));
                                // The strike text is every dot part from index 6 onward, joined
                                // again with dots. For example, parts a.b.c.d.e.f.17.5 give
                                // "17.5". A symbol with six or fewer parts gives an empty strike,
                                // which parses to 0.
                                var tmp_splits = symbol.Split('.');
                                var strikePrice = "";
                                for (int i = 6; i < tmp_splits.Length; i++)
                                {
                                    if (strikePrice != "")
                                    {
                                        strikePrice += ".";
                                    }
                                    strikePrice += tmp_splits[i];
                                }

                                // Price-adjusted strikes get a slightly shifted decimal key, so
                                // they sort next to an unadjusted strike of the same number but
                                // stay separate from it in list_strike.
                                var setPRIADJ = TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ;

                                if(setPRIADJ != "")
                                {
                                    decimal value = 0;
                                    decimal.TryParse(strikePrice, out value);

                                    decimal tmpValue = value;

                                    // When both point values are known, the strike is scaled by
                                    // Adj/Normal, rounded to the underlying's tick decimals, then
                                    // scaled back. Example: value 10.123, Adj 1050, Normal 1000,
                                    // tick 0.01 (two decimals): 10.123 × 1.05 = 10.62915, rounded
                                    // to 10.63, times 1000/1050 gives about 10.1238.
                                    if (pointValue_Normal > 0 && pointValue_Adj > 0)
                                    {
                                        int roundDecimalCount = 0;
                                        var ticks = TCoreAPI.Util.GetInstrumentInfo(underlying).TickSize;
                                        // The decimal count is the number of characters after the
                                        // dot. A tick with no dot, or one starting with the dot,
                                        // keeps 0 decimals.
                                        if (ticks.IndexOf('.') > 0)
                                        {
                                            ticks = ticks.Substring(ticks.IndexOf('.') + 1);
                                            roundDecimalCount = ticks.Length;
                                        }
                                        tmpValue = Math.Round(value * pointValue_Adj / pointValue_Normal, roundDecimalCount, MidpointRounding.AwayFromZero) * pointValue_Normal / pointValue_Adj;
                                    }
                                    else
                                    {
                                        // Without both point values, the key is raised by a
                                        // twentieth of the tick size, or by 0.00005 if the tick
                                        // does not parse. Example: strike 100 with tick 0.05 gives
                                        // key 100.0025.
                                        var ticks = TCoreAPI.Util.GetInstrumentInfo(underlying).TickSize;

                                        decimal tickValue;

                                        if (decimal.TryParse(ticks, out tickValue))
                                        {
                                            tmpValue += tickValue / 20;
                                        }
                                        else
                                        {
                                            tmpValue += (decimal)0.00005;
                                        }
                                    }

                                    // A decimal plus a string concatenates, so the display text is
                                    // the raw strike followed by the SetPRIADJ text.
                                    strike_strikePrice_map[tmpValue] = value + setPRIADJ;
                                    if (!list_strike.Contains(tmpValue))
                                    {
                                        list_strike.Add(tmpValue);
                                    }
                                    // Indexes dict_month_strke[month] directly; that entry was
                                    // created for this month before the call query.
                                    if (!dict_month_strke[month].Contains(tmpValue))
                                    {
                                        dict_month_strke[month].Add(tmpValue);
                                    }
                                    // The product type is the first four dot parts. It is keyed by
                                    // the fifth part plus the strike key, and here that is the
                                    // shifted key.
                                    if (tmp_splits.Length >= 4)
                                    {
                                        string productType = tmp_splits[0] + "." + tmp_splits[1] + "." + tmp_splits[2]
                                                             + "." + tmp_splits[3];
                                        dict_month_strike_productType[tmp_splits[4] + "." + tmpValue] = productType;
                                    }

                                    // Maps the raw strike text plus its suffix back to the shifted
                                    // key, so a strike string can be turned into the key used by
                                    // the tables.
                                    dict_strikeString_to_strikeDecimal[strikePrice + setPRIADJ] = tmpValue;
                                }
                                else
                                {
                                    // Unadjusted strikes use the parsed value itself as key and
                                    // add nothing to strike_strikePrice_map, so the tables show
                                    // strike.ToString().
                                    decimal value = 0;
                                    decimal.TryParse(strikePrice, out value);

                                    if (!list_strike.Contains(value))
                                    {
                                        list_strike.Add(value);
                                    }
                                    if (dict_month_strke.ContainsKey(month) && !dict_month_strke[month].Contains(value))
                                    {
                                        dict_month_strke[month].Add(value);
                                    }

                                    if (tmp_splits.Length >= 4)
                                    {
                                        string productType = tmp_splits[0] + "." + tmp_splits[1] + "." + tmp_splits[2]
                                                             + "." + tmp_splits[3];
                                        dict_month_strike_productType[tmp_splits[4] + "." + value] = productType;
                                    }

                                    dict_strikeString_to_strikeDecimal[strikePrice] = value;
                                }
                                
                            }
                        }
                    }

                    // Announced once all months are parsed and before the tables are rebuilt.
                    Func.SendMessage(this, Define.MessageType.DLLTypeQuote, null, "OptionSheets_ChangeProduct");


                    // Read on the worker here and read again on the UI thread at build time.
                    isVertical = Func.GetAppCommonProperty("OptionSheet_isVertical", "0").ToString();

                    // list_strike is the union of all months' strikes. After sorting, a strike's
                    // index is its column (horizontal) or row (vertical) in every month, so months
                    // line up even where one lacks a strike.
                    list_strike.Sort();

                    foreach (var month in dict_month_strke.Keys)
                    {
                        dict_month_strke[month].Sort();
                    }

                    // Builds the tables on the UI thread. Wait blocks the worker until that build
                    // has run, so subscriptions and point value lookups start only after the
                    // tables exist.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new ThreadStart(() =>
                        {
                            try
                            {
                                // A cached table whose key starts with query_key means this
                                // classification was shown before. Its rows and columns are then
                                // reused untouched and only put back into the tabs.
                                var isFirstLoad = true;
                                foreach (var key in dict_quoteTable.Keys)
                                {
                                    if (key.StartsWith(query_key))
                                    {
                                        isFirstLoad = false;
                                        break;
                                    }
                                }

                                isVertical = Func.GetAppCommonProperty("OptionSheet_isVertical", "0").ToString();
                                // "0" selects the horizontal layout: months stacked as row blocks,
                                // strikes as columns.
                                if (isVertical == "0")
                                {
                                    foreach (var month in list_month.ToList())
                                    {
                                        // The month's position in list_month, used below for its
                                        // row block index.
                                        int iMonth = list_month.IndexOf(month);
                                        foreach (TabItem t in UserControl2.self.tabControl.Items)
                                        {
                                            UserControlQuoteTable quotetable = null;
                                            var quoteTableKey = t.Tag.ToString();

                                            // Tables are cached under query_key plus the tab tag.
                                            // A reused table's rows are also recorded in
                                            // dict_quoteTableDatas under the tab tag.
                                            if (dict_quoteTable.ContainsKey(query_key + quoteTableKey))
                                            {
                                                quotetable = dict_quoteTable[query_key + quoteTableKey];
                                                dict_quoteTableDatas[quoteTableKey] = quotetable.datas;
                                            }
                                            else
                                            {
                                                // A new table's Tag is the tab tag, which later
                                                // selects its row titles.
                                                quotetable = new UserControlQuoteTable(quoteTableKey);
                                                quotetable.Tag = quoteTableKey;
                                                dict_quoteTable[query_key + quoteTableKey] = quotetable;
                                            }

                                            t.Content = quotetable;

                                            if (isFirstLoad)
                                            {
                                                // Column 0 holds row titles, so the grid needs one
                                                // column per strike plus one. Each added column
                                                // starts at zero width, binds to Data<n> and uses
                                                // the DataCellStyle<n> resource, where n is its
                                                // index. Example: 12 strikes and 1 existing column
                                                // add columns 1 to 12, bound to Data1 through
                                                // Data12.
                                                while (list_strike.Count + 1 > quotetable.dataGrid.Columns.Count)
                                                {
                                                    try
                                                    {
                                                        DataGridTextColumn txt_col = new DataGridTextColumn();
                                                        txt_col.Width = 0;
                                                        txt_col.MinWidth = 0;
                                                        var count = quotetable.dataGrid.Columns.Count;
                                                        var bind = new Binding("Data" + count);
                                                        txt_col.Binding = bind;
                                                        var style = quotetable.Resources["DataCellStyle" + count] as Style;
                                                        txt_col.CellStyle = style;
                                                        quotetable.dataGrid.Columns.Add(txt_col);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Func.SystemLogger(Define.LogStatus.Fatal, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                                                    }
                                                }

                                                // Extra columns left from a longer earlier strike
                                                // list are removed from the end.
                                                while (quotetable.dataGrid.Columns.Count > list_strike.Count + 1)
                                                {
                                                    quotetable.dataGrid.Columns.Remove(quotetable.dataGrid.Columns.Last());
                                                }

                                                // Each strike column is reset to zero width before
                                                // going back to Auto with a 60 minimum, so its auto
                                                // size is measured again from the new content.
                                                for (int column = 1; column <= list_strike.Count; column++)
                                                {
                                                    if (column <= quotetable.dataGrid.Columns.Count - 1)
                                                    {
                                                        quotetable.dataGrid.Columns[column].Width = new DataGridLength(0);
                                                        quotetable.dataGrid.Columns[column].MinWidth = 0;
                                                        quotetable.dataGrid.Columns[column].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                                                        quotetable.dataGrid.Columns[column].MinWidth = 60;
                                                    }
                                                }

                                                var call1 = "";
                                                var call2 = "";
                                                var put1 = "";
                                                var put2 = "";
                                                // The table's tag picks the four row titles: price
                                                // and IV, long and short position, or buy and sell
                                                // for any other tag.
                                                var typeV = quotetable.Tag.ToString();

                                                if (typeV == "TradingPrice_IV")
                                                {
                                                    call1 = Func.GetResource("UserControlQuote.k06", "Trading Price").ToString() + " Call";
                                                    call2 = Func.GetResource("UserControlQuote.k07", "IV").ToString() + " Call";
                                                    put1 = Func.GetResource("UserControlQuote.k06", "Trading Price").ToString() + " Put";
                                                    put2 = Func.GetResource("UserControlQuote.k07", "IV").ToString() + " Put";
                                                }
                                                else if (typeV == "Position")
                                                {
                                                    call1 = Func.GetResource("UserControlQuote.k08", "Long").ToString() + " Call";
                                                    call2 = Func.GetResource("UserControlQuote.k09", "Short").ToString() + " Call";
                                                    put1 = Func.GetResource("UserControlQuote.k08", "Long").ToString() + " Put";
                                                    put2 = Func.GetResource("UserControlQuote.k09", "Short").ToString() + " Put";
                                                }
                                                else
                                                {
                                                    call1 = Func.GetResource("UserControlQuote.k01", "Buy Call").ToString();
                                                    call2 = Func.GetResource("UserControlQuote.k02", "Sell Call").ToString();
                                                    put1 = Func.GetResource("UserControlQuote.k03", "Buy Put").ToString();
                                                    put2 = Func.GetResource("UserControlQuote.k04", "Sell Put").ToString();
                                                }

                                                // Each month adds five rows in this order: header,
                                                // call1, call2, put1, put2. The header carries the
                                                // strike labels and the expiry date when known, so a
                                                // month's rows sit at month index × 5 plus 0 to 4.
                                                QuoteTableData datas_quotetable = new QuoteTableData();
                                                datas_quotetable.Title = month;
                                                datas_quotetable.Month = month;
                                                quotetable.datas.Add(datas_quotetable);
                                                datas_quotetable.ExpandarVisibility = Visibility.Visible;

                                                if(dict_month_enddate.ContainsKey(month))
                                                {
                                                    datas_quotetable.EndDate = dict_month_enddate[month];
                                                }

                                                datas_quotetable = new QuoteTableData();
                                                datas_quotetable.Title = call1;
                                                datas_quotetable.Month = month;
                                                quotetable.datas.Add(datas_quotetable);
                                                datas_quotetable = new QuoteTableData();
                                                datas_quotetable.Title = call2;
                                                datas_quotetable.Month = month;
                                                quotetable.datas.Add(datas_quotetable);

                                                datas_quotetable = new QuoteTableData();
                                                datas_quotetable.Title = put1;
                                                datas_quotetable.Month = month;
                                                quotetable.datas.Add(datas_quotetable);
                                                datas_quotetable = new QuoteTableData();
                                                datas_quotetable.Title = put2;
                                                datas_quotetable.Month = month;
                                                quotetable.datas.Add(datas_quotetable);
                                            }
                                        }

                                        // Still inside the month loop, so the header row of each
                                        // month gets its strike labels on every tab.
                                        if (isFirstLoad)
                                        {
                                            foreach (var strike in list_strike)
                                            {
                                                // Strikes in list_strike are distinct, so IndexOf
                                                // gives each one a single data column index.
                                                int iStrike = list_strike.IndexOf(strike);
                                                foreach (TabItem t in UserControl2.self.tabControl.Items)
                                                {
                                                    UserControlQuoteTable quotetable = null;
                                                    var quoteTableKey = t.Tag.ToString();
                                                    if (dict_quoteTable.ContainsKey(query_key + quoteTableKey))
                                                    {
                                                        // update the control
                                                        quotetable = dict_quoteTable[query_key + quoteTableKey];
                                                    }

                                                    if (quotetable != null)
                                                    {
                                                        // Header row of this month's block; for example, the
                                                        // third month (iMonth 2) uses row 10.
                                                        int qtt_iRow = iMonth * 5;
                                                        // All 50 color slots of the header row get the base
                                                        // color, whatever the strike count.
                                                        for (int column = 0; column < 50; column++)
                                                        {
                                                            quotetable.datas[qtt_iRow].SetColor(column, (byte)Define.QuoteColor.Base);
                                                        }

                                                        quotetable.datas[qtt_iRow].RowColor = (byte)Define.QuoteColor.MonthRow;
                                                        quotetable.datas[qtt_iRow].DataAlign = HorizontalAlignment.Center;

                                                        // Strikes this month does not have stay blank in its
                                                        // header. Adjusted strikes show their mapped text;
                                                        // others show their decimal value.
                                                        if (dict_month_strke[month].Contains(strike))
                                                        {
                                                            string value2show = "";
                                                            if (strike_strikePrice_map.ContainsKey(strike))
                                                            {
                                                                value2show = strike_strikePrice_map[strike];
                                                            }
                                                            else
                                                            {
                                                                value2show = strike.ToString();
                                                            }
                                                            quotetable.datas[qtt_iRow].SetData(iStrike, value2show);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Written to the trace output when no table is
                                                        // cached for this tab under query_key.
                                                        Trace.WriteLine("null");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Vertical layout: one DataGridForVertical per month in each
                                    // tab, one row per strike. The month-to-grid and month-to-ATM
                                    // maps are rebuilt from scratch.
                                    dic_Month2DGFV.Clear();
                                    dic_Month2ATM.Clear();

                                    foreach (TabItem tabItem in UserControl2.self.tabControl.Items)
                                    {
                                        UserControlQuoteTableVertical userControlQuoteTableVertical = null;
                                        // A tab without content gets a new vertical control tagged
                                        // with the tab tag. Existing content is used only if it is
                                        // a vertical control; otherwise the tab is skipped.
                                        if (tabItem.Content == null)
                                        {
                                            userControlQuoteTableVertical = new UserControlQuoteTableVertical();
                                            userControlQuoteTableVertical.Tag = tabItem.Tag.ToString();
                                            tabItem.Content = userControlQuoteTableVertical;
                                        }
                                        else
                                        {
                                            userControlQuoteTableVertical = tabItem.Content as UserControlQuoteTableVertical;
                                        }

                                        if (userControlQuoteTableVertical != null)
                                        {
                                            // Grids are added until there is one per month; the +1
                                            // on both sides cancels out.
                                            while (list_month.Count + 1 > userControlQuoteTableVertical.UserControlQuoteTableVertical_Panel.Children.Count + 1)
                                            {
                                                try
                                                {
                                                    var call1 = "";
                                                    var call2 = "";
                                                    var put1 = "";
                                                    var put2 = "";
                                                    var typeV = userControlQuoteTableVertical.Tag.ToString();

                                                    if (typeV == "TradingPrice_IV")
                                                    {
                                                        call1 = Func.GetResource("UserControlQuote.k06", "Trading Price").ToString() + " Call";
                                                        call2 = Func.GetResource("UserControlQuote.k07", "IV").ToString() + " Call";
                                                        put1 = Func.GetResource("UserControlQuote.k06", "Trading Price").ToString() + " Put";
                                                        put2 = Func.GetResource("UserControlQuote.k07", "IV").ToString() + " Put";
                                                    }
                                                    else if (typeV == "Position")
                                                    {
                                                        call1 = Func.GetResource("UserControlQuote.k08", "Long").ToString() + " Call";
                                                        call2 = Func.GetResource("UserControlQuote.k09", "Short").ToString() + " Call";
                                                        put1 = Func.GetResource("UserControlQuote.k08", "Long").ToString() + " Put";
                                                        put2 = Func.GetResource("UserControlQuote.k09", "Short").ToString() + " Put";
                                                    }
                                                    else
                                                    {
                                                        call1 = Func.GetResource("UserControlQuote.k01", "Buy Call").ToString();
                                                        call2 = Func.GetResource("UserControlQuote.k02", "Sell Call").ToString();
                                                        put1 = Func.GetResource("UserControlQuote.k03", "Buy Put").ToString();
                                                        put2 = Func.GetResource("UserControlQuote.k04", "Sell Put").ToString();
                                                    }

                                                    DataGridForVertical DataGridForVertical_VerticalQuoteTable = new DataGridForVertical();
                                                    // Column 2 keeps its header; it shows the strike
                                                    // through Data3. Columns 0 and 1 take the call
                                                    // titles, columns 3 and 4 the put titles.
                                                    DataGridForVertical_VerticalQuoteTable.VerticalDatagrid.Columns[0].Header = call1;
                                                    DataGridForVertical_VerticalQuoteTable.VerticalDatagrid.Columns[1].Header = call2;
                                                    DataGridForVertical_VerticalQuoteTable.VerticalDatagrid.Columns[3].Header = put1;
                                                    DataGridForVertical_VerticalQuoteTable.VerticalDatagrid.Columns[4].Header = put2;

                                                    // add mouse DataGridForVertical_VerticalQuoteTable.VerticalDatagrid
                                                    DataGridForVertical_VerticalQuoteTable.VerticalDatagrid.SelectedCellsChanged += userControlQuoteTableVertical.DataGrid_SelectedCellsChanged;
                                                    // Handlers are attached only when a grid is created,
                                                    // so a reused grid keeps the handlers it got then.
                                                    DataGridForVertical_VerticalQuoteTable.VerticalDatagrid.MouseLeftButtonUp += userControlQuoteTableVertical.DataGrid_MouseLeftButtonUp;
                                                    DataGridForVertical_VerticalQuoteTable.VerticalDatagrid.MouseDoubleClick += userControlQuoteTableVertical.DataGrid_MouseDoubleClick;
                                                    DataGridForVertical_VerticalQuoteTable.VerticalDatagrid.PreviewKeyDown += userControlQuoteTableVertical.DataGrid_PreviewKeyDown;

                                                    // add control to UserControlQuoteTableVertical_Panel
                                                    userControlQuoteTableVertical.UserControlQuoteTableVertical_Panel.Children.Add(DataGridForVertical_VerticalQuoteTable);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.Fatal, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                                                }
                                            }

                                            // Grids beyond the month count are removed from the
                                            // end.
                                            while (userControlQuoteTableVertical.UserControlQuoteTableVertical_Panel.Children.Count > list_month.Count)
                                            {
                                                userControlQuoteTableVertical.UserControlQuoteTableVertical_Panel.Children.Remove(userControlQuoteTableVertical.UserControlQuoteTableVertical_Panel.Children[userControlQuoteTableVertical.UserControlQuoteTableVertical_Panel.Children.Count - 1]);
                                            }

                                            // The month-to-rows map is rebuilt from the current
                                            // months only.
                                            userControlQuoteTableVertical.m_dicMonth2data.Clear();

                                            foreach (var month in list_month.ToList())
                                            {
                                                int iMonth = list_month.IndexOf(month);
                                                // The grid index equals the month's index in
                                                // list_month; the loops above made the grid count
                                                // equal the month count.
                                                var DataGridForVertical_VerticalQuoteTable = userControlQuoteTableVertical.UserControlQuoteTableVertical_Panel.Children[iMonth] as DataGridForVertical;

                                                // dic_Month2DGFV collects, for each month, that
                                                // month's grid from every tab.
                                                if (!dic_Month2DGFV.ContainsKey(month))
                                                {
                                                    dic_Month2DGFV[month] = new List<DataGridForVertical>();
                                                }
                                                dic_Month2DGFV[month].Add(DataGridForVertical_VerticalQuoteTable);

                                                DataGridForVertical_VerticalQuoteTable.VerticalDatagrid.Tag = month;
                                                DataGridForVertical_VerticalQuoteTable.m_qtvd.Month = month;
                                                if (dict_month_enddate.ContainsKey(month))
                                                {
                                                    DataGridForVertical_VerticalQuoteTable.m_qtvd.EndDate = dict_month_enddate[month];
                                                }
                                                DataGridForVertical_VerticalQuoteTable.m_qtvd.ClearIV();

                                                // Each grid gets a new collection with one row per
                                                // entry of list_strike, so row i is the same strike
                                                // in every month's grid.
                                                System.Collections.ObjectModel.ObservableCollection<QuoteTableVerticalData> tmp_collection = new System.Collections.ObjectModel.ObservableCollection<QuoteTableVerticalData>();
                                                foreach (var strike in list_strike)
                                                {
                                                    int iStrike = list_strike.IndexOf(strike);

                                                    QuoteTableVerticalData qtvd = new QuoteTableVerticalData();
                                                    // Column 2, the strike column, gets the base color
                                                    // on every row.
                                                    qtvd.SetColor(2, (byte)Define.QuoteColor.Base);

                                                    // A strike the month lacks becomes a placeholder row
                                                    // with blank text and StrikePrice 0, which keeps the
                                                    // rows aligned across months.
                                                    if (dict_month_strke[month].Contains(strike))
                                                    {
                                                        string value2show = "";
                                                        if (strike_strikePrice_map.ContainsKey(strike))
                                                        {
                                                            value2show = strike_strikePrice_map[strike];
                                                        }
                                                        else
                                                        {
                                                            value2show = strike.ToString();
                                                        }
                                                        // Data3 is the shown text; StrikePrice holds the
                                                        // decimal key.
                                                        qtvd.Data3 = value2show;
                                                        qtvd.StrikePrice = strike;
                                                        tmp_collection.Add(qtvd);
                                                    }
                                                    else
                                                    {
                                                        qtvd.Data3 = "";
                                                        qtvd.StrikePrice = 0;
                                                        tmp_collection.Add(qtvd);
                                                    }
                                                }

                                                DataGridForVertical_VerticalQuoteTable.VerticalDatagrid.ItemsSource = tmp_collection;

                                                userControlQuoteTableVertical.m_dicMonth2data[list_month[iMonth]] = tmp_collection;
                                            }

                                            // Stores this tab's month-to-rows map under the tab
                                            // tag.
                                            dict_quoteTableVerticalDatas[userControlQuoteTableVertical.Tag.ToString()] = userControlQuoteTableVertical.m_dicMonth2data;
                                        }
                                    }
                                }

                                // The loading banner is hidden only when the build succeeds; an
                                // exception leaves it visible and is logged.
                                UserControl2.self.border_loading.Visibility = Visibility.Collapsed;
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.Fatal, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                            }
                        })).Wait();



                    // Subscriptions run on a thread that is joined at once, so they finish before
                    // point values are read. The product selector gets "1" only at the end of this
                    // step.
                    Thread trd2 = new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            // Mirrors the cancel step in the same order. First each underlying,
                            // with the UD.AEQ data quote for the hot one, then the hot underlying
                            // alone if it is not in the list, then every call and put with Greeks.
                            foreach (var underlying in list_underlying)
                            {
                                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, underlying);
                                Func.SystemLogger(Define.LogStatus.Info, this, "SubSymbol  " + underlying);
                                if (underlying == underlying_hot)
                                {
                                    DataParameters dataParameters = new TCQuoteWrapperAPILib.DataParameters();
                                    dataParameters.Symbol = "UD.AEQ." + underlying_hot;
                                    dataParameters.SecurityType = (byte)TCQuoteWrapperAPILib.SecurityType.UD;
                                    dataParameters.ExtParam = "TargetSymbol=" + underlying_hot + ";IVAge=1,30,60,90;RTHV=1,10,20,30,60";
                                    QuoteAPI.SubQuote((short)TCQuoteWrapperAPILib.SubQuoteType.DATAUSEDEFQUOTE, dataParameters);
                                    Func.SystemLogger(Define.LogStatus.Info, this, "SubQuote DATA_USEDEF_QUOTE " + dataParameters.ExtParam);
                                }
                            }


                            if (!list_underlying.Contains(underlying_hot))
                            {
                                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, underlying_hot);

                                Func.SystemLogger(Define.LogStatus.Info, this, "SubSymbol  " + underlying_hot);
                                DataParameters dataParameters = new TCQuoteWrapperAPILib.DataParameters();
                                dataParameters.Symbol = "UD.AEQ." + underlying_hot;
                                dataParameters.SecurityType = (byte)TCQuoteWrapperAPILib.SecurityType.UD;
                                dataParameters.ExtParam = "TargetSymbol=" + underlying_hot + ";IVAge=1,30,60,90;RTHV=1,10,20,30,60";
                                QuoteAPI.SubQuote((short)TCQuoteWrapperAPILib.SubQuoteType.DATAUSEDEFQUOTE, dataParameters);
                                Func.SystemLogger(Define.LogStatus.Info, this, "SubQuote DATA_USEDEF_QUOTE " + dataParameters.ExtParam);
                            }

                            foreach (var symbol in list_sub_symbol.ToList())
                            {
                                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, symbol);
                                TCoreAPI.Quote.SubGreeks(QuoteAPI, symbol, "");
                            }

                            Func.SendMessage(this, Define.MessageType.DLLTypeQuote, "1", "OptionSheets_EnableProductSelector");
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Fatal, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }
                    }));

                    trd2.Start();

                    trd2.Join();



                    // Reads a point value for every call and put symbol. An unparseable, zero or
                    // negative value is stored as 1, so every stored value is positive.
                    Thread trd3 = new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            foreach (var symbol in list_sub_symbol.ToList())
                            {

                                var item = TCoreAPI.Util.GetInstrumentInfo(symbol);

                                decimal value = 0;
                                decimal.TryParse(item.PointValue, out value);

                                if (value <= 0)
                                {
                                    value = 1;
                                }

                                dict_pointValue[symbol] = value;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Fatal, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }

                    }));

                    trd3.Start();

                    trd3.Join();

                    // Runs only after the tables, subscriptions and point values are in place.
                    UpdatePositionData();

                    // Order windows are restored only on the first load that gets this far; the
                    // flag is cleared first so later reloads skip it.
                    if (isFirstRestoreOrderWin)
                    {
                        isFirstRestoreOrderWin = false;
                        RestoreOrderWindow();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions not caught by the inner handlers are logged here and end this
                    // load.
                    Func.SystemLogger(Define.LogStatus.Fatal, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }));
            // Starts the worker and returns without waiting for it.
            trd.Start();
        }
    }
}
