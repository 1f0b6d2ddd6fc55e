/*
 * Hosts an order-entry panel: a WPF user control whose grid binds to one GreeksData instance,
 * filters its numeric inputs, and turns a button click or a window-level Enter key into a call to
 * MainControl.self.NewOrder for the selected account. It coordinates with the rest of the program
 * through static members: self, AccountSelector.self, MainControl.self and
 * MainControl.inInputFocus, which the focus handlers set so Enter stays inactive while a numeric
 * box is edited. Price type and chase type decide which chase box is visible and which chase value
 * is sent. Generated resource and settings accessors follow, then one-way converters mapping
 * integer state codes to brushes or styles.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using TCQuoteWrapperAPILib;
using TCTradeWrapperAPILib;
using System.Reflection;
using System.Windows.Media.Animation;
using NewOrderBox;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

namespace OptionSheets
{
    public partial class UserControl1 : System.Windows.Controls.UserControl 
    {
        /// <summary>
        /// Holds the most recently constructed instance; each construction overwrites it, so with
        /// several controls only the last one is reachable here.
        /// </summary>
        public static UserControl1 self = null;
        /// <summary>
        /// Single view-model shared by the grid bindings and by NewOrder and ChangePriceType, which
        /// read and write its fields directly. DataContext is assigned from it once in the
        /// constructor, so replacing this field later would not rebind the grid.
        /// </summary>
        public GreeksData greeksData = new GreeksData();

        /// <summary>
        /// Application.Current.MainWindow must exist when this runs, because its KeyDown is hooked
        /// here. The handler sits on the window rather than the control, so Enter pressed anywhere
        /// in the window reaches it unless an inner handler marks the key handled first.
        /// </summary>
        public UserControl1()
        {
            InitializeComponent();

            self = this;

            grid.DataContext = this.greeksData;

            Application.Current.MainWindow.KeyDown += MainWindow_KeyDown;
        }

        /// <summary>
        /// Enter acts as the order hotkey only while quick order is checked, and not while
        /// inInputFocus is raised by a numeric box's focus handlers, so typing a quantity and
        /// pressing Enter does not submit. The call goes through the button handler, i.e.
        /// NewOrder(false); because quick order is checked, NewOrder skips the confirmation dialog
        /// anyway.
        /// </summary>
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (MainControl.inInputFocus)
                return;

            if (e.Key == Key.Return)
            {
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
        /// Resolves the account from the selected combo item, then submits only if MainControl
        /// holds at least one buy or sell symbol; with neither, it returns silently. The
        /// confirmation dialog appears only when the call is not a hotkey and quick order is
        /// unchecked. Exceptions are logged, not rethrown, so callers get no failure signal.
        /// </summary>
        public void NewOrder(bool orderByHotKey)
        {
            try
            {
                ADIAccount account = null;
                if (AccountSelector.self.comboBox_account.SelectedItem != null)
                {
                    // The selected item is expected to be a ComboBoxItem whose Tag holds an
                    // ADIAccount; a Tag of another type leaves account null and leads to the
                    // no-account dialog below.
                    account = (AccountSelector.self.comboBox_account.SelectedItem as ComboBoxItem).Tag as ADIAccount;
                }

                if (account != null)
                {
                    if (MainControl.list_buy_symbol.Count > 0 || MainControl.list_sell_symbol.Count > 0)
                    {
                        if (!orderByHotKey)
                        {
                            if (!checkBox_quickOrder.IsChecked.Value)
                            {
                                OrderConfirmWindow orderConfirm = new OrderConfirmWindow(account.Account, greeksData.OrderQty);
                                orderConfirm.ShowDialog();

                                if (orderConfirm.DialogResult == false)
                                    return;
                            }
                        }

                        if (MainControl.self != null)
                        {
                            // ChaseType 0 sends the integer chase value (Chase), any other type
                            // the decimal one (Chase_d), matching which chase box
                            // ComboBox_SelectionChanged shows. All other arguments, including the
                            // fixed 2, are identical in both branches.
                            if (greeksData.ChaseType == 0)
                            {
                                MainControl.self.NewOrder(account, greeksData.OrderQty, greeksData.Chase, 2, greeksData.EnableSliced, greeksData.DiscloseQty, greeksData.DiscloseType, greeksData.ChaseType);
                            }
                            else
                            {
                                MainControl.self.NewOrder(account, greeksData.OrderQty, greeksData.Chase_d, 2, greeksData.EnableSliced, greeksData.DiscloseQty, greeksData.DiscloseType, greeksData.ChaseType);
                            }
                        }
                    }
                }
                else
                {
                    // Reached when no account resolved, whether nothing is selected or the Tag
                    // held something other than an ADIAccount.
                    MainControl.self.ShowDialogWindow("OrderConfirmWindow.DialogWindow.k01");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Also called with null arguments by MainWindow_KeyDown; neither argument is used, so both
        /// callers behave the same.
        /// </summary>
        public void btn_newOrder_Click(object sender, RoutedEventArgs e)
        {
            NewOrder(false);
        }

        /// <summary>
        /// Cancelling clipboard commands in the preview phase keeps pasted text from bypassing the
        /// per-character check in PreviewTextInput, which does not see pastes.
        /// </summary>
        private void IntegerUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Disallow copy/paste...
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                // Exit the way msdn says: by setting the Handled property to 'true'.
                e.Handled = true;
            }
        }

        private void IntegerUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the input handled discards it, so only text that Common.IsTextAllowed_PosInt
            // accepts reaches the box.
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// These four focus handlers maintain the static MainControl.inInputFocus flag that
        /// MainWindow_KeyDown checks; a box whose focus events aren't wired to them leaves the flag
        /// unchanged.
        /// </summary>
        private void IntegerUpDown_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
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
        /// Only types 0 and 1 are handled; any other value does nothing. Each branch runs only on
        /// an actual change, so clicking the already-selected radio button neither recomputes cost
        /// nor resets ChaseType. PriceType is set before CalcOrderCost so the recalculation sees
        /// the new type. Example: going from 0 to 1 shows the ticks label, hides the chase-type
        /// combo and forces ChaseType to 0.
        /// </summary>
        public void ChangePriceType(int type)
        {
            try
            {
                if (type == 0)
                {
                    if (greeksData.PriceType != 0)
                    {
                        greeksData.PriceType = 0;
                        MainControl.self.CalcOrderCost();
                        textBlock_ticks.Visibility = Visibility.Collapsed;
                        comboBox_tickChaseType.Visibility = Visibility.Visible;
                        // Resetting to 0 puts NewOrder back on the integer Chase path after every
                        // price-type switch.
                        greeksData.ChaseType = 0;
                    }
                }
                else if (type == 1)
                {
                    if (greeksData.PriceType != 1)
                    {
                        greeksData.PriceType = 1;
                        MainControl.self.CalcOrderCost();
                        textBlock_ticks.Visibility = Visibility.Visible;
                        comboBox_tickChaseType.Visibility = Visibility.Collapsed;
                        greeksData.ChaseType = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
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
                decimal result = 0;
                // Value is formatted and reparsed; a null Value formats as an empty string, which
                // fails to parse and leaves the box untouched.
                if (decimal.TryParse(decimalUpDown_chase.Value.ToString(), out result))
                {
                    // Truncates toward zero at two decimals instead of rounding: 1.239 → 123.9 →
                    // 123 → 1.23, and -1.239 → -1.23. A value whose hundredfold exceeds int range
                    // makes the cast throw, which the catch logs.
                    result = (decimal)(int)(result * 100) / 100;
                    // Truncation is idempotent, so a value already at two decimals comes back
                    // unchanged when written again.
                    decimalUpDown_chase.Value = result;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same clipboard block as the integer box, so pasted text cannot skip
        /// IsTextAllowed_PosNum.
        /// </summary>
        private void decimalUpDown_chase_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Disallow copy/paste...
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                // Exit the way msdn says: by setting the Handled property to 'true'.
                e.Handled = true;
            }
        }

        private void decimalUpDown_chase_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = ! Common.IsTextAllowed_PosNum(e.Text);
        }

        /// <summary>
        /// Shows the chase box that matches greeksData.ChaseType and carries the current value
        /// across so the newly shown box starts from it. To integer, the int cast truncates (2.75 →
        /// 2); to decimal, the integer copies exactly.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (greeksData.ChaseType == 0)
                {
                    this.intUpDown_chase.Visibility = Visibility.Visible;
                    this.decimalUpDown_chase.Visibility = Visibility.Collapsed;
                    // If the decimal box holds no value, reading .Value throws; the catch logs it,
                    // and the visibility switch above has already taken effect.
                    intUpDown_chase.Value = (int)decimalUpDown_chase.Value.Value;
                }
                else
                {
                    this.intUpDown_chase.Visibility = Visibility.Collapsed;
                    this.decimalUpDown_chase.Visibility = Visibility.Visible;
                    decimalUpDown_chase.Value = intUpDown_chase.Value;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Return or Escape in a numeric box moves focus to the order button, ending the box's
        /// keyboard focus. Only Return is marked handled, so it stops before the window-level
        /// KeyDown handler and cannot trigger a quick order on that same press; Escape keeps
        /// bubbling, and MainWindow_KeyDown ignores it.
        /// </summary>
        private void intUpDown_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return || e.Key == Key.Escape)
                {
                    // focus the order button after pressing Enter or Escape
                    btn_newOrder.Focus();
                    e.Handled = e.Key == Key.Return;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    namespace Properties {
        /// <summary>
        /// Typed accessor to the embedded resource table named OptionSheets.Properties.Resources in
        /// this assembly.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        internal class Resources {
        
            private static global::System.Resources.ResourceManager resourceMan;
        
            private static global::System.Globalization.CultureInfo resourceCulture;
        
            [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            internal Resources() {
            }
        
            [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
            internal static global::System.Resources.ResourceManager ResourceManager {
                get {
                    // Built on first access and cached afterwards; there is no lock, so concurrent
                    // first calls may each build one and the last assignment is kept, both loading
                    // the same table.
                    if (object.ReferenceEquals(resourceMan, null)) {
                        global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("OptionSheets.Properties.Resources", typeof(Resources).Assembly);
                        resourceMan = temp;
                    }
                    return resourceMan;
                }
            }
        
            [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
            internal static global::System.Globalization.CultureInfo Culture {
                get {
                    return resourceCulture;
                }
                set {
                    resourceCulture = value;
                }
            }
        }
    
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.6.0.0")]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
            /// <summary>
            /// The one shared instance returned by Default is wrapped by
            /// ApplicationSettingsBase.Synchronized, so access goes through a synchronized wrapper.
            /// </summary>
            private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
            public static Settings Default {
                get {
                    return defaultInstance;
                }
            }
        }
    }
}

namespace OptionSheets.Converter
{
    /// <summary>
    /// Maps an int state code to a background brush, or to a button Style for parameter "2", with
    /// the ConverterParameter string choosing the table. The value must be a boxed int; null or
    /// another type makes the cast throw. Resources are fetched with 'as', so a resource of the
    /// wrong type yields null instead of an exception.
    /// </summary>
    internal class BackgroundColorConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int nValue = (int)value;
            string nType = (string)parameter;

            // "1" and "3" share one table: codes 0–2 all give the grid-line brush, 3 and 4 the
            // limit brushes, anything else white.
            if (nType == "1"
                || nType == "3")
            {
                if (nValue == 0)
                    return I4Framework.Func.GetResource("OS_BG_GridLine", null) as SolidColorBrush;
                else if (nValue == 1)
                    return I4Framework.Func.GetResource("OS_BG_GridLine", null) as SolidColorBrush;
                else if (nValue == 2)
                    return I4Framework.Func.GetResource("OS_BG_GridLine", null) as SolidColorBrush;
                else if (nValue == 3)
                    return I4Framework.Func.GetResource("OM_BG_UpperLimit", null) as SolidColorBrush;
                else if (nValue == 4)
                    return I4Framework.Func.GetResource("OM_BG_LowerLimit", null) as SolidColorBrush;

                return System.Windows.Media.Brushes.White;
            }
            else if (nType == "2")
            {
                // "2" returns Styles rather than brushes, so it only fits a Style-typed target;
                // unknown codes fall back to the Par style, same as code 0.
                if (nValue == 0)
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_Par", null) as Style;
                else if (nValue == 1)
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_Up", null) as Style;
                else if (nValue == 2)
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_Down", null) as Style;
                else if (nValue == 3)
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_UpperLimit", null) as Style;
                else if (nValue == 4)
                    return I4Framework.Func.GetResource("OrderManager_ButtonStyle_LowerLimit", null) as Style;

                return I4Framework.Func.GetResource("OrderManager_ButtonStyle_Par", null) as Style;
            }
            else if (nType == "4")
            {
                // Parity alternates row backgrounds: 0, 2, 4 take Background1 and 1, 3 take
                // Background2. A negative odd index has remainder -1, not 0, so it also takes
                // Background2.
                if (nValue % 2 == 0) // 因為動態產生的控件index是從0->n
                    return I4Framework.Func.GetResource("Detail.Background1", null) as SolidColorBrush;
                else
                    return I4Framework.Func.GetResource("Detail.Background2", null) as SolidColorBrush;
            }
            else if (nType == "Alert")
            {
                // Only code 1 shows a background, parsed from a fixed colour literal on every
                // call; every other code is transparent.
                if (nValue == 0)
                    return Brushes.Transparent;
                else if (nValue == 1)
                    return new BrushConverter().ConvertFromString("#33F3D213") as SolidColorBrush;

                return Brushes.Transparent;
            }
            else if (nType == "Quote")
            {
                // Quote codes form two bands: 10–14 mirror 0–4, except 10–12 use the out-price
                // brush where 0–2 use the grid line. -1 is transparent, 5 and 6 share one literal
                // colour, and unlisted codes such as 7 give white.
                if (nValue == -1)
                    return Brushes.Transparent;
                else if (nValue == 0)
                    return I4Framework.Func.GetResource("OS_BG_GridLine", null) as SolidColorBrush;
                else if (nValue == 1)
                    return I4Framework.Func.GetResource("OS_BG_GridLine", null) as SolidColorBrush;
                else if (nValue == 2)
                    return I4Framework.Func.GetResource("OS_BG_GridLine", null) as SolidColorBrush;
                else if (nValue == 3)
                    return I4Framework.Func.GetResource("OM_BG_UpperLimit", null) as SolidColorBrush;
                else if (nValue == 4)
                    return I4Framework.Func.GetResource("OM_BG_LowerLimit", null) as SolidColorBrush;
                else if (nValue == 5)
                    return new BrushConverter().ConvertFromString("#296495") as SolidColorBrush; // 外圍委買
                else if (nValue == 6)
                    return new BrushConverter().ConvertFromString("#296495") as SolidColorBrush; // 外圍委賣
                else if (nValue == 10)
                    return I4Framework.Func.GetResource("OS_BG_OutPrice", null) as SolidColorBrush;
                else if (nValue == 11)
                    return I4Framework.Func.GetResource("OS_BG_OutPrice", null) as SolidColorBrush;
                else if (nValue == 12)
                    return I4Framework.Func.GetResource("OS_BG_OutPrice", null) as SolidColorBrush;
                else if (nValue == 13)
                    return I4Framework.Func.GetResource("OM_BG_UpperLimit", null) as SolidColorBrush;
                else if (nValue == 14)
                    return I4Framework.Func.GetResource("OM_BG_LowerLimit", null) as SolidColorBrush;

                return Brushes.White;
            }

            // 原始邏輯 Label
            if (nValue == 3)
                return I4Framework.Func.GetResource("OM_BG_UpperLimit_Highlight", null) as SolidColorBrush;
            else if (nValue == 4)
                return I4Framework.Func.GetResource("OM_BG_LowerLimit_Highlight", null) as SolidColorBrush;
            // Reached for any parameter not matched above, null included; codes 3 and 4 already
            // returned their highlight brushes, so every other code gets the general highlight.
            return I4Framework.Func.GetResource("OM_BG_Highlight", null) as SolidColorBrush;            
        }

        /// <summary>
        /// Throws on every call, so this converter supports only one-way bindings.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }

    /// <summary>
    /// Picks a foreground brush from the value and the ConverterParameter. Parameter "5" accepts
    /// any value with a numeric text form; every other parameter requires a boxed int, cast before
    /// its table is consulted.
    /// </summary>
    internal class ForegroundColorConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string nType = (string)parameter;

            if (nType == "5")
            {
                decimal result;
                // The parse outcome is ignored: unparseable text leaves result at 0 and yields the
                // Par brush. Examples: "1.5" → Up, "-0.2" → Down, "abc" → Par. A null value throws
                // at ToString.
                decimal.TryParse(value.ToString(), out result);
                if (result > 0)
                    return I4Framework.Func.GetResource("OM_FG_Up", null) as SolidColorBrush;
                else if (result < 0)
                    return I4Framework.Func.GetResource("OM_FG_Down", null) as SolidColorBrush;
                else
                    return I4Framework.Func.GetResource("OM_FG_Par", null) as SolidColorBrush;
            }
            else
            {
                int nValue = (int)value;

                if (nType == "1")
                {
                    if (nValue == 0)
                        return I4Framework.Func.GetResource("OM_FG_Par", null) as SolidColorBrush;
                    else if (nValue == 1)
                        return I4Framework.Func.GetResource("OM_FG_Up", null) as SolidColorBrush;
                    else if (nValue == 2)
                        return I4Framework.Func.GetResource("OM_FG_Down", null) as SolidColorBrush;
                    else if (nValue == 3)
                        return I4Framework.Func.GetResource("OM_FG_UpperLimit", null) as SolidColorBrush;
                    else if (nValue == 4)
                        return I4Framework.Func.GetResource("OM_FG_LowerLimit", null) as SolidColorBrush;

                    return I4Framework.Func.GetResource("OM_FG_Par", null) as SolidColorBrush;
                }
                else if (nType == "3")
                {
                    // "3" separates buy (1) from sell (2); other codes, including 0, give Par.
                    if (nValue == 0)
                        return I4Framework.Func.GetResource("OM_FG_Par", null) as SolidColorBrush;
                    else if (nValue == 1)
                    { 
                        SolidColorBrush test = I4Framework.Func.GetResource("OM_FG_Buy", null) as SolidColorBrush;
                        return I4Framework.Func.GetResource("OM_FG_Buy", null) as SolidColorBrush;
                    }
                    else if (nValue == 2)
                        return I4Framework.Func.GetResource("OM_FG_Sell", null) as SolidColorBrush;

                    return I4Framework.Func.GetResource("OM_FG_Par", null) as SolidColorBrush;
                }
                else if (nType == "4")
                {
                    // Code 2 uses a fixed colour literal instead of a resource; codes outside 0–2
                    // get the data grid's default foreground.
                    if (nValue == 0)
                        return I4Framework.Func.GetResource("OM_FG_Up", null) as SolidColorBrush;
                    else if (nValue == 1)
                        return I4Framework.Func.GetResource("OM_FG_Down", null) as SolidColorBrush;
                    else if (nValue == 2)
                        return (SolidColorBrush)new BrushConverter().ConvertFromString("#ff1E90FF");

                    return I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;
                }
                else if (nType == "Alert")
                {
                    // Alert foreground: 1 red, 2 lime green, everything else transparent, so the
                    // text is invisible unless an alert code is set.
                    if (nValue == 0)
                        return Brushes.Transparent;
                    else if (nValue == 1)
                        return Brushes.Red;
                    else if (nValue == 2)
                        return Brushes.LimeGreen;

                    return Brushes.Transparent;
                }
                else if (nType == "Quote")
                {
                    // Codes 10–14 share colours with 0–4, so the offset band differs only in the
                    // background BackgroundColorConverter picks. 5 and 6 get fixed brushes;
                    // anything else Par.
                    if (nValue == 0 || nValue == 10)
                        return I4Framework.Func.GetResource("OM_FG_Par", null) as SolidColorBrush;
                    else if (nValue == 1 || nValue == 11)
                        return I4Framework.Func.GetResource("OM_FG_Up", null) as SolidColorBrush;
                    else if (nValue == 2 || nValue == 12)
                        return I4Framework.Func.GetResource("OM_FG_Down", null) as SolidColorBrush;
                    else if (nValue == 3 || nValue == 13)
                        return I4Framework.Func.GetResource("OM_FG_UpperLimit", null) as SolidColorBrush; 
                    else if (nValue == 4 || nValue == 14)
                        return I4Framework.Func.GetResource("OM_FG_LowerLimit", null) as SolidColorBrush;
                    else if (nValue == 5)
                        return Brushes.Orange; // 外圍委買
                    else if (nValue == 6)
                        return Brushes.White; // 外圍委賣

                    return I4Framework.Func.GetResource("OM_FG_Par", null) as SolidColorBrush;
                }

                // 原始邏輯
                if (nValue == 1)
                    return I4Framework.Func.GetResource("OM_FG_Up_Highlight", null) as SolidColorBrush;
                else if (nValue == 2)
                    return I4Framework.Func.GetResource("OM_FG_Down_Highlight", null) as SolidColorBrush;

                // Any unmatched parameter, null included: 1 and 2 already returned their highlight
                // brushes, so all other codes get the general highlight foreground.
                return I4Framework.Func.GetResource("OM_FG_Highlight", null) as SolidColorBrush;                
            }
        }

        /// <summary>
        /// Same one-way restriction as BackgroundColorConverter.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }

    /// <summary>
    /// Ignores value, parameter and culture and always returns an empty string, so any binding
    /// through it displays blank text.
    /// </summary>
    internal class QuoteValueConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }

        /// <summary>
        /// Throws on every call, limiting this converter to one-way bindings as well.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
