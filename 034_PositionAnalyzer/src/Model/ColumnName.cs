/*
 * Header texts for the gap column and the percent column.
 */
namespace PositionAnalyzer.Model
{
    static class ColumnName
    {
        public static string COLUMN_NAME_GAP { get; } = "Gap";

        public static string COLUMN_NAME_INTERVAL { get; } = "%";
    }
}
