/*
 * Floating compact bar that stands in for the full main window. It shows status lights, server or
 * local time, the login id, an app-count badge and a hover popup that mirrors the apps listed in
 * AppManagement2. Its context menu mostly forwards clicks to MainContent's own menu handlers. The
 * constructor must build the context menu before ImportLayouts fills its work-space submenu from
 * AppLayout_* files. Hovering the left border opens the popup, and a 500 ms one-shot timer
 * together with the keepOpen flag closes it only once the pointer has left both the border and the
 * popup; a double click or "Change Panel" brings the full window back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Window = System.Windows.Window;
using Point = System.Drawing.Point;
using I4Framework;
using System.Windows.Input;
using System.Windows.Media;
using WebModules;
using System.Threading;
using System.Linq;
using TCoreAPI;

namespace APPManager
{
    /// <summary>
    /// FloatingModeUserControl.xaml 的互動邏輯
    /// </summary>
    public partial class FloatingModeUserControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Last constructed instance, assigned in the constructor; constructing another instance
        /// replaces it.
        /// </summary>
        public static FloatingModeUserControl self = null;
        /// <summary>
        /// Static, so every instance shares it; it is bound as the DataContext of border_right.
        /// </summary>
        public static FloatingModeData floatingModeData = new FloatingModeData();
        /// <summary>
        /// These three stay null unless EnableLayout was "1" when CreateContentMenu ran;
        /// ImportLayouts checks menu_layout for null before touching any of them.
        /// </summary>
        private System.Windows.Controls.MenuItem menu_layout;
        private System.Windows.Controls.MenuItem menu_layout_setting;
        private System.Windows.Controls.Separator separator_layout;
        /// <summary>
        /// One-shot timer created by StartTimer to close the popup after the pointer leaves; null
        /// whenever no close is pending.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer hideTimer;
        /// <summary>
        /// True while the pointer is over the left border or the popup; the timer tick closes the
        /// popup only when this is false.
        /// </summary>
        private bool keepOpen = false;

        public FloatingModeUserControl()
        {
            InitializeComponent();
            self = this;
            MouseLeftButtonDown += FloatingModeUserControl_MouseLeftButtonDown;
            Loaded += FloatingModeUserControl_Loaded;
            // Bindings: the right border reads the shared floatingModeData, both status lights
            // share StatusBar's light data, and both time texts share one time object, so
            // switching between them needs no rebinding.
            this.border_right.DataContext = floatingModeData;

            // The menu must exist before ImportLayouts runs below, because ImportLayouts returns
            // early while menu_layout is still null.
            this.border_left.ContextMenu = CreateContentMenu();
            border_light.DataContext = StatusBar.statusLightData;
            border_light2.DataContext = StatusBar.statusLightData;


            text_serverTime.DataContext = MainContent.serverTimeData;
            text_localTime.DataContext = MainContent.serverTimeData;
            ImportLayouts();

            // The popup is anchored under the left border, offset 2 pixels on each axis; its
            // MouseDown handler marks presses as handled.
            floatingTip1.MouseDown += FloatingTip1_MouseDown;
            floatingTip1.PlacementTarget = border_left;
            floatingTip1.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            floatingTip1.VerticalOffset = 2;
            floatingTip1.HorizontalOffset = 2;

            // Subscribes to the "UpdateAppCountText" message group, which OnFrameworkMessageEx
            // turns into the count badge.
            Func.RegisterMessage(this, "UpdateAppCountText");




            // The dark theme replaces the default colors with fixed hex brushes, the DataGridBG
            // resource and the AppStoreImageStyle1 style. It runs after CreateContentMenu so that
            // the context menu background can be changed too.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.border_left.Background = new BrushConverter().ConvertFromString("#2D2D30") as SolidColorBrush;
                this.border_right.Background = (Func.GetResource("DataGridBG") as SolidColorBrush);

                this.floatingBorder.Background = new BrushConverter().ConvertFromString("#2D2D30") as SolidColorBrush;
                this.floatingBorder.BorderBrush = new BrushConverter().ConvertFromString("#474747") as SolidColorBrush;

                this.line.Stroke = new BrushConverter().ConvertFromString("#3F3F46") as SolidColorBrush;
                this.line2.Stroke = new BrushConverter().ConvertFromString("#3F3F46") as SolidColorBrush;
                this.line3.Stroke = new BrushConverter().ConvertFromString("#3F3F46") as SolidColorBrush;
                this.image_appstore.Style = this.Resources["AppStoreImageStyle1"] as Style;
                this.border_left.ContextMenu.Background = new BrushConverter().ConvertFromString("#151515") as SolidColorBrush;
            }
        }

        private void FloatingTip1_MouseDown(object sender, MouseButtonEventArgs e)
        {///不知為什麼在 WIN8或WIN10 上，在最上層的彈窗中，點了沒反應的滾輪 會讓下層的 DataGrid 產生變化，這個 Handled=true 防止穿透操作
            e.Handled = true;
        }

        private void FloatingModeUserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Builds the left border's context menu. Each item carries a string Tag that Subitem_Click
        /// switches on, and every item subscribes that same handler, including parents that only
        /// hold submenus. Optional entries depend on global permanent flags that are read once
        /// here, so changing a flag later does not alter a menu that already exists.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            //建Context Menu
            ContextMenu cmTemp = new ContextMenu();
            cmTemp.Background = new BrushConverter().ConvertFromString("#E3E2E0") as SolidColorBrush;
            try
            {
                // Flag defaults: EnableLayout and EnableAdjustedPriceSetting are off ("0") unless
                // set, and the other four are on ("1"). Only the exact string "1" adds an entry.
                string EnableLayout = Func.GetAppGlobalPermanentData("EnableLayout", "0");
                string InvestGroupSetting = Func.GetAppGlobalPermanentData("InvestGroupSetting", "1");
                string EnableSlicedSetting = Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1");
                string EnableRiskSetting = Func.GetAppGlobalPermanentData("EnableRiskSetting", "1");
                string EnableAdjustedPriceSetting = Func.GetAppGlobalPermanentData("EnableAdjustedPriceSetting", "0");
                string EnableTradePreference = Func.GetAppGlobalPermanentData("EnableTradePreference", "1");
                MenuItem mt = new MenuItem();
                mt.Header = Func.GetResource("FloatingModeUserControl.k10", "Change Panel").ToString();
                // Tag "1" restores the full-size main window.
                mt.Tag = "1";
                mt.FontSize = 14d;
                mt.Click += Subitem_Click;
                cmTemp.Items.Add(mt);
                // Add Separator
                cmTemp.Items.Add(new Separator());

                mt = new MenuItem();
                mt.Header = Func.GetResource("AllSettingWindow.k01", "Setting").ToString();
                // Tag "2" has no case in Subitem_Click, so this parent only opens its submenu.
                mt.Tag = "2";
                mt.FontSize = 14d;
                mt.Click += Subitem_Click;
                Image iconMenu;
                iconMenu = new Image();
                iconMenu.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/systemtray_setting.png", System.Drawing.Imaging.ImageFormat.Png, true);
                iconMenu.Height = 18;
                iconMenu.Width = 18;

                mt.Icon = iconMenu;
                cmTemp.Items.Add(mt);

                // The connection and group entries are added unconditionally; the flag-controlled
                // entries follow after a separator.
                MenuItem mtChildren = new MenuItem();
                mtChildren.Header = Func.GetResource("APPM.k3202.01", "Trade Connections").ToString();
                mtChildren.Tag = "25";
                mtChildren.FontSize = 14d;
                mtChildren.Click += Subitem_Click;
                mt.Items.Add(mtChildren);
                mtChildren = new MenuItem();
                mtChildren.Header = Func.GetResource("APPM.k3202.02", "Trade Group").ToString();
                mtChildren.Tag = "26";
                mtChildren.FontSize = 14d;
                mtChildren.Click += Subitem_Click;
                mt.Items.Add(mtChildren);
                mtChildren = new MenuItem();
                mtChildren.Header = Func.GetResource("APPM.k3202.11", "Quote Connections").ToString();
                mtChildren.Tag = "27";
                mtChildren.FontSize = 14d;
                mtChildren.Click += Subitem_Click;
                mt.Items.Add(mtChildren);
                mt.Items.Add(new Separator());

                if (EnableRiskSetting == "1")
                {
                    mtChildren = new MenuItem();
                    mtChildren.Header = Func.GetResource("APPM.k3202.14", "Risk Setting").ToString();
                    mtChildren.Tag = "21";
                    mtChildren.FontSize = 14d;
                    mtChildren.Click += Subitem_Click;
                    mt.Items.Add(mtChildren);
                }
                if (EnableSlicedSetting == "1")
                {
                    mtChildren = new MenuItem();
                    mtChildren.Header = Func.GetResource("APPM.k3202.16", "Sliced Setting").ToString();
                    mtChildren.Tag = "22";
                    mtChildren.FontSize = 14d;
                    mtChildren.Click += Subitem_Click;
                    mt.Items.Add(mtChildren);
                }
                if (InvestGroupSetting == "1")
                {
                    mtChildren = new MenuItem();
                    mtChildren.Header = Func.GetResource("APPM.k3202.17", "Sliced Setting").ToString();
                    mtChildren.Tag = "23";
                    mtChildren.FontSize = 14d;
                    mtChildren.Click += Subitem_Click;
                    mt.Items.Add(mtChildren);
                }
                if (EnableTradePreference == "1")
                {
                    mtChildren = new MenuItem();
                    mtChildren.Header = Func.GetResource("APPM.k3202.18", "Trade Preference").ToString();
                    mtChildren.Tag = "24";
                    mtChildren.FontSize = 14d;
                    mtChildren.Click += Subitem_Click;
                    mt.Items.Add(mtChildren);
                }
                if (EnableAdjustedPriceSetting == "1")
                {
                    mtChildren = new MenuItem();
                    mtChildren.Header = Func.GetResource("APPM.k3202.19", "Adjusted Price Setting").ToString();
                    mtChildren.Tag = "28";
                    mtChildren.FontSize = 14d;
                    mtChildren.Click += Subitem_Click;
                    mt.Items.Add(mtChildren);
                }
                // MC entries appear for the MCTrader version type or when the MC permission is
                // held. Within them, MC go also needs its own flag, while Alert Topic and Change
                // Hot are added unconditionally.
                if ((Common.version_type == Common.VersionType.MCTrader) | (Common.hasMCPermission == true))
                {

                    mt.Items.Add(new Separator());
                    if (Func.GetAppGlobalPermanentData("EnableMCgoSetting", "0") == "1")
                    {
                        mtChildren = new MenuItem();
                        mtChildren.Header = Func.GetResource("APPM.k3202.15", "MC go Setting").ToString();
                        mtChildren.Tag = "29";
                        mtChildren.FontSize = 14d;
                        mtChildren.Click += Subitem_Click;
                        mt.Items.Add(mtChildren);
                    }

                    mtChildren = new MenuItem();
                    mtChildren.Header = Func.GetResource("APPM.k3202.12", "MC Alert Topic").ToString();
                    mtChildren.Tag = "30";
                    mtChildren.FontSize = 14d;
                    mtChildren.Click += Subitem_Click;
                    mt.Items.Add(mtChildren);
                    mtChildren = new MenuItem();
                    mtChildren.Header = Func.GetResource("APPM.k3202.13", "MC Change Hot").ToString();
                    mtChildren.Tag = "31";
                    mtChildren.FontSize = 14d;
                    mtChildren.Click += Subitem_Click;
                    mt.Items.Add(mtChildren);
                }

                mt = new MenuItem();
                mt.Header = Func.GetResource("APPM.k3209", "System Setting").ToString();
                mt.Tag = "9";
                mt.FontSize = 14d;
                mt.Click += Subitem_Click;
                cmTemp.Items.Add(mt);

                // 工作空間讀取
                if (EnableLayout == "1")
                {
                    // The work-space submenu starts as [separator_layout, menu_layout_setting].
                    // ImportLayouts inserts layout items above these two and relies on them
                    // staying last.
                    menu_layout = new System.Windows.Controls.MenuItem();
                    menu_layout.Header = Func.GetResource("APPM.k3208", "Work Space").ToString();
                    // Tag "3" has no case in Subitem_Click, so clicking this parent does nothing
                    // by itself.
                    menu_layout.Tag = "3";
                    menu_layout.FontSize = 14d;
                    menu_layout.Click += Subitem_Click;
                    cmTemp.Items.Add(menu_layout);

                    // ImportLayouts hides this separator and shows it again only when at least one
                    // layout item was added.
                    separator_layout = new System.Windows.Controls.Separator();
                    menu_layout.Items.Add(separator_layout);

                    // 建 工作空間 => 工作空間設定(X)
                    menu_layout_setting = new System.Windows.Controls.MenuItem();
                    menu_layout_setting.Header = Func.GetResource("APPM.k3208.01", "Work Space Setting").ToString();
                    menu_layout_setting.Tag = "layout_setting";
                    menu_layout_setting.FontSize = 14d;
                    menu_layout_setting.Click += Subitem_Click;
                    menu_layout.Items.Add(menu_layout_setting);
                }


                cmTemp.Items.Add(new Separator());

                // APP Store(D)
                mt = new MenuItem();
                mt.Header = Func.GetResource("APPM.k3203.01", "APP Store").ToString();
                mt.Tag = "4";
                mt.FontSize = 14d;
                mt.Click += Subitem_Click;
                iconMenu = new Image();
                iconMenu.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/systemtray_apps.png", System.Drawing.Imaging.ImageFormat.Png, true);
                iconMenu.Height = 18;
                iconMenu.Width = 18;
                mt.Icon = iconMenu;
                cmTemp.Items.Add(mt);

                // 說明(C)
                mt = new MenuItem();
                mt.Header = Func.GetResource("APPM.k3204", "Help").ToString();
                mt.Tag = "5";
                mt.FontSize = 14d;
                mt.Click += Subitem_Click;
                cmTemp.Items.Add(mt);

                // Add Separator
                cmTemp.Items.Add(new Separator());

                // 一鍵退出(E)
                mt = new MenuItem();
                mt.Header = Func.GetResource("APPM.k3201.07", "Close All APPs").ToString();
                mt.Tag = "6";
                mt.FontSize = 14d;
                mt.Click += Subitem_Click;
                cmTemp.Items.Add(mt);

                // 登出(G)
                mt = new MenuItem();
                mt.Header = Func.GetResource("APPM.k3201.06", "Log out").ToString();
                mt.Tag = "7";
                mt.FontSize = 14d;
                mt.Click += Subitem_Click;
                iconMenu = new Image();
                iconMenu.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/systemtray_account.png", System.Drawing.Imaging.ImageFormat.Png, true);
                iconMenu.Height = 18;
                iconMenu.Width = 18;

                mt.Icon = iconMenu;
                cmTemp.Items.Add(mt);

                // 結束(X)
                mt = new MenuItem();
                mt.Header = Func.GetResource("APPM.k3201.08", "Close System").ToString();
                mt.Tag = "8";
                mt.FontSize = 14d;
                mt.Click += Subitem_Click;
                iconMenu = new Image();
                iconMenu.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/systemtray_exit.png", System.Drawing.Imaging.ImageFormat.Png, true);
                iconMenu.Height = 18;
                iconMenu.Width = 18;

                mt.Icon = iconMenu;
                cmTemp.Items.Add(mt);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // If an exception was thrown, it has been logged and the menu is returned anyway,
            // possibly with fewer items.
            return cmTemp;
        }
        /// <summary>
        /// Routes a menu click by the sender's Tag. Most cases call MainContent.self.menu_Click
        /// with the matching main-menu item and null event args, so the floating menu reuses the
        /// main window's handlers. MenuItem.Click bubbles, so a submenu click also reaches the
        /// parent item's subscription with the parent as sender; tags "2" and "3" have no case, so
        /// that second call does nothing.
        /// </summary>
        private void Subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Controls.MenuItem mt = sender as System.Windows.Controls.MenuItem;
                // Tags are compared as whole strings, so "2" and "21" are separate cases.
                switch (mt.Tag.ToString())
                {
                    case "1":
                        RestoreToFullSize();
                        break;
                    case "21":
                        MainContent.self.menu_Click(MainContent.self.menuItem_risk_setting, null);
                        break;
                    case "22":
                        MainContent.self.menu_Click(MainContent.self.menu_sliced, null);
                        break;
                    case "23":
                        MainContent.self.menu_Click(MainContent.self.menuItem_invest_setting, null);
                        break;
                    case "24":
                        MainContent.self.menu_Click(MainContent.self.menuItem_trade_preference, null);
                        break;
                    case "25":
                        MainContent.self.menu_Click(MainContent.self.menu_connections, null);
                        break;
                    case "26":
                        MainContent.self.menu_Click(MainContent.self.menu_account_group, null);
                        break;
                    case "27":
                        MainContent.self.menu_Click(MainContent.self.menu_quote, null);
                        break;
                    case "28":
                        MainContent.self.menu_Click(MainContent.self.menuItem_adjusted_price_setting, null);
                        break;
                    case "29":
                        MainContent.self.menu_Click(MainContent.self.menuItem_mcgo_setting, null);
                        break;
                    case "30":
                        MainContent.self.menu_Click(MainContent.self.menuItem_mc_alertTopic, null);
                        break;
                    case "31":
                        MainContent.self.menu_Click(MainContent.self.menuItem_mc_changeHot, null);
                        break;
                    case "4": // APP商店(D)
                        MainContent.self.menu_Click(MainContent.self.menu_appstore, null);
                        break;
                    case "5":// 說明(C)
                        MainContent.self.menu_Click(MainContent.self.menu_help, null);
                        break;
                    case "6": // 一鍵退出(E)
                        MainContent.self.menu_Click(MainContent.self.menu_killapps, null);
                        break;
                    case "7": // 登出(G)
                        MainContent.self.menu_Click(MainContent.self.menu_logout, null);
                        break;
                    case "8": // 結束(X)
                        MainContent.self.menu_Click(MainContent.self.menu_exit, null);
                        break;
                    case "9":
                        MainContent.self.menu_Click(MainContent.self.menu_systemSetting, null);
                        break;
                    case "layout_setting":
                        MainContent.self.menu_Click(MainContent.self.menu_layout_setting, null);
                        break;
                    // Layout items are created by ImportLayouts and carry the layout name in their
                    // Header.
                    case "layout":
                        System.Windows.Controls.MenuItem mtt = sender as System.Windows.Controls.MenuItem;
                        if (mtt.Header != null)
                        {
                            // The run-as app id is cleared first. The layout is loaded only if
                            // EnableLayout is still "1" at click time.
                            MainContent.run_as_appid = "";
                            Func.SystemLogger(Define.LogStatus.TRACE, this, "清空 run_as_appid 變數");
                            string EnableLayout = Func.GetAppGlobalPermanentData("EnableLayout", "0");
                            string LayoutName = mtt.Header.ToString();
                            if (EnableLayout == "1")
                            {
                                // Running apps are shut down and MainContent's layout bookkeeping
                                // is emptied before the new layout is read, so the new layout
                                // starts from an empty state.
                                MainContent.KillProcess("Apps", false, true);
                                //清空 hash , list 讀取新工作空間
                                MainContent.hash_layout_appid.Clear();
                                MainContent.layout_list_app.Clear();
                                // Loads through the open LayoutSetting instance when there is one,
                                // otherwise through SystemManager.WorkSpace.self.
                                if (LayoutSetting.self == null)
                                {
                                    SystemManager.WorkSpace.self.LoadLayout(LayoutName);
                                }
                                else
                                {
                                    LayoutSetting.self.LoadLayout(LayoutName);
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the layout entries of the Work Space submenu from files in Prop.AppRootPath.
        /// Does nothing when the submenu was never created or when MainWindowPostfix is not "4". It
        /// can be called again, because earlier layout items are removed first.
        /// </summary>
        public void ImportLayouts()
        {
            try
            {
                if (menu_layout == null)
                {
                    return;
                }
                if (MainContent.MainWindowPostfix == "4")
                {
                    // 先清掉舊工作空間以前的項目
                    foreach (var item in menu_layout.Items.Cast<object>().ToList())
                    {
                        System.Windows.Controls.MenuItem mt1 = item as System.Windows.Controls.MenuItem;
                        if (mt1 != null)
                        {
                            if (mt1 != menu_layout_setting)
                            {
                                menu_layout.Items.Remove(mt1);
                            }
                        }
                        System.Windows.Controls.Separator mt2 = item as System.Windows.Controls.Separator;
                        if (mt2 != null)
                        {
                            mt2.Visibility = System.Windows.Visibility.Hidden;
                        }
                    }
                    // 然後依資料夾工作空間檔案對應產生
                    DirectoryInfo d = new DirectoryInfo(Prop.AppRootPath);
                    FileInfo[] Files = d.GetFiles("AppLayout_*");
                    foreach (FileInfo file in Files)
                    {
                        // Strips the 10-character "AppLayout_" prefix and then the last 4
                        // characters. For example, a file named "AppLayout_Day1.xml" gives
                        // "Day1.xml" and then "Day1".
                        string layoutname = file.Name.Substring(10);
                        layoutname = layoutname.Substring(0, layoutname.Length - 4);
                        System.Windows.Controls.MenuItem mtChildren = new System.Windows.Controls.MenuItem();
                        mtChildren.Header = layoutname;
                        mtChildren.Tag = "layout";
                        mtChildren.Click += Subitem_Click;
                        // Inserting at Count - 2 keeps each new item just above separator_layout
                        // and menu_layout_setting. With the two fixed items, the first layout goes
                        // to index 0 and the second to index 1, so the files keep the order
                        // GetFiles returned.
                        menu_layout.Items.Insert(menu_layout.Items.Count - 2, mtChildren);
                    }
                    // More than the two fixed items means at least one layout was added, so the
                    // separator is shown between the layouts and the setting entry.
                    if (menu_layout.Items.Count > 2)
                    {
                        separator_layout.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // MouseDown => 快速鍵變換顯示模式
        private void FloatingModeUserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only a double click restores the window. The popup is closed and keepOpen
                // cleared first, so a pending timer tick has nothing left to do.
                if (e.ClickCount == 2)
                {
                    floatingTip1.IsOpen = false;
                    keepOpen = false;
                    RestoreToFullSize();

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Leaves floating mode. It hides this control, shows the main window's
        /// I4F_MainWindowBorder, sets the window's MinWidth to 425, calls
        /// AppManagement2.self.UpdateAppManagerWidth and reapplies Topmost from the
        /// MainWindowTopmost common property ("1" means on). If that border is not found, nothing
        /// changes.
        /// </summary>
        private void RestoreToFullSize()
        {
            try
            {
                Border border = Prop.MainWindow.FindName("I4F_MainWindowBorder") as Border;
                if (border != null)
                {
                    this.Visibility = Visibility.Hidden;
                    border.Visibility = Visibility.Visible;
                    System.Windows.Application.Current.MainWindow.MinWidth = 425;
                    AppManagement2.self.UpdateAppManagerWidth();
                    if (Func.GetAppCommonProperty("MainWindowTopmost", "0").ToString() == "1")
                    {
                        Application.Current.MainWindow.Topmost = true;
                    }
                    else
                    {
                        Application.Current.MainWindow.Topmost = false;
                    }
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Lets the user drag the whole main window by this grid. DragMove throws
        /// InvalidOperationException if the left button is no longer down, and the catch logs it.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Application.Current.MainWindow.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clicking the visible time switches to the other one, and the handler below switches
        /// back. Both texts read the same DataContext.
        /// </summary>
        private void text_serverTime_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                text_serverTime.Visibility = Visibility.Hidden;
                text_localTime.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void text_localTime_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                text_localTime.Visibility = Visibility.Hidden;
                text_serverTime.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Replaces any pending timer with a fresh 500 ms one-shot timer. Setting IsEnabled starts
        /// it, and the tick stops the timer and drops it after its single run.
        /// </summary>
        private void StartTimer()
        {
            if (hideTimer != null)
            {
                hideTimer.Stop();
                hideTimer = null;
            }
            hideTimer = new System.Windows.Threading.DispatcherTimer();
            hideTimer.Interval = TimeSpan.FromMilliseconds(500);
            hideTimer.IsEnabled = true;
            // The pointer has 500 ms to move from the border onto the popup or back. A MouseMove
            // there sets keepOpen, so this tick leaves the popup open.
            hideTimer.Tick += (object timerSender, EventArgs timerArgs) =>
            {
                if (!keepOpen)
                {
                    floatingTip1.IsOpen = false;
                    keepOpen = false;
                }
                if (hideTimer != null)
                {
                    hideTimer.Stop();
                    hideTimer = null;
                }
            };
        }

        /// <summary>
        /// Leaving the border only schedules the close, which gives the pointer time to reach the
        /// popup below it.
        /// </summary>
        private void border_left_MouseLeave(object sender, MouseEventArgs e)
        {
            keepOpen = false;
            StartTimer();
        }

        private void floatingTip1_LostMouseCapture(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// The app list is rebuilt only while the popup is closed, so moving within the border does
        /// not rebuild it each time. SetAppList queues its work on the dispatcher, so the popup
        /// opens first and is filled just after.
        /// </summary>
        private void border_left_MouseMove(object sender, MouseEventArgs e)
        {
            if (!floatingTip1.IsOpen)
            {
                SetAppList();
            }
            floatingTip1.IsOpen = true;
            keepOpen = true;
        }

        private void floatingTip1_MouseLeave(object sender, MouseEventArgs e)
        {
            keepOpen = false;
            StartTimer();
        }

        /// <summary>
        /// Keeps the popup open if the pointer reaches it before the 500 ms tick.
        /// </summary>
        private void floatingTip1_MouseMove(object sender, MouseEventArgs e)
        {
            keepOpen = true;
        }

        public void ChangeLoginID(string loginid)
        {
            this.text_loginid.Text = loginid;
        }

        /// <summary>
        /// Copies cached by app id and reused on every rebuild. Entries are never removed here, so
        /// an app no longer listed keeps its cached copy.
        /// </summary>
        private Dictionary<string, AppListItemSmall2> dict_appItem = new Dictionary<string, AppListItemSmall2>(); // Key = appid
        /// <summary>
        /// The same caching for MC images, keyed by the source image's Tag string.
        /// </summary>
        private Dictionary<string, Image> dict_appItem_mc = new Dictionary<string, Image>(); // Key = delegateid

        /// <summary>
        /// Mirrors AppManagement2's app panel and MC panel into the popup's stackPanel. A WPF
        /// element can have only one visual parent, so copies are shown and the originals stay in
        /// place. The work is queued with BeginInvoke at Normal priority: it runs later on the UI
        /// thread, and the caller returns at once.
        /// </summary>
        public void SetAppList()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    // Clearing first detaches the cached copies so they can be added again below.
                    // If AppManagement2 is not built yet, the popup stays empty.
                    stackPanel.Children.Clear();
                    if (AppManagement2.self != null)
                    {
                        // ToList takes a snapshot of the source panel's children; children that
                        // are not AppListItemSmall2 are skipped.
                        foreach (var obj in AppManagement2.self.stackPanel.Children.Cast<object>().ToList())
                        {
                            AppListItemSmall2 item = obj as AppListItemSmall2;

                            if (item != null)
                            {
                                AppListItemSmall2 appItemNew = null;
                                if (dict_appItem.ContainsKey(item.appId))
                                {
                                    appItemNew = dict_appItem[item.appId];
                                }
                                if (appItemNew == null)
                                {
                                    appItemNew = new AppListItemSmall2(item.appId, item.appName, item.appNewVersion, item.statusCode, item.cate, item.forceUpdate);
                                    dict_appItem[appItemNew.appId] = appItemNew;
                                }
                                else
                                {
                                    // An existing copy is updated field by field, its tooltip is
                                    // reset to the name and its image is reloaded, instead of
                                    // building a new item.
                                    appItemNew.appName = item.appName;
                                    appItemNew.appNewVersion = item.appNewVersion;
                                    appItemNew.statusCode = item.statusCode;
                                    appItemNew.cate = item.cate;
                                    appItemNew.forceUpdate = item.forceUpdate;
                                    appItemNew.image.ToolTip = appItemNew.appName;
                                    appItemNew.LoadExistImage();
                                }
                                stackPanel.Children.Add(appItemNew);
                            }
                        }

                        // MC entries are added after the app items. Each copy takes its style,
                        // tooltip text, Tag, source and layout values from the original image.
                        foreach (var obj in AppManagement2.self.stackPanel_mc.Children.Cast<object>().ToList())
                        {
                            Image item = obj as Image;
                            if (item != null)
                            {
                                Image itemNew = null;
                                if (dict_appItem_mc.ContainsKey(item.Tag.ToString()))
                                {
                                    itemNew = dict_appItem_mc[item.Tag.ToString()];
                                }
                                if (itemNew == null)
                                {
                                    itemNew = new Image();
                                    dict_appItem_mc[item.Tag.ToString()] = itemNew;
                                }

                                itemNew.Style = Func.GetResource("AppItemImageStyle") as Style;
                                itemNew.ToolTip = item.ToolTip.ToString();
                                itemNew.Tag = item.Tag.ToString();
                                itemNew.VerticalAlignment = VerticalAlignment.Center;
                                itemNew.Margin = new Thickness(5, 0, 5, 0);
                                itemNew.UseLayoutRounding = true;
                                itemNew.Source = item.Source;
                                // Removing before adding keeps exactly one subscription, even
                                // though the same cached image passes through here on every
                                // rebuild.
                                itemNew.MouseLeftButtonUp -= Item_new_MouseLeftButtonUp;
                                itemNew.MouseLeftButtonUp += Item_new_MouseLeftButtonUp;
                                stackPanel.Children.Add(itemNew);
                            }
                        }
                    }


                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Starts an MC app from a popup image. The image's tooltip text is passed as the caption,
        /// and its Tag, the same key used in dict_appItem_mc, is passed as the intent.
        /// </summary>
        private void Item_new_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image appitem = sender as Image;
                if (appitem.Tag != null)
                {
                    string Caption = appitem.ToolTip.ToString();
                    string Intent = appitem.Tag.ToString();
                    Common.ExecMCApp(Caption, Intent);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// The horizontal scroll bar is shown only while the pointer is over the app list.
        /// </summary>
        private void ScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            scrollViewer_apps.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        private void ScrollViewer_MouseEnter(object sender, MouseEventArgs e)
        {
            scrollViewer_apps.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// Opens the app store window. The first time, its content is still null, so page1_3 is
        /// assigned, MenuBar2's btn1 is shown and btn1_2 is hidden; later openings reuse that
        /// content. The window is then shown, activated and placed on the current screen.
        /// </summary>
        private void image_appstore_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (MainContent.appStoreWin.Context.Content == null)
                {
                    MainContent.appStoreWin.Context.Content = MainContent.page1_3;
                    MenuBar2.self.btn1.Visibility = Visibility.Visible;
                    MenuBar2.self.btn1_2.Visibility = Visibility.Hidden;
                }
                MainContent.appStoreWin.Show();
                MainContent.appStoreWin.Activate();
                Common.ShowWindowInCurrentScreen(MainContent.appStoreWin);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the tooltip text each time it opens, with one block per app id in
        /// MainContent.dict_orderCount, whose keys are copied with ToList before the loop. An app
        /// with no dict_fillCount entry shows 0 on its last line.
        /// </summary>
        private void border_right_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                string tooltip = "";
                foreach (string appid in MainContent.dict_orderCount.Keys.ToList())
                {
                    int marketingCount = MainContent.dict_orderCount[appid];
                    int ordercount = 0;
                    if (MainContent.dict_fillCount.ContainsKey(appid))
                    {
                        ordercount = MainContent.dict_fillCount[appid];
                    }
                    // Blocks after the first are separated by a newline. For example, ids A (3 in
                    // dict_orderCount, 1 in dict_fillCount) and B (2, no entry) give lines "A",
                    // k05 label + "3", k06 label + "1", "B", k05 label + "2", k06 label + "0",
                    // with the label lines indented by a full-width space.
                    if (tooltip.Length > 0)
                    {
                        tooltip += Environment.NewLine;
                    }
                    tooltip += appid;
                    tooltip += Environment.NewLine;
                    tooltip += "　" + Func.GetResource("FloatingModeUserControl.k05", "Order Count：").ToString() + marketingCount;
                    tooltip += Environment.NewLine;
                    tooltip += "　" + Func.GetResource("FloatingModeUserControl.k06", "Filled Count：").ToString() + ordercount;
                }
                // With no ids at all, three zero lines are shown instead, the first one using the
                // k04 label.
                if (tooltip == "")
                {
                    tooltip += Func.GetResource("FloatingModeUserControl.k04", "Marketing Count：").ToString() + "0";
                    tooltip += Environment.NewLine;
                    tooltip += Func.GetResource("FloatingModeUserControl.k05", "Order Count：").ToString() + "0";
                    tooltip += Environment.NewLine;
                    tooltip += Func.GetResource("FloatingModeUserControl.k06", "Filled Count：").ToString() + "0";
                }
                border_right.ToolTip = tooltip;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region 遠端廣播 => public void OnFrameworkMessageEx
        /// <summary>
        /// Handles the framework messages registered in the constructor; any group other than
        /// "UpdateAppCountText" is ignored.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "UpdateAppCountText")
                {
                    // An empty string or "0" hides the badge and clears its text. Any other value,
                    // for example "5", is shown as it is, without a check that it is a number.
                    if (MsgData.ToString() == "" || MsgData.ToString() == "0")
                    {
                        border_count.Visibility = Visibility.Hidden;
                        text_count.Text = "";
                    }
                    else
                    {
                        border_count.Visibility = Visibility.Visible;
                        text_count.Text = MsgData.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
