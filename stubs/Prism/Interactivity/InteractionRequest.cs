// Stand-in for Prism's interaction requests (Prism.Interactivity.InteractionRequest): a view model
// raises a request that the view answers, for example with a dialog. Touches no WPF type.
using System;

namespace Prism.Interactivity.InteractionRequest
{
    public interface INotification
    {
        string Title { get; set; }
    }

    public class Notification : INotification
    {
        public string Title { get; set; }
    }

    public class Confirmation : Notification
    {
        public bool Confirmed { get; set; }
    }

    /// <summary>
    /// A view model shown for a request: the host hands it the notification and the way to close.
    /// </summary>
    public interface IInteractionRequestAware
    {
        INotification Notification { get; set; }

        Action FinishInteraction { get; set; }
    }

    public class InteractionRequestedEventArgs : EventArgs
    {
        public InteractionRequestedEventArgs(INotification context, Action callback)
        {
            Context = context;
            Callback = callback;
        }

        public INotification Context { get; }

        /// <summary>
        /// The view calls this when the interaction is over.
        /// </summary>
        public Action Callback { get; }
    }

    public interface IInteractionRequest
    {
        event EventHandler<InteractionRequestedEventArgs> Raised;
    }

    public class InteractionRequest<T> : IInteractionRequest where T : INotification
    {
        public event EventHandler<InteractionRequestedEventArgs> Raised;

        public void Raise(T context)
        {
            Raise(context, c => { });
        }

        /// <summary>
        /// The callback gets the context back once the view that took the request has finished.
        /// </summary>
        public void Raise(T context, Action<T> callback)
        {
            Raised?.Invoke(this, new InteractionRequestedEventArgs(context, () => callback(context)));
        }
    }
}
