/*
 * Event handlers for a settings page: power options, the tray message time, option rows, moving
 * the history data folder, password change, and closing processes under the MC install folders.
 * Each toggle row flips its CheckBox and then calls that box's Click handler, which stores "1" or
 * "0" through Func.SetAppCommonProperty. A history folder move runs from
 * Grid_cachePath_MouseLeftButtonUp, which checks write access and free space, to MoveDBFiles,
 * which stops TickDownloader and picks copy or move, to CopyFolderContents. There a new thread
 * transfers the files while a DispatcherTimer on the UI thread shows progress, and TickDownloader
 * is restarted when the worker ends. The worker and the UI thread share copy_count, copy_done and
 * flag_abort_db_move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using I4Framework;
using TCoreAPI;
using System.Diagnostics;
using System.Management;
using System.Windows.Threading;
using System.IO;
using System.Threading;
using Xceed.Wpf.Toolkit;


namespace APPManager.SystemManager
{
    /// <summary>
    /// Setting.xaml 的互動邏輯
    /// </summary>
    public partial class Setting : UserControl
    {
        #region 電源設定

        // 防止系統睡眠
        private void checkBox_noScreenSaver_Click(object sender, RoutedEventArgs e)
        {
            // Any failure while storing or applying the setting is logged with its stack trace
            // instead of reaching WPF.
            try
            {
                // IsChecked is a bool?, so comparing with true treats both false and null
                // (indeterminate) as unchecked, which stores "0".
                if (checkBox_noScreenSaver.IsChecked == true)
                {
                    // 不自動休眠
                    Func.SetAppCommonProperty("NoScreenSaver", "1");
                }
                else
                {
                    // 需要自動休眠
                    Func.SetAppCommonProperty("NoScreenSaver", "0");
                }

                // This handler and checkBox_noSuspend_Click both end with this call, so a change
                // to either power box goes through the same SetNoSystemSuspend step after the
                // property is written.
                SetNoSystemSuspend();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 防止系統睡眠
        private void grid_noScreenSaver_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A click on the row rather than on the box flips the state by hand; null counts
                // as unchecked, so it becomes true.
                if (checkBox_noScreenSaver.IsChecked == true)
                {
                    checkBox_noScreenSaver.IsChecked = false;
                }
                else
                {
                    checkBox_noScreenSaver.IsChecked = true;
                }
                // Setting IsChecked in code does not raise the CheckBox Click event, so the
                // handler is called directly to store the new value; its null sender and args are
                // not read there.
                checkBox_noScreenSaver_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 防止顯示器關閉
        private void checkBox_noSuspend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_noSuspend.IsChecked == true)
                {
                    //不自動關閉螢幕顯示器
                    Func.SetAppCommonProperty("NoSuspend", "1");
                }
                else
                {
                    // 需要自動關閉螢幕顯示器
                    Func.SetAppCommonProperty("NoSuspend", "0");
                }

                SetNoSystemSuspend();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 防止顯示器關閉
        private void grid_noSuspend_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox_noSuspend.IsChecked == true)
                {
                    checkBox_noSuspend.IsChecked = false;
                }
                else
                {
                    checkBox_noSuspend.IsChecked = true;
                }
                // Same flip-then-call pattern as the screen-saver row: without this call the
                // flipped state would not be stored.
                checkBox_noSuspend_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion 電源設定

        #region 系統設定

        /// <summary>
        /// Reads the IntegerUpDown value in seconds, keeps it at least 1, and saves it in
        /// milliseconds both in MainContent.SystemTrayMessageTimeout and as a common property.
        /// </summary>
        private void intUpDown_messageDuration_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // Value is a nullable int; if the box is cleared the cast throws, the catch logs
                // it and the previous timeout stays in place.
                int intValue = (int)intUpDown_messageDuration.Value;
                // Example: 0 or -3 becomes 1, so the tray message lasts 1000 ms; 5 gives 5000 ms.
                if (intValue < 1)
                {
                    intValue = 1;
                }
                MainContent.SystemTrayMessageTimeout = intValue * 1000;
                // The stored text is the millisecond value, e.g. "5000", not the seconds shown in
                // the box.
                Func.SetAppCommonProperty("SystemTrayMessageTimeout", MainContent.SystemTrayMessageTimeout.ToString());
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 接收Beta版本通知
        private void grid_updateBeta_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox2.IsChecked == true)
                {
                    checkBox2.IsChecked = false;
                }
                else
                {
                    checkBox2.IsChecked = true;
                }
                // As with the other rows, the programmatic change raises no Click, so the box's
                // handler is run here.
                checkBox2_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 有新版可更新時通知
        private void grid_systemUpdateNotify_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox21.IsChecked == true)
                {
                    checkBox21.IsChecked = false;
                }
                else
                {
                    checkBox21.IsChecked = true;
                }
                // Same pattern; checkBox21_Click is called by hand after the flip.
                checkBox21_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 自動下載更新
        private void grid_appUpdateNotify_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox11.IsChecked == true)
                {
                    checkBox11.IsChecked = false;
                }
                else
                {
                    checkBox11.IsChecked = true;
                }
                // Same pattern; checkBox11_Click is called by hand after the flip.
                checkBox11_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 記錄帳號
        private void Grid_rememberID_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox_saveid.IsChecked == true)
                {
                    checkBox_saveid.IsChecked = false;
                }
                else
                {
                    checkBox_saveid.IsChecked = true;
                }
                // This row flips checkBox_saveid and then runs checkBox_savepwd_Click, the same
                // handler the password row below uses.
                checkBox_savepwd_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 記錄密碼
        private void grid_rememberPwd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox_savepwd.IsChecked == true)
                {
                    checkBox_savepwd.IsChecked = false;
                }
                else
                {
                    checkBox_savepwd.IsChecked = true;
                }
                checkBox_savepwd_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 開啟程式時，開啟MC及MC Pro
        private void grid_autoRunMC_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox_autoRunMC.IsChecked == true)
                {
                    checkBox_autoRunMC.IsChecked = false;
                }
                else
                {
                    checkBox_autoRunMC.IsChecked = true;
                }
                // Note the capital C: the handler called is CheckBox_autoRunMC_Click.
                CheckBox_autoRunMC_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 自動登入
        private void grid_autoLogin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (checkBox_autologin.IsChecked == true)
                {
                    checkBox_autologin.IsChecked = false;
                }
                else
                {
                    checkBox_autologin.IsChecked = true;
                }

                checkBox_autologin_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 清除MC的帳號與密碼資訊
        private void grid_clearMC_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Row clicks reuse the button handlers; btn_clearMC_Click does not read its sender or
            // args, so null is passed.
            btn_clearMC_Click(null, null);
        }

        // 清除應用程式用戶資料
        private void grid_clearUserData_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            btn_clearUserData_Click(null, null);
        }

        // 清除應用程式配置資料
        private void grid_clearData_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            btn_clearData_Click(null, null);
        }

        private void Grid_autoTimeRevise_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (checkBox_autoTimeRevise.IsChecked == true)
            {
                checkBox_autoTimeRevise.IsChecked = false;
            }
            else
            {
                checkBox_autoTimeRevise.IsChecked = true;
            }
            // Calls the Click handler directly, since setting IsChecked in code raises no Click.
            CheckBox_autoTimeRevise_Click(null, null);
        }

        /// <summary>
        /// Picks a new folder for the history data and moves it there after four checks: a
        /// different folder, writable, room for all current data, and a 30 GiB reserve that only
        /// warns. Each refusal shows a DialogWindow and returns; a confirmed move goes to
        /// MoveDBFiles.
        /// </summary>
        private void Grid_cachePath_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The WinForms FolderBrowserDialog is disposed by the using block on every path
                // out of it, including the early returns.
                using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    // The browser starts at the current data folder only when it is set and
                    // exists; otherwise the dialog's default location is used.
                    if (MainContent.History_DataPath != null && Directory.Exists(MainContent.History_DataPath))
                    {
                        folderBrowserDialog.SelectedPath = MainContent.History_DataPath;
                    }
                    var result = folderBrowserDialog.ShowDialog();
                    // Any other result, such as Cancel, leaves everything unchanged.
                    if (result == System.Windows.Forms.DialogResult.OK || result == System.Windows.Forms.DialogResult.Yes)
                    {
                        var destinationFolder = folderBrowserDialog.SelectedPath;
                        // If History_DataPath is null the DirectoryInfo constructor throws and the
                        // outer catch logs it, so no move starts.
                        DirectoryInfo sourceFolder_Info = new DirectoryInfo(MainContent.History_DataPath);
                        DirectoryInfo new_path_Info = new DirectoryInfo(destinationFolder);

                        // FullName gives absolute paths, so choosing the folder already in use
                        // returns with no dialog; == is an ordinal, case-sensitive string compare.
                        if (sourceFolder_Info.FullName == new_path_Info.FullName)
                        {
                            return;
                        }

                        // 判斷目的地磁碟機是否為唯讀
                        bool IsWrite = false;
                        try
                        {
                            // A GUID name keeps the probe file from clashing with an existing
                            // file; writing it and then finding it on disk is the write test, and
                            // it is deleted straight away.
                            string temp_guid = Guid.NewGuid().ToString();
                            string txt_path = destinationFolder + "\\tcore_test_file_" + temp_guid + ".txt";
                            StreamWriter sw = new StreamWriter(txt_path);
                            sw.WriteLine("");
                            sw.Close();

                            if (File.Exists(txt_path))
                            {
                                IsWrite = true;
                                File.Delete(txt_path);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // Any exception in the probe, such as access denied on a read-only drive,
                        // leaves IsWrite false, so dialog 80 is shown and nothing moves.
                        if (IsWrite == false)
                        {
                            DialogWindow win = new DialogWindow(80, true);
                            try
                            {
                                // Window.GetWindow returns null when the control is not in a
                                // window; the resulting NullReferenceException goes to the catch,
                                // which centres the dialog on screen and shows it in the taskbar.
                                // The other dialogs here use the same owner logic.
                                Window mw = Window.GetWindow(this);
                                if (mw.IsLoaded)
                                {
                                    win.Owner = mw;
                                }
                                // With MainWindowPostfix "4" the dialog is centred on the screen
                                // even when it has an owner.
                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                win.ShowInTaskbar = true;
                            }
                            win.ShowDialog();
                            return;
                        }

                        // The chosen folder normally exists; if it was removed in the meantime,
                        // the method ends with nothing shown.
                        if (Directory.Exists(destinationFolder))
                        {
                            long db_size = 0;
                            if (Directory.Exists(MainContent.History_DataPath))
                            {
                                // db_size is the byte total of all files under the current data
                                // folder, or 0 if that folder does not exist.
                                db_size = DirSize(new DirectoryInfo(MainContent.History_DataPath));
                            }
                            // Only a drive-letter root is built: "E:\Data\Hist" gives "E:\". A
                            // path without a drive letter, such as a network share starting with
                            // two backslashes, gives a name that matches no drive.
                            string new_drive_path = destinationFolder.Substring(0, 1) + ":\\";

                            // GetTotalFreeSpace returns -1 when no ready drive has that name; then
                            // any db_size, even 0, is larger and dialog 81 refuses the move.
                            long free_space = GetTotalFreeSpace(new_drive_path);
                            Trace.WriteLine("db_size=" + db_size);
                            Trace.WriteLine("drive=" + new_drive_path);
                            Trace.WriteLine("free_space=" + free_space);
                            // Refuses when the whole current data would not fit, e.g. 12 GiB of
                            // data against 10 GiB free.
                            if (db_size > free_space)
                            {
                                DialogWindow win = new DialogWindow(81, true);
                                try
                                {
                                    Window mw = Window.GetWindow(this);
                                    if (mw.IsLoaded)
                                    {
                                        win.Owner = mw;
                                    }
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    win.ShowInTaskbar = true;
                                }
                                win.ShowDialog();
                                return;
                            }

                            // Free space, in whole GiB, that the destination should keep after the
                            // move.
                            int sefety_sapce = 30;//目的地至少保留的空間

                            // Integer division by 1024 three times floors to whole GiB:
                            // 32,212,254,719 bytes is one byte short of 30 GiB and gives 29, so
                            // warning dialog 82 is shown.
                            if ((free_space / 1024 / 1024 / 1024) < sefety_sapce)
                            {
                                var win = new DialogWindow(82, true);
                                try
                                {
                                    // The dialog text has a [SIZE] placeholder, filled with 30
                                    // before showing; this is only a warning, and the move still
                                    // runs if the user confirms.
                                    win.text3.Text = win.text3.Text.Replace("[SIZE]", sefety_sapce.ToString());
                                    Window mw = Window.GetWindow(this);
                                    if (mw.IsLoaded)
                                    {
                                        win.Owner = mw;
                                    }
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    win.ShowInTaskbar = true;
                                }
                                win.ShowDialog();
                                // Only an explicit true from the dialog starts the move; a false
                                // or null DialogResult leaves the data where it is.
                                if (win.DialogResult != null && win.DialogResult == true)
                                {
                                    MoveDBFiles(destinationFolder);
                                }
                            }
                            else
                            {
                                // Enough space: dialog 79 only asks for confirmation before the
                                // move.
                                var win = new DialogWindow(79, true);
                                try
                                {
                                    Window mw = Window.GetWindow(this);
                                    if (mw.IsLoaded)
                                    {
                                        win.Owner = mw;
                                    }
                                    if (MainContent.MainWindowPostfix == "4")
                                    {
                                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    win.ShowInTaskbar = true;
                                }
                                win.ShowDialog();
                                if (win.DialogResult != null && win.DialogResult == true)
                                {
                                    MoveDBFiles(destinationFolder);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Publishes 0 on HISTORYCACHE_STATUS and stops TickDownloader, then hands the folder to
        /// CopyFolderContents: mode 2 (move) when source and destination share a drive letter, mode
        /// 1 (copy) otherwise.
        /// </summary>
        private void MoveDBFiles(string path)
        {
            try
            {
                // set db status off
                object output = "";
                // output is passed by ref as an object; the value it returns is not read here.
                MainContent.memberAPI.TopicPublish("HISTORYCACHE_STATUS", 0, "", ref output);
                Func.SystemLogger(Define.LogStatus.Info, this, "[MoveDBFiles] TopicPublish strTopic=HISTORYCACHE_STATUS lParam=0");

                // Must come before the transfer: KillTickDownloader records the executable path
                // that StartTickDownloader, run when the worker ends, needs for the relaunch.
                KillTickDownloader();

                // Drive letters are compared upper-cased, so "d:\x" and "D:\y" count as the same
                // drive and take mode 2.
                string s_drive = MainContent.History_DataPath.Substring(0, 1).ToUpper();
                string drive = path.Substring(0, 1).ToUpper();
                if (s_drive == drive)
                {
                    CopyFolderContents(MainContent.History_DataPath, path, 2);
                }
                else
                {
                    // Different drives: files are copied, and the source files stay in place.
                    CopyFolderContents(MainContent.History_DataPath, path, 1);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        ///  1:COPY, 2:MOVE
        /// </summary>
        /// <param name="sourceFolder"></param>
        /// <param name="destinationFolder"></param>
        private bool CopyFolderContents(string sourceFolder, string destinationFolder, int mode)
        {
            // Recreates the source folder tree under the destination, counts the files, opens a
            // progress dialog if there are any, and runs the transfer on a new thread so the UI
            // thread stays free for the timer. Returns false only when this setup throws; errors
            // in the transfer are logged on the worker and do not affect the result, which is
            // returned before the worker ends.
            bool started = true;
            try
            {
                Func.SystemLogger(Define.LogStatus.Info, this, $"[CopyFolderContents] sourceFolder={sourceFolder} destinationFolder={destinationFolder} mode={mode}");
                int copy_count = 0;
                int copy_total = 0;
                bool copy_done = false;
                if (Directory.Exists(sourceFolder))
                {
                    // copy_total counts every file in all subfolders; it is the progress total and
                    // the count the timer waits for.
                    copy_total = Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories).Length;
                    string[] strFolder = Directory.GetDirectories(sourceFolder, "*", SearchOption.AllDirectories);
                    foreach (string folder in strFolder)
                    {
                        // Each subfolder is mapped by replacing the source path text:
                        // "D:\Hist\sub" with source "D:\Hist" and destination "E:\New" becomes
                        // "E:\New\sub". These folders must exist before any file is copied or
                        // moved into them.
                        Directory.CreateDirectory(folder.Replace(sourceFolder, destinationFolder));
                    }
                }

                // Reset before starting, so an abort left over from an earlier run does not skip
                // every file in this one.
                flag_abort_db_move = false;
                // With no files no dialog is shown, but the worker still runs and restarts
                // TickDownloader.
                if (copy_total > 0)
                {
                    // The mode is passed to dialog 83 as text, e.g. "2".
                    DialogWindow win = new DialogWindow(83, true, "", mode.ToString());
                    try
                    {
                        Window mw = Window.GetWindow(this);
                        if (mw.IsLoaded)
                        {
                            win.Owner = mw;
                        }
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win.ShowInTaskbar = true;
                    }
                    // The bar's total is the file count; the value starts at 0.
                    win.dialogData.ProgressTotal = copy_total;
                    win.dialogData.ProgressValue = 0;
                    // Fills the [COUNT] and [TOTAL] placeholders of resource APPM.k99050, starting
                    // at 0 of the total.
                    win.text2.Text = Func.GetResource("APPM.k99050", "").ToString().Replace("[COUNT]", copy_count.ToString()).Replace("[TOTAL]", copy_total.ToString());

                    copy_count = 0;

                    // The timer runs on the UI thread, so it may touch the dialog; the worker
                    // thread only increments copy_count and sets copy_done, which the timer polls
                    // every 100 ms.
                    var progressTimer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromSeconds(0.1),
                        IsEnabled = true
                    };
                    progressTimer.Tick += (sndr, args) =>
                    {
                        // One snapshot of the shared counter keeps the compare and the text on the
                        // same number; the counter only grows during a run, so the redraw is
                        // skipped when nothing changed.
                        int count = copy_count;
                        if (count > win.dialogData.ProgressValue)
                        {
                            win.dialogData.ProgressValue = count;
                            win.text2.Text = Func.GetResource("APPM.k99050", "").ToString().Replace("[COUNT]", count.ToString()).Replace("[TOTAL]", copy_total.ToString());
                        }

                        // The count > 0 test stops a zero-file run from closing the dialog at
                        // once. If files are skipped by the abort flag or a thrown exception,
                        // the dialog closes once the worker has ended.
                        if ((count >= copy_total && count > 0) || copy_done)
                        {
                            // Stops polling, fills the bar and hides the dialog; Hide leaves the
                            // window object in place rather than closing it.
                            progressTimer.Stop();
                            win.dialogData.ProgressValue = win.dialogData.ProgressTotal;
                            win.Hide();
                        }
                    };
                    progressTimer.Start();
                    // Show is non-modal, so this method goes on to start the worker and returns
                    // while the dialog is still open.
                    win.Show();
                    // The history folder row is disabled while the dialog is open, so it cannot
                    // start a second move in the meantime.
                    grid_cachePath.IsEnabled = false;
                }

                // The worker copies or moves every file in parallel; its finally sets copy_done
                // and restarts TickDownloader whether the run finished, was aborted or failed.
                Action threadTask = delegate ()
                {
                    try
                    {
                        // 目的資料夾，需要包含所有子資料夾，接著才可以複製檔案
                        if (Directory.Exists(sourceFolder))
                        {
                            // Parallel.ForEach spreads the files over thread-pool threads; an
                            // exception from any file stops further files and reaches the catch
                            // below as an AggregateException.
                            Parallel.ForEach(Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories), file =>
                            {

                                // Checked for each file; once the flag is true, the remaining
                                // files are neither transferred nor counted, so only copy_done can
                                // then close the dialog.
                                if (flag_abort_db_move == false)
                                {
                                    string fileName = System.IO.Path.GetFileName(file);
                                    // Only the name, not the path, is split on underscores to find
                                    // year parts; with current year Y, "X_<Y-1>_Z.db" splits into
                                    // "X", "<Y-1>" and "Z.db".
                                    string[] sArr = fileName.Split('_');
                                    switch (mode)
                                    {
                                        // Mode 2 moves every file except those with a segment
                                        // equal to last year, which stay in the source. The last
                                        // segment keeps its extension, so "X_<Y-1>.db" does not
                                        // match and is moved.
                                        case 2:
                                            int target_year = int.Parse(DateTime.Now.ToString("yyyy")) - 1;
                                            bool isLastYearFile = false;
                                            foreach (string s in sArr)
                                            {
                                                if (s.Trim() == target_year.ToString())
                                                {
                                                    isLastYearFile = true;
                                                }
                                            }
                                            if (!isLastYearFile)
                                            {
                                                File.Move(file, file.Replace(sourceFolder, destinationFolder));
                                            }
                                            break;
                                        // Mode 3 moves a file as soon as one segment parses as an
                                        // int no greater than the current year; the break ends the
                                        // segment loop so the file is moved at most once. A name
                                        // with no numeric segment stays.
                                        case 3:
                                            foreach (string s in sArr)
                                            {
                                                int a = 0;
                                                if (int.TryParse(s.Trim(), out a))
                                                {
                                                    if (a <= int.Parse(DateTime.Now.ToString("yyyy")))
                                                    {
                                                        File.Move(file, file.Replace(sourceFolder, destinationFolder));
                                                        break;
                                                    }
                                                }
                                            }
                                            break;
                                        // Mode 4 moves only names that contain the current year
                                        // between underscores, e.g. "X_<Y>_Z.db".
                                        case 4:
                                            if (fileName.IndexOf("_" + DateTime.Now.ToString("yyyy") + "_") >= 0)
                                            {
                                                File.Move(file, file.Replace(sourceFolder, destinationFolder));
                                            }
                                            break;
                                        // Mode 1 copies with overwrite; any other mode not listed
                                        // above moves. In both cases the target's last-write time
                                        // is set to now.
                                        default:
                                            if (mode == 1)
                                            {
                                                File.Copy(file, file.Replace(sourceFolder, destinationFolder), true);
                                                FileInfo fileInfo = new FileInfo(file.Replace(sourceFolder, destinationFolder));
                                                fileInfo.LastWriteTime = DateTime.UtcNow;
                                            }
                                            else
                                            {
                                                File.Move(file, file.Replace(sourceFolder, destinationFolder));
                                                FileInfo fileInfo = new FileInfo(file.Replace(sourceFolder, destinationFolder));
                                                fileInfo.LastWriteTime = DateTime.UtcNow;
                                            }
                                            break;
                                    }
                                    // Counted after the file operation, with Interlocked because
                                    // parallel branches increment the same captured local. Files
                                    // left in place by modes 2 to 4 are counted too, so the total
                                    // can still be reached.
                                    Interlocked.Increment(ref copy_count);

                                    // The count in this log line is read again after the increment
                                    // and may already include increments from other threads.
                                    Func.SystemLogger(Define.LogStatus.Info, this, "[CopyFolderContents] 歷史資料庫檔案 (" + mode + ") - [COUNT]" + copy_count + "/" + copy_total);
                                }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    finally
                    {
                        Debug.WriteLine("Copy File End");
                        // Set in finally so the timer hides the dialog even when files were
                        // skipped or an exception ended the run.
                        copy_done = true;
                        StartTickDownloader();
                    }
                };
                // A new Thread is a foreground thread by default, so the process keeps running
                // until the transfer ends, even if the windows close.
                Thread tt = new Thread(new ThreadStart(threadTask));
                tt.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                started = false;
            }
            return started;
        }

        /// <summary>
        /// Finds every process named TickDownloader, saves its executable path in
        /// tick_downloader_exe_path for StartTickDownloader, then kills each one and waits for it.
        /// Errors for a single process are logged; errors in the search itself are ignored.
        /// </summary>
        private void KillTickDownloader()
        {
            try
            {
                List<Process> kill_processes = new List<Process>();
                // The WMI Win32_Process query supplies ExecutablePath; the join on process id
                // pairs each row with its Process object.
                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                {
                    using (var results = searcher.Get())
                    {
                        // ProcessId arrives boxed as uint, so it is unboxed to uint before the int
                        // cast; unboxing straight to int would throw.
                        var query = from p in Process.GetProcesses()
                                    join mo in results.Cast<ManagementObject>()
                                    on p.Id equals (int)(uint)mo["ProcessId"]
                                    select new
                                    {
                                        Process = p,
                                        Path = (string)mo["ExecutablePath"],
                                        CommandLine = (string)mo["CommandLine"],
                                    };
                        foreach (var item in query)
                        {
                            try
                            {
                                // ProcessName can throw for a process that has already exited;
                                // that entry is skipped.
                                if (item.Process.ProcessName == "TickDownloader")
                                {
                                    kill_processes.Add(item.Process);
                                    // With several matches, the path of the last one is kept.
                                    tick_downloader_exe_path = item.Path;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                if (kill_processes.Count > 0)
                {
                    foreach (Process p in kill_processes)
                    {
                        try
                        {
                            p.Kill();
                            // WaitForExit blocks until the process is gone, so its open files are
                            // closed before CopyFolderContents begins.
                            p.WaitForExit();
                            Func.SystemLogger(Define.LogStatus.Info, Application.Current, "[KillTickDownloader] process is killed " + p.ProcessName);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Relaunches TickDownloader hidden from the path saved by KillTickDownloader, then clears
        /// that path so a later call starts nothing until a kill records it again. It is called
        /// from the worker thread, and its failures are ignored.
        /// </summary>
        private void StartTickDownloader()
        {
            try
            {
                if (tick_downloader_exe_path != "")
                {
                    DirectoryInfo user_path = new DirectoryInfo(Prop.AppUsersRootPath);
                    // The argument file sits in the parent of the users root folder, e.g. root
                    // "C:\App\Users" gives "C:\App\tick_download.txt".
                    string target_path = user_path.Parent.FullName + @"\tick_download.txt";
                    var processInfo = new System.Diagnostics.ProcessStartInfo();

                    FileInfo the_exe_file = new FileInfo(tick_downloader_exe_path);
                    processInfo.WorkingDirectory = the_exe_file.DirectoryName;
                    processInfo.FileName = tick_downloader_exe_path;

                    int TXFC2058_Run_tick_update = 0;

                    // The flag after & is 0, so the arguments read: file|display
                    // "C:\App\tick_download.txt&0".
                    processInfo.Arguments = $"file|display \"{target_path}&{TXFC2058_Run_tick_update}\"";
                    Func.SystemLogger(Define.LogStatus.Info, this, "[StartTickDownloader] TickDownloader.exe Arguments=" + processInfo.Arguments);

                    // UseShellExecute has to be false for CreateNoWindow to take effect.
                    processInfo.UseShellExecute = false;

                    processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    processInfo.CreateNoWindow = true;
                    Func.SystemLogger(Define.LogStatus.Info, this, "[StartTickDownloader] Process.Start Verb=" + processInfo.Verb + " Arguments=" + processInfo.Arguments);
                    Process.Start(processInfo);

                    tick_downloader_exe_path = "";
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sums file lengths in bytes recursively. Errors are swallowed, so an unreadable folder
        /// adds whatever was summed before the failure, possibly 0, and the total can come out low.
        /// </summary>
        public static long DirSize(DirectoryInfo d)
        {
            long Size = 0;
            // Add file sizes.
            try
            {
                FileInfo[] fis = d.GetFiles();
                foreach (FileInfo fi in fis)
                {
                    Size += fi.Length;
                }

                // Add subdirectory sizes.
                DirectoryInfo[] dis = d.GetDirectories();
                foreach (DirectoryInfo di in dis)
                {
                    Size += DirSize(di);
                }
            }
            catch (Exception)
            {
            }
            return (Size);
        }

        /// <summary>
        /// Matches the drive root name exactly, e.g. "E:\"; drives that are not ready are skipped,
        /// and -1 means no match.
        /// </summary>
        private long GetTotalFreeSpace(string driveName)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady && drive.Name == driveName)
                {
                    return drive.TotalFreeSpace;
                }
            }
            return -1;
        }

        #endregion

        #region 密碼設定

        // 變更密碼
        private void grid_changePassword_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ChangeUserPassword();
        }

        /// <summary>
        /// There are three routes: with LoginMCPRO 2, or when no LoginWindowKey is stored,
        /// Common.ChangePwd handles the change; otherwise DialogWindow_ChangePassword opens over a
        /// grayed main window.
        /// </summary>
        public void ChangeUserPassword()
        {
            try
            {
                if (Common.LoginMCPRO == 2)
                {
                    Common.ChangePwd();
                }
                else
                {
                    if (Func.GetAppGlobalPermanentData("LoginWindowKey", "") != "")
                    {
                        MainContent.GrayWindow(true);
                        DialogWindow_ChangePassword win = new DialogWindow_ChangePassword(1);
                        // The account is the broker id, "-", then the id: MainContent.login_id for
                        // loginType 0 and Common.id for any other type; broker "B1" with id "123"
                        // gives "B1-123".
                        if (Common.loginType == 0)
                        {
                            win.m_broker_account = Common.TradeBrokerID + "-" + MainContent.login_id;
                        }
                        else
                        {
                            win.m_broker_account = Common.TradeBrokerID + "-" + Common.id;
                        }
                        win.Title = Func.GetResource("APPM.k1910", "Change Password").ToString();
                        win.ShowDialog();
                        // The gray overlay is removed only when the dialog comes back with a
                        // non-null result.
                        if (win.DialogResult != null)
                        {
                            MainContent.GrayWindow(false);
                        }
                    }
                    else
                    {
                        Common.ChangePwd();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        /// <summary>
        /// Asks with dialog 40. On confirmation it kills every process whose executable path starts
        /// with mc_root32 or mc_root64, waits for each to exit, and then shows dialog 41. The gray
        /// overlay is cleared at the end whether or not the user confirmed.
        /// </summary>
        private void btn_clearMC_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //清除MC的舊帳號密碼資料，包含\CLIENTS\*.INI、\*.INI、\CLIENTS\*.CFG
                DialogWindow win = new DialogWindow(40, true);
                try
                {
                    // The main window is the default owner; with postfix "4" the dialog is
                    // centred, and if the all-settings window is loaded it becomes the owner
                    // instead.
                    if (Application.Current.MainWindow.IsLoaded)
                    {
                        win.Owner = Application.Current.MainWindow;
                    }
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (MainContent.allSettingWin != null && MainContent.allSettingWin.IsLoaded)
                        {
                            win.Owner = MainContent.allSettingWin;
                        }
                    }
                }
                catch (Exception)
                {
                    // If setting the owner fails, the dialog stands alone: centred, shown in the
                    // taskbar, and titled with the login window title plus the postfix for the
                    // current culture.
                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win.ShowInTaskbar = true;
                    win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "").ToString();
                }
                win.ShowDialog();

                if (win.DialogResult != null && win.DialogResult == true)
                {
                    using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                    {
                        using (var results = searcher.Get())
                        {
                            var query = from p in Process.GetProcesses()
                                        join mo in results.Cast<ManagementObject>()
                                        on p.Id equals (int)(uint)mo["ProcessId"]
                                        select new
                                        {
                                            Process = p,
                                            Path = (string)mo["ExecutablePath"],
                                            CommandLine = (string)mo["CommandLine"],
                                        };
                            foreach (var item in query)
                            {
                                try
                                {
                                    // The empty check matters because every path starts with "",
                                    // so without it every process would match. A process whose
                                    // path cannot be read gives a null Path, and the exception
                                    // from StartsWith is caught so that process is skipped.
                                    if (Common.mc_root32 != "" && item.Path.StartsWith(Common.mc_root32))
                                    {
                                        item.Process.Kill();
                                        item.Process.WaitForExit();
                                    }

                                    if (Common.mc_root64 != "" && item.Path.StartsWith(Common.mc_root64))
                                    {
                                        item.Process.Kill();
                                        item.Process.WaitForExit();
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }

                    // Dialog 41 is shown only after the kill loop, with the same owner rules as
                    // dialog 40.
                    win = new DialogWindow(41, true);
                    try
                    {
                        if (Application.Current.MainWindow.IsLoaded)
                        {
                            win.Owner = Application.Current.MainWindow;
                        }
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            if (MainContent.allSettingWin != null && MainContent.allSettingWin.IsLoaded)
                            {
                                win.Owner = MainContent.allSettingWin;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win.ShowInTaskbar = true;
                        win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "").ToString();

                    }
                    win.ShowDialog();
                }

                // Runs on both the confirm and cancel paths, but not when an exception jumps to
                // the catch.
                MainContent.GrayWindow(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
