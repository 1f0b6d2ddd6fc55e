/*
 * A quote cell with Cell's change tracking turned on, so each new Value is compared with the
 * previous one.
 */
namespace OptionsMatrix.DataStruct
{
    internal class ValueChangeQuoteCell : QuoteCell
    {
        public ValueChangeQuoteCell(Interface.IColumn column , ViewModels.OptionsMatrixViewModel _OptionsMatrixViewModel)
            : base(column,_OptionsMatrixViewModel)
        {
            this.EnableValueChangeString = true;
        }
    }
}
