using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// The trade preferences (MainContent.tradePreference) in a window of their own, as an app
    /// asks for them (App_ShowTradePreferenceWindow). The page is moved here from wherever it
    /// was shown; closing only hides the window.
    /// </summary>
    public class TradePreferenceWindow : Window
    {
        public TradePreferenceWindow()
        {
            Title = Func.GetResource("APPM.k2601", "Trade Preference").ToString();
            Width = 600;
            Height = 450;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (Prop.MainWindow != null && Prop.MainWindow.IsLoaded)
            {
                Icon = Prop.MainWindow.Icon;
            }
            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow") as Style;
            }
            Activated += (s, e) => ShowPage();
            Closing += (s, e) =>
            {
                e.Cancel = true;
                Hide();
            };
        }

        private void ShowPage()
        {
            TradePreference page = MainContent.tradePreference;
            if (page == null || Content == page)
            {
                return;
            }
            if (page.Parent is ContentControl owner)
            {
                owner.Content = null;
            }
            else if (page.Parent is Decorator decorator)
            {
                decorator.Child = null;
            }
            page.Reload();
            Content = page;
        }
    }
}
