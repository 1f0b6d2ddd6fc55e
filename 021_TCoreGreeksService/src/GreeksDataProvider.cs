/*
 * Collects a batch of Greeks queries and evaluates them together, grouping the results by
 * volatility shock. AddQuery builds a fully initialized PositionAnalyzerParameterData for each
 * symbol and stores the pair in queryList. Every query uses the provider's fixed target price,
 * date, point count and interval. GetGreeksAndPnlAsync then asks each stored parameter object for
 * its Greeks in insertion order and buckets the returned collections by their Shock. Dispose
 * releases the stored parameter objects but keeps the list, while Clear releases them and then
 * empties the list, so the provider can take a new batch.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;

namespace TCoreGreeksService
{
    internal class GreeksDataProvider : IGreeksDataProvider, IDisposable
    {
        /// <summary>
        /// Handed unchanged to every parameter object this provider builds. If both handles are
        /// null, those objects get no data source.
        /// </summary>
        private readonly TCQuoteAdvAPILib.QuoteAdvAPI quoteAdvAPI;
        private readonly TCQuoteWrapperAPILib.TCQuoteAPIEx quoteAPIEx;
        /// <summary>
        /// These four values are shared by every query in the batch; only symbol, shock, IV and
        /// state vary per AddQuery call.
        /// </summary>
        private readonly decimal targetPrice;
        private readonly DateTime currentDate;
        private readonly int count;
        private readonly decimal interval;
        #region Properties (1)
        public bool HaveVolShock { get; private set; }
        #endregion Properties
        #region Field (4)
        private readonly ReaderWriterLockSlim statusReaderWriterLockSlim = new ReaderWriterLockSlim();
 
        /// <summary>
        /// Pending queries in the order they were added, each pairing a symbol with its
        /// already-initialized parameter object; entries stay until Clear.
        /// </summary>
        private readonly List<Tuple<string, PositionAnalyzerParameterData>> queryList = new List<Tuple<string, PositionAnalyzerParameterData>>();

        private readonly object workingLocker = new object();

        #endregion Field

        public GreeksDataProvider(decimal targetPrice
            , DateTime currentDate
            , int count
            , decimal interval
            , TCQuoteAdvAPILib.QuoteAdvAPI quoteAdvAPI
            , TCQuoteWrapperAPILib.TCQuoteAPIEx quoteAPIEx)
        {
            this.quoteAdvAPI = quoteAdvAPI;
            this.quoteAPIEx = quoteAPIEx;
            this.targetPrice = targetPrice;
            this.currentDate = currentDate;
            this.count = count;
            this.interval = interval;
        }

        #region Public Methods (3)
        /// <summary>
        /// Initialization happens here, not during evaluation, so each call immediately sends the
        /// custom Greeks setting for its pooled GreeksType. The shock is stored as ChgIV and later
        /// becomes the Shock key of the result.
        /// </summary>
        public void AddQuery(string symbol, int shock, double iv, object state)
        {
            var positionAnalyzerParameterData = GetPositionAnalyzerParameterData(shock, iv, targetPrice, currentDate, count, interval, state);

            queryList.Add(Tuple.Create(symbol, positionAnalyzerParameterData));
        }

        /// <summary>
        /// 取得PositionAnalyzerParameterData
        /// </summary>
        private PositionAnalyzerParameterData GetPositionAnalyzerParameterData(int chgIV, double iv, decimal targetPrice, DateTime currentDate, int count, decimal interval, object state)
        {
            // The constructor claims a GreeksType from the shared pool. Initialized must run after
            // every property and the state are set, because it passes this whole object to the
            // data source.
            var positionAnalyzerParameterData = new PositionAnalyzerParameterData(this.quoteAdvAPI, this.quoteAPIEx)
            {
                ChgIV = chgIV
                , IV = iv
                , TargetPrice = targetPrice
            };
            // Stored as yyyyMMdd text rather than as a DateTime.
            positionAnalyzerParameterData.CurrentDate = positionAnalyzerParameterData.GetDate(currentDate);
            positionAnalyzerParameterData.Count = count;
            positionAnalyzerParameterData.Interval = interval;
            positionAnalyzerParameterData.SetState(state);
            positionAnalyzerParameterData.Initialized();

            return positionAnalyzerParameterData;
        }

        /// <summary>
        /// Runs each query one after another on the calling thread. For example, queries with
        /// shocks 0, 5 and 0 give {0: [first, third], 5: [second]}, with each list kept in
        /// insertion order. An empty queryList returns an empty dictionary.
        /// </summary>
        public Dictionary<int, List<PositionAnalyzerDataCollection>> GetGreeksAndPnlAsync()
        {
            var returnDictionary = new Dictionary<int, List<PositionAnalyzerDataCollection>>();

            for (int n = 0; n < this.queryList.Count; n++)
            {
                var task = this.queryList[n];
                var symbol = task.Item1;
                var positionAnalyzerParameterData = task.Item2;
                var positionAnalyzerDataCollection = positionAnalyzerParameterData.GetGreeks(symbol);
                // Shock is copied from the parameter object's ChgIV inside GetGreeks, so it equals
                // the shock passed to AddQuery.
                var shock = positionAnalyzerDataCollection.Shock;

                if (!returnDictionary.ContainsKey(shock))
                {
                    returnDictionary.Add(shock, new List<PositionAnalyzerDataCollection>());
                }
                returnDictionary[shock].Add(positionAnalyzerDataCollection);
            }

            return returnDictionary;
        }

        /// <summary>
        /// Equals is not overridden, so this is reference equality. A null operand compares as a
        /// null reference.
        /// </summary>
        public static bool operator ==(GreeksDataProvider greeksDataProvider, GreeksDataProvider other)
        {
            return ReferenceEquals(greeksDataProvider, other);
        }

        public static bool operator !=(GreeksDataProvider greeksDataProvider, GreeksDataProvider other)
        {
            return !(greeksDataProvider == other);
        }
        #endregion Public Methods

        #region Implementation of IDisposable

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Each parameter object also hands its pooled GreeksType back, so that type can be
            // reused by later queries. The list is not cleared here; Clear disposes them too.
            if (this.queryList.Count > 0)
            {
                foreach (var task in this.queryList)
                {
                    var positionAnalyzerParameterData = task.Item2;
                    positionAnalyzerParameterData.Dispose();
                }
            }
        }
        #endregion
        #region Public Methods (1)

        /// <summary>
        /// Disposes the parameter objects, handing their GreeksType back to the pool, then drops
        /// them.
        /// </summary>
        public void Clear()
        {
            // Dispose must run while the entries are still listed, since it finds the parameter
            // objects through queryList.
            this.Dispose();
            this.queryList.Clear();
        }
        #endregion Public Methods

    }
}
