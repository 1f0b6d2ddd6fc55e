/*
 * Handles framework messages for the account toggle-button bar and the shared order-manager data
 * in Common: reports, margins, positions and closed positions. OnFrameworkMessageEx picks an
 * action from the message's Group string. Account-selection messages end in ChangeAccount, which
 * checks the matching toggle buttons, rebuilds the account list kept for a group in
 * Common.dict_groupID_showAcc, and broadcasts reload and refresh messages. Value updates write
 * into Common.list_all_margin. Recalculation requests go through one-shot two-second
 * DispatcherTimers. Most state is static and shared across instances, so a change made here is
 * seen by every view that reads Common.
 */
using NewOrderBox;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using TCTradeWrapperAPILib;

namespace Order
{
    /// <summary>
    /// ToggleButtons.xaml 的互動邏輯
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// Static handle to a ToggleButtons instance; nothing in this part assigns it.
        /// </summary>
        public static ToggleButtons self = null;

        /// <summary>
        /// Trade API object shared by all instances; Test_btn_Click publishes a topic through it.
        /// </summary>
        public static TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI = null;

        /// <summary>
        /// Static map from a string key to a list of strings, keeping the OrderTypeMatrix in
        /// memory.
        /// </summary>
        public static Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>(); //暫時用字典記憶OrderTypeMatrix

        public static int productType = 0;
        /// <summary>
        /// Read once, when the type is first initialized, from the application's common properties,
        /// with "0" as the default. It is kept as a string, not a number.
        /// </summary>
        public static string OrderManager_Jalrelor = I4Framework.Func.GetAppCommonProperty("OrderManager_Jalrelor", "0").ToString();

        /// <summary>
        /// Default group key. ChangeAccount and AddGroupButtons use it as the key in
        /// Common.dict_groupID_showAcc when no group id is supplied.
        /// </summary>
        public static string groupID = "";

        /// <summary>
        /// When any of these four lists is non-empty, ChangeAccount sends the matching
        /// OrderManager_ShowLoading* message after switching accounts, so a loading indicator can
        /// stay visible.
        /// </summary>
        public static List<string> list_showLoading_report = new List<string>();
        public static List<string> list_showLoading_margin = new List<string>();
        public static List<string> list_showLoading_position = new List<string>();
        public static List<string> list_showLoading_closedPosition = new List<string>();

        public static Dictionary<string, string> dict_brokerAcc_showName = new Dictionary<string, string>();

        private static Worker_OnAccountUpdate worker_OnAccountUpdate = null;
        private static Worker_OnExecutionReport worker_report = null;

        /// <summary>
        /// Builds the visual tree in code. The _contentLoaded guard lets the body run only once per
        /// instance, so the Loaded handler is not attached twice. The two extra buttons start
        /// collapsed. Children go into a horizontal StackPanel in this order: select-all checkbox,
        /// account buttons, group buttons, then the two extra buttons.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;

            Loaded += UserControl_Loaded;

            checkBox_all = new CheckBox();
            wrapPanel = new WrapPanel();
            wrapPanel_Group = new WrapPanel();

            test_btn = new Button();
            test_btn.Visibility = Visibility.Collapsed;
            test_btn.Click += Test_btn_Click;

            test_btn2 = new Button();
            test_btn2.Visibility = Visibility.Collapsed;
            test_btn2.Click += Test_btn2_Click;

            StackPanel root = new StackPanel();
            root.Orientation = Orientation.Horizontal;
            root.Children.Add(checkBox_all);
            root.Children.Add(wrapPanel);
            root.Children.Add(wrapPanel_Group);
            root.Children.Add(test_btn);
            root.Children.Add(test_btn2);
            Content = root;
        }

        /// <summary>
        /// Entry point for framework messages. Group selects the action and MsgData carries its
        /// payload, whose shape depends on the case. The outer try/catch logs any failure, so a
        /// null Group, a null MsgData in a case that calls ToString, or a bad cast ends the current
        /// message without throwing to the caller. Unknown Group strings are ignored.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                switch (Group.ToString())
                {
                    case "TCoreAPI_OnSymbolLookupUpdate":
                        // Fills in the display name for report rows whose ProductName is still
                        // empty, once symbol lookup data has arrived. Rows that already have a
                        // name keep it.
                        foreach (var data in Common.list_all_report)
                        {
                            if (data.ProductName=="")
                            {
                                data.ProductName = TCoreAPI.Util.GetSymbolName(data.Symbol);
                            }
                        }
                        break;
                    case "OrderManager_ListType":
                        // Rebuilds the report view on a background thread so the UI thread is not
                        // blocked while every report is re-sent.
                        Thread thread_listType = new Thread(() => {
                            try
                            {
                                // Only the clear runs on the UI thread, through the dispatcher.
                                // Wait blocks the background thread until that clear has finished,
                                // so no re-sent report can land in dict_reportData before it is
                                // emptied.
                                var aa = this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                                {
                                    try
                                    {
                                        Common.dict_reportData.Clear();
                                    }
                                    catch (Exception ex)
                                    {
                                        I4Framework.Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                                aa.Wait();
                                // Re-sends each stored report at ContextIdle priority, so the UI
                                // can handle input and rendering between rows.
                                foreach (RPTExecutionReport report in Common.reportMap.Values)
                                {
                                    SendMessageToUC2(report, true, DispatcherPriority.ContextIdle, 0);
                                }
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        });
                        // Marks the worker as multithreaded apartment; it only does dispatcher
                        // calls and loops.
                        thread_listType.SetApartmentState(ApartmentState.MTA);
                        thread_listType.Start();
                        break;
                    case "ReloadPositionData":
                        int account_pos_type = 0;
                        // MsgData must be an integer account-position type. Any other text is
                        // ignored, and no position reload happens.
                        if (int.TryParse(MsgData.ToString(),out account_pos_type))
                        {
                            GetPositionData(account_pos_type);
                        }
                        break;
                    case "ReloadMarginData":
                        GetMarginData();
                        break;
                    case "ReloadClosedPositionData":
                        GetClosedPositionData();
                        break;
                    case "OrderComponentReady":
                        // Same rebuild as OrderManager_ListType: clear dict_reportData on the UI
                        // thread, wait, then re-send each report in Common.reportMap.
                        Thread thread_orderComponentReady = new Thread(() => {
                            try
                            {
                                var aa = this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                                {
                                    try
                                    {
                                        Common.dict_reportData.Clear();
                                    }
                                    catch (Exception ex)
                                    {
                                        I4Framework.Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                                aa.Wait();
                                foreach (RPTExecutionReport report in Common.reportMap.Values)
                                {
                                    SendMessageToUC2(report, true, DispatcherPriority.ContextIdle, 0);
                                }
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        });
                        thread_orderComponentReady.SetApartmentState(ApartmentState.MTA);
                        thread_orderComponentReady.Start();
                        break;
                    case "OrderManager_ChangeAccountByGroupID":
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[OnFrameworkMessageEx] Group=OrderManager_ChangeAccountByGroupID MsgData=" + (MsgData == null ? "null" : MsgData.ToString()));
                            string broker_acc = "";
                            string group_id = "";
                            if (MsgData != null)
                            {
                                // Accepts "group,account" or just "account". For example,
                                // "G1,9999-001" gives group_id "G1" and broker_acc "9999-001".
                                // With more than one comma, only the text between the first and
                                // second comma becomes broker_acc. Without a comma, group_id stays
                                // empty and ChangeAccount falls back to the static groupID.
                                if (MsgData.ToString().IndexOf(",") >= 0)
                                {
                                    string[] msgArr = MsgData.ToString().Split(new char[] { ',' });
                                    group_id = msgArr[0];
                                    broker_acc = msgArr[1];
                                }
                                else
                                {
                                    broker_acc = MsgData.ToString();
                                }
                            }

                            // Drops every position filter before switching accounts, so the new
                            // selection starts unfiltered.
                            foreach (PositionData d in Common.positionDatas)
                            {
                                d.IsFilter = false;
                            }
                            Common.list_filter_position_symbol.Clear();

                            ChangeAccount(broker_acc, group_id);
                        }
                        break;
                    case "OrderManager_ChangeAccount":
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[OnFrameworkMessageEx] Group=OrderManager_ChangeAccount MsgData=" + (MsgData == null ? "null" : MsgData.ToString()));
                            string broker_acc = "";
                            string group_id = "";
                            if (MsgData != null)
                            {
                                // Always uses the default group. A null MsgData skips the switch
                                // entirely, while in the group-id case a null still calls
                                // ChangeAccount with empty strings.
                                broker_acc = MsgData.ToString();
                                ChangeAccount(broker_acc, group_id);
                            }
                        }
                        break;
                    case "OrderManager_ChangeAccountMVO":
                        try
                        {
                            // MsgData must be a List<string> of [currency, value,
                            // brokerID-account]. A different type or a shorter list throws, and
                            // the exception is logged below. If parsing fails, TryParse leaves v
                            // at 0, so that 0 is stored.
                            List<string> message = (List<string>)MsgData;
                            string Currency = message[0];
                            string MVO = message[1];
                            string BrokerAcc = message[2];
                            decimal v;
                            v = 0m;
                            decimal.TryParse(MVO, out v);
                            Common.m_dict_AccMVO[Currency] = v;
                            int countcount = 0;
                            foreach (MarginData margin in Common.list_all_margin)
                            {
                                // Counts the margin rows of this account, matched on the key
                                // BrokerID + "-" + Account.
                                if (margin.BrokerID + "-" + margin.Account == BrokerAcc)
                                {
                                    countcount += 1;
                                }
                            }
                            // With several rows for one account (one per currency), only rows in
                            // the base currency get the value. For example, rows in USD and in the
                            // base currency give a count of 2, and only the base-currency row is
                            // set. With one row, that row is set whatever its currency. With none,
                            // only m_dict_AccMVO changes.
                            if (countcount > 1)
                            {
                                foreach (MarginData margin in Common.list_all_margin)
                                {
                                    if (margin.BrokerID + "-" + margin.Account == BrokerAcc && margin.CurrencyToClient == Common.BaseCurrencyString)
                                    {
                                        margin.MVO = v;
                                    }
                                }
                            }
                            else
                            {
                                foreach (MarginData margin in Common.list_all_margin)
                                {
                                    if (margin.BrokerID + "-" + margin.Account == BrokerAcc)
                                    {
                                        margin.MVO = v;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;

                    //重新計算
                    case "OrderManager_CalcSumMarketValue":
                        // Each of these three cases only arms a delayed recalculation, so a burst
                        // of requests leads to one calculation.
                        StartTimer_CalcSumMarketValue();
                        break;

                    //重新計算
                    case "OrderManager_CalcNetMarketValue":
                        StartTimer_CalcNetMarketValue();
                        break;

                    //重新計算
                    case "OrderManager_CalcPositionLeverageRatio":
                        StartTimer_CalcPositionLeverageRatio();
                        break;

                    //AccountValue
                    case "OrderManager_ChangeAccountMVS":
                        try
                        {
                            // Same payload shape and row-selection rule as
                            // OrderManager_ChangeAccountMVO, but writes MVS and
                            // Common.m_dict_AccMVS.
                            List<string> message = (List<string>)MsgData;
                            string Currency = message[0];
                            string MVS = message[1];
                            string BrokerAcc = message[2];
                            decimal v;
                            v = 0m;
                            decimal.TryParse(MVS, out v);
                            Common.m_dict_AccMVS[Currency] = v;
                            int countcount = 0;
                            foreach (MarginData margin in Common.list_all_margin)
                            {
                                if (margin.BrokerID + "-" + margin.Account == BrokerAcc)
                                {
                                    countcount += 1;
                                }
                            }
                            if (countcount > 1)
                            {
                                foreach (MarginData margin in Common.list_all_margin)
                                {
                                    if (margin.BrokerID + "-" + margin.Account == BrokerAcc && margin.CurrencyToClient == Common.BaseCurrencyString)
                                    {
                                        margin.MVS = v;
                                    }
                                }
                            }
                            else
                            {
                                foreach (MarginData margin in Common.list_all_margin)
                                {
                                    if (margin.BrokerID + "-" + margin.Account == BrokerAcc)
                                    {
                                        margin.MVS = v;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    case "OrderManager_IsDecimalChange":
                        // Stores the new setting as a string, then raises NotifyAll on every
                        // position, closed-position, margin and summary row so bound views re-read
                        // their formatted values. Each collection is locked while it is walked.
                        Common.isDecimal = MsgData.ToString();
                        lock (Common.positionDatas)
                        {
                            for (int i = 0; i < Common.positionDatas.Count; i++)
                            {
                                Common.positionDatas[i].NotifyAll();
                            }
                        }
                        lock (Common.positionDatas2)
                        {
                            for (int i = 0; i < Common.positionDatas2.Count; i++)
                            {
                                Common.positionDatas2[i].NotifyAll();
                            }
                        }
                        lock (Common.closedPositionSummary)
                        {
                            for (int i = 0; i < Common.closedPositionSummary.Count; i++)
                            {
                                Common.closedPositionSummary[i].NotifyAll();
                            }
                        }
                        lock (Common.closedPositionDatas)
                        {
                            for (int i = 0; i < Common.closedPositionDatas.Count; i++)
                            {
                                Common.closedPositionDatas[i].NotifyAll();
                            }
                        }
                        lock (Common.dict_marginData)
                        {
                            foreach (var item in Common.dict_marginData)
                            {
                                item.Value.NotifyAll();
                            }
                        }
                        Common.SummarginData.NotifyAll();
                        Common.SumPositionData.NotifyAll();
                        break;
                    case "OrderManager_ShowDigitLength_Changed":
                        // Convert.ToInt32 throws on non-numeric text, and the outer catch logs it
                        // before any row is notified. Only the two position lists refresh, and
                        // only their average price.
                        Common.ShowDigitLength = Convert.ToInt32(MsgData.ToString());
                        lock (Common.positionDatas)
                        {
                            for (int i = 0; i < Common.positionDatas.Count; i++)
                            {
                                Common.positionDatas[i].NotifyAvgPrice();
                            }
                        }
                        lock (Common.positionDatas2)
                        {
                            for (int i = 0; i < Common.positionDatas2.Count; i++)
                            {
                                Common.positionDatas2[i].NotifyAvgPrice();
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Lazily creates a one-shot timer. The tick runs the calculation and then stops the timer,
        /// so requests that arrive before the tick share one calculation. The timer belongs to the
        /// dispatcher of the thread that first creates it, and its Render priority sets how it is
        /// queued there.
        /// </summary>
        private void StartTimer_CalcNetMarketValue()
        {
            if (timer_CalcNetMarketValue == null)
            {
                timer_CalcNetMarketValue = new DispatcherTimer(DispatcherPriority.Render);
                timer_CalcNetMarketValue.Interval = TimeSpan.FromSeconds(2);
                timer_CalcNetMarketValue.Tick += (object sender, EventArgs args) =>
                {
                    CalcNetMarketValue();
                    timer_CalcNetMarketValue.Stop();
                };
            }

            timer_CalcNetMarketValue.Start();
        }

        /// <summary>
        /// Works over a copy of the margin list, so rows added or removed during the calculation do
        /// not break the enumeration. Only rows in the base currency are recalculated.
        /// </summary>
        private void CalcNetMarketValue()
        {
            var list = Common.list_all_margin.ToList();
            foreach (var item in list)
            {
                if (item.CurrencyToClient == Common.BaseCurrencyString)
                {
                    item.CalcNetMarketValue();
                }
            }
        }

        /// <summary>
        /// Same one-shot two-second pattern as StartTimer_CalcNetMarketValue, driving
        /// CalcSumMarketValue.
        /// </summary>
        private void StartTimer_CalcSumMarketValue()
        {
            if (timer_CalcSumMarketValue == null)
            {
                timer_CalcSumMarketValue = new DispatcherTimer(DispatcherPriority.Render);
                timer_CalcSumMarketValue.Interval = TimeSpan.FromSeconds(2);
                timer_CalcSumMarketValue.Tick += (object sender, EventArgs args) =>
                {
                    CalcSumMarketValue();
                    timer_CalcSumMarketValue.Stop();
                };
            }

            timer_CalcSumMarketValue.Start();
        }

        /// <summary>
        /// Same copy-then-iterate approach, limited to base-currency margin rows.
        /// </summary>
        private void CalcSumMarketValue()
        {
            var list = Common.list_all_margin.ToList();
            foreach (var item in list)
            {
                if (item.CurrencyToClient == Common.BaseCurrencyString)
                {
                    item.CalcSumMarketValue();
                }
            }
        }

        /// <summary>
        /// Same one-shot two-second pattern, driving CalcPositionLeverageRatio.
        /// </summary>
        private void StartTimer_CalcPositionLeverageRatio()
        {
            if (timer_CalcPositionLeverageRatio == null)
            {
                timer_CalcPositionLeverageRatio = new DispatcherTimer(DispatcherPriority.Render);
                timer_CalcPositionLeverageRatio.Interval = TimeSpan.FromSeconds(2);
                timer_CalcPositionLeverageRatio.Tick += (object sender, EventArgs args) =>
                {
                    CalcPositionLeverageRatio();
                    timer_CalcPositionLeverageRatio.Stop();
                };
            }

            timer_CalcPositionLeverageRatio.Start();
        }

        /// <summary>
        /// Unlike the margin calculations, every position in the copy is recalculated, with no
        /// currency filter.
        /// </summary>
        private void CalcPositionLeverageRatio()
        {
            var list = Common.list_all_position.ToList();
            foreach (var item in list)
            {
                item.CalcPositionLeverageRatio();
            }
        }

        /// <summary>
        /// broker_acc is a comma-separated list of accounts or group keys; group_id picks the list
        /// in Common.dict_groupID_showAcc to rebuild, or the static groupID when empty. Order
        /// matters: buttons are checked first, then the target list is emptied or created, then
        /// refilled. The reload, loading, refresh and summary messages follow. Any exception is
        /// logged and ends the switch partway.
        /// </summary>
        private void ChangeAccount(string broker_acc, string group_id)
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[ChangeAccount] broker_acc=" + broker_acc + " group_id=" + group_id);

            try
            {
                selectedGroupBrokerAccount = "";
                
                // Checks a button when its Tag text appears anywhere inside broker_acc. This is a
                // substring test, so "9999-001,9999-002" checks buttons tagged with either
                // account. Every child is cast to ToggleButton and needs a non-null Tag.
                foreach (ToggleButton item in wrapPanel.Children)
                {
                    item.IsChecked = broker_acc.Contains(item.Tag.ToString());
                }

                foreach (ToggleButton item in wrapPanel_Group.Children)
                {
                    item.IsChecked = broker_acc.Contains(item.Tag.ToString());
                }

                if (group_id != "")
                {
                    // An existing list for the group is emptied before it is refilled below.
                    if (Common.dict_groupID_showAcc.ContainsKey(group_id))
                    {
                        Common.dict_groupID_showAcc[group_id].Clear();
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                    }
                    else
                    {
                        // When no list exists for this group but one is stored under the empty
                        // key, that same list moves to group_id with its accounts kept. Otherwise
                        // the group starts with a new empty list.
                        if (Common.dict_groupID_showAcc.ContainsKey(""))
                        {
                            Common.dict_groupID_showAcc[group_id] = Common.dict_groupID_showAcc[""];
                            Common.dict_groupID_showAcc.Remove("");
                        }
                        else
                        {
                            List<string> list = new List<string>();
                            Common.dict_groupID_showAcc[group_id] = list;
                        }
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                    }
                }
                else
                {
                    // Without a group id, the static groupID key is used the same way: empty the
                    // list if present, otherwise create it. The later adds rely on this entry
                    // existing.
                    if (Common.dict_groupID_showAcc.ContainsKey(groupID))
                    {
                        Common.dict_groupID_showAcc[groupID].Clear();
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                    }
                    else
                    {
                        List<string> list = new List<string>();
                        Common.dict_groupID_showAcc[groupID] = list;
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                    }
                }

                // An empty broker_acc leaves the list cleared and skips the reload and loading
                // messages. RefreshData, UpdatePosition and MarginDataSumChange are still sent.
                if (broker_acc != "")
                {
                    List<string> brokerAccList = new List<string>();

                    // Expands each comma-separated item. A key of Common.accountGroupDetail turns
                    // into its members, each "Login:Acc" rewritten as "Login-Acc"; entries without
                    // a colon are skipped. Other items are kept as given. For example,
                    // "G1,9999-001" with G1 holding ["L1:A1","L2:A2"] gives
                    // ["L1-A1","L2-A2","9999-001"].
                    foreach (string item in broker_acc.Split(new char[] { ',' }))
                    {
                        if (Common.accountGroupDetail.ContainsKey(item))
                        {
                            // Holds the last group key found in the selection. It stays "" when no
                            // item is a group.
                            selectedGroupBrokerAccount = item;
                            List<string> thisList = Common.accountGroupDetail[item];
                            foreach (var gg in thisList)
                            {
                                string[] each = gg.Split(':');
                                if (each.Length > 1)
                                {
                                    string Login = each[0];
                                    string Acc = each[1];
                                    brokerAccList.Add(Login + "-" + Acc);
                                }
                            }
                        }
                        else
                        {
                            brokerAccList.Add(item);
                        }
                    }
                    // Adds each expanded account once, skipping duplicates. A tooltip update is
                    // sent after each real addition.
                    foreach (string acc in brokerAccList)
                    {
                        if (group_id != "")
                        {
                            if (!Common.dict_groupID_showAcc[group_id].Contains(acc))
                            {
                                Common.dict_groupID_showAcc[group_id].Add(acc);
                                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                            }
                        }
                        else if (!Common.dict_groupID_showAcc[groupID].Contains(acc))
                        {
                            Common.dict_groupID_showAcc[groupID].Add(acc);
                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                        }
                    }

                    // Sends the four reload-complete messages first, then a show-loading message
                    // for each data type whose pending list is still non-empty.
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_MarginReloadOK");
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_PositionReloadOK");
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_ReportLoadOK");
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_ClosedPositionReloadOK");
                    if (list_showLoading_margin.Count > 0)
                    {
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_ShowLoadingMargin");
                    }
                    if (list_showLoading_report.Count > 0)
                    {
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_ShowLoadingReport");
                    }
                    if (list_showLoading_position.Count > 0)
                    {
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_ShowLoadingPosition");
                    }
                    if (list_showLoading_closedPosition.Count > 0)
                    {
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_ShowLoadingClosedPosition");
                    }
                }

                // Logs the resulting account list and sends RefreshData with the group key
                // actually used as its data.
                if (group_id != "")
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[OnFrameworkMessageEx] dict_groupID_showAcc contains " + string.Join(",", Common.dict_groupID_showAcc[group_id].ToArray()));
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, group_id, "OrderManager_RefreshData");
                }
                else
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[OnFrameworkMessageEx] dict_groupID_showAcc contains " + string.Join(",", Common.dict_groupID_showAcc[groupID].ToArray()));
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, groupID, "OrderManager_RefreshData");
                }

                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_UpdatePosition");
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_MarginDataSumChange");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Public static integer code sets, with no meaning given in this code. Some codes appear
        /// in more than one set: for example, 4 and 6 are in both list_execType1 and
        /// list_execType2, and 13 to 16 are in both list_execType1 and list_execType4.
        /// </summary>
        public static int[] list_execType1 = { 0, 1, 2, 4, 6, 11, 13, 14, 15, 16, 23 };
        public static int[] list_execType2 = { 3, 4, 5, 6, 7 };
        public static int[] list_execType3 = { 8, 9, 10, 12, 18 };
        public static int[] list_execType4 = { 13, 14, 15, 16, 20 };
        public static int[] list_execType7 = { 8, 9 };
        public static int[] list_execType8 = { 10, 12, 18 };
        public static int[] list_execType9 = { 20 };
        public static int[] list_canNotCancel = { 3, 5, 7, 8, 10, 11, 12, 15, 18, 21, 22 };
        /// <summary>
        /// Last group key found in the selection by ChangeAccount, or "" when none.
        /// </summary>
        public static string selectedGroupBrokerAccount = "";

        /// <summary>
        /// Builds ten ReportData rows on a background thread and sends each through
        /// SendMessageToUC2_test. Rows 0 to 4 use status 11, row 5 uses 15, row 6 uses 0, and rows
        /// 7 to 9 use 3 with a matched quantity of 10 and price 0. The topic publish below runs
        /// straight away on the calling thread, without waiting for that loop.
        /// </summary>
        private void Test_btn_Click(object sender, RoutedEventArgs e)
        {
            Thread thread_test = new Thread(() => {
                for (int i = 0;i < 10;i ++)
                {
                    string symbol = "TC.O.SSE.510050.202011.P.3";
                    string oldstatus = "";
                    int oldstatusNum = 0;
                    int qty = 10;
                    int remaining = 10;
                    int price = 10;
                    int match = 0;
                    string errorCode = "";
                    if (i <= 4)
                    {
                        oldstatusNum = 11;
                        oldstatus = "11: 委託處理中";
                    }
                    else if (i == 5)
                    {
                        oldstatusNum = 15;
                        oldstatus = "15: 等待中";
                        errorCode = "129";
                    }
                    else if (i == 6)
                    {
                        oldstatus = "0: 委託成功";
                        oldstatusNum = 0;
                    }
                    else
                    {
                        oldstatusNum = 3;
                        oldstatus = "3: 全部成交";
                        match = 10;
                        price = 0;
                    }

                    ReportData data = new ReportData(
                        "20201102", "13:05:28", "demoLogin1", "9999_1-0000001", "1132506893P", TCoreAPI.Util.GetProductShowName(symbol),
                        "1", 4, oldstatus, remaining, match, "-", "-", "-", oldstatusNum.ToString(), "", "", 1, 2, "", "", "", oldstatusNum, price, "3", "P", symbol,
                        "", "", "", "", qty, 0, 0, "", "", "0", "", "", "", 0, 0);
                    SendMessageToUC2_test(data, true, DispatcherPriority.ContextIdle, 0);
                }
            });
            thread_test.Start();

            object topicData = "";
            // Publishes the App_ShowRollingPositionWindow topic through the trade API with an
            // empty payload.
            TradeAPI.TopicPublish(
                           "App_ShowRollingPositionWindow",
                           0,
                           "",
                           ref topicData);
        }

        private void Test_btn2_Click(object sender, RoutedEventArgs e)
        {
            // Unsubscribes one fixed symbol through the quote API held by UserControl4.
            TCoreAPI.Quote.UnSubSymbol(UserControl4.QuoteAPI, 1, "TC.F.CFFEX.IF.201909");
        }

        /// <summary>
        /// Clears the margin, report, account and margin-map data, removes all account and group
        /// buttons, and hides the select-all checkbox. The steps run in order inside one try block,
        /// so an exception leaves every later collection uncleared.
        /// </summary>
        private void ClearOnLogout()
        {
            try
            {
                Common.ClearMarginData();
                Common.dict_marginData.Clear();
                wrapPanel.Children.Clear();
                wrapPanel_Group.Children.Clear();
                checkBox_all.Visibility = Visibility.Collapsed;
                Common.dict_reportData.Clear();
                //做登出動作
                Common.accountMap.Clear();
                Common.reportMap.Clear();
                Common.marginMap.Clear();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes only the group buttons. The select-all checkbox stays visible while any account
        /// or group button remains.
        /// </summary>
        private void ClearGroupButtons()
        {
            try
            {
                wrapPanel_Group.Children.Clear();
                if (wrapPanel.Children.Count == 0 && wrapPanel_Group.Children.Count == 0)
                {
                    checkBox_all.Visibility = Visibility.Collapsed;
                }
                else
                {
                    checkBox_all.Visibility = Visibility.Visible;
                }

                // Trade buttons are switched only while this control is visible. They are enabled
                // when any account or account group is known, and disabled otherwise.
                if (Visibility == Visibility.Visible)
                {
                    if (Common.accountGroupMap.Count > 0 || Common.accountMap.Count > 0)
                    {
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_EnableTradeButtons");
                    }
                    else
                    {
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_DisableTradeButtons");
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds one button per account group, iterating a copy of the keys. The isFirst flag passed
        /// to AddBtn is true only for the key that comes last in the dictionary's enumeration
        /// order. Each key has its own try/catch, so one failure, such as a missing
        /// dict_groupID_showAcc entry for groupID, is logged and the remaining groups are still
        /// added.
        /// </summary>
        private void AddGroupButtons()
        {
            foreach (string key in Common.accountGroupMap.Keys.ToList())
            {
                try
                {
                    ADIAccount acc = Common.accountGroupMap[key];
                    bool isFirst = false;
                    if (key == Common.accountGroupMap.Keys.ToList().Last())
                    {
                        isFirst = true;
                    }

                    AddBtn(acc, true, isFirst);

                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "[TradeAPI_OnAccountUpdate] (Group) Account=" + acc.Account + " AccountName=" + acc.AccountName + " LoginID=" + acc.LoginID + " Status=" + acc.Status);

                    // When a default broker account is set, the group matching it is put into the
                    // default group's visible-account list and every other group is removed from
                    // it. A tooltip update is sent only when the list actually changes.
                    if (default_BrokerAccount != "")
                    {
                        string brokerID = acc.BrokerID + "-" + acc.Account;
                        if (brokerID == default_BrokerAccount)
                        {
                            if (!Common.dict_groupID_showAcc[groupID].Contains(brokerID))
                            {
                                Common.dict_groupID_showAcc[groupID].Add(brokerID);
                                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                            }
                        }
                        else
                        {
                            if (Common.dict_groupID_showAcc[groupID].Contains(brokerID))
                            {
                                Common.dict_groupID_showAcc[groupID].Remove(brokerID);
                                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Local, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }
    }

}
