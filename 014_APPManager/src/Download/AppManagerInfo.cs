/*
 * Asks the servlet for the latest version of a named component and records what the server
 * supports. Download picks a release filter from MainContent.UpdateBeta and the OnlyRelease
 * property and sends it with the name as an "AppManagerInfo" call. AppInfoListFinishWebRequest
 * parses the reply. Each INFO entry sets version, can turn on MainContent.useAppManagerBinaryEx
 * and useAppBinaryEx based on SVER, and stores UPDINFO in MainContent.manager_update_info under
 * the name. OnCompletedEvent follows a successful read, and failures raise OnFailedEvent.
 */
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

using Newtonsoft.Json.Linq;
using System.Diagnostics;
using I4Framework;
using I4Framework.Serializable;

namespace APPManager.Download
{
    class AppManagerInfo
    {
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        public event DownloadCompletedDelegate OnCompletedEvent;
        public event DownloadFailedDelegate OnFailedEvent;
        /// <summary>
        /// Holds the VER of the last INFO entry; it stays "" when the reply is empty.
        /// </summary>
        public string version = "";
        string name = "";
        public void Download(string Name)
        {
            name = Name;
            try
            {
                // REL defaults to "1". UpdateBeta "2" sets "0", and UpdateBeta "1" sets "0" only
                // when OnlyRelease is "0" (it defaults to "1"). For example, UpdateBeta "1" with
                // OnlyRelease "0" sends "0", and any other UpdateBeta value keeps "1".
                String strRelease = "1";
                if (MainContent.UpdateBeta == "2")
                {
                    strRelease = "0";
                }
                else if (MainContent.UpdateBeta == "1")
                {
                    if (Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                    {
                        strRelease = "0";
                    }
                    else
                    {
                        strRelease = "1";
                    }
                }
                Func.SystemLogger(LogStatus.DEBUG, null, new string[] { "4 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0") + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0") });
                // The helper is a local here, unlike in the other download classes, so this object
                // keeps no reference to it.
                WebRequestHelper webReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");
                
                Dictionary<string, object> pdata = new Dictionary<string, object>();
                pdata["NAME"] = name;
                pdata["REL"] = strRelease;

                string jsonreq = JsonConvert.SerializeObject(pdata);

                webReq.OnRequestFailedEvent += WebReq_OnRequestFailedEvent;
                webReq.Servlet(jsonreq, "AppManagerInfo", AppInfoListFinishWebRequest, true);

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

        private void AppInfoListFinishWebRequest(IAsyncResult result)
        {
            try
            {
                // The request is recovered from the WebRequestState carried in AsyncState;
                // EndGetResponse throws for failed requests, which ends in the outer catch.
                WebRequest request = ((WebRequestState)result.AsyncState).request;
                using (HttpWebResponse Myrp = (HttpWebResponse)request.EndGetResponse(result))
                {
                    if (Myrp.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream st = Myrp.GetResponseStream())
                        {
                            string txt = null;
                            if (Myrp.ContentEncoding == "gzip")
                            {
                                GZipStream gs = new System.IO.Compression.GZipStream(st, System.IO.Compression.CompressionMode.Decompress);
                                StreamReader sr = new StreamReader(gs, Encoding.GetEncoding(Myrp.CharacterSet));

                                txt = sr.ReadToEnd();
                                sr.Close();
                            }
                            else
                            {
                                StreamReader sr = new StreamReader(st, Encoding.GetEncoding(Myrp.CharacterSet));

                                txt = sr.ReadToEnd();
                                sr.Close();
                            }
                            st.Close();
                            Myrp.Close();

                            // An empty body skips parsing but still raises OnCompletedEvent,
                            // leaving version unchanged.
                            if (txt != null && txt != "")
                            {
                                Dictionary<string, JArray> rinfo = JsonConvert.DeserializeObject<Dictionary<string, JArray>>(txt);
                                foreach (var d1 in rinfo["INFO"])
                                {
                                    Dictionary<string, string> info = d1.ToObject<JObject>().Properties().ToDictionary(p => p.Name, p => (string)p.Value);
                                    version = info["VER"];

                                    // SVER is optional; without it, both MainContent flags keep
                                    // whatever value they already had.
                                    if (info.ContainsKey("SVER"))
                                    {
                                        String srv_sver = info["SVER"];
                                        Trace.WriteLine("sver = " + srv_sver);
                                        // This method only ever sets these flags to true, so they
                                        // stay on in MainContent for later calls.
                                        // useAppManagerBinaryEx makes AppManagerBinary.Download
                                        // call the AppManagerBinaryEx servlet.
                                        if (!MainContent.CompareVersion2("17.11.15.0", srv_sver))
                                        {
                                            MainContent.useAppManagerBinaryEx = true;
                                        }

                                        if (!MainContent.CompareVersion2("19.01.10.00", srv_sver))
                                        {
                                            MainContent.useAppBinaryEx = true;
                                        }
                                    }
                                    if (info.ContainsKey("UPDINFO"))
                                    {
                                        // Stored per name, so a later reply for the same name
                                        // replaces the earlier text.
                                        MainContent.manager_update_info[name] = info["UPDINFO"];
                                    }
                                }
                            }

                            this.OnCompletedEvent(this, null);
                        }
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, new string[] { Myrp.ToString() });
                        // A non-OK status is logged and then reported through OnFailedEvent with
                        // null arguments.
                        this.OnFailedEvent(this, null);
                        Myrp.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                // Also covers JSON that does not parse and a missing INFO or VER key, since those
                // Dictionary lookups throw KeyNotFoundException.
                this.OnFailedEvent(this, null);
            }
        }
    }
}
