/*
 * Keeps one shared, static list of cover-shortage rows, shows it in a WPF data grid, and lets the
 * user send a cover-lock request for a single row. SetData takes a JSON payload and first drops
 * rows whose broker/investor pair is no longer among the logged-in connections. It then replaces
 * that account's rows with one CoverShortageData per entry in "Data". The account label on each
 * row is built from the TradeAccount lookups, both in SetData and again in UpdateBrokerName when
 * the framework sends the "UpdateBrokerName" message registered in the constructor. Closing only
 * hides the window, so the instance, its message registration and the shared list stay alive
 * between showings.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.ComponentModel;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace APPManager
{
    /// <summary>
    /// Interaction logic for CoverShortageWindow.xaml
    /// </summary>
    public partial class CoverShortageWindow : Window
    {
        /// <summary>
        /// Set to the most recently constructed instance in the constructor; it stays null until
        /// one is built.
        /// </summary>
        public static CoverShortageWindow self = null;
        /// <summary>
        /// Static, so every instance shows the same rows; it is bound as the grid's ItemsSource,
        /// and SetData locks it while removing or adding.
        /// </summary>
        public static ObservableCollection<CoverShortageData> shortageDatas = new ObservableCollection<CoverShortageData>();

        public CoverShortageWindow()
        {
            InitializeComponent();

            self = this;

            // The icon comes from the main window when one exists; only when that gives nothing is
            // AppLogo.ico loaded from the dictionaries path.
            if (Prop.MainWindow != null)
            {
                this.Icon = Prop.MainWindow.Icon;
            }
            if (this.Icon == null)
            {
                Uri iconUri = new Uri(Prop.AppDictionariesAPath + "Images\\AppLogo.ico", UriKind.RelativeOrAbsolute);
                this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);
            }

            // Hooks the custom close button and title bar if the template parts already exist; a
            // part that is not found yet is skipped, and WPF calls OnApplyTemplate again whenever
            // it applies a template.
            this.OnApplyTemplate();

            dataGrid.ItemsSource = shortageDatas;
            this.Loaded += CoverShortageWindow_Loaded;
            this.Closing += CoverShortageWindow_Closing;

            // The dark theme swaps in the BlackWindow style, which brings its own template and
            // therefore its own PART_Close and PART_TITLEBAR.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }

            // Without this registration OnFrameworkMessageEx is not reached for the
            // "UpdateBrokerName" group, and labels are only computed when data arrives.
            Func.RegisterMessage(this, "UpdateBrokerName");
        }

        /// <summary>
        /// Recomputes ShowAccount for every row using the same rule as SetData. The lookup key is
        /// "brokerid,inventorid". With more than one account in hash_trade_account the label is
        /// "&lt;brokerName or brokerid&gt; &lt;inventorid&gt;". Otherwise it uses the part before
        /// the comma of the first listed account that contains a comma. Example: broker "B1",
        /// investor "123", no broker name, list ["A9,x"] gives "B1 A9". Rows with no
        /// hash_trade_account entry keep their label. An exception ends the loop and is logged,
        /// leaving later rows unchanged.
        /// </summary>
        private void UpdateBrokerName()
        {
            try
            {
                foreach (var item in shortageDatas)
                {
                    string brokerid = item.BrokerID;
                    string inventorid = item.InventorID;

                    // This loop only writes trace output for keys ending in the investor id; it
                    // does not affect the label.
                    foreach (string key in SystemManager.TradeAccount.dict_account.Keys)
                    {
                        if (key.EndsWith(inventorid))
                        {
                            System.Diagnostics.Trace.WriteLine("dict_account key=" + key);
                        }
                    }

                    // The name stays empty when dict_account has no entry, and the label then
                    // falls back to the broker id.
                    string brokerName = "";
                    if (SystemManager.TradeAccount.dict_account.ContainsKey(brokerid + "," + inventorid))
                    {
                        brokerName = SystemManager.TradeAccount.dict_account[brokerid + "," + inventorid].brokerName;
                    }
                    if (SystemManager.TradeAccount.hash_trade_account.ContainsKey(brokerid + "," + inventorid))
                    {
                        System.Collections.Generic.List<string> accounts = SystemManager.TradeAccount.hash_trade_account[brokerid + "," + inventorid]
                            as System.Collections.Generic.List<string>;
                        if (accounts.Count > 1)
                        {
                            if (brokerName == "")
                            {
                                item.ShowAccount = brokerid + " " + inventorid;
                            }
                            else
                            {
                                item.ShowAccount = brokerName + " " + inventorid;
                            }
                        }
                        else
                        {
                            // This branch covers a list of zero or one account; an empty list, or
                            // entries without a comma, leave ShowAccount untouched.
                            foreach (string tmpAccount in accounts)
                            {
                                string[] splStrs = tmpAccount.Split(',');
                                if (splStrs.Length > 1)
                                {
                                    if (brokerName == "")
                                    {
                                        item.ShowAccount = brokerid + " " + splStrs[0];
                                    }
                                    else
                                    {
                                        item.ShowAccount = brokerName + " " + splStrs[0];
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns true only when at least one row was added. A payload with no usable "Data" still
        /// prunes rows and may remove the account's old rows, yet it returns false.
        /// </summary>
        public bool SetData(string param)
        {
            bool result = false;

            try
            {
                // Remove disconnect data
                try
                {
                    // Iterates over a ToList snapshot so that removing from the collection does
                    // not break the enumeration; any exception here is swallowed so that parsing
                    // still runs.
                    lock (shortageDatas)
                    {
                        foreach (var item in shortageDatas.ToList())
                        {
                            bool findInCtiList = false;
                            // A row is kept only if some logged-in connection has both the same
                            // BrokerID and the same InventorID.
                            foreach (SystemManager.ConnectionData connData in SystemManager.ConnectionWindow.connDatas_login)
                            {
                                if (connData.BrokerID == item.BrokerID && connData.InventorID == item.InventorID)
                                {
                                    findInCtiList = true;
                                }
                            }

                            if (!findInCtiList)
                            {
                                shortageDatas.Remove(item);
                            }
                        }
                            
                    }
                }
                catch (Exception)
                {
                }

                // The result is null for JSON arrays or scalars, and then nothing else happens;
                // malformed JSON throws and is logged by the outer catch.
                JObject jObject = JsonConvert.DeserializeObject(param) as JObject;
                if (jObject != null)
                {
                    string brokerid = "";
                    string inventorid = "";
                    string showAccount = "";
                    // ACCOUNT is read as "broker-investor": the broker is the text before the
                    // first '-' and the investor is the remainder. For example "B1-123-4" gives
                    // broker "B1" and investor "123-4". Without a '-', both ids stay empty and the
                    // raw ACCOUNT text becomes the label.
                    if (jObject["ACCOUNT"] != null)
                    {
                        showAccount = jObject["ACCOUNT"].ToString();
                        try
                        {
                            string[] spls = showAccount.Split('-');
                            if (spls.Length > 1)
                            {
                                brokerid = spls[0];
                                inventorid = showAccount.Replace(brokerid + "-", "");

                                string brokerName = "";
                                // The label rule is the same as in UpdateBrokerName, applied to
                                // the local showAccount instead of a row.
                                if (SystemManager.TradeAccount.dict_account.ContainsKey(brokerid + "," + inventorid))
                                {
                                    brokerName = SystemManager.TradeAccount.dict_account[brokerid + "," + inventorid].brokerName;
                                }
                                if (SystemManager.TradeAccount.hash_trade_account.ContainsKey(brokerid + "," + inventorid))
                                {
                                    System.Collections.Generic.List<string> accounts = SystemManager.TradeAccount.hash_trade_account[brokerid + "," + inventorid]
                                        as System.Collections.Generic.List<string>;
                                    if (accounts.Count > 1)
                                    {
                                        if (brokerName == "")
                                        {
                                            showAccount = brokerid + " " + inventorid;
                                        }
                                        else
                                        {
                                            showAccount = brokerName + " " + inventorid;
                                        }
                                    }
                                    else
                                    {
                                        foreach (string tmpAccount in accounts)
                                        {
                                            string[] splStrs = tmpAccount.Split(',');
                                            if (splStrs.Length > 1)
                                            {
                                                if (brokerName == "")
                                                {
                                                    showAccount = brokerid + " " + splStrs[0];
                                                }
                                                else
                                                {
                                                    showAccount = brokerName + " " + splStrs[0];
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        } 

                        // Removing the account's existing rows before adding the new ones makes
                        // each message a full replacement of that account's shortage list; when
                        // the ids are empty, this removes the rows whose ids are empty.
                        lock (shortageDatas)
                        {
                            foreach (var item in shortageDatas.ToList())
                            {
                                if (item.BrokerID == brokerid && item.InventorID == inventorid)
                                {
                                    shortageDatas.Remove(item);
                                }
                            }
                        }
                    }
                     
                    // When the top-level ACCOUNT is missing, the rows are added with empty ids and
                    // an empty label, and no earlier rows for any account are replaced.
                    if (jObject["Data"] != null)
                    {
                        JArray dataObj = jObject["Data"] as JArray;
                        if (dataObj != null)
                        {
                            // Each element is cast to JObject, so a non-object element throws; the
                            // outer catch logs it, and the rows added before that element stay in
                            // the list.
                            foreach (JObject entry in dataObj)
                            {
                                if (entry != null)
                                {
                                    // Each missing field defaults to an empty string, and present
                                    // values are taken through ToString, so numbers arrive as
                                    // their text.
                                    string type = "";
                                    if (entry["TYPE"] != null)
                                    {
                                        type = entry["TYPE"].ToString();
                                    }
                                    if (entry["ACCOUNT"] != null)
                                    {
                                        entry["ACCOUNT"].ToString();
                                    }
                                    string stk_id = "";
                                    if (entry["STK_ID"] != null)
                                    {
                                        stk_id = entry["STK_ID"].ToString();
                                    }
                                    string lock_amount = "";
                                    if (entry["LOCK_AMOUNT"] != null)
                                    {
                                        lock_amount = entry["LOCK_AMOUNT"].ToString();
                                    }
                                    string short_amount = "";
                                    if (entry["SHORT_AMOUNT"] != null)
                                    {
                                        short_amount = entry["SHORT_AMOUNT"].ToString();
                                    }
                                    string preshort_amount = "";
                                    if (entry["PRESHORT_AMOUNT"] != null)
                                    {
                                        preshort_amount = entry["PRESHORT_AMOUNT"].ToString();
                                    }
                                    string notice = "";
                                    if (entry["NOTICE"] != null)
                                    {
                                        notice = entry["NOTICE"].ToString();
                                    }

                                    // Broker, investor and label come from the top-level ACCOUNT,
                                    // so every row from one payload shares them.
                                    CoverShortageData shortage = new CoverShortageData(type, brokerid, inventorid, showAccount, 
                                        stk_id, lock_amount, short_amount, preshort_amount, notice);
                                    lock (shortageDatas)
                                    {
                                        result = true;
                                        shortageDatas.Add(shortage);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Cancelling the close and hiding instead keeps this instance, with its bindings and
        /// registration, ready to be shown again.
        /// </summary>
        private void CoverShortageWindow_Closing(object sender, CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        private void CoverShortageWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region OnFrameworkMessageEx
        /// <summary>
        /// Only the "UpdateBrokerName" group is acted on; a null Group throws on ToString, and the
        /// exception is logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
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
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Wires up the template's custom chrome: PART_Close hides the window and PART_TITLEBAR
        /// lets the user drag it; either part may be absent, in which case it is skipped.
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

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            // After hiding, focus goes back to the application's main window.
            Application.Current.MainWindow.Activate();
        }

        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left mouse button is down; that exception is logged
                // instead of being propagated.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends a COVER_LOCK query for the row held in the button's Tag. The account is rebuilt as
        /// "broker-investor", the same shape SetData parses from ACCOUNT. PRESHORT_AMOUNT becomes
        /// the volume: STK_ID "ABC" with "1000" gives "SYMBOL=ABC&amp;VOLUME=1000", and non-numeric
        /// text gives VOLUME=0. A sender that is not a Button causes a null dereference, which the
        /// catch logs.
        /// </summary>
        private void btn_cover_lock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn.Tag != null)
                {
                    CoverShortageData tmpData = btn.Tag as CoverShortageData;
                    if (tmpData != null)
                    {
                        int i = 0;
                        int.TryParse(tmpData.PRESHORT_AMOUNT, out i);
                        string account = tmpData.BrokerID + "-" + tmpData.InventorID;
                        string param = "SYMBOL=" + tmpData.STK_ID + "&VOLUME=" + i;
                        // When no QuoteAPI is available, nothing is sent and only an INFO line is
                        // logged.
                        if (MainContent.QuoteAPI != null)
                        {
                            MainContent.QuoteAPI.GeneralQuery(0, "COVER_LOCK", param, 1, account);
                            Func.SystemLogger(Define.LogStatus.INFO, this, "[btn_cover_lock_Click] " +
                                "QuoteAPI.GeneralQuery COVER_LOCK " + param + " " + account);
                        }
                        else
                        {
                            Func.SystemLogger(Define.LogStatus.INFO, this, "[btn_cover_lock_Click] QuoteAPI is null");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// One grid row. The property setters raise PropertyChanged so the bound cells refresh, while
    /// the constructor writes the fields directly and raises nothing.
    /// </summary>
    public class CoverShortageData : INotifyPropertyChanged
    {
        private string _TYPE = "";
        private string _BrokerID = "";
        private string _InventorID = "";
        private string _ShowAccount = "";
        private string _STK_ID = "";
        private string _LOCK_AMOUNT = "";
        private string _SHORT_AMOUNT = "";
        private string _PRESHORT_AMOUNT = "";
        private string _NOTICE = "";

        /// <summary>
        /// The constructor sets this to the row itself, so dataobj returns the row unless it is
        /// reassigned.
        /// </summary>
        private object _dataobj;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is copied nowhere, so this checks and raises it directly on the current
        /// subscribers.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Always reads as empty, and assignments are ignored.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set { }
        }

        public string BrokerID
        {
            get { return this._BrokerID; }
            set
            {
                this._BrokerID = value;
                this.Notify("BrokerID");
            }
        }

        public string InventorID
        {
            get { return this._InventorID; }
            set
            {
                this._InventorID = value;
                this.Notify("InventorID");
            }
        }

        public string ShowAccount
        {
            get { return this._ShowAccount; }
            set
            {
                this._ShowAccount = value;
                this.Notify("ShowAccount");
            }
        }

        public string STK_ID
        {
            get { return this._STK_ID; }
            set
            {
                this._STK_ID = value;
                this.Notify("STK_ID");
                // PRODUCT is derived from STK_ID, so bound PRODUCT cells are told to re-read as
                // well.
                this.Notify("PRODUCT");
            }
        }

        public string LOCK_AMOUNT
        {
            get { return this._LOCK_AMOUNT; }
            set
            {
                this._LOCK_AMOUNT = value;
                this.Notify("LOCK_AMOUNT");
            }
        }

        public string SHORT_AMOUNT
        {
            get { return this._SHORT_AMOUNT; }
            set
            {
                this._SHORT_AMOUNT = value;
                this.Notify("SHORT_AMOUNT");
            }
        }

        public string PRESHORT_AMOUNT
        {
            get { return this._PRESHORT_AMOUNT; }
            set
            {
                this._PRESHORT_AMOUNT = value;
                this.Notify("PRESHORT_AMOUNT");
            }
        }

        public string NOTICE
        {
            get { return this._NOTICE; }
            set
            {
                this._NOTICE = value;
                this.Notify("NOTICE");
            }
        }
        
        /// <summary>
        /// Shows the symbol name from GetSymbolName and falls back to the raw STK_ID when the id is
        /// empty or no name is returned; the setter discards values.
        /// </summary>
        public string PRODUCT
        {
            get
            {
                if (STK_ID != "")
                {
                    string nm = TCoreAPI.Util.GetSymbolName(STK_ID);
                    if (nm != "")
                    {
                        return nm;
                    }
                }
                return STK_ID;
            }
            set
            {
            }
        }

        public object dataobj
        {
            get { return this._dataobj; }
            set { this._dataobj = value; }
        }

        /// <summary>
        /// The type argument is kept only in _TYPE, which has no public property in this class.
        /// </summary>
        public CoverShortageData(string type, string brokerid, string inventorid, string showaccount,
            string stk_id, string lock_amount, string short_amount, string preshort_amount, string notice)
        {
            this._dataobj = this;
            this._TYPE = type;
            this._BrokerID = brokerid;
            this._InventorID = inventorid;
            this._ShowAccount = showaccount;
            this._STK_ID = stk_id;
            this._LOCK_AMOUNT = lock_amount;
            this._SHORT_AMOUNT = short_amount;
            this._PRESHORT_AMOUNT = preshort_amount;
            this._NOTICE = notice;
        }
    }
}
