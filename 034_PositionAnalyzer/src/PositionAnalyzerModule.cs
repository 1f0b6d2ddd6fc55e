using PositionAnalyzer.Views;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;

namespace PositionAnalyzer
{
    /// <summary>
    /// Holds the log and the texts the analyzer reaches statically, and registers its menu entry
    /// (ItemAnalysis_PositionAnalyzer, with the options class picker as mask, whose class the view
    /// takes when opened from the menu); 042 resolves PositionAnalyzerView from the container.
    /// </summary>
    public class PositionAnalyzerModule : IModule
    {
        public static ICommonLogs Logger { get; set; }
        public static ILanguageSupport LanguageSupport { get; set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            Logger = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            LanguageSupport = containerProvider.Resolve<ILanguageSupport>();

            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName()).UpdateMenuItem(MenuGroup.MenuGroup_Analysis, (int)MenuGroupItems.ItemAnalysis_PositionAnalyzer, new MenuContext
            {
                WindowTitle = "PositionAnalyzer",
                Group = MenuGroup.MenuGroup_Analysis,
                WidgetType = MenuGroupItems.ItemAnalysis_PositionAnalyzer,
                MenuGroupItemIndex = (int)MenuGroupItems.ItemAnalysis_PositionAnalyzer,
                ControlName = "PositionAnalyzer",
                Width = 900,
                Height = 600,
                MinWidth = 480,
                MinHeight = 320,
                RegionType = typeof(PositionAnalyzerView),
                MdiChildMaskRegionType = MenuGroupItems.ItemWidget_OptionsSymbolPicker.ToString()
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
