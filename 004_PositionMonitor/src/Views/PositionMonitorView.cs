/*
 * Shows position Greeks and quantities for one symbol in two layouts the user can switch between:
 * a DataGrid of rows, and a Grid that is built in code with one column per month plus totals.
 * Messages for this channel drive it. The first AddNewTab list picks the symbol, stores it as an
 * "exchange.code||code||name" setting string and asks the view model to query positions; later
 * lists open extra tabs. Summary Greeks updates are rekeyed and handed to the view model, and
 * account filter lists are passed on to it. Column visibility, column order and row visibility are
 * saved as comma lists in application properties, restored on first load, reset to defaults on
 * framework messages and saved again after each change. Dispose removes the message registrations
 * and subscriptions and disposes the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

using I4Framework;
using Predefine.Utilities;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;

using PositionMonitor.ViewModels;
using PositionTracker.DataModels;
using PositionMonitor.Converter;

using Define = I4Framework.Define;

namespace PositionMonitor.Views
{
    /// <summary>
    /// PositionMonitorView.xaml 的互動邏輯
    /// </summary>
    public partial class PositionMonitorView : UserControl, IMasterWidget, IAddNewTabWidget
    {

        #region Global Resource

        /// <summary>
        /// Static brushes read from application resources once, when the type is first used, and
        /// shared by every instance. The "as" cast leaves a field null if the resource is missing
        /// or is not a SolidColorBrush.
        /// </summary>
        public static SolidColorBrush FG_Par = (Func.GetResource("PT_FG_Par", null) as SolidColorBrush); // 平盤
        public static SolidColorBrush BG_Par = (Func.GetResource("PT_BG_Par", null) as SolidColorBrush); // 平盤

        public static SolidColorBrush FG_Up = (Func.GetResource("PT_FG_Up", null) as SolidColorBrush); // 漲
        public static SolidColorBrush FG_Down = (Func.GetResource("PT_FG_Down", null) as SolidColorBrush); // 跌

        /// <summary>
        /// Fixed white and black brushes, created once and shared by all instances, unlike the
        /// resource brushes above, which depend on the loaded theme.
        /// </summary>
        public static SolidColorBrush White = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        public static SolidColorBrush Black = new SolidColorBrush(Color.FromRgb(0, 0, 0));

        /// <summary>
        /// Guid.Empty means no channel has been assigned yet. UserControl_Loaded uses this to run
        /// its one-time setup only while the channel is still empty.
        /// </summary>
        private Guid channel = Guid.Empty;

        /// <summary>
        /// Host window set through SetMdiWindow. AddTab calls and the settings menu go through it,
        /// so it must be set before AddNewTab messages arrive that open extra tabs.
        /// </summary>
        private IMdiWindow mdiWindow;
        /// <summary>
        /// Three subscriptions, kept so that SetChannelId and Dispose can unsubscribe the same
        /// handlers later. The first is per channel; the other two are fixed platform channels.
        /// </summary>
        private IEventPlatform eventPlatform;
        private IEventPlatform eventPlatformPositionService;
        private IEventPlatform eventPlatformFilterAccount;
        /// <summary>
        /// False until a symbol has been assigned, either by the first AddNewTab list or by a
        /// restored setting string. Once true, AddNewTab lists with IsAddNewTab set open new tabs
        /// instead of replacing this view's symbol.
        /// </summary>
        private bool _FirstLoaded = false;

        #endregion

        #region Local Variable
        /// <summary>
        /// View model taken from the XAML DataContext. It holds the position data, the display
        /// flags and the grid type that the handlers below read and toggle.
        /// </summary>
        private PositionMonitorViewModel viewModel;
        /// <summary>
        /// Display name of the monitored symbol. It is copied into Tag on the UI thread whenever it
        /// changes.
        /// </summary>
        private string _sMonitorSymbol = "";
        /// <summary>
        /// Persisted setting in the form "exchange.code||code||name". It is returned by
        /// GetSettingString and parsed again by SetSettingString.
        /// </summary>
        private string _sInitParam = "";

        /// <summary>
        /// Right-click menus taken from the control's resources and attached to the two grids on
        /// first load.
        /// </summary>
        private ContextMenu RowGridRightButtonMenu;
        private ContextMenu ColumnGridRightButtonMenu;

        /// <summary>
        /// Last horizontal scrollbar visibility seen on the row grid. The IsHScrollVis setter shows
        /// or collapses border_hscroll from it.
        /// </summary>
        private Visibility _hScrollVis = Visibility.Hidden;

        /// <summary>
        /// Month labels from the last resetColGrid call, copied before the "Sum" header is
        /// appended. clearColGrid uses this copy to rebuild the grid with the same months.
        /// </summary>
        private List<string> m_list_month = new List<string>();
        /// <summary>
        /// Settings menu items. They are built once, so repeated Loaded events do not add duplicate
        /// items or duplicate Click handlers.
        /// </summary>
        private List<MenuItem> list_menuItem = new List<MenuItem>();
        /// <summary>
        /// One GridDataInfo for each value cell created by setBindValue. Border_MouseLeftButtonUp
        /// pushes the selected row index to every entry, and resetColGrid clears the list before it
        /// rebuilds the cells.
        /// </summary>
        private List<GridDataInfo> list_gridItem = new List<GridDataInfo>();

        /// <summary>
        ///  除外帳號清單
        /// </summary>
        public List<string> list_filter_account = new List<string>();
        #endregion
        /// <summary>
        /// Requires the XAML DataContext to be a PositionMonitorViewModel; otherwise viewModel is
        /// null and the next assignment throws. The view model gets a back reference to this view
        /// before SetService runs.
        /// </summary>
        public PositionMonitorView()
        {
            InitializeComponent();

            viewModel = DataContext as PositionMonitorViewModel;
            viewModel.view = this;
            // -1 means no row is selected. Any real Grid row is 0 or higher, so the first click on
            // a column-grid cell always counts as a change and is broadcast.
            viewModel.ColumnGridSelectIndex = -1;

            viewModel.SetService();
        }

        /// <summary>
        /// load 完成時 load setting
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again, for example when the control is re-parented. The channel
            // check keeps the subscriptions, message registrations, restores and menu wiring from
            // running twice.
            if (channel == Guid.Empty)
            {
                // The channel must be set before the restores run, because SetChannelId creates
                // the subscriptions through which symbol and filter messages arrive.
                SetChannelId(this.TryGetChannel());
                // Restores row-grid column visibility and order first, then column-grid row
                // visibility, both from saved application properties.
                RestoreRowColumnSetting();
                RestoreColumnSetting();

                //訂閱設定預設值時的handler
                Func.RegisterMessage(this, "PositionMonitor_ResetToRowGridDefault", false);
                Func.RegisterMessage(this, "PositionMonitor_ResetToGridDefault", false);

                //Grid Table 右鍵選單
                RowGridRightButtonMenu = Resources["RowGridRightButtonMenu"] as ContextMenu;
                // Menus are looked up by resource key; if a key is missing, the grid ends up with
                // a null context menu.
                RowDataGrid.ContextMenu = RowGridRightButtonMenu;
                ColumnGridRightButtonMenu = Resources["ColumnGridRightButtonMenu"] as ContextMenu;
                ColumnGrid.ContextMenu = ColumnGridRightButtonMenu;
            }
            // Runs on every Loaded, outside the first-load block, so the host window gets the
            // settings menu again each time the control is loaded.
            SetSettingItem();

            
        }
        /// <summary>
        /// Framework message callback registered in UserControl_Loaded. The group string picks
        /// which default restore to run; any other group is ignored.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                string sGroup = Group as string;

                //訂閱設定預設值時的handler
                if (sGroup == "PositionMonitor_ResetToRowGridDefault")
                {
                    RestoreRowGridDefault();
                }
                if (sGroup == "PositionMonitor_ResetToGridDefault")
                {
                    RestoreGridDefault();
                }
            }
            catch (Exception exc)
            {
                // Gets the source line of the failing frame for the log. It is 0 when no debug
                // symbols are available.
                int iLine = new System.Diagnostics.StackTrace(exc, true).GetFrame(0).GetFileLineNumber();
                Func.SystemLogger(Define.LogStatus.WARN, this, exc.Message + "  " + iLine + Environment.NewLine + exc.StackTrace);
            }

        }
        #region IMasterWidget

        public IMdiWindow MdiWindow
        {
            get
            {
                return this.mdiWindow;
            }
        }

        /// <summary>
        /// Returns Guid.Empty until a channel has been set.
        /// </summary>
        public Guid GetChannelId()
        {
            return channel;
        }

        /// <summary>
        /// Each subscription is dropped before it is recreated, so calling this again, such as for
        /// a new channel, leaves exactly one handler on each platform.
        /// </summary>
        public void SetChannelId(Guid channel)
        {
            this.channel = channel;

            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }

            // Per-channel platform, keyed by the channel Guid as a string. OnEventPlatformMessage
            // also checks the Guid of each message.
            eventPlatform = PositionMonitorModule.EventPlatform.FetchEventPlatform(this.channel.ToString());
            eventPlatform.Subscribe(OnEventPlatformMessage);

            if (eventPlatformPositionService != null)
            {
                eventPlatformPositionService.Unsubscribe(SummaryPositionGreeksUpdate);
            }
            // Shared platforms keyed by enum values rather than by channel. Every instance
            // receives every summary update and filter message and has to pick out its own.
            eventPlatformPositionService = PositionMonitorModule.EventPlatform.FetchEventPlatform(EventPlatformChannelEnum.SummaryPositionGreeksUpdate);
            eventPlatformPositionService.Subscribe(SummaryPositionGreeksUpdate);

            if (eventPlatformFilterAccount != null)
            {
                eventPlatformFilterAccount.Unsubscribe(FilterAccount);
            }
            eventPlatformFilterAccount = PositionMonitorModule.EventPlatform.FetchEventPlatform(EventPlatformChannelEnum.FilterAccount);
            eventPlatformFilterAccount.Subscribe(FilterAccount);
        }

        /// <summary>
        /// Handles messages on this channel's platform. AddNewTab either sets this view's symbol
        /// (the first list) or opens further tabs; FilterAccount is forwarded to the account
        /// filter.
        /// </summary>
        private void OnEventPlatformMessage(object obj)
        {
            EventPlatformArgs platformArgs = obj as EventPlatformArgs;
            if (platformArgs != null)
            {
                // Messages carrying another channel's Guid are dropped, even though they arrived
                // on this platform.
                if (platformArgs.Guid != channel)
                {
                    return;
                }
                switch (platformArgs.EventPlatformChannel)
                {
                    case EventPlatformChannelEnum.AddNewTab:
                        {
                            AddNewTabEventPlatformArgs addNewTab = platformArgs as AddNewTabEventPlatformArgs;
                            // Opens tabs only after this view already has its symbol and the
                            // message asks for new tabs. Any other AddNewTab, including the first
                            // one, goes to the else branch.
                            if (addNewTab != null && addNewTab.IsAddNewTab && _FirstLoaded)
                            {
                                // Matches any IList of ClassTypeInfo, whereas the first-load
                                // branch below only accepts a concrete List.
                                if (platformArgs.Args is IList<ClassTypeInfo> classInfoList)
                                {
                                    for (int i = 0; i < classInfoList.Count; i++)
                                    {
                                        ClassTypeInfo classInfo = classInfoList[i];
                                        // Only the first new tab is opened with the third argument
                                        // set to true; the others pass false. For a list of three
                                        // items the calls use true, false, false.
                                        if (i == 0)
                                        {
                                            this.mdiWindow.AddTab(classInfo, classInfo.Name, true);
                                        }
                                        else
                                        {
                                            this.mdiWindow.AddTab(classInfo, classInfo.Name, false);
                                        }
                                    }
                                    // Leaves the switch. If Args is not a list of ClassTypeInfo,
                                    // execution instead falls through to the break after the
                                    // block.
                                    break;
                                }
                            }
                            else
                            {
                                // On the first message, item 0 becomes this view's symbol and the
                                // remaining items open as extra tabs. _FirstLoaded belongs to
                                // this instance only.
                                if (platformArgs.Args is List<ClassTypeInfo> argList)
                                {
                                    // Set before the loop, so any AddNewTab message arriving later
                                    // for this channel takes the open-tabs path.
                                    _FirstLoaded = true;

                                    for (int i = 0; i < argList.Count; i++)
                                    {
                                        ClassTypeInfo classInfo = argList[i];
                                        PositionMonitorModule.WriteLog("[OnEventPlatformMessage]" + argList[i].Name + ", " + argList[i].Code + ", " + argList[i].ClissifyName + ", " + argList[i].ExchangeInfo.Code, 1);
                                        if (i == 0)
                                        {
                                            // Builds the symbol from the exchange code and the
                                            // instrument code joined by a dot. For example,
                                            // exchange "EX" and code "C1" give "EX.C1".
                                            string csym = argList[i].ExchangeInfo.Code + "." + argList[i].Code;
                                            viewModel.setSymbolCollect(csym, argList[i].Code);
                                            _sMonitorSymbol = classInfo.Name;
                                            // Stores the setting as "EX.C1||C1||Name".
                                            // SetSettingString accepts it back only when splitting
                                            // on "||" yields exactly three parts.
                                            _sInitParam = string.Format("{0}||{1}||{2}", csym, argList[i].Code.ToString(), _sMonitorSymbol);

                                            // Queued on the control's dispatcher, because platform
                                            // messages may arrive off the UI thread. Tag is
                                            // updated later, not before this method returns.
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                            {
                                                this.Tag = _sMonitorSymbol;
                                            }));

                                            // Called after setSymbolCollect so that the query runs
                                            // for the symbol just set.
                                            viewModel.QueryPos();
                                        }
                                        else
                                        {
                                            this.mdiWindow.AddTab(classInfo, classInfo.Name, false);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    // The filter list may also arrive on this per-channel platform; it is handled
                    // the same way as on the shared filter platform.
                    case EventPlatformChannelEnum.FilterAccount:
                        FilterAccount(obj);
                        break;
                }
            }
        }

        /// <summary>
        /// Accepts either (month or underlying, symbol, greeks) or (symbol, greeks). It passes the
        /// per-key summaries to the view model only when the symbol matches this view's section
        /// underlying.
        /// </summary>
        private void SummaryPositionGreeksUpdate(object obj)
        {
            string sSymbol = "";
            // Keeps "All" when the two-element tuple form arrives, because that form carries no
            // month or underlying.
            string MonthOrUnderlying = "All";
            Puzzle.Predefine.Domains.Services.Order.UnderlyingSumPosGreeks oUnderlyingSumGreeks = null;


            Tuple<string, string, Puzzle.Predefine.Domains.Services.Order.UnderlyingSumPosGreeks> oSumData = obj as Tuple<string, string, Puzzle.Predefine.Domains.Services.Order.UnderlyingSumPosGreeks>;
            if (oSumData != null)
            {
                MonthOrUnderlying = oSumData.Item1;
                sSymbol = oSumData.Item2;
                oUnderlyingSumGreeks = oSumData.Item3;
            }

            // Checked after the three-element form; an object matches at most one of the two tuple
            // types.
            Tuple<string, Puzzle.Predefine.Domains.Services.Order.UnderlyingSumPosGreeks> oSumData2 = obj as Tuple<string, Puzzle.Predefine.Domains.Services.Order.UnderlyingSumPosGreeks>;
            if (oSumData2 != null)
            {
                sSymbol = oSumData2.Item1;
                oUnderlyingSumGreeks = oSumData2.Item2;
            }

            // Unrecognised payloads leave the symbol empty and are ignored.
            if (sSymbol.Length > 0 && oUnderlyingSumGreeks != null)
            {
                // Empty summaries are skipped, and so is every update that arrives before the view
                // model reports IsReady.
                if (oUnderlyingSumGreeks.dctSummmary.Count() == 0 || !this.viewModel.IsReady)
                {
                    return;
                }
                // Looks up the underlying for the current section. Updates for any other symbol
                // are ignored by this view.
                string sCheckUnderlying = PositionMonitorModule._mapUnderlying[this.viewModel.Section];
                if (sSymbol == sCheckUnderlying && MonthOrUnderlying.Length > 0)
                {
                    //組合並轉換Key
                    Dictionary<string, Puzzle.Predefine.Domains.Services.Order.SumPosGreeks> dctTransform = new Dictionary<string, Puzzle.Predefine.Domains.Services.Order.SumPosGreeks>();
                    foreach (string sKey in oUnderlyingSumGreeks.dctSummmary.Keys)
                    {
                        // Prefixes each summary key with the symbol to form a grid key. For
                        // example, symbol "S" and key "K" give "S-K". The source keys are unique,
                        // so the combined keys are unique as well.
                        string sDataGridKey = string.Format("{0}-{1}", sSymbol, sKey);
                        dctTransform.Add(sDataGridKey, oUnderlyingSumGreeks.dctSummmary[sKey]);
                    }

                    // Only a non-empty transformed map reaches updateMonthGreeks.
                    if (dctTransform.Count() > 0)
                    {
                        this.viewModel.updateMonthGreeks(MonthOrUnderlying, dctTransform);
                    }
                }
            }
        }
        /// <summary>
        /// Must run before any AddTab or SetSettingItem call that needs the host window.
        /// </summary>
        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
        }

        /// <summary>
        /// 提供外部client使用，不依循Simple Workflow
        /// </summary>
        /// <param name="mdiWindow"></param>
        /// <param name="parameter"></param>
        public void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            // Sets the symbol in the same way as the first AddNewTab message. Unlike that path, it
            // leaves _FirstLoaded unchanged, so a later AddNewTab message for this channel is
            // still handled as the first.
            if (parameter is ClassTypeInfo optionClassTypeInfo)
            {

                _sMonitorSymbol = optionClassTypeInfo.Name;

                string sym = optionClassTypeInfo.ExchangeInfo.Code + "." + optionClassTypeInfo.Code;
                _sInitParam = string.Format("{0}||{1}||{2}", sym, optionClassTypeInfo.Code.ToString(), _sMonitorSymbol);
                viewModel.setSymbolCollect(sym, optionClassTypeInfo.Code);

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    this.Tag = _sMonitorSymbol;
                }));

                viewModel.QueryPos();
            }
        }

        /// <summary>
        /// Returns the "exchange.code||code||name" string, or an empty string if no symbol has been
        /// set.
        /// </summary>
        public string GetSettingString()
        {
            return this._sInitParam;
        }

        /// <summary>
        /// Stores the string as given, even when it does not parse.
        /// </summary>
        public void SetSettingString(string setting)
        {
            this._sInitParam = setting;

            string[] _arSetting = { "||" };
            // Splits on the two-character separator "||". A well-formed setting such as
            // "EX.C1||C1||Name" gives three parts: the full symbol, the code and the display name.
            string[] _data = _sInitParam.Split(_arSetting, StringSplitOptions.None);
            // Any other part count leaves the symbol, Tag and query untouched.
            if (_data.Count() == 3)
            {
                _FirstLoaded = true;
                _sMonitorSymbol = _data[2];
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    this.Tag = _sMonitorSymbol;
                }));
                // The first part is the full symbol and the second the code, matching the order in
                // which setSymbolCollect is called elsewhere.
                viewModel.setSymbolCollect(_data[0],_data[1]);
                viewModel.QueryPos();
            }
        }

        /// <summary>
        /// Builds three settings items: a layout toggle and two checkable switches that start
        /// checked. All of them route to Item_Click by their Tag.
        /// </summary>
        private void SetSettingItem()
        {
            // The items are built only on the first call; after that the same list is handed to
            // the host again.
            if (list_menuItem.Count == 0)
            {
                MenuItem menuItem = null;

                menuItem = new MenuItem();
                list_menuItem.Add(menuItem);
                menuItem.Header = Func.GetResource("PositionMonitor.ChangeType", "ChangeType").ToString();
                menuItem.Tag = "ChangeType";
                menuItem.Click += Item_Click;


                menuItem = new MenuItem();
                list_menuItem.Add(menuItem);
                menuItem.IsCheckable = true;
                menuItem.IsChecked = true;
                menuItem.Header = Func.GetResource("PositionMonitor.ShowMonth", "ShowMonth").ToString();
                menuItem.Tag = "ShowMonth";
                menuItem.Click += Item_Click;


                menuItem = new MenuItem();
                list_menuItem.Add(menuItem);
                menuItem.IsCheckable = true;
                menuItem.IsChecked = true;
                menuItem.Header = Func.GetResource("PositionMonitor.ShowToday", "ShowToday").ToString();
                menuItem.Tag = "ShowToday";
                menuItem.Click += Item_Click;
            }

            // Without a host window the items are built but not shown anywhere.
            if (mdiWindow != null)
                this.mdiWindow.SetSettingItem(list_menuItem);
        }
        #endregion

        /// <summary>
        /// Depth-first search of the visual tree that returns the first descendant of the requested
        /// type, checking each child before its children. Returns null if none is found or the
        /// element has no visual children yet.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
        where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        #region 功能選單


        /// <summary>
        /// Dispatches on the menu item's Tag. The two display switches flip the view model flag,
        /// and ChangeType swaps which grid is visible. Every path then calls chgGridData so the
        /// data matches the new state.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            MenuItem it = sender as MenuItem;
            if (it != null)
            {
                if (it.Tag != null)
                {
                    string sTag = it.Tag.ToString();
                    if (sTag == "ShowMonth")
                    {
                        if (this.viewModel.IsShowMonth)
                            this.viewModel.IsShowMonth = false;
                        else
                            this.viewModel.IsShowMonth = true;

                        // The flag is toggled from the view model's own value rather than the
                        // item's IsChecked, so the two can drift apart if the flag is changed
                        // elsewhere.
                        this.viewModel.chgGridData();
                    }
                    else if (sTag == "ShowToday")
                    {
                        if (this.viewModel.IsShowToday)
                            this.viewModel.IsShowToday = false;
                        else
                            this.viewModel.IsShowToday = true;

                        this.viewModel.chgGridData();
                    }
                    else if (sTag == "ChangeType")
                    {
                        // Switches between the column-grid and row-grid layouts. The visibility
                        // changes and the GridType value are made together so they stay
                        // consistent.
                        if (viewModel.GridType == (int)EnumList.GridType.Column)
                        {
                            ColumnGrid.Visibility = Visibility.Collapsed;
                            viewModel.GridType = (int)EnumList.GridType.Row;
                            RowGrid.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            ColumnGrid.Visibility = Visibility.Visible;
                            viewModel.GridType = (int)EnumList.GridType.Column;
                            RowGrid.Visibility = Visibility.Collapsed;
                        }

                        this.viewModel.chgGridData();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the column settings window next to the pointer. Tag "1" targets the row DataGrid
        /// and "2" the column Grid; other numbers do nothing, and a Tag that is not a number is
        /// caught and logged.
        /// </summary>
        private void Meunitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                int iType = int.Parse(item.Tag.ToString());
                switch (iType)
                {
                    case 1:
                        // The pointer position relative to the item is converted to screen
                        // coordinates, because the dialog's Top and Left are screen positions.
                        Point p1 = Mouse.GetPosition(item);
                        Point np1 = item.PointToScreen(p1);
                        ShowSettingWindow(np1, RowDataGrid);
                        break;
                    case 2:
                        Point p2 = Mouse.GetPosition(item);
                        Point np2 = item.PointToScreen(p2);
                        ShowSettingWindow(np2, ColumnGrid);
                        break;
                }
            }
            catch (Exception ex)
            {
                int iLine = new System.Diagnostics.StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                Func.SystemLogger(Define.LogStatus.WARN, this, ex.Message + "  " + iLine + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 捲軸
        /// <summary>
        /// Copies the inner ScrollViewer's computed horizontal scrollbar visibility into
        /// IsHScrollVis, and assigns only when it changed so the border is not updated needlessly.
        /// </summary>
        private void RowGridScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            System.Windows.Visibility visHScrollbar = FindVisualChild<ScrollViewer>(RowDataGrid).ComputedHorizontalScrollBarVisibility;
            if (this.IsHScrollVis != visHScrollbar)
                this.IsHScrollVis = visHScrollbar;
        }

        /// <summary>
        /// Scrolls vScroll by a fixed 22 units per wheel notch, whatever the size of the delta.
        /// Events from other ScrollViewers are ignored.
        /// </summary>
        private void RowDataGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scroll = sender as ScrollViewer;
            if (scroll == null)
            {
                return;
            }
            else
            {
                if (scroll == this.vScroll)
                {
                    double dScrollLen = this.vScroll.VerticalOffset;
                    // Positive delta scrolls up. For example, an offset of 10 becomes -12 and is
                    // clamped to 0.
                    if (e.Delta > 0)
                    {
                        dScrollLen -= 22;
                        if (dScrollLen < 0)
                            dScrollLen = 0;

                        this.vScroll.ScrollToVerticalOffset(dScrollLen);
                    }
                    else
                    {
                        // Scrolling down is limited by the viewer's MaxHeight property rather than
                        // by its scrollable height.
                        dScrollLen += 22;
                        if (dScrollLen > this.vScroll.MaxHeight)
                            dScrollLen = this.vScroll.MaxHeight;
                    }
                    this.vScroll.ScrollToVerticalOffset(dScrollLen);
                }
            }
            
        }

        /// <summary>
        /// The vertical scrollbar is hidden while the pointer is outside the viewer and shown again
        /// by MouseEnter.
        /// </summary>
        private void ScrollViewer_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ScrollViewer sv = sender as ScrollViewer;
            if (sv != null)
                sv.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        private void ScrollViewer_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ScrollViewer sv = sender as ScrollViewer;
            if (sv != null)
                sv.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// Stores the value as given, but only Visible shows border_hscroll; Hidden and Collapsed
        /// both collapse it, so it takes up no layout space.
        /// </summary>
        public Visibility IsHScrollVis
        {
            get
            {
                return _hScrollVis;
            }
            set
            {
                _hScrollVis = value;
                if (_hScrollVis == Visibility.Visible)
                    border_hscroll.Visibility = _hScrollVis;
                else
                    border_hscroll.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region Border Event

        /// <summary>
        /// Selects the Grid row of the clicked cell and pushes it to every cell's GridDataInfo so
        /// they can update their highlight.
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Border b = sender as Border;
            if (b != null)
            {
                int i = viewModel.ColumnGridSelectIndex;
                viewModel.ColumnGridSelectIndex = Grid.GetRow(b);

                // Clicking the already selected row changes nothing and skips the broadcast.
                if (i != viewModel.ColumnGridSelectIndex)
                {
                    foreach (GridDataInfo item in list_gridItem)
                    {
                        item.SetColumnGridSelectIndex(viewModel.ColumnGridSelectIndex);
                    }
                }
            }
        }

        #endregion

        #region Resize事件
        /// <summary>
        /// Undoes the registrations made in UserControl_Loaded and SetChannelId, then disposes the
        /// view model. A platform that was never fetched is skipped.
        /// </summary>
        public void Dispose()
        {
            Func.UnRegisterMessage(this, "PositionMonitor_ResetToRowGridDefault");
            Func.UnRegisterMessage(this, "PositionMonitor_ResetToGridDefault");

            if (this.eventPlatform != null)
            {
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }
            if (this.eventPlatformPositionService != null)
            {
                eventPlatformPositionService.Unsubscribe(SummaryPositionGreeksUpdate);
            }
            if (this.eventPlatformFilterAccount != null)
            {
                eventPlatformFilterAccount.Unsubscribe(FilterAccount);
            }

            viewModel.Dispose();
        }

        /// <summary>
        /// Rebuilds the code-built grid from a list of month labels. Row 0 holds the spanning
        /// "Position" and "Day" headers, row 1 the per-column headers, and rows 2 to 24 the bound
        /// values. Position columns come first, then an optional separator column, then the day
        /// columns. The caller's list is modified, because the "Sum" label is appended to it.
        /// </summary>
        public void resetColGrid(List<string> arList)
        {
            // The old GridDataInfo entries belong to cells that are removed below, so they are
            // dropped before setBindValue adds new ones.
            list_gridItem.Clear();
            ///清理已生成的Column及Row
            if (ColumnGrid.ColumnDefinitions.Count > 1)
            {
                // Only Borders with a Tag are removed; the untagged row labels in column 0 stay.
                // Cast requires every child of ColumnGrid to be a Border.
                foreach (Border bd in ColumnGrid.Children.Cast<Border>().ToList())
                {
                    if (bd.Tag != null)
                        ColumnGrid.Children.Remove(bd);
                }
                // Keeps only column 0, the label column, and removes every generated column
                // definition.
                ColumnGrid.ColumnDefinitions.RemoveRange(1, ColumnGrid.ColumnDefinitions.Count - 1);
            }

            /// 顯示列第一行的高度調整
            RowDefinition rd = ColumnGrid.RowDefinitions.First();
            /// 復原原始列表
            this.m_list_month = arList.ToList();

            string sKey;
            // Localised "Sum" label. It is appended as the last column and is matched by value to
            // choose the total keys and to skip the substring below.
            string sHeader = Func.GetResource("PositionTracker.TGrid00", "Sum").ToString();
            int iOriColumnCount = 0;

            // In month mode the spanning header row is 22 high; in the else branch it is collapsed
            // to 0.
            if (viewModel.IsShowMonth)
            {
                rd.Height = new GridLength(22);

                // The list is copied into m_list_month before "Sum" is appended, so clearColGrid
                // never appends it twice.
                arList.Add(sHeader);

                foreach (string sMonth in arList)
                {
                    // IndexOf returns the first match, so a repeated month label would reuse the
                    // column of its first occurrence.
                    int iRecord = arList.IndexOf(sMonth);
                    //每個Grid底下先加入一個外框
                    Border bd = new Border();
                    bd.Background = Resources["GridHeaderBG"] as SolidColorBrush;
                    bd.Tag = sMonth;

                    //然後再放入一個TextBlock做為顯示文字
                    TextBlock tb = new TextBlock();
                    tb.Style = Resources["ColumnSpanHeaderTextStyle"] as Style;
                    // Month labels lose their first two characters for display; the Tag and the
                    // binding keys keep the full label.
                    tb.Text = (sMonth==sHeader)?sMonth:sMonth.Substring(2);
                    tb.Tag = sMonth;
                    bd.Child = tb;


                    // Columns start at 1 because column 0 holds the row labels. For example, with
                    // months M1 and M2 and Sum appended, the headers go to columns 1, 2 and 3.
                    Grid.SetColumn(bd, iRecord + 1);
                    Grid.SetRow(bd, 1);
                    //調整每一個column 的寬度為共用
                    ColumnDefinition cd = new ColumnDefinition();
                    cd.Width = new GridLength(1, GridUnitType.Star);
                    ColumnGrid.ColumnDefinitions.Add(cd);
                    ColumnGrid.Children.Add(bd);

                    // The position keys are "Position-Total" for Sum and "Position-" followed by
                    // the month otherwise. These keys are passed to getColumnSummary.
                    if (sMonth == sHeader)
                        sKey = "Position-Total";
                    else
                        sKey = string.Format("Position-{0}", sMonth);


                    // nType 1 marks the first position column and 2 every other one; it is passed
                    // to each cell's GridDataInfo.
                    if (iRecord == 0)
                        setBindValue(sMonth, sKey, iRecord, 1);
                    else
                        setBindValue(sMonth, sKey, iRecord, 2);
                }

                // Number of position columns including Sum. In the example above it is 3, and it
                // becomes the offset for the day columns.
                iOriColumnCount = arList.Count;

                string sHeader_Pos = Func.GetResource("PositionMonitor.TotalPos", "Position").ToString();
                Border bd_Pos = new Border();
                bd_Pos.Background = Resources["GridHeaderBG"] as SolidColorBrush;
                bd_Pos.Tag = sHeader_Pos;

                TextBlock tb_Pos = new TextBlock();
                tb_Pos.Style = Resources["ColumnSpanHeaderTextStyle"] as Style;
                tb_Pos.Text = sHeader_Pos;
                tb_Pos.Tag = sHeader_Pos;
                bd_Pos.Child = tb_Pos;


                // The spanning "Position" header sits in row 0 (the Grid default) and covers
                // columns 1 to iOriColumnCount.
                Grid.SetColumn(bd_Pos, 1);
                Grid.SetColumnSpan(bd_Pos, iOriColumnCount);

                ColumnGrid.Children.Add(bd_Pos);

                #region 均分線條
                // When day columns follow, a 5-unit separator column is added between the two
                // groups.
                if (viewModel.IsShowToday)
                {
                    Border bd_Spread = new Border();
                    bd_Spread.Tag = "SpreadLine";
                    Rectangle rectangle = new Rectangle();
                    rectangle.StrokeThickness = 5;
                    rectangle.Stroke = new SolidColorBrush(Color.FromRgb(20, 20, 20));
                    rectangle.Width = 5;
                    rectangle.HorizontalAlignment = HorizontalAlignment.Right;
                    bd_Spread.Child = rectangle;


                    ColumnDefinition cd_Spread = new ColumnDefinition();
                    cd_Spread.Width = new GridLength(5);
                    ColumnGrid.ColumnDefinitions.Add(cd_Spread);

                    // The separator takes the next column. In the example it is column 4, and the
                    // counter becomes 4 so the day columns start after it.
                    iOriColumnCount++;

                    Grid.SetColumn(bd_Spread, iOriColumnCount);
                    // The span of 25 covers rows 0 to 24: the header row, the column-header row
                    // and the 23 value rows.
                    Grid.SetRowSpan(bd_Spread, 25);

                    ColumnGrid.Children.Add(bd_Spread);
                }
                #endregion
            }
            else
            {
                // Row 0 is collapsed in the non-month layout. No "Sum" is appended and
                // iOriColumnCount stays 0, so the second loop places the labels from column 1.
                rd.Height = new GridLength(0);
            }

            // Counts only the labels actually placed, because each continue skips the increment.
            // It decides which key and which nType each placed label gets.
            int i = 0;
            foreach (string sMonth in arList)
            {
                // Day columns follow the offset. In the example, M1, M2 and Sum get iRecord 4, 5
                // and 6 and are placed in columns 5, 6 and 7.
                int iRecord = arList.IndexOf(sMonth)+iOriColumnCount;
                //每個Grid底下先加入一個外框
                Border bd = new Border();
                bd.Background = Resources["GridHeaderBG"] as SolidColorBrush;
                bd.Tag = sMonth;

                //然後再放入一個TextBlock做為顯示文字
                TextBlock tb = new TextBlock();
                tb.Style = Resources["ColumnSpanHeaderTextStyle"] as Style;

                if (viewModel.IsShowMonth)
                {
                    // With Today hidden, month mode skips every label, so no day columns are
                    // added.
                    if (!viewModel.IsShowToday)
                        continue;
                    tb.Text = (sMonth == sHeader) ? sMonth : sMonth.Substring(2);
                    if (sMonth == sHeader)
                        sKey = "Day-Total";
                    else
                        sKey = string.Format("Day-{0}", sMonth);
                }
                else
                {
                    tb.Text = sMonth;
                    // In the non-month layout the first label is bound to "Position-Total". Every
                    // later label is bound to "Day-Total" and is placed only when Today is shown.
                    if (i == 0)
                        sKey = "Position-Total";
                    else
                    {
                        if (!viewModel.IsShowToday)
                            continue;
                        sKey = "Day-Total";
                    }

                }

                tb.Tag = sMonth;
                bd.Child = tb;

                Grid.SetColumn(bd, iRecord + 1);
                Grid.SetRow(bd, 1);
                //調整每一個column 的寬度為共用
                ColumnDefinition cd = new ColumnDefinition();
                cd.Width = new GridLength(1, GridUnitType.Star);
                ColumnGrid.ColumnDefinitions.Add(cd);
                ColumnGrid.Children.Add(bd);

                // nType 3 goes only to a label whose count i equals the last list index, which
                // requires that no earlier label was skipped. In month mode that is the Sum day
                // column.
                if (i!= arList.Count-1)
                    setBindValue(sMonth, sKey, iRecord, 2);
                else
                    setBindValue(sMonth, sKey, iRecord, 3);

                i++;
            }

            // The spanning "Day" header is added only when both month columns and day columns
            // exist.
            if (viewModel.IsShowMonth && viewModel.IsShowToday)
            {
                string sHeader_Today = Func.GetResource("PositionMonitor.TodayPos", "Day").ToString();
                Border bd_Today = new Border();
                bd_Today.Background = Resources["GridHeaderBG"] as SolidColorBrush;
                bd_Today.Tag = sHeader_Today;

                TextBlock tb_Today = new TextBlock();
                tb_Today.Style = Resources["ColumnSpanHeaderTextStyle"] as Style;
                tb_Today.Text = sHeader_Today;
                tb_Today.Tag = sHeader_Today;
                bd_Today.Child = tb_Today;

                // Starts after the position group and separator. In the example it starts at
                // column 5 and spans 4 columns.
                Grid.SetColumn(bd_Today, 1 + iOriColumnCount);
                Grid.SetColumnSpan(bd_Today, iOriColumnCount);

                ColumnGrid.Children.Add(bd_Today);
            }
        }

        /// <summary>
        /// Rebuilds the grid from the last month list using the current display flags. Passing a
        /// copy keeps the stored list from being modified while resetColGrid reassigns it.
        /// </summary>
        public void clearColGrid()
        {
            List<string> arList = m_list_month.ToList();
            m_list_month.Clear();
            resetColGrid(arList);
        }

        /// <summary>
        /// Adds the 23 value cells of one grid column, all bound to the same PositionSummary for
        /// the given key. Each cell also gets a GridDataInfo so that selection highlighting can
        /// reach it.
        /// </summary>
        private void setBindValue(string month, string mapKey, int index, int nType = 2)
        {
            // One summary object per key. Every cell in the column binds to its properties, so
            // changes reported on that object update the column.
            PositionSummary oData = viewModel.getColumnSummary(mapKey);
            // Fixed row order: the ten Greek quantities come first, then open interest, today's
            // quantities, time value, profit and loss, and the remaining quantities and ratio. The
            // cell for step i goes to Grid row i+1.
            for (int i = 1; i <= 23; i++)
            {
                Border bd = new Border();
                bd.Style = Resources["Border_Value"] as Style;
                bd.Tag = month;

                Grid gd = new Grid();

                TextBlock valueText = new TextBlock();
                valueText.Foreground = Resources["DataGridFG"] as SolidColorBrush;
                valueText.FontSize = 13;
                valueText.HorizontalAlignment = HorizontalAlignment.Right;
                valueText.Margin = new Thickness(5, 3, 5, 0);
                valueText.Tag = month;

                Binding valueBinding = new Binding();
                switch (i)
                {
                    // The ten Greek rows format through NumToStringConverter with parameter "1";
                    // the other rows show the raw value, except time value, which uses "N0".
                    case 1:
                        valueBinding.Path = new PropertyPath("QtyDelta");
                        valueBinding.Converter = new NumToStringConverter();
                        valueBinding.ConverterParameter = "1";
                        break;
                    case 2:
                        valueBinding.Path = new PropertyPath("QtyGamma");
                        valueBinding.Converter = new NumToStringConverter();
                        valueBinding.ConverterParameter = "1";
                        break;
                    case 3:
                        valueBinding.Path = new PropertyPath("QtyTheta");
                        valueBinding.Converter = new NumToStringConverter();
                        valueBinding.ConverterParameter = "1";
                        break;
                    case 4:
                        valueBinding.Path = new PropertyPath("QtyVega");
                        valueBinding.Converter = new NumToStringConverter();
                        valueBinding.ConverterParameter = "1";
                        break;
                    case 5:
                        valueBinding.Path = new PropertyPath("QtyRho");
                        valueBinding.Converter = new NumToStringConverter();
                        valueBinding.ConverterParameter = "1";
                        break;
                    case 6:
                        valueBinding.Path = new PropertyPath("QtyCharm");
                        valueBinding.Converter = new NumToStringConverter();
                        valueBinding.ConverterParameter = "1";
                        break;
                    case 7:
                        valueBinding.Path = new PropertyPath("QtyVanna");
                        valueBinding.Converter = new NumToStringConverter();
                        valueBinding.ConverterParameter = "1";
                        break;
                    case 8:
                        valueBinding.Path = new PropertyPath("QtyVomma");
                        valueBinding.Converter = new NumToStringConverter();
                        valueBinding.ConverterParameter = "1";
                        break;
                    case 9:
                        valueBinding.Path = new PropertyPath("QtySpeed");
                        valueBinding.Converter = new NumToStringConverter();
                        valueBinding.ConverterParameter = "1";
                        break;
                    case 10:
                        valueBinding.Path = new PropertyPath("QtyZomma");
                        valueBinding.Converter = new NumToStringConverter();
                        valueBinding.ConverterParameter = "1";
                        break;
                    case 11:
                        valueBinding.Path = new PropertyPath("CallOI");
                        break;
                    case 12:
                        valueBinding.Path = new PropertyPath("PutOI");
                        break;
                    case 13:
                        valueBinding.Path = new PropertyPath("NetOI");
                        break;
                    case 14:
                        valueBinding.Path = new PropertyPath("TodayNetQty");
                        break;
                    case 15:
                        valueBinding.Path = new PropertyPath("TodayFillQty");
                        break;
                    case 16:
                        valueBinding.Path = new PropertyPath("QtyTimeValue");
                        // "N0" shows the value with thousands separators and no decimal places.
                        valueBinding.StringFormat = "N0";
                        break;
                    case 17:
                        valueBinding.Path = new PropertyPath("PNL");
                        break;
                    case 18:
                        valueBinding.Path = new PropertyPath("TheoPNL");
                        break;
                    case 19:
                        valueBinding.Path = new PropertyPath("RightQty");
                        break;
                    case 20:
                        valueBinding.Path = new PropertyPath("YdOrgNetQty");
                        break;
                    case 21:
                        valueBinding.Path = new PropertyPath("TotalQty");
                        break;
                    case 22:
                        valueBinding.Path = new PropertyPath("OpenQty");
                        break;
                    case 23:
                        valueBinding.Path = new PropertyPath("PosFillRatio");
                        break;
                }
                // The binding source is set explicitly, so it does not depend on the DataContext
                // that is also assigned below.
                valueBinding.Source = oData;
                valueBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                BindingOperations.SetBinding(valueText, TextBlock.TextProperty, valueBinding);

                valueText.DataContext = oData;

                gd.Children.Add(valueText);

                bd.Child = gd;

                // Passes the Grid row number (i+1) and the column type, so each cell's
                // GridDataInfo knows its own row when Border_MouseLeftButtonUp broadcasts the
                // selection.
                GridDataInfo oInfo = new GridDataInfo(i+1, nType);
                list_gridItem.Add(oInfo);
                bd.DataContext = oInfo;

                Grid.SetColumn(bd, index + 1);
                // Rows 2 to 24; rows 0 and 1 are left for the headers.
                Grid.SetRow(bd, i + 1);
                ColumnGrid.Children.Add(bd);
            }
        }
        #endregion

        #region 功能

        /// <summary>
        /// Takes a List of account strings from the message, keeps its own copy as the exclusion
        /// list, and asks the view model to reapply the filter. Other payloads are ignored.
        /// </summary>
        private void FilterAccount(object obj)
        {
            if (obj is Puzzle.Predefine.Domains.EventPlatformArgs eventPlatformArgs)
            {
                if (eventPlatformArgs.Args is List<String> list_account)
                {
                    // Copied so that later changes to the sender's list do not change this view's
                    // filter.
                    list_filter_account = list_account.ToList();
                    DoFilterAccount();
                }
            }
        }
        private void DoFilterAccount()
        {
            viewModel.DoFilterAccount();
        }

        #endregion

        #region 變更佈局
        #region 第一層設定

        #region Save
        /// <summary>
        /// Saves row-grid column visibility ("1" or "0") and DisplayIndex as two comma lists, both
        /// in Columns order. For example, three columns with the second hidden and the last two
        /// swapped give "1,0,1" and "0,2,1". Only text and template columns are written, so any
        /// other column type would shift the positions.
        /// </summary>
        private void SaveRowColumnSetting()
        {
            try
            {
                List<int> LIST_VISIBLE = new List<int>();
                List<int> LIST_INDEX = new List<int>();
                foreach (DataGridColumn col in RowDataGrid.Columns)
                {
                    DataGridTextColumn textColumn = col as DataGridTextColumn;
                    if (textColumn != null)
                    {
                        LIST_VISIBLE.Add((textColumn.Visibility == Visibility.Visible) ? 1 : 0);
                        LIST_INDEX.Add(textColumn.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn templateColumn = col as DataGridTemplateColumn;
                        if (templateColumn != null)
                        {
                            LIST_VISIBLE.Add((templateColumn.Visibility == Visibility.Visible) ? 1 : 0);
                            LIST_INDEX.Add(templateColumn.DisplayIndex);
                        }
                    }
                }
                Func.SetAppCommonProperty("PositionMonitor_MonthColumnVisible", string.Join(",", LIST_VISIBLE.ToArray()));
                Func.SetAppCommonProperty("PositionMonitor_MonthColumnIndex", string.Join(",", LIST_INDEX.ToArray()));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.WARN, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Restore
        /// <summary>
        /// Restores what SaveRowColumnSetting wrote, padding older settings so that columns added
        /// since are hidden and appended in order. Failures are logged and leave the remaining
        /// columns as they are.
        /// </summary>
        private void RestoreRowColumnSetting()
        {
            try
            {
                string sVisibleSetting = Func.GetAppCommonProperty("PositionMonitor_MonthColumnVisible","").ToString();
                string sIndexSetting = Func.GetAppCommonProperty("PositionMonitor_MonthColumnIndex","").ToString();

                if (sVisibleSetting != "")
                {
                    /// 上次設定的欄位數
                    var split_ori_Setting = sVisibleSetting.Split(new char[] { ',' });
                    List<string> Cols = new List<string>(split_ori_Setting);
                    // If the saved list is shorter than the grid, each new column is marked hidden
                    // and given the next display index. For example, 3 saved entries and 5 columns
                    // add "0,0" to the visibility list and ",3,4" to the index string. The index
                    // string is padded only when a visibility setting exists.
                    if (Cols.Count < RowDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= RowDataGrid.Columns.Count - split_ori_Setting.Length; i++)
                        {
                            Cols.Add("0");
                            sIndexSetting = sIndexSetting + "," + (split_ori_Setting.Length - 1 + i);
                        }
                    }

                    // Only text columns get their visibility restored here; template columns keep
                    // the visibility set in XAML.
                    foreach (DataGridColumn col in RowDataGrid.Columns)
                    {
                        DataGridTextColumn dgtextCol = col as DataGridTextColumn;
                        if (dgtextCol != null)
                        {
                            int Index = RowDataGrid.Columns.IndexOf(dgtextCol);
                            if (Cols.Count > Index)
                            {
                                if (Cols[Index] == "0")
                                    dgtextCol.Visibility = Visibility.Collapsed;
                                else
                                    dgtextCol.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
                // Each saved value is a column's DisplayIndex, and its position is the column's
                // index in Columns.
                if (sIndexSetting != "")
                {
                    var split_ori_Index = sIndexSetting.Split(new char[] { ',' });

                    int[] intArr = new int[split_ori_Index.Length];
                    for (int i = 0; i < split_ori_Index.Length; i++)
                    {
                        // Inverts the mapping so that intArr[display position] holds the column
                        // index. For "0,2,1" this gives intArr = [0, 2, 1]. A malformed value, or
                        // one that is not a valid position, throws and is logged.
                        intArr[int.Parse(split_ori_Index[i])] = i;
                    }

                    // Assigns display positions in ascending order: column 0 gets 0, column 2 gets
                    // 1 and column 1 gets 2, so earlier assignments are not shifted by later ones.
                    for (var i = 0; i < intArr.Length; i++)
                    {
                        if (RowDataGrid.Columns.Count > intArr[i])
                            RowDataGrid.Columns[intArr[i]].DisplayIndex = i;
                    }
                }

                // Attached only after the restore, so the DisplayIndex changes made above do not
                // each trigger a save.
                RowDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(RowGrid_ColumnDisplayIndexChanged);
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.WARN, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region SetDefault
        /// <summary>
        /// Reapplies the default column visibility when it differs from the saved value, then saves
        /// the result. Display order is not reset, so the current order is saved with the new
        /// visibility.
        /// </summary>
        private void RestoreRowGridDefault()
        {
            string sVisibleSetting = Func.GetAppCommonDefaultProperty("PositionMonitor_MonthColumnVisible", "").ToString();
            string sOriValue = Func.GetAppCommonProperty("PositionMonitor_MonthColumnVisible", "").ToString();

            // Nothing changes when the saved value already equals the default.
            if (sOriValue == sVisibleSetting)
                return;

            if (sVisibleSetting != "")
            {
                var split_ori_Setting = sVisibleSetting.Split(new char[] { ',' });
                List<string> Cols = new List<string>(split_ori_Setting);
                if (Cols.Count < RowDataGrid.Columns.Count)
                {
                    for (int i = 1; i <= RowDataGrid.Columns.Count - split_ori_Setting.Length; i++)
                    {
                        Cols.Add("0");
                    }
                }
                foreach (DataGridColumn col in RowDataGrid.Columns)
                {
                    DataGridTextColumn dgtextCol = col as DataGridTextColumn;
                    if (dgtextCol != null)
                    {
                        int Index = RowDataGrid.Columns.IndexOf(dgtextCol);
                        if (Cols.Count > Index)
                        {
                            if (Cols[Index] == "0")
                                dgtextCol.Visibility = Visibility.Collapsed;
                            else
                                dgtextCol.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            else
            {
                // An empty default makes every text column visible.
                foreach (DataGridColumn col in RowDataGrid.Columns)
                {
                    DataGridTextColumn dgtextCol = col as DataGridTextColumn;
                    if (dgtextCol != null)
                    {
                        dgtextCol.Visibility = Visibility.Visible;
                    }
                }
            }
            // Saves both lists, so the default visibility becomes the stored setting.
            this.SaveRowColumnSetting();
        }
        #endregion

        #region 更新顯示結果
        /// <summary>
        /// Saves after every user reorder of row-grid columns, keeping the stored index list
        /// current.
        /// </summary>
        private void RowGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            this.SaveRowColumnSetting();
        }

        /// <summary>
        /// Applies the settings window's check states to a DataGrid by matching each column
        /// header's text against the item names; the first matching name wins. Columns with no
        /// match keep their visibility. Only the row DataGrid is saved afterwards.
        /// </summary>
        public void ModifyColumnSetting(DataGrid datagrid)
        {
            try
            {

                foreach (var col in datagrid.Columns)
                {
                    DataGridTextColumn dtCol = col as DataGridTextColumn;
                    if (dtCol != null && dtCol.Header != null)
                    {
                        foreach (var item in ColumnSettingWindow.colDatas)
                        {
                            if (dtCol.Header.ToString() == item.Name)
                            {
                                dtCol.Visibility = (item.Check) ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }

                    }
                    else
                    {
                        var tempCol = col as DataGridTemplateColumn;
                        if (tempCol != null && tempCol.Header != null)
                        {
                            foreach (var item in ColumnSettingWindow.colDatas)
                            {
                                if (tempCol.Header.ToString() == item.Name)
                                {
                                    tempCol.Visibility = (item.Check) ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Other DataGrids are updated but not saved.
                if (datagrid == this.RowDataGrid)
                {
                    this.SaveRowColumnSetting();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.WARN, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #endregion

        #region 第二層設定
        #region Save
        /// <summary>
        /// Saves each column-grid row as "1" if its height is above 0 and "0" otherwise, including
        /// row 0, whose height depends on the month display.
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> LIST_VISIBLE = new List<int>();
                foreach (RowDefinition row in ColumnGrid.RowDefinitions)
                {
                    LIST_VISIBLE.Add((row.Height.Value > 0) ? 1 : 0);
                }
                Func.SetAppCommonProperty("PositionMonitor_ColumnVisible", string.Join(",", LIST_VISIBLE.ToArray()));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.WARN, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Restore
        /// <summary>
        /// Only hides rows. A "0" entry collapses the row, while other values leave the XAML
        /// height, so a hidden row is never shown again here.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                string sSetting = Func.GetAppCommonProperty("PositionMonitor_ColumnVisible","").ToString();
                if (sSetting != "")
                {
                    int Cols = ColumnGrid.RowDefinitions.Count;
                    /// 上次設定的欄位數
                    var split_ori_Setting = sSetting.Split(new char[] { ',' });
                    List<string> Values = new List<string>(split_ori_Setting);
                    // Rows added since the setting was saved are padded with "0", so they start
                    // hidden.
                    if (Values.Count < Cols)
                    {
                        for (int i = 1; i <= Cols - split_ori_Setting.Length; i++)
                        {
                            Values.Add("0");
                        }
                    }

                    for (int i = 0; i < Cols; i++)
                    {
                        var item = ColumnGrid.RowDefinitions.ElementAt(i);
                        if (Values.Count > i)
                        {
                            if (Values[i] == "0")
                                item.Height = new GridLength(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.WARN, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region SetDefault
        /// <summary>
        /// Brings row visibility back to the stored default. Unlike RestoreColumnSetting, it also
        /// reopens collapsed rows at height 22, and an empty default shows every row. The result is
        /// then saved.
        /// </summary>
        private void RestoreGridDefault()
        {
            string sSetting = Func.GetAppCommonDefaultProperty("PositionMonitor_ColumnVisible","").ToString();
            string sOriValue = Func.GetAppCommonProperty("PositionMonitor_ColumnVisible", "").ToString();

            // Returns early when the saved value already equals the default.
            if (sSetting == sOriValue)
                return;

            int Cols = ColumnGrid.RowDefinitions.Count;

            if (sSetting != "")
            {
                /// 上次設定的欄位數
                var split_ori_Setting = sSetting.Split(new char[] { ',' });
                List<string> Values = new List<string>(split_ori_Setting);
                if (Values.Count < Cols)
                {
                    for (int i = 1; i <= Cols - split_ori_Setting.Length; i++)
                    {
                        Values.Add("0");
                    }
                }

                for (int i = 0; i < Cols; i++)
                {
                    var item = ColumnGrid.RowDefinitions.ElementAt(i);
                    if (Values.Count > i)
                    {
                        // Rows marked "0" collapse; other rows are reopened at 22 only if they are
                        // currently collapsed, so a row that is already visible keeps its height.
                        if (Values[i] == "0")
                            item.Height = new GridLength(0);
                        else if (item.Height.Value == 0)
                            item.Height = new GridLength(22);
                    }
                }
            }
            else
            {
                // Without a default, every collapsed row is shown at height 22.
                for (int i = 0; i < Cols; i++)
                {
                    var item = ColumnGrid.RowDefinitions.ElementAt(i);
                    if (item.Height.Value == 0)
                    {
                        item.Height = new GridLength(22);
                    }
                }
            }
            this.SaveColumnSetting();
        }
        #endregion

        #region 更新顯示結果
        /// <summary>
        /// Applies the settings window's check states to the code-built grid by matching each row
        /// label in column 0 against the item names, then setting that row's height to 22 or 0.
        /// Only ColumnGrid is saved afterwards.
        /// </summary>
        public void ModifyColumnSetting(Grid datagrid)
        {
            try
            {
                foreach (Border bd in datagrid.Children.Cast<Border>().ToList())
                {
                    // Stops at the first child outside column 0. This relies on the label Borders
                    // coming before the generated cells in Children.
                    if (Grid.GetColumn(bd) != 0)
                        break;

                    int iRow = Grid.GetRow(bd);
                    // The label text identifies the row; labels that are empty are skipped.
                    string sColumnName = (bd.Child as TextBlock).Text;
                    if (!string.IsNullOrEmpty(sColumnName))
                    {
                        foreach (var item in ColumnSettingWindow.colDatas)
                        {
                            if (sColumnName == item.Name)
                            {
                                // Changes the height of the row the label sits in, so the label
                                // and all value cells in that row are shown or hidden together.
                                datagrid.RowDefinitions.ElementAt(iRow).Height = (item.Check) ? new GridLength(22) : new GridLength(0);
                                break;
                            }
                        }
                    }
                }
                if (datagrid == this.ColumnGrid)
                    SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.WARN, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #endregion

        #region 第三層設定
        #region ShowSettingWindow
        /// <summary>
        /// Opens the column settings dialog for the given grid, modal to the caller, and returns
        /// only after the dialog is closed.
        /// </summary>
        private void ShowSettingWindow(Point point, object datagrid)
        {
            try
            {
                ColumnSettingWindow settingWindow = new ColumnSettingWindow(this, datagrid);
                // Places the dialog 100 units above and 70 units left of the click point in screen
                // coordinates.
                settingWindow.Top = point.Y - 100;
                settingWindow.Left = point.X - 70;
                settingWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.WARN, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
