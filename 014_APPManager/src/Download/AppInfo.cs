/*
 * Fetches one application's metadata from the servlet into public fields, and separately loads and
 * checks local AppInfo.xml files. Download sends the ID inside an "IDS" list with the review flag
 * and a language code as an "AppInfoList" call. The helper hands the HttpWebResponse to
 * webReq_OnResponseEvent, which decompresses it if needed, parses the JSON "INFO" array, copies
 * each entry into the fields, syncs FORCE into AppInfo.xml, and raises OnCompletedEvent.
 * GetAppInfoMap is a static reader used on its own: it parses an AppInfo.xml, adds the full
 * executable path, and can verify an MD5-based signature before returning the map.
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
using System.Net.Cache;
using I4Framework;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.IO.Compression;

using I4Framework.Serializable;
using System.Xml.Serialization;
using System.Xml;

namespace APPManager.Download
{
    class AppInfo
    {
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        public event DownloadCompletedDelegate OnCompletedEvent;
        public event DownloadFailedDelegate OnFailedEvent;
        public string appId = "";
        public string appDescription = "";
        public string appOwner = "";
        public string appCompany = "";
        public string appURL = "";
        public string appMail = "";
        public string zipEncodeName = "";
        public string appVersion = "";
        public string appUpdateInfo = "";
        public string appDeveloper = "";
        public string serviceid = "";
        public string statusCode = "";
        /// <summary>
        /// Stays "0" until a response supplies FORCE; the received value is also written back to
        /// AppInfo.xml when it differs.
        /// </summary>
        public string force_update = "0";
        public string appCate = "";

        public WebRequestHelper webReq;    // for timeout event

        /// <summary>
        /// Static, so GetAppInfoMap calls from every instance and thread are serialized on this one
        /// lock.
        /// </summary>
        private static object appinfolock = new object();

        public void Download(string AppId, bool isReview)
        {
            appId = AppId;
            try
            {
                webReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");
                webReq.appid = appId;
                List<string> list = new List<string>();
                // The server accepts a list of IDs, but only one is sent, so the fields filled
                // later describe that single app.
                list.Add(AppId);
                // response ByteArray as Compressed stream (gzip)
                Dictionary<string, object> pdata = new Dictionary<string, object>();
                pdata["IDS"] = list;
                pdata["RV"] = isReview;
                // Culture names are sent in underscore form, e.g. "zh-TW" becomes "zh_TW"; an
                // unset AppCulture sends an empty string.
                pdata["LANG"] = Func.GetAppGlobalPermanentData("AppCulture", "").ToString().Replace('-', '_');
                string jsonreq = JsonConvert.SerializeObject(pdata);

                webReq.OnRequestFailedEvent += WebReq_OnRequestFailedEvent;
                webReq.Servlet(jsonreq, "AppInfoList", webReq_OnResponseEvent, true);    // for timeout event
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                this.OnFailedEvent(this, new I4EventArgs(Status.Exception, ex.StackTrace));
            }
        }

        private void WebReq_OnRequestFailedEvent(object sender, EventArgs e)
        {
            this.OnFailedEvent(this, null);
        }

        /// <summary>
        /// Used as the helper's response callback. Unlike the other download classes, it receives
        /// an HttpWebResponse rather than an IAsyncResult.
        /// </summary>
        private void webReq_OnResponseEvent(HttpWebResponse response)
        {
            if (response.StatusCode == HttpStatusCode.OK)
            {
                using (Stream st = response.GetResponseStream())
                {
                    string txt = null;
                    // The body is gunzipped only when the response declares Content-Encoding gzip;
                    // otherwise it is read as-is. Both paths decode text with the response's
                    // CharacterSet.
                    if (response.ContentEncoding == "gzip")
                    {
                        GZipStream gs = new System.IO.Compression.GZipStream(st, System.IO.Compression.CompressionMode.Decompress);
                        StreamReader sr = new StreamReader(gs, Encoding.GetEncoding(response.CharacterSet));

                        txt = sr.ReadToEnd();
                        sr.Close();
                    }
                    else
                    {
                        StreamReader sr = new StreamReader(st, Encoding.GetEncoding(response.CharacterSet));
                        txt = sr.ReadToEnd();
                        sr.Close();
                    }

                    st.Close();
                    response.Close();

                    if (txt != null)
                    {
                        // The body is expected to be an object whose values are arrays, e.g.
                        // {"INFO":[{...}]}. A missing INFO key throws KeyNotFoundException out of
                        // this callback.
                        Dictionary<string, JArray> rinfo = JsonConvert.DeserializeObject<Dictionary<string, JArray>>(txt);

                        // Every element writes the same fields, so if several entries come back
                        // the last one wins.
                        foreach (var d1 in rinfo["INFO"])
                        {
                            // Flattens the entry to string values; every key read below must be
                            // present, or the Dictionary indexer throws.
                            Dictionary<string, string> info = d1.ToObject<JObject>().Properties().ToDictionary(p => p.Name, p => (string)p.Value);
                            appDescription = info["DES"];
                            appOwner = info["OWN"];
                            appCompany = info["COM"];
                            appURL = info["URL"];
                            appMail = info["MAIL"];
                            appVersion = info["VER"];
                            appUpdateInfo = info["UPD"];
                            appDeveloper = info["RNAME"];
                            serviceid = info["SID"];
                            force_update = info["FORCE"];
                            appCate = info["CATE"];
                            statusCode = info["COD"];

                            // A relative path, so it resolves against the process's current
                            // directory, not AppRootPath.
                            string strAppInfoPath = @"" + "AppInfo.xml";
                            if (File.Exists(strAppInfoPath))
                            {
                                Property<string, string> AppInfoMap = new Property<string, string>();

                                XmlTextReader reader = new XmlTextReader(strAppInfoPath);
                                AppInfoMap.ReadXml(reader);
                                reader.Close();

                                // The file is rewritten only when FORCE is absent or differs, so
                                // an unchanged value leaves it untouched; none of the other fields
                                // are persisted here.
                                if (!AppInfoMap.ContainsKey("FORCE") || AppInfoMap["FORCE"] != force_update)
                                {
                                    AppInfoMap["FORCE"] = force_update;
                                    using (XmlTextWriter writer = new XmlTextWriter(strAppInfoPath, Encoding.UTF8))
                                    {
                                        writer.Formatting = System.Xml.Formatting.Indented;
                                        AppInfoMap.WriteXml(writer);
                                        writer.Close();
                                    }
                                }
                            }

                            // A null or empty ZE falls back to the AppBinaryEncoding property,
                            // which defaults to "UTF-8".
                            if (String.IsNullOrEmpty(info["ZE"]))
                            {
                                zipEncodeName = Func.GetAppProperty("AppBinaryEncoding", "UTF-8") + "";
                            }
                            else
                            {
                                zipEncodeName = info["ZE"];
                            }
                        }
                    }
                    // Raised once every INFO entry has been copied; an exception above skips it.
                    this.OnCompletedEvent(this, null);
                }
            }
            else
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { response.ToString() });
                // A non-OK status raises OnFailedEvent with null arguments, so handlers cannot
                // assume an I4EventArgs here.
                this.OnFailedEvent(this, null);
                response.Close();
            }
        }

        #region IsValidXml..
        /// <summary>
        /// Reads the whole file once only to see whether the XML reader accepts it; any exception
        /// while reading yields false.
        /// </summary>
        static bool IsValidXml(string xmlFile)
        {
            using (XmlTextReader r = new XmlTextReader(xmlFile))
            {
                try
                {
                    // parse the file  
                    while (r.Read()) ;
                }
                catch // error reading the xml  
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Returns null when the file is missing, is not well-formed XML, throws while loading, or
        /// fails the signature check; otherwise it returns the map with FULLEXENAME added. The
        /// signature check runs only when NeedSign is true and MainContent.UseRunKey is "1".
        /// </summary>
        public static Property<String, String> GetAppInfoMap(String AppInfoFileName, object caller, bool NeedSign = true)
        {
            FileInfo fi = new FileInfo(AppInfoFileName);
            if (!fi.Exists)
            {
                return null;
            }

            lock (appinfolock)
            {
                try
                {
                    // The well-formedness pass runs before ReadXml, so a corrupt file yields null
                    // instead of a partly filled map.
                    if (!IsValidXml(fi.FullName))
                        return null;

                    Property<String, String> mpAppInfoMap = new Property<String, String>();

                    using (XmlTextReader reader = new XmlTextReader(fi.FullName))
                    {
                        mpAppInfoMap.ReadXml(reader);
                        reader.Close();
                        reader.Dispose();
                    }
                    // Built from the XML file's own folder: C:\Apps\Foo\AppInfo.xml with APPDIR
                    // "bin" and APPEXE "foo.exe" gives C:\Apps\Foo\bin\foo.exe.
                    String strAppExeFile = fi.DirectoryName + "\\" + mpAppInfoMap["APPDIR"] + "\\" + mpAppInfoMap["APPEXE"];
                    mpAppInfoMap["FULLEXENAME"] = strAppExeFile;
                    if (NeedSign && MainContent.UseRunKey == "1")
                    {
                        // Under signing, a missing executable makes the whole entry fail and
                        // return null.
                        FileInfo fi2 = new FileInfo(strAppExeFile);
                        if (!fi2.Exists)
                        {
                            return null;
                        }

                        StringBuilder sb2check = new StringBuilder();
                        // The signed text is the exe path relative to AppRootPath, then APPVER,
                        // then the file size in bytes. With AppRootPath C:\Root\, exe
                        // C:\Root\Apps\foo.exe, APPVER 1.0 and 2048 bytes, it is
                        // "Apps\foo.exe1.02048". A path shorter than AppRootPath makes Substring
                        // throw, which ends in the catch and null.
                        sb2check.Append((strAppExeFile + "").Substring(Prop.AppRootPath.Length)).Append(mpAppInfoMap["APPVER"]);
                        sb2check.Append(fi2.Length);

                        System.Security.Cryptography.MD5 ctxMd5 = System.Security.Cryptography.MD5.Create();
                        byte[] b = Encoding.UTF8.GetBytes(sb2check.ToString());
                        // The MD5 of the UTF-8 bytes is Base64-encoded and compared as a string
                        // with the SIGN entry.
                        String strSign2Check = Convert.ToBase64String(ctxMd5.ComputeHash(b));

                        // A DebugMode.txt file in AppRootPath also lets the map through without a
                        // matching signature.
                        if (mpAppInfoMap["SIGN"] == strSign2Check || File.Exists(Prop.AppRootPath + "DebugMode.txt") || MainContent.UseRunKey == "0")
                        {
                            return mpAppInfoMap;
                        }
                        else
                        {
                            // On a mismatch only a debug line is logged, and control falls through
                            // to the final return null.
                            Func.SystemLogger(LogStatus.DEBUG, caller, new string[] { "[GetAppInfoMap] 1 应用程式签章错误(" + fi.DirectoryName + ")" });
                        }
                    }
                    else
                    {
                        return mpAppInfoMap;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.DEBUG, caller, new string[] { "[GetAppInfoMap] 2 " + AppInfoFileName });
                    Func.SystemLogger(LogStatus.ERROR, caller, new string[] { "[GetAppInfoMap] 2 " + ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
            return null;
        }

    }
}
