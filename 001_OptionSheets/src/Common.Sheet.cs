using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace OptionSheets
{
    /// <summary>
    /// The sheet's shared state. The tables, strikes, months and at-the-money marks are
    /// MainControl's own, so what is written through Common is what the tables and MainControl read.
    /// </summary>
    public static partial class Common
    {
        /// <summary>Which panel shows the five-level quote of the hot underlying.</summary>
        public enum EnumView
        {
            UserControl4
        }

        /// <summary>The five-level box (UserControl4) is the panel the sheet shows.</summary>
        public static EnumView enum_view = EnumView.UserControl4;

        /// <summary>The currency the server names an account's base-currency margin row with.</summary>
        public static string base_currency = "BaseCurrency";

        /// <summary>Last trading price of each symbol, kept to colour the next change.</summary>
        public static Dictionary<string, long> dict_symbol_tradingPrice = new Dictionary<string, long>();

        /// <summary>At-the-money strike of each underlying and the strike above it.</summary>
        public static Dictionary<string, decimal> dict_month_atm = new Dictionary<string, decimal>();
        public static Dictionary<string, decimal> dict_month_atm2 = new Dictionary<string, decimal>();

        public static int frac_Delta => MainControl.frac_Delta;
        public static int frac_Gamma => MainControl.frac_Gamma;
        public static int frac_Theta => MainControl.frac_Theta;
        public static int frac_Vega => MainControl.frac_Vega;
        public static int frac_IV => MainControl.frac_IV;

        public static Dictionary<string, ObservableCollection<QuoteTableData>> dict_quoteTableDatas => MainControl.dict_quoteTableDatas;
        public static Dictionary<string, Dictionary<string, ObservableCollection<QuoteTableVerticalData>>> dict_quoteTableVerticalDatas => MainControl.dict_quoteTableVerticalDatas;
        public static List<decimal> list_strike => MainControl.list_strike;
        public static List<string> list_month => MainControl.list_month;
        public static Dictionary<string, int> dict_month_atm_index => MainControl.dict_month_atm_index;

        public static string underlying_hot => MainControl.self.underlying_hot;
        public static bool uc4_symbol_link => MainControl.self.uc4_symbol_link;
        public static Dictionary<string, List<string>> dic_Month2ATM => MainControl.self.dic_Month2ATM;
        public static Dictionary<string, decimal> dict_strikeString_to_strikeDecimal => MainControl.self.dict_strikeString_to_strikeDecimal;
    }
}
