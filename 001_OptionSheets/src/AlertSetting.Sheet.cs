using System.Collections.Generic;

namespace OptionSheets
{
    public partial class AlertSetting
    {
        /// <summary>Edits the thresholds of the app's one sheet.</summary>
        public AlertSetting() : this(MainControl.self)
        {
        }

        /// <summary>The sheet's months, in column order.</summary>
        private List<string> Months => MainControl.list_month;
    }
}
