/*
 * Code-behind for an option-chain quote panel that lets the user step a simulated underlying
 * position and builds per-expiry volatility, skew, greeks and P&L cells at run time. The
 * constructor takes the view model from the DataContext, and SetParent supplies the owning view
 * whose settings and event platform the click handler publishes through. While the hover spinner
 * is shown, each integer that lands in the quantity box is sent to the order service.
 * AddMontageData builds the P&L grid once, then rebuilds the expiry and greeks grids when the
 * expiry list changes, binding each cell to a data object cached by label in the public
 * dictionaries.
 */
using I4Framework;
using OptionChains.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace OptionChains.Views
{
    /// <summary>
    /// TargetQuoteView.xaml 的互動邏輯
    /// </summary>
    public partial class TargetQuoteView : UserControl
    {
        private static readonly ICommonLogs commonLogs = OptionChainsModule.CommonLogs;
        /// <summary>
        /// Last expiry list passed to AddMontageData, stored without the appended Total label, so
        /// the next call can tell whether the expiry columns must be rebuilt.
        /// </summary>
        private List<string> m_list_month = new List<string>();

        /// <summary>
        /// Owning view; border_MouseLeftButtonDown reads its gobalSetting and eventPlatformFactory,
        /// so SetParent must run before a click arrives while a symbol is set.
        /// </summary>
        public OptionChainsView parent;
        public OptionChains.ViewModels.TargetQuoteViewModel viewModel;

        /// <summary>
        /// Binding sources for the expiry grid, keyed by the full expiry label. Entries are reused
        /// across rebuilds, so cells recreated for the same label bind to the same object.
        /// </summary>
        public Dictionary<string, ExpiryData> dict_expiryData = new Dictionary<string, ExpiryData>();
        /// <summary>
        /// Greeks sources for the total grid, keyed by expiry label plus one entry under "Total".
        /// They are kept apart from the today dictionary so the two grids never share an object.
        /// </summary>
        public Dictionary<string, MoneyGreeksData> dict_totalMoneyGreeksData = new Dictionary<string, MoneyGreeksData>();
        public Dictionary<string, MoneyGreeksData> dict_todayMoneyGreeksData = new Dictionary<string, MoneyGreeksData>();
        /// <summary>
        /// P&amp;L binding sources keyed by "Yd", "Td" and "Total".
        /// </summary>
        public Dictionary<string, PLData> dict_plData = new Dictionary<string, PLData>();

        /// <summary>
        /// Guards the one-time construction of the P&amp;L cells in AddMontageData.
        /// </summary>
        bool isFirstTime =true;

        public TargetQuoteView()
        {
            InitializeComponent();
            // The cast yields null if DataContext is not a TargetQuoteViewModel, and the next line
            // would then throw NullReferenceException. It must follow InitializeComponent, which
            // runs the XAML that can set DataContext.
            viewModel = this.DataContext as OptionChains.ViewModels.TargetQuoteViewModel;
            viewModel.SetServiceEvents();
            viewModel.view = this;
        }

        /// <summary>
        /// Gives the view and its view model the same parent reference, so both sides reach the
        /// owning view's settings and event platform.
        /// </summary>
        public void SetParent(OptionChainsView p)
        {
            parent = p;
            viewModel.parent = p;
        }

        public void SubSymbol(string symbol)
        {
            // Assigns only on a real change, so repeating the current symbol leaves the view model
            // untouched.
            if (viewModel.Symbol != symbol)
            {
                viewModel.Symbol = symbol;
            }
        }

        /// <summary>
        /// An empty symbol makes border_MouseLeftButtonDown ignore clicks.
        /// </summary>
        public void UnSubSymbol()
        {
            viewModel.Symbol = "";
        }

        public void Dispose()
        {
            // Message registrations are dropped before the symbol is cleared.
            I4Framework.Func.UnRegisterAllMessage(this);
            UnSubSymbol();
        }

        #region Montage Grid

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }
        
        #endregion
        
        #region SIM QTY

        #region SIM QTY Mouse Events
        private void border_SIMQty_MouseMove(object sender, MouseEventArgs e)
        {
            // The handler is attached only while the spinner is visible. spinner_simqty_MouseLeave
            // detaches it, so text that changes while the spinner is hidden is not sent as a
            // simulated position.
            if (this.spinner_simqty.Visibility != Visibility.Visible)
            {
                // Removing before adding keeps exactly one subscription. Removing a handler that
                // was never attached does nothing, so repeated mouse moves cannot stack handlers.
                textBox_simqty.TextChanged -= textBox_simqty_TextChanged;
                textBox_simqty.TextChanged += textBox_simqty_TextChanged;
             
                spinner_simqty.Visibility = Visibility.Visible;
            }
        }
        #endregion
        #region SIM QTY Spinner
        //SIM QTY Up Down Button Click
        private void spinner_simqty_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            // Symbols starting with "TC.S" step by 100 and all others by 1. For example, 300
            // becomes 400 on Increase for a "TC.S" symbol, and 7 becomes 6 on Decrease for any
            // other symbol.
            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
            {
                if (viewModel.Symbol.StartsWith("TC.S"))
                {
                    viewModel.Position_SIM_Underlying += 100;
                }
                else
                {
                    viewModel.Position_SIM_Underlying += 1;
                }              
            }
            else
            {
                if (viewModel.Symbol.StartsWith("TC.S"))
                {
                    viewModel.Position_SIM_Underlying -= 100;
                }
                else
                {
                    viewModel.Position_SIM_Underlying -= 1;
                }
            }
        }

        /// <summary>
        /// Fires for each edit while attached. Text that is not a whole int, such as "" or a lone
        /// "-", fails TryParse and nothing is sent. Text "-5" sends -5.
        /// </summary>
        private void textBox_simqty_TextChanged(object sender, TextChangedEventArgs e)
        {
            int v = 0;
            if(int.TryParse(textBox_simqty.Text, out v))
            {
                // The order service receives RealSymbol, not the displayed Symbol, so the
                // simulated position is keyed by that value.
                OptionChainsModule.OrderService.SetSimPosition(viewModel.RealSymbol, v, null);
                commonLogs.Debug(this, "SetSimPosition symbol=" + viewModel.RealSymbol + " qty=" + v);
            }
        }
       
        #endregion
        /// <summary>
        /// The first click only focuses the box and selects its text. A left click on an already
        /// focused box also raises the quantity by the same step as the spinner, 100 for "TC.S"
        /// symbols and 1 otherwise.
        /// </summary>
        private void textBox_simqty_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (textBox_simqty.IsFocused)
            {
                if (viewModel.Symbol.StartsWith("TC.S"))
                {
                    viewModel.Position_SIM_Underlying += 100;
                }
                else
                {
                    viewModel.Position_SIM_Underlying += 1;
                }
                // Focus and selection are reapplied after the step, so the next typed digits
                // replace the whole value.
                textBox_simqty.Focus();
                textBox_simqty.SelectAll();
            }
            else
            {
                textBox_simqty.Focus();
                textBox_simqty.SelectAll();
            }
        }

        /// <summary>
        /// Mirrors the left-click handler: a right click on a focused box lowers the quantity by
        /// the symbol's step, and an unfocused box only gets focus and selection.
        /// </summary>
        private void textBox_simqty_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With the context menu cleared, a right click on this box steps the value instead of
            // opening a menu.
            textBox_simqty.ContextMenu = null;

            if (textBox_simqty.IsFocused)
            {
                if (viewModel.Symbol.StartsWith("TC.S"))
                {
                    viewModel.Position_SIM_Underlying -= 100;
                }
                else
                {
                    viewModel.Position_SIM_Underlying -= 1;
                }
              
                textBox_simqty.Focus();
                textBox_simqty.SelectAll();
            }
            else
            {
                textBox_simqty.Focus();
                textBox_simqty.SelectAll();
            }
        }

        private void border_SIMQty_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

      

        /// <summary>
        /// Hides the spinner and detaches the text handler, ending the window in which edits become
        /// simulated positions.
        /// </summary>
        private void spinner_simqty_MouseLeave(object sender, MouseEventArgs e)
        {
            textBox_simqty.TextChanged -= textBox_simqty_TextChanged;
            spinner_simqty.Visibility = Visibility.Collapsed;
        }

        #endregion
        //Montage Setting
        public void AddMontageData(List<string> list)
        {
            try
            {
                // The P&L cells are built on the first call only. Their values update through the
                // bindings, so later calls never touch grid_pl.
                if(isFirstTime)
                {
                    isFirstTime = false;

                    // Outer index i picks the column: 0 is Yd, 1 is Td and 2 is Total, placed in
                    // grid columns 1 to 3.
                    for (int i = 0; i < 3; i++)
                    {
                        string text = "";
                        if (i == 0)
                        {
                            text = "Yd";
                        }
                        else if (i == 1)
                        {
                            text = "Td";
                        }
                        else if (i == 2)
                        {
                            text = "Total";
                        }

        

                        PLData pLData = null;
                        if (!dict_plData.ContainsKey(text))
                        {
                            pLData = new PLData();
                            dict_plData[text] = pLData;
                        }
                        else
                        {
                            pLData = dict_plData[text];
                        }

                        // Inner index j picks the row: 1 PL, 2 TheoryPL, 3 FloatingPL, 4 ClosePL.
                        // Row 0 and column 0 of grid_pl are left free for the header cells.
                        for (int j = 1; j <= 4; j++)
                        {
                            Border border = new Border();
                            border.Style = (Style)Resources["Border_Value"];
                            border.Tag = text;

                            TextBlock block = new TextBlock();
                            block.Tag = text;

                            Binding binding = new Binding();
                            if (j == 1)
                            {
                                binding.Path = new PropertyPath("PL");
                                block.Style = (Style)Resources["TextBlock_PL"];
                            }
                            else if (j == 2)
                            {
                                binding.Path = new PropertyPath("TheoryPL");
                                block.Style = (Style)Resources["TextBlock_TheoryPL"];
                            }
                            else if (j == 3)
                            {
                                binding.Path = new PropertyPath("FloatingPL");
                                block.Style = (Style)Resources["TextBlock_FloatingPL"];
                            }
                            else if (j == 4)
                            {
                                binding.Path = new PropertyPath("ClosePL");
                                block.Style = (Style)Resources["TextBlock_ClosePL"];
                            }
                            // Each of the 12 cells binds its text to the PLData object for its
                            // column, so a property-changed notification on that object refreshes
                            // the cell.
                            binding.Source = pLData;
                            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                            BindingOperations.SetBinding(block, TextBlock.TextProperty, binding);

                            border.DataContext = pLData;
                            border.Child = block;

                            Grid.SetColumn(border, i + 1);//加上表頭的到期日(Total)

                            Grid.SetRow(border, j);

                            this.grid_pl.Children.Add(border);
                        }
                    }
                }

                // Skipped on the first call, when no list has been stored yet. Afterwards the old
                // and new lists are compared as comma-joined strings, so a change in order,
                // content or length triggers a rebuild.
                if (m_list_month.Count > 0)
                {
                    string strTemp = string.Join(",", m_list_month);
                    string strStempNew = string.Join(",", list);

                    if (strTemp != strStempNew)
                    {
                        // ToList takes a snapshot, because removing from Children while iterating
                        // it directly would throw. Cast<Border> throws InvalidCastException if any
                        // child is not a Border, and the catch below then logs it. Children with a
                        // null Tag, the header cells, are kept.
                        foreach (Border b in grid_expiry.Children.Cast<Border>().ToList())
                        {
                            if (b.Tag != null)
                                grid_expiry.Children.Remove(b);
                        }

                        // Every column definition except the first, the header column, is dropped
                        // so new columns can be appended from index 1.
                        grid_expiry.ColumnDefinitions.RemoveRange(1, grid_expiry.ColumnDefinitions.Count - 1);


                        foreach (Border b in grid_total_greeks.Children.Cast<Border>().ToList())
                        {
                            if (b.Tag != null)
                                grid_total_greeks.Children.Remove(b);
                        }

                        grid_total_greeks.ColumnDefinitions.RemoveRange(1, grid_total_greeks.ColumnDefinitions.Count - 1);


                        foreach (Border b in grid_today_greeks.Children.Cast<Border>().ToList())
                        {
                            if (b.Tag != null)
                                grid_today_greeks.Children.Remove(b);
                        }

                        grid_today_greeks.ColumnDefinitions.RemoveRange(1, grid_today_greeks.ColumnDefinitions.Count - 1);
                    }
                }

                // A copy is stored before "Total" is appended, so the next comparison sees months
                // only. The Add below also changes the caller's own list.
                m_list_month = list.ToList();
                string totalLabel = "Total";
                list.Add(totalLabel);

                // The same loop index decides the column in all three grids. Months fill
                // grid_expiry, and months plus the trailing Total fill grid_total_greeks and
                // grid_today_greeks.
                foreach (string item in list)
                {
                    foreach (Border Child in grid_expiry.Children)
                    {
                        // Returns from the whole method, not just this iteration, when the expiry
                        // already has a column. With an unchanged list the first month is found at
                        // once and nothing is rebuilt, including the grid_montage widths at the
                        // end.
                        if ((Child.Tag != null) && (Child.Tag.ToString() == item))//如果已經新增到期日，跳出此方法
                            return;
                    }

                    // IndexOf returns the first match, so a duplicated label would reuse the
                    // earlier index.
                    int index = list.IndexOf(item);

                    //到期日
                    if (item != totalLabel)
                    {
                        Border border = new Border();

                        border.Tag = item;

                        TextBlock textBlock = new TextBlock();
                        textBlock.Foreground = Brushes.White;
                        // Two leading characters are cut from the label. For "AB1234" the header
                        // shows "1234". A label shorter than two characters throws
                        // ArgumentOutOfRangeException, which the catch below logs.
                        textBlock.Text = item == totalLabel ? item : item.Substring(2);
                        textBlock.Tag = item;
                   

                        border.Child = textBlock;
                        // Index 0 maps to grid column 1, since column 0 holds the row headers. The
                        // header cell has no row set, so it sits in row 0.
                        Grid.SetColumn(border, index + 1);//加上表頭的到期日(Total)

                        // One equal-star column is added per month, matching the column
                        // definitions trimmed during a rebuild.
                        var columnDefinition = new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) };
                        grid_expiry.ColumnDefinitions.Add(columnDefinition);

                        this.grid_expiry.Children.Add(border);

                        ExpiryData expiryData = null;
                        if (!dict_expiryData.ContainsKey(item))
                        {
                            expiryData = new ExpiryData(item);
                            dict_expiryData[item] = expiryData;
                        }
                        else
                        {
                            expiryData = dict_expiryData[item];
                        }

                        // Rows 1 to 4 hold IV, IVChange, CSkw and PSkw, each bound to this
                        // expiry's ExpiryData.
                        for (int i = 1; i <= 4; i++)
                        {
                            TextBlock IVTextBlock = null;
                            Border border2 = new Border();

                            border2.Style = (Style)Resources["Border_Value"];
                            border2.Tag = item;

                            Grid grid = new Grid();

                            TextBlock textBlock2 = new TextBlock();

                            // The IVChange cell gets no local foreground. In WPF a local value
                            // outranks a style setter, so the TextBlock_IVChange style keeps
                            // control of its colour.
                            if (i != 2)
                            {
                                textBlock2.Foreground = Resources["DataGridFG"] as SolidColorBrush;
                            }

                            textBlock2.HorizontalAlignment = HorizontalAlignment.Right;
                            textBlock2.Tag = item;

                            Binding binding = new Binding();
                            if (i == 1)
                            {
                                binding.Path = new PropertyPath("IV");

                                // The IV cell stacks a second TextBlock, showing IVChangeString,
                                // over the IV value in the same inner Grid.
                                IVTextBlock = new TextBlock();

                                IVTextBlock.Style = (Style)Resources["TextBlock_IV"];

                                Binding binding2 = new Binding();
                                binding2.Path = new PropertyPath("IVChangeString");
                                binding2.Source = expiryData;
                                binding2.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                                BindingOperations.SetBinding(IVTextBlock, TextBlock.TextProperty, binding2);
                            }
                            else if (i == 2)
                            {
                                binding.Path = new PropertyPath("IVChange");
                                textBlock2.Style = (Style)Resources["TextBlock_IVChange"];
                            }
                            else if (i == 3)
                            {
                                binding.Path = new PropertyPath("CSkw");
                            }
                            else if (i == 4)
                            {
                                binding.Path = new PropertyPath("PSkw");
                            }

                            binding.Source = expiryData;
                            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                            BindingOperations.SetBinding(textBlock2, TextBlock.TextProperty, binding);

                            //IV需特殊處理
                            border2.DataContext = expiryData;
                            grid.Children.Add(textBlock2);

                            if (IVTextBlock != null)
                            {
                                grid.Children.Add(IVTextBlock);
                            }

                            // The inner Grid lets the IV row hold both text blocks. The other rows
                            // hold one.
                            border2.Child = grid;

                            Grid.SetColumn(border2, index + 1);//加上表頭的到期日(Total)

                            Grid.SetRow(border2, i);

                            this.grid_expiry.Children.Add(border2);
                        }
                    }

                    //Total 的欄位
                    {


                        // Total-greeks column, built for each month and for "Total", with the
                        // header in row 0.
                        Border border = new Border();

                        border.Tag = item;

                        TextBlock textBlock = new TextBlock();
                        textBlock.Foreground = Brushes.White;
                        textBlock.Text = item == totalLabel ? item : item.Substring(2);
                        textBlock.Tag = item;


                        border.Child = textBlock;
                        Grid.SetColumn(border, index + 1);//加上表頭的到期日(Total)

                        var columnDefinition = new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) };
                        grid_total_greeks.ColumnDefinitions.Add(columnDefinition);

                        this.grid_total_greeks.Children.Add(border);

                        //DeltaGreeks
                        MoneyGreeksData moneyGreeksData = null;
                        if (!dict_totalMoneyGreeksData.ContainsKey(item))
                        {
                            moneyGreeksData = new MoneyGreeksData(item);
                            dict_totalMoneyGreeksData[item] = moneyGreeksData;
                        }
                        else
                        {
                            moneyGreeksData = dict_totalMoneyGreeksData[item];
                        }

                        // Rows 1 to 4 show Delta, Gamma, Theta and Vega from this label's
                        // MoneyGreeksData in the total dictionary.
                        for (int i = 1; i <= 4; i++)
                        {
                            Border border2 = new Border();

                            border2.Style = (Style)Resources["Border_Value"];
                            border2.Tag = item;

                            {
                                TextBlock textBlock2 = new TextBlock();

                                textBlock2.Foreground = Resources["DataGridFG"] as SolidColorBrush;

                                textBlock2.HorizontalAlignment = HorizontalAlignment.Right;
                                textBlock2.Tag = item;

                                Binding binding = new Binding();
                                if (i == 1)
                                {
                                    binding.Path = new PropertyPath("Delta");
                                }
                                else if (i == 2)
                                {
                                    binding.Path = new PropertyPath("Gamma");
                                }
                                else if (i == 3)
                                {
                                    binding.Path = new PropertyPath("Theta");
                                }
                                else if (i == 4)
                                {
                                    binding.Path = new PropertyPath("Vega");
                                }

                                binding.Source = moneyGreeksData;
                                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                                BindingOperations.SetBinding(textBlock2, TextBlock.TextProperty, binding);


                                border2.Child = textBlock2;

                                Grid.SetColumn(border2, index + 1);//加上表頭的到期日(Total)

                                Grid.SetRow(border2, i);

                                this.grid_total_greeks.Children.Add(border2);
                            }
                        }
                    }

                    //Today 的欄位
                    {
                        // Today-greeks column, built like the total one but bound to the separate
                        // today dictionary, so the two grids can show different figures for one
                        // label.
                        Border border = new Border();

                        border.Tag = item;

                        TextBlock textBlock = new TextBlock();
                        textBlock.Foreground = Brushes.White;
                        textBlock.Text = item == totalLabel ? item : item.Substring(2);
                        textBlock.Tag = item;


                        border.Child = textBlock;
                        Grid.SetColumn(border, index + 1);//加上表頭的到期日(Total)

                        var columnDefinition = new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) };
                        grid_today_greeks.ColumnDefinitions.Add(columnDefinition);

                        this.grid_today_greeks.Children.Add(border);

                        //DeltaGreeks
                        MoneyGreeksData moneyGreeksData = null;
                        if (!dict_todayMoneyGreeksData.ContainsKey(item))
                        {
                            moneyGreeksData = new MoneyGreeksData(item);
                            dict_todayMoneyGreeksData[item] = moneyGreeksData;
                        }
                        else
                        {
                            moneyGreeksData = dict_todayMoneyGreeksData[item];
                        }

                        // Rows 1 to 4 show Delta, Gamma, Theta and Vega from this label's
                        // MoneyGreeksData in the today dictionary.
                        for (int i = 1; i <= 4; i++)
                        {
                            Border border2 = new Border();

                            border2.Style = (Style)Resources["Border_Value"];
                            border2.Tag = item;

                            {
                                TextBlock textBlock2 = new TextBlock();

                                textBlock2.Foreground = Resources["DataGridFG"] as SolidColorBrush;

                                textBlock2.HorizontalAlignment = HorizontalAlignment.Right;
                                textBlock2.Tag = item;

                                Binding binding = new Binding();
                                if (i == 1)
                                {
                                    binding.Path = new PropertyPath("Delta");
                                }
                                else if (i == 2)
                                {
                                    binding.Path = new PropertyPath("Gamma");
                                }
                                else if (i == 3)
                                {
                                    binding.Path = new PropertyPath("Theta");
                                }
                                else if (i == 4)
                                {
                                    binding.Path = new PropertyPath("Vega");
                                }

                                binding.Source = moneyGreeksData;
                                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                                BindingOperations.SetBinding(textBlock2, TextBlock.TextProperty, binding);


                                border2.Child = textBlock2;

                                Grid.SetColumn(border2, index + 1);//加上表頭的到期日(Total)

                                Grid.SetRow(border2, i);

                                this.grid_today_greeks.Children.Add(border2);
                            }
                        }
                    }
                }

                // list.Count includes the appended Total. With three months, columnCount is 4 and
                // the montage columns get 4*, 5*, 4* and 4*, so the sections widen as expiries are
                // added.
                int columnCount = list.Count;
                this.grid_montage.ColumnDefinitions[0].Width = new GridLength(columnCount, GridUnitType.Star);
                this.grid_montage.ColumnDefinitions[1].Width = new GridLength(columnCount + 1, GridUnitType.Star);//moneyness
                this.grid_montage.ColumnDefinitions[2].Width = new GridLength(columnCount, GridUnitType.Star);
                this.grid_montage.ColumnDefinitions[3].Width = new GridLength(4, GridUnitType.Star);
            }
            catch (Exception e)
            {
                // The failure is logged and not rethrown. Cells added before the error stay in the
                // grids.
                commonLogs.Error(this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// The horizontal scroll bar is hidden until the pointer enters the viewer.
        /// </summary>
        private void ScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            ((ScrollViewer)sender).HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        private void ScrollViewer_MouseEnter(object sender, MouseEventArgs e)
        {
            ((ScrollViewer)sender).HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// The vertical wheel scrolls sideways. A Delta of +120 moves the offset 120 units left and
        /// -120 moves it right.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ((ScrollViewer)sender).ScrollToHorizontalOffset(((ScrollViewer)sender).HorizontalOffset - e.Delta);
        }

        private void textBox_simqty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejected input is marked handled, so it never reaches the box.
            e.Handled = !IsTextAllowed_Int(e.Text);
        }

        static bool IsTextAllowed_Int(string text)
        {
            // Text passes only when it consists of digits and '-'. '-' may appear anywhere, so
            // "1-2" passes here but fails int.TryParse in the text handler and is not sent.
            Regex regex = new Regex("[^0-9-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

     

        private void textBox_simqty_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks are ignored while no symbol is set, for example after UnSubSymbol.
            if (string.IsNullOrEmpty(viewModel.Symbol))
                return;

            // WPF raises the first press of a double click with ClickCount 1. A double click
            // therefore publishes ChangeSymbol first and then OpenWidget.
            if(e.ClickCount ==2)
            {
                // The widget request carries the symbol, one lot, the parent's order box type and
                // symbol syncing.
                Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs eventArgs = new Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs(this, Guid.Empty);
                eventArgs.Symbol = viewModel.Symbol;
                eventArgs.Lots = 1;
                eventArgs.Args = parent.gobalSetting.OrderBoxType;
                eventArgs.SyncSymbol = true;
                eventArgs.SetChannel(EventPlatformChannelEnum.OpenWidget);
                this.parent.eventPlatformFactory.FetchEventPlatform(eventArgs.EventPlatformChannel).Publish(eventArgs);
            }
            else
            {
                // A single click broadcasts the symbol's info on the ChangeSymbol channel through
                // the parent's event platform.
                var symbolInfo = OptionChainsModule.SymbolInfoService.GetSymbolInfo(viewModel.Symbol);

                var eventArgs = new Puzzle.Predefine.Domains.EventPlatformArgs(this, Guid.Empty)
                {
                    Args = symbolInfo
                };

                this.parent.eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChangeSymbol).Publish(eventArgs);
            }
        }
    }
}
