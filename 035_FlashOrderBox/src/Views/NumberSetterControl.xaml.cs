using System;
using System.Windows;
using System.Windows.Controls;
using FlashOrderBox.DataModels;
using FlashOrderBox.ViewModels;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// Sets the ladder's order quantity (NumberSetterControlViewModel, its DataContext): the
    /// number, Set or Add for the preset buttons, or the position's size as the number. Closed
    /// tells the host to close the popup that holds it.
    /// </summary>
    public partial class NumberSetterControl : UserControl
    {
        public event Action<NumberSetterControl> Closed;

        public NumberSetterControl()
        {
            InitializeComponent();
        }

        private NumberSetterControlViewModel ViewModel
        {
            get { return DataContext as NumberSetterControlViewModel; }
        }

        /// <summary>Shows the current way on each opening of the popup (a restored layout may change it).</summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                PART_Set.IsChecked = ViewModel.NumberSetterOperatingType == NumberSetterOperatingTypeEnum.Set;
                PART_Add.IsChecked = ViewModel.NumberSetterOperatingType == NumberSetterOperatingTypeEnum.Add;
            }
        }

        private void OperatingType_Checked(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.NumberSetterOperatingType = sender == PART_Add ? NumberSetterOperatingTypeEnum.Add : NumberSetterOperatingTypeEnum.Set;
            }
        }

        private void PART_Position_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null && ViewModel.PositionQty != 0)
            {
                ViewModel.CurrentNumber = Math.Abs(ViewModel.PositionQty);
            }
        }

        private void PART_Close_Click(object sender, RoutedEventArgs e)
        {
            Closed?.Invoke(this);
        }
    }
}
