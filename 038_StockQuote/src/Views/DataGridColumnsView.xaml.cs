/*
 * A window listing the grid's text and template columns with visibility check boxes. Reset
 * snapshots header names and visibility from the grid into two parallel lists, and ReloadColumns
 * turns those into ColumnData rows bound to myDataGrid. A check-box click or the reset button
 * stores a comma-separated 1/0 string under the app property "StockQuote_ColumnVisible" and sends
 * a general message of that name. Closing only hides the window, so the same instance is shown
 * again later.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace StockQuote.Views
{
    /// <summary>
    /// DataGridColumnsView.xaml 的互動邏輯
    /// </summary>
    public partial class DataGridColumnsView : Window
    {
        private DataGrid m_objGrid;
        private bool m_bIsFirstLoad = true;

        /// <summary>
        /// Rows shown in the dialog; CheckBox_Click reads each row's Visible after a click to build
        /// the saved string.
        /// </summary>
        private ObservableCollection<ColumnData> m_arrColumnData = new ObservableCollection<ColumnData>();
        /// <summary>
        /// Parallel to m_arrColumn: index i of both describes the same column, and ReloadColumns
        /// pairs them by index.
        /// </summary>
        private List<string> m_arrColumnOrder = new List<string>();
        private List<bool> m_arrColumn = new List<bool>();
        /// <summary>
        /// Reset runs here before the window is first shown; the dark window style is applied only
        /// when the app property reads "Dark".
        /// </summary>
        public DataGridColumnsView(DataGrid objGrid)
        {
            InitializeComponent();
            m_objGrid = objGrid;
            this.Icon = Application.Current.MainWindow.Icon;
            this.myDataGrid.ItemsSource = m_arrColumnData;
            this.IsVisibleChanged += ColumnSettingWindow_IsVisibleChanged;
            this.Closing += ColumnSettingWindow_Closing;
            Reset();

            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }
        }

        /// <summary>
        /// 設定Column排序寬度位置
        /// </summary>
        private void Reset()
        {
            try
            {
                m_arrColumnOrder.Clear();
                m_arrColumn.Clear();
                foreach (var tmp in m_objGrid.Columns)
                {
                    // Only template and text columns are listed; the header text is each entry's
                    // key, and a null header throws and is logged.
                    if (tmp is DataGridTemplateColumn || tmp is DataGridTextColumn)
                    {
                        //以Header名稱為唯一條件，目前沒發現Header名稱會重覆的 ^^
                        m_arrColumnOrder.Add(tmp.Header.ToString());
                        if (tmp.Visibility == Visibility.Visible)
                        {
                            m_arrColumn.Add(true);
                        }
                        else
                        {
                            m_arrColumn.Add(false);
                        }
                    }
                }
                // Each Reset also sends the column-visible message.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.General, null, "StockQuote_ColumnVisible");
            }
            catch (Exception ex)
            {
                StockQuoteModule.WriteLog("Reset() " + ex.ToString(), true);
            }
        }

        /// <summary>
        /// When the window becomes visible it is placed and Reset re-reads the grid; ReloadColumns
        /// then rebuilds the rows while m_bIsFirstLoad is true.
        /// </summary>
        private void ColumnSettingWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (Visibility == Visibility.Visible)
                {
                    Window owner = Window.GetWindow(m_objGrid);
                    
                    if (owner.WindowState == WindowState.Maximized)
                    {
                        TCoreAPI.Util.ShowWindowInCurrentScreen(this);
                    }
                    else
                    {
                        // Centres on the owner, e.g. owner Left 100 and Width 800 with this Width
                        // 300 gives Left 100 + 400 - 150 = 350; a maximized owner uses the screen
                        // helper instead.
                        Left = owner.Left + (owner.Width / 2) - (this.Width / 2);
                        Top = owner.Top + (owner.Height / 2) - (this.Height / 2);
                    }

                    Reset();//不要記憶上次位置，意義不大
                
                    if (m_bIsFirstLoad)
                    {
                        ReloadColumns();
                    }
                }
            }
            catch (Exception ex)
            {
                StockQuoteModule.WriteLog($"ColumnSettingWindow_IsVisibleChanged() {ex.ToString()}", true);
            }
        }
        private void ColumnSettingWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close and hiding keeps this window object alive for the next time it
            // is shown.
            Hide();
            e.Cancel = true;
        }

        private void ReloadColumns()
        {
            try
            {
                m_arrColumnData.Clear();
                for (int i = 0; i < m_arrColumnOrder.Count; i++)
                {
                    m_arrColumnData.Add(new ColumnData(m_arrColumnOrder[i], m_arrColumn[i]));
                }
            }
            catch (Exception ex)
            {
                StockQuoteModule.WriteLog($"ReloadColumns() {ex}", true);
            }
        }

        /// <summary>
        /// Refuses to leave no column visible: the flag becomes true as soon as any row is Visible,
        /// and if none is the clicked box is re-checked and nothing is stored or sent.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var roght_chk = (sender as CheckBox);
                bool IsAllUnChecked = false;
                //檢查是否全不勾則拒絕改變
                foreach (var m in m_arrColumnData)
                {
                    if (m.Visible)
                    {
                        IsAllUnChecked = true;
                        break;
                    }
                }

                if (!IsAllUnChecked)
                {
                    roght_chk.IsChecked = true;
                    return;
                }

                // One digit per row in row order, e.g. visible, hidden, visible gives "1,0,1".
                var li_colvisible = new List<int>();
                foreach (var m in m_arrColumnData)
                {
                    if (m.Visible)
                    {
                        li_colvisible.Add(1);
                    }
                    else
                    {
                        li_colvisible.Add(0);
                    }
                }
                Func.SetAppCommonProperty("StockQuote_ColumnVisible", string.Join(",", li_colvisible), false, null);
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.General, null, "StockQuote_ColumnVisible");
            }
            catch (Exception ex)
            {
                StockQuoteModule.WriteLog("CheckBox_Click() " + ex.ToString(), true);
            }
        }

        public override void OnApplyTemplate()
        {
            try
            {
                // Template parts that are missing are skipped, so the window also works with a
                // template lacking them.
                Button button = this.GetTemplateChild("PART_Close") as Button;
                if (button != null)
                {
                    button.Click += new RoutedEventHandler(Close_Click);
                }

                Border titleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (titleBar != null)
                {
                    titleBar.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(Border_MouseLeftButtonDown);
                }
            }
            catch (Exception ex)
            {
                StockQuoteModule.WriteLog($"OnApplyTemplate() {ex}", true);
            }
        }

        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Writes one "1" per grid column, counting every entry in m_objGrid.Columns,
                // including any that are neither text nor template columns.
                List<string> li_visible = new List<string>() ;
                for (int i = 0; i < m_objGrid.Columns.Count; i++)
                {
                    li_visible.Add("1");
                }
                Func.SetAppCommonProperty("StockQuote_ColumnVisible", String.Join(",", li_visible), false, null);
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.General, null, "StockQuote_ColumnVisible");
                foreach (ColumnData tmp in m_arrColumnData)
                {
                    tmp.Visible = true;
                }
                // Close passes through the Closing handler, so the window is hidden rather than
                // closed.
                this.Close();
            }
            catch (Exception ex)
            {
                StockQuoteModule.WriteLog($"btn_reset_Click() {ex}", true);
            }
        }
    }
}
