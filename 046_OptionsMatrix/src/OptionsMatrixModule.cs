using OptionsMatrix.Views;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using System;
using System.Collections.Generic;

namespace OptionsMatrix
{
    /// <summary>
    /// Holds the texts and the event platform the matrix reaches statically, and registers its
    /// menu entry (ItemQuote_OptionsMatrix, with the options class picker as mask, whose class the
    /// view takes when opened from the menu); 042 resolves OptionsMatrixView from the container.
    /// </summary>
    public class OptionsMatrixModule : IModule
    {
        public static ILanguageSupport LanguageSupport { get; set; }
        public static IEventPlatformFactory m_objEventPlatformFactory { get; set; }

        private static readonly HashSet<string> orderBoxClassCodes = new HashSet<string>();

        public void OnInitialized(IContainerProvider containerProvider)
        {
            LanguageSupport = containerProvider.Resolve<ILanguageSupport>();
            m_objEventPlatformFactory = containerProvider.Resolve<IEventPlatformFactory>();

            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName()).UpdateMenuItem(MenuGroup.MenuGroup_Quote, (int)MenuGroupItems.ItemQuote_OptionsMatrix, new MenuContext
            {
                WindowTitle = "OptionsMatrix",
                Group = MenuGroup.MenuGroup_Quote,
                WidgetType = MenuGroupItems.ItemQuote_OptionsMatrix,
                MenuGroupItemIndex = (int)MenuGroupItems.ItemQuote_OptionsMatrix,
                ControlName = "OptionsMatrix",
                Width = 1000,
                Height = 600,
                MinWidth = 480,
                MinHeight = 320,
                RegionType = typeof(OptionsMatrixView),
                MdiChildMaskRegionType = MenuGroupItems.ItemWidget_OptionsSymbolPicker.ToString(),
                EnableFilterAccount = true
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        /// <summary>
        /// A row click publishes its symbol on "OptionsMatrixModule.OpenOrderBox-{class code}": the
        /// flash order box opens on it through 042's OpenWidget, once per click however many
        /// matrices show the class.
        /// </summary>
        internal static void JoinOpenOrderBox(string classCode)
        {
            lock (orderBoxClassCodes)
            {
                if (!orderBoxClassCodes.Add(classCode))
                    return;
            }
            m_objEventPlatformFactory.FetchEventPlatform(string.Format("OptionsMatrixModule.OpenOrderBox-{0}", classCode)).Subscribe(symbol =>
            {
                var args = new OpenWidgetEventPlatformArgs(null, Guid.Empty) { Symbol = symbol as string, Lots = 1, Args = MenuGroupItems.ItemOrder_FlashOrders };
                args.SetChannel(EventPlatformChannelEnum.OpenWidget);
                m_objEventPlatformFactory.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
            });
        }
    }
}
