using System.Collections.Generic;

namespace OptionSheets
{
    public partial class AlertSetting
    {
        /// <summary>The sheet's months, in column order.</summary>
        private List<string> Months => mainControl.list_month;
    }
}
