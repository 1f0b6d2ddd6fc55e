namespace OptionSkew.Enum
{
    /// <summary>
    /// What the Y axis shows, in the order of the display choices (the index a combo box binds
    /// through DisplayDataTypeConverter). IV, the starting value, is the implied volatility that
    /// ChartManager draws as Volatility. None (no choice, index -1) and Actual are compared only;
    /// ChartManager draws nothing for them.
    /// </summary>
    public enum DisplayDataType
    {
        None = -1,
        IV = 0,
        Volatility = IV,
        Delta = 1,
        Theta = 2,
        Actual = 3
    }
}
