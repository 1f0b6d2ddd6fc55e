/*
 * Holds the display state of one selectable chart line: its name, brush, data template and
 * visibility. Each setter goes through Prism's SetProperty, which raises a change notification
 * only when the value actually differs, so bound views refresh.
 */
using Prism.Mvvm;
using System.Windows;
using System.Windows.Media;

namespace OptionSkew.ViewModels
{
    class ChartSelectorViewModel : BindableBase
    {
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { SetProperty(ref _Name, value); }
        }
        //設定線的顏色
        private SolidColorBrush _LineColor = new SolidColorBrush(Colors.Red);
        public SolidColorBrush LineColor
        {
            get { return _LineColor; }
            set { SetProperty(ref _LineColor, value); }
        }


        private DataTemplate _LineStyle;
        public DataTemplate LineStyle
        {
            get { return _LineStyle; }
            set { SetProperty(ref _LineStyle, value); }
        }

        /// <summary>
        /// Defaults to false, so a new line stays hidden until something sets it.
        /// </summary>
        private bool _IsLineVisible;
        public bool IsLineVisible
        {
            get { return _IsLineVisible; }
            set { SetProperty(ref _IsLineVisible, value); }
        }


    }
}
