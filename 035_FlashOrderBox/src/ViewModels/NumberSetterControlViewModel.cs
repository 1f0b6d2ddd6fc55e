using FlashOrderBox.DataModels;
using Prism.Mvvm;

namespace FlashOrderBox.ViewModels
{
    /// <summary>
    /// The order quantity of the ladder and how its preset buttons work on it (Set replaces the
    /// quantity, Add adds to it), with the net position of the shown account and symbol, which
    /// NumberSetterControl can take as the quantity.
    /// </summary>
    public class NumberSetterControlViewModel : BindableBase
    {
        private int currentNumber = 1;
        private NumberSetterOperatingTypeEnum numberSetterOperatingType = NumberSetterOperatingTypeEnum.Set;
        private int positionQty;

        public int CurrentNumber
        {
            get { return currentNumber; }
            set { SetProperty(ref currentNumber, value); }
        }

        public NumberSetterOperatingTypeEnum NumberSetterOperatingType
        {
            get { return numberSetterOperatingType; }
            set { SetProperty(ref numberSetterOperatingType, value); }
        }

        public int PositionQty
        {
            get { return positionQty; }
            set { SetProperty(ref positionQty, value); }
        }
    }
}
