using CommonServiceLocator;
using OptionSkew.Views;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace OptionSkew
{
    /// <summary>
    /// Prism module of the option skew chart: hands the quote and symbol services to the views and
    /// view models that XAML creates (they read these static fields), and puts the chart in the main
    /// menu. A new chart asks for its option class through the options class picker.
    /// </summary>
    public class OptionSkewModule : IModule
    {
        public static IQuoteService m_objQuoteService;
        public static ISymbolInfoService m_objSymbolInfoService;
        private static ICommonLogs m_objCommonLogs;

        public void OnInitialized(IContainerProvider containerProvider)
        {
            m_objQuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            m_objSymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();
            m_objCommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();

            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            IMenuManager mainMenu = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            mainMenu.UpdateMenuItem(MenuGroup.MenuGroup_Analysis, (int)MenuGroupItems.ItemWidget_OptionSkew, new MenuContext
            {
                WindowTitle = "OptionSkew",
                Group = MenuGroup.MenuGroup_Analysis,
                WidgetType = MenuGroupItems.ItemWidget_OptionSkew,
                MenuGroupItemIndex = (int)MenuGroupItems.ItemWidget_OptionSkew,
                RegionName = "ContentRegionOptionSkew",
                ControlName = "OptionSkew",
                Width = 900,
                Height = 560,
                MinWidth = 437,
                MinHeight = 300,
                RegionType = typeof(OptionSkewView),
                MdiChildMaskRegionType = MenuGroupItems.ItemWidget_OptionsSymbolPicker.ToString(),
                SingleInstance = false
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        /// <summary>Exceptions go to Fatal, the rest to Info, each with an "[OptionSkew]" prefix.</summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
            {
                m_objCommonLogs.Fatal($"[OptionSkew]{strMsg}");
            }
            else
            {
                m_objCommonLogs.Info($"[OptionSkew]{strMsg}");
            }
        }
    }
}
