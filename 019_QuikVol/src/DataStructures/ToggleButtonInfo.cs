using Prism.Mvvm;
using SciChart.Charting.Model.ChartSeries;

namespace QuikVol.DataStructures
{
    /// <summary>
    /// A button of the series bar: the series it shows or hides, its label and widths, and the
    /// drop-down menu that picks a month and strike for it (shown where the mode has one).
    /// </summary>
    public class ToggleButtonInfo : BindableBase
    {
        private string _Alias;
        private IRenderableSeriesViewModel _Series;

        public ToggleButtonInfo(bool isShowDropDownToggleButton)
        {
            IsShowDropDownToggleButton = isShowDropDownToggleButton;
            SelectionMenuInfo = new SelectionMenuInfo();
        }

        public bool IsShowDropDownToggleButton { get; private set; }
        public SelectionMenuInfo SelectionMenuInfo { get; private set; }
        public double LeftToggleButtonWidth { get; set; }
        public double RightToggleButtonWidth { get; set; }

        public string Alias
        {
            get { return _Alias; }
            set { SetProperty(ref _Alias, value); }
        }

        public IRenderableSeriesViewModel Series
        {
            get { return _Series; }
            set { SetProperty(ref _Series, value); }
        }
    }
}
