// Stands in for the trading server's client library TCMemberLoginAPILib (a COM library not served here):
// the member sign-in service, written from this program's callers. It connects nowhere, checks no
// password and keeps none, and grants no app service key, permission or membership: every
// licence, service-key and expiry check of the program stays in force.
using System.Collections.Generic;
using System.Threading;
using TCoreTopics;

namespace TCMemberLoginAPILib
{
    public delegate void _IMemberLoginAPIEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string MsgString);
    public delegate void _IMemberLoginAPIEvents_OnSetTopicEventHandler(string strTopic, int lParam, string strParam, ref object pvParam);
    public delegate void _IMemberLoginAPIEvents_OnMemberStatusEventHandler(string MemberID, int Status);
    public delegate void _IMemberLoginAPIEvents_OnGeneralServiceUpdateEventHandler();

    /// <summary>
    /// The member client. A connect reports itself connected; trade accounts handed to it are
    /// kept (without their passwords); general-service values set on it are kept and read back;
    /// a topic published on it reaches every member client in the process that subscribed it, and
    /// through the topic bus (TopicBus.cs) its subscribers in the other programs and on the other
    /// client types.
    /// </summary>
    public class MemberLoginAPI
    {
        public enum MsgTypeDef
        {
            MSG_CONNECT_MESSAGE = 1,
            MSG_SERVICE_MESSAGE = 2,
        }

        public enum ConnectMessage
        {
            CONNECT_STATUS_DISCONNECTED = 0,
            CONNECT_STATUS_CONNECTED = 1,
            COMMAND_SERVER_DOWN = 2,
            COMMAND_RPT_TO_APP_START = 3,
            COMMAND_RPT_TO_APP_STOP = 4,
        }

        public enum MemberStatus
        {
            MEMBER_DISCONNECTED = 0,
            MEMBER_CONNECTED = 1,
        }

        /// <summary>Codes of the service messages that answer a sign-in.</summary>
        public enum ServiceMessage
        {
            LOGIN_FAILED = 0,
            LOGIN_SUCCESSFUL = 1,
        }

        public enum ReturnCodeDef
        {
            TCORE_NO_ERROR = 0,
        }

        public event _IMemberLoginAPIEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _IMemberLoginAPIEvents_OnSetTopicEventHandler OnSetTopic;
        public event _IMemberLoginAPIEvents_OnMemberStatusEventHandler OnMemberStatus;
        public event _IMemberLoginAPIEvents_OnGeneralServiceUpdateEventHandler OnGeneralServiceUpdate;

        private readonly object _lock = new object();
        // Topics go at once to every object of this class in the process that subscribed them; the
        // topic bus (TopicBus.cs) carries them to the other programs and client types, as the
        // trading core carries them between programs.
        private static readonly Dictionary<string, HashSet<MemberLoginAPI>> TopicSubscribers = new Dictionary<string, HashSet<MemberLoginAPI>>();
        // The thread a topic the bus brings is raised on: the SynchronizationContext of the last TopicSub.
        private SynchronizationContext _topicContext;

        static MemberLoginAPI()
        {
            TopicBus.Received = (topic, dest, message, log) => Raise(topic, dest, message, ref log, true);
        }

        private readonly Dictionary<string, string> _services = new Dictionary<string, string>();
        private readonly List<KeyValuePair<string, string>> _tradeAccounts = new List<KeyValuePair<string, string>>();

        private string _hostAddress;
        private string _systemName;
        private bool _isConnected;

        /// <summary>
        /// Records where the code would connect and reports the connection. The result is
        /// positive on success (the launcher takes 0 and below as a failed connect).
        /// </summary>
        public int Connect(string hostAddress, string systemName)
        {
            _hostAddress = hostAddress;
            _systemName = systemName;
            _isConnected = true;
            OnCommandMsg?.Invoke((int)MsgTypeDef.MSG_CONNECT_MESSAGE, (int)ConnectMessage.CONNECT_STATUS_CONNECTED, "");
            return 1;
        }

        public void Disconnect()
        {
            if (!_isConnected) return;
            _isConnected = false;
            OnCommandMsg?.Invoke((int)MsgTypeDef.MSG_CONNECT_MESSAGE, (int)ConnectMessage.CONNECT_STATUS_DISCONNECTED, "");
        }

        /// <summary>Closing the trading core: the same as a disconnect here.</summary>
        public void CoreQuit()
        {
            Disconnect();
        }

        /// <summary>
        /// Signs the member in as the ID handed (no password is asked or checked): raises
        /// OnMemberStatus with MEMBER_CONNECTED. This is how a test or a host drives sign-in.
        /// </summary>
        public void SignIn(string memberID)
        {
            OnMemberStatus?.Invoke(memberID, (int)MemberStatus.MEMBER_CONNECTED);
        }

        /// <summary>
        /// A member's sign-in with the password's MD5 and encoding. No member service is here: the
        /// member is signed in as the ID handed, with no password checked or kept (a service
        /// message LOGIN_SUCCESSFUL, then MEMBER_CONNECTED). It grants no app service key and no
        /// membership, so every key and expiry check behind the sign-in stays in force.
        /// </summary>
        public void MemberLogin(string memberID, string passwordMD5, string passwordIce, int loginType, bool force, bool onlyLoginDCore)
        {
            OnCommandMsg?.Invoke((int)MsgTypeDef.MSG_SERVICE_MESSAGE, (int)ServiceMessage.LOGIN_SUCCESSFUL, "");
            SignIn(memberID);
        }

        /// <summary>Keeps a trade account for the member; the password is neither checked nor kept.</summary>
        public void AddTradeAccount(string brokerID, string account, string password, int flag)
        {
            lock (_lock)
            {
                RemoveAccount(brokerID, account);
                _tradeAccounts.Add(new KeyValuePair<string, string>(brokerID, account));
            }
        }

        public void RemoveTradeAccount(string brokerID, string account)
        {
            lock (_lock) RemoveAccount(brokerID, account);
        }

        private void RemoveAccount(string brokerID, string account)
        {
            _tradeAccounts.RemoveAll(kv => kv.Key == brokerID && kv.Value == account);
        }

        /// <summary>Keeps a general-service value (passwords among them are not kept) and tells of the change.</summary>
        public void SetGeneralService(string name, string value)
        {
            if (name != null && name.EndsWith("Password")) return;
            lock (_lock) _services[name] = value;
            OnGeneralServiceUpdate?.Invoke();
        }

        /// <summary>A value set before, or "" (the server's own services are not here).</summary>
        public string GetGeneralService(string name)
        {
            lock (_lock) return _services.TryGetValue(name ?? "", out var v) ? v : "";
        }

        /// <summary>No app service key is granted: the list is empty.</summary>
        public string GetAppServiceKeyList(string appID) => "";

        /// <summary>No permission is granted, so there is no expiry date: "".</summary>
        public string GetPermissionExpire(int permission) => "";

        /// <summary>
        /// The server's password encoding is not here and no password is kept or sent: every
        /// character encodes to "*".
        /// </summary>
        public string IceEncode(sbyte value) => "*";

        public void TopicSub(string topic)
        {
            _topicContext = SynchronizationContext.Current;
            lock (TopicSubscribers)
            {
                if (!TopicSubscribers.TryGetValue(topic ?? "", out var subscribers))
                    TopicSubscribers[topic ?? ""] = subscribers = new HashSet<MemberLoginAPI>();
                subscribers.Add(this);
            }
            TopicBus.Subscribe(topic ?? "");
        }

        /// <summary>
        /// A published topic reaches every object in the process that subscribed it at once, and
        /// through the topic bus the subscribers in the other programs and client types.
        /// </summary>
        public void TopicPublish(string topic, int dest, string message, ref object log)
        {
            Raise(topic, dest, message, ref log, false);
            TopicBus.Publish(topic ?? "", dest, message, log);
        }

        // Raises a topic on its subscribers: on the publisher's thread when it was published here,
        // on each subscriber's own thread (TopicBus.Post) when the bus brought it.
        private static void Raise(string topic, int dest, string message, ref object log, bool carried)
        {
            MemberLoginAPI[] subscribers;
            lock (TopicSubscribers)
                subscribers = TopicSubscribers.TryGetValue(topic ?? "", out var set) ? new List<MemberLoginAPI>(set).ToArray() : new MemberLoginAPI[0];
            foreach (var subscriber in subscribers)
            {
                if (!carried) subscriber.OnSetTopic?.Invoke(topic, dest, message, ref log);
                else
                {
                    object value = log;
                    TopicBus.Post(subscriber._topicContext, () => subscriber.OnSetTopic?.Invoke(topic, dest, message, ref value));
                }
            }
        }

        // COM lets a caller leave out "ref" on the last parameter; these take such calls.
        public void TopicPublish(string topic, int dest, string message, object log) => TopicPublish(topic, dest, message, ref log);
        public void DoSomething(int funcType, int param1, string param2, object param3) => DoSomething(funcType, param1, param2, ref param3);

        /// <summary>Commands to the trading core (lock screen, explorer, DRM query, ...); none is answered here.</summary>
        public void DoSomething(int funcType, int param1, string param2, ref object param3)
        {
        }
    }
}
