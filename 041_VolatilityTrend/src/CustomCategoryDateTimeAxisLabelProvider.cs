/*
 * Turns DateTime axis values into text, applying one rule to both tick labels and the cursor.
 * Null, or any value on 0001/01/01, gives an empty label. An ntype of 1 gives month and day only,
 * and every other ntype adds hours and minutes.
 */
using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace VolatilityTrend
{
    public class CustomCategoryDateTimeAxisLabelProvider : LabelProviderBase
    {
        /// <summary>
        ///     0: 分, 1: 日, 2: 2分
        /// </summary>
        public int ntype = 0;

        public override void OnBeginAxisDraw()
        {
        }

        public override string FormatLabel(IComparable dataValue)
        {
            //Normal LabelProvider
            if (dataValue == null)
                return "";
            // The default DateTime falls on this date, so unset points get no label; a value that
            // is not a DateTime throws on this cast.
            if ((((DateTime)dataValue).ToString("yyyy/MM/dd") == "0001/01/01"))
                return "";
            DateTime dt = (DateTime)dataValue;
            if (ntype == 1)
            {
                //日K DayK 主畫面
                return dt.AddSeconds(-1 * dt.Second).ToString("MM/dd");
            }
            else
            {
                // Seconds are not shown, so 03/15 09:30:45 becomes "03/15 09:30". ntype 0, 2 and
                // any other value besides 1 take this branch.
                return dt.AddSeconds(-1 * dt.Second).ToString("MM/dd HH:mm");
            }
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            //Normal LabelProvider
            if (dataValue == null)
                return "";
            if ((((DateTime)dataValue).ToString("yyyy/MM/dd") == "0001/01/01"))
                return "";
            DateTime dt = (DateTime)dataValue;
            if (ntype == 1)
            {
                //日K DayK 主畫面
                return dt.AddSeconds(-1 * dt.Second).ToString("MM/dd");
            }
            else
            {
                return dt.AddSeconds(-1 * dt.Second).ToString("MM/dd HH:mm");
            }
        }
    }
}
