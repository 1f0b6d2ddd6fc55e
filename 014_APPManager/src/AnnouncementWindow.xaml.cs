/*
 * Shows announcements as a stack of AnnouncementItem controls, with the most recently added one at
 * the top. AddMessage chooses between HTML and plain-text rendering by looking for markup in the
 * message. ClearMessage empties the list. Closing, the close buttons and Escape/Return hide the
 * window and reactivate the main window instead of closing it, so the same instance can be
 * refilled and shown again. Icon and theme follow the main window and the dark setting.
 */
using I4Framework;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace APPManager
{
    /// <summary>
    /// AnnouncementWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AnnouncementWindow : Window
    { 
        public AnnouncementWindow()
        {
            InitializeComponent();

            try
            {
                // An exception is swallowed here, for instance when Prop.MainWindow is null, and
                // the window then opens without an owner.
                if (Prop.MainWindow.IsLoaded)
                {
                    Owner = Prop.MainWindow;
                }
            } catch (Exception) { }
            

            if (Prop.MainWindow != null)
            {
                Icon = Prop.MainWindow.Icon;
            }

            // Falls back to the app logo under the dictionaries path when the main window supplies
            // no icon.
            if (Icon == null)
            {
                Uri url = new Uri(Prop.AppDictionariesAPath + "Images\\AppLogo.ico", UriKind.RelativeOrAbsolute);
                Icon = BitmapFrame.Create(url);
            }

            Closing += AnnouncementWindow_Closing;
            btn_close.Click += btn_close_Click;

            if (MainContent.AppExtendedResources == "Dark")
            {
                scrollViewer.Background = new BrushConverter().ConvertFromString("#2D2D30") as SolidColorBrush;
            }

            // The is-patterns in OnApplyTemplate skip any template part that is not found, so this
            // call is harmless when none is present.
            OnApplyTemplate();
        }


        private void AnnouncementWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                this.Hide();
                Application.Current.MainWindow.Activate();
                // Cancel is set last, so if hiding or activating throws, the close goes ahead.
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public override void OnApplyTemplate()
        {
            // These hook the custom template's close button and title bar, so the chrome closes by
            // hiding and the title bar drags the window.
            if (this.GetTemplateChild("PART_Close") is Button close)
            {
                close.Click += new RoutedEventHandler(btn_close_Click);
            }

            if (this.GetTemplateChild("PART_TITLEBAR") is Border border)
            {
                border.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Hide();
                Application.Current.MainWindow.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void AddMessage(string date, string time , string title , string msg , string url)
        {
            try
            {
                AnnouncementItem myBtn = new AnnouncementItem();

                myBtn.txt_date.Text = date;
                myBtn.txt_time.Text = time;

                // A plain substring check: any of these markers selects HTML. For example,
                // "A<br>B" is rendered in the browser, while "A B" goes to the rich text box.
                if (msg.Contains("<br") || msg.Contains("&nbsp") || msg.Contains("<p") || msg.Contains("<a") || msg.Contains("<img"))
                {
                    myBtn.webBrowser.Visibility = Visibility.Visible;

                    // The meta tag makes NavigateToString decode the content as UTF-8.
                    string html = "<meta http-equiv='Content-Type' content='text/html;charset=UTF-8'>";

                    if (MainContent.AppExtendedResources == "Dark")
                    {
                        html += "<body bgcolor='#333337' scroll='no'>";
                        html += "<font size='2' color='#D1D1D1'>";

                    } else
                    {
                        html += "<body scroll='no'>";
                        html += "<font size='2'>";
                    }
                   
                    // On the HTML path the url argument is not shown and the item's url stays
                    // empty.
                    if (!string.IsNullOrEmpty(title))
                    {
                        html += title;
                        html += "<br><br>";
                    }

                    html += msg;
                    html += "</font>";
                    html += "</body>";

                    myBtn.webBrowser.NavigateToString(html);

                } else
                {
                    myBtn.richTextBox.Visibility = Visibility.Visible;

                    if (!string.IsNullOrEmpty(title))
                    {
                        // A non-empty title is placed above the message, separated by one blank
                        // line.
                        msg = title + Environment.NewLine + Environment.NewLine + msg;
                    }

                    myBtn.paragraph_info.Inlines.Add(new System.Windows.Documents.Run(msg));
                    myBtn.paragraph_url.Inlines.Add(new System.Windows.Documents.Run(url));
                    myBtn.url = url;

                    // The top margin separates the link from the text only when there is a link.
                    if (url != "")
                    {
                        myBtn.paragraph_url.Margin = new Thickness(0, 10, 0, 0);
                    }
                    else
                    {
                        myBtn.paragraph_url.Margin = new Thickness(0, 0, 0, 0);
                    }
                }

                // Inserting at index 0 places each new item above the earlier ones.
                stackPanel.Children.Insert(0, myBtn);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        public void ClearMessage()
        {
            try
            {
                stackPanel.Children.Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                switch (e.Key)
                {
                    // Escape and Return both hide the window, just like the close button.
                    case Key.Escape:
                    case Key.Return:
                        this.Hide();
                        Application.Current.MainWindow.Activate();
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
