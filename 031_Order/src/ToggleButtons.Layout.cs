using System.Windows.Controls;

namespace Order
{
    public partial class ToggleButtons
    {
        // The parts of the account bar that InitializeComponent (ToggleButtons.FrameworkMessages) builds in code.
        private bool _contentLoaded;
        /// <summary>Selects or clears every account button.</summary>
        private CheckBox checkBox_all;
        /// <summary>One ToggleButton per account, its Tag the "BrokerID-Account" key.</summary>
        private WrapPanel wrapPanel;
        /// <summary>One ToggleButton per account group.</summary>
        private WrapPanel wrapPanel_Group;
        /// <summary>Test buttons, shown only when DebugMode.txt is in the application folder.</summary>
        private Button test_btn;
        private Button test_btn2;

        /// <summary>
        /// Product filter of the position views (ToggleButtons.productType, set by
        /// "OrderManager_ChangeProductType"): 0 all, 1 stocks, 2 futures, 3 options, 4 the
        /// options of the chosen symbols.
        /// </summary>
        public enum ProductType_Position
        {
            All = 0,
            Stock = 1,
            Future = 2,
            Option = 3,
            OtherOption = 4,
        }
    }
}
