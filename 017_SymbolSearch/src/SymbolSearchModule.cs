using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Predefine.Enum.Menu;
using SymbolSearch.Views;

namespace SymbolSearch
{
    /// <summary>
    /// Registers the symbol search box for the title and mask regions that widgets name in their
    /// menu entries (MdiChildTitle for the order ticket, SymbolSelect for time and sales, DailyBars
    /// for the candle chart); each window gets its own box there.
    /// </summary>
    public class SymbolSearchModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            var regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion(MenuGroupItems.MdiChildTitle.ToString(), typeof(SymbolSearchControl));
            regionManager.RegisterViewWithRegion(MenuGroupItems.SymbolSelect.ToString(), typeof(SymbolSearchControl));
            regionManager.RegisterViewWithRegion(MenuGroupItems.DailyBars.ToString(), typeof(SymbolSearchControl));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
