// Stand-in for System.Windows.Interactivity's TriggerBase and TriggerAction (with TriggerAction<T>):
// a trigger attached to an element that, when it fires, invokes the actions it holds.
using System;
using System.Windows;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A trigger attached to one element. Derived triggers call InvokeActions when their condition
    /// is met; the actions written inside the trigger in XAML go to Actions.
    /// </summary>
    [ContentProperty("Actions")]
    public abstract class TriggerBase : Freezable, IAttachedObject
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            "Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata(null));

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        private DependencyObject associatedObject;

        protected TriggerBase()
        {
            // Held in a dependency property so that the actions share the trigger's DataContext.
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions
        {
            get { return (TriggerActionCollection)GetValue(ActionsProperty); }
        }

        protected DependencyObject AssociatedObject
        {
            get { return associatedObject; }
        }

        DependencyObject IAttachedObject.AssociatedObject
        {
            get { return associatedObject; }
        }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == associatedObject)
                return;
            if (associatedObject != null)
                throw new InvalidOperationException("The trigger is already attached to another object.");
            associatedObject = dependencyObject;
            Actions.Attach(dependencyObject);
            OnAttached();
        }

        public void Detach()
        {
            if (associatedObject == null)
                return;
            OnDetaching();
            Actions.Detach();
            associatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        /// <summary>Invokes every action of this trigger with the given parameter, in order.</summary>
        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in Actions)
                action.CallInvoke(parameter);
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }

        // A trigger is live (it holds its element and handlers): it is never frozen.
        protected override bool FreezeCore(bool isChecking)
        {
            return false;
        }
    }

    /// <summary>An action that a trigger invokes; derived actions do their work in Invoke.</summary>
    public abstract class TriggerAction : Freezable, IAttachedObject
    {
        private DependencyObject associatedObject;

        protected DependencyObject AssociatedObject
        {
            get { return associatedObject; }
        }

        DependencyObject IAttachedObject.AssociatedObject
        {
            get { return associatedObject; }
        }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == associatedObject)
                return;
            if (associatedObject != null)
                throw new InvalidOperationException("The action is already attached to another object.");
            associatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            if (associatedObject == null)
                return;
            OnDetaching();
            associatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected abstract void Invoke(object parameter);

        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }

        protected override bool FreezeCore(bool isChecking)
        {
            return false;
        }
    }

    /// <summary>An action that can only be attached to a T, which AssociatedObject gives typed.</summary>
    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }

        protected override void OnAttached()
        {
            if (!(base.AssociatedObject is T))
                throw new InvalidOperationException(GetType().Name + " can only be attached to a " + typeof(T).Name + ".");
            base.OnAttached();
        }
    }
}
