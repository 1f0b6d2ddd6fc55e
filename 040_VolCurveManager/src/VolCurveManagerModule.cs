using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using VolCurveManager.Views;

namespace VolCurveManager
{
    /// <summary>
    /// Prism module of the volatility curve manager: hands the services to the views and view
    /// models that XAML creates (they read these static fields), and puts the manager in the main
    /// menu. A new manager asks for its option class through the options class picker.
    /// </summary>
    public class VolCurveManagerModule : IModule
    {
        public static IQuoteService m_objQuoteService;
        public static IGreeksService m_objGreekServices;
        public static ISymbolInfoService m_objSymbolInfoService;
        public static IEventPlatformFactory m_objEventPlatformFactory;
        public static ILanguageSupport m_objLanguageSupport;
        /// <summary>When set, every history tick and quote is logged.</summary>
        public static bool m_bIsDebugMode = false;
        private static ICommonLogs m_objCommonLogs;

        public void OnInitialized(IContainerProvider containerProvider)
        {
            m_objQuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            m_objGreekServices = containerProvider.Resolve<IGreeksService>();
            m_objSymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();
            m_objEventPlatformFactory = containerProvider.Resolve<IEventPlatformFactory>();
            m_objLanguageSupport = containerProvider.Resolve<ILanguageSupport>();
            m_objCommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();

            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            IMenuManager mainMenu = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            mainMenu.UpdateMenuItem(MenuGroup.MenuGroup_Analysis, (int)MenuGroupItems.ItemWidget_VolCurveManager, new MenuContext
            {
                WindowTitle = "VolCurveManager",
                Group = MenuGroup.MenuGroup_Analysis,
                WidgetType = MenuGroupItems.ItemWidget_VolCurveManager,
                MenuGroupItemIndex = (int)MenuGroupItems.ItemWidget_VolCurveManager,
                RegionName = "ContentRegionVolCurveManager",
                ControlName = "VolCurveManager",
                Width = 1200,
                Height = 700,
                MinWidth = 600,
                MinHeight = 400,
                RegionType = typeof(VolCurveManagerView),
                MdiChildMaskRegionType = MenuGroupItems.ItemWidget_OptionsSymbolPicker.ToString(),
                SingleInstance = false
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        /// <summary>Exceptions go to Fatal, the rest to Info, each with a "[VolCurveManager]" prefix.</summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
            {
                m_objCommonLogs.Fatal($"[VolCurveManager]{strMsg}");
            }
            else
            {
                m_objCommonLogs.Info($"[VolCurveManager]{strMsg}");
            }
        }
    }
}
