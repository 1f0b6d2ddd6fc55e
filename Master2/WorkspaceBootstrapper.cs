using System;
using System.Collections.Generic;
using System.Windows;
using CommonServiceLocator;
using Predefine.Interfaces.Infrastructure.Config;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Infrastructure.Style;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Unity;

namespace Master2
{
    /// <summary>
    /// The workspace's start: the container (with ServiceLocator.Current on it, as several parts
    /// reach their services that way), the services that the modules resolve and no module
    /// registers, and the module catalog. Services are singletons: every module shares one channel
    /// map, one setting store, one log per kind.
    /// </summary>
    public class WorkspaceBootstrapper : PrismBootstrapper
    {
        private readonly DependencyObject shell;

        public WorkspaceBootstrapper(DependencyObject shell)
        {
            this.shell = shell;
        }

        protected override DependencyObject CreateShell()
        {
            return shell;
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            var locator = new UnityServiceLocator(((UnityContainerExtension)Container).Instance);
            ServiceLocator.SetLocatorProvider(() => locator);

            // First: 011's static constructor reads it through the service locator.
            containerRegistry.RegisterSingleton<IGobalSetting, Puzzle.Infrastructure.GobalSetting>();
            containerRegistry.RegisterSingleton<IEventPlatformFactory, Puzzle.Infrastructure.EventPlatform.Akka.EventPlatformFactory>();
            containerRegistry.RegisterSingleton<IDedicatedEventServiceFactory, Puzzle.Infrastructure.EventPlatform.Akka.AkkaDedicatedEventServiceFactory>();
            containerRegistry.RegisterSingleton<ICommonLogsFactory, Puzzle.Infrastructure.CommonLogsFactory>();
            containerRegistry.RegisterSingleton<ILanguageSupport, Puzzle.Infrastructure.LanguageSupport>();
            containerRegistry.RegisterSingleton<II4FrameworkService, Puzzle.Infrastructure.I4FrameworkService>();
            containerRegistry.RegisterSingleton<IConfigStore, Puzzle.Infrastructure.ConfigStore>();
            containerRegistry.RegisterSingleton<IStyleManager, Puzzle.Infrastructure.StyleManager>();

            // Services that parts implement and no module registers: a service part adds its line
            // here as it comes into the build (and its project to Master2.csproj).
            // 030: the factory's default order service is also the account service; Initialize
            // creates its trade clients, which connect on I4_SystemReady.
            var orderServiceFactory = new TCoreOrderService.TCoreOrderServiceFactory();
            var orderService = orderServiceFactory.FetchOrderService();
            orderService.Initialize();
            containerRegistry.RegisterInstance<IOrderServiceFactory>(orderServiceFactory);
            containerRegistry.RegisterInstance((IAccountService)orderService);
            // The views that take the order service in their constructor (039's, 044's sheet) get it.
            containerRegistry.RegisterInstance(orderService);
        }

        /// <summary>
        /// Modules load in this order, each after those it depends on: the menu registry (024) first,
        /// then the service modules (011, 016, 021, 028), the widget modules (010, 012, 003, 007, 009,
        /// 017, 018, 019, 020, 022, 023, 033, 004 (after 033, whose symbol helpers it shares), 029, 034,
        /// 035, 038, 037, 039, 040, 041, 043, 044, 045, 046, 047), the widgets container (042) last.
        /// A module part adds its line at its place as it comes into the build (and its project
        /// to Master2.csproj).
        /// </summary>
        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            moduleCatalog.AddModule<MenuCenter.MenuCenterModule>();
            moduleCatalog.AddModule<TCoreQuoteService.TCoreQuoteServiceModule>();
            moduleCatalog.AddModule<RTDService.RTDServiceModule>();
            moduleCatalog.AddModule<TCoreGreeksService.TCoreGreeksServiceModule>();
            moduleCatalog.AddModule<DaltaRio.DaltaRioModule>();
            moduleCatalog.AddModule<SymbolPicker.SymbolPickerModule>();
            moduleCatalog.AddModule<StrategyMonitor.StrategyMonitorModule>();
            moduleCatalog.AddModule<PositionModule.PositionModuleModule>();
            moduleCatalog.AddModule<FilledReportModule.FilledReportModule>();
            moduleCatalog.AddModule<OptionSkew.OptionSkewModule>();
            moduleCatalog.AddModule<SymbolSearch.SymbolSearchModule>();
            moduleCatalog.AddModule<RealtimeFund.RealtimeFundModule>();
            moduleCatalog.AddModule<QuikVol.QuikVolModule>();
            moduleCatalog.AddModule<ReportModule.ReportModule>();
            moduleCatalog.AddModule<OrderTicket.OrderTicketModule>();
            moduleCatalog.AddModule<FuturesMarketGrid.FuturesMarketGridModule>();
            moduleCatalog.AddModule<PositionTracker.PositionTrackerModule>();
            moduleCatalog.AddModule<PositionMonitor.PositionMonitorModule>();
            moduleCatalog.AddModule<OptionChains.OptionChainsModule>();
            moduleCatalog.AddModule<PositionAnalyzer.PositionAnalyzerModule>();
            moduleCatalog.AddModule<FlashOrderBox.FlashOrderBoxModule>();
            moduleCatalog.AddModule<StockQuote.StockQuoteModule>();
            moduleCatalog.AddModule<StrategyOrder.StrategyOrderModule>();
            moduleCatalog.AddModule<AccountSearch.AccountSearchModule>();
            moduleCatalog.AddModule<VolCurveManager.VolCurveManagerModule>();
            moduleCatalog.AddModule<VolatilityTrend.VolatilityTrendModule>();
            moduleCatalog.AddModule<CandlestickChart.CandlestickChartModule>();
            moduleCatalog.AddModule<OptionQuoteSheets.OptionQuoteSheetsModule>();
            moduleCatalog.AddModule<StrategySetting.StrategySettingModule>();
            moduleCatalog.AddModule<OptionsMatrix.OptionsMatrixModule>();
            moduleCatalog.AddModule<TimeAndSales.TimeAndSalesModule>();
            moduleCatalog.AddModule<WidgetsContainer.WidgetsContainerModule>();
        }

        /// <summary>ServiceLocator.Current over the workspace's container.</summary>
        private sealed class UnityServiceLocator : ServiceLocatorImplBase
        {
            private readonly IUnityContainer container;

            public UnityServiceLocator(IUnityContainer container)
            {
                this.container = container;
            }

            protected override object DoGetInstance(Type serviceType, string key)
            {
                return container.Resolve(serviceType, key);
            }

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
            {
                return container.ResolveAll(serviceType);
            }
        }
    }
}
