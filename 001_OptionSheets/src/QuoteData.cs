namespace OptionSheets
{
    /// <summary>
    /// Quote of one symbol as the sheet keeps it: bound quotes sit in MainControl.dict_binding_data
    /// (cleared when the product changes), and MainControl.quote is the underlying's last quote
    /// that UpdateAtm2 shades the strikes by.
    /// </summary>
    public class QuoteData
    {
        public string Symbol { get; set; } = "";

        public decimal Price { get; set; }
    }
}
