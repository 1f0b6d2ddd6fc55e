/*
 * Layout settings saved per flash order box through the ConfigJsonData base; SyncSymbol is stored
 * as text, defaulting to "0".
 */
using Predefine.Domains.Infrastructure.ConfigData;

namespace FlashOrderBox.DataModels
{
    public class LayoutSave : ConfigJsonData
    {
        public string Symbol { set; get; }
        public string AccountKey { get; set; }
        public string Tag { set; get; }
        public NumberSetterOperatingTypeEnum NumberSetterOperatingType { set; get; }
        public string SyncSymbol { set; get; } = "0";
    }
}
