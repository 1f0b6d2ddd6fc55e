using System.Windows;

namespace TCoreAPI
{
    /// <summary>
    /// The client's message box. ShowDialog gives true for OK and false for No (or closing the
    /// window with Esc); closing it from the title bar leaves DialogResult null.
    /// </summary>
    public partial class DialogWindow : Window
    {
        /// <param name="showCheckBox">Shows checkBox under the text.</param>
        public DialogWindow(bool showCheckBox = false)
        {
            InitializeComponent();
            if (showCheckBox)
            {
                checkBox.Visibility = Visibility.Visible;
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            CloseWith(true);
        }

        private void btn_no_Click(object sender, RoutedEventArgs e)
        {
            CloseWith(false);
        }

        // DialogResult can only be set on a window shown with ShowDialog; one shown with Show
        // just closes.
        private void CloseWith(bool result)
        {
            try
            {
                DialogResult = result;
            }
            catch (System.InvalidOperationException)
            {
                Close();
            }
        }
    }
}
