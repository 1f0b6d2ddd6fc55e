using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// The side menu of the second app manager (NewAppManager "2" or layout "4"): the app list
    /// and management pages (each with a selected form, btn1_2 and btn2_2) and the system update.
    /// </summary>
    public class MenuBar2 : UserControl
    {
        public static MenuBar2 self = null;

        public Button btn1;
        public Button btn1_2;
        public Button btn2;
        public Button btn2_2;
        public Button btn4;

        public MenuBar2()
        {
            self = this;
            btn1 = PageButton(Func.GetResource("APPM.k1701", "APP List").ToString(), 1);
            btn1_2 = PageButton(Func.GetResource("APPM.k1701", "APP List").ToString(), 1);
            btn2 = PageButton(Func.GetResource("APPM.k1702", "APP Manage").ToString(), 2);
            btn2_2 = PageButton(Func.GetResource("APPM.k1702", "APP Manage").ToString(), 2);
            btn1_2.Visibility = Visibility.Collapsed;
            btn2_2.Visibility = Visibility.Collapsed;

            btn4 = new Button { Content = Func.GetResource("APPM.k1704", "System Update").ToString(), Visibility = Visibility.Collapsed };
            btn4.Click += (s, e) =>
            {
                MainContent.self.UpdateConfirmDialogCount++;
                DialogWindow dw = new DialogWindow(1, true, "", "", true);
                dw.ShowDialog();
            };

            StackPanel panel = new StackPanel();
            foreach (Button button in new[] { btn1, btn1_2, btn2, btn2_2, btn4 })
            {
                panel.Children.Add(button);
            }
            Content = panel;
            Loaded += (s, e) => Visibility = MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4" ? Visibility.Visible : Visibility.Collapsed;
        }

        private static Button PageButton(string caption, int page)
        {
            Button button = new Button { Content = caption };
            button.Click += (s, e) => MainContent.self.ShowPage(page);
            return button;
        }
    }
}
