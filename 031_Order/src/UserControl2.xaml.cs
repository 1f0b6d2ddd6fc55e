/*
 * Shows order reports in a WPF DataGrid and lets the user filter them, cancel, activate or park
 * orders, reprice them, or switch them to market orders. Framework messages are registered in the
 * constructor and in RegisterUC and arrive at OnFrameworkMessageEx. Most messages clear
 * reportDatas and rebuild it through SetFilter, often on a worker thread. SetFilter copies the
 * shared report list in Common and tests each report against the list type, symbol, account, group
 * and product filters. It queues inserts and removals on the dispatcher, so the bound
 * ObservableCollection only changes on the UI thread. Column order, visibility and frozen columns
 * are saved to app properties, restored from them and broadcast to other instances, and order
 * actions go through ToggleButtons.TradeAPI.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using I4Framework.Utilities;
using System.Collections.ObjectModel;
using TCoreAPI;
using I4Framework;
using TCTradeWrapperAPILib;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Diagnostics;
using Xceed.Wpf.Toolkit;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

namespace Order
{
    public partial class UserControl2 : UserControl
    {
        /// <summary>
        /// Static, so every UserControl2 instance shares it. It maps a spread symbol to its first
        /// leg symbol. image_filter_MouseLeftButtonDown fills it from reports and reads it back to
        /// label spread entries in the product filter popup.
        /// </summary>
        private static Dictionary<string, string> dict_symbolA = new Dictionary<string, string>();
        /// <summary>
        /// Same as dict_symbolA, but holds the second leg symbol.
        /// </summary>
        private static Dictionary<string, string> dict_symbolB = new Dictionary<string, string>();
        /// <summary>
        /// Maps a ReportID to its spread type when that type is neither empty nor "0". It is filled
        /// while the product filter popup is built, and the first value stored for a report is
        /// kept.
        /// </summary>
        private static Dictionary<string, string> dict_spreadType = new Dictionary<string, string>();
        /// <summary>
        /// Set to true when TradeAPI_OnCommandMsg receives the login message.
        /// </summary>
        private bool isConnected = false;
        private ListCollectionView view;
        /// <summary>
        /// Filter code string taken from the control's Tag or from a radio button's Tag. "0" shows
        /// every report and the other codes pick an exec-type rule in SetFilter. "2" also makes
        /// column settings use the Cum set of saved keys instead of the New set.
        /// </summary>
        public string listType;
        /// <summary>
        /// Last visibility seen by UserControl2_IsVisibleChanged, so that only real
        /// hidden-to-visible changes call RegisterUC.
        /// </summary>
        private bool isVisible = false;
        private bool havdSendReady = false;
        /// <summary>
        /// First number in the Tag. The values 0 and 1 choose which set of CreateView, DeleteView
        /// and ShowLoadingReport message names this instance listens to.
        /// </summary>
        private int reportType;
        /// <summary>
        /// When this is true and Common.list_filter_position_symbol has entries, SetFilter hides
        /// reports whose symbol is not in that list.
        /// </summary>
        public bool enablePositionFilter = false;
        public List<string> group_list = new List<string>();
        /// <summary>
        /// Symbol list that callers outside this class can set. When it has entries, SetFilter
        /// drops every report whose Symbol is not listed.
        /// </summary>
        public List<string> list_extra_symbol_filter = new List<string>();
        /// <summary>
        /// Cleared when the Tag hides the first column or the first button flag is "0". While it is
        /// false, SetFilter skips recounting placed and parked orders for the bulk buttons.
        /// </summary>
        private bool isShowActiveAndPark = true;
        /// <summary>
        /// Rows bound to myDataGrid. Each rebuild replaces this with a new collection. Queued
        /// dispatcher delegates read this field when they run, so their inserts land in whichever
        /// collection is current at that moment.
        /// </summary>
        private ObservableCollection<ReportData> reportDatas = new ObservableCollection<ReportData>();
        /// <summary>
        /// Reentrancy flag for SetFilter. While it is set, further SetFilter calls return at once
        /// without doing anything, so a call that overlaps a running filter is dropped, not queued.
        /// </summary>
        private bool isfilter = false;
        /// <summary>
        /// 進行視窗更新的計時器
        /// </summary>
        private System.Threading.Timer refreshTimer;
        /// <summary>
        /// DataContext of the control. Its visibility properties control the bulk cancel, activate
        /// and park buttons.
        /// </summary>
        private UC2Data uc2data = new UC2Data();
        /// <summary>
        /// RegisterUC does its setup only while this is true, and it clears the flag at the start
        /// of that setup. Whichever of Loaded and the first visible change runs first does the
        /// work, and the other call does nothing.
        /// </summary>
        private bool isFirstLoad = true;
        /// <summary>
        /// Display index of the column last right-clicked, set by myDataGrid_MouseRightButtonUp; -1
        /// means none is recorded. The freeze menu item freezes every column up to and including
        /// this one.
        /// </summary>
        private int frozenColumnIndex = -1;
        /// <summary>
        /// Row under the pointer at the last left press, found in
        /// myDataGrid_PreviewMouseLeftButtonDown. The mouse-up handler uses it to toggle that row's
        /// details panel.
        /// </summary>
        private DataGridRow rowobj = null;
        /// <summary>
        /// Product filter entries, each written as spread type, a comma, then the symbol. An empty
        /// list turns the product filter off.
        /// </summary>
        private List<string> list_filter_symbol = new List<string>();
        /// <summary>
        /// Scratch list with two uses. While the popup is built it holds candidate entries that are
        /// not yet selected. Once the popup opens it holds a copy of list_filter_symbol, which
        /// btn_filter_cancel_Click restores.
        /// </summary>
        private List<string> list_filter_symbol_temp = new List<string>();
        /// <summary>
        /// Account filter entries, each written as broker ID, a hyphen, then the account. An empty
        /// list means no filtering by account.
        /// </summary>
        private List<string> list_filter_brokerAcc = new List<string>();
        /// <summary>
        /// Account counterpart of list_filter_symbol_temp: it first holds candidate accounts, then
        /// the snapshot that cancel restores.
        /// </summary>
        private List<string> list_filter_brokerAcc_temp = new List<string>();
        /// <summary>
        /// Which filter the popup is editing, "product" or "account", taken from the Tag of the
        /// clicked header image. The checkbox and button handlers branch on this value.
        /// </summary>
        private string filter_type = "";
        /// <summary>
        /// Set by Btn_reload_Click. The next CreateView message clears it and hides the loading
        /// overlay.
        /// </summary>
        private bool isReloading = false;

        /// <summary>
        /// Wires up the handlers, restores the column layout, registers for framework messages and
        /// applies theme colours. Column info is restored before the display-index handler is
        /// attached, so restoring the display indexes does not call
        /// myDataGrid_ColumnDisplayIndexChanged.
        /// </summary>
        public UserControl2()
        {
            InitializeComponent();
            this.DataContext = uc2data;
            // Adds this instance to Common.list_uc2, a list shared across the application.
            Common.list_uc2.Add(this);

            #region 恢復欄位自定義

            // Applies the column layout stored under the OrderManager_ReportColumnIndex name
            // through the shared Common helper. The same call runs again when that message
            // arrives.
            Common.RestoreDataGridColumnInfo(myDataGrid, "OrderManager_ReportColumnIndex", this);

            #endregion

            btn_group.Click += new RoutedEventHandler(btn_group_Click);

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(UserControl2_IsVisibleChanged);

            // All five radio buttons share one handler, which reads the chosen list type from the
            // button's Tag.
            radioBtn0.Checked += new RoutedEventHandler(radioBtn_Checked);
            radioBtn1.Checked += new RoutedEventHandler(radioBtn_Checked);
            radioBtn2.Checked += new RoutedEventHandler(radioBtn_Checked);
            radioBtn3.Checked += new RoutedEventHandler(radioBtn_Checked);
            radioBtn4.Checked += new RoutedEventHandler(radioBtn_Checked);
            btn_allcancel.Click += new RoutedEventHandler(btn_allcancel_Click);
            btn_test.Click += new RoutedEventHandler(btn_test_Click);
            btn_test2.Click += new RoutedEventHandler(btn_test2_Click);

            // A right-click only records the clicked column; the menu itself comes from the
            // ContextMenu that RegisterUC assigns.
            myDataGrid.MouseRightButtonUp += new MouseButtonEventHandler(myDataGrid_MouseRightButtonUp);

            int colfontsize = 14;
            int colrowheight = 30;
            // int.TryParse writes 0 to the out variable when parsing fails, so a non-numeric
            // setting ends up as 0 and the checks below restore the defaults. For example, "abc"
            // gives 0, which becomes 14.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out colfontsize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out colrowheight);
            if (colfontsize <= 0) { colfontsize = 14; }
            if (colrowheight <= 0) { colrowheight = 30; }
            myDataGrid.FontSize = colfontsize;
            myDataGrid.RowHeight = colrowheight;

            myDataGrid.ItemsSource = reportDatas;

            // This subscribes the same handler a second time, so each visibility change calls
            // UserControl2_IsVisibleChanged twice. The isVisible flag makes the second call change
            // nothing.
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(UserControl2_IsVisibleChanged);

            // Messages with these group names reach OnFrameworkMessageEx, which dispatches on the
            // name. The names that depend on reportType are registered later in RegisterUC.
            Func.RegisterMessage(this, "OrderManager_RefreshReportData", false);
            Func.RegisterMessage(this, "OrderManager_RefreshReportData_Now", false);
            Func.RegisterMessage(this, "OrderManager_RefreshData", false);
            Func.RegisterMessage(this, "OrderManager_ChangeProductType", false);
            Func.RegisterMessage(this, "OrderManager_SetFilter", false);
            Func.RegisterMessage(this, "OrderManager_ReportFreezeColumn", false);
            Func.RegisterMessage(this, "OrderManager_ReportColumnIndex", false);
            Func.RegisterMessage(this, "OrderManager_BindingReportData", false);
            Func.RegisterMessage(this, "OrderManager_ChangeDisplayIndex", false);
            Func.RegisterMessage(this, "OrderManager_FilterPositionSymbol", false);
            Func.RegisterMessage(this, "OrderManager_UpdateExtraSymbolFilter", false);
            Func.RegisterMessage(this, "OrderManager_ChangeToMarket", false);
            Func.RegisterMessage(this, "OrderManager_EnableTradeButtons", false);
            Func.RegisterMessage(this, "OrderManager_DisableTradeButtons", false);
            Func.RegisterMessage(this, "OrderManager_SizeChange", false);
            Func.RegisterMessage(this, "OrderManager_ReportLoadOK", false);

            // From here on, any change to a column's display index saves the layout and may
            // broadcast it.
            myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
            // Reads the frozen column count that the freeze menu item in subitem_Click saves; the
            // default "0" freezes nothing.
            myDataGrid.FrozenColumnCount = int.Parse(Func.GetAppCommonProperty("OrderManager_ReportFrozenColumn", "0").ToString());

            myDataGrid.MouseDoubleClick += new MouseButtonEventHandler(myDataGrid_MouseDoubleClick);

            myDataGrid.SelectionChanged += new SelectionChangedEventHandler(myDataGrid_SelectionChanged);
            // PreviewMouseLeftButtonDown records the row before the DataGrid handles the press,
            // and MouseLeftButtonUp later acts on that row.
            myDataGrid.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(myDataGrid_PreviewMouseLeftButtonDown);
            myDataGrid.MouseLeftButtonUp += new MouseButtonEventHandler(myDataGrid_MouseLeftButtonUp);

            // The filter popup is centred on its PlacementTarget, which
            // image_filter_MouseLeftButtonDown sets to the clicked header image.
            floatingFilter.Placement = PlacementMode.Center;
            ResetFilterStyle();

            // In the dark theme, the filter popup, its select-all checkbox and the loading overlay
            // take their colours from theme resources. The filter border brush is set for both
            // themes.
            if (Common.AppExtendedResources == "Dark")
            {
                checkBox_filterAll.Foreground = Func.GetResource("DataGridFG", null) as System.Windows.Media.SolidColorBrush;
                boder_filter.Background = Func.GetResource("DataGridBG", null) as System.Windows.Media.SolidColorBrush;
                border_filter2.Background = Func.GetResource("DataGridDetailBG1", null) as System.Windows.Media.SolidColorBrush;
                border_loading.Background = Func.GetResource("MainPageBG", null) as System.Windows.Media.SolidColorBrush;
            }

            border_filter2.BorderBrush = Func.GetResource("DataGridBorder", null) as System.Windows.Media.SolidColorBrush;

            try
            {
                // Columns whose header text is "NULLCOL" are placeholders and stay hidden.
                // RestoreColumnSetting repeats this after applying saved visibility, so saved
                // flags cannot reveal them.
                foreach (var col in myDataGrid.Columns.ToList())
                {
                    DataGridTextColumn dgtc = col as DataGridTextColumn;
                    if (dgtc != null)
                    {
                        if (dgtc.Header != null)
                        {
                            if (dgtc.Header.ToString() == "NULLCOL") dgtc.Visibility = Visibility.Collapsed;
                        }
                    }
                    DataGridTemplateColumn dgtc2 = col as DataGridTemplateColumn;
                    if (dgtc2 != null)
                    {
                        if (dgtc2.Header != null)
                        {
                            if (dgtc2.Header.ToString() == "NULLCOL") dgtc2.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 如果Style是Key的是一定要用這種做法，不然非常容易造成記憶體洩漏
        /// </summary>
        private void ResetFilterStyle()
        {
            // Sets the default, inactive header styles. The product filter style goes on
            // Columns[2] and the account filter style on Columns[1], both by position in the
            // collection. The currency style goes on the column whose header equals the
            // "PositionReport.k42" resource text, and the dark theme uses the _white variants.
            // btn_filter_ok_Click switches the first two to their Style2 forms when a filter has
            // entries.
            try
            {
                Style style = this.Resources["ProductColumnHeaderStyle"] as Style;
                if (Common.AppExtendedResources == "Dark")
                {
                    style = this.Resources["ProductColumnHeaderStyle_white"] as Style;
                }


                myDataGrid.Columns[2].HeaderStyle = style;

                style = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                if (Common.AppExtendedResources == "Dark")
                {
                    style = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                }


                myDataGrid.Columns[1].HeaderStyle = style;


                // Only the first text column with the matching header gets the currency style; the
                // loop stops there.
                foreach (var col in myDataGrid.Columns)
                {
                    DataGridTextColumn dgtc = col as DataGridTextColumn;
                    if (dgtc != null)
                    {
                        if (dgtc.Header != null)
                        {
                            if (dgtc.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                            {
                                style = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                                if (Common.AppExtendedResources == "Dark")
                                {
                                    style = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;
                                }

                                dgtc.HeaderStyle = style;
                                break;

                            }
                        }
                    }

                }



            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void myDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Collapses the inline price and quantity edit panel on every row except the newly
            // selected one. When nothing is selected, the panels are left as they are.
            try
            {
                ReportData selectedItem = this.myDataGrid.SelectedItem as ReportData;
                if (selectedItem != null)
                {
                    foreach (ReportData rd in reportDatas)
                    {
                        if (selectedItem != rd)
                        {
                            rd.ChangePriceQtyVisibility = Visibility.Collapsed;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Handles a released left click on the grid. Clicks on a header or outside any cell
            // clear the selection. Clicks on a cell toggle that row's details panel, which lists
            // the report's filled orders.
            try
            {
                // If this is thrown by clicking on column header, the SelectedIndex would be 0 so
                // set it to -1.

                DependencyObject dep = (DependencyObject)e.OriginalSource;

                // iteratively traverse the visual tree
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    // Walks up from the clicked element until it reaches a cell, a column header
                    // or the top of the visual tree.
                    dep = VisualTreeHelper.GetParent(dep);
                }

                // Reached when the walk found neither a cell nor a header, such as a click on the
                // empty area below the rows.
                if (dep == null)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }

                if (dep is DataGridColumnHeader)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }

                if (dep is DataGridCell)
                {
                    // SelectedItem already reflects the clicked row, because selection changes on
                    // the earlier press.
                    ReportData reportData = myDataGrid.SelectedItem as ReportData;
                    if (reportData != null)
                    {
                        // Reports with no filled quantity have no fills to show. The collapse is
                        // posted at ContextIdle, a low priority, so it runs after pending
                        // higher-priority work such as the DataGrid's own response to the click.
                        if (reportData.CumQty <= 0)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {
                                try
                                {
                                    rowobj.DetailsVisibility = Visibility.Collapsed;

                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }


                            }));
                            return;
                        }


                        // rowobj is null when the press did not land on a row.
                        if (rowobj == null)
                        {
                            return;
                        }

                        // A second click on an open row closes its details.
                        if (rowobj.DetailsVisibility == Visibility.Visible)
                        {
                            rowobj.DetailsVisibility = Visibility.Collapsed;
                        }
                        else
                        {
                            if (reportData.CumQty <= 0)
                            {


                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                {
                                    try
                                    {
                                        rowobj.DetailsVisibility = Visibility.Collapsed;
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "偷跑到後面的LOG ReportID=" + reportData.ReportID + " CumQty=" + reportData.CumQty });

                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                    }


                                }));
                                return;
                            }

                            // Only reports present in Common.reportMap can be expanded; clicks on
                            // any other row do nothing more.
                            if (Common.reportMap.ContainsKey(reportData.ReportID))
                            {
                                RPTExecutionReport report = Common.reportMap[reportData.ReportID];
                                int count = report.FilledOrdersCount;

                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "ReportID=" + report.ReportID + " FilledOrdersCount=" + count });
                                // The panel opens only when there is at least one fill. DetailData
                                // is cleared either way before it is refilled.
                                if (count > 0)
                                {
                                    rowobj.DetailsVisibility = Visibility.Visible;
                                }
                                reportData.DetailData.Clear();
                                // Fills are fetched on a worker thread, and the Join below blocks
                                // the UI thread until every fetch is done. Each detail row is
                                // added through a ContextIdle dispatcher call, so the rows appear
                                // only after this handler returns and the UI thread becomes idle.
                                Thread t = new Thread(delegate()
                                {
                                    try
                                    {

                                        for (int i = 0; i < count; i++)
                                        {
                                            TCTradeWrapperAPILib.RptFilledOrder fillOrderReport = new TCTradeWrapperAPILib.RptFilledOrder();
                                            String filledOrderReportID = report.GetFilledOrderReportID(i);                    // Report ID of a filled order report

                                            int stat = ToggleButtons.TradeAPI.GetReportData(0, filledOrderReportID, fillOrderReport);
                                            //  If GetReportData() is called successfully, the properties in
                                            //  'fillOrderReport' will be filled with data.
                                            if (stat == 1)
                                            {

                                                string strdate = "";
                                                string strtime = "";
                                                //模擬交易沒有陸續收到的FilledOrder 報表.成交日期時間會Report相同
                                                if (report.TransactDate == 0)
                                                {
                                                    try
                                                    {
                                                        // Without a fill date, the date column shows "-" and
                                                        // the time comes from the parent report.
                                                        // TransactTime is an HHmmss integer: 93015 gives
                                                        // 93015/10000%100 = 9, 93015/100%100 = 30 and
                                                        // 93015%100 = 15, so "09:30:15". That time is read
                                                        // as UTC and converted to local time, and a parse
                                                        // error leaves it blank.
                                                        strdate = "-";
                                                        strtime = string.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);
                                                        strtime = System.DateTime.SpecifyKind(DateTime.Parse(strtime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                                                    }
                                                    catch (Exception)
                                                    {
                                                        strtime = "";
                                                    }
                                                }
                                                else       //實際交易,成交日期時間會依陸續收到的FilledOrder 報表
                                                {
                                                    try
                                                    {

                                                        // TransactDate is a yyyyMMdd integer. When it has at
                                                        // least eight digits, it is cut into 4, 2 and 2
                                                        // characters joined by slashes. It is then combined
                                                        // with the HHmmss time, treated as UTC and converted
                                                        // to local time, which can also move the date. A
                                                        // parse failure blanks the time and keeps the date
                                                        // as built so far.
                                                        strdate = fillOrderReport.TransactDate.ToString();
                                                        if (strdate.Length >= 8)
                                                        {
                                                            strdate = strdate.Substring(0, 4) + "/" + strdate.Substring(4, 2) + "/" + strdate.Substring(6, 2);
                                                        }



                                                        strtime = string.Format("{0:00}:{1:00}:{2:00}", fillOrderReport.TransactTime / 10000 % 100, fillOrderReport.TransactTime / 100 % 100, fillOrderReport.TransactTime % 100);
                                                        System.DateTime sd = System.DateTime.SpecifyKind(DateTime.Parse(strdate + " " + strtime), DateTimeKind.Utc);
                                                        System.DateTime dt1 = sd.ToLocalTime();

                                                        strdate = dt1.ToString("yyyy/MM/dd");
                                                        strtime = dt1.ToString("HH:mm:ss");
                                                    }
                                                    catch (Exception)
                                                    {
                                                        strtime = "";
                                                    }
                                                }

                                                // Trailing stop and trailing stop limit orders show
                                                // their trailing amount in the extra info column;
                                                // other order types leave it empty.
                                                string extrainfo = "";
                                                if (report.OrderType == (int)TCOrderType.TrailingStop || report.OrderType == (int)TCOrderType.TrailingStopLimit)
                                                {
                                                    if (extrainfo != "")
                                                    {
                                                        extrainfo += ",";
                                                    }
                                                    extrainfo += report.TrailingAmount.ToString();
                                                }

                                                // A missing or non-numeric SlicedType or SendQty
                                                // becomes 0, and an empty SpreadType becomes "0".
                                                int slicedType = 0;
                                                int.TryParse(report.GetItemData("SlicedType"), out slicedType);

                                                string _spreadType = report.GetItemData("SpreadType");
                                                if (_spreadType == "")
                                                {
                                                    _spreadType = "0";
                                                }
                                                string _spreadTypeString = report.GetItemData("SpreadTypeString");

                                                // The number of decimal places comes from the
                                                // instrument tick size. "0.05" parses to 0.05, whose
                                                // text has the point at index 1 and length 4, so
                                                // priceString = 4 - 1 - 1 = 2 and ConvertToDisplay2
                                                // receives 3. A whole tick such as "1" gives 0 and
                                                // passes 1. If the tick size does not parse,
                                                // ConvertToDisplay formats the price, and a
                                                // MatchedPrice of long.MinValue shows as empty.
                                                TCoreAPI.Util.InstrumentInfo insInfo = TCoreAPI.Util.GetInstrumentInfo(fillOrderReport.Symbol);
                                                int priceString = -1;
                                                decimal td = 0; string ps = "";
                                                if (decimal.TryParse(insInfo.TickSize, out td))
                                                {
                                                    string tickSizeText = td.ToString();
                                                    if (tickSizeText.IndexOf('.') > 0)
                                                    {
                                                        priceString = tickSizeText.Length - tickSizeText.IndexOf('.') - 1;
                                                    }
                                                    else
                                                    {
                                                        priceString = 0;
                                                    }

                                                    ps = fillOrderReport.MatchedPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay2(fillOrderReport.Symbol, fillOrderReport.MatchedPrice, true, priceString + 1);
                                                }
                                                else
                                                {
                                                    ps = fillOrderReport.MatchedPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(fillOrderReport.Symbol, fillOrderReport.MatchedPrice);
                                                }


                                                // SetPRIADJ is read for the parent report's symbol,
                                                // while the price above uses the fill's symbol.
                                                string setPriAdj = TCoreAPI.Util.GetInstrumentInfo(report.Symbol).SetPRIADJ;
                                                int sendQty = 0;
                                                if (!int.TryParse(report.GetItemData("SendQty"), out sendQty))
                                                {
                                                    sendQty = 0;
                                                }

                                                // The detail row takes side, quantity, price,
                                                // symbols and IDs from the fill, and broker,
                                                // account, order type, time in force and other
                                                // order-level fields from the parent report. Strike
                                                // price and call/put are filled only for symbols
                                                // containing "TC.O.", and a negative strike shows as
                                                // empty.
                                                ReportData reportDetail = new ReportData(strdate, strtime, report.BrokerID, report.Account,
                                                      fillOrderReport.ReportID,
                                                      Util.GetProductShowName(fillOrderReport.Symbol),
                                                      fillOrderReport.Side.ToString(),
                                                      fillOrderReport.PositionEffect,
                                                      "",
                                                      0,
                                                      fillOrderReport.MatchedQty,
                                                      "",
                                                      "",
                                                      ps,
                                                      "",
                                                      "",
                                                      fillOrderReport.UserKey1,
                                                      report.OrderType,
                                                      report.TimeInForce,
                                                      fillOrderReport.OrderID,
                                                      extrainfo,
                                                      fillOrderReport.GetItemData("ItsOdSeq"),
                                                      report.ExecType,
                                                      0,
                                                      fillOrderReport.Symbol.Contains("TC.O.") ? fillOrderReport.StrikePrice < 0 ? "" : TCoreAPI.Util.ConvertToDisplay(fillOrderReport.Symbol, report.StrikePrice) : "",
                                                      fillOrderReport.Symbol.Contains("TC.O.") ? fillOrderReport.CallPut : "",
                                                      fillOrderReport.Symbol,
                                                      fillOrderReport.SymbolA,
                                                      fillOrderReport.SymbolB,
                                                      "",
                                                      report.TouchCondition,
                                                      0, report.ErrorCode,
                                                      slicedType,
                                                      report.Strategy,
                                                      report.UserKey1,
                                                      _spreadType,
                                                     _spreadTypeString,
                                                     setPriAdj,
                                                     report.UserKey3,
                                                    report.DayTrade,
                                                     sendQty);

                                                // DetailData is bound to the UI, so each add is
                                                // marshalled to the dispatcher instead of running on
                                                // this worker thread.
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                                {

                                                    try
                                                    {
                                                        reportData.DetailData.Add(reportDetail);

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                                    }
                                                }));
                                            }  // end if
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                });
                                t.Start();
                                t.Join();
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void myDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Finds the DataGridRow under the pointer at the moment of the press; the result
                // is null when the press was not over a row.
                rowobj = TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void myDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// Depth-first search of the visual tree below dep. Each child is checked before the search
        /// descends into it, and the first DataGrid found is returned. It returns null when there
        /// is none, or when the walk throws, which is logged.
        /// </summary>
        private static DataGrid GetDataGrid(DependencyObject dep)
        {
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dep); i++)
                {
                    DependencyObject obj = VisualTreeHelper.GetChild(dep, i);

                    if (obj != null && obj is DataGrid)
                    {
                        return obj as DataGrid;
                    }
                    var v = GetDataGrid(obj);

                    if (v != null)
                        return v;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return null;
        }

        private void ShowChangeQtyPriceWindow()
        {
            // Opens EditOrderWindow modally for the selected report when the order can still be
            // changed.
            try
            {
                if (myDataGrid.SelectedItem != null)
                {
                    ReportData reportData = this.myDataGrid.SelectedItem as ReportData;
                    if (reportData != null)
                    {
                        // Orders tagged as coming from MultiCharts cannot be changed unless the
                        // app property OrderManager_Jalrelor is "1".
                        if (reportData.UserKey3.EndsWith("@TCMCTrade"))
                        {//如果是來自 MultiCharts 不允許變更數量
                            // Any value other than "1", including the default "0", blocks the
                            // change and shows a one-button message dialog.
                            string Jalrelor = Func.GetAppCommonProperty("OrderManager_Jalrelor", "0").ToString();
                            if (Jalrelor != "1")
                            {
                                DialogWindow msgWin = new DialogWindow(false);
                                msgWin.Owner = Application.Current.MainWindow;
                                msgWin.txtBlock1.Text = Func.GetResource("OrderManager.DialogWindow.k23", "MultiCharts 下單禁止改價改量").ToString();
                                msgWin.btn_no.Visibility = Visibility.Collapsed;
                                msgWin.btn_ok.Margin = new Thickness(0);
                                msgWin.ShowDialog();
                                return;
                            }
                        }

                        // Editing needs the row's change button to be enabled and some quantity
                        // still open; otherwise nothing happens and no message is shown.
                        if (reportData.ChangeBtnEnable && reportData.LeavesQty > 0)
                        {

                            EditOrderWindow editOrder = new EditOrderWindow(reportData);
                            editOrder.Owner = Window.GetWindow(this);
                            editOrder.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            // Saves the new column order, and only when the save succeeds broadcasts
            // OrderManager_ChangeDisplayIndex so instances reload the layout through
            // RestoreColumnSetting. SaveColumnSetting returns false when two columns report the
            // same display index, and then nothing is saved or sent.
            try
            {
                bool ret = SaveColumnSetting();

                if (ret)
                {
                    Func.SendMessage(this, Define.MessageType.USER_COMMAND_1, null, "OrderManager_ChangeDisplayIndex");
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }



        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Records which column was right-clicked, so the freeze menu item knows where to
            // freeze. A click on neither a header nor a cell keeps the previous value.
            try
            {

                DependencyObject dep = (DependencyObject)e.OriginalSource;

                // iteratively traverse the visual tree
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                {
                    return;
                }

                if (dep is DataGridColumnHeader)
                {
                    DataGridColumnHeader header = (DataGridColumnHeader)dep;
                    // For a header, DisplayIndex is the header's position; for a cell, the owning
                    // column's DisplayIndex is used, so both give the same on-screen position.
                    frozenColumnIndex = header.DisplayIndex;
                }

                if (dep is DataGridCell)
                {
                    DataGridCell dgc = (DataGridCell)dep;
                    frozenColumnIndex = dgc.Column.DisplayIndex;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_test2_Click(object sender, RoutedEventArgs e)
        {
            // Sends OrderManager_ChangeAccount with a fixed account string as the message data.
            try
            {
                Func.SendMessage(this, Define.MessageType.USER_COMMAND_1, "1999_2-0000325", "OrderManager_ChangeAccount");

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            // Opens an OrderReport for a fixed report ID in a modeless window owned by the main
            // window.
            try
            {
                OrderReport oddr = new OrderReport("1999_2-0001266");

                Window win = new Window();
                win.Owner = Application.Current.MainWindow;
                win.Content = oddr;
                win.Show();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void UserControl2_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Calls RegisterUC on each hidden-to-visible change; RegisterUC does its setup only
            // once. havdSendReady is set on the first such change.
            try
            {
                if (isVisible == false && (bool)e.NewValue == true)
                {
                    isVisible = true;
                    RegisterUC();

                    if (!havdSendReady)
                    {
                        havdSendReady = true;

                    }
                }
                else if (isVisible == true && (bool)e.NewValue == false)
                {
                    isVisible = false;


                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded also calls RegisterUC, so setup happens on whichever comes first, Loaded or
            // the first visible change.
            try
            {
                RegisterUC();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void RegisterUC()
        {
            // One-time setup driven by the control's Tag, a string of colon-separated segments.
            // Segment 0 gives reportType and listType. Segment 1 toggles the bulk buttons, the
            // list-type radio panel and the group button. Segment 2 is a per-column visibility
            // list. A null Tag uses "0,0:1,1,0", and setup then applies filters, builds the
            // context menu and restores saved columns.
            try
            {
                if (isFirstLoad)
                {

                    // Cleared before parsing, so a malformed Tag that throws below is logged and
                    // setup is not tried again.
                    isFirstLoad = false;
                    if (view != null)
                    {
                        view.GroupDescriptions.Clear();
                    }

                    string tagStr = "";
                    if (this.Tag != null) {
                        tagStr = this.Tag.ToString();
                    } else {
                        tagStr = "0,0:1,1,0";
                    }

                    // Segment 0 must hold at least two comma-separated values. A missing value or
                    // a non-numeric first value throws, and the outer catch logs it.
                    string[] tagArr = tagStr.Split(':');
                    string[] topBannerColumn = tagArr[0].Split(',');

                    reportType = int.Parse(topBannerColumn[0]);
                    listType = topBannerColumn[1];

                    if (reportType == 0)
                    {
                        // Each reportType listens to its own set of view messages, so broadcasts
                        // of the Group variants reach only type 1 instances.
                        Func.RegisterMessage(this, "OrderManager_CreateView", false);
                        Func.RegisterMessage(this, "OrderManager_DeleteView", false);
                        Func.RegisterMessage(this, "OrderManager_ShowLoadingReport", false);
                    }
                    else if (reportType == 1)
                    {
                        Func.RegisterMessage(this, "OrderManager_CreateViewGroup", false);
                        Func.RegisterMessage(this, "OrderManager_DeleteViewGroup", false);
                        Func.RegisterMessage(this, "OrderManager_ShowLoadingReportGroup", false);
                    }
                    // TargetSymbolList is a comma-separated app property. When it is set, it is
                    // passed to SetFilter as the symbol list used by product types 3 and 4.
                    string targetSymbolListString = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (targetSymbolListString == "") {
                        SetFilter();
                    } else {
                        List<string> targetSymbolList = targetSymbolListString.Split(',').ToList();
                        SetFilter(targetSymbolList);
                    }


                    // Segment 2, for example "1,0,1": a "0" at position i hides column i by its
                    // position in Columns. A "0" at position 0 also hides every bulk action button
                    // and turns off the active and park recount.
                    if (tagArr.Count() > 2)
                    {
                        string columnArray = tagArr[2];

                        string[] ColumnTag = columnArray.Split(',');
                        for (int i = 0; i < ColumnTag.Count(); i++)
                        {
                            if (ColumnTag[i] == "0")
                            {
                                // Positions past the last column are ignored for visibility, but a
                                // "0" at position 0 still hides the buttons.
                                if (i < myDataGrid.Columns.Count)
                                {
                                    myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                                }
                                if (i == 0)
                                {
                                    uc2data.AllCancelVisibility = Visibility.Collapsed;
                                    isShowActiveAndPark = false;
                                    uc2data.AllActiveVisibility = Visibility.Collapsed;
                                    uc2data.AllParkVisibility = Visibility.Collapsed;
                                    uc2data.SellActiveVisibility = Visibility.Collapsed;
                                    uc2data.BuyActiveVisibility = System.Windows.Visibility.Collapsed;
                                }
                            }
                        }

                    }

                    // Segment 1 with commas, as in the default "1,1,0". A first value of "0" hides
                    // the bulk buttons, a second value of "1" shows and "0" hides the list-type
                    // radio panel, and a third value of "0" hides the group button and its text.
                    // Without commas, a value of "0" collapses the third row of myGrid.
                    if (tagArr.Count() > 1)
                    {
                        if (tagArr[1].IndexOf(',') >= 0)
                        {
                            string[] tag = tagArr[1].Split(',');

                            if (tag.Length > 0)
                            {
                                if (tag[0] == "0")
                                {
                                    uc2data.AllCancelVisibility = Visibility.Collapsed;
                                    isShowActiveAndPark = false;
                                    uc2data.AllActiveVisibility = Visibility.Collapsed;
                                    uc2data.AllParkVisibility = Visibility.Collapsed;
                                    uc2data.SellActiveVisibility = System.Windows.Visibility.Collapsed;
                                    uc2data.BuyActiveVisibility = System.Windows.Visibility.Collapsed;
                                }
                            }
                            if (tag.Length > 1)
                            {
                                if (tag[1] == "1")
                                {
                                    this.statkPanel_type.Visibility = Visibility.Visible;
                                }
                                if (tag[1] == "0")
                                {
                                    this.statkPanel_type.Visibility = Visibility.Collapsed;
                                }
                            }

                            if (tag.Length > 2)
                            {
                                if (tag[2] == "0")
                                {
                                    this.btn_group.Visibility = Visibility.Collapsed;
                                    this.txt_group.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                        else
                        {
                            if (tagArr[1] == "0")
                            {
                                myGrid.RowDefinitions[2].Height = new GridLength(0);
                            }
                        }
                    }

                    // When the radio panel is showing, radioBtn0 becomes the starting list type.
                    // Setting IsChecked raises radioBtn_Checked if the state actually changes, and
                    // SetFilter is then also called directly here.
                    if (statkPanel_type.Visibility == Visibility.Visible)
                    {
                        radioBtn0.IsChecked = true;
                        listType = radioBtn0.Tag.ToString();
                        SetFilter();
                    }


                    // The context menu is built once; myDataGrid_ContextMenuOpening relabels its
                    // first item each time it opens.
                    myDataGrid.ContextMenu = CreateContentMenu();
                    myDataGrid.ContextMenuOpening += new ContextMenuEventHandler(myDataGrid_ContextMenuOpening);

                    // The handler is detached while the saved column order is applied, so the
                    // restore is not saved back and broadcast as a change.
                    myDataGrid.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                    RestoreColumnSetting();
                    myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                // Only the login message changes state; every other type and code is ignored.
                if (MsgType == 2 && MsgCode == 1)    // Login success.
                {
                    isConnected = true;


                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }

        private void radioBtn_Checked(object sender, RoutedEventArgs e)
        {
            // Switches the list type to the clicked button's Tag and rebuilds the grid. The
            // binding is removed, a fresh collection is created, SetFilter runs on a new thread in
            // append mode, and the binding is restored at ContextIdle. SetFilter queues its adds
            // at Normal priority, which the dispatcher serves before ContextIdle, so the grid is
            // rebound after those adds.
            try
            {
                RadioButton radioBtn = sender as RadioButton;
                listType = radioBtn.Tag.ToString();

                // Detaching first means the Clear below and the inserts that follow do not update
                // the grid one row at a time.
                myDataGrid.SelectedIndex = -1;
                myDataGrid.ItemsSource = null;
                reportDatas.Clear();
                reportDatas = new ObservableCollection<ReportData>();
                Thread t = new Thread(delegate()
                {
                    // Called with no symbol list, so product types 3 and 4 use their rules for an
                    // empty list.
                    SetFilter(null, false);

                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {

                        try
                        {
                            myDataGrid.ItemsSource = reportDatas;


                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }


                    }));
                });
                t.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// IComparer for a custom sort that puts the later Date first, then the later Time, then
        /// the larger ReportID. It compares y with x, so a greater y gives a positive result and x
        /// sorts after y; for example, Time "10:00:00" ranks before "09:00:00" on the same Date.
        /// Both arguments must be ReportData, because any other type leaves a null and the
        /// comparison throws.
        /// </summary>
        public class CustomerSorter : IComparer
        {
            public int Compare(object x, object y)
            {
                var customSort = x as ReportData;
                var cusSort2 = y as ReportData;
                int dateCompare = cusSort2.Date.CompareTo(customSort.Date);
                int timeCompare = cusSort2.Time.CompareTo(customSort.Time);
                int reportIDCompare = cusSort2.ReportID.CompareTo(customSort.ReportID);
                if (dateCompare == 0)
                {

                    if (timeCompare == 0)
                    {
                        return reportIDCompare;
                    }
                    else
                    {
                        return timeCompare;
                    }
                }
                else
                {
                    return dateCompare;
                }
            }
        }

        /// <summary>
        /// Reconciles reportDatas with the reports that pass every filter by queuing inserts and
        /// removals on the dispatcher. With _reporData it tests only that report; otherwise it
        /// walks a copy of Common.list_all_report. _list_symbol feeds the product type 3 and 4
        /// checks, _isExecutionReport chooses insert at the top (true) or append (false), and
        /// _isReloadByUser turns on detailed debug logging. It is called from both the UI thread
        /// and worker threads, and collection changes always go through BeginInvoke.
        /// </summary>
        public void SetFilter(List<string> _list_symbol = null, bool _isExecutionReport = true, ReportData _reporData = null, bool _isReloadByUser = false)
        {
            try
            {
                // Only one run proceeds at a time. The flag is cleared on every exit: the early
                // return, the normal end and the catch.
                if (!this.isfilter)
                {
                    this.isfilter = true;
                    ReportData report = _reporData;
                    List<string> list_symbol = _list_symbol;
                    bool isExecutionReport = _isExecutionReport;

                    var list_report = new List<ReportData>();
                    // Single-report mode. A report that fails the list type rule is queued for
                    // removal, and the method returns at once without applying the other filters.
                    if (report != null)
                    {
                        bool isCond = false;

                        // List type rules. "0" accepts everything. "1" needs an exec type in
                        // list_execType1 and some open quantity. "2" needs an exec type in
                        // list_execType2 and some filled quantity. "3", "4", "7", "8" and "9" need
                        // only membership in their ToggleButtons lists. "5" needs a rejected,
                        // cancelled or timed-out state with some fill, and "6" needs an enabled
                        // action button. An unknown code accepts nothing.
                        if (listType == "0")
                        {
                            isCond = true;
                        }
                        else if (listType == "1" && ToggleButtons.list_execType1.Contains(report.ExecType) && report.LeavesQty > 0)
                        {
                            isCond = true;
                        }
                        else if (listType == "2" && ToggleButtons.list_execType2.Contains(report.ExecType) && report.CumQty > 0)
                        {
                            isCond = true;
                        }
                        else if (listType == "3" && ToggleButtons.list_execType3.Contains(report.ExecType))
                        {
                            isCond = true;
                        }
                        else if (listType == "4" && ToggleButtons.list_execType4.Contains(report.ExecType))
                        {
                            isCond = true;
                        }
                        else if (listType == "5" && (report.ExecType == (int)TCExecType.Reject || report.ExecType == (int)TCExecType.SubReject
                                            || report.ExecType == (int)TCExecType.Cancelled || report.ExecType == (int)TCExecType.SubCancelled
                                            || report.ExecType == (int)TCExecType.TimeOut)
                                            && report.CumQty > 0)
                        {
                            isCond = true;
                        }
                        else if (listType == "6" && report.BtnEnable)
                        {
                            isCond = true;
                        }
                        else if (listType == "7" && ToggleButtons.list_execType7.Contains(report.ExecType))
                        {
                            isCond = true;
                        }
                        else if (listType == "8" && ToggleButtons.list_execType8.Contains(report.ExecType))
                        {
                            isCond = true;
                        }
                        else if (listType == "9" && ToggleButtons.list_execType9.Contains(report.ExecType))
                        {
                            isCond = true;
                        }

                        if (!isCond)
                        {
                            this.isfilter = false;

                            // Removal is queued, not done here, because this method may be running
                            // off the UI thread.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), report);
                            return;
                        }

                        // A report that passes is processed only if its ID is known in
                        // Common.dict_reportData. Otherwise list_report stays empty and the loop
                        // below does nothing.
                        if (report.ReportID != null)
                        {
                            if (Common.dict_reportData.ContainsKey(report.ReportID))
                            {
                                list_report.Add(report);
                            }
                        }
                    }
                    else
                    {
                        // The lock is held only while copying, so the loop works on a snapshot and
                        // other threads can change the shared list in the meantime.
                        lock (Common.list_all_report)
                        {
                            list_report = Common.list_all_report.ToList();
                        }

                    }

                    if (_isReloadByUser)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] list_report count=" + list_report.Count });
                    }
                    // Checks run in a fixed order: position symbols, extra symbols, product
                    // entries, account entries, negative exec type, then group membership and
                    // product type. The first filter that fails queues a removal and moves to the
                    // next report. A report that reaches the end without matching a product branch
                    // is removed by the last statement of the loop. isCond only decides add or
                    // remove inside the product branches.
                    foreach (ReportData od in list_report)
                    {


                        // Reports with no ID, or no longer in dict_reportData, are skipped without
                        // being removed from the grid.
                        if (od.ReportID == null)
                        {
                            if (_isReloadByUser)
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] continue......0" });
                            }
                            continue;
                        }
                        if (!Common.dict_reportData.ContainsKey(od.ReportID))
                        {
                            if (_isReloadByUser)
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] continue......0" });
                            }
                            continue;
                        }


                        bool isCond = false;
                        // Same list type rules as in single-report mode.
                        if (listType == "0")
                        {
                            isCond = true;
                        }
                        else if (listType == "1" && ToggleButtons.list_execType1.Contains(od.ExecType) && od.LeavesQty > 0)
                        {
                            isCond = true;
                        }
                        else if (listType == "2" && ToggleButtons.list_execType2.Contains(od.ExecType) && od.CumQty > 0)
                        {
                            isCond = true;
                        }
                        else if (listType == "3" && ToggleButtons.list_execType3.Contains(od.ExecType))
                        {
                            isCond = true;
                        }
                        else if (listType == "4" && ToggleButtons.list_execType4.Contains(od.ExecType))
                        {
                            isCond = true;
                        }
                        else if (listType == "5" && (od.ExecType == (int)TCExecType.Reject || od.ExecType == (int)TCExecType.SubReject || od.ExecType == (int)TCExecType.Cancelled || od.ExecType == (int)TCExecType.SubCancelled || od.ExecType == (int)TCExecType.TimeOut) && od.CumQty > 0)
                        {
                            isCond = true;
                        }
                        else if (listType == "6" && od.BtnEnable)
                        {
                            isCond = true;
                        }
                        else if (listType == "7" && ToggleButtons.list_execType7.Contains(od.ExecType))
                        {
                            isCond = true;
                        }
                        else if (listType == "8" && ToggleButtons.list_execType8.Contains(od.ExecType))
                        {
                            isCond = true;
                        }
                        else if (listType == "9" && ToggleButtons.list_execType9.Contains(od.ExecType))
                        {
                            isCond = true;
                        }

                        if (_isReloadByUser)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] cond=" + isCond + " ReportID=" + od.ReportID + " ExecType=" + od.ExecType + " listType=" + listType });
                        }

                        if (enablePositionFilter && Common.list_filter_position_symbol.Count > 0 && !Common.list_filter_position_symbol.Contains(od.Symbol))
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), od);

                            if (_isReloadByUser)
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] continue......1" });
                            }
                            continue;
                        }
                        if (list_extra_symbol_filter.Count > 0 && !list_extra_symbol_filter.Contains(od.Symbol))
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), od);
                            if (_isReloadByUser)
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] continue......2" });
                            }
                            continue;
                        }
                        // Product filter keys join spread type and symbol with a comma, so a
                        // symbol that appears with two spread types needs two entries.
                        if (list_filter_symbol.Count > 0 && !list_filter_symbol.Contains(od.SpreadType + "," + od.Symbol))
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), od);
                            if (_isReloadByUser)
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] continue......3" });
                            }
                            continue;
                        }
                        // Account keys are the broker ID and account joined by a hyphen, the same
                        // form the account filter popup uses.
                        if (list_filter_brokerAcc.Count > 0 && !list_filter_brokerAcc.Contains(od.BrokerID + "-" + od.Account))
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), od);
                            if (_isReloadByUser)
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] continue......4" });
                            }
                            continue;
                        }
                        // A negative ExecType is always hidden, whatever the list type.
                        if (od.ExecType < 0)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), od);
                            if (_isReloadByUser)
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] continue......5" });
                            }
                            continue;
                        }

                        // Only accounts listed for the current ToggleButtons.groupID in
                        // Common.dict_groupID_showAcc are shown. A missing group or account falls
                        // through to the removal at the end.
                        if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                        {
                            if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(od.BrokerID + "-" + od.Account))
                            {

                                // Product type 0 shows every product.
                                if (ToggleButtons.productType == 0)
                                {
                                    if (isCond)
                                    {
                                        // Each queued delegate captures its own od, because the
                                        // foreach variable is new on each iteration. The Contains
                                        // check skips reports already in the collection, so
                                        // repeated runs add no duplicates.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                        {

                                            if (!reportDatas.Contains(od))
                                            {
                                                if (isExecutionReport)
                                                {
                                                    InsertItem(od);
                                                }
                                                else
                                                {
                                                    // Append mode is used for bulk rebuilds, where
                                                    // reports keep the order of the shared list.
                                                    AddItem(od);

                                                }
                                                if (_isReloadByUser)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] add ReportID=" + od.ReportID });

                                                }
                                            }
                                        }));
                                    }
                                    else
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), od);

                                    }
                                    if (_isReloadByUser)
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] continue......6" });

                                    }
                                    continue;
                                }
                                else if (ToggleButtons.productType == 1 && od.Symbol.Contains("TC.S."))
                                {
                                    // Product type 1 keeps symbols containing "TC.S.". Other
                                    // symbols go on to the later branches or to removal.
                                    if (isCond)
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                        {

                                            if (!reportDatas.Contains(od))
                                            {
                                                if (isExecutionReport)
                                                {
                                                    InsertItem(od);
                                                }
                                                else
                                                {
                                                    AddItem(od);

                                                }
                                                if (_isReloadByUser)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] add ReportID=" + od.ReportID });

                                                }
                                            }
                                        }));
                                    }
                                    else
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), od);

                                    }
                                    if (_isReloadByUser)
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] continue......7" });

                                    }
                                    continue;
                                }
                                else if (ToggleButtons.productType == 2 && (od.Symbol.Contains("TC.F.") || od.Symbol.Contains("TC.F2.") || od.Symbol.Contains("TC.FO.")))
                                {
                                    // Product type 2 keeps symbols containing "TC.F.", "TC.F2." or
                                    // "TC.FO.".
                                    if (isCond)
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                        {
                                            if (!reportDatas.Contains(od))
                                            {
                                                if (isExecutionReport)
                                                {
                                                    InsertItem(od);
                                                }
                                                else
                                                {
                                                    AddItem(od);

                                                }
                                                if (_isReloadByUser)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] add ReportID=" + od.ReportID });

                                                }
                                            }
                                        }));
                                    }
                                    else
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), od);
                                    }
                                    if (_isReloadByUser)
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] continue......8" });

                                    }
                                    continue;
                                }
                                else if (list_symbol == null || list_symbol.Count == 0)
                                {
                                    // With no symbol list, only product type 3 has a rule here,
                                    // and it accepts any of the six listed prefixes. Every other
                                    // product type reaching this branch ends up removed.
                                    if (ToggleButtons.productType == 3 && (od.Symbol.Contains("TC.O.") || od.Symbol.Contains("TC.F.") || od.Symbol.Contains("TC.S.") || od.Symbol.Contains("TC.F2.") || od.Symbol.Contains("TC.O2.") || od.Symbol.Contains("TC.FO.")))
                                    {
                                        if (isCond)
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                            {

                                                if (!reportDatas.Contains(od))
                                                {
                                                    if (isExecutionReport)
                                                    {
                                                        InsertItem(od);
                                                    }
                                                    else
                                                    {
                                                        AddItem(od);

                                                    }
                                                    if (_isReloadByUser)
                                                    {
                                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] add ReportID=" + od.ReportID });

                                                    }
                                                }
                                            }));
                                        }
                                        else
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), od);
                                        }
                                        if (_isReloadByUser)
                                        {
                                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] continue......9" });

                                        }
                                        continue;
                                    }
                                }
                                else
                                {
                                    // With a symbol list, the symbol is split at its dots and its
                                    // first four and first three parts are matched against the
                                    // list; "TC.F.A.B.C" gives "TC.F.A.B" and "TC.F.A". Symbols
                                    // with fewer than four parts are removed.
                                    string[] symbolField = od.Symbol.Split('.');
                                    if (symbolField.Length < 4)
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), od);
                                        if (_isReloadByUser)
                                        {
                                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] continue......10" });

                                        }
                                        continue;
                                    }
                                    string partialSymbol1 = string.Format("{0}.{1}.{2}.{3}", symbolField[0], symbolField[1], symbolField[2], symbolField[3]);
                                    string partialSymbol2 = string.Format("{0}.{1}.{2}", symbolField[0], symbolField[1], symbolField[2]);
                                    // Product type 3 accepts "TC.O.", "TC.O2." and "TC.FO."
                                    // symbols whatever the list holds, and other symbols only when
                                    // one of their prefixes is listed. Type 4 requires a listed
                                    // prefix.
                                    if (ToggleButtons.productType == 3)
                                    {
                                        if (od.Symbol.Contains("TC.O.")
                                                        || od.Symbol.Contains("TC.O2.")
                                                        || od.Symbol.Contains("TC.FO.")
                                                        || list_symbol.Contains(partialSymbol1) || list_symbol.Contains(partialSymbol2))
                                        {
                                            if (isCond)
                                            {
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                                {

                                                    if (!reportDatas.Contains(od))
                                                    {
                                                        if (isExecutionReport)
                                                        {
                                                            InsertItem(od);
                                                        }
                                                        else
                                                        {
                                                            AddItem(od);

                                                        }
                                                        if (_isReloadByUser)
                                                        {
                                                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] add ReportID=" + od.ReportID });

                                                        }
                                                    }
                                                }));
                                            }
                                            else
                                            {
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), od);
                                            }
                                            if (_isReloadByUser)
                                            {
                                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] continue......11" });

                                            }
                                            continue;
                                        }
                                    }
                                    else if (ToggleButtons.productType == 4 && (list_symbol.Contains(partialSymbol1) || list_symbol.Contains(partialSymbol2)))
                                    {
                                        if (isCond)
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                            {

                                                if (!reportDatas.Contains(od))
                                                {
                                                    if (isExecutionReport)
                                                    {
                                                        InsertItem(od);
                                                    }
                                                    else
                                                    {
                                                        AddItem(od);

                                                    }
                                                    if (_isReloadByUser)
                                                    {
                                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] add ReportID=" + od.ReportID });

                                                    }
                                                }
                                            }));
                                        }
                                        else
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), od);

                                        }
                                        if (_isReloadByUser)
                                        {
                                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] continue......12" });

                                        }
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                if (_isReloadByUser)
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] dict_showAcc does not contain account=" + od.Account });

                                }
                            }


                        }
                        else
                        {
                            if (_isReloadByUser)
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] dict_showAcc does not contain groupID=" + ToggleButtons.groupID });

                            }
                        }

                        // Reached by every report that no branch accepted and ended with a
                        // continue.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ParameterizedThreadStart(RemoveItem), od);
                        if (_isReloadByUser)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[SetFilter] continue......13" });

                        }
                    }
                    // Counts placed buy orders (side "1"), placed sell orders (side "2") and
                    // parked orders (Stop state) to show or hide the matching bulk buttons. The
                    // loop stops once all three have been found. It works on a copy of reportDatas
                    // taken when the loop starts.
                    if (isShowActiveAndPark)
                    {


                        int bc = 0;
                        int ba = 0;
                        int park = 0;
                        foreach (var item in reportDatas.ToList())
                        {
                            if (item.ExecType == (int)TCExecType.Placed && item.BuySellForEditOrderWindow == "1")
                            {
                                ba++;
                            }
                            if (item.ExecType == (int)TCExecType.Placed && item.BuySellForEditOrderWindow == "2")
                            {
                                bc++;
                            }
                            if (item.ExecType == (int)TCExecType.Stop)
                            {
                                park++;
                            }
                            if (ba > 0 && bc > 0 && park > 0)
                            {
                                break;
                            }
                        }

                        if (ba > 0)
                        {
                            uc2data.BuyActiveVisibility = Visibility.Visible;
                        }
                        else
                        {
                            uc2data.BuyActiveVisibility = Visibility.Collapsed;
                        }
                        if (bc > 0)
                        {
                            uc2data.SellActiveVisibility = Visibility.Visible;
                        }
                        else
                        {
                            uc2data.SellActiveVisibility = Visibility.Collapsed;
                        }
                        if (ba > 0 || bc > 0)
                        {
                            uc2data.AllActiveVisibility = Visibility.Visible;
                        }
                        else
                        {
                            uc2data.AllActiveVisibility = Visibility.Collapsed;
                        }
                        if (park > 0)
                        {
                            uc2data.AllParkVisibility = Visibility.Visible;
                        }
                        else
                        {
                            uc2data.AllParkVisibility = Visibility.Collapsed;
                        }
                    }

                    this.isfilter = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                // Clearing the flag here as well keeps a single exception from blocking every
                // later SetFilter call.
                this.isfilter = false;
            }
        }

        /// <summary>
        /// InsertItem, AddItem and RemoveItem take object so they can be passed to BeginInvoke as
        /// ParameterizedThreadStart, and they ignore anything that is not a ReportData. InsertItem
        /// puts new reports at the top.
        /// </summary>
        private void InsertItem(object item)
        {
            if (item is ReportData)
            {
                reportDatas.Insert(0, (ReportData)item);

            }
        }
        private void AddItem(object item)
        {
            if (item is ReportData)
            {
                reportDatas.Add((ReportData)item);


            }
        }

        /// <summary>
        /// Removing an item that is not in the collection does nothing, so SetFilter can queue
        /// removals for reports that were never shown.
        /// </summary>
        private void RemoveItem(object item)
        {
            if (item is ReportData)
            {
                reportDatas.Remove((ReportData)item);


            }
        }
        #region 排版成交訊息

        /// <summary>
        /// Entry point for every framework message this control registered for: Group carries the
        /// message name and MsgData its payload. The branches compare Group.ToString() one after
        /// another and only the first match runs. Exceptions, including payload parse errors, are
        /// logged and not rethrown.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Hides the loading overlay once the report load finishes.
                if (Group.ToString() == "OrderManager_ReportLoadOK")
                {
                    this.border_loading.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (Group.ToString() == "OrderManager_FilterPositionSymbol")
                {

                    // Removes from the shared position filter any symbol no longer shown in
                    // UserControl4's grid, then rebuilds this grid. The loop iterates a copy, so
                    // removing from the shared list inside it is allowed.
                    if (enablePositionFilter)
                    {
                        foreach (string positionSymbol in Common.list_filter_position_symbol.ToList())
                        {
                            bool isExist = false;

                            // A symbol stays only if some row in that grid has the same Symbol and
                            // IsShow set.
                            foreach (PositionData pd in UserControl4.self.myDataGrid.Items)
                            {

                                if (pd.Symbol == positionSymbol && pd.IsShow == true)
                                {
                                    isExist = true;
                                    break;
                                }
                            }
                            if (isExist == false)
                            {
                                Common.list_filter_position_symbol.Remove(positionSymbol);
                            }
                        }
                        // The rebuild pattern used throughout: unbind, clear, replace the
                        // collection, run SetFilter in append mode on a worker thread, then rebind
                        // at ContextIdle after its Normal-priority adds.
                        myDataGrid.ItemsSource = null;
                        reportDatas.Clear();
                        reportDatas = new ObservableCollection<ReportData>();
                        Thread t = new Thread(delegate()
                        {
                            SetFilter(null, false);

                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {

                                try
                                {
                                    myDataGrid.ItemsSource = reportDatas;


                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }


                            }));
                        });
                        t.Start();
                    }
                }
                else if (Group.ToString() == "OrderManager_ShowLoadingReport" || Group.ToString() == "OrderManager_ShowLoadingReportGroup")
                {
                    // Shows the loading overlay when any account of the current group is still
                    // loading. If the group ID is missing from the dictionary, the indexer throws
                    // and the outer catch logs it.
                    List<string> acclist = Common.dict_groupID_showAcc[ToggleButtons.groupID];
                    foreach (string account in acclist)
                    {

                        if (ToggleButtons.list_showLoading_report.Contains(account))
                        {
                            this.border_loading.Visibility = System.Windows.Visibility.Visible;


                            string AppDicRPath = Prop.AppDictionariesRPath;
                            // The GIF is loaded from the application's site of origin, relative to
                            // Prop.AppDictionariesRPath.
                            this.image_loading.GifSource = @"pack://siteoforigin:,,,/" + AppDicRPath + @"Images/loading.gif";
                        }
                    }

                }
                else if (Group.ToString() == "OrderManager_DeleteView" || Group.ToString() == "OrderManager_DeleteViewGroup")
                {
                    // Unbinds and empties the grid. It stays unbound until CreateView or another
                    // rebuild assigns ItemsSource again.
                    myDataGrid.ItemsSource = null;
                    reportDatas.Clear();
                }
                else if (Group.ToString() == "OrderManager_CreateView" || Group.ToString() == "OrderManager_CreateViewGroup")
                {

                    // Rebuilds from the current reports in append mode on the calling thread,
                    // rebinds if DeleteView left the grid unbound, and ends a reload started by
                    // Btn_reload_Click.
                    string targetSymbolListString = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (targetSymbolListString == "") {
                        SetFilter(null, false);
                    } else {
                        List<string> targetSymbolList = targetSymbolListString.Split(',').ToList();
                        SetFilter(targetSymbolList, false);
                    }
                    if (myDataGrid.ItemsSource == null)
                    {
                        myDataGrid.ItemsSource = reportDatas;
                    }

                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "end view start" });
                    // Only a reload begun in this control hides the overlay here; otherwise its
                    // visibility is left unchanged.
                    if (isReloading)
                    {
                        isReloading = false;
                        border_loading.Visibility = Visibility.Collapsed;
                    }
                }
                else if (Group.ToString() == "OrderManager_ChangeDisplayIndex")
                {
                    // Reloads the saved column order broadcast by another instance, with the save
                    // handler detached so applying it is not saved back.
                    myDataGrid.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                    RestoreColumnSetting();
                    myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);

                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    // MsgData is a comma-separated symbol list, and an empty string calls
                    // SetFilter with no list. Here SetFilter uses its default insert-at-top mode.
                    string targetSymbolListString = MsgData.ToString();

                    if (targetSymbolListString == "") {
                        SetFilter();
                    } else {
                        List<string> targetSymbolList = targetSymbolListString.Split(',').ToList();
                        SetFilter(targetSymbolList);
                    }

                }
                else if (Group.ToString() == "OrderManager_RefreshReportDataByGroupType")
                {
                    // Refreshes only when the comma-separated list types in MsgData include this
                    // instance's listType; "1,2" refreshes instances showing "1" or "2".
                    // CommitEdit ends any open cell edit first.
                    string strs = MsgData.ToString();
                    var list_str = strs.Split(',');

                    if (list_str.Contains(listType))
                    {
                        myDataGrid.CommitEdit();
                        SetFilter();
                    }
                }
                else if (Group.ToString() == "OrderManager_RefreshReportData" || Group.ToString() == "OrderManager_RefreshReportData_Now" || Group.ToString() == "OrderManager_RefreshData" || Group.ToString() == "OrderManager_UpdateExtraSymbolFilter")
                {
                    // While a group is selected, a refresh must name that group in MsgData, and
                    // messages with no data or another group are ignored. With no group selected,
                    // every refresh is accepted.
                    if (ToggleButtons.groupID != "")
                    {
                        //groupID排除其他群組刷新報價
                        if (MsgData == null || MsgData.ToString() == "") { return; }
                        string groupID = MsgData.ToString();
                        if (groupID != ToggleButtons.groupID) { return; }
                    }

                    // The rebuild runs on the thread pool through SetItemsSource, which rebinds
                    // the grid and hides the overlay shown here.
                    border_loading.Visibility = Visibility.Visible;
                    myDataGrid.ItemsSource = null;
                    reportDatas.Clear();
                    reportDatas = new ObservableCollection<ReportData>();
                    ThreadPool.QueueUserWorkItem(SetItemsSource);

                }
                else if (Group.ToString() == "OrderManager_ChangeProductType")
                {
                    // The product type is stored in the static ToggleButtons.productType, shared
                    // by every instance, and takes effect on the next SetFilter run. A non-numeric
                    // payload throws and is logged.
                    int type = int.Parse(MsgData.ToString());
                    ToggleButtons.productType = type;
                }
                else if (Group.ToString() == "OrderManager_ReportFreezeColumn")
                {
                    // Applies the freeze count broadcast by subitem_Click, so every instance
                    // freezes the same number of columns.
                    myDataGrid.FrozenColumnCount = int.Parse(MsgData.ToString());
                }
                else if (Group.ToString() == "OrderManager_ReportColumnIndex")
                {
                    // Applies the shared column info from Common with the save handler detached.
                    myDataGrid.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                    Common.RestoreDataGridColumnInfo(myDataGrid, "OrderManager_ReportColumnIndex", this);
                    myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);

                }
                else if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    // Enables or disables only the cancel-all button; the per-row buttons are
                    // unaffected.
                    this.btn_allcancel.IsEnabled = true;
                }
                else if (Group.ToString() == "OrderManager_DisableTradeButtons")
                {
                    this.btn_allcancel.IsEnabled = false;
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // MsgData is font size and row height joined by "|", for example "16|34".
                    // Convert.ToInt32 throws on a missing or non-numeric part, and the catch logs
                    // it.
                    var fonts = MsgData.ToString().Split('|');
                    myDataGrid.FontSize = Convert.ToInt32(fonts[0]);
                    myDataGrid.RowHeight = Convert.ToInt32(fonts[1]);

                    // At ApplicationIdle, after the new font has been applied, each column width
                    // is set to 0 and back to Auto so WPF measures the column again for the new
                    // size.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate
                    {
                        try
                        {
                            //強制重整Column
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                //強制更新欄位
                                myDataGrid.Columns[i].Width = new DataGridLength(0);
                                myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                            myDataGrid.UpdateLayout();

                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void SetItemsSource(object state)
        {
            // Thread-pool callback for refresh messages. It filters in append mode, then rebinds
            // the grid and hides the loading overlay at DataBind priority, which the dispatcher
            // serves after the Normal-priority adds that SetFilter queued.
            try
            {
                SetFilter(null, false);

                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new ThreadStart(delegate
                {

                    try
                    {
                        myDataGrid.ItemsSource = reportDatas;
                        border_loading.Visibility = Visibility.Collapsed;


                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
        #region 操作按鈕
        //全部刪單
        private void btn_allcancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancels every report whose cancel button is enabled among the rows the grid
            // currently shows, since myDataGrid.Items reflects the current filters, after the user
            // confirms the count.
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[btn_allcancel_Click] start" });
                var list = new List<string>();
                var list_test = new List<string>();
                foreach (ReportData od in myDataGrid.Items)
                {
                    if (od.BtnEnable)
                    {
                        // Each ReportID is taken once. Sliced orders (SlicedType > 0) go to the
                        // front of the list and all others to the end.
                        if (list.Contains(od.ReportID)) { continue; }


                        if (od.SlicedType > 0)
                        {
                            list.Insert(0, od.ReportID);
                        }
                        else
                        {
                            list.Add(od.ReportID);
                        }
                    }
                }

                if (list.Count>0)
                {
                    // A null result from the dialog helper counts as consent; only an explicit
                    // false cancels.
                    var res = Util.ShowDialogMessage(5, list.Count.ToString(), Application.Current.MainWindow);
                    if (res != null)
                    {
                        if (res.DialogResult == false)
                        {
                            return;
                        }
                    }
                    // CancelReport runs concurrently on pool threads, so the list order is not a
                    // guaranteed cancel order. This is also why CancelReport posts its error
                    // dialog through the dispatcher.
                    Parallel.ForEach(list, reportID =>
                    {
                        CancelReport(reportID);
                    });
               }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Row cancel button; its Tag holds the ReportID of the order to cancel.
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[btn_allcancel_Click] start" });
                Button btn = sender as Button;
                if (btn.Tag != null)
                {
                    string reportID = btn.Tag.ToString();
                    CancelReport(reportID);
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        private void btn_Activate_Click(object sender, RoutedEventArgs e)
        {
            // Row buttons whose Tag holds the ReportID. Activate sends action 1 and park sends
            // action 2 to ChangeOrderAction.
            Button btn = sender as Button;
            if (btn.Tag != null)
            {
                string reportID = btn.Tag.ToString();
                ChangeOrderAction(reportID, 1);

            }
        }
        private void btn_Park_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag != null)
            {
                string reportID = btn.Tag.ToString();
                ChangeOrderAction(reportID, 2);
            }
        }
        private void ChangeOrderAction(string ReportID, int lAction)
        {
            // Passes the action straight to TradeAPI and logs the result. A negative return is
            // only logged and not shown to the user.
            try
            {
                int ret = ToggleButtons.TradeAPI.ChangeOrderAction(ReportID, lAction);
                Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, new string[] { "ChangeOrderAction ReportID=" + ReportID + " Action=" + lAction + " ret=" + ret });

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }
        //轉市價
        private void btn_market_Click(object sender, RoutedEventArgs e)
        {
            // Converts an order with open quantity to a market order through ReplaceOrder,
            // choosing a time in force that the broker's order type matrix allows for market
            // orders. Reports not in Common.reportMap, or with no open quantity, are ignored.
            try
            {
                Button btn = sender as Button;
                if (btn.Tag != null)
                {
                    string reportID2 = btn.Tag.ToString();

                    //修改市價單的time in force(避免選到錯誤的TIF)
                    if (Common.reportMap.ContainsKey(reportID2))
                    {
                        RPTExecutionReport order = Common.reportMap[reportID2];
                        if (order.LeavesQty > 0)
                        {
                            NOPReplaceOrder replaceOrder = new NOPReplaceOrder();
                            // The replace request carries ReplaceExecType 6, the ReportID and,
                            // further down, the chosen TimeInForce.
                            replaceOrder.ReplaceExecType = 6;
                            replaceOrder.ReportID = order.ReportID;

                            int tif = 0;


                            Dictionary<string, List<string>> dict_spec = new Dictionary<string, List<string>>();
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[btn_market_Click] brokerid=" + order.BrokerID + " account=" + order.Account + " symbol=" + order.Symbol + " GetOrderTypeMatrix start..." });
                            // The upper-cased matrix text lists order types with their allowed
                            // times in force, entries separated by ";" and lists by ":" and ",".
                            // "MARKET:IOC,FOK;LIMIT:ROD" maps MARKET to [IOC, FOK]. An entry
                            // without a colon makes tmp[1] throw; the outer catch logs it and
                            // nothing is sent.
                            string result = ToggleButtons.TradeAPI.GetOrderTypeMatrix(order.BrokerID, order.Account, order.Symbol, 0).ToUpper();
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[btn_market_Click] brokerid=" + order.BrokerID + " account=" + order.Account + " symbol=" + order.Symbol + " GetOrderTypeMatrix=" + result });
                            string[] dfs = result.Split(';');
                            foreach (string df2 in dfs)
                            {
                                if (df2 != "")
                                {
                                    var tmp = df2.Split(':');
                                    List<string> marktTypeList = tmp[1].Split(',').ToList();

                                    dict_spec[tmp[0]] = marktTypeList;
                                }
                            }
                            // The preference is ROD, then IOC, then FOK, so the example above
                            // picks IOC. If MARKET is absent IOC is used, and if it lists none of
                            // the three, tif stays 0.
                            if (dict_spec.ContainsKey("MARKET"))
                            {
                                List<string> typeList = dict_spec["MARKET"];

                                if (typeList.Contains("ROD"))
                                {
                                    tif = (int)TCTimeInForce.ROD;
                                }
                                else if (typeList.Contains("IOC"))
                                {
                                    tif = (int)TCTimeInForce.IOC;
                                }
                                else if (typeList.Contains("FOK"))
                                {
                                    tif = (int)TCTimeInForce.FOK;
                                }
                            }
                            else
                            {
                                tif = (int)TCTimeInForce.IOC;
                            }

                            // A non-empty notice for this account and symbol is shown in a dialog,
                            // and the user's refusal stops the conversion.
                            string showAlert = ToggleButtons.TradeAPI.GetNoMarketTrans(order.BrokerID + "-" + order.Account, order.Symbol);
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[GetNoMarketTrans] brokerid=" + order.BrokerID + " account=" + order.Account + " symbol=" + order.Symbol + " result=" + showAlert });
                            if (showAlert != "")
                            {
                                Window dialog = TCoreAPI.Util.ShowMarketDialogMessage(showAlert, Window.GetWindow(this), order.Symbol);

                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[dialog.DialogResult] DialogResult=" + dialog.DialogResult });
                                if (dialog.DialogResult == false)
                                {
                                    return;
                                }
                            }

                            replaceOrder.TimeInForce = tif;


                            int ret = ToggleButtons.TradeAPI.ReplaceOrder(replaceOrder);
                            Func.SystemLogger(Define.LogStatus.DEBUG, Application.Current, new string[] { "ReplaceOrder ReportID=" + replaceOrder.ReportID + " ReplaceExecType=" + replaceOrder.ReplaceExecType + " TimeInForce=" + replaceOrder.TimeInForce + " ret=" + ret });

                            // A negative result is turned into a message by GetNewOrderErrorMsg
                            // and shown in a modal dialog.
                            if (ret < 0)
                            {
                                string errorMsg = TCoreAPI.Util.GetNewOrderErrorMsg(ret);

                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "ReplaceOrder error message = " + errorMsg + " ReportID = " + replaceOrder.ReportID });
                                DialogWindow msgWin = new DialogWindow(false);
                                msgWin.Owner = Application.Current.MainWindow;
                                msgWin.txtBlock1.Text = errorMsg;
                                msgWin.btn_no.Visibility = Visibility.Collapsed;
                                msgWin.btn_ok.Margin = new Thickness(0);
                                msgWin.ShowDialog();
                            }
                        }
                    }


                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

        private void btn_group_Click(object sender, RoutedEventArgs e)
        {
            // SetGroupWindow is reused through its static self. The first click creates it; later
            // clicks point it back at this report control, clear its position parent and show it
            // modally again.
            try
            {

                if (SetGroupWindow.self == null)
                {
                    //setGroup window 第一次打開
                    SetGroupWindow setgroupWin = new SetGroupWindow(1);
                    setgroupWin.Owner = Prop.MainWindow;
                    setgroupWin.parent_report = this;

                    setgroupWin.ShowDialog();
                }
                else
                {
                    SetGroupWindow.self.parent_report = this;
                    SetGroupWindow.self.parent_position = null;

                    SetGroupWindow.self.ShowDialog();
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #region 列表動作
        private void CancelReport(string reportID)
        {
            // Cancels one order by ReportID through TradeAPI. Without a TradeAPI, the request is
            // sent as the Order.UserControl2.CancelReport message instead, and ret stays 0, so no
            // error is shown.
            try
            {
                int ret = 0;
                if (ToggleButtons.TradeAPI != null)
                {
                    ret = ToggleButtons.TradeAPI.CancelOrder(reportID, "");
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[CancelReport] reportID=" + reportID + " return=" + ret });
                }
                else if (ToggleButtons.TradeAPI != null)
                {
                    ret = ToggleButtons.TradeAPI.CancelOrder(reportID, "");
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[CancelReport] reportID=" + reportID + " return=" + ret });
                }
                else
                {

                    Func.SendMessage(this, Define.MessageType.USER_COMMAND_1, reportID, "Order.UserControl2.CancelReport");
                }

                if (ret < 0)
                {
                    // Errors map to resource keys by number, so -3 gives "OrderError.k-3", and
                    // codes without a resource text show nothing. The dialog is posted to the
                    // dispatcher because Parallel.ForEach calls this method from pool threads.
                    string errorMsg = Func.GetResource("OrderError.k" + ret, "").ToString();
                    if (errorMsg != "")
                    {
                        Dispatcher.BeginInvoke(new Action(delegate
                        {
                            DialogWindow msgWin = new DialogWindow(false);
                            msgWin.Owner = Application.Current.MainWindow;
                            msgWin.txtBlock1.Text = errorMsg;
                            msgWin.btn_no.Visibility = Visibility.Collapsed;
                            msgWin.btn_ok.Margin = new Thickness(0);
                            msgWin.ShowDialog();
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
        #region 右鍵選單 顯示/隱藏 欄位


        public ContextMenu CreateContentMenu()
        {
            // Builds the grid's context menu, where each item's Tag selects the action in
            // subitem_Click: 1 freezes or releases columns, 3 exports CSV, 2 opens column settings
            // and 99 reloads. The freeze item must stay first, since myDataGrid_ContextMenuOpening
            // relabels Items[0]. If building fails partway, the items added so far are still
            // returned.
            ContextMenu contextMenu = new ContextMenu();
            try
            {
                MenuItem subitem0 = new MenuItem();
                subitem0.Header = Func.GetResource("TradeReport.k60", "").ToString();
                subitem0.Tag = 1;
                subitem0.FontSize = 14;
                subitem0.Click += subitem_Click;

                Image image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 18;
                image.Width = 18;

                subitem0.Icon = image;

                contextMenu.Items.Add(subitem0);


                MenuItem subitem0_1 = new MenuItem();
                subitem0_1.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString();
                subitem0_1.Tag = 3;
                subitem0_1.FontSize = 14;
                subitem0_1.Click += subitem_Click;

                image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/csv.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 18;
                image.Width = 18;

                subitem0_1.Icon = image;

                contextMenu.Items.Add(subitem0_1);

                contextMenu.Items.Add(new Separator());

                MenuItem subitem1 = new MenuItem();
                subitem1.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                subitem1.Tag = 2;
                subitem1.FontSize = 14;
                subitem1.Click += subitem_Click;

                image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 18;
                image.Width = 18;

                subitem1.Icon = image;

                contextMenu.Items.Add(subitem1);

                subitem1 = new MenuItem();
                subitem1.Header = Func.GetResource("TradeReport.k81", "Reload").ToString();
                subitem1.Tag = 99;
                subitem1.FontSize = 14;
                subitem1.Click += subitem_Click;


                contextMenu.Items.Add(subitem1);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return contextMenu;
        }

        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            // Runs the context menu action chosen by the clicked item's Tag.
            try
            {
                MenuItem mi = sender as MenuItem;
                int n = int.Parse(mi.Tag.ToString());
                switch (n)
                {
                    case 1:

                        // Works as a toggle. When columns are already frozen, frozenColumnIndex is
                        // reset so the count becomes 0; otherwise the columns up to the
                        // right-clicked one freeze, so display index 2 gives a count of 3. With no
                        // right-click recorded, the count is 0.
                        if (myDataGrid.FrozenColumnCount > 0)
                        {
                            frozenColumnIndex = -1;
                        }

                        myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;

                        // The count is saved as an app property, which the constructor reads back,
                        // and is broadcast so other instances apply it.
                        Func.SetAppCommonProperty("OrderManager_ReportFrozenColumn", myDataGrid.FrozenColumnCount.ToString(), false, null);

                        Func.SendMessage(this, Define.MessageType.USER_COMMAND_1, myDataGrid.FrozenColumnCount, "OrderManager_ReportFreezeColumn");
                        break;

                    case 2:
                        // The pointer position relative to the item is converted to screen
                        // coordinates before it is passed on.
                        Point ScreenPoint = Mouse.GetPosition(mi);
                        Point ScreenTop = mi.PointToScreen(ScreenPoint);
                        ShowSettingWindow(ScreenTop);
                        break;

                    case 3:
                        // Exports the grid's rows to CSV under the localized report name.
                        Common.ExportCsv(myDataGrid, Func.GetResource("TradeReport.k622", "Report").ToString(), 1);
                        break;

                    // Reload. The new thread only posts to the dispatcher, so SetFilter itself
                    // runs on the UI thread at ContextIdle with debug logging on. Its adds are
                    // queued at Normal priority and the grid is rebound right after it returns.
                    // The logged count therefore leaves out rows still waiting on the dispatcher,
                    // which reach the grid through collection change notifications.
                    case 99:
                        myDataGrid.ItemsSource = null;
                        reportDatas.Clear();
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[subitem_Click] reload report data...... clear reportDatas" });
                        reportDatas = new ObservableCollection<ReportData>();

                        Thread t = new Thread(delegate()
                        {

                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {
                                try
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[subitem_Click] reload report data...... start SetFilter" });
                                    SetFilter(null, false, null, true);
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[subitem_Click] reportDatas count=" + reportDatas.Count });
                                    myDataGrid.ItemsSource = reportDatas;
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[subitem_Click] set reportDatas to ItemsSource" });
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            }));
                        });

                        t.Start();

                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void ShowSettingWindow(Point point)
        {
            // Opens ColumnSettingWindow modally for this control, centred on its owner.
            try
            {
                ColumnSettingWindow colsettingWin = new ColumnSettingWindow(this);
                colsettingWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                colsettingWin.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// 依據目前ColumnSettingWindow的設定進行Column顯示/隱藏的設定
        /// </summary>
        public void ModifyColumnSetting()
        {
            // Matches each column's header text against the names in ColumnSettingWindow.colDatas;
            // the first match sets visibility from its Check flag. Columns with no matching name
            // keep their visibility. The layout is then saved.
            try
            {
                foreach (var col in myDataGrid.Columns)
                {
                    DataGridTextColumn dgtc = col as DataGridTextColumn;
                    if (dgtc != null)
                    {
                        if (dgtc.Header != null)
                        {
                            foreach (ColumnData cd in ColumnSettingWindow.colDatas)
                            {
                                if (dgtc.Header.ToString() == cd.Name)
                                {
                                    dgtc.Visibility = cd.Check == true ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                                // A text column with an empty header matches the entry named by
                                // the "Quote.k19" resource.
                                if (dgtc.Header.ToString() == "" && cd.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                                {
                                    dgtc.Visibility = cd.Check == true ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                            }
                        }
                    }
                    DataGridTemplateColumn dgtc2 = col as DataGridTemplateColumn;
                    if (dgtc2 != null)
                    {
                        if (dgtc2.Header != null)
                        {
                            foreach (ColumnData cd in ColumnSettingWindow.colDatas)
                            {
                                if (dgtc2.Header.ToString() == cd.Name)
                                {
                                    dgtc2.Visibility = cd.Check == true ? Visibility.Visible : Visibility.Collapsed;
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
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// 依據目前datagrid的Column顯示/關閉情形
        /// SET自定義成預設關閉範圍之外的欄位
        /// </summary>
        private bool SaveColumnSetting()
        {
            // Saves two comma-separated lists in Columns order: visibility flags (1 visible, 0
            // hidden) and each column's DisplayIndex. Three columns shown in order 2,0,1 with the
            // middle one hidden give "1,0,1" and "2,0,1". List type "2" writes the Cum keys and
            // every other list type the New keys. Only text and template columns are included.
            try
            {
                List<int> visibles = new List<int>();
                List<int> indexs = new List<int>();
             
                foreach (var col in myDataGrid.Columns)
                {
                    DataGridTextColumn dgtc = col as DataGridTextColumn;
                    if (dgtc != null)
                    {
                        visibles.Add(((dgtc.Visibility == Visibility.Visible) ? 1 : 0));
                        // Two columns with the same DisplayIndex mean the order is inconsistent.
                        // Nothing is saved, and false tells the caller not to broadcast.
                        if (indexs.Contains(dgtc.DisplayIndex))
                        {
                            return false;
                        }
                        else
                        {
                            indexs.Add(dgtc.DisplayIndex);
                        }
                    }
                    DataGridTemplateColumn dgtc2 = col as DataGridTemplateColumn;
                    if (dgtc2 != null)
                    {
                        visibles.Add(((dgtc2.Visibility == Visibility.Visible) ? 1 : 0));
                        if (indexs.Contains(dgtc2.DisplayIndex))
                        {
                            return false;
                        }
                        else
                        {
                            indexs.Add(dgtc2.DisplayIndex);
                        }
                    }

                }


                // Keeping separate key sets lets the list type "2" view keep its own layout.
                if (listType == "2")
                {
                    Func.SetAppCommonProperty("OrderManager_ReportColumnVisibleCum", string.Join(",", visibles.ToArray()), false, null);
                    Func.SetAppCommonProperty("OrderManager_ReportColumnIndexCum", string.Join(",", indexs.ToArray()), false, null);

                }
                else
                {
                    Func.SetAppCommonProperty("OrderManager_ReportColumnVisibleNew", string.Join(",", visibles.ToArray()), false, null);
                    Func.SetAppCommonProperty("OrderManager_ReportColumnIndexNew", string.Join(",", indexs.ToArray()), false, null);

                }


                return true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return true;
        }

        private void RestoreColumnSetting()
        {
            // Applies the visibility and order lists written by SaveColumnSetting, choosing the
            // Cum or New keys by listType as the save does. The display index handler is detached
            // for the whole method, so applying the indexes is not saved back.
            myDataGrid.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
            try
            {
                string showColumn = Func.GetAppCommonProperty("OrderManager_ReportColumnVisibleNew", "").ToString();
                string columnIndex = Func.GetAppCommonProperty("OrderManager_ReportColumnIndexNew", "").ToString();

                if (listType == "2")
                {
                    showColumn = Func.GetAppCommonProperty("OrderManager_ReportColumnVisibleCum", "").ToString();
                    columnIndex = Func.GetAppCommonProperty("OrderManager_ReportColumnIndexCum", "").ToString();
                }

                if (showColumn != "")
                {
                    string[] array = showColumn.Split(',');
                    List<string> visibles = new List<string>(array); ;
                    // Saved lists shorter than the grid are padded: each extra column gets
                    // visibility "0" and the next column positions are added to the order. With 3
                    // saved entries and 5 columns, i = 1 and 2 add "0","0" and ",3",",4", so new
                    // columns start hidden at the end.
                    if (visibles.Count < myDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= (myDataGrid.Columns.Count - array.Length); i++)
                        {
                            visibles.Add("0");
                            if (columnIndex != "")
                            {
                                columnIndex += "," + (array.Length - 1 + i);
                            }
                        }
                    }


                    foreach (var col in myDataGrid.Columns)
                    {
                        DataGridTextColumn dgtc = col as DataGridTextColumn;
                        if (dgtc != null)
                        {
                            int index = myDataGrid.Columns.IndexOf(dgtc);
                            // Visibility is looked up by the column's position in Columns,
                            // matching how SaveColumnSetting wrote it.
                            if (visibles.Count > index)
                            {
                                if (visibles[index] == "0")
                                {
                                    dgtc.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    dgtc.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        else
                        {
                            DataGridTemplateColumn dgtc2 = col as DataGridTemplateColumn;
                            if (dgtc2 != null)
                            {
                                int index = myDataGrid.Columns.IndexOf(dgtc2);
                                if (visibles.Count > index)
                                {
                                    dgtc2.Visibility = visibles[index] == "0" ? Visibility.Collapsed : Visibility.Visible;
                                }
                            }
                        }


                    }
                }

                if (columnIndex != "")
                {
                    // The saved list maps column position to display index, and this loop inverts
                    // it. For "2,0,1", _tmpIndex[2] = 0, _tmpIndex[0] = 1 and _tmpIndex[1] = 2, so
                    // display index 0 goes to Columns[1], 1 to Columns[2] and 2 to Columns[0]. The
                    // values must be a permutation of 0 to n-1; anything else throws into the
                    // outer catch with the order partly applied.
                    string[] array = columnIndex.Split(',');
                    int[] _tmpIndex = new int[array.Length];
                    for (int i = 0; i < array.Length; i++)
                    {

                        _tmpIndex[(int.Parse(array[i]))] = i;

                    }

                    for (int i = 0; i < _tmpIndex.Length; i++)
                    {
                        myDataGrid.Columns[_tmpIndex[i]].DisplayIndex = i;
                    }


                }

                // Placeholder "NULLCOL" columns are hidden again, since the saved flags may have
                // made them visible.
                try
                {
                    foreach (var col in myDataGrid.Columns.ToList())
                    {
                        DataGridTextColumn dgtc = col as DataGridTextColumn;
                        if (dgtc != null)
                        {
                            if (dgtc.Header != null)
                            {
                                if (dgtc.Header.ToString() == "NULLCOL") dgtc.Visibility = Visibility.Collapsed;
                            }
                        }
                        DataGridTemplateColumn dgtc2 = col as DataGridTemplateColumn;
                        if (dgtc2 != null)
                        {
                            if (dgtc2.Header != null)
                            {
                                if (dgtc2.Header.ToString() == "NULLCOL") dgtc2.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
        }

        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Relabels the first menu item before the menu shows. While any column is frozen it
            // reads as release with an unlock icon; otherwise it reads as freeze with a lock icon,
            // matching the toggle in subitem_Click.
            try
            {
                DataGrid dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    if (myDataGrid.FrozenColumnCount > 0)
                    {
                        MenuItem mi = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        mi.Header = Func.GetResource("TradeReport.k61", "Release Column").ToString();

                        Image image = new Image();
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        image.Height = 18;
                        image.Width = 18;

                        mi.Icon = image;
                    }
                    else
                    {
                        MenuItem mi = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        mi.Header = Func.GetResource("TradeReport.k60", "Freeze Column").ToString();

                        Image image = new Image();
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        image.Height = 18;
                        image.Width = 18;

                        mi.Icon = image;
                    }


                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
        #region 變更數量/價格
        private void Button_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marks double-clicks on the row button as handled, so they do not reach the
            // DataGrid's own double-click handling.
            e.Handled = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Row button that opens the change quantity and price window for the selected row.
            ShowChangeQtyPriceWindow();

        }
        #endregion
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// 修改報價後的確認
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Sends the inline price or quantity edit for the row whose ReportID is in the
            // button's Tag, provided the button is visible. actionType 0 means only a price
            // changed, 1 only the quantity, and 2 both. It stays -1 when nothing changed, and then
            // no request is sent. The row's edit panel is collapsed afterwards in every case.
            try
            {
                Button btn = sender as Button;
                ReportData o = null;

                if (btn.Visibility == Visibility.Visible)
                {
                    string reportID = btn.Tag.ToString();

                    foreach (ReportData item in reportDatas)
                    {
                        if (item.ReportID == reportID)
                        {
                            o = item;
                            break;
                        }
                    }
                }
                if (o != null)
                {
                    int actionType = -1;
                    // The quantity value sent is the open quantity minus the entered change
                    // quantity; 5 open and 3 entered gives 2.
                    int LeavesQty = o.LeavesQty - o.OrderQty_Change;
                    long orderPrice_trade = 0;
                    long stopPrice_trade = 0;
                    switch (o.OrderType)
                    {
                        // Market orders can only change quantity, so an unchanged quantity sends
                        // nothing.
                        case (int)TCOrderType.Market:
                            if ((o.LeavesQty == o.OrderQty_Change)) { break; }
                            actionType = 1;
                            break;

                        case (int)TCOrderType.Limit:
                            // Prices are converted from display values to trade units with
                            // Util.ConvertToTrade before they are sent.
                            orderPrice_trade = Util.ConvertToTrade(o.Symbol, o.OrderPrice_Change);
                            if ((o.OrderPrice != o.OrderPrice_Change) && (o.LeavesQty != o.OrderQty_Change))
                            {
                                actionType = 2;
                            }
                            else if (o.LeavesQty != o.OrderQty_Change)
                            {
                                actionType = 1;
                            }
                            else if (o.OrderPrice != o.OrderPrice_Change)
                            {
                                actionType = 0;
                            }
                            break;

                        case (int)TCOrderType.StopMarket:
                        // Case label 7 is handled like the stop market type, and label 8 below
                        // like the stop type.
                        case 7:
                            stopPrice_trade = Util.ConvertToTrade(o.Symbol, o.StopPrice_Change);
                            if ((o.StopPrice != o.StopPrice_Change) && (o.LeavesQty != o.OrderQty_Change))
                            {
                                actionType = 2;
                            }
                            else if (o.LeavesQty != o.OrderQty_Change)
                            {
                                actionType = 1;
                            }
                            else if (o.StopPrice != o.StopPrice_Change)
                            {
                                actionType = 0;
                            }
                            break;

                        case (int)TCOrderType.Stop:
                        case 8:
                            orderPrice_trade = Util.ConvertToTrade(o.Symbol, o.OrderPrice_Change);
                            stopPrice_trade = Util.ConvertToTrade(o.Symbol, o.StopPrice_Change);

                            // For this type, a change to either the limit price or the stop price
                            // counts as a price change.
                            if (((o.OrderPrice != o.OrderPrice_Change) || (o.StopPrice != o.StopPrice_Change)) && (o.LeavesQty != o.OrderQty_Change))
                            {
                                actionType = 2;
                            }
                            else if (o.LeavesQty != o.OrderQty_Change)
                            {
                                actionType = 1;
                            }
                            else if ((o.OrderPrice != o.OrderPrice_Change) || (o.StopPrice != o.StopPrice_Change))
                            {
                                actionType = 0;
                            }
                            break;
                    }

                    if (actionType >= 0)
                    {
                        EditOrderWindow.ChangeOrderPriceVolume(actionType, o.ReportID,
                                LeavesQty, orderPrice_trade, stopPrice_trade);
                    }
                    o.ChangePriceQtyVisibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #region 篩選

        private void image_filter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the filter popup for the clicked header image, whose Tag "product" or
            // "account" picks the list. The popup shows the current filter entries checked first,
            // then unchecked candidates not yet in the filter. If the popup was closed, it opens
            // and the current filter is copied to the temp list so cancel can restore it.
            try
            {
                Image image = sender as Image;
                floatingFilter.PlacementTarget = image;

                stackPanel_product.Children.Clear();
                if (image.Tag != null)
                {
                    filter_type = image.Tag.ToString();
                    if (filter_type == "product")
                    {
                        // Sorted with the default string comparer, so entries appear in order of
                        // their keys, spread type first.
                        list_filter_symbol.Sort();
                        list_filter_symbol_temp.Clear();
                        foreach (string symbol in list_filter_symbol)
                        {

                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            string[] temp = symbol.Split(',');
                            string spreadType = temp[0];
                            string symbol2 = temp[1];
                            CheckBox cb = new CheckBox();
                            cb.FontSize = 14;
                            // The Tag holds the full filter key that checkBox_Click adds to or
                            // removes from the list.
                            cb.Tag = symbol;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            cb.Click += checkBox_Click;

                            string spreadTypeString = "";

                            // Spread symbols (prefixes TC.F2, TC.O2 and TC.FO) are labelled with a
                            // spread type name and both leg names. The name key is first tried
                            // with the symbol's third part, so spread type "1" and "TC.F2.A.B"
                            // give "TCoreAPI.SpreadType.k1.A", and then without it.
                            if (symbol2.StartsWith("TC.F2") || symbol2.StartsWith("TC.O2") || symbol2.StartsWith("TC.FO"))
                            {
                                string text = "";

                                string[] symbolArray = symbol2.Split('.');
                                if (symbolArray.Length >= 3)
                                {
                                    string type = symbolArray[2];
                                    text = Func.GetResource("TCoreAPI.SpreadType.k" + spreadType + "." + type, "").ToString();
                                }

                                if (text == "")
                                {
                                    text = Func.GetResource("TCoreAPI.SpreadType.k" + spreadType, "").ToString();
                                }


                                // The legs come from dict_symbolA and dict_symbolB, which the
                                // candidate loop below fills for each symbol it adds.
                                string symbolA2 = Util.GetProductShowName(dict_symbolA[symbol2]);

                                string symbolB2 = Util.GetProductShowName(dict_symbolB[symbol2]);
                                spreadTypeString = (text == "" ? "" : text + " ") + symbolA2 + " " + symbolB2;
                            }
                            else
                            {
                                string setpriadj = "";
                                setpriadj = Util.GetInstrumentInfo(symbol2).SetPRIADJ;

                                spreadTypeString = Util.GetProductShowName(symbol2);
                            }

                            cb.Content = spreadTypeString;

                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = Func.GetResource("DataGridFG", null) as System.Windows.Media.SolidColorBrush;
                            }

                            sp.Children.Add(cb);
                            stackPanel_product.Children.Add(sp);
                        }

                        // Candidates come from every report in Common.list_all_report whose
                        // account belongs to the current group and whose key is not already in the
                        // filter. Each new key also records its leg symbols, and each spread
                        // report records its spread type.
                        foreach (ReportData od in Common.list_all_report)
                        {

                            if (!list_filter_symbol.Contains(od.SpreadType + "," + od.Symbol) && Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                            {
                                if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(od.BrokerID + "-" + od.Account))
                                {
                                    if (!list_filter_symbol_temp.Contains(od.SpreadType + "," + od.Symbol))
                                    {
                                        list_filter_symbol_temp.Add(od.SpreadType + "," + od.Symbol);
                                        dict_symbolA[od.Symbol] = od.SymbolA;
                                        dict_symbolB[od.Symbol] = od.SymbolB;
                                    }

                                    if (od.SpreadType != "" && od.SpreadType != "0")
                                    {
                                        if (!dict_spreadType.ContainsKey(od.ReportID))
                                        {
                                            dict_spreadType[od.ReportID] = od.SpreadType;
                                        }
                                    }
                                }
                            }
                        }
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "list_filter_symbol.Count.........." + list_filter_symbol.Count });
                        foreach (string symbol in list_filter_symbol)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "list_filter_symbol.........." + symbol });
                        }

                        // Candidates are shown after the checked entries, each group sorted on its
                        // own.
                        list_filter_symbol_temp.Sort();

                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "list_filter_symbol.Count.........." + list_filter_symbol_temp.Count });
                        foreach (string symbol in list_filter_symbol_temp)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "list_filter_symbol_temp.........." + symbol });
                        }

                        foreach (string symbol in list_filter_symbol_temp)
                        {

                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            string[] temp = symbol.Split(',');
                            string spreadType = temp[0];
                            string symbol2 = temp[1];

                            CheckBox cb = new CheckBox();
                            cb.FontSize = 14;
                            cb.Tag = symbol;

                            cb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            cb.Click += checkBox_Click;
                            string spreadTypeString = "";

                            if (symbol2.StartsWith("TC.F2") || symbol2.StartsWith("TC.O2") || symbol2.StartsWith("TC.FO"))
                            {
                                string text = "";

                                string[] symbolArray = symbol2.Split('.');
                                if (symbolArray.Length >= 3)
                                {
                                    string type = symbolArray[2];
                                    text = Func.GetResource("TCoreAPI.SpreadType.k" + spreadType + "." + type, "").ToString();
                                }

                                if (text == "")
                                {
                                    text = Func.GetResource("TCoreAPI.SpreadType.k" + spreadType, "").ToString();
                                }


                                string symbolA2 = Util.GetProductShowName(dict_symbolA[symbol2]);

                                string symbolB2 = Util.GetProductShowName(dict_symbolB[symbol2]);
                                spreadTypeString = (text == "" ? "" : text + " ") + symbolA2 + " " + symbolB2;
                            }
                            else
                            {
                                string setpriadj = "";
                                setpriadj = Util.GetInstrumentInfo(symbol2).SetPRIADJ;

                                spreadTypeString = Util.GetProductShowName(symbol2);
                            }

                            cb.Content = spreadTypeString;

                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = Func.GetResource("DataGridFG", null) as System.Windows.Media.SolidColorBrush;
                            }

                            sp.Children.Add(cb);
                            stackPanel_product.Children.Add(sp);
                        }

                        // When the popup opens, the candidate list is cleared and reused as the
                        // snapshot of the current filter for btn_filter_cancel_Click. If the popup
                        // was already open, the list keeps its candidates and no new snapshot is
                        // taken.
                        if (floatingFilter.IsOpen == false)
                        {
                            floatingFilter.IsOpen = true;
                            checkBox_filterAll.Content = Func.GetResource("PositionReport.k04", "").ToString();
                            list_filter_symbol_temp.Clear();
                            foreach (string symbol in list_filter_symbol)
                            {
                                list_filter_symbol_temp.Add(symbol);
                            }
                        }
                    }
                    else if (filter_type == "account")
                    {
                        list_filter_brokerAcc.Sort();
                        list_filter_brokerAcc_temp.Clear();
                        foreach (string accountAndBroker in list_filter_brokerAcc)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox cb = new CheckBox();
                            cb.FontSize = 14;
                            cb.Tag = accountAndBroker;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            cb.Click += checkBox_Click;
                            TextBlock tb = new TextBlock();
                            string[] temp = accountAndBroker.Split('-');
                            if (temp.Length > 1)
                            {
                                string brokerID = temp[0];
                                // Keys show the broker name in place of the broker ID, with the
                                // remaining parts rejoined by "-", so "B-12-3" shows the name for
                                // B followed by "-12-3". A key with no "-" is shown as it is.
                                string brokerName = Util.GetBrokerName(brokerID);
                                string text = brokerName;
                                for (int i = 1; i < temp.Length; i++)
                                {
                                    text = text + "-" + temp[i];
                                }
                                tb.Text = text;
                            }
                            else
                            {
                                tb.Text = accountAndBroker;
                            }

                            cb.Content = tb;

                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = Func.GetResource("DataGridFG", null) as System.Windows.Media.SolidColorBrush;
                            }

                            sp.Children.Add(cb);
                            stackPanel_product.Children.Add(sp);
                        }

                        // Account candidates come only from rows currently in reportDatas, limited
                        // to accounts of the current group.
                        foreach (ReportData od2 in reportDatas)
                        {
                            var s = od2.BrokerID + "-" + od2.Account;

                            if (!list_filter_brokerAcc.Contains(s) && Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(s))
                            {
                                if (!list_filter_brokerAcc_temp.Contains(s))
                                {
                                    list_filter_brokerAcc_temp.Add(s);
                                }
                            }
                        }

                        list_filter_brokerAcc_temp.Sort();

                        foreach (string accountAndBroker in list_filter_brokerAcc_temp)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox cb = new CheckBox();
                            cb.FontSize = 14;
                            cb.Tag = accountAndBroker;

                            cb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            cb.Click += checkBox_Click;
                            TextBlock tb = new TextBlock();
                            string[] temp = accountAndBroker.Split('-');
                            if (temp.Length > 1)
                            {
                                string brokerID = temp[0];
                                string brokerName = Util.GetBrokerName(brokerID);
                                string text = brokerName;
                                for (int i = 1; i < temp.Length; i++)
                                {
                                    text = text + "-" + temp[i];
                                }
                                tb.Text = text;
                            }
                            else
                            {
                                tb.Text = accountAndBroker;
                            }

                            cb.Content = tb;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                cb.Foreground = Func.GetResource("DataGridFG", null) as System.Windows.Media.SolidColorBrush;
                            }

                            sp.Children.Add(cb);
                            stackPanel_product.Children.Add(sp);
                        }

                        if (floatingFilter.IsOpen == false)
                        {
                            floatingFilter.IsOpen = true;
                            // The select-all label changes with the filter kind, using a different
                            // resource for accounts than for products.
                            checkBox_filterAll.Content = Func.GetResource("PositionReport.k03", "").ToString();
                            list_filter_brokerAcc_temp.Clear();
                            foreach (string accountAndBroker in list_filter_brokerAcc)
                            {
                                list_filter_brokerAcc_temp.Add(accountAndBroker);
                            }
                        }
                    }
                }
                // Marks the click as handled so the header does not process it further.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            // Keeps the filter list in step with each checkbox: checking adds its Tag key without
            // duplicates, and unchecking removes it. The select-all box is then checked only if no
            // box in the popup is unchecked. The grid changes only when OK runs SetFilter.
            try
            {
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
                        string accountAndBroker = cb.Tag.ToString();
                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_brokerAcc.Contains(accountAndBroker))
                            {
                                list_filter_brokerAcc.Add(accountAndBroker);
                            }
                        }
                        else
                        {
                            if (list_filter_brokerAcc.Contains(accountAndBroker))
                            {
                                list_filter_brokerAcc.Remove(accountAndBroker);
                            }
                        }
                    }

                    bool isAll = true;
                    // Each popup row is a StackPanel whose first child is the CheckBox.
                    foreach (StackPanel sp in stackPanel_product.Children)
                    {
                        var cb2 = sp.Children[0] as CheckBox;
                        if (cb2.IsChecked == false)
                        {
                            isAll = false;
                            break;
                        }
                    }
                    if (isAll)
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
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void floatingProductFilter_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void btn_filter_ok_Click(object sender, RoutedEventArgs e)
        {
            // Closes the popup and drops the cancel snapshot. The header switches to the
            // highlighted style when the filter has entries and back to plain when it is empty,
            // then the grid is rebuilt with the usual unbind, worker SetFilter and rebind pattern.
            try
            {
                floatingFilter.IsOpen = false;

                if (filter_type == "product")
                {

                    list_filter_symbol_temp.Clear();
                    //檢查是否有看指定商品
                    if (list_filter_symbol.Count > 0)
                    {
                        //變成Active樣式



                        Style style = this.Resources["ProductColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style = this.Resources["ProductColumnHeaderStyle2_white"] as Style;
                        }

                        // Columns[2] is addressed by its position in the collection, the same
                        // column ResetFilterStyle styles for the product filter.
                        myDataGrid.Columns[2].HeaderStyle = style;

                    }
                    else
                    {
                        //顯示所有商品
                        Style style = this.Resources["ProductColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style = this.Resources["ProductColumnHeaderStyle_white"] as Style;
                        }

                        myDataGrid.Columns[2].HeaderStyle = style;


                    }
                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc_temp.Clear();
                    if (list_filter_brokerAcc.Count > 0)
                    {
                        //變成Active樣式
                        Style style = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style = this.Resources["ShowAccountColumnHeaderStyle2_white"] as Style;
                        }

                        myDataGrid.Columns[1].HeaderStyle = style;

                    }
                    else
                    {

                        Style style = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark")
                        {
                            style = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                        }

                        myDataGrid.Columns[1].HeaderStyle = style;


                    }
                }


                myDataGrid.ItemsSource = null;
                reportDatas.Clear();
                reportDatas = new ObservableCollection<ReportData>();

                Thread t = new Thread(delegate()
                {
                    // Runs in append mode without a symbol list, like the other rebuilds.
                    SetFilter(null, false);

                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {

                        try
                        {
                            myDataGrid.ItemsSource = reportDatas;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }


                    }));
                });
                t.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void checkBox_filterAll_Click(object sender, RoutedEventArgs e)
        {
            // Checking select-all ticks every box and adds each key to the active list; unchecking
            // clears the list and every box. An empty list turns the filter off in SetFilter, so
            // after OK an all-unchecked popup shows every row.
            try
            {
                if (checkBox_filterAll.IsChecked == true)
                {
                    foreach (StackPanel sp in stackPanel_product.Children)
                    {
                        CheckBox cb = sp.Children[0] as CheckBox;
                        if (cb != null)
                        {
                            cb.IsChecked = true;
                            var symbol = cb.Tag.ToString();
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
                    foreach (StackPanel sp in stackPanel_product.Children)
                    {
                        CheckBox cb = sp.Children[0] as CheckBox;
                        if (cb != null)
                        {
                            cb.IsChecked = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
        #region 進行視窗更新

        private void StartRefreshTimer(int dueTime = 100)
        {
            // Schedules one SetFilter run after dueTime milliseconds. The timer fires once (period
            // 0), and a call while one is pending does nothing, so a burst of calls within the
            // delay produces a single refresh.
            try
            {
                if (refreshTimer == null)
                {
                    refreshTimer = new Timer(RefreshView, null, dueTime, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }
        /// <summary>
        /// Timer callback on a pool thread. It disposes and clears the timer first so the next
        /// StartRefreshTimer call can schedule again, then runs SetFilter in insert-at-top mode.
        /// </summary>
        private void RefreshView(object state)
        {
            try
            {
                if (refreshTimer != null)
                {
                    refreshTimer.Dispose();
                    refreshTimer = null;
                }

                SetFilter();


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }



        }
        #endregion

        private void btn_filter_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Restores the active filter from the snapshot taken when the popup opened, then
            // closes the popup without rebuilding the grid.
            try
            {
                if (filter_type == "product")
                {
                    list_filter_symbol.Clear();
                    foreach (string symbol_temp in list_filter_symbol_temp)
                    {
                        list_filter_symbol.Add(symbol_temp);
                    }
                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc.Clear();
                    foreach (string accountAndBroker_temp in list_filter_brokerAcc_temp)
                    {
                        list_filter_brokerAcc.Add(accountAndBroker_temp);
                    }
                }
                floatingFilter.IsOpen = false;

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void myDataGrid2_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded handler for a nested grid taken from e.Source. It hides text columns whose
            // header is null, empty or "NULLCOL" and leaves template columns alone.
            try
            {
                DataGrid datagrid = e.Source as DataGrid;
                foreach (var col in datagrid.Columns)
                {
                    DataGridTextColumn dgtc = col as DataGridTextColumn;
                    if (dgtc != null)
                    {
                        if (dgtc.Header == null)
                        {
                            dgtc.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            if ((dgtc.Header.ToString() == null) || (dgtc.Header.ToString() == "") || (dgtc.Header.ToString() == "NULLCOL"))
                            {
                                dgtc.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_allActive_Click(object sender, RoutedEventArgs e)
        {
            // Sends action 1 through ChangeOrderAction for each distinct ReportID among the shown
            // rows in the Placed state. The buy and sell variants below add a side check of "1" or
            // "2", and the calls run one after another on the UI thread.
            var list = new List<string>();
            var list_test = new List<string>();
            foreach (ReportData od in myDataGrid.Items)
            {
                if (od.ExecType == (int)TCExecType.Placed)
                {
                    if (list.Contains(od.ReportID)) { continue; }
                    list.Add(od.ReportID);
                }
            }
            foreach (string reportID in list)
            {
                ChangeOrderAction(reportID, 1);
            }
        }

        private void btn_sellActive_Click(object sender, RoutedEventArgs e)
        {
            // The sell side is "2", the same code SetFilter counts for the sell button.
            var list = new List<string>();
            var list_test = new List<string>();
            foreach (ReportData od in myDataGrid.Items)
            {
                if (od.ExecType == (int)TCExecType.Placed && od.BuySellForEditOrderWindow == "2")
                {
                    if (list.Contains(od.ReportID)) { continue; }
                    list.Add(od.ReportID);
                }
            }
            foreach (string reportID in list)
            {
                ChangeOrderAction(reportID, 1);
            }
        }

        private void btn_buyActive_Click(object sender, RoutedEventArgs e)
        {
            // The buy side is "1", matching the count that drives BuyActiveVisibility.
            var list = new List<string>();
            var list_test = new List<string>();
            foreach (ReportData od in myDataGrid.Items)
            {
                if (od.ExecType == (int)TCExecType.Placed && od.BuySellForEditOrderWindow == "1")
                {
                    if (list.Contains(od.ReportID)) { continue; }
                    list.Add(od.ReportID);
                }
            }
            foreach (string reportID in list)
            {
                ChangeOrderAction(reportID, 1);
            }
        }

        private void btn_allPark_Click(object sender, RoutedEventArgs e)
        {
            // Sends action 2 for every distinct shown report in the Stop state, the state
            // SetFilter counts as parked.
            var list = new List<string>();
            var list_test = new List<string>();
            foreach (ReportData od in myDataGrid.Items)
            {
                if (od.ExecType == (int)TCExecType.Stop)
                {
                    if (list.Contains(od.ReportID)) { continue; }
                    list.Add(od.ReportID);
                }
            }
            foreach (string reportID in list)
            {
                ChangeOrderAction(reportID, 2);
            }
        }

        private void Btn_reload_Click(object sender, RoutedEventArgs e)
        {
            // Starts a full reload. It shows the loading overlay, sets the GIF if there is no
            // source yet, and asks ToggleButtons.self to reset reports on a new thread.
            // isReloading lets the next CreateView message hide the overlay.
            try
            {
                isReloading = true;
                border_loading.Visibility = Visibility.Visible;
                // The GIF source may already have been set by the ShowLoadingReport message, in
                // which case it is kept.
                if (image_loading.GifSource == null || image_loading.GifSource == "") {
                    string AppDicRPath = Prop.AppDictionariesRPath;
                    image_loading.GifSource = @"pack://siteoforigin:,,,/" + AppDicRPath + @"Images/loading.gif";
                }
                
                Thread t = new Thread(delegate()
                {
                    try
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[Btn_reload_Click]" });

                        if (ToggleButtons.self != null)
                        {
                            // Does nothing when ToggleButtons has no instance, and the overlay
                            // then stays visible until a CreateView or ReportLoadOK message
                            // arrives.
                            ToggleButtons.self.TradeAPI_OnReportReset();
                        }
                    }
                    catch (Exception)
                    {

                    }
                });

                t.Start();

            }
            catch (Exception)
            {

            }
        }
    }
}
