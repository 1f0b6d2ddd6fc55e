/*
 * Drains queued member-API topic notifications and acts on each one by its topic name. Depending
 * on the topic it replies with a TopicPublish, parses a parameter and forwards it with
 * Func.SendMessage, kills app processes, or opens and refreshes windows. HandleMemberAPIOnSetTopic
 * dequeues one MemberAPIOnSetTopicStruct at a time, copies its four fields into locals and
 * switches on the topic. Most work that touches WPF controls is queued with
 * this.Dispatcher.BeginInvoke, while replies, parsing and process killing run on the calling
 * thread. The cases share the control's fields: window references reused across calls, update
 * tables, counters, and the memberAPI and QuoteAPI handles.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Input;
using APPManager.SystemManager;
using I4Framework;
using static I4Framework.Define;
using System.Windows.Media.Effects;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using TCMemberLoginAPILib;
using APPManager.ModuleSystem;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Linq;
using System.Xml.Linq;
using ReadINI;
using System.Windows.Controls;
using System.Management;
using System.Windows.Controls.Primitives;
using System.Threading;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System.Windows.Threading;
namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        #region private methods

        /// <summary>
        /// Handles every item queued when the call starts and any added while it runs, and returns
        /// once TryDequeue finds the queue empty. The method itself runs on the caller's thread.
        /// Only the lambdas passed to this.Dispatcher.BeginInvoke run later on the control's UI
        /// thread, so the method usually returns before those UI steps have run. Items queued at
        /// the same priority run in the order they were queued.
        /// </summary>
        public void HandleMemberAPIOnSetTopic()
        {
            // The try wraps the whole loop. An exception thrown outside a case's own try, for
            // example when App_ExecMCApp gets a param without a comma, is logged once and ends
            // this drain. Items still in the queue wait for the next call.
            try
            {
                MemberAPIOnSetTopicStruct topicItem;
                while (TopicQueue.TryDequeue(out topicItem))
                {
                    // The four fields are copied into locals declared inside the loop body. Each
                    // Dispatcher lambda below therefore captures this item's values, not those of
                    // an item dequeued later but before the lambda runs.
                    string strTopic = topicItem.strTopic;
                    string strParam = topicItem.strParam;
                    int lParam = topicItem.lParam;
                    string pvparam = topicItem.pvparam;

                    // Topic names are compared exactly and case-sensitively. A topic with no
                    // matching case reaches default and is dropped without a log entry.
                    switch (strTopic)
                    {
                        #region TCore 收到的執行緖 & System.Windows.Application.Current.Dispatcher.BeginInvoke會卡住
                        case "FORCE_CLOSE_SYSTEM":
                            // CloseSystem is called on the UI thread with f_close_mainWnd true and
                            // false as its second argument. The console SYSTEM_EXIT cases further
                            // down use the three-argument form instead.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                            () =>
                            {
                                // Each queued lambda has its own try, because the outer try has
                                // already been left by the time the Dispatcher runs the lambda. A
                                // failure here is only logged and never stops the queue drain.
                                try
                                {
                                    bool f_close_mainWnd = true;

                                    CloseSystem(f_close_mainWnd, false);
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                            ));
                            break;
                        case "App_GetServerTimeDiff":
                            // The reply carries the stored timeDiff field as its second argument
                            // with empty strings after it. Nothing is recomputed here, so the
                            // answer is whatever value the field holds when the request is
                            // drained.
                            Func.SystemLogger(LogStatus.MSG, this, "send topic App_OnServerTimeDiff " + timeDiff);
                            memberAPI.TopicPublish("App_OnServerTimeDiff", timeDiff, "", "");
                            break;
                        case "TCore_Msg":
                            {
                                // 統計收到的ProcessID
                                string[] paramSplit = strParam.Split(';');
                                // strParam is a ';' list of key=value pairs. Only ProcessID and
                                // Count are read. processID carries over to later pairs, while
                                // count is reset for every pair. Count is stored only when its
                                // own pair is parsed, under the last ProcessID seen, so
                                // "ProcessID=1234;Count=3" yields dict_count[1234]=3.
                                Dictionary<int, int> dict_count = new Dictionary<int, int>();
                                int processID = 0;
                                foreach (var param in paramSplit)
                                {
                                    int count = 0;
                                    string[] item_param_split = param.Split('=');
                                    // A piece without '=' is skipped. If a ProcessID value does
                                    // not parse, TryParse sets processID to 0, so a later Count
                                    // would be stored under id 0. If a Count value does not parse,
                                    // it leaves count at 0 and nothing is stored.
                                    if (item_param_split.Length > 1)
                                    {
                                        if (item_param_split[0] == "ProcessID")
                                            int.TryParse(item_param_split[1], out processID);
                                        else if (item_param_split[0] == "Count")
                                            int.TryParse(item_param_split[1], out count);
                                    }
                                    if (count > 0)
                                        dict_count[processID] = count;
                                }
                                // A ProcessID is acted on only if dict_pid_appid maps it to an app
                                // id; counts for unknown process ids are dropped silently.
                                // ProcessID, Count and appid are fresh for each iteration, so
                                // every queued lambda works on its own process and count.
                                foreach (int ProcessID in dict_count.Keys)
                                {
                                    int Count = dict_count[ProcessID];
                                    if (Count > 0 && dict_pid_appid.ContainsKey(ProcessID))
                                    {
                                        string appid = dict_pid_appid[ProcessID];
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                            () =>
                                            {
                                                // Mode 1 shows only the flag, mode 2 shows the flag
                                                // with the count; any other mode shows nothing. An
                                                // app with no entry asks whether to keep (Action=1)
                                                // or delete (Action=0) its earlier orders, and the
                                                // answer goes back on MANAGER_MSG; a dialog closed
                                                // without one sends nothing.
                                                if (dict_appid_event.ContainsKey(appid))
                                                {
                                                    // system event 事件只加上粉紅色旗子
                                                    if ((int)dict_appid_event[appid] == 1)
                                                    {
                                                        AddAppListItemSmallShowMsg(appid, eventAppShowMsg.haveMsgWithEvent);
                                                    }
                                                    // 在旗子旁邊顯示訊息則數
                                                    else if ((int)dict_appid_event[appid] == 2)
                                                    {
                                                        AddAppListItemSmallShowMsg(appid, eventAppShowMsg.haveMsgWithCount, Count);
                                                    }
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        DialogWindow dialogWindow = new DialogWindow(72, true, "", "");
                                                        // PlaceDialog positions the dialog before its text
                                                        // is filled in. The text3 template holds [APPNAME]
                                                        // and [COUNT] placeholders, which are replaced in
                                                        // the next two lines.
                                                        PlaceDialog(dialogWindow);
                                                        // The display name comes from the first
                                                        // list_appListItemSmall entry with this appId. If no
                                                        // entry matches, FirstOrDefault gives null and the
                                                        // raw id is shown, so app X1 with count 3 puts X1
                                                        // and 3 into the text.
                                                        string appName = list_appListItemSmall.Where(i => i.appId == appid).Select(i => i.appName).FirstOrDefault() ?? appid;
                                                        dialogWindow.text3.Text = dialogWindow.text3.Text.Replace("[APPNAME]", appName).Replace("[COUNT]", Count.ToString());
                                                        // ShowDialog blocks this lambda until the dialog
                                                        // closes. WPF pumps a nested message loop meanwhile,
                                                        // so other queued Dispatcher items can still run
                                                        // while the question is open.
                                                        dialogWindow.ShowDialog();
                                                        if (dialogWindow.DialogResult.HasValue)
                                                        {
                                                            // Example: ProcessID 1234 with DialogResult true
                                                            // builds ProcessID=1234;Action=1, and with false it
                                                            // builds ProcessID=1234;Action=0.
                                                            string reply = "ProcessID=" + ProcessID + ";Action=" + (dialogWindow.DialogResult.Value ? "1" : "0");
                                                            Func.SystemLogger(LogStatus.MSG, this, "send topic MANAGER_MSG " + 2 + " " + reply);
                                                            object result = "";
                                                            // result is passed by reference for the call to
                                                            // fill, and its value is not read afterwards.
                                                            memberAPI.TopicPublish("MANAGER_MSG", 2, reply, ref result);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                    }
                                                }
                                            }
                                        ));
                                    }
                                }
                            }
                            break;
                        case "TCore.Common.Data":
                            // strParam names the datum that changed and pvparam carries its value.
                            // Names other than ReportCount and MarketingCount are ignored.
                            if (strParam == "ReportCount")
                            {
                                string reportCount = pvparam.ToString();
                                Func.SystemLogger(LogStatus.MSG, Application.Current, "[memberAPI_OnSetTopic] ReportCount=" + reportCount);
                                // ReportCount_data keeps the last value seen, so a repeated value
                                // is skipped. For example, 5 followed by 5 pushes once, while 5
                                // followed by 6 pushes both.
                                if (ReportCount_data == reportCount)
                                {
                                    // 訊息數未改變，不處理
                                }
                                else
                                {
                                    ReportCount_data = reportCount;
                                    // Each new value goes on top of reportCount_stack. A timer is
                                    // created only while PopReportCountTimer is null; it is due in
                                    // 1000 ms with period 0, so it fires once. Values pushed while
                                    // that timer exists wait for its single PopReportCount
                                    // callback instead of starting another timer.
                                    reportCount_stack.Push(reportCount);
                                    if (PopReportCountTimer == null)
                                        PopReportCountTimer = new Timer(PopReportCount, null, 1000, 0);
                                }
                            }
                            else if (strParam == "MarketingCount")
                            {
                                int iMarketingCount = 0;
                                string strMarketingCount = pvparam.ToString();
                                Func.SystemLogger(LogStatus.MSG, Application.Current, "[memberAPI_OnSetTopic] MarketingCount=" + strMarketingCount);
                                // Non-numeric or empty text ends as 0, so a malformed count sets
                                // the shown count to zero instead of keeping the previous value.
                                if (!int.TryParse(strMarketingCount, out iMarketingCount))
                                {
                                    iMarketingCount = 0;
                                }

                                // m_MarketingCount is always updated. WashCount is set only when
                                // floatingModeData already exists, so floating data created later
                                // does not receive this value from here.
                                m_MarketingCount = iMarketingCount;
                                if (FloatingModeUserControl.floatingModeData != null)
                                {
                                    FloatingModeUserControl.floatingModeData.WashCount = iMarketingCount;
                                }
                            }
                            break;
                        // COVER_SHORTAGE, QueryExecEtfOptExercise and HOLD_PROMPT each pass
                        // lParam, the topic name and strParam to HandleGeneralQueryMessage
                        // unchanged.
                        case "COVER_SHORTAGE":
                            HandleGeneralQueryMessage(lParam, strTopic, strParam);
                            break;
                        case "GENERAL.QUERY.RETURN":
                            // Here the arguments shift. strParam, the query name, goes where the
                            // other calls pass the topic, and pvparam goes where they pass
                            // strParam, so the handler sees QueryExecEtfOptExercise with the
                            // returned payload. Returns for any other query name are ignored.
                            if (strParam == "QueryExecEtfOptExercise")
                                HandleGeneralQueryMessage(lParam, strParam, pvparam);
                            break;
                        case "Do_QueryExecEtfOptExercise":
                            // strParam is forwarded unchanged as the query's last argument. When
                            // QuoteAPI is null, the request is dropped and nothing is logged. The
                            // GENERAL.QUERY.RETURN case above accepts a return carrying this query
                            // name.
                            if (QuoteAPI != null)
                            {
                                string param = strParam;
                                QuoteAPI.GeneralQuery(1, "QueryExecEtfOptExercise", "", 1, param);
                                Func.SystemLogger(LogStatus.MSG, this, "QuoteAPI.GeneralQuery QueryExecEtfOptExercise " + param);
                            }
                            break;
                        case "QueryExecEtfOptExercise":
                            HandleGeneralQueryMessage(lParam, strTopic, strParam);
                            break;
                        case "HOLD_PROMPT":
                            HandleGeneralQueryMessage(lParam, strTopic, strParam);
                            break;
                        case "NEED_CHECK_TRADE_PASSWORD":
                            {
                                string broker_acc_need_pwd = strParam;
                                // Both calls run directly on the draining thread rather than
                                // through the Dispatcher, with GetTradePassword first. strParam is
                                // passed through unparsed as the window's first argument.
                                GetTradePassword();
                                ShowTradePasswordWindow(broker_acc_need_pwd, false);
                                break;
                            }
                        case "CHECK_TRADE_PASSWORD_UPDATE":
                            // The result is forwarded as a ChangeDefaultAccount message tagged
                            // ChangeTradePwdResult; strParam is not parsed here.
                            Func.SendMessage(this, I4Framework.Define.MessageType.ChangeDefaultAccount, strParam, "ChangeTradePwdResult");
                            break;
                        case "PASSWORD_UPDATE":
                            {
                                // The result is forwarded before the length check, so even a param
                                // with fewer than four comma fields reaches the
                                // ChangeDefaultAccount listeners.
                                Func.SendMessage(this, I4Framework.Define.MessageType.ChangeDefaultAccount, strParam, "ChangePwdResult");
                                string[] splt = strParam.ToString().Split(new char[] { ',' });
                                // At least four comma-separated fields are needed: field 0 is the
                                // account and field 3 is the result code. With fewer fields, break
                                // leaves the switch and skips the rest of this case.
                                if (splt.Length < 4) break;

                                string broker_acc = splt[0].Trim();
                                string resultCode = splt[3].Trim().ToString();
                                string pSysAcc = Common.TradeBrokerID + "-" + login_id;
                                // Stored member passwords are cleared only for result code 0 on
                                // the logged-in system account, built as TradeBrokerID-login_id.
                                // With TradeBrokerID X and login_id u the account is X-u, so
                                // X-u,a,b,0 clears both values, while X-u,a,b,1 or Y-u,a,b,0
                                // leaves them unchanged.
                                if (resultCode == "0" && broker_acc == pSysAcc)
                                {
                                    Func.SetAppCommonProperty("MemberPwd", string.Empty, false);
                                    Func.SetAppCommonProperty("MemberPwd2", string.Empty, false);
                                }
                            }
                            break;
                        // The three change topics share one handler. It receives the topic name
                        // and pvparam, and strTopic is the only thing that tells the three apart
                        // inside it.
                        case "TRADE.FIRSTNEEDCHANGE":
                        case "TRADE.WEAKEXPIRENEEDCHANGE":
                        case "TRADE.EXPIRENEEDCHANGE":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                { TradeEvent_ShowRepassword(strTopic, pvparam); }
                            ));
                            break;
                        case "CTP_SETTLEMENT":
                            // The settlement handler runs on the UI thread with the topic and
                            // pvparam only; strParam and lParam are not passed.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                { TradeEvent_CTP_Settlement(strTopic, pvparam); }
                            ));
                            break;
                        case "TRADE.VERTIFICATE":
                            // lParam 0 with a null or empty pvparam calls
                            // TradeEvent_DontPostChallenge. lParam 1, or any non-empty pvparam,
                            // calls TradeEvent_OpenIsValidPage. For example, lParam 2 with an
                            // empty pvparam matches neither branch and does nothing, and lParam 0
                            // with pvparam abc takes the second branch.
                            if (lParam == 0 && (pvparam == null || pvparam == ""))
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                { TradeEvent_DontPostChallenge(strTopic, pvparam); }
                                ));
                            }
                            else if (lParam == 1 || (pvparam != null && pvparam != ""))
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                    () =>
                                    { TradeEvent_OpenIsValidPage(strTopic, pvparam); }
                                    ));
                            }
                            break;
                        case "TRADE.VERTIFICATE_ERROR":
                            {
                                string broker_acc = "";
                                string errorCode = "";
                                string errmsg = "";
                                // strParam is split on ';' into the account followed by the error
                                // text. Split always returns at least one element, so an empty
                                // strParam gives an empty account and an empty message.
                                List<string> paramList = strParam.Split(';').ToList();
                                if (paramList.Count > 0)
                                {
                                    broker_acc = paramList[0];
                                }
                                if (paramList.Count > 1)
                                {
                                    // Example: acc1;ErrorCode:105(timeout) gives errorCode 105 and
                                    // the resource key TCoreEventLog.k105. Without a bracket,
                                    // everything left after removing ErrorCode: is used as the
                                    // code.
                                    errorCode = paramList[1].Replace("ErrorCode:", "");
                                    if (errorCode.IndexOf("(") >= 0)
                                    {
                                        errorCode = errorCode.Substring(0, errorCode.IndexOf("("));
                                    }
                                    errmsg = Func.GetResource("TCoreEventLog.k" + errorCode, "").ToString();
                                    // When the lookup returns its empty default, the raw second
                                    // field is shown instead, ErrorCode: prefix and bracket text
                                    // included.
                                    if (errmsg == "")
                                    {
                                        errmsg = paramList[1];
                                    }
                                }
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                    () =>
                                    { TradeEvent_OpenWebPageErrorPage(broker_acc, errmsg); }
                                ));
                            }
                            break;
                        case "TRADE.RSPVERTIFICATE":
                            {
                                // 兩步驗證回應 TRADE.RSPVERTIFICATE param=VERIFY:29:OK;,RSPVERFY_TRADEACCT:9999999;

                                string proc = "";
                                // proc is the third ':' field of strParam. A null, empty or
                                // shorter param leaves it empty. For example, VERIFY:7:OK gives
                                // proc OK.
                                if (!string.IsNullOrEmpty(strParam))
                                {
                                    string[] strParams = strParam.Split(':');
                                    if (strParams.Length > 2)
                                    {
                                        proc = strParams[2];
                                    }
                                }

                                string serialID = "";
                                // serialID is the first ';' field of pvparam. Split on a non-empty
                                // string always returns at least one element, so the length test
                                // always passes, but a pvparam that starts with ';' still gives an
                                // empty serialID.
                                if (!string.IsNullOrEmpty(pvparam))
                                {
                                    string[] rspverfys = pvparam.Split(';');
                                    if (rspverfys.Length > 0)
                                    {
                                        serialID = rspverfys[0];
                                    }
                                }

                                // Both values are required. If either is empty, break leaves the
                                // switch and no message is sent.
                                if (string.IsNullOrEmpty(proc) || string.IsNullOrEmpty(serialID))
                                {
                                    break;
                                }
                                // The message tag ends with proc. With proc OK and pvparam S1;x,
                                // the tag is AuthenticationTwoStepWindow_ShowSerialID_OK and the
                                // payload is S1.
                                Func.SendMessage(this, I4Framework.Define.MessageType.ChangeDefaultAccount, serialID, "AuthenticationTwoStepWindow_ShowSerialID_" + proc);
                            }
                            break;
                        case "App_SystemTrayMessage":
                            // The popup is controlled by the SystemAlertMessage app property, read
                            // with "1" as its default. Any other stored value skips the whole
                            // case.
                            if (Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString() == "1") // 系統自動訊息
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        int leftPadding = 4;

                                        PopupMessageType popupMessageType = PopupMessageType.IntallProduct_Info;

                                        // A new PopupMessageProperty replaces the one in
                                        // TradePopupMessageProperty. It takes pvparam as its text
                                        // plus the type's default button and countdown results. A
                                        // new PopupMessage built from it then replaces
                                        // tradePopupMessage, and earlier instances are not reused.
                                        TradePopupMessageProperty = new PopupMessageProperty(parentShell, popupMessageType, pvparam, "", "",
                                                        PopupMessageProperty.GetDefaultButtonResultsDic(popupMessageType), PopupMessageProperty.GetDefaultCountDownButtonResult(popupMessageType));
                                        TradePopupMessageProperty.MessageTitle = "";

                                        tradePopupMessage = new PopupMessage(TradePopupMessageProperty);

                                        // The same pvparam text also goes into the status bar text
                                        // block, top-aligned at width 268.
                                        StatusBarTradeMessageTextBlock.VerticalAlignment = VerticalAlignment.Top;
                                        StatusBarTradeMessageTextBlock.Width = 268;

                                        StatusBarTradeMessageTextBlock.Text = pvparam;

                                        statusBarSystemMessageGrid.Visibility = TCoreAPI.Consts.WindowsVisibility.VISIBLE;
                                        // The grid is made visible at width 293. Its left margin
                                        // is StatusBarTradeMessageBox's left margin plus
                                        // leftPadding, so a box margin of 10 gives a grid margin
                                        // of 14,0,0,4.
                                        statusBarSystemMessageGrid.Width = 293;

                                        var margin = StatusBarTradeMessageBox.Margin;
                                        statusBarSystemMessageGrid.Margin = new Thickness(margin.Left + leftPadding, 0, 0, 4);
                                        statusBarSystemMessageGrid.Cursor = Cursors.Hand;

                                        // Colours are applied last, after the grid has been made
                                        // visible and given its size and margin.
                                        Func.SetAppSystemDefaultFGColorToUcontrol(null, statusBarSystemMessageGrid, null);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Only the exception message is logged here, without the
                                        // stack trace that the other handlers include.
                                        Func.SystemLogger(LogStatus.FAIL, this, ex.Message);
                                    }
                                }
                                ));
                            }
                            break;
                        case "App_UpdateSystem":
                            // Both update topics pass strTopic, lParam and strParam unchanged to
                            // their handlers on the UI thread; pvparam is not passed.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                  () =>
                                  { UpdateSystem_AppUpdate(strTopic, lParam, strParam); }
                              ));
                            break;
                        case "App_UpdateApp":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                  () =>
                                  {
                                      UpdateApp_AppUpdate(strTopic, lParam, strParam);
                                  }
                              ));
                            break;
                        case "App_CheckAppUpdate":
                            try
                            {
                                string strAppID = strParam;
                                // Only apps listed in hash_update_app get a reply; for any other
                                // app nothing is published. For example, app A1 with stored value
                                // 2.0 publishes {"appid":"A1","ver":"2.0","type":1} on
                                // AppManager_Command with lParam 1.
                                if (hash_update_app.ContainsKey(strAppID))
                                {
                                    JObject j = new JObject();
                                    j["appid"] = strAppID;
                                    j["ver"] = hash_update_app[strAppID].ToString();
                                    j["type"] = 1; //詢問
                                    Func.SystemLogger(LogStatus.MSG, this, "send topic AppManager_Command " + j.ToString(Formatting.None));
                                    object err_msg = "";
                                    memberAPI.TopicPublish("AppManager_Command", 1, j.ToString(Formatting.None), ref err_msg);
                                }
                            }
                            catch (Exception ex)
                            {
                                // The topic and param are added to the log line, so a failed
                                // lookup or publish can be matched to the request that caused it.
                                Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
                            }
                            break;
                        case "App_CheckSystemUpdate":
                            try
                            {
                                // The system-update query is answered only when
                                // hash_update_system2 holds entries. The reply has lParam 6 and an
                                // empty param, and the table's contents are not sent.
                                if (hash_update_system2.Count > 0)
                                {
                                    Func.SystemLogger(LogStatus.MSG, this, "send topic AppManager_Command lParam=" + 6);
                                    object err_msg = "";
                                    memberAPI.TopicPublish("AppManager_Command", 6, "", ref err_msg);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
                            }
                            break;
                        case "App_CheckConnectionStatus":
                            try
                            {
                                // The keys are copied with ToList before the loop, so the
                                // publishes run over a snapshot of the connection ids. One publish
                                // goes out per connection, with its status as lParam and its id as
                                // param.
                                foreach (string connID in dict_statusInfo.Keys.ToList())
                                {
                                    int status = dict_statusInfo[connID];
                                    Func.SystemLogger(LogStatus.MSG, this, "send topic App_ConnectionStatus " + status + " " + connID);
                                    object err_msg = "";
                                    memberAPI.TopicPublish("App_ConnectionStatus", status, connID, ref err_msg);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
                            }
                            break;
                        case "App_ShowSettlement":
                            {
                                string broker_account = strParam;
                                // The account is added to list_do_not_show_margin_center_url only
                                // once; a repeat request finds it already listed and goes straight
                                // to the UI step. This list update runs on the draining thread,
                                // before the queued navigation.
                                if (!list_do_not_show_margin_center_url.Contains(broker_account))
                                {
                                    list_do_not_show_margin_center_url.Add(broker_account);
                                    Func.SystemLogger(LogStatus.MSG, this, "list_do_not_show_margin_center_url add " + broker_account);
                                }

                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                    async () =>
                                    {
                                        // The news browser navigates only if gridNews is visible
                                        // when the lambda runs; otherwise the account is only
                                        // recorded.
                                        if (this.gridNews.Visibility == Visibility.Visible)
                                        {
                                            await AppNewsWebBrowser_Navigate_ByBrokerAccount(broker_account);
                                        }
                                    }
                                ));
                            }
                            break;
                        case "App_ShowAppStore":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                { UpdateApp_ShowAppStore(strTopic, pvparam); }
                            ));
                            break;
                        case "App_ShowMainWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                {
                                    // This exact parameter text forces the main window to show.
                                    // Any other is an app's "page[,subpage] x,y", "page appId x,y"
                                    // or "x,y" (001's account box sends "3 x,y"): the page is
                                    // shown and the main window comes up at x,y; in layout "4"
                                    // only a bare "x,y" shows it, at its default placement.
                                    if (strParam == "强制显示主窗口")
                                    {
                                        ShowMainWindow(true);
                                    }
                                    else
                                    {
                                        try
                                        {
                                            double x, y;
                                            // ShowAppStorePage shows the page named in strParam
                                            // and sets x and y. The main window is placed at those
                                            // coordinates when the layout postfix is not 4.
                                            ShowAppStorePage(strParam, out x, out y);
                                            if (MainWindowPostfix != "4")
                                            {
                                                ShowMainWindow(true, x, y);
                                            }
                                            else if (strParam.Split(' ').Length == 1)
                                            {
                                                ShowMainWindow(true, -1.0, -1.0, -1, false);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                }
                            ));
                            break;
                        case "App_ShowTradeAccountWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        // An existing window is reused only while IsLoaded is
                                        // true; a null field or a closed window, which is no
                                        // longer loaded, gets a new instance. Topmost is set
                                        // before Show and Activate and cleared afterwards, which
                                        // brings the window in front of others without leaving it
                                        // pinned on top. ShowWindowInCurrentScreen runs last.
                                        if (connWin == null || !connWin.IsLoaded)
                                        {
                                            connWin = new APPManager.SystemManager.ConnectionWindow();
                                        }
                                        connWin.Topmost = true;
                                        connWin.Show();
                                        connWin.Activate();
                                        connWin.Topmost = false;

                                        Common.ShowWindowInCurrentScreen(connWin);
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                            ));
                            break;
                        case "App_ShowQuoteConnectionWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        // Same reuse and bring-to-front steps as the trade account
                                        // window, applied to the quote connection window.
                                        if (quoteWin == null || !quoteWin.IsLoaded)
                                        {
                                            quoteWin = new APPManager.SystemManager.QuoteAccountWindow();
                                        }
                                        quoteWin.Topmost = true;
                                        quoteWin.Show();
                                        quoteWin.Activate();
                                        quoteWin.Topmost = false;

                                        Common.ShowWindowInCurrentScreen(quoteWin);
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                            ));
                            break;
                        case "App_ShowHelpWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        // Same reuse and bring-to-front steps, applied to the help
                                        // window.
                                        if (helpWin == null || !helpWin.IsLoaded)
                                        {
                                            helpWin = new APPManager.SystemManager.HelpWindow();
                                        }
                                        helpWin.Topmost = true;
                                        helpWin.Show();
                                        helpWin.Activate();
                                        helpWin.Topmost = false;

                                        Common.ShowWindowInCurrentScreen(helpWin);
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                            ));
                            break;
                        case "App_ShowRiskSettingWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        // A reused risk window gets riskSetting.Reload before it
                                        // is shown. A newly created one is shown without a Reload
                                        // call here.
                                        if (riskWin == null || !riskWin.IsLoaded)
                                        {
                                            riskWin = new APPManager.SystemManager.RiskSettingWindow();
                                        }
                                        else
                                        {
                                            riskSetting.Reload();
                                        }
                                        riskWin.Topmost = true;
                                        riskWin.Show();
                                        riskWin.Activate();
                                        riskWin.Topmost = false;

                                        Common.ShowWindowInCurrentScreen(riskWin);
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                            ));
                            break;
                        case "App_ShowChasingSettingWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        // As with the risk window, chasingSetting is reloaded only
                                        // when an existing loaded window is reused.
                                        if (chasingSettingWin == null || !chasingSettingWin.IsLoaded)
                                        {
                                            chasingSettingWin = new APPManager.SystemManager.ChasingSettingWindow();
                                        }
                                        else
                                        {
                                            chasingSetting.Reload();
                                        }
                                        chasingSettingWin.Topmost = true;
                                        chasingSettingWin.Show();
                                        chasingSettingWin.Activate();
                                        chasingSettingWin.Topmost = false;

                                        Common.ShowWindowInCurrentScreen(chasingSettingWin);
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                            ));
                            break;
                        case "App_ShowMarketConvertSettingWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        // The order is reversed here: marketConvertSetting is
                                        // reloaded only when a new window is created, and a reused
                                        // window is shown as it was. No ShowWindowInCurrentScreen
                                        // call follows.
                                        if (marketConvertWin == null || !marketConvertWin.IsLoaded)
                                        {
                                            marketConvertWin = new MarketConvertSettingWin();
                                            marketConvertSetting.Reload();
                                        }
                                        marketConvertWin.Topmost = true;
                                        marketConvertWin.Show();
                                        marketConvertWin.Activate();
                                        marketConvertWin.Topmost = false;
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                            ));
                            break;
                        case "App_ExecApp":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                { App_ExecAppFirstTime(strTopic, strParam); }
                            ));
                            break;
                        case "App_ExecMCApp":
                            {
                                // strParam must be name,tag with at least two comma fields. A
                                // shorter param throws while indexing, before anything is queued,
                                // and the outer catch ends the drain. For example, Foo,bar gives
                                // name Foo and tag bar, and any extra fields are ignored.
                                string[] paramSplit = strParam.Split(',');
                                string name = paramSplit[0];
                                string tag = paramSplit[1];
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                    () =>
                                    {
                                        try
                                        {
                                            AppContainerExec(name, tag);
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                ));
                                break;
                            }
                        case "App_AppManagerConsole":
                            // Only SYSTEM_EXIT, SYSTEM_EXIT_FORCE and LOG_OUT act; any other
                            // console param is ignored.
                            switch (strParam)
                            {
                                case "SYSTEM_EXIT":
                                    // SYSTEM_EXIT queues two Dispatcher items at the same
                                    // priority, and they run in the order queued. Every window
                                    // other than the main one is hidden and the main window is
                                    // shown before CloseSystem runs with its second argument true.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                    () =>
                                    {
                                        try
                                        {
                                            foreach (Window window in Application.Current.Windows)
                                            {
                                                if (window != Application.Current.MainWindow)
                                                {
                                                    window.Hide();
                                                }
                                            }
                                            ShowMainWindow(true, -1, -1, -1, false);
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                    ));
                                    Func.SystemLogger(LogStatus.MSG, this, "CloseSystem from App_AppManagerConsole SYSTEM_EXIT");
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                    () =>
                                    {
                                        try
                                        {
                                            bool f_close_mainWnd = true;
                                            CloseSystem(f_close_mainWnd, true, true);
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));
                                    break;
                                case "SYSTEM_EXIT_FORCE":
                                    // The forced exit skips hiding windows and calls CloseSystem
                                    // with the second argument false and the third true.
                                    Func.SystemLogger(LogStatus.MSG, this, "CloseSystem from App_AppManagerConsole SYSTEM_EXIT_FORCE");
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                    () =>
                                    {
                                        try
                                        {
                                            bool f_close_mainWnd = true;
                                            CloseSystem(f_close_mainWnd, false, true);
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));
                                    break;
                                case "LOG_OUT":
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                    () =>
                                    {
                                        try
                                        {
                                            // TCLogInOut is called with false on the UI thread,
                                            // and any failure is logged.
                                            TCLogInOut(false);
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                    ));
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case "App_GetTradeAccount":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        JArray jArray = new JArray();

                                        // Entries from connDatas_login come first, reporting
                                        // SelectBrokerID as BrokerID. Entries from connDatas
                                        // follow with their own BrokerID, and duplicates across
                                        // the two lists are not removed. Each list is copied with
                                        // ToList before it is enumerated.
                                        foreach (var data in ConnectionWindow.connDatas_login.ToList())
                                        {
                                            string broker_acc = data.SelectBrokerID;
                                            string broker_id = data.InventorID;
                                            string broker_name = data.InventorName;
                                            int status = data.Status;
                                            JObject item = new JObject();
                                            item["BrokerID"] = broker_acc;
                                            item["InventorID"] = broker_id;
                                            item["InventorName"] = broker_name;
                                            item["Status"] = status;
                                            jArray.Add(item);
                                        }
                                        foreach (var data in ConnectionWindow.connDatas.ToList())
                                        {
                                            string broker_acc = data.BrokerID;
                                            string broker_id = data.InventorID;
                                            string broker_name = data.InventorName;
                                            int status = data.Status;
                                            JObject item = new JObject();
                                            item["BrokerID"] = broker_acc;
                                            item["InventorID"] = broker_id;
                                            item["InventorName"] = broker_name;
                                            item["Status"] = status;
                                            jArray.Add(item);
                                        }

                                        // Example payload:
                                        // [{"BrokerID":"B1","InventorID":"I1","InventorName":"N","Status":1}],
                                        // published on App_TradeAccountUpdate with lParam 1. When
                                        // both lists are empty, [] is sent.
                                        string str = jArray.ToString(Formatting.None);
                                        Func.SystemLogger(LogStatus.MSG, this, "send topic App_TradeAccountUpdate " + 1 + " " + str);
                                        memberAPI.TopicPublish("App_TradeAccountUpdate", 1, str, "");
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                            ));
                            break;
                        case "App_CloseApp":
                            {
                                string[] paramSplit = strParam.Split(',');
                                // The case acts only on OK,<appId>. Any other first field, or a
                                // param with no comma, does nothing.
                                if (paramSplit.Length > 1 && (paramSplit[0] == "OK"))
                                {
                                    string appId = paramSplit[1];
                                    List<Process> processes = new List<Process>();
                                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                                    using (ManagementObjectCollection moc = searcher.Get())
                                    {
                                        // The join pairs each running Process with its WMI row by
                                        // id. A process found in only one of the two snapshots,
                                        // for example one that started or exited between the
                                        // calls, is dropped. ProcessId arrives boxed as a uint, so
                                        // it is unboxed as uint before the cast to int.
                                        var procs = Process.GetProcesses().Join(moc.Cast<ManagementObject>(),
                                        p => p.Id,
                                        mo => (int)(uint)mo["ProcessId"],
                                        (p, mo) => new
                                        {
                                            Process = p,
                                            Path = (string)mo["ExecutablePath"],
                                            CommandLine = (string)mo["CommandLine"],
                                        });
                                        foreach (var proc in procs)
                                        {
                                            // Rows with a null ExecutablePath are skipped.
                                            // StartsWith here is case- and culture-sensitive, and
                                            // AppRootPath is joined to AppFiles\ directly, so it
                                            // must end in a backslash for any path to match.
                                            try
                                            {
                                                // Matching is a prefix on <AppRootPath>AppFiles\<appId>\,
                                                // so an appId that prefixes another, such as A0007
                                                // and A00078, does not match that app's folder.
                                                if (proc.Path != null && proc.Path.StartsWith(Prop.AppRootPath + @"AppFiles\" + appId + @"\"))
                                                {
                                                    processes.Add(proc.Process);
                                                }
                                            }
                                            catch (Exception)
                                            {

                                            }
                                        }
                                    }
                                    if (processes.Count > 0)
                                    {
                                        // Matching processes are killed and waited for one at a
                                        // time, which blocks the draining thread until each has
                                        // exited. A failed Kill or wait is logged and the loop
                                        // moves on to the next process.
                                        foreach (Process p in processes)
                                        {
                                            try
                                            {
                                                p.Kill();
                                                p.WaitForExit();
                                                Func.SystemLogger(LogStatus.MSG, Application.Current, appId + " process is killed");
                                                if (list_wait_app_close.Contains(p))
                                                {
                                                    list_wait_app_close.Remove(p);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(LogStatus.FAIL, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        case "App_CloseApp_TickDownloader":
                            {
                                if (strParam == "OK")
                                {
                                    // The same kill sequence runs for the single app id held in a,
                                    // triggered by a param of exactly OK. Afterwards that app's
                                    // pending update may be started.
                                    string a = "A00078";
                                    List<Process> processes = new List<Process>();
                                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                                    using (ManagementObjectCollection moc = searcher.Get())
                                    {
                                        var procs = Process.GetProcesses().Join(moc.Cast<ManagementObject>(),
                                        p => p.Id,
                                        mo => (int)(uint)mo["ProcessId"],
                                        (p, mo) => new
                                        {
                                            Process = p,
                                            Path = (string)mo["ExecutablePath"],
                                            CommandLine = (string)mo["CommandLine"],
                                        });
                                        foreach (var proc in procs)
                                        {
                                            try
                                            {
                                                if (proc.Path != null && proc.Path.StartsWith(Prop.AppRootPath + @"AppFiles\" + a + @"\"))
                                                {
                                                    processes.Add(proc.Process);
                                                }
                                            }
                                            catch (Exception)
                                            {

                                            }
                                        }
                                    }
                                    if (processes.Count > 0)
                                    {
                                        foreach (Process p in processes)
                                        {
                                            try
                                            {
                                                p.Kill();
                                                p.WaitForExit();
                                                Func.SystemLogger(LogStatus.MSG, Application.Current, a + " process is killed");
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(LogStatus.FAIL, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }
                                        }
                                    }
                                    // The update step runs only if hash_update_app lists the app
                                    // and the layout is NewAppManager 1 or 2 or MainWindowPostfix
                                    // 4. Otherwise the processes are only ended.
                                    if (hash_update_app.Contains(a))
                                    {
                                        if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                                        {
                                            // The first panel child with this appId stops the
                                            // search. Every child is cast to AppListItemSmall, so
                                            // the panel must hold only such items.
                                            // hash_waitToExec_app records the id before DoUpdate
                                            // is called on the matching item.
                                            foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                                            {
                                                if (item != null && item.appId == a)
                                                {
                                                    if (self.hash_update_app.ContainsKey(item.appId))
                                                    {
                                                        hash_waitToExec_app[a] = a;
                                                        item.DoUpdate(null, 2, false, true);
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        case "App_ShowGroupAccountWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        // Same reuse and bring-to-front steps, applied to the
                                        // account group window.
                                        if (tradeAccountGroupWin == null || !tradeAccountGroupWin.IsLoaded)
                                        {
                                            tradeAccountGroupWin = new APPManager.SystemManager.TradeAccountGroupWindow();
                                        }
                                        tradeAccountGroupWin.Topmost = true;
                                        tradeAccountGroupWin.Show();
                                        tradeAccountGroupWin.Activate();
                                        tradeAccountGroupWin.Topmost = false;
                                        Common.ShowWindowInCurrentScreen(tradeAccountGroupWin);
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                            ));
                            break;
                        case "App_ShowGeneralSettingWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        // Same reuse and bring-to-front steps, applied to the
                                        // general setting window.
                                        if (generalSettingWin == null || !generalSettingWin.IsLoaded)
                                        {
                                            generalSettingWin = new APPManager.SystemManager.GeneralSettingWindow();
                                        }
                                        generalSettingWin.Topmost = true;
                                        generalSettingWin.Show();
                                        generalSettingWin.Activate();
                                        generalSettingWin.Topmost = false;
                                        Common.ShowWindowInCurrentScreen(generalSettingWin);
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                            ));
                            break;
                        case "App_ShowSlicedSettingWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        // A new window takes the shared slicedSetting control as
                                        // its border content. A reused window keeps that content
                                        // and reloads it instead. Topmost is not toggled for this
                                        // window.
                                        if (slicedWin == null || !slicedWin.IsLoaded)
                                        {
                                            slicedWin = new SlicedSettingWindow();
                                            slicedWin.border.Child = slicedSetting;
                                        }
                                        else
                                        {
                                            slicedSetting.Reload();
                                        }
                                        slicedWin.Show();
                                        slicedWin.Activate();

                                        Common.ShowWindowInCurrentScreen(slicedWin);
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                            ));
                            break;
                        case "App_ShowInvestGroupSettingWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        // investGropuSetting is reloaded only when the window is
                                        // reused. This window is shown and activated without the
                                        // Topmost toggle.
                                        if (investWin == null || !investWin.IsLoaded)
                                        {
                                            investWin = new InvestGroupSettingWindow();
                                        }
                                        else
                                        {
                                            investGropuSetting.Reload();
                                        }
                                        investWin.Show();
                                        investWin.Activate();

                                        Common.ShowWindowInCurrentScreen(investWin);
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                            ));
                            break;
                        case "App_ShowTradePreferenceWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        // Uses the same Topmost toggle as the other windows, but
                                        // no ShowWindowInCurrentScreen call follows.
                                        if (tradePreferenceWin == null || !tradePreferenceWin.IsLoaded)
                                        {
                                            tradePreferenceWin = new TradePreferenceWindow();
                                        }
                                        tradePreferenceWin.Topmost = true;
                                        tradePreferenceWin.Show();
                                        tradePreferenceWin.Activate();
                                        tradePreferenceWin.Topmost = false;
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                            ));
                            break;
                        case "App_ShowGreeksSettingWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        if (greeksSettingWin == null || !greeksSettingWin.IsLoaded)
                                        {
                                            greeksSettingWin = new GreeksSettingWindow2();
                                        }
                                        greeksSettingWin.Topmost = true;
                                        greeksSettingWin.Show();
                                        greeksSettingWin.Activate();
                                        greeksSettingWin.Topmost = false;
                                        Common.ShowWindowInCurrentScreen(greeksSettingWin);
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                            ));
                            break;
                        case "App_ShowSystemSettingWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        // The system setting window is reused while loaded and is
                                        // shown without the Topmost toggle.
                                        if (settingWin == null || !settingWin.IsLoaded)
                                        {
                                            settingWin = new APPManager.SystemManager.SettingWindow();
                                        }
                                        settingWin.Show();
                                        settingWin.Activate();
                                        Common.ShowWindowInCurrentScreen(settingWin);
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                            ));
                            break;
                        case "App_ShowSystemMessageWindow":
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        ShowSystemMessageLog();
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                            ));
                            break;
                        case "App_ShowRollingPositionWindow":
                            // This case is controlled by the EnableRollingPosition global value,
                            // read with "0" as default. Unless it is "1", break leaves the switch
                            // and nothing is shown.
                            if (Func.GetAppGlobalPermanentData("EnableRollingPosition", "0") != "1")
                            {
                                break;
                            }
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                () =>
                                {
                                    try
                                    {
                                        // With DoNotShowMainWindow set to "1", a standalone
                                        // PositionTransferWindow is used. Otherwise
                                        // AllSettingWindow is opened with ChangeSettingSection(1,
                                        // 10). Either window is reused while it is still loaded.
                                        if (DoNotShowMainWindow == "1")
                                        {
                                            if (positionTransferWin == null || !positionTransferWin.IsLoaded)
                                            {
                                                positionTransferWin = new APPManager.SystemManager.PositionTransferWindow();
                                            }
                                            positionTransferWin.Topmost = true;
                                            positionTransferWin.Show();
                                            positionTransferWin.Activate();
                                            positionTransferWin.Topmost = false;
                                            Common.ShowWindowInCurrentScreen(positionTransferWin);
                                        }
                                        else
                                        {
                                            if (allSettingWin == null || !allSettingWin.IsLoaded)
                                            {
                                                allSettingWin = new APPManager.SystemManager.AllSettingWindow();
                                            }
                                            allSettingWin.ChangeSettingSection(1, 10);
                                            allSettingWin.Show();
                                            allSettingWin.Activate();
                                            Common.ShowWindowInCurrentScreen(allSettingWin);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                            ));
                            break;
                        case "App_GetGreeksList":
                            if (memberAPI != null)
                            {
                                // The Greeks list is published with lParam 0 and
                                // QuoteAccountEX.GreeksList as param. Nothing is sent while
                                // memberAPI is null.
                                memberAPI.TopicPublish("App_GreeksList", 0, APPManager.SystemManager.QuoteAccountEX.GreeksList, null);
                            }
                            break;
                        case "App_GetGreekEngineStatus":
                            if (QuoteAdvAPI != null)
                            {
                                // Both APIs must exist. The engine status from QuoteAdvAPI becomes
                                // the reply's lParam, with an empty param.
                                int status = QuoteAdvAPI.GreekEngineStatus();
                                if (memberAPI != null)
                                {
                                    memberAPI.TopicPublish("App_GreekEngineStatus", status, "", null);
                                }
                            }
                            break;
                        case "App_SetGreekEngineStatus":
                            if (QuoteAdvAPI != null)
                            {
                                // lParam 0 stops the engine and 1 starts it. Other values, or a
                                // null QuoteAdvAPI, do nothing, and no reply is published in any
                                // case.
                                if (lParam == 0)
                                {
                                    QuoteAdvAPI.StopGreekEngine();
                                }
                                else if (lParam == 1)
                                {
                                    QuoteAdvAPI.StartGreekEngine();
                                }
                            }
                            break;

                        case "App_GetInstalledAppidList":
                            {
                                // ContextIdle priority runs this after the Dispatcher's
                                // higher-priority work such as input and layout, and the panel is
                                // read on the UI thread. The ids are joined with commas, for
                                // example A1,A2. Without AppManagement.self the list stays empty
                                // and an empty string is published.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(
                                () =>
                                {
                                    List<string> ids = new List<string>();
                                    if (AppManagement.self != null)
                                    {
                                        foreach (AppListItemSmall item in AppManagement.self.stackPanel.Children)
                                        {
                                            ids.Add(item.appId);
                                        }
                                    }
                                    memberAPI.TopicPublish("App_InstalledAppidList", 0, string.Join(",", ids), "");
                                }
                                ));
                                break;
                            }
                        case "App_GetInstalledMCAppList":
                            // An empty list_mc_exe_path gets no reply at all, unlike the appid
                            // list, which is always answered once its lambda runs.
                            if (list_mc_exe_path.Count > 0)
                            {
                                memberAPI.TopicPublish("App_InstalledMCAppList", 0, string.Join(",", list_mc_exe_path), "");
                            }
                            break;
                        #endregion

                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // This logs the failure that ended the drain. The item that threw was already
                // dequeued, so it is not retried.
                Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        #endregion
    }
}
