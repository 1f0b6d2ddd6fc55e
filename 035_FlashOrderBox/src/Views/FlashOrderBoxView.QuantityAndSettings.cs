/*
 * Code-behind for the flash order box's order-quantity entry, settings menu, layout persistence
 * and one-click position actions. Quantity changes from preset buttons, the spinner, mouse clicks
 * and typing all end in NumberSetterControlViewModel.CurrentNumber and then
 * UpdateGroupAccountOrderQty, which refreshes the total-quantity text. SetSettingItem builds the
 * checkable menu items once; Item_Click uses each item's Tag to toggle a panel and store the
 * choice with Func.SetAppCommonProperty. GetSettingString and SetSettingString write and read a
 * LayoutSave. The static INI readers share one capacity buffer size that grows and stays grown
 * across calls.
 */
using FlashOrderBox.DataModels;
using FlashOrderBox.Models;
using I4Framework;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using Color = System.Windows.Media.Color;
using ComboBox = System.Windows.Controls.ComboBox;
using MenuItem = System.Windows.Controls.MenuItem;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// FlashOrderBoxView.xaml 的互動邏輯
    /// </summary>
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        /// <summary>
        /// Handles a preset quantity button. In Add mode the button's number is added to the typed
        /// quantity, so text "5" and a button worth 10 give 15. If the text does not parse, the
        /// button's number is used alone. In any other mode the button's number replaces the
        /// quantity.
        /// </summary>
        private void btnQty_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var button = sender as Button;
                var number = GetNumber(button.Content);
                var qty = 0;
                if (viewModel.NumberSetterControlViewModel.NumberSetterOperatingType == NumberSetterOperatingTypeEnum.Add)
                {
                    if (int.TryParse(this.textBox_qty.Text, out qty))
                    {
                        viewModel.NumberSetterControlViewModel.CurrentNumber = qty + number;
                    }
                    else
                    {
                        viewModel.NumberSetterControlViewModel.CurrentNumber = number;
                    }
                }
                else
                {
                    viewModel.NumberSetterControlViewModel.CurrentNumber = number;
                }
                // Recomputes the displayed total, because per-account group quantities depend on
                // CurrentNumber.
                this.UpdateGroupAccountOrderQty();
            }
            catch (Exception exception)
            {
                this.commonLogs.Error(this, exception.Message + Environment.NewLine + exception.StackTrace);
            }
        }

        private void textBox_qty_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Selects all text on focus so the next keystroke replaces the whole quantity instead
            // of appending digits.
            this.textBox_qty.SelectAll();
            e.Handled = true;
        }


        /// <summary>
        /// Normalises whatever was typed and pushes it to the view model and the quantity label.
        /// Text that fails to parse counts as 0.
        /// </summary>
        private void textBox_qty_TextChanged(object sender, TextChangedEventArgs e)
        {

            try
            {
                var qty = 0;
                int.TryParse(this.textBox_qty.Text, out qty);
                // Limits are applied in order: at least 1, at most 99999999, then at least
                // IncrementQty. With IncrementQty 5, typing "3" becomes 5, and clearing the box
                // also becomes 5.
                if (qty < 1)
                {
                    qty = 1;
                }
                if (qty >= 99999999)
                {
                    qty = 99999999;
                }
                if (qty < IncrementQty)
                {
                    qty = IncrementQty;
                }
                viewModel.btn_ShowQty = qty.ToString();
                viewModel.NumberSetterControlViewModel.CurrentNumber = qty;
                // A caret left at index 0 after the text is rewritten would put new digits in
                // front, so it moves to the end.
                if (this.textBox_qty.CaretIndex == 0)
                {
                    this.textBox_qty.CaretIndex = this.textBox_qty.Text.Length;
                }
                this.UpdateGroupAccountOrderQty();
            }
            catch (Exception exception)
            {
                this.commonLogs.Error(this, exception.Message + Environment.NewLine + exception.StackTrace);
            }
        }

        /// <summary>
        /// A left click on the box that already has focus steps the quantity up by IncrementQty;
        /// the first click only focuses and selects all. Marking the event handled stops the
        /// TextBox from placing the caret, which would clear the selection.
        /// </summary>
        private void textBox_qty_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if(this.textBox_qty.IsFocused)
                {
                    SetQty(0);
                    this.textBox_qty.Focus();
                    this.textBox_qty.SelectAll();
                }
                else
                {
                    this.textBox_qty.Focus();
                    this.textBox_qty.SelectAll();
                }
            }
            catch (Exception exception)
            {
                this.commonLogs.Error(this, exception.Message + Environment.NewLine + exception.StackTrace);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Same as the left-click handler, but a right click on the focused box steps the quantity
        /// down.
        /// </summary>
        private void textBox_qty_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if(this.textBox_qty.IsFocused)
                {
                    SetQty(1);
                    this.textBox_qty.Focus();
                    this.textBox_qty.SelectAll();
                }
                else
                {
                    this.textBox_qty.Focus();
                    this.textBox_qty.SelectAll();
                }
            }
            catch (Exception exception)
            {
                this.commonLogs.Error(this, exception.Message + Environment.NewLine + exception.StackTrace);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Steps the typed quantity by IncrementQty. A direction of 0 adds, and any other value
        /// subtracts. The result never goes below IncrementQty, so with IncrementQty 1 a quantity
        /// of 1 stepped down gives 0 and is raised back to 1. Unparseable text counts as 0, so a
        /// step up gives IncrementQty.
        /// </summary>
        private void SetQty(int direction)
        {
            try
            {
                var qty = 0;

                int.TryParse(this.textBox_qty.Text, out qty);

                // The direction code 0 means increase, which is what the spinner's Increase maps
                // to below.
                if (direction == 0)
                {
                    qty = qty + IncrementQty;
                }
                else
                {
                    qty = qty - IncrementQty;
                }

                if (qty < IncrementQty)
                {
                    qty = IncrementQty;
                }
                viewModel.NumberSetterControlViewModel.CurrentNumber = qty;
                this.UpdateGroupAccountOrderQty();
            }
            catch (Exception exception)
            {
                this.commonLogs.Error(this, exception.Message + Environment.NewLine + exception.StackTrace);
            }
        }

        /// <summary>
        /// Routes the Xceed spinner's arrows to SetQty: Increase becomes direction 0, and Decrease
        /// becomes direction 1.
        /// </summary>
        private void spinner_qty_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                if (e.Direction == SpinDirection.Increase)
                {
                    SetQty(0);
                }
                else
                {
                    SetQty(1);
                }
            }
            catch (Exception exception)
            {
                this.commonLogs.Error(this, exception.Message + Environment.NewLine + exception.StackTrace);
            }
        }

        /// <summary>
        /// Splits the grid's actual width across its first five columns in the ratio 9:9:16:9:9.
        /// The grid must have at least five columns, or the indexer throws and the error is logged.
        /// </summary>
        private void myDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // The weights sum to 52, so a 520-pixel grid gets columns of 90, 90, 160, 90 and
                // 90 pixels.
                double[] proportions = new double[] { 9, 9, 16, 9, 9 }; // 各列的比例
                double totalProportion = 0;
                foreach (var proportion in proportions)
                {
                    totalProportion += proportion;
                }
                if (myDataGrid == null)
                {
                    return;
                }
                double datagridWidth = myDataGrid.ActualWidth;

                myDataGrid.Columns[0].Width = new DataGridLength(datagridWidth * proportions[0] / totalProportion);
                myDataGrid.Columns[1].Width = new DataGridLength(datagridWidth * proportions[1] / totalProportion);
                myDataGrid.Columns[2].Width = new DataGridLength(datagridWidth * proportions[2] / totalProportion);
                myDataGrid.Columns[3].Width = new DataGridLength(datagridWidth * proportions[3] / totalProportion);
                myDataGrid.Columns[4].Width = new DataGridLength(datagridWidth * proportions[4] / totalProportion);
                // Layout is forced before ChangeSize so that it sees the new column widths.
                myDataGrid.UpdateLayout();
                this.ChangeSize();
            }
            catch (Exception exception)
            {
                this.commonLogs.Error(this, exception.Message + Environment.NewLine + exception.StackTrace);
            }
        }

        /// <summary>
        /// 變更窗口標題
        /// </summary>
        private void ChangeWindowTitle()
        {
            // Tag is set through the dispatcher because the caller may be on another thread.
            // Invoke blocks until the Background-priority work has run.
            this.Dispatcher.Invoke(() =>
            {
                if (this.m_symbolInfoBase == null)
                {
                    this.Tag = NoSymbolString;
                }
                else
                {
                    // The fallback order is the symbol's display name, then the raw Symbol string,
                    // then NoSymbolString.
                    this.Tag = string.IsNullOrEmpty(this.m_symbolInfoBase.Name) ? string.IsNullOrEmpty(Symbol) ? NoSymbolString : Symbol : this.m_symbolInfoBase.Name;
                }
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// 获取 ini 文件内所有 section 的名称
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>section 名称</returns>
        public static string[] ReadSections(string filePath)
        {
            // Retries with a larger buffer until the whole list fits. The buffer is filled with
            // section names separated by null characters.
            while (true)
            {
                char[] chars = new char[capacity];
                int length = GetPrivateProfileString(section: null, key: null, defaultValue: "", returnString: chars,
                    size: capacity, filePath: filePath);
                // A length of 0 means no sections were returned, for example when the file is
                // missing or empty, and null is returned rather than an empty array.
                if (length == 0)
                {
                    return null;
                }

                // A length close to the capacity means the list may have been cut off. Only a
                // clearly shorter result is accepted; otherwise capacity doubles and the read
                // repeats.
                if (length < capacity - 2)
                {
                    string s = new string(chars, 0, length);
                    // new char[1] is a single '\0', so this splits on the null separators and
                    // drops the empty entries from the trailing terminators.
                    return s.Split(new char[1], StringSplitOptions.RemoveEmptyEntries);
                }

                // capacity is shared static state, so the larger size also applies to later
                // ReadSections, ReadKeys and ReadValue calls.
                capacity *= 2;
            }
        }

        /// <summary>
        /// 获取ini内节点单个键的值
        /// </summary>
        /// <param name="section">例：[config]需getkey的用装config表示</param>
        /// <param name="key"></param>
        /// <param name="filePath"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static string ReadValue(string section, string key, string filePath, string defaultValue = "")
        {
            // Uses the current shared capacity as the buffer size. The returned length is ignored,
            // so the result is whatever fits in that buffer, and defaultValue is returned when the
            // key is absent.
            StringBuilder temp = new StringBuilder(capacity);
            GetPrivateProfileString(section, key, defaultValue, temp, temp.Capacity, filePath);
            return temp.ToString();
        }

        /// <summary>
        /// 获取指定 section 的 键（key）
        /// </summary>
        /// <returns></returns>
        public static string[] ReadKeys(string section, string filePath)
        {
            // Same growing-buffer loop as ReadSections, but with a section given and a null key,
            // so the buffer receives that section's key names separated by nulls.
            while (true)
            {
                char[] chars = new char[capacity];

                int length = GetPrivateProfileString(section, key: null, defaultValue: "", returnString: chars,
                    size: capacity, filePath: filePath);
                // Null rather than an empty array signals that the section has no keys or does not
                // exist.
                if (length == 0)
                {
                    return null;
                }

                if (length < capacity - 2)
                {
                    string s = new string(chars, 0, length);
                    return s.Split(new char[1], StringSplitOptions.RemoveEmptyEntries);
                }

                capacity *= 2;
            }
        }



        private void Change_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the number-setter popup, so the same button both opens and closes it.
            PART_NumberSetterControlPopup.IsOpen = !(PART_NumberSetterControlPopup.IsOpen);
        }

        /// <summary>
        /// Called when the number-setter control reports it has closed. It hides the popup so its
        /// open state matches.
        /// </summary>
        private void PART_NumberSetterControl_Closed(NumberSetterControl arg1)
        {
            PART_NumberSetterControlPopup.IsOpen = false;
        }

        /// <summary>
        /// Tears the view down once; the isDisposed flag makes repeated calls do nothing. Every API
        /// and service event handler is detached first, then base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            if (this.isDisposed)
            {
                return;
            }
            this.isDisposed = true;
            // Drops the quote subscription for the current symbol before the event handlers are
            // removed.
            DoUnSubSymbol(this.Symbol);
            QuoteAPI.OnQuoteData -= QuoteAPI_OnQuoteData;
            QuoteAPI.OnGreeksData -= QuoteAPI_OnGreeksData;
            TradeAPI.OnPosition -= TradeAPI_OnPosition;
            TradeAPI.OnPositionRemove -= TradeAPI_OnPositionRemove;
            TradeAPI.OnGrpAcctPosition -= TradeAPI_OnGrpAcctPosition;
            TradeAPI.OnGrpAcctPositionRemove -= TradeAPI_OnGrpAcctPositionRemove;
            TradeAPI.OnExecutionReport -= this.TradeAPI_OnExecutionReport;
            TradeAPI.OnQueryExecutionReport -= this.TradeAPI_OnQueryExecutionReport;
            TradeAPI.OnBalanceMargin -= this.TradeAPI_OnBalanceMargin;
            TradeAPI.OnAccountUpdate -= this.OnAccountUpdate;
            viewModel.NumberSetterControlViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            FlashOrderBoxModule.OrderService.OnPosition -= OnPositionTrack;

            if (this.changeSymbolPlatform != null)
            {
                // Only subscribed when symbol sync was on at open time, hence the null check.
                this.changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
            }

            base.Dispose();
        }

        /// <summary>
        /// Builds the saved layout string. If the current symbol converts to an empty string, the
        /// last setting received by SetSettingString is returned unchanged, so a view with no
        /// symbol keeps its earlier layout.
        /// </summary>
        public override string GetSettingString()
        {
            var layoutSave = new LayoutSave();
            layoutSave.Symbol = this.ConvertToHOT(this.Symbol);
            if (string.IsNullOrEmpty(layoutSave.Symbol)) return this.m_setting;

            layoutSave.NumberSetterOperatingType = viewModel.NumberSetterControlViewModel.NumberSetterOperatingType;
            // Tag is a UI property, so it is read synchronously on the dispatcher thread in case
            // this is called from elsewhere.
            this.Dispatcher.Invoke(() =>
            {
                layoutSave.Tag = this.Tag == null ? NoSymbolString : this.Tag.ToString();
            });

            if (this.m_tradingAccount != null)
            {
                layoutSave.AccountKey = this.m_tradingAccount.ToString();
            }
            // Stored as "1" or "0"; SetSettingString treats only "1" as true.
            layoutSave.SyncSymbol = SyncSymbol ? "1" : "0";
            return layoutSave.Serializable();
        }

        /// <summary>
        /// Asks the trade API for active order reports on the current symbol and account. Results
        /// arrive later through Temp_QueryActiveReports. It does nothing until both an account and
        /// symbol info exist.
        /// </summary>
        private void QueryExecutionReport()
        {
            if (m_tradingAccount == null)
            {
                return;
            }

            if (this.symbolInfo == null)
            {
                return;
            }

            // The market code is the third dot-separated part of Symbol. A symbol with fewer than
            // three parts throws here.
            var market = Symbol.Split('.')[2];
            TradeAPI.QueryActiveReports(
                market, this.symbolInfo.SymbolType, this.SelectedAccount.BrokerID, this.SelectedAccount.Account,
                new HashSet<string> { Symbol }, string.Empty, Temp_QueryActiveReports);
        }

        /// <summary>
        /// Creates the six settings menu items only on the first call, with each check mark taken
        /// from its saved "1"/"0" flag. Later calls only hand the existing list to the MDI window
        /// again.
        /// </summary>
        private void SetSettingItem()
        {
            if (this.list_menuItem.Count == 0)
            {
                MenuItem menu;

                menu = new MenuItem();
                this.list_menuItem.Add(menu);
                menu.IsCheckable = true;
                // StaysOpenOnClick lets the user toggle several options without reopening the
                // menu.
                menu.StaysOpenOnClick = true;
                if (this.FlashOrderBox_ShowQuoteInfo == "1")
                {
                    menu.IsChecked = true;
                }
                menu.Header = $"{I4Framework.Func.GetResource("FlashOrderBox.Menu2", "显示行情总列")}";
                // The Tag string is the key that Item_Click switches on, so the two must match
                // exactly.
                menu.Tag = "QuoteInfo";
                menu.Click += Item_Click;

                menu = new MenuItem();
                this.list_menuItem.Add(menu);
                menu.IsCheckable = true;
                menu.StaysOpenOnClick = true;
                if (this.FlashOrderBox_ShowMarketBidAskButton == "1")
                {
                    menu.IsChecked = true;
                }
                menu.Header = $"{I4Framework.Func.GetResource("FlashOrderBox.Menu8", "显示市价买卖按钮")}";
                menu.Tag = "MarketBidAskButton";
                menu.Click += Item_Click;

                menu = new MenuItem();
                this.list_menuItem.Add(menu);
                menu.IsCheckable = true;
                menu.StaysOpenOnClick = true;
                if (this.FlashOrderBox_ShowBidAskButton == "1")
                {
                    menu.IsChecked = true;
                }
                menu.Header = $"{I4Framework.Func.GetResource("FlashOrderBox.Menu3", "显示最佳买卖价下单按钮")}";
                menu.Tag = "BidAskButton";
                menu.Click += Item_Click;

                menu = new MenuItem();
                this.list_menuItem.Add(menu);
                menu.IsCheckable = true;
                menu.StaysOpenOnClick = true;
                if (this.FlashOrderBox_ShowFlatReverseButton == "1")
                {
                    menu.IsChecked = true;
                }
                menu.Header = $"{I4Framework.Func.GetResource("FlashOrderBox.Menu4", "显示全平反向按钮")}";
                menu.Tag = "FlatReverseButton";
                menu.Click += Item_Click;

                menu = new MenuItem();
                this.list_menuItem.Add(menu);
                menu.IsCheckable = true;
                menu.StaysOpenOnClick = true;
                if (this.FlashOrderBox_ShowPositionGreeks == "1")
                {
                    menu.IsChecked = true;
                }
                menu.Header = $"{I4Framework.Func.GetResource("FlashOrderBox.Menu5", "显示持仓 greeks 损益 (期权合约)")}";
                menu.Tag = "PositionGreeks";
                menu.Click += Item_Click;

                menu = new MenuItem();
                this.list_menuItem.Add(menu);
                menu.IsCheckable = true;
                menu.StaysOpenOnClick = true;
                if (this.FlashOrderBox_AutoCenterPrice == "1")
                {
                    menu.IsChecked = true;
                }
                menu.Header = $"{I4Framework.Func.GetResource("FlashOrderBox.Menu9", "中间价自动至中")}";
                menu.Tag = "AutoCenterMidPrice";
                menu.Click += Item_Click;
            }

            // Without a host window the items are built but not shown.
            if (this.mdiWindow != null)
            {
                this.mdiWindow.SetSettingItem(this.list_menuItem);
            }
        }

        /// <summary>
        /// 設定選項被點擊時製作的效果
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            // Each case shows or hides a panel according to the new check state and saves the
            // choice under the property name that SetSettingItem reads its flags from.
            var menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                var tag = menuItem.Tag.ToString();
                switch (tag)
                {
                    case "QuoteInfo":
                        {
                            if (menuItem.IsChecked == true)
                            {
                                this.border_quoteSummary.Visibility = Visibility.Visible;
                                Func.SetAppCommonProperty("FlashOrderBox_ShowQuoteInfo", "1");
                            }
                            else
                            {
                                this.border_quoteSummary.Visibility = Visibility.Collapsed;
                                Func.SetAppCommonProperty("FlashOrderBox_ShowQuoteInfo", "0");
                            }
                        }
                        break;

                    case "MarketBidAskButton":
                        {
                            if (menuItem.IsChecked == true)
                            {
                                this.grid_market_bid_ask_button.Visibility = Visibility.Visible;
                                Func.SetAppCommonProperty("FlashOrderBox_ShowMarketBidAskButton", "1");
                            }
                            else
                            {
                                this.grid_market_bid_ask_button.Visibility = Visibility.Collapsed;
                                Func.SetAppCommonProperty("FlashOrderBox_ShowMarketBidAskButton", "0");
                            }
                        }
                        break;
                    case "BidAskButton":
                        {
                            if (menuItem.IsChecked == true)
                            {
                                this.grid_buy_sell_button.Visibility = Visibility.Visible;
                                Func.SetAppCommonProperty("FlashOrderBox_ShowBidAskButton", "1");
                            }
                            else
                            {
                                this.grid_buy_sell_button.Visibility = Visibility.Collapsed;
                                Func.SetAppCommonProperty("FlashOrderBox_ShowBidAskButton", "0");
                            }
                        }
                        break;
                    case "FlatReverseButton":
                        {
                            if (menuItem.IsChecked == true)
                            {
                                this.grid_flat_reverse.Visibility = Visibility.Visible;
                                Func.SetAppCommonProperty("FlashOrderBox_ShowFlatReverseButton", "1");
                            }
                            else
                            {
                                this.grid_flat_reverse.Visibility = Visibility.Collapsed;
                                Func.SetAppCommonProperty("FlashOrderBox_ShowFlatReverseButton", "0");
                            }
                        }
                        break;
                    case "PositionGreeks":
                        {
                            if (menuItem.IsChecked == true)
                            {
                                // The four greeks columns are widened only for symbols starting
                                // with "TC.O". For other symbols the setting is still saved, but
                                // the columns keep their current width.
                                if (!string.IsNullOrEmpty(this.Symbol) && this.Symbol.StartsWith("TC.O"))
                                {
                                    this.PART_MarginGrid.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
                                    this.PART_MarginGrid.ColumnDefinitions[4].Width = new GridLength(1, GridUnitType.Star);
                                    this.PART_MarginGrid.ColumnDefinitions[5].Width = new GridLength(1, GridUnitType.Star);
                                    this.PART_MarginGrid.ColumnDefinitions[6].Width = new GridLength(1, GridUnitType.Star);
                                }
                                Func.SetAppCommonProperty("FlashOrderBox_ShowPositionGreeks", "1");
                            }
                            else
                            {
                                // Unchecking always collapses the columns to zero width, whatever
                                // the symbol.
                                this.PART_MarginGrid.ColumnDefinitions[3].Width = new GridLength(0);
                                this.PART_MarginGrid.ColumnDefinitions[4].Width = new GridLength(0);
                                this.PART_MarginGrid.ColumnDefinitions[5].Width = new GridLength(0);
                                this.PART_MarginGrid.ColumnDefinitions[6].Width = new GridLength(0);
                                Func.SetAppCommonProperty("FlashOrderBox_ShowPositionGreeks", "0");
                            }
                        }
                        break;
                    case "AutoCenterMidPrice":
                        {
                            if (menuItem.IsChecked == true)
                            {
                                // Unlike the other cases, this one also updates its field, and
                                // turning it on recentres on the mid price straight away.
                                this.FlashOrderBox_AutoCenterPrice = "1";
                                ToMidPrice();
                            }
                            else
                            {
                                this.FlashOrderBox_AutoCenterPrice = "0";
                            }
                            Func.SetAppCommonProperty("FlashOrderBox_AutoCenterPrice", this.FlashOrderBox_AutoCenterPrice);
                        }
                        break;

                }
            }
        }

        /// <summary>
        /// Restores a layout written by GetSettingString. The raw string is kept first, so
        /// GetSettingString can return it while no symbol is set.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            this.m_setting = setting;
            layoutSave = layoutSave.Deserializable<LayoutSave>(setting);
            viewModel.NumberSetterControlViewModel.NumberSetterOperatingType = layoutSave.NumberSetterOperatingType;

            // The account is replaced only when one is already selected and the saved layout names
            // one; otherwise the current account stays.
            if (this.m_tradingAccount != null && layoutSave.AccountKey != null)
            {
                this.m_tradingAccount = AccountAPI.GetTradingAccount(layoutSave.AccountKey);
            }

            if (!string.IsNullOrEmpty(layoutSave.Symbol))
            {
                // An unknown saved symbol leaves symbolInfo as it was, so ApplySymbol below may
                // reapply the previous symbol.
                var symbolInfobase = this.SymbolInfoService.GetSymbolInfo(layoutSave.Symbol);
                if (symbolInfobase != null)
                {
                    this.symbolInfo = symbolInfobase;
                    this.UpdateGroupAccountEnableStatus();
                }
            }
            // Tag must be set on the UI thread, so this blocks until the dispatcher has applied
            // it.
            this.Dispatcher.Invoke(() =>
            {
                this.Tag = layoutSave.Tag;
            });
            if (layoutSave.SyncSymbol == "1")
            {
                this.SyncSymbol = true;
            }
            else
            {
                this.SyncSymbol = false;
            }
            if (this.symbolInfo != null)
            {
                this.ApplySymbol(this.symbolInfo);
            }
        }

        /// <summary>
        /// Enables a group's sub-accounts whose AccountType contains the letter that matches the
        /// symbol's prefix: S for "TC.S", F for "TC.F", O for "TC.O". An AccountType of "SF" is
        /// enabled for a "TC.F" symbol. Every other account, and every account for other prefixes,
        /// is disabled through both flags.
        /// </summary>
        private void UpdateGroupAccountEnableStatus()
        {
            if (this.symbolInfo != null)
            {
                foreach (var item in this.accountDatas)
                {
                    if (this.Symbol.StartsWith("TC.S") && item.AccountType.Contains("S"))
                    {
                        item.IsEnabled = true;
                        item.Enable = true;
                    }
                    else if (this.Symbol.StartsWith("TC.F") && item.AccountType.Contains("F"))
                    {
                        item.IsEnabled = true;
                        item.Enable = true;
                    }
                    else if (this.Symbol.StartsWith("TC.O") && item.AccountType.Contains("O"))
                    {
                        item.IsEnabled = true;
                        item.Enable = true;
                    }
                    else
                    {
                        item.IsEnabled = false;
                        item.Enable = false;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the total-quantity label. For a group account it asks every sub-account to
        /// recompute its quantity and sums only the enabled ones; enabled accounts with 3 and 5
        /// show 8. For other accounts it shows CurrentNumber.
        /// </summary>
        public void UpdateGroupAccountOrderQty()
        {
            if (this.m_tradingAccount != null && this.m_tradingAccount.AccountGroupType == AccountGroupType.Group)
            {
                var total_qty = 0;
                foreach (var item in this.accountDatas)
                {
                    item.CalcOrderQty();
                    if (item.Enable)
                    {
                        total_qty += item.OrderQty;
                    }
                }

                // The sum is captured now, but the label changes at ContextIdle priority, after
                // pending input and layout work.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    this.text_totalOrderQty.Text = total_qty.ToString();
                }));
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    // CurrentNumber is read when the deferred delegate runs, not when this method
                    // is called.
                    this.text_totalOrderQty.Text = viewModel.NumberSetterControlViewModel.CurrentNumber.ToString();
                }));
            }
        }

        /// <summary>
        /// Applies the arguments the widget was opened with. The base implementation runs first,
        /// and broker or account overrides are taken only when non-empty.
        /// </summary>
        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            base.SetOpenParameter(openWidgetEventPlatformArgs);
            this.channel = openWidgetEventPlatformArgs.Guid;
            var m_broker = openWidgetEventPlatformArgs.BrokerId;
            var m_account = openWidgetEventPlatformArgs.AccountId;
            if (!string.IsNullOrEmpty(m_broker))
            {
                this.m_broker = m_broker;
            }
            if (!string.IsNullOrEmpty(m_account))
            {
                this.m_account = m_account;
            }
            this.SyncSymbol = openWidgetEventPlatformArgs.SyncSymbol;
            // The symbol-change subscription made here is the one Dispose removes.
            if (this.SyncSymbol && changeSymbolPlatform != null)
            {
                changeSymbolPlatform.Subscribe(OnChangeSymbol);
            }
            // Tells the symbol search about the sync setting after SyncSymbol has been set.
            this.SendSetSyncSymbolMessageToSymbolSearch();
        }

        /// <summary>
        /// A new tab switches to the passed symbol only when the parameter is a SymbolInfoBase; any
        /// other parameter is ignored.
        /// </summary>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            if (parameter is SymbolInfoBase symbolInfoBase)
            {
                this.ApplySymbol(symbolInfoBase);
            }
        }

        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            // Runs OnSymbolClassificationsUpdate on a new background thread, so the UI thread is
            // not blocked.
            new Thread(() =>
            {
                this.OnSymbolClassificationsUpdate();
            }).Start();


        }

        /// <summary>
        /// The horizontal scroll bar is shown only while the pointer is over the viewer.
        /// </summary>
        private void ScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as ScrollViewer).HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        private void ScrollViewer_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as ScrollViewer).HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// The vertical wheel scrolls sideways. A wheel-up delta of 120 moves the view 120 units to
        /// the left.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            (sender as ScrollViewer).ScrollToHorizontalOffset((sender as ScrollViewer).HorizontalOffset - e.Delta);
        }

        /// <summary>
        /// Sends a market order that reverses the net position of the selected account on this
        /// symbol. It does nothing when there is no account, no symbol, or a net quantity of 0.
        /// </summary>
        private void btn_reverse_Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedAccount != null && !string.IsNullOrEmpty(this.Symbol) && this.SelectedAccount.SumQty != 0)
            {
                // Both combo boxes must have a ComboBoxItem selected whose Tag parses, or the
                // handler throws.
                var pe = int.Parse((combobox_PositionEffect.SelectedItem as ComboBoxItem).Tag.ToString());



                var tif = (combobox_TimeInForce.SelectedItem as ComboBoxItem).Tag.ToString();
                TimeInForce actiontif = TimeInForce.None;
                // Tag strings map onto TimeInForce values, with "TFXQ" mapping to FillAndKill. An
                // unrecognised tag leaves TimeInForce.None.
                switch (tif)
                {
                    case "ROD":
                        actiontif = TimeInForce.ROD;
                        break;
                    case "IOC":
                        actiontif = TimeInForce.IOC;
                        break;
                    case "FOK":
                        actiontif = TimeInForce.FOK;
                        break;
                    case "GTC":
                        actiontif = TimeInForce.GTC;
                        break;
                    case "GTD":
                        actiontif = TimeInForce.GTD;
                        break;
                    case "OPG":
                        actiontif = TimeInForce.OPG;
                        break;
                    case "TFXQ":
                        actiontif = TimeInForce.FillAndKill;
                        break;
                }
                var json = new JObject();
                // UserKey3 marks the order as coming from this view.
                json["UserKey3"] = "FlashOrderBoxView";
                this.TradeAPI.ReverseNetPosition(this.SelectedAccount.BrokerID, this.SelectedAccount.Account,
                    Symbol,
                OrderType.MARKET,
                actiontif, json.ToString(Newtonsoft.Json.Formatting.None));
            }
        }

        /// <summary>
        /// Sends a market order that closes all positions of the selected account on this symbol.
        /// It runs when either the long or the short quantity is non-zero, unlike reverse, which
        /// checks the net quantity.
        /// </summary>
        private void btn_flat_Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedAccount != null && !string.IsNullOrEmpty(this.Symbol))
            {
                if (this.SelectedAccount.LongQty != 0 || this.SelectedAccount.ShortQty != 0)
                {
                    var pe = int.Parse((combobox_PositionEffect.SelectedItem as ComboBoxItem).Tag.ToString());


                    // Time in force comes from the same Tag mapping as btn_reverse_Click; an
                    // unrecognised tag leaves TimeInForce.None.
                    var tif = (combobox_TimeInForce.SelectedItem as ComboBoxItem).Tag.ToString();
                    TimeInForce actiontif = TimeInForce.None;
                    switch (tif)
                    {
                        case "ROD":
                            actiontif = TimeInForce.ROD;
                            break;
                        case "IOC":
                            actiontif = TimeInForce.IOC;
                            break;
                        case "FOK":
                            actiontif = TimeInForce.FOK;
                            break;
                        case "GTC":
                            actiontif = TimeInForce.GTC;
                            break;
                        case "GTD":
                            actiontif = TimeInForce.GTD;
                            break;
                        case "OPG":
                            actiontif = TimeInForce.OPG;
                            break;
                        case "TFXQ":
                            actiontif = TimeInForce.FillAndKill;
                            break;
                    }
                    var json = new JObject();
                    json["UserKey3"] = "FlashOrderBoxView";
                    this.TradeAPI.CloseAllPosition(this.SelectedAccount.BrokerID, this.SelectedAccount.Account, Symbol,
                        OrderType.MARKET, actiontif, json.ToString(Newtonsoft.Json.Formatting.None));
                }
            }
        }
    }
}
