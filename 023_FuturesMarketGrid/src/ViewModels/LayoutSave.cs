/*
 * Config data record holding a Tag string and a Data string.
 */
using Predefine.Domains.Infrastructure.ConfigData;

namespace FuturesMarketGrid.ViewModels
{
    class LayoutSave : ConfigJsonData
    {
        public string Tag { get; set; }

        public string Data { get; set; }
    }
}
