/*
 * Lets the user pick a broker account and a date range, then sends a statement or delivery query
 * through TradeAPI.GeneralQuery for each of that account's sub-accounts and shows the
 * comma-separated reply files in a DataGrid, with up to 50 fields per row. The numeric prefix of
 * the control's Tag, parsed on the first Loaded event, decides which of the two query kinds and
 * reply messages an instance uses. btn_query_Click records each pending query in dict_query_file.
 * Replies come back through OnFrameworkMessageEx as a file path or an error code, and
 * ShowDataFromFile accepts a file only if it matches a pending entry for the selected account,
 * appending its rows to the shared stateDatas collection. Changing the account, from the combo box
 * or from an account-update message, resets the grid and the collection, and the loading overlay
 * stays up from a query until a reply or error is handled.
 */
using I4Framework;
using TCoreAPI;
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

namespace Order
{
    public partial class Statement : UserControl
    {
        #region member variable
        /// <summary>
        /// Query kind parsed from the text before the first ':' in Tag. A value of 1 uses the
        /// QueryStatement request and messages, and 2 uses the QueryDeliver ones. Any other value,
        /// including the 0 left after a failed parse, registers neither reply message and sends no
        /// query.
        /// </summary>
        int m_type;

        /// <summary>
        /// Key of the account chosen in comboBox_account, read from the item's Tag, which holds a
        /// key of Common.accountMap. An empty string means no account: btn_query_Click then sends
        /// nothing, and the failure dialog shows no account prefix.
        /// </summary>
        private string m_broker_acc = "";

        /// <summary>
        /// Rows shown in myDataGrid. Rows from every accepted reply file of one query accumulate
        /// here. A reset replaces the collection with a new instance and sets ItemsSource to null,
        /// and ShowDataFromFile binds the new instance when the first rows arrive.
        /// </summary>
        private ObservableCollection<CommonGenerayQueryData> stateDatas = new ObservableCollection<CommonGenerayQueryData>();
        /// <summary>
        /// Pending replies for the current query, keyed "subaccount_start_end" with the sub-account
        /// as value. btn_query_Click fills it and ShowDataFromFile removes an entry as it shows
        /// that file. Each expected file is therefore shown at most once, and a file that matches
        /// no entry is ignored.
        /// </summary>
        private Dictionary<string, string> dict_query_file = new Dictionary<string, string>();
        #endregion

        /// <summary>
        /// Applies the configured font size and row height to the grid, themes the loading overlay,
        /// subscribes to the account-update and size-change messages and attaches the right-click
        /// menu. Query-specific messages are registered later in UserControl_Loaded, because they
        /// depend on Tag, which is not read here.
        /// </summary>
        public Statement()
        {
            this.InitializeComponent();

            int FontSize = 14;
            int RowHeight = 30;
            // TryParse overwrites the initial 14 and 30 in every case, and on text that is not an
            // integer it sets them to 0. The checks below turn 0 or less back into the defaults:
            // "abc" gives 0 and then 14, and "-2" gives -2 and then 14.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out FontSize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out RowHeight);
            if (FontSize <= 0)
            {
                FontSize = 14;
            }
            if (RowHeight <= 0)
            {
                RowHeight = 30;
            }
            myDataGrid.FontSize = FontSize;
            myDataGrid.RowHeight = RowHeight;

            // Only the Dark resource set gets the MainPageBG brush on the loading overlay; other
            // themes keep whatever background the overlay already has.
            if (Common.AppExtendedResources == "Dark")
            {
                border_loading.Background = (Func.GetResource("MainPageBG") as SolidColorBrush);
            }

            // These group names are the ones OnFrameworkMessageEx compares against. An account
            // update rebuilds the combo box, and a size change resizes the grid's font, rows and
            // columns.
            Func.RegisterMessage(this, "OrderManager_OnAccountUpdate");
            Func.RegisterMessage(this, "OrderManager_SizeChange");

            //右鍵功能
            myDataGrid.ContextMenu = this.CreateContentMenu();
        }

        /// <summary>
        /// Guards the one-time setup in UserControl_Loaded. A WPF Loaded event can fire again each
        /// time the control is put back into the visual tree, for example when its tab is selected
        /// again. Only the date-range reset runs on every load.
        /// </summary>
        private bool isFirstLoad = true;
        #region event
        /// <summary>
        /// On the first load it reads the query kind from Tag, registers the matching reply and
        /// error messages, shows the parent tab when its enable flag is on, and fills the account
        /// list. On every load it resets the date range to the last month up to today. Any
        /// exception is logged instead of being thrown.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    // With no Tag the control stays inert: m_type stays 0 and no query messages
                    // are registered. Because isFirstLoad is already false, later loads do not
                    // retry. The early return also skips the date setup on this first load, though
                    // later loads still run it.
                    if (this.Tag == null)
                    {
                        return;
                    }

                    string type = this.Tag.ToString();
                    // Only the text before the first ':' counts, so a Tag of "2:anything" gives 2.
                    // A Tag without a ':' is parsed whole.
                    string[] split = type.Split(':');
                    type = split[0];
                    // A non-numeric prefix leaves m_type at 0 and returns, with the same effect as
                    // a missing Tag.
                    if (!int.TryParse(type, out m_type))
                    {
                        return;
                    }


                    // Reply and error messages are registered only for the kind this instance
                    // serves. A statement control therefore never receives deliver replies, and
                    // the reverse holds too.
                    if (m_type == 1)
                    {
                        Func.RegisterMessage(this, "OrderManager_QueryStatement");
                        Func.RegisterMessage(this, "OrderManager_QueryStatement_Error");
                    }
                    else if (m_type == 2)
                    {
                        Func.RegisterMessage(this, "OrderManager_QueryDeliver");
                        Func.RegisterMessage(this, "OrderManager_QueryDeliver_Error");
                    }

                    // This code only ever makes the parent tab visible, never hides it. It does so
                    // only when the stored flag is exactly "1" for this instance's query kind. A
                    // control whose Parent is not a TabItem is left alone.
                    string EnableQueryStatement = Func.GetAppGlobalPermanentData("EnableQueryStatement", "0");
                    if (EnableQueryStatement == "1" && m_type == 1)
                    {
                        if (this.Parent != null)
                        {
                            TabItem tabItem = this.Parent as TabItem;
                            if (tabItem != null)
                            {
                                tabItem.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    string EnableQueryDeliver = Func.GetAppGlobalPermanentData("EnableQueryDeliver", "0");
                    if (EnableQueryDeliver == "1" && m_type == 2)
                    {
                        if (this.Parent != null)
                        {
                            TabItem tabItem = this.Parent as TabItem;
                            if (tabItem != null)
                            {
                                tabItem.Visibility = Visibility.Visible;
                            }
                        }
                    }

                    // The account list is filled after m_type is set. m_broker_acc is still empty
                    // on the first load, so the usual result is that the first account gets
                    // selected and the grid starts empty.
                    OnAccountUpdate();
                }

                // Formatting to yyyy/MM/dd and converting back drops the time part, giving today
                // at midnight. That value caps both calendars so they display no day after today.
                DateTime dt_today = System.Convert.ToDateTime(System.DateTime.Now.ToString("yyyy/MM/dd"));
                datePicker_start.DisplayDateEnd = dt_today;
                datePicker_end.DisplayDateEnd = dt_today;

                // The default range runs one calendar month back to today. AddMonths clamps the
                // day, so from the 31st it lands on the last day of a shorter previous month.
                // These dates are reset on every Loaded event, so coming back to the control
                // replaces a range the user had picked.
                DateTime start_day = dt_today.AddMonths(-1);
                datePicker_start.SelectedDate = start_day;
                DateTime end_day = dt_today;
                datePicker_end.SelectedDate = end_day;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LogError, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the account combo box from Common.accountMap and keeps the current account
        /// selected if it still exists. Otherwise it falls back to the first account, or to none,
        /// and clears the grid. It runs on the first load and on every OrderManager_OnAccountUpdate
        /// message.
        /// </summary>
        private void OnAccountUpdate()
        {
            try
            {
                // The handler is detached during the rebuild because Items.Clear and the
                // SelectedIndex assignments raise SelectionChanged. Otherwise Clear would set
                // m_broker_acc to "" before the loop compares each key with it. The current
                // selection would be lost and the grid cleared even when the account still exists.
                comboBox_account.SelectionChanged -= new SelectionChangedEventHandler(comboBox_account_SelectionChanged);
                int index = -1;

                comboBox_account.Items.Clear();
                // The combo box follows the enumeration order of Common.accountMap's keys.
                foreach (string broker_acc in Common.accountMap.Keys)
                {
                    string showString = "";
                    // Display text precedence: a configured show name comes first. Next, accounts
                    // starting with "1998_" or "1999_" are shown whole. Otherwise the text after
                    // the first '-' is shown. An Account of "B-123" shows "123", and "B-123-4"
                    // also shows "123" because only the second segment is taken. An Account with
                    // no '-' is shown whole.
                    if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(broker_acc))
                    {
                        showString = ToggleButtons.dict_brokerAcc_showName[broker_acc];
                    }
                    else if (Common.accountMap[broker_acc].Account.StartsWith("1998_") || Common.accountMap[broker_acc].Account.StartsWith("1999_"))
                    {
                        showString = Common.accountMap[broker_acc].Account;
                    }
                    else
                    {
                        string[] items = Common.accountMap[broker_acc].Account.Split(new char[] { '-' });
                        if (items.Length > 1)
                        {
                            showString = items[1];
                        }
                        else
                        {
                            showString = Common.accountMap[broker_acc].Account;
                        }
                    }

                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = showString;
                    // Tag stores the accountMap key itself, not the display text. SelectionChanged
                    // and the fallback below read m_broker_acc back from it.
                    item.Tag = broker_acc;

                    comboBox_account.Items.Add(item);

                    // Records where the previously selected account lands in the rebuilt list.
                    // Dictionary keys are unique, so at most one item matches.
                    if (m_broker_acc == broker_acc)
                    {
                        index = comboBox_account.Items.IndexOf(item);
                    }
                }
                // A found account is reselected silently and its grid contents are kept. Otherwise
                // the old data belongs to an account that is gone. The first account is then
                // picked and the grid, the row collection and the overlay are reset. With an empty
                // map the control ends with no account.
                if (index >= 0)
                {
                    comboBox_account.SelectedIndex = index;
                }
                else
                {
                    // m_broker_acc is set here directly, because the detached handler will not
                    // update it when SelectedIndex changes.
                    if (comboBox_account.Items.Count > 0)
                    {
                        comboBox_account.SelectedIndex = 0;
                        ComboBoxItem cbi = (ComboBoxItem)comboBox_account.Items[0];
                        m_broker_acc = (string)cbi.Tag;
                    }
                    else
                    {
                        // No accounts at all: btn_query_Click returns early while this stays
                        // empty.
                        m_broker_acc = "";
                    }

                    myDataGrid.ItemsSource = null;
                    stateDatas = new ObservableCollection<CommonGenerayQueryData>();

                    border_loading.Visibility = Visibility.Collapsed;
                }

                // Reattached only after SelectedIndex is set, so the programmatic selection above
                // does not run the handler and clear the grid.
                comboBox_account.SelectionChanged += new SelectionChangedEventHandler(comboBox_account_SelectionChanged);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LogError, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts a query for the selected account over the chosen dates. It clears the grid and
        /// the pending entries, shows the loading overlay, and sends one GeneralQuery per
        /// sub-account. Results arrive later, each on its own, through OnFrameworkMessageEx, so
        /// nothing is displayed here.
        /// </summary>
        private void btn_query_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grid is emptied and its headers hidden before the account check, so pressing
                // Query with no account still clears the view. Headers come back in
                // ShowDataFromFile once a reply adds rows.
                myDataGrid.ItemsSource = null;
                stateDatas = new ObservableCollection<CommonGenerayQueryData>();
                // Keys hold only the sub-account and the dates. Querying the same range again
                // re-adds the same keys, so a late reply to the earlier identical query can take
                // an entry before the new reply arrives.
                dict_query_file.Clear();
                myDataGrid.HeadersVisibility = DataGridHeadersVisibility.None;

                // With no account the method returns here, before the overlay is shown.
                if (m_broker_acc == "")
                {
                    return;
                }

                border_loading.Visibility = Visibility.Visible;
                string AppDictionariesRPath = Prop.AppDictionariesRPath;
                // The GIF is loaded from the application's launch folder through a pack
                // siteoforigin URI under AppDictionariesRPath. The overlay stays visible until
                // ShowDataFromFile, ShowQueryFaileMessageWindow or an account change hides it.
                image_loading.GifSource = "pack://siteoforigin:,,,/" + AppDictionariesRPath + @"Images/loading.gif";

                // The selected account expands into its sub-accounts. Each gets its own query and
                // its own reply file, and rows from all of them are appended to the same grid.
                List<string> list_acc = Common.GetSubBrokerAccountList(m_broker_acc);
                // Both dates are formatted yyyyMMdd to match the query parameters and the
                // file-name parts parsed in ShowDataFromFile. SelectedDate.Value throws if a
                // picker has no date, and the catch below logs that.
                string start_date = datePicker_start.SelectedDate.Value.ToString("yyyyMMdd");
                string end_date = datePicker_end.SelectedDate.Value.ToString("yyyyMMdd");
                foreach (string broker_acc in list_acc)
                {
                    // The key format matches the one ShowDataFromFile rebuilds from a reply file
                    // name: sub-account "B-123" with start S and end E gives "B-123_S_E". Entries
                    // are added even when m_type is neither 1 nor 2, although no query is then
                    // sent.
                    dict_query_file[broker_acc + "_" + start_date + "_" + end_date] = broker_acc;
                    if (m_type == 1)
                    {
                        // The dates travel as two key=value pairs joined by '&', named START_DATE
                        // and END_DATE.
                        string qparam = "START_DATE=" + start_date + "&END_DATE=" + end_date;
                        int method = 1;
                        // The result is not used here; the answer comes back as one of the two
                        // messages registered in UserControl_Loaded and is handled by
                        // OnFrameworkMessageEx.
                        ToggleButtons.TradeAPI.GeneralQuery(method, "QueryStatement", qparam, 1, broker_acc);
                        Func.SystemLogger(Define.LogStatus.LogTrace, this, $"TradeAPI.GeneralQuery QueryStatement {broker_acc} param={qparam}");
                    }
                    else if (m_type == 2)
                    {
                        string qparam = "START_DATE=" + start_date + "&END_DATE=" + end_date;
                        int method = 1;
                        ToggleButtons.TradeAPI.GeneralQuery(method, "QueryDeliver", qparam, 1, broker_acc);
                        Func.SystemLogger(Define.LogStatus.LogTrace, this, $"TradeAPI.GeneralQuery QueryDeliver {broker_acc} param={qparam}");
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LogError, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Takes the new account key from the selected item's Tag, or "" when nothing is selected,
        /// and wipes the grid and the row collection so one account's results are not left under
        /// another. dict_query_file is not cleared here; the sub-account check in ShowDataFromFile
        /// is what rejects the old account's replies.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection occurs when the list is empty or has just been cleared; the
                // control then has no account.
                if (comboBox_account.SelectedItem == null)
                {
                    m_broker_acc = "";
                }
                else
                {
                    ComboBoxItem cbi = (ComboBoxItem)comboBox_account.SelectedItem;
                    m_broker_acc = (string)cbi.Tag;
                }
                myDataGrid.ItemsSource = null;
                stateDatas = new ObservableCollection<CommonGenerayQueryData>();
                myDataGrid.HeadersVisibility = DataGridHeadersVisibility.None;

                // Hiding the overlay means a query still in flight for the previous account no
                // longer shows as loading.
                border_loading.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LogError, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 網路訊息區 OnFrameworkMessageEx
        /// <summary>
        /// Dispatches framework messages by their Group name. A reply file path is shown, an error
        /// text becomes a failure dialog, an account update rebuilds the combo box, and a size
        /// change restyles the grid. Other group names are ignored, and replies or errors with a
        /// null MsgData are skipped.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Statement and deliver replies share one path because both arrive as files in the
                // same layout. An instance only receives the pair it registered for.
                if (Group.ToString() == "OrderManager_QueryStatement" || Group.ToString() == "OrderManager_QueryDeliver")
                {
                    if (MsgData != null)
                    {
                        // For a reply, MsgData is the path of the result file; ShowDataFromFile
                        // decides whether it belongs to the current query.
                        string file = MsgData.ToString();
                        ShowDataFromFile(file);
                    }
                }
                else if (Group.ToString() == "OrderManager_QueryStatement_Error" || Group.ToString() == "OrderManager_QueryDeliver_Error")
                {
                    if (MsgData != null)
                    {
                        // Upper-casing first lets the "ERROR:" prefix be removed in any letter
                        // case. For example "error:-300" becomes "-300", which
                        // ShowQueryFaileMessageWindow maps to dialog code 14.
                        string query_faile_code = MsgData.ToString().ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(query_faile_code);
                    }
                }
                else if (Group.ToString() == "OrderManager_OnAccountUpdate")
                {
                    OnAccountUpdate();
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // MsgData is "fontSize|rowHeight", so "16|32" sets font 16 and row height 32.
                    // Unlike the constructor, this has no fallback for 0 or negative values, and
                    // text that does not parse throws and is logged by the outer catch.
                    string[] senddatas = MsgData.ToString().Split('|');
                    myDataGrid.FontSize = Convert.ToInt32(senddatas[0]);
                    myDataGrid.RowHeight = Convert.ToInt32(senddatas[1]);

                    // The width reset is queued at ApplicationIdle so it runs after the new font
                    // and row height are applied. Setting each width to 0 and then back to Auto
                    // makes the grid size the columns again for the new font instead of keeping
                    // the old widths.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                myDataGrid.Columns[i].Width = 0;
                                myDataGrid.Columns[i].Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                            }

                            // UpdateLayout applies the new widths at once instead of waiting for
                            // the next layout pass.
                            myDataGrid.UpdateLayout();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.LogError, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LogError, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads one reply file and appends its rows to the grid. The file name without extension
        /// must be prefix_subaccount_start_end. The file is accepted only if that sub-account
        /// belongs to the selected account and its key is still pending. Lines starting with "*"
        /// set column headers, "**" lines are skipped, and every other line is a comma-separated
        /// row; the loading overlay is hidden at the end whether or not the file was used.
        /// </summary>
        private void ShowDataFromFile(string file)
        {
            try
            {
                // A path that does not exist shows nothing, but the overlay is still hidden below.
                if (File.Exists(file))
                {
                    FileInfo fileInfo = new FileInfo(file);
                    // Replace removes the extension text, so a name like "Q_B-123_S_E.ext" becomes
                    // "Q_B-123_S_E".
                    string fileName = fileInfo.Name.Replace(fileInfo.Extension, "");
                    string[] items = fileName.Split(new char[] { '_' });
                    // At least four parts are needed: a leading prefix, the sub-account, the start
                    // date and the end date. With fewer parts the file is ignored.
                    if (items.Length >= 4)
                    {
                        // Dates are taken from the end: the second-to-last part is the start and
                        // the last is the end, the same order btn_query_Click used in its key.
                        string date2 = items[items.Length - 2];
                        string date1 = items[items.Length - 1];
                        // The sub-account is found by removing the prefix and both dates instead
                        // of by index, so a sub-account containing underscores survives whole.
                        // "Q_1999_7_S_E" splits into five parts and yields "1999_7".
                        string sub_acc = fileName.Replace(items[0] + "_", "").Replace("_" + date2, "").Replace("_" + date1, "");
                        // Recomputed from the account selected now, not from the one the query was
                        // sent for.
                        List<string> dicAccANO = Common.GetSubBrokerAccountList(m_broker_acc);
                        // Only files for a sub-account of the account selected now are shown. A
                        // reply that arrives after the user has switched accounts is dropped here,
                        // and its rows never mix into the new account's grid. So is a reply to
                        // an earlier query.
                        if (dicAccANO.Contains(sub_acc) && dict_query_file.Remove(sub_acc + "_" + date2 + "_" + date1))
                        {
                            int tabCount = 0;

                            // The using block closes the reader even when a line throws, for
                            // example on a header with more names than the grid has columns.
                            using (StreamReader sr = new StreamReader(file))
                            {
                                string line = null;
                                while ((line = sr.ReadLine()) != null)
                                {
                                    // Checked before the single-star case, because a "**" line
                                    // also starts with "*".
                                    if (line.StartsWith("**"))
                                    {
                                        continue;
                                    }

                                    //設定欄位。
                                    if (line.StartsWith("*"))
                                    {
                                        // A header such as "*Date,Qty,Price" names and shows
                                        // columns 0 to 2 at auto width. The second loop collapses
                                        // columns 3 up to the one before the last, and leaves the
                                        // last grid column untouched. A later header line, in this
                                        // file or another one, overwrites the earlier names.
                                        string[] names = line.Substring(1).Split(new char[] { ',' });
                                        for (int i = 0; i < names.Length; i++)
                                        {
                                            string name = names[i];
                                            myDataGrid.Columns[i].Header = name;
                                            myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                            myDataGrid.Columns[i].Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                                        }
                                        for (int i = names.Length; i < myDataGrid.Columns.Count - 1; i++)
                                        {
                                            myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                                            myDataGrid.Columns[i].Width = 0;
                                        }
                                        continue;
                                    }

                                    // A plain comma split with no quoting, so a comma inside a
                                    // value splits it in two and shifts every later field.
                                    string[] items2 = line.Split(new char[] { ',' });
                                    tabCount = items2.Length;

                                    // Fields f1 to f50 take positions 0 to 49. A short line leaves
                                    // the rest as empty strings, and fields past the 50th are
                                    // dropped, so the row constructor always receives 50 values.
                                    string f1 = "";
                                    if (items2.Length >= 1)
                                    {
                                        f1 = items2[0];
                                    }

                                    string f2 = "";
                                    if (items2.Length >= 2)
                                    {
                                        f2 = items2[1];
                                    }

                                    string f3 = "";
                                    if (items2.Length >= 3)
                                    {
                                        f3 = items2[2];
                                    }

                                    string f4 = "";
                                    if (items2.Length >= 4)
                                    {
                                        f4 = items2[3];
                                    }

                                    string f5 = "";
                                    if (items2.Length >= 5)
                                    {
                                        f5 = items2[4];
                                    }

                                    string f6 = "";
                                    if (items2.Length >= 6)
                                    {
                                        f6 = items2[5];
                                    }

                                    string f7 = "";
                                    if (items2.Length >= 7)
                                    {
                                        f7 = items2[6];
                                    }

                                    string f8 = "";
                                    if (items2.Length >= 8)
                                    {
                                        f8 = items2[7];
                                    }

                                    string f9 = "";
                                    if (items2.Length >= 9)
                                    {
                                        f9 = items2[8];
                                    }

                                    string f10 = "";
                                    if (items2.Length >= 10)
                                    {
                                        f10 = items2[9];
                                    }

                                    string f11 = "";
                                    if (items2.Length >= 11)
                                    {
                                        f11 = items2[10];
                                    }

                                    string f12 = "";
                                    if (items2.Length >= 12)
                                    {
                                        f12 = items2[11];
                                    }

                                    string f13 = "";
                                    if (items2.Length >= 13)
                                    {
                                        f13 = items2[12];
                                    }

                                    string f14 = "";
                                    if (items2.Length >= 14)
                                    {
                                        f14 = items2[13];
                                    }


                                    string f15 = "";
                                    if (items2.Length >= 15)
                                    {
                                        f15 = items2[14];
                                    }

                                    string f16 = "";
                                    if (items2.Length >= 16)
                                    {
                                        f16 = items2[15];
                                    }

                                    string f17 = "";
                                    if (items2.Length >= 17)
                                    {
                                        f17 = items2[16];
                                    }

                                    string f18 = "";
                                    if (items2.Length >= 18)
                                    {
                                        f18 = items2[17];
                                    }

                                    string f19 = "";
                                    if (items2.Length >= 19)
                                    {
                                        f19 = items2[18];
                                    }

                                    string f20 = "";
                                    if (items2.Length >= 20)
                                    {
                                        f20 = items2[19];
                                    }

                                    string f21 = "";
                                    if (items2.Length >= 21)
                                    {
                                        f21 = items2[20];
                                    }

                                    string f22 = "";
                                    if (items2.Length >= 22)
                                    {
                                        f22 = items2[21];
                                    }

                                    string f23 = "";
                                    if (items2.Length >= 23)
                                    {
                                        f23 = items2[22];
                                    }

                                    string f24 = "";
                                    if (items2.Length >= 24)
                                    {
                                        f24 = items2[23];
                                    }

                                    string f25 = "";
                                    if (items2.Length >= 25)
                                    {
                                        f25 = items2[24];
                                    }

                                    string f26 = "";
                                    if (items2.Length >= 26)
                                    {
                                        f26 = items2[25];
                                    }

                                    string f27 = "";
                                    if (items2.Length >= 27)
                                    {
                                        f27 = items2[26];
                                    }

                                    string f28 = "";
                                    if (items2.Length >= 28)
                                    {
                                        f28 = items2[27];
                                    }

                                    string f29 = "";
                                    if (items2.Length >= 29)
                                    {
                                        f29 = items2[28];
                                    }

                                    string f30 = "";
                                    if (items2.Length >= 30)
                                    {
                                        f30 = items2[29];
                                    }


                                    string f31 = "";
                                    if (items2.Length >= 31)
                                    {
                                        f31 = items2[30];
                                    }

                                    string f32 = "";
                                    if (items2.Length >= 32)
                                    {
                                        f32 = items2[31];
                                    }

                                    string f33 = "";
                                    if (items2.Length >= 33)
                                    {
                                        f33 = items2[32];
                                    }

                                    string f34 = "";
                                    if (items2.Length >= 34)
                                    {
                                        f34 = items2[33];
                                    }

                                    string f35 = "";
                                    if (items2.Length >= 35)
                                    {
                                        f35 = items2[34];
                                    }

                                    string f36 = "";
                                    if (items2.Length >= 36)
                                    {
                                        f36 = items2[35];
                                    }

                                    string f37 = "";
                                    if (items2.Length >= 37)
                                    {
                                        f37 = items2[36];
                                    }

                                    string f38 = "";
                                    if (items2.Length >= 38)
                                    {
                                        f38 = items2[37];
                                    }

                                    string f39 = "";
                                    if (items2.Length >= 39)
                                    {
                                        f39 = items2[38];
                                    }

                                    string f40 = "";
                                    if (items2.Length >= 40)
                                    {
                                        f40 = items2[39];
                                    }

                                    string f41 = "";
                                    if (items2.Length >= 41)
                                    {
                                        f41 = items2[40];
                                    }

                                    string f42 = "";
                                    if (items2.Length >= 42)
                                    {
                                        f42 = items2[41];
                                    }

                                    string f43 = "";
                                    if (items2.Length >= 43)
                                    {
                                        f43 = items2[42];
                                    }

                                    string f44 = "";
                                    if (items2.Length >= 44)
                                    {
                                        f44 = items2[43];
                                    }

                                    string f45 = "";
                                    if (items2.Length >= 45)
                                    {
                                        f45 = items2[44];
                                    }


                                    string f46 = "";
                                    if (items2.Length >= 46)
                                    {
                                        f46 = items2[45];
                                    }

                                    string f47 = "";
                                    if (items2.Length >= 47)
                                    {
                                        f47 = items2[46];
                                    }

                                    string f48 = "";
                                    if (items2.Length >= 48)
                                    {
                                        f48 = items2[47];
                                    }

                                    string f49 = "";
                                    if (items2.Length >= 49)
                                    {
                                        f49 = items2[48];
                                    }

                                    string f50 = "";
                                    if (items2.Length >= 50)
                                    {
                                        f50 = items2[49];
                                    }

                                    // Fetched once per data line and applied to any column in
                                    // which a value below looks like a decimal.
                                    Style rightStyle = Func.GetResource("RightAlignedCellStyle") as Style;
                                    // A field counts as a decimal when a '.' appears after the
                                    // first character and the text ends in "00". "1234.500" and
                                    // "0.00" qualify; ".00", "12.50" and "100" do not. A
                                    // qualifying value that also parses as decimal is replaced by
                                    // the text of Common.Normalize's result. One that does not
                                    // parse keeps its text.
                                    if (f1.IndexOf('.') > 0 && f1.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f1, out value))
                                        {
                                            f1 = Common.Normalize(value).ToString();
                                        }
                                        // The right alignment is set on the whole column, even
                                        // when the parse failed. Nothing in this control resets
                                        // it, so it stays for later rows, files and queries.
                                        myDataGrid.Columns[0].CellStyle = rightStyle;
                                    }
                                    // Same rule for the other fields; each field fN is checked
                                    // against its own text and styles Columns[N-1].
                                    if (f2.IndexOf('.') > 0 && f2.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f2, out value))
                                        {
                                            f2 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[1].CellStyle = rightStyle;
                                    }
                                    if (f3.IndexOf('.') > 0 && f3.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f3, out value))
                                        {
                                            f3 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[2].CellStyle = rightStyle;
                                    }
                                    if (f4.IndexOf('.') > 0 && f4.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f4, out value))
                                        {
                                            f4 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[3].CellStyle = rightStyle;
                                    }
                                    if (f5.IndexOf('.') > 0 && f5.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f5, out value))
                                        {
                                            f5 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[4].CellStyle = rightStyle;
                                    }
                                    if (f6.IndexOf('.') > 0 && f6.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f6, out value))
                                        {
                                            f6 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[5].CellStyle = rightStyle;
                                    }
                                    if (f7.IndexOf('.') > 0 && f7.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f7, out value))
                                        {
                                            f7 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[6].CellStyle = rightStyle;
                                    }
                                    if (f8.IndexOf('.') > 0 && f8.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f8, out value))
                                        {
                                            f8 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[7].CellStyle = rightStyle;
                                    }
                                    if (f9.IndexOf('.') > 0 && f9.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f9, out value))
                                        {
                                            f9 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[8].CellStyle = rightStyle;
                                    }
                                    if (f10.IndexOf('.') > 0 && f10.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f10, out value))
                                        {
                                            f10 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[9].CellStyle = rightStyle;
                                    }
                                    if (f11.IndexOf('.') > 0 && f11.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f11, out value))
                                        {
                                            f11 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[10].CellStyle = rightStyle;
                                    }
                                    if (f12.IndexOf('.') > 0 && f12.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f12, out value))
                                        {
                                            f12 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[11].CellStyle = rightStyle;
                                    }
                                    if (f13.IndexOf('.') > 0 && f13.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f13, out value))
                                        {
                                            f13 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[12].CellStyle = rightStyle;
                                    }
                                    if (f14.IndexOf('.') > 0 && f14.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f14, out value))
                                        {
                                            f14 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[13].CellStyle = rightStyle;
                                    }
                                    if (f15.IndexOf('.') > 0 && f15.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f15, out value))
                                        {
                                            f15 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[14].CellStyle = rightStyle;
                                    }
                                    if (f16.IndexOf('.') > 0 && f16.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f16, out value))
                                        {
                                            f16 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[15].CellStyle = rightStyle;
                                    }
                                    if (f17.IndexOf('.') > 0 && f17.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f17, out value))
                                        {
                                            f17 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[16].CellStyle = rightStyle;
                                    }
                                    if (f18.IndexOf('.') > 0 && f18.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f18, out value))
                                        {
                                            f18 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[17].CellStyle = rightStyle;
                                    }
                                    if (f19.IndexOf('.') > 0 && f19.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f19, out value))
                                        {
                                            f19 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[18].CellStyle = rightStyle;
                                    }
                                    if (f20.IndexOf('.') > 0 && f20.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f20, out value))
                                        {
                                            f20 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[19].CellStyle = rightStyle;
                                    }
                                    if (f21.IndexOf('.') > 0 && f21.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f21, out value))
                                        {
                                            f21 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[20].CellStyle = rightStyle;
                                    }
                                    if (f22.IndexOf('.') > 0 && f22.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f22, out value))
                                        {
                                            f22 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[21].CellStyle = rightStyle;
                                    }
                                    if (f23.IndexOf('.') > 0 && f23.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f23, out value))
                                        {
                                            f23 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[22].CellStyle = rightStyle;
                                    }
                                    if (f24.IndexOf('.') > 0 && f24.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f24, out value))
                                        {
                                            f24 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[23].CellStyle = rightStyle;
                                    }
                                    if (f25.IndexOf('.') > 0 && f25.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f25, out value))
                                        {
                                            f25 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[24].CellStyle = rightStyle;
                                    }
                                    if (f26.IndexOf('.') > 0 && f26.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f26, out value))
                                        {
                                            f26 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[25].CellStyle = rightStyle;
                                    }
                                    if (f27.IndexOf('.') > 0 && f27.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f27, out value))
                                        {
                                            f27 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[26].CellStyle = rightStyle;
                                    }
                                    if (f28.IndexOf('.') > 0 && f28.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f28, out value))
                                        {
                                            f28 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[27].CellStyle = rightStyle;
                                    }
                                    if (f29.IndexOf('.') > 0 && f29.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f29, out value))
                                        {
                                            f29 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[28].CellStyle = rightStyle;
                                    }
                                    if (f30.IndexOf('.') > 0 && f30.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f30, out value))
                                        {
                                            f30 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[29].CellStyle = rightStyle;
                                    }
                                    if (f31.IndexOf('.') > 0 && f31.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f31, out value))
                                        {
                                            f31 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[30].CellStyle = rightStyle;
                                    }
                                    if (f32.IndexOf('.') > 0 && f32.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f32, out value))
                                        {
                                            f32 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[31].CellStyle = rightStyle;
                                    }
                                    if (f33.IndexOf('.') > 0 && f33.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f33, out value))
                                        {
                                            f33 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[32].CellStyle = rightStyle;
                                    }
                                    if (f34.IndexOf('.') > 0 && f34.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f34, out value))
                                        {
                                            f34 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[33].CellStyle = rightStyle;
                                    }
                                    if (f35.IndexOf('.') > 0 && f35.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f35, out value))
                                        {
                                            f35 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[34].CellStyle = rightStyle;
                                    }
                                    if (f36.IndexOf('.') > 0 && f36.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f36, out value))
                                        {
                                            f36 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[35].CellStyle = rightStyle;
                                    }
                                    if (f37.IndexOf('.') > 0 && f37.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f37, out value))
                                        {
                                            f37 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[36].CellStyle = rightStyle;
                                    }
                                    if (f38.IndexOf('.') > 0 && f38.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f38, out value))
                                        {
                                            f38 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[37].CellStyle = rightStyle;
                                    }
                                    if (f39.IndexOf('.') > 0 && f39.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f39, out value))
                                        {
                                            f39 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[38].CellStyle = rightStyle;
                                    }
                                    if (f40.IndexOf('.') > 0 && f40.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f40, out value))
                                        {
                                            f40 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[39].CellStyle = rightStyle;
                                    }
                                    if (f41.IndexOf('.') > 0 && f41.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f41, out value))
                                        {
                                            f41 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[40].CellStyle = rightStyle;
                                    }
                                    if (f42.IndexOf('.') > 0 && f42.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f42, out value))
                                        {
                                            f42 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[41].CellStyle = rightStyle;
                                    }
                                    if (f43.IndexOf('.') > 0 && f43.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f43, out value))
                                        {
                                            f43 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[42].CellStyle = rightStyle;
                                    }
                                    if (f44.IndexOf('.') > 0 && f44.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f44, out value))
                                        {
                                            f44 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[43].CellStyle = rightStyle;
                                    }
                                    if (f45.IndexOf('.') > 0 && f45.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f45, out value))
                                        {
                                            f45 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[44].CellStyle = rightStyle;
                                    }
                                    if (f46.IndexOf('.') > 0 && f46.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f46, out value))
                                        {
                                            f46 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[45].CellStyle = rightStyle;
                                    }
                                    if (f47.IndexOf('.') > 0 && f47.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f47, out value))
                                        {
                                            f47 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[46].CellStyle = rightStyle;
                                    }
                                    if (f48.IndexOf('.') > 0 && f48.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f48, out value))
                                        {
                                            f48 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[47].CellStyle = rightStyle;
                                    }
                                    if (f49.IndexOf('.') > 0 && f49.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f49, out value))
                                        {
                                            f49 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[48].CellStyle = rightStyle;
                                    }
                                    // The fiftieth field maps to Columns[49], the last index this
                                    // rule touches. A column becomes right-aligned as soon as one
                                    // row in it qualifies, whatever the other rows hold.
                                    if (f50.IndexOf('.') > 0 && f50.EndsWith("00"))
                                    {
                                        decimal value;
                                        if (decimal.TryParse(f50, out value))
                                        {
                                            f50 = Common.Normalize(value).ToString();
                                        }
                                        myDataGrid.Columns[49].CellStyle = rightStyle;
                                    }

                                    // Each row starts with the sub-account, so rows from different
                                    // sub-accounts of one query can be told apart. Every accepted
                                    // file appends to the same collection until the next reset.
                                    stateDatas.Add(new CommonGenerayQueryData(sub_acc,
                                                                              f1, f2, f3, f4, f5, f6, f7, f8, f9, f10,
                                                                              f11, f12, f13, f14, f15, f16, f17, f18, f19, f20,
                                                                              f21, f22, f23, f24, f25, f26, f27, f28, f29, f30,
                                                                              f31, f32, f33, f34, f35, f36, f37, f38, f39, f40,
                                                                              f41, f42, f43, f44, f45, f46, f47, f48, f49, f50));
                                }
                            }


                            // Columns are shown or hidden by the field count of the last data
                            // line. With 50 fields, for example, columns 0 to 49 are shown and the
                            // star column at index 50 is collapsed. A file with no data lines
                            // leaves tabCount at 0, and the columns are then left as they were.
                            for (int i = 0; tabCount > 0 && i < myDataGrid.Columns.Count; i++)
                            {
                                if (i < tabCount)
                                {
                                    myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                                }
                            }

                            // Bound only once per reset. Later files add to the already bound
                            // ObservableCollection, whose change notifications update the grid.
                            if (myDataGrid.ItemsSource == null)
                            {
                                myDataGrid.ItemsSource = stateDatas;
                            }

                            // Headers are only switched on here, once any rows exist. A query
                            // whose files hold no data rows keeps them hidden as btn_query_Click
                            // left them.
                            if (stateDatas.Count > 0)
                            {
                                myDataGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
                            }

                            // The grid's first visual child is taken to be a Decorator wrapping
                            // the ScrollViewer, as in the default DataGrid template. With another
                            // template this lookup gives null and scrolling is skipped.
                            Decorator border = System.Windows.Media.VisualTreeHelper.GetChild(myDataGrid, 0) as Decorator;
                            if (border != null)
                            {
                                ScrollViewer scroll = border.Child as ScrollViewer;
                                // Each accepted file scrolls the view back to the first row.
                                scroll.ScrollToTop();
                            }
                        }
                    }
                }

                // Runs on every call, matched or not. With several sub-accounts, the first reply
                // processed hides the overlay while others may still be pending.
                border_loading.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LogError, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps a query error code to a dialog code, shows a modal dialog labelled with the
        /// selected account, then hides the loading overlay. The work is posted to the control's
        /// Dispatcher, so it runs on the UI thread after this method returns, while the trace log
        /// entry is written at once.
        /// </summary>
        public void ShowQueryFaileMessageWindow(string msg_type)
        {
            Func.SystemLogger(Define.LogStatus.LogTrace, this, "[ShowQueryFaileMessageWindow] msg_type=" + msg_type);
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    // Only "-300", "-400" and "0" produce a dialog, with codes 14, 15 and 16. Any
                    // other text leaves code at -1 and skips the dialog.
                    int code = -1;
                    if (msg_type == "-300")
                    {
                        code = 14;
                    }
                    else if (msg_type == "-400")
                    {
                        code = 15;
                    }
                    else if (msg_type == "0")
                    {
                        code = 16;
                    }

                    if (code > 0)
                    {
                        DialogWindow w = new DialogWindow(code, true, "", "");
                        // Owned by the main window, so the modal dialog stays in front of it.
                        w.Owner = System.Windows.Application.Current.MainWindow;

                        if (m_broker_acc != "")
                        {
                            string broker_id = "";
                            string account = "";
                            // Sets the prefix placed before the dialog text. When a '-' comes
                            // after the first character, the part before it is looked up in
                            // Common.dict_broker_id_name: "B-123" with a name N stored for "B"
                            // gives "N-123 ". Otherwise, or when no name is found, the whole key
                            // is used.
                            if (m_broker_acc.IndexOf('-') > 0)
                            {
                                int index = m_broker_acc.IndexOf('-');
                                broker_id = m_broker_acc.Substring(0, index);
                                account = m_broker_acc.Substring(index + 1);
                                if (Common.dict_broker_id_name.ContainsKey(broker_id))
                                {
                                    broker_id = Common.dict_broker_id_name[broker_id];
                                    w.text1.Text = broker_id + "-" + account + " " + w.text1.Text;
                                }
                                else
                                {
                                    w.text1.Text = m_broker_acc + " " + w.text1.Text;
                                }
                            }
                            else
                            {
                                w.text1.Text = m_broker_acc + " " + w.text1.Text;
                            }
                        }
                        // ShowDialog blocks until the dialog closes, so the overlay below is
                        // hidden only after that.
                        w.ShowDialog();
                    }

                    // Hidden even when no dialog was shown for an unknown code.
                    border_loading.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.LogError, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
        #endregion

        #region 右鍵功能
        /// <summary>
        /// Builds the grid's right-click menu with a single Column Setting entry and its icon. If
        /// building the entry throws, the error is logged and the menu is still returned, possibly
        /// empty.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu m = new ContextMenu();
            try
            {
                MenuItem item2 = new MenuItem();
                item2.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                // Tag 2 is the value subitem_Click checks to open the column settings.
                item2.Tag = 2;
                // Fixed at 14, whatever the configured grid font size is.
                item2.FontSize = 14; //設定成預設值。
                item2.Click += subitem_Click;
                System.Windows.Controls.Image image2 = new System.Windows.Controls.Image();
                // The icon is read from Images/tool.png under AppDictionariesAPath and drawn at 16
                // by 16.
                image2.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", ImageFormat.Png, true);
                image2.Height = 16;
                image2.Width = 16;
                item2.Icon = image2;
                m.Items.Add(item2);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LogError, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return m;
        }

        /// <summary>
        /// Handles clicks on the context menu entries by their Tag; Tag 2 opens the column settings
        /// window. The Tag is read with int.Parse, so a non-numeric Tag throws and the catch logs
        /// it.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem subitem = sender as MenuItem;
                int item_tag = int.Parse(subitem.Tag.ToString());
                if (item_tag == 2)//Open Column Setting
                {
                    // The mouse position relative to the item is converted to screen coordinates
                    // and passed to ShowSettingWindow.
                    Point p = Mouse.GetPosition(subitem);
                    Point p1 = subitem.PointToScreen(p);
                    ShowSettingWindow(p1);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LogError, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens ColumnSettingWindow for this control as a modal window centered on its owner, and
        /// blocks until it closes; errors while opening it are logged.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow w = new ColumnSettingWindow(this);
                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LogError, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion 右鍵功能
    }
}
