/*
 * Compact menu control: on load it adds an entry to the new-page menu for each file in the
 * application's Pages folder, and its buttons open their attached menus. The page entries' click
 * handler belongs to WidgetsContainerControl.self, so that instance must exist before this control
 * loads.
 */
using I4Framework;
using Puzzle.Predefine.Domains.Menu;
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace WidgetsContainer
{
    /// <summary>
    /// MiniModeMenu.xaml 的交互逻辑
    /// </summary>
    public partial class MiniModeMenu : UserControl
    {
        /// <summary>
        /// Holds the most recently constructed instance; each new one overwrites it.
        /// </summary>
        public static MiniModeMenu self;

        public MiniModeMenu()
        {
            InitializeComponent();
            MiniModeMenu.self = this;
            Loaded += MiniModeMenu_Loaded;
            // The widget button is shown only when the stored value is exactly "1"; with no stored
            // value the default "0" hides it.
            if (Func.GetAppGlobalPermanentData("Master2_MiniModeWidget", "0", false) == "1")
            {
                btn_widget.Visibility = Visibility.Visible;
            }
            else
            {
                btn_widget.Visibility = Visibility.Collapsed;
            }
        }
        private void MiniModeMenu_Loaded(object sender, RoutedEventArgs e)
        {
            // Plain concatenation, so AppRootPath must already end with a path separator.
            string pagesDire = Prop.AppRootPath + @"Pages";
            if (!Directory.Exists(pagesDire))
                return;
            string[] filelist = Directory.GetFiles(pagesDire);
            if (filelist.Length == 0)
                return;
            foreach (var item in filelist)
            {
                System.IO.FileInfo info = new System.IO.FileInfo(item);
                string head = info.Name;
                if (head.StartsWith("page_"))
                {
                    // Replace removes every "page_" in the name, not just the prefix; the
                    // extension is kept, e.g. "page_sales.json" becomes "sales.json".
                    head = head.Replace("page_", "");
                }
                // An existing entry matches by display name or full path, so repeated Loaded
                // events add no duplicates, and two files with the same stripped name yield one
                // entry.
                bool bFind = false;
                foreach (var child in menu_newPage.Items)
                {
                    if (child is MenuItem temp_item)
                    {
                        if(temp_item.Header?.ToString() == head || temp_item.Tag?.ToString() == info.FullName)
                        {
                            bFind = true;
                            break;
                        }
                    }
                }
                if (!bFind)
                {
                    MenuItem newPageItem = new MenuItem()
                    {
                        FontSize = 13,
                        Header = head,
                        Tag = info.FullName
                    };
                    // Clicking a page entry is handled by the container control, not here.
                    newPageItem.Click += new RoutedEventHandler( Views.WidgetsContainerControl.self.MenuItem_page_Click);
                    menu_newPage.Items.Add(newPageItem);
                }
            }
        }

        private void btn_newPage_Click(object sender, RoutedEventArgs e)
        {
            menu_newPage.IsOpen = true;
        }
        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
            // A button without a context menu does nothing.
            if (btn_setting.ContextMenu != null)
            {
                btn_setting.ContextMenu.IsOpen = true;
            }
        }
        private void btn_widget_Click(object sender, RoutedEventArgs e)
        {
            if (btn_widget.ContextMenu != null)
            {
                btn_widget.ContextMenu.IsOpen = true;
            }
        }
    }
}
