/*
 * Node of the symbol picker tree; exchange, class and contract nodes share this type. Checking
 * works in three states. Setting true or false on a node pushes that value to every child. Each
 * parent counts its children that are true through PropertyChanged subscriptions made when the
 * children are added to Items, and turns that count into false, true or null for itself. After
 * each change the node asks its ParentViewModel to refresh the select-all and OK button states.
 * wasChecked records each node's previous state so a parent subtracts only for children it had
 * counted.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SymbolPicker.ViewModels
{
    internal class SymbolInfoTreeViewItemModel : BindableBase
    {
        #region Public Fields

        /// <summary>
        /// Adding a child sets its Parent and subscribes to its changes. Removing a child undoes
        /// both and discounts the child if it was checked.
        /// </summary>
        public ObservableCollection<SymbolInfoTreeViewItemModel> Items { get; } = new ObservableCollection<SymbolInfoTreeViewItemModel>();
        public NodeTypeEnum NodeType { get; set; }

        #endregion Public Fields

        #region Public Properties

        /// <summary>
        /// Assigned only by the parent's collection handler.
        /// </summary>
        public SymbolInfoTreeViewItemModel Parent { get; private set; }

        ClassTypePickerBaseViewModel _ParentViewModel = null;
        public ClassTypePickerBaseViewModel ParentViewModel
        {
            get
            {
                return _ParentViewModel;
            }
            set
            {
                _ParentViewModel = value;
                RaisePropertyChanged(nameof(ParentViewModel));
            }
        }
        /// <summary>
        /// 是否是合约节点
        /// </summary>
        public bool IsSymbolInfoNode => SymbolInfoBase != null;
        int _childSelectCount = 0;
        /// <summary>
        /// Number of direct children that are currently true. Every change maps onto IsChecked: 0
        /// gives false, Items.Count gives true, anything between gives null. For example, with 3
        /// children and 2 checked the node shows null.
        /// </summary>
        int childSelectCount
        {
            get { return _childSelectCount; }
            set
            {
                if (_childSelectCount != value)
                {
                    _childSelectCount = value;
                    if (_childSelectCount == 0)
                    {
                        IsChecked = false;
                    }
                    else if (_childSelectCount == Items.Count)
                    {
                        IsChecked = true;
                    }
                    else
                    {
                        IsChecked = null;
                    }
                }
            }
        }

        public SymbolInfoBase SymbolInfoBase { get; private set; }

        public SymbolType SymbolType
        {
            get
            {
                if (SymbolInfoBase != null)
                {
                    return SymbolInfoBase.SymbolType;
                }
                else
                {
                    // Nodes without a contract report the enum's zero value.
                    return 0;
                }
            }
        }

        private bool isExpanded = false;
        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                if (isExpanded == value)
                {
                    return;
                }
                isExpanded = value;
                RaisePropertyChanged(nameof(IsExpanded));
            }
        }

        private string header = String.Empty;
        /// <summary>
        /// 标头
        /// </summary>
        public string Header
        {
            get
            {
                return header;
            }
            set
            {
                if (header != value)
                {
                    header = value;
                    RaisePropertyChanged(nameof(Header));
                }
            }
        }

        /// <summary>
        /// 绑定数据
        /// </summary>
        public object Info { get; set; }

        /// <summary>
        /// Nodes start unchecked; null means some but not all children are checked.
        /// </summary>
        private bool? isChecked = false;
        /// <summary>
        /// Whether the node was checked before its latest change, so that its parent takes one off
        /// only for a child it had counted.
        /// </summary>
        private bool wasChecked;
        /// <summary>
        /// 是否勾选
        /// </summary>
        public bool? IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked != value)
                {
                    // Must be recorded before the notification below, because the parent's handler
                    // reads wasChecked while that notification is raised.
                    wasChecked = isChecked == true;
                    isChecked = value;
                    RaisePropertyChanged(nameof(IsChecked));
                    // Null is not pushed down, so a partial state never overwrites the children.
                    if (value.HasValue)
                    {
                        Items.CollectionChanged -= Items_CollectionChanged;
                        // Each child's change comes back through its handler and updates
                        // childSelectCount, which reassigns this node's IsChecked. This node may
                        // pass through null during the loop, and the last child brings the count
                        // to 0 or Items.Count, matching the value set here.
                        for (int i = 0; i < Items.Count; i++)
                        {
                            Items[i].IsChecked = value;
                        }
                        Items.CollectionChanged += Items_CollectionChanged;
                    }
                    // Nodes without a ParentViewModel skip the view refresh.
                    if (ParentViewModel != null)
                    {
                        ParentViewModel.UpdateSelectAllStatus();
                        ParentViewModel.UpdateOKButtonStatus();
                    }
                }
            }
        }

        #endregion Public Properties


        #region Constructors

        public SymbolInfoTreeViewItemModel(string header, NodeTypeEnum nodeType, object info)
        {
            Header = header;
            NodeType = nodeType;
            Info = info;
            // Subscribing before any child is added makes sure every added child gets wired to
            // this node.
            Items.CollectionChanged += Items_CollectionChanged;
        }

        #endregion Constructors


        #region Methods

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    if (item is SymbolInfoTreeViewItemModel symbolInfoTreeViewItemModel)
                    {
                        symbolInfoTreeViewItemModel.PropertyChanged -= symbolInfoTreeViewItemModel_PropertyChanged;
                        symbolInfoTreeViewItemModel.Parent = null;
                        // Only a child that is true at removal was counted, so only such a child
                        // lowers the count.
                        if (symbolInfoTreeViewItemModel.IsChecked != null && symbolInfoTreeViewItemModel.IsChecked == true)
                        {
                            childSelectCount--;
                        }
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is SymbolInfoTreeViewItemModel symbolInfoTreeViewItemModel)
                    {
                        symbolInfoTreeViewItemModel.Parent = this;
                        symbolInfoTreeViewItemModel.PropertyChanged += symbolInfoTreeViewItemModel_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// A child moving to true adds one. Moving from true to false or to null subtracts one.
        /// </summary>
        private void symbolInfoTreeViewItemModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsChecked changes affect the count; every other property is ignored.
            if (e.PropertyName == nameof(SymbolInfoTreeViewItemModel.IsChecked))
            {
                if (sender is SymbolInfoTreeViewItemModel symbolInfoTreeViewItemModel)
                {
                    // For example, a child going from null to false leaves the count unchanged,
                    // because it was never counted.
                    if (symbolInfoTreeViewItemModel.IsChecked.HasValue)
                    {
                        if (symbolInfoTreeViewItemModel.IsChecked.Value == true)
                        {
                            childSelectCount++;
                        }
                        else if (symbolInfoTreeViewItemModel.wasChecked)
                        {
                            childSelectCount--;
                        }
                    }
                    else if (symbolInfoTreeViewItemModel.wasChecked)
                    {
                        childSelectCount--;
                    }
                }
            }
        }

        #endregion Methods
    }
}
