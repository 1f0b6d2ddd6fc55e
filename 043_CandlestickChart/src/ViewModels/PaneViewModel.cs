/*
 * Per-pane view model for a multi-pane chart. It holds the pane's series and annotations, its axis
 * label providers and range, and the layout values IChildPane asks for. Series added to
 * SeriesForShowing get their SelectionChanged hooked and reported through the UpdateSeriesState
 * delegate, which the owner assigns. Annotation drawing runs in two steps:
 * SetAnnotationCreationTypeCommand picks a trading or base annotation type and switches off zoom
 * and pan, then AnnotationCreatedCommand makes the new annotation editable and selected and ends
 * trading drawing mode. VisibleRangeLimit is stored in the parent MultiPaneViewModel rather than
 * here, so the parent must be set before it is used.
 */
using System;
using System.Collections.Concurrent;
using CandlestickChart.Models;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using SciChart.Charting.Common.Helpers;
using SciChart.Charting.DrawingTools.TradingAnnotations.ViewModels;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.TradeChart;
using System.Collections.Specialized;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;

namespace CandlestickChart.ViewModels
{
    /// <summary>
    /// Concrete pane type; all behavior comes from PaneViewModelBase.
    /// </summary>
    public class PaneViewModel : PaneViewModelBase
    {
        public PaneViewModel(MultiPaneViewModel parentMultiPane) : base(parentMultiPane)
        {
        }
    }

    /// <summary>
    /// ViewModelBase for a <see cref="PaneViewModel"/>. This abstracts the 
    /// functionality and implements INotifiedPropertyChanged. This class implements
    /// <see cref="IChildPane"/> which is an interface from TradeChart SDK so that it
    /// can participate in <see cref="MultiChartGroup"/>
    /// </summary>
    public class PaneViewModelBase : SettingInfo, IChildPane
    {
        private string _title;

        /// <summary>
        /// Zoom and pan start enabled and stay so until a drawing type is chosen.
        /// </summary>
        private bool _IsZoomPanModifierEnable = true;

        private ObservableCollection<PointDataInfo> _PointDataInfo;
        private System.Type _AnnotationType;
        private System.Type _BaseAnnotationType;
        private bool _IsAnnotationCreationEnable;
        private bool _IsBaseAnnotationCreationEnable;

        /// <summary>
        /// Since each pane is a separate view model,share some data info in a multipane model
        /// </summary>
        private MultiPaneViewModel _ParentMultiPane;

        private ObservableCollection<IRenderableSeriesViewModel> _SeriesForShowing;

        private LabelProviderBase _XAxisLabelProvider;

        private LabelProviderBase _YAxisLabelProvider;

        private bool _IsFirstChartPane;
        private bool _IsLastChartPane;
        private int _PaneIndex;
        private int _PaneHeight;

        private IRange _XAxisVisibleRange;
        
        public string Title
        {
            get => _title;
            set
            {
                // This setter raises no change notification, unlike the others here.
                if (_title != value)
                {
                    _title = value;
                }
            }
        }

        public ObservableCollection<PointDataInfo> PointDataInfos
        {
            get => _PointDataInfo;
            set
            {
                // Raises only when a different collection is assigned; changes inside the
                // collection are not raised here.
                if (value != _PointDataInfo)
                {
                    _PointDataInfo = value;
                    RaisePropertyChanged(nameof(PointDataInfos));
                }
            }
        }

        public System.Type AnnotationType
        {
            get => _AnnotationType;
            set
            {
                if (_AnnotationType != value)
                {
                    _AnnotationType = value;
                    RaisePropertyChanged(nameof(AnnotationType));
                }
            }
        }

        public System.Type BaseAnnotationType
        {
            get => _BaseAnnotationType;
            set
            {
                if (_BaseAnnotationType != value)
                {
                    _BaseAnnotationType = value;
                    RaisePropertyChanged(nameof(BaseAnnotationType));
                }
            }
        }

        public bool IsAnnotationCreationEnable
        {
            get => _IsAnnotationCreationEnable;
            set
            {
                if (_IsAnnotationCreationEnable != value)
                {
                    _IsAnnotationCreationEnable = value;
                    RaisePropertyChanged(nameof(IsAnnotationCreationEnable));
                }
            }
        }

        public bool IsBaseAnnotationCreationEnable
        {
            get => _IsBaseAnnotationCreationEnable;
            set
            {
                if (_IsBaseAnnotationCreationEnable != value)
                {
                    _IsBaseAnnotationCreationEnable = value;
                    RaisePropertyChanged(nameof(IsBaseAnnotationCreationEnable));
                }
            }
        }

        /// <summary>
        /// 当基准区域可用时，区域缩放平移组件变为不可用
        /// </summary>
        public bool IsZoomPanModifierEnable
        {
            get => _IsZoomPanModifierEnable;
            set
            {
                // Always raises, even when the value is unchanged.
                _IsZoomPanModifierEnable = value;
                RaisePropertyChanged(nameof(IsZoomPanModifierEnable));
            }
        }

        /// <summary>
        /// Clears both creation flags and re-enables zoom and pan first, so at most one flag is
        /// true afterwards and a null type just ends any drawing mode.
        /// </summary>
        public virtual void SetAnnotationTypeExecute(System.Type type)
        {

            this.IsAnnotationCreationEnable = false;
            this.IsBaseAnnotationCreationEnable = false;
            IsZoomPanModifierEnable = true;
            if (type != null)
            {
                IsZoomPanModifierEnable = false;
                // IsSubclassOf is false for TradingAnnotationViewModel itself, so that exact type
                // takes the base path; the type property not chosen keeps its old value.
                if (type.IsSubclassOf(typeof(TradingAnnotationViewModel)))
                {
                    IsAnnotationCreationEnable = true;
                    AnnotationType = type;
                }
                else
                {
                    IsBaseAnnotationCreationEnable = true;
                    BaseAnnotationType = type;
                }
            }
        }

        public bool IsAnnotationDrawn { get; set; }

        //add annotation要求在各自的viewmodel中进行
        /// <summary>
        /// 选择绘制的类型（区域，水平，垂直线段）
        /// </summary>
        public ICommand SetAnnotationCreationTypeCommand
        {
            get
            {
                // A new command object is created on every read.
                return new ActionCommand<System.Type>(SetAnnotationTypeExecute);
            }
        }


        public ICommand AnnotationCreatedCommand
        {
            get
            {
                return new ActionCommand<AnnotationCreationMVVMArgs>(
                    e =>
                    {
                        // A null annotation skips setup but still ends drawing mode below.
                        var annotation = e.NewAnnotationViewModel;
                        if (annotation != null)
                        {
                            // Only this annotation type gets selection handlers, and only here;
                            // annotations put into Annotations by other means are not hooked. The
                            // cast throws if its Annotation is not an AnnotationBase.
                            if (annotation is BrabeZoAnnotationViewModel vm)
                            {
                                ((AnnotationBase)((BrabeZoAnnotationViewModel)annotation).Annotation).Selected += OnAnnotationSelected;
                                ((AnnotationBase)((BrabeZoAnnotationViewModel)annotation).Annotation).Unselected += OnAnnotationUnselected;
                            }
                            annotation.IsEditable = true;
                            annotation.CanEditText = true;
                            annotation.IsSelected = true;
                        }
                        // Only the trading-annotation flag is cleared; the base flag and
                        // IsZoomPanModifierEnable keep their values.
                        this.IsAnnotationCreationEnable = false;
                        IsAnnotationDrawn = false;
                        // IsAnnotationDrawn is an auto-property, so the change is raised by hand.
                        RaisePropertyChanged(nameof(IsAnnotationDrawn));
                    });
            }
        }

        private void OnAnnotationSelected(object sender, EventArgs e)
        {

            // SelectedAnnotation is computed, so bindings re-read it only when notified here.
            RaisePropertyChanged(nameof(SelectedAnnotation));

            // The edit panel shows while this pane has a selected annotation or series.
            IsEditPanelVisible = SelectedAnnotation != null || SelectedSeries != null;
        }

        private void OnAnnotationUnselected(object sender, EventArgs e)
        {
            // Same recomputation as on selection, so the panel hides once nothing in the pane is
            // selected.
            RaisePropertyChanged(nameof(SelectedAnnotation));

            IsEditPanelVisible = SelectedAnnotation != null || SelectedSeries != null;
        }

        public ICommand ClosePaneCommand { get; set; }

        public void ZoomExtents()
        {
        }


        /// <summary>
        /// Since each pane is a separate view model,share some data info in a multipane model
        /// </summary>
        public MultiPaneViewModel ParentMultiPane
        {
            get => _ParentMultiPane;

            set { _ParentMultiPane = value; }
        }

        /// <summary>
        /// Assigning a new collection does not move the CollectionChanged hook, which stays on the
        /// collection made in the constructor.
        /// </summary>
        public ObservableCollection<IRenderableSeriesViewModel> SeriesForShowing { get => _SeriesForShowing; set { _SeriesForShowing = value; RaisePropertyChanged(nameof(SeriesForShowing)); } }


        public ConcurrentDictionary<string, SeriesModel> SeriesInfos { get; set; }
        public LabelProviderBase XAxisLabelProvider { set { _XAxisLabelProvider = value; RaisePropertyChanged(nameof(XAxisLabelProvider)); } get => _XAxisLabelProvider ; }
        public LabelProviderBase YAxisLabelProvider { get { return _YAxisLabelProvider; } set { _YAxisLabelProvider = value; RaisePropertyChanged(nameof(YAxisLabelProvider)); } }

        public PaneViewModelBase(MultiPaneViewModel parentMultiPane)
        {
            // The parent must be non-null for VisibleRangeLimit to work.
            _ParentMultiPane = parentMultiPane;

            _SeriesForShowing = new ObservableCollection<IRenderableSeriesViewModel>();
            // Hooked here so series added later get selection tracking.
            SeriesForShowing.CollectionChanged += SeriesForShowing_CollectionChanged;

            Annotations = new ObservableCollection<IAnnotationViewModel>();
            // Only removals are handled there; selection handlers are added in
            // AnnotationCreatedCommand.
            Annotations.CollectionChanged += OnAnnotationsCollectionChanged;
        }

        private void SeriesForShowing_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Removed series lose the handler so they stop reporting; a Clear raises Reset with no
            // OldItems, so series removed that way keep it.
            if (args.OldItems != null)
            {
                foreach (var oldItem in args.OldItems)
                {
                    if (oldItem is BaseRenderableSeriesViewModel vm)
                    {
                        vm.SelectionChanged -= SeriesViewModel_SelectionChanged;
                    }
                }
            }

            if (args.NewItems != null)
            {
                foreach (var newItem in args.NewItems)
                {
                    // Only BaseRenderableSeriesViewModel items are hooked; other series view
                    // models get no tracking.
                    if (newItem is BaseRenderableSeriesViewModel vm)
                    {
                        vm.SelectionChanged += SeriesViewModel_SelectionChanged;
                    }
                }
            }
        }

        private void SeriesViewModel_SelectionChanged(object sender, EventArgs e)
        {
            if (sender is IRenderableSeriesViewModel seriesViewModel)
            {
                // With no delegate assigned, selection changes go unreported.
                if (UpdateSeriesState != null)
                {
                    UpdateSeriesState(seriesViewModel);
                }
            }
        }

        public void SetXAxisLabelProvider(LabelProviderBase xAxisLabelProvider)
        {
            this.XAxisLabelProvider = xAxisLabelProvider;
        }

        /// <summary>
        /// Sets the Y-axis provider.
        /// </summary>
        public void SetXYAxisLabelProvider(LabelProviderBase yAxisLabelProvider)
        {
            this.YAxisLabelProvider = yAxisLabelProvider;
        }

        public void SetXAxisVisibleRange(IRange xAxisVisibleRange)
        {
            this.XAxisVisibleRange = xAxisVisibleRange;
        }

        #region IPane members
        /// <summary>
        /// 是否是第一个图表，用显示坐标轴信息
        /// </summary>
        public bool IsFirstChartPane { get => _IsFirstChartPane; set { if (_IsFirstChartPane == value) { return; } _IsFirstChartPane = value; RaisePropertyChanged("IsFirstChartPane"); } }
        /// <summary>
        /// 是否是最后一个图表，用显示坐标轴信息
        /// </summary>
        public bool IsLastChartPane { get => _IsLastChartPane; set { if (_IsLastChartPane == value) { return; } _IsLastChartPane = value; RaisePropertyChanged("IsLastChartPane"); } }

        public int PaneIndex
        {
            get => _PaneIndex;
            set
            {
                // Equal values raise no notification.
                if (_PaneIndex == value)
                {
                    return;
                }

                _PaneIndex = value;
                RaisePropertyChanged("PaneIndex");
            }
        }

        public int PaneHeight
        {
            get => _PaneHeight;
            set
            {
                // MultiPaneViewModel writes this for the first two panes when its height changes;
                // equal values raise nothing.
                if (_PaneHeight == value)
                {
                    return;
                }

                _PaneHeight = value;
                RaisePropertyChanged("PaneHeight");
            }
        }
        public IRange XAxisVisibleRange
        {
            get => _XAxisVisibleRange;
            set
            {
                // Kept per pane, separate from the range on MultiPaneViewModel, and raised on
                // every set.
                _XAxisVisibleRange = value;
                RaisePropertyChanged(nameof(XAxisVisibleRange));
            }
        }

        /// <summary>
        /// Used to mark the region in which the indexes are visible. Shared with the parent multipane model
        /// </summary>
        public IndexRange VisibleRangeLimit
        {
            // Read straight from the parent, so all of its panes see one value.
            get => _ParentMultiPane.VisibleRangeLimit;
            set
            {
                // Writes go to the parent, but only this pane raises a notification; other panes
                // sharing the value are not told.
                _ParentMultiPane.VisibleRangeLimit = value;
                RaisePropertyChanged("VisibleRangeLimit");
            }
        }

        #endregion

        /// <summary>
        /// Public delegate field the owner assigns; it receives the series whose selection changed.
        /// </summary>
        public System.Action<IRenderableSeriesViewModel> UpdateSeriesState;


        #region Annotation in Pane

        private ObservableCollection<IAnnotationViewModel> _annotations;
        public ObservableCollection<IAnnotationViewModel> Annotations
        {
            get => _annotations;

            // As with SeriesForShowing, a replacement collection is not hooked for removals.
            set
            {
                _annotations = value;
                RaisePropertyChanged(nameof(Annotations));
            }
        }

        public IAnnotationViewModel SelectedAnnotation
        {
            get
            {
                // First selected annotation, or null; recomputed on each read.
                return Annotations.FirstOrDefault(x => x.IsSelected);
            }
        }

        #endregion

        #region SeriesInPane

        public IRenderableSeriesViewModel SelectedSeries
        {
            get
            {
                // First selected series in this pane, or null;
                // MultiPaneViewModel.UpdateTheSelectedSeries reads this from every pane.
                return SeriesForShowing.FirstOrDefault(x => x.IsSelected);
            }
        }

        private bool _IsEditPanelVisible;

        public bool IsEditPanelVisible
        {
            get => _IsEditPanelVisible;
            set { _IsEditPanelVisible = value; RaisePropertyChanged(nameof(IsEditPanelVisible)); }
        }

        private bool _IsAllSeriesNotSelected;

        #endregion


        private void OnAnnotationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.OldItems != null)
            {
                foreach (var oldItem in args.OldItems)
                {
                    // Unhooks what AnnotationCreatedCommand hooked, so removed annotations stop
                    // updating this pane; the same cast applies.
                    if (oldItem is BrabeZoAnnotationViewModel vm)
                    {
                        ((AnnotationBase)vm.Annotation).Selected -= OnAnnotationSelected;
                        ((AnnotationBase)vm.Annotation).Unselected -= OnAnnotationUnselected;
                    }
                }
            }
        }
    }
}
