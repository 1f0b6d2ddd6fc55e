/*
 * Edits position-rollover settings for futures accounts and keeps them in step with the trading
 * server through TCoreAPI extended orders and reports. Reports that arrive through
 * TradeAPI_OnExtendReport are cached in dict_reportData by report id. Choosing an account rebuilds
 * the contract list from that cache, and choosing a contract loads its stored settings into the
 * bound PosionTransferData. The edit handlers all pass through AddSetExtendOrderQueue, which keeps
 * only the newest request per key and arms a one-second one-shot timer. SetExtendOrder then runs
 * on the timer thread, builds a JSON setting or a bare report id, and calls ExtendOrder. The
 * selected account, contract and report id fields tie the handlers together and are reset whenever
 * the selection changes.
 */
using APPManager.SystemManager;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TCoreAPI;
using Xceed.Wpf.Toolkit;

namespace APPManager.SystemManager
{
    /// <summary>
    /// PositionTransfer.xaml 的互動邏輯
    /// </summary>
    public partial class PositionTransfer : UserControl
    {
        /// <summary>
        /// The DataContext of the form. The account and product selection handlers replace it with
        /// a fresh instance, so any code that holds it must re-read this field rather than keep an
        /// older reference.
        /// </summary>
        PosionTransferData transferData = new PosionTransferData();
        /// <summary>
        /// Full server symbol of the selected contract, taken from the product ListBoxItem Tag. It
        /// is empty while no contract is selected, and AddSetExtendOrderQueue ignores requests
        /// until it is set.
        /// </summary>
        string select_symbol = "";
        /// <summary>
        /// The selected account as "BrokerID-Account", which is the same form reports are matched
        /// on. It is "+" while the account-picker item is chosen and empty when nothing is
        /// selected.
        /// </summary>
        string select_broker_acc = "";
        /// <summary>
        /// Report id of the stored setting for the selected account and contract. It stays empty
        /// until LoadSetting or an incoming report finds one, and SetExtendOrder then treats the
        /// setting as new.
        /// </summary>
        string reportID = "";

        /// <summary>
        /// Binds the form to transferData and registers this control for the group name that
        /// OnFrameworkMessageEx checks for.
        /// </summary>
        public PositionTransfer()
        {
            InitializeComponent();
            this.DataContext = transferData;
            Func.RegisterMessage(this, "APPM_AddPositionTransferProduct", false);

            // Gives the picker a value so that btn_addDate_Click has a date to read through
            // Value.Value.
            datePicker.Value = DateTime.Now;
        }

        /// <summary>
        /// Runs queryExtendSettingData on its own thread so that the caller is not blocked while
        /// the query runs.
        /// </summary>
        public void TradeAPIConnect()
        {
            Thread queryThread = new Thread(queryExtendSettingData);
            queryThread.Start();
        }

        /// <summary>
        /// Only logs. Any exception is caught and logged so the callback never throws back into the
        /// API.
        /// </summary>
        private void TradeAPI_OnCommandMsg(int nMsgType, int nMsgCode, string strMsgString)
        {
            try
            {
                // Only the message type and code pair 2 and 1 is logged, under the connected text.
                // Every other message is ignored.
                if (nMsgType == 2 && nMsgCode == 1)
                {
                    Func.SystemLogger(LogStatus.Debug, this, "[TradeAPI_OnCommandMsg] CONNECT_STATUS_CONNECTED");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles rollover setting reports. It caches each report by ReportID, drops the reports
        /// whose Status is "0", and refreshes the form when the report belongs to the selected
        /// account and contract.
        /// </summary>
        public void TradeAPI_OnExtendReport(int nType, string strReportData)
        {
            try
            {
                // Only report type 1 is handled; SetExtendOrder sends its orders with the same
                // type 1.
                if (nType == 1)
                {
                    Func.SystemLogger(LogStatus.Debug, this, "[TradeAPI_OnExtendReport] " + strReportData);
                    // Parsed as a JObject so that fields can be read by name. Any parse or cast
                    // failure ends up in the catch below.
                    JObject jo = JsonConvert.DeserializeObject(strReportData) as JObject;

                    /*
                    DataType; Type=1,整數, 訊息類別, 固定為 1
                    LoginID; Type=1, 整數, 登入帳號
                    BrokerID; Type=1, 整數, 期貨商 代碼
                    Account; Type=2, 字串, 帳號
                    CloseSymbol; Type=2, 字串, 近月的完整 ServerSymbol 如 F.TS.CN.MXF.201505
                    OpenSymbol; Type=2, 字串, 遠月的 ( 相對月份 +1 / +2 / +3… ， 例: +1, +2, +3)
                    SettlementType; Type=1, 整數 轉倉時間模式 1=指定月份模式 2=週模式 3=月模式 4=天模式
                    SettlementDate; Type=2, 字串, 轉倉時間一 當轉倉模式=1 時，這欄位是顯示年月日：格式ㄧYYYYMMDD｜YYYYMMDD…
                    當轉倉模式=2 時，這欄位是顯示’’週次(1~5)：日(1-7)’’格式格式為’’週次：日’’格式 範例 2:3 代表第二週的星期三，面板顯示：星期三 5:7 代表第五週的星期日，面板顯示：星期日
                    當轉倉模式=3 時，這欄位是顯示 ’’月份(1~12)：交易日(1-31)’’ 格式為 ’’月份：交易日’’ 格式
                    範例 1:7 代表 1 月第 7 個交易日，,面板顯示：1月的第7個交易日
                    當轉倉模式=4 時，顯示’’每月的第 1-31 天’’ ，格式為純天數
                    OnlyOrder; Type=1的布林, 是否成交後才轉單 1=成交後才開始在轉倉時間進出
                    UserKey; Type=2, 字串, 使用者可能要紀錄與此份 ReportID 關聯的自定義字串
                    SettlementTime; Type=2, 字串,  轉倉時間 格式為 HHmmss 如 093000 = 9 點半
                    DayBefore; Type=1, 整數, 轉倉提前天數 當使用週模式 / 月模式 / 天模式 有設定提前天數的 整數數值
                    
                    RolloverDate; Type=2, 字串, 最佳轉倉日期
                    CalOpen; Type=2, 字串, 最佳換算遠月

                    */
                    string reportID = "";
                    string BrokerID = "";
                    string Account = "";
                    string CloseSymbol = "";
                    string OpenSymbol = "";
                    string SettlementType = "";
                    string SettlementDate = "";
                    string SettlementTime = "";
                    string DayBefore = "";
                    string OnlyOrder = "";
                    string UserKey = "";
                    string RolloverDate = "";
                    string CalOpen = "";
                    string Status = "";
                    // Each field is copied only when the key is present, so a missing field reads
                    // as an empty string instead of throwing.
                    if (jo["ReportID"] != null)
                    {
                        reportID = jo["ReportID"].ToString();
                    }
                    if (jo["BrokerID"] != null)
                    {
                        BrokerID = jo["BrokerID"].ToString();
                    }
                    if (jo["Account"] != null)
                    {
                        Account = jo["Account"].ToString();
                    }
                    if (jo["CloseSymbol"] != null)
                    {
                        CloseSymbol = jo["CloseSymbol"].ToString();
                    }
                    if (jo["OpenSymbol"] != null)
                    {
                        OpenSymbol = jo["OpenSymbol"].ToString();
                    }
                    if (jo["SettlementType"] != null)
                    {
                        SettlementType = jo["SettlementType"].ToString();
                    }
                    if (jo["SettlementDate"] != null)
                    {
                        SettlementDate = jo["SettlementDate"].ToString();
                    }
                    if (jo["SettlementTime"] != null)
                    {
                        SettlementTime = jo["SettlementTime"].ToString();
                    }
                    if (jo["DayBefore"] != null)
                    {
                        DayBefore = jo["DayBefore"].ToString();
                    }
                    if (jo["OnlyOrder"] != null)
                    {
                        OnlyOrder = jo["OnlyOrder"].ToString();
                    }
                    if (jo["UserKey"] != null)
                    {
                        UserKey = jo["UserKey"].ToString();
                    }
                    if (jo["RolloverDate"] != null)
                    {
                        RolloverDate = jo["RolloverDate"].ToString();
                    }
                    if (jo["CalOpen"] != null)
                    {
                        CalOpen = jo["CalOpen"].ToString();
                    }
                    if (jo["Status"] != null)
                    {
                        Status = jo["Status"].ToString();
                        // A status of "0" removes the cached report and stops. The form is left
                        // unchanged even when this report was the selected one.
                        if (Status == "0")
                        {
                            //已刪除
                            lock (dict_reportData)
                            {
                                if (dict_reportData.ContainsKey(reportID))
                                {
                                    dict_reportData.Remove(reportID);
                                }
                            }
                            return;
                        }
                    }

                    // The indexer adds or overwrites, so a later report with the same id replaces
                    // the earlier one.
                    lock (dict_reportData)
                    {
                        dict_reportData[reportID] = jo;
                    }
                    // Refreshes the form only when the report matches the current selection, using
                    // the same "BrokerID-Account" form as the account ComboBoxItem Tag.
                    if (BrokerID + "-" + Account == select_broker_acc && CloseSymbol == select_symbol)
                    {
                        // The local reportID hides the field, so this assigns the field. Later
                        // edits for the selected contract then carry this id and update the
                        // existing setting instead of sending a new one.
                        this.reportID = reportID;
                        
                        // The rollover date display is left untouched when the report carries no
                        // RolloverDate.
                        if (!string.IsNullOrEmpty(RolloverDate))
                        {
                            // An eight-digit date is given slashes so DateTime.Parse can read it.
                            // For example, "20150520" becomes "2015/05/20".
                            if (RolloverDate.Length == 8)
                            {
                                RolloverDate = string.Format("{0}/{1}/{2}", RolloverDate.Substring(0, 4), RolloverDate.Substring(4, 2), RolloverDate.Substring(6, 2));
                            }

                            DateTime date = DateTime.Parse(RolloverDate);
                            transferData.RolloverDate = date.ToString("yyyy/MM/dd");
                            // The settlement date shown is the rollover date moved by the
                            // DayBefore value already in transferData. For example, 2015/05/20
                            // with DayBefore 3 shows 2015/05/23.
                            transferData.SettlementDate = date.AddDays(transferData.DayBefore).ToString("yyyy/MM/dd");
                        }

                        {
                            // For a close symbol of the form F.TS.CN.MXF.201505, Product becomes
                            // "CN.MXF" and CloseMonth becomes "201505". A symbol with fewer than
                            // five parts throws and is logged.
                            string[] _split = CloseSymbol.Split('.');
                            transferData.Product = _split[2] + '.' + _split[3];
                            transferData.CloseMonth = _split[4];
                        }
                        {
                            // The open month is the fifth dot-separated part of OpenSymbol.
                            string[] _split = OpenSymbol.Split('.');
                            transferData.OpenMonth = _split[4];
                        }

                        int MonthPlus = 1;
                        // TryParse writes 0 into MonthPlus when CalOpen is empty or not a number,
                        // so 0 is the value shown in that case.
                        int.TryParse(CalOpen, out MonthPlus);
                        transferData.MonthPlus = MonthPlus;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// One-shot timer that is pending while it is non-null. It is created and cleared only
        /// under the saveQueue lock, so at most one SetExtendOrder run is scheduled at a time.
        /// </summary>
        public Timer saveTimer;
        /// <summary>
        /// Pending keys in arrival order. AddSetExtendOrderQueue never enqueues a key that is
        /// already present.
        /// </summary>
        Queue<string> saveQueue = new Queue<string>();
        /// <summary>
        /// The newest request for each queue key. A key's entry is overwritten rather than removed,
        /// so SetExtendOrder always reads the latest request for a key it dequeues.
        /// </summary>
        Dictionary<string, QueueData> dict_queueData = new Dictionary<string, QueueData>();
        /// <summary>
        /// Cache of server reports by ReportID. It is read and written from the UI thread, the
        /// timer thread and the report callback, and every access locks on the dictionary itself.
        /// </summary>
        Dictionary<string, JObject> dict_reportData = new Dictionary<string, JObject>();

        /// <summary>
        /// Timer callback. It drains the queue and turns each request into one ExtendOrder call: a
        /// full JSON setting for action 1, or the bare report id for any other action.
        /// </summary>
        void SetExtendOrder(object statc)
        {
            try
            {
                // The timer is cleared before draining, under the same lock AddSetExtendOrderQueue
                // uses. A key queued from now on either gets picked up by this loop or arms a new
                // timer.
                lock (saveQueue)
                {
                    if (saveTimer != null)
                    {
                        saveTimer.Dispose();
                        saveTimer = null;
                    }
                }

                while (saveQueue.Count > 0)
                {
                    QueueData queueData;
                    // The count is checked again inside the lock, because the queue may have
                    // emptied since the while test.
                    lock (saveQueue)
                    {
                        if (saveQueue.Count == 0)
                        {
                            break;
                        }
                        queueData = dict_queueData[saveQueue.Dequeue()];
                    }
                    string report_id = queueData._report_id;
                    int nAction = queueData._nAction;
                    string broker_acc = queueData._broker_acc;
                    string symbol = queueData._symbol;
                    string product_name = queueData._product_name;
                    
                    // Requests without an account or contract are not sent; returning here leaves
                    // this pass.
                    if (String.IsNullOrEmpty(broker_acc))
                    {
                        return;
                    }
                    if (String.IsNullOrEmpty(symbol))
                    {
                        return;
                    }

                    string strOrderData = "";

                    // Action 1 creates or updates a setting. The SettlementDate string is built in
                    // the format the report comment above describes for each mode.
                    if (nAction == 1)
                    {
                        JObject jo_data = new JObject();
                        bool checkCommit = false;

                        string SettlementDate = "";
                        switch (queueData._transferData.SettlementType)
                        {
                            // Month mode joins the picked dates with "|". For example, 20150318
                            // and 20150520 give "20150318|20150520". The collection is copied
                            // through Dispatcher.Invoke because this code runs on the timer thread
                            // and the collection is bound to the UI.
                            case 1:
                                //月份模式
                                foreach (var item in this.Dispatcher.Invoke(() => queueData._transferData.list_month.ToList()))
                                {
                                    if (SettlementDate.Length > 0)
                                    {
                                        SettlementDate += "|";
                                    }

                                    SettlementDate += item.ToString();
                                }

                                // A month-mode setting with no dates is not sent.
                                if (string.IsNullOrEmpty(SettlementDate))
                                {
                                    return;
                                }

                                break;
                            case 2:
                                // Week mode: week 2 and weekday 3 give "2:3".
                                SettlementDate = string.Format("{0}:{1}", queueData._transferData.Week, queueData._transferData.WeekDay);
                                break;
                            case 3:
                                // Month-and-trade-day mode: month 1 and trade day 7 give "1:7".
                                SettlementDate = string.Format("{0}:{1}", queueData._transferData.Month, queueData._transferData.TradeDay);
                                break;
                            case 4:
                                // Day mode sends just the number. Day 5 gives "5". Any other
                                // SettlementType leaves the string empty.
                                SettlementDate = queueData._transferData.Day + "";
                                break;
                        }
                        // For a known report, the cached JObject is used as the base. Because it
                        // is the same JObject instance held in the dictionary, the assignments
                        // below also update the cache.
                        if (!String.IsNullOrEmpty(report_id))
                        {
                            lock (dict_reportData)
                            {
                                jo_data = dict_reportData[report_id];
                            }
                            // Each stored field is compared as text with the form's value, and any
                            // difference marks the setting for sending. An update that changes
                            // nothing is therefore not resent, for example one raised while
                            // LoadSetting fills the form.
                            string sv_CalOpen = jo_data["CalOpen"].ToString();
                            if (sv_CalOpen != "" + queueData._transferData.MonthPlus)
                            {
                                checkCommit = true;
                            }
                            string sv_SettlementType = jo_data["SettlementType"].ToString();
                            if (sv_SettlementType != "" + queueData._transferData.SettlementType)
                            {
                                checkCommit = true;
                            }
                            string sv_SettlementDate = jo_data["SettlementDate"].ToString();
                            if (sv_SettlementDate != SettlementDate)
                            {
                                checkCommit = true;
                            }
                            string sv_DayBefore = jo_data["DayBefore"].ToString();
                            if (sv_DayBefore != "" + queueData._transferData.DayBefore)
                            {
                                checkCommit = true;
                            }
                            string sv_OnlyOrder = jo_data["OnlyOrder"].ToString();
                            if (sv_OnlyOrder != "" + queueData._transferData.OnlyOrder)
                            {
                                checkCommit = true;
                            }
                            // A stored status of "12" also forces a send, because nAction is 1 in
                            // this branch.
                            string sv_Status = jo_data["Status"].ToString();
                            if (sv_Status == "12" && nAction != 12)
                            {
                                checkCommit = true;
                            }
                        }
                        else
                        {
                            // With no report id the setting is new on the server, so it is always
                            // sent.
                            checkCommit = true;
                        }

                        // Fills every field of the setting from the form, overwriting the cached
                        // values.
                        if (checkCommit)
                        {
                            if (!String.IsNullOrEmpty(report_id))
                            {
                                jo_data["ReportID"] = report_id;
                            }
                            jo_data["DataType"] = 1;
                            // BrokerID is the text before the first dash and Account is everything
                            // after it. For example, "100-200-3" gives BrokerID "100" and Account
                            // "200-3".
                            string[] accSplit = broker_acc.Split('-');
                            string BrokerID = accSplit[0];
                            string Account = broker_acc.Substring(broker_acc.IndexOf("-") + 1);
                            // The login id is taken from MainContent at send time.
                            jo_data["LoginID"] = MainContent.login_id;
                            jo_data["BrokerID"] = BrokerID;
                            jo_data["Account"] = Account;
                            jo_data["CloseSymbol"] = symbol;
                            // The open symbol is sent as a relative month offset. For example,
                            // MonthPlus 2 gives "+2".
                            jo_data["OpenSymbol"] = "+" + queueData._transferData.MonthPlus;
                            jo_data["SettlementType"] = "" + queueData._transferData.SettlementType;
                            jo_data["SettlementDate"] = SettlementDate;
                            // Only the time of day is sent. For example, 09:30 gives "093000".
                            jo_data["SettlementTime"] = queueData._transferData.TransferTime.ToString("HHmmss");
                            jo_data["DayBefore"] = "" + queueData._transferData.DayBefore;
                            jo_data["OnlyOrder"] = "" + queueData._transferData.OnlyOrder;
                            // The product name is non-empty only for requests queued from
                            // OnFrameworkMessageEx, so the UserKey is written when a contract is
                            // first added.
                            if (!string.IsNullOrEmpty(product_name))
                            {
                                jo_data["UserKey"] = product_name;
                            }
                            // Serialized without indentation so that it goes out as a single line.
                            strOrderData = jo_data.ToString(Newtonsoft.Json.Formatting.None);
                        }
                    }
                    else
                    {
                        // All actions other than 1 send only the report id. The cached report is
                        // dropped first; without a report id nothing is sent.
                        if (!string.IsNullOrEmpty(report_id))
                        {

                            lock (dict_reportData)
                            {
                                if (dict_reportData.ContainsKey(report_id))
                                {
                                    dict_reportData.Remove(report_id);
                                }
                            }

                            strOrderData = report_id;
                        }
                    }

                    // An empty strOrderData means there is nothing to send: no change was found,
                    // or there was no report id.
                    if (!String.IsNullOrEmpty(strOrderData))
                    {
                        int nType = 1;
                        MainContent.TradeAPI.ExtendOrder(nType, nAction, strOrderData);
                        Func.SystemLogger(LogStatus.Debug, this, $"[SetExtendOrder] nType={nType} nAction={nAction} strOrderData={strOrderData}");
                    }
                }
               
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the product picker as a modal dialog owned by the window that hosts this control.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RiskSettingProductSelectWindow w = null;
                // Reuses the existing picker held in self2 when there is one, and otherwise
                // creates a new one with argument 2.
                if (RiskSettingProductSelectWindow.self2 == null)
                {
                    w = new RiskSettingProductSelectWindow(2);
                }
                else
                {
                    w = RiskSettingProductSelectWindow.self2;
                }


                Window win = Window.GetWindow(this);
                w.parent_win = win;
                w.Owner = win;
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Sends action 0 for the selected contract and removes it from the list.
        /// </summary>
        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Queued before the list changes, because removing the item raises
                // listBox_product_SelectionChanged, which clears select_symbol and reportID.
                AddSetExtendOrderQueue(0, select_broker_acc, select_symbol, "", reportID);

                int selectedIndex = 0;
                // 移除這些項目
                foreach (ListBoxItem item in listBox_product.Items.Cast<ListBoxItem>().ToList())
                {
                    string _select_symbol = item.Tag.ToString();
                    if (_select_symbol == select_symbol)
                    {
                        // Records the item just above the removed one so that it can be selected
                        // next.
                        selectedIndex = listBox_product.Items.IndexOf(item) - 1;
                        listBox_product.Items.Remove(item);
                    }
                }
                // Selects the previous item. When the first item was removed or nothing matched,
                // it selects index 0 instead. For example, removing index 3 selects 2, and
                // removing index 0 selects 0.
                if (selectedIndex >= 0)
                {
                    listBox_product.SelectedIndex = selectedIndex;
                }
                else
                {
                    listBox_product.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles the product-add message. MsgData is "symbol,name"; the symbol goes into the list
        /// item Tag and the name is shown.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                string group = Group.ToString();
                if (group == "APPM_AddPositionTransferProduct")
                {
                    // A message without a comma leaves msg with one element, and msg[1] then
                    // throws and is logged.
                    string[] msg = MsgData.ToString().Split(',');
                    int find_idx = -1;
                    foreach (ListBoxItem item in listBox_product.Items)
                    {
                        if (item.Tag.ToString() == msg[0])
                        {
                            find_idx = listBox_product.Items.IndexOf(item);
                            break;
                        }
                    }
                    // A contract already in the list is only selected, and nothing is sent for it.
                    if (find_idx >= 0)
                    {
                        listBox_product.SelectedIndex = find_idx;
                    }
                    else
                    {
                        ListBoxItem lbi = new ListBoxItem();
                        lbi.Content = msg[1];
                        lbi.Tag = msg[0];
                        listBox_product.Items.Add(lbi);
                        // Selecting the new item runs listBox_product_SelectionChanged right away,
                        // which installs a fresh transferData before the request below is queued.
                        listBox_product.SelectedItem = lbi;

                        // Queues the new contract with no report id and with its display name, so
                        // SetExtendOrder sends it as a new setting with a UserKey. Without a
                        // selected account nothing is queued.
                        AddSetExtendOrderQueue(1, select_broker_acc, msg[0], msg[1], "");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The radio button Tag holds the mode number. A Tag that cannot be parsed leaves the mode
        /// unchanged, but the request is still queued.
        /// </summary>
        private void radio_settlementType_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton radioButton = sender as RadioButton;
                int nType = 0;
                if (int.TryParse(radioButton.Tag.ToString(), out nType))
                {
                    transferData.SettlementType = nType;
                }

                AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkBox_onlyOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox = sender as CheckBox;
                // A null IsChecked counts as unchecked, so OnlyOrder becomes 0.
                bool check = checkBox.IsChecked ?? false;
                if (check == true)
                {
                    transferData.OnlyOrder = 1;
                }
                else
                {
                    transferData.OnlyOrder = 0;
                }

                AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the product list for the chosen account. The "+" item opens an account picker
        /// and then re-selects a real account.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // No account selected: shows the watermark and binds a blank setting so that the
                // form shows nothing.
                if (comboBox_account.SelectedItem == null)
                {
                    text_watermark_account.Visibility = Visibility.Visible;
                    select_broker_acc = "";
                    select_symbol = "";
                    transferData = new PosionTransferData();
                    this.DataContext = transferData;
                    return;
                }

                text_watermark_account.Visibility = Visibility.Collapsed;
                ComboBoxItem cbi = comboBox_account.SelectedItem as ComboBoxItem;
                if (cbi != null && cbi.Tag != null)
                {
                    select_broker_acc = cbi.Tag.ToString();
                }



                // The "+" item opens the picker. Setting SelectedIndex below raises this handler
                // again for the chosen account, which does the list rebuild, so this call returns
                // afterwards.
                if (select_broker_acc == "+")
                {
                    SelectTradeAlertAccountWindow w = new SelectTradeAlertAccountWindow();
                    System.Windows.Window win = System.Windows.Window.GetWindow(this);
                    if (win != null)
                    {
                        w.Owner = win;
                    }
                    w.ShowDialog();
                    if (w.DialogResult != null && w.DialogResult == true)
                    {
                        if (!String.IsNullOrEmpty(w.select_broker_acc))
                        {
                            int selectIndex = -1;
                            foreach (var itemMem in comboBox_account.Items)
                            {
                                ComboBoxItem cbiMem = itemMem as ComboBoxItem;
                                if (cbiMem != null && cbiMem.Tag.ToString() == w.select_broker_acc)
                                {
                                    selectIndex = comboBox_account.Items.IndexOf(itemMem);
                                    break;
                                }
                            }
                            // An account not yet in the combo box is inserted just ahead of the
                            // current last item. For example, with 3 items it goes in at index 2.
                            if (selectIndex < 0)
                            {
                                ComboBoxItem cbiMem = new ComboBoxItem();
                                cbiMem.Content = w.select_account_name;
                                cbiMem.Tag = w.select_broker_acc;

                                selectIndex = comboBox_account.Items.Count - 1;
                                comboBox_account.Items.Insert(selectIndex, cbiMem);
                                comboBox_account.SelectedIndex = selectIndex;
                            }
                            else
                            {
                                comboBox_account.SelectedIndex = selectIndex;
                            }
                        }
                        else
                        {
                            comboBox_account.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        // On cancel, the first item is selected when there is more than one item.
                        // Otherwise the selection is cleared.
                        if (comboBox_account.Items.Count > 1)
                        {
                            comboBox_account.SelectedIndex = 0;
                        }
                        else
                        {
                            comboBox_account.SelectedIndex = -1;
                        }
                    }
                    return;
                }

                // Clearing the list raises listBox_product_SelectionChanged with no selection,
                // which resets the contract state before the list is refilled.
                listBox_product.SelectedIndex = -1;
                listBox_product.Items.Clear();
                lock (dict_reportData)
                {
                    foreach (var rid in dict_reportData.Keys)
                    {
                        JObject joM = dict_reportData[rid];
                        string BrokerID = "";
                        string Account = "";

                        if (joM["BrokerID"] != null)
                        {
                            BrokerID = joM["BrokerID"].ToString();
                        }
                        if (joM["Account"] != null)
                        {
                            Account = joM["Account"].ToString();
                        }

                        // Only cached reports of this account are listed. Reports lacking BrokerID
                        // or Account compare as "-" and are skipped.
                        if (select_broker_acc == BrokerID + "-" + Account)
                        {
                            string CloseSymbol = "";
                            string UserKey = "";
                            if (joM["CloseSymbol"] != null)
                            {
                                CloseSymbol = joM["CloseSymbol"].ToString();
                            }
                            if (joM["UserKey"] != null)
                            {
                                UserKey = joM["UserKey"].ToString();
                            }

                            ListBoxItem lbi = new ListBoxItem();
                            lbi.Content = CloseSymbol;
                            // The list shows the UserKey. When the UserKey is empty, it shows the
                            // name Util.GetSymbolName gives for the symbol. The Tag always keeps
                            // the full close symbol.
                            if (String.IsNullOrEmpty(UserKey))
                            {
                                UserKey = Util.GetSymbolName(CloseSymbol);
                            }
                            lbi.Content = UserKey;
                            lbi.Tag = CloseSymbol;
                            listBox_product.Items.Add(lbi);
                        }
                    }
                }
                // Selecting the first contract triggers its settings load.
                if (listBox_product.Items.Count > 0)
                {
                    listBox_product.SelectedIndex = 0;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resets the contract state and then, once the dispatcher is idle, loads the newly
        /// selected contract.
        /// </summary>
        private void listBox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // select_symbol stays empty until the deferred part runs, so any ValueChanged
                // handler raised while the new DataContext binds finds no symbol and queues
                // nothing.
                reportID = "";
                select_symbol = "";
                transferData = new PosionTransferData();
                this.DataContext = transferData;

                if (listBox_product.SelectedItem == null)
                {
                    return;
                }

                // ContextIdle runs after the dispatcher's higher-priority work, such as the
                // binding updates from the DataContext change just made.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    var cbi = listBox_product.SelectedItem as ListBoxItem;
                    if (cbi != null && cbi.Tag != null)
                    {
                        select_symbol = cbi.Tag.ToString();

                        // For F.TS.CN.MXF.201505 this shows "CN.MXF" and "201505" even when no
                        // stored setting exists.
                        string[] _split = select_symbol.Split('.');
                        transferData.Product = _split[2] + '.' + _split[3];
                        transferData.CloseMonth = _split[4];

                    }
                    LoadSetting();
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        

        /// <summary>
        /// Fills transferData and the mode controls from the cached report that matches the
        /// selected account and contract. It needs both selections and does nothing without a
        /// matching report.
        /// </summary>
        private void LoadSetting()
        {
            try
            {
                if (String.IsNullOrEmpty(select_broker_acc))
                {
                    return;
                }
                if (String.IsNullOrEmpty(select_symbol))
                {
                    return;
                }
                
                JObject target_jo = null;
                lock (dict_reportData)
                {

                    // The first report matching the account and close symbol wins, and its id
                    // becomes the current reportID.
                    foreach (var report_id in dict_reportData.Keys)
                    {
                        JObject jo = dict_reportData[report_id];
                        string bacct = jo["BrokerID"].ToString() + "-" + jo["Account"].ToString();
                        string symbol = jo["CloseSymbol"].ToString();

                        if (bacct == select_broker_acc && select_symbol == symbol)
                        {
                            reportID = report_id;
                            target_jo = jo;
                            break;
                        }
                    }
                }
                if (target_jo != null)
                {
                    string ReportID = "";
                    string BrokerID = "";
                    string Account = "";
                    string CloseSymbol = "";
                    string OpenSymbol = "";
                    string SettlementType = "";
                    string SettlementDate = "";
                    string SettlementTime = "";
                    string DayBefore = "";
                    string OnlyOrder = "";
                    string UserKey = "";
                    string RolloverDate = "";
                    string CalOpen = "";
                    string Status = "";
                    if (target_jo["ReportID"] != null)
                    {
                        ReportID = target_jo["ReportID"].ToString();
                    }
                    if (target_jo["BrokerID"] != null)
                    {
                        BrokerID = target_jo["BrokerID"].ToString();
                    }
                    if (target_jo["Account"] != null)
                    {
                        Account = target_jo["Account"].ToString();
                    }
                    if (target_jo["CloseSymbol"] != null)
                    {
                        CloseSymbol = target_jo["CloseSymbol"].ToString();
                    }
                    if (target_jo["OpenSymbol"] != null)
                    {
                        OpenSymbol = target_jo["OpenSymbol"].ToString();
                    }
                    if (target_jo["SettlementType"] != null)
                    {
                        SettlementType = target_jo["SettlementType"].ToString();
                    }
                    if (target_jo["SettlementDate"] != null)
                    {
                        SettlementDate = target_jo["SettlementDate"].ToString();
                    }
                    if (target_jo["SettlementTime"] != null)
                    {
                        SettlementTime = target_jo["SettlementTime"].ToString();
                    }
                    if (target_jo["DayBefore"] != null)
                    {
                        DayBefore = target_jo["DayBefore"].ToString();
                    }
                    if (target_jo["OnlyOrder"] != null)
                    {
                        OnlyOrder = target_jo["OnlyOrder"].ToString();
                    }
                    if (target_jo["UserKey"] != null)
                    {
                        UserKey = target_jo["UserKey"].ToString();
                    }
                    if (target_jo["RolloverDate"] != null)
                    {
                        RolloverDate = target_jo["RolloverDate"].ToString();
                    }
                    if (target_jo["CalOpen"] != null)
                    {
                        CalOpen = target_jo["CalOpen"].ToString();
                    }
                    if (target_jo["Status"] != null)
                    {
                        Status = target_jo["Status"].ToString();
                    }



                    // Same rollover-date handling as in TradeAPI_OnExtendReport.
                    if (!string.IsNullOrEmpty(RolloverDate))
                    {
                        if (RolloverDate.Length == 8)
                        {
                            RolloverDate = string.Format("{0}/{1}/{2}", RolloverDate.Substring(0, 4), RolloverDate.Substring(4, 2), RolloverDate.Substring(6, 2));
                        }

                        DateTime date = DateTime.Parse(RolloverDate);
                        transferData.RolloverDate = date.ToString("yyyy/MM/dd");
                        transferData.SettlementDate = date.AddDays(transferData.DayBefore).ToString("yyyy/MM/dd");
                    }

                    {
                        // The product, close month and open month come from the symbol parts
                        // exactly as in TradeAPI_OnExtendReport.
                        string[] _split = CloseSymbol.Split('.');
                        transferData.Product = _split[2] + '.' + _split[3];
                        transferData.CloseMonth = _split[4];
                    }
                    {
                        string[] _split = OpenSymbol.Split('.');
                        transferData.OpenMonth = _split[4];
                    }

                    int MonthPlus = 1;
                    int.TryParse(CalOpen, out MonthPlus);
                    transferData.MonthPlus = MonthPlus;

                    // Checks the radio button for the stored mode and parses SettlementDate in
                    // that mode's format. An unknown mode leaves the mode controls as they are.
                    switch (SettlementType)
                    {
                        case "1"://月份模式
                            radio_settlementType1.IsChecked = true;
                            transferData.SettlementType = 1;

                            // List.Sort on fixed-width YYYYMMDD strings gives date order. For
                            // example, "20150520|20150318" loads as 20150318, then 20150520.
                            List<string> list_month = SettlementDate.Split('|').ToList();
                            list_month.Sort();
                            foreach (string d in list_month)
                            {
                                transferData.list_month.Add(d);
                            }

                            // Only month mode sets the activate or park radio button, with status
                            // "11" for activate and "12" for park.
                            switch (Status)
                            {
                                case "11":
                                    radio_activate.IsChecked = true;
                                    break;
                                case "12":
                                    radio_park.IsChecked = true;
                                    break;
                            }
                            break;
                        case "2"://週模式
                            radio_settlementType2.IsChecked = true;
                            transferData.SettlementType = 2;

                            {
                                // "2:3" gives Week 2 and WeekDay 3. A value without ':' throws on
                                // _split[1] and is logged.
                                var _split = SettlementDate.Split(':');
                                int week = 0;
                                if (int.TryParse(_split[0], out week))
                                {
                                    transferData.Week = week;
                                }
                                int weekDay = 0;
                                if (int.TryParse(_split[1], out weekDay))
                                {
                                    transferData.WeekDay = weekDay;
                                }
                            }
                            break;
                        case "3"://月模式
                            radio_settlementType3.IsChecked = true;
                            transferData.SettlementType = 3;
                            {
                                // "1:7" gives Month 1 and TradeDay 7.
                                var _split = SettlementDate.Split(':');
                                int month = 0;
                                if (int.TryParse(_split[0], out month))
                                {
                                    transferData.Month = month;
                                }
                                int tradeDay = 0;
                                if (int.TryParse(_split[1], out tradeDay))
                                {
                                    transferData.TradeDay = tradeDay;
                                }
                            }
                            break;
                        case "4"://天模式
                            radio_settlementType4.IsChecked = true;
                            transferData.SettlementType = 4;
                            {
                                // The whole string is the day number, so "5" gives Day 5.
                                int date = 0;
                                if (int.TryParse(SettlementDate, out date))
                                {
                                    transferData.Day = date;
                                }
                            }
                            break;
                    }

                    // A DayBefore that cannot be parsed keeps the default of the fresh
                    // transferData.
                    int DayBefore_i = 0;
                    if (int.TryParse(DayBefore, out DayBefore_i))
                    {
                        transferData.DayBefore = DayBefore_i;
                    }

                    // "093000" becomes "09:30:00" and parses as that time on today's date. Any
                    // other length leaves TransferTime unchanged.
                    if (SettlementTime.Length == 6)
                    {
                        SettlementTime = string.Format("{0}:{1}:{2}", SettlementTime.Substring(0, 2), SettlementTime.Substring(2, 2), SettlementTime.Substring(4, 2));

                        transferData.TransferTime = DateTime.Parse(SettlementTime);
                    }

                    // Only "0" turns OnlyOrder off. Any other value, including a missing field,
                    // turns it on.
                    if (OnlyOrder == "0")
                    {
                        transferData.OnlyOrder = 0;
                        checkBox_onlyOrder.IsChecked = false;
                    }
                    else
                    {
                        transferData.OnlyOrder = 1;
                        checkBox_onlyOrder.IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// This and the other ValueChanged handlers below queue an update. Changes made within a
        /// second of each other are merged into one send by AddSetExtendOrderQueue.
        /// </summary>
        private void intUpDown_MonthPlus_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        /// <summary>
        /// Park and activate are sent as actions 12 and 11, which SetExtendOrder sends as the bare
        /// report id.
        /// </summary>
        private void radio_park_Click(object sender, RoutedEventArgs e)
        {
            AddSetExtendOrderQueue(12, select_broker_acc, select_symbol, "", reportID);
        }

        private void radio_activate_Click(object sender, RoutedEventArgs e)
        {
            AddSetExtendOrderQueue(11, select_broker_acc, select_symbol, "", reportID);
        }

        /// <summary>
        /// Adds the picked date as "yyyyMMdd", so 2015-05-20 becomes "20150520". A date already in
        /// the list is skipped.
        /// </summary>
        private void btn_addDate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string date_str = datePicker.Value.Value.ToString("yyyyMMdd");
                if (!transferData.list_month.Contains(date_str))
                {
                    transferData.list_month.Add(date_str);

                    // The list is re-sorted after each add so that the dates stay in order.
                    SortCollection(transferData.list_month);
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // Queued even after a failure above, so the server still gets the current list.
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        /// <summary>
        /// Sorts in place by clearing the collection and adding the items back, so the bound list
        /// refreshes through the collection's change notifications.
        /// </summary>
        private void SortCollection(ObservableCollection<string> collection)
        {
            List<string> list_month = collection.ToList();
            list_month.Sort();
            collection.Clear();
            foreach (string month in list_month)
            {
                collection.Add(month);
            }
        }

        private void btn_removeDate_Click(object sender, RoutedEventArgs e)
        {
            // Relies on listBox_month_SelectionChanged having disabled this button while nothing
            // is selected.
            string remove_date = listBox_month.SelectedItem.ToString();
            transferData.list_month.Remove(remove_date);

            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        private void intUpDown_Week_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        private void intUpDown_WeekDay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        private void intUpDown_Month_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        private void intUpDown_TradeDay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        private void intUpDown_Day_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        private void intUpDown_DayBefore_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        private void timePicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            AddSetExtendOrderQueue(1, select_broker_acc, select_symbol, "", reportID);
        }

        /// <summary>
        /// Adds a combo box entry for each account that has a cached report but no entry yet. The
        /// content comes from TradeAccount.hash_trade_account.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // 補回原生帳號
            try
            {
                lock (dict_reportData)
                {

                    foreach (var report_id in dict_reportData.Keys)
                    {
                        JObject jo = dict_reportData[report_id];
                        // Declared inside the loop so that each deferred delegate captures its own
                        // report's account values.
                        string BrokerID = "";
                        string Account = "";

                        if (jo["BrokerID"] != null)
                        {
                            BrokerID = jo["BrokerID"].ToString();
                        }
                        if (jo["Account"] != null)
                        {
                            Account = jo["Account"].ToString();
                        }

                        // The combo box is changed through BeginInvoke. The delegate runs later on
                        // the dispatcher, outside the dictionary lock.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            int selectIndex = -1;
                            foreach (var itemMem in comboBox_account.Items)
                            {
                                ComboBoxItem cbiMem = itemMem as ComboBoxItem;
                                if (cbiMem != null && cbiMem.Tag.ToString() == BrokerID + "-" + Account)
                                {
                                    selectIndex = comboBox_account.Items.IndexOf(itemMem);
                                    break;
                                }
                            }
                            if (selectIndex < 0)
                            {

                                ComboBoxItem cbiMem = new ComboBoxItem();
                                string CountryID = "";
                                // Account entries are keyed "BrokerID,Account" with a comma,
                                // unlike the dash used in the combo box Tag.
                                foreach (var key in TradeAccount.hash_trade_account.Keys.Cast<string>().ToList())
                                {
                                    if (key == BrokerID + "," + Account)
                                    {
                                        foreach (var objMem in ((List<string>)TradeAccount.hash_trade_account[key]).ToList())
                                        {
                                            // Only the first entry of the account's list is used,
                                            // and its second comma-separated part is shown in
                                            // brackets. When no key matches, no entry is added.
                                            string[] split = objMem.Split(',');
                                            CountryID = split[1];
                                            cbiMem.Content = Account + " (" + CountryID + ")";
                                            cbiMem.Tag = BrokerID + "-" + Account;

                                            // Inserted just ahead of the current last item, in the
                                            // same way as accounts added through the "+" picker.
                                            selectIndex = comboBox_account.Items.Count - 1;
                                            comboBox_account.Items.Insert(selectIndex, cbiMem);
                                            break;
                                        }
                                    }
                                }
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The remove-date button is enabled only while a date is selected.
        /// </summary>
        private void listBox_month_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBox_month.SelectedItem == null)
            {
                btn_removeDate.IsEnabled = false;
                return;
            }
            btn_removeDate.IsEnabled = true;
        }

        /// <summary>
        /// Queues one request and arms the send timer. Requests without an account or contract are
        /// dropped.
        /// </summary>
        private void AddSetExtendOrderQueue(int nAction, string broker_acc, string symbol, string product_name, string report_id)
        {
            if (String.IsNullOrEmpty(broker_acc))
            {
                return;
            }
            if (String.IsNullOrEmpty(symbol))
            {
                return;
            }

            QueueData queueData = new QueueData() { _nAction = nAction, _broker_acc = broker_acc, _symbol = symbol, _product_name = product_name, _report_id = report_id, _transferData = transferData };
            // Entries are keyed by report id (or by account and contract when there is no id yet),
            // so a later change for the same key replaces the earlier one and only the last
            // requested action is sent.
            string queue_key = String.IsNullOrEmpty(report_id) ? "+" + broker_acc + "," + symbol : report_id;
            // The whole check-and-enqueue runs under the lock that SetExtendOrder uses to clear
            // the timer, so no key is left queued without a pending run.
            lock (saveQueue)
            {
                dict_queueData[queue_key] = queueData;
                if (!saveQueue.Contains(queue_key))
                {
                    saveQueue.Enqueue(queue_key);
                    // Armed only when no run is pending. It fires once after 1000 ms, so changes
                    // made within that second are sent together in one SetExtendOrder pass.
                    if (saveTimer == null)
                        saveTimer = new Timer(SetExtendOrder, null, 1000, 0);
                }
            }
        }


        /// <summary>
        /// One queued request, read by SetExtendOrder when its key is dequeued.
        /// </summary>
        public struct QueueData
        {
            /// <summary>
            /// 1 creates or updates a setting. Every other value sends only the report id.
            /// </summary>
            public int _nAction;
            /// <summary>
            /// Account as "BrokerID-Account".
            /// </summary>
            public string _broker_acc;
            public string _symbol;
            /// <summary>
            /// Display name sent as UserKey. It is empty except for newly added contracts.
            /// </summary>
            public string _product_name;
            /// <summary>
            /// An empty value means there is no stored setting yet, and the setting is then built
            /// fresh.
            /// </summary>
            public string _report_id;
            /// <summary>
            /// The form data at queue time, from which SetExtendOrder reads the setting values when
            /// it sends.
            /// </summary>
            public PosionTransferData _transferData;
        }
    }
}
