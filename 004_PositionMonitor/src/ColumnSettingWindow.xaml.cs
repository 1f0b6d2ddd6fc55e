using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using PositionMonitor.Views;
using PositionTracker;

namespace PositionMonitor
{
    /// <summary>
    /// The monitor's settings of one grid: a check box per column of the row grid, or per labelled
    /// row of the column grid. A change shows or hides it at once (the view saves the layout);
    /// Reset asks the view to go back to that grid's defaults.
    /// </summary>
    public partial class ColumnSettingWindow : Window
    {
        /// <summary>The entries of the open window, which the view reads when applying a change.</summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();

        private readonly PositionMonitorView view;
        private readonly object grid;

        public ColumnSettingWindow(PositionMonitorView view, object grid)
        {
            InitializeComponent();
            this.view = view;
            this.grid = grid;
            Owner = Application.Current.MainWindow;

            colDatas.Clear();
            if (grid is DataGrid dataGrid)
            {
                foreach (DataGridColumn column in dataGrid.Columns.Where(c => !string.IsNullOrEmpty(c.Header?.ToString())))
                {
                    colDatas.Add(new ColumnData(column.Header.ToString(), column.Visibility == Visibility.Visible));
                }
            }
            else if (grid is Grid columnGrid)
            {
                // The labels of column 0; rows 0 and 1 have none.
                foreach (Border label in columnGrid.Children.OfType<Border>().Where(b => Grid.GetColumn(b) == 0))
                {
                    string name = (label.Child as TextBlock)?.Text;
                    if (!string.IsNullOrEmpty(name))
                    {
                        colDatas.Add(new ColumnData(name, columnGrid.RowDefinitions[Grid.GetRow(label)].Height.Value > 0));
                    }
                }
            }
            myDataGrid.ItemsSource = colDatas;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (grid is DataGrid dataGrid)
            {
                view.ModifyColumnSetting(dataGrid);
            }
            else if (grid is Grid columnGrid)
            {
                view.ModifyColumnSetting(columnGrid);
            }
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            string message = grid == view.RowDataGrid ? "PositionMonitor_ResetToRowGridDefault" : "PositionMonitor_ResetToGridDefault";
            Func.SendMessage(this, Define.MessageType.InsideMessage, null, message);
            Close();
        }
    }
}
