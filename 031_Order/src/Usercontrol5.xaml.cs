/*
 * Shows position rows from the shared Common.positionDatas2 collection in a DataGrid through a
 * static ListCollectionView, and keeps their quote fields current from a quote API. On its first
 * Loaded event the control installs a filter, and while the shared QuoteAPI is still null it
 * starts a background thread running ConnectQuoteAPI. The filter predicate decides which rows are
 * visible by account group and expansion state. For each row it admits, it subscribes the row's
 * symbol once, recording it in the static m_subSymbolList, or else copies quote fields from a
 * sibling row. Quote callbacks turn raw long prices into display strings and colour codes on every
 * row with a matching symbol, while framework messages re-apply the filter, refresh the view or
 * change font size and row height.
 */
using I4Framework;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TCQuoteWrapperAPILib;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using TCoreAPI;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows.Automation.Peers;
using System.Windows.Threading;
using System.Linq;
using FastOrderBox;
using static I4Framework.Define;

namespace Order
{
    public partial class UserControl5 : UserControl
    {
        /// <summary>
        /// Static, so every instance of the control shares one connection; Loaded uses its null
        /// state to decide whether to start ConnectQuoteAPI on a new thread.
        /// </summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null;
        /// <summary>
        /// Static view over the shared position collection; sorting, grouping (SetGroup) and
        /// filtering (SetFilter) are all set on this one view, so every instance of the control
        /// sees the same ones.
        /// </summary>
        public static ListCollectionView view = new ListCollectionView(Common.positionDatas2);
        /// <summary>
        /// Symbols already subscribed through the filter; the filter checks it so each symbol is
        /// subscribed once, and a second row with a known symbol gets its quote from SetQuoteData
        /// instead.
        /// </summary>
        public static List<string> m_subSymbolList = new List<string>();

        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree, so this flag limits
        /// reading TargetSymbolList and installing the filter to the first time.
        /// </summary>
        private bool isFirstLoad = true;

        /// <summary>
        /// UIDs of parent rows the user has expanded; the filter shows a detail row only when its
        /// UID is listed here.
        /// </summary>
        List<string> list_expand_group = new List<string>();

        public UserControl5()
        {
            InitializeComponent();
            // Rows sort by Account ascending, then StrategyNo and UID descending, then Symbol and
            // LongShort ascending; each key only breaks ties left by the ones before it.
            view.SortDescriptions.Add(new SortDescription("Account", ListSortDirection.Ascending));
            view.SortDescriptions.Add(new SortDescription("StrategyNo", ListSortDirection.Descending));
            view.SortDescriptions.Add(new SortDescription("UID", ListSortDirection.Descending));
            view.SortDescriptions.Add(new SortDescription("Symbol", ListSortDirection.Ascending));
            view.SortDescriptions.Add(new SortDescription("LongShort", ListSortDirection.Ascending));


            this.Loaded += UserControl5_Loaded;

            int fontsize = 14;
            int rowheight = 30;

            // int.TryParse writes 0 to the out value when parsing fails, so a setting like "abc"
            // yields 0 here and the check below puts the default back.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString() , out fontsize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString() , out rowheight);

            // Zero or negative settings fall back to 14 and 30, so a bad value never makes the
            // text or rows vanish.
            if (fontsize <= 0) fontsize = 14;
            if (rowheight <= 0) rowheight = 30;
            myDataGrid.FontSize = fontsize;
            myDataGrid.RowHeight = rowheight;

            myDataGrid.ContextMenu = CreateContentMenu();

            // The three group names registered here are the ones OnFrameworkMessageEx compares
            // against; a message from any other group is ignored there.
            Func.RegisterMessage(this, "OrderManager_SetFilter", false);
            Func.RegisterMessage(this, "OrderManager_RefreshPositionData", false);
            Func.RegisterMessage(this, "OrderManager_SizeChange", false);
        }

        #region 點右鍵時顯示的菜單
        /// <summary>
        /// Builds a menu with a single Column Setting item whose Tag is 2, the value subitem_Click
        /// dispatches on.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu conMenu = new ContextMenu();
            try
            {
                ImageSource MOreIconIMG;
                System.Windows.Controls.Image MOreIcon_IMG;
                MenuItem submenu;

                submenu = new MenuItem();
                submenu.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                submenu.Tag = 2;
                submenu.FontSize = 14;
                submenu.Click += new RoutedEventHandler(subitem_Click);
                // The item is added to the menu only after its icon loads; if loading the image
                // throws, the error is logged and an empty menu is returned.
                MOreIconIMG = Func.GetImageFromFile(this, (I4Framework.Prop.AppDictionariesAPath + "Images/tool.png"), System.Drawing.Imaging.ImageFormat.Png, true);
                MOreIcon_IMG = new System.Windows.Controls.Image();
                MOreIcon_IMG.Source = MOreIconIMG;
                MOreIcon_IMG.Height = 18;
                MOreIcon_IMG.Width = 18;
                submenu.Icon = MOreIcon_IMG;
                conMenu.Items.Add(submenu);
            }
            catch (Exception eee)
            {
                Func.SystemLogger(LogStatus.INFO, this, eee.Message + Environment.NewLine + eee.StackTrace);
            }
            return conMenu;
        }
        // 右鍵選單項目點擊
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = sender as MenuItem;
                // Tag 2 marks the column-setting item; a menu item with any other tag does
                // nothing, and a missing or non-numeric Tag throws and is logged.
                int tag = int.Parse(menuItem.Tag.ToString());
                if (tag == 2)                         // 表格設定
                {
                    Point v = Mouse.GetPosition(menuItem);
                    Point point = menuItem.PointToScreen(v);
                    ShowSettingWindow(point);
                }
            }
            catch (Exception eee)
            {
                Func.SystemLogger(LogStatus.INFO, this, eee.Message + Environment.NewLine + eee.StackTrace);
            }
        }


        // 顯示表格設定視窗
        private void ShowSettingWindow(Point point)
        {
            try
            {
                // The setting window receives this control and is shown modally, so this call
                // returns only when the user closes it.
                ColumnSettingWindow columnSetting = new ColumnSettingWindow(this);
                columnSetting.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                columnSetting.ShowDialog();
            }
            catch (Exception eee)
            {
                Func.SystemLogger(LogStatus.INFO, this, eee.Message + Environment.NewLine + eee.StackTrace);
            }
        }
        #endregion

        #region 載入時設定篩選與連線
        private void UserControl5_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing the flag before SetFilter means a second Loaded event skips filter
                // setup even if SetFilter throws.
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    string symbol = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    SetFilter(symbol);
                }

                // The connection runs on its own thread so the UI thread is not held while
                // ConnectQuoteAPI works; once QuoteAPI is set, later Loaded events skip this.
                if (QuoteAPI == null)
                {
                    Thread connectThread = new Thread(ConnectQuoteAPI);
                    connectThread.Start();
                }
            }
            catch (Exception eee)
            {
                Func.SystemLogger(LogStatus.INFO, this, eee.Message + Environment.NewLine + eee.StackTrace);
            }
        }
        #endregion

        #region QuoteAPI
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }

        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                // DataType 6 carries greeks and is only handled for SecurityType 3, where it fills
                // the Theory column; DataType 1 carries the quote snapshot handled below, and all
                // other types are ignored.
                if (DataType == 6)
                {
                    if (SecurityType == 3)
                    {
                        OptionGreeks greeks = (OptionGreeks)QuoteData;
                        // TheoVal is a fixed-point value scaled by 10^10, with long.MinValue
                        // meaning no value; for example 1234560000000 becomes 123.456, and a
                        // missing value leaves theo empty so no row is touched.
                        string theo = (greeks.TheoVal == long.MinValue) ? "" : ((decimal)greeks.TheoVal / 10000000000m).ToString();
                        if (theo != "")
                        {
                            TCoreAPI.Util.InstrumentInfo instrument = TCoreAPI.Util.GetInstrumentInfo(greeks.Symbol);
                            double ticksize = 0;
                            int decimalplaces = -1;
                            // The tick size sets how many decimals to show: "0.05" parses to 0.05,
                            // whose text has its '.' at index 1 and length 4, giving 4 - 1 - 1 = 2
                            // places; "1" has no '.' and gives 0; unparseable text also gives 0.
                            if (Double.TryParse(instrument.TickSize, out ticksize))
                            {
                                string tickText = ticksize.ToString();
                                if (tickText.IndexOf('.') > 0)
                                {
                                    //1.1234
                                    decimalplaces = tickText.Length - tickText.IndexOf('.') - 1;
                                }
                                else
                                {
                                    decimalplaces = 0;
                                }
                            }
                            else
                            {
                                decimalplaces = 0;
                            }

                            // Continuing the example, 123.456 rounded to 2 places away from zero
                            // is 123.46 and is formatted with F2 as "123.46"; with 0 places it
                            // would be "123".
                            theo = string.Format("{0:F" + decimalplaces + "}", Math.Round(decimal.Parse(theo), decimalplaces, MidpointRounding.AwayFromZero));


                            // Every row holding this option symbol gets the value, so separate
                            // positions in the same contract show the same theoretical price.
                            foreach (PositionData pd in Common.positionDatas2)
                            {
                                if (pd.Symbol == greeks.Symbol)
                                {
                                    pd.Theory = theo;
                                }
                            }
                        }
                    }
                }
                else if (DataType == 1)
                {
                    {
                        // These locals keep their defaults when a security type does not supply a
                        // field, so a stock quote leaves Month, EndDate, CallPut, StrikePrice and
                        // both settlement prices empty or zero.
                        string Exchange = "";
                        string Security = "";
                        string Month = "";
                        string Symbol = "";
                        long TradingPrice = 0;
                        long ReferencePrice = 0;
                        long UpperLimitPrice = 0;
                        long LowerLimitPrice = 0;
                        long SettlementPrice = 0;
                        long PrevSettlementPrice = 0;
                        long Bid = 0;
                        long Ask = 0;
                        long Change = 0;
                        string Callput = "";
                        string EndDate = "";
                        int BidVolume = 0;
                        int AskVolume = 0;
                        string StrikePrice = "";
                        string FutureSymbol = "";
                        switch (SecurityType)
                        {
                            case 1:// TWStock
                                {
                                    // If the cast or a field read throws, the error is logged and
                                    // Symbol keeps whatever it had; when it is still empty, the
                                    // row loop below is skipped and no row changes.
                                    try
                                    {
                                        QuoteDataStock QuoteDataStockData = (QuoteDataStock)QuoteData;
                                        Exchange = QuoteDataStockData.Exchange;
                                        Security = QuoteDataStockData.Security;
                                        Symbol = QuoteDataStockData.Symbol;
                                        TradingPrice = QuoteDataStockData.TradingPrice;
                                        ReferencePrice = QuoteDataStockData.ReferencePrice;
                                        UpperLimitPrice = QuoteDataStockData.UpperLimitPrice;
                                        LowerLimitPrice = QuoteDataStockData.LowerLimitPrice;
                                        Bid = QuoteDataStockData.Bid;
                                        Ask = QuoteDataStockData.Ask;
                                        Change = QuoteDataStockData.Change;
                                        BidVolume = QuoteDataStockData.BidVolume;
                                        AskVolume = QuoteDataStockData.AskVolume;
                                    }
                                    catch (Exception eee)
                                    {
                                        Func.SystemLogger(LogStatus.INFO, this, eee.Message + Environment.NewLine + eee.StackTrace);
                                    }
                                }
                                break;
                            case 2:// TFuture  Q009
                                {
                                    try
                                    {
                                        QuoteDataFuture QuoteDataFutureData = (QuoteDataFuture)QuoteData;
                                        Exchange = QuoteDataFutureData.Exchange;
                                        Security = QuoteDataFutureData.Security;
                                        Month = QuoteDataFutureData.Month;
                                        Symbol = QuoteDataFutureData.Symbol;
                                        TradingPrice = QuoteDataFutureData.TradingPrice;
                                        ReferencePrice = QuoteDataFutureData.ReferencePrice;
                                        UpperLimitPrice = QuoteDataFutureData.UpperLimitPrice;
                                        LowerLimitPrice = QuoteDataFutureData.LowerLimitPrice;
                                        Bid = QuoteDataFutureData.Bid;
                                        Ask = QuoteDataFutureData.Ask;
                                        Change = QuoteDataFutureData.Change;
                                        BidVolume = QuoteDataFutureData.BidVolume;
                                        AskVolume = QuoteDataFutureData.AskVolume;
                                        // The expiration date is read as an eight-character
                                        // yyyyMMdd string and reformatted as yyyy/MM/dd; an empty
                                        // result is logged as a warning and EndDate stays empty.
                                        if (TCoreAPI.Util.GetExpirationDate(QuoteDataFutureData.Symbol) == "")
                                        {
                                            EndDate = "";
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.WARN, this, "EndDate is empty " + QuoteDataFutureData.Symbol);
                                        }
                                        else
                                        {
                                            string tmpdate = TCoreAPI.Util.GetExpirationDate(QuoteDataFutureData.Symbol);
                                            EndDate = tmpdate.Substring(0, 4) + "/" + tmpdate.Substring(4, 2) + "/" + tmpdate.Substring(6, 2);
                                        }
                                        Month = QuoteDataFutureData.Month;
                                        SettlementPrice = QuoteDataFutureData.SettlementPrice;
                                        // The previous settlement price is taken from the
                                        // reference price of the same quote.
                                        PrevSettlementPrice = QuoteDataFutureData.ReferencePrice;
                                    }
                                    catch (Exception eee)
                                    {
                                        Func.SystemLogger(LogStatus.INFO, this, eee.Message + Environment.NewLine + eee.StackTrace);
                                    }
                                }
                                break;
                            case 3:// TOption
                                {
                                    try
                                    {
                                        QuoteDataOption QuoteDataOptionData = (QuoteDataOption)QuoteData;
                                        Exchange = QuoteDataOptionData.Exchange;
                                        Security = QuoteDataOptionData.Security;
                                        Month = QuoteDataOptionData.Month;
                                        Symbol = QuoteDataOptionData.Symbol;
                                        TradingPrice = QuoteDataOptionData.TradingPrice;
                                        ReferencePrice = QuoteDataOptionData.ReferencePrice;
                                        UpperLimitPrice = QuoteDataOptionData.UpperLimitPrice;
                                        LowerLimitPrice = QuoteDataOptionData.LowerLimitPrice;
                                        Bid = QuoteDataOptionData.Bid;
                                        Ask = QuoteDataOptionData.Ask;
                                        Change = QuoteDataOptionData.Change;
                                        BidVolume = QuoteDataOptionData.BidVolume;
                                        AskVolume = QuoteDataOptionData.AskVolume;

                                        
                                        if (TCoreAPI.Util.GetExpirationDate(QuoteDataOptionData.Symbol) == "")
                                        {
                                            EndDate = "";
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.WARN, this, "EndDate is empty " + QuoteDataOptionData.Symbol);
                                        }
                                        else
                                        {
                                            string tmpdate = TCoreAPI.Util.GetExpirationDate(QuoteDataOptionData.Symbol);
                                            EndDate = tmpdate.Substring(0, 4) + "/" + tmpdate.Substring(4, 2) + "/" + tmpdate.Substring(6, 2);
                                        }
                                        Callput = QuoteDataOptionData.CallPut;
                                        // long.MinValue marks a missing strike, which shows as an
                                        // empty string rather than a converted number.
                                        StrikePrice = QuoteDataOptionData.StrikePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(QuoteDataOptionData.Symbol, QuoteDataOptionData.StrikePrice);
                                        Month = QuoteDataOptionData.Month;
                                        SettlementPrice = QuoteDataOptionData.SettlementPrice;
                                        PrevSettlementPrice = QuoteDataOptionData.ReferencePrice;
                                        FutureSymbol = QuoteDataOptionData.Future;
                                    }
                                    catch (Exception eee)
                                    {
                                        Func.SystemLogger(LogStatus.INFO, this, eee.Message + Environment.NewLine + eee.StackTrace);
                                    }
                                }
                                break;
                            default:
                                // Security types other than 1, 2 and 3 leave every row untouched.
                                return;
                        }

                        // An empty Symbol means the snapshot could not be read, so no row is
                        // updated; otherwise every row with that exact symbol is updated, not just
                        // the first.
                        if (Symbol!="")
                        for (int index = 0; index < Common.positionDatas2.Count; index++)
                        {
                            // Each row has its own try, so a conversion that throws for one row is
                            // logged and the remaining rows are still updated.
                            try
                            {
                                PositionData data = Common.positionDatas2[index];
                                if (data.Symbol == Symbol)
                                {
                                    data.TradingPrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, TradingPrice);
                                    // long.MinValue means no trade yet, so the reference price is
                                    // shown instead; overwriting the local TradingPrice also makes
                                    // the trade colour below, and the rows after this one, use the
                                    // reference price.
                                    if (TradingPrice == long.MinValue)
                                    {
                                        TradingPrice = ReferencePrice;
                                        data.TradingPrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, ReferencePrice);
                                    }

                                    data.UpperLimitPrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, UpperLimitPrice);
                                    data.LowerLimitPrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, LowerLimitPrice);
                                    data.ReferencePrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, ReferencePrice);

                                    data.SettlementPrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, SettlementPrice);
                                    data.PrevSettlementPrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, PrevSettlementPrice);

                                    string temp0 = "";
                                    // The change shows an arrow and its absolute value: -150
                                    // becomes "▼" with 150 converted for display, +150 becomes "▲"
                                    // with 150, and zero or a missing value (long.MinValue) shows
                                    // as empty.
                                    if (Change != long.MinValue)
                                    {
                                        temp0 = (Change < 0) ? string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(Symbol, Math.Abs(Change))) : ((Change > 0) ? string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(Symbol, Change)) : "");
                                    }
                                    data.Change = temp0;
                                    int temp1 = 0;
                                    // A missing bid leaves the row's previous bid text in place
                                    // but resets its colour code to 0; the ask below follows the
                                    // same rule.
                                    if (Bid != long.MinValue)
                                    {
                                        data.Bid = TCoreAPI.Util.ConvertToDisplay(data.Symbol, Bid);
                                        temp1 = Common.getColorType(1, Bid, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                                    }
                                    data.ColorBid = temp1;
                                    int temp2 = 0;
                                    if (Ask != long.MinValue)
                                    {
                                        data.Ask = TCoreAPI.Util.ConvertToDisplay(data.Symbol, Ask);
                                        temp2 = Common.getColorType(1, Ask, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                                    }
                                    data.ColorAsk = temp2;
                                    // Trade, bid, ask and average prices are all coloured by the
                                    // same Common.getColorType rule against the reference and
                                    // limit prices, while the limit columns always get the fixed
                                    // codes 3 and 4.
                                    int temp3 = Common.getColorType(1, TradingPrice, ReferencePrice, UpperLimitPrice, LowerLimitPrice);

                                    data.ColorTrade = temp3;
                                    data.ColorUpper = 3;
                                    data.ColorLower = 4;
                                    long temp6 = data.AvgPrice;

                                    int temp7 = Common.getColorType(1, temp6, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                                    data.ColorAvgPrice = temp7;
                                    data.CallPut = Callput;
                                    // EndDate is only filled when the row has none, so a later
                                    // empty or different expiry never replaces it; filling it
                                    // queues a view refresh so sorting and EndDate grouping pick
                                    // up the new value.
                                    if (data.EndDate == null || data.EndDate == "")
                                    {
                                        data.EndDate = EndDate;

                                        // The refresh is queued on the control's dispatcher at
                                        // Background priority instead of running inline, so
                                        // several rows that get their dates from one burst of
                                        // quotes each queue their own refresh.
                                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate () {
                                            try
                                            {
                                                if (view != null)
                                                    view.Refresh();
                                            }
                                            catch (Exception eee)
                                            {
                                                Func.SystemLogger(LogStatus.INFO, this, eee.Message + Environment.NewLine + eee.StackTrace);
                                            }

                                        }));
                                        
                                    }
                                    data.BidVolume = BidVolume;
                                    data.AskVolume = AskVolume;

                                    data.StrikePrice = StrikePrice;

                                    data.Month = Month;

                                }
                            }
                            catch (Exception eee)
                            {
                                Func.SystemLogger(LogStatus.INFO, this, eee.Message + Environment.NewLine + eee.StackTrace);
                            }
                        }
                    }
                }
            }
            catch (Exception eee)
            {
                Func.SystemLogger(LogStatus.INFO, this, eee.Message + Environment.NewLine + eee.StackTrace);
            }
        }
        #endregion

        #region 平倉
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
        
        }
        #endregion

       

        #region 表格分組
        /// <summary>
        /// Only one grouping is active at a time: the old description is cleared, and tag "1"
        /// groups by Underlying, "2" by EndDate, "3" by Strategy; any other tag leaves the grid
        /// ungrouped.
        /// </summary>
        private void SetGroup(string type)
        {
            view.GroupDescriptions.Clear();

            if (type == "1")
            {
                view.GroupDescriptions.Add(new PropertyGroupDescription("Underlying"));
            }
            else if (type == "2")
            {
                view.GroupDescriptions.Add(new PropertyGroupDescription("EndDate"));
            }
            else if (type == "3")
            {
                view.GroupDescriptions.Add(new PropertyGroupDescription("Strategy"));
            }
        }
        #endregion

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb != null)
            {
                ComboBoxItem cbmr = cb.SelectedItem as ComboBoxItem;
                if (cbmr != null)
                {
                    // The selected item's Tag carries the grouping code passed to SetGroup.
                    SetGroup(cbmr.Tag.ToString());
                }
            }
        }

        private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while InitializeComponent is still building the elements,
            // before myDataGrid is assigned, so the handler returns until the grid exists.
            if (myDataGrid == null)
                return;
            ComboBox cb = sender as ComboBox;
            if (cb != null)
            {
                ComboBoxItem cbmr = cb.SelectedItem as ComboBoxItem;
                if (cbmr != null)
                {
                    string tagValue = cbmr.Tag.ToString();
                    // Columns 5 to 8 are alternatives for one slot: the chosen tag ("1" to "4"
                    // maps to column 5 to 8) takes the remaining width as star, and the other
                    // three are collapsed to width 0; the grid must have at least nine columns.
                    if (tagValue == "1")
                    {
                        myDataGrid.Columns[5].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                        myDataGrid.Columns[6].Width = new DataGridLength(0);
                        myDataGrid.Columns[7].Width = new DataGridLength(0);
                        myDataGrid.Columns[8].Width = new DataGridLength(0);
                    }
                    else if (tagValue == "2")
                    {
                        myDataGrid.Columns[6].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                        myDataGrid.Columns[5].Width = new DataGridLength(0);
                        myDataGrid.Columns[7].Width = new DataGridLength(0);
                        myDataGrid.Columns[8].Width = new DataGridLength(0);
                    }
                    else if (tagValue == "3")
                    {
                        myDataGrid.Columns[7].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                        myDataGrid.Columns[5].Width = new DataGridLength(0);
                        myDataGrid.Columns[6].Width = new DataGridLength(0);
                        myDataGrid.Columns[8].Width = new DataGridLength(0);
                    }
                    else if (tagValue == "4")
                    {
                        myDataGrid.Columns[8].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                        myDataGrid.Columns[5].Width = new DataGridLength(0);
                        myDataGrid.Columns[6].Width = new DataGridLength(0);
                        myDataGrid.Columns[7].Width = new DataGridLength(0);
                    }
                }
            }
        }
        /// <summary>
        /// Fills a row with quote fields copied from another row with the same symbol that already
        /// has a trading price; if several match, the last one in the collection wins, and with no
        /// match the row is left as it is.
        /// </summary>
        private void SetQuoteData(PositionData pd)
        {
            // This is needed because the filter subscribes a symbol only the first time it sees
            // it, so a later row with the same symbol would otherwise stay blank until the next
            // quote arrives.
            foreach (PositionData pd2 in Common.positionDatas2)
            {
                if (pd2 != pd)
                {
                    if (pd2.Symbol == pd.Symbol)
                    {
                        if (pd2.TradingPrice != null && pd2.TradingPrice != "")
                        {
                            pd.Bid = pd2.Bid;
                            pd.Ask = pd2.Ask;
                            pd.TradingPrice = pd2.TradingPrice;
                            pd.Mid = pd2.Mid;
                            pd.Liquidation = pd2.Liquidation;
                            pd.Theory = pd2.Theory;
                            pd.EndDate = pd2.EndDate;

                            pd.ColorBid = pd2.ColorBid;
                            pd.ColorAsk = pd2.ColorAsk;
                            pd.ColorTrade = pd2.ColorTrade;
                            pd.ColorMid = pd2.ColorMid;
                            pd.ColorLiquidation = pd2.ColorLiquidation;
                            pd.ColorTheory = pd2.ColorTheory;
                        }
                    }
                }
            }
        }
        private void SetFilter(string symbol = "")
        {
            if (view != null)
            {
                // The predicate both decides visibility and has side effects: view.Refresh below
                // runs it over every row at once, and the view runs it again whenever it
                // re-filters.
                view.Filter = delegate (object item)
                {
                    PositionData pd = item as PositionData;
                    if (pd != null)
                    {
                        // A row passes only when the current ToggleButtons.groupID has an account
                        // set and that set contains the row's key in the form BrokerID-Account;
                        // otherwise it is hidden.
                        if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                        {
                            if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(pd.BrokerID + "-" + pd.Account))
                            {
                                // Summary rows and rows with an empty UID always show; a detail
                                // row shows only while its parent UID is in list_expand_group,
                                // which Button_Click toggles.
                                if (((!pd.IsDetail) || pd.UID == "" || list_expand_group.Contains(pd.UID)))
                                {
                                    if (!m_subSymbolList.Contains(pd.Symbol))
                                    {
                                        // Subscribing to quotes and greeks runs on a new thread,
                                        // but the symbol is added to m_subSymbolList right away,
                                        // so later rows with the same symbol in the same pass do
                                        // not subscribe again.
                                        new Thread(delegate ()
                                        {
                                            TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, pd.Symbol);
                                            TCoreAPI.Quote.SubGreeks(QuoteAPI, pd.Symbol, "");

                                        }).Start();
                                        m_subSymbolList.Add(pd.Symbol);
                                    }
                                    else
                                    {
                                        //將報價轉到main中(例如是datagrid與positonData不同symbol，可以補上報價)
                                        SetQuoteData(pd);
                                    }
                                    // For example, two visible rows with one symbol: the first
                                    // starts the subscription and returns true, and the second
                                    // finds the symbol listed, copies quote fields from the first
                                    // (once it has a trading price) and also returns true.
                                    return true;
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    else
                    {
                        if (m_subSymbolList.Contains(pd.Symbol))
                        {
                            bool isUnus = true;
                            foreach (PositionData pd2 in myDataGrid.Items)
                            {
                                if (pd2.Symbol == pd.Symbol)
                                {
                                    if (pd2.IsShow)
                                    {
                                        isUnus = false;
                                        break;
                                    }
                                }
                            }
                            if (isUnus)
                            {
                                
                                Thread thread = new Thread(delegate ()
                                {
                                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, pd.Symbol);
                                });
                                thread.Start();
                                
                                m_subSymbolList.Remove(pd.Symbol);

                                if (pd.Future != null && pd.Future != "")
                                {
                                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, pd.Future);
                                    m_subSymbolList.Remove(pd.Future);
                                }
                            }
                        }
                    }
                    return false;
                };
                view.Refresh();
            }
        }

        /// <summary>
        /// Toggles a row's detail rows by adding or removing its UID in list_expand_group. The view
        /// is then refreshed, so the detail rows appear or disappear at once.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // The button's Tag must hold the row's PositionData; with any other value pd is null
            // and the click does nothing.
            PositionData pd= btn.Tag as PositionData;
            if (pd != null)
            {
                
                // IsExpand and the presence of the UID in list_expand_group change together here,
                // so the filter's expansion test follows the button's state.
                if (pd.IsExpand == false)
                {
                    list_expand_group.Add(pd.UID);
                    pd.IsExpand = true;
                }
                else
                {
                    if (list_expand_group.Contains(pd.UID))
                    {
                        list_expand_group.Remove(pd.UID);
                    }
                    pd.IsExpand = false;
                }
                if (view != null)
                    view.Refresh();
            }
        }

        /// <summary>
        /// 定義收到Domain message時的反應
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="MsgType"></param>
        /// <param name="MsgData"></param>
        /// <param name="Group"></param>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // The group names match the three registered in the constructor.
                if (Group.ToString() == "OrderManager_SetFilter")
                {
                    // Rebuilding the predicate makes it read the current ToggleButtons.groupID and
                    // account sets, and runs it over every row again.
                    SetFilter();
                    
                }
                else if (Group.ToString() == "OrderManager_RefreshPositionData")
                {
                    if (view != null)
                    {
                        view.Refresh();
                    }
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // MsgData is expected as "fontsize|rowheight", for example "16|34" giving font
                    // size 16 and row height 34; a missing part or a non-number throws and is
                    // logged by the outer catch.
                    string temp = MsgData.ToString();
                    string[] values = temp.Split('|');
                    myDataGrid.FontSize = Convert.ToInt32(values[0]);
                    myDataGrid.RowHeight = Convert.ToInt32(values[1]);
                    // Column widths are reset at ApplicationIdle so this runs after the grid has
                    // laid out with the new font; setting 0 and then Auto makes every column
                    // measure again instead of keeping the width it had for the old font.
                    Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate ()
                    {
                        try
                        {
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                myDataGrid.Columns[i].Width = new DataGridLength(0);
                                myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                            myDataGrid.UpdateLayout();
                        }
                        catch (Exception eee)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, eee.Message + Environment.NewLine + eee.StackTrace);
                            
                        }
                    }));
                }
            }
            catch (Exception eee)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, eee.Message + Environment.NewLine + eee.StackTrace);
            }
        }

    }
}
