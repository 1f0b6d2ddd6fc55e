namespace OptionSkew.Enum
{
    /// <summary>
    /// Which side the chart draws, in the order of the option-type choices (OptionTypeIndexItemCall,
    /// Put, Both). ALL, the view model's starting value, is Both under another name.
    /// </summary>
    public enum OptionType
    {
        Call = 0,
        Put = 1,
        Both = 2,
        ALL = Both
    }
}
