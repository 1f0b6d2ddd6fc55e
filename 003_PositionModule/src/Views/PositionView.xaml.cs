/*
 * Shows positions in a grid widget and turns user actions on it into orders, charts and exports.
 * The constructor takes the PositionViewModel from the XAML DataContext, links it back to this
 * view, and builds a column-setting model for the grid; on first load those column settings are
 * applied and positions are reloaded on a worker thread. When the view model's selected position
 * changes, the selection is published on the widget's channel and as a symbol change. Channel
 * messages carrying an int or decimal close net positions. Grid clicks and menu buttons open order
 * or chart widgets, copy RTD strings, export visible cells to CSV, toggle the summary row and
 * freeze columns, and a grid right-click records the column that the freeze command later uses.
 */
namespace PositionModule.Views
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Input;
    using System.ComponentModel;
    using System.Text;
    using System.IO;
    using Microsoft.Win32;

    using PositionModule.DataStruct;
    using PositionModule.ViewModels;
    using Newtonsoft.Json;
    using Puzzle.Predefine.Interfaces.Services;
    using Puzzle.Predefine.Interfaces;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Enum;
    using Puzzle.Predefine.Enum.Menu;
    using Puzzle.Predefine.AttachedProp;
    using static PositionModule.PositionModuleModule;
    using System.Threading.Tasks;
    using Predefine.Interfaces.Infrastructure.Config;
    using Predefine.Domains;

    /// <summary>
    /// PositionView.xaml 的互動邏輯
    /// </summary>
    public partial class PositionView : Widget
    {
        #region Private fileds
        /// <summary>
        /// Taken from the DataContext declared in XAML; the handlers below read it without null
        /// checks, so the constructor must assign it before any event fires.
        /// </summary>
        private PositionViewModel viewModel;
        private ColumnSettingWindowViewModel columnSettingWindowViewModel;
        /// <summary>
        /// Frozen column count captured by the last grid right-click (column DisplayIndex plus
        /// one), or -1 when none was captured; FrozenColumn_Click consumes it and always resets it
        /// to -1.
        /// </summary>
        private int _FrozenColumnIdx = -1;

        private IGobalSetting gobalSetting;
        private IRTDService rtdService;
        #endregion

        #region Constructor 
        // This class is used SmartSorter to sorting DataGrid
        public class SmartSorter : IComparer
        {
            /// <summary>
            /// Kept public so callers can read which direction this sorter was built for; it is set
            /// only in the constructor.
            /// </summary>
            public ListSortDirection _direction { get; private set; }
            /// <summary>
            /// The column's SortMemberPath, used as the key for the PositionViewData indexer.
            /// </summary>
            private string _colName;

            public SmartSorter(ListSortDirection direction, string colName)
            {
                this._direction = direction;
                this._colName = colName;
            }
            /// <summary>
            /// Ordering rules, applied in this order: rows with IsTopMost always come before other
            /// rows, whatever the direction; then a null value in the sort column sorts before a
            /// non-null one, also in both directions; then values are compared as text when neither
            /// parses as a decimal, and as decimals otherwise. For example, "10" and "9" compare
            /// numerically, so 9 comes first in ascending order, whereas a string comparison would
            /// put "10" first.
            /// </summary>
            public int Compare(object x, object y)
            {
                // Both items are assumed to be PositionViewData rows from the grid's source.
                PositionViewData tempX = x as PositionViewData;
                PositionViewData tempY = y as PositionViewData;
                if (tempX.IsTopMost)
                    return tempY.IsTopMost ? 0 : -1;
                if (tempY.IsTopMost)
                    return 1;
                if (tempX[_colName] == null)
                    return tempY[_colName] == null ? 0 : -1;
                if (tempY[_colName] == null)
                    return 1;
                string strX = tempX[_colName].ToString();
                string strY = tempY[_colName].ToString();

                // Numeric parsing runs on the ToString text of each value, so its result depends
                // on the current culture's number format.
                bool isDecX = decimal.TryParse(strX, out decimal decX);
                bool isDecY = decimal.TryParse(strY, out decimal decY);
                if (!isDecX && !isDecY)
                {
                    if (_direction == ListSortDirection.Ascending)
                        return strX.CompareTo(strY);
                    else
                        return strY.CompareTo(strX);
                }
                else
                {
                    if (_direction == ListSortDirection.Ascending)
                        return decX.CompareTo(decY);
                    else
                        return decY.CompareTo(decX);
                }
            }
        }

        public PositionView(
            IGobalSetting gobalSetting,
            IRTDService rtdService,
            IConfigStore configStore)
        {
            // Must run first, because the DataContext read below is created by the XAML.
            InitializeComponent();

            this.gobalSetting = gobalSetting;
            this.rtdService = rtdService;

            this.viewModel = this.DataContext as PositionViewModel;
            // Gives the view model a back-reference to this view.
            this.viewModel.parentView = this;
            // The column-setting model works directly on the grid instance passed here; the same
            // model is reused by the column settings dialog and applied in OnFirstLoaded.
            this.columnSettingWindowViewModel =
                new ColumnSettingWindowViewModel(this.EventPlatformFactory,
                                                 configStore,
                                                 this.PART_DefaultPositionViewDataGrid,
                                                 "19DD2E17662B4F3BBADE37920B3C3C40");
            // Removed again in Dispose.
            this.viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }
        #endregion

        #region Private Method
        /// <summary>
        /// For every change of SelectedPosition, the new value is published on this widget's own
        /// channel, even when it is null. Only when it is non-null are the symbol details looked up
        /// and broadcast on the shared ChangeSymbol channel, with Guid.Empty as the sender channel.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(viewModel.SelectedPosition))
            {
                this.eventPlatform.Publish(new EventPlatformArgs(this, this.channel)
                {
                    Args = this.viewModel.SelectedPosition
                });

                if (this.viewModel.SelectedPosition != null)
                {
                    SymbolInfoBase symbolinfo = SymbolInfoService.GetSymbolInfo(this.viewModel.SelectedPosition.Symbol);
                    EventPlatformArgs ep = new EventPlatformArgs(this, Guid.Empty)
                    {
                        Args = symbolinfo
                    };
                    this.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChangeSymbol).Publish(ep);
                }
            }
        }

        protected override void OnFirstLoaded()
        {
            base.OnFirstLoaded();

            // Column settings are applied on the UI thread before the reload starts.
            this.columnSettingWindowViewModel.Apply();


            // The reload runs on the thread pool, so loading positions does not block the first
            // render.
            Task.Run(() =>
            {
                this.viewModel.ReloadPosition();
            });
        }

        /// <summary>
        /// Only messages sent on this widget's channel are handled. A boxed int payload closes net
        /// positions by quantity, a boxed decimal closes them by percent, and any other payload is
        /// ignored.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            if (obj is EventPlatformArgs platformArgs && platformArgs.Guid == this.channel)
            {
                if (platformArgs.Args is int)
                {
                    this.viewModel.CloseNetPosition((int)platformArgs.Args);
                }
                else if (platformArgs.Args is decimal)
                {
                    this.viewModel.CloseNetPositionByPercent((decimal)platformArgs.Args);
                }
            }
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
        }

        public override void Dispose()
        {
            base.Dispose();

            this.viewModel.Dispose();
            this.columnSettingWindowViewModel.Dispose();

            // The handler is detached after the view model has been disposed, so no selection
            // events reach this view after Dispose.
            this.viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Takes a snapshot of the grouping, the close-percent index and the tag into a LayoutSave
        /// and returns it as JSON. If this fails, the error is logged and an empty string is
        /// returned.
        /// </summary>
        public override string GetSettingString()
        {
            try
            {
                var grouping = this.viewModel.SelectedPositionGrouping;
                var idx = this.viewModel.ClosePercentSelectedIndex;
                var tag = this.viewModel.Tag;
                LayoutSave layoutsave = new LayoutSave { Tag = tag, ClosePercentSelectedIndex = idx, SelectedPositionGroupingType = grouping };
                return Puzzle.Predefine.Utilities.Utility.SerializableToJson(layoutsave);
            }
            catch (Exception ee)
            {
                CommonLogs.Error($"[{nameof(PositionViewModel)}] {ee.Message}{Environment.NewLine}{ee.StackTrace}");
            }
            return string.Empty;
        }

        /// <summary>
        /// Reverses GetSettingString. If the JSON is malformed, or it deserializes to null, the
        /// exception is thrown inside the try block and logged instead of propagating to the
        /// caller.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            try
            {
                var layoutsave = Puzzle.Predefine.Utilities.Utility.DeserializableFromJson<LayoutSave>(setting);
                this.viewModel.SetSettingString(layoutsave.SelectedPositionGroupingType, layoutsave.ClosePercentSelectedIndex, layoutsave.Tag);
            }
            catch (Exception ee)
            {
                CommonLogs.Error($"[{nameof(PositionViewModel)}] {ee.Message}{Environment.NewLine}{ee.StackTrace}");
            }
        }

        /// <summary>
        /// A left click on a cell opens the order box type chosen in the global setting for that
        /// row. The column's tag decides which value is prefilled; otherwise quantity "1" and price
        /// "0" are used. For example, a click in the Bid column passes BidString as the price with
        /// quantity "1", and a click in the SumLongQty column passes that sum as the quantity with
        /// price "0".
        /// </summary>
        private void DataGridCell_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is DataGridCell cell)
                    if (cell.DataContext is PositionViewData data)
                    {
                        // The tag is the attached value set on each column in XAML; columns with
                        // no string tag fall back to the defaults.
                        object tag = GridCoumngTag.GetTag(cell.Column);
                        string strOpenBuySell = "1";
                        string strPrice = "0";
                        if (tag is string)
                        {
                            switch (tag as string)
                            {
                                case nameof(data.Quantity):
                                    strOpenBuySell = data.Quantity.ToString();
                                    break;
                                case nameof(data.SumLongQty):
                                    strOpenBuySell = data.SumLongQty.ToString();
                                    break;
                                case nameof(data.SumShortQty):
                                    strOpenBuySell = data.SumShortQty.ToString();
                                    break;
                                case nameof(data.BidString):
                                    strPrice = data.BidString;
                                    break;
                                case nameof(data.AskString):
                                    strPrice = data.AskString;
                                    break;
                                case nameof(data.BidVolume):
                                    strOpenBuySell = data.BidVolume.ToString();
                                    break;
                                case nameof(data.AskVolume):
                                    strOpenBuySell = data.AskVolume.ToString();
                                    break;
                                default: break;
                            }
                        }
                        
                        this.SendOpenWidget(data.Symbol, gobalSetting.OrderBoxType, strPrice, strOpenBuySell, data.BrokerID, data.AccountID, data.Exchange, data.SymbolType);
                    }
            }
            catch(Exception ee)
            {
                CommonLogs.Error(ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Applies comma-separated visibility flags by each column's position in the Columns
        /// collection, not by DisplayIndex. "1" shows a column, any other value collapses it, and
        /// columns past the end of the list are shown. For example, "1,0" applied to four columns
        /// shows column 0, hides column 1 and shows columns 2 and 3. An empty string changes
        /// nothing.
        /// </summary>
        public void SetDataGridColVisi(string strColumnVisible, DataGrid dg)
        {
            if (strColumnVisible != "")
            {
                var value = strColumnVisible.Split(',');
                foreach (DataGridColumn dc in dg.Columns)
                {
                    int idx = dg.Columns.IndexOf(dc);

                    if (idx >= value.Count())
                        dc.Visibility = Visibility.Visible;
                    else
                        dc.Visibility = value[idx] == "1" ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        private void PART_DefaultPositionViewDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // The grid's built-in sort is cancelled so SmartSorter can keep top-most rows and
            // numeric ordering.
            e.Handled = true;    // 取消預設的排序。
            SmartSort(sender, e.Column);
        }

        /// <summary>
        /// Each click cycles the direction: unsorted or descending becomes ascending, and ascending
        /// becomes descending. The arrow shown in the column header follows the SortDirection set
        /// here.
        /// </summary>
        private void SmartSort(object sender, DataGridColumn column)
        {
            try
            {
                // 置換排序方向
                ListSortDirection sortDirection = ((column.SortDirection == null) || (column.SortDirection == ListSortDirection.Descending)) ? ListSortDirection.Ascending : ListSortDirection.Descending;

                column.SortDirection = sortDirection;  // 設定欄目標頭上顯示的向上或向下符號

                // 生成SmartSorter 對象 ，並綁定到CustomSort, 最後排序交由Framework 處理。
                ListCollectionView dataView = (ListCollectionView)CollectionViewSource.GetDefaultView((sender as DataGrid).ItemsSource);
                // Assigning CustomSort makes the collection view re-sort right away. The
                // ItemsSource's default view must be a ListCollectionView for the cast above to
                // succeed.
                dataView.CustomSort = new SmartSorter(sortDirection, column.SortMemberPath);
            }
            catch (Exception ee)
            {
            }
        }

        /// <summary>
        /// The row whose button raised the event takes priority; the selected position is the
        /// fallback, and nothing opens if neither exists. The flash order box always opens with
        /// price "0" and quantity "1".
        /// </summary>
        private void OpenFlashOrderBoxButton_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is FrameworkElement fe && fe.DataContext is PositionViewData data)
            {
                this.SendOpenWidget(data.Symbol, MenuGroupItems.ItemOrder_FlashOrders, "0", "1", data.BrokerID, data.AccountID, data.Exchange, data.SymbolType);
            }
            else if (this.viewModel.SelectedPosition != null)
            {
                this.SendOpenWidget(this.viewModel.SelectedPosition.Symbol, MenuGroupItems.ItemOrder_FlashOrders, "0", "1", this.viewModel.SelectedPosition.BrokerID, this.viewModel.SelectedPosition.AccountID, this.viewModel.SelectedPosition.Exchange, this.viewModel.SelectedPosition.SymbolType);
            }
        }

        private void OpenOrderTicketButton_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is FrameworkElement fe && fe.DataContext is PositionViewData data)
            {
                this.SendOpenWidget(data.Symbol, MenuGroupItems.ItemOrder_OrderTicketView, "0", "1", data.BrokerID, data.AccountID, data.Exchange, data.SymbolType);
            }
            else if (this.viewModel.SelectedPosition != null)
            {
                this.SendOpenWidget(this.viewModel.SelectedPosition.Symbol, MenuGroupItems.ItemOrder_OrderTicketView, "0", "1", this.viewModel.SelectedPosition.BrokerID, this.viewModel.SelectedPosition.AccountID, this.viewModel.SelectedPosition.Exchange, this.viewModel.SelectedPosition.SymbolType);
            }
        }

        /// <summary>
        /// The chart needs only the symbol, so no price, quantity or account is passed.
        /// </summary>
        private void OpenTrendChartButton_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is FrameworkElement fe && fe.DataContext is PositionViewData data)
            {
                this.SendOpenWidget(data.Symbol, MenuGroupItems.ItemAnalysis_CandlestickChart);
            }
            else if (this.viewModel.SelectedPosition != null)
            {
                this.SendOpenWidget(this.viewModel.SelectedPosition.Symbol, MenuGroupItems.ItemAnalysis_CandlestickChart);
            }
        }

        /// <summary>
        /// Builds the CSV from the text shown in each visible cell rather than from the raw values,
        /// so the numbers keep the grid's formatting. Because rows are virtualized, a row with no
        /// generated container is scrolled into view so that it gets one; rows that still have no
        /// container are left out.
        /// </summary>
        private void ExportToExcelButton_Click(object sender, RoutedEventArgs e)
        {
            var strBuilder = new StringBuilder();
            foreach (PositionViewData data in viewModel.DefaultPositionView.ItemsSource)
            {

                var row = PART_DefaultPositionViewDataGrid.ItemContainerGenerator.ContainerFromItem(data) as DataGridRow;
                if (row == null)
                {
                    PART_DefaultPositionViewDataGrid.ScrollIntoView(data);
                    row = PART_DefaultPositionViewDataGrid.ItemContainerGenerator.ContainerFromItem(data) as DataGridRow;
                }

                if (row != null)
                {
                    // The header line is written only once, before the first row that has a
                    // container; if no row ever gets a container, the file is empty.
                    if (strBuilder.Length == 0)
                    {
                        for (int i = 0; i < PART_DefaultPositionViewDataGrid.Columns.Count; i++)
                        {
                            if (PART_DefaultPositionViewDataGrid.Columns[i].Visibility == Visibility.Visible)
                            {    
                                if (i == 0)
                                    strBuilder.Append(PART_DefaultPositionViewDataGrid.Columns[i].Header);
                                else
                                    strBuilder.Append(", " + PART_DefaultPositionViewDataGrid.Columns[i].Header);
                            }
                        }
                        strBuilder.Append(Environment.NewLine);
                    }

                    for (int columnIndex = 0; columnIndex < PART_DefaultPositionViewDataGrid.Columns.Count; columnIndex++)
                    {
                        if (PART_DefaultPositionViewDataGrid.Columns[columnIndex].Visibility == Visibility.Visible)
                        {
                            // Cells are assumed to render as a TextBlock; a column still
                            // off-screen is scrolled horizontally into view first.
                            TextBlock cellContent = PART_DefaultPositionViewDataGrid.Columns[columnIndex].GetCellContent(row) as TextBlock;
                            if (cellContent == null)
                            {
                                PART_DefaultPositionViewDataGrid.ScrollIntoView(row, PART_DefaultPositionViewDataGrid.Columns[columnIndex]);
                                cellContent = PART_DefaultPositionViewDataGrid.Columns[columnIndex].GetCellContent(row) as TextBlock;
                            }

                            string content = cellContent.Text;
                            // Values that contain a comma are wrapped in double quotes so they
                            // stay in one field. Fields are joined with ", ".
                            if (content.IndexOf(',') >= 0)
                            {
                                content = "\"" + cellContent.Text + "\"";
                            }
                            if (columnIndex == 0)
                                strBuilder.Append(content);
                            else
                                strBuilder.Append(", " + content);
                        }
                    }

                    strBuilder.Append(Environment.NewLine);
                }
            }
            
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV File|*.csv",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Title = I4Framework.Func.GetResource("PositionModule.Export", "持仓").ToString(),
                FileName = I4Framework.Func.GetResource("PositionModule.Title", "持仓").ToString() + ".csv"
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    // The text is written as UTF-8; write failures are logged and not reported to
                    // the user.
                    File.WriteAllText(saveFileDialog.FileName, strBuilder.ToString(), System.Text.Encoding.UTF8);
                }
                catch (Exception ee)
                {
                    CommonLogs.Error(ee.Message + Environment.NewLine + ee.StackTrace);
                }
            }
        }

        #region DataGridCell
        /// <summary>
        /// Locates the cell's presenter inside the row's visual tree and returns the cell at the
        /// given column index. If the cell is virtualized, the column is scrolled into view and the
        /// lookup is tried once more. Returns null when the row or its presenter is missing.
        /// </summary>
        public static DataGridCell GetCell(DataGrid grid, DataGridRow row, int columnIndex = 0)
        {
            if (row == null) return null;
            var presenter = FindVisualChild<DataGridCellsPresenter>(row);
            if (presenter == null) return null;

            // try to get the cell but it may possibly be virtualized
            var cell = (DataGridCell)(presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex));
            if (cell == null)
            {
                // now try to bring into view and retreive the cell
                grid.ScrollIntoView(row, grid.Columns[columnIndex]);
                cell = (DataGridCell)(presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex));
            }
            return cell;
        }

        /// <summary>
        /// Lazy depth-first, pre-order walk: each matching child is yielded before its own
        /// descendants, so shallower matches on a branch come first.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first match of that walk, or null when nothing matches; the walk stops at
        /// the first match.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            foreach (T child in FindVisualChildren<T>(obj))
            {
                return child;
            }

            return null;
        }

        #endregion

        private void CopyCurrentRTDButton_Click(object sender, RoutedEventArgs e)
        {
            string rtdSymbol = "";

            if (e.OriginalSource is FrameworkElement fe && fe.DataContext is PositionViewData data)
            {
                if (!string.IsNullOrEmpty(data.ShowAccount) && !string.IsNullOrEmpty(data.ProductShowName))
                {
                    rtdSymbol = string.Format("{0}#:@{1}", data.Symbol, data.AccountID);
                }
            }
            else if (this.viewModel.SelectedPosition != null)
            {
                if (!string.IsNullOrEmpty(this.viewModel.SelectedPosition.ShowAccount) && !string.IsNullOrEmpty(this.viewModel.SelectedPosition.ProductShowName))
                {
                    rtdSymbol = string.Format("{0}#:@{1}", this.viewModel.SelectedPosition.Symbol, this.viewModel.SelectedPosition.AccountID);
                }
            }

            if (!string.IsNullOrEmpty(rtdSymbol))
            {
                rtdService.SetRTDToClipboard(rtdSymbol, 2);
            }
        }

        /// <summary>
        /// Collects a reference in the same format for each row where either ShowAccount or
        /// ProductShowName is non-empty. The array is passed to the clipboard service even when it
        /// is empty.
        /// </summary>
        private void CopyAllRTDButton_Click(object sender, RoutedEventArgs e)
        {
            List<string> rtdSymbols = new List<string>();
            foreach (PositionViewData data in viewModel.DefaultPositionView.ItemsSource)
            {
                if (data is PositionViewData pData)
                {
                    if (!string.IsNullOrEmpty(data.ShowAccount) || !string.IsNullOrEmpty(data.ProductShowName))
                    {
                        string rtdSymbol = string.Format("{0}#:@{1}", pData.Symbol, pData.AccountID);
                        rtdSymbols.Add(rtdSymbol);
                    }
                }
            }
            rtdService.SetRTDToClipboard(rtdSymbols.ToArray(), 2);
        }

        private void ColumnsSettingButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog shares the same settings model and grid as the view, so changes made
                // there act on this grid directly.
                var columnSettingWindowView = new ColumnSettingWindowView(columnSettingWindowViewModel, this.PART_DefaultPositionViewDataGrid);
                columnSettingWindowView.ShowDialog();
            }
            catch (Exception ee)
            {
                CommonLogs.Error(ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// Toggles the summary row; the Grid used as the menu item's icon is shown only while the
        /// summary row is on.
        /// </summary>
        private void IsShowTotalRowButton_Click(object sender, RoutedEventArgs e)
        {
            viewModel.DefaultPositionView.IsShowSummaryRow = !viewModel.DefaultPositionView.IsShowSummaryRow;

            MenuItem menuItem = sender as MenuItem;

            if (menuItem != null && menuItem.Icon is Grid grid)
            {
                if (viewModel.DefaultPositionView.IsShowSummaryRow == false)
                    grid.Visibility = Visibility.Collapsed;
                else
                    grid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// When columns are frozen, this unfreezes them and relabels the item "Lock". Otherwise the
        /// freeze count comes from the last right-click. If no count was captured, it comes from
        /// the menu's DataContext: for a data row, the current cell's DisplayIndex plus one; for
        /// anything else, the column whose header text equals the DataContext text. Single throws
        /// when zero or several headers match, and that error is logged. For example, a right-click
        /// on the third displayed column (DisplayIndex 2) freezes three columns.
        /// </summary>
        private void FrozenColumn_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;

            if (PART_DefaultPositionViewDataGrid.FrozenColumnCount > 0)
            {
                menuItem.Header = I4Framework.Func.GetResource("PositionView.LockColumn", "Lock").ToString();
                PART_DefaultPositionViewDataGrid.FrozenColumnCount = 0;
            }
            else
            {
                int idx = _FrozenColumnIdx;
                try
                {
                    if (idx < 0)
                    {
                        if (e.OriginalSource is FrameworkElement fe)
                        {
                            if (fe.DataContext is PositionViewData data)
                            {
                                if (PART_DefaultPositionViewDataGrid.CurrentCell.Column != null)
                                {
                                    idx = PART_DefaultPositionViewDataGrid.CurrentCell.Column.DisplayIndex + 1;
                                }
                            }
                            else
                            {
                                idx = PART_DefaultPositionViewDataGrid.Columns.Single(c => c.Header.ToString() == fe.DataContext.ToString()).DisplayIndex + 1;
                            }
                        }
                    }

                }
                catch (Exception ee)
                {
                    CommonLogs.Error($"[{nameof(PositionViewModel)}] {ee.Message}{Environment.NewLine}{ee.StackTrace}");
                }

                // A count of 0 or less, including the -1 left when nothing was found, leaves the
                // grid unfrozen and the label unchanged.
                if (idx > 0)
                {
                    menuItem.Header = I4Framework.Func.GetResource("PositionView.UnlockColumn", "Unlock").ToString();
                    PART_DefaultPositionViewDataGrid.FrozenColumnCount = idx;
                }
            }
            _FrozenColumnIdx = -1;
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element until it reaches a cell or a column
        /// header. The freeze count becomes that column's DisplayIndex plus one; a header with no
        /// Column, or a click outside both cells and headers, leaves it at -1.
        /// </summary>
        private void DataGrid_MouseRightClick(object sender, MouseButtonEventArgs e)
        {
            _FrozenColumnIdx = -1;
            DependencyObject dep_obj = (DependencyObject)e.OriginalSource;
            while ((dep_obj != null) && !(dep_obj is DataGridCell) && !(dep_obj is DataGridColumnHeader))
            {
                dep_obj = VisualTreeHelper.GetParent(dep_obj);
            }

            if (dep_obj == null)
            {
                return;
            }

            if (dep_obj is DataGridColumnHeader)
            {
                DataGridColumnHeader column = (dep_obj as DataGridColumnHeader);
                if (column.Column != null)
                    _FrozenColumnIdx = column.Column.DisplayIndex + 1;
                return;
            }

            if (dep_obj is DataGridCell)
            {
                DataGridCell cell = (dep_obj as DataGridCell);
                _FrozenColumnIdx = cell.Column.DisplayIndex + 1;
            }
        }

        /// <summary>
        /// Only detail rows respond; a double-click opens the configured order box for that row
        /// with quantity "1" and price "0".
        /// </summary>
        private void DataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGridRow dataGridRow)
                if (dataGridRow.DataContext is DetailPositionViewData detailPositionViewData)
                {
                    string strOpenBuySell = "1";
                    string strPrice = "0";

                    this.SendOpenWidget(detailPositionViewData.Symbol, gobalSetting.OrderBoxType, strPrice, strOpenBuySell, detailPositionViewData.BrokerID, detailPositionViewData.AccountID, detailPositionViewData.Exchange, detailPositionViewData.SymbolType);
                }
        }

        /// <summary>
        /// Toggles the view model's debug mode only while Left Shift and Left Ctrl are both held,
        /// and shows a message box with the new state.
        /// </summary>
        private void Debug_MouseRightClick(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                this.viewModel.IsDebugMode = !this.viewModel.IsDebugMode;
                if (this.viewModel.IsDebugMode)
                {
                    MessageBox.Show("Enable Debug Mode!");
                }
                else
                {
                    MessageBox.Show("Disable Debug Mode!");
                }
            }
        }
    }
}
