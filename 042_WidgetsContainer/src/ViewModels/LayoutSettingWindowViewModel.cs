/*
 * Holds the state behind a layout settings window: the name typed for a new layout, the chosen
 * LayoutItem, and a watermark visibility that follows the name. Each setter returns early on an
 * unchanged value before SetProperty raises change notification.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace WidgetsContainer.ViewModels
{
    public class LayoutSettingWindowViewModel : BindableBase
    {
        private string _NewLayoutName;
        private LayoutItem _SelectLayout;
        private Visibility _WaterMarkVisibility;

        public string NewLayoutName
        {
            get { return _NewLayoutName; }
            set
            {
                if (_NewLayoutName == value) return;

                SetProperty(ref _NewLayoutName, value);
                // Null and empty both count as no name and show the watermark; any other text
                // collapses it.
                if (string.IsNullOrEmpty(_NewLayoutName))
                    WaterMarkVisibility = Visibility.Visible;
                else
                    WaterMarkVisibility = Visibility.Collapsed;
            }
        }
        public LayoutItem SelectLayout { get => _SelectLayout; set { 
                if (_SelectLayout == value) return; 
                SetProperty(ref _SelectLayout, value); 
            } }
        public Visibility WaterMarkVisibility { get => _WaterMarkVisibility; set { 
                if (_WaterMarkVisibility == value) return; 
                SetProperty(ref _WaterMarkVisibility, value); 
            } }
    }
}
