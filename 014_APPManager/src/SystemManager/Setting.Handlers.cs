using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// The setting page's option handlers: each box stores its option (the names the page reads
    /// back in Setting_Loaded), and each row's grid toggles its box and runs the same handler.
    /// The close options, themes, font sizes and languages each act as one choice.
    /// </summary>
    public partial class Setting : UserControl
    {
        #region power
        /// <summary>Keeps the system (NoSuspend) and the display (NoScreenSaver) awake while a member is signed in.</summary>
        public static void SetNoSystemSuspend()
        {
            EXECUTION_STATE state = EXECUTION_STATE.ES_CONTINUOUS;
            if (Func.GetAppCommonProperty("NoSuspend", "0").ToString() == "1")
            {
                state |= EXECUTION_STATE.ES_SYSTEM_REQUIRED;
            }
            if (Func.GetAppCommonProperty("NoScreenSaver", "0").ToString() == "1")
            {
                state |= EXECUTION_STATE.ES_DISPLAY_REQUIRED;
            }
            SetThreadExecutionState(state);
        }

        /// <summary>Lets the system sleep again (sign-out).</summary>
        public static void DisableNoSystemSuspend()
        {
            SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS);
        }
        #endregion

        #region alerts
        private static void SaveOption(string name, CheckBox box)
        {
            Func.SetAppCommonProperty(name, box.IsChecked == true ? "1" : "0");
        }

        private static void Toggle(CheckBox box, Action<object, RoutedEventArgs> handler)
        {
            box.IsChecked = box.IsChecked != true;
            handler(null, null);
        }

        private void checkBox_autoUpdateApp_Click(object sender, RoutedEventArgs e) => SaveOption("AutoUpdateApp", checkBox_autoUpdateApp);
        private void checkBox_allCum_Click(object sender, RoutedEventArgs e) => SaveOption("AlertAllCum", checkBox_allCum);
        private void CheckBox_allCum_sound_Click(object sender, RoutedEventArgs e) => SaveOption("AlertAllCumSound", checkBox_allCum_sound);
        private void checkBox_partCum_Click(object sender, RoutedEventArgs e) => SaveOption("AlertPartCum", checkBox_partCum);
        private void checkBox_orderFail_Click(object sender, RoutedEventArgs e) => SaveOption("AlertOrderFail", checkBox_orderFail);
        private void CheckBox_orderFail_sound_Click(object sender, RoutedEventArgs e) => SaveOption("AlertOrderFailSound", checkBox_orderFail_sound);
        private void checkBox_orderSuccess_Click(object sender, RoutedEventArgs e) => SaveOption("AlertOrderSuccess", checkBox_orderSuccess);
        private void CheckBox_orderSuccess_sound_Click(object sender, RoutedEventArgs e) => SaveOption("AlertOrderSuccessSound", checkBox_orderSuccess_sound);
        private void checkBox_orderNoResponse_Click(object sender, RoutedEventArgs e) => SaveOption("AlertOrderNoResponse", checkBox_orderNoResponse);
        private void checkBox_marketNoResponse_Click(object sender, RoutedEventArgs e) => SaveOption("AlertMarketNoResponse", checkBox_marketNoResponse);

        private void int_orderNoRespose_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (int_orderNoRespose.Value.HasValue)
            {
                Func.SetAppCommonProperty("AlertOrderNoResponseTime", int_orderNoRespose.Value.Value.ToString());
            }
        }

        private void int_marketNoRespose_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (int_marketNoRespose.Value.HasValue)
            {
                Func.SetAppCommonProperty("AlertMarketNoResponseTime", int_marketNoRespose.Value.Value.ToString());
            }
        }

        private void grid_autoUpdateApp_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => Toggle(checkBox_autoUpdateApp, checkBox_autoUpdateApp_Click);
        private void grid_allCum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => Toggle(checkBox_allCum, checkBox_allCum_Click);
        private void grid_partCum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => Toggle(checkBox_partCum, checkBox_partCum_Click);
        private void grid_orderFail_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => Toggle(checkBox_orderFail, checkBox_orderFail_Click);
        private void grid_orderSuccess_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => Toggle(checkBox_orderSuccess, checkBox_orderSuccess_Click);
        private void grid_orderNoRespose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => Toggle(checkBox_orderNoResponse, checkBox_orderNoResponse_Click);
        private void grid_marketNoRespose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => Toggle(checkBox_marketNoResponse, checkBox_marketNoResponse_Click);
        #endregion

        #region close option: "1" hide, "2" close, "" ask
        private void SetCloseOption(string value)
        {
            checkBox_closeOption_hide.IsChecked = value == "1";
            checkBox_closeOption_close.IsChecked = value == "2";
            checkBox_closeOption_ask.IsChecked = value == "";
            Func.SetAppCommonProperty("CloseOption", value);
        }

        private void checkBox_closeOption_hide_Click(object sender, RoutedEventArgs e) => SetCloseOption("1");
        private void checkBox_closeOption_close_Click(object sender, RoutedEventArgs e) => SetCloseOption("2");
        private void checkBox_closeOption_ask_Click(object sender, RoutedEventArgs e) => SetCloseOption("");
        private void grid_closeOption_hide_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SetCloseOption("1");
        private void grid_closeOption_close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SetCloseOption("2");
        private void grid_closeOption_ask_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SetCloseOption("");
        #endregion

        #region theme, font size and language: they apply after a restart (dialog 63)
        private void AskRestart()
        {
            DialogWindow dialog = new DialogWindow(63, true, "", "", true);
            if (Application.Current.MainWindow.IsLoaded)
            {
                dialog.Owner = Application.Current.MainWindow;
            }
            dialog.ShowDialog();
        }

        private void SetTheme(bool dark)
        {
            checkBox_white.IsChecked = !dark;
            checkBox_black.IsChecked = dark;
            if ((MainContent.AppExtendedResources == "Dark") != dark)
            {
                Func.SetAppCommonProperty("AppExtendedResources", dark ? "Dark" : "");
                AskRestart();
            }
        }

        private void CheckBox_white_Click(object sender, RoutedEventArgs e) => SetTheme(false);
        private void CheckBox_black_Click(object sender, RoutedEventArgs e) => SetTheme(true);
        private void Grid_white_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SetTheme(false);
        private void Grid_black_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SetTheme(true);

        private void SetFontSize(string size)
        {
            checkBox_fontSmall.IsChecked = size == "1";
            checkBox_fontMedium.IsChecked = size == "2";
            checkBox_fontBig.IsChecked = size == "3";
            Func.SetAppGlobalPermanentData("FontSize", size);
            Func.SetAppCommonProperty("FontSize", size);
            AskRestart();
        }

        private void CheckBox_fontSmall_Click(object sender, RoutedEventArgs e) => SetFontSize("1");
        private void CheckBox_fontMedium_Click(object sender, RoutedEventArgs e) => SetFontSize("2");
        private void Grid_fontSmall_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SetFontSize("1");
        private void Grid_fontMedium_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SetFontSize("2");
        private void Grid_fontBig_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => CheckBox_fontBig_Click(null, null);

        private void SetLanguage(string culture)
        {
            checkBox_chs.IsChecked = culture == "zh-CHS";
            checkBox_cht.IsChecked = culture == "zh-CHT";
            checkBox_us.IsChecked = culture == "en-US";
            if (Func.GetAppGlobalPermanentData("AppCulture", "", false) != culture)
            {
                Func.SetAppGlobalPermanentData("AppCulture", culture);
                AskRestart();
            }
        }

        private void checkBox_chs_Click(object sender, RoutedEventArgs e) => SetLanguage("zh-CHS");
        private void checkBox_cht_Click(object sender, RoutedEventArgs e) => SetLanguage("zh-CHT");
        private void checkBox_us_Click(object sender, RoutedEventArgs e) => SetLanguage("en-US");
        private void grid_chs_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SetLanguage("zh-CHS");
        private void grid_cht_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SetLanguage("zh-CHT");
        private void grid_us_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SetLanguage("en-US");
        #endregion

        /// <summary>The trade password of the account that needs one.</summary>
        private void Grid_tradePwd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MainContent.ShowTradePasswordWindow(MainContent.NeedTradePassword_BrokerAcc, true, true);
        }
    }
}
