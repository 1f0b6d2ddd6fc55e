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
