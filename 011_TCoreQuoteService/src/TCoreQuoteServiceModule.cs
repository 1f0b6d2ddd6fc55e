/*
 * Prism module that builds the quote singletons once, in its static constructor, and registers
 * them with the container. The static constructor reads the global setting from the service
 * locator and creates the trading session service and the factory. It then fetches the default
 * TCoreQuoteService and initializes it before any registration runs.
 */
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace TCoreQuoteService
{
    public class TCoreQuoteServiceModule: IModule
    {
        public static IGobalSetting GobalSetting { get; }
        static readonly BrabeZoSessionService tradingSessionService = null;
        static readonly IQuoteServiceFactory QuoteServiceFactory = null;

        static readonly TCoreQuoteService tcoreQuoteServiceInstance = null;

        static TCoreQuoteServiceModule()
        {
            // GobalSetting must be assigned before the TradingSessionService is created. That
            // type's static constructor reads GobalSetting back from this class while this
            // constructor is still running.
            GobalSetting = ServiceLocator.Current.GetInstance<IGobalSetting>();

            tradingSessionService = new TradingSessionService();
            QuoteServiceFactory = new TCoreQuoteServiceFactory();
            tcoreQuoteServiceInstance = QuoteServiceFactory.FetchQuoteService() as TCoreQuoteService;
            tcoreQuoteServiceInstance.Initialize();
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {

        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The same object is registered for both IQuoteService and ISymbolInfoService.
            containerRegistry.RegisterInstance<IQuoteService>(tcoreQuoteServiceInstance);
            containerRegistry.RegisterInstance<ISymbolInfoService>(tcoreQuoteServiceInstance);
            containerRegistry.RegisterInstance<IQuoteServiceFactory>(QuoteServiceFactory);
            containerRegistry.RegisterInstance<BrabeZoSessionService>(tradingSessionService);
        }
    }
}
