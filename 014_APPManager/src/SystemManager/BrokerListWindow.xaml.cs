/*
 * A window hosting a broker list control that hides itself instead of closing. Its template's
 * close button, or the Escape key, resets the control's search box, shared dictionaries and items,
 * hides the window and clears the shared reference to it. It then brings back either the
 * connection window or the application main window, depending on the main-window postfix setting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using I4Framework;
using System.ComponentModel;
using System.Media;

namespace APPManager.SystemManager
{
    /// <summary>
    /// BrokerListWindow.xaml 的 互動邏輯
    /// </summary>
    public partial class BrokerListWindow : Window
    {
        public BrokerListWindow()
        {
            InitializeComponent();

            // WPF refuses an Owner that has not been shown yet, so the owner and icon are taken
            // only once the main window is loaded.
            if (Prop.MainWindow.IsLoaded == true)
                this.Owner = Prop.MainWindow;

            if (Prop.MainWindow.IsLoaded == true)
                this.Icon = Prop.MainWindow.Icon;

            // The list control gets a back-reference to this window.
            brokerList.parent_win = this;
            this.Closing += BrokerListWindow_Closing;


            if (MainContent.AppExtendedResources == "Dark")
                Style = Func.GetResource("BlackWindow", null) as Style;

            // Called directly so the template parts are hooked right after any dark style has been
            // applied.
            OnApplyTemplate();
        }

        void BrokerListWindow_Closing(object sender, CancelEventArgs e)
        {
            Hide();
            // Cancelling keeps the window object alive so it can be shown again later.
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            Button btn_close = GetTemplateChild("PART_Close") as Button;
            // Each part is looked up by name and skipped when the current template lacks it.
            if (btn_close != null)
            {
                btn_close.Click += new RoutedEventHandler(btn_close_Click);
            }

            Border titlebar = GetTemplateChild("PART_TITLEBAR") as Border;
            if (titlebar != null)
            {
                titlebar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed, so the error is
                // logged rather than raised.
                this.DragMove();
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void btn_close_Click(object sender, EventArgs e)
        {
            try
            {
                brokerList.textBox_search.Text = "";
                BrokerList.dict_category.Clear();
                BrokerList.dict_broker.Clear();
                BrokerList.dict_cate_broker.Clear();
                BrokerList.dict_permission.Clear();
                brokerList.comboBox_type.Items.Clear();
                brokerList.wrapPanel.Children.Clear();

                // This raises Closing, whose handler hides the window and cancels the close.
                this.Close();

                MainContent.win_broker = null;

                // With postfix "4" the connection window is restored, if one exists.
                if (MainContent.MainWindowPostfix == "4")
                {
                    if (MainContent.connWin != null)
                    {
                        MainContent.connWin.Show();
                        MainContent.connWin.Activate();
                    }
                }
                else
                {
                    Application.Current.MainWindow.Show();
                    Application.Current.MainWindow.Activate();
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    // The arguments are null because the handler ignores them.
                    btn_close_Click(null, null);
                    break;
            }
        }
    }
}
