/*
 * Holds one symbol's quote summary for binding: prices as display text and as long values, bid and
 * ask, volumes, delta and implied volatility. Text and long fields are set independently, and
 * long.MinValue marks a long field with no value. Each long price setter raises its own name plus
 * a colour property. The colour getters compute a code in GetColorType by comparing the price with
 * the upper and lower limits and the reference price. Setting Symbol also derives Underlying
 * through Util.GetUnderlying, and ClearData resets the quote to empty.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TCoreAPI;

namespace FlashOrderBox.DataModels

{
    public class QuoteSummaryDataViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify([CallerMemberName] string propName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// clear data
        /// </summary>
        public void ClearData()
        {
            // Goes through the setters, so each changed field raises PropertyChanged. Setting
            // Symbol to "" skips the Underlying lookup, which is why Underlying is cleared
            // explicitly next.
            Symbol = "";
            Underlying = "";


            Delta = "";

            Last = "";
            UnderlyingLast = "";
            Spread = "";
            Change = "";
            Open = "";
            High = "";
            Low = "";
            PreClose = "";

            TradeVolume = "";

            lUnderlyingLast = long.MinValue;
            lLast = long.MinValue;
            lOpen = long.MinValue;
            lHigh = long.MinValue;
            lLow = long.MinValue;
            // The limits are cleared after the prices. Each limit setter renotifies all five price
            // colours, which then read 0 because the prices already hold the no-value marker.
            lUpper = long.MinValue;
            lLower = long.MinValue;
            lReference = long.MinValue;
            lDelta = long.MinValue;
            Bid = "";
            Ask = "";
            lBid = long.MinValue;
            lAsk = long.MinValue;
            BidVolume = 0;
            AskVolume = 0;

        }
        private string _Symbol = "";
        private string _Underlying = "";

        private string _Delta = "";
        private long _lDelta = long.MinValue;

        private string _UnderlyingLast = "";
        private string _Last = "";
        /// <summary>
        /// The long fields start at long.MinValue, which GetColorType maps to colour 0.
        /// </summary>
        private long _lUnderlyingLast = long.MinValue;
        private long _lLast = long.MinValue;
        private string _Spread = "";
        private string _Change = "";
        private string _Open = "";
        private string _High = "";
        private string _Low = "";
        private long _lOpen = long.MinValue;
        private long _lHigh = long.MinValue;
        private long _lLow = long.MinValue;
        private long _lUpper = long.MinValue;
        private long _lLower = long.MinValue;
        private long _lReference = long.MinValue;
        private string _PreClose = "";
        private string _TradeVolume = "";
        private string _Bid = "";
        private string _Ask = "";
        private long _lBid = long.MinValue;
        private long _lAsk = long.MinValue;
        private int _BidVolume = 0;
        private int _AskVolume = 0;
        private string _IV = "";
        private string _IVChange = "";

        /// <summary>
        /// Assigns the field directly, so no notification is raised and Underlying stays empty.
        /// Underlying is only derived once Symbol is set through the property to a different,
        /// non-empty value.
        /// </summary>
        public QuoteSummaryDataViewModel(string symbol)
        {
             _Symbol= symbol;
        }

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
                Notify("Symbol");
                // Underlying is refreshed only for a non-empty symbol; clearing Symbol leaves the
                // previous Underlying in place.
                if (!string.IsNullOrEmpty(_Symbol))
                {
                    Underlying = Util.GetUnderlying(_Symbol);
                }
            }
        }

        public string Underlying
        {
            get { return _Underlying; }
            set
            {
                if (_Underlying == value)
                {
                    return;
                }
                _Underlying = value;
                Notify("Underlying");
            }
        }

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
                // ColorDelta reads this field, so it is renotified with it.
                Notify("ColorDelta");
            }
        }

        public string Last
        {
            get { return _Last; }
            set
            {
                if (_Last == value)
                {
                    return;
                }
                _Last = value;
                Notify("Last");
            }
        }

        public long lLast
        {
            get { return _lLast; }
            set
            {
                if (_lLast == value)
                {
                    return;
                }
                _lLast = value;
                Notify("lLast");
                // ColorLast is computed from this price, so it is renotified with it.
                Notify("ColorLast");
            }
        }

        public string Bid
        {
            get { return _Bid; }
            set
            {
                if (_Bid == value)
                {
                    return;
                }
                _Bid = value;
                Notify("Bid");
            }
        }
        public string Ask
        {
            get { return _Ask; }
            set
            {
                if (_Ask == value)
                {
                    return;
                }
                _Ask = value;
                Notify("Ask");
            }
        }
        public long lBid
        {
            get { return _lBid; }
            set
            {
                if (_lBid == value)
                {
                    return;
                }
                _lBid = value;
                // The long bid and ask have no colour property, so only their own names are
                // raised.
                Notify("lBid");
            }
        }
        public long lAsk
        {
            get { return _lAsk; }
            set
            {
                if (_lAsk == value)
                {
                    return;
                }
                _lAsk = value;
                Notify("lAsk");
            }
        }

        public int BidVolume

        {
            get { return _BidVolume; }
            set
            {
                if (_BidVolume == value)
                {
                    return;
                }
                _BidVolume = value;
                Notify("BidVolume");
            }
        }
        public int AskVolume
        {
            get { return _AskVolume; }
            set
            {
                if (_AskVolume == value)
                {
                    return;
                }
                _AskVolume = value;
                Notify("AskVolume");
            }
        }

        public string UnderlyingLast
        {
            get { return _UnderlyingLast; }
            set
            {
                if (_UnderlyingLast == value)
                {
                    return;
                }
                _UnderlyingLast = value;
                Notify("UnderlyingLast");
            }
        }

        public long lUnderlyingLast
        {
            get { return _lUnderlyingLast; }
            set
            {
                if (_lUnderlyingLast == value)
                {
                    return;
                }
                _lUnderlyingLast = value;
                Notify("lUnderlyingLast");
                Notify("ColorUnderlyingLast");
            }
        }

        public string Spread
        {
            get { return _Spread; }
            set
            {
                if (_Spread == value)
                {
                    return;
                }
                _Spread = value;
                Notify("Spread");
            }
        }

        public string Change
        {
            get { return _Change; }
            set
            {
                if (_Change == value)
                {
                    return;
                }
                _Change = value;
                Notify("Change");
            }
        }

        public string Open
        {
            get { return _Open; }
            set
            {
                if (_Open == value)
                {
                    return;
                }
                _Open = value;
                Notify("Open");
            }
        }

        public long lOpen
        {
            get { return _lOpen; }
            set
            {
                if (_lOpen == value)
                {
                    return;
                }
                _lOpen = value;
                Notify("lOpen");
                Notify("ColorOpen");
            }
        }

        public string High
        {
            get { return _High; }
            set
            {
                if (_High == value)
                {
                    return;
                }
                _High = value;
                Notify("High");
            }
        }

        public long lHigh
        {
            get { return _lHigh; }
            set
            {
                if (_lHigh == value)
                {
                    return;
                }
                _lHigh = value;
                Notify("lHigh");
                Notify("ColorHigh");
            }
        }

        public string Low
        {
            get { return _Low; }
            set
            {
                if (_Low == value)
                {
                    return;
                }
                _Low = value;
                Notify("Low");
            }
        }

        public long lLow
        {
            get { return _lLow; }
            set
            {
                if (_lLow == value)
                {
                    return;
                }
                _lLow = value;
                Notify("lLow");
                Notify("ColorLow");
            }
        }

        public string PreClose
        {
            get { return _PreClose; }
            set
            {
                if (_PreClose == value)
                {
                    return;
                }
                _PreClose = value;
                Notify("PreClose");
            }
        }

        /// <summary>
        /// GetColorType compares every price with this value, but this setter raises only its own
        /// name. Colour bindings reflect a new reference when a price or limit setter next notifies
        /// them.
        /// </summary>
        public long lReference
        {
            get { return _lReference; }
            set
            {
                if (_lReference == value)
                {
                    return;
                }
                _lReference = value;
                Notify("lReference");
            }
        }

        public string TradeVolume
        {
            get { return _TradeVolume; }
            set
            {
                if (_TradeVolume == value)
                {
                    return;
                }
                _TradeVolume = value;
                Notify("TradeVolume");
            }
        }

        /// <summary>
        /// Every price colour depends on the limits through GetColorType, so all five are
        /// renotified whenever the upper limit changes.
        /// </summary>
        public long lUpper
        {
            get { return _lUpper; }
            set
            {
                if (_lUpper == value)
                {
                    return;
                }
                _lUpper = value;
                Notify("lUpper");
                //連動顏色
                Notify("ColorUnderlyingLast");
                Notify("ColorLast");
                Notify("ColorOpen");
                Notify("ColorHigh");
                Notify("ColorLow");
            }
        }

        public long lLower
        {
            get { return _lLower; }
            set
            {
                if (_lLower == value)
                {
                    return;
                }
                // Same renotification as lUpper, since the lower limit also feeds every price
                // colour.
                _lLower = value;
                Notify("lLower");
                //連動顏色
                Notify("ColorUnderlyingLast");
                Notify("ColorLast");
                Notify("ColorOpen");
                Notify("ColorHigh");
                Notify("ColorLow");
            }
        }

        public string IV
        {
            get { return _IV; }
            set
            {
                if (_IV == value)
                {
                    return;
                }
                _IV = value;
                Notify("IV");
            }
        }

        public string IVChange
        {
            get { return _IVChange; }
            set
            {
                if (_IVChange == value)
                {
                    return;
                }
                _IVChange = value;
                Notify("IVChange");
                Notify("ColorIVChange");
            }

        }


        // Color 0 Empty 1 紅 2 綠 3 漲停 4 跌停

        public int ColorUnderlyingLast
        {
            // The colour setters ignore assignments; each getter recomputes the code from the
            // current long values.
            get { return GetColorType(lUnderlyingLast); }
            set
            {
                ;
            }
        }
        public int ColorLast
        {
            get { return GetColorType(lLast); }
            set
            {
                ;
            }
        }

        public int ColorOpen
        {
            get { return GetColorType(lOpen); }
            set
            {
                ;
            }
        }

        public int ColorHigh
        {
            get { return GetColorType(lHigh); }
            set
            {
                ;
            }
        }

        public int ColorLow
        {
            get { return GetColorType(lLow); }
            set
            {
                ;
            }
        }

        public int ColorDelta
        {
            get
            {
                // Returns 0 for zero or the no-value marker, 2 for negative and 1 for positive, so
                // -3 gives 2.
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

        public int ColorIVChange
        {
            get
            {
                // Parses the IVChange text with the current culture. Empty or unparseable text
                // gives 0; otherwise a positive value gives 1, a negative one 2 and zero 0, so
                // "-1.5" gives 2.
                if (string.IsNullOrEmpty(IVChange))
                    return 0;
                decimal iv;
                if (decimal.TryParse(IVChange, out iv))
                {
                    if (iv == 0)
                        return 0;
                    if (iv > 0)
                        return 1;
                    if (iv < 0)
                        return 2;
                    return 0;

                }
                else
                    return 0;

            }
            set
            {
                ;
            }
        }
        /// <summary>
        /// Checks run in order. No value or 0 gives 0. A price at or above a set upper limit gives
        /// 3, and one at or below a set lower limit gives 4. Against a set reference, equal gives
        /// 0, above gives 1 and below gives 2; with no usable reference the result is 0. A limit or
        /// reference counts as set when it is neither long.MinValue nor 0.
        /// </summary>
        private int GetColorType(long value)
        {
            if (value == long.MinValue)
            {
                return 0;
            }
            //尚未有報價
            else if (value == 0)
            {
                return 0;
            }
            //等於漲停
            else if (value >= lUpper && lUpper != long.MinValue && lUpper!=0)
            {
                // The limit tests come before the reference tests, so a price at the upper limit
                // gets 3 even though it is also above the reference. With upper 110, lower 90 and
                // reference 100: 110 gives 3, 88 gives 4, 100 gives 0, 105 gives 1 and 95 gives 2.
                return 3;
            }
            else if (value <= lLower && lLower != long.MinValue && lLower != 0)
            {
                return 4;
            }
            //平盤價
            else if (value == lReference && lReference != long.MinValue && lReference != 0)
            {
                return 0;
            }
            //大於平盤價
            else if (value > lReference && lReference != long.MinValue && lReference != 0)
            {
                return 1;
            }
            //小於平盤價
            else if (value < lReference && lReference != long.MinValue && lReference != 0)
            {
                return 2;
            }
            else
                return 0;
        }
        

    }
}
