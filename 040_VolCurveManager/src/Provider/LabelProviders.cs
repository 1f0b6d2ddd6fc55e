using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace VolCurveManager.Provider
{
    /// <summary>Labels of the ATM chart's time axis: the candlestick chart's (043), which holds the one copy.</summary>
    public class CategoryDateTimeAxisLabelProvider : CandlestickChart.LabelProviders.CategoryDateTimeAxisLabelProvider
    {
    }

    /// <summary>Labels of the ATM chart's IV axis: 043's plain numbers, with the two decimals the quote gives IV.</summary>
    public class YAxisLabelProviderRaw : CandlestickChart.LabelProviders.YAxisLabelProviderRaw
    {
        public YAxisLabelProviderRaw()
        {
            SetFloatDigits(2);
        }
    }

    /// <summary>
    /// Labels of the ATM chart's IV axis in percentage mode, where the values are already the
    /// change in percent (ATMVolatilityGraphViewModel rounds them to two decimals): 5 shows "5.00%".
    /// </summary>
    public class YAxisLabelProviderPercentage : LabelProviderBase
    {
        public override string FormatLabel(IComparable dataValue)
        {
            return dataValue == null ? string.Empty : string.Format("{0:f2}%", Convert.ToDouble(dataValue));
        }
    }
}
