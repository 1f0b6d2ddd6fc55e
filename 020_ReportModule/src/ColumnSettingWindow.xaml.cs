/*
 * Shows a dialog that lists a DataGrid's text columns, each with a checkbox that starts from the
 * column's current visibility. The constructor copies each qualifying header and its visibility
 * into two parallel lists. When the window loads, those lists are turned into ColumnData rows in
 * the shared static colDatas collection, which the dialog's own grid displays. A checkbox click
 * puts a box back if no row would stay checked, and otherwise asks the parent ReportView to
 * reapply settings to the target grid. Button clicks show a restart notice; except for tag "1",
 * they may first send a reset message and then close the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using Define = I4Framework.Define;
using TCoreAPI;
using ReportModule.Views;

namespace ReportModule
{
    /// <summary>
    /// ColumnSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ColumnSettingWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged; // PropertyChangedEventHandler 是接受二個參數, 並且返回型別是 void 的 delegate
        protected void Notify(string propName)
        {
            // 如果 PropertyChaned 不是 null, 代表有物件綁定這個屬性的 OnPropertyChange Method
            if (this.PropertyChanged != null)
            {
                // 觸發呼叫物件的 OnPropertyChange method
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }


        /// <summary>
        /// Static, so every window instance shares one collection; each load clears and refills it,
        /// replacing whatever an earlier instance put there.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        private UserControl parent;
        private DataGrid UDataGrid;
        /// <summary>
        /// Parallel to list_column: index i of each list describes the same column, and the
        /// constructor always adds to both together so their counts match.
        /// </summary>
        public List<string> list_column_order = new List<string>();
        public List<bool> list_column = new List<bool>();
        /// <summary>
        /// 欄位設定視窗
        /// </summary>
        /// <param name="p"></param>
        /// <param name="datagrid"></param>
        public ColumnSettingWindow(UserControl p, DataGrid datagrid)
        {
            try
            {
                InitializeComponent();
                parent = p;
                UDataGrid = datagrid;
                this.DataContext = this;
                // Requires Application.Current.MainWindow to exist; any exception during setup is
                // caught and logged, and the window keeps whatever was assigned before the
                // failure.
                this.Owner = System.Windows.Application.Current.MainWindow;
                this.Icon = System.Windows.Application.Current.MainWindow.Icon;  // 將Icon設定為跟主視窗(MainWindow)的Icon一致，從XAML是無法繫結
                myDataGrid.ItemsSource = colDatas;
                this.Loaded += ColumnSettingWindow_Loaded;
                // With a null parent no columns are gathered, so both lists stay empty and the
                // dialog shows no rows.
                if (parent != null)
                {
                    foreach (var item in datagrid.Columns)
                    {
                        // Only text columns with a non-empty header are taken, so an index in
                        // these lists need not match the same index in datagrid.Columns.
                        DataGridTextColumn column = item as DataGridTextColumn;
                        if (column != null && column.Header != null && !string.IsNullOrEmpty(column.Header.ToString()))
                        {
                            list_column_order.Add(column.Header.ToString());
                            // Hidden and Collapsed both count as unchecked.
                            if (column.Visibility == Visibility.Visible)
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
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Rows are built only after Loaded, from the lists captured in the constructor rather
            // than from the live grid.
            ReloadColumns();
        }

        /// <summary>
        /// Clears colDatas and adds one ColumnData per header in list order, e.g. headers [A, B]
        /// with flags [true, false] give rows A checked and B unchecked.
        /// </summary>
        private void ReloadColumns()
        {
            try
            {
                colDatas.Clear();
                for (int i = 0; i < list_column_order.Count; i++)
                {
                    string name = list_column_order[i];
                    bool check = list_column[i];
                    colDatas.Add(new ColumnData(name, check));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Attaches close and drag behaviour to the template parts PART_Close and PART_TITLEBAR; if
        /// a part is absent, that behaviour is simply not attached.
        /// </summary>
        public override void OnApplyTemplate()//注意该函数：当用到基于Style的Template模版后直接回调该函数，在该函数中查询事件Control并且绑定事件！
        {
            Button button_close = this.GetTemplateChild("PART_Close") as Button;
            if (button_close != null)
            {
                button_close.Click += btn_close_Click;
            }
            Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
            {
                bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }


        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button to be down, which holds inside this
            // MouseLeftButtonDown handler.
            DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            // Becomes true as soon as any row is checked. For example, if the user unchecks the
            // only checked column, no row is left checked, the sender is re-checked, and
            // ModifyColumnSetting is skipped.
            bool allchecked = false;
            foreach (var item in colDatas)
            {
                if (item.Check)
                {
                    allchecked = true;
                    break;
                }
            }
            if (!allchecked)
            {
                checkBox.IsChecked = true;
                return;
            }
            ReportView rv = this.parent as ReportView;
            if (rv != null)
            {
                rv.ModifyColumnSetting(UDataGrid);
            }
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            // The sender's Tag selects the action: "1" shows the first notice and returns with the
            // window still open, while any other tag takes the reset/notice/close path below.
            string tag = "";
            if (sender is Button)
            {
                tag = (((Button)sender).Tag).ToString();
            }
            else if (sender is CheckBox)
            {
                tag = (((CheckBox)sender).Tag).ToString();
            }

            ReportView rv = this.parent as ReportView;

            if (tag == "1")
            {
                // The resource text has literal backslash-n sequences turned into CRLF line
                // breaks, and the No button is collapsed so the dialog only offers confirmation.
                DialogWindow wa_pop = new DialogWindow(false)
                {
                    Owner = Application.Current.MainWindow,
                    txtBlock1 = { Text = Func.GetResource("NewOrderBox.k513", "重启软件后生效!").ToString().Replace("\\n", "\r\n") },
                    btn_no = { Visibility = Visibility.Collapsed }
                };
                wa_pop.ShowDialog();
                return;
            }
            // The reset message is sent only when this dialog edits the ReportView's own main
            // datagrid, not some other grid.
            if (rv != null && UDataGrid == rv.datagrid)
            {
                Func.SendMessage(this, Define.MessageType.GeneralForwarding, null, "PositionTracker_ResetToDefault");
            }

            DialogWindow WindowAlert = new DialogWindow(false)
            {
                Owner = Application.Current.MainWindow,
                txtBlock1 = { Text = Func.GetResource("NewOrderBox.k514", "重启软件后整数 / 小数设定生效!").ToString().Replace("\\n", "\r\n") },
                btn_no = { Visibility = Visibility.Collapsed }
            };
            WindowAlert.ShowDialog();
            this.Close();
        }

    }

    public class ColumnData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged; // PropertyChangedEventHandler 是接受二個參數, 並且返回型別是 void 的 delegate
        protected void Notify(string propName)
        {
            // 如果 PropertyChaned 不是 null, 代表有物件綁定這個屬性的 OnPropertyChange Method
            if (this.PropertyChanged != null)
            {
                // 觸發呼叫物件的 OnPropertyChange method
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        private bool _Check;
        private string _Name;

        /// <summary>
        /// Sets the fields directly, so building a row raises no PropertyChanged.
        /// </summary>
        public ColumnData(string name, bool call)
        {
            _Name = name;
            _Check = call;
        }

        /// <summary>
        /// Always returns an empty string and discards any assigned value.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return "";
            }
            set
            {

            }
        }

        public bool Check
        {
            set
            {
                // Skipping an unchanged value avoids raising PropertyChanged needlessly.
                if (_Check == value) return;
                _Check = value;
                Notify("Check");
            }
            get
            {
                return _Check;
            }
        }

        public string Name
        {
            set
            {
                if (_Name == value) return;
                _Name = value;
                Notify("Name");
            }
            get
            {
                return _Name;
            }
        }
    }
}
