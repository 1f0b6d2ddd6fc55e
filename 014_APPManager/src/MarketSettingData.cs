/*
 * Holds the per-symbol settings for one order row (order type, time-in-force, tick on/off and tick
 * value) and raises PropertyChanged so bound controls update. Setting OrderType triggers
 * ChangeSettingByOrderType. That method reads this symbol's entry under "ALL" in
 * MarketConvertSetting.dict_acc_setting_default. From it, it sets which time-in-force options are
 * visible and, unless needChangeSettingByOrderType is false, the default TimeInForce, EnableTick
 * and Tick. list_orderType drives the OrderTypeVisibility_* properties, which do not notify on
 * their own; call SetOrderTypeVisibility after changing the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace APPManager
{
    public class MarketSettingData : System.ComponentModel.INotifyPropertyChanged
    {
        private string _Symbol = "";
        private string _Name = "";
        /// <summary>
        /// When false, ChangeSettingByOrderType still updates the time-in-force visibilities but
        /// leaves TimeInForce, EnableTick and Tick as they are.
        /// </summary>
        public bool needChangeSettingByOrderType = true;
        private int _OrderType = 0;
        private int _TimeInForce = 0;
        private int _EnableTick = 0;
        private int _Tick = 0;

        private System.Windows.Visibility _TimeInForceVisibility_1;
        private System.Windows.Visibility _TimeInForceVisibility_2;
        private System.Windows.Visibility _TimeInForceVisibility_3;
        /// <summary>
        /// Order type codes offered for this symbol; the OrderTypeVisibility_* getters read it on
        /// each call, but changing it raises no notification.
        /// </summary>
        public List<int> list_orderType = new List<int>();

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for every order-type visibility property so bindings re-read
        /// list_orderType.
        /// </summary>
        public void SetOrderTypeVisibility()
        {
            Notify("OrderTypeVisibility_100");
            Notify("OrderTypeVisibility_10");
            Notify("OrderTypeVisibility_11");
            Notify("OrderTypeVisibility_22");
            Notify("OrderTypeVisibility_23");
            Notify("OrderTypeVisibility_101");
        }
        private object _dataobj = null;
        /// <summary>
        /// Set to this instance by the constructor; the setter raises no notification.
        /// </summary>
        public object dataobj
        {
            get { return _dataobj; }
            set
            {
                this._dataobj = value;
            }
        }
        /// <summary>
        /// Always returns an empty string; assignments are discarded.
        /// </summary>
        public string RowTitle
        {
            get { return "";}
            set {}
        }
        public string Symbol
        {
            get { return this._Symbol; }
            set
            {
                if (this._Symbol == value) { return; };
                this._Symbol = value;
                this.Notify("Symbol");
            }
        }
        public string Name
        {
            get { return this._Name; }
            set
            {
                if (this._Name == value) { return; };
                this._Name = value;
                this.Notify("Name");
            }
        }

        /// <summary>
        /// Assigns the backing fields directly, so construction raises no notifications and does
        /// not run ChangeSettingByOrderType.
        /// </summary>
        public MarketSettingData(string symbol, string name)
        {
            this._dataobj = this;
            this._Symbol = symbol;
            this._Name = name;
        }

        /// <summary>
        /// Same-value assignments return early; otherwise the setter notifies OrderType and the
        /// derived OrderTypeIndex, then reloads the defaults for the new type.
        /// </summary>
        public int OrderType
        {
            get { return this._OrderType; }
            set
            {
                if (this._OrderType == value) { return; };
                this._OrderType = value;

                this.Notify("OrderType");
                this.Notify("OrderTypeIndex");
                ChangeSettingByOrderType();
            }
        }

        /// <summary>
        /// portfolio用下拉選單顯示
        /// </summary>
        public int OrderTypeIndex
        {
            // Maps order type codes to positions in the drop-down: 100→0, 10→1, 11→2, 22→3, 23→4,
            // 101→5; any other code gives -1, meaning no item selected.
            get 
            {
                int index = -1;
                switch (this._OrderType)
                {
                    case 100: index = 0; break;
                    case 10: index = 1; break;
                    case 11: index = 2; break;
                    case 22: index = 3; break;
                    case 23: index = 4; break;
                    case 101: index = 5; break;
                }
                return index;
            }
            // Read-only in effect; the index follows OrderType only.
            set { }
        }

        public int TimeInForce
        {
            get { return this._TimeInForce; }
            set
            {
                if (this._TimeInForce == value) { return; };
                this._TimeInForce = value;

                this.Notify("TimeInForce");
            }
        }
        
        /// <summary>
        /// Also notifies TickVisibility, which is derived from this value.
        /// </summary>
        public int EnableTick
        {
            get { return this._EnableTick; }
            set
            {
                if (this._EnableTick == value) { return; };
                this._EnableTick = value;
                this.Notify("EnableTick");
                this.Notify("TickVisibility");
            }
        }
        public int Tick
        {
            get { return this._Tick; }
            set
            {
                if (this._Tick == value) { return; };
                this._Tick = value;
                this.Notify("Tick");
            }
        }
        public System.Windows.Visibility TickVisibility
        {
            get
            {
                // Only the value 1 shows the tick input; Hidden rather than Collapsed keeps its
                // layout space when it is off.
                if (EnableTick == 1)
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Hidden;
            }
            set { }
        }
        /// <summary>
        /// Visible only while list_orderType contains 100; the five properties below follow the
        /// same rule for their own code.
        /// </summary>
        public System.Windows.Visibility OrderTypeVisibility_100
        {
            get
            {
                if (list_orderType.Contains(100))
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
            set { }
        }
        public System.Windows.Visibility OrderTypeVisibility_10
        {
            get
            {
                if (list_orderType.Contains(10))
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
            set { }
        }
        public System.Windows.Visibility OrderTypeVisibility_11
        {
            get
            {
                if (list_orderType.Contains(11))
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
            set { }
        }
        public System.Windows.Visibility OrderTypeVisibility_22
        {
            get
            {
                if (list_orderType.Contains(22))
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
            set { }
        }
        public System.Windows.Visibility OrderTypeVisibility_23
        {
            get
            {
                if (list_orderType.Contains(23))
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
            set { }
        }
        public System.Windows.Visibility OrderTypeVisibility_101
        {
            get
            {
                if (list_orderType.Contains(101))
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
            set { }
        }


        /// <summary>
        /// Set by ChangeSettingByOrderType from the symbol's allowed time-in-force list; equal
        /// values raise no notification.
        /// </summary>
        public System.Windows.Visibility TimeInForceVisibility_1
        {
            get { return this._TimeInForceVisibility_1; }
            set
            {
                if (this._TimeInForceVisibility_1 == value) { return; };
                this._TimeInForceVisibility_1 = value;
                this.Notify("TimeInForceVisibility_1");
            }
        }
        public System.Windows.Visibility TimeInForceVisibility_2
        {
            get { return this._TimeInForceVisibility_2; }
            set
            {
                if (this._TimeInForceVisibility_2 == value) { return; };
                this._TimeInForceVisibility_2 = value;
                this.Notify("TimeInForceVisibility_2");
            }
        }
        public System.Windows.Visibility TimeInForceVisibility_3
        {
            get { return this._TimeInForceVisibility_3; }
            set
            {
                if (this._TimeInForceVisibility_3 == value) { return; };
                this._TimeInForceVisibility_3 = value;
                this.Notify("TimeInForceVisibility_3");
            }
        }
        /// <summary>
        /// 依委託類型調整當前設定
        /// </summary>
        public void ChangeSettingByOrderType()
        {
            // Does nothing when there is no "ALL" entry or no entry for this symbol, so every
            // current value stays as it is.
            if (MarketConvertSetting.dict_acc_setting_default.ContainsKey("ALL") && MarketConvertSetting.dict_acc_setting_default["ALL"].ContainsKey(this.Symbol))
            {
                // Splits on commas that are not inside square brackets, so a list such as "[2,3]"
                // stays in one piece; only the second piece is used below.
                string[] list_all_orderType = Regex.Split(MarketConvertSetting.dict_acc_setting_default["ALL"][this.Symbol], @",(?![^\[\]]*\])");
                // Defaults used when no segment matches the current order type: TimeInForce -1,
                // EnableTick 0 and Tick 0.
                int disable = -1;
                int tick = 0;
                int tick_tick = 0;
                if (list_all_orderType.Length > 1)
                {
                    // Each '+'-separated segment has the form type:timeInForce:tick:tickValue;
                    // only the first segment whose type equals OrderType is applied.
                    string[] list_input = list_all_orderType[1].Split('+');
                    foreach (string tif_input in list_input)
                    {
                        string[] tif_list = tif_input.Split(':');                        
                        if (tif_list.Length > 0)
                        {
                            int ityp = 0;
                            if (Int32.TryParse(tif_list[0], out ityp))
                            {
                                if (ityp == this.OrderType)
                                {
                                    // A bracketed time-in-force list shows only the listed options
                                    // and makes its first entry the default. For example, with
                                    // OrderType 10, the segment "10:[2,3]:1:4" shows options 2 and
                                    // 3, hides 1, and gives TimeInForce 2, EnableTick 1 and Tick
                                    // 4.
                                    if (tif_list.Length > 1 && tif_list[1].StartsWith("["))
                                    {
                                        string[] TimeInForceVisibility_2 = tif_list[1].Replace("[", "").Replace("]", "").Split(new char[] { ',' });
                                        this.TimeInForceVisibility_1 = System.Windows.Visibility.Collapsed;
                                        this.TimeInForceVisibility_2 = System.Windows.Visibility.Collapsed;
                                        this.TimeInForceVisibility_3 = System.Windows.Visibility.Collapsed;
                                        for (int f = 0; f < TimeInForceVisibility_2.Length; f++)
                                        {
                                            string tif_num = TimeInForceVisibility_2[f];
                                            if (f == 0)
                                                Int32.TryParse(tif_num, out disable);
                                            if (tif_num == "1")
                                            {
                                                this.TimeInForceVisibility_1 = System.Windows.Visibility.Visible;
                                            }
                                            else if (tif_num == "2")
                                            {
                                                this.TimeInForceVisibility_2 = System.Windows.Visibility.Visible;
                                            }
                                            else if (tif_num == "3")
                                            {
                                                this.TimeInForceVisibility_3 = System.Windows.Visibility.Visible;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A plain time-in-force value shows all three options and
                                        // uses the value as the default.
                                        this.TimeInForceVisibility_1 = System.Windows.Visibility.Visible;
                                        this.TimeInForceVisibility_2 = System.Windows.Visibility.Visible;
                                        this.TimeInForceVisibility_3 = System.Windows.Visibility.Visible;

                                        if (tif_list.Length > 1)
                                            Int32.TryParse(tif_list[1], out disable);
                                    }
                                    if (tif_list.Length > 2)
                                        Int32.TryParse(tif_list[2], out tick);

                                    if (tif_list.Length > 3)
                                        Int32.TryParse(tif_list[3], out tick_tick);
                                    break;
                                }
                            }
                        }
                    }
                }
                
                // When no segment matched, the defaults above still overwrite the current values
                // while this flag is set; the visibilities are left unchanged in that case.
                if (needChangeSettingByOrderType)
                {
                    
                    this.TimeInForce = disable;
                    this.EnableTick = tick;
                    this.Tick = tick_tick;
                }
            }
        }
        
        /// <summary>
        /// Raises PropertyChanged for the given name, only when a handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }
    }
}
