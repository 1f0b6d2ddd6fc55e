namespace PositionModule.DataStruct
{
    /// <summary>
    /// The position widget's saved layout (GetSettingString / SetSettingString), kept as JSON.
    /// </summary>
    public class LayoutSave
    {
        public object Tag { get; set; }
        public int ClosePercentSelectedIndex { get; set; }
        public PositionGroupingTypeEnum SelectedPositionGroupingType { get; set; }
    }
}
