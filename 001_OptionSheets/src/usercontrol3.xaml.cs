/*
 * Order reports are kept in an observable list that backs the data grid, filtered by list type,
 * linked symbols and broker accounts, and lets the user cancel or reprice orders through
 * MainControl.TradeAPI. SetFilter decides row by row whether each report in
 * MainControl.list_all_report belongs in reportDatas. It runs for the whole list when the combo
 * box changes, when a filter list is replaced or when the framework sends OptionSheets_CreateView,
 * and for a single report when a caller passes one in. Framework messages bind or unbind the grid
 * and show the loading overlay. The static self, MainControl's static lists and inInputFocus are
 * shared with the other user controls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using System.Collections.ObjectModel;
using System.Linq;
using TCoreAPI;
using TCTradeWrapperAPILib;
using System.Threading.Tasks;

namespace OptionSheets
{
    /// <summary>
    /// UserControl3.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl3 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set in the constructor so other controls can reach this grid; a second instance
        /// overwrites it.
        /// </summary>
        public static UserControl3 self;

        /// <summary>
        /// 報單顯示清單
        /// </summary>
        ObservableCollection<ReportData> reportDatas = new ObservableCollection<ReportData>();

        /// <summary>
        /// 清單類別
        /// </summary>
        string listType = "0";

        /// <summary>
        /// 過濾商品清單
        /// </summary>
        List<string> list_filter_symbol = new List<string>();

        /// <summary>
        /// 過濾券商帳號清單
        /// </summary>
        List<string> list_filter_brokerAcc = new List<string>();

        public UserControl3()
        {
            // Must run before the handlers below, because they attach to dataGrid and
            // comboBox_listType, which this call creates.
            InitializeComponent();

            self = this;

            Loaded += UserControl3_Loaded;

            dataGrid.PreviewKeyDown += DataGrid_PreviewKeyDown;

            comboBox_listType.SelectionChanged += comboBox_listType_SelectionChanged;

            // The four groups are delivered to OnFrameworkMessageEx, which branches on the group
            // name.
            Func.RegisterMessage(this, "OptionSheets_CreateView", false);
            Func.RegisterMessage(this, "OptionSheets_DeleteView", false);

            Func.RegisterMessage(this, "OptionSheets_ShowLoadingReport", false);
            Func.RegisterMessage(this, "OptionSheets_ShowLoadingReportGroup", false);
        }

        /// <summary>
        /// 報單datagrid鍵盤檢測
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While the tick box has focus, its focus handlers set this flag, and every grid key
            // is swallowed so typing a tick count does not also reach the grid.
            if (MainControl.inInputFocus)
            {
                e.Handled = true;
                return;
            }

            // Return places a new order through UserControl1 only when its quick-order box is
            // checked.
            if (e.Key == Key.Return && UserControl1.self != null)
            {
                if (UserControl1.self.checkBox_quickOrder.IsChecked.Value)
                {
                    UserControl1.self.btn_newOrder_Click(null, null);
                }
            }

            // Every key is marked handled, so the grid's own keyboard handling, such as moving
            // between rows, never runs.
            e.Handled = true;
        }

        private void UserControl3_Loaded(object sender, RoutedEventArgs e)
        {
            // Copies the checkbox's starting state into MainControl, because
            // checkBox_symbol_link_Click only updates it when the user clicks.
            MainControl.self.uc3_symbol_link = checkBox_symbol_link.IsChecked.Value;
        }

        /// <summary>
        /// 過濾條件，委託/成交
        /// </summary>
        /// <param name="list_symbol">商品列表</param>
        /// <param name="reportData">要設定的RPT的reportData</param>
        public void SetFilter(List<string> list_symbol = null, bool isExecutionReport = true, ReportData reportData = null)
        {
            // When reportData is given, only that report is re-evaluated. Otherwise every report
            // is walked over a ToList copy of MainControl.list_all_report.
            try
            {
                List<ReportData> list_reportData = new List<ReportData>();
                if (reportData != null)
                {
                    list_reportData.Add(reportData);
                }
                else
                {
                    list_reportData = MainControl.list_all_report.ToList();
                }

                //調整顯示清單(委託/成交)
                foreach (ReportData rData in list_reportData)
                {
                    //先將每一筆報單設定為不顯示(true會顯示)
                    bool isShow = false;
                    //如果目前是　全　清單，則全部設為顯示(不管是否為成交或是委託)
                    if (listType == "0")
                    {
                        // Each branch tests a different listType value, so at most one rule sets
                        // isShow for a report.
                        isShow = true;
                    }
                    //如果目前是　委　清單，則判斷是否為委託先進來&委座餘量要大於0者
                    else if (listType == "1" && MainControl.list_execType1.Contains(rData.ExecType) && rData.LeavesQty > 0)
                    {
                        // A working report with LeavesQty 3 and an ExecType in list_execType1
                        // shows under "1". With LeavesQty 0 it drops out of "1", but it still
                        // qualifies for "2" if CumQty > 0.
                        isShow = true;
                    }
                    //如果目前是　成　清單，則判斷是否有成交量
                    else if (listType == "2" && rData.CumQty > 0)
                    {
                        isShow = true;
                    }
                    //訂單類型為失敗
                    else if (listType == "3" && MainControl.list_execType3.Contains(rData.ExecType))
                    {
                        isShow = true;
                    }
                    //訂單類型為刪減
                    else if (listType == "4" && MainControl.list_execType4.Contains(rData.ExecType))
                    {
                        isShow = true;
                    }
                    //訂單類型（取消）
                    else if (listType == "5" && (rData.ExecType == 3 || rData.ExecType == 4 || rData.ExecType == 5 || rData.ExecType == 6 || rData.ExecType == 7) && rData.CumQty > 0)
                    {
                        // Under "5", a report with ExecType 4 and CumQty 2 shows, but the same
                        // ExecType with CumQty 0 does not.
                        isShow = true;
                    }
                    //訂單（是否啟用撤單鈕）
                    else if (listType == "6" && rData.BtnEnable == true)
                    {
                        // BtnEnable is the same flag btn_cancel_Click checks before collecting
                        // rows to cancel.
                        isShow = true;
                    }
                    //訂單（停損委外）
                    else if (listType == "7" && MainControl.list_execType7.Contains(rData.ExecType))
                    {
                        isShow = true;
                    }
                    //訂單（已停損）
                    else if (listType == "8" && MainControl.list_execType8.Contains(rData.ExecType))
                    {
                        isShow = true;
                    }
                    //訂單（已停損刪單）
                    else if (listType == "9" && MainControl.list_execType9.Contains(rData.ExecType))
                    {
                        isShow = true;
                    }

                    #region 商品清單
                    //有填入商品時代表為聯動
                    if (list_filter_symbol.Count > 0)
                    {
                        //該商品不在清單中，則移除
                        if (list_filter_symbol.Contains(rData.Symbol) == false)
                        {
                            if (reportDatas.Contains(rData) == true)
                            {
                                reportDatas.Remove(rData);
                            }
                            continue;
                        }
                    }
                    #endregion

                    #region 券商帳號聯動
                    // A report whose BrokerID-Account key is not in the account list is removed
                    // and skipped in the same way as the symbol check.
                    if (list_filter_brokerAcc.Count > 0)
                    {
                        //該券商帳號不在清單中，則移除
                        if (list_filter_brokerAcc.Contains(rData.BrokerID + "-" + rData.Account) == false)
                        {
                            if (reportDatas.Contains(rData) == true)
                            {
                                reportDatas.Remove(rData);
                            }
                            continue;
                        }
                    }
                    else if (list_filter_brokerAcc.Count == 0)
                    {
                        continue;
                    }
                    #endregion

                    #region 判斷
                    //回報類型小於0，則該筆不顯示且移除
                    if (rData.ExecType < 0)
                    {
                        if (reportDatas.Contains(rData) == true)
                        {
                            reportDatas.Remove(rData);
                        }
                        continue;
                    }
                    else if (MainControl.productType == 0)
                    {
                        if (isShow)
                        {
                            // The Contains check keeps a report that is evaluated again from being
                            // listed twice.
                            if (reportDatas.Contains(rData) == false)
                            {
                                if (isExecutionReport)
                                {
                                    // A single incoming report (isExecutionReport true) goes to
                                    // the top, so the newest appears first. Full rebuilds pass
                                    // false and append, which keeps list_all_report order.
                                    reportDatas.Insert(0, rData);
                                }
                                else
                                {
                                    reportDatas.Add(rData);
                                }
                            }
                        }
                        else
                        {
                            if (reportDatas.Contains(rData) == true)
                            {
                                reportDatas.Remove(rData);
                            }
                        }
                    }
                    else
                    {
                        if (reportDatas.Contains(rData) == true)
                        {
                            reportDatas.Remove(rData);
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Rows changed before the exception stay changed; the rest of the pass is lost.
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Func.RegisterMessage.OnFrameworkMessageEx：訂閱的訊息處理函式。
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OptionSheets_CreateView")
                {
                    // The filter pass runs before binding, so the grid receives a filled list.
                    // ItemsSource is set only when the grid is unbound, so an already bound grid
                    // is not rebound.
                    SetFilter(null, false);

                    if (dataGrid.ItemsSource == null)
                    {
                        dataGrid.ItemsSource = reportDatas;
                    }

                    // Hides the overlay that the ShowLoadingReport messages made visible.
                    border_loading.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (Group.ToString() == "OptionSheets_DeleteView")
                {
                    // Unbinding leaves reportDatas intact; the next CreateView runs the filter
                    // again and rebinds.
                    dataGrid.ItemsSource = null;
                }
                else if (Group.ToString() == "OptionSheets_ShowLoadingReport" || Group.ToString() == "OptionSheets_ShowLoadingReportGroup")
                {
                    // Both loading groups show the same overlay, which stays visible until
                    // CreateView collapses it.
                    border_loading.Visibility = System.Windows.Visibility.Visible;
                    string message = Prop.AppDictionariesRPath;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 撤單
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Orders are split into sliced parents and plain orders so that all parent cancels
                // are issued before any plain one.
                List<string> list_slicedReportId = new List<string>();
                List<string> list_reportId = new List<string>();

                // Tag is "ALL", "BUY", "SELL" or a single ReportID.
                System.Windows.Controls.Button button = sender as System.Windows.Controls.Button;
                if (button.Tag.ToString() == "ALL")
                {
                    // dataGrid.Items holds only rows that pass the current filter, so bulk cancel
                    // affects only what is visible. A ReportID shown on two rows is collected
                    // once.
                    foreach (ReportData reportData in dataGrid.Items)
                    {
                        if (reportData.BtnEnable == true && list_slicedReportId.Contains(reportData.ReportID) == false && list_reportId.Contains(reportData.ReportID) == false)
                        {
                            //SlicedType大於0，為父單
                            if (reportData.SlicedType > 0)
                            {
                                list_slicedReportId.Add(reportData.ReportID);
                            }
                            else
                            {
                                list_reportId.Add(reportData.ReportID);
                            }
                        }
                    }
                }
                else if (button.Tag.ToString() == "BUY")
                {
                    // "BUY" collects enabled rows with Side 1; "SELL" below collects Side 2.
                    foreach (ReportData reportData in dataGrid.Items)
                    {
                        if (reportData.BtnEnable == true && reportData.Side == 1 && list_slicedReportId.Contains(reportData.ReportID) == false && list_reportId.Contains(reportData.ReportID) == false)
                        {
                            if (reportData.SlicedType > 0)
                            {
                                list_slicedReportId.Add(reportData.ReportID);
                            }
                            else
                            {
                                list_reportId.Add(reportData.ReportID);
                            }
                        }
                    }
                }
                else if (button.Tag.ToString() == "SELL")
                {
                    foreach (ReportData reportData in dataGrid.Items)
                    {
                        if (reportData.BtnEnable == true && reportData.Side == 2 && list_slicedReportId.Contains(reportData.ReportID) == false && list_reportId.Contains(reportData.ReportID) == false)
                        {
                            if (reportData.SlicedType > 0)
                            {
                                list_slicedReportId.Add(reportData.ReportID);
                            }
                            else
                            {
                                list_reportId.Add(reportData.ReportID);
                            }
                        }
                    }
                }
                else
                {
                    // A single cancel is sent at once. Both lists stay empty, so the parallel
                    // loops below do nothing.
                    string ReportID = button.Tag.ToString();
                    CancelReport(ReportID);
                }

                //全部撤單且有委託單時，才出詢問視窗
                if (button.Tag.ToString() == "ALL" && list_reportId.Count > 0)
                {
                    //1000筆測試結果，全部委託查詢至少要3秒，故推估若使用者有大量單存在,建議加警語
                    System.Windows.Window dialog = Util.ShowDialogMessage(5, list_reportId.Count.ToString(), System.Windows.Application.Current.MainWindow);
                    if (dialog != null && dialog.DialogResult == false)
                    {
                        return;
                    }
                }

                // Parallel.ForEach returns only after all its calls finish, so every parent cancel
                // goes out before the plain ones start. CancelReport runs on worker threads here.
                Parallel.ForEach(list_slicedReportId, delegate (string reportID)
                {
                    CancelReport(reportID);
                });

                Parallel.ForEach(list_reportId, delegate (string reportID)
                {
                    CancelReport(reportID);
                });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void CancelReport(string reportID)
        {
            try
            {
                int ret = 0;
                // Without a TradeAPI, the cancel is only logged and nothing is sent.
                if (MainControl.TradeAPI != null)
                {
                    //刪單
                    ret = MainControl.TradeAPI.CancelOrder(reportID, "");
                    Func.SystemLogger(Define.LogStatus.Info, this, "[CancelReport] reportID=" + reportID + " return=" + ret);

                    if (ret < 0)
                    {
                        // A negative return selects the resource key "CancelOrder.k" plus the
                        // code, e.g. -3 gives "CancelOrder.k-3". An empty result means no dialog
                        // is shown.
                        string errorMsg = Func.GetResource("CancelOrder.k" + ret, "").ToString();
                        if (errorMsg != "")
                        {
                            // BeginInvoke moves the dialog onto the UI thread, because this method
                            // is called from Parallel.ForEach workers. Each failed cancel opens
                            // its own modal dialog.
                            Dispatcher.BeginInvoke(new Action(delegate
                            {
                                DialogWindow dialogOrder = new DialogWindow(false) { Owner = System.Windows.Application.Current.MainWindow };
                                dialogOrder.txtBlock1.Text = errorMsg;

                                dialogOrder.btn_no.Visibility = Visibility.Collapsed;
                                dialogOrder.btn_ok.Margin = new Thickness(0);

                                dialogOrder.ShowDialog();
                            }));
                        }
                    }
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.Info, this, "[CancelReport] no TradeAPI");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 依清單類型過濾清單
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void comboBox_listType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedItem can be null while the selection is being cleared. Every item must
                // carry a Tag, because it becomes listType.
                if (comboBox_listType.SelectedItem == null)
                {
                    return;
                }

                ComboBoxItem selItem = comboBox_listType.SelectedItem as ComboBoxItem;
                listType = selItem.Tag.ToString();

                // All reports are evaluated again under the new type. Rows that no longer match
                // are removed and newly matching ones are appended.
                SetFilter(null, false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// UC3 與 UC1、UC2的聯動(委託單查詢)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkBox_symbol_link_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unchecking clears the symbol filter and rebuilds the full list.
                MainControl.self.uc3_symbol_link = checkBox_symbol_link.IsChecked.Value;
                if (!MainControl.self.uc3_symbol_link)
                {
                    //還原到全部列表
                    UpdateListBySymbol();
                    return;
                }

                List<string> list_symbol = new List<string>();
                // The linked symbols are the union of the buy and sell lists. A duplicate is
                // harmless because the filter only uses Contains.
                foreach (string str in MainControl.list_buy_symbol)
                {
                    list_symbol.Add(str);
                }
                foreach (string str in MainControl.list_sell_symbol)
                {
                    list_symbol.Add(str);
                }
                UpdateListBySymbol(list_symbol);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 更新商品清單
        /// </summary>
        /// <param name="list_symbol"></param>
        public void UpdateListBySymbol(List<string> list_symbol = null)
        {
            try
            {
                // The filter is replaced with a copy, so later changes to the caller's list do not
                // affect it. Null leaves the filter empty, which means no symbol restriction.
                list_filter_symbol.Clear();
                if (list_symbol != null)
                {
                    list_filter_symbol = list_symbol.ToList();
                }

                // The grid is unbound while reportDatas is cleared and refilled, so it does not
                // react to each change, and is bound again afterwards.
                dataGrid.ItemsSource = null;

                reportDatas.Clear();
                SetFilter(null, false);

                if (dataGrid.ItemsSource == null)
                {
                    dataGrid.ItemsSource = reportDatas;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 更新券商帳號清單
        /// </summary>
        /// <param name="list_brokerAcc"></param>
        public void UpdateListByAccount(List<string> list_brokerAcc = null)
        {
            try
            {
                // Follows the same steps as UpdateListBySymbol, but for the BrokerID-Account
                // filter.
                list_filter_brokerAcc.Clear();
                if (list_brokerAcc != null)
                {
                    list_filter_brokerAcc = list_brokerAcc.ToList();
                }

                dataGrid.ItemsSource = null;

                reportDatas.Clear();
                SetFilter(null, false);

                if (dataGrid.ItemsSource == null)
                {
                    dataGrid.ItemsSource = reportDatas;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 改價
        /// 刪減單，畫面上將會顯示兩筆(親子單)
        /// 所以畫面上改價按下去只會針對同一ReportID 去改價，故原本委託單已被刪減，則不被改價
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_chase_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string ReportID = (sender as System.Windows.Controls.Button).Tag.ToString();

                // The first row with a matching ReportID is repriced and the loop returns. When a
                // trimmed order shows as two rows with one ID, only the first is changed.
                foreach (ReportData reportData in reportDatas)
                {
                    if (ReportID == reportData.ReportID)
                    {
                        string priceStr = reportData.OrderPrice;
                        decimal priceDec = 0;
                        decimal.TryParse(priceStr, out priceDec);

                        int tick = intUpDown_tick.Value.Value;

                        // Side 1 moves the price up by tick steps and Side 2 moves it down; any
                        // other side keeps the parsed price. For example, tick 2 on a Side 2 order
                        // calls GetPriceByTick with -2.
                        if (reportData.Side == 1)
                        {
                            priceDec = Util.GetPriceByTick(reportData.Symbol, priceDec, tick);
                        }
                        else if (reportData.Side == 2)
                        {
                            priceDec = Util.GetPriceByTick(reportData.Symbol, priceDec, -tick);
                        }

                        priceStr = priceDec.ToString();

                        // ConvertToTrade turns the decimal text into the long price that
                        // ReplaceOrder expects.
                        long price = Util.ConvertToTrade(reportData.Symbol, priceStr);

                        int ExecType = 0;

                        // Only ReplaceExecType 0, ReportID and Price are set on the replace
                        // request.
                        NOPReplaceOrder pDatas = new NOPReplaceOrder();
                        pDatas.ReplaceExecType = ExecType;
                        pDatas.ReportID = ReportID;
                        pDatas.Price = price;

                        int ret = MainControl.TradeAPI.ReplaceOrder(pDatas);
                        Func.SystemLogger(Define.LogStatus.Info, Application.Current, "[btn_chase_Click] ret=" + ret + " ReportID=" + pDatas.ReportID + " ReplaceExecType=" + pDatas.ReplaceExecType + " Price=" + pDatas.Price);

                        // A negative return is turned into text by GetNewOrderErrorMsg and shown
                        // modally. This handler runs on the UI thread, so no Dispatcher is needed.
                        if (ret < 0)
                        {
                            string msg = TCoreAPI.Util.GetNewOrderErrorMsg(ret);
                            Func.SystemLogger(Define.LogStatus.Info, this, "ReplaceOrder error message = " + msg + " ReportID = " + pDatas.ReportID);

                            DialogWindow dialog = new DialogWindow(false) { Owner = System.Windows.Application.Current.MainWindow };
                            dialog.txtBlock1.Text = msg;

                            dialog.btn_no.Visibility = Visibility.Collapsed;
                            dialog.btn_ok.Margin = new Thickness(0);

                            dialog.ShowDialog();
                        }
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 修改方法，檢查輸入焦點是否在此控制項減少輸入衝突
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void intUpDown_tick_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Together with the LostKeyboardFocus handler below, this toggles the flag that
            // DataGrid_PreviewKeyDown checks.
            MainControl.inInputFocus = true;
        }

        /// <summary>
        /// 修改方法，檢查輸入焦點是否在此控制項減少輸入衝突
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void intUpDown_tick_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Clearing the flag lets the grid handle Return and quick orders again.
            MainControl.inInputFocus = false;
        }
    }
}
