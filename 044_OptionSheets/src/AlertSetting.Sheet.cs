using System.Collections.Generic;

namespace OptionSheets
{
    /// <summary>
    /// The sheet whose alert thresholds AlertSetting edits; both MainControls (001's and 044's)
    /// implement it.
    /// </summary>
    public interface IAlertSheet
    {
        /// <summary>The sheet's months, in column order.</summary>
        List<string> list_month { get; }
        Dictionary<string, decimal> dict_alert_iv_up { get; }
        Dictionary<string, decimal> dict_alert_iv_down { get; }
        Dictionary<string, int> dict_alert_volume { get; }
        void ResetIVAlert(string symbol);
        void ResetVolumeAlert(string symbol);
        void SaveAlertSetting();
    }

    public partial class MainControl : IAlertSheet
    {
        List<string> IAlertSheet.list_month => list_month;
        Dictionary<string, decimal> IAlertSheet.dict_alert_iv_up => dict_alert_iv_up;
        Dictionary<string, decimal> IAlertSheet.dict_alert_iv_down => dict_alert_iv_down;
        Dictionary<string, int> IAlertSheet.dict_alert_volume => dict_alert_volume;
    }
}
