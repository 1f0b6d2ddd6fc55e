using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace VolatilityTrend
{
    /// <summary>
    /// The quote grid under the chart: one row per watched symbol (underlying, second underlying,
    /// future, hot month), which MainControl fills and updates.
    /// </summary>
    public partial class SimpleQuoteGrid : UserControl
    {
        private MainControl m_parent;

        /// <summary>
        /// Bound to the grid once, in the constructor: fill and clear it, never replace it.
        /// </summary>
        public ObservableCollection<TargetData> Collection_TargerData = new ObservableCollection<TargetData>();

        public SimpleQuoteGrid()
        {
            InitializeComponent();
            TargetData_DataGrid.ItemsSource = Collection_TargerData;
        }

        public void SetParent(MainControl parent)
        {
            m_parent = parent;
        }
    }
}
