using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using APPManager.Download;
using I4Framework;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// Posts a JSON request to one function of the app-store servlet (the server address the
    /// settings hold, followed by the function name) and hands the response to the caller's
    /// callback, whose AsyncState is the request's WebRequestState. A request that fails to go
    /// out, or that times out when the caller asks for the check, raises OnRequestFailedEvent.
    /// </summary>
    public class WebRequestHelper
    {
        private static int timeout = 30000;

        private readonly string serverUrl;
        private readonly string userName;
        private readonly string password;
        private HttpWebRequest request;

        /// <summary>The app the request is for (the download windows log it).</summary>
        public string appid = "";

        public event EventHandler OnRequestFailedEvent;

        /// <summary>Reads the request timeout (ms) from the common property WebRequestHelper_TimeOut.</summary>
        public static void InitWebRequestHelper()
        {
            int value;
            if (int.TryParse(Func.GetAppCommonProperty("WebRequestHelper_TimeOut", timeout.ToString()).ToString(), out value) && value > 0)
            {
                timeout = value;
            }
        }

        public WebRequestHelper(string serverUrl, string userName, string password)
        {
            this.serverUrl = serverUrl ?? "";
            this.userName = userName;
            this.password = password;
        }

        public void Servlet(string data, string function, AsyncCallback callback, bool checkTimeout = true)
        {
            try
            {
                request = (HttpWebRequest)WebRequest.Create(serverUrl + function);
                if (MainContent.m_proxy != null)
                {
                    request.Proxy = MainContent.m_proxy;
                }
                request.Method = "POST";
                request.KeepAlive = false;
                request.ContentType = "application/json; charset=utf-8";
                request.Credentials = new NetworkCredential(userName, password);
                request.ServicePoint.Expect100Continue = false;
                request.Timeout = timeout;

                byte[] body = Encoding.UTF8.GetBytes(data ?? "");
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }

                WebRequestState state = new WebRequestState(request);
                // The download's percent goes to the app's progress bars, as its unzip's does.
                state.progCB = (read, percent, speed) => Func.SendMessage(this, MessageType.INVOKE, percent, "UpdateDownloadProgressBarValue" + appid);
                IAsyncResult result = request.BeginGetResponse(callback, state);
                if (checkTimeout)
                {
                    ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, (s, timedOut) =>
                    {
                        if (timedOut)
                        {
                            AbortDownloading();
                            OnRequestFailedEvent?.Invoke(this, EventArgs.Empty);
                        }
                    }, null, timeout, true);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, "[Servlet] " + function + " " + ex.Message);
                OnRequestFailedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The same request, handing the caller the response itself (a failure raises OnRequestFailedEvent).</summary>
        public void Servlet(string data, string function, Action<HttpWebResponse> onResponse, bool checkTimeout = true)
        {
            Servlet(data, function, result =>
            {
                try
                {
                    onResponse((HttpWebResponse)((WebRequestState)result.AsyncState).request.EndGetResponse(result));
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, "[Servlet] " + function + " " + ex.Message);
                    OnRequestFailedEvent?.Invoke(this, EventArgs.Empty);
                }
            }, checkTimeout);
        }

        /// <summary>Stops the request under way, if any.</summary>
        public void AbortDownloading()
        {
            HttpWebRequest current = request;
            if (current != null)
            {
                current.Abort();
            }
        }
    }
}
