using Prism.Mvvm;

namespace PositionModule.DataStruct
{
    /// <summary>
    /// One preset of the close-by-percent choices; checking it selects its percentage.
    /// </summary>
    public class PercentItem : BindableBase
    {
        public int Percent { get; set; }

        bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set { SetProperty(ref isChecked, value); }
        }
    }
}
