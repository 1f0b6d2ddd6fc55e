/*
 * Shows the shared exercise records in a data grid and lets the user query, cancel and filter
 * them. The constructor wraps Common.exerciseDatas in one ListCollectionView, applies saved font,
 * row height and frozen-column settings, and subscribes to framework message groups. The first
 * Loaded event then installs the filter, the context menu, the saved column layout and grouping by
 * LoginID. OnFrameworkMessageEx reacts to those messages by refreshing the view, replacing the
 * filter, filling product names or resizing. The filter reads listType and the ToggleButtons group
 * and product type each time it runs, so a view.Refresh is enough to apply their new values.
 * Column visibility and order are written to app properties on every change and read back once on
 * load.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

using I4Framework;
using Define = I4Framework.Define;
using TCoreAPI;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using Newtonsoft.Json;
using System.Drawing.Imaging;

namespace Order
{
    public partial class ExerciseStatus : UserControl
    {
        /// <summary>
        /// The single view over the shared exercise list. Filtering and grouping are set on it, so
        /// the grid's Items holds only rows that pass the filter, and that is what the cancel-all
        /// button walks.
        /// </summary>
        private ListCollectionView view = null;
        /// <summary>
        /// Row-set choice taken from the checked radio button's Tag. 0 keeps every row; 1 keeps
        /// only rows that have an ExecOrderSysID and an ExecStatus other than "-1" or "-2".
        /// </summary>
        private int listType = 0;
        /// <summary>
        /// Guards the one-time setup in ExerciseStatus_Loaded, since WPF can raise Loaded again
        /// when the control is re-added to the visual tree.
        /// </summary>
        private bool isFirstLoad = true;

        /// <summary>
        /// Display index of the column last right-clicked, whether a cell or a header. The freeze
        /// menu item freezes up to and including it. It stays -1 until a right-click lands on the
        /// grid, and unfreezing resets it to -1.
        /// </summary>
        private int frozenColumnIndex = -1;

        public ExerciseStatus()
        {
            InitializeComponent();
            this.Loaded += ExerciseStatus_Loaded;

            // Every reorder made by dragging a header is saved at once. Loaded detaches this
            // handler while the saved order is being applied.
            this.myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;

            // The frozen column count saved by the freeze menu item is restored here before the
            // grid is shown.
            int frequency = int.Parse(Func.GetAppCommonProperty("OrderManager_ExerciseFrozenColumn", "0").ToString());
            this.myDataGrid.FrozenColumnCount = frequency;

            this.myDataGrid.MouseRightButtonUp += myDataGrid_MouseRightButtonUp;

            int ColumnFontSize = 14;
            int ColumnRowHeight = 30;
            // int.TryParse writes 0 when the text is not a number, so a bad setting lands in the
            // <= 0 checks below and falls back to 14 or 30. For example, "abc" gives 0, which
            // becomes 14.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out ColumnFontSize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out ColumnRowHeight);
            if (ColumnFontSize <= 0)
            {
                ColumnFontSize = 14;
            }
            if (ColumnRowHeight <= 0)
            {
                ColumnRowHeight = 30;
            }
            this.myDataGrid.FontSize = ColumnFontSize;
            this.myDataGrid.RowHeight = ColumnRowHeight;

            this.radioBtn0.Click += radioBtn_Click;
            this.radioBtn1.Click += radioBtn_Click;
            this.btn_allcancel.Click += btn_allcancel_Click;
            this.btn_query.Click += Btn_query_Click;

            // All grid rows come through this view of Common.exerciseDatas. The collection itself
            // is shared and never filtered here; only the view is.
            view = new ListCollectionView(Common.exerciseDatas);
            myDataGrid.ItemsSource = view;
            // A button whose content resolves to the text "NULLCOL" is hidden rather than shown
            // with that text.
            if (btn_allcancel.Content.ToString() == "NULLCOL")
            {
                btn_allcancel.Visibility = Visibility.Collapsed;
            }
            if (btn_query.Content.ToString() == "NULLCOL")
            {
                btn_query.Visibility = Visibility.Collapsed;
            }

            // The groups registered here are the ones OnFrameworkMessageEx compares Group against.
            Func.RegisterMessage(this, "OrderManager_SetFilter", false);
            Func.RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate", false);
            Func.RegisterMessage(this, "OrderManager_RefreshExerciseData", false);
            Func.RegisterMessage(this, "OrderManager_RefreshData", false);
            Func.RegisterMessage(this, "OrderManager_EnableTradeButtons", false);
            Func.RegisterMessage(this, "OrderManager_DisableTradeButtons", false);
            Func.RegisterMessage(this, "OrderManager_SizeChange", false);

            // Under the Dark resource set the radio buttons take the grid's foreground brush, so
            // their text matches the grid.
            if (Common.AppExtendedResources == "Dark")
            {
                this.radioBtn0.Foreground = (Func.GetResource("DataGridFG", null) as SolidColorBrush);
                this.radioBtn1.Foreground = (Func.GetResource("DataGridFG", null) as SolidColorBrush);
            }
        }

        /// <summary>
        /// Sends a cancel request for one exercise row, choosing the request by ActionType. "1" or
        /// "2" send an ExecEtfOptExercise query with ACTIONTYPE=3 and the row's ExecOrderSysID; "3"
        /// sends a SELFCLOSEDELETE query with the row's SelfCloseFlag; any other value sends
        /// nothing. Failures are logged, not thrown, so callers looping over rows keep going.
        /// </summary>
        void CancelExercise(ExerciseData data)
        {
            try
            {
                if (data.ActionType == "1" || data.ActionType == "2")
                {
                    // The request is an ampersand-joined list of KEY=value pairs. For Symbol "X",
                    // Volume 2 and ExecOrderSysID "7" it reads
                    // "SYMBOL=X&VOLUME=2&ACTIONTYPE=3&ID=7".
                    string textMessage = "SYMBOL=" + data.Symbol + "&" +
                                         "VOLUME=" + data.Volume + "&" +
                                         "ACTIONTYPE=3" + "&" +
                                         "ID=" + data.ExecOrderSysID;

                    // The account key is BrokerID and Account joined by a hyphen, the same form
                    // SetFilter checks against dict_groupID_showAcc.
                    string accString = data.BrokerID + "-" + data.Account;
                    int apiEx = 1;

                    // The request goes out through ToggleButtons.TradeAPI with the account key as
                    // the last argument; the return value is not read here.
                    ToggleButtons.TradeAPI.GeneralQuery(apiEx, "ExecEtfOptExercise", textMessage, 1, accString);

                    Func.SystemLogger(Define.LogStatus.EXEC, this, "[CancelExercise] TradeAPI.GeneralQuery ExecEtfOptExercise " + textMessage + " " + accString);
                }
                else if (data.ActionType == "3")
                {
                    try
                    {
                        string txt1 = "SYMBOL=" + data.Symbol + "&SELFCLOSEFLAG=" + data.SelfCloseFlag;
                        string acc1 = data.BrokerID + "-" + data.Account;
                        int ex1 = 1;
                        ToggleButtons.TradeAPI.GeneralQuery(ex1, "SELFCLOSEDELETE", txt1, 1, acc1);
                        Func.SystemLogger(Define.LogStatus.EXEC, this, "TradeAPI.GeneralQuery SELFCLOSEDELETE " + txt1 + " " + acc1);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Publishes a query topic once per account shown for the current ToggleButtons group, so
        /// each account's exercise records are requested again. If the group ID has no entry in
        /// dict_groupID_showAcc, the indexer throws and the failure is only logged.
        /// </summary>
        private void Btn_query_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ToList takes a copy, so the loop runs over a snapshot even if the shared set
                // changes while topics are published.
                var showAccs = Common.dict_groupID_showAcc[ToggleButtons.groupID].ToList();

                foreach (string acc1 in showAccs)
                {
                    object erMsg = null;
                    ToggleButtons.TradeAPI.TopicPublish("Do_QueryExecEtfOptExercise", 1, acc1, ref erMsg);
                    Func.SystemLogger(Define.LogStatus.EXEC, this, "TopicPublish Do_QueryExecEtfOptExercise " + acc1);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Cancels every row currently visible through the filter whose BtnEnable is true; rows
        /// hidden by the filter are left alone. The button itself is enabled and disabled by the
        /// EnableTradeButtons and DisableTradeButtons messages.
        /// </summary>
        private void btn_allcancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // myDataGrid.Items reflects the filtered view, not the full Common.exerciseDatas.
                foreach (ExerciseData data in myDataGrid.Items)
                {
                    if (data.BtnEnable)
                    {
                        CancelExercise(data);
                    }   
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Records which column a right-click landed on, so the freeze menu item knows where to
        /// freeze. Clicks outside any cell or header leave frozenColumnIndex unchanged.
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                // The original source is usually an element nested inside the cell. The visual
                // tree is therefore climbed until a DataGridCell or column header is found or the
                // root is passed.
                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                    return;

                if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    var columnHeader = dep as System.Windows.Controls.Primitives.DataGridColumnHeader;
                    // DisplayIndex is used, not the position in Columns, because FrozenColumnCount
                    // counts columns in on-screen order.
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
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Both radio buttons share this handler; only the one that ends up checked changes
        /// listType.
        /// </summary>
        private void radioBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton rb = sender as RadioButton;
                if (rb != null)
                {
                    if (rb.IsChecked == true)
                    {
                        // The Tag must hold an integer string. listType is not passed to the
                        // filter but read by it on each evaluation, so refreshing the view is
                        // enough to apply it.
                        listType = int.Parse(rb.Tag.ToString());

                        if (view != null)
                        {
                            view.Refresh();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs the one-time setup on the first Loaded and refreshes the view on every Loaded.
        /// </summary>
        private void ExerciseStatus_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;

                    #region read symbol filter conf
                    // An empty TargetSymbolList installs the filter with no symbol list. Otherwise
                    // the comma-separated entries become the list; for example, "A.B.C,D.E.F"
                    // gives two keys, compared against SetFilter's three- and four-part symbol
                    // prefixes.
                    string targetSymbolList = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (targetSymbolList == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        var symbols = targetSymbolList.Split(',').ToList();
                        SetFilter(symbols);
                    }
                    #endregion

                    try
                    {
                        // The control's Tag may carry a comma-separated list of column positions
                        // to show. For example, "0,2" shows Columns[0] and Columns[2] and
                        // collapses the rest. Saved settings restored below can override this.
                        if (this.Tag != null)
                        {
                            string[] arrCols = this.Tag.ToString().Split(',');
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                if (arrCols.Contains(i.ToString()))
                                {
                                    myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                                }
                            }
                        }

                        // The menu must be attached before ContextMenuOpening fires, since that
                        // handler rewrites its first item.
                        myDataGrid.ContextMenu = CreateContentMenu();
                        myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;

                        // The handler is detached while RestoreColumnSetting assigns DisplayIndex
                        // values one by one. Otherwise each assignment would save a half-restored
                        // order back over the stored one.
                        myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                        RestoreColumnSetting();
                        myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    #region group by LoginID
                    // Rows are grouped by their LoginID property. The second list only decides
                    // whether a group style is added.
                    List<string> list = new List<string>();
                    list.Add("LoginID");
                    List<string> grouplist = new List<string>();
                    grouplist.Add(Func.GetResource("ExerciseStatus.k01", "Account").ToString());
                    SetGroup(list, grouplist);
                    #endregion
                }

                // Re-applies the current filter and grouping each time the control is loaded.
                if (view != null)
                {
                    view.Refresh();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Replaces the view's grouping with one level per property name in list, in order. A group
        /// style using the groupItemStyleSelector resource is added only when grouplist is
        /// non-empty and the grid has none yet, so repeated calls never stack styles.
        /// </summary>
        public void SetGroup(List<string> list, List<string> grouplist)
        {
            try
            {
                if (view == null)
                    return;

                view.GroupDescriptions.Clear();
                for (int i = 0; i < list.Count; i++)
                {
                    view.GroupDescriptions.Add(new PropertyGroupDescription(list[i]));
                }

                if (grouplist.Count != 0 && myDataGrid.GroupStyle.Count == 0)
                {
                    GroupStyle groupStyle = new GroupStyle();
                    // FindResource throws when the key cannot be found; that exception is caught
                    // and logged below.
                    groupStyle.ContainerStyleSelector = FindResource("groupItemStyleSelector") as GroupItemStyleSelector;
                    myDataGrid.GroupStyle.Add(groupStyle);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Updates the first menu item just before the menu shows. With frozen columns it offers
        /// release with the unlock icon; otherwise it offers freeze with the lock icon. This
        /// mirrors case 1 of subitem_Click, which toggles between the two states.
        /// </summary>
        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                var dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    if (myDataGrid.FrozenColumnCount > 0)
                    {
                        // Items[0] is the freeze item because CreateContentMenu adds it first;
                        // changing that order would make this rewrite a different item.
                        MenuItem item = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        item.Header = Func.GetResource("TradeReport.k61", "Release Column").ToString();
                        Image image = new Image();
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_unlock.png", ImageFormat.Png, true);
                        image.Height = 18;
                        image.Width = 18;
                        item.Icon = image;
                    }
                    else
                    {
                        MenuItem item = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        item.Header = Func.GetResource("TradeReport.k60", "Freeze Column").ToString();
                        Image image = new Image();
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", ImageFormat.Png, true);
                        image.Height = 18;
                        image.Width = 18;
                        item.Icon = image;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the grid's menu: the freeze item (Tag 1), CSV export (Tag 3), a separator, and
        /// column settings (Tag 2). All three items route to subitem_Click, which switches on the
        /// Tag, so the Tag values, not the positions, pick the action. Errors while building are
        /// logged and the menu built so far is returned.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu menu = new ContextMenu();
            try
            {
                MenuItem item = new MenuItem();
                // The header set here is replaced by ContextMenuOpening before the menu is shown.
                item.Header = Func.GetResource("TradeReport.k60", "").ToString();
                item.Tag = 1;
                item.FontSize = 14;
                item.Click += subitem_Click;

                Image image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", ImageFormat.Png, true);
                image.Height = 18;
                image.Width = 18;
                item.Icon = image;

                menu.Items.Add(item);

                MenuItem itemDownload = new MenuItem();
                itemDownload.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString();
                itemDownload.Tag = 3;
                itemDownload.FontSize = 14;
                itemDownload.Click += subitem_Click;

                image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/csv.png", ImageFormat.Png, true);
                image.Height = 18;
                image.Width = 18;
                itemDownload.Icon = image;

                menu.Items.Add(itemDownload);
                menu.Items.Add(new Separator());

                item = new MenuItem();
                item.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                item.Tag = 2;
                item.FontSize = 14;
                item.Click += subitem_Click;


                image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", ImageFormat.Png, true);
                image.Height = 18;
                image.Width = 18;
                item.Icon = image;

                menu.Items.Add(item);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return menu;
        }

        /// <summary>
        /// Carries out the menu action chosen by the clicked item's Tag.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as MenuItem;
                int index = int.Parse(item.Tag.ToString());
                switch (index)
                {
                    case 1:
                        // Acts as a toggle. When columns are frozen, the index is reset to -1 so
                        // the count becomes 0. Otherwise the count becomes the right-clicked
                        // column's display index plus one; for example, index 2 freezes 3 columns.
                        // Without a prior right-click the index is -1 and nothing is frozen.
                        if (myDataGrid.FrozenColumnCount > 0)
                        {
                            frozenColumnIndex = -1;
                        }
                        myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;

                        // The new count is saved under the same key the constructor reads, and
                        // sent to other listeners as an UpdateFrozenColumn message.
                        Func.SetAppCommonProperty("OrderManager_ExerciseFrozenColumn", myDataGrid.FrozenColumnCount.ToString(), false);
                        Func.SendMessage(this, Define.MessageType.UpdateFrozenColumn, myDataGrid.FrozenColumnCount, "OrderManager_ExerciseFrozenColumn");
                        break;
                    case 2:
                        Point point = Mouse.GetPosition(item);
                        Point screenPoint = item.PointToScreen(point);
                        ShowSettingWindow(screenPoint);
                        break;
                    case 3:
                        // Exports the grid through Common.ExportCsv, using the localized exercise
                        // status title.
                        Common.ExportCsv(myDataGrid, Func.GetResource("TradeReport.k624", "Exercise Status").ToString(), 4);
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the column settings dialog centred on its owner and blocks until it closes. The
        /// dialog receives this control.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow colSettingWindow = new ColumnSettingWindow(this);
                colSettingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                colSettingWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the checkbox choices in ColumnSettingWindow.colDatas to the text columns by
        /// matching header text to each entry's Name, then saves the layout. Template columns and
        /// columns with a null header are not changed here.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                foreach (var col in myDataGrid.Columns)
                {
                    DataGridTextColumn txtCol = col as DataGridTextColumn;
                    if (txtCol != null)
                    {
                        if (txtCol.Header != null)
                        {
                            foreach (ColumnData colData in ColumnSettingWindow.colDatas)
                            {
                                // The first matching entry wins and the inner loop stops. A header
                                // with no matching entry keeps its current visibility.
                                if (txtCol.Header.ToString() == colData.Name)
                                {
                                    txtCol.Visibility = colData.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                                // ==EMPTY is K-Bar
                                else if (txtCol.Header.ToString() == "" && colData.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                                {
                                    txtCol.Visibility = colData.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Saving here writes both the new visibility flags and the current display order.
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Dispatches framework messages by their Group string; MsgType is not consulted.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Both refresh groups only re-run the filter and grouping on the current rows.
                if (Group.ToString() == "OrderManager_RefreshData")
                {
                    if (view != null)
                    {
                        view.Refresh();
                    }
                }
                else if (Group.ToString() == "OrderManager_RefreshExerciseData")
                {
                    if (view != null)
                    {
                        view.Refresh();
                    }
                }
                else if (Group.ToString() == "TCoreAPI_OnSymbolLookupUpdate")
                {
                    // Once symbol lookup data arrives, rows still lacking a product name are
                    // filled from Util.GetSymbolName; rows that already have one keep it.
                    foreach (ExerciseData data in Common.exerciseDatas)
                    {
                        if (data.ProductName == "")
                        {
                            data.ProductName = Util.GetSymbolName(data.Symbol);
                        }
                    }
                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    // MsgData is a comma-separated symbol list. An empty string removes the symbol
                    // list from the filter, the same rule as TargetSymbolList on first load.
                    string symbolStr = MsgData.ToString();
                    if (symbolStr == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        var symbols = symbolStr.Split(',').ToList();
                        SetFilter(symbols);
                    }
                }
                else if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    this.btn_allcancel.IsEnabled = true;
                }
                else if (Group.ToString() == "OrderManager_DisableTradeButtons")
                {
                    this.btn_allcancel.IsEnabled = false;
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // MsgData has the form "font|row"; for example, "16|34" sets FontSize 16 and
                    // RowHeight 34.
                    var items = MsgData.ToString().Split('|');
                    this.myDataGrid.FontSize = Convert.ToInt32(items[0]);
                    this.myDataGrid.RowHeight = Convert.ToInt32(items[1]);
                    // Column widths are reset at ApplicationIdle, after the new font has been
                    // applied. Setting each width to 0 and then back to Auto forces a change of
                    // value, so every column measures its content again at the new size.
                    Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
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
                            Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Installs a new filter on the view. list_symbol is captured by the filter and stays in
        /// effect until the next call. The filter is set through the dispatcher, so it takes effect
        /// after the caller returns, and assigning Filter makes the view re-evaluate every row.
        /// </summary>
        private void SetFilter(List<string> list_symbol = null)
        {
            if (view != null)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        view.Filter = (item) =>
                        {
                            ExerciseData data = item as ExerciseData;
                            if (data != null)
                            {
                                // A row passes only if the current group lists its
                                // BrokerID-Account key. Rows of other accounts are hidden, and so
                                // is every row when the group has no entry.
                                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                                {
                                    if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account))
                                    {
                                        bool isFilter = true;
                                        // listType decides isFilter, but isFilter is returned only
                                        // if the product test below also passes.
                                        if (listType == 0)
                                        {
                                            isFilter = true;
                                        }
                                        else if (listType == 1)
                                        {
                                            if (data.ExecOrderSysID != "")
                                            {
                                                isFilter = true;
                                            }
                                            else
                                            {
                                                isFilter = false;
                                            }

                                            if (data.ExecStatus == "-1" || data.ExecStatus == "-2")
                                            {
                                                isFilter = false;
                                            }
                                        }

                                        // productType 0 keeps every product, 1 needs "TC.S." in
                                        // the symbol, and 2 needs "TC.F.". A row that fails these
                                        // falls through to the checks below, which can keep it
                                        // only for productType 3 or 4.
                                        if (ToggleButtons.productType == 0)
                                        {
                                            return isFilter;
                                        }
                                        else if (ToggleButtons.productType == 1 && data.Symbol.Contains("TC.S."))
                                        {
                                            return isFilter;
                                        }
                                        else if (ToggleButtons.productType == 2 && data.Symbol.Contains("TC.F."))
                                        {
                                            return isFilter;
                                        }
                                        else
                                        {
                                            //Depending on list_symbol
                                            if (list_symbol == null || list_symbol.Count == 0)
                                            {
                                                // Without a symbol list, productType 3 keeps symbols
                                                // containing "TC.O." or "TC.F.", and productType 4
                                                // keeps nothing.
                                                if (ToggleButtons.productType == 3 && (data.Symbol.Contains("TC.O.") || data.Symbol.Contains("TC.F.")))
                                                {
                                                    return isFilter;
                                                }
                                            }
                                            else
                                            {
                                                // Symbols are split on dots and need at least four
                                                // parts; shorter symbols are hidden. For example,
                                                // "TC.O.A.B.C" gives findKey1 "TC.O.A.B" and
                                                // findKey2 "TC.O.A", and the row is kept when either
                                                // key appears in the list.
                                                string[] items = data.Symbol.Split('.');
                                                if (items.Length >= 4)
                                                {
                                                    var findKey1 = $"{items[0]}.{items[1]}.{items[2]}.{items[3]}";
                                                    var findKey2 = $"{items[0]}.{items[1]}.{items[2]}";

                                                    // With a symbol list, productType 3 still keeps
                                                    // every "TC.O." symbol and adds the listed keys,
                                                    // while productType 4 keeps only the listed keys.
                                                    if (ToggleButtons.productType == 3)
                                                    {
                                                        if (data.Symbol.Contains("TC.O.") || 
                                                            list_symbol.Contains(findKey1) || 
                                                            list_symbol.Contains(findKey2))
                                                        {
                                                            return isFilter;
                                                        }
                                                    }
                                                    else if (ToggleButtons.productType == 4)
                                                    {
                                                        if (list_symbol.Contains(findKey1) || 
                                                            list_symbol.Contains(findKey2))
                                                        {
                                                            return isFilter;
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                            // Reached when no product rule matched, so the row is hidden.
                            return false;
                        };
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
        }

        /// <summary>
        /// Saves the layout whenever a column is dragged to a new position.
        /// </summary>
        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }

        /// <summary>
        /// Writes two comma-separated lists in Columns collection order: one flag per column (1
        /// visible, 0 not) and one display index per column. For example, three columns with the
        /// middle one hidden and the first dragged to the end give "1,0,1" and "2,0,1". Columns
        /// that are neither text nor template columns add no entry.
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> visibleColumnIndices = new List<int>();
                List<int> columnIndices = new List<int>();

                foreach (var col in myDataGrid.Columns)
                {
                    DataGridTextColumn txtCol = col as DataGridTextColumn;
                    if (txtCol != null)
                    {
                        visibleColumnIndices.Add(txtCol.Visibility == Visibility.Visible ? 1 : 0);
                        columnIndices.Add(txtCol.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn tempCol = col as DataGridTemplateColumn;
                        if (tempCol != null)
                        {
                            visibleColumnIndices.Add(tempCol.Visibility == Visibility.Visible ? 1 : 0);
                            columnIndices.Add(tempCol.DisplayIndex);
                        }
                    }
                }

                Func.SetAppCommonProperty("OrderManager_ExerciseColumnVisible", string.Join(",", visibleColumnIndices.ToArray()), false);
                Func.SetAppCommonProperty("OrderManager_ExerciseColumnIndex", string.Join(",", columnIndices.ToArray()), false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads back the lists SaveColumnSetting wrote. Missing settings leave the grid as it is.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                string oldConfigString = Func.GetAppCommonProperty("OrderManager_ExerciseColumnVisible", "").ToString();
                string oldIndicesString = Func.GetAppCommonProperty("OrderManager_ExerciseColumnIndex", "").ToString();

                if (oldConfigString != "")
                {
                    string[] arrConfig = oldConfigString.Split(',');
                    List<string> newConfigs = new List<string>(arrConfig);
                    // When columns have been added since the save, the missing entries are filled
                    // in: each is hidden and gets the next display index. For example, 3 saved
                    // entries and 5 columns add flags "0,0" and indices 3 and 4.
                    if (newConfigs.Count < myDataGrid.Columns.Count)
                    {
                        int offset = myDataGrid.Columns.Count - arrConfig.Length;
                        for (int i = 1; i <= offset; i++)
                        {
                            newConfigs.Add("0");

                            if (oldIndicesString != "")
                            {
                                oldIndicesString += "," + (arrConfig.Length - 1 + i);
                            }
                        }
                    }

                    // Visibility is applied by position in Columns and only to text columns;
                    // template columns keep what the Tag or markup gave them.
                    foreach (var col in myDataGrid.Columns)
                    {
                        DataGridTextColumn txtCol = col as DataGridTextColumn;
                        if (txtCol != null)
                        {
                            int index = myDataGrid.Columns.IndexOf(txtCol);
                            if (newConfigs.Count > index)
                            {
                                if (newConfigs[index] == "0")
                                {
                                    txtCol.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    txtCol.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }

                if (oldIndicesString != "")
                {
                    // The saved list maps column position to display index. It is inverted so that
                    // indices[d] holds the column that belongs at display index d; for "2,0,1"
                    // this gives [1,2,0].
                    string[] arrColumnIndices = oldIndicesString.Split(',');
                    int[] indices = new int[arrColumnIndices.Length];

                    for (int i = 0; i < arrColumnIndices.Length; i++)
                    {
                        // Each saved value must parse as an integer below the list length, or the
                        // exception ends the restore and is logged.
                        indices[int.Parse(arrColumnIndices[i])] = i;
                    }

                    // Assigning in ascending display order means each placement only shifts
                    // columns not yet placed. For [1,2,0], Columns[1] goes to 0, Columns[2] to 1
                    // and Columns[0] to 2.
                    for (int i = 0; i < indices.Length; i++)
                    {
                        if (myDataGrid.Columns.Count > indices[i])
                        {
                            myDataGrid.Columns[indices[i]].DisplayIndex = i;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles a row's own cancel button. The button's Tag carries that row's ExerciseData,
        /// which CancelExercise uses to build the request. Unlike the cancel-all path, BtnEnable is
        /// not checked here.
        /// </summary>
        private void btn_cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var btn = sender as Button;
                ExerciseData data = btn.Tag as ExerciseData;
                CancelExercise(data);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
