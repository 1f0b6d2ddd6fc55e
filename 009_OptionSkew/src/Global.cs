/*
 * Static helpers and shared caches for the skew charts: per-symbol Greeks and expiration dates,
 * strike parsing from symbol text, and the choice of which strikes around the last price to plot.
 * GetMiddlePriceIndex finds the index where the last price falls. The ProcessStrikeCountSymbol
 * overloads then walk outward from it, adding up to SkewCount counted symbols on each side.
 */
using I4Framework;
using OptionSkew.DataStruct;
using OptionSkew.ViewModels;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using TCoreAPI;

namespace OptionSkew
{
    static class Global
    {
        /// <summary>
        /// Latest Greeks per symbol, read by ChartManager.UpdateChart to draw already-quoted
        /// symbols at once.
        /// </summary>
        public static Dictionary<string, GreeksInfo> g_mapGreeksInfo = new Dictionary<string, GreeksInfo>();
        /// <summary>
        /// Symbol to expiration date text (yyyyMMdd or "-"), filled lazily by the chart workers
        /// under a lock on this map.
        /// </summary>
        public static Dictionary<string, string> g_mapExpirationDate = new Dictionary<string, string>();

        public static string GetSafeMapData(Dictionary<string, string> mapSetting, string strKey, string strDefault)
        {
            if (mapSetting.ContainsKey(strKey))
            {
                return mapSetting[strKey];
            }
            return strDefault;
        }

        /// <summary>
        /// Symbols this returns true for are skipped by the strike walks unless split display is
        /// on, and they never count toward SkewCount.
        /// </summary>
        public static bool IsStockSplit(string strSymbol)
        {
            if (Util.GetInstrumentInfo(strSymbol).SetPRIADJ != "")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses the text after the first ".C." as the strike, or after ".P." when there is no
        /// ".C."; "X.C.105" gives 105.
        /// </summary>
        public static double GetStrikePriceFromSymbol(string strSymbol)
        {
            int iStrIndex;

            if (strSymbol.Contains(".C."))
            {
                iStrIndex = strSymbol.IndexOf(".C.");
            }
            else
            {
                iStrIndex = strSymbol.IndexOf(".P.");
            }
            iStrIndex += 3;

            return double.Parse(strSymbol.Substring(iStrIndex));
        }

        /// <summary>
        /// Scans for the first strike at or above LastPriceForLine, so it expects arrData to be
        /// ascending by strike. An equal strike gives that index with bIsMatchPrice true; a higher
        /// one gives the index below it, or 0 at the start. Example: strikes 100, 105, 110 and a
        /// last price of 107 give index 1, not matched, while a last price of 105 gives 1, matched.
        /// No strike at or above the last price, an empty list or a LastPrice of "-" gives Count /
        /// 2.
        /// </summary>
        public static void GetMiddlePriceIndex(List<string> arrData, OptionSkewViewModel objViewModel, ref int iIndex, ref bool bIsMatchPrice)
        {
            if (arrData.Count != 0 && objViewModel.LastPrice != "-")
            {
                for (int i = 0; i < arrData.Count; ++i)
                {
                    decimal dStrikePrice = (decimal)GetStrikePriceFromSymbol(arrData[i]);
                    if (objViewModel.LastPriceForLine <= dStrikePrice)
                    {
                        if (objViewModel.LastPriceForLine == dStrikePrice)
                        {
                            iIndex = i;
                            bIsMatchPrice = true;
                            return;
                        }
                        else
                        {
                            iIndex = (i - 1) >= 0 ? i - 1 : i;
                            return;
                        }
                    }
                }
            }
            iIndex = arrData.Count / 2;
        }

        /// <summary>
        /// Errors are logged, and the image object is still returned rather than the exception
        /// being thrown.
        /// </summary>
        public static BitmapImage GetImageSouce(string strImagePath)
        {
            BitmapImage objImageSource = new BitmapImage();
            try
            {
                objImageSource.BeginInit();
                objImageSource.UriSource = new System.Uri(strImagePath, System.UriKind.Relative);
                objImageSource.EndInit();
            }
            catch (System.Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.CatchError, null, "GetImageSouce():" + e.ToString());
            }
            return objImageSource;
        }
        /// <summary>
        /// Adds the matched middle symbol, then walks up from the next index and down from the
        /// middle, or from the index below it when matched. Each side stops once SkewCount symbols
        /// that are not stock splits have been taken or the list ends. Split symbols are added only
        /// when bIsDisplayStockSplit is set and never count. Example: strikes 100, 105, 110, middle
        /// 1 unmatched and SkewCount 1 give 110 then 105; matched, they give 105, 110, 100.
        /// </summary>
        public static void ProcessStrikeCountSymbol(ref List<string> arrSymbol, List<string> arrSource, int iMiddleIndex, bool bIsMatchPrice, int iSkewCount, bool bIsDisplayStockSplit)
        {
            int iCurrentCount = 0;
            int i = 1;
            if (bIsMatchPrice)
            {
                arrSymbol.Add(arrSource[iMiddleIndex]);
            }

            while (true)
            {
                if (iMiddleIndex + i >= arrSource.Count || iCurrentCount >= iSkewCount)
                {
                    break;
                }
                if (bIsDisplayStockSplit || !IsStockSplit(arrSource[iMiddleIndex + i]))
                {
                    arrSymbol.Add(arrSource[iMiddleIndex + i]);
                }
                if (!IsStockSplit(arrSource[iMiddleIndex + i++]))
                {
                    ++iCurrentCount;
                }
            }

            if (bIsMatchPrice)
            {
                i = 1;
            }
            else
            {
                i = 0;
            }

            iCurrentCount = 0;

            while (true)
            {
                if (iMiddleIndex - i < 0 || iCurrentCount >= iSkewCount)
                {
                    break;
                }
                if (bIsDisplayStockSplit || !IsStockSplit(arrSource[iMiddleIndex - i]))
                {
                    arrSymbol.Add(arrSource[iMiddleIndex - i]);
                }
                if (!IsStockSplit(arrSource[iMiddleIndex - i++]))
                {
                    ++iCurrentCount;
                }
            }
        }

        /// <summary>
        /// Same walk, but the upper side reads arrSourceCall while the middle and lower side read
        /// arrSourcePut at the same indexes, so the two lists must line up strike by strike. The
        /// upper bound is the call list's length.
        /// </summary>
        public static void ProcessStrikeCountSymbol(ref List<string> arrSymbol, List<string> arrSourceCall, List<string> arrSourcePut, int iMiddleIndex, bool bIsMatchPrice, int iSkewCount, bool bIsDisplayStockSplit)
        {
            int iCurrentCount = 0;
            int i = 1;
            if (bIsMatchPrice)
            {
                arrSymbol.Add(arrSourcePut[iMiddleIndex]);
            }

            while (true)
            {
                if (iMiddleIndex + i >= arrSourceCall.Count || iCurrentCount >= iSkewCount)
                {
                    break;
                }
                if (bIsDisplayStockSplit || !IsStockSplit(arrSourceCall[iMiddleIndex + i]))
                {
                    arrSymbol.Add(arrSourceCall[iMiddleIndex + i]);
                }
                if (!IsStockSplit(arrSourceCall[iMiddleIndex + i++]))
                {
                    ++iCurrentCount;
                }
            }

            if (bIsMatchPrice)
            {
                i = 1;
            }
            else
            {
                i = 0;
            }

            iCurrentCount = 0;

            while (true)
            {
                if (iMiddleIndex - i < 0 || iCurrentCount >= iSkewCount)
                {
                    break;
                }
                if (bIsDisplayStockSplit || !IsStockSplit(arrSourcePut[iMiddleIndex - i]))
                {
                    arrSymbol.Add(arrSourcePut[iMiddleIndex - i]);
                }
                if (!IsStockSplit(arrSourcePut[iMiddleIndex - i++]))
                {
                    ++iCurrentCount;
                }
            }
        }
    }
}
