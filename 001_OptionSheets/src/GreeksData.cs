/*
 * Holds the values the multi-leg order panel binds to: report and order delta and vega strings for
 * each side, the order cost, and the quantity, price type, chase, slicing and disclose settings.
 * Each setter returns early when the new value equals the stored one, and otherwise stores it and
 * raises PropertyChanged with the property's name. OrderQty is the only property that reaches
 * outside the class: after notifying, it asks MainControl.self to recompute the order cost and
 * then the order greeks.
 */
using System.ComponentModel;

namespace OptionSheets
{
    /// <summary>
    /// Bindable greeks and order settings of the multi-leg order panel (UserControl1). The "-"
    /// strings are placeholders shown until real values are set.
    /// </summary>
    public class GreeksData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            // With no listener attached the event is null, and raising it unguarded would throw
            // NullReferenceException; the check lets the object be set before anything binds to
            // it.
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// These four Report_ strings and the five Order_ strings below, Order_Cost included, all
        /// start at the "-" placeholder.
        /// </summary>
        string _Report_Buy_Delta = "-";
        string _Report_Buy_Vega = "-";
        string _Report_Sell_Delta = "-";
        string _Report_Sell_Vega = "-";

        string _Order_Buy_Delta = "-";
        string _Order_Buy_Vega = "-";
        string _Order_Sell_Delta = "-";
        string _Order_Sell_Vega = "-";
        string _Order_Cost = "-";
        /// <summary>
        /// A fresh panel proposes an order quantity of 1 with 1 disclosed.
        /// </summary>
        int _OrderQty = 1;
        int _DiscloseQty = 1;

        int _PriceType = 0;
        /// <summary>
        /// The price an order leg takes: 0 mid, 1 hit (the opposite side's best price).
        /// </summary>
        public int PriceType
        {
            get { return _PriceType; }
            set
            {
                // An unchanged value returns here, so a binding that writes back the value it just
                // read raises no PropertyChanged.
                if (_PriceType == value)
                    return;

                _PriceType = value;
                Notify("PriceType");
            }
        }

        public string Report_Buy_Delta
        {//買進之浮動
            get { return _Report_Buy_Delta; }
            set
            {
                // C# compares strings by content, so assigning equal text from a different string
                // instance counts as unchanged and raises nothing.
                if (_Report_Buy_Delta == value)
                    return;

                _Report_Buy_Delta = value;
                Notify("Report_Buy_Delta");
            }
        }
        public string Report_Buy_Vega
        {
            get { return _Report_Buy_Vega; }
            set
            {
                if (_Report_Buy_Vega == value)
                    return;

                _Report_Buy_Vega = value;
                Notify("Report_Buy_Vega");
            }
        }

        public string Report_Sell_Delta
        {//賣出之浮動
            get { return _Report_Sell_Delta; }
            set
            {
                if (_Report_Sell_Delta == value)
                    return;

                _Report_Sell_Delta = value;
                Notify("Report_Sell_Delta");
            }
        }
        public string Report_Sell_Vega
        {
            get { return _Report_Sell_Vega; }
            set
            {
                if (_Report_Sell_Vega == value)
                    return;

                _Report_Sell_Vega = value;
                Notify("Report_Sell_Vega");
            }
        }
        public string Order_Buy_Delta
        {//買進之浮動
            get { return _Order_Buy_Delta; }
            set
            {
                if (_Order_Buy_Delta == value)
                    return;

                _Order_Buy_Delta = value;
                Notify("Order_Buy_Delta");
            }
        }
        public string Order_Buy_Vega
        {
            get { return _Order_Buy_Vega; }
            set
            {
                if (_Order_Buy_Vega == value)
                    return;

                _Order_Buy_Vega = value;
                Notify("Order_Buy_Vega");
            }
        }

        public string Order_Sell_Delta
        {//賣出之浮動
            get { return _Order_Sell_Delta; }
            set
            {
                if (_Order_Sell_Delta == value)
                    return;

                _Order_Sell_Delta = value;
                Notify("Order_Sell_Delta");
            }
        }
        public string Order_Sell_Vega
        {
            get { return _Order_Sell_Vega; }
            set
            {
                if (_Order_Sell_Vega == value)
                    return;

                _Order_Sell_Vega = value;
                Notify("Order_Sell_Vega");
            }
        }

        public string Order_Cost
        {//成本
            get { return _Order_Cost; }
            set
            {
                if (_Order_Cost == value)
                    return;

                _Order_Cost = value;
                Notify("Order_Cost");
            }
        }



        public int OrderQty
        {
            get { return _OrderQty; }
            set
            {
                if (_OrderQty == value)
                    return;

                _OrderQty = value;
                // The notify comes first, so handlers of OrderQty's PropertyChanged run before
                // either recalculation below.
                Notify("OrderQty");               
                // Before the sheet exists quantity changes only notify.
                if (MainControl.self != null)
                {
                    // Changing OrderQty from 1 to 5 runs CalcOrderCost and then CalcOrderGreeks
                    // once each; assigning 5 again returns early and runs neither. Changes to any
                    // other property of this class trigger no recalculation.
                    MainControl.self.CalcOrderCost();
                    MainControl.self.CalcOrderGreeks();
                }

            }
        }


        int _Chase = 0;
        public int Chase
        {
            get { return _Chase; }
            set
            {
                if (_Chase == value)
                    return;

                // Chase and Chase_d are stored and notified separately; setting one leaves the
                // other as it was.
                _Chase = value;
                Notify("Chase");

            }
        }

        decimal _Chase_d = 0;
        public decimal Chase_d
        {
            get { return _Chase_d; }
            set
            {
                // Decimals compare by value, so assigning 1.50 over 1.5 counts as unchanged:
                // nothing is notified and the stored value keeps its old scale.
                if (_Chase_d == value)
                    return;

                _Chase_d = value;
                Notify("Chase_d");

            }
        }

        /// <summary>
        /// ChaseType starts at 1, while PriceType starts at 0, the mid price.
        /// </summary>
        int _ChaseType = 1;
        public int ChaseType
        {
            get { return _ChaseType; }
            set
            {
                if (_ChaseType == value)
                    return;

                _ChaseType = value;
                Notify("ChaseType");

            }
        }

        /// <summary>
        /// Slicing starts off, and this class does not link EnableSliced to DiscloseQty or
        /// DiscloseType.
        /// </summary>
        bool _EnableSliced = false;
        public bool EnableSliced
        {
            get { return _EnableSliced; }
            set
            {
                if (_EnableSliced == value)
                    return;

                _EnableSliced = value;
                Notify("EnableSliced");

            }
        }

        public int DiscloseQty
        {
            get { return _DiscloseQty; }
            set
            {
                // Unlike OrderQty, a new DiscloseQty only notifies; the sheet's cost and greeks
                // are not recomputed.
                if (_DiscloseQty == value)
                    return;

                _DiscloseQty = value;
                Notify("DiscloseQty");
            }
        }

        int _DiscloseType = 1;
        public int DiscloseType
        {
            get { return _DiscloseType; }
            set
            {
                if (_DiscloseType == value)
                    return;

                _DiscloseType = value;
                Notify("DiscloseType");

            }
        }
    }

}
