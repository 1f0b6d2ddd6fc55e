/*
 * Lets the user view and edit, per broker account, how each symbol group converts to a market
 * order: order type, time in force, tick enable and tick value. ReadDefaultINI loads
 * MarketConvertSetting_default.ini, whose "ALL" section is the master list of symbol groups and
 * their allowed order types. ReadINI then loads the per-account values saved in
 * MarketConvertSetting.ini. Selecting an account in comboBox_account fills the grid, either from
 * saved values (LoadSetting) or from the defaults (LoadDefaultSetting). Edits are debounced
 * through AddSaveQueue into SaveSetting, which writes the INI file and pushes the values through
 * TradeAdvAPI.SetTradeCustom. After a save, a deletion or a restore, a one-shot timer publishes
 * App_MarketConvertUpdate.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using static APPManager.MainContent;
using System.Data;
using APPManager.SystemManager;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// MarketConvertSetting.xaml 的互動邏輯
    /// </summary>
    public partial class MarketConvertSetting : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set to the most recently constructed instance, so static code can reach it.
        /// </summary>
        public static MarketConvertSetting self = null;

        /// <summary>
        /// True only between the Loaded and Unloaded events; together with IsLoaded, it stops the
        /// change handlers from queuing saves while the control is not on screen.
        /// </summary>
        bool m_loaded = false;

        //20230921 add 用來讀取market_ini檔的*default.ini, 當沒有資料的時候的setting
        public static Dictionary<string, Dictionary<string, string>> dict_acc_setting_default = new Dictionary<string, Dictionary<string, string>>();

        //20230921 需求: 透過修改ini檔, 讓client可以用特定帳號產生特定商品類別的商品
        Dictionary<string, List<int>> dict_symbol_orderTypeList = new Dictionary<string, List<int>>();

        //20240306 記錄選到哪個帳號
        string select_broker_acc = "";

        /// <summary>
        /// One-shot timer that runs MarketConvertUpdate one second after a restore, save or delete;
        /// MarketConvertUpdate disposes it and sets it to null, so the next request creates a new
        /// one.
        /// </summary>
        System.Threading.Timer timer;

        /// <summary>
        /// Rows built from the default "ALL" section, in file order; for the "ALL" account these
        /// same objects are shown, and other accounts get copies made by NewRow.
        /// </summary>
        List<MarketSettingData> settingDatas_all = new List<MarketSettingData>();
        /// <summary>
        /// The collection bound to dataGrid; it is cleared and refilled on every account switch,
        /// and SaveSetting persists its contents for the selected account.
        /// </summary>
        ObservableCollection<MarketSettingData> settingDatas = new ObservableCollection<MarketSettingData>();

        /// <summary>
        /// Section name (account, or "ALL") to symbol key to the saved string
        /// "Name,OrderType,TimeInForce,EnableTick,Tick"; ReadINI only adds or replaces entries, so
        /// DeleteAccount removes the account key itself.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> dict_acc_setting = new Dictionary<string, Dictionary<string, string>>();

        //20241205 Add:儲存時加入間隔
        public System.Threading.Timer saveTimer;
        bool m_unloaded = true;
        /// <summary>
        /// Makes Reload run only on the first Loaded event; later reloads of the control keep the
        /// current grid.
        /// </summary>
        bool fistLoaded = true;
        /// <summary>
        /// Each pending edit adds one token; SaveSetting only checks whether any are present and
        /// clears them, so many edits in one second collapse into a single save.
        /// </summary>
        Queue<string> saveQueue = new Queue<string>();
        #region init
        public MarketConvertSetting()
        {
            InitializeComponent();
            self = this;
            dataGrid.ItemsSource = settingDatas;
            // The defaults must be read first, because ReadINI drops saved symbols that the
            // default "ALL" section does not list.
            ReadDefaultINI();
            ReadINI();
            Loaded += MarketConvertSetting_Loaded;
            Unloaded += MarketConvertSetting_Unloaded;
        }

        /// <summary>
        /// Clears m_loaded so that selection changes raised while the control is detached do not
        /// queue saves.
        /// </summary>
        private void MarketConvertSetting_Unloaded(object sender, RoutedEventArgs e)
        {
            m_loaded = false;
            m_unloaded = true;
            Trace.WriteLine("MarketConvertSetting_Unloaded");
        }

        /// <summary>
        /// Handles the account picker. The "+" entry opens a dialog to add an account; any other
        /// entry loads its rows. Changing SelectedIndex inside this handler raises it again, so the
        /// nested call does the loading for the new selection.
        /// </summary>
        private void ComboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBox_account.SelectedItem == null)
                    return;
                if (comboBox_account.SelectedItem != null)
                {
                    var cbi = comboBox_account.SelectedItem as ComboBoxItem;
                    if (cbi != null && cbi.Tag != null)
                    {
                        // An item without a Tag leaves select_broker_acc at its previous value.
                        select_broker_acc = cbi.Tag.ToString();//記錄broker account

                    }
                    if (select_broker_acc == "+")
                    {
                        var window = new SelectTradeAlertAccountWindow();
                        Window ownerWindow = Window.GetWindow(this);

                        if (ownerWindow != null)
                        {
                            window.Owner = ownerWindow;
                        }

                        // ShowDialog blocks until the dialog closes; a null DialogResult leaves
                        // the "+" item selected.
                        window.ShowDialog();
                        if (window.DialogResult != null)
                        {
                            if (window.DialogResult == true)
                            {
                                if (!string.IsNullOrEmpty(window.select_broker_acc))
                                {
                                    int idx = -1;
                                    // Looks for an existing item whose Tag equals the chosen
                                    // account, so the same account is never added twice.
                                    foreach (var item in comboBox_account.Items)
                                    {
                                        var cbi2 = item as ComboBoxItem;
                                        if (cbi2 != null && cbi2.Tag.ToString() == window.select_broker_acc)
                                        {
                                            idx = comboBox_account.Items.IndexOf(item);
                                            break;
                                        }
                                    }
                                    if (idx < 0)
                                    {
                                        ComboBoxItem new_cbi = new ComboBoxItem();
                                        new_cbi.Content = window.select_account_name;
                                        new_cbi.Tag = window.select_broker_acc;
                                        // Inserting at Count - 1 places the new account before the
                                        // current last item, which keeps that last entry (kept
                                        // with "ALL" by Reload) at the end of the list.
                                        idx = comboBox_account.Items.Count - 1;
                                        comboBox_account.Items.Insert(idx, new_cbi);
                                        // This raises SelectionChanged again; the nested call
                                        // stores the new Tag and, because the account has no saved
                                        // section yet, loads defaults.
                                        comboBox_account.SelectedIndex = idx;
                                        // Loads defaults for the new account again here, then
                                        // queues a save, so the account gets its own INI section
                                        // and appears in dict_acc_setting after the save.
                                        LoadDefaultSetting();
                                        select_broker_acc = window.select_broker_acc;//記錄broker account
                                        AddSaveQueue();
                                    }
                                    else
                                    {
                                        comboBox_account.SelectedIndex = idx;
                                    }
                                }
                                else
                                {
                                    // Both the empty-account and the cancel paths fall back to
                                    // "ALL" at index 0, so "+" never stays selected.
                                    comboBox_account.SelectedIndex = 0;
                                }
                            }
                            else
                            {
                                comboBox_account.SelectedIndex = 0;
                            }
                        }
                    }
                    else
                    {
                        // grid_buttons can still be null if this fires while the XAML is being
                        // loaded; the delete buttons are hidden for "ALL", so that section cannot
                        // be deleted from here.
                        if (grid_buttons != null)
                        {
                            if (select_broker_acc != "ALL")
                                grid_buttons.Visibility = Visibility.Visible;//刪除按鈕
                            else
                                grid_buttons.Visibility = Visibility.Collapsed;//刪除按鈕
                        }

                        //有讀取到Setting就讀取setting 沒有讀取到則讀取default  20241016 mod: 更改delete機制
                        if (dict_acc_setting.ContainsKey(select_broker_acc))
                        {
                            // A saved section exists, so default rows are built first and the
                            // saved values are then applied on top of them; otherwise only the
                            // defaults are shown.
                            LoadSetting();
                        }
                        else
                        {
                            LoadDefaultSetting();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region event
        /// <summary>
        /// Sets the loaded flags before Reload, so selection changes raised during the first Reload
        /// are allowed to queue saves.
        /// </summary>
        private void MarketConvertSetting_Loaded(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("MarketConvertSetting_Loaded");
            m_loaded = true;
            m_unloaded = false;
            if (fistLoaded)
            {
                fistLoaded = false;
                Reload();
            }

        }
        /// <summary>
        /// Rebuilds the account list and the master row list from the INI files. It can be called
        /// again later to pick up file changes without recreating the control.
        /// </summary>
        public void Reload()
        {
            try
            {
                settingDatas.Clear();
                settingDatas_all.Clear();
                // ToList takes a copy so that items can be removed while iterating; only "ALL" and
                // "+" survive, and every account is added back below.
                foreach (var cb in comboBox_account.Items.Cast<ComboBoxItem>().ToList())
                {
                    if (cb.Tag.ToString() != "ALL" && cb.Tag.ToString() != "+")
                        comboBox_account.Items.Remove(cb);
                }

                // Re-reads the saved file; accounts added since the constructor appear, but
                // sections removed from the file stay in dict_acc_setting because ReadINI never
                // removes keys.
                ReadINI();

                foreach (var acc in dict_acc_setting.Keys.ToList())
                {
                    if (acc == "ALL")
                        continue;
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Tag = acc;
                    if (TradeAccount.dict_showName.ContainsKey(acc))
                        cbi.Content = TradeAccount.dict_showName[acc];
                    else
                        cbi.Content = acc;
                    // Each account is inserted at index 1, so accounts appear in reverse
                    // dictionary order; for example, keys A then B end up as ALL, B, A.
                    comboBox_account.Items.Insert(1, cbi);//Insert在ALL的下面
                }
                comboBox_account.SelectedIndex = 0;
                // Only the default "ALL" section provides grid rows; other default sections are
                // used by RestoreMarketConvertSetting alone.
                foreach (var acc in dict_acc_setting_default.Keys.ToList())
                {
                    if (acc != "ALL")
                        continue;
                    foreach (var oa in dict_acc_setting_default[acc].Keys.ToList())
                    {
                        // The first comma field is the row's type name; for example, "F,100:1:0:5"
                        // gives symbol_type "F". A key whose first field is empty gets no row.
                        var ss = dict_acc_setting_default[acc][oa].Split(',');
                        string symbol_type = "";
                        if (ss.Length > 0)
                        {
                            symbol_type = ss[0];
                        }
                        if (symbol_type != "")
                        {
                            MarketSettingData m = new MarketSettingData(oa, symbol_type);
                            settingDatas_all.Add(m);
                            settingDatas.Add(m);
                        }
                    }
                }
                comboBox_account.SelectedIndex = -1;
                comboBox_account.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        /// <summary>
        /// Fills dict_acc_setting_default from every section of the default file, then builds the
        /// allowed order-type list for each "ALL" symbol.
        /// </summary>
        private void ReadDefaultINI()
        {
            try
            {
                string ini_file = Prop.AppRootPath + "MarketConvertSetting_default.ini";
                if (File.Exists(ini_file))
                {
                    string[] sections = Common.ReadSections(ini_file);
                    // A file with no sections, or a missing file, skips loading; because the
                    // dictionaries are static, data from an earlier instance stays in place.
                    if (sections == null)
                        return;
                    foreach (string oc in sections)
                    {
                        Dictionary<string, string> oa = new Dictionary<string, string>();
                        string[] keys = Common.ReadKeys(oc, ini_file);
                        // A section whose keys cannot be read is not added at all.
                        if (keys != null)
                        {
                            foreach (string code in keys)
                            {
                                string value = Common.ReadValue(oc, code, ini_file);
                                oa[code] = value;
                            }
                            dict_acc_setting_default[oc] = oa;
                        }
                    }
                }
                // This runs even when the file is missing, using whatever the static dictionary
                // already holds.
                if (dict_acc_setting_default.ContainsKey("ALL"))
                {
                    foreach (var oa in dict_acc_setting_default["ALL"].Keys)
                    {
                        // The split count of 2 keeps any later commas inside the option part, so
                        // bracketed lists such as "[1,2]" survive.
                        var ss = dict_acc_setting_default["ALL"][oa].Split(new[] { ',' }, 2);
                        int order_type = -1;
                        List<int> ary_order = new List<int>();
                        if (ss.Length > 1)
                        {
                            // Options are separated by '+'; only the integer before the first ':'
                            // of each option is kept. For example, "100:1:0:5+10:2:0:3" gives
                            // [100, 10], and an option whose first part is not an integer is
                            // skipped.
                            var vv = ss[1].Split('+');
                            foreach (var ov in vv)
                            {
                                var oo = ov.Split(':');
                                if (oo.Length > 0)
                                {
                                    if (int.TryParse(oo[0], out order_type))
                                        ary_order.Add(order_type);
                                }
                            }
                        }
                        // A value without a comma produces an empty list, which
                        // SetOrderTypeVisibility ignores.
                        dict_symbol_orderTypeList[oa] = ary_order;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Loads each account section of the saved file into dict_acc_setting, with the same
        /// key-reading steps as the default file.
        /// </summary>
        private void ReadINI()
        {
            try
            {
                string ini_file = Prop.AppRootPath + "MarketConvertSetting.ini";
                if (File.Exists(ini_file))
                {
                    string[] ary_acc_no = Common.ReadSections(ini_file);
                    if (ary_acc_no == null)
                        return;
                    foreach (string oc in ary_acc_no)
                    {
                        Dictionary<string, string> oa = new Dictionary<string, string>();
                        string[] keys = Common.ReadKeys(oc, ini_file);
                        if (keys != null)
                        {
                            foreach (string code in keys)
                            {
                                // When the defaults have no "ALL" section, every saved key is
                                // kept. The key dropped here is never copied into oa, so it is
                                // also absent from dict_acc_setting.
                                if (dict_acc_setting_default.ContainsKey("ALL") && !dict_acc_setting_default["ALL"].ContainsKey(code))
                                {
                                    //20231130 若在MarketConvertSetting找到Market_default找不到的symbol則移除
                                    Common.WriteString(oc, code, null, ini_file);
                                }
                                else
                                {
                                    string value = Common.ReadValue(oc, code, ini_file);
                                    oa[code] = value;
                                }
                            }
                            // A section's dictionary is replaced as a whole, so keys removed from
                            // the file disappear from that account's entry.
                            dict_acc_setting[oc] = oa;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Pushes the market-convert values for every account and symbol to TradeAdvAPI. Defaults
        /// are applied first and saved values second, so a saved value replaces the default for the
        /// same account and symbol. A topic is then published one second later.
        /// </summary>
        public void RestoreMarketConvertSetting()
        {
            try
            {

                // TradeAdvAPI comes from MainContent through the static import; without it nothing
                // is pushed and no update topic is scheduled.
                if (TradeAdvAPI == null)
                {
                    Func.SystemLogger(Define.LogStatus.Info, Application.Current, "[RestoreMarketConvertSetting] TradeAdvAPI is null");
                    return;
                }
                // Account to single symbol to a compact JSON string with MarketOrderType,
                // MarketTimeInForce and MarketTick.
                Dictionary<string, Dictionary<string, string>> dict_acc = new Dictionary<string, Dictionary<string, string>>();

                // Every default section is used here, not only "ALL", so default sections named
                // after accounts also push values.
                foreach (var acc in dict_acc_setting_default.Keys.ToList())
                {
                    foreach (var symbols in dict_acc_setting_default[acc].Keys.ToList())
                    {
                        // Only the first '+' option is used. For example, "A,100:[2,3]:0:5" gives
                        // parts "100", "[2,3]", "0" and "5": order type 100, time in force "2"
                        // after the brackets are stripped and the first entry taken, and tick 5.
                        // The third part is not used.
                        var ss = dict_acc_setting_default[acc][symbols].Split(new[] { ',' }, 2);
                        string order_type = "";
                        string time_in_force = "";
                        string tick = "";
                        // A value without a comma has no option part, so it gets an empty array
                        // and is skipped by the empty check below.
                        var ot = ss.Length > 1 ? ss[1].Split('+') : new string[0];
                        if (ot.Length > 0)
                        {
                            var vv = ot[0].Split(':');
                            if (vv.Length >= 4)
                            {
                                order_type = vv[0];
                                time_in_force = vv[1];
                                tick = vv[3];
                                if (time_in_force.Contains("["))
                                    time_in_force = time_in_force.Replace("[", "").Replace("]", "").Split(',')[0];//如果還選到limit or嚴格[all, ioc, fok] 則取第一個
                            }
                        }
                        // Any of the three missing skips the key; nothing is pushed for it.
                        if (order_type == "" || time_in_force == "" || tick == "")
                            continue;
                        // A key can list several symbols separated by commas, and each one gets
                        // the same JSON; empty pieces from trailing commas are skipped.
                        foreach (var symbol in symbols.Split(','))
                        {
                            if (symbol == "")
                                continue;
                            string oa = new JObject(){
                                {"MarketOrderType", order_type},
                                {"MarketTimeInForce", time_in_force},
                                {"MarketTick", tick}
                                    }.ToString(Formatting.None);
                            if (!dict_acc.ContainsKey(acc))
                            {
                                Dictionary<string, string> oc = new Dictionary<string, string>();
                                dict_acc[acc] = oc;
                            }
                            dict_acc[acc][symbol] = oa;
                        }
                    }
                }
                foreach (var acc in dict_acc_setting.Keys.ToList())
                {
                    foreach (var symbols in dict_acc_setting[acc].Keys.ToList())
                    {
                        // Saved values use the SaveSetting layout
                        // "Name,OrderType,TimeInForce,EnableTick,Tick". EnableTick at index 3 is
                        // not pushed, and fewer than five fields skips the key.
                        var ss = dict_acc_setting[acc][symbols].Split(',');
                        string order_type = "";
                        string time_in_force = ""; ;
                        string tick = ""; ;
                        if (ss.Length >= 5)
                        {
                            order_type = ss[1];
                            time_in_force = ss[2];
                            tick = ss[4];
                        }
                        if (order_type == "" || time_in_force == "" || tick == "")
                            continue;
                        // The comma split of the key is the same as in the defaults pass, so saved
                        // and default values line up by symbol.
                        foreach (var symbol in symbols.Split(','))
                        {
                            if (symbol == "")
                                continue;
                            string oa = new JObject(){
                                {"MarketOrderType", order_type},
                                {"MarketTimeInForce", time_in_force},
                                {"MarketTick", tick}
                                    }.ToString(Formatting.None);
                            if (!dict_acc.ContainsKey(acc))
                            {
                                Dictionary<string, string> oc = new Dictionary<string, string>();
                                dict_acc[acc] = oc;
                            }
                            dict_acc[acc][symbol] = oa;
                        }
                    }
                }
                // Each account and symbol pair is sent once, carrying whichever value was written
                // last.
                foreach (var acc in dict_acc.Keys.ToList())
                {
                    foreach (var symbol in dict_acc[acc].Keys.ToList())
                    {
                        var info = dict_acc[acc][symbol];
                        TradeAdvAPI.SetTradeCustom(acc, symbol, info);
                        Func.SystemLogger(Define.LogStatus.Info, Application.Current, "[RestoreMarketConvertSetting] SetTradeCustom " + acc + " " + symbol + " " + info);
                    }
                }
                // Restarts or creates the one-shot timer, so several calls within a second lead to
                // one topic publish.
                if (timer == null)
                {
                    timer = new System.Threading.Timer(MarketConvertUpdate, null, 1000, 0);//read later
                }
                else
                {
                    timer.Change(1000, 0);//read later
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, "MarketConvertSetting", ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// The row's ComboBox Tag holds its MarketSettingData, and each item's Tag holds the order
        /// type as a string. A non-numeric Tag leaves the row unchanged but still queues a save.
        /// </summary>
        private void comboBox_orderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var comboBox = sender as ComboBox;
                if (comboBox.SelectedItem == null)
                    return;
                // Throws if the item is not a ComboBoxItem or has no Tag; the catch logs it and
                // the save check below still runs.
                string s = (comboBox.SelectedItem as ComboBoxItem).Tag.ToString();
                int order_type = -1;
                if (int.TryParse(s, out order_type))
                {
                    MarketSettingData md = comboBox.Tag as MarketSettingData;
                    if (md != null)
                    {
                        md.OrderType = order_type;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // The row value is updated even when not loaded; only the save is skipped.
            if (!m_loaded)
                return;
            if (!IsLoaded)
                return;
            AddSaveQueue();
        }

        /// <summary>
        /// Only queues a save; this handler does not copy the time-in-force value into the row
        /// itself.
        /// </summary>
        private void comboBox_TIF_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_loaded)
                return;
            if (!IsLoaded)
                return;
            AddSaveQueue();
        }
        /// <summary>
        /// Only queues a save, under the same loaded checks as the other editors.
        /// </summary>
        private void intUpDown_tick_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!m_loaded)
                return;
            if (!IsLoaded)
                return;
            AddSaveQueue();
        }
        /// <summary>
        /// Clears every selection at once, so rows never show as selected; the nested event raised
        /// with index -1 sets -1 again and stops there.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            dataGrid.SelectedIndex = -1;
        }
        private void ChangeSettingByOrderType()
        {
            try
            {
                foreach (var d in settingDatas)
                {
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 20231001需求: 當某個帳號不支援選到的有效類別時，改用該帳號支援的有效類別
        /// </summary>
        private void CheckTimeIfForceIsVaild()
        {
            try
            {
                // If a row's current time in force has its option collapsed, it moves to the first
                // visible option in the order 1, 2, 3. For example, TimeInForce 1 with option 1
                // collapsed and option 2 visible becomes 2. If none is visible, the value stays
                // but a save is still queued.
                bool changed = false;
                foreach (var d in settingDatas)
                {
                    if ((d.TimeInForceVisibility_1 == Visibility.Collapsed && d.TimeInForce == 1)
                    || (d.TimeInForceVisibility_2 == Visibility.Collapsed && d.TimeInForce == 2)
                    || (d.TimeInForceVisibility_3 == Visibility.Collapsed && d.TimeInForce == 3))
                    {
                        //由L>=IOC>=FOK>=ROD轉換
                        if (d.TimeInForceVisibility_1 == Visibility.Visible)
                        {
                            d.TimeInForce = 1;
                        }
                        else if (d.TimeInForceVisibility_2 == Visibility.Visible)
                        {
                            d.TimeInForce = 2;
                        }
                        else if (d.TimeInForceVisibility_3 == Visibility.Visible)
                        {
                            d.TimeInForce = 3;
                        }
                        changed = true;
                    }
                }
                if (changed)
                {
                    AddSaveQueue();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 20231001需求: 某個帳號6A預設的方式會造成原本正常的單無法送出 所以判斷原本用第一個orderType
        /// 20231019 mod: 只要是該帳號不支援的OrderType, 則不管是哪一種都使用第一個orderType
        /// </summary>
        private void CheckOrderTypeIsVaild()
        {
            try
            {
                // Only the six listed codes are checked; any other value, including the -1 that
                // LoadSetting uses for an unreadable value, is left alone.
                bool changed = false;
                foreach (var d in settingDatas)
                {
                    // && binds tighter than ||, so each line reads "not allowed and currently
                    // selected".
                    if (!d.list_orderType.Contains(100) && d.OrderType == 100
                        || !d.list_orderType.Contains(10) && d.OrderType == 10
                        || !d.list_orderType.Contains(11) && d.OrderType == 11
                        || !d.list_orderType.Contains(22) && d.OrderType == 22
                        || !d.list_orderType.Contains(23) && d.OrderType == 23
                        || !d.list_orderType.Contains(101) && d.OrderType == 101)
                    {
                        //20240909 不使用各帳號不支援的OrderType 原廠API 也是沿用L>=BO>=F
                        if (d.list_orderType.Contains(100))
                        {
                            // The fallback order is 100, 10, 11, 22, 23, 101. For example, list
                            // [10, 22] with OrderType 11 becomes 10. If the list holds none of
                            // them, the value is kept but a save is still queued.
                            d.OrderType = 100;
                        }
                        else if (d.list_orderType.Contains(10))
                        {
                            d.OrderType = 10;
                        }
                        else if (d.list_orderType.Contains(11))
                        {
                            d.OrderType = 11;
                        }
                        else if (d.list_orderType.Contains(22))
                        {
                            d.OrderType = 22;
                        }
                        else if (d.list_orderType.Contains(23))
                        {
                            d.OrderType = 23;
                        }
                        else if (d.list_orderType.Contains(101))
                        {
                            d.OrderType = 101;
                        }
                        changed = true;
                    }
                }
                if (changed)
                {
                    AddSaveQueue();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 20231002 需要根據不同的各個session去判斷下拉欄要顯示的orderType(有效類別)
        /// </summary>
        private void SetOrderTypeVisibility()
        {
            try
            {
                foreach (var d in settingDatas)
                {
                    // Rows for symbols missing from the default "ALL" options, or with an empty
                    // option list, keep the order types set up by their constructor.
                    if (dict_symbol_orderTypeList.ContainsKey(d.Symbol))
                    {
                        if (dict_symbol_orderTypeList[d.Symbol].Count > 0)
                        {
                            //20230927 Add 讀Market_default的時候 如果有需要客製化商品類型的有效類別的時候(ex: F): 將該商品類型的值用list記錄起來
                            //20230927 Add 到執行LoadSesssion的時候，loop出Symbol裡面含有活動session的代號，只顯示表單上被選到的有效類別，如果是沒有被選到的停用下拉選單(ex: BO)，可油預設值可查看
                            d.OrderType = dict_symbol_orderTypeList[d.Symbol][0];//快捷轉市價預設第一個
                            // The allowed list is copied rather than shared, so changing it later
                            // on a row does not change dict_symbol_orderTypeList.
                            d.list_orderType.Clear();
                            foreach (var oi in dict_symbol_orderTypeList[d.Symbol])
                            {
                                d.list_orderType.Add(oi);
                            }
                            // The first allowed type is set before the list is replaced;
                            // LoadSetting then overwrites OrderType with the saved value when one
                            // exists.
                            d.SetOrderTypeVisibility();//要重新set一次SetOrder...()
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Creates a row for one account, built like the matching ALL row.
        /// </summary>
        private MarketSettingData NewRow(MarketSettingData item)
        {
            // Each account gets fresh row objects, so editing an account never changes the shared
            // "ALL" rows; every row in settingDatas_all comes from the "ALL" section, so the
            // lookup key is present.
            return new MarketSettingData(item.Symbol, dict_acc_setting_default["ALL"][item.Symbol].Split(',')[0]);
        }
        /// <summary>
        /// 20240306 Add:新增帳號一開始combobox空白  讀外面的預設的market setting檔
        /// </summary>
        private void LoadDefaultSetting()
        {
            try
            {
                //先清掉再重新讀取
                string symbols = "";
                // Shows the default rows for the selected account. An account missing from
                // TradeAccount.dict_orderExchange, or one with an empty entry, ends up with an
                // empty grid.
                settingDatas.Clear();
                // For "ALL" the shared master rows are shown directly, so edits persist in memory
                // across account switches until Reload.
                if (select_broker_acc == "ALL")
                {
                    //增跑一個記錄ALL All 的setting
                    foreach (var item in settingDatas_all)
                    {
                        settingDatas.Add(item);
                    }
                }
                else if (TradeAccount.dict_orderExchange.ContainsKey(select_broker_acc))
                {
                    // The exchange list is ':'-separated and compared with the third '.'-separated
                    // part of each symbol key. For example, a key "a.b.X" matches when the list
                    // contains "X".
                    symbols = TradeAccount.dict_orderExchange[select_broker_acc];
                    if (symbols != null && symbols != "")
                    {
                        List<string> symbol_list = symbols.Split(':').ToList();
                        foreach (var item in settingDatas_all)
                        {
                            // A key with fewer than three dot-separated parts throws here; the
                            // catch logs it and leaves the grid partly filled.
                            string s1 = item.Symbol.Split('.')[2];
                            if (symbol_list.Contains(s1))
                            {
                                settingDatas.Add(NewRow(item));
                            }
                        }
                    }
                }
                //當選到某個商品的時候，要剔除orderType(又只有這個商品host沒有設定，該client有設定時，會導致界面上出現空的，所以要再剃除一次)
                SetOrderTypeVisibility();//20231018 7/18需求相關: 計算完要剔除orderType, 所有的重新判斷
                // Only the order type is checked here; time in force is not adjusted on the
                // defaults path.
                CheckOrderTypeIsVaild();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 20240306重新切換帳號時判斷該帳號是否需要載入setting檔
        /// </summary>
        private void LoadSetting()
        {
            try
            {
                //先清掉再重新讀取
                string s = "";
                // Builds the same rows as LoadDefaultSetting, then applies the saved values for
                // the account on top of them.
                settingDatas.Clear();
                if (select_broker_acc == "ALL")
                {
                    //增跑一個記錄ALL All 的setting
                    foreach (var item in settingDatas_all)
                    {
                        settingDatas.Add(item);
                    }
                }
                else if (TradeAccount.dict_orderExchange.ContainsKey(select_broker_acc))
                {
                    // The same exchange filter as LoadDefaultSetting, so both paths show the same
                    // symbol set for an account.
                    s = TradeAccount.dict_orderExchange[select_broker_acc];
                    if (s != null && s != "")
                    {
                        List<string> symbol_list = s.Split(':').ToList();
                        foreach (var item in settingDatas_all)
                        {
                            string s1 = item.Symbol.Split('.')[2];
                            if (symbol_list.Contains(s1))
                            {
                                settingDatas.Add(NewRow(item));
                            }
                        }
                    }

                }

                //20231018行為跟之前相反，改成需要開啟的orderType要先算出來再打開，跟4AF規則相反
                SetOrderTypeVisibility();//2023/7/18需求相關: 計算完要剔除orderType, 所有的重新判斷
                // For "ALL", this applies the saved "ALL" section onto the shared master rows
                // themselves.
                if (dict_acc_setting.ContainsKey(select_broker_acc))
                {
                    foreach (string oa in dict_acc_setting[select_broker_acc].Keys)
                    {
                        // Fields follow the layout that SaveSetting writes; a missing or
                        // non-numeric field falls back to -1 for order type and time in force, and
                        // to 0 for tick enable and tick.
                        string[] s1 = dict_acc_setting[select_broker_acc][oa].Split(',');
                        int orderType = -1;
                        int timeInForce = -1;
                        int enableTick = 0;
                        int tick = 0;
                        if (s1.Length > 1)
                        {
                            if (!Int32.TryParse(s1[1], out orderType))
                            {
                                orderType = -1;
                            }
                        }
                        if (s1.Length > 2)
                        {
                            if (!Int32.TryParse(s1[2], out timeInForce))
                            {
                                timeInForce = -1;
                            }
                        }
                        if (s1.Length > 3)
                        {
                            if (!Int32.TryParse(s1[3], out enableTick))
                            {
                                enableTick = 0;
                            }
                        }
                        if (s1.Length > 4)
                        {
                            if (!Int32.TryParse(s1[4], out tick))
                            {
                                tick = 0;
                            }
                        }

                        // Matches by the full symbol key; a saved key with no row for this account
                        // is ignored.
                        foreach (var di in settingDatas.ToList())
                        {
                            if (di.Symbol == oa)
                            {
                                di.needChangeSettingByOrderType = false;//不需要讓settingdata進行Ordertype的規則變化(因為如果先做個的規則變化的話 後面TImeInFoce可能抓不到會選沒有的IOC)
                                di.OrderType = orderType;
                                di.TimeInForce = timeInForce;
                                di.EnableTick = enableTick;
                                di.Tick = tick;
                                di.needChangeSettingByOrderType = true;//做完才改回來
                                break;
                            }
                        }
                    }
                }
                // The order type is corrected first, because its change can alter which
                // time-in-force options are visible, and the time-in-force check reads those
                // visibilities.
                CheckOrderTypeIsVaild();
                CheckTimeIfForceIsVaild();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 加入儲存佇列, 間隔1000ms後儲存setting
        /// </summary>
        private void AddSaveQueue()
        {
            try
            {
                // Each call records one pending edit; the timer is only created when none is
                // pending, so the save runs one second after the first edit of a burst, not the
                // last.
                saveQueue.Enqueue("save_setting");
                if (saveTimer == null)
                {
                    saveTimer = new System.Threading.Timer(SaveSetting, null, 1000, 0);//read later
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void SaveSetting(object state)
        {
            try
            {
                // Returns early when the queue is empty; otherwise the whole burst is consumed by
                // this one save.
                if (saveQueue.Count > 0)
                {
                    saveQueue.Clear();
                }
                else
                {
                    return;
                }
                // Disposing and clearing the timer here lets the next AddSaveQueue create a fresh
                // one-shot timer.
                if (saveTimer != null)
                {
                    saveTimer.Dispose();
                    saveTimer = null;
                }

                // The file and API work runs on a separate thread; only the reads of UI state and
                // ReadINI are sent to the dispatcher.
                new Thread(() =>
                {
                    try
                    {
                        string acc = "";
                        List<MarketSettingData> rows = null;
                        // Takes a snapshot of the account and rows on the UI thread, so the writes
                        // below use the selection as it was when the save started.
                        Dispatcher.Invoke(new Action(() => { acc = select_broker_acc; rows = settingDatas.ToList(); }));
                        // No save happens while nothing or "+" is selected.
                        if (acc == "" || acc == "+")//20240326 Add
                            return;
                        string ini_file = Prop.AppRootPath + "MarketConvertSetting.ini";
                        foreach (var d in rows)
                        {
                            // Unchanged rows are skipped entirely, so neither the file nor
                            // TradeAdvAPI is touched for them.
                            string data = Common.ReadString(acc, d.Symbol, "", ini_file);
                            //20231019 mod Start: 送出timeInForce
                            string new_data = d.Name + "," + d.OrderType + "," + d.TimeInForce + "," + d.EnableTick + "," + d.Tick;
                            if (data != new_data)
                            {
                                Common.WriteString(acc, d.Symbol, new_data, ini_file);
                                // Each symbol in a comma-separated key gets its own SetTradeCustom
                                // call, keeping other properties of the existing JSON.
                                foreach (string symbol in d.Symbol.Split(','))
                                {
                                    if (symbol == "")
                                        continue;
                                    // Reads the current custom JSON so that only the three market
                                    // fields are replaced; text that does not parse as an object
                                    // falls back to an empty object.
                                    string info = TradeAdvAPI.GetTradeCustom(acc, symbol, "");
                                    //20231004 可能info是["EOC"]他會parse不了object 之後也會decode失敗
                                    JObject json_obj = null;
                                    try
                                    {
                                        json_obj = JObject.Parse(info);
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                    if (json_obj == null)
                                    {
                                        json_obj = new JObject();
                                    }
                                    string orderType = "";
                                    if (json_obj["MarketOrderType"] != null)
                                    {
                                        orderType = json_obj["MarketOrderType"].ToString();
                                    }
                                    string timeInForce = "";
                                    if (json_obj["MarketTimeInForce"] != null)
                                    {
                                        timeInForce = json_obj["MarketTimeInForce"].ToString();
                                    }
                                    string tick = "";
                                    if (json_obj["MarketTick"] != null)
                                    {
                                        tick = json_obj["MarketTick"].ToString();
                                    }
                                    // The comparison is done on strings; the API call is skipped
                                    // when all three already match. EnableTick is saved to the
                                    // file but never sent.
                                    if (orderType == d.OrderType.ToString() && timeInForce == d.TimeInForce.ToString() && tick == d.Tick.ToString())
                                        continue;
                                    json_obj["MarketOrderType"] = d.OrderType.ToString();
                                    json_obj["MarketTimeInForce"] = d.TimeInForce.ToString();
                                    json_obj["MarketTick"] = d.Tick.ToString();
                                    string s = json_obj.ToString(Formatting.None);
                                    TradeAdvAPI.SetTradeCustom(acc, symbol, s);
                                    Func.SystemLogger(Define.LogStatus.Info, Application.Current, "[SaveSetting] SetTradeCustom " + acc + " " + symbol + " " + s);
                                }

                            }
                        }
                        // Reloads dict_acc_setting on the UI thread, so a newly added account now
                        // has a saved section and later selections use LoadSetting.
                        Dispatcher.Invoke(new Action(ReadINI));
                        // Schedules the update topic for one second after the save, sharing the
                        // timer with restore and delete.
                        if (timer == null)
                        {
                            timer = new System.Threading.Timer(MarketConvertUpdate, null, 1000, 0);//read later
                        }
                        else
                        {
                            timer.Change(1000, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }).Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // The delete buttons are hidden for "ALL", so this normally runs for an account
                // entry.
                var cbi = comboBox_account.SelectedItem;
                var cbi2 = cbi as ComboBoxItem;
                if (cbi2 != null)
                {
                    string ff = cbi2.Tag.ToString();
                    // The removal works on the account held in select_broker_acc and on the rows
                    // currently in the grid, so it must run before the item is removed and the
                    // selection moves.
                    DeleteAccount(ff);
                    comboBox_account.Items.Remove(cbi);
                    // Selecting index 0 raises SelectionChanged, which reloads the "ALL" rows.
                    comboBox_account.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 20240402 刪除後 帳號底下的商品設定刪除後+儲存後 帳號會消失
        /// </summary>
        /// <param name="broker_acc">要刪除的帳號</param>
        private void DeleteAccount(string broker_acc)
        {
            try
            {
                string ini_file;
                // For each symbol in the grid, the three market fields are removed from the
                // account's custom JSON and written back, so the API stops using them at once.
                foreach (var d in settingDatas)
                {
                    foreach (string symbol in d.Symbol.Split(','))
                    {
                        if (symbol == "")
                            continue;
                        // The currently selected account is used for the lookup, the same one
                        // whose file section is cleared below.
                        string info = MainContent.TradeAdvAPI.GetTradeCustom(select_broker_acc, symbol, "");
                        JObject json_obj = null;
                        try
                        {
                            json_obj = JObject.Parse(info);
                        }
                        catch (Exception ex)
                        {

                        }
                        // Text that does not parse as a JSON object is left as it is, with no
                        // SetTradeCustom call for that symbol.
                        if (json_obj != null)
                        {
                            if (json_obj["MarketOrderType"] != null)
                            {
                                json_obj.Remove("MarketOrderType");
                            }
                            if (json_obj["MarketTimeInForce"] != null)
                            {
                                json_obj.Remove("MarketTimeInForce");
                            }
                            if (json_obj["MarketTick"] != null)
                            {
                                json_obj.Remove("MarketTick");
                            }
                            string s = json_obj.ToString(Formatting.None);
                            MainContent.TradeAdvAPI.SetTradeCustom(select_broker_acc, symbol, s);
                            // 20240123 帳號在刪除後要讓API馬上生效
                            Func.SystemLogger(Define.LogStatus.Info, Application.Current, "[SaveSetting] SetTradeCustom " + select_broker_acc + " " + symbol + " delete MarketOrderType & MarketTimeInForce & MarketTick");
                        }
                    }
                }
                // Writes a null key and value for the account section of the saved file, which is
                // the form the summary above relies on to remove the account.
                ini_file = Prop.AppRootPath + "MarketConvertSetting.ini";
                foreach (var d in settingDatas)
                {
                    Common.WriteString(select_broker_acc, null, null, ini_file);
                }
                // ReadINI never removes keys, so the account is dropped from memory here;
                // otherwise reselecting it would still load the old values.
                dict_acc_setting.Remove(select_broker_acc);
                // Schedules the update topic one second later, sharing the timer with save and
                // restore.
                if (timer == null)
                {
                    timer = new System.Threading.Timer(MarketConvertUpdate, null, 1000, 0);//read later
                }
                else
                {
                    timer.Change(1000, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Timer callback shared by restore, save and delete; it disposes the timer and clears the
        /// field, so the next request creates a new one.
        /// </summary>
        private void MarketConvertUpdate(object state)
        {

            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
            Func.SystemLogger(Define.LogStatus.Info, this, "send topic App_MarketConvertUpdate");
            object topicData = "";
            // Publishes App_MarketConvertUpdate with an empty payload; the topic only signals that
            // settings changed.
            memberAPI.TopicPublish("App_MarketConvertUpdate", 0, "", ref topicData);
            return;
        }
    }


}
