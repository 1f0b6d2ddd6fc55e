/*
 * A row in the popup's list of running apps that keeps its Process, app id, display name and pid.
 * Clicking anywhere on the row closes the favorites popup, then passes the process's main window
 * handle to Win32 to show it and bring it to the foreground.
 */
using I4Framework;
using I4Framework.Serializable;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FavoriteApps
{
    /// <summary>
    /// ProcessItem.xaml 的交互逻辑
    /// </summary>
    public partial class ProcessItem : UserControl
    {
        public int pid;
        public string appid = "";
        public string appname = "";
        public Process process;

        public ProcessItem(Process p, string id, string name, int process_id)
        {
            InitializeComponent();
            process = p;
            appid = id;
            appname = name;
            pid = process_id;
            text.Text = appname;
            this.MouseLeftButtonUp += ProcessItem_MouseLeftButtonUp;
        }

        private void ProcessItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Any failure, including one from reading MainWindowHandle, is only logged. The popup
            // has already been closed by then, so a failing click just dismisses it.
            try
            {
                UserControl1.self.floatingTip.IsOpen = false;
                Win32.ShowWindowAsync(process.MainWindowHandle, 9);
                Win32.SetForegroundWindow(process.MainWindowHandle);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
