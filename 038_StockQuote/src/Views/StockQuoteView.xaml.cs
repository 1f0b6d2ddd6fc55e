/*
 * Shows a quote grid for futures contracts, fills its position and working-order columns from
 * order-service events, and opens other widgets or copies RTD data from the row picked by the
 * user. The constructor subscribes to the order service, queries its data, applies the saved
 * column visibility and order, and renames context-menu items. Data comes in through order-service
 * callbacks, which update the view model's per-account dictionaries and then ask it to refresh.
 * Contract lists arrive either through the event platform (AddNewTab), through SetNewTabParameter
 * or through a saved setting string, and all of these end in InitialTab. Column visibility and
 * order are stored as app-wide properties, and a column move is broadcast so that every StockQuote
 * instance re-applies the same order.
 */
using I4Framework;
using static I4Framework.Define;
using Prism.Modularity;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;

using StockQuote.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace StockQuote.Views
{
    /// <summary>
    /// StockQuoteView.xaml 的交互逻辑
    /// </summary>
    public partial class StockQuoteView : Widget
    {
        /// <summary>
        /// Taken from the DataContext set up by the XAML, so it is null if that DataContext is not
        /// a StockQuoteViewModel.
        /// </summary>
        StockQuoteViewModel m_objViewModel;
        ISymbolInfoService m_objSymbolInfoService;
        IRTDService m_objRTDService;
        IOrderService m_objOrderService;
        IEventPlatformFactory m_objEventPlatformFactory;
        /// <summary>
        /// Fetched from Resources in the constructor; ContextMenuOpening shows and hides its items
        /// depending on whether a quote row is selected.
        /// </summary>
        ContextMenu DataGridRightButtonMenu = null;
        /// <summary>
        /// The selected row, kept by SelectionChanged; the menu handlers act on it and log a
        /// failure when it is null.
        /// </summary>
        QuoteItemModel objQuoteItemModel = null;
        /// <summary>
        /// Static, so every StockQuoteView shares one column-settings window; ColumnsButton_Click
        /// reuses it while it is still loaded.
        /// </summary>
        public static DataGridColumnsView setting_win = null;
        public StockQuoteView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting, ISymbolInfoService symbolInfoService, IRTDService objRTDService, IOrderService orderService)
        {
            InitializeComponent();

            // Must come after InitializeComponent, which creates the DataContext that is read
            // here.
            m_objViewModel = this.DataContext as StockQuoteViewModel;

            m_objSymbolInfoService = symbolInfoService;

            m_objRTDService = objRTDService;

            m_objOrderService = orderService;

            m_objEventPlatformFactory = eventPlatformFactory;

            // The handlers are attached before the two queries below, so a reply to those queries
            // is not missed.
            m_objOrderService.OnWorgingOrderQty += OrderService_OnWorgingOrderQty;

            m_objOrderService.OnPosition += OrderService_OnPosition;

            m_objOrderService.OnPositionRemove += OnPositionRemove;

            // 初始死料
            m_objOrderService.QueryWorkingOrderQty("");
            // Empty strings and null are passed for every filter argument of the position query.
            m_objOrderService.QueryPosition("", "", "", null, "");


            // Visibility is applied before the saved order, and both read values saved under the
            // same keys that the broadcast messages registered just below carry.
            ChangeGridVisibleByRecord();
            RestoreColumnSetting();
            Func.RegisterMessage(this, "StockQuote_ColumnVisible");
            Func.RegisterMessage(this, "StockQuote_ColumnOrder");



            // The same menu instance is used for the grid and by ContextMenuOpening, so hiding
            // items there affects this menu.
            DataGridRightButtonMenu = Resources["DataGridRightButtonMenu"] as ContextMenu;
            PART_DataGrid.ContextMenu = DataGridRightButtonMenu;
            PART_DataGrid.ContextMenuOpening += PART_DataGrid_ContextMenuOpening;
            PART_DataGrid.SelectionChanged += PART_DataGrid_SelectionChanged;

            // 变更右键菜单
            try
            {
                // Each line of the file is "current header,new header". Lines without a comma are
                // ignored, and only the first menu item whose header matches is renamed. The file is
                // the workspace menu's ("ControlName,title" lines): the items that open a widget carry
                // that widget's ControlName and take the menu's title for it. As 024 and 042 do, the
                // culture's copy is preferred and the one beside the program is the fallback.
                string strFilePath = Prop.AppCulturePath  +  "widget_menu.txt";
                // A missing culture copy falls back to the root copy. If neither file exists, the
                // menu keeps its XAML headers.
                if (!System.IO.File.Exists(strFilePath))
                    strFilePath = Prop.AppRootPath + "widget_menu.txt";
                if (System.IO.File.Exists(strFilePath))
                {
                    ContextMenu menu = Resources["DataGridRightButtonMenu"] as ContextMenu;
                    if (menu != null)
                    {
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(strFilePath))
                        {
                            string strLine;

                            while ((strLine = sr.ReadLine()) != null)
                            {
                                // With "A,B,C" only spl[1] ("B") is used. Any text after a second
                                // comma is ignored.
                                string[] spl = strLine.Split(',');

                                if (spl.Length > 1)
                                {
                                    foreach(var m in menu.Items)
                                    {
                                        MenuItem item = m as MenuItem;
                                        // The header is compared as text, so an item whose Header
                                        // is null would throw here; the catch below logs it and
                                        // stops renaming.
                                        if (item != null && item.Header.ToString() == spl[0])
                                        {
                                            item.Header = spl[1];
                                            break;
                                        }
                                    }
                                }
                            }
                        }             
                    }
                }
            }
            catch(Exception ex)
            {
                // A failure while reading the file only stops the renaming; the rest of the
                // constructor has already run.
                StockQuoteModule.WriteLog(ex.ToString(), true);
            }
            
        }

        private void PART_DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reset first, so selecting a group row or clearing the selection leaves no stale
            // contract behind for the menu handlers.
            objQuoteItemModel = null;
            if (PART_DataGrid.SelectedItem != null)
            {
                if (PART_DataGrid.SelectedItem is QuoteItemModel)
                {
                    objQuoteItemModel = PART_DataGrid.SelectedItem as QuoteItemModel;
                }
            }
        }

        private void PART_DataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
             // With no quote row selected, only the column-settings and add-indicator items stay.
             // Every other item and separator is collapsed, because the rest of the items need a
             // contract.
             if(objQuoteItemModel == null)
             {
                 foreach(var item in DataGridRightButtonMenu.Items)
                 {
                     if(item is MenuItem)
                     {
                         // Headers are matched against localized resource strings, so a header
                         // changed by widget_menu.txt must still equal the resource text to be
                         // kept.
                         if(((MenuItem)item).Header.ToString() != Func.GetResource("FuturesMarketGridView.ColumnsSetting", "").ToString() && ((MenuItem)item).Header.ToString() != Func.GetResource("StockQuote.AddIndicator", "").ToString())
                         {
                             ((MenuItem)item).Visibility = Visibility.Collapsed;
                         }
                         
                     }
                     else if (item is Separator)
                     {
                         ((Separator)item).Visibility = Visibility.Collapsed;
                     }
                 }
             }
             else
             {
                 // Every item hidden for an empty selection is shown again once a row is selected.
                 foreach(var item in DataGridRightButtonMenu.Items)
                 {
                     if(item is MenuItem)
                     {
                         ((MenuItem)item).Visibility = Visibility.Visible;
                     }
                     else if (item is Separator)
                     {
                         ((Separator)item).Visibility = Visibility.Visible;
                     }
                 }
             }
        }

        /// <summary>
        /// Called for the FilterAccount channel; any payload that is not a List&lt;string&gt; is
        /// ignored.
        /// </summary>
        private void FilterAccount(object obj)
        {
            if (obj is EventPlatformArgs)
            {
                var eventargs = obj as EventPlatformArgs;
                if (eventargs.Args is List<string>)
                {
                    // ToList copies the list, so later changes to the sender's list do not change
                    // the filter.
                    m_objViewModel.list_filter_account = (eventargs.Args as List<string>).ToList();
                    DoFilterAccount();
                }
            }
        }

        #region 填值

        private void DoFilterAccount()
        {
            // Both refreshes get null, as OnPositionRemove does, so that the whole grid is
            // recomputed under the new account filter.
            m_objViewModel.UpdatePosition(null);
            m_objViewModel.UpdateWorkingOrderQty(null);
        }

        /// <summary>
        /// Stores working-order quantity per account and symbol, e.g. acct "A1", symbol "X", Buy, 3
        /// gives dict_workingBuyQty["A1"]["X"] = 3; a later event for the same key overwrites it.
        /// </summary>
        private void OrderService_OnWorgingOrderQty(string acct, string exchange, string symbol, int BSType, int workingQty)
        {
            // Events without an account are dropped before anything is stored or refreshed.
            if (string.IsNullOrEmpty(acct))
                return;

            // An empty symbol, or a BSType that is neither Buy nor Sell, stores nothing, but the
            // refresh below still runs.
            if (!string.IsNullOrEmpty(symbol))
            {
                if (BSType == (int)Puzzle.Predefine.Domains.Services.Order.BSType.Buy)
                {
                    if (!m_objViewModel.dict_workingBuyQty.ContainsKey(acct))
                    {
                        // The inner dictionary is created on the first event for an account.
                        m_objViewModel.dict_workingBuyQty[acct] = new Dictionary<string, int>();
                    }
                    m_objViewModel.dict_workingBuyQty[acct][symbol] = workingQty;
                }
                else if (BSType == (int)Puzzle.Predefine.Domains.Services.Order.BSType.Sell)
                {
                    if (!m_objViewModel.dict_workingSellQty.ContainsKey(acct))
                    {
                        m_objViewModel.dict_workingSellQty[acct] = new Dictionary<string, int>();
                    }
                    m_objViewModel.dict_workingSellQty[acct][symbol] = workingQty;
                }
            }

            //更新ViewModel
            m_objViewModel.UpdateWorkingOrderQty(symbol);
        }
      
        /// <summary>
        /// Positions are keyed by BrokerID and AccountID joined with '-', e.g. "B1" and "A9" give
        /// "B1-A9". The quantity replaces any earlier value for that symbol. txId and isLast are
        /// not used.
        /// </summary>
        private void OrderService_OnPosition(Puzzle.Predefine.Domains.Services.Order.Position position, string txId, bool isLast)
        {
            string brokerAcct = position.BrokerID + "-" + position.AccountID;

            if (!m_objViewModel.dict_acc_position.ContainsKey(brokerAcct))
            {
                m_objViewModel.dict_acc_position[brokerAcct] = new Dictionary<string, int>();
            }
            m_objViewModel.dict_acc_position[brokerAcct][position.Symbol] = position.Quantity;

            m_objViewModel.UpdatePosition(position);
        }

        /// <summary>
        /// Uses the same "BrokerID-AccountID" key as OrderService_OnPosition.
        /// </summary>
        private void OnPositionRemove(string Exchange, string BrokerID, string AccountID, List<string> Symbols)
        {
            string brokerAcct = BrokerID + "-" + AccountID;
            if (m_objViewModel.dict_acc_position.ContainsKey(brokerAcct))
            {
                // Null Symbols drops the whole account. Otherwise only the listed symbols go, and
                // names not held are skipped by Dictionary.Remove.
                if (Symbols == null) m_objViewModel.dict_acc_position.Remove(brokerAcct);
                else foreach (string symbol in Symbols) m_objViewModel.dict_acc_position[brokerAcct].Remove(symbol);
            }
            // Refreshes even when the account was not known.
            m_objViewModel.UpdatePosition(null);
        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model runs only while the control is loaded; Unloaded stops it.
            m_objViewModel.Start();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            m_objViewModel.Stop();
        }

        /// <summary>
        /// Undoes the constructor's message registrations and order-service subscriptions, so the
        /// service no longer calls into a disposed view.
        /// </summary>
        public override void Dispose()
        {
            Func.UnRegisterMessage(this, "StockQuote_ColumnVisible");
            Func.UnRegisterMessage(this, "StockQuote_ColumnOrder");
            m_objOrderService.OnWorgingOrderQty -= OrderService_OnWorgingOrderQty;
            m_objOrderService.OnPosition -= OrderService_OnPosition;
            m_objOrderService.OnPositionRemove -= OnPositionRemove;
        }

        #region I4Framework Interface
        /// <summary>
        /// Receives the broadcasts registered in the constructor; another instance sends
        /// StockQuote_ColumnOrder after a column move.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "StockQuote_ColumnVisible")
            {
                ChangeGridVisibleByRecord();
            }
            else if (Group.ToString() == "StockQuote_ColumnOrder")
            {
                RestoreColumnSetting();
            }
        }
        #endregion

        /// <summary>
        /// 变更网格列可见 by 参数
        /// 
        /// 0,0,0,1,1,1
        /// </summary>
        public void ChangeGridVisibleByRecord()
        {
            try
            {
                // Reads one flag per position. "0,0,0,1,1,1" collapses columns 0 to 2 and shows 3
                // to 5. Any flag other than "1" collapses a column, extra flags are ignored, and
                // columns past the list keep their state. An empty value leaves every column as it
                // is.
                string strRecord = (Func.GetAppCommonProperty("StockQuote_ColumnVisible", "")).ToString();
                if (strRecord != "")
                {
                    string[] spl = strRecord.Split(',');
                    for (int i = 0; i < spl.Length; i++)
                    {
                        if (PART_DataGrid.Columns.Count > i)
                        {
                            PART_DataGrid.Columns[i].Visibility = spl[i] == "1" ? Visibility.Visible : Visibility.Collapsed;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // A failure is logged and the grid keeps whatever visibility has been applied so
                // far.
                WriteLog(string.Format("ChangeGridVisibleByRecord() {0}", ex), true);
            }
        }

        /// <summary>
        /// Handles only messages whose Guid equals this widget's channel; other channels and GUIDs
        /// are ignored.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            var pArgs = obj as EventPlatformArgs;
            if (pArgs != null && pArgs.Guid == channel)
            {
                EventPlatformChannelEnum ethd = pArgs.EventPlatformChannel;
                switch (ethd)
                {
                    case EventPlatformChannelEnum.AddNewTab:
                        var addNewTabEventPlatformArgs = obj as AddNewTabEventPlatformArgs;
                        // The contract list is taken from Args; if it is not a List<ClassTypeInfo>
                        // nothing is applied.
                        List<ClassTypeInfo> arrVariety_SetDataSource = pArgs.Args as List<ClassTypeInfo>;
                        if (arrVariety_SetDataSource != null)
                        {
                            ApplyClass(arrVariety_SetDataSource, addNewTabEventPlatformArgs.IsAddNewTab);
                        }
                        break;

                    case EventPlatformChannelEnum.FilterAccount:
                        FilterAccount(obj);
                        break;
                }
            }
        }     

        /// <summary>
        /// Splits the contracts by exchange. While the view has no category, each group is loaded
        /// into this view through InitialTab; after that, each group is sent to the MDI window as
        /// its own tab, and only the first group (i == 0) gets true as the third argument.
        /// </summary>
        private void ApplyClass(List<ClassTypeInfo> arrVariety, bool bIsAddNewTab)
        {
            Dictionary<string, List<ClassTypeInfo>> dicExchange = GetExchangeGroup(arrVariety);
            int i = 0;
            foreach (var item in dicExchange)
            {
                // The logged Count is the loop index i, not the size of the group.
                WriteLog(string.Format("ApplyClass() AddTab. ExchangeName:{0}, Count:{1}, IsAddNewTab:{2}", item.Key, i, bIsAddNewTab));
                if (m_objViewModel.CategoryName == "")
                {
                    InitialTab(item.Value);
                }
                else
                {
                    if (mdiWindow != null)
                    {
                        mdiWindow.AddTab(item.Value, item.Key, i == 0);
                    }
                }
                i++;
            }
        }
        /// <summary>
        /// Dispatcher.Invoke runs the load on the control's dispatcher thread and waits for it to
        /// finish. This matters because SetSettingString may run on a thread that is blocked by
        /// SpinUntil.
        /// </summary>
        private void InitialTab(List<ClassTypeInfo> arrClassTypeInfo)
        {
            Dispatcher.Invoke(new Action(() => {
                m_objViewModel.Initial(arrClassTypeInfo);
                // Tag takes the category name set by Initial. GetSettingString saves the same name
                // under "Tag".
                Tag = m_objViewModel.CategoryName;
                // Positions are queried again after the items are loaded, so
                // OrderService_OnPosition fills the new contents.
                m_objOrderService.QueryPosition("", "", "", null, "");
            }));
        }
        /// <summary>
        /// 取得交易所分類陣列
        /// </summary>
        /// <param name="arrClassTypeInfo">類別結構</param>
        /// <returns>Key 交易所名, Value 選取的商品清單</returns>
        private Dictionary<string, List<ClassTypeInfo>> GetExchangeGroup(List<ClassTypeInfo> arrClassTypeInfo)
        {
            // Only Futures entries are kept; other symbol types are dropped. Groups keep the order
            // in which each exchange first appears. ExchangeInfo is cast to
            // ClassificationsGroupInfo, so any other type throws InvalidCastException.
            Dictionary<string, List<ClassTypeInfo>> dicExchange = new Dictionary<string, List<ClassTypeInfo>>();
            for (int i = 0; i < arrClassTypeInfo.Count; i++)
            {
                if (arrClassTypeInfo[i].SymbolType == SymbolType.Futures)
                {
                    if (!dicExchange.ContainsKey(((ClassificationsGroupInfo)arrClassTypeInfo[i].ExchangeInfo).Name))
                    {
                        dicExchange.Add(((ClassificationsGroupInfo)arrClassTypeInfo[i].ExchangeInfo).Name, new List<ClassTypeInfo>());
                    }
                    dicExchange[((ClassificationsGroupInfo)arrClassTypeInfo[i].ExchangeInfo).Name].Add(arrClassTypeInfo[i]);
                }
            }
            return dicExchange;
        }
        /// <summary>
        /// The mdiWindow argument is not used; a non-list parameter is ignored.
        /// </summary>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            if (parameter is List<ClassTypeInfo>)
            {
                InitialTab(parameter as List<ClassTypeInfo>);
            }
        }
        /// <summary>
        /// Saves the category name, the category code and the variety names joined by '|' as JSON.
        /// ["A","B"] becomes "A|B|" and then "A|B" after the trim; an empty list gives "".
        /// </summary>
        public override string GetSettingString()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            
            string strVarietyName = "";
            WriteLog("GetSettingString()");
            for (int i = 0; i < m_objViewModel.VarietyName.Count; i++)
            {
                strVarietyName += m_objViewModel.VarietyName[i] + "|";
            }
            strVarietyName = strVarietyName.TrimEnd(new char[] { '|' });
                    
            dic.Add("Tag", m_objViewModel.CategoryName);
            dic.Add("CategoryCode", m_objViewModel.CategoryCode);
            dic.Add("VarietyName", strVarietyName);
            
            return Utility.SerializableToJson(dic);
        }

        public override void SetSettingString(string setting)
        {
            try
            {
                if (string.IsNullOrEmpty(setting))
                    return;

                WriteLog("SetSettingString()");
                // Blocks the calling thread, with no timeout, until the symbol service reports
                // ready, because the lookups below need its data.
                System.Threading.SpinWait.SpinUntil(() => { return m_objSymbolInfoService.IsSymbolInfoServiceReady; });
                WriteLog("SetSettingString() SymbolInfoServiceReady ok");
                Dictionary<string, string> dic;
                if (((dic = Utility.DeserializableFromJson<Dictionary<string, string>>(setting))) != null)
                {
                    // A missing VarietyName gives "", which splits into one empty entry that the
                    // loop skips.
                    string[] vary = Global.GetSafeMapData(dic, "VarietyName", "").Split('|');
                    List<ClassTypeInfo> arrClassTypeInfo = new List<ClassTypeInfo>();
                    for (int i = 0; i < vary.Length; i++)
                    {
                        if (vary[i] != "")
                        {

                            // Each variety is looked up under the saved CategoryCode as a Futures
                            // type. A variety that cannot be found is logged and left out, not
                            // treated as an error.
                            var v = m_objSymbolInfoService.GetClassTypeInfo(Global.GetSafeMapData(dic, "CategoryCode", ""), vary[i], SymbolType.Futures.ToString());
                            if (v != null)
                                arrClassTypeInfo.Add(v);
                            else
                                WriteLog($"SetSettingString() ClassTypeInfo is null, {Global.GetSafeMapData(dic, "CategoryCode", "")}, {vary[i]}");
                        }
                    }

                    // InitialTab runs even for an empty list, and then the search mask is shown so
                    // the user can pick contracts.
                    InitialTab(arrClassTypeInfo);
                    if (arrClassTypeInfo.Count == 0)
                    {
                        this.mdiWindow.ShowSearchMask();
                    }
                }
            }
            catch(Exception ex)
            {
                // A bad JSON string or a failed lookup ends here; nothing is loaded and no
                // exception leaves the method.
                WriteLog($"SetSettingString() {ex}", true);
            }
        }

        private void PART_DataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            foreach (DataGridColumn column in PART_DataGrid.Columns)
            {
                // Setting the width to 1 first makes the following Auto assignment a real change
                // of value, so each column is measured again and can shrink as well as grow.
                column.Width = 1;
                column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            }
        }

        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // Prefixes each line with the category, e.g. "[cat]msg", so entries from several
            // StockQuote tabs can be told apart.
            StockQuoteModule.WriteLog(string.Format("[{0}]{1}", m_objViewModel?.CategoryName.ToString(), strMsg), bIsException);
        }

        private void border_Variety_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var border = (sender as Border);

                // The clicked border's Tag holds the group name; only the first group with that
                // name is toggled.
                string groupName = border.Tag.ToString();
                
                foreach (BindableBase m in m_objViewModel.ItemsSource)
                {
                    if (m is GroupItemModel)
                    {
                        GroupItemModel model = m as GroupItemModel;
                        if (model.GroupName == groupName)
                        {
                            var img_arrow_up = border.FindName("img_ArrowUp") as System.Windows.Shapes.Path;
                            var img_arrow_down = border.FindName("img_ArrowDown") as System.Windows.Shapes.Path;

                            // Toggles the group, then shows the up arrow when the group is
                            // expanded and the down arrow when it is collapsed.
                            model.IsExpanded = !model.IsExpanded;

                            if (model.IsExpanded)
                            {
                                img_arrow_up.Visibility = Visibility.Visible;
                                img_arrow_down.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                img_arrow_up.Visibility = Visibility.Hidden;
                                img_arrow_down.Visibility = Visibility.Visible;
                            }

                            break;
                        }
                    }


                }
            }
            catch(Exception ex)
            {
                WriteLog($"border_Variety_MouseLeftButtonUp() {ex.ToString()}", true);
            }

        }

        private void BuySell_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Tag "Ask" opens the order box at the ask price; any other non-null Tag uses the bid.
            // The quantity is always "1".
            var grid = (sender as FrameworkElement);
            if (grid != null && grid.Tag != null)
            {
                var item = grid.DataContext as QuoteItemModel;
                if (item != null)
                {
                    WriteLog($"BuySell_MouseLeftButtonUp() Contract:{item.Contract}, type:{grid.Tag.ToString()}");

                    if (grid.Tag.ToString() == "Ask")
                    {
                        SendOpenWidget(item.Contract, GobalSetting.OrderBoxType, item.Ask, "1", "", "", "", SymbolType.Futures, true);
                    }
                    else
                    {
                        SendOpenWidget(item.Contract, GobalSetting.OrderBoxType, item.Bid, "1", "", "", "", SymbolType.Futures, true);
                    }

                    return;
                }
            }

            // Reached only when the sender, its Tag or its row is missing.
            WriteLog("BuySell_MouseLeftButtonUp() failed");
        }

        private void OpenFlashOrderBoxButton_Click(object sender, RoutedEventArgs e)
        {
            if (objQuoteItemModel != null)
            {
                WriteLog($"OpenFlashOrderBoxButton_Click() Contract:{objQuoteItemModel.Contract}");
                
                // The menu items open a widget for the selected contract with price "0" and
                // quantity "1"; only the MenuGroupItems entry differs between them.
                SendOpenWidget(objQuoteItemModel.Contract, MenuGroupItems.ItemOrder_FlashOrders, "0", "1", "", "", "", SymbolType.Futures, true);
            }
            else
            {
                WriteLog("OpenFlashOrderBoxButton_Click() failed");
            }
        }

        private void OpenOrderTicketButton_Click(object sender, RoutedEventArgs e)
        {
            if (objQuoteItemModel != null)
            {
                WriteLog($"OpenOrderTicketButton_Click() Contract:{objQuoteItemModel.Contract}");

                SendOpenWidget(objQuoteItemModel.Contract, MenuGroupItems.ItemOrder_OrderTicketView, "0", "1", "", "", "", SymbolType.Futures, true);
            }
            else
            {
                WriteLog("OpenOrderTicketButton_Click() failed");
            }
        }

        private void OpenTrendChartButton_Click(object sender, RoutedEventArgs e)
        {
            if (objQuoteItemModel != null)
            {
                WriteLog($"OpenTrendChartButton_Click() Contract:{objQuoteItemModel.Contract}");
                // 走勢圖(FreeStyle Chart)
                SendOpenWidget(objQuoteItemModel.Contract, MenuGroupItems.ItemAnalysis_CandlestickChart, "0", "1", "", "", "", SymbolType.Futures, true);
            }
            else
            {
                WriteLog("OpenTrendChartButton_Click() failed");
            }
        }

        private void OpenTimeAndSalesButton_Click(object sender, RoutedEventArgs e)
        {
            if (objQuoteItemModel != null)
            {
                WriteLog($"OpenTimeAndSalesButton_Click() Contract:{objQuoteItemModel.Contract}");

                SendOpenWidget(objQuoteItemModel.Contract, MenuGroupItems.ItemQuote_TimeAndSales, "0", "1", "", "", "", SymbolType.Futures, true);
            }
            else
            {
                WriteLog("OpenTimeAndSalesButton_Click() failed");
            }
        }

        private void CurrentRTDButton_Click(object sender, RoutedEventArgs e)
        {
            if (objQuoteItemModel != null)
            {
                WriteLog($"CurrentRTDButton_Click() Contract:{objQuoteItemModel.Contract}");

                // Copies RTD data for the selected contract only; AllRTDButton_Click copies every
                // listed contract.
                m_objRTDService.SetRTDToClipboard(objQuoteItemModel.Contract);
            }
            else
            {
                WriteLog("CurrentRTDButton_Click() failed");
            }
        }

        /// <summary>
        /// Shows or hides the text columns whose header equals the clicked item's Tag, using its
        /// IsChecked state.
        /// </summary>
        private void MenuItemHV_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null)
                return;

            foreach (DataGridColumn column in PART_DataGrid.Columns)
            {
                if (column is DataGridTextColumn && (column as DataGridTextColumn).Header.ToString() == mi.Tag.ToString())
                {
                    if (mi.IsChecked == true)
                    {
                        
                        (column as DataGridTextColumn).Visibility = Visibility.Visible;
                       
                    }
                    else
                    {
                        (column as DataGridTextColumn).Visibility = Visibility.Collapsed;
                    }
                }
            }

            // 记录
            List<int> param = new List<int>();
            // Saves one flag per text column in collection order, e.g. three text columns with
            // only the second shown save "0,1,0". Columns of other types get no flag.
            foreach (DataGridColumn column in PART_DataGrid.Columns)
            {
                if (column is DataGridTextColumn)
                {
                    if((column as DataGridTextColumn).Visibility == Visibility.Visible)
                    {
                        param.Add(1);
                    }
                    else
                    {
                        param.Add(0);
                    }
                }
              
            }
            Func.SetAppCommonProperty("StockQuote_ColumnVisible", string.Join(",", param));
        }

        private void AllRTDButton_Click(object sender, RoutedEventArgs e)
        {
            List<string> keys = new List<string>();

            // Collects the contracts of quote rows in ItemsSource order and skips group rows, so
            // that all of them go to the clipboard at once.
            foreach (BindableBase m in m_objViewModel.ItemsSource)
            {
                if (m is QuoteItemModel)
                {
                    QuoteItemModel item = m as QuoteItemModel;

                    keys.Add(item.Contract);
                }
            }

            WriteLog("AllRTDButton_Click() count:" + keys.Count.ToString());

            m_objRTDService.SetRTDToClipboard(keys.ToArray());
        }

        private void ColumnsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new window is built when there is none yet or the shared one is no longer
                // loaded; otherwise the shared window gets this view's owner and is shown modally
                // again.
                if (setting_win == null || setting_win.IsLoaded == false)
                {
                    setting_win = new DataGridColumnsView(PART_DataGrid);
                }

                Window window = Window.GetWindow(this);
                setting_win.Owner = window;
                setting_win.ShowDialog();
            }
            catch(Exception ex)
            {
                WriteLog($"ColumnsButton_Click() {ex}", true);
            }
        }

        private void PART_DataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Acts on the current cell. Position opens the order box with the position as
                // quantity at price "0"; Bid Qty and Ask Qty open it with quantity "1" at the bid
                // or ask price; any other column publishes ChangeSymbol.
                QuoteItemModel model = PART_DataGrid.CurrentItem as QuoteItemModel;
                if (model != null)
                {
                    string header_position = Func.GetResource("StockQuote.Position", "").ToString();
                    string header_bidqty = Func.GetResource("StockQuote.BidQty", "").ToString();
                    string header_askqty = Func.GetResource("StockQuote.AskQty", "").ToString();

                    // CurrentColumn can be null, in which case the header read throws and the
                    // catch logs it.
                    DataGridColumn column = PART_DataGrid.CurrentColumn;
                    if (column.Header.ToString() == header_position)
                    {
                        SendOpenWidget(model.Contract, GobalSetting.OrderBoxType, "0", model.Position.ToString(), "", "", "", SymbolType.Futures);
                    }
                    else if (column.Header.ToString() == header_bidqty)
                    {
                        SendOpenWidget(model.Contract, GobalSetting.OrderBoxType, model.Bid, "1", "", "", "", SymbolType.Futures);
                    }
                    else if (column.Header.ToString() == header_askqty)
                    {
                        SendOpenWidget(model.Contract, GobalSetting.OrderBoxType, model.Ask, "1", "", "", "", SymbolType.Futures);
                    }
                    else
                    {
                        //显示时间与成交
                        SymbolInfoBase symbolInfo = m_objSymbolInfoService.GetSymbolInfo(model.Contract);
                        // Guid.Empty is used here, while incoming messages are matched against
                        // this widget's channel.
                        EventPlatformArgs eventPlagformArgs = new EventPlatformArgs(this, Guid.Empty)
                        {
                            Args = symbolInfo
                        };
                        m_objEventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChangeSymbol).Publish(eventPlagformArgs);
                    }
                }
            }
            catch(Exception ex)
            {
                WriteLog($"PART_DataGrid_MouseLeftButtonUp() {ex}", true);
            }
        }

        /// <summary>
        /// 栏位变动时
        /// 保存栏位顺序
        /// 
        /// 通知其他 Widget 有变动
        /// </summary>
        private void PART_DataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                // Saves each column's DisplayIndex in collection order, so "2,0,1" means column 0
                // is shown third, column 1 first and column 2 second.
                List<int> param = new List<int>();
                foreach (DataGridColumn column in PART_DataGrid.Columns)
                {
                    param.Add(column.DisplayIndex);
                }

                Func.SetAppCommonProperty("StockQuote_ColumnOrder", string.Join(",", param));

                // Broadcast so that every instance, through OnFrameworkMessageEx, re-applies the
                // saved order with RestoreColumnSetting.
                Func.SendMessage(this, MessageType.Broadcast, null, "StockQuote_ColumnOrder");
            }
            catch(Exception ex)
            {
                WriteLog($"PART_DataGrid_ColumnDisplayIndexChanged() {ex}", true);
            }
        }

        /// <summary>
        /// 预设栏位和栏位顺序
        /// </summary>
        private void RestoreColumnSetting()
        {
            // The handler is detached while the order is applied, so these DisplayIndex changes
            // are not saved and broadcast again; it is attached again after the catch, even when
            // restoring fails.
            PART_DataGrid.ColumnDisplayIndexChanged -= PART_DataGrid_ColumnDisplayIndexChanged;
            try
            {
                string strRecord = (Func.GetAppCommonProperty("StockQuote_ColumnOrder", "")).ToString();
                if (strRecord != "")
                {
                    // The map is keyed by display index, with the column index as value. "2,0,1"
                    // gives {2:0, 0:1, 1:2}, so Columns[1] gets index 0, Columns[2] gets 1 and
                    // Columns[0] gets 2.
                    string[] spl_index = strRecord.Split(',');
                    Dictionary<int, int> dict_index = new Dictionary<int, int>();
                    for (int i = 0; i < spl_index.Length; i++)
                    {
                        // A repeated or non-numeric entry throws here and is logged, leaving the
                        // columns as they were.
                        dict_index.Add(int.Parse(spl_index[i]), i);
                    }

                    for (int i = 0; i < dict_index.Count; i++)
                    {
                        if (PART_DataGrid.Columns.Count > i)
                        {
                            // A display index missing from the saved string throws
                            // KeyNotFoundException, which the catch logs; columns placed before it
                            // keep their new positions.
                            var column = PART_DataGrid.Columns[dict_index[i]];
                            column.DisplayIndex = i;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                WriteLog($"RestoreColumnSetting() {ex}", true);
            }
            PART_DataGrid.ColumnDisplayIndexChanged += PART_DataGrid_ColumnDisplayIndexChanged;
        }

        /// <summary>
        /// Before the submenu opens, each item's check mark is set from the visibility of the text
        /// column whose header equals its Tag, so the marks match changes made from elsewhere.
        /// </summary>
        private void MenuItem_HV_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null)
                return;

            foreach (MenuItem item in mi.Items)
            {
                foreach (DataGridColumn column in PART_DataGrid.Columns)
                {
                    if (column is DataGridTextColumn && item.Tag.ToString() == (column as DataGridTextColumn).Header.ToString())
                    {
                        if ((column as DataGridTextColumn).Visibility == Visibility.Visible)
                        {
                            item.IsChecked = true;
                        }
                        else
                        {
                            item.IsChecked = false;
                        }
                        break;
                    }
                }
            }
        }
    }
}
