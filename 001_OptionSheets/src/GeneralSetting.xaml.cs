/*
 * Settings panel with two check boxes that mirror the BrokerMode and ShowBidAskVolume flags kept
 * in MainControl. On Loaded each box is checked only when its flag equals 1. A click passes 1 or 0
 * to UserControl2.self, which applies the change. Errors in either direction are logged and not
 * rethrown.
 */
namespace OptionSheets
{
    using I4Framework;
    using static I4Framework.Define;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// GeneralSetting.xaml 的互動邏輯
    /// </summary>
    public partial class GeneralSetting : UserControl
    {
        public GeneralSetting()
        {
            InitializeComponent();
            // Loaded is raised each time the control enters the visual tree, so the boxes are
            // re-read from MainControl every time, not only once at construction.
            this.Loaded += GeneralSetting_Loaded;
        }

        private void GeneralSetting_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any value other than 1, including 0, leaves the box unchecked.
                if(MainControl.BrokerMode == 1)
                {
                    checkBox_brokerMode.IsChecked = true;
                }
                else
                {
                    checkBox_brokerMode.IsChecked = false;
                }

                if(MainControl.ShowBidAskVolume == 1)
                {
                    checkBox_showBidAsk.IsChecked = true;
                }
                else
                {
                    checkBox_showBidAsk.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkBox_showBidAsk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The -1 start value is always overwritten. IsChecked.Value throws if the box is
                // in the indeterminate null state, and the catch then logs it.
                int inputValue = -1;
                if (checkBox_showBidAsk.IsChecked.Value)
                {
                    inputValue = 1;
                }
                else
                {
                    inputValue = 0;
                }
                UserControl2.self.ShowBidAskVolume(inputValue);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkBox_brokerMode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int inputValue = -1;
                if (checkBox_brokerMode.IsChecked.Value)
                {
                    inputValue = 1;
                }
                else
                {
                    inputValue = 0;
                }
                // The new value is only passed on here; MainControl.BrokerMode is not written by
                // this panel.
                UserControl2.self.ChangeBrokerMode(inputValue);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
