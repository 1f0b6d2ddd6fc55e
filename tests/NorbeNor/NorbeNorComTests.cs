/*
 * Runs the NorbeNor bridge against a TradingCoreStandIn on the loopback, one system letter and
 * port per test. TradingCoreStandIn binds a reply and a publisher socket on its own thread,
 * records every request and answers it from a table keyed by request name. Connect logs in, then
 * waits for the published report so that the listener is up. The tests then check the return codes
 * of SendOrder and Connect and the requests the core received. Because Requests is filled on the
 * core's thread, it is read under its own lock or only after the bridge has logged out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NetMQ;
using NetMQ.Sockets;
using NorbeNor;
using NorbeNor.Model;
using Xunit;

namespace Client.Tests.NorbeNor
{
    /// <summary>
    /// Stands in for the trading core on the loopback: a reply socket at the port the bridge
    /// computes, answering each request with the JSON text given for its name, and a publisher at
    /// port + 1000 (the SubPort of the login reply) that keeps sending one execution report, and a
    /// PING after it when asked. A login reply other than OK can be given.
    /// </summary>
    sealed class TradingCoreStandIn : IDisposable
    {
        /// <summary>
        /// Published over and over; its ReportID R1 is what Connect waits for before a test goes
        /// on.
        /// </summary>
        const string Report = "{\"DataType\":\"EXECUTIONREPORT\",\"Report\":{\"ReportID\":\"R1\",\"Account\":\"AC1\"}}";
        const string Ping = "{\"DataType\":\"PING\"}";
        readonly Thread _thread;
        /// <summary>
        /// Set once both sockets are bound, so the constructor returns only when the core can take
        /// the bridge's login.
        /// </summary>
        readonly ManualResetEventSlim _bound = new ManualResetEventSlim();
        /// <summary>
        /// Volatile so the worker loop sees the write made in Dispose on the test thread.
        /// </summary>
        volatile bool _stop;
        public readonly List<OMQRequest> Requests = new List<OMQRequest>();

        /// <summary>
        /// accounts replaces the entries inside the ACCOUNTS array, ping adds a PING frame after
        /// every report, and login replaces the whole LOGIN reply.
        /// </summary>
        public TradingCoreStandIn(int port, string accounts = null, bool ping = false, string login = null)
        {
            // The reply table, keyed by each request's Request name; the NEWORDER answer's 7 is
            // what SendOrder is expected to return.
            var answers = new Dictionary<string, string>
            {
                ["LOGIN"] = login ?? "{\"Success\":\"OK\",\"SessionKey\":\"S1\",\"SubPort\":\"" + (port + 1000) + "\"}",
                // The core names the account field "Account".
                ["ACCOUNTS"] = "{\"DataType\":\"ACCOUNTS\",\"Accounts\":[" + (accounts ?? "{\"Account\":\"AC1\",\"AccountMask\":\"AC1\",\"BrokerID\":\"B7\"}") + "]}",
                ["RESTOREREPORT"] = "{\"Orders\":[]}",
                ["NEWORDER"] = "{\"Success\":\"7\"}",
                ["LOGOUT"] = "{\"Success\":\"OK\"}",
                ["PONG"] = "{\"Success\":\"OK\"}",
            };
            _thread = new Thread(() =>
            {
                using (var rep = new ResponseSocket())
                using (var pub = new PublisherSocket())
                {
                    // A zero linger drops unsent frames when the sockets close, so closing them
                    // cannot hold up the Join in Dispose.
                    rep.Options.Linger = TimeSpan.Zero;
                    pub.Options.Linger = TimeSpan.Zero;
                    rep.Bind("tcp://127.0.0.1:" + port);
                    pub.Bind("tcp://127.0.0.1:" + (port + 1000));
                    _bound.Set();
                    // Each turn publishes before it polls, so reports keep flowing about every 50
                    // ms even when no request comes, and a subscriber that joins late still gets
                    // one.
                    while (!_stop)
                    {
                        pub.SendFrame(Report);
                        if (ping)
                            pub.SendFrame(Ping);
                        string text;
                        // The 50 ms timeout lets the loop re-check _stop and publish again while
                        // it is idle.
                        if (!rep.TryReceiveFrameString(TimeSpan.FromMilliseconds(50), out text))
                            continue;
                        var request = Utility.FromJson<OMQRequest>(text);
                        // The request is recorded before it is answered, so once the bridge has
                        // its reply the request is already in the list.
                        lock (Requests) Requests.Add(request);
                        // A reply socket must send exactly one answer after each receive before it
                        // can receive again.
                        rep.SendFrame(answers[request.Request]);
                    }
                }
            }) { IsBackground = true };
            _thread.Start();
            Assert.True(_bound.Wait(TimeSpan.FromSeconds(5)));
        }

        public void Dispose()
        {
            _stop = true;
            // The loop notices _stop within one 50 ms poll, then the using blocks close both
            // sockets.
            Assert.True(_thread.Join(TimeSpan.FromSeconds(5)));
        }
    }

    /// <summary>
    /// Tests in one xUnit collection run one after another, never side by side.
    /// </summary>
    [Collection("NorbeNor")]
    public class NorbeNorComTests
    {
        // Connects as a spreadsheet does, and waits until the listener passes on a report, so that
        // a logout cannot overtake the listener's start.
        static List<string> Connect(NorbeNorCom bridge, string system)
        {
            var status = new List<string>();
            var reported = new ManualResetEventSlim();
            bridge.OnConnectionStatus += (name, s) => { lock (status) status.Add(name + "=" + s); };
            bridge.OnExecutionReport += (global::NorbeNor.Model.Order order, bool isReportReset) =>
            {
                if (order.ReportID == "R1" && !isReportReset) reported.Set();
            };
            // Connect returns 2 in every test here; the wait for report R1 follows it.
            Assert.Equal(2, bridge.Connect(system));
            Assert.True(reported.Wait(TimeSpan.FromSeconds(10)));
            return status;
        }

        [Fact]
        public void ConnectsAtTheSystemsPortAndSendsAnOrderWithTheBrokerOfItsAccount()
        {
            var bridge = new NorbeNorCom();
            // "A-Trade" sums to 606: the system "A" answers at 50606.
            using (var core = new TradingCoreStandIn(50606))
            {
                var status = Connect(bridge, "A");
                // The account AC1 resolves to broker B7 through the ACCOUNTS reply.
                Assert.Equal(7, bridge.SendOrder("A", "Account=AC1,Symbol=X,Side=1,OrderQty=2"));
                // With only A connected, an empty system name ends with A logged out, as the
                // status list shows.
                bridge.Logout("");

                var order = core.Requests.Single(r => r.Request == "NEWORDER");
                Assert.Equal("B7", order.Param.BrokerID);
                Assert.Equal("S1", order.SessionKey);
                Assert.Equal("LOGOUT", core.Requests.Last().Request);
                // The status list holds one entry per event: 1 on login, 0 on logout.
                lock (status) Assert.Equal(new[] { "A=1", "A=0" }, status);
            }
        }

        [Fact]
        public void SendOrderGivesMinus2WhenNotConnectedAndMinus1001WhenNoBrokerIsFound()
        {
            var bridge = new NorbeNorCom();
            Assert.Equal(-2, bridge.SendOrder("B", "Account=AC1"));
            // "B-Trade" sums to 607.
            using (var core = new TradingCoreStandIn(50607))
            {
                Connect(bridge, "B");
                // AC2 is not in the core's account list, so no broker is found and no NEWORDER is
                // sent.
                Assert.Equal(-1001, bridge.SendOrder("B", "Account=AC2,Symbol=X"));
                bridge.Logout("B");
                Assert.Equal(-2, bridge.SendOrder("B", "Account=AC1"));
                Assert.DoesNotContain(core.Requests, r => r.Request == "NEWORDER");
            }
        }

        [Fact]
        public void ConnectsWhenNoClientListensForTheConnectionStatus()
        {
            var bridge = new NorbeNorCom();
            // "C-Trade" sums to 608.
            using (var core = new TradingCoreStandIn(50608))
            {
                // No handler is attached here, and no wait for a report is made.
                Assert.Equal(2, bridge.Connect("C"));
                Assert.Equal(7, bridge.SendOrder("C", "Account=AC1,Symbol=X"));
                bridge.Logout("C");
            }
        }

        [Fact]
        public void AnAccountRepeatedUnderAnotherMaskDoesNotDropTheAccountsAfterIt()
        {
            var bridge = new NorbeNorCom();
            // "D-Trade" sums to 609.
            using (var core = new TradingCoreStandIn(50609,
                "{\"Account\":\"AC1\",\"AccountMask\":\"M1\",\"BrokerID\":\"B7\"}," +
                "{\"Account\":\"AC1\",\"AccountMask\":\"M2\",\"BrokerID\":\"B7\"}," +
                "{\"Account\":\"AC2\",\"AccountMask\":\"M3\",\"BrokerID\":\"B8\"}"))
            {
                Connect(bridge, "D");
                // AC2 follows a repeated AC1, and its order must still carry AC2's broker B8.
                Assert.Equal(7, bridge.SendOrder("D", "Account=AC2,Symbol=X"));
                bridge.Logout("D");
                Assert.Equal("B8", core.Requests.Single(r => r.Request == "NEWORDER").Param.BrokerID);
            }
        }

        [Fact]
        public void OrdersSentWhileTheListenerAnswersPingsAllGetTheirReplies()
        {
            var bridge = new NorbeNorCom();
            // "E-Trade" sums to 610; the core sends a PING with every report.
            using (var core = new TradingCoreStandIn(50610, ping: true))
            {
                Connect(bridge, "E");
                // 200 orders sent one after another while PINGs arrive; the core also answers
                // PONG, so pongs and orders share the reply socket and every order must still read
                // 7.
                var orders = new System.Threading.Tasks.Task<int[]>(() =>
                    Enumerable.Range(0, 200).Select(i => bridge.SendOrder("E", "Account=AC1,Symbol=X")).ToArray());
                orders.Start();
                Assert.True(orders.Wait(TimeSpan.FromSeconds(30)));
                Assert.All(orders.Result, n => Assert.Equal(7, n));
                bridge.Logout("E");
            }
        }

        [Fact]
        public void ARefusedLoginLeavesTheSystemUnconnectedSoTheNextConnectLogsInAgain()
        {
            var bridge = new NorbeNorCom();
            // "F-Trade" sums to 611; the core refuses the login.
            using (var core = new TradingCoreStandIn(50611, login: "{\"Success\":\"FAIL\"}"))
            {
                // Connect still returns 2, but the system stays unconnected, so SendOrder gives -2
                // and the second Connect sends a second LOGIN.
                Assert.Equal(2, bridge.Connect("F"));
                Assert.Equal(-2, bridge.SendOrder("F", "Account=AC1,Symbol=X"));
                Assert.Equal(2, bridge.Connect("F"));
                Assert.Equal(2, core.Requests.Count(r => r.Request == "LOGIN"));
            }
        }
    }
}
