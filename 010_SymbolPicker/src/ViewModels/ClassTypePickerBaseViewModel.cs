/*
 * Shows a two-level tree of exchanges and their class types for the SymbolType a subclass
 * supplies, and returns the checked or all class nodes as ClassTypeInfo lists. The constructor
 * registers ItemsSource for WPF collection synchronization under uiThreadLockObject and then loads
 * the tree. Every clear, fill and traversal of ItemsSource takes that lock. Any symbol-info update
 * reloads the whole tree. SelectAll and EnableOK are recomputed only when callers invoke
 * UpdateSelectAllStatus or UpdateOKButtonStatus.
 */
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.Generic;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Domains;
using System.Collections.ObjectModel;
using System.Windows.Data;
using Puzzle.Predefine.Interfaces;

namespace SymbolPicker.ViewModels
{
    abstract class ClassTypePickerBaseViewModel : BaseViewModel
    {
        /// <summary>
        /// The base returns the enum default. Subclasses override it with an auto-property
        /// initializer, which C# runs before the base constructor, so the first load already sees
        /// the subclass value.
        /// </summary>
        public virtual Puzzle.Predefine.Domains.Services.Quote.SymbolType SymbolType { get; }


        public ClassTypePickerBaseViewModel(Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
            // Registration happens before the first fill so bound views accept changes made from
            // other threads while the same lock is held.
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(ItemsSource, uiThreadLockObject);

            InitializeItemsSource();

        }

        public ObservableCollection<SymbolInfoTreeViewItemModel> ItemsSource { get; } = new ObservableCollection<SymbolInfoTreeViewItemModel>();
        readonly object uiThreadLockObject = new object();

        protected override void InitializeItemsSource()
        {
            // Guards against overlapping loads. A call made while a load is in progress returns
            // without doing anything.
            if (IsLoading)
            {
                return;
            }
            IsLoading = true;
            IsReady = false;

            // A null result becomes an empty list in MakeSymbolItemsSource, so the tree is cleared
            // rather than left stale.
            var resultType = symbolInfoService.GetExchangeInfos(this.SymbolType);
            var treeViewitems = MakeSymbolItemsSource(resultType);
            ApplyItemsSource(treeViewitems);
        }

        void ApplyItemsSource(List<SymbolInfoTreeViewItemModel> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                // Clears check state and links each exchange node back to this view model before
                // the nodes are published.
                list[i].IsChecked = false;
                list[i].ParentViewModel = this;
            }

            lock (uiThreadLockObject)
            {
                ItemsSource.Clear();
                ItemsSource.AddRange(list);
            }
            // The flags flip only after the new items are in place, so IsReady never signals a
            // half-filled tree.
            IsLoading = false;
            IsReady = true;
        }

        List<SymbolInfoTreeViewItemModel> MakeSymbolItemsSource(List<ExchangeInfo> list)
        {
            var result = new List<SymbolInfoTreeViewItemModel>();
            if (list == null)
            {
                return result;
            }

            for (int i = 0; i < list.Count; i++)
            {
                ExchangeInfo exchangeInfo = list[i];
                var node = new SymbolInfoTreeViewItemModel(exchangeInfo.GetDisplayExchange(), NodeTypeEnum.Exchange, exchangeInfo);
                // Only the first exchange is expanded initially.
                if (i == 0)
                {
                    node.IsExpanded = true;
                }

                foreach (ClassTypeInfo classType in exchangeInfo.ClassTypeInfoHashSet)
                {
                    // Virtual and index class types are never offered. If an exchange has only
                    // such classes, it ends up with no children and is dropped below.
                    if (classType.IsVirtual || classType.IsIndex)
                    {
                        continue;
                    }

                    var classNode = new SymbolInfoTreeViewItemModel(classType.GetDisplayClassType(), NodeTypeEnum.Class, classType);

                    node.Items.Add(classNode);
                }

                if (node.Items.Count > 0)
                {
                    result.Add(node);
                }
            }

            return result;
        }

        /// <summary>
        /// Collects every class node whatever its check state. It returns null, not an empty list,
        /// when the tree has no classes.
        /// </summary>
        public override object GetAllSymbol()
        {
            var result = new List<SymbolInfoTreeViewItemModel>();

            lock (uiThreadLockObject)
            {
                for (int i = 0; i < ItemsSource.Count; i++)
                {
                    GetAll(ItemsSource[i], result);
                }
            }

            var ret = new List<ClassTypeInfo>();
            for (int i = 0; i < result.Count; i++)
            {
                if (result[i].Info is ClassTypeInfo ClassTypeInfo)
                {
                    ret.Add(ClassTypeInfo);
                }
            }

            // Returns null for an empty result, consistent with GetSelected.
            if (ret.Count == 0)
            {
                return null;
            }

            return ret;
        }

        public override object GetSelected()
        {
            var result = new List<SymbolInfoTreeViewItemModel>();

            lock (uiThreadLockObject)
            {
                for (int i = 0; i < ItemsSource.Count; i++)
                {
                    GetSelected(ItemsSource[i], result);
                }
            }

            var ret = new List<ClassTypeInfo>();
            for (int i = 0; i < result.Count; i++)
            {
                if (result[i].Info is ClassTypeInfo ClassTypeInfo)
                {
                    ret.Add(ClassTypeInfo);
                }
            }

            if (ret.Count == 0)
            {
                return null;
            }

            return ret;
        }

        void GetSelected(SymbolInfoTreeViewItemModel node, List<SymbolInfoTreeViewItemModel> result)
        {
            // IsChecked is tri-state. A null (partial) state never counts, and checked exchange
            // nodes are not added themselves. The recursion still descends into their children.
            if (node.IsChecked.HasValue)
            {
                if (node.IsChecked.Value && node.NodeType == NodeTypeEnum.Class)
                {
                    result.Add(node);
                }
            }

            for (int i = 0; i < node.Items.Count; i++)
            {
                GetSelected(node.Items[i], result);
            }
        }

        void GetAll(SymbolInfoTreeViewItemModel node, List<SymbolInfoTreeViewItemModel> result)
        {
            if (node.NodeType == NodeTypeEnum.Class)
            {
                result.Add(node);
            }

            for (int i = 0; i < node.Items.Count; i++)
            {
                GetAll(node.Items[i], result);
            }
        }

        protected override void OnSymbolInfoUpdate()
        {
            InitializeItemsSource();
        }

        /// <summary>
        /// SelectAll becomes true only if every top-level exchange node is exactly true. For
        /// example, one partial exchange (null) makes it false, and an empty tree makes it true. It
        /// writes the field directly so the setter's cascade to the nodes does not run.
        /// </summary>
        public void UpdateSelectAllStatus()
        {
            foreach (var treeViewModel in ItemsSource)
            {
                if (treeViewModel.IsChecked != true)
                {
                    _SelectAll = false;
                    RaisePropertyChanged(nameof(SelectAll));
                    return;
                }
            }

            _SelectAll = true;
            RaisePropertyChanged(nameof(SelectAll));
        }

        bool _SelectAll;
        public bool SelectAll
        {
            get
            {
                return _SelectAll;
            }
            set
            {
                // Setting SelectAll pushes the value to every exchange node.
                _SelectAll = value;
                RaisePropertyChanged(nameof(SelectAll));

                if (_SelectAll)
                {
                    foreach (var treeViewModel in ItemsSource)
                    {
                        treeViewModel.IsChecked = true;
                    }
                }
                else
                {
                    foreach (var treeViewModel in ItemsSource)
                    {
                        treeViewModel.IsChecked = false;
                    }
                }
            }
        }

        bool _EnableOK;
        public bool EnableOK
        {
            get
            {
                return _EnableOK;
            }
            set
            {
                _EnableOK = value;
                RaisePropertyChanged(nameof(EnableOK));
            }
        }


        /// <summary>
        /// Relies on GetSelected returning null when no class node is checked.
        /// </summary>
        public void UpdateOKButtonStatus()
        {
            if (GetSelected() == null)
            {
                EnableOK = false;
                return;
            }

            EnableOK = true;
        }

        bool _IsMerge;
        public bool IsMerge
        {
            get
            {
                return _IsMerge;
            }
            set
            {
                _IsMerge = value;
                RaisePropertyChanged(nameof(IsMerge));
            }
        }
    }
}
