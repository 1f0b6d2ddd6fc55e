using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
using StrategyMonitor.Views;
using TCoreAPI;
using Common = StrategyOrder.Common;

namespace StrategyMonitor.Models
{
    /// <summary>
    /// One leg of a monitored basket, bound to a grid row (037's SymbolItem for this view): its
    /// side and quantity, quote, fill state, the position effects and validities its account
    /// offers, and what the order was sent with (Order_*, from the strategy reports).
    /// </summary>
    public class SymbolItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        private readonly StrategyMonitorView view;
        private string _Symbol;
        private int _PriceType;
        private int _Qty;
        private int _Side;
        private bool _Selected;
        private string _Price;
        private string _TradingPrice;
        private string _Bid;
        private string _Ask;
        private string _AvgPrice;
        private int _CumQty;
        private int _LeavesQty;
        private int _ExecType = -1;
        private DateTime _SendOrderTime;
        private int _PositionEffectIndex;
        private int _TimeInForceIndex;
        private string _Order_BrokerID;
        private string _Order_Account;
        private string _Order_PriceType;
        private int _Order_TimeInForce = -1;
        private readonly Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();

        /// <summary>
        /// A positive qty buys (Side 1), zero or negative sells (Side 2); Qty keeps the magnitude.
        /// </summary>
        public SymbolItem(StrategyMonitorView view, string guid, string symbol, int qty, int pricetype, bool enablesliced)
        {
            this.view = view;
            _Symbol = symbol;
            _Qty = Math.Abs(qty);
            _Side = qty > 0 ? 1 : 2;
            _PriceType = pricetype;
            UpdateAccount();
        }

        public string Symbol
        {
            get { return _Symbol; }
            set { if (_Symbol != value) { _Symbol = value; Notify("Symbol"); } }
        }

        /// <summary>
        /// 0 ask, 1 bid, 2 last, 3 theoretical: limit types; 4 market. The validities offered
        /// follow it.
        /// </summary>
        public int PriceType
        {
            get { return _PriceType; }
            set
            {
                if (_PriceType == value)
                {
                    return;
                }
                _PriceType = value;
                Notify("PriceType");
                SetTimeInForceByOrderType();
            }
        }

        public int Qty
        {
            get { return _Qty; }
            set { if (_Qty != value) { _Qty = value; Notify("Qty"); } }
        }

        /// <summary>1 buy, 2 sell.</summary>
        public int Side
        {
            get { return _Side; }
            set { if (_Side != value) { _Side = value; Notify("Side"); } }
        }

        public bool Selected
        {
            get { return _Selected; }
            set { if (_Selected != value) { _Selected = value; Notify("Selected"); } }
        }

        public string Price
        {
            get { return _Price; }
            set { if (_Price != value) { _Price = value; Notify("Price"); } }
        }

        public string TradingPrice
        {
            get { return _TradingPrice; }
            set { if (_TradingPrice != value) { _TradingPrice = value; Notify("TradingPrice"); } }
        }

        public string Bid
        {
            get { return _Bid; }
            set { if (_Bid != value) { _Bid = value; Notify("Bid"); } }
        }

        public string Ask
        {
            get { return _Ask; }
            set { if (_Ask != value) { _Ask = value; Notify("Ask"); } }
        }

        public string AvgPrice
        {
            get { return _AvgPrice; }
            set { if (_AvgPrice != value) { _AvgPrice = value; Notify("AvgPrice"); } }
        }

        public int CumQty
        {
            get { return _CumQty; }
            set { if (_CumQty != value) { _CumQty = value; Notify("CumQty"); } }
        }

        public int LeavesQty
        {
            get { return _LeavesQty; }
            set
            {
                if (_LeavesQty == value)
                {
                    return;
                }
                _LeavesQty = value;
                Notify("LeavesQty");
                Notify("EnableCancel");
                Notify("EnableChase");
            }
        }

        /// <summary>Execution state of the leg's order; -1 until a report arrives (not sent).</summary>
        public int ExecType
        {
            get { return _ExecType; }
            set
            {
                if (_ExecType == value)
                {
                    return;
                }
                _ExecType = value;
                Notify("ExecType");
                Notify("EnableCancel");
                Notify("EnableChase");
            }
        }

        /// <summary>A reported order with quantity left can be cancelled.</summary>
        public bool EnableCancel
        {
            get { return ExecType != -1 && LeavesQty > 0; }
        }

        /// <summary>A reported order with quantity left can be chased.</summary>
        public bool EnableChase
        {
            get { return ExecType != -1 && LeavesQty > 0; }
        }

        public DateTime SendOrderTime
        {
            get { return _SendOrderTime; }
            set { if (_SendOrderTime != value) { _SendOrderTime = value; Notify("SendOrderTime"); } }
        }

        public int PositionEffectIndex
        {
            get { return _PositionEffectIndex; }
            set { if (_PositionEffectIndex != value) { _PositionEffectIndex = value; Notify("PositionEffectIndex"); } }
        }

        public int TimeInForceIndex
        {
            get { return _TimeInForceIndex; }
            set { if (_TimeInForceIndex != value) { _TimeInForceIndex = value; Notify("TimeInForceIndex"); } }
        }

        /// <summary>Position effects, Tag: 0 open, 1 close, 2 close today, 3 close yesterday, 4 auto, 10/11 spread closes.</summary>
        public ObservableCollection<ComboBoxItem> ListPositionEffect { get; } = new ObservableCollection<ComboBoxItem>();

        /// <summary>Validities the account offers, Tag the TimeInForce value (1 ROD ... 8 TFXQ).</summary>
        public ObservableCollection<ComboBoxItem> ListTimeInForce { get; } = new ObservableCollection<ComboBoxItem>();

        /// <summary>Broker the order was sent to (from its report).</summary>
        public string Order_BrokerID
        {
            get { return _Order_BrokerID; }
            set { if (_Order_BrokerID != value) { _Order_BrokerID = value; Notify("Order_BrokerID"); } }
        }

        /// <summary>Account the order was sent from (from its report).</summary>
        public string Order_Account
        {
            get { return _Order_Account; }
            set { if (_Order_Account != value) { _Order_Account = value; Notify("Order_Account"); } }
        }

        /// <summary>Order type the order was sent with (its OrderType name).</summary>
        public string Order_PriceType
        {
            get { return _Order_PriceType; }
            set { if (_Order_PriceType != value) { _Order_PriceType = value; Notify("Order_PriceType"); } }
        }

        /// <summary>Validity the order was sent with (TimeInForce value; -1 not known).</summary>
        public int Order_TimeInForce
        {
            get { return _Order_TimeInForce; }
            set { if (_Order_TimeInForce != value) { _Order_TimeInForce = value; Notify("Order_TimeInForce"); } }
        }

        /// <summary>
        /// Takes the account set for the leg's exchange and rebuilds the position effects and,
        /// with an account, the validities its order-type matrix allows.
        /// </summary>
        public void UpdateAccount()
        {
            TradingAccount account = Common.GetAccount(Symbol);
            SetPositionEffectBySymbol();
            if (account != null)
            {
                GetOrderTypeMatrix(account.BrokerId, account.AccountId, Symbol);
                SetTimeInForceByOrderType();
            }
            else
            {
                view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                {
                    ListTimeInForce.Clear();
                    TimeInForceIndex = -1;
                }));
            }
        }

        /// <summary>
        /// From the symbol's PositionEffect flags ("O;C;A", empty offers open and close): auto
        /// first when offered, open, close (close today and yesterday on SHFE and INE), and the
        /// spread closes for SSE and SZSE calls. Auto is chosen when offered, else the first.
        /// </summary>
        private void SetPositionEffectBySymbol()
        {
            PositionEffectIndex = -1;
            view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
            {
                try
                {
                    ListPositionEffect.Clear();
                    string flags = Util.GetInstrumentInfo(Symbol).PositionEffect ?? "";
                    List<string> strs = flags.Split(';').ToList();
                    if (strs.Contains("A") || strs.Contains("AC"))
                    {
                        AddPositionEffect("4");
                    }
                    if (strs.Contains("O") || flags == "")
                    {
                        AddPositionEffect("0");
                    }
                    if (strs.Contains("C") || flags == "")
                    {
                        if (Symbol.Contains(".SHFE.") || Symbol.Contains(".INE."))
                        {
                            AddPositionEffect("2");
                            AddPositionEffect("3");
                        }
                        else
                        {
                            AddPositionEffect("1");
                        }
                    }
                    if ((Symbol.StartsWith("TC.O.SSE.") || Symbol.StartsWith("TC.O.SZSE.")) && Symbol.Contains(".C."))
                    {
                        AddPositionEffect("10");
                        AddPositionEffect("11");
                    }
                    ComboBoxItem auto = ListPositionEffect.FirstOrDefault(i => i.Tag.ToString() == "4");
                    PositionEffectIndex = auto != null ? ListPositionEffect.IndexOf(auto) : (ListPositionEffect.Count > 0 ? 0 : -1);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        private void AddPositionEffect(string tag)
        {
            ListPositionEffect.Add(new ComboBoxItem { FontSize = 13, Tag = tag, Content = Func.GetResource("PositionEffect." + tag, "").ToString() });
        }

        /// <summary>
        /// The validities of the account's matrix for the price type (LIMIT for 0 to 3, MARKET for
        /// 4), after a hidden blank entry, the first real one chosen.
        /// </summary>
        private void SetTimeInForceByOrderType()
        {
            TimeInForceIndex = -1;
            view.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
            {
                ListTimeInForce.Clear();
                string orderType = PriceType >= 0 && PriceType <= 3 ? "LIMIT" : (PriceType == 4 ? "MARKET" : "");
                if (dict_orderTypeMatrix.TryGetValue(orderType, out List<string> validities))
                {
                    foreach (string timeinforce in validities)
                    {
                        string tag = TimeInForceTag(timeinforce);
                        ListTimeInForce.Add(new ComboBoxItem { FontSize = 13, Tag = tag, Content = Func.GetResource("TimeInForce." + tag + ".Show", "").ToString() });
                    }
                }
                if (ListTimeInForce.Count > 0)
                {
                    ListTimeInForce.Insert(0, new ComboBoxItem { FontSize = 13, Content = "", Tag = "", Visibility = Visibility.Collapsed });
                    TimeInForceIndex = 1;
                }
            }));
        }

        /// <summary>The TimeInForce value of a matrix name, as text ("" for a name it lacks).</summary>
        private static string TimeInForceTag(string name)
        {
            switch (name)
            {
                case "ROD": return "1";
                case "IOC": return "2";
                case "FOK": return "3";
                case "GTC": return "4";
                case "GTD": return "5";
                case "OPG": return "6";
                case "TFXQ": return "8";
                default: return "";
            }
        }

        /// <summary>
        /// The account's order-type matrix for the symbol, "LIMIT:ROD,IOC;MARKET:IOC" giving
        /// LIMIT [ROD, IOC] and MARKET [IOC]; HIT, JOIN and LAST share LIMIT's list.
        /// </summary>
        private void GetOrderTypeMatrix(string brokerId, string accountId, string symbol)
        {
            try
            {
                dict_orderTypeMatrix.Clear();
                foreach (string data in StrategyMonitorModule.AccountService.GetTimeInForce(brokerId, accountId, symbol, 0).ToUpper().Split(';'))
                {
                    if (data != "")
                    {
                        string[] arry = data.Split(':');
                        dict_orderTypeMatrix[arry[0]] = arry[1].Split(',').ToList();
                    }
                }
                if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                {
                    dict_orderTypeMatrix["HIT"] = dict_orderTypeMatrix["LIMIT"];
                    dict_orderTypeMatrix["JOIN"] = dict_orderTypeMatrix["LIMIT"];
                    dict_orderTypeMatrix["LAST"] = dict_orderTypeMatrix["LIMIT"];
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
