/*
 * A WPF user control that shows report rows in a DataGrid and hands most work to the
 * ReportViewModel it finds as its DataContext. The constructor links that view model back to the
 * control, starts its service, binds the grid to its reportDatas collection and restores the saved
 * column layout. Column visibility and order are kept as two comma-separated strings in
 * application properties: SaveColumnSetting writes them after a column-settings change, and
 * RestoreColumnSetting reads them back at construction. A right-click records which column was
 * hit, and the context menu uses that to freeze columns; the same menu also exports visible
 * columns to CSV, opens column settings or refreshes. Row expansion, show-all-filled and bulk
 * cancel actions are forwarded to the view model, with expansion run on background threads.
 */
using I4Framework;
using Microsoft.Win32;
using Prism.Interactivity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Services;
using ReportModule.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace ReportModule.Views
{
    /// <summary>
    /// ReportView.xaml 的互動邏輯
    /// </summary>
    public partial class ReportView : UserControl, IMasterWidget
    {
        /// <summary>
        /// Shared logger for the expander and toolbar handlers; the column and export code logs
        /// through Func.SystemLogger instead.
        /// </summary>
        private readonly static ICommonLogs commonLogs = ReportModule.CommonLogs;
        /// <summary>
        /// Bindable flag with default false; it is not two-way unless a binding asks for it.
        /// </summary>
        public static readonly DependencyProperty ShowEyeBlinkColumnProperty = DependencyProperty.Register("ShowEyeBlinkColumn", typeof(bool), typeof(ReportView), new FrameworkPropertyMetadata { DefaultValue = false, BindsTwoWayByDefault = false });

        private IMdiWindow _mdiWindow = null;
        /// <summary>
        /// Stays Guid.Empty until the host calls SetChannelId.
        /// </summary>
        private Guid _channel = Guid.Empty;
        /// <summary>
        /// Fixed per instance in the constructor and copied into the view model so its service can
        /// be told apart from other report views.
        /// </summary>
        public string ServiceGUID { get; }
        private ReportViewModel viewModel;
        /// <summary>
        /// Number of leading display columns to freeze, set by the last right-click on a cell or
        /// header; -1 means no column has been recorded.
        /// </summary>
        private int _FrozenColumnIdx = -1;

        /// <summary>
        /// Depends on InitializeComponent leaving a ReportViewModel in DataContext, because the
        /// later lines dereference viewModel without a null check.
        /// </summary>
        public ReportView()
        {
            Guid tmp = Guid.NewGuid();
            this.ServiceGUID = tmp.ToString();
            InitializeComponent();

            // ServiceGUID is pushed before SetService runs so the service is set up with this
            // instance's id.
            if (this.DataContext is ReportViewModel vm)
            {
                vm.ServiceGUID = this.ServiceGUID;
            }

            viewModel = this.DataContext as ReportViewModel;
            viewModel.view = this;
            viewModel.SetService();
            // The grid shows the view model's collection directly, so rows added or removed there
            // appear without rebinding.
            datagrid.ItemsSource = viewModel.reportDatas;
            // Runs after the columns exist from InitializeComponent, since restoring indexes into
            // datagrid.Columns.
            RestoreColumnSetting();
        }

        public void OnFloatingWindowFirstShow(Object parameter)
        {
        }

        public void SetCompositeGroupID(string groupServiceID)
        {
            if (this.DataContext is ReportViewModel vm)
            {
                vm.GroupServiceGUID = groupServiceID;
            }
        }

        private void DataGrid_ScrollChanged(Object sender, ScrollChangedEventArgs e)
        {
        }

        #region Dispose

        /// <summary>
        /// Releases only the view model; the control itself holds nothing else to free.
        /// </summary>
        public void Dispose()
        {
            viewModel.Dispose();
        }
        #endregion

        #region IMasterWidget
        /// <summary>
        /// Widget settings are not used for this view; column layout is persisted separately
        /// through the application properties below.
        /// </summary>
        string IMasterWidget.GetSettingString()
        {
            return string.Empty;
        }

        void IMasterWidget.SetSettingString(string setting)
        {
        }
        public Guid GetChannelId()
        {
            return _channel;
        }

        public void SetChannelId(Guid guid)
        {
            _channel = guid;
        }

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            _mdiWindow = mdiWindow;
        }

        public IMdiWindow MdiWindow { get => _mdiWindow; }

        #endregion
        #region Properties
        public bool ShowEyeBlinkColumn
        {
            get
            {
                return (bool)GetValue(ShowEyeBlinkColumnProperty);
            }
            set
            {
                SetValue(ShowEyeBlinkColumnProperty, value);
            }
        }
        #endregion

        #region export report to excel

        //將报表匯出為excel
        private void ExportToExcel()
        {
            // Builds one CSV string per grid row in datalist and one header line in title. Flag
            // turns true once any column has been written, so later columns are prefixed with a
            // comma.
            string title = "";
            List<string> datalist = new List<string>();
            for (int Idx = 0; Idx < datagrid.Items.Count; Idx++)
            {
                string data = "";
                datalist.Add(data);
            }
            bool Flag = false;

            // The outer loop walks display positions 0..n-1 and the inner loop finds the column
            // occupying each one, so the CSV follows on-screen order rather than the order of the
            // Columns collection.
            for (int ColIdx = 0; ColIdx < datagrid.Columns.Count; ColIdx++)
            {
                foreach (var DataGridColumn in datagrid.Columns)
                {

                    DataGridTextColumn col = DataGridColumn as DataGridTextColumn;
                    if (col != null && col.Header != null)
                    {
                        // Hidden text columns and text columns whose header is empty are left out
                        // of the export.
                        if (col.Visibility != Visibility.Visible || col.DisplayIndex != ColIdx || string.IsNullOrEmpty(col.Header.ToString()))
                            continue;
                        for (int DataIdx = 0; DataIdx < datagrid.Items.Count; DataIdx++)
                        {
                            string data = datalist[DataIdx];
                            if (Flag == true) data += ",";
                            // The cell value is read by using the column's binding path as a
                            // property name on the ReportData row. Commas are stripped so a value
                            // cannot add an extra CSV field, e.g. 1,000 becomes 1000.
                            ReportData rpDT = datagrid.Items[DataIdx] as ReportData;
                            System.Windows.Data.Binding binding = col.Binding as System.Windows.Data.Binding;
                            if (binding != null && binding.Path != null)
                            {
                                string PropName = binding.Path.Path;
                                Object objValue = rpDT.GetType().GetProperty(PropName).GetValue(rpDT);
                                if (objValue != null)
                                {
                                    data += objValue.ToString().Replace(",", "");
                                }
                            }
                            else
                            {
                                // With no usable binding the row string is left as it is, so the
                                // column still takes a field (just the separator) and the rows
                                // stay aligned with the header.
                                data = (data == null) ? "" : data;
                            }

                            datalist[DataIdx] = data;
                        }
                        if (Flag)
                        {
                            title += ",";
                        }
                        else
                        {
                            Flag = true;
                        }
                        title += col.Header;
                        // Only one column can sit at a given display position, so the search stops
                        // at the first match.
                        break;
                    }
                    else
                    {
                        DataGridTemplateColumn Tcol = DataGridColumn as DataGridTemplateColumn;
                        // Template columns have no binding to read, so a visible one adds its
                        // header and an empty field to every row. Unlike text columns, one with an
                        // empty header is still included.
                        if (Tcol != null && Tcol.Header != null && Tcol.Visibility == Visibility.Visible && Tcol.DisplayIndex == ColIdx)
                        {
                            if (Flag) title += ",";
                            title += Tcol.Header;
                            for (int DataIdx = 0; DataIdx < datagrid.Items.Count; DataIdx++)
                            {
                                string data = datalist[DataIdx];
                                if (Flag) data += ",";
                                datalist[DataIdx] = data;
                            }
                            Flag = true;
                            break;
                        }
                    }
                }
            }

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "CSV File|*.csv";
            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            sfd.Title = Func.GetResource("FilledReportModule.ExportExcel", "Report").ToString();
            sfd.FileName = "OrderReport.csv";
            // The rows are built before the dialog opens, so cancelling simply discards them and
            // writes nothing.
            if (sfd.ShowDialog() != true)
                return;

            try
            {
                // FileMode.Create overwrites an existing file of the same name.
                FileStream fs = new FileStream(sfd.FileName, FileMode.Create, FileAccess.ReadWrite);
                //BOM UTF8 編碼
                StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);

                sw.WriteLine(title);
                for (int Idx = 0; Idx < datalist.Count; Idx++)
                {
                    sw.WriteLine(datalist[Idx]);
                }
                // Closing the writer also flushes and closes the underlying FileStream.
                sw.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        //匯出後量報表時需使用下列函式修正欄位顯示
        public void ModifyColumnSetting(DataGrid datagrid)
        {
            // Applies the checkbox states from ColumnSettingWindow.colDatas to the given grid's
            // columns, matching each column by its header text against the entry's Name. The first
            // matching entry wins, and columns with no match keep their visibility. The result is
            // then saved from this view's own grid.
            try
            {
                foreach (var DataGridColumn in datagrid.Columns)
                {

                    DataGridTextColumn col = DataGridColumn as DataGridTextColumn;
                    if (col != null && col.Header != null)
                    {
                        foreach (ColumnData data in ColumnSettingWindow.colDatas)
                        {
                            if (col.Header.ToString() == data.Name)
                            {
                                col.Visibility = data.Check == true ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                        continue;
                    }

                    DataGridTemplateColumn Tcol = DataGridColumn as DataGridTemplateColumn;
                    if (Tcol != null && Tcol.Header != null)
                    {
                        foreach (ColumnData data in ColumnSettingWindow.colDatas)
                        {
                            if (Tcol.Header.ToString() == data.Name)
                            {
                                Tcol.Visibility = data.Check == true ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                }
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes one entry per text or template column, in Columns order, to each of two lists.
        /// Example: three columns where the second is hidden and the first two swapped on screen
        /// give visible "1,0,1" and index "1,0,2".
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> colVisible = new List<int>();
                List<int> colIndex = new List<int>();
                foreach (var DataGridColumn in datagrid.Columns)
                {
                    DataGridTextColumn col = DataGridColumn as DataGridTextColumn;
                    if (col != null)
                    {
                        colVisible.Add(col.Visibility == Visibility.Visible ? 1 : 0);
                        colIndex.Add(col.DisplayIndex);
                        continue;
                    }

                    DataGridTemplateColumn Tcol = DataGridColumn as DataGridTemplateColumn;
                    if (Tcol != null)
                    {
                        colVisible.Add(Tcol.Visibility == Visibility.Visible ? 1 : 0);
                        colIndex.Add(Tcol.DisplayIndex);
                    }
                }
                Func.SetAppCommonProperty("Report_DetailColumnVisible", string.Join(",", colVisible.ToArray()), false);
                Func.SetAppCommonProperty("Report_DetailColumnIndex", string.Join(",", colIndex.ToArray()), false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reverses SaveColumnSetting. Entry k of each stored list belongs to datagrid.Columns[k].
        /// When no value is stored, the empty default skips both steps, so the XAML layout stands.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                string visibles = Func.GetAppCommonProperty("Report_DetailColumnVisible", "").ToString();
                string indexs = Func.GetAppCommonProperty("Report_DetailColumnIndex", "").ToString();
                if (visibles != "")
                {
                    string[] split = visibles.Split(',');
                    List<string> sl = new List<string>(split);

                    // If the grid now has more columns than were saved, the extra ones are added
                    // as hidden and given the next display positions. Example: 5 saved entries and
                    // 7 columns add "0","0" to the visibility list and ",5,6" to the index string.
                    if (sl.Count < datagrid.Columns.Count)
                    {
                        for (int addidx = 1; addidx <= datagrid.Columns.Count - split.Length; addidx++)
                        {
                            sl.Add("0");
                            indexs += "," + (split.Length - 1 + addidx);
                        }
                    }

                    // Only text columns take the stored visibility; template columns keep the
                    // visibility set in XAML.
                    foreach (var DataGridColumn in datagrid.Columns)
                    {
                        DataGridTextColumn col = DataGridColumn as DataGridTextColumn;
                        if (col != null)
                        {
                            int colIdx = datagrid.Columns.IndexOf(col);
                            if (sl.Count > colIdx)
                            {
                                if(sl[colIdx] == "0")
                                    col.Visibility = Visibility.Collapsed;
                                else
                                    col.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
                if (indexs != "")
                {
                    // Stored entry i is the display position of column i. newIdx inverts that into
                    // the column at each position, e.g. "1,0,2" gives newIdx = {1,0,2}, so
                    // Columns[1] goes to position 0 and Columns[0] to position 1. A non-numeric
                    // entry, or a position outside the list, throws here and is logged, and the
                    // visibility already applied is kept.
                    string[] split = indexs.Split(',');
                    int[] newIdx = new int[split.Length];
                    for (int i = 0; i < split.Length; i++)
                    {
                        newIdx[int.Parse(split[i])] = i;
                    }
                    
                    // Positions are assigned in ascending order. The DataGrid shifts other columns
                    // when one DisplayIndex changes, and this order keeps the columns already
                    // placed from moving again.
                    for (int i = 0; i < newIdx.Length; i++)
                    {
                        if (datagrid.Columns.Count > newIdx[i])
                        {
                            datagrid.Columns[newIdx[i]].DisplayIndex = i;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest cell or column header.
        /// It then records that column's display position plus one, which is how many leading
        /// columns a later lock freezes. Example: a right-click in the column at position 2 stores
        /// 3.
        /// </summary>
        private void DataGrid_MouseRightClick(object sender, MouseButtonEventArgs e)
        {
            // Reset first, so a click outside any cell or header leaves nothing to freeze.
            _FrozenColumnIdx = -1;
           DependencyObject obj = (DependencyObject)e.OriginalSource;
           while (obj != null && !(obj is DataGridCell) && !(obj is System.Windows.Controls.Primitives.DataGridColumnHeader))
           {
               obj = VisualTreeHelper.GetParent(obj);
           }

           if (obj == null)
               return;

           if (obj is System.Windows.Controls.Primitives.DataGridColumnHeader)
           {
               System.Windows.Controls.Primitives.DataGridColumnHeader dgcol = (System.Windows.Controls.Primitives.DataGridColumnHeader)obj;
               if (dgcol.Column != null)
                   _FrozenColumnIdx = dgcol.Column.DisplayIndex + 1;                
               return;
           }
           if (obj is DataGridCell)
           {
               DataGridCell dgCell = (DataGridCell)obj;
               _FrozenColumnIdx = dgCell.Column.DisplayIndex + 1;
               return;
           }            
        }

        //右鍵menu
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag chooses the action: 1 export, 2 column settings, 3 lock or
            // unlock columns, 4 refresh. Other numbers do nothing.
            MenuItem menu = sender as MenuItem;
            int Idx = int.Parse(menu.Tag.ToString());
            switch (Idx)
            {
                case 1:
                    ExportToExcel();
                    break;
                case 2:
                    // The settings window is placed in screen coordinates near the mouse and shown
                    // modally, so this handler waits until it closes.
                    Point p = Mouse.GetPosition(menu as IInputElement);
                    Point s = menu.PointToScreen(p);
                    ColumnSettingWindow cs = new ColumnSettingWindow(this, datagrid);
                    cs.Top = s.Y - 100;
                    cs.Left = s.X - 70;
                    cs.ShowDialog();
                    break;
                case 3:
                    // Acts as a toggle: any frozen columns are released first. Otherwise it
                    // freezes up to the column recorded by the last right-click, if there was one,
                    // and the item's caption changes to offer the opposite action.
                    if (datagrid.FrozenColumnCount > 0)
                    {
                        menu.Header = Func.GetResource("FilledReportModule.LockColumn", "Lock").ToString();
                        datagrid.FrozenColumnCount = 0;
                    }
                    else
                    {
                        int col = _FrozenColumnIdx;
                        if (col > 0)
                        {
                            menu.Header = Func.GetResource("FilledReportModule.UnlockColumn", "Unlock").ToString();
                            datagrid.FrozenColumnCount = col;
                        }
                    }
                    // Cleared in every case so a later lock needs a fresh right-click.
                    _FrozenColumnIdx = -1;
                    break;
                case 4:
                    if (viewModel != null)
                        viewModel.Reflash();
                    break;
            }
        }

        private void datagrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        #region expander

        //單一展開.by group
        private void Expander_Click(object sender, RoutedEventArgs e)
        {
            // The toggle button's Tag carries the ReportData row it belongs to; buttons without
            // one are ignored.
            try
            {
                System.Windows.Controls.Primitives.ToggleButton button = sender as System.Windows.Controls.Primitives.ToggleButton;
                if (button.Tag != null)
                {
                    ReportData rd = button.Tag as ReportData;
                    ExpandReport(rd);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows or hides the sub-report of one row, chosen by the row's current bIsExpanded value.
        /// The work runs on a new thread, so anything the view model does to WPF objects there has
        /// to go through the dispatcher. The catch keeps a failure from escaping the worker thread.
        /// </summary>
        private void ExpandReport(ReportData rd)
        {
            if (rd != null)
            {
                System.Threading.Thread th = new System.Threading.Thread(() =>
                {
                    try
                    {
                        if (rd.bIsExpanded)
                        {
                            viewModel.ShowSubReport(true, rd);
                        }
                        else
                        {
                            viewModel.HideSubReprot(rd);
                        }
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
                    }
                });
                th.Start();
            }
        }

        //全部展開
        private void Expander_Click_All(object sender, RoutedEventArgs e)
        {
            // Flips the view model's expand-all flag, then applies it to each row whose
            // GroupOrderType is Normal; rows of any other type keep their own state. All of this
            // runs on a background thread, like the single-row expander.
            System.Threading.Thread th = new System.Threading.Thread(() =>
            {
                try
                {
                    viewModel.bIsExpandedAll = !viewModel.bIsExpandedAll;         //全部展開按鈕，依照這個屬性值(bool) ture表示要全部展開 false表示要全部縮小
                    foreach (ReportData data in viewModel.reportDatas)
                    {
                        if(data.GroupOrderType == GroupOrderType.Normal)
                        {
                            data.bIsExpanded = viewModel.bIsExpandedAll;
                            if (data.bIsExpanded)
                            {
                                viewModel.ShowSubReport(true, data);
                            }
                            else
                            {
                                viewModel.HideSubReprot(data);
                            }
                        }                        
                    }
                }
                catch (Exception ex)
                {
                    commonLogs.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            });
            th.Start();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Lets the view model re-evaluate whether the cancel button should be enabled after a
            // row checkbox changes.
            viewModel.SetCancelButtonEnable();
        }
        #endregion

        //查詢所有已成交單
        private void ShowAllFilled_Click(object sender, RoutedEventArgs e)
        {
            // The flag is flipped before ShowOrHideEyes so that the method acts on the new value.
            try
            {
                viewModel.bIsShowAllFill = !viewModel.bIsShowAllFill;
                viewModel.ShowOrHideEyes();
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        //刪單動作
        private void comboBox_action_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each item's Tag names a bulk cancel action, and unknown tags are ignored.
            if(comboBox_action.SelectedItem != null)
            {
                string tag = (comboBox_action.SelectedItem as ComboBoxItem).Tag.ToString();
                switch (tag)
                {
                    case "AllCancel":
                        viewModel.AllCancel();
                        break;
                    case "CancelBuy":
                        viewModel.AllBuyCancel();
                        break;
                    case "CancelSell":
                        viewModel.AllSellCancel();
                        break;
                }
            }
            // Clearing the selection lets the same action be picked again. It raises this handler
            // once more with no selected item, which the null check above skips.
            comboBox_action.SelectedIndex = -1;
        }

        private void datagrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
    }

}
