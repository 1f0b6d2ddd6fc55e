/*
 * Works out how many units an account can open, files incoming positions, margins, hedge pools and
 * reports into per-account dictionaries, and replays them to subscribers through events.
 * QueryCanOpenVolume answers from the margins StoreMargin keeps in _balMargins, from a per-topic
 * margin cache, or from positions StorePosition keeps in _positions. When the cached margin is
 * missing it publishes a topic request and returns without an answer. Store methods write under a
 * writer lock, except StoreHedgePool, which takes none. Reply methods copy the matching entries
 * under a reader lock, release it, and then raise one event per entry, flagging only the last one
 * as final.
 */
using Newtonsoft.Json;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using TCoreAPI;
using I4Framework;
using static I4Framework.Define;

namespace TCoreOrderService
{
    #region Service
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        #region IAccountService實作

        //----Query the order volume base on symbol, txid, price, bstype, and return through UpdateCanOpenVolume.
        public void QueryCanOpenVolume(string brokerId, string accountId, string symbol, string txid, BSType bstype, decimal price)
        {
            try
            {
                _logManager.Info(string.Format("OrderServices Start QueryCanOpenVolume brokerId:{0}, accountId:{1}, symbol:{2}, txid:{3}, bstype:{4}, price:{5}", brokerId, accountId, symbol, txid, bstype, price));
                // Accounts are looked up as "broker-account". An unknown account returns without
                // calling UpdateCanOpenVolume, so the caller receives no answer for this txid.
                string acckey = string.Format("{0}-{1}", brokerId, accountId);
                if (!_accounts.ContainsKey(acckey))
                {
                    return;
                }
                TradingAccount acc = _accounts[acckey];
                // SimpleTCSymbol parses the symbol; only its SymbolType picks the branch below,
                // and any other type ends the method with no reply.
                SimpleTCSymbol tcSymbol = new SimpleTCSymbol(symbol);

                // Futures on either side, and options being sold, are sized by margin. The answer
                // is excess equity divided by the used margin per unit, so a known used margin is
                // needed first.
                if (tcSymbol.SymbolType == SymbolType.Futures || (tcSymbol.SymbolType == SymbolType.Options && bstype == BSType.Sell))
                {
                    bool isNeedwaitNewOne = false;
                    decimal usedmargin = 0.0m;
                    // The topic string, symbol@broker:login:account, is the key for both the
                    // margin cache and the waiting map, so a cached value and a pending request
                    // for the same account and symbol share one slot.
                    string topic = string.Format("{0}@{1}:{2}:{3}", symbol, brokerId, acc.LoginId, acc.AccountId);
                    // Checking the cache and registering a waiter happen under one lock, so a
                    // query cannot miss the cache and skip registering. A second miss for the same
                    // topic overwrites the stored txid, leaving only the latest one recorded.
                    lock (_queryMarginTopicToMargin)
                    {
                        if (_queryMarginTopicToMargin.ContainsKey(topic))
                        {
                            usedmargin = _queryMarginTopicToMargin[topic];
                        }
                        else
                        {
                            isNeedwaitNewOne = true;
                            _WaitMarginTopic[topic] = txid;
                        }
                    }

                    // The publish happens after the lock is released. This path returns without
                    // calling UpdateCanOpenVolume, and the txid stays in _WaitMarginTopic under
                    // the topic.
                    if (isNeedwaitNewOne)
                    {
                        object publishData = null;
                        _tradeApi.TopicPublish("TRADE.USEDMARGIN", 1, topic, ref publishData);
                        return;
                    }
                    else
                    {
                        // A timeout of -1 waits indefinitely for the reader lock. FirstOrDefault
                        // on a missing key yields a default pair whose Value is null, which the
                        // null check below handles.
                        _MarginLock.AcquireReaderLock(-1);
                        var balmagins = _balMargins.FirstOrDefault(p => p.Key == acckey).Value;
                        _MarginLock.ReleaseReaderLock();
                        if (balmagins != null)
                        {
                            decimal excessequity = 0.0m;
                            // Only the first margin entry of the account is read. ExcessEquity is
                            // a string, and a parse failure leaves excessequity at 0. An account
                            // whose inner dictionary is empty yields a null Value here, which
                            // throws and ends in the outer catch.
                            decimal.TryParse(balmagins.FirstOrDefault().Value.ExcessEquity, out excessequity);
                            // Worked example: excess equity 100000 and used margin 35000 give
                            // 2.857, and the long cast truncates this to 2.
                            if (excessequity > 0 && usedmargin > 0)
                            {
                                UpdateCanOpenVolume(bstype, (long)(excessequity / usedmargin), txid);
                            }
                            else
                            {
                                // Int64.MinValue is returned whenever excess equity or used margin
                                // is zero or negative, instead of a computed count.
                                UpdateCanOpenVolume(bstype, Int64.MinValue, txid);
                            }
                        }
                    }
                }
                else if (tcSymbol.SymbolType == SymbolType.Options && bstype == BSType.Buy)
                {
                    // Bought options are sized by premium. A price of zero or below returns
                    // without a reply, which also keeps the division below from dividing by zero.
                    if (price <= 0.0m)
                    { 
                        return;
                    }
                    _MarginLock.AcquireReaderLock(-1);
                    var balmagins = _balMargins.FirstOrDefault(p => p.Key == acckey).Value;
                    _MarginLock.ReleaseReaderLock();

                    if (balmagins != null)
                    {
                        decimal excessequity = 0.0m;
                        decimal.TryParse(balmagins.FirstOrDefault().Value.ExcessEquity, out excessequity);
                        var instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(symbol);
                        decimal pointvalue = 0;
                        // A point value that does not parse falls back to 1. Worked example:
                        // equity 50000, price 2.5 and point value 50 cost 125 per unit, giving
                        // 400.
                        if (!decimal.TryParse(instrumentInfo.PointValue, out pointvalue))
                        {
                            pointvalue = 1;
                        }
                        // Decimal can exceed the range of long, and casting such a quotient would
                        // throw OverflowException. This comparison caps the result at
                        // long.MaxValue instead.
                        if (excessequity / (price * pointvalue) < long.MaxValue)
                        {
                            UpdateCanOpenVolume(bstype, (long)(excessequity / (price * pointvalue)), txid);
                        }
                        else
                        {
                            UpdateCanOpenVolume(bstype, long.MaxValue, txid);
                        }
                    }
                    else
                    {
                        // Without margin data for the account nothing is sent back.
                        return;
                    }

                }
                else if (tcSymbol.SymbolType == SymbolType.Stock)
                {
                    // Stock buys divide excess equity by price alone, with no point value. For
                    // example, 10000 / 25 gives 400.
                    if (bstype == BSType.Buy)
                    {
                        if(price <= 0.0m)
                        {
                            return;
                        }
                        _MarginLock.AcquireReaderLock(-1);
                        var balmagins = _balMargins.FirstOrDefault(p => p.Key == acckey).Value;
                        _MarginLock.ReleaseReaderLock();

                        if (balmagins != null)
                        {
                            decimal excessequity = 0.0m;
                            decimal.TryParse(balmagins.FirstOrDefault().Value.ExcessEquity, out excessequity);
                            // The same overflow cap as the options branch keeps the cast from
                            // throwing on a very small price.
                            if (excessequity / price < long.MaxValue)
                            {
                                UpdateCanOpenVolume(bstype, (long)(excessequity / price), txid);
                            }
                            else
                            {
                                UpdateCanOpenVolume(bstype, long.MaxValue, txid);
                            }
                            return;

                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        // Stock sells are limited by the held position rather than by equity, so
                        // no margin lookup happens here.
                        long ret = GetStockCanSellVolume(brokerId, accountId, symbol);
                        UpdateCanOpenVolume(bstype, ret, txid);
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception inside the query is only logged, so the caller gets no
                // UpdateCanOpenVolume for that txid.
                _logManager.Error("OrderServices Error QueryCanOpenVolume:" + ex.ToString());

            }

        }
        /// <summary>
        /// Finds the position whose Symbol equals the given symbol within one account group and
        /// returns its LongAvailable as a long. It returns 0 when there is no such group or
        /// position, or when the conversion throws.
        /// </summary>
        protected long GetStockCanSellVolume(string brokerId, string accountId, string symbol)
        {
            long ret = 0;
            //----第3欄 = Exchange, 手動組Position的Account KEY.

            string[] symsection = symbol.Split('.');
            // The key takes the third dot-separated segment of the symbol. For "A.B.C.D" it
            // becomes "(C)broker-account". A symbol with fewer than three segments throws
            // IndexOutOfRangeException here, before any lock is taken. Only positions filed under
            // exactly this string in _positions are found.
            string accountGroupKey = string.Format("({0}){1}-{2}", symsection[2], brokerId, accountId);
            Position position = null;
            _PositionLock.AcquireReaderLock(-1);
            if (_positions.ContainsKey(accountGroupKey))
            {
                // This is a linear scan over the group's positions, and it stops at the first
                // matching symbol.
                foreach (var pair in _positions[accountGroupKey])
                {
                    if (symbol == pair.Value.Symbol)
                    {
                        position = pair.Value;
                        try
                        {
                            // A conversion failure is logged and leaves ret at 0, and the loop
                            // still breaks.
                            ret = (long)position.LongAvailable;

                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        break;
                    }
                }
            }
            // The reader lock is released on every path out of the loop, because the only throwing
            // step inside it is caught.
            _PositionLock.ReleaseReaderLock();
            return ret;
        }


        #endregion

        #region IProcessMessageService interface implement

        /// <summary>
        /// Only the system-ready group triggers connection. Group must be non-null, since ToString
        /// is called on it.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "I4_SystemReady")//系統初次連線服務，建立連線
            {
                // The continuation runs 400 ms later on the thread pool and is not awaited, so
                // this handler returns at once. Exceptions inside the continuation are caught and
                // logged there.
                var task = Task.Delay(400).ContinueWith(x =>
                  {
                      try
                      {
                          // Silent mode skips the primary trade connection, but the advanced API
                          // below is still connected when it exists.
                          if (!bSilentMode)
                          {
                              Connect(_tradeApi);
                          }
                          // The two connects are separated by a fixed 100 ms pause.
                          System.Threading.Thread.Sleep(100);
                          if (_tradeAdvAPI != null)
                          {
                              // The host address comes from application-wide persisted data, and
                              // the connect result is only logged, not acted on.
                              int connectRet = _tradeAdvAPI.Connect(I4Framework.Func.GetAppGlobalPermanentData(GET_TCHOSTADDRESS, ".", false).ToString(), _systemName_);
                              _logManager.Info(string.Format("[{0}] TCTradeAdvAPI Connect result[{0}], {1}", connectRet, _systemName_));
                          }
                      }
                      catch (Exception ex)
                      {
                          _logManager.Error(this, ex);
                      }
                  });
            }
        }

        #endregion

        #region TCoTradeWrapper Event Handler

        /// <summary>
        /// Fetches the report for the given ID into a fresh RPTExecutionReport and, when
        /// GetReportData returns 1, writes its fields to the system log. It stores nothing and
        /// raises no event.
        /// </summary>
        private void _tradeApi_OnExecutionReport(string strReportID)
        {
            TCTradeWrapperAPILib.RPTExecutionReport rpt = new TCTradeWrapperAPILib.RPTExecutionReport();

            if (_tradeApi.GetReportData(0, strReportID, rpt) == 1)
            {
                string spreadType = rpt.GetItemData("SpreadType");

                // An empty SpreadType is logged as "0" so the log field is never blank.
                if (spreadType == "")
                {
                    spreadType = "0";
                }

                I4Framework.Func.SystemLogger(LogStatus.Info, this,
                    "[TradeAPI_OnExecutionReport]"
                    + " ●ReportID=" + rpt.ReportID
                    + " ●OrderID=" + rpt.OrderID
                    + " ●BrokerID=" + rpt.BrokerID
                    + " ●Account=" + rpt.Account
                    + " ●Symbol=" + rpt.Symbol
                    + " ●SymbolA=" + rpt.SymbolA
                    + " ●SymbolB=" + rpt.SymbolB
                    + " ●Price=" + rpt.Price
                    + " ●StopPrice=" + rpt.StopPrice
                    + " ●AvgPrice=" + rpt.AvgPrice
                    + " ●Side=" + rpt.Side
                    + " ●OrderType=" + rpt.OrderType
                    + " ●OrderQty=" + rpt.OrderQty
                    + " ●OriginalQty=" + rpt.OriginalQty
                    + " ●CumQty=" + rpt.CumQty
                    + " ●LeavesQty=" + rpt.LeavesQty
                    + " ●TransactDate=" + rpt.TransactDate
                    + " ●TransactTime=" + rpt.TransactTime
                    + " ●ExecType=" + rpt.ExecType
                    + " ●ExecTypeText=" + rpt.ExecTypeText
                    + " ●ErrorCode=" + rpt.ErrorCode
                    + " ●TimeInForce=" + rpt.TimeInForce
                    + " ●PositionEffect=" + rpt.PositionEffect
                    + " ●TouchPrice=" + rpt.GetItemData("TouchPrice")
                    + " ●TouchCondition=" + rpt.TouchCondition
                    + " ●TrailingAmount=" + rpt.TrailingAmount
                    + " ●TriggeredPrice=" + rpt.TriggeredPrice
                    + " ●SlicedType=" + rpt.GetItemData("SlicedType")
                    + " ●UserKey1=" + rpt.UserKey1
                    + " ●UserKey2=" + rpt.UserKey2
                    + " ●UserKey3=" + rpt.UserKey3
                    + " ●SpreadType=" + spreadType
                    + " ●SetPRIADJ=" + rpt.GetItemData("SetPRIADJ"));
            }

        }

        #endregion

        #region Update Data

        /// <summary>
        /// Files a filled report under its account key and ReportID. A report with an already-seen
        /// ReportID replaces the earlier one, and the first report for an account creates its inner
        /// dictionary.
        /// </summary>
        private void StoreFilledReport(FilledReport filled)
        {
            try
            {
                string acctKey = filled.ToAccountKey();
                string reportID = filled.ReportID;

                // The writer lock covers both creating the inner dictionary and writing to it, so
                // readers never see a half-built entry.
                _FillReportLock.AcquireWriterLock(-1);

                if (!_filledReports.ContainsKey(acctKey))
                {
                    _filledReports.Add(acctKey, new Dictionary<string, FilledReport>());
                }

                _filledReports[acctKey][reportID] = filled;


            }
            finally
            {
                _FillReportLock.ReleaseWriterLock();
            }

        }

        /// <summary>
        /// Keeps four structures in step: the per-account dictionary and key list, and the global
        /// dictionary and key list. The lists record the order of last update, and Reply methods
        /// walk them backwards to get newest first.
        /// </summary>
        private void StoreExecutionReport(ExecutionReport execution)
        {
            try
            {
                string acctKey = execution.ToAccountKey();
                string reportKey = execution.ToReportKey();

                // ToReportKey is preferred and ReportID is the fallback. A report with neither is
                // dropped without being stored.
                if (string.IsNullOrEmpty(reportKey))
                {
                    reportKey = execution.ReportID;                    
                }

                if (string.IsNullOrEmpty(reportKey))
                {
                    return;
                }

                // The lock is taken only after the early return above. That is why the finally
                // block checks IsWriterLockHeld before releasing.
                _ExecReportLock.AcquireWriterLock(-1);

                // The per-account dictionary and its key list are created together.
                // ReplyExecutionReport indexes the dictionary with every key in the list, so the
                // two must always hold the same keys.
                if (!_executionReport.ContainsKey(acctKey))
                {
                    _executionReport.Add(acctKey, new Dictionary<string, ExecutionReport>());
                    _executionReport_list.Add(acctKey, new List<string>());
                }

                if (_executionReport[acctKey].ContainsKey(reportKey))
                {
                    _executionReport[acctKey][reportKey] = execution;
                }
                else
                {
                    _executionReport[acctKey].Add(reportKey, execution);
                }

                // The global maps are keyed by report key alone, so identical report keys from
                // different accounts share one slot there.
                if (_executionReport_all.ContainsKey(reportKey))
                {
                    _executionReport_all[reportKey] = execution;
                }
                else
                {
                    _executionReport_all.Add(reportKey, execution);
                }

                // Removing and then re-adding moves an updated key to the end. For example, keys
                // A, B, C become B, C, A after A is updated. A report that is new to the account
                // is simply appended.
                _executionReport_list[acctKey].Remove(reportKey);
                _executionReport_list[acctKey].Add(reportKey);

                _executionReport_list_all.Remove(reportKey);
                _executionReport_list_all.Add(reportKey);
            }
            finally
            {
                if (_ExecReportLock.IsWriterLockHeld)
                {
                    _ExecReportLock.ReleaseWriterLock();
                }
            }

        }

        /// <summary>
        /// Update type 33 routes the position to the group-account store, and any other type goes
        /// to _positions. An existing entry is updated in place, and the stored instance is
        /// returned. A new position is stored as the argument object itself, not a clone. Null is
        /// returned on any exception.
        /// </summary>
        private Position StorePosition(Position position)
        {
            Position ret = null;
            try
            {
                string acctKey = position.ToAccountKey();
                string posKey = position.Key;

                // One writer lock guards both position dictionaries, so Reply and
                // GetStockCanSellVolume readers take the same lock.
                _PositionLock.AcquireWriterLock(-1);

                if (position.iUpdateType == (char)33)
                {
                    if (!_grpacctpositions.ContainsKey(acctKey))
                    {
                        _grpacctpositions.Add(acctKey, new Dictionary<string, Position>());
                    }

                    if (_grpacctpositions[acctKey].ContainsKey(posKey))
                    {
                        _grpacctpositions[acctKey][posKey].update(position);
                    }
                    else
                    {
                        _grpacctpositions[acctKey].Add(posKey, position);
                    }

                    ret = _grpacctpositions[acctKey][posKey];

                }
                else
                {
                    if (!_positions.ContainsKey(acctKey))
                    {
                        _positions.Add(acctKey, new Dictionary<string, Position>());
                    }

                    if (_positions[acctKey].ContainsKey(posKey))
                    {
                        _positions[acctKey][posKey].update(position);
                    }
                    else
                    {
                        _positions[acctKey].Add(posKey, position);
                    }

                    ret = _positions[acctKey][posKey];

                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
                ret = null;
            }
            finally
            {
                _PositionLock.ReleaseWriterLock();
            }

            return ret;
        }

        /// <summary>
        /// Stores a clone of the incoming margin, or applies a clone to the existing entry, so
        /// later changes to the argument do not reach the stored data. It returns the stored
        /// instance, or null on exception.
        /// </summary>
        private BalanceMargin StoreMargin(BalanceMargin balMargin)
        {
            BalanceMargin ret = null;
            try
            {
                string acctKey = balMargin.ToAccountKey();
                string marginKey = balMargin.Key;

                _MarginLock.AcquireWriterLock(-1);

                if (!_balMargins.ContainsKey(acctKey))
                {
                    _balMargins.Add(acctKey, new Dictionary<string, BalanceMargin>());
                }

                if (_balMargins[acctKey].ContainsKey(marginKey))
                {
                    // The existing object is updated rather than replaced, so references handed
                    // out earlier see the new values.
                    _balMargins[acctKey][marginKey].update((balMargin.clone() as BalanceMargin));
                }
                else
                {
                    _balMargins[acctKey].Add(marginKey, balMargin.clone() as BalanceMargin);
                }
                ret = _balMargins[acctKey][marginKey];

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
                ret = null;
            }
            finally
            {
                _MarginLock.ReleaseWriterLock();
            }


            return ret;
        }

        /// <summary>
        /// Follows the same clone-and-update pattern as StoreMargin, but takes no lock around
        /// _hedgePools.
        /// </summary>
        private HedgePool StoreHedgePool(HedgePool hedgePool)
        {
            HedgePool ret = null;
            try
            {
                string acctKey = hedgePool.ToAccountKey();
                string marginKey = hedgePool.Key;

                if (!_hedgePools.ContainsKey(acctKey))
                {
                    _hedgePools.Add(acctKey, new Dictionary<string, HedgePool>());
                }

                if (_hedgePools[acctKey].ContainsKey(marginKey))
                {
                    _hedgePools[acctKey][marginKey].update(hedgePool.clone() as HedgePool);
                }
                else
                {
                    _hedgePools[acctKey].Add(marginKey, hedgePool.clone() as HedgePool);
                }
                ret = _hedgePools[acctKey][marginKey];

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + System.Environment.NewLine + ex.StackTrace);
                ret = null;
            }

            return ret;
        }
        #endregion

        #region ReplyData

        /// <summary>
        /// Nothing is collected unless OnPosition has a subscriber. An empty account key collects
        /// every account's positions, and otherwise only that account's. A null Symbols list means
        /// no symbol filter. If nothing matches, no event is raised at all, so there is no
        /// final-flagged call either.
        /// </summary>
        private void ReplyPosition(PositionRequestCommand request)
        {
            try
            {
                if (OnPosition != null)
                {
                    string acctKey = request.ToAccountKey();
                    Position pos = null;
                    Dictionary<string, Position> posDict = new Dictionary<string, Position>();
                    List<string> poslist = new List<string>();
                    _PositionLock.AcquireReaderLock(-1);

                    if (ReportRequest.IsEmptyAccountAccountKey(acctKey))
                    {
                        try
                        {
                            foreach (var pair in _positions)
                            {
                                foreach (var pos_pair in pair.Value)
                                {
                                    if (request.Symbols == null || request.Symbols.Contains(pos_pair.Value.Symbol))
                                    {
                                        pos = pos_pair.Value;
                                        if (pos != null)
                                        {
                                            poslist.Add(pos.ToPositionKey());
                                            // Adding a duplicate position key throws
                                            // ArgumentException. The catch below then stops the
                                            // scan but keeps the entries already collected.
                                            posDict.Add(pos.ToPositionKey(), pos);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }

                    }
                    else
                    {
                        if (_positions.ContainsKey(acctKey))
                        {
                            Dictionary<string, Position> posdict = _positions[acctKey];

                            try
                            {
                                foreach (var pair in posdict)
                                {
                                    if (request.Symbols == null || request.Symbols.Contains(pair.Value.Symbol))
                                    {
                                        pos = pair.Value;

                                        if (pos != null)
                                        {
                                            poslist.Add(pos.ToPositionKey());
                                            posDict.Add(pos.ToPositionKey(), pos);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                _logManager.Error(this, ex);
                            }
                        }

                    }
                    // The lock is released before any event fires, so handlers run without holding
                    // it. They receive the stored Position instances, not copies.
                    _PositionLock.ReleaseReaderLock();

                    if (poslist.Count > 0)
                    {
                        // The default string comparer orders the replies by position key. The flag
                        // is true only on the last invocation, which marks the end of the reply
                        // for request.TxID.
                        poslist.Sort();
                        for (int i = 0; i < poslist.Count; i++)
                        {
                            string idx = poslist[i];
                            pos = posDict[idx];

                            if (i == poslist.Count - 1)
                            {
                                OnPosition?.Invoke(pos, request.TxID, true);
                            }
                            else
                            {
                                OnPosition?.Invoke(pos, request.TxID, false);
                            }
                        }

                        poslist.Clear();
                        posDict.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService ReplyPosition :{1}", _shortID, ex.Message));
            }
        }

        /// <summary>
        /// Mirrors ReplyPosition over _grpacctpositions. The one difference is that, for a named
        /// account, the ContainsKey check and the dictionary fetch happen before the reader lock is
        /// taken.
        /// </summary>
        private void ReplyGrpAcctPosition(PositionRequestCommand request)
        {
            try
            {
                if (OnGrpAcctPosition != null)
                {
                    string acctKey = request.ToAccountKey();
                    Position pos = null;

                    Dictionary<string, Position> posDict = new Dictionary<string, Position>();
                    List<string> poslist = new List<string>();

                    if (ReportRequest.IsEmptyAccountAccountKey(acctKey))
                    {
                        _PositionLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var pair in _grpacctpositions)
                            {
                                foreach (var pos_pair in pair.Value)
                                {
                                    if (request.Symbols == null || request.Symbols.Contains(pos_pair.Value.Symbol))
                                    {
                                        pos = pos_pair.Value;
                                        if (pos != null)
                                        {
                                            poslist.Add(pos.ToPositionKey());
                                            posDict.Add(pos.ToPositionKey(), pos);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _PositionLock.ReleaseReaderLock();
                    }
                    else
                    {

                        if (_grpacctpositions.ContainsKey(acctKey))
                        {
                            Dictionary<string, Position> posdict = _grpacctpositions[acctKey];
                            _PositionLock.AcquireReaderLock(-1);
                            try
                            {
                                foreach (var pair in posdict)
                                {
                                    if (request.Symbols == null || request.Symbols.Contains(pair.Value.Symbol))
                                    {
                                        pos = pair.Value;

                                        if (pos != null)
                                        {
                                            poslist.Add(pos.ToPositionKey());
                                            posDict.Add(pos.ToPositionKey(), pos);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                _logManager.Error(this, ex);
                            }
                            _PositionLock.ReleaseReaderLock();
                        }
                    }

                    if (poslist.Count > 0)
                    {
                        // Sorting by position key gives the same order as ReplyPosition, and the
                        // last entry again carries the final flag.
                        poslist.Sort();
                        for (int i = 0; i < poslist.Count; i++)
                        {
                            string idx = poslist[i];
                            pos = posDict[idx];

                            if (i == poslist.Count - 1)
                            {
                                OnGrpAcctPosition?.Invoke(pos, request.TxID, true);
                            }
                            else
                            {
                                OnGrpAcctPosition?.Invoke(pos, request.TxID, false);
                            }
                        }

                        poslist.Clear();
                        posDict.Clear();


                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService ReplyGrpAcctPosition :{1}", _shortID, ex.Message));
            }
        }

        /// <summary>
        /// Collects either every account's margins or one account's, with no symbol filter and no
        /// sorting. Replies follow dictionary enumeration order, and the last one carries the final
        /// flag.
        /// </summary>
        private void ReplyMargin(MarginRequestCommand request)
        {
            try
            {
                if (OnBalanceMargin != null)
                {
                    BalanceMargin bmargin = null;
                    List<BalanceMargin> bmlist = new List<BalanceMargin>();
                    string acctKey = request.ToAccountKey();

                    if (ReportRequest.IsEmptyAccountAccountKey(acctKey))
                    {
                        _MarginLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (var pair in _balMargins)
                            {
                                foreach (var bm_pair in pair.Value)
                                {
                                    bmargin = bm_pair.Value;
                                    if (bmargin != null)
                                    {
                                        bmlist.Add(bmargin);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        _MarginLock.ReleaseReaderLock();
                    }
                    else
                    {
                        if (_balMargins.ContainsKey(acctKey))
                        {
                            Dictionary<string, BalanceMargin> bmdict = _balMargins[acctKey];
                            _MarginLock.AcquireReaderLock(-1);
                            try
                            {
                                foreach (var pair in bmdict)
                                {
                                    bmargin = pair.Value;

                                    if (bmargin != null)
                                    {
                                        bmlist.Add(bmargin);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                _logManager.Error(this, ex);
                            }
                            _MarginLock.ReleaseReaderLock();

                        }
                    }

                    // An empty result raises no event, so the requester receives no final-flagged
                    // reply.
                    for (int i = 0; i < bmlist.Count; i++)
                    {
                        bmargin = bmlist[i];

                        if (i == bmlist.Count - 1)
                        {
                            OnBalanceMargin?.Invoke(bmargin, request.TxID, true);
                        }
                        else
                        {
                            OnBalanceMargin?.Invoke(bmargin, request.TxID, false);
                        }
                    }
                    bmlist.Clear();
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }

        }
        /// <summary>
        /// An empty account key walks the global list newest first, filtered by SymbolType unless
        /// the request's type is Undefined. A named group account gathers every sub-account's
        /// reports in turn. Any other named account gathers its own reports. The named-account
        /// branches apply no symbol filter.
        /// </summary>
        private void ReplyExecutionReport(ReportRequest request)
        {
            try
            {
                if (OnQueryExecutionReport != null)
                {
                    ExecutionReport execRept = null;
                    List<ExecutionReport> execlist = new List<ExecutionReport>();
                    string acctKey = request.ToAccountKey();

                    if (ReportRequest.IsEmptyAccountAccountKey(acctKey))//EmptyAccount 
                    {
                        _ExecReportLock.AcquireReaderLock(-1);

                        try
                        {
                            // Walking backwards from the end of the list yields reports in order
                            // of most recent update first.
                            for (int i = _executionReport_list_all.Count - 1; i >= 0; i--)
                            {
                                string key = _executionReport_list_all[i];
                                execRept = _executionReport_all[key];

                                // SymbolType.Undefined in the request means no filtering.
                                if (!SymbolType.Undefined.Equals(request.SymbolType))
                                {
                                    if (!request.SymbolType.Equals(execRept.SymbolType))
                                    {
                                        continue;
                                    }
                                }

                                execlist.Add(execRept);
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }

                        _ExecReportLock.ReleaseReaderLock();
                    }
                    else
                    {
                        //執行登入時抓取子帳號以群組型態的報告回應。
                        bool isSearchSubAccountReport = false;
                        // This account lookup uses the "broker-account" form. The report
                        // dictionaries use a different key, built with the request's exchange.
                        string key = request.BrokerID + "-" + request.Account;
                        if (_accounts.ContainsKey(key))
                        {
                            if (AccountGroupType.Group == _accounts[key].AccountGroupType)
                            {
                                isSearchSubAccountReport = true;
                            }
                        }

                        if (isSearchSubAccountReport)
                        {
                            // Each sub-account gets its own key built from request.Exchange, and
                            // the reader lock is taken and released per sub-account. Reports come
                            // out grouped by sub-account, each group newest first.
                            foreach (var item in _accounts[key].SubAccounts)
                            {
                                string acctKey_fitEachAccount = string.Format(PuzzleConstant.AccountKeyFormat, request.Exchange, item.BrokerId, item.AccountId);
                                _ExecReportLock.AcquireReaderLock(-1);

                                if (_executionReport.ContainsKey(acctKey_fitEachAccount))
                                {
                                    try
                                    {
                                        Dictionary<string, ExecutionReport> execrpts = _executionReport[acctKey_fitEachAccount];

                                        for (int i = _executionReport_list[acctKey_fitEachAccount].Count - 1; i >= 0; i--)
                                        {
                                            string key2 = _executionReport_list[acctKey_fitEachAccount][i];
                                            // This indexer relies on StoreExecutionReport adding
                                            // every list key to the dictionary at the same time.
                                            execRept = execrpts[key2];
                                            execlist.Add(execRept);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        _logManager.Error(this, ex);
                                    }
                                }

                                _ExecReportLock.ReleaseReaderLock();
                            }
                        }
                        else
                        {
                            _ExecReportLock.AcquireReaderLock(-1);

                            if (_executionReport.ContainsKey(acctKey))
                            {
                                try
                                {
                                    Dictionary<string, ExecutionReport> execrpts = _executionReport[acctKey];

                                    for (int i = _executionReport_list[acctKey].Count - 1; i >= 0; i--)
                                    {
                                        string key2 = _executionReport_list[acctKey][i];
                                        execRept = execrpts[key2];
                                        execlist.Add(execRept);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _logManager.Error(this, ex);
                                }
                            }

                            _ExecReportLock.ReleaseReaderLock();
                        }

                    }

                    // Replies go out after all locks are released, in collected order, and only
                    // the last carries the final flag. An empty list produces no event.
                    for (int i = 0; i < execlist.Count; i++)
                    {
                        execRept = execlist[i];
                        if (i == execlist.Count - 1)
                        {
                            OnQueryExecutionReport?.Invoke(execRept, request.TxID, true);
                        }
                        else
                        {
                            OnQueryExecutionReport?.Invoke(execRept, request.TxID, false);
                        }
                    }
                    execlist.Clear();
                    
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        #endregion
    }
    #endregion
}
