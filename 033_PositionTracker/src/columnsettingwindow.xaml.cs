/*
 * Lets the user choose which columns of one of the position tracker view's grids are shown, and
 * sets that view's row height and font size. The constructor snapshots the grid's titled text
 * columns and their visibility into two parallel lists. On Loaded these lists are copied into the
 * static colDatas collection that the settings grid shows. Ticking a box hands the grid back to
 * the view's ModifyColumnSetting, and the reset button sends a framework message named after the
 * grid being edited. RowHeight and FrontSize forward each new value straight to the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using I4Framework;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Enum.Services;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Interfaces.Services;
using TCoreAPI;
using Puzzle.Predefine.Enum;
using Prism.Ioc;
using Newtonsoft.Json;

namespace PositionTracker
{
    public partial class ColumnSettingWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so every settings window shares one collection; ReloadColumns clears it whenever
        /// a window loads, and the last window loaded decides its content.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        private int _FrontSize;

        public int FrontSize
        {
            get { return _FrontSize; }
            set
            {
                // Unchanged values are ignored, so the view is told only about real changes.
                if (_FrontSize == value)
                    return;

                _FrontSize = value;
                this.Notify("FrontSize");

                // A parent that is not a PositionTrackerView makes win null, and the size is then
                // only stored here.
                Views.PositionTrackerView win = this.parent as Views.PositionTrackerView;

                if (win != null)
                {
                    win.ChangeFrontSize(_FrontSize);
                }
            }
        }


        private int _RowHeight;

        public int RowHeight
        {
            get { return _RowHeight; }
            set
            {
                if (_RowHeight == value)
                    return;

                _RowHeight = value;
                this.Notify("RowHeight");

                Views.PositionTrackerView win = this.parent as Views.PositionTrackerView;

                if (win != null)
                {
                    // Same forwarding as FrontSize, through the view's ChangeRowHeight.
                    win.ChangeRowHeight(_RowHeight);
                }
            }
        }



        // 暫存之前的欄位順序
        public List<string> list_column_order = new List<string>();
        /// <summary>
        /// Parallel to list_column_order: entry i tells whether the column titled
        /// list_column_order[i] was visible.
        /// </summary>
        public List<bool> list_column = new List<bool>();

        /// <summary>
        /// The view that opened this window; setters and handlers reach it through a cast.
        /// </summary>
        private UserControl parent;
        /// <summary>
        /// The grid whose columns are edited; the reset button compares it with the view's grids.
        /// </summary>
        private DataGrid UDataGrid;

        public ColumnSettingWindow(UserControl p, DataGrid datagrid)
        {
            try
            {
                InitializeComponent();

                parent = p;
                UDataGrid = datagrid;

                this.DataContext = this;

                this.Owner = Application.Current.MainWindow;
                this.Icon = Application.Current.MainWindow.Icon;


                this.myDataGrid.ItemsSource = colDatas;

                bool bIsMonth = false;
                Views.PositionTrackerView winDetail = this.parent as Views.PositionTrackerView;
                // A parent that is not a PositionTrackerView leaves winDetail null, so this line
                // throws and the catch logs it with both lists still empty.
                if (datagrid == winDetail.MonthGrid)
                    bIsMonth = true;

                // The view holds the row height and font size that its grids' styles read.
                this.RowHeight = winDetail.RowHeight;
                // Both fields start at 0, so unless the view's value is 0, these assignments call
                // back into the view with the value just read from it.
                this.FrontSize = winDetail.FrontSize;

                this.Loaded += ColumnSettingWindow_Loaded;

                if (p != null)
                {
                    // 初始化我的暫存清單
                    foreach (var column in datagrid.Columns)
                    {
                        // For the month grid the first column is skipped whatever its type;
                        // bIsMonth is cleared on that column, so every later column is examined.
                        if (bIsMonth)
                        {
                            bIsMonth = false;
                        }
                        else
                        {
                            // Only text columns with a non-empty header are listed, so other
                            // columns cannot be toggled here. Example: headers "A", "", "B" give
                            // list_column_order ["A", "B"].
                            if (column is DataGridTextColumn && (column as DataGridTextColumn).Header != null && !string.IsNullOrEmpty((column as DataGridTextColumn).Header.ToString()))
                            {
                                list_column_order.Add((column as DataGridTextColumn).Header.ToString());
                                if ((column as DataGridTextColumn).Visibility == Visibility.Visible)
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
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        private void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.ReloadColumns();
        }

        /// <summary>
        /// Rebuilds colDatas from the snapshot; the two lists are filled together, so they have the
        /// same length.
        /// </summary>
        private void ReloadColumns()
        {
            try
            {
                colDatas.Clear();


                for (int i = 0; i < list_column_order.Count; i++)
                {
                    var name = list_column_order[i];
                    var check = list_column[i];

                    colDatas.Add(new ColumnData(name, check));
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public override void OnApplyTemplate()
        {
            // Missing template parts are skipped, leaving that button or drag area without a
            // handler.
            Button btnClose = this.GetTemplateChild("PART_Close") as Button;
            if (btnClose != null)
                btnClose.Click += new RoutedEventHandler(btn_close_Click);

            Border bdrTitleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdrTitleBar != null)
                bdrTitleBar.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bdr_MouseLeftButtonDown);
        }

        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Close ends this instance; editing columns again needs a new window.
            this.Close();
        }


        /// <summary>
        /// Keeps at least one column checked: if no entry is checked when the click arrives, the
        /// clicked box is ticked again and the view is not told.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {

            CheckBox cb = sender as CheckBox;

            bool check = false;

            foreach (ColumnData data in colDatas)
            {
                // One checked entry is enough to let the change through.
                if (data.Check)
                    check = true;
            }

            if (!check)
            {
                cb.IsChecked = true;
                return;
            }

            Views.PositionTrackerView win = this.parent as Views.PositionTrackerView;
            // The view applies the current check states to the grid this window was opened for.
            if (win != null)
                win.ModifyColumnSetting(UDataGrid);


        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            // The tag stays "" for a sender that is neither a Button nor a CheckBox, which then
            // takes the reset branch.
            string Tag = "";
            if (sender is Button)
                Tag = (sender as Button).Tag.ToString();
            if (sender is CheckBox)
                Tag = (sender as CheckBox).Tag.ToString();

            Views.PositionTrackerView win = this.parent as Views.PositionTrackerView;
            if (Tag == "1")
            {
                // Tag "1" shows a modal notice with one button; the resource text's literal "\n"
                // sequences become line breaks.
                TCoreAPI.DialogWindow win2 = new TCoreAPI.DialogWindow(false)
                {
                    Owner = Application.Current.MainWindow,          // 新增這行，用來讓獨立出來的MessageWindow可以設定owner
                    txtBlock1 = { Text = Func.GetResource("NewOrderBox.k513", "重启软件后生效!").ToString().Replace("\\n", "\r\n") },
                    btn_no = { Visibility = Visibility.Hidden }
                };
                win2.ShowDialog();
                return;
            }
            else
            {

                // The message name depends on which of the view's grids this window edits; any
                // grid other than the detail, total and month grids gets the RTotal reset.
                if (UDataGrid == win.DetailGrid)
                {
                    Func.SendMessage(this, Define.MessageType.InsideMessage, null, "PositionTracker_ResetToDefault");

                }


                else if (UDataGrid == win.TotalGrid)
                {
                    Func.SendMessage(this, Define.MessageType.InsideMessage, null, "PositionTracker_ResetToTotalDefault");
                }

                else if (UDataGrid == win.MonthGrid)
                {
                    Func.SendMessage(this, Define.MessageType.InsideMessage, null, "PositionTracker_ResetToMonthDefault");
                }
                else
                {
                    Func.SendMessage(this, Define.MessageType.InsideMessage, null, "PositionTracker_ResetToRTotalDefault");
                }


                // The window closes after sending the reset, so it does not keep showing the old
                // column list.
                this.Close();
            }
        }

        private void Cbx_showdigitlength_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }


    }

    /// <summary>
    /// One row of the settings grid, holding a column header and whether that column is shown; each
    /// property raises PropertyChanged when it changes.
    /// </summary>
    public class ColumnData : INotifyPropertyChanged
    {
        public ColumnData(string name, bool call)
        {
            _Name = name;
            _Check = call;
        }

        /// <summary>
        /// Always reads as an empty string; values written to it are discarded.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set
            {


            }
        }

        private bool _Check;

        public bool Check
        {
            get { return _Check; }
            set
            {
                if (_Check == value)
                    return;

                _Check = value;
                this.Notify("Check");
            }
        }

        private string _Name;

        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name == value)
                    return;

                _Name = value;
                this.Notify("Name");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }


    }

}
