/*
 * Shows a broker account's order or fill history for a date range, the kind being chosen by the
 * control's Tag. The constructor sizes the grid and subscribes to account and size messages. The
 * first Loaded event sets the dates, reads the type from Tag, subscribes to the matching result
 * and error messages and fills the account list. A query records one pending result name per
 * sub-account and asks the trade API for each. Each result message names a file, which is parsed
 * into grid rows only if its name is still pending.
 */
using I4Framework;
using TCoreAPI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Order
{
    /// <summary>
    /// HistoryReport.xaml 的互動邏輯
    /// </summary>
    public partial class HistoryReport : UserControl
    {
        /// <summary>
        /// Query kind parsed from the first ':'-separated part of Tag on first load, and 0 until
        /// then. A value of 1 selects the order messages, the order dictionary and the
        /// QueryHistoryOrder request; 2 selects the filled ones. Any other parsed value still
        /// subscribes to the filled messages, but btn_query_Click then sends no request, so nothing
        /// ever becomes pending.
        /// </summary>
        int m_type = 0;
        /// <summary>
        /// Rows bound to the grid. It is replaced by a new collection, never cleared, when a query
        /// starts, when the account changes, or when the account list is rebuilt without the
        /// previous account. Each of those also sets ItemsSource to null, and ShowDataFromFile
        /// binds the new instance when the first accepted file arrives.
        /// </summary>
        private ObservableCollection<CommonGenerayQueryData> historyDatas = new ObservableCollection<CommonGenerayQueryData>();
        /// <summary>
        /// Key of Common.accountMap for the selected account, copied from the chosen combo item's
        /// Tag. An empty string means no account: btn_query_Click then sends nothing, and the error
        /// dialog adds no account prefix to its text.
        /// </summary>
        private string m_broker_acc = "";
        /// <summary>
        /// Guards UserControl_Loaded, which WPF can raise more than once, for example when the
        /// control leaves and re-enters the visual tree. It is cleared before any other setup, so
        /// even an early return or an exception leaves it false.
        /// </summary>
        private bool isFirstLoad = true;

        /// <summary>
        /// Pending order results, keyed subAcc_startDate_endDate with the sub-account as value.
        /// btn_query_Click clears it and adds one entry per sub-account; ShowDataFromFile removes
        /// an entry as it reads the matching file, so each file is read at most once per query and
        /// files left over from earlier queries are ignored.
        /// </summary>
        Dictionary<string, string> dict_query_file_order = new Dictionary<string, string>();
        /// <summary>
        /// Same contract as dict_query_file_order, but for filled results; ShowDataFromFile picks
        /// this dictionary whenever m_type is not 1.
        /// </summary>
        Dictionary<string, string> dict_query_file_filled = new Dictionary<string, string>();

        /// <summary>
        /// Sizes the grid from two app properties, themes the loading overlay and subscribes to the
        /// account and size messages that OnFrameworkMessageEx handles. The result and error
        /// messages are not subscribed here, because which ones apply depends on m_type, which is
        /// known only after UserControl_Loaded reads Tag.
        /// </summary>
        public HistoryReport()
        {
            InitializeComponent();
            int iDataGridFontSize = 14;
            int iDataGridRowHeight = 30;
            // int.TryParse sets its output to 0 on failure, overwriting these defaults, so the
            // checks below are what restore them. A property of "abc" gives 0 and falls back to
            // 14; "-5" parses but is replaced by 14 as well.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out iDataGridFontSize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out iDataGridRowHeight);
            if (iDataGridFontSize <= 0)
            {
                iDataGridFontSize = 14;
            }
            if (iDataGridRowHeight <= 0)
            {
                iDataGridRowHeight = 30;
            }

            // These are only starting values; an OrderManager_SizeChange message can replace both
            // later.
            myDataGrid.FontSize = iDataGridFontSize;
            myDataGrid.RowHeight = iDataGridRowHeight;

            // Only the dark theme swaps the overlay background, to the MainPageBG resource; if
            // that resource is not a SolidColorBrush, the cast yields null and the overlay is left
            // with no background.
            if (Common.AppExtendedResources == "Dark")
            {
                border_loading.Background = (Func.GetResource("MainPageBG") as System.Windows.Media.SolidColorBrush);
            }

            // These two subscriptions hold for every type: the account message rebuilds the
            // account list and the size message resizes the grid.
            Func.RegisterMessage(this, "OrderManager_OnAccountUpdate");
            Func.RegisterMessage(this, "OrderManager_SizeChange");
            // The menu carries the single column-setting entry built by CreateContentMenu.
            myDataGrid.ContextMenu = CreateContentMenu();
        }

        /// <summary>
        /// Does all first-load setup: default dates, the type from Tag, the result subscriptions,
        /// an optional tab reveal and the initial account list. Any failure is logged, and because
        /// isFirstLoad is already false, the setup is not retried on a later Loaded event.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // 為避免重複執行, 以此變數來辨別只執行一次.
                if (isFirstLoad)
                {
                    isFirstLoad = false;

                    // Formatting to a date-only string and parsing it back drops the time of day,
                    // so each date below is at midnight. DisplayDateEnd then keeps both pickers
                    // from showing days after today.
                    DateTime dtNow = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
                    datePicker_start.DisplayDateEnd = dtNow;
                    datePicker_end.DisplayDateEnd = dtNow;

                    // The default range ends today and starts one calendar month earlier;
                    // AddMonths clamps the day, so the 31st of a month becomes the last day of a
                    // shorter previous month.
                    DateTime dtStart = dtNow.AddMonths(-1);
                    datePicker_start.SelectedDate = dtStart;
                    DateTime dtEnd = dtNow;
                    datePicker_end.SelectedDate = dtEnd;

                    // Without a Tag the dates are set, but m_type stays 0, no result messages are
                    // subscribed and the account list stays empty until an
                    // OrderManager_OnAccountUpdate message arrives.
                    if (this.Tag == null)
                    {
                        return;
                    }

                    string sType = this.Tag.ToString();
                    // Only the text before the first ':' counts: a Tag of "2:extra" gives m_type
                    // 2, while "x:2" fails to parse, leaves m_type at 0 and returns before any
                    // subscription.
                    string[] args = sType.Split(':');
                    sType = args[0];
                    if (!int.TryParse(sType, out m_type))
                    {
                        return;
                    }
                    // Only the groups for this control's type are subscribed; any value other than
                    // 1 takes the filled groups.
                    if (m_type == 1)
                    {
                        Func.RegisterMessage(this, "OrderManager_QueryHistoryOrder");
                        Func.RegisterMessage(this, "OrderManager_QueryHistoryOrder_Error");
                    }
                    else
                    {
                        Func.RegisterMessage(this, "OrderManager_QueryHistoryFilled");
                        Func.RegisterMessage(this, "OrderManager_QueryHistoryFilled_Error");
                    }

                    // A tab is revealed only when its permanent flag is "1", its type matches and
                    // the parent is a TabItem. Otherwise the parent's visibility is left as it is;
                    // this code never hides it.
                    string strEnableQueryHistoryOrder = Func.GetAppGlobalPermanentData("EnableQueryHistoryOrder", "0", false);
                    if (strEnableQueryHistoryOrder == "1" && m_type == 1 && this.Parent != null)
                    {
                        // The 'as' cast yields null when the parent is some other element, and the
                        // check below then skips the reveal.
                        System.Windows.Controls.TabItem parentTab = (this.Parent as System.Windows.Controls.TabItem);
                        if(parentTab != null)
                        {
                            parentTab.Visibility = Visibility.Visible;
                        }                        
                    }

                    string strEnableQueryHistoryFilled = Func.GetAppGlobalPermanentData("EnableQueryHistoryFilled", "0", false);
                    if (strEnableQueryHistoryFilled == "1" && m_type == 2 && this.Parent != null)
                    {
                        System.Windows.Controls.TabItem parentTab = (this.Parent as System.Windows.Controls.TabItem);
                        if (parentTab != null)
                        {
                            parentTab.Visibility = Visibility.Visible;
                        }
                    }

                    // Fills the account combo now that m_type is known; unless an earlier account
                    // message already chose one, m_broker_acc is empty here and the first account
                    // gets selected.
                    OnAccountUpdate();                    
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the account combo from Common.accountMap and keeps the current account selected
        /// when it still exists. The SelectionChanged handler is detached during the rebuild, so
        /// clearing and reselecting do not reset the grid. When the account survives, the loaded
        /// rows stay; when it does not, the grid is reset here by hand.
        /// </summary>
        private void OnAccountUpdate()
        {
            try
            {
                comboBox_account.SelectionChanged -= comboBox_account_SelectionChanged;
                int iPos = -1;
                // Clearing also drops the old selection; with the handler detached this leaves
                // m_broker_acc as it was, which the match below relies on.
                comboBox_account.Items.Clear();
                foreach (string sBrokerAcc in Common.accountMap.Keys)
                {
                    string sShowName = "";
                    // Display name precedence: first a name from
                    // ToggleButtons.dict_brokerAcc_showName, then the whole Account when it starts
                    // with one of the two prefixes below, and otherwise the second '-'-separated
                    // part. An Account of "A-B" or "A-B-C" shows "B"; one with no '-' shows in
                    // full.
                    if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(sBrokerAcc))
                    {
                        sShowName = ToggleButtons.dict_brokerAcc_showName[sBrokerAcc];
                    }
                    else if (Common.accountMap[sBrokerAcc].Account.StartsWith("1998_") || Common.accountMap[sBrokerAcc].Account.StartsWith("1999_"))
                    {
                        sShowName = Common.accountMap[sBrokerAcc].Account;
                    }
                    else
                    {
                        string[] accountInfo = Common.accountMap[sBrokerAcc].Account.Split('-');
                        if (accountInfo.Length > 1)
                        {
                            sShowName = accountInfo[1];
                        }
                        else
                        {
                            sShowName = Common.accountMap[sBrokerAcc].Account;
                        }
                    }
                    // Content is only the label. Tag keeps the accountMap key, which m_broker_acc
                    // and the queries use, so two accounts with the same label stay distinct.
                    System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
                    item.Content = sShowName;
                    item.Tag = sBrokerAcc;
                    comboBox_account.Items.Add(item);
                    // Remembers where the previously selected key landed; with no earlier
                    // selection m_broker_acc is empty and no item matches.
                    if (m_broker_acc == sBrokerAcc)
                    {
                        iPos = comboBox_account.Items.IndexOf(item);
                    }
                }
                // Reselecting the same key happens with the handler detached, so the current rows
                // and pending entries are kept.
                if (iPos >= 0)
                {
                    comboBox_account.SelectedIndex = iPos;
                }
                else
                {
                    // The previous account is gone, or none was chosen. This falls back to the
                    // first item, or to no account when the map is empty, and resets the grid and
                    // overlay here because the detached handler will not.
                    if (comboBox_account.Items.Count > 0)
                    {
                        comboBox_account.SelectedIndex = 0;
                        var item = (comboBox_account.Items[0] as System.Windows.Controls.ComboBoxItem);
                        m_broker_acc = item.Tag.ToString();
                    }
                    else
                    {
                        m_broker_acc = "";
                    }

                    myDataGrid.ItemsSource = null;
                    historyDatas = new ObservableCollection<CommonGenerayQueryData>();
                    border_loading.Visibility = Visibility.Collapsed;
                }
                // Reattached after the rebuild, so user changes again update m_broker_acc and
                // reset the grid.
                comboBox_account.SelectionChanged += comboBox_account_SelectionChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts a fresh query. It resets the grid and both pending dictionaries, shows the
        /// loading overlay and sends one history request per sub-account of the selected account.
        /// Results arrive later as messages; OnFrameworkMessageEx passes each file to
        /// ShowDataFromFile, and the overlay is hidden there or by the error path.
        /// </summary>
        private void btn_query_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The reset comes before the account check, so pressing query with no account
                // still empties the grid and drops every pending entry.
                myDataGrid.ItemsSource = null;
                historyDatas = new ObservableCollection<CommonGenerayQueryData>();
                dict_query_file_order.Clear();
                dict_query_file_filled.Clear();
                if (m_broker_acc == "")
                {
                    return;
                }
                // Shown before the requests go out; the first handled result file or error message
                // hides it again, even if other sub-accounts are still pending.
                border_loading.Visibility = Visibility.Visible;

                String xamlPath = Prop.AppDictionariesRPath;
                // The GIF is loaded through a pack URI relative to the application's site of
                // origin, under the app's relative dictionaries path.
                image_loading.GifSource = "pack://siteoforigin:,,,/" + xamlPath + "Images/loading.gif";

                // One request goes out per entry in this list; an empty list sends nothing.
                List<string> subAccLists = Common.GetSubBrokerAccountList(m_broker_acc);

                // SelectedDate is nullable. With no date picked, Value throws before any request
                // is sent, and the catch below logs it. Both dates use yyyyMMdd, the form used in
                // both the request parameter and the pending key.
                string startDate = datePicker_start.SelectedDate.Value.ToString("yyyyMMdd");
                string endDate = datePicker_end.SelectedDate.Value.ToString("yyyyMMdd");

                foreach (String subAcc in subAccLists)
                {
                    // Pending key of the form subAcc_yyyyMMdd_yyyyMMdd. ShowDataFromFile rebuilds
                    // exactly this string from the result file name, so the two formats must stay
                    // in step.
                    string queryFileName = subAcc + "_" + startDate + "_" + endDate;
                    // Only types 1 and 2 send a request. The key is stored before GeneralQuery is
                    // called, so a result delivered during or after the call already finds it
                    // pending. A sub-account listed twice writes the same key twice.
                    if (m_type == 1)
                    {
                        // The date range goes to the API as START_DATE and END_DATE query-string
                        // pairs; apart from the query name, both types pass the same GeneralQuery
                        // arguments.
                        String param = "START_DATE=" + startDate + "&END_DATE=" + endDate;
                        int iQueryMode = 1;
                        dict_query_file_order[queryFileName] = subAcc;
                        ToggleButtons.TradeAPI.GeneralQuery(iQueryMode, "QueryHistoryOrder", param, 1, subAcc);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "TradeAPI.GeneralQuery QueryHistoryOrder " + subAcc + " param=" + param);
                    }
                    else if (m_type == 2)
                    {
                        String param = "START_DATE=" + startDate + "&END_DATE=" + endDate;
                        int iQueryMode = 1;
                        dict_query_file_filled[queryFileName] = subAcc;
                        ToggleButtons.TradeAPI.GeneralQuery(iQueryMode, "QueryHistoryFilled", param, 1, subAcc);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "TradeAPI.GeneralQuery QueryHistoryFilled " + subAcc + " param=" + param);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Switches to the newly selected account and empties the grid without querying; the user
        /// must press query again. The pending dictionaries are kept, but ShowDataFromFile also
        /// checks the sub-account against the new account, so late files for the old account are
        /// ignored unless the new account lists the same sub-account.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection, as when the items are cleared while the handler is attached,
                // means no account.
                if (comboBox_account.SelectedItem == null)
                {
                    m_broker_acc = "";
                }
                else
                {
                    System.Windows.Controls.ComboBoxItem item = (comboBox_account.SelectedItem as System.Windows.Controls.ComboBoxItem);
                    m_broker_acc = item.Tag.ToString();
                }
                myDataGrid.ItemsSource = null;
                historyDatas = new ObservableCollection<CommonGenerayQueryData>();
                // Hiding the overlay here means that switching accounts during a running query
                // leaves no spinner, even though its replies may still arrive.
                border_loading.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads one result file named in a message and appends its rows to historyDatas. The file
        /// is accepted only if its name decodes to a sub-account of the current account and to a
        /// still-pending key of this control's type. Header lines rename and show grid columns, and
        /// data lines become fifty-cell rows. Unless an exception is thrown, the loading overlay is
        /// hidden at the end whatever the outcome.
        /// </summary>
        private void ShowDataFromFile(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    FileInfo fileInfo = new FileInfo(file);
                    // Name without its extension: for a path ending in Q_ACC_S_E.txt this gives
                    // Q_ACC_S_E. Replace removes every occurrence of the extension text, not only
                    // the trailing one.
                    String filename = fileInfo.Name.Replace(fileInfo.Extension, "");
                    // The name needs at least four '_' parts: a leading part, the sub-account, and
                    // the two dates as the last two parts. A name with fewer parts is skipped.
                    string[] filenameArr = filename.Split('_');
                    if (filenameArr.Length >= 4)
                    {
                        string startDate = filenameArr[filenameArr.Length - 2];
                        string endDate = filenameArr[filenameArr.Length - 1];
                        // The sub-account is what remains after the leading part and the two date
                        // parts are removed, so it may itself contain '_'. Q_A_B_S_E splits into
                        // five parts, keeps S and E as the dates and yields A_B.
                        string subAcc = filename.Replace(filenameArr[0] + "_", "").Replace("_" + startDate, "").Replace("_" + endDate, "");
                        List<string> subAccLists = Common.GetSubBrokerAccountList(m_broker_acc);
                        // Picks the pending set for this control's type; keys for the other type
                        // are never in it, so a file of the other type is ignored.
                        Dictionary<string, string> dict_query = (m_type == 1) ? dict_query_file_order : dict_query_file_filled;
                        // Both checks must pass: the sub-account must belong to the account
                        // selected now, and the key must still be pending. A file for another
                        // account, for an older query or one already read falls through, and only
                        // the overlay is hidden.
                        if (subAccLists.Contains(subAcc) && dict_query.ContainsKey(subAcc + "_" + startDate + "_" + endDate))
                        {
                            string queryFileName = subAcc + "_" + startDate + "_" + endDate;
                            // The key is removed before reading, so a repeated message for the
                            // same file is ignored, even if reading this one fails part way.
                            dict_query.Remove(queryFileName);

                            // Field count of the last data line read. It is used after the loop to
                            // decide which columns stay visible; 0 means no data line was seen.
                            int count = 0;
                            String line;
                            using (StreamReader sr = new StreamReader(file))
                            {
                                while ((line = sr.ReadLine()) != null)
                                {
                                    // The "**" test must come first, because such lines also start
                                    // with '*'. Terminator lines are skipped without ending the
                                    // loop, so any lines after them are still read.
                                    if (line.StartsWith("**"))
                                    {
                                        //終止行
                                    }
                                    else if (line.StartsWith("*"))
                                    {
                                        //標題行
                                        string[] titleArr = line.Substring(1).Split(',');
                                        // Title i names column i and gets Auto width to fit its
                                        // content. A header with more titles than the grid has
                                        // columns throws, and the catch logs it before any rows
                                        // are bound.
                                        for (int i = 0; i < titleArr.Length; i++)
                                        {
                                            string title = titleArr[i];
                                            myDataGrid.Columns[i].Header = title;
                                            myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                            myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                                        }

                                        // Columns from the title count up to, but not including,
                                        // the last grid column are collapsed to width 0; the last
                                        // column is never touched by this loop. The visibility
                                        // pass after the file is read can show them again.
                                        for (int i = titleArr.Length; i < myDataGrid.Columns.Count - 1; i++)
                                        {
                                            myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                                            myDataGrid.Columns[i].Width = new DataGridLength(0);
                                        }
                                    }
                                    else
                                    {
                                        //資料行
                                        string[] arrData = line.Split(',');
                                        // Lines are split on every comma with no quote handling,
                                        // so a value holding a comma spans two cells. An empty
                                        // line still yields one empty field, which gives a blank
                                        // row and a count of 1.
                                        count = arrData.Length;
                                        // Each rN takes field N-1, or stays empty when the line is
                                        // shorter, so a row always has fifty cells. Fields past
                                        // the fiftieth are dropped, though count still includes
                                        // them.
                                        string r1 = "";
                                        if (arrData.Length >= 1)
                                        {
                                            r1 = arrData[0];
                                        }
                                        string r2 = "";
                                        if (arrData.Length >= 2)
                                        {
                                            r2 = arrData[1];
                                        }
                                        string r3 = "";
                                        if (arrData.Length >= 3)
                                        {
                                            r3 = arrData[2];
                                        }
                                        string r4 = "";
                                        if (arrData.Length >= 4)
                                        {
                                            r4 = arrData[3];
                                        }
                                        string r5 = "";
                                        if (arrData.Length >= 5)
                                        {
                                            r5 = arrData[4];
                                        }
                                        string r6 = "";
                                        if (arrData.Length >= 6)
                                        {
                                            r6 = arrData[5];
                                        }
                                        string r7 = "";
                                        if (arrData.Length >= 7)
                                        {
                                            r7 = arrData[6];
                                        }
                                        string r8 = "";
                                        if (arrData.Length >= 8)
                                        {
                                            r8 = arrData[7];
                                        }
                                        string r9 = "";
                                        if (arrData.Length >= 9)
                                        {
                                            r9 = arrData[8];
                                        }
                                        string r10 = "";
                                        if (arrData.Length >= 10)
                                        {
                                            r10 = arrData[9];
                                        }

                                        // Fields 11 to 20 follow the same rule; a line of ten
                                        // fields leaves all of these empty, and their cells show
                                        // blank.
                                        string r11 = "";
                                        if (arrData.Length >= 11)
                                        {
                                            r11 = arrData[10];
                                        }
                                        string r12 = "";
                                        if (arrData.Length >= 12)
                                        {
                                            r12 = arrData[11];
                                        }
                                        string r13 = "";
                                        if (arrData.Length >= 13)
                                        {
                                            r13 = arrData[12];
                                        }
                                        string r14 = "";
                                        if (arrData.Length >= 14)
                                        {
                                            r14 = arrData[13];
                                        }
                                        string r15 = "";
                                        if (arrData.Length >= 15)
                                        {
                                            r15 = arrData[14];
                                        }
                                        string r16 = "";
                                        if (arrData.Length >= 16)
                                        {
                                            r16 = arrData[15];
                                        }
                                        string r17 = "";
                                        if (arrData.Length >= 17)
                                        {
                                            r17 = arrData[16];
                                        }
                                        string r18 = "";
                                        if (arrData.Length >= 18)
                                        {
                                            r18 = arrData[17];
                                        }
                                        string r19 = "";
                                        if (arrData.Length >= 19)
                                        {
                                            r19 = arrData[18];
                                        }
                                        string r20 = "";
                                        if (arrData.Length >= 20)
                                        {
                                            r20 = arrData[19];
                                        }

                                        string r21 = "";
                                        if (arrData.Length >= 21)
                                        {
                                            r21 = arrData[20];
                                        }
                                        string r22 = "";
                                        if (arrData.Length >= 22)
                                        {
                                            r22 = arrData[21];
                                        }
                                        string r23 = "";
                                        if (arrData.Length >= 23)
                                        {
                                            r23 = arrData[22];
                                        }
                                        string r24 = "";
                                        if (arrData.Length >= 24)
                                        {
                                            r24 = arrData[23];
                                        }
                                        string r25 = "";
                                        if (arrData.Length >= 25)
                                        {
                                            r25 = arrData[24];
                                        }
                                        string r26 = "";
                                        if (arrData.Length >= 26)
                                        {
                                            r26 = arrData[25];
                                        }
                                        string r27 = "";
                                        if (arrData.Length >= 27)
                                        {
                                            r27 = arrData[26];
                                        }
                                        string r28 = "";
                                        if (arrData.Length >= 28)
                                        {
                                            r28 = arrData[27];
                                        }
                                        string r29 = "";
                                        if (arrData.Length >= 29)
                                        {
                                            r29 = arrData[28];
                                        }
                                        string r30 = "";
                                        if (arrData.Length >= 30)
                                        {
                                            r30 = arrData[29];
                                        }

                                        string r31 = "";
                                        if (arrData.Length >= 31)
                                        {
                                            r31 = arrData[30];
                                        }
                                        string r32 = "";
                                        if (arrData.Length >= 32)
                                        {
                                            r32 = arrData[31];
                                        }
                                        string r33 = "";
                                        if (arrData.Length >= 33)
                                        {
                                            r33 = arrData[32];
                                        }
                                        string r34 = "";
                                        if (arrData.Length >= 34)
                                        {
                                            r34 = arrData[33];
                                        }
                                        string r35 = "";
                                        if (arrData.Length >= 35)
                                        {
                                            r35 = arrData[34];
                                        }
                                        string r36 = "";
                                        if (arrData.Length >= 36)
                                        {
                                            r36 = arrData[35];
                                        }
                                        string r37 = "";
                                        if (arrData.Length >= 37)
                                        {
                                            r37 = arrData[36];
                                        }
                                        string r38 = "";
                                        if (arrData.Length >= 38)
                                        {
                                            r38 = arrData[37];
                                        }
                                        string r39 = "";
                                        if (arrData.Length >= 39)
                                        {
                                            r39 = arrData[38];
                                        }
                                        string r40 = "";
                                        if (arrData.Length >= 40)
                                        {
                                            r40 = arrData[39];
                                        }

                                        // Fields 41 to 50 are the last ones kept; a fifty-first
                                        // field and beyond never reach a row.
                                        string r41 = "";
                                        if (arrData.Length >= 41)
                                        {
                                            r41 = arrData[40];
                                        }
                                        string r42 = "";
                                        if (arrData.Length >= 42)
                                        {
                                            r42 = arrData[41];
                                        }
                                        string r43 = "";
                                        if (arrData.Length >= 43)
                                        {
                                            r43 = arrData[42];
                                        }
                                        string r44 = "";
                                        if (arrData.Length >= 44)
                                        {
                                            r44 = arrData[43];
                                        }
                                        string r45 = "";
                                        if (arrData.Length >= 45)
                                        {
                                            r45 = arrData[44];
                                        }
                                        string r46 = "";
                                        if (arrData.Length >= 46)
                                        {
                                            r46 = arrData[45];
                                        }
                                        string r47 = "";
                                        if (arrData.Length >= 47)
                                        {
                                            r47 = arrData[46];
                                        }
                                        string r48 = "";
                                        if (arrData.Length >= 48)
                                        {
                                            r48 = arrData[47];
                                        }
                                        string r49 = "";
                                        if (arrData.Length >= 49)
                                        {
                                            r49 = arrData[48];
                                        }
                                        string r50 = "";
                                        if (arrData.Length >= 50)
                                        {
                                            r50 = arrData[49];
                                        }

                                        // Fetched once per data line. If the resource is missing
                                        // or is not a Style, this is null, and the columns marked
                                        // below then get no cell style.
                                        Style rightBorderStyle = Func.GetResource("RightAlignedCellStyle") as System.Windows.Style;

                                        // A field counts as a decimal when it has a '.' after its
                                        // first character and ends in "00": "12.500" and "1.00"
                                        // qualify, while "12.5", ".500" and "100" do not. A
                                        // qualifying value that parses goes through
                                        // Common.Normalize; one that does not, such as "1.2.00",
                                        // keeps its text. Either way column 0 gets the
                                        // right-aligned style.
                                        if (r1.IndexOf('.') > 0 && r1.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r1, out dTemp))
                                            {
                                                r1 = Common.Normalize(dTemp).ToString();
                                            }
                                            // The style stays on the column for later rows and
                                            // later files, since nothing here resets CellStyle.
                                            myDataGrid.Columns[0].CellStyle = rightBorderStyle;
                                        }
                                        // Fields 2 to 50 repeat the same test, with each rN
                                        // styling column N-1.
                                        if (r2.IndexOf('.') > 0 && r2.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r2, out dTemp))
                                            {
                                                r2 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[1].CellStyle = rightBorderStyle;
                                        }
                                        if (r3.IndexOf('.') > 0 && r3.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r3, out dTemp))
                                            {
                                                r3 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[2].CellStyle = rightBorderStyle;
                                        }
                                        if (r4.IndexOf('.') > 0 && r4.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r4, out dTemp))
                                            {
                                                r4 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[3].CellStyle = rightBorderStyle;
                                        }
                                        if (r5.IndexOf('.') > 0 && r5.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r5, out dTemp))
                                            {
                                                r5 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[4].CellStyle = rightBorderStyle;
                                        }
                                        if (r6.IndexOf('.') > 0 && r6.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r6, out dTemp))
                                            {
                                                r6 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[5].CellStyle = rightBorderStyle;
                                        }
                                        if (r7.IndexOf('.') > 0 && r7.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r7, out dTemp))
                                            {
                                                r7 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[6].CellStyle = rightBorderStyle;
                                        }
                                        if (r8.IndexOf('.') > 0 && r8.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r8, out dTemp))
                                            {
                                                r8 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[7].CellStyle = rightBorderStyle;
                                        }
                                        if (r9.IndexOf('.') > 0 && r9.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r9, out dTemp))
                                            {
                                                r9 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[8].CellStyle = rightBorderStyle;
                                        }
                                        if (r10.IndexOf('.') > 0 && r10.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r10, out dTemp))
                                            {
                                                r10 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[9].CellStyle = rightBorderStyle;
                                        }

                                        // r11 to r20 style columns 10 to 19 under the same decimal
                                        // test.
                                        if (r11.IndexOf('.') > 0 && r11.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r11, out dTemp))
                                            {
                                                r11 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[10].CellStyle = rightBorderStyle;
                                        }
                                        if (r12.IndexOf('.') > 0 && r12.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r12, out dTemp))
                                            {
                                                r12 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[11].CellStyle = rightBorderStyle;
                                        }
                                        if (r13.IndexOf('.') > 0 && r13.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r13, out dTemp))
                                            {
                                                r13 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[12].CellStyle = rightBorderStyle;
                                        }
                                        if (r14.IndexOf('.') > 0 && r14.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r14, out dTemp))
                                            {
                                                r14 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[13].CellStyle = rightBorderStyle;
                                        }
                                        if (r15.IndexOf('.') > 0 && r15.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r15, out dTemp))
                                            {
                                                r15 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[14].CellStyle = rightBorderStyle;
                                        }
                                        if (r16.IndexOf('.') > 0 && r16.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r16, out dTemp))
                                            {
                                                r16 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[15].CellStyle = rightBorderStyle;
                                        }
                                        if (r17.IndexOf('.') > 0 && r17.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r17, out dTemp))
                                            {
                                                r17 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[16].CellStyle = rightBorderStyle;
                                        }
                                        if (r18.IndexOf('.') > 0 && r18.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r18, out dTemp))
                                            {
                                                r18 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[17].CellStyle = rightBorderStyle;
                                        }
                                        if (r19.IndexOf('.') > 0 && r19.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r19, out dTemp))
                                            {
                                                r19 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[18].CellStyle = rightBorderStyle;
                                        }
                                        if (r20.IndexOf('.') > 0 && r20.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r20, out dTemp))
                                            {
                                                r20 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[19].CellStyle = rightBorderStyle;
                                        }

                                        if (r21.IndexOf('.') > 0 && r21.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r21, out dTemp))
                                            {
                                                r21 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[20].CellStyle = rightBorderStyle;
                                        }
                                        if (r22.IndexOf('.') > 0 && r22.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r22, out dTemp))
                                            {
                                                r22 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[21].CellStyle = rightBorderStyle;
                                        }
                                        if (r23.IndexOf('.') > 0 && r23.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r23, out dTemp))
                                            {
                                                r23 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[22].CellStyle = rightBorderStyle;
                                        }
                                        if (r24.IndexOf('.') > 0 && r24.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r24, out dTemp))
                                            {
                                                r24 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[23].CellStyle = rightBorderStyle;
                                        }
                                        if (r25.IndexOf('.') > 0 && r25.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r25, out dTemp))
                                            {
                                                r25 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[24].CellStyle = rightBorderStyle;
                                        }
                                        if (r26.IndexOf('.') > 0 && r26.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r26, out dTemp))
                                            {
                                                r26 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[25].CellStyle = rightBorderStyle;
                                        }
                                        if (r27.IndexOf('.') > 0 && r27.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r27, out dTemp))
                                            {
                                                r27 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[26].CellStyle = rightBorderStyle;
                                        }
                                        if (r28.IndexOf('.') > 0 && r28.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r28, out dTemp))
                                            {
                                                r28 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[27].CellStyle = rightBorderStyle;
                                        }
                                        if (r29.IndexOf('.') > 0 && r29.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r29, out dTemp))
                                            {
                                                r29 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[28].CellStyle = rightBorderStyle;
                                        }
                                        if (r30.IndexOf('.') > 0 && r30.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r30, out dTemp))
                                            {
                                                r30 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[29].CellStyle = rightBorderStyle;
                                        }

                                        if (r31.IndexOf('.') > 0 && r31.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r31, out dTemp))
                                            {
                                                r31 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[30].CellStyle = rightBorderStyle;
                                        }
                                        if (r32.IndexOf('.') > 0 && r32.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r32, out dTemp))
                                            {
                                                r32 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[31].CellStyle = rightBorderStyle;
                                        }
                                        if (r33.IndexOf('.') > 0 && r33.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r33, out dTemp))
                                            {
                                                r33 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[32].CellStyle = rightBorderStyle;
                                        }
                                        if (r34.IndexOf('.') > 0 && r34.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r34, out dTemp))
                                            {
                                                r34 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[33].CellStyle = rightBorderStyle;
                                        }
                                        if (r35.IndexOf('.') > 0 && r35.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r35, out dTemp))
                                            {
                                                r35 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[34].CellStyle = rightBorderStyle;
                                        }
                                        if (r36.IndexOf('.') > 0 && r36.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r36, out dTemp))
                                            {
                                                r36 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[35].CellStyle = rightBorderStyle;
                                        }
                                        if (r37.IndexOf('.') > 0 && r37.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r37, out dTemp))
                                            {
                                                r37 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[36].CellStyle = rightBorderStyle;
                                        }
                                        if (r38.IndexOf('.') > 0 && r38.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r38, out dTemp))
                                            {
                                                r38 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[37].CellStyle = rightBorderStyle;
                                        }
                                        if (r39.IndexOf('.') > 0 && r39.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r39, out dTemp))
                                            {
                                                r39 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[38].CellStyle = rightBorderStyle;
                                        }
                                        if (r40.IndexOf('.') > 0 && r40.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r40, out dTemp))
                                            {
                                                r40 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[39].CellStyle = rightBorderStyle;
                                        }

                                        // The last block, r41 to r50, styles columns 40 to 49; no
                                        // field beyond the fiftieth can style a column.
                                        if (r41.IndexOf('.') > 0 && r41.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r41, out dTemp))
                                            {
                                                r41 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[40].CellStyle = rightBorderStyle;
                                        }
                                        if (r42.IndexOf('.') > 0 && r42.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r42, out dTemp))
                                            {
                                                r42 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[41].CellStyle = rightBorderStyle;
                                        }
                                        if (r43.IndexOf('.') > 0 && r43.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r43, out dTemp))
                                            {
                                                r43 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[42].CellStyle = rightBorderStyle;
                                        }
                                        if (r44.IndexOf('.') > 0 && r44.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r44, out dTemp))
                                            {
                                                r44 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[43].CellStyle = rightBorderStyle;
                                        }
                                        if (r45.IndexOf('.') > 0 && r45.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r45, out dTemp))
                                            {
                                                r45 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[44].CellStyle = rightBorderStyle;
                                        }
                                        if (r46.IndexOf('.') > 0 && r46.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r46, out dTemp))
                                            {
                                                r46 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[45].CellStyle = rightBorderStyle;
                                        }
                                        if (r47.IndexOf('.') > 0 && r47.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r47, out dTemp))
                                            {
                                                r47 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[46].CellStyle = rightBorderStyle;
                                        }
                                        if (r48.IndexOf('.') > 0 && r48.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r48, out dTemp))
                                            {
                                                r48 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[47].CellStyle = rightBorderStyle;
                                        }
                                        if (r49.IndexOf('.') > 0 && r49.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r49, out dTemp))
                                            {
                                                r49 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[48].CellStyle = rightBorderStyle;
                                        }
                                        if (r50.IndexOf('.') > 0 && r50.EndsWith("00"))
                                        {
                                            decimal dTemp = 0m;
                                            if (decimal.TryParse(r50, out dTemp))
                                            {
                                                r50 = Common.Normalize(dTemp).ToString();
                                            }
                                            myDataGrid.Columns[49].CellStyle = rightBorderStyle;
                                        }

                                        // The first constructor argument is always null here. The
                                        // fifty cells r1 to r50 fill Col0 to Col49, the paths
                                        // the XAML's columns bind.
                                        historyDatas.Add(new CommonGenerayQueryData(null, r1, r2, r3, r4, r5, r6, r7, r8, r9, r10,
                                                                                     r11, r12, r13, r14, r15, r16, r17, r18, r19, r20,
                                                                                     r21, r22, r23, r24, r25, r26, r27, r28, r29, r30,
                                                                                     r31, r32, r33, r34, r35, r36, r37, r38, r39, r40,
                                                                                     r41, r42, r43, r44, r45, r46, r47, r48, r49, r50));                                 
                                    }
                                }
                            }
                            // Runs after the whole file is read and overrides the header loop. A
                            // file with no data lines leaves count at 0, and the columns are then
                            // left as they were.
                            for (int i = 0; count > 0 && i < myDataGrid.Columns.Count; i++)
                            {
                                if (i < count)
                                {
                                    myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                                }
                            }

                            // The collection is bound only when the grid is unbound. The first
                            // accepted file after a reset binds the fresh collection, and files
                            // for further sub-accounts just append to it, which the
                            // ObservableCollection reports to the grid.
                            if (myDataGrid.ItemsSource == null)
                            {
                                myDataGrid.ItemsSource = historyDatas;
                            }
                            // Headers are made visible once any row exists; nothing in this
                            // control hides them again.
                            if (historyDatas.Count > 0)
                            {
                                this.myDataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
                            }

                            // Scrolls back to the top after loading. This relies on the grid's
                            // template having a Decorator as its first visual child with a
                            // ScrollViewer inside; if the template has not been applied, GetChild
                            // throws and the catch logs it.
                            var border = System.Windows.Media.VisualTreeHelper.GetChild(myDataGrid, 0) as System.Windows.Controls.Decorator;
                            if (border != null)
                            {
                                var scroll = border.Child as System.Windows.Controls.ScrollViewer;
                                scroll.ScrollToTop();
                            }
                        }
                    }
                }
                // Runs after every call that gets this far, whether the file was read, ignored or
                // missing.
                border_loading.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Receives the subscribed framework messages and dispatches on the group name. Result
        /// groups pass a file path to ShowDataFromFile, and error groups pass text to
        /// ShowQueryFaileMessageWindow. The account group rebuilds the combo, and the size group
        /// resizes the grid. All six names are matched regardless of m_type; which ones arrive
        /// depends on the subscriptions made in the constructor and in UserControl_Loaded.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OrderManager_QueryHistoryOrder" || Group.ToString() == "OrderManager_QueryHistoryFilled")
                {
                    // A null payload is ignored and leaves the loading overlay as it was.
                    if (MsgData != null)
                    {
                        string sFile = MsgData.ToString();
                        ShowDataFromFile(sFile);
                    }
                }
                else if (Group.ToString() == "OrderManager_QueryHistoryOrder_Error" || Group.ToString() == "OrderManager_QueryHistoryFilled_Error")
                {
                    if (MsgData != null)
                    {
                        // The error text is upper-cased and every "ERROR:" is removed, leaving the
                        // code to compare: "error:-300" becomes "-300", but "Error: -300" becomes
                        // " -300", which matches no code.
                        string sErrorMsg = MsgData.ToString().ToUpper().Replace("ERROR:", "");                        
                        ShowQueryFaileMessageWindow(sErrorMsg);
                    }
                }
                else if (Group.ToString() == "OrderManager_OnAccountUpdate")
                {
                    OnAccountUpdate();
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // The payload is "fontSize|rowHeight", so "16|36" sets FontSize 16 and
                    // RowHeight 36. A null payload or a non-numeric size throws and is logged. A
                    // missing second part throws after FontSize is already set, and the columns
                    // are then not remeasured.
                    string[] argList = MsgData.ToString().Split('|');
                    myDataGrid.FontSize = Convert.ToInt32(argList[0]);
                    myDataGrid.RowHeight = Convert.ToInt32(argList[1]);

                    // Column widths are refreshed later, at ApplicationIdle, after the new font
                    // and row height have been laid out. Setting each width to 0 and then back to
                    // Auto forces a remeasure, because assigning Auto to a column that is already
                    // Auto changes nothing. Collapsed columns also get Auto width but stay
                    // collapsed.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new ThreadStart(delegate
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
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Turns an error code into a modal dialog on the UI thread and hides the loading overlay.
        /// Only "-300", "-400" and "0" map to dialog resources; any other code is just logged, and
        /// the overlay is hidden without a dialog. The work is queued through the Dispatcher, so it
        /// runs after the message handler has returned.
        /// </summary>
        private void ShowQueryFaileMessageWindow(string msg_type)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ShowQueryFaileMessageWindow] msg_type=" + msg_type);

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    int iResId = -1;
                    if (msg_type == "-300")
                    {
                        iResId = 14;
                    }
                    else if (msg_type == "-400")
                    {
                        iResId = 15;
                    }
                    else if (msg_type == "0")
                    {
                        iResId = 16;
                    }

                    // -1 stays for any unknown code, so a dialog is created only for a matched
                    // one.
                    if (iResId > 0)
                    {
                        DialogWindow messageWindow = new DialogWindow(iResId, true, "", "");
                        // Owned by the main window, so the dialog stays above it while open.
                        messageWindow.Owner = Application.Current.MainWindow;

                        // Prefixes the dialog text with the account. A key with a '-' after its
                        // first character is split at the first '-', and the part before it is
                        // replaced by its name from Common.dict_broker_id_name: "B1-ACC9" with B1
                        // mapped to "Name" puts "Name-ACC9 " before the text. Without a mapping,
                        // or without such a '-', the whole key is used.
                        if (m_broker_acc != "")
                        {
                            string brokerId = "";
                            string account = "";

                            if (m_broker_acc.IndexOf('-') > 0)
                            {
                                int pos = m_broker_acc.IndexOf('-');
                                brokerId = m_broker_acc.Substring(0, pos);
                                account = m_broker_acc.Substring(pos + 1);
                                if (Common.dict_broker_id_name.ContainsKey(brokerId))
                                {
                                    brokerId = Common.dict_broker_id_name[brokerId];
                                    messageWindow.text1.Text = brokerId + "-" + account + " " + messageWindow.text1.Text;
                                }
                                else
                                {
                                    messageWindow.text1.Text = m_broker_acc + " " + messageWindow.text1.Text;
                                }
                            }
                            else
                            {
                                messageWindow.text1.Text = m_broker_acc + " " + messageWindow.text1.Text;
                            }
                        }

                        // ShowDialog blocks until the user closes the dialog, so the overlay below
                        // is hidden only after that.
                        messageWindow.ShowDialog();
                    }

                    border_loading.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Builds the grid's context menu with one entry, Column Setting, whose header comes from a
        /// resource with an English fallback. If building fails, the error is logged and the menu
        /// is returned as built so far, which may be empty.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            try
            {
                //欄位設定
                System.Windows.Controls.MenuItem item_setting = new MenuItem();
                item_setting.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                // Tag 2 is the action code that subitem_Click checks before opening the column
                // settings.
                item_setting.Tag = 2;
                item_setting.FontSize = 14;
                item_setting.Click += subitem_Click;
                {
                    System.Windows.Controls.Image icon = new System.Windows.Controls.Image();
                    // The icon is loaded from the absolute dictionaries path, unlike the loading
                    // GIF, which uses the relative one inside a pack URI.
                    icon.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    icon.Height = 16;
                    icon.Width = 16;
                    item_setting.Icon = icon;
                }
                contextMenu.Items.Add(item_setting);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return contextMenu;
        }

        /// <summary>
        /// Handles clicks on context menu entries by their integer Tag, and only 2 is acted on. A
        /// Tag that is not an integer makes int.Parse throw, and the catch logs it.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                int type = int.Parse(item.Tag.ToString());

                if (type == 2)
                {
                    // The mouse position relative to the item is converted to screen coordinates
                    // before being passed on.
                    System.Windows.Point mousePos = System.Windows.Input.Mouse.GetPosition(item);
                    System.Windows.Point screenPos = item.PointToScreen(mousePos);
                    ShowSettingWindow(screenPos);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the column settings for this control as a modal window centred on its owner,
        /// returning only when the window closes.
        /// </summary>
        private void ShowSettingWindow(System.Windows.Point point)
        {
            try
            {
                ColumnSettingWindow csettingWindow = new ColumnSettingWindow(this);
                csettingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                csettingWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }           
    }
}
