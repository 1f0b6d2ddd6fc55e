/*
 * Class-type picker that lists only Options class types; the overriding initializer runs before
 * the base constructor's first load.
 */
namespace SymbolPicker.ViewModels
{
    class OptionsClassTypeInfoPickerViewModel : ClassTypePickerBaseViewModel
    {
        public override Puzzle.Predefine.Domains.Services.Quote.SymbolType SymbolType { get; } = Puzzle.Predefine.Domains.Services.Quote.SymbolType.Options;


        public OptionsClassTypeInfoPickerViewModel(Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }
    }
}
