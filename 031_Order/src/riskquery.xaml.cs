/*
 * Lets the user pick a broker account and either a today mode or a date-range history mode. For
 * each sub-account it sends one QueryRiskToday or QueryRiskHistory general query through
 * ToggleButtons.TradeAPI, and it fills myDataGrid from the files that come back. Replies arrive
 * later as framework messages. OnFrameworkMessageEx passes a reply's file path to
 * ShowDataFromFile, which accepts the file only if btn_query_Click recorded that request in the
 * pending dictionary for the current mode. Error messages open a dialog, account-update messages
 * rebuild the account combo box, and size-change messages restyle the grid. The handlers share
 * m_type, m_broker_acc, riskDatas and the two pending dictionaries, so a reset in one handler
 * changes what the others accept or show.
 */
namespace Order {
    using CommonControl;
    using I4Framework;
    using TCoreAPI;
    using static I4Framework.Define;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    public partial class RiskQuery : UserControl {

        /// <summary>
        /// Chooses which query btn_query_Click sends and which pending dictionary ShowDataFromFile
        /// checks. RadioButton_Click sets it from a radio button's Tag. A value other than 1 or 2
        /// shows the date pickers but makes the query loop send nothing.
        /// </summary>
        private int m_type = 1; //1 當日 2.歷史
        /// <summary>
        /// Key of the account chosen in comboBox_account, taken from the item's Tag, which holds a
        /// key of Common.accountMap. An empty string means no account, and btn_query_Click then
        /// returns before sending anything. ShowDataFromFile also uses this key to get the
        /// sub-accounts a reply file may belong to.
        /// </summary>
        private string m_broker_acc = "";

        /// <summary>
        /// Rows bound to myDataGrid. To reset, the code replaces the collection with a new one and
        /// sets ItemsSource to null rather than clearing it. The first accepted reply afterwards
        /// binds the fresh collection, and replies for further sub-accounts append to that same
        /// collection.
        /// </summary>
        ObservableCollection<CommonGenerayQueryData> riskDatas = new ObservableCollection<CommonGenerayQueryData>(); //交易資料

        /// <summary>
        /// Pending today-mode requests, keyed by sub-account. ShowDataFromFile removes a key when
        /// its file is accepted, so each request fills the grid at most once and a file nobody
        /// asked for is ignored.
        /// </summary>
        private Dictionary<string, string> dict_query_file_order = new Dictionary<string, string>();
        /// <summary>
        /// Pending history-mode requests, keyed by account_start_end with the dates as yyyyMMdd,
        /// and with the account as the value. It is cleared together with the today dictionary at
        /// the start of every query.
        /// </summary>
        private Dictionary<string, string> dict_query_file_filled = new Dictionary<string, string>();

        /// <summary>
        /// Sizes the grid from the application settings, gives the loading overlay a theme brush,
        /// subscribes to the account-update and size-change messages, and attaches the right-click
        /// menu. The reply and error messages are registered later, in UserControl_Loaded.
        /// </summary>
        public RiskQuery() {
            InitializeComponent();

            int fontsize = 14;
            int rowheight = 30;
            // TryParse writes 0 when the text is not a whole number, so a setting such as "abc"
            // leaves fontsize at 0 rather than the 14 set above. The checks below turn 0 or a
            // negative result back into 14 for the font size and 30 for the row height.
            int.TryParse((Func.GetAppCommonProperty("ColumnFontSize", "14").ToString()), out fontsize);
            int.TryParse((Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString()), out rowheight);
            if (fontsize <= 0)
                fontsize = 14;
            if (rowheight <= 0)
                rowheight = 30;
            myDataGrid.FontSize = fontsize;
            myDataGrid.RowHeight = rowheight;

            // In the Dark theme the loading overlay takes the MainPageBG brush. The as-cast gives
            // null when the returned resource is not a SolidColorBrush.
            if (Common.AppExtendedResources == "Dark") {
                border_loading.Background = Func.GetResource("MainPageBG", null) as SolidColorBrush;
            }
            // Both of these are registered at construction, so account and size changes reach
            // OnFrameworkMessageEx even before the control is first loaded.
            Func.RegisterMessage(this, "OrderManager_OnAccountUpdate");
            Func.RegisterMessage(this, "OrderManager_SizeChange");
            myDataGrid.ContextMenu = CreateContentMenu();
        }

        /// <summary>
        /// Loaded can fire again whenever the control re-enters the visual tree, for example when
        /// its tab is shown again. This flag limits the setup below to the first time.
        /// </summary>
        bool isFirstLoad = true;
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            try {
                if (isFirstLoad) {
                    isFirstLoad = false;
                    // Formatting now as a date string and parsing it back gives today's date with
                    // no time part. Using it as DisplayDateEnd on both pickers keeps future days
                    // from being picked.
                    DateTime btn = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
                    datePicker_start.DisplayDateEnd = btn;
                    datePicker_end.DisplayDateEnd = btn;

                    // The default range runs from one month back to today. AddMonths clamps to the
                    // shorter month, so a 31st turns into the last day of the month before.
                    DateTime two = btn.AddMonths(-1);
                    datePicker_start.SelectedDate = two;
                    DateTime three = btn;
                    datePicker_end.SelectedDate = three;

                    // The date pickers only matter for history mode, so today mode hides them.
                    // btn_query_Click still reads their dates into the today request, so they must
                    // hold a date in either mode.
                    if (m_type == 1) { //當日
                        text1.Visibility = Visibility.Hidden;
                        text2.Visibility = Visibility.Hidden;
                        datePicker_start.Visibility = Visibility.Hidden;
                        datePicker_end.Visibility = Visibility.Hidden;
                    }
                    else {
                        text1.Visibility = Visibility.Visible;
                        text2.Visibility = Visibility.Visible;
                        datePicker_start.Visibility = Visibility.Visible;
                        datePicker_end.Visibility = Visibility.Visible;
                    }

                    // The reply and error messages are subscribed once, here. A reply only reaches
                    // ShowDataFromFile after the first load.
                    Func.RegisterMessage(this, "OrderManager_QueryRiskToday");
                    Func.RegisterMessage(this, "OrderManager_QueryRiskToday_Error");
                    Func.RegisterMessage(this, "OrderManager_QueryRiskHistory");
                    Func.RegisterMessage(this, "OrderManager_QueryRiskHistory_Error");

                    // When the app-wide permanent value EnableQueryRisk is "1" and the control's
                    // parent is a TabItem, that tab is made visible. Any other value leaves the
                    // tab's visibility as it was.
                    string str = Func.GetAppGlobalPermanentData("EnableQueryRisk", "0");
                    if (str == "1" && this.Parent != null) {
                        TabItem item = this.Parent as TabItem;
                        if (item != null)
                            item.Visibility = Visibility.Visible;
                    }
                    // Fills the account list for the first time. Later refills come from the
                    // OrderManager_OnAccountUpdate message.
                    OnAccountUpdate();
                }

            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //登入連線後，資料初始化
        private void OnAccountUpdate() {

            // Rebuilds comboBox_account from Common.accountMap. The current account stays
            // selected, with its rows, when it still exists; otherwise the selection falls back
            // and the grid is cleared.
            try {
                // The handler is detached while items are cleared and re-added. Otherwise Clear
                // and the SelectedIndex change would call comboBox_account_SelectionChanged, which
                // resets m_broker_acc and empties the grid. It is attached again at the end of the
                // try block.
                comboBox_account.SelectionChanged -= comboBox_account_SelectionChanged;

                int index = -1;
                comboBox_account.Items.Clear();
                // Each item shows a display name and keeps the account key in Tag. The name comes
                // from ToggleButtons.dict_brokerAcc_showName when it holds one. Otherwise accounts
                // starting with 1998_ or 1999_ show their whole text, and other accounts show the
                // second '-' piece, so "X-123-Y" shows "123". An account with no '-' shows in
                // full.
                foreach (string key in Common.accountMap.Keys) {
                    string showName = "";
                    if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(key)) {
                        showName = ToggleButtons.dict_brokerAcc_showName[key];
                    }
                    else {
                        if (Common.accountMap[key].Account.StartsWith("1998_") || Common.accountMap[key].Account.StartsWith("1999_")) {
                            showName = Common.accountMap[key].Account;
                        }
                        else {
                            string[] arrAccount = Common.accountMap[key].Account.Split('-');
                            if (arrAccount.Length > 1) {
                                showName = arrAccount[1];
                            }
                            else {
                                showName = Common.accountMap[key].Account;
                            }
                        }
                    }

                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = showName;
                    item.Tag = key;
                    comboBox_account.Items.Add(item);

                    // Records where the previously selected account landed, so it can be
                    // reselected without touching the grid.
                    if (m_broker_acc == key) {
                        index = comboBox_account.Items.IndexOf(item);
                    }
                }

                // The previous account is still present, so it is reselected and riskDatas and the
                // grid keep their rows. The handler is detached, so this selection triggers no
                // reset.
                if (index >= 0) {
                    comboBox_account.SelectedIndex = index;
                }
                else {
                    // The previous account is gone: the first account is chosen, or none when the
                    // map is empty, and the grid is cleared. Any rows already shown came from a
                    // different account.
                    if (comboBox_account.Items.Count > 0) {
                        comboBox_account.SelectedIndex = 0;

                        // Tag holds the accountMap key set when the item was built, and it becomes
                        // the current account.
                        ComboBoxItem item = comboBox_account.Items[0] as ComboBoxItem;
                        m_broker_acc = item.Tag.ToString();
                    }
                    else {
                        m_broker_acc = "";
                    }

                    myDataGrid.ItemsSource = null;
                    riskDatas = new ObservableCollection<CommonGenerayQueryData>();
                    // Any loading overlay from an earlier query is hidden along with the cleared
                    // grid.
                    border_loading.Visibility = System.Windows.Visibility.Hidden; //資料loading...
                }
                comboBox_account.SelectionChanged += comboBox_account_SelectionChanged;
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts a query. It clears the grid and both pending dictionaries, then sends one general
        /// query per sub-account of the selected account. Nothing comes back from this call itself;
        /// results arrive later as framework messages that reach ShowDataFromFile.
        /// </summary>
        private void btn_query_Click(object sender, RoutedEventArgs e) {
            try {
                // Because the dictionaries are cleared first, replies from an earlier query that
                // are still on their way find no pending entry and are dropped, unless the loop
                // below sends the same request again.
                myDataGrid.ItemsSource = null;
                riskDatas = new ObservableCollection<CommonGenerayQueryData>();
                dict_query_file_order.Clear();
                dict_query_file_filled.Clear();

                // With no account selected, nothing is sent and the loading overlay never appears.
                if (m_broker_acc == "") {
                    return;
                }
                // The overlay stays up until ShowDataFromFile handles a reply or
                // ShowQueryFaileMessageWindow handles an error.
                border_loading.Visibility = Visibility.Visible; //資料loading...

                string path = Prop.AppDictionariesRPath;
                // The loading animation is a GIF addressed with a pack siteoforigin URI, that is,
                // relative to the application's launch location, under Prop.AppDictionariesRPath.
                image_loading.GifSource = "pack://siteoforigin:,,,/" + path + "Images/loading.gif";

                // Common.GetSubBrokerAccountList supplies the accounts to query for the selected
                // key. ShowDataFromFile calls it again to check that a reply file belongs to one
                // of them.
                List<string> accList = Common.GetSubBrokerAccountList(m_broker_acc);

                // Both modes send the picker dates as yyyyMMdd. In today mode the pickers are
                // hidden but keep whatever was last chosen, by default the range set in
                // UserControl_Loaded.
                string start_date = datePicker_start.SelectedDate.Value.ToString("yyyyMMdd");
                string end_date = datePicker_end.SelectedDate.Value.ToString("yyyyMMdd");

                foreach (string tempAcc in accList) {
                    // This name is built in the same account-and-dates shape that ShowDataFromFile
                    // parses; only a reply still listed here (by account alone for today) is shown.
                    string tempFileName = tempAcc + "_" + start_date + "_" + end_date;
                    // Today mode records the bare sub-account as the pending key and sends
                    // QueryRiskToday.
                    if (m_type == 1) { //當日
                        string param = "START_DATE=" + start_date + "&END_DATE=" + end_date;
                        // Every request carries transaction id 1. This class matches replies by
                        // file name and account rather than by this id.
                        int txid = 1;
                        dict_query_file_order[tempAcc] = tempAcc;
                        ToggleButtons.TradeAPI.GeneralQuery(txid, "QueryRiskToday", param, 1, tempAcc);
                        Func.SystemLogger(LogStatus.INFO, this, "TradeAPI.GeneralQuery QueryRiskToday " + tempAcc + " param=" + param);
                    }
                    else if (m_type == 2) { //歷史
                        string param = "START_DATE=" + start_date + "&END_DATE=" + end_date;
                        int txid = 1;
                        dict_query_file_filled[tempFileName] = tempAcc;
                        ToggleButtons.TradeAPI.GeneralQuery(txid, "QueryRiskHistory", param, 1, tempAcc);
                        Func.SystemLogger(LogStatus.INFO, this, "TradeAPI.GeneralQuery QueryRiskHistory " + tempAcc + " param=" + param);
                    }
                }
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region OnFrameworkMessageEx (接收MessageServer傳送的Message)    
        /// <summary>
        /// A new selection becomes the current account and empties the grid; nothing is queried
        /// until the button is pressed. The pending dictionaries are kept, but ShowDataFromFile
        /// checks each reply against the new account's sub-accounts, so files for accounts outside
        /// that list are not shown.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                if (comboBox_account.SelectedItem == null) {
                    m_broker_acc = "";
                }
                else {
                    ComboBoxItem item = comboBox_account.SelectedItem as ComboBoxItem;
                    m_broker_acc = item.Tag.ToString();
                }

                myDataGrid.ItemsSource = null;
                riskDatas = new ObservableCollection<CommonGenerayQueryData>();
                border_loading.Visibility = System.Windows.Visibility.Hidden; //資料loading...
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //開啟檔案並且顯示在datagrid
        private void ShowDataFromFile(string file) {
            // Reads one reply file into riskDatas and shows it. This happens only when the file
            // name parses into an account and dates that match a pending request of the current
            // mode. The loading overlay is hidden at the end whether or not the file was used.
            try {
                // A path that does not exist is passed over; only the overlay is hidden.
                if (File.Exists(file)) {
                    FileInfo tInfo = new FileInfo(file);
                    // The name without its extension is split on '_' and needs at least four
                    // pieces: a first piece, the account, then the start and end dates as the last
                    // two. For "P_A1_S_E", tempRight is "E" and tempLeft is "S", and removing
                    // "P_", "_S" and "_E" leaves "A1".
                    string tempFileName = tInfo.Name.Replace(tInfo.Extension, "");
                    string[] arr = tempFileName.Split('_');
                    if (arr.Length >= 4) {
                        string tempRight = arr[arr.Length - 1];
                        string tempLeft = arr[arr.Length - 2];
                        string tempAcc = tempFileName.Replace(arr[0] + "_", "").Replace("_" + tempLeft, "").Replace("_" + tempRight, "");
                        // In today mode the account is everything after the first piece, so
                        // "P_A1_S_E" gives "A1_S_E". Only a sub-account whose key equals that
                        // remainder can match.
                        if (m_type == 1)
                            tempAcc = tempFileName.Replace(arr[0] + "_", "");
                        List<string> accList = Common.GetSubBrokerAccountList(m_broker_acc);
                        // Both conditions must hold: the account is one of the current
                        // sub-accounts, and Remove finds the pending entry, keyed by account in
                        // today mode or by account_start_end in history mode. Remove both tests
                        // and consumes the entry, so a second message for the same file is
                        // ignored. It is only reached when the first test passes.
                        if (accList.Contains(tempAcc) && (m_type == 1 ? dict_query_file_order.Remove(tempAcc)
                                : dict_query_file_filled.Remove(tempAcc + "_" + tempLeft + "_" + tempRight))) { //檔案是屬於當下登入帳號使用的
                            // Holds the field count of the last data row read. The loop after the
                            // file uses it to decide which columns stay visible.
                            int columnCount = 0;
                            using (StreamReader s = new StreamReader(file)) {
                                string line;
                                while ((line = s.ReadLine()) != null) {
                                    // This test comes before the single-star test because a "**"
                                    // line also starts with "*".
                                    if (line.StartsWith("**")) { //結束行
                                        continue;
                                    }
                                    else if (line.StartsWith("*")) { //標頭行
                                        // A header line's text after the star, split on commas,
                                        // names the columns from 0 upward and sizes them to their
                                        // content. A header with more names than the grid has
                                        // columns throws on the indexer, and the catch below logs
                                        // it.
                                        string[] header = line.Substring(1).Split(',');
                                        for (int i = 0; i < header.Length; i++) {
                                            string tHeaderText = header[i];
                                            myDataGrid.Columns[i].Header = tHeaderText;
                                            myDataGrid.Columns[i].Visibility = System.Windows.Visibility.Visible;
                                            myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                                        }
                                        // Columns past the header are hidden and given width 0.
                                        // The loop stops before the grid's final column and leaves
                                        // that one as it was.
                                        for (int i = header.Length; i < myDataGrid.Columns.Count - 1; i++) {
                                            myDataGrid.Columns[i].Visibility = System.Windows.Visibility.Hidden;
                                            myDataGrid.Columns[i].Width = new DataGridLength(0); //更改寬度
                                        }
                                    }
                                    else {
                                        // A data row is split on every comma; quotes get no
                                        // special treatment.
                                        string[] split = line.Split(',');
                                        columnCount = split.Length;
                                        // All fifty fields start empty, so a short row fills its
                                        // remaining cells with "". Fields beyond the fiftieth are
                                        // dropped.
                                        string rlts_1 = "", rlts_2 = "", rlts_3 = "", rlts_4 = "", rlts_5 = "", rlts_6 = "", rlts_7 = "", rlts_8 = "", rlts_9 = "", rlts_10 = ""
                                            , rlts_11 = "", rlts_12 = "", rlts_13 = "", rlts_14 = "", rlts_15 = "", rlts_16 = "", rlts_17 = "", rlts_18 = "", rlts_19 = "", rlts_20 = ""
                                            , rlts_21 = "", rlts_22 = "", rlts_23 = "", rlts_24 = "", rlts_25 = "", rlts_26 = "", rlts_27 = "", rlts_28 = "", rlts_29 = "", rlts_30 = ""
                                            , rlts_31 = "", rlts_32 = "", rlts_33 = "", rlts_34 = "", rlts_35 = "", rlts_36 = "", rlts_37 = "", rlts_38 = "", rlts_39 = "", rlts_40 = ""
                                            , rlts_41 = "", rlts_42 = "", rlts_43 = "", rlts_44 = "", rlts_45 = "", rlts_46 = "", rlts_47 = "", rlts_48 = "", rlts_49 = "", rlts_50 = "";
                                        // Each guard copies field n only when the row has more
                                        // than n-1 pieces. A row of 3 fields fills rlts_1 to
                                        // rlts_3 and leaves the other 47 empty.
                                        if (split.Length != 0) {
                                            rlts_1 = split[0];
                                        }
                                        if (split.Length > 1) {
                                            rlts_2 = split[1];
                                        }
                                        if (split.Length > 2) {
                                            rlts_3 = split[2];
                                        }
                                        if (split.Length > 3) {
                                            rlts_4 = split[3];
                                        }
                                        if (split.Length > 4) {
                                            rlts_5 = split[4];
                                        }
                                        if (split.Length > 5) {
                                            rlts_6 = split[5];
                                        }
                                        if (split.Length > 6) {
                                            rlts_7 = split[6];
                                        }
                                        if (split.Length > 7) {
                                            rlts_8 = split[7];
                                        }
                                        if (split.Length > 8) {
                                            rlts_9 = split[8];
                                        }
                                        if (split.Length > 9) {
                                            rlts_10 = split[9];
                                        }
                                        if (split.Length > 10) {
                                            rlts_11 = split[10];
                                        }
                                        if (split.Length > 11) {
                                            rlts_12 = split[11];
                                        }
                                        if (split.Length > 12) {
                                            rlts_13 = split[12];
                                        }
                                        if (split.Length > 13) {
                                            rlts_14 = split[13];
                                        }
                                        if (split.Length > 14) {
                                            rlts_15 = split[14];
                                        }
                                        if (split.Length > 15) {
                                            rlts_16 = split[15];
                                        }
                                        if (split.Length > 16) {
                                            rlts_17 = split[16];
                                        }
                                        if (split.Length > 17) {
                                            rlts_18 = split[17];
                                        }
                                        if (split.Length > 18) {
                                            rlts_19 = split[18];
                                        }
                                        if (split.Length > 19) {
                                            rlts_20 = split[19];
                                        }
                                        if (split.Length > 20) {
                                            rlts_21 = split[20];
                                        }
                                        if (split.Length > 21) {
                                            rlts_22 = split[21];
                                        }
                                        if (split.Length > 22) {
                                            rlts_23 = split[22];
                                        }
                                        if (split.Length > 23) {
                                            rlts_24 = split[23];
                                        }
                                        if (split.Length > 24) {
                                            rlts_25 = split[24];
                                        }
                                        if (split.Length > 25) {
                                            rlts_26 = split[25];
                                        }
                                        if (split.Length > 26) {
                                            rlts_27 = split[26];
                                        }
                                        if (split.Length > 27) {
                                            rlts_28 = split[27];
                                        }
                                        if (split.Length > 28) {
                                            rlts_29 = split[28];
                                        }
                                        if (split.Length > 29) {
                                            rlts_30 = split[29];
                                        }
                                        if (split.Length > 30) {
                                            rlts_31 = split[30];
                                        }
                                        if (split.Length > 31) {
                                            rlts_32 = split[31];
                                        }
                                        if (split.Length > 32) {
                                            rlts_33 = split[32];
                                        }
                                        if (split.Length > 33) {
                                            rlts_34 = split[33];
                                        }
                                        if (split.Length > 34) {
                                            rlts_35 = split[34];
                                        }
                                        if (split.Length > 35) {
                                            rlts_36 = split[35];
                                        }
                                        if (split.Length > 36) {
                                            rlts_37 = split[36];
                                        }
                                        if (split.Length > 37) {
                                            rlts_38 = split[37];
                                        }
                                        if (split.Length > 38) {
                                            rlts_39 = split[38];
                                        }
                                        if (split.Length > 39) {
                                            rlts_40 = split[39];
                                        }
                                        if (split.Length > 40) {
                                            rlts_41 = split[40];
                                        }
                                        if (split.Length > 41) {
                                            rlts_42 = split[41];
                                        }
                                        if (split.Length > 42) {
                                            rlts_43 = split[42];
                                        }
                                        if (split.Length > 43) {
                                            rlts_44 = split[43];
                                        }
                                        if (split.Length > 44) {
                                            rlts_45 = split[44];
                                        }
                                        if (split.Length > 45) {
                                            rlts_46 = split[45];
                                        }
                                        if (split.Length > 46) {
                                            rlts_47 = split[46];
                                        }
                                        if (split.Length > 47) {
                                            rlts_48 = split[47];
                                        }
                                        if (split.Length > 48) {
                                            rlts_49 = split[48];
                                        }
                                        // This is the last copy: the fiftieth field, at index 49.
                                        if (split.Length > 49) {
                                            rlts_50 = split[49];
                                        }

                                        // The style is looked up once per row and applied below to
                                        // each column that receives a reformatted number.
                                        var resouce = Func.GetResource("RightAlignedCellStyle", null) as Style;
                                        // A field is reformatted only when it has a '.' after its
                                        // first character and ends in "00". "12.500" and "12.00"
                                        // qualify. "12.5" and "12.50" do not, and neither does
                                        // ".00", whose dot sits at index 0. The parsed decimal
                                        // goes through Common.Normalize, and its string form
                                        // replaces the field.
                                        if (rlts_1.IndexOf('.') > 0 && (rlts_1.EndsWith("00"))) {
                                            decimal temp;
                                            // When the text does not parse as a decimal, as with
                                            // "1.2.00", the field stays as it was, but its column
                                            // still gets the right-aligned style.
                                            if (decimal.TryParse(rlts_1, out temp)) {
                                                rlts_1 = Common.Normalize(temp) + "";
                                            }
                                            // The style is set on the whole column, not on one
                                            // cell, and nothing in this control resets it. Once
                                            // any row matches, that column stays right-aligned for
                                            // later rows and later queries.
                                            myDataGrid.Columns[0].CellStyle = resouce;
                                        }
                                        // The same rule applies to the second field and column 1.
                                        // Each block that follows repeats it for field n and
                                        // column n-1.
                                        if (rlts_2.IndexOf('.') > 0 && (rlts_2.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_2, out temp)) {
                                                rlts_2 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[1].CellStyle = resouce;
                                        }
                                        if (rlts_3.IndexOf('.') > 0 && (rlts_3.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_3, out temp)) {
                                                rlts_3 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[2].CellStyle = resouce;
                                        }
                                        if (rlts_4.IndexOf('.') > 0 && (rlts_4.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_4, out temp)) {
                                                rlts_4 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[3].CellStyle = resouce;
                                        }
                                        if (rlts_5.IndexOf('.') > 0 && (rlts_5.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_5, out temp)) {
                                                rlts_5 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[4].CellStyle = resouce;
                                        }
                                        if (rlts_6.IndexOf('.') > 0 && (rlts_6.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_6, out temp)) {
                                                rlts_6 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[5].CellStyle = resouce;
                                        }
                                        if (rlts_7.IndexOf('.') > 0 && (rlts_7.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_7, out temp)) {
                                                rlts_7 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[6].CellStyle = resouce;
                                        }
                                        if (rlts_8.IndexOf('.') > 0 && (rlts_8.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_8, out temp)) {
                                                rlts_8 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[7].CellStyle = resouce;
                                        }
                                        if (rlts_9.IndexOf('.') > 0 && (rlts_9.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_9, out temp)) {
                                                rlts_9 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[8].CellStyle = resouce;
                                        }
                                        if (rlts_10.IndexOf('.') > 0 && (rlts_10.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_10, out temp)) {
                                                rlts_10 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[9].CellStyle = resouce;
                                        }
                                        if (rlts_11.IndexOf('.') > 0 && (rlts_11.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_11, out temp)) {
                                                rlts_11 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[10].CellStyle = resouce;
                                        }
                                        if (rlts_12.IndexOf('.') > 0 && (rlts_12.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_12, out temp)) {
                                                rlts_12 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[11].CellStyle = resouce;
                                        }
                                        if (rlts_13.IndexOf('.') > 0 && (rlts_13.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_13, out temp)) {
                                                rlts_13 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[12].CellStyle = resouce;
                                        }
                                        if (rlts_14.IndexOf('.') > 0 && (rlts_14.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_14, out temp)) {
                                                rlts_14 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[13].CellStyle = resouce;
                                        }
                                        if (rlts_15.IndexOf('.') > 0 && (rlts_15.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_15, out temp)) {
                                                rlts_15 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[14].CellStyle = resouce;
                                        }
                                        if (rlts_16.IndexOf('.') > 0 && (rlts_16.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_16, out temp)) {
                                                rlts_16 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[15].CellStyle = resouce;
                                        }
                                        if (rlts_17.IndexOf('.') > 0 && (rlts_17.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_17, out temp)) {
                                                rlts_17 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[16].CellStyle = resouce;
                                        }
                                        if (rlts_18.IndexOf('.') > 0 && (rlts_18.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_18, out temp)) {
                                                rlts_18 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[17].CellStyle = resouce;
                                        }
                                        if (rlts_19.IndexOf('.') > 0 && (rlts_19.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_19, out temp)) {
                                                rlts_19 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[18].CellStyle = resouce;
                                        }
                                        if (rlts_20.IndexOf('.') > 0 && (rlts_20.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_20, out temp)) {
                                                rlts_20 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[19].CellStyle = resouce;
                                        }
                                        if (rlts_21.IndexOf('.') > 0 && (rlts_21.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_21, out temp)) {
                                                rlts_21 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[20].CellStyle = resouce;
                                        }
                                        if (rlts_22.IndexOf('.') > 0 && (rlts_22.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_22, out temp)) {
                                                rlts_22 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[21].CellStyle = resouce;
                                        }
                                        if (rlts_23.IndexOf('.') > 0 && (rlts_23.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_23, out temp)) {
                                                rlts_23 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[22].CellStyle = resouce;
                                        }
                                        if (rlts_24.IndexOf('.') > 0 && (rlts_24.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_24, out temp)) {
                                                rlts_24 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[23].CellStyle = resouce;
                                        }
                                        if (rlts_25.IndexOf('.') > 0 && (rlts_25.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_25, out temp)) {
                                                rlts_25 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[24].CellStyle = resouce;
                                        }
                                        if (rlts_26.IndexOf('.') > 0 && (rlts_26.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_26, out temp)) {
                                                rlts_26 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[25].CellStyle = resouce;
                                        }
                                        if (rlts_27.IndexOf('.') > 0 && (rlts_27.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_27, out temp)) {
                                                rlts_27 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[26].CellStyle = resouce;
                                        }
                                        if (rlts_28.IndexOf('.') > 0 && (rlts_28.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_28, out temp)) {
                                                rlts_28 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[27].CellStyle = resouce;
                                        }
                                        if (rlts_29.IndexOf('.') > 0 && (rlts_29.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_29, out temp)) {
                                                rlts_29 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[28].CellStyle = resouce;
                                        }
                                        if (rlts_30.IndexOf('.') > 0 && (rlts_30.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_30, out temp)) {
                                                rlts_30 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[29].CellStyle = resouce;
                                        }
                                        if (rlts_31.IndexOf('.') > 0 && (rlts_31.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_31, out temp)) {
                                                rlts_31 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[30].CellStyle = resouce;
                                        }
                                        if (rlts_32.IndexOf('.') > 0 && (rlts_32.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_32, out temp)) {
                                                rlts_32 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[31].CellStyle = resouce;
                                        }
                                        if (rlts_33.IndexOf('.') > 0 && (rlts_33.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_33, out temp)) {
                                                rlts_33 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[32].CellStyle = resouce;
                                        }
                                        if (rlts_34.IndexOf('.') > 0 && (rlts_34.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_34, out temp)) {
                                                rlts_34 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[33].CellStyle = resouce;
                                        }
                                        if (rlts_35.IndexOf('.') > 0 && (rlts_35.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_35, out temp)) {
                                                rlts_35 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[34].CellStyle = resouce;
                                        }
                                        if (rlts_36.IndexOf('.') > 0 && (rlts_36.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_36, out temp)) {
                                                rlts_36 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[35].CellStyle = resouce;
                                        }
                                        if (rlts_37.IndexOf('.') > 0 && (rlts_37.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_37, out temp)) {
                                                rlts_37 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[36].CellStyle = resouce;
                                        }
                                        if (rlts_38.IndexOf('.') > 0 && (rlts_38.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_38, out temp)) {
                                                rlts_38 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[37].CellStyle = resouce;
                                        }
                                        if (rlts_39.IndexOf('.') > 0 && (rlts_39.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_39, out temp)) {
                                                rlts_39 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[38].CellStyle = resouce;
                                        }
                                        if (rlts_40.IndexOf('.') > 0 && (rlts_40.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_40, out temp)) {
                                                rlts_40 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[39].CellStyle = resouce;
                                        }
                                        if (rlts_41.IndexOf('.') > 0 && (rlts_41.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_41, out temp)) {
                                                rlts_41 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[40].CellStyle = resouce;
                                        }
                                        if (rlts_42.IndexOf('.') > 0 && (rlts_42.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_42, out temp)) {
                                                rlts_42 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[41].CellStyle = resouce;
                                        }
                                        if (rlts_43.IndexOf('.') > 0 && (rlts_43.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_43, out temp)) {
                                                rlts_43 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[42].CellStyle = resouce;
                                        }
                                        if (rlts_44.IndexOf('.') > 0 && (rlts_44.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_44, out temp)) {
                                                rlts_44 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[43].CellStyle = resouce;
                                        }
                                        if (rlts_45.IndexOf('.') > 0 && (rlts_45.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_45, out temp)) {
                                                rlts_45 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[44].CellStyle = resouce;
                                        }
                                        if (rlts_46.IndexOf('.') > 0 && (rlts_46.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_46, out temp)) {
                                                rlts_46 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[45].CellStyle = resouce;
                                        }
                                        if (rlts_47.IndexOf('.') > 0 && (rlts_47.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_47, out temp)) {
                                                rlts_47 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[46].CellStyle = resouce;
                                        }
                                        if (rlts_48.IndexOf('.') > 0 && (rlts_48.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_48, out temp)) {
                                                rlts_48 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[47].CellStyle = resouce;
                                        }
                                        if (rlts_49.IndexOf('.') > 0 && (rlts_49.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_49, out temp)) {
                                                rlts_49 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[48].CellStyle = resouce;
                                        }
                                        // The fiftieth field maps to column index 49, so reaching
                                        // this style assignment needs a grid with at least 50
                                        // columns.
                                        if (rlts_50.IndexOf('.') > 0 && (rlts_50.EndsWith("00"))) {
                                            decimal temp;
                                            if (decimal.TryParse(rlts_50, out temp)) {
                                                rlts_50 = Common.Normalize(temp) + "";
                                            }
                                            myDataGrid.Columns[49].CellStyle = resouce;
                                        }

                                        // The first constructor argument is null, and the 50
                                        // fields follow in column order. Adding to the
                                        // ObservableCollection updates the grid straight away when
                                        // it is already bound.
                                        riskDatas.Add(new CommonGenerayQueryData(null, rlts_1, rlts_2, rlts_3, rlts_4, rlts_5,
                                            rlts_6, rlts_7, rlts_8, rlts_9, rlts_10,
                                            rlts_11, rlts_12, rlts_13, rlts_14, rlts_15,
                                            rlts_16, rlts_17, rlts_18, rlts_19, rlts_20,
                                            rlts_21, rlts_22, rlts_23, rlts_24, rlts_25,
                                            rlts_26, rlts_27, rlts_28, rlts_29, rlts_30,
                                            rlts_31, rlts_32, rlts_33, rlts_34, rlts_35,
                                            rlts_36, rlts_37, rlts_38, rlts_39, rlts_40,
                                            rlts_41, rlts_42, rlts_43, rlts_44, rlts_45,
                                            rlts_46, rlts_47, rlts_48, rlts_49, rlts_50));
                                    }
                                }
                            }

                            // After the file is read, columns are shown up to the last row's field
                            // count and hidden beyond it, this time including the final column. A
                            // file with no data rows leaves columnCount at 0, and the header
                            // settings stand. With 12 fields, columns 0 to 11 show and the rest
                            // hide.
                            for (int i = 0; columnCount > 0 && i < myDataGrid.Columns.Count; i++) {
                                if (i < columnCount) {
                                    myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                }
                                else {
                                    myDataGrid.Columns[i].Visibility = Visibility.Hidden;
                                }
                            }

                            // Binding happens only when the grid is unbound. The first accepted
                            // file after a reset binds the new collection, and later files for
                            // other sub-accounts just add rows to it.
                            if (myDataGrid.ItemsSource == null) {
                                myDataGrid.ItemsSource = riskDatas;
                            }

                            // Column headers are turned on once rows exist; nothing here turns
                            // them off again.
                            if (riskDatas.Count > 0) {
                                myDataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
                            }

                            // The grid's first visual child is taken to be a Decorator wrapping a
                            // ScrollViewer. Scrolling to the top brings the first row into view
                            // after the refill.
                            var border = VisualTreeHelper.GetChild(myDataGrid, 0) as Decorator;
                            if (border != null) {
                                ScrollViewer scrollViewer = border.Child as ScrollViewer;
                                scrollViewer.ScrollToTop();
                            }
                        }
                    }
                }
                // Every call that gets this far without an exception hides the overlay, including
                // calls for files that were skipped.
                border_loading.Visibility = System.Windows.Visibility.Hidden;
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        ///Framework Message事件通知
        /// </summary>
        /// <param name="sender">Message發送物件</param>
        /// <param name="MsgType">Message類型</param>
        /// <param name="MsgData">Message訊息主體</param>
        /// <param name="Group">Message群組(如所定義之訊息代碼)</param>   
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group) {
            // Routes each subscribed message by its Group text. MsgData is a file path for reply
            // messages, an error text for error messages, and "fontsize|rowheight" for size
            // changes.
            try {
                // Both reply kinds go to the same reader. ShowDataFromFile uses m_type, not the
                // message group, to pick the pending dictionary.
                if (Group.ToString() == "OrderManager_QueryRiskToday" || Group.ToString() == "OrderManager_QueryRiskHistory") { //代表OrderManager已經有傳送出檔案名稱目錄
                    if (MsgData != null) {
                        string file = MsgData.ToString();
                        ShowDataFromFile(file);
                    }
                }
                else if (Group.ToString() == "OrderManager_QueryRiskToday_Error" || Group.ToString() == "OrderManager_QueryRiskHistory_Error") {
                    if (MsgData != null) {
                        // The error text is upper-cased and every "ERROR:" is removed, so
                        // "error:-300" becomes "-300". Codes other than -300, -400 and 0 open no
                        // dialog but still hide the overlay.
                        string err_no = MsgData.ToString().ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(err_no);
                    }
                }
                else if (Group.ToString() == "OrderManager_OnAccountUpdate") {
                    // Rebuilds the account list, keeping the current account selected when it
                    // still exists.
                    OnAccountUpdate();
                }
                else if (Group.ToString() == "OrderManager_SizeChange") {
                    // MsgData must have the form "size|height", so "16|32" sets font size 16 and
                    // row height 32. A missing part or a non-number throws; the catch logs it and
                    // the width reset below is skipped.
                    string[] MsgArr = MsgData.ToString().Split('|');
                    myDataGrid.FontSize = Convert.ToInt32(MsgArr[0]);
                    myDataGrid.RowHeight = Convert.ToInt32(MsgArr[1]);

                    // Posting at ApplicationIdle runs this after the new font and row height are
                    // laid out. Setting each width to 0 and then back to Auto makes the column
                    // measure its content again, so columns can shrink as well as grow. Columns
                    // the header loop shrank to 0 get Auto width back but keep their visibility.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate {
                        try {
                            for (int i = 0; i < myDataGrid.Columns.Count; i++) {
                                myDataGrid.Columns[i].Width = new DataGridLength(0);
                                myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                            myDataGrid.UpdateLayout();
                        }
                        catch (Exception ex) {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Logs the code, then maps it to a dialog text index: -300 to 14, -400 to 15 and "0" to
        /// 16. A mapped code opens a modal DialogWindow owned by the main window. Every code hides
        /// the loading overlay after any dialog closes.
        /// </summary>
        private void ShowQueryFaileMessageWindow(string msg_type) {
            Func.SystemLogger(LogStatus.INFO, this, "[ShowQueryFaileMessageWindow] msg_type=" + msg_type);

            // The work is queued with BeginInvoke on this control's dispatcher, so the call
            // returns at once and the dialog and overlay are changed later on the dispatcher
            // thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate {
                try {
                    int i18n_index = -1;
                    if (msg_type == "-300") {
                        i18n_index = 14;
                    }
                    else if (msg_type == "-400") {
                        i18n_index = 15;
                    }
                    else if (msg_type == "0") {
                        i18n_index = 16;
                    }

                    // An index of -1 means the code was none of the three, so no dialog is shown.
                    if (i18n_index > 0) {
                        var dialog = new DialogWindow(i18n_index, true, "", "");
                        dialog.Owner = Application.Current.MainWindow;
                        // The account is put in front of the dialog's text. When the key has a '-'
                        // after its first character, the part before the first '-' is looked up in
                        // Common.dict_broker_id_name, so key "B-123" with name "N" gives "N-123 "
                        // followed by the text. Without a name, or without such a '-', the raw key
                        // is used.
                        if (m_broker_acc != "") {
                            string broker_id = "";
                            string broker_acc = "";
                            if (m_broker_acc.IndexOf('-') > 0) {
                                int index = m_broker_acc.IndexOf('-');
                                broker_id = m_broker_acc.Substring(0, index);
                                broker_acc = m_broker_acc.Substring(index + 1);
                                if (Common.dict_broker_id_name.ContainsKey(broker_id)) {
                                    broker_id = Common.dict_broker_id_name[broker_id];
                                    dialog.text1.Text = broker_id + ("-") + (broker_acc) + ' ' + dialog.text1.Text;
                                }
                                else {
                                    dialog.text1.Text = m_broker_acc + ' ' + dialog.text1.Text;
                                }
                            }
                            else {
                                dialog.text1.Text = m_broker_acc + ' ' + dialog.text1.Text;
                            }
                        }
                        // ShowDialog is modal and blocks this callback until the dialog closes, so
                        // the overlay below disappears only after the user dismisses it.
                        dialog.ShowDialog();
                    }
                    border_loading.Visibility = System.Windows.Visibility.Hidden;
                }
                catch (Exception ex) {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
        #endregion

        #region 右鍵建立與設定
        /// <summary>
        /// 右鍵功能列表
        /// </summary>
        /// <returns></returns>
        public ContextMenu CreateContentMenu() {
            // Builds a one-item context menu. The item carries Tag 2 and opens the column settings
            // through subitem_Click. If building the item fails, the empty menu is still returned.
            ContextMenu menu = new ContextMenu();
            try {
                MenuItem setmenu = new MenuItem();
                setmenu.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                setmenu.Tag = 2;
                setmenu.FontSize = 14;
                setmenu.Click += subitem_Click;
                System.Windows.Controls.Image image2 = new System.Windows.Controls.Image();
                // The icon is read as a PNG from Images/tool.png under Prop.AppDictionariesAPath
                // and drawn at 16 by 16.
                image2.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", ImageFormat.Png);
                image2.Height = 16;
                image2.Width = 16;
                setmenu.Icon = image2;
                menu.Items.Add(setmenu);
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return menu;
        }

        /// <summary>
        /// Dispatches on the clicked item's Tag, and only 2 is handled. The mouse position inside
        /// the item is converted to screen coordinates and passed on. A Tag that is not a number
        /// throws in int.Parse and is logged.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e) {
            try {
                MenuItem fatherItem = sender as MenuItem;
                int tag = int.Parse(fatherItem.Tag.ToString());
                if (tag == 2) { //更改欄位設定檔
                    Point location = Mouse.GetPosition(fatherItem);
                    Point point = fatherItem.PointToScreen(location);
                    ShowSettingWindow(point);
                }
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens ColumnSettingWindow for this control as a modal dialog with CenterOwner startup
        /// placement.
        /// </summary>
        private void ShowSettingWindow(Point point) {
            try {
                var colData = new ColumnSettingWindow(this);
                colData.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                colData.ShowDialog();
            }
            catch (Exception ex) {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Switches between today mode (Tag 1) and history mode (Tag 2). A Tag that does not parse
        /// gives 0, which still counts as a change and shows the date pickers. Only the grid
        /// binding is dropped; riskDatas and the pending dictionaries are left for btn_query_Click
        /// to reset.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e) {
            RadioButton rb = sender as RadioButton;
            if (rb != null) {
                int type = 0;
                int.TryParse(rb.Tag.ToString(), out type);
                if (m_type != type) {
                    m_type = type;
                    if (m_type == 1) {
                        text1.Visibility = Visibility.Hidden;
                        text2.Visibility = Visibility.Hidden;
                        datePicker_start.Visibility = Visibility.Hidden;
                        datePicker_end.Visibility = Visibility.Hidden;
                    }
                    else {
                        text1.Visibility = Visibility.Visible;
                        text2.Visibility = Visibility.Visible;
                        datePicker_start.Visibility = Visibility.Visible;
                        datePicker_end.Visibility = Visibility.Visible;
                    }
                    // Unbinding hides the old rows at once. A later accepted reply binds riskDatas
                    // again, and btn_query_Click replaces that collection before it sends new
                    // requests.
                    myDataGrid.ItemsSource = null;
                }
            }
        }
    }
}
