using System.Collections.Generic;
using I4Framework;

namespace TCoreAPI
{
    /// <summary>
    /// Trade preferences: per product group, TradePreference.ini in the launcher's folder (the
    /// user's values) over TradePreference_default.ini (the shipped ones). The groups are
    /// FUTURE ("TC.F..."), OPTION ("TC.O..."), STOCK (shares), BOND (corporate bonds) and, for
    /// repos, the code prefix ("TC.S.SSE.204", "TC.S.SZSE.131").
    /// </summary>
    public static partial class Util
    {
        /// <summary>Order quantity settings of one product group; 0 where none is set.</summary>
        public class TradePreferenceSetting
        {
            /// <summary>Smallest quantity of an order.</summary>
            public int ORDER_QTY { get; set; }
            /// <summary>Step of the quantity spinners.</summary>
            public int CHANGE_QTY { get; set; }
        }

        public static TradePreferenceSetting GetTradePreferenceSetting(string symbol)
        {
            string group = TradePreferenceGroup(symbol);
            TradePreferenceSetting setting = new TradePreferenceSetting();
            int value;
            if (int.TryParse(TradePreferenceValue(group, "ORDER_QTY"), out value))
            {
                setting.ORDER_QTY = value;
            }
            if (int.TryParse(TradePreferenceValue(group, "CHANGE_QTY"), out value))
            {
                setting.CHANGE_QTY = value;
            }
            return setting;
        }

        /// <summary>
        /// Fixed slicing of an order, as the launcher's slicing settings keep it (SlicedSetting.ini
        /// over SlicedSetting_default.ini): "ENABLE:1,TYPE:0,QTY:100"; "" when nothing is set.
        /// </summary>
        public static string GetSlicedSetting(string brokerID, string account, string symbol)
        {
            return SlicingSetting("SlicedSetting", brokerID, account, symbol);
        }

        /// <summary>
        /// Iceberg slicing of an order (IcebergSetting.ini over IcebergSetting_default.ini):
        /// "ENABLE:1,TYPE:0,QTY:100,RATIO:10"; "" when nothing is set.
        /// </summary>
        public static string GetIcebergSetting(string brokerID, string account, string symbol)
        {
            return SlicingSetting("IcebergSetting", brokerID, account, symbol);
        }

        // Sections are "BrokerID-Account" and "ALL"; keys are a symbol, a product
        // ("TC.F.CFFEX.IF"), a product group (FUTURE, OPTION, STOCK, BOND, repo prefix) or "ALL".
        // The user's file wins over the defaults, the account over ALL, and the closest key.
        static string SlicingSetting(string name, string brokerID, string account, string symbol)
        {
            List<string> keys = new List<string>();
            if (!string.IsNullOrEmpty(symbol))
            {
                keys.Add(symbol);
                string[] parts = symbol.Split('.');
                if (parts.Length > 4)
                {
                    keys.Add(string.Join(".", parts, 0, 4));
                }
            }
            string group = TradePreferenceGroup(symbol);
            if (group != "")
            {
                keys.Add(group);
            }
            keys.Add("ALL");
            foreach (string file in new[] { name + ".ini", name + "_default.ini" })
            {
                foreach (string section in new[] { brokerID + "-" + account, "ALL" })
                {
                    foreach (string key in keys)
                    {
                        string value = ReadValue(section, key, Prop.AppManagerPath + file, "");
                        if (value != "")
                        {
                            return value;
                        }
                    }
                }
            }
            return "";
        }

        static string TradePreferenceGroup(string symbol)
        {
            symbol = symbol ?? "";
            if (symbol.StartsWith("TC.F"))
            {
                return "FUTURE";
            }
            if (symbol.StartsWith("TC.O"))
            {
                return "OPTION";
            }
            if (symbol.StartsWith("TC.S."))
            {
                string bondsType = GetBondsType(symbol);
                if (bondsType == "")
                {
                    return "STOCK";
                }
                if (bondsType == "0")
                {
                    return "BOND";
                }
                if (symbol.StartsWith("TC.S.SSE.204"))
                {
                    return "TC.S.SSE.204";
                }
                if (symbol.StartsWith("TC.S.SZSE.131"))
                {
                    return "TC.S.SZSE.131";
                }
            }
            return "";
        }

        static string TradePreferenceValue(string group, string key)
        {
            string value = ReadValue(group, key, Prop.AppManagerPath + "TradePreference.ini", "");
            return value != "" ? value : ReadValue(group, key, Prop.AppManagerPath + "TradePreference_default.ini", "");
        }
    }
}
