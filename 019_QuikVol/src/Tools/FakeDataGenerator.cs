using System;

namespace QuikVol.Tools
{
    /// <summary>
    /// A source of made-up points for trying the chart without a server. The view model keeps a
    /// list of them and disposes each when it unsubscribes; nothing in the program creates one, so
    /// the list stays empty and Dispose has nothing to stop.
    /// </summary>
    public class FakeDataGenerator : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
