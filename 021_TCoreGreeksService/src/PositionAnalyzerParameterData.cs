/*
 * Holds the parameters of one Greeks query and lends it a GreeksType name from a process-wide
 * pool. Construction takes a free pooled name or adds a new 32-hex-digit Guid. It also creates a
 * data source when either API handle is given. Callers then set the date, count, interval and
 * state and call Initialized, which passes the whole object to the data source. GetGreeks fetches
 * the collection for a symbol and stamps it with the state and ChgIV. Dispose disposes the data
 * source and marks the name free so a later query can reuse it.
 */
using Predefine.Domains.Infrastructure.ConfigData;
using Puzzle.Predefine.Domains;
using System;
using System.Collections.Generic;
using System.Threading;

namespace TCoreGreeksService
{
    internal class PositionAnalyzerParameterData : ConfigJsonData, IDisposable
    {
        #region Field (4)
        /// <summary>
        /// Maps every GreeksType ever issued to whether it is in use. Entries are only flipped,
        /// never removed, so the pool grows to the peak number of live objects.
        /// </summary>
        private static readonly Dictionary<string, bool> greeksTypePoolDictionary = new Dictionary<string, bool>();
        /// <summary>
        /// Shared by all instances; guards every read and write of the pool.
        /// </summary>
        private static readonly ReaderWriterLockSlim greeksTypePoolReaderWriterLockSlim = new ReaderWriterLockSlim();
        private object state;
        private readonly TCoreGreeksDataSource tcoreGreeksDataSource;
        #endregion Field
       
        #region Properties (7)
        public string GreeksType { get; set; }
        public Guid QueryGuid { get; set; }
        public int ChgIV { get; set; }
        public double IV { get; set; }
        public decimal TargetPrice { get; set; }
        public string CurrentDate { get; set; }
        public int Count { get; set; }
        public decimal Interval { get; set; }
        #endregion Properties

        #region Public Methods (2)

        /// <summary>
        /// 設定日期
        /// </summary>
        public string GetDate(DateTime dateTime)
        {
            // Formats as eight digits, year then month then day.
            return dateTime.ToString("yyyyMMdd");
        }

        #endregion

        /// <summary>
        /// 釋放資源
        /// </summary>
        public void Dispose()
        {
            // tcoreGreeksDataSource is only created when at least one API handle is non-null. If
            // both are null, Initialized and GetGreeks throw NullReferenceException.
            this.tcoreGreeksDataSource?.Dispose();
            this.ReleaseGreeksType();
        }

        public string RequestFunc { get; } = "Position";

        public PositionAnalyzerParameterData(TCQuoteAdvAPILib.QuoteAdvAPI quoteAdvAPI, TCQuoteWrapperAPILib.TCQuoteAPIEx quoteAPIEx)
        {
            // The name is claimed before the handle check, so every instance holds one even when
            // it has no data source.
            this.GreeksType = this.GetGreeksType();

            if (quoteAdvAPI != null || quoteAPIEx != null)
            {
                this.tcoreGreeksDataSource = new TCoreGreeksDataSource(quoteAdvAPI, quoteAPIEx);
            }
        }

        public void SetState(object state)
        {
            this.state = state;
        }

        public object GetState()
        {
            return this.state;
        }

        public void Initialized()
        {
            this.tcoreGreeksDataSource.SetCustomGreeksSetting(this);
        }

        public PositionAnalyzerDataCollection GetGreeks(string symbol)
        {
            var positionAnalyzerDataCollection = this.tcoreGreeksDataSource.GetPositionAnalyzerData(symbol);
            // Overwrites State and Shock on the collection the data source returned, tying the
            // result to this query's state and ChgIV.
            positionAnalyzerDataCollection.State = this.state;
            positionAnalyzerDataCollection.Shock = this.ChgIV;

            return positionAnalyzerDataCollection;
        }

        #region Private Methods (2)

        /// <summary>
        /// The upgradeable read lock admits only one upgradeable holder at a time, so two
        /// constructors cannot claim the same free name. The method returns right after setting a
        /// value, so the enumerator is never advanced after the change.
        /// </summary>
        private string GetGreeksType()
        {
            try
            {
                PositionAnalyzerParameterData.greeksTypePoolReaderWriterLockSlim.EnterUpgradeableReadLock();
                foreach (var task in PositionAnalyzerParameterData.greeksTypePoolDictionary)
                {
                    if (!task.Value)
                    {
                        //更新看看，有沒有人用了
                        PositionAnalyzerParameterData.greeksTypePoolDictionary[task.Key] = true;
                        return task.Key;
                    }
                }

                //沒有了，加入新的
                var result = Guid.NewGuid().ToString("N");
                PositionAnalyzerParameterData.greeksTypePoolDictionary.Add(result, true);
                return result;
            }
            catch (Exception)
            {

            }
            finally
            {
                if (PositionAnalyzerParameterData.greeksTypePoolReaderWriterLockSlim.IsUpgradeableReadLockHeld)
                {
                    PositionAnalyzerParameterData.greeksTypePoolReaderWriterLockSlim.ExitUpgradeableReadLock();
                }
                if (PositionAnalyzerParameterData.greeksTypePoolReaderWriterLockSlim.IsWriteLockHeld)
                {
                    PositionAnalyzerParameterData.greeksTypePoolReaderWriterLockSlim.ExitWriteLock();
                }
            }

            // Reached only when the scan throws. The fresh name is not in the pool, so releasing
            // it later changes nothing.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Names missing from the pool are ignored, and a second release of the same name only sets
        /// false again. Exceptions are swallowed, and the finally block frees the write lock.
        /// </summary>
        private void ReleaseGreeksType()
        {
            try
            {
                PositionAnalyzerParameterData.greeksTypePoolReaderWriterLockSlim.EnterWriteLock();
                if (PositionAnalyzerParameterData.greeksTypePoolDictionary.ContainsKey(this.GreeksType))
                {
                    PositionAnalyzerParameterData.greeksTypePoolDictionary[this.GreeksType] = false;
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                if (PositionAnalyzerParameterData.greeksTypePoolReaderWriterLockSlim.IsWriteLockHeld)
                {
                    PositionAnalyzerParameterData.greeksTypePoolReaderWriterLockSlim.ExitWriteLock();
                }
            }
        }
        #endregion Private Methods
    }
}
