/*
 * Keeps the analyzer's query settings as bindable properties. Each setter goes through
 * SetProperty, which raises PropertyChanged only when the value actually changes. Clone copies all
 * seven backing fields into a new instance. The copy then stands apart, because every field is a
 * value type.
 */
using PositionAnalyzer.DataStruct;
using Prism.Mvvm;
using System;

namespace PositionAnalyzer.ViewModels
{
    /// <summary>
    /// The analyzer's query settings: a range of plus and minus Percent around CenterPrice (0: the
    /// current price) in GapPercent steps on Date. Saved with the layout.
    /// </summary>
    public class ChartParameters : BindableBase, ICloneable
    {
        /// <summary>
        /// Defaults for a new chart: real and simulated positions summed, the PNL rows, a static
        /// skew, a 10 percent range in 1 percent steps, and a center of 0. Date is taken as today
        /// when the object is built.
        /// </summary>
        private DisplayTypeEnum displayType = DisplayTypeEnum.PositionAndSIMs;
        private ShowTypeEnum showType = ShowTypeEnum.PNL;
        private SkewTypeEnum skewType = SkewTypeEnum.Static;
        private int percent = 10;
        private double gapPercent = 1;
        private decimal centerPrice;
        private DateTime date = DateTime.Today;

        public DisplayTypeEnum DisplayType { get => displayType; set => SetProperty(ref displayType, value); }

        public ShowTypeEnum ShowType { get => showType; set => SetProperty(ref showType, value); }

        public SkewTypeEnum SkewType { get => skewType; set => SetProperty(ref skewType, value); }

        public int Percent { get => percent; set => SetProperty(ref percent, value); }

        public double GapPercent { get => gapPercent; set => SetProperty(ref gapPercent, value); }

        public decimal CenterPrice { get => centerPrice; set => SetProperty(ref centerPrice, value); }

        public DateTime Date { get => date; set => SetProperty(ref date, value); }

        public object Clone()
        {
            // Setting the fields directly instead of the properties means the new copy raises no
            // PropertyChanged while it is being built.
            return new ChartParameters
            {
                displayType = displayType,
                showType = showType,
                skewType = skewType,
                percent = percent,
                gapPercent = gapPercent,
                centerPrice = centerPrice,
                date = date
            };
        }
    }
}
