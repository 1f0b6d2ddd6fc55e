namespace OptionsMatrix.DataStruct
{
    /// <summary>
    /// A quote cell that compares each new value with the previous one and shows the price change
    /// string and its colour.
    /// </summary>
    internal class QuoteCell2 : QuoteCell
    {
        public QuoteCell2(Interface.IColumn column , ViewModels.OptionsMatrixViewModel _OptionsMatrixViewModel)
            : base(column,_OptionsMatrixViewModel)
        {
            this.EnableValueChangeString = true;
        }
    }
}
