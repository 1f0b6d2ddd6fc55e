using Prism.Mvvm;

namespace PositionMonitor
{
    /// <summary>
    /// One value cell of the column grid (its Border's DataContext): the grid row it sits in, its
    /// kind (1 the first column, 2 the others, 3 the last), and whether its row is the selected one.
    /// </summary>
    public class GridDataInfo : BindableBase
    {
        private bool _isSelected;

        public GridDataInfo(int row, int cellType)
        {
            Row = row;
            CellType = cellType;
        }

        public int Row { get; }

        public int CellType { get; }

        public bool IsSelected
        {
            get { return _isSelected; }
            private set { SetProperty(ref _isSelected, value); }
        }

        public void SetColumnGridSelectIndex(int index)
        {
            IsSelected = index == Row;
        }
    }
}
