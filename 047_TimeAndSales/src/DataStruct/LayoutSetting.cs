using Predefine.Domains.Infrastructure.ConfigData;

namespace TimeAndSales.DataStruct
{
    /// <summary>
    /// The page setting of one tape: Data is the symbol, Tag the tab title, SyncSymbol "1" when
    /// the tape follows the synced symbol.
    /// </summary>
    public class LayoutSetting : ConfigJsonData
    {
        public string Tag { get; set; }

        public string Data { get; set; }

        public string SyncSymbol { get; set; }
    }
}
