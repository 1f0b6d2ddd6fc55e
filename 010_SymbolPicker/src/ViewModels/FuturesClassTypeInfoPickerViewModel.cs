/*
 * Class-type picker for futures. It only reports SymbolType.Futures and passes the symbol info
 * service to ClassTypePickerBaseViewModel, which holds the rest of the behaviour.
 */
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace SymbolPicker.ViewModels
{
    internal class FuturesClassTypeInfoPickerViewModel : ClassTypePickerBaseViewModel
    {
        #region Public Properties

        public override SymbolType SymbolType => SymbolType.Futures;

        #endregion Public Properties


        #region Constructors

        public FuturesClassTypeInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {

        }

        #endregion Constructors
    }
}
