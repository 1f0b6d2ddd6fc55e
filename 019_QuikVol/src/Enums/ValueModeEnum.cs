namespace QuikVol.Enums
{
    /// <summary> 選擇 RawData or Percentage </summary>
    public enum ValueModeEnum
    {
        /// <summary>
        /// Chooses raw values or percentage change.
        /// </summary>
        RawData,
        PercentageData
    }
}
