using Predefine.Domains.Infrastructure.ConfigData;

namespace OptionQuoteSheets
{
    /// <summary>
    /// What the sheet widget keeps in the workspace layout: its title, the product (exchange and
    /// class codes, symbol type) and the key of its alert settings in the config store.
    /// </summary>
    public class LayoutSettingData : ConfigJsonData
    {
        public string Tag { get; set; }
        public string ExchangeInfoCode { get; set; }
        public string ClassTypeInfoCode { get; set; }
        public string SymbolType { get; set; }
        public string AlertKey { get; set; }
    }
}
