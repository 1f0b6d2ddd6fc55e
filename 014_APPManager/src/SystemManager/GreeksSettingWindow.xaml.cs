/*
 * Hosts three Greeks settings pages, one per option category, in a frame, with a list box choosing
 * which page is shown. The constructor builds the pages from the same localized labels it puts in
 * the list, so list index 0, 1 and 2 map to the futures, stock and index pages. Apply saves all
 * three pages, including ones never displayed, and closes the window; restore reloads only the
 * page currently shown. The window also wires a close button and a draggable title bar from its
 * template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>
    /// GreeksSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class GreeksSettingWindow : Window
    {
        /// <summary>
        /// These fields are static, so all instances of this window share them, and each
        /// constructor call replaces all three.
        /// </summary>
        static GreeksSettingPage1 page1;
        static GreeksSettingPage1 page2;
        static GreeksSettingPage1 page3;
        public GreeksSettingWindow(string name = "")
        {
            this.InitializeComponent();
            //"Future Options"
            string FutureOptions = I4Framework.Func.GetResource("SM.k149", "Future Options").ToString(); 
            //"Stock Options"
            string StockOptions = I4Framework.Func.GetResource("SM.k150", "Stock Options").ToString(); 
            //"Index Options"
            string IndexOptions = I4Framework.Func.GetResource("SM.k151", "Index Options").ToString(); 
            // Each page key is the same string added to the list box below, which lets the name
            // argument select the matching entry.
            page1 = new GreeksSettingPage1(FutureOptions);
            page2 = new GreeksSettingPage1(StockOptions);
            page3 = new GreeksSettingPage1(IndexOptions);
            this.listBox.Items.Add(FutureOptions);
            this.listBox.Items.Add(StockOptions);
            this.listBox.Items.Add(IndexOptions);
            this.Loaded += GreeksSettingWindow_Loaded;
            // Subscribed before SelectedIndex is set below, so that first assignment fires the
            // handler and puts a page in the frame.
            this.listBox.SelectionChanged += listBox_SelectionChanged;
            this.btn_apply.Click += btn_apply_Click;
            this.btn_restore.Click += btn_restore_Click;

            int selectIndex = 0;
            // name must match a list entry exactly. With no match or an empty name, the first
            // entry (futures) is selected; if entries repeat, the last match wins.
            if (name != "")
            {
                foreach (string item in this.listBox.Items)
                {
                    if (item == name)
                    {
                        selectIndex = this.listBox.Items.IndexOf(item);
                    }
                }
            }

            this.listBox.SelectedIndex = selectIndex;

            if (I4Framework.Prop.MainWindow != null)
            {
                this.Icon = I4Framework.Prop.MainWindow.Icon;
            }

            // Falls back to the application logo file when the main window is absent or has no
            // icon.
            if (this.Icon == null)
            {
                Uri resourceLocater = new Uri(I4Framework.Prop.AppDictionariesAPath + "Images\\AppLogo.ico", UriKind.RelativeOrAbsolute);
                this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(resourceLocater);
            }
            // Only the exact value Dark switches to the dark window style.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = I4Framework.Func.GetResource("BlackWindow", null) as Style;
            }
        }

        void GreeksSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.listBox.Focus();
        }

        /// <summary>
        /// Rereads stored settings into the visible page only, dropping its unsaved edits; edits on
        /// the other two pages stay pending.
        /// </summary>
        void btn_restore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GreeksSettingPage1 page = this.frame.Content as GreeksSettingPage1;
                if (page != null)
                {
                    page.GetGreeksSetting();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ALERT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves the three pages in order. Each SetGreeksSetting logs its own failures, and Close
        /// runs even if this block catches one.
        /// </summary>
        void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                page1.SetGreeksSetting();
                page2.SetGreeksSetting();
                page3.SetGreeksSetting();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ALERT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            this.Close();
        }

        void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Indices outside 0 to 2, such as -1 when the selection is cleared, leave the
                // current page in the frame.
                switch (this.listBox.SelectedIndex)
                {
                    case 0:
                        this.frame.Content = page1;
                        break;
                    case 1:
                        this.frame.Content = page2;
                        break;
                    case 2:
                        this.frame.Content = page3;
                        break;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ALERT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hooks up the template's close button and title bar. If a template lacks either named
        /// part, that behavior is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button button = this.GetTemplateChild("PART_Close") as Button;
            if (button != null)
            {
                button.Click += new RoutedEventHandler(this.btn_close_Click);
            }
            Border border = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (border != null)
            {
                border.MouseLeftButtonDown += new MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
            }

        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left mouse button is no longer pressed; the exception
                // is logged instead of escaping the handler.
                this.DragMove();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ALERT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ALERT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
