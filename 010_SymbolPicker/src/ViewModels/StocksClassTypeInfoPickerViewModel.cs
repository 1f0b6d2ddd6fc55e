/*
 * Class-type picker that lists only Stock class types; the overriding initializer runs before the
 * base constructor's first load.
 */
namespace SymbolPicker.ViewModels
{
    class StocksClassTypeInfoPickerViewModel : ClassTypePickerBaseViewModel
    {
        public override Puzzle.Predefine.Domains.Services.Quote.SymbolType SymbolType { get; } = Puzzle.Predefine.Domains.Services.Quote.SymbolType.Stock;

        public StocksClassTypeInfoPickerViewModel(Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }
    }
}
