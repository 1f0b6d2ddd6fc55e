/*
 * Queries the update server with one gzip-compressed JSON POST and stores the versions and release
 * notes it returns in shared MainContent state. CheckAndDownload builds the request from
 * MainContent settings and app properties, then decodes the response. For each INFO entry it
 * records the versions in MainContent's per-name dictionaries. It collects release notes for the
 * AppManager, TCore, PermanentData and Files entries whose versions differ from those
 * CheckSystemUpdateSync.self holds, writes them to UpdateInfo.txt and fills the system-update
 * title and info dictionaries. Each success resets the connection error counter and each network
 * failure raises it, and both reschedule MainContent.updateTimer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;

namespace APPManager.Download
{
    /// <summary>
    /// Results go to the return value and to static MainContent dictionaries, which every instance
    /// writes.
    /// </summary>
    class AppManagerInfoSync
    {
        /// <summary>
        /// Set from the argument at the start of each CheckAndDownload call and sent as the NAME
        /// field of the request body.
        /// </summary>
        private string name = "";
        public string version = "";

        /// <summary>
        /// Returns a map from each INFO entry's NAME to its VER, including the SVER entry, e.g.
        /// {"X": "1.2.0", "X.PermanentData": "1.0.1"}. A missing URL, a non-OK status and any
        /// exception all yield an empty map, so a caller cannot tell an error from an answer
        /// without entries.
        /// </summary>
        public Dictionary<string, string> CheckAndDownload(string Name)
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[CheckAndDownload] start Name=" + Name);
            this.name = Name;
            try
            {
                Dictionary<string, string> list = new Dictionary<string, string>();

                // Without a configured server URL no request is made and the empty map is returned
                // at once; the error counter and timer are left as they are.
                if (string.IsNullOrEmpty(MainContent.ServerURL))
                {
                    return list;
                }

                string url = MainContent.ServerURL + "AppManagerInfoMulti";
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[CheckAndDownload] " + url);

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                if (MainContent.m_proxy != null)
                {
                    req.Proxy = MainContent.m_proxy;
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "Proxy is enable");
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "Proxy Address = " + MainContent.m_proxy.Address);
                }
                req.Method = "POST";
                // Connection reuse, the 100-continue handshake and caching are all turned off, so
                // each check opens a fresh connection, sends its body with the headers and never
                // gets a cached answer.
                req.KeepAlive = false;
                // Timeout in milliseconds from the WebRequestHelper_TimeOut2 property, 5000 when
                // unset; a non-numeric value makes Convert.ToInt32 throw into the general catch,
                // which returns an empty map.
                req.Timeout = Convert.ToInt32(I4Framework.Func.GetAppCommonProperty("WebRequestHelper_TimeOut2", "5000"));
                req.ServicePoint.Expect100Continue = false;
                System.Net.Cache.RequestCachePolicy cachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                req.CachePolicy = cachePolicy;

                // The REL flag is "0" when UpdateBeta is "2", or when it is "1" and OnlyRelease is
                // "0"; every other combination sends "1". Example: UpdateBeta "1" with OnlyRelease
                // "1" falls to the else branch and sends "1".
                string UpdateReview = "1";

                if(MainContent.UpdateBeta == "2")
                {
                    UpdateReview = "0";
                }
                else if (MainContent.UpdateBeta == "1" && I4Framework.Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                {
                    UpdateReview = "0";
                }
                else
                {
                    UpdateReview = "1";
                }

                // This runs after REL is chosen, so resetting OnlyRelease to "1" only affects
                // later reads of the property: the log line below and the next call.
                if (MainContent.UpdateBeta == "0")
                {
                    I4Framework.Func.SetAppCommonProperty("OnlyRelease", "1");
                }

                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, null, "5 UpdateReview=" + I4Framework.Func.GetAppGlobalPermanentData("UpdateReview", "0") + " OnlyRelease=" + I4Framework.Func.GetAppCommonProperty("OnlyRelease", "0").ToString());
                
                // The body is a two-field JSON object, e.g. {"NAME":"X","REL":"1"} for Name "X"
                // with REL "1".
                var dic = new Dictionary<string, object>() { { "NAME", name }, { "REL", UpdateReview } };
                string postdata = JsonConvert.SerializeObject(dic);
Trace.WriteLine("[CheckAndDownload] postdata=" + postdata);
                if (!string.IsNullOrEmpty(postdata))
                {
                    byte[] bs = Encoding.UTF8.GetBytes(postdata);

                    // The body is gzip-compressed JSON even though the content type says
                    // form-urlencoded. Content-Encoding tells the server to decompress it, and
                    // Accept-Encoding lets the server answer in gzip.
                    req.ContentType = "application/x-www-form-urlencoded";
                    req.Headers.Add("Content-Encoding", "gzip"); 
                    req.Headers.Add("Accept-Encoding", "gzip"); 
                    using (Stream reqStream = req.GetRequestStream())
                    {
                        if (reqStream == null)
                        {
                            reqStream.Close();
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "request.GetRequestStream() is null");
                        }
                        else
                        {
                            // Closing the GZipStream flushes its last compressed block and also
                            // closes reqStream underneath, so all bytes must be written before
                            // this Close.
                            GZipStream gzip = new GZipStream(reqStream, CompressionMode.Compress);
                            gzip.Write(bs, 0, bs.Length);
                            gzip.Close();
                            reqStream.Close();
                        }
                    }

                    // GetResponse throws WebException for HTTP error codes, so such failures reach
                    // the WebException handler. The else branch below only sees non-OK statuses
                    // that come back without an exception, and then the still-empty map is
                    // returned.
                    using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                    {
                        if (resp.StatusCode.Equals(HttpStatusCode.OK))
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[CheckAndDownload] get response ok");
                            // A successful answer clears the consecutive-failure count that drives
                            // the tray alert in the WebException handler.
                            MainContent.appstore_connect_error_count = 0;
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[CheckAndDownload] RESET appstore_connect_error_count=" + MainContent.appstore_connect_error_count);
                            // The timer is rescheduled only when the main window object exists.
                            // The interval from Common.GetSystemUpdateTimerTime is used as both
                            // due time and period.
                            if (MainContent.self != null)
                            {
                                MainContent.timerStartTime = Common.GetSystemUpdateTimerTime();
                                if (MainContent.updateTimer != null)
                                {
                                    MainContent.updateTimer.Change(MainContent.timerStartTime, MainContent.timerStartTime);
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[CheckAndDownload] set updateTimer update time=" + MainContent.timerStartTime);
                                }
                            }
                            using (Stream respStream = resp.GetResponseStream())
                            {
                                string result = null;
                                // The body is decompressed only when the server marks it gzip;
                                // both branches decode with the character set the response
                                // declares.
                                if (resp.ContentEncoding == "gzip")
                                {
                                    StreamReader gzip = new StreamReader(new GZipStream(respStream, CompressionMode.Decompress), Encoding.GetEncoding(resp.CharacterSet));
                                    result = gzip.ReadToEnd();
                                    gzip.Close();
                                }
                                else
                                {
                                    StreamReader sr = new StreamReader(respStream, Encoding.GetEncoding(resp.CharacterSet));
                                    result = sr.ReadToEnd();
                                    sr.Close();
                                }
                                respStream.Close();
                                resp.Close();

                                if (result != null)
                                {
                                    // Jsonデシリアライズ
                                    Dictionary<string, JArray> items = JsonConvert.DeserializeObject<Dictionary<string, JArray>>(result);

                                    if (items != null)
                                    {
                                        // When update.xml exists, its AppManagerKey and TCoreKey
                                        // give the exact names to match. Without the file both ids
                                        // stay empty, so the exact-name checks match only an entry
                                        // with an empty NAME.
                                        string updateXmlFilePath = I4Framework.Prop.AppRootPath + "update.xml";
                                        string appmanager_id = "";
                                        string tcore_id = "";
                                        string permanentdata_id = "PermanentData";
                                        string files_id = "Files";

                                        if (File.Exists(updateXmlFilePath))
                                        {
                                            Dictionary<string, string> dict_update_xml = Common.ReadUpdateXml();
                                            appmanager_id = dict_update_xml["AppManagerKey"];
                                            tcore_id = dict_update_xml["TCoreKey"];
                                        }

                                        // Only the release-note map is cleared. The version maps
                                        // are overwritten name by name, so names missing from this
                                        // answer keep their earlier values.
                                        MainContent.manager_update_info.Clear();

                                        string txt_UpdateInfo = "";
                                        string Title_AppManager = "";
                                        string Title_TCore = "";
                                        string Title_PermanentData = "";
                                        string Title_Files = "";

                                        string info_AppManager = "";
                                        string info_TCore = "";
                                        string info_PermanentData = "";
                                        string info_Files = "";

                                        foreach (JToken item in items["INFO"])
                                        {
                                            // Every property value is cast to string. NAME and VER
                                            // must be present, or the indexer throws and the
                                            // general catch discards the whole result.
                                            Dictionary<string, string> info = ((JObject)item).Properties().ToDictionary(p => p.Name, p => (string)p.Value);

                                            // This local hides the name field inside the loop; the
                                            // request body was already built from the field.
                                            string name = info["NAME"];
                                            string ver = info["VER"];

                                            MainContent.manager_update_ver[name] = ver;

                                            // FVER and FUPDINFO are optional and are stored as ""
                                            // when absent, so all three maps get an entry for
                                            // every name.
                                            string fver = "";
                                            string finfo = "";
                                            if (info.ContainsKey("FVER"))
                                            {
                                                fver = info["FVER"];
                                            }
                                            if (info.ContainsKey("FUPDINFO"))
                                            {
                                                finfo = info["FUPDINFO"];
                                            }

                                            MainContent.manager_update_fver[name] = fver;
                                            MainContent.manager_update_finfo[name] = finfo;

                                            // SVER is compared with two fixed version strings
                                            // through MainContent.CompareVersion2, and each false
                                            // result sets its flag. This method only ever sets
                                            // these flags to true, and the SVER entry gets no
                                            // release notes.
                                            if (name == "SVER")
                                            {
                                                string sver = ver;
                                                Trace.WriteLine("sver = " + sver);
                                                if(!MainContent.CompareVersion2("17.11.15.0", sver))
                                                {
                                                    MainContent.useAppManagerBinaryEx = true;
                                                }
                                                if (!MainContent.CompareVersion2("19.01.10.00", sver))
                                                {
                                                    MainContent.useAppBinaryEx = true;
                                                }
                                            }
                                            else if (info.ContainsKey("UPDINFO"))
                                            {
                                                string upd_info = info["UPDINFO"];
                                                if (upd_info == "NULL")
                                                {
                                                    upd_info = "";
                                                }
                                                MainContent.manager_update_info[name] = upd_info;
                                                // The checks form an else-if chain, so an entry
                                                // joins at most one section. AppManager and TCore
                                                // need an exact name match, while PermanentData and
                                                // Files only need the name to contain that word. A
                                                // section is taken only when the server version
                                                // differs from the one CheckSystemUpdateSync.self
                                                // currently holds.
                                                if (name == appmanager_id && CheckSystemUpdateSync.self.appm_ver != ver)
                                                {
                                                    // Sections are separated by one blank line, and each
                                                    // starts with a bracketed marker that is later
                                                    // replaced by the id and version. Example:
                                                    // AppManager then TCore gives "[AppManager]",
                                                    // notes1, a blank line, "[TCore]", notes2.
                                                    if(txt_UpdateInfo.Length > 0)
                                                    {
                                                        txt_UpdateInfo += System.Environment.NewLine;
                                                        txt_UpdateInfo += System.Environment.NewLine;
                                                    }
                                                    txt_UpdateInfo += "[AppManager]";
                                                    txt_UpdateInfo += System.Environment.NewLine;
                                                    txt_UpdateInfo += upd_info;

                                                    // info_AppManager starts with a line break, so it is
                                                    // non-empty once this branch runs, even with empty
                                                    // notes; the later != "" check relies on that.
                                                    info_AppManager += System.Environment.NewLine;
                                                    info_AppManager += upd_info;
                                                }
                                                else if(name == tcore_id && CheckSystemUpdateSync.self.tcore_ver != ver)
                                                {
                                                    if (txt_UpdateInfo.Length > 0)
                                                    {
                                                        txt_UpdateInfo += System.Environment.NewLine;
                                                        txt_UpdateInfo += System.Environment.NewLine;
                                                    }
                                                    txt_UpdateInfo += "[TCore]";
                                                    txt_UpdateInfo += System.Environment.NewLine;
                                                    txt_UpdateInfo += upd_info;

                                                    info_TCore += System.Environment.NewLine;
                                                    info_TCore += upd_info;
                                                }
                                                else if (name.Contains(permanentdata_id) && CheckSystemUpdateSync.self.PermanentDataCurrVer != ver)
                                                {
                                                    if (txt_UpdateInfo.Length > 0)
                                                    {
                                                        txt_UpdateInfo += System.Environment.NewLine;
                                                        txt_UpdateInfo += System.Environment.NewLine;
                                                    }
                                                    txt_UpdateInfo += "[PermanentData]";
                                                    txt_UpdateInfo += System.Environment.NewLine;
                                                    txt_UpdateInfo += upd_info;

                                                    info_PermanentData += System.Environment.NewLine;
                                                    info_PermanentData += upd_info;
                                                }
                                                else if (name.Contains(files_id) && CheckSystemUpdateSync.self.FilesCurrVer != ver)
                                                {
                                                    if (txt_UpdateInfo.Length > 0)
                                                    {
                                                        txt_UpdateInfo += System.Environment.NewLine;
                                                        txt_UpdateInfo += System.Environment.NewLine;
                                                    }
                                                    txt_UpdateInfo += "[Files]";
                                                    txt_UpdateInfo += System.Environment.NewLine;
                                                    txt_UpdateInfo += upd_info;

                                                    info_Files += System.Environment.NewLine;
                                                    info_Files += upd_info;
                                                }
                                            }

                                            // SVER and entries without UPDINFO are returned too; a
                                            // repeated NAME keeps the last VER.
                                            list[name] = ver;
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "key=" + name + " ver=" + ver);
                                        }

                                        try
                                        {
                                            // The file is written before the markers are replaced
                                            // below, so it holds the bracketed markers. A write
                                            // failure is only logged, and the rest of the method
                                            // still runs.
                                            using (StreamWriter quitSw = new StreamWriter(I4Framework.Prop.AppRootPath + "UpdateInfo.txt"))
                                            {
                                                quitSw.WriteLine(txt_UpdateInfo);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }

                                        // Titles use the versions just received. Example:
                                        // appmanager_id "X" and an entry "X.PermanentData" at
                                        // "1.0.3" give the title "X.PermanentData 1.0.3". The
                                        // PermanentData and Files keys are built from
                                        // appmanager_id, although matching above accepted any name
                                        // containing those words.
                                        if (list.ContainsKey(appmanager_id))
                                        {
                                            txt_UpdateInfo = txt_UpdateInfo.Replace("[AppManager]", appmanager_id + " " + list[appmanager_id]);
                                            Title_AppManager = appmanager_id + " " + list[appmanager_id];
                                        }
                                        if (list.ContainsKey(tcore_id))
                                        {
                                            txt_UpdateInfo = txt_UpdateInfo.Replace("[TCore]", tcore_id + " " + list[tcore_id]);
                                            Title_TCore = tcore_id + " " + list[tcore_id];
                                        }
                                        if (list.ContainsKey(appmanager_id + ".PermanentData"))
                                        {
                                            txt_UpdateInfo = txt_UpdateInfo.Replace("[PermanentData]", appmanager_id + ".PermanentData " + list[appmanager_id + ".PermanentData"]);
                                            Title_PermanentData = appmanager_id + ".PermanentData " + list[appmanager_id + ".PermanentData"];
                                        }
                                        if (list.ContainsKey(appmanager_id + ".Files"))
                                        {
                                            txt_UpdateInfo = txt_UpdateInfo.Replace("[Files]", appmanager_id + ".Files " + list[appmanager_id + ".Files"]);
                                            Title_Files = appmanager_id + ".Files " + list[appmanager_id + ".Files"];
                                        }
                                        // Title and info entries are written only for sections
                                        // that got notes in this call. Keys from earlier calls are
                                        // neither removed nor cleared here.
                                        if (info_AppManager != "")
                                        {
                                            MainContent.dict_system_update_title["appm"] = Title_AppManager;
                                            MainContent.dict_system_update_info["appm"] = info_AppManager;
                                        }

                                        if (info_TCore != "")
                                        {
                                            MainContent.dict_system_update_title["tcore"] = Title_TCore;
                                            MainContent.dict_system_update_info["tcore"] = info_TCore;
                                        }

                                        if (info_PermanentData != "")
                                        {
                                            MainContent.dict_system_update_title["pdata"] = Title_PermanentData;
                                            MainContent.dict_system_update_info["pdata"] = info_PermanentData;
                                        }

                                        if (info_Files != "")
                                        {
                                            MainContent.dict_system_update_title["files"] = Title_Files;
                                            MainContent.dict_system_update_info["files"] = info_Files;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, resp.ToString());
                            resp.Close();
                        }
                    }
                }
                // By this point the response has been read or discarded; Abort releases whatever
                // the request still holds.
                if (req != null)
                {
                    req.Abort();
                    req = null;
                }
                return list;
            }
            catch (System.Net.WebException ex)
            {
                // Network failures and HTTP errors land here. The failure count goes up and the
                // timer is rescheduled, so checks keep running after errors.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, "WebException " + ex.Message + Environment.NewLine + ex.StackTrace);
                MainContent.appstore_connect_error_count++;
                MainContent.timerStartTime = Common.GetSystemUpdateTimerTime();
                if (MainContent.updateTimer != null)
                {
                    MainContent.updateTimer.Change(MainContent.timerStartTime, MainContent.timerStartTime);
                }
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[CheckAndDownload] ADD appstore_connect_error_count=" + MainContent.appstore_connect_error_count + " update time=" + MainContent.timerStartTime);
                // From the third consecutive failure onward, every further failure shows a tray
                // alert when the main window exists and SystemAlertMessage is "1". The text comes
                // from the APPM.k944 resource, or is the exception message when that resource is
                // empty.
                if (MainContent.appstore_connect_error_count >= 3)
                {
                    try
                    {
                        if (MainContent.self != null && I4Framework.Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString() == "1")
                        {
                            string message = I4Framework.Func.GetResource("APPM.k944", "").ToString();
                            if (message == "")
                            {
                                message = ex.Message;
                            }
                            MainContent.self.ShowSystemTrayMessage(Common.login_window_title, message, "", "", "");
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // Errors while showing the alert are swallowed, and the caller gets an empty map
                // as on any other failure.
                return new Dictionary<string, string>();
            }
            catch (Exception ex)
            {
                // Anything else, such as malformed JSON, a missing INFO, NAME or VER, or a bad
                // timeout setting, is only logged. The MainContent version maps may already hold
                // entries written before the error.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return new Dictionary<string, string>();
            }
        }
    }
}
