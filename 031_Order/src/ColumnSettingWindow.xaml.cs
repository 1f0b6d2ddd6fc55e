/*
 * Lets the user choose which columns of a host control's data grid are visible, and change grid
 * font size, row height, decimal display and shown digit length. The constructor loads the stored
 * size settings, shows the decimal and digit-length panels only when no global value locks them,
 * and copies the host grid's column headers and visibility into two parallel lists. On Loaded,
 * ReloadColumns turns those lists into rows of the static colDatas collection that the window's
 * grid shows. A column checkbox click asks the host to apply the change through its
 * ModifyColumnSetting. Size, decimal and digit-length changes are saved with SetAppCommonProperty
 * and broadcast with SendMessage.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using Xceed.Wpf.Toolkit;
using static Order.ToggleButtons;

namespace Order
{
    public partial class ColumnSettingWindow : Window
    {
        /// <summary>
        /// Host control passed in by the caller. Its runtime type decides which branch reads its
        /// grid columns in the constructor and whose ModifyColumnSetting runs in CheckBox_Click.
        /// </summary>
        UserControl parent;
        /// <summary>
        /// Static, so every window instance binds to the same collection. ReloadColumns clears it
        /// before refilling, so opening a new window replaces the rows left by an earlier one.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        /// <summary>
        /// Parallel to list_column: entry i in both lists describes the same host column. The
        /// constructor always appends to both together, and ReloadColumns relies on their lengths
        /// being equal.
        /// </summary>
        public List<string> list_column_order = new List<string>();
        public List<bool> list_column = new List<bool>();
        /// <summary>
        /// Defaults here are replaced by the stored values in the constructor and later by the
        /// spinner handler.
        /// </summary>
        int fontsize = 14;
        int rowheight = 30;
        /// <summary>
        /// Holds the digit-length combo box index. The stored value, the selected index and the
        /// broadcast value are all this same number.
        /// </summary>
        int lShowDigitLength;
        public ColumnSettingWindow(UserControl p)
        {
            InitializeComponent();
            parent = p;
            this.Owner = Application.Current.MainWindow;
            this.Icon = Application.Current.MainWindow.Icon;
            myDataGrid.ItemsSource = colDatas;
            // TryParse sets the out value to 0 when parsing fails, so a stored value such as "abc"
            // becomes 0, and the check below then restores 14.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out fontsize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out rowheight);
            if (fontsize <= 0)
            {
                fontsize = 14;
            }
            if (rowheight <= 0)
            {
                rowheight = 30;
            }
            // These values are set before the ValueChanged handlers are attached further down, so
            // the constructor does not save or broadcast them again.
            int_fontsize.Value = fontsize;
            int_Rowheight.Value = rowheight;

            // Both panels start hidden and are shown only when the matching global value is
            // absent, which the "-1" default signals.
            StackPanel_IsDecimal.Visibility = Visibility.Collapsed; //默认状态
            StackPanel_showdigitlength.Visibility = Visibility.Collapsed; //默认状态
            string LockedAvgPriceDigitLength = Func.GetAppGlobalPermanentData("AvgPriceShowDigitLength", "-1", false);
            string LockedMarginDigitLength = Func.GetAppGlobalPermanentData("MarginIsInteger", "-1", false);

            // Any value other than "-1" counts as an external lock, and the panel stays collapsed
            // so the user cannot override it.
            if (LockedMarginDigitLength == "-1")//判断优先度，先外部锁定，后内部配置!
            {
                string isdecimal = Func.GetAppCommonProperty("OrderManager_IsDecimal", "1").ToString();
                // Only the exact string "0" unchecks the box. Any other stored value, including an
                // empty one, leaves it checked.
                if (isdecimal == "0")
                {
                    CheckBox_IsDecimal.IsChecked = false;
                }
                else
                {
                    CheckBox_IsDecimal.IsChecked = true;
                }
                StackPanel_IsDecimal.Visibility = Visibility.Visible;
            }

            if (LockedAvgPriceDigitLength == "-1")//判断优先度，先外部锁定，后内部配置!
            {
                StackPanel_showdigitlength.Visibility = Visibility.Visible;
                string rude_showdigitlength = Func.GetAppCommonProperty("OrderManager_ShowDigitLength", "0").ToString();
                // If parsing fails, TryParse leaves lShowDigitLength at 0, so both branches end up
                // selecting the first item.
                if (Int32.TryParse(rude_showdigitlength, out lShowDigitLength))
                {
                    Cbx_showdigitlength.SelectedIndex = lShowDigitLength;
                }
                else
                {
                    Cbx_showdigitlength.SelectedIndex = lShowDigitLength;
                }
            }

            // Handlers are attached only after the initial values are in place, so they react to
            // user edits and not to set-up.
            this.Loaded += ColumnSettingWindow_Loaded;
            int_fontsize.ValueChanged += int_fontsize_ValueChanged;
            // Both spinners share one handler, which rereads both values, so either change saves
            // and broadcasts the pair.
            int_Rowheight.ValueChanged += int_fontsize_ValueChanged;

            // Each supported host type is tried in turn. Only the first cast that succeeds reads
            // its grid. A host of any other type leaves both lists empty.
            UserControl1 pa = parent as UserControl1;
            if (pa != null)
            {
                // For this host only text columns are listed. Template columns are skipped, and so
                // is any column headed "NULLCOL".
                foreach (var col in pa.myDataGrid.Columns)
                {
                    DataGridTextColumn c = col as DataGridTextColumn;
                    if (c != null &&   c.Header != null && c.Header.ToString() != "NULLCOL")
                    {
                        list_column_order.Add(c.Header.ToString());
                        if (c.Visibility == System.Windows.Visibility.Visible)
                        {
                            list_column.Add(true);
                        }
                        else
                        {
                            list_column.Add(false);
                        }
                    }
                }
            }
            else
            {
                UserControl2 td = parent as UserControl2;
                if (td != null)
                {
                    foreach (var col in td.myDataGrid.Columns)
                    {
                        DataGridTextColumn c = col as DataGridTextColumn;
                        if (c != null)
                        {
                            if (c.Header != null && c.Header.ToString() != "NULLCOL")
                            {
                                list_column_order.Add(c.Header.ToString());
                                if (c.Visibility == System.Windows.Visibility.Visible)
                                {
                                    list_column.Add(true);
                                }
                                else
                                {
                                    list_column.Add(false);
                                }
                            }
                        }
                        else
                        {
                            // Template columns of this host are listed only when their header
                            // equals one of the two localized resource strings.
                            DataGridTemplateColumn d = col as DataGridTemplateColumn;
                            if (d != null)
                            {
                                if (d.Header != null && d.Header.ToString() != "NULLCOL")
                                {
                                    if (d.Header.ToString() == Func.GetResource("TradeReport.k20", "").ToString() || d.Header.ToString() == Func.GetResource("TradeReport.k22", "").ToString())
                                    {
                                        list_column_order.Add(d.Header.ToString());
                                        if (d.Visibility == System.Windows.Visibility.Visible)
                                        {
                                            list_column.Add(true);
                                        }
                                        else
                                        {
                                            list_column.Add(false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // For this host, template columns are listed only when their header matches
                    // the "PositionReport.k43" resource.
                    UserControl4 hp = parent as UserControl4;
                    if (hp != null)
                    {
                        foreach (var col in hp.myDataGrid.Columns)
                        {
                            DataGridTextColumn c = col as DataGridTextColumn;
                            if (c != null)
                            {
                                if (c.Header != null && c.Header.ToString() != "NULLCOL")
                                {
                                    list_column_order.Add(c.Header.ToString());
                                    if (c.Visibility == System.Windows.Visibility.Visible)
                                    {
                                        list_column.Add(true);
                                    }
                                    else
                                    {
                                        list_column.Add(false);
                                    }
                                }
                            }
                            else
                            {
                                DataGridTemplateColumn d = col as DataGridTemplateColumn;
                                if (d != null)
                                {
                                    if (d.Header != null && d.Header.ToString() != "NULLCOL")
                                    {
                                        if (d.Header.ToString() == Func.GetResource("PositionReport.k43", "Exercise").ToString())
                                        {
                                            list_column_order.Add(d.Header.ToString());
                                            if (d.Visibility == System.Windows.Visibility.Visible)
                                            {
                                                list_column.Add(true);
                                            }
                                            else
                                            {
                                                list_column.Add(false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Only text columns are considered for this host. Template columns are
                        // ignored.
                        ExerciseStatus _es = parent as ExerciseStatus;
                        if (_es != null)
                        {
                            foreach (var col in _es.myDataGrid.Columns)
                            {
                                DataGridTextColumn c = col as DataGridTextColumn;
                                if (c != null)
                                {
                                    if (c.Header != null && c.Header.ToString() != "NULLCOL")
                                    {
                                        list_column_order.Add(c.Header.ToString());
                                        if (c.Visibility == System.Windows.Visibility.Visible)
                                        {
                                            list_column.Add(true);
                                        }
                                        else
                                        {
                                            list_column.Add(false);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Same rules as the UserControl4 branch: all named text columns, plus
                            // the template column matching "PositionReport.k43".
                            ClosedPosition _cp = parent as ClosedPosition;
                            if (_cp != null)
                            {
                                foreach (var col in _cp.myDataGrid.Columns)
                                {
                                    DataGridTextColumn c = col as DataGridTextColumn;
                                    if (c != null)
                                    {
                                        if (c.Header != null && c.Header.ToString() != "NULLCOL")
                                        {
                                            list_column_order.Add(c.Header.ToString());
                                            if (c.Visibility == System.Windows.Visibility.Visible)
                                            {
                                                list_column.Add(true);
                                            }
                                            else
                                            {
                                                list_column.Add(false);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        DataGridTemplateColumn d = col as DataGridTemplateColumn;
                                        if (d != null)
                                        {
                                            if (d.Header != null && d.Header.ToString() != "NULLCOL")
                                            {
                                                if (d.Header.ToString() == Func.GetResource("PositionReport.k43", "Exercise").ToString())
                                                {
                                                    list_column_order.Add(d.Header.ToString());
                                                    if (d.Visibility == System.Windows.Visibility.Visible)
                                                    {
                                                        list_column.Add(true);
                                                    }
                                                    else
                                                    {
                                                        list_column.Add(false);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            // With the dark theme, the window switches to the BlackWindow style from the
            // resources.
            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
            // With no columns collected, for example when the host matched none of the known
            // types, the column grid is hidden and only the other settings remain.
            if (list_column.Count == 0)
            {
                myDataGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fills colDatas once the window is loaded, using the lists gathered in the constructor.
        /// </summary>
        private void ColumnSettingWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ReloadColumns();
        }
        /// <summary>
        /// Rereads both spinner texts instead of using e.NewValue, so font size and row height
        /// always travel together. A text that fails to parse becomes 0, and no fallback is applied
        /// here.
        /// </summary>
        private void int_fontsize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                int.TryParse(int_fontsize.Text, out fontsize);
                int.TryParse(int_Rowheight.Text, out rowheight);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // The saved values are the ones the constructor and CombReport read back at start-up
            // under the same keys.
            Func.SetAppCommonProperty("ColumnFontSize", fontsize.ToString(), false);
            Func.SetAppCommonProperty("ColumnRowHeight", rowheight.ToString(), false);
            // Payload is "fontsize|rowheight", for example "16|32". CombReport splits it on '|' in
            // its OrderManager_SizeChange branch.
            Func.SendMessage(this, MessageType.GUI_Event, fontsize.ToString() + "|" + rowheight.ToString(), "OrderManager_SizeChange");
        }
        /// <summary>
        /// Rebuilds colDatas from the parallel lists by index. An exception, such as one raised by
        /// lists of unequal length, is logged and leaves the rows added so far.
        /// </summary>
        private void ReloadColumns()
        {
            try
            {
                colDatas.Clear();
                for (int i = 0; i < list_column_order.Count; i++)
                {
                    string ln = list_column_order[i];
                    bool lv = list_column[i];
                    colDatas.Add(new ColumnData(ln, lv));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Hooks the close button and title bar supplied by the window's template. A template
        /// without these named parts simply gets no handler.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btn_close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                btn_close.Click += btn_close_Click;
            }

            Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
            {
                bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Lets the user drag the window by the custom title bar.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Enforces that at least one column stays checked. If no row in colDatas has Check set,
        /// the clicked box is re-checked and the host is not notified.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox a = sender as CheckBox;
            bool show = false;
            foreach (var b in colDatas)
            {
                if (b.Check)
                {
                    show = true;
                    break;
                }
            }
            if (!show)
            {
                a.IsChecked = true;
                return;
            }

            // The same chain of host types as the constructor. The first matching type has its
            // ModifyColumnSetting called, and a host of an unknown type is not notified.
            UserControl1 pa = parent as UserControl1;
            if (pa != null)
            {
                pa.ModifyColumnSetting();
            }
            else
            {
                UserControl2 td = parent as UserControl2;
                if (td != null)
                {
                    td.ModifyColumnSetting();
                }
                else
                {
                    UserControl4 hp = parent as UserControl4;
                    if (hp != null)
                    {
                        hp.ModifyColumnSetting();
                    }
                    else
                    {
                        ExerciseStatus _es = parent as ExerciseStatus;
                        if (_es != null)
                        {
                            _es.ModifyColumnSetting();
                        }
                        else
                        {
                            ClosedPosition _cp = parent as ClosedPosition;
                            if (_cp != null)
                            {
                                _cp.ModifyColumnSetting();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The checkbox state is stored as "1" or "0", matching the constructor's rule that only
        /// "0" means unchecked, and the same string is broadcast.
        /// </summary>
        private void IsDecimal_Click(object sender, RoutedEventArgs e)
        {
            string isDecimal = "0";
            if (CheckBox_IsDecimal.IsChecked == true)
            {
                isDecimal = "1";
            }
            else
            {
                isDecimal = "0";
            }
            Func.SetAppCommonProperty("OrderManager_IsDecimal", isDecimal, false);
            Func.SendMessage(this, MessageType.GUI_Event, isDecimal, "OrderManager_IsDecimalChange");
        }
        /// <summary>
        /// A SelectedIndex of -1, meaning nothing is selected, is saved as 0. Unlike the other
        /// broadcasts, the value is sent as an int, not a string.
        /// </summary>
        private void Cbx_showdigitlength_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lShowDigitLength = Cbx_showdigitlength.SelectedIndex < 0 ? 0 : Cbx_showdigitlength.SelectedIndex;
            Func.SetAppCommonProperty("OrderManager_ShowDigitLength", lShowDigitLength.ToString(), false);
            Func.SendMessage(this, MessageType.GUI_Event, lShowDigitLength, "OrderManager_ShowDigitLength_Changed");
        }
    }
    /// <summary>
    /// Row model for one host column: Name is the header text and Check is its visibility. RowTitle
    /// is bound but always empty.
    /// </summary>
    public class ColumnData : INotifyPropertyChanged
    {
        private bool _Check;
        private string _Name;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Sets the fields directly, so creating a row raises no change notifications.
        /// </summary>
        public ColumnData(string name, bool call)
        {
            _Name = name;
            _Check = call;
        }
        /// <summary>
        /// Always returns an empty string, and values assigned to it are discarded.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set { }
        }
        /// <summary>
        /// Notifies only on a real change, so setting the same value again raises no event.
        /// </summary>
        public bool Check
        {
            get { return _Check; }
            set
            {
                if (this._Check == value)
                {
                    return;
                }
                this._Check = value;
                this.Notify("Check");
            }
        }
        public string Name
        {
            get { return _Name; }
            set
            {
                if (this._Name == value)
                {
                    return;
                }
                this._Name = value;
                this.Notify("Name");
            }
        }
    }
}
