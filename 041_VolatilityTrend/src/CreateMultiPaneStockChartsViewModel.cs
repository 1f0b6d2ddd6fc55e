using SciChart.Data.Model;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Windows;

namespace VolatilityTrend
{
    /// <summary>
    /// The three panes of ChartGrid's chart group: FirstPaneViewModel, SecondPaneViewModel and
    /// ThirdPaneViewModel, looked up by those names in dic_ViewModel. ChartPaneViewModels holds
    /// the panes shown, top to bottom; ChartGrid takes panes out of it and puts them back.
    /// </summary>
    public class CreateMultiPaneStockChartsViewModel : BaseViewModel
    {
        private bool _IsDayBarHide;
        private bool _IsGridTimeVisible;
        private bool _IsGridPriceVisible;
        private bool _IsCrossHairVisible;
        private int _DayBarCount;
        private IndexRange _XVisibleRange = new IndexRange(0, 0);
        private IndexRange _XVisibleRangeLimit = new IndexRange(0, 0);

        /// <summary>
        /// All three panes are shown at first; the last one carries the X axis.
        /// </summary>
        public CreateMultiPaneStockChartsViewModel()
        {
            foreach (string strPaneName in new[] { "FirstPaneViewModel", "SecondPaneViewModel", "ThirdPaneViewModel" })
            {
                PaneViewModel objPane = new PaneViewModel(this) { Title = strPaneName };
                dic_ViewModel[strPaneName] = objPane;
                ChartPaneViewModels.Add(objPane);
            }
            ChartPaneViewModels[0].IsFirstChartPane = true;
            ChartPaneViewModels[2].IsLastChartPane = true;
            ChartPaneViewModels[2].IsShowXaxis = Visibility.Visible;
        }

        public ObservableCollection<BaseChartPaneViewModel> ChartPaneViewModels { get; } = new ObservableCollection<BaseChartPaneViewModel>();

        public ConcurrentDictionary<string, object> dic_ViewModel { get; } = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Gives every pane, shown or not, the height of one pane.
        /// </summary>
        public void Init(double dbPaneHeight)
        {
            foreach (object objPane in dic_ViewModel.Values)
            {
                ((BaseChartPaneViewModel)objPane).Height = dbPaneHeight;
            }
        }

        public bool IsDayBarHide
        {
            get { return _IsDayBarHide; }
            set { if (_IsDayBarHide == value) { return; } _IsDayBarHide = value; OnPropertyChanged("IsDayBarHide"); }
        }

        public bool IsGridTimeVisible
        {
            get { return _IsGridTimeVisible; }
            set { if (_IsGridTimeVisible == value) { return; } _IsGridTimeVisible = value; OnPropertyChanged("IsGridTimeVisible"); }
        }

        public bool IsGridPriceVisible
        {
            get { return _IsGridPriceVisible; }
            set { if (_IsGridPriceVisible == value) { return; } _IsGridPriceVisible = value; OnPropertyChanged("IsGridPriceVisible"); }
        }

        public bool IsCrossHairVisible
        {
            get { return _IsCrossHairVisible; }
            set { if (_IsCrossHairVisible == value) { return; } _IsCrossHairVisible = value; OnPropertyChanged("IsCrossHairVisible"); }
        }

        public int DayBarCount
        {
            get { return _DayBarCount; }
            set { if (_DayBarCount == value) { return; } _DayBarCount = value; OnPropertyChanged("DayBarCount"); }
        }

        /// <summary>
        /// The point indexes the X axes of all panes show.
        /// </summary>
        public IndexRange XVisibleRange
        {
            get { return _XVisibleRange; }
            set { _XVisibleRange = value; OnPropertyChanged("XVisibleRange"); }
        }

        /// <summary>
        /// The indexes the X axes may be scrolled within.
        /// </summary>
        public IndexRange XVisibleRangeLimit
        {
            get { return _XVisibleRangeLimit; }
            set { _XVisibleRangeLimit = value; OnPropertyChanged("XVisibleRangeLimit"); }
        }
    }
}
