/*
 * Shows a sorted, filtered grid of closed-position summaries from Common.closedPositionSummary and
 * drives their detail views, reloads and column layout. Framework messages registered in the
 * constructor arrive at OnFrameworkMessageEx, which refreshes or detaches the view, rebuilds the
 * filter, toggles the reload button and loading overlay, and opens failure dialogs. A reload click
 * sends a command, disables the button and starts a one-shot 10 second timer. A reload-OK, failure
 * or not-supported message disposes that timer; otherwise ReloadTimeOut reports the timeout.
 * Clicking a summary row either fills and toggles its inline details from
 * Common.closedPositionDatas or forwards the row to a detail window, depending on showDetailType.
 * Column visibility, order and frozen count are saved to app properties and restored once, on
 * first load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using TCoreAPI;
using Newtonsoft.Json.Linq;
using NewOrderBox;
using Newtonsoft.Json;
using I4Framework.Utilities;
using System.Threading;
using static I4Framework.Define;
using System.Windows.Threading;
using System.Diagnostics;

namespace Order
{
    /// <summary>
    /// ClosedPosition.xaml 的互動邏輯
    /// </summary>
    public partial class ClosedPosition : UserControl
    {
        /// <summary>
        /// Loaded can fire each time the control re-enters the visual tree. This flag limits filter
        /// setup, the Tag column list, context-menu creation and column restore to the first time.
        /// </summary>
        private bool isFirstLoad = true;
        /// <summary>
        /// Sorted, filtered view over the shared summary collection. SetFilter swaps its filter,
        /// refresh messages re-evaluate it, and it is reattached as ItemsSource after a delete-view
        /// message.
        /// </summary>
        private ListCollectionView view;
        /// <summary>
        /// Key appended to the show-detail message name when no group ID is set. It is filled from
        /// the owning window's hash code the first time the detail window is opened.
        /// </summary>
        public string winID = "";
        public ClosedPositionDetailWindow detail_win;
        /// <summary>
        /// With 0, a cell click toggles inline row details. Image_MouseLeftButtonDown sets it to 1,
        /// after which clicks send the row to the detail window instead.
        /// </summary>
        public int showDetailType = 0;
        /// <summary>
        /// One-shot reload timeout timer, non-null only while a reload is pending. It is disposed
        /// and set to null by the reload-OK, failure and not-supported messages and by the timeout
        /// callback itself.
        /// </summary>
        private Timer reloadTimer = null;
        /// <summary>
        /// Row under the pointer at left-button press. It is captured before the grid changes its
        /// selection, so the button-up handler toggles details on the row that was actually
        /// pressed.
        /// </summary>
        private DataGridRow rowobj;
        /// <summary>
        /// Display index of the column that was last right-clicked. The freeze menu item freezes
        /// columns up to and including it. The value -1 means nothing is recorded, which gives a
        /// frozen count of 0.
        /// </summary>
        private int frozenColumnIndex = -1;
        /// <summary>
        /// Broker-account text that prefixes the next failure dialog, expected in the form
        /// brokerID-account. It is cleared once that dialog closes.
        /// </summary>
        private string query_fail_broker_acc = "";
        public ClosedPosition()
        {
            InitializeComponent();
            this.Loaded += ClosedPosition_Loaded;
            myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
            // Applies the frozen count saved by the freeze menu item before the first layout. The
            // stored value must be an integer string, because int.Parse throws on anything else.
            int frozenColumnCount = int.Parse(Func.GetAppCommonProperty("OrderManager_ClosedPositionFrozenColumn", "0").ToString());
            myDataGrid.FrozenColumnCount = frozenColumnCount;
            myDataGrid.MouseRightButtonUp += myDataGrid_MouseRightButtonUp;
            myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;
            myDataGrid.PreviewMouseLeftButtonDown += myDataGrid_PreviewMouseLeftButtonDown;
            myDataGrid.SelectedCellsChanged += myDataGrid_SelectedCellsChanged;
            btn_reload.Click += btn_reload_Click;            
            // Deferring the refresh applies both sort keys with a single re-sort, ordering rows by
            // AccountName and then by Symbol.
            view = new ListCollectionView(Common.closedPositionSummary);
            using (view.DeferRefresh())
            {
                view.SortDescriptions.Add(new SortDescription("AccountName", ListSortDirection.Ascending));
                view.SortDescriptions.Add(new SortDescription("Symbol", ListSortDirection.Ascending));
            }
            // The grid binds to the view rather than to the collection, so the sort and the later
            // filter apply to what it shows.
            myDataGrid.ItemsSource = view;
            int colFontSize = 14;
            int colRowHeigh = 30;
            // TryParse writes 0 on a non-numeric value, so the checks below also turn bad text
            // into the defaults. For example, "abc" yields 0 and falls back to 14 points.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out colFontSize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out colRowHeigh);
            if (colFontSize <= 0) { colFontSize = 14; }
            if (colRowHeigh <= 0) { colRowHeigh = 30; }
            myDataGrid.FontSize = colFontSize;
            myDataGrid.RowHeight = colRowHeigh;

            // Each of these names has a matching branch in OnFrameworkMessageEx.
            Func.RegisterMessage(this, "OrderManager_RefreshClosedPositionData", false);
            Func.RegisterMessage(this, "OrderManager_RefreshData", false);
            Func.RegisterMessage(this, "OrderManager_SetFilter", false);
            Func.RegisterMessage(this, "OrderManager_EnableTradeButtons", false);
            Func.RegisterMessage(this, "OrderManager_DisableTradeButtons", false);
            Func.RegisterMessage(this, "OrderManager_ClosedPositionData_DeleteView", false);
            Func.RegisterMessage(this, "OrderManager_ClosedPositionData_CreateView", false);
            Func.RegisterMessage(this, "OrderManager_ShowLoadingClosedPosition", false);
            Func.RegisterMessage(this, "OrderManager_ClosedPositionReloadOK", false);
            Func.RegisterMessage(this, "OrderManager_ShowQueryClosedPositionFailMsgWindow", false);
            Func.RegisterMessage(this, "OrderManager_ShowQueryClosedPositionNotSupportMsgWindow", false);
            Func.RegisterMessage(this, "OrderManager_SizeChange", false);

            // Hides any text or template column whose header is null, empty or the NULLCOL marker.
            // RestoreColumnSetting repeats this after restoring, so a saved visibility list can't
            // make these columns show again.
            foreach (var c in myDataGrid.Columns)
            {
                DataGridTextColumn textColumn = c as DataGridTextColumn;
                if (textColumn != null)
                {
                    if (textColumn.Header == null)
                    {
                        textColumn.Visibility = Visibility.Collapsed;
                    }
                    else if (textColumn.Header.ToString() == "" || textColumn.Header.ToString() == "NULLCOL")
                    {
                        textColumn.Visibility = Visibility.Collapsed;
                    }
                }
                DataGridTemplateColumn templateColumn = c as DataGridTemplateColumn;
                if (templateColumn != null)
                {
                    if (templateColumn.Header == null)
                    {
                        templateColumn.Visibility = Visibility.Collapsed;
                    }
                    else if (templateColumn.Header.ToString() == "" || templateColumn.Header.ToString() == "NULLCOL")
                    {
                        templateColumn.Visibility = Visibility.Collapsed;
                    }
                }
            }
            // Under the Dark resource set, the loading overlay takes the MainPageBG brush.
            if (Common.AppExtendedResources == "Dark")
            {
                border_loading.Background = Func.GetResource("MainPageBG") as SolidColorBrush;
            }
        }

        /// <summary>
        /// Sends the reload command, locks the button with a reloading caption and arms the
        /// timeout. A timer is created only when none is already pending.
        /// </summary>
        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SendMessage(this, MessageType.Command, "", "ReloadClosedPositionData");
                btn_reload.IsEnabled = false;
                btn_reload.Content = Func.GetResource("PositionReport.k003", "Reloading...").ToString();
                if (reloadTimer == null)
                {
                    // A due time of 10000 ms with a period of 0 runs the callback once, on a
                    // thread-pool thread rather than the UI thread.
                    reloadTimer = new Timer(ReloadTimeOut, null, 10000, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It acts only if accounts are still waiting in
        /// ToggleButtons.list_showLoading_closedPosition. In that case it logs each waiting
        /// account, empties the list, and then shows the timeout dialog.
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
                if (ToggleButtons.list_showLoading_closedPosition.Count > 0)
                {
                    foreach (string acc in ToggleButtons.list_showLoading_closedPosition)
                    {
                        Func.SystemLogger(LogStatus.Debug, this, "[ReloadTimeOut] closed position reload timeout acc=" + acc);
                    }
                    ToggleButtons.list_showLoading_closedPosition.Clear();

                    Func.SystemLogger(LogStatus.Debug, this, "重新查詢平倉明細超過 10000 ms -> 顯示查詢逾時");
                    // ShowQueryFaileMessageWindow posts its work to the dispatcher. This callback
                    // needs that, because it is not on the UI thread and the dialog touches
                    // controls.
                    ShowQueryFaileMessageWindow(11);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Posts its work to the dispatcher, so callers on any thread can use it. ShowDialog blocks
        /// the posted callback until the dialog closes. Only then is the reload button re-enabled,
        /// the overlay hidden and the stored account cleared.
        /// </summary>
        private void ShowQueryFaileMessageWindow(int msg_type)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {                   
                    DialogWindow win_msg = new DialogWindow(msg_type, true, "", "");
                    win_msg.Owner = Application.Current.MainWindow;
                    // The account text is split at the first dash. If there is no dash, or the
                    // dash is at position 0, the text is used whole. For example, "B1-100" with B1
                    // in dict_broker_id_name becomes that broker name plus "-100" ahead of the
                    // dialog text. With an unknown B1, "B1-100" is kept as is.
                    if (query_fail_broker_acc != "")
                    {
                        string brokerID = "";
                        string account = "";
                        if (query_fail_broker_acc.IndexOf('-') > 0)
                        {
                            int dash = query_fail_broker_acc.IndexOf('-');
                            brokerID = query_fail_broker_acc.Substring(0, dash);
                            account = query_fail_broker_acc.Substring(dash + 1);
                            if (Common.dict_broker_id_name.ContainsKey(brokerID))
                            {
                                brokerID = Common.dict_broker_id_name[brokerID];
                                win_msg.text1.Text = brokerID + "-" + account + " " + win_msg.text1.Text;
                            }
                            else
                            {
                                win_msg.text1.Text = query_fail_broker_acc + " " + win_msg.text1.Text;
                            }
                        }
                        else
                        {
                            win_msg.text1.Text = query_fail_broker_acc + " " + win_msg.text1.Text;
                        }                       
                    }
                    win_msg.ShowDialog();
                    btn_reload.IsEnabled = true;
                    btn_reload.Content = Func.GetResource("Margin.k26", "Reload").ToString();
                    border_loading.Visibility = Visibility.Collapsed;
                    query_fail_broker_acc = "";
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }               
            }));       
        }

        /// <summary>
        /// Any change of selected cells sends a message that clears the shown closed-position
        /// detail.
        /// </summary>
        private void myDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            Func.SendMessage(this, MessageType.DataGrid, null, "OrderManager_ClearClosedPositionDetail");
        }

        private void myDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The result can be null when the press lands outside any row, such as on a header. In
            // that case the button-up handler does nothing for cells.
            rowobj = TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));
        }

        /// <summary>
        /// Walks up from the clicked element to the nearest cell or column header. Empty space and
        /// headers clear the selection. A cell with a selected ClosedPositionData either toggles
        /// that row's inline details or sends the row to a detail window, depending on
        /// showDetailType.
        /// </summary>
        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                if (dep == null)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }
                if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }
                if (dep is DataGridCell)
                {
                    ClosedPositionData closedPositionData = myDataGrid.SelectedItem as ClosedPositionData;
                    if (closedPositionData != null)
                    {
                        // Without a row captured at press time there is no row to toggle, so the
                        // click is ignored.
                        if (rowobj == null)
                        {
                            return;
                        }
                        if (showDetailType == 0)
                        {
                            // Collapsing needs no reload. Expanding clears DetailData and refills
                            // it, so the details reflect the current contents of
                            // Common.closedPositionDatas.
                            if (rowobj.DetailsVisibility == Visibility.Visible)
                            {
                                rowobj.DetailsVisibility = Visibility.Collapsed;
                            }
                            else
                            {
                                rowobj.DetailsVisibility = Visibility.Visible;
                                closedPositionData.DetailData.Clear();
                                // Matching runs off the UI thread over a ToList snapshot, so
                                // changes to the source list during the scan can't break the
                                // enumeration. Each entry with the same BrokerID, Account and
                                // Symbol is added back on the UI thread at ContextIdle priority,
                                // after pending input and render work.
                                new Thread(() =>
                                {
                                    try
                                    {
                                        foreach (ClosedPositionData data_detail in Common.closedPositionDatas.ToList())
                                        {
                                            if (data_detail.BrokerID == closedPositionData.BrokerID && data_detail.Account == closedPositionData.Account && data_detail.Symbol == closedPositionData.Symbol)
                                            {
                                                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                                {
                                                    try
                                                    {
                                                        closedPositionData.DetailData.Add(data_detail);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                    }
                                                }));
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }).Start();
                            }
                        }
                        else if (ToggleButtons.groupID != "")
                        {
                            // With a group ID set, the message name is suffixed with it. Otherwise
                            // winID is used as the suffix, and with neither set nothing is sent.
                            Func.SendMessage(this, MessageType.DataGrid, closedPositionData, "OrderManager_ShowClosedPositionDetail" + ToggleButtons.groupID);
                        }
                        else if (winID != "")
                        {
                            Func.SendMessage(this, MessageType.DataGrid, closedPositionData, "OrderManager_ShowClosedPositionDetail" + winID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Records the display index of the header or cell under a right-click, for use by the
        /// freeze menu item. Clicks outside both leave the previous index in place.
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                if (dep == null)
                {
                    return;
                }
                if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    System.Windows.Controls.Primitives.DataGridColumnHeader columnHeader = dep as System.Windows.Controls.Primitives.DataGridColumnHeader;
                    frozenColumnIndex = columnHeader.DisplayIndex;
                }
                else if (dep is DataGridCell)
                {
                    DataGridCell cell = dep as DataGridCell;
                    frozenColumnIndex = cell.Column.DisplayIndex;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Every column move saves the full layout. RestoreColumnSetting runs with this handler
        /// detached.
        /// </summary>
        void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }

        #region "Method"
        /// <summary>
        /// On first load, applies the filter from TargetSymbolList, the Tag column list, the
        /// context menu and the saved layout, in that order. Every load refreshes the view.
        /// </summary>
        private void ClosedPosition_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    string symbol = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (symbol == "")
                    {
                        SetFilter(null);
                    }
                    else
                    {
                        // For example, "A.B.C,A.B.D" gives two keys, which SetFilter compares with
                        // the first three or four dot-separated parts of each symbol.
                        List<string> list_symbol = symbol.Split(',').ToList();
                        SetFilter(list_symbol);
                    }
                    try
                    {
                        // A Tag such as "0,2,5" shows columns 0, 2 and 5 by collection index and
                        // hides all the others. RestoreColumnSetting below can then override
                        // text-column visibility when a saved list exists.
                        if (this.Tag != null)
                        {
                            string tagNum = this.Tag.ToString();
                            string[] tagNumArr = tagNum.Split(',');
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                if (tagNumArr.Contains(i.ToString()))
                                {
                                    myDataGrid.Columns[i].Visibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    myDataGrid.Columns[i].Visibility = System.Windows.Visibility.Collapsed;
                                }
                            }
                        }                        
                        myDataGrid.ContextMenu = CreateContentMenu();
                        myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;
                        // Detached so that each DisplayIndex assignment in RestoreColumnSetting
                        // doesn't call SaveColumnSetting and overwrite the stored order with a
                        // half-restored one.
                        myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                        RestoreColumnSetting();
                        myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
                if (view != null)
                {
                    view.Refresh();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Replaces the view's filter on the UI thread. The predicate reads ToggleButtons.groupID
        /// and productType every time it runs, so a later view.Refresh uses their current values.
        /// The symbol list is fixed at the time of this call.
        /// </summary>
        private void SetFilter(List<string> list_symbol = null)
        {
            if (view != null)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    try
                    {
                        view.Filter = delegate (object item)
                        {
                            var data = item as ClosedPositionData;
                            if (data != null)
                            {
                                // A row passes only if its brokerID-account key is listed for the
                                // current group. If the group is missing from the dictionary,
                                // every row is rejected.
                                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account))
                                {
                                    // productType 0 accepts every listed row. Types 1 and 2 accept
                                    // symbols containing TC.S. or TC.F. respectively. Rows that
                                    // don't match fall through to the symbol-list checks, which
                                    // return true only for types 3 and 4, so those rows end up
                                    // rejected.
                                    if (ToggleButtons.productType == 0)
                                    {
                                        return true;
                                    }
                                    else if (ToggleButtons.productType == 1)
                                    {
                                        if (data.Symbol.Contains("TC.S."))
                                        {
                                            return true;
                                        }
                                    }
                                    else if (ToggleButtons.productType == 2)
                                    {
                                        if (data.Symbol.Contains("TC.F."))
                                        {
                                            return true;
                                        }
                                    }
                                    // Without a symbol list, type 3 accepts symbols containing
                                    // TC.O. or TC.F., and type 4 accepts none.
                                    if (list_symbol == null || list_symbol.Count == 0)
                                    {
                                        if (ToggleButtons.productType == 3)
                                        {
                                            if (data.Symbol.Contains("TC.O.") || data.Symbol.Contains("TC.F."))
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Symbols with fewer than four dot-separated parts are
                                        // rejected here, even TC.O. ones. For "W.X.Y.Z.Q" the keys
                                        // are "W.X.Y.Z" and "W.X.Y". Type 3 accepts either key or
                                        // any TC.O. symbol; type 4 accepts only the keys.
                                        string[] foo = data.Symbol.Split('.');
                                        if (foo.Length >= 4)
                                        {
                                            string optionKey1 = String.Format("{0}.{1}.{2}.{3}", foo[0], foo[1], foo[2], foo[3]);
                                            string optionKey2 = String.Format("{0}.{1}.{2}", foo[0], foo[1], foo[2]);
                                            if (ToggleButtons.productType == 3)
                                            {
                                                if (data.Symbol.Contains("TC.O.") || list_symbol.Contains(optionKey1) || list_symbol.Contains(optionKey2))
                                                {
                                                    return true;
                                                }
                                            }
                                            else if (ToggleButtons.productType == 4)
                                            {
                                                if (list_symbol.Contains(optionKey1) || list_symbol.Contains(optionKey2))
                                                {
                                                    return true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            return false;
                        };
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
        }

        /// <summary>
        /// Builds the grid menu: the freeze item (Tag 1), CSV export (Tag 3), a separator and
        /// column settings (Tag 2). subitem_Click acts on the Tag, and
        /// myDataGrid_ContextMenuOpening relies on the freeze item being Items[0].
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu contentMenu = new ContextMenu();
            try
            {
                MenuItem lockItem = new MenuItem();
                lockItem.Header = Func.GetResource("TradeReport.k60", "").ToString();
                lockItem.Tag = 1;
                lockItem.FontSize = 14;
                lockItem.Click += subitem_Click;
                Image iicon1 = new Image();
                iicon1.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                iicon1.Height = 18;
                iicon1.Width = 18;
                lockItem.Icon = iicon1;
                contentMenu.Items.Add(lockItem);
                MenuItem csvItem = new MenuItem();
                csvItem.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString();
                csvItem.Tag = 3;
                csvItem.FontSize = 14;
                csvItem.Click += subitem_Click;
                Image iicon = new Image();
                iicon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/csv.png", System.Drawing.Imaging.ImageFormat.Png, true);
                iicon.Height = 18;
                iicon.Width = 18;
                csvItem.Icon = iicon;
                contentMenu.Items.Add(csvItem);
                contentMenu.Items.Add(new System.Windows.Controls.Separator());
                MenuItem settingItem = new MenuItem();
                settingItem.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                settingItem.Tag = 2;
                settingItem.FontSize = 14;
                settingItem.Click += subitem_Click;
                iicon = new Image();
                iicon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png, true);
                iicon.Height = 18;
                iicon.Width = 18;
                settingItem.Icon = iicon;
                contentMenu.Items.Add(settingItem);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return contentMenu;
        }

        /// <summary>
        /// Dispatches on the clicked item's Tag, which CreateContentMenu sets to 1, 2 or 3.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                int tag = int.Parse(item.Tag.ToString());
                switch (tag)
                {
                    case 1:
                        // Works as a toggle. If columns are already frozen, it releases them all
                        // (count 0). Otherwise it freezes through the last right-clicked column;
                        // for example, display index 2 gives a count of 3. The new count is saved
                        // and broadcast.
                        if (myDataGrid.FrozenColumnCount > 0)
                        {
                            frozenColumnIndex = -1;
                        }
                        myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                        Func.SetAppCommonProperty("OrderManager_ClosedPositionFrozenColumn", myDataGrid.FrozenColumnCount.ToString());
                        Func.SendMessage(this, MessageType.DataGrid, myDataGrid.FrozenColumnCount, "OrderManager_ClosedPositionFrozenColumn");
                        break;
                    case 2:
                        Point relativeToGrid = Mouse.GetPosition(item);
                        Point screen = item.PointToScreen(relativeToGrid);
                        ShowSettingWindow(screen);
                        break;
                    case 3:
                        Common.ExportCsv(myDataGrid, Func.GetResource("OrderManagerPage.k10", "Closed Positions").ToString(), 3);
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Menu for nested detail grids, holding a single CSV export item. myDataGrid2_Loaded
        /// attaches it to each detail grid as that grid loads.
        /// </summary>
        public ContextMenu CreateDetailContentMenu()
        {
            ContextMenu contentMenu = new ContextMenu();
            try
            {
                MenuItem csvItem = new MenuItem();
                csvItem.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString();
                csvItem.Tag = 3;
                csvItem.FontSize = 14;
                csvItem.Click += Detail_ManuItem_Click;
                Image iicon = new Image();
                iicon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/csv.png", System.Drawing.Imaging.ImageFormat.Png, true);
                iicon.Height = 18;
                iicon.Width = 18;
                csvItem.Icon = iicon;
                contentMenu.Items.Add(csvItem);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return contentMenu;
        }

        private void Detail_ManuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The detail grid that opened this menu is used; otherwise the first nested detail
                // grid found in myDataGrid's visual tree.
                MenuItem menuItem = sender as MenuItem;
                ContextMenu menu = menuItem != null ? menuItem.Parent as ContextMenu : null;
                DataGrid Detail_DataGrid = (menu != null ? menu.PlacementTarget as DataGrid : null) ?? GetDataGrid(this.myDataGrid);
                if (Detail_DataGrid != null)
                {
                    Common.ExportCsv(Detail_DataGrid, Func.GetResource("OrderManagerPage.k101", "Closed Positions Detail").ToString(), 5);
                }
                else
                {
                    Func.SystemLogger(LogStatus.Debug, this, "Detail_DataGrid = null");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree below dep, not including dep itself. It returns
        /// the first DataGrid found, or null. Called on myDataGrid, it reaches the first nested
        /// row-details grid.
        /// </summary>
        private static DataGrid GetDataGrid(DependencyObject dep)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dep); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(dep, i);
                if (child != null && child is DataGrid)
                {
                    return child as DataGrid;
                }
                DataGrid dg = GetDataGrid(child);
                if (dg != null)
                {
                    return dg;
                }
            }
            return null;
        }

        /// <summary>
        /// Passes this control to ColumnSettingWindow and blocks until the dialog closes.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow csWin = new ColumnSettingWindow(this);
                csWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                csWin.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Before the menu shows, Items[0] gets a new label and icon to match the current frozen
        /// state. It reads as release when FrozenColumnCount is above 0 and as freeze otherwise,
        /// mirroring the toggle in subitem_Click.
        /// </summary>
        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    if (myDataGrid.FrozenColumnCount > 0)
                    {
                        MenuItem item0 = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        item0.Header = Func.GetResource("TradeReport.k61", "Release Column").ToString();
                        Image iicon1 = new Image();
                        iicon1.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        iicon1.Height = 18;
                        iicon1.Width = 18;
                        item0.Icon = iicon1;
                    }
                    else
                    {
                        MenuItem item0 = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        item0.Header = Func.GetResource("TradeReport.k60", "Freeze Column").ToString();
                        Image iicon1 = new Image();
                        iicon1.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        iicon1.Height = 18;
                        iicon1.Width = 18;
                        item0.Icon = iicon1;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the checked state from ColumnSettingWindow.colDatas to text columns by matching
        /// header text to names, using the first matching entry, and then saves the layout.
        /// Template columns, and columns without a matching entry, keep their current visibility.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                foreach (var c in myDataGrid.Columns)
                {
                    DataGridTextColumn column = c as DataGridTextColumn;
                    if (column != null && column.Header != null)
                    {
                        foreach (ColumnData colData in ColumnSettingWindow.colDatas)
                        {
                            if (column.Header.ToString() == colData.Name)
                            {
                                column.Visibility = colData.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                            //因為K線有特殊字體無法與Name比對，所以特別處理
                            else if (column.Header.ToString() == "" && colData.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                            {
                                column.Visibility = colData.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                }
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Stores two comma-separated lists in Columns collection order, covering text and template
        /// columns: visibility as 1 or 0, and the current DisplayIndex. For example, three columns
        /// with the second hidden and moved to the front save "1,0,1" and "1,0,2".
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> visibleList = new List<int>();
                List<int> displayList = new List<int>();
                foreach (var c in myDataGrid.Columns)
                {
                    DataGridTextColumn textColumn = c as DataGridTextColumn;
                    if (textColumn != null)
                    {
                        visibleList.Add(textColumn.Visibility == Visibility.Visible ? 1 : 0);
                        displayList.Add(textColumn.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn templateColumn = c as DataGridTemplateColumn;
                        if (templateColumn != null)
                        {
                            visibleList.Add(templateColumn.Visibility == Visibility.Visible ? 1 : 0);
                            displayList.Add(templateColumn.DisplayIndex);
                        }
                    }
                }                
                Func.SetAppCommonProperty("OrderManager_ClosedPositionColumnVisible", string.Join(",", visibleList.ToArray()));
                Func.SetAppCommonProperty("OrderManager_ClosedPositionColumnIndex", string.Join(",", displayList.ToArray()));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reverses SaveColumnSetting. It reads both lists, pads them for columns added since the
        /// save, applies visibility to text columns, then applies the display order, and finally
        /// re-hides placeholder columns.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                string visible = Func.GetAppCommonProperty("OrderManager_ClosedPositionColumnVisible", "").ToString();
                string displayindex = Func.GetAppCommonProperty("OrderManager_ClosedPositionColumnIndex", "").ToString();
                if (visible != "")
                {
                    string[] visibleList = visible.Split(',');
                    List<string> visibleList2 = new List<string>(visibleList);
                    // Each new column beyond the saved count is hidden and appended at the end of
                    // the order. For example, 5 saved entries and 7 columns add "0","0" to the
                    // visibility list and ",5,6" to the order, since Length-1+i gives 4+1 and 4+2.
                    if (visibleList2.Count < myDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= myDataGrid.Columns.Count - visibleList.Length; i++)
                        {
                            visibleList2.Add("0");
                            if (displayindex != "")
                            {
                                displayindex += ("," + (visibleList.Length - 1 + i));
                            }
                        }
                    }
                    foreach (var c in myDataGrid.Columns)
                    {
                        DataGridTextColumn textColumn = c as DataGridTextColumn;
                        if (textColumn != null)
                        {
                            // The collection index selects the entry, which matches the order
                            // SaveColumnSetting wrote.
                            int displayIndex = myDataGrid.Columns.IndexOf(textColumn);
                            if (visibleList2.Count > displayIndex)
                            {
                                if (visibleList2[displayIndex] == "0")
                                {
                                    textColumn.Visibility = System.Windows.Visibility.Collapsed;
                                }
                                else
                                {
                                    textColumn.Visibility = System.Windows.Visibility.Visible;
                                }
                            }
                        }
                    }
                }
                if (displayindex != "")
                {
                    // arr inverts the saved list, so arr[position] holds the column shown at that
                    // position. For example, "2,0,1" gives arr = {1,2,0}. Positions are then
                    // assigned from 0 upward, so each move shifts only columns at later positions
                    // and never disturbs those already placed.
                    string[] displayList = displayindex.Split(',');
                    int[] arr = new int[displayList.Length];
                    for (int i = 0; i < displayList.Length; i++)
                    {
                        arr[int.Parse(displayList[i])] = i;
                    }
                    for (int i = 0; i < arr.Length; i++)
                    {
                        // Entries that name a column which no longer exists are skipped.
                        if (myDataGrid.Columns.Count > arr[i])
                        {
                            myDataGrid.Columns[arr[i]].DisplayIndex = i;
                        }
                    }
                }
                // Placeholder columns stay hidden even if the saved list marked them visible. The
                // template check also trims spaces from the header.
                foreach (var c in myDataGrid.Columns)
                {
                    DataGridTextColumn textColumn = c as DataGridTextColumn;
                    if (textColumn != null)
                    {
                        if (textColumn.Header == null || textColumn.Header.ToString() == "" || textColumn.Header.ToString() == "NULLCOL")
                        {
                            textColumn.Visibility = Visibility.Collapsed;
                        }
                    }
                    DataGridTemplateColumn templateColumn = c as DataGridTemplateColumn;
                    if (templateColumn != null)
                    {
                        if (templateColumn.Header == null || templateColumn.Header.ToString() == "" || templateColumn.Header.ToString().Trim(' ') == "NULLCOL")
                        {
                            templateColumn.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion "Method"

        #region OnFrameworkMessageEx

        /// <summary>
        /// Single entry point for the registered framework messages. Group carries the message
        /// name, and MsgData carries its payload, whose format differs per message.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // The payload is either "type,account" or just "type". For example, "5,B1-100"
                // stores B1-100 as the dialog prefix and shows dialog type 5. The pending reload
                // timer is cancelled first, and a type that isn't an integer shows no dialog.
                if (Group.ToString() == "OrderManager_ShowQueryClosedPositionNotSupportMsgWindow")
                {
                    query_fail_broker_acc = "";
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }
                    string[] foo = MsgData.ToString().Split(',');
                    int msg_type = 0;
                    if (foo.Length > 1)
                    {
                        query_fail_broker_acc = foo[1];
                        if (int.TryParse(foo[0], out msg_type))
                        {
                            ShowQueryFaileMessageWindow(msg_type);
                        }
                    }
                    else
                    {
                        if (int.TryParse(MsgData.ToString(), out msg_type))
                        {
                            ShowQueryFaileMessageWindow(msg_type);
                        }
                    }
                }
                else if (Group.ToString() == "OrderManager_ShowQueryClosedPositionFailMsgWindow")
                {
                    // The payload is only the dialog type, and query_fail_broker_acc is not
                    // changed here.
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }
                    int msg_type = 0;
                    if (int.TryParse(MsgData.ToString(), out msg_type))
                    {
                        ShowQueryFaileMessageWindow(msg_type);
                    }
                }
                else if (Group.ToString() == "OrderManager_ShowLoadingClosedPosition")
                {
                    // Shows the overlay and the animated loading image if any account of the
                    // current group is still waiting. The group must exist in
                    // dict_groupID_showAcc; otherwise the indexer throws and the outer catch logs
                    // it.
                    foreach (string acc in Common.dict_groupID_showAcc[ToggleButtons.groupID])
                    {
                        if (ToggleButtons.list_showLoading_closedPosition.Contains(acc))
                        {
                            border_loading.Visibility = System.Windows.Visibility.Visible;
                            string appDictionariesRPath = Prop.AppDictionariesRPath;
                            image_loading.GifSource = "pack://siteoforigin:,,,/" + appDictionariesRPath + "Images/loading.gif";
                        }
                    }
                }
                else if (Group.ToString() == "OrderManager_ClosedPositionReloadOK")
                {
                    // Normal end of a reload: the timeout is cancelled and the button and overlay
                    // are restored.
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }
                    btn_reload.IsEnabled = true;
                    btn_reload.Content = Func.GetResource("PositionReport.k002", "Reload").ToString();
                    border_loading.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (Group.ToString() == "OrderManager_ClosedPositionData_DeleteView")
                {
                    // Detaching ItemsSource stops the grid from tracking the shared collection.
                    // CreateView later reattaches the same view, with its filter and sort
                    // unchanged.
                    myDataGrid.ItemsSource = null;
                }
                else if (Group.ToString() == "OrderManager_ClosedPositionData_CreateView")
                {
                    if (myDataGrid.ItemsSource == null)
                    {
                        myDataGrid.ItemsSource = view;
                    }
                }
                else if (Group.ToString() == "OrderManager_RefreshClosedPositionData" || Group.ToString() == "OrderManager_RefreshData")
                {//[方法] OrderManager 刷新 closed position window 的資料
                    // With a group selected, only a refresh that names this group applies, and an
                    // empty or different group is ignored. Without a group, every refresh applies.
                    if (ToggleButtons.groupID != "")
                    {
                        if (MsgData == null || MsgData.ToString() == "")
                        {
                            return;
                        }
                        string tmpGroup = MsgData.ToString();
                        if (tmpGroup != ToggleButtons.groupID)
                        {
                            return;
                        }
                    }
                    if (view != null)
                    {
                        view.Refresh();
                    }
                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    // An empty payload clears the symbol list. Otherwise the payload is split on
                    // commas, the same way TargetSymbolList is on first load.
                    string symbol = MsgData.ToString();
                    if (symbol == "")
                    {
                        SetFilter(null);
                    }
                    else
                    {
                        List<string> list_symbol = symbol.Split(',').ToList();
                        SetFilter(list_symbol);
                    }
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
                    // The payload is "fontSize|rowHeight", for example "16|34". A missing or
                    // non-numeric part throws into the outer catch.
                    string[] sizeArr = MsgData.ToString().Split('|');
                    myDataGrid.FontSize = Convert.ToInt32(sizeArr[0]);
                    myDataGrid.RowHeight = Convert.ToInt32(sizeArr[1]);
                    // At ApplicationIdle, after the new sizes take effect, each width is set to 0
                    // and then back to Auto. Assigning Auto alone would leave the value unchanged,
                    // so the columns could keep widths measured for the old font.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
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
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion OnFrameworkMessageEx

        /// <summary>
        /// Opens the shared detail window for the selected row. The window is created once and
        /// owned by this control's window. showDetailType is switched to 1, so later cell clicks
        /// send rows to that window instead of expanding them, and the pressed row's inline details
        /// are collapsed. Marking the event handled stops the press from bubbling further up to
        /// ancestors such as the grid.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ClosedPositionData data = myDataGrid.SelectedItem as ClosedPositionData;
                if (data != null)
                {
                    if (detail_win == null)
                    {
                        detail_win = new ClosedPositionDetailWindow();
                        detail_win.Owner = Window.GetWindow(this);
                    }
                    if (winID == "")
                    {
                        winID = Window.GetWindow(this).GetHashCode().ToString();
                    }

                    detail_win.parent = this;
                    showDetailType = 1;
                    detail_win.Show();
                    rowobj.DetailsVisibility = Visibility.Collapsed;
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs when a nested detail grid loads. It hides placeholder columns the same way the
        /// constructor does for myDataGrid and gives the grid the CSV export menu.
        /// </summary>
        private void myDataGrid2_Loaded(object sender, RoutedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            foreach (var c in dataGrid.Columns)
            {
                DataGridTextColumn textColumn = c as DataGridTextColumn;
                if (textColumn != null)
                {
                    if (textColumn.Header == null)
                    {
                        textColumn.Visibility = Visibility.Collapsed;
                    }
                    else if (textColumn.Header.ToString() == "" || textColumn.Header.ToString() == "NULLCOL")
                    {
                        textColumn.Visibility = Visibility.Collapsed;
                    }
                }
                DataGridTemplateColumn templateColumn = c as DataGridTemplateColumn;
                if (templateColumn != null)
                {
                    if (templateColumn.Header == null)
                    {
                        templateColumn.Visibility = Visibility.Collapsed;
                    }
                    else if (templateColumn.Header.ToString() == "" || templateColumn.Header.ToString() == "NULLCOL")
                    {
                        templateColumn.Visibility = Visibility.Collapsed;
                    }
                }
            }
            dataGrid.ContextMenu = CreateDetailContentMenu();
        }
    }
}
