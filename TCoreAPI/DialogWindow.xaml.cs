using System.Windows;
using System.Windows.Controls;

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

        /// <summary>
        /// A coded notice (the order manager's): its text is the client's resource
        /// "TCoreAPI.Dialog.k&lt;type&gt;", which callers add to or replace through text1; it has
        /// an OK button only, none when showButton is false. appName and param1 are the
        /// launcher dialog's fill-ins, which these callers leave empty.
        /// </summary>
        public DialogWindow(int type, bool showButton, string appName = "", string param1 = "") : this(false)
        {
            txtBlock1.Text = Util.Text("Dialog", type.ToString(), "");
            btn_no.Visibility = Visibility.Collapsed;
            btn_ok.Margin = new Thickness(0);
            if (!showButton)
            {
                btn_ok.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>The text of a coded notice (the same block as txtBlock1).</summary>
        public TextBlock text1 => txtBlock1;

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
