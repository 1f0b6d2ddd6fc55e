namespace OrderTicket
{
    /// <summary>
    /// What an AddNewTab message carries in its AddType: a symbol pick (the symbol search box and
    /// the picker leave it 0) or a layout's symbols (1, one window each).
    /// </summary>
    public enum AddTabTypeEnum
    {
        Symbol = 0,
        Layout = 1
    }
}
