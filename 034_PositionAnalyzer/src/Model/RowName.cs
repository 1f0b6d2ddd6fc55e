/*
 * Row labels for the analysis grid, built once when the type is first used from LanguageSupport
 * strings and fixed prefixes. Two sets classify a row name as PNL or Greeks, both for plain rows
 * and for rows prefixed with SimsHeader. IsPNL, IsGreeks and IsSims only read these values.
 */
using static PositionAnalyzer.PositionAnalyzerModule;
using System.Collections.Generic;

namespace PositionAnalyzer.Model
{
    static class RowName
    {
        /// <summary>
        /// Marks Greek rows; ROW_DELTA becomes "$Delta" and ROW_GAMMA becomes "1%$Gamma".
        /// </summary>
        public static string ROWNAME_GREEKS_MASK { get; } = "$";
        /// <summary>
        /// Static initializers run in textual order, so this and the mask must stay above the names
        /// and sets that concatenate them.
        /// </summary>
        public static readonly string SimsHeader = LanguageSupport.GetString("PositionAnalyzer.Sims");

        /// <summary>
        /// Holds the four PNL row names and their SimsHeader-prefixed copies.
        /// </summary>
        private readonly static HashSet<string> pnlNameSet = new HashSet<string>();

        /// <summary>
        /// Holds the Greek row names the static constructor adds; IsGreeks answers only for these.
        /// </summary>
        private readonly static HashSet<string> greeksNameSet = new HashSet<string>();
        /// <summary>
        /// Private and read only in the static constructor; because it is false when that runs,
        /// vol-shock Greek rows are not added to greeksNameSet.
        /// </summary>
        private static bool isGreeksRenderVolShock = false;

        public static string ROW_UNDERLYING { get; } = LanguageSupport.GetString("PositionAnalyzer.Underlying");
        public static string ROW_CURRENT_PNL { get; } = LanguageSupport.GetString("PositionAnalyzer.CurrentPNL");
        public static string ROW_FORWARD_PNL { get; } = LanguageSupport.GetString("PositionAnalyzer.ForwardPNL");
        /// <summary>
        /// PNL vol-shock rows join the CurrentPNL text directly with the shock suffix, with no
        /// mask.
        /// </summary>
        public static string ROW_VOL_SHOCK_UP_PNL { get; } = LanguageSupport.GetString("PositionAnalyzer.CurrentPNL") + LanguageSupport.GetString("PositionAnalyzer.VolShockUp");
        public static string ROW_VOL_SHOCK_DOWN_PNL { get; } = LanguageSupport.GetString("PositionAnalyzer.CurrentPNL") + LanguageSupport.GetString("PositionAnalyzer.VolShockDown");
        public static string ROW_VOL_SHOCK_UP_DELTA { get; } = ROWNAME_GREEKS_MASK + "Delta" + LanguageSupport.GetString("PositionAnalyzer.VolShockUp");
        public static string ROW_DELTA { get; } = ROWNAME_GREEKS_MASK + "Delta";
        public static string ROW_VOL_SHOCK_DOWN_DELTA { get; } = ROWNAME_GREEKS_MASK + "Delta" + LanguageSupport.GetString("PositionAnalyzer.VolShockDown");
        public static string ROW_VOL_SHOCK_UP_GAMMA { get; } = ROWNAME_GREEKS_MASK + "Gamma" + LanguageSupport.GetString("PositionAnalyzer.VolShockUp");
        /// <summary>
        /// Gamma rows carry a "1%" prefix in front of the mask, so ROW_GAMMA differs from a plain
        /// mask-plus-name pattern.
        /// </summary>
        public static string ROW_GAMMA { get; } = "1%" + ROWNAME_GREEKS_MASK + "Gamma";
        public static string ROW_VOL_SHOCK_DOWN_GAMMA { get; } = "1%" + ROWNAME_GREEKS_MASK + "Gamma" + LanguageSupport.GetString("PositionAnalyzer.VolShockDown");
        public static string ROW_VOL_SHOCK_UP_THETA { get; } = ROWNAME_GREEKS_MASK + "Theta" + LanguageSupport.GetString("PositionAnalyzer.VolShockUp");
        public static string ROW_THETA { get; } = ROWNAME_GREEKS_MASK + "Theta";
        public static string ROW_VOL_SHOCK_DOWN_THETA { get; } = ROWNAME_GREEKS_MASK + "Theta" + LanguageSupport.GetString("PositionAnalyzer.VolShockDown");
        public static string ROW_VOL_SHOCK_UP_VEGA { get; } = ROWNAME_GREEKS_MASK + "Vega" + LanguageSupport.GetString("PositionAnalyzer.VolShockUp");
        public static string ROW_VEGA { get; } = ROWNAME_GREEKS_MASK + "Vega";
        public static string ROW_VOL_SHOCK_DOWN_VEGA { get; } = ROWNAME_GREEKS_MASK + "Vega" + LanguageSupport.GetString("PositionAnalyzer.VolShockDown");
        public static string ROW_VOL_SHOCK_UP_RHO { get; } = ROWNAME_GREEKS_MASK + "Rho" + LanguageSupport.GetString("PositionAnalyzer.VolShockUp");
        public static string ROW_RHO { get; } = ROWNAME_GREEKS_MASK + "Rho";
        public static string ROW_VOL_SHOCK_DOWN_RHO { get; } = ROWNAME_GREEKS_MASK + "Rho" + LanguageSupport.GetString("PositionAnalyzer.VolShockDown");

        /// <summary>
        /// Runs after all field initializers above, so every name it adds is already built.
        /// </summary>
        static RowName()
        {
            pnlNameSet.Add(ROW_CURRENT_PNL);
            pnlNameSet.Add(ROW_FORWARD_PNL);
            pnlNameSet.Add(ROW_VOL_SHOCK_UP_PNL);
            pnlNameSet.Add(ROW_VOL_SHOCK_DOWN_PNL);

            greeksNameSet.Add(ROW_DELTA);
            greeksNameSet.Add(ROW_GAMMA);
            greeksNameSet.Add(ROW_THETA);
            greeksNameSet.Add(ROW_VEGA);
            greeksNameSet.Add(ROW_RHO);

            // A Sims row name is SimsHeader followed directly by the plain row name, with no
            // separator.
            pnlNameSet.Add(SimsHeader + ROW_CURRENT_PNL);
            pnlNameSet.Add(SimsHeader + ROW_FORWARD_PNL);
            pnlNameSet.Add(SimsHeader + ROW_VOL_SHOCK_UP_PNL);
            pnlNameSet.Add(SimsHeader + ROW_VOL_SHOCK_DOWN_PNL);

            greeksNameSet.Add(SimsHeader + ROW_DELTA);
            greeksNameSet.Add(SimsHeader + ROW_GAMMA);
            greeksNameSet.Add(SimsHeader + ROW_THETA);
            greeksNameSet.Add(SimsHeader + ROW_VEGA);
            greeksNameSet.Add(SimsHeader + ROW_RHO);

            // With the flag false this block is skipped, so names such as ROW_VOL_SHOCK_UP_DELTA
            // make IsGreeks return false.
            if (isGreeksRenderVolShock)
            {
                greeksNameSet.Add(ROW_VOL_SHOCK_UP_DELTA);
                greeksNameSet.Add(ROW_VOL_SHOCK_DOWN_DELTA);
                greeksNameSet.Add(ROW_VOL_SHOCK_UP_GAMMA);
                greeksNameSet.Add(ROW_VOL_SHOCK_DOWN_GAMMA);
                greeksNameSet.Add(ROW_VOL_SHOCK_UP_THETA);
                greeksNameSet.Add(ROW_VOL_SHOCK_DOWN_THETA);
                greeksNameSet.Add(ROW_VOL_SHOCK_UP_VEGA);
                greeksNameSet.Add(ROW_VOL_SHOCK_DOWN_VEGA);
                greeksNameSet.Add(ROW_VOL_SHOCK_UP_RHO);
                greeksNameSet.Add(ROW_VOL_SHOCK_DOWN_RHO);

                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_UP_DELTA);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_DOWN_DELTA);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_UP_GAMMA);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_DOWN_GAMMA);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_UP_THETA);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_DOWN_THETA);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_UP_VEGA);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_DOWN_VEGA);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_UP_RHO);
                greeksNameSet.Add(SimsHeader + ROW_VOL_SHOCK_DOWN_RHO);
            }
        }

        /// <summary>
        /// 是不是PNL数据
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsPNL(string name)
        {
            // Exact, case-sensitive match against the set; any other string, including null, gives
            // false.
            return pnlNameSet.Contains(name);
        }

        /// <summary>
        /// 是不是Greeks数据
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsGreeks(string name)
        {
            return greeksNameSet.Contains(name);
        }

        internal static bool IsSims(string rowName)
        {
            // Prefix test only. A null rowName throws, and string.StartsWith(string) uses the
            // current culture.
            return rowName.StartsWith(SimsHeader);
        }
    }
}
