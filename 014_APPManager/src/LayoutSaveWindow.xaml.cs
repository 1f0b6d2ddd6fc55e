/*
 * A modal window that asks for the name of a layout to save. It proposes "WorkspaceN", where N is
 * one more than the number of AppLayout_* files under AppUsersRootPath. When loaded, it grays the
 * main window and selects the proposed name. OK closes the window with a true result only when the
 * text is not empty, and Cancel closes it with false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;

namespace APPManager
{
    /// <summary>
    /// LayoutSaveWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LayoutSaveWindow : Window
    {
        public LayoutSaveWindow()
        {
            this.InitializeComponent();
            if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
            {
                this.Owner = Application.Current.MainWindow;
            }
            this.btn_cancel.Click += btn_cancel_Click;
            this.btn_ok.Click += btn_ok_Click;
            this.Loaded += LayoutSaveWindow_Loaded;

            DirectoryInfo dir = new DirectoryInfo(I4Framework.Prop.AppUsersRootPath);
            FileInfo[] files = dir.GetFiles("AppLayout_*");

            // With 2 layout files, this checks AppRootPath + "AppLayout_Workspace3.txt"; if that
            // file exists, the proposed name becomes "Workspace3-2".
            if (File.Exists(I4Framework.Prop.AppRootPath + "AppLayout_Workspace" + (files.Length + 1) + ".txt"))
            {
                this.textBox.Text = "Workspace" + (files.Length + 1) + "-2";
            }
            else
            {
                this.textBox.Text = "Workspace" + (files.Length + 1);
            }
        }

        private void LayoutSaveWindow_Loaded(object sender, RoutedEventArgs e)
        {
            MainContent.GrayWindow(true);

            this.textBox.Focus();
            // All text is selected so that typing replaces the proposed name.
            this.textBox.SelectAll();          
        }
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // With empty text, DialogResult stays unset and the window remains open.
            if (this.textBox.Text.Length > 0)
            {
                this.DialogResult = true;
            }
        }
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
