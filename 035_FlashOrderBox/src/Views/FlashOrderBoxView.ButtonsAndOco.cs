/*
 * Handles the flash order box's button and popup events: it turns clicks on price buttons into
 * orders, keeps the header items of three option combo boxes in sync, and runs the
 * one-cancels-other (OCO) send and cancel flow. Single orders take their price from the quote
 * summary or from the selected grid row (m_data), and go through NewOrder with codes chosen by
 * side and by OrderSetting.Stop. OCO legs are held per account, broker and symbol key in
 * dict_oco_order, with dict_oco_buy and dict_oco_sell alongside. SendOCO checks that key's legs,
 * then NewOrderOCO sends and removes them, while ClearOCOSetting drops them unsent. The rest
 * handles price-ladder compression, horizontal scroll buttons, hot-contract symbol conversion and
 * the merge-tick popup with its auto-close timer.
 */
using FlashOrderBox.DataModels;
using I4Framework;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Puzzle.Interfaces.Infrastructure;
using static I4Framework.Define;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Domains.Services.Order;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Prism.Commands;
using TCoreAPI;
using Puzzle.Predefine.Exceptions;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using PS_OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType;

namespace FlashOrderBox.Views
{
    public partial class FlashOrderBoxView
    {
        /// <summary>
        /// Chooses which buy and sell controls to show while the pointer is over the button area,
        /// based on where the selected row's price sits against the current bid and ask.
        /// </summary>
        private void grid_buy_sell_button_MouseEnter(object sender, MouseEventArgs e)
        {
            // The temporary buttons stay hidden only while the pointer is inside; MouseLeave shows
            // them again.
            btn_buy_temp.Visibility = Visibility.Collapsed;
            btn_sell_temp.Visibility = Visibility.Collapsed;

            // With no row selected there is no limit price to offer, so only the bid and ask grids
            // are shown.
            if (myDataGrid.SelectedIndex == -1)
            {
                grid_buy_bid.Visibility = Visibility.Visible;
                btn_buy_limit.Visibility = Visibility.Collapsed;
                grid_buy_limit.Visibility = Visibility.Collapsed;
                grid_sell_ask.Visibility = Visibility.Visible;
                btn_sell_limit.Visibility = Visibility.Collapsed;
                grid_sell_limit.Visibility = Visibility.Collapsed;

                return;
            }
            // If the selected item is not a QuoteDataViewModel, nothing below runs and only the
            // temporary buttons have changed.
            if (myDataGrid.SelectedItem is QuoteDataViewModel data)
            {
                grid_buy_bid.Visibility = Visibility.Collapsed;
                grid_sell_ask.Visibility = Visibility.Collapsed;

                // TryParse leaves a value at 0 when its text does not parse, so a missing bid or
                // ask compares as 0.
                decimal dPrice = 0, dBid = 0, dAsk = 0;
                decimal.TryParse(data.Price, out dPrice);
                decimal.TryParse(QuoteSummary.Ask, out dAsk);
                decimal.TryParse(QuoteSummary.Bid, out dBid);

                // Example with bid 100, ask 101 and a row at 99: 99 < 100 shows grid_sell_limit in
                // place of btn_sell_limit, and 99 is not above 101, so the buy side keeps
                // btn_buy_limit.
                if (dPrice < dBid)
                {
                    btn_sell_limit.Visibility = Visibility.Collapsed;
                    grid_sell_limit.Visibility = Visibility.Visible;
                }
                else
                {
                    btn_sell_limit.Visibility = Visibility.Visible;
                    grid_sell_limit.Visibility = Visibility.Collapsed;
                }

                // The buy side mirrors the sell side: a row priced above the ask swaps
                // btn_buy_limit for grid_buy_limit.
                if (dPrice > dAsk)
                {
                    btn_buy_limit.Visibility = Visibility.Collapsed;
                    grid_buy_limit.Visibility = Visibility.Visible;
                }
                else
                {
                    btn_buy_limit.Visibility = Visibility.Visible;
                    grid_buy_limit.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void grid_buy_sell_button_MouseLeave(object sender, MouseEventArgs e)
        {
            btn_buy_temp.Visibility = Visibility.Visible;
            btn_sell_temp.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Keeps m_data and the DataContext of the four limit controls pointing at the selected
        /// row, so the limit and stop click handlers read that row's Price.
        /// </summary>
        private void myDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(myDataGrid.SelectedItem != null)
            {
                m_data = myDataGrid.SelectedItem as QuoteDataViewModel;
                grid_buy_limit.DataContext = m_data;
                grid_sell_limit.DataContext = m_data;
                btn_buy_limit.DataContext = m_data;
                btn_sell_limit.DataContext = m_data;
            }
            else
            {
                m_data = null;
                grid_buy_limit.DataContext = null;
                grid_sell_limit.DataContext = null;
                btn_buy_limit.DataContext = null;
                btn_sell_limit.DataContext = null;
            }
        }

        /// <summary>
        /// Item 0 works as the visible header. Picking another item copies that item's Tag and
        /// localized text into item 0, then selects item 0 again.
        /// </summary>
        private void combobox_TimeInForce_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex back to 0 below fires this handler again, and this guard ends
            // that second call.
            if (combobox_TimeInForce.SelectedIndex == 0)
                return;
            if (combobox_TimeInForce.SelectedItem != null)
            {
                ComboBoxItem cbi = combobox_TimeInForce.SelectedItem as ComboBoxItem;
                ComboBoxItem cbi_index0 = combobox_TimeInForce.Items[0] as ComboBoxItem;

                // Tag must be set on the chosen item, because ToString is called on it without a
                // null check.
                cbi_index0.Tag = cbi.Tag.ToString();
                cbi_index0.Content = Func.GetResource("FlashOrderBox." + cbi.Tag.ToString(), "").ToString();

                if (combobox_TimeInForce.SelectedIndex != 0)
                    combobox_TimeInForce.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Uses the same header pattern as the time-in-force box. It also stores the chosen Tag in
        /// OrderSetting.Stop, which later picks the stop order code and the trailing label.
        /// </summary>
        private void combobox_Stop_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combobox_Stop.SelectedIndex == 0)
                return;
            if (combobox_Stop.SelectedItem != null)
            {
                ComboBoxItem cbi = combobox_Stop.SelectedItem as ComboBoxItem;
                OrderSetting.Stop = cbi.Tag.ToString();

                // The STL tick panel is shown only for the "STL" choice and hidden for every other
                // Tag.
                if (cbi.Tag.ToString() == "STL")
                {
                    stackPanel_stl_tick.Visibility = Visibility.Visible;
                }
                else
                {
                    stackPanel_stl_tick.Visibility = Visibility.Collapsed;
                }

                ComboBoxItem cbi_index0 = combobox_Stop.Items[0] as ComboBoxItem;
                cbi_index0.Tag = cbi.Tag.ToString();
                cbi_index0.Content = Func.GetResource("FlashOrderBox." + cbi.Tag.ToString(), "").ToString();

                if (combobox_Stop.SelectedIndex != 0)
                    combobox_Stop.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Uses the same header pattern. The Tag is a number that goes into
        /// OrderSetting.TrailingType, and item 0 gets a label built from the Tag together with the
        /// current OrderSetting.Stop.
        /// </summary>
        private void combobox_trailing_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combobox_trailing.SelectedIndex == 0)
                return;
            if (combobox_trailing.SelectedItem != null)
            {
                ComboBoxItem cbi = combobox_trailing.SelectedItem as ComboBoxItem;

                int nTrailingType = 0;
                // A Tag that does not parse as an integer leaves OrderSetting.TrailingType
                // unchanged.
                if (Int32.TryParse(cbi.Tag.ToString(), out nTrailingType))
                    OrderSetting.TrailingType = nTrailingType;

                ComboBoxItem cbi_index0 = combobox_trailing.Items[0] as ComboBoxItem;
                cbi_index0.Tag = cbi.Tag.ToString();
                // For Tag "0" and "2" the label depends on Stop. If Stop is neither "STP" nor
                // "STL", item 0 keeps its old Content, though its Tag has already changed.
                if (cbi.Tag.ToString() == "0")
                {
                    if (OrderSetting.Stop == "STP")
                        cbi_index0.Content = Func.GetResource("FlashOrderBox.TrailingSTP", "TSTP").ToString();
                    else if (OrderSetting.Stop == "STL")
                        cbi_index0.Content = Func.GetResource("FlashOrderBox.TrailingSTL", "TSTL").ToString();
                }
                else if (cbi.Tag.ToString() == "1")
                { 
                    cbi_index0.Content = Func.GetResource("FlashOrderBox.TrailingLimit", "TLMT").ToString();
                }
                else if (cbi.Tag.ToString() == "2")
                {
                    if (OrderSetting.Stop == "STP")
                        cbi_index0.Content = Func.GetResource("FlashOrderBox.TrailingAndTrailingSTP", "TLMT & TSTP").ToString();
                    else if (OrderSetting.Stop == "STL")
                        cbi_index0.Content = Func.GetResource("FlashOrderBox.TrailingAndTrailingSTL", "TLMT & TSTL").ToString();
                }

                if (combobox_trailing.SelectedIndex != 0)
                    combobox_trailing.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Every single-order handler logs the price and calls NewOrder. The first argument is 2
        /// here and in the other price-button handlers, and the second is 1 in buy handlers and 2
        /// in sell handlers.
        /// </summary>
        private void btn_buy_bid_Click(object sender, RoutedEventArgs e)
        {
            string strPrice = QuoteSummary.Bid;
            commonLogs.Debug(this, "[btn_buy_bid_Click] strPrice = " + strPrice);
            NewOrder(2, 1, strPrice);
        }

        private void btn_sell_bid_Click(object sender, RoutedEventArgs e)
        {
            string strPrice = QuoteSummary.Bid;
            commonLogs.Debug(this, "[btn_sell_bid_Click] strPrice = " + strPrice);
            NewOrder(2, 2, strPrice);
        }
        /// <summary> 下「單筆」限價單，(BuyLimit)的按鈕和功能。 </summary>
        private void btn_buy_limit_Click(object sender, RoutedEventArgs e)
        {
            // m_data is the row stored by myDataGrid_SelectionChanged, so the price is the
            // selected ladder row's price.
            string strPrice = m_data.Price;
            commonLogs.Debug(this, "[btn_buy_limit_Click] strPrice = " + strPrice);
            NewOrder(2, 1, strPrice);
        }

        private void btn_buy_stop_Click(object sender, RoutedEventArgs e)
        {
            string strPrice = m_data.Price;
            commonLogs.Debug(this, "[btn_buy_stop_Click] strPrice = " + strPrice);

            // The stop code follows OrderSetting.Stop: 3 for "STP" and 4 for "STL". With any other
            // value, no order is sent.
            if (OrderSetting.Stop == "STP")
            {
                NewOrder(3, 1, strPrice);
            }
            else if (OrderSetting.Stop == "STL")
            {
                NewOrder(4, 1, strPrice);
            }
        }

        private void btn_buy_ask_Click(object sender, RoutedEventArgs e)
        {
            // Takes its price from QuoteSummary.Ask, whereas btn_buy_bid_Click uses
            // QuoteSummary.Bid.
            string strPrice = QuoteSummary.Ask;
            commonLogs.Debug(this, "[btn_buy_ask_Click] strPrice = " + strPrice);
            NewOrder(2, 1, strPrice);
        }

        private void btn_sell_ask_Click(object sender, RoutedEventArgs e)
        {
            string strPrice = QuoteSummary.Ask;
            commonLogs.Debug(this, "[btn_sell_ask_Click] strPrice = " + strPrice);
            NewOrder(2, 2, strPrice);
        }
        /// <summary> 下「單筆」限價單 Sell 的按鈕和功能。 </summary>
        private void btn_sell_limit_Click(object sender, RoutedEventArgs e)
        {
            string strPrice = m_data.Price;
            commonLogs.Debug(this, "[btn_sell_limit_Click] strPrice = " + strPrice);
            NewOrder(2, 2, strPrice);
        }

        /// <summary>
        /// Same code choice as btn_buy_stop_Click, with side 2.
        /// </summary>
        private void btn_sell_stop_Click(object sender, RoutedEventArgs e)
        {
            string strPrice = m_data.Price;
            commonLogs.Debug(this, "[btn_sell_stop_Click] strPrice = " + strPrice);

            if (OrderSetting.Stop == "STP")
            {
                NewOrder(3, 2, strPrice);
            }
            else if (OrderSetting.Stop == "STL")
            {
                NewOrder(4, 2, strPrice);
            }
        }

        private void grid_report_sell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void floatingTipReport_MouseLeave(object sender, MouseEventArgs e)
        {
            floatingTipReport.IsOpen = false;
        }

        /// <summary>
        /// The OK and cancel borders for OCO act on mouse-up and only forward to SendOCO or
        /// CancelOCO.
        /// </summary>
        private void border_oco_ok_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SendOCO();
        }

        private void border_oco_cancel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CancelOCO();
        }

        /// <summary>
        /// Checks the OCO legs stored for the current account, broker and symbol, asks the user
        /// about problem cases, and then clears the OCO state and sends the legs.
        /// </summary>
        private void SendOCO()
        {
            try
            {
                // key stays empty when no account is selected. The state is still reset below, but
                // nothing is sent.
                string key = "";
                if (SelectedAccount != null)
                {
                    // Uses the same key format as ClearOCOSetting; for example, account A, broker
                    // B and symbol S give "A,B,S".
                    key = SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + Symbol;
                    int nMsgBuyCount = 0;
                    int nMsgSellCount = 0;
                    int nCount = 0;
                    // Counts every leg, and separately counts the limit legs whose price is
                    // already at or through the market on their own side.
                    if (dict_oco_order.ContainsKey(key))
                    {
                        foreach(OrderData od in dict_oco_order[key])
                        {
                            nCount++;
                            if(od.OrderType == PS_OrderType.LIMIT)
                            {

                                // Converts the leg's display price into the same long trade units
                                // as lBid and lAsk, so the comparisons are integer compares.
                                long lPrice = TCoreAPI.Util.ConvertToTrade(Symbol, od.DisplayPrice);

                                if (od.BSType == BSType.Buy)
                                {
                                    // long.MinValue marks a missing quote, and such legs are not
                                    // counted. Example: lBid 10050 and a buy limit converting to
                                    // 10055 counts, because 10055 >= 10050.
                                    if(QuoteSummary.lBid != long.MinValue && lPrice >= QuoteSummary.lBid)
                                    {
                                        nMsgBuyCount++;
                                    }
                                }
                                else if (od.BSType == BSType.Sell)
                                {
                                    if (QuoteSummary.lAsk != long.MinValue && lPrice <= QuoteSummary.lAsk)
                                    {
                                        nMsgSellCount++;
                                    }
                                }
                            }
                                
                        }
                    }

                    // With zero or one leg there is nothing to pair, so message k002 is shown with
                    // only OK, and the method returns with all OCO state left in place.
                    if (nCount <= 1)
                    {
                        bool bShowDialog = false;
                        DialogWindow msg = new DialogWindow(bShowDialog);
                        var owner = Window.GetWindow(this);
                        if (owner != null)
                        {
                            msg.Owner = owner;
                        }
                        else
                        {
                            msg.Owner = Application.Current.MainWindow;
                        }
                        msg.txtBlock1.Text = Func.GetResource("FlashOrderBox.DialogWindow.k002", "").ToString().Replace("\\n", Environment.NewLine);
                        msg.checkBox.Visibility = Visibility.Collapsed;
                        msg.btn_ok.Visibility = Visibility.Visible;
                        msg.btn_no.Visibility = Visibility.Collapsed;

                        msg.ShowDialog();

                        return;
                    }

                    // If more than one buy leg or more than one sell leg would cross, message k001
                    // asks the user. Only an explicit No (false) stops the send; a null result
                    // goes on.
                    if (nMsgBuyCount > 1 || nMsgSellCount > 1)
                    {
                        bool bShowDialog = false;
                        DialogWindow msg = new DialogWindow(bShowDialog);
                        var owner = Window.GetWindow(this);
                        if (owner != null)
                        {
                            msg.Owner = owner;
                        }
                        else
                        {
                            msg.Owner = Application.Current.MainWindow;
                        }
                        msg.txtBlock1.Text = Func.GetResource("FlashOrderBox.DialogWindow.k001", "").ToString().Replace("\\n", Environment.NewLine);
                        msg.checkBox.Visibility = Visibility.Collapsed;
                        msg.btn_ok.Visibility = Visibility.Visible;
                        msg.btn_no.Visibility = Visibility.Visible;

                        msg.ShowDialog();

                        if(msg.DialogResult != null)
                        {
                            if (msg.DialogResult == false)
                            {
                                return;
                            }
                        }
                    }
                    
                    // The per-side dictionaries for this key are dropped before sending, while
                    // dict_oco_order keeps its list until NewOrderOCO removes it.
                    if(dict_oco_buy.ContainsKey(key))
                    {
                        dict_oco_buy.Remove(key);
                    }
                    if (dict_oco_sell.ContainsKey(key))
                    {
                        dict_oco_sell.Remove(key);
                    }
                    
                }

                // The OCO mode is turned off and uid is cleared before the orders go out, and
                // UpdateListQty then refreshes the quantity display.
                OrderSetting.EnableOCO = false;
                uid = "";
                UpdateListQty();
                if (key != "")
                {
                    NewOrderOCO(key);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns a new GUID as 32 hex digits with no hyphens, which the "N" format gives.
        /// </summary>
        private string GetGUID()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Sends each stored leg for the key in list order through TradeAPI.SendOrder, then removes
        /// the key.
        /// </summary>
        private void NewOrderOCO(string oco_key)
        {
            try
            {
                if (dict_oco_order.ContainsKey(oco_key))
                {
                    foreach(OrderData od in dict_oco_order[oco_key])
                    {
                        TradeAPI.SendOrder(od);
                    }
                    // The removal comes after the loop, so if a SendOrder call throws, the key
                    // stays stored and the exception is logged below.
                    dict_oco_order.Remove(oco_key);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void CancelOCO()
        {
            try
            {
                ClearOCOSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Discards the OCO legs for the current key without sending them, and resets the same mode
        /// flag, uid and quantity display that SendOCO resets.
        /// </summary>
        private void ClearOCOSetting()
        {
            try
            {
                if (SelectedAccount != null)
                {
                    string key = SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + Symbol;
                    if (dict_oco_buy.ContainsKey(key))
                    {
                        dict_oco_buy.Remove(key);
                    }
                    if (dict_oco_sell.ContainsKey(key))
                    {
                        dict_oco_sell.Remove(key);
                    }
                    if (dict_oco_order.ContainsKey(key))
                    {
                        dict_oco_order.Remove(key);
                    }
                }
                OrderSetting.EnableOCO = false;
                uid = "";
                UpdateListQty();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Raises compressLevel by one, with 3 as the highest level. Each press enables the
        /// decompress button, and at 3 the compress button is disabled.
        /// </summary>
        private void btn_compress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (compressLevel < 3)
                {
                    compressLevel++;
                    btn_decompress.IsEnabled = true;
                    // The ladder is re-centred and rebuilt only when a trade price and a symbol
                    // are known. Otherwise only the level and the button states change.
                    if (tradingPrice != long.MinValue && !string.IsNullOrEmpty(Symbol))
                    {
                        nCenterPrice = tradingPrice;
                        UpdateListPriceUnit(tradingPrice, Symbol);
                        UpdateListTradePrice();
                        UpdateListQty();
                        UpdateBidAskList(Symbol, AskPriceVolume, BidPriceVolume);
                        UpdateListColor(false);
                        UpdateBidAskGrid();
                    }
                }
                // Example: going from 2 to 3 rebuilds the ladder and then disables btn_compress,
                // so a further press cannot go above 3.
                if (compressLevel == 3)
                    btn_compress.IsEnabled = false;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Mirrors btn_compress_Click: lowers compressLevel to no less than 0, runs the same
        /// rebuild sequence, and disables itself at 0.
        /// </summary>
        private void btn_decompress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (compressLevel > 0)
                {
                    compressLevel--;
                    btn_compress.IsEnabled = true;
                    if (tradingPrice != long.MinValue && !string.IsNullOrEmpty(Symbol))
                    {
                        nCenterPrice = tradingPrice;
                        UpdateListPriceUnit(tradingPrice, Symbol);
                        UpdateListTradePrice();
                        UpdateListQty();
                        UpdateBidAskList(Symbol, AskPriceVolume, BidPriceVolume);
                        UpdateListColor(false);
                        UpdateBidAskGrid();
                    }
                }
                if (compressLevel == 0)
                    btn_decompress.IsEnabled = false;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The button's Tag picks a highlight style on hover: "Buy" gets BuyButton, "Sell" gets
        /// SellButton, and any other Tag keeps the current style.
        /// </summary>
        private void btn_MouseEnter(object sender, MouseEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag.ToString() == "Buy")
                btn.Style = Func.GetResource("BuyButton", null) as Style;
            else if (btn.Tag.ToString() == "Sell")
                btn.Style = Func.GetResource("SellButton", null) as Style;
        }

        /// <summary>
        /// On leave, BlackButton is applied whatever the Tag is.
        /// </summary>
        private void btn_MouseLeave(object sender, MouseEventArgs e)
        {
            Button btn = sender as Button;
            btn.Style = Func.GetResource("BlackButton", null) as Style;
        }

        /// <summary>
        /// Setting Handled to true drops typed text that contains any non-digit character.
        /// </summary>
        private void textBox_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// Returns true only when the text has no run of non-digit characters. "12" passes, "-1"
        /// and "1.5" fail, and an empty string passes because nothing matches.
        /// </summary>
        private static bool IsTextAllowed_PosInt(string text)
        {
            Regex regex = new Regex("[^0-9]+");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Shows each arrow button only when there is content to scroll to in its direction.
        /// </summary>
        private void UpdatePositionScrollButton()
        {
            try
            {
                // When the whole content fits in the viewport, both arrows are hidden.
                if (scrollViewer_position.ViewportWidth >= scrollViewer_position.ExtentWidth)
                {
                    btn_position_left.Visibility = Visibility.Collapsed;
                    btn_position_right.Visibility = Visibility.Collapsed;
                    return;
                }
                // Example with extent 500 and viewport 200: offset 0 shows only the right arrow,
                // offset 300 reaches the end and shows only the left arrow, and offset 100 shows
                // both.
                if (scrollViewer_position.HorizontalOffset == 0)
                {
                    btn_position_left.Visibility = Visibility.Collapsed;
                    btn_position_right.Visibility = Visibility.Visible;
                }
                else if (scrollViewer_position.HorizontalOffset + scrollViewer_position.ViewportWidth == scrollViewer_position.ExtentWidth)
                {
                    btn_position_left.Visibility = Visibility.Visible;
                    btn_position_right.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btn_position_left.Visibility = Visibility.Visible;
                    btn_position_right.Visibility = Visibility.Visible;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Both scroll changes and size changes can move the offset or the extent, so both call the
        /// same update.
        /// </summary>
        private void scrollViewer_position_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdatePositionScrollButton();
        }

        private void scrollViewer_position_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdatePositionScrollButton();
        }

        /// <summary>
        /// Scrolls by the fixed change_offset step, measured from the current content offset.
        /// </summary>
        private void btn_position_left_Click(object sender, RoutedEventArgs e)
        {
            scrollViewer_position.ScrollToHorizontalOffset(scrollViewer_position.ContentHorizontalOffset - change_offset);
        }

        private void btn_position_right_Click(object sender, RoutedEventArgs e)
        {
            scrollViewer_position.ScrollToHorizontalOffset(scrollViewer_position.ContentHorizontalOffset + change_offset);
        }

        /// <summary>
        /// Same arrow rules as UpdatePositionScrollButton, applied to the quote scroller.
        /// </summary>
        private void UpdateQuoteScrollButton()
        {
            try
            {
                if (scrollViewer_quote.ViewportWidth >= scrollViewer_quote.ExtentWidth)
                {
                    btn_quote_left.Visibility = Visibility.Collapsed;
                    btn_quote_right.Visibility = Visibility.Collapsed;
                    return;
                }
                if (scrollViewer_quote.HorizontalOffset == 0)
                {
                    btn_quote_left.Visibility = Visibility.Collapsed;
                    btn_quote_right.Visibility = Visibility.Visible;
                }
                else if (scrollViewer_quote.HorizontalOffset + scrollViewer_quote.ViewportWidth == scrollViewer_quote.ExtentWidth)
                {
                    btn_quote_left.Visibility = Visibility.Visible;
                    btn_quote_right.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btn_quote_left.Visibility = Visibility.Visible;
                    btn_quote_right.Visibility = Visibility.Visible;
                }
            }
            catch (Exception)
            {

            }
        }

        private void scrollViewer_quote_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateQuoteScrollButton();
        }

        private void scrollViewer_quote_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateQuoteScrollButton();
        }

        private void btn_quote_left_Click(object sender, RoutedEventArgs e)
        {
            scrollViewer_quote.ScrollToHorizontalOffset(scrollViewer_quote.ContentHorizontalOffset - change_offset);
        }

        private void btn_quote_right_Click(object sender, RoutedEventArgs e)
        {
            scrollViewer_quote.ScrollToHorizontalOffset(scrollViewer_quote.ContentHorizontalOffset + change_offset);
        }

        /// <summary>
        /// Clicking the summed quantity copies its absolute value into the number setter, so -3
        /// becomes 3. A zero sum leaves the setter unchanged.
        /// </summary>
        private void border_SumQty_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (SelectedAccount.SumQty != 0)
                    viewModel.NumberSetterControlViewModel.CurrentNumber = Math.Abs(SelectedAccount.SumQty);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary> 只留后面的品项代码年月份。</summary>
        private string ConvertFromHOT(string strSymbol)
        {
            string strRet = strSymbol;
            // IsHOT is reset on every call and later tells ConvertToHOT which alias to restore: 0
            // for none, 1 for HOT, 2 for HOT2.
            IsHOT = 0;
            string[] arry = strSymbol.Split('.');
            // Only a symbol with at least five dot-separated segments is checked. Its fifth
            // segment (index 4) decides whether it is a hot alias.
            if (arry.Length > 4)
            {
                if (arry[4] == "HOT")
                {
                    IsHOT = 1;
                    strRet = TCoreAPI.Util.GetInstrumentInfo(strSymbol).HotMonth;
                }
                else if (arry[4] == "HOT2")
                {
                    IsHOT = 2;
                    strRet = TCoreAPI.Util.GetInstrumentInfo(strSymbol).HotMonth2;
                }
            }
            return strRet;
        }

        /// <summary>
        /// Reverses ConvertFromHOT by putting ".HOT" or ".HOT2" back in place of the fifth segment.
        /// It depends on IsHOT from the latest ConvertFromHOT call, and returns the input unchanged
        /// when IsHOT is 0 or there are four or fewer segments.
        /// </summary>
        private string ConvertToHOT(string strSymbol)
        {
            string strRet = strSymbol;
            if (IsHOT > 0)
            {
                string[] arry = strRet.Split('.');
                if (arry.Length > 4)
                {
                    string strMonth = arry[4];
                    if (IsHOT == 1)
                    {
                        strRet = strRet.Replace("." + strMonth, ".HOT");
                    }
                    else if (IsHOT == 2)
                    {
                        strRet = strRet.Replace("." + strMonth, ".HOT2");
                    }
                }
            }
            return strRet;
        }
        /// <summary>
        /// A right click toggles the merge-tick popup, opening it below the clicked border with
        /// offsets -30 and 3, just as the left-click handler does.
        /// </summary>
        private void image_tick_merge_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!floatingTipMergeTick.IsOpen)
                {
                    System.Windows.Controls.Border element = sender as System.Windows.Controls.Border;
                    floatingTipMergeTick.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    floatingTipMergeTick.PlacementTarget = element;
                    floatingTipMergeTick.HorizontalOffset = -30;
                    floatingTipMergeTick.VerticalOffset = 3;
                    floatingTipMergeTick.IsOpen = true;
                }
                else
                {
                    floatingTipMergeTick.IsOpen = false;
                }
                // Marking the event handled stops it from routing further up the tree after the
                // toggle.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void image_tick_merge_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!floatingTipMergeTick.IsOpen)
                {
                    System.Windows.Controls.Border element = sender as System.Windows.Controls.Border;
                    floatingTipMergeTick.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    floatingTipMergeTick.PlacementTarget = element;
                    floatingTipMergeTick.HorizontalOffset = -30;
                    floatingTipMergeTick.VerticalOffset = 3;
                    floatingTipMergeTick.IsOpen = true;
                }
                else
                {
                    floatingTipMergeTick.IsOpen = false;
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Selects the combo box entry for the current merge tick each time the popup opens. For
        /// example, nMergeTick 3 gives index 2, and 0 or less gives index 0.
        /// </summary>
        private void FloatingTipMergeTick_Opened(object sender, EventArgs e)
        {
            try
            {
                // The handler is taken off while the index is set, so syncing the display does not
                // run cmbTick_SelectionChanged. It is attached again afterwards.
                cmbTick.SelectionChanged -= new SelectionChangedEventHandler(cmbTick_SelectionChanged);
                if (nMergeTick > 0)
                {
                    cmbTick.SelectedIndex = nMergeTick - 1;
                }
                else
                {
                    cmbTick.SelectedIndex = 0;
                }
                cmbTick.SelectionChanged += new SelectionChangedEventHandler(cmbTick_SelectionChanged);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Closes the popup when close_timer fires and stops the timer, so each start closes the
        /// popup at most once.
        /// </summary>
        private void Close_timer_Tick(object sender, EventArgs e)
        {
            floatingTipMergeTick.IsOpen = false;
            close_timer.Stop();
        }

        /// <summary>
        /// Leaving the popup or the icon restarts the countdown from zero, because Stop comes
        /// before Start.
        /// </summary>
        private void floatingTipMergeTick_MouseLeave(object sender, MouseEventArgs e)
        {
            close_timer.Stop();
            close_timer.Start();
        }

        private void floatingTipMergeTick_Closed(object sender, EventArgs e)
        {
        }

        private void image_tick_merge_MouseLeave(object sender, MouseEventArgs e)
        {
            close_timer.Stop();
            close_timer.Start();
        }

        /// <summary>
        /// Moving inside the popup stops the countdown, which keeps the popup open while it is in
        /// use.
        /// </summary>
        private void floatingTipMergeTick_MouseMove(object sender, MouseEventArgs e)
        {
            close_timer.Stop();
        }

        private void floatingTipMergeTick_LostMouseCapture(object sender, MouseEventArgs e)
        {
        }
    }
}
