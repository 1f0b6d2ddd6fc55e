/*
 * Edits one monitor threshold together with its enable flag, SC flag and alert color, and binds
 * its own XAML to itself. TPrice, TC, SC and SelectColor each do nothing when set to their current
 * value. Otherwise each raises PropertyChanged and, if viewModel is set, sends Claaifi and all
 * four current values to the view model. MonitorType 0 calls ChangeTotalMonitorSetting, 1 calls
 * ChangeClassifiMonitorSetting, and any other value sends nothing. ParaContent is the caption and
 * only notifies the bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PositionTracker
{
    /// <summary>
    /// MonitorControl.xaml 的互動邏輯
    /// </summary>
    public partial class MonitorControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name, which must match a bound property name; it
        /// does nothing when no one is subscribed.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// While null, the setters only update the bindings and send no settings.
        /// </summary>
        public PositionTracker.ViewModels.PositionTrackerViewModel viewModel;
        /// <summary>
        /// Selects which view-model method receives changes; the default 0 means the total monitor.
        /// </summary>
        public int MonitorType = 0;
        decimal _TPrice;
        public decimal TPrice
        {
            get { return _TPrice; }
            set 
            {
                // Writing an unchanged value returns here, so it neither notifies nor calls the
                // view model.
                if (_TPrice == value)
                    return;
                _TPrice = value;
                this.Notify("TPrice");
                if (this.viewModel != null)
                {
                    switch(this.MonitorType)
                    {
                        case 0:
                            // The new value is already stored, so this.TPrice passes it along with
                            // the current TC, SelectColor and SC.
                            this.viewModel.ChangeTotalMonitorSetting(this.Claaifi, this.TPrice, this.TC, this.SelectColor, this.SC);
                            break;
                        case 1:
                            this.viewModel.ChangeClassifiMonitorSetting(this.Claaifi, this.TPrice, this.TC, this.SelectColor, this.SC);
                            break;
                    }
                }
            }
        }
        bool _TC;
        public bool TC
        {
            get { return _TC; }
            set 
            {
                if (_TC == value)
                    return;
                _TC = value;
                this.Notify("TC");
                if (this.viewModel != null)
                {
                    switch(this.MonitorType)
                    {
                        case 0:
                            this.viewModel.ChangeTotalMonitorSetting(this.Claaifi, this.TPrice, this.TC, this.SelectColor, this.SC);
                            break;
                        case 1:
                            this.viewModel.ChangeClassifiMonitorSetting(this.Claaifi, this.TPrice, this.TC, this.SelectColor, this.SC);
                            break;
                    }
                }
            }
        }
        bool _SC;
        public bool SC
        {
            get { return _SC; }
            set 
            {
                if (_SC == value)
                    return;
                _SC = value;
                this.Notify("SC");
                if (this.viewModel != null)
                {
                    switch(this.MonitorType)
                    {
                        case 0:
                            this.viewModel.ChangeTotalMonitorSetting(this.Claaifi, this.TPrice, this.TC, this.SelectColor, this.SC);
                            break;
                        case 1:
                            this.viewModel.ChangeClassifiMonitorSetting(this.Claaifi, this.TPrice, this.TC, this.SelectColor, this.SC);
                            break;
                    }
                }
            }
        }
        string _ParaContent;
        public string ParaContent
        {
            get { return _ParaContent; }
            set 
            {
                if (_ParaContent == value)
                    return;
                _ParaContent = value;
                this.Notify("ParaContent");
            }
        }

        /// <summary>
        /// Stays Non unless the owning control assigns a classification; it is passed as-is with
        /// every setting change.
        /// </summary>
        public TotalMonitorClassification Claaifi = TotalMonitorClassification.Non;

        /// <summary>
        /// Red is shown until a stored setting or the picker assigns another color.
        /// </summary>
        Color _SelectColor = Colors.Red;
        public Color SelectColor
        {
            get { return _SelectColor; }
            set
            {
                if (_SelectColor == value)
                    return;
                _SelectColor = value;
                this.Notify("SelectColor");
                if (this.viewModel != null)
                {
                    switch(this.MonitorType)
                    {
                        case 0:
                            this.viewModel.ChangeTotalMonitorSetting(this.Claaifi, this.TPrice, this.TC, this.SelectColor, this.SC);
                            break;
                        case 1:
                            this.viewModel.ChangeClassifiMonitorSetting(this.Claaifi, this.TPrice, this.TC, this.SelectColor, this.SC);
                            break;
                    }
                }
            }
        }

        public MonitorControl()
        {
            InitializeComponent();

            // Binding to itself lets the XAML reach TPrice, TC, SC, SelectColor and ParaContent by
            // the names passed to Notify.
            this.DataContext = this;

            // Fills the picker's palettes from ColorTemplate before the control is shown.
            this.colorPicker.AvailableColors = ColorTemplate.GetAvailableColorList();
            this.colorPicker.StandardColors = ColorTemplate.GetStandardColorList();
        }

        private void ColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            // Reads SelectedColor.Value, so a color must be selected when this event fires, or the
            // read throws.
            SolidColorBrush BackColor = new SolidColorBrush(this.colorPicker.SelectedColor.Value);
        }
    }
}
