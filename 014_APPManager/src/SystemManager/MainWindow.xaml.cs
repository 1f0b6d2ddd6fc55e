/*
 * Hosts the main window, which switches one content area among four pages. All four pages are
 * created once in the constructor and kept for the window's lifetime, so each page keeps its state
 * between switches. The static self field exposes the most recently constructed window so other
 * code can call ShowPage, and the close button only hides the window.
 */
using I4Framework;
using System;
using System.Windows;

namespace APPManager.SystemManager
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        public static MainWindow self;
        private TradeAccount page1;
        private QuoteAccount page2;
        private Setting page3;
        private Help page4;
        public MainWindow()
        {
            InitializeComponent();

            // Published before the pages are built, so code running during page construction can
            // already reach this window.
            self = this;
            // btn click
            btn1.Click += new RoutedEventHandler(btn_Click);
            btn2.Click += new RoutedEventHandler(btn_Click);
            btn3.Click += new RoutedEventHandler(btn_Click);
            btn4.Click += new RoutedEventHandler(btn_Click);

            // 預設頁 (只show page1, 訊息要同步) 
            
            page1 = new TradeAccount();
            page2 = new QuoteAccount();
            page3 = new Setting();
            page4 = new Help();

            border.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(border_MouseLeftButtonDown);
            btn_min.Click += new RoutedEventHandler(btn_min_Click);
            btn_close.Click += new RoutedEventHandler(btn_close_Click);

            // The trade account page is the one shown first.
            Context.Content = page1;
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Hide keeps the window and its pages alive, so the window can be shown again without
            // rebuilding anything.
            this.Hide();
        }

        private void btn_min_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        void border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;
            // Each nav button's Tag holds its page number as text; e.g. Tag "3" shows page3. A Tag
            // that is not an integer makes int.Parse throw.
            ShowPage(int.Parse(btn.Tag.ToString()));
        }

        public void ShowPage(int page)
        {
            // Numbers outside 1 to 4 match no case and leave the current page showing.
            switch (page)
            {
                case 1:
                    Context.Content = page1;
                    break;
                case 2:
                    Context.Content = page2;
                    break;
                case 3:
                    Context.Content = page3;
                    break;
                case 4:
                    Context.Content = page4;
                    break;
            }
        }
    }
}
