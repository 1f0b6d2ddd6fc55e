/*
 * Shows a per-account list of contract notices in a window that hides instead of closing, with its
 * rows kept in one static collection. SetData takes a JSON message and first drops rows whose
 * account is no longer among the logged-in connections. It then turns the message's ACCOUNT field
 * into broker and investor IDs plus a display label, replaces that account's rows, and adds one
 * row per Data entry. The label comes from TradeAccount's dict_account and hash_trade_account, and
 * UpdateBrokerName reruns the same lookup on every row when the framework posts an
 * UpdateBrokerName message. Because closing only hides the window, the instance stored in self
 * stays usable with its rows intact.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using APPManager.SystemManager;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.ComponentModel;
using TCoreAPI;


namespace APPManager
{
    /// <summary>
    /// Row model for the grid: one contract notice for one broker/investor pair, raising
    /// PropertyChanged by property name so bound cells refresh.
    /// </summary>
    public class ContractInfoData : INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Always reads as an empty string and discards assigned values, so binding to it never
        /// changes the row.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set
            {
            }
        }

        string _BrokerID = "";
        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                _BrokerID = value;
                Notify("BrokerID");
            }
        }

        string _InventorID = "";
        public string InventorID
        {
            get { return _InventorID; }
            set
            {
                _InventorID = value;
                Notify("InventorID");
            }
        }

        string _ShowAccount = "";
        public string ShowAccount
        {
            get { return _ShowAccount; }
            set
            {
                _ShowAccount = value;
                Notify("ShowAccount");
            }
        }

        string _Symbol = "";
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                _Symbol = value;
                Notify("Symbol");
                // Product is computed from Symbol, so a Symbol change must also announce Product
                // or a bound product column keeps showing the old name.
                Notify("Product");
            }
        }

        string _Notice = "";
        public string Notice
        {
            get { return _Notice; }
            set
            {
                _Notice = value;
                Notify("Notice");
            }
        }

        /// <summary>
        /// Derived display name: asks Util.GetSymbolName for the symbol and falls back to the raw
        /// symbol when the symbol is empty or the lookup returns an empty string; assigned values
        /// are ignored.
        /// </summary>
        public string Product
        {
            get
            {
                if (Symbol != "")
                {
                    string symbolname = Util.GetSymbolName(Symbol);
                    if (symbolname != "")
                    {
                        return symbolname;
                    }

                }
                return Symbol;
            }
            set
            {
            }
        }


        private object _dataobj;
        /// <summary>
        /// Returns the row itself unless reassigned, because the constructor points it at this.
        /// </summary>
        public object dataobj
        {
            get { return _dataobj; }
            set
            {
                _dataobj = value;
            }
        }

        /// <summary>
        /// Writes the backing fields directly, so no PropertyChanged fires during construction; the
        /// row is complete before it is added to infoDatas.
        /// </summary>
        public ContractInfoData(string brokerid, string inventorid, string showaccount, string symbol, string notice)
        {
            _dataobj = this;
            _BrokerID = brokerid;
            _InventorID = inventorid;
            _ShowAccount = showaccount;
            _Symbol = symbol;
            _Notice = notice;
        }
    }



    public partial class ContractInfoWindow : Window
    {
        // 輸出到上層單例參考, 方便呼叫視窗內函數
        public static ContractInfoWindow self = null;

        /// <summary>
        /// Static, so every window instance and every SetData call share the same rows; SetData
        /// locks on this collection around its changes.
        /// </summary>
        public static ObservableCollection<ContractInfoData> infoDatas = new ObservableCollection<ContractInfoData>();


        public ContractInfoWindow()
        {
            InitializeComponent();

            self = this;

            // 以主視窗圖示為標題圖示
            if (Prop.MainWindow != null)
                this.Icon = Prop.MainWindow.Icon;
            // Runs when there is no main window or its icon is null, and loads AppLogo.ico from
            // under Prop.AppDictionariesAPath instead.
            if (this.Icon == null)
            {
                Uri iconUri = new Uri(Prop.AppDictionariesAPath + "Images\\AppLogo.ico", UriKind.RelativeOrAbsolute);
                this.Icon = BitmapFrame.Create(iconUri);
            }

            // Called directly so the close button and title bar get their handlers; if the
            // template is not applied yet, GetTemplateChild returns null and those parts are
            // skipped.
            OnApplyTemplate();

            // 建立數據綁定
            dataGrid.ItemsSource = infoDatas;

            this.Loaded += ContractInfoWindow_Loaded;

            // 訂閱事件
            Closing += ContractInfoWindow_Closing;

            // 設定樣式
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }


            // 監聽套印訊息層事件
            Func.RegisterMessage(this, "UpdateBrokerName", false);
        }

        /// <summary>
        /// Cancelling the close keeps the window object alive, so it can be shown again through
        /// self with its rows intact.
        /// </summary>
        void ContractInfoWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        void ContractInfoWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Framework message entry point; only the UpdateBrokerName group is acted on, and any
        /// exception, including one from a null Group, is logged rather than thrown.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "UpdateBrokerName")
                {
                    UpdateBrokerName();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        // UpdateBrokerName
        private void UpdateBrokerName()
        {
            // For each row, rebuilds ShowAccount from the current account tables; a row whose
            // broker,inventor key is missing from hash_trade_account keeps its old label.
            try
            {
                foreach (ContractInfoData data in infoDatas)
                {
                    string brokerid = data.BrokerID;
                    string inventorid = data.InventorID;

                    // Only writes the dict_account keys that end with the investor ID to trace
                    // output; this has no effect on the label.
                    foreach (string key in APPManager.SystemManager.TradeAccount.dict_account.Keys)
                    {
                        if (key.EndsWith(inventorid))
                        {
                            System.Diagnostics.Trace.WriteLine("dict_account key=" + key);
                        }
                    }

                    string brokername = "";
                    // Both tables are keyed by "brokerid,inventorid"; brokername stays empty when
                    // dict_account has no entry, and the broker ID is then used in its place.
                    if (APPManager.SystemManager.TradeAccount.dict_account.ContainsKey(brokerid + "," + inventorid))
                    {
                        brokername = APPManager.SystemManager.TradeAccount.dict_account[brokerid + "," + inventorid].brokerName;
                    }

                    if (APPManager.SystemManager.TradeAccount.hash_trade_account.ContainsKey(brokerid + "," + inventorid ))
                    {
                        List<string> accounts = (List<string>)APPManager.SystemManager.TradeAccount.hash_trade_account[brokerid + "," + inventorid];
                        // With more than one account under the key, the label is the name and the
                        // investor ID. Otherwise it uses the text before the first comma of the
                        // first entry that contains a comma, so an entry "A1,B2" gives "name A1".
                        // If no entry contains a comma, ShowAccount is left unchanged.
                        if (accounts.Count > 1)
                        {
                            if (brokername == "")
                            {
                                data.ShowAccount = brokerid + " " + inventorid;
                            }
                            else
                            {
                                data.ShowAccount = brokername + " " + inventorid;
                            }
                        }
                        else
                        {
                            foreach (string account in accounts)
                            {
                                string[] infos = account.Split(',');
                                if (infos.Length > 1)
                                {
                                    if (brokername == "")
                                    {
                                        data.ShowAccount = brokerid + " " + infos[0];
                                        break;
                                    }
                                    else
                                    {
                                        data.ShowAccount = brokername + " " + infos[0];
                                        break;
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }

        }


        /// <summary>
        /// Returns true only when at least one row was added; exceptions are logged and the method
        /// returns whatever value ret had reached.
        /// </summary>
        public bool SetData(string param)
        {
            bool ret = false;
            try
            {
                try
                {
                    // Drops rows whose broker and investor pair is not among the logged-in
                    // connections; looping over a ToList copy lets Remove run during the loop. An
                    // exception in this pass does not stop the rest of SetData.
                    lock (infoDatas)
                    {
                        foreach (ContractInfoData data in infoDatas.ToList())
                        {
                            bool b_repeat = false;
                            foreach (APPManager.SystemManager.ConnectionData cdata in APPManager.SystemManager.ConnectionWindow.connDatas_login)
                            {
                                if (data.BrokerID == cdata.BrokerID && data.InventorID == cdata.InventorID)
                                {
                                    b_repeat = true;
                                }
                            }
                            if (!b_repeat)
                            {
                                infoDatas.Remove(data);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    
                }


                // A param that parses to something other than a JSON object leaves jo_param null
                // and the method returns false; malformed JSON throws to the outer catch.
                JObject jo_param = JsonConvert.DeserializeObject(param) as JObject;
                if (jo_param != null)
                {
                    string brokerid = "";
                    string inventorid = "";
                    string showaccount = "";
                    if (jo_param["ACCOUNT"] != null)
                    {
                        showaccount = jo_param["ACCOUNT"].ToString();
                        try
                        {
                            // ACCOUNT has the form broker-investor: the first "-" piece is the
                            // broker ID, and the investor ID is the text with "broker-" removed,
                            // so "F01-123-4" gives broker "F01" and investor "123-4". Without a
                            // "-", both IDs stay empty and the raw ACCOUNT text becomes the label.
                            string[] accountinfo = showaccount.Split('-');
                            if (accountinfo.Length > 1)
                            {
                                brokerid = accountinfo[0];
                                inventorid = showaccount.Replace(brokerid + "-", "");

                                string brokername = "";
                                if (APPManager.SystemManager.TradeAccount.dict_account.ContainsKey(brokerid + "," + inventorid))
                                {
                                    brokername = APPManager.SystemManager.TradeAccount.dict_account[brokerid + "," + inventorid].brokerName;
                                }

                                // Uses the same label rules as UpdateBrokerName; when the key is
                                // missing, the raw ACCOUNT text stays as the label.
                                if (APPManager.SystemManager.TradeAccount.hash_trade_account.ContainsKey(brokerid + "," + inventorid))
                                {
                                    List<string> accounts = (List<string>)APPManager.SystemManager.TradeAccount.hash_trade_account[brokerid + "," + inventorid];
                                    if (accounts.Count > 1)
                                    {
                                        if (brokername == "")
                                        {
                                            showaccount = brokerid + " " + inventorid;
                                        }
                                        else
                                        {
                                            showaccount = brokername + " " + inventorid;
                                        }
                                    }
                                    else
                                    {
                                        foreach (string account in accounts)
                                        {
                                            string[] infos = account.Split(',');
                                            if (infos.Length > 1)
                                            {
                                                if (brokername == "")
                                                {
                                                    showaccount = brokerid + " " + infos[0];
                                                    break;
                                                }
                                                else
                                                {
                                                    showaccount = brokername + " " + infos[0];
                                                    break;
                                                }


                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Exception, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                        }

                        // Removes this account's existing rows so the Data entries replace them
                        // rather than duplicate them; this runs whenever ACCOUNT is present, even
                        // if Data is missing.
                        lock (infoDatas)
                        {
                            foreach (ContractInfoData data in infoDatas.ToList())
                            {
                                if (data.BrokerID == brokerid && data.InventorID == inventorid)
                                {
                                    infoDatas.Remove(data);
                                }
                            }
                        }
                    }
                    // Without ACCOUNT, rows are added with empty broker and investor IDs and an
                    // empty label.
                    if (jo_param["Data"] != null)
                    {
                        JArray ja_data = jo_param["Data"] as JArray;
                        if (ja_data != null)
                        {
                            // The foreach casts each element to JObject; an element that is not an
                            // object throws to the outer catch, and rows already added stay.
                            foreach (JObject jo_data in ja_data)
                            {
                                if (jo_data != null)
                                {
                                    // A missing Symbol or Notice becomes an empty string.
                                    string symbol = "";
                                    if (jo_data["Symbol"] != null)
                                    {
                                        symbol = jo_data["Symbol"].ToString();
                                    }
                                    string notice = "";
                                    if (jo_data["Notice"] != null)
                                    {
                                        notice = jo_data["Notice"].ToString();
                                    }

                                    ContractInfoData data = new ContractInfoData(brokerid, inventorid, showaccount, symbol, notice);
                                    lock (infoDatas)
                                    {
                                        ret = true;
                                        infoDatas.Add(data);
                                    }
                                }
                            }

                        }

                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            return ret;
        }



        /// <summary>
        /// Hooks the templated close button and title bar; each part is optional and is skipped
        /// when absent.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btn_close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                btn_close.Click += btn_close_Click;
            }

            Border bdr_title = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr_title != null)
            {
                bdr_title.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }
        /// <summary>
        /// Hides rather than closes, then hands focus back to the application's main window.
        /// </summary>
        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            Application.Current.MainWindow.Activate();
        }

        /// <summary>
        /// Lets the custom title bar move the window; DragMove throws when the left button is not
        /// down, and that exception is logged.
        /// </summary>
        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }



    }




}
