/*
 * Picker that lists every symbol of the current ClassInfo in a flat collection and exposes a
 * single selected symbol. InitializeItemsSource empties the list, refills it from
 * ClassInfo.SymbolInfoHashSet, and sets IsLoading and IsReady around the fill. Symbol info updates
 * and ResetState both rebuild the list this way. Every write to ItemsSource takes
 * uiThreadLockObject, the same lock registered with WPF, so the collection can be filled off the
 * UI thread.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace SymbolPicker.ViewModels
{
    /// <summary>
    /// 股期选则器 ViewModel
    /// </summary>
    internal class StockAndFuturesSymbolInfoPickerViewModel : SymbolInfoPickerBaseViewModel
    {
        #region Public Properties

        private SymbolInfoBase selectionSymbolInfo = null;
        public SymbolInfoBase SelectionSymbolInfo
        {
            get
            {
                return this.selectionSymbolInfo;
            }
            set
            {
                // The setter always raises the notification, even when the same value is assigned
                // again.
                this.selectionSymbolInfo = value;
                RaisePropertyChanged(nameof(SelectionSymbolInfo));
            }
        }

        readonly object uiThreadLockObject = new object();

        public ObservableCollection<SymbolInfoBase> ItemsSource { get; } = new ObservableCollection<SymbolInfoBase>();
        #endregion Public Properties

        #region Constructor
        public StockAndFuturesSymbolInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
            // Registering the lock makes WPF take uiThreadLockObject whenever it reads the
            // collection, so writes must hold the same lock.
            BindingOperations.EnableCollectionSynchronization(this.ItemsSource, this.uiThreadLockObject);
        }
        #endregion Constructor

        /// <summary>
        /// Returns a List copy as object; it is empty when nothing is loaded and never null.
        /// </summary>
        public override object GetAllSymbol()
        {
            List<SymbolInfoBase> ListClass = new List<SymbolInfoBase>();
            if (ItemsSource!= null&& ItemsSource.Count > 0)
            {
                ListClass = ItemsSource.ToList();
            }
            return ListClass;
        }

        /// <summary>
        /// Returns null when nothing is selected.
        /// </summary>
        public override object GetSelected()
        {
            if (SelectionSymbolInfo == null)
            {
                return null;
            }
            else
            {
                return SelectionSymbolInfo;
            }
        }

        protected override void InitializeItemsSource()
        {
            // IsReady goes false before the list is cleared, so consumers see the picker as not
            // ready while the list is empty.
            IsReady = false;
            lock (this.uiThreadLockObject)
            {
                this.ItemsSource.Clear();
            }

            // With no ClassInfo the list stays empty and IsReady stays false.
            if (ClassInfo == null)
            {
                return;
            }
            IsLoading = true;
            lock (this.uiThreadLockObject)
            {
                // The whole set is added in one step while the lock is held.
                this.ItemsSource.AddRange(ClassInfo.SymbolInfoHashSet);
            }
            IsLoading = false;
            IsReady = true;
        }
        /// <summary>
        /// An update rebuilds the list from scratch; SelectionSymbolInfo is not cleared.
        /// </summary>
        protected override void OnSymbolInfoUpdate()
        {
            this.InitializeItemsSource();
        }
        public override void ResetState()
        {
            InitializeItemsSource();
        }
    }
}
