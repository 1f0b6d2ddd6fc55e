using System.Windows;

namespace WPF.MDI
{
    /// <summary>
    /// Provide a cancellation mechanism in the closing event
    /// </summary>
    public class ClosingEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Raised for the routed event given here. A handler sets Cancel to true to stop the close.
        /// </summary>
        public ClosingEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }

        /// <summary>
        /// Set value to True to cancel the closing
        /// </summary>
        public bool Cancel { get; set; }
    }
}
