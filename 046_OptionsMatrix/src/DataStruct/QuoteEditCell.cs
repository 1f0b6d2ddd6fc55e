/*
 * A quote cell with an extra bindable IsEdit flag raised through SetProperty. All data handling,
 * queuing and colouring come from QuoteCell unchanged.
 */
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Domains.Services.Order;


namespace OptionsMatrix.DataStruct
{
    internal class QuoteEditCell : QuoteCell
    {
        private bool isEdit;
        public bool IsEdit
        {
            get
            {
                return this.isEdit;
            }
            set
            {
                SetProperty(ref this.isEdit, value);
            }
        }

        public QuoteEditCell(Interface.IColumn column , ViewModels.OptionsMatrixViewModel _OptionsMatrixViewModel)
            : base(column,_OptionsMatrixViewModel)
        {

        }
    }
}
