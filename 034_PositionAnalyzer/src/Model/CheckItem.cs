/*
 * Models a node in a tri-state check tree. Setting a parent to true or false pushes that value
 * down to every child, and each child's change is counted back up so the parent shows true, false
 * or null for mixed. Only an item built with isParent true owns a Child collection. Adding an item
 * to that collection subscribes to its PropertyChanged, and that subscription is what links a
 * child to its parent; the Parent property is only a stored reference. childCheckedCount, guarded
 * by the instance lock, is the sole input to the derived parent state.
 */
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using Predefine.Utilities;

namespace PositionAnalyzer.Model
{
    public class CheckItem : BindableBase
    {
        private readonly ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();
        private int childCheckedCount;

        private bool? isChecked = false;

        private bool isThreeState = true;

        private string display;

        public bool? IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;

                // A null assigned while IsThreeState is off is stored as false.
                isChecked = IsThreeState ? value : (value ?? false);

                // Only a definite true or false cascades; a null set on a parent leaves its
                // children as they are.
                if (isChecked != null && isChecked.HasValue && Child != null)
                    CheckAll(isChecked.Value);

                // Raised after the cascade, so a listening parent sees this item's final value.
                RaisePropertyChanged(nameof(IsChecked));
            }
        }

        public string Display
        {
            get => display;
            set
            {
                display = value;
                RaisePropertyChanged(nameof(Display));
            }
        }

        public ObservableCollection<CheckItem> Child { get; private set; }
        public CheckItem Parent { get; private set; }

        public bool IsThreeState
        {
            // This getter returns the value kept by the setter.
            get => isThreeState;
            set
            {
                if (isThreeState != value)
                {
                    isThreeState = value;
                    RaisePropertyChanged(nameof(IsThreeState));
                }
            }
        }

        public CheckItem(bool isParent) : this(null, isParent)
        {
        }

        public CheckItem(CheckItem parent, bool isParent)
        {
            if (isParent)
            {
                Child = new ObservableCollection<CheckItem>();
                Child.CollectionChanged += Child_CollectionChanged;
            }
            Parent = parent;
        }

        private void Child_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed children that were checked lower the count and lose the handler; added
            // checked children raise it. For example, adding two checked children and one
            // unchecked child to an empty list gives 2 of 3, which UpdateCheckState turns into
            // null.
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    if (item is CheckItem ci)
                    {
                        if (ci.IsChecked.HasValue && ci.IsChecked.Value)
                        {
                            readerWriterLockSlim.EnterWriteLock();
                            childCheckedCount--;
                            readerWriterLockSlim.ExitWriteLock();
                        }
                        ci.PropertyChanged -= Child_PropertyChanged;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is CheckItem ci)
                    {
                        if (ci.IsChecked.HasValue && ci.IsChecked.Value)
                        {
                            readerWriterLockSlim.EnterWriteLock();
                            childCheckedCount++;
                            readerWriterLockSlim.ExitWriteLock();
                        }
                        ci.PropertyChanged += Child_PropertyChanged;
                    }
                }
            }
            UpdateCheckState();
        }

        private void CheckAll(bool isCheck)
        {
            if (Child == null) return;

            readerWriterLockSlim.WriteThreadSafe(() =>
            {
                for (int i = 0; i < Child.Count; i++)
                {
                    // The handler is detached while each child is set, so these changes are not
                    // counted one by one here; the count is set in one step below.
                    Child[i].PropertyChanged -= Child_PropertyChanged;
                    Child[i].IsChecked = isCheck;
                    Child[i].PropertyChanged += Child_PropertyChanged;
                }

                // Every child now holds isCheck, so the count is either all children or none.
                childCheckedCount = isCheck == true ? Child.Count : 0;
            });
        }

        private void UpdateCheckState()
        {
            readerWriterLockSlim.ReadThreadSafe(() =>
            {
                // Writes the field, not the property, so a derived state never cascades back down
                // through CheckAll. With 3 children, 3 checked gives true, 0 gives false, and 1 or
                // 2 give null. With no children, 0 equals Count, so the result is true.
                if (childCheckedCount == Child.Count) isChecked = true;
                else if (childCheckedCount == 0) isChecked = false;
                else isChecked = null;

                // Raised even when the value is unchanged, so this item's own parent recounts in
                // turn.
                RaisePropertyChanged(nameof(IsChecked));
            });
        }

        /// <summary>
        /// Any change of a child to false or null recounts the children that are checked.
        /// </summary>
        private void Child_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsChecked))
            {
                if (sender is CheckItem ci)
                {
                    // A child turning checked adds one, so 1 of 3 becomes 2 of 3, which still maps
                    // to null.
                    if (ci.IsChecked.HasValue && ci.IsChecked.Value == true)
                    {
                        readerWriterLockSlim.EnterWriteLock();
                        childCheckedCount++;
                        readerWriterLockSlim.ExitWriteLock();
                    }
                    else
                    {
                        readerWriterLockSlim.EnterWriteLock();
                        childCheckedCount = Child.Count(c => c.IsChecked == true);
                        readerWriterLockSlim.ExitWriteLock();
                    }
                    UpdateCheckState();
                }
            }
        }

        public virtual void Release()
        {
            // Drops the parent reference, then empties Child when this item has one; leaf items
            // skip the Clear.
            Parent = null;
            Child?.Clear();
        }
    }
}
