/*
 * Lets the user choose which columns of the parent FuturesMarketGridView are shown. Each time the
 * window becomes visible, reset reads the parent grid's template and text columns (skipping column
 * 0) into header and visibility lists. ReloadColumns then copies those lists into
 * DataGridColumnsViewModel.colDatas, which the checkbox list is bound to. A checkbox click writes
 * the choice into the comma-separated "FuturesMarketGrid_ColumnVisible" app property, and a
 * one-second timer then sends a user-defined message tagged with the parent's hash code. Closing
 * only hides the window, so the same instance is shown again later.
 */
using FuturesMarketGrid.ViewModels;
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace FuturesMarketGrid.Views
{
    /// <summary>
    /// DataGridColumnsView.xaml 的互動邏輯
    /// </summary>
    public partial class DataGridColumnsView : Window
    {
        private static readonly Puzzle.Interfaces.Infrastructure.ICommonLogs commonLogs = FuturesMarketGridModule.Logger;

        public FuturesMarketGridView parent = null;
        public List<string> list_column_order = new List<string>();
        public List<string> list_column_path = new List<string>();
        public List<bool> list_column1 = new List<bool>();

        private DataGrid _dg = null;
        private bool firstLoad = true;
        /// <summary>
        /// Created on the first click and only re-armed after that, so a burst of clicks yields one
        /// delayed message.
        /// </summary>
        private System.Threading.Timer changeColumeShowHideTimer = null;//計時器

        public DataGridColumnsView(FuturesMarketGridView p, DataGrid dg)
        {
            InitializeComponent();
            parent = p;
            _dg = dg;
            Icon = Application.Current.MainWindow.Icon;
            // colDatas is reached through the type name, so every instance of this window shares
            // and rebuilds the same rows.
            myDataGrid.ItemsSource = DataGridColumnsViewModel.colDatas;

            this.Loaded += new RoutedEventHandler(ColumnSettingWindow_Loaded);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(ColumnSettingWindow_IsVisibleChanged);
            this.Closing += new System.ComponentModel.CancelEventHandler(ColumnSettingWindow_Closing);

            // The lists are filled here and refreshed again each time the window is shown.
            reset();

            string s = Func.GetAppCommonProperty("AppExtendedResources", "") + "";
            // The dark window style is applied only when the app-wide theme property is exactly
            // "Dark".
            if (s == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
        }

        private void reset()
        {
            try
            {
                // Notifies the parent grid, identified by its hash code in the message text,
                // before the column lists are rebuilt.
                Func.SendMessage(this, MessageType.MsgUserDefine, null, "FuturesMarketGrid_ChangeColumnShowHide" + this.parent.GetHashCode().ToString());
                
                // Entries are the parent grid's column indexes, not display positions.
                List<int> filters = new List<int> { 0 };//做選取的多選欄位不能取消丫
                if (parent != null)
                {
                    list_column_order.Clear();
                    list_column1.Clear();
                    
                    foreach (DataGridColumn dc in parent.PART_DataGrid.Columns)
                    {
                        // Only template and text columns are listed; columns of other types are
                        // skipped and take no entry in either list.
                        if (dc is DataGridTemplateColumn || dc is DataGridTextColumn)
                        {
                            int idx = parent.PART_DataGrid.Columns.IndexOf(dc);
                            if (filters.Contains(idx))
                                continue;
                            // list_column_order and list_column1 are filled in step, so index i in
                            // both describes the same column.
                            list_column_order.Add(dc.Header.ToString());
                            if (dc.Visibility == Visibility.Visible)
                                list_column1.Add(true);
                            else
                                list_column1.Add(false);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ColumnSettingWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                
                if (this.Visibility == Visibility.Visible)
                {
                    //setting window在主視窗正中央
                    var rootWindow = System.Windows.Window.GetWindow(parent);
                    // A maximized owner is handled by the shared helper. Otherwise the window is
                    // centred on the owner, e.g. an owner at 100,100 sized 800x600 and a 300x400
                    // window give Left 350 and Top 200.
                    if (rootWindow.WindowState == WindowState.Maximized)
                    {
                        TCoreAPI.Util.ShowWindowInCurrentScreen(this);
                    }
                    else
                    {
                        this.Left = rootWindow.Left + rootWindow.Width / 2 - this.Width / 2;
                        this.Top = rootWindow.Top + rootWindow.Height / 2 - this.Height / 2;
                    }

                    reset();

                    // While firstLoad is set, showing the window rebuilds colDatas from the lists
                    // that reset just refreshed.
                    if (firstLoad)
                    {
                        ReloadColumns();
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ColumnSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps this window object alive for the next show, so the close
            // button and btn_reset_Click only hide it.
            this.Hide();
            e.Cancel = true;
        }

        private void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void ReloadColumns()
        {
            try
            {
                DataGridColumnsViewModel.colDatas.Clear();
                for (int i = 0; i < list_column_order.Count; i++)
                {
                    string columnName = list_column_order[i];
                    bool visible = false;
                    // A row with no matching visibility entry starts unchecked.
                    if (list_column1.Count - 1 >= i)
                        visible = list_column1[i];
                    DataGridColumnsViewModel.colDatas.Add(new ColumnData(columnName, visible));
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;

                // When no row is flagged visible, the clicked box is checked again and the method
                // returns before anything is saved or sent.
                bool anyVisible = false;
                foreach (ColumnData cd in DataGridColumnsViewModel.colDatas)
                {
                    if (cd.BVisible)
                    {
                        anyVisible = true;
                        break;
                    }
                }

                if (!anyVisible)
                {
                    cb.IsChecked = true;
                    return;
                }

                // The property holds comma-separated "1"/"0" flags; when it is unset, the default
                // "-1" gives a one-entry array.
                string[] sVisibles = (Func.GetAppCommonProperty("FuturesMarketGrid_ColumnVisible", "-1") + "").Split(new char[] { ',' });

                CheckBox checkBox = sender as CheckBox;
                string strTag = checkBox.Tag.ToString();
                foreach (ColumnData cd in DataGridColumnsViewModel.colDatas)
                {
                    if (cd.Name == strTag)
                    {
                        cd.BVisible = checkBox.IsChecked == true;
                        // The flag's slot is the row's position in colDatas, which follows
                        // list_column_order.
                        int idx = DataGridColumnsViewModel.colDatas.IndexOf(cd);
                        if (idx < sVisibles.Count())
                            sVisibles[idx] = cd.BVisible ? "1" : "0";
                        else
                        {
                            // Grows the array up to idx, filling the gaps with "1" and putting
                            // this row's flag last. For example, 2 saved entries and idx 4 append
                            // "1", "1" and then the flag, giving 5 entries.
                            int savedCount = sVisibles.Count();
                            for (int i = 0; i <= idx - savedCount; i++)
                            {
                                string entry = "1";
                                if (idx == savedCount + i)
                                    entry = cd.BVisible ? "1" : "0";
                                List<string> entries = sVisibles.ToList();
                                entries.Add(entry);
                                sVisibles = entries.ToArray();
                            }
                        }

                        Func.SetAppCommonProperty("FuturesMarketGrid_ColumnVisible", string.Join(",", sVisibles.ToArray()), false);
                        break;
                    }
                }
                StartcCangeColumeShowHideTimer();//此實行須延遲啟動才會有效
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void StartcCangeColumeShowHideTimer()
        {
            // A due time of 1000 ms with period 0 fires once. Change re-arms the same timer, so
            // clicks less than a second apart restart the wait and lead to a single message.
            if (changeColumeShowHideTimer == null)
                changeColumeShowHideTimer = new System.Threading.Timer(DoChangeColumnShowHide, null, 1000, 0);
            else
                changeColumeShowHideTimer.Change(1000, 0);
        }

        private void DoChangeColumnShowHide(object state)
        {
            // Called by the timer on a thread-pool thread; it sends the same message as reset and
            // btn_reset_Click.
            Func.SendMessage(this, MessageType.MsgUserDefine, null, "FuturesMarketGrid_ChangeColumnShowHide" + this.parent.GetHashCode().ToString());
        }

        public override void OnApplyTemplate()
        {
            try
            {
                // Both parts come from the window's custom template, and each one is wired only if
                // the template defines it.
                Button closeButton = this.GetTemplateChild("PART_Close") as Button;
                if (closeButton != null)
                    closeButton.Click += new RoutedEventHandler(btn_close_Click);
                Border titleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (titleBar != null)
                    titleBar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The custom title bar takes the place of the system one, so dragging it moves the
            // window.
            DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string s = "";
                // Builds one "1" for every column of _dg, including column 0; e.g. 4 columns give
                // "1,1,1,1".
                for (int i = 0; i < _dg.Columns.Count; i++)
                {
                    if (s.Length == 0)
                        s = "1";
                    else
                        s += ",1";
                }
                Func.SetAppCommonProperty("FuturesMarketGrid_ColumnVisible", s, false);
                // Unlike a checkbox click, this sends the message at once rather than through the
                // timer.
                Func.SendMessage(this, MessageType.MsgUserDefine, null, "FuturesMarketGrid_ChangeColumnShowHide" + this.parent.GetHashCode().ToString());

                foreach (ColumnData cd in DataGridColumnsViewModel.colDatas)
                {
                    cd.BVisible = true;
                }

                this.Close();
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
