/*
 * Lets the user submit exercise-agreement requests for option positions and view their status, one
 * selected broker account at a time. Picking an account asks the trade API for that account's
 * strategy list through QueryStrategy, or reuses the cached copy in dict_acc_info, and asks for
 * status rows through QueryData. Replies come back as framework messages to OnFrameworkMessageEx:
 * a path to an existing file goes to ShowDataFromFile and fills the status grid, and any other
 * text is cached as strategy info and parsed by SetStrategy. SetStrategy sets need_qty and idx_id,
 * and Btn_ok_Click and Btn_cancel_Click then read them to build requests through
 * ToggleButtons.TradeAPI.GeneralQuery. SetFilter2 keeps the shared Common.optPositionDatas list
 * and the product combo box in step with the chosen account, group and product type.
 */
using CommonControl;
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Markup;

namespace Order
{
    public partial class AutoExercise : UserControl
    {
        /// <summary>
        /// Static handle to this control, assigned in the constructor; every new instance
        /// overwrites it, so it points at the most recently built one.
        /// </summary>
        public static AutoExercise self;
        /// <summary>
        /// Guards the one-time account and filter setup in UserControl_Loaded; it is cleared only
        /// on a load where EnableAutoExercise is "1", so loads with the feature off leave the setup
        /// pending.
        /// </summary>
        private bool isFirstLoad = true;

        /// <summary>
        /// View over Common.autoExerciseDatas that SetFilter1 gives its account predicate; it is
        /// refreshed on load and on refresh messages so the predicate is evaluated again.
        /// </summary>
        private ListCollectionView view1;

        /// <summary>
        /// Key of the selected account, in the same "BrokerID-Account" form that SetFilter2 builds
        /// from positions; empty means no account, and it is passed as the account mask to every
        /// request.
        /// </summary>
        string m_broker_acc = "";
        /// <summary>
        /// Cleared by SetStrategy when field 1 of the account's strategy info is "-1"; while false,
        /// the quantity spinner is hidden and DoGeneralQuery sends VOLUME with no value.
        /// </summary>
        private bool need_qty = true;
        /// <summary>
        /// Field 2 of the strategy info, telling Btn_cancel_Click which ColN of a status row holds
        /// the ID to cancel; -1 means no ID column, so an empty ID is sent.
        /// </summary>
        private int idx_id = -1;

        // key:籌碼流水號 value:0:等待中 1:成功 -1:失敗  
        public Dictionary<string, string> dict_queryResult = new Dictionary<string, string>();

        // 儲存帳號及策略資訊 key:broker_acc value:info
        private Dictionary<string, string> dict_acc_info = new Dictionary<string, string>();

        /// <summary>
        /// Sizes both grids from app settings, binds the position grid, builds the status view,
        /// subscribes to the framework messages handled in OnFrameworkMessageEx and attaches the
        /// column-setting menu.
        /// </summary>
        public AutoExercise()
        {
            InitializeComponent();
            self = this;

            #region 設定筆數顯示
            // Defaults used when the settings are missing or unusable.
            int iFontSize = 14;
            int iRowHeight = 30;

            // GetAppCommonProperty is given "14" and "30" as fallbacks, but a value that does not
            // parse still makes TryParse write 0 into the variable.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out iFontSize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out iRowHeight);

            // Catches both a failed parse and a setting of zero or less: for example "abc" parses
            // to 0 and is reset to 14 here, and a row height of -5 is reset to 30 below.
            if (iFontSize <= 0)
            {
                iFontSize = 14;
            }
            if (iRowHeight <= 0)
            {
                iRowHeight = 30;
            }

            // Both grids share one font size and row height; OrderManager_SizeChange later
            // overwrites them together with the same pair.
            myDataGrid.FontSize = iFontSize;
            myDataGrid.RowHeight = iRowHeight;

            myDataGrid2.FontSize = iFontSize;
            myDataGrid2.RowHeight = iRowHeight;
            #endregion
            // Built over the shared status collection that QueryData and ShowDataFromFile clear
            // and refill.
            view1 = new ListCollectionView(Common.autoExerciseDatas);
            // The position grid shows the shared collection directly, so every insert and remove
            // made by SetFilter2 appears in the grid at once.
            myDataGrid2.ItemsSource = Common.optPositionDatas;

            // Each name registered here is compared against Group in OnFrameworkMessageEx, which
            // picks the handling for that message.
            Func.RegisterMessage(this, "OrderManager_SetFilter", false);
            Func.RegisterMessage(this, "OrderManager_RefreshAutoExerciseData", false);
            Func.RegisterMessage(this, "OrderManager_RefreshData", false);
            Func.RegisterMessage(this, "OrderManager_SizeChange", false);
            Func.RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate", false);
            Func.RegisterMessage(this, "OrderManager_AutoExercise", false);
            Func.RegisterMessage(this, "OrderManager_AutoExercise_Error", false);
            Func.RegisterMessage(this, "OrderManager_UpdatePosition", false);
            Func.RegisterMessage(this, "OrderManager_OnAccountUpdate", false);
            Func.RegisterMessage(this, "OrderManager_OnAccountUpdate", false);

            // Each grid gets a menu instance of its own from a separate call.
            myDataGrid.ContextMenu = CreateContentMenu();
            myDataGrid2.ContextMenu = CreateContentMenu();
        }

        /// <summary>
        /// Builds a context menu with one "Column Setting" entry and an icon loaded from the image
        /// folder; if building the entry or loading its image throws, the error is logged and the
        /// menu is returned without that entry.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            try
            {
                //設定
                MenuItem item1 = new MenuItem();
                // Header text comes from the resource table, with "Column Setting" as the
                // fallback.
                item1.Header = "" + Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                // subitem_Click reads this tag back and only acts on 2.
                item1.Tag = 2;
                item1.FontSize = 14;
                item1.Click += subitem_Click;

                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                image.Source = Func.GetImageFromFile(this,
                    Prop.AppDictionariesAPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 16;
                image.Width = 16;
                item1.Icon = image;

                contextMenu.Items.Add(item1);
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, e.Message + Environment.NewLine + e.StackTrace);
            }
            return contextMenu;
        }

        /// <summary>
        /// Context menu click handler; it parses the clicked item's Tag as an integer and opens the
        /// column-setting dialog for tag 2.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem itemClick = sender as MenuItem;
                // A missing or non-numeric Tag makes int.Parse throw; the catch below logs it and
                // nothing opens.
                int itemTag = int.Parse(itemClick.Tag.ToString());

                if (itemTag == 2)
                {
                    Point point = new Point();
                    // Converts the mouse position inside the item to screen coordinates before
                    // passing it on.
                    point = Mouse.GetPosition(itemClick);
                    Point screenPos = itemClick.PointToScreen(point);

                    ShowSettingWindow(screenPos);
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens ColumnSettingWindow for this control as a modal dialog centred on its owner;
        /// ShowDialog blocks until the user closes it, and any exception is logged.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow win = new ColumnSettingWindow(this);
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs when the account selection changes; it resets the account-dependent controls, gets
        /// the strategy list from cache or by query, requests status rows, then reapplies both
        /// filters for the new account.
        /// </summary>
        private void Combobox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Cleared first so that a null selection leaves no account: QueryStrategy and
                // QueryData then send nothing, but they still empty the strategy combo and the
                // status rows.
                m_broker_acc = "";
                ComboBoxItem selectedTag = combobox_account.SelectedItem as ComboBoxItem;
                if (selectedTag != null)
                {
                    // The item Tag holds the account key, set from the group's show-account list
                    // in OnAccountUpdate.
                    m_broker_acc = selectedTag.Tag.ToString();
                }

                // Shows the default-strategy controls again; SetStrategy may hide some of them,
                // depending on the market field in the account's strategy info.
                checkBox_defaultStrategy.Visibility = Visibility.Visible;
                radioButton_all.Visibility = Visibility.Visible;
                radioButton_sse.Visibility = Visibility.Visible;
                radioButton_szse.Visibility = Visibility.Visible;

                // With cached info the combo is filled at once; otherwise the reply to
                // QueryStrategy later arrives as OrderManager_AutoExercise, is cached, and calls
                // SetStrategy if this account is still selected.
                if (dict_acc_info.ContainsKey(m_broker_acc))
                {
                    SetStrategy();
                }
                else
                {
                    QueryStrategy(m_broker_acc);
                }

                // Clears the current status rows and asks for fresh ones for this account.
                QueryData(m_broker_acc);

                // SetFilter1 is queued on the dispatcher, whereas SetFilter2 rebuilds the position
                // list and product combo right away.
                SetFilter1();
                SetFilter2();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// On each load: if EnableAutoExercise is "1", shows the parent tab, runs the first-load
        /// account setup once, and refreshes the status view; otherwise returns at once.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The global permanent setting defaults to "0", so the tab is not made visible and
                // setup is skipped unless the value is exactly "1".
                string EnableAutoExercise = Func.GetAppGlobalPermanentData("EnableAutoExercise", "0", false);
                if(EnableAutoExercise == "1")
                {
                    if(this.Parent!=null)
                    {
                        // The tab is only made visible when this control sits directly inside a
                        // TabItem.
                        TabItem tabItem = this.Parent as TabItem;
                        if(tabItem!=null)
                        {
                            tabItem.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    return;
                }
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    // Fills the account combo; setting its SelectedIndex there raises
                    // SelectionChanged on the combo whenever the index actually changes.
                    OnAccountUpdate();
                    SetFilter1();
                    SetFilter2();
                }
                // Evaluates the account predicate again against the current rows.
                if (view1 != null)
                {
                    view1.Refresh();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 過濾帳號顯示
        private void SetFilter1()
        {
            // Gives view1 an account predicate; the assignment is queued on the dispatcher, so it
            // takes effect after the caller returns, and nothing happens if view1 is null.
            if (this.view1 != null)
            {
                this.Dispatcher.BeginInvoke((Delegate)new ThreadStart(() =>
                {
                    try
                    {
                        // A row stays visible only if the current group ID has a show-account list
                        // containing the row's BrokerAcc; rows of another type, and every row when
                        // the group is unknown, are hidden.
                        this.view1.Filter = item =>
                        {
                            CommonGenerayQueryData data = item as CommonGenerayQueryData;
                            if (data != null)
                            {
                                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerAcc))
                                {
                                    return true;
                                }
                            }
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

        // 過濾部位
        private void SetFilter2()
        {
            // Updates the shared position list in two passes and then brings the product combo in
            // line: pass one inserts positions that are new to Common.list_all_position, pass two
            // removes those that are gone or don't qualify, and finally combo items are matched to
            // the remaining symbols.
            try
            {
                // Iterates over a snapshot, so Common.list_all_position may change during the loop
                // without breaking the enumeration.
                foreach (PositionData data in Common.list_all_position.ToList())
                {
                    if (!Common.optPositionDatas.Contains(data))
                    {
                        bool IsChange = false;
                        // Walks the current list to find an insert point that keeps entries
                        // ordered by "Account Product"; a position is only placed if it is shown,
                        // has an exercise column visible, belongs to m_broker_acc, has long
                        // quantity above zero and a CallPut value.
                        for (int currPosIndex = 0; currPosIndex < Common.optPositionDatas.Count; currPosIndex++)
                        {

                            //過濾條件，初始化選擇的帳號，另過濾為選項權，且為多方權利金時才顯示
                            if (data.IsShow && (data.ExerciseVisibility1 == Visibility.Visible || data.ExerciseVisibility3 == Visibility.Visible))
                            {
                                //過濾條件，為選擇的帳號下，部位有多方存在時才顯示
                                if (data.BrokerID + "-" + data.Account == m_broker_acc && data.SumLongQty > 0 && !string.IsNullOrEmpty(data.CallPut))
                                {
                                    // Culture-aware comparison of the keys. Example: the list
                                    // holds "A1 X" and "A1 Z" and the new key is "A1 Y"; at index
                                    // 0 the result is positive, the next key "A1 Z" compares
                                    // lower, so the position is inserted at index 1.
                                    int res = string.Compare(data.Account + " " + data.Product, Common.optPositionDatas[currPosIndex].Account + " " + Common.optPositionDatas[currPosIndex].Product);

                                    if (res < 0)
                                    {
                                        // Locks on the collection object itself, which only
                                        // coordinates with other code that locks on that same
                                        // object.
                                        lock (Common.optPositionDatas)
                                        {
                                            Common.optPositionDatas.Insert(currPosIndex, data);
                                        }
                                        IsChange = true;
                                        break;
                                    }
                                    else if (res == 0)
                                    {
                                        // An equal key is appended at the end of the list rather
                                        // than placed beside the matching entry.
                                        lock (Common.optPositionDatas)
                                        {
                                            Common.optPositionDatas.Add(data);
                                        }
                                        IsChange = true;
                                        break;
                                    }
                                    else
                                    {
                                        // For a key greater than the current entry, peeks at the
                                        // following entry to decide whether the slot between the
                                        // two is the right one.
                                        if (currPosIndex < Common.optPositionDatas.Count - 1)
                                        {
                                            int res2 = string.Compare(data.Account + " " + data.Product, Common.optPositionDatas[currPosIndex + 1].Account + " " + Common.optPositionDatas[currPosIndex + 1].Product);
                                            if (res2 < 0)
                                            {
                                                lock (Common.optPositionDatas)
                                                {
                                                    Common.optPositionDatas.Insert(currPosIndex + 1, data);
                                                }
                                                IsChange = true;
                                                break;
                                            }
                                            else
                                            {
                                                // The next entry is also smaller or equal, so the
                                                // scan moves on and the comparison repeats one index
                                                // later.
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // The key is greater than the last entry, so the
                                            // position goes to the end.
                                            lock (Common.optPositionDatas)
                                            {
                                                Common.optPositionDatas.Add(data);
                                            }
                                            IsChange = true;
                                            break;

                                        }

                                    }
                                }

                            }
                            IsChange = true;

                        }
                        // Every loop pass sets IsChange, so this point is reached with false only
                        // when Common.optPositionDatas was empty; the first position is then added
                        // without the account checks, and pass two removes it if it does not
                        // qualify.
                        if (IsChange == false)
                        {
                            Common.optPositionDatas.Add(data);
                        }

                    }

                }

                // Keeps an entry only if it is still in Common.list_all_position, its group's
                // show-account list includes its BrokerID-Account, that key equals m_broker_acc,
                // it is shown, and it fits ToggleButtons.productType: 0 keeps any, 1 needs "TC.S."
                // in the symbol, 2 needs "TC.F.".
                foreach (PositionData data in Common.optPositionDatas.ToList())
                {
                    if (data != null)
                    {
                        if (!Common.list_all_position.Contains(data))
                        {
                            lock (Common.optPositionDatas)
                            {
                                Common.optPositionDatas.Remove(data);
                            }
                            // Already removed, so the shared removal at the bottom of the loop
                            // body is skipped.
                            continue;
                        }
                        else if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) 
                            && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account) 
                            && data.BrokerID + "-" + data.Account == m_broker_acc
                            && ((ToggleButtons.productType == 0 && data.IsShow)
                            || (ToggleButtons.productType == 1 && data.Symbol.Contains("TC.S.") && data.IsShow)
                            || (ToggleButtons.productType == 2 && data.Symbol.Contains("TC.F.") && data.IsShow)))
                        {
                            // Qualifying entry, left in place.
                            continue;
                        }
                    }
                    // Reached for null entries and for entries that fail the account, group or
                    // product-type conditions.
                    lock (Common.optPositionDatas)
                    {
                        Common.optPositionDatas.Remove(data);
                    }
                }

                // Drops product combo items whose symbol Tag no longer matches any listed
                // position; iterating over a copy lets items be removed during the loop.
                foreach (ComboBoxItem item in combobox_product.Items.Cast<ComboBoxItem>().ToList())
                {
                    bool needRemove = true;
                    foreach (PositionData pos in Common.optPositionDatas)
                    {
                        if (item.Tag.ToString() == pos.Symbol)
                        {
                            needRemove = false;
                            break;
                        }
                    }

                    if (needRemove)
                    {
                        combobox_product.Items.Remove(item);
                    }
                }

                // Adds one combo item per symbol not yet present, with the symbol as Tag and the
                // product as text; two positions with the same symbol yield a single item.
                foreach (PositionData pos in Common.optPositionDatas)
                {
                    bool needAdd = true;
                    foreach (ComboBoxItem item in combobox_product.Items.Cast<ComboBoxItem>().ToList())
                    {
                        if (item.Tag.ToString() == pos.Symbol)
                        {
                            needAdd = false;
                            break;
                        }
                    }

                    if (needAdd)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Tag = pos.Symbol;
                        item.Content = pos.Product;
                        combobox_product.Items.Add(item);
                    }
                }

                // Selects the first product when items exist and none is selected, which lets the
                // quantity spinner pick up that product's long quantity.
                if (combobox_product.Items.Count > 0 && combobox_product.SelectedIndex < 0)
                {
                    combobox_product.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows in the quantity spinner the LongAvailable of the first position whose symbol
        /// matches the selected product, or 0 when nothing is selected; if no position matches, the
        /// spinner keeps its previous value.
        /// </summary>
        private void Combobox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (combobox_product.SelectedItem == null)
                {
                    intUpDown_qty.Value = 0;
                }
                else
                {
                    foreach (PositionData pos in Common.optPositionDatas)
                    {
                        string symbol = ((ComboBoxItem)combobox_product.SelectedItem).Tag.ToString();

                        if (pos.Symbol == symbol)
                        {
                            intUpDown_qty.Value = pos.LongAvailable;
                            break;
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
        /// Builds an exercise request from the form and sends it through DoGeneralQuery with action
        /// type 1, which validates the values and shows a dialog if they are missing.
        /// </summary>
        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string symbol = "";
                // In default-strategy mode the symbol is a market scope: empty for all, "TC.O.SSE"
                // or "TC.O.SZSE" for one exchange; with no radio button checked it stays empty.
                if (checkBox_defaultStrategy.IsChecked == true)
                {
                    if (radioButton_all.IsChecked == true)
                    {
                        symbol = "";
                    }
                    else if (radioButton_sse.IsChecked == true)
                    {
                        symbol = "TC.O.SSE";
                    }
                    else if (radioButton_szse.IsChecked == true)
                    {
                        symbol = "TC.O.SZSE";
                    }
                }
                else
                {
                    // Without the default strategy the selected product's symbol is used; if no
                    // product is selected, the symbol stays empty and the request goes out with an
                    // empty SYMBOL.
                    if (combobox_product.SelectedItem != null)
                    {
                        symbol = ((ComboBoxItem)combobox_product.SelectedItem).Tag.ToString();
                        // A selected item with an empty Tag stops the submit here, logged only and
                        // with no dialog.
                        if (string.IsNullOrEmpty(symbol))
                        {
                            Func.SystemLogger(Define.LogStatus.STAGE, this, "[Btn_ok_Click] symbol is null or empty");
                            return;
                        }
                    }
                }

                string strategy = "";
                if (combobox_strategy.SelectedItem != null)
                {
                    // The strategy ID sent is the item Tag, filled by SetStrategy from the part
                    // before ':' in each strategy entry.
                    ComboBoxItem selectedItem = combobox_strategy.SelectedItem as ComboBoxItem;
                    if (selectedItem.Tag != null)
                    {
                        strategy = selectedItem.Tag.ToString();
                    }
                }
                // Reading .Value of an empty spinner throws; the catch below logs it and nothing
                // is sent.
                int qty = intUpDown_qty.Value.Value;

                if (checkBox_defaultStrategy.IsChecked == true)
                {
                    // Set to 1 so the request passes DoGeneralQuery's positive-quantity check; in
                    // this mode DoGeneralQuery still sends VOLUME with no value.
                    qty = 1;
                }

                decimal value = 0;
                // Text that doesn't parse leaves 0, for example "abc" gives 0, and DoGeneralQuery
                // then rejects the request with the setting-error dialog.
                decimal.TryParse(textBox_strategyValue.Text, out value);
                DoGeneralQuery(m_broker_acc, symbol, strategy, value, qty, 1);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends a cancel request (ACTIONTYPE=2) for the status row bound to the clicked button,
        /// using that row's Col0 as the symbol and, when idx_id is set, the column idx_id as the
        /// ID, always with an empty VOLUME.
        /// </summary>
        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                // The button's Tag must hold a CommonGenerayQueryData row; any other tag makes the
                // next line throw, which is logged.
                CommonGenerayQueryData data = btn.Tag as CommonGenerayQueryData;
                string symbol = data.Col0;
                int action = 2;
                string param = "ACTIONTYPE=" + action + "&SYMBOL=" + symbol;
                // Example: if the strategy info had "3" in field 2, idx_id is 3 and the ID is
                // taken from data.Col3; a value above 49 matches no case and the ID stays empty.
                if (idx_id >= 0)
                {
                    string id = "";
                    switch (idx_id)
                    {
                        case 0:
                            id = data.Col0;
                            break;
                        case 1:
                            id = data.Col1;
                            break;
                        case 2:
                            id = data.Col2;
                            break;
                        case 3:
                            id = data.Col3;
                            break;
                        case 4:
                            id = data.Col4;
                            break;
                        case 5:
                            id = data.Col5;
                            break;
                        case 6:
                            id = data.Col6;
                            break;
                        case 7:
                            id = data.Col7;
                            break;
                        case 8:
                            id = data.Col8;
                            break;
                        case 9:
                            id = data.Col9;
                            break;
                        case 10:
                            id = data.Col10;
                            break;
                        case 11:
                            id = data.Col11;
                            break;
                        case 12:
                            id = data.Col12;
                            break;
                        case 13:
                            id = data.Col13;
                            break;
                        case 14:
                            id = data.Col14;
                            break;
                        case 15:
                            id = data.Col15;
                            break;
                        case 16:
                            id = data.Col16;
                            break;
                        case 17:
                            id = data.Col17;
                            break;
                        case 18:
                            id = data.Col18;
                            break;
                        case 19:
                            id = data.Col19;
                            break;
                        case 20:
                            id = data.Col20;
                            break;
                        case 21:
                            id = data.Col21;
                            break;
                        case 22:
                            id = data.Col22;
                            break;
                        case 23:
                            id = data.Col23;
                            break;
                        case 24:
                            id = data.Col24;
                            break;
                        case 25:
                            id = data.Col25;
                            break;
                        case 26:
                            id = data.Col26;
                            break;
                        case 27:
                            id = data.Col27;
                            break;
                        case 28:
                            id = data.Col28;
                            break;
                        case 29:
                            id = data.Col29;
                            break;
                        case 30:
                            id = data.Col30;
                            break;
                        case 31:
                            id = data.Col31;
                            break;
                        case 32:
                            id = data.Col32;
                            break;
                        case 33:
                            id = data.Col33;
                            break;
                        case 34:
                            id = data.Col34;
                            break;
                        case 35:
                            id = data.Col35;
                            break;
                        case 36:
                            id = data.Col36;
                            break;
                        case 37:
                            id = data.Col37;
                            break;
                        case 38:
                            id = data.Col38;
                            break;
                        case 39:
                            id = data.Col39;
                            break;
                        case 40:
                            id = data.Col40;
                            break;
                        case 41:
                            id = data.Col41;
                            break;
                        case 42:
                            id = data.Col42;
                            break;
                        case 43:
                            id = data.Col43;
                            break;
                        case 44:
                            id = data.Col44;
                            break;
                        case 45:
                            id = data.Col45;
                            break;
                        case 46:
                            id = data.Col46;
                            break;
                        case 47:
                            id = data.Col47;
                            break;
                        case 48:
                            id = data.Col48;
                            break;
                        case 49:
                            id = data.Col49;
                            break;
                    }
                    // Gives for instance "ACTIONTYPE=2&SYMBOL=<Col0>&ID=<ColN>" before VOLUME is
                    // appended.
                    param += "&ID=" + id;
                }
                else
                {
                    param += "&ID=";
                }
                param += "&VOLUME=";

                string qn = Define.TRADE_QUERY.ExeAgreement.ToString();
                int ActionType = 1;
                // Sent for the selected account m_broker_acc rather than the account stored in the
                // row.
                int printut = ToggleButtons.TradeAPI.GeneralQuery(ActionType, qn, param, 1, m_broker_acc);
                Func.SystemLogger(Define.LogStatus.STAGE, this, "[DoGeneralQuery] GeneralQuery queryName=" + qn + " param=" + param + " accMask=" + m_broker_acc);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 查詢可以進行的策略
        private void QueryStrategy(string broker_acc)
        {
            // Empties the strategy combo and requests the strategy list for the account with
            // ACTIONTYPE=-1 and empty fields; the reply comes back as an OrderManager_AutoExercise
            // message carrying the info string that SetStrategy parses. An empty account only
            // clears the combo.
            combobox_strategy.Items.Clear();
            if (!string.IsNullOrEmpty(broker_acc))
            {
                string param = "ACTIONTYPE=-1&SYMBOL=&EXEAGREEMENT_TYPE=&EXEAGREEMENT_VALUE=&VOLUME="; 

                string qn = Define.TRADE_QUERY.ExeAgreement.ToString();
                int ActionType = 1;
                int printut = ToggleButtons.TradeAPI.GeneralQuery(ActionType, qn, param, 1, broker_acc);
                Func.SystemLogger(Define.LogStatus.STAGE, this, "[QueryStrategy] GeneralQuery queryName=" + qn + " param=" + param + " accMask=" + broker_acc);
            }
        }

        // 查詢期權備兌代理
        private void QueryData(string broker_acc)
        {
            // Clears the shared status rows, even for an empty account, then requests status with
            // ACTIONTYPE=0; when the reply arrives as a file path through
            // OrderManager_AutoExercise, ShowDataFromFile loads it.
            Common.autoExerciseDatas.Clear();
            if (!string.IsNullOrEmpty(broker_acc))
            {
                string param = "ACTIONTYPE=0";
                string qn = Define.TRADE_QUERY.ExeAgreement.ToString();
                int ActionType = 1;
                int printut = ToggleButtons.TradeAPI.GeneralQuery(ActionType, qn, param, 1, broker_acc);
                Func.SystemLogger(Define.LogStatus.STAGE, this, "[DoGeneralQuery] GeneralQuery queryName=" + qn + " param=" + param + " accMask=" + broker_acc);
            }
        }

        /// <summary>
        /// 備兌處理申請作業、備兌處理狀態查詢作業
        /// </summary>
        /// <param name="broker_acc"></param>
        /// <param name="strategy"></param>
        /// <param name="qty"></param>
        /// <param name="actionType">ACTIONTYPE=1為【備兌處理】，ACTIONTYPE=0為【備兌處理狀態查詢】</param>
        private void DoGeneralQuery(string broker_acc, string symbol, string strategy, decimal value, int qty, int actionType, CommonGenerayQueryData data = null)
        {
            // Validates, builds and sends one ExeAgreement request. A missing strategy shows the
            // "-300" dialog; an empty account, a quantity of zero or less or a value of zero or
            // less shows a setting-error dialog. Example: symbol "TC.O.SSE", strategy "2", value
            // 5, qty 10, need_qty true, default unchecked gives
            // "ACTIONTYPE=1&SYMBOL=TC.O.SSE&STRATEGY_ID=2&STRATEGY_VALUE=5&VOLUME=10".
            try
            {
                Func.SystemLogger(Define.LogStatus.STAGE, this, "[DoGeneralQuery] broker_acc=" + broker_acc + " symbol=" + symbol + " strategy=" + strategy + " value=" + value + " qty=" + qty + " actionType=" + actionType);
                // 沒有選取備兌處理策略
                if (string.IsNullOrEmpty(strategy))
                {
                    // ShowQueryFaileMessageWindow maps "-300" to dialog code 14.
                    ShowQueryFaileMessageWindow("-300");
                    return;
                }
                // 其他option無效
                if (string.IsNullOrEmpty(broker_acc) || qty <= 0 || value <= 0)
                {
                    // The value check also applies to ACTIONTYPE values other than 1, so every
                    // request sent through here needs a positive strategy value.
                    Func.SystemLogger(Define.LogStatus.STAGE, this, "[DoGeneralQuery] GeneralQuery param invalid!! broker_acc=" + broker_acc + " strategy=" + strategy + " value=" + value + " qty=" + qty 
                        + " actionType=" + actionType);
                    // Modal dialog owned by the main window, with only the OK button shown and
                    // centred by removing its margin.
                    TCoreAPI.DialogWindow win = new TCoreAPI.DialogWindow(false);
                    win.Owner = Application.Current.MainWindow;
                    win.txtBlock1.Text = Func.GetResource("OrderManager.DialogWindow.k22", "Setting value error!!").ToString();
                    win.btn_no.Visibility = Visibility.Hidden;
                    win.btn_ok.Margin = new Thickness(0);
                    win.ShowDialog();
                    return;
                }
                string param = "ACTIONTYPE=" + actionType + "&SYMBOL=" + symbol;
                // Strategy ID and value are added only for action type 1, which is what
                // Btn_ok_Click passes.
                if (actionType == 1)
                {
                    param += "&STRATEGY_ID=" + strategy + "&STRATEGY_VALUE=" + value;    
                }
                if (actionType == 2)
                {
                    // For action type 2 the ID key is added without a value, and only when idx_id
                    // is set.
                    if (idx_id >= 0)
                    {
                        param += "&ID=";
                    }
                }
                // VOLUME gets a number only when the default strategy is off and need_qty is true;
                // in both other cases the key is sent with no value.
                if (checkBox_defaultStrategy.IsChecked == true)
                {
                    param += "&VOLUME=";
                }
                else if (need_qty)
                {
                    param += "&VOLUME=" + qty;
                }
                else
                {
                    param += "&VOLUME=";
                }
                string qn = Define.TRADE_QUERY.ExeAgreement.ToString();
                int ActionType = 1;
                // The account mask decides which account the request applies to.
                int printut = ToggleButtons.TradeAPI.GeneralQuery(ActionType, qn, param, 1, broker_acc);
                Func.SystemLogger(Define.LogStatus.STAGE, this, "[DoGeneralQuery] GeneralQuery queryName=" + qn + " param=" + param + " accMask=" + broker_acc);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Marks typed text as handled when Common.IsTextAllowed_PosInt rejects it, so that text
        /// never reaches the quantity spinner.
        /// </summary>
        private void intUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// Blocks copy, cut and paste on the spinner, so text can only enter by typing, which
        /// PreviewTextInput screens.
        /// </summary>
        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the registered framework messages, telling them apart by Group's text; for each
        /// one it refreshes accounts, filters, names, grid sizes, strategy info or status rows, or
        /// shows an error dialog.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // The account list is updated before the group check because group changes add or
                // remove accounts; when a group is active, a blank message or one for another
                // group stops here, otherwise the view and position list are refreshed.
                if (Group.ToString() == "OrderManager_RefreshData" || Group.ToString() == "OrderManager_RefreshAutoExerciseData")
                {
                    OnAccountUpdate();   // 若群組有更新，則ComboBox會有增減，對應的checkbox也要變更

                    if (ToggleButtons.groupID != "")
                    {
                        if (MsgData == null || MsgData.ToString() == "")  // 更新內容為空，不更新
                        {
                            return;
                        }
                        string sGroup = MsgData.ToString();
                        if (sGroup != ToggleButtons.groupID)  // 更新的是其它群組，不需要更新
                        {
                            return;
                        }
                    }
                    if (view1 != null)
                    {
                        view1.Refresh();
                    }
                    SetFilter2();
                }
                else if (Group.ToString() == "TCoreAPI_OnSymbolLookupUpdate")
                {
                    // After a symbol lookup arrives, fills in product names that are still empty;
                    // names already set are kept.
                    foreach (PositionData pos in Common.optPositionDatas)
                    {
                        if (pos.ProductName == "")
                        {
                            pos.ProductName = TCoreAPI.Util.GetSymbolName(pos.Symbol);
                        }
                    }
                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    // MsgData is read as a comma-separated group list; both branches reapply the
                    // account filter and position filter from the current ToggleButtons.groupID.
                    string filterGroupID = MsgData.ToString();
                    if (filterGroupID == "")
                    {
                        SetFilter1();
                        SetFilter2();
                    }
                    else
                    {
                        List<string> filterGroups = filterGroupID.Split(',').ToList();
                        SetFilter1();
                        SetFilter2();
                    }
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // MsgData is "fontSize|rowHeight", for example "16|34" gives font 16 and row
                    // height 34 on both grids; fewer than two parts or non-numeric text throws and
                    // is logged.
                    string[] sizeInfo = MsgData.ToString().Split('|');
                    myDataGrid.FontSize = Convert.ToInt32(sizeInfo[0]);
                    myDataGrid.RowHeight = Convert.ToInt32(sizeInfo[1]);

                    myDataGrid2.FontSize = Convert.ToInt32(sizeInfo[0]);
                    myDataGrid2.RowHeight = Convert.ToInt32(sizeInfo[1]);

                    // Queued at ApplicationIdle so it runs once pending layout work is done; each
                    // column is set to width 0 and then to Auto, so it is measured again at the
                    // new font size.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Delegate)new ThreadStart(() =>
                    {
                        try
                        {
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                myDataGrid.Columns[i].Width = new DataGridLength(0);
                                myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);

                            }
                            myDataGrid.UpdateLayout();

                            for (int i = 0; i < myDataGrid2.Columns.Count; i++)
                            {
                                myDataGrid2.Columns[i].Width = new DataGridLength(0);
                                myDataGrid2.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);

                            }
                            myDataGrid2.UpdateLayout();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
                else if (Group.ToString() == "OrderManager_AutoExercise")
                {
                    // Carries either a path to an existing result file or a strategy info string
                    // whose first comma field is the account key.
                    if (MsgData != null)
                    {
                        if (File.Exists(MsgData.ToString()))
                        {
                            ShowDataFromFile(MsgData.ToString());
                        }
                        else
                        {
                            // The combo is emptied for every info message, even one for another
                            // account; it is filled again only when the message is for the
                            // selected account.
                            combobox_strategy.Items.Clear();
                            string[] lastRes = MsgData.ToString().Split(',');
                            string broker_acc = lastRes[0];
                            // The latest info per account replaces any earlier one;
                            // Combobox_account_SelectionChanged reuses it instead of querying
                            // again.
                            dict_acc_info[broker_acc] = MsgData.ToString();

                            if (m_broker_acc == broker_acc)
                            {
                                SetStrategy();
                            }
                        }
                    }
                }
                else if (Group.ToString() == "OrderManager_AutoExercise_Error")
                {
                    if (MsgData != null)
                    {
                        // Upper-cases the text and strips "ERROR:", so "error:-400" becomes
                        // "-400", which maps to dialog code 15.
                        string msgType = MsgData.ToString().ToUpper().Replace("ERROR:", "");
                        // 查詢或操作失敗
                        ShowQueryFaileMessageWindow(msgType);
                    }
                }
                else if (Group.ToString() == "OrderManager_UpdatePosition")
                {
                    // Positions changed, so the position list and product combo are rebuilt for
                    // the current account.
                    SetFilter2();
                }
                if (Group.ToString() == "OrderManager_OnAccountUpdate")
                {
                    // Checked as a separate if rather than as part of the chain above; it matches
                    // only the OnAccountUpdate message.
                    OnAccountUpdate();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Parses the cached info for m_broker_acc: fields are account, quantity flag, ID column
        /// index, an optional market list, then "id:name" strategy entries. Example
        /// "B-1,-1,3,ALL:SSE,1:Name A": need_qty false, idx_id 3, ALL and SSE buttons shown, SZSE
        /// hidden, one strategy with Tag "1" and text "Name A".
        /// </summary>
        private void SetStrategy()
        {
            try
            {
                combobox_strategy.Items.Clear();
                if (dict_acc_info.ContainsKey(m_broker_acc))
                {
                    string info = dict_acc_info[m_broker_acc];
                    // Fewer than four fields makes an index throw, which is logged and leaves the
                    // strategy combo empty.
                    string[] strs = info.Split(',');
                    need_qty = true;
                    if (strs[1] == "-1")
                    {
                        need_qty = false;
                    }
                    // Shows the spinner or the "all quantity" text box, whichever fits the flag.
                    if (need_qty)
                    {
                        intUpDown_qty.Visibility = Visibility.Visible;
                        textBox_all_qty.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        intUpDown_qty.Visibility = Visibility.Hidden;
                        textBox_all_qty.Visibility = Visibility.Visible;
                    }

                    idx_id = -1;
                    // TryParse writes 0 on failure, which would select Col0, so a field that
                    // doesn't parse is reset to -1, meaning no ID.
                    if (!int.TryParse(strs[2], out idx_id))
                    {
                        idx_id = -1;
                    }

                    int startIndex = 3;
                    // Field 3 counts as the market list when it is empty or contains ALL, SSE or
                    // SZSE as a substring; otherwise it is treated as the first strategy entry and
                    // startIndex stays 3.
                    if (strs[3] == "" || strs[3].Contains("ALL") || strs[3].Contains("SSE") || strs[3].Contains("SZSE"))
                    {
                        startIndex = 4;
                        string info2 = strs[3];
                        if (string.IsNullOrEmpty(info2.Trim()))
                        {
                            // With an empty market list there is no default-strategy option, so
                            // its checkbox and the market panel are hidden.
                            checkBox_defaultStrategy.Visibility = Visibility.Hidden;
                            stackPanel_all_product.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            // Unlike the substring test above, each exchange button is shown only
                            // if its name is an exact element of the ':'-split list.
                            string[] strs2 = info2.Split(':');
                            if (strs2.Contains("ALL"))
                            {
                                radioButton_all.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                radioButton_all.Visibility = Visibility.Hidden;
                            }
                            if (strs2.Contains("SSE"))
                            {
                                radioButton_sse.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                radioButton_sse.Visibility = Visibility.Hidden;
                            }
                            if (strs2.Contains("SZSE"))
                            {
                                radioButton_szse.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                radioButton_szse.Visibility = Visibility.Hidden;
                            }
                        }
                    }

                    for (int i = startIndex; i < strs.Length; i++)
                    {
                        // Each entry splits on ':' into the ID (Tag) and the display text; an
                        // entry without ':' throws at index 1, so that entry and all later ones
                        // are skipped and the error is logged.
                        string[] strs1 = strs[i].Split(':');
                        string id = strs1[0];
                        string value = strs1[1];

                        ComboBoxItem item = new ComboBoxItem();
                        item.Content = value;
                        item.Tag = id;
                        combobox_strategy.Items.Add(item);
                    }

                    if (combobox_strategy.Items.Count > 0)
                    {
                        // Selects the first strategy so that a strategy is already chosen when
                        // Btn_ok_Click reads the combo.
                        combobox_strategy.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Logs the code and queues a dialog on the dispatcher: "-300" gives dialog code 14, "-400"
        /// code 15, "0" code 16; any other code is only logged.
        /// </summary>
        private void ShowQueryFaileMessageWindow(string msg_type)
        {
            Func.SystemLogger(Define.LogStatus.STAGE, this, "[ShowQueryFaileMessageWindow] msg_type=" + msg_type);
            this.Dispatcher.BeginInvoke((Delegate)new ThreadStart(() =>
            {
                try
                {
                    int errCode = -1;
                    if (msg_type == "-300")
                    {
                        errCode = 14;
                    }
                    else if (msg_type == "-400")
                    {
                        errCode = 15;
                    }
                    else if (msg_type == "0")
                    {
                        errCode = 16;
                    }

                    if (errCode > 0)
                    {
                        DialogWindow win = new DialogWindow(errCode, true);
                        win.Owner = System.Windows.Application.Current.MainWindow;
                        win.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Syncs the account combo with the show-account list of the current group: it removes
        /// items not listed, adds missing ones with a display name, then reselects the current
        /// account or falls back to the first item. If the group ID has no entry, nothing changes.
        /// </summary>
        private void OnAccountUpdate()
        {
            try
            {
                int selIndex = -1;
                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                {
                    // 移除不顯示的帳號
                    foreach (ComboBoxItem item in combobox_account.Items.Cast<ComboBoxItem>().ToList())
                    {
                        // Iterating over a copy lets items be removed during the loop.
                        if (!Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(item.Tag.ToString()))
                        {
                            combobox_account.Items.Remove(item);

                        }
                    }
                    foreach (string acc in Common.dict_groupID_showAcc[ToggleButtons.groupID])
                    {
                        bool alreadyAdd = false;
                        foreach (ComboBoxItem item in combobox_account.Items.Cast<ComboBoxItem>().ToList())
                        {
                            if (item.Tag.ToString() == acc)
                            {
                                alreadyAdd = true;
                                // The account is already listed; if it is the selected one, its
                                // index is kept so the selection can be restored below.
                                if (m_broker_acc == acc)
                                {
                                    selIndex = combobox_account.Items.IndexOf(item);
                                }
                                break;
                            }
                        }
                        if (!alreadyAdd)
                        {
                            string dispName = "";
                            // A display alias, if one is set, takes precedence; otherwise the name
                            // is derived from the account string in Common.accountMap.
                            if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(acc))
                            {
                                dispName = ToggleButtons.dict_brokerAcc_showName[acc];
                            }
                            else
                            {
                                // An account missing from Common.accountMap throws here, which is
                                // logged and leaves the remaining accounts unadded and the
                                // selection unchanged.
                                if (Common.accountMap[acc].Account.StartsWith("1998_") || Common.accountMap[acc].Account.StartsWith("1999_"))
                                {
                                    dispName = Common.accountMap[acc].Account;
                                }
                                else
                                {
                                    // Shows the part after the first '-': "X-123" gives "123",
                                    // "A-B-C" gives "B", and a string without '-' is shown whole.
                                    string[] disps = Common.accountMap[acc].Account.Split('-');
                                    if (disps.Length > 1)
                                    {
                                        dispName = disps[1];
                                    }
                                    else
                                    {
                                        dispName = Common.accountMap[acc].Account;
                                    }
                                }
                            }

                            ComboBoxItem item = new ComboBoxItem();
                            item.Content = dispName;
                            item.Tag = acc;
                            combobox_account.Items.Add(item);
                            // A newly added item can match the current account here. An item that
                            // was already listed is matched in the loop above.
                            if (m_broker_acc == acc)
                            {
                                selIndex = combobox_account.Items.IndexOf(item);
                            }
                        }
                    }

                    // Example: if the list now has three accounts and m_broker_acc is the second,
                    // selIndex is 1 and that item is selected again; if the previous account has
                    // gone, the first item is chosen.
                    if (selIndex >= 0)
                    {
                        combobox_account.SelectedIndex = selIndex;
                    }
                    else if (combobox_account.Items.Count > 0)
                    {
                        // When no match is found, m_broker_acc is set here as well as in the
                        // selection handler, so it is correct even if SelectedIndex was already 0
                        // and no change event fires.
                        combobox_account.SelectedIndex = 0;
                        ComboBoxItem selectedTag = combobox_account.Items[0] as ComboBoxItem;
                        m_broker_acc = selectedTag.Tag.ToString();
                    }
                    else
                    {
                        // No accounts remain visible, so the current account is cleared.
                        m_broker_acc = "";
                    }
                }
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the percent label when the selected strategy's text contains "%", and hides it
        /// otherwise or when nothing is selected.
        /// </summary>
        private void Combobox_strategy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combobox_strategy.SelectedItem != null)
            {
                ComboBoxItem selectedItem = combobox_strategy.SelectedItem as ComboBoxItem;
                if (selectedItem.Content.ToString().Contains("%"))
                {
                    text_percent.Visibility = Visibility.Visible;
                }
                else
                {
                    text_percent.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                text_percent.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Switches between scope by market and by product: when checked, the product combo is
        /// replaced by the market radio buttons with "all" checked, and the quantity is replaced by
        /// the "all quantity" text box; when unchecked, the product combo returns and need_qty
        /// chooses the quantity control.
        /// </summary>
        private void CheckBox_defaultStrategy_Click(object sender, RoutedEventArgs e)
        {
            if (checkBox_defaultStrategy.IsChecked == true)
            {
                combobox_product.Visibility = Visibility.Hidden;
                stackPanel_all_product.Visibility = Visibility.Visible;
                
                radioButton_all.IsChecked = true;

                intUpDown_qty.Visibility = Visibility.Hidden;
                textBox_all_qty.Visibility = Visibility.Visible;
            }
            else
            {
                combobox_product.Visibility = Visibility.Visible;
                stackPanel_all_product.Visibility = Visibility.Hidden;
                
                if (need_qty)
                {
                    intUpDown_qty.Visibility = Visibility.Visible;
                    textBox_all_qty.Visibility = Visibility.Hidden;
                }
                else
                {
                    intUpDown_qty.Visibility = Visibility.Hidden;
                    textBox_all_qty.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Typed text that Common.IsTextAllowed_PosNum rejects is marked handled and never reaches
        /// the strategy value box.
        /// </summary>
        private void TextBox_strategyValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosNum(e.Text);
        }

        /// <summary>
        /// Loads status rows from a result file named "&lt;prefix&gt;_&lt;account&gt;.&lt;ext&gt;",
        /// only if that account is the one selected. Example: "EXE_B-1.csv" gives "EXE_B-1" without
        /// the extension and the account "B-1". The rows are cleared even when the file is skipped.
        /// </summary>
        private void ShowDataFromFile(string file)
        {
            try
            {
                Common.autoExerciseDatas.Clear();
                if (System.IO.File.Exists(file))
                {
                    FileInfo info = new FileInfo(file);
                    string fileName = info.Name.Replace(info.Extension, "");
                    string[] tmp = fileName.Split('_');
                    // A name without '_' yields one part and the file is ignored.
                    if (tmp.Length >= 2)
                    {
                        string acc = fileName.Replace(tmp[0] + "_", "");
                        if (m_broker_acc == acc)
                        {
                            string broker_acc = acc;
                            int cnt = 0;
                            using (StreamReader file1 = new StreamReader(file))
                            {
                                string line;
                                while ((line = file1.ReadLine()) != null)
                                {
                                    // Lines starting with "**" are skipped; a line starting with a
                                    // single "*" carries the comma-separated column headers.
                                    if (line.StartsWith("**"))
                                    {
                                        continue;
                                    }
                                    if (line.StartsWith("*"))
                                    {
                                        string[] tmp0 = line.Substring(1).Split(',');
                                        cnt = tmp0.Length;
                                        for (int idx = 0; idx < tmp0.Length; idx ++)
                                        {
                                            string it = tmp0[idx];
                                            // Headers start at column 1, so column 0 keeps its own
                                            // header; more headers than the grid has columns after
                                            // the first throws, and the rest of the file is not
                                            // read.
                                            myDataGrid.Columns[idx + 1].Header = it;
                                        }
                                        continue;
                                    }
                                    // Each data line yields up to 50 fields, with missing ones set
                                    // to ""; fields past the fiftieth are ignored, and cnt ends up
                                    // as the field count of the last line read.
                                    string[] strs = line.Split(',');
                                    cnt = strs.Length;
                                    string col0 = "";
                                    if (strs.Length > 0) col0 = strs[0];
                                    string col1 = "";
                                    if (strs.Length > 1) col1 = strs[1];
                                    string col2 = "";
                                    if (strs.Length > 2) col2 = strs[2];
                                    string col3 = "";
                                    if (strs.Length > 3) col3 = strs[3];
                                    string col4 = "";
                                    if (strs.Length > 4) col4 = strs[4];
                                    string col5 = "";
                                    if (strs.Length > 5) col5 = strs[5];
                                    string col6 = "";
                                    if (strs.Length > 6) col6 = strs[6];
                                    string col7 = "";
                                    if (strs.Length > 7) col7 = strs[7];
                                    string col8 = "";
                                    if (strs.Length > 8) col8 = strs[8];
                                    string col9 = "";
                                    if (strs.Length > 9) col9 = strs[9];
                                    string col10 = "";
                                    if (strs.Length > 10) col10 = strs[10];
                                    string col11 = "";
                                    if (strs.Length > 11) col11 = strs[11];
                                    string col12 = "";
                                    if (strs.Length > 12) col12 = strs[12];
                                    string col13 = "";
                                    if (strs.Length > 13) col13 = strs[13];
                                    string col14 = "";
                                    if (strs.Length > 14) col14 = strs[14];
                                    string col15 = "";
                                    if (strs.Length > 15) col15 = strs[15];
                                    string col16 = "";
                                    if (strs.Length > 16) col16 = strs[16];
                                    string col17 = "";
                                    if (strs.Length > 17) col17 = strs[17];
                                    string col18 = "";
                                    if (strs.Length > 18) col18 = strs[18];
                                    string col19 = "";
                                    if (strs.Length > 19) col19 = strs[19];
                                    string col20 = "";
                                    if (strs.Length > 20) col20 = strs[20];
                                    string col21 = "";
                                    if (strs.Length > 21) col21 = strs[21];
                                    string col22 = "";
                                    if (strs.Length > 22) col22 = strs[22];
                                    string col23 = "";
                                    if (strs.Length > 23) col23 = strs[23];
                                    string col24 = "";
                                    if (strs.Length > 24) col24 = strs[24];
                                    string col25 = "";
                                    if (strs.Length > 25) col25 = strs[25];
                                    string col26 = "";
                                    if (strs.Length > 26) col26 = strs[26];
                                    string col27 = "";
                                    if (strs.Length > 27) col27 = strs[27];
                                    string col28 = "";
                                    if (strs.Length > 28) col28 = strs[28];
                                    string col29 = "";
                                    if (strs.Length > 29) col29 = strs[29];
                                    string col30 = "";
                                    if (strs.Length > 30) col30 = strs[30];
                                    string col31 = "";
                                    if (strs.Length > 31) col31 = strs[31];
                                    string col32 = "";
                                    if (strs.Length > 32) col32 = strs[32];
                                    string col33 = "";
                                    if (strs.Length > 33) col33 = strs[33];
                                    string col34 = "";
                                    if (strs.Length > 34) col34 = strs[34];
                                    string col35 = "";
                                    if (strs.Length > 35) col35 = strs[35];
                                    string col36 = "";
                                    if (strs.Length > 36) col36 = strs[36];
                                    string col37 = "";
                                    if (strs.Length > 37) col37 = strs[37];
                                    string col38 = "";
                                    if (strs.Length > 38) col38 = strs[38];
                                    string col39 = "";
                                    if (strs.Length > 39) col39 = strs[39];
                                    string col40 = "";
                                    if (strs.Length > 40) col40 = strs[40];
                                    string col41 = "";
                                    if (strs.Length > 41) col41 = strs[41];
                                    string col42 = "";
                                    if (strs.Length > 42) col42 = strs[42];
                                    string col43 = "";
                                    if (strs.Length > 43) col43 = strs[43];
                                    string col44 = "";
                                    if (strs.Length > 44) col44 = strs[44];
                                    string col45 = "";
                                    if (strs.Length > 45) col45 = strs[45];
                                    string col46 = "";
                                    if (strs.Length > 46) col46 = strs[46];
                                    string col47 = "";
                                    if (strs.Length > 47) col47 = strs[47];
                                    string col48 = "";
                                    if (strs.Length > 48) col48 = strs[48];
                                    string col49 = "";
                                    if (strs.Length > 49) col49 = strs[49];

                                    Style rightAlignedStyle = Func.GetResource("RightAlignedCellStyle", null) as Style;

                                    // A field with a '.' after the first character that ends in
                                    // "00", for example "12.500", is replaced by Common.Normalize
                                    // of its decimal value, and its grid column (field index + 1)
                                    // is right-aligned; the style is set even if parsing fails.
                                    if (col0.IndexOf('.') > 0 && col0.EndsWith("00"))
                                    {
                                        decimal d0 = 0;
                                        if (decimal.TryParse(col0, out d0))
                                        {
                                            col0 = (Common.Normalize(d0)).ToString();
                                        }
                                        myDataGrid.Columns[1].CellStyle = rightAlignedStyle;
                                    }
                                    if (col1.IndexOf('.') > 0 && col1.EndsWith("00"))
                                    {
                                        decimal d1 = 0;
                                        if (decimal.TryParse(col1, out d1))
                                        {
                                            col1 = (Common.Normalize(d1)).ToString();
                                        }
                                        myDataGrid.Columns[2].CellStyle = rightAlignedStyle;
                                    }
                                    if (col2.IndexOf('.') > 0 && col2.EndsWith("00"))
                                    {
                                        decimal d2 = 0;
                                        if (decimal.TryParse(col2, out d2))
                                        {
                                            col2 = (Common.Normalize(d2)).ToString();
                                        }
                                        myDataGrid.Columns[3].CellStyle = rightAlignedStyle;
                                    }
                                    if (col3.IndexOf('.') > 0 && col3.EndsWith("00"))
                                    {
                                        decimal d3 = 0;
                                        if (decimal.TryParse(col3, out d3))
                                        {
                                            col3 = (Common.Normalize(d3)).ToString();
                                        }
                                        myDataGrid.Columns[4].CellStyle = rightAlignedStyle;
                                    }
                                    if (col4.IndexOf('.') > 0 && col4.EndsWith("00"))
                                    {
                                        decimal d4 = 0;
                                        if (decimal.TryParse(col4, out d4))
                                        {
                                            col4 = (Common.Normalize(d4)).ToString();
                                        }
                                        myDataGrid.Columns[5].CellStyle = rightAlignedStyle;
                                    }
                                    if (col5.IndexOf('.') > 0 && col5.EndsWith("00"))
                                    {
                                        decimal d5 = 0;
                                        if (decimal.TryParse(col5, out d5))
                                        {
                                            col5 = (Common.Normalize(d5)).ToString();
                                        }
                                        myDataGrid.Columns[6].CellStyle = rightAlignedStyle;
                                    }
                                    if (col6.IndexOf('.') > 0 && col6.EndsWith("00"))
                                    {
                                        decimal d6 = 0;
                                        if (decimal.TryParse(col6, out d6))
                                        {
                                            col6 = (Common.Normalize(d6)).ToString();
                                        }
                                        myDataGrid.Columns[7].CellStyle = rightAlignedStyle;
                                    }
                                    if (col7.IndexOf('.') > 0 && col7.EndsWith("00"))
                                    {
                                        decimal d7 = 0;
                                        if (decimal.TryParse(col7, out d7))
                                        {
                                            col7 = (Common.Normalize(d7)).ToString();
                                        }
                                        myDataGrid.Columns[8].CellStyle = rightAlignedStyle;
                                    }
                                    if (col8.IndexOf('.') > 0 && col8.EndsWith("00"))
                                    {
                                        decimal d8 = 0;
                                        if (decimal.TryParse(col8, out d8))
                                        {
                                            col8 = (Common.Normalize(d8)).ToString();
                                        }
                                        myDataGrid.Columns[9].CellStyle = rightAlignedStyle;
                                    }
                                    if (col9.IndexOf('.') > 0 && col9.EndsWith("00"))
                                    {
                                        decimal d9 = 0;
                                        if (decimal.TryParse(col9, out d9))
                                        {
                                            col9 = (Common.Normalize(d9)).ToString();
                                        }
                                        myDataGrid.Columns[10].CellStyle = rightAlignedStyle;
                                    }
                                    if (col10.IndexOf('.') > 0 && col10.EndsWith("00"))
                                    {
                                        decimal d10 = 0;
                                        if (decimal.TryParse(col10, out d10))
                                        {
                                            col10 = (Common.Normalize(d10)).ToString();
                                        }
                                        myDataGrid.Columns[11].CellStyle = rightAlignedStyle;
                                    }
                                    if (col11.IndexOf('.') > 0 && col11.EndsWith("00"))
                                    {
                                        decimal d11 = 0;
                                        if (decimal.TryParse(col11, out d11))
                                        {
                                            col11 = (Common.Normalize(d11)).ToString();
                                        }
                                        myDataGrid.Columns[12].CellStyle = rightAlignedStyle;
                                    }
                                    if (col12.IndexOf('.') > 0 && col12.EndsWith("00"))
                                    {
                                        decimal d12 = 0;
                                        if (decimal.TryParse(col12, out d12))
                                        {
                                            col12 = (Common.Normalize(d12)).ToString();
                                        }
                                        myDataGrid.Columns[13].CellStyle = rightAlignedStyle;
                                    }
                                    if (col13.IndexOf('.') > 0 && col13.EndsWith("00"))
                                    {
                                        decimal d13 = 0;
                                        if (decimal.TryParse(col13, out d13))
                                        {
                                            col13 = (Common.Normalize(d13)).ToString();
                                        }
                                        myDataGrid.Columns[14].CellStyle = rightAlignedStyle;
                                    }
                                    if (col14.IndexOf('.') > 0 && col14.EndsWith("00"))
                                    {
                                        decimal d14 = 0;
                                        if (decimal.TryParse(col14, out d14))
                                        {
                                            col14 = (Common.Normalize(d14)).ToString();
                                        }
                                        myDataGrid.Columns[15].CellStyle = rightAlignedStyle;
                                    }
                                    if (col15.IndexOf('.') > 0 && col15.EndsWith("00"))
                                    {
                                        decimal d15 = 0;
                                        if (decimal.TryParse(col15, out d15))
                                        {
                                            col15 = (Common.Normalize(d15)).ToString();
                                        }
                                        myDataGrid.Columns[16].CellStyle = rightAlignedStyle;
                                    }
                                    if (col16.IndexOf('.') > 0 && col16.EndsWith("00"))
                                    {
                                        decimal d16 = 0;
                                        if (decimal.TryParse(col16, out d16))
                                        {
                                            col16 = (Common.Normalize(d16)).ToString();
                                        }
                                        myDataGrid.Columns[17].CellStyle = rightAlignedStyle;
                                    }
                                    if (col17.IndexOf('.') > 0 && col17.EndsWith("00"))
                                    {
                                        decimal d17 = 0;
                                        if (decimal.TryParse(col17, out d17))
                                        {
                                            col17 = (Common.Normalize(d17)).ToString();
                                        }
                                        myDataGrid.Columns[18].CellStyle = rightAlignedStyle;
                                    }
                                    if (col18.IndexOf('.') > 0 && col18.EndsWith("00"))
                                    {
                                        decimal d18 = 0;
                                        if (decimal.TryParse(col18, out d18))
                                        {
                                            col18 = (Common.Normalize(d18)).ToString();
                                        }
                                        myDataGrid.Columns[19].CellStyle = rightAlignedStyle;
                                    }
                                    if (col19.IndexOf('.') > 0 && col19.EndsWith("00"))
                                    {
                                        decimal d19 = 0;
                                        if (decimal.TryParse(col19, out d19))
                                        {
                                            col19 = (Common.Normalize(d19)).ToString();
                                        }
                                        myDataGrid.Columns[20].CellStyle = rightAlignedStyle;
                                    }
                                    if (col20.IndexOf('.') > 0 && col20.EndsWith("00"))
                                    {
                                        decimal d20 = 0;
                                        if (decimal.TryParse(col20, out d20))
                                        {
                                            col20 = (Common.Normalize(d20)).ToString();
                                        }
                                        myDataGrid.Columns[21].CellStyle = rightAlignedStyle;
                                    }
                                    if (col21.IndexOf('.') > 0 && col21.EndsWith("00"))
                                    {
                                        decimal d21 = 0;
                                        if (decimal.TryParse(col21, out d21))
                                        {
                                            col21 = (Common.Normalize(d21)).ToString();
                                        }
                                        myDataGrid.Columns[22].CellStyle = rightAlignedStyle;
                                    }
                                    if (col22.IndexOf('.') > 0 && col22.EndsWith("00"))
                                    {
                                        decimal d22 = 0;
                                        if (decimal.TryParse(col22, out d22))
                                        {
                                            col22 = (Common.Normalize(d22)).ToString();
                                        }
                                        myDataGrid.Columns[23].CellStyle = rightAlignedStyle;
                                    }
                                    if (col23.IndexOf('.') > 0 && col23.EndsWith("00"))
                                    {
                                        decimal d23 = 0;
                                        if (decimal.TryParse(col23, out d23))
                                        {
                                            col23 = (Common.Normalize(d23)).ToString();
                                        }
                                        myDataGrid.Columns[24].CellStyle = rightAlignedStyle;
                                    }
                                    if (col24.IndexOf('.') > 0 && col24.EndsWith("00"))
                                    {
                                        decimal d24 = 0;
                                        if (decimal.TryParse(col24, out d24))
                                        {
                                            col24 = (Common.Normalize(d24)).ToString();
                                        }
                                        myDataGrid.Columns[25].CellStyle = rightAlignedStyle;
                                    }
                                    if (col25.IndexOf('.') > 0 && col25.EndsWith("00"))
                                    {
                                        decimal d25 = 0;
                                        if (decimal.TryParse(col25, out d25))
                                        {
                                            col25 = (Common.Normalize(d25)).ToString();
                                        }
                                        myDataGrid.Columns[26].CellStyle = rightAlignedStyle;
                                    }
                                    if (col26.IndexOf('.') > 0 && col26.EndsWith("00"))
                                    {
                                        decimal d26 = 0;
                                        if (decimal.TryParse(col26, out d26))
                                        {
                                            col26 = (Common.Normalize(d26)).ToString();
                                        }
                                        myDataGrid.Columns[27].CellStyle = rightAlignedStyle;
                                    }
                                    if (col27.IndexOf('.') > 0 && col27.EndsWith("00"))
                                    {
                                        decimal d27 = 0;
                                        if (decimal.TryParse(col27, out d27))
                                        {
                                            col27 = (Common.Normalize(d27)).ToString();
                                        }
                                        myDataGrid.Columns[28].CellStyle = rightAlignedStyle;
                                    }
                                    if (col28.IndexOf('.') > 0 && col28.EndsWith("00"))
                                    {
                                        decimal d28 = 0;
                                        if (decimal.TryParse(col28, out d28))
                                        {
                                            col28 = (Common.Normalize(d28)).ToString();
                                        }
                                        myDataGrid.Columns[29].CellStyle = rightAlignedStyle;
                                    }
                                    if (col29.IndexOf('.') > 0 && col29.EndsWith("00"))
                                    {
                                        decimal d29 = 0;
                                        if (decimal.TryParse(col29, out d29))
                                        {
                                            col29 = (Common.Normalize(d29)).ToString();
                                        }
                                        myDataGrid.Columns[30].CellStyle = rightAlignedStyle;
                                    }
                                    if (col30.IndexOf('.') > 0 && col30.EndsWith("00"))
                                    {
                                        decimal d30 = 0;
                                        if (decimal.TryParse(col30, out d30))
                                        {
                                            col30 = (Common.Normalize(d30)).ToString();
                                        }
                                        myDataGrid.Columns[31].CellStyle = rightAlignedStyle;
                                    }
                                    if (col31.IndexOf('.') > 0 && col31.EndsWith("00"))
                                    {
                                        decimal d31 = 0;
                                        if (decimal.TryParse(col31, out d31))
                                        {
                                            col31 = (Common.Normalize(d31)).ToString();
                                        }
                                        myDataGrid.Columns[32].CellStyle = rightAlignedStyle;
                                    }
                                    if (col32.IndexOf('.') > 0 && col32.EndsWith("00"))
                                    {
                                        decimal d32 = 0;
                                        if (decimal.TryParse(col32, out d32))
                                        {
                                            col32 = (Common.Normalize(d32)).ToString();
                                        }
                                        myDataGrid.Columns[33].CellStyle = rightAlignedStyle;
                                    }
                                    if (col33.IndexOf('.') > 0 && col33.EndsWith("00"))
                                    {
                                        decimal d33 = 0;
                                        if (decimal.TryParse(col33, out d33))
                                        {
                                            col33 = (Common.Normalize(d33)).ToString();
                                        }
                                        myDataGrid.Columns[34].CellStyle = rightAlignedStyle;
                                    }
                                    if (col34.IndexOf('.') > 0 && col34.EndsWith("00"))
                                    {
                                        decimal d34 = 0;
                                        if (decimal.TryParse(col34, out d34))
                                        {
                                            col34 = (Common.Normalize(d34)).ToString();
                                        }
                                        myDataGrid.Columns[35].CellStyle = rightAlignedStyle;
                                    }
                                    if (col35.IndexOf('.') > 0 && col35.EndsWith("00"))
                                    {
                                        decimal d35 = 0;
                                        if (decimal.TryParse(col35, out d35))
                                        {
                                            col35 = (Common.Normalize(d35)).ToString();
                                        }
                                        myDataGrid.Columns[36].CellStyle = rightAlignedStyle;
                                    }
                                    if (col36.IndexOf('.') > 0 && col36.EndsWith("00"))
                                    {
                                        decimal d36 = 0;
                                        if (decimal.TryParse(col36, out d36))
                                        {
                                            col36 = (Common.Normalize(d36)).ToString();
                                        }
                                        myDataGrid.Columns[37].CellStyle = rightAlignedStyle;
                                    }
                                    if (col37.IndexOf('.') > 0 && col37.EndsWith("00"))
                                    {
                                        decimal d37 = 0;
                                        if (decimal.TryParse(col37, out d37))
                                        {
                                            col37 = (Common.Normalize(d37)).ToString();
                                        }
                                        myDataGrid.Columns[38].CellStyle = rightAlignedStyle;
                                    }
                                    if (col38.IndexOf('.') > 0 && col38.EndsWith("00"))
                                    {
                                        decimal d38 = 0;
                                        if (decimal.TryParse(col38, out d38))
                                        {
                                            col38 = (Common.Normalize(d38)).ToString();
                                        }
                                        myDataGrid.Columns[39].CellStyle = rightAlignedStyle;
                                    }
                                    if (col39.IndexOf('.') > 0 && col39.EndsWith("00"))
                                    {
                                        decimal d39 = 0;
                                        if (decimal.TryParse(col39, out d39))
                                        {
                                            col39 = (Common.Normalize(d39)).ToString();
                                        }
                                        myDataGrid.Columns[40].CellStyle = rightAlignedStyle;
                                    }
                                    if (col40.IndexOf('.') > 0 && col40.EndsWith("00"))
                                    {
                                        decimal d40 = 0;
                                        if (decimal.TryParse(col40, out d40))
                                        {
                                            col40 = (Common.Normalize(d40)).ToString();
                                        }
                                        myDataGrid.Columns[41].CellStyle = rightAlignedStyle;
                                    }
                                    if (col41.IndexOf('.') > 0 && col41.EndsWith("00"))
                                    {
                                        decimal d41 = 0;
                                        if (decimal.TryParse(col41, out d41))
                                        {
                                            col41 = (Common.Normalize(d41)).ToString();
                                        }
                                        myDataGrid.Columns[42].CellStyle = rightAlignedStyle;
                                    }
                                    if (col42.IndexOf('.') > 0 && col42.EndsWith("00"))
                                    {
                                        decimal d42 = 0;
                                        if (decimal.TryParse(col42, out d42))
                                        {
                                            col42 = (Common.Normalize(d42)).ToString();
                                        }
                                        myDataGrid.Columns[43].CellStyle = rightAlignedStyle;
                                    }
                                    if (col43.IndexOf('.') > 0 && col43.EndsWith("00"))
                                    {
                                        decimal d43 = 0;
                                        if (decimal.TryParse(col43, out d43))
                                        {
                                            col43 = (Common.Normalize(d43)).ToString();
                                        }
                                        myDataGrid.Columns[44].CellStyle = rightAlignedStyle;
                                    }
                                    if (col44.IndexOf('.') > 0 && col44.EndsWith("00"))
                                    {
                                        decimal d44 = 0;
                                        if (decimal.TryParse(col44, out d44))
                                        {
                                            col44 = (Common.Normalize(d44)).ToString();
                                        }
                                        myDataGrid.Columns[45].CellStyle = rightAlignedStyle;
                                    }
                                    if (col45.IndexOf('.') > 0 && col45.EndsWith("00"))
                                    {
                                        decimal d45 = 0;
                                        if (decimal.TryParse(col45, out d45))
                                        {
                                            col45 = (Common.Normalize(d45)).ToString();
                                        }
                                        myDataGrid.Columns[46].CellStyle = rightAlignedStyle;
                                    }
                                    if (col46.IndexOf('.') > 0 && col46.EndsWith("00"))
                                    {
                                        decimal d46 = 0;
                                        if (decimal.TryParse(col46, out d46))
                                        {
                                            col46 = (Common.Normalize(d46)).ToString();
                                        }
                                        myDataGrid.Columns[47].CellStyle = rightAlignedStyle;
                                    }
                                    if (col47.IndexOf('.') > 0 && col47.EndsWith("00"))
                                    {
                                        decimal d47 = 0;
                                        if (decimal.TryParse(col47, out d47))
                                        {
                                            col47 = (Common.Normalize(d47)).ToString();
                                        }
                                        myDataGrid.Columns[48].CellStyle = rightAlignedStyle;
                                    }
                                    if (col48.IndexOf('.') > 0 && col48.EndsWith("00"))
                                    {
                                        decimal d48 = 0;
                                        if (decimal.TryParse(col48, out d48))
                                        {
                                            col48 = (Common.Normalize(d48)).ToString();
                                        }
                                        myDataGrid.Columns[49].CellStyle = rightAlignedStyle;
                                    }
                                    // The last field maps to column 50, so the grid needs at least
                                    // 51 columns when that field has this form.
                                    if (col49.IndexOf('.') > 0 && col49.EndsWith("00"))
                                    {
                                        decimal d49 = 0;
                                        if (decimal.TryParse(col49, out d49))
                                        {
                                            col49 = (Common.Normalize(d49)).ToString();
                                        }
                                        myDataGrid.Columns[50].CellStyle = rightAlignedStyle;
                                    }

                                    // The account key goes first, followed by all 50 fields in
                                    // order.
                                    Common.autoExerciseDatas.Add(new CommonGenerayQueryData(broker_acc, col0, col1, col2, col3, col4, col5, col6, col7
                                        , col8, col9, col10, col11, col12, col13, col14, col15
                                        , col16, col17, col18, col19, col20, col21, col22, col23
                                        , col24, col25, col26, col27, col28, col29
                                        , col30, col31, col32, col33, col34, col35, col36, col37
                                        , col38, col39, col40, col41, col42, col43, col44, col45
                                        , col46, col47, col48, col49));
                                }
                            }

                            // Columns 1 to cnt are shown at auto width, except any whose header is
                            // "Symbol", which is hidden at zero width; columns past cnt are
                            // hidden. Example: cnt 4 shows columns 1 to 4 and hides column 5
                            // onwards.
                            for (int i = 1; i < myDataGrid.Columns.Count; i++)
                            {
                                if (i < cnt + 1)
                                {
                                    if (myDataGrid.Columns[i].Header.ToString() == "Symbol")
                                    {
                                        myDataGrid.Columns[i].Visibility = Visibility.Hidden;
                                        myDataGrid.Columns[i].Width = new DataGridLength(0);
                                    }
                                    else
                                    {
                                        myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                        myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                                    }
                                }
                                else
                                {
                                    myDataGrid.Columns[i].Visibility = Visibility.Hidden;
                                }

                            }
                            // The grid is bound to the shared collection only once; later loads
                            // refill the same collection.
                            if (myDataGrid.ItemsSource == null)
                            {
                                myDataGrid.ItemsSource = Common.autoExerciseDatas;
                            }
                            myDataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
                            if (Common.autoExerciseDatas.Count > 0)
                            {
                                // Brings the first row into view after reloading.
                                myDataGrid.ScrollIntoView(myDataGrid.Items[0]);
                            }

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
        /// When a status row is selected, clears the position grid's selection and selects the
        /// product whose symbol equals the row's Col0, with the quantity set to 1.
        /// </summary>
        private void MyDataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (myDataGrid.SelectedItem == null)
                {
                    return;
                }
                // Clearing the other grid raises its selection handler, which returns at its null
                // check, so the two handlers don't keep clearing each other.
                myDataGrid2.SelectedItem = null;
                CommonGenerayQueryData data = myDataGrid.SelectedItem as CommonGenerayQueryData;
                foreach (ComboBoxItem item in combobox_product.Items)
                {
                    if (data.Col0 == item.Tag.ToString())
                    {
                        // Selecting the product makes the product handler load that product's
                        // LongAvailable first; the next line then overwrites it with 1.
                        combobox_product.SelectedItem = item;
                        intUpDown_qty.Value = 1;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// When a position is selected, clears the status grid's selection, selects the matching
        /// product, and sets the quantity to that position's LongAvailable.
        /// </summary>
        private void myDataGrid2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (myDataGrid2.SelectedItem == null)
                {
                    return;
                }
                myDataGrid.SelectedItem = null;
                PositionData data = myDataGrid2.SelectedItem as PositionData;
                foreach (ComboBoxItem item in combobox_product.Items)
                {
                    if (data.Symbol == item.Tag.ToString())
                    {
                        combobox_product.SelectedItem = item;
                        intUpDown_qty.Value = data.LongAvailable;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Marks a double-click on the button as handled, so the event does not continue routing to
        /// the elements around the button.
        /// </summary>
        private void Button_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
