/*
 * Shows margin rows for broker accounts in a WPF data grid. It adds a strip of totals, account and
 * currency filters, column freezing, saved column layout and copying of RTD formulas. Rows come
 * from the shared static collections on Common: list_all_margin is the source and marginDatas is
 * what the grid binds to. SetFilter2 moves rows between them according to the current group ID and
 * the two filter lists, and OnFrameworkMessageEx refilters, reloads and reschedules totals when
 * framework messages arrive. MarginDataSumChange computes the totals on a timer thread, converts
 * them to the currency picked in Cbx_Currency, and writes them to Common.SummarginData on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.IO;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using static I4Framework.Define;
using I4Framework;
using TCoreAPI;
using I4Framework.Utilities;
using TCTradeWrapperAPILib;
using CommonControl;
using System.Drawing.Imaging;

namespace Order
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Holds the "OrderManager_Jalrelor" app property as read in the constructor; the value "1"
        /// hides the settlement button and the whole summary grid.
        /// </summary>
        private string OrderManager_Jalrelor = "0"; //是否為逐筆交易
        /// <summary>
        /// Column labels for the first rows of the clipboard text, filled once by SetRTDToList.
        /// Entry i labels the RTDList entry at the same position; both lists get 53 entries.
        /// </summary>
        private List<string> RTDHeader = new List<string>(); //RTD剪貼簿
        /// <summary>
        /// Formula endings filled once by SetRTDMap. GetCopyALLToRTD appends each one after a
        /// "BrokerID-Account" key to finish one RTD formula per field.
        /// </summary>
        private List<string> RTDList = new List<string>(); //RTD剪貼簿
        /// <summary>
        /// Items of Cbx_Currency: the distinct CurrencyToSystem values of the counted rows.
        /// MarginDataSumChange adds and prunes them, always through the dispatcher, so the bound
        /// collection is only changed on the UI thread.
        /// </summary>
        ObservableCollection<string>  currencyToSystems = new ObservableCollection<string>();
        /// <summary>
        /// DataContext of Cbx_Currency. MarginDataSumChange sets its SelectCurrencyIndex after
        /// rebuilding currencyToSystems.
        /// </summary>
        MarginDataContext marginDataContext = new MarginDataContext();

        /// <summary>
        /// Static reference to the most recently constructed instance. UpdateColumnHeaderTooltip
        /// and parts of the constructor reach the grid and resources through it, so with two
        /// instances both act on the last one.
        /// </summary>
        public static UserControl1 self;//用於訪問component中各物件
        /// <summary>
        /// One-shot 10 s timeout started by btn_reload_Click. A non-null value means a reload is
        /// pending; it is disposed and cleared either by ReloadTimeOut or by the
        /// "OrderManager_MarginReloadOK" message.
        /// </summary>
        private Timer reloadTimer; //重新查詢 timer
        private ColumnHeaderToolTipData dolumnHeaderToolTipData;
        /// <summary>
        /// Display index of the column last right-clicked, recorded by
        /// myDataGrid_MouseRightButtonUp; -1 means none. The freeze menu item freezes columns up to
        /// and including this index.
        /// </summary>
        private int frozenColumnIndex = -1;
        /// <summary>
        /// Row under the pointer at left-button press, captured before selection changes. The
        /// left-button-up handler uses it to toggle that row's details.
        /// </summary>
        private DataGridRow rowobj;
        /// <summary>
        /// Debounce timer for recomputing totals. A non-null value means a run is already
        /// scheduled, so further requests within the 2 s window do not add another.
        /// </summary>
        private Timer timer_marginDataSumChangeQueue;

        //統計過濾
        private List<string> list_filter_brokerAcc = new List<string>();
        /// <summary>
        /// Snapshot of list_filter_brokerAcc taken when the filter popup opens, restored by
        /// btn_filter_cancel_Click. It is also used briefly as scratch space while the popup's
        /// options are built.
        /// </summary>
        private List<string> list_filter_brokerAcc_temp = new List<string>();
        /// <summary>
        /// Selected CurrencyToClient values for the currency filter. As with the account list, an
        /// empty list means no currency filter is applied.
        /// </summary>
        private List<string> list_filter_currency = new List<string>();
        /// <summary>
        /// Snapshot of list_filter_currency taken when the popup opens, restored on cancel.
        /// </summary>
        private List<string> list_filter_currency_temp = new List<string>();
        /// <summary>
        /// Tag of the filter icon last clicked. Only "account" and "currency" are handled; every
        /// popup handler branches on it.
        /// </summary>
        string filter_type = "";//porduct,account,currency


        /// <summary>
        /// Builds the view once. It reads display flags and sizes from app properties, binds the
        /// summary text and the grid to shared Common data, wires handlers and registers for
        /// framework messages. It then styles the risk headers, hides placeholder columns and fills
        /// the RTD lists. Saved column order and visibility are applied later, in
        /// UserControl_Loaded, after the columns exist in the loaded tree.
        /// </summary>
        public UserControl1()
        {
            InitializeComponent();
            self = this;

            Cbx_Currency.ItemsSource = currencyToSystems;
            Cbx_Currency.DataContext = marginDataContext;
            // Defaults to "0" when the property is absent, so the settlement button and summary
            // grid stay visible unless the property is set to "1".
            OrderManager_Jalrelor = Func.GetAppCommonProperty("OrderManager_Jalrelor", "0").ToString();
            //逐筆交易時，隱藏結結算按鈕
            if (OrderManager_Jalrelor == "1")
            {
                btn_settlement.Visibility = Visibility.Hidden;
                SumMarginGrid.Visibility = Visibility.Hidden;
            }
            //港交所,g單:根據設置控制股票合約"期貨當日盈虧(單)"和"期貨平倉盈虧(總)"欄位的顯示
            string OrderManager_STK = Func.GetAppCommonProperty("OrderManager_STK", "0").ToString();
            // The "OrderManager_STK" property hides the two futures profit summary panels only
            // when it equals "1".
            if (OrderManager_STK== "1")
            {
                stkpanel_SumFutureProfitByDay.Visibility = Visibility.Hidden;
                stkpanel_SumFutureClosedProfitByDay.Visibility = Visibility.Hidden;
            }

            //=======設置統計欄位可見性========
            string OrderManager_ShowDynamicEquity = Func.GetAppGlobalPermanentData("OrderManager_ShowDynamicEquity", "1", false).ToString();
            // Each of the five global flags here defaults to "1" and hides its summary panel only
            // when it is exactly "0"; any other value leaves the panel shown.
            if(OrderManager_ShowDynamicEquity== "0")
            {
                stkpanel_SumDynamic.Visibility = Visibility.Hidden; 
            }
            string OrderManager_ShowMarketPremium = Func.GetAppGlobalPermanentData("OrderManager_ShowMarketPremium", "1", false).ToString();
            if (OrderManager_ShowMarketPremium== "0")
            {
                stkpanel_SumNetLiquidityValue.Visibility = Visibility.Hidden;
            }
            string OrderManager_ShowFloatProfitByDay = Func.GetAppGlobalPermanentData("OrderManager_ShowFloatProfitByDay", "1", false).ToString();
            if (OrderManager_ShowFloatProfitByDay== "0")
            {
                stkpanel_FloatProfitByDay.Visibility = Visibility.Hidden;
            }
            string OrderManager_ShowFloatProfitByTrade = Func.GetAppGlobalPermanentData("OrderManager_ShowFloatProfitByTrade", "1", false).ToString();
            if (OrderManager_ShowFloatProfitByTrade== "0")
            {
                stkpanel_SumFloatProfitByTrade.Visibility = Visibility.Hidden;
            }
            string OrderManager_ShowCommission = Func.GetAppGlobalPermanentData("OrderManager_ShowCommission", "1", false).ToString();
            if (OrderManager_ShowCommission== "0")
            {
                stkpanel_SumCommission.Visibility = Visibility.Hidden;
            }

            // The grid's DataContext is a tooltip data object, so header bindings in the XAML
            // resolve against it and not against the rows.
            dolumnHeaderToolTipData = new ColumnHeaderToolTipData();
            myDataGrid.DataContext = dolumnHeaderToolTipData;


            string ok = Func.GetResource("OM_FG_Par").ToString();  
            // Every summary TextBlock shares the single Common.SummarginData object. Its totals
            // are overwritten as a whole by the last step of MarginDataSumChange.
            tb_SumFloatProfitByDay.DataContext = Common.SummarginData;
            tb_SumFloatProfitByTrade.DataContext = Common.SummarginData;
            tb_SumFutureClosedProfitByDay.DataContext = Common.SummarginData;
            tb_SumFutureProfitByDay.DataContext = Common.SummarginData;
            tb_SumCommission.DataContext = Common.SummarginData;
            tb_SumDynamic.DataContext = Common.SummarginData;
            tb_SumNetLiquidityValue.DataContext = Common.SummarginData;

            btn_reload.Click += btn_reload_Click;
            btn_clearFilter.Click += btn_clearFilter_Click;
            btn_dump.Click += btn_dump_Click;
            btn_settlement.Click += btn_settlement_Click;
            // Reordering columns saves the layout at once. UserControl_Loaded detaches this
            // handler while restoring so the restore does not save a half-applied order.
            myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
            myDataGrid.MouseRightButtonUp += myDataGrid_MouseRightButtonUp;//鎖定列 
            // Restores the freeze count saved by item_Click under the same property name; "0"
            // means no frozen columns.
            myDataGrid.FrozenColumnCount = Int32.Parse(Func.GetAppCommonProperty("OrderManager_MarginFrozenColumn", "0").ToString());//鎖定列 
            myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;
            myDataGrid.PreviewMouseLeftButtonDown += myDataGrid_PreviewMouseLeftButtonDown;

            //設定表頭字體大小,列高
            int fontSize = 14;
            int rowHeight = 30;
            // TryParse sets the out value to 0 when parsing fails. For example, "abc" gives 0, and
            // the check below puts the default 14 back; a negative value is replaced the same way.
            Int32.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out fontSize);
            Int32.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out rowHeight);
            if (fontSize <= 0)
            {
                fontSize = 14;
            }
            if (rowHeight <= 0)
            {
                rowHeight = 30;
            }
            myDataGrid.FontSize = fontSize;
            myDataGrid.RowHeight = rowHeight;


            // The grid binds to the current Common.marginDatas instance. The
            // "OrderManager_RefreshMarginData" message replaces that instance, which is why that
            // branch rebinds ItemsSource.
            myDataGrid.ItemsSource = Common.marginDatas;

            #region RegisterMessage
            // Each registered group name is matched as a string in OnFrameworkMessageEx; a group
            // not listed here never reaches that method.
            Func.RegisterMessage(this, "OrderManager_SetAccountFilter");
            Func.RegisterMessage(this, "OrderManager_RefreshData");
            Func.RegisterMessage(this, "OrderManager_RefreshMarginData");
            Func.RegisterMessage(this, "OrderManager_MarginReloadOK");
            Func.RegisterMessage(this, "OrderManager_ShowLoadingMargin");
            Func.RegisterMessage(this, "OrderManager_ShowQueryMarginFailMsgWindow");
            Func.RegisterMessage(this, "OrderManager_UpdateMarginColumnHeaderTooltip");
            Func.RegisterMessage(this, "OrderManager_EnableTradeButtons");
            Func.RegisterMessage(this, "OrderManager_DisableTradeButtons");
            Func.RegisterMessage(this, "OrderManager_SizeChange");
            Func.RegisterMessage(this, "OrderManager_MarginDataSumChange");
            #endregion RegisterMessage


            MainControl mc = new MainControl(true, true); 
            // The popup is centred on whatever filter icon image_filter_MouseLeftButtonDown sets
            // as its placement target.
            floatingFilter.Placement = PlacementMode.Center; 

            // Under the "Dark" extended resources, theme brushes are looked up by key; the cast
            // gives null when a key holds no SolidColorBrush.
            if (Common.AppExtendedResources == "Dark")
            {
                border_loading.Background = Func.GetResource("MainPageBG") as SolidColorBrush;
            }

            this.DataContext = this;
            // Puts the unfiltered header styles on the account and currency columns before any
            // filter exists.
            ResetFilterStyle();
            if (Common.AppExtendedResources == "Dark")
            {
                checkBox_filterAll.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                boder_filter.Background = Func.GetResource("DataGridBG") as SolidColorBrush;
                border_filter2.Background = Func.GetResource("DataGridDetailBG1") as SolidColorBrush;
            }
            border_filter2.BorderBrush = Func.GetResource("DataGridBorder") as SolidColorBrush;

            // Matches columns by header text against localized resource strings, so a column is
            // only styled when its XAML header equals the resource text exactly.
            foreach (object column1 in self.myDataGrid.Columns)
            {
                DataGridTextColumn colNum1 = column1 as DataGridTextColumn;
                if (colNum1 != null)
                {
                    if (colNum1.Header != null)
                    {
                        if (colNum1.Header.ToString() == Func.GetResource("Margin.k27", "").ToString())  //風險度 
                        {
                            //動態權益為負，不計算風險度
                            if(Common.MarginLevelCal == "1")
                            {
                                colNum1.HeaderStyle = self.Resources["RiskColumnHeaderStyle1"] as Style;
                            }
                            else
                            {
                                colNum1.HeaderStyle = self.Resources["RiskColumnHeaderStyle2"] as Style;
                            }
                        }

                        if (colNum1.Header.ToString() == Func.GetResource("Margin.k37", "").ToString()) //參考風險度 ReferenceRiskRate
                        {
                            if(Common.MarginLevelCal == "1")
                            { 
                                //動態權益為負，不計算風險度
                                colNum1.HeaderStyle = self.Resources["RefRiskColumnHeaderStyle1"] as Style;
                            }
                            else
                            {
                                colNum1.HeaderStyle = self.Resources["RefRiskColumnHeaderStyle2"] as Style;
                            }
                        }
                    }
                }

                if (colNum1 != null)
                {
                    if (colNum1.Header != null)
                    {
                        // Columns whose header is empty or "NULLCOL" are placeholders and are
                        // hidden, for both text and template columns.
                        if (colNum1.Header.ToString() == "" || colNum1.Header.ToString() == "NULLCOL")
                        {
                            colNum1.Visibility = Visibility.Hidden;
                        }
                    }
                }
                DataGridTemplateColumn colNum2 = column1 as DataGridTemplateColumn;
                if (colNum2 != null)
                {
                    if (colNum2.Header != null)
                    {
                        if (colNum2.Header.ToString() == "" || colNum2.Header.ToString() == "NULLCOL")
                        {
                            colNum2.Visibility = Visibility.Hidden;
                        }
                    }
                }
            }

            // Both RTD lists are appended to, not replaced, so they are filled here once per
            // instance.
            SetRTDToList();
            SetRTDMap(); 
        }




        /// <summary>
        /// Restores the header styles that mark "no filter". The account column is taken to be
        /// column index 1, and the currency column is found by its localized header. The "_white"
        /// variants are used under the "Dark" theme. Only the first matching currency column is
        /// styled because the loop breaks there.
        /// </summary>
        private void ResetFilterStyle()
        {
            try
            {
                Style style_show = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                if (Common.AppExtendedResources == "Dark")
                {
                    style_show = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                }
                // Fixed position: column 1 is treated as the account column, here and in
                // btn_filter_ok_Click.
                myDataGrid.Columns[1].HeaderStyle = style_show;

                foreach (var column1 in myDataGrid.Columns)
                {
                    DataGridTextColumn colNum1 = column1 as DataGridTextColumn;
                    if (colNum1 != null)
                    {
                        if (colNum1.Header != null)
                        {
                            if (colNum1.Header.ToString() == Func.GetResource("Margin.k28", "").ToString())//幣別
                            {
                                style_show = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                                if (Common.AppExtendedResources == "Dark")
                                {
                                    style_show = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;
                                }
                                colNum1.HeaderStyle = style_show;
                                break;
                            }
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
        /// Runs before the grid changes the selection and records the row under the pointer, or
        /// null outside any row, for myDataGrid_MouseLeftButtonUp.
        /// </summary>
        void myDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            rowobj = TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));
        }

        /// <summary>
        /// Walks visual parents from the clicked element up to the nearest cell or column header. A
        /// header or an empty area clears the selection and disables settlement. A cell enables
        /// settlement only when the account's BrokerType is "1", and on base-currency rows toggles
        /// the details area that lists the same account's other-currency rows.
        /// </summary>
        void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                // Stops at the first DataGridCell or DataGridColumnHeader ancestor; reaching the
                // root gives null, meaning the click landed outside any cell.
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                if (dep == null)
                {
                    myDataGrid.SelectedIndex = -1;
                    btn_settlement.IsEnabled = false;
                    return;
                }
                else if (dep is DataGridColumnHeader)
                {
                    myDataGrid.SelectedIndex = -1;
                    btn_settlement.IsEnabled = false;
                    return;
                }
                else if (dep is DataGridCell)
                {
                    MarginData md = myDataGrid.SelectedItem as MarginData;
                    if (md != null)
                    {
                        // Account keys use the form "BrokerID-Account", the same form built from
                        // the row below. Keys in a dictionary are distinct, so at most one entry
                        // matches.
                        List<string> list = Common.accountMap.Keys.ToList();
                        foreach (var item in list)
                        {
                            if (item == md.BrokerID + "-" + md.Account)
                            {
                                TCTradeWrapperAPILib.ADIAccount adiAccount = Common.accountMap[item];
                                string AccountType = adiAccount.GetStringItem("BrokerType");
                                if(AccountType=="1")
                                {
                                    btn_settlement.IsEnabled = true;
                                }
                                else
                                {
                                    btn_settlement.IsEnabled = false;
                                }
                            }
                        }

                        // Only rows in the base currency expand. A row in another currency keeps
                        // the settlement state set above and stops here.
                        if(md.CurrencyToClient != Common.BaseCurrencyString)
                        {
                            return;
                        }
                        // rowobj is null when the press began outside a row, for example on a
                        // scrollbar, so nothing is toggled.
                        if(rowobj == null)
                        {
                            return;
                        }
                        if (rowobj.DetailsVisibility == Visibility.Visible)
                        {
                            rowobj.DetailsVisibility = Visibility.Hidden;
                            md.ExpandImage = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/expand.png", System.Drawing.Imaging.ImageFormat.Png);
                        }
                        else
                        {
                            // Details are rebuilt on each expand. They take the margin entries
                            // with the same broker, account and OB whose key does not contain the
                            // base currency string. When nothing matches, the details stay hidden
                            // and the expand icon is left as it was.
                            md.DetailData.Clear();
                            foreach (var key in Common.dict_marginData.Keys.ToList())
                            {
                                if(Common.dict_marginData[key].BrokerID == md.BrokerID && Common.dict_marginData[key].Account == md.Account && (!key.Contains(Common.BaseCurrencyString)) && Common.dict_marginData[key].OB == md.OB)
                                {
                                    md.DetailData.Add(Common.dict_marginData[key]);
                                }
                            }

                            if (md.DetailData.Count > 0)
                            {
                                rowobj.DetailsVisibility = Visibility.Visible;
                                md.ExpandImage = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/collapse.png", System.Drawing.Imaging.ImageFormat.Png);
                            }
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
        /// Empties both filters and their snapshots, re-adds rows through SetFilter2 and resets the
        /// header styles. It then runs the OK handler to close the popup, hide the clear button and
        /// schedule new totals.
        /// </summary>
        private void btn_clearFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                list_filter_brokerAcc.Clear();
                list_filter_brokerAcc_temp.Clear();
                list_filter_currency.Clear();
                list_filter_currency_temp.Clear();

                SetFilter2();
                ResetFilterStyle();

                // Passing nulls is fine because btn_filter_ok_Click uses neither argument. It
                // still branches on the last filter_type and restyles that header with the
                // now-empty list.
                btn_filter_ok_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends a "BrokerID-LoginID" key, not "BrokerID-Account", to every listener of
        /// "I4_ShowSettlement". The button is only enabled after a cell click on an account whose
        /// BrokerType is "1".
        /// </summary>
        private void btn_settlement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MarginData md = myDataGrid.SelectedItem as MarginData;
                if (md != null)
                {
                    Func.SendMessage(this, MessageType.ALL, md.BrokerID + "-" + md.LoginID, "I4_ShowSettlement");
                }
            }
            catch (Exception ex)
            {
               Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        { 
            SaveColumnSetting();
        }

        private void btn_dump_Click(object sender, RoutedEventArgs e)
        {
            // Passes fixed arguments to the shared trade API object held by ToggleButtons. sRet is
            // passed by value, so only obj could carry anything back, and the result is not read.
            CTCTradeAPIEx t = ToggleButtons.TradeAPI;
            int Option = 31;
            int Arg = 0;
            string sRet = "";
            object obj = "";
            t.DoSomething(Option, Arg, sRet, ref obj);
        }

        /// <summary>
        /// Asks the framework to reload margin data, disables the button and starts a 10 s one-shot
        /// timeout. A timer already pending is not replaced. "OrderManager_MarginReloadOK" cancels
        /// the timeout and re-enables the button; otherwise ReloadTimeOut handles the expiry.
        /// </summary>
        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SendMessage(this, MessageType.INVOKE, "", "ReloadMarginData");
                btn_reload.IsEnabled = false;
                btn_reload.Content = Func.GetResource("Margin.k29", "Reloading...").ToString();

                if (reloadTimer == null)
                {
                    //10秒鐘  查詢資金超時
                    reloadTimer = new Timer(ReloadTimeOut, null, 10000, 0);
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Timer callback on a thread-pool thread. It clears the timer field first so a later
        /// reload can start a new one. Only when ToggleButtons still lists accounts as loading does
        /// it log each one, empty that list and show message type 7 through the dispatcher.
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

                if (ToggleButtons.list_showLoading_margin.Count > 0)
                {
                    foreach (string acc in ToggleButtons.list_showLoading_margin)
                    {
                        Func.SystemLogger(LogStatus.INFO, this, "[ReloadTimeOut] margin reload timeout acc=" + acc);
                    }
                    ToggleButtons.list_showLoading_margin.Clear();
                    Func.SystemLogger(LogStatus.INFO, this, "重新查詢資金超過 10000 ms -> 顯示查詢逾時");
                    //顯示提示視窗
                    ShowQueryFaileMessageWindow(7);
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            
        }

        //因為是從timer內部產生的，所以需要使用this.Dispatcher.BeginInvoke才能看到提示
        private void ShowQueryFaileMessageWindow(int msg_type)
        {
            // The timer thread cannot touch WPF elements, so the dialog and the button reset are
            // posted to the UI dispatcher. ShowDialog blocks, so the button is re-enabled and the
            // loading overlay hidden only after the user closes the dialog.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            { 
                try
                {
                        //彈出訊息
                        DialogWindow window = new DialogWindow(msg_type, true, "", "");
                        window.Owner = Application.Current.MainWindow;
                        window.ShowDialog();
                        btn_reload.IsEnabled = true;
                        btn_reload.Content = Func.GetResource("Margin.k26", "Reload").ToString(); 
                        border_loading.Visibility = Visibility.Hidden;
                }
                catch (Exception ex)
                {
                   Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
        }));

        }

        private void btn_view_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The message names the component and grid to switch to; the UI_RELATION listener
                // decides what the change does.
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict["CName"] = "OM_UC2";
                dict["GName"] = "OM_MainGrid";

                Func.SendMessage(this, MessageType.UI_RELATION, dict, "ChangeComponent");  
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }


        }

        /// <summary>
        /// Mirrors the clicked checkbox onto every toggle button in UserControl3's wrap panel with
        /// the same Tag, then tells ToggleButtons to redraw all six data views. The loop casts each
        /// child to ToggleButton, and any exception lands in the catch below.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox = sender as CheckBox;
                string str = checkBox.Tag.ToString();
                if (UserControl3.self != null)
                {
                    foreach (ToggleButton atb in UserControl3.self.wrapPanel.Children)
                    {
                        if (str == atb.Tag.ToString())
                        {
                            atb.IsChecked = checkBox.IsChecked;
                        }
                    }
                }

                ToggleButtons.self.ShowReportData();
                ToggleButtons.self.ShowPositionData();
                ToggleButtons.self.ShowMarginData();
                ToggleButtons.self.ShowExerciseData();
                ToggleButtons.self.ShowClosedPositionData();
                ToggleButtons.self.ShowLockReportData();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs each time the control is loaded. A comma list in Tag picks what is shown: "0" shows
        /// stackPanel, and each number is a column index to show. For example, "0,2,5" shows the
        /// panel and columns 2 and 5 and hides the rest. After that it attaches the context menu,
        /// restores the saved layout, applies filters and collapses unused summary columns.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.Tag != null)
                {
                    string Tag = this.Tag.ToString();
                    string[] arr = Tag.Split(',');
                    if (arr.Contains("0")) stackPanel.Visibility = Visibility.Visible;
                    else stackPanel.Visibility = Visibility.Hidden;
                    for (int i = 0; i < myDataGrid.Columns.Count; i++)
                    {
                        if (arr.Contains(i.ToString())) myDataGrid.Columns[i].Visibility = Visibility.Visible;
                        else myDataGrid.Columns[i].Visibility = Visibility.Hidden;
                    }
                }

                // The menu is built here, so the RTD items exist only if "OrderManagerRTD" was "1"
                // when the control loaded.
                myDataGrid.ContextMenu = CreateContentMenu();
                myDataGrid.ContextMenuOpening += new ContextMenuEventHandler(myDataGrid_ContextMenuOpening);//鎖定列

                //還原欄位顯示設定
                myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                RestoreColumnSetting();
                myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;

                SetFilter2();


                // A summary label whose text is "NULLCOL" collapses its column to zero width. The
                // index order 0 to 7 must match the column order in SumMarginGrid's XAML.
                if (this.lbl_SumDynamic.Text == "NULLCOL")
                {
                    this.SumMarginGrid.ColumnDefinitions[0].Width = new GridLength(0);
                }
                if (this.lbl_SumNetLiquidityValue.Text == "NULLCOL")
                {
                    this.SumMarginGrid.ColumnDefinitions[1].Width = new GridLength(0);
                }
                if (this.lbl_SumFloatProfitByDay.Text == "NULLCOL")
                {
                    this.SumMarginGrid.ColumnDefinitions[2].Width = new GridLength(0);
                }
                if (this.lbl_SumFloatProfitByTrade.Text == "NULLCOL")
                {
                    this.SumMarginGrid.ColumnDefinitions[3].Width = new GridLength(0);
                }
                if (this.lbl_SumCommission.Text == "NULLCOL")
                {
                    this.SumMarginGrid.ColumnDefinitions[4].Width = new GridLength(0);
                }
                if (lbl_SumFutureClosedProfitByDay.Text == "NULLCOL")
                {
                    this.SumMarginGrid.ColumnDefinitions[5].Width = new GridLength(0);
                }
                if (lbl_SumFutureProfitByDay.Text == "NULLCOL")
                {
                    this.SumMarginGrid.ColumnDefinitions[6].Width = new GridLength(0);
                }
                if (lbl_CurrencyToSystem.Text == "NULLCOL")
                {
                    this.SumMarginGrid.ColumnDefinitions[7].Width = new GridLength(0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        #region OnFrameworkMessage
        /// <summary>
        /// Syncs the bound Common.marginDatas with the source list in two passes. The first pass
        /// queues adds for rows of the current group, or of every account when the group has no
        /// entry in dict_groupID_showAcc. The second pass queues removals for rows gone from the
        /// source, outside the group, or failing a non-empty account or currency filter. All
        /// changes go through the dispatcher because this also runs from a thread-pool thread in
        /// SetItemsSource.
        /// </summary>
        private void SetFilter2()
        {
            try
            {
     
                //先把原先沒有的部份catch起來
                foreach (var md in Common.list_all_margin.ToList())
                {
                    bool hasBaseCurrency = false;
                    // A missing dictionary entry counts as "no base-currency row". TryGetValue
                    // already leaves false on a miss; the assignment just makes that explicit.
                    if (!Common.dict_broker_acc_hasBaseCurrency.TryGetValue(md.BrokerID + "-" + md.Account, out hasBaseCurrency))
                    {
                        hasBaseCurrency =false;
                    }
                    if (!Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) || Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(md.BrokerID + "-" + md.Account))
                    {
                        if (!Common.marginDatas.Contains(md))
                        {
                            // When the account has a base-currency row, only that row goes into
                            // the grid; its other-currency rows are shown as its details. For
                            // example, an account with a base-currency row and one other-currency
                            // row adds one grid row, and an account without a base-currency row
                            // adds both.
                            if(hasBaseCurrency == false || md.CurrencyToClient == Common.BaseCurrencyString)
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    Common.AddMarginData(md);
                                }));
                            }
                        }
                    } 
                }


                //要把過濾掉的部份拿掉
                foreach (MarginData md in Common.marginDatas.Cast<MarginData>().ToList())
                {
                    // Rows no longer in list_all_margin are always removed, before any group or
                    // filter rule is checked.
                    if (md != null && !Common.list_all_margin.Contains(md))
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            Common.RemoveMarginData(md);
                        })); 
                    }
                    else if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(md.BrokerID + "-" + md.Account))
                    {
                        // An empty filter list means "show all". For example, with
                        // list_filter_currency = {"USD"}, a row in the group with CurrencyToClient
                        // "HKD" is removed, while the same row stays when the list is empty.
                        if (list_filter_brokerAcc.Count > 0 && list_filter_brokerAcc.Contains(md.BrokerID + "-" + md.Account) == false)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                Common.RemoveMarginData(md);
                            })); 

                        }
                        else if (list_filter_currency.Count > 0 && list_filter_currency.Contains(md.CurrencyToClient) == false)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                Common.RemoveMarginData(md);
                            }));
                        }
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            Common.RemoveMarginData(md);
                        }));
                    }
                }
                return;
            }
            catch (Exception e)
            {
               Func.SystemLogger(LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Entry point for the framework messages registered in the constructor; it dispatches on
        /// the group name as a string. Each branch updates buttons, the loading overlay, filters,
        /// totals or layout. Any exception, including a non-numeric MsgData or a missing group key,
        /// is logged and the message is dropped.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OrderManager_ShowQueryMarginFailMsgWindow")
                {
                    //顯示查詢逾時
                    int query_fail_msg_type = int.Parse(MsgData.ToString());
                    ShowQueryFaileMessageWindow(query_fail_msg_type);
                }
                else if (Group.ToString() == "OrderManager_ShowLoadingMargin")
                {
                    // The overlay appears if any account of the current group is still listed in
                    // ToggleButtons.list_showLoading_margin; the GIF path is built from the
                    // relative dictionaries path.
                    foreach (string s in Common.dict_groupID_showAcc[ToggleButtons.groupID])
                    {
                        if (ToggleButtons.list_showLoading_margin.Contains(s))
                        {
                            border_loading.Visibility = Visibility.Visible;
                            string dir2 = Prop.AppDictionariesRPath;
                            image_loading.GifSource = @"pack://siteoforigin:,,,/" + dir2 + @"Images/loading.gif";
                        }
                    }
                }
                else if (Group.ToString() == "OrderManager_MarginReloadOK")
                {
                    // Reload finished in time, so the pending timeout is cancelled before it fires
                    // and the button is restored here instead.
                    if (this.reloadTimer != null)
                    {
                        this.reloadTimer.Dispose();
                        this.reloadTimer = null;
                    }

                    btn_reload.IsEnabled = true;
                    btn_reload.Content = Func.GetResource("Margin.k26", "Reload").ToString();
                    border_loading.Visibility = Visibility.Hidden;
                }
                else if (Group.ToString() == "OrderManager_SetAccountFilter")
                {
                    SetFilter2();
                }
                else if (Group.ToString() == "OrderManager_RefreshData")
                {
                    SetFilter2();
                    // The rows may be replaced, so the selection is cleared and settlement
                    // disabled until the user clicks a cell again.
                    myDataGrid.SelectedIndex = -1;
                    btn_settlement.IsEnabled = false;
                    SetFilter2();                  
                }
                else if (Group.ToString() == "OrderManager_RefreshMarginData")
                {
                    myDataGrid.SelectedIndex = -1;
                    btn_settlement.IsEnabled = false;

                    // The grid is detached before the shared collection is cleared and replaced.
                    // The new collection is filled on the thread pool and rebound by
                    // SetItemsSource, and totals are rescheduled.
                    myDataGrid.ItemsSource = null;
                    Common.ClearMarginData();
                    Common.marginDatas = new ObservableCollection<MarginData>();
                    ThreadPool.QueueUserWorkItem(new WaitCallback(SetItemsSource));
                    AddQueue_MarginDataSumChange();
                }
                else if (Group.ToString() == "OrderManager_UpdateMarginColumnHeaderTooltip")
                {
                    UpdateColumnHeaderTooltip();
                }
                else if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    btn_reload.IsEnabled = true;
                }
                else if (Group.ToString() == "OrderManager_DisableTradeButtons")
                {
                    btn_reload.IsEnabled = false;
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // MsgData has the form "fontSize|rowHeight". For example, "16|34" gives
                    // FontSize 16 and RowHeight 34; a value without "|" fails on data[1].
                    string[] data = MsgData.ToString().Split('|');
                    myDataGrid.FontSize = Convert.ToInt32(data[0]);
                    myDataGrid.RowHeight = Convert.ToInt32(data[1]);
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                // Setting each width to 0 and then to Auto at idle priority makes
                                // every column measure again for the new font after layout
                                // settles.
                                myDataGrid.Columns[i].Width = new DataGridLength(0);
                                myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                            myDataGrid.UpdateLayout();
                        }
                        catch(Exception ex)
                        {
                           Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
                else if (Group.ToString() == "OrderManager_MarginDataSumChange")
                {
                    AddQueue_MarginDataSumChange();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. SetFilter2 queues its adds at Normal priority, and the
        /// rebind is queued at DataBind priority, which WPF runs after Normal. The grid is
        /// therefore bound to the new collection only after the queued adds have run, and the
        /// loading overlay is hidden at the same point.
        /// </summary>
        private void SetItemsSource(object state)
        {
            try
            {
                SetFilter2();
                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new ThreadStart(() =>
                {
                    try
                    {
                        myDataGrid.ItemsSource = Common.marginDatas;
                        border_loading.Visibility = Visibility.Hidden;

                    }
                    catch (Exception ex2)
                    {
                       Func.SystemLogger(LogStatus.ERROR, this, ex2.Message + Environment.NewLine + ex2.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Debounces total recomputation: only the first request starts a 2 s one-shot timer. For
        /// example, requests at 0 s, 0.5 s and 1.5 s produce one run at 2 s. A request that arrives
        /// after that run has started schedules a new one.
        /// </summary>
        private void AddQueue_MarginDataSumChange()
        {
            if (timer_marginDataSumChangeQueue == null)
            {
                timer_marginDataSumChangeQueue = new Timer(MarginDataSumChange, null, 2000, 0);
            }
        }
        /// <summary>
        /// Timer callback on a thread-pool thread. It collects the currencies of counted rows,
        /// rebuilds the currency combo and picks the target currency on the UI thread, then sums
        /// seven fields across rows converted to that currency. The totals are written to
        /// Common.SummarginData through the dispatcher; when no currency index is chosen, zeros are
        /// written.
        /// </summary>
        public void MarginDataSumChange(object state)
        {
            // The field is cleared before computing, so a request arriving during this run
            // schedules another run rather than being lost.
            if (timer_marginDataSumChangeQueue != null)
            {
                timer_marginDataSumChangeQueue.Dispose();
                timer_marginDataSumChangeQueue = null;
            }
            try
            {
                // Rows count toward totals only if their account is in the current group and
                // passes the account filter; the currency filter acts only through the rows
                // SetFilter2 has already removed.
                List<string> groupBrokerAcc = Common.dict_groupID_showAcc[ToggleButtons.groupID].ToList();
                //業務分組
                decimal TotalFloatProfitByTrade = 0;
                decimal TotalFloatProfitByDate = 0;
                decimal TotalCommission = 0;
                decimal TotalGrossPL = 0; //期貨平倉盈虧
                decimal TotalOTEnPL = 0; //期權平倉盈虧
                decimal TotalDynamic = 0;
                decimal TotalNetLiquidityValue = 0;

                List<string> list_currency = new List<string>();
                int selectIndex = -1;
                string selectCurrency = null;

                try
                {
                    //ObservableCollection<MarginData> 遍歷時不能刪除某項值
                    foreach (MarginData md in Common.marginDatas.ToList())
                    {
                        string brokerAcc = md.BrokerID + "-" + md.Account;
                        if (groupBrokerAcc.Contains(brokerAcc))
                        {
                            if (list_filter_brokerAcc.Count <= 0 || list_filter_brokerAcc.Contains(brokerAcc))
                            {
                                if (list_currency.Contains(md.CurrencyToSystem) == false)
                                {
                                    list_currency.Add(md.CurrencyToSystem);
                                }

                                // Adds are posted at Normal priority. The synchronous Invoke below
                                // uses the same priority and the dispatcher runs same-priority
                                // work in order, so these adds finish before the pruning step.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    if (currencyToSystems.Contains(md.CurrencyToSystem) == false)
                                    {
                                        currencyToSystems.Add(md.CurrencyToSystem);
                                    }
                                }));
                            }
                        }
                    }

                    // Invoke blocks this thread until the UI thread has pruned currencies and
                    // chosen the index, because the totals below need selectIndex and
                    // selectCurrency.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        //ObservableCollection<string> 遍歷時不能刪除某項值
                        foreach (var currency in currencyToSystems.Cast<string>().ToList())
                        {
                            if (list_currency.Contains(currency) == false)
                            {
                                currencyToSystems.Remove(currency);
                            }
                        }

                        // Picks the index. The saved Common.MarginCurreccy is used if present,
                        // otherwise index 0, and -1 only when it is empty and the list is empty.
                        // For example, with items {USD, JPY} and counted rows in USD and HKD, HKD
                        // is added and JPY pruned, giving {USD, HKD}; a saved "HKD" then gives
                        // index 1 and a saved "" gives 0.
                        if (Common.MarginCurreccy == "" && currencyToSystems.Count <= 0)
                        {
                            marginDataContext.SelectCurrencyIndex = -1;
                        }
                        else
                        {
                            int index = currencyToSystems.IndexOf(Common.MarginCurreccy);
                            if (index >= 0)
                            {
                                marginDataContext.SelectCurrencyIndex = index;
                            }
                            else
                            {
                                marginDataContext.SelectCurrencyIndex = 0;
                            }
                        }
                        selectIndex = marginDataContext.SelectCurrencyIndex;
                        // With an index but an empty list, selectCurrency stays null, and each
                        // counted row below is then summed with a rate of 1.
                        if (selectIndex >= 0 && currencyToSystems.Count > selectIndex)
                        {
                            selectCurrency = currencyToSystems[selectIndex];
                        }
                    }));
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
                if (selectIndex >= 0)
                {

                    foreach (MarginData md in Common.marginDatas.Cast<MarginData>().ToList())
                    {
                        string brokerAcc = md.BrokerID + "-" + md.Account;
                        if (groupBrokerAcc.Contains(brokerAcc))
                        {
                            if (list_filter_brokerAcc.Count <= 0 || list_filter_brokerAcc.Contains(brokerAcc))
                            {
                                int TotalAccount = 0;
                                foreach (MarginData f in Common.list_all_margin.ToList())
                                {
                                    if (f.BrokerID + "-" + f.Account == brokerAcc)
                                    {
                                        TotalAccount = TotalAccount + 1;
                                    }
                                }


                                // Conversion factor from the row's currency to the selected one: 1
                                // for the same currency or none selected, otherwise the parsed
                                // exchange rate. A rate that does not parse leaves 0, so that row
                                // adds nothing.
                                decimal CurToBase = 0;//currensy To SelectCurrency's

                                if (selectCurrency != null)
                                {
                                    if (md.CurrencyToSystem == selectCurrency)
                                    {
                                        CurToBase = 1;
                                    }
                                    else
                                    {
                                        // For example, a row in USD with HKD selected asks for
                                        // "USD/HKD". A rate of "7.8" turns a FloatProfitByTrade of
                                        // 100 into 780 in the total.
                                        string exchangeRate = TCoreAPI.Util.GetCurrencyExchangeRate(md.CurrencyToSystem + "/" + selectCurrency);
                                        decimal.TryParse(exchangeRate, out CurToBase);
                                    }
                                }
                                else
                                {
                                    CurToBase = 1;
                                }


                                // A field holding long.MinValue adds 0 for that field; the other
                                // fields of the same row still count.
                                decimal _FloatProfitByTrade = md.FloatProfitByTrade == long.MinValue ? 0 : md.FloatProfitByTrade;
                                decimal _FloatProfitByDate = md.FloatProfitByDate == long.MinValue ? 0 : md.FloatProfitByDate;
                                decimal _Commission = md.Commission == long.MinValue ? 0 : md.Commission;
                                decimal _GrossPL = md.GrossPL == long.MinValue ? 0 : md.GrossPL;
                                decimal _OTEnPL = md.OTEnPL == long.MinValue ? 0 : md.OTEnPL;
                                decimal _Dynamic = md.Dynamic == long.MinValue ? 0 : md.Dynamic;
                                decimal _NetLiquidityValue = md.NetLiquidityValue == long.MinValue ? 0 : md.NetLiquidityValue;

                                TotalFloatProfitByTrade = TotalFloatProfitByTrade + (_FloatProfitByTrade) *CurToBase;
                                TotalFloatProfitByDate = TotalFloatProfitByDate + (_FloatProfitByDate) *CurToBase;
                                TotalCommission = TotalCommission + (_Commission)  *CurToBase;
                                TotalGrossPL = TotalGrossPL + (_GrossPL)  *CurToBase;
                                TotalOTEnPL = TotalOTEnPL + (_OTEnPL)  *CurToBase;
                                TotalDynamic = TotalDynamic + (_Dynamic)  *CurToBase;
                                TotalNetLiquidityValue = TotalNetLiquidityValue + (_NetLiquidityValue)  *CurToBase;

                            }
                        }
                    }
                }
                // Posted to the UI thread because SummarginData is bound to the summary text. All
                // seven totals are set together from this run's locals.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(() =>
                {
                    Common.SummarginData.FloatProfitByTrade = TotalFloatProfitByTrade;
                    Common.SummarginData.FloatProfitByDate = TotalFloatProfitByDate;
                    Common.SummarginData.Commission = TotalCommission;
                    Common.SummarginData.GrossPL = TotalGrossPL;
                    Common.SummarginData.OTEnPL = TotalOTEnPL;
                    Common.SummarginData.Dynamic = TotalDynamic;
                    Common.SummarginData.NetLiquidityValue = TotalNetLiquidityValue;
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Picks header styles for the two columns matched by the resource texts "Margin.k35" and
        /// "Margin.k14". The first style is used when any account type in the current group
        /// contains "S", the second otherwise. The types are gathered into a comma string; for
        /// example, types S, F, S give "S,F,". A group with no entry gives an empty string and the
        /// second style.
        /// </summary>
        private void UpdateColumnHeaderTooltip()
        {
            try
            {
                string brokerTypeStr = "";
                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                {
                    List<string> accountlst = Common.dict_groupID_showAcc[ToggleButtons.groupID];
                    foreach (string s in accountlst)
                    {
                        if (Common.accountMap.ContainsKey(s))
                        {
                            ADIAccount a = Common.accountMap[s];
                            if (brokerTypeStr.IndexOf(a.AccountType + ",") < 0)
                            {
                                brokerTypeStr = brokerTypeStr + a.AccountType + ",";
                            }
                        }
                    }
                }
                foreach (object column2 in self.myDataGrid.Columns)
                {
                    DataGridTextColumn colNum2 = column2 as DataGridTextColumn;
                    if (colNum2 != null)
                    {
                        if (colNum2.Header != null)
                        {
                            if (colNum2.Header.ToString() == Func.GetResource("Margin.k35", "").ToString())
                            {
                                //加 brokerTypeStr.IndexOf("S") 全自動交易所
                                if (brokerTypeStr.IndexOf("S") >= 0)
                                {
                                    colNum2.HeaderStyle = self.Resources["NetLiquidityValueColumnHeaderStyle1"] as Style;
                                }
                                else
                                {
                                    colNum2.HeaderStyle = self.Resources["NetLiquidityValueColumnHeaderStyle2"] as Style;
                                }
                            }
                            else if (colNum2.Header.ToString() == Func.GetResource("Margin.k14", "").ToString())
                            {
                                //加 brokerTypeStr.IndexOf("S") 全自動交易所
                                if (brokerTypeStr.IndexOf("S") >= 0)
                                {
                                    colNum2.HeaderStyle = self.Resources["DynamicColumnHeaderStyle1"] as Style;
                                }
                                else
                                {
                                    colNum2.HeaderStyle = self.Resources["DynamicColumnHeaderStyle2"] as Style;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
               Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion OnFrameworkMessage


        /// <summary>
        /// Runs each time the menu opens. It relabels the first item as freeze or release depending
        /// on whether columns are frozen. When RTD is enabled, it also enables the "rtd_this" item
        /// only when a row is selected.
        /// </summary>
        void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    if (myDataGrid.FrozenColumnCount > 0)
                    {
                        // Item 0 is always the freeze item because CreateContentMenu adds it
                        // first; reordering the menu would change what is relabelled here.
                        MenuItem mi = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        mi.Header = Func.GetResource("TradeReport.k61", "Release Column").ToString();
                        //設定選單icon圖示
                        Image image = new Image();
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png);
                        image.Height = 18; image.Width = 18;
                        mi.Icon = image;
                    }
                    else
                    {
                        MenuItem mi = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        mi.Header = Func.GetResource("TradeReport.k60", "Freeze Column").ToString();
                        //設定選單icon圖示
                        Image image = new Image();
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png);
                        image.Height = 18; image.Width = 18;
                        mi.Icon = image;
                    }
                }

                //rtd ==========================
                string OrderManagerRTD = Func.GetAppGlobalPermanentData("OrderManagerRTD", "0", false).ToString();
                // The flag is read again at opening, but the RTD items exist only if the flag was
                // "1" when the menu was built.
                if (OrderManagerRTD == "1")
                {
                    foreach (var item in myDataGrid.ContextMenu.Items)
                    {
                        var tt = item as MenuItem;
                        if(tt != null)
                        {
                            if(tt.Tag != null)
                            {
                                if(tt.Tag.ToString() == "rtd_this")
                                {
                                    if (myDataGrid.SelectedItem != null)
                                    {
                                        tt.IsEnabled = true;
                                    }
                                    else
                                    {
                                        tt.IsEnabled = false;
                                    }
                                }
                            }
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
        /// Builds the context menu once. Each item's Tag is the key that item_Click switches on:
        /// "1" freeze, "3" CSV export, "rtd_this" and "rtd" for RTD copy, "2" column settings and
        /// "log" print log. The freeze item must stay first because myDataGrid_ContextMenuOpening
        /// reads Items[0]. If a lookup throws, the items added so far are still returned.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu menu = new ContextMenu();
            try
            {
                MenuItem item1 = new MenuItem();
                item1.Header = Func.GetResource("TradeReport.k60", "").ToString();
                item1.Tag = "1";
                item1.FontSize = 14;
                item1.Click += new RoutedEventHandler(item_Click);
                Image image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png);
                image.Height = 18; image.Width = 18;
                item1.Icon = image;
                menu.Items.Add(item1);

                MenuItem item4 = new MenuItem();
                item4.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString();
                item4.Tag = "3";
                item4.FontSize = 14;
                item4.Click += new RoutedEventHandler(item_Click);
                image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/csv.png", System.Drawing.Imaging.ImageFormat.Png);
                image.Height = 18; image.Width = 18;
                item4.Icon = image;
                menu.Items.Add(item4);

                //rtd ==========================
                string OrderManagerRTD = Func.GetAppGlobalPermanentData("OrderManagerRTD", "0", false).ToString();
                // The two RTD copy items are added only when the global "OrderManagerRTD" value is
                // "1".
                if (OrderManagerRTD == "1")
                {
                    MenuItem item5 = new MenuItem();
                    item5.Header = Func.GetResource("TradeReport.k83", "Copy this RTD tag").ToString();
                    item5.Tag = "rtd_this";
                    item5.FontSize = 14;
                    item5.Click += new RoutedEventHandler(item_Click);
                    menu.Items.Add(item5);

                    MenuItem item6 = new MenuItem();
                    item6.Header = Func.GetResource("TradeReport.k82", "Copy all RTD tag").ToString();
                    item6.Tag = "rtd";
                    item6.FontSize = 14;
                    item6.Click += new RoutedEventHandler(item_Click);
                    menu.Items.Add(item6);
                }

                menu.Items.Add(new Separator());
                MenuItem item2 = new MenuItem();
                item2.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                item2.Tag = "2";
                item2.FontSize = 14;
                item2.Click += new RoutedEventHandler(item_Click);
                image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png);
                image.Height = 18; image.Width = 18;
                item2.Icon = image;
                menu.Items.Add(item2);

                menu.Items.Add(new Separator());

                MenuItem item3 = new MenuItem();
                item3.Header = Func.GetResource("Margin.k00", "Print log").ToString();
                item3.Tag = "log";
                item3.FontSize = 14;
                item3.Click += new RoutedEventHandler(item_Click);
                menu.Items.Add(item3);
            }
            catch (Exception ex)
            {
               Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return menu;
        }

        /// <summary>
        /// Records the display index of the right-clicked header or cell column for the freeze
        /// item; it changes neither selection nor freezing by itself.
        /// </summary>
        void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                if (dep == null)
                {
                    return;
                }
                else if (dep is DataGridColumnHeader)
                {
                    //記錄位置
                    DataGridColumnHeader columnHeader = dep as DataGridColumnHeader;
                    frozenColumnIndex = columnHeader.DisplayIndex;
                    return;
                }
                else if (dep is DataGridCell)
                {
                    //記錄位置
                    DataGridCell cell = dep as DataGridCell;
                    frozenColumnIndex = cell.Column.DisplayIndex;
                    return;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Routes a context menu click by the item's Tag. Freezing toggles: with columns frozen,
        /// the index resets to -1 and the count becomes 0. Otherwise columns up to the last
        /// right-clicked index are frozen; for example, display index 3 gives a FrozenColumnCount
        /// of 4, and no recorded click gives 0. The count is saved for the constructor to read
        /// back.
        /// </summary>
        private void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mItem = sender as MenuItem;
                switch (mItem.Tag.ToString())
                {
                    case "1":
                        if (myDataGrid.FrozenColumnCount > 0)
                        {
                            frozenColumnIndex = -1;
                        }
                        myDataGrid.FrozenColumnCount = frozenColumnIndex+1; //凍結至所選欄位(含)
                        Func.SetAppCommonProperty("OrderManager_MarginFrozenColumn", myDataGrid.FrozenColumnCount.ToString(), false);
                        break;
                    case "2"://顯示設定
                        // The pointer position is computed, but ShowSettingWindow centres its
                        // window on the owner.
                        Point position = Mouse.GetPosition(mItem);    
                        Point screenPoint = mItem.PointToScreen(position);
                        ShowSettingWindow(screenPoint);
                        break;
                    case "3":
                        // Exports the grid as shown, with the localized "Margin" text as the name
                        // argument.
                        Common.ExportCsv(myDataGrid, Func.GetResource("TradeReport.k621", "Margin").ToString(), 0);
                        break;
                    case "log": //列印 log
                        Common.PrintLog();
                        break;
                    case "rtd": //copy rtd
                        CopyRTD();
                        break;
                    case "rtd_this": //copy rtd this
                        // Copies formulas only for the selected row's "BrokerID-Account" key; the
                        // menu item is disabled without a selection.
                        if(myDataGrid.SelectedItem != null)
                        {
                            MarginData md = myDataGrid.SelectedItem as MarginData;
                            if (md != null)
                            { 
                                CopyRTD(md.BrokerID + "-" + md.Account);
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

        //複製RTD
        private void CopyRTD(string BrokerAcc=null)
        {
            try
            {
                string ToClipboard = "";
                                    
                ToClipboard = getcopyheader();
                 
                if (BrokerAcc == null)
                {
                    foreach(MarginData md in myDataGrid.Items)
                    {  
                        string md_ba = md.BrokerID + "-" + md.Account;
                        ToClipboard += GetCopyALLToRTD(md_ba);
                    }
                }
                else
                { 
                    ToClipboard += GetCopyALLToRTD(BrokerAcc);
                } 

                // Copied as Unicode text so the localized header labels survive.
                Clipboard.SetText(ToClipboard, TextDataFormat.UnicodeText);
            }
            catch (Exception ex)
            {
               Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The first line is a system formula built from the system name, the service key and the
        /// manager path. The key is passed through RSADecrypt, and the raw value is used when that
        /// returns empty. The second line holds the RTDHeader labels separated by tabs and ends
        /// with a newline.
        /// </summary>
        private string getcopyheader()
        {
            string ret = "";
            try
            {
                string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();
                string Path = Prop.AppManagerPath;
                // @"\" is one backslash and "\\\\" is two, so each backslash is doubled. For
                // example, C:\App\ becomes C:\\App\\ inside the formula's string.
                Path = Path.Replace(@"\", "\\\\");
                string ServiceKey = Prop.AppServiceKey;
                ServiceKey = TCoreAPI.Util.RSADecrypt(ServiceKey);
                if (string.IsNullOrEmpty(ServiceKey))
                    ServiceKey = Prop.AppServiceKey;

                ret = "=RTD(\"IRTDT\",,\"System\",\"" + TCSystemName + "\",\"" + ServiceKey + "\",\"" + Path + "TCoreRelease\\\\Components\\\\\")\t" + Environment.NewLine;

                for (int i = 0; i < RTDHeader.Count; i++)
                {
                    if (i != RTDHeader.Count - 1)
                        ret += RTDHeader[i] + "\t";
                    else
                        ret += RTDHeader[i] + Environment.NewLine;
                }
            }
            catch (Exception ex)
            {
               Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// Builds one line of formulas for an account, one per RTDList entry, separated by tabs.
        /// For example, key "B1-A1" and entry ",""Account"")" (verbatim, so the quotes halve) give
        /// =RTD("IRTDT",,"Margin","B1-A1","Account").
        /// </summary>
        private string GetCopyALLToRTD(string broker_acc)
        {
            string ret = "";
            try
            {
                
                for (int j = 0; j < RTDList.Count; j++)
                {
                    if (j != RTDList.Count - 1)
                        ret += "=RTD(\"IRTDT\",,\"Margin\",\"" + broker_acc + RTDList[j] + "\t";
                    else
                        ret += "=RTD(\"IRTDT\",,\"Margin\",\"" + broker_acc + RTDList[j] + Environment.NewLine;
                }
            }
            catch (Exception ex)
            {
               Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// 顯示設定視窗
        /// </summary>
        /// <param name="point"></param>
        private void ShowSettingWindow(Point point)
        {
            // Opens the column settings dialog modally, centred on its owner; the point argument
            // is not used here.
            try
            {
                ColumnSettingWindow window = new ColumnSettingWindow(this);
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
               Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Applies ColumnSettingWindow.colDatas to text columns by header name: checked gives
        /// Visible, unchecked gives Collapsed. A column with an empty header takes the entry named
        /// by the "Quote.k19" resource. Template columns are not changed, and the result is saved
        /// at the end.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                foreach (object column3 in myDataGrid.Columns)
                {
                    //暫時先只處理左邊表中的文字欄位，因為最右邊的check column是treeview型態的，是不一樣的class
                    DataGridTextColumn colNum3 = column3 as DataGridTextColumn;
                    if (colNum3 != null)
                    {
                        if (colNum3.Header != null)
                        {
                            foreach (ColumnData cd in ColumnSettingWindow.colDatas)
                            {
                                if (colNum3.Header.ToString() == cd.Name)
                                {
                                    colNum3.Visibility = cd.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                                else if (colNum3.Header.ToString() == "" && cd.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                                {
                                    colNum3.Visibility = cd.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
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
        /// 儲存欄位狀態
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> vlst = new List<int>();
                List<int> dlst = new List<int>();
                foreach (object column4 in myDataGrid.Columns)
                {
                    DataGridTextColumn colNum4 = column4 as DataGridTextColumn;
                    if (colNum4 != null)
                    {
                        vlst.Add(colNum4.Visibility == Visibility.Visible ? 1 : 0);
                        dlst.Add(colNum4.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn colNum5 = column4 as DataGridTemplateColumn;
                        if (colNum5 != null)
                        {
                            vlst.Add(colNum5.Visibility == Visibility.Visible ? 1 : 0);
                            dlst.Add(colNum5.DisplayIndex);
                        }
                    }
                }
                Func.SetAppCommonProperty("OrderManager_MarginColumnVisibleNew", String.Join(",", vlst.ToArray()), false);
                Func.SetAppCommonProperty("OrderManager_MarginColumnIndexNew", String.Join(",", dlst.ToArray()), false);

            }
            catch (Exception ex)
            {
               Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 還原欄位狀態
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                string visible = Func.GetAppCommonProperty("OrderManager_MarginColumnVisibleNew", "").ToString();
                string index = Func.GetAppCommonProperty("OrderManager_MarginColumnIndexNew", "").ToString();
                if (visible != "")
                {
                    string[] varr = visible.Split(',');
                    List<string> vlst = new List<string>(varr);
                    if (vlst.Count < myDataGrid.Columns.Count)
                    {
                        // Adds one "0" per missing column and, only when an order was saved,
                        // appends that column's own index as its display position.
                        for (int i = 1; i <= myDataGrid.Columns.Count - varr.Length; i++)
                        {
                            vlst.Add("0");
                            if (index != "")
                            {
                                index = index + "," + (varr.Length - 1 + i);
                            }
                        }
                    }
                    foreach (object column5 in myDataGrid.Columns)
                    {
                        DataGridTextColumn colNum6 = column5 as DataGridTextColumn;
                        if (colNum6 != null)
                        {
                            int type1 = myDataGrid.Columns.IndexOf(colNum6);
                            // Column 0 is skipped, so its visibility always comes from the XAML.
                            if (type1 != 0 && vlst.Count > type1)
                            {
                                if (vlst[type1] == "0")
                                {
                                    colNum6.Visibility = Visibility.Hidden;
                                }
                                else
                                {
                                    colNum6.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        else
                        {
                            //增加template可調整欄位
                            DataGridTemplateColumn colNum7 = column5 as DataGridTemplateColumn;
                            if (colNum7 != null)
                            {
                                int type2 = myDataGrid.Columns.IndexOf(colNum7);
                                if (type2 != 0 && vlst.Count > type2)
                                {
                                    colNum7.Visibility = vlst[type2] == "0" ? Visibility.Collapsed : Visibility.Visible;
                                }
                            }
                        }
                    }
                }
                if (index != "")
                {
                    string[] iarr = index.Split(',');
                    int[] intarr = new int[iarr.Length];

                    // Inverts the saved list. iarr[i] is the display index of column i, and
                    // intarr[display] becomes that column. For example, "1,0,2,3" gives intarr
                    // [1,0,2,3], so column 1 is placed at 0, then column 0 at 1, and so on.
                    for (int i = 0; i < iarr.Length; i++)
                    {
                        intarr[int.Parse(iarr[i])] = i;
                    }
                    // Display indexes are assigned in ascending order, so each column is moved
                    // into a slot after the earlier slots are settled.
                    for (int j = 0; j < intarr.Length; j++)
                    {
                        if (myDataGrid.Columns.Count - 1 >= intarr[j])
                        {
                                myDataGrid.Columns[intarr[j]].DisplayIndex = j;
                        }
                    }
                }

                // Runs last so that a saved "1" cannot show a placeholder column whose header is
                // null, empty or "NULLCOL".
                foreach (object column6 in self.myDataGrid.Columns)
                {
                    DataGridTextColumn colNum8 = column6 as DataGridTextColumn;
                    if (colNum8 != null)
                    {
                        if (colNum8.Header == null || colNum8.Header.ToString() == "" || colNum8.Header.ToString() == "NULLCOL")
                        {
                            colNum8.Visibility = Visibility.Hidden;
                        }
                    }
                    DataGridTemplateColumn colNum9 = column6 as DataGridTemplateColumn;
                    if (colNum9 != null)
                    {
                        if (colNum9.Header == null || colNum9.Header.ToString() == "" || colNum9.Header.ToString() == "NULLCOL")
                        {
                            colNum9.Visibility = Visibility.Hidden;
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
        /// Fills the filter popup for the clicked icon. Currently selected values come first,
        /// sorted and checked. Then come unselected values from grid rows of the current group,
        /// sorted and unchecked. When the popup was closed, it opens and the selected list is
        /// copied into the temp list as the cancel snapshot. e.Handled stops the click from
        /// reaching the grid.
        /// </summary>
        private void image_filter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image image = sender as Image;
                floatingFilter.PlacementTarget = image;
                stackPanel_product.Children.Clear();
                if (image.Tag != null)
                {
                    filter_type = image.Tag.ToString();//porduct,account,currency
                    if (filter_type == "account")
                    {
                        list_filter_brokerAcc.Sort();
                        list_filter_brokerAcc_temp.Clear();
                        foreach (var filter in list_filter_brokerAcc)
                        {
                            StackPanel stackPanel_item = new StackPanel();
                            stackPanel_item.Orientation = Orientation.Horizontal;
                            CheckBox checkBox_item = new CheckBox();
                            checkBox_item.Tag = filter;
                            checkBox_item.IsChecked = true;
                            checkBox_item.VerticalAlignment = VerticalAlignment.Center;
                            checkBox_item.Click += new RoutedEventHandler(checkBox_Click);
                            TextBlock lbl = new TextBlock();
                            // The label swaps the broker ID for its broker name and keeps the
                            // rest. For example, "B1-A-2" splits into three parts and shows as
                            // name + "-A-2"; a key without "-" is shown unchanged.
                            var acc_arr = filter.Split('-');
                            if (acc_arr.Length > 1)
                            {
                                var broker = acc_arr[0];
                                var broker_name = TCoreAPI.Util.GetBrokerName(broker);
                                var acc = broker_name;
                                for (int i = 1; i < acc_arr.Length; i++)
                                {
                                    acc = acc + "-" + acc_arr[i];
                                }
                                lbl.Text = acc;
                            }
                            else
                            {
                                lbl.Text = filter;
                            }
                            checkBox_item.Content = lbl;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                checkBox_item.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            }
                            stackPanel_item.Children.Add(checkBox_item);
                            stackPanel_product.Children.Add(stackPanel_item);
                        }


                        foreach (MarginData md in Common.marginDatas)
                        {
                            string brokerAcc = md.BrokerID + "-" + md.Account;
                            // Only accounts visible in marginDatas that are neither already
                            // selected nor outside the current group are offered as unchecked
                            // options, each once.
                            if (!list_filter_brokerAcc.Contains(brokerAcc))
                            {
                                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(brokerAcc))
                                {
                                    if (!list_filter_brokerAcc_temp.Contains(brokerAcc))
                                    {
                                        list_filter_brokerAcc_temp.Add(brokerAcc);
                                    }
                                }
                            }
                        }
                        list_filter_brokerAcc_temp.Sort();
                        foreach (var filter in list_filter_brokerAcc_temp)
                        {
                            StackPanel stackPanel_item = new StackPanel();
                            stackPanel_item.Orientation = Orientation.Horizontal;
                            CheckBox checkBox_item = new CheckBox();
                            checkBox_item.Tag = filter;
                            checkBox_item.VerticalAlignment = VerticalAlignment.Center;
                            checkBox_item.Click += new RoutedEventHandler(checkBox_Click);
                            TextBlock lbl = new TextBlock();
                            var acc_arr = filter.Split('-');
                            if (acc_arr.Length > 1)
                            {
                                var broker = acc_arr[0];
                                var broker_name = TCoreAPI.Util.GetBrokerName(broker);
                                var acc = broker_name;
                                for (int i = 1; i < acc_arr.Length; i++)
                                {
                                    acc = acc + "-" + acc_arr[i];
                                }
                                lbl.Text = acc;
                            }
                            else
                            {
                                lbl.Text = filter;
                            }
                            checkBox_item.Content = lbl;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                checkBox_item.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            }
                            stackPanel_item.Children.Add(checkBox_item);
                            stackPanel_product.Children.Add(stackPanel_item);
                        }

                        // The snapshot is taken only when the popup opens, so Cancel restores the
                        // selection as it was at that moment.
                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = Func.GetResource("Margin.k01", "").ToString();
                            list_filter_brokerAcc_temp.Clear();
                            foreach (string filter in list_filter_brokerAcc)
                            {
                                list_filter_brokerAcc_temp.Add(filter);
                            }
                        }
                    }
                    else if (filter_type == "currency")
                    {
                        list_filter_currency.Sort();
                        list_filter_currency_temp.Clear();
                        foreach (string filter in list_filter_currency)
                        {
                            StackPanel stackPanel_item = new StackPanel();
                            stackPanel_item.Orientation = Orientation.Horizontal;
                            CheckBox checkBox_item = new CheckBox();
                            checkBox_item.Tag = filter;
                            checkBox_item.IsChecked = true;
                            checkBox_item.VerticalAlignment = VerticalAlignment.Center;
                            checkBox_item.Click += new RoutedEventHandler(checkBox_Click);
                            checkBox_item.Content = filter;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                checkBox_item.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            }
                            stackPanel_item.Children.Add(checkBox_item);
                            stackPanel_product.Children.Add(stackPanel_item);
                        }

                        foreach (MarginData md in Common.marginDatas)
                        {
                            // Currency options use CurrencyToClient, the field SetFilter2 checks,
                            // not CurrencyToSystem, which the totals use.
                            string str = md.CurrencyToClient;
                            if (!list_filter_currency.Contains(str))
                            {
                                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(md.BrokerID + "-" + md.Account))
                                {
                                    if (!list_filter_currency_temp.Contains(str))
                                    {
                                        list_filter_currency_temp.Add(str);
                                    }
                                }
                            }

                        }
                        list_filter_currency_temp.Sort();
                        foreach (string filter in list_filter_currency_temp)
                        {
                            StackPanel stackPanel_item = new StackPanel();
                            stackPanel_item.Orientation = Orientation.Horizontal;
                            CheckBox checkBox_item = new CheckBox();
                            checkBox_item.Tag = filter;
                            checkBox_item.VerticalAlignment = VerticalAlignment.Center;
                            checkBox_item.Click += new RoutedEventHandler(checkBox_Click);
                            checkBox_item.Content = filter;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                checkBox_item.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            }
                            stackPanel_item.Children.Add(checkBox_item);
                            stackPanel_product.Children.Add(stackPanel_item);
                        }

                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = Func.GetResource("Margin.k28", "").ToString();
                            list_filter_currency_temp.Clear();
                            foreach (string filter in list_filter_currency)
                            {
                                list_filter_currency_temp.Add(filter);
                            }
                        }
                    }
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies each tick at once to the live filter list for the current filter_type; the grid
        /// only changes when OK runs SetFilter2. It then sets the select-all box to checked exactly
        /// when every option in the popup is checked.
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox_filter = sender as CheckBox;
                if (checkBox_filter.Tag != null)
                {
                    if (filter_type == "account")
                    {
                        string tmp = checkBox_filter.Tag.ToString();
                        if (checkBox_filter.IsChecked == true)
                        {
                            if (!list_filter_brokerAcc.Contains(tmp))
                            {
                                list_filter_brokerAcc.Add(tmp);
                            }
                        }
                        else
                        {
                            if (list_filter_brokerAcc.Contains(tmp))
                            {
                                list_filter_brokerAcc.Remove(tmp);
                            }
                        }
                    }
                    else if (filter_type == "currency")
                    {
                        string tmp = checkBox_filter.Tag.ToString();
                        if (checkBox_filter.IsChecked == true)
                        {
                            if (!list_filter_currency.Contains(tmp))
                            {
                                list_filter_currency.Add(tmp);
                            }
                        }
                        else
                        {
                            if (list_filter_currency.Contains(tmp))
                            {
                                list_filter_currency.Remove(tmp);
                            }
                        }
                    }

                    bool isAllSelected = true;
                    foreach (StackPanel stackPanel_item in stackPanel_product.Children)
                    {
                        // Each option panel holds its CheckBox as child 0, as built in
                        // image_filter_MouseLeftButtonDown.
                        var chkbox = stackPanel_item.Children[0] as CheckBox;
                        if (chkbox.IsChecked == false)
                        {
                            isAllSelected = false;
                            break;
                        }
                    }
                    if (isAllSelected)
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
        /// <summary>
        /// Closes the popup and keeps the live selection by dropping the snapshot. It marks the
        /// filtered header with the "...Style2" style, or restores the plain one when the list is
        /// empty. The "_white" variant is used only under "Dark" and only if that resource exists.
        /// It then updates the clear button, reapplies filters and schedules totals.
        /// </summary>
        private void btn_filter_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                floatingFilter.IsOpen = false;
                if (filter_type == "account")
                {
                    list_filter_brokerAcc_temp.Clear();
                    if (list_filter_brokerAcc.Count > 0)
                    {
                        Style s = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            var dd = this.Resources["ShowAccountColumnHeaderStyle2_white"];
                            if (dd != null)
                            {
                                s = this.Resources["ShowAccountColumnHeaderStyle2_white"] as Style;
                            }
                        }
                        myDataGrid.Columns[1].HeaderStyle = s;
                    }
                    else
                    {
                        Style s = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            var dd = this.Resources["ShowAccountColumnHeaderStyle_white"];
                            if (dd != null)
                            {
                                s = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                            }
                        }
                        myDataGrid.Columns[1].HeaderStyle = s;
                    }
                }
                else if(filter_type=="currency")
                {
                    list_filter_currency_temp.Clear();
                    if (list_filter_currency.Count > 0)
                    {
                        foreach (var column7 in myDataGrid.Columns)
                        {
                            DataGridTextColumn colNum10 = column7 as DataGridTextColumn;
                            if (colNum10 != null && colNum10.Header.ToString() == Func.GetResource("Margin.k28", "").ToString())
                            {
                                Style s = this.Resources["CurrencyColumnHeaderStyle2"] as Style;
                                if (Common.AppExtendedResources == "Dark")
                                {
                                    var dd = this.Resources["CurrencyColumnHeaderStyle2_white"];
                                    if (dd != null)
                                    {
                                        s = this.Resources["CurrencyColumnHeaderStyle2_white"] as Style;
                                    }
                                }
                                colNum10.HeaderStyle = s;
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (var column8 in myDataGrid.Columns)
                        {
                            DataGridTextColumn colNum11 = column8 as DataGridTextColumn;
                            if (colNum11 != null && colNum11.Header.ToString() == Func.GetResource("Margin.k28", "").ToString())
                            {
                                Style s = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                                if (Common.AppExtendedResources == "Dark")
                                {
                                    var dd = this.Resources["CurrencyColumnHeaderStyle_white"];
                                    if (dd != null)
                                    {
                                        s = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;
                                    }
                                }
                                colNum11.HeaderStyle = s;
                                break;
                            }
                        }
                    }
                }

                
                // The clear button is visible while either filter list has entries.
                if (list_filter_currency.Count == 0 && list_filter_brokerAcc.Count==0)
                {
                    btn_clearFilter.Visibility = Visibility.Hidden;
                }
                else
                {
                    btn_clearFilter.Visibility = Visibility.Visible;
                }
                SetFilter2();
                AddQueue_MarginDataSumChange();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Checking the select-all box ticks every option and adds each value to the live list.
        /// Unchecking empties the list, and an empty list means "no filter", so pressing OK with
        /// nothing ticked shows all rows.
        /// </summary>
        private void checkBox_filterAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_filterAll.IsChecked == true)
                {
                    foreach (StackPanel stackPanel_item in stackPanel_product.Children)
                    {
                        var chkbox = stackPanel_item.Children[0] as CheckBox;
                        if (chkbox != null)
                        {
                            chkbox.IsChecked = true;
                            string tmp = chkbox.Tag.ToString();
                            if (filter_type == "account")
                            {
                                if (!list_filter_brokerAcc.Contains(tmp))
                                {
                                    list_filter_brokerAcc.Add(tmp);
                                }
                            }
                            else if (filter_type == "currency")
                            {
                                if (!list_filter_currency.Contains(tmp))
                                {
                                    list_filter_currency.Add(tmp);
                                }
                            }
                        }
                    }
                }
                else
                {

                    if (filter_type == "account")
                    {
                        list_filter_brokerAcc.Clear();
                    }
                    else if (filter_type == "currency")
                    {
                        list_filter_currency.Clear();
                    }
                    foreach (StackPanel stackPanel_item in stackPanel_product.Children)
                    {
                        var chkbox = stackPanel_item.Children[0] as CheckBox;
                        if (chkbox != null)
                        {
                            chkbox.IsChecked = false;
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
        /// Restores the live list from the snapshot taken when the popup opened and closes it.
        /// SetFilter2 is not called, so the grid keeps its state from the last OK.
        /// </summary>
        private void btn_filter_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (filter_type == "account")
                {
                    list_filter_brokerAcc.Clear();
                    foreach (string filter in list_filter_brokerAcc_temp)
                    {
                        list_filter_brokerAcc.Add(filter);
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency.Clear();
                    foreach (string filter in list_filter_currency_temp)
                    {
                        list_filter_currency.Add(filter);
                    }
                }
                floatingFilter.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Stores the chosen currency in Common.MarginCurreccy, or "" when nothing is selected, and
        /// schedules totals. MarginDataSumChange reads it back to pick the combo index and the
        /// conversion target.
        /// </summary>
        private void Cbx_Currency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (Cbx_Currency.SelectedItem != null)
                {
                    object currencyToSystem = Cbx_Currency.SelectedItem;
                    if (currencyToSystem != null)
                    {
                        Common.MarginCurreccy = currencyToSystem.ToString();
                    }
                    else
                    {
                        Common.MarginCurreccy = "";
                    }
                }
                else
                {
                    Common.MarginCurreccy = "";
                }
                AddQueue_MarginDataSumChange();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// Fills RTDHeader with localized labels, using the given default when a resource key is
        /// missing. The add order must stay aligned with the entries in SetRTDMap, because the
        /// header row and each formula row are written position by position. Exceptions are
        /// swallowed without logging.
        /// </summary>
        private void SetRTDToList()
        {
            try
            {
                string k0 = Func.GetResource("Margin.k01", "投资者").ToString();
                string k1 = Func.GetResource("Margin.k02", "账户").ToString();
                string k2 = Func.GetResource("Margin.k03", "昨日余额").ToString();
                string k3 = Func.GetResource("Margin.k04", "上次信用额度").ToString();
                string k4 = Func.GetResource("Margin.k05", "上次质押金额").ToString();
                string k5 = Func.GetResource("Margin.k06", "质押金额").ToString();
                string k6 = Func.GetResource("Margin.k07", "入金金额").ToString();
                string k7 = Func.GetResource("Margin.k08", "出金金额").ToString();
                string k8 = Func.GetResource("Margin.k09", "静态权益").ToString();
                string k9 = Func.GetResource("Margin.k10", "期货平仓盈亏").ToString();
                string k10 = Func.GetResource("Margin.k11", "期权平仓盈亏").ToString();
                string k11 = Func.GetResource("Margin.k12", "逐笔浮动盈亏").ToString();
                string k12 = Func.GetResource("Margin.k13", "手续费").ToString();
                string k13 = Func.GetResource("Margin.k14", "试算动态权益").ToString();
                string k14 = Func.GetResource("Margin.k15", "占用保证金").ToString();
                string k15 = Func.GetResource("Margin.k16", "冻结保证金").ToString();
                string k16 = Func.GetResource("Margin.k17", "冻结手续费").ToString();
                string k17 = Func.GetResource("Margin.k18", "冻结资金").ToString();
                string k18 = Func.GetResource("Margin.k19", "交割保证金").ToString();
                string k19 = Func.GetResource("Margin.k20", "信用额度").ToString();
                string k20 = Func.GetResource("Margin.k21", "试算可用资金").ToString();
                string k21 = Func.GetResource("Margin.k22", "保底结算准备金").ToString();
                string k22 = Func.GetResource("Margin.k23", "可取资金").ToString();
                string k23 = Func.GetResource("Margin.k24", "上次占用保证金").ToString();
                string k27 = Func.GetResource("Margin.k28", "币别").ToString();
                string k29 = Func.GetResource("Margin.k30", "权利金收支").ToString();
                string k30 = Func.GetResource("Margin.k31", "证券资金收支").ToString();
                string k31 = Func.GetResource("Margin.k34", "期货当日盈亏").ToString();
                string k32 = Func.GetResource("Margin.k35", "试算市值权益").ToString();
                string k33 = Func.GetResource("Margin.k36", "未冲销权利金市值").ToString();
                string k34 = Func.GetResource("Margin.k37", "参考风险度").ToString();
                string k35 = Func.GetResource("Margin.k38", "证券参考市值").ToString();
                string k36 = Func.GetResource("Margin.k39", "动态权益").ToString();
                string k37 = Func.GetResource("Margin.k40", "可用资金").ToString();
                string k51 = Func.GetResource("Margin.k42", "上次货币质入金额").ToString();
                string k52 = Func.GetResource("Margin.k421", "上次货币质出金额").ToString();
                string k53 = Func.GetResource("Margin.k431", "货币质入金额").ToString();
                string k54 = Func.GetResource("Margin.k43", "货币质出金额").ToString();
                string k55 = Func.GetResource("Margin.k44", "货币质押余额").ToString();
                string k56 = Func.GetResource("Margin.k45", "可质押货币金额").ToString();
                string k57 = Func.GetResource("Margin.k46", "特殊产品占用保证金").ToString();
                string k58 = Func.GetResource("Margin.k47", "特殊产品冻结保证金").ToString();
                string k59 = Func.GetResource("Margin.k48", "特殊产品手续费").ToString();
                string k60 = Func.GetResource("Margin.k49", "特殊产品冻结手续费").ToString();
                string k61 = Func.GetResource("Margin.k50", "特殊产品持仓盈亏").ToString();
                string k62 = Func.GetResource("Margin.k51", "特殊产品平仓盈亏").ToString();
                string k63 = Func.GetResource("Margin.k52", "根据持仓盈亏算法计算的特殊产品持仓盈亏").ToString();
                string k64 = Func.GetResource("Margin.k53", "特殊产品交易所保证金").ToString();
                string k65 = Func.GetResource("Margin.k58", "逐日浮动盈亏").ToString();
                string ks1 = Func.GetResource("Margin.k59", "上海限购额度").ToString();
                string ks2 = Func.GetResource("Margin.k60", "上海剩余额度").ToString();
                string ss1 = Func.GetResource("Margin.k61", "深圳限购额度").ToString();
                string ss2 = Func.GetResource("Margin.k62", "深圳剩余额度").ToString();

                // 53 labels in total; adding, removing or moving one here needs the same change to
                // RTDList.
                RTDHeader.Add(k0);
                RTDHeader.Add(k1);
                RTDHeader.Add(k2);
                RTDHeader.Add(k3);
                RTDHeader.Add(k4);
                RTDHeader.Add(k5);
                RTDHeader.Add(k6);
                RTDHeader.Add(k7);
                RTDHeader.Add(k8);
                RTDHeader.Add(k9);
                RTDHeader.Add(k10);
                RTDHeader.Add(k11);
                RTDHeader.Add(k12);
                RTDHeader.Add(k13);
                RTDHeader.Add(k14);
                RTDHeader.Add(k15);
                RTDHeader.Add(k16);
                RTDHeader.Add(k17);
                RTDHeader.Add(k18);
                RTDHeader.Add(k19);
                RTDHeader.Add(k20);
                RTDHeader.Add(k21);
                RTDHeader.Add(k22);
                RTDHeader.Add(k23);
                RTDHeader.Add(k27);
                RTDHeader.Add(k29);
                RTDHeader.Add(k30);
                RTDHeader.Add(k31);
                RTDHeader.Add(k32);
                RTDHeader.Add(k33);
                RTDHeader.Add(k34);
                RTDHeader.Add(k35);
                RTDHeader.Add(k36);
                RTDHeader.Add(k37);
                RTDHeader.Add(k51);
                RTDHeader.Add(k52);
                RTDHeader.Add(k53);
                RTDHeader.Add(k54);
                RTDHeader.Add(k55);
                RTDHeader.Add(k56);
                RTDHeader.Add(k57);
                RTDHeader.Add(k58);
                RTDHeader.Add(k59);
                RTDHeader.Add(k60);
                RTDHeader.Add(k61);
                RTDHeader.Add(k62);
                RTDHeader.Add(k63);
                RTDHeader.Add(k64);
                RTDHeader.Add(k65);
                RTDHeader.Add(ks1);
                RTDHeader.Add(ks2);
                RTDHeader.Add(ss1);
                RTDHeader.Add(ss2);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Fills RTDList with the endings of the field formulas. Each verbatim entry closes the
        /// account argument and names one field, so "B1-A1" plus an entry gives
        /// ...,"B1-A1","AccountName"). The order matches RTDHeader entry for entry. Exceptions are
        /// swallowed without logging.
        /// </summary>
        private void SetRTDMap()
        {
            try
            {
                RTDList.Add(@""",""AccountName"")");
                RTDList.Add(@""",""Account"")");
                RTDList.Add(@""",""BeginningBalance"")"); 
                RTDList.Add(@""",""PreCredit"")");
                RTDList.Add(@""",""PreMortgage"")"); 
                RTDList.Add(@""",""Mortgage"")");
                RTDList.Add(@""",""Deposit"")");  
                RTDList.Add(@""",""Withdraw"")"); 
                RTDList.Add(@""",""EndingBalance"")"); 
                RTDList.Add(@""",""GrossPL"")");
                RTDList.Add(@""",""GrossOptionPL"")"); 
                RTDList.Add(@""",""FloatProfitByTrade"")"); 
                RTDList.Add(@""",""Commissions"")");  
                RTDList.Add(@""",""DynamicEquity"")"); 
                RTDList.Add(@""",""CurrMargin"")");  
                RTDList.Add(@""",""FrozenMargin"")");
                RTDList.Add(@""",""FrozenCommission"")");
                RTDList.Add(@""",""FrozenCash"")"); 
                RTDList.Add(@""",""DeliveryMargin"")");
                RTDList.Add(@""",""Credit"")");
                RTDList.Add(@""",""TryExcessEquity"")");
                RTDList.Add(@""",""ReserveBalance"")");
                RTDList.Add(@""",""WithdrawQuota"")");
                RTDList.Add(@""",""PreMargin"")");
                RTDList.Add(@""",""CurrencyToSystem"")");
                RTDList.Add(@""",""OptionPremium"")");
                RTDList.Add(@""",""CashIn"")");
                RTDList.Add(@""",""FutureProfitByDay"")");
                RTDList.Add(@""",""MarketPremium"")"); 
                RTDList.Add(@""",""OptionPremiumCoin"")");
                RTDList.Add(@""",""ReferenceRiskRate"")");
                RTDList.Add(@""",""StockReferenceMarket"")");
                RTDList.Add(@""",""TotalEquity"")");
                RTDList.Add(@""",""ExcessEquity"")");
                RTDList.Add(@""",""PreFundMortgageIn"")");
                RTDList.Add(@""",""PreFundMortgageOut"")");
                RTDList.Add(@""",""FundMortgageIn"")");
                RTDList.Add(@""",""FundMortgageOut"")");
                RTDList.Add(@""",""FundMortgageAvailable"")");
                RTDList.Add(@""",""MortgageableFund"")");
                RTDList.Add(@""",""SpecProductMargin"")");
                RTDList.Add(@""",""SpecProductFrozenMargin"")");
                RTDList.Add(@""",""SpecProductCommission"")");
                RTDList.Add(@""",""SpecProductFrozenCommission"")");
                RTDList.Add(@""",""SpecProductPositionProfit"")");
                RTDList.Add(@""",""SpecProductCloseProfit"")");
                RTDList.Add(@""",""SpecProductPositionProfitByAlg"")");
                RTDList.Add(@""",""SpecProductExchangeMargin"")");
                RTDList.Add(@""",""FloatProfitByDate"")");
                RTDList.Add(@""",""SHPurchaseLimitAmt"")");
                RTDList.Add(@""",""SHPurchaseLimitAmtRest"")");
                RTDList.Add(@""",""SZPurchaseLimitAmt"")");
                RTDList.Add(@""",""SZPurchaseLimitAmtRest"")");
            }
            catch(Exception e)
            {
            }
        }

    }
}
