/*
 * Code-behind for one quote board of an option chain. It holds three DataGrids (price rows, call
 * rows and put rows) bound to a TQuoteViewModel, keeps them scrolling together, and gives them
 * right-click menus and click actions that publish widget requests through the parent
 * OptionChainsView's event platform. Column visibility, order, font size and the symmetry flag
 * live in shared app-common properties: SaveColumnSetting writes them, RestoreColumnSetting and
 * RestoreColumnOrder read them back, and framework messages broadcast between boards keep every
 * board in step. When one grid's columns are reordered, the other grid is rearranged by a mirrored
 * index mapping. SetParent must run before the first Loaded, which finds the grids' ScrollViewers,
 * restores the columns and builds the menus.
 */
using I4Framework;
using static I4Framework.Define;
using Xceed.Wpf.Toolkit;
using OptionChains.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;

namespace OptionChains.Views
{
    public partial class TQuoteView : UserControl
    {
        /// <summary>
        /// Module-wide logger. Most handlers here catch every exception and write its message and
        /// stack trace to it instead of letting it reach the dispatcher.
        /// </summary>
        private static readonly ICommonLogs commonLogs = OptionChainsModule.CommonLogs;
        /// <summary>
        /// Loaded can be raised more than once when the control is re-attached to the visual tree.
        /// This flag limits column restore, reorder-handler wiring and menu creation to the first
        /// time.
        /// </summary>
        private bool isFirstLoad = true;
        /// <summary>
        /// Owning view, set by SetParent. Menu headers, widget publishing, the shared column-width
        /// cache and the reset lock are all reached through it, so most handlers need it set.
        /// </summary>
        public OptionChainsView parent;
        /// <summary>
        /// Taken from the DataContext in the constructor. It holds the three row collections and
        /// the month bookkeeping (ATM prices, shown months, title rows) that this view reads.
        /// </summary>
        public TQuoteViewModel viewModel;
        private bool isScrollingCall = false;
        private bool isScrollingPut = false;
        /// <summary>
        /// ScrollViewers inside the three grids' templates. They stay null until UserControl_Loaded
        /// finds them, which is why SetScrollBarVisibility checks the call and put viewers for
        /// null.
        /// </summary>
        private ScrollViewer scrollViewer_Price = null;
        private ScrollViewer scrollViewer_C = null;
        private ScrollViewer scrollViewer_P = null;
        /// <summary>
        /// Maps each synced ScrollViewer to its group key. Loaded puts all three under one key
        /// built from this instance's hash code, so Scroll moves exactly the other two viewers of
        /// this board.
        /// </summary>
        private Dictionary<ScrollViewer, string> scrollViewers = new Dictionary<ScrollViewer, string>();
        /// <summary>
        /// Last horizontal and vertical offsets per group, written by Scroll each time a viewer in
        /// the group moves.
        /// </summary>
        private Dictionary<string, double> horizontalScrollOffsets = new Dictionary<string, double>();
        private Dictionary<string, double> verticalScrollOffsets = new Dictionary<string, double>();
        /// <summary>
        /// Call grid width at the last size check. A value of 0 means no width has been recorded
        /// yet, and the first check only records it.
        /// </summary>
        private double width_old = 0;
        /// <summary>
        /// Set by UserControl_SizeChanged when a resize arrives while the left button is held and
        /// the recompute was skipped. It is cleared whenever a resize is processed.
        /// </summary>
        public bool needDoSizeChangedAfterMouseUp = false;
        /// <summary>
        /// While true, ClearData, UnSubAll and SubAll return without touching subscriptions.
        /// </summary>
        public bool isCollpased = false;
        /// <summary>
        /// Row under the last right click on the call or put grid. item_Click reads it for every
        /// per-contract command, so it is null after a click on a header or on the price grid.
        /// </summary>
        private OptionData temp_option_data;
        /// <summary>
        /// Price row under the last right click on the price grid. The GoATM menu command prefers
        /// its month over the option row's month.
        /// </summary>
        private PriceData temp_price_data;
        /// <summary>
        /// True when the last right click landed on a column header. ContextMenu_Opened then
        /// collapses the row-specific entries.
        /// </summary>
        private bool isColumnHeader = false;

        /// <summary>
        /// Wires the view to the view-model supplied by the XAML DataContext, adds the instance to
        /// the static list whose first entry writes the shared column settings, and registers for
        /// framework messages.
        /// </summary>
        public TQuoteView()
        {
            InitializeComponent();

            // Construction order decides the list position. SaveColumnSetting without saveAnyway
            // writes only from the instance at index 0, and Dispose removes the entry again.
            all_TQuoteView.Add(this);

            // The cast relies on the XAML setting a TQuoteViewModel as DataContext; the next line
            // dereferences the result.
            viewModel = this.DataContext as TQuoteViewModel;
            viewModel.SetServiceEvents();

            //在DataContext無法取到 Parent的狀態進行設定
            viewModel.view = this;
            // ItemsSource is assigned in code to the view-model collections. SetItemSource repeats
            // the same three assignments when asked.
            this.dataGrid_Price.ItemsSource = viewModel.priceDatas;
            this.dataGrid_Call.ItemsSource = viewModel.optionDatasCall;
            this.dataGrid_Put.ItemsSource = viewModel.optionDatasPut;

            // 註冊Framework Message
            Func.RegisterMessage(this, "OptionChains_SetItemsSource");
            // This group name is shared by every instance, so a message sent under it reaches all
            // boards. OnFrameworkMessageEx tells messages apart by matching the group string.
            Func.RegisterMessage(this, "OptionChains_SetScrollBarVisibility");
            // Appending GetHashCode makes these two group names private to this instance. A reset
            // or column change is therefore addressed to one board, which then broadcasts the
            // shared messages itself.
            Func.RegisterMessage(this, "OptionChains_ResetToDefault" + this.GetHashCode());
            Func.RegisterMessage(this, "OptionChains_ChangeColumnShowHide" + this.GetHashCode());

            // The price grid never keeps a selection (see its handler). The right-button handlers
            // record the clicked row for the context menus built in Loaded.
            dataGrid_Price.SelectedCellsChanged += DataGrid_Price_SelectedCellsChanged;
            dataGrid_Price.MouseRightButtonUp += DataGrid_Price_MouseRightButtonUp;
            dataGrid_Call.MouseRightButtonUp += dataGrid_Call_MouseRightButtonUp;
            dataGrid_Put.MouseRightButtonUp += dataGrid_Put_MouseRightButtonUp;

            // Broadcast names that make every board re-apply the saved column order, the full
            // saved setting, or the scroll-bar flag after one board changes them.
            Func.RegisterMessage(this, "OptionChains_RestoreColumnOrder");
            Func.RegisterMessage(this, "OptionChains_RestoreColumnSetting");
            Func.RegisterMessage(this, "OptionChains_SetNeedSetScrollBarVisibility");
        }

        /// <summary>
        /// After the user drags a put column, this rearranges the call grid to match and saves both
        /// orders. Both reorder handlers are detached while this runs, so the programmatic
        /// DisplayIndex changes on the other grid are not taken as a new user drag. They are
        /// reattached afterwards.
        /// </summary>
        private void DataGrid_Put_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            dataGrid_Call.ColumnReordered -= DataGrid_Call_ColumnReordered;
            dataGrid_Put.ColumnReordered -= DataGrid_Put_ColumnReordered;
            SetColumnOrderFromPut();
            dataGrid_Call.ColumnReordered += DataGrid_Call_ColumnReordered;
            dataGrid_Put.ColumnReordered += DataGrid_Put_ColumnReordered;
        }

        /// <summary>
        /// Mirror of the put handler. A call-column drag rearranges the put grid through
        /// SetColumnOrderFromCall, which also saves.
        /// </summary>
        private void DataGrid_Call_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            dataGrid_Call.ColumnReordered -= DataGrid_Call_ColumnReordered;
            dataGrid_Put.ColumnReordered -= DataGrid_Put_ColumnReordered;
            SetColumnOrderFromCall();
            dataGrid_Call.ColumnReordered += DataGrid_Call_ColumnReordered;
            dataGrid_Put.ColumnReordered += DataGrid_Put_ColumnReordered;
        }

        /// <summary>
        /// Clearing the index on every selection change keeps the price grid from ever showing a
        /// selected row. Clicks still reach the double-click and right-click handlers, which locate
        /// the row from its container instead.
        /// </summary>
        private void DataGrid_Price_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            dataGrid_Price.SelectedIndex = -1;
        }

        /// <summary>
        /// Stores the owning view on both this control and its view-model. It must run before the
        /// first Loaded, because CreateContextMenu reads parent.dict_widget_name.
        /// </summary>
        public void SetParent(OptionChainsView p)
        {
            parent = p;
            viewModel.parent = p;
        }

        /// <summary>
        /// Re-binds the three grids to whatever collection objects the view-model holds now, so a
        /// replaced collection becomes visible. Errors are logged, not thrown.
        /// </summary>
        public void SetItemSource()
        {
            try
            {
                dataGrid_Price.ItemsSource = viewModel.priceDatas;
                dataGrid_Call.ItemsSource = viewModel.optionDatasCall;
                dataGrid_Put.ItemsSource = viewModel.optionDatasPut;
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void Grid_PreviewMouseLeftButtonDown1(object sender, MouseButtonEventArgs e)
        {
        }

        private void Grid_PreviewMouseLeftButtonDown2(object sender, MouseButtonEventArgs e)
        {
        }

        private void Grid_PreviewMouseLeftButtonDown3(object sender, MouseButtonEventArgs e)
        {
        }

        private void Grid_PreviewMouseLeftButtonDown4(object sender, MouseButtonEventArgs e)
        {
        }

        private void Image_MouseLeftButtonUp1(object sender, MouseButtonEventArgs e)
        {
        }

        private void Image_MouseLeftButtonUp2(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Finds and hooks each grid's ScrollViewer once. On the first load only, it also restores
        /// the saved columns, wires the reorder handlers and builds the context menus. The
        /// ScrollViewer lookup waits for Loaded because it walks the visual tree of the applied
        /// template.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The null checks keep a repeated Loaded from adding the same ScrollViewer to the
            // dictionary twice (which would throw on the duplicate key) and from subscribing to
            // ScrollChanged twice.
            if (scrollViewer_Price == null) //dataGrid_Price 監聽
            {
                scrollViewer_Price = GetScrollViewer(dataGrid_Price);
                // All three viewers share one group key, so a scroll in any of them drives the
                // other two.
                scrollViewers.Add(scrollViewer_Price, "group" + this.GetHashCode());
                scrollViewer_Price.ScrollChanged += scrollViewer_ScrollChanged;
            }
            if (scrollViewer_C == null)
            {
                scrollViewer_C = GetScrollViewer(dataGrid_Call);
                scrollViewers.Add(scrollViewer_C, "group" + this.GetHashCode());
                scrollViewer_C.ScrollChanged += scrollViewer_ScrollChanged;
            }
            if (scrollViewer_P == null)
            {
                scrollViewer_P = GetScrollViewer(dataGrid_Put);
                scrollViewers.Add(scrollViewer_P, "group" + this.GetHashCode());
                scrollViewer_P.ScrollChanged += scrollViewer_ScrollChanged;
            }

            if (isFirstLoad)
            {
                isFirstLoad = false;
                RestoreColumnSetting();

                // With symmetric columns, the put grid starts scrolled to its right end, mirroring
                // the call grid at offset 0.
                if (Common.ColumnSymmetry == "1"&& scrollViewer_P !=null)
                    scrollViewer_P.ScrollToRightEnd();

                // Removing before adding keeps a handler that is already attached from being
                // attached a second time.
                dataGrid_Call.ColumnReordered -= DataGrid_Call_ColumnReordered;
                dataGrid_Put.ColumnReordered -= DataGrid_Put_ColumnReordered;
                dataGrid_Call.ColumnReordered += DataGrid_Call_ColumnReordered;
                dataGrid_Put.ColumnReordered += DataGrid_Put_ColumnReordered;

                // The price grid gets the short menu (GoATM and ColumnSetting); the call and put
                // grids get the full per-contract menu. Each grid receives its own ContextMenu
                // instance.
                this.dataGrid_Price.ContextMenu = CreateContextMenu("PRICE");
                this.dataGrid_Call.ContextMenu = CreateContextMenu("CP");
                this.dataGrid_Put.ContextMenu = CreateContextMenu("CP");
                // On every opening, item visibility is set from isColumnHeader, which the
                // right-button handlers set just before.
                this.dataGrid_Price.ContextMenu.Opened += ContextMenu_Opened;
                this.dataGrid_Call.ContextMenu.Opened += ContextMenu_Opened;
                this.dataGrid_Put.ContextMenu.Opened += ContextMenu_Opened;
            }
        }

        /// <summary>
        /// Shows or hides entries each time a menu opens. Entries tagged GreeksCalc, OrderTicket,
        /// FlashOrderBox, TrendChart, TimeAndSales, CopyRTD, RFQ or GoATM, plus the OpenSeparator,
        /// are collapsed after a header right click and shown after a cell right click.
        /// ColumnSetting is never touched, so a header right click leaves only the column-setting
        /// entry. CopyRTDOne and CopyRTDAll are sub-items of CopyRTD, so they go with it.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = sender as ContextMenu;
            string[] tagNameArr = new string[] { "GreeksCalc", "OrderTicket", "FlashOrderBox", "TrendChart", "TimeAndSales", "OpenSeparator" };
            foreach (object item in cm.Items)
            {
                if (item is MenuItem)
                {
                    MenuItem mi = item as MenuItem;
                    // Tag.ToString() is called on every item, which works because
                    // CreateContextMenu gives a Tag to each item and separator it adds.
                    if (mi.Tag.ToString() == "Open" || tagNameArr.Contains(mi.Tag.ToString())
                        || mi.Tag.ToString() == "CopyRTD" || mi.Tag.ToString() == "RFQ" || mi.Tag.ToString() == "GoATM")
                    {
                   
                        if (isColumnHeader)
                            mi.Visibility = Visibility.Collapsed;
                        else
                            mi.Visibility = Visibility.Visible;
                    }
                }
                else if (item is Separator)
                {
                    Separator sp = item as Separator;
                    if (tagNameArr.Contains(sp.Tag.ToString()))
                    {
                   
                        if (isColumnHeader)
                            sp.Visibility = Visibility.Collapsed;
                        else
                            sp.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fresh menu whose items carry their command name in Tag and send clicks to
        /// item_Click. Type "CP" adds the per-contract block: calculator, widget launchers, a
        /// separator, the RTD copy submenu and RFQ. Every type then ends with GoATM and
        /// ColumnSetting. If an exception occurs, it is logged and the menu built so far is
        /// returned.
        /// </summary>
        private ContextMenu CreateContextMenu(string type)
        {
            ContextMenu contM = new ContextMenu();
            try
            {
                if (type == "CP")
                {
                    MenuItem openM = new MenuItem();
                    openM.Header = Func.GetResource("GreeksCalculator.Title.k00", "期权计算器").ToString();
                    openM.Tag = "GreeksCalc";
                    openM.FontSize = 13;
                    openM.Click += item_Click;          
                    contM.Items.Add(openM);

                    // Master2_DisableWidgetList is a comma-separated list of widget names. A
                    // launcher whose name appears in it is left out of the menu.
                    var disableWidgetList = Func.GetAppGlobalPermanentData("Master2_DisableWidgetList", "", false).Split(',').ToList();

                    if (!disableWidgetList.Contains("OrderTicket"))
                    {
                        MenuItem widgetItem = new MenuItem();
                        // The header text comes from the parent's widget-name map when it has the
                        // key; otherwise the key itself is shown.
                        if (parent.dict_widget_name.ContainsKey("OrderTicket"))
                        {
                            widgetItem.Header = parent.dict_widget_name["OrderTicket"];
                        }
                        else
                        {
                            widgetItem.Header = "OrderTicket";
                        }

                        widgetItem.Tag = "OrderTicket";
                        widgetItem.FontSize = 13;
                        widgetItem.Click += item_Click;
                        contM.Items.Add(widgetItem);
                    }

                    // The disable list is checked under the tag name FlashOrderBox, while the
                    // header lookup uses the key FlashOrderBoxView. TrendChart below follows the
                    // same split between its two names.
                    if (!disableWidgetList.Contains("FlashOrderBox"))
                    {
                        MenuItem widgetItem = new MenuItem();
                        if (parent.dict_widget_name.ContainsKey("FlashOrderBoxView"))
                        {
                            widgetItem.Header = parent.dict_widget_name["FlashOrderBoxView"];
                        }
                        else
                        {
                            widgetItem.Header = "FlashOrderBoxView";
                        }

                        widgetItem.Tag = "FlashOrderBox";
                        widgetItem.FontSize = 13;
                        widgetItem.Click += item_Click;
                        contM.Items.Add(widgetItem);
                    }

                    if (!disableWidgetList.Contains("TrendChart"))
                    {
                        MenuItem widgetItem = new MenuItem();
                        if (parent.dict_widget_name.ContainsKey("TrendChartView"))
                        {
                            widgetItem.Header = parent.dict_widget_name["TrendChartView"];
                        }
                        else
                        {
                            widgetItem.Header = "TrendChartView";
                        }

                        widgetItem.Tag = "TrendChart";
                        widgetItem.FontSize = 13;
                        widgetItem.Click += item_Click;
                        contM.Items.Add(widgetItem);
                    }

                    if (!disableWidgetList.Contains("TimeAndSales"))
                    {
                        MenuItem widgetItem = new MenuItem();
                        widgetItem.Header = Func.GetResource("OptionChains.TimeAndSales", "分时表").ToString();
                        widgetItem.Tag = "TimeAndSales";
                        widgetItem.FontSize = 13;
                        widgetItem.Click += item_Click;
                        contM.Items.Add(widgetItem);
                    }

                    // The OpenSeparator tag lets ContextMenu_Opened hide this separator together
                    // with the launcher entries.
                    Separator openS = new Separator();
                    openS.Tag = "OpenSeparator";
                    contM.Items.Add(openS);

                    // CopyRTD has no Click handler. It only parents the two copy entries below,
                    // which do the work.
                    MenuItem copyRTD = new MenuItem();
                    copyRTD.Header = Func.GetResource("OptionChains.CopyRTD", "复制 RTD 标签").ToString();
                    copyRTD.Tag = "CopyRTD";
                    copyRTD.FontSize = 13;
                    contM.Items.Add(copyRTD);

                    MenuItem copyRTDOne = new MenuItem();
                    copyRTDOne.Header = Func.GetResource("OptionChains.CopyRTDOne", "复制当前合约 RTD 标签").ToString();
                    copyRTDOne.Tag = "CopyRTDOne";
                    copyRTDOne.FontSize = 13;
                    copyRTDOne.Click += item_Click;
                    copyRTD.Items.Add(copyRTDOne);

                    MenuItem copyRTDAll = new MenuItem();
                    copyRTDAll.Header = Func.GetResource("OptionChains.CopyRTDAll", "复制全部合约 RTD 标签").ToString();
                    copyRTDAll.Tag = "CopyRTDAll";
                    copyRTDAll.FontSize = 13;
                    copyRTDAll.Click += item_Click;
                    copyRTD.Items.Add(copyRTDAll);

                    MenuItem rfq = new MenuItem();
                    rfq.Header = Func.GetResource("OptionChains.RFQ", "询价").ToString();
                    rfq.Tag = "RFQ";
                    rfq.FontSize = 13;
                    rfq.Click += item_Click;
                    contM.Items.Add(rfq);
                }

                // GoATM and ColumnSetting are added for every menu type, so the price grid's menu
                // holds just these two.
                MenuItem mi_atm = new MenuItem();
                mi_atm.Header = Func.GetResource("OptionChains.GoATM", "跳至价平").ToString();
                mi_atm.Tag = "GoATM";
                mi_atm.FontSize = 13;
                mi_atm.Click += item_Click;
                contM.Items.Add(mi_atm);

                MenuItem miSetting = new MenuItem();
                miSetting.Header = Func.GetResource("OptionChains.ColumnSetting.0100", "栏位设定").ToString();
                miSetting.Tag = "ColumnSetting";
                miSetting.FontSize = 13;
                miSetting.Click += item_Click;
                contM.Items.Add(miSetting);
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return contM;
        }

        /// <summary>
        /// Runs the command named by the clicked item's Tag. Per-contract commands act on
        /// temp_option_data and do nothing when it is null, as after a right click on a header or
        /// on the price grid. Unknown tags fall to default, and any exception is logged.
        /// </summary>
        void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mi = sender as MenuItem;
                if (mi != null)
                {
                    if (mi.Tag != null)
                    {
                        string user_command = mi.Tag.ToString();
                        switch (user_command)
                        {
                            // RFQ opens a modal window for the row's symbol, so this handler does
                            // not return until that window closes.
                            case "RFQ":
                                if (temp_option_data != null)
                                {
                                    RFQWindowView rfqview = new RFQWindowView(temp_option_data.Symbol, parent);
                                    rfqview.ShowDialog();
                                }
                                break;
                            // OrderTicket, FlashOrderBox, TrendChart and TimeAndSales each publish
                            // the same one-lot OpenWidget request with symbol sync on. They differ
                            // only in the menu-group item passed in Args, and the parent's event
                            // platform factory supplies the channel that receives it.
                            case "OrderTicket":
                                if (temp_option_data != null)
                                {
                                    OpenWidgetEventPlatformArgs args = new OpenWidgetEventPlatformArgs(this);
                                    args.Symbol = temp_option_data.Symbol;
                                    args.Lots = 1;
                                    args.Args = MenuGroupItems.ItemOrder_OrderTicketView;
                                    args.SyncSymbol = true;
                                    args.SetChannel(EventPlatformChannelEnum.OpenWidget);
                                    parent.eventPlatformFactory.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
                                }
                                break;
                            case "FlashOrderBox":
                                if (temp_option_data != null)
                                {
                                    OpenWidgetEventPlatformArgs args = new OpenWidgetEventPlatformArgs(this);
                                    args.Symbol = temp_option_data.Symbol;
                                    args.Lots = 1;
                                    args.Args = MenuGroupItems.ItemOrder_FlashOrders;
                                    args.SyncSymbol = true;
                                    args.SetChannel(EventPlatformChannelEnum.OpenWidget);
                                    parent.eventPlatformFactory.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
                                }
                                break;
                            case "TrendChart":
                                if (temp_option_data != null)
                                {
                                    OpenWidgetEventPlatformArgs args = new OpenWidgetEventPlatformArgs(this);
                                    args.Symbol = temp_option_data.Symbol;
                                    args.Lots = 1;
                                    args.Args = MenuGroupItems.ItemAnalysis_CandlestickChart;
                                    args.SyncSymbol = true;
                                    args.SetChannel(EventPlatformChannelEnum.OpenWidget);
                                    parent.eventPlatformFactory.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
                                }
                                break;
                            // The calculator window is modeless, and a new one is created on every
                            // click.
                            case "GreeksCalc":
                                if (temp_option_data != null)
                                {
                                    GreeksCalculatorWindowView greek_win = new GreeksCalculatorWindowView();
                                    greek_win.SetData(temp_option_data.Symbol);
                                    greek_win.Show();
                                }
                                break;
                            case "TimeAndSales":
                                if (temp_option_data != null)
                                {
                                    OpenWidgetEventPlatformArgs args = new OpenWidgetEventPlatformArgs(this);
                                    args.Symbol = temp_option_data.Symbol;
                                    args.Lots = 1;
                                    args.Args = MenuGroupItems.ItemQuote_TimeAndSales;
                                    args.SyncSymbol = true;
                                    args.SetChannel(EventPlatformChannelEnum.OpenWidget);
                                    parent.eventPlatformFactory.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
                                }
                                break;
                            case "ColumnSetting":
                                ShowSettingWindow();
                                break;
                            // The month comes from the price row when the right click was on the
                            // price grid, otherwise from the option row. With neither, it stays
                            // empty and GoATM does nothing. Passing true recomputes the ATM price
                            // of every shown month before scrolling.
                            case "GoATM":
                                string month = "";
                                if (temp_price_data != null)
                                    month = temp_price_data.Month;
                                else if (temp_option_data != null)
                                    month = temp_option_data.Month;
                                GoATM(month, true);
                                break;
                            // Stores the check state as "1" or "0" on the parent and writes it to
                            // UserSetting.ini under the OptionChains section in UTF-8. It then
                            // rebuilds the price list and recomputes the ATM price for every month
                            // key. This work goes through parent.tQuoteView rather than this
                            // instance.
                            case "ShowSetPRIADJ":
                                if (mi.IsChecked)
                                {
                                    parent.ShowSetPRIADJ = "1";
                                }
                                else
                                {
                                    parent.ShowSetPRIADJ = "0";
                                }

                                string strFileName = Prop.AppRootPath + "UserSetting.ini";
                                TCoreAPI.Util.WriteString("OptionChains", "ShowSetPRIADJ", parent.ShowSetPRIADJ, strFileName, "utf-8");

                                parent.tQuoteView.viewModel.ReSetPriceList();
                                foreach (string month1 in parent.tQuoteView.viewModel.dict_list_price.Keys)
                                {
                                    parent.tQuoteView.viewModel.ReSetATM(month1);
                                }
                                break;
                            // Hands the right-clicked contract's symbol to
                            // RTDService.SetRTDToClipboard.
                            case "CopyRTDOne":
                                if (temp_option_data != null)
                                {
                                    OptionChainsModule.RTDService.SetRTDToClipboard(temp_option_data.Symbol);
                                }
                                break;
                            // Gathers the Symbol of every item in the call collection and passes
                            // them all in one call. Nothing is sent when the collection is empty.
                            case "CopyRTDAll":
                                List<string> symbols = new List<string>();
                                foreach (var item in viewModel.optionDatasCall)
                                {
                                    symbols.Add(item.Symbol);
                                }
                                if (symbols.Count > 0)
                                {
                                    var arr = symbols.ToArray();
                                    OptionChainsModule.RTDService.SetRTDToClipboard(arr);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Scrolls the price grid to the row holding the month's ATM price. An empty month does
        /// nothing. A month with no entry in dict_atm_price gets only the optional recompute. The
        /// match is exact decimal equality on both price and month among non-title rows, and only
        /// the first match is used.
        /// </summary>
        public void GoATM(string month, bool needReSetATM = false)
        {
            if (!string.IsNullOrEmpty(month))
            {
                if (needReSetATM)
                {
                    // The recompute runs for every month in list_show_month, not just the
                    // requested one, and goes through the parent's tQuoteView.
                    foreach (string month1 in viewModel.list_show_month)
                    {
                        parent.tQuoteView.viewModel.ReSetATM(month1);
                    }
                }

                if (viewModel.dict_atm_price.ContainsKey(month))
                {
                    decimal atm_price = viewModel.dict_atm_price[month];
                    // Example: if dict_atm_price holds 25.5 for month m, the loop skips title rows
                    // and stops at the first row whose Price is 25.5 and whose Month is m.
                    foreach (var item in dataGrid_Price.Items)
                    {
                        PriceData price = (PriceData)item;
                        if (!price.IsTitle)
                        {
                            if (price.Price == atm_price && price.Month == month)
                            {
                                // The scroll is queued at ContextIdle so it runs after pending
                                // layout, including rows produced by the ATM recompute, has been
                                // processed.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                {
                                    dataGrid_Price.ScrollToCenterOfView(price);
                                }));
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Receives framework messages and dispatches on the group name. The hash-suffixed names
        /// carry requests addressed to this board; the plain names are broadcast re-sync requests.
        /// Exceptions from any branch are logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OptionChains_SetNeedSetScrollBarVisibility")
                {
                    // Acts only when the parent reports isUnload, in which case the parent is
                    // flagged that its scroll-bar layout needs to be set again.
                    if (parent.isUnload)
                    {
                        parent.needSetScrollBarVisibility = true;
                    }
                }
                else if (Group.ToString() == "OptionChains_SetScrollBarVisibility")
                {

                }
                else if (Group.ToString() == "OptionChains_ChangeColumnShowHide" + this.GetHashCode())
                {
                    // Resets the parent's column-width cache and its total, since they were taken
                    // for the old set of visible columns.
                    parent.dict_col_width.Clear();
                    parent.total_col_width = 0;

                    // MsgData is expected to be the list of column settings. Anything else skips
                    // the visibility change, but the broadcast below still goes out.
                    ObservableCollection<ColumnData> colDatas = MsgData as ObservableCollection<ColumnData>;
                    if (colDatas != null)
                    {
                        ChangeColumnShowHide(colDatas);
                    }

                    // Broadcasting RestoreColumnSetting makes every board reload the values that
                    // ChangeColumnShowHide just saved and recompute its scroll bars.
                    Func.SendMessage(this, MessageType.FormMessage, null, "OptionChains_RestoreColumnSetting");
                }
                else if (Group.ToString() == "OptionChains_ResetToDefault" + this.GetHashCode())
                {
                    //有多個不同的 TQuoteView 都會呼叫，只要處理一次就好

                    lock (parent.ResetToDefaultLockObj)
                    {
                        // The flag is read and cleared inside the parent's lock, so two boards
                        // cannot both pass it. The boards that skip still reach the
                        // settings-window reset below.
                        if (parent.isFirstResetToDefault)
                        {
                            parent.isFirstResetToDefault = false;

                            //恢復預設值
                            string ColumnVisibleCall = Func.GetAppCommonDefaultProperty("OptionChains_ColumnVisibleCall", "").ToString();
                            // Each default property is copied over the live common property. Font
                            // size falls back to "13" and symmetry to "1" when no default value is
                            // returned.
                            string ColumnVisiblePut = Func.GetAppCommonDefaultProperty("OptionChains_ColumnVisiblePut", "").ToString();
                            string ColumnOrderCall = Func.GetAppCommonDefaultProperty("OptionChains_ColumnOrderCall", "").ToString();
                            string ColumnOrderPut = Func.GetAppCommonDefaultProperty("OptionChains_ColumnOrderPut", "").ToString();
                            string ColumnFontSize = Func.GetAppCommonDefaultProperty("OptionChains_ColumnFontSize", "13").ToString();

                            Func.SetAppCommonProperty("OptionChains_ColumnVisibleCall", ColumnVisibleCall);
                            Func.SetAppCommonProperty("OptionChains_ColumnVisiblePut", ColumnVisiblePut);
                            Func.SetAppCommonProperty("OptionChains_ColumnOrderCall", ColumnOrderCall);
                            Func.SetAppCommonProperty("OptionChains_ColumnOrderPut", ColumnOrderPut);
                            Func.SetAppCommonProperty("OptionChains_ColumnFontSize", ColumnFontSize);

                            // Common.ColumnSymmetry is set before RestoreColumnSetting runs, and
                            // it drives both the put-column mirroring and the horizontal scroll
                            // syncing.
                            Common.ColumnSymmetry = Func.GetAppCommonDefaultProperty("OptionChains_ColumnSymmetry", "1").ToString();
                            Func.SetAppCommonProperty("OptionChains_ColumnSymmetry", Common.ColumnSymmetry);
                            RestoreColumnSetting();

                            SetScrollBarVisibility();

                            // After restoring locally, these two broadcasts make every board
                            // reload the defaults and, on an unloaded parent, flag the scroll-bar
                            // recompute.
                            Func.SendMessage(this, MessageType.FormMessage, null, "OptionChains_RestoreColumnSetting");
                            Func.SendMessage(this, MessageType.FormMessage, null, "OptionChains_SetNeedSetScrollBarVisibility");
                        }
                    }

                    // The static settings-window reference is dropped on every reset request,
                    // whether or not this board did the reset, so ShowSettingWindow builds a new
                    // window next time.
                    if (setting_win != null)
                    {
                        setting_win = null;
                    }
                }
                else if (Group.ToString() == "OptionChains_RestoreColumnOrder")
                {
                    // Sent by SaveColumnSetting(true) when the stored values changed. Only the
                    // order is re-applied; visibility and font size are left as they are.
                    RestoreColumnOrder();
                }
                else if (Group.ToString() == "OptionChains_RestoreColumnSetting")
                {
                    // Full reload from the common properties, followed by a queued scroll-bar
                    // recompute, because visibility and font-size changes alter the total column
                    // width.
                    RestoreColumnSetting();
                    SetScrollBarVisibility();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Decides whether the call and put grids need a horizontal scroll bar by measuring the
        /// natural width of the visible call columns. When they fit, it turns every visible column
        /// into a proportional star column so the grids fill their width. The work is queued at
        /// ContextIdle so it runs after pending layout. The delegate logs its own errors, since the
        /// outer try only covers queuing.
        /// </summary>
        public void SetScrollBarVisibility()
        {
            try
            {
                DispatcherPriority dpOld = DispatcherPriority.ContextIdle;

                this.Dispatcher.BeginInvoke(dpOld, new ThreadStart(delegate
                {
                    try
                    {
                        // Setting width 0 and then Auto makes each column be measured again from
                        // its content, so ActualWidth after UpdateLayout is the natural width
                        // rather than a leftover star share.
                        foreach (DataGridTextColumn column in this.dataGrid_Call.Columns)
                        {
                            //把全部先改為自動長度，來計算每個欄位實際大小
                            column.Width = new DataGridLength(0);
                            column.Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                        }

                        foreach (DataGridTextColumn column in this.dataGrid_Put.Columns)
                        {
                            //把全部先改為自動長度，來計算每個欄位實際大小
                            column.Width = new DataGridLength(0);
                            column.Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                        }

                        // UpdateLayout runs the layout pass immediately, so the ActualWidth values
                        // read below are current.
                        this.dataGrid_Call.UpdateLayout();
                        this.dataGrid_Put.UpdateLayout();

                        bool needShowHSB = true;

                        //嘗試計算需要水平捲軸的寬度
                        double total_col_width = 0;
                        // Widths are keyed by header text so the put grid, which has its own
                        // column objects, can take the same proportions. Only the call grid is
                        // measured.
                        var dict_total_width = new Dictionary<string, double>();
                        foreach (DataGridTextColumn column in this.dataGrid_Call.Columns)
                        {
                            if (column.Visibility == Visibility.Visible)
                            {
                                total_col_width += column.ActualWidth;
                                dict_total_width[column.Header.ToString()] = column.ActualWidth;
                            }
                        }

                        Func.SystemLogger(LogStatus.Debug, this, "[SetScrollBarVisibility] total_col_width=" + total_col_width + " dataGrid_Call.ActualWidth=" + dataGrid_Call.ActualWidth);

                        // A margin of 2 units is kept: the columns count as fitting only when
                        // their total is at most the grid width minus 2. Example: widths 60, 40
                        // and 100 sum to 200; a 250-wide grid fits (200 <= 248), while a 190-wide
                        // grid does not (200 > 188).
                        if (total_col_width <= (dataGrid_Call.ActualWidth - 2))
                        {
                            needShowHSB = false;
                        }
                        else
                        {
                            needShowHSB = true;
                        }

                        if (needShowHSB)
                        {
                            // The price grid is switched through the DataGrid property, while call
                            // and put are switched on the ScrollViewers found in Loaded, which are
                            // still null before the first load.
                            dataGrid_Price.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                            if (scrollViewer_C != null)
                            {
                                scrollViewer_C.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                            }
                            if (scrollViewer_P != null)
                            {
                                scrollViewer_P.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                            }
                        }
                        else
                        {
                            dataGrid_Price.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                            if (scrollViewer_C != null)
                            {
                                scrollViewer_C.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                            }
                            if (scrollViewer_P != null)
                            {
                                scrollViewer_P.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                            }

                            //因為是 packed 的模式，實際寬度與設定寬度會跑掉，因此用比例的方式重新設定欄位寬度
                            foreach (DataGridTextColumn column in this.dataGrid_Call.Columns)
                            {
                                // Each visible column's star weight is its measured share of the
                                // total. Continuing the example, 60, 40 and 100 out of 200 become
                                // 0.3*, 0.2* and 0.5*, which fill 75, 50 and 125 of a 250-wide
                                // grid.
                                if (column.Visibility == Visibility.Visible)
                                {
                                    column.Width = new DataGridLength(0);
                                    double w = dict_total_width[column.Header.ToString()] / total_col_width;
                                    column.Width = new DataGridLength(w, DataGridLengthUnitType.Star);
                                }
                            }

                            // Each put column takes the share of the call column with the same
                            // header, and PIV takes CIV's share. A put column whose header has no
                            // recorded share, such as one hidden in the call grid, gets width 0.
                            // With no visible call columns at all, the sum is 0, this branch runs,
                            // and every visible put column ends at width 0.
                            foreach (DataGridTextColumn column in this.dataGrid_Put.Columns)
                            {
                                if (column.Visibility == Visibility.Visible)
                                {
                                    column.Width = new DataGridLength(0);
                                    double w = 0;
                                    if (column.Header.ToString() == "PIV")
                                    {
                                        if(dict_total_width.ContainsKey("CIV"))
                                            w = dict_total_width["CIV"] / total_col_width;
                                    }
                                    else
                                    {
                                        if (dict_total_width.ContainsKey(column.Header.ToString()))
                                            w = dict_total_width[column.Header.ToString()] / total_col_width;
                                    }
                                    if (w > 0)
                                    {
                                        column.Width = new DataGridLength(w, DataGridLengthUnitType.Star);
                                    }
                                    else
                                    {
                                        column.Width = new DataGridLength(0);
                                    }
                                }
                            }

                            this.dataGrid_Call.UpdateLayout();
                            this.dataGrid_Put.UpdateLayout();
                        }

                        // Once layout settles, the call grid returns to its left edge. The put
                        // grid goes to its right end when symmetric and to its left end otherwise,
                        // so it mirrors the call grid in symmetric mode.
                        myGrid.UpdateLayout();

                        if (scrollViewer_C != null)
                        {
                            scrollViewer_C.ScrollToHorizontalOffset(0);
                        }

                        if (Common.ColumnSymmetry == "1")
                        {
                            if (scrollViewer_C != null && scrollViewer_P != null)
                                scrollViewer_P.ScrollToRightEnd();
                        }
                        else
                        {
                            if (scrollViewer_C != null && scrollViewer_P != null)
                                scrollViewer_P.ScrollToLeftEnd();
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Re-runs the scroll-bar layout only when the call grid's width has really changed. While
        /// the left button is held, as during a drag resize, it just sets
        /// needDoSizeChangedAfterMouseUp and returns, leaving the recompute to whoever checks that
        /// flag.
        /// </summary>
        public void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                needDoSizeChangedAfterMouseUp = true;
                return;
            }

            needDoSizeChangedAfterMouseUp = false;

            // Queued at ApplicationIdle so ActualWidth reflects the finished layout. Example: with
            // width_old at 0, a width of 800 is only recorded; a later 800 does nothing; 900 is
            // recorded and triggers SetScrollBarVisibility.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate
            {
                try
                {
                    if (width_old == 0)
                    {
                        width_old = dataGrid_Call.ActualWidth;
                    }
                    else if (width_old != dataGrid_Call.ActualWidth)
                    {
                        width_old = dataGrid_Call.ActualWidth;
                        SetScrollBarVisibility();
                    }
                }
                catch (Exception ex)
                {
                    commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// A double click on a price row scrolls to that row's month ATM row without recomputing
        /// ATM prices. Double clicks on a header or outside any cell do nothing.
        /// </summary>
        private void dataGrid_Price_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Walks up the visual tree from the clicked element until it reaches the enclosing
                // cell or column header, or null when the click was outside both.
                DependencyObject obj = (DependencyObject)e.OriginalSource;
                while (obj != null && !(obj is DataGridCell) && !(obj is DataGridColumnHeader))
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }

                if (obj == null)
                    return;

                if (obj is DataGridCell)
                {
                    while (obj != null && !(obj is DataGridRow))
                    {
                        obj = VisualTreeHelper.GetParent(obj);
                    }

                    DataGridRow row = obj as DataGridRow;
                    if (row != null)
                    {
                        // The index comes from the row container rather than SelectedIndex, which
                        // the price grid always clears.
                        int rowIndex = FindRowIndex(row);

                        PriceData rowObj = dataGrid_Price.Items[rowIndex] as PriceData;
                        if (rowObj != null)
                        {
                            GoATM(rowObj.Month);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A double click on a call header opens the column-setting window. On a cell of the
        /// selected row, it requests the configured order box (parent.gobalSetting.OrderBoxType)
        /// for that contract, one lot, without symbol sync. Cells in the column whose header equals
        /// resource OptionChains.column.61 open nothing.
        /// </summary>
        private void dataGrid_Call_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject obj = (DependencyObject)e.OriginalSource;
                bool isDataGridColumnHeader = false;
                while (obj != null && (!(obj is DataGridCell) && !(obj is DataGridColumnHeader)))
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }
                if (obj != null && obj is DataGridColumnHeader)
                {
                    ShowSettingWindow();
                    isDataGridColumnHeader = true;
                }

                if (!isDataGridColumnHeader && obj != null)
                {
                    bool isSymbol = false;
                    // The row comes from SelectedIndex and SelectedItem, which the first click of
                    // the double click has already set.
                    int rowIndex = dataGrid_Call.SelectedIndex;
                    string price = "";
                    OptionData rowObj = null;
                    DataGridCellInfo cs = dataGrid_Call.CurrentCell;
                    if (dataGrid_Call.CurrentCell.Column != null)
                    {
                        if (dataGrid_Call.CurrentCell.Column.Header.ToString().IndexOf("价") > -1)
                        {
                            DataGridBoundColumn column = cs.Column as DataGridBoundColumn;
                            if (column != null)
                            {
                                FrameworkElement element = new FrameworkElement() { DataContext = cs.Item };
                                BindingOperations.SetBinding(element, FrameworkElement.TagProperty, column.Binding);
                                price = element.Tag.ToString();
                                if (!double.TryParse(price, out var _))
                                    price = "";
                            }
                            if (string.IsNullOrWhiteSpace(price))
                                isSymbol = true;
                        }
                    }
                    if (rowIndex >= 0)
                    {
                        rowObj = dataGrid_Call.SelectedItem as OptionData;
                        if (isSymbol)
                            price = rowObj.MidPrice;
                    }

                    // This header check returns before any widget request is published.
                    if (dataGrid_Call.CurrentCell.Column != null)
                        if (dataGrid_Call.CurrentCell.Column.Header.ToString() == Func.GetResource("OptionChains.column.61", "").ToString())
                            return;

                    if (rowObj != null)
                    {
                        OpenWidgetEventPlatformArgs args = new OpenWidgetEventPlatformArgs(this);
                        args.Symbol = rowObj.Symbol;
                        args.Lots = 1;
                        args.Args = parent.gobalSetting.OrderBoxType;
                        args.SyncSymbol = false;
                        args.SetChannel(EventPlatformChannelEnum.OpenWidget);
                        parent.eventPlatformFactory.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same behaviour as the call grid's double click, applied to the put grid.
        /// </summary>
        private void dataGrid_Put_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject obj = (DependencyObject)e.OriginalSource;
                bool isDataGridColumnHeader = false;
                while (obj != null && (!(obj is DataGridCell) && !(obj is DataGridColumnHeader)))
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }
                if (obj != null && obj is DataGridColumnHeader)
                {
                    ShowSettingWindow();
                    isDataGridColumnHeader = true;
                }

                if (!isDataGridColumnHeader && obj != null)
                {
                    bool isSymbol = false;
                    int rowIndex = dataGrid_Put.SelectedIndex;
                    DataGridCellInfo cs = dataGrid_Put.CurrentCell;
                    string price = "";
                    OptionData rowObj = null;
                    if (dataGrid_Put.CurrentCell.Column != null && dataGrid_Put.CurrentCell.Column.Header.ToString().IndexOf("价") > -1)
                    {
                        DataGridBoundColumn column = cs.Column as DataGridBoundColumn;
                        if (column != null)
                        {
                            FrameworkElement element = new FrameworkElement() { DataContext = cs.Item };
                            BindingOperations.SetBinding(element, FrameworkElement.TagProperty, column.Binding);
                            price = element.Tag.ToString();
                            if (!double.TryParse(price, out var _))
                                price = "";
                        }
                        if (string.IsNullOrWhiteSpace(price))
                            isSymbol = true;
                    }
                    else
                    {
                        isSymbol = true;
                    }
                    if (rowIndex >= 0)
                    {
                        rowObj = dataGrid_Put.SelectedItem as OptionData;
                        if (isSymbol)
                            price = rowObj.MidPrice;
                    }

                    if (dataGrid_Put.CurrentCell.Column != null)
                        if (dataGrid_Put.CurrentCell.Column.Header.ToString() == Func.GetResource("OptionChains.column.61", "").ToString())
                            return;

                    if (rowObj != null)
                    {
                        OpenWidgetEventPlatformArgs args = new OpenWidgetEventPlatformArgs(this);
                        args.Symbol = rowObj.Symbol;
                        args.Lots = 1;
                        args.Args = parent.gobalSetting.OrderBoxType;
                        args.SyncSymbol = false;
                        args.SetChannel(EventPlatformChannelEnum.OpenWidget);
                        parent.eventPlatformFactory.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
                    }
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the column-setting dialog modally, owned by the window that hosts the parent view.
        /// The window object is static and shared by all boards: a loaded one is reused and
        /// re-pointed to this board; otherwise a new one is created for it.
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                if (setting_win == null || !setting_win.IsLoaded)
                {
                    setting_win = new ColumnSettingWindowView(this);
                }
                else
                {
                    setting_win.parent = this;
                }

                Window owner = Window.GetWindow(parent);
                setting_win.Owner = owner;
                setting_win.ShowDialog();
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies visibility choices from a settings list to both grids, mirrors the call order
        /// onto the put grid and saves. It then either recomputes the scroll-bar layout or flags
        /// the parent to do it. Each ColumnData entry sets the call column from its Call flag and
        /// the put column from its Put flag. One entry named "CIV/PIV" governs both the CIV and PIV
        /// columns. Columns with no matching entry keep their current visibility.
        /// </summary>
        private void ChangeColumnShowHide(ObservableCollection<ColumnData> colDatas)
        {
            try
            {
                int countC = 0, countP = 0;
                // For each column the first matching entry wins, because the inner loop breaks on
                // it.
                foreach (DataGridTextColumn column in this.dataGrid_Call.Columns)
                {
                    foreach (ColumnData colD in colDatas)
                    {
                        if (colD.Name == "CIV/PIV")
                        {
                            if (column.Header.ToString() == "CIV" || column.Header.ToString() == "PIV")
                            {
                                if (colD.Call)
                                    countC++;

                                column.Visibility = colD.Call ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                        else
                        {
                            if (column.Header.ToString() == colD.Name)
                            {
                                if (colD.Call)
                                    countC++;

                                column.Visibility = colD.Call ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                }

                foreach (DataGridTextColumn column in this.dataGrid_Put.Columns)
                {
                    foreach (ColumnData colD in colDatas)
                    {
                        if (colD.Name == "CIV/PIV")
                        {
                            if (column.Header.ToString() == "CIV" || column.Header.ToString() == "PIV")
                            {
                                if (colD.Put)
                                    countP++;

                                column.Visibility = colD.Put ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                        else
                        {
                            if (column.Header.ToString() == colD.Name)
                            {
                                if (colD.Put)
                                    countP++;

                                column.Visibility = colD.Put ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }

                    }
                }

                // SetColumnOrderFromCall saves with saveAnyway true, so visibility and order are
                // written here whatever this board's list position. The plain SaveColumnSetting
                // call after it writes only from the first board.
                dataGrid_Call.ColumnReordered -= DataGrid_Call_ColumnReordered;
                dataGrid_Put.ColumnReordered -= DataGrid_Put_ColumnReordered;
                SetColumnOrderFromCall();
                dataGrid_Call.ColumnReordered += DataGrid_Call_ColumnReordered;
                dataGrid_Put.ColumnReordered += DataGrid_Put_ColumnReordered;
                SaveColumnSetting();

                // 全部的TQuoteView表格欄位更新
                Func.SendMessage(this, MessageType.FormMessage, null, "OptionChains_SetNeedSetScrollBarVisibility");
                // When the parent reports isUnload, the recompute is left to the parent's flag;
                // otherwise it is queued now.
                if (parent.isUnload)
                {
                    parent.needSetScrollBarVisibility = true;
                }
                else
                {
                    SetScrollBarVisibility();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rearranges the put grid to match the call grid's display order, then saves. Put column
        /// n-1-k is treated as the counterpart of call column k. iCallOrderArr[d] is the index of
        /// the call column shown at display position d. With symmetry "1", the counterpart is
        /// placed at n-1-d, giving a mirror image; otherwise it is placed at d, giving the same
        /// left-to-right order.
        /// </summary>
        private void SetColumnOrderFromCall(bool doSave = true)
        {
            try
            {
                string callOrder = "";
                // Display indices are collected one per column in definition order. WPF keeps them
                // a permutation of 0..n-1, so every slot of the inverse array below gets filled.
                foreach (DataGridTextColumn col in this.dataGrid_Call.Columns)
                {
                    if (callOrder.Length > 0)
                        callOrder += ",";
                    callOrder += col.DisplayIndex;
                }

                if (callOrder != "")
                {
                    string[] strCallOrder = callOrder.Split(',');
                    int[] iCallOrderArr = new int[strCallOrder.Length];
                    // Example with three columns whose DisplayIndex values are 0, 2, 1: the
                    // inverse is [0, 2, 1]. In symmetric mode, put columns 2, 0 and 1 get display
                    // 2, 1 and 0, so the put grid reads 1, 0, 2 from left to right. That is the
                    // reverse of the counterparts 2, 0, 1 of the call order 0, 2, 1.
                    for (int i = 0; i < strCallOrder.Length; i++)
                    {
                        iCallOrderArr[int.Parse(strCallOrder[i])] = i;
                    }

                    if (Common.ColumnSymmetry == "1")
                    {
                        for (int i = 0; i < iCallOrderArr.Length; i++)
                        {
                            dataGrid_Put.Columns[iCallOrderArr.Length - 1 - iCallOrderArr[i]].DisplayIndex = iCallOrderArr.Length - 1 - i;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < iCallOrderArr.Length; i++)
                        {
                            dataGrid_Put.Columns[iCallOrderArr.Length - 1 - iCallOrderArr[i]].DisplayIndex = i;
                        }
                    }

                    // Every caller here leaves doSave true. Saving with saveAnyway lets even a
                    // non-first board write the new order and broadcast it when it changed.
                    if (doSave)
                        SaveColumnSetting(true);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Inverse of SetColumnOrderFromCall: reads the put grid's display order, places the
        /// counterpart call columns with the same mirrored or direct mapping, and always saves with
        /// saveAnyway.
        /// </summary>
        private void SetColumnOrderFromPut()
        {
            try
            {
                string putOrder = "";
                foreach (DataGridTextColumn col in this.dataGrid_Put.Columns)
                {
                    if (putOrder.Length > 0)
                        putOrder += ",";
                    putOrder += col.DisplayIndex;
                }

                if (putOrder != "")
                {
                    string[] strPutOrder = putOrder.Split(',');
                    int[] iPutOrderArr = new int[strPutOrder.Length];
                    for (int i = 0; i < strPutOrder.Length; i++)
                    {
                        iPutOrderArr[int.Parse(strPutOrder[i])] = i;
                    }

                    if (Common.ColumnSymmetry == "1")
                    {
                        for (int i = 0; i < iPutOrderArr.Length; i++)
                        {
                            dataGrid_Call.Columns[iPutOrderArr.Length - 1 - iPutOrderArr[i]].DisplayIndex = iPutOrderArr.Length - 1 - i;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < iPutOrderArr.Length; i++)
                        {
                            dataGrid_Call.Columns[iPutOrderArr.Length - 1 - iPutOrderArr[i]].DisplayIndex = i;
                        }
                    }

                    SaveColumnSetting(true);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes this board's visibility, column order, font size and symmetry to the shared
        /// common properties, each only when its stored value differs. Without saveAnyway, only the
        /// board at index 0 of all_TQuoteView writes. With saveAnyway and at least one change,
        /// RestoreColumnOrder is broadcast so the other boards adopt the new order.
        /// </summary>
        private void SaveColumnSetting(bool saveAnyway = false)
        {
            try
            {
                //第一個TQuoteView資料才能寫入表格
                if (!saveAnyway && all_TQuoteView.IndexOf(this) != 0)
                {
                    return;
                }

                // Both lists follow definition order, not display order: entry i is column i's
                // visibility (1 or 0) or its DisplayIndex. Example: three call columns, with the
                // second hidden and all shown in reverse, give visible "1,0,1" and order "2,1,0".
                List<int> visbleC = new List<int>();
                List<int> indexC = new List<int>();
                foreach (DataGridTextColumn column in this.dataGrid_Call.Columns)
                {
                    visbleC.Add(column.Visibility == System.Windows.Visibility.Visible ? 1 : 0);
                    indexC.Add(column.DisplayIndex);
                }
                List<int> visbleP = new List<int>();
                List<int> indexP = new List<int>();
                foreach (DataGridTextColumn column in this.dataGrid_Put.Columns)
                {
                    visbleP.Add(column.Visibility == System.Windows.Visibility.Visible ? 1 : 0);
                    indexP.Add(column.DisplayIndex);
                }

                // Only the call grid's font size is stored. RestoreColumnSetting parses it as an
                // integer and applies it to all three grids.
                string callfontsize = dataGrid_Call.FontSize.ToString();

                try
                {
                    string visibleC = string.Join(",", visbleC.ToArray());
                    string visibleP = string.Join(",", visbleP.ToArray());
                    string orderC = string.Join(",", indexC.ToArray());
                    string orderP = string.Join(",", indexP.ToArray());

                    bool hasChanged = false;
                    if (Func.GetAppCommonProperty("OptionChains_ColumnVisibleCall", "").ToString() != visibleC)
                    {
                        hasChanged = true;
                        Func.SetAppCommonProperty("OptionChains_ColumnVisibleCall", visibleC);
                    }
                    if (Func.GetAppCommonProperty("OptionChains_ColumnVisiblePut", "").ToString() != visibleP)
                    {
                        hasChanged = true;
                        Func.SetAppCommonProperty("OptionChains_ColumnVisiblePut", visibleP);
                    }
                    if (Func.GetAppCommonProperty("OptionChains_ColumnOrderCall", "").ToString() != orderC)
                    {
                        hasChanged = true;
                        Func.SetAppCommonProperty("OptionChains_ColumnOrderCall", orderC);
                    }
                    if (Func.GetAppCommonProperty("OptionChains_ColumnOrderPut", "").ToString() != orderP)
                    {
                        hasChanged = true;
                        Func.SetAppCommonProperty("OptionChains_ColumnOrderPut", orderP);
                    }
                    if (Func.GetAppCommonProperty("OptionChains_ColumnFontSize", "").ToString() != callfontsize)
                    {
                        hasChanged = true;
                        Func.SetAppCommonProperty("OptionChains_ColumnFontSize", callfontsize);
                    }

                    // The symmetry flag is compared with Common.ColumnSymmetry and written from
                    // it, so it counts toward hasChanged like the column values.
                    if (Func.GetAppCommonProperty("OptionChains_ColumnSymmetry", "").ToString() != Common.ColumnSymmetry)
                    {
                        hasChanged = true;
                        Func.SetAppCommonProperty("OptionChains_ColumnSymmetry", Common.ColumnSymmetry);
                    }

                    if (saveAnyway && hasChanged)
                    {
                        Func.SendMessage(this, MessageType.FormMessage, null, "OptionChains_RestoreColumnOrder");
                    }
                }
                catch (Exception ex)
                {
                    commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Re-applies only the saved column order to both grids, with the reorder handlers detached
        /// so the changes are neither mirrored back nor saved again. An empty saved string leaves
        /// that grid's order unchanged.
        /// </summary>
        private void RestoreColumnOrder()
        {
            dataGrid_Call.ColumnReordered -= DataGrid_Call_ColumnReordered;
            dataGrid_Put.ColumnReordered -= DataGrid_Put_ColumnReordered;

            string ColumnOrderCall = Func.GetAppCommonProperty("OptionChains_ColumnOrderCall", "").ToString();
            string ColumnOrderPut = Func.GetAppCommonProperty("OptionChains_ColumnOrderPut", "").ToString();

            if (ColumnOrderCall != "")
            {
                // The saved string lists each column's DisplayIndex in definition order. order
                // inverts it to give the column at each display slot, and slots are filled from 0
                // upward. Example: "2,1,0" gives order [2, 1, 0], so column 2 goes first and
                // column 0 last.
                string[] str = ColumnOrderCall.Split(',');
                int[] order = new int[str.Length];
                for (int i = 0; i < str.Length; i++)
                {
                    order[int.Parse(str[i])] = i;
                }
                for (int i = 0; i < order.Length; i++)
                {
                    dataGrid_Call.Columns[order[i]].DisplayIndex = i;
                }
            }

            if (ColumnOrderPut != "")
            {
                string[] str = ColumnOrderPut.Split(',');
                int[] order = new int[str.Length];
                for (int i = 0; i < str.Length; i++)
                {
                    order[int.Parse(str[i])] = i;
                }
                for (int i = 0; i < order.Length; i++)
                {
                    dataGrid_Put.Columns[order[i]].DisplayIndex = i;
                }
            }

            dataGrid_Call.ColumnReordered += DataGrid_Call_ColumnReordered;
            dataGrid_Put.ColumnReordered += DataGrid_Put_ColumnReordered;
        }

        /// <summary>
        /// Loads symmetry, visibility, order and font size from the common properties and applies
        /// them to this board. Visibility and order strings saved before columns were added are
        /// padded so the new columns start hidden. Order is applied with the reorder handlers
        /// detached. Font size goes to the grids and to the button heights of the rows in the
        /// shared Common collections.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                // Symmetry defaults to "1" when nothing is stored. The static Common value set
                // here is what the scroll and mirroring code reads.
                Common.ColumnSymmetry = Func.GetAppCommonProperty("OptionChains_ColumnSymmetry", "1").ToString();
                string ColumnVisibleCall = Func.GetAppCommonProperty("OptionChains_ColumnVisibleCall", "").ToString();
                string ColumnVisiblePut = Func.GetAppCommonProperty("OptionChains_ColumnVisiblePut", "").ToString();
                string ColumnOrderCall = Func.GetAppCommonProperty("OptionChains_ColumnOrderCall", "").ToString();
                string ColumnOrderPut = Func.GetAppCommonProperty("OptionChains_ColumnOrderPut", "").ToString();
                // The font size comes from the common store, like the other settings.
                string ColumnFontSize = Func.GetAppCommonProperty("OptionChains_ColumnFontSize", "13").ToString();

                if (ColumnVisibleCall != "")
                {
                    string[] arrColumnVisible = ColumnVisibleCall.Split(',');
                    List<string> list_col_visible_call = new List<string>(arrColumnVisible);
                    // Call-grid padding: for each missing column, a hidden entry is appended and
                    // the next display index is added to the end of the order. Example: three
                    // saved entries on a five-column grid append "0","0" and ",3",",4", so columns
                    // 3 and 4 are hidden and placed last.
                    if (list_col_visible_call.Count < dataGrid_Call.Columns.Count)
                    {
                        for (int i = 1; i <= (dataGrid_Call.Columns.Count - arrColumnVisible.Length); i++)
                        {
                            list_col_visible_call.Add("0");
                            ColumnOrderCall += ("," + (arrColumnVisible.Length - 1 + i));
                        }
                    }
                    foreach (DataGridTextColumn column in this.dataGrid_Call.Columns)
                    {
                        int index = this.dataGrid_Call.Columns.IndexOf(column);
                        if (list_col_visible_call.Count > index)
                        {
                            // An entry of "0" collapses the column; any other value shows it.
                            column.Visibility = list_col_visible_call[index] == "0" ? Visibility.Collapsed : Visibility.Visible;
                        }
                    }
                }

                if (ColumnVisiblePut != "")
                {
                    string[] arrColumnVisible = ColumnVisiblePut.Split(',');
                    List<string> list_col_visible_put = new List<string>(arrColumnVisible);
                    // Put-grid padding works from the front, in line with the mirrored column
                    // mapping: hidden entries are inserted at index 0 and display indices are
                    // prepended. With three saved entries and five columns, the order gains "4,3,"
                    // at the front, so the two new front columns take the last display slots.
                    if (list_col_visible_put.Count < dataGrid_Put.Columns.Count)
                    {
                        for (int i = 1; i <= (dataGrid_Put.Columns.Count - arrColumnVisible.Length); i++)
                        {
                            list_col_visible_put.Insert(0, "0");
                            ColumnOrderPut = (arrColumnVisible.Length - 1 + i) + "," + ColumnOrderPut;
                        }
                    }
                    foreach (DataGridTextColumn column in this.dataGrid_Put.Columns)
                    {
                        int index = this.dataGrid_Put.Columns.IndexOf(column);
                        if (list_col_visible_put.Count > index)
                        {
                            column.Visibility = list_col_visible_put[index] == "0" ? Visibility.Collapsed : Visibility.Visible;
                        }
                    }
                }

                // Handlers are detached so the DisplayIndex changes below cannot run the
                // mirror-and-save handlers.
                dataGrid_Call.ColumnReordered -= DataGrid_Call_ColumnReordered;
                dataGrid_Put.ColumnReordered -= DataGrid_Put_ColumnReordered;

                if (ColumnOrderCall != "")
                {
                    string[] str = ColumnOrderCall.Split(',');
                    int[] order = new int[str.Length];
                    for (int i = 0; i < str.Length; i++)
                    {
                        order[int.Parse(str[i])] = i;
                    }
                    for (int i = 0; i < order.Length; i++)
                    {
                        dataGrid_Call.Columns[order[i]].DisplayIndex = i;
                    }
                }

                if (ColumnOrderPut != "")
                {
                    string[] str = ColumnOrderPut.Split(',');
                    int[] order = new int[str.Length];
                    for (int i = 0; i < str.Length; i++)
                    {
                        order[int.Parse(str[i])] = i;
                    }
                    for (int i = 0; i < order.Length; i++)
                    {
                        dataGrid_Put.Columns[order[i]].DisplayIndex = i;
                    }
                }

                dataGrid_Call.ColumnReordered += DataGrid_Call_ColumnReordered;
                dataGrid_Put.ColumnReordered += DataGrid_Put_ColumnReordered;

                if (ColumnFontSize != "")
                {
                    // Parsed as an integer with a floor of 11: a stored "9" becomes 11, and "14"
                    // stays 14.
                    Common.fontsize = int.Parse(ColumnFontSize);
                    if (Common.fontsize < 11)
                        Common.fontsize = 11;

                    dataGrid_Price.FontSize = Common.fontsize;
                    dataGrid_Call.FontSize = Common.fontsize;
                    dataGrid_Put.FontSize = Common.fontsize;

                    // The same size is pushed into the height properties of the rows in
                    // Common.priceDatas, Common.optionDatasCall and Common.optionDatasPut.
                    foreach (PriceData pd in Common.priceDatas)
                    {
                        pd.TechButtonHeight = Common.fontsize;
                    }

                    foreach (OptionData od in Common.optionDatasCall)
                    {
                        od.BidAskButtonMaxHeight = Common.fontsize;
                    }
                    foreach (OptionData od in Common.optionDatasPut)
                    {
                        od.BidAskButtonMaxHeight = Common.fontsize;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Ignores ScrollChanged events raised only by extent or viewport changes, which carry zero
        /// offset change, and syncs the other viewers when an offset moved. Only the call viewer
        /// refreshes the fixed month titles, since UpdateFixedMonthTitle reads that viewer's
        /// offset.
        /// </summary>
        private void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                if (e.VerticalChange != 0 || e.HorizontalChange != 0)
                {
                    ScrollViewer changedScrollViewer = sender as ScrollViewer;
                    Scroll(changedScrollViewer);

                    if (sender == scrollViewer_C)
                    {
                        UpdateFixedMonthTitle();
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the three fixed month-header grids from the title rows that have scrolled above
        /// the top. The call viewer's vertical offset is used as a row index, and each title added
        /// raises the threshold by one as the fixed header gains a row. Example: offset 10 and
        /// titles at rows 0, 5, 11 and 30 add 0 (0 &lt; 10), 5 (5 &lt; 11) and 11 (11 &lt; 12), but
        /// not 30 (30 &lt; 13 fails).
        /// </summary>
        private void UpdateFixedMonthTitle()
        {
            dataGrid_Call_month.Items.Clear();
            dataGrid_Price_month.Items.Clear();
            dataGrid_Put_month.Items.Clear();
            int first = (int)scrollViewer_C.VerticalOffset;
            foreach (OptionData month in viewModel.dict_optionDataC_title.Values)
            {
                int index = dataGrid_Call.Items.IndexOf(month);
                if ((first + dataGrid_Call_month.Items.Count) > index)
                    dataGrid_Call_month.Items.Add(month);
            }
            // The same call-grid offset is used for the price and put titles because Scroll keeps
            // all three grids vertically aligned.
            foreach (PriceData month in viewModel.dict_priceData_title.Values)
            {
                int index = dataGrid_Price.Items.IndexOf(month);
                if ((first + dataGrid_Price_month.Items.Count) > index)
                    dataGrid_Price_month.Items.Add(month);
            }
            foreach (OptionData month in viewModel.dict_optionDataP_title.Values)
            {
                int index = dataGrid_Put.Items.IndexOf(month);
                if ((first + dataGrid_Put_month.Items.Count) > index)
                    dataGrid_Put_month.Items.Add(month);
            }
        }

        /// <summary>
        /// Moves every other viewer in the changed viewer's group to match it. Vertical offsets are
        /// copied unchanged. Horizontally, with symmetry "1" the position is mirrored as a fraction
        /// of scrollable width; otherwise the absolute offset is copied to viewers that can scroll.
        /// Each target moves only when it differs, which ends the chain of ScrollChanged events
        /// that these moves raise in turn.
        /// </summary>
        private void Scroll(ScrollViewer changedScrollViewer)
        {
            try
            {
                // The lookup throws for a viewer that Loaded did not register, and the catch below
                // logs it.
                string group = scrollViewers[changedScrollViewer];

                // 먼저 수직 및 수평스크롤 위치를 업데이트
                verticalScrollOffsets[group] = changedScrollViewer.VerticalOffset;
                horizontalScrollOffsets[group] = changedScrollViewer.HorizontalOffset;

                foreach (var kv in scrollViewers.Where(s =>
                {
                    return s.Value == group && !ReferenceEquals(s.Key, changedScrollViewer);
                }))
                {
                    if (kv.Key.VerticalOffset != changedScrollViewer.VerticalOffset)
                        kv.Key.ScrollToVerticalOffset(changedScrollViewer.VerticalOffset);
                    if (Common.ColumnSymmetry == "1")
                    {
                        // A source or target that cannot scroll horizontally (ScrollableWidth 0)
                        // is skipped, because dividing by it gives NaN.
                        if (kv.Key.ScrollableWidth != 0 && changedScrollViewer.ScrollableWidth != 0)
                        {
                            // Example: a source with scrollable width 200 at offset 50 gives rate
                            // 0.25. A target with scrollable width 300 goes to 300 - 75 = 225,
                            // whose remaining fraction (300 - 225) / 300 is also 0.25, so the
                            // follow-up event moves nothing.
                            double rate = changedScrollViewer.HorizontalOffset / changedScrollViewer.ScrollableWidth ;
                            if (((kv.Key.ScrollableWidth - kv.Key.HorizontalOffset) / kv.Key.ScrollableWidth) != rate)
                                kv.Key.ScrollToHorizontalOffset(kv.Key.ScrollableWidth - (kv.Key.ScrollableWidth * rate));
                        }
                    }
                    else
                    {
                        if (kv.Key.ScrollableWidth != 0 && kv.Key.HorizontalOffset != changedScrollViewer.HorizontalOffset)
                            kv.Key.ScrollToHorizontalOffset(changedScrollViewer.HorizontalOffset);
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        public void ChangeShowStrike()
        {
            viewModel.ChangeShowStrike();
        }

        /// <summary>
        /// Unsubscribes every symbol of the view-model, unless this board is collapsed, in which
        /// case nothing happens.
        /// </summary>
        public void ClearData()
        {
            if (isCollpased)
                return;

            viewModel.UnSubAllSymbol();
        }


        public void HideMonth(string month)
        {
        }


        /// <summary>
        /// The border's Tag holds the month, which is passed to the view-model's ShowHideMonth.
        /// Borders without a Tag do nothing.
        /// </summary>
        private void border_month_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            if (border.Tag != null)
            {
                string month = border.Tag.ToString();
                viewModel.ShowHideMonth(month);
            }
        }

        /// <summary>
        /// Scrolls to the clicked month's ATM row, then chooses between showing and hiding by the
        /// month's place in the fixed price header. If the month is the last title pinned there,
        /// ShowHideMonth is called directly. Otherwise, including when the month is not pinned at
        /// all, the month is shown if list_show_month lacks it, and GoATM runs again once layout
        /// settles. The pinned titles are rebuilt afterwards at ContextIdle.
        /// </summary>
        private void border_month_MouseLeftButtonUp2(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            if (border.Tag != null)
            {
                string month = border.Tag.ToString();
                GoATM(month);

                bool isNeedShowMonth = true;
                foreach (var item in dataGrid_Price_month.Items)
                {
                    PriceData price_pre = (PriceData)item;

                    // Only the first pinned row with this month is considered: if it is not the
                    // last row the month stays shown, and if it is the last row the month goes to
                    // ShowHideMonth.
                    if (price_pre.Month == month)
                    {
                        if (dataGrid_Price_month.Items.IndexOf(price_pre) != (dataGrid_Price_month.Items.Count - 1))
                        {
                            break;
                        }
                        else
                        {
                            isNeedShowMonth = false;
                            break;
                        }
                    }
                }

                if (isNeedShowMonth)
                {
                    if (!viewModel.list_show_month.Contains(month))
                    {
                        viewModel.ShowHideMonth(month);
                    }

                    // The second GoATM is queued so it runs after newly shown rows are in the
                    // price grid; the first call finds no matching row for a month whose rows were
                    // not yet present.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        GoATM(month);
                    }));
                }
                else
                {
                    viewModel.ShowHideMonth(month);
                }

                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    UpdateFixedMonthTitle();
                }));
            }
        }

        public void ChangeDataGridHeight()
        {
        }

        /// <summary>
        /// Releases the board: its message registrations, view-model service events, symbol
        /// subscriptions and its entry in the static list. After that, the next board in
        /// construction order becomes the one whose plain SaveColumnSetting calls write.
        /// </summary>
        public void Dispose()
        {
            Func.UnRegisterAllMessage(this);
            viewModel.UnSetServiceEvents();
            viewModel.UnSubAllSymbol();
            all_TQuoteView.Remove(this);
        }

        /// <summary>
        /// Copy of the view-model's subscribed symbols, taken by UnSubAll and restored by SubAll.
        /// </summary>
        private List<string> list_sub_symbols = new List<string>();
        /// <summary>
        /// Every constructed, not yet disposed board, in construction order. Index 0 is the only
        /// board whose SaveColumnSetting writes without saveAnyway.
        /// </summary>
        private static List<TQuoteView> all_TQuoteView = new List<TQuoteView>();
        /// <summary>
        /// Column-setting window shared by every board. ShowSettingWindow reuses it while it is
        /// loaded, and any reset request sets it to null.
        /// </summary>
        public static ColumnSettingWindowView setting_win = null;
        /// <summary>
        /// Takes a copy of the subscribed symbols into a new list before unsubscribing, so SubAll
        /// can restore them. A collapsed board does nothing, and its flag stays as it was.
        /// </summary>
        public void UnSubAll()
        {
            if (isCollpased)
                return;

            isUnSubAll = true;
            list_sub_symbols = viewModel.list_sub_symbols.ToList();
            viewModel.UnSubAllSymbol();
        }

        /// <summary>
        /// Set by UnSubAll and cleared by SubAll, so SubAll resubscribes only after a matching
        /// UnSubAll, and at most once per UnSubAll.
        /// </summary>
        private bool isUnSubAll = false;

        /// <summary>
        /// Puts a fresh copy of the saved list back into the view-model and resubscribes it; the
        /// copy keeps later view-model edits from changing the saved list. A collapsed board skips
        /// this and keeps the pending list for a later call.
        /// </summary>
        public void SubAll()
        {
            if (isCollpased)
                return;

            if (isUnSubAll)
            {
                isUnSubAll = false;
                viewModel.list_sub_symbols = list_sub_symbols.ToList();
                viewModel.SubAllSymbol();
            }
        }

        /// <summary>
        /// Sends the simulated position quantity for a symbol to the module's order service, with
        /// null as the third argument, and writes a debug log line.
        /// </summary>
        private void SetSimPosition(string symbol, int qty)
        {
            OptionChainsModule.OrderService.SetSimPosition(symbol, qty, null);
            commonLogs.Debug(this, "SetSimPosition symbol=" + symbol + " qty=" + qty);
        }

        /// <summary>
        /// Any selection change turns off position editing on every call row.
        /// dataGrid_Call_MouseLeftButtonUp, which runs after the press, turns it back on for the
        /// clicked row when its column header equals resource OptionChains.column.61.
        /// </summary>
        private void dataGrid_Call_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                foreach (OptionData od in dataGrid_Call.Items)
                {
                    od.EnableSimPositionEdit = false;
                }
            }
            catch (Exception ex)
            {

                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Put-grid counterpart: any selection change turns off position editing on every put row,
        /// and the left-button-up handler re-enables it for the clicked row when appropriate.
        /// </summary>
        private void dataGrid_Put_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                foreach (OptionData od in dataGrid_Put.Items)
                {
                    od.EnableSimPositionEdit = false;
                }
            }
            catch (Exception ex)
            {

                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends the row's SimQty to the order service when the spinner's value changes. The
        /// quantity is read from the OptionData in the control's Tag, not from the event's new
        /// value.
        /// </summary>
        private void IntegerUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                IntegerUpDown iup = sender as IntegerUpDown;
                OptionData od = iup.Tag as OptionData;
                if (od != null)
                {
                    SetSimPosition(od.Symbol, od.SimQty);
                }
                    
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles a single left click on a call row; header clicks are ignored. For a selected
        /// row, position editing is enabled only when the current cell's column header equals
        /// resource OptionChains.column.61. A click in a Bid, Ask, BidVolume or AskVolume column
        /// publishes a one-lot OpenWidget request for the configured order box with symbol sync and
        /// stops there. Any other column publishes a ChangeSymbol event carrying the symbol info
        /// from SymbolInfoService.
        /// </summary>
        private void dataGrid_Call_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject obj = (DependencyObject)e.OriginalSource;
                bool isDataGridColumnHeader = false;
                while (obj != null && (!(obj is DataGridCell) && !(obj is DataGridColumnHeader)))
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }
                if (obj != null && obj is DataGridColumnHeader)
                {
                    isDataGridColumnHeader = true;
                }

                if (!isDataGridColumnHeader && obj != null)
                {
                    int rowIndex = dataGrid_Call.SelectedIndex;
                    OptionData rowObj = null;
                    if (rowIndex >= 0)
                    {
                        rowObj = dataGrid_Call.SelectedItem as OptionData;
                    }

                    if (rowObj != null)
                    {
                        bool enableSimPositionEdit = false;
                        if (dataGrid_Call.CurrentCell.Column != null)
                        {
                            if (dataGrid_Call.CurrentCell.Column.Header != null)
                            {
                                if (dataGrid_Call.CurrentCell.Column.Header.ToString() == Func.GetResource("OptionChains.column.61", "").ToString())
                                {
                                    enableSimPositionEdit = true;
                                }
                            }
                        }
                        rowObj.EnableSimPositionEdit = enableSimPositionEdit;

                        if (dataGrid_Call.CurrentCell.Column != null)
                        {
                            if (dataGrid_Call.CurrentCell.Column.Header != null)
                            {
                                // Headers are compared with the resource text, falling back to the
                                // names given when no resource is found, so the resource strings
                                // decide which columns open the order box.
                                if (dataGrid_Call.CurrentCell.Column.Header.ToString() == Func.GetResource("OptionChains.column.1", "Bid").ToString()
                                    || dataGrid_Call.CurrentCell.Column.Header.ToString() == Func.GetResource("OptionChains.column.2", "Ask").ToString()
                                    || dataGrid_Call.CurrentCell.Column.Header.ToString() == Func.GetResource("OptionChains.column.25", "BidVolume").ToString()
                                    || dataGrid_Call.CurrentCell.Column.Header.ToString() == Func.GetResource("OptionChains.column.26", "AskVolume").ToString())
                                {
                                    OpenWidgetEventPlatformArgs args = new OpenWidgetEventPlatformArgs(this);
                                    args.Symbol = rowObj.Symbol;
                                    args.Lots = 1;
                                    args.Args = parent.gobalSetting.OrderBoxType;
                                    args.SyncSymbol = true;
                                    args.SetChannel(EventPlatformChannelEnum.OpenWidget);
                                    parent.eventPlatformFactory.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
                                    return;
                                }
                            }
                        }

                        var sb = OptionChainsModule.SymbolInfoService.GetSymbolInfo(rowObj.Symbol);
                        EventPlatformArgs args1 = new EventPlatformArgs(this);
                        args1.Args = sb;
                        parent.eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChangeSymbol).Publish(args1);
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same handling as the call grid's left click, applied to the put grid and its selected
        /// row.
        /// </summary>
        private void dataGrid_Put_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject obj = (DependencyObject)e.OriginalSource;
                bool isDataGridColumnHeader = false;
                while (obj != null && (!(obj is DataGridCell) && !(obj is DataGridColumnHeader)))
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }
                if (obj != null && obj is DataGridColumnHeader)
                {
                    isDataGridColumnHeader = true;
                }

                if (!isDataGridColumnHeader && obj != null)
                {
                    int rowIndex = dataGrid_Put.SelectedIndex;
                    OptionData rowObj = null;
                    if (rowIndex >= 0)
                    {
                        rowObj = dataGrid_Put.SelectedItem as OptionData;
                    }

                    if (rowObj != null)
                    {
                        bool enableSimPositionEdit = false;
                        if (dataGrid_Put.CurrentCell.Column != null)
                        {
                            if (dataGrid_Put.CurrentCell.Column.Header != null)
                            {
                                if (dataGrid_Put.CurrentCell.Column.Header.ToString() == Func.GetResource("OptionChains.column.61", "").ToString())
                                {
                                    enableSimPositionEdit = true;
                                }
                            }
                        }
                        rowObj.EnableSimPositionEdit = enableSimPositionEdit;

                        if (dataGrid_Put.CurrentCell.Column != null)
                        {
                            if (dataGrid_Put.CurrentCell.Column.Header != null)
                            {
                                if (dataGrid_Put.CurrentCell.Column.Header.ToString() == Func.GetResource("OptionChains.column.1", "Bid").ToString()
                                    || dataGrid_Put.CurrentCell.Column.Header.ToString() == Func.GetResource("OptionChains.column.2", "Ask").ToString()
                                    || dataGrid_Put.CurrentCell.Column.Header.ToString() == Func.GetResource("OptionChains.column.25", "BidVolume").ToString()
                                    || dataGrid_Put.CurrentCell.Column.Header.ToString() == Func.GetResource("OptionChains.column.26", "AskVolume").ToString())
                                {
                                    OpenWidgetEventPlatformArgs args = new OpenWidgetEventPlatformArgs(this);
                                    args.Symbol = rowObj.Symbol;
                                    args.Lots = 1;
                                    args.Args = parent.gobalSetting.OrderBoxType;
                                    args.SyncSymbol = true;
                                    args.SetChannel(EventPlatformChannelEnum.OpenWidget);
                                    parent.eventPlatformFactory.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
                                    return;
                                }
                            }
                        }

                        var sb = OptionChainsModule.SymbolInfoService.GetSymbolInfo(rowObj.Symbol);
                        EventPlatformArgs args1 = new EventPlatformArgs(this);
                        args1.Args = sb;
                        parent.eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChangeSymbol).Publish(args1);
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Records what a right click on the put grid hit, for the context menu to use. The three
        /// menu-state fields are reset first so nothing from an earlier click remains. A header
        /// then sets isColumnHeader, and a cell stores its row in temp_option_data.
        /// </summary>
        private void dataGrid_Put_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                temp_option_data = null;
                temp_price_data = null;
                isColumnHeader = false;
                DependencyObject obj = (DependencyObject)e.OriginalSource;
                while (obj != null && (!(obj is DataGridCell) && !(obj is DataGridColumnHeader)))
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }
                if (obj == null)
                    return;
                if (obj is DataGridColumnHeader)
                {
                    isColumnHeader = true;
                }
                else if (obj is DataGridCell)
                {
                    while (obj != null && !(obj is DataGridRow))
                    {
                        obj = VisualTreeHelper.GetParent(obj);
                    }

                    DataGridRow row = obj as DataGridRow;
                    if (row != null)
                    {
                        int rowIndex = FindRowIndex(row);

                        OptionData rowObj = dataGrid_Put.Items[rowIndex] as OptionData;
                        if (rowObj != null)
                        {
                            temp_option_data = rowObj;
                            if (dataGrid_Put.CurrentCell.Column != null)
                            {
                                // In the column whose header equals resource
                                // OptionChains.column.61, the event is marked handled, so routing
                                // of this right click stops here.
                                if (dataGrid_Put.CurrentCell.Column.Header.ToString() == Func.GetResource("OptionChains.column.61", "虚拟仓").ToString())
                                {
                                    e.Handled = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Price-grid version: stores the clicked price row in temp_price_data and leaves
        /// temp_option_data null, so only GoATM and ColumnSetting have data to act on.
        /// </summary>
        private void DataGrid_Price_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                temp_option_data = null;
                temp_price_data = null;
                isColumnHeader = false;
                DependencyObject obj = (DependencyObject)e.OriginalSource;
                while (obj != null && (!(obj is DataGridCell) && !(obj is DataGridColumnHeader)))
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }
                if (obj == null)
                    return;
                if (obj is DataGridColumnHeader)
                {
                    isColumnHeader = true;
                }
                else if (obj is DataGridCell)
                {
                    while (obj != null && !(obj is DataGridRow))
                    {
                        obj = VisualTreeHelper.GetParent(obj);
                    }

                    DataGridRow row = obj as DataGridRow;
                    if (row != null)
                    {
                        // The row index comes from its container, because the price grid's
                        // SelectedIndex is always -1.
                        int rowIndex = FindRowIndex(row);

                        PriceData rowObj = dataGrid_Price.Items[rowIndex] as PriceData;
                        if (rowObj != null)
                        {
                            temp_price_data = rowObj;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Call-grid version of the right-click capture: same reset, header detection and row
        /// capture as the put grid's handler, reading rows from dataGrid_Call.
        /// </summary>
        private void dataGrid_Call_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                temp_option_data = null;
                temp_price_data = null;
                isColumnHeader = false;
                DependencyObject obj = (DependencyObject)e.OriginalSource;
                while (obj != null && (!(obj is DataGridCell) && !(obj is DataGridColumnHeader)))
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }
                if (obj == null)
                    return;
                if (obj is DataGridColumnHeader)
                {
                    isColumnHeader = true;
                }
                else if (obj is DataGridCell)
                {
                    while (obj != null && !(obj is DataGridRow))
                    {
                        obj = VisualTreeHelper.GetParent(obj);
                    }

                    DataGridRow row = obj as DataGridRow;
                    if (row != null)
                    {
                        int rowIndex = FindRowIndex(row);

                        OptionData rowObj = dataGrid_Call.Items[rowIndex] as OptionData;
                        if (rowObj != null)
                        {
                            temp_option_data = rowObj;
                            if (dataGrid_Call.CurrentCell.Column != null)
                            {
                                if (dataGrid_Call.CurrentCell.Column.Header.ToString() == Func.GetResource("OptionChains.column.61", "虚拟仓").ToString())
                                {
                                    e.Handled = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the item index of a row container within the DataGrid that generated it.
        /// IndexFromContainer gives -1 for a container that generator does not own.
        /// </summary>
        private int FindRowIndex(DataGridRow row)
        {
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            return dataGrid.ItemContainerGenerator.IndexFromContainer(row);
        }
        

        /// <summary>
        /// Depth-first search of the visual tree for the first ScrollViewer under element. It
        /// returns null for a null element or when none exists, and stops scanning siblings once a
        /// deeper call finds one. Children that are not UIElements come back null and are skipped.
        /// </summary>
        private ScrollViewer GetScrollViewer(UIElement element)
        {
            if (element == null)
                return null;

            ScrollViewer sv = null;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element) && sv == null; i++)
            {
                if (VisualTreeHelper.GetChild(element, i) is ScrollViewer)
                {
                    sv = (ScrollViewer)(VisualTreeHelper.GetChild(element, i)); break;
                }
                else
                {
                    sv = GetScrollViewer(VisualTreeHelper.GetChild(element, i) as UIElement);
                }
            }

            return sv;
        }

        /// <summary>
        /// Highlights the hovered month by setting Title_Row on the first title row of that month
        /// in each of the three collections. MouseLeave sets the same rows back to Transparent.
        /// </summary>
        private void border_month_MouseEnter(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            if (border.Tag != null)
            {
                string month = border.Tag.ToString();
                foreach (var item in viewModel.priceDatas)
                {
                    PriceData pri = item;
                    if (pri.IsTitle && pri.Month == month)
                    {
                        pri.TitleColor = OptionChainsView.Title_Row;
                        break;
                    }
                }

                foreach (var item in viewModel.optionDatasCall)
                {
                    OptionData od = item;
                    if (od.IsTitle && od.Month == month)
                    {
                        od.TitleColor = OptionChainsView.Title_Row;
                        break;
                    }
                }

                foreach (var item in viewModel.optionDatasPut)
                {
                    OptionData od = item;
                    if (od.IsTitle && od.Month == month)
                    {
                        od.TitleColor = OptionChainsView.Title_Row;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the hover highlight by setting the month's first title row in each collection
        /// back to a Transparent brush.
        /// </summary>
        private void border_month_MouseLeave(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            if (border.Tag != null)
            {
                string month = border.Tag.ToString();
                foreach (var item in viewModel.priceDatas)
                {
                    PriceData pri = item;
                    if (pri.IsTitle && pri.Month == month)
                    {
                        pri.TitleColor = Brushes.Transparent;
                        break;
                    }
                }

                foreach (var item in viewModel.optionDatasCall)
                {
                    OptionData od = item;
                    if (od.IsTitle && od.Month == month)
                    {
                        od.TitleColor = Brushes.Transparent;
                        break;
                    }
                }

                foreach (var item in viewModel.optionDatasPut)
                {
                    OptionData od = item;
                    if (od.IsTitle && od.Month == month)
                    {
                        od.TitleColor = Brushes.Transparent;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the month named in the button's Tag from this board's view-model and asks the
        /// parent to drop it as well.
        /// </summary>
        private void btn_deleteMonth_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button.Tag != null)
            {
                string month = button.Tag.ToString();
                viewModel.DeleteMonth(month);
                parent.DeleteMonthFromTQuote(month);
            }
        }

        /// <summary>
        /// A right press lowers SimQty by one only while it is 0 or more, so repeated presses stop
        /// at -1 (0 goes to -1, then nothing changes). Marking the event handled keeps the
        /// control's own handling of the press from running. SetSimPosition is not called here.
        /// </summary>
        private void IntegerUpDown_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            IntegerUpDown iud = sender as IntegerUpDown;
            if (iud != null)
            {
                OptionData od = iud.Tag as OptionData;
                if (od != null)
                {
                    if (od.SimQty >= 0)
                    {
                        od.SimQty -= 1;
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// A left press raises SimQty by one with no upper bound, and is marked handled in the same
        /// way.
        /// </summary>
        private void IntegerUpDown_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IntegerUpDown iud = sender as IntegerUpDown;
            if (iud != null)
            {
                OptionData od = iud.Tag as OptionData;
                if (od != null)
                {
                    od.SimQty += 1;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Accepts the text only when it parses as an int. Otherwise, for example with an empty box
        /// or a lone "-", the quantity is left as it was and nothing is sent.
        /// </summary>
        private void textBox_simqty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox box = sender as TextBox;
                OptionData od = box.Tag as OptionData;
                if (od != null)
                {
                    if (int.TryParse(box.Text, out var Qty))
                    {
                        od.SimQty = Qty;
                        SetSimPosition(od.Symbol, od.SimQty);
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each spin step changes SimQty by one in its direction and sends it straight to the order
        /// service, with no lower bound.
        /// </summary>
        private void spinner_simqty_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                Xceed.Wpf.Toolkit.Spinner spinner = sender as Xceed.Wpf.Toolkit.Spinner;
                OptionData od = spinner.Tag as OptionData;
                if (od != null)
                {
                    if (e.Direction == SpinDirection.Increase)
                        od.SimQty += 1;
                    else
                        od.SimQty -= 1;

                    SetSimPosition(od.Symbol, od.SimQty);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The first click on an unfocused box only focuses it and selects all text; a click on an
        /// already focused box adds one and sends it. The event is marked handled even after an
        /// exception, so the text box never processes the click itself.
        /// </summary>
        private void textBox_simqty_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TextBox box = sender as TextBox;
                OptionData od = box.Tag as OptionData;
                if (od != null)
                {
                    if (box.IsFocused)
                    {
                        od.SimQty += 1;
                        SetSimPosition(od.Symbol, od.SimQty);
                        box.Focus();
                        box.SelectAll();
                    }
                    else
                    {
                        box.Focus();
                        box.SelectAll();
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Right-press counterpart: removes the box's context menu, then focuses or subtracts one
        /// as above with no lower bound, and always marks the event handled.
        /// </summary>
        private void textBox_simqty_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TextBox box = sender as TextBox;
                box.ContextMenu = null;
                OptionData od = box.Tag as OptionData;
                if (od != null)
                {
                    if (box.IsFocused)
                    {
                        od.SimQty -= 1;
                        SetSimPosition(od.Symbol, od.SimQty);
                        box.Focus();
                        box.SelectAll();
                    }
                    else
                    {
                        box.Focus();
                        box.SelectAll();
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Blocks typed text that contains anything other than digits and '-'. For example, "12"
        /// and "-" pass, while "1a" and "." are rejected. Where the '-' sits is not checked, and
        /// TextChanged then ignores text that does not parse.
        /// </summary>
        private void textBox_simqty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_Int(e.Text);
        }

        /// <summary>
        /// A new Regex is built on each call. It matches any run of characters outside 0-9 and '-',
        /// so a match means the text is refused.
        /// </summary>
        private static bool IsTextAllowed_Int(string text)
        {
            Regex regex = new Regex("[^0-9-]+");
            return !regex.IsMatch(text);
        }
    }
}
