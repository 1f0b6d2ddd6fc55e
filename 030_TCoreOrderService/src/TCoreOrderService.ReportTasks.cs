/*
 * Answers report queries and routes trade reports through two dedicated event services for the
 * trading order service. FeedReportReset builds a work set whose tasks all run
 * OnReportWorkSetTask, and a report store whose tasks all run OnReportStoreTask. The work-set task
 * wraps incoming reports and commands in store contexts and feeds them to the store. The store
 * task saves them through the Store methods and then raises the matching events or calls a Reply
 * method. Reply methods read the shared per-account dictionaries of filled, execution and hedge
 * pool reports, taking reader locks on the filled and execution collections, and answer through
 * the request callback or the OnHedgePool event; DoReportReset clears those collections under
 * writer locks before raising OnReportReset.
 */
namespace TCoreOrderService
{
    using Puzzle.Interfaces.Infrastructure;
    using Puzzle.Predefine.Constants;
    using Puzzle.Predefine.Domains.Services.Order;
    using Puzzle.Predefine.Domains.Services.Quote;
    using Puzzle.Predefine.Interfaces;
    using Puzzle.Predefine.Interfaces.Infrastructure;
    using Puzzle.Predefine.Interfaces.Services.Order;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// 交易下單服務實作層
    /// </summary>
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// 回應成交要求
        /// </summary>
        /// <param name="request">請求物件</param>
        private void ReplyFilledReport(ReportRequest request)
        {
            // Any exception is only traced, including one thrown by the callback itself, so the
            // caller gets no reply when the method fails.
            try
            {
                Action<object> callback = request.Callback;
                // The list goes to the callback even when it stays empty, for example when the
                // account key has no stored reports, so a set callback is answered even when
                // nothing matches.
                List<FilledReport> response = new List<FilledReport>();
                if (callback != null)
                {
                    // An empty account key, as tested by IsEmptyAccountAccountKey, means every
                    // account is searched; otherwise only that key's dictionary is read.
                    string accntKey = request.ToAccountKey();
                    if (ReportRequest.IsEmptyAccountAccountKey(accntKey))
                    {
                        // Each report is added one step late: a pass first adds the previous
                        // match, then decides whether the current report becomes the held one.
                        // Trace with A (future), B (option), C (future) and a future filter: A is
                        // held, B adds A and is skipped, C is held, and the end of the loop adds
                        // C, giving [A, C].
                        FilledReport lastFilledReport = null;
                        // A timeout of -1 waits without limit; the release comes after the catch,
                        // so the lock is given back even when the loop throws.
                        this._FillReportLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (KeyValuePair<string, Dictionary<string, FilledReport>> item in this._filledReports)
                            {
                                foreach (KeyValuePair<string, FilledReport> filledReport in item.Value)
                                {
                                    // Contains stops a held report from being added twice, since
                                    // lastFilledReport is not reset between accounts and was
                                    // already added when the previous account's loop ended.
                                    if ((lastFilledReport != null) && !response.Contains(lastFilledReport))
                                    {
                                        response.Add(lastFilledReport);
                                    }
                                    // SymbolType.Undefined means no filter on symbol type.
                                    if (request.SymbolType != SymbolType.Undefined)
                                    {
                                        if (!request.SymbolType.Equals(filledReport.Value.SymbolType))
                                        {
                                            continue;
                                        }
                                    }
                                    // Only reports that pass the symbol type filter reach here, so
                                    // a skipped report never becomes the held one.
                                    lastFilledReport = filledReport.Value;
                                }
                                // Flushes the report still held after an account's loop; without
                                // this step the last match of the final account would be lost.
                                if ((lastFilledReport != null) && !response.Contains(lastFilledReport))
                                {
                                    response.Add(lastFilledReport);
                                }
                            }
                        }   
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        this._FillReportLock.ReleaseReaderLock();
                    }
                    else if (this._filledReports.ContainsKey(accntKey))
                    {
                        // Same late-add pattern as the all-accounts branch, limited to the one
                        // account's dictionary.
                        FilledReport lastFilledReport = null;
                        this._FillReportLock.AcquireReaderLock(-1);
                        try
                        {
                            foreach (KeyValuePair<string, FilledReport> filledReport in this._filledReports[accntKey])
                            {
                                if ((lastFilledReport != null) && !response.Contains(lastFilledReport))
                                {
                                    response.Add(lastFilledReport);
                                }
                                if (request.SymbolType != SymbolType.Undefined)
                                {
                                    if (!request.SymbolType.Equals(filledReport.Value.SymbolType))
                                    {
                                        continue;
                                    }
                                }
                                lastFilledReport = filledReport.Value;
                            }
                            if ((lastFilledReport != null) && !response.Contains(lastFilledReport))
                            {
                                response.Add(lastFilledReport);
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        this._FillReportLock.ReleaseReaderLock();
                    }
                    if (callback != null)
                    {
                        // The callback receives a List<FilledReport> passed as object, so callers
                        // must cast it back to that type.
                        callback(response);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 回應避險池報告要求
        /// </summary>
        /// <param name="request">請求物件</param>
        private void ReplyHedgePool(Command.HedgePoolRequestCommand request)
        {
            // With no subscriber nothing is sent, not even an empty answer.
            if (this.OnHedgePool != null)
            {
                string key = request.ToAccountKey();
                if (ReportRequest.IsEmptyAccountAccountKey(key))
                {
                    // Each pool is raised one step late so the flag can be true on the final one:
                    // pools P1, P2, P3 yield (P1, false), (P2, false), (P3, true). With no pools
                    // at all, no event fires.
                    HedgePool lastHedgePool = null;
                    // lastHedgePool spans all accounts, so only the very last pool of the last
                    // account carries true.
                    foreach (KeyValuePair<string, Dictionary<string, HedgePool>> kvAccnt in this._hedgePools)
                    {
                        foreach (KeyValuePair<string, HedgePool> kvHedgePool in kvAccnt.Value)
                        {
                            if (lastHedgePool != null)
                            {
                                // request.TxID ties every event to this request, whereas the store
                                // task's updates pass an empty string instead.
                                OnHedgePool?.Invoke(lastHedgePool, request.TxID, false);
                            }
                            lastHedgePool = kvHedgePool.Value;
                        }
                    }
                    if (lastHedgePool != null)
                    {
                        OnHedgePool?.Invoke(lastHedgePool, request.TxID, true);
                    }
                }
                else if (this._hedgePools.ContainsKey(key))
                {
                    // Single-account form of the same pattern; a key with no entry in _hedgePools
                    // produces no event.
                    HedgePool lastHedgePool = null;
                    foreach (KeyValuePair<string, HedgePool> kvHedgePool in this._hedgePools[key])
                    {
                        if (lastHedgePool != null)
                        {
                            OnHedgePool?.Invoke(lastHedgePool, request.TxID, false);
                        }
                        lastHedgePool = kvHedgePool.Value;
                    }
                    if (lastHedgePool != null)
                    {
                        OnHedgePool?.Invoke(lastHedgePool, request.TxID, true);
                    }
                }
            }
        }

        /// <summary>
        /// 回應報點要求
        /// </summary>
        /// <param name="request">請求物件</param>
        private void ReplyActiveReport(ReportRequest request)
        {
            try
            {
                Action<object> callback = request.Callback;
                // A HashSet is used because the held report can be added more than once, since an
                // inactive report does not replace it; the set keeps one copy of each.
                HashSet<ExecutionReport> response = new HashSet<ExecutionReport>();
                if (callback != null)
                {
                    string accntKey = request.ToAccountKey();
                    if (ReportRequest.IsEmptyAccountAccountKey(accntKey))
                    {
                        this._ExecReportLock.AcquireReaderLock(-1);
                        try
                        {
                            // A report is held only if it passes the symbol list, the symbol type
                            // and IsActive, and it is added when the next symbol-list match
                            // arrives or the account's loop ends. Trace with active A, inactive B,
                            // active C and no filters: B adds A and keeps A held, C adds A again
                            // (the set drops it) and holds C, and the end adds C, giving {A, C}.
                            ExecutionReport lastExecutionReport = null;
                            foreach (KeyValuePair<string, Dictionary<string, ExecutionReport>> item in this._executionReport)
                            {
                                foreach (KeyValuePair<string, ExecutionReport> executionReport in item.Value)
                                {
                                    // A null Symbols list means no symbol filter; reports outside
                                    // a given list are skipped before the held report is added.
                                    if ((request.Symbols == null) || request.Symbols.Contains(executionReport.Value.Symbol))
                                    {
                                        if (lastExecutionReport != null)
                                        {
                                            response.Add(lastExecutionReport);
                                        }
                                        if (request.SymbolType != SymbolType.Undefined)
                                        {
                                            if (!request.SymbolType.Equals(executionReport.Value.SymbolType))
                                            {
                                                continue;
                                            }
                                        }
                                        if (executionReport.Value.IsActive)
                                        {
                                            lastExecutionReport = executionReport.Value;
                                        }
                                    }
                                }
                                if (lastExecutionReport != null)
                                {
                                    response.Add(lastExecutionReport);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        this._ExecReportLock.ReleaseReaderLock();
                    }
                    else
                    {
                        // Starts with the request's own key; it is replaced below when the account
                        // is a group.
                        List<string> accountKeys = new List<string>();
                        accountKeys.Add(accntKey);
                        // The key for _accounts is built as BrokerID-Account, a different form
                        // from the exchange-qualified key used for the report dictionaries.
                        string accountKey = request.BrokerID + "-" + request.Account;
                        if (this._accounts.ContainsKey(accountKey))
                        {
                            // For a group account, the group's own key is dropped and each
                            // sub-account's key is built with the request's exchange. A group with
                            // no sub-accounts therefore returns an empty set.
                            if (this._accounts[accountKey].AccountGroupType == AccountGroupType.Group)
                            {
                                accountKeys.Clear();
                                foreach (SubAccount account in this._accounts[accountKey].SubAccounts)
                                {
                                    string accntKey_ = string.Format(PuzzleConstant.AccountKeyFormat, request.Exchange, account.BrokerId, account.AccountId);
                                    accountKeys.Add(accntKey_);
                                }
                            }
                        }

                        // The held report carries across accounts, so a report held at the end of
                        // one account is added again at the next account's first match, and the
                        // set drops the copy.
                        ExecutionReport lastExecutionReport = null;
                        foreach (string accountKey_ in accountKeys)
                        {
                            // The reader lock is taken and released once per account key,
                            // including keys absent from _executionReport. The release sits
                            // outside the try, so it still runs after a logged exception.
                            this._ExecReportLock.AcquireReaderLock(-1);
                            if (this._executionReport.ContainsKey(accountKey_))
                            {
                                try
                                {
                                    foreach (KeyValuePair<string, ExecutionReport> executionReport in this._executionReport[accountKey_])
                                    {
                                        if ((request.Symbols == null) || request.Symbols.Contains(executionReport.Value.Symbol))
                                        {
                                            if (lastExecutionReport != null)
                                            {
                                                response.Add(lastExecutionReport);
                                            }
                                            if (request.SymbolType != SymbolType.Undefined)
                                            {
                                                if (!request.SymbolType.Equals(executionReport.Value.SymbolType))
                                                {
                                                    continue;
                                                }
                                            }
                                            if (executionReport.Value.IsActive)
                                            {
                                                lastExecutionReport = executionReport.Value;
                                            }
                                        }
                                    }
                                    if (lastExecutionReport != null)
                                    {
                                        response.Add(lastExecutionReport);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _logManager.Error(this, ex);
                                }
                            }
                            this._ExecReportLock.ReleaseReaderLock();
                        }
                    }
                    if (callback != null)
                    {
                        // The callback receives a HashSet<ExecutionReport>, so the order of the
                        // reports is not kept.
                        callback(response);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 聯播報點重置
        /// </summary>
        /// <param name="serviceGUID">服務識別碼</param>
        private void FeedReportReset(string serviceGUID)
        {
            try
            {
                // One GUID is shared by both service IDs, so a reset replaces the work set and the
                // report store together under fresh names.
                string guid = Guid.NewGuid().ToString();
                // The previous work set, if any, is destroyed before the new one is fetched; on
                // the first call the ID is empty and nothing is destroyed.
                if (!string.IsNullOrEmpty(this._orderWorkSetID))
                {
                    this._dsFactor.DestroyDedicatedEventService(this._orderWorkSetID);
                }
                this._orderWorkSetID = guid + "TCoreOrderService_workSet";
                IDedicatedEventService orderWorkSet = this._dsFactor.FetchDedicatedEventService(this._orderWorkSetID);
                // Each task maps one context type to the same handler, which then dispatches on
                // the value's runtime type; a context type not registered here has no task in the
                // work set.
                orderWorkSet.AddTask("OnReportWorkSetTask1", typeof(PositionCommandWorkSetContext), OnReportWorkSetTask);
                orderWorkSet.AddTask("OnReportWorkSetTask2", typeof(OrderCommandWorkSetContext), OnReportWorkSetTask);
                orderWorkSet.AddTask("OnReportWorkSetTask3", typeof(ExecutionReportWorkSetDataContext), OnReportWorkSetTask);
                orderWorkSet.AddTask("OnReportWorkSetTask4", typeof(FilledReportWorkSetDataContext), OnReportWorkSetTask);
                orderWorkSet.AddTask("OnReportWorkSetTask5", typeof(MarginCommandWorkSetContext), this.OnReportWorkSetTask);
                orderWorkSet.AddTask("OnReportWorkSetTask6", typeof(Context.HedgePoolCommandWorkSetContext), this.OnReportWorkSetTask);
                orderWorkSet.AddTask("OnReportWorkSetTask7", typeof(StrategyReportWorkSetDataContext), this.OnReportWorkSetTask);
                // The field is pointed at the new service only after all seven tasks are added.
                this._orderWorkSet = orderWorkSet;
                if (!string.IsNullOrEmpty(this._reportStoreID))
                {
                    this._dsFactor.DestroyDedicatedEventService(this._reportStoreID);
                }
                this._reportStoreID = guid + "TCoreOrderService_querySet";
                // Unlike the work set, the store is fetched with a second argument of 1.
                this._reportStore = this._dsFactor.FetchDedicatedEventService(this._reportStoreID, 1);
                // All eight store tasks run OnReportStoreTask. Both request contexts and the
                // contexts fed by OnReportWorkSetTask land here.
                this._reportStore.AddTask("OnReportStoreTask1", typeof(ReportCommandContext), OnReportStoreTask);
                this._reportStore.AddTask("OnReportStoreTask2", typeof(ExecutionReportStoreDataContext), OnReportStoreTask);
                this._reportStore.AddTask("OnReportStoreTask3", typeof(ReportResetContext), OnReportStoreTask);
                this._reportStore.AddTask("OnReportStoreTask4", typeof(PositionCommandStoreContext), OnReportStoreTask);
                this._reportStore.AddTask("OnReportStoreTask5", typeof(FilledReportStoreDataContext), OnReportStoreTask); 
                this._reportStore.AddTask("OnReportStoreTask6", typeof(MarginCommandStoreContext), OnReportStoreTask);
                this._reportStore.AddTask("OnReportStoreTask7", typeof(Context.HedgePoolCommandStoreContext), OnReportStoreTask);
                this._reportStore.AddTask("OnReportStoreTask8", typeof(StrategyReportStoreDataContext), OnReportStoreTask);
            }
            catch (Exception ex)
            {
                // A failure part way through leaves the old services destroyed and the new ones
                // only partly registered; the error is only traced.
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 回報重置
        /// </summary>
        private void DoReportReset()
        {
            // _executionReport is cleared first, outside both locks. The other collections are
            // cleared under their own writer locks, and a timeout of -1 waits without limit.
            this._executionReport.Clear();
            this._FillReportLock.AcquireWriterLock(-1);
            this._filledReports.Clear();
            this._FillReportLock.ReleaseWriterLock();
            this._ExecReportLock.AcquireWriterLock(-1);
            this._executionReport_all.Clear();
            this._executionReport_list.Clear();
            this._executionReport_list_all.Clear();
            this._ExecReportLock.ReleaseWriterLock();
            // Subscribers are told only after every collection is emptied, so a handler that
            // requests reports sees none of the old ones.
            if (this.OnReportReset != null)
            {
                this.OnReportReset();
            }
        }

        /// <summary>
        /// 處理報點儲存任務
        /// </summary>
        /// <param name="key">報點儲存識別碼</param>
        /// <param name="value">報點儲存回報資訊</param>
        /// <param name="cache">上下文快取物件</param>
        /// <param name="shareCache">上下文共享快取物件</param>
        private void OnReportStoreTask(string key, object value, Dictionary<string, object> cache, Dictionary<string, object> shareCache)
        {
            // The branches test the runtime type in order and the first match wins; a value that
            // no branch matches is ignored.
            if (value is FilledReport)//回報成交
            {
                FilledReport filledReport = (FilledReport)value;
                this.StoreFilledReport(filledReport);
                if (this.OnFilledReport != null)
                {
                    // Stored updates carry an empty string where request replies carry a
                    // transaction ID; IsLast comes from the report itself.
                    this.OnFilledReport(filledReport, string.Empty, filledReport.IsLast);
                }
            }
            else if (value is StrategyReport)//策略報告
            {
                // StrategyReport is tested before ExecutionReport because it is also an
                // ExecutionReport, as its conversion in OnReportWorkSetTask shows. Tested later,
                // it would be taken by the execution branch and raise OnExecutionReport instead.
                StrategyReport statReport = (StrategyReport)value;
                this.StoreExecutionReport(statReport);
                if (this.OnStrategyReport != null)
                {
                    this.OnStrategyReport(statReport, statReport.Strategy, statReport.IsLast);
                }
            }
            else if (value is ExecutionReport)//回報報點
            {
                ExecutionReport executionReport = (ExecutionReport)value;
                this.StoreExecutionReport(executionReport);
                if (this.OnExecutionReport != null)
                {
                    this.OnExecutionReport(executionReport, string.Empty, executionReport.IsLast);
                }
            }
            else if (value is ReportRequest)
            {
                ReportRequest request;
                if ((request = (value as ReportRequest)) != null)
                {
                    // Only these four commands are answered; a ReportRequest with any other
                    // command is dropped without a reply.
                    if (request.Command.Equals(ReportCommand.StrategyReportRequest))
                    {
                        this.ReplyStrategyReport(request);
                    }
                    else if (request.Command.Equals(ReportCommand.ExecutionReportRequest))//回報報點要求
                    {
                        this.ReplyExecutionReport(request);
                    }
                    else if (request.Command.Equals(ReportCommand.FilledReportRequest))//回報成交要求
                    {
                        this.ReplyFilledReport(request);
                    }
                    else if (request.Command.Equals(ReportCommand.ActvieReportRequest))//回報活動中要求
                    {
                        this.ReplyActiveReport(request);
                    }
                }
            }
            else if (value is AddAccountPositionCommand)//更新部位指令
            {
                AddAccountPositionCommand addPositionCMD = (AddAccountPositionCommand)value;
                // StorePosition returns the stored position or null; when it returns null, no
                // event is raised.
                Position addedPosition = this.StorePosition(addPositionCMD.Position);
                if (addedPosition != null)
                {
                    // Positions whose update type is Sim go to the group-account event; all other
                    // positions go to OnPosition.
                    if (addedPosition.iUpdateType == (int)RtnPosiType.Sim)
                    {
                        if (this.OnGrpAcctPosition != null)
                        {
                            this.OnGrpAcctPosition(addedPosition, string.Empty, addPositionCMD.isLast);
                        }
                    }
                    else
                    {
                        if (this.OnPosition != null)
                        {
                            this.OnPosition(addedPosition, string.Empty, addPositionCMD.isLast);
                        }
                    }
                }
            }
            else if (value is RemoveAccountPositionsCommand)//刪除部位指令
            {
                RemoveAccountPositionsCommand removePositionCMD = (RemoveAccountPositionsCommand)value;
                // Positions are removed before the event fires, so handlers see a store that no
                // longer holds them.
                this.RemovePositions(removePositionCMD);
                if (removePositionCMD.IsGroupAccount)
                {
                    if (this.OnGrpAcctPositionRemove != null)
                    {
                        this.OnGrpAcctPositionRemove(removePositionCMD.Exchange, removePositionCMD.BrokerID, removePositionCMD.AccountID, removePositionCMD.Symbols);
                    }
                }
                else
                {
                    if (this.OnPositionRemove != null)
                    {
                        this.OnPositionRemove(removePositionCMD.Exchange, removePositionCMD.BrokerID, removePositionCMD.AccountID, removePositionCMD.Symbols);
                    }
                }
            }
            else if (value is AccountUpdateCommand)//帳戶更新指令
            {
                // Only a flag is set here; no event is raised in this method.
                this.bFireAccountUpdate = true;
            }
            else if (value is UpdatePositionTrackerCommand)//更新部位指令
            {
                UpdatePositionTrackerCommand updatePositionCMD = (UpdatePositionTrackerCommand)value;
                this.SendPositionTracker(updatePositionCMD.ObjPositionTracker);
            }
            else if (value is PositionRequestCommand)//部位請求
            {
                PositionRequestCommand request;
                TCTradeWrapperAPILib.adiPositionTracker tracker;
                if ((request = (value as PositionRequestCommand)) != null)
                {
                    // Group accounts are answered from the group position store alone. A plain
                    // account also gets a fresh tracker, read from the trade API after its
                    // positions are sent.
                    if (request.IsGroupAccount)
                    {
                        this.ReplyGrpAcctPosition(request);
                    }
                    else
                    {
                        this.ReplyPosition(request);
                        // A new tracker object is filled by GetPositionTracker and sent the same
                        // way as the tracker carried by an UpdatePositionTrackerCommand.
                        tracker = new TCTradeWrapperAPILib.adiPositionTracker();
                        this._tradeApi.GetPositionTracker(tracker);
                        this.SendPositionTracker(tracker);
                    }
                }
            }
            else if (value is AddAccountMarginCommand)//帳戶保證金更新指令
            {
                AddAccountMarginCommand addMarginCMD;
                BalanceMargin margin;
                if ((addMarginCMD = (value as AddAccountMarginCommand)) != null)
                {
                    // Real-time margins are stored and broadcast. Query answers (account data type
                    // 5) go only to the one caller waiting on that account key.
                    if (addMarginCMD.Margin.MarginDataType == MarginDataType.RealTime)
                    {
                        margin = this.StoreMargin(addMarginCMD.Margin);
                        if (margin != null)
                        {
                            if (this.OnBalanceMargin != null)
                            {
                                this.OnBalanceMargin(margin, string.Empty, true);
                            }
                        }
                    }
                    else if (addMarginCMD.Margin.MarginDataType == MarginDataType.Query)
                    {
                        // The callback is taken and removed under the lock, then invoked outside
                        // it. One reply therefore answers all waiting callers once, and a reply
                        // with no waiting entry is dropped.
                        Action<object> responseAction = null;
                        lock (this._queryMarginCallback)
                        {
                            if (this._queryMarginCallback.ContainsKey(addMarginCMD.Margin.ToAccountKey()))
                            {
                                responseAction = this._queryMarginCallback[addMarginCMD.Margin.ToAccountKey()];
                                this._queryMarginCallback.Remove(addMarginCMD.Margin.ToAccountKey());
                            }
                        }
                        if (responseAction != null)
                        {
                            // Each caller receives a clone rather than the command's own margin
                            // object.
                            responseAction(addMarginCMD.Margin.clone());
                        }
                    }
                }
            }
            else if (value is MarginRequestCommand)//保證金請求
            {
                MarginRequestCommand marginRequestCMD;
                if ((marginRequestCMD = (value as MarginRequestCommand)) != null)
                {
                    if (marginRequestCMD.CommandType == MarginCommandType.MarginQuery)
                    {
                        _logManager.Info($"[{marginRequestCMD.BrokerID}] TCoreOrderService_tradeApi.QueryAccountData ACCOUNT_DATA_TYPE_MARGIN: BrokerID:{marginRequestCMD.BrokerID} AccountID:{marginRequestCMD.AccountID}");
                        // A new API query goes out on every MarginQuery, even while one is pending
                        // for the same key. With two queries pending, the first reply invokes both
                        // combined callbacks and removes the entry, and the second reply finds no
                        // entry.
                        this._tradeApi.QueryAccountData(5, marginRequestCMD.BrokerID, marginRequestCMD.AccountID);
                        lock (this._queryMarginCallback)
                        {
                            // While a query is pending for an account key, later queries add their
                            // callbacks to the pending one, so the reply reaches every caller.
                            if (!this._queryMarginCallback.ContainsKey(marginRequestCMD.ToAccountKey()))
                            {
                                this._queryMarginCallback[marginRequestCMD.ToAccountKey()] = marginRequestCMD.Callback;
                            }
                            else
                            {
                                // += combines the delegates into one multicast Action<object>,
                                // which invokes them in the order they were added.
                                this._queryMarginCallback[marginRequestCMD.ToAccountKey()] += marginRequestCMD.Callback;
                            }
                        }
                    }
                    else if (marginRequestCMD.CommandType == MarginCommandType.MarginRequest)
                    {
                        // MarginRequest is answered from stored margins without calling the trade
                        // API.
                        this.ReplyMargin(marginRequestCMD);
                    }
                }
            }
            else if (value is Command.HedgePoolRequestCommand)//避險池報告要求
            {
                Command.HedgePoolRequestCommand hpRequestCMD;
                if ((hpRequestCMD = (value as Command.HedgePoolRequestCommand)) != null)
                {
                    this.ReplyHedgePool(hpRequestCMD);
                }
            }
            else if (value is Command.AddHedgePoolCommand)//帳戶避險池報告更新指令
            {
                Command.AddHedgePoolCommand addHPCMD;
                HedgePool hp;
                if ((addHPCMD = (value as Command.AddHedgePoolCommand)) != null)
                {
                    // StoreHedgePool returns the stored pool or null; only a non-null result is
                    // broadcast, with an empty transaction ID and last set to true.
                    hp = this.StoreHedgePool(addHPCMD.HedgePool);
                    if (hp != null)
                    {
                        if (this.OnHedgePool != null)
                        {
                            this.OnHedgePool(hp, string.Empty, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 處理報點集合任務
        /// </summary>
        /// <param name="key">報點集合識別碼</param>
        /// <param name="value">報點集合回報資訊</param>
        /// <param name="cache">上下文快取物件</param>
        /// <param name="shareCache">上下文共享快取物件</param>
        private void OnReportWorkSetTask(string key, object value, Dictionary<string, object> cache, Dictionary<string, object> shareCache)
        {
            // Converts work-set values into report-store contexts and feeds them to _reportStore,
            // where OnReportStoreTask does the storing and raises the events. Order data is the
            // one kind acted on here directly.
            FilledReport filledReport;
            FilledReportStoreDataContext filledReportQueryReceived;
            if ((filledReport = (value as FilledReport)) != null)
            {
                filledReportQueryReceived = new FilledReportStoreDataContext()
                {
                    Key = filledReport.ToChannelKey(),
                    Value = filledReport
                };
                this._reportStore.Feed(filledReportQueryReceived);
                return;
            }

            // StrategyReport must be tested before ExecutionReport, because the as-conversion
            // below shows it is one. The early returns keep a report from being fed twice.
            StrategyReport statReport;
            StrategyReportStoreDataContext statReportQueryReceived;
            if ((statReport = (value as StrategyReport)) != null)
            {
                statReportQueryReceived = new StrategyReportStoreDataContext()
                {
                    Key = (statReport as ExecutionReport).ToChannelKey(),
                    Value = statReport
                };
                this._reportStore.Feed(statReportQueryReceived);
                return;
            }

            // A value that none of these branches matches is dropped without a log entry.
            ExecutionReport executionReport;
            ExecutionReportStoreDataContext executionReportQueryReceived;
            if ((executionReport = (value as ExecutionReport)) != null)
            {
                executionReportQueryReceived = new ExecutionReportStoreDataContext()
                {
                    Key = executionReport.ToChannelKey(),
                    Value = executionReport
                };
                this._reportStore.Feed(executionReportQueryReceived);
            }
            else if (value is AddAccountPositionCommand)//更新部位指令
            {
                // Position and account commands keep the work-set key they arrived with, while
                // reports, margins and hedge pools are keyed from their own data.
                PositionCommandStoreContext cmdQueryReceived = new PositionCommandStoreContext()
                {
                    Key = key,
                    Value = value
                };
                this._reportStore.Feed(cmdQueryReceived);
            }
            else if (value is RemoveAccountPositionsCommand)//刪除部位指令
            {
                PositionCommandStoreContext cmdQueryReceived = new PositionCommandStoreContext()
                {
                    Key = key,
                    Value = value
                };
                this._reportStore.Feed(cmdQueryReceived);
            }
            else if (value is AccountUpdateCommand)//帳戶更新指令
            {
                PositionCommandStoreContext cmdQueryReceived = new PositionCommandStoreContext()
                {
                    Key = key,
                    Value = value
                };
                this._reportStore.Feed(cmdQueryReceived);
            }
            else if (value is UpdatePositionTrackerCommand)//更新部位指令
            {
                PositionCommandStoreContext cmdQueryReceived = new PositionCommandStoreContext()
                {
                    Key = key,
                    Value = value
                };
                this._reportStore.Feed(cmdQueryReceived);
            }
            else if (value is OrderData)//產生側撐單
            {
                // Order data is sent straight out and never reaches the report store.
                this.DoSendOrder(value as OrderData);
            }
            else if (value is AddAccountMarginCommand)
            {
                AddAccountMarginCommand cmd = (value as AddAccountMarginCommand);
                MarginCommandStoreContext cmdQueryReceived = new MarginCommandStoreContext()
                {
                    Key = cmd.Margin.ToChannelKey(),
                    Value = cmd
                };
                this._reportStore.Feed(cmdQueryReceived);
            }
            else if (value is Command.AddHedgePoolCommand)//更新避險池指令
            {
                Command.AddHedgePoolCommand cmd = (value as Command.AddHedgePoolCommand);
                Context.HedgePoolCommandStoreContext cmdQueryReceived = new Context.HedgePoolCommandStoreContext()
                {
                    Key = cmd.HedgePool.ReportID,
                    Value = cmd
                };
                this._reportStore.Feed(cmdQueryReceived);
            }
        }
    }
}
