/*
 * Holds the state shared by a set of chart panes. It owns the pane list, splits a total height
 * between the first two panes, keeps the x-axis visible range on the main view model and holds the
 * default axis label providers. It also tracks which series or annotation is selected across
 * panes, and clears other panes' series selections when one is selected. SelectedContent follows
 * whichever of SelectedSeries and SelectedAnnotation was set last.
 */
using CandlestickChart.LabelProviders;
using CandlestickChart.Models;
using Prism.Mvvm;
using SciChart.Charting.Common.Helpers;
using SciChart.Charting.DrawingTools.TradingAnnotations.ViewModels;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.TradeChart;
using SciChart.Data.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows;

namespace CandlestickChart.ViewModels
{
    /// <summary>
    /// Represents the <see cref="MultiPaneViewModel"/> needed to bind to the TradeChart and show
    /// all control buttons for interaction with the control.
    /// </summary>
    public class MultiPaneViewModel : BindableBase
    {
        private CandlestickChartViewModel _MainViewModel;

        private int _MultiPaneHeight;

        private ObservableCollection<PaneViewModelBase> _PaneViewModels;

        private string _VerticalChartGroupId;
        private IRange _XAxisVisibleRange;

        private LabelProviderBase _YAxisLabelProvider;

        private LabelProviderBase _XAxisLabelProvider;

        private IRenderableSeriesViewModel _SelectedSeries;
        private IAnnotationViewModel _SelectedAnnotation;

        private ISciChartElementViewModel _SelectedContent;

        public CandlestickChartViewModel MainViewModel { get => _MainViewModel; }

        public int MultiPaneHeight
        {
            get => _MultiPaneHeight;
            set
            {
                _MultiPaneHeight = value;
                RaisePropertyChanged(nameof(MultiPaneHeight));
                AdjustSubPaneHeight();
            }
        }

        private void AdjustSubPaneHeight()
        {
            // Zero or negative heights leave pane heights untouched; a positive one needs at least
            // two panes in the list, or the indexing throws.
            if (_MultiPaneHeight > 0)
            {
                // Integer division: 601 gives 300 to the first pane and 301 to the second; panes
                // after the second keep their heights.
                _PaneViewModels[0].PaneHeight = Convert.ToInt32(_MultiPaneHeight / 2);
                _PaneViewModels[1].PaneHeight = Convert.ToInt32(this.MultiPaneHeight - _PaneViewModels[0].PaneHeight);
            }
        }

        public ObservableCollection<PaneViewModelBase> PaneViewModels { get => _PaneViewModels; set => _PaneViewModels = value; }

        public IRange XAxisVisibleRange
        {
            // Both accessors go through the main view model, so the range lives there and not in
            // this object.
            get { return _MainViewModel.XAxisVisibleRange; }
            set
            {
                _MainViewModel.XAxisVisibleRange = value;
                RaisePropertyChanged(nameof(XAxisVisibleRange));
            }
        }

        /// <summary>
        /// Panes created with this object as parent read and write this value through their own
        /// VisibleRangeLimit.
        /// </summary>
        public IndexRange VisibleRangeLimit { get; set; }

        public LabelProviderBase YAxisLabelProvider
        {
            get { return _YAxisLabelProvider; }
            set { _YAxisLabelProvider = value; RaisePropertyChanged(nameof(YAxisLabelProvider)); }
        }

        public LabelProviderBase XAxisLabelProvider { set { _XAxisLabelProvider = value; RaisePropertyChanged(nameof(XAxisLabelProvider)); } get { return _XAxisLabelProvider; } }

        public int MinimalZoomConstrain { get; } = 300;

        public ICommand SetAnnotationCreationTypeCommand
        {
            get
            {
                // Forwards to the first pane's command, so at least one pane must exist before
                // this is read.
                return this.PaneViewModels[0].SetAnnotationCreationTypeCommand;
            }
        }

        public MultiPaneViewModel(CandlestickChartViewModel vm)
        {
            _MainViewModel = vm;

            _PaneViewModels = new ObservableCollection<PaneViewModelBase>();

            // A new GUID per instance, so the group id differs from that of any other instance.
            _VerticalChartGroupId = Guid.NewGuid().ToString();

            _XAxisLabelProvider = new CategoryDateTimeAxisLabelProvider(); //CategoryDateTimeAxisLabelProvider

            _YAxisLabelProvider = new YAxisLabelProviderRaw(); //YAxisLabelProviderRaw
            ((YAxisLabelProviderRaw)_YAxisLabelProvider).SetFloatDigits(4);

            this._XAxisVisibleRange = new IndexRange(0,10);
        }

        /// <summary>
        /// 更新当前选中的系列和选中状态
        /// </summary>
        /// <param name="inputSeries">被操作的系列</param>
        public void UpdateTheSelectedSeries(IRenderableSeriesViewModel inputSeries)
        {
            // Selecting: each pane's first selected series with a different series name is
            // deselected, so a series sharing the name stays selected.
            if (inputSeries.IsSelected)
            {
                foreach (var item in PaneViewModels)
                {
                    var series = item.SelectedSeries;
                    if (series != null)
                    {
                        if (series.DataSeries.SeriesName != inputSeries.DataSeries.SeriesName) series.IsSelected = false;
                    }
                            
                }

                SelectedSeries = inputSeries;
            }
            else
            {
                // Deselecting clears SelectedSeries only when no pane still has a selected series.
                var anySelected = false;
                foreach (var item in PaneViewModels)
                {
                    if (item.SelectedSeries != null)
                    {
                        anySelected = true;
                        break;
                    }
                }

                if (!anySelected) SelectedSeries = null;
            }
        }

        public IRenderableSeriesViewModel SelectedSeries
        {
            get => _SelectedSeries;
            set
            {
                // The reference check stops repeat notifications and keeps SelectedContent from
                // being rewritten with the same value.
                if (_SelectedSeries == value)
                {
                    return;
                }

                _SelectedSeries = value;
                // SelectedContent follows the last setter used: setting SelectedSeries to null
                // clears it even while SelectedAnnotation is still set.
                SelectedContent = value;
                RaisePropertyChanged(nameof(SelectedSeries));
            }
        }

        public IAnnotationViewModel SelectedAnnotation
        {
            get => _SelectedAnnotation;
            set
            {
                if (_SelectedAnnotation == value)
                {
                    return;
                }

                _SelectedAnnotation = value;
                SelectedContent = value;
                RaisePropertyChanged(nameof(SelectedAnnotation));
            }
        }

        public ISciChartElementViewModel SelectedContent
        {
            get => _SelectedContent;
            set
            {
                if (_SelectedContent == value)
                {
                    return;
                }

                _SelectedContent = value;
                RaisePropertyChanged(nameof(SelectedContent));
            }
        }


        public string VerticalChartGroupId
        {
            get => _VerticalChartGroupId;
            set
            {
                
                // Equal ids raise no notification.
                if (_VerticalChartGroupId == value)
                {
                    return;
                }

                _VerticalChartGroupId = value;
                RaisePropertyChanged(nameof(VerticalChartGroupId));
            }
        }
    }
}
