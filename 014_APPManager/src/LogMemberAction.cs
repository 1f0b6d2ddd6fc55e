/*
 * Sends one fire-and-forget record of a member's app action to the "LogMemberAction" servlet as a
 * JSON object. The object holds the member, app, version, regions, action and a local timestamp.
 * The caller gets no result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace APPManager
{
    /// <summary>Reports a member's action on an app (install, update, delete) to the app store.</summary>
    public class LogMemberAction
    {
        public void LogAction(string memberId, string appId, string appVersion, string regions, string action)
        {
            // The timestamp uses the invariant culture, so its digits keep the yyyyMMddHHmmss form
            // whatever the user's culture is.
            Dictionary<string, object> dict = new Dictionary<string, object>
            {
                {"USER", memberId},
                {"APPID", appId},
                {"VER", appVersion},
                {"REG", regions},
                {"ACT", action},
                {"TS", DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)}
            };
            WebRequestHelper webReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");
            // The callback only ends the request and closes the response; any error there is
            // swallowed, so a lost record goes unnoticed.
            webReq.Servlet(JsonConvert.SerializeObject(dict), "LogMemberAction", result =>
            {
                try
                {
                    ((Download.WebRequestState)result.AsyncState).request.EndGetResponse(result).Close();
                }
                catch (Exception)
                {
                }
            }, false);
        }
    }
}
