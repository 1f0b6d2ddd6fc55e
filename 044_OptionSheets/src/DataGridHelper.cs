/*
 * Static helpers that relate DataGrid pieces to one another: a cell-info to its generated
 * DataGridCell, a cell to its row index, and any element inside a grid up to that DataGrid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace OptionSheets
{
    public static class DataGridHelper
    {
        public static DataGridCell GetCell(DataGridCellInfo dataGridCellInfo)
        {
            if (!dataGridCellInfo.IsValid)
                return null; //if this occurs then something went wrong, we should abort
            // GetCellContent gives null when the row has no generated container, so the caller
            // gets null instead of a cell.
            var cellContent = dataGridCellInfo.Column.GetCellContent(dataGridCellInfo.Item);
            //the parent of the cell content is a DataGridCell
            if (cellContent != null)
                return (DataGridCell)cellContent.Parent;
            else
                return null;

        }

        public static int GetRowIndex(DataGridCell dataGridCell)
        {
            return DataGridRow.GetRowContainingElement(dataGridCell).GetIndex();
        }

        public static DataGrid GetDataGridFromChild(DependencyObject dataGridPart)
        {
            // Reaching the root of the visual tree without meeting a DataGrid ends the upward
            // recursion with this exception.
            if (VisualTreeHelper.GetParent(dataGridPart) == null)
                throw new NullReferenceException("Control is null.");
            if (VisualTreeHelper.GetParent(dataGridPart) is DataGrid)
                return (DataGrid)VisualTreeHelper.GetParent(dataGridPart);
            else
                return GetDataGridFromChild(VisualTreeHelper.GetParent(dataGridPart));
        }
    }
}
