/*
 * Handles clicks on the account and account-group toggle buttons, and turns execution reports into
 * rows for the order views. A click first updates the selection lists and unchecks buttons so that
 * a group choice and account choices never stay checked together. It then compares the accounts
 * now checked with the ones stored for this groupID in Common.dict_groupID_showAcc, applies only
 * the difference, and posts a fixed series of messages so the margin, report, position and other
 * views reload. SendMessageToUC2 converts one RPTExecutionReport into a ReportData held in
 * Common.dict_reportData, tracks working quantities per account and side, and then pushes the row
 * to Common.list_all_report and the UserControl2 filters, either queued on the Dispatcher or at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using TCoreAPI;
using I4Framework;

namespace Order
{
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// Shared click handler for the account buttons in wrapPanel and the group buttons in
        /// wrapPanel_Group; the button's Tag is its key. Any exception is logged with its stack
        /// trace and not rethrown, so changes made before the failure stay in place.
        /// </summary>
        private void tBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleButton clickedToggleButton = sender as ToggleButton;
                string tag = clickedToggleButton.Tag.ToString();

                // Keeps list_unchecked_account in step with the clicked button before anything
                // else reads it; the checks before Add and Remove keep the list free of duplicate
                // tags.
                if (clickedToggleButton.IsChecked == true)
                {
                    if (list_unchecked_account.Contains(tag))
                    {
                        list_unchecked_account.Remove(tag);
                    }
                }
                else
                {
                    if (!list_unchecked_account.Contains(tag))
                    {
                        list_unchecked_account.Add(tag);
                    }
                }

                // list_origin and list_now hold the shown-account set before and after this click;
                // list_is_add and list_is_remove get their difference.
                List<string> list_origin = new List<string>();
                List<string> list_now = new List<string>();
                List<string> list_is_add = new List<string>();
                List<string> list_is_remove = new List<string>();

                #region 綁定群組

                // ToList takes a copy, so the later Remove and Add calls on the stored list do not
                // change the snapshot the diff is built from.
                list_origin = Common.dict_groupID_showAcc[groupID].ToList();

                // Cleared on every click and set again below only when a group button ends up
                // checked.
                selectedGroupBrokerAccount = "";
                // A tag that is a key of accountGroupMap marks a group button; any other tag is
                // taken as an account button.
                if (Common.accountGroupMap.ContainsKey(tag))
                {
                    // A group click drops every earlier account and group selection, so at most
                    // one group is ever selected.
                    list_select_tag.Clear();
                    list_select_tag_group.Clear();

                    if (clickedToggleButton.IsChecked == true)
                    {
                        if (!list_select_tag_group.Contains(tag))
                        {
                            list_select_tag_group.Add(tag);
                        }
                        selectedGroupBrokerAccount = tag;
                    }

                    #region 重置帳號按鈕

                    // Setting IsChecked in code does not raise Click, so unchecking the other
                    // buttons here does not re-enter this handler; each unchecked tag is also
                    // recorded in list_unchecked_account.
                    foreach (ToggleButton tb in wrapPanel.Children)
                    {
                        tb.IsChecked = false;
                        if (!list_unchecked_account.Contains(tb.Tag.ToString()))
                        {
                            list_unchecked_account.Add(tb.Tag.ToString());
                        }
                    }
                    #endregion

                    #region 重置其他群組按鈕

                    // The clicked group button is skipped so it keeps the state the user just gave
                    // it.
                    foreach (ToggleButton tb in wrapPanel_Group.Children)
                    {
                        if (tb != clickedToggleButton)
                        {
                            tb.IsChecked = false;
                            if (!list_unchecked_account.Contains(tb.Tag.ToString()))
                            {
                                list_unchecked_account.Add(tb.Tag.ToString());
                            }
                        }
                    }
                    #endregion
                }
                else
                {
                    // Account click: the tag joins or leaves list_select_tag to match the button
                    // state.
                    if (clickedToggleButton.IsChecked == true)
                    {
                        if (!list_select_tag.Contains(tag))
                        {
                            list_select_tag.Add(tag);
                        }
                    }
                    else
                    {
                        if (list_select_tag.Contains(tag))
                        {
                            list_select_tag.Remove(tag);
                        }
                    }

                    #region 重置其他群組按鈕

                    // Any account click clears the group selection and unchecks every group
                    // button, so group and account choices do not mix.
                    list_select_tag_group.Clear();
                    foreach (ToggleButton tb in wrapPanel_Group.Children)
                    {
                        tb.IsChecked = false;
                        if (!list_unchecked_account.Contains(tb.Tag.ToString()))
                        {
                            list_unchecked_account.Add(tb.Tag.ToString());
                        }
                    }
                    #endregion
                }

                // Gathers the tags of the account buttons that are still checked after the resets
                // above.
                foreach (ToggleButton tempToggleButton in wrapPanel.Children)
                {
                    if (tempToggleButton.IsChecked == true)
                    {
                        string tempTag = tempToggleButton.Tag.ToString();
                        list_now.Add(tempTag);
                    }
                }

                // A checked group adds its member accounts, read from Common.accountGroupDetail.
                foreach (ToggleButton tempToggleButton in wrapPanel_Group.Children)
                {
                    if (tempToggleButton.IsChecked == true)
                    {
                        //將有出現在帳號群組綁定的資料正確轉換成UC2可以存取的形式 範例：業者:帳號
                        string tempTag = tempToggleButton.Tag.ToString();
                        List<string> lstTemp = Common.accountGroupDetail[tempTag];
                        foreach (string ss in lstTemp)
                        {
                            // Entries are stored as broker:account and rewritten with a dash; for
                            // example "B1:123" becomes "B1-123". An entry with no colon is
                            // skipped.
                            string[] sstemp = ss.Split(':');
                            if (sstemp.Length > 1)
                            {
                                string brokerTemp = sstemp[0];
                                string accountTemp = sstemp[1];
                                list_now.Add(brokerTemp + '-' + accountTemp);
                            }
                        }
                    }
                }

                // Example: origin {A, B} and now {B, C} gives list_is_remove {A}.
                foreach (string tempStr in list_origin)
                {
                    if (!list_now.Contains(tempStr))
                    {
                        list_is_remove.Add(tempStr);
                    }
                }

                // With the same example, list_is_add is {C}; duplicates in list_now can repeat an
                // entry here, which the Contains check further down absorbs.
                foreach (string tempStr in list_now)
                {
                    if (!list_origin.Contains(tempStr))
                    {
                        list_is_add.Add(tempStr);
                    }
                }
                #endregion

                // Called once the button states are final and before the stored list changes.
                SetCheckAllStatus();
                // Applies the diff in place, so tags that stay selected keep their position in the
                // shared list.
                foreach (string tempStr in list_is_remove)
                {
                    if (Common.dict_groupID_showAcc[groupID].Contains(tempStr))
                    {
                        Common.dict_groupID_showAcc[groupID].Remove(tempStr);
                    }
                }

                foreach (string tempStr in list_is_add)
                {
                    if (!Common.dict_groupID_showAcc[groupID].Contains(tempStr))
                    {
                        Common.dict_groupID_showAcc[groupID].Add(tempStr);
                    }
                }

                // The fixed messages go out in this order: tooltip update, reload notices for
                // margin, position, report and closed position, then the loading notices.
                Func.SendMessage(this, Define.MessageType.DEFAULT, null, "OrderManager_UpdateMarginColumnHeaderTooltip");

                Func.SendMessage(this, Define.MessageType.DEFAULT, null, "OrderManager_MarginDataSumChange");
                Func.SendMessage(this, Define.MessageType.DEFAULT, null, "OrderManager_MarginReloadOK");
                Func.SendMessage(this, Define.MessageType.DEFAULT, null, "OrderManager_PositionReloadOK");
                Func.SendMessage(this, Define.MessageType.DEFAULT, null, "OrderManager_ReportLoadOK");
                Func.SendMessage(this, Define.MessageType.DEFAULT, null, "OrderManager_ClosedPositionReloadOK");

                // Each loading message is sent only while its pending list holds something.
                if (list_showLoading_margin.Count > 0)
                {
                    Func.SendMessage(this, Define.MessageType.DEFAULT, null, "OrderManager_ShowLoadingMargin");
                }

                if (list_showLoading_report.Count > 0)
                {
                    Func.SendMessage(this, Define.MessageType.DEFAULT, null, "OrderManager_ShowLoadingReport");
                }

                if (list_showLoading_position.Count > 0)
                {
                    Func.SendMessage(this, Define.MessageType.DEFAULT, null, "OrderManager_ShowLoadingPosition");
                }

                if (list_showLoading_closedPosition.Count > 0)
                {
                    Func.SendMessage(this, Define.MessageType.DEFAULT, null, "OrderManager_ShowLoadingClosedPosition");
                }

                // Finally asks every view to refresh its data against the new account set.
                ShowMarginData();
                ShowReportData();
                ShowPositionData();
                ShowExerciseData();
                ShowClosedPositionData();
                ShowLockReportData();
                ShowCombReportData();
                ShowAutoExerciseData();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Like the seven methods after it, only posts one named message through Func.SendMessage
        /// with this control as sender; the receiver does the refresh.
        /// </summary>
        public void ShowMarginData()
        {
            Func.SendMessage(this, Define.MessageType.DEFAULT, null, "OrderManager_RefreshMarginData");
        }

        /// <summary>
        /// Uses the message name with the _Now suffix, as ShowPositionData does.
        /// </summary>
        public void ShowReportData()
        {
            Func.SendMessage(this, Define.MessageType.DEFAULT, null, "OrderManager_RefreshReportData_Now");
        }

        public void ShowPositionData()
        {
            Func.SendMessage(this, Define.MessageType.DEFAULT, null, "OrderManager_RefreshPositionData_Now");
        }

        public void ShowCombReportData()
        {
            Func.SendMessage(this, Define.MessageType.DEFAULT, null, "OrderManager_RefreshCombReportData");
        }

        public void ShowAutoExerciseData()
        {
            Func.SendMessage(this, Define.MessageType.DEFAULT, null, "OrderManager_RefreshAutoExerciseData");
        }

        public void ShowLockReportData()
        {
            Func.SendMessage(this, Define.MessageType.DEFAULT, null, "OrderManager_RefreshLockReportData");
        }

        public void ShowExerciseData()
        {
            Func.SendMessage(this, Define.MessageType.DEFAULT, null, "OrderManager_RefreshExerciseData");
        }

        public void ShowClosedPositionData()
        {
            Func.SendMessage(this, Define.MessageType.DEFAULT, null, "OrderManager_RefreshClosedPositionData");
        }

        /// <summary>
        /// Turns one execution report into a ReportData row. Only reportType 0 builds a row; any
        /// other value leaves data null and the method returns after updating the symbol map and
        /// working quantities. With useDispatcher the list and filter updates are queued on the
        /// Dispatcher at the given priority; without it the row is added to or removed from
        /// Common.list_all_report directly and no filter is run.
        /// </summary>
        private void SendMessageToUC2(TCTradeWrapperAPILib.RPTExecutionReport report, bool useDispatcher, DispatcherPriority priority = DispatcherPriority.ContextIdle, int reportType = 0)
        {
            try
            {
                string transactDate = "";
                string transactTime = "";
                
                // A zero TransactDate shows "-" as the date, but the time is still converted from
                // UTC to local; any parse failure just leaves the time empty.
                if (report.TransactDate == 0)
                {
                    try
                    {
                        transactDate = "-";
                        // TransactTime is packed as HHmmss: 93015 gives 93015/10000%100 = 9,
                        // 93015/100%100 = 30 and 93015%100 = 15, that is "09:30:15".
                        transactTime = String.Format("{0:00}:{1:00}:{2:00}", (report.TransactTime / 10000) % 100, (report.TransactTime / 100) % 100, report.TransactTime % 100);
                        // Parsing a time alone takes the current date; the result is marked UTC
                        // and shifted to local time.
                        transactTime = DateTime.SpecifyKind(DateTime.Parse(transactTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                    }
                    catch (Exception)
                    {
                        transactTime = "";
                    }
                }
                else
                {
                    transactDate = report.TransactDate.ToString();

                    try
                    {
                        // A value of 8 or more digits is read as yyyyMMdd and rebuilt as
                        // yyyy/MM/dd; shorter values stay as raw digits.
                        if (transactDate.Length >= 8)
                        {
                            transactDate = transactDate.Substring(0, 4) + "/" + transactDate.Substring(4, 2) + "/" + transactDate.Substring(6, 2);
                        }

                        transactTime = String.Format("{0:00}:{1:00}:{2:00}", (report.TransactTime / 10000) % 100, (report.TransactTime / 100) % 100, report.TransactTime % 100);
                        // Only a 10-character yyyy/MM/dd date is converted together with the time,
                        // because moving to local time can cross midnight and change the date.
                        // Otherwise the date stays as received and the time stays in UTC.
                        if (transactDate.Length == 10)
                        {
                            DateTime utcDateTime = DateTime.SpecifyKind(DateTime.Parse(transactDate + " " + transactTime), DateTimeKind.Utc);
                            DateTime localDateTime = utcDateTime.ToLocalTime();
                            transactDate = localDateTime.ToString("yyyy/MM/dd");
                            transactTime = localDateTime.ToString("HH:mm:ss");
                        }
                    }
                    catch (Exception)
                    {
                        transactTime = "";
                    }
                }

                #region reportID and symbol
                // Recorded for every report, whatever branch follows.
                Common.dict_reportID_symbol[report.ReportID] = report.Symbol;
                #endregion

                #region work qty
                // Working quantities are kept per "BrokerID-Account" and then per ReportID: Side 1
                // uses the buy map and Side 2 the sell map.
                Dictionary<string, int> dict = null;
                if (report.Side == 1)
                {
                    if (!Common.dict_acc_reportID_workBuyQty.ContainsKey(report.BrokerID + "-" + report.Account))
                    {
                        dict = new Dictionary<string, int>();
                        Common.dict_acc_reportID_workBuyQty[report.BrokerID + "-" + report.Account] = dict;
                    }
                    else
                    {
                        dict = Common.dict_acc_reportID_workBuyQty[report.BrokerID + "-" + report.Account];
                    }
                }
                else if (report.Side == 2)
                {
                    if (!Common.dict_acc_reportID_workSellQty.ContainsKey(report.BrokerID + "-" + report.Account))
                    {
                        dict = new Dictionary<string, int>();
                        Common.dict_acc_reportID_workSellQty[report.BrokerID + "-" + report.Account] = dict;
                    }
                    else
                    {
                        dict = Common.dict_acc_reportID_workSellQty[report.BrokerID + "-" + report.Account];
                    }
                }

                // Any other Side gets a throwaway map, so its LeavesQty is not stored anywhere.
                if (dict == null)
                {
                    dict = new Dictionary<string, int>();
                }
                // A positive LeavesQty overwrites the entry; zero or less removes it, so the map
                // holds only orders with quantity still working.
                if (report.LeavesQty > 0)
                {
                    dict[report.ReportID] = report.LeavesQty;
                }
                else if (dict.ContainsKey(report.ReportID))
                {
                    dict.Remove(report.ReportID);
                }
                #endregion

                #region cond
                string cond = "";
                // Only order types 5 and 6 put their TrailingAmount into the COND text; other
                // types leave it empty.
                if (report.OrderType == 5 || report.OrderType == 6)
                {
                    if (cond != "")
                    {
                        cond += ",";
                    }
                    cond += report.TrailingAmount.ToString();
                }
                #endregion

                ReportData data = null;
                bool reportID_isExist = false;

                #region stopPrice

                // long.MinValue means the report carries no stop price; the TouchPrice item is
                // tried first, then the last space-separated word of TouchCondition.
                long stopPrice_temp = report.StopPrice;
                if (stopPrice_temp == long.MinValue)
                {
                    string touchPrice = report.GetItemData("TouchPrice");
                    if (touchPrice != "")
                    {
                        // If TouchPrice is not a valid long, TryParse sets stopPrice_temp to 0.
                        long.TryParse(report.GetItemData("TouchPrice"), out stopPrice_temp);
                    }
                    else
                    {
                        string touchCondition = report.TouchCondition;
                        string[] s_arr = touchCondition.Split(' ');
                        if (s_arr.Length >= 1)
                        {
                            // The last word of TouchCondition is converted to trade units by
                            // Util.ConvertToTrade and then truncated to a long.
                            stopPrice_temp = Decimal.ToInt64(Util.ConvertToTrade(report.Symbol, s_arr[s_arr.Length - 1]));
                        }
                    }
                }
                #endregion

                #region slicedType
                int slicedType = 0;
                // A missing or non-numeric SlicedType leaves 0.
                int.TryParse(report.GetItemData("SlicedType"), out slicedType);
                #endregion

                if (reportType == 0) //ReportID
                {
                    // A null ReportID is never looked up and takes the new-row branch.
                    if (report.ReportID != null && Common.dict_reportData.ContainsKey(report.ReportID)) //已經存在ReportID
                    {
                        reportID_isExist = true;
                        data = Common.dict_reportData[report.ReportID];
                        #region 已存在
                        // For ExecType 12 only the error code and text are copied; the rest of the
                        // row and the views stay unchanged.
                        if (report.ExecType == 12) //刪單失敗
                        {
                            data.ErrorCode = report.ErrorCode;
                            data.ExecTypeText = report.ExecTypeText;
                        }
                        else
                        {
                            #region execType contain 1-9
                            // Builds a signature of which exec-type lists the old ExecType belongs
                            // to. "6," is added when the type is NOT in list_canNotCancel.
                            string execType_str1 = "";
                            if (list_execType9.Contains(data.ExecType))
                            {
                                execType_str1 += "9,";
                            }
                            if (list_execType8.Contains(data.ExecType))
                            {
                                execType_str1 += "8,";
                            }
                            if (list_execType7.Contains(data.ExecType))
                            {
                                execType_str1 += "7,";
                            }
                            if (!list_canNotCancel.Contains(data.ExecType))
                            {
                                execType_str1 += "6,";
                            }
                            if (list_execType4.Contains(data.ExecType))
                            {
                                execType_str1 += "4,";
                            }
                            if (list_execType3.Contains(data.ExecType))
                            {
                                execType_str1 += "3,";
                            }
                            if (list_execType2.Contains(data.ExecType))
                            {
                                execType_str1 += "2,";
                            }
                            if (list_execType1.Contains(data.ExecType))
                            {
                                execType_str1 += "1,";
                            }
                            // The same signature for the incoming ExecType. Example: old type only
                            // in list_execType1 and cancelable gives "6,1,"; new type in
                            // list_canNotCancel and no other list gives "", so the two differ.
                            string execType_str2 = "";
                            if (list_execType9.Contains(report.ExecType))
                            {
                                execType_str2 += "9,";
                            }
                            if (list_execType8.Contains(report.ExecType))
                            {
                                execType_str2 += "8,";
                            }
                            if (list_execType7.Contains(report.ExecType))
                            {
                                execType_str2 += "7,";
                            }
                            if (!list_canNotCancel.Contains(report.ExecType))
                            {
                                execType_str2 += "6,";
                            }
                            if (list_execType4.Contains(report.ExecType))
                            {
                                execType_str2 += "4,";
                            }
                            if (list_execType3.Contains(report.ExecType))
                            {
                                execType_str2 += "3,";
                            }
                            if (list_execType2.Contains(report.ExecType))
                            {
                                execType_str2 += "2,";
                            }
                            if (list_execType1.Contains(report.ExecType))
                            {
                                execType_str2 += "1,";
                            }

                            // A changed signature means the row may now belong in a different
                            // filtered list, so the filters are re-run below.
                            bool useFilter = false;
                            if (execType_str1 != execType_str2)
                            {
                                useFilter = true;
                            }
                            #endregion

                            // The product name is refreshed only for rows whose SpreadType is
                            // empty or "0"; spread rows keep the name they were built with.
                            if (data.SpreadType == "" || data.SpreadType == "0")
                            {
                                data.Product = Util.GetProductShowName(report.Symbol);
                            }

                            data.PositionEffect = report.PositionEffect;

                            // The existing row object is updated in place, so every list already
                            // holding it sees the new values without being re-added.
                            data.ExecType = report.ExecType;
                            data.Date = transactDate;
                            data.Time = transactTime;
                            data.Account = report.Account;
                            data.ReportID = report.ReportID;
                            data.Status = report.ExecType + ": " + Trade.GetExecTypeText(report.ExecType);
                            // Negative quantities are shown as 0.
                            data.OrderQty = report.OrderQty < 0 ? 0 : report.OrderQty;
                            data.OriginalQty = report.OriginalQty < 0 ? 0 : report.OriginalQty;

                            int temp_SendQty = 0;
                            // A missing or non-numeric SendQty item becomes 0.
                            if (!int.TryParse(report.GetItemData("SendQty"), out temp_SendQty))
                            {
                                temp_SendQty = 0;
                            }
                            data.SendQty = temp_SendQty;

                            data.CumQty = report.CumQty < 0 ? 0 : report.CumQty;
                            data.StopPrice = Util.ConvertToDisplay2(report.Symbol, stopPrice_temp, true);
                            data.OrderPrice = Util.ConvertToDisplay(report.Symbol, report.Price);

                            #region AvgPrice

                            // The average price gets one more decimal than the tick size. Example:
                            // TickSize "0.05" prints as "0.05", the dot is at index 1, so
                            // cons_scale = 4 - 1 - 1 = 2 and 3 is passed on. A whole-number tick
                            // gives 0 and passes 1.
                            var instinfo = Util.GetInstrumentInfo(report.Symbol);
                            int cons_scale = -1;
                            decimal cons_price = 0;
                            string text_RPTReport_AvgPrice = "";
                            if (decimal.TryParse(instinfo.TickSize, out cons_price))
                            {
                                string cons_str = cons_price.ToString();
                                if (cons_str.IndexOf('.') > 0)
                                {
                                    cons_scale = (cons_str.Length - cons_str.IndexOf('.') - 1);
                                }
                                else
                                {
                                    cons_scale = 0;
                                }
                                // Int64.MinValue means there is no average price and shows "-".
                                text_RPTReport_AvgPrice = report.AvgPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true, cons_scale + 1);
                            }
                            else
                            {
                                // If TickSize cannot be parsed, the default display conversion is
                                // used.
                                text_RPTReport_AvgPrice = report.AvgPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay(report.Symbol, report.AvgPrice);
                            }
                            data.AvgPrice = text_RPTReport_AvgPrice;
                            #endregion

                            data.C13 = report.ExecType.ToString();
                            data.ErrorCode = report.ErrorCode;
                            data.ExecTypeText = report.ExecTypeText;
                            data.Trader = report.UserKey1;
                            data.OrderType = report.OrderType;
                            data.TimeInForce = report.TimeInForce;
                            data.OrderID = report.OrderID;
                            data.COND = cond;
                            data.ItsOdSeq = report.GetItemData("ItsOdSeq");
                            data.LeavesQty = report.LeavesQty;
                            // Strike and call/put are filled only for symbols starting with
                            // "TC.O."; a negative strike shows as empty.
                            data.StrikePrice = report.Symbol.StartsWith("TC.O.") ? (report.StrikePrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, report.StrikePrice)) : "";
                            data.CallPut = report.Symbol.StartsWith("TC.O.") ? report.CallPut : "";
                            data.Symbol = report.Symbol;
                            data.Group = report.Group;
                            data.TouchCondition = report.TouchCondition;
                            data.SlicedType = slicedType;
                            data.Strategy = report.Strategy;

                            data.UserKey1 = report.UserKey1;
                            data.UserKey3 = report.UserKey3;
                            data.DayTrade = report.DayTrade;

                            // Only views whose listType is set and not "0" are re-filtered here;
                            // other views are reached through the Dispatcher branch below.
                            if (useFilter)
                            {
                                #region Update UC2

                                foreach (UserControl2 uc2 in Common.list_uc2)
                                {
                                    if (!String.IsNullOrEmpty(uc2.listType) && uc2.listType != "0")
                                    {
                                        uc2.SetFilter(null, true, data);
                                    }
                                }
                                #endregion
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region 不存在
                        // The debug line is written only on the Dispatcher path.
                        if (useDispatcher)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "dict_reportData do not have ReportID=" + report.ReportID + " ExecType=" + report.ExecType);
                        }
                        // An empty SpreadType item is stored as "0", the value the update branch
                        // reads as non-spread.
                        string spreadType_tmp = report.GetItemData("SpreadType");
                        if (spreadType_tmp == "")
                        {
                            spreadType_tmp = "0";
                        }

                        string spreadTypeString_tmp = report.GetItemData("SpreadTypeString");

                        // Same average-price scaling as in the update branch above.
                        var instinfo = Util.GetInstrumentInfo(report.Symbol);
                        int cons_scale = -1;
                        decimal cons_price = 0;
                        string text_RPTReport_AvgPrice = "";
                        if (decimal.TryParse(instinfo.TickSize, out cons_price))
                        {
                            string cons_str = cons_price.ToString();
                            if (cons_str.IndexOf('.') > 0)
                            {
                                cons_scale = (cons_str.Length - cons_str.IndexOf('.') - 1);
                            }
                            else
                            {
                                cons_scale = 0;
                            }
                            text_RPTReport_AvgPrice = report.AvgPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true, cons_scale + 1);
                        }
                        else
                        {
                            text_RPTReport_AvgPrice = report.AvgPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay(report.Symbol, report.AvgPrice);
                        }

                        string setPRIADJ = Util.GetInstrumentInfo(report.Symbol).SetPRIADJ;
                        string text_RPTReport_Price = Util.ConvertToDisplay(report.Symbol, stopPrice_temp);
                        int temp_SendQty = 0;
                        if (!int.TryParse(report.GetItemData("SendQty"), out temp_SendQty))
                        {
                            temp_SendQty = 0;
                        }

                        // The new row takes every field from the report at once; the quantity and
                        // strike rules match the update branch.
                        data = new ReportData(transactDate, transactTime, report.BrokerID, report.Account,
                            report.ReportID, Util.GetProductShowName(report.Symbol), report.Side.ToString(),
                            report.PositionEffect, report.ExecType + ": " + Trade.GetExecTypeText(report.ExecType),
                            report.OrderQty < 0 ? 0 : report.OrderQty, report.CumQty < 0 ? 0 : report.CumQty,
                            Util.ConvertToDisplay(report.Symbol, stopPrice_temp), Util.ConvertToDisplay(report.Symbol, report.Price),
                            text_RPTReport_AvgPrice, report.ExecType.ToString(),
                            report.ExecTypeText, report.UserKey1, report.OrderType,
                            report.TimeInForce, report.OrderID, cond, report.GetItemData("ItsOdSeq"),
                            report.ExecType, report.LeavesQty, report.Symbol.StartsWith("TC.O.") ? (report.StrikePrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, report.StrikePrice)) : "",
                            report.Symbol.StartsWith("TC.O.") ? report.CallPut : "", report.Symbol,
                            report.SymbolA, report.SymbolB, report.Group, report.TouchCondition,
                            report.OriginalQty < 0 ? 0 : report.OriginalQty, report.ErrorCode, slicedType, report.Strategy, report.UserKey1,
                            spreadType_tmp, spreadTypeString_tmp, setPRIADJ, report.UserKey3, report.DayTrade, temp_SendQty);

                        // A failing symbol-name lookup is logged and ignored, and an empty name is
                        // not applied, so ProductName keeps the value set by the constructor.
                        string temp = "";
                        try
                        {
                            temp = TCoreAPI.Util.GetSymbolName(report.Symbol);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        if (temp != "")
                        {
                            data.ProductName = temp;
                        }
                        // Stored under its ReportID so later reports for the same order take the
                        // update branch.
                        Common.dict_reportData[report.ReportID] = data;


                        #endregion
                    }
                }

                // Reached with null when reportType is not 0; nothing is shown.
                if (data == null)
                {
                    return;
                }

                if (useDispatcher)
                {
                    // A negative ExecType only re-runs every view's filter on the queued call; the
                    // row is not added to Common.list_all_report.
                    if (data.ExecType < 0)
                    {
                        // BeginInvoke returns at once; the delegate runs later on this control's
                        // Dispatcher thread at the given priority, ContextIdle by default.
                        Dispatcher.BeginInvoke(priority, new ThreadStart(delegate
                        {
                            #region Update UC2

                            try
                            {
                                foreach (UserControl2 uc2 in Common.list_uc2)
                                {
                                    uc2.SetFilter(null, true, data);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            #endregion
                        }));
                    }
                    else if (!reportID_isExist)
                    {
                        // A new row with a non-negative ExecType is queued for insertion; an
                        // existing row needs nothing more here because it was updated in place.
                        Dispatcher.BeginInvoke(priority, new ThreadStart(delegate
                        {
                            #region 增加新一筆 ReportID
                            try
                            {
                                if (reportType == 0)
                                {
                                    // Inserted at index 0 so the newest order is first, and then
                                    // offered to every view's filter.
                                    Common.list_all_report.Insert(0, data);

                                    #region Update UC2

                                    foreach (UserControl2 uc2 in Common.list_uc2)
                                    {
                                        uc2.SetFilter(null, true, data);
                                    }
                                    #endregion
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            #endregion
                        }));
                    }
                }
                else
                {
                    // Direct path: a negative ExecType takes the row out of Common.list_all_report
                    // if it is there.
                    if (data.ExecType < 0)
                    {
                        try
                        {
                            if (Common.list_all_report.Contains(data))
                            {
                                Common.list_all_report.Remove(data);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    else if (reportType == 0)
                    {
                        // Direct path: new rows are appended at the end, unlike the queued path,
                        // which inserts at the front.
                        if (!reportID_isExist)
                        {
                            Common.list_all_report.Add(data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
