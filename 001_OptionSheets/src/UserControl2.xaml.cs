/*
 * A toolbar control for the option sheet. It toggles broker mode, bid/ask volume display and
 * layout direction, resets implied volatility, and opens the settings window. Mode changes are
 * written to MainControl's static state, saved with SetAppCommonProperty, and in some cases
 * announced with SendMessage notices.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace OptionSheets
{
    /// <summary>
    /// Interaction logic for UserControl2.xaml
    /// </summary>
    public partial class UserControl2 : UserControl
    {
        /// <summary>
        /// Points to the most recently constructed instance.
        /// </summary>
        public static UserControl2 self;

        public UserControl2()
        {
            InitializeComponent();
            self = this;

            this.Loaded += UserControl2_Loaded;

            // When the saved layout is vertical, the layout-switch notice is sent during
            // construction, before the control is loaded.
            if (MainControl.isVertical == "1")
                btn_TransWay_Click(null, null);
        }

        private void UserControl2_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainControl.BrokerMode == 1)
                    border_brokerMode.Visibility = Visibility.Visible;
                else
                    border_brokerMode.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_resetIV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The reset runs on a new thread so the UI stays responsive. Exceptions on that
                // thread do not reach the outer catch, so the inner catch logs them.
                new System.Threading.Thread(() =>
                {
                    try
                    {
                        MainControl.self.ResetIV();
                        MainControl.self.ResetIVAlert("");
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Exception, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }).Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        public void ShowBidAskVolume(int showBidAskVolume)
        {
            try
            {
                // Nothing is saved or announced when the value is unchanged.
                if (MainControl.ShowBidAskVolume != showBidAskVolume)
                {
                    MainControl.ShowBidAskVolume = showBidAskVolume;
                    Func.SetAppCommonProperty("ShowBidAskVolume", MainControl.ShowBidAskVolume.ToString());
                    Func.SendMessage(this, Define.MessageType.Notice, null, "OptionSheets_ShowBidAskVolume");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        public void ChangeBrokerMode(int brokerMode)
        {
            try
            {
                if (MainControl.BrokerMode != brokerMode)
                {
                    MainControl.BrokerMode = brokerMode;
                    Func.SetAppCommonProperty("BrokerMode", MainControl.BrokerMode.ToString());

                    if (MainControl.BrokerMode == 1)
                        border_brokerMode.Visibility = Visibility.Visible;
                    else
                        border_brokerMode.Visibility = Visibility.Collapsed;

                    // Both lists are copied before they are cleared, because clearing first would
                    // lose the contents being swapped. For example, buy [A] and sell [B, C] become
                    // buy [B, C] and sell [A].
                    List<string> pool_buy_symbol = new List<string>();
                    List<string> pool_sell_symbol = new List<string>();

                    foreach (String s in MainControl.list_buy_symbol)
                    {
                        pool_buy_symbol.Add(s);
                    }
                    foreach (String s in MainControl.list_sell_symbol)
                    {
                        pool_sell_symbol.Add(s);
                    }
                    MainControl.list_buy_symbol.Clear();
                    MainControl.list_sell_symbol.Clear();
                    foreach (String s in pool_sell_symbol)
                    {
                        MainControl.list_buy_symbol.Add(s);
                    }
                    foreach (String s in pool_buy_symbol)
                    {
                        MainControl.list_sell_symbol.Add(s);
                    }
                    // Cost and greeks are recalculated after the swap, because both depend on
                    // which legs are buys and which are sells.
                    MainControl.self.CalcOrderCost();
                    MainControl.self.CalcOrderGreeks();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window is created once and then reused. It gets the main window's key
                // handlers so hot keys still work while it has focus, and it opens on page 1.
                // Later clicks show the hidden instance on whatever page was last selected.
                if (MainControl.self.settingWin == null)
                {
                    MainControl.self.settingWin = new SettingWindow();
                    MainControl.self.settingWin.PreviewKeyDown += MainControl.self.MainWindow_PreviewKeyDown;
                    MainControl.self.settingWin.KeyUp += MainControl.self.MainWindow_KeyUp;
                    MainControl.self.settingWin.ShowPage(1);
                }
                MainControl.self.settingWin.Show();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Only sends the notice, so the layout change itself happens wherever that message is
        /// handled.
        /// </summary>
        private void btn_TransWay_Click(object sender, RoutedEventArgs e)
        {
            Func.SendMessage(this, Define.MessageType.Notice, null, "OptionSheets_TransWay");
        }
    }
}
