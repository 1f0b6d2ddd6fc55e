/*
 * Edits per-account, per-product chase-order settings held by MainContent.TradeAdvAPI, reading
 * them with GetExtendOrderSetup and writing or deleting them with SetExtendOrderSetup under the
 * fixed SetType. The account combo box drives the product list box: choosing an account rebuilds
 * the product rows from the API's symbol list, and choosing a product runs LoadSetting, which
 * fills the editing controls. Every control edit then runs SetToTCore, which writes the whole
 * setting back for the current account and product. Defaults come from ChasingSetting_default.ini,
 * read into a static dictionary by the constructor, and they fill any account or product that has
 * no stored setting yet. Accounts added here are kept, comma-joined, in the ChasingAccount app
 * data, and most entry points first check the EnableChasingSetting global flag and do nothing when
 * it is "0".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.IO;
using System.Xml.Linq;

using System.Diagnostics;

using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using TCoreAPI;

namespace APPManager.SystemManager
{
    public partial class ChasingSetting : UserControl
    {
        private enum ActionType { Delete = 0, Add = 1 } //0.刪除 1.新增

        /// <summary>
        /// Last constructed instance; the constructor sets it before the feature check, so it is
        /// set even when the feature is disabled.
        /// </summary>
        public static ChasingSetting self = null;

        
        /// <summary>
        /// Defaults from the ini file, keyed by section name; AddAccount, AddSymbol and LoadSetting
        /// use only the "ALL" section, whose keys are order types such as STOCK, FUTURE and OPTION
        /// and whose values are JSON setting strings passed straight to the API.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> dict_account_setting_default = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Accounts that have chase settings, mirrored to the ChasingAccount app data as one
        /// comma-joined string; Reload builds the account combo box from it, and being static it is
        /// shared by every instance.
        /// </summary>
        public static List<string> list_account = new List<string>();
        /// <summary>
        /// Per-account cache of the symbol list returned by GetExtendOrderSetup with an empty
        /// symbol; an entry is kept when a later query returns nothing.
        /// </summary>
        public static Dictionary<string, List<string>> dict_SymbolList = new Dictionary<string, List<string>>();
        
        /// <summary>
        /// Tags of the selected product row and account row; SetToTCore, LoadSetting and the remove
        /// handler all address the API with this pair.
        /// </summary>
        string select_symbol = "";
        string select_broker_acc = "";

        /// <summary>
        /// Passed as the setting type on every API call in this class; nothing here changes it.
        /// </summary>
        int SetType = 1; //(1.限價2.市價3整股零股限價4整股零股市價5盤後全零股)

        public ChasingSetting()
        {
            InitializeComponent();

            self = this; 

            // When the flag is "0" the constructor stops here, so this instance gets no Loaded
            // handler, no selection handlers, no defaults and no framework message registration.
            if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "0") return;
            
            // An empty ChasingAccount value splits into a single empty entry, which Reload skips.
            list_account = Func.GetAppPermanentData("ChasingAccount", "").Split(',').ToList();

            this.Loaded += new RoutedEventHandler(ChasingSetting_Loaded);

            
            // 刪除追價設定
            this.btn_delete.Click += new RoutedEventHandler(btn_delete_Click);

            //選擇委託單商品
            this.listBox_product.SelectionChanged += new SelectionChangedEventHandler(listBox_product_SelectionChanged);

            //選擇下單帳號
            this.comboBox_account.SelectionChanged += new SelectionChangedEventHandler(comboBox_account_SelectionChanged);

            Common.ReadProductKeyName();

            //讀取設定
            ReadDefaultINI();

            // Subscribes to the APPM_AddChasingProduct message group handled by
            // OnFrameworkMessageEx.
            Func.RegisterMessage(this, "APPM_AddChasingProduct", false);
        }

        /// <summary>
        /// Makes sure the "ALL" account has a setting for each of the three product categories,
        /// using the ini defaults; it relies on the constructor having already filled
        /// dict_account_setting_default.
        /// </summary>
        public void SetDefaultToTCore()
        {
            if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "0") return;
            if (MainContent.TradeAdvAPI != null)
            {
                // With an empty symbol the call returns the account's symbol list as text, so the
                // category names below are found by substring search in it.
                string Settings = MainContent.TradeAdvAPI.GetExtendOrderSetup("ALL", "", SetType);

                //沒有ALL設定時
                if (string.IsNullOrEmpty(Settings) == true)
                {
                    // No entry for ALL at all: AddAccount writes every key of the ini ALL section
                    // for it, so the per-category checks are not needed.
                    AddAccount("ALL");
                    return;
                }
                else
                {
                    // Each category name missing from the returned text gets its ALL default
                    // written through AddSymbol.
                    if(!Settings.Contains("OPTION"))
                        AddSymbol("ALL", "OPTION");

                    if (!Settings.Contains("FUTURE"))
                        AddSymbol("ALL", "FUTURE");

                    if (!Settings.Contains("STOCK"))
                        AddSymbol("ALL", "STOCK");
                }
            }
        }
        
        //刪除追價設定
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var acc_item = comboBox_account.SelectedItem;   
                ComboBoxItem _item = acc_item as ComboBoxItem;
                if (_item != null)
                {
                    // The Tag holds the account key; DeleteAccount removes it from the API and
                    // from the persisted list before the row goes away.
                    string _broker_acc = _item.Tag.ToString();

                    DeleteAccount(_broker_acc);

                    comboBox_account.Items.Remove(acc_item);
                    // Selecting row 0 fires comboBox_account_SelectionChanged, which rebuilds the
                    // product list for that account.
                    comboBox_account.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        //選擇委託單商品
        private void listBox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Removing or clearing the selected row yields a null selection; returning here
                // keeps select_symbol and the controls unchanged until a new row is chosen.
                if (listBox_product.SelectedItem == null) return;

                ListBoxItem lbi = listBox_product.SelectedItem as ListBoxItem;
                // A row without a Tag leaves select_symbol at its previous value, so LoadSetting
                // then reloads that product.
                if (lbi != null && lbi.Tag != null)
                    select_symbol = lbi.Tag.ToString();
                
                //讀取追價設定
                LoadSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //選擇下單帳號
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBox_account.SelectedItem == null) return;

                if (comboBox_account.SelectedItem != null)
                {
                    ComboBoxItem lbi = comboBox_account.SelectedItem as ComboBoxItem;
                    if (lbi != null && lbi.Tag != null)
                        select_broker_acc = lbi.Tag.ToString();

                    //帳號為加號
                    if (select_broker_acc == "+")
                    {
                        // The "+" row opens a modal account picker; every path below ends by
                        // setting SelectedIndex, which raises SelectionChanged again and reruns
                        // this method with a real account.
                        SelectTradeAlertAccountWindow Window = new SelectTradeAlertAccountWindow();
                        //設置Window的Owner
                        Window Win = System.Windows.Window.GetWindow(this);
                        if (Win != null)
                        {
                            Window.Owner = Win;
                        }
                        Window.ShowDialog();

                        if (Window.DialogResult != null && Window.DialogResult == true)
                        {
                            if (string.IsNullOrEmpty(Window.select_broker_acc) == false)
                            {
                                // Looks for an existing row with the picked account so the same
                                // account is never listed twice.
                                int select_index = -1;
                                foreach (var item in comboBox_account.Items)
                                {
                                    ComboBoxItem cbi = item as ComboBoxItem;
                                    if (cbi != null)
                                    {
                                        if (cbi.Tag.ToString() == Window.select_broker_acc)
                                        {
                                            select_index = comboBox_account.Items.IndexOf(item);
                                            break;
                                        }
                                    }
                                }
                                if (select_index < 0)
                                {
                                    // New account: AddAccount persists it and writes the ALL
                                    // defaults for it to the API before its row is shown.
                                    ComboBoxItem cbi = new ComboBoxItem();
                                    cbi.Content = Window.select_account_name;
                                    cbi.Tag = Window.select_broker_acc;
                                    this.AddAccount(Window.select_broker_acc); //加到群組                                                                               
                                    // Inserting at Count - 1 puts the row before the current last
                                    // row, the same position Reload uses, so that row stays at the
                                    // end.
                                    select_index = comboBox_account.Items.Count - 1;
                                    comboBox_account.Items.Insert(select_index, cbi);
                                    comboBox_account.SelectedIndex = select_index;
                                }
                                else
                                {
                                    comboBox_account.SelectedIndex = select_index;
                                }
                            }
                            else
                            {
                                // The picker returned no account, so selection falls back to the
                                // first row.
                                comboBox_account.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            // A cancelled or closed picker also returns to the first row.
                            comboBox_account.SelectedIndex = 0;
                        }
                    }
                    else
                    {                        
                        // Clearing the selection first means removing rows raises only null
                        // selections, which the product handler ignores; only the category rows
                        // ALL, blank, FUTURE, OPTION and STOCK survive.
                        listBox_product.SelectedIndex = -1;
                        // Rows are copied into a list so removal does not modify the collection
                        // being enumerated.
                        List<ListBoxItem> lstLbi = listBox_product.Items.Cast<ListBoxItem>().ToList();
                        foreach (ListBoxItem item in lstLbi)
                        {
                            if (item.Tag.ToString() != "ALL" && item.Tag.ToString() != "" && item.Tag.ToString() != "FUTURE" && item.Tag.ToString() != "OPTION" && item.Tag.ToString() != "STOCK" )
                                listBox_product.Items.Remove(item);
                        }
                        // Selecting row 0 fires listBox_product_SelectionChanged, which loads that
                        // row's setting for the new account before the account's own products are
                        // appended below.
                        listBox_product.SelectedIndex = 0;

                        //讀取此帳號的商品清單
                        string SymbolList = MainContent.TradeAdvAPI.GetExtendOrderSetup(select_broker_acc, "", this.SetType);
                        if (string.IsNullOrEmpty(SymbolList) == false)
                        {
                            List<string> list_symbol = SymbolList.Split(',').ToList();
                            dict_SymbolList[select_broker_acc] = list_symbol;
                        }

                        //已經讀取過
                        if (dict_SymbolList.ContainsKey(select_broker_acc))
                        {
                            // Adds each cached symbol not already listed, labelled with its name
                            // from Common.dict_product_name, else from Util.GetSymbolName, else
                            // the raw symbol.
                            foreach (string symbol in dict_SymbolList[select_broker_acc])
                            {
                                int select_index = -1;
                                foreach (ListBoxItem item in listBox_product.Items)
                                {
                                    if (item.Tag.ToString() == symbol)
                                    {
                                        select_index = listBox_product.Items.IndexOf(item);
                                        break;
                                    }
                                }
                                if (select_index < 0)
                                {
                                    ListBoxItem lbi_symbol = new ListBoxItem();
                                    lbi_symbol.Content = symbol;
                                    if (Common.dict_product_name.ContainsKey(symbol))
                                    {
                                        lbi_symbol.Content = Common.dict_product_name[symbol];
                                    }
                                    else
                                    {
                                        string name = Util.GetSymbolName(symbol);
                                        if (string.IsNullOrEmpty(name) == false)
                                            lbi_symbol.Content = name;
                                    }
                                    lbi_symbol.Tag = symbol;
                                    listBox_product.Items.Add(lbi_symbol);
                                }
                            }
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
        /// SetEvents and UnSetEvents attach and detach the same eight edit handlers; callers pair
        /// them so no handler is attached twice and programmatic control updates do not write back.
        /// </summary>
        private void SetEvents()
        {
            this.intUpDown_timeout.ValueChanged += new RoutedPropertyChangedEventHandler<object>(IntUpDown_timeout_ValueChanged);
            this.radioBtn_enable.Click += new RoutedEventHandler(RadioBtn_enable_Click);
            this.radioBtn_disable.Click += new RoutedEventHandler(RadioBtn_disable_Click);

            this.radioBtn_type1.Click += new RoutedEventHandler(RadioBtn_type1_Click);
            this.radioBtn_type2.Click += new RoutedEventHandler(RadioBtn_type2_Click);
            this.combobox_price.SelectionChanged += new SelectionChangedEventHandler(Combobox_price_SelectionChanged);
            this.intUpDown_tick.ValueChanged += new RoutedPropertyChangedEventHandler<object>(IntUpDown_tick_ValueChanged);
            this.intUpDown_time.ValueChanged += new RoutedPropertyChangedEventHandler<object>(IntUpDown_time_ValueChanged);
        }

        private void UnSetEvents()
        {
            this.intUpDown_timeout.ValueChanged -= IntUpDown_timeout_ValueChanged;
            this.radioBtn_enable.Click -= RadioBtn_enable_Click;
            this.radioBtn_disable.Click -= RadioBtn_disable_Click;

            this.radioBtn_type1.Click -= RadioBtn_type1_Click;
            this.radioBtn_type2.Click -= RadioBtn_type2_Click;
            this.combobox_price.SelectionChanged -= Combobox_price_SelectionChanged;
            this.intUpDown_tick.ValueChanged -= IntUpDown_tick_ValueChanged;
            this.intUpDown_time.ValueChanged -= IntUpDown_time_ValueChanged;
        }

        private void ChasingSetting_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching before attaching keeps one subscription per handler even if Loaded fires
            // more than once.
            UnSetEvents();
            SetEvents();
            //讀取所有下單帳號
            Reload();
        }

        
        /// <summary>
        /// Each edit handler below writes the complete current setting through SetToTCore rather
        /// than just the changed field.
        /// </summary>
        private void IntUpDown_time_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetToTCore();
        }

        private void IntUpDown_tick_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetToTCore();
        }


        private void Combobox_price_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetToTCore();
        }

        private void RadioBtn_type2_Click(object sender, RoutedEventArgs e)
        {
            SetToTCore();
        }

        private void RadioBtn_type1_Click(object sender, RoutedEventArgs e)
        {
            SetToTCore();
        }

        private void RadioBtn_disable_Click(object sender, RoutedEventArgs e)
        {
            SetToTCore();
        }

        private void RadioBtn_enable_Click(object sender, RoutedEventArgs e)
        {
            SetToTCore();
        }

        private void IntUpDown_timeout_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetToTCore();
        }
        
        /// <summary>
        /// Builds the whole setting as compact JSON from the controls and writes it with action 1
        /// for the selected account and product.
        /// </summary>
        private void SetToTCore()
        {
            if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "0") return;
            try
            {
                JObject content = new JObject();
                content["On"] = radioBtn_enable.IsChecked == true ? "1" : "0";
                // A null value in any of the three numeric controls throws on .Value.Value; the
                // exception is logged and nothing is written.
                content["TimeOut"] = intUpDown_timeout.Value.Value.ToString();
                content["Ticks"] = intUpDown_tick.Value.Value.ToString();
                content["Times"] = intUpDown_time.Value.Value.ToString();

                // AddType is the price combo box index when type1 is checked and the fixed "4" for
                // type2; with neither checked the key is left out. For example, type1 with index 2
                // gives AddType "2".
                if (radioBtn_type1.IsChecked == true)
                {
                    content["AddType"] = combobox_price.SelectedIndex.ToString();
                }
                else if (radioBtn_type2.IsChecked == true)
                {
                    content["AddType"] = "4";
                }

                // For example, enabled, timeout 5, ticks 1, times 3 and type2 give
                // {"On":"1","TimeOut":"5","Ticks":"1","Times":"3","AddType":"4"}, properties in
                // insertion order.
                string SettingInfo = content.ToString(Newtonsoft.Json.Formatting.None); //設置api用               

                MainContent.TradeAdvAPI.SetExtendOrderSetup(this.select_broker_acc, this.select_symbol, this.SetType, 1, SettingInfo);
                Func.SystemLogger(Define.LogStatus.Debug, this, "[SetToTCore] SetExtendOrderSetup acc=" + this.select_broker_acc + " symbol=" + this.select_symbol + " action=1 content=" + SettingInfo);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //新增追價設定
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reuses the picker held in RiskSettingProductSelectWindow.self3 when there is
                // one, otherwise creates it in ChasingSetting mode; this method reads no result
                // from the dialog, and OnFrameworkMessageEx is where APPM_AddChasingProduct rows
                // are added.
                RiskSettingProductSelectWindow selectWindow = null;
                if (RiskSettingProductSelectWindow.self3 == null)
                {
                    selectWindow = new RiskSettingProductSelectWindow(AccountWin_Type.ChasingSetting);
                }
                else
                {
                    selectWindow = RiskSettingProductSelectWindow.self3;
                }

                var owner = Window.GetWindow(this);
                selectWindow.parent_win = owner;
                selectWindow.Owner = owner;

                selectWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //刪除追價設定
        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The category rows and the blank row cannot be removed; only individual products
                // can.
                if (this.select_symbol == "" || this.select_symbol == "ALL" || this.select_symbol == "FUTURE" || this.select_symbol == "OPTION" || this.select_symbol == "STOCK")
                    return;

                int new_index = 0;
                List<ListBoxItem> lstLbi = listBox_product.Items.Cast<ListBoxItem>().ToList();
                foreach (ListBoxItem item in lstLbi)
                {                     
                    if (item.Tag.ToString() == this.select_symbol)
                    {
                        // Remembers the row above the removed one so the selection moves there
                        // afterwards; with several matching rows the last one decides.
                        new_index = listBox_product.Items.IndexOf(item) - 1;
                        listBox_product.Items.Remove(item);
                    }
                }
                this.DeleteSymbol(this.select_broker_acc, this.select_symbol);

                // Selecting the row above fires LoadSetting for it; the fallback to 0 covers a
                // removed first row.
                if (new_index >= 0)
                    listBox_product.SelectedIndex = new_index;
                else
                    listBox_product.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Registers an account for chasing: stores it in the persisted list unless it is "ALL" or
        /// already present, then writes every order-type default from the ini ALL section to the
        /// API for that account.
        /// </summary>
        private void AddAccount(string broker_acc)
        {
            if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "0") return;

            //把新組合加到全域所有帳號
            if (broker_acc != "ALL" && !list_account.Contains(broker_acc))
            {
                list_account.Add(broker_acc);
                Func.SetAppPermanentData("ChasingAccount", string.Join(",", list_account));
            }

            //檢查預設設定檔有沒有此帳號
            foreach (var acc in dict_account_setting_default.Keys)
            {
                //預設檔當中有ALL就抓出來設定
                if (acc == "ALL")
                {
                    // Each key of the ALL section is passed as the symbol argument, so the account
                    // receives one category-level setting per key.
                    foreach (var OrderType in dict_account_setting_default[acc].Keys)
                    {
                        string SettingInfo = dict_account_setting_default[acc][OrderType];
                        MainContent.TradeAdvAPI.SetExtendOrderSetup(broker_acc, OrderType, this.SetType, 1, SettingInfo);
                        Func.SystemLogger(Define.LogStatus.Debug, this, "[AddAccount] SetExtendOrderSetup acc=" + broker_acc + " symbol=" + OrderType + " action=1 content=" + SettingInfo);
                    }
                }
            }
        }

        //只有OPTION/STOCK/FUTURE新增時
        private void AddSymbol(string broker_acc, string symbol)
        {
            // Only the ini ALL section is used; with no such section, or no default for the mapped
            // order type, nothing is written.
            if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "0") return;
            if (dict_account_setting_default.ContainsKey("ALL"))
            {
                string OrderType = symbol;                
                // Symbols starting with TC.S, TC.F or TC.O map to STOCK, FUTURE or OPTION; any
                // other value, including a category name itself, is its own order type, so
                // "OPTION" stays "OPTION" and finds the OPTION default.
                if (symbol.StartsWith("TC.S") == true)
                {
                    OrderType = "STOCK";
                }
                else if (symbol.StartsWith("TC.F") == true)
                {
                    OrderType = "FUTURE";
                }
                else if (symbol.StartsWith("TC.O") == true)
                {
                    OrderType = "OPTION";
                }

                if (dict_account_setting_default["ALL"].ContainsKey(OrderType))
                {
                    string SettingInfo = dict_account_setting_default["ALL"][OrderType];
                    // The setting is stored under the original symbol, not under the mapped order
                    // type.
                    MainContent.TradeAdvAPI.SetExtendOrderSetup(broker_acc, symbol, SetType, 1, SettingInfo);
                }
            }
        }

        private void DeleteAccount(string broker_acc)
        {
            // Action 0 with an empty symbol removes the account's settings in the API, then the
            // account is dropped from the persisted list; if the API call throws, the list is left
            // unchanged.
            if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "0") return;
            try
            {
                //刪除帳號api
                MainContent.TradeAdvAPI.SetExtendOrderSetup(broker_acc, "", SetType, 0, "");
                Func.SystemLogger(Define.LogStatus.Debug, this, "[DeleteAccount] SetExtendOrderSetup acc=" + broker_acc + " symbol= action=0");

                list_account.Remove(broker_acc);
                Func.SetAppPermanentData("ChasingAccount", string.Join(",", list_account));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void DeleteSymbol(string broker_acc, string symbol)
        {
            if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "0") return;
            try
            {
                //刪除商品api
                MainContent.TradeAdvAPI.SetExtendOrderSetup(broker_acc, symbol, SetType, 0, "");
                Func.SystemLogger(Define.LogStatus.Debug, this, "[DeleteAccount] SetExtendOrderSetup acc=" + broker_acc + " symbol=" + symbol + " action=0");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills the editing controls from the stored setting of the selected account and product,
        /// with the edit handlers detached so filling the controls does not run SetToTCore.
        /// </summary>
        private void LoadSetting()
        {
            if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "0") return;
            UnSetEvents();
            try
            {
                //取得追價設定，回傳json string               
                string Settings = MainContent.TradeAdvAPI.GetExtendOrderSetup(select_broker_acc, select_symbol, this.SetType);
                Func.SystemLogger(Define.LogStatus.Debug, this, "[LoadSetting] GetExtendOrderSetup acc=" + select_broker_acc + " symbol=" + select_symbol + " ret=" + Settings);
                //沒有個別委託類型設定時
                if (string.IsNullOrEmpty(Settings) == true)
                {
                    //抓取ALL之下的預設值
                    if (dict_account_setting_default.ContainsKey("ALL"))
                    {
                        // No stored setting: take the ALL default for the product's order type,
                        // mapped by prefix as in AddSymbol, and write it to the API so later reads
                        // find it.
                        string OrderType = select_symbol;
                        if (select_symbol.StartsWith("TC.S") == true)
                        {
                            OrderType = "STOCK";
                        }
                        else if (select_symbol.StartsWith("TC.F") == true)
                        {
                            OrderType = "FUTURE";
                        }
                        else if (select_symbol.StartsWith("TC.O") == true)
                        {
                            OrderType = "OPTION";
                        }

                        if (dict_account_setting_default["ALL"].ContainsKey(OrderType))
                        {
                            Settings = dict_account_setting_default["ALL"][OrderType];
                            MainContent.TradeAdvAPI.SetExtendOrderSetup(select_broker_acc, select_symbol, SetType, 1, Settings);
                        }
                    }
                }



                // If no default was found either, Settings is still empty; deserializing it yields
                // no object or throws into the catch, and in both cases the controls keep their
                // current values.
                JObject jobj = JsonConvert.DeserializeObject(Settings) as JObject;
                if (jobj != null)
                {
                    /*  啟用類型設定  */
                    if (jobj["On"] != null)
                    {
                        if (jobj["On"].ToString() == "1")
                            radioBtn_enable.IsChecked = true;
                        else
                            radioBtn_disable.IsChecked = true;
                    }

                    /*  超時時間設定  */
                    if (jobj["TimeOut"] != null)
                    {
                        int timeout;
                        if (int.TryParse(jobj["TimeOut"].ToString(), out timeout) == true)
                            intUpDown_timeout.Value = timeout;
                    }

                    /*  追價方式設定  */
                    if (jobj["AddType"] != null)
                    {
                        string AddType = jobj["AddType"].ToString();
                        // AddType 1 to 3 checks type1 and uses the number itself as the price
                        // combo box index, the reverse of SetToTCore; for example "3" selects
                        // index 3.
                        if (AddType == "1" || AddType == "2" || AddType == "3")
                        {
                            radioBtn_type1.IsChecked = true;
                            int index;
                            if (int.TryParse(AddType, out index))
                                combobox_price.SelectedIndex = index;
                        }
                        else if (AddType == "4")
                        {
                            radioBtn_type2.IsChecked = true;
                            combobox_price.SelectedIndex = 1; //【錯誤值】設定為市價
                        }
                    }

                    //超價幾個tick
                    if (jobj["Ticks"] != null)
                    {
                        int ticks;
                        if (int.TryParse(jobj["Ticks"].ToString(), out ticks) == true)
                            intUpDown_tick.Value = ticks;
                    }

                    //追價總次數
                    if (jobj["Times"] != null)
                    {
                        int times;
                        if (int.TryParse(jobj["Times"].ToString(), out times) == true)
                            intUpDown_time.Value = times;
                    }
                }

                // grid_buttons is hidden while the ALL account is selected and shown for any other
                // account.
                if (this.select_broker_acc == "ALL")
                {
                    grid_buttons.Visibility = Visibility.Hidden;
                }
                else
                {
                    grid_buttons.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // Runs after the try so the handlers are reattached even when loading failed or the
            // JSON was invalid.
            SetEvents();
        }

        /// <summary>
        /// Rebuilds the account combo box from list_account while keeping the ALL and "+" rows,
        /// then restores the earlier selection by tag.
        /// </summary>
        public void Reload()
        {
            try
            {
                //紀錄原始選項
                string selected_acc = "";
                if (comboBox_account.SelectedIndex != -1)
                    selected_acc = (comboBox_account.SelectedItem as ComboBoxItem).Tag.ToString();

                // Clearing the selection raises SelectionChanged with a null item, which the
                // handler ignores, so removing rows loads nothing.
                comboBox_account.SelectedIndex = -1;
                //刪除舊的設定
                List<ComboBoxItem> lstCbi = comboBox_account.Items.Cast<ComboBoxItem>().ToList();
                foreach (ComboBoxItem item in lstCbi)
                {
                    if (item.Tag.ToString() != "ALL" && item.Tag.ToString() != "+")
                        comboBox_account.Items.Remove(item);
                }

                //加上新的設定
                foreach (string acc in list_account)
                {
                    // Blank entries, such as the one from splitting an empty stored string, are
                    // skipped, and ALL is skipped because it already has a fixed row.
                    if (acc.Trim() == "" || acc.Trim() == "ALL") continue;

                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Tag = acc;
                    if (TradeAccount.dict_showName.ContainsKey(acc))
                    {
                        cbi.Content = TradeAccount.dict_showName[acc];
                    }
                    else
                    {
                        // Without a name in TradeAccount.dict_showName, the label drops the text
                        // before the first dash and the dash itself; for example "B01-12345"
                        // becomes "12345", while a tag with no dash is shown unchanged.
                        string[] broker_account_subAccount = acc.Split('-');
                        if (broker_account_subAccount.Length >= 1)
                        {
                            cbi.Content = acc.Replace(broker_account_subAccount[0] + "-", "");
                        }
                        else
                        {
                            cbi.Content = acc;
                        }
                    }

                    comboBox_account.Items.Insert(comboBox_account.Items.Count - 1, cbi);
                }

                //將為選擇狀態還原
                List<ComboBoxItem> lstCbi2 = comboBox_account.Items.Cast<ComboBoxItem>().ToList();
                foreach (var item in lstCbi2)
                {
                    // Setting SelectedItem fires comboBox_account_SelectionChanged, which rebuilds
                    // the product list for that account; if the old account is gone, row 0 is
                    // chosen instead.
                    if (item.Tag.ToString() == selected_acc)
                    {
                        comboBox_account.SelectedItem = item;                                                
                        return;
                    }
                }
                comboBox_account.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Reads ChasingSetting_default.ini from the app root into dict_account_setting_default,
        /// one inner dictionary per section, replacing a section already stored; a missing file
        /// leaves the dictionary as it is.
        /// </summary>
        private void ReadDefaultINI()
        {
            try
            {
                string Path = Prop.AppRootPath + "ChasingSetting_default.ini";
                if (File.Exists(Path))
                {
                    string[] sections = Common.ReadSections(Path);
                    if (sections == null) return;

                    for (int i = 0; i < sections.Length; i++)
                    {
                        string OrderType = sections[i]; //商品類別
                        Dictionary<string, string> dict = new Dictionary<string, string>();
                        string[] keyValuePairs = Common.ReadKeyValuePairs(OrderType, Path);
                        if (keyValuePairs != null)
                        {
                            for (int j = 0; j < keyValuePairs.Length; j++)
                            {
                                Func.SystemLogger(Define.LogStatus.Debug, this, "[ReadDefaultINI] key_value=" + keyValuePairs[j]);
                                // Only the text between the first and second '=' is kept as the
                                // value, so a value containing '=' is cut there; an entry with no
                                // '=' throws, which ends reading and leaves the current and later
                                // sections unstored.
                                string[] split_key_value = keyValuePairs[j].Split('=');
                                string key = split_key_value[0];
                                string value = split_key_value[1];
                                dict[key] = value; 
                            }
                            dict_account_setting_default[OrderType] = dict;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            // Deletes, with action 0, the ALL account's OPTION, STOCK and FUTURE settings and then
            // its account-level entry, undoing what SetDefaultToTCore creates; unlike the other
            // writers it does not check the feature flag.
            MainContent.TradeAdvAPI.SetExtendOrderSetup("ALL", "OPTION", SetType, 0, ""); 
            MainContent.TradeAdvAPI.SetExtendOrderSetup("ALL", "STOCK", SetType, 0, "");
            MainContent.TradeAdvAPI.SetExtendOrderSetup("ALL", "FUTURE", SetType, 0, "");
            MainContent.TradeAdvAPI.SetExtendOrderSetup("ALL", "", SetType, 0, "");
        }

        /// <summary>
        /// Handles APPM_AddChasingProduct messages whose data is "symbol,name": an existing row
        /// with that symbol is selected, otherwise a row labelled with the name is appended and
        /// selected. Either way listBox_product_SelectionChanged runs LoadSetting, which writes the
        /// ALL default for a product that has none.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "APPM_AddChasingProduct")
                {
                    // Data without a comma makes split[1] throw when a new row is needed; the
                    // exception is logged and no row is added.
                    string[] split = MsgData.ToString().Split(',');                 

                    //檢查有沒有這欄
                    int new_index = -1;
                    foreach (var item in listBox_product.Items)
                    {
                        ListBoxItem lbi = item as ListBoxItem;
                        if (lbi != null)
                        {                                                        
                            if (lbi.Tag.ToString() == split[0])
                            {
                                new_index = listBox_product.Items.IndexOf(item);
                                break;
                            }
                        }
                    }

                    if (new_index >= 0)
                    {
                        listBox_product.SelectedIndex = new_index;
                    }
                    else
                    {
                        ListBoxItem lbi = new ListBoxItem();
                        lbi.Content = split[1];
                        lbi.Tag = split[0];
                        listBox_product.Items.Add(lbi);

                        listBox_product.SelectedItem = lbi;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
