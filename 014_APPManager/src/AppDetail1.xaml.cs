/*
 * Code-behind for a detail view with a clipped description, a button that reveals the full text,
 * and a horizontally scrolling strip of screenshots. ClearData undoes the reveal and resets both
 * scroll positions.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>
    /// AppDetail1.xaml 的互動邏輯
    /// </summary>
    public partial class AppDetail1 : UserControl
    {
        /// <summary>
        /// Every constructor call overwrites this, so it refers to the most recently created
        /// instance.
        /// </summary>
        public static AppDetail1    self;

        public AppDetail1()
        {
            InitializeComponent();
            self = this;

            btn_showAll.Click += btn_showAll_Click;
            //座標改變時更改樣式
            text_description.SizeChanged += text_description_SizeChanged;
        }

        public void GetEllipsing()
        {
            // Invoke writes the method's out values back into the parameters array, and the fifth
            // slot is read as the count of ellipsed characters.
            MethodInfo getLineDetailsMethod = typeof(TextBlock).GetMethod("GetLineDetails", BindingFlags.NonPublic | BindingFlags.Instance);
            object[] parameters = { 0, 0, 0, 0, 0 };
            getLineDetailsMethod.Invoke(text_description, parameters);
            int ellipsisNum = (int)parameters[4];
            if (ellipsisNum > 0)
            {
                MessageBox.Show("Ellipsing");
            }
            else
            {
                MessageBox.Show("No Ellipsing.");
            }
        }

        /// <summary>
        /// The button shows only when the actual height is exactly 88; any other height hides it.
        /// </summary>
        private void text_description_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //為三行高度時，將顯示全部按鈕打開
            if (text_description.ActualHeight == 88)
            {
                btn_showAll.Visibility = Visibility.Visible;
            }
            else
            {
                btn_showAll.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Replacing the clipped text with a full-width space can change its height, which re-runs
        /// SizeChanged for the button.
        /// </summary>
        private void btn_showAll_Click(object sender, RoutedEventArgs e)
        {
            scrollViewer_descriptionAll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            text_description_all.Visibility = Visibility.Visible;
            text_description.Text = "　";
        }

        /// <summary>
        /// Screenshots are removed and both viewers return to the start, so the next content opens
        /// at the top-left.
        /// </summary>
        public void ClearData()
        {
            text_description.Text = "　";
            text_description_all.Text = "　";
            stackPanel_screenShot.Children.Clear();
            scrollViewer_descriptionAll.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            text_description_all.Visibility = Visibility.Hidden;

            scrollViewer_descriptionAll.ScrollToHome();
            scrollViewer_image.ScrollToHome();
        }

        private void scrollViewer_image_MouseLeave(object sender, MouseEventArgs e)
        {
            scrollViewer_image.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        private void scrollViewer_image_MouseEnter(object sender, MouseEventArgs e)
        {
            scrollViewer_image.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// A positive delta (wheel up) moves one line left; zero or negative moves right. Handling
        /// the preview event stops the wheel from also scrolling vertically.
        /// </summary>
        private void scrollViewer_image_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer sv = sender as ScrollViewer;
            if (e.Delta > 0)
            {
                sv.LineLeft();
            }
            else
            {
                sv.LineRight();
            }
            e.Handled = true;
        }
    }
}
