/*
 * Base view model shared by the symbol pickers. The constructor subscribes to the service's
 * SymbolInfoUpdate event, and each raise is forwarded to the abstract OnSymbolInfoUpdate. Release
 * removes that subscription. Subclasses supply the item loading (InitializeItemsSource) and the
 * result extraction (GetSelected, GetAllSymbol). IsReady and IsLoading carry load state for
 * binding and notify only on real changes.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains;
using System.Windows;
using SymbolPicker.Views;
using Puzzle.Predefine.Domains.Services.Quote;
using Newtonsoft.Json;

namespace SymbolPicker.ViewModels
{
    public abstract class BaseViewModel : BindableBase
    {

        protected Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService symbolInfoService;
        protected bool isReady = false;
        protected bool isLoading = false;
        public BaseViewModel(Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService symbolInfoService)
        {
            this.symbolInfoService = symbolInfoService;
            // The service keeps a reference to this handler, so the view model stays reachable
            // from the service until Release unsubscribes it.
            this.symbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
        }

        public abstract object GetSelected();

        public abstract object GetAllSymbol();

        private void SymbolInfoService_SymbolInfoUpdate()
        {
            OnSymbolInfoUpdate();
        }

        public bool IsReady
        {
            get
            {
                return isReady;
            }
            set
            {
                // Skips notification when the value is unchanged, so repeated sets do not cause
                // redundant UI updates.
                if (this.isReady == value)
                {
                    return;
                }

                this.isReady = value;
                RaisePropertyChanged(nameof(IsReady));
            }
        }

        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                if (this.isLoading == value)
                {
                    return;
                }

                this.isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        protected abstract void InitializeItemsSource();


        public virtual void Release()
        {
            symbolInfoService.SymbolInfoUpdate -= SymbolInfoService_SymbolInfoUpdate;
        }

        protected abstract void OnSymbolInfoUpdate();

        /// <summary>
        /// Rebuilds the items through the subclass's InitializeItemsSource, which also resets check
        /// state.
        /// </summary>
        public virtual void ResetState()
        {
            InitializeItemsSource();
        }

        System.Windows.Visibility _VisibilityMerge = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility VisibilityMerge
        {
            get
            {
                return _VisibilityMerge;
            }
            set
            {
                // Unlike IsReady and IsLoading, this notifies even when the value is unchanged.
                _VisibilityMerge = value;
                RaisePropertyChanged(nameof(VisibilityMerge));
            }
        }

        System.Windows.Visibility _VisibilityNewStrategyMode = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility VisibilityNewStrategyMode
        {
            get
            {
                return _VisibilityNewStrategyMode;
            }
            set
            {
                _VisibilityNewStrategyMode = value;
                RaisePropertyChanged(nameof(VisibilityNewStrategyMode));
            }
        }
    }
}
