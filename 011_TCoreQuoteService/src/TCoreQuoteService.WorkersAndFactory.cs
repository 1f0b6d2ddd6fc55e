/*
 * Runs two background loops, one calling TCoreQuoteService.DoQuoteUpdate and one calling
 * TCoreQuoteService.DequeueSubUnsub. Each loop is held by an auto-reset pause event and ended
 * through a manual-reset shutdown event. ATMbyRef tracks prices for two call/put pairs and picks
 * one call symbol from them. The factory hands out one quote service per channel from a static map
 * under a reader/writer lock, creating each service by reflection the first time its channel is
 * asked for.
 */
using CommonServiceLocator;
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using TCQuoteWrapperAPILib;

namespace TCoreQuoteService
{
    public class TCoreInstrumentField
    {
        public static string SourceDenominator = "1";
        public static string TickSize = "2";
        public static string TradableTime = "3";
        public static string Numerator = "4";
        public static string Denominator = "5";
        public static string Muliplier = "6";
        public static string OrderType = "7";
        public static string OrderCondition = "8";
    }

    class QuoteUpdateWorker
    {
        TCoreQuoteService pParent = null;
        public QuoteUpdateWorker(TCoreQuoteService p)
        {
            pParent = p;

        }
        /// <summary>
        /// Each pass waits on the pause event, runs one update, and only then checks for shutdown.
        /// The event starts signalled and resets itself, so the first pass runs at once and each
        /// later pass needs a Resume call. Three Resume calls made during one update still allow
        /// only one further pass.
        /// </summary>
        public void Job()
        {
            while (true)
            {
                _pauseEvent.WaitOne(Timeout.Infinite);

                TCoreQuoteService.DoQuoteUpdate(pParent);

                if (_shutdownEvent.WaitOne(0))
                    break;

            }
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

        /// <summary>
        /// Start must have run first, because _thread is set only there. Setting the pause event
        /// wakes a waiting loop. That loop then runs one more update before it sees the shutdown
        /// flag and exits, and Join blocks the caller until it does.
        /// </summary>
        public void Stop()
        {
            // Signal the shutdown event
            _shutdownEvent.Set();

            // Make sure to resume any paused threads
            _pauseEvent.Set();

            // Wait for the thread to finish
            _thread.Join();
        }

        Thread _thread;
        ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        AutoResetEvent _pauseEvent = new AutoResetEvent(true);
    }

    class Worker
    {
        public Worker()
        {
        }

        // Loop until worker thread is instructed to exit
        public void Job()
        {
            // Same pause, work and shutdown-check cycle as QuoteUpdateWorker.Job, but driving
            // DequeueSubUnsub instead. A Stop call therefore lets one last dequeue pass run.
            while (true)
            {
                _pauseEvent.WaitOne(Timeout.Infinite);

                TCoreQuoteService.DequeueSubUnsub();

                if (_shutdownEvent.WaitOne(0))
                    break;

            }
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
            // Signal the shutdown event
            _shutdownEvent.Set();

            // Make sure to resume any paused threads
            _pauseEvent.Set();

            // Wait for the thread to finish
            _thread.Join();
        }

        Thread _thread;
        ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        AutoResetEvent _pauseEvent = new AutoResetEvent(true);
    }

    class ATMbyRef
    {
        public string OrgSymbol { get; set; }

        public string Ref_Symbol { get; set; }
        public decimal Ref_Price { get; set; }

        public string AtmC1_Symbol { get; set; }

        public decimal AtmC1_RefPrice { get; set; }

        public string AtmP1_Symbol { get; set; }

        public decimal AtmP1_RefPrice { get; set; }

        public string AtmC2_Symbol { get; set; }

        public decimal AtmC2_RefPrice { get; set; }

        public string AtmP2_Symbol { get; set; }

        public decimal AtmP2_RefPrice { get; set; }

        /// <summary>
        /// Stores the price in the first slot whose symbol equals the given one, checked in the
        /// order C1, P1, C2, P2. An unknown symbol changes no price, but the choice below is still
        /// evaluated. A null symbol matches a slot whose symbol is still null.
        /// </summary>
        public string UpdateQuote(string symbol, decimal price)
        {
            if (symbol == AtmC1_Symbol)
            {
                AtmC1_RefPrice = price;
            }
            else if (symbol == AtmP1_Symbol)
            {
                AtmP1_RefPrice = price;
            }
            else if (symbol == AtmC2_Symbol)
            {
                AtmC2_RefPrice = price;
            }
            else if (symbol == AtmP2_Symbol)
            {
                AtmP2_RefPrice = price;
            }


            string strATM = "";

            // Returns an empty string until all four reference prices are above zero, so no choice
            // is made while any price is still at its default of 0.
            if (AtmC1_RefPrice > 0 && AtmP1_RefPrice > 0 && AtmC2_RefPrice > 0 && AtmP2_RefPrice > 0)
            {

                // Picks the pair whose call and put prices are closer together, and a tie goes to
                // pair 1. Example: C1 5, P1 3 (gap 2) against C2 4, P2 3.5 (gap 0.5) returns
                // AtmC2_Symbol.
                if (Math.Abs(AtmC1_RefPrice - AtmP1_RefPrice) <= Math.Abs(AtmC2_RefPrice - AtmP2_RefPrice))
                    strATM = AtmC1_Symbol;
                else
                    strATM = AtmC2_Symbol;
            }

            return strATM;
        }
    }

    /// <summary>
    /// Keeps one quote service per channel name. The map is static, so every factory instance
    /// shares it, along with a single shared lock.
    /// </summary>
    public class TCoreQuoteServiceFactory : IQuoteServiceFactory
    {
        private static Dictionary<string, IQuoteService> _mapBackGroundServices = new Dictionary<string, IQuoteService>();
        private static ReaderWriterLock _osfLock = new ReaderWriterLock();

        /// <summary>
        /// Entries are keyed by channel name only, so a later call for an existing channel returns
        /// the first service whatever T it names. The reader lock serves the common hit, and the
        /// return inside the try still releases the lock through finally.
        /// </summary>
        public IQuoteService FetchQuoteService<T>(string channel) where T : IQuoteService
        {
            try
            {
                _osfLock.AcquireReaderLock(-1);
                if (_mapBackGroundServices.ContainsKey(channel))
                {
                    return _mapBackGroundServices[channel];
                }
            }
            finally
            {
                _osfLock.ReleaseReaderLock();
            }

            try
            {
                _osfLock.AcquireWriterLock(-1);
                // The reader lock was released before the writer lock was taken, so another thread
                // may have added the channel in between. Checking again here keeps it to one
                // service per channel.
                if (!_mapBackGroundServices.ContainsKey(channel))
                {
                    // T needs a public parameterless constructor; otherwise GetConstructor returns
                    // null and the Invoke call throws.
                    IQuoteService service = (IQuoteService)typeof(T).GetConstructor(new Type[] { }).Invoke(new object[] { });
                    _mapBackGroundServices.Add(channel, service);
                }

                // Read while the writer lock is held. This class only ever adds entries and never
                // removes them.
                return _mapBackGroundServices[channel];
            }
            finally
            {
                _osfLock.ReleaseWriterLock();
            }
        }

        public IQuoteService FetchQuoteService(string service)
        {
            return this.FetchQuoteService<TCoreQuoteService>(service);
        }

        public IQuoteService FetchQuoteService()
        {
            return this.FetchQuoteService(
            Puzzle.Predefine.Constants.PuzzleConstant.QuoteServiceName_Default);

        }

    }
}
