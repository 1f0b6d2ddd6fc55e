/*
 * Registers the stock, futures and options class pickers and the general symbol picker with Prism
 * regions and with the main menu when the module initializes. Each view is bound to one or more
 * region names, so a region created with that name gets the view, and one view type can serve
 * several names. Menu entries are written into the widget group of the main menu manager, keyed by
 * the enum's integer value. The symbol info service resolved here is kept in a static property
 * that the views read later, so views that rely on it need this module initialized first.
 */
using System;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using SymbolPicker.Views;
using System.Collections.Generic;

namespace SymbolPicker
{
    public class SymbolPickerModule : IModule
    {
        /// <summary>
        /// Set once in OnInitialized and read statically by BaseUserControl.SetOpenParameter to
        /// turn an opened symbol into its info; it stays null until the module has been
        /// initialized.
        /// </summary>
        public static ISymbolInfoService SymbolInfoService { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();
            // The region name is the enum member's name text, so the region and the menu item
            // below share one enum key; Prism builds the view through the container, which
            // supplies the event platform factory its constructor takes.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(MenuGroupItems.ItemWidget_StockSymbolPicker.ToString(), typeof(StocksClassTypeInfoPickerView));
            var menuManagerFactoryStocks = containerProvider.Resolve<IMenuManagerFactory>();
            var menuManagerStocks = menuManagerFactoryStocks.FetchMenuManager(menuManagerFactoryStocks.GetMainMenuName());
            // Updates the entry at the widget group and the enum's integer index;
            // MenuGroupItemIndex repeats that same integer, and the window is marked single
            // instance with a fixed 400 by 600 size.
            menuManagerStocks.UpdateMenuItem(MenuGroup.MenuGroup_Widget, (int)MenuGroupItems.ItemWidget_StockSymbolPicker,
                new MenuContext()
                {
                    WindowTitle = "StocksClassTypeInfoPickerView",
                    Group = MenuGroup.MenuGroup_Widget,
                    WidgetType = MenuGroupItems.ItemWidget_StockSymbolPicker,
                    MenuGroupItemIndex = (int)MenuGroupItems.ItemWidget_StockSymbolPicker,
                    ControlName = "StocksClassTypeInfoPickerView",
                    Width = 400,
                    Height = 600,
                    SingleInstance = true,
                    RegionType = typeof(StocksClassTypeInfoPickerView)
                });

            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(MenuGroupItems.ItemWidget_FuturesSymbolPicker.ToString(), typeof(FuturesClassTypeInfoPickerView));
            var menuManagerFactoryFutures = containerProvider.Resolve<IMenuManagerFactory>();
            // Every picker fetches its manager by the main menu name, so all these calls resolve
            // the same name and write into one menu.
            var menuManagerFutures = menuManagerFactoryFutures.FetchMenuManager(menuManagerFactoryFutures.GetMainMenuName());
            menuManagerFutures.UpdateMenuItem(MenuGroup.MenuGroup_Widget, (int)MenuGroupItems.ItemWidget_FuturesSymbolPicker,
                new MenuContext()
                {
                    WindowTitle = "FuturesClassTypeInfoPickerView",
                    Group = MenuGroup.MenuGroup_Widget,
                    WidgetType = MenuGroupItems.ItemWidget_FuturesSymbolPicker,
                    MenuGroupItemIndex = (int)MenuGroupItems.ItemWidget_FuturesSymbolPicker,
                    ControlName = "FuturesClassTypeInfoPickerView",
                    Width = 400,
                    Height = 600,
                    SingleInstance = true,
                    RegionType = typeof(FuturesClassTypeInfoPickerView)
                });
            // The masks that the futures boards (023, 038) and the position tracker and monitor
            // (033, 004) name: their widgets take the futures classes picked there.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(MenuGroupItems.NewOrderMask.ToString(), typeof(FuturesClassTypeInfoPickerView));
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(MenuGroupItems.PositionMarquee.ToString(), typeof(FuturesClassTypeInfoPickerView));

            //Stock  Futures  andOption Symbol List

            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(MenuGroupItems.ItemWidget_OptionsSymbolPicker.ToString(), typeof(OptionsClassTypeInfoPickerView));
            var menuManagerFactoryOptions = containerProvider.Resolve<IMenuManagerFactory>();
            IMenuManager menuManagerOptions = menuManagerFactoryOptions.FetchMenuManager(menuManagerFactoryOptions.GetMainMenuName());
            menuManagerOptions.UpdateMenuItem(MenuGroup.MenuGroup_Widget, (int)MenuGroupItems.ItemWidget_OptionsSymbolPicker,
                new MenuContext()
                {
                    WindowTitle = "OptionsClassTypeInfoPickerView",
                    Group = MenuGroup.MenuGroup_Widget,
                    WidgetType = MenuGroupItems.ItemWidget_OptionsSymbolPicker,
                    MenuGroupItemIndex = (int)MenuGroupItems.ItemWidget_OptionsSymbolPicker,
                    ControlName = "OptionsClassTypeInfoPickerView",
                    Width = 400,
                    Height = 600,
                    SingleInstance = true,
                    RegionType = typeof(OptionsClassTypeInfoPickerView)
                });
            // The masks that the option chains (029) and QuikVol (019) name: they take the option
            // classes picked there.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(MenuGroupItems.Functions.ToString(), typeof(OptionsClassTypeInfoPickerView));
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(MenuGroupItems.未分類項目.ToString(), typeof(OptionsClassTypeInfoPickerView));

            //Stock Futures  Need  OptionView
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("OptionsSymbolInfoPickerView", typeof(OptionsSymbolInfoPickerView));
            //Stock Futures  No  OptionView
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("StockAndFuturesSymbolInfoPickerView", typeof(StockAndFuturesSymbolInfoPickerView));
            //SymbolListByMode
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(MenuGroupItems.ItemWidget_SymbolPicker.ToString(), typeof(SymbolInfoPickerView));
            #region Window
            // Reuses the main menu manager fetched for the options picker; unlike the three class
            // pickers, Width is Double.NaN and only Height is fixed, at 400.
            menuManagerOptions.UpdateMenuItem(MenuGroup.MenuGroup_Widget, (int)MenuGroupItems.ItemWidget_SymbolPicker,
                new MenuContext()
                {
                    WindowTitle = "SymbolInfoPickerView",
                    Group = MenuGroup.MenuGroup_Widget,
                    WidgetType = MenuGroupItems.ItemWidget_SymbolPicker,
                    MenuGroupItemIndex = (int)MenuGroupItems.ItemWidget_SymbolPicker,
                    ControlName = "SymbolInfoPickerView",
                    Width = Double.NaN,
                    Height = 400,
                    SingleInstance = true,
                    RegionType = typeof(SymbolInfoPickerView)
                });
            #endregion
        }
        /// <summary>
        /// Nothing is registered here: the views are built by the container through the region
        /// registrations in OnInitialized.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
