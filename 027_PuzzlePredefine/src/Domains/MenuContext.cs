using System;
using System.Collections.Generic;
using System.Windows;
using Prism.Mvvm;
using Puzzle.Predefine.Enum.Menu;

namespace Puzzle.Predefine.Domains
{
    namespace Menu
    {
        /// <summary>
        /// A delegate of its own rather than a Func, so that MenuContext names no WPF type in its
        /// fields and loads where WPF does not (the menu manager's tests under Mono).
        /// </summary>
        public delegate List<FrameworkElement> ResolveWidgetsAction(int openedCount);

        /// <summary>
        /// 菜单上下文: one widget's entry as a module registers it with the menu manager
        /// (IMenuManager.UpdateMenuItem) and as the widgets container opens it. The container looks
        /// an entry up by WidgetType (open requests) or RegionType (menu clicks, layouts), and
        /// widget_menu.txt ties menu items to it by ControlName.
        /// </summary>
        public class MenuContext : BindableBase
        {
            /// <summary>
            /// 标识
            /// </summary>
            public int Index { get; set; }

            public string WindowTitle { get; set; }

            public MenuGroup Group { get; set; }

            /// <summary>
            /// The member open requests name (OpenWidgetEventPlatformArgs.Args).
            /// </summary>
            public MenuGroupItems WidgetType { get; set; }

            public int MenuGroupItemIndex { get; set; }

            /// <summary>
            /// The id widget_menu.txt lists for this widget.
            /// </summary>
            public string ControlName { get; set; }

            public double Width { get; set; }

            public double Height { get; set; }

            public double MinWidth { get; set; }

            public double MinHeight { get; set; }

            public double Left { get; set; }

            public double Top { get; set; }

            /// <summary>
            /// The view type the widget is resolved from; an MDI child keeps one per tab. One entry
            /// per view type.
            /// </summary>
            public Type RegionType { get; set; }

            public string RegionName { get; set; }

            /// <summary>
            /// Widgets of one group share an MDI child's highlight in the opened-widget list.
            /// </summary>
            public string RegionTypeGroup { get; set; }

            public bool SingleInstance { get; set; }

            public bool EnableMaximize { get; set; } = true;

            public bool Topmost { get; set; }

            public bool AutoHideTitle { get; set; }

            /// <summary>
            /// Region names of the title and mask content of the window that hosts the widget.
            /// </summary>
            public string MdiChildTitleRegionType { get; set; }

            public string MdiChildMaskRegionType { get; set; }

            public bool EnableFilterAccount { get; set; }

            public bool EnableSymbolPickerMerge { get; set; }

            public bool IsToolWindow { get; set; }

            /// <summary>
            /// Builds the views of one window, given how many the container holds already.
            /// </summary>
            public ResolveWidgetsAction ResolveAction { get; set; }

            private bool isFavorite;
            public bool IsFavorite
            {
                get { return isFavorite; }
                set { SetProperty(ref isFavorite, value); }
            }

            /// <summary>
            /// A shallow copy: the settings are copied, the view type and ResolveAction shared.
            /// </summary>
            public MenuContext GetClone()
            {
                return (MenuContext)MemberwiseClone();
            }
        }
    }
}
