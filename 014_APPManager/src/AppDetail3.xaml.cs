/*
 * Code-behind for a panel with a version entry and an expandable list. Clicking the show-all text
 * hides it and reveals the list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>
    /// AppDetail3.xaml 的互動邏輯
    /// </summary>
    public partial class AppDetail3 : UserControl
    {
        public static AppDetail3    self;

        public AppDetail3()
        {
            InitializeComponent();
            self = this;

            text_showAll.MouseLeftButtonUp += text_showAll_MouseLeftButtonUp;
        }

        private void text_showAll_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            text_showAll.Visibility = Visibility.Hidden;
            stackPanel_all.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Both the show-all text and the list end up hidden, so the text stays hidden until other
        /// code shows it again.
        /// </summary>
        public void ClearData()
        {
            versionUpdateInfo.text_version.Text = "";
            versionUpdateInfo.text_info.Text = "";
            stackPanel_all.Children.Clear();
            text_showAll.Visibility = Visibility.Hidden;
            stackPanel_all.Visibility = Visibility.Hidden;
        }
    }
}
