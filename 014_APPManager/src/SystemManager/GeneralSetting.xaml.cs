/*
 * Loads saved application settings into this control's check boxes, combo box and radio buttons
 * when it is built. Each click or selection handler then writes the changed value back through
 * Func, and some also send it to MainContent.memberAPI or MainContent.TradeAdvAPI. The wash-order
 * choice is the exception: it is not read in the constructor but from TradeAdvAPI on the first
 * Loaded event. Turning on ApConfig sync shows a confirmation dialog. Depending on the answer,
 * risk settings are copied from the ApConfig JSON held in RiskSetting into its per-account
 * dictionaries, or local settings are pushed to ApConfig. The static state shared with
 * RiskSetting, TradeAccount, Setting and Common is read and changed along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using ReadINI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

namespace APPManager.SystemManager
{
    /// <summary>
    /// GeneralSetting.xaml 的互動邏輯
    /// </summary>
    public partial class GeneralSetting : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Cleared on the first Loaded event, so the wash-order radio buttons are filled from
        /// TradeAdvAPI only once. Later Loaded events, such as when the control is shown again in
        /// its window, leave the user's current choice alone.
        /// </summary>
        private bool isFirstLoad = true;


        public GeneralSetting()
        {
            InitializeComponent();

            // BrokerMode is read from the common property store, while the other settings here
            // come from global permanent data. Any value other than "1", including a missing one
            // that falls back to "0", leaves the box unchecked.
            if (Func.GetAppCommonProperty("BrokerMode", "0").ToString() == "1")
            {
                checkBox_brokerMode.IsChecked = true;
            }
            else
            {
                checkBox_brokerMode.IsChecked = false;
            }

            //margin is int
            if (Func.GetAppGlobalPermanentData("MarginIsInteger", "0", false) == "1")
            {
                // Only the exact string "1" checks the box, so an unexpected stored value reads as
                // off.
                checkBox_marginIsInteger.IsChecked = true;
            }
            else
            {
                checkBox_marginIsInteger.IsChecked = false;
            }

            //avg price , just set combobox selectitem
            string avgPriceDecimal = Func.GetAppGlobalPermanentData("AvgPriceShowDigitLength", "0", false);
            // Only a stored 0 or 1 is applied to the combo box. A non-numeric or out-of-range
            // value leaves the selection as declared in XAML. If setting SelectedIndex raises
            // SelectionChanged, the handler finds the same value already stored and writes
            // nothing.
            int avgPriceDecimal_index = -1;

            if (Int32.TryParse(avgPriceDecimal, out avgPriceDecimal_index))
            {
                if (avgPriceDecimal_index == 0 || avgPriceDecimal_index == 1)
                {
                    comboBox_avgPriceDecimal.SelectedIndex = avgPriceDecimal_index;
                }
            }

            //order box
            string orderBoxType = Func.GetAppGlobalPermanentData("OrderBoxType", "0", false);
            // Only "0" selects the first order box. Any other stored value, including an unknown
            // one, selects the second.
            if (orderBoxType == "0")
            {
                radioBtn_orderBox1.IsChecked = true;
            }
            else
            {
                radioBtn_orderBox2.IsChecked = true;
            }

            //sync ApConfig
            string sync_ApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0", false);
            Func.SystemLogger(Define.LogStatus.status, this, new String[] { "SyncApConfig=" + sync_ApConfig });

            // "0" and "1" are the user-editable off and on states. "2" and "-1" lock the setting
            // on or off and hide the check box and its label, so it cannot be changed here. Any
            // other value leaves the check box as declared in XAML.
            if (sync_ApConfig == "0")
            {
                checkBox_syncApConfig.IsChecked = false;
            }
            else if (sync_ApConfig == "1")
            {
                checkBox_syncApConfig.IsChecked = true;
            }
            else if (sync_ApConfig == "2")
            {
                checkBox_syncApConfig.IsChecked = true;
                checkBox_syncApConfig.IsEnabled = false;    // Can't change mode of syncToAp
                checkBox_syncApConfig.Visibility = Visibility.Hidden;
                text_syncApConfig.Visibility = Visibility.Hidden;
            }
            else if (sync_ApConfig == "-1")
            {
                checkBox_syncApConfig.IsChecked = false;
                checkBox_syncApConfig.IsEnabled = false;    // Can't change mode of syncToAp
                checkBox_syncApConfig.Visibility = Visibility.Hidden;
                text_syncApConfig.Visibility = Visibility.Hidden;
            }

            // TW builds collapse every grid row except index 3 to zero height, so only the
            // wash-order section stays visible. They also remove its margins so it sits at the
            // top. Any exception while doing this is swallowed, and the layout stays as far as it
            // got.
            if (Common.version_type == Common.VersionType.TW)
            {
                try
                {
                    //TW - hide all rows except Wash Order
                    for (int i = 0; i < grid.RowDefinitions.Count; i++)
                    {
                        if (i != 3)
                            grid.RowDefinitions[i].Height = new GridLength(0);
                    }
                    text_washOrderSetting.Margin = new Thickness(0, 0, 0, 0);
                    stackPanel_washOrderSetting.Margin = new Thickness(0, 0, 0, 0);
                }
                catch (Exception)
                {
                }

            }


        }

        /// <summary>
        /// Writes "1" or "0" to the common property store and reports it to memberAPI's general
        /// service. Unlike the margin and price handlers, it writes on every click without
        /// comparing to the stored value.
        /// </summary>
        private void checkBox_brokerMode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string val = "";
                if (checkBox_brokerMode.IsChecked == true)
                {
                    val = "1";
                }
                else
                {
                    val = "0";
                }

                Func.SetAppCommonProperty("BrokerMode", val);

                MainContent.memberAPI.SetGeneralService("BrokerMode", val);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The new value is compared with the stored one first. The setting is saved and the
        /// App_MarginIsInteger topic published only on a real change. When memberAPI is null the
        /// value is still saved but nothing is published.
        /// </summary>
        private void checkBox_marginIsInteger_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string val = "1";
                if (checkBox_marginIsInteger.IsChecked == true)
                {
                    val = "1";
                }
                else
                {
                    val = "0";
                }
                string qStr_val = Func.GetAppGlobalPermanentData("MarginIsInteger", "0", false);
                if (qStr_val != val)
                {
                    Func.SetAppGlobalPermanentData("MarginIsInteger", val);

                    if (MainContent.memberAPI != null)
                    {
                        Func.SystemLogger(Define.LogStatus.status, null, new String[] { "send topic App_MarginIsInteger " + val });
                        object response = "";
                        MainContent.memberAPI.TopicPublish("App_MarginIsInteger", 0, val, ref response);
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        //D/P price float digit length change
        private void comboBox_avgPriceDecimal_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // With no selection (index -1), val stays an empty string. If that differs from
                // the stored value, the empty string is what gets saved and published.
                string val = "";
                if (comboBox_avgPriceDecimal.SelectedIndex >= 0)
                {
                    val = comboBox_avgPriceDecimal.SelectedIndex.ToString();
                }

                // Uses the same save-on-change pattern as the margin handler. For example, picking
                // index 1 while "0" is stored saves "1" and publishes App_AvgPriceShowDigitLength
                // with "1". Picking the already stored index does nothing.
                string qStr_val = Func.GetAppGlobalPermanentData("AvgPriceShowDigitLength", "0", false);
                if (qStr_val != val)
                {
                    Func.SetAppGlobalPermanentData("AvgPriceShowDigitLength", val);

                    if (MainContent.memberAPI != null)
                    {
                        Func.SystemLogger(Define.LogStatus.status, null, new String[] { "send topic App_AvgPriceShowDigitLength " + val });
                        object response = "";
                        MainContent.memberAPI.TopicPublish("App_AvgPriceShowDigitLength", 0, val, ref response);
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        //wash order
        private void radioBtn_washOrderSetting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The choice is sent to TradeAdvAPI only and is not saved through Func. If none of
                // the three buttons is checked, 0 is sent. Setting IsChecked from code in
                // UserControl_Loaded does not raise Click, so loading the value does not send it
                // straight back.
                int gm_value = 0;
                if (radioBtn_washOrderSetting0.IsChecked == true)
                {
                    gm_value = 0;
                }
                else if (radioBtn_washOrderSetting1.IsChecked == true)
                {
                    gm_value = 1;
                }
                else if (radioBtn_washOrderSetting2.IsChecked == true)
                {
                    gm_value = 2;
                }

                if (MainContent.TradeAdvAPI != null)
                {
                    Func.SystemLogger(Define.LogStatus.status, this, new String[] { "SetSyntheticOrderAction action=" + gm_value });
                    MainContent.TradeAdvAPI.SetSyntheticOrderAction(gm_value);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        //Order窗模式
        private void radioBtn_orderBox1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Saves "0", which the constructor later maps back to radioBtn_orderBox1. Nothing
                // else is told about the change.
                Func.SetAppGlobalPermanentData("OrderBoxType", "0");

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        //Order窗模式
        private void radioBtn_orderBox2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Saves "1". The constructor treats any value other than "0" as this second order
                // box.
                Func.SetAppGlobalPermanentData("OrderBoxType", "1");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is cleared before the TradeAdvAPI call, so even if that call throws,
                // the read is not retried on a later Loaded event.
                if (this.isFirstLoad)
                {
                    this.isFirstLoad = false;

                    //wash order
                    if (MainContent.TradeAdvAPI != null)
                    {
                        // 0, 1 and 2 map to the same three buttons that
                        // radioBtn_washOrderSetting_Click reads. Any other value leaves all three
                        // unchecked.
                        int gm_value = MainContent.TradeAdvAPI.GetSyntheticOrderAction();
                        Func.SystemLogger(Define.LogStatus.status, this, new String[] { "GetSyntheticOrderAction action=" + gm_value });

                        if (gm_value == 0)
                        {
                            radioBtn_washOrderSetting0.IsChecked = true;
                        }
                        else if (gm_value == 1)
                        {
                            radioBtn_washOrderSetting1.IsChecked = true;
                        }
                        else if (gm_value == 2)
                        {
                            radioBtn_washOrderSetting2.IsChecked = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        //Sync ApConfig
        private void CheckBox_syncApConfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checking the box goes through confirmation dialog 85 before anything is saved.
                // Unchecking saves "0" at once, with no dialog and no copying of settings.
                if (checkBox_syncApConfig.IsChecked == true)
                {
                    // The owner is the all-settings window if it is loaded, otherwise the main
                    // window. If assigning the owner throws, the dialog is instead centered on
                    // screen, shown in the taskbar and given a title built from resources.
                    DialogWindow dlg = new DialogWindow(85, true, "", "", true);
                    try
                    {
                        //probability exception, because main form was initialized
                        if (MainContent.allSettingWin != null && MainContent.allSettingWin.IsLoaded)
                        {
                            dlg.Owner = MainContent.allSettingWin;
                        }
                        else if (Application.Current.MainWindow.IsLoaded)
                        {
                            dlg.Owner = Application.Current.MainWindow;
                        }

                        if (MainContent.MainWindowPostfix == "4")
                        {
                            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception ex)
                    {
                        dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        dlg.ShowInTaskbar = true;
                        dlg.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                    }
                    dlg.ShowDialog();

                    // A true result means ApConfig data is pulled into local settings. That needs
                    // RiskSetting to hold user or default JSON. If both are empty, the box is
                    // unchecked, dialog 86 is shown, and SyncApConfig is left unchanged.
                    if (dlg.DialogResult != null && dlg.DialogResult == true)
                    {
                        if (RiskSetting.userSettingData == "" && RiskSetting.defaultSettingData == "")
                        {
                            Func.SystemLogger(Define.LogStatus.status, this, new String[] { "[CheckBox_syncApConfig_Click] userSettingData and defaultSettingData is empty --> SyncApConfig=0" });
                            checkBox_syncApConfig.IsChecked = false;
                            // Show msg: AP_syncToApconfigFailed
                            DialogWindow dlg2 = new DialogWindow(86, true, "", "", true);
                            try
                            {
                                //probability exception, because main form was initialized
                                if (MainContent.allSettingWin != null && MainContent.allSettingWin.IsLoaded)
                                {
                                    dlg2.Owner = MainContent.allSettingWin;
                                }
                                else if (Application.Current.MainWindow.IsLoaded)
                                {
                                    dlg2.Owner = Application.Current.MainWindow;
                                }

                                if (MainContent.MainWindowPostfix == "4")
                                {
                                    dlg2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                            }
                            catch (Exception ex)
                            {
                                dlg2.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                dlg2.ShowInTaskbar = true;
                                dlg2.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                            }
                            dlg2.ShowDialog();
                            return;
                        }

                        // The setting is saved as "1" before the copy. If the copy fails partway,
                        // the failure is only logged by RiskSetting_ApConfig_To_Local, and syncing
                        // stays on.
                        Func.SetAppGlobalPermanentData("SyncApConfig", "1");
                        Func.SystemLogger(Define.LogStatus.status, this, new String[] { "Change SyncApConfig=1" });
                        RiskSetting_ApConfig_To_Local();
                    }
                    else if (dlg.DialogResult != null)
                    {
                        // A false result with is_ignore set cancels and unchecks the box. A false
                        // result without it still turns syncing on, but pushes local settings to
                        // ApConfig instead. A null DialogResult reaches neither branch: the box
                        // stays checked and nothing is saved.
                        if (dlg.is_ignore == true)
                        {
                            checkBox_syncApConfig.IsChecked = false;
                        }
                        else
                        {

                            Func.SetAppGlobalPermanentData("SyncApConfig", "1");
                            Func.SystemLogger(Define.LogStatus.status, this, new String[] { "Change SyncApConfig=1" });

                            // These are the two readiness flags that RiskSetting_Local_To_ApConfig
                            // checks before pushing anything.
                            Func.SystemLogger(Define.LogStatus.status, this, new String[] { "is_COMMAND_MSG_BROKER_READY=" + TradeAccount.is_COMMAND_MSG_BROKER_READY.ToString() });
                            Func.SystemLogger(Define.LogStatus.status, this, new String[] { "is_COMMAND_MSG_PERMISSION_READY=" + Setting.is_COMMAND_MSG_PERMISSION_READY.ToString() });
                            RiskSetting_Local_To_ApConfig();
                        }
                    }
                }
                else
                {
                    Func.SetAppGlobalPermanentData("SyncApConfig", "0");
                    Func.SystemLogger(Define.LogStatus.status, this, new String[] { "Change SyncApConfig=0" });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Rebuilds RiskSetting.dict_account_setting from ApConfig JSON shaped as accounts, then
        /// product numbers, then setting fields. Each product's fields are stored as compact JSON
        /// under account and product number. Both dictionaries are cleared first, so the default
        /// dictionary stays empty after this runs.
        /// </summary>
        private void RiskSetting_ApConfig_To_Local()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.status, this, new String[] { "[RiskSetting_ApConfig_To_Local] start" });

                RiskSetting.dict_account_setting.Clear();             // Store all account risk setting  [account][Alert][json_data]
                RiskSetting.dict_account_setting_default.Clear();     // Store all account default risk setting  [account][Alert][json_data]

                string risk_Json = RiskSetting.userSettingData;
                
                // User data is used whenever it is non-empty. For example, an empty
                // userSettingData with non-empty defaultSettingData parses the default JSON.
                if (RiskSetting.userSettingData != "")
                    risk_Json = RiskSetting.userSettingData;
                else
                    risk_Json = RiskSetting.defaultSettingData;

                // JSON whose root is not an object gives null here. The method then returns with
                // both dictionaries already cleared and left empty.
                JObject objRisk_Root = JsonConvert.DeserializeObject(risk_Json) as JObject;

                if (objRisk_Root == null)
                    return;

                List<string> accountNameList = objRisk_Root.Properties().Select(p => p.Name).ToList();

                // Each account gets its own dictionary, mapping product number to that product's
                // settings as a JSON string.
                foreach (string accountName in accountNameList)
                {
                    Dictionary<string, string> dict_userSetting = null;

                    if (RiskSetting.dict_account_setting.ContainsKey(accountName))
                    {
                        dict_userSetting = RiskSetting.dict_account_setting[accountName];
                    }
                    else
                    {
                        dict_userSetting = new Dictionary<string, string>();
                        RiskSetting.dict_account_setting[accountName] = dict_userSetting;
                    }

                    // If an account's value is not an object, objAccount is null and the next line
                    // throws. The catch below logs it, leaving the dictionaries only partly
                    // filled.
                    JObject objAccount = objRisk_Root[accountName] as JObject;
                    List<string> productNoList = objAccount.Properties().Select(p => p.Name).ToList();

                    foreach (string productNo in productNoList)
                    {
                        JObject objProduct = objAccount[productNo] as JObject;

                        // Product display names found in the JSON are written into the shared
                        // Common.dict_product_name, replacing any earlier name for the same
                        // product number.
                        if (objProduct["Name"] != null)
                        {
                            string productName = objProduct["Name"].ToString();
                            Common.dict_product_name[productNo] = productName;
                        }

                        // If a product already has stored settings, each field from the JSON
                        // overwrites the matching field and is stored as a string. For example,
                        // stored {"A":"1","B":"2"} merged with {"B":3} becomes {"A":"1","B":"3"}.
                        // Otherwise the product object is stored as is.
                        if (dict_userSetting.ContainsKey(productNo))
                        {
                            JObject objUserSetting = JsonConvert.DeserializeObject(dict_userSetting[productNo]) as JObject;
                            List<string> keyList = objProduct.Properties().Select(p => p.Name).ToList();

                            foreach (string key in keyList)
                            {
                                objUserSetting[key] = objProduct[key].ToString();
                            }
                            string tmp_json = objUserSetting.ToString(Formatting.None, null);
                            dict_userSetting[productNo] = tmp_json;
                        }
                        else
                        {
                            string tmp_json = objProduct.ToString(Formatting.None, null);
                            dict_userSetting[productNo] = tmp_json;
                        }
                    }
                }

                // These two calls run only when the whole JSON was walked without an exception.
                RiskSetting.self.CheckDefaultAndUserSetting(true);

                RiskSetting.self.fistLoaded = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void RiskSetting_Local_To_ApConfig()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.status, this, new String[] { "[RiskSetting_Local_To_ApConfig] start" });
                
                // Nothing is pushed unless at least one of the broker or permission messages is
                // ready. Each source is fetched from TCore only when it is ready and its local
                // cache is empty, so cached items are not refreshed before
                // SetTCoreSavedSettingToApConfig.
                if (TradeAccount.is_COMMAND_MSG_BROKER_READY == true || Setting.is_COMMAND_MSG_PERMISSION_READY == true)
                {
                    if (TradeAccount.is_COMMAND_MSG_BROKER_READY == true && TradeAccount.dict_tradeAlertItem.Count == 0)
                    {
                        TradeAccount.self.GetTradeAlertSettingFromTCore();
                    }
                    if (Setting.is_COMMAND_MSG_PERMISSION_READY == true && Setting.dict_orderSecurityItem.Count == 0)
                    {
                        Setting.GetOrderSecuritySettingFromTCore();
                    }

                    RiskSetting.self.SetTCoreSavedSettingToApConfig();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
