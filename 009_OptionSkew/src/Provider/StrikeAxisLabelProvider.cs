/*
 * Formats strike values on a SciChart axis. A strike found in the supplied map is shown as its
 * plain decimal followed by the mapped suffix, and any other strike uses the given numeric format.
 * Cursor labels get the same text as axis labels.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;
using System.Collections.Generic;

namespace OptionSkew.Provider
{
    public class StrikeAxisLabelProvider: LabelProviderBase
    {
        private Dictionary<decimal, string> m_mapStrikeSuffix = new Dictionary<decimal, string>();
        private string m_strDisplayFormat = "#";
        public StrikeAxisLabelProvider(Dictionary<decimal, string> mapStrikeSuffix, string strDisplayFormat = "#")
        {
            // The dictionary is stored by reference, so later changes the caller makes to it show
            // up in the labels.
            m_mapStrikeSuffix = mapStrikeSuffix;
            m_strDisplayFormat = strDisplayFormat;
        }
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }

        public override string FormatLabel(IComparable dataValue)
        {
            // The axis value must be a boxed double; converting it to decimal lets it match the
            // map's decimal keys, so 2.5 finds key 2.5m.
            decimal decStrike = (decimal)((double)dataValue);
            if (m_mapStrikeSuffix.ContainsKey(decStrike))
            {
                return string.Format("{0}{1}", decStrike, m_mapStrikeSuffix[decStrike]);
            }
            else
            {
                return decStrike.ToString(m_strDisplayFormat);
            }
        }
    }
}
