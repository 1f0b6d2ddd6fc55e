using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using VolatilityTrend.Views;

namespace VolatilityTrend
{
    /// <summary>
    /// Puts the volatility trend (VolatilityTrendView) in the main menu's analysis group. A new
    /// window asks for its option class through the options class picker. Its quote and Greeks
    /// services come from the workspace container through the service locator.
    /// </summary>
    public class VolatilityTrendModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            IMenuManager mainMenu = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            mainMenu.UpdateMenuItem(MenuGroup.MenuGroup_Analysis, (int)MenuGroupItems.ItemAnalysis_VolatilityTrendView, new MenuContext
            {
                WindowTitle = "VolatilityTrendView",
                Group = MenuGroup.MenuGroup_Analysis,
                WidgetType = MenuGroupItems.ItemAnalysis_VolatilityTrendView,
                MenuGroupItemIndex = (int)MenuGroupItems.ItemAnalysis_VolatilityTrendView,
                ControlName = "VolatilityTrendView",
                Width = 1000,
                Height = 640,
                MinWidth = 480,
                MinHeight = 360,
                RegionType = typeof(VolatilityTrendView),
                MdiChildMaskRegionType = MenuGroupItems.ItemWidget_OptionsSymbolPicker.ToString()
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
