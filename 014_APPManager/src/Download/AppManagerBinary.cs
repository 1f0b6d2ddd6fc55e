/*
 * Downloads an application's update archive to AppRootPath\Update\<name>.<version>.zip and records
 * the new version in update.xml. Download does nothing without update.xml and completes at once if
 * the zip for that version exists. Otherwise it registers a "name-version" key in two static
 * collections, aborts in-flight downloads of other versions of the same name, and calls the
 * AppManagerBinaryEx or AppManagerBinary servlet. AppManagerBinaryFileFinishWebRequest clears the
 * key, streams the body to a temp file while reporting progress, moves it into place and updates
 * update.xml before raising OnDownloadCompletedEvent. Failures raise OnFailedEvent.
 */
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Net;
using System.IO;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using I4Framework;
using I4Framework.Serializable;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Globalization;

namespace APPManager.Download
{
    class AppManagerBinary
    {
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        public event DownloadCompletedDelegate OnDownloadCompletedEvent;
        public event DownloadFailedDelegate OnFailedEvent;
        string name = "";
        /// <summary>
        /// The update.xml key that receives the downloaded version; its current-version counterpart
        /// is derived by replacing "NewVer" with "CurrVer".
        /// </summary>
        string verkey = "";
        string server_ver = "";
        string curr_ver = "";
        Encoding encoding;
        public WebRequestHelper webReq; // for timeout event
        /// <summary>
        /// Static registry of "name-version" keys for downloads in flight, shared by all instances.
        /// A key is added just before the servlet call and removed when the response or failure
        /// callback runs.
        /// </summary>
        public static List<string> list_downloading_key = new List<string>();
        /// <summary>
        /// Maps each in-flight key to its helper, so a later request for another version of the
        /// same app can abort it.
        /// </summary>
        public static Dictionary<string, WebRequestHelper> dict_webreq = new Dictionary<string, WebRequestHelper>();

        public void Download(string Name, string Version, string VerKey, string CurrVersion)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[Download] Name=" + Name + " Version=" + Version + " CurrVersion=" + CurrVersion + " useAppManagerBinaryEx=" + MainContent.useAppManagerBinaryEx});
            string strAppInfoPath = Prop.AppRootPath + "update.xml";
            // Without update.xml the method returns silently: neither event is raised, so a caller
            // waiting on one gets no signal.
            if (!File.Exists(strAppInfoPath))
            {
                Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[Download] update.xml not exist!!" });
                return;
            }
            this.name = Name;
            this.server_ver = Version;
            this.curr_ver = CurrVersion;
            this.verkey = VerKey;

            // Encoding.GetEncoding throws for an unknown name, and this line runs outside the try,
            // so that exception reaches the caller.
            this.encoding = Encoding.GetEncoding(Func.GetAppProperty("AppBinaryEncoding", "UTF-8") + "");

            // 02.09 新版下載檔路徑改為 ..\Update\應用程式名稱(ApplicationName).Version.zip
            String strFileName = "";
            strFileName = Prop.AppRootPath + "Update" + "\\";
            // For example, name "Foo" and version "1.2.0" give Update\Foo.1.2.0.zip under
            // AppRootPath.
            String zipfile = strFileName + name + "." + server_ver + ".zip";
            // An archive already on disk for this version counts as success. update.xml is updated
            // exactly as after a real download, and completion is raised without any request.
            if (File.Exists(zipfile))
            {
                Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[Download] File already downloaded!! (" + zipfile + ") Skip downloading..." });
                if (File.Exists(strAppInfoPath))
                {
                    Property<string, string> p_version = Common.ReadUpdateXml();
                    // The matching current-version key, e.g. "FooNewVer" to "FooCurrVer", is
                    // seeded with "0.0.0" if absent, so both entries exist after the write.
                    if (!p_version.ContainsKey(verkey.Replace("NewVer", "CurrVer")))
                    {
                        p_version[verkey.Replace("NewVer", "CurrVer")] = "0.0.0";
                    }
                    p_version[verkey] = server_ver;
                    Common.WriteUpdateXml(p_version);
                }
                OnDownloadCompletedEvent.Invoke(this, null);
               
                return;
            }
            // check if it is downloading, abort the previous version
            // 1. check app downloaded list
            if (list_downloading_key.Contains(name+"-"+server_ver))
            {
                Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[Download] "+name+"-"+server_ver+ " is downloading...... please wait" });
                return;
            }
            // ToList takes a copy so entries can be removed inside the loop. Each other version of
            // the same name is aborted and dropped from both registries.
            foreach (string s in list_downloading_key.ToList())
            {
                if (s.StartsWith(name + "-"))
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[Download] abort other version downloading......" });
                    dict_webreq[s].AbortDownloading();
                    dict_webreq.Remove(s);
                    list_downloading_key.Remove(s);
                }
            }

            try
            {
                webReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");

                // The extended servlet also receives the installed version. It is chosen only when
                // AppManagerInfo has turned on useAppManagerBinaryEx and CurrVersion is non-empty.
                if (MainContent.useAppManagerBinaryEx && curr_ver!="")
                {
                    Dictionary<string, object> pdata = new Dictionary<string, object>();
                    pdata["NAME"] = Name;
                    pdata["SVERSION"] = server_ver;
                    pdata["CVERSION"] = curr_ver;
                    pdata["USER"] = MainContent.login_id;
                    // Fourteen digits from year down to second, formatted with the invariant
                    // culture so the digits do not depend on the user's locale.
                    pdata["TS"] = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);

                    // An empty server version leaves before any registration, again without
                    // raising an event.
                    if (server_ver == "")
                        return;
                    // Registered before Servlet is called, so a later call for the same key sees
                    // the download as in progress.
                    list_downloading_key.Add(Name + "-" + server_ver);
                    dict_webreq[Name + "-" + server_ver] = webReq;
                    Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[Download] call servlet AppManagerBinaryEx " + name + "-" + server_ver});
                    string jsonreq = JsonConvert.SerializeObject(pdata);

                    webReq.OnRequestFailedEvent += webReq_OnRequestFailedEvent;
                    webReq.Servlet(jsonreq, "AppManagerBinaryEx", AppManagerBinaryFileFinishWebRequest, false);
                }
                else
                {
                    Dictionary<string, object> pdata = new Dictionary<string, object>();
                    pdata["NAME"] = Name;
                    pdata["VERSION"] = server_ver;
                    pdata["USER"] = MainContent.login_id;
                    pdata["TS"] = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);

                    if (server_ver == "")
                        return;
                    list_downloading_key.Add(Name + "-" + server_ver);
                    dict_webreq[Name + "-" + server_ver] = webReq;
                    Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[Download] call servlet AppManagerBinary " + name + "-" + server_ver });
                    string jsonreq = JsonConvert.SerializeObject(pdata);

                    webReq.OnRequestFailedEvent += webReq_OnRequestFailedEvent;
                    webReq.Servlet(jsonreq, "AppManagerBinary", AppManagerBinaryFileFinishWebRequest, false);    // for timeout event
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                this.OnFailedEvent(this, null);
            }
        }

        /// <summary>
        /// Removes this request's key from both registries so it can be retried, and sets
        /// CheckSystemUpdateSync.downloadError. OnFailedEvent is then raised outside the try, so an
        /// exception from a handler is not caught here.
        /// </summary>
        private void webReq_OnRequestFailedEvent(object sender, EventArgs e)
        {
            try {
                Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[webReq_OnRequestFailedEvent] "+name+"-"+server_ver});
                CheckSystemUpdateSync.downloadError = true;
                // remove from downloaded list in this time
                if (list_downloading_key.Contains(name + "-" + server_ver))
                {
                    list_downloading_key.Remove(name + "-" + server_ver);
                }
                if (dict_webreq.ContainsKey(name + "-" + server_ver))
                {
                    dict_webreq.Remove(name + "-" + server_ver);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            OnFailedEvent(this, null);
        }

        /// <summary>
        /// The registry key is removed first, before the response is examined, so even a failed or
        /// non-OK response frees the key for a new attempt.
        /// </summary>
        private void AppManagerBinaryFileFinishWebRequest(IAsyncResult result)
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[AppManagerBinaryFileFinishWebRequest] " + name + "-" + server_ver });
                // remove from downloaded list in this time
                if (list_downloading_key.Contains(name + "-" + server_ver))
                {
                    list_downloading_key.Remove(name + "-" + server_ver);
                }
                if (dict_webreq.ContainsKey(name + "-" + server_ver))
                {
                    dict_webreq.Remove(name + "-" + server_ver);
                }
                String strFileName = "";
                strFileName = Prop.AppRootPath + "Update" + "\\";

                //file_name
                WebRequestState wState = (WebRequestState)result.AsyncState;
                WebRequest req = wState.request;
                string responseInformation = "";
                string length = "";

                using (HttpWebResponse resp = (HttpWebResponse)req.EndGetResponse(result))
                {
                    wState.response = resp;
                    responseInformation = resp.StatusDescription;
                    // Kept in the shared state as the denominator for the progress percentage
                    // computed in the read loop.
                    wState.totalBytes = wState.response.ContentLength;
                    length = wState.response.ContentLength + "";
                    // The size log is best effort; a conversion failure is ignored.
                    try
                    {
                        double mb = Math.Round(Convert.ToDouble(length) / 1024.0 / 1024.0, 3);
                        Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[AppManagerBinaryFileFinishWebRequest] " + name + "-" + server_ver+ " size:"+mb+"MB" });
                    }
                    catch (Exception)
                    {

                    }
                    if (responseInformation != "")
                    {
                        // Gives the caller's callback the status description and length string
                        // before any of the body is read.
                        wState.respInfoCB(responseInformation, length);
                    }

                    if (resp.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream strm = resp.GetResponseStream())
                        {
                            // The body goes to a new temporary file first, so a partial download
                            // never appears under the final zip name.
                            string archFilename = System.IO.Path.GetTempFileName();
                            FileStream fs = System.IO.File.Create(archFilename);
                            try
                            {
                                int filesize = 0;
                                int bytesRead = 0;
                                byte[] buffBytesRecv = new byte[8192];
                                while ((bytesRead = strm.Read(buffBytesRecv, 0, buffBytesRecv.Length)) > 0)
                                {
                                    fs.Write(buffBytesRecv, 0, bytesRead); //write the bytes to local disk in 8192 byte blocks
                                    filesize += bytesRead;

                                    wState.bytesRead = filesize;

                                    // Recomputed after every block of up to 8192 bytes: 4,096 of
                                    // 8,192 bytes gives 50 percent, and 1,048,576 bytes after
                                    // 1,000 ms gives a speed value of 102.4.
                                    double newPercent = ((double)wState.bytesRead / (double)wState.totalBytes) * 100;
                                    TimeSpan difference = DateTime.Now - wState.transferStart;
                                    double speed = wState.bytesRead * 100f / (difference.TotalMilliseconds * 1024);   // KBytes/S
                                    wState.progCB(wState.bytesRead, newPercent, speed);
                                    Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[AppManagerBinaryFileFinishWebRequest] " + name + "-" + server_ver + " received:" + wState.bytesRead + "/" + wState.totalBytes});
                                }

                                fs.Close();
                                strm.Close();
                                resp.Close();

                                LogMemberAction act = new LogMemberAction();
                                // Records an "UPD" action for the user, app, version and regions
                                // once the whole body is on disk.
                                act.LogAction(MainContent.login_id, name, server_ver, MainContent.AppRegions, "UPD");

                                if (!Directory.Exists(strFileName))
                                    Directory.CreateDirectory(strFileName);

                                // 02.09 新版下載檔路徑改為 ..\Update\應用程式名稱(ApplicationName).Version.zip
                                string binaryfile = strFileName + name + "." + server_ver + ".zip";
                                // The temp file is moved only when no archive with that name
                                // exists yet. If one does, it is kept, and the temp copy is
                                // deleted in the finally block.
                                if (binaryfile != "" && !File.Exists(binaryfile))
                                {
                                    if (File.Exists(binaryfile))
                                    {
                                        File.Delete(binaryfile);
                                    }
                                    File.Move(archFilename, binaryfile);
                                }
                                // update version in file
                                if(File.Exists(Prop.AppRootPath + "update.xml"))
                                {
                                    Property<string, string> p_version = Common.ReadUpdateXml();
                                    if (!p_version.ContainsKey(verkey.Replace("NewVer", "CurrVer")))
                                    {
                                        p_version[verkey.Replace("NewVer", "CurrVer")] = "0.0.0";
                                    }
                                    p_version[verkey] = server_ver;
                                    Common.WriteUpdateXml(p_version);

                                    Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[AppManagerBinaryFileFinishWebRequest] OnDownloadCompletedEvent" + name+"-"+server_ver});
                                    OnDownloadCompletedEvent.Invoke(this, null);
                                }
                            }
                            catch (Exception ex)
                            {
                                // An error while writing, moving or updating update.xml raises
                                // OnFailedEvent carrying the stack trace.
                                OnFailedEvent(this, new I4EventArgs(Status.Exception, ex.StackTrace));
                                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                            finally
                            {
                                // Close the file
                                try
                                {
                                    fs.Close();
                                    // After a successful move nothing is left at this path, and
                                    // File.Delete does not throw for a missing file.
                                    System.IO.File.Delete(archFilename);
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            }
                        }
                    }
                    else
                    {
                        // A non-OK status raises OnFailedEvent with null arguments and writes
                        // nothing to disk.
                        OnFailedEvent(this, null);
                        resp.Close();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                OnFailedEvent(this, null);
            }
        }
    }

}
