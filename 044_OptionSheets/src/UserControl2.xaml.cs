/*
 * A WPF panel that passes its button clicks and tab changes to the MainControl assigned to it. The
 * buttons reset IV, open the settings window (created once and then reused) and start DoTransWay
 * behind a loading overlay. ShowBidAskVolume saves the new mode and broadcasts it only when the
 * mode changes. A tab's quote table is attached only when that tab is first selected. The table
 * comes from dict_quoteTable under m_query_key plus the tab's Tag. Most handlers catch exceptions
 * and log them through Func.SystemLogger.
 */
using I4Framework;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace OptionSheets
{
    /// <summary>
    /// Interaction logic for UserControl2.xaml
    /// </summary>
    public partial class UserControl2 : UserControl
    {
        /// <summary>
        /// Handlers use MainControl without a null check, so it must be assigned before any button
        /// or tab is used.
        /// </summary>
        public static readonly DependencyProperty MainControlProperty =
            DependencyProperty.Register("MainControl", typeof(MainControl), typeof(UserControl2));

        public MainControl MainControl
        {
            get { return (MainControl)GetValue(MainControlProperty); }
            set { SetValue(MainControlProperty, value); }
        }

        public UserControl2()
        {
            InitializeComponent();
        }

        private void btn_resetIV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ResetIV runs before ResetIVAlert, so if the reset throws, the alert is not
                // updated and the error is only logged.
                this.MainControl.ResetIV();
                this.MainControl.ResetIVAlert("");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 顯示五檔委買委賣
        /// </summary>
        /// <param name="showBidAskVolume">1="五檔試撮"/2="五檔委託"</param>
        public void ShowBidAskVolume(int showBidAskVolume)
        {
            try
            {
                // Same-value calls do nothing. For example, if the current mode is 1, a call with
                // 2 stores "2" and sends ChangeBidAskMode. A second call with 2 stores and sends
                // nothing.
                if (this.MainControl.ShowBidAskVolume != showBidAskVolume)
                {
                    this.MainControl.ShowBidAskVolume = showBidAskVolume;
                    Func.SetAppCommonProperty("ShowBidAskVolume", this.MainControl.ShowBidAskVolume.ToString());          //key為ShowBidAskVolume，value存入1:五檔試撮,2:五檔委託
                    Func.SendMessage(this, Define.MessageType.ChangeBidAskMode, null, "OptionSheets_ShowBidAskVolume");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window is kept on MainControl and built only once. ShowPage(1) runs only on
                // creation, so later clicks show it again on whatever page it was left.
                if (this.MainControl.settingWin == null)
                {
                    this.MainControl.settingWin = new SettingWindow(this.MainControl);
                    this.MainControl.settingWin.ShowPage(1);
                }
                this.MainControl.settingWin.Show();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_TransWay_Click(object sender, RoutedEventArgs e)
        {
            // The overlay is shown before DoTransWay starts, and this handler never hides it.
            // Unlike the other handlers, this one has no try/catch.
            this.border_loading.Visibility = Visibility.Visible;

            this.MainControl.DoTransWay();
        }

        /// <summary>
        /// "試撮回"換tab時戴入相對應月份的dataGrid,詳見<see cref="UCItemSheets.SetData"/>
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //tabItem0不check
            if (tabControl.SelectedIndex == 0)
                return;

            if (tabControl.SelectedItem != null)
            {
                var tabItem = tabControl.SelectedItem as TabItem;

                if (tabItem != null && tabItem.Tag != null)
                {
                    // Content that is already set means this tab's table was attached earlier, so
                    // returning to the tab does no work.
                    if (tabItem.Content != null)
                        return;

                    string prodId = tabItem.Tag.ToString();

                    // The key is m_query_key joined with the tab's Tag. A tab without a matching
                    // entry stays empty.
                    if (this.MainControl.dict_quoteTable.ContainsKey(this.MainControl.m_query_key + prodId))
                    {
                        // The work is queued at ContextIdle, so it runs after the selection change
                        // has been handled. SetData is called only while the grid has no
                        // ItemsSource, so a table that was loaded before is not reloaded.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                                                       new ThreadStart(delegate
                                                       {
                                                           tabItem.Content = this.MainControl.dict_quoteTable[this.MainControl.m_query_key + prodId];
                                                           if (this.MainControl.dict_quoteTable[this.MainControl.m_query_key + prodId].dataGrid.ItemsSource == null)
                                                           {
                                                               this.MainControl.dict_quoteTable[this.MainControl.m_query_key + prodId].SetData();
                                                           }
                                                       }));
                    }
                }
            }
        }
    }
}
