/*
 * Sets up the position monitor when Prism loads it: OnInitialized stores three container services
 * in static properties for code that gets no injection, then adds the widget's entry to the main
 * menu. Logging and symbol-month lookups pass straight through to PositionTrackerModule's statics,
 * so both modules share one log and one underlying map. The static properties stay null until
 * OnInitialized has run.
 */
using System.Collections.Generic;
using PositionMonitor.Views;
using PositionTracker;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace PositionMonitor
{
    /// <summary>
    /// The position monitor's module: the services its view and view model reach statically, and
    /// its menu entry. The class types' months and underlyings are the position tracker's (033),
    /// whose module is catalogued before this one.
    /// </summary>
    public class PositionMonitorModule : IModule
    {
        /// <summary>
        /// Assigned only in OnInitialized; the private setter leaves the container as the only
        /// source of this value.
        /// </summary>
        public static IEventPlatformFactory EventPlatform { get; private set; }

        public static IGobalSetting GobalSetting { get; private set; }

        public static IQuoteService QuoteService { get; private set; }

        /// <summary>Class type ("exchange.code") to its underlying, filled by getSymbolMonthList.</summary>
        public static Dictionary<string, string> _mapUnderlying => PositionTrackerModule._mapUnderlying;

        /// <summary>0 trace, 1 debug (only in debug mode), 2 warning, 3 error.</summary>
        public static void WriteLog(string strMsg, int nType = 1)
        {
            PositionTrackerModule.WriteLog(strMsg, nType);
        }

        public static List<string> getSymbolMonthList(string sClassTypeInfo)
        {
            return PositionTrackerModule.getSymbolMonthList(sClassTypeInfo);
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // All three services are resolved before the menu entry is added, so a widget opened
            // from that entry finds the statics already set.
            EventPlatform = containerProvider.Resolve<IEventPlatformFactory>();
            GobalSetting = containerProvider.Resolve<IGobalSetting>();
            QuoteService = containerProvider.Resolve<IQuoteService>();

            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            var menuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            // The entry is keyed by its group and the item's enum value cast to int, which is
            // repeated as MenuGroupItemIndex; RegionType names PositionMonitorView as the content,
            // 800 by 600 with a 400 by 300 minimum.
            menuManager.UpdateMenuItem(MenuGroup.MenuGroup_Widget, (int)MenuGroupItems.ItemWidget_PositionMonitor, new MenuContext
            {
                WindowTitle = nameof(PositionMonitorView),
                Group = MenuGroup.MenuGroup_Widget,
                WidgetType = MenuGroupItems.ItemWidget_PositionMonitor,
                MenuGroupItemIndex = (int)MenuGroupItems.ItemWidget_PositionMonitor,
                ControlName = nameof(PositionMonitorView),
                Width = 800,
                Height = 600,
                MinWidth = 400,
                MinHeight = 300,
                RegionType = typeof(PositionMonitorView),
                MdiChildMaskRegionType = MenuGroupItems.PositionMarquee.ToString(),
                EnableFilterAccount = true,
                EnableSymbolPickerMerge = true,
            });
        }

        /// <summary>
        /// Registers nothing; every service OnInitialized resolves has to be in the container
        /// already, put there by other code.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
