/*
 * Turns trade API report callbacks into work-set events for the order service. Execution, filled
 * and extended reports are fetched or parsed from _tradeApi, converted, and fed to _orderWorkSet;
 * each handler returns early when _orderWorkSet is null and does nothing further when _tradeApi is
 * null. Execution reports also maintain _dctLeavesQty, a lock-guarded map from a
 * broker-account-exchange-symbol-side key to order ID and leaves quantity, and wake
 * leavesqtyWorker when a quantity changes. Strategy reports are merged per strategy and symbol
 * into dict_strategy_report, written as a comma-separated line to OrderStrategyHistoryFile, and
 * fed as one aggregate. A report reset clears state and replays every report through
 * RecoveringReport.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TCTradeWrapperAPILib;
using TCoreAPI;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// 恢復報告
        /// </summary>
        protected void RecoveringReport()
        {
            // Cleared first so that, after the loop, lastFillReport can only hold a fill set
            // during this recovery pass and not one left from an earlier pass.
            lastFillReport = null;
            _logManager.Info(string.Format("[{0}] TCoreOrderService RecoveringReport Start", _shortID));

            // Without a work set there is nowhere to feed recovered reports, so recovery stops
            // before touching the trade API or the leaves map.
            if (_orderWorkSet == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService RecoveringReport fail, _orderWorkSet is null", _shortID));
                return;
            }
            if (_tradeApi != null)
            {
                RPTReports reports = new RPTReports();

                // Called with mode 3 and an empty ID to fill the reports collection, whose report
                // IDs are then read by index; each ID is fetched again below with mode 0.
                _tradeApi.GetReportData(3, "", reports);
                _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.GetReportData recovering reports.Count[{1}]", _shortID, reports.Count));
                string currentReportID = string.Empty;
                if (reports.Count > 0)
                {
                    currentReportID = reports.GetReportID(reports.Count - 1);
                }
                // Remembers report IDs already passed to RecoveringFilledReport, so a report ID
                // that appears twice in the list triggers the filled recovery only once.
                var CheckHash = new Dictionary<string, string>();
                for (int i = 0; i < reports.Count; i++)
                {
                    string reportID = reports.GetReportID(i);
                    RPTExecutionReport tcoreReport = new RPTExecutionReport();
                    // A return of 1 means the report data was filled; any other result skips the
                    // report entirely, including its strategy handling.
                    if (_tradeApi.GetReportData(0, reportID, tcoreReport) == 1)
                    {
                        bool isLast = false;
                        // Only the final index is marked last; for example, with 5 reports only i
                        // = 4 gets IsLast = true, which lets consumers tell when the replay ends.
                        if (i == (reports.Count - 1))
                        {
                            isLast = true;
                        }
                        var execution = FetchExecutionReport(tcoreReport);
                        var strategy = FetchStrategyReport(tcoreReport);

                        if (execution != null)
                        {
                            execution.IsLast = isLast;
                            if (!Utility.IsNullOrEmpty(execution.OrderID))
                            {
                                // Groups orders by broker, account, exchange, symbol and side; for
                                // BrokerID "B", Account "A", Exchange "X", Symbol "S" and a Buy
                                // side the key is "B-A:X-S-Buy".
                                string strBroker = string.Format("{0}-{1}:{2}-{3}-{4}", execution.BrokerID, execution.Account, execution.Exchange, execution.Symbol, execution.BSType);
                                Dictionary<string, int> dctOrderLeaves = null;


                                // The lock is needed because TradeAPI_OnExecutionReport updates
                                // the same map; during recovery the value is overwritten without
                                // comparison, so a later report for the same order ID wins.
                                lock (_dctLeavesQty)
                                {
                                    if (_dctLeavesQty.ContainsKey(strBroker))
                                    {
                                        dctOrderLeaves = _dctLeavesQty[strBroker];
                                    }
                                    else
                                    {
                                        dctOrderLeaves = new Dictionary<string, int>();
                                        _dctLeavesQty[strBroker] = dctOrderLeaves;

                                    }
                                    dctOrderLeaves[execution.OrderID] = execution.LeavesQty;
                                }
                            }
                            _logManager.Info(string.Format("[{0}] TCoreOrderService RecoveringReport _tradeApi.GetReportData [{1}][{3}] recovering execution[{2}] time={4}", _shortID, i, reportID, execution.ToChannelKey(), execution.TransactTime));
                            // Marks the execution as replayed, so consumers can tell it apart from
                            // live reports, which TradeAPI_OnExecutionReport tags with
                            // GroupOrderType.API instead.
                            execution.IsRecoveredReport = true;
                            ExecutionReportWorkSetDataContext eventAggregatorContext = new ExecutionReportWorkSetDataContext()
                            {
                                Key = execution.ToChannelKey(),
                                Value = execution
                            };
                            _orderWorkSet.Feed(eventAggregatorContext);
                            if (!CheckHash.ContainsKey(reportID))
                            {
                                CheckHash.Add(reportID, reportID);
                                this.RecoveringFilledReport(tcoreReport, false, true);
                            }
                        }
                        else
                        {
                            _logManager.Info(string.Format("[{0}] TCoreOrderService RecoveringReport[{1}] Execution Report Error", _shortID, reportID));
                        }
                        // Runs whether or not the execution conversion succeeded, because the
                        // strategy report is converted separately from the same raw report.
                        this.HandelStrategyReport(strategy);
                    }
                }
                // Set only if something during the loop assigned a fill; that single fill is
                // re-fed with IsLast = true to mark the end of the filled replay.
                if (lastFillReport != null)
                {
                    lastFillReport.IsLast = true;
                    FilledReportWorkSetDataContext eventAggregatorContext = new FilledReportWorkSetDataContext()
                    {
                        Key = lastFillReport.ToChannelKey(),
                        Value = lastFillReport
                    };
                    _orderWorkSet.Feed(eventAggregatorContext);
                }
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService RecoveringReport End", _shortID));
        }

        /// <summary>
        /// 報告
        /// </summary>
        /// <param name="reportId"></param>

        public void TradeAPI_OnExecutionReport(string reportId)
        {

            // Handles one live execution report: fetches it by ID, updates the leaves quantity
            // map, feeds the converted execution and strategy reports, and resumes leavesqtyWorker
            // only when a leaves quantity was added or changed.
            _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnExecutionReport[{1}] Start", _shortID, reportId));

            if (_orderWorkSet == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService TradeAPI_OnExecutionReport[{1}] fail, _orderWorkSet is null", _shortID, reportId));
                return;
            }
            if (_tradeApi != null)
            {
                RPTExecutionReport tcoreReport = new RPTExecutionReport();
                // Stays false unless the leaves map gains a new order or an existing order's
                // leaves quantity differs, so repeated reports with the same quantity do not wake
                // the worker.
                bool isQtyValid = false;
                if (_tradeApi.GetReportData(0, reportId, tcoreReport) == 1)
                {
                    _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.GetReportData update execution[{1}]", _shortID, tcoreReport.ReportID));
                    var execution = FetchExecutionReport(tcoreReport);
                    var strategyReport = FetchStrategyReport(tcoreReport);
                    // The leaves quantity step runs only when FetchExecutionReport returned a
                    // report.
                    if (execution != null && !Utility.IsNullOrEmpty(execution.OrderID))
                    {

                        string strBroker = string.Format("{0}-{1}:{2}-{3}-{4}", execution.BrokerID, execution.Account, execution.Exchange, execution.Symbol, execution.BSType);
                        Dictionary<string, int> dctOrderLeaves = null;


                        lock (_dctLeavesQty)
                        {
                            if (_dctLeavesQty.ContainsKey(strBroker))
                            {
                                dctOrderLeaves = _dctLeavesQty[strBroker];
                            }
                            else
                            {
                                dctOrderLeaves = new Dictionary<string, int>();
                                _dctLeavesQty[strBroker] = dctOrderLeaves;

                            }

                            // Only a change counts; for example, a stored 5 and a new 3 updates
                            // the entry and sets the flag, while a stored 5 and a new 5 leaves
                            // both untouched.
                            if (dctOrderLeaves.ContainsKey(execution.OrderID))
                            {
                                if (dctOrderLeaves[execution.OrderID] != execution.LeavesQty)
                                {
                                    dctOrderLeaves[execution.OrderID] = execution.LeavesQty;
                                    isQtyValid = true;
                                }

                            }
                            else
                            {
                                dctOrderLeaves[execution.OrderID] = execution.LeavesQty;
                                isQtyValid = true;
                            }
                        }


                    }

                    if (execution != null)
                    {
                        // Live executions are tagged as API orders; recovered ones are marked with
                        // IsRecoveredReport instead.
                        execution.GroupOrderType = GroupOrderType.API;
                        ExecutionReportWorkSetDataContext eventAggregatorContext = new ExecutionReportWorkSetDataContext()
                        {
                            Key = execution.ToChannelKey(),
                            Value = execution
                        };
                        _orderWorkSet.Feed(eventAggregatorContext);
                    }
                    // Called even when the execution conversion returned null;
                    // HandelStrategyReport ignores a null strategy report.
                    this.HandelStrategyReport(strategyReport);
                }
                // Checked outside the fetch block, so it stays false and the worker is not resumed
                // when GetReportData does not return 1.
                if (isQtyValid)
                {
                    leavesqtyWorker.Resume();
                }
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnExecutionReport[{1}] End", _shortID, reportId));
        }

        /// <summary>
        /// Replaces a symbol whose fifth dot-separated part is HOT or HOT2 with the instrument
        /// returned by GetSingleInstrumentInfo under "HotMonth" or "HotMonth2"; any other symbol is
        /// returned unchanged.
        /// </summary>
        private string ConvertFromHOT(string strSymbol)
        {
            var NewSymbol = strSymbol;
            var TradingCore_Symbol = strSymbol.Split('.');
            // Needs at least five parts; "A.B.C.D.HOT" qualifies with part 4 equal to "HOT", while
            // "A.B.C.D" is returned as is.
            if (TradingCore_Symbol.Length > 4)
            {
                if (TradingCore_Symbol[4] == "HOT")
                {
                    NewSymbol = TCoreAPI.Util.GetSingleInstrumentInfo("HotMonth", strSymbol);
                }
                else if (TradingCore_Symbol[4] == "HOT2")
                {
                    NewSymbol = TCoreAPI.Util.GetSingleInstrumentInfo("HotMonth2", strSymbol);
                }
            }
            return NewSymbol;
        }

        /// <summary>
        /// Merges a strategy report into the aggregate kept per strategy and symbol, applies order
        /// type and time in force from the history file, persists the aggregate, and feeds it to
        /// the work set; reports whose strategy has no Name in OrderStrategyFile are dropped.
        /// </summary>
        public void HandelStrategyReport(StrategyReport strategyReport)
        {
            if (strategyReport != null)
            {
                strategyReport.GroupOrderType = GroupOrderType.API;
                var Strategy = strategyReport.Strategy;
                // Drops a prefix ending in ':' only when the colon comes before the first '_';
                // "P:ABC_1" becomes "ABC_1", while "ABC_1:P" and a strategy with no '_' (IndexOf
                // returns -1) stay unchanged.
                if (Strategy.Contains(":") && Strategy.IndexOf(':') < Strategy.IndexOf('_'))
                {
                    Strategy = Strategy.Substring(Strategy.IndexOf(':') + 1);
                }
                var Strategy_split = Strategy.Split(new char[] { '_' });
                string strategyOrder = "";
                string orderName = "";
                // Split always returns at least one element, so strategyOrder is the text before
                // the first '_', which may be empty.
                if (Strategy_split.Length >= 1)
                {
                    strategyOrder = Strategy_split[0];
                }
                // The text before the first '_' is looked up as a section in OrderStrategyFile;
                // without that file or that section's Name, nothing below runs.
                if (File.Exists(OrderStrategyFile) && !string.IsNullOrEmpty(strategyOrder))
                {
                    orderName = TCoreAPI.Util.ReadString(strategyOrder, "Name", "", OrderStrategyFile, "utf-8", 1024);
                }
                if (!string.IsNullOrEmpty(strategyOrder) && !string.IsNullOrEmpty(orderName))
                {
                    // The outer key is the strategy after any prefix was stripped, not
                    // strategyOrder, so each full strategy string has its own per-symbol map.
                    if (!dict_strategy_report.ContainsKey(Strategy))
                    {
                        dict_strategy_report[Strategy] = new Dictionary<string, StrategyReport>();
                    }
                    var symbol = ConvertFromHOT(strategyReport.Symbol);
                    // Reads the saved setting for this strategy and the symbol after HOT
                    // conversion; the line is expected to be comma-separated with the order type
                    // first and time in force third.
                    var history_line = TCoreAPI.Util.ReadString(Strategy, "OrderSetting_" + symbol, "", OrderStrategyHistoryFile, "utf-8", 1024);
                    Puzzle.Predefine.Enum.Services.Order.OrderType orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Undefined;
                    int TimeInForce = -1;
                    if (!string.IsNullOrEmpty(history_line))
                    {
                        // For example, "LIMIT,x,3" gives OrderType.LIMIT and time in force 3; an
                        // unknown first field leaves the type Undefined.
                        var history_split = history_line.Split(new char[] { ',' });
                        if (history_split.Length >= 1)
                        {
                            switch (history_split[0])
                            {
                                case "MARKET":
                                    orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.MARKET;
                                    break;
                                case "LIMIT":
                                    orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
                                    break;
                                case "HIT":
                                    orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.HIT;
                                    break;
                                case "JOIN":
                                    orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.JOIN;
                                    break;
                                default: break;
                            }
                        }
                        // A third field that does not parse as an integer resets TimeInForce to
                        // -1, which means the report keeps its own value.
                        if (history_split.Length > 2)
                        {
                            if (!int.TryParse(history_split[2], out TimeInForce))
                            {
                                TimeInForce = -1;
                            }
                        }
                    }

                    // These overrides are applied to the incoming report; the aggregate receives
                    // them only when this report is the one stored as the aggregate just below.
                    if (orderType != Puzzle.Predefine.Enum.Services.Order.OrderType.Undefined)
                    {
                        strategyReport.OrderType = orderType;
                    }

                    if (TimeInForce != -1)
                    {
                        strategyReport.TimeInForce = TimeInForce;
                    }

                    // The first report seen for a strategy and symbol becomes the aggregate object
                    // itself; later reports are only recorded in its AllReports and copy selected
                    // fields onto it.
                    if (!dict_strategy_report[Strategy].ContainsKey(symbol))
                    {
                        dict_strategy_report[Strategy][symbol] = strategyReport;
                    }
                    // ExecType 12 ends here, after the possible aggregate creation, so such a
                    // report is never added to AllReports, written to the file, or fed.
                    if (strategyReport.ExecType == 12)
                    {
                        return;
                    }
                    // Keyed by ReportID, so a repeated report replaces its earlier entry instead
                    // of being counted twice.
                    dict_strategy_report[Strategy][symbol].AllReports[strategyReport.ReportID] = strategyReport;
                    // Only reports with ExecType 11 or 0 move the aggregate's transaction time and
                    // ReportID; other types update status and price but keep those values.
                    if (strategyReport.ExecType == 11 || strategyReport.ExecType == 0)
                    {
                        dict_strategy_report[Strategy][symbol].TransactDate = strategyReport.TransactDate;
                        dict_strategy_report[Strategy][symbol].TransactDateTime = strategyReport.TransactDateTime;
                        dict_strategy_report[Strategy][symbol].TransactTime = strategyReport.TransactTime;
                        dict_strategy_report[Strategy][symbol].ReportID = strategyReport.ReportID;
                    }

                    // The aggregate's ExecType is recomputed from every stored report, so it
                    // reflects all reports rather than just the latest one.
                    dict_strategy_report[Strategy][symbol].ExecType = MakeStrategyExecType(dict_strategy_report[Strategy][symbol].AllReports);
                    dict_strategy_report[Strategy][symbol].Price = strategyReport.Price;
                    dict_strategy_report[Strategy][symbol].PriceString = strategyReport.PriceString;

                    // Builds a 15-field comma-separated line from the aggregate, with the
                    // transaction time formatted as yyyy/MM/dd HH:mm:ss and the ReportID last.
                    var history_write_line =
                        string.Concat(
                        dict_strategy_report[Strategy][symbol].OriginalQty, ",",
                        dict_strategy_report[Strategy][symbol].StrategyCumQty, ",",
                        dict_strategy_report[Strategy][symbol].StrategyLeavesQty, ",",
                        dict_strategy_report[Strategy][symbol].ExecType, ",",
                        dict_strategy_report[Strategy][symbol].OrderType, ",",
                        dict_strategy_report[Strategy][symbol].PriceString, ",",
                        dict_strategy_report[Strategy][symbol].AvgPriceString, ",",
                        dict_strategy_report[Strategy][symbol].PositionEffect, ",",
                        dict_strategy_report[Strategy][symbol].TimeInForce, ",",
                        dict_strategy_report[Strategy][symbol].TransactDateTime.ToString("yyyy/MM/dd HH:mm:ss"), ",",
                        dict_strategy_report[Strategy][symbol].BrokerID, ",",
                        dict_strategy_report[Strategy][symbol].Account, ",",
                        dict_strategy_report[Strategy][symbol].Side, ",",
                        dict_strategy_report[Strategy][symbol].OrderQty, ",",
                        dict_strategy_report[Strategy][symbol].ReportID
                        );
                    // Written under the strategy section with the plain symbol as key, while the
                    // read above uses the key "OrderSetting_" plus the symbol.
                    TCoreAPI.Util.WriteString(Strategy, symbol, history_write_line, OrderStrategyHistoryFile, "utf-8");

                    StrategyReportWorkSetDataContext eventAggregatorContext = new StrategyReportWorkSetDataContext()
                    {
                        Key = dict_strategy_report[Strategy][symbol].ToChannelKey(),
                        Value = dict_strategy_report[Strategy][symbol]
                    };
                    // The aggregate, not the incoming report, is fed, keyed by the aggregate's
                    // channel key.
                    _orderWorkSet.Feed(eventAggregatorContext);
                }
            }
        }

        /// <summary>
        /// Reduces a set of strategy reports to one status code: 100 if any report has ExecType 0,
        /// 1, 4, 6, 11, 13 or 15, and 101 otherwise, which includes an empty map and unlisted
        /// types.
        /// </summary>
        private int MakeStrategyExecType(Dictionary<string, StrategyReport> mapReport)
        {
            // Copied to a list and read in order; the first matching report returns at once.
            var list = mapReport.ToList();
            for (int i = 0; i < list.Count(); i++)
            {
                var pair = list[i];
                switch (pair.Value.ExecType)
                {
                    case 2:
                        break;
                    case 3:
                        break;
                    case 5:
                        break;
                    case 12:
                        break;
                    case 14:
                        break;
                    case 0:
                    case 1:
                    case 4:
                    case 6:
                    case 11:
                    case 13:
                    case 15:
                        // For example, ExecTypes {2, 3} give 101 while {2, 0} give 100, because a
                        // single listed type is enough.
                        return 100;
                }
            }
            // Reached when no report had a listed type; types 2, 3, 5, 12, 14 and any unlisted
            // value just continue the loop.
            return 101;
        }

        /// <summary>
        /// Returns the stored SubIds list for a known report ID, or a new empty list when the ID is
        /// not in _executionReport_all.
        /// </summary>
        public List<string> GetSubOrderReportID(string ReportID)
        {
            if (_executionReport_all.ContainsKey(ReportID))
                return _executionReport_all[ReportID].SubIds;
            else return new List<string>();
        }

        /// <summary>
        /// Handles a report reset from the trade API.
        /// </summary>

        public void TradeAPI_OnReportReset()
        {
            // The steps run in order: reset report state, clear the leaves map, replay all reports
            // so the map is rebuilt, then SetWorkingQty, and resume leavesqtyWorker
            // unconditionally.
            _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnReportReset ", _shortID));
            DoReportReset();
            // Must come before RecoveringReport, which writes leaves quantities back into
            // _dctLeavesQty, so that stale orders from before the reset are not kept.
            ClearLeavesQty();
            RecoveringReport();
            SetWorkingQty();
            // Unlike the live execution path, the worker is resumed here without checking whether
            // any quantity changed.
            leavesqtyWorker.Resume();
        }

        /// <summary>
        /// Fetches one filled report by ID, converts it with FetchFilledReport, and feeds it to the
        /// work set; a failed conversion is only logged.
        /// </summary>
        public void TradeAPI_OnFilledReport(string reportId)
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnFilledReport[{1}] Start", _shortID, reportId));

            if (_orderWorkSet == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService TradeAPI_OnFilledReport[{1}] fail, _orderWorkSet is null", _shortID, reportId));
                return;
            }
            if (_tradeApi != null)
            {
                RptFilledOrder tcoreReport = new RptFilledOrder();

                // Only a return value of 1 leads to conversion; any other result just falls
                // through to the end log.
                if (_tradeApi.GetReportData(0, reportId, tcoreReport) == 1)
                {
                    _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.GetReportData update filled[{1}]", _shortID, reportId));
                    var filledReport = FetchFilledReport(tcoreReport);
                    if (filledReport != null)
                    {
                        FilledReportWorkSetDataContext eventAggregatorContext = new FilledReportWorkSetDataContext()
                        {
                            Key = filledReport.ToChannelKey(),
                            Value = filledReport
                        };
                        _orderWorkSet.Feed(eventAggregatorContext);
                    }
                    else
                    {
                        _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnExecutionReport[{1}] Execution Report Error", _shortID, reportId));
                    }
                }
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnFilledReport[{1}] End", _shortID, reportId));
        }

        /// <summary>
        /// Parses an extended report as JSON into a HedgePool, publishes to the
        /// API_POSITIONS_GREEKS topic, fills display fields, and feeds an AddHedgePoolCommand keyed
        /// by ReportID.
        /// </summary>
        private void TradeApi_OnExtendReport(int nType, String strReportData)
        {
            _logManager.Info(string.Format("[{0}] ] Start", _shortID));

            if (_orderWorkSet == null)
            {
                _logManager.Warn(string.Format("[{0}] fail, _orderWorkSet is null", _shortID));
                return;
            }
            if (_tradeApi != null)
            {
                // A null result from deserialization skips all further processing.
                HedgePool tcoreReport = Utility.DeserializableFromJson<HedgePool>(strReportData);

                if (tcoreReport != null)
                {
                    // A report with DataType 1 is dropped before any publishing or feeding.
                    if (tcoreReport.DataType == 1)
                    {
                        return;
                    }

                    object strResult = string.Empty;
                    // Published twice with keys that differ only in spacing around '-', "B - A:S"
                    // and "B-A:S"; strResult is reset to an empty string before each call because
                    // it is passed by ref.
                    _tradeApi.TopicPublish("API_POSITIONS_GREEKS", 1, string.Format("{0} - {1}:{2}", tcoreReport.BrokerID, tcoreReport.MonitorAccount, tcoreReport.MonitorSecurity), ref strResult);
                    strResult = string.Empty;
                    _tradeApi.TopicPublish("API_POSITIONS_GREEKS", 1, string.Format("{0}-{1}:{2}", tcoreReport.BrokerID, tcoreReport.MonitorAccount, tcoreReport.MonitorSecurity), ref strResult);

                    _logManager.Info(string.Format("[{0}] TCoreOrderService update ]", _shortID));
                    // Falls back to the product display name when no symbol name is found.
                    tcoreReport.OrderSymbolName = TCoreAPI.Util.GetSymbolName(tcoreReport.OrderSymbol);
                    if (Utility.IsNullOrEmpty(tcoreReport.OrderSymbolName))
                    {
                        tcoreReport.OrderSymbolName = TCoreAPI.Util.GetProductShowName(tcoreReport.OrderSymbol);
                    }
                    // The monitored security's display name is taken from UserKey instead of being
                    // looked up.
                    tcoreReport.MonitorSecurityName = tcoreReport.UserKey;
                    var Syblmols = tcoreReport.MonitorSecurity.Split('.');
                    // Keeps the last dot-separated part; "A.B.C" gives "C", and a value without
                    // dots is kept whole.
                    tcoreReport.MonitorSecurityID = Syblmols.Last();
                    _orderWorkSet.Feed(new Context.HedgePoolCommandWorkSetContext { Key = tcoreReport.ReportID, Value = new Command.AddHedgePoolCommand { HedgePool = tcoreReport } });
                }
            }

            _logManager.Info(string.Format("[{0}]  End", _shortID));
        }

        #region Utility

        /// <summary>
        /// Maps a side code to BSType; only 2 gives Sell, while 1, 3, 4, 0, 9 and every other value
        /// give Buy.
        /// </summary>
        public BSType GetBSType(int iVal)
        {
            switch (iVal)
            {
                case 1:
                    return BSType.Buy;
                case 2:
                    return BSType.Sell;
                case 3:
                    return BSType.Buy;
                case 4:
                    return BSType.Buy;
                case 0:
                case 9:
                default:
                    return BSType.Buy;
            }
        }

        /// <summary>
        /// Maps a numeric order state to OrderState, for example 0, 1 and 17 to Pending and 2, 4 to
        /// 8 to Canceled; unlisted codes such as 14, 16 and 19 fall to the default.
        /// </summary>
        public static Puzzle.Predefine.Enum.Services.Order.OrderState GetOrderState(int iState)
        {
            switch (iState)
            {
                case 0:
                case 1:
                case 17:
                    return Puzzle.Predefine.Enum.Services.Order.OrderState.Pending;
                case 2:
                    return Puzzle.Predefine.Enum.Services.Order.OrderState.Canceled;
                case 3:
                    return Puzzle.Predefine.Enum.Services.Order.OrderState.Filled;
                case 4:
                case 6:
                case 7:
                    return Puzzle.Predefine.Enum.Services.Order.OrderState.Canceled;
                case 5:
                case 8:
                    return Puzzle.Predefine.Enum.Services.Order.OrderState.Canceled;
                case 9:
                    return Puzzle.Predefine.Enum.Services.Order.OrderState.Failure;
                case 10:
                case 18:
                    return Puzzle.Predefine.Enum.Services.Order.OrderState.Error;
                case 11:
                case 15:
                    return Puzzle.Predefine.Enum.Services.Order.OrderState.Waiting;
                case 12:
                    return Puzzle.Predefine.Enum.Services.Order.OrderState.Error;
                case 20:
                    return Puzzle.Predefine.Enum.Services.Order.OrderState.Ready;
                case 21:
                    return Puzzle.Predefine.Enum.Services.Order.OrderState.Block;
                case 22:
                    return Puzzle.Predefine.Enum.Services.Order.OrderState.Canceling;
                case 13:
                    return Puzzle.Predefine.Enum.Services.Order.OrderState.Ready;
                default:
                    // Unknown codes become OrderState cast from -1 instead of throwing, so callers
                    // receive a value that may match no named member.
                    return (Puzzle.Predefine.Enum.Services.Order.OrderState)(-1);
            }
        }

        /// <summary>
        /// Maps security type codes; two-leg codes F2 and O2 share the single-leg Futures and
        /// Options types, and any other code, including "FO", gives Undefined.
        /// </summary>
        public Puzzle.Predefine.Domains.Services.Quote.SymbolType GetSymbolType(string SecurityType)
        {
            switch (SecurityType)
            {
                case "S":
                    return SymbolType.Stock;
                case "F":
                    return SymbolType.Futures;    //期貨
                case "O":
                    return SymbolType.Options;	//選擇權
                case "F2":
                    return SymbolType.Futures;	//2條腿
                case "O2":
                    return SymbolType.Options;   //2條腿
                default:
                    return SymbolType.Undefined;
            }
        }
        /// <summary>
        /// Only S, F and O count as single-leg; F2, O2, FO and every unknown code return true.
        /// </summary>
        public bool IsMultiLegs(string SecurityType)
        {
            switch (SecurityType)
            {
                case "S":
                    return false;
                case "F":
                    return false;    //期貨
                case "O":
                    return false;	//選擇權
                case "F2":
                    return true;	//2條腿
                case "O2":
                    return true;   //2條腿
                case "FO":
                    return true;   //2條腿
                default:
                    return true;
            }
        }
        #endregion Utility
    }
}
