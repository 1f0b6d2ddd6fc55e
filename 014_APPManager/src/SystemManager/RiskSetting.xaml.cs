/*
 * Edits per-account, per-product risk limits in a WPF panel, holds them as compact JSON strings in
 * static dictionaries, and syncs them to a user config reached through MainContent.QuoteAPI and to
 * TCore through TradeAccount.self. The first default config (item 2) triggers a query for the user
 * config (item 1), which is merged over it; once both have arrived, CheckDefaultAndUserSetting
 * replays every stored product into TCore through a timer-driven queue. User edits go through
 * ConfirmChange, which updates the TCore item, rewrites the product's JSON and queues a one-second
 * debounced upload. LoadSetting fills the controls back from cached TCore items, or from the "ALL"
 * defaults for products TCore lacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

using I4Framework;
using TCoreAPI;
using TCTradeAccountAPILib;
using TCTradeAdvAPILib;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;
using Newtonsoft.Json.Linq;


namespace APPManager.SystemManager
{
    public partial class RiskSetting : UserControl
    {
        /// <summary>
        /// Static handle to the most recently constructed instance. It is set before the
        /// EnableRiskSetting check, so it is assigned even when the panel stays inert.
        /// </summary>
        public static RiskSetting self = null;
        /// <summary>
        /// Cleared by the first Loaded event so that Reload runs only once; any later Loaded event
        /// for the same instance does nothing.
        /// </summary>
        public bool fistLoaded = true;
        /// <summary>
        /// Default limits keyed first by account or INI section name (for example "ALL"), then by
        /// product key ("ALL", "FUTURE", "OPTION", "STOCK" or a symbol). Each value is a compact
        /// JSON object string. ReadDefaultINI fills it at construction and ReadDefaultConfig
        /// replaces it wholesale; LoadSetting reads only its "ALL" section.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> dict_account_setting_default = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Working limits with the same two-level shape and JSON string values. ConfirmChange edits
        /// it, SetUserConfig uploads it, CheckDefaultAndUserSetting replays it, and
        /// SetTCoreSavedSettingToApConfig rebuilds it from the TCore caches. ReadDefaultConfig
        /// seeds it with separate copies of the defaults and ReadUserConfig merges user values over
        /// them.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> dict_account_setting = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Tag of the selected product entry. It keeps its previous value when the newly selected
        /// entry has no tag; LoadSetting treats "" as the "ALL" default product.
        /// </summary>
        private string select_symbol = "";
        /// <summary>
        /// Tag of the selected account entry: a broker account, "ALL", or "+" while the add-account
        /// picker is being handled.
        /// </summary>
        private string select_broker_acc = "";
        /// <summary>
        /// Function codes already passed to SubUserConfig, so a repeated first-time path never
        /// subscribes the same code twice.
        /// </summary>
        public List<int> list_subUserConfig_funCode = new List<int>();
        /// <summary>
        /// Last user config string parsed or uploaded. An incoming user config equal to it is not
        /// parsed again, only re-checked.
        /// </summary>
        private string m_userConfig = "";
        /// <summary>
        /// Last default config string parsed; an incoming default equal to it is not parsed again.
        /// Starts as "", so an empty first default also counts as unchanged.
        /// </summary>
        private string m_userConfig_default = "";
        /// <summary>
        /// Set when the login status arrives as OK.
        /// </summary>
        private bool queryUserConfig_ready = false;

        /// <summary>
        /// Config name sent with every SetUserConfig, QueryUserConfig and SubUserConfig call and
        /// compared with incoming update names and data-update notices.
        /// </summary>
        public static string queryName = "RiskSetting";
        /// <summary>
        /// Arrival flags for the two config items. CheckDefaultAndUserSetting replays settings only
        /// when both are true, and the first default update resets the user flag so the replay
        /// waits for a fresh user reply.
        /// </summary>
        public static bool getDefaultSetting = false;
        public static bool getUserSetting = false;

        /// <summary>
        /// Raw JSON of the last default and user configs. CheckDefaultAndUserSetting skips the
        /// replay when both are empty, and both are written to its trace log.
        /// </summary>
        public static string defaultSettingData = "";
        public static string userSettingData = "";

        /// <summary>
        /// One-shot timer that debounces uploads. The first queued save arms it; saves made before
        /// it fires only add markers, and SetUserConfig disposes it and clears them.
        /// </summary>
        public System.Threading.Timer saveTimer = null;
        /// <summary>
        /// Marker queue: the strings are only counted and cleared, so its count just tells
        /// SetUserConfig whether a save is pending.
        /// </summary>
        private Queue<string> saveQueue = new Queue<string>();
        /// <summary>
        /// True until the first default config update; that update subscribes to and queries the
        /// user config item.
        /// </summary>
        private bool isFirstTimeDefaultUserConfigUpdate = true;

        /// <summary>
        /// One-shot timer that starts SetToTCore. It stays non-null while a drain is pending, so
        /// queueing more entries does not create a second timer.
        /// </summary>
        public System.Threading.Timer setToTCoreTimer = null;
        /// <summary>
        /// Pending pushes for SetToTCore, filled by CheckDefaultAndUserSetting and cleared by it
        /// before each new replay.
        /// </summary>
        private Queue<myStruct> setToTCoreQueue = new Queue<myStruct>();
        /// <summary>
        /// One queued push: the account, the product key and that product's parsed setting object.
        /// </summary>
        private struct myStruct
        {
            public string account;
            public string product;
            public JObject jobj_setting;
        }

        /// <summary>
        /// Builds the panel, wires handlers and framework messages, loads the INI defaults, and
        /// shows or hides rows and product entries by build.
        /// </summary>
        public RiskSetting()
        {
            InitializeComponent();

            // Assigned before the enable check, so other code can reach the instance even when the
            // panel is disabled.
            self = this;

            // Global switch also checked by Loaded, ConfirmChange, LoadSetting and SetUserConfig.
            // Returning here leaves every handler, message registration and the INI defaults below
            // unset, so the control stays inert.
            if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1") == "0")
            {
                return;
            }

            // Reload fills the account list on the first Loaded event only.
            this.Loaded += new RoutedEventHandler(RiskSetting_Loaded);

            // The delete button removes the whole selected account from TCore and the config.
            btn_delete.Click += new System.Windows.RoutedEventHandler(btn_delete_Click);
            
            // Selecting a product records its tag and reloads the controls; selecting an account
            // rebuilds the product list.
            listBox_product.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(listBox_product_SelectionChanged);

            comboBox_account.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(comboBox_account_SelectionChanged);

            // Each checkbox passes its _Enable key to ConfirmChange. LoadSetting detaches and
            // reattaches these same handlers, so this list and its two lists must stay in step.
            checkBox_open_limit.Click += new System.Windows.RoutedEventHandler(checkBox_open_limit_Click);
            checkBox_interval.Click += new System.Windows.RoutedEventHandler(checkBox_interval_Click);
            checkBox_frequency.Click += new System.Windows.RoutedEventHandler(checkBox_frequency_Click);
            checkBox_oc_delay_time.Click += new System.Windows.RoutedEventHandler(checkBox_oc_delay_time_Click);
            checkBox_trades_alert.Click += new System.Windows.RoutedEventHandler(checkBox_trades_alert_Click);
            checkBox_trades_block.Click += new System.Windows.RoutedEventHandler(checkBox_trades_block_Click);

            // Max quantity, open/close interval, place count and cancel count exist only outside
            // the TW build, so their handlers are not attached there.
            if (Common.version_type != Common.VersionType.TW)
            {
                checkBox_maxQty.Click += new RoutedEventHandler(CheckBox_maxQty_Click);
                checkBox_oc_interval.Click += new RoutedEventHandler(CheckBox_oc_interval_Click);
                checkBox_place_count.Click += new RoutedEventHandler(CheckBox_place_count_Click);
                checkBox_cancel_count.Click += new RoutedEventHandler(CheckBox_cancel_count_Click);
            }

            // Each spin box passes its value key to ConfirmChange, which also rewrites the
            // matching _Enable flag from its checkbox.
            intUpDown_open_limit.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_open_limit_ValueChanged);
            intUpDown_interval.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_interval_ValueChanged);
            intUpDown_frequency.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_frequency_ValueChanged);
            intUpDown_oc_delay_time.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_oc_delay_time_ValueChanged);
            intUpDown_trades_alert.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_trades_alert_ValueChanged);
            intUpDown_trades_block.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_trades_block_ValueChanged);
            if (Common.version_type != Common.VersionType.TW)
            {
                intUpDown_maxQty.ValueChanged += new RoutedPropertyChangedEventHandler<object>(IntUpDown_maxQty_ValueChanged);
                intUpDown_oc_interval.ValueChanged += new RoutedPropertyChangedEventHandler<object>(IntUpDown_oc_interval_ValueChanged);
                intUpDown_place_count.ValueChanged += new RoutedPropertyChangedEventHandler<object>(IntUpDown_place_count_ValueChanged);
                // The place and cancel interval boxes are confirmed under their count key, since
                // the count and its interval are written together.
                intUpDown_place_interval.ValueChanged += new RoutedPropertyChangedEventHandler<object>(IntUpDown_place_interval_ValueChanged);
                intUpDown_cancel_count.ValueChanged += new RoutedPropertyChangedEventHandler<object>(IntUpDown_cancel_count_ValueChanged);
                intUpDown_cancel_interval.ValueChanged += new RoutedPropertyChangedEventHandler<object>(IntUpDown_cancel_interval_ValueChanged);
            }

            // These three registrations are handled in OnFrameworkMessageEx: adding a product, and
            // clearing the account or product list entries.
            Func.RegisterMessage(this, "APPM_AddRiskProduct");

            Func.RegisterMessage(this, "APPM_RemoveAllAccountItem");
            Func.RegisterMessage(this, "APPM_RemoveAllSymbolItem");

            // Fills dict_account_setting_default from RiskSetting_default.ini before any config
            // update arrives; ReadDefaultConfig later clears and replaces it.
            ReadDefaultINI();

            Common.ReadProductKeyName();

            try
            {
                // Light-theme styling for one main-window variant; any exception is swallowed so
                // styling cannot stop construction.
                if (MainContent.MainWindowPostfix == "4" &&
                    MainContent.AppExtendedResources != "Dark")
                {
                    border_right.Background = Brushes.White;
                    border_right.BorderBrush = new BrushConverter().ConvertFromString("#888888") as SolidColorBrush;
                    border_right.CornerRadius = new CornerRadius(3);
                    btn_add.Style = Func.GetResource("BlueButtonSquare", null) as System.Windows.Style;
                    btn_remove.Style = Func.GetResource("RedButtonSquare", null) as System.Windows.Style;
                }
            }
            catch (Exception ex)
            {
            }

            // Chooses which rows and product entries exist for each build. The JALRELOR and TW
            // builds show interval and frequency. All other builds show open/close interval, place
            // count and cancel count, and drop the "ALL" product.
            if (MainContent.TCSystemName.StartsWith("JALRELOR") ||
                Common.version_type == Common.VersionType.JALRELOR ||
                Common.version_type == Common.VersionType.TW)
            {
                if (MainContent.TCSystemName.StartsWith("JALRELOR") ||
                    Common.version_type == Common.VersionType.JALRELOR)
                {
                    // The JALRELOR builds lose the ALL and STOCK product entries, while the TW
                    // build loses FUTURE, OPTION and STOCK.
                    this.listBox_product.Items.Remove(this.listBoxItem_all);
                    this.listBox_product.Items.Remove(this.listBoxItem_stock);
                }
                else
                {
                    this.listBox_product.Items.Remove(this.listBoxItem_future);
                    this.listBox_product.Items.Remove(this.listBoxItem_option);
                    this.listBox_product.Items.Remove(this.listBoxItem_stock);
                }

                // Max quantity is hidden on the JALRELOR and TW builds, and interval and frequency
                // are shown instead of the count-based rows.
                line_max_qty.Visibility = Visibility.Collapsed;
                title_maxQty.Visibility = Visibility.Collapsed;
                checkBox_maxQty.Visibility = Visibility.Collapsed;
                stackPanel_maxQty.Visibility = Visibility.Collapsed;

                text_interval.Visibility = Visibility.Visible;
                checkBox_interval.Visibility = Visibility.Visible;
                stackPanel_interval.Visibility = Visibility.Visible;

                text_oc_interval.Visibility = Visibility.Collapsed;
                checkBox_oc_interval.Visibility = Visibility.Collapsed;
                stackPanel_oc_interval.Visibility = Visibility.Collapsed;

                text_frequency.Visibility = Visibility.Visible;
                checkBox_frequency.Visibility = Visibility.Visible;
                stackPanel_frequency.Visibility = Visibility.Visible;                

                text_place_count.Visibility = Visibility.Collapsed;
                checkBox_place_count.Visibility = Visibility.Collapsed;
                stackPanel_place_count.Visibility = Visibility.Collapsed;                

                line_cancel_count.Visibility = Visibility.Collapsed;
                text_cancel_count.Visibility = Visibility.Collapsed;
                checkBox_cancel_count.Visibility = Visibility.Collapsed;
                stackPanel_cancel_count.Visibility = Visibility.Collapsed;

                if (Common.version_type == Common.VersionType.TW)
                {
                    // The TW build also hides the open/close delay row;
                    // listBox_product_SelectionChanged hides it again on each selection.
                    line_oc_delay_time.Visibility = Visibility.Collapsed;
                    title_oc_delay_time.Visibility = Visibility.Collapsed;
                    checkBox_oc_delay_time.Visibility = Visibility.Collapsed;
                    stackPanel_oc_delay_time.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // Every other build shows the count-based rows and drops the ALL product entry.
                this.listBox_product.Items.Remove(this.listBoxItem_all);

                text_interval.Visibility = Visibility.Collapsed;
                checkBox_interval.Visibility = Visibility.Collapsed;
                stackPanel_interval.Visibility = Visibility.Collapsed;

                text_oc_interval.Visibility = Visibility.Visible;
                checkBox_oc_interval.Visibility = Visibility.Visible;
                stackPanel_oc_interval.Visibility = Visibility.Visible;

                text_frequency.Visibility = Visibility.Collapsed;
                checkBox_frequency.Visibility = Visibility.Collapsed;
                stackPanel_frequency.Visibility = Visibility.Collapsed;

                text_place_count.Visibility = Visibility.Visible;
                checkBox_place_count.Visibility = Visibility.Visible;
                stackPanel_place_count.Visibility = Visibility.Visible;

                line_cancel_count.Visibility = Visibility.Visible;
                text_cancel_count.Visibility = Visibility.Visible;
                checkBox_cancel_count.Visibility = Visibility.Visible;
                stackPanel_cancel_count.Visibility = Visibility.Visible;
            }
        }

        ~RiskSetting()
        {
            Func.UnRegisterMessage(this, "APPM_AddRiskProduct");
        }

        /// <summary>
        /// Starts DoQueryUserConfig on a new thread and returns at once.
        /// </summary>
        public void QueryUserConfig()
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(DoQueryUserConfig)).Start();
        }

        /// <summary>
        /// Requests a debounced upload of dict_account_setting. Nothing happens unless SyncApConfig
        /// is "1" or "2", so with sync off, edits stay local. The first call arms a one-second
        /// one-shot timer; calls before it fires only add markers, so a burst of edits, such as the
        /// run of ConfirmChange calls at the end of LoadSetting, becomes one upload.
        /// </summary>
        private void AddSetUserConfigQueue()
        {
            try
            {
                string SyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0");
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[AddSetUserConfigQueue] SyncApConfig=" + SyncApConfig });

                if (SyncApConfig == "1" || SyncApConfig == "2")
                {
                    saveQueue.Enqueue("save_setting");

                    if (saveTimer == null)
                    {
                        // A period of 0 makes System.Threading.Timer call SetUserConfig once, 1000
                        // ms after creation.
                        saveTimer = new System.Threading.Timer(SetUserConfig, null, 1000, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Timer callback, run on a thread-pool thread. It disposes the timer first so the next
        /// AddSetUserConfigQueue arms a fresh one, then uploads only when the panel is enabled and
        /// at least one marker is pending.
        /// </summary>
        private void SetUserConfig(object state)
        {
            try
            {
                if (saveTimer != null)
                {
                    saveTimer.Dispose();
                    saveTimer = null;
                }

                // Returning here leaves the markers queued; the next AddSetUserConfigQueue arms a
                // new timer and they are counted again.
                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1") == "0")
                {
                    return;
                }

                // Clearing here means any edit made after this point arms a new timer and causes
                // another upload.
                if (saveQueue.Count > 0)
                {
                    saveQueue.Clear();
                }
                else
                {
                    return;
                }

                // Serialization and upload run on a separate thread; the dictionary keys are
                // copied with ToList before each loop.
                new System.Threading.Thread(new System.Threading.ThreadStart(delegate ()
                {
                    try
                    {
                        // Builds {account: {product: {setting}}}. Each stored JSON string is
                        // parsed back, so the upload nests objects instead of embedding strings.
                        // Example: dict_account_setting["A"]["FUTURE"] =
                        // "{\"TradeAlert_TradesAlert\":\"3\"}" becomes
                        // {"A":{"FUTURE":{"TradeAlert_TradesAlert":"3"}}}.
                        JObject jobj = new JObject();
                        foreach (string account in dict_account_setting.Keys.ToList())
                        {
                            JObject jobj2 = new JObject();

                            Dictionary<string, string> product = dict_account_setting[account];
                            foreach (string product_key in product.Keys.ToList())
                            {
                                JObject jobj_setting = JsonConvert.DeserializeObject(product[product_key]) as JObject;
                                jobj2[product_key] = jobj_setting;
                            }
                            jobj[account] = jobj2;
                        }
                        string strData = jobj.ToString(Formatting.None);
                        // Recorded before sending, so an update that later carries this same
                        // string takes the unchanged path in QuoteAPI_OnUserConfigUpdate instead
                        // of being parsed again.
                        this.m_userConfig = strData;
                        userSettingData = m_userConfig;
                        // Item 1 is the user config, the same item number that
                        // QuoteAPI_OnUserConfigUpdate passes to ReadUserConfig.
                        MainContent.QuoteAPI.SetUserConfig(queryName, 1, strData);
                        Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[SetUserConfig] " + queryName + " " + strData });
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                })).Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Handles each user-config callback on its own new thread. Three names are acted on: the
        /// login status, which starts the config query; a data-update notice, which re-queries the
        /// item named in it; and this panel's own name, whose payload carries an item number and
        /// the config JSON. Any other name is only logged.
        /// </summary>
        private void QuoteAPI_OnUserConfigUpdate(string strQueryName, string strData)
        {
            Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[QuoteAPI_OnUserConfigUpdate] strQueryName=" + strQueryName + " strData=" + strData });

            new System.Threading.Thread(new System.Threading.ThreadStart(delegate ()
            {
                try
                {
                    // Only the exact data "OK" counts; any other login status leaves the ready
                    // flag unset and sends no query.
                    if (strQueryName == "DCORE.LOGIN.STATUS" && strData == "OK")
                    {
                        queryUserConfig_ready = true;
                        QueryUserConfig();
                    }
                    else
                    if (strQueryName == "DCORE.DATAUPDATE")
                    {
                        // Notice format "<name>|<item>". For example, "RiskSetting|1" re-queries
                        // the user config and "RiskSetting|2" the defaults; any other item value,
                        // or a notice for another name, is ignored.
                        string[] ss = strData.Split('|');
                        if (ss.Length > 1 && ss[0] == queryName)
                        {
                            int item = 0;
                            if (ss[1] == "2")
                            {
                                item = 2;
                            }
                            else if (ss[1] == "1")
                            {
                                item = 1;
                            }

                            if (item > 0)
                            {
                                MainContent.QuoteAPI.QueryUserConfig(queryName, item);
                                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[QuoteAPI_OnUserConfigUpdate] QueryUserConfig " + queryName + " " + item });
                            }
                        }
                    }
                    else if (strQueryName == queryName)
                    {
                        // Payload "<item>|<json>". Collapsing "||" first means an empty config
                        // sent as "1||" becomes "1|" and splits into "1" and "", so arr_strData[1]
                        // is "". Only the text between the first and second '|' is used as the
                        // JSON.
                        if (strData != null && strData != "")
                        {
                            strData = strData.Replace("||", "|");
                            string[] arr_strData = strData.Split('|');
                            if (arr_strData.Length > 1)
                            {
                                // Item 2 is the default config. A changed string is parsed by
                                // ReadDefaultConfig, which sets the flag and runs the check
                                // itself; an unchanged one only sets the flag and runs the check
                                // again.
                                if (arr_strData[0] == "2")
                                {
                                    if (this.m_userConfig_default != arr_strData[1])
                                    {
                                        this.m_userConfig_default = arr_strData[1];
                                        ReadDefaultConfig(arr_strData[1]);
                                    }
                                    else
                                    {
                                        Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[QuoteAPI_OnUserConfigUpdate] m_userConfig_default 相同不處理" });
                                        getDefaultSetting = true;
                                        CheckDefaultAndUserSetting(true);
                                    }

                                    // Only the first default update reaches this block. It resets
                                    // getUserSetting so the check waits for the new user reply,
                                    // subscribes to item 1 once (guarded by
                                    // list_subUserConfig_funCode), and queries item 1.
                                    if (isFirstTimeDefaultUserConfigUpdate)
                                    {
                                        isFirstTimeDefaultUserConfigUpdate = false;
                                        getUserSetting = false;

                                        int fun_code = 1;
                                        if (!list_subUserConfig_funCode.Contains(fun_code))
                                        {
                                            list_subUserConfig_funCode.Add(fun_code);
                                            MainContent.QuoteAPI.SubUserConfig(queryName, fun_code);
                                            Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[QuoteAPI_OnUserConfigUpdate] SubUserConfig " + queryName + " " + fun_code });
                                        }

                                        MainContent.QuoteAPI.QueryUserConfig(queryName, fun_code);
                                        Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[QuoteAPI_OnUserConfigUpdate] QueryUserConfig " + queryName + " " + fun_code });
                                    }
                                }
                                else if (arr_strData[0] == "1")
                                {
                                    if (this.m_userConfig != arr_strData[1])
                                    {
                                        this.m_userConfig = arr_strData[1];
                                        ReadUserConfig(arr_strData[1]);
                                    }
                                    else
                                    {
                                        Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[QuoteAPI_OnUserConfigUpdate] m_userConfig 相同不處理" });
                                        getUserSetting = true;
                                        // The unchanged path passes false where ReadUserConfig
                                        // passes true; the flag and the replay run the same way.
                                        CheckDefaultAndUserSetting(false);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            })).Start();
        }

        /// <summary>
        /// Replaces both dictionaries from the default JSON {account: {product: {setting}}}. Each
        /// product object is stored as a compact string in two separate inner dictionaries, so
        /// later edits to dict_account_setting never change the defaults. An empty string just
        /// clears both.
        /// </summary>
        private void ReadDefaultConfig(string data)
        {
            try
            {
                defaultSettingData = data;
                // Clearing here also discards the INI defaults and any user values merged earlier.
                dict_account_setting_default.Clear();
                dict_account_setting.Clear();
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[ReadDefaultConfig] data=" + data });

                if (data != "")
                {
                    JObject jobj = JsonConvert.DeserializeObject(data) as JObject;
                    // A payload that is not a JSON object returns here, which also skips setting
                    // getDefaultSetting and the check after the catch.
                    if (jobj == null)
                    {
                        return;
                    }
                    List<string> list_account = jobj.Properties().Select(p => p.Name).ToList();
                    foreach (string account in list_account)
                    {
                        // Each account value must itself be an object; otherwise the exception is
                        // logged, the remaining accounts are skipped, and the flag is still set
                        // below.
                        JObject jobj_product = jobj[account] as JObject;
                        List<string> list_product = jobj_product.Properties().Select(p => p.Name).ToList();
                        Dictionary<string, string> product = new Dictionary<string, string>();

                        foreach (string s in list_product)
                        {
                            // Product values must be objects as well; each is re-serialized
                            // without formatting, so equal settings always produce equal strings.
                            string value = (jobj_product[s] as JObject).ToString(Formatting.None);
                            product[s] = value;
                        }
                        dict_account_setting_default[account] = product;

                        // Built as a second dictionary so dict_account_setting and the defaults
                        // never share an inner dictionary.
                        Dictionary<string, string> product2 = new Dictionary<string, string>();
                        foreach (string s in list_product)
                        {
                            string value = (jobj_product[s] as JObject).ToString(Formatting.None);
                            product2[s] = value;
                        }

                        dict_account_setting[account] = product2;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            // Set after the catch, so a parse error still marks the defaults as received and lets
            // the replay run.
            getDefaultSetting = true;
            CheckDefaultAndUserSetting(true);
        }

        /// <summary>
        /// Merges the user config over dict_account_setting. With sync on, a non-empty config first
        /// clears the cached alert and order-security items, and when the broker is ready also the
        /// saved alert-account list and the items loaded in TCore, so the replay in
        /// CheckDefaultAndUserSetting starts from nothing. An empty config instead copies what
        /// TCore holds back into the config through SetTCoreSavedSettingToApConfig.
        /// </summary>
        private void ReadUserConfig(string data)
        {
            try
            {
                userSettingData = data;
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[ReadUserConfig] data=" + data });
                if (data != "")
                {
                    string SyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0");
                    Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[ReadUserConfig] SyncApConfig=" + SyncApConfig });

                    if (SyncApConfig == "1" || SyncApConfig == "2")
                    {
                        // The alert-account list is cleared and saved as empty, and an item with
                        // Action -2 is sent, only when TradeAccount.is_COMMAND_MSG_BROKER_READY is
                        // set.
                        if (TradeAccount.is_COMMAND_MSG_BROKER_READY)
                        {
                            lock (TradeAccount.list_tradeAlertAccount)
                            {
                                TradeAccount.list_tradeAlertAccount.Clear();
                            }
                            Func.SetAppPermanentData("TradeAlertAccount", "");
                            
                            if (MainContent.TradeAccountAPI != null)
                            {
                                TradeAlertItem item = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                                item.Action = -2;
                                MainContent.TradeAccountAPI.SetTradeAlert(item);
                                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[ReadUserConfig] delete RiskSetting all Load item SetTradeAlert Action=" + item.Action });
                            }
                            else
                            {
                                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[ReadUserConfig] TradeAccountAPI is null" });
                            }
                        }

                        // These local caches are cleared whenever sync is on, whether or not the
                        // broker is ready.
                        lock (TradeAccount.dict_tradeAlertItem)
                        {
                            TradeAccount.dict_tradeAlertItem.Clear();
                        }
                        lock (TradeAccount.dict_tradeAlertSymbolList)
                        {
                            TradeAccount.dict_tradeAlertSymbolList.Clear();
                        }

                        lock (Setting.dict_orderSecurityItem)
                        {
                            Setting.dict_orderSecurityItem.Clear();
                        }
                    }

                    // With sync off, the caches are left alone and only the merge below runs.
                    JObject jobj = JsonConvert.DeserializeObject(data) as JObject;
                    if (jobj == null)
                    {
                        return;
                    }
                    // Merge rule: an existing product string is parsed and each user key
                    // overwrites it; a product not yet present is stored as given. Example:
                    // default {"TradeAlert_TradesAlert":"3","TradeAlert_TradesAlert_Enable":"0"}
                    // plus user {"TradeAlert_TradesAlert_Enable":"1"} gives
                    // {"TradeAlert_TradesAlert":"3","TradeAlert_TradesAlert_Enable":"1"}.
                    List<string> list_account = jobj.Properties().Select(p => p.Name).ToList();
                    foreach (string account in list_account)
                    {
                        Dictionary<string, string> product = null;
                        // An account absent from the defaults gets a new inner dictionary, so
                        // user-only accounts are kept too.
                        if (dict_account_setting.ContainsKey(account))
                        {
                            product = dict_account_setting[account];
                        }
                        else
                        {
                            product = new Dictionary<string, string>();
                            dict_account_setting[account] = product;
                        }

                        JObject jobj_product = jobj[account] as JObject;
                        foreach (string product_key in jobj_product.Properties().Select(p => p.Name).ToList())
                        {
                            JObject jobj_setting = jobj_product[product_key] as JObject;
                            // A stored Name updates the shared symbol-to-display-name map used to
                            // label product entries.
                            if (jobj_setting["Name"] != null)
                            {
                                string product_name = (jobj_setting["Name"]).ToString();
                                Common.dict_product_name[product_key] = product_name;
                            }

                            if (product.ContainsKey(product_key))
                            {
                                JObject jobj2 = JsonConvert.DeserializeObject(product[product_key]) as JObject;
                                foreach (string key in jobj_setting.Properties().Select(p => p.Name).ToList())
                                {
                                    // ToString makes every merged value a string, so a number 5 in
                                    // the user JSON is stored as "5", matching what ConfirmChange
                                    // writes.
                                    jobj2[key] = (jobj_setting[key]).ToString();
                                }
                                string value = jobj2.ToString(Formatting.None);
                                product[product_key] = value;
                            }
                            else
                            {
                                // A product that had no default is stored exactly as the user JSON
                                // gave it, re-serialized compactly.
                                string value = jobj_setting.ToString(Formatting.None);
                                product[product_key] = value;
                            }
                        }
                    }
                }
                else
                {
                    // Empty user config with sync on: if either ready flag is set, ask TCore for
                    // its settings when the matching local cache is empty, then copy whatever the
                    // caches hold into dict_account_setting and upload it.
                    string SyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0");
                    Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[ReadUserConfig] SyncApConfig=" + SyncApConfig });

                    if (SyncApConfig == "1" || SyncApConfig == "2")
                    {
                        if (TradeAccount.is_COMMAND_MSG_BROKER_READY || Setting.is_COMMAND_MSG_PERMISSION_READY)
                        {
                            if (TradeAccount.is_COMMAND_MSG_BROKER_READY && TradeAccount.dict_tradeAlertItem.Count == 0)
                            {
                                TradeAccount.self.GetTradeAlertSettingFromTCore();
                            }

                            if (Setting.is_COMMAND_MSG_PERMISSION_READY && Setting.dict_orderSecurityItem.Count == 0)
                            {
                                Setting.GetOrderSecuritySettingFromTCore();
                            }
                            SetTCoreSavedSettingToApConfig();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
            // Set after the catch, so a failed parse still counts as received and the replay still
            // runs.
            getUserSetting = true;
            CheckDefaultAndUserSetting(true);
        }

        /// <summary>
        /// Replays stored settings into TCore once both configs have arrived. With sync on and at
        /// least one config non-empty, it clears and saves the alert-account list, cancels any
        /// pending replay, sends the delete-all item, clears the caches, then queues each product
        /// of dict_account_setting, or of the defaults when that holds no account, for SetToTCore.
        /// </summary>
        public void CheckDefaultAndUserSetting(bool userSettingDataChanged)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[CheckDefaultAndUserSetting] userSettingDataChanged=" + userSettingDataChanged + " getUserSetting=" + getUserSetting + " getDefaultSetting=" + getDefaultSetting + " userSettingData=" + userSettingData + " defaultSettingData=" + defaultSettingData });

                string SyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0");
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[CheckDefaultAndUserSetting] SyncApConfig=" + SyncApConfig });

                // With SyncApConfig other than "1" or "2" nothing is replayed and TCore is left as
                // it is.
                if (SyncApConfig == "1" || SyncApConfig == "2")
                {
                    if (getUserSetting && getDefaultSetting)
                    {
                        // Both configs empty means there is nothing to replay, so TCore keeps its
                        // items.
                        if (userSettingData != "" || defaultSettingData != "")
                        {
                            lock (TradeAccount.list_tradeAlertAccount)
                            {
                                TradeAccount.list_tradeAlertAccount.Clear();
                            }
                            Func.SetAppPermanentData("TradeAlertAccount", "");

                            if (MainContent.TradeAccountAPI != null)
                            {
                                // A replay already queued is dropped and its timer disposed before
                                // the delete-all below.
                                setToTCoreQueue.Clear();
                                if (setToTCoreTimer != null)
                                {
                                    setToTCoreTimer.Dispose();
                                    setToTCoreTimer = null;
                                }

                                TradeAlertItem item = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                                item.Action = -1; //delete all item
                                MainContent.TradeAccountAPI.SetTradeAlert(item);
                                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[CheckDefaultAndUserSetting] delete RiskSetting all item SetTradeAlert Action=" + item.Action });

                                // The caches are cleared only when the API exists, because they
                                // mirror what was just deleted in TCore.
                                lock (TradeAccount.dict_tradeAlertItem)
                                {
                                    TradeAccount.dict_tradeAlertItem.Clear();
                                }
                                lock (TradeAccount.dict_tradeAlertSymbolList)
                                {
                                    TradeAccount.dict_tradeAlertSymbolList.Clear();
                                }

                                lock (Setting.dict_orderSecurityItem)
                                {
                                    Setting.dict_orderSecurityItem.Clear();
                                }
                            }
                            else
                            {
                                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[CheckDefaultAndUserSetting] TradeAccountAPI is null" });
                            }

                            // User-merged settings are replayed; the defaults are used only when
                            // dict_account_setting holds no account at all.
                            if (dict_account_setting.Count > 0)
                            {
                                foreach (string account in dict_account_setting.Keys.ToList())
                                {
                                    foreach (string product in (dict_account_setting[account]).Keys.ToList())
                                    {
                                        string data = (dict_account_setting[account])[product];
                                        try
                                        {
                                            // Each product string is parsed here; a string that
                                            // fails to parse is skipped by the empty catch and the
                                            // loop moves on.
                                            JObject jobj = JsonConvert.DeserializeObject(data) as JObject;
                                            Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[CheckDefaultAndUserSetting] do SetToTCore (user setting)" });
                                            // Every entry uses the 300 ms due time, but only the
                                            // first call creates the timer, so one SetToTCore run
                                            // drains them all.
                                            AddSetToTCoreQueue(account, product, jobj, 300);

                                            // Every replayed account is added to the alert-account
                                            // list, which Reload shows in the account box.
                                            lock (TradeAccount.list_tradeAlertAccount)
                                            {
                                                if (!TradeAccount.list_tradeAlertAccount.Contains(account))
                                                {
                                                    TradeAccount.list_tradeAlertAccount.Add(account);
                                                }
                                            }
                                            try
                                            {
                                                // A non-empty Name updates the display-name map for
                                                // the product.
                                                if (jobj["Name"] != null)
                                                {
                                                    string symbolName = (jobj["Name"]).ToString();
                                                    if (symbolName != "")
                                                    {
                                                        Common.dict_product_name[product] = symbolName;
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }
                                }
                            }
                            else if (dict_account_setting_default.Count > 0)
                            {
                                // Same steps for the default settings, including the "ALL"
                                // section, which is then also pushed as an account key.
                                foreach (string account in dict_account_setting_default.Keys.ToList())
                                {
                                    foreach (string product in (dict_account_setting_default[account]).Keys.ToList())
                                    {
                                        string data = (dict_account_setting_default[account])[product];
                                        try
                                        {
                                            JObject jobj = JsonConvert.DeserializeObject(data) as JObject;
                                            Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[CheckDefaultAndUserSetting] do SetToTCore (default setting)" });
                                            AddSetToTCoreQueue(account, product, jobj, 300);

                                            lock (TradeAccount.list_tradeAlertAccount)
                                            {
                                                if (!TradeAccount.list_tradeAlertAccount.Contains(account))
                                                {
                                                    TradeAccount.list_tradeAlertAccount.Add(account);
                                                }
                                            }
                                            try
                                            {
                                                if (jobj["Name"] != null)
                                                {
                                                    string symbolName = (jobj["Name"]).ToString();
                                                    if (symbolName != "")
                                                    {
                                                        Common.dict_product_name[product] = symbolName;
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }
                                }
                            }
                            Common.SaveProductName("", "");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        private void AddSetToTCoreQueue(string account, string product, JObject jobj_setting, int dueTime)
        {
            // jobj_setting must be non-null here, since it is serialized for the log before the
            // try block.
            Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[AddSetToTCoreQueue] account=" + account + " product=" + product + " jobj_setting=" + jobj_setting.ToString(Formatting.None) });
            try
            {
                // Queues one product for SetToTCore and arms the one-shot timer with dueTime
                // milliseconds when none is pending; later calls before it fires only add to the
                // queue.
                myStruct myStruct = new myStruct();
                myStruct.account = account;
                myStruct.product = product;
                myStruct.jobj_setting = jobj_setting;
                setToTCoreQueue.Enqueue(myStruct);

                if (setToTCoreTimer == null)
                {
                    setToTCoreTimer = new System.Threading.Timer(SetToTCore, null, dueTime, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Timer callback that drains the queue and turns each value key of a product's setting
        /// into a TCore item. Alert keys become TradeAlertItems, OpenLimit and OcDelayTime become
        /// OrderSecurityItems, and _Enable and Name keys produce neither. Each item is sent with
        /// Action 1 and also recorded in the caches that LoadSetting, DeleteSymbol and
        /// DeleteAccount read.
        /// </summary>
        private void SetToTCore(object state)
        {
            try
            {
                while (setToTCoreQueue.Count > 0)
                {
                    var myStruct = setToTCoreQueue.Dequeue();
                    string account = myStruct.account;
                    string product = myStruct.product;
                    JObject jobj_setting = myStruct.jobj_setting;
                    Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[SetToTCore] account=" + account + " product=" + product + " jobj_setting=" + jobj_setting.ToString(Formatting.None) });

                    // Keys are copied first. Each key creates a fresh item whose UserKey is the
                    // key name, which LoadSetting and SetTCoreSavedSettingToApConfig later match
                    // on.
                    List<string> list_key = jobj_setting.Properties().Select(p => p.Name).ToList();
                    foreach (string key in list_key)
                    {
                        TradeAlertItem item = TradeAccount.self.NewTradeAlertItem(account, product);
                        item.Action = 1; //add
                        item.UserKey = key;
                        int num_value = 0;
                        // TryParse writes 0 when the value is not an integer; for example "5/1000"
                        // from the frequency key parses to 0, so frequency uses the raw string
                        // instead.
                        int.TryParse((jobj_setting[key]).ToString(), out num_value);
                        string string_value = (jobj_setting[key]).ToString();
                        switch (key)
                        {
                            // Each case copies its value and reads the matching _Enable key as
                            // Status, so a value key expects its _Enable partner in the same
                            // object. ConditionType is 0 only for TradesAlert and 1 for every
                            // other alert case.
                            case "TradeAlert_Interval":
                                item.Interval = num_value;
                                item.ConditionType = 1;
                                int status_Interval = 0;
                                int.TryParse((jobj_setting["TradeAlert_Interval_Enable"]).ToString(), out status_Interval);
                                item.Status = status_Interval;
                                break;
                            // Frequency keeps the stored string as it is, for example "5/1000".
                            case "TradeAlert_Frequency":
                                item.Frequency = string_value;
                                item.ConditionType = 1;
                                int status_Frequency = 0;
                                int.TryParse((jobj_setting["TradeAlert_Frequency_Enable"]).ToString(), out status_Frequency);
                                item.Status = status_Frequency;
                                break;
                            case "TradeAlert_TradesAlert":
                                item.Trades = num_value;
                                item.ConditionType = 0;
                                int status_TradesAlert = 0;
                                int.TryParse((jobj_setting["TradeAlert_TradesAlert_Enable"]).ToString(), out status_TradesAlert);
                                item.Status = status_TradesAlert;
                                break;
                            case "TradeAlert_TradesBlock":
                                item.Trades = num_value;
                                item.ConditionType = 1;
                                int status_TradesBlock = 0;
                                int.TryParse((jobj_setting["TradeAlert_TradesBlock_Enable"]).ToString(), out status_TradesBlock);
                                item.Status = status_TradesBlock;
                                break;
                            // MaxQty, OCInterval, PlaceCount and CancelCount carry their value in
                            // Extend as a small JSON object, for example {"MaxQty":50}, instead of
                            // in a dedicated field.
                            case "TradeAlert_MaxQty":
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    break;
                                }
                                JObject jobj_extend_TradesBlock = new JObject();
                                jobj_extend_TradesBlock["MaxQty"] = num_value;
                                item.Extend = jobj_extend_TradesBlock.ToString(Formatting.None);
                                item.ConditionType = 1;
                                int status_TradesBlock3 = 0;
                                int.TryParse((jobj_setting["TradeAlert_MaxQty_Enable"]).ToString(), out status_TradesBlock3);
                                item.Status = status_TradesBlock3;
                                break;
                            case "TradeAlert_OCInterval":
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    break;
                                }
                                JObject jobj_extend_OCInterval = new JObject();
                                jobj_extend_OCInterval["OCInterval"] = num_value;
                                item.Extend = jobj_extend_OCInterval.ToString(Formatting.None);
                                item.ConditionType = 1;
                                int status_OCInterval3 = 0;
                                int.TryParse((jobj_setting["TradeAlert_OCInterval_Enable"]).ToString(), out status_OCInterval3);
                                item.Status = status_OCInterval3;
                                break;
                            case "TradeAlert_PlaceCount":
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    break;
                                }
                                JObject jobj_extend_PlaceCount = new JObject();
                                jobj_extend_PlaceCount["PlaceCount"] = num_value;
                                // The interval is copied only when the setting has one and is
                                // raised to at least 1000. A stored "500" is sent as 1000, and an
                                // unparsable value also becomes 1000 because TryParse writes 0
                                // before the clamp. Example Extend:
                                // {"PlaceCount":5,"PlaceInterval":3000}.
                                if (list_key.Contains("TradeAlert_PlaceInterval"))
                                {
                                    int num_value_2 = 1000;
                                    int.TryParse((jobj_setting["TradeAlert_PlaceInterval"]).ToString(), out num_value_2);
                                    if (num_value_2 < 1000)
                                    {
                                        num_value_2 = 1000;
                                    }
                                    jobj_extend_PlaceCount["PlaceInterval"] = num_value_2;
                                }
                                item.Extend = jobj_extend_PlaceCount.ToString(Formatting.None);

                                item.ConditionType = 1;
                                int status_PlaceCount = 0;
                                int.TryParse((jobj_setting["TradeAlert_PlaceCount_Enable"]).ToString(), out status_PlaceCount);
                                item.Status = status_PlaceCount;
                                break;
                            case "TradeAlert_CancelCount":
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    break;
                                }
                                JObject jobj_extend_CancelCount = new JObject();
                                jobj_extend_CancelCount["CancelCount"] = num_value;
                                // Same interval rule as PlaceCount, written as CancelInterval.
                                if (list_key.Contains("TradeAlert_CancelInterval"))
                                {
                                    int num_value_2 = 1000;
                                    int.TryParse((jobj_setting["TradeAlert_CancelInterval"]).ToString(), out num_value_2);
                                    if (num_value_2 < 1000)
                                    {
                                        num_value_2 = 1000;
                                    }
                                    jobj_extend_CancelCount["CancelInterval"] = num_value_2;
                                }
                                item.Extend = jobj_extend_CancelCount.ToString(Formatting.None);

                                item.ConditionType = 1;
                                int status_CancelCount = 0;
                                int.TryParse((jobj_setting["TradeAlert_CancelCount_Enable"]).ToString(), out status_CancelCount);
                                item.Status = status_CancelCount;
                                break;
                            default:
                                // Keys with no case here, such as the _Enable keys and Name,
                                // create no alert item.
                                item = null;
                                break;
                        }

                        // Sent to TCore through TradeAccount.self and appended to the account's
                        // cached list, which is created on first use.
                        if (item != null)
                        {
                            TradeAccount.self.AddTradeAlertItem(item);
                            lock (TradeAccount.dict_tradeAlertItem)
                            {
                                if (!TradeAccount.dict_tradeAlertItem.ContainsKey(account))
                                {
                                    List<TradeAlertItem> list = new List<TradeAlertItem>();
                                    TradeAccount.dict_tradeAlertItem[account] = list;
                                }
                                TradeAccount.dict_tradeAlertItem[account].Add(item);
                            }
                        }

                        // The same key is then tried as an order-security setting; only OpenLimit
                        // and OcDelayTime match.
                        TCTradeAdvAPILib.OrderSecurityItem item2 = Setting.NewOrderSecurityItem(account, product);
                        item2.Action = 1; //add
                        item2.UserKey = key;
                        // num_value is reset and parsed again for this second switch.
                        num_value = 0;
                        int.TryParse((jobj_setting[key]).ToString(), out num_value);
                        string_value = "";
                        switch (key)
                        {
                            case "TradeAlert_OpenLimit":
                                item2.OpenLimit = num_value;
                                int status_OpenLimit = 0;
                                int.TryParse((jobj_setting["TradeAlert_OpenLimit_Enable"]).ToString(), out status_OpenLimit);
                                item2.Status = status_OpenLimit;
                                break;
                            case "TradeAlert_OcDelayTime":
                                if (Common.version_type == Common.VersionType.TW)
                                {
                                    break;
                                }
                                item2.OcDelayTime = num_value;
                                int status_OcDelayTime = 0;
                                int.TryParse((jobj_setting["TradeAlert_OcDelayTime_Enable"]).ToString(), out status_OcDelayTime);
                                item2.Status = status_OcDelayTime;
                                break;
                            default:
                                // Every other key, including all alert keys, creates no
                                // order-security item.
                                item2 = null;
                                break;
                        }

                        if (item2 != null)
                        {
                            // Sent through TradeAccount.self and appended to
                            // Setting.dict_orderSecurityItem for the account, which is created on
                            // first use.
                            TradeAccount.self.AddOrderSecurity(item2);
                            lock (Setting.dict_orderSecurityItem)
                            {
                                if (!Setting.dict_orderSecurityItem.ContainsKey(account))
                                {
                                    List<OrderSecurityItem> list = new List<OrderSecurityItem>();
                                    Setting.dict_orderSecurityItem[account] = list;
                                }
                                Setting.dict_orderSecurityItem[account].Add(item2);
                            }
                        }
                    }
                }

                // Disposed after the drain, so the next AddSetToTCoreQueue arms a new timer.
                if (setToTCoreTimer != null)
                {
                    setToTCoreTimer.Dispose();
                    setToTCoreTimer = null;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Loads RiskSetting_default.ini from the application root into
        /// dict_account_setting_default: each section name becomes the outer key and each key=value
        /// line an entry. LoadSetting parses these values as JSON, so each value is expected to
        /// hold a product's setting object. A missing file or a null section list leaves the
        /// defaults as they were.
        /// </summary>
        private void ReadDefaultINI()
        {
            try
            {
                string inifilePath = Prop.AppRootPath + "RiskSetting_default.ini";
                if (System.IO.File.Exists(inifilePath))
                {
                    string[] sections = Common.ReadSections(inifilePath);
                    if (sections == null)
                    {
                        return;
                    }
                    for (int i = 0; i < sections.Length; i++)
                    {
                        string section = sections[i];
                        Dictionary<string, string> dict = new Dictionary<string, string>();
                        string[] iniValues = Common.ReadKeyValuePairs(section, inifilePath);

                        if (iniValues != null)
                        {
                            foreach (string key_value in iniValues)
                            {
                                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[ReadDefaultINI] key_value=" + key_value });
                                // Only the text between the first and second '=' is kept, so
                                // "k=a=b" stores "a". A line with no '=' throws on kv[1], and the
                                // catch ends the whole read.
                                string[] kv = key_value.Split('=');
                                string k = kv[0];
                                string v = kv[1];
                                dict[k] = v;
                            }
                            // A section whose pairs come back null adds no entry.
                            dict_account_setting_default[section] = dict;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// Reloads on the first Loaded event only; later Loaded events are ignored, as are all of
        /// them when the panel is disabled.
        /// </summary>
        private void RiskSetting_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1") == "0")
                {
                    return;
                }

                if (fistLoaded)
                {
                    fistLoaded = false;

                    Reload();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Each checkbox click passes its _Enable key; ConfirmChange treats it like the value key
        /// and writes both from the current controls.
        /// </summary>
        private void checkBox_interval_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_Interval_Enable");
        }

        private void checkBox_frequency_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_Frequency_Enable");
        }

        private void checkBox_trades_alert_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_TradesAlert_Enable");
        }

        private void checkBox_trades_block_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_TradesBlock_Enable");
        }

        private void checkBox_open_limit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_OpenLimit_Enable");
        }

        private void checkBox_oc_delay_time_Click(object sender, RoutedEventArgs e)
        {
            // Open/close delay, max quantity, open/close interval, place count and cancel count
            // are not confirmed from these handlers on the TW build.
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_OcDelayTime_Enable");
            }
        }

        private void CheckBox_maxQty_Click(object sender, RoutedEventArgs e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_MaxQty_Enable");
            }
        }

        private void CheckBox_oc_interval_Click(object sender, RoutedEventArgs e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_OCInterval_Enable");
            }
        }

        private void CheckBox_place_count_Click(object sender, RoutedEventArgs e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_PlaceCount_Enable");
            }
        }

        private void CheckBox_cancel_count_Click(object sender, RoutedEventArgs e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_CancelCount_Enable");
            }
        }

        /// <summary>
        /// Records the selected product's tag, adjusts units and steps for stock products, then
        /// reloads the controls. A null selection, such as the reset to -1 in
        /// comboBox_account_SelectionChanged, does nothing.
        /// </summary>
        private void listBox_product_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (listBox_product.SelectedItem == null)
                {
                    return;
                }

                ListBoxItem listBoxItem = listBox_product.SelectedItem as ListBoxItem;
                if (listBoxItem != null)
                {
                    if (listBoxItem.Tag != null)
                    {
                        select_symbol = listBoxItem.Tag.ToString();
                    }
                }

                // Stock products (the "STOCK" entry or symbols starting with "TC.S.") hide the
                // open-limit row, switch the unit text resource and step quantities by 100, with
                // max quantity capped at 1,000,000. Other products step by 1 up to Int32.MaxValue.
                if (select_symbol == "STOCK" || select_symbol.StartsWith("TC.S."))
                {
                    text_open_limit.Visibility = Visibility.Collapsed;
                    checkBox_open_limit.Visibility = Visibility.Collapsed;
                    stackPanel_open_limit.Visibility = Visibility.Collapsed;
                    line1.Visibility = Visibility.Collapsed;
                    text_unit2.Text = Func.GetResource("APPM.k3614.2", "").ToString();
                    intUpDown_open_limit.Increment = 100;
                    intUpDown_frequency.Increment = 100;
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        intUpDown_maxQty.Increment = 100;
                    }
                    intUpDown_maxQty.Maximum = 1000000;
                }
                else
                {
                    text_open_limit.Visibility = Visibility.Visible;
                    checkBox_open_limit.Visibility = Visibility.Visible;
                    stackPanel_open_limit.Visibility = Visibility.Visible;
                    line1.Visibility = Visibility.Visible;
                    text_unit2.Text = Func.GetResource("APPM.k3614.1", "").ToString();
                    intUpDown_open_limit.Increment = 1;
                    intUpDown_frequency.Increment = 1;
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        intUpDown_maxQty.Increment = 1;
                    }
                    intUpDown_maxQty.Maximum = Int32.MaxValue;
                }

                // Reapplied on each selection so the TW build keeps the delay row hidden.
                if (Common.version_type == Common.VersionType.TW)
                {
                    line_oc_delay_time.Visibility = Visibility.Collapsed;
                    title_oc_delay_time.Visibility = Visibility.Collapsed;
                    checkBox_oc_delay_time.Visibility = Visibility.Collapsed;
                    stackPanel_oc_delay_time.Visibility = Visibility.Collapsed;
                }

                // LoadSetting reads select_broker_acc and select_symbol, so both must be set
                // before this call.
                LoadSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Deletes the selected account from TCore and the config, removes its entry and selects
        /// the first entry; that selection change reloads the controls through
        /// comboBox_account_SelectionChanged.
        /// </summary>
        private void btn_delete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var selectedItem = comboBox_account.SelectedItem;
                ComboBoxItem comboBoxItem = selectedItem as ComboBoxItem;
                if (comboBoxItem != null)
                {
                    string broker_acc = comboBoxItem.Tag.ToString();
                    DeleteAccount(broker_acc);

                    comboBox_account.Items.Remove(selectedItem);
                    comboBox_account.SelectedIndex = 0;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }



        /// <summary>
        /// Removes every trace of one account: its place in the saved alert-account list, each
        /// TCore alert and order-security item cached for it, its tracked symbol list and its
        /// settings. It then queues an upload of the smaller config.
        /// </summary>
        private void DeleteAccount(string broker_acc)
        {
            try
            {
                lock (TradeAccount.list_tradeAlertAccount)
                {
                    if (TradeAccount.list_tradeAlertAccount.Contains(broker_acc))
                    {
                        TradeAccount.list_tradeAlertAccount.Remove(broker_acc);
                        // The remaining accounts are saved as a comma-joined list under
                        // TradeAlertAccount.
                        Func.SetAppPermanentData("TradeAlertAccount", string.Join(",", TradeAccount.list_tradeAlertAccount.ToArray()));
                    }
                }

                lock (TradeAccount.dict_tradeAlertItem)
                {
                    if (TradeAccount.dict_tradeAlertItem.ContainsKey(broker_acc))
                    {
                        // Each cached item is deleted from TCore before the account's cache entry
                        // is dropped.
                        foreach (TradeAlertItem item in TradeAccount.dict_tradeAlertItem[broker_acc])
                        {
                            TradeAccount.self.DeleteTradeAlertItem(item);
                        }
                        TradeAccount.dict_tradeAlertItem[broker_acc].Clear();
                        TradeAccount.dict_tradeAlertItem.Remove(broker_acc);
                    }
                }

                lock (Setting.dict_orderSecurityItem)
                {
                    if (Setting.dict_orderSecurityItem.ContainsKey(broker_acc))
                    {
                        foreach (TCTradeAdvAPILib.OrderSecurityItem item in Setting.dict_orderSecurityItem[broker_acc])
                        {
                            TradeAccount.self.DeleteOrderSecurity(item);
                        }
                        Setting.dict_orderSecurityItem[broker_acc].Clear();
                        Setting.dict_orderSecurityItem.Remove(broker_acc);
                    }
                }

                // The tracked symbol list is removed without taking a lock, unlike the two caches
                // above.
                if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(broker_acc))
                {
                    TradeAccount.dict_tradeAlertSymbolList.Remove(broker_acc);
                }
                if (dict_account_setting.ContainsKey(broker_acc))
                {
                    dict_account_setting.Remove(broker_acc);
                }
                // Only dict_account_setting changes the upload; the defaults for this account are
                // kept.
                AddSetUserConfigQueue();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Hides the host window when the control sits directly in a Window; otherwise it does
        /// nothing.
        /// </summary>
        private void btn_cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Window w = this.Parent as Window;
                if (w != null)
                {
                    w.Hide();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 管控值改變進行更新
        /// </summary>
        /// <param name="value_key"></param>
        private void ConfirmChange(string value_key)
        {
            // Writes one setting for the selected account and product from the current controls.
            // It records the symbol for the account, makes sure a non-ALL account is listed and
            // has cache lists, updates the matching TCore item through TradeAccount.self, rewrites
            // the product's JSON in dict_account_setting and queues an upload. A value key and its
            // _Enable key share a case, so either trigger writes both.
            try
            {
                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1") == "0")
                {
                    return;
                }

                // Symbols of an account already in the alert list are tracked under that account;
                // symbols of any other account, including "ALL", are tracked under the "ALL" key.
                if (select_symbol != "")
                {
                    if (TradeAccount.list_tradeAlertAccount.Contains(select_broker_acc))
                    {
                        if (!TradeAccount.dict_tradeAlertSymbolList.ContainsKey(select_broker_acc))
                        {
                            List<string> list = new List<string>();
                            TradeAccount.dict_tradeAlertSymbolList[select_broker_acc] = list;
                        }
                        if (!TradeAccount.dict_tradeAlertSymbolList[select_broker_acc].Contains(select_symbol))
                        {
                            TradeAccount.dict_tradeAlertSymbolList[select_broker_acc].Add(select_symbol);
                        }
                    }
                    else
                    {
                        if (!TradeAccount.dict_tradeAlertSymbolList.ContainsKey("ALL"))
                        {
                            List<string> list = new List<string>();
                            TradeAccount.dict_tradeAlertSymbolList["ALL"] = list;
                        }
                        if (!TradeAccount.dict_tradeAlertSymbolList["ALL"].Contains(select_symbol))
                        {
                            TradeAccount.dict_tradeAlertSymbolList["ALL"].Add(select_symbol);
                        }
                    }
                }

                // A real account is listed and saved as an alert account on its first change, and
                // gets empty lists in both item caches.
                if (select_broker_acc != "ALL")
                {
                    lock (TradeAccount.list_tradeAlertAccount)
                    {
                        if (!TradeAccount.list_tradeAlertAccount.Contains(select_broker_acc))
                        {
                            TradeAccount.list_tradeAlertAccount.Add(select_broker_acc);
                            Func.SetAppPermanentData("TradeAlertAccount", string.Join(",", TradeAccount.list_tradeAlertAccount.ToArray()));
                        }
                    }

                    lock (TradeAccount.dict_tradeAlertItem)
                    {
                        if (!TradeAccount.dict_tradeAlertItem.ContainsKey(select_broker_acc))
                        {
                            List<TradeAlertItem> list = new List<TradeAlertItem>();
                            TradeAccount.dict_tradeAlertItem[select_broker_acc] = list;
                        }
                    }

                    lock (Setting.dict_orderSecurityItem)
                    {
                        if (!Setting.dict_orderSecurityItem.ContainsKey(select_broker_acc))
                        {
                            List<OrderSecurityItem> list = new List<OrderSecurityItem>();
                            Setting.dict_orderSecurityItem[select_broker_acc] = list;
                        }
                    }
                }

                // The product's stored JSON is the starting point, so keys written earlier by
                // other cases survive. A missing account gets an empty inner dictionary here,
                // which the final assignment relies on.
                JObject jobj_setting = null;
                if (dict_account_setting.ContainsKey(select_broker_acc))
                {
                    if ((dict_account_setting[select_broker_acc]).ContainsKey(select_symbol))
                    {
                        jobj_setting = JsonConvert.DeserializeObject((dict_account_setting[select_broker_acc])[select_symbol]) as JObject;
                    }
                }
                else
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict_account_setting[select_broker_acc] = dict;
                }

                if (jobj_setting == null)
                {
                    jobj_setting = new JObject();
                }

                // The cached display name, when there is one, is stored in the setting as Name.
                if (Common.dict_product_name.ContainsKey(select_symbol))
                {
                    string symbolName = Common.dict_product_name[select_symbol];
                    jobj_setting["Name"] = symbolName;
                }

                switch (value_key)
                {
                    case "TradeAlert_Interval":
                    case "TradeAlert_Interval_Enable":
                        // Interval and frequency are written only on the JALRELOR and TW builds;
                        // on others these cases store the JSON unchanged.
                        if (MainContent.TCSystemName.StartsWith("JALRELOR") ||
                            Common.version_type == Common.VersionType.JALRELOR ||
                            Common.version_type == Common.VersionType.TW)
                        {
                            // Value.Value reads the nullable spin value; an empty box throws
                            // InvalidOperationException, the catch logs it and nothing for this
                            // key is stored.
                            int interval = intUpDown_interval.Value.Value;
                            string string_interval = "";
                            int interval_enable = checkBox_interval.IsChecked == true ? 1 : 0;
                            string whichValue_Interval = "TradeAlert_Interval";
                            TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, interval, string_interval, interval_enable, whichValue_Interval, select_symbol);

                            jobj_setting["TradeAlert_Interval"] = interval.ToString();
                            jobj_setting["TradeAlert_Interval_Enable"] = interval_enable.ToString();
                        }
                        break;
                    case "TradeAlert_Frequency":
                    case "TradeAlert_Frequency_Enable":
                        if (MainContent.TCSystemName.StartsWith("JALRELOR") ||
                            Common.version_type == Common.VersionType.JALRELOR ||
                            Common.version_type == Common.VersionType.TW)
                        {
                            int interval2 = 0;
                            // Frequency is stored as "<count>/1000"; for example, a spin value of
                            // 5 gives "5/1000", sent with an interval of 0.
                            string string_interval2 = (intUpDown_frequency.Value.Value).ToString() + "/1000";
                            int interval2_enable = checkBox_frequency.IsChecked == true ? 1 : 0;
                            string whichValue_Interval2 = "TradeAlert_Frequency";
                            TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, interval2, string_interval2, interval2_enable, whichValue_Interval2, select_symbol);

                            jobj_setting["TradeAlert_Frequency"] = string_interval2;
                            jobj_setting["TradeAlert_Frequency_Enable"] = interval2_enable.ToString();
                        }
                        break;
                    case "TradeAlert_TradesAlert":
                    case "TradeAlert_TradesAlert_Enable":
                        int trades_alert = intUpDown_trades_alert.Value.Value;
                        string string_trades_alert = "";
                        int trades_alert_enable = checkBox_trades_alert.IsChecked == true ? 1 : 0;
                        string whichValue_TradesAlert = "TradeAlert_TradesAlert";
                        TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, trades_alert, string_trades_alert, trades_alert_enable, whichValue_TradesAlert, select_symbol);

                        jobj_setting["TradeAlert_TradesAlert"] = trades_alert.ToString();
                        jobj_setting["TradeAlert_TradesAlert_Enable"] = trades_alert_enable.ToString();
                        break;
                    case "TradeAlert_TradesBlock":
                    case "TradeAlert_TradesBlock_Enable":
                        int trades_block = intUpDown_trades_block.Value.Value;
                        string string_trades_block = "";
                        int trades_block_enable = checkBox_trades_block.IsChecked == true ? 1 : 0;
                        string whichValue_TradesBlock = "TradeAlert_TradesBlock";
                        TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, trades_block, string_trades_block, trades_block_enable, whichValue_TradesBlock, select_symbol);

                        jobj_setting["TradeAlert_TradesBlock"] = trades_block.ToString();
                        jobj_setting["TradeAlert_TradesBlock_Enable"] = trades_block_enable.ToString();
                        break;
                    case "TradeAlert_OpenLimit":
                    case "TradeAlert_OpenLimit_Enable":
                        int open_limit = intUpDown_open_limit.Value.Value;
                        string string_open_limit = "";
                        int open_limit_enable = checkBox_open_limit.IsChecked == true ? 1 : 0;
                        string whichValue_OpenLimit = "TradeAlert_OpenLimit";
                        // Open limit and open/close delay are order-security settings and go
                        // through ModifyOrderSecurityItem; every other key is a trade-alert
                        // setting.
                        TradeAccount.self.ModifyOrderSecurityItem(select_broker_acc, open_limit, string_open_limit, open_limit_enable, whichValue_OpenLimit, select_symbol);

                        jobj_setting["TradeAlert_OpenLimit"] = open_limit.ToString();
                        jobj_setting["TradeAlert_OpenLimit_Enable"] = open_limit_enable.ToString();
                        break;
                    case "TradeAlert_OcDelayTime":
                    case "TradeAlert_OcDelayTime_Enable":
                        // On the TW build this case stores the JSON unchanged, apart from Name.
                        if (Common.version_type == Common.VersionType.TW)
                        {
                            break;
                        }
                        int oc_delay_time = intUpDown_oc_delay_time.Value.Value;
                        string string_oc_delay_time = "";
                        int oc_delay_time_enable = checkBox_oc_delay_time.IsChecked == true ? 1 : 0;
                        string whichValue_OcDelayTime = "TradeAlert_OcDelayTime";
                        TradeAccount.self.ModifyOrderSecurityItem(select_broker_acc, oc_delay_time, string_oc_delay_time, oc_delay_time_enable, whichValue_OcDelayTime, select_symbol);

                        jobj_setting["TradeAlert_OcDelayTime"] = oc_delay_time.ToString();
                        jobj_setting["TradeAlert_OcDelayTime_Enable"] = oc_delay_time_enable.ToString();
                        break;
                    case "TradeAlert_MaxQty":
                    case "TradeAlert_MaxQty_Enable":
                        if (Common.version_type == Common.VersionType.TW)
                        {
                            break;
                        }
                        int maxQty = intUpDown_maxQty.Value.Value;
                        string string_maxQty = "";
                        int maxQty_enable = checkBox_maxQty.IsChecked == true ? 1 : 0;
                        string whichValue_MaxQty = "TradeAlert_MaxQty";
                        TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, maxQty, string_maxQty, maxQty_enable, whichValue_MaxQty, select_symbol);

                        jobj_setting["TradeAlert_MaxQty"] = maxQty.ToString();
                        jobj_setting["TradeAlert_MaxQty_Enable"] = maxQty_enable.ToString();
                        break;
                    case "TradeAlert_OCInterval":
                    case "TradeAlert_OCInterval_Enable":
                        if (Common.version_type == Common.VersionType.TW)
                        {
                            break;
                        }
                        int ocInterval = intUpDown_oc_interval.Value.Value;
                        string string_ocInterval = "";
                        int ocInterval_enable = checkBox_oc_interval.IsChecked == true ? 1 : 0;
                        string whichValue_OCInterval = "TradeAlert_OCInterval";
                        TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, ocInterval, string_ocInterval, ocInterval_enable, whichValue_OCInterval, select_symbol);

                        jobj_setting["TradeAlert_OCInterval"] = ocInterval.ToString();
                        jobj_setting["TradeAlert_OCInterval_Enable"] = ocInterval_enable.ToString();
                        break;
                    case "TradeAlert_PlaceCount":
                    case "TradeAlert_PlaceCount_Enable":
                        if (Common.version_type == Common.VersionType.TW)
                        {
                            break;
                        }
                        int placeCount = intUpDown_place_count.Value.Value;
                        // The interval spin box holds thousands: a value of 3 is passed and stored
                        // as "3000", and LoadSetting divides by 1000 to show it again.
                        string string_placeCount = (intUpDown_place_interval.Value.Value * 1000).ToString();
                        int placeCount_enable = checkBox_place_count.IsChecked == true ? 1 : 0;
                        string whichValue_PlaceCount = "TradeAlert_PlaceCount";
                        TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, placeCount, string_placeCount, placeCount_enable, whichValue_PlaceCount, select_symbol);

                        jobj_setting["TradeAlert_PlaceCount"] = placeCount.ToString();
                        jobj_setting["TradeAlert_PlaceInterval"] = string_placeCount;
                        jobj_setting["TradeAlert_PlaceCount_Enable"] = placeCount_enable.ToString();
                        break;
                    case "TradeAlert_CancelCount":
                    case "TradeAlert_CancelCount_Enable":
                        if (Common.version_type == Common.VersionType.TW)
                        {
                            break;
                        }
                        int cancelCount = intUpDown_cancel_count.Value.Value;
                        // Same scaling for the cancel interval: a spin value of 2 is stored as
                        // "2000".
                        string string_cancelCount = (intUpDown_cancel_interval.Value.Value * 1000).ToString();
                        int cancelCount_enable = checkBox_cancel_count.IsChecked == true ? 1 : 0;
                        string whichValue_CancelCount = "TradeAlert_CancelCount";
                        TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, cancelCount, string_cancelCount, cancelCount_enable, whichValue_CancelCount, select_symbol);

                        jobj_setting["TradeAlert_CancelCount"] = cancelCount.ToString();
                        jobj_setting["TradeAlert_CancelInterval"] = string_cancelCount;
                        jobj_setting["TradeAlert_CancelCount_Enable"] = cancelCount_enable.ToString();
                        break;
                    default:
                        break;
                }
                (dict_account_setting[select_broker_acc])[select_symbol] = jobj_setting.ToString(Formatting.None);

                // The product's JSON has just been rewritten; the debounced upload picks it up
                // with every other account.
                AddSetUserConfigQueue();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Fills the controls for the selected account and product. If TCore has a cached alert
        /// item for this product, the controls show the cached items. Otherwise they show the "ALL"
        /// defaults, and every setting is then confirmed, which writes those defaults into the
        /// config and TCore.
        /// </summary>
        private void LoadSetting()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[LoadSetting] start" });
                string EnableRiskSetting = Func.GetAppGlobalPermanentData("EnableRiskSetting", "1");
                if (EnableRiskSetting == "0")
                {
                    return;
                }

                // Detaching keeps the IsChecked and Value changes made below from reaching
                // ConfirmChange; this list mirrors the constructor's.
                checkBox_open_limit.Click -= checkBox_open_limit_Click;
                checkBox_interval.Click -= checkBox_interval_Click;
                checkBox_frequency.Click -= checkBox_frequency_Click;
                checkBox_oc_delay_time.Click -= checkBox_oc_delay_time_Click;
                checkBox_trades_alert.Click -= checkBox_trades_alert_Click;
                checkBox_trades_block.Click -= checkBox_trades_block_Click;
                if (Common.version_type != Common.VersionType.TW)
                {
                    checkBox_maxQty.Click -= CheckBox_maxQty_Click;
                    checkBox_oc_interval.Click -= CheckBox_oc_interval_Click;
                    checkBox_place_count.Click -= CheckBox_place_count_Click;
                    checkBox_cancel_count.Click -= CheckBox_cancel_count_Click;
                }

                intUpDown_open_limit.ValueChanged -= intUpDown_open_limit_ValueChanged;
                intUpDown_interval.ValueChanged -= intUpDown_interval_ValueChanged;
                intUpDown_frequency.ValueChanged -= intUpDown_frequency_ValueChanged;
                intUpDown_oc_delay_time.ValueChanged -= intUpDown_oc_delay_time_ValueChanged;
                intUpDown_trades_alert.ValueChanged -= intUpDown_trades_alert_ValueChanged;
                intUpDown_trades_block.ValueChanged -= intUpDown_trades_block_ValueChanged;
                if (Common.version_type != Common.VersionType.TW)
                {
                    intUpDown_maxQty.ValueChanged -= IntUpDown_maxQty_ValueChanged;
                    intUpDown_oc_interval.ValueChanged -= IntUpDown_oc_interval_ValueChanged;
                    intUpDown_place_count.ValueChanged -= IntUpDown_place_count_ValueChanged;
                    intUpDown_place_interval.ValueChanged -= IntUpDown_place_interval_ValueChanged;
                    intUpDown_cancel_count.ValueChanged -= IntUpDown_cancel_count_ValueChanged;
                    intUpDown_cancel_interval.ValueChanged -= IntUpDown_cancel_interval_ValueChanged;
                }

                bool isProductNotFoundInTCore = true;

                // The button row is hidden for the ALL account.
                if (select_broker_acc == "ALL")
                {
                    grid_buttons.Visibility = Visibility.Collapsed;
                }
                else
                {
                    grid_buttons.Visibility = Visibility.Visible;
                }

                // A product counts as present only if the account has a cached alert item with its
                // symbol; order-security items alone do not count. For ALL, the symbol must also
                // be non-empty.
                lock (TradeAccount.dict_tradeAlertItem)
                {
                    if (TradeAccount.dict_tradeAlertItem.ContainsKey(select_broker_acc))
                    {
                        if (select_broker_acc == "ALL")
                        {
                            foreach (TradeAlertItem item in TradeAccount.dict_tradeAlertItem[select_broker_acc])
                            {
                                if (select_symbol != "" && item.Symbol == select_symbol)
                                {
                                    isProductNotFoundInTCore = false;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            foreach (TradeAlertItem item in TradeAccount.dict_tradeAlertItem[select_broker_acc])
                            {
                                if (item.Symbol == select_symbol)
                                {
                                    isProductNotFoundInTCore = false;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (isProductNotFoundInTCore)
                {
                    // Fallbacks when no default covers a key: every value 0, every flag off, and
                    // both count intervals 1000, which is shown as 1.
                    string interval = "0";
                    string frequency = "0";
                    string trades_alert = "0";
                    string trades_block = "0";
                    string open_limit = "0";
                    string oc_delay_time = "0";
                    string maxQty = "0";

                    string oc_interval = "0";
                    string place_count = "0";
                    string place_interval = "1000";
                    string cancel_count = "0";
                    string cancel_interval = "1000";

                    string interval_enable = "0";
                    string frequency_enable = "0";
                    string trades_alert_enable = "0";
                    string trades_block_enable = "0";
                    string open_limit_enable = "0";
                    string oc_delay_time_enable = "0";
                    string maxQty_enable = "0";

                    string oc_interval_enable = "0";
                    string place_count_enable = "0";
                    string cancel_count_enable = "0";

                    // Defaults come only from the "ALL" section of dict_account_setting_default,
                    // whatever account is selected.
                    if (dict_account_setting_default.ContainsKey("ALL"))
                    {
                        string product_key = select_symbol;
                        Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "select_symbol=" + select_symbol });

                        // Symbols map to their category default: a "TC.F." symbol reads "FUTURE",
                        // "TC.O." reads "OPTION", "TC.S." reads "STOCK", and "" reads "ALL". Any
                        // other tag, such as "FUTURE" itself, is used as it is.
                        if (select_symbol.StartsWith("TC.F."))
                        {
                            product_key = "FUTURE";
                        }
                        else if (select_symbol.StartsWith("TC.O."))
                        {
                            product_key = "OPTION";
                        }
                        else if (select_symbol.StartsWith("TC.S."))
                        {
                            product_key = "STOCK";
                        }
                        if (select_symbol == "")
                        {
                            product_key = "ALL";
                        }

                        if (dict_account_setting_default["ALL"].ContainsKey(product_key))
                        {
                            string data = (dict_account_setting_default["ALL"])[product_key];
                            try
                            {
                                // A default that fails to parse is skipped by the empty catch,
                                // leaving every fallback in place.
                                JObject jobj_setting = JsonConvert.DeserializeObject(data) as JObject;

                                if (jobj_setting["TradeAlert_OpenLimit_Enable"] != null)
                                {
                                    open_limit_enable = (jobj_setting["TradeAlert_OpenLimit_Enable"]).ToString();
                                }
                                if (jobj_setting["TradeAlert_OpenLimit"] != null)
                                {
                                    open_limit = (jobj_setting["TradeAlert_OpenLimit"]).ToString();
                                }
                                if (jobj_setting["TradeAlert_Interval_Enable"] != null)
                                {
                                    interval_enable = (jobj_setting["TradeAlert_Interval_Enable"]).ToString();
                                }
                                if (jobj_setting["TradeAlert_Interval"] != null)
                                {
                                    interval = (jobj_setting["TradeAlert_Interval"]).ToString();
                                }
                                if (jobj_setting["TradeAlert_Frequency_Enable"] != null)
                                {
                                    frequency_enable = (jobj_setting["TradeAlert_Frequency_Enable"]).ToString();
                                }
                                if (jobj_setting["TradeAlert_Frequency"] != null)
                                {
                                    frequency = (jobj_setting["TradeAlert_Frequency"]).ToString();
                                }

                                // Keys that exist only outside the TW build are read only there.
                                if (Common.version_type != Common.VersionType.TW)
                                {
                                    if (jobj_setting["TradeAlert_OcDelayTime_Enable"] != null)
                                    {
                                        oc_delay_time_enable = (jobj_setting["TradeAlert_OcDelayTime_Enable"]).ToString();
                                    }
                                    if (jobj_setting["TradeAlert_OcDelayTime"] != null)
                                    {
                                        oc_delay_time = (jobj_setting["TradeAlert_OcDelayTime"]).ToString();
                                    }

                                    if (jobj_setting["TradeAlert_MaxQty_Enable"] != null)
                                    {
                                        maxQty_enable = (jobj_setting["TradeAlert_MaxQty_Enable"]).ToString();
                                    }
                                    if (jobj_setting["TradeAlert_MaxQty"] != null)
                                    {
                                        maxQty = (jobj_setting["TradeAlert_MaxQty"]).ToString();
                                    }

                                    if (jobj_setting["TradeAlert_OCInterval_Enable"] != null)
                                    {
                                        oc_interval_enable = (jobj_setting["TradeAlert_OCInterval_Enable"]).ToString();
                                    }
                                    if (jobj_setting["TradeAlert_OCInterval"] != null)
                                    {
                                        oc_interval = (jobj_setting["TradeAlert_OCInterval"]).ToString();
                                    }

                                    if (jobj_setting["TradeAlert_PlaceCount_Enable"] != null)
                                    {
                                        place_count_enable = (jobj_setting["TradeAlert_PlaceCount_Enable"]).ToString();
                                    }
                                    if (jobj_setting["TradeAlert_PlaceCount"] != null)
                                    {
                                        place_count = (jobj_setting["TradeAlert_PlaceCount"]).ToString();
                                    }
                                    if (jobj_setting["TradeAlert_PlaceInterval"] != null)
                                    {
                                        place_interval = (jobj_setting["TradeAlert_PlaceInterval"]).ToString();
                                    }

                                    if (jobj_setting["TradeAlert_CancelCount_Enable"] != null)
                                    {
                                        cancel_count_enable = (jobj_setting["TradeAlert_CancelCount_Enable"]).ToString();
                                    }
                                    if (jobj_setting["TradeAlert_CancelCount"] != null)
                                    {
                                        cancel_count = (jobj_setting["TradeAlert_CancelCount"]).ToString();
                                    }
                                    if (jobj_setting["TradeAlert_CancelInterval"] != null)
                                    {
                                        cancel_interval = (jobj_setting["TradeAlert_CancelInterval"]).ToString();
                                    }
                                }

                                if (jobj_setting["TradeAlert_TradesAlert_Enable"] != null)
                                {
                                    trades_alert_enable = (jobj_setting["TradeAlert_TradesAlert_Enable"]).ToString();
                                }
                                if (jobj_setting["TradeAlert_TradesAlert"] != null)
                                {
                                    trades_alert = (jobj_setting["TradeAlert_TradesAlert"]).ToString();
                                }
                                if (jobj_setting["TradeAlert_TradesBlock_Enable"] != null)
                                {
                                    trades_block_enable = (jobj_setting["TradeAlert_TradesBlock_Enable"]).ToString();
                                }
                                if (jobj_setting["TradeAlert_TradesBlock"] != null)
                                {
                                    trades_block = (jobj_setting["TradeAlert_TradesBlock"]).ToString();
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }

                    // Configurable limits for the JALRELOR build. The flags default to "1", which
                    // locks the interval and frequency checkboxes. The bounds default to a minimum
                    // interval of 10 and a maximum frequency of 100 when the property is missing
                    // or not an integer.
                    if (MainContent.TCSystemName.StartsWith("JALRELOR") ||
                    Common.version_type == Common.VersionType.JALRELOR)
                    {
                        string TradeAlert_Interval_Block = (Func.GetAppCommonProperty("TradeAlert_Interval_Block", "1")).ToString();
                        string TradeAlert_Frequency_Block = (Func.GetAppCommonProperty("TradeAlert_Frequency_Block", "1")).ToString();
                        string TradeAlert_Interval_Min = (Func.GetAppCommonProperty("TradeAlert_Interval_Min", "10")).ToString();
                        string TradeAlert_Frequency_Max = (Func.GetAppCommonProperty("TradeAlert_Frequency_Max", "100")).ToString();

                        if (TradeAlert_Interval_Block == "1")
                        {
                            checkBox_interval.IsEnabled = false;
                        }
                        else
                        {
                            checkBox_interval.IsEnabled = true;
                        }

                        if (TradeAlert_Frequency_Block == "1")
                        {
                            checkBox_frequency.IsEnabled = false;
                        }
                        else
                        {
                            checkBox_frequency.IsEnabled = true;
                        }

                        int i_TradeAlert_Interval_Min = 0;
                        if (!Int32.TryParse(TradeAlert_Interval_Min, out i_TradeAlert_Interval_Min))
                        {
                            i_TradeAlert_Interval_Min = 10;
                        }
                        int i_TradeAlert_Frequency_Max = 0;
                        if (!Int32.TryParse(TradeAlert_Frequency_Max, out i_TradeAlert_Frequency_Max))
                        {
                            i_TradeAlert_Frequency_Max = 100;
                        }

                        intUpDown_interval.Minimum = i_TradeAlert_Interval_Min;
                        intUpDown_frequency.Maximum = i_TradeAlert_Frequency_Max;
                    }

                    if (EnableRiskSetting == "0")
                    {
                        interval_enable = "0";
                        frequency_enable = "0";
                        trades_alert_enable = "0";
                        trades_block_enable = "0";
                        open_limit_enable = "0";
                        oc_delay_time_enable = "0";
                        maxQty_enable = "0";
                        oc_interval_enable = "0";
                        place_count_enable = "0";
                        cancel_count_enable = "0";
                    }

                    // A flag checks its box only when it is exactly "1"; anything else unchecks
                    // it.
                    if (interval_enable == "1")
                    {
                        checkBox_interval.IsChecked = true;
                    }
                    else
                    {
                        checkBox_interval.IsChecked = false;
                    }

                    if (frequency_enable == "1")
                    {
                        checkBox_frequency.IsChecked = true;
                    }
                    else
                    {
                        checkBox_frequency.IsChecked = false;
                    }

                    if (trades_alert_enable == "1")
                    {
                        checkBox_trades_alert.IsChecked = true;
                    }
                    else
                    {
                        checkBox_trades_alert.IsChecked = false;
                    }

                    if (trades_block_enable == "1")
                    {
                        checkBox_trades_block.IsChecked = true;
                    }
                    else
                    {
                        checkBox_trades_block.IsChecked = false;
                    }

                    if (open_limit_enable == "1")
                    {
                        checkBox_open_limit.IsChecked = true;
                    }
                    else
                    {
                        checkBox_open_limit.IsChecked = false;
                    }

                    // The non-TW checkboxes are set only outside the TW build, matching the keys
                    // read above.
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        if (oc_delay_time_enable == "1")
                        {
                            checkBox_oc_delay_time.IsChecked = true;
                        }
                        else
                        {
                            checkBox_oc_delay_time.IsChecked = false;
                        }

                        if (maxQty_enable == "1")
                        {
                            checkBox_maxQty.IsChecked = true;
                        }
                        else
                        {
                            checkBox_maxQty.IsChecked = false;
                        }

                        if (oc_interval_enable == "1")
                        {
                            checkBox_oc_interval.IsChecked = true;
                        }
                        else
                        {
                            checkBox_oc_interval.IsChecked = false;
                        }

                        if (place_count_enable == "1")
                        {
                            checkBox_place_count.IsChecked = true;
                        }
                        else
                        {
                            checkBox_place_count.IsChecked = false;
                        }

                        if (cancel_count_enable == "1")
                        {
                            checkBox_cancel_count.IsChecked = true;
                        }
                        else
                        {
                            checkBox_cancel_count.IsChecked = false;
                        }
                    }

                    // Every value that fails to parse shows 0.
                    int num_value = 0;
                    if (Int32.TryParse(interval, out num_value))
                    {
                        intUpDown_interval.Value = num_value;
                    }
                    else
                    {
                        intUpDown_interval.Value = 0;
                    }
                    // Frequency is "<count>/<base>", so "5/1000" shows 5. A string without exactly
                    // one '/' leaves the spin box as it was.
                    string[] arr = frequency.Split('/');
                    if (arr.Length == 2)
                    {
                        if (Int32.TryParse(arr[0], out num_value))
                        {
                            intUpDown_frequency.Value = num_value;
                        }
                        else
                        {
                            intUpDown_frequency.Value = 0;
                        }
                    }
                    if (Int32.TryParse(trades_alert, out num_value))
                    {
                        intUpDown_trades_alert.Value = num_value;
                    }
                    else
                    {
                        intUpDown_trades_alert.Value = 0;
                    }
                    if (Int32.TryParse(trades_block, out num_value))
                    {
                        intUpDown_trades_block.Value = num_value;
                    }
                    else
                    {
                        intUpDown_trades_block.Value = 0;
                    }
                    if (Int32.TryParse(open_limit, out num_value))
                    {
                        intUpDown_open_limit.Value = num_value;
                    }
                    else
                    {
                        intUpDown_open_limit.Value = 0;
                    }

                    if (Common.version_type != Common.VersionType.TW)
                    {
                        if (Int32.TryParse(oc_delay_time, out num_value))
                        {
                            intUpDown_oc_delay_time.Value = num_value;
                        }
                        else
                        {
                            intUpDown_oc_delay_time.Value = 0;
                        }
                        if (Int32.TryParse(maxQty, out num_value))
                        {
                            intUpDown_maxQty.Value = num_value;
                        }
                        else
                        {
                            intUpDown_maxQty.Value = 0;
                        }
                        if (Int32.TryParse(oc_interval, out num_value))
                        {
                            intUpDown_oc_interval.Value = num_value;
                        }
                        else
                        {
                            intUpDown_oc_interval.Value = 0;
                        }
                        if (Int32.TryParse(place_count, out num_value))
                        {
                            intUpDown_place_count.Value = num_value;
                        }
                        else
                        {
                            intUpDown_place_count.Value = 0;
                        }
                        // Stored intervals are clamped to at least 1000, then divided by 1000 with
                        // integer division: "3000" shows 3, "500" shows 1, "2500" shows 2, and
                        // unparsable text shows 1.
                        if (Int32.TryParse(place_interval, out num_value))
                        {
                            if (num_value < 1000)
                            {
                                num_value = 1000;
                            }
                            intUpDown_place_interval.Value = num_value / 1000;
                        }
                        else
                        {
                            intUpDown_place_interval.Value = 1;
                        }

                        if (Int32.TryParse(cancel_count, out num_value))
                        {
                            intUpDown_cancel_count.Value = num_value;
                        }
                        else
                        {
                            intUpDown_cancel_count.Value = 0;
                        }
                        if (Int32.TryParse(cancel_interval, out num_value))
                        {
                            if (num_value < 1000)
                            {
                                num_value = 1000;
                            }
                            intUpDown_cancel_interval.Value = num_value / 1000;
                        }
                        else
                        {
                            intUpDown_cancel_interval.Value = 1;
                        }
                    }

                    // Confirming every key writes the defaults just shown into
                    // dict_account_setting and TCore and queues one debounced upload; the handlers
                    // are still detached, so the control changes above made no extra calls.
                    ConfirmChange("TradeAlert_Interval");
                    ConfirmChange("TradeAlert_Frequency");
                    ConfirmChange("TradeAlert_TradesAlert");
                    ConfirmChange("TradeAlert_TradesBlock");
                    ConfirmChange("TradeAlert_OpenLimit");
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        ConfirmChange("TradeAlert_OcDelayTime");
                        ConfirmChange("TradeAlert_MaxQty");
                        ConfirmChange("TradeAlert_OCInterval");
                        ConfirmChange("TradeAlert_PlaceCount");
                        ConfirmChange("TradeAlert_CancelCount");
                    }
                }
                else
                {
                    // Cached-item path: items with Action 3 or another symbol are skipped. The
                    // first four settings are told apart by UserKey or by which field is set, in
                    // that order, so each item fills at most one of them; the Extend-based
                    // settings are checked separately.
                    lock (TradeAccount.dict_tradeAlertItem)
                    {
                        if (TradeAccount.dict_tradeAlertItem.ContainsKey(select_broker_acc))
                        {
                            foreach (TradeAlertItem item in TradeAccount.dict_tradeAlertItem[select_broker_acc])
                            {
                                if (item == null || item.Action == 3 || item.Symbol != select_symbol)
                                {
                                    continue;
                                }

                                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[LoadSetting] TradeAlertItem " + "Account=" + item.Account + " Action=" + item.Action + " AlertID=" + item.AlertID + " ConditionType=" + item.ConditionType + " Exchange=" + item.Exchange + " Frequency=" + item.Frequency + " Interval=" + item.Interval + " Side=" + item.Side + " Status=" + item.Status + " Symbol=" + item.Symbol + " SymbolType=" + item.SymbolType + " Trades=" + item.Trades + " UserKey=" + item.UserKey + " Extend=" + item.Extend });

                                // Interval matches when UserKey names it or Interval is positive.
                                // Frequency needs a string other than "" or "/". TradesAlert and
                                // TradesBlock with no matching UserKey are told apart by
                                // ConditionType 0 or 1.
                                if (item.UserKey == "TradeAlert_Interval" || item.Interval > 0)
                                {
                                    intUpDown_interval.Value = item.Interval;
                                    checkBox_interval.IsChecked = item.Status == 1 ? true : false;
                                }
                                else if (item.UserKey == "TradeAlert_Frequency" || (item.Frequency != null && item.Frequency != "" && item.Frequency != "/"))
                                {
                                    // For "5/1000" the spin box shows 5; a string with no '/'
                                    // leaves the box and checkbox as they were.
                                    string[] arr = item.Frequency.Split('/');
                                    if (arr.Length > 1)
                                    {
                                        int single = 0;
                                        if (Int32.TryParse(arr[0], out single))
                                        {
                                            intUpDown_frequency.Value = single;
                                        }
                                        else
                                        {
                                            intUpDown_frequency.Value = 0;
                                        }
                                        checkBox_frequency.IsChecked = item.Status == 1 ? true : false;
                                    }
                                }
                                else if (item.UserKey == "TradeAlert_TradesAlert" || (item.Trades > 0 && item.ConditionType == 0))
                                {
                                    intUpDown_trades_alert.Value = item.Trades;
                                    checkBox_trades_alert.IsChecked = item.Status == 1 ? true : false;
                                }
                                else if (item.UserKey == "TradeAlert_TradesBlock" || (item.Trades > 0 && item.ConditionType == 1))
                                {
                                    intUpDown_trades_block.Value = item.Trades;
                                    checkBox_trades_block.IsChecked = item.Status == 1 ? true : false;
                                }

                                // Extend is JSON such as {"MaxQty":50}; parse errors are ignored
                                // and leave the box unchanged.
                                if ((item.UserKey == "TradeAlert_MaxQty" || (item.Extend.Contains("MaxQty"))))
                                {
                                    try
                                    {
                                        if (Common.version_type != Common.VersionType.TW)
                                        {
                                            JObject jobj = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                            if (jobj["MaxQty"] != null)
                                            {
                                                string string_maxQty = (jobj["MaxQty"]).ToString();
                                                int num_maxQty = 0;
                                                if (Int32.TryParse(string_maxQty, out num_maxQty))
                                                {
                                                    intUpDown_maxQty.Value = num_maxQty;
                                                    checkBox_maxQty.IsChecked = item.Status == 1 ? true : false;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }

                                if ((item.UserKey == "TradeAlert_OCInterval" || (item.Extend.Contains("OCInterval"))))
                                {
                                    try
                                    {
                                        if (Common.version_type != Common.VersionType.TW)
                                        {
                                            JObject jobj = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                            if (jobj["OCInterval"] != null)
                                            {
                                                string string_v = (jobj["OCInterval"]).ToString();
                                                int num_v = 0;
                                                if (Int32.TryParse(string_v, out num_v))
                                                {
                                                    intUpDown_oc_interval.Value = num_v;
                                                    checkBox_oc_interval.IsChecked = item.Status == 1 ? true : false;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }

                                if ((item.UserKey == "TradeAlert_PlaceCount" || (item.Extend.Contains("PlaceCount"))))
                                {
                                    try
                                    {
                                        if (Common.version_type != Common.VersionType.TW)
                                        {
                                            JObject jobj = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                            if (jobj["PlaceCount"] != null)
                                            {
                                                string string_v = (jobj["PlaceCount"]).ToString();
                                                int num_v = 0;
                                                if (Int32.TryParse(string_v, out num_v))
                                                {
                                                    intUpDown_place_count.Value = num_v;
                                                    checkBox_place_count.IsChecked = item.Status == 1 ? true : false;
                                                }
                                            }

                                            // A missing or unparsable PlaceInterval shows 1;
                                            // otherwise it is clamped to at least 1000 and shown
                                            // divided by 1000.
                                            if (jobj["PlaceInterval"] != null)
                                            {
                                                string string_v_place_interval = (jobj["PlaceInterval"]).ToString();
                                                int num_v_place_interval = 0;
                                                if (Int32.TryParse(string_v_place_interval, out num_v_place_interval))
                                                {
                                                    if (num_v_place_interval < 1000)
                                                    {
                                                        num_v_place_interval = 1000;
                                                    }
                                                    intUpDown_place_interval.Value = num_v_place_interval / 1000;
                                                }
                                                else
                                                {
                                                    intUpDown_place_interval.Value = 1;
                                                }
                                            }
                                            else
                                            {
                                                intUpDown_place_interval.Value = 1;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }

                                if ((item.UserKey == "TradeAlert_CancelCount" || (item.Extend.Contains("CancelCount"))))
                                {
                                    try
                                    {
                                        if (Common.version_type != Common.VersionType.TW)
                                        {
                                            JObject jobj = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                            if (jobj["CancelCount"] != null)
                                            {
                                                string string_v = (jobj["CancelCount"]).ToString();
                                                int num_v = 0;
                                                if (Int32.TryParse(string_v, out num_v))
                                                {
                                                    intUpDown_cancel_count.Value = num_v;
                                                    checkBox_cancel_count.IsChecked = item.Status == 1 ? true : false;
                                                }
                                            }
                                            // Same rule for CancelInterval.
                                            if (jobj["CancelInterval"] != null)
                                            {
                                                string string_v_cancel_interval = (jobj["CancelInterval"]).ToString();
                                                int num_v_cancel_interval = 0;
                                                if (Int32.TryParse(string_v_cancel_interval, out num_v_cancel_interval))
                                                {
                                                    if (num_v_cancel_interval < 1000)
                                                    {
                                                        num_v_cancel_interval = 1000;
                                                    }
                                                    intUpDown_cancel_interval.Value = num_v_cancel_interval / 1000;
                                                }
                                                else
                                                {
                                                    intUpDown_cancel_interval.Value = 1;
                                                }
                                            }
                                            else
                                            {
                                                intUpDown_cancel_interval.Value = 1;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }
                        }
                    }
                    // Order-security items fill open limit and open/close delay the same way, with
                    // open limit checked first.
                    lock (Setting.dict_orderSecurityItem)
                    {
                        if (Setting.dict_orderSecurityItem.ContainsKey(select_broker_acc))
                        {
                            foreach (OrderSecurityItem item in Setting.dict_orderSecurityItem[select_broker_acc])
                            {
                                if (item == null || item.Action == 3 || item.Symbol != select_symbol)
                                {
                                    continue;
                                }

                                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[LoadSetting] OrderSecurityItem " + "Account=" + item.Account + " Action=" + item.Action + " AlertID=" + item.AlertID + " OcDelayTime=" + item.OcDelayTime + " OpenLimit=" + item.OpenLimit + " Status=" + item.Status + " Symbol=" + item.Symbol + " UserKey=" + item.UserKey });

                                if (item.UserKey == "TradeAlert_OpenLimit" || item.OpenLimit > 0)
                                {
                                    intUpDown_open_limit.Value = item.OpenLimit;
                                    checkBox_open_limit.IsChecked = item.Status == 1 ? true : false;
                                }
                                else if (item.UserKey == "TradeAlert_OcDelayTime" || item.OcDelayTime > 0)
                                {
                                    // Open/close delay is shown only outside the TW build.
                                    if (Common.version_type != Common.VersionType.TW)
                                    {
                                        intUpDown_oc_delay_time.Value = item.OcDelayTime;
                                        checkBox_oc_delay_time.IsChecked = item.Status == 1 ? true : false;
                                    }
                                }
                            }
                        }
                    }
                }

                // The handlers are reattached only when the try block reaches this point, matching
                // the detach list above.
                checkBox_open_limit.Click += new System.Windows.RoutedEventHandler(checkBox_open_limit_Click);
                checkBox_interval.Click += new System.Windows.RoutedEventHandler(checkBox_interval_Click);
                checkBox_frequency.Click += new System.Windows.RoutedEventHandler(checkBox_frequency_Click);
                checkBox_oc_delay_time.Click += new System.Windows.RoutedEventHandler(checkBox_oc_delay_time_Click);
                checkBox_trades_alert.Click += new System.Windows.RoutedEventHandler(checkBox_trades_alert_Click);
                checkBox_trades_block.Click += new System.Windows.RoutedEventHandler(checkBox_trades_block_Click);
                if (Common.version_type != Common.VersionType.TW)
                {
                    checkBox_maxQty.Click += new RoutedEventHandler(CheckBox_maxQty_Click);
                    checkBox_oc_interval.Click += new RoutedEventHandler(CheckBox_oc_interval_Click);
                    checkBox_place_count.Click += new RoutedEventHandler(CheckBox_place_count_Click);
                    checkBox_cancel_count.Click += new RoutedEventHandler(CheckBox_cancel_count_Click);
                }

                intUpDown_open_limit.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_open_limit_ValueChanged);
                intUpDown_interval.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_interval_ValueChanged);
                intUpDown_frequency.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_frequency_ValueChanged);
                intUpDown_oc_delay_time.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_oc_delay_time_ValueChanged);
                intUpDown_trades_alert.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_trades_alert_ValueChanged);
                intUpDown_trades_block.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_trades_block_ValueChanged);
                if (Common.version_type != Common.VersionType.TW)
                {
                    intUpDown_maxQty.ValueChanged += new RoutedPropertyChangedEventHandler<object>(IntUpDown_maxQty_ValueChanged);
                    intUpDown_oc_interval.ValueChanged += new RoutedPropertyChangedEventHandler<object>(IntUpDown_oc_interval_ValueChanged);
                    intUpDown_place_count.ValueChanged += new RoutedPropertyChangedEventHandler<object>(IntUpDown_place_count_ValueChanged);
                    intUpDown_place_interval.ValueChanged += new RoutedPropertyChangedEventHandler<object>(IntUpDown_place_interval_ValueChanged);
                    intUpDown_cancel_count.ValueChanged += new RoutedPropertyChangedEventHandler<object>(IntUpDown_cancel_count_ValueChanged);
                    intUpDown_cancel_interval.ValueChanged += new RoutedPropertyChangedEventHandler<object>(IntUpDown_cancel_interval_ValueChanged);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Handles account changes. Choosing "+" opens the account picker: a picked account is
        /// selected, and is first inserted before the last entry if it is new; a cancelled or empty
        /// pick returns to the first entry. Setting SelectedIndex raises this handler again, so the
        /// chosen account is loaded on that second pass. Any other account rebuilds the product
        /// list and reloads the controls.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBox_account.SelectedItem == null)
                {
                    return;
                }

                if (comboBox_account.SelectedItem != null)
                {

                    ComboBoxItem comboBoxItem = comboBox_account.SelectedItem as ComboBoxItem;
                    if (comboBoxItem != null)
                    {
                        if (comboBoxItem.Tag != null)
                        {
                            select_broker_acc = comboBoxItem.Tag.ToString();
                        }
                    }

                    if (select_broker_acc == "+")
                    {
                        SelectTradeAlertAccountWindow w = new SelectTradeAlertAccountWindow();
                        Window win = Window.GetWindow(this);
                        if (win != null)
                        {
                            w.Owner = win;
                        }
                        w.ShowDialog();
                        // A dialog closed without a result leaves "+" selected.
                        if (w.DialogResult.HasValue)
                        {
                            if (w.DialogResult.Value == true)
                            {
                                if (!string.IsNullOrEmpty(w.select_broker_acc))
                                {
                                    int findIndex = -1;
                                    foreach (var accountItem in comboBox_account.Items)
                                    {
                                        ComboBoxItem cbItem2 = accountItem as ComboBoxItem;
                                        if (cbItem2 != null)
                                        {
                                            if (cbItem2.Tag.ToString() == w.select_broker_acc)
                                            {
                                                findIndex = comboBox_account.Items.IndexOf(accountItem);
                                                break;

                                            }
                                        }
                                    }

                                    if (findIndex < 0)
                                    {
                                        ComboBoxItem cbItem1 = new ComboBoxItem();
                                        cbItem1.Content = w.select_account_name;
                                        cbItem1.Tag = w.select_broker_acc;
                                        // The new entry goes before the last entry, so the entry
                                        // that was last stays at the end.
                                        findIndex = comboBox_account.Items.Count - 1;
                                        comboBox_account.Items.Insert(findIndex, cbItem1);
                                        comboBox_account.SelectedIndex = findIndex;
                                    }
                                    else
                                    {
                                        comboBox_account.SelectedIndex = findIndex;
                                    }
                                }
                                else
                                {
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
                        // Clearing the selection first makes the later SelectedIndex = 0 a real
                        // change, so listBox_product_SelectionChanged runs LoadSetting for the
                        // first entry.
                        listBox_product.SelectedIndex = -1;
                        foreach (ListBoxItem item in listBox_product.Items.Cast<ListBoxItem>().ToList())
                        {
                            // Entries tagged "ALL", "", "FUTURE", "OPTION" or "STOCK" are built in
                            // and kept; every symbol entry is removed.
                            if (item.Tag.ToString() != "ALL" && item.Tag.ToString() != "" && item.Tag.ToString() != "FUTURE" && item.Tag.ToString() != "OPTION" && item.Tag.ToString() != "STOCK")
                            {
                                listBox_product.Items.Remove(item);
                            }
                        }
                        listBox_product.SelectedIndex = 0;

                        // Symbols tracked for this account are added back, labelled with their
                        // cached display name when known, without duplicating an entry with the
                        // same tag.
                        if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(select_broker_acc))
                        {
                            foreach (string item in TradeAccount.dict_tradeAlertSymbolList[select_broker_acc])
                            {
                                int findIndex = -1;
                                foreach (var productItem in listBox_product.Items)
                                {
                                    ListBoxItem cbItem = productItem as ListBoxItem;
                                    if (cbItem.Tag.ToString() == item)
                                    {
                                        findIndex = listBox_product.Items.IndexOf(productItem);
                                        break;
                                    }
                                }
                                if (findIndex < 0)
                                {
                                    ListBoxItem cbItem1 = new ListBoxItem();
                                    cbItem1.Content = item;
                                    if (Common.dict_product_name.ContainsKey(item))
                                    {
                                        cbItem1.Content = Common.dict_product_name[item];
                                    }
                                    cbItem1.Tag = item;
                                    listBox_product.Items.Add(cbItem1);
                                }
                            }
                        }

                        // Runs again now that the account's symbol entries are in the list.
                        LoadSetting();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void image_delete_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the account list from TradeAccount.list_tradeAlertAccount while keeping the
        /// built-in "ALL" and "+" entries, then reselects the previous account if it is still
        /// listed, or else the first entry.
        /// </summary>
        public void Reload()
        {
            try
            {
                string old_select_broker_acc = "";
                if (comboBox_account.SelectedIndex != -1)
                {
                    old_select_broker_acc = (comboBox_account.SelectedItem as ComboBoxItem).Tag.ToString();
                }

                // Cleared before rebuilding, so reselecting raises SelectionChanged even when the
                // same account comes back.
                comboBox_account.SelectedIndex = -1;

                foreach (ComboBoxItem item in comboBox_account.Items.Cast<ComboBoxItem>().ToList())
                {
                    if (item.Tag.ToString() != "ALL" && item.Tag.ToString() != "+")
                    {
                        comboBox_account.Items.Remove(item);
                    }
                }

                foreach (string item in TradeAccount.list_tradeAlertAccount)
                {
                    // Blank and "ALL" names are skipped because the built-in "ALL" entry is kept
                    // above.
                    if (item.Trim() != "" && item.Trim() != "ALL")
                    {
                        ComboBoxItem cbItem = new ComboBoxItem();
                        cbItem.Tag = item;
                        if (TradeAccount.dict_showName.ContainsKey(item))
                        {
                            cbItem.Content = TradeAccount.dict_showName[item];
                        }
                        else
                        {
                            // Without a stored display name, the text up to the first '-' is
                            // removed: "X-123" shows "123". Replace removes every occurrence of
                            // that prefix; an account with no '-' is shown unchanged, since Split
                            // returns at least one element.
                            string[] arr = item.Split('-');
                            if (arr.Length > 0)
                            {
                                cbItem.Content = item.Replace(arr[0] + "-", "");
                            }
                            else
                            {
                                cbItem.Content = item;
                            }
                        }
                        // Inserting before the last entry keeps the entry that was last at the
                        // end.
                        comboBox_account.Items.Insert(comboBox_account.Items.Count - 1, cbItem);
                    }
                }

                foreach (ComboBoxItem item in comboBox_account.Items.Cast<ComboBoxItem>().ToList())
                {
                    if (item.Tag.ToString() == old_select_broker_acc)
                    {
                        comboBox_account.SelectedItem = item;
                        return;
                    }
                }
                comboBox_account.SelectedIndex = 0;

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void intUpDown_open_limit_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange("TradeAlert_OpenLimit");
        }

        private void intUpDown_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange("TradeAlert_Interval");
        }

        private void intUpDown_frequency_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange("TradeAlert_Frequency");
        }

        private void intUpDown_oc_delay_time_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_OcDelayTime");
            }
        }

        private void intUpDown_trades_alert_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange("TradeAlert_TradesAlert");
        }

        private void intUpDown_trades_block_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange("TradeAlert_TradesBlock");
        }

        private void IntUpDown_maxQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_MaxQty");
            }
        }

        private void IntUpDown_oc_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_OCInterval");
            }
        }

        private void IntUpDown_place_count_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_PlaceCount");
            }
        }

        /// <summary>
        /// The place interval is stored together with the place count, so its change goes through
        /// that key.
        /// </summary>
        private void IntUpDown_place_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_PlaceCount");
            }
        }

        private void IntUpDown_cancel_count_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_CancelCount");
            }
        }

        /// <summary>
        /// The cancel interval is stored together with the cancel count, so its change goes through
        /// that key.
        /// </summary>
        private void IntUpDown_cancel_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Common.version_type != Common.VersionType.TW)
            {
                ConfirmChange("TradeAlert_CancelCount");
            }
        }

        /// <summary>
        /// Opens the product picker modally, reusing RiskSettingProductSelectWindow.self when it
        /// exists; m_type is set to 0 and the owner to this control's window before it is shown.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RiskSettingProductSelectWindow w1 = null;
                if (RiskSettingProductSelectWindow.self == null)
                {
                    w1 = new RiskSettingProductSelectWindow(1);
                }
                else
                {
                    w1 = RiskSettingProductSelectWindow.self;
                }
                w1.m_type = 0;
                Window win = Window.GetWindow(this);
                w1.parent_win = win;
                w1.Owner = win;
                w1.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Built-in category entries and the empty tag cannot be removed.
                if (select_symbol == "" ||
                    select_symbol == "ALL" ||
                    select_symbol == "FUTURE" ||
                    select_symbol == "OPTION" ||
                    select_symbol == "STOCK")
                {
                    return;
                }

                // Selects the entry above the removed one; removing the first entry gives -1, so
                // index 0 is chosen. If the symbol has no entry, lastIndex stays 0.
                int lastIndex = 0;

                foreach (ListBoxItem item in listBox_product.Items.Cast<ListBoxItem>().ToList())
                {
                    if (item.Tag.ToString() == select_symbol)
                    {
                        lastIndex = listBox_product.Items.IndexOf(item) - 1;
                        listBox_product.Items.Remove(item);
                    }
                }

                // DeleteSymbol runs after the entry is removed; the new selection then reloads the
                // controls.
                DeleteSymbol(select_broker_acc, select_symbol);

                if (lastIndex >= 0)
                {
                    listBox_product.SelectedIndex = lastIndex;
                }
                else
                {
                    listBox_product.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Removes one symbol for one account from TCore, the caches, the tracked symbol list and
        /// the config, then queues an upload. Matches are collected first and removed after each
        /// loop, because removing from a List inside foreach throws InvalidOperationException.
        /// </summary>
        private void DeleteSymbol(string broker_acc, string symbol)
        {
            try
            {
                if (TradeAccount.dict_tradeAlertItem.ContainsKey(broker_acc))
                {
                    List<TradeAlertItem> list = new List<TradeAlertItem>();
                    foreach (TradeAlertItem item in TradeAccount.dict_tradeAlertItem[broker_acc])
                    {
                        if (item.Symbol == symbol)
                        {
                            TradeAccount.self.DeleteTradeAlertItem(item);
                            list.Add(item);
                        }
                    }
                    foreach (TradeAlertItem item in list)
                    {
                        TradeAccount.dict_tradeAlertItem[broker_acc].Remove(item);
                    }
                }
                
                if (Setting.dict_orderSecurityItem.ContainsKey(broker_acc))
                {
                    List<OrderSecurityItem> list = new List<OrderSecurityItem>();
                    foreach (OrderSecurityItem item in Setting.dict_orderSecurityItem[broker_acc])
                    {
                        if (item.Symbol == symbol)
                        {
                            TradeAccount.self.DeleteOrderSecurity(item);
                            list.Add(item);
                        }
                    }
                    foreach (OrderSecurityItem item in list)
                    {
                        Setting.dict_orderSecurityItem[broker_acc].Remove(item);
                    }
                }
                if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(broker_acc))
                {
                    if (TradeAccount.dict_tradeAlertSymbolList[broker_acc].Contains(symbol))
                    {
                        TradeAccount.dict_tradeAlertSymbolList[broker_acc].Remove(symbol);
                    }
                }
                if (dict_account_setting.ContainsKey(broker_acc))
                {
                    if ((dict_account_setting[broker_acc]).ContainsKey(symbol))
                    {
                        (dict_account_setting[broker_acc]).Remove(symbol);
                    }
                }
                AddSetUserConfigQueue();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Framework message handler. APPM_AddRiskProduct carries "symbol,name": an existing entry
        /// with that tag is selected, or else a new entry labelled with the name is appended and
        /// selected. A change of selection runs LoadSetting, which for a product with no cached
        /// TCore item applies the defaults and confirms them.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "APPM_AddRiskProduct")
                {
                    string[] arr = MsgData.ToString().Split(',');
                    int lastIndex = -1;
                    foreach (ListBoxItem item in listBox_product.Items)
                    {
                        if (item.Tag.ToString() == arr[0])
                        {
                            lastIndex = listBox_product.Items.IndexOf(item);
                            break;
                        }
                    }
                    if (lastIndex >= 0)
                    {
                        listBox_product.SelectedIndex = lastIndex;
                    }
                    else
                    {
                        ListBoxItem cbItem1 = new ListBoxItem();
                        cbItem1.Content = arr[1];
                        cbItem1.Tag = arr[0];
                        listBox_product.Items.Add(cbItem1);
                        listBox_product.SelectedItem = cbItem1;
                    }
                }
                else if (Group.ToString() == "APPM_RemoveAllAccountItem")
                {
                    // Removes account entries from the box only; entries tagged "+", "ALL" or "",
                    // and entries without a tag, are kept, and the alert-account list and settings
                    // are not touched.
                    foreach (var item in comboBox_account.Items.Cast<object>().ToList())
                    {
                        ComboBoxItem comboBoxItem = item as ComboBoxItem;
                        if (comboBoxItem != null)
                        {
                            if (comboBoxItem.Tag != null)
                            {
                                string s = comboBoxItem.Tag.ToString();
                                if (s != "+" && s != "ALL" && s != "")
                                {
                                    comboBox_account.Items.Remove(item);
                                }
                            }
                        }
                    }
                    comboBox_account.SelectedIndex = 0;
                }
                else if (Group.ToString() == "APPM_RemoveAllSymbolItem")
                {
                    // Same for the product list: only the built-in entries stay, and tracked
                    // symbols and settings are not touched.
                    foreach (ListBoxItem item in listBox_product.Items.Cast<ListBoxItem>().ToList())
                    {
                        if (item.Tag.ToString() != "ALL" && item.Tag.ToString() != "FUTURE" && item.Tag.ToString() != "OPTION" && item.Tag.ToString() != "STOCK" && item.Tag.ToString() != "")
                        {
                            listBox_product.Items.Remove(item);
                        }
                    }
                    listBox_product.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// On Enter, a typed value below the minimum shows a DialogWindow whose [VALUE] placeholder
        /// is replaced with that minimum; the value itself is not changed here.
        /// </summary>
        private void IntUpDown_oc_interval_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    int enteredValue = 0;
                    if (Int32.TryParse(intUpDown_oc_interval.Text, out enteredValue))
                    {
                        if (enteredValue < intUpDown_oc_interval.Minimum)
                        {
                            DialogWindow w = new DialogWindow(76, true, "", "", true);
                            w.text3.Text = w.text3.Text.Replace("[VALUE]", (intUpDown_oc_interval.Minimum.ToString()));
                            Window win = Window.GetWindow(this);
                            if (win != null)
                            {
                                w.Owner = win;
                            }
                            w.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// On Enter, a typed place count above the maximum shows the dialog with the maximum in
        /// [VALUE].
        /// </summary>
        private void IntUpDown_place_count_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    int enteredValue = 0;
                    if (Int32.TryParse(intUpDown_place_count.Text, out enteredValue))
                    {
                        if (enteredValue > intUpDown_place_count.Maximum)
                        {
                            DialogWindow w = new DialogWindow(77, true, "", "", true);
                            w.text3.Text = w.text3.Text.Replace("[VALUE]", (intUpDown_place_count.Maximum.ToString()));
                            Window win = Window.GetWindow(this);
                            if (win != null)
                            {
                                w.Owner = win;
                            }
                            w.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// On Enter, a typed cancel count above the maximum shows the dialog with the maximum in
        /// [VALUE].
        /// </summary>
        private void IntUpDown_cancel_count_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    int enteredValue = 0;
                    if (Int32.TryParse(intUpDown_cancel_count.Text, out enteredValue))
                    {
                        if (enteredValue > intUpDown_cancel_count.Maximum)
                        {
                            DialogWindow w = new DialogWindow(77, true, "", "", true);
                            w.text3.Text = w.text3.Text.Replace("[VALUE]", (intUpDown_cancel_count.Maximum.ToString()));
                            Window win = Window.GetWindow(this);
                            if (win != null)
                            {
                                w.Owner = win;
                            }
                            w.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same minimum check for the open/close interval when focus leaves the box.
        /// </summary>
        private void IntUpDown_oc_interval_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                int enteredValue = 0;
                if (Int32.TryParse(intUpDown_oc_interval.Text, out enteredValue))
                {
                    if (enteredValue < intUpDown_oc_interval.Minimum)
                    {
                        DialogWindow w = new DialogWindow(76, true, "", "", true);
                        w.text3.Text = w.text3.Text.Replace("[VALUE]", (intUpDown_oc_interval.Minimum.ToString()));
                        Window win = Window.GetWindow(this);
                        if (win != null)
                        {
                            w.Owner = win;
                        }
                        w.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same maximum check for the place count when focus leaves the box.
        /// </summary>
        private void IntUpDown_place_count_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                int enteredValue = 0;
                if (Int32.TryParse(intUpDown_place_count.Text, out enteredValue))
                {
                    if (enteredValue > intUpDown_place_count.Maximum)
                    {
                        DialogWindow w = new DialogWindow(77, true, "", "", true);
                        w.text3.Text = w.text3.Text.Replace("[VALUE]", (intUpDown_place_count.Maximum.ToString()));
                        Window win = Window.GetWindow(this);
                        if (win != null)
                        {
                            w.Owner = win;
                        }
                        w.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same maximum check for the cancel count when focus leaves the box.
        /// </summary>
        private void IntUpDown_cancel_count_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                int enteredValue = 0;
                if (Int32.TryParse(intUpDown_cancel_count.Text, out enteredValue))
                {
                    if (enteredValue > intUpDown_cancel_count.Maximum)
                    {
                        DialogWindow w = new DialogWindow(77, true, "", "", true);
                        w.text3.Text = w.text3.Text.Replace("[VALUE]", (intUpDown_cancel_count.Maximum.ToString()));
                        Window win = Window.GetWindow(this);
                        if (win != null)
                        {
                            w.Owner = win;
                        }
                        w.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Copies what the TCore caches hold (TradeAccount.dict_tradeAlertItem and
        /// Setting.dict_orderSecurityItem) back into dict_account_setting, then queues an upload.
        /// Each item updates only its own keys in the product's JSON, so several items for one
        /// symbol build up one object. Accounts come from the alert cache only, so order-security
        /// items are read just for accounts listed there.
        /// </summary>
        public void SetTCoreSavedSettingToApConfig()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.TRACE, this, new string[] { "[SetTCoreSavedSettingToApConfig] start" });
                
                foreach (string account in TradeAccount.dict_tradeAlertItem.Keys.ToList())
                {
                    if (!dict_account_setting.ContainsKey(account))
                    {
                        Dictionary<string, string> dict = new Dictionary<string, string>();
                        dict_account_setting[account] = dict;
                    }

                    if (TradeAccount.dict_tradeAlertItem.ContainsKey(account))
                    {
                        foreach (TradeAlertItem item in TradeAccount.dict_tradeAlertItem[account])
                        {
                            // jobj_product is a one-property wrapper {symbol: setting} used to
                            // edit the product's setting object before it is stored back.
                            JObject jobj_product = new JObject();

                            Dictionary<string, string> product = dict_account_setting[account];
                            string product_key = item.Symbol;

                            if (product.ContainsKey(product_key))
                            {
                                JObject jobj_setting = JsonConvert.DeserializeObject(product[product_key]) as JObject;
                                jobj_product[product_key] = jobj_setting;
                            }
                            else
                            {
                                JObject jobj_setting = new JObject();
                                jobj_product[product_key] = jobj_setting;
                            }

                            try
                            {
                                // Name comes from the cached display name, or else from
                                // Util.GetSymbolName for symbols without a ".*" wildcard; a name
                                // found that way is cached as well.
                                if (Common.dict_product_name.ContainsKey(product_key) && Common.dict_product_name[product_key] != "")
                                {
                                    (jobj_product[product_key])["Name"] = Common.dict_product_name[product_key];
                                }
                                else if (!product_key.Contains(".*"))
                                {
                                    string s = Util.GetSymbolName(product_key);
                                    if (s != "")
                                    {
                                        (jobj_product[product_key])["Name"] = s;
                                        Common.dict_product_name[product_key] = s;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                            }

                            string UserKey = item.UserKey;
                            switch (UserKey)
                            {
                                // Each UserKey writes its value and Status as strings, the reverse
                                // of SetToTCore; for example, an interval item with Interval 30
                                // and Status 1 writes "30" and "1".
                                case "TradeAlert_Interval":
                                    (jobj_product[product_key])["TradeAlert_Interval"] = (item.Interval).ToString();
                                    (jobj_product[product_key])["TradeAlert_Interval_Enable"] = (item.Status).ToString();
                                    break;
                                case "TradeAlert_Frequency":
                                    (jobj_product[product_key])["TradeAlert_Frequency"] = (item.Frequency).ToString();
                                    (jobj_product[product_key])["TradeAlert_Frequency_Enable"] = (item.Status).ToString();
                                    break;
                                case "TradeAlert_TradesAlert":
                                    (jobj_product[product_key])["TradeAlert_TradesAlert"] = (item.Trades).ToString();
                                    (jobj_product[product_key])["TradeAlert_TradesAlert_Enable"] = (item.Status).ToString();
                                    break;
                                case "TradeAlert_TradesBlock":
                                    (jobj_product[product_key])["TradeAlert_TradesBlock"] = (item.Trades).ToString();
                                    (jobj_product[product_key])["TradeAlert_TradesBlock_Enable"] = (item.Status).ToString();
                                    break;
                                // Extend-based keys read their value back from the Extend JSON;
                                // PlaceCount and CancelCount also read their interval property
                                // there.
                                case "TradeAlert_MaxQty":
                                    {
                                        JObject jobj_extend = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                        (jobj_product[product_key])["TradeAlert_MaxQty"] = ((jobj_extend["MaxQty"])).ToString();
                                        (jobj_product[product_key])["TradeAlert_MaxQty_Enable"] = (item.Status).ToString();
                                        break;
                                    }
                                case "TradeAlert_OCInterval":
                                    {
                                        JObject jobj_extend = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                        (jobj_product[product_key])["TradeAlert_OCInterval"] = ((jobj_extend["OCInterval"])).ToString();
                                        (jobj_product[product_key])["TradeAlert_OCInterval_Enable"] = (item.Status).ToString();
                                        break;
                                    }
                                case "TradeAlert_PlaceCount":
                                    {
                                        JObject jobj_extend = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                        (jobj_product[product_key])["TradeAlert_PlaceCount"] = ((jobj_extend["PlaceCount"])).ToString();
                                        (jobj_product[product_key])["TradeAlert_PlaceInterval"] = ((jobj_extend["PlaceInterval"])).ToString();
                                        (jobj_product[product_key])["TradeAlert_PlaceCount_Enable"] = (item.Status).ToString();
                                        break;
                                    }
                                case "TradeAlert_CancelCount":
                                    {
                                        JObject jobj_extend = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                        (jobj_product[product_key])["TradeAlert_CancelCount"] = ((jobj_extend["CancelCount"])).ToString();
                                        (jobj_product[product_key])["TradeAlert_CancelInterval"] = ((jobj_extend["CancelInterval"])).ToString();
                                        (jobj_product[product_key])["TradeAlert_CancelCount_Enable"] = (item.Status).ToString();
                                        break;
                                    }
                                default:
                                    break;
                            }
                            // Stored as a compact string, in the same form ConfirmChange writes.
                            product[product_key] = (jobj_product[product_key]).ToString(Formatting.None);
                            dict_account_setting[account] = product;
                        }
                    }

                    // Order-security items for the same account are merged into the same product
                    // objects.
                    if (Setting.dict_orderSecurityItem.ContainsKey(account))
                    {
                        foreach (OrderSecurityItem item in Setting.dict_orderSecurityItem[account])
                        {
                            JObject jobj_product = new JObject();

                            Dictionary<string, string> product = dict_account_setting[account];
                            string product_key = item.Symbol;

                            if (product.ContainsKey(product_key))
                            {
                                JObject jobj_setting = JsonConvert.DeserializeObject(product[product_key]) as JObject;
                                jobj_product[product_key] = jobj_setting;
                            }
                            else
                            {
                                JObject jobj_setting = new JObject();
                                jobj_product[product_key] = jobj_setting;
                            }

                            try
                            {
                                if (Common.dict_product_name.ContainsKey(product_key) && Common.dict_product_name[product_key] != "")
                                {
                                    (jobj_product[product_key])["Name"] = Common.dict_product_name[product_key];
                                }
                                else if (!product_key.Contains(".*"))
                                {
                                    string s = Util.GetSymbolName(product_key);
                                    if (s != "")
                                    {
                                        (jobj_product[product_key])["Name"] = s;
                                        Common.dict_product_name[product_key] = s;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                            }

                            // Only OpenLimit and OcDelayTime are mapped for order-security items;
                            // other keys leave the setting as it was, apart from Name.
                            string UserKey = item.UserKey;
                            switch (UserKey)
                            {
                                case "TradeAlert_OpenLimit":
                                    (jobj_product[product_key])["TradeAlert_OpenLimit"] = (item.OpenLimit).ToString();
                                    (jobj_product[product_key])["TradeAlert_OpenLimit_Enable"] = (item.Status).ToString();
                                    break;
                                case "TradeAlert_OcDelayTime":
                                    (jobj_product[product_key])["TradeAlert_OcDelayTime"] = (item.OcDelayTime).ToString();
                                    (jobj_product[product_key])["TradeAlert_OcDelayTime_Enable"] = (item.Status).ToString();
                                    break;
                                default:
                                    break;
                            }
                            product[product_key] = (jobj_product[product_key]).ToString(Formatting.None);
                            dict_account_setting[account] = product;
                        }
                    }
                }
                // One debounced upload covers every account rebuilt above.
                AddSetUserConfigQueue();

                Common.SaveProductName("", "");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
