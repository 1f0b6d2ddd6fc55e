/*
 * MainControl acts as the IAlertSheet by passing its list_month and its dict_alert_iv_up,
 * dict_alert_iv_down and dict_alert_volume collections through under the interface's own names.
 */
using System.Collections.Generic;

namespace OptionSheets
{
    /// <summary>The sheet whose alert thresholds AlertSetting (built in 044) edits.</summary>
    public partial class MainControl : IAlertSheet
    {
        List<string> IAlertSheet.list_month => list_month;
        Dictionary<string, decimal> IAlertSheet.dict_alert_iv_up => dict_alert_iv_up;
        Dictionary<string, decimal> IAlertSheet.dict_alert_iv_down => dict_alert_iv_down;
        Dictionary<string, int> IAlertSheet.dict_alert_volume => dict_alert_volume;
    }
}
