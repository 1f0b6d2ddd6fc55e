/*
 * Sets up the main window once it first loads and then handles its close, exit, back, feedback,
 * logo, tray and screen-lock actions. UserControl_Loaded looks up named chrome elements on
 * Prop.MainWindow, adjusts the layout for the TW version type, and sets menu visibility from the
 * version type, TCSystemName and global permanent flags. It also attaches the handlers defined
 * below and keeps btn_back, btn_unlock and passwordBox_unlock in fields for later use. The static
 * LockScreen and UnlockScreen methods switch a lock overlay and the tray icon's menu, and
 * btn_unlock_Click decides when the overlay may be lifted by comparing a hash of the typed
 * password with a stored value. RestoreOpenApps reopens the apps listed in a one-shot file, and
 * RegisterTCoreKey writes the located core executable path into the registry under TCSystemName.
 */
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

using Newtonsoft.Json;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Runs the one-time setup of window chrome, menus, event wiring and the first page, and it
        /// keeps going when optional named elements are absent. Any exception is logged rather than
        /// rethrown, and it ends the rest of the setup.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // WPF can raise Loaded more than once, for example when the control is added to
                // the visual tree again, so this flag keeps the handlers below from being attached
                // twice and the menus from being moved twice.
                if (isLoaded == false)
                {
                    isLoaded = true;

                    // The TW version hides the partner-app rows and the bottom and status borders,
                    // then moves the status bar into this control's own grid.
                    if (Common.version_type == Common.VersionType.TW)
                    {
                        Application.Current.MainWindow.MinWidth = 510;

                        // FindName returns null when the window has no element of that name, so
                        // each lookup below is null-checked and a missing element only skips its
                        // own tweak.
                        Grid main_grid = Prop.MainWindow.FindName("main_grid") as Grid;
                        if (main_grid != null)
                        {
                        main_grid.RowDefinitions[2].Height = new System.Windows.GridLength(0); //表示partner app列的高度
                        main_grid.RowDefinitions[2].MinHeight = 0;
                        main_grid.RowDefinitions[3].Height = new System.Windows.GridLength(0); //表示partner app列的高度
                        main_grid.RowDefinitions[3].MinHeight = 0;
                        }

                        Frame main_frame = Prop.MainWindow.FindName("main_frame") as Frame;
                        if (main_frame != null)
                        {
                            // A negative margin of 2 on the left, right and bottom pulls the frame
                            // over the window edge by two pixels on those sides.
                            main_frame.Margin = new Thickness(-2, 0, -2, -2);
                        }

                        Border border_bottom = Prop.MainWindow.FindName("border_bottom") as Border;
                        if (border_bottom != null)
                        {
                            border_bottom.Visibility = Visibility.Hidden;
                        }

                        Border border_status = Prop.MainWindow.FindName("border_status") as Border;
                        if (border_status != null)
                        {
                            border_status.Visibility = Visibility.Hidden;
                            // The status bar is detached from border_status first because a WPF
                            // element can have only one logical parent, and adding it to myGrid2
                            // while it is still that border's child would throw.
                            border_status.Child = null;

                            if (StatusBar.self != null)
                            {
                                StatusBar.self.Margin = new Thickness(0, 0, 0, 0);
                                // Placing it at column 0 with a span of 3 stretches the status bar
                                // across the first three columns of myGrid2.
                                Grid.SetColumn(StatusBar.self, 0);
                                Grid.SetColumnSpan(StatusBar.self, 3);
                                myGrid2.Children.Add(StatusBar.self);
                            }
                        }

                        if (MainWindowExpander.self != null)
                        {
                            MainWindowExpander.self.Visibility = Visibility.Visible;
                        }
                    }

                    // The menu setup below depends on MainWindowPostfix being "4" at this point.
                    // The field is read again from the common properties further down in this
                    // method, so this check sees the value it held before that read.
                    if (MainWindowPostfix == "4")
                    {
                        RestoreWindowSize();

                        if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission)
                        {
                            // The MC go setting item needs both the MC version or permission and
                            // an explicit "1" for EnableMCgoSetting. The three MC command items
                            // below need only the version or permission.
                            if (Func.GetAppGlobalPermanentData("EnableMCgoSetting", "0") == "1")
                            {
                                menuItem_mcgo_setting.Visibility = Visibility.Visible;
                            }

                            separator_mc_command.Visibility = Visibility.Visible;
                            menuItem_mc_alertTopic.Visibility = Visibility.Visible;
                            menuItem_mc_changeHot.Visibility = Visibility.Visible;
                        }

                        // menu_account_group is only ever collapsed in this method, never made
                        // visible again, so any one of the conditions at this check, the JALRELOR
                        // check, the MCTraderSYTAVO check or the EnableTradeAccountGroup flag is
                        // enough to hide it.
                        if (Common.version_type == Common.VersionType.AlgoStarsOEM && !TCSystemName.StartsWith("DalneLia") && !TCSystemName.StartsWith("AlgoM2"))
                        {
                            menu_account_group.Visibility = Visibility.Collapsed;
                        }

                        if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                        {
                            menu_account_group.Visibility = Visibility.Collapsed;
                            // The item must be removed from main_menu before it is added to
                            // menu_setting, because a WPF item cannot belong to two ItemsControls
                            // at once.
                            main_menu.Items.Remove(menu_systemSetting);
                            menu_setting.Items.Add(menu_systemSetting);
                        }

                        // The flags below use two defaults. One read with default "1" stays
                        // visible unless the stored value is something other than "1", while one
                        // read with default "0" needs an explicit "1". For example, with no values
                        // stored, EnableRiskSetting shows both risk items and EnableChasingSetting
                        // hides the chasing item.
                        if (Func.GetAppGlobalPermanentData("EnableLayout", "0") == "1")
                        {
                            menu_layout.Visibility = Visibility.Visible;
                            // Layouts are imported only when the layout menu is enabled.
                            ImportLayouts();
                        }
                        else
                        {
                            menu_layout.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1") == "1")
                        {
                            menuItem_risk_setting.Visibility = Visibility.Visible;
                            menuItem_risk_setting2.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_risk_setting.Visibility = Visibility.Collapsed;
                            menuItem_risk_setting2.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0") == "1")
                        {
                            menuItem_chasing_setting.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_chasing_setting.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1") == "1")
                        {
                            menu_sliced.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menu_sliced.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("InvestGroupSetting", "1") == "1")
                        {
                            menuItem_invest_setting.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_invest_setting.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableAdjustedPriceSetting", "0") == "1")
                        {
                            menuItem_adjusted_price_setting.Visibility = Visibility.Visible;
                            // adjustedPriceSetting is created here only when
                            // EnableAdjustedPriceSetting is "1". With any other value this method
                            // leaves the field as it was.
                            adjustedPriceSetting = new AdjustedPriceSetting();
                        }
                        else
                        {
                            menuItem_adjusted_price_setting.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableMarketConvertSetting", "1") == "1")
                        {
                            menuItem_market_convert_setting.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_market_convert_setting.Visibility = Visibility.Collapsed;
                        }

                        // This check comes after the EnableMarketConvertSetting branch, so for TW
                        // it hides the item whatever that flag says.
                        if (Common.version_type == Common.VersionType.TW)
                        {
                            //非處置商品自動改令
                            menuItem_market_convert_setting.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableGeneralSetting", "1") == "1")
                        {
                            menuItem_general_setting.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_general_setting.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableTradePreference", "1") == "1")
                        {
                            menuItem_trade_preference.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_trade_preference.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableRollingPosition", "0") == "1")
                        {
                            menuItem_position_transfer_setting.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_position_transfer_setting.Visibility = Visibility.Collapsed;
                        }

                        // These collapses run after the flag-driven branches and the MC block, so
                        // for a system name starting with MCTraderSYTAVO they win over any earlier
                        // Visible setting.
                        if (TCSystemName.StartsWith("MCTraderSYTAVO"))
                        {
                            menu_connections.Visibility = Visibility.Collapsed;
                            menu_account_group.Visibility = Visibility.Collapsed;
                            menuItem_risk_setting.Visibility = Visibility.Collapsed;
                            menuItem_mc_alertTopic.Visibility = Visibility.Collapsed;
                            menuItem_mc_changeHot.Visibility = Visibility.Collapsed;
                        }

                        // This undoes the three MC items that the MCTrader or MC permission block
                        // may have shown, for this system name or version type.
                        if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                        {
                            separator_mc_command.Visibility = Visibility.Collapsed;
                            menuItem_mc_alertTopic.Visibility = Visibility.Collapsed;
                            menuItem_mc_changeHot.Visibility = Visibility.Collapsed;
                        }

                        if (Common.version_type == Common.VersionType.TW)
                        {
                            // For TW, the update menu moves from main_menu to main_menu2, and the
                            // app store moves out of menu_apps into menu_apps2. Each item is
                            // removed before it is added for the same single-parent reason as
                            // above.
                            main_menu.Items.Remove(menu_systemUpdate);
                            main_menu2.Items.Add(menu_systemUpdate);

                            menu_apps.Items.Remove(menu_appstore);

                            // Insert at 0 puts the app store ahead of any items menu_apps2 already
                            // holds. Add covers the empty case.
                            if (menu_apps2.Items.Count == 0)
                            {
                                menu_apps2.Items.Add(menu_appstore);
                            }
                            else
                            {
                                menu_apps2.Items.Insert(0, menu_appstore);
                            }
                        }

                        if (Func.GetAppGlobalPermanentData("EnableTradeAccountGroup", "1") != "1")
                        {
                            menu_account_group.Visibility = Visibility.Collapsed;
                        }

                        // The test menu appears only when a DebugMode.txt file exists directly
                        // under Prop.AppRootPath. The file's content is not read.
                        if (File.Exists(Prop.AppRootPath + "DebugMode.txt"))
                        {
                            menu_test.Visibility = Visibility.Visible;
                        }
                    }

                    // The wiring below runs for every postfix and version type, and each handler
                    // is attached once thanks to the isLoaded guard.
                    var image_logo = Prop.MainWindow.FindName("image_logo") as Image;
                    if (image_logo != null)
                    {
                        image_logo.MouseLeftButtonUp += image_logo_MouseLeftButtonUp;
                    }

                    var btn_close = Prop.MainWindow.FindName("TCM_MainWindowClose") as Button;
                    if (btn_close != null)
                    {
                        btn_close.Click += btn_close_Click;
                    }

                    // btn_back is kept in a field so that EnableBackButton can change it later.
                    // Until this assignment it is null, and EnableBackButton then does nothing.
                    btn_back = Prop.MainWindow.FindName("btn_back") as Button;
                    if (btn_back != null)
                    {
                        btn_back.Click += btn_back_Click;
                    }

                    // btn_unlock and passwordBox_unlock are kept for the lock screen. LockScreen
                    // is static and clears passwordBox_unlock, so that field is shared and is null
                    // until this control has loaded.
                    btn_unlock = Prop.MainWindow.FindName("TCM_btn_unlock") as Button;
                    if (btn_unlock != null)
                    {
                        btn_unlock.Click += btn_unlock_Click;
                    }

                    passwordBox_unlock = Prop.MainWindow.FindName("text_password") as PasswordBox;
                    if (passwordBox_unlock != null)
                    {
                        passwordBox_unlock.KeyDown += passwordBox_lock_KeyDown;
                    }

                    // The logout button shares btn_exit_Click with the exit path, so logging out
                    // also hides the secondary windows and cancels pending small app items.
                    var btn_logout = Prop.MainWindow.FindName("btn_logout") as Button;
                    if (btn_logout != null)
                    {
                        btn_logout.Click += btn_exit_Click;
                    }

                    var image_feedback = Prop.MainWindow.FindName("image_feedback") as Image;
                    if (image_feedback != null)
                    {
                        image_feedback.MouseLeftButtonUp += image_feedback_MouseLeftButtonUp;
                    }

                    var text_feedback = Prop.MainWindow.FindName("text_feedback") as TextBlock;
                    if (text_feedback != null)
                    {
                        text_feedback.MouseLeftButtonUp += text_feedback_MouseLeftButtonUp;
                    }

                    // ShowApps "0" opens the system setting page. Any other value opens the app
                    // list, except when MainWindowPostfix is "4", where this method shows no
                    // initial page.
                    if (ShowApps == "0")
                    {
                        ShowPage((int)PageType.SystemSetting, 1, "", "", true);
                    }
                    else
                    {
                        if (MainWindowPostfix != "4")
                        {
                            ShowPage((int)PageType.AppList, 1, "", "", true);
                        }
                    }

                    // AppCategoryOrder is a comma-separated list of category numbers. For "3,0,5",
                    // matching items are added for "3" and "5" to both stack panels, and "0" is
                    // skipped.
                    if (AppList.self != null && AppCategoryOrder != "")
                    {
                        string[] cates = AppCategoryOrder.Split(',');
                        for (int i = 0; i < cates.Length; i++)
                        {
                            AppListCategoryItem item1 = new AppListCategoryItem();
                            AppListCategoryItem item2 = new AppListCategoryItem();
                            
                            // Only positive numbers create items. A part that is not an integer,
                            // such as an empty part from "3,,5", makes int.Parse throw, and the
                            // outer catch then logs it and skips everything after this loop.
                            if (int.Parse(cates[i]) > 0)
                            {
                                item1.cate = cates[i];
                                item2.cate = cates[i];

                                item1.text.Text = cates[i];
                                item2.text.Text = cates[i];

                                // The category headers start collapsed. This method never makes
                                // them visible.
                                item1.Visibility = Visibility.Collapsed;
                                item2.Visibility = Visibility.Collapsed;

                                AppList.self.stackPanel1.Children.Add(item1);
                                AppList.self.stackPanel2.Children.Add(item2);
                            }
                        }
                    }

                    // This inner try keeps a failure in reading properties or wiring the title bar
                    // from being reported by the outer handler, and the method ends here either
                    // way.
                    try
                    {
                        // ToString is called on the value GetAppCommonProperty returns. The ""
                        // argument is the value used when the property is not set.
                        MainWindowPostfix = Func.GetAppCommonProperty("MainWindowPostfix", "").ToString();
                        AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
                        

                        if (MainWindowPostfix == "4")
                        {
                            // With postfix "4", the title bar gets a left-button-down handler and
                            // btn_closeSystem is routed to btn_closeSystem_Click.
                            var titleBar = Prop.MainWindow.FindName("I4F_MainWindowTitleBar") as FrameworkElement;
                            if (titleBar != null)
                            {
                                titleBar.MouseLeftButtonDown += borderGrid_MouseLeftButtonDown;
                            }

                            Button btn_mainWindowClose = Prop.MainWindow.FindName("btn_closeSystem") as System.Windows.Controls.Button;
                            if (btn_mainWindowClose != null)
                            {
                                btn_mainWindowClose.Click += btn_closeSystem_Click;
                            }
                        }
                    }
                    catch (Exception eee)
                    {
                        Func.SystemLogger(LogStatus.Normal, this, eee.Message + Environment.NewLine + eee.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Normal, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles the custom close button. Holding Control forces a full close. Otherwise the
        /// saved CloseOption decides, or a dialog asks for it, where "1" hides the main window and
        /// "2" closes the system.
        /// </summary>
        private void btn_closeSystem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainWindowPostfix == "4")
                {
                    // ModifierKeys must equal Keys.Control exactly, so Ctrl alone forces the
                    // close, while Ctrl+Shift or Ctrl+Alt falls through to the CloseOption path.
                    if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                    {
                        Func.SystemLogger(LogStatus.Debug, this, "CloseSystem from btn_closeSystem_Click");
                        bool forced = true;
                        CloseSystem(forced, true, true);
                    }
                    else
                    {
                        // An empty CloseOption means no choice has been saved, so the dialog is
                        // shown. A saved "1" or "2" skips the dialog and goes straight to the
                        // action below.
                        string option = Func.GetAppCommonProperty("CloseOption", "").ToString();

                        if (option == "")
                        {
                            // The main window is grayed while the modal dialog is open and
                            // restored after ShowDialog returns, whatever the result.
                            GrayWindow(true);

                            CloseOptionWindow dialog = new CloseOptionWindow();

                            // The dialog gets the main window as its owner only when
                            // DoNotShowMainWindow is not "1".
                            if (DoNotShowMainWindow != "1")
                            {
                                dialog.Owner = Application.Current.MainWindow;
                            }

                            if (MainWindowPostfix == "4")
                            {
                                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }

                            // ShowDialog blocks until the dialog closes, so DialogResult and the
                            // radio buttons are read afterwards.
                            dialog.ShowDialog();
                            GrayWindow(false);

                            if (dialog.DialogResult == true)
                            {
                                // If neither radio button is checked, option stays "" and neither
                                // branch below acts. If "do not show again" is checked as well, ""
                                // is saved, and the dialog appears again next time.
                                if (dialog.radioBtn_hide.IsChecked == true)
                                {
                                    option = "1";
                                }
                                else if (dialog.radioBtn_close.IsChecked == true)
                                {
                                    option = "2";
                                }

                                if (dialog.checkBox_doNotShowAgain.IsChecked == true)
                                {
                                    // The choice is saved only when "do not show again" is ticked,
                                    // and a message then tells other listeners that the close
                                    // option has changed.
                                    Func.SetAppCommonProperty("CloseOption", option);
                                    Func.SendMessage(this, MessageType.AppManager, null, "AppManager_ChangeCloseOption");
                                }
                            }
                            else
                            {
                                // A cancelled dialog leaves the window open and saves nothing.
                                return;
                            }
                        }

                        if (option == "1")
                        {
                            // Option "1" only hides the main window, so the process keeps running.
                            Application.Current.MainWindow.Hide();
                        }
                        else if (option == "2")
                        {
                            bool forced = true;
                            CloseSystem(forced, true, true);
                        }
                    }
                }
                else
                {
                    // Without postfix "4", the close button always forces a full close with no
                    // prompt.
                    Func.SystemLogger(LogStatus.Debug, this, "CloseSystem from btn_closeSystem_Click");
                    bool forced = true;
                    CloseSystem(forced, true, true);
                }
            }

            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Normal, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void text_feedback_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the FeedbackUrl global setting through ShowWebPage, owned by the main window.
            // The "" argument is the value used when the setting is missing. The image and text
            // handlers below and here do the same thing.
            self.ShowWebPage(Application.Current.MainWindow, Func.GetAppGlobalPermanentData("FeedbackUrl", ""), false, false);
        }

        private void image_feedback_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            self.ShowWebPage(Application.Current.MainWindow, Func.GetAppGlobalPermanentData("FeedbackUrl", ""), false, false);
        }

        private void image_logo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // HelpSite1 falls back to the WebSite app property, and nothing is launched when
                // both are empty. Process.Start with a ProcessStartInfo for an address lets the
                // shell open it in the default handler.
                string helpSite = Func.GetAppGlobalPermanentData("HelpSite1", Func.GetAppProperty("WebSite", "").ToString()).ToString();
                if (helpSite != "")
                {
                    Process.Start(new ProcessStartInfo(helpSite));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Normal, this, ex.Message + Environment.NewLine + ex.StackTrace);

                // After a failed start, the address is resolved again the same way and passed as
                // an argument to a browser executable started by name.
                string helpSiteRetry = Func.GetAppGlobalPermanentData("HelpSite1", Func.GetAppProperty("WebSite", "").ToString()).ToString();
                if (helpSiteRetry != "")
                {
                    Process.Start("iexplore", helpSiteRetry);
                }
            }
        }

        /// <summary>
        /// On the app info page, Back returns to the app list. Otherwise it returns the system
        /// setting area to its first sub page and disables Back.
        /// </summary>
        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            if (Context.Content == AppInfoPage2.self)
            {
                ShowPage((int)(PageType.AppList), 1, "", "", true);
            }
            else
            {
                // The style is compared by reference, so the trade tab counts as selected only
                // when its Style is the same shared resource instance. When it is, page3 is shown,
                // and otherwise page4.
                Style selected = Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                if (SystemSettingPage.self.btn_trade.Style == selected)
                {
                    SystemSettingPage.self.Context.Content = page3;
                }
                else
                {
                    SystemSettingPage.self.Context.Content = page4;
                }

                // Back is disabled only on the system setting path. Returning from the app info
                // page leaves its state unchanged.
                EnableBackButton(false);
            }
        }

        /// <summary>
        /// Sets whether btn_back is enabled. It is ignored while btn_back is null, before Loaded
        /// has found it or when the window has no such button.
        /// </summary>
        public void EnableBackButton(bool isEnabled)
        {
            try
            {
                if (btn_back != null)
                {
                    btn_back.IsEnabled = isEnabled;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Normal, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        public void btn_exit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every window except the main one is hidden, not closed, before either exit path
                // runs.
                foreach (Window winn in Application.Current.Windows)
                {
                    if (winn != Application.Current.MainWindow)
                    {
                        winn.Hide();
                    }
                }

                // Ctrl alone, compared exactly as in the close button, forces a full close instead
                // of a logout.
                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                {
                    Func.SystemLogger(LogStatus.Debug, this, "CloseSystem from btn_exit_Click");
                    bool forced = true;
                    CloseSystem(forced, true, true);
                }
                else
                {
                    // For these app manager modes, each small app item whose cancel button is
                    // visible and enabled is cancelled through its own click handler before
                    // logging out.
                    if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
                    {
                        foreach (AppListItemSmall item in list_appListItemSmall)
                        {
                            if ((item.btn_cancel.Visibility == Visibility.Visible) && item.btn_cancel.IsEnabled)
                            {
                                item.btn_cancel_Click(null, null);
                            }
                        }
                    }

                    // The logout runs only on the path without Ctrl. The arguments true and -1 are
                    // passed to TCLogInOut unchanged.
                    TCLogInOut(true, -1);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Normal, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void passwordBox_lock_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // In WPF, Key.Return and Key.Enter have the same value, so either test matches the
                // Enter key.
                if ((e.Key == Key.Enter) || (e.Key == Key.Return))
                {
                    // The unlock handler does not use its sender or event arguments, so pressing
                    // Enter does exactly what clicking the unlock button does.
                    btn_unlock_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Normal, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Lifts the lock overlay when the typed password matches the stored one, or at once when
        /// no password is stored or the password box was never found.
        /// </summary>
        private void btn_unlock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // LockPassword is stored as the Base64 text of the MD5 digest of the UTF-8
                // password bytes. A 16-byte digest always gives a 24-character Base64 string that
                // ends in "==".
                string originalPassword = Func.GetAppPermanentData("LockPassword", "");
                if ((originalPassword != "") && (passwordBox_unlock != null))
                {
                    string password = passwordBox_unlock.Password;

                    MD5 md5Hash = MD5.Create();
                    byte[] bts = System.Text.Encoding.UTF8.GetBytes(password);

                    // The comparison is exact and case-sensitive, so the stored value has to have
                    // been produced by the same UTF-8, MD5 and Base64 steps.
                    if (Convert.ToBase64String(md5Hash.ComputeHash(bts)) == originalPassword)
                    {
                        object unlockResult = null;
                        // The member API is told to unlock before the overlay is removed. Its
                        // result is returned through unlockResult and is not checked here.
                        memberAPI.DoSomething((int)MemberCtrl.UnLock, 0, "", ref unlockResult);

                        UnlockScreen();
                    }
                    else
                    {
                        // A wrong password only clears the box, and the overlay and the disabled
                        // tray menu stay as they are.
                        passwordBox_unlock.Password = "";
                    }
                }
                else
                {
                    // With no stored password, any input, including an empty one, unlocks the
                    // screen.
                    UnlockScreen();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Normal, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Static, so it can be called without an instance. It works only through Prop.MainWindow
        /// lookups and the static passwordBox_unlock and m_notifyIcon fields, and it shows the lock
        /// overlay and restricts the tray menu.
        /// </summary>
        public static void LockScreen()
        {
            try
            {
                Func.SystemLogger(LogStatus.Debug, Application.Current, "[LockScreen] start");

                var image_unlock = Prop.MainWindow.FindName("image_unlock") as Image;
                // The unlock image is loaded from the common Images folder only the first time,
                // while its Source is still null, so later locks reuse it.
                if ((image_unlock != null) && (image_unlock.Source == null))
                {
                    image_unlock.Source = Func.GetImageFromFile(Application.Current, Prop.CommonComPath + @"Images\unlocked.png", System.Drawing.Imaging.ImageFormat.Png);
                }

                var LockWindowBorder = Prop.MainWindow.FindName("LockWindowBorder") as Border;
                if (LockWindowBorder != null)
                {
                    LockWindowBorder.Visibility = Visibility.Visible;
                }

                var LockGrid = Prop.MainWindow.FindName("LockGrid") as Grid;
                if (LockGrid != null)
                {
                    LockGrid.Visibility = Visibility.Visible;
                }

                if (passwordBox_unlock != null)
                {
                    // The password box is cleared so that a password typed during an earlier
                    // unlock is not left in it.
                    passwordBox_unlock.Password = "";
                }

                if ((m_notifyIcon != null) && (m_notifyIcon.ContextMenuStrip != null))
                {
                    // OfType keeps only ToolStripMenuItem entries, so separators are skipped.
                    // Among tagged items, only "unlock" and "close" stay visible, and untagged
                    // items keep their current visibility.
                    foreach (System.Windows.Forms.ToolStripMenuItem toolStripMenuItem in m_notifyIcon.ContextMenuStrip.Items.OfType<System.Windows.Forms.ToolStripMenuItem>())
                    {
                        if (toolStripMenuItem.Tag != null)
                        {
                            if ((toolStripMenuItem.Tag.ToString() != "unlock") && (toolStripMenuItem.Tag.ToString() != "close"))
                            {
                                toolStripMenuItem.Visible = false;
                            }
                            else
                            {
                                toolStripMenuItem.Visible = true;
                            }
                        }
                    }
                }

                if (m_notifyIcon.ContextMenuStrip != null)
                {
                    // After setting item visibility, the whole context menu strip is disabled
                    // while the screen is locked.
                    m_notifyIcon.ContextMenuStrip.Enabled = false;
                }

                Func.SystemLogger(LogStatus.Debug, Application.Current, "[LockScreen] end");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Normal, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reverses LockScreen. It hides the overlay, hides the "unlock" tray item, shows every
        /// other tagged item and re-enables the menu strip.
        /// </summary>
        public static void UnlockScreen()
        {
            try
            {
                Func.SystemLogger(LogStatus.Debug, Application.Current, "[UnlockScreen] start");

                var LockWindowBorder = Prop.MainWindow.FindName("LockWindowBorder") as Border;
                if (LockWindowBorder != null)
                {
                    LockWindowBorder.Visibility = Visibility.Collapsed;
                }

                var LockGrid = Prop.MainWindow.FindName("LockGrid") as Grid;
                if (LockGrid != null)
                {
                    LockGrid.Visibility = Visibility.Collapsed;
                }

                if ((m_notifyIcon != null) && (m_notifyIcon.ContextMenuStrip != null))
                {
                    foreach (System.Windows.Forms.ToolStripMenuItem toolStripMenuItem in m_notifyIcon.ContextMenuStrip.Items.OfType<System.Windows.Forms.ToolStripMenuItem>())
                    {
                        if (toolStripMenuItem.Tag != null)
                        {
                            // Every tagged item other than "unlock" becomes visible here,
                            // including any that were hidden before LockScreen ran.
                            if (toolStripMenuItem.Tag.ToString() == "unlock")
                            {
                                toolStripMenuItem.Visible = false;
                            }
                            else
                            {
                                toolStripMenuItem.Visible = true;
                            }
                        }
                    }
                }

                if (m_notifyIcon.ContextMenuStrip != null)
                {
                    m_notifyIcon.ContextMenuStrip.Enabled = true;
                }

                Func.SystemLogger(LogStatus.Debug, Application.Current, "[UnlockScreen] end");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Normal, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //讀取上次記錄的開啟中Apps清單, 開啟上次的App
        private void RestoreOpenApps()
        {
            try
            {
                // OpenAppList.txt under the users root path holds one app per line to reopen at
                // the next start.
                string openAppList = Prop.AppUsersRootPath + "OpenAppList.txt";
                if (File.Exists(openAppList))
                {
                    // The DefaultLayout common property takes priority, and the global permanent
                    // data value is used only when the property is empty.
                    string layout = Func.GetAppCommonProperty("DefaultLayout", "").ToString();

                    if (layout == "")
                    {
                        layout = Func.GetAppGlobalPermanentData("DefaultLayout", "");
                    }

                    // The apps are reopened only when no default layout is set. With a layout, the
                    // list is ignored.
                    if (layout == "")
                    {
                        StreamReader sr = new StreamReader(openAppList);
                        string line = null;
                        while ((line = sr.ReadLine()) != null)
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[RestoreOpenApps] ExecuteApp " + line);
                            // Each line, including an empty one, is passed as the first argument
                            // of ExecuteApp, with the remaining arguments fixed.
                            ExecuteApp(line, "", "", "", "", true, "0", true);
                        }
                        sr.Close();
                    }

                    // The list is deleted whether or not it was replayed, so it is used once. An
                    // exception before this line leaves the file in place for the next call.
                    File.Delete(openAppList);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Normal, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void m_notifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // When local login is in use, a tray double-click is ignored.
                if (Common.UseLocalLogin == "1")
                {
                    return;
                }

                // Only a left-button double-click shows the main window. Other buttons do nothing.
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    Func.SystemLogger(LogStatus.Debug, null, "[m_notifyIcon_MouseDoubleClick] show MainWindow");
                    ShowMainWindow(true);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Normal, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads the user's MenuDropAlignment setting and returns it as text, or "0" when it is
        /// missing or reading fails.
        /// </summary>
        private string GetMenuDropAlignment()
        {
            try
            {
                // Registry.GetValue returns the "0" default when the value is absent, and null
                // when the key itself does not exist. Both cases end up as "0".
                Object val = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows NT\CurrentVersion\Windows", "MenuDropAlignment", "0");

                if (val == null)
                {
                    return "0";
                }

                return val.ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Normal, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return "0";
        }

        /// <summary>
        /// Finds the core executable and records its path in the registry under TCSystemName. A
        /// missing file or a failed write is logged and not raised.
        /// </summary>
        private static void RegisterTCoreKey()
        {
            try
            {
                // For a SIM session, "_SIM" is appended to the shared static TCSystemName. The
                // EndsWith test keeps repeated calls from adding it twice, so "ABC" becomes
                // "ABC_SIM" once.
                if ((Common.SessionType == "SIM") && !TCSystemName.EndsWith("_SIM"))
                {
                    TCSystemName += "_SIM";
                }

                Func.SystemLogger(LogStatus.Debug, Application.Current, "[RegisterTCoreKey] TCSystemName=" + TCSystemName);

                if (TCSystemName != "")
                {
                    // There are four candidates, each tried only if the one before is missing:
                    // AppRootPath TCore.exe (or TCore64.exe when isServerNET46), AppRootPath
                    // TCore64.exe, then the same two under the AppDomain base directory. For
                    // example, with isServerNET46 false and only
                    // BaseDirectory\TCoreRelease\TCore64.exe present, the fourth candidate is the
                    // one registered.
                    string tcore_path = Prop.AppRootPath + @"TCoreRelease\TCore.exe";
                    if (isServerNET46)
                    {
                        tcore_path = Prop.AppRootPath + @"TCoreRelease\TCore64.exe";
                    }

                    Func.SystemLogger(LogStatus.Debug, Application.Current, "[RegisterTCoreKey] 1 tcore_path = " + tcore_path);

                    if (!File.Exists(tcore_path))
                    {
                        tcore_path = Prop.AppRootPath + @"TCoreRelease\TCore64.exe";
                        Func.SystemLogger(LogStatus.Debug, Application.Current, "[RegisterTCoreKey] 2 tcore_path = " + tcore_path);
                    }

                    if (!File.Exists(tcore_path))
                    {
                        tcore_path = AppDomain.CurrentDomain.BaseDirectory + @"TCoreRelease\TCore.exe";
                        if (isServerNET46)
                        {
                            tcore_path = AppDomain.CurrentDomain.BaseDirectory + @"TCoreRelease\TCore64.exe";
                        }

                        Func.SystemLogger(LogStatus.Debug, Application.Current, "[RegisterTCoreKey] 3 tcore_path = " + tcore_path);
                    }

                    if (!File.Exists(tcore_path))
                    {
                        tcore_path = AppDomain.CurrentDomain.BaseDirectory + @"TCoreRelease\TCore64.exe";

                        Func.SystemLogger(LogStatus.Debug, Application.Current, "[RegisterTCoreKey] 4 tcore_path = " + tcore_path);
                    }

                    if (File.Exists(tcore_path))
                    {
                        // The same path is written under both the native key and the WOW6432Node
                        // key. Writing under HKEY_LOCAL_MACHINE needs rights that the process may
                        // lack, and a refusal lands in the catch below.
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + TCSystemName, "TCore", tcore_path);
                        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + TCSystemName, "TCore", tcore_path);

                        Func.SystemLogger(LogStatus.Debug, Application.Current, "[RegisterTCoreKey] TCore path register Key=" + TCSystemName + " Value=" + tcore_path);
                    }
                    else
                    {
                        // When none of the four candidates exists, only the last path tried is
                        // logged and the registry is left unchanged.
                        Func.SystemLogger(LogStatus.Debug, Application.Current, "[RegisterTCoreKey] TCore.exe/TCore64.exe not exist " + tcore_path);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Normal, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
