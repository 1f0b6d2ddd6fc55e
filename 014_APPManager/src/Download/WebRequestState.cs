using System;
using System.IO;
using System.Net;

namespace APPManager.Download
{
    /// <summary>
    /// The state of one servlet request, handed to the response callback: the request, its
    /// response and stream, the bytes read so far against the total, when the transfer started,
    /// and the callbacks the download reports its progress and response line to.
    /// </summary>
    public class WebRequestState
    {
        public delegate void ProgressCallback(long bytesRead, double percent, double kbPerSecond);
        public delegate void ResponseInfoCallback(string status, string response);

        public WebRequest request;
        public WebResponse response;
        public Stream streamResponse;
        public long bytesRead;
        public long totalBytes;
        public DateTime transferStart;
        public ProgressCallback progCB;
        public ResponseInfoCallback respInfoCB;

        public WebRequestState(WebRequest request)
        {
            this.request = request;
            transferStart = DateTime.Now;
            progCB = (read, percent, speed) => { };
            respInfoCB = (status, text) => { };
        }
    }
}
