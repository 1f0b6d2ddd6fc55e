/*
 * Hosts the position analyzer. The constructor creates the positions filter view model and then
 * the analyzer view model, which takes the filter as its symbol source, and gives each its view. A
 * class can reach ApplyClass in four ways: the open parameter, the new-tab parameter, an AddNewTab
 * message, or a restored layout. The layout string stores the chart settings, the colours, the
 * auto-refresh state and the class's exchange, code and symbol type. Dispose releases both view
 * models after the base widget.
 */
using PositionAnalyzer.DataStruct;
using PositionAnalyzer.ViewModels;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.Generic;

namespace PositionAnalyzer.Views
{
    /// <summary>
    /// The analyzer widget, resolved from the container by 042. It makes the position filter and
    /// hands it to the analyzer view model as its IChartSymbolParameterProvider. The class comes
    /// from the opener (029's option chains), a picker's AddNewTab, or the saved layout.
    /// </summary>
    public partial class PositionAnalyzerView : Widget, IMasterOpenWidget
    {
        private readonly ISymbolInfoService symbolInfoService;
        private readonly PositionsFilterViewModel positionsFilterViewModel;
        private readonly PositionAnalyzerViewModel positionAnalyzerViewModel;

        public PositionAnalyzerView(IQuoteService quoteService, IGreeksService greeksService, ISymbolInfoService symbolInfoService,
            IGobalSetting gobalSetting, IOrderServiceFactory orderServiceFactory, BrabeZoSessionService tradingSessionService)
        {
            InitializeComponent();
            this.symbolInfoService = symbolInfoService;
            // The filter has to exist first, because the analyzer view model takes it in its
            // constructor.
            positionsFilterViewModel = new PositionsFilterViewModel(orderServiceFactory.FetchOrderService(), symbolInfoService, tradingSessionService);
            positionAnalyzerViewModel = new PositionAnalyzerViewModel(quoteService, greeksService, symbolInfoService, positionsFilterViewModel, gobalSetting);
            // The filter view and the analyzer work on the same filter instance.
            PART_Filter.Content = new PositionsFilterView { DataContext = positionsFilterViewModel };
            DataContext = positionAnalyzerViewModel;
        }

        private void ApplyClass(ClassTypeInfo classTypeInfo)
        {
            // A null class changes nothing; the current class and title stay.
            if (classTypeInfo == null)
                return;
            positionsFilterViewModel.SetClassTypeInfo(classTypeInfo);
            ChangeTitle(classTypeInfo.Name);
        }

        public void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            ApplyClass(openWidgetEventPlatformArgs.ClassTypeInfo);
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            // The parameter can be a single class or a list of classes, and a list gives its first
            // entry. Any other type gives null and is ignored.
            ApplyClass(parameter as ClassTypeInfo ?? (parameter as IList<ClassTypeInfo>)?[0]);
        }

        protected override void OnEventPlatformMessage(object obj)
        {
            // Only AddNewTab messages on this widget's own channel that carry a non-empty list are
            // handled.
            if (obj is EventPlatformArgs e && e.Guid == channel && e.EventPlatformChannel == EventPlatformChannelEnum.AddNewTab
                && e.Args is IList<ClassTypeInfo> list && list.Count > 0)
            {
                // The pick fills this tab while it shows no class; otherwise it gets a tab ('+').
                if (positionsFilterViewModel.ClassTypeInfo == null)
                    ApplyClass(list[0]);
                else
                    mdiWindow?.AddTab(list[0], list[0].Name);
            }
        }

        public override string GetSettingString()
        {
            // A widget that has no class saves null exchange, class and symbol type values.
            var classTypeInfo = positionsFilterViewModel.ClassTypeInfo;
            return new LayoutSetting
            {
                ChartParameters = positionAnalyzerViewModel.ChartParameters,
                Tag = WidgetTitle,
                ExchangeCode = classTypeInfo?.ExchangeInfo?.Code,
                ClassTypeCode = classTypeInfo?.Code,
                SymbolType = classTypeInfo?.SymbolType.ToString(),
                ColorList = positionAnalyzerViewModel.GetColorList(),
                IsAutoRefresh = positionAnalyzerViewModel.IsAutoRefresh,
                AutoRefreshSecond = positionAnalyzerViewModel.AutoRefreshSecond
            }.Serializable();
        }

        public override void SetSettingString(string setting)
        {
            if (string.IsNullOrEmpty(setting))
                return;
            var layoutSetting = new LayoutSetting().Deserializable<LayoutSetting>(setting);
            if (layoutSetting == null)
                return;
            // If the saved layout has no chart parameters, the current ones are kept.
            if (layoutSetting.ChartParameters != null)
                positionAnalyzerViewModel.ChartParameters = layoutSetting.ChartParameters;
            positionAnalyzerViewModel.SetColorList(layoutSetting.ColorList);
            positionAnalyzerViewModel.AutoRefreshSecond = layoutSetting.AutoRefreshSecond;
            positionAnalyzerViewModel.IsAutoRefresh = layoutSetting.IsAutoRefresh;
            // The class is restored last, by looking it up from the three saved values. If the
            // lookup returns null, ApplyClass leaves the widget as it is.
            if (!string.IsNullOrEmpty(layoutSetting.ClassTypeCode))
                ApplyClass(symbolInfoService.GetClassTypeInfo(layoutSetting.ExchangeCode, layoutSetting.ClassTypeCode, layoutSetting.SymbolType));
        }

        public override void Dispose()
        {
            // The base widget is disposed first, then the analyzer view model, then the filter
            // view model.
            base.Dispose();
            positionAnalyzerViewModel.Release();
            positionsFilterViewModel.Release();
        }
    }
}
