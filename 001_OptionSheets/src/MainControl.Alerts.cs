/*
 * Keeps alert flags in the option quote tables up to date, and saves and restores order windows
 * and alert thresholds between sessions. ResetIV copies the current implied volatilities into a
 * baseline. ResetIVAlert compares live IV against that baseline, and ResetVolumeAlert compares
 * traded quantity against per-month limits; both map a symbol to a strike column and a month row
 * block, then write a flag into every open horizontal and vertical table. ReadAlertSetting loads
 * the thresholds that both alert passes read, and SaveAlertSetting writes them back under a
 * section named after the last exchange and product. SaveOrderWindow records the visible fast
 * order windows held in dict_orderWin to a text file, which RestoreOrderWindow reads to reopen
 * them through ShowOrderBox.
 */
using CommonControl;
using FastOrderBox;
using I4Framework;
using static I4Framework.Define;
using NewOrderBox;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using TCoreAPI;

namespace OptionSheets
{
    /// <summary>
    /// MainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MainControl : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Maps a value to one of the five display codes listed below. Type 0 compares only against
        /// the reference. Type 1 checks the upper and lower limits first. Any other type falls
        /// through to the final return of 0. Example with reference 100, upper 110, lower 90 and
        /// type 1: 110 gives 3, 105 gives 1, 95 gives 2, 90 gives 4.
        /// </summary>
        int GetColorType(int type, long value, long reference, long upper, long lower)
        {
            try
            {
                // 回傳
                // 0=reference_color = 糊白色  
                // 1=up = 紅色
                // 2=down = 綠色
                // 3=up_color = 紅底黑字
                // 4=down_color = 綠底黑字

                if (value == long.MinValue)
                {
                    // long.MinValue marks a missing value, so it gets the neutral code whatever
                    // the type.
                    return 0;
                }

                // Limits of 0 or long.MinValue can't be compared against, so type 1 drops back to
                // the plain reference comparison. Example: with upper 0, a value of 115 against
                // reference 100 yields 1, not 3.
                if (upper == 0 || lower == 0 || upper == long.MinValue || lower == long.MinValue)
                {
                    type = 0;
                }

                if (type == 0) // 現價
                {
                    // A zero value counts as no trade and stays neutral, even though it is below
                    // any positive reference.
                    if (value == 0) { return 0; }
                    if (value == reference) { return 0; }
                    if (value > reference) { return 1; }
                    if (value < reference) { return 2; }
                    return 0;
                }
                else if (type == 1) // 買賣價
                {
                    if (value == 0) { return 0; }
                    if (value == reference) { return 0; }
                    // The limit tests run before the reference tests, so they win: a value equal
                    // to upper gives 3, not 1.
                    if (value >= upper) { return 3; }
                    if (value <= lower) { return 4; }

                    if (value > reference) { return 1; }
                    if (value < reference) { return 2; }
                    return 0;
                }
            }
            catch (System.Exception ex)
            {
                // After an error is logged the method falls through to the neutral code 0.
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return 0;
        }

        /// <summary>
        ///  看漲 內在價值 =MAX( 市場價格 - 履約價格,0) ; 看跌 內在價值 =MAX( 履約價格 - 市場價格,0) 
        ///  第一個參d數為 市場價格  第二個參d數為 履約價格  回傳為結果
        /// </summary>
        long CalcInnerValue(string symbol, long price, long strikePrice)
        {
            // Stays 0 when the price is missing, when the symbol names neither side, or when an
            // exception is logged below.
            long inner_price = 0;

            try
            {
                // A missing price gives an intrinsic value of 0. CalcTimeValue instead passes
                // long.MinValue on.
                if (price == long.MinValue)
                {
                    return 0;
                }
                // The side comes from the symbol text, where the marker has dots on both sides.
                // Example: price 120 and strike 100 give 20 for a call, and max(0, 100 - 120) = 0
                // for a put.
                if (symbol.Contains(".C."))
                {
                    inner_price = Math.Max(0, price - strikePrice);
                }
                else if (symbol.Contains(".P."))
                {
                    inner_price = Math.Max(0, strikePrice - price);
                }

            }
            catch (System.Exception ex)
            {
                // A null symbol throws on Contains and ends up here, so 0 is returned.
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return inner_price;
        }

        /// <summary>
        /// 時間價值計算 = 市場金額 - 內在價值 => 回傳 時間價值
        /// </summary>
        long CalcTimeValue(long price, long innerValue)
        {
            // Starts at 0, so a logged exception returns 0.
            long time_value = 0;
            try
            {
                // long.MinValue is passed through unchanged, so callers can still tell that no
                // price was available.
                if (price == long.MinValue)
                {
                    return long.MinValue;
                }
                // Example: price 30 with intrinsic value 20 gives a time value of 10. An option
                // with no intrinsic value keeps its whole price as time value.
                time_value = price - innerValue;
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return time_value;
        }

        /// <summary>
        /// Copies the current IV of every symbol into dict_reset_iv, the baseline that ResetIVAlert
        /// measures changes from. Until this runs, the baseline is empty and the full alert sweep
        /// has no keys to walk.
        /// </summary>
        public void ResetIV()
        {
            try
            {
                // Cleared before the copy, so symbols no longer in dict_iv drop out of the
                // baseline.
                dict_reset_iv.Clear();
                // Only dict_iv is locked. Its key list is copied with ToList, so the loop walks a
                // fixed set of keys.
                lock (dict_iv)
                {
                    foreach (string key in dict_iv.Keys.ToList())
                    {
                        if (dict_iv.ContainsKey(key))
                        {
                            dict_reset_iv[key] = dict_iv[key];
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 設定 波動率警示
        /// </summary>
        public void ResetIVAlert(string symbol)
        {
            try
            {
                // An empty symbol means refresh every symbol in the baseline. That sweep runs on a
                // new thread so it doesn't block the caller. Any other symbol is handled inline on
                // the caller's thread in the else branch.
                if (symbol == "")
                {
                    new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            
                            // The whole sweep holds dict_reset_iv. Inside it the code takes, in
                            // order, the strike map lock and then each table lock.
                            lock (dict_reset_iv)
                            {
                                foreach (string iv_key in dict_reset_iv.Keys.ToList())
                                {
                                    // Keys are dot-separated. Field 4 is the month code, field 5
                                    // the side letter, and fields 6 onward the strike, which may
                                    // itself contain dots. Example: "a.b.c.d.M1.C.105.5" gives
                                    // month M1, side C and strike text "105.5". A key with fewer
                                    // than six fields throws, and the catch below ends the sweep.
                                    string[] arr = iv_key.Split('.');
                                    string monthCode = arr[4];
                                    string callput = arr[5];
                                    decimal up_setting_value = 0;
                                    decimal down_setting_value = 0;
                                    // The instrument's SetPRIADJ string is appended to the rebuilt
                                    // strike text to form the key into
                                    // dict_strikeString_to_strikeDecimal.
                                    string PRIADJ = TCoreAPI.Util.GetInstrumentInfo(iv_key).SetPRIADJ;
                                    string strike_string = "";
                                    for (int ii = 6; ii < arr.Length; ii++)
                                    {
                                        if (strike_string != "")
                                        {
                                            strike_string += ".";
                                        }
                                        strike_string += arr[ii];
                                    }
                                    lock (dict_strikeString_to_strikeDecimal)
                                    {
                                        // Keys whose strike text isn't in the map are skipped in
                                        // this sweep.
                                        if (dict_strikeString_to_strikeDecimal.ContainsKey(strike_string + PRIADJ))
                                        {
                                            decimal strikeDecimal = dict_strikeString_to_strikeDecimal[strike_string + PRIADJ];

                                            // IndexOf returns -1 when the strike or month isn't on
                                            // the sheet, and the check below then skips the key.
                                            int colIndex = list_strike.IndexOf(strikeDecimal);
                                            int monthIndex = list_month.IndexOf(arr[4]);
                                            int rowIndex1 = 0;
                                            int rowIndex2 = 0;
                                            int rowIndex3 = 0;

                                            if (colIndex >= 0 && monthIndex >= 0)
                                            {
                                                if (arr[5] == "C")
                                                {
                                                    // Each month owns five rows in the horizontal table:
                                                    // calls use offsets 1 and 2, puts use 3 and 4.
                                                    // Example: month index 2 with a put gives rows 13
                                                    // and 14. With a side letter other than C or P all
                                                    // three indexes stay 0, so row 0 and vertical cells
                                                    // 0 and 1 are written.
                                                    rowIndex1 = monthIndex * 5 + 1;
                                                    rowIndex2 = monthIndex * 5 + 2;
                                                }
                                                else if (arr[5] == "P")
                                                {
                                                    rowIndex1 = monthIndex * 5 + 3;
                                                    rowIndex2 = monthIndex * 5 + 4;
                                                    // In vertical tables calls use cells 0 and 1 and
                                                    // puts use cells 3 and 4. That is why only the put
                                                    // branch moves rowIndex3.
                                                    rowIndex3 = 3;
                                                }

                                                // Alert values: 0 clears the alert, 1 means IV rose
                                                // past the up threshold, 2 means IV fell past the
                                                // down threshold. A month or side with no setting
                                                // always writes 0.
                                                int alert = 0;
                                                if (dict_alert_iv_up.ContainsKey(monthCode + "." + callput))
                                                {
                                                    up_setting_value = dict_alert_iv_up[monthCode + "." + callput];
                                                    // ReadAlertSetting fills the up and down
                                                    // dictionaries together, so a key found in the up
                                                    // dictionary is expected in the down dictionary as
                                                    // well.
                                                    down_setting_value = dict_alert_iv_down[monthCode + "." + callput]; // 底線要帶負數
                                                    // Settings are scaled by 100 before they are
                                                    // compared with the IV difference. Example: up 2 and
                                                    // down -1.5 become 200 and -150. A baseline of 3000
                                                    // and a live value of 3250 differ by 250, which is
                                                    // above 200, so alert becomes 1.
                                                    up_setting_value = up_setting_value * 100;
                                                    down_setting_value = down_setting_value * 100;

                                                    decimal reset_iv_value = dict_reset_iv[iv_key];
                                                    decimal show_iv_value = 0;
                                                    // A symbol missing from dict_iv compares as 0, so
                                                    // the difference becomes minus the baseline.
                                                    dict_iv.TryGetValue(iv_key, out show_iv_value);
                                                    // When the up test holds, the down test is never
                                                    // checked. A difference exactly equal to a threshold
                                                    // raises no alert.
                                                    if (show_iv_value - reset_iv_value > up_setting_value)
                                                    {
                                                        alert = 1;
                                                    }
                                                    else if (show_iv_value - reset_iv_value < down_setting_value)
                                                    {
                                                        alert = 2;
                                                    }
                                                }

                                                {
                                                    lock (dict_quoteTableDatas)
                                                    {
                                                        // Every open horizontal table gets the same flag.
                                                        // Tables with too few rows to hold this month's rows
                                                        // are skipped by the Count checks.
                                                        foreach (string uuid in dict_quoteTableDatas.Keys.ToList())
                                                        {
                                                            //上 = 買  下 = 賣
                                                            if (dict_quoteTableDatas.ContainsKey(uuid) && dict_quoteTableDatas[uuid].Count > rowIndex1)
                                                            {
                                                                // In horizontal tables the strike picks the column,
                                                                // and the row picks both month and side.
                                                                dict_quoteTableDatas[uuid][rowIndex1].SetIVAlert(colIndex, alert);
                                                            }
                                                            if (dict_quoteTableDatas.ContainsKey(uuid) && dict_quoteTableDatas[uuid].Count > rowIndex2)
                                                            {
                                                                dict_quoteTableDatas[uuid][rowIndex2].SetIVAlert(colIndex, alert);
                                                            }
                                                        }
                                                    }
                                                }
                                                {
                                                    // Vertical tables are keyed by table id and then by
                                                    // month code, then indexed by strike column; the
                                                    // cell index picks the side.
                                                    lock (dict_quoteTableVerticalDatas)
                                                    {
                                                        foreach (string uuid in dict_quoteTableVerticalDatas.Keys.ToList())
                                                        {
                                                            /// 上 = 買  下 = 賣
                                                            if (dict_quoteTableVerticalDatas.ContainsKey(uuid) && dict_quoteTableVerticalDatas[uuid].ContainsKey(monthCode))
                                                            {
                                                                // A vertical table that does not show this month is
                                                                // skipped.
                                                                dict_quoteTableVerticalDatas[uuid][monthCode][colIndex].SetIVAlert(rowIndex3, alert);
                                                                dict_quoteTableVerticalDatas[uuid][monthCode][colIndex].SetIVAlert(rowIndex3 + 1, alert);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex2)
                        {
                            // The thread body is outside the outer try, so its errors go to Trace
                            // instead of the system logger.
                            System.Diagnostics.Trace.WriteLine(ex2.Message + Environment.NewLine + ex2.StackTrace);
                        }
                        return;
                    })).Start();
                }
                else
                {
                    string[] arr = symbol.Split('.');
                    string monthCode = arr[4];
                    string callput = arr[5];
                    decimal up_setting_value = 0;
                    decimal down_setting_value = 0;
                    string PRIADJ = TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ;
                    string strike_string = "";
                    for (int ii = 6; ii < arr.Length; ii++)
                    {
                        if (strike_string != "")
                        {
                            strike_string += ".";
                        }
                        strike_string += arr[ii];
                    }
                    // The strike map is indexed directly here, so the symbol's strike text must be
                    // mapped. If it isn't, the outer catch logs the exception and no table is
                    // touched.
                    decimal strikeDecimal = dict_strikeString_to_strikeDecimal[strike_string + PRIADJ];

                    int colIndex = list_strike.IndexOf(strikeDecimal);
                    int monthIndex = list_month.IndexOf(arr[4]);
                    int rowIndex1 = 0;
                    int rowIndex2 = 0;
                    int rowIndex3 = 0;

                    if (colIndex >= 0 && monthIndex >= 0)
                    {
                        if (arr[5] == "C")
                        {
                            rowIndex1 = monthIndex * 5 + 1;
                            rowIndex2 = monthIndex * 5 + 2;
                        }
                        else if (arr[5] == "P")
                        {
                            rowIndex1 = monthIndex * 5 + 3;
                            rowIndex2 = monthIndex * 5 + 4;
                            rowIndex3 = 3;
                        }

                        int alert = 0;
                        if (dict_alert_iv_up.ContainsKey(monthCode + "." + callput))
                        {
                            up_setting_value = dict_alert_iv_up[monthCode + "." + callput];
                            down_setting_value = dict_alert_iv_down[monthCode + "." + callput]; // 底線要帶負數
                            up_setting_value = up_setting_value * 100;
                            down_setting_value = down_setting_value * 100;

                            // The symbol must already have a baseline from ResetIV. If it doesn't,
                            // this lookup throws and the outer catch logs it before any table is
                            // written.
                            decimal reset_iv_value = dict_reset_iv[symbol];
                            decimal show_iv_value = 0;
                            dict_iv.TryGetValue(symbol, out show_iv_value);
                            if (show_iv_value - reset_iv_value > up_setting_value)
                            {
                                alert = 1;
                            }
                            else if (show_iv_value - reset_iv_value < down_setting_value)
                            {
                                alert = 2;
                            }
                        }

                        foreach (string uuid in dict_quoteTableDatas.Keys.ToList())
                        {
                            //上 = 買  下 = 賣
                            if (dict_quoteTableDatas[uuid].Count > rowIndex1)
                            {
                                dict_quoteTableDatas[uuid][rowIndex1].SetIVAlert(colIndex, alert);
                            }
                            if (dict_quoteTableDatas[uuid].Count > rowIndex2)
                            {
                                dict_quoteTableDatas[uuid][rowIndex2].SetIVAlert(colIndex, alert);
                            }
                        }
                        // Each vertical table is indexed by month code directly here, so every
                        // table is expected to hold this month.
                        foreach (string uuid in dict_quoteTableVerticalDatas.Keys.ToList())
                        {
                            /// 上 = 買  下 = 賣
                            dict_quoteTableVerticalDatas[uuid][monthCode][colIndex].SetIVAlert(rowIndex3, alert);
                            dict_quoteTableVerticalDatas[uuid][monthCode][colIndex].SetIVAlert(rowIndex3 + 1, alert);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 設定 成交量警示
        /// </summary>
        public void ResetVolumeAlert(string symbol)
        {
            try
            {
                // As with the IV alerts, an empty symbol sweeps all symbols on a new thread, and
                // any other symbol is updated inline.
                if (symbol == "")
                {
                    new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            // The sweep walks dict_tradQuantity, so only symbols with a recorded
                            // quantity are flagged or cleared.
                            foreach (string volume_key in dict_tradQuantity.Keys.ToList())
                            {
                                string[] arr = volume_key.Split('.');
                                string monthCode = arr[4];
                                string callput = arr[5];
                                string PRIADJ = TCoreAPI.Util.GetInstrumentInfo(volume_key).SetPRIADJ;
                                string strike_string = "";
                                for (int ii = 6; ii < arr.Length; ii++)
                                {
                                    if (strike_string != "")
                                    {
                                        strike_string += ".";
                                    }
                                    strike_string += arr[ii];
                                }
                                // Every swept symbol's strike text must be in the map. An unmapped
                                // one throws, and the catch below ends the whole sweep.
                                decimal strikeDecimal = dict_strikeString_to_strikeDecimal[strike_string + PRIADJ];

                                int colIndex = list_strike.IndexOf(strikeDecimal);
                                int monthIndex = list_month.IndexOf(arr[4]);
                                int rowIndex1 = 0;
                                int rowIndex2 = 0;
                                int rowIndex3 = 0;

                                if (colIndex >= 0 && monthIndex >= 0)
                                {
                                    if (arr[5] == "C")
                                    {
                                        rowIndex1 = monthIndex * 5 + 1;
                                        rowIndex2 = monthIndex * 5 + 2;
                                    }
                                    else if (arr[5] == "P")
                                    {
                                        rowIndex1 = monthIndex * 5 + 3;
                                        rowIndex2 = monthIndex * 5 + 4;
                                        rowIndex3 = 3;
                                    }

                                    int alert = 0;
                                    // Threshold keys take the form month code + "." + side letter,
                                    // e.g. "M1.C". These are the same keys ReadAlertSetting loads.
                                    if (dict_alert_volume.ContainsKey(monthCode + "." + callput))
                                    {
                                        int alert_volume_lots = 0;
                                        alert_volume_lots = dict_alert_volume[monthCode + "." + callput];

                                        // The quantity must be strictly greater than the setting.
                                        // With a setting of 500, a quantity of 501 raises the flag
                                        // and 500 does not. A setting of 0 flags any positive
                                        // quantity.
                                        if (dict_tradQuantity[volume_key] > alert_volume_lots)
                                        {
                                            alert = 1;
                                        }
                                    }

                                    foreach (string uuid in dict_quoteTableDatas.Keys.ToList())
                                    {
                                        //上 = 買  下 = 賣
                                        if (dict_quoteTableDatas[uuid].Count > rowIndex1)
                                        {
                                            dict_quoteTableDatas[uuid][rowIndex1].SetVolumeAlert(colIndex, alert);
                                        }
                                        if (dict_quoteTableDatas[uuid].Count > rowIndex2)
                                        {
                                            dict_quoteTableDatas[uuid][rowIndex2].SetVolumeAlert(colIndex, alert);
                                        }
                                    }
                                    foreach (string uuid in dict_quoteTableVerticalDatas.Keys.ToList())
                                    {
                                        /// 上 = 買  下 = 賣
                                        if (dict_quoteTableVerticalDatas.ContainsKey(uuid) && dict_quoteTableVerticalDatas[uuid].ContainsKey(monthCode))
                                        {
                                            // Calls mark vertical cells 0 and 1, and puts mark
                                            // cells 3 and 4.
                                            dict_quoteTableVerticalDatas[uuid][monthCode][colIndex].SetVolumeAlert(rowIndex3, alert);
                                            dict_quoteTableVerticalDatas[uuid][monthCode][colIndex].SetVolumeAlert(rowIndex3 + 1, alert);
                                        }
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex2)
                        {
                            // As in the IV sweep, errors on this thread go to Trace because the
                            // outer try doesn't cover the thread body.
                            System.Diagnostics.Trace.WriteLine(ex2.Message + Environment.NewLine + ex2.StackTrace);
                        }
                        return;
                    })).Start();
                }
                else
                {
                    string[] arr = symbol.Split('.');
                    string monthCode = arr[4];
                    string callput = arr[5];
                    string PRIADJ = TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ;
                    string strike_string = "";
                    for (int ii = 6; ii < arr.Length; ii++)
                    {
                        if (strike_string != "")
                        {
                            strike_string += ".";
                        }
                        strike_string += arr[ii];
                    }
                    decimal strikeDecimal = dict_strikeString_to_strikeDecimal[strike_string + PRIADJ];

                    int colIndex = list_strike.IndexOf(strikeDecimal);
                    int monthIndex = list_month.IndexOf(arr[4]);
                    int rowIndex1 = 0;
                    int rowIndex2 = 0;
                    int rowIndex3 = 0;

                    if (colIndex >= 0 && monthIndex >= 0)
                    {
                        if (arr[5] == "C")
                        {
                            rowIndex1 = monthIndex * 5 + 1;
                            rowIndex2 = monthIndex * 5 + 2;
                        }
                        else if (arr[5] == "P")
                        {
                            rowIndex1 = monthIndex * 5 + 3;
                            rowIndex2 = monthIndex * 5 + 4;
                            rowIndex3 = 3;
                        }

                        int alert = 0;
                        if (dict_alert_volume.ContainsKey(monthCode + "." + callput))
                        {
                            int alert_volume_lots = 0;
                            alert_volume_lots = dict_alert_volume[monthCode + "." + callput];

                            int real_volume_lots = 0;

                            // A symbol with no recorded quantity fails TryGetValue and stays
                            // unflagged.
                            if (dict_tradQuantity.TryGetValue(symbol, out real_volume_lots) && real_volume_lots > alert_volume_lots)
                            {
                                alert = 1;
                            }
                        }

                        foreach (string uuid in dict_quoteTableDatas.Keys.ToList())
                        {
                            //上 = 買  下 = 賣
                            if (dict_quoteTableDatas[uuid].Count > rowIndex1)
                            {
                                dict_quoteTableDatas[uuid][rowIndex1].SetVolumeAlert(colIndex, alert);
                            }
                            if (dict_quoteTableDatas[uuid].Count > rowIndex2)
                            {
                                dict_quoteTableDatas[uuid][rowIndex2].SetVolumeAlert(colIndex, alert);
                            }
                        }
                        foreach (string uuid in dict_quoteTableVerticalDatas.Keys)
                        {
                            /// 上 = 買  下 = 賣
                            if (dict_quoteTableVerticalDatas.ContainsKey(uuid) && dict_quoteTableVerticalDatas[uuid].ContainsKey(monthCode))
                            {
                                dict_quoteTableVerticalDatas[uuid][monthCode][colIndex].SetVolumeAlert(rowIndex3, alert);
                                dict_quoteTableVerticalDatas[uuid][monthCode][colIndex].SetVolumeAlert(rowIndex3 + 1, alert);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }

        /// <param name="side">0=default; 1=BUY; 2=SELL</param>
        public void ShowOrderBox(string symbol, int side, double x = -1, double y = -1, double width = -1, double height = -1)
        {
            try
            {
                // Without a trade account both strings stay empty and are still passed to the
                // order box.
                String acc = "";
                String broker = "";
                if (m_trade_account != null)
                {
                    acc = m_trade_account.Account;
                    broker = m_trade_account.BrokerID;
                }

                // An empty or null symbol opens nothing.
                if (String.IsNullOrEmpty(symbol)) return;

                // The "OrderBoxType" app setting picks the window kind and defaults to "1", the
                // fast order box. Any other value opens the NewOrderBox variant, which gets the
                // side and the order quantity from the greeks data but none of the position or
                // size arguments.
                if (Func.GetAppGlobalPermanentData("OrderBoxType", "1", true) == "1")
                {
                    // The fast window is created through the dispatcher, so it is built on this
                    // control's UI thread even when RestoreOrderWindow calls in from its worker
                    // thread. BeginInvoke returns before the window exists.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                      (ThreadStart)(() =>
                      {
                          try
                          {
                              FastOrderBoxMainWindow win = null;
                              // -1 means no saved position. Both coordinates must be given for the
                              // window to be placed there; otherwise it opens with the fixed
                              // arguments -50 and 0.
                              if (x != -1 && y != -1)
                              {
                                  win = FastOrderBox.MutilControl.ShowOrderBox(acc, broker, symbol, true, x, y);
                              }
                              else
                              {
                                  win = FastOrderBox.MutilControl.ShowOrderBox(acc, broker, symbol, false, -50, 0);
                              }

                              win.ShowInTaskbar = true;
                              win.ResizeMode = ResizeMode.CanMinimize;

                              CommonControl.MainControl.IsDoubleClickToMaximize = true;
                              // The key joins the symbol and the window hash with a comma, so
                              // several windows for one symbol can be tracked at once.
                              // SaveOrderWindow splits on that comma to get the symbol back.
                              dict_orderWin[symbol + "," + win.GetHashCode()] = win;
                              // The Closed handler removes the entry again, so dict_orderWin holds
                              // only windows that have not closed.
                              win.Closed += OrderWin_Closed;
                              // The size is applied only when both dimensions were given;
                              // otherwise the window keeps the size it opened with.
                              if (width != -1 && height != -1)
                              {
                                  win.Width = width;
                                  win.Height = height;
                              }
                          }
                          catch (System.Exception ex)
                          {
                              Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                          }
                          return;
                      }));
                }
                else
                {
                    // This branch isn't dispatched, so the window is opened on whichever thread
                    // called in.
                    NewOrderBox.MutilControl.ShowOrderBox(0, acc, broker, symbol, UserControl1.self.greeksData.OrderQty, side, "", null, 0, "", true);
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void OrderWin_Closed(object sender, EventArgs e)
        {
            try
            {
                // Finds the entry by reference and removes only the first match. A sender that
                // isn't tracked leaves the dictionary unchanged.
                Window win = sender as Window;
                foreach (string key in dict_orderWin.Keys.ToList())
                {
                    if (dict_orderWin[key] == win)
                    {
                        dict_orderWin.Remove(key);
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 重開下單視窗
        /// </summary>
        public void RestoreOrderWindow()
        {
            // Reads one window per line from the user's FastOrderBoxWindow.txt, the file
            // SaveOrderWindow writes, as "symbol,x,y" or "symbol,x,y,width,height". Example:
            // "S,100,200,300,400" reopens a window for S at (100, 200), sized 300 by 400.
            Thread th = new Thread(new ThreadStart(() =>
            {
                try
                {
                    string path = Prop.AppUsersPath + @"FastOrderBoxWindow.txt";
                    if (System.IO.File.Exists(path))
                    {
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(path))
                        {
                            string line;
                            while ((line = sr.ReadLine()) != null)
                            {
                                if (line.Trim() != "")
                                {
                                    string[] arr = line.Trim().Split(',');
                                    // Blank lines are skipped before this check, including the
                                    // single empty line SaveOrderWindow writes when no window was
                                    // open. Lines with fewer than three fields are skipped here.
                                    if (arr.Length >= 3)
                                    {
                                        string symbol = arr[0];
                                        double x = -1;
                                        // A field that fails to parse falls back to -1, which
                                        // ShowOrderBox treats as "use the default".
                                        if (!double.TryParse(arr[1], out x))
                                        {
                                            x = -1;
                                        }
                                        double y = -1;
                                        if (!double.TryParse(arr[2], out y))
                                        {
                                            y = -1;
                                        }

                                        double width = -1;
                                        double height = -1;
                                        // Width and height are read only when both fields are
                                        // present, so a four-field line keeps the default size.
                                        if (arr.Length >= 5)
                                        {
                                            if (!double.TryParse(arr[3], out width))
                                            {
                                                width = -1;
                                            }
                                            if (!double.TryParse(arr[4], out height))
                                            {
                                                height = -1;
                                            }
                                        }

                                        this.ShowOrderBox(symbol, 0, x, y, width, height);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
                return;
            }));
            // The thread is set to STA because ShowOrderBox's NewOrderBox branch opens its window
            // directly on this thread, and WPF UI objects need an STA thread.
            th.SetApartmentState(ApartmentState.STA);
            th.Start();
        }

        /// <summary>
        /// 換頁時, 保存目前未關閉的下單視窗
        /// </summary>
        public void SaveOrderWindow()
        {
            try
            {
                List<string> lineList = new List<string>();
                foreach (string key in dict_orderWin.Keys.ToList())
                {
                    string symbol = key.Split(',')[0];
                    Window win = dict_orderWin[key];
                    // Windows that aren't visible are left out, so RestoreOrderWindow won't reopen
                    // them.
                    if (win.Visibility == Visibility.Visible)
                    {
                        double x = win.Left;
                        double y = win.Top;
                        double width = win.Width;
                        double height = win.Height;
                        // Fields are written in the order RestoreOrderWindow parses them: symbol,
                        // left, top, width, height.
                        lineList.Add(symbol + "," + x + "," + y + "," + width + "," + height);
                    }
                }

                String path = Prop.AppUsersPath + @"FastOrderBoxWindow.txt";
                // The file is always rewritten. With no visible windows it gets one empty line,
                // which RestoreOrderWindow ignores, so entries from an earlier save don't come
                // back.
                if (lineList.Count > 0)
                {
                    using (System.IO.StreamWriter file = new System.IO.StreamWriter(path))
                    {
                        foreach (string line in lineList)
                        {
                            file.WriteLine(line);
                        }
                        file.Close();
                    }
                }
                else
                {
                    using (System.IO.StreamWriter file = new System.IO.StreamWriter(path))
                    {
                        file.WriteLine("");
                        file.Close();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 將目前的警示設定寫回ini
        /// </summary>
        public void SaveAlertSetting()
        {
            try
            {
                string selectExchange = Func.GetAppCommonProperty("SelectExchange", "").ToString(); //使用者,最後登入的交易所代碼
                string selectProduct = Func.GetAppCommonProperty("SelectProduct", "").ToString();    //使用者,最後登入的商品代碼
                // The section is named "exchange,product" from the last login, so each exchange
                // and product pair keeps its own thresholds. ReadAlertSetting builds the same
                // section name.
                string section = selectExchange + "," + selectProduct;

                string iniPath = Prop.AppUsersPath + @"AlertSetting.ini";
                // Passing a null key and null value removes the whole section first, as in the
                // Windows profile-string convention. Keys no longer in the dictionaries therefore
                // don't linger in the file.
                Common.WritePrivateProfileString(section, null, null, iniPath);

                lock (dict_alert_iv_up) //也有可能做了Save才去往dict_alert_iv_up, dict_alert_iv_down, dict_alert_volume寫入所以這邊加lock
                {
                    foreach (string key in dict_alert_iv_up.Keys.ToList()) // 有時候會再incoming quote加進去
                    {
                        // Only keys present in all three dictionaries are written, each as one
                        // "up,down,volume" value. Example: key "M1.C" with 2, -1.5 and 500 is
                        // stored as "2,-1.5,500".
                        if (dict_alert_iv_up.ContainsKey(key) && dict_alert_iv_down.ContainsKey(key) && dict_alert_volume.ContainsKey(key))
                        {
                            decimal up_setting_value = dict_alert_iv_up[key];
                            decimal down_setting_value = dict_alert_iv_down[key];
                            int volume_setting_value = dict_alert_volume[key];
                            string write_value = up_setting_value + "," + down_setting_value + "," + volume_setting_value;
                            Common.WritePrivateProfileString(section, key, write_value, iniPath);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 讀取ini設定到 Alert 字典中
        /// </summary>
        public void ReadAlertSetting()
        {
            try
            {
                // The dictionaries are cleared first. A missing file, section or key therefore
                // leaves that month and side with no setting, and both alert passes write 0 for
                // it.
                dict_alert_iv_up.Clear();
                dict_alert_iv_down.Clear();
                dict_alert_volume.Clear();

                string selectExchange = Func.GetAppCommonProperty("SelectExchange", "").ToString(); //使用者,最後登入的交易所代碼
                string selectProduct = Func.GetAppCommonProperty("SelectProduct", "").ToString();    //使用者,最後登入的商品代碼
                string section = selectExchange + "," + selectProduct;

                string iniPath = Prop.AppUsersPath + @"AlertSetting.ini";

                if (System.IO.File.Exists(iniPath))
                {
                    // Each key in the section names a month and side, such as "M1.C", which is the
                    // form the alert passes look up.
                    string[] monthKeys = Common.ReadKeys(section, iniPath);
                    if (monthKeys != null)
                    {
                        foreach (string key in monthKeys)
                        {
                            string[] arr = Common.ReadValue(section, key, iniPath, "").Split(',');
                            // Values with fewer than three comma-separated fields are skipped, and
                            // extra fields are ignored.
                            if (arr.Length >= 3)
                            {
                                string up = arr[0];
                                string down = arr[1];
                                string volume = arr[2];
                                decimal up_setting_value = 0;
                                decimal down_setting_value = 0;
                                int volume_setting_value = 0;
                                // A field that fails to parse becomes 0. For the volume setting
                                // this means any positive traded quantity raises the alert.
                                decimal.TryParse(up, out up_setting_value);
                                decimal.TryParse(down, out down_setting_value);
                                int.TryParse(volume, out volume_setting_value);

                                dict_alert_iv_up[key] = up_setting_value; //自訂的iv_alert設定的數值
                                dict_alert_iv_down[key] = down_setting_value;
                                dict_alert_volume[key] = volume_setting_value;   //自訂的volume_alert設定的數值
                            }
                        }
                    }

                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void ShowDialogWindow(string key)
        {
            try
            {
                //像是黯轉的錯誤代碼
                string showMsg = Func.GetResource(key, "").ToString();
                // The message text is looked up by resource key. A key with no text shows nothing.
                if (showMsg != "")
                {
                    // Opens a modal dialog owned by the main window, showing only the OK button,
                    // whose margin is zeroed once No is collapsed. ShowDialog blocks until the
                    // dialog closes, so this must be called on the UI thread.
                    TCoreAPI.DialogWindow win = new TCoreAPI.DialogWindow(false);
                    win.Owner = Application.Current.MainWindow;
                    win.txtBlock1.Text = showMsg;
                    win.btn_no.Visibility = Visibility.Collapsed;
                    win.btn_ok.Margin = new Thickness(0);
                    win.ShowDialog();
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return;
        }

    }
}
