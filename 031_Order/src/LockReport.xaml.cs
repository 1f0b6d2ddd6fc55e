/*
 * Shows two filtered grids and lets the user lock or unlock a quantity for a chosen broker account
 * and symbol. The first grid is bound to the shared lock report rows in Common.lockReportDatas;
 * the second is bound to cover-quantity rows in Common.coverQtyDatas. On load, if the
 * EnableLockReport setting is "1", the filters are set and a COVER_QTY query goes out for each
 * shown account of the current group that is not of type S. Replies arrive as framework messages;
 * their JSON is cached per account, and SetCoverQtyData rebuilds the rows and the account and
 * product comboboxes from that cache. The lock and unlock buttons check the chosen quantity
 * against the selected row's limits, then DoCoverLock sends a COVER_LOCK query.
 * ToggleButtons.groupID, ToggleButtons.productType and the Common collections are state shared
 * with the rest of the program.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Data;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing.Imaging;

using I4Framework;
using CommonControl;
using NewOrderBox;
using TCoreAPI;
using Xceed.Wpf.Toolkit;
using Define = I4Framework.Define;

namespace Order
{
    public partial class LockReport : UserControl
    {
        /// <summary>
        /// Set in the constructor to the instance being built, so a later instance replaces an
        /// earlier one here.
        /// </summary>
        public static LockReport self;
        /// <summary>
        /// View over the shared Common.lockReportDatas list that myDataGrid shows; SetFilter
        /// installs its predicate.
        /// </summary>
        ListCollectionView view;
        /// <summary>
        /// View over the shared Common.coverQtyDatas list that myDataGrid2 shows; SetFilter2
        /// installs its predicate.
        /// </summary>
        ListCollectionView view2;
        /// <summary>
        /// Filters and tab headers are set only on the first Loaded event that passes the
        /// EnableLockReport check. Later loads only refresh the views and query again.
        /// </summary>
        bool isFirstLoad = true;

        /// <summary>
        /// Maps the ACCOUNT value of each COVER_QTY reply to the raw reply JSON. A later reply for
        /// the same account replaces the earlier one. QueryCoverQty empties the map before sending
        /// new queries, and SetCoverQtyData rebuilds everything shown from it.
        /// </summary>
        public Dictionary<string, string> dict_queryCoverQtyResult = new Dictionary<string, string>();

        #region 初始化
        public LockReport()
        {
            InitializeComponent();

            self = this;

            int fontSize = 14;
            int rowHeight = 30;
            // TryParse writes 0 to the out variable on failure, which wipes the default assigned
            // just above. The checks below put the default back: a stored "abc" gives 0, which
            // then becomes 14.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out fontSize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out rowHeight);
            // Zero or negative settings fall back to the defaults, so the grid never gets a
            // non-positive font size or row height.
            if (fontSize <= 0) { fontSize = 14; }
            if (rowHeight <= 0) { rowHeight = 30; }

            myDataGrid.FontSize = fontSize;
            myDataGrid.RowHeight = rowHeight;

            myDataGrid2.FontSize = fontSize;
            myDataGrid2.RowHeight = rowHeight;

            // The views wrap the shared collections rather than copies, so any add, remove or
            // clear done elsewhere on those lists shows up in the grids, still subject to each
            // view's filter.
            view = new ListCollectionView(Common.lockReportDatas);
            myDataGrid.ItemsSource = view;

            view2 = new ListCollectionView(Common.coverQtyDatas);
            myDataGrid2.ItemsSource = view2;

            #region message
            // Each registered name arrives later as the Group argument of OnFrameworkMessageEx,
            // which branches on that string.
            Func.RegisterMessage(this, "OrderManager_SetFilter");
            Func.RegisterMessage(this, "OrderManager_RefreshData");
            Func.RegisterMessage(this, "OrderManager_SizeChange");
            Func.RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate");
            Func.RegisterMessage(this, "OrderManager_QueryCoverQty");
            Func.RegisterMessage(this, "OrderManager_RefreshLockReportData");
            Func.RegisterMessage(this, "OrderManager_DoCoverLock_Error");
            Func.RegisterMessage(this, "OrderManager_QueryCoverQty_Error");
            Func.RegisterMessage(this, "OrderManager_DoQueryCoverQty");
            #endregion

            //right click menu
            myDataGrid.ContextMenu = CreateContentMenu();
            // Each grid gets its own menu from CreateContentMenu. Both menus hold only the column
            // setting item.
            myDataGrid2.ContextMenu = CreateContentMenu();

            //event
            combobox_account.SelectionChanged += Combobox_account_SelectionChanged;
        }
        
        /// <summary>
        /// Runs on each Loaded event. When the feature is enabled it makes the parent tab visible,
        /// sets up the filters once, refreshes both views, and starts a cover-quantity query when
        /// any accounts are known.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[UserControl_Loaded] start");
                // Only the exact value "1" enables the report. Any other value returns at once, so
                // no filter, refresh or query happens and the parent tab's visibility is left as
                // it was.
                string enable_lock = Func.GetAppGlobalPermanentData("EnableLockReport", "0", false);
                if (enable_lock == "1")
                {
                    // The tab is shown only when the direct parent is a TabItem; any other parent
                    // is left untouched.
                    if (this.Parent != null)
                    {
                        TabItem p_item = this.Parent as TabItem;
                        if (p_item != null)
                        {
                            p_item.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    return;
                }

                // The flag is cleared before the filters are set, so a failure further on does not
                // make the next load try the setup again.
                if (isFirstLoad)
                {
                    isFirstLoad = false;

                    // TargetSymbolList is a comma-separated list of symbol prefixes. When it is
                    // empty the filters get no list, so productType 4 then hides every row.
                    string targetSymbols = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (targetSymbols == "")
                    {
                        SetFilter();
                        SetFilter2();
                    }
                    else
                    {
                        // Entries are used as split, without trimming, so "A, B" yields " B",
                        // which cannot equal a prefix built from a symbol.
                        List<string> list_symbol = targetSymbols.Split(',').ToList();

                        SetFilter(list_symbol);
                        SetFilter2(list_symbol);
                    }

                    // The resource text may hold a literal backslash-n, which is turned into a
                    // real line break for the multi-line tab header.
                    tabItem_position.Header = Func.GetResource("LockReport.k17", "").ToString().Replace("\\n", Environment.NewLine);
                    tabItem_report.Header = Func.GetResource("LockReport.k18", "").ToString().Replace("\\n", Environment.NewLine);
                }
                   
                if (view != null) {
                    view.Refresh();
                }

                if (view2 != null)
                {
                    view2.Refresh();
                }

                // With no accounts in Common.accountMap no query is sent, and the cover grid stays
                // as it was.
                if (Common.accountMap.Count > 0)
                {
                    QueryCoverQty();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clears the reply cache, the cover rows and both comboboxes, then sends one COVER_QTY
        /// query per shown account of the current group. Accounts whose type is "S" are skipped.
        /// Results come back later as OrderManager_QueryCoverQty messages, so the grid stays empty
        /// until replies arrive. The default empty symbol sends "SYMBOL=".
        /// </summary>
        private void QueryCoverQty(string symbol = "")
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QueryCoverQty] start");
            try
            {
                dict_queryCoverQtyResult.Clear();

                Common.coverQtyDatas.Clear();

                combobox_account.Items.Clear();
                combobox_product.Items.Clear();

                // When the current group has no entry in dict_groupID_showAcc, nothing is queried
                // and everything just cleared stays empty.
                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                {
                    foreach (string brokerAccommondityID in Common.dict_groupID_showAcc[ToggleButtons.groupID])
                    {
                        string accType = "";
                        try
                        {
                            // The account type comes from the selected group's detail list, whose
                            // entries are "broker:account:type". An entry matches when
                            // "broker-account" equals the shown account id; for example "B1:A1:S"
                            // matches "B1-A1", and that account is skipped. With no match, or no
                            // selected group account, accType stays "" and the account is queried.
                            if (!string.IsNullOrEmpty(ToggleButtons.selectedGroupBrokerAccount))
                            {
                                List<string> list_account = Common.accountGroupDetail[ToggleButtons.selectedGroupBrokerAccount];
                                foreach (string oneAccount in list_account)
                                {
                                    string[] split = oneAccount.Split(':');
                                    // Entries with fewer than three colon-separated parts are
                                    // ignored.
                                    if (split.Length > 2)
                                    {
                                        string reportBroker = split[0];
                                        string reportAccount = split[1];
                                        string reportType = split[2];

                                        if (reportBroker + "-" + reportAccount == brokerAccommondityID)
                                        {
                                            accType = reportType;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed lookup is only logged. accType keeps whatever it held,
                            // which is "" unless a match was found, so the account is still
                            // queried.
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }

                        if (accType == "S")
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QueryCoverQty]... selectedGroupBrokerAccount=" + ToggleButtons.selectedGroupBrokerAccount + " broker_acc=" + brokerAccommondityID + " AccountType=" + accType + " ---> do not query");
                            continue;
                        }

                        string param = "SYMBOL=" + symbol;

                        string queryName = "COVER_QTY";
                        int paramType = 1;
                        // The account id is passed as the last argument, which the log line
                        // records as accMask.
                        ToggleButtons.TradeAPI.GeneralQuery(paramType, queryName, param, 1, brokerAccommondityID);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QueryCoverQty]...2 GeneralQuery" + " queryName=" + queryName + " param=" + param + " accMask=" + brokerAccommondityID);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion 初始化

        /// <summary>
        /// Receives every message registered in the constructor and branches on the Group name. Any
        /// exception in a branch is logged, and the rest of that branch is abandoned.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OrderManager_RefreshData" || Group.ToString() == "OrderManager_RefreshLockReportData")
                {
                    // The cover data is rebuilt before the group check, so it is rebuilt even when
                    // the refresh is meant for another group; only the view refresh below depends
                    // on the group.
                    SetCoverQtyData();

                    // While a group is selected, only a message whose data equals the current
                    // groupID refreshes the views. With no group selected, every refresh message
                    // refreshes them.
                    if (ToggleButtons.groupID != "")
                    {
                        if (MsgData == null || MsgData.ToString() == "")
                        {
                            return;
                        }
                        string refreshGroupID = MsgData.ToString();
                        if (refreshGroupID != ToggleButtons.groupID)
                        {
                            return;
                        }
                    }

                    if (view != null)
                    {
                        view.Refresh();
                    }

                    if (view2 != null)
                    {
                        view2.Refresh();
                    }

                }
                else if (Group.ToString() == "TCoreAPI_OnSymbolLookupUpdate")
                {
                    // After a symbol lookup update, rows that still have an empty product name get
                    // it filled in from the symbol. Rows that already have a name keep it, and
                    // cover rows are not touched.
                    foreach (LockReportData data in Common.lockReportDatas)
                    {
                        if (data.ProductName == "")
                        {
                            data.ProductName = TCoreAPI.Util.GetSymbolName(data.Symbol);
                        }
                    }
                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    // MsgData holds the new comma-separated prefix list; an empty string clears
                    // the list. A null MsgData throws after the rebuild above has already run, and
                    // the filters stay as they were.
                    SetCoverQtyData();

                    string targetSymbols = MsgData.ToString();
                    if (targetSymbols == "")
                    {
                        SetFilter();
                        SetFilter2();
                    }
                    else
                    {
                        List<string> list_symbol = targetSymbols.Split(',').ToList();

                        SetFilter(list_symbol);
                        SetFilter2(list_symbol);
                    }

                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // The data format is "fontSize|rowHeight"; for example "16|34" sets a 16 point
                    // font and 34 pixel rows on both grids.
                    string[] arr = MsgData.ToString().Split('|');
                    //int fontSize, int cell_height
                    myDataGrid.FontSize = Convert.ToInt32(arr[0]);
                    myDataGrid.RowHeight = Convert.ToInt32(arr[1]);

                    myDataGrid2.FontSize = Convert.ToInt32(arr[0]);
                    myDataGrid2.RowHeight = Convert.ToInt32(arr[1]);

                    // Column sizing is queued at ApplicationIdle so it runs after the new font and
                    // row height have been laid out. Each width passes through 0 before Auto,
                    // which makes every column size itself again to the new content.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            //把DataGrid的Column宽度set为auto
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
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
                else if (Group.ToString() == "OrderManager_DoQueryCoverQty")
                {
                    // Queries a single account and only when it is among the current group's shown
                    // accounts. Unlike QueryCoverQty this does not clear the cache, so the reply
                    // only replaces that account's entry. When the current group has no entry the
                    // lookup throws and the exception is logged.
                    if (MsgData != null)
                    {
                        string broker_acc = MsgData.ToString();
                        if (!string.IsNullOrEmpty(broker_acc))
                        {
                            foreach (string show_acc in Common.dict_groupID_showAcc[ToggleButtons.groupID])
                            {
                                if (show_acc == broker_acc)
                                {
                                    //第一次查詢，symbol 要為空值
                                    string param = "SYMBOL=";
                                    string queryName = "COVER_QTY";
                                    int paramType = 1;

                                    ToggleButtons.TradeAPI.GeneralQuery(paramType, queryName, param, 1, broker_acc);
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QueryCoverQty]...1 GeneralQuery" + " queryName=" + queryName + " param=" + param + " accMask=" + broker_acc);
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (Group.ToString() == "OrderManager_QueryCoverQty")
                {
                    if (MsgData != null)
                    {
                        // The reply must be a JSON object carrying ACCOUNT. Replies without it, or
                        // with an empty value, are dropped. Otherwise the raw text is cached under
                        // that account and the whole cover view is rebuilt.
                        var obj = JsonConvert.DeserializeObject(MsgData.ToString()) as JObject;

                        string account = "";
                        if (obj["ACCOUNT"] != null)
                        {
                            account = obj["ACCOUNT"].ToString();
                        }

                        if (account != "")
                        {
                            dict_queryCoverQtyResult[account] = MsgData.ToString();

                            SetCoverQtyData();
                        }
                    }
                }
                else if (Group.ToString() == "OrderManager_DoCoverLock_Error" || Group.ToString() == "OrderManager_QueryCoverQty_Error")
                {
                    if (MsgData != null)
                    {
                        // The message is uppercased before "ERROR:" is removed, so "error:-300"
                        // and "ERROR:-300" both give "-300".
                        string msg_type = MsgData.ToString().ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(msg_type);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Turns an error code into a modal dialog owned by the main window. Only the three codes
        /// checked below show anything; any other code is only logged. The work is queued on the
        /// dispatcher, so this can be called from a message handler.
        /// </summary>
        private void ShowQueryFaileMessageWindow(string msg_type)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowQueryFaileMessageWindow] msg_type=" + msg_type);
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    int resourceId = -1;
                    if (msg_type == "-300")
                    {
                        resourceId = 14;
                    }
                    else if (msg_type == "-400")
                    {
                        resourceId = 15;
                    }
                    else if (msg_type == "0")
                    {
                        resourceId = 16;
                    }
                    // resourceId stays -1 for unknown codes, so no dialog appears.
                    if (resourceId > 0)
                    {
                        DialogWindow dig = new DialogWindow(resourceId, true, "", "");
                        dig.Owner = Application.Current.MainWindow;
                        dig.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Rebuilds Common.coverQtyDatas and the account combobox from every cached reply, then
        /// restores the earlier account, product and quantity where they still exist. Runs after
        /// each reply and on refresh and filter messages, so it must not depend on a reply having
        /// just arrived.
        /// </summary>
        public void SetCoverQtyData()
        {
            try
            {
                string prevAccount = null;
                string prevProduct = null;
                // The selection is read before the clear, because clearing Items drops the
                // selected item.
                ComboBoxItem prevAccItem = combobox_account.SelectedItem as ComboBoxItem;
                ComboBoxItem prevProdItem = combobox_product.SelectedItem as ComboBoxItem;
                if (prevAccItem != null && prevAccItem.Tag != null) { prevAccount = prevAccItem.Tag.ToString(); }
                if (prevProdItem != null && prevProdItem.Tag != null) { prevProduct = prevProdItem.Tag.ToString(); }
                // The quantity is saved as well, because reselecting a product goes through the
                // product handler, which resets the quantity to 1.
                var prevQty = intUpDown_qty.Value;

                Common.coverQtyDatas.Clear();

                combobox_account.Items.Clear();
                combobox_product.Items.Clear();

                // Each cached account adds its rows. An empty key or empty reply text is skipped.
                foreach (string broker_acc in dict_queryCoverQtyResult.Keys)
                {
                    if (broker_acc == "")
                    {
                        continue;
                    }

                    string data = dict_queryCoverQtyResult[broker_acc];
                    if (data == "")
                    {
                        continue;
                    }

                    // The reply needs a Data array. An empty array skips the account entirely, so
                    // it gets neither a combobox item nor rows.
                    var obj = JsonConvert.DeserializeObject(data) as JObject;
                    JArray array = obj["Data"] as JArray;
                    if (array.Count == 0)
                    {
                        continue;
                    }

                    // The combobox shows the display name from dict_brokerAcc_showName when one
                    // exists; the Tag always keeps the raw account id that other code compares
                    // against.
                    string showBrokerAccount = broker_acc;
                    if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(broker_acc))
                    {
                        showBrokerAccount = ToggleButtons.dict_brokerAcc_showName[broker_acc];
                    }

                    //先檢查同樣的Broker-Account是否已加入過
                    bool b_find = false;
                    // The loop runs to the end even after a match; b_find only records whether any
                    // item carries this account id.
                    foreach (ComboBoxItem oneComboboxItem in combobox_account.Items)
                    {
                        if (oneComboboxItem.Tag.ToString() == broker_acc)
                        {
                            b_find = true;
                        }
                    }

                    //沒找到同樣的，就只有此時才加入
                    if (!b_find)
                    {
                        // Only accounts shown in the current group get a combobox item. Their rows
                        // are still added below, and the view filter decides whether those rows
                        // are visible.
                        if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) &&
                            Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(broker_acc))
                        {
                            ComboBoxItem c_item = new ComboBoxItem();
                            c_item.Content = showBrokerAccount;
                            c_item.Tag = broker_acc;
                            combobox_account.Items.Add(c_item);
                        }
                    }

                    foreach (JObject one in array)
                    {
                        string symbol = "";
                        if (one["SYMBOL"] != null)
                        {
                            symbol = one["SYMBOL"].ToString();
                        }

                        // Symbols starting with TC.S.SZSE are left out of both the rows and the
                        // comboboxes.
                        if (symbol.StartsWith("TC.S.SZSE"))
                        {
                            continue;
                        }
                        
                        string enable_coverQtyString = "";
                        int enable_coverQty = 0;
                        if (one["ENABLE_COVER_QTY"] != null)
                        {
                            enable_coverQtyString = one["ENABLE_COVER_QTY"].ToString();
                        }
                        // The numeric field is parsed as int, and a failed parse leaves 0. The
                        // text is kept for display. A value equal to long.MinValue's text, or a
                        // missing one, is shown as "-"; in that case the numeric value is 0,
                        // because that text does not fit in an int.
                        int.TryParse(enable_coverQtyString, out enable_coverQty);

                        if (enable_coverQtyString == "" || enable_coverQtyString == long.MinValue.ToString())
                        {
                            enable_coverQtyString = "-";
                        }

                        //enable_coverQty是數量,不是金額，所以不必轉換小數點位數

                        string enable_stkString = "";
                        int enable_stk = 0;
                        if (one["ENABLE_STK"] != null)
                        {
                            enable_stkString = one["ENABLE_STK"].ToString();
                        }
                        // Same handling as ENABLE_COVER_QTY. A "-" here makes the lock button skip
                        // its limit check for this row.
                        int.TryParse(enable_stkString, out enable_stk);

                        if (enable_stkString == "" || enable_stkString == long.MinValue.ToString())
                        {
                            enable_stkString = "-";
                        }

                        // Each row carries both the parsed numbers used by the limit checks and
                        // the display texts used by the detail boxes.
                        CoverQtyData data2 = new CoverQtyData(broker_acc, symbol, enable_coverQty, enable_stk, enable_coverQtyString, enable_stkString);
                        Common.coverQtyDatas.Add(data2);
                    }
                }

                // The previous account and product are chosen again when still listed; otherwise
                // the first account is chosen.
                if (combobox_account.Items.Count > 0 && combobox_account.SelectedIndex == -1)
                {
                    // Setting SelectedItem raises Combobox_account_SelectionChanged, which refills
                    // the product combobox and selects its first item. The earlier product and
                    // quantity are therefore reapplied after this assignment, not before.
                    foreach (ComboBoxItem accItem in combobox_account.Items)
                    {
                        if (prevAccount != null && accItem.Tag.ToString() == prevAccount)
                        {
                            combobox_account.SelectedItem = accItem;
                            break;
                        }
                    }

                    if (combobox_account.SelectedIndex == -1)
                    {
                        // When the earlier account is gone, the first account is chosen. Its
                        // handler fills the products and picks the first one, so the earlier
                        // product and quantity are not restored.
                        combobox_account.SelectedIndex = 0;
                    }
                    else
                    {
                        // The product list was refilled by the account handler during the
                        // assignment above. The saved quantity is put back only when the same
                        // product is found.
                        foreach (ComboBoxItem prodItem in combobox_product.Items)
                        {
                            if (prevProduct != null && prodItem.Tag.ToString() == prevProduct)
                            {
                                combobox_product.SelectedItem = prodItem;
                                intUpDown_qty.Value = prevQty;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Installs the predicate for the lock report view on the dispatcher. A row is shown only
        /// when "BrokerID-Account" is a shown account of the current group and its symbol passes
        /// the product-type rule. With productType 4 and no list, nothing passes.
        /// </summary>
        private void SetFilter(List<string> list_symbol = null)
        {
            if (view != null)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        // groupID, productType and dict_groupID_showAcc are read each time the
                        // filter runs, so later changes take effect on the next Refresh.
                        // list_symbol is captured when the filter is assigned.
                        view.Filter = item =>
                        {
                            LockReportData data = item as LockReportData;
                            if (data != null)
                            {
                                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                                {
                                    if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerID + "-" + data.Account))
                                    {
                                        bool bShow = true;
                                        // productType 0 shows every row of the group, 1 shows
                                        // symbols containing "TC.S." and 2 shows symbols
                                        // containing "TC.F.". Rows that do not pass these checks
                                        // fall through to the list rules below.
                                        if (ToggleButtons.productType == 0)
                                        {
                                            //all
                                            return bShow;
                                        }
                                        else if (ToggleButtons.productType == 1 && data.Symbol.Contains("TC.S."))
                                        {
                                            return bShow;
                                        }
                                        else if (ToggleButtons.productType == 2 && data.Symbol.Contains("TC.F."))
                                        {
                                            return bShow;
                                        }
                                        else
                                        {
                                            // Without a prefix list, type 3 accepts symbols
                                            // containing "TC.O." or "TC.F.".
                                            if (list_symbol == null || list_symbol.Count ==0)
                                            {
                                                //other type
                                                if (ToggleButtons.productType == 3)
                                                {
                                                    if (data.Symbol.Contains("TC.O.") || data.Symbol.Contains("TC.F."))
                                                    {
                                                        return bShow;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Prefixes are built from the dot-separated parts.
                                                // For "TC.O.TIF.MCO.201911", s1 is "TC.O.TIF.MCO"
                                                // and s2 is "TC.O.TIF". Symbols with fewer than four
                                                // parts never match the list.
                                                string[] split = data.Symbol.Split('.');
                                                if (split.Length >= 4)
                                                {
                                                    string s1 = split[0] + "." + split[1] + "." + split[2] + "." + split[3];//TC.O.HKFE.HTI
                                                    string s2 = split[0] + "." + split[1] + "." + split[2];//TC.O.TWF.TXO

                                                    //other type
                                                    if (ToggleButtons.productType == 3)
                                                    {
                                                        // With a list, type 3 accepts "TC.O." symbols or
                                                        // list matches. Unlike the no-list case, a "TC.F."
                                                        // symbol passes here only when its prefix is in the
                                                        // list.
                                                        if (data.Symbol.Contains("TC.O.") || list_symbol.Contains(s1) || list_symbol.Contains(s2))
                                                        {
                                                            return bShow;
                                                        }
                                                    }
                                                    else if (ToggleButtons.productType == 4)
                                                    {
                                                        // Type 4 accepts only list matches, at either the
                                                        // four-part or the three-part prefix.
                                                        if (list_symbol.Contains(s1) || list_symbol.Contains(s2))
                                                        {
                                                            return bShow;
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
                            // Reached when a matching row passes no product-type rule, so that row
                            // is hidden.
                            return false;
                        };
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
        }

        /// <summary>
        /// Same filter rules as SetFilter, applied to the cover-quantity view. The account key is
        /// the row's BrokerAccount, already in "broker-account" form, rather than one built from
        /// two fields.
        /// </summary>
        private void SetFilter2(List<string> list_symbol = null)
        {
            if (view2 != null)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        view2.Filter = item =>
                        {
                            CoverQtyData data = item as CoverQtyData;
                            // Items that are not CoverQtyData are hidden.
                            if (data != null)
                            {
                                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                                {
                                    if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data.BrokerAccount))
                                    {
                                        bool bShow = true;
                                        if (ToggleButtons.productType == 0)
                                        {
                                            //all
                                            return bShow;
                                        }
                                        else if (ToggleButtons.productType == 1 && data.Symbol.Contains("TC.S."))
                                        {
                                            return bShow;
                                        }
                                        else if (ToggleButtons.productType == 2 && data.Symbol.Contains("TC.F."))
                                        {
                                            return bShow;
                                        }
                                        else
                                        {
                                            // Without a prefix list, type 3 accepts symbols
                                            // containing "TC.O." or "TC.F.", and type 4 hides
                                            // everything.
                                            if (list_symbol == null || list_symbol.Count == 0)
                                            {
                                                //other type
                                                if (ToggleButtons.productType == 3)
                                                {
                                                    if (data.Symbol.Contains("TC.O.") || data.Symbol.Contains("TC.F."))
                                                    {
                                                        return bShow;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Prefix matching works as in SetFilter; for example
                                                // "TC.O.TIF.MCO.201911" is checked as "TC.O.TIF.MCO"
                                                // and as "TC.O.TIF".
                                                string[] split = data.Symbol.Split('.');
                                                if (split.Length >= 4)
                                                {
                                                    string s1 = split[0] + "." + split[1] + "." + split[2] + "." + split[3];//TC.O.HKFE.HTI
                                                    string s2 = split[0] + "." + split[1] + "." + split[2];//TC.O.TWF.TXO

                                                    //other type
                                                    if (ToggleButtons.productType == 3)
                                                    {
                                                        if (data.Symbol.Contains("TC.O.") || list_symbol.Contains(s1) || list_symbol.Contains(s2))
                                                        {
                                                            return bShow;
                                                        }
                                                    }
                                                    else if (ToggleButtons.productType == 4)
                                                    {
                                                        if (list_symbol.Contains(s1) || list_symbol.Contains(s2))
                                                        {
                                                            return bShow;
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
                            return false;
                        };
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
        }

        #region region Content Menu

        /// <summary>
        /// Builds a menu with a single column setting item whose icon is loaded from the
        /// application images folder. If building fails, the error is logged and the menu is
        /// returned with whatever items were added before the failure.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu contentMenu = new ContextMenu();
            try
            {
                MenuItem subitem2 = new MenuItem();
                subitem2.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                // The Tag value 2 is what subitem_Click checks to open the column setting window.
                subitem2.Tag = 2;
                subitem2.FontSize = 14;
                subitem2.Click += subitem_Click;

                #region icon
                Image subitem2_img = new Image();
                subitem2_img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", ImageFormat.Png, true);
                subitem2_img.Height = 16;
                subitem2_img.Width = 16;

                subitem2.Icon = subitem2_img;
                #endregion icon

                contentMenu.Items.Add(subitem2);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }

            return contentMenu;
        }

        /// <summary>
        /// Dispatches on the clicked item's Tag. Only 2 is handled; a Tag that is not an integer
        /// throws and is logged.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem subItem = sender as MenuItem;

                //Tag 2=column Setting

                int tag = int.Parse(subItem.Tag.ToString());
                if (tag == 2)
                {
                    Point p = Mouse.GetPosition(subItem);
                    Point screenP = subItem.PointToScreen(p);

                    ShowSettingWindow(screenP);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens a modal ColumnSettingWindow for this control, centred on its owner.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow setting = new ColumnSettingWindow(this);
                setting.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                setting.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion region Content Menu

        /// <summary>
        /// Runs the full query again. The cache, rows and comboboxes are cleared at once and fill
        /// up again only as replies arrive.
        /// </summary>
        private void Btn_reload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                QueryCoverQty();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Makes a click in the cover grid choose the same account and product in the comboboxes.
        /// The account handler is removed first; otherwise it would refill the products and select
        /// the first one instead of the clicked row.
        /// </summary>
        private void MyDataGrid2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //搶走此event
                combobox_account.SelectionChanged -= Combobox_account_SelectionChanged;

                CoverQtyData data = myDataGrid2.SelectedItem as CoverQtyData;

                if (data != null)
                {
                    // Combobox Tags hold raw account ids, so they compare directly with the row's
                    // BrokerAccount.
                    foreach (ComboBoxItem comboboxItem in combobox_account.Items)
                    {
                        string coverCode = comboboxItem.Tag.ToString();
                        if (coverCode == data.BrokerAccount)
                        {
                            combobox_account.SelectedItem = comboboxItem;

                            // The products are filled in the same order the account handler uses,
                            // and the clicked row's symbol is selected while they are added.
                            combobox_product.Items.Clear();
                            foreach (CoverQtyData coverData in Common.coverQtyDatas)
                            {
                                if (coverData.BrokerAccount == coverCode)
                                {
                                    ComboBoxItem c_item = new ComboBoxItem();
                                    c_item.Content = coverData.ProductName;
                                    c_item.Tag = coverData.Symbol;
                                    combobox_product.Items.Add(c_item);

                                    if (data.Symbol == coverData.Symbol)
                                    {
                                        combobox_product.SelectedItem = c_item;
                                    }
                                }
                            }

                            break;
                        }
                    }
                }

                //重新assign此event
                combobox_account.SelectionChanged += Combobox_account_SelectionChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Refills the product combobox with the rows of the selected account, in coverQtyDatas
        /// order, and selects the first product. With no selection the product list is left empty.
        /// </summary>
        private void Combobox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                combobox_product.Items.Clear();

                if (combobox_account.SelectedItem == null)
                    return;

                ComboBoxItem c_item = combobox_account.SelectedItem as ComboBoxItem;
                if (c_item != null)
                {
                    string brokerCode = c_item.Tag.ToString();

                    foreach (CoverQtyData coverData in Common.coverQtyDatas)
                    {
                        if (coverData.BrokerAccount == brokerCode)
                        {
                            ComboBoxItem subItem = new ComboBoxItem();
                            subItem.Content = coverData.ProductName;
                            subItem.Tag = coverData.Symbol;

                            combobox_product.Items.Add(subItem);
                        }
                    }
                }

                if (combobox_product.Items.Count > 0)
                {
                    combobox_product.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clears both detail boxes and resets the quantity to 1, then shows the display texts of
        /// the row matching the selected account and symbol. If either combobox has no selection,
        /// the boxes stay blank.
        /// </summary>
        private void Combobox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                text_enableStk.Text = "";
                text_enableCoverQty.Text = "";
                intUpDown_qty.Value = 1;

                if (combobox_account.SelectedItem == null)
                    return;

                if (combobox_product.SelectedItem == null)
                    return;

                ComboBoxItem c_account = combobox_account.SelectedItem as ComboBoxItem;
                ComboBoxItem c_product = combobox_product.SelectedItem as ComboBoxItem;

                string broker_acc = c_account.Tag.ToString();
                string symbol = c_product.Tag.ToString();

                foreach (CoverQtyData coverData in Common.coverQtyDatas)
                {
                    if (coverData.BrokerAccount == broker_acc && coverData.Symbol == symbol)
                    {
                        text_enableStk.Text = coverData.EnableStkString;
                        text_enableCoverQty.Text = coverData.EnableCoverQtyString;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Lock path. The quantity must be at least 1 and, when a limit is known, no more than the
        /// row's EnableStk; it is then sent with action "1". An empty quantity box converts to 0
        /// and gets the first error.
        /// </summary>
        private void Btn_lock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (combobox_account.SelectedItem == null)
                    return;

                if (combobox_product.SelectedItem == null)
                    return;

                ComboBoxItem c_account = combobox_account.SelectedItem as ComboBoxItem;
                ComboBoxItem c_product = combobox_product.SelectedItem as ComboBoxItem;

                string broker_acc = c_account.Tag.ToString();
                string symbol = c_product.Tag.ToString();

                int qty = Convert.ToInt32(intUpDown_qty.Value);

                if (qty < 1)
                {
                    TCoreAPI.DialogWindow d = new TCoreAPI.DialogWindow(false);
                    d.Owner = Window.GetWindow(this);
                    d.txtBlock1.Text = Func.GetResource("LockReport.k22", "Volume must bigger then zero").ToString();
                    d.checkBox.Visibility = Visibility.Collapsed;
                    d.btn_no.Visibility = Visibility.Collapsed;
                    d.ShowDialog();
                    return;
                }

                foreach (CoverQtyData coverData in Common.coverQtyDatas)
                {
                    // The limit is checked only for the matching row, and only when its EnableStk
                    // text is not "-". For example, with EnableStk 5 a quantity of 6 shows the
                    // dialog and nothing is sent, while 5 goes through.
                    if (coverData.BrokerAccount == broker_acc && coverData.Symbol == symbol && coverData.EnableStkString != "-" && qty > coverData.EnableStk)
                    {
                        TCoreAPI.DialogWindow d = new TCoreAPI.DialogWindow(false);
                        d.Owner = Window.GetWindow(this);
                        d.txtBlock1.Text = Func.GetResource("LockReport.k21", "Over Max Lock Volume").ToString();
                        d.checkBox.Visibility = Visibility.Collapsed;
                        d.btn_no.Visibility = Visibility.Collapsed;
                        d.ShowDialog();
                        return;
                    }
                }

                DoCoverLock("1", broker_acc, symbol, qty);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Unlock path. Same checks as lock, but the limit comes from EnableCoverQty and the action
        /// sent is "0".
        /// </summary>
        private void Btn_unlock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (combobox_account.SelectedItem == null)
                    return;

                if (combobox_product.SelectedItem == null)
                    return;

                ComboBoxItem c_account = combobox_account.SelectedItem as ComboBoxItem;
                ComboBoxItem c_product = combobox_product.SelectedItem as ComboBoxItem;

                string broker_acc = c_account.Tag.ToString();
                string symbol = c_product.Tag.ToString();

                int qty = Convert.ToInt32(intUpDown_qty.Value);

                if (qty < 1)
                {
                    TCoreAPI.DialogWindow d = new TCoreAPI.DialogWindow(false);
                    d.Owner = Window.GetWindow(this);
                    d.txtBlock1.Text = Func.GetResource("LockReport.k22", "Volume must bigger then zero").ToString();
                    d.checkBox.Visibility = Visibility.Collapsed;
                    d.btn_no.Visibility = Visibility.Collapsed;
                    d.ShowDialog();
                    return;
                }

                foreach (CoverQtyData coverData in Common.coverQtyDatas)
                {
                    // When EnableCoverQty is "-", any positive quantity is sent. For example, with
                    // EnableCoverQty 3 a quantity of 4 is refused.
                    if (coverData.BrokerAccount == broker_acc && coverData.Symbol == symbol && coverData.EnableCoverQtyString != "-" && qty > coverData.EnableCoverQty)
                    {
                        TCoreAPI.DialogWindow d = new TCoreAPI.DialogWindow(false);
                        d.Owner = Window.GetWindow(this);
                        d.txtBlock1.Text = Func.GetResource("LockReport.k20", "Over max unlock volume").ToString();
                        d.checkBox.Visibility = Visibility.Collapsed;
                        d.btn_no.Visibility = Visibility.Collapsed;
                        d.ShowDialog();
                        return;
                    }
                }

                DoCoverLock("0", broker_acc, symbol, qty);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends one COVER_LOCK query for the account. An empty account, an empty symbol or a
        /// non-positive quantity sends nothing. Failures come back as
        /// OrderManager_DoCoverLock_Error messages, which ShowQueryFaileMessageWindow turns into
        /// dialogs.
        /// </summary>
        private void DoCoverLock(string ActionType, string broker_acc, string symbol, int qty)
        {
            try
            {
                if (broker_acc == "" || symbol == "" || qty <= 0)
                {
                    return;
                }

                //SYMBOL=TC.O.TIF.MCO.201911&VOLUME=2&ACTIONTYPE=1
                string param = "SYMBOL=" + symbol + "&VOLUME=" + qty + "&ACTIONTYPE=" + ActionType;
                string queryName = "COVER_LOCK";
                int paramType = 1;

                ToggleButtons.TradeAPI.GeneralQuery(paramType, queryName, param, 1, broker_acc);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[DoCoverLock] GeneralQuery" + " queryName=" + queryName + " param=" + param + " accMask=" + broker_acc);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        #region intUpDown
        /// <summary>
        /// Typed characters that Common.IsTextAllowed_PosInt rejects are swallowed before they
        /// reach the up-down box.
        /// </summary>
        private void intUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// Copy, cut and paste are blocked, so pasted text cannot get past the typed-character
        /// check above.
        /// </summary>
        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        #endregion intUpDown
    }
}
