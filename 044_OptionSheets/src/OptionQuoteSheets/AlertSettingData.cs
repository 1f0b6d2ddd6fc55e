/*
 * Adds a string Key property to what ConfigJsonData already carries; the class declares no other
 * members.
 */
using Predefine.Domains;
using Predefine.Domains.Infrastructure.ConfigData;
using Predefine.Utilities;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Input;
using I4Framework;

namespace OptionQuoteSheets
{
    class AlertSettingData : ConfigJsonData
    {
        #region properties
        public string Key { get; set; }
        #endregion
    }
}
