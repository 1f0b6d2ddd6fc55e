using APPManager;
using System;
using System.Windows;
using System.Windows.Controls;

namespace APPManager {
    /// <summary>
    /// CefWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CEFWindow : Window {
        /*
         * cef브라우저 팝업용창
         */

        public CEFWindow(string url) {
            InitializeComponent();

            this.Closed += CEFWindow_Closed;

            this.DataContext = new MainViewModel();
            // Reuses the main window's icon. Application.Current.MainWindow must already be set
            // when this window is constructed.
            this.Icon = Application.Current.MainWindow.Icon;
            // The page is shown in a WebBrowser filling the grid, as ShowWebPage shows its pages.
            WebBrowser browser = new WebBrowser();
            grid.Children.Add(browser);
            browser.Navigate(url);
        }

        private void CEFWindow_Closed(object sender, EventArgs e) {
        }
    }
}
