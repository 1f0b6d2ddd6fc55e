/*
 * Displays one system message entry. The constructor applies a dark palette when the app theme is
 * Dark. The Loaded handler shows a message code that the owner sets after construction. Clicking
 * the link text opens it in a browser, and an embedded web page resizes the whole item to fit its
 * content.
 */
using APPManager.Helper;
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// SystemMessageLogItem.xaml 的互動邏輯
    /// </summary>
    public partial class SystemMessageLogItem : UserControl
    {
        /// <summary>
        /// Set by the creator before the control loads and read only in the Loaded handler, so
        /// changes made after loading are not shown.
        /// </summary>
        public string msgCode = "";
        public int type = 0;

        public SystemMessageLogItem()
        {
            InitializeComponent();
            this.Loaded += SystemMessageLogItem_Loaded;
            // Only the exact string "Dark" switches colors; any other value keeps the XAML
            // defaults.
            if (MainContent.AppExtendedResources == "Dark")
            {
                main_border.Background = new BrushConverter().ConvertFromString("#333337")as  Brush;
                txt_appname.Foreground = Brushes.White;
                txt_msgcode.Foreground = Brushes.LightGray;
                txt_date.Foreground = Brushes.LightGray;
                txt_time.Foreground = Brushes.LightGray;
                txt_info.Foreground = Brushes.LightGray;
            }
        }

        private void SystemMessageLogItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Empty and "0" both count as no code, so the label keeps its XAML text; for example
            // "1203" is shown as "(1203)".
            if(msgCode != "" && msgCode != "0")
            {
                txt_msgcode.Text = "(" + msgCode + ")";
            }
            
        }

        private void txt_url_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Uri link;
                // Only absolute http or https addresses are opened, so relative text or other
                // schemes are ignored without notice.
                if (txt_url.Text != null && txt_url.Text != ""
                    && Uri.TryCreate(txt_url.Text, UriKind.Absolute, out link)
                    && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(link.AbsoluteUri));
                }
            }
            catch (Exception ex)
            {
                // Failures from parsing or launching the address are logged rather than passed up
                // to the click event.
                Func.SystemLogger(LogStatus.ERROR, MainContent.loginWin, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void webBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                //檢查網頁是否啟用
                if (webBrowser.Visibility == Visibility.Visible)
                {
                    // The body's scroll height is read through dynamic late binding on the page's
                    // DOM, so a missing body or property surfaces only at run time and lands in
                    // the catch below.
                    webBrowser.Height = (int)((dynamic)webBrowser.Document).body.scrollHeight;
                    // The item is kept 50 units taller than the browser; a page height of 400
                    // gives a browser of 400 and an item of 450.
                    this.Height = (int)((dynamic)webBrowser.Document).body.scrollHeight + 50;

                    //隱藏垂直垂直滾軸
                    string _js = "document.documentElement.style.overflow ='hidden'";
                    (sender as WebBrowser).InvokeScript("execScript", new Object[] { _js, "JavaScript" });
                }
            }
            catch (Exception ex)
            {
                // DOM or script errors are logged instead of propagated, leaving whatever sizes
                // were already set.
                Func.SystemLogger(LogStatus.ERROR, MainContent.loginWin, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
