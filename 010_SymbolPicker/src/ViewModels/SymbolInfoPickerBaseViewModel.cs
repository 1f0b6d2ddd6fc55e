/*
 * Adds the selected class to the picker base. Each assignment, including null or the same value,
 * immediately reruns InitializeItemsSource, so setting ClassInfo is what loads that class's
 * symbols.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace SymbolPicker.ViewModels
{
    public abstract class SymbolInfoPickerBaseViewModel : BaseViewModel
    {
        public SymbolInfoPickerBaseViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }

        ClassTypeInfo classInfo;
        public ClassTypeInfo ClassInfo {
            get
            {
                return classInfo;
            }
            set
            {
                classInfo = value;
                InitializeItemsSource();
            }
        }
    }
}
