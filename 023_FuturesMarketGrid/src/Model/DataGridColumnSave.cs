/*
 * Holds one column's saved layout, matched to its column by default display index in
 * DataGridColumnSetting.Update.
 */
namespace FuturesMarketGrid.Model
{
    public class DataGridColumnSave
    {
        public int DefaultDisplayIndex { get; set; }
        public int DisplayIndex { get; set; }
        public bool IsShow { get; set; }
        public double Width { get; set; }
        public DataGridColumnSave() { }
    }
}
