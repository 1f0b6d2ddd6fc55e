/*
 * Downloads an app package from the server through a servlet request, streams the response into a
 * temporary file while reporting progress, and then either extracts it into the app's folder with
 * an external 7z.exe or keeps the zip for an update after restart. After extraction it rewrites
 * the app's AppInfo.xml (or a controller's SettingInfo.xml) with version, signature and key
 * fields, patches the .config files of the executable and listed DLLs, and may run a post-install
 * executable. Download only stores its arguments and starts the request; the real work runs later
 * in AppBinaryFileFinishWebRequest on the callback thread, which reads those instance fields. The
 * 7z stderr handler and the extraction step share the isErrorDataReceived flag. Results reach
 * callers only through the three events, so handlers must be attached before Download is called.
 */
using I4Framework;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Linq;
using static I4Framework.Define;
using I4Framework.Serializable;

namespace APPManager.Download
{
    /// <summary>
    /// 取得應用程式執行檔
    /// </summary>
    class AppBinary
    {
        /// <summary>
        /// Signatures for the three events below; most raises pass a null EventArgs, and some
        /// failure paths pass an I4EventArgs that carries the stack trace.
        /// </summary>
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        public delegate void InstalledCompletedDelegate(object sender, EventArgs e);

        /// <summary>
        /// Sent as the RV flag in the plain AppBinary request.
        /// </summary>
        public bool IsReview = false; //是否為審核版本
        public string appSid = "";    // Service Key
        public string appUid = "";    // User ID
        public string appId = "";     // App ID
        public string appName = "";   // App Name
        public string appVersion = "";// App Version
        public string currVersion = ""; //Current Version
        /// <summary>
        /// When not null, it is saved as AppImg.png in the app folder after installation and may be
        /// turned into AppImg.ico.
        /// </summary>
        System.Drawing.Image appImage = null; // App Image
        public Encoding appEncoding = null;   // Encoding for App
        public string exeFileName = "";       // 執行檔檔名
        /// <summary>
        /// Download does not set this, so it keeps whatever a caller assigned. It is read as an
        /// integer: a negative value sends files to MainContent.controllerPath and updates
        /// SettingInfo.xml, while zero, a positive value or unparseable text (which TryParse turns
        /// into 0) uses AppFilesPath and AppInfo.xml.
        /// </summary>
        public string appCate = "0";          // 分類分組(分類代碼1+分組代碼1+分類代碼2+分組代碼2+...)
        /// <summary>
        /// Passed to LogMemberAction after a successful download as the install method.
        /// </summary>
        private string action = "";           // 下載安裝方式
        /// <summary>
        /// Written into the TIMESTAMP entry of AppInfo.xml.
        /// </summary>
        public string timeStamp = "";         // Timestamp
        public bool isController = false;     // 是否下載控制器
        /// <summary>
        /// When false, the package is not extracted; it is copied to the target folder as
        /// appId_version.zip instead.
        /// </summary>
        private bool needUnzipFile = true;     //是否需要解壓縮(後台上傳版本和系統自動檢查更新需要解壓縮，系統自動檢查更新在appcheck.cs的appcheck_OnCheckEvent處理)
        /// <summary>
        /// Download does not set this. UpdateAppInfo stores it as StatusCode and sets ReviewVer to
        /// "1" only for "06" or "08".
        /// </summary>
        public string statusCode = "";        //state code
        /// <summary>
        /// These events are invoked without a null check, so raising any of them with no subscriber
        /// throws NullReferenceException.
        /// </summary>
        public event DownloadCompletedDelegate OnDownloadCompletedEvent;
        public event InstalledCompletedDelegate OnInstalledCompletedEvent;
        public event DownloadFailedDelegate OnFailedEvent;

        /// <summary>
        /// 下載server上提供給client端的App binary file
        /// </summary>
        /// <param name="AppId">App ID</param>
        /// <param name="AppVersion">App Version</param>
        /// <param name="AppImage">App icon image</param>
        /// <param name="act">安裝方式，'01','02','03'</param>
        public void Download(string AppId, string AppName, string AppVersion, string CurrentVersion, string TimeStamp, System.Drawing.Image AppImage, string act, string uid, string sid, bool isReview, System.Text.Encoding encode = null, bool needUnzipFile = true)
        {
            // The service key is never written to the log; only "***" appears, or an empty value
            // when sid is null or empty.
            Func.SystemLogger(Define.LogStatus.SYSTEM, this, "[Download] AppId=" + AppId + " AppName=" + AppName + " AppVersion=" + AppVersion + " CurrentVersion=" + CurrentVersion + " TimeStamp =" + TimeStamp + " act=" + act + " uid=" + uid + " sid=" + (string.IsNullOrEmpty(sid) ? "" : "***") + " isReview=" + isReview.ToString());

            // Every argument is copied into a field because the asynchronous callback has no other
            // way to reach these values.
            appId = AppId;
            appName = AppName;
            appVersion = AppVersion;
            currVersion = CurrentVersion;
            appImage = AppImage;
            action = act;
            appUid = uid;
            appSid = sid;
            timeStamp = TimeStamp;
            this.needUnzipFile = needUnzipFile;
            IsReview = isReview;
            // With no explicit encoding, the name comes from the AppBinaryEncoding app property
            // and defaults to UTF-8. An unknown name makes GetEncoding throw before the try block
            // begins, so that exception goes back to the caller.
            if (encode == null) 
            {
                this.appEncoding = Encoding.GetEncoding(Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString());
            }
            else
            {
                this.appEncoding = encode;
            }
            try
            {
                // Each call creates a new helper and replaces webReq. The failure handler below is
                // added to this new instance, so handlers from earlier calls do not pile up on it.
                webReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");
                webReq.appid = appId;                

                //檢查優化參數設定
                if (MainContent.useAppBinaryEx && currVersion != "")
                {
                    Dictionary<string, object> dict = new Dictionary<string, object> 
                    {
                       {"APPID", AppId},
                       {"SVERSION", AppVersion},
                       {"CVERSION", currVersion},
                       {"USER", MainContent.login_id}, 
                       {"TS", DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) }
                    };
                    var json = JsonConvert.SerializeObject(dict);
                    // The failure handler is subscribed before the request starts so that an early
                    // failure still raises OnFailedEvent.
                    webReq.OnRequestFailedEvent += webReq_OnRequestFailedEvent;
                    // When the response arrives, the callback runs AppBinaryFileFinishWebRequest
                    // with the WebRequestState stored as its AsyncState.
                    webReq.Servlet(json, "AppBinaryEx", new AsyncCallback(AppBinaryFileFinishWebRequest));
                }
                else
                {
                    Dictionary<string, object> dict = new Dictionary<string, object> 
                    {
                       {"ID", AppId},
                       {"RV", IsReview}, 
                       {"VER", AppVersion},
                       {"USER", MainContent.login_id},
                       {"TS", DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) }
                    };
                    var json = JsonConvert.SerializeObject(dict);                   
                    webReq.OnRequestFailedEvent += webReq_OnRequestFailedEvent;
                    webReq.Servlet(json, "AppBinary", new AsyncCallback(AppBinaryFileFinishWebRequest));
                }
            }
            catch (Exception ex)
            {
                // This catch sees only synchronous errors raised while building or starting the
                // request. Later errors are reported from the callback or through
                // OnRequestFailedEvent.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                OnFailedEvent(this, null);
            }
        }

        public WebRequestHelper webReq = null;

        /// <summary>
        /// Forwards a transport failure from the helper as this object's OnFailedEvent, with no
        /// event data.
        /// </summary>
        private void webReq_OnRequestFailedEvent(object sender, EventArgs e)
        {
            OnFailedEvent(this, null);
        }

        /// <summary>
        /// Web request 完成
        /// </summary>
        /// <param name="result"></param>
        bool isErrorDataReceived = false;
        /// <summary>
        /// Runs in two phases. First it reads the HTTP response into a temp file and then extracts
        /// it or copies it as a zip. Then, unless the download was cancelled, it updates the
        /// version information and raises OnInstalledCompletedEvent. Every failure path raises
        /// OnFailedEvent and returns, and the outer catch turns unexpected exceptions into the same
        /// event.
        /// </summary>
        private void AppBinaryFileFinishWebRequest(IAsyncResult result)
        {
            Func.SystemLogger(LogStatus.SYSTEM, this, "[AppBinaryFileFinishWebRequest] start " + appId);

            try
            {
                // For example, appCate "-1" gives controllerPath + appId + "\", and "0" or "abc"
                // gives AppFilesPath + appId + "\". The same value is computed again in
                // BackupAppLog.
                string app_root = "";
                int cate_id = 0;
                int.TryParse(appCate, out cate_id);
                if (cate_id < 0)
                {
                    app_root = MainContent.controllerPath + appId + "\\";
                }
                else
                {
                    app_root = MainContent.AppFilesPath + appId + "\\";
                }

                // WebRequestHelper supplies the state object that holds the request, the progress
                // callbacks and the transfer start time.
                WebRequestState state = (WebRequestState)result.AsyncState;
                WebRequest request = state.request;

                string strStatus = "";
                string strResponse = "";

                bool isNewInstall = false;

                // EndGetResponse throws a WebException for HTTP error statuses, and the outer
                // catch turns that into OnFailedEvent. The using block disposes the response on
                // every return path.
                using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(result))
                {
                    state.response = response;
                    strStatus = response.StatusDescription;
                    // ContentLength is -1 when the server sends no length, so the percentage below
                    // can then be negative.
                    state.totalBytes = state.response.ContentLength;

                    strResponse = state.response.ContentLength.ToString();
                    try
                    {
                        // Converts bytes to megabytes rounded to three places, for example 5242880
                        // bytes gives 5. Formatting errors are ignored because the size only goes
                        // to the log.
                        double file_size = Math.Round(Convert.ToDouble(strResponse) / 1024 / 1024, 3);
                        Func.SystemLogger(LogStatus.SYSTEM, this, "[AppBinaryFileFinishWebRequest] " + appId + " size:" + file_size + "MB");
                    }
                    catch (Exception)
                    { 
                    }

                    if (strStatus != "")
                    {
                        // Passes the status text and the length string to the caller's
                        // response-info callback, only when a status description exists.
                        state.respInfoCB(strStatus, strResponse);
                    }

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream read = response.GetResponseStream())
                        {
                            state.streamResponse = read;
                            
                            //連續file 名稱, 防止有不同進度時, file shared 問題
                            string strFilePath = System.IO.Path.GetTempFileName();
                            FileStream fileStream = File.Create(strFilePath);

                            try
                            {
                                int totalRead = 0;

                                // Copies in 8 KB chunks and updates the shared state after each
                                // chunk, so the progress callback sees the running total.
                                Byte[] buffer = new Byte[8192];
                                int bytesRead = 0;
                                while ((bytesRead = read.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    fileStream.Write(buffer, 0, bytesRead);
                                    totalRead += bytesRead;
                                    state.bytesRead = totalRead;

                                    // For example, 4096 bytes read of 8192 gives 50.
                                    double percentDownload = (double)state.bytesRead / (double)state.totalBytes * 100;
                                    TimeSpan download_duration = (DateTime.Now - state.transferStart);
                                    // The rate comes from the bytes read and the time since
                                    // state.transferStart, which the helper set when the transfer
                                    // began.
                                    double kbPerSecond = state.bytesRead * 100 / (download_duration.TotalMilliseconds * 1024);
                                    state.progCB(state.bytesRead, percentDownload, kbPerSecond);

                                    // Logs once per chunk, so large packages add many log lines.
                                    Func.SystemLogger(LogStatus.SYSTEM, this, "[AppBinaryFileFinishWebRequest] " + appId + " received:" + state.bytesRead + "/" + state.totalBytes);
                                }   
                                // The file is closed before extraction so that 7z can open it. The
                                // finally block closes it again, which has no further effect on a
                                // closed FileStream.
                                fileStream.Close();
                                read.Close();
                                response.Close();
                                LogMemberAction logAction = new LogMemberAction();
                                // Records the member's download action before extraction starts,
                                // so it is logged even if extraction later fails.
                                logAction.LogAction(MainContent.login_id, appId, appVersion, MainContent.AppRegions, action);
                                Func.SystemLogger(LogStatus.SYSTEM, this, "[AppBinaryFileFinishWebRequest] OnDownloadCompletedEvent " + appId);
                                // Download completion is raised here, before extraction.
                                // Installation success is reported separately by
                                // OnInstalledCompletedEvent further down.
                                OnDownloadCompletedEvent(this, null);
                                if (needUnzipFile)
                                {
                                    // DownloadingApp.cancelDownload is a static flag. When it is
                                    // set, extraction is skipped, and the later information update
                                    // is skipped as well.
                                    if (!DownloadingApp.cancelDownload)
                                    {
                                        // For an existing install, processes running from the
                                        // folder are killed and the old logs are packed away
                                        // first, so locked files do not stop 7z from overwriting.
                                        // A missing folder marks a new install, which is later
                                        // added to favorites.
                                        if (Directory.Exists(app_root))
                                        {
                                            CheckAppProcessAndKill(app_root);
                                            BackupAppLog();
                                        }
                                        else
                                        {
                                            isNewInstall = true;
                                        }

                                        try
                                        {
                                            string targetPath = app_root;
                                            string zipReportPath = strFilePath;
                                            // Extraction depends on 7z.exe sitting in a 7z
                                            // subfolder of the application root.
                                            string _7zExe = Prop.AppRootPath + "7z\\7z.exe";
                                            if (File.Exists(_7zExe))
                                            {
                                                // Sets the unzip progress bar to 0. The message name
                                                // carries the appId so that only this app's bar
                                                // responds.
                                                Func.SendMessage(this, MessageType.INVOKE, 0, "UpdateUnzipProgressBarValue" + this.appId);
                                                // Must be reset before each run, because the stderr
                                                // handler only ever sets it to true.
                                                isErrorDataReceived = false;
                                                Process process7z = new Process();
                                                process7z.StartInfo.FileName = _7zExe;
                                                // x extracts with full paths, -o sets the output
                                                // folder (the app root), -y answers yes to every
                                                // prompt so files are overwritten, and -bsp1 sends
                                                // percentage progress to stdout, where
                                                // process7z_OutputDataReceived parses it.
                                                process7z.StartInfo.Arguments = "x \"" + zipReportPath + "\" -o\"" + targetPath + "\" -y -bsp1";
                                                process7z.StartInfo.UseShellExecute = false;
                                                process7z.StartInfo.RedirectStandardOutput = true;
                                                process7z.StartInfo.RedirectStandardError = true;
                                                process7z.StartInfo.CreateNoWindow = true;
                                                process7z.OutputDataReceived += new DataReceivedEventHandler(process7z_OutputDataReceived);
                                                process7z.ErrorDataReceived += new DataReceivedEventHandler(process7z_ErrorDataReceived);
                                                process7z.Start();

                                                // Both streams are read asynchronously, so neither
                                                // pipe can fill up and block 7z while WaitForExit
                                                // waits. The exit code is not read; success is
                                                // judged only by whether stderr produced any
                                                // non-blank text.
                                                process7z.BeginOutputReadLine();
                                                process7z.BeginErrorReadLine();
                                                process7z.WaitForExit();
                                                Func.SendMessage(this, MessageType.INVOKE, 100, "UpdateUnzipProgressBarValue" + this.appId);
                                                Thread.Sleep(300);
                                            }
                                            else
                                            {
                                                // The return still runs the finally block, which
                                                // deletes the temp file.
                                                Func.SystemLogger(LogStatus.SYSTEM, this, "解壓縮失敗 7z.exe 不存在");
                                                OnFailedEvent(this, null);
                                                return;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, "解壓縮失敗" + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
                                            OnFailedEvent(this, new I4Framework.I4EventArgs(Status.Failed, ex.StackTrace));
                                            response.Close();
                                            return;
                                        }

                                        // Any non-blank stderr line during extraction counts as
                                        // failure, for example a file that could not be
                                        // overwritten because it is locked.
                                        if (this.isErrorDataReceived)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, "有檔案無法覆蓋，解壓縮失敗");
                                            OnFailedEvent(this, null);
                                            response.Close();
                                            return;
                                        }
                                        Func.SystemLogger(LogStatus.SYSTEM, this, "App解壓縮成功 " + appId);
                                        try
                                        {
                                            //若有備份檔, 刪除
                                            if (File.Exists(MainContent.AppFilesPath + appId + ".bak.zip"))
                                            {
                                                File.Delete(MainContent.AppFilesPath + appId + ".bak.zip");
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }

                                }
                                else
                                {
                                    //下載zip檔
                                    //copy zip檔到env\files
                                    //判斷若檔案已存在，刪除
                                    string targetDir = "";
                                    // In the keep-zip branch, the package is stored for a later
                                    // update instead of replacing files that are in use. Older
                                    // zips whose names begin with appId are deleted first, then
                                    // the new one is copied as appId_version.zip; for example
                                    // appId "A1" and version "2.0" give "A1_2.0.zip". After this
                                    // branch, the information update below still runs.
                                    if (int.Parse(appCate) < 0)
                                    {
                                        targetDir = MainContent.controllerPath;
                                    }
                                    else
                                    { 
                                        targetDir = MainContent.AppFilesPath;
                                    }
                                    DirectoryInfo filedir = new DirectoryInfo(targetDir);
                                    foreach (FileInfo fi in filedir.GetFiles())
                                    {
                                        if (fi.Extension.ToLower() == ".zip" && fi.Name.StartsWith(appId))
                                        {
                                            File.Delete(fi.FullName);
                                        }
                                    }
                                    File.Copy(strFilePath, targetDir + appId + "_" + appVersion + ".zip", true);
                                    // Tab headers and tray messages belong to WPF objects, so the
                                    // update is queued on the main window's dispatcher. It runs
                                    // later, after this method may already have returned.
                                    MainContent.self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                                                                                                                delegate()
                                                                                                                {
                                                                                                                    try
                                                                                                                    {
                                                                                                                        bool isApp = false;
                                                                                                                        // Finds page8 tabs whose Hashtable tag has this
                                                                                                                        // APPID. Tabs without a Hashtable tag are skipped.
                                                                                                                        foreach (TabItem tabItem in MainContent.page8.tabControl.Items)
                                                                                                                        {
                                                                                                                            Hashtable app = tabItem.Tag as Hashtable;
                                                                                                                            if (app == null)
                                                                                                                            {
                                                                                                                                continue;
                                                                                                                            }
                                                                                                                            if (app["APPID"].ToString() == this.appId)
                                                                                                                            {
                                                                                                                                isApp = true;
                                                                                                                                // The "Need update" suffix is added only when the
                                                                                                                                // tab holds a UserControl under "UC", that is, when
                                                                                                                                // the app's view is loaded.
                                                                                                                                if (app.ContainsKey("UC") && app["UC"] is System.Windows.Controls.UserControl)
                                                                                                                                {
                                                                                                                                    tabItem.Header = app["NAME"].ToString() + "(" + Func.GetResource("APPM.k1302", "Need update").ToString() + ")";
                                                                                                                                }
                                                                                                                            }
                                                                                                                        }
                                                                                                                        // The restart prompt appears in the tray when at
                                                                                                                        // least one tab for this app was found, whether or
                                                                                                                        // not its header was changed.
                                                                                                                        if (isApp)
                                                                                                                        {
                                                                                                                            MainContent.self.ShowSystemTrayMessage(this.appName, Func.GetResource("APPM.k1301", "Please restart system to update").ToString(), "", this.appId, this.appVersion, false);
                                                                                                                        }

                                                                                                                    }
                                                                                                                    catch (Exception ex)
                                                                                                                    {
                                                                                                                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                                                                                        OnFailedEvent(this, new I4Framework.I4EventArgs(I4Framework.Define.Status.Failed, ex.StackTrace));
                                                                                                                    }
                                                                                                                    return;
                                                                                                                }));
                                }

                            }
                            catch (Exception ex)
                            {
                                // Any error while writing, extracting or copying ends here with a
                                // failure event. The finally block still removes the temp file.
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                OnFailedEvent(this, new I4Framework.I4EventArgs(Define.Status.Failed, ex.StackTrace));
                                return;
                            }
                            finally
                            {
                                // Runs on every exit from the copy loop, including the early
                                // returns, so the temp file never outlives this call. A delete
                                // failure is ignored.
                                fileStream.Close();
                                try
                                {
                                    File.Delete(strFilePath);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any non-OK status that gets this far is treated as a failed download,
                        // and the body is not read.
                        OnFailedEvent(this, null);
                        response.Close();
                        return;
                    }
                }
                try
                {
                    // The second phase also runs after the keep-zip branch, so it updates the
                    // information files of whatever is already installed in app_root.
                    if (!DownloadingApp.cancelDownload)
                    {
                        int cate = 0;
                        int.TryParse(appCate, out cate);

                        // For a controller, only VERSION in SettingInfo.xml is changed. Nothing is
                        // done if the file does not exist, and this branch raises no completion
                        // event.
                        if (cate < 0)
                        {//控制器AppInfo.xml要改的版本資訊放在SettingInfo.xml
                            string settingInfoFileName = app_root + "SettingInfo.xml";
                            if (File.Exists(settingInfoFileName))
                            {
                                // Property reads and writes the whole key-value map as XML, so
                                // every other entry is written back unchanged.
                                Property<string, string> infoMap = new Property<string, string>();
                                XmlTextReader read = new XmlTextReader(settingInfoFileName);
                                infoMap.ReadXml(read);
                                read.Close();
                                infoMap["VERSION"] = appVersion;
                                XmlTextWriter writer = new XmlTextWriter(settingInfoFileName, Encoding.UTF8);
                                writer.Formatting = System.Xml.Formatting.Indented;
                                infoMap.WriteXml(writer);
                                writer.Close();
                            }
                        }
                        else
                        {
                            // An installed app must ship AppInfo.xml inside its root folder; if it
                            // is missing, the branch below reports a failure.
                            string appinfoFileName = app_root + "AppInfo.xml";
                            Func.SystemLogger(LogStatus.SYSTEM, this, "[AppBinaryFileFinishWebRequest] write AppInfo.xml " + appinfoFileName + " appVersion=" + appVersion);
                            if (File.Exists(appinfoFileName))
                            {
                                // UpdateAppInfo returns false when the file is missing, the
                                // executable named in it does not exist, or an exception occurs.
                                // UpdateXPL is called either way.
                                bool isSuccess = UpdateAppInfo(appinfoFileName, appId, appName, appVersion, appCate, timeStamp, appUid, statusCode, appSid, appImage);
                                MainContent.self.UpdateXPL(appId, "");

                                if (isSuccess)
                                {
                                    try
                                    {
                                        // An optional AfterInstallExe entry names a program under
                                        // APPDIR that is run once per product version after
                                        // installation.
                                        Property<string, string> myInfoMap = AppInfo.GetAppInfoMap(appinfoFileName, this, true);
                                        if (myInfoMap.ContainsKey("AfterInstallExe"))
                                        {
                                            string exeFile = MainContent.AppFilesPath + appId + "\\" + myInfoMap["APPDIR"] + "\\" + myInfoMap["AfterInstallExe"];
                                            if (File.Exists(exeFile))
                                            {
                                                bool needExecute = true;
                                                // AfterInstallExeVer.txt holds "name=version" lines.
                                                // The program runs unless a line for this name
                                                // records the same ProductVersion as the file now on
                                                // disk; for example a stored "setup.exe=1.2" and a
                                                // current 1.2 skip the run.
                                                string productVersion = FileVersionInfo.GetVersionInfo(exeFile).ProductVersion;
                                                string productVersionFile = MainContent.AppFilesPath + appId + "\\AfterInstallExeVer.txt";
                                                if (File.Exists(productVersionFile))
                                                {
                                                    StreamReader fileReader = new StreamReader(productVersionFile);
                                                    string line = null;
                                                    string disVer = "";
                                                    try
                                                    {
                                                        while ((line = fileReader.ReadLine()) != null)
                                                        {
                                                            // A line without "=" makes columns[1] throw. The
                                                            // empty catch then ends the scan, leaving disVer
                                                            // empty, so the program runs.
                                                            string[] columns = line.Split('=');
                                                            if (columns[0] == myInfoMap["AfterInstallExe"])
                                                            {
                                                                disVer = columns[1];
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    catch (Exception) { }
                                                    fileReader.Close();
                                                    if (disVer == productVersion)
                                                    {
                                                        needExecute = false;
                                                    }
                                                }
                                                if (needExecute)
                                                {
                                                    try
                                                    {
                                                        // The file is overwritten with one line for the
                                                        // current program, and this happens before the run,
                                                        // so a program that fails is not run again for the
                                                        // same version.
                                                        using (StreamWriter outputFile = new StreamWriter(productVersionFile))
                                                        {
                                                            string content = string.Format("{0}={1}", myInfoMap["AfterInstallExe"], productVersion);
                                                            outputFile.WriteLine(content);
                                                        }
                                                    }
                                                    catch (Exception) { }
                                                    Func.SystemLogger(LogStatus.SYSTEM, this, "execute AfterInstallExe " + exeFile);
                                                    // Runs the program with /q /norestart and blocks
                                                    // this callback thread until it exits. Any error in
                                                    // this step is swallowed by the catch below.
                                                    Process.Start(new ProcessStartInfo(exeFile, "/q /norestart")).WaitForExit();
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception) { }
                                    // Installation is reported even if the post-install step
                                    // failed, and a newly created app folder is then added to
                                    // favorites.
                                    OnInstalledCompletedEvent(this, null);
                                    if (isNewInstall)
                                    {
                                        MainContent.self.AddToFavorite(appId, true);
                                    }
                                }
                                else
                                {
                                    // The files are already extracted, but the update of
                                    // AppInfo.xml did not succeed, so the install is reported as
                                    // failed.
                                    OnFailedEvent(this, null);
                                    return;
                                }
                            }
                            else
                            { 
                                // Clears the static cancel flag, shows a localized message box
                                // from this background thread, and reports failure.
                                Func.SystemLogger(LogStatus.SYSTEM, this, "[AppBinaryFileFinishWebRequest] AppInfo.xml not exist " + appinfoFileName);
                                DownloadingApp.cancelDownload = false;
                                MessageBox.Show(Func.GetResource("APPM.k911", null).ToString());
                                OnFailedEvent(this, null);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    OnFailedEvent(this, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                OnFailedEvent(this, null);
            }
        }

        /// <summary>
        /// Null data arrives when the stream closes, and blank lines are ignored. Any other stderr
        /// text marks the extraction as failed.
        /// </summary>
        void process7z_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                Trace.WriteLine("[process7z_ErrorDataReceived] " + e.Data);
                if (e.Data != null && e.Data.Trim().Length > 0)
                {//無法複寫檔案時會有訊息.Unexpected end of archive,ERROR: Can't open file,Dowload檔案錯誤,等訊息
                    this.isErrorDataReceived = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Parses -bsp1 progress lines. The text before the first "%" must parse as a number; for
        /// example " 45% 12 - a.dll" gives " 45", which TryParse reads as 45 and sends to the unzip
        /// progress bar. Lines without "%" are ignored.
        /// </summary>
        void process7z_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                if (e.Data != null && e.Data.Length > 0 && e.Data.IndexOf("%") >= 0)
                {
                    string[] datas = e.Data.Split('%');
                    double value = 0;
                    if (double.TryParse(datas[0], out value))
                    {
                        Func.SendMessage(this, MessageType.INVOKE, value, "UpdateUnzipProgressBarValue" + this.appId);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Draws the image into a square bitmap of the given size and returns it as an icon. With
        /// keepAspectRatio, a 200x100 image and size 96 give r = 2, w = 96, h = 48, y = 24, so the
        /// image is centred with empty bands above and below. Square images, or keepAspectRatio
        /// false, fill the whole square.
        /// </summary>
        public static System.Drawing.Icon MakeIcon(System.Drawing.Image img, int size, bool keepAspectRatio)
        {
            Bitmap square = new Bitmap(size, size); // create new bitmap
            Graphics g = System.Drawing.Graphics.FromImage(square); // allow drawing to it

            int x, y, w, h; // dimensions for new image

            if (!keepAspectRatio || img.Height == img.Width)
            {
                // just fill the square
                x = y = 0; // set x and y to 0
                w = h = size; // set width and height to size
            }
            else
            {
                // work out the aspect ratio
                float r = (float)img.Width / (float)img.Height;

                // set dimensions accordingly to fit inside size^2 square
                if (r > 1)
                { // w is bigger, so divide h by r
                    w = size;
                    h = (int)((float)size / r);
                    x = 0; y = (size - h) / 2; // center the image
                }
                else
                { // h is bigger, so multiply w by r
                    w = (int)((float)size * r);
                    h = size;
                    y = 0; x = (size - w) / 2; // center the image
                }
            }

            // make the image shrink nicely by using HighQualityBicubic mode
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(img, x, y, w, h); // draw image with specified dimensions
            g.Flush(); // make sure all drawing ops are complete before we save

            return System.Drawing.Icon.FromHandle(square.GetHicon());
        }

        /// <summary>
        /// Loads the picture, builds a 96-pixel icon that keeps the aspect ratio, and writes it to
        /// iconfile. Errors are logged and not rethrown, so callers cannot tell whether it
        /// succeeded.
        /// </summary>
        public static void PictureToIcon(string picturefile, string iconfile, int iconsize)
        {
            try
            {
                System.Drawing.Icon ico = MakeIcon(System.Drawing.Image.FromFile(picturefile, true), 96, true);
                FileStream fs = File.Create(iconfile);
                ico.Save(fs);
                fs.Close();
                ico.Dispose();

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void LogFinishWebRequest(IAsyncResult result)
        {
        }

        /// <summary>
        /// Joins the running processes with WMI's Win32_Process by id to get each executable path.
        /// It kills every process whose path starts with app_path, for example any exe under
        /// AppFilesPath\A1\. Kill errors for single processes, such as access denied or a process
        /// that already exited, are ignored.
        /// </summary>
        private void CheckAppProcessAndKill(string app_path)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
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
                            if (item.Path != null && item.Path.StartsWith(app_path))
                            {
                                item.Process.Kill();
                                Func.SystemLogger(LogStatus.SYSTEM, this, "[CheckAppProcessAndKill] kill process " + item.Path);
                            }
                        }
                        catch (Exception)
                        { 
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads APPDIR from the existing AppInfo.xml, packs APPDIR\Logs into
        /// AppFilesPath\appId_Logs\ under a name that ends in the current time, and then deletes
        /// the Logs folder. Packing comes first, so a failed pack throws before the delete and the
        /// logs stay in place. A missing AppInfo.xml or Logs folder means nothing is done.
        /// </summary>
        private void BackupAppLog()
        {
            try
            {
                string app_root = "";
                int cate_id = 0;
                int.TryParse(appCate, out cate_id);
                if (cate_id < 0)
                {
                    app_root = MainContent.controllerPath + appId + "\\";
                }
                else
                {
                    app_root = MainContent.AppFilesPath + appId + "\\";
                }
                string appinfoFileName = app_root + "AppInfo.xml";
                if (File.Exists(appinfoFileName))
                {
                    Property<string, string> infoMap = new Property<string, string>();
                    XmlTextReader read = new XmlTextReader(appinfoFileName);
                    infoMap.ReadXml(read);
                    read.Close();
                    string log_root = app_root + infoMap["APPDIR"] + "\\Logs";
                    if (Directory.Exists(log_root))
                    {
                        string backupDir = MainContent.AppFilesPath + appId + "_Logs\\";
                        if (!Directory.Exists(backupDir))
                        {
                            Directory.CreateDirectory(backupDir);
                        }

                        Common.PackFiles(log_root, backupDir, appId + "_Logs_ " + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture));
                        Func.SystemLogger(LogStatus.SYSTEM, this, "[BackupAppLog] app 舊 log 備份成功");
                        MainContent.DeleteDirectory(log_root);
                        Func.SystemLogger(LogStatus.SYSTEM, this, "[BackupAppLog] app 舊 log 刪除成功");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Loads AppInfo.xml, refreshes the version, date, category, signature and key entries,
        /// writes it back, then registers the URI handler, patches .config files and saves the icon
        /// images. It returns false when the file or the executable is missing, or when an
        /// exception occurs before the end.
        /// </summary>
        public static bool UpdateAppInfo(string appinfoFileName, string appId, string appName, string appVersion, string appCate, string timeStamp, string appUid, string statusCode, string appSid, System.Drawing.Image appImage)
        {
            try
            {
                Func.SystemLogger(LogStatus.SYSTEM, null, "[UpdateAppInfo] appinfoFileName=" + appinfoFileName + " appId=" + appId + " appVersion=" + appVersion);
                if (File.Exists(appinfoFileName))
                {
                    Property<string, string> infoMap = new Property<string, string>();
                    XmlTextReader read = new XmlTextReader(appinfoFileName);
                    infoMap.ReadXml(read);
                    read.Close();

                    // These entries are always overwritten. DATE uses the current culture's
                    // default date format.
                    infoMap["APPNAME"] = appName;
                    infoMap["APPVER"] = appVersion;
                    
                    infoMap["DATE"] = DateTime.Now.ToString();
                    infoMap["CATE"] = appCate;
                    infoMap["TIMESTAMP"] = timeStamp;

                    // An empty user id keeps the UID already stored in the file.
                    if (appUid != "")
                    {
                        infoMap["UID"] = appUid;
                    }
                    // The root is always under AppFilesPath, so the executable path is built there
                    // even if the category is negative.
                    string app_root = MainContent.AppFilesPath + appId + "\\";
                    string exeFileName = app_root + infoMap["APPDIR"] + "\\" + infoMap["APPEXE"];
                    // Review and trial builds, status "06" or "08", are marked ReviewVer "1";
                    // every other code, including an empty one, is marked "0".
                    if (statusCode == "06" || statusCode == "08")
                    {//送審修改的版本或試用版本
                        infoMap["ReviewVer"] = "1";
                    }
                    else
                    {
                        infoMap["ReviewVer"] = "0";
                    }
                    infoMap["StatusCode"] = statusCode;
                    
                    FileInfo fileInfo = new FileInfo(exeFileName);
                    // If the executable named by APPDIR and APPEXE does not exist, a message is
                    // shown and false is returned before anything is written, so AppInfo.xml keeps
                    // its old content.
                    if (null == infoMap || !fileInfo.Exists)
                    {
                        Func.SystemLogger(LogStatus.SYSTEM, null, infoMap["APPEXE"] + " not exist");
                        MessageBox.Show(infoMap["APPEXE"] + Func.GetResource("APPM.k910", null).ToString());
                        return false;
                    }

                    // SIGN is the Base64 MD5 of the executable path relative to the application
                    // root, then the version, then the file length. For example
                    // "files\A1\bin\a.exe", "2.0" and 1024 give the string
                    // "files\A1\bin\a.exe2.01024". Substring expects exeFileName to begin with
                    // Prop.AppRootPath.
                    StringBuilder sb = new StringBuilder();
                    sb.Append(exeFileName.Substring(Prop.AppRootPath.Length)).Append(appVersion);
                    sb.Append(fileInfo.Length);
                    MD5 md5 = MD5.Create();
                    byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
                    infoMap["SIGN"] = Convert.ToBase64String(md5.ComputeHash(bytes));

                    // RUNKEY is the Base64 MD5 of appId followed by the service key, using the
                    // same MD5 instance.
                    byte[] runkeyBytes = Encoding.UTF8.GetBytes(appId + appSid);
                    infoMap["RUNKEY"] = Convert.ToBase64String(md5.ComputeHash(runkeyBytes));
                    infoMap["APPID"] = appId;

                    // The service key is stored only in the form returned by Common.RSAEncrypt.
                    infoMap["ServiceKey"] = Common.RSAEncrypt(appSid);
                    #region dll
                    // EXELIST is a comma-separated list of file names under APPDIR. Blank entries
                    // are skipped, so "a.dll,,b.dll" yields two paths.
                    List<string> dllPath = new List<string>();
                    if (infoMap.ContainsKey("EXELIST"))
                    {
                        string[] dllList = infoMap["EXELIST"].Split(',');
                        for (int i = 0; i < dllList.Length; ++i)
                        {
                            if (dllList[i].Trim().Length > 0)
                            {
                                dllPath.Add(app_root + infoMap["APPDIR"] + "\\" + dllList[i]);
                            }
                        }
                    }


                    #endregion

                    // AppInfo.xml is written before the registry and config steps, so a later
                    // failure there leaves the new entries in place.
                    XmlTextWriter writer = new XmlTextWriter(appinfoFileName, Encoding.UTF8);
                    writer.Formatting = System.Xml.Formatting.Indented;
                    infoMap.WriteXml(writer);
                    writer.Close();

                    // register uri
                    try
                    {
                        // A registry failure is logged and shown to the user, but the update still
                        // counts as successful.
                        Func.WriteRegistry(appUid, exeFileName);// uri handler
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
                        MessageBox.Show(ex.ToString());
                    }

                    //若batload存在, 更新工作表相關關聯
                    string batFileAndPath = exeFileName + ".config";
                    if (File.Exists(batFileAndPath))
                    {
                        try
                        {
                            XDocument doc = XDocument.Load(batFileAndPath);

                            var setting1 = doc.Descendants("setting").Where(e => (string)e.Attribute("name") == "AppManager").FirstOrDefault();
                            if (setting1 != null)
                            {
                                setting1.Element("value").Value = Prop.AppRootPath;
                                doc.Save(batFileAndPath);
                            }

                            var setting2 = doc.Descendants("setting").Where(e => (string)e.Attribute("name") == "AppManagerRegister").FirstOrDefault();
                            if (setting2 != null)
                            {
                                setting2.Element("value").Value = Prop.AppID;
                                doc.Save(batFileAndPath);
                            }

                            var setting3 = doc.Descendants("setting").Where(e => (string)e.Attribute("name") == "AppManagerRegion").FirstOrDefault();
                            if (setting3 != null)
                            {
                                setting3.Element("value").Value = Func.GetAppGlobalPermanentData("REGIONS", "").ToString();
                                doc.Save(batFileAndPath);
                            }

                            var setting4 = doc.Descendants("setting").Where(e => (string)e.Attribute("name") == "AppID").FirstOrDefault();
                            if (setting4 != null)
                            {
                                setting4.Element("value").Value = appId;
                                doc.Save(batFileAndPath);
                            }

                            var setting5 = doc.Descendants("setting").Where(e => (string)e.Attribute("name") == "AppVersion").FirstOrDefault();
                            if (setting5 != null)
                            {
                                setting5.Element("value").Value = appVersion;
                                doc.Save(batFileAndPath);
                            }

                            var setting6 = doc.Descendants("setting").Where(e => (string)e.Attribute("name") == "ServiceKey").FirstOrDefault();
                            if (setting6 != null)
                            {
                                setting6.Element("value").Value = Common.RSAEncrypt(appSid);
                                doc.Save(batFileAndPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }


                    // Each listed DLL with a .config file gets the root path, an AppID of appId
                    // plus "." plus the DLL file name (for example "A1.Tool.dll"), and the
                    // encrypted service key.
                    foreach (string dllPathFile in dllPath)
                    {
                        //若config存在, 更新工作表相關關聯
                        batFileAndPath = dllPathFile + ".config";
                        if (File.Exists(batFileAndPath))
                        {
                            string dllFileName = new FileInfo(dllPathFile).Name;
                            try
                            {
                                XDocument doc = XDocument.Load(batFileAndPath);

                                var setting1 = doc.Descendants("setting").Where(e => (string)e.Attribute("name") == "AppManager").FirstOrDefault();
                                if (setting1 != null)
                                {
                                    setting1.Element("value").Value = Prop.AppRootPath;
                                    doc.Save(batFileAndPath);
                                }

                                var setting2 = doc.Descendants("setting").Where(e => (string)e.Attribute("name") == "AppID").FirstOrDefault();
                                if (setting2 != null)
                                {
                                    setting2.Element("value").Value = appId + "." + dllFileName;
                                    doc.Save(batFileAndPath);
                                }

                                var setting3 = doc.Descendants("setting").Where(e => (string)e.Attribute("name") == "ServiceKey").FirstOrDefault();
                                if (setting3 != null)
                                {
                                    setting3.Element("value").Value = Common.RSAEncrypt(appSid);
                                    doc.Save(batFileAndPath);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                    }

                    // The PNG is rewritten on every update when an image was given. An .ico is
                    // created only when AppInfo.xml has no APPICO entry and no AppImg.ico exists
                    // yet.
                    string pngFileName = app_root + "AppImg.png";
                    if (appImage != null)
                    {
                        appImage.Save(pngFileName, ImageFormat.Png);
                    }
                    if (!infoMap.ContainsKey("APPICO") && appImage != null)
                    {
                        string icoFileName = app_root + "AppImg.ico";
                        if (!File.Exists(icoFileName))
                        {

                            PictureToIcon(pngFileName, icoFileName, appImage.Size.Width);
                        }
                    }
                    // True means AppInfo.xml was written. Failures in the registry, config and
                    // image steps before this point do not change the result.
                    return true;
                }
                else
                {
                    // Without AppInfo.xml nothing is written and the caller receives false.
                    return false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
                return false;
            }
        }
    }
}
