using Prism.Mvvm;

namespace CandlestickChart.Models
{
    /// <summary>
    /// Base of the chart's bindable settings: raises property changes for the views bound to them.
    /// </summary>
    public class SettingInfo : BindableBase
    {
    }
}
