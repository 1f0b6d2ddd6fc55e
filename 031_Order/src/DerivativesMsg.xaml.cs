/*
 * Shows the results of a derivatives-message query for one chosen broker account in a data grid
 * whose column headers come from the reply itself. The user picks an account and a date range, and
 * btn_query_Click sends one asynchronous GeneralQuery for each sub-account, recording each in
 * dict_query_file_order. Replies arrive through OnFrameworkMessageEx as either a file path or an
 * error code. ShowDataFromFile turns a file into rows only if its key is still pending and its
 * account belongs to the current selection, while error codes go to ShowQueryFaileMessageWindow.
 * m_broker_acc, the row collection and the pending-query dictionary are shared by all these
 * handlers, and changing the account resets the grid.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using System.Threading;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using TCoreAPI;
using System.Collections.Generic;
using System.Linq;

namespace Order
{
    /// <summary>
    /// DerivativesMsg.xaml 的互動邏輯
    /// </summary>
    public partial class DerivativesMsg : UserControl
    {
        /// <summary>
        /// Key into Common.accountMap for the chosen account, copied from the Tag of the selected
        /// combo item. An empty string means no account is chosen, and btn_query_Click then returns
        /// without sending anything.
        /// </summary>
        private string m_broker_acc = "";

        /// <summary>
        /// Rows bound to myDataGrid. Each reset assigns a new collection and sets ItemsSource to
        /// null instead of clearing the old one. ShowDataFromFile binds the new collection on the
        /// first accepted reply, and later replies for other sub-accounts append to it.
        /// </summary>
        private ObservableCollection<CommonGenerayQueryData> DerivativesMsgDatas = new ObservableCollection<CommonGenerayQueryData>();


        /// <summary>
        /// Guards UserControl_Loaded so the date defaults, the registration of the query messages
        /// and the first fill of the account list happen only on the first Loaded event.
        /// </summary>
        private bool isFirstLoad = true;
     

        /// <summary>
        /// Queries that were sent and have not yet been shown. Each key is sub-account, start date
        /// and end date joined by underscores, and its value is the sub-account. ShowDataFromFile
        /// removes a key when it shows that key's file, so each query fills the grid at most once.
        /// </summary>
        private Dictionary<string, string> dict_query_file_order = new Dictionary<string, string>();
        private Dictionary<string, string> dict_query_file_filled = new Dictionary<string, string>();

        /// <summary>
        /// Reads the grid's font size and row height from common app properties, themes the loading
        /// overlay, subscribes to account and size messages and attaches the context menu.
        /// </summary>
        public DerivativesMsg()
        {
            InitializeComponent();
            int fontsize = 14;
            int rowheight = 30;
            // int.TryParse writes 0 to its out variable when parsing fails, so the values given at
            // declaration do not survive a bad setting, and the checks below restore them. For
            // example, a stored "abc" parses to 0, meets fontsize <= 0, and fontsize becomes 14
            // again. A stored "-2" is also replaced by 14.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out fontsize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out rowheight);

            if (fontsize <= 0) fontsize = 14;
            if (rowheight <= 0) rowheight = 30;

            // These sizes hold until an OrderManager_SizeChange message sets new ones.
            myDataGrid.FontSize = fontsize;
            myDataGrid.RowHeight = rowheight;

            // In the dark theme the loading overlay uses the main page background brush. In any
            // other theme it keeps the brush set in the XAML.
            if (Common.AppExtendedResources == "Dark")
            {
                border_loading.Background = Func.GetResource("MainPageBG") as SolidColorBrush;
            }

            // Account changes and size changes are subscribed at construction, so they reach the
            // control before it is first loaded. The query result and error groups are subscribed
            // only in UserControl_Loaded.
            Func.RegisterMessage(this, "OrderManager_OnAccountUpdate", false);
            Func.RegisterMessage(this, "OrderManager_SizeChange", false);

            // The menu holds a single entry, which opens the column setting window.
            this.myDataGrid.ContextMenu = this.CreateContentMenu();
        }

        /// <summary>
        /// Does the first-load setup once. On later loads isFirstLoad is already false and nothing
        /// runs.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;

                    // Formatting now as yyyy/MM/dd and parsing it back drops the time of day, so
                    // dt_today is midnight today. Neither picker can show a later day. The start
                    // date defaults to one month earlier, so a first query covers the past month
                    // up to today.
                    DateTime dt_today = Convert.ToDateTime(System.DateTime.Now.ToString("yyyy/MM/dd"));
                    datePicker_start.DisplayDateEnd = dt_today;
                    datePicker_end.DisplayDateEnd = dt_today;
                    DateTime dt_start = dt_today.AddMonths(-1);
                    datePicker_start.SelectedDate = dt_start;
                    DateTime dt_end = dt_today;
                    datePicker_end.SelectedDate = dt_end;
                   
                    // OnFrameworkMessageEx receives the result and error groups only after the
                    // control's first load, because this is the only place they are subscribed.
                    Func.RegisterMessage(this, "OrderManager_QueryDerivativesMsg", false);
                    Func.RegisterMessage(this, "OrderManager_QueryDerivativesMsg_Error", false);

                    // The tab holding this control is made visible only when the persistent value
                    // EnableDerivativesMsg is "1". Any other value leaves the tab's visibility as
                    // it was. A parent that is not a TabItem is skipped.
                    string prop_value = Func.GetAppGlobalPermanentData("EnableDerivativesMsg", "0", false);
                    if (prop_value == "1")
                    {
                        if (this.Parent != null)
                        {
                            TabItem tap_item = this.Parent as TabItem;
                            if (tap_item != null) tap_item.Visibility = Visibility.Visible;
                        }
                    }
                    // The account list is filled last, after the pickers have dates. When no
                    // account was chosen before, the first account is selected.
                    this.OnAccountUpdate();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Rebuilds the account combo box from Common.accountMap and keeps the current account
        /// selected when it still exists. Runs on first load and for every
        /// OrderManager_OnAccountUpdate message.
        /// </summary>
        private void OnAccountUpdate()
        {
            try
            {
                // The handler is detached while the items are cleared and the selection is set.
                // Those changes raise SelectionChanged, and its handler would empty the grid even
                // when the same account is simply selected again. The handler is attached again at
                // the end of the try block.
                comboBox_account.SelectionChanged -= comboBox_account_SelectionChanged;

                // Stays -1 unless the account in m_broker_acc is found among the rebuilt items.
                int selected_index = -1;

                comboBox_account.Items.Clear();
                // Each map key becomes one item. Its Tag holds the key and its Content holds a
                // display name. m_broker_acc is compared with the key, never with the display
                // text.
                foreach (string broker_acc in Common.accountMap.Keys)
                {
                    // 檢查是否有儲存的帳戶顯示名稱
                    string brokerAcc = "";
                    
                    // 檢查原始 broker_acc 是否有儲存的顯示名稱
                    if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(broker_acc))
                    {
                        // A show name saved in ToggleButtons takes precedence over any text
                        // derived from the Account value.
                        brokerAcc = ToggleButtons.dict_brokerAcc_showName[broker_acc];
                    }
                    else if (Common.accountMap[broker_acc].Account.StartsWith("1998_") || Common.accountMap[broker_acc].Account.StartsWith("1999_"))
                    {
                        // Accounts whose Account begins with 1998_ or 1999_ are shown in full,
                        // without the split below.
                        brokerAcc = Common.accountMap[broker_acc].Account;
                    }
                    else
                    { 
                        // Otherwise the second piece after splitting on '-' is shown. For example,
                        // "B-123-4" splits into B, 123 and 4, so "123" is shown. An Account with
                        // no '-' gives a single piece and is shown whole.
                        string[] broker_acc_array = Common.accountMap[broker_acc].Account.Split(new char[] { '-' });
                        if (broker_acc_array.Length > 1)
                        {
                            brokerAcc = broker_acc_array[1];
                        }
                        else 
                        {
                            brokerAcc = Common.accountMap[broker_acc].Account;
                        }
                    }

                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = brokerAcc;
                    item.Tag = broker_acc;
                    comboBox_account.Items.Add(item);
                    // Items.IndexOf finds the item just added. selected_index therefore ends at
                    // the position of the previously chosen account if that account is still in
                    // the map.
                    if (this.m_broker_acc == broker_acc) selected_index = comboBox_account.Items.IndexOf(item);
                }
                if (selected_index >= 0)
                {
                    // The same account is still present, so only its selection is restored. The
                    // grid, its rows and any pending queries are left as they were.
                    comboBox_account.SelectedIndex = selected_index;
                }
                else
                {
                    // The previous account is gone, or none was chosen. The first item is selected
                    // and its key is stored here directly, because the detached SelectionChanged
                    // handler will not store it. With no accounts at all, m_broker_acc becomes
                    // empty and btn_query_Click will return without a query.
                    if (comboBox_account.Items.Count > 0)
                    {
                        comboBox_account.SelectedIndex = 0;
                        ComboBoxItem selected_item = comboBox_account.Items[0] as ComboBoxItem;
                        this.m_broker_acc = selected_item.Tag.ToString();
                    }
                    else
                    {
                        this.m_broker_acc = "";
                    }
                    // The rows shown belong to an account that is no longer selected. The grid is
                    // unbound, given a fresh collection, and the loading overlay is hidden.
                    this.myDataGrid.ItemsSource = null;
                    this.DerivativesMsgDatas = new ObservableCollection<CommonGenerayQueryData>();
                    this.border_loading.Visibility = Visibility.Hidden;
                }

                // Attaching the handler only now means the selection set above does not trigger
                // the grid reset a second time.
                comboBox_account.SelectionChanged += new SelectionChangedEventHandler(comboBox_account_SelectionChanged);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Resets the grid, then sends one query for each sub-account of the chosen account over
        /// the picked dates. The results come back later through OnFrameworkMessageEx and
        /// ShowDataFromFile.
        /// </summary>
        private void btn_query_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grid is reset and the pending keys are cleared before the empty-account
                // check. Even when no account is chosen, the old rows disappear, and replies still
                // outstanding from earlier queries no longer match any key.
                this.myDataGrid.ItemsSource = null;
                this.DerivativesMsgDatas = new ObservableCollection<CommonGenerayQueryData>();
                this.dict_query_file_order.Clear();
                if (this.m_broker_acc == "")
                {
                    return;
                }

                // The overlay stays visible until ShowDataFromFile or ShowQueryFaileMessageWindow
                // hides it. Each of them hides it after handling a single reply.
                this.border_loading.Visibility = Visibility.Visible;
                string relativePath = Prop.AppDictionariesRPath;  //From bin/Debug to AppDictionaries
                // The loading GIF is loaded from the application's site of origin, using the
                // relative folder given by Prop.AppDictionariesRPath.
                this.image_loading.GifSource = "pack://siteoforigin:,,,/" + relativePath + @"Images/loading.gif";

                // Common.GetSubBrokerAccountList expands the chosen account into the accounts to
                // query. ShowDataFromFile calls it again to decide which reply files to accept.
                List<string> broker_acc_list = Common.GetSubBrokerAccountList(this.m_broker_acc);
                // SelectedDate is nullable, so reading Value when a picker has no date throws, and
                // the exception is logged below. Dates go out as yyyyMMdd text. That text must
                // equal the date parts of the reply file name for ShowDataFromFile to find the
                // pending key.
                string startDate = datePicker_start.SelectedDate.Value.ToString("yyyyMMdd");
                string endDate = datePicker_end.SelectedDate.Value.ToString("yyyyMMdd");
                foreach (string sub_broker in broker_acc_list)
                {
                    // Example: sub-account X-1 with start S and end E gives key X-1_S_E.
                    // ShowDataFromFile rebuilds the same key from a reply file named like
                    // P_X-1_S_E. A repeated query for the same sub-account and dates overwrites
                    // the key rather than adding a second one.
                    string queryId_order = sub_broker + "_" + startDate + "_" + endDate;
                    this.dict_query_file_order[queryId_order] = sub_broker;
                    string params_order = "START_DATE=" + startDate + "&END_DATE=" + endDate;
                    int is_async = 1;
                    // Every sub-account receives the same START_DATE and END_DATE parameter
                    // string. Only the last argument changes from call to call.
                    ToggleButtons.TradeAPI.GeneralQuery(is_async, "QueryDerivativesMsg", params_order, 1, sub_broker);
                    Func.SystemLogger(LogStatus.Debug, this, new string[] { "TradeAPI.GeneralQuery QueryDerivativesMsg " + sub_broker + " param=" + params_order });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// A new account choice empties the grid and hides the overlay but leaves
        /// dict_query_file_order untouched. Replies still pending for the old account are dropped
        /// later by the sub-account check in ShowDataFromFile.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // With no selection, m_broker_acc becomes empty, and btn_query_Click will then
                // send nothing.
                if (this.comboBox_account.SelectedItem == null)
                {
                    this.m_broker_acc = "";
                }
                else
                {
                    ComboBoxItem selected_item = this.comboBox_account.SelectedItem as ComboBoxItem;
                    this.m_broker_acc = selected_item.Tag.ToString();
                }
                this.myDataGrid.ItemsSource = null;
                this.DerivativesMsgDatas = new ObservableCollection<CommonGenerayQueryData>();
                this.border_loading.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        
        /// <summary>
        /// Loads one reply file into the grid. The file name identifies the sub-account and the
        /// dates. A line starting with * sets the column headers, a line starting with ** is
        /// skipped, and every other line becomes one row of up to 50 fields.
        /// </summary>
        private void ShowDataFromFile(string file)
        {
            try
            {
                // A missing file, a name with too few parts or a key that is not pending skips all
                // parsing. Only the overlay is hidden at the end.
                if (File.Exists(file))
                {
                    FileInfo fi = new FileInfo(file);
                    // The extension is removed and the rest is split on '_'. For example,
                    // P_X-1_S_E gives P, X-1, S and E, so the dates are S and E. The account
                    // becomes X-1 after removing "P_", "_S" and "_E". An account containing '_'
                    // splits into more parts, but the replacements put it back together as one
                    // string.
                    string filename = fi.Name.Replace(fi.Extension, "");
                    string[] ss = filename.Split('_');
                    // Names with fewer than four parts cannot hold a prefix, an account and two
                    // dates, so they are ignored.
                    if (ss.Length >= 4)
                    {
                        string start_date = ss[ss.Length - 2];
                        string end_date = ss[ss.Length - 1];
                        string account = filename.Replace(ss[0] + "_", "").Replace("_" + start_date, "").Replace("_" + end_date, "");
                        List<string> sub_account_list = Common.GetSubBrokerAccountList(this.m_broker_acc);
                        // Replies arrive asynchronously, one file per sub-account. A file whose
                        // account is not a sub-account of the current selection is ignored, so a
                        // late reply for a previously selected account never reaches the grid,
                        // nor does a reply to an earlier query.
                        if (sub_account_list.Contains(account) && this.dict_query_file_order.Remove(account + "_" + start_date + "_" + end_date))
                        {
                            // Holds the field count of the most recent data line. It drives the
                            // visibility pass after the file has been read.
                            int columnCounter = 0;
                            using (StreamReader sr = new StreamReader(file))
                            {
                                string line;
                                while ((line = sr.ReadLine()) != null)
                                {
                                    // The ** test must come before the single * test, because a
                                    // line starting with ** matches both.
                                    if (line.StartsWith("**"))
                                    {//"schema"
                                    }
                                    else if (line.StartsWith("*"))
                                    {
                                        // The header text after the * is split on ',' and assigned
                                        // to grid columns by position, so the grid must define at
                                        // least as many columns as the header has fields. Each
                                        // named column is shown with an automatic width.
                                        string[] headers = line.Substring(1).Split(',');
                                        for (int i = 0; i < headers.Length; i += 1)
                                        {
                                            string header = headers[i];
                                            this.myDataGrid.Columns[i].Header = header;
                                            this.myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                            this.myDataGrid.Columns[i].Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                                        }
                                        // Columns after the last named one are hidden and given
                                        // zero width. The loop stops before the grid's final
                                        // column, which it leaves unchanged.
                                        for (int i = headers.Length; i < this.myDataGrid.Columns.Count - 1; i += 1)
                                        {
                                            this.myDataGrid.Columns[i].Visibility = Visibility.Hidden;
                                            this.myDataGrid.Columns[i].Width = new DataGridLength(0);
                                        }
                                    }
                                    else
                                    {
                                        // Fields are split on every ','. columnCounter is
                                        // overwritten on each data line, so after the loop it
                                        // reflects only the last one.
                                        string[] columns = line.Split(',');
                                        columnCounter = columns.Length;

                                        // Each value defaults to "" when the line is shorter. A
                                        // 3-field line fills col_1 to col_3 and leaves col_4 to
                                        // col_50 empty. Fields past the fiftieth are not stored.
                                        string col_1 = ""; if (columns.Length > 0) col_1 = columns[0];
                                        string col_2 = ""; if (columns.Length > 1) col_2 = columns[1];
                                        string col_3 = ""; if (columns.Length > 2) col_3 = columns[2];
                                        string col_4 = ""; if (columns.Length > 3) col_4 = columns[3];
                                        string col_5 = ""; if (columns.Length > 4) col_5 = columns[4];
                                        string col_6 = ""; if (columns.Length > 5) col_6 = columns[5];
                                        string col_7 = ""; if (columns.Length > 6) col_7 = columns[6];
                                        string col_8 = ""; if (columns.Length > 7) col_8 = columns[7];
                                        string col_9 = ""; if (columns.Length > 8) col_9 = columns[8];
                                        string col_10 = ""; if (columns.Length > 9) col_10 = columns[9];
                                        string col_11 = ""; if (columns.Length > 10) col_11 = columns[10];
                                        string col_12 = ""; if (columns.Length > 11) col_12 = columns[11];
                                        string col_13 = ""; if (columns.Length > 12) col_13 = columns[12];
                                        string col_14 = ""; if (columns.Length > 13) col_14 = columns[13];                                       
                                        string col_15 = ""; if (columns.Length > 14) col_15 = columns[14];
                                        string col_16 = ""; if (columns.Length > 15) col_16 = columns[15];
                                        string col_17 = ""; if (columns.Length > 16) col_17 = columns[16];
                                        string col_18 = ""; if (columns.Length > 17) col_18 = columns[17];
                                        string col_19 = ""; if (columns.Length > 18) col_19 = columns[18];
                                        string col_20 = ""; if (columns.Length > 19) col_20 = columns[19];      
                                        string col_21 = ""; if (columns.Length > 20) col_21 = columns[20];
                                        string col_22 = ""; if (columns.Length > 21) col_22 = columns[21];
                                        string col_23 = ""; if (columns.Length > 22) col_23 = columns[22];
                                        string col_24 = ""; if (columns.Length > 23) col_24 = columns[23];
                                        string col_25 = ""; if (columns.Length > 24) col_25 = columns[24];
                                        string col_26 = ""; if (columns.Length > 25) col_26 = columns[25];
                                        string col_27 = ""; if (columns.Length > 26) col_27 = columns[26];
                                        string col_28 = ""; if (columns.Length > 27) col_28 = columns[27];
                                        string col_29 = ""; if (columns.Length > 28) col_29 = columns[28];
                                        string col_30 = ""; if (columns.Length > 29) col_30 = columns[29];
                                        string col_31 = ""; if (columns.Length > 30) col_31 = columns[30];
                                        string col_32 = ""; if (columns.Length > 31) col_32 = columns[31];


                                        string col_33 = ""; if (columns.Length > 32) col_33 = columns[32];
                                        string col_34 = ""; if (columns.Length > 33) col_34 = columns[33];
                                        string col_35 = ""; if (columns.Length > 34) col_35 = columns[34];
                                        string col_36 = ""; if (columns.Length > 35) col_36 = columns[35];
                                        string col_37 = ""; if (columns.Length > 36) col_37 = columns[36];
                                        string col_38 = ""; if (columns.Length > 37) col_38 = columns[37];
                                        string col_39 = ""; if (columns.Length > 38) col_39 = columns[38];
                                        string col_40 = ""; if (columns.Length > 39) col_40 = columns[39];
                                        string col_41 = ""; if (columns.Length > 40) col_41 = columns[40];
                                        string col_42 = ""; if (columns.Length > 41) col_42 = columns[41];
                                        string col_43 = ""; if (columns.Length > 42) col_43 = columns[42];
                                        string col_44 = ""; if (columns.Length > 43) col_44 = columns[43];
                                        string col_45 = ""; if (columns.Length > 44) col_45 = columns[44];
                                        string col_46 = ""; if (columns.Length > 45) col_46 = columns[45];
                                        string col_47 = ""; if (columns.Length > 46) col_47 = columns[46];
                                        string col_48 = ""; if (columns.Length > 47) col_48 = columns[47];
                                        string col_49 = ""; if (columns.Length > 48) col_49 = columns[48];
                                        string col_50 = ""; if (columns.Length > 49) col_50 = columns[49];


                                        // The right-aligned style is applied to a column the first
                                        // time one of its values passes the test below. Nothing
                                        // here removes it, so it stays on that column for later
                                        // rows and later queries.
                                        Style alignStyle = Func.GetResource("RightAlignedCellStyle") as Style;
                                        // A field counts as numeric when it has a '.' after its
                                        // first character and ends in "00". "100.00" passes and is
                                        // replaced by its normalized text. "1.5" and ".00" fail
                                        // and stay as read. If parsing fails after the test
                                        // passes, the text is kept but the column is still
                                        // right-aligned.
                                        if (col_1.IndexOf('.') > 0 && col_1.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_1, out decimalValue))
                                            {
                                                col_1 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[0].CellStyle = alignStyle;
                                        }
                                        // The same test and conversion repeat for each of the 50
                                        // fields. Each block touches the column whose index is one
                                        // less than its field number.
                                        if (col_2.IndexOf('.') > 0 && col_2.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_2, out decimalValue))
                                            {
                                                col_2 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[1].CellStyle = alignStyle;
                                        }
                                        if (col_3.IndexOf('.') > 0 && col_3.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_3, out decimalValue))
                                            {
                                                col_3 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[2].CellStyle = alignStyle;
                                        }
                                        if (col_4.IndexOf('.') > 0 && col_4.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_4, out decimalValue))
                                            {
                                                col_4 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[3].CellStyle = alignStyle;
                                        }
                                        if (col_5.IndexOf('.') > 0 && col_5.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_5, out decimalValue))
                                            {
                                                col_5 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[4].CellStyle = alignStyle;
                                        }
                                        if (col_6.IndexOf('.') > 0 && col_6.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_6, out decimalValue))
                                            {
                                                col_6 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[5].CellStyle = alignStyle;
                                        }
                                        if (col_7.IndexOf('.') > 0 && col_7.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_7, out decimalValue))
                                            {
                                                col_7 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[6].CellStyle = alignStyle;
                                        }
                                        if (col_8.IndexOf('.') > 0 && col_8.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_8, out decimalValue))
                                            {
                                                col_8 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[7].CellStyle = alignStyle;
                                        }
                                        if (col_9.IndexOf('.') > 0 && col_9.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_9, out decimalValue))
                                            {
                                                col_9 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[8].CellStyle = alignStyle;
                                        }
                                        if (col_10.IndexOf('.') > 0 && col_10.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_10, out decimalValue))
                                            {
                                                col_10 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[9].CellStyle = alignStyle;
                                        }
                                        if (col_11.IndexOf('.') > 0 && col_11.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_11, out decimalValue))
                                            {
                                                col_11 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[10].CellStyle = alignStyle;
                                        }
                                        if (col_12.IndexOf('.') > 0 && col_12.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_12, out decimalValue))
                                            {
                                                col_12 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[11].CellStyle = alignStyle;
                                        }
                                        if (col_13.IndexOf('.') > 0 && col_13.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_13, out decimalValue))
                                            {
                                                col_13 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[12].CellStyle = alignStyle;
                                        }
                                        if (col_14.IndexOf('.') > 0 && col_14.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_14, out decimalValue))
                                            {
                                                col_14 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[13].CellStyle = alignStyle;
                                        }
                                        if (col_15.IndexOf('.') > 0 && col_15.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_15, out decimalValue))
                                            {
                                                col_15 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[14].CellStyle = alignStyle;
                                        }
                                        if (col_16.IndexOf('.') > 0 && col_16.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_16, out decimalValue))
                                            {
                                                col_16 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[15].CellStyle = alignStyle;
                                        }
                                        if (col_17.IndexOf('.') > 0 && col_17.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_17, out decimalValue))
                                            {
                                                col_17 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[16].CellStyle = alignStyle;
                                        }
                                        if (col_18.IndexOf('.') > 0 && col_18.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_18, out decimalValue))
                                            {
                                                col_18 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[17].CellStyle = alignStyle;
                                        }
                                        if (col_19.IndexOf('.') > 0 && col_19.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_19, out decimalValue))
                                            {
                                                col_19 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[18].CellStyle = alignStyle;
                                        }
                                        if (col_20.IndexOf('.') > 0 && col_20.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_20, out decimalValue))
                                            {
                                                col_20 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[19].CellStyle = alignStyle;
                                        }
                                        if (col_21.IndexOf('.') > 0 && col_21.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_21, out decimalValue))
                                            {
                                                col_21 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[20].CellStyle = alignStyle;
                                        }
                                        if (col_22.IndexOf('.') > 0 && col_22.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_22, out decimalValue))
                                            {
                                                col_22 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[21].CellStyle = alignStyle;
                                        }
                                        if (col_23.IndexOf('.') > 0 && col_23.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_23, out decimalValue))
                                            {
                                                col_23 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[22].CellStyle = alignStyle;
                                        }
                                        if (col_24.IndexOf('.') > 0 && col_24.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_24, out decimalValue))
                                            {
                                                col_24 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[23].CellStyle = alignStyle;
                                        }
                                        if (col_25.IndexOf('.') > 0 && col_25.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_25, out decimalValue))
                                            {
                                                col_25 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[24].CellStyle = alignStyle;
                                        }
                                        if (col_26.IndexOf('.') > 0 && col_26.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_26, out decimalValue))
                                            {
                                                col_26 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[25].CellStyle = alignStyle;
                                        }
                                        if (col_27.IndexOf('.') > 0 && col_27.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_27, out decimalValue))
                                            {
                                                col_27 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[26].CellStyle = alignStyle;
                                        }
                                        if (col_28.IndexOf('.') > 0 && col_28.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_28, out decimalValue))
                                            {
                                                col_28 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[27].CellStyle = alignStyle;
                                        }
                                        if (col_29.IndexOf('.') > 0 && col_29.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_29, out decimalValue))
                                            {
                                                col_29 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[28].CellStyle = alignStyle;
                                        }
                                        if (col_30.IndexOf('.') > 0 && col_30.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_30, out decimalValue))
                                            {
                                                col_30 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[29].CellStyle = alignStyle;
                                        }

                                        if (col_31.IndexOf('.') > 0 && col_31.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_31, out decimalValue))
                                            {
                                                col_31 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[30].CellStyle = alignStyle;
                                        }
                                        if (col_32.IndexOf('.') > 0 && col_32.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_32, out decimalValue))
                                            {
                                                col_32 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[31].CellStyle = alignStyle;
                                        }

                                        if (col_33.IndexOf('.') > 0 && col_33.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_33, out decimalValue))
                                            {
                                                col_33 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[32].CellStyle = alignStyle;
                                        }
                                        if (col_34.IndexOf('.') > 0 && col_34.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_34, out decimalValue))
                                            {
                                                col_34 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[33].CellStyle = alignStyle;
                                        }
                                        if (col_35.IndexOf('.') > 0 && col_35.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_35, out decimalValue))
                                            {
                                                col_35 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[34].CellStyle = alignStyle;
                                        }
                                        if (col_36.IndexOf('.') > 0 && col_36.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_36, out decimalValue))
                                            {
                                                col_36 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[35].CellStyle = alignStyle;
                                        }
                                        if (col_37.IndexOf('.') > 0 && col_37.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_37, out decimalValue))
                                            {
                                                col_37 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[36].CellStyle = alignStyle;
                                        }
                                        if (col_38.IndexOf('.') > 0 && col_38.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_38, out decimalValue))
                                            {
                                                col_38 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[37].CellStyle = alignStyle;
                                        }
                                        if (col_39.IndexOf('.') > 0 && col_39.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_39, out decimalValue))
                                            {
                                                col_39 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[38].CellStyle = alignStyle;
                                        }
                                        if (col_40.IndexOf('.') > 0 && col_40.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_40, out decimalValue))
                                            {
                                                col_40 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[39].CellStyle = alignStyle;
                                        }
                                        if (col_41.IndexOf('.') > 0 && col_41.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_41, out decimalValue))
                                            {
                                                col_41 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[40].CellStyle = alignStyle;
                                        }
                                        if (col_42.IndexOf('.') > 0 && col_42.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_42, out decimalValue))
                                            {
                                                col_42 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[41].CellStyle = alignStyle;
                                        }
                                        if (col_43.IndexOf('.') > 0 && col_43.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_43, out decimalValue))
                                            {
                                                col_43 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[42].CellStyle = alignStyle;
                                        }
                                        if (col_44.IndexOf('.') > 0 && col_44.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_44, out decimalValue))
                                            {
                                                col_44 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[43].CellStyle = alignStyle;
                                        }
                                        if (col_45.IndexOf('.') > 0 && col_45.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_45, out decimalValue))
                                            {
                                                col_45 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[44].CellStyle = alignStyle;
                                        }
                                        if (col_46.IndexOf('.') > 0 && col_46.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_46, out decimalValue))
                                            {
                                                col_46 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[45].CellStyle = alignStyle;
                                        }
                                        if (col_47.IndexOf('.') > 0 && col_47.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_47, out decimalValue))
                                            {
                                                col_47 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[46].CellStyle = alignStyle;
                                        }
                                        if (col_48.IndexOf('.') > 0 && col_48.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_48, out decimalValue))
                                            {
                                                col_48 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[47].CellStyle = alignStyle;
                                        }
                                        if (col_49.IndexOf('.') > 0 && col_49.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_49, out decimalValue))
                                            {
                                                col_49 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[48].CellStyle = alignStyle;
                                        }
                                        // The last block handles field 50 and column index 49. The
                                        // grid therefore needs 50 columns whenever a value in
                                        // field 50 passes the test.
                                        if (col_50.IndexOf('.') > 0 && col_50.EndsWith("00"))
                                        {
                                            decimal decimalValue;
                                            if (decimal.TryParse(col_50, out decimalValue))
                                            {
                                                col_50 = Common.Normalize(decimalValue).ToString();//輸出 100，原來是 100.00
                                            }
                                            myDataGrid.Columns[49].CellStyle = alignStyle;
                                        }


                                        // Rows from every accepted sub-account file of one query
                                        // are appended to the same collection. The grid shows them
                                        // together, in the order the files arrive. The first
                                        // constructor argument is passed as null.
                                        this.DerivativesMsgDatas.Add(new CommonGenerayQueryData(null, 
                                            col_1, col_2, col_3, col_4, col_5, col_6, col_7, col_8, col_9, col_10,
                                            col_11, col_12, col_13, col_14, col_15, col_16, col_17, col_18, col_19, col_20,
                                            col_21, col_22, col_23, col_24, col_25, col_26, col_27, col_28, col_29, col_30,
                                            col_31, col_32, col_33, col_34, col_35, col_36, col_37, col_38, col_39, col_40,
                                            col_41, col_42, col_43, col_44, col_45, col_46, col_47, col_48, col_49, col_50));
                                    }
                                }
                            }

                            // This pass overrides the visibility set from the header line. It uses
                            // the field count of the last data line read, so columns beyond that
                            // count are hidden even if the header named them. If the file has no
                            // data lines, columnCounter stays 0 and the columns stay as they were.
                            for (int i = 0; columnCounter > 0 && i < myDataGrid.Columns.Count; i++)
                            {
                                if (i < columnCounter)
                                    this.myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                else
                                    this.myDataGrid.Columns[i].Visibility = Visibility.Hidden;
                            }

                            // Binding happens only for the first accepted file after a reset.
                            // Later files add to the collection that is already bound, and
                            // ObservableCollection change notifications update the grid.
                            if (this.myDataGrid.ItemsSource == null)
                                this.myDataGrid.ItemsSource = DerivativesMsgDatas;
                            // Column headers are switched on once rows exist. A file without data
                            // lines leaves the header visibility as it was.
                            if (this.DerivativesMsgDatas.Count > 0) myDataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;

                            // The grid's first visual child is taken as a Decorator holding its
                            // ScrollViewer, and the view is moved back to the first row. If the
                            // first child is not a Decorator, the scrolling is skipped.
                            Decorator decorator = VisualTreeHelper.GetChild(this.myDataGrid, 0) as Decorator;
                            if (decorator != null)
                            {
                                ScrollViewer scrollViewer = decorator.Child as ScrollViewer;
                                scrollViewer.ScrollToTop();
                            }
                        }
                    }
                }
                // The overlay is hidden after every call, including for a missing or ignored file.
                // It therefore disappears after the first reply, even while other sub-accounts
                // have not answered.
                this.border_loading.Visibility = Visibility.Hidden;
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Handles the message groups subscribed in the constructor and in UserControl_Loaded,
        /// choosing the action by the Group name. A null Group throws, and the exception is logged
        /// below.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                
                if (Group.ToString() == "OrderManager_QueryDerivativesMsg")
                {
                    if(MsgData != null)
                    {
                        // MsgData is taken as the full path of the reply file.
                        string query_file = MsgData.ToString();
                        this.ShowDataFromFile(query_file);
                    }
                }
                else if(Group.ToString() == "OrderManager_QueryDerivativesMsg_Error")
                {
                    if (MsgData != null)
                    {
                        // The code is upper-cased and the ERROR: prefix removed before it is
                        // matched. For example, "error:-300" becomes "-300".
                        string msg_type = MsgData.ToString().ToUpper().Replace("ERROR:", "");
                        this.ShowQueryFaileMessageWindow(msg_type);
                    }
                }
                else if (Group.ToString() == "OrderManager_OnAccountUpdate")
                {
                    // Rebuilding the account list keeps the grid when the current account still
                    // exists, and resets the grid otherwise.
                    this.OnAccountUpdate();
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // MsgData is read as font size and row height joined by '|'. For example,
                    // "16|34" sets font size 16 and row height 34. A missing part or a non-numeric
                    // part throws, and the exception is logged below.
                    string[] ss = MsgData.ToString().Split('|');
                    this.myDataGrid.FontSize = Convert.ToInt32(ss[0]);
                    this.myDataGrid.RowHeight = Convert.ToInt32(ss[1]);
                    // Width recalculation is queued at ApplicationIdle, so it runs after work
                    // queued at higher priorities, including layout of the new sizes.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, (ThreadStart)(() =>
                    {
                        try
                        {
                            // Setting each width to 0 and then back to Auto makes the grid measure
                            // the column again. Assigning Auto to a column that is already Auto
                            // would not change anything. Only Width changes here, so columns
                            // hidden by ShowDataFromFile stay hidden.
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                myDataGrid.Columns[i].Width = new DataGridLength(0);
                                myDataGrid.Columns[i].Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                            }
                            this.myDataGrid.UpdateLayout();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Shows a dialog for recognised error codes and hides the loading overlay. The work goes
        /// through the control's Dispatcher, so it runs on the UI thread whichever thread calls
        /// this method.
        /// </summary>
        private void ShowQueryFaileMessageWindow(string msg_type)
        {
            Func.SystemLogger(LogStatus.Debug, this, new string[] { "[ShowQueryFaileMessageWindow] msg_type=" + msg_type });
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                try
                {
                    // Codes map to dialog kinds: "-300" to 14, "-400" to 15 and "0" to 16. Any
                    // other code shows no dialog, but the overlay is still hidden below.
                    int kindMsgType = -1;
                    if (msg_type == "-300")
                    {
                        kindMsgType = 14;
                    }
                    else if(msg_type == "-400")
                    {
                        kindMsgType = 15;
                    }
                    else if (msg_type == "0")//empty data
                    {
                        kindMsgType = 16;
                    }
                    if(kindMsgType > 0)
                    {
                        DialogWindow dialog_window = new DialogWindow(kindMsgType, true, "", "");
                        dialog_window.Owner = System.Windows.Application.Current.MainWindow;
                        // The chosen account is placed in front of the dialog's first text. For
                        // example, m_broker_acc "B-123" is split at the first '-' into broker B
                        // and account 123. If Common.dict_broker_id_name maps B to name N, the
                        // text begins with "N-123"; otherwise it begins with "B-123". A key with
                        // no '-', or one starting with '-', is placed in front as it stands.
                        if(this.m_broker_acc != "")
                        {
                            string broker = "";
                            string account = "";
                            if(m_broker_acc.IndexOf('-') > 0)
                            {
                                int idx_pos = m_broker_acc.IndexOf('-');
                                broker = m_broker_acc.Substring(0, idx_pos);
                                account = m_broker_acc.Substring(idx_pos + 1);
                                if(Common.dict_broker_id_name.ContainsKey(broker))
                                {
                                    broker = Common.dict_broker_id_name[broker];
                                    dialog_window.text1.Text = broker + "-" + account + " " + dialog_window.text1.Text;
                                }
                                else
                                {
                                    dialog_window.text1.Text = m_broker_acc + " " + dialog_window.text1.Text;
                                }
                            }
                            else
                            {
                                dialog_window.text1.Text = m_broker_acc + " " + dialog_window.text1.Text;
                            }
                        }                        
                        // ShowDialog returns only when the dialog closes, so the overlay is hidden
                        // after the user dismisses it.
                        dialog_window.ShowDialog();
                    }
                    this.border_loading.Visibility = Visibility.Hidden;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
        }
        /// <summary>
        /// Builds the grid's context menu. subitem_Click recognises the item by its Tag of 2. Any
        /// exception while building the item is logged, and the menu is returned without it,
        /// because the item is added only as the last step.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu menu = new ContextMenu();
            try
            {
                //view column setting
                MenuItem subItem = new MenuItem();
                // The header text comes from a resource key, with "Column Setting" as the fallback
                // text.
                subItem.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                subItem.Tag = 2;
                subItem.FontSize = 14;
                subItem.Click += new RoutedEventHandler(subitem_Click);
                Image img_setting = new Image();
                // The icon is loaded from the absolute application dictionaries folder and drawn
                // at 16 by 16.
                img_setting.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/tool.png", System.Drawing.Imaging.ImageFormat.Png, true);
                img_setting.Height = 16.0;
                img_setting.Width = 16.0;
                subItem.Icon = img_setting;
                menu.Items.Add(subItem);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            return menu;
        }
        /// <summary>
        /// Routes menu clicks by Tag, and only Tag 2 has an action. A Tag that is not an integer
        /// makes int.Parse throw, and the exception is logged.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menu = sender as MenuItem;
                int tag = int.Parse(menu.Tag.ToString());
                if (tag == 2)
                {
                    Point p = Mouse.GetPosition(menu);
                    Point pScreen = menu.PointToScreen(p);
                    ShowSettingWindow(pScreen);
                }                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Opens ColumnSettingWindow modally and passes this control to it. ShowDialog returns only
        /// after that window closes.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow window = new ColumnSettingWindow(this);
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
