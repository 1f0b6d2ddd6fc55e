/*
 * Bridges COM callers to local services over ZeroMQ, with one connection per system name. Connect
 * logs in on a request socket whose port comes from the system name, stores the session key, loads
 * the account map, replays past order reports, and starts a listener thread on the subscriber port
 * named in the login reply. Each later call sends one JSON request and reads one reply under a
 * lock on that system's request socket, which the listener also uses. Results leave through
 * events. Logout, or 30 seconds of silence on the subscriber, removes the system from all shared
 * maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;
using NLog;
using NetMQ;
using NetMQ.Sockets;
using NorbeNor.Model;

namespace NorbeNor
{
    /// <summary>
    /// COM-visible class that bridges a spreadsheet to a local terminal over ZeroMQ, keeping one
    /// request socket, subscriber socket and listener thread per system name; events reach COM
    /// clients through INorbeNorEvents.
    /// </summary>
    [ComVisible(true)]
    [Guid("A9292FC7-6AB5-4BFA-B7FF-0969A0F9120A")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(INorbeNorEvents))]
    public class NorbeNorCom : INorbeNorCom
    {
        /// <summary>
        /// COM clients get these events through INorbeNorEvents, whose methods the interop layer
        /// matches to the events by name.
        /// </summary>
        [ComVisible(false)]
        public delegate void OnReportResetDelegate();
        public event OnReportResetDelegate OnReportReset;     //报告重置事件
        /// <summary>
        /// isReportReset is false for a live report from the listener and true for a report
        /// replayed by ResotreReport.
        /// </summary>
        public delegate void OnExecutionReportDelegate(Order order, bool isReportReset);
        public event OnExecutionReportDelegate OnExecutionReport;   //委托回报事件
        public delegate void OnMarginUpdateDelegate(Margin magin);
        public event OnMarginUpdateDelegate OnMarginUpdate;   //保证金更新事件
        public delegate void OnPositionUpdateDelegate(Position position);
        public event OnPositionUpdateDelegate OnPositionUpdate;   //持仓更新事件
        /// <summary>
        /// The status text is "1" after a successful login, "0" after a logout, and "-1" when the
        /// listener gives up on a silent connection.
        /// </summary>
        public delegate void OnConnectionStatusDelegate(string SystemName, string s);
        public event OnConnectionStatusDelegate OnConnectionStatus; //连接状态事件
        public delegate void OnGeneralQueryDelegate(string SystemName, string Result);
        public event OnGeneralQueryDelegate OnGeneralQuery;   //通用查询返回事件

        private bool _isConnected = false;

        private Logger _logger = LogManager.GetLogger("NorbeNorLog");
        /// <summary>
        /// Loopback base address; Connect appends either the port from GetPort or the SubPort from
        /// the login reply.
        /// </summary>
        private string _connectIP = "tcp://127.0.0.1";
        private string _connectPort = "51938";
        /// <summary>
        /// These hold the values from the most recent successful login only; the per-system key
        /// lives in dictSessionKey.
        /// </summary>
        private string _subscribePort = string.Empty;
        private string _sessionKey = string.Empty;

        /// <summary>
        /// Manifest resource name of the embedded NLog configuration, which Connect reloads for
        /// each new connection.
        /// </summary>
        private string _defaultXMLConfig = "NorbeNor.Resources.nlog.Nlog.config";
        /// <summary>
        /// Session key per system, sent in every request after login; GetSessionKey gives "" for an
        /// unknown system.
        /// </summary>
        private Dictionary<string, string> dictSessionKey = new Dictionary<string, string>();
        private Dictionary<string, Dictionary<string, Account>> dictSystemToAccount = new Dictionary<string, Dictionary<string, Account>>();   //系统到帐号的映射
        /// <summary>
        /// A system counts as registered only while it has an entry here; GetTCore returns null
        /// otherwise, so every other call does nothing or returns an error code until Connect
        /// succeeds.
        /// </summary>
        private Dictionary<string, RequestSocket> dictTCoreSystem = new Dictionary<string, RequestSocket>();
        /// <summary>
        /// Presence of a system's subscriber entry is what keeps its listener thread looping;
        /// DelTCore disposes the socket and removes the entry.
        /// </summary>
        private Dictionary<string, SubscriberSocket> dictSubscriber = new Dictionary<string, SubscriberSocket>();
        private Dictionary<string, Thread> dictTCoreSystemToSubThread = new Dictionary<string, Thread>();

        public NorbeNorCom()
        {
        }

        /// <summary>
        /// Runs on the finalizer thread. For each registered system it drops the account map and
        /// aborts the listener thread. It removes entries only from other dictionaries, so
        /// enumerating dictTCoreSystem stays valid.
        /// </summary>
        ~NorbeNorCom()
        {
            foreach (var item in dictTCoreSystem)
            {
                var SystemName = item.Key;
                dictSystemToAccount.Remove(SystemName);

                if (dictTCoreSystemToSubThread.ContainsKey(SystemName))
                {
                    dictTCoreSystemToSubThread[SystemName].Abort();
                    dictTCoreSystemToSubThread.Remove(SystemName);
                }
            }
            _logger.Info("NorbeNorCom End.");
        }

        #region 私有函数
        /// <summary>
        /// Derives the request port from the system name so each system has a fixed port without
        /// configuration: 50000 plus the sum of the UTF-16 code units of "&lt;name&gt;-Trade". For
        /// "A" the text "A-Trade" sums to 606, giving port 50606.
        /// </summary>
        private int GetPort(string strSystemName)
        {
            string strResult = string.Format("{0}-Trade", strSystemName);
            int iReturn = 50000;

            for (int i = 0; i < strResult.Length; i++)
            {
                iReturn += strResult[i];
            }
            return iReturn;
        }

        /// <summary>
        /// Dictionary.Add throws if the name already has a key. DelTCore removes the key together
        /// with the socket, so each fresh registration in Connect adds it once.
        /// </summary>
        private string SetSessionKey(string SystemName, string SessionKey)
        {
            dictSessionKey.Add(SystemName, SessionKey);
            return SessionKey;
        }

        private string GetSessionKey(string SystemName)
        {
            string sessionkey = "";
            if (dictSessionKey.ContainsKey(SystemName))
                sessionkey = dictSessionKey[SystemName];
            return sessionkey;
        }

        /// <summary>
        /// Returns null for a null or empty name or an unregistered system. For a registered system
        /// it also makes sure an account map exists, so later lookups in dictSystemToAccount after
        /// this call find one.
        /// </summary>
        private RequestSocket GetTCore(string SystemName)
        {
            RequestSocket sock = null;

            if (string.IsNullOrEmpty(SystemName))
                return sock;

            if (dictTCoreSystem.ContainsKey(SystemName))
            {
                sock = dictTCoreSystem[SystemName];
                if (!dictSystemToAccount.ContainsKey(SystemName))
                {
                    dictSystemToAccount.Add(SystemName, new Dictionary<string, Account>());
                }
            }
            return sock;
        }
        /// <summary>
        /// Returns null when the name is already registered; Connect calls this only after GetTCore
        /// returned null, so it always gets a new socket there.
        /// </summary>
        private RequestSocket SetTCore(string SystemName)
        {
            RequestSocket sock = null;
            if (!dictTCoreSystem.ContainsKey(SystemName))
            {
                sock = new RequestSocket();
                dictTCoreSystem.Add(SystemName, sock);
            }
            return sock;
        }

        /// <summary>
        /// Unregisters a system from every map and returns false if it was not registered.
        /// Disposing and removing the subscriber makes the listener loop exit at its next check;
        /// the thread entry is only removed, not aborted.
        /// </summary>
        private bool DelTCore(string SystemName)
        {
            if (dictTCoreSystem.ContainsKey(SystemName))
            {
                dictSessionKey.Remove(SystemName);
                dictTCoreSystem.Remove(SystemName);
                dictSystemToAccount.Remove(SystemName);
                if (dictSubscriber.ContainsKey(SystemName))
                {
                    dictSubscriber[SystemName].Dispose();
                    dictSubscriber.Remove(SystemName);
                }

                if (dictTCoreSystemToSubThread.ContainsKey(SystemName))
                {
                    dictTCoreSystemToSubThread.Remove(SystemName);
                }
                return true;
            }
            return false;
        }

        #endregion //end of 私有函数

        #region 公共函数
        //简单系统
        public int Connect(string SystemName)
        {
            // Return codes: 0 for an empty name, no login reply within 5 seconds, or an exception;
            // 1 when the system is already registered; 2 once a login reply has been parsed.
            if (string.IsNullOrEmpty(SystemName))
                return 0;

            RequestSocket sock = GetTCore(SystemName);
            if (sock != null)
            {
                return 1;
            }

            // The socket is registered before login because QueryAccount and ResotreReport below
            // find it through GetTCore; every failure path calls DelTCore to undo this.
            sock = SetTCore(SystemName);
            _logger.Info(string.Format("Connect={0}", SystemName));
            try
            {
                int port = GetPort(SystemName);

                // Reloads the logging setup and points its basedir variable at a Logs folder
                // beside the assembly.
                LogManager.Configuration = new NLog.Config.XmlLoggingConfiguration(XmlReader.Create
                    (this.GetType().Assembly.GetManifestResourceStream(_defaultXMLConfig)));

                string workingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                LogManager.Configuration.Variables["basedir"] = Path.Combine(workingDir, "Logs");
                _logger.Info(" Start");
                string address = _connectIP + ":" + port.ToString();
                // The request port is derived by GetPort, so both ends agree on it without
                // configuration.
                sock.Connect(address);
                OMQRequest request = new OMQRequest();
                request.Request = OMQRequestString.Login;
                // The login names the client with a fixed system name and service key, not with
                // the SystemName argument.
                request.Param.SystemName = "ExcelLib";
                request.Param.ServiceKey = "YOUR_SERVICE_KEY";
                string strReceiveData;
                // Unlike later calls, the login uses Try methods; with no reply in 5 seconds
                // strReceiveData is null, and the system is unregistered with result 0.
                lock (sock)
                {
                    sock.TrySendFrame(Utility.ToJson(request));
                    sock.TryReceiveFrameString(TimeSpan.FromSeconds(5), out strReceiveData);
                }
                _logger.Info(string.Format("Connect. strReceiveData.Length={0}", strReceiveData != null ? strReceiveData.Length : 0));
                if (string.IsNullOrEmpty(strReceiveData))
                {
                    DelTCore(SystemName);
                    return 0;
                }
                OMQReply reply = Utility.FromJson<OMQReply>(strReceiveData);

                if (reply.Success == "OK")
                {
                    _subscribePort = reply.SubPort;
                    _sessionKey = reply.SessionKey;
                    SetSessionKey(SystemName, _sessionKey);
                    // Accounts are loaded before reports are replayed, because API_OnReportReset
                    // forwards only orders whose Account is already in the map.
                    QueryAccount(SystemName);
                    ResotreReport(SystemName);
                    // The empty prefix subscribes to every message. The subscriber is added to
                    // dictSubscriber before the thread starts, because SubClientThread reads that
                    // entry as soon as it runs.
                    var subscriber = new SubscriberSocket();
                    dictSubscriber.Add(SystemName, subscriber);
                    subscriber.Subscribe("");
                    subscriber.Connect(_connectIP + ":" + reply.SubPort);
                    var subThread = new Thread(() => this.SubClientThread(SystemName));
                    subThread.Start();
                    dictTCoreSystemToSubThread.Add(SystemName, subThread);
                    if (OnConnectionStatus != null)
                        OnConnectionStatus(SystemName, "1");
                }
                // A login reply that is not OK still returns 2, but the socket is unregistered, so
                // a later Connect logs in again.
                else
                    DelTCore(SystemName);
                return 2;
            }
            catch (Exception ex)
            {
                DelTCore(SystemName);
                _logger.Error(ex, string.Format("(): {0}", ex.Message));
            }
            return 0;
        }

        public void SetParam(string SystemName, string Key, string Val)
        {

        }

        /// <summary>
        /// An empty name logs out every registered system; otherwise only the named one, and an
        /// unknown name returns at once. Each logout waits with no timeout for the reply, then
        /// unregisters the system and raises status "0".
        /// </summary>
        public void Logout(string SystemName)
        {
            if (SystemName.Length == 0)
            {
                // Loops over a copy, because DelTCore removes entries from dictTCoreSystem.
                foreach (var item in dictTCoreSystem.ToList())
                {
                    SystemName = item.Key;
                    var sock = GetTCore(SystemName);
                    if (sock != null)
                    {
                        _logger.Info(string.Format("Logout={0}", SystemName));
                        OMQRequest request = new OMQRequest();
                        request.Request = OMQRequestString.Logout;
                        request.SessionKey = GetSessionKey(SystemName);
                        lock (sock)
                        {
                            sock.SendFrame(Utility.ToJson(request), false);
                            sock.ReceiveFrameString();
                        }

                        DelTCore(SystemName);
                        if (OnConnectionStatus != null)
                            OnConnectionStatus(SystemName, "0");
                    }
                }
            }
            else
            {
                var sock = GetTCore(SystemName);
                if (sock == null)
                    return;
                _logger.Info(string.Format("Logout={0}", SystemName));
                OMQRequest request = new OMQRequest();
                request.Request = OMQRequestString.Logout;
                request.SessionKey = GetSessionKey(SystemName);
                lock (sock)
                {
                    sock.SendFrame(Utility.ToJson(request), false);
                    sock.ReceiveFrameString();
                }

                DelTCore(SystemName);
                if (OnConnectionStatus != null)
                    OnConnectionStatus(SystemName, "0");
            }
            
         
        }

        /// <summary>
        /// Pages through past order reports. The index starts at "0", and each later request sends
        /// the QryIndex of the last order in the previous page; for example, a page ending with
        /// QryIndex "42" makes the next request use "42". An empty page ends the loop. Each
        /// non-empty page goes to API_OnReportReset, so OnReportReset fires once per page. Errors
        /// are only logged.
        /// </summary>
        public void ResotreReport(string SystemName)
        {
            var sock = GetTCore(SystemName);
            if(sock == null)
                return;
            try
            {
                string Index = "0";
                _logger.Info(" Start");
                while (true)
                {
                    OMQRequest request = new OMQRequest();
                    request.Request = OMQRequestString.ResotreReport;
                    request.SessionKey = GetSessionKey(SystemName);
                    request.QryIndex = Index;
                    string strReceiveData;
                    lock (sock)
                    {
                        sock.SendFrame(Utility.ToJson(request), false);
                        strReceiveData = sock.ReceiveFrameString();
                    }
                    OMQReply reply = Utility.FromJson<OMQReply>(strReceiveData);
                    _logger.Info(Utility.ToJson(reply));
                    if (reply.Orders.Count <= 0)
                        break;
                    API_OnReportReset(SystemName, reply.Orders);
                    Index = reply.Orders[reply.Orders.Count - 1].QryIndex;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, string.Format("(): {0}", ex.Message));
            }
        }

        //帐号查询
        public void QueryAccount(string SystemName)
        {
            var sock = GetTCore(SystemName);
            if (sock == null)
                return;
            try
            {
                _logger.Info("():Start");
                OMQRequest request = new OMQRequest();
                request.Request = OMQRequestString.Accounts;
                request.SessionKey = GetSessionKey(SystemName);
                string strReceiveData;
                lock (sock)
                {
                    sock.SendFrame(Utility.ToJson(request), false);
                    strReceiveData = sock.ReceiveFrameString();
                }
                OMQReply reply = Utility.FromJson<OMQReply>(strReceiveData);
                _logger.Info(Utility.ToJson(reply));
                Dictionary<string, Account> dictAccount = null;
                if (dictSystemToAccount.ContainsKey(SystemName))
                {
                    dictAccount = dictSystemToAccount[SystemName];
                }
                if (dictAccount == null)
                {
                    dictAccount = new Dictionary<string, Account>();
                    dictSystemToAccount.Add(SystemName, dictAccount);
                }
                // Clearing first drops accounts that are missing from the new reply.
                dictAccount.Clear();
                foreach (var item in reply.Accounts)
                {
                    // A repeated AccountID keeps its first entry.
                    if (!dictAccount.ContainsKey(item.AccountID))
                        dictAccount.Add(item.AccountID, item);
                }
                _logger.Info("():End");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, string.Format("(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Sends one margin request per known account, reusing the same request object with only
        /// AccountMask changed, and raises OnMarginUpdate for each returned margin. With no
        /// accounts, nothing is sent.
        /// </summary>
        public void QueryMargins(string SystemName)
        {
            var sock = GetTCore(SystemName);
            if (sock == null)
                return;
            try
            {
                _logger.Info("():Start");
                OMQRequest request = new OMQRequest();
                request.Request = OMQRequestString.Margins;
                request.SessionKey = GetSessionKey(SystemName);
                Dictionary<string, Account> dictAccount = null;
                if (dictSystemToAccount.ContainsKey(SystemName))
                {
                    dictAccount = dictSystemToAccount[SystemName];
                }
                if (dictAccount != null)
                {
                    foreach (var item in dictAccount)
                    {
                        var account = item.Value;
                        request.AccountMask = account.AccountMask;
                        string strReceiveData;
                        lock (sock)
                        {
                            sock.SendFrame(Utility.ToJson(request), false);
                            strReceiveData = sock.ReceiveFrameString();
                        }
                        OMQReply reply = Utility.FromJson<OMQReply>(strReceiveData);
                        _logger.Info(Utility.ToJson(reply));
                        foreach (var margin in reply.Margins)
                        {
                            if (OnMarginUpdate != null)
                                OnMarginUpdate(margin);
                        }
                    }
                }
                _logger.Info("():End");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, string.Format("(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Like QueryMargins, but paged per account. Index restarts at "0" for each account and
        /// then follows the QryIndex of the last position returned, until a page comes back empty.
        /// </summary>
        public void QueryPositions(string SystemName)
        {
            var sock = GetTCore(SystemName);
            if (sock == null)
                return;

            try
            {
                _logger.Info(" Start");
                OMQRequest request = new OMQRequest();
                request.Request = OMQRequestString.Positions;
                request.SessionKey = GetSessionKey(SystemName);
                Dictionary<string, Account> dictAccount = null;
                if (dictSystemToAccount.ContainsKey(SystemName))
                {
                    dictAccount = dictSystemToAccount[SystemName];
                }
                if (dictAccount != null)
                {
                    
                    foreach (var item in dictAccount)
                    {
                        // Index is reset here so that each account's paging starts from its
                        // beginning.
                        string Index = "0";
                        while (true)
                        {
                            var account = item.Value;
                            request.AccountMask = account.AccountMask;
                            request.QryIndex = Index;
                            string strReceiveData;
                            lock (sock)
                            {
                                sock.SendFrame(Utility.ToJson(request), false);
                                strReceiveData = sock.ReceiveFrameString();
                            }
                            OMQReply reply = Utility.FromJson<OMQReply>(strReceiveData);
                            _logger.Info(Utility.ToJson(reply));
                            if (reply.Positions.Count <= 0)
                                break;
                            foreach (var position in reply.Positions)
                            {
                                if (OnPositionUpdate != null)
                                    OnPositionUpdate(position);
                            }
                            Index = reply.Positions[reply.Positions.Count - 1].QryIndex;
                        }
                    }
                }
                _logger.Info("End");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, string.Format("(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Return codes: -2 when not connected, -1001 when the account has no BrokerID in the map,
        /// 0 on an exception or a non-numeric Success, and otherwise the integer in reply.Success.
        /// </summary>
        public int SendOrder(string SystemName, string strOrderInfo)
        {
            _logger.Info(string.Format("SendOrder. {0}.{1}",SystemName,strOrderInfo));
            var sock = GetTCore(SystemName);
            if (sock == null)
                return -2;

 
            var dictOrderInfo = new Dictionary<string, string>();

            // Input is "key=value" pairs separated by commas, and keys are upper-cased:
            // "Account=A1,side=1" gives ACCOUNT=A1 and SIDE=1. This parsing runs before the try
            // block, so a repeated key (Add throws) or a pair without "=" raises to the caller.
            // Text after a second "=" in a pair is dropped.
            string[] arStructOrder = strOrderInfo.Split(',');
            for (int i = 0; i < arStructOrder.Length; i++)
            {
                string[] aOrder = arStructOrder[i].Split('=');
                dictOrderInfo.Add(aOrder[0].ToUpper(), aOrder[1]);
            }

            int iReturn = 0;
            try
            {
                OMQRequest request = new OMQRequest();
                request.Request = OMQRequestString.NewOrder;
                request.SessionKey = GetSessionKey(SystemName);

                // Keys that are absent become "" through GetOrderInfo.
                request.Param.Account = GetOrderInfo(ref dictOrderInfo, "ACCOUNT");
                request.Param.Symbol = GetOrderInfo(ref dictOrderInfo, "SYMBOL");
                request.Param.SymbolA = GetOrderInfo(ref dictOrderInfo, "SYMBOLA");
                request.Param.SymbolB = GetOrderInfo(ref dictOrderInfo, "SYMBOLB");
                request.Param.Price = GetOrderInfo(ref dictOrderInfo, "PRICE");
                request.Param.StopPrice = GetOrderInfo(ref dictOrderInfo, "STOPPRICE");
                request.Param.Side = GetOrderInfo(ref dictOrderInfo, "SIDE");
                request.Param.Side1 = GetOrderInfo(ref dictOrderInfo, "SIDE1");
                request.Param.Side2 = GetOrderInfo(ref dictOrderInfo, "SIDE2");
                request.Param.TimeInForce = GetOrderInfo(ref dictOrderInfo, "TIMEINFORCE");
                request.Param.OrderType = GetOrderInfo(ref dictOrderInfo, "ORDERTYPE");
                request.Param.OrderQty = GetOrderInfo(ref dictOrderInfo, "ORDERQTY");
                request.Param.PositionEffect = GetOrderInfo(ref dictOrderInfo, "POSITIONEFFECT");
                request.Param.UserKey1 = GetOrderInfo(ref dictOrderInfo, "USERKEY1");
                request.Param.UserKey2 = GetOrderInfo(ref dictOrderInfo, "USERKEY2");
                request.Param.TrailingField = GetOrderInfo(ref dictOrderInfo, "TRAILINGFIELD");
                request.Param.TrailingType = GetOrderInfo(ref dictOrderInfo, "TRAILINGTYPE");
                request.Param.TrailingAmount = GetOrderInfo(ref dictOrderInfo, "TRAILINGAMOUNT");
                request.Param.TouchPrice = GetOrderInfo(ref dictOrderInfo, "TOUCHPRICE");
                request.Param.TouchField = GetOrderInfo(ref dictOrderInfo, "TOUCHFIELD");
                request.Param.TouchCondition = GetOrderInfo(ref dictOrderInfo, "TOUCHCONDITION");
                request.Param.Synthetic = GetOrderInfo(ref dictOrderInfo, "SYNTHETIC");
                request.Param.GroupType = GetOrderInfo(ref dictOrderInfo, "GROUPTYPE");
                request.Param.GroupID = GetOrderInfo(ref dictOrderInfo, "GROUPID");
                request.Param.ChasePrice = GetOrderInfo(ref dictOrderInfo, "CHASEPRICE");
                request.Param.ExtCommands = GetOrderInfo(ref dictOrderInfo, "EXTCOMMANDS");
                request.Param.Strategy = GetOrderInfo(ref dictOrderInfo, "STRATEGY");

                Dictionary<string, Account> dictAccount = null;
                if (dictSystemToAccount.ContainsKey(SystemName))
                {
                    dictAccount = dictSystemToAccount[SystemName];
                }

                // BrokerID comes from the map filled by QueryAccount or an ACCOUNTS push. An
                // account that is not in the map, including a missing ACCOUNT key, leaves BrokerID
                // empty, and the order is not sent.
                if (dictAccount.ContainsKey(request.Param.Account))
                {
                    request.Param.BrokerID = dictAccount[request.Param.Account].BrokerID;
                }

                if (string.IsNullOrEmpty(request.Param.BrokerID))
                    return -1001;

                _logger.Info(string.Format("Start: param:{0}", Utility.ToJson(request.Param)));
                string strReceiveData;
                lock (sock)
                {
                    sock.SendFrame(Utility.ToJson(request), false);
                    strReceiveData = sock.ReceiveFrameString();
                }
                OMQReply reply = Utility.FromJson<OMQReply>(strReceiveData);
                _logger.Info(reply.Success);
                int n;
                // TryParse leaves n at 0 when Success is not an integer, so "OK" also yields 0.
                int.TryParse(reply.Success, out n);
                iReturn = n;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, string.Format("(): {0}", ex.Message));
                iReturn = 0;
            }
            return iReturn;
        }

        private string GetOrderInfo(ref Dictionary<string, string> dictOrderInfo, string Key)
        {

            if (dictOrderInfo.ContainsKey(Key))
                return dictOrderInfo[Key];
            return "";
        }

        /// <summary>
        /// Sends a CancelOrder request for one report ID. The reply is parsed but neither returned
        /// nor raised, and failures reach only the log.
        /// </summary>
        public void DeleteOrder(string SystemName, string reportID)
        {
            _logger.Info(string.Format("DeleteOrder. {0}.{1}", SystemName, reportID));
            var sock = GetTCore(SystemName);
            if (sock == null)
                return;
            try
            {
                _logger.Info(" Start");
                OMQRequest request = new OMQRequest();
                request.Request = OMQRequestString.CancelOrder;
                request.SessionKey = GetSessionKey(SystemName);
                request.Param.ReportID = reportID;
                string strReceiveData;
                lock (sock)
                {
                    sock.SendFrame(Utility.ToJson(request), false);
                    strReceiveData = sock.ReceiveFrameString();
                }
                OMQReply rep = Utility.FromJson<OMQReply>(strReceiveData);
                _logger.Info("End");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, string.Format("(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Parses strOrderInfo by the same rules as SendOrder, including the same exceptions before
        /// the try block, but passes on only five fields. The reply is only logged.
        /// </summary>
        public void ReplaceOrder(string SystemName, string strOrderInfo)
        {
            _logger.Info(string.Format("ReplaceOrder. {0}.{1}", SystemName, strOrderInfo));
            var sock = GetTCore(SystemName);
            if (sock == null)
                return;

            var dictOrderInfo = new Dictionary<string, string>();//委托信息

            string[] arStructOrder = strOrderInfo.Split(',');
            for (int i = 0; i < arStructOrder.Length; i++)
            {
                string[] aOrder = arStructOrder[i].Split('=');
                dictOrderInfo.Add(aOrder[0].ToUpper(), aOrder[1]);
            }

            try
            {
                OMQRequest request = new OMQRequest();
                request.Request = OMQRequestString.ReplaceOrder;
                request.SessionKey = GetSessionKey(SystemName);
                request.Param.ReportID = GetOrderInfo(ref dictOrderInfo, "REPORTID");
                request.Param.OrderQty = GetOrderInfo(ref dictOrderInfo, "ORDERQTY");
                request.Param.Price = GetOrderInfo(ref dictOrderInfo, "PRICE");
                request.Param.ReplaceExecType = GetOrderInfo(ref dictOrderInfo, "REPLACEEXECTYPE");
                request.Param.StopPrice = GetOrderInfo(ref dictOrderInfo, "STOPPRICE");
                string strReceiveData;
                lock (sock)
                {
                    sock.SendFrame(Utility.ToJson(request), false);
                    strReceiveData = sock.ReceiveFrameString();
                }
                OMQReply reply = Utility.FromJson<OMQReply>(strReceiveData);
                _logger.Info("ReplaceOrder End. " + reply.ToString());
            }
            catch (Exception ex)
            {
                _logger.Error(ex, string.Format("(): {0}", ex.Message));
            }
        }

        /// <summary>
        /// Runs one loop per system. It captures the request socket at start, waits up to 30
        /// seconds for each pushed message, and dispatches by DataType. It exits when DelTCore has
        /// removed its subscriber, or after a timeout.
        /// </summary>
        private void SubClientThread(string SystemName)
        {
            var sock = GetTCore(SystemName);
            // The indexer throws if the entry is missing; Connect adds it before starting this
            // thread.
            var subSocket = dictSubscriber[SystemName];
            _logger.Info("SubClientThread Start. system="+ SystemName);
            while (true)
            {
                if (!dictSubscriber.ContainsKey(SystemName))
                {
                    break;
                }
                string receiveMsg = "";

                try
                {
                    if (!subSocket.TryReceiveFrameString(TimeSpan.FromSeconds(30), out receiveMsg))
                    {
                        // The system is already unregistered, so it only reports "-1"; DelTCore
                        // finds nothing to remove.
                        if (GetTCore(SystemName) == null)
                        {
                            if (OnConnectionStatus != null)
                                OnConnectionStatus(SystemName, "-1");
                            DelTCore(SystemName); 
                        }
                        else if (sock == GetTCore(SystemName))
                        {
                            // The registered socket is still the one this thread started with, so
                            // its connection has gone quiet and it reports "-1" and unregisters.
                            // If a newer Connect replaced the socket, neither branch runs and the
                            // old thread just exits, leaving the new connection alone.
                            if (OnConnectionStatus != null)
                                OnConnectionStatus(SystemName, "-1");
                            DelTCore(SystemName);
                        }
                        break;
                    }
                }
                catch (Exception)
                {
                   
                    
                }

                _logger.Info(receiveMsg);
                // Empty text, which is also what is left after a receive exception is caught,
                // loops back to the dictSubscriber check.
                if (string.IsNullOrEmpty(receiveMsg))
                    continue;

                OMQReply reply = null;
                try
                {
                    reply = Utility.FromJson<OMQReply>(receiveMsg);
                }
                catch (Exception)
                {
                    
                    // A message that does not parse is skipped.
                    continue;
                }
                
                // DataType values not matched below are ignored.
                if (reply.DataType == "EXECUTIONREPORT")
                {
                    API_OnExecutionReport(reply.Report);
                }
                else if(reply.DataType == "ACCOUNTS")
                {
                    // An ACCOUNTS push rebuilds the map exactly as QueryAccount does.
                    Dictionary<string, Account> dictAccount = null;
                    if (dictSystemToAccount.ContainsKey(SystemName))
                    {
                        dictAccount = dictSystemToAccount[SystemName];
                    }
                    if (dictAccount == null)
                    {
                        dictAccount = new Dictionary<string, Account>();
                        dictSystemToAccount.Add(SystemName, dictAccount);
                    }
                    dictAccount.Clear();
                    foreach (var item in reply.Accounts)
                    {
                        if (!dictAccount.ContainsKey(item.AccountID))
                            dictAccount.Add(item.AccountID, item);
                    }
                }
                else if (reply.DataType == "REPORTRESET")
                {
                    // Runs on this listener thread and shares the request socket with the caller's
                    // thread; every send and its receive are made under a lock on the socket, so
                    // the REQ send/receive order holds.
                    ResotreReport(SystemName);
                }
                else if (reply.DataType == "PING")
                {
                    // Answers a PING with a PONG on the request socket captured at thread start.
                    // Send and receive run under its lock so they cannot interleave with a
                    // caller's request; the reply is discarded and errors are ignored.
                    try
                    {
                        OMQRequest request = new OMQRequest();
                        request.Request = "PONG";
                        request.SessionKey = GetSessionKey(SystemName);
                        lock (sock)
                        {
                            sock.SendFrame(Utility.ToJson(request), false);
                            Utility.FromJson<OMQReply>(sock.ReceiveFrameString());
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // Yields briefly between messages.
                Thread.Sleep(1);
            }

            _logger.Info("SubClientThread End. system=" + SystemName);
        }


        public void GeneralQuery(string SystemName, string Key, string Val)
        {

        }

        //查询系统所有支持给身份的合约
        public string QueryAllInstrument(string SystemName, string name)
        {
            // Returns "" when not connected. There is no try block and no receive timeout, so
            // socket errors reach the caller.
            string strReturn = "";
            var comm = GetTCore(SystemName);
            if (comm == null)
                return strReturn;
            _logger.Info(string.Format("QueryAllInstrument={0}, name={1}", SystemName, name));
            OMQRequest request = new OMQRequest();
            request.Request = OMQRequestString.QueryAllInstrument;
            request.SessionKey = GetSessionKey(SystemName);
            request.Type = name;
            string reply;
            lock (comm)
            {
                comm.SendFrame(Utility.ToJson(request), false);
                reply = comm.ReceiveFrameString();
            }
            _logger.Info(reply);

            // The result is cut from the raw reply text: everything after the marker, minus its
            // last two characters. Twelve characters after the marker give the first ten. If the
            // marker is absent, IndexOf gives -1 and Substring starts at 14, one less than the
            // marker's 15 characters.
            string str = ",\"Instruments\":";
            int indexof = reply.IndexOf(str);
            string result = reply.Substring(indexof + str.Length);
            strReturn = result.Remove(result.Length - 2);
            _logger.Info(string.Format("QueryAllInstrument={0}, name={1}, result={2}", SystemName, name, strReturn));
            return strReturn;
        }

        //symbol query instrument information
        public string QueryInstrumentInfo(string SystemName, string symbol)
        {
            // Returns "" when not connected; as in QueryAllInstrument, errors are not caught.
            string strReturn = "";
            var comm = GetTCore(SystemName);
            if (comm == null)
                return strReturn;

            _logger.Info(string.Format("QueryInstrumentInfo={0}, symbol={1}", SystemName, symbol));
            OMQRequest request = new OMQRequest();
            request.Request = OMQRequestString.QueryInstrumentInfo;
            request.SessionKey = GetSessionKey(SystemName);
            request.Symbol = symbol;
            string reply;
            lock (comm)
            {
                comm.SendFrame(Utility.ToJson(request), false);
                reply = comm.ReceiveFrameString();
            }
            _logger.Info(reply);

            // The same text cut as QueryAllInstrument: the text after this 8-character marker
            // minus its last two characters, or from index 7 when the marker is absent.
            string str = ",\"Info\":";
            int indexof = reply.IndexOf(str);
            string result = reply.Substring(indexof + str.Length);
            strReturn = result.Remove(result.Length - 2);
            _logger.Info(string.Format("QueryInstrumentInfo={0}, symbol={1}, result={2}", SystemName, symbol, strReturn));
            return strReturn;
        }

        #endregion //end of 公共函数

        #region 系统提供函数


        private void OnCommandMsg(int nMsgType, int nMsgCode, string strMsgString)
        {

        }

        private void OnFilledReport(string strReportID)
        {
        }


        //当收到委托回报时，该函数被调用
        private void API_OnExecutionReport(Order report)
        {
            // Live reports are raised with isReportReset false and, unlike replayed ones, are not
            // filtered by account.
            if (OnExecutionReport != null)
                OnExecutionReport(report, false);
        }

        private void OnAccountUpdate(int nType, string AcctMask, int nCount)
        {
        }

        //报告重置处理函数
        private void API_OnReportReset(string SystemName, List<Order> orders)
        {
            // OnReportReset fires first for each page. Then only orders whose Account is in this
            // system's map are raised, with isReportReset true; other orders are dropped.
            if (OnReportReset != null)
                OnReportReset();
            Dictionary<string, Account> dictAccount = null;
            if (dictSystemToAccount.ContainsKey(SystemName))
            {
                dictAccount = dictSystemToAccount[SystemName];
            }

            if (dictAccount != null)
            {
                foreach (var item in orders)
                {
                    if (dictAccount.ContainsKey(item.Account))
                    {
                        if (OnExecutionReport != null)
                            OnExecutionReport(item, true);
                    }
                }
            }
        }


        #endregion
    }
}
