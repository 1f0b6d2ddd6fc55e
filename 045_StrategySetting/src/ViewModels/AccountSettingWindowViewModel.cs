/*
 * Holds the thirteen ComboBoxItem lists that the account setting window binds to, one per name
 * suffix, so that each can be bound while another thread changes it. Each list is created empty
 * when its field is initialized. The constructor then registers that same instance with WPF's
 * BindingOperations.EnableCollectionSynchronization, paired with a private lock object of its own.
 * WPF takes that lock while it reads the list or handles its change notifications, so a writer on
 * another thread must hold the matching lock around its changes. Replacing a whole list is
 * announced through Prism's BindableBase.SetProperty.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace StrategySetting.ViewModels
{
    /// <summary>
    /// Derives from BindableBase so that assigning a list property raises PropertyChanged through
    /// SetProperty, while each list's own CollectionChanged event covers item additions and
    /// removals.
    /// </summary>
    public class AccountSettingWindowViewModel : BindableBase
    {
        /// <summary>
        /// Bound list for SSE_S. It starts as the empty collection created on its backing field, so
        /// a binding sees null only if null is assigned.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListTradingAccount_SSE_S
        {
            get { return _ListTradingAccount_SSE_S; }
            set
            {
                // ObservableCollection does not override equality, so this is a reference
                // comparison. Assigning the instance already held returns without a notification.
                // Any other instance, even one holding the same items, is stored and announced to
                // bindings.
                if (_ListTradingAccount_SSE_S == value)
                    return;
                // Stores the value and raises PropertyChanged for this property's name, so
                // bindings re-read the list.
                SetProperty(ref _ListTradingAccount_SSE_S, value);
            }
        }
        /// <summary>
        /// Created here, before the constructor body runs, which lets the constructor register this
        /// exact instance for synchronization.
        /// </summary>
        private ObservableCollection<ComboBoxItem> _ListTradingAccount_SSE_S = new ObservableCollection<ComboBoxItem>();

        /// <summary>
        /// Bound list for SSE_FO, paired with uiThreadLockObject_SSE_FO in the constructor.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListTradingAccount_SSE_FO
        {
            get { return _ListTradingAccount_SSE_FO; }
            set
            {
                if (_ListTradingAccount_SSE_FO == value)
                    return;
                SetProperty(ref _ListTradingAccount_SSE_FO, value);
            }
        }
        private ObservableCollection<ComboBoxItem> _ListTradingAccount_SSE_FO = new ObservableCollection<ComboBoxItem>();

        /// <summary>
        /// Bound list for CFFEX_F; its setter follows the same compare-then-SetProperty steps as
        /// the SSE_S list.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListTradingAccount_CFFEX_F
        {
            get { return _ListTradingAccount_CFFEX_F; }
            set
            {
                if (_ListTradingAccount_CFFEX_F == value)
                    return;
                SetProperty(ref _ListTradingAccount_CFFEX_F, value);
            }
        }
        private ObservableCollection<ComboBoxItem> _ListTradingAccount_CFFEX_F = new ObservableCollection<ComboBoxItem>();

        /// <summary>
        /// Bound list for CFFEX_O, paired with uiThreadLockObject_CFFEX_O.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListTradingAccount_CFFEX_O
        {
            get { return _ListTradingAccount_CFFEX_O; }
            set
            {
                if (_ListTradingAccount_CFFEX_O == value)
                    return;
                SetProperty(ref _ListTradingAccount_CFFEX_O, value);
            }
        }
        private ObservableCollection<ComboBoxItem> _ListTradingAccount_CFFEX_O = new ObservableCollection<ComboBoxItem>();

        /// <summary>
        /// Bound list for SZSE_S, paired with uiThreadLockObject_SZSE_S.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListTradingAccount_SZSE_S
        {
            get { return _ListTradingAccount_SZSE_S; }
            set
            {
                if (_ListTradingAccount_SZSE_S == value)
                    return;
                SetProperty(ref _ListTradingAccount_SZSE_S, value);
            }
        }
        private ObservableCollection<ComboBoxItem> _ListTradingAccount_SZSE_S = new ObservableCollection<ComboBoxItem>();

        /// <summary>
        /// Bound list for SZSE_FO, paired with uiThreadLockObject_SZSE_FO.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListTradingAccount_SZSE_FO
        {
            get { return _ListTradingAccount_SZSE_FO; }
            set
            {
                if (_ListTradingAccount_SZSE_FO == value)
                    return;
                SetProperty(ref _ListTradingAccount_SZSE_FO, value);
            }
        }
        private ObservableCollection<ComboBoxItem> _ListTradingAccount_SZSE_FO = new ObservableCollection<ComboBoxItem>();

        /// <summary>
        /// Bound list for SHFE_F, paired with uiThreadLockObject_SHFE_F.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListTradingAccount_SHFE_F
        {
            get { return _ListTradingAccount_SHFE_F; }
            set
            {
                if (_ListTradingAccount_SHFE_F == value)
                    return;
                SetProperty(ref _ListTradingAccount_SHFE_F, value);
            }
        }
        private ObservableCollection<ComboBoxItem> _ListTradingAccount_SHFE_F = new ObservableCollection<ComboBoxItem>();

        /// <summary>
        /// Bound list for SHFE_O, paired with uiThreadLockObject_SHFE_O.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListTradingAccount_SHFE_O
        {
            get { return _ListTradingAccount_SHFE_O; }
            set
            {
                if (_ListTradingAccount_SHFE_O == value)
                    return;
                SetProperty(ref _ListTradingAccount_SHFE_O, value);
            }
        }
        private ObservableCollection<ComboBoxItem> _ListTradingAccount_SHFE_O = new ObservableCollection<ComboBoxItem>();

        /// <summary>
        /// Bound list for DCE_F, paired with uiThreadLockObject_DCE_F.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListTradingAccount_DCE_F
        {
            get { return _ListTradingAccount_DCE_F; }
            set
            {
                if (_ListTradingAccount_DCE_F == value)
                    return;
                SetProperty(ref _ListTradingAccount_DCE_F, value);
            }
        }
        private ObservableCollection<ComboBoxItem> _ListTradingAccount_DCE_F = new ObservableCollection<ComboBoxItem>();

        /// <summary>
        /// Bound list for DCE_O, paired with uiThreadLockObject_DCE_O.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListTradingAccount_DCE_O
        {
            get { return _ListTradingAccount_DCE_O; }
            set
            {
                if (_ListTradingAccount_DCE_O == value)
                    return;
                SetProperty(ref _ListTradingAccount_DCE_O, value);
            }
        }
        private ObservableCollection<ComboBoxItem> _ListTradingAccount_DCE_O = new ObservableCollection<ComboBoxItem>();

        /// <summary>
        /// Bound list for CZCE_F, paired with uiThreadLockObject_CZCE_F.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListTradingAccount_CZCE_F
        {
            get { return _ListTradingAccount_CZCE_F; }
            set
            {
                if (_ListTradingAccount_CZCE_F == value)
                    return;
                SetProperty(ref _ListTradingAccount_CZCE_F, value);
            }
        }
        private ObservableCollection<ComboBoxItem> _ListTradingAccount_CZCE_F = new ObservableCollection<ComboBoxItem>();

        /// <summary>
        /// Bound list for CZCE_O, paired with uiThreadLockObject_CZCE_O.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListTradingAccount_CZCE_O
        {
            get { return _ListTradingAccount_CZCE_O; }
            set
            {
                if (_ListTradingAccount_CZCE_O == value)
                    return;
                SetProperty(ref _ListTradingAccount_CZCE_O, value);
            }
        }
        private ObservableCollection<ComboBoxItem> _ListTradingAccount_CZCE_O = new ObservableCollection<ComboBoxItem>();

        /// <summary>
        /// Bound list for INE_F. Of the suffixes, INE appears only with F here, so there is no
        /// INE_O list or lock.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ListTradingAccount_INE_F
        {
            get { return _ListTradingAccount_INE_F; }
            set
            {
                if (_ListTradingAccount_INE_F == value)
                    return;
                SetProperty(ref _ListTradingAccount_INE_F, value);
            }
        }
        private ObservableCollection<ComboBoxItem> _ListTradingAccount_INE_F = new ObservableCollection<ComboBoxItem>();

        /// <summary>
        /// Each list has its own lock, so a writer holding the lock for one list does not hold up
        /// WPF reads of the others. Being private and readonly, these locks can be taken only by
        /// code in this class, and they keep the identity they were registered with.
        /// </summary>
        private readonly object uiThreadLockObject_SSE_S = new object();
        private readonly object uiThreadLockObject_SSE_FO = new object();
        private readonly object uiThreadLockObject_CFFEX_F = new object();
        private readonly object uiThreadLockObject_CFFEX_O = new object();
        private readonly object uiThreadLockObject_SZSE_S = new object();
        private readonly object uiThreadLockObject_SZSE_FO = new object();
        private readonly object uiThreadLockObject_SHFE_F = new object();
        private readonly object uiThreadLockObject_SHFE_O = new object();
        private readonly object uiThreadLockObject_DCE_F = new object();
        private readonly object uiThreadLockObject_DCE_O = new object();
        private readonly object uiThreadLockObject_CZCE_F = new object();
        private readonly object uiThreadLockObject_CZCE_O = new object();
        private readonly object uiThreadLockObject_INE_F = new object();
        /// <summary>
        /// Registers the instance each list holds at this moment together with its lock. The
        /// registration belongs to that instance, so a collection assigned later through a setter
        /// is not registered by this class. EnableCollectionSynchronization is meant to be called
        /// on the UI thread, so this view model should be constructed there.
        /// </summary>
        public AccountSettingWindowViewModel()
        {
            BindingOperations.EnableCollectionSynchronization(ListTradingAccount_SSE_S, uiThreadLockObject_SSE_S);
            BindingOperations.EnableCollectionSynchronization(ListTradingAccount_SSE_FO, uiThreadLockObject_SSE_FO);
            BindingOperations.EnableCollectionSynchronization(ListTradingAccount_CFFEX_F, uiThreadLockObject_CFFEX_F);
            BindingOperations.EnableCollectionSynchronization(ListTradingAccount_CFFEX_O, uiThreadLockObject_CFFEX_O);
            BindingOperations.EnableCollectionSynchronization(ListTradingAccount_SZSE_S, uiThreadLockObject_SZSE_S);
            BindingOperations.EnableCollectionSynchronization(ListTradingAccount_SZSE_FO, uiThreadLockObject_SZSE_FO);
            BindingOperations.EnableCollectionSynchronization(ListTradingAccount_SHFE_F, uiThreadLockObject_SHFE_F);
            BindingOperations.EnableCollectionSynchronization(ListTradingAccount_SHFE_O, uiThreadLockObject_SHFE_O);
            BindingOperations.EnableCollectionSynchronization(ListTradingAccount_DCE_F, uiThreadLockObject_DCE_F);
            BindingOperations.EnableCollectionSynchronization(ListTradingAccount_DCE_O, uiThreadLockObject_DCE_O);
            BindingOperations.EnableCollectionSynchronization(ListTradingAccount_CZCE_F, uiThreadLockObject_CZCE_F);
            BindingOperations.EnableCollectionSynchronization(ListTradingAccount_CZCE_O, uiThreadLockObject_CZCE_O);
            BindingOperations.EnableCollectionSynchronization(ListTradingAccount_INE_F, uiThreadLockObject_INE_F);
        }
    }


}
