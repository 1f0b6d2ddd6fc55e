/*
 * Collects a diagnostic bundle for a chosen app and sends it to the server from a WPF dialog. The
 * OK handler reads the selection, description and attachment on the UI thread. A worker thread
 * then writes a report text, file lists and a process list, copies several log and user folders
 * into Logs\ReportFiles, packs that folder into an archive under Logs and deletes the folder. A
 * second worker can mail the report and archive, fetches a token and posts both files through
 * UploadFile, which drives the result dialog, the resend loop and the closing of this window.
 * Fields such as time_string, m_appid, loading_win and upload_result_ok carry state between these
 * threads, so GenerateErrorReport must run before the archive and report names are built.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Management;
using System.Net.NetworkInformation;
using I4Framework;
using Microsoft.Win32;
using System.Threading;
namespace APPManager
{
    /// <summary>
    /// DialogWindow_ErrorReport.xaml 的互動邏輯
    /// </summary>
    public partial class DialogWindow_ErrorReport : Window
    {
        /// <summary>
        /// App id taken from the first part of the selected item's tag on the worker thread;
        /// UploadFile sends it as the APPID query value.
        /// </summary>
        private string m_appid = "";
        /// <summary>
        /// Progress dialog shown while the report is built and sent; the failure paths and the
        /// final upload dialog close it and set it back to null, and a resend opens a new one.
        /// </summary>
        DialogWindow loading_win = null;
        ErrorReport errorReport;
        /// <summary>
        /// Shared by both uploads: it is reset to true before the first upload and set false by any
        /// failed UploadFile call, so a failed text upload still reads false when the archive
        /// upload shows its dialog.
        /// </summary>
        bool upload_result_ok = true;
        /// <summary>
        /// Failure text plus the server reply, shown in the result dialog when upload_result_ok is
        /// false.
        /// </summary>
        string upload_error_msg = "";
        /// <summary>
        /// Attachment path copied from the ErrorReport control on the UI thread, so the worker
        /// thread never touches the control.
        /// </summary>
        string attach_file = "";
        /// <summary>
        /// Set by GenerateErrorReport to an underscore plus a yyyyMMdd_HHmmss stamp; the archive
        /// and report names built later reuse it, so one value links the text file, its Logs copy
        /// and the archive.
        /// </summary>
        string time_string = "";
        List<FileInfo> files = new List<FileInfo>();
        /// <summary>
        /// Every subdirectory FullDirList enumerates is appended here, including skipped ones, and
        /// nothing clears it between reports.
        /// </summary>
        List<DirectoryInfo> folders = new List<DirectoryInfo>();
        /// <summary>
        /// type 0 hides the info panel and lets the user pick the app; type 1 shows the panel and
        /// locks the combo box to the app passed in. Other type values leave both at their XAML
        /// defaults.
        /// </summary>
        public DialogWindow_ErrorReport(int type, string appid = "", string msg = "")
        {
            InitializeComponent();
            if (type == 0)
            {
                info_stackPanel.Visibility = Visibility.Collapsed;
            }
            else if (type == 1)
            {
                info_stackPanel.Visibility = Visibility.Visible;
            }
            btn_ok.Click += Btn_ok_Click;
            btn_no.Click += Btn_no_Click;
            text_click.MouseLeftButtonUp += Text_click_MouseLeftButtonUp;
            // The field is still null in a fresh instance, so the ErrorReport control is always
            // created here and placed in row 1, column 0 of the grid.
            if (errorReport == null)
            {
                errorReport = new ErrorReport(appid, msg);
                Grid.SetColumn(errorReport, 0);
                Grid.SetRow(errorReport, 1);
            }
            if (type == 0)
            {
                errorReport.combobox_app.IsEnabled = true;
            }
            else if (type == 1)
            {
                errorReport.combobox_app.IsEnabled = false;
            }
            grid.Children.Add(errorReport);
            this.Loaded += new RoutedEventHandler(DialogWindow_ErrorReport_Loaded);

            // Only the dark theme swaps the border brush when the window gains or loses
            // activation.
            if (MainContent.AppExtendedResources == "Dark")
            {
                Activated += DialogWindow_ErrorReport_Activated;
                Deactivated += DialogWindow_ErrorReport_Deactivated;
            }
            // The alternate title style applies unless the theme is dark or the system name starts
            // with "TORTEZO".
            if (MainContent.AppExtendedResources != "Dark" && Func.GetAppGlobalPermanentData("TCSystemName", "", false).StartsWith("TORTEZO") == false)
            {
                this.PART_Title.Style = Func.GetResource("DialogWindowGrid_2") as Style;
            }
        }

        /// <summary>
        /// Subscribed only for the dark theme; this handler and the next swap the border brush
        /// between the deactivated and activated resources.
        /// </summary>
        private void DialogWindow_ErrorReport_Deactivated(object sender, EventArgs e)
        {
            border.BorderBrush = Func.GetResource("WindowDeactivatedBorderBrush") as SolidColorBrush;
        }

        private void DialogWindow_ErrorReport_Activated(object sender, EventArgs e)
        {
            border.BorderBrush = Func.GetResource("WindowActivatedBorderBrush") as SolidColorBrush;
        }

        /// <summary>
        /// Opens the release log folder in the shell when it exists; with no folder the click does
        /// nothing.
        /// </summary>
        private void Text_click_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string pathLogs = Prop.AppRootPath + "TCoreRelease\\Logs";
            if (Directory.Exists(pathLogs))
            {
                System.Diagnostics.Process.Start(pathLogs);
            }
        }

        private void DialogWindow_ErrorReport_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Any error while closing is only logged.
        /// </summary>
        private void Btn_no_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch(Exception ex)
            {
                Func.SystemLogger(0, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Values from controls are read here on the UI thread because the worker thread
                // below cannot access WPF controls.
                attach_file = errorReport.attach_file_path;
                // Leftovers from an earlier report are removed first, so the File.Copy calls below
                // that don't overwrite start from an empty folder. This runs even when the
                // selection check below returns.
                if (Directory.Exists(Prop.AppRootPath + "Logs\\ReportFiles\\"))
                {
                    MainContent.DeleteDirectory(Prop.AppRootPath + "Logs\\ReportFiles\\", this);
                }
                // Index -1 (nothing selected) and index 0 both stop without building a report.
                if (errorReport.combobox_app.SelectedIndex == -1 || errorReport.combobox_app.SelectedIndex == 0)
                {
                    return;
                }
                // The tag holds comma-separated parts: app id, app name and a flag. A tag such as
                // "a1,App One,1" gives id a1 and name App One, and its non-zero flag also writes
                // the app's file list. A tag with fewer than three parts makes the indexing in the
                // worker throw, which ends in the failure dialog.
                string tag = ((ComboBoxItem)(errorReport.combobox_app.SelectedItem)).Tag.ToString();
                string description = errorReport.text_description.Text;
                // The window stays disabled until a failure dialog, the upload result or a closing
                // path re-enables or closes it.
                this.IsEnabled = false;
                loading_win = new DialogWindow(15, true);
                // A failed owner assignment is ignored; the progress dialog still shows, only
                // unowned.
                try
                {
                    loading_win.Owner = this;
                }
                catch (Exception ex1)
                {
                }
                loading_win.Show();
                loading_win.Activate();
                // The collection runs on a background thread so the UI keeps drawing the progress
                // dialog; every UI change from here goes through the Dispatcher.
                new Thread(() =>
                {
                    try
                    {
                        string[] splitValue = tag.Split(',');
                        m_appid = splitValue[0];
                        string appname = splitValue[1];
                        I4Framework.Serializable.Property<string, string> feedback_map = null;
                        // The manager itself needs no AppInfo map, so feedback_map stays null for
                        // it and the feedback copy below is skipped. For any other app a null map
                        // aborts with the failure dialog.
                        if (m_appid.ToLower() != "appmanager")
                        {
                            // The failure dialog is shown on the UI thread, which owns the report
                            // window.
                            feedback_map = Download.AppInfo.GetAppInfoMap(MainContent.AppFilesPath + m_appid + "\\AppInfo.xml", this, true);
                            if (feedback_map == null)
                            {
                                // Invoke blocks the worker until the dialog is dismissed, so the
                                // return below runs only after the progress dialog has closed and
                                // the window is enabled again.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                DialogWindow loading_win2 = new DialogWindow(14, true);
                                loading_win2.text3.Text = Func.GetResource("APPM.k706", "Submit fail").ToString();
                                try
                                {
                                    loading_win2.Owner = this;
                                }
                                catch (Exception ex1)
                                {
                                    loading_win2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    loading_win2.ShowInTaskbar = true;
                                    loading_win2.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                                }
                                loading_win2.ShowDialog();
                                loading_win.Close();
                                loading_win = null;
                                this.IsEnabled = true;
                                }));
                                return;
                            }
                        }
                        // This call also sets time_string and creates Logs\ReportFiles, which the
                        // later steps depend on. On failure it returns an empty string; the lists
                        // below are still written, and then the else branch shows the failure
                        // dialog.
                        string filename = GenerateErrorReport(splitValue[1], splitValue[0], description);
                        // A flag of 0 in the third tag part skips the app's own file list.
                        if (splitValue[2] != "0")
                        {
                            List<string> list_file = new List<string>();
                            DirectoryInfo dir = new DirectoryInfo(Prop.AppRootPath + "AppFiles\\" + m_appid);
                            // Lists the app folder tree, starting at indent 0, into
                            // FilesList_<appid>.txt.
                            FullDirList(dir, 0, list_file);
                            GenerateFileList(list_file, m_appid);
                        }
                        // Writes ProcessList.txt into ReportFiles; it throws if that folder is
                        // missing, which the catch below turns into the failure dialog.
                        string processfilename = GenerateProcessList();
                        // Release logs are mirrored into ReportFiles\TCore: directories first so
                        // every copied file has a target folder, then the files.
                        if (Directory.Exists(Prop.AppRootPath + "TCoreRelease\\Logs"))
                        {
                            DirectoryInfo source_dir = new DirectoryInfo(Prop.AppRootPath + "TCoreRelease\\Logs");
                            string destDirectory = Prop.AppRootPath + "Logs\\ReportFiles\\TCore\\";
                            if (!Directory.Exists(destDirectory))
                            {
                                Directory.CreateDirectory(destDirectory);
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "Create Directory " + destDirectory);
                            }
                            foreach (string dirPath in Directory.GetDirectories(source_dir.FullName, "*", SearchOption.AllDirectories))
                            {
                                // Replacing the source prefix maps each subfolder to the same
                                // relative place under the target, e.g. Logs\a\b under the source
                                // becomes ReportFiles\TCore\a\b.
                                string dstDirPath = dirPath.Replace(source_dir.FullName, Prop.AppRootPath + "Logs\\ReportFiles\\TCore");
                                Directory.CreateDirectory(dstDirPath);
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "Create Directory " + dstDirPath);
                            }
                            foreach (string file in System.IO.Directory.GetFiles(source_dir.FullName, "*.*", SearchOption.AllDirectories))
                            {
                                try
                                {
                                    FileInfo fileInfo2 = new FileInfo(file);
                                    // Only files written in the last 11 days are copied; older
                                    // ones are skipped, and a failed copy is logged without
                                    // stopping the loop.
                                    if (fileInfo2.LastWriteTime >= DateTime.Now.AddDays(-11))
                                    {
                                        System.IO.File.Copy(file, file.Replace(source_dir.FullName, destDirectory), true);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(0, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }

                        }
                        // Lists the whole root tree, but FullDirList doesn't enter folders such as
                        // AppFiles, Logs and Users, so this file stays a listing of the manager's
                        // own files.
                        List<string> list_file2 = new List<string>();
                        DirectoryInfo dir2 = new DirectoryInfo(Prop.AppRootPath);
                        FullDirList(dir2, 0, list_file2);
                        GenerateFileList(list_file2, "APPManager");
                        // An empty name means GenerateErrorReport failed, and the else branch
                        // shows the failure dialog instead of packing.
                        if (filename != "")
                        {
                            if (File.Exists(attach_file))
                            {
                                FileInfo fi = new FileInfo(attach_file);
                                // The limit is 3 * 1024 * 1024 = 3,145,728 bytes; a larger
                                // attachment is left out, though its name and size are still
                                // written in the report text.
                                if (fi.Length <= 3 * 1024 * 1024)//小於3MB才繼續
                                {
                                    // No overwrite is needed because ReportFiles was emptied at
                                    // the start of the click.
                                    File.Copy(fi.FullName, Prop.AppRootPath + "Logs\\ReportFiles\\" + fi.Name);
                                }
                            }
                            string feedbackPath = "";
                            string feedbackFile = "";
                            if (feedback_map != null)
                            {
                                if (feedback_map.ContainsKey("FEEDBACKPATH"))
                                {
                                    feedbackPath = feedback_map["FEEDBACKPATH"];
                                }
                                if (feedback_map.ContainsKey("FEEDBACKFILE"))
                                {
                                    feedbackFile = feedback_map["FEEDBACKFILE"];
                                }
                            }
                            // FEEDBACKPATH and FEEDBACKFILE are relative to
                            // AppFiles\<appid>\<APPDIR>; when either is set the map must also hold
                            // APPDIR, since it is read without a key check.
                            if (feedbackFile != "" || feedbackPath != "")
                            {
                                string appdir = feedback_map["APPDIR"];
                                if (feedbackPath != "")
                                {
                                    feedbackPath = Prop.AppRootPath + "AppFiles\\" + m_appid + "\\" + appdir + "\\" + feedbackPath;
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "FEEDBACKPATH=" + feedbackPath);
                                    if (Directory.Exists(feedbackPath))
                                    {
                                        DirectoryInfo dir = new DirectoryInfo(feedbackPath);
                                        // The folder keeps its own name under ReportFiles and goes
                                        // through CopyTo, so large non-text files and CEF_Cache
                                        // folders are left out.
                                        CopyTo(new DirectoryInfo(feedbackPath), Prop.AppRootPath + "Logs\\ReportFiles\\" + dir.Name, true);
                                    }
                                }
                                if (feedbackFile != "")
                                {
                                    feedbackFile = Prop.AppRootPath + "AppFiles\\" + m_appid + "\\" + appdir + "\\" + feedbackFile;
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "FEEDBACKFILE=" + feedbackFile);
                                    if (File.Exists(feedbackFile))
                                    {
                                        FileInfo fi = new FileInfo(feedbackFile);
                                        // The single feedback file is copied with no size limit
                                        // and no overwrite.
                                        File.Copy(feedbackFile, Prop.AppRootPath + "Logs\\ReportFiles\\" + fi.Name);
                                    }
                                }
                            }

                            //把Users資料夾拷貝到ReportFiles裡
                            CopyTo(new DirectoryInfo(Prop.AppRootPath + "Users"), Prop.AppRootPath + "Logs\\ReportFiles\\Users", true);

                            //把Logs資料夾拷貝到ReportFiles裡
                            string[] fileList = System.IO.Directory.GetFiles(Prop.AppRootPath + "Logs");
                            // Only the top-level files of Logs are copied, not its subfolders; the
                            // report text and ProcessList.txt copies placed in Logs earlier are
                            // among them.
                            string destDirectory_Log = Prop.AppRootPath + "Logs\\ReportFiles\\Logs";
                            if (!Directory.Exists(destDirectory_Log))
                            {
                                Directory.CreateDirectory(destDirectory_Log);
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "Create Directory " + destDirectory_Log);
                            }
                            for (int i = 0; i < fileList.Length; ++i)
                            {
                                try
                                {
                                    FileInfo fi = new FileInfo(fileList[i]);
                                    // A locked file or other copy error is logged and the loop
                                    // moves on.
                                    System.IO.File.Copy(fileList[i], Prop.AppRootPath + "Logs\\ReportFiles\\Logs\\" + fi.Name);
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(0, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }

                            //把AppFiles的Logs資料夾拷貝到ReportFiles裡
                            CopyTo(new DirectoryInfo(Prop.AppRootPath + "AppFiles\\" + m_appid + "\\Release\\Logs"), Prop.AppRootPath + "Logs\\ReportFiles\\Logs", true);

                            //壓成zip
                            string zipPath = Prop.AppRootPath + "Logs\\ReportFiles";
                            // The archive lands in Logs, beside ReportFiles, so deleting
                            // ReportFiles afterwards keeps it.
                            string zipTo = Prop.AppRootPath + "Logs";
                            // Archive base name: system name, optional _SIM, login id, app id and
                            // time_string; with system S1, login u1 and app a1 it is S1_u1_a1 plus
                            // the stamp. The text-file name below is built the same way so both
                            // uploads find the files written earlier.
                            string accname = Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString() + "_" + MainContent.login_id + "_" + m_appid;
                            if (Common.SessionType == "SIM")
                                accname = Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString() + "_SIM_" + MainContent.login_id + "_" + m_appid;
                            accname += time_string;
                            Common.PackFiles(zipPath, zipTo, accname);

                            //刪除Logs\ReportFiles
                            MainContent.DeleteDirectory(zipPath, this);

                            //上傳回報檔
                            string txtFile = zipTo + "\\" + Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString() + "_" + MainContent.login_id + "_" + m_appid + time_string + ".txt";
                            // This is the Logs copy written by GenerateErrorReport, not the one
                            // inside ReportFiles, which has already been deleted.
                            if (Common.SessionType == "SIM")
                                txtFile = zipTo + "\\" + Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString() + "_SIM_" + MainContent.login_id + "_" + m_appid + time_string + ".txt";
                            // PackFiles may produce either format, so .7z is tried first and .zip
                            // second; if neither exists nothing is uploaded.
                            string zipFile = zipTo + "\\" + accname + ".7z";
                            if (File.Exists(zipFile) == false)
                                zipFile = zipTo + "\\" + accname + ".zip";
                            if (File.Exists(zipFile))
                            {
                                FileInfo zfi = new FileInfo(zipFile);
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "start upload log file (size=" + (zfi.Length / 1024.0f) + "KB) " + zipFile);
                                // Mail and upload run on a further thread; this worker ends here,
                                // and the archive upload in UploadFile later closes the progress
                                // dialog.
                                new System.Threading.Thread(() =>
                                {
                                    try
                                    {
                                        //產出E-Mail檔(如果有Mailbox設定的話)
                                        string Mailbox = Func.GetAppGlobalPermanentData("ErrorReportMailBox", "", false);
                                        // Mail is sent only when the setting contains @ after at
                                        // least one character, with the report text and archive
                                        // attached and the description as the body.
                                        if (string.IsNullOrEmpty(Mailbox) == false && Mailbox.IndexOf("@") > 0)
                                        {
                                            string[] to_array = { Mailbox };
                                            string[] attach_array = { txtFile, zipFile };
                                            Common.Mail_Send("smtpauth@report-mailer.example", to_array, "Error report " + m_appid + " " + MainContent.login_id, description, false, attach_array, false);
                                        }

                                        //取token
                                        string token = GetToken();
                                        //UploadFile
                                        string url = MainContent.ServerURL + "ReceiveFile";
                                        // Reset before the pair of uploads; the text upload runs
                                        // without a dialog and the archive upload with one, so the
                                        // result dialog appears once per attempt.
                                        upload_result_ok = true;
                                        UploadFile(url, txtFile, token, false);//上傳回報檔
                                        UploadFile(url, zipFile, token, true);//上傳記錄檔
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(0, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }).Start();
                            }
                        }
                        else
                        {
                            // Reached when the report text could not be written; the same failure
                            // dialog closes the progress dialog and re-enables the window.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                            DialogWindow loading_win2 = new DialogWindow(14, true);
                            loading_win2.text3.Text = Func.GetResource("APPM.k706", "Submit fail").ToString();
                            try
                            {
                                loading_win2.Owner = this;
                            }
                            catch (Exception ex1)
                            {
                                loading_win2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                loading_win2.ShowInTaskbar = true;
                                loading_win2.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                            }
                            loading_win2.ShowDialog();
                            loading_win.Close();
                            loading_win = null;
                            this.IsEnabled = true;
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the collection steps is logged and ends in the same
                        // failure dialog on the UI thread.
                        Func.SystemLogger(0, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                        DialogWindow loading_win2 = new DialogWindow(14, true);
                        loading_win2.text3.Text = Func.GetResource("APPM.k706", "Submit fail").ToString();
                        try
                        {
                            loading_win2.Owner = this;
                        }
                        catch (Exception ex1)
                        {
                            loading_win2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            loading_win2.ShowInTaskbar = true;
                            loading_win2.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                        }
                        loading_win2.ShowDialog();
                        loading_win.Close();
                        loading_win = null;
                        this.IsEnabled = true;
                        }));
                    }
                }).Start();
            }
            catch (Exception ex)
            {
                // Errors raised on the UI thread before the worker starts are handled here with
                // the same failure dialog.
                Func.SystemLogger(0, this, ex.Message + Environment.NewLine + ex.StackTrace);
                DialogWindow loading_win2 = new DialogWindow(14, true);
                loading_win2.text3.Text = Func.GetResource("APPM.k706", "Submit fail").ToString();
                try
                {
                    loading_win2.Owner = this;
                }
                catch (Exception ex1)
                {
                    loading_win2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    loading_win2.ShowInTaskbar = true;
                    loading_win2.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                }
                loading_win2.ShowDialog();
                loading_win.Close();
                loading_win = null;
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Fetches an access token with a plain GET to GetAccessToken under the server URL, using
        /// the configured proxy if one is set, and returns the whole response body read as UTF-8.
        /// Any error is logged at debug level and yields an empty string.
        /// </summary>
        private string GetToken()
        {
            string token = "";
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(MainContent.ServerURL + "GetAccessToken");
                if (MainContent.m_proxy != null)
                    req.Proxy = MainContent.m_proxy;
                req.Method = "GET";
                req.KeepAlive = false;
                // With Expect100Continue off the request goes out without waiting for an interim
                // response.
                req.ServicePoint.Expect100Continue = false;
                req.ContentType = "text/plain";
                using (Stream responseStream = ((HttpWebResponse)req.GetResponse()).GetResponseStream())
                {
                    if (responseStream == null)
                    {
                        responseStream.Close();
                    }
                    else
                    {
                        Encoding encoding = Encoding.GetEncoding("utf-8");
                        StreamReader streamReader = new StreamReader(responseStream, encoding);
                        string result = streamReader.ReadToEnd();
                        streamReader.Close();
                        responseStream.Close();
                        if (result != null)
                        {
                            token = result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return token;
        }

        /// <summary>
        /// Writes the executable path of each running process, one per line, to
        /// ReportFiles\ProcessList.txt, also copies it to Logs and returns the ReportFiles path.
        /// The ReportFiles folder must already exist.
        /// </summary>
        private string GenerateProcessList()
        {
            string targetDirectory = Prop.AppRootPath + "Logs\\ReportFiles\\ProcessList.txt";
            using (StreamWriter file = new StreamWriter(targetDirectory))
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
            using (ManagementObjectCollection results = searcher.Get())
            {
                // Processes are joined with WMI Win32_Process rows by id; the WMI ProcessId is a
                // uint32, hence the cast through uint. Processes without a matching WMI row are
                // left out, and a null ExecutablePath writes an empty line.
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
                        file.WriteLine(item.Path);
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
            string path2 = Prop.AppRootPath + "Logs\\ProcessList.txt";
            // File.Copy below doesn't overwrite, so any earlier Logs copy is deleted first.
            if (File.Exists(path2))
            {
                System.IO.File.Delete(path2);
            }
            File.Copy(targetDirectory, Prop.AppRootPath + "Logs\\ProcessList.txt");

            return targetDirectory;
        }

        /// <summary>
        /// Creates ReportFiles if needed, sets time_string, writes the report text with app,
        /// settings, OS, network and attachment details followed by the description, and copies it
        /// into Logs. Returns the ReportFiles path, or an empty string when any step throws, which
        /// the caller treats as failure.
        /// </summary>
        private string GenerateErrorReport(string appname, string appid, string description)
        {
            try
            {
                // Invariant culture keeps the stamp independent of the user's culture, so every
                // name built from it matches.
                time_string = "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);
                string destDirectory = Prop.AppRootPath + "Logs\\ReportFiles";
                if (!Directory.Exists(destDirectory))
                {
                    Directory.CreateDirectory(destDirectory);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[GenerateFileList] Create Directory " + destDirectory);
                }
                // The name matches the archive name built in Btn_ok_Click: system name, optional
                // _SIM, login id, app id and time_string.
                string targetDirectory = Prop.AppRootPath + "Logs\\ReportFiles\\" + Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString() + "_" + MainContent.login_id + "_" + appid + time_string + ".txt";
                if (Common.SessionType == "SIM")
                    targetDirectory = Prop.AppRootPath + "Logs\\ReportFiles\\" + Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString() + "_SIM_" + MainContent.login_id + "_" + appid + time_string + ".txt";
                using (StreamWriter file = new StreamWriter(targetDirectory))
                {
                    string msg = "[APPID] " + appid;
                    file.WriteLine(msg);
                    msg = "[APP NAME] " + appname;
                    file.WriteLine(msg);
                    string appver = "";
                    // For the manager the version comes from the update XML; for other apps it
                    // comes from APPVER in the AppInfo map and stays empty when the file or map is
                    // missing.
                    if (appname == "APPManager")
                    {
                        var map = Common.ReadUpdateXml();
                        appver = map["AppManagerCurrVer"];
                    }
                    else
                    {
                        if (File.Exists(Prop.AppRootPath + "AppFiles\\" + appid + "\\AppInfo.xml"))
                        {
                            var feedback_map = Download.AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appid + "\\AppInfo.xml", this, true);
                            if (feedback_map != null)
                            {
                                appver = feedback_map["APPVER"].ToString();
                            }
                        }
                    }
                    msg = "[APP VERSION] " + appver;
                    file.WriteLine(msg);
                    msg = "[AppCulture] " + Func.GetAppGlobalPermanentData("AppCulture", "", false).ToString();
                    file.WriteLine(msg);
                    msg = "[TCHostAddress] " + Func.GetAppGlobalPermanentData("TCHostAddress", "", false).ToString();
                    file.WriteLine(msg);
                    msg = "[TCSystemName] " + Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();
                    if (Common.SessionType == "SIM")
                        msg = "[TCSystemName] " + Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString()+"_SIM";
                    file.WriteLine(msg);
                    msg = "[REGIONS] " + Func.GetAppGlobalPermanentData("REGIONS", "", false).ToString();
                    file.WriteLine(msg);
                    msg = "[AppManagerServer] " + Func.GetAppGlobalPermanentData("AppManagerServer", "", false).ToString();
                    file.WriteLine(msg);
                    msg = "[UpdateReview] " + Func.GetAppGlobalPermanentData("UpdateReview", "0", false).ToString();
                    file.WriteLine(msg);
                    msg = "[OS] " + GetOS();
                    file.WriteLine(msg);
                    // Every address of the host name is written with a counter starting at 1, so
                    // two addresses give the lines [IP #1] and [IP #2].
                    IPHostEntry IPHost = Dns.GetHostByName(Dns.GetHostName());
                    int i = 1;
                    foreach (IPAddress ipaddress in IPHost.AddressList)
                    {
                        file.WriteLine("[IP #" + i + "] " + ipaddress.ToString());
                        i++;
                    }
                    msg = "[MAC] " + GetMAC();
                    file.WriteLine(msg);
                    string finame = "";
                    // The attachment is listed as name,size in bytes whenever the file exists,
                    // including one over the 3 MB limit that is not copied later.
                    if (File.Exists(attach_file))
                    {
                        FileInfo fi = new FileInfo(attach_file);
                        finame = fi.Name + "," + fi.Length.ToString();
                    }
                    msg = "[ATTACHMENT] " + finame;
                    file.WriteLine(msg);
                    msg = "[DESCRIPTION] ";
                    file.WriteLine(msg);
                    msg = description;
                    file.WriteLine(msg);
                }
                // This Logs copy is the file uploaded later as the report text; an existing one
                // with the same name is deleted first because File.Copy doesn't overwrite.
                string path2 = Prop.AppRootPath + "Logs\\" + Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString() + "_" + MainContent.login_id + "_" + appid + time_string + ".txt";
                if (Common.SessionType == "SIM")
                    path2 = Prop.AppRootPath + "Logs\\" + Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString() + "_SIM_" + MainContent.login_id + "_" + appid + time_string + ".txt";
                if (File.Exists(path2))
                {
                    System.IO.File.Delete(path2);
                }
                File.Copy(targetDirectory, path2);
                return targetDirectory;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(0, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Combines the OSVersion string with ProductName and CurrentMajorVersionNumber from the
        /// CurrentVersion registry key. Registry.GetValue returns null when the key is missing and
        /// the empty default when only the value is missing; both end as empty text. Errors are
        /// logged and give an empty result.
        /// </summary>
        private string GetOS()
        {
            string ret = "";
            try
            {
                string CurrentMajorVersionNumber = "";
                object majorVersion = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentMajorVersionNumber", "");
                if (majorVersion != null)
                {
                    CurrentMajorVersionNumber = majorVersion.ToString();
                }
                string ProductName = "";
                object productName = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName", "");
                if (productName != null)
                {
                    ProductName = productName.ToString();
                }
                OperatingSystem osInfo = System.Environment.OSVersion;
                ret = osInfo.VersionString.ToString() + " ProductName:" + ProductName + " CurrentMajorVersionNumber:" + CurrentMajorVersionNumber;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(0, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// Returns the physical address of the fastest adapter whose address string has at least 12
        /// characters; with adapters at 100 Mbps and 1 Gbps, the 1 Gbps one wins. The strict &gt;
        /// keeps the first adapter on a tie, and the -1 start lets an adapter reporting speed 0
        /// qualify. Returns an empty string when none qualify.
        /// </summary>
        private string GetMAC()
        {
            string macAddresses = string.Empty;
            long tmpSpeed = -1;
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                string tempMac = nic.GetPhysicalAddress().ToString();
                if (nic.Speed > tmpSpeed && !string.IsNullOrEmpty(tempMac) && tempMac.Length >= 12)
                {
                    tmpSpeed = nic.Speed;
                    macAddresses = tempMac;
                }
            }
            return macAddresses;
        }

        /// <summary>
        /// Writes each entry of list_file as a line to ReportFiles\FilesList_&lt;postfix&gt;.txt,
        /// creating ReportFiles first if needed, and returns that path or an empty string on error.
        /// </summary>
        private string GenerateFileList(List<string> list_file, string postfix)
        {
            try
            {
                string destDirectory = Prop.AppRootPath + "Logs\\ReportFiles";
                if (!Directory.Exists(destDirectory))
                {
                    Directory.CreateDirectory(destDirectory);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[GenerateFileList] Create Directory " + destDirectory);
                }
                string targetDirectory = Prop.AppRootPath + "Logs\\ReportFiles\\FilesList_" + postfix + ".txt";
                using (StreamWriter file = new StreamWriter(targetDirectory))
                {
                    foreach (string item in list_file)
                    {
                        file.WriteLine(item);
                    }
                }
                return targetDirectory;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(0, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Appends each file in dir as its tab-indented name, a tab and its file version (empty
        /// when it has none), then each subfolder as [name] followed by its own contents one tab
        /// deeper. At tab 2 a file line starts with two tabs.
        /// </summary>
        private void FullDirList(DirectoryInfo dir, int tab, List<string> list_file)
        {
            try
            {
                foreach (FileInfo f in dir.GetFiles())
                {
                    FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(f.FullName);
                    string s = "";
                    for (int i = 0; i < tab; ++i)
                    {
                        s += "\t";
                    }
                    list_file.Add(s + f.Name + "\t" + myFileVersionInfo.FileVersion);
                }
            }
            catch
            {
                // If listing files or reading a version throws, the folder's subfolders are
                // skipped as well.
                return;
            }
            // GetDirectories is outside the try, so an error here reaches the caller; in
            // Btn_ok_Click that ends in the failure dialog.
            foreach (DirectoryInfo d in dir.GetDirectories())
            {
                folders.Add(d);
                // Folders with these names are neither listed nor entered, at any depth, not only
                // under the root.
                if (d.Name != "AppFiles" && d.Name != "Logs" && d.Name != "TCoreRelease" && d.Name != "Users" && d.Name != "VC")
                {
                    string s = "";
                    for (int i = 0; i < tab; ++i)
                    {
                        s += "\t";
                    }
                    list_file.Add(s + "[" + d.Name + "]");
                    FullDirList(d, tab + 1, list_file);
                }
            }
        }

        /// <summary>
        /// Copies source into destDirectory, creating it if needed and overwriting same-named
        /// files. Non-.txt files larger than 1 MB are left out; the extension check is
        /// case-sensitive, so a .TXT file counts as non-text. With recursive set, each subfolder
        /// except CEF_Cache is copied the same way at any depth. A missing source returns without
        /// effect, and each failed file or folder is logged without stopping the rest.
        /// </summary>
        public void CopyTo(DirectoryInfo source, String destDirectory, bool recursive)
        {
            try
            {
                //source an existing directory
                if (!source.Exists)
                    return;
                DirectoryInfo dest = new DirectoryInfo(destDirectory);
                //create destination directory
                if (!dest.Exists)
                    dest.Create();

                foreach (FileInfo fileInfo in source.GetFiles())
                {
                    try
                    {
                        if (fileInfo.Extension != ".txt" && fileInfo.Length > 1024 * 1024)//大於1MB的非.txt檔不拷貝
                            continue;
                        fileInfo.CopyTo(dest.FullName + "\\" + fileInfo.Name, true);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(0, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }

                if (!recursive)
                    return;

                foreach (DirectoryInfo subDir in source.GetDirectories())
                {
                    try
                    {
                        if (subDir.Name == "CEF_Cache")//不拷貝CEF_Cache
                            continue;
                        CopyTo(subDir, dest.FullName + "\\" + subDir.Name, recursive);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(0, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(0, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Posts one file to url and reports through shared fields. With showMsg set it closes the
        /// progress dialog and shows the result on the UI thread, waiting for it. If the user
        /// chooses resend, the same call runs again on a new thread and the file is kept; otherwise
        /// the file is deleted. Without a resend, the finally block closes this window on success,
        /// re-enables it on failure, and closes it if the user cancelled.
        /// </summary>
        public void UploadFile(string url, string file, string token, bool showMsg = false)
        {
            bool needResend = false;
            bool cancelSend = false;
            try
            {
                NameValueCollection nvc = new NameValueCollection();
                nvc["APPID"] = m_appid;
                // UploadFileEx joins the values into the query string without escaping, so the
                // token has to be escaped here.
                nvc["TK"] = Uri.EscapeDataString(token);//不跳脫在server會出錯
                string sname = Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();
                // r carries the system name.
                nvc["r"] = sname;
                string result = UploadFileEx(file, url, "file", null, nvc, null);
                // The server replies with the text OK on success; any other reply, including the
                // error text returned by UploadFileEx, counts as failure.
                if (result == "OK")
                {
                    result = Func.GetResource("APPM.k705", "Submit success").ToString();
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[UploadFile] upload failed msg=" + result);
                    result = Func.GetResource("APPM.k706", "Submit fail").ToString()
                        + Environment.NewLine + result;
                    upload_result_ok = false;
                    upload_error_msg = result;
                }
                if (showMsg)
                {
                    // BeginInvoke(...).Wait() blocks this worker until the dialog closes, so
                    // needResend and cancelSend set inside are visible right after.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            if (loading_win != null)
                            {
                                loading_win.Close();
                                loading_win = null;
                            }
                            DialogWindow loading_win2 = new DialogWindow(14, true);
                            // On success only the cancel button remains, restyled as OK; on
                            // failure both buttons stay, and a true DialogResult means resend.
                            if (upload_result_ok)
                            {
                                loading_win2.text3.Text = result;
                                loading_win2.btn_ok.Visibility = Visibility.Collapsed;//OK
                                loading_win2.btn_cancel.Style = (Style)Func.GetResource("RedButtonSquare");
                                loading_win2.btn_cancel.Content = Func.GetResource("APPM.k933", "OK").ToString();
                            }
                            else
                            {
                                loading_win2.text3.Text = upload_error_msg;
                            }
                            try
                            {
                                loading_win2.Owner = this;
                            }
                            catch (Exception ex1)
                            {
                                loading_win2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                loading_win2.ShowInTaskbar = true;
                                loading_win2.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                            }
                            loading_win2.ShowDialog();
                            if (loading_win2.DialogResult != null)
                            {
                                if (loading_win2.DialogResult == true)
                                {
                                    needResend = true;
                                }
                                else if (loading_win2.DialogResult == false)
                                {
                                    cancelSend = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(0, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    })).Wait();
                }
                if (needResend)
                {
                    // A new progress dialog is opened only if none is still shown.
                    if (loading_win == null || loading_win.IsLoaded == false)
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            loading_win = new DialogWindow(15, true);
                            try
                            {
                                loading_win.Owner = this;
                            }
                            catch (Exception ex1)
                            {

                            }
                            loading_win.Show();
                            loading_win.Activate();
                        }));
                    }
                    // Reset so the retried upload starts from success; the retry thread repeats
                    // this whole method, dialog included.
                    upload_result_ok = true;
                    new Thread(() =>
                    {
                        try
                        {
                            UploadFile(url, file, token, showMsg);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(0, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }).Start();
                }//重傳
                else
                {
                    // The local copy in Logs is deleted after any attempt that is not resent,
                    // whether it succeeded or failed.
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(0, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                // A resend leaves the window to the retry call; a null DialogResult (dialog closed
                // without a choice) leaves cancelSend false, so only the success or failure
                // handling below applies.
                if (needResend == false)
                {
                    if (showMsg)
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            try
                            {
                                if (upload_result_ok)
                                {
                                    Close();
                                }
                                else
                                {
                                    this.IsEnabled = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(0, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                    if (cancelSend == true)
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            Close();
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Sends one file as multipart/form-data by POST and returns the server reply text, or an
        /// error text instead of throwing: a WebException becomes "(status) message", any other
        /// exception its message.
        /// </summary>
        public string UploadFileEx(string uploadfile, string url, string fileFormName, string contenttype, System.Collections.Specialized.NameValueCollection querystring, CookieContainer cookies)
        {
            try
            {
                if ((fileFormName == null) || (fileFormName.Length == 0)) { fileFormName = "file"; }
                if ((contenttype == null) || (contenttype.Length == 0)) { contenttype = "application/octet-stream"; }
                string returnvalue = "";
                // Query values are joined as key=value with &, unescaped; for example
                // APPID=a1&TK=...&r=S1.
                if (querystring != null)
                {
                    foreach (string e in querystring.Keys)
                    {
                        if (returnvalue != "") { returnvalue += "&"; }
                        returnvalue += e + "=" + querystring.Get(e); ;
                    }
                }
                Uri uri = new Uri(url + "?" + returnvalue);
                // A boundary built from the current tick count in hex separates the parts of the
                // body.
                string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(uri);
                if (MainContent.m_proxy != null)
                    webrequest.Proxy = MainContent.m_proxy;
                System.Net.Cache.RequestCachePolicy noCachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                webrequest.CachePolicy = noCachePolicy;
                webrequest.ContentType = "multipart/form-data; boundary=" + boundary;
                webrequest.Method = "POST";
                webrequest.KeepAlive = false;
                // HTTP 1.0 without keep-alive sends one request per connection; Timeout (60 s)
                // covers getting the request stream and the response, ReadWriteTimeout (300 s)
                // each read or write on the streams.
                webrequest.ProtocolVersion = HttpVersion.Version10;
                webrequest.ServicePoint.Expect100Continue = false;
                webrequest.ServicePoint.MaxIdleTime = 60000;
                webrequest.Timeout = 60000;
                webrequest.ReadWriteTimeout = 300000;
                var sb = new StringBuilder();
                sb.Append("--");
                sb.Append(boundary);
                sb.Append("\r\n");
                sb.Append("Content-Disposition: form-data; name=\"");
                sb.Append(fileFormName);
                sb.Append("\"; filename=\"");
                sb.Append(Path.GetFileName(uploadfile));
                sb.Append("\"");
                sb.Append("\r\n");
                sb.Append("Content-Type: ");
                sb.Append(contenttype);
                sb.Append("\r\n");
                sb.Append("\r\n");
                // The part header names the form field and the file name; only the name, not the
                // full path, is sent.
                string postHeader = sb.ToString();
                byte[] postHeaderBytes = Encoding.UTF8.GetBytes(postHeader);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[UploadFileEx] postHeader=" + postHeader);

                // Build the trailing boundary string as a byte array
                // ensuring the boundary appears on a line by itself
                byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

                FileStream fileStream = new FileStream(uploadfile, FileMode.Open, FileAccess.Read);
                // ContentLength must equal exactly the bytes written: header, file body and
                // trailing boundary. A 150-byte header, a 10,000-byte file and a 31-byte boundary
                // give 10,181.
                long length = postHeaderBytes.Length + fileStream.Length + boundaryBytes.Length;
                webrequest.ContentLength = length;

                Stream requestStream = webrequest.GetRequestStream();

                // Write out our post header
                requestStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);

                // Write out the file contents
                byte[] buffer = new Byte[Math.Min(4096, (int)fileStream.Length)];
                // The buffer is at most 4096 bytes; for an empty file it has length zero, Read
                // returns 0 at once, and only the header and boundary are sent.
                int bytesRead = 0;
                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                    requestStream.Write(buffer, 0, bytesRead);

                // Write out the trailing boundary
                requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                // The request stream is closed before GetResponse so the body is complete when the
                // reply is read.
                requestStream.Close();
                fileStream.Close();

                // The whole reply body is returned as is, and UploadFile treats exactly OK as
                // success.
                System.IO.StreamReader sr = new System.IO.StreamReader(webrequest.GetResponse().GetResponseStream());
                string res = sr.ReadToEnd();
                sr.Close();
                return res;
            }
            catch (System.Net.WebException wex)
            {
                return "(" + wex.Status + ") " + wex.Message;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
