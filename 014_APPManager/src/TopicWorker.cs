/*
 * Calls MainContent.self.HandleMemberAPIOnSetTopic on its own thread once per signal. The pause
 * event starts set, so the first call runs at Start, and each Resume permits another.
 */
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Net.Sockets;
using ReadINI;
using I4Framework;
using TCoreAPI;

namespace APPManager
{
    class TopicWorker
    {
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public TopicWorker()
        {
        }

        public void Job()
        {
            while (true)
            {
                _pauseEvent.WaitOne(Timeout.Infinite);

                MainContent.self.HandleMemberAPIOnSetTopic();

                // Polled without blocking, so a shutdown is noticed only after the current handler
                // call returns.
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
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
