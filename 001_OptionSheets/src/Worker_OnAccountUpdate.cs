/*
 * Drains account updates on a dedicated thread: each Resume signal lets the loop run
 * DequeueOnAccountUpdate once, and Stop ends the loop.
 */
using System.Linq;
using System.Threading;

namespace OptionSheets
{
    public class Worker_OnAccountUpdate
    {
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signaled so the first pass runs at once; being auto-reset, several Resume calls
        /// before a wait still yield one pass.
        /// </summary>
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Worker_OnAccountUpdate()
        {
        }

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);//true
                MainControl.self.DequeueOnAccountUpdate();

            } while (_shutdownEvent.WaitOne(0) == false);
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
            _shutdownEvent.Set();//OnClosed
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
