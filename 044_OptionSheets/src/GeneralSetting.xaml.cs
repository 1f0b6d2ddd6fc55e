/*
 * Settings panel that mirrors and changes the bid/ask volume display of the MainControl passed in.
 * On Loaded it reads MainControl.ShowBidAskVolume, where 1 means checked and any other value means
 * unchecked. Clicking the box forwards 1 or 0 to PART_OptionQuoteView.ShowBidAskVolume. Each
 * handler catches any exception and writes its message and stack trace to the debug log instead of
 * rethrowing.
 */
using I4Framework;

using System;
using System.Windows;
using System.Windows.Controls;

namespace OptionSheets
{
    /// <summary>
    /// GeneralSetting.xaml 的交互逻辑
    /// </summary>
    public partial class GeneralSetting : UserControl
    {
        private MainControl MainControl { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="mainControl"></param>
        public GeneralSetting(MainControl mainControl)
        {
            this.MainControl = mainControl;

            InitializeComponent();

            // Loaded can fire each time the panel enters the visual tree, so the checkbox is set
            // again from MainControl on every load.
            this.Loaded += GeneralSetting_Loaded;
        }

        private void GeneralSetting_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.MainControl.ShowBidAskVolume == 1)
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
                I4Framework.Func.SystemLogger(Define.LogStatus._Debug, this, ex.Message + System.Environment.NewLine + ex.StackTrace);

            }

        }

        private void checkBox_showBidAsk_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                int changeto = -1;

                // IsChecked.Value throws when the box reports null (indeterminate); the catch
                // below logs that and no change is sent.
                if (checkBox_showBidAsk.IsChecked.Value == true)
                {
                    changeto = 1;
                    
                }
                else
                {
                    changeto = 0;
                }

                // Example: ticking the box sends 1 and unticking sends 0, so the starting value of
                // -1 is never passed on.
                MainControl.PART_OptionQuoteView.ShowBidAskVolume(changeto);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus._Debug, this, ex.Message + System.Environment.NewLine + ex.StackTrace);

            }

        }

        private void checkBox_brokerMode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Boolean changeTo = false;
                if (checkBox_brokerMode.IsChecked.Value == true)
                {
                    changeTo = true;
                   
                }
                else
                {
                    changeTo = false;
                }
                    
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus._Debug, this, ex.Message + System.Environment.NewLine + ex.StackTrace);

            }

        }
    }
}
