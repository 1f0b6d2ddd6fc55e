// Stand-in for System.Windows.Interactivity's Interaction and TriggerCollection: the attached
// Interaction.Triggers collection, which attaches every trigger in it to the element that holds it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        // Read through GetTriggers, which creates the collection on first use and attaches it to
        // the element (XAML adds the triggers written under <i:Interaction.Triggers> to the
        // collection it returns).
        private static readonly DependencyProperty TriggersStoreProperty = DependencyProperty.RegisterAttached(
            "TriggersStore", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            TriggerCollection triggers = (TriggerCollection)obj.GetValue(TriggersStoreProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection();
                obj.SetValue(TriggersStoreProperty, triggers);
                triggers.Attach(obj);
            }
            return triggers;
        }
    }

    /// <summary>
    /// A collection of objects attached together to one element: each item added while the
    /// collection is attached is attached too, each one removed is detached. Being a Freezable
    /// held in a dependency property of the element, it and its items take the element's
    /// DataContext, so bindings on triggers and actions resolve against it.
    /// </summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T> where T : DependencyObject, IAttachedObject
    {
        // The items as last seen, so that a Reset (Clear) can detach the ones it removed.
        private readonly List<T> snapshot = new List<T>();

        protected AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject obj)
        {
            if (obj == AssociatedObject)
                return;
            if (AssociatedObject != null)
                throw new InvalidOperationException("The collection is already attached to another object.");
            AssociatedObject = obj;
            foreach (T item in this)
                item.Attach(obj);
        }

        public void Detach()
        {
            foreach (T item in this)
                item.Detach();
            AssociatedObject = null;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            List<T> removed = new List<T>(snapshot);
            removed.RemoveAll(item => Contains(item));
            List<T> added = new List<T>(this);
            added.RemoveAll(item => snapshot.Contains(item));
            snapshot.Clear();
            snapshot.AddRange(this);
            if (AssociatedObject == null)
                return;
            foreach (T item in removed)
                item.Detach();
            foreach (T item in added)
                item.Attach(AssociatedObject);
        }
    }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection();
        }
    }

    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }

    /// <summary>An object that can be attached to one DependencyObject at a time.</summary>
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }
}
