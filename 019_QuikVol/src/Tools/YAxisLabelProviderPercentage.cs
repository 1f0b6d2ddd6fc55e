using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace QuikVol.Tools
{
    /// <summary>
    /// Labels of the value axis in percentage mode, where values are fractions of the base:
    /// 0.1234 shows as "12.34%".
    /// </summary>
    public class YAxisLabelProviderPercentage : LabelProviderBase
    {
        public override string FormatLabel(IComparable dataValue)
        {
            return dataValue == null ? string.Empty : string.Format("{0:f2}%", Convert.ToDouble(dataValue) * 100);
        }
    }
}
