/*
 * Holds the bindable state of one chart pane inside a multi-pane stock chart. That state covers
 * the title, axis and scroll bar visibility, up to six label lines with text and color, seven
 * free-form value strings, day high and low, a YIV figure and a visible index range. Nearly every
 * setter compares the new value with the stored one and returns early when they are equal.
 * Otherwise it stores the value and calls OnPropertyChanged with the property's name, so writing
 * the same value twice raises at most one change. Subclasses fill ChartSeriesViewModels with their
 * series, and the parent view model given at construction is kept for the pane's whole lifetime.
 */
using System;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Windows.Input;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.TradeChart;
using SciChart.Data.Model;
using System.Collections.ObjectModel;

namespace VolatilityTrend
{
    /// <summary>
    /// The constructor is protected and the class is abstract, so panes come only from subclasses,
    /// and each must pass its owning CreateMultiPaneStockChartsViewModel.
    /// </summary>
    public abstract class BaseChartPaneViewModel : BaseViewModel, IChildPane
    {
        /// <summary>
        /// Created once and never reassigned, so a view bound to ChartSeriesViewModels keeps seeing
        /// the same instance; add or remove series in place rather than replacing the collection.
        /// </summary>
        private readonly ObservableCollection<IRenderableSeriesViewModel> _chartSeriesViewModels = new ObservableCollection<IRenderableSeriesViewModel>();
        private readonly CreateMultiPaneStockChartsViewModel _parentViewModel;
        private string _title;
        private string _yAxisTextFormatting;
        private bool _isFirstChartPane;
        /// <summary>
        /// The six label-line visibilities (_IsFirstLine through _IsSixthLine) have no initializer,
        /// so they start at Visibility.Visible, the enum's zero value. The scroll bar and axis
        /// flags below start Collapsed instead.
        /// </summary>
        private Visibility _IsFirstLine;
        private string _FirstLabelContent;
        private string _value1;
        private string _value2;
        private string _value3;
        private string _value4;
        private string _value5;
        private string _value6;
        private string _value7;
        /// <summary>
        /// Day high and low start at 0, so until they are set they read as zero rather than as a
        /// missing value.
        /// </summary>
        private double _DayHigh = 0;
        private double _DayLow = 0;
        /// <summary>
        /// Brush fields start null. Their setters compare brushes by reference, so assigning a new
        /// SolidColorBrush with the same color as the old one still raises a change.
        /// </summary>
        private SolidColorBrush _FirstLabelColor;
        private Visibility _IsSecondLine;
        private string _SecondLabelContent;
        private SolidColorBrush _SecondLabelColor;
        private Visibility _IsThirdLine;
        private string _ThirdLabelContent;
        private SolidColorBrush _ThirdLabelColor;
        private Visibility _IsForthLine;
        private string _ForthLabelContent;
        private string _ForthFirstLabelContent;
        private string _ForthSecondLabelContent;
        private SolidColorBrush _ForthLabelColor;
        private SolidColorBrush _ForthLabelColor2;
        private Visibility _IsFifthLine;
        private string _FifthLabelContent;
        private SolidColorBrush _FifthLabelColor;
        private Visibility _IsSixthLine;
        private string _SixthLabelContent;
        private SolidColorBrush _SixthLabelColor;
        private bool _isLastChartPane;
        /// <summary>
        /// Starts at Never, so the axis keeps whatever range it is given until a caller changes
        /// AutoRange.
        /// </summary>
        private AutoRange _AutoRange = AutoRange.Never;
        private Visibility _IsShowScrollBar = Visibility.Collapsed;
        private Visibility _IsShowXaxis = Visibility.Collapsed;
        private Visibility _IsShowYaxis1 = Visibility.Collapsed;
        private Visibility _IsShowYaxis2 = Visibility.Collapsed;
        private Visibility _IsShowYaxis3 = Visibility.Collapsed;
        /// <summary>
        /// In WPF sizing, NaN means automatic size when it is bound to an element's Height; the
        /// Height setter shows how NaN affects change detection.
        /// </summary>
        private double _height = double.NaN;
        private bool _UseLogarithmicAxis;
        /// <summary>
        /// An index range from 0 to 0 until the pane is given a real window of points.
        /// </summary>
        private IndexRange _XVisibleRange = new IndexRange(0, 0);
        /// <summary>
        /// YIV starts as NaN and _IsYIVHide starts true, so a pane carries no YIV figure until a
        /// value is set and the hide flag is cleared.
        /// </summary>
        private double _YIV = double.NaN;
        private bool _IsYIVHide = true;
        private bool _IsDayHighLowHide;
        private bool _isLoading;
        /// <summary>
        /// Each pane gets its own DefaultViewportManager; because ViewportManager has a public
        /// setter, a caller may replace it after construction.
        /// </summary>
        protected BaseChartPaneViewModel(CreateMultiPaneStockChartsViewModel parentViewModel)
        {
            _parentViewModel = parentViewModel;
            this.ViewportManager = new DefaultViewportManager();
        }

        /// <summary>
        /// Read-only and set once in the constructor with no null check, so a pane built with null
        /// returns null here.
        /// </summary>
        public CreateMultiPaneStockChartsViewModel ParentViewModel
        {
            get { return _parentViewModel; }
        }

        public ObservableCollection<IRenderableSeriesViewModel> ChartSeriesViewModels
        {
            get { return _chartSeriesViewModels; }
        }

        /// <summary>
        /// An auto-property with no change notification, so a replacement made after a view has
        /// bound to it is not announced.
        /// </summary>
        public IViewportManager ViewportManager { get; set; }

        public string YAxisTextFormatting
        {
            get { return _yAxisTextFormatting; }
            set
            {
                // String == compares contents, so setting equal text from a different string
                // instance raises nothing.
                if (_yAxisTextFormatting == value)
                {
                    return;
                }
                _yAxisTextFormatting = value;
                OnPropertyChanged("YAxisTextFormatting");
            }
        }

        /// <summary>
        /// Unlike the other setters, this one has no equality check, so every assignment raises
        /// XVisibleRange even when the same range is written again.
        /// </summary>
        public IndexRange XVisibleRange
        {
            get { return _XVisibleRange; }
            set { _XVisibleRange = value; OnPropertyChanged("XVisibleRange"); }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title == value)
                {
                    return;
                }
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (_isLoading == value)
                {
                    return;
                }
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// IsFirstChartPane and IsLastChartPane are independent flags; nothing here stops both from
        /// being true on a single pane.
        /// </summary>
        public bool IsFirstChartPane
        {
            get { return _isFirstChartPane; }
            set
            {
                if (_isFirstChartPane == value)
                {
                    return;
                }
                _isFirstChartPane = value;
                OnPropertyChanged("IsFirstChartPane");
            }
        }

        /// <summary>
        /// First of six label lines, each made of a Visibility, a content string and a color. The
        /// fourth line adds two extra texts and a second color.
        /// </summary>
        public Visibility IsFirstLine
        {
            get { return _IsFirstLine; }
            set
            {
                if (_IsFirstLine == value)
                {
                    return;
                }
                _IsFirstLine = value;
                OnPropertyChanged("IsFirstLine");
            }
        }

        public Visibility IsShowScrollBar
        {
            get { return _IsShowScrollBar; }
            set
            {
                if (_IsShowScrollBar == value)
                {
                    return;
                }
                _IsShowScrollBar = value;
                OnPropertyChanged("IsShowScrollBar");
            }
        }

        public Visibility IsShowXaxis
        {
            get { return _IsShowXaxis; }
            set
            {
                if (_IsShowXaxis == value)
                {
                    return;
                }
                _IsShowXaxis = value;
                OnPropertyChanged("IsShowXaxis");
            }
        }

        public Visibility IsShowYaxis1
        {
            get { return _IsShowYaxis1; }
            set
            {
                if (_IsShowYaxis1 == value)
                {
                    return;
                }
                _IsShowYaxis1 = value;
                OnPropertyChanged("IsShowYaxis1");
            }
        }

        public Visibility IsShowYaxis2
        {
            get { return _IsShowYaxis2; }
            set
            {
                if (_IsShowYaxis2 == value)
                {
                    return;
                }
                _IsShowYaxis2 = value;
                OnPropertyChanged("IsShowYaxis2");
            }
        }

        public Visibility IsShowYaxis3
        {
            get { return _IsShowYaxis3; }
            set
            {
                if (_IsShowYaxis3 == value)
                {
                    return;
                }
                _IsShowYaxis3 = value;
                OnPropertyChanged("IsShowYaxis3");
            }
        }

        public string FirstLabelContent
        {
            get { return _FirstLabelContent; }
            set
            {
                if (_FirstLabelContent == value)
                {
                    return;
                }
                _FirstLabelContent = value;
                OnPropertyChanged("FirstLabelContent");
            }
        }
        /// <summary>
        /// value1 through value7 are plain strings with the same equality guard. The class gives
        /// them no meaning, so any formatting must happen before assignment.
        /// </summary>
        public string value1
        {
            get { return _value1; }
            set
            {
                if (_value1 == value)
                {
                    return;
                }
                _value1 = value;
                OnPropertyChanged("value1");
            }
        }
        public string value2
        {
            get { return _value2; }
            set
            {
                if (_value2 == value)
                {
                    return;
                }
                _value2 = value;
                OnPropertyChanged("value2");
            }
        }
        public string value3
        {
            get { return _value3; }
            set
            {
                if (_value3 == value)
                {
                    return;
                }
                _value3 = value;
                OnPropertyChanged("value3");
            }
        }
        public string value4
        {
            get { return _value4; }
            set
            {
                if (_value4 == value)
                {
                    return;
                }
                _value4 = value;
                OnPropertyChanged("value4");
            }
        }
        public string value5
        {
            get { return _value5; }
            set
            {
                if (_value5 == value)
                {
                    return;
                }
                _value5 = value;
                OnPropertyChanged("value5");
            }
        }
        public string value6
        {
            get { return _value6; }
            set
            {
                if (_value6 == value)
                {
                    return;
                }
                _value6 = value;
                OnPropertyChanged("value6");
            }
        }
        public string value7
        {
            get { return _value7; }
            set
            {
                if (_value7 == value)
                {
                    return;
                }
                _value7 = value;
                OnPropertyChanged("value7");
            }
        }

        /// <summary>
        /// Double == is exact: 1.0 followed by 1.0000000001 counts as a change and raises.
        /// Assigning NaN always raises, because NaN never equals itself.
        /// </summary>
        public double DayHigh
        {
            get { return _DayHigh; }
            set { if (_DayHigh == value) { return; } _DayHigh = value; OnPropertyChanged("DayHigh"); }
        }

        public double DayLow
        {
            get { return _DayLow; }
            set { if (_DayLow == value) { return; } _DayLow = value; OnPropertyChanged("DayLow"); }
        }

        public SolidColorBrush FirstLabelColor
        {
            get { return _FirstLabelColor; }
            set
            {
                if (_FirstLabelColor == value) { return; }
                _FirstLabelColor = value;
                OnPropertyChanged("FirstLabelColor");
            }
        }

        public Visibility IsSecondLine
        {
            get { return _IsSecondLine; }
            set
            {
                if (_IsSecondLine == value) { return; }
                _IsSecondLine = value;
                OnPropertyChanged("IsSecondLine");
            }
        }
        public string SecondLabelContent
        {
            get { return _SecondLabelContent; }
            set { if (_SecondLabelContent == value) { return; } _SecondLabelContent = value; OnPropertyChanged("SecondLabelContent"); }
        }
        public SolidColorBrush SecondLabelColor
        {
            get { return _SecondLabelColor; }
            set { if (_SecondLabelColor == value) { return; } _SecondLabelColor = value; OnPropertyChanged("SecondLabelColor"); }
        }

        /// <summary>
        /// Starting from NaN, writing NaN again still raises because NaN == NaN is false, while a
        /// real number written twice raises only once.
        /// </summary>
        public double YIV
        {
            get { return _YIV; }
            set { if (_YIV == value) { return; } _YIV = value; OnPropertyChanged("YIV"); }
        }

        /// <summary>
        /// The two hide flags start opposite: IsYIVHide begins true and IsDayHighLowHide begins
        /// false.
        /// </summary>
        public bool IsYIVHide
        {
            get { return _IsYIVHide; }
            set { if (_IsYIVHide == value) { return; } _IsYIVHide = value; OnPropertyChanged("IsYIVHide"); }
        }

        public bool IsDayHighLowHide
        {
            get { return _IsDayHighLowHide; }
            set { if (_IsDayHighLowHide == value) { return; } _IsDayHighLowHide = value; OnPropertyChanged("IsDayHighLowHide"); }
        }

        public Visibility IsThirdLine
        {
            get { return _IsThirdLine; }
            set
            {
                if (_IsThirdLine == value) { return; }
                _IsThirdLine = value;
                OnPropertyChanged("IsThirdLine");
            }
        }
        public string ThirdLabelContent
        {
            get { return _ThirdLabelContent; }
            set { if (_ThirdLabelContent == value) { return; } _ThirdLabelContent = value; OnPropertyChanged("ThirdLabelContent"); }
        }
        public SolidColorBrush ThirdLabelColor
        {
            get { return _ThirdLabelColor; }
            set { if (_ThirdLabelColor == value) { return; } _ThirdLabelColor = value; OnPropertyChanged("ThirdLabelColor"); }
        }
        /// <summary>
        /// The fourth line carries ForthLabelContent together with ForthFirstLabelContent and
        /// ForthSecondLabelContent, and it uses ForthLabelColor and ForthLabelColor2 as its two
        /// colors.
        /// </summary>
        public Visibility IsForthLine
        {
            get { return _IsForthLine; }
            set
            {
                if (_IsForthLine == value) { return; }
                _IsForthLine = value;
                OnPropertyChanged("IsForthLine");
            }
        }
        public string ForthLabelContent
        {
            get { return _ForthLabelContent; }
            set { if (_ForthLabelContent == value) { return; } _ForthLabelContent = value; OnPropertyChanged("ForthLabelContent"); }
        }

        public string ForthFirstLabelContent
        {
            get { return _ForthFirstLabelContent; }
            set { if (_ForthFirstLabelContent == value) { return; } _ForthFirstLabelContent = value; OnPropertyChanged("ForthFirstLabelContent"); }
        }

        public string ForthSecondLabelContent
        {
            get { return _ForthSecondLabelContent; }
            set { if (_ForthSecondLabelContent == value) { return; } _ForthSecondLabelContent = value; OnPropertyChanged("ForthSecondLabelContent"); }
        }

        public SolidColorBrush ForthLabelColor
        {
            get { return _ForthLabelColor; }
            set { if (_ForthLabelColor == value) { return; } _ForthLabelColor = value; OnPropertyChanged("ForthLabelColor"); }
        }

        public SolidColorBrush ForthLabelColor2
        {
            get { return _ForthLabelColor2; }
            set { if (_ForthLabelColor2 == value) { return; } _ForthLabelColor2 = value; OnPropertyChanged("ForthLabelColor2"); }
        }


        public Visibility IsFifthLine
        {
            get { return _IsFifthLine; }
            set
            {
                if (_IsFifthLine == value) { return; }
                _IsFifthLine = value;
                OnPropertyChanged("IsFifthLine");
            }
        }
        public string FifthLabelContent
        {
            get { return _FifthLabelContent; }
            set { if (_FifthLabelContent == value) { return; } _FifthLabelContent = value; OnPropertyChanged("FifthLabelContent"); }
        }
        public SolidColorBrush FifthLabelColor
        {
            get { return _FifthLabelColor; }
            set { if (_FifthLabelColor == value) { return; } _FifthLabelColor = value; OnPropertyChanged("FifthLabelColor"); }
        }
        public Visibility IsSixthLine
        {
            get { return _IsSixthLine; }
            set
            {
                if (_IsSixthLine == value) { return; }
                _IsSixthLine = value;
                OnPropertyChanged("IsSixthLine");
            }
        }
        public string SixthLabelContent
        {
            get { return _SixthLabelContent; }
            set { if (_SixthLabelContent == value) { return; } _SixthLabelContent = value; OnPropertyChanged("SixthLabelContent"); }
        }
        public SolidColorBrush SixthLabelColor
        {
            get { return _SixthLabelColor; }
            set { if (_SixthLabelColor == value) { return; } _SixthLabelColor = value; OnPropertyChanged("SixthLabelColor"); }
        }


        public bool IsLastChartPane
        {
            get { return _isLastChartPane; }
            set
            {
                if (_isLastChartPane == value)
                {
                    return;
                }
                _isLastChartPane = value;
                OnPropertyChanged("IsLastChartPane");
            }
        }

        /// <summary>
        /// Holds a SciChart AutoRange mode; the enum comparison makes re-setting the same mode a
        /// no-op.
        /// </summary>
        public AutoRange AutoRange
        {
            get { return _AutoRange; }
            set
            {
                if (_AutoRange == value)
                {
                    return;
                }
                _AutoRange = value;
                OnPropertyChanged("AutoRange");
            }
        }

        public double Height
        {
            get { return _height; }
            set
            {
                // double.Epsilon is the smallest positive double, so this is close to exact
                // equality: setting 100 over 100 returns early, and 100.5 over 100 raises. With
                // the initial NaN the difference is NaN and the comparison is false, so the new
                // value is always stored, and writing NaN over NaN raises every time.
                if (Math.Abs(_height - value) < double.Epsilon)
                {
                    return;
                }
                _height = value;
                OnPropertyChanged("Height");
            }
        }

        /// <summary>
        /// Only a flag for bindings; this class changes no axis itself.
        /// </summary>
        public bool UseLogarithmicAxis
        {
            get { return _UseLogarithmicAxis; }
            set
            {
                if (_UseLogarithmicAxis == value)
                {
                    return;
                }
                _UseLogarithmicAxis = value;
                OnPropertyChanged("UseLogarithmicAxis");
            }
        }

        public void ZoomExtents()
        {
        }

        /// <summary>
        /// Has no default, so it stays null until a subclass or caller assigns a command.
        /// </summary>
        public ICommand ClosePaneCommand { get; set; }
    }
}
