/*
 * Order-entry panel for the option sheet: it binds its grid to a MyGreeksData instance and turns
 * button clicks or the Enter key into calls to MainControl.NewOrder. A KeyDown hook on the main
 * window places a quick order on Enter. The hook does nothing while MainControl.inInputFocus, set
 * and cleared by the input boxes' focus handlers, shows that the user is typing. The price type
 * and chase type choices decide which controls are visible and which chase value is sent. The
 * quick-order checkbox is saved to and restored from UserSetting.ini, and the account filter
 * checkbox rebuilds MainControl.list_filter_account.
 */
using I4Framework;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace OptionSheets
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// MainControl
        /// </summary>
        public MainControl MainControl
        {
            get { return (MainControl)GetValue(MainControlProperty); }
            set { SetValue(MainControlProperty, value); }
        }
        // Using a DependencyProperty as the backing store for MainControl.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MainControlProperty =
            DependencyProperty.Register("MainControl", typeof(MainControl), typeof(UserControl1));
        /// <summary>
        /// Bound as the grid's DataContext; NewOrder reads the quantity, chase, slicing and
        /// disclose values from it.
        /// </summary>
        public MyGreeksData greeksData;
        public UserControl1()
        {
            InitializeComponent();

            greeksData = new MyGreeksData(this);
            grid.DataContext = greeksData;


            // Subscribes to the main window, so Enter pressed anywhere in that window reaches
            // MainWindow_KeyDown; the main window must exist when this control is built.
            Application.Current.MainWindow.KeyDown += MainWindow_KeyDown;
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Stops Enter typed into a quantity or chase box from sending an order.
            if (MainControl.inInputFocus)
            {
                return;
            }

            if (e.Key == Key.Return)
            {
                // Enter only orders when quick order is checked. The call goes through
                // NewOrder(false), and with quick order on the confirm dialog is skipped anyway.
                if (checkBox_quickOrder.IsChecked.Value)
                {
                    btn_newOrder_Click(null, null);
                }
            }
        }

        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Needs a selected trading account and at least one buy or sell symbol. With no account a
        /// dialog is shown; with no symbols nothing happens. The confirm dialog only appears when
        /// the order is not by hot key and quick order is off.
        /// </summary>
        public void NewOrder(bool orderByHotKey)
        {
            try
            {
                if (MainControl.SelectTradingAccount != null)
                {
                    if (MainControl.list_buy_symbol.Count > 0 || MainControl.list_sell_symbol.Count > 0)
                    {
                        if (!orderByHotKey)
                        {
                            if (!checkBox_quickOrder.IsChecked.Value)
                            {
                                OrderConfirmWindow confirmWindow = new OrderConfirmWindow(MainControl.SelectTradingAccount.AccountId, greeksData.OrderQty, MainControl, this);
                                confirmWindow.ShowDialog();
                                // Only an explicit false result stops the order; a true or null
                                // result goes on to place it.
                                if (confirmWindow.DialogResult != null)
                                {
                                    if (confirmWindow.DialogResult.Value == false)
                                    {
                                        return;
                                    }
                                }
                            }
                        }


                        if (MainControl != null)
                        {
                            // ChaseType 0 sends the integer Chase value and any other type sends
                            // the decimal Chase_d; every other argument is the same in both calls.
                            if (greeksData.ChaseType == 0)
                            {
                                MainControl.NewOrder(MainControl.SelectTradingAccount, greeksData.OrderQty, greeksData.Chase, 2, 
                                    greeksData.EnableSliced, greeksData.DiscloseQty, greeksData.DiscloseType, greeksData.ChaseType);
                            }
                            else
                            {
                                MainControl.NewOrder(MainControl.SelectTradingAccount, greeksData.OrderQty, greeksData.Chase_d, 2,
                                    greeksData.EnableSliced, greeksData.DiscloseQty, greeksData.DiscloseType, greeksData.ChaseType);
                            }
                        }
                    }
                }
                else
                {
                    MainControl.ShowDialogWindow("OptionSheets.OrderConfirmWindow.DialogWindow.k01");
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void btn_newOrder_Click(object sender, RoutedEventArgs e)
        {
            NewOrder(false);
        }

        private void IntegerUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Clipboard commands are swallowed so text can only enter through PreviewTextInput,
            // where it is checked character by character.
            if (e.Command == ApplicationCommands.Copy ||
                e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        private void IntegerUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops any typed text that the positive-integer check
            // rejects.
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        private void IntegerUpDown_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // inInputFocus is the flag MainWindow_KeyDown checks; it has to be cleared again on
            // focus loss, or Enter would stay ignored for quick orders.
            MainControl.inInputFocus = true;
        }
        private void IntegerUpDown_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            MainControl.inInputFocus = false;
        }

        private void intUpDown_qty_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            MainControl.inInputFocus = true;
        }
        private void intUpDown_qty_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            MainControl.inInputFocus = false;
        }

        /// <summary>
        /// Nothing changes when the requested type is already current. Otherwise the type is stored
        /// and the order cost is recalculated. The tick label and chase type box swap visibility,
        /// and ChaseType goes back to 0 so the integer chase value is used again.
        /// </summary>
        public void ChangePriceType(int type)
        {
            try
            {
                if (type == 0)
                {
                    if (MainControl.PriceType != 0)
                    {
                        MainControl.PriceType = 0;
                        MainControl.CalcOrderCost();
                        textBlock_ticks.Visibility = Visibility.Hidden;
                        comboBox_tickChaseType.Visibility = Visibility.Visible;
                        greeksData.ChaseType = 0;
                    }
                }
                else if (type == 1)
                {
                    if (MainControl.PriceType != 1)
                    {
                        MainControl.PriceType = 1;
                        MainControl.CalcOrderCost();
                        textBlock_ticks.Visibility = Visibility.Visible;
                        comboBox_tickChaseType.Visibility = Visibility.Hidden;
                        greeksData.ChaseType = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void radioButton_mid_Click(object sender, RoutedEventArgs e)
        {
            ChangePriceType(0);
        }
        private void radioButton_hit_Click(object sender, RoutedEventArgs e)
        {
            ChangePriceType(1);
        }

        private void decimalUpDown_chase_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                decimal min_change_price = 0;
                // A null Value gives an empty string, so TryParse fails and the value is left as
                // it is.
                if (decimal.TryParse(decimalUpDown_chase.Value.ToString(), out min_change_price))
                {
                    // Truncates toward zero to two decimal places: 1.239 becomes 123.9, then 123,
                    // then 1.23. A value whose hundredfold is beyond the int range throws on the
                    // cast, and the exception is logged.
                    min_change_price = (decimal)(int)(min_change_price * 100) / 100;
                    decimalUpDown_chase.Value = min_change_price;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void decimalUpDown_chase_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy ||
                e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }
        private void decimalUpDown_chase_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Uses the positive-number check rather than the integer one, so the decimal box
            // accepts characters the integer boxes refuse.
            e.Handled = !TCoreAPI.Util.IsTextAllowed_PosNum(e.Text);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Carries the chase value across when the type switches. Going from decimal to
                // integer drops the fraction, so 2.75 becomes 2. A null decimal Value throws on
                // the cast, and the exception is logged.
                if (greeksData.ChaseType == 0)
                {
                    intUpDown_chase.Visibility = Visibility.Visible;
                    decimalUpDown_chase.Visibility = Visibility.Hidden;
                    intUpDown_chase.Value = (int)decimalUpDown_chase.Value;
                }
                else
                {
                    intUpDown_chase.Visibility = Visibility.Hidden;
                    decimalUpDown_chase.Visibility = Visibility.Visible;
                    decimalUpDown_chase.Value = intUpDown_chase.Value;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void intUpDown_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Both keys move focus to the order button, which raises LostKeyboardFocus and
                // clears inInputFocus. Only Enter is marked handled, so it does not bubble on to
                // MainWindow_KeyDown and place a quick order.
                if (e.Key == Key.Enter || e.Key == Key.Escape)
                {
                    btn_newOrder.Focus();
                    e.Handled = e.Key == Key.Enter;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkBox_quickOrder_Click(object sender, RoutedEventArgs e)
        {
            // The setting is written only when UserSetting.ini already exists; the file is never
            // created here, so without it the choice is not kept.
            String iniPath = Prop.AppRootPath + "UserSetting.ini";
            if (System.IO.File.Exists(iniPath))
            {
                string val = "0";
                if (checkBox_quickOrder.IsChecked == true)
                {
                    val = "1";
                }
                TCoreAPI.Util.WriteString("OptionQuoteSheets", "QuickOrder", val, iniPath, "utf-8");
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            String iniPath = Prop.AppRootPath + "UserSetting.ini";
            if (System.IO.File.Exists(iniPath))
            {
                // Reads the same section and key the click handler writes. Any value other than
                // "1", or a missing file, leaves the box unchecked.
                if (TCoreAPI.Util.ReadString("OptionQuoteSheets", "QuickOrder", "0", iniPath, "utf-8", 1024) == "1")
                {
                    checkBox_quickOrder.IsChecked = true;
                }
            }
        }

        private void checkBox_filterAccount_Click(object sender, RoutedEventArgs e)
        {
            // The list is cleared first, so unchecking leaves it empty before DoFilterAccount
            // runs.
            MainControl.list_filter_account.Clear();
            if (checkBox_filterAccount.IsChecked == true)
            {
                if (MainControl.SelectTradingAccount != null)
                {
                    // A group account adds one BrokerId-AccountId entry per sub account; any other
                    // account adds just its own entry.
                    if (MainControl.SelectTradingAccount.AccountGroupType == AccountGroupType.Group)
                    {
                        foreach (SubAccount subAccount in MainControl.SelectTradingAccount.SubAccounts)
                        {
                            MainControl.list_filter_account.Add(subAccount.BrokerId + "-" + subAccount.AccountId);
                        }
                    }
                    else
                    {
                        MainControl.list_filter_account.Add(MainControl.SelectTradingAccount.BrokerId + "-" + MainControl.SelectTradingAccount.AccountId);
                    }
                }
            }
            MainControl.DoFilterAccount();
        }
    }
}
