/*
 * Calls MainContent.self.DequeueCommandMsgQueue on a dedicated thread, once per signal. The
 * auto-reset pause event starts set, so one call runs right after Start, and each Resume allows
 * one more call.
 */
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Net.Sockets;
using Newtonsoft.Json;
using ReadINI;
using I4Framework;
using WebModules;
using TCoreAPI;

namespace APPManager
{
    class CommandMsgWorker
    {
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public CommandMsgWorker()
        {
        }

        public void Job()
        {
            while (true)
            {
                _pauseEvent.WaitOne(Timeout.Infinite);

                MainContent.self.DequeueCommandMsgQueue();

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
            // Setting the pause event wakes the waiting loop so it can see the shutdown flag, but
            // it makes one final dequeue call before it exits.
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
