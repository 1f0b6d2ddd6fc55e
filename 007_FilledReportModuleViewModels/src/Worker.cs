using System;
using System.Threading;

namespace FilledReportModule.ViewModels
{
    /// <summary>
    /// Runs an action over and over on its own thread while it is resumed. The action pauses the
    /// worker as it starts, so each Resume made before or during a pass gives one more pass. The
    /// first pass runs at Start.
    /// </summary>
    public class Worker
    {
        private Thread _thread;
        private Action _action;
        private readonly ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _pauseEvent = new ManualResetEvent(true);

        public void Start(Action action)
        {
            _action = action;
            _thread = new Thread(Job) { IsBackground = true };
            _thread.Start();
        }

        public void Pause()
        {
            _pauseEvent.Reset();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        /// <summary>
        /// Ends the loop after the pass under way and waits for it.
        /// </summary>
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread?.Join();
        }

        private void Job()
        {
            while (true)
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                if (_shutdownEvent.WaitOne(0))
                    break;
                _action();
            }
        }
    }
}
