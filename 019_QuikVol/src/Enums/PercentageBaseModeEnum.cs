/*
 * Percentages based on the open or the chart's first data point.
 */
namespace QuikVol.Enums
{
    public enum PercentageBaseModeEnum
    {
        Open,
        FirstDataInCahrt
    }
}
