/*
 * Code-behind for a dialog that lists the Call grid's columns of a parent TQuoteView and lets the
 * user show or hide each column on the Call and Put sides. reset reads the parent's two grids into
 * four parallel lists. ReloadColumns turns those lists into ColumnData rows bound to myDataGrid.
 * The check box handlers edit those rows and then send the whole collection through
 * I4Framework.Func.SendMessage, under a key that includes the parent's hash code. Single and
 * select-all clicks are batched by a one-shot timer, while the symmetry and reset buttons send at
 * once. Closing only hides the window, so one instance is reused and refreshed each time it is
 * shown.
 */
using OptionChains.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;

namespace OptionChains.Views
{
    /// <summary>
    /// ColumnSettingWindowView.xaml 的交互逻辑
    /// </summary>
    public partial class ColumnSettingWindowView : Window
    {
        /// <summary>
        /// Source of the Call and Put grids that reset reads, and of the hash code used in every
        /// message key. If it is null, reset leaves the lists empty.
        /// </summary>
        public TQuoteView parent;

        /// <summary>
        /// 远程日志实现类。
        /// </summary>
        private static readonly Puzzle.Interfaces.Infrastructure.ICommonLogs commonLogs = OptionChainsModule.CommonLogs;

        /// <summary>
        /// Rows shown in myDataGrid. ReloadColumns rebuilds this collection from the lists, and the
        /// same instance is the payload of the show/hide messages.
        /// </summary>
        ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        /// <summary>
        /// These four lists are filled in step, one entry per Call-grid column in order.
        /// list_column2 gets false when no matching Put column is found.
        /// </summary>
        public List<string> list_column_order = new List<string>();
        public List<string> list_column_path = new List<string>();
        public List<bool> list_column1 = new List<bool>();
        public List<bool> list_column2 = new List<bool>();
        bool firstLoad = true;


        public ColumnSettingWindowView(TQuoteView p)
        {
            InitializeComponent();
            parent = p;

            Icon = System.Windows.Application.Current.MainWindow.Icon;

            myDataGrid.ItemsSource = colDatas;

            checkbox_symmetry.Click += checkbox_symmetry_Click;


         
            this.IsVisibleChanged += ColumnSettingWindow_IsVisibleChanged;
            this.Closing += ColumnSettingWindow_Closing;

            // Fills the lists before the window is first shown. The rows themselves are built
            // later, when the window becomes visible.
            reset();

            // Applies the BlackWindow style only when the shared app property AppExtendedResources
            // is exactly "Dark".
            if (I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                this.Style = I4Framework.Func.GetResource("BlackWindow") as Style;
        }


        private void reset()
        {
            try
            {
                // The setting is a comma-separated list of Call grid column indexes to leave out
                // of the dialog. Entries that do not parse as integers are dropped, so "0, 3,x"
                // yields 0 and 3, and the default "-1" matches no index.
                string optionsRB = I4Framework.Func.GetAppCommonProperty("OptionChains_ExcludeColumn", "-1").ToString();
                List<int> temp = new List<int>();
                foreach (string s in optionsRB.Split(','))
                {
                    int n;
                    if (int.TryParse(s.Trim(), out n))
                    {
                        temp.Add(n);
                    }
                }

                // Localized headers with Call and Put as fallbacks. myDataGrid must define at
                // least two columns.
                myDataGrid.Columns[0].Header = I4Framework.Func.GetResource("OptionChains.ColumnSetting.0122", "Call").ToString();
                myDataGrid.Columns[1].Header = I4Framework.Func.GetResource("OptionChains.ColumnSetting.0123", "Put").ToString();



                if (parent != null)
                {
                    list_column_path.Clear();
                    list_column_order.Clear();
                    list_column1.Clear();
                    list_column2.Clear();
                    foreach (DataGridTextColumn tc in parent.dataGrid_Call.Columns)
                    {
                        // IndexOf gives the column's position in the Columns collection, which is
                        // what the excluded indexes refer to.
                        int index = parent.dataGrid_Call.Columns.IndexOf(tc);
                        if (temp.Contains(index))
                        {
                            continue;
                        }

                        list_column_order.Add(tc.Header.ToString());

                        // If a column's binding is not a Binding, reading Path throws. The catch
                        // below logs the error, and the lists keep only the columns processed up
                        // to that point.
                        string path = (tc.Binding as Binding).Path.Path;
                        list_column_path.Add(path);

                        // Records the Call-side visibility; Hidden and Collapsed both count as not
                        // shown.
                        if (tc.Visibility == Visibility.Visible)
                        {
                            list_column1.Add(true);
                        }
                        else
                        {
                            list_column1.Add(false);
                        }

                        foreach (DataGridTextColumn t in parent.dataGrid_Put.Columns)
                        {
                            // When the Put column is PIV and the Call column is CIV, PIV or
                            // CIV/PIV, the PIV column's visibility becomes the Put flag and the
                            // search stops. For any other Call header this branch adds nothing.
                            if (t.Header.ToString() == "PIV")
                            {
                                if (tc.Header.ToString() == "CIV" || tc.Header.ToString() == "PIV" || tc.Header.ToString() == "CIV/PIV")
                                {
                                    if (t.Visibility == Visibility.Visible)
                                    {
                                        list_column2.Add(true);

                                        break;
                                    }
                                    else
                                    {
                                        list_column2.Add(false);
                                        break;
                                    }
                                }
                            }
                            // Other columns are paired with the Put column that has the same
                            // header. If none matches, false is added for this column after the loop.
                            if (t.Header.ToString() == tc.Header.ToString())
                            {
                                if (t.Visibility == Visibility.Visible)
                                {
                                    list_column2.Add(true);
                                    break;
                                }
                                else
                                {
                                    list_column2.Add(false);
                                    break;
                                }
                            }
                        }

                        // Each matching branch adds one entry and then breaks, so the loop adds at
                        // most one entry. This check keeps list_column2 exactly as long as
                        // list_column1.
                        if (list_column2.Count < list_column1.Count)
                        {
                            list_column2.Add(false);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 147, nameof(reset), @"D:\GitLab-Runner\builds\ZR6tUx9o\0\winapp\i5\widgets\optionchains\Views\ColumnSettingWindowView.xaml.cs");
            }
        }

        private void checkbox_symmetry_Click(object sender, RoutedEventArgs e)
        {
            // Stores the symmetry choice as "1" or "0" in the shared Common setting, which
            // IsVisibleChanged reads back to set the check box.
            Common.ColumnSymmetry = checkbox_symmetry.IsChecked == true ? "1" : "0";

            // Sent immediately rather than through the timer, with the current rows as payload.
            I4Framework.Func.SendMessage(this,
            I4Framework.Define.MessageType.KeepDataToDict,
            colDatas,
            "OptionChains_ChangeColumnShowHide" + parent.GetHashCode());
        }

      

        private void ColumnSettingWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.Visibility == Visibility.Visible)
                {
                    // A maximized host window defers to ShowWindowInCurrentScreen; otherwise the
                    // dialog is centred over the host. For example, host Left 100 and Width 1000
                    // with a dialog Width 400 gives Left 100 + 500 - 200 = 400.
                    Window win = Window.GetWindow(parent);

                    if (win.WindowState == WindowState.Maximized)
                    {
                        TCoreAPI.Util.ShowWindowInCurrentScreen(this);
                    }
                    else
                    {
                        this.Left = win.Left + (win.Width / 2) - (this.Width / 2);
                        this.Top = win.Top + (win.Height / 2) - (this.Height / 2);
                    }

                    // Re-reads the parent grids on every show, so the lists reflect the grids'
                    // current visibility.
                    reset();



                    // Rows are rebuilt from the fresh lists only while firstLoad is set, and the
                    // symmetry box is restored from Common.ColumnSymmetry at the same time.
                    if (firstLoad)
                    {
                        ReloadColumns();
                        checkbox_symmetry.IsChecked = Common.ColumnSymmetry == "1";
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 251, nameof(ColumnSettingWindow_IsVisibleChanged), @"D:\GitLab-Runner\builds\ZR6tUx9o\0\winapp\i5\widgets\optionchains\Views\ColumnSettingWindowView.xaml.cs");
            }
        }

        private void ColumnSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            // Cancelling the close and hiding instead keeps this instance and its rows alive.
            // Close calls from the buttons also end up here.
            this.Hide();
            e.Cancel = true;
        }

        private void ReloadColumns()
        {
            try
            {
                colDatas.Clear();
                // Builds one row per entry in list_column_order, in grid order. Missing flags
                // default to false, so an empty list_column1 or list_column2 yields rows with
                // nothing checked.
                for (int i = 0; i < list_column_order.Count; i++)
                {
                    string name = list_column_order[i];
                    bool col1 = false;
                    if (list_column1.Count - 1 >= i)
                    {
                        col1 = list_column1[i];
                    }
                    bool col2 = false;
                    if (list_column2.Count - 1 >= i)
                    {
                        col2 = list_column2[i];
                    }

                    // CIV and PIV are shown under the single name CIV/PIV; for example, a Call
                    // column headed PIV becomes a row named CIV/PIV.
                    if (name == "CIV" || name == "PIV")
                    {
                        name = "CIV/PIV";
                    }

                    colDatas.Add(new ColumnData(name, col1, col2));
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 344, nameof(ReloadColumns), @"D:\GitLab-Runner\builds\ZR6tUx9o\0\winapp\i5\widgets\optionchains\Views\ColumnSettingWindowView.xaml.cs");
            }
        }

        private void CheckBoxCall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                // If no row still has Call set, the clicked box is checked again and no message is
                // sent, so this handler cannot leave every Call column hidden.
                bool isAllUncheck = true;
                foreach (ColumnData d in colDatas)
                {
                    if (d.Call)
                    {
                        isAllUncheck = false;
                        break;
                    }
                }

                if (isAllUncheck)
                {
                    cb.IsChecked = true;
                }
                else
                {
                    CheckBox c = sender as CheckBox;
                    string tag = c.Tag.ToString();
                    foreach (ColumnData d in colDatas)
                    {
                        if (d.Name == tag)
                        {
                            d.Put = c.IsChecked == true;
                            break;
                        }
                    }

                    StartcCangeColumeShowHideTimer();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 401, nameof(CheckBoxCall_Click), @"D:\GitLab-Runner\builds\ZR6tUx9o\0\winapp\i5\widgets\optionchains\Views\ColumnSettingWindowView.xaml.cs");
            }
        }



        /// <summary>
        /// One-shot System.Threading.Timer shared by the click handlers and created on first use.
        /// </summary>
        Timer changeColumeShowHideTimer;
        /// <summary>
        /// A due time of 1000 ms with period 0 fires the callback once. Calling Change before it
        /// fires restarts the wait, so clicks within a second of each other collapse into one
        /// message, sent one second after the last click.
        /// </summary>
        private void StartcCangeColumeShowHideTimer()
        {
            if (changeColumeShowHideTimer == null)
            {
                changeColumeShowHideTimer = new Timer(DoChangeColumnShowHide, null, 1000, 0);
            }
            else
            {
                changeColumeShowHideTimer.Change(1000, 0);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread, and sends the current rows under the
        /// same parent-specific key as the symmetry handler.
        /// </summary>
        void DoChangeColumnShowHide(object state)
        {
            I4Framework.Func.SendMessage(this,
            I4Framework.Define.MessageType.KeepDataToDict,
            colDatas,
            "OptionChains_ChangeColumnShowHide" + parent.GetHashCode());
        }

        private void CheckBoxPut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                // Same guard for the Put side: if no row has Put set, the box is checked again and
                // nothing is sent.
                bool isAllUncheck = true;
                foreach (ColumnData d in colDatas)
                {
                    if (d.Put)
                    {
                        isAllUncheck = false;
                        break;
                    }
                }

                if (isAllUncheck)
                {
                    cb.IsChecked = true;
                }
                else
                {
                    CheckBox c = sender as CheckBox;
                    string tag = c.Tag.ToString();
                    foreach (ColumnData d in colDatas)
                    {
                        if (d.Name == tag)
                        {
                            d.Call = c.IsChecked == true;
                            break;
                        }
                    }

                    StartcCangeColumeShowHideTimer();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 465, nameof(CheckBoxPut_Click), @"D:\GitLab-Runner\builds\ZR6tUx9o\0\winapp\i5\widgets\optionchains\Views\ColumnSettingWindowView.xaml.cs");
            }
        }



        public override void OnApplyTemplate()
        {
            try
            {
                // Both template parts are optional; a style without PART_Close or PART_TITLEBAR
                // leaves that behaviour unhooked.
                Button btnClose = this.GetTemplateChild("PART_Close") as Button;
                if (btnClose != null)
                {
                    btnClose.Click += new RoutedEventHandler(btn_close_Click);
                }

                Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (bdr != null)
                {
                    bdr.MouseLeftButtonDown += Bdr_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 488, nameof(OnApplyTemplate), @"D:\GitLab-Runner\builds\ZR6tUx9o\0\winapp\i5\widgets\optionchains\Views\ColumnSettingWindowView.xaml.cs");
            }

        }

        private void Bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }



        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                checkbox_symmetry.IsEnabled = true;

                // Makes every row that is shown on either side shown on both; rows hidden on both
                // sides stay hidden. For example, Call true and Put false becomes true and true.
                foreach (ColumnData col in colDatas)
                {
                    if (col.Call)
                    {
                        col.Put = true;
                    }
                    else if (col.Put)
                    {
                        col.Call = true;
                    }
                }

                // 重置状态为首次加载，防止代码内部判断使用以前记录的固定的列宽
                parent.parent.isFirstResetToDefault = true;

                // 恢复默认列顺序 and 恢复默认列显示设置
                I4Framework.Func.SendMessage(this,
                    I4Framework.Define.MessageType.KeepDataToDict,
                    null,
                    "OptionChains_ResetToDefault" + parent.GetHashCode());

                Close();
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace, 525, nameof(btn_reset_Click), @"D:\GitLab-Runner\builds\ZR6tUx9o\0\winapp\i5\widgets\optionchains\Views\ColumnSettingWindowView.xaml.cs");
            }
        }

        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            // Sets both flags of every row to the box's state, and may uncheck everything, which
            // the single-box handlers do not allow. It then uses the same delayed send.
            if ((sender as CheckBox).IsChecked == true)
            {

                foreach (ColumnData data in colDatas)
                {
                    data.Call = true;
                    data.Put = true;
                }
            }
            else
            {
                foreach (ColumnData data in colDatas)
                {
                    data.Call = false;
                    data.Put = false;
                }
            }

            StartcCangeColumeShowHideTimer();
        }
    }



}
