/*
 * Checks that the order-setting line a sent leg leaves in the strategy history file comes back
 * through TCoreOrderService's strategy report reply with the same order type and time in force.
 * The service's static history-file path is pointed into a test folder, and a service locator with
 * a setting object and logging and event factories is set before the service is built. The
 * non-public ReplyStrategyReport is then invoked by reflection, with reports collected through
 * OnQueryStrategyReport. Each order type gets its own freshly named section and must produce
 * exactly one report. The finally block puts the static path back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Client.Tests.I4Framework;
using Client.Tests.TCoreOrderService;
using CommonServiceLocator;
using Puzzle.Infrastructure;
using Puzzle.Infrastructure.EventPlatform.Akka;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using TCoreOrderService;
using Xunit;

namespace Client.Tests.StrategyMonitor
{
    // 012's monitor (and 037's order) write each sent leg's OrderSetting into
    // OrderStrategyHistory.ini from their view models, which hold WPF legs and views and cannot run
    // here; the test writes the line as they do ("<OrderType>,<position effect tag>,<time-in-force
    // tag>") and reads it back through 030's strategy report query, which the monitor's rows take
    // their price type and validity from.
    [Collection("I4Framework")]
    public class OrderSettingTests
    {
        [Fact]
        public void TheOrderSettingASentLegLeavesComesBackFromTheOrderServiceAsTheSameOrderAndValidity()
        {
            // The path is static and shared, so it is saved here and restored in finally.
            string historyFile = global::TCoreOrderService.TCoreOrderService.OrderStrategyHistoryFile;
            using (var folder = new FrameworkTestFolder())
            {
                try
                {
                    ServiceLocator.SetLocatorProvider(() => new Locator(new Dictionary<Type, object>
                    {
                        { typeof(IGobalSetting), new GobalSetting() },
                        { typeof(ICommonLogsFactory), new CommonLogsFactory() },
                        { typeof(IEventPlatformFactory), new EventPlatformFactory() },
                        { typeof(IDedicatedEventServiceFactory), new AkkaDedicatedEventServiceFactory() },
                    }));
                    global::TCoreOrderService.TCoreOrderService.OrderStrategyHistoryFile = Path.Combine(folder.Root, "OrderStrategyHistory.ini");
                    var service = new global::TCoreOrderService.TCoreOrderService();
                    var reports = new List<StrategyReport>();
                    service.OnQueryStrategyReport = (report, txid, isLast) => reports.Add(report);
                    // The reply method is non-public, so it is reached by reflection. If the
                    // method name changes, GetMethod returns null and the Invoke below throws.
                    MethodInfo reply = typeof(global::TCoreOrderService.TCoreOrderService).GetMethod("ReplyStrategyReport", BindingFlags.Instance | BindingFlags.NonPublic);

                    foreach (OrderType sent in new[] { OrderType.HIT, OrderType.JOIN, OrderType.MARKET })
                    {
                        // A new strategy id for each pass gives each order type its own section in
                        // the same file. The section name joins it with "_O1", matching the
                        // request's StrategyGuid and OrderGuid "O1".
                        string strategy = Guid.NewGuid().ToString("N");
                        string section = strategy + "_O1";
                        string symbol = "TC.F.CFFEX.IF.202406";
                        global::TCoreAPI.Util.WriteString(section, "Name", "Spread", global::TCoreOrderService.TCoreOrderService.OrderStrategyHistoryFile);
                        global::TCoreAPI.Util.WriteString(section, "SendTime", "2024/06/03 09:30:00", global::TCoreOrderService.TCoreOrderService.OrderStrategyHistoryFile);
                        // The key is "OrderSetting_" plus the leg's symbol. The value starts with
                        // the enum name of the sent type, then the tag 4, then the numeric IOC
                        // value.
                        global::TCoreAPI.Util.WriteString(section, "OrderSetting_" + symbol, sent + ",4," + (int)TimeInForce.IOC, global::TCoreOrderService.TCoreOrderService.OrderStrategyHistoryFile);
                        // The leg's fill line, as the order service keeps it from the reports.
                        global::TCoreAPI.Util.WriteString(section, symbol, "3,0,3,0", global::TCoreOrderService.TCoreOrderService.OrderStrategyHistoryFile);
                        // The list is cleared so that Assert.Single sees only this pass's report.
                        reports.Clear();

                        reply.Invoke(service, new object[] { new ReportRequest { StrategyGuid = strategy, OrderGuid = "O1", TxID = "tx" } });

                        StrategyReport got = Assert.Single(reports);
                        Assert.Equal(symbol, got.Symbol);
                        Assert.Equal(sent, got.OrderType);
                        Assert.Equal((int)TimeInForce.IOC, got.TimeInForce);
                    }
                }
                finally
                {
                    global::TCoreOrderService.TCoreOrderService.OrderStrategyHistoryFile = historyFile;
                }
            }
        }
    }
}
