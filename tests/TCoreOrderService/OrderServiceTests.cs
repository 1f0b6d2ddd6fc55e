/*
 * Tests the order service that TCoreOrderServiceFactory makes, driven through the trade client it
 * holds. Every test gets the one shared, connected service from Service(). Data is fed into that
 * client with PushAccountData or PushPositionTracker, and tests wait on events set from the
 * service's callbacks. Orders are built with the service's private GenTCoreNOPFutOpt and sent with
 * the client's NewOrder2; their execution reports are then read back by report ID. Private fields
 * and methods are reached by reflection. Because the service is shared, most tests use a symbol or
 * account of their own, so other tests' reports and positions miss their filters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Client.Tests.I4Framework;
using CommonServiceLocator;
using Puzzle.Infrastructure;
using Puzzle.Infrastructure.EventPlatform.Akka;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using TCMemberLoginAPILib;
using TCoreOrderService;
using TCTradeWrapperAPILib;
using Xunit;

namespace Client.Tests.TCoreOrderService
{
    /// <summary>
    /// The order service as the workspace start makes it (the factory's default service,
    /// initialized, connected on I4_SystemReady) over the trade client stand-in, which the tests
    /// feed with an account as the server would.
    /// SendOrder's own steps (DoSendOrder's market-order prompt, NewOrder's error dialog) and the
    /// account list (FetchTradingAccount's resource lookup) name System.Windows.Application in
    /// their bodies, which Mono cannot compile: the order tests build the request with the
    /// service's GenTCoreNOPFutOpt and hand it to the client as NewOrder does.
    /// </summary>
    [Collection("I4Framework")]
    public class OrderServiceTests
    {
        /// <summary>
        /// The contract Order() uses. Tests that count reports, quantities or positions switch to a
        /// month of their own, so orders left on this one are not counted.
        /// </summary>
        private const string Future = "TC.F.TWF.FITX.202406";

        /// <summary>
        /// Gate makes the lazy creation in Service() run once, so two callers cannot both build and
        /// initialize a service.
        /// </summary>
        private static readonly object Gate = new object();
        /// <summary>
        /// service and tradeApi are set together on first use and kept for the rest of the run.
        /// tradeApi is the service's own private client, so data pushed into it reaches the
        /// service.
        /// </summary>
        private static IOrderService service;
        private static CTCTradeAPIEx tradeApi;

        /// <summary>The service, connected, with account B1-A1; made once, as the factory keeps one per name.</summary>
        private static IOrderService Service()
        {
            lock (Gate)
            {
                if (service == null)
                {
                    // The services ServiceLocator is given before the factory is called; Locator
                    // answers only for these four types.
                    var services = new Dictionary<Type, object>
                    {
                        { typeof(IGobalSetting), new GobalSetting() },
                        { typeof(ICommonLogsFactory), new CommonLogsFactory() },
                        { typeof(IEventPlatformFactory), new EventPlatformFactory() },
                        { typeof(IDedicatedEventServiceFactory), new AkkaDedicatedEventServiceFactory() },
                    };
                    ServiceLocator.SetLocatorProvider(() => new Locator(services));
                    var connected = new ManualResetEventSlim();
                    service = new TCoreOrderServiceFactory().FetchOrderService();
                    // The callback is set before Initialize so it cannot be missed, and it sets
                    // the event whatever flag it passes.
                    service.OnInitialized = ok => connected.Set();
                    service.Initialize();
                    tradeApi = (CTCTradeAPIEx)Member("_tradeApi").GetValue(service);
                    // The framework message I4_SystemReady is what the service connects on;
                    // without it, the wait below fails after ten seconds.
                    global::I4Framework.Func.SendMessage(typeof(OrderServiceTests), global::I4Framework.Define.MessageType.Framework, null, "I4_SystemReady");
                    Assert.True(connected.Wait(10000), "not connected");
                    // Hands in account B1-A1 as account data type 1, so orders built by
                    // Order("A1", …) have an account behind them.
                    tradeApi.PushAccountData(1, "", new ADIAccount { BrokerID = "B1", Account = "A1", AccountName = "Lin", AccountType = "F", OrderExchange = "TWF" });
                }
                return service;
            }
        }

        /// <summary>
        /// Returns a private instance field of the concrete service class by name, or null when no
        /// field has that name.
        /// </summary>
        private static FieldInfo Member(string name)
        {
            return typeof(global::TCoreOrderService.TCoreOrderService).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        }

        /// <summary>The request the service makes of an order and its answer from the trade client.</summary>
        private static int Send(OrderData order)
        {
            // Makes the request with an empty second argument and passes it to NewOrder2. The
            // value returned is the client's answer: 1 when it takes the order, another code
            // otherwise.
            object request = typeof(global::TCoreOrderService.TCoreOrderService)
                .GetMethod("GenTCoreNOPFutOpt", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Service(), new object[] { order, "" });
            return tradeApi.NewOrder2(9, request);
        }

        /// <summary>The ID of the report the trade client keeps for the order it took last.</summary>
        private static string LastReportID()
        {
            // Report data type 3 with an empty key fills the whole report list. The last entry is
            // taken as the order just sent, so Send and LastReportID must run back to back.
            var all = new RPTReports();
            tradeApi.GetReportData(3, "", all);
            return all.GetReportID(all.Count - 1);
        }

        private static int LeavesQty(string reportID)
        {
            // Type 0 reads a single report by its ID. LeavesQty drops to 0 once the order is
            // cancelled, and to the remainder after a reduce.
            var report = new RPTExecutionReport();
            tradeApi.GetReportData(0, reportID, report);
            return report.LeavesQty;
        }

        private static OrderData Order(string account, int qty)
        {
            // A limit IOC sell of the given quantity at 17250.5 under broker B1; the account is
            // the caller's, so a test can pick one the client does not know.
            return new OrderData
            {
                OrderAction = OrderAction.NewOrder,
                BrokerId = "B1",
                AccountId = account,
                Exchange = "TWF",
                Symbol = Future,
                BSType = BSType.Sell,
                OrderType = OrderType.LIMIT,
                TimeInForce = TimeInForce.IOC,
                DisplayPrice = "17250.5",
                OrderQty = qty,
            };
        }

        [Fact]
        public void AnOrderReachesTheTradeClientAsGivenAndItsReportComesBackToTheSubscriber()
        {
            using (new FrameworkTestFolder())
            {
                IOrderService orders = Service();
                var reported = new ManualResetEventSlim();
                ExecutionReport got = null;
                orders.OnExecutionReport = (report, txid, isLast) => { got = report; reported.Set(); };

                var order = Order("A1", 3);
                // TouchPrice and SlicedType go into the request by name; the report is expected to
                // echo them back.
                order.TouchPrice = "17200";
                order.SlicedType = 1;
                Assert.Equal(1, Send(order));

                Assert.True(reported.Wait(10000), "no report");
                var sent = new RPTExecutionReport();
                Assert.Equal(1, tradeApi.GetReportData(0, got.ReportID, sent));
                Assert.Equal(2, sent.Side);
                // Prices travel scaled by 10^10: 17250.5 × 10^10 = 172505000000000. The client
                // reports this sell as side 2 and IOC as time in force 1.
                Assert.Equal(172505000000000L, sent.Price);
                Assert.Equal(3, sent.OrderQty);
                Assert.Equal((int)OrderType.LIMIT, sent.OrderType);
                Assert.Equal(1, sent.TimeInForce);
                Assert.Equal(Future, got.Symbol);
                Assert.Equal(BSType.Sell, got.BSType);
                Assert.Equal(3, got.LeavesQty);
                // The report comes before any fill, so the order is pending with all 3 left.
                Assert.Equal(OrderState.Pending, got.OrderState);
                // The fields the report reads by name come back as the order gave them.
                Assert.Equal(172000000000000L, got.TouchPrice);
                // SlicedType goes in as the number 1 and comes back as the text "1".
                Assert.Equal("1", got.SlicedType);
            }
        }

        [Fact]
        public void AnOrderForAnUnknownAccountOrOfNoQuantityIsRefusedAndNothingIsReported()
        {
            using (new FrameworkTestFolder())
            {
                IOrderService orders = Service();
                var reports = new List<ExecutionReport>();
                // Reports arrive on another thread, so the list is locked on both sides.
                orders.OnExecutionReport = (report, txid, isLast) => { lock (reports) reports.Add(report); };

                // NewOrder takes 1 as sent; any other answer is logged and shown as the text of
                // its code (Util.GetNewOrderErrorMsg), and no report follows.
                Assert.Equal(-13, Send(Order("Z9", 3)));
                // A zero quantity is answered with another code; neither order reaches a report.
                Assert.Equal(-24, Send(Order("A1", 0)));

                // There is no event to wait on for a report that should never come, so the test
                // sleeps half a second and then checks that none arrived.
                Thread.Sleep(500);
                lock (reports) Assert.Empty(reports);
            }
        }

        [Fact]
        public void WorkingQuantitiesFireUnderAccountAndSymbolAndTheSymbolsTotalUnderNoAccount()
        {
            using (new FrameworkTestFolder())
            {
                IOrderService orders = Service();
                const string symbol = "TC.F.TWF.FITX.202409";
                // Each firing is kept as one joined key, so the check below ignores order and
                // repeats.
                var fired = new HashSet<string>();
                // As 023, 029, 038 and 044 take them: (account, exchange, symbol, side, quantity).
                orders.OnWorgingOrderQty = (account, exchange, sym, side, qty) => { lock (fired) fired.Add($"{account}|{sym}|{side}|{qty}"); };
                var order = Order("A1", 3);
                order.Symbol = symbol;

                Assert.Equal(1, Send(order));

                // One firing is expected under B1-A1 and one under an empty account for the
                // symbol's total, each with side value 1 and quantity 3.
                var expected = new HashSet<string> { "B1-A1|" + symbol + "|1|3", "|" + symbol + "|1|3" };
                var watch = Stopwatch.StartNew();
                // Polls every 20 ms for up to ten seconds until both keys are in. Subset then
                // passes even if other firings came as well.
                while (watch.ElapsedMilliseconds < 10000 && !expected.All(e => { lock (fired) return fired.Contains(e); }))
                    Thread.Sleep(20);
                lock (fired) Assert.Subset(fired, expected);
            }
        }

        [Fact]
        public void CancelLastCancelsTheNewestWorkingOrderOfTheSymbolAndCancelAllTheRest()
        {
            using (new FrameworkTestFolder())
            {
                IOrderService orders = Service();
                const string symbol = "TC.F.TWF.FITX.202412";
                var ids = new List<string>();
                // Quantities 1, 2 and 3 go on the test's own symbol and 4 goes on Future. Each
                // order is known by its quantity, and the last one must survive both cancels.
                foreach (int qty in new[] { 1, 2, 3, 4 })
                {
                    var order = Order("A1", qty);
                    order.Symbol = qty < 4 ? symbol : Future;
                    Assert.Equal(1, Send(order));
                    ids.Add(LastReportID());
                }

                // As 022's Cancel Last and Cancel All send them for the ticket's account and symbol.
                orders.CancelLastOne("B1", "A1", symbol);
                // LeavesQty is read right after the call, so the cancel must be applied by the
                // time it returns. Only the newest order on the symbol, quantity 3, is cancelled;
                // the Future order keeps 4.
                Assert.Equal(new[] { 1, 2, 0, 4 }, ids.Select(LeavesQty));

                orders.CancelAllOrders("B1", "A1", symbol);
                // Cancel All takes the other two on the symbol and still leaves the Future order.
                Assert.Equal(new[] { 0, 0, 0, 4 }, ids.Select(LeavesQty));
            }
        }

        [Fact]
        public void AReduceFromTheChangeOrderWindowLeavesTheRestOfTheOrderWorking()
        {
            using (new FrameworkTestFolder())
            {
                IOrderService orders = Service();
                var order = Order("A1", 5);
                order.Symbol = "TC.F.TWF.FITX.202503";
                Assert.Equal(1, Send(order));
                string id = LastReportID();
                var replaced = new ManualResetEventSlim();
                ExecutionReport got = null;
                orders.OnExecutionReport = (report, txid, isLast) =>
                {
                    // Only a report for this order whose LeavesQty has moved off 5 counts, which
                    // skips the report of the order's own entry.
                    if (report.ReportID == id && report.LeavesQty != 5) { got = report; replaced.Set(); }
                };

                // As 035's change-order window takes 2 off an order with 5 left.
                orders.SendOrder(new OrderData { UserKey3 = "FlashOrderBoxView", OrderAction = OrderAction.ReplacePriceAndQty, ReportID = id, OrderQty = 2 });

                // 5 − 2 = 3 left, with the order still working rather than cancelled.
                Assert.True(replaced.Wait(10000), "no replace report");
                Assert.Equal(3, got.LeavesQty);
            }
        }

        [Fact]
        public void AMarginQueryIsAnsweredWithTheMarginTheServerSendsBack()
        {
            using (new FrameworkTestFolder())
            {
                IOrderService orders = Service();
                var answered = new ManualResetEventSlim();
                BalanceMargin got = null;

                // As 018 loads an account's funds; the server answers with account data type 5.
                orders.QueryMargin("B1", "A1", "", margin => { got = margin; answered.Set(); });
                // The push comes after the query, so the query is waiting when it arrives.
                // TotalEquity is scaled by 10^6: 1250000000 is shown as "1250".
                tradeApi.PushAccountData(5, "B1-A1", new ADIMargin { BrokerID = "B1", Account = "A1", TransactDate = 20240603, TransactTime = 93000, TotalEquity = 1250000000 });

                Assert.True(answered.Wait(10000), "no answer");
                Assert.Equal("1250", got.TotalEquity);
            }
        }

        [Fact]
        public void AMarginAskedForAgainIsAnsweredWithTheMarginTheServerHolds()
        {
            using (new FrameworkTestFolder())
            {
                IOrderService orders = Service();
                var first = new ManualResetEventSlim();
                // A8 is used by this test alone, so the first push is the only margin the client
                // holds for it.
                orders.QueryMargin("B1", "A8", "", margin => first.Set());
                tradeApi.PushAccountData(5, "B1-A8", new ADIMargin { BrokerID = "B1", Account = "A8", TransactDate = 20240603, TransactTime = 93000, TotalEquity = 980000000 });
                Assert.True(first.Wait(10000), "no first answer");

                // As 018 loads the account's funds again: the server sends the margin it holds.
                var answered = new ManualResetEventSlim();
                BalanceMargin got = null;
                // No push follows this second query; its answer must come from the margin held
                // since the first push.
                orders.QueryMargin("B1", "A8", "", margin => { got = margin; answered.Set(); });

                Assert.True(answered.Wait(10000), "no answer");
                // 980000000 scaled down by 10^6.
                Assert.Equal("980", got.TotalEquity);
            }
        }

        [Fact]
        public void TwoMarginQueriesForOneAccountBeforeTheAnswerAreBothAnswered()
        {
            using (new FrameworkTestFolder())
            {
                IOrderService orders = Service();
                var first = new ManualResetEventSlim();
                var second = new ManualResetEventSlim();

                // As two of 018's funds views load the same account's funds before the server answers.
                orders.QueryMargin("B1", "A5", "", margin => first.Set());
                // A5 belongs to this test alone. Both queries are waiting when the one push
                // arrives, and the test fails if either callback is dropped.
                orders.QueryMargin("B1", "A5", "", margin => second.Set());
                tradeApi.PushAccountData(5, "B1-A5", new ADIMargin { BrokerID = "B1", Account = "A5", TransactDate = 20240603, TransactTime = 93000, TotalEquity = 500000000 });

                Assert.True(first.Wait(10000), "no first answer");
                Assert.True(second.Wait(10000), "no second answer");
            }
        }

        [Fact]
        public void AClosePercentForAnAccountWithNoPositionsLeavesThePositionsOpenToWriters()
        {
            using (new FrameworkTestFolder())
            {
                IOrderService orders = Service();
                // The service's private lock over its positions, read so that a writer can be
                // tried on it afterwards.
                var positionLock = (ReaderWriterLock)Member("_PositionLock").GetValue(orders);

                // As 003's close-by-percent window asks for an account that holds nothing in the market.
                try { orders.QtyOfCloseNetPositionByPercent("B1", "A6", Future, 0.5m); }
                catch (KeyNotFoundException) { }

                // A writer lock taken on another thread with no timeout can only finish if the
                // close-percent call released every lock it took, including when it threw for the
                // unknown account.
                var writer = Task.Run(() => { positionLock.AcquireWriterLock(-1); positionLock.ReleaseWriterLock(); });
                // Five seconds bound the wait, so a held lock fails the test instead of hanging
                // it.
                Assert.True(writer.Wait(5000), "a later position update waits for ever");
            }
        }

        [Fact]
        public void AnAccountsOrderTypesAreTheOnesTheServerHandedInWithIt()
        {
            using (new FrameworkTestFolder())
            {
                // The same shared instance, cast to the account interface the service also
                // implements.
                var accounts = (IAccountService)Service();
                var account = new ADIAccount { BrokerID = "B1", Account = "A7", AccountName = "Wu", AccountType = "F", OrderExchange = "TWF" };
                // The order types travel as string items of the account, keyed OrderTypeMatrix and
                // SyntheticOrderTypeMatrix.
                account.StringItems["OrderTypeMatrix"] = "LIMIT:ROD,IOC;MARKET:IOC";
                account.StringItems["SyntheticOrderTypeMatrix"] = "STOP:ROD";
                tradeApi.PushAccountData(1, "", account);

                // What the order ticket (022), the strategy order (037) and the price ladder (035) read
                // their order types and times in force from; an account handed in without any has none.
                Assert.Equal("LIMIT:ROD,IOC;MARKET:IOC", accounts.GetTimeInForce("B1", "A7", Future));
                // The extra argument 1 reads the synthetic matrix instead of the plain one.
                Assert.Equal("STOP:ROD", accounts.GetTimeInForce("B1", "A7", Future, 1));
                // A1 was pushed without these items, so it reads as empty text rather than null.
                Assert.Equal("", accounts.GetTimeInForce("B1", "A1", Future));
            }
        }

        [Fact]
        public void ASecondRecordOfAStoredPositionChangesItsQuantity()
        {
            using (new FrameworkTestFolder())
            {
                IOrderService orders = Service();
                const string symbol = "TC.F.TWF.FITX.202506";
                // Released once per push, when the last record for the symbol arrives, so each
                // turn of the loop waits for its own push.
                var batches = new SemaphoreSlim(0);
                Position got = null;
                orders.OnGrpAcctPosition = (position, txid, isLast) =>
                {
                    if (position.Symbol == symbol) { got = position; if (isLast) batches.Release(); }
                };

                // The server's exchange totals (account data type 33), which OnGrpAcctPositionUpdate
                // reads; the open detail and summary (6, 7) go through OnPositionUpdate, whose side
                // labels name System.Windows.Application, which Mono cannot load.
                foreach (int qty in new[] { 5, 8 })
                {
                    // The same account and symbol are pushed twice; the stored quantity must go
                    // from 5 to 8.
                    tradeApi.PushAccountData(33, "B1-A1", new ADIPosition { BrokerID = "B1", Account = "A1", Exchange = "TWF", Symbol = symbol, SecurityType = "F", Quantity = qty });
                    Assert.True(batches.Wait(10000), "no position");
                }

                Assert.Equal(8, got.Quantity);
            }
        }

        [Fact]
        public void ClearingAnAccountsPositionsLeavesThoseOfAnAccountWhoseIdItBegins()
        {
            using (new FrameworkTestFolder())
            {
                IOrderService orders = Service();
                const string symbol = "TC.F.TWF.FITX.202507";
                var stored = new ManualResetEventSlim();
                orders.OnGrpAcctPosition = (position, txid, isLast) => { if (position.Symbol == symbol) stored.Set(); };
                // The position is pushed for account A12, whose ID begins with A1.
                tradeApi.PushAccountData(33, "B1-A12", new ADIPosition { BrokerID = "B1", Account = "A12", Exchange = "TWF", Symbol = symbol, SecurityType = "F", Quantity = 4 });
                Assert.True(stored.Wait(10000), "no position");
                // Both maps are keyed "(exchange)broker-account". A12 is given an empty entry in
                // the single-account map by hand, so the non-group pass has an entry it must
                // leave.
                var positions = (Dictionary<string, Dictionary<string, Position>>)Member("_positions").GetValue(orders);
                var groupPositions = (Dictionary<string, Dictionary<string, Position>>)Member("_grpacctpositions").GetValue(orders);
                positions["(TWF)B1-A12"] = new Dictionary<string, Position>();

                // As a new account list resets the positions of account A1 (group and single).
                Type command = typeof(global::TCoreOrderService.TCoreOrderService).Assembly.GetType("TCoreOrderService.RemoveAccountPositionsCommand");
                MethodInfo remove = typeof(global::TCoreOrderService.TCoreOrderService).GetMethod("RemovePositions", BindingFlags.Instance | BindingFlags.NonPublic);
                // Clears once as a group account and once as a single account, because the asserts
                // check both maps.
                foreach (bool group in new[] { true, false })
                {
                    object clear = Activator.CreateInstance(command, true);
                    command.GetProperty("BrokerID").SetValue(clear, "B1");
                    command.GetProperty("AccountID").SetValue(clear, "A1");
                    command.GetProperty("Exchange").SetValue(clear, "TWF");
                    command.GetProperty("IsGroupAccount").SetValue(clear, group);
                    remove.Invoke(orders, new[] { clear });
                }

                // The clear must match whole account keys, since "(TWF)B1-A12" begins with
                // "(TWF)B1-A1".
                Assert.True(groupPositions.ContainsKey("(TWF)B1-A12"), "A12's group positions were cleared");
                Assert.True(positions.ContainsKey("(TWF)B1-A12"), "A12's positions were cleared");
            }
        }

        [Fact]
        public void APositionTrackersMonthSumsReachTheMonthGreeksChannelPerAccountAndUnderlying()
        {
            using (new FrameworkTestFolder())
            {
                IOrderService orders = Service();
                // The event platform factory from the service's private field, so the test
                // subscribes to the same channel the service publishes on.
                var factory = (IEventPlatformFactory)Member("_eventPlatformFactory").GetValue(orders);
                var published = new ManualResetEventSlim();
                Tuple<string, string, UnderlyingSumPosGreeks> got = null;
                // A payload of any other type leaves got null, and the asserts then fail.
                Action<object> onSum = o => { got = o as Tuple<string, string, UnderlyingSumPosGreeks>; published.Set(); };
                factory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.SummaryPositionGreeksUpdate).Subscribe(onSum);

                // The server's tracker: an "account:underlying" item with a month and a total,
                // each value scaled by 10^10, as 033 and 004 read them ("underlying-month"); the
                // service reads it when the trade client tells of it (OnPositionTracker).
                var tracker = new adiPositionTracker();
                tracker.Values["B1-A1:TC.F.TWF.FITX"] = new Dictionary<string, long>
                {
                    { "TC.F.TWF.FITX-202406.$Delta", 25000000000000 },
                    { "TC.F.TWF.FITX-Total.$Delta", 30000000000000 },
                };
                tradeApi.PushPositionTracker(tracker);

                Assert.True(published.Wait(10000), "nothing published");
                Assert.Equal("B1-A1", got.Item1);
                Assert.Equal("TC.F.TWF.FITX", got.Item2);
                // 25000000000000 / 10^10 = 2500 for the month and 30000000000000 / 10^10 = 3000
                // for the total; the item key "account:underlying" gives the first two tuple
                // parts.
                Assert.Equal(2500m, got.Item3.dctSummmary["TC.F.TWF.FITX-202406"].D_Delta);
                Assert.Equal(3000m, got.Item3.dctSummmary["TC.F.TWF.FITX-Total"].D_Delta);
                // Unsubscribed with the same delegate, so later trackers do not reach this test's
                // handler.
                factory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.SummaryPositionGreeksUpdate).Unsubscribe(onSum);
            }
        }

        [Fact]
        public void PortfoliosReadBackFromTheIniFileTheyWereSavedTo()
        {
            using (var folder = new FrameworkTestFolder())
            {
                IOrderService orders = Service();
                // Ends in a separator because the file name is appended to it directly.
                string saved = folder.Root + Path.DirectorySeparatorChar;
                global::I4Framework.Prop.AppManagerPath = saved;
                try
                {
                    // As the launcher's investment-group window saves a group and tells of it.
                    string file = saved + "InvestGroupSetting.ini";
                    global::TCoreAPI.Util.WriteString("ALL", "Name", "ALL", file);
                    global::TCoreAPI.Util.WriteString("g1", "Name", "Hedge", file);
                    global::TCoreAPI.Util.WriteString("g1", "Description", "index hedge", file);
                    // Accounts and products are lists that end with ";". B1-Z9 is not an account
                    // the service holds, and the assert below expects it dropped, leaving A1.
                    global::TCoreAPI.Util.WriteString("g1", "Account", "B1-A1;B1-Z9;", file);
                    global::TCoreAPI.Util.WriteString("g1", "ProductSymbol", "TC.F.TWF.FITX.HOT;TC.O.TWF.TXO;", file);
                    var updated = new ManualResetEventSlim();
                    orders.OnPortfolioUpdate = list => updated.Set();
                    object none = null;
                    // Publishing InvestGroupSettingChange from a new trade client makes the
                    // service read the file again; OnPortfolioUpdate tells when it has.
                    new CTCTradeAPIEx().TopicPublish("InvestGroupSettingChange", 0, "", ref none);
                    Assert.True(updated.Wait(10000), "no portfolio update");

                    List<Portfolio> portfolios = null;
                    // portfolios is read right after the call, so the callback must run before
                    // QueryPortfolio returns.
                    orders.QueryPortfolio("t1", list => portfolios = list);

                    Assert.Equal(new[] { Portfolio.ALLSection, "g1" }, portfolios.Select(p => p.Section));
                    Portfolio group = portfolios[1];
                    Assert.Equal("index hedge", group.Description);
                    Assert.Equal(new[] { "A1" }, group.Accounts.Select(a => a.AccountId));
                    Assert.Equal(new[] { "TC.F.TWF.FITX.HOT", "TC.O.TWF.TXO" }, group.Products);
                }
                finally
                {
                    // AppManagerPath is global, so it is cleared even when an assert fails.
                    global::I4Framework.Prop.AppManagerPath = null;
                }
            }
        }

        [Fact]
        public void AFractionalSymbolReadAsADecimalFirstIsStillShownAsAFraction()
        {
            const string bond = "TC.F.CBOT.ZB.202609";
            var fields = new Dictionary<string, string>();
            // Every instrument key is first set to empty text; only the tick size and denominator
            // are then given values.
            foreach (string key in global::TCoreAPI.Util.InstrumentKeys) fields[key] = "";
            fields["TickSize"] = "0.03125";
            fields["Denominator"] = "32";
            global::TCoreAPI.Util.SetInstrumentFields(bond, fields);
            var orders = (global::TCoreOrderService.TCoreOrderService)Service();

            // 985000000000 / 10^10 = 98.5, and the half is 0.5 × 32 = 16 thirty-seconds, so the
            // display reads 98 16/32.
            Assert.Equal(98.5m, orders.TCoreConvertToDecimal(bond, 985000000000L));
            Assert.Equal("98 16/32", orders.TCoreConvertToDisplay(bond, 985000000000L, -1));
        }

        [Fact]
        public void TheLaunchersMarginSettingOnTheMemberClientReachesTheServiceOnTheTradeClient()
        {
            IOrderService orders = Service();
            var setting = (IGobalSetting)Member("_gobalSetting").GetValue(orders);
            var heard = new ManualResetEventSlim();
            PropertyChangedEventHandler onChange = (s, e) => { if (e.PropertyName == nameof(IGobalSetting.MarginIsIntegerType)) heard.Set(); };
            // A new temporary folder is given to the topic bus through TCORE_TOPIC_FOLDER.
            string folder = Path.Combine(Path.GetTempPath(), "topics-" + Guid.NewGuid().ToString("N"));
            // The handler is attached before connecting, so a change raised during the connect is
            // also heard.
            setting.PropertyChanged += onChange;
            Environment.SetEnvironmentVariable("TCORE_TOPIC_FOLDER", folder);
            try
            {
                // The service subscribes its topics each time the trade client connects; from a worker,
                // which has no dispatcher, the bus raises them on its own thread.
                Task.Run(() => tradeApi.Connect(".", "", "", 0)).Wait();
                // As the launcher's general settings tell the apps that margins show as whole numbers.
                object response = "";
                // Published with the value "1" from a separate member login client; the service
                // hears it only through the topics it subscribed on connect.
                new MemberLoginAPI().TopicPublish("App_MarginIsInteger", 0, "1", ref response);

                Assert.True(heard.Wait(5000), "the service never heard the launcher's setting");
            }
            finally
            {
                // The variable is unset, the handler removed and the folder deleted even when the
                // wait fails.
                Environment.SetEnvironmentVariable("TCORE_TOPIC_FOLDER", null);
                setting.PropertyChanged -= onChange;
                Directory.Delete(folder, true);
            }
        }
    }

    /// <summary>ServiceLocator.Current over a fixed set of services.</summary>
    internal sealed class Locator : ServiceLocatorImplBase
    {
        /// <summary>
        /// The map from service type to instance that every lookup reads from.
        /// </summary>
        private readonly Dictionary<Type, object> services;

        public Locator(Dictionary<Type, object> services)
        {
            this.services = services;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            // The key is ignored; a type not in the map throws KeyNotFoundException from the
            // dictionary indexer.
            return services[serviceType];
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            // Gives exactly one instance for a type, the same one DoGetInstance returns.
            return new[] { services[serviceType] };
        }
    }
}
