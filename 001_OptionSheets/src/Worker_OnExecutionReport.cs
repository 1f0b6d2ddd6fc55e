/*
 * Drains execution reports on a dedicated thread, running DequeueReport once per Resume signal
 * until Stop.
 */
using System.Linq;
using System.Threading;

namespace OptionSheets
{
    public class Worker_OnExecutionReport
    {
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Worker_OnExecutionReport()
        {
        }

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);//true
                MainControl.self.DequeueReport();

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
            // Shutdown is set before the pause event is released, so the woken loop runs one last
            // DequeueReport, sees the flag and exits, letting Join return.
            _shutdownEvent.Set();//OnClosed
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
