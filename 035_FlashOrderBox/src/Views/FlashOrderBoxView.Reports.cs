/*
 * Handles mouse actions on the report columns of the price ladder and keeps this symbol's
 * execution reports and cancel buttons in step with the trading API. Incoming reports pass an
 * account and symbol filter and are stored in reportHelper through HandlerReport. Each batch ends
 * with UpdateBidAskGrid and then UpdateCancelButton, so the grid and the button labels read the
 * same state. Reports that arrive before symbolInfo and the trading account are set are held in
 * list_all_report until ReLoadReport replays them. The merge-price dictionaries map one displayed
 * row price to the tick prices folded into it; both the report popup and the right-click cancel
 * walk them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using FlashOrderBox.DataModels;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;

namespace FlashOrderBox.Views
{
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        #region 下單報價與成交區處理事件 Grid_MouseLeftButtonDown_ReportSell

        /// <summary>
        /// 滑鼠左鍵事件 - 成交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonDown_ReportSell(object sender, MouseButtonEventArgs e)
        {
            // A left click works as a toggle: if the popup is already open, the click only closes
            // it and no list is rebuilt.
            try
            {
                //如果已開啟將其關閉
                if (this.floatingTipReport.IsOpen)
                {
                    this.floatingTipReport.IsOpen = false;
                }
                else
                {
                    // Each report cell's Tag carries the row price. If the text does not parse,
                    // d_price stays 0, which normally matches no merged row and no reports, so the
                    // popup does not open.
                    var grid = (sender as Grid);
                    decimal d_price = 0;
                    decimal.TryParse(grid.Tag.ToString(), out d_price);

                    // The list box is cleared before filling, so it only ever shows the reports
                    // for the row that was just clicked.
                    listBox.Items.Clear();

                    // A merged row stands for several tick prices. Its reports are gathered from
                    // every tick price in its list rather than from the displayed price alone.
                    if (dict_ask_merge_price.ContainsKey(d_price))
                    {
                        foreach (decimal d_tick_price in dict_ask_merge_price[d_price])
                        {
                            foreach (ExecutionReport report in reportHelper.GetExecutionReportList(d_tick_price))
                            {
                                // Only reports with Side equal to 2 are listed, which keeps this
                                // popup to the sell-side cell it is wired to.
                                if (report.Side == 2)
                                {
                                    ReportListItem newCtlReport = new ReportListItem(report);
                                    listBox.Items.Add(newCtlReport);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (ExecutionReport report in reportHelper.GetExecutionReportList(d_price))
                        {
                            if (report.Side == 2)
                            {
                                ReportListItem newCtlReport = new ReportListItem(report);
                                listBox.Items.Add(newCtlReport);
                            }
                        }
                    }
                    // The popup opens only when at least one report matched, so clicking an empty
                    // cell leaves nothing open.
                    if (listBox.Items.Count > 0)
                    {
                        this.floatingTipReport.PlacementTarget = grid;
                        this.floatingTipReport.Placement = PlacementMode.Bottom;
                        // The negative vertical offset lifts the popup 20 units up from its bottom
                        // placement, so it overlaps the lower edge of the clicked cell.
                        this.floatingTipReport.VerticalOffset = -20;
                        this.floatingTipReport.IsOpen = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. The event is still marked handled below, so the click
                // does not reach parent elements.
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            e.Handled = true;
        }
        #endregion 下單報價與成交區處理事件 Grid_MouseLeftButtonDown_ReportSell

        #region 下單報價與成交區處理事件 Grid_MouseRightButtonDown_ReportBuy

        /// <summary>
        /// 滑鼠右鍵事件 - 成交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="bsType"></param>
        private void MouseRightButtonDown_Report(object sender, MouseButtonEventArgs e, BSType bsType)
        {
            // Cancels every working order (LeavesQty above 0) on the given side at the clicked
            // price, and then at each tick price merged into that row.
            try
            {
                var grid = (sender as Grid);

                // A missing Tag becomes an empty string, which fails the parse below, so the
                // handler returns without cancelling anything.
                string strPrice = "";
                if (grid.Tag != null)
                {
                    strPrice = grid.Tag.ToString();
                }
                commonLogs.Debug(this, "[MouseRightButtonDown_Report] Price = " + strPrice.ToString());
                decimal price;
                if (!decimal.TryParse(strPrice, out price))
                    return;

                // Reports stored directly under the displayed price are cancelled first; the
                // merged tick prices are handled afterwards, for the matching side only.
                foreach (ExecutionReport report in reportHelper.GetExecutionReportList(price))
                {
                    if (report.BSType == bsType && report.LeavesQty > 0)
                    {
                        CancelReport(report.ReportID);
                    }
                }
                // Buy rows use the bid merge map and sell rows use the ask merge map, because each
                // side of the ladder merges its own prices.
                if (bsType == BSType.Buy)
                {
                    if (dict_bid_merge_price.ContainsKey(price))
                    {
                        foreach (decimal d_price in dict_bid_merge_price[price])
                        {
                            foreach (ExecutionReport report in reportHelper.GetExecutionReportList(d_price))
                            {
                                if (report.BSType == bsType && report.LeavesQty > 0)
                                {
                                    CancelReport(report.ReportID);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (dict_ask_merge_price.ContainsKey(price))
                    {
                        foreach (decimal d_price in dict_ask_merge_price[price])
                        {
                            foreach (ExecutionReport report in reportHelper.GetExecutionReportList(d_price))
                            {
                                if (report.BSType == bsType && report.LeavesQty > 0)
                                {
                                    CancelReport(report.ReportID);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends one cancel request by report ID. When TradeAPI is not set, nothing is sent. Errors
        /// are logged per call, so one failed cancel does not stop the loops in
        /// MouseRightButtonDown_Report.
        /// </summary>
        public void CancelReport(string reportID)
        {
            try
            {
                if (TradeAPI != null)
                {
                    TradeAPI.CancelOrder(reportID);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Grid_MouseRightButtonDown_ReportBuy(object sender, MouseButtonEventArgs e)
        {
            // Thin wrapper that fixes the side to Buy, so the XAML handler signature can stay the
            // standard one.
            MouseRightButtonDown_Report(sender, e, BSType.Buy);
        }
        #endregion 下單報價與成交區處理事件 Grid_MouseRightButtonDown_ReportBuy

        #region 下單報價與成交區處理事件 Grid_MouseRightButtonDown_ReportSell
        /// <summary>
        /// 滑鼠右鍵事件 - 成交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseRightButtonDown_ReportSell(object sender, MouseButtonEventArgs e)
        {
            // Thin wrapper that fixes the side to Sell for the ask-side report cells.
            MouseRightButtonDown_Report(sender, e, BSType.Sell);
        }
        #endregion 下單報價與成交區處理事件 Grid_MouseRightButtonDown_ReportSell

        #region 下單報價與成交區處理事件 Grid_MouseLeftButtonUp_Report

        /// <summary>
        /// 滑鼠左鍵放開事件 - 成交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonUp_Report(object sender, MouseButtonEventArgs e)
        {
            // Parses the released cell's Tag as a price and logs it. A Tag that does not parse
            // ends the handler early, and in that case the event is not marked handled.
            try
            {
                var grid = (sender as Grid);
                if (grid.Tag != null)
                {
                    decimal price;
                    if (!decimal.TryParse(grid.Tag.ToString(), out price))
                        return;
                    grid.Tag.ToString();
                }

                if (grid == null || grid.Tag.ToString() == "" || grid.Tag.ToString() == "  ")
                    return;

                string strPrice = grid.Tag.ToString();
                commonLogs.Debug(this, "[Grid_MouseLeftButtonUp_Report] strPrice = " + strPrice.ToString());

                // The event is marked handled only after a valid, non-blank price has been logged.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion 下單報價與成交區處理事件 Grid_MouseLeftButtonUp_Report

        #region 下單報價與成交區處理事件 Grid_MouseMove_Report
        /// <summary>
        /// 滑鼠拖移事件 - 成交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseMove_Report(object sender, MouseEventArgs e)
        {
            try
            {
                // Stores the Tag text of the cell under the pointer in strRpWinPrice, so the
                // latest hovered price is available elsewhere in the view. Cells without a Tag
                // leave the previous value in place.
                var grid = (sender as Grid);
                if (grid.Tag == null)
                    return;
                strRpWinPrice = grid.Tag.ToString();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion 下單報價與成交區處理事件 Grid_MouseMove_Report

        #region 中心點價格與委託明細區的取消按鈕事件
		/// <summary>
        /// 區塊標記顏色區分
        /// </summary>
        /// <param name="needReset"></param>
		public void UpdateListColor(bool needReset = false)
        {
            // Recomputes the color and width fields of the quote rows. The UI picks up these
            // view-model fields to style each ladder row. The loop runs while i is below Count() -
            // 1.
            try
            {
                for (int i = 0; i < QuoteDataGridItemsSource.Count() - 1; i++)
                {
                    // With needReset, the price colors are first set to -1 and the position colors
                    // to 0, before the defaults below are applied again.
                    if (needReset)
                    {
                        QuoteDataGridItemsSource[i].Color_Price = -1;
                        QuoteDataGridItemsSource[i].Color_TPrice = -1;
                        QuoteDataGridItemsSource[i].Color_Position_Long_Price = 0;
                        QuoteDataGridItemsSource[i].Color_Position_Short_Price = 0;
                    }
                    // These locals start as 0, false and false, so the branch below always clears
                    // both position price colors and always takes the i_default == 0 path.
                    int i_default = 0;
                    bool b_position_long = false;
                    bool b_position_short = false;
                    if (!b_position_long)
                    {
                        QuoteDataGridItemsSource[i].Color_Position_Long_Price = 0;
                    }

                    if (!b_position_short)
                    {
                        QuoteDataGridItemsSource[i].Color_Position_Short_Price = 0;
                    }

                    if (b_position_long && b_position_short)
                    {
                        QuoteDataGridItemsSource[i].Width_Position_Long = new GridLength(1, GridUnitType.Star);
                        QuoteDataGridItemsSource[i].Width_Position_Short = new GridLength(1, GridUnitType.Star);
                    }
                    else if (b_position_long)
                    {
                        QuoteDataGridItemsSource[i].Width_Position_Long = new GridLength(1, GridUnitType.Star);
                        QuoteDataGridItemsSource[i].Width_Position_Short = new GridLength(0);
                    }
                    else if (b_position_short)
                    {
                        QuoteDataGridItemsSource[i].Width_Position_Long = new GridLength(0);
                        QuoteDataGridItemsSource[i].Width_Position_Short = new GridLength(1, GridUnitType.Star);
                    }

                    if (i_default == 0)
                    {
                        // Default colors are set first and then replaced by the matching special
                        // price. The last trade takes priority over high and low because they
                        // share one else-if chain.
                        QuoteDataGridItemsSource[i].Color_Price = 16;
                        QuoteDataGridItemsSource[i].Color_TPrice = 14;
                        QuoteDataGridItemsSource[i].Color_Up2 = 0;
                        QuoteDataGridItemsSource[i].Color_Down2 = 0;
                        // tradingPrice holds long.MinValue when no trade is known, so the
                        // last-trade style is never given to a row by that placeholder.
                        if (QuoteDataGridItemsSource[i].PriceLong == tradingPrice && tradingPrice != long.MinValue)
                        {//最新成交
                            QuoteDataGridItemsSource[i].Color_Price = 2;
                            QuoteDataGridItemsSource[i].Color_TPrice = 13;
                        }
                        else if (QuoteDataGridItemsSource[i].Price == strHighPrice && strHighPrice != "")
                        {//高
                            QuoteDataGridItemsSource[i].Color_Up2 = 91;
                        }
                        else if (QuoteDataGridItemsSource[i].Price == strLowPrice && strLowPrice != "")
                        {//低
                            QuoteDataGridItemsSource[i].Color_Down2 = 92;
                        }
                        // The limit checks run after the trade, high and low chain, so a limit row
                        // keeps the limit colors. For example, if the last trade equals the upper
                        // limit price, Color_Price ends as 3 and Color_TPrice as 6, not 2 and 13.
                        // Color_Up2 and Color_Down2 are not touched by the limit checks.
                        if (QuoteDataGridItemsSource[i].Price == strUpperLimitPrice && strUpperLimitPrice != "")
                        {//漲停
                            QuoteDataGridItemsSource[i].Color_Price = 3;
                            QuoteDataGridItemsSource[i].Color_TPrice = 6;
                        }
                        else if (QuoteDataGridItemsSource[i].Price == strLowerLimitPrice && strLowerLimitPrice != "")
                        {//跌停
                            QuoteDataGridItemsSource[i].Color_Price = 1;
                            QuoteDataGridItemsSource[i].Color_TPrice = 6;
                        }
                    }
                }
                // The center line is hidden after each recolor pass.
                this.ShowCenterLine(false);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Parses a price string. When the text does not parse, it returns long.MinValue as a
        /// decimal, the same marker tradingPrice uses for no value.
        /// </summary>
        private decimal GetRealDecimalPrice(string str)
        {
            decimal v;
            if (decimal.TryParse(str, out v))
                return v;
            else
                return long.MinValue;
        }

        /// <summary>
        /// Loads the allowed order types and time-in-force values for the account and symbol, then
        /// updates the time-in-force combo box to match. It does nothing when TradeAPI is not set.
        /// </summary>
        public void GetOrderTypeMatrix(string account, string brokerid)
        {
            try
            {
                if (TradeAPI == null)
                    return;
                dict_orderTypeMatrix.Clear();
                // The result is upper-cased and read as entries split by ';', each in the form
                // KEY:A,B,C. For example, LIMIT:ROD,IOC gives the key LIMIT with the list [ROD,
                // IOC]. An entry without ':' throws in the next lines; the outer catch logs it and
                // the remaining entries are not loaded.
                string result = AccountAPI.GetTimeInForce(brokerid, account, this.Symbol, 0).ToUpper();
                commonLogs.Debug(this, "[GetOrderTypeMatrix] brokerid=" + brokerid + " account=" + account + " symbol=" + this.Symbol + " result=" + result);
                foreach (var item in result.Split(';'))
                {
                    if (item == "")
                    {
                        continue;
                    }
                    var items = item.Split(':');
                    var items2 = items[1].Split(',').ToList();
                    // Assigning by key means a repeated key keeps only its last list.
                    dict_orderTypeMatrix[items[0]] = items2;
                }

                dict_orderTypeMatrix_synthetic.Clear();
                // The same query with 1 as the last argument fills a second dictionary for
                // synthetic orders in the same format. The combo box update below reads only the
                // first dictionary.
                string result2 = AccountAPI.GetTimeInForce(brokerid, account, this.Symbol, 1).ToUpper();
                commonLogs.Debug(this, "[GetOrderTypeMatrix] synthetic=1 brokerid=" + brokerid + " account=" + account + " symbol=" + this.Symbol + " result=" + result2);
                foreach (var item in result2.Split(';'))
                {
                    if (item == "")
                    {
                        continue;
                    }
                    var items = item.Split(':');
                    var items2 = items[1].Split(',').ToList();
                    dict_orderTypeMatrix_synthetic[items[0]] = items2;
                }

                // The combo box is changed through the dispatcher at ContextIdle priority, so the
                // work runs on the UI thread once higher-priority work has finished.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate
                {
                    try
                    {
                        // The Tag of the current selection is saved before the list is changed, so
                        // the same choice can be selected again afterwards.
                        string selectedItem = "";
                        var selectedComboItem = combobox_TimeInForce.SelectedItem as ComboBoxItem;
                        if (selectedComboItem != null)
                        {
                            selectedItem = selectedComboItem.Tag.ToString();
                        }
                        // Only the LIMIT entry decides which time-in-force items are shown.
                        // Without a LIMIT key, the combo box is left unchanged.
                        if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                        {
                            List<string> list = dict_orderTypeMatrix["LIMIT"];
                            foreach (ComboBoxItem item in combobox_TimeInForce.Items)
                            {
                                // Items tagged AutoSlicedROD or IcebergROD and the item at index 0
                                // keep their visibility whatever the matrix says.
                                if (item.Tag.ToString() == "AutoSlicedROD") continue;
                                if (item.Tag.ToString() == "IcebergROD") continue;

                                if (combobox_TimeInForce.Items.IndexOf(item) == 0)
                                    continue;
                                // Items are shown when their Tag is in the LIMIT list and hidden
                                // otherwise. The list holds upper-cased text, so a Tag matches
                                // only if it is written the same way.
                                if (list.Contains(item.Tag.ToString()))
                                {
                                    item.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    item.Visibility = Visibility.Collapsed;
                                }
                            }
                            // Index 1 is selected first as the fallback, so something valid is
                            // selected even when the earlier choice cannot be restored.
                            combobox_TimeInForce.SelectedIndex = 1;

                            if (selectedItem != "")
                            {
                                foreach (ComboBoxItem item in combobox_TimeInForce.Items)
                                {
                                    // The earlier choice is selected again only if it is still
                                    // visible and is not at index 0; otherwise the fallback to
                                    // index 1 is kept.
                                    if (selectedItem == item.Tag.ToString() && combobox_TimeInForce.Items.IndexOf(item) > 0)
                                    {
                                        if (item.Visibility == Visibility.Visible)
                                        {
                                            combobox_TimeInForce.SelectedItem = item;
                                        }
                                        else
                                        {
                                            combobox_TimeInForce.SelectedIndex = 1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region BidAsk 部分

        /// <summary>
        /// True while the symbol info or the trading account is missing. In that state incoming
        /// reports are buffered or ignored instead of being shown.
        /// </summary>
        private bool isNotReady
        {
            get
            {
                return symbolInfo == null || m_tradingAccount == null;
            }
        }

        /// <summary>
        /// Live report callback. Before the view is ready, working orders (LeavesQty above 0) are
        /// added to list_all_report under a lock, because this callback and ReLoadReport both touch
        /// that list. Reports with no quantity left are dropped at that stage.
        /// </summary>
        private void TradeAPI_OnExecutionReport(ExecutionReport report, string strReportID, bool isLast)
        {
            if (isNotReady)
            {
                lock (list_all_report)
                {
                    if (report.LeavesQty > 0)
                    {
                        list_all_report.Add(report);
                    }
                }
                return;
            }

			// For a group account, only the keys of its sub-accounts are accepted, built as
			// BrokerId-AccountId. For a single account, the broker and account must match
			// directly.
			if (m_tradingAccount.AccountGroupType == AccountGroupType.Group)
            {
                List<string> list_check = new List<string>();
                foreach (var item in m_tradingAccount.SubAccounts)
                {
                    list_check.Add(item.BrokerId + "-" + item.AccountId);
                }

                if (!list_check.Contains(report.BrokerID + "-" + report.Account))
                    return;
            }
            else
            {
                if (report.Account != m_tradingAccount.AccountId || report.BrokerID != m_tradingAccount.BrokerId)
                    return;
            }

            if (report.Symbol != Symbol)
                return;
            // Reports for another symbol are dropped above. An accepted report updates
            // reportHelper first, and then the grid and cancel buttons are redrawn from it.
            HandlerReport(report);
            UpdateBidAskGrid();
            UpdateCancelButton();
        }

        /// <summary>
        /// When the API resets its reports, the local state is rebuilt from scratch.
        /// </summary>
        private void TradeAPI_OnReportReset()
        {
            this.ReLoadReport();
        }

        /// <summary>
        /// Clears reportMap and reportHelper, then replays the buffered reports. The grid and
        /// buttons are redrawn on every path, so after a reset they show empty counts even while
        /// the view is not ready.
        /// </summary>
        private void ReLoadReport()
        {
            reportMap.Clear();
            reportHelper.Clear();

            if (isNotReady)
            {
                UpdateBidAskGrid();
                UpdateCancelButton();
                return;
            }

            if (m_tradingAccount != null)
            {
                List<string> list_check = new List<string>();
                // The accepted keys include the account's own BrokerId-AccountId and, for a group,
                // every sub-account key, so buffered reports under either key are replayed.
                list_check.Add(m_tradingAccount.BrokerId + "-" + m_tradingAccount.AccountId);
                if (m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                {
                    foreach (var item in m_tradingAccount.SubAccounts)
                    {
                        list_check.Add(item.BrokerId + "-" + item.AccountId);
                    }
                }

                lock (list_all_report)
                {
                    if (list_all_report.Count > 0)
                    {
                        foreach (ExecutionReport report in list_all_report)
                        {
                            if (list_check.Contains(report.BrokerID + "-" + report.Account) && report.Symbol == Symbol)
                            {
                                HandlerReport(report);
                            }
                        }
                        // The buffer is emptied after one replay, so the same report is not
                        // handled twice by a later reload. Reports rejected by the filter are
                        // dropped too.
                        list_all_report.Clear();
                    }
                }
            }
            UpdateBidAskGrid();
            UpdateCancelButton();
        }

        /// <summary>
        /// Handles a batch of active reports in one pass, filtering each by account key and symbol,
        /// and redraws the grid and buttons once at the end. Unlike the single-report query
        /// callback, this does not check LeavesQty.
        /// </summary>
        private void Temp_QueryActiveReports(HashSet<ExecutionReport> hashSet)
        {
            if (isNotReady)
                return;
            if (m_tradingAccount == null)
                return;

            foreach (ExecutionReport report in hashSet)
            {
                List<string> list_check = new List<string>();
                if (m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                {
                    foreach (var item in m_tradingAccount.SubAccounts)
                    {
                        list_check.Add(item.BrokerId + "-" + item.AccountId);
                    }
                }
                else
                {
                    list_check.Add(m_tradingAccount.BrokerId + "-" + m_tradingAccount.AccountId);
                }


                if (!list_check.Contains(report.BrokerID + "-" + report.Account))
                    continue;
                if (report.Symbol != Symbol)
                    continue;
                HandlerReport(report);
            }
            UpdateBidAskGrid();
            UpdateCancelButton();
        }

        /// <summary>
        /// Query result callback for one report. It uses the same account and symbol filter as the
        /// live callback, but accepts only reports that still have quantity left.
        /// </summary>
        private void TradeAPI_OnQueryExecutionReport(ExecutionReport report, string txId, bool isLast)
        {
            if (isNotReady)
                return;
            if (m_tradingAccount == null)
                return;

            List<string> list_check = new List<string>();
            if (m_tradingAccount.AccountGroupType == AccountGroupType.Group)
            {
                foreach (var item in m_tradingAccount.SubAccounts)
                {
                    list_check.Add(item.BrokerId + "-" + item.AccountId);
                }
            }
            else
            {
                list_check.Add(m_tradingAccount.BrokerId + "-" + m_tradingAccount.AccountId);
            }
            if (!list_check.Contains(report.BrokerID + "-" + report.Account))
                return;

            if (report.Symbol != Symbol)
                return;

            if (report.LeavesQty > 0)
            {
                HandlerReport(report);
                UpdateBidAskGrid();
                UpdateCancelButton();
                // tempReportList is cleared each time a working report is accepted here.
                tempReportList.Clear();
            }
        }

        /// <summary>
        /// Sets the enabled state and labels of the cancel-sell, cancel-buy and cancel-all buttons
        /// from the open quantities in reportHelper. With no reports, all three are disabled and
        /// show only their base text.
        /// </summary>
        private void UpdateCancelButton()
        {
            try
            {
                if (reportHelper.Count == 0)
                {
                    viewModel.CancelSellEnable = false;
                    viewModel.CancelSellText = I4Framework.Func.GetResource("FastOrderBox.k004", null).ToString();
                    viewModel.CancelBuyEnable = false;
                    viewModel.CancelBuyText = I4Framework.Func.GetResource("FastOrderBox.k001", null).ToString();
                    viewModel.CancelAllEnable = false;
                    viewModel.CancelAllText = I4Framework.Func.GetResource("FastOrderBox.k002", null).ToString();
                    return;
                }
                // UpdateQty recomputes BidQty and AskQty before they are read, so the labels match
                // the reports now held.
                reportHelper.UpdateQty();
                var bidQty = reportHelper.BidQty;
                var askQty = reportHelper.AskQty;
                // A side with open quantity gets its count added to the label. For example, AskQty
                // 2 gives the sell label followed by (2).
                if (askQty > 0)
                {
                    viewModel.CancelSellEnable = true;
                    viewModel.CancelSellText = I4Framework.Func.GetResource("FastOrderBox.k004", null).ToString()
                                                 + "(" + askQty.ToString() + ")";
                }
                else
                {
                    viewModel.CancelSellEnable = false;
                    viewModel.CancelSellText = I4Framework.Func.GetResource("FastOrderBox.k004", null).ToString();
                }
                if (bidQty > 0)
                {
                    viewModel.CancelBuyEnable = true;
                    viewModel.CancelBuyText = I4Framework.Func.GetResource("FastOrderBox.k001", null).ToString()
                                                 + "(" + bidQty.ToString() + ")";
                }
                else
                {
                    viewModel.CancelBuyEnable = false;
                    viewModel.CancelBuyText = I4Framework.Func.GetResource("FastOrderBox.k001", null).ToString();
                }
                // Cancel all is enabled when either side is open and shows the total; for example,
                // BidQty 3 and AskQty 2 give (5).
                if (bidQty > 0 || askQty > 0)
                {
                    viewModel.CancelAllEnable = true;
                    viewModel.CancelAllText = I4Framework.Func.GetResource("FastOrderBox.k002", null).ToString()
                                               + "(" + (bidQty + askQty).ToString() + ")";

                }
                else
                {
                    viewModel.CancelAllEnable = false;
                    viewModel.CancelAllText = I4Framework.Func.GetResource("FastOrderBox.k002", null).ToString();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion
    }
}
