/*
 * Shows one notification toast inside the notifyWin panel and, when it is clicked, removes itself
 * and opens the screen that matches its message. Its public fields are read when it loads or is
 * clicked. msgType picks the target, but a missing login overrides it, and a version notice for
 * appmanager, tcore or settingfile opens an update dialog instead. StartHideTimer arms a one-shot
 * auto-hide, and HideSelf, which the timer, the click and the close image all use, removes the
 * toast on the UI thread and closes the panel once it is empty.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;

namespace APPManager
{
    /// <summary>
    /// SystemTrayMessageBox.xaml 的互動邏輯
    /// </summary>
    public partial class SystemTrayMessageBox : UserControl
    {
        public string appid = "";
        public string ver = "";
        /// <summary>
        /// Routing code read by the click handler: 1, 2, 5 and 6 have fixed targets, and other
        /// values fall through to the version and default checks.
        /// </summary>
        public string msgType = "0";
        /// <summary>
        /// Shown in parentheses on load unless empty, so the default value appears as (0).
        /// </summary>
        public string msgCode = "0";
        public string brokerName = "";
        public string account = "";
        public DateTime dateTime;
        Timer hideTimer = null;
        public SystemTrayMessageBox()
        {
            this.InitializeComponent();
            this.MouseLeftButtonUp += SystemTrayMessageBox_MouseLeftButtonUp;
            this.Loaded += SystemTrayMessageBox_Loaded;
            
        }

        private void SystemTrayMessageBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (msgCode != "")
            {
                txt_msgcode.Text = "(" + msgCode + ")";
            }
        }

        private void SystemTrayMessageBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HideSelf(null);
                // An empty login_id takes priority over every msgType and brings back the login
                // window.
                if (MainContent.login_id == "")
                {
                    MainContent.loginWin.WindowState = WindowState.Normal;
                    MainContent.loginWin.Show();
                }
                else if(msgType == "1")
                {
                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                    MainContent.self.ShowPage(3, 2);
                    // The main window is shown and activated only when MainWindowPostfix is not 4.
                    if (MainContent.MainWindowPostfix != "4")
                    {
                        Application.Current.MainWindow.Show();
                        Application.Current.MainWindow.Activate();
                    }
                }
                else if(msgType == "2")
                {
                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                    MainContent.self.ShowPage(3, 1, brokerName, account);
                    if (MainContent.MainWindowPostfix != "4")
                    {
                        Application.Current.MainWindow.Show();
                        Application.Current.MainWindow.Activate();
                    }
                }
                else if(msgType == "5")
                {
                    MainContent.self.ShowSystemMessageLog();
                    MainContent.systemMessageLogViewer.ChangeType(5);
                }
                else if(msgType == "6")
                {
                }
                else if (ver != "" && (appid.ToLower() == "appmanager" || appid.ToLower() == "tcore" || appid.ToLower() == "settingfile"))
                {
                    // For a version notice about one of the three listed apps, the click counts
                    // the update dialog and shows it modally. The dialog is owned by the main
                    // window when that window is allowed and loaded, and is made topmost
                    // otherwise.
                    MainContent.self.UpdateConfirmDialogCount++;
                    DialogWindow dialog = new DialogWindow(1);
                    if (MainContent.DoNotShowMainWindow != "1")
                    {
                        if (Application.Current.MainWindow.IsLoaded == true)
                        {
                            dialog.Owner = Application.Current.MainWindow;
                            Application.Current.MainWindow.Activate();
                        }
                        else
                        {
                            dialog.Topmost = true;
                        }
                    }
                    else
                    {
                        dialog.Topmost = true;
                    }
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dialog.ShowDialog();
                }
                else if(MainContent.ShowApps == "1")
                {
                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                    MainContent.self.ShowPage(1, 1);
                    if (MainContent.MainWindowPostfix != "4")
                    {
                        Application.Current.MainWindow.Show();
                        Application.Current.MainWindow.Activate();
                    }
                }
                else
                {
                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                    Application.Current.MainWindow.Show();
                    Application.Current.MainWindow.Activate();
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void StartHideTimer(int time)
        {
            hideTimer = new Timer(new TimerCallback(HideSelf), null, time, 0);
        }
        
        public void HideSelf(Object state)
        {
            // Disposing the timer here stops a pending auto-hide when the toast is closed by a
            // click first.
            if(hideTimer != null)
            {
                hideTimer.Dispose();
                hideTimer = null;
            }
            // Removal touches WPF elements, so it is posted to the dispatcher, and callers on the
            // timer thread return at once.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
            {
                try
                {
                    // Only a toast still inside a StackPanel is removed, so a second HideSelf call
                    // finds no parent and does nothing.
                    StackPanel parent = this.Parent as StackPanel;
                    if (parent != null)
                    {
                        try
                        {
                            this.MouseLeftButtonUp -= SystemTrayMessageBox_MouseLeftButtonUp;
                            parent.Children.Remove(this);
                            image.Source = null;

                            // When the last toast goes, StaysOpen is turned off before IsOpen so
                            // the panel actually closes.
                            if (parent.Children.Count == 0)
                            {
                                MainContent.notifyWin.StaysOpen = false;
                                MainContent.notifyWin.IsOpen = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
        }

        private void image_close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.MouseLeftButtonUp -= SystemTrayMessageBox_MouseLeftButtonUp;
                HideSelf(null);
                // Marks the click as handled so it does not also reach the toast's own click
                // handling and trigger navigation.
                e.Handled = true;
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
