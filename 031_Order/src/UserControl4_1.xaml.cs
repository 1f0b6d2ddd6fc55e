/*
 * Shows trading positions in a grouped, filterable DataGrid and keeps their quote, Greek and
 * display fields current. The grid is bound to a ListCollectionView over the shared
 * Common.positionDatas2. SetFilter rebuilds that collection from Common.list_all_position2 using
 * the active account group, the product, account and currency selections, and
 * ToggleButtons.productType. Quote callbacks reach OnQuote and OnQuoteGreeks through
 * QuoteAPI_OnQuoteData and write formatted prices, colors and Greeks into matching rows, while
 * framework messages arriving in OnFrameworkMessageEx trigger reloads, refiltering, analysis
 * flags, column restores and size changes. The filter popup edits the selection lists as boxes are
 * clicked, keeps a snapshot in the _temp lists for cancel, and applies them through SetFilter on
 * OK. Order, exercise, grouping, column and dissolve dialogs open from grid clicks and buttons,
 * and one static OrderBoxWindow is reused across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using I4Framework;
using static I4Framework.Define;

using TCoreAPI;
using TCQuoteWrapperAPILib;

using NewOrderBox;

using CommonControl;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Threading;
using System.Windows.Threading;
using System.ComponentModel;

using System.Diagnostics;

using System.Collections.Concurrent;

namespace Order
{
    /// <summary>
    /// UserControl4.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl4_1 : UserControl
    {
        /// <summary>
        /// Guards the one-time setup in UserControl_Loaded: the TargetSymbolList filter, Tag
        /// parsing, grouping and column restore. It is cleared on the first Loaded, so later Loaded
        /// events only rerun SetFilter.
        /// </summary>
        bool isFirstLoad = true;

        #region 變數與函式宣告區

        /// <summary>
        /// Static handle to the first constructed instance. The constructor sets it and returns
        /// early for any later instance, which then has its XAML but no DataContext, event handlers
        /// or message registrations. The constructor's column loop and RestoreColumnSetting read
        /// columns through self rather than this.
        /// </summary>
        public static UserControl4_1 self = null;
        public static List<string> m_subSymbolList = new List<string>();

        /// <summary>
        /// Display names of the current grouping levels. SetGroup rewrites it each time grouping
        /// changes and leaves it empty when it is given no names.
        /// </summary>
        public List<string> group_list = new List<string>();

        /// <summary>
        /// Shared by all instances. The constructor starts a connection thread only while it is
        /// null, and the chart menu item publishes its topic through it.
        /// </summary>
        public static TCQuoteAPIEx QuoteAPI;
        private bool isConnected = false;

        /// <summary>
        /// DataContext of the control. Its EnableAnalysisAll flag is set from a framework message,
        /// and its IsAnalysisAll flag is recomputed from the grid rows after analysis changes.
        /// </summary>
        SOData sodata = new SOData();

        /// <summary>
        /// Caches the first quote object seen for each symbol. OnQuote stores one only when the key
        /// is absent, so later quotes for the same symbol never replace it.
        /// </summary>
        ConcurrentDictionary<string, object> dict_quoteData = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// First-seen cache like dict_quoteData, filled by OnQuoteGreeks with OptionGreeks objects
        /// keyed by symbol.
        /// </summary>
        ConcurrentDictionary<string, object> dict_quoteDataGreeks = new ConcurrentDictionary<string, object>();
                       

        /// <summary>
        /// Display index of the header or cell column that was last right-clicked, set by
        /// myDataGrid_MouseRightButtonUp. It stays -1 until the first right click.
        /// </summary>
        private int frozenColumnIndex = -1;

        /// <summary>
        /// Grouped view over Common.positionDatas2 that the grid shows. SetGroup adds its
        /// GroupDescriptions, and the inserts and removals made by SetFilter flow through it.
        /// </summary>
        private ListCollectionView view;
        
        /// <summary>
        /// Static, so one order window is shared. ShowOrderBox builds it and its OrderBox on first
        /// use and afterwards only calls SetData on the existing box.
        /// </summary>
        public static NewOrderBox.OrderBoxWindow orderBoxWin;
        /// <summary>
        /// One-shot 10-second timer armed by btn_reload_Click. It is disposed either when it fires
        /// or when OrderManager_PositionReloadOK arrives, and a reload click arms a new one only
        /// when none is pending.
        /// </summary>
        private Timer reloadTimer;
        /// <summary>
        /// One-shot refresh timer. RefreshView clears it before queuing SetFilter, so
        /// StartRefreshTimer can arm a new one only after the previous one has fired.
        /// </summary>
        private Timer refreshTimer;

        /// <summary>
        /// Applied product filter: the symbols a row must have to stay in the grid. An empty list
        /// means SetFilter does no product filtering.
        /// </summary>
        List<string> list_filter_symbol = new List<string>();

        // 篩選子項
        List<string> list_filter_symbol_temp = new List<string>();
        /// <summary>
        /// Applied account filter, holding "BrokerID-Account" keys. An empty list keeps every
        /// account of the active group.
        /// </summary>
        List<string> list_filter_brokerAcc = new List<string>();
        /// <summary>
        /// While the popup is being built, this list gathers the account keys that are not yet
        /// selected. Once the popup opens, it holds a copy of the selection for
        /// btn_filter_cancel_Click to restore.
        /// </summary>
        List<string> list_filter_brokerAcc_temp = new List<string>();
        /// <summary>
        /// Applied currency filter, matched against each row's CurrencyToClient. An empty list
        /// means no currency filtering.
        /// </summary>
        List<string> list_filter_currency = new List<string>();
        /// <summary>
        /// Currency counterpart of the other _temp lists. It holds candidate values while the popup
        /// is built, then the snapshot that cancel restores.
        /// </summary>
        List<string> list_filter_currency_temp = new List<string>();
        /// <summary>
        /// Says which selection the shared popup edits: "product", "account" or "currency". It is
        /// set from the clicked filter image's Tag and read by the checkbox, select-all, OK and
        /// cancel handlers.
        /// </summary>
        string filter_type = "";

        /// <summary>
        /// Fetched once from the control's resources in the constructor.
        /// </summary>
        Converter.GroupPLConverter groupPLConverter;

        #endregion

        public UserControl4_1()
        {
            // Runs before the singleton check, so even an instance that returns early has its XAML
            // tree built.
            InitializeComponent();
            
            // If another instance has already claimed self, construction stops here. The second
            // instance then gets no data context, no handlers and no framework messages.
            if (self == null)
            {
                self = this;
            }
            else
            {
                return;
            }

            this.DataContext = sodata;
            // Starts false. Only the OrderManager_EnableAnalysisAll message with "1" turns it on.
            sodata.EnableAnalysisAll = false;

            // Restores the saved column order and visibility under the key that the
            // OrderManager_PositionColumnIndex message also uses to reapply them later.
            Common.RestoreDataGridColumnInfo(myDataGrid, "OrderManager_PositionColumnIndex", this);

            btn_allclose.Click += new RoutedEventHandler(btn_allclose_Click);
            btn_reload.Click += new RoutedEventHandler(btn_reload_Click);
            btn_clearFilter.Click += new RoutedEventHandler(btn_clearFilter_Click);
            btn_group.Click += new RoutedEventHandler(btn_group_Click);
            // 損減試算
            var dissolve_flag = Func.GetAppGlobalPermanentData("EnablePositionDissolve", "1", false);
            // The permanent setting defaults to "1", so the dissolve button shows unless the
            // stored value is something else.
            if (dissolve_flag=="1")
            {
                btn_dissolve.Visibility = Visibility.Visible;
            }
            else
            {
                btn_dissolve.Visibility = Visibility.Collapsed;
            }
            // If the button's localized Content is "NULLCOL", it is hidden whatever the setting
            // says. The column loop below uses the same marker for columns.
            if(btn_dissolve.Content.ToString() == "NULLCOL")
            {
                btn_dissolve.Visibility = Visibility.Collapsed;
            }
            // Left-button-up toggles the selected row's IsFilter, or clears the selection on empty
            // space or headers. Right-button-up records the row and column for the context menu.
            myDataGrid.MouseLeftButtonUp += new MouseButtonEventHandler(myDataGrid_MouseLeftButtonUp);
            myDataGrid.MouseRightButtonUp += new MouseButtonEventHandler(myDataGrid_MouseRightButtonUp);
            myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
            // 增加此項目是為了在資料表 還沒寫入時也能有功能 (一開始是Delete)
            myDataGrid.SelectionChanged += new SelectionChangedEventHandler(MyDataGrid_SelectionChanged);
            
            // The defaults are assigned first, but int.TryParse writes 0 on failure, so a stored
            // value such as "abc" leaves 0. The checks below put 14 and 30 back, and they do the
            // same for any zero or negative stored value.
            int font_size = 14;
            int row_height = 30;
            int.TryParse((Func.GetAppCommonProperty("ColumnFontSize", "14")).ToString(), out font_size);
            int.TryParse((Func.GetAppCommonProperty("ColumnRowHeight", "30")).ToString(), out row_height);
            if(font_size <= 0)
            {
                font_size = 14;
            }
            if (row_height <= 0)
            {
                row_height = 30;
            }
            myDataGrid.FontSize = font_size;
            myDataGrid.RowHeight = row_height;

            // The grid shows a view over the shared Common.positionDatas2, so every insert and
            // removal in SetFilter shows up at once, grouped as SetGroup sets the view.
            view = new ListCollectionView(Common.positionDatas2);
            // Binding the view rather than the list lets SetGroup group the rows without touching
            // the shared collection itself.
            myDataGrid.ItemsSource = view;
          
            // Each registered group name is routed to OnFrameworkMessageEx, which compares
            // Group.ToString() against these same strings to pick a branch.
            Func.RegisterMessage(this, "OrderManager_EnableAnalysisAll");
            Func.RegisterMessage(this, "OrderManager_RefreshPositionData2");
            Func.RegisterMessage(this, "OrderManager_RefreshPositionData_Now");
            Func.RegisterMessage(this, "OrderManager_RefreshData");
            Func.RegisterMessage(this, "OrderManager_SetFilter");
            Func.RegisterMessage(this, "OrderManager_PositionFreezeColumn");
            Func.RegisterMessage(this, "OrderManager_PositionColumnIndex");
            Func.RegisterMessage(this, "OrderManager_ReCalcPL");
            Func.RegisterMessage(this, "OrderManager_AddAllPosition");
            Func.RegisterMessage(this, "OrderManager_PositionReloadOK");
            Func.RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate");
            Func.RegisterMessage(this, "OrderManager_ShowLoadingPosition");
            Func.RegisterMessage(this, "OrderManager_ShowQueryPositionFailMsgWindow");
            Func.RegisterMessage(this, "OrderManager_EnableTradeButtons");
            Func.RegisterMessage(this, "OrderManager_DisableTradeButtons");
            Func.RegisterMessage(this, "OrderManager_SizeChange");

            // The connection runs on its own thread so the constructor does not wait for it. The
            // check reads the static field that all instances share.
            if (QuoteAPI == null)
            {
                Thread thread1 = new Thread(ConnectQuoteAPI);
                thread1.Start();
            }    
           
            

            // The filter popup opens centered on its PlacementTarget.
            // image_filter_MouseLeftButtonDown sets that target to the clicked filter image.
            floatingFilter.Placement = PlacementMode.Center;

            if (Common.AppExtendedResources == "Dark")
            {
                border_loading.Background = (SolidColorBrush)Func.GetResource("MainPageBG");
            }

            // The menu gets its items from CreateContentMenu. subitem_Click dispatches on each
            // item's Tag.
            myDataGrid.ContextMenu = CreateContentMenu();

            // The selector picks a container style for each group item. SetGroup adds another
            // GroupStyle only if the grid has none.
            GroupStyle groupStyle = new GroupStyle();
            groupStyle.ContainerStyleSelector = this.FindResource("groupItemStyleSelector") as GroupItemStyleSelector3;
            myDataGrid.GroupStyle.Add(groupStyle);

            groupPLConverter = this.FindResource("groupPLConverter") as Converter.GroupPLConverter;

          
            // Columns whose header is null, empty or "NULLCOL" are collapsed. Template-column
            // headers are trimmed of spaces first, so " NULLCOL " hides too. RestoreColumnSetting
            // repeats this same rule.
            foreach (var item in self.myDataGrid.Columns)
            {
                DataGridTextColumn textcolumn = item as DataGridTextColumn;
                if(textcolumn != null)
                {
                    if (textcolumn.Header == null || textcolumn.Header.ToString() == "" || textcolumn.Header.ToString() == "NULLCOL")
                    {
                        textcolumn.Visibility = Visibility.Collapsed;
                    }
                }

                DataGridTemplateColumn tempcolumn = item as DataGridTemplateColumn;
                if (tempcolumn != null)
                {
                    if (tempcolumn.Header == null || tempcolumn.Header.ToString() == "" || tempcolumn.Header.ToString().Trim(new char[] { ' ' }) == "NULLCOL")
                    {
                        tempcolumn.Visibility = Visibility.Collapsed;
                    }
                }
            }

            ResetFilterStyle();

            // In the dark theme the popup's foreground and background colors come from resources.
            // The border brush below is set for both themes.
            if (Common.AppExtendedResources == "Dark")
            {
                checkBox_filterAll.Foreground = (SolidColorBrush)Func.GetResource("DataGridFG");
                boder_filter.Background = (SolidColorBrush)Func.GetResource("DataGridBG");
                border_filter2.Background = (SolidColorBrush)Func.GetResource("DataGridDetailBG1");
            }
            border_filter2.BorderBrush = (SolidColorBrush)Func.GetResource("DataGridBorder");
        }

        /// <summary>
        /// The dissolve button is enabled only while a PositionData row is selected. Any other
        /// selection, or none, disables it.
        /// </summary>
        private void MyDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (myDataGrid.SelectedItem != null)
                {
                    PositionData data = myDataGrid.SelectedItem as PositionData;
                    if (data != null)
                    {
                        btn_dissolve.IsEnabled = true;
                        return;
                    }
                }
                btn_dissolve.IsEnabled = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ResetFilterStyle()
        {
        }

        
        /// <summary>
        /// Walks up the visual tree from the clicked element until it finds a DataGridCell or a
        /// column header. A click that reaches neither, such as empty space below the rows, clears
        /// the selection, and so does a header click. A cell click flips IsFilter.
        /// </summary>
        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject obj = (DependencyObject)e.OriginalSource;

                //寻找DataGridCell或DataGridColumnHeader，如果点击位置不在DataGridRow中，则取消当前行的选择，如果点击在DataGridColumnHeader中不作处理
                while (obj != null && !(obj is DataGridCell) && !(obj is System.Windows.Controls.Primitives.DataGridColumnHeader))
                    obj = VisualTreeHelper.GetParent(obj);

                if (obj == null)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }

                //判断点击方式是否点击到Header上
                if (obj is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }

                //如果点击在DataGridCell中，则切换当前DataGridRow的IsSelected属性
                if (obj is DataGridCell)
                {
                    // Uses SelectedItem rather than the clicked cell's row, so the flip applies to
                    // whichever PositionData the grid has selected when the button is released.
                    PositionData data = myDataGrid.SelectedItem as PositionData;
                    if (data != null)
                    {
                        data.IsFilter = !data.IsFilter;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Empties both the applied lists and the snapshot lists for all three filters. It then
        /// reuses the OK handler with null arguments: that closes the popup, restyles only the
        /// header of the current filter_type, hides the clear button because every list is now
        /// empty, and reruns SetFilter.
        /// </summary>
        private void btn_clearFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                list_filter_symbol.Clear();
                list_filter_symbol_temp.Clear();
                list_filter_brokerAcc.Clear();
                list_filter_brokerAcc_temp.Clear();
                list_filter_currency.Clear();
                list_filter_currency_temp.Clear();

                ResetFilterStyle();

                btn_filter_ok_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {

           
        }

        /// <summary>
        /// Routes by DataType: OPTION_GREEKS goes to OnQuoteGreeks and QUOTE_DATA goes to OnQuote,
        /// and any other type is dropped. SecurityType is passed along for the switch in OnQuote.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == (int)QuoteDataTypeEnum.OPTION_GREEKS)
                {
                    OnQuoteGreeks(QuoteData, SecurityType);
                }
                else if (DataType == (int)QuoteDataTypeEnum.QUOTE_DATA)
                {
                    OnQuote(QuoteData, SecurityType);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Turns one OptionGreeks update into display strings and raw values, then writes them into
        /// every row of Common.positionDatas2 that has the same symbol. Unlike OnQuote, it does not
        /// check the row's account against Common.accountMap.
        /// </summary>
        private void OnQuoteGreeks(object QuoteData, int SecurityType, PositionData positionData = null)
        {
            try
            {
                string HV20 = "";
                string iv = "";
                string biv = "";
                string siv = "";
                string piv = "";
                string rho = "";
                string theoreticalVal = "";
                string cellVal = "";

                // The cast throws for any other object type, and the outer catch logs it.
                var data = (OptionGreeks)QuoteData;

                // Only a non-empty symbol is cached, and only the first Greeks object for each
                // symbol.
                if (data.Symbol != "")
	            {
		            if(!dict_quoteDataGreeks.ContainsKey(data.Symbol))
                    {
                        dict_quoteDataGreeks[data.Symbol] = QuoteData;
                    }
	            }

                // Each raw long uses long.MinValue for "no value", shown as "0" for the volatility
                // fields and "-" for rho, theoretical value and margin. Any other value is divided
                // by 10,000,000,000 and rounded with Math.Round's default banker's rounding.
                // Example: ImpVol 2534000000 with frac_IV 2 gives 0.2534, then "0.25".
                HV20 = data.HV_W4 == long.MinValue ? "0" : String.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)data.HV_W4 / 10000000000, Common.frac_IV));
                iv = data.ImpVol == long.MinValue ? "0" : String.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)data.ImpVol / 10000000000, Common.frac_IV));
                biv = data.BIV == long.MinValue ? "0" : String.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)data.BIV / 10000000000, Common.frac_IV));
                siv = data.SIV == long.MinValue ? "0" : String.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)data.SIV / 10000000000, Common.frac_IV));
                piv = data.PreImpVol == long.MinValue ? "0" : String.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)data.PreImpVol / 10000000000, Common.frac_IV));
                rho = data.Rho == long.MinValue ? "-" : String.Format("{0:F" + Common.frac_Rho + "}", Math.Round((decimal)data.Rho / 10000000000, Common.frac_Rho));
                // Unlike the fields above, the theoretical value is not rounded here. The block
                // below rounds it to the instrument's tick decimals.
                theoreticalVal = data.TheoVal == long.MinValue ? "-" : ((decimal)data.TheoVal / 10000000000).ToString();
                cellVal = data.Margin == long.MinValue ? "-" : ((decimal)data.Margin / 10000000000).ToString();

                // Delta gets an extra division by 100 before rounding: a raw Delta of 5000000000
                // becomes 0.5 and then 0.005. Missing Greeks become 0 here, not "-".
                var delta = data.Delta == long.MinValue ? 0 : Math.Round((decimal)data.Delta / 10000000000 / 100, Common.frac_Delta);
                var gamma = data.Gamma == long.MinValue ? 0 : Math.Round((decimal)data.Gamma / 10000000000, Common.frac_Gamma);
                var theta = data.Theta == long.MinValue ? 0 : Math.Round((decimal)data.Theta / 10000000000, Common.frac_Theta);
                var vega = data.Vega == long.MinValue ? 0 : Math.Round((decimal)data.Vega / 10000000000, Common.frac_Vega);
                
                // At this point theoreticalVal is either "-" or a number, so the block runs. "-"
                // fails decimal.TryParse and leaves 0, so a missing value is shown as zero at tick
                // precision.
                if(theoreticalVal != "")
                {
                    var info = Util.GetInstrumentInfo(data.Symbol);
                    double tick_size = 0;
                    int decimals = -1;
                    // The decimal count is the number of digits after '.' in the parsed tick
                    // size's string. TickSize "0.05" gives 4 - 1 - 1 = 2, and "5" has no '.' so it
                    // gives 0. An unparseable TickSize also gives 0.
                    if (double.TryParse(info.TickSize, out tick_size))
                    {
                        string tick_size_str = tick_size.ToString();
                        if (tick_size_str.IndexOf('.') > 0)
                        {
                            decimals = tick_size_str.Length - tick_size_str.IndexOf('.') - 1;
                        }
                        else
                        {
                            decimals = 0;
                        }
                    }
                    else
                    {
                        decimals = 0;
                    }

                    decimal tempDeci = new decimal();
                    decimal.TryParse(theoreticalVal, out tempDeci);
                    // Rounds half away from zero, unlike the banker's rounding above: 12.345 to 2
                    // decimals gives "12.35".
                    theoreticalVal = String.Format("{0:F" + decimals + "}", Math.Round(tempDeci, decimals, MidpointRounding.AwayFromZero));
                }

                // Every row with this symbol is updated. Each row has its own try, so one failing
                // row does not stop the rest.
                for (int i = 0; i < Common.positionDatas2.Count; i++)
                {
                    try
                    {
                        var qdata = Common.positionDatas2[i];
                        if (qdata.Symbol == data.Symbol)
                        {
                            // Keeps the first Greeks object attached to the row. Later updates
                            // only refresh the fields below.
                            if (qdata.QuoteDataGreeks == null)
                            {
                                qdata.QuoteDataGreeks = QuoteData;
                            }

                            var d = String.Format("{0:F" + Common.frac_Delta + "}", delta);
                            // For symbols starting with "TC.F.", the shown delta is fixed at 1
                            // formatted to frac_Delta and DeltaLong is fixed at 10000000000. Other
                            // symbols keep the raw Delta from the feed in DeltaLong.
                            if (data.Symbol.StartsWith("TC.F."))
                            {
                                d = String.Format("{0:F" + Common.frac_Delta + "}", 1);
                                qdata.DeltaLong = 10000000000;
                            }
                            else
                            {
                                qdata.DeltaLong = data.Delta;
                            }

                            var g = String.Format("{0:F" + Common.frac_Gamma + "}", gamma);
                            var t = String.Format("{0:F" + Common.frac_Theta + "}", theta);
                            var v = String.Format("{0:F" + Common.frac_Vega + "}", vega);
                            var qty = qdata.Qty;
                            if (qdata.SumShortQty > qdata.SumLongQty)
                            {
                                qty = -qty;
                            }
                                         
                            qdata.HV20 = HV20;
                            qdata.IV = iv;
                            qdata.BIV = biv;
                            qdata.SIV = siv;
                            qdata.PIV = piv;
                            // The raw long Greeks are stored next to the formatted strings, so
                            // consumers of the row can read either form.
                            qdata.GammaLong = data.Gamma;
                            qdata.ThetaLong = data.Theta;
                            qdata.VegaLong = data.Vega;
                            qdata.Delta = d;
                            qdata.Gamma = g;
                            qdata.Theta = t;
                            qdata.Vega = v;
                            qdata.Rho = rho;
                            qdata.Theory = theoreticalVal;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SendTotalPLToMargin(string broker_acc)
        {
        }
        
        /// <summary>
        /// Unpacks a stock, future or option quote into local raw values. It then writes display
        /// prices, changes and colors into rows holding that symbol, and the future fields into
        /// rows whose Future equals that symbol.
        /// </summary>
        private void OnQuote(object QuoteData, int SecurityType, PositionData positionData = null)
        {
            try
            {
                string market = "";
                string market_code = "";
                string product = "";
                string month = "";
                string symbol = "";
                long trading_price_long = 0;
                long ref_price_long = 0;
                long upper_price_long = 0;
                long low_price_long = 0;
                long bid_price_long = 0;
                long ask_price_long = 0;
                long change_long = 0;
                string call_put = "";
                string exe_price = "";
                string future = "";
                string option_style_code = "";
                string product_name = "";
                decimal trading_price_decimal = 0;
                int bid_vol = 0;
                int ask_vol = 0; ;
                long settlement_price_long = 0;
                long pre_settlement_price_long = 0;
                
                string end_date = "";
                string priadj = "";
                

                // Each case casts QuoteData to its own type inside a try. A failed cast is logged
                // and leaves symbol as "", so the update stops at the symbol check below. Any
                // other security type returns at once.
                switch (SecurityType)
                {
                    case (int)CodeInfo.SECURITY_STOCK:   //股票
                        try
                        {
                            var data = (QuoteDataStock)QuoteData;
                            market_code = data.Exchange;
                            market = data.Security;
                            product_name = data.SecurityName;

                            symbol = data.Symbol;
                            // The price used for display and coloring falls back in order:
                            // TradingPrice, then ReferencePrice, then YClosedPrice, each time the
                            // current value is zero or below, which includes long.MinValue.
                            // Example: 0, 0, 10500 gives 10500. trading_price_decimal keeps the
                            // TradingPrice before any fallback.
                            trading_price_decimal = data.TradingPrice;
                            trading_price_long = data.TradingPrice;
                            if (trading_price_long <= 0)
                            {
                                trading_price_long = data.ReferencePrice;
                            }
                            if (trading_price_long <= 0)
                            {
                                trading_price_long = data.YClosedPrice;
                            }
                            ref_price_long = data.ReferencePrice;
                            upper_price_long = data.UpperLimitPrice;
                            low_price_long = data.LowerLimitPrice;
                            bid_price_long = data.Bid;
                            ask_price_long = data.Ask;
                            change_long = data.Change;
                            bid_vol = data.BidVolume;
                            ask_vol = data.AskVolume;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                        break;

                    case (int)CodeInfo.SECURITY_FUTURE:  //期貨
                        try
                        {
                            var data = (QuoteDataFuture)QuoteData;

                            market_code = data.Exchange;
                            market = data.Security;
                            product_name = data.SecurityName;
                            month = data.Month;
                            symbol = data.Symbol;
                            trading_price_decimal = data.TradingPrice;
                            trading_price_long = data.TradingPrice;
                            if (trading_price_long <= 0)
                            {
                                trading_price_long = data.ReferencePrice;
                            }
                            if (trading_price_long <= 0)
                            {
                                trading_price_long = data.YClosedPrice;
                            }
                            ref_price_long = data.ReferencePrice;
                            upper_price_long = data.UpperLimitPrice;
                            low_price_long = data.LowerLimitPrice;
                            bid_price_long = data.Bid;
                            ask_price_long = data.Ask;
                            change_long = data.Change;
                            bid_vol = data.BidVolume;
                            ask_vol = data.AskVolume;

                            month = data.Month;
                            settlement_price_long = data.SettlementPrice;
                            // For futures, the previous settlement shown is the quote's
                            // ReferencePrice.
                            pre_settlement_price_long = data.ReferencePrice;
                           
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                            
                        break;

                    case (int)CodeInfo.SECURITY_OPTION:  //選擇權               
                        try
                        {
                            var data = (QuoteDataOption)QuoteData;

                            market_code = data.Exchange;
                            market = data.Security;
                            product_name = data.SecurityName;
                            month = data.Month;
                            symbol = data.Symbol;
                            trading_price_decimal = data.TradingPrice;
                            trading_price_long = data.TradingPrice;
                            if (trading_price_long <= 0)
                            {
                                trading_price_long = data.ReferencePrice;
                            }
                            if (trading_price_long <= 0)
                            {
                                trading_price_long = data.YClosedPrice;
                            }
                            ref_price_long = data.ReferencePrice;
                            upper_price_long = data.UpperLimitPrice;
                            low_price_long = data.LowerLimitPrice;
                            bid_price_long = data.Bid;
                            ask_price_long = data.Ask;
                            change_long = data.Change;
                            bid_vol = data.BidVolume;
                            ask_vol = data.AskVolume;

                            priadj = Util.GetInstrumentInfo(symbol).SetPRIADJ;

                            // The expiration string is cut into characters 0-3, 4-5 and 6-7,
                            // joined with "/". A non-empty string shorter than 8 characters makes
                            // Substring throw; the case's catch logs it, and the fields assigned
                            // after this point keep their defaults.
                            if (Util.GetExpirationDate(data.Symbol) == "")
	                        {
		                        end_date = "";
	                        }
                            else
                            {
                                var expDate = Util.GetExpirationDate(data.Symbol);
                                end_date = expDate.Substring(0, 4) + "/" + expDate.Substring(4, 2) + "/" + expDate.Substring(6, 2);
                            }
                            call_put = data.CallPut;
                            // A strike of long.MinValue is shown as an empty string.
                            exe_price = data.StrikePrice == long.MinValue ? "" : Util.ConvertToDisplay(data.Symbol, data.StrikePrice); ;
                            month = data.Month;
                            settlement_price_long = data.SettlementPrice;
                            pre_settlement_price_long = data.ReferencePrice;
                            future = data.Future;
                            // An empty OptionStyle leaves option_style_code as "", so rows keep
                            // their previous style below.
                            if (data.OptionStyle != "")
                            {
                                option_style_code = data.OptionStyle;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;

                    default:
                        return;
                }

                if (symbol != "")
                {
                    if (!dict_quoteData.ContainsKey(symbol))
                    {
                        dict_quoteData[symbol] = QuoteData;
                    }

                    #region 在quote裡裝填資料
                    // Every call in this file passes no positionData, so this branch is the one
                    // that runs.
                    if (positionData == null)
                    {
                        for (int i = 0; i < Common.positionDatas2.Count; i++)
                        {
                            try
                            {
                                var qdata = Common.positionDatas2[i];

                                // Rows whose "BrokerID-Account" key is not among the keys of
                                // Common.accountMap are skipped and get no quote fields.
                                if (!Common.accountMap.Keys.ToList().Contains(qdata.BrokerID + "-" + qdata.Account))
                                {
                                    continue;
                                }
                                
                                // A row matches either as the quoted instrument itself or, in the
                                // else branch, through its Future symbol. A row whose own symbol
                                // matches never reaches the Future branch.
                                if (qdata.Symbol == symbol)
                                {
                                    // Only the first quote object is attached to the row. Later
                                    // updates refresh the display strings below.
                                    if (qdata.QuoteData == null)
                                    {
                                        qdata.QuoteData = QuoteData;
                                    }

                                    qdata.TradingPrice = Util.ConvertToDisplay(qdata.Symbol, trading_price_long);


                                    qdata.UpperLimitPrice = Util.ConvertToDisplay(qdata.Symbol, upper_price_long);

                                    qdata.LowerLimitPrice = Util.ConvertToDisplay(qdata.Symbol, low_price_long);

                                    // 參考價
                                    qdata.ReferencePrice = Util.ConvertToDisplay(qdata.Symbol, ref_price_long);
                                    qdata.SettlementPrice = Util.ConvertToDisplay(qdata.Symbol, settlement_price_long);
                                    qdata.PrevSettlementPrice = Util.ConvertToDisplay(qdata.Symbol, pre_settlement_price_long);
                                    CalculatePL(qdata);
                                    SendTotalPLToMargin(qdata.BrokerID + "-" + qdata.Account);

                                    // trading_price_decimal came from a long, so its string has no
                                    // decimals and parses back to the same value. long.MinValue
                                    // survives the round trip and gives an empty ShowTradingPrice.
                                    // This uses the raw TradingPrice, not the fallback chain used
                                    // for TradingPrice above.
                                    long data_trading_price_long;
                                    long.TryParse(trading_price_decimal.ToString(), out data_trading_price_long);

                                    if (data_trading_price_long != long.MinValue)
                                    {
                                        qdata.ShowTradingPrice = Util.ConvertToDisplay(symbol, data_trading_price_long);
                                    }
                                    else
                                    {
                                        qdata.ShowTradingPrice = "";
                                    }

                                    // Change shows "▼" with the absolute value when negative and
                                    // "▲" when positive. It shows "" when zero or missing
                                    // (long.MinValue).
                                    string change_str = "";
                                    if (change_long != long.MinValue)
                                    {
                                        change_str = change_long < 0 ? String.Format("▼{0}", Util.ConvertToDisplay(symbol, Math.Abs(change_long))) : change_long > 0 ? String.Format("▲{0}", Util.ConvertToDisplay(symbol, change_long)) : "";
                                    }
                                    qdata.Change = change_str;

                                    // A missing bid or ask leaves its color at 0. The row's
                                    // previous Bid or Ask text stays, because it is not
                                    // overwritten.
                                    int color_bid = 0;
                                    if (bid_price_long != long.MinValue)
                                    {
                                        qdata.Bid = Util.ConvertToDisplay(qdata.Symbol, bid_price_long);
                                        color_bid = Common.getColorType(1, bid_price_long, ref_price_long, upper_price_long, low_price_long);
                                    }
                                    qdata.ColorBid = color_bid;

                                    int color_ask = 0;
                                    if (ask_price_long != long.MinValue)
                                    {
                                        qdata.Ask = Util.ConvertToDisplay(qdata.Symbol, ask_price_long);
                                        color_ask = Common.getColorType(1, ask_price_long, ref_price_long, upper_price_long, low_price_long);
                                    }
                                    qdata.ColorAsk = color_ask;

                                    int color_trade = Common.getColorType(1, trading_price_long, ref_price_long, upper_price_long, low_price_long);
                                    qdata.ColorTrade = color_trade;

                                    int color_settlement = 0;
                                    // The settlement fields are filled only when the display
                                    // string is set and is not "-". The change is settlement minus
                                    // reference: 10200 - 10000 = 200 shows "▲" plus the converted
                                    // 200, and the percent is 200 / 10000 * 100 = "2.00%". A zero
                                    // change shows "-", and a zero reference shows a full-width
                                    // dash as the percent.
                                    if (qdata.SettlementPrice != null && qdata.SettlementPrice != "-" && qdata.SettlementPrice != "")
                                    {
                                        color_settlement = Common.getColorType(1, settlement_price_long, ref_price_long, upper_price_long, low_price_long);

                                        string change = "";
                                        long change_long2 = settlement_price_long - ref_price_long;
                                        if (change_long2 == 0)
                                        {
                                            change = "-";
                                        }
                                        else if (change_long2 != long.MinValue)
                                        {
                                            change = change_long2 < 0 ? String.Format("▼{0}", Util.ConvertToDisplay(symbol, Math.Abs(change_long2))) : change_long2 > 0 ? String.Format("▲{0}", Util.ConvertToDisplay(symbol, change_long2)) : "";
                                        }
                                        qdata.SettlementPriceChange = change;

                                        var changeP = "0.00%";
                                        if (ref_price_long == 0)
                                        {
                                            changeP = "－";
                                        }
                                        else
                                        {
                                            changeP = String.Format("{0:0.00}%", (change_long2 / (double)ref_price_long) * 100);
                                        }
                                        qdata.SettlementPriceChangePercent = changeP;
                                    }
                                    qdata.ColorSettlementPrice = color_settlement;

                                    // The limit prices get the fixed limit-up and limit-down
                                    // colors, whatever their values.
                                    qdata.ColorUpper = (int)ColorTypeEnum.LIMITUP;
                                    qdata.ColorLower = (int)ColorTypeEnum.LIMITDOWN;

                                    // The average-price color compares the row's AvgPrice with
                                    // this quote's reference and limit prices.
                                    long avg_price_long = qdata.AvgPrice;

                                    int color_avg_price = Common.getColorType(1, avg_price_long, ref_price_long, upper_price_long, low_price_long);
                                    qdata.ColorAvgPrice = color_avg_price;

                                    qdata.CallPut = call_put;
                                    // EndDate is written only while it is empty, so each row gets
                                    // it once. Each time it is written, a refresh of
                                    // UserControl5.view is queued on this control's Dispatcher at
                                    // Background priority.
                                    if (qdata.EndDate == null || qdata.EndDate == "")
                                    {
                                        qdata.EndDate = end_date;
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                        {
                                            try
                                            {

                                                if (UserControl5.view != null)
                                                {
                                                    UserControl5.view.Refresh();
                                                }

                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }

                                        }));
                                    }

                                    qdata.BidVolume = bid_vol;
                                    qdata.AskVolume = ask_vol;

                                    qdata.StrikePrice = exe_price;
                                    qdata.Month = month;
                                    qdata.SecurityName = product_name;

                                    if (option_style_code != "")
                                    {
                                        qdata.OptionStyle = option_style_code;
                                    }
                                }
                                else if (qdata.Future != null && qdata.Future == symbol)
                                {
                                    qdata.FutureName = Util.GetProductShowName(symbol);
                                    qdata.FutureTradingPrice = Util.ConvertToDisplay(symbol, trading_price_long);

                                    string change_str = "";
                                    if (change_long != long.MinValue)
                                    {
                                        change_str = change_long < 0 ? String.Format("▼{0}", Util.ConvertToDisplay(symbol, Math.Abs(change_long))) : change_long > 0 ? String.Format("▲{0}", Util.ConvertToDisplay(symbol, change_long)) : "";
                                    }
                                    qdata.FutureChange = change_str;

                                    var changeP = "0.00%";
                                    if (change_long != long.MinValue && ref_price_long != long.MinValue)
                                    {
                                        if (ref_price_long == 0)
                                        {
                                            changeP = "－";
                                        }
                                        else
                                        {
                                            changeP = String.Format("{0:0.00}%", (change_long / (double)ref_price_long) * 100);
                                        }
                                    }
                                    qdata.FutureChangePercent = changeP;

                                    int color_future = Common.getColorType(1, trading_price_long, ref_price_long, upper_price_long, low_price_long);
                                    qdata.ColorFuture = color_future;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, "SecurityType=" + SecurityType + " " + ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void CalculatePL(PositionData data)
        {
        }

        private decimal CountTotalPL(string broker_acc)
        {
            try
            {
                return 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return 0;
        }
        
        /// <summary>
        /// Sends the reload request with the RELOADING lock type, disables the button and shows the
        /// "Reloading..." text. The button comes back when OrderManager_PositionReloadOK arrives or
        /// after the query-failure dialog closes, not when the timer fires.
        /// </summary>
        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int lock_type = (int)LockStatusEnum.RELOADING;
                Func.SendMessage(this, (MessageType)5, lock_type, "ReloadPositionData");

                btn_reload.IsEnabled = false;
                btn_reload.Content = Func.GetResource("PositionReport.k003", "Reloading...").ToString();

                if (reloadTimer == null)
                {
                    // Armed only when no timeout is pending. It is due in 10000 ms with a period
                    // of 0, so it fires once.
                    reloadTimer = new Timer(new TimerCallback(ReloadTimeOut), null, 10000, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        
        /// <summary>
        /// Only disposes the timer and clears the field, so the next reload can arm a new one. It
        /// does not change the button or the loading overlay.
        /// </summary>
        private void ReloadTimeOut(object state)
        {
            try
            {
                if (reloadTimer != null)
                {
                    reloadTimer.Dispose();
                    reloadTimer = null;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// BeginInvoke runs the body on the UI thread whichever thread calls this. ShowDialog
        /// blocks until the dialog closes, and only then is the reload button restored and the
        /// loading overlay hidden.
        /// </summary>
        private void ShowQueryFaileMessageWindow(int msg_type)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    DialogWindow dialog = new DialogWindow(msg_type, true);
                    dialog.Owner = Application.Current.MainWindow;
                    dialog.ShowDialog();

                    btn_reload.IsEnabled = true;
                    btn_reload.Content = Func.GetResource("Margin.k26", "Reload").ToString();

                    border_loading.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

            }));
        }

        /// <summary>
        /// Reuses the SetGroupWindow instance held in its static self when there is one. The reuse
        /// path clears parent_report so the dialog serves this control through parent_position2.
        /// Otherwise a new window is built with argument 2 and owned by Prop.MainWindow.
        /// </summary>
        private void btn_group_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               
                if (SetGroupWindow.self == null)
                {
                    SetGroupWindow win = new SetGroupWindow(2);
                    win.Owner = Prop.MainWindow;
                    win.parent_position2 = this;
                    win.ShowDialog();
                }
                else
                {
                    SetGroupWindow.self.parent_report = null;
                    SetGroupWindow.self.parent_position2 = this;
                    SetGroupWindow.self.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_allclose_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void ClosePosition(PositionData pdata, int price_type = 0, int tick = 0)
        {
           
        }

        private void CloseStockPosition(PositionData pdata, int qty, int side, int price_type, int tick)
        {
           
        }

        private void CloseFutureOptionPosition(PositionData pdata, int qty, int side, int price_type, int tick)
        {

        }

        private void UseQuoteDataGreeks(PositionData pd)
        {
           
        }

        private void UseQuoteData(PositionData pd)
        {
           
        }

        // SetGroup執行的狀況 
        private void SetFilter(List<String> list_symbol = null)
        {
            // Phase one inserts every row of Common.list_all_position2 that the grid collection
            // lacks, ordered by Account + " " + Product. Existing rows are compared by a longer
            // key that also appends OptCombID and SpreadTypeString. A new row with the same
            // account and product is therefore a prefix of that key, compares lower, and goes
            // before the existing row.
            foreach (var newitem in Common.list_all_position2)
            {
                if (!Common.positionDatas2.Contains(newitem))
                {
                    bool is_add = false;

                    for (int i = 0; i < Common.positionDatas2.Count; i++)
                    {
                        // 依帳號+商品代碼排序插入
                        int comp = string.Compare(newitem.Account + " " + newitem.Product, Common.positionDatas2[i].Account + " " + Common.positionDatas2[i].Product + " " + Common.positionDatas2[i].OptCombID + " " + Common.positionDatas2[i].SpreadTypeString);

                        // Worked case: existing keys start "A X" and "C Y", and the new key is "B
                        // Z". At i = 0 comp is positive, and the look-ahead finds "B Z" below "C
                        // Y", so the row is inserted at index 1. If the look-ahead is not lower
                        // the loop moves on; past the last row, or on an exact tie, the row is
                        // appended.
                        if (comp < 0)
                        {
                            Common.positionDatas2.Insert(i, newitem);
                            is_add = true;
                            break;
                        }
                        else if (comp == 0)
                        {
                            Common.positionDatas2.Add(newitem);
                            is_add = true;
                            break;
                        }
                        else
                        {

                            if (i < Common.positionDatas2.Count - 1)
                            {
                                int comp2 = string.Compare(newitem.Account + " " + newitem.Product, Common.positionDatas2[i + 1].Account + " " + Common.positionDatas2[i + 1].Product + " " + Common.positionDatas2[i + 1].OptCombID + " " + Common.positionDatas2[i + 1].SpreadTypeString);
                                if (comp2 >= 0)
                                {
                                    continue;
                                }
                                else
                                {
                                    Common.positionDatas2.Insert(i + 1, newitem);
                                    is_add = true;
                                    break;
                                }
                            }
                            else
                            {
                                Common.positionDatas2.Add(newitem);
                                is_add = true;
                                break;
                            }
                        }
                    }
                    // Reached only when the collection was empty. Otherwise every iteration ends
                    // in an insert or an append, or continues to the last index, which appends.
                    if (!is_add)
                    {
                        Common.positionDatas2.Add(newitem);
                    }
                }



            }
            // Phase two walks a ToList copy so rows can be removed mid-loop. A row stays only by
            // reaching a continue; every other path falls through to the Remove at the end. Rows
            // dropped here remain in list_all_position2, so the next call reinserts them in phase
            // one and removes them again here.
            foreach (var olditem in Common.positionDatas2.ToList())
            {
                if (olditem != null)
                {
                    // Rows that are no longer in the master list are removed outright.
                    if (!Common.list_all_position2.Contains(olditem))
                    {
                        Common.positionDatas2.Remove(olditem);
                        continue;
                    }
                    else
                    {
                        // A row must belong to an account listed for the current
                        // ToggleButtons.groupID in Common.dict_groupID_showAcc. A row outside that
                        // list, or an unknown group ID, falls through to removal.
                        if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(olditem.BrokerID + "-" + olditem.Account))
                        {
                            // 商品篩選
                            if (list_filter_symbol.Count > 0 && !list_filter_symbol.Contains(olditem.Symbol))
                            {
                                Common.positionDatas2.Remove(olditem);
                                continue;
                            }

                            // 帳號篩選
                            if (list_filter_brokerAcc.Count > 0 && !list_filter_brokerAcc.Contains(olditem.BrokerID + "-" + olditem.Account))
                            {
                                Common.positionDatas2.Remove(olditem);
                                continue;
                            }

                            // 幣別
                            if (list_filter_currency.Count > 0 && !list_filter_currency.Contains(olditem.CurrencyToClient))
                            {
                                Common.positionDatas2.Remove(olditem);
                                continue;
                            }

                            // Rows with IsShow false are removed under every product type. Type 0
                            // keeps all shown rows, type 1 keeps symbols containing "TC.S.", and
                            // type 2 keeps those containing "TC.F.". Other types go on to the
                            // checks below.
                            if ((ToggleButtons.productType == 0 && olditem.IsShow) || (ToggleButtons.productType == 1 && olditem.Symbol.Contains(@"TC.S.") && olditem.IsShow) || (ToggleButtons.productType == 2 && olditem.Symbol.Contains(@"TC.F.") && olditem.IsShow))
                            {
                                continue;
                            }

                            else
                            {
                                // Without a symbol list, type 3 keeps shown rows whose symbol
                                // contains "TC.O." or "TC.F.", and no other type is kept here.
                                if (list_symbol == null || list_symbol.Count == 0)
                                {
                                    // productType 3 選擇權
                                    if (ToggleButtons.productType == 3 && (olditem.Symbol.Contains(@"TC.O.") || olditem.Symbol.Contains(@"TC.F.")) && olditem.IsShow)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    // With a symbol list, the symbol's first four and first three
                                    // dot-separated parts are matched against the list:
                                    // "P.Q.R.S.T" gives "P.Q.R.S" and "P.Q.R". Type 3 keeps
                                    // "TC.O." symbols and any prefix match, and type 4 keeps
                                    // prefix matches only. Symbols with fewer than four parts are
                                    // removed.
                                    var code = olditem.Symbol.Split('.');
                                    if (code.Length >= 4)
                                    {
                                        var subcode = string.Format("{0}.{1}.{2}.{3}", code[0], code[1], code[2], code[3]);
                                        var subcode2 = string.Format("{0}.{1}.{2}", code[0], code[1], code[2]);
                                        if (olditem.IsShow)
                                        {
                                            if (ToggleButtons.productType == 3)
                                            {
                                                if (olditem.Symbol.Contains(@"TC.O.") || list_symbol.Contains(subcode))
                                                {
                                                    continue;
                                                }
                                                else if (list_symbol.Contains(subcode2))
                                                {
                                                    continue;
                                                }
                                            }

                                            else if (ToggleButtons.productType == 4)
                                            {
                                                if (list_symbol.Contains(subcode))
                                                {
                                                    continue;
                                                }
                                                else if (list_symbol.Contains(subcode2))
                                                {
                                                    continue;
                                                }
                                            }
                                        }

                                    }



                                }
                            }
                        }
                    }
                }

                // Shared exit for every row that no rule above kept, including null entries.
                Common.positionDatas2.Remove(olditem);
            }
        }

        /// <summary>
        /// Every column drag that changes a display index calls SaveColumnSetting. The restore
        /// paths unhook this handler, so their own reordering does not trigger it.
        /// </summary>
        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }

        /// <summary>
        /// Single entry point for the registered framework messages. Group.ToString() picks the
        /// branch, and MsgData carries that branch's argument as text or as an object. Exceptions
        /// from every branch, such as parse failures or null data, are logged by the outer catch.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // 查詢失敗後顯示的窗口
                if (Group.ToString() == "OrderManager_ShowQueryPositionFailMsgWindow")
                {
                    // A non-numeric MsgData shows no dialog.
                    int dialog_type = 0;

                    if (int.TryParse(MsgData.ToString(), out dialog_type))
                    {
                        ShowQueryFaileMessageWindow(dialog_type);
                    }
                }

                // loading
                else if (Group.ToString() == "OrderManager_ShowLoadingPosition")
                {
                    // The loading overlay stays until OrderManager_PositionReloadOK or the
                    // query-failure dialog hides it.
                    border_loading.Visibility = Visibility.Visible;

                    string dictionaryPath = Prop.AppDictionariesRPath;
                    image_loading.GifSource = "pack://siteoforigin:,,,/" + dictionaryPath + "Images/loading.gif";
                }

                else if (Group.ToString() == "TCoreAPI_OnSymbolLookupUpdate")
                {
                    // Fills names only for master-list rows whose ProductName is still "", looking
                    // each one up by symbol.
                    foreach (var item in Common.list_all_position2.ToList())
                    {
                        if (item.ProductName == "")
                        {
                            item.ProductName = Util.GetSymbolName(item.Symbol);
                        }

                    }
                }
                // 查詢後刷新
                else if (Group.ToString() == "OrderManager_PositionReloadOK")
                {
                    // Cancels a pending reload timeout so it cannot fire after the reload has
                    // finished. It then restores the button text from a resource and hides the
                    // overlay.
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }

                    btn_reload.IsEnabled = true;
                    btn_reload.Content = Func.GetResource("PositionReport.k002", "Reload").ToString();

                    border_loading.Visibility = Visibility.Collapsed;
                }
                // 設定篩選
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    // An empty string filters without a symbol list. Otherwise the comma-separated
                    // text becomes the list: "A,B" gives ["A", "B"].
                    var para = MsgData.ToString();
                    if (para == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        List<string> list_symbol = para.Split(',').ToList();
                        SetFilter(list_symbol);
                    }
                }
                else if (Group.ToString() == "OrderManager_EnableAnalysisAll")
                {
                    var flag = MsgData.ToString();
                    // Only "1" enables it; any other text disables it.
                    sodata.EnableAnalysisAll = flag == "1" ? true : false;
                }
                // SetGroup 設定
                else if (Group.ToString() == "OrderManager_RefreshPositionData2" || Group.ToString() == "OrderManager_RefreshPositionData_Now" || Group.ToString() == "OrderManager_RefreshData")
                {
                    // While a group is active, a refresh must name that same group in MsgData, and
                    // empty data or another group's ID is ignored. With no active group, every
                    // refresh goes through.
                    if (ToggleButtons.groupID != "")
                    {
                        if (MsgData == null || MsgData.ToString() == "")
                        {
                            return;
                        }

                        string groupID = MsgData.ToString();
                        if (groupID != ToggleButtons.groupID)
                        {
                            return;
                        }
                    }

                    // IsAnalysisAll becomes true only when at least one shown row allows analysis
                    // and all such rows are in analysis. Two eligible rows both in analysis give
                    // true, one not in analysis gives false, and no eligible rows leave it false.
                    // It is computed from the rows shown before SetFilter runs.
                    sodata.IsAnalysisAll = false;
                    if (myDataGrid.Items.Count > 0)
                    {
                        bool flag = true;
                        int count = 0;
                        foreach (var obj in myDataGrid.Items)
                        {
                            var data = (PositionData)obj;
                            if (data.EnableAnalysis)
                            {
                                count++;
                                if (!data.IsAnalysis)
                                {
                                    flag = false;
                                    break;
                                }
                            }
                        }

                        if (count > 0)
                        {
                            sodata.IsAnalysisAll = flag;
                        }
                    }

                    SetFilter();
                }

                // 商品 策略切換
                else if (Group.ToString() == "OrderManager_ChangeProductType")
                {
                    // int.Parse throws on non-numeric data; the outer catch logs it and
                    // productType does not change.
                    int type = int.Parse(MsgData.ToString());
                    ToggleButtons.productType = type;
                }

                else if (Group.ToString() == "OrderManager_PositionColumnIndex")
                {
                    // Unhooks the display-index handler while the saved columns are reapplied, so
                    // the restore's own reordering does not call SaveColumnSetting. The handler is
                    // hooked back afterwards.
                    myDataGrid.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);

                    Common.RestoreDataGridColumnInfo(myDataGrid, "OrderManager_PositionColumnIndex", this);

                    myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                }
                else if (Group.ToString() == "OrderManager_ReCalcPL")
                {
                    // MsgData is a "BrokerID-Account" key. CalculatePL is called for every
                    // master-list row whose key matches, then SendTotalPLToMargin is called once
                    // for the account.
                    string broker_acc = MsgData.ToString();

                    foreach (var item in Common.list_all_position2.ToList())
                    {
                        if (item.BrokerID + "-" + item.Account == broker_acc)
                        {
                            CalculatePL(item);
                        }
                    }

                    SendTotalPLToMargin(broker_acc);
                }
                // 一鍵選擇到分析欄位　
                else if (Group.ToString() == "OrderManager_AddAllPosition")
                {
                    // Marks each shown row that allows analysis but is not yet in it. Only those
                    // newly marked rows are sent, in one OrderManager_PositionAddAnalysis message;
                    // rows already in analysis are not resent.
                    List<PositionData> items = new List<PositionData>();
                    foreach (var obj in myDataGrid.Items)
                    {
                        var data = (PositionData)obj;
                        if (data.EnableAnalysis && !data.IsAnalysis)
                        {
                            data.IsAnalysis = true;
                            items.Add(data);
                        }
                    }
                    Func.SendMessage(this, MessageType.SEND_TO_ALL, items, "OrderManager_PositionAddAnalysis");
                    sodata.IsAnalysisAll = true;
                }
                else if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    // These two messages switch the all-close and reload buttons together.
                    btn_allclose.IsEnabled = true;
                    btn_reload.IsEnabled = true;
                }
                else if (Group.ToString() == "OrderManager_DisableTradeButtons")
                {
                    btn_allclose.IsEnabled = false;
                    btn_reload.IsEnabled = false;
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // MsgData is "fontSize|rowHeight", so "16|34" sets 16 and 34. A missing or
                    // non-numeric part throws and is logged, possibly after the font size has
                    // already changed.
                    string[] sizeArr = MsgData.ToString().Split('|');
                    myDataGrid.FontSize = Convert.ToInt32(sizeArr[0]);
                    myDataGrid.RowHeight = Convert.ToInt32(sizeArr[1]);

                    // Queued at ApplicationIdle so it runs after the new sizes are laid out.
                    // Setting each width to 0 pixels and then back to Auto makes the columns
                    // re-measure for the new font.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                myDataGrid.Columns[i].Width = new DataGridLength(0, DataGridLengthUnitType.Pixel);
                                myDataGrid.Columns[i].Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                            }
                            myDataGrid.UpdateLayout();
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                        }

                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void StartRefreshTimer(int dueTime = 1000)
        {
            try
            {
                // Arms only when no refresh is pending. Calls made while one is waiting collapse
                // into the single SetFilter that this timer triggers after dueTime milliseconds,
                // 1000 by default.
                if (refreshTimer == null)
                {
                    refreshTimer = new Timer(new TimerCallback(RefreshView), null, dueTime, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void RefreshView(object state)
        {
            try
            {
                // The timer is released before SetFilter is queued, so a new StartRefreshTimer
                // call can arm another one. SetFilter is posted to the Dispatcher because a
                // threading timer calls back on a pool thread, while the collection it changes
                // feeds the grid's view.
                if (refreshTimer != null)
                {
                    refreshTimer.Dispose();
                    refreshTimer = null;
                }

                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    SetFilter();
                }));
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the grid's context menu. The item's Tag carries a MenuTagEnum value that
        /// subitem_Click reads back. An exception while building the item is logged, and the menu
        /// is returned without that item.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu content = new ContextMenu();
            try
            {
                MenuItem column_item = new MenuItem();
                column_item.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                column_item.Tag = (int)MenuTagEnum.MENUITEM_COLUMN_SETTING;
                column_item.FontSize = 14;
                column_item.Click += new RoutedEventHandler(subitem_Click);
                Image img = new Image();
                img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/tool.png", System.Drawing.Imaging.ImageFormat.Png, true);
                img.Height = 16;
                img.Width = 16;
                column_item.Icon = img;

                content.Items.Add(column_item);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return content;
        }

        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Cleared first, so a right click on empty space or a header leaves no stale row
                // for the add-to-quote and chart menu items.
                temp_position_data = null;
                DependencyObject obj = (DependencyObject)e.OriginalSource;

                //寻找DataGridCell或DataGridColumnHeader，如果点击位置不在DataGridRow中，则取消当前行的选择，如果点击在DataGridColumnHeader中不作处理
                while (obj != null && !(obj is DataGridCell) && !(obj is System.Windows.Controls.Primitives.DataGridColumnHeader))
                    obj = VisualTreeHelper.GetParent(obj);

                if (obj == null)
                {
                    return;
                }

                //判断点击方式是否点击到Header上
                if (obj is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    var header = obj as System.Windows.Controls.Primitives.DataGridColumnHeader;
                    frozenColumnIndex = header.DisplayIndex;
                }

                //如果点击在DataGridCell中，则记录当前DataGridRow的资料
                if (obj is DataGridCell)
                {
                    var cell = obj as DataGridCell;
                    // A cell click records its column's display index. It then walks further up to
                    // the DataGridRow and finds that row's item by its container index.
                    frozenColumnIndex = cell.Column.DisplayIndex;

                    while (obj != null && !(obj is DataGridRow))
                        obj = VisualTreeHelper.GetParent(obj);

                    var row = obj as DataGridRow;
                    if (row != null)
                    {
                        int index_row = FindRowIndex(row);
                        var data = myDataGrid.Items[index_row] as PositionData;
                        if (data != null)
                        {
                            temp_position_data = data;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps a row container back to its item index through the owning grid's
        /// ItemContainerGenerator.
        /// </summary>
        private int FindRowIndex(DataGridRow row)
        {
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            return dataGrid.ItemContainerGenerator.IndexFromContainer(row);
        }

        /// <summary>
        /// The Tag holds a MenuTagEnum value, parsed back to an int. The order-box case uses the
        /// grid's selected row, while the add-to-quote and chart cases use the row stored by the
        /// last right click.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;

                int tag = int.Parse(item.Tag.ToString());

                switch (tag)
                {
                    // 欄位設定
                    case (int)MenuTagEnum.MENUITEM_COLUMN_SETTING:
                        {
                            System.Windows.Point position = Mouse.GetPosition(item);
                            System.Windows.Point point = item.PointToScreen(position);
                            ShowSettingWindow(point);
                        }
                        break;

                    // 匯出資料
                    case (int)MenuTagEnum.MENUITEM_EXPORT_DATA:
                        {
                            Common.ExportCsv(myDataGrid, Func.GetResource("TradeReport.k623", "Position").ToString(), 2);
                        }
                        break;

                    // 開啟OrderBox
                    case (int)MenuTagEnum.MENUITEM_ORDER_BOX:
                        {
                            PositionData data = myDataGrid.SelectedItem as PositionData;
                            if (data != null)
                            {
                                ShowOrderBox(data, 1, 1);
                            }
                        }
                        break;

                    // 加到報價表
                    case (int)MenuTagEnum.MENUITEM_ADD_TO_QUOTE:
                        {
                            // The symbol is sent as a DataObject with I4_AddSymbol only when a row
                            // was right-clicked. The app launch is sent either way, as the
                            // configured app ID, "?" and the symbol: ID "X" with symbol "S" gives
                            // "X?S", and with no row just "X?".
                            string A01003_symbol = "";
                            if (temp_position_data != null)
                            {
                                A01003_symbol = temp_position_data.Symbol;
                            }

                            if (A01003_symbol != "")
                            {
                                TCoreService.DataObject obj = new TCoreService.DataObject();
                                obj.Symbol = A01003_symbol;

                                Func.SendMessage(this, MessageType.SEND_TO_ALL, obj, "I4_AddSymbol");
                            }

                            string appid = Func.GetAppCommonProperty("AppID_DomTrader", "A00026").ToString();
                            Func.SendMessage(System.Windows.Application.Current, MessageType.SEND_TO_ALL, appid + "?" + A01003_symbol, "I4_ExecApp");
                        }
                        break;

                    case (int)MenuTagEnum.MENUITEM_TO_CHART:
                        {
                            if (temp_position_data != null)
                            {
                                object result = null;
                                // Publishes the MCOPENCHART topic with the right-clicked symbol
                                // through the shared QuoteAPI, then logs the call.
                                QuoteAPI.TopicPublish("MCOPENCHART", 1, temp_position_data.Symbol, ref result);
                                Func.SystemLogger(LogStatus.INFO, this, "TopicPublish MCOPENCHART " + temp_position_data.Symbol);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens ColumnSettingWindow, given this control, as a modal dialog centered on its owner.
        /// </summary>
        private void ShowSettingWindow(System.Windows.Point point)
        {
            try
            {
                ColumnSettingWindow setting = new ColumnSettingWindow(this);

                setting.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                setting.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The row captured by the last right click on a cell. The add-to-quote and chart menu
        /// items read it.
        /// </summary>
        private PositionData temp_position_data;
        /// <summary>
        /// Applies ColumnSettingWindow.colDatas to the grid by matching each column's header text
        /// to an entry Name. A column with an empty header matches the entry named by the K-Bar
        /// resource string. The first matching entry wins, a column with no entry keeps its
        /// visibility, and SaveColumnSetting runs at the end.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                foreach (var item in myDataGrid.Columns)
                {
                    DataGridTextColumn textColumn = item as DataGridTextColumn;
                    if (textColumn != null)
                    {
                        foreach (var cdata in ColumnSettingWindow.colDatas)
                        {
                            if (textColumn.Header.ToString() == cdata.Name)
                            {
                                textColumn.Visibility = cdata.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                            else if (textColumn.Header.ToString() == "" && cdata.Name == (Func.GetResource("Quote.k19", "K-Bar")).ToString())
                            {
                                textColumn.Visibility = cdata.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }

                        continue;
                    }


                    DataGridTemplateColumn templateColumn = item as DataGridTemplateColumn;
                    if (templateColumn != null)
                    {
                        foreach (var cdata in ColumnSettingWindow.colDatas)
                        {
                            if (templateColumn.Header.ToString() == cdata.Name)
                            {
                                templateColumn.Visibility = cdata.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                            else if(templateColumn.Header.ToString() == "" && cdata.Name == (Func.GetResource("Quote.k19", "K-Bar")).ToString())
                            {
                                templateColumn.Visibility = cdata.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                }

                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Walks the columns in collection order and builds two parallel lists: 1 or 0 for visible,
        /// and each column's DisplayIndex. Three columns with the middle one hidden and the last
        /// two swapped give [1, 0, 1] and [0, 2, 1]. Columns that are neither text nor template
        /// columns are left out of both lists.
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                //顯示or隱藏
                List<int> column_check = new List<int>();
                //欄位順序
                List<int> column_dix = new List<int>();

                foreach (var item in myDataGrid.Columns)
                {
                    DataGridTextColumn col = item as DataGridTextColumn;
                    if (col != null)
                    {
                        column_check.Add((col.Visibility == Visibility.Visible) ? 1 : 0);
                        column_dix.Add(col.DisplayIndex);
                        continue;
                    }

                    DataGridTemplateColumn temp = item as DataGridTemplateColumn;
                    if (temp != null)
                    {
                        column_check.Add((temp.Visibility == Visibility.Visible) ? 1 : 0);
                        column_dix.Add(temp.DisplayIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reapplies the constructor's rule: columns whose header is null, empty or "NULLCOL" are
        /// collapsed, with template headers trimmed of spaces. It only hides columns and never
        /// shows one.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                foreach (var item in self.myDataGrid.Columns)
                {
                    DataGridTextColumn textColumn = item as DataGridTextColumn;
                    if (textColumn != null)
                    {
                        if (textColumn.Header == null || textColumn.Header.ToString() == "" || textColumn.Header.ToString() == "NULLCOL")
                        {
                            textColumn.Visibility = Visibility.Collapsed;
                        }
                    }


                    DataGridTemplateColumn templateColumn = item as DataGridTemplateColumn;
                    if (templateColumn != null)
                    {
                        if (templateColumn.Header == null || templateColumn.Header.ToString() == "" || templateColumn.Header.ToString().Trim(new char[] { ' ' }) == "NULLCOL")
                        {
                            templateColumn.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Loaded can fire more than once in WPF, so the setup below runs only under isFirstLoad.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    
                    //TargetSymbolList
                    string code = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    // TargetSymbolList is a comma-separated symbol list; an empty value means
                    // filtering without one.
                    if (code == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        List<string> list_symbol = code.Split(',').ToList();
                        SetFilter(list_symbol);
                    }
                    
                    try
                    {
                        //不顯示欄位工具列或不顯示Account分組
                        bool is_show_account = true;
                        // Tag examples: "0,1:2,5" hides the toolbar, keeps account grouping and
                        // shows only columns 2 and 5. "1:" keeps the toolbar and leaves the
                        // columns alone. "3,4", with no colon, shows only columns 3 and 4. Column
                        // numbers are collection indices, not display positions.
                        if (this.Tag != null)
                        {
                            //Tag格式為「0,1:1,2,3」或「0:1,2,3」或「1,2,3」
                            //前段：0:不顯示欄位工具列, 1:顯示欄位工具列；第二碼0:不分組
                            //後段：指定顯示的欄位編號
                            string tag_str = this.Tag.ToString();
                            string[] col_arr = new string[0];
                            if (tag_str.IndexOf(":") > 0)
                            {
                                string[] temp = tag_str.Split(':');
                                // A head without a comma only controls the toolbar; grouping stays
                                // on.
                                if (temp[0].Contains(','))
                                {
                                    string[] head = temp[0].Split(',');
                                    //判斷有無欄位工具列
                                    if (head[0] == "0")
                                    {
                                        grid_buttons.Visibility = Visibility.Collapsed;
                                    }
                                    //判斷有無分組
                                    if (head[1] == "0")
                                    {
                                        is_show_account = false;
                                    }
                                }
                                else
                                {
                                    //判斷有無欄位工具列
                                    if (temp[0] == "0")
                                    {
                                        grid_buttons.Visibility = Visibility.Collapsed;
                                    }
                                }

                                //留空為不指定欄位
                                if (temp[1].Trim() != "")
                                {
                                    col_arr = temp[1].Split(',');
                                }
                            }
                            else
                            {
                                col_arr = tag_str.Split(',');
                            }

                            // Every column is set: listed indices become visible and all others
                            // are collapsed, including columns the constructor had already hidden.
                            if (col_arr.Count() != 0)
                            {
                                for (int i = 0; i < myDataGrid.Columns.Count; i++)
                                {

                                    if (col_arr.Contains(i.ToString()))
                                    {
                                        myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                                    }
                                }
                            }

                        }
                        
                        //建立分組
                        if (is_show_account)
                        {
                            // Groups the rows by their ShowAccount property, labelled with the
                            // PositionReport.k03 resource text.
                            List<string> I4_list = new List<string>();
                            I4_list.Add("ShowAccount");
                            List<string> I4_grouplist = new List<string>();
                            I4_grouplist.Add(Func.GetResource("PositionReport.k03").ToString());
                            SetGroup(I4_list, I4_grouplist);
                        }

                        // RestoreColumnSetting runs with the display-index handler unhooked, so it
                        // does not trigger SaveColumnSetting.
                        myDataGrid.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);

                        RestoreColumnSetting();

                        myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
                
                // Runs on every Loaded, including right after the first-load block, and always
                // without a symbol list.
                SetFilter();

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The checkbox's Tag object is broadcast with add-analysis or remove-analysis, depending
        /// on the new check state. IsAnalysisAll is then recomputed by the same rule as the refresh
        /// messages, and the grid is refiltered.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var chkBox = sender as CheckBox;
                if (chkBox != null && chkBox.Tag != null)
                {
                    object data = chkBox.Tag;

                    if (chkBox.IsChecked == true)
                    {
                        Func.SendMessage(this, MessageType.SEND_TO_ALL, data, "OrderManager_PositionAddAnalysis");
                    }
                    else
                    {
                        Func.SendMessage(this, MessageType.SEND_TO_ALL, data, "OrderManager_PositionRemoveAnalysis");
                    }

                    sodata.IsAnalysisAll = false;
                    if (myDataGrid.Items.Count > 0)
                    {
                        bool flag = true;
                        int count = 0;
                        foreach (var obj in myDataGrid.Items)
                        {
                            var data2 = (PositionData)obj;
                            if (data2.EnableAnalysis)
                            {
                                count++;
                                if (!data2.IsAnalysis)
                                {
                                    flag = false;
                                    break;
                                }
                            }
                        }

                        if (count > 0)
                        {
                            sodata.IsAnalysisAll = flag;
                        }
                    }

                    SetFilter();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 出現orderBox
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {

                // The Tag picks side and type for ShowOrderBox on the selected row: "0" gives side
                // 0 type 1, "1" gives side 1 type 1, "2" gives side 2 type 1, and "3" gives side 1
                // type 2.
                var gridd = sender as Grid;
                if (gridd != null && gridd.Tag != null)
                {
                    PositionData data = myDataGrid.SelectedItem as PositionData;

                    // 買
                    if (gridd.Tag.ToString() == "0")
                    {
                        ShowOrderBox(data, 0, 1);
                    }
                    //買進沖銷
                    else if (gridd.Tag.ToString() == "1")
                    {
                        ShowOrderBox(data, 1, 1);
                    }
                    //賣出平倉
                    else if (gridd.Tag.ToString() == "2")
                    {
                        ShowOrderBox(data, 2, 1);
                    }
                    //沖銷
                    else if (gridd.Tag.ToString() == "3")
                    {
                        ShowOrderBox(data, 1, 2);
                    }
                }               
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        ///<summary>
        ///type: 0委託 1平倉 2沖銷
        ///</summary>
        private void ShowOrderBox(PositionData pdata, int side, int type)
        {
            try
            {
                // Quantity for a new order: 100 for symbols starting with "TC.S.", otherwise 1.
                // Close and offset orders use the row's available or covered quantity instead.
                int unit = 1;
                if (pdata.Symbol.StartsWith("TC.S."))
                {
                    unit = 100;
                }

                // The window and its OrderBox are built only on first use. Later calls reuse them
                // through SetData with the same arguments, so the two paths must be changed
                // together.
                if (orderBoxWin == null)
                {
                    orderBoxWin = new OrderBoxWindow();

                    OrderBox orderbox;
                    if (type == 0)
                    {
                        if (side == 0)
                        {
                            orderbox = new OrderBox((int)Define.OrderBoxKind.SingleOrder, pdata.Account, pdata.BrokerID, pdata.Symbol, unit, side, "", null, 0, "0", false);
                        }

                        else if (side == 1)
                        {
                            orderbox = new OrderBox((int)Define.OrderBoxKind.SingleOrder, pdata.Account, pdata.BrokerID, pdata.Symbol, unit, side, "", null, 0, "0", false);
                        }

                        else
                        {
                            orderbox = new OrderBox((int)Define.OrderBoxKind.SingleOrder, pdata.Account, pdata.BrokerID, pdata.Symbol, unit, side, "", null, 0, "0", false);
                        }                          
                        ((ContentControl)orderBoxWin).Content = orderbox;
                    }
                    else if (type == 1)
                    {
                        // For a close with side 0, the sign of the row's Qty chooses the quantity:
                        // Qty 3 uses LongAvailable, and Qty -2 or 0 uses ShortAvailable. Side 1
                        // uses LongAvailable and any other side ShortAvailable.
                        if (side == 0)
                        {
                            if (pdata.Qty > 0)
                            {
                                orderbox = new OrderBox((int)Define.OrderBoxKind.CloseOrder, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.LongAvailable, side, "", null, 0, "0", false);
                            }

                            else
                            {
                                orderbox = new OrderBox((int)Define.OrderBoxKind.CloseOrder, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.ShortAvailable, side, "", null, 0, "0", false);
                            }
                        }
                        //PositionData 可平倉部位
                        else if (side == 1)
                        {
                            orderbox = new OrderBox((int)Define.OrderBoxKind.CloseOrder, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.LongAvailable, side, "", null, 0, "0", false);
                        }                     
                        else
                        {
                            orderbox = new OrderBox((int)Define.OrderBoxKind.CloseOrder, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.ShortAvailable, side, "", null, 0, "0", false);
                        }

                        ((ContentControl)orderBoxWin).Content = orderbox;
                    }
                    else if (type == 2)
                    {
                        // Type 2 passes the type value itself as the box kind, with the row's
                        // Covered quantity. Both side branches build the same box.
                        if (side == 1)
                        {
                            orderbox = new OrderBox(type, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", null, 0, "0", false);
                        }
                        else
                        {
                            orderbox = new OrderBox(type, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", null, 0, "0", false);
                        }

                        ((ContentControl)orderBoxWin).Content = orderbox; 
                    }

                    orderBoxWin.ShowInTaskbar = true;
                    orderBoxWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    Window win = Window.GetWindow(this);
                    orderBoxWin.Owner = win;
                }
                else
                {
                    var orderBox = orderBoxWin.Content as OrderBox;
                    if (orderBox != null)
                    {
                        if (type == 0)
                        {
                            if (side == 0)
                            {
                                orderBox.SetData((int)Define.OrderBoxKind.SingleOrder, pdata.Account, pdata.BrokerID, pdata.Symbol, unit, side, "", null, 0, "0", false);
                            }

                            else if (side == 1)
                            {
                                orderBox.SetData((int)Define.OrderBoxKind.SingleOrder, pdata.Account, pdata.BrokerID, pdata.Symbol, unit, side, "", null, 0, "0", false);
                            }

                            else
                            {
                                orderBox.SetData((int)Define.OrderBoxKind.SingleOrder, pdata.Account, pdata.BrokerID, pdata.Symbol, unit, side, "", null, 0, "0", false);
                            }                         
                        }

                        //因為「SumLongQty - SumShortQty = Qty」，以pdata.Qty正負判斷平倉數量取多方或空方可平倉數
                        else if (type == 1)
                        {
                            if (side == 0)
                            {
                                if (pdata.Qty > 0)
                                {
                                    orderBox.SetData((int)Define.OrderBoxKind.CloseOrder, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.LongAvailable, side, "", null, 0, "0", false);
                                }

                                else
                                {
                                    orderBox.SetData((int)Define.OrderBoxKind.CloseOrder, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.ShortAvailable, side, "", null, 0, "0", false);
                                }
                            }
                            else if (side == 1)
                            {
                                orderBox.SetData((int)Define.OrderBoxKind.CloseOrder, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.LongAvailable, side, "", null, 0, "0", false);
                            }
                            else
                            {
                                orderBox.SetData((int)Define.OrderBoxKind.CloseOrder, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.ShortAvailable, side, "", null, 0, "0", false);
                            }
                        }

                        //type 0委託 1平倉 2沖銷
                        else if (type == 2)
                        {
                            if (side == 1)
                            {
                                orderBox.SetData(type, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", null, 0, "0", false);  
                            }
                            else
                            {
                                orderBox.SetData(type, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", null, 0, "0", false);  
                            }
                        }
                    }
                }

                // Centers the box on the main window from actual sizes. Main Top 100 and height
                // 800 with a box 400 high give Top 100 + (800 - 400) / 2 = 300, and Left is
                // computed the same way. ShowDialog then blocks until the box closes.
                orderBoxWin.Top = Application.Current.MainWindow.Top + (Application.Current.MainWindow.ActualHeight - orderBoxWin.ActualHeight) / 2;
                orderBoxWin.Left = Application.Current.MainWindow.Left + (Application.Current.MainWindow.ActualWidth - orderBoxWin.ActualWidth) / 2;
                orderBoxWin.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Grid_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Tag "1" opens side 2 and Tag "2" opens side 1, both passing
                // OrderBoxKind.SingleOrder's value as the type. Button_Click repeats this mapping
                // for buttons.
                var gridd = sender as Grid;
                if (gridd != null && gridd.Tag != null)
                {
                    PositionData data = myDataGrid.SelectedItem as PositionData;

                    if (gridd.Tag.ToString() == "1")
                    {
                        ShowOrderBox(data, 2, (int)Define.OrderBoxKind.SingleOrder);
                    }
                    else if (gridd.Tag.ToString() == "2")
                    {
                        ShowOrderBox(data, 1, (int)Define.OrderBoxKind.SingleOrder);
                    }
                }               
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var btns = sender as Button;
                if (btns != null && btns.Tag != null)
                {
                    PositionData data = myDataGrid.SelectedItem as PositionData;
                    if (btns.Tag.ToString() == "1")
                    {
                        ShowOrderBox(data, 2, (int)Define.OrderBoxKind.SingleOrder);
                    }
                    else if (btns.Tag.ToString() == "2")
                    {
                        ShowOrderBox(data, 1, (int)Define.OrderBoxKind.SingleOrder);
                    }
                }               
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Image_MouseLeftButtonUp_positive(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The Tag carries the row. For symbols containing ".CZCE." the check is on
                // SumLongQty, and for others on LongAvailable. A positive value opens
                // ExerciseWindow; otherwise the shortage is logged and DialogWindow 10 is shown.
                var img = sender as Image;
                PositionData pdata = img.Tag as PositionData;

                if (pdata.Symbol.Contains(".CZCE."))
                {
                    if (pdata.SumLongQty > 0)
                    {
                        ExerciseWindow wid = new ExerciseWindow(pdata);
                        wid.ShowDialog();
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.INFO, this, "可行权数量不足 Symbol="+pdata.Symbol+" SumLongQty=" + pdata.SumLongQty);
                        DialogWindow dw = new DialogWindow(10, true);
                        dw.Owner = Application.Current.MainWindow;
                        dw.ShowDialog();
                    }
                }
                else
                {
                    if (pdata.LongAvailable > 0)
                    {
                        ExerciseWindow wid = new ExerciseWindow(pdata);
                        wid.ShowDialog();
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.INFO, this, "可行权数量不足 Symbol=" + pdata.Symbol + " LongAvailable=" + pdata.LongAvailable);
                        DialogWindow dw = new DialogWindow(10, true);
                        dw.Owner = Application.Current.MainWindow;
                        dw.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Image_MouseLeftButtonUp_negative(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Shows DialogWindow 9, owned by the main window, on every click without checking
                // the row.
                DialogWindow dw = new DialogWindow(9, true);
                dw.Owner = Application.Current.MainWindow;
                dw.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void image_filter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Builds the shared popup for the filter named by the image's Tag. Currently
                // selected values come first as checked boxes, then unchecked boxes for the other
                // values found on shown rows of the active group's accounts. Each list is sorted
                // and has no duplicates.
                var img = sender as Image;
                floatingFilter.PlacementTarget = img;

                stackPanel_product.Children.Clear();

                if (img.Tag != null)
                {
                    filter_type = img.Tag.ToString();
                    if (filter_type == "product")
                    {
                        list_filter_symbol.Sort();
                        // The temp list is used twice. Here it gathers the unselected candidates;
                        // when the popup opens below, it is refilled with a copy of the current
                        // selection for btn_filter_cancel_Click to restore.
                        list_filter_symbol_temp.Clear();
                        foreach (var item in list_filter_symbol)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = item;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            cb.Click += new RoutedEventHandler(checkBox_Click);
                            cb.Content = Util.GetProductShowName(item);

                            string symbol_name = Util.GetSymbolName(item);
                            // Only symbols starting with "TC.S" get their name appended in
                            // parentheses.
                            if (!string.IsNullOrEmpty(symbol_name) && item.StartsWith("TC.S"))
                            {
                                cb.Content += "(" + symbol_name + ")";
                            }

                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = (SolidColorBrush)Func.GetResource("DataGridFG");
                            }

                            sp.Children.Add(cb);

                            stackPanel_product.Children.Add(sp);
                        }

                        foreach (var obj in Common.list_all_position2.ToList())
                        {
                            var data = obj;
                            if (data.IsShow)
                            {
                                if (!list_filter_symbol.Contains(data.Symbol) && Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account) && !list_filter_symbol_temp.Contains(data.Symbol))//Symbol
                                {
                                    list_filter_symbol_temp.Add(data.Symbol);
                                }
                            }
                        }

                        list_filter_symbol_temp.Sort();
                        foreach (var item in list_filter_symbol_temp)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = item;
                            cb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            cb.Click += new RoutedEventHandler(checkBox_Click);
                            cb.Content = Util.GetProductShowName(item);

                            string symbol_name = Util.GetSymbolName(item);
                            if (!string.IsNullOrEmpty(symbol_name) && item.StartsWith("TC.S"))
                            {
                                cb.Content += "(" + symbol_name + ")";
                            }

                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = (SolidColorBrush)Func.GetResource("DataGridFG");
                            }

                            sp.Children.Add(cb);

                            stackPanel_product.Children.Add(sp);
                        }

                        // Opening the popup also sets the select-all caption for this filter. If
                        // the popup is already open, only its rows are rebuilt.
                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = Func.GetResource("PositionReport.k04", "").ToString();

                            list_filter_symbol_temp.Clear();
                            foreach (var item in list_filter_symbol)
                            {
                                list_filter_symbol_temp.Add(item);
                            }
                        }
                    }
                    else if (filter_type == "account")
                    {
                        list_filter_brokerAcc.Sort();
                        list_filter_brokerAcc_temp.Clear();
                        foreach (var item in list_filter_brokerAcc)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = item;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            cb.Click += new RoutedEventHandler(checkBox_Click);

                            TextBlock tb = new TextBlock();
                            // Account keys are shown with the broker ID replaced by its broker
                            // name. Key "b-x-y" splits into three parts and shows the name for b
                            // followed by "-x-y". A key without '-' is shown as it is.
                            string[] str = item.Split(new char[] { '-' });
                            if (str.Length > 1)
                            {
                                string broker_id = str[0];
                                string broker_name = Util.GetBrokerName(broker_id);
                                string display = broker_name;
                                for (int i = 1; i < str.Length; i++)
                                {
                                    display += "-" + str[i];
                                }
                                tb.Text = display;
                            }
                            else
                            {
                                tb.Text = item;
                            }
                            cb.Content = tb;

                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = (SolidColorBrush)Func.GetResource("DataGridFG");
                            }

                            sp.Children.Add(cb);

                            stackPanel_product.Children.Add(sp);
                        }

                        foreach (var obj in Common.list_all_position2.ToList())
                        {
                            var data = obj;
                            var key = data.BrokerID + "-" + data.Account;
                            if (data.IsShow)
                            {
                                if (!list_filter_brokerAcc.Contains(key) && Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(key) && !list_filter_brokerAcc_temp.Contains(key))
                                {
                                    list_filter_brokerAcc_temp.Add(key);
                                }
                            }
                        }

                        list_filter_brokerAcc_temp.Sort();
                        foreach (var item in list_filter_brokerAcc_temp)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = item;
                            cb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            cb.Click += new RoutedEventHandler(checkBox_Click);

                            TextBlock tb = new TextBlock();
                            string[] str = item.Split(new char[] { '-' });
                            if (str.Length > 1)
                            {
                                string broker_id = str[0];
                                string broker_name = Util.GetBrokerName(broker_id);
                                string display = broker_name;
                                for (int i = 1; i < str.Length; i++)
                                {
                                    display += "-" + str[i];
                                }
                                tb.Text = display;
                            }
                            else
                            {
                                tb.Text = item;
                            }
                            cb.Content = tb;

                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = (SolidColorBrush)Func.GetResource("DataGridFG");
                            }

                            sp.Children.Add(cb);

                            stackPanel_product.Children.Add(sp);
                        }

                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = Func.GetResource("PositionReport.k03", "").ToString();

                            list_filter_brokerAcc_temp.Clear();
                            foreach (var item in list_filter_brokerAcc)
                            {
                                list_filter_brokerAcc_temp.Add(item);
                            }
                        }
                    }
                    else if (filter_type == "currency")
                    {
                        // Currency values are shown as their raw text, with no name lookup.
                        list_filter_currency.Sort();
                        list_filter_currency_temp.Clear();
                        foreach (var item in list_filter_currency)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = item;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            cb.Click += new RoutedEventHandler(checkBox_Click);
                            cb.Content = item;

                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = (SolidColorBrush)Func.GetResource("DataGridFG");
                            }

                            sp.Children.Add(cb);

                            stackPanel_product.Children.Add(sp);
                        }

                        foreach (var obj in Common.list_all_position2.ToList())
                        {
                            var data = obj;
                            string key = data.CurrencyToClient;
                            if (data.IsShow)
                            {
                                if (!list_filter_currency.Contains(key) && Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account) && !list_filter_currency_temp.Contains(key))
                                {
                                    list_filter_currency_temp.Add(key);
                                }
                            }
                        }

                        list_filter_currency_temp.Sort();
                        foreach (var item in list_filter_currency_temp)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();
                            cb.Tag = item;
                            cb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            cb.Click += new RoutedEventHandler(checkBox_Click);
                            cb.Content = item;

                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = (SolidColorBrush)Func.GetResource("DataGridFG");
                            }

                            sp.Children.Add(cb);

                            stackPanel_product.Children.Add(sp);
                        }

                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = Func.GetResource("PositionReport.k42", "").ToString();

                            list_filter_currency_temp.Clear();
                            foreach (var item in list_filter_currency)
                            {
                                list_filter_currency_temp.Add(item);
                            }
                        }
                    }
                }
                // Marks the mouse-down as handled so it goes no further up the element tree.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A box click edits the applied list for filter_type at once, adding on check and
                // removing on uncheck; SetFilter runs only on OK. Select-all is then checked only
                // when every row's box is checked. Each popup row is expected to be a StackPanel
                // whose first child is the CheckBox.
                CheckBox cb = sender as CheckBox;
                if (cb.Tag != null)
                {
                    if (filter_type == "product")
                    {
                        string symbol = cb.Tag.ToString();
                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_symbol.Contains(symbol))
                            {
                                list_filter_symbol.Add(symbol);
                            }
                        }
                        else
                        {
                            if (list_filter_symbol.Contains(symbol))
                            {
                                list_filter_symbol.Remove(symbol);
                            }
                        }
                    }
                    else if (filter_type == "account")
                    {
                        string key = cb.Tag.ToString();
                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_brokerAcc.Contains(key))
                            {
                                list_filter_brokerAcc.Add(key);
                            }
                        }
                        else
                        {
                            if (list_filter_brokerAcc.Contains(key))
                            {
                                list_filter_brokerAcc.Remove(key);
                            }
                        }
                    }
                    else if (filter_type == "currency")
                    {
                        string key = cb.Tag.ToString();
                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_currency.Contains(key))
                            {
                                list_filter_currency.Add(key);
                            }
                        }
                        else
                        {
                            if (list_filter_currency.Contains(key))
                            {
                                list_filter_currency.Remove(key);
                            }
                        }
                    }

                    bool flag = true;
                    foreach (StackPanel sp in stackPanel_product.Children)
                    {
                        CheckBox red = (CheckBox)sp.Children[0];
                        if (red.IsChecked == false)
                        {
                            flag = false;
                            break;
                        }
                    }

                    if (flag)
                    {
                        checkBox_filterAll.IsChecked = true;
                    }
                    else
                    {
                        checkBox_filterAll.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void floatingProductFilter_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void btn_filter_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes the popup and clears the temp list. It then gives the edited column's
                // header the "2" style while a filter is active and the plain style otherwise,
                // using the "_white" variants in the dark theme. Product and account use fixed
                // column indices 4 and 3, and currency finds its column by header text.
                floatingFilter.IsOpen = false;

                if (filter_type == "product")
                {
                    list_filter_symbol_temp.Clear();
                    if (list_filter_symbol.Count > 0)
                    {
                        Style s = this.Resources["ProductColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            s = this.Resources["ProductColumnHeaderStyle2_white"] as Style;
                        }
                        myDataGrid.Columns[4].HeaderStyle = s;
                    }
                    else
                    {
                        Style s = this.Resources["ProductColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            s = this.Resources["ProductColumnHeaderStyle_white"] as Style;
                        }
                        myDataGrid.Columns[4].HeaderStyle = s;
                    }
                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc_temp.Clear();
                    if (list_filter_brokerAcc.Count > 0)
                    {
                        Style s = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            s = this.Resources["ShowAccountColumnHeaderStyle2_white"] as Style;
                        }
                        myDataGrid.Columns[3].HeaderStyle = s;
                    }
                    else
                    {
                        Style s = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            s = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                        }
                        myDataGrid.Columns[3].HeaderStyle = s;
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency_temp.Clear();
                    if (list_filter_currency.Count > 0)
                    {
                        foreach (var item in myDataGrid.Columns)
                        {
                            DataGridTextColumn col = item as DataGridTextColumn;
                            if (col != null)
                            {
                                if (col.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                                {
                                    Style s = this.Resources["CurrencyColumnHeaderStyle2"] as Style;
                                    if (Common.AppExtendedResources == "Dark")
                                    {
                                        s = this.Resources["CurrencyColumnHeaderStyle2_white"] as Style;
                                    }
                                    col.HeaderStyle = s;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in myDataGrid.Columns)
                        {
                            DataGridTextColumn col = item as DataGridTextColumn;
                            if (col != null)
                            {
                                if (col.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                                {
                                    Style s = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                                    if (Common.AppExtendedResources == "Dark")
                                    {
                                        s = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;
                                    }
                                    col.HeaderStyle = s;
                                    break;
                                }
                            }
                        }
                    }
                }

                // The clear-filter button shows while any of the three filters has values.
                if (list_filter_currency.Count == 0 && list_filter_symbol.Count == 0 && list_filter_brokerAcc.Count==0)
                {
                    btn_clearFilter.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btn_clearFilter.Visibility = Visibility.Visible;
                }

                SetFilter();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkBox_filterAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Select-all adds every listed value to the product, account or currency selection.
                if (checkBox_filterAll.IsChecked == true)
                {
                    foreach (StackPanel sp in stackPanel_product.Children)
                    {
                        CheckBox cb = (CheckBox)sp.Children[0];
                        if (cb != null)
                        {
                            cb.IsChecked = true;
                            string symbol = cb.Tag.ToString();
                            if (filter_type == "product")
                            {
                                if (!list_filter_symbol.Contains(symbol))
                                {
                                    list_filter_symbol.Add(symbol);
                                }
                            }
                            else if (filter_type == "account")
                            {
                                if (!list_filter_brokerAcc.Contains(symbol))
                                {
                                    list_filter_brokerAcc.Add(symbol);
                                }
                            }
                            else if (filter_type == "currency")
                            {
                                if (!list_filter_currency.Contains(symbol))
                                {
                                    list_filter_currency.Add(symbol);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (filter_type == "product")
                    {
                        list_filter_symbol.Clear();
                    }
                    else if (filter_type == "account")
                    {
                        list_filter_brokerAcc.Clear();
                    }
                    else if (filter_type == "currency")
                    {
                        list_filter_currency.Clear();
                    }

                    foreach (StackPanel sp in stackPanel_product.Children)
                    {
                        CheckBox cb = (CheckBox)sp.Children[0];
                        if (cb != null)
                        {
                            cb.IsChecked = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_filter_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cancel restores the current list from the snapshot taken when the popup opened,
                // then closes the popup without refiltering or restyling.
                if (filter_type == "product")
                {
                    list_filter_symbol.Clear();
                    foreach (var item in list_filter_symbol_temp)
                    {
                        list_filter_symbol.Add(item);
                    }
                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc.Clear();
                    foreach (var item in list_filter_brokerAcc_temp)
                    {
                        list_filter_brokerAcc.Add(item);
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency.Clear();
                    foreach (var item in list_filter_currency_temp)
                    {
                        list_filter_currency.Add(item);
                    }
                }

                floatingFilter.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Stores the expanded state per Tag in the static Converter.IsExpandConverter.dict.
            // Expander_Collapsed stores false under the same key.
            var expander = sender as Expander;
            if (expander.Tag != null)
            {
                string tag = expander.Tag.ToString();
                Converter.IsExpandConverter.dict[tag] = true;
            }
        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            var expander = sender as Expander;
            if (expander.Tag != null)
            {
                string tag = expander.Tag.ToString();
                Converter.IsExpandConverter.dict[tag] = false;
            }
        }

        public void SetGroup(List<string> list, List<string> grouplist)
        {
            try
            {
                // A null view returns before anything changes. Otherwise the view's grouping is
                // replaced with one PropertyGroupDescription per property name, in order, so later
                // names nest inside earlier ones.
                if (view == null)
                {
                    return;
                }

                view.GroupDescriptions.Clear();

                for (int i = 0; i < list.Count; i++)
                {
                    view.GroupDescriptions.Add(new PropertyGroupDescription(list[i]));
                }

                group_list.Clear();
                if (grouplist.Count == 0)
                {
                    txt_group.Text = Func.GetResource("TradeReport.k43").ToString();
                }
                else
                {
                    if (myDataGrid.GroupStyle.Count == 0)
                    {
                        GroupStyle groupStyle = new GroupStyle();
                        groupStyle.ContainerStyleSelector = this.FindResource("groupItemStyleSelector") as GroupItemStyleSelector3;
                        myDataGrid.GroupStyle.Add(groupStyle);
                    }

                    // The label joins grouplist with " > " inside full-width parentheses:
                    // ["Account", "Product"] gives "（Account > Product）". An empty grouplist shows
                    // a resource text instead.
                    txt_group.Text = "（";
                    for (int i = 0; i < grouplist.Count; i++)
                    {
                        if (i > 0)
                        {
                            txt_group.Text += " > ";
                        }
                        txt_group.Text += grouplist[i];
                        group_list.Add(grouplist[i]);
                    }
                    txt_group.Text += "）";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        private void myDataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var dataGrid = (DataGrid)sender;
            // Only reacts while the grid is grouping and on horizontal scrolls; vertical scrolling
            // leaves the group headers alone.
            if (!dataGrid.IsGrouping)
            {
                return;
            }
            if (e.HorizontalChange != 0) //Handling only Horizontal Translation
            {
                TraverseVisualTree(dataGrid, e.HorizontalOffset); //Central function taking DataGrid and horizontal translation as parameter
            }
        }

        /// <summary>
        /// Logic for Horizontally translating GroupRow header content.
        /// Call this method on ScrollChanged event for DataGrid.
        /// </summary>
        /// <param name="reference">Starting point which always is DataGrid</param>
        /// <param name="offset">Length fo translation along X-axis</param>
        private void TraverseVisualTree(DependencyObject reference, double offset)
        {
            // Recurses through the visual tree and gives every ToggleButton that is not a CheckBox
            // a left margin equal to the scroll offset: offset 120 gives Margin(120, 0, 0, 0).
            // CheckBox is excluded because it derives from ToggleButton, and a ToggleButton's own
            // children are not visited.
            int Children = VisualTreeHelper.GetChildrenCount(reference);
            if (Children == 0)
                return;
            else
            {
                for (int cnt = 0; cnt < Children; cnt++)
                {
                    DependencyObject Child = VisualTreeHelper.GetChild(reference, cnt);
                    if (Child is ToggleButton)
                    {
                        if (!(Child is CheckBox))
                        {
                            ToggleButton TC = (ToggleButton)Child;
                            TC.Margin = new Thickness(offset, 0, 0, 0);
                        }
                    }
                    else
                        TraverseVisualTree(Child, offset);
                }
            }
        }

        private void Btn_dissolve_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the dissolve settings for the selected PositionData. The dialog is owned
                // by the window hosting this control, or by the main window when the control is
                // not in a window.
                if (myDataGrid.SelectedItem != null)
                {
                    PositionData data = myDataGrid.SelectedItem as PositionData;
                    if (data != null)
                    {
                        PositionDissolveSettingWindow pw = new PositionDissolveSettingWindow(data);
                        Window win = Window.GetWindow(this);
                        if (win == null)
                        {
                            pw.Owner = Application.Current.MainWindow;
                        }
                        else
                        {
                            pw.Owner = win;
                        }
                        pw.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
