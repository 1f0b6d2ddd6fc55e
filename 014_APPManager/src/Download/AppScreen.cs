/*
 * Fetches one app screenshot from the server through a servlet call, decodes it, and holds it
 * re-encoded in ImageMemStream, then reports the result through OnCompletedEvent or OnFailedEvent.
 * Download stores the request identity and builds a JSON parameter. It passes
 * AppScreenFinishWebRequest to WebRequestHelper as the asynchronous callback. That callback reads
 * the whole response body, decodes it as an image and saves it as PNG or JPEG according to the
 * response content type. Handlers get this instance as sender and read ImageMemStream, AppId and
 * imageFileName from it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using I4Framework;
using System.IO;

namespace APPManager.Download
{
    class AppScreen
    {
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public event DownloadCompletedDelegate OnCompletedEvent;
        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        public event DownloadFailedDelegate OnFailedEvent;

        /// <summary>
        /// AppId and imageFileName are overwritten by each Download call, so handlers can tell from
        /// the sender which request finished.
        /// </summary>
        public string AppId = "";
        public MemoryStream ImageMemStream;
        public string name = "";
        public string imageFileName = "";
        public int index = new int();

        public void Download(string AppId, bool isReview,string fileName="")
        {
            this.AppId = AppId;
            this.imageFileName = fileName;
            try
            {
                WebRequestHelper webRequestHelper = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");
                Dictionary<string, object> hash = new Dictionary<string, object>();
                hash["ID"] = AppId;
                hash["RV"] = isReview;
                // NAME is sent only for a non-empty fileName, e.g. Download("x", true) serializes
                // to {"ID":"x","RV":true}.
                if (fileName != "")
                    hash["NAME"] = fileName;
                string param = JsonConvert.SerializeObject(hash);
                // Subscribing before Servlet is called lets a failure reported during the request
                // reach WebReq_OnRequestFailedEvent.
                webRequestHelper.OnRequestFailedEvent += WebReq_OnRequestFailedEvent;
                webRequestHelper.Servlet(param, "AppScreen", AppScreenFinishWebRequest, false);
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { e.StackTrace });
                OnFailedEvent(this, new I4EventArgs(Define.Status.FAILED, e));
            }
        }

        void WebReq_OnRequestFailedEvent(object sender, EventArgs e)
        {
            // Helper failures are forwarded with null event args, so failure handlers cannot
            // assume an I4EventArgs.
            OnFailedEvent(this, null);
        }

        // 等待 webrequest 完成
        private void AppScreenFinishWebRequest(IAsyncResult result)
        {
            // The HttpWebRequest is recovered from the WebRequestState carried in AsyncState to
            // finish the asynchronous call.
            using (HttpWebResponse response = (HttpWebResponse)((WebRequestState)result.AsyncState).request.EndGetResponse(result))
            {
                try
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (System.IO.Stream s = response.GetResponseStream())
                        {
                            System.IO.MemoryStream ms = new System.IO.MemoryStream();
                            int bytesRead = 0;
                            // Reads in 4096-byte chunks until Read returns 0; a 10,000-byte body
                            // arrives as 4096, 4096 and 1808 bytes.
                            byte[] data = new byte[4096];
                            bytesRead = s.Read(data, 0, data.Length);
                            while (bytesRead > 0)
                            {
                                ms.Write(data, 0, bytesRead);
                                bytesRead = s.Read(data, 0, data.Length);
                            }
                            s.Close();
                            string contentType = response.ContentType;
                            response.Close();
                            // Decoding is attempted only when at least one byte was received.
                            if (ms.Length > 0)
                            {
                                System.Drawing.Image image = System.Drawing.Image.FromStream(ms);
                                ImageMemStream = new MemoryStream();
                                // The content type is lowercased before matching, so "Image/PNG"
                                // also saves as PNG; any other type, such as image/gif, is saved
                                // as JPEG.
                                if (contentType.ToLower().Contains("image/png"))
                                    image.Save(ImageMemStream, System.Drawing.Imaging.ImageFormat.Png);
                                else
                                    image.Save(ImageMemStream, System.Drawing.Imaging.ImageFormat.Jpeg);

                                OnCompletedEvent(this, null);
                            }
                        }
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { response.ToString() });
                        OnFailedEvent(this, new I4EventArgs(Define.Status.FAILED, response.ToString()));
                        response.Close();
                    }
                }
                catch (Exception e)
                {
                    // Exceptions here are logged and reported through the failure event.
                    Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { e.StackTrace });
                    OnFailedEvent(this, new I4EventArgs(Define.Status.FAILED, e));
                }
            }
        }
    }
}
