/*
 * Runs two dedicated threads that drain queues held by ToggleButtons.self, one for execution
 * reports and one for account updates. Each worker makes one dequeue pass as soon as Start is
 * called, then blocks until Resume signals it again, so producers call Resume after enqueueing.
 * Stop raises the shutdown flag, wakes the thread and waits for it to exit.
 */
using CommonControl;
using FastOrderBox;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using TCoreAPI;
using TCTradeWrapperAPILib;
using Xceed.Wpf.Toolkit;
using Newtonsoft.Json.Converters;

namespace Order
{
    // OnExecutionReport Begin
    internal class Worker_OnExecutionReport
    {
        Thread _thread;
        ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signaled, so the first loop pass runs without a Resume; being auto-reset, several
        /// Resume calls made before the thread waits still yield only one pass.
        /// </summary>
        AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Worker_OnExecutionReport() { }

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                ToggleButtons.self.DequeueReport();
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
            // Wakes a thread blocked in Job; it makes one final dequeue pass before it sees the
            // shutdown flag and leaves.
            _pauseEvent.Set();
            // Requires Start to have run, since _thread is only assigned there.
            _thread.Join();
        }
    }
    // OnExecutionReport End


    // OnAccountUpdate Begin
    internal class Worker_OnAccountUpdate
    {
        Thread _thread;
        ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Worker_OnAccountUpdate() { }

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                ToggleButtons.self.DequeueOnAccountUpdate();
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
            _pauseEvent.Set();
            _thread.Join();
        }
    }
    // OnAccountUpdate End
}
