/*
 * Asks the user for a child window name. The default name comes from a localized resource, with
 * the given count appended when it is positive. The dark window style is applied when the app
 * theme is "Dark". The dialog closes with DialogResult true from OK, and with false from Cancel,
 * the Escape key or the template's close button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using WidgetsContainer.ViewModels;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// AddNewWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddNewWindow : Window
    {
        public AddNewWindow(int count)
        {
            InitializeComponent();

            // Making the main window the owner keeps this dialog above it.
            this.Owner = Application.Current.MainWindow;

            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
           
            // Called by hand after the style may have been swapped, so that the close button of
            // the current template gets wired.
            OnApplyTemplate();

            if (count > 0)
            {
                // With the fallback text and a count of 3 this gives "Child Window3", with no
                // space before the number.
                this.textBox_name.Text = Func.GetResource("WidgetsContainer.AddChildWindow.ChildName", "Child Window").ToString() + count;
            }
            else

                this.textBox_name.Text = Func.GetResource("WidgetsContainer.AddChildWindow.ChildName", "Child Window").ToString();
            
            this.KeyDown += new System.Windows.Input.KeyEventHandler(AddNewWindow_KeyDown);
        }
        void AddNewWindow_KeyDown(object sender,System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Escape reuses the Cancel handler; passing null event args works because that
                // handler never reads them.
                this.btn_cancel_Click(this.btn_cancel, null);
            }
        }
        public override void OnApplyTemplate()
        {
            Button btn_Close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_Close != null)
            {
                btn_Close.Click += new RoutedEventHandler(btn_cancel_Click);
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void textBox_name_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Disabling OK on empty text means the dialog can only be confirmed with some name
            // typed.
            if (String.IsNullOrEmpty(this.textBox_name.Text))
            {
                this.btn_ok.IsEnabled = false;
            }
            else
            {
                this.btn_ok.IsEnabled = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
            this.textBox_name.Focus();
        }
    }
}
