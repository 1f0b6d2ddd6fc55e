/*
 * Models one quoted instrument row for a volatility table. Raw decimal quotes arrive through
 * setters, which turn them into display text and raise PropertyChanged for the text, the raw value
 * and any brush derived from it. decimal.MinValue marks a field not yet received and shows as "-".
 * Price setters format through TCoreAPI.Util using the current strSymbol, so the symbol has to be
 * in place before the prices it formats. Bid, ask, high and low colours are not stored but
 * recomputed on each read by comparing the value with the reference and limit prices, which is why
 * changing any of those three prices re-announces all eight price brushes; IV colours compare
 * decIV with decPreIV the same way.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace VolatilityTrend
{
    /// <summary>
    /// 目標物件資料
    /// </summary>
    public class TargetData : System.ComponentModel.INotifyPropertyChanged
    {
        #region INotifyPropertyChanged成員
        /// <summary>
        /// Listeners also see combined and computed names such as "strChangeNChangePercent" and the
        /// brush names, which are raised from other setters rather than from their own.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                //通知變更
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

       

        #region 變數
        /// <summary>
        /// Text fields start at "-" so a fresh row shows dashes before any quote arrives.
        /// </summary>
        private string _strKey = "-";
        private string _strSymbol = "-";
        private string _strSymbolName = "-";

        private decimal _decTradingPrice = decimal.MinValue;
        private string _strTradingPrice = "-";
        private decimal _decTradingPrice_old = decimal.MinValue;    //成交價(昨日)
        private string _strTradingPriceChange = "";

        /// <summary>
        /// _strChange starts empty while _strChangePercent starts at "-", so the combined change
        /// text reads "(-)" before any data.
        /// </summary>
        private string _strChange = "";
        private string _strChangePercent = "-";

        /// <summary>
        /// IV and HV20 are kept raw; they are scaled down only when turned into text by their
        /// setters.
        /// </summary>
        private decimal _decIV = decimal.MinValue;
        private string _strIV = "-";

        private decimal _decHV20 = decimal.MinValue;
        private string _strHV20 = "-";

        private decimal _decBid = decimal.MinValue;
        private string _strBid = "-";

        private decimal _decAsk = decimal.MinValue;
        private string _strAsk = "-";

        /// <summary>
        /// The volumes have no text field of their own; they are shown only through the combined
        /// bid × ask text.
        /// </summary>
        private decimal _decBidVolume = decimal.MinValue;
        private decimal _decAskVolume = decimal.MinValue;

        private decimal _decHighestPrice = decimal.MinValue;
        private string _strHighestPrice = "-";

        private decimal _decLowestPrice = decimal.MinValue;
        private string _strLowestPrice = "-";

        private decimal _decTradeVolume = decimal.MinValue;
        private string _strTradeVolume = "-";

        /// <summary>
        /// Quantity and available amount are likewise shown only through their combined text.
        /// </summary>
        private decimal _decQuantity = decimal.MinValue;
        private decimal _decAvailable = decimal.MinValue;

        private string _strQuantityNAvailable = "-";

        /// <summary>
        /// Defaults to DateTime.MinValue, which lies before today, so strEndDate shows "-" until a
        /// date is set.
        /// </summary>
        private DateTime _dtEndDate;
        private string _strEndDate = "-";

        /// <summary>
        /// Filled time is plain text passed straight through; nothing here formats it.
        /// </summary>
        private string _strFilledTime = "-";

        private decimal _decUpperLimitPrice = decimal.MinValue;
        private decimal _decLowerLimitPrice = decimal.MinValue;
        /// <summary>
        /// This is the price the brush helpers compare against. While it is still decimal.MinValue,
        /// any received price compares above it.
        /// </summary>
        private decimal _decReferencePrice = decimal.MinValue;      //參考價
        /// <summary>
        /// The previous IV is compared with decIV for the IV colours. Both start at
        /// decimal.MinValue, which yields the neutral colour.
        /// </summary>
        private decimal _decPreIV = decimal.MinValue;      
       

        /// <summary>
        /// The change and trading-change foregrounds start as the neutral resource brush, while
        /// _scbChangeBackground stays null until strChange is first set.
        /// </summary>
        private SolidColorBrush _scbChangeForeground = I4Framework.Func.GetResource("OM_FG_Par") as SolidColorBrush;

        private SolidColorBrush _scbTradingPriceChangeForeground = I4Framework.Func.GetResource("OM_FG_Par") as SolidColorBrush;
        
        #endregion
        #region 屬性
        public TargetData()
        {
        }
       
        /// <summary>
        /// 列標題
        /// </summary>
        public string RowTitle
        {
            // Always empty and never notified.
            get { return ""; }
        }
        /// <summary>
        /// 唯一的key
        /// </summary>
        public string strKey
        {
            get
            {
                return _strKey;
            }
            set
            {
                if (_strKey == value)
                {
                    return;
                }
                _strKey = value;
                Notify("strKey");
            }
        }
        /// <summary>
        /// 代碼
        /// </summary>
        public string strSymbol
        {
            get
            {
                return _strSymbol;
            }
            set
            {
                if (_strSymbol == value)
                {
                    return;
                }
                // No price text is rebuilt here, so prices stored before a symbol change stay
                // formatted for the old symbol.
                _strSymbol = value;
                Notify("strSymbol");
            }
        }
        /// <summary>
        /// 代碼名稱
        /// </summary>
        public string strSymbolName
        {
            get
            {
                return _strSymbolName;
            }
            set
            {
                if (_strSymbolName == value)
                {
                    return;
                }
                _strSymbolName = value;
                Notify("strSymbolName");
            }
        }
        /// <summary>
        /// 成交價
        /// </summary>
        public decimal decTradingPrice
        {
            get
            {
                return _decTradingPrice;
            }
            set
            {
                if (_decTradingPrice == value)
                {
                    return;
                }
                _decTradingPrice = value;
                // decimal.MinValue resets the display to "-" instead of formatting the marker
                // value.
                if (_decTradingPrice == decimal.MinValue)
                {
                    strTradingPrice = "-";
                }
                else
                {
                    // long.TryParse accepts only whole-number text, so a price with a fractional
                    // part, such as 123.5, leaves lValue at 0 before conversion.
                    long lValue = 0;
                    long.TryParse(this.decTradingPrice.ToString(), out lValue);
                    // Trading price and bid use ConvertToDisplay2 with true and 0, while ask, high
                    // and low use ConvertToDisplay, so a change of display format touches both
                    // call styles.
                    this.strTradingPrice = TCoreAPI.Util.ConvertToDisplay2(this.strSymbol,lValue,true,0);
                }

                // strTradingPrice is assigned through its property first, so its own notification
                // fires before this one.
                Notify("decTradingPrice");
            }
        }
        /// <summary>
        /// 成交價
        /// </summary>
        public string strTradingPrice
        {
            get
            {
                return _strTradingPrice;
            }
            set
            {
                if (_strTradingPrice == value)
                {
                    return;
                }
                _strTradingPrice = value;
                Notify("strTradingPrice");
            }
        }

        /// <summary>
        /// 成交價(昨日)
        /// </summary>
        public decimal decTradingPrice_old
        {
            get
            {
                return _decTradingPrice_old;
            }
            set
            {
                if (_decTradingPrice_old == value)
                {
                    return;
                }
                _decTradingPrice_old = value;
                Notify("decTradingPrice_old");
            }
        }

        /// <summary>
        /// 成交價漲跌(成交價-成交價(昨日))
        /// </summary>
        public string strTradingPriceChange
        {
            get
            {
                return _strTradingPriceChange;
            }
            set
            {
                if (_strTradingPriceChange == value)
                {
                    return;
                }
                _strTradingPriceChange = value;
                Notify("strTradingPriceChange");
            }
        }

        /// <summary>
        /// 漲跌
        /// </summary>
        public string strChange
        {
            get
            {
                return _strChange;
            }
            set
            {
                if (_strChange == value)
                {
                    return;
                }
                _strChange = value;
                // The arrow in the text picks the colour: "▼" selects the Down brushes, "▲" the Up
                // brushes, and anything else, including empty text, the Par brushes. "▼" is tested
                // first, so text holding both arrows colours as Down.
                if (strChange.Contains("▼"))
                {
                    scbChangeForeground = I4Framework.Func.GetResource("OM_FG_Down") as SolidColorBrush;
                    scbChangeBackground = I4Framework.Func.GetResource("OM_BG_Down") as SolidColorBrush;
                }
                else if (strChange.Contains("▲"))
                {
                    scbChangeForeground = I4Framework.Func.GetResource("OM_FG_Up") as SolidColorBrush;
                    scbChangeBackground = I4Framework.Func.GetResource("OM_BG_Up") as SolidColorBrush;
                }
                else
                {
                    scbChangeForeground = I4Framework.Func.GetResource("OM_FG_Par") as SolidColorBrush;
                    scbChangeBackground = I4Framework.Func.GetResource("OM_BG_Par") as SolidColorBrush;
                }
                // Only the combined name is raised here, not "strChange"; the brush setters above
                // notify their own names.
                Notify("strChangeNChangePercent");
            }
        }
        /// <summary>
        /// 漲跌幅
        /// </summary>
        public string strChangePercent
        {
            get
            {
                return _strChangePercent;
            }
            set
            {
                if (_strChangePercent == value)
                {
                    return;
                }
                _strChangePercent = value;                
                Notify("strChangeNChangePercent");
            }
        }
        /// <summary>
        /// 漲跌&漲跌幅
        /// </summary>
        public string strChangeNChangePercent
        {
            get
            {
                // For example, strChange "▲1.5" and strChangePercent "2.00%" give "▲1.5(2.00%)".
                // There is no setter, so this refreshes only through the notifications raised by
                // those two setters.
                return strChange + "(" + strChangePercent + ")";
            }
            
        }
        /// <summary>
        /// 隱波
        /// </summary>
        public decimal decIV
        {
            get
            {
                return _decIV;
            }
            set
            {
                if (_decIV == value)
                {
                    return;
                }
                _decIV = value;
                if (_decIV == decimal.MinValue)
                {
                    this.StrIV = "-";
                }
                else
                {
                    // The raw IV is divided by Defines.Volatility_Factor and shown with two
                    // decimal places.
                    this.StrIV = (_decIV / Defines.Volatility_Factor).ToString("F2");
                }

                Notify("decIV");
                // The IV brushes depend on decIV versus decPreIV, so both are re-announced
                // whenever decIV changes.
                Notify("scbIVForeground");
                Notify("scbIVBackground");
            }
        }
        /// <summary>
        /// Holds the formatted IV. The decIV setter normally writes it, though callers can also set
        /// it directly.
        /// </summary>
        public string StrIV
        {
            get
            {
                return _strIV;
            }
            set
            {
                if (_strIV == value)
                {
                    return;
                }
                _strIV = value;
                Notify("StrIV");
            }
        }
        /// <summary>
        /// 20日歷史波動
        /// </summary>
        public decimal decHV20
        {
            get
            {
                return _decHV20;
            }
            set
            {
                if (_decHV20 == value)
                {
                    return;
                }
                _decHV20 = value;
                if (_decHV20 == decimal.MinValue)
                {
                    strHV20 = "-";
                }
                else
                {
                    // The raw HV20 is divided by 10000000000 and formatted to two decimals; for
                    // example, a raw 253000000000 shows as "25.30".
                    strHV20 = (_decHV20 / 10000000000).ToString("F2");
                }
                Notify("decHV20");
            }
        }
        /// <summary>
        /// 20日歷史波動
        /// </summary>
        public string strHV20
        {
            get
            {
                return _strHV20;
            }
            set
            {
                if (_strHV20 == value)
                {
                    return;
                }
                _strHV20 = value;
                Notify("strHV20");
            }
        }

        /// <summary>
        /// 買價
        /// </summary>
        public decimal decBid
        {
            get
            {
                return _decBid;
            }
            set
            {
                if (_decBid == value)
                {
                    return;
                }
                _decBid = value;
                if (_decBid == decimal.MinValue)
                {
                    strBid = "-";
                }
                else
                {
                    long lValue = 0;
                    long.TryParse(_decBid.ToString(), out lValue);
                    this.strBid = TCoreAPI.Util.ConvertToDisplay2(this.strSymbol,lValue,true,0);
                }

                // The bid brushes are recomputed from decBid on each read, so they are
                // re-announced here.
                Notify("decBid");
                Notify("scbBidForeground");
                Notify("scbBidBackground");
            }
        }
        /// <summary>
        /// 買價
        /// </summary>
        public string strBid
        {
            get
            {
                return _strBid;
            }
            set
            {
                if (_strBid == value)
                {
                    return;
                }
                _strBid = value;
                Notify("strBid");
            }
        }

        /// <summary>
        /// 賣價
        /// </summary>
        public decimal decAsk
        {
            get
            {
                return _decAsk;
            }
            set
            {
                if (_decAsk == value)
                {
                    return;
                }
                _decAsk = value;
                if (_decAsk == decimal.MinValue)
                {
                    strAsk = "-";
                }
                else
                {
                    long lValue = 0;
                    long.TryParse(_decAsk.ToString(), out lValue);
                    strAsk = TCoreAPI.Util.ConvertToDisplay(strSymbol, lValue);
                }

                Notify("decAsk");
                Notify("scbAskForeground");
                Notify("scbAskBackground");

            }
        }
        /// <summary>
        /// 賣價
        /// </summary>
        public string strAsk
        {
            get
            {
                return _strAsk;
            }
            set
            {
                if (_strAsk == value)
                {
                    return;
                }
                _strAsk = value;
                Notify("strAsk");
            }
        }

        /// <summary>
        /// 買量
        /// </summary>
        public decimal decBidVolume
        {
            get
            {
                return _decBidVolume;
            }
            set
            {
                if (_decBidVolume == value)
                {
                    return;
                }
                _decBidVolume = value;
                // Either volume change raises only the combined text, which the getter below
                // rebuilds from both values.
                Notify("strBidVolumeNAskVolume");
            }
        }
        /// <summary>
        /// 賣量
        /// </summary>
        public decimal decAskVolume
        {
            get
            {
                return _decAskVolume;
            }
            set
            {
                if (_decAskVolume == value)
                {
                    return;
                }
                _decAskVolume = value;
                Notify("strBidVolumeNAskVolume");
            }
        }

        /// <summary>
        /// 買量 & 賣量
        /// </summary>
        public string strBidVolumeNAskVolume
        {
            get
            {
                // The "Future" key always shows "-", whatever volumes are stored.
                if (strKey == "Future")
                {
                    return "-";
                }
                // It falls back to "-" only when both sides are missing.
                if (decBidVolume == decimal.MinValue
                && decAskVolume == decimal.MinValue)
                {
                    return "-";
                }
                // For symbols starting "TC.S.", both volumes are divided by 100 using decimal
                // division, so 250 and 1000 show as "2.5×10".
                if (strSymbol.StartsWith("TC.S."))
                {
                    return (decBidVolume / 100) + "×" + (decAskVolume / 100);
                }
                else
                {
                    return decBidVolume + "×" + decAskVolume;
                }

            }
            // The setter ignores its value; the text is always derived from the two volumes.
            set
            {

            }
        }
        /// <summary>
        /// 最高
        /// </summary>
        public decimal decHighestPrice
        {
            get
            {
                return _decHighestPrice;
            }
            set
            {
                if (_decHighestPrice == value)
                {
                    return;
                }
                _decHighestPrice = value;
                if (_decHighestPrice == decimal.MinValue)
                {
                    strHighestPrice = "-";
                }
                else
                {
                    long lValue = 0;
                    long.TryParse(_decHighestPrice.ToString(), out lValue);
                    strHighestPrice = TCoreAPI.Util.ConvertToDisplay(strSymbol, lValue);
                }

                // High and low brushes are computed from these values, so each price setter
                // re-announces its own pair.
                Notify("decHighestPrice");
                Notify("scbHighestForeground");
                Notify("scbHighestBackground");

            }
        }
        /// <summary>
        /// 最高
        /// </summary>
        public string strHighestPrice
        {
            get
            {
                return _strHighestPrice;
            }
            set
            {
                if (_strHighestPrice == value)
                {
                    return;
                }
                _strHighestPrice = value;
                Notify("strHighestPrice");
            }
        }
        /// <summary>
        /// 最低價
        /// </summary>
        public decimal decLowestPrice
        {
            get
            {
                return _decLowestPrice;
            }
            set
            {
                if (_decLowestPrice == value)
                {
                    return;
                }
                _decLowestPrice = value;

                if (_decLowestPrice == decimal.MinValue)
                {
                    strLowestPrice = "-";
                }
                else
                {
                    long lValue = 0;
                    long.TryParse(_decLowestPrice.ToString(), out lValue);
                    strLowestPrice = TCoreAPI.Util.ConvertToDisplay(strSymbol, lValue);
                }

                Notify("decLowestPrice");
                Notify("scbLowestForeground");
                Notify("scbLowestBackground");

            }
        }
        /// <summary>
        /// 最低價
        /// </summary>
        public string strLowestPrice
        {
            get
            {
                return _strLowestPrice;
            }
            set
            {
                if (_strLowestPrice == value)
                {
                    return;
                }

                _strLowestPrice = value;
                Notify("strLowestPrice");
            }
        }
        /// <summary>
        /// 成交量
        /// </summary>
        public decimal decTradeVolume
        {
            get
            {
                return _decTradeVolume;
            }
            set
            {
                if (_decTradeVolume == value)
                {
                    return;
                }
                _decTradeVolume = value;
                // A missing volume shows "-" rather than the digits of the marker value.
                if (_decTradeVolume == decimal.MinValue)
                {
                    strTradeVolume = "-";
                }
                else if (strSymbol.StartsWith("TC.S."))
                {
                    // For "TC.S." symbols, the volume is cast to long and then integer-divided by
                    // 100, dropping the remainder: 12345 shows as "123".
                    strTradeVolume = ((long)_decTradeVolume / 100).ToString();  //改成契約數非股數
                }
                else
                {
                    strTradeVolume = _decTradeVolume.ToString();
                }
                Notify("decTradeVolume");
            }
        }
        /// <summary>
        /// 成交量
        /// </summary>
        public string strTradeVolume
        {
            get
            {
                return _strTradeVolume;
            }
            set
            {
                if (_strTradeVolume == value)
                {
                    return;
                }
                _strTradeVolume = value;
                Notify("strTradeVolume");
            }
        }

        /// <summary>
        /// 委託量
        /// </summary>
        public decimal decQuantity
        {
            get
            {
                return _decQuantity;
            }
            set
            {
                if (_decQuantity == value)
                {
                    return;
                }
                _decQuantity = value;
                // Like the volumes, quantity and available amount raise only the combined name.
                Notify("strQuantityNAvailable");
            }
        }
        /// <summary>
        /// 可下單量(預留)
        /// </summary>
        public decimal decAvailable
        {
            get
            {
                return _decAvailable;
            }
            set
            {
                if (_decAvailable == value)
                {
                    return;
                }
                _decAvailable = value;
                Notify("strQuantityNAvailable");
            }
        }
        /// <summary>
        /// 委託量×可下單量(預留)
        /// </summary>
        public string strQuantityNAvailable
        {
            get
            {
                // The text is always built from decQuantity and decAvailable, joined by a plain
                // "x". A side not yet received shows as "-", and "-" alone when both are missing.
                if (decQuantity == decimal.MinValue && decAvailable == decimal.MinValue)
                {
                    return "-";
                }
                return (decQuantity == decimal.MinValue ? "-" : decQuantity.ToString()) + "x" + (decAvailable == decimal.MinValue ? "-" : decAvailable.ToString());
            }
            // Writes are stored and notified, but the getter never reads _strQuantityNAvailable,
            // so what is shown still comes from the two decimals.
            set
            {
                if (_strQuantityNAvailable == value)
                {
                    return;
                }
                _strQuantityNAvailable = value;
                Notify("strQuantityNAvailable");
            }
        }
        /// <summary>
        /// 到期日
        /// </summary>
        public DateTime dtEndDate
        {
            get
            {
                return _dtEndDate;
            }
            set
            {
                if (_dtEndDate == value)
                {
                    return;
                }
                _dtEndDate = value;
                // The slashes are escaped, so they appear literally instead of as the culture's
                // date separator; year, month and day each take two digits.
                strEndDate = _dtEndDate.ToString(@"yy\/MM\/dd");
                // dtEndDate itself is never announced; only the text name is.
                Notify("strEndDate");
            }
        }
        /// <summary>
        /// 到期日
        /// </summary>
        public string strEndDate
        {
            get
            {
                // The day count is recomputed on each read from DateTime.Today, so a date three
                // days ahead shows "…(3)" and a past date shows "-". If dtEndDate carries a time
                // of day, TotalDays can be fractional.
                TimeSpan tsDiff = dtEndDate - DateTime.Today;
                if(tsDiff.TotalDays<0) return "-";
                else return _strEndDate + "(" + tsDiff.TotalDays + ")";
            }
            set
            {
                if (_strEndDate == value)
                {
                    return;
                }
                _strEndDate = value;
                Notify("strEndDate");
            }
        }
        /// <summary>
        /// 成交時間
        /// </summary>
        public string strFilledTime
        {
            get
            {
                return _strFilledTime;
            }
            set
            {
                if (_strFilledTime == value)
                {
                    return;
                }
                _strFilledTime = value;
                Notify("strFilledTime");
            }

        }

        /// <summary>
        /// 漲停價
        /// </summary>
        public decimal decUpperLimitPrice
        {
            get
            {
                return _decUpperLimitPrice;
            }
            set
            {
                if (_decUpperLimitPrice == value)
                {
                    return;
                }
                _decUpperLimitPrice = value;
                // Neither the trading price nor the IV brushes depend on the limits, so only the
                // eight bid, ask, high and low brushes are re-announced.
                Notify("decUpperLimitPrice");
                Notify("scbBidForeground");
                Notify("scbBidBackground");
                Notify("scbAskForeground");
                Notify("scbAskBackground");
                Notify("scbHighestForeground");
                Notify("scbHighestBackground");

                Notify("scbLowestForeground");
                Notify("scbLowestBackground");
            }
        }
        /// <summary>
        /// 跌停價
        /// </summary>
        public decimal decLowerLimitPrice
        {
            get
            {
                return _decLowerLimitPrice;
            }
            set
            {
                if (_decLowerLimitPrice == value)
                {
                    return;
                }
                _decLowerLimitPrice = value;
                Notify("decLowerLimitPrice");
                Notify("scbBidForeground");
                Notify("scbBidBackground");
                Notify("scbAskForeground");
                Notify("scbAskBackground");
                Notify("scbHighestForeground");
                Notify("scbHighestBackground");

                Notify("scbLowestForeground");
                Notify("scbLowestBackground");
            }
        }
        /// <summary>
        /// 參考價
        /// </summary>
        public decimal decReferencePrice
        {
            get
            {
                return _decReferencePrice;
            }
            set
            {
                if (_decReferencePrice == value)
                {
                    return;
                }
                _decReferencePrice = value;
                // A new reference price can move every price between Up, Down and Par, so the same
                // eight brushes are re-announced.
                Notify("decReferencePrice");
                Notify("scbBidForeground");
                Notify("scbBidBackground");
                Notify("scbAskForeground");
                Notify("scbAskBackground");
                Notify("scbHighestForeground");
                Notify("scbHighestBackground");

                Notify("scbLowestForeground");
                Notify("scbLowestBackground");
            }
        }
       
        /// <summary>
        ///前次隱波
        /// </summary>
        public decimal decPreIV
        {
            get
            {
                return _decPreIV;
            }
            set
            {
                if (_decPreIV == value)
                {
                    return;
                }
                _decPreIV = value;
                // decPreIV affects only the IV colours, not StrIV.
                Notify("decPreIV");
                
                Notify("scbIVForeground");
                Notify("scbIVBackground");


        }
        }
        /// <summary>
        /// 漲跌的前景顏色
        /// </summary>
        public SolidColorBrush scbChangeForeground
        {
            get
            {
                return _scbChangeForeground;
            }
            set
            {
                if (_scbChangeForeground == value)
                    return;
                _scbChangeForeground = value;
                Notify("scbChangeForeground");
            }
        }
        /// <summary>
        /// 隱波的前景顏色
        /// IV_Up前：紅
        /// IV_Up後：翠綠
        /// IV_Down前：翠綠
        /// IV_Down後：紅
        /// </summary>
        public SolidColorBrush scbIVForeground
        {
            get
            {
                // Computed on each read, with no stored brush and no setter, so it refreshes only
                // when decIV or decPreIV notifies.
                return GetIVSolidColorBrushForeGround();
            }

        }
        /// <summary>
        /// 買價的前景顏色
        /// </summary>

        public SolidColorBrush scbBidForeground
        {
            get
            {
                // The result also depends on the reference and limit prices, which is why their
                // setters notify this name.
                return GetSolidColorBrushForeGround(decBid);
            }

        }
        /// <summary>
        /// 賣價的前景顏色
        /// </summary>
        public SolidColorBrush scbAskForeground
        {
            get
            {
                return GetSolidColorBrushForeGround(decAsk);
            }

        }
        /// <summary>
        /// 最低的前景顏色
        /// </summary>
        public SolidColorBrush scbLowestForeground
        {
            get
            {
                return GetSolidColorBrushForeGround(decLowestPrice);
            }

        }
        /// <summary>
        /// 最高的前景顏色
        /// </summary>
        public SolidColorBrush scbHighestForeground
        {
            get
            {
                return GetSolidColorBrushForeGround(decHighestPrice);
            }
        }
        /// <summary>
        /// 成交價上稜下跌的前景顏色
        /// </summary>
        public SolidColorBrush scbTradingPriceChangeForeground
        {
            get
            {
                return _scbTradingPriceChangeForeground;
            }
            set
            {
                if (_scbTradingPriceChangeForeground == value)
                    return;
                _scbTradingPriceChangeForeground = value;
                Notify("scbTradingPriceChangeForeground");
            }
        }
        /// <summary>
        /// 漲跌的背景顏色
        /// </summary>
        private SolidColorBrush _scbChangeBackground;
        /// <summary>
        /// Set by the strChange setter; it stays null until strChange is first assigned.
        /// </summary>
        public SolidColorBrush scbChangeBackground
        {
            get
            {
                return _scbChangeBackground;
            }
            set
            {
                if (_scbChangeBackground == value)
                    return;
                _scbChangeBackground = value;
                Notify("scbChangeBackground");
            }
        }

        /// <summary>
        /// 隱波的背景顏色
        /// IV_Up前：紅
        /// IV_Up後：翠綠
        /// IV_Down前：翠綠
        /// IV_Down後：紅
        /// </summary>
        public SolidColorBrush scbIVBackground
        {
            get
            {
                return GetIVSolidColorBrushBackGround();
            }
        }
        /// <summary>
        /// 買價的背景顏色
        /// </summary>

        public SolidColorBrush scbBidBackground
        {
            get
            {
                return GetSolidColorBrushBackGround(decBid);
            }

        }
        /// <summary>
        /// 賣價的背景顏色
        /// </summary>
        public SolidColorBrush scbAskBackground
        {
            get
            {
                return GetSolidColorBrushBackGround(decAsk);
            }

        }
        /// <summary>
        /// 最低的背景顏色
        /// </summary>
        public SolidColorBrush scbLowestBackground
        {
            get
            {
                return GetSolidColorBrushBackGround(decLowestPrice);
            }

        }
        /// <summary>
        /// 最高的背景顏色
        /// </summary>
        public SolidColorBrush scbHighestBackground
        {
            get
            {
                return GetSolidColorBrushBackGround(decHighestPrice);
            }
        }





        /// <summary>
        /// 前景色函數
        /// </summary>
        /// <param name="deValue"></param>
        /// <returns></returns>
        private SolidColorBrush GetSolidColorBrushForeGround(decimal deValue)
        {
            // The starting key is overwritten on every branch; it only shows the neutral default.
            string strFG = "OM_FG_Par";
            // A value not yet received is neutral.
            if (deValue == decimal.MinValue)
            {
                strFG = "OM_FG_Par";
            }
            else if (decUpperLimitPrice == 0 || decLowerLimitPrice == 0 || decUpperLimitPrice == decimal.MinValue || decLowerLimitPrice == decimal.MinValue)
            {
                // Without both limit prices, only the reference price decides: with reference 100,
                // a value of 101 is Up, 99 is Down and 100 is Par. A value of 0 is Par in both
                // branches.
                if (deValue == 0)
                {
                    strFG = "OM_FG_Par";
                }
                else if (deValue == decReferencePrice)
                {
                    strFG = "OM_FG_Par";
                }
                else if (deValue > decReferencePrice)
                {
                    strFG = "OM_FG_Up";
                }
                else if (deValue < decReferencePrice)
                {
                    strFG = "OM_FG_Down";
                }
                else
                {
                    strFG = "OM_FG_Par";
                }
            }
            else
            {
                // With limits known, the limit tests run before the plain up/down tests. With
                // reference 100 and limits 110 and 90, 112 gives UpperLimit, 105 Up, 90
                // LowerLimit, 95 Down and 100 Par.
                if (deValue == 0)
                {
                    strFG = "OM_FG_Par";
                }
                else if (deValue == decReferencePrice)
                {
                    // A value equal to the reference is Par even if it also equals a limit,
                    // because this test runs first.
                    strFG = "OM_FG_Par";
                }
                else if (deValue >= decUpperLimitPrice)
                {
                    strFG = "OM_FG_UpperLimit";
                }
                else if (deValue <= decLowerLimitPrice)
                {
                    strFG = "OM_FG_LowerLimit";
                }
                else if (deValue > decReferencePrice)
                {
                    strFG = "OM_FG_Up";
                }
                else if (deValue < decReferencePrice)
                {
                    strFG = "OM_FG_Down";
                }
                else
                {
                    strFG = "OM_FG_Par";
                }
            }
            // The chosen key is resolved through I4Framework.Func.GetResource, and the as-cast
            // gives null if that resource is not a SolidColorBrush.
            return I4Framework.Func.GetResource(strFG) as SolidColorBrush;
        }
        /// <summary>
        /// 背景色函數
        /// </summary>
        /// <param name="deValue"></param>
        /// <returns></returns>
        private SolidColorBrush GetSolidColorBrushBackGround(decimal deValue)
        {
            // This mirrors the foreground helper branch for branch with the OM_BG_ keys, so a rule
            // change in one needs the same change in the other.
            string strBG = "OM_BG_Par";

            if (deValue == decimal.MinValue)
            {
                strBG = "OM_BG_Par";
            }
            else if (decUpperLimitPrice == 0 || decLowerLimitPrice == 0 || decUpperLimitPrice == decimal.MinValue || decLowerLimitPrice == decimal.MinValue)
            {
                if (deValue == 0)
                {
                    strBG = "OM_BG_Par";
                }
                else if (deValue == decReferencePrice)
                {
                    strBG = "OM_BG_Par";
                }
                else if (deValue > decReferencePrice)
                {
                    strBG = "OM_BG_Up";
                }
                else if (deValue < decReferencePrice)
                {
                    strBG = "OM_BG_Down";
                }
                else
                {
                    strBG = "OM_BG_Par";
                }
            }
            else
            {
                if (deValue == 0)
                {
                    strBG = "OM_BG_Par";
                }
                else if (deValue == decReferencePrice)
                {
                    strBG = "OM_BG_Par";
                }
                else if (deValue >= decUpperLimitPrice)
                {
                    strBG = "OM_BG_UpperLimit";
                }
                else if (deValue <= decLowerLimitPrice)
                {
                    strBG = "OM_BG_LowerLimit";
                }
                else if (deValue > decReferencePrice)
                {
                    strBG = "OM_BG_Up";
                }
                else if (deValue < decReferencePrice)
                {
                    strBG = "OM_BG_Down";
                }
                else
                {
                    strBG = "OM_BG_Par";
                }
            }
            return I4Framework.Func.GetResource(strBG) as SolidColorBrush;
        }
        /// <summary>
        /// 隱波的前景色函數
        /// </summary>
        /// <returns></returns>
        private SolidColorBrush GetIVSolidColorBrushForeGround()
        {
            string strFG = "OM_FG_Up";
            // Falling IV (previous above current) is Down, rising is Up and equal is Par; for
            // example, decPreIV 20 and decIV 22 give Up. While decPreIV is still decimal.MinValue,
            // any received IV counts as rising.
            if (decPreIV > decIV)
            {
                strFG = "OM_FG_Down";
            }
            else if (decPreIV < decIV)
            {
                strFG = "OM_FG_Up";
            }
            else
            {
                strFG = "OM_FG_Par";
            }
            return I4Framework.Func.GetResource(strFG) as SolidColorBrush;

        }
        /// <summary>
        /// 隱波的背景色函數
        /// </summary>
        /// <returns></returns>
        private SolidColorBrush GetIVSolidColorBrushBackGround()
        {
            // Uses the same comparison as the foreground helper, with the OM_BG_ keys.
            string strBG = "OM_BG_Up";
            if (decPreIV > decIV)
            {
                strBG = "OM_BG_Down";
            }
            else if (decPreIV < decIV)
            {
                strBG = "OM_BG_Up";
            }
            else
            {
                strBG = "OM_BG_Par";
            }
            return I4Framework.Func.GetResource(strBG) as SolidColorBrush;
        }
        #endregion
    }
}
