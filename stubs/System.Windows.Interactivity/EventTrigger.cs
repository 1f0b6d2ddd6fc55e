// Stand-in for System.Windows.Interactivity's EventTrigger: fires its actions when an event of its
// source (SourceObject, else the element it is attached to) is raised.
using System;
using System.Reflection;
using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Listens to the event named by GetEventName (EventName unless a derived trigger says
    /// otherwise) on SourceObject, or on the associated element while SourceObject is not set,
    /// and invokes its actions with the event's EventArgs. A SourceObject that is set (for
    /// instance by a binding) but null is listened to once it has a value.
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
            "EventName", typeof(string), typeof(EventTrigger),
            new PropertyMetadata("Loaded", OnSourceChanged));

        public static readonly DependencyProperty SourceObjectProperty = DependencyProperty.Register(
            "SourceObject", typeof(object), typeof(EventTrigger),
            new PropertyMetadata(null, OnSourceChanged));

        private static readonly MethodInfo OnEventMethod =
            typeof(EventTrigger).GetMethod("OnEventRaised", BindingFlags.NonPublic | BindingFlags.Instance);

        private object hookedSource;
        private EventInfo hookedEvent;
        private Delegate handler;

        public EventTrigger()
        {
        }

        public EventTrigger(string eventName)
        {
            EventName = eventName;
        }

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public object SourceObject
        {
            get { return GetValue(SourceObjectProperty); }
            set { SetValue(SourceObjectProperty, value); }
        }

        protected virtual string GetEventName()
        {
            return EventName;
        }

        /// <summary>Called when the event is raised; invokes the actions.</summary>
        protected virtual void OnEvent(EventArgs eventArgs)
        {
            InvokeActions(eventArgs);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            Hook();
        }

        protected override void OnDetaching()
        {
            Unhook();
            base.OnDetaching();
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EventTrigger trigger = (EventTrigger)d;
            if (trigger.AssociatedObject == null)
                return;
            trigger.Unhook();
            trigger.Hook();
        }

        private void Hook()
        {
            object source = ReadLocalValue(SourceObjectProperty) == DependencyProperty.UnsetValue
                ? AssociatedObject
                : SourceObject;
            string eventName = GetEventName();
            if (source == null || string.IsNullOrEmpty(eventName))
                return;
            EventInfo eventInfo = source.GetType().GetEvent(eventName);
            if (eventInfo == null)
                throw new ArgumentException("The event '" + eventName + "' was not found on " + source.GetType().Name + ".");
            // The handler (object, EventArgs) binds to any event whose arguments derive from EventArgs.
            handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, OnEventMethod);
            eventInfo.AddEventHandler(source, handler);
            hookedSource = source;
            hookedEvent = eventInfo;
        }

        private void Unhook()
        {
            if (hookedSource != null)
                hookedEvent.RemoveEventHandler(hookedSource, handler);
            hookedSource = null;
            hookedEvent = null;
            handler = null;
        }

        private void OnEventRaised(object sender, EventArgs e)
        {
            OnEvent(e);
        }
    }
}
