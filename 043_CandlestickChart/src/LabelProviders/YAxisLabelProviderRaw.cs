using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace CandlestickChart.LabelProviders
{
    /// <summary>
    /// Labels of a value axis as plain numbers with a set number of decimals (the symbol's tick
    /// size). 019 (QuikVol) labels its raw values through this class.
    /// </summary>
    public class YAxisLabelProviderRaw : LabelProviderBase
    {
        private string _Format = "f0";

        public void SetFloatDigits(int digits)
        {
            _Format = string.Format("f{0}", digits);
        }

        public override string FormatLabel(IComparable dataValue)
        {
            return dataValue == null ? string.Empty : Convert.ToDouble(dataValue).ToString(_Format);
        }
    }
}
