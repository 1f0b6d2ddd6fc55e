/*
 * Defines two change-notifying holders for trading figures: MarginData for an account's broker and
 * excess equity, and PositionShow for one symbol's position, prices and profit. Each setter
 * ignores an assignment equal to the stored value, and only some setters also raise
 * PropertyChanged. Setters that feed computed display properties (QtyString, TextColor, PLString,
 * Color_PL, ChangeString, Color_Change) raise those names too. The computed properties are worked
 * out on every read from Qty, Side, PL, Change and Symbol, and their empty setters accept and
 * discard any assigned value. Positive and negative values take the OM_FG_Up and OM_FG_Down
 * resource brushes, and zero shows black.
 */
using System;
using System.Windows.Media;
using I4Framework;
using TCoreAPI;

namespace FlashOrderBox.DataModels
{
    /// <summary>
    /// Each setter stores only a changed value; no setter in this class calls Notify, so a bound
    /// view picks up new values only when it reads them again.
    /// </summary>
    public class MarginData : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name when at least one handler is attached, and
        /// does nothing when none is.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        string _Account = "";
        public string Account
        {
            get { return _Account; }
            set
            {
                if (_Account == value) return;
                _Account = value;
            }
        }
        string _BrokerID = "";
        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                if (_BrokerID == value) return;
                _BrokerID = value;
            }
        }
        decimal _TryExcessEquity;

        public decimal TryExcessEquity
        {
            get { return _TryExcessEquity; }
            set
            {
                if (_TryExcessEquity == value) return;
                _TryExcessEquity = value;
            }
        }

    }
    /// <summary>
    /// Position figures for one account and symbol; the properties near the end, from Side onward,
    /// are the ones that notify bindings and drive the formatted text and colors.
    /// </summary>
    public class PositionShow : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// From here through Account, setters store a changed value without calling Notify.
        /// </summary>
        decimal _TodayProfit;

        public decimal TodayProfit
        {
            get { return _TodayProfit; }
            set
            {
                if (_TodayProfit == value) return;
                _TodayProfit = value;
            }
        }

        decimal _FloatProfitByTrade;

        public decimal FloatProfitByTrade
        {
            get { return _FloatProfitByTrade; }
            set
            {
                if (_FloatProfitByTrade == value) return;
                _FloatProfitByTrade = value;
            }
        }

        decimal _FloatProfitByDate;

        public decimal FloatProfitByDate
        {
            get { return _FloatProfitByDate; }
            set
            {
                if (_FloatProfitByDate == value) return;
                _FloatProfitByDate = value;
            }
        }


        decimal _LongFloatProfitByTrade;
        public decimal LongFloatProfitByTrade
        {
            get { return _LongFloatProfitByTrade; }
            set
            {
                if (_LongFloatProfitByTrade == value) return;
                _LongFloatProfitByTrade = value;
            }
        }
        decimal _ShortFloatProfitByTrade;
        public decimal ShortFloatProfitByTrade
        {
            get { return _ShortFloatProfitByTrade; }
            set
            {
                if (_ShortFloatProfitByTrade == value) return;
                _ShortFloatProfitByTrade = value;
            }
        }
        decimal _LongFloatProfitByDate;
        public decimal LongFloatProfitByDate
        {
            get { return _LongFloatProfitByDate; }
            set
            {
                if (_LongFloatProfitByDate == value) return;
                _LongFloatProfitByDate = value;
            }
        }
        decimal _ShortFloatProfitByDate;
        public decimal ShortFloatProfitByDate
        {
            get { return _ShortFloatProfitByDate; }
            set
            {
                if (_ShortFloatProfitByDate == value) return;
                _ShortFloatProfitByDate = value;
            }
        }
        decimal _ShortQty;
        public decimal ShortQty
        {
            get { return _ShortQty; }
            set
            {
                if (_ShortQty == value) return;
                _ShortQty = value;
            }
        }
        decimal _LongQty;
        public decimal LongQty
        {
            get { return _LongQty; }
            set
            {
                if (_LongQty == value) return;
                _LongQty = value;
            }
        }
        decimal _ShortAvgPrice;
        public decimal ShortAvgPrice
        {
            get { return _ShortAvgPrice; }
            set
            {
                if (_ShortAvgPrice == value) return;
                _ShortAvgPrice = value;
            }
        }
        decimal _LongAvgPrice;
        public decimal LongAvgPrice
        {
            get { return _LongAvgPrice; }
            set
            {
                if (_LongAvgPrice == value) return;
                _LongAvgPrice = value;
            }
        }

        string _Account = "";
        public string Account
        {
            get { return _Account; }
            set
            {
                if (_Account == value) return;
                _Account = value;
            }
        }



        /// <summary>
        /// ChangeString passes Symbol to Util.ConvertToDisplay, but assigning Symbol does not
        /// notify ChangeString, so the text refreshes only when Change itself changes.
        /// </summary>
        string _Symbol = "";
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value) return;
                _Symbol = value;
            }
        }

        /// <summary>
        /// Defaults to 1, which QtyString and TextColor treat as the plus side; any other value is
        /// shown as the minus side. The setter notifies QtyString and TextColor, but not Side.
        /// </summary>
        int _Side = 1;
        public int Side
        {
            get { return _Side; }
            set
            {
                if (_Side == value) return;
                _Side = value;
                Notify("QtyString");
                Notify("TextColor");
            }
        }

        /// <summary>
        /// Returns -1 when Qty is 0, 3 when Side is 1, and 1 otherwise; for example, Qty 5 with
        /// Side 2 gives 1. The Qty and Side setters raise its notification.
        /// </summary>
        public int TextColor
        {
            get
            {
                if (Qty == 0) return -1;
                if (Side == 1) return 3; else return 1;
            }
            set { }
        }

        /// <summary>
        /// AvgPrice, BuyAvgPrice and SellAvgPrice each notify only their own name.
        /// </summary>
        decimal _AvgPrice;
        public decimal AvgPrice
        {
            get { return _AvgPrice; }
            set
            {
                if (_AvgPrice == value) return;

                _AvgPrice = value;
                Notify("AvgPrice");
            }
        }

        decimal _BuyAvgPrice;
        public decimal BuyAvgPrice
        {
            get { return _BuyAvgPrice; }
            set
            {
                if (_BuyAvgPrice == value) return;

                _BuyAvgPrice = value;
                Notify("BuyAvgPrice");
            }
        }

        decimal _SellAvgPrice;
        public decimal SellAvgPrice
        {
            get { return _SellAvgPrice; }
            set
            {
                if (_SellAvgPrice == value) return;
                _SellAvgPrice = value;
                Notify("SellAvgPrice");
            }
        }

        /// <summary>
        /// Qty 5 with Side 1 gives "+5" and with Side 2 gives "-5"; Qty 0 gives "0" whatever the
        /// side.
        /// </summary>
        public string QtyString
        {
            get
            {
                if (Qty == 0) return "0";
                if (Side == 1) return "+" + Qty; else return "-" + Qty;
            }
            set { }
        }


        /// <summary>
        /// Besides itself, the setter notifies QtyString and TextColor, because both are computed
        /// from Qty.
        /// </summary>
        int _Qty;
        public int Qty
        {
            get { return _Qty; }
            set
            {
                if (_Qty == value) return;
                _Qty = value;
                Notify("Qty");
                Notify("QtyString");
                Notify("TextColor");
            }
        }

        /// <summary>
        /// TradingPrice, ReferencePrice, SettlementPrice, MarketValue and Cost each notify only
        /// their own name; nothing here derives other values from them.
        /// </summary>
        decimal _TradingPrice;
        public decimal TradingPrice
        {
            get { return _TradingPrice; }
            set
            {
                if (_TradingPrice == value) return;
                _TradingPrice = value;
                Notify("TradingPrice");
            }
        }

        decimal _ReferencePrice;
        public decimal ReferencePrice
        {
            get { return _ReferencePrice; }
            set
            {
                if (_ReferencePrice == value) return;
                _ReferencePrice = value;
                Notify("ReferencePrice");
            }
        }

        decimal _SettlementPrice;
        public decimal SettlementPrice
        {
            get { return _SettlementPrice; }
            set
            {
                if (_SettlementPrice == value) return;
                _SettlementPrice = value;
                Notify("SettlementPrice");
            }
        }

        decimal _MarketValue;
        public decimal MarketValue
        {
            get { return _MarketValue; }
            set
            {
                if (_MarketValue == value) return;
                _MarketValue = value;
                Notify("MarketValue");
            }
        }
        decimal _Cost;
        public decimal Cost
        {
            get { return _Cost; }
            set
            {
                if (_Cost == value) return;
                _Cost = value;
                Notify("Cost");
            }
        }


        /// <summary>
        /// Format "N" uses the current culture's grouping and default decimal digits. Under en-US,
        /// 1234.5 gives "+1,234.50" and -3 gives "-3.00", while zero gives "+0" with no decimals
        /// because it skips formatting.
        /// </summary>
        public string PLString
        {
            get
            {
                if (PL > 0)
                    return "+" + PL.ToString("N");
                else if (PL < 0)
                    return PL.ToString("N");
                else
                    return "+0";
            }
            set { }
        }
        decimal _PL;
        /// <summary>
        /// The setter also notifies PLString and Color_PL, since both are computed from PL on each
        /// read.
        /// </summary>
        public decimal PL
        {
            get { return _PL; }
            set
            {
                if (_PL == value) return;
                _PL = value;
                Notify("PL");
                Notify("PLString");
                Notify("Color_PL");
            }
        }
        /// <summary>
        /// Positive and negative PL read brushes from resources by name; the "as" cast yields null
        /// if a resource is missing or is not a SolidColorBrush. Zero returns Brushes.Black.
        /// </summary>
        public SolidColorBrush Color_PL
        {
            get
            {
                if (PL > 0)
                    return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                else if (PL < 0)
                    return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                else
                    return Brushes.Black;
            }
            set { }
        }
        /// <summary>
        /// long.MinValue is treated as "no change value": ChangeString then returns "" and
        /// Color_Change returns black. The setter notifies both computed properties.
        /// </summary>
        long _Change;
        public long Change
        {
            get { return _Change; }
            set
            {
                if (_Change == value) return;
                _Change = value;
                Notify("Change");
                Notify("ChangeString");
                Notify("Color_Change");
            }
        }
        /// <summary>
        /// A negative Change is shown as ▼ followed by its absolute value, so -15 becomes "▼" plus
        /// ConvertToDisplay(Symbol, 15); a positive value gets ▲, and zero gives "". The
        /// long.MinValue check also keeps Math.Abs from being called on long.MinValue, which would
        /// throw OverflowException.
        /// </summary>
        public string ChangeString
        {
            get
            {
                string ReturnStr = "";
                if (Change != long.MinValue)
                {
                    if (Change < 0)
                        ReturnStr = string.Format("▼{0}", Util.ConvertToDisplay(Symbol, Math.Abs(Change)));
                    else if (Change > 0)
                        ReturnStr = string.Format("▲{0}", Util.ConvertToDisplay(Symbol, Change));
                    else
                        ReturnStr = "";
                }
                return ReturnStr;
            }
            set { }
        }
        /// <summary>
        /// Mirrors ChangeString's cases: positive uses OM_FG_Up, negative uses OM_FG_Down, and zero
        /// or long.MinValue gives black.
        /// </summary>
        public SolidColorBrush Color_Change
        {
            get
            {
                if (Change != long.MinValue)
                {
                    if (Change > 0)
                        return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                    else if (Change < 0)
                        return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                    else
                        return Brushes.Black;
                }
                else
                {
                    return Brushes.Black;
                }
            }
            set { }
        }
    }
}
