/*
 * Switches the host main window between its full layout and a compact strip pinned to the top of
 * the screen, and keeps the favourites menu in step with the favourite checkboxes on its entries.
 * The toggle buttons set the MiniMode flag and then call ChangeMode. ChangeMode resizes and moves
 * the window, restyles the title bar controls, and moves the widget menu items between widgets and
 * the context menu of MiniModeMenu.self. It also publishes the mode number. Before shrinking it
 * saves the window size and each MDI child's selected tab, and the full-layout branch reads them
 * back. While compact, the Deactivated and MouseMove handlers keep the window on top and at Top 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WPF.MDI;
using Puzzle.Predefine.Domains.Menu;
using WidgetsContainer.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using System.Windows.Controls.Primitives;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Controls.Ribbon;
using System.Timers;

using TCoreAPI;
using System.Diagnostics;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// WidgetsContainerControl.xaml 之互動邏輯
    /// </summary>
    public partial class WidgetsContainerControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Favourites are keyed by the region type text joined to a start-up parameter. The
        /// parameter is looked up in dict_StartUpParam using the checkbox Tag, and is empty when
        /// the tag is absent. For example, a region type printing as Quote with a tag that maps to
        /// "A" gives the key "QuoteA", while an unmapped tag gives just "Quote". Checking delegates
        /// to AddToFavorites. Unchecking removes the favourite menu item and unticks every matching
        /// entry in the group menus.
        /// </summary>
        private void checkBox_isFavorite_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            string StartUpParam_1_clone = chk.Tag.ToString();
            string StartUpParam_1 = "";
            // An unknown tag leaves StartUpParam_1 empty, so the map key falls back to the bare
            // region type text.
            if (dict_StartUpParam.ContainsKey(StartUpParam_1_clone))
            {
                StartUpParam_1 = dict_StartUpParam[StartUpParam_1_clone];
            }

            MenuContext currentItem = chk.DataContext as MenuContext;
            if (chk.IsChecked == true)
            {
                // AddToFavorites is passed the raw tag, not the mapped parameter, so building the
                // key for the add case happens inside it.
                AddToFavorites(currentItem, StartUpParam_1_clone);
            }
            else
            {
                // Removal needs an entry in menuItemMap; without one, only the checkbox sync below
                // runs.
                if (menuItemMap.ContainsKey(currentItem.RegionType.ToString() + StartUpParam_1))
                {
                    // The favourite item lives in whichever menu ChangeMode last moved the items
                    // into. That is the mini-mode widget button's context menu while both flags
                    // are 1, and widgets otherwise.
                    if (MiniMode == 1 && MiniModeWidget == 1)
                    {
                        MiniModeMenu.self.btn_widget.ContextMenu.Items.Remove(menuItemMap[currentItem.RegionType.ToString() + StartUpParam_1]);
                    }
                    else
                    {
                        widgets.Items.Remove(menuItemMap[currentItem.RegionType.ToString() + StartUpParam_1]);
                    }
                    // The entry is dropped after the menu removal, so the count check further down
                    // sees only the favourites that remain.
                    menuItemMap.Remove(currentItem.RegionType.ToString() + StartUpParam_1);
                }


                // The same region and parameter can also appear inside a group submenu, so each
                // copy there is unticked too. Only one level is searched: top-level MenuItems and
                // their direct MenuItem children.
                if (MiniMode == 1 && MiniModeWidget == 1)
                {
                    foreach (var item in MiniModeMenu.self.btn_widget.ContextMenu.Items)
                    {
                        MenuItem groupItem = item as MenuItem;
                        if (groupItem != null && groupItem.Items.Count > 0)
                        {
                            foreach (object i in groupItem.Items)
                            {
                                MenuItem mItem = i as MenuItem;
                                if (mItem != null)
                                {
                                    MenuContext mCtx = mItem.DataContext as MenuContext;
                                    if (mCtx != null)
                                    {
                                        // In group menus the Header text, not a Tag, is the key
                                        // into dict_StartUpParam, and it is mapped the same way as
                                        // above.
                                        string StartUpParam_1_clone_from_parent = mItem.Header.ToString();
                                        string StartUpParam_1_from_parent = "";
                                        if (dict_StartUpParam.ContainsKey(StartUpParam_1_clone_from_parent))
                                        {
                                            StartUpParam_1_from_parent = dict_StartUpParam[StartUpParam_1_clone_from_parent];
                                        }

                                        if (mCtx.RegionType.ToString() + StartUpParam_1_from_parent == currentItem.RegionType.ToString() + StartUpParam_1)
                                        {
                                            mItem.IsChecked = false;
                                            // The favourite checkbox sits inside the MenuItem
                                            // template, so it is found by name through the
                                            // template. It is null when the template has no such
                                            // part or has not been applied, and the null case is
                                            // skipped.
                                            var favoriteCheckBox = mItem.Template.FindName("checkBox_isFavorite", mItem) as CheckBox;
                                            if (favoriteCheckBox != null)
                                                favoriteCheckBox.IsChecked = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Same unticking pass as above, but over the full-layout widgets menu.
                    foreach (var item in widgets.Items)
                    {
                        MenuItem groupItem = item as MenuItem;
                        if (groupItem != null && groupItem.Items.Count > 0)
                        {
                            foreach (var obj in groupItem.Items)
                            {
                                MenuItem mItem = obj as MenuItem;
                                if (mItem != null)
                                {
                                    MenuContext mCtx = mItem.DataContext as MenuContext;
                                    if (mCtx != null)
                                    {
                                        // Header text is mapped to a parameter exactly as in the
                                        // compact branch, so both branches compare keys built the
                                        // same way.
                                        string StartUpParam_1_clone_from_parent = mItem.Header.ToString();
                                        string StartUpParam_1_from_parent = "";
                                        if (dict_StartUpParam.ContainsKey(StartUpParam_1_clone_from_parent))
                                        {
                                            StartUpParam_1_from_parent = dict_StartUpParam[StartUpParam_1_clone_from_parent];
                                        }
                                        if (mCtx.RegionType.ToString() + StartUpParam_1_from_parent == currentItem.RegionType.ToString() + StartUpParam_1)
                                        {
                                            mItem.IsChecked = false;
                                            var favoriteCheckBox = mItem.Template.FindName("checkBox_isFavorite", mItem) as CheckBox;
                                            if (favoriteCheckBox != null)
                                                favoriteCheckBox.IsChecked = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The separator is shown only while at least one favourite remains in menuItemMap;
            // removing the last one collapses it.
            if (menuItemMap.Count > 0)
                favoritesSeparator.Visibility = System.Windows.Visibility.Visible;
            else
                favoritesSeparator.Visibility = System.Windows.Visibility.Collapsed;

            // Runs after both checking and unchecking, so every click is saved and then announced
            // on the CHANGE_FAVORITE topic.
            SaveFavorite();
            TopicPublish(CHANGE_FAVORITE);
        }

        private void btn_autoResize_Click(object sender, RoutedEventArgs e)
        {
            // The toggle state is pushed into the MDI container, and the container's value is then
            // mirrored into the IsAutoResize field.
            PART_MdiContainer.IsAutoResize = btn_autoResize.IsChecked.Value;
            IsAutoResize = PART_MdiContainer.IsAutoResize;
        }

        /// <summary>
        /// Flips MiniMode between 0 and 1. Any other value is left as it is, but ChangeMode still
        /// runs and, since the value is not 1, applies the full layout.
        /// </summary>
        private void btn_mini_mode_Click(object sender, RoutedEventArgs e)
        {
            if (MiniMode == 0)
            {
                MiniMode = 1;
            }
            else if (MiniMode == 1)
            {
                MiniMode = 0;
            }
            ChangeMode();
        }

        /// <summary>
        /// Applies the layout for the current MiniMode: 1 gives the compact strip and any other
        /// value gives the full layout. Title bar parts are looked up by name on every call. If
        /// stackPanel_buttons is not found, nothing changes apart from a debug log. Exceptions are
        /// logged and swallowed, so steps already done before a failure stay applied.
        /// </summary>
        private void ChangeMode()
        {
            try
            {
                CommonLogs.Debug(this, "[ChangeMode] start");
                // The resize thumbs are fetched again on each call and kept in fields. A thumb
                // that is missing stays null and is skipped when it would be enabled or disabled.
                ResizeLeft = I4Framework.Prop.MainWindow.FindName("ResizeLeft") as Thumb;
                ResizeTop = I4Framework.Prop.MainWindow.FindName("ResizeTop") as Thumb;
                ResizeRight = I4Framework.Prop.MainWindow.FindName("ResizeRight") as Thumb;
                ResizeBottom = I4Framework.Prop.MainWindow.FindName("ResizeBottom") as Thumb;
                ResizeTopLeft = I4Framework.Prop.MainWindow.FindName("ResizeTopLeft") as Thumb;
                ResizeTopRight = I4Framework.Prop.MainWindow.FindName("ResizeTopRight") as Thumb;
                ResizeBottomRight = I4Framework.Prop.MainWindow.FindName("ResizeBottomRight") as Thumb;
                ResizeBottomLeft = I4Framework.Prop.MainWindow.FindName("ResizeBottomLeft") as Thumb;

                StackPanel stackPanel_buttons_Related = I4Framework.Prop.MainWindow.FindName("stackPanel_buttons") as StackPanel;
                if (stackPanel_buttons_Related != null)
                {
                    CommonLogs.Debug(this, $"[ChangeMode] MiniMode={MiniMode}");
                    // The mode is written to the permanent key "Master2_MiniMode" only by an
                    // instance that is not a child window.
                    if (!isChildWindow)
                    {
                        I4Framework.Func.SetAppGlobalPermanentData("Master2_MiniMode", MiniMode.ToString());
                    }

                    if (MiniMode == 1)
                    {
                        // Setting Topmost to false and then true makes the property actually
                        // change even when it was already true, which puts the window back above
                        // the others. MainWindow_Deactivated repeats this while compact.
                        System.Windows.Application.Current.MainWindow.Deactivated += MainWindow_Deactivated;
                        System.Windows.Application.Current.MainWindow.Topmost = false;
                        System.Windows.Application.Current.MainWindow.Topmost = true;
                        CommonLogs.Debug(this, $"[ChangeMode] MainWindow.Topmost" + System.Windows.Application.Current.MainWindow.Topmost);

                        // The edge and corner thumbs are disabled so the compact strip cannot be
                        // resized by dragging its borders.
                        if (ResizeLeft != null) ResizeLeft.IsEnabled = false;
                        if (ResizeTop != null) ResizeTop.IsEnabled = false;
                        if (ResizeRight != null) ResizeRight.IsEnabled = false;
                        if (ResizeBottom != null) ResizeBottom.IsEnabled = false;
                        if (ResizeTopLeft != null) ResizeTopLeft.IsEnabled = false;
                        if (ResizeTopRight != null) ResizeTopRight.IsEnabled = false;
                        if (ResizeBottomRight != null) ResizeBottomRight.IsEnabled = false;
                        if (ResizeBottomLeft != null) ResizeBottomLeft.IsEnabled = false;

                        // A maximized window is first given the stored normal size and set to
                        // Normal, so the compact size set further down applies to a normal window.
                        if (System.Windows.Application.Current.MainWindow.WindowState == System.Windows.WindowState.Maximized)
                        {
                            System.Windows.Application.Current.MainWindow.Height = I4Framework.Prop.WindowNormalHeight;
                            System.Windows.Application.Current.MainWindow.Width = I4Framework.Prop.WindowNormalWidth;
                            System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Normal;
                        }

                        // Double-click-to-maximize is turned off while compact and turned back on
                        // in the full-layout branch.
                        I4Framework.Prop.IsDoubleClickToMaximize = false;

                        // The panel is centred, sized to MiniMode_Height, and given a negative top
                        // margin. The logo, title and caption buttons below get the same treatment
                        // so they fit the thin strip. The full-layout branch restores Top
                        // alignment and the original margins.
                        stackPanel_buttons_Related.VerticalAlignment = VerticalAlignment.Center;
                        stackPanel_buttons_Related.MinHeight = MiniMode_Height;
                        stackPanel_buttons_Related.Margin = new Thickness(0, -4, 0, 0);
                        Image img_logo = I4Framework.Prop.MainWindow.FindName("img_logo") as Image;
                        if (img_logo != null)
                        {
                            img_logo.Margin = new Thickness(3, -3, 2, 2);
                        }
                        Label I4F_MainWindowTitle = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label;
                        if (I4F_MainWindowTitle != null)
                        {
                            I4F_MainWindowTitle.Margin = new Thickness(5, -4, 0, 0);
                        }
                        Button btn_I4F_MainWindowMinimize = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMinimize") as Button;
                        if (btn_I4F_MainWindowMinimize != null)
                        {
                            btn_I4F_MainWindowMinimize.VerticalAlignment = VerticalAlignment.Center;
                        }
                        Button btn_I4F_MainWindowMaximize = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMaximize") as Button;
                        if (btn_I4F_MainWindowMaximize != null)
                        {
                            // "Master2_MiniModeSwitch" defaults to "1". When it is on, the
                            // maximize button also gets I4F_MainWindowMaximize_Click, which leaves
                            // compact mode. When it is off, the button is hidden.
                            if (I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniModeSwitch", "1") == "1")
                            {
                                btn_I4F_MainWindowMaximize.VerticalAlignment = VerticalAlignment.Center;
                                btn_I4F_MainWindowMaximize.Click += I4F_MainWindowMaximize_Click;
                            }
                            else
                            {
                                btn_I4F_MainWindowMaximize.Visibility = Visibility.Collapsed;
                            }
                        }
                        Button btn_I4F_MainWindowClose = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowClose") as Button;
                        if (btn_I4F_MainWindowClose != null)
                        {
                            btn_I4F_MainWindowClose.VerticalAlignment = VerticalAlignment.Center;
                        }
                        Button btn_I4F_MiniMode = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMiniMode") as Button;
                        if (btn_I4F_MiniMode != null)
                        {
                            // The mini-mode button is hidden either way, because the window is
                            // already compact. With the switch on, its handler is also detached,
                            // and the full-layout branch attaches it again.
                            if (I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniModeSwitch", "1") == "1")
                            {
                                btn_I4F_MiniMode.Visibility = Visibility.Collapsed;
                                btn_I4F_MiniMode.Click -= I4F_MainWindowMiniMode_Click;
                            }
                            else
                            {
                                btn_I4F_MiniMode.Visibility = Visibility.Collapsed;
                            }
                        }

                        // MiniModeMenu.self is a static instance. It is created on the first
                        // compact entry, inserted first in the title bar panel, and wired to this
                        // control's handlers. Later entries only make it visible again, so the
                        // handlers are attached once. The risk, chasing and account-group entries
                        // are wired only when their permanent flags are "1", and collapsed
                        // otherwise. Those flags default to "1", "0" and "1".
                        if (MiniModeMenu.self == null)
                        {
                            MiniModeMenu.self = new MiniModeMenu();
                            MiniModeMenu.self.DataContext = viewModel;
                            stackPanel_buttons_Related.Children.Insert(0, MiniModeMenu.self);

                            MiniModeMenu.self.btn_message.Click += btn_message_Click;
                            MiniModeMenu.self.btn_lockScreen.Click += Btn_lockScreen_Click;

                            MiniModeMenu.self.menuItem_openFile.Click += MenuItem_Click;
                            MiniModeMenu.self.menuItem_newPage.Click += this.MenuItem_Click;
                            MiniModeMenu.self.btn_account.Click += TradeConn_Click;
                            MiniModeMenu.self.menuItem_GeneralSetting.Click += this.GeneralSetting_Click;
                            MiniModeMenu.self.menuItem_TradePreferenceSetting.Click += this.TradePreference_Click;
                            MiniModeMenu.self.menuItem_MarketConvertSetting.Click += MarketConvert_Click;
                            MiniModeMenu.self.menuItem_SliceSetting.Click += SliceSetting_Click;
                            if (I4Framework.Func.GetAppGlobalPermanentData("EnableRiskSetting", "1") == "1")
                            {
                                MiniModeMenu.self.menuItem_RiskSetting.Click += RiskSetting_Click;
                            }
                            else
                            {
                                MiniModeMenu.self.menuItem_RiskSetting.Visibility = Visibility.Collapsed;
                            }
                            MiniModeMenu.self.menuItem_GreeksSetting.Click += GreeksSetting_Click;
                            if (I4Framework.Func.GetAppGlobalPermanentData("EnableChasingSetting", "0") == "1")
                            {
                                MiniModeMenu.self.menuItem_ChasingSetting.Click += ChasingSetting_Click;
                            }
                            else
                            {
                                MiniModeMenu.self.menuItem_ChasingSetting.Visibility = Visibility.Collapsed;
                            }
                            MiniModeMenu.self.menuItem_SystemSetting.Click += SystemSetting_Click;

                            MiniModeMenu.self.btn_help.Click += btn_help_Click;
                            MiniModeMenu.self.btn_rtd.Click += btn_rtd_Click;
                            MiniModeMenu.self.border_light.MouseLeftButtonUp += QuoteConn_Click;
                            if (I4Framework.Func.GetAppGlobalPermanentData("EnableTradeAccountGroup", "1") == "1")
                            {
                                MiniModeMenu.self.btn_trageGroup.Click += GroupAcc_Click;
                            }
                            else
                            {
                                MiniModeMenu.self.btn_trageGroup.Visibility = Visibility.Collapsed;
                            }

                            MiniModeMenu.self.menu_newPage.Opened += Menu_newPage_Opened;
                            MiniModeMenu.self.menuItem_restoreDefaultPage.Click += MenuItem_restoreDefaultPage_Click_from_MiniMode;
                        }
                        else
                        {
                            MiniModeMenu.self.Visibility = Visibility.Visible;
                        }
                        // The Greeks entry in the mini menu follows the visibility of the
                        // full-layout Greeks item, but only to become visible.
                        if (this.item_greeksSetting != null && this.item_greeksSetting.Visibility == Visibility.Visible) MiniModeMenu.self.menuItem_GreeksSetting.Visibility = Visibility.Visible;

                        if (widgets != null)
                        {
                            // The items are copied to a list first because the source collection
                            // changes inside the loop. Each item is removed before it is added,
                            // since a WPF element can have only one logical parent.
                            foreach (var item in widgets.Items.Cast<object>().ToList())
                            {
                                widgets.Items.Remove(item);
                                MiniModeMenu.self.btn_widget.ContextMenu.Items.Add(item);
                            }
                        }

                        // The window's size and position are saved into fields before shrinking.
                        // The full-layout branch reads these fields to restore MinHeight, Height
                        // and Width and to pick the screen.
                        MainWindow_MinHeight = System.Windows.Application.Current.MainWindow.MinHeight;
                        MainWindow_Height = System.Windows.Application.Current.MainWindow.Height;
                        MainWindow_Width = System.Windows.Application.Current.MainWindow.Width;
                        MainWindow_Top = System.Windows.Application.Current.MainWindow.Top;
                        MainWindow_Left = System.Windows.Application.Current.MainWindow.Left;

                        PART_MdiContainer.Visibility = Visibility.Collapsed;
                        // MinHeight is lowered before Height so that the smaller height is not
                        // clamped to the old minimum.
                        System.Windows.Application.Current.MainWindow.MinHeight = MiniMode_Height;
                        System.Windows.Application.Current.MainWindow.Height = MiniMode_Height;
                        System.Windows.Application.Current.MainWindow.Top = 0;
                        System.Windows.Application.Current.MainWindow.Width = MiniMode_Width;

                        // Detaching before attaching keeps exactly one MouseMove subscription even
                        // across repeated compact entries.
                        System.Windows.Application.Current.MainWindow.MouseMove -= MainWindow_MouseMove;
                        System.Windows.Application.Current.MainWindow.MouseMove += MainWindow_MouseMove;

                        // Finds the first screen whose working area contains the saved left edge,
                        // bounds inclusive, and centres the strip horizontally on it, leaving Top
                        // at 0. For example, a working area from 1920 to 3840 with MiniMode_Width
                        // 800 gives Left = 1920 + 960 - 400 = 2480. If no screen matches, Left is
                        // left unchanged.
                        int count = System.Windows.Forms.Screen.AllScreens.Length;
                        for (int i = 0; i < count; i++)
                        {
                            System.Drawing.Rectangle workingRectangle = System.Windows.Forms.Screen.AllScreens[i].WorkingArea;
                            if(workingRectangle.Left <= MainWindow_Left && MainWindow_Left <= workingRectangle.Right)
                            {
                                System.Windows.Application.Current.MainWindow.Left = workingRectangle.Left + (workingRectangle.Right - workingRectangle.Left) / 2 - (MiniMode_Width / 2);
                                break;
                            }
                        }

                        // A one-element tuple holding 1 is published on SilentModePlatform to
                        // announce the compact mode; the full-layout branch publishes 0. After
                        // that, every MDI child's tab selection is cleared.
                        object obj = Tuple.Create(1);
                        SilentModePlatform.Publish(obj);
                        MinimizeAllWidget();
                    }
                    else
                    {
                        // Undoes the compact setup: the Deactivated handler is removed, Topmost is
                        // cleared, the thumbs are re-enabled and double-click-to-maximize is
                        // turned back on.
                        System.Windows.Application.Current.MainWindow.Deactivated -= MainWindow_Deactivated;
                        System.Windows.Application.Current.MainWindow.Topmost = false;
                        CommonLogs.Debug(this, $"[ChangeMode] MainWindow.Topmost" + System.Windows.Application.Current.MainWindow.Topmost);

                        if (ResizeLeft != null) ResizeLeft.IsEnabled = true;
                        if (ResizeTop != null) ResizeTop.IsEnabled = true;
                        if (ResizeRight != null) ResizeRight.IsEnabled = true;
                        if (ResizeBottom != null) ResizeBottom.IsEnabled = true;
                        if (ResizeTopLeft != null) ResizeTopLeft.IsEnabled = true;
                        if (ResizeTopRight != null) ResizeTopRight.IsEnabled = true;
                        if (ResizeBottomRight != null) ResizeBottomRight.IsEnabled = true;
                        if (ResizeBottomLeft != null) ResizeBottomLeft.IsEnabled = true;

                        I4Framework.Prop.IsDoubleClickToMaximize = true;

                        stackPanel_buttons_Related.VerticalAlignment = VerticalAlignment.Top;
                        // The full layout goes back to a fixed minimum panel height of 35 and a
                        // zero margin.
                        stackPanel_buttons_Related.MinHeight = 35;
                        stackPanel_buttons_Related.Margin = new Thickness(0, 0, 0, 0);
                        Image img_logo = I4Framework.Prop.MainWindow.FindName("img_logo") as Image;
                        if (img_logo != null)
                        {
                            img_logo.Margin = new Thickness(3, 0, 2, 2);
                        }
                        Label I4F_MainWindowTitle = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label;
                        if (I4F_MainWindowTitle != null)
                        {
                            I4F_MainWindowTitle.Margin = new Thickness(5, -3, 0, 0);
                        }
                        Button btn_I4F_MainWindowMinimize = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMinimize") as Button;
                        if (btn_I4F_MainWindowMinimize != null)
                        {
                            btn_I4F_MainWindowMinimize.VerticalAlignment = VerticalAlignment.Top;
                        }
                        Button btn_I4F_MainWindowMaximize = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMaximize") as Button;
                        if (btn_I4F_MainWindowMaximize != null)
                        {
                            btn_I4F_MainWindowMaximize.VerticalAlignment = VerticalAlignment.Top;
                            // Detaching the compact-mode handler lets the maximize button act only
                            // as a plain maximize again.
                            btn_I4F_MainWindowMaximize.Click -= I4F_MainWindowMaximize_Click;
                        }
                        Button btn_I4F_MainWindowClose = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowClose") as Button;
                        if (btn_I4F_MainWindowClose != null)
                        {
                            btn_I4F_MainWindowClose.VerticalAlignment = VerticalAlignment.Top;
                        }
                        Button btn_I4F_MiniMode = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowMiniMode") as Button;
                        if (btn_I4F_MiniMode != null)
                        {
                            // With the switch on, the mini-mode button comes back and its click
                            // handler is attached again, matching the detach in the compact
                            // branch.
                            if (I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniModeSwitch", "1") == "1")
                            {
                                btn_I4F_MiniMode.Visibility = Visibility.Visible;
                                btn_I4F_MiniMode.Click += I4F_MainWindowMiniMode_Click;
                            }
                            else
                            {
                                btn_I4F_MiniMode.Visibility = Visibility.Collapsed;
                            }
                        }

                        if (widgets != null)
                        {
                            // The widget items are moved back from the mini context menu to
                            // widgets in the same remove-then-add order. This happens only when
                            // widgets exists.
                            foreach (var item in MiniModeMenu.self.btn_widget.ContextMenu.Items.Cast<object>().ToList())
                            {
                                MiniModeMenu.self.btn_widget.ContextMenu.Items.Remove(item);
                                widgets.Items.Add(item);
                            }
                        }

                        if (MiniModeMenu.self != null)
                        {
                            MiniModeMenu.self.Visibility = Visibility.Collapsed;
                        }

                        // SizeToContent is set to Manual so the width and height assigned below
                        // are kept rather than recomputed from the content.
                        System.Windows.Application.Current.MainWindow.SizeToContent = SizeToContent.Manual;
                        PART_MdiContainer.Visibility = Visibility.Visible;
                        // MinHeight, Height and Width come from the fields saved on the last
                        // compact entry.
                        System.Windows.Application.Current.MainWindow.MinHeight = MainWindow_MinHeight;
                        System.Windows.Application.Current.MainWindow.Height = MainWindow_Height;
                        System.Windows.Application.Current.MainWindow.Width = MainWindow_Width;
                        System.Windows.Application.Current.MainWindow.Top = 0;
                        // Centres the window on both axes of the first screen whose working area
                        // contains the saved left edge. For example, an area with Top 0 and Bottom
                        // 1040 and a Height of 800 gives Top = 0 + 520 - 400 = 120. If no screen
                        // matches, Top stays 0 and Left is unchanged.
                        int count = System.Windows.Forms.Screen.AllScreens.Length;
                        for (int i = 0; i < count; i++)
                        {
                            System.Drawing.Rectangle workingRectangle = System.Windows.Forms.Screen.AllScreens[i].WorkingArea;
                            if (workingRectangle.Left <= MainWindow_Left && MainWindow_Left <= workingRectangle.Right)
                            {
                                System.Windows.Application.Current.MainWindow.Top = workingRectangle.Top + (workingRectangle.Bottom - workingRectangle.Top) / 2 - System.Windows.Application.Current.MainWindow.Height/2;
                                System.Windows.Application.Current.MainWindow.Left = workingRectangle.Left + (workingRectangle.Right - workingRectangle.Left) / 2 - System.Windows.Application.Current.MainWindow.Width / 2;
                                break;
                            }
                        }

                        // The top-edge pinning is removed, so the window can be moved freely
                        // again.
                        System.Windows.Application.Current.MainWindow.MouseMove -= MainWindow_MouseMove;

                        // Announces the full layout with 0, then brings the saved tab selections
                        // back.
                        object obj = Tuple.Create(0);
                        SilentModePlatform.Publish(obj);
                        RestoreAllWidget();
                    }
                }
                else
                {
                    CommonLogs.Debug(this, "[ChangeMode] stackPanel_buttons is null");
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Refreshes the recent-page list each time the mini-mode new-page menu opens.
        /// </summary>
        private void Menu_newPage_Opened(object sender, RoutedEventArgs e)
        {
            GetRecent();
        }

        /// <summary>
        /// For each MDI child that has a tab control, records the selected index in
        /// dict_MdiChild_SelectedIndex and then sets it to -1 so no tab is selected. A later call
        /// overwrites the stored index for the same child. Any exception stops the loop and is
        /// logged.
        /// </summary>
        private void MinimizeAllWidget()
        {
            try
            {
                foreach (MdiChild c in PART_MdiContainer.Children)
                {
                    if (c.PART_TabControl != null)
                    {
                        dict_MdiChild_SelectedIndex[c] = c.PART_TabControl.SelectedIndex;
                        c.PART_TabControl.SelectedIndex = -1;
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Children in the Minimized state are skipped. Any other child gets its stored index back,
        /// or 0 when none was stored, for example a child opened while compact: a stored 2 becomes
        /// 2 and a new child becomes 0. Stored entries are kept after the restore.
        /// </summary>
        private void RestoreAllWidget()
        {
            try
            {
                foreach (MdiChild c in PART_MdiContainer.Children)
                {
                    if (c.WindowState != WindowState.Minimized)
                    {
                        if (dict_MdiChild_SelectedIndex.ContainsKey(c))
                        {
                            c.PART_TabControl.SelectedIndex = dict_MdiChild_SelectedIndex[c];
                        }
                        else
                        {
                            c.PART_TabControl.SelectedIndex = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Attached to the title-bar mini-mode button. Unlike the toggle button, it always switches
        /// to compact.
        /// </summary>
        private void I4F_MainWindowMiniMode_Click(object sender, RoutedEventArgs e)
        {
            MiniMode = 1;
            ChangeMode();
        }

        /// <summary>
        /// Acts only while compact. It leaves compact mode, marks the click handled so it does not
        /// route further, and then forces WindowState to Normal.
        /// </summary>
        private void I4F_MainWindowMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (MiniMode == 1)
            {
                MiniMode = 0;
                ChangeMode();
                e.Handled = true;
                System.Windows.Application.Current.MainWindow.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// While compact, each loss of activation reasserts Topmost by toggling it, which keeps the
        /// strip above the window that took focus. Outside compact mode it does nothing.
        /// </summary>
        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            if (MiniMode == 1)
            {
                System.Windows.Application.Current.MainWindow.Topmost = false;
                System.Windows.Application.Current.MainWindow.Topmost = true;
            }
        }

        /// <summary>
        /// Collects the bare file names under AppRootPath + "Pages" and deletes the files with the
        /// same names under AppRootPath + "WorkSpace". Only top-level files are read, and the paths
        /// are joined by concatenation, so AppRootPath must end with a separator. For example, if
        /// Pages has a.xml and WorkSpace has a.xml and b.xml, only WorkSpace\a.xml is deleted. If
        /// Pages is missing or empty, nothing is deleted. An exception stops the remaining
        /// deletions and is logged.
        /// </summary>
        private void MenuItem_restoreDefaultPage_Click_from_MiniMode(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> pageList = new List<string>();
                string WorkSpaceFromPath = I4Framework.Prop.AppRootPath + "Pages";
                if (System.IO.Directory.Exists(WorkSpaceFromPath))
                {
                    string[] fileEntries = Directory.GetFiles(WorkSpaceFromPath);
                    if (fileEntries.Length > 0)
                    {
                        foreach (string filename in fileEntries)
                        {
                            FileInfo info = new FileInfo(filename);
                            pageList.Add(info.Name);
                        }
                    }
                }
                if (pageList.Count > 0)
                {
                    string path = I4Framework.Prop.AppRootPath + "WorkSpace";

                    if (System.IO.Directory.Exists(path))
                    {
                        string[] fileEntries = Directory.GetFiles(path);
                        if (fileEntries.Length > 0)
                        {
                            foreach (string filename in fileEntries)
                            {
                                FileInfo info = new FileInfo(filename);
                                if (pageList.Contains(info.Name))
                                {
                                    File.Delete(filename);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        private void Btn_lockScreen_Click(object sender, RoutedEventArgs e)
        {           

        }

        /// <summary>
        /// Subscribed only while compact. Every mouse move over the window sets Top back to 0, so
        /// the strip stays pinned to the top edge of the screen.
        /// </summary>
        private void MainWindow_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                System.Windows.Point p = this.PointToScreen(e.GetPosition(this));
                I4Framework.Prop.MainWindow.Top = 0;
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }
    }
}
