// Stands in for the trading server's client library TCQuoteAccountAPILib (a COM library not served here):
// the quote-account sign-in, written from this program's callers. It connects nowhere, checks no
// password and keeps none.
using System.Collections.Generic;

namespace TCQuoteAccountAPILib
{
    public delegate void _IQuoteAccountEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string Msg);
    public delegate void _IQuoteAccountEvents_OnQuoteStatusEventHandler(string QuoteID, int Status);

    /// <summary>
    /// The quote-account client. A login signs the quote source it is handed in (status 1)
    /// without looking at the password, a logout signs it out (status 0); both are told through
    /// OnQuoteStatus, and the sources signed in make up the list that GetList gives.
    /// </summary>
    public class QuoteAccount
    {
        private const int StatusLoggedOut = 0;
        private const int StatusLoggedIn = 1;

        public event _IQuoteAccountEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _IQuoteAccountEvents_OnQuoteStatusEventHandler OnQuoteStatus;

        private readonly object _lock = new object();
        private readonly List<QuoteItem> _quotes = new List<QuoteItem>();

        /// <summary>Starts the quote account agent on the pipe named; reports itself connected (type 2, code 1).</summary>
        public void StartAP(string pipeName, string agentName)
        {
            OnCommandMsg?.Invoke(2, 1, "");
        }

        public void Disconnect()
        {
            OnCommandMsg?.Invoke(2, 0, "");
        }

        /// <summary>Signs a quote source in with the login ID handed; the password is neither checked nor kept.</summary>
        public void Login(string quoteID, string loginID, string password)
        {
            SignIn(quoteID, loginID, null);
        }

        /// <summary>As Login, marking the source as the default one when isDefault is 1.</summary>
        public void LoginEX(string quoteID, string loginID, string password, int isDefault)
        {
            SignIn(quoteID, loginID, isDefault);
        }

        private void SignIn(string quoteID, string loginID, int? isDefault)
        {
            lock (_lock)
            {
                var item = _quotes.Find(q => q.QuoteID == quoteID);
                if (item == null) _quotes.Add(item = new QuoteItem { QuoteID = quoteID, QuoteName = quoteID });
                if (!string.IsNullOrEmpty(loginID)) item.LoginID = loginID;
                if (isDefault.HasValue)
                {
                    if (isDefault.Value == 1) foreach (var q in _quotes) q.IsDefault = 0;
                    item.IsDefault = isDefault.Value;
                }
                item.Status = StatusLoggedIn;
            }
            OnQuoteStatus?.Invoke(quoteID, StatusLoggedIn);
        }

        public void Logout(string quoteID)
        {
            lock (_lock)
            {
                var item = _quotes.Find(q => q.QuoteID == quoteID);
                if (item == null) return;
                item.Status = StatusLoggedOut;
            }
            OnQuoteStatus?.Invoke(quoteID, StatusLoggedOut);
        }

        /// <summary>With index -1 the number of quote sources; else copies one and returns 1.</summary>
        public int GetList(int index, QuoteItem item)
        {
            lock (_lock)
            {
                if (index < 0) return _quotes.Count;
                if (index >= _quotes.Count || item == null) return 0;
                _quotes[index].CopyTo(item);
                return 1;
            }
        }

        /// <summary>The server's account information is not here: "".</summary>
        public string GetAccountInfo(string name) => "";
    }

    public class QuoteItem
    {
        public string QuoteID { get; set; }
        public string QuoteName { get; set; }
        public string QuoteGroup { get; set; }
        public string BrokerGroupName { get; set; }
        public string LoginID { get; set; }
        public int MemoCode { get; set; }
        public int NeedPassword { get; set; }
        public int IsDefault { get; set; }
        public int IsBackup { get; set; }
        public int Status { get; set; }

        internal void CopyTo(QuoteItem to)
        {
            to.QuoteID = QuoteID; to.QuoteName = QuoteName; to.QuoteGroup = QuoteGroup; to.BrokerGroupName = BrokerGroupName;
            to.LoginID = LoginID; to.MemoCode = MemoCode; to.NeedPassword = NeedPassword; to.IsDefault = IsDefault;
            to.IsBackup = IsBackup; to.Status = Status;
        }
    }
}
