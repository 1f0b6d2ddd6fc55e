/*
 * A single announcement entry shows either rendered HTML in a WebBrowser or plain text with a
 * clickable link. AnnouncementWindow fills in the content and the url field. The dark theme
 * changes the border colours.
 */
using I4Framework;
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace APPManager
{
    /// <summary>
    /// AnnouncementItem.xaml 的互動邏輯
    /// </summary>
    public partial class AnnouncementItem : UserControl
    {
        /// <summary>
        /// The link opened on click. It is set only on the plain-text path, and an empty value
        /// disables opening.
        /// </summary>
        public string url = "";

        public AnnouncementItem()
        {
            InitializeComponent();

            if (MainContent.AppExtendedResources == "Dark")
            {
                border.Background = new BrushConverter().ConvertFromString("#333337") as SolidColorBrush;
                border.BorderBrush = new BrushConverter().ConvertFromString("#434346") as SolidColorBrush;
            }
        }

        private void paragraph_url_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (url != "")
                {
                    // UseShellExecute hands the URL to the system's default handler instead of
                    // running it as an executable path.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, MainContent.loginWin, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        private void webBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                // Only the HTML path makes the browser visible, so plain-text items skip the
                // resizing.
                if (webBrowser.Visibility == System.Windows.Visibility.Visible)
                {
                    // The control is sized to the page's content height. For example, a
                    // scrollHeight of 300 gives a browser height of 308 and an item height of 350,
                    // leaving room for the date and time row.
                    webBrowser.Height = (int)((dynamic)webBrowser.Document).body.scrollHeight + 8;
                    this.Height = (int)((dynamic)webBrowser.Document).body.scrollHeight + 50;

                    // Hiding the document overflow removes the browser's own scrollbar, so the
                    // window's scroll viewer does all the scrolling.
                    string scrollControl = "document.documentElement.style.overflow ='hidden'";
                    ((WebBrowser)sender).InvokeScript("execScript", new Object[] { scrollControl, "JavaScript" });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, MainContent.loginWin, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
