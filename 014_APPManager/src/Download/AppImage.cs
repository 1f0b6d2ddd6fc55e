/*
 * Fetches an application's icon from the servlet and returns it as PNG bytes through events.
 * Download serializes the ID and review flag to JSON and sends it as an "AppIcon" servlet call.
 * The WebRequestHelper later passes the async result to AppImageFinishWebRequest. On an OK
 * response the image is decoded, re-encoded as PNG into ImageMemStream, and OnCompletedEvent is
 * raised. A non-OK status, any exception, or the helper's own failure event raises OnFailedEvent
 * instead, so callers subscribe to both events before calling Download.
 */
using static I4Framework.Define;
using System;
using System.Collections.Generic;

using System.Net;
using System.IO;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using System.Net.Cache;
using I4Framework;
using I4Framework.Serializable;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Drawing;


namespace APPManager.Download
{
    class AppImage
    {
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        public event DownloadCompletedDelegate OnCompletedEvent;
        public event DownloadFailedDelegate OnFailedEvent;
        /// <summary>
        /// Filled only after a successful download, just before OnCompletedEvent fires. After Save
        /// its Position sits at the end of the PNG data, so a reader must seek back to 0 before
        /// reading.
        /// </summary>
        public System.IO.MemoryStream ImageMemStream;
        string AppId = "";
        public WebRequestHelper webReq;    // for timeout event
        public void Download(string AppId, bool isReview)
        {
            this.AppId = AppId;

            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[Download] AppId=" + AppId + " isReview=" + isReview +""});
                // A new helper is created on every Download call, so webReq always refers to the
                // latest request.
                webReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");
                webReq.appid = AppId;
                Dictionary<string, object> pdata = new Dictionary<string, object>();
                pdata["ID"] = AppId;
                pdata["RV"] = isReview;
                string jsonreq = JsonConvert.SerializeObject(pdata);

                // Subscribed before Servlet starts the request, so the helper's failure
                // notification reaches webReq_OnRequestFailedEvent.
                webReq.OnRequestFailedEvent += webReq_OnRequestFailedEvent;
                webReq.Servlet(jsonreq, "AppIcon", AppImageFinishWebRequest, false);    // for timeout event
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                // Reached when building or starting the request throws; the exception object
                // itself travels in the I4EventArgs.
                this.OnFailedEvent(this, new I4EventArgs(Status.Exception, ex));
            }
        }

        /// <summary>
        /// Turns the helper's failure into OnFailedEvent, passing e.ToString() as the detail. An
        /// exception raised while firing it, including one from a handler, is only logged.
        /// </summary>
        private void webReq_OnRequestFailedEvent(object sender, EventArgs e)
        {
            try
            {
                this.OnFailedEvent(this, new I4EventArgs(Status.Exception, e.ToString()));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void AppImageFinishWebRequest(IAsyncResult result)
        {
            try
            {
                // The helper's WebRequestState travels in AsyncState. For HttpWebRequest,
                // EndGetResponse throws WebException on transport errors and most error statuses,
                // and that ends in the catch below.
                using (HttpWebResponse Myrp = (HttpWebResponse)((WebRequestState)result.AsyncState).request.EndGetResponse(result))
                {
                    if (Myrp.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream st = Myrp.GetResponseStream())
                        {
                            // System.Drawing decodes whatever format GDI+ can read. Saving as PNG
                            // gives consumers a single format whatever the server sent.
                            System.Drawing.Image CompanyImg = System.Drawing.Image.FromStream(st);
                            ImageMemStream = new MemoryStream();
                            CompanyImg.Save(ImageMemStream, System.Drawing.Imaging.ImageFormat.Png);
                            OnCompletedEvent.Invoke(this, null);
                            st.Close();
                            Myrp.Close();
                        }
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, new string[] { Myrp.ToString() });
                        this.OnFailedEvent(this, new I4EventArgs(Status.Exception, Myrp.ToString()));
                        Myrp.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                this.OnFailedEvent(this, new I4EventArgs(Status.Exception, ex));
            }
        }
    }
}
