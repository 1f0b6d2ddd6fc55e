/*
 * Hosts the system settings screen, where a side list of six buttons chooses which shared page
 * from MainContent fills the Context area. Each button's numeric Tag is parsed and passed to
 * ShowPage. ShowPage resets every button to the plain style, then marks the chosen one selected
 * and swaps the content. The first Loaded event shows the trading page by default unless ShowPage
 * has already run. The static self field exposes the most recently constructed instance.
 */
using APPManager.Helper;
using APPManager.SystemManager;
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// SystemSettingPage.xaml 的互動邏輯
    /// </summary>
    public partial class SystemSettingPage : UserControl
    {
        /// <summary>
        /// Each new instance overwrites this in its constructor, so it always refers to the latest
        /// page built.
        /// </summary>
        public static SystemSettingPage self;
        public SystemSettingPage()
        {
            InitializeComponent();
            self = this;
            this.Loaded += SystemSettingPage_Loaded;
            // PreviewMouseDown fires in the tunneling phase, ahead of the button's own click
            // handling. All six buttons share one handler that routes by Tag.
            btn_trade.PreviewMouseDown += new MouseButtonEventHandler(btn_PreviewMouseDown);
            btn_quote.PreviewMouseDown += new MouseButtonEventHandler(btn_PreviewMouseDown);
            btn_system.PreviewMouseDown += new MouseButtonEventHandler(btn_PreviewMouseDown);
            btn_help.PreviewMouseDown += new MouseButtonEventHandler(btn_PreviewMouseDown);
            btn_tradeGroup.PreviewMouseDown += new MouseButtonEventHandler(btn_PreviewMouseDown);
            btn_workSpace.PreviewMouseDown += new MouseButtonEventHandler(btn_PreviewMouseDown);
            btn_tradeGroup.Visibility = Visibility.Visible;
        }

        private void SystemSettingPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is reattached to the visual tree. The flag
            // limits the default selection to the first time. ShowPage also clears it, so a page
            // chosen before loading is not replaced.
            if (firstLoad)
            {
                firstLoad = false;
                btn_trade.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                Context.Content = MainContent.page3;
            }
            // If either setting matches, the side column is widened to a fixed 251 units;
            // otherwise the XAML width stays.
            if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                grid1.ColumnDefinitions[0].Width = new GridLength(251);
            }
        }
        private void btn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Button c = sender as Button;
            // Tag must hold an integer string, or the parse throws. For example, Tag "3" shows the
            // system page.
            ShowPage(Int32.Parse(c.Tag.ToString()));
        }

        /// <summary>
        /// True until the first Loaded event or the first ShowPage call.
        /// </summary>
        bool firstLoad = true;

        public void ShowPage(int page)
        {
            firstLoad = false;
            // All six styles are reset first, so only the button chosen below ends up highlighted.
            btn_trade.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
            btn_quote.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
            btn_system.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
            btn_help.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
            btn_tradeGroup.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
            btn_workSpace.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
            // Page numbers map to MainContent pages as follows: 1 to page3, 2 to page4, 3 to
            // page5, 5 to page6, 6 to page10 and 7 to page11.
            switch (page)
            {
                case 1:
                    Context.Content = MainContent.page3;
                    btn_trade.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                    break;
                case 2:
                    Context.Content = MainContent.page4;
                    btn_quote.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                    break;
                case 3:
                    Context.Content = MainContent.page5;
                    btn_system.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                    break;
                case 5:
                    Context.Content = MainContent.page6;
                    btn_help.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                    break;
                case 6:
                    Context.Content = MainContent.page10;
                    btn_tradeGroup.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                    break;
                case 7:
                    Context.Content = MainContent.page11;
                    btn_workSpace.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                    break;
                // Any other value, including 4, falls back to the trading page, the same as case
                // 1.
                default:
                    Context.Content = MainContent.page3;
                    btn_trade.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                    break;
            }
        }
    }
}
