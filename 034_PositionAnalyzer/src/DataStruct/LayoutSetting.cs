/*
 * Settings record that extends ConfigJsonData, holding chart parameters, the selected exchange,
 * class and symbol-type names, a color list, a tag and auto-refresh options.
 */
using Predefine.Domains.Infrastructure.ConfigData;
using PositionAnalyzer.ViewModels;

namespace PositionAnalyzer.DataStruct
{
    internal class LayoutSetting : ConfigJsonData
    {
        public ChartParameters ChartParameters { get; set; }

        public string Tag { get; set; }

        public string ExchangeCode { get; set; }//ExchangeCode

        public string ClassTypeCode { get; set; }//ClassType  Name

        public string SymbolType { get; set; }//SymbolType  Name

        public string ColorList { get; set; }

        /// <summary>
        /// 是否自动刷新
        /// </summary>
        public bool IsAutoRefresh { get; set; }

        /// <summary>
        /// 自动刷新间隔秒数
        /// </summary>
        public int AutoRefreshSecond { get; set; }
    }
}
