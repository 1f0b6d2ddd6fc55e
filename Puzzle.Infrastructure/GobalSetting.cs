using I4Framework;
using Newtonsoft.Json;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Puzzle.Infrastructure
{
    /// <summary>
    /// The global settings, read from I4Framework's global permanent data under the names the
    /// launcher's settings pages and the framework apps use, each with its default when absent:
    /// AvgPriceShowDigitLength and MarginIsInteger ("-1" unset: then the order manager's common
    /// properties OrderManager_ShowDigitLength "0" and OrderManager_IsDecimal "1"), OrderBoxType
    /// ("1" the flash order box, else the order ticket), TCSystemName, TimeToUnSub ("600000" ms),
    /// MarginLevelCal ("1"). The history trading hours are a JSON map (prefix to
    /// "yyyyMMdd:hh:mm~hh:mm;...") under HistoryOpenCloseTimeData, the chart refresh seconds a
    /// comma list under TechnologyChartAutoRefreshSeconds ("3,5,10,30"), the chart smoothing under
    /// TechnologyChartSmoothPointCount ("0"). The digit and margin settings are kept once read;
    /// their Clear methods read them again on next use and raise PropertyChanged.
    /// </summary>
    public class GobalSetting : IGobalSetting
    {
        private int? avgPriceShowDigitLength;
        private MarginIsIntegerTypeEnum? marginIsIntegerType;

        public event PropertyChangedEventHandler PropertyChanged;

        public Dictionary<string, List<string>> GetHistoryOpenCloseTimeData()
        {
            string json = Func.GetAppGlobalPermanentData("HistoryOpenCloseTimeData", "");
            return string.IsNullOrEmpty(json)
                ? new Dictionary<string, List<string>>()
                : JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(json);
        }

        public MarginIsIntegerTypeEnum MarginIsIntegerType
        {
            get
            {
                if (marginIsIntegerType == null)
                {
                    string value = Func.GetAppGlobalPermanentData("MarginIsInteger", "-1", true);
                    if (value == "-1")
                    {
                        value = Func.GetAppCommonProperty("OrderManager_IsDecimal", "1").ToString();
                    }
                    // The launcher's "margin as integer" box writes "1" (whole numbers) or "0".
                    marginIsIntegerType = value == "1" ? MarginIsIntegerTypeEnum.Integer
                        : value == "0" ? MarginIsIntegerTypeEnum.N2 : MarginIsIntegerTypeEnum.None;
                }
                return marginIsIntegerType.Value;
            }
        }

        public MenuGroupItems OrderBoxType
        {
            get
            {
                return Func.GetAppGlobalPermanentData("OrderBoxType", "0", true) == "1"
                    ? MenuGroupItems.ItemOrder_FlashOrders
                    : MenuGroupItems.ItemOrder_OrderTicketView;
            }
        }

        public string SystemName
        {
            get { return Func.GetAppGlobalPermanentData("TCSystemName", ""); }
        }

        public int TimeToUnSub
        {
            get { return IntOf(Func.GetAppGlobalPermanentData("TimeToUnSub", "600000"), 600000); }
        }

        /// <summary>
        /// The test systems' names end with UAT.
        /// </summary>
        public bool IsUAT
        {
            get { return SystemName.EndsWith("UAT"); }
        }

        public int AvgPriceShowDigitLength
        {
            get
            {
                if (avgPriceShowDigitLength == null)
                {
                    string value = Func.GetAppGlobalPermanentData("AvgPriceShowDigitLength", "-1", true);
                    if (value == "-1")
                    {
                        value = Func.GetAppCommonProperty("OrderManager_ShowDigitLength", "0").ToString();
                    }
                    avgPriceShowDigitLength = IntOf(value, 0);
                }
                return avgPriceShowDigitLength.Value;
            }
        }

        /// <summary>
        /// The string resource of key in the current culture, else defaultString.
        /// </summary>
        public string GetResource(string key, string defaultString)
        {
            return Func.GetResource(key, defaultString)?.ToString();
        }

        public List<int> TechnologyChartAutoRefreshSeconds
        {
            get
            {
                return Func.GetAppGlobalPermanentData("TechnologyChartAutoRefreshSeconds", "3,5,10,30")
                    .Split(',').Select(s => IntOf(s, 0)).Where(s => s > 0).ToList();
            }
        }

        public int TechnologyChartSmoothPointCount
        {
            get { return IntOf(Func.GetAppGlobalPermanentData("TechnologyChartSmoothPointCount", "0"), 0); }
        }

        public void ClearMarginIsIntegerType()
        {
            marginIsIntegerType = null;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MarginIsIntegerType)));
        }

        public void ClearAvgPriceShowDigitLength()
        {
            avgPriceShowDigitLength = null;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AvgPriceShowDigitLength)));
        }

        public string MarginLevelCal
        {
            get { return Func.GetAppGlobalPermanentData("MarginLevelCal", "1"); }
        }

        private static int IntOf(string value, int defaultValue)
        {
            return int.TryParse(value, out int number) ? number : defaultValue;
        }
    }
}
