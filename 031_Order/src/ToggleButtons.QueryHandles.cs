/*
 * Hands account query results to the thread pool so the calling code does not wait for them. For
 * exercise, lock and combination reports, each handler first deletes every stored entry in the
 * shared Common collection whose BrokerID-Account key matches the given account. It then forwards
 * each fresh item through the matching SendMessageTo method. Margin data is simply passed to
 * Common.AddMarginData. Worker_Position is a dedicated thread that repeatedly drains pending
 * positions, pausing between passes until it is signaled.
 */
using CommonControl;
using FastOrderBox;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using TCoreAPI;
using TCTradeWrapperAPILib;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace Order
{
    public partial class ToggleButtons: UserControl
    {
        // On_Account_Update 管理 Begin
        /// <summary>
        /// One queued account update: which data type to query, the account key "BrokerID-Account",
        /// and how many items the API reports. A negative itemCount carries an error code instead
        /// of a count.
        /// </summary>
        struct OnAccountUpdateStruct
        {
            public int dataType;
            public string AccMask;
            public int itemCount;
        }

        /// <summary>
        /// Same three fields as OnAccountUpdateStruct.
        /// </summary>
        struct ThreadPoolObject
        {
            public int dataType;
            public string AccMask;
            public int itemCount;
        }

        // On_Account_Update 管理 End



        // MarginData 管理 Begin
        // MarginData Service Handle By ThreadPool
        void QueryMarginHandle(MarginData myData)
        {
            // Runs on a pool thread, so the caller does not wait on AddMarginData and separate
            // calls may complete in any order.
            ThreadPool.QueueUserWorkItem(state =>
            {
                Common.AddMarginData(myData);
            });
        }
        // MarginData 管理 End


        // OnExercise 管理 Begin
        void QueryExerciseQuantityStatus(List<ExerciseData> list_edata, string AccMask)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    try
                    {
                        // Iterates over a ToList snapshot so that Remove does not alter the
                        // sequence being enumerated. An entry with BrokerID "B1" and Account "123"
                        // matches AccMask "B1-123".
                        foreach (ExerciseData edata in Common.exerciseDatas.Cast<ExerciseData>().ToList())
                        {
                            if (edata.BrokerID + "-" + edata.Account == AccMask)
                            {
                                Common.exerciseDatas.Remove(edata);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while clearing is only logged; the new items are still sent
                        // below.
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    foreach (ExerciseData edata in list_edata)
                    {
                        // An exception here is caught by the outer handler, so items after the
                        // failing one are not sent.
                        SendMessageToExerciseStatus(edata);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
        }
        // OnExercise 管理 End


        // OnToLock 管理 Begin
        void QueryLockedHandle(List<LockReportData> list_data, string AccMask)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    try
                    {
                        // Same snapshot-then-remove pattern as the exercise handler, keyed on the
                        // BrokerID-Account string.
                        foreach (LockReportData edata in Common.lockReportDatas.Cast<LockReportData>().ToList())
                        {
                            if (edata.BrokerID + "-" + edata.Account == AccMask)
                            {
                                Common.lockReportDatas.Remove(edata);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    // If clearing failed above, old entries for the account remain alongside the
                    // ones sent here.
                    foreach (var edata in list_data)
                    {
                        SendMessageToLockReport(edata);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
        }
        // OnToLock 管理 End


        // OnCombin 管理 Begin
        void QueryCombPositionHandle(List<CombReportData> list_data, string AccMask)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    try
                    {
                        // Cast throws if an element is not a CombReportData; since ToList runs
                        // before any removal, that lands in the inner catch with all entries left
                        // in place.
                        foreach (CombReportData cdata in Common.combReportDatas.Cast<CombReportData>().ToList())
                        {
                            if (cdata.BrokerID + "-" + cdata.Account == AccMask)
                            {
                                Common.combReportDatas.Remove(cdata);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    // Items are forwarded in list order, one at a time on this pool thread.
                    foreach (CombReportData cdata in list_data)
                    {
                        SendMessageToCombReport(cdata);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
        }
        // OnCombin 管理 End
    }


    // Position_Thread Begin
    #region Position_Thread

    internal class Worker_Position
    {
        Thread _thread;
        ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        
        public Worker_Position() {}

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                // Passes null to DequeuePosition on every pass; the first pass runs at Start
                // because the pause event begins signaled.
                ToggleButtons.self.DequeuePosition(null);
            } while (!_shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Stop()
        {
            _shutdownEvent.Set();
            // Releases a thread blocked on the pause event so it can run one last pass and then
            // observe the shutdown flag.
            _pauseEvent.Set();
            _thread.Join();
        }
    }

    #endregion
    // Position_Thread End
}
