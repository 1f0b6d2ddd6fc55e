/*
 * Converts packed integer date and time fields to a local DateTime and a DateTime back to a
 * YYYYMMDDHHmm number. Pulls a symbol, price or year-month field out of a dot-separated code after
 * removing every occurrence of a header prefix. Also finds a typed descendant in the WPF visual
 * tree and formats a color as hex. The code parsers let any parsing exception reach the caller.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace CandlestickChart.Tools
{
    public class GlobalFunction
    {
        /// <summary>
        /// 日期时间转换
        /// <para>因为对于时间的判断可以不是很精确，判断出小时和分钟即可</para>
        /// </summary>
        /// <param name="iDate">日期20100604</param>
        /// <param name="iTime">时间（包括时分秒）100000</param>
        /// <param name="objDateTime">转换后的日期</param>
        public static bool GetLocalTime(int iDate, int iTime, out DateTime objDateTime)
        {
            try
            {
                // Both fields zero counts as no value: the method falls through and reports false
                // with the current time.
                if (iDate != 0 || iTime != 0)
                {
                    string strDate = iDate.ToString();
                    string strTime = "";
                    // A date with eight or more digits becomes yyyy/MM/dd from its first eight
                    // digits; a shorter one goes to DateTime.Parse as it is.
                    if (strDate.Length >= 8)
                    {
                        strDate = string.Format("{0}/{1}/{2}", strDate.Substring(0, 4), strDate.Substring(4, 2), strDate.Substring(6, 2));
                    }
                    // Time is HHmmss packed in an int: 93005 gives 9, 30 and 5, so 09:30:05.
                    strTime = string.Format("{0:00}:{1:00}:{2:00}", (iTime / 10000) % 100, (iTime / 100) % 100, (iTime) % 100);
                    // The parsed value is taken as UTC and converted to the machine's local zone.
                    DateTime dt = DateTime.SpecifyKind(DateTime.Parse(string.Format("{0} {1}", strDate, strTime)), DateTimeKind.Utc);
                    objDateTime = dt.ToLocalTime();
                    return true;
                }
            }
            catch (Exception)
            { }

            // A parse failure also ends here, giving false and the current time.
            objDateTime = DateTime.Now;
            return false;
        }

        /// <summary>
        /// 日期时间转long型
        /// <para>真实数据整形数一般比较特殊 分时的时候保留到小时分钟，日线的时候保留到年月日</para>
        /// <para>Digits are YYYYMMDDHHmm, so 2024-06-04 10:05 gives 202406041005; that is too long for an int.</para>
        /// </summary>
        /// <param name="dateTime">日期时间</param>
        /// <returns></returns>
        public static long GetIntDate(DateTime dateTime)
        {
            // An unset DateTime maps to 0 instead of 101010000, its value by the formula below.
            if (dateTime == default(DateTime))
            {
                return 0;
            }

            // Seconds and smaller parts are dropped, so times within one minute give the same
            // number.
            return dateTime.Year * 100000000L
                + dateTime.Month * 1000000
                + dateTime.Day * 10000
                + dateTime.Hour * 100 + dateTime.Minute;
        }

        public static string FullSpreadToSimpleSymbol(string header, string fullSpread)
        {
            try
            {
                // Replace throws if header is null or empty; the same holds for every parser
                // below.
                fullSpread = fullSpread.Replace(header, "");
                // Keeps the first half of what is left, rounded down: "ABAB" gives "AB", and a
                // five-character rest gives two characters.
                return fullSpread.Substring(0, fullSpread.Length / 2);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// 展开代码转成数据
        /// </summary>
        /// <param name="fullSpread"></param>
        /// <returns></returns>
        public static double FullSpreadToPriceDouble(string header, string fullSpread)
        {
            try
            {
                fullSpread = fullSpread.Replace(header, "");
                // With the rest "A.B.C.12.5A.Z", parts are "A.B" and "12.5A.Z"; splitting the
                // latter on "A" leaves "12.5", returned as 12.5.
                string[] parts = System.Text.RegularExpressions.Regex.Split(fullSpread, @"\.C\.");
                // The part after ".C." is split on the first dot-separated token of the part
                // before it, and the price is what comes before that token. A code with no ".C."
                // throws when parts[1] is read.
                string priceStr = System.Text.RegularExpressions.Regex.Split(parts[1], parts[0].Split(new char[] { '.' })[0]).FirstOrDefault();
                return Convert.ToDouble(priceStr);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 展开代码转成数据
        /// </summary>
        /// <param name="fullSpread"></param>
        /// <returns></returns>
        public static string FullSpreadToPriceString(string header, string fullSpread)
        {
            try
            {
                fullSpread = fullSpread.Replace(header, "");
                string[] parts = System.Text.RegularExpressions.Regex.Split(fullSpread, @"\.C\.");
                // Same extraction as FullSpreadToPriceDouble, but the text is returned unparsed,
                // so no number format is required.
                string priceStr = System.Text.RegularExpressions.Regex.Split(parts[1], parts[0].Split(new char[] { '.' })[0]).FirstOrDefault();
                return string.Format("{0}", priceStr);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 展开代码年月转成字符串
        /// </summary>
        /// <param name="fullSpread"></param>
        /// <returns></returns>
        public static string FullSpreadToYearAndMonthString(string header, string fullSpread)
        {
            try
            {
                fullSpread = fullSpread.Replace(header, "");
                var strList = fullSpread.Split(new char[] { '.' });
                // The fifth dot-separated field: "a.b.c.d.e" gives "e"; fewer than five fields
                // throws IndexOutOfRangeException.
                return strList[4];
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 展开代码年月转成Int型
        /// </summary>
        /// <param name="fullSpread"></param>
        /// <returns></returns>
        public static int FullSpreadToYearAndMonthInt(string header, string fullSpread)
        {
            try
            {
                fullSpread = fullSpread.Replace(header, "");
                var strList = fullSpread.Split(new char[] { '.' });
                // Same field as FullSpreadToYearAndMonthString; Convert.ToInt32 throws
                // FormatException when it is not a whole number.
                return Convert.ToInt32(strList[4]);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 从控件树返回指定类型的子控件。
        /// </summary>
        /// <typeparam name="T">子控件类型</typeparam>
        /// <param name="depObj">控件，一般为父控件</param>
        /// <returns>控件树中的子控件</returns>
        public static T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
        {
            try
            {
                if (depObj == null) return null;

                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);

                    // Depth-first: a child is tested, then its whole subtree is searched before
                    // the next sibling, so a deep match under an earlier child wins over a direct
                    // later child.
                    var result = (child as T) ?? GetChildOfType<T>(child);
                    if (result != null) return result;
                }
                return null;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Color转Html色值
        /// </summary>
        /// <param name="c">Color对象</param>
        /// <returns>Html色值</returns>
        public static string HexConverter(Color c)
        {
            // Alpha is dropped; each channel becomes two upper-case hex digits, so R 255, G 0, B
            // 128 gives "#FF0080".
            try
            {
                //颜色是 R G B 值指定
                return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
    }
}
