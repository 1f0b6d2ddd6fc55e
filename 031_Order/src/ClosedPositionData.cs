using System.Collections.ObjectModel;
using System.ComponentModel;
using TCoreAPI;

namespace Order
{
    /// <summary>
    /// One closed trade leg (Common.closedPositionDatas: an opening and a closing row per closed
    /// trade) or one symbol's summary of them (Common.closedPositionSummary). Money fields are in
    /// display units; prices are scaled longs as the server sends them. long.MinValue marks a
    /// field with no value, as in PositionData.
    /// </summary>
    public class ClosedPositionData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private string _Account = "";
        private string _AccountName = "";
        private string _BrokerID = "";
        private string _BrokerName = "";
        private string _Symbol = "";
        private string _Exchange = "";
        private string _OrderID = "";
        private string _OrgOrderID = "";
        private string _TransactDate = "";
        private string _Index = "";
        private string _SetPRIADJ = "";
        private int _Side;
        private int _CloseVolume;
        private int _LongLots;
        private int _ShortLots;
        private int _ColorCloseProfitByDate;
        private int _ColorCloseProfitByTrade;
        private long _OpenPrice = long.MinValue;
        private long _ClosePrice = long.MinValue;
        private long _LongAvgPrice = long.MinValue;
        private long _ShortAvgPrice = long.MinValue;
        private decimal _CloseProfitByDate = long.MinValue;
        private decimal _CloseProfitByTrade = long.MinValue;
        private decimal _Fee = long.MinValue;
        private decimal _Tax = long.MinValue;
        private decimal _TodayProfit = long.MinValue;

        /// <summary>
        /// The legs of a summary row, filled when its detail row is opened.
        /// </summary>
        public ObservableCollection<ClosedPositionData> DetailData { get; } = new ObservableCollection<ClosedPositionData>();

        public string Account { get { return _Account; } set { if (_Account == value) return; _Account = value; Notify("Account"); } }
        public string AccountName { get { return _AccountName; } set { if (_AccountName == value) return; _AccountName = value; Notify("AccountName"); } }
        public string BrokerID { get { return _BrokerID; } set { if (_BrokerID == value) return; _BrokerID = value; Notify("BrokerID"); } }
        public string BrokerName { get { return _BrokerName; } set { if (_BrokerName == value) return; _BrokerName = value; Notify("BrokerName"); } }
        public string Symbol { get { return _Symbol; } set { if (_Symbol == value) return; _Symbol = value; Notify("Symbol"); } }
        public string Exchange { get { return _Exchange; } set { if (_Exchange == value) return; _Exchange = value; Notify("Exchange"); } }
        public string OrderID { get { return _OrderID; } set { if (_OrderID == value) return; _OrderID = value; Notify("OrderID"); } }
        public string OrgOrderID { get { return _OrgOrderID; } set { if (_OrgOrderID == value) return; _OrgOrderID = value; Notify("OrgOrderID"); } }
        /// <summary>yyyy/MM/dd: the trading day of a closing leg, the open date of an opening leg.</summary>
        public string TransactDate { get { return _TransactDate; } set { if (_TransactDate == value) return; _TransactDate = value; Notify("TransactDate"); } }
        /// <summary>The time the legs were read, with " 0" for the opening and " 1" for the closing leg.</summary>
        public string Index { get { return _Index; } set { if (_Index == value) return; _Index = value; Notify("Index"); } }
        public string SetPRIADJ { get { return _SetPRIADJ; } set { if (_SetPRIADJ == value) return; _SetPRIADJ = value; Notify("SetPRIADJ"); } }
        /// <summary>1 buy, 2 sell.</summary>
        public int Side { get { return _Side; } set { if (_Side == value) return; _Side = value; Notify("Side"); } }
        public int CloseVolume { get { return _CloseVolume; } set { if (_CloseVolume == value) return; _CloseVolume = value; Notify("CloseVolume"); } }
        public int LongLots { get { return _LongLots; } set { if (_LongLots == value) return; _LongLots = value; Notify("LongLots"); } }
        public int ShortLots { get { return _ShortLots; } set { if (_ShortLots == value) return; _ShortLots = value; Notify("ShortLots"); } }
        /// <summary>0 zero, 1 gain (red), 2 loss (green).</summary>
        public int ColorCloseProfitByDate { get { return _ColorCloseProfitByDate; } set { if (_ColorCloseProfitByDate == value) return; _ColorCloseProfitByDate = value; Notify("ColorCloseProfitByDate"); } }
        public int ColorCloseProfitByTrade { get { return _ColorCloseProfitByTrade; } set { if (_ColorCloseProfitByTrade == value) return; _ColorCloseProfitByTrade = value; Notify("ColorCloseProfitByTrade"); } }
        public long OpenPrice { get { return _OpenPrice; } set { if (_OpenPrice == value) return; _OpenPrice = value; Notify("OpenPrice"); } }
        public long ClosePrice { get { return _ClosePrice; } set { if (_ClosePrice == value) return; _ClosePrice = value; Notify("ClosePrice"); } }
        public decimal CloseProfitByDate { get { return _CloseProfitByDate; } set { if (_CloseProfitByDate == value) return; _CloseProfitByDate = value; Notify("CloseProfitByDate"); } }
        public decimal CloseProfitByTrade { get { return _CloseProfitByTrade; } set { if (_CloseProfitByTrade == value) return; _CloseProfitByTrade = value; Notify("CloseProfitByTrade"); } }
        public decimal Fee { get { return _Fee; } set { if (_Fee == value) return; _Fee = value; Notify("Fee"); } }
        public decimal Tax { get { return _Tax; } set { if (_Tax == value) return; _Tax = value; Notify("Tax"); } }
        public decimal TodayProfit { get { return _TodayProfit; } set { if (_TodayProfit == value) return; _TodayProfit = value; Notify("TodayProfit"); } }

        public long LongAvgPrice
        {
            get { return _LongAvgPrice; }
            set { if (_LongAvgPrice == value) return; _LongAvgPrice = value; Notify("LongAvgPrice"); Notify("LongAvgPriceString"); }
        }

        public long ShortAvgPrice
        {
            get { return _ShortAvgPrice; }
            set { if (_ShortAvgPrice == value) return; _ShortAvgPrice = value; Notify("ShortAvgPrice"); Notify("ShortAvgPriceString"); }
        }

        /// <summary>
        /// The price in display form, "-" when there is none. The summary reads it back as a
        /// number, and takes its decimals as the rounding scale of the average.
        /// </summary>
        public string LongAvgPriceString
        {
            get { return _LongAvgPrice == long.MinValue ? "-" : Util.ConvertToDisplay(_Symbol, _LongAvgPrice); }
        }

        public string ShortAvgPriceString
        {
            get { return _ShortAvgPrice == long.MinValue ? "-" : Util.ConvertToDisplay(_Symbol, _ShortAvgPrice); }
        }

        /// <summary>
        /// Re-announces the price texts, whose decimals depend on instrument data that may have
        /// come after the values.
        /// </summary>
        public void NotifyAll()
        {
            Notify("LongAvgPriceString");
            Notify("ShortAvgPriceString");
            Notify("OpenPrice");
            Notify("ClosePrice");
        }
    }
}
