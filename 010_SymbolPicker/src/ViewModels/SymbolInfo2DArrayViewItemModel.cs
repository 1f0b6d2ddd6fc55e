/*
 * One cell of the option grid. It wraps an option contract, a checked flag and a strike value. A
 * cell created with a null contract reports itself disabled.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Domains;

namespace SymbolPicker.ViewModels
{
    public class SymbolInfo2DArrayViewItemModel : BindableBase
    {
        #region Private Fields
        private bool isChecked;
        private decimal strike;
        #endregion Private Fields

        #region Public Properties
        public bool IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                RaisePropertyChanged(nameof(IsChecked));
            }
        }
        public bool IsEnabled
        {
            // Enabled exactly when a contract was given. The contract is set only in the
            // constructor, so this never changes afterwards; the setter ignores its value and only
            // raises the notification.
            get => SymbolInfoBase != null;
            set
            {
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// 执行价
        /// </summary>
        public decimal Strike
        {
            get => strike;
            set
            {
                // An unchanged strike raises no notification.
                if (strike == value)
                {
                    return;
                }
                strike = value;
                RaisePropertyChanged(nameof(Strike));
            }
        }
        /// <summary>
        /// 合约
        /// </summary>
        public OptionSymbolInfo SymbolInfoBase { get; private set; }
        #endregion Public Properties

        #region Constructor
        public SymbolInfo2DArrayViewItemModel(OptionSymbolInfo symbolInfoBase)
        {
            // A null contract is accepted and gives a disabled placeholder cell.
            SymbolInfoBase = symbolInfoBase;
        }
        #endregion Constructor
    }
}
