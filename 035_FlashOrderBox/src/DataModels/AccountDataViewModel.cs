/*
 * Holds one trading account's display state for data binding: identity text, long and short
 * quantities, average prices, profit figures, colour codes and option Greeks. Decimal and long
 * figures use long.MinValue as a no-value marker, and the private helpers convertString,
 * convertString2 and convertDigitlen turn that marker into "-" and otherwise format the number.
 * convertDigitlen formats prices through the TCoreAPI Util conversions for the current Symbol.
 * Most numeric setters skip equal values, store the number and raise PropertyChanged for a derived
 * *String property rather than their own name, so bindings read text computed at get time. The
 * TodayProfit and FloatProfitByDate setters also pick a foreground colour code from the sign, and
 * AccountDataClear resets the figures to the no-value state.
 */
using I4Framework;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TCoreAPI;

namespace FlashOrderBox.DataModels
{
#pragma warning disable CS0108
    public class AccountDataViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name. Every caller in this class passes the name
        /// explicitly, often the name of a derived property rather than its own, so the
        /// CallerMemberName default is never used here.
        /// </summary>
        protected void Notify([CallerMemberName] string propName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private string _Account = "";
        private string _AccountName = "";
        private string _BrokerID = "";
        private string _AccountDisplay = "";
        private string _BrokerName = "";
        private string _AccountType = "";
        private string _OrderExchange = "";
        /// <summary>
        /// long.MinValue, converted to decimal, marks "no value" for every decimal and long figure
        /// below; the formatting helpers return "-" for it and the colour checks treat it like
        /// zero.
        /// </summary>
        private decimal _Margin = long.MinValue;
        private int _ShortQty = 0;
        private int _LongQty = 0;
        private int _SumQty = 0;
        private decimal _ShortAvgPrice = long.MinValue;
        private decimal _LongAvgPrice = long.MinValue;
        private decimal _SumAvgPrice = long.MinValue;
        private string _TryExcessEquity = string.Empty;
        private decimal _FloatProfit = long.MinValue;
        private decimal _TodayProfit = long.MinValue;
        private string _Symbol = "";
        private decimal _FloatProfitByTrade = long.MinValue;
        private decimal _FloatProfitByDate = long.MinValue;
        private decimal _LongFloatProfitByTrade = long.MinValue;
        private decimal _ShortFloatProfitByTrade = long.MinValue;
        private decimal _LongFloatProfitByDate = long.MinValue;
        private decimal _ShortFloatProfitByDate = long.MinValue;
        private int _TodayBuyQty = 0;
        private int _TodaySellQty = 0;
        /// <summary>
        /// 82 is the code the profit setters assign for zero or no value, so a new instance starts
        /// with the neutral profit colours.
        /// </summary>
        private int _ColorOTEForeground = 82;
        private int _ColorTodayProfitForeground = 82;
        /// <summary>
        /// Both start at 0; AccountDataClear sets them to 6 and 4, the pair checkqty also uses when
        /// both sides or neither side read "-".
        /// </summary>
        private int _ColorBackground = 0;
        private int _ColorForeground = 0;
        /// <summary>
        /// Unlike the other strings this starts as null, until TodayProfit or AccountDataClear
        /// assigns it.
        /// </summary>
        private string todayProfitString;
        private string _Delta = "";
        private string _Gamma = "";
        private string _Theta = "";
        private string _Vega = "";
        private long _lDelta = long.MinValue;
        private long _lGamma = long.MinValue;
        private long _lTheta = long.MinValue;
        private long _lVega = long.MinValue;

        /// <summary>
        /// Only the four identity strings are reset, to the same values their initialisers already
        /// give; every figure keeps its no-value default.
        /// </summary>
        public AccountDataViewModel()
        {
            _Account = "";
            _AccountName = "";
            _BrokerID = "";
            _AccountDisplay = "";
        }

        /// <summary>
        /// Resets through the public setters rather than the fields, so each changed value raises
        /// its notifications; a value already equal to its reset value raises nothing.
        /// </summary>
        public void AccountDataClear()
        {
            Account = "";
            AccountName = "";
            BrokerID = "";
            AccountDisplay = "";

            BrokerName = "";
            AccountType = "";
            OrderExchange = "";

            // Margin has a private setter that raises no notification, so this reset is not
            // announced to bindings.
            Margin = long.MinValue;
            ShortQty = 0;
            LongQty = 0;
            SumQty = 0;
            SumAvgPrice = long.MinValue;
            ShortAvgPrice = long.MinValue;
            LongAvgPrice = long.MinValue;
            TryExcessEquity = string.Empty;
            FloatProfitByTrade = long.MinValue;
            FloatProfitByDate = long.MinValue;

            LongFloatProfitByDate = long.MinValue;
            LongFloatProfitByTrade = long.MinValue;
            ShortFloatProfitByDate = long.MinValue;
            ShortFloatProfitByTrade = long.MinValue;
            // TodayProfit must come before TodayProfitString: when the value changes, its setter
            // writes the N0 text of the marker into TodayProfitString, and the next line
            // overwrites that text with "-".
            TodayProfit = long.MinValue;
            TodayProfitString = "-";
            // The colour pair is set directly here rather than derived from the cleared
            // quantities.
            ColorBackground = 6;
            ColorForeground = 4;

            Delta = "";
            Gamma = "";
            Theta = "";
            Vega = "";
            lDelta = long.MinValue;
            lGamma = long.MinValue;
            lTheta = long.MinValue;
            lVega = long.MinValue;

        }
        /// <summary>
        /// Builds AccountDisplay once from the arguments; later changes to Account, AccountName or
        /// AccountType through their setters do not rebuild it.
        /// </summary>
        public AccountDataViewModel(string account, string accountname, string brokerid, string brokderName, string accountType, string orderExchange)
        {
            _Account = account;
            _AccountName = accountname;
            _BrokerID = brokerid;
            _AccountType = accountType;
            _BrokerName = brokderName;
            _OrderExchange = orderExchange;
            // Appends '/' after every character of the type code, so "SF" becomes "S/F/"; an empty
            // type stays empty and skips the block below.
            string temp = Regex.Replace(_AccountType, @".{1}", "$0/").Trim();
            if (temp.Length > 1)
            {
                // Drops the trailing '/', so "S/F/" becomes "S/F". Each letter is then replaced
                // with the text GetResource returns for the keys AccountType.S, AccountType.F and
                // AccountType.O. The replacements run in that order on the same string, so text
                // inserted by an earlier replacement is also seen by the later ones.
                temp = temp.Substring(0, (temp.Length - 1));
                temp = temp.Replace("S", I4Framework.Func.GetResource("AccountType.S", "Stock").ToString());//以字典轉換
                temp = temp.Replace("F", I4Framework.Func.GetResource("AccountType.F", "Future").ToString());//以字典轉換
                temp = temp.Replace("O", I4Framework.Func.GetResource("AccountType.O", "Option").ToString());//以字典轉換
            }
            // Accounts with either prefix are shown whole. The single | evaluates both StartsWith
            // calls, with the same result as ||.
            if(_Account.StartsWith("1998_") | _Account.StartsWith("1999_"))
            {
                _AccountDisplay = _Account + " (" + _AccountName + ") (" + temp + ")";
            }
            else
            {
                // Otherwise only the segment after the first '-' is shown. For example,
                // "ABC-12345" with name "N" and type "SF" gives "12345 (N) (S/F)" before the
                // resource texts replace the letters. With more dashes, "A-B-C" shows only "B";
                // with no dash the whole account is shown.
                string[] sArray1 = _Account.Split('-');
                if (sArray1.Length > 1)
                {
                    _AccountDisplay = sArray1[1] + " (" + _AccountName + ") (" + temp + ")";
                }
                else
                {
                    _AccountDisplay = _Account + " (" + _AccountName + ") (" + temp + ")";
                }
            }
            
        }

        /// <summary>
        /// convertDigitlen reads Symbol on every call to format prices, but this setter raises no
        /// notification. The average price strings therefore show a new symbol's formatting only
        /// when a price setter notifies them or the view reads them again.
        /// </summary>
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value)
                {
                    return;
                }
                _Symbol = value;
            }
        }


        /// <summary>
        /// Notifies its own name; no SumQtyString exists.
        /// </summary>
        public int SumQty
        {
            get { return _SumQty; }
            set
            {
                if (_SumQty == value)
                {
                    return;
                }
                _SumQty = value;
                Notify("SumQty");
            }

        }

        public int TodayBuyQty
        {
            get { return _TodayBuyQty; }
            set
            {
                if (_TodayBuyQty == value)
                {
                    return;
                }
                _TodayBuyQty = value;
                Notify("TodayBuyQty");
            }
        }

        public int TodaySellQty
        {
            get { return _TodaySellQty; }
            set
            {
                if (_TodaySellQty == value)
                {
                    return;
                }
                _TodaySellQty = value;
                Notify("TodaySellQty");
            }
        }

        /// <summary>
        /// Notifies SumAvgPriceString, not SumAvgPrice, so a binding to the numeric property itself
        /// is not refreshed by this setter.
        /// </summary>
        public decimal SumAvgPrice
        {
            get { return _SumAvgPrice; }
            set
            {
                if (_SumAvgPrice == value)
                {
                    return;
                } 
                _SumAvgPrice = value;
                Notify("SumAvgPriceString");
            }
        }

        /// <summary>
        /// Raises only ShortQtyString; the background and foreground colour codes are left
        /// unchanged by quantity changes.
        /// </summary>
        public int ShortQty
        {
            get { return _ShortQty; }
            set
            {
                if (_ShortQty == value)
                {
                    return;
                }
                _ShortQty = value;
                // The text is produced by the ShortQtyString getter, which reads the field just
                // stored.
                Notify("ShortQtyString");
            }

        }

        public int LongQty
        {
            get { return _LongQty; }
            set
            {
                if (_LongQty == value)
                {
                    return;
                }
                _LongQty = value;
                Notify("LongQtyString");
            }
        }

        public decimal ShortAvgPrice
        {
            get { return _ShortAvgPrice; }
            set
            {
                if (_ShortAvgPrice == value)
                {
                    return;
                }
                _ShortAvgPrice = value;
                // The formatted price comes from convertDigitlen, so the shown text depends on the
                // Symbol current at read time.
                Notify("ShortAvgPriceString");
            }

        }

        public decimal LongAvgPrice
        {
            get { return _LongAvgPrice; }
            set
            {
                if (_LongAvgPrice == value)
                {
                    return;
                }
                _LongAvgPrice = value;
                Notify("LongAvgPriceString");
            }
        }

        public string TryExcessEquity
        {
            get { return _TryExcessEquity; }
            set
            {
                if (_TryExcessEquity == value)
                {
                    return;
                }
                _TryExcessEquity = value;
                Notify("TryExcessEquity");
            }
        }
        public string TodayProfitString
        {
            get { return todayProfitString; }
            set
            {
                if (todayProfitString == value)
                {
                    return;
                }
                todayProfitString = value;
                Notify("TodayProfitString");
            }
        }
        /// <summary>
        /// Assigning this also sets ColorTodayProfitForeground and TodayProfitString, so callers
        /// need not set either one. Assigning the no-value marker stores its N0 text, not "-", in
        /// TodayProfitString.
        /// </summary>
        public decimal TodayProfit
        {
            get { return _TodayProfit; }
            set
            {
                if (_TodayProfit == value)
                {
                    return;
                }
                _TodayProfit = value;
                // N0 rounds to whole units with group separators; 1234.6 becomes "1,235" in a
                // culture that groups with ','.
                string tempstr = _TodayProfit.ToString("N0");
                decimal temp;
                // The colour follows the parsed, rounded text, not the raw value: 1234.6 gives
                // 1235 and code 80, while 0.3 shows "0" and gets 82. A failed parse leaves temp at
                // 0, which also maps to 82.
                decimal.TryParse(tempstr, out temp);
                if (temp == long.MinValue)
                {
                    ColorTodayProfitForeground = 82;
                }
                //負數
                else if (temp < 0)
                {
                    ColorTodayProfitForeground = 81;
                }
                //正數
                else if (temp > 0)
                {
                    ColorTodayProfitForeground = 80;
                }
                else if (temp == 0)
                {
                    ColorTodayProfitForeground = 82;
                }
                TodayProfitString = tempstr;
            }

        }

        /// <summary>
        /// Only the text notification is raised; ColorOTEForeground is set by FloatProfitByDate,
        /// not by this setter.
        /// </summary>
        public decimal FloatProfitByTrade
        {
            get { return _FloatProfitByTrade; }
            set
            {
                if (_FloatProfitByTrade == value)
                {
                    return;
                }
                _FloatProfitByTrade = value;
                Notify("FloatProfitByTradeString");
            }

        }

        /// <summary>
        /// Sets ColorOTEForeground from the sign of the raw value before notifying the text: 81 for
        /// negative, 80 for positive, 82 for zero or the no-value marker. No rounding is applied,
        /// so 0.3 gets 80 even though its N0 text reads "0".
        /// </summary>
        public decimal FloatProfitByDate
        {
            get { return _FloatProfitByDate; }
            set
            {
                if (_FloatProfitByDate == value)
                {
                    return;
                }
                _FloatProfitByDate = value;
                if (_FloatProfitByDate == long.MinValue)
                {
                    ColorOTEForeground = 82;
                }
                //負數
                else if (_FloatProfitByDate < 0)
                {
                    ColorOTEForeground = 81;
                }
                //正數
                else if (_FloatProfitByDate > 0)
                {
                    ColorOTEForeground = 80;
                }
                else if (_FloatProfitByDate == 0)
                {
                    ColorOTEForeground = 82;
                }
                Notify("FloatProfitByDateString");
            }
        }

        public decimal LongFloatProfitByTrade
        {
            get { return _LongFloatProfitByTrade; }
            set
            {
                if (_LongFloatProfitByTrade == value)
                {
                    return;
                }
                _LongFloatProfitByTrade = value;
                Notify("LongFloatProfitByTradeString");
            }

        }

        public decimal ShortFloatProfitByTrade
        {
            get { return _ShortFloatProfitByTrade; }
            set
            {
                if (_ShortFloatProfitByTrade == value)
                {
                    return;
                }
                _ShortFloatProfitByTrade = value;
                Notify("ShortFloatProfitByTradeString");
            }

        }

        public decimal LongFloatProfitByDate
        {
            get { return _LongFloatProfitByDate; }
            set
            {
                if (_LongFloatProfitByDate == value)
                {
                    return;
                }
                _LongFloatProfitByDate = value;
                Notify("LongFloatProfitByDateString");
            }

        }

        public decimal ShortFloatProfitByDate
        {
            get { return _ShortFloatProfitByDate; }
            set
            {
                if (_ShortFloatProfitByDate == value)
                {
                    return;
                }
                _ShortFloatProfitByDate = value;
                Notify("ShortFloatProfitByDateString");
            }

        }

        /// <summary>
        /// Has no access modifier, so it is private to this class; its setter raises no
        /// notification.
        /// </summary>
        decimal Margin
        {
            get { return _Margin; }
            set
            {
                if (_Margin == value)
                {
                    return;
                }
                _Margin = value;
            }
        }

        /// <summary>
        /// Uses convertString mode 1 ("N", with the culture's default decimal places). The setter
        /// ignores any assignment.
        /// </summary>
        string MarginString
        {
            get { return convertString(_Margin, 1); }
            set
            {
                ;
            }
        }

        /// <summary>
        /// Plain int text with no grouping, so zero shows as "0". Assignments are discarded.
        /// </summary>
        public string ShortQtyString
        {
            get { return _ShortQty.ToString(); }
            set
            {
                ;
            }
        }

        public string LongQtyString
        {
            get { return _LongQty.ToString(); }
            set
            {
                ;
            }
        }

        /// <summary>
        /// Recomputed through convertDigitlen on every read; ShortAvgPrice raises this name when it
        /// changes.
        /// </summary>
        public string ShortAvgPriceString
        {
            get { return convertDigitlen(_ShortAvgPrice); }
            set
            {
                ;
            }
        }

        public string LongAvgPriceString
        {
            get { return convertDigitlen(_LongAvgPrice); }
            set
            {
                ;
            }
        }

        /// <summary>
        /// Mode 2 gives N0 text, or "-" while _FloatProfit holds the no-value marker.
        /// </summary>
        public string FloatProfitString
        {
            get { return convertString(_FloatProfit, 2); }
            set
            {
                ;
            }
        }

        public string SumAvgPriceString
        {
            get { return convertDigitlen(_SumAvgPrice); }
            set
            {
                ;
            }
        }

        /// <summary>
        /// The by-trade and by-date totals go through convertString2; the long and short breakdowns
        /// below use convertString, with the same output for mode 2.
        /// </summary>
        public string FloatProfitByTradeString
        {
            get { return convertString2(_FloatProfitByTrade, 2); }
            set
            {
                ;
            }
        }

        public string FloatProfitByDateString
        {
            get { return convertString2(_FloatProfitByDate, 2); }
            set
            {
                ;
            }
        }

        /// <summary>
        /// The setters of all these string properties ignore assignments; each value is derived
        /// from its numeric field when read.
        /// </summary>
        public string LongFloatProfitByTradeString
        {
            get { return convertString(_LongFloatProfitByTrade, 2); }
            set
            {
                ;
            }
        }

        public string ShortFloatProfitByTradeString
        {
            get { return convertString(_ShortFloatProfitByTrade, 2); }
            set
            {
                ;
            }
        }

        public string LongFloatProfitByDateString
        {
            get { return convertString(_LongFloatProfitByDate, 2); }
            set
            {
                ;
            }
        }

        public string ShortFloatProfitByDateString
        {
            get { return convertString(_ShortFloatProfitByDate, 2); }
            set
            {
                ;
            }

        }

        /// <summary>
        /// Set only by the FloatProfitByDate setter in this class.
        /// </summary>
        public int ColorOTEForeground
        {
            get { return _ColorOTEForeground; }
            set
            {
                if (_ColorOTEForeground == value)
                {
                    return;
                }
                _ColorOTEForeground = value;
                Notify("ColorOTEForeground");
            }
        }
        /// <summary>
        /// Set only by the TodayProfit setter, from the rounded value it displays.
        /// </summary>
        public int ColorTodayProfitForeground
        {
            get { return _ColorTodayProfitForeground; }
            set
            {
                if (_ColorTodayProfitForeground == value)
                {
                    return;
                }
                _ColorTodayProfitForeground = value;
                Notify("ColorTodayProfitForeground");
            }
        }

        public int ColorBackground
        {
            get { return _ColorBackground; }
            set
            {
                if (_ColorBackground == value)
                {
                    return;
                }
                _ColorBackground = value;
                Notify("ColorBackground");
            }
        }

        public int ColorForeground
        {
            get { return _ColorForeground; }
            set
            {
                if (_ColorForeground == value)
                {
                    return;
                }
                _ColorForeground = value;
                Notify("ColorForeground");
            }
        }

        /// <summary>
        /// Picks a background/foreground code pair from which quantity text reads "-": 1/6 when
        /// only the long side does, 3/6 when only the short side does, and 6/4 when both or neither
        /// do.
        /// </summary>
        void checkqty()
        {
            //無多空
            if (LongQtyString == "-" && ShortQtyString == "-")
            {
                ColorBackground = 6;
                ColorForeground = 4;
            }
            //無多
            else if (LongQtyString == "-")
            {
                ColorBackground = 1;
                ColorForeground = 6;
            }
            //無空
            else if (ShortQtyString == "-")
            {
                ColorBackground = 3;
                ColorForeground = 6;
            }
            else
            {
                ColorBackground = 6;
                ColorForeground = 4;
            }
        }

        /// <summary>
        /// Returns "-" for the no-value marker and the plain decimal text when Symbol is empty.
        /// Otherwise it converts the number to the TCore integer price for Symbol and back to
        /// display text, using a digit count derived from the instrument's tick size.
        /// </summary>
        string convertDigitlen(decimal num)
        {
            var tempstr = "";
            
            if (num == long.MinValue)
            {
                return "-";
            }
            if (Symbol == "")
            {
                return num.ToString();
            }
            //以TAIFEX轉TCore格式
            Int64 price = Util.ConvertToTrade(Symbol, num.ToString());
            //取商品tick size
            Util.InstrumentInfo instrumentInfo = Util.GetInstrumentInfo(Symbol);
            // -1 marks a count that was never computed; the +1 below turns it into 0.
            int tickfmt = -1;
            decimal digitlen;
            //計算小數位數
            if (decimal.TryParse(instrumentInfo.TickSize, out digitlen))
            {
                try
                {
                    // Counts the characters after '.' in the decimal's text. Decimal keeps
                    // trailing zeros, so tick size "0.25" gives 2, "0.50" also gives 2 and "5"
                    // gives 0. The text uses the current culture, so with ',' as the decimal
                    // separator no '.' is found and the count is 0.
                    var tempstrnumber = digitlen.ToString();
                    if (tempstrnumber.IndexOf('.') > 0)
                    {
                        tickfmt = tempstrnumber.Length - tempstrnumber.IndexOf('.') - 1;
                    }
                    else
                    {
                        tickfmt = 0;
                    }
                }
                catch (Exception ex)
                {
                    // After a logged exception tickfmt stays -1, so 0 is passed below.
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Fail, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }

                // Passes one more than the counted digits, for example 3 for tick size 0.25. A
                // long.MinValue result from ConvertToTrade yields an empty string rather than "-".
                tempstr = (price == long.MinValue) ? "" : Util.ConvertToDisplay2(Symbol, price, true, tickfmt+1);
            }
            //BTC商品沒有Tick Size會卡住
            else
            {
                // A tick size that does not parse as a decimal falls back to ConvertToDisplay,
                // which takes no digit count.
                tempstr = (price == long.MinValue) ? "" : Util.ConvertToDisplay(Symbol, price);
            }
            //以TCore轉Display格式
            return tempstr;
        }

        /// <summary>
        /// Mode 1 uses "N" (grouped, with the culture's default decimal places), mode 2 uses "N0"
        /// (grouped and rounded to whole units), and any other mode uses plain ToString. For
        /// example, 1234.56 gives "1,234.56", "1,235" and "1234.56".
        /// </summary>
        string convertString(decimal num, int temp = 1)
        {
            if (num == long.MinValue)
            {
                return "-";
            }
            if (temp == 1)
            {
                return num.ToString("N");
            }
            else if (temp == 2)
            {
                return num.ToString("N0");
            }
            else
            {
                return num.ToString();
            }
        }

        /// <summary>
        /// Same no-value handling and mode mapping as convertString; only the FloatProfitByTrade
        /// and FloatProfitByDate strings call it.
        /// </summary>
        string convertString2(decimal num, int temp = 1)
        {
            if (num == long.MinValue)
            {
                return "-";
            }
            if (temp == 1)
            {
                return num.ToString("N");
            }
            else if (temp == 2)
            {
                return num.ToString("N0");
            }
            else
            {
                return num.ToString();
            }
        }

        #region 來自HO

        /// <summary>
        /// The identity setters in this region store the value without raising PropertyChanged and
        /// do not rebuild AccountDisplay.
        /// </summary>
        public string Account
        {
            get { return _Account; }
            set
            {
                if (_Account == value)
                {
                    return;
                }
                _Account = value;
            }
        }

        public string AccountName
        {
            get { return _AccountName; }
            set
            {
                if (_AccountName == value)
                {
                    return;
                }
                _AccountName = value;
            }
        }

        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                if (_BrokerID == value)
                {
                    return;
                }
                _BrokerID = value;
            }
        }

        public string AccountDisplay
        {
            get { return _AccountDisplay; }
            set
            {
                if (_AccountDisplay == value)
                {
                    return;
                }
                _AccountDisplay = value;
            }
        }

        public string BrokerName
        {
            get { return _BrokerName; }
            set
            {
                if (_BrokerName == value)
                {
                    return;
                }
                _BrokerName = value;
            }

        }

        public string AccountType
        {
            get { return _AccountType; }
            set
            {
                if (_AccountType == value)
                {
                    return;
                }
                _AccountType = value;
            }
        }

        public string OrderExchange
        {
            get { return _OrderExchange; }
            set
            {
                if (_OrderExchange == value)
                {
                    return;
                }
                _OrderExchange = value;
            }
        }
        #endregion

        #region Option Greek

        /// <summary>
        /// The Greek texts are stored as given; the long counterparts below are what drive the
        /// colour codes.
        /// </summary>
        public string Delta
        {
            get { return _Delta; }
            set
            {
                if (_Delta == value)
                {
                    return;
                }
                _Delta = value;
                Notify("Delta");
            }
        }

        public string Gamma
        {
            get { return _Gamma; }
            set
            {
                if (_Gamma == value)
                {
                    return;
                }
                _Gamma = value;
                Notify("Gamma");
            }
        }

        public string Theta
        {
            get { return _Theta; }
            set
            {
                if (_Theta == value)
                {
                    return;
                }
                _Theta = value;
                Notify("Theta");
            }
        }

        public string Vega
        {
            get { return _Vega; }
            set
            {
                if (_Vega == value)
                {
                    return;
                }
                _Vega = value;
                Notify("Vega");
            }
        }

        // long
        public long lDelta
        {
            get { return _lDelta; }
            set
            {
                if (_lDelta == value)
                {
                    return;
                }
                _lDelta = value;
                Notify("lDelta");
                // ColorDelta is computed from this field, so it is notified together with it.
                Notify("ColorDelta");
            }
        }

        public long lGamma
        {
            get { return _lGamma; }
            set
            {
                if (_lGamma == value)
                {
                    return;
                }
                _lGamma = value;
                Notify("lGamma");
                Notify("ColorGamma");
            }
        }

        public long lTheta
        {
            get { return _lTheta; }
            set
            {
                if (_lTheta == value)
                {
                    return;
                }
                _lTheta = value;
                Notify("lTheta");
                Notify("ColorTheta");
            }
        }

        public long lVega
        {
            get { return _lVega; }
            set
            {
                if (_lVega == value)
                {
                    return;
                }
                _lVega = value;
                Notify("lVega");
                Notify("ColorVega");
            }
        }
        #region 顏色

        // Color
        public int ColorDelta
        {
            get
            {
                // Returns 0 for zero or the no-value marker, 2 for negative and 1 for positive;
                // for example, -5 gives 2. The <= 0 branch only ever sees negatives because zero
                // is caught first.
                if (lDelta == 0 || lDelta == long.MinValue)
                    return 0;
                else if (lDelta <= 0)
                    return 2;
                else
                    return 1;
            }
            set
            {
                ;
            }
        }

        public int ColorGamma
        {
            get
            {
                // Same mapping as ColorDelta, applied to lGamma.
                if (lGamma == 0 || lGamma == long.MinValue)
                    return 0;
                else if (lGamma <= 0)
                    return 2;
                else
                    return 1;
            }
            set
            {
                ;
            }
        }

        public int ColorTheta
        {
            get
            {
                // Same mapping as ColorDelta, applied to lTheta.
                if (lTheta == 0 || lTheta == long.MinValue)
                    return 0;
                else if (lTheta <= 0)
                    return 2;
                else
                    return 1;
            }
            set
            {
                ;
            }
        }

        public int ColorVega
        {
            get
            {
                // Same mapping as ColorDelta, applied to lVega.
                if (lVega == 0 || lVega == long.MinValue)
                    return 0;
                else if (lVega <= 0)
                    return 2;
                else
                    return 1;
            }
            set
            {
                ;
            }
        }
        #endregion
        #endregion


    }
#pragma warning restore CS0108
}
