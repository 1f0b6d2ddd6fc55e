/*
 * Moves pending quote and Greeks updates out of shared static queues and feeds converted results
 * into the quote work set, and defines the event-context types that carry typed values through
 * that work set. DoQuoteUpdate works in two phases: under two locks it moves every queued symbol
 * and its raw object into local collections, then, with no lock held, it converts each item
 * through the GetStockQuote, GetFuturesQuote, GetOptionsQuote or GetGreeksQuote method and feeds
 * the result to _quoteWorkSet. The context classes follow two patterns: dedicated events keyed by
 * Key, and hierarchical sub-events that produce child-to-parent events. Their typed Value setters
 * use "as", so a value of the wrong type is stored as null.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using TCoreAPI;
using System.Threading;

namespace TCoreQuoteService
{
    using Predefine = Puzzle.Predefine;
    public partial class TCoreQuoteService : Predefine.Interfaces.Services.Quote.ISymbolInfoService, Predefine.Interfaces.Services.Quote.IQuoteService
    {
        private struct QueueObject
        {
            public int DataType;
            public int SubUnsubType;
            public string Symbol;
            public string GreeksType;
            public string ExtParam;
            public int StartTime;
            public int EndTime;
        }

        /// <summary>
        /// Runs one drain-and-dispatch pass over whatever is queued when it starts, then sleeps
        /// before returning, so a caller that calls it repeatedly gets a built-in pause between
        /// passes. Items queued after the snapshot wait for the next call.
        /// </summary>
        public static void DoQuoteUpdate(TCoreQuoteService p)
        {
            // These local copies let the shared locks be held only while items are moved, not
            // during conversion and feeding. As a result, producers that take the same locks are
            // blocked only briefly.
            ConcurrentQueue<string> localQuoteUptQueue = new ConcurrentQueue<string>();
            Dictionary<string, object> localQuoteUptToObj = new Dictionary<string, object>();
            Dictionary<string, int> localQuoteSymbolToType = new Dictionary<string, int>();
            ConcurrentQueue<string> localGrkUptQueue = new ConcurrentQueue<string>();
            Dictionary<string, object> localGrkUptToObj = new Dictionary<string, object>();
            // Each dequeued symbol must still have entries in quoteUptToObj and quoteSymbolToType,
            // because the indexers throw KeyNotFoundException otherwise. A symbol can appear only
            // once per drain, because Add on the local map throws on a duplicate key. The symbol
            // is removed from _QuoteUpdateDicct_ in the same locked step in which it leaves the
            // queue.
            lock (_QuoteUpdateDicct_)
            {
                string uptSymbol;

                while (quoteUptQueue.TryDequeue(out uptSymbol))
                {
                    _QuoteUpdateDicct_.Remove(uptSymbol);
                    localQuoteUptQueue.Enqueue(uptSymbol);

                    var uptObj = quoteUptToObj[uptSymbol];
                    localQuoteUptToObj.Add(uptSymbol, uptObj);
                    quoteUptToObj.Remove(uptSymbol);
                    // This uses indexer assignment rather than Add, and it leaves the shared
                    // quoteSymbolToType entry in place, so the symbol keeps its type for later
                    // updates.
                    localQuoteSymbolToType[uptSymbol] = quoteSymbolToType[uptSymbol];
                }
            }

            // This is the same move as for quotes, done under its own lock. Greeks have no type
            // map because every Greeks object is converted the same way.
            lock (_GreeksUpdateDicct_)
            {
                string uptMsg;

                while (grkUptQueue.TryDequeue(out uptMsg))
                {
                    _GreeksUpdateDicct_.Remove(uptMsg);
                    localGrkUptQueue.Enqueue(uptMsg);

                    var uptObj = grkUptToObj[uptMsg];
                    localGrkUptToObj.Add(uptMsg, uptObj);
                    grkUptToObj.Remove(uptMsg);
                }
            }

            bool isQuoteDone = false;
            bool isGreeksDone = false;

            // The total is fixed from the snapshot, so items queued during processing do not
            // change the throttling decision for this pass.
            int iTickCount = localQuoteUptQueue.Count + localGrkUptQueue.Count;

            // 統一延遲
            bool isDelay = false;
            // Throttling applies only when the pass holds more than 100 items. For 250 items,
            // isDelay is true, and there is a 50 ms sleep after items 100 and 200. For exactly 100
            // items, isDelay stays false.
            int oneBatch = 100;
            if(iTickCount > oneBatch)
            {
                isDelay = true;
            }

            int iTick = 0;
            int iSleepCount = 0;

            // Each iteration takes at most one quote and one Greeks item, so the two kinds are
            // interleaved and neither waits for the other to finish. The loop ends once both local
            // queues report empty. With nothing queued, the first iteration marks both kinds done
            // and the loop exits.
            do
            {
                if (!isQuoteDone)
                {
                    string symbol;

                    if (localQuoteUptQueue.TryDequeue(out symbol))
                    {
                        var currOption = localQuoteUptToObj[symbol];
                        var subType = localQuoteSymbolToType[symbol];
                        
                        QuoteData quoteData = null;
                        // The stored subtype picks the cast and the converter: 1 for stock, 2 for
                        // futures and 3 for options. Any other value leaves quoteData null, so
                        // nothing is fed. A raw object whose runtime type does not match its
                        // subtype throws InvalidCastException.
                        switch (subType)
                        {
                            case 1:
                                quoteData = p.GetStockQuote((TCQuoteWrapperAPILib.QuoteDataStock)currOption, subType);
                                break;
                            case 2:
                                quoteData = p.GetFuturesQuote((TCQuoteWrapperAPILib.QuoteDataFuture)currOption, subType);
                                break;
                            case 3:
                                quoteData = p.GetOptionsQuote((TCQuoteWrapperAPILib.QuoteDataOption)currOption, subType);
                                break;
                        }
                        if (quoteData != null)
                        {
                            // The work-set key comes from the converted quote's Symbol, not from
                            // the queue key used to look it up.
                            var ctQuote = new QuoteWorkSetDataContext()
                            {
                                Key = quoteData.Symbol,
                                Value = quoteData,
                            };

                            p._quoteWorkSet.Feed(ctQuote);
                        }

                        // The counter advances even when conversion produced nothing, so skipped
                        // items still count toward the batch boundary.
                        iTick++;

                        // iTick is shared by both branches, so each batch of 100 can mix quotes
                        // and Greeks. With isDelay set, a sleep of oneBatch / 2 (50 ms) happens
                        // whenever the combined count reaches a multiple of 100.
                        if (isDelay && (iTick % oneBatch) == 0)
                        {
                            iSleepCount++; 
                            Thread.Sleep(oneBatch / 2);
                        }
                    }
                    else
                    {
                        isQuoteDone = true;
                    }
                }

                if (!isGreeksDone)
                {
                    string msg;

                    if (localGrkUptQueue.TryDequeue(out msg))
                    {
                        var currOption = localGrkUptToObj[msg];
                        
                        // Unlike the quote branch, this branch has no null check. Greeks results
                        // go into the same _quoteWorkSet as quotes, wrapped in
                        // GreeksWorkSetDataContext.
                        GreeksData grkData = p.GetGreeksQuote((TCQuoteWrapperAPILib.OptionGreeks)currOption);
                        var ctGrk = new GreeksWorkSetDataContext()
                        {
                            Key = grkData.Symbol,
                            Value = grkData,
                        };

                        p._quoteWorkSet.Feed(ctGrk);

                        iTick++;

                        if (isDelay && (iTick % oneBatch) == 0)
                        {
                            iSleepCount++; 
                            Thread.Sleep(oneBatch / 2);
                        }
                    }
                    else
                    {
                        isGreeksDone = true;
                    }
                }

            } while (!isQuoteDone || !isGreeksDone);

            // At this point iTick equals iTickCount, because every dequeued item increments it. A
            // throttled pass ends with a 50 ms sleep, and an unthrottled pass ends with a 100 ms
            // sleep.
            if (isDelay)
            {
                // The count is logged only for passes of more than 200 items. For example, 250
                // items are logged, and 150 items are throttled but not logged.
                if (iTick > (oneBatch * 2))
                {
                    p._logManager.Info($"Update Ticks Count : {iTickCount}");
                }
                Thread.Sleep(oneBatch / 2);
            }
            else
            {
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// A hierarchical sub-event whose Value is typed as DayKDataCount. Assigning any other type
    /// stores null, and reading Value returns the stored typed object.
    /// </summary>
    public class DayKWorkSetChildDataContext : Predefine.Domains.Infrastructure.EPHeirarchySubEventBase
    {
        private Predefine.Domains.Services.Quote.DayKDataCount _value = null;
        private string _parentKey;
        /// <summary>
        /// The sub-task receives this sub-event and two dictionaries and returns the
        /// child-to-parent events it generates. Storage here is a plain field behind the override.
        /// </summary>
        private Func<Predefine.Domains.Infrastructure.EPHeirarchySubEventBase, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.List<Predefine.Domains.Infrastructure.EPHeirarchyChildToParentEventBase>> _heirarchySubTask;
        private string _subGroupName;

        public override string ParentKey { get => _parentKey; set => _parentKey = value; }
        public override object Value { get => _value; set => _value = value as Predefine.Domains.Services.Quote.DayKDataCount; }
        public override Func<Predefine.Domains.Infrastructure.EPHeirarchySubEventBase, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.List<Predefine.Domains.Infrastructure.EPHeirarchyChildToParentEventBase>> HeirarchySubTask { get => _heirarchySubTask; set => _heirarchySubTask = value; }
        public override string SubGroupName { get => _subGroupName; set => _subGroupName = value; }

        /// <summary>
        /// A null or empty parentKey falls back to this event's own ParentKey, and a non-empty one
        /// overrides it. For example, with ParentKey "A", GenChildToParentEvent(v) targets "A", and
        /// GenChildToParentEvent(v, "B") targets "B". The value passes through untyped.
        /// </summary>
        public override EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentKey = "")
        {
            if (string.IsNullOrEmpty(parentKey))
            {
                return new DayKWorkSetDataToParentContext(this)
                {
                    ParentKey = this.ParentKey,
                    Value = value
                };
            }
            else
            {
                return new DayKWorkSetDataToParentContext(this)
                {
                    ParentKey = parentKey,
                    Value = value
                };
            }
        }
    }

    /// <summary>
    /// The child-to-parent event for DayK. Its Value is an untyped auto-property, so it keeps
    /// whatever object GenChildToParentEvent passed. The originating sub-event goes to the base
    /// constructor.
    /// </summary>
    public class DayKWorkSetDataToParentContext : Predefine.Domains.Infrastructure.EPHeirarchyChildToParentEventBase
    {
        public override string ParentKey { get; set; }
        public override object Value { get; set; }

        public DayKWorkSetDataToParentContext(Predefine.Domains.Infrastructure.EPHeirarchySubEventBase subEvent) : base(subEvent)
        {
        }
    }

    /// <summary>
    /// A dedicated event keyed by Key whose Value accepts only DayKDataCount, with any other type
    /// stored as null. DedicateTask takes the key, the value and two dictionaries.
    /// </summary>
    public class DayKWorkSetDataContext : Predefine.Domains.Infrastructure.EPDedicatedEventBase
    {
        private Predefine.Domains.Services.Quote.DayKDataCount _value;
        private string _key;
        public override string Key { get => _key; set => _key = value; }
        public override object Value { get => _value; set => _value = value as Predefine.Domains.Services.Quote.DayKDataCount; }
        public override System.Action<string, object, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>
    /// This has the same shape and typed-Value filtering as DayKWorkSetDataContext. It is a
    /// separate type, so it can be handled apart from the work-set event.
    /// </summary>
    public class DayKStoreDataContext : Predefine.Domains.Infrastructure.EPDedicatedEventBase
    {
        private Predefine.Domains.Services.Quote.DayKDataCount _value;
        private string _key;
        public override string Key { get => _key; set => _key = value; }
        public override object Value { get => _value; set => _value = value as Predefine.Domains.Services.Quote.DayKDataCount; }
        public override System.Action<string, object, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>
    /// The Greeks version of the hierarchical sub-event. Its Value filters to GreeksData through
    /// "as", so any other type is stored as null.
    /// </summary>
    public class GreeksWorkSetChildDataContext : Predefine.Domains.Infrastructure.EPHeirarchySubEventBase
    {
        private Predefine.Domains.Services.Quote.GreeksData _value = null;
        private string _parentKey;
        private Func<Predefine.Domains.Infrastructure.EPHeirarchySubEventBase, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.List<Predefine.Domains.Infrastructure.EPHeirarchyChildToParentEventBase>> _heirarchySubTask;
        private string _subGroupName;

        public override string ParentKey { get => _parentKey; set => _parentKey = value; }
        public override object Value { get => _value; set => _value = value as Predefine.Domains.Services.Quote.GreeksData; }
        public override Func<Predefine.Domains.Infrastructure.EPHeirarchySubEventBase, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.List<Predefine.Domains.Infrastructure.EPHeirarchyChildToParentEventBase>> HeirarchySubTask { get => _heirarchySubTask; set => _heirarchySubTask = value; }
        public override string SubGroupName { get => _subGroupName; set => _subGroupName = value; }

        /// <summary>
        /// An empty or null parentKey routes the generated event to this sub-event's own ParentKey,
        /// and otherwise to the key given.
        /// </summary>
        public override EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentKey = "")
        {
            if (string.IsNullOrEmpty(parentKey))
            {
                return new GreeksWorkSetDataToParentContext(this)
                {
                    ParentKey = this.ParentKey,
                    Value = value
                };
            }
            else
            {
                return new GreeksWorkSetDataToParentContext(this)
                {
                    ParentKey = parentKey,
                    Value = value
                };
            }
        }
    }

    /// <summary>
    /// The child-to-parent event for Greeks. It stores the value as a plain object and hands the
    /// originating sub-event to its base.
    /// </summary>
    public class GreeksWorkSetDataToParentContext : Predefine.Domains.Infrastructure.EPHeirarchyChildToParentEventBase
    {
        public override string ParentKey { get; set; }
        public override object Value { get; set; }

        public GreeksWorkSetDataToParentContext(Predefine.Domains.Infrastructure.EPHeirarchySubEventBase subEvent) : base(subEvent)
        {
        }
    }

    /// <summary>
    /// Holds the raw OptionGreeks object, the same type DoQuoteUpdate casts to before calling
    /// GetGreeksQuote. Its Value setter turns any other type into null.
    /// </summary>
    public class GreeksRawDataContext : Predefine.Domains.Infrastructure.EPDedicatedEventBase
    {
        TCQuoteWrapperAPILib.OptionGreeks _value;
        string _key;
        public override string Key { get => _key; set => _key = value; }
        public override object Value { get => _value; set => _value = value as TCQuoteWrapperAPILib.OptionGreeks; }
        public override System.Action<string, object, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>
    /// This is the context DoQuoteUpdate builds for each Greeks item, with Key set from
    /// GreeksData.Symbol.
    /// </summary>
    public class GreeksWorkSetDataContext : Predefine.Domains.Infrastructure.EPDedicatedEventBase
    {
        private Predefine.Domains.Services.Quote.GreeksData _value;
        private string _key;
        public override string Key { get => _key; set => _key = value; }
        public override object Value { get => _value; set => _value = value as Predefine.Domains.Services.Quote.GreeksData; }
        public override System.Action<string, object, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>
    /// This has the same GreeksData filtering as GreeksWorkSetDataContext, as a distinct event
    /// type.
    /// </summary>
    public class GreeksStoreDataContext : Predefine.Domains.Infrastructure.EPDedicatedEventBase
    {
        private Predefine.Domains.Services.Quote.GreeksData _value;
        private string _key;
        public override string Key { get => _key; set => _key = value; }
        public override object Value { get => _value; set => _value = value as Predefine.Domains.Services.Quote.GreeksData; }
        public override System.Action<string, object, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>
    /// The MatchList version of the hierarchical sub-event. Its Value filters to
    /// MatchListDataCount.
    /// </summary>
    public class MatchListWorkSetChildDataContext : Predefine.Domains.Infrastructure.EPHeirarchySubEventBase
    {
        private Predefine.Domains.Services.Quote.MatchListDataCount _value = null;
        private string _parentKey;
        private Func<Predefine.Domains.Infrastructure.EPHeirarchySubEventBase, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.List<Predefine.Domains.Infrastructure.EPHeirarchyChildToParentEventBase>> _heirarchySubTask;
        private string _subGroupName;

        public override string ParentKey { get => _parentKey; set => _parentKey = value; }
        public override object Value { get => _value; set => _value = value as Predefine.Domains.Services.Quote.MatchListDataCount; }
        public override Func<Predefine.Domains.Infrastructure.EPHeirarchySubEventBase, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.List<Predefine.Domains.Infrastructure.EPHeirarchyChildToParentEventBase>> HeirarchySubTask { get => _heirarchySubTask; set => _heirarchySubTask = value; }
        public override string SubGroupName { get => _subGroupName; set => _subGroupName = value; }

        /// <summary>
        /// A null or empty parentKey defaults to this.ParentKey, and a non-empty parentKey wins.
        /// </summary>
        public override EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentKey = "")
        {
            if (string.IsNullOrEmpty(parentKey))
            {
                return new MatchListWorkSetDataToParentContext(this)
                {
                    ParentKey = this.ParentKey,
                    Value = value
                };
            }
            else
            {
                return new MatchListWorkSetDataToParentContext(this)
                {
                    ParentKey = parentKey,
                    Value = value
                };
            }
        }
    }

    /// <summary>
    /// The child-to-parent event for MatchList. Its Value is untyped and keeps the object it was
    /// given.
    /// </summary>
    public class MatchListWorkSetDataToParentContext : Predefine.Domains.Infrastructure.EPHeirarchyChildToParentEventBase
    {
        public override string ParentKey { get; set; }
        public override object Value { get; set; }

        public MatchListWorkSetDataToParentContext(Predefine.Domains.Infrastructure.EPHeirarchySubEventBase subEvent) : base(subEvent)
        {
        }
    }

    /// <summary>
    /// A dedicated event whose Value accepts only SecDataCount and turns any other type into null.
    /// </summary>
    public class SecWorkSetDataContext : Predefine.Domains.Infrastructure.EPDedicatedEventBase
    {
        private Predefine.Domains.Services.Quote.SecDataCount _value;
        private string _key;
        public override string Key { get => _key; set => _key = value; }
        public override object Value { get => _value; set => _value = value as Predefine.Domains.Services.Quote.SecDataCount; }
        public override System.Action<string, object, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>
    /// This has the same SecDataCount filtering as SecWorkSetDataContext, as a separate event type.
    /// </summary>
    public class SecStoreDataContext : Predefine.Domains.Infrastructure.EPDedicatedEventBase
    {
        private Predefine.Domains.Services.Quote.SecDataCount _value;
        private string _key;
        public override string Key { get => _key; set => _key = value; }
        public override object Value { get => _value; set => _value = value as Predefine.Domains.Services.Quote.SecDataCount; }
        public override System.Action<string, object, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>
    /// A dedicated event whose Value accepts only MatchListDataCount, keyed by Key.
    /// </summary>
    public class MatchListWorkSetDataContext : Predefine.Domains.Infrastructure.EPDedicatedEventBase
    {
        private Predefine.Domains.Services.Quote.MatchListDataCount _value;
        private string _key;
        public override string Key { get => _key; set => _key = value; }
        public override object Value { get => _value; set => _value = value as Predefine.Domains.Services.Quote.MatchListDataCount; }
        public override System.Action<string, object, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>
    /// This is the same shape as MatchListWorkSetDataContext, as a distinct event type with
    /// identical typed-Value filtering.
    /// </summary>
    public class MatchListStoreDataContext : Predefine.Domains.Infrastructure.EPDedicatedEventBase
    {
        private Predefine.Domains.Services.Quote.MatchListDataCount _value;
        private string _key;
        public override string Key { get => _key; set => _key = value; }
        public override object Value { get => _value; set => _value = value as Predefine.Domains.Services.Quote.MatchListDataCount; }
        public override System.Action<string, object, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>
    /// The MinK version of the hierarchical sub-event. Its Value filters to MinKDataCount through
    /// "as".
    /// </summary>
    public class MinKWorkSetChildDataContext : Predefine.Domains.Infrastructure.EPHeirarchySubEventBase
    {
        private Predefine.Domains.Services.Quote.MinKDataCount _value = null;
        private string _parentKey;
        private Func<Predefine.Domains.Infrastructure.EPHeirarchySubEventBase, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.List<Predefine.Domains.Infrastructure.EPHeirarchyChildToParentEventBase>> _heirarchySubTask;
        private string _subGroupName;

        public override string ParentKey { get => _parentKey; set => _parentKey = value; }
        public override object Value { get => _value; set => _value = value as Predefine.Domains.Services.Quote.MinKDataCount; }
        public override Func<Predefine.Domains.Infrastructure.EPHeirarchySubEventBase, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.List<Predefine.Domains.Infrastructure.EPHeirarchyChildToParentEventBase>> HeirarchySubTask { get => _heirarchySubTask; set => _heirarchySubTask = value; }
        public override string SubGroupName { get => _subGroupName; set => _subGroupName = value; }

        /// <summary>
        /// A null or empty parentKey defaults to this sub-event's ParentKey, and otherwise the
        /// given key is used.
        /// </summary>
        public override EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentKey = "")
        {
            if (string.IsNullOrEmpty(parentKey))
            {
                return new MinKWorkSetDataToParentContext(this)
                {
                    ParentKey = this.ParentKey,
                    Value = value
                };
            }
            else
            {
                return new MinKWorkSetDataToParentContext(this)
                {
                    ParentKey = parentKey,
                    Value = value
                };
            }
        }
    }

    /// <summary>
    /// The child-to-parent event for MinK. It holds an untyped value and passes the originating
    /// sub-event to its base.
    /// </summary>
    public class MinKWorkSetDataToParentContext : Predefine.Domains.Infrastructure.EPHeirarchyChildToParentEventBase
    {
        public override string ParentKey { get; set; }
        public override object Value { get; set; }

        public MinKWorkSetDataToParentContext(Predefine.Domains.Infrastructure.EPHeirarchySubEventBase subEvent) : base(subEvent)
        {
        }
    }

    /// <summary>
    /// A dedicated event whose Value accepts only MinKDataCount and stores null for any other type.
    /// </summary>
    public class MinKWorkSetDataContext : Predefine.Domains.Infrastructure.EPDedicatedEventBase
    {
        private Predefine.Domains.Services.Quote.MinKDataCount _value;
        private string _key;
        public override string Key { get => _key; set => _key = value; }
        public override object Value { get => _value; set => _value = value as Predefine.Domains.Services.Quote.MinKDataCount; }
        public override System.Action<string, object, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>
    /// This has the same MinKDataCount filtering as MinKWorkSetDataContext, as a separate event
    /// type.
    /// </summary>
    public class MinKStoreDataContext : Predefine.Domains.Infrastructure.EPDedicatedEventBase
    {
        private Predefine.Domains.Services.Quote.MinKDataCount _value;
        private string _key;
        public override string Key { get => _key; set => _key = value; }
        public override object Value { get => _value; set => _value = value as Predefine.Domains.Services.Quote.MinKDataCount; }
        public override System.Action<string, object, System.Collections.Generic.Dictionary<string, object>, System.Collections.Generic.Dictionary<string, object>> DedicateTask { get; set; }
    }
}
