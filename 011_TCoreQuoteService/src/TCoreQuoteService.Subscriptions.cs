/*
 * Wraps the _quoteApi object with logging and exception guards for symbol lookup, a generic
 * command call and subscribe/unsubscribe requests. The lookup and command methods call _quoteApi
 * directly. Each Sub/UnSub method does not call the API itself. It builds a QueueObject from a
 * numeric DataType code, a SubUnsubType of 1 (subscribe) or 2 (unsubscribe) and the request
 * fields, then adds it to the shared SubUnsubQueue. When _isConnected is true it then starts the
 * shared worker on the first request, or resumes it on later ones. Every public method catches and
 * logs its own exceptions, so callers never see a failure except through the log.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using TCQuoteWrapperAPILib;

using System.Security.Permissions;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {
        #region 
        /// <summary>
        /// Returns the string that _quoteApi.GetSymbolClassifications gives for the five filter
        /// arguments, passed through unchanged. The result is "" when _quoteApi is null or the call
        /// throws, so callers cannot tell a failure from an empty answer.
        /// </summary>
        public string GetSymbolClassifications(string Classify, string Exchange,string Symbol,string Month,string CallPut)
        {
            // Starts as the empty string so each early-out and failure path below still returns a
            // non-null value.
            string SymList = "";
            try
            {
                // This check only logs. Unlike DoSomething it does not return, so the _quoteApi
                // call below still runs while disconnected whenever _quoteApi is non-null.
                if (_isConnected == false)
                {
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService GetSymbolClassifications[{Classify},{Exchange},{Symbol},{Month},{CallPut}] fail, not conntected");
                }

                // With a null _quoteApi nothing is logged on this path, and the method falls
                // through to return "".
                if (_quoteApi != null)
                {
                    SymList = _quoteApi.GetSymbolClassifications(Classify, Exchange, Symbol, Month, CallPut);
                    _logManager.Info($"[{_shortID}] TCoreQuoteService GetSymbolClassifications[{Classify},{Exchange},{Symbol},{Month},{CallPut}]");
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the full ex.ToString() text and swallowed, and
                // SymList keeps whatever value it held: "" if the API call itself threw.
                _logManager.Error( $"[{_shortID}] TCoreQuoteService GetSymbolClassifications[{Classify},{Exchange},{Symbol},{Month},{CallPut}] Exception[{ex.ToString()}]");
            }

            return SymList;
        }

        /// <summary>
        /// Forwards a generic command to _quoteApi.DoSomething without going through SubUnsubQueue,
        /// so it runs on the caller's thread. It does nothing when disconnected or when _quoteApi
        /// is null. Param3 is not logged.
        /// </summary>
        public void DoSomething(int FuncType, int Param1, string Param2, object Param3)
        {
            try
            {
                // Returns early when disconnected, so the API is called only while _isConnected is
                // true and _quoteApi is non-null.
                if (_isConnected == false)
                {
                    _logManager.Info($"[{_shortID}] TCoreQuoteService DoSomething[{FuncType} {Param1} {Param2}] fail, not conntected");
                    return;
                }

                if (_quoteApi != null)
                {
                    // Param3 is a by-value parameter of this method. Any object the API assigns
                    // back through ref replaces only this local copy, and the caller's variable
                    // keeps its original reference.
                    _quoteApi.DoSomething(FuncType, Param1, Param2, ref Param3);
                    _logManager.Info($"[{_shortID}] TCoreQuoteService DoSomething[{FuncType} {Param1} {Param2}]");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] TCoreQuoteService DoSomething[{FuncType} {Param1} {Param2}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Queues a subscribe request with DataType 7 carrying Symbol and ExtParam. The request is
        /// queued whatever the connection state, but the worker is only started or resumed while
        /// connected. While disconnected the request is logged as if accepted and simply waits in
        /// SubUnsubQueue.
        /// </summary>
        public void SubUserDefine(string Symbol, string ExtParam)
        {
            try
            {
                if (_quoteApi != null)
                {
                    // A new QueueObject is built for every call. Two calls with the same Symbol
                    // therefore add two separate entries, and nothing here removes duplicates.
                    QueueObject theQueueObject = new QueueObject();
                    theQueueObject.DataType = 7;
                    theQueueObject.SubUnsubType = 1;
                    theQueueObject.Symbol = Symbol;
                    theQueueObject.ExtParam = ExtParam;
                    // The item is enqueued before the worker is started or resumed, so the request
                    // is already in the queue by the time the worker is woken.
                    SubUnsubQueue.Enqueue(theQueueObject);

                    // The worker is only touched while connected. A request made while
                    // disconnected stays in SubUnsubQueue, and nothing in this method wakes the
                    // worker for it later.
                    if (_isConnected == true)
                    {
                        // worker is shared by every Sub/UnSub method here. The first connected
                        // request creates and starts it, and each later one calls Resume on the
                        // same instance instead of creating another.
                        if (worker == null)
                        {
                            worker = new Worker();
                            worker.Start();
                        }
                        else
                        {
                            worker.Resume();
                        }
                    }

                    // This success log runs whether or not the worker was woken, so it records
                    // only that the request was queued.
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService SubUserDefine[{Symbol} {ExtParam}]");
                }
                else
                {
                    // With no _quoteApi the request is dropped entirely rather than queued, and
                    // only this log line records it.
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService SubUserDefine[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error( $"[{_shortID}] TCoreQuoteService SubUserDefine[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Mirrors SubUserDefine with SubUnsubType 2, so an unsubscribe uses the same DataType 7,
        /// Symbol and ExtParam fields as the matching subscribe.
        /// </summary>
        public void UnSubUserDefine(string Symbol, string ExtParam)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject theQueueObject = new QueueObject();
                    theQueueObject.DataType = 7; ;
                    theQueueObject.SubUnsubType = 2;
                    theQueueObject.Symbol = Symbol;
                    theQueueObject.ExtParam = ExtParam;
                    SubUnsubQueue.Enqueue(theQueueObject);

                    if (_isConnected == true)
                    {
                        if (worker == null)
                        {
                            worker = new Worker();
                            worker.Start();
                        }
                        else
                        {
                            worker.Resume();
                        }
                    }
                    // Unlike SubUserDefine's log, this line omits ExtParam, so two unsubscribes
                    // differing only in ExtParam look the same in the log.
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService UnSubUserDefine[{Symbol}]");
                }
                else
                {
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService UnSubUserDefine[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error( $"[{_shortID}] TCoreQuoteService UnSubUserDefine[{Symbol}] Exception[{ex.ToString()}]");
            }
        }


        /// <summary>
        /// Queues a subscribe with DataType 10 carrying the StartTime/EndTime range and an optional
        /// greeks type, which defaults to "". The times are passed through as given, with no
        /// ordering or range check, for example StartTime greater than EndTime.
        /// </summary>
        public void SubHistoryTick(string Symbol, int StartTime, int EndTime,string strGreeksType="")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject theQueueObject = new QueueObject();
                    theQueueObject.DataType = 10;
                    theQueueObject.SubUnsubType = 1;
                    theQueueObject.Symbol = Symbol;
                    theQueueObject.StartTime = StartTime;
                    theQueueObject.EndTime = EndTime;
                    theQueueObject.GreeksType = strGreeksType;
                    SubUnsubQueue.Enqueue(theQueueObject);

                    if (_isConnected == true)
                    {
                        if (worker == null)
                        {
                            worker = new Worker();
                            worker.Start();
                        }
                        else
                        {
                            worker.Resume();
                        }
                    }
                    // The log lines for this method are labelled SubVolT, not SubHistoryTick, so
                    // search the log under that name.
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService SubVolT[{Symbol}]");
                }
                else
                {
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService SubVolT[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error( $"[{_shortID}] TCoreQuoteService SubVolT[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Same request as SubHistoryTick with SubUnsubType 2. The Symbol, time range and
        /// GreeksType are copied so the unsubscribe can describe the same request as the subscribe.
        /// </summary>
        public void UnSubHistoryTick(string Symbol, int StartTime, int EndTime, string strGreeksType="")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject theQueueObject = new QueueObject();
                    theQueueObject.DataType = 10;
                    theQueueObject.SubUnsubType = 2;
                    theQueueObject.Symbol = Symbol;
                    theQueueObject.StartTime = StartTime;
                    theQueueObject.EndTime = EndTime;
                    theQueueObject.GreeksType = strGreeksType;
                    SubUnsubQueue.Enqueue(theQueueObject);

                    if (_isConnected == true)
                    {
                        if (worker == null)
                        {
                            worker = new Worker();
                            worker.Start();
                        }
                        else
                        {
                            worker.Resume();
                        }
                    }
                }
                else
                {
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService UnSubVolT[{Symbol}] fail, QuoteAPI is null");
                }

                // The success log sits outside the _quoteApi check and depends only on
                // _isConnected. A connected call with a null _quoteApi logs both the failure and
                // UnSubVolT, while a disconnected call that did enqueue logs nothing.
                if (_isConnected == true)
                {
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService UnSubVolT[{Symbol}]");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error( $"[{_shortID}] TCoreQuoteService UnSubVolT[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Queues a subscribe with DataType 9 for Symbol over StartTime to EndTime. It follows the
        /// same enqueue-then-wake order as the other Sub methods.
        /// </summary>
        public void SubVolK(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject theQueueObject = new QueueObject();
                    theQueueObject.DataType = 9;
                    theQueueObject.SubUnsubType = 1;
                    theQueueObject.Symbol = Symbol;
                    theQueueObject.StartTime = StartTime;
                    theQueueObject.EndTime = EndTime;
                    SubUnsubQueue.Enqueue(theQueueObject);

                    if (_isConnected == true)
                    {
                        if (worker == null)
                        {
                            worker = new Worker();
                            worker.Start();
                        }
                        else
                        {
                            worker.Resume();
                        }
                    }
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService SubVolK[{Symbol}]");
                }
                else
                {
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService SubVolK[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error( $"[{_shortID}] TCoreQuoteService SubVolK[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Unsubscribe counterpart of SubVolK, with DataType 9 and SubUnsubType 2 and the same time
        /// range fields.
        /// </summary>
        public void UnSubVolK(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject theQueueObject = new QueueObject();
                    theQueueObject.DataType = 9;
                    theQueueObject.SubUnsubType = 2;
                    theQueueObject.Symbol = Symbol;
                    theQueueObject.StartTime = StartTime;
                    theQueueObject.EndTime = EndTime;
                    SubUnsubQueue.Enqueue(theQueueObject);

                    if (_isConnected == true)
                    {
                        if (worker == null)
                        {
                            worker = new Worker();
                            worker.Start();
                        }
                        else
                        {
                            worker.Resume();
                        }
                    }
                }
                else
                {
                    _logManager.Info($"[{_shortID}] TCoreQuoteService UnSubVolK[{Symbol}] fail, QuoteAPI is null");
                }

                // As in UnSubHistoryTick, this log depends only on _isConnected, not on whether
                // anything was queued.
                if (_isConnected == true)
                {
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService UnSubVolK[{Symbol}]");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error( $"[{_shortID}] TCoreQuoteService UnSubVolK[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Queues a subscribe with DataType 1 that sets only Symbol. StartTime, EndTime, GreeksType
        /// and ExtParam are not assigned here.
        /// </summary>
        public void SubSymbol(string Symbol)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject theQueueObject = new QueueObject();
                    theQueueObject.DataType = 1;
                    theQueueObject.SubUnsubType = 1;
                    theQueueObject.Symbol = Symbol;
                    SubUnsubQueue.Enqueue(theQueueObject);

                    if (_isConnected == true)
                    {
                        if (worker == null)
                        {
                            worker = new Worker();
                            worker.Start();
                        }
                        else
                        {
                            worker.Resume();
                        }
                    }
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService SubSymbol[{Symbol}]");
                }
                else
                {
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService SubSymbol[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error( $"[{_shortID}] TCoreQuoteService SubSymbol[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Unsubscribe counterpart of SubSymbol: DataType 1 with SubUnsubType 2 and only Symbol
        /// set. It goes into the same queue, so it is handled in order after any earlier requests.
        /// </summary>
        public void UnSubSymbol(string Symbol)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject theQueueObject = new QueueObject();
                    theQueueObject.DataType = 1;
                    theQueueObject.SubUnsubType = 2;
                    theQueueObject.Symbol = Symbol;
                    SubUnsubQueue.Enqueue(theQueueObject);

                    if (_isConnected == true)
                    {
                        if (worker == null)
                        {
                            worker = new Worker();
                            worker.Start();
                        }
                        else
                        {
                            worker.Resume();
                        }
                    }
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService UnSubSymbol[{Symbol}]");
                }
                else
                {
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService UnSubSymbol[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error( $"[{_shortID}] TCoreQuoteService UnSubSymbol[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Queues a subscribe with DataType 6 for Symbol, with GreeksType defaulting to "". The
        /// greeks type is not included in the log line.
        /// </summary>
        public void SubGreeks(string Symbol, string GreeksType = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject theQueueObject = new QueueObject();
                    theQueueObject.DataType = 6;
                    theQueueObject.SubUnsubType = 1;
                    theQueueObject.Symbol = Symbol;
                    theQueueObject.GreeksType = GreeksType;
                    SubUnsubQueue.Enqueue(theQueueObject);

                    if (_isConnected == true)
                    {
                        if (worker == null)
                        {
                            worker = new Worker();
                            worker.Start();
                        }
                        else
                        {
                            worker.Resume();
                        }
                    }
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService SubGreeks[{Symbol}]");
                }
                else
                {
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService SubGreeks[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error( $"[{_shortID}] TCoreQuoteService SubGreeks[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Unsubscribe counterpart of SubGreeks. It passes the same GreeksType field, so a caller
        /// that subscribed with a non-default type would pass that type again here.
        /// </summary>
        public void UnSubGreeks(string Symbol, string GreeksType = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject theQueueObject = new QueueObject();
                    theQueueObject.DataType = 6;
                    theQueueObject.SubUnsubType = 2;
                    theQueueObject.Symbol = Symbol;
                    theQueueObject.GreeksType = GreeksType;
                    SubUnsubQueue.Enqueue(theQueueObject);

                    if (_isConnected == true)
                    {
                        if (worker == null)
                        {
                            worker = new Worker();
                            worker.Start();
                        }
                        else
                        {
                            worker.Resume();
                        }
                    }
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService UnSubGreeks[{Symbol}]");
                }
                else
                {
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService UnSubGreeks[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error( $"[{_shortID}] TCoreQuoteService UnSubGreeks[{Symbol}] Exception[{ex.ToString()}]");
            }
        }
        
        /// <summary>
        /// Queues a subscribe whose DataType is 0x2BC (700 decimal), with a StartTime/EndTime
        /// range. It is the only code in this file written in hex, so compare it against the other
        /// DataType values as 700.
        /// </summary>
        public void Sub1Sec(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject theQueueObject = new QueueObject();
                    theQueueObject.DataType = 0x2BC;
                    theQueueObject.SubUnsubType = 1;
                    theQueueObject.Symbol = Symbol;
                    theQueueObject.StartTime = StartTime;
                    theQueueObject.EndTime = EndTime;
                    SubUnsubQueue.Enqueue(theQueueObject);


                    if (_isConnected == true)
                    {
                        if (worker == null)
                        {
                            worker = new Worker();
                            worker.Start();
                        }
                        else
                        {
                            worker.Resume();
                        }
                    }
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService Sub1Sec[{Symbol}]");
                }
                else
                {
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService Sub1Sec[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error( $"[{_shortID}] TCoreQuoteService Sub1Sec[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Queues a subscribe with DataType 2 and a StartTime/EndTime range. Apart from the code
        /// and the log label, it is identical to SubPriceList, which uses DataType 3.
        /// </summary>
        public void SubMatchList(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject theQueueObject = new QueueObject();
                    theQueueObject.DataType = 2;
                    theQueueObject.SubUnsubType = 1;
                    theQueueObject.Symbol = Symbol;
                    theQueueObject.StartTime = StartTime;
                    theQueueObject.EndTime = EndTime;
                    SubUnsubQueue.Enqueue(theQueueObject);

                    if (_isConnected == true)
                    {
                        if (worker == null)
                        {
                            worker = new Worker();
                            worker.Start();
                        }
                        else
                        {
                            worker.Resume();
                        }
                    }
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService SubMatchList[{Symbol}]");
                }
                else
                {
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService SubMatchList[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error( $"[{_shortID}] TCoreQuoteService SubMatchList[{Symbol}] Exception[{ex.ToString()}]");
            }
        }


        /// <summary>
        /// Unsubscribe counterpart of Sub1Sec. It must use the same 0x2BC code so the request
        /// matches the subscription it undoes.
        /// </summary>
        public void UnSub1Sec(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject theQueueObject = new QueueObject();
                    theQueueObject.DataType = 0x2BC;
                    theQueueObject.SubUnsubType = 2;
                    theQueueObject.Symbol = Symbol;
                    theQueueObject.StartTime = StartTime;
                    theQueueObject.EndTime = EndTime;
                    SubUnsubQueue.Enqueue(theQueueObject);

                    if (_isConnected == true)
                    {
                        if (worker == null)
                        {
                            worker = new Worker();
                            worker.Start();
                        }
                        else
                        {
                            worker.Resume();
                        }
                    }
                    _logManager.Info($"[{_shortID}] TCoreQuoteService UnSub1Sec[{Symbol}]");
                }
                else
                {
                    _logManager.Info($"[{_shortID}] TCoreQuoteService UnSub1Sec[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] TCoreQuoteService UnSub1Sec[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Unsubscribe counterpart of SubMatchList, with DataType 2 and SubUnsubType 2. It carries
        /// the same time range fields and logs its success inside the _quoteApi branch.
        /// </summary>
        public void UnSubMatchList(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject theQueueObject = new QueueObject();
                    theQueueObject.DataType = 2;
                    theQueueObject.SubUnsubType = 2;
                    theQueueObject.Symbol = Symbol;
                    theQueueObject.StartTime = StartTime;
                    theQueueObject.EndTime = EndTime;
                    SubUnsubQueue.Enqueue(theQueueObject);

                    if (_isConnected == true)
                    {
                        if (worker == null)
                        {
                            worker = new Worker();
                            worker.Start();
                        }
                        else
                        {
                            worker.Resume();
                        }
                    }
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService UnSubMatchList[{Symbol}]");
                }
                else
                {
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService UnSubMatchList[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error( $"[{_shortID}] TCoreQuoteService UnSubMatchList[{Symbol}] Exception[{ex.ToString()}]");
            }
        }

        /// <summary>
        /// Queues a subscribe with DataType 3 and a StartTime/EndTime range, following the same
        /// null check, enqueue and conditional worker wake-up as the other Sub methods.
        /// </summary>
        public void SubPriceList(string Symbol, int StartTime, int EndTime)
        {
            try
            {
                if (_quoteApi != null)
                {
                    QueueObject theQueueObject = new QueueObject();
                    theQueueObject.DataType = 3;
                    theQueueObject.SubUnsubType = 1;
                    theQueueObject.Symbol = Symbol;
                    theQueueObject.StartTime = StartTime;
                    theQueueObject.EndTime = EndTime;
                    SubUnsubQueue.Enqueue(theQueueObject);

                    if (_isConnected == true)
                    {
                        if (worker == null)
                        {
                            worker = new Worker();
                            worker.Start();
                        }
                        else
                        {
                            worker.Resume();
                        }
                    }
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService SubPriceList[{Symbol}]");
                }
                else
                {
                    _logManager.Info( $"[{_shortID}] TCoreQuoteService SubPriceList[{Symbol}] fail, QuoteAPI is null");
                }
            }
            catch (Exception ex)
            {
                _logManager.Error( $"[{_shortID}] TCoreQuoteService SubPriceList[{Symbol}] Exception[{ex.ToString()}]");
            }
        }
        #endregion
    }
}
