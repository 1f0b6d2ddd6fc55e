/*
 * Code-behind for a futures quote grid widget: the constructor wires grid events, subscribes to a
 * per-instance column message and attaches the right-click menu. Event platform messages on this
 * widget's channel either replace the account filter or apply lists of class types grouped by
 * exchange. When class types are applied, the first group lands in this widget and later groups
 * open as tabs, or every group opens as a tab in new-tab mode. Layout save and restore round-trip
 * the view model's current class as JSON. Clicks on grid cells open order widgets or publish a
 * symbol change, depending on the clicked column's header text. Column visibility comes from a
 * comma-separated application property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Utilities;
using FuturesMarketGrid.ViewModels;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Menu;

namespace FuturesMarketGrid.Views
{
    /// <summary>
    /// FuturesMarketGridView.xaml 的交互逻辑
    /// </summary>
    public partial class FuturesMarketGridView : Widget
    {
        /// <summary>
        /// Written as the layout Tag when the widget has no Tag of its own.
        /// </summary>
        private const string NoSymbolString = "Select Symbol";
        /// <summary>
        /// Read from the DataContext set by the XAML, and most handlers use it without a null
        /// check.
        /// </summary>
        private FuturesMarketGridViewModel viewModel = null;
        private readonly IGobalSetting gobalSetting = null;
        private readonly Predefine.Interfaces.Infrastructure.Config.IConfigStore configStore = null;
        private readonly IRTDService rTDService = null;
        private Model.DataGridColumnControler dataGridColumnControler = null;
        /// <summary>
        /// Static, so every grid instance writes to the module's single logger.
        /// </summary>
        private readonly static ICommonLogs commonLogs = FuturesMarketGridModule.Logger;
        public IEventPlatformFactory eventPlatformFactory = null;
        private ContextMenu DataGridRightButtonMenu = null;
        /// <summary>
        /// Static, so one column-settings window is shared by all grid instances;
        /// ColumnsButton_Click reuses it while it is still loaded.
        /// </summary>
        public static DataGridColumnsView setting_win = null;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="eventPlatformFactory"></param>
        /// <param name="gobalSetting"></param>
        /// <param name="configStore"></param>
        /// <param name="rTDService"></param>
        public FuturesMarketGridView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting, Predefine.Interfaces.Infrastructure.Config.IConfigStore configStore, IRTDService rTDService)
        {
            // This must run first so that PART_DataGrid, DataContext and Resources exist before
            // the lines below read them.
            InitializeComponent();
            viewModel = this.DataContext as FuturesMarketGridViewModel;
            this.gobalSetting = gobalSetting;
            this.configStore = configStore;
            this.rTDService = rTDService;
            this.PART_DataGrid.MouseLeftButtonUp += PART_DataGrid_MouseLeftButtonUp;
            //订阅 表格表头列隐藏显示 消息
            I4Framework.Func.RegisterMessage(this, "FuturesMarketGrid_ChangeColumnShowHide" + GetHashCode(), false);
            this.eventPlatformFactory = eventPlatformFactory;
            // The same menu instance is later shown or hidden item by item in
            // PART_DataGrid_ContextMenuOpening.
            DataGridRightButtonMenu = this.Resources["DataGridRightButtonMenu"] as ContextMenu;
            this.PART_DataGrid.ContextMenu = DataGridRightButtonMenu;
            this.PART_DataGrid.ContextMenuOpening += PART_DataGrid_ContextMenuOpening;
            this.PART_DataGrid.SelectionChanged += PART_DataGrid_SelectionChanged;
        }

        /// <summary>
        /// Tracks the selected row for the context-menu buttons. The field is cleared first, so
        /// selecting a non-quote row such as a group header leaves it null.
        /// </summary>
        private void PART_DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            quoteItemModel = null;
            if (this.PART_DataGrid.SelectedItem != null && this.PART_DataGrid.SelectedItem is QuoteItemModel)
            {
                QuoteItemModel item = this.PART_DataGrid.SelectedItem as QuoteItemModel;
                quoteItemModel = item;
            }
        }

        /// <summary>
        /// When this is null, the context menu shows only the column-settings item and every action
        /// button does nothing.
        /// </summary>
        private QuoteItemModel quoteItemModel = null;
        private void PART_DataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // With no quote row selected, every menu item is collapsed except the one whose header
            // equals the localized column-settings string, and every separator is collapsed too.
            if (quoteItemModel == null)
            {
                foreach (var item in DataGridRightButtonMenu.Items)
                {
                    MenuItem menuItem = item as MenuItem;
                    if (menuItem != null)
                    {
                        // The match is on header text, so a menu header that differs from this
                        // resource string would be hidden as well.
                        if (menuItem.Header.ToString() != I4Framework.Func.GetResource("FuturesMarketGridView.ColumnsSetting", "").ToString())
                        {
                            menuItem.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        Separator separator = item as Separator;
                        if (separator != null)
                        {
                            separator.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            else
            {
                // With a quote row selected, every item and separator collapsed on an earlier
                // opening is made visible again.
                foreach (var item in DataGridRightButtonMenu.Items)
                {
                    MenuItem menuItem = item as MenuItem;
                    if (menuItem != null)
                    {
                        menuItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        Separator separator = item as Separator;
                        if (separator != null)
                        {
                            separator.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            // The key must be built exactly as in the constructor, from the same prefix and this
            // instance's hash code, or the registration stays alive.
            I4Framework.Func.UnRegisterMessage(this, "FuturesMarketGrid_ChangeColumnShowHide" + GetHashCode());

            // The column controller exists only if UserControl_Loaded ran, which is why it is
            // checked for null.
            viewModel.Release();
            if (dataGridColumnControler != null)
            {
                dataGridColumnControler.Dispose();
            }

        }

        /// <summary>
        /// Only EventPlatformArgs whose Args is a List&lt;string&gt; change the filter; any other
        /// payload is ignored.
        /// </summary>
        private void FilterAccount(object obj)
        {
            if (obj is Puzzle.Predefine.Domains.EventPlatformArgs)
            {
                var args = obj as Puzzle.Predefine.Domains.EventPlatformArgs;
                if (args.Args is List<string>)
                {
                    var arr = args.Args as List<string>;
                    // ToList stores a new list, so later changes to the sender's list do not alter
                    // this filter.
                    viewModel.list_filter_account = arr.ToList();
                    DoFilterAccount();
                }
            }
        }

        private void DoFilterAccount()
        {
            // Called right after list_filter_account is replaced, so both view-model updates run
            // against the new account list.
            viewModel.UpdatePositionQty("");
            viewModel.UpdateWorkingOrderQty("");
        }

        protected override void OnEventPlatformMessage(object obj)
        {
            var e = obj as Puzzle.Predefine.Domains.EventPlatformArgs;
            // Messages for other channels are dropped here, so several grid instances can share
            // the event platform.
            if (e != null && e.Guid == channel)
            {
                switch (e.EventPlatformChannel)
                {
                    case Puzzle.Predefine.Enum.EventPlatformChannelEnum.FilterAccount: FilterAccount(obj); ; break;
                    case Puzzle.Predefine.Enum.EventPlatformChannelEnum.AddNewTab:
                        {
                            var addNewTabArgs = e as Puzzle.Predefine.Domains.AddNewTabEventPlatformArgs;
                            // Only AddNewTabEventPlatformArgs can ask for new tabs; plain
                            // EventPlatformArgs always take the else branch below.
                            bool isFirstApplyClassType = addNewTabArgs != null ? addNewTabArgs.IsAddNewTab : false;
                            var list = e.Args as List<Puzzle.Predefine.Domains.ClassTypeInfo>;
                            if (list != null)
                            {
                                // Non-futures entries are dropped here, so a list without any
                                // futures yields an empty dictionary and no class or tab changes.
                                Dictionary<string, List<ClassTypeInfo>> exchangeGroup = GetExchangeGroup(list);
                                // New-tab mode applies only when the message asks for it and the
                                // view model's IsFirstApplyClassType flag is false.
                                if (isFirstApplyClassType && !viewModel.IsFirstApplyClassType)//如果参数需要新建tab
                                {
                                    // In this mode every exchange group, including the first,
                                    // becomes a tab and this widget's own class is left unchanged.
                                    // Nothing happens if no MDI window is attached.
                                    if (this.mdiWindow != null)
                                    {
                                        // The tabs are added after this message, on the
                                        // window's own thread, where AddTab reads its tab state.
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            int index = 0;
                                            foreach (var item in exchangeGroup)
                                            {
                                                // The third argument is true only for the first
                                                // group enumerated.
                                                this.mdiWindow.AddTab(item.Value, item.Key, index == 0);
                                                ++index;

                                            }
                                        }));
                                    }
                                }
                                else
                                {
                                    // The first group enumerated is applied to this widget and
                                    // each later group opens as a tab. For groups X and Y, X fills
                                    // this grid and Y becomes a new tab.
                                    int index = 0;
                                    foreach (var item in exchangeGroup)
                                    {
                                        if (index == 0)
                                        {
                                            this.ApplyClass(item.Value);
                                        }
                                        else
                                        {
                                            // index is never 0 in this branch, so these tabs
                                            // always receive false.
                                            this.mdiWindow.AddTab(item.Value, item.Key, index == 0);
                                        }
                                        ++index;
                                    }
                                }

                                // Re-applies the stored column visibility, blocking until the UI
                                // thread has done so.
                                Dispatcher.Invoke(() =>
                                {
                                    this.ChangeGridVisibleByRecord();
                                });
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// 根据分类分组
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private Dictionary<string, List<ClassTypeInfo>> GetExchangeGroup(List<ClassTypeInfo> list)
        {
            // Groups futures class types by exchange name, keeping list order within each group.
            // For [A futures on X, B spot on X, C futures on Y] the result is {X: [A], Y: [C]}.
            Dictionary<string, List<ClassTypeInfo>> dictionary = new Dictionary<string, List<ClassTypeInfo>>();
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].SymbolType != SymbolType.Futures)
                {
                    continue;
                }
                if (!dictionary.ContainsKey(list[i].ExchangeInfo.Name))
                {
                    dictionary.Add(list[i].ExchangeInfo.Name, new List<ClassTypeInfo>());
                }
                dictionary[list[i].ExchangeInfo.Name].Add(list[i]);
            }
            return dictionary;
        }

        /// <summary>
        /// The title is read only after SetClass has run, so it reflects the newly applied class.
        /// </summary>
        private void ApplyClass(List<ClassTypeInfo> list)
        {
            viewModel.SetClass(list);
            this.ChangeTitle(viewModel.Title);
        }
        /// <summary>
        /// 获取布局配置
        /// </summary>
        /// <returns></returns>
        public override string GetSettingString()
        {
            // Data stays empty when there is no current class, which SetSettingString treats as
            // "show the search mask".
            var setting = new LayoutSave();
            if (viewModel.CurrentClass != null)
            {
                setting.Data = Utility.SerializableToJson(viewModel.CurrentClass);
            }
            // Tag is a dependency property, so it is read on the UI thread in case this is called
            // from another thread.
            this.Dispatcher.Invoke(() =>
            {
                setting.Tag = Tag == null ? NoSymbolString : Tag.ToString();
            });

            return setting.Serializable();
        }

        /// <summary>
        /// 设置布局
        /// </summary>
        /// <param name="setting"></param>
        public override void SetSettingString(string setting)
        {
            // An empty setting shows the class search mask and returns before the title is
            // changed.
            if (string.IsNullOrEmpty(setting))
            {
                mdiWindow.ShowSearchMask();//显示金融分类
                return;
            }
            var setting2 = new LayoutSave();
            setting2 = setting2.Deserializable<LayoutSave>(setting);
            if (!string.IsNullOrEmpty(setting2.Data))
            {
                // Data must read back as a Tuple of a string and a HashSet of strings, the form
                // written from CurrentClass in GetSettingString.
                var classInfo = Utility.DeserializableFromJson<Tuple<string, HashSet<string>>>(setting2.Data);
                if (classInfo != null)
                {
                    viewModel.SetClass(classInfo.Item1, classInfo.Item2);
                }
                else
                {
                    mdiWindow.ShowSearchMask();//显示金融分类
                }
            }
            else mdiWindow.ShowSearchMask();//显示金融分类

            // The title is refreshed on every non-empty path, including the ones that only showed
            // the search mask.
            this.ChangeTitle(viewModel.Title);

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Start runs on every Loaded, while the column controller is created and applied only
            // on the first one.
            viewModel.Start();

            if (dataGridColumnControler == null)
            {
                dataGridColumnControler = new Model.DataGridColumnControler(configStore, PART_DataGrid);

                dataGridColumnControler.Apply();
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// 创建新的tab的参数
        /// </summary>
        /// <param name="mdiWindow"></param>
        /// <param name="parameter"></param>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            // Any parameter that is not a List<ClassTypeInfo> is ignored, leaving the class and
            // title unchanged.
            var arr = parameter as List<ClassTypeInfo>;
            if (arr != null)
            {
                ApplyClass(arr);
            }
        }

        private void PART_DataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each column's width is set to 1 and then back to Auto. Assigning Auto to a column
            // that is already Auto changes nothing, so the detour forces a fresh auto-size to the
            // current content.
            foreach (DataGridColumn column in PART_DataGrid.Columns)
            {
                column.Width = 1;
                column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            }
        }


        private void border_month_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The clicked border's Tag holds a group name. Only the first GroupItemModel with that
            // name is toggled, and its two arrow paths, found by name, swap visibility to match.
            Border mouth = sender as Border;
            string groupName = mouth.Tag.ToString();
            foreach (var item in viewModel.ItemsSource)
            {
                if (item is GroupItemModel)
                {
                    var group = item as GroupItemModel;
                    if (group.GroupName == groupName)
                    {
                        group.IsExpanded = !group.IsExpanded;
                        Path path1 = mouth.FindName("path1") as Path;
                        Path path2 = mouth.FindName("path2") as Path;
                        if (group.IsExpanded)
                        {
                            path1.Visibility = Visibility.Visible;
                            path2.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            path1.Visibility = Visibility.Collapsed;
                            path2.Visibility = Visibility.Visible;
                        }
                        break;
                    }
                }
            }
        }

        private void ColumnsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new window is created only when none exists or the old one has unloaded;
                // otherwise the loaded window is pointed at this grid.
                if (setting_win == null || !setting_win.IsLoaded)
                    setting_win = new DataGridColumnsView(this, PART_DataGrid);
                else
                    setting_win.parent = this;//将setting_win的触发源设为该控件
                                              //包含该控件的窗体
                Window win = Window.GetWindow(this);
                setting_win.Owner = win;
                // ShowDialog blocks until the window closes. Any exception from building or
                // showing it is swallowed.
                setting_win.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 鼠标左键单击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PART_DataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Cleared on every click, so a click that resolves to no quote row opens nothing.
                _qSelectposData = null;
                DependencyObject obj = (DependencyObject)e.OriginalSource;
                // Walks up the visual tree from the clicked element to the nearest cell, column
                // header or row. A header click ends with no item, and a click outside all three
                // returns.
                while (obj != null && obj is DataGridCell == false && obj is DataGridColumnHeader == false && obj is DataGridRow == false)
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }
                if (obj == null)
                    return;
                if (obj is DataGridRow)//如果是行
                {
                    DataGridRow datagridrow = obj as DataGridRow;
                    // The container index is used to look up the bound item, and non-quote items
                    // such as group rows give null.
                    int line_num = FindRowIndex(datagridrow);
                    QuoteItemModel item = PART_DataGrid.Items[line_num] as QuoteItemModel;
                    if (item != null)
                    {
                        _qSelectposData = item;
                    }
                }
                else if (obj is DataGridCell)//列
                {
                    // A cell sits inside its row, so the walk continues up to the DataGridRow.
                    while (obj != null && obj is DataGridRow == false)
                    {
                        obj = VisualTreeHelper.GetParent(obj);
                    }
                    var row = obj as DataGridRow;
                    if (row != null)
                    {
                        int line_num = FindRowIndex(row);
                        QuoteItemModel item = PART_DataGrid.Items[line_num] as QuoteItemModel;
                        if (item != null)
                        {
                            _qSelectposData = item;
                        }
                    }
                }
                // The clicked column is taken from CurrentCell, while the item comes from the
                // visual-tree walk above.
                DataGridCellInfo dataCell = PART_DataGrid.CurrentCell;
                string posStr = I4Framework.Func.GetResource("FuturesMarketGridView.Position", "净仓").ToString();
                string bidqtyStr = I4Framework.Func.GetResource("FuturesMarketGridView.BidQty", "买量").ToString();
                string askqtyStr = I4Framework.Func.GetResource("FuturesMarketGridView.AskQty", "卖量").ToString();
                string bidStr = I4Framework.Func.GetResource("FuturesMarketGridView.Bid", "买价").ToString();
                string askStr = I4Framework.Func.GetResource("FuturesMarketGridView.Ask", "卖价").ToString();
                string position_value = "";
                double outvalue1 = 0;
                FrameworkElement fe = new FrameworkElement();
                fe.DataContext = dataCell.Item;
                if (fe.Tag != null)
                {
                    position_value = fe.Tag.ToString();
                    if (!double.TryParse(position_value, out outvalue1))
                        position_value = "";
                }
                // The action depends on header text, checked in order: position first, then bid or
                // bid quantity, then ask or ask quantity. Any other column publishes a symbol
                // change.
                if (PART_DataGrid.CurrentCell.Column != null)
                {
                    if (_qSelectposData != null)
                    {
                        // A position click opens the order box with price "0" and the row's
                        // Position as the quantity; bid and ask clicks pass that price with
                        // quantity "1".
                        if (PART_DataGrid.CurrentCell.Column.Header.ToString().Contains(posStr))
                            SendOpenWidget(_qSelectposData.Symbol, GobalSetting.OrderBoxType, "0", _qSelectposData.Position.ToString(), "", "", "", SymbolType.Spot, true);
                        else if (PART_DataGrid.CurrentCell.Column.Header.ToString().Contains(bidStr) || PART_DataGrid.CurrentCell.Column.Header.ToString().Contains(bidqtyStr))
                            SendOpenWidget(_qSelectposData.Symbol, GobalSetting.OrderBoxType, _qSelectposData.Bid, "1", "", "", "", SymbolType.Spot, true);
                        else if (PART_DataGrid.CurrentCell.Column.Header.ToString().Contains(askStr) || PART_DataGrid.CurrentCell.Column.Header.ToString().Contains(askqtyStr))
                            SendOpenWidget(_qSelectposData.Symbol, GobalSetting.OrderBoxType, _qSelectposData.Ask, "1", "", "", "", SymbolType.Spot, true);
                        else//打开品种信息
                        {
                            // The symbol info is published with Guid.Empty on the ChangeSymbol
                            // channel.
                            var symbol = this.viewModel.symbolInfoService.GetSymbolInfo(_qSelectposData.Symbol);
                            var args = new EventPlatformArgs(this, Guid.Empty);
                            args.Args = symbol;
                            eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChangeSymbol).Publish(args);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// IndexFromContainer returns -1 for a row this grid did not generate. The Items lookup
        /// then throws, and the caller's catch swallows the exception.
        /// </summary>
        private int FindRowIndex(DataGridRow row)
        {
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            return dataGrid.ItemContainerGenerator.IndexFromContainer(row);
        }

        /// <summary>
        /// 锁定当前行记录
        /// </summary>
        QuoteItemModel _qSelectposData = null;

        /// <summary>
        /// 极速下单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenFlashOrderBoxButton_Click(object sender, RoutedEventArgs e)
        {
            // The menu handlers use the item tracked by SelectionChanged, not the one tracked by
            // the click handler.
            if (quoteItemModel != null)
            {
                SendOpenWidget(quoteItemModel.Symbol, MenuGroupItems.ItemOrder_FlashOrders, "0", "1", "", "", "", SymbolType.Spot, true);
            }
        }

        /// <summary>
        /// 打开技术分析
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenTechnologyChartButton_Click(object sender, RoutedEventArgs e)
        {
            if (quoteItemModel != null)
            {

                // Uses the short SendOpenWidget overload with only the symbol and widget type.
                SendOpenWidget(quoteItemModel.Symbol, MenuGroupItems.ItemAnalysis_TechnologyChartView);
            }
        }

        /// <summary>
        /// 打开订单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenOrderTicketButton_Click(object sender, RoutedEventArgs e)
        {
            if (quoteItemModel != null)
            {
                SendOpenWidget(quoteItemModel.Symbol, MenuGroupItems.ItemOrder_OrderTicketView, "0", "1", "", "", "", SymbolType.Spot, true);
            }
        }

        /// <summary>
        /// 打开分时成交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenTimeAndSalesButton_Click(object sender, RoutedEventArgs e)
        {
            if (quoteItemModel != null)
            {
                SendOpenWidget(quoteItemModel.Symbol, MenuGroupItems.ItemQuote_TimeAndSales, "0", "1", "", "", "", SymbolType.Spot, true);
            }
        }

        private void CurrentRTDButton_Click(object sender, RoutedEventArgs e)
        {
            if (quoteItemModel != null)
            {
                // Copies RTD data for the selected symbol only.
                rTDService.SetRTDToClipboard(quoteItemModel.Symbol);
            }
        }

        private void AllRTDButton_Click(object sender, RoutedEventArgs e)
        {
            // Collects every quote row in ItemsSource order, skipping group rows, so all visible
            // symbols go to the clipboard in one call.
            var userControlSymbols = new List<string>();
            foreach (var item in viewModel.ItemsSource)
            {
                var quoteItemModel = item as QuoteItemModel;
                if (quoteItemModel != null)
                {
                    userControlSymbols.Add(quoteItemModel.Symbol);
                }
            }
            rTDService.SetRTDToClipboard(userControlSymbols.ToArray());
        }

        /// <summary>
        /// 打开走势图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenTrendChartButton_Click(object sender, RoutedEventArgs e)
        {
            if (quoteItemModel != null)
            {
                SendOpenWidget(quoteItemModel.Symbol, MenuGroupItems.ItemAnalysis_CandlestickChart, "0", "1", "", "", "", SymbolType.Spot, true);
            }
        }

        /// <summary>
        /// 消息接收函数
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="MsgType">消息类型</param>
        /// <param name="MsgData">消息数据</param>
        /// <param name="Group">消息级别</param>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            // Only the key built with this instance's hash code matches, so column messages meant
            // for other grids are ignored.
            if (Group.ToString() == "FuturesMarketGrid_ChangeColumnShowHide" + GetHashCode())
            {
                ChangeGridVisibleByRecord();
            }
        }

        /// <summary>
        /// 改变表头列的显示/隐藏
        /// </summary>
        public void ChangeGridVisibleByRecord()
        {
            try
            {
                // The property is a comma-separated list of flags for the columns after the first.
                // For "1,0,1", columns 1 and 3 are shown, column 2 is hidden and column 4 onward
                // are shown.
                string columnVis = I4Framework.Func.GetAppCommonProperty("FuturesMarketGrid_ColumnVisible", "").ToString();
                if (columnVis != "")
                {
                    string[] colVisArray = columnVis.Split(',');

                    foreach (DataGridColumn dataGridColumn in PART_DataGrid.Columns)
                    {
                        // Column 0 is always left visible, and every later column is shifted down
                        // by one to index the flag array.
                        int index = PART_DataGrid.Columns.IndexOf(dataGridColumn);
                        //代码栏常显
                        if (index == 0)
                        {
                            continue;
                        }
                        //所有表头从第2列开始遍历 2 - 1 = 1对应识别数组初始值
                        index--;
                        // Columns beyond the stored flags stay visible, so newly added columns
                        // appear by default.
                        if (index >= colVisArray.Count())//添加了新的表头的情况 显示新表头
                            dataGridColumn.Visibility = Visibility.Visible;
                        else
                            dataGridColumn.Visibility = (colVisArray[index] == "1") ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, leaving visibility as far as it was
                // applied.
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void BuySellGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
