using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace CandlestickChart.LabelProviders
{
    /// <summary>
    /// Labels of a category date axis: month, day, hour and minute on the axis, the full time
    /// under the cursor. 019 (QuikVol) labels its axis the same way through this class.
    /// </summary>
    public class CategoryDateTimeAxisLabelProvider : LabelProviderBase
    {
        public override string FormatLabel(IComparable dataValue)
        {
            return Format(dataValue, "MM/dd HH:mm");
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return Format(dataValue, "yyyy/MM/dd HH:mm:ss");
        }

        /// <summary>
        /// A value that is not a time (none, or an index) shows as it is.
        /// </summary>
        private static string Format(IComparable dataValue, string format)
        {
            if (dataValue is DateTime dateTime)
            {
                return dateTime.ToString(format);
            }
            return dataValue == null ? string.Empty : dataValue.ToString();
        }
    }
}
