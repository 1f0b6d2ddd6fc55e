using I4Framework;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;

namespace APPManager
{
    /// <summary>
    /// TradePreference.xaml 的互動邏輯
    /// </summary>
    public partial class TradePreference : System.Windows.Controls.UserControl
    {
        //交易喜好設定
        private Dictionary<string, Dictionary<string, string>> dict_product_setting = new Dictionary<string, Dictionary<string, string>>();

        private Dictionary<string, Dictionary<string, string>> dict_product_setting_default = new Dictionary<string, Dictionary<string, string>>();

        private string select_product_type = "";

        private string EnableTradePreferenceFlat = "0";
        private string EnableTradePreferenceReverse = "0";

        bool fistLoaded = true;

        public TradePreference()
        {
            this.InitializeComponent();

            this.Loaded += TradePreference_Loaded;

            // The strategy order price row is shown only on Algo systems that are not AlgoMaster
            // or AlgoM2. The same test is repeated on every product change.
            if (MainContent.TCSystemName.StartsWith("Algo") && !MainContent.TCSystemName.ToLower().Contains("algomaster") && !MainContent.TCSystemName.ToLower().Contains("algom2"))
            {
                text_strategyOrderPrice.Visibility = Visibility.Visible;
                comboBox_strategyOrderPrice.Visibility = Visibility.Visible;
            }
            else
            {
                text_strategyOrderPrice.Visibility = Visibility.Hidden;
                comboBox_strategyOrderPrice.Visibility = Visibility.Hidden;
            }

            // The flatten and reverse rows stay collapsed unless the global data flag is exactly
            // "1". SaveSetting reads the same fields to decide whether to save those keys or clear
            // them.
            EnableTradePreferenceFlat = I4Framework.Func.GetAppGlobalPermanentData("EnableTradePreferenceFlat", "0");
            if (EnableTradePreferenceFlat == "1")
            {
                text_flatPrice.Visibility = Visibility.Visible;
                comboBox_flatPrice.Visibility = Visibility.Visible;
                checkbox_tick1.Visibility = Visibility.Visible;
                intUpDown_tick1.Visibility = Visibility.Visible;
            }
            EnableTradePreferenceReverse = I4Framework.Func.GetAppGlobalPermanentData("EnableTradePreferenceReverse", "0");
            if (EnableTradePreferenceReverse == "1")
            {
                text_reversePrice.Visibility = Visibility.Visible;
                comboBox_reversePrice.Visibility = Visibility.Visible;
                checkbox_tick2.Visibility = Visibility.Visible;
                intUpDown_tick2.Visibility = Visibility.Visible;
            }

            // The handler is attached before SelectedIndex = 0, so the first product's values are
            // applied here in the constructor. At that point the INI has not been read yet, so
            // defaults or nothing apply until Loaded reloads them.
            listBox_productType.SelectionChanged += listBox_productType_SelectionChanged;

            SetEvent();

            listBox_productType.SelectedIndex = 0;

            try
            {
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    this.border_right.Background = Brushes.White;
                    this.border_right.BorderBrush = new BrushConverter().ConvertFromString(@"#888888") as SolidColorBrush;
                    this.border_right.CornerRadius = new CornerRadius(3);
                }
            }
            catch (Exception) { };

            // These editions show only futures and options. This runs after the initial selection,
            // which is still index 0, so the selected product is not affected.
            if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
            {
                listBox_productType.Items.Remove(listBoxItem_stock);
                listBox_productType.Items.Remove(listBoxItem_bond);
                listBox_productType.Items.Remove(listBoxItem_sse204);
                listBox_productType.Items.Remove(listBoxItem_szse131);
            }
        }

        /// <summary>
        /// Reloads every product's controls in a fixed order, and the values themselves are
        /// discarded. The lasting effect is select_product_type left at "TC.S.SZSE.131", plus any
        /// default loads queued on the dispatcher.
        /// </summary>
        public void SetDefaultTradeCustom()
        {
            try
            {
                select_product_type = "FUTURE";
                if (dict_product_setting.ContainsKey(select_product_type))
                {
                    LoadSetting();
                }
                else
                {
                    LoadDefaultSetting();
                }

                select_product_type = "OPTION";
                if (dict_product_setting.ContainsKey(select_product_type))
                {
                    LoadSetting();
                }
                else
                {
                    LoadDefaultSetting();
                }

                select_product_type = "STOCK";
                if (dict_product_setting.ContainsKey(select_product_type))
                {
                    LoadSetting();
                }
                else
                {
                    LoadDefaultSetting();
                }

                select_product_type = "BOND";
                if (dict_product_setting.ContainsKey(select_product_type))
                {
                    LoadSetting();
                }
                else
                {
                    LoadDefaultSetting();
                }

                select_product_type = "TC.S.SSE.204";
                if (dict_product_setting.ContainsKey(select_product_type))
                {
                    LoadSetting();
                }
                else
                {
                    LoadDefaultSetting();
                }

                select_product_type = "TC.S.SZSE.131";
                if (dict_product_setting.ContainsKey(select_product_type))
                {
                    LoadSetting();
                }
                else
                {
                    LoadDefaultSetting();
                }

                // The index is set to -1 and then 0 so that SelectionChanged fires even when item
                // 0 was already selected, which reloads the first product's values into the
                // controls.
                listBox_productType.SelectedIndex = -1;
                listBox_productType.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        ~TradePreference()
        {
        }

        /// <summary>
        /// Reads the default INI first. On its first run it also removes unsupported products from
        /// the list before the saved settings are read and shown.
        /// </summary>
        public void RestoreTradeCustom()
        {
            try
            {
                ReadDefaultINI();
                //INI回復預設設定
                ReadINI();

                SetDefaultTradeCustom();
                if (System.IO.File.Exists(I4Framework.Prop.AppRootPath + @"TradePreference.ini"))
                {
                    // On non-Algo systems STRATEGY_PRICE is written as null for the current
                    // product, which clears it from the saved file.
                    if(!MainContent.TCSystemName.StartsWith("Algo"))
                    {
                        ConfirmChange("STRATEGY_PRICE", null);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        //交易狀態更新
        void TradePreference_Loaded(object sender, RoutedEventArgs e)
        {
            // The settings are read from disk only on the first Loaded. WPF raises Loaded again
            // each time the control is re-attached to the tree, and those later events are ignored
            // here.
            try
            {
                if (fistLoaded == true)
                {
                    fistLoaded = false;
                    Reload();
                    // As in SetDefaultTradeCustom, going through -1 forces the first product to
                    // reload now that dict_product_setting is filled. The constructor's selection
                    // ran before the file was read.
                    listBox_productType.SelectedIndex = -1;
                    listBox_productType.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SystemManager.RiskSettingProductSelectWindow product_select_win = null;

                if (SystemManager.RiskSettingProductSelectWindow.self == null)
                {
                    // The selection window is reused through its static self when one already
                    // exists. Its owner is then reset to this control's window before it is shown
                    // modally.
                    product_select_win = new SystemManager.RiskSettingProductSelectWindow(1);
                }
                else
                {
                    product_select_win = SystemManager.RiskSettingProductSelectWindow.self;
                }

                product_select_win.m_type = 2;
                Window owner = Window.GetWindow(this);
                product_select_win.parent_win = owner;
                product_select_win.Owner = owner;
                product_select_win.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        public void Reload()
        {
            try
            {
                ReadINI();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        #region 交易喜好設定

        /// <summary>
        /// Runs on every edit to any control and writes each field through ConfirmChange, so a
        /// single change causes several INI writes and reloads. When a feature is disabled by the
        /// global flag, its flat or reverse keys are written as null.
        /// </summary>
        private void SaveSetting()
        {
            try
            {
                ConfirmChange("PL_PRICE_TYPE", comboBox_plPriceType.SelectedIndex.ToString());

                // STRATEGY_PRICE is saved even when its combo is hidden. An unselected combo gives
                // SelectedIndex -1, which is written as "-1" and later falls back to index 0 on
                // load.
                ConfirmChange("STRATEGY_PRICE", comboBox_strategyOrderPrice.SelectedIndex.ToString());
                ConfirmChange("PRICE", comboBox_price.SelectedIndex.ToString());
                // IntegerUpDown.Value is int?, and .Value throws when the box is cleared. That
                // exception reaches the catch below, and the fields after it are not saved.
                ConfirmChange("ORDER_QTY", intUpDown_orderQty.Value.Value.ToString());
                ConfirmChange("CHANGE_QTY", intUpDown_changeQty.Value.Value.ToString());

                if (EnableTradePreferenceFlat == "1")
                {
                    ConfirmChange("FLAT_PRICE", comboBox_flatPrice.SelectedIndex.ToString());
                    ConfirmChange("FLAT_TICK", intUpDown_tick1.Value.Value.ToString());
                    ConfirmChange("FLAT_TICK_ENABLE", checkbox_tick1.IsChecked == true ? "1" : "0");
                }
                else
                {
                    ConfirmChange("FLAT_PRICE", null);
                    ConfirmChange("FLAT_TICK", null);
                    ConfirmChange("FLAT_TICK_ENABLE", null);
                }

                if (EnableTradePreferenceReverse == "1")
                {
                    ConfirmChange("REVERSE_PRICE", comboBox_reversePrice.SelectedIndex.ToString());
                    ConfirmChange("REVERSE_TICK", intUpDown_tick2.Value.Value.ToString());
                    ConfirmChange("REVERSE_TICK_ENABLE", checkbox_tick2.IsChecked == true ? "1" : "0");
                }
                else
                {
                    ConfirmChange("REVERSE_PRICE", null);
                    ConfirmChange("REVERSE_TICK", null);
                    ConfirmChange("REVERSE_TICK_ENABLE", null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Writes one key for the currently selected product (select_product_type is the INI
        /// section) and then rebuilds both dictionaries from disk. A null value goes to
        /// Common.WriteString, which is how SaveSetting and RestoreTradeCustom clear keys.
        /// </summary>
        private void ConfirmChange(string key, string value)
        {
            try
            {
                string filepath = I4Framework.Prop.AppRootPath + @"TradePreference.ini";

                // Only the P/L price basis lives on the trading API as well as in the INI. The API
                // is updated first, and the INI write only happens after it.
                if (key == "PL_PRICE_TYPE")
                {
                    string alljsondatastr = MainContent.TradeAdvAPI.GetTradeCustom("ALL", select_product_type, "");
                    JObject allJsonData = null;
                    try
                    {
                        allJsonData = JObject.Parse(alljsondatastr);
                    }
                    catch (Exception) { }
                    if (allJsonData == null)
                    {
                        allJsonData = new JObject();
                    }
                    // The early return on an unchanged value also skips the INI write and the
                    // reload below. An INI that differs from the API is therefore not corrected by
                    // re-selecting the same entry.
                    if (allJsonData["MiddlePrice"] != null && allJsonData["MiddlePrice"].ToString() == value)
                    {
                        //值沒變時不用寫入
                        return;
                    }
                    else
                    {
                        allJsonData["MiddlePrice"] = value;
                        string new_alljsondatastr = allJsonData.ToString(Formatting.None);
                        MainContent.TradeAdvAPI.SetTradeCustom("ALL", select_product_type, new_alljsondatastr);
                        Func.SystemLogger(I4Framework.Define.LogStatus.SUCCESS, System.Windows.Application.Current, new string[] { "[ReadINI] SetTradeCustom ALL " + select_product_type + " MiddlePrice=" + value });
                    }
                }
                // The cached dictionaries are rebuilt from the file after every write. The next
                // LoadSetting therefore sees what is actually on disk, not just the value handed
                // in here.
                Common.WriteString(select_product_type, key, value, filepath);
                ReadDefaultINI();
                this.ReadINI();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void SetEvent()
        {
            comboBox_plPriceType.SelectionChanged += comboBox_plPriceType_SelectionChanged;

            comboBox_strategyOrderPrice.SelectionChanged += comboBox_strategyOrderPrice_SelectionChanged;
            comboBox_price.SelectionChanged += comboBox_price_SelectionChanged;
            intUpDown_orderQty.ValueChanged += intUpDown_orderQty_ValueChanged;
            intUpDown_changeQty.ValueChanged += intUpDown_changeQty_ValueChanged;

            comboBox_flatPrice.SelectionChanged += ComboBox_flatPrice_SelectionChanged;
            comboBox_reversePrice.SelectionChanged += ComboBox_reversePrice_SelectionChanged;
            intUpDown_tick1.ValueChanged += IntUpDown_tick1_ValueChanged;
            intUpDown_tick2.ValueChanged += IntUpDown_tick2_ValueChanged;
            checkbox_tick1.Click += Checkbox_tick1_Click;
            checkbox_tick2.Click += Checkbox_tick2_Click;
        }

        private void UnSetEvent()
        {
            comboBox_plPriceType.SelectionChanged -= comboBox_plPriceType_SelectionChanged;

            comboBox_strategyOrderPrice.SelectionChanged -= comboBox_strategyOrderPrice_SelectionChanged;
            comboBox_price.SelectionChanged -= comboBox_price_SelectionChanged;
            intUpDown_orderQty.ValueChanged -= intUpDown_orderQty_ValueChanged;
            intUpDown_changeQty.ValueChanged -= intUpDown_changeQty_ValueChanged;

            comboBox_flatPrice.SelectionChanged -= ComboBox_flatPrice_SelectionChanged;
            comboBox_reversePrice.SelectionChanged -= ComboBox_reversePrice_SelectionChanged;
            intUpDown_tick1.ValueChanged -= IntUpDown_tick1_ValueChanged;
            intUpDown_tick2.ValueChanged -= IntUpDown_tick2_ValueChanged;
            checkbox_tick1.Click -= Checkbox_tick1_Click;
            checkbox_tick2.Click -= Checkbox_tick2_Click;
        }

        /// <summary>
        /// Fills the controls from the cached defaults for select_product_type. The work is queued
        /// on the dispatcher, so it runs after the caller returns and reads select_product_type at
        /// that later time. In SetDefaultTradeCustom every queued call therefore sees the last
        /// product assigned there. With no default section for the product, the controls keep their
        /// current values.
        /// </summary>
        private void LoadDefaultSetting()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                try
                {
                    // Handlers are detached while the controls are filled. Otherwise each
                    // assignment would fire SaveSetting and write the defaults into
                    // TradePreference.ini as user choices.
                    UnSetEvent();

                    if (dict_product_setting_default.ContainsKey(select_product_type))
                    {
                        Dictionary<string, string> setting_dict = dict_product_setting_default[select_product_type];

                        string valueString = "";
                        if (setting_dict.TryGetValue("PL_PRICE_TYPE", out valueString))
                        {
                            if (valueString == "0")
                            {
                                comboBox_plPriceType.SelectedIndex = 0;
                            }
                            else if (valueString == "1")
                            {
                                comboBox_plPriceType.SelectedIndex = 1;
                            }
                            else if (select_product_type == "OPTION")
                            {
                                comboBox_plPriceType.SelectedIndex = 1;
                            }
                            else
                            {
                                comboBox_plPriceType.SelectedIndex = 0;
                            }
                        }
                        else if (select_product_type == "OPTION")
                        {
                            comboBox_plPriceType.SelectedIndex = 1;
                        }
                        else
                        {
                            comboBox_plPriceType.SelectedIndex = 0;
                        }

                        // STRATEGY_PRICE is only applied on systems whose name starts with "Algo".
                        // On other systems the combo keeps whatever it last showed.
                        if (MainContent.TCSystemName.StartsWith("Algo"))
                        {
                            if (setting_dict.TryGetValue("STRATEGY_PRICE", out valueString))
                            {
                                if (valueString == "0")
                                {
                                    comboBox_strategyOrderPrice.SelectedIndex = 0;
                                }
                                else if (valueString == "1")
                                {
                                    comboBox_strategyOrderPrice.SelectedIndex = 1;
                                }
                                else if (valueString == "2")
                                {
                                    comboBox_strategyOrderPrice.SelectedIndex = 2;
                                }
                                else if (valueString == "3")
                                {
                                    comboBox_strategyOrderPrice.SelectedIndex = 3;
                                }
                                else if (valueString == "4")
                                {
                                    comboBox_strategyOrderPrice.SelectedIndex = 4;
                                }
                                else
                                {
                                    comboBox_strategyOrderPrice.SelectedIndex = 0;
                                }
                            }
                            else
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 0;
                            }
                        }

                        if (setting_dict.TryGetValue("PRICE", out valueString))
                        {
                            if (valueString == "0")
                            {
                                comboBox_price.SelectedIndex = 0;
                            }
                            else if (valueString == "1")
                            {
                                comboBox_price.SelectedIndex = 1;
                            }
                            else if (valueString == "2")
                            {
                                comboBox_price.SelectedIndex = 2;
                            }
                            else if (valueString == "3")
                            {
                                comboBox_price.SelectedIndex = 3;
                            }
                            else
                            {
                                comboBox_price.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            comboBox_price.SelectedIndex = 0;
                        }

                        if (setting_dict.TryGetValue("ORDER_QTY", out valueString))
                        {
                            int orderqty = 0;
                            bool result = Int32.TryParse(valueString, out orderqty);
                            if (result)
                            {
                                intUpDown_orderQty.Value = orderqty;
                            }
                            else
                            {
                                if (select_product_type == "FUTURE")
                                {
                                    intUpDown_orderQty.Value = 1;
                                }
                                else if (select_product_type == "OPTION")
                                {
                                    intUpDown_orderQty.Value = 1;
                                }
                                else if (select_product_type == "STOCK")
                                {
                                    intUpDown_orderQty.Value = 100;
                                }
                                else if (select_product_type == "BOND")
                                {
                                    intUpDown_orderQty.Value = 10;
                                }
                                else if (select_product_type.StartsWith("TC.S.SSE.204"))
                                {
                                    intUpDown_orderQty.Value = 1000;
                                }
                                else if (select_product_type.StartsWith("TC.S.SZSE.131"))
                                {
                                    intUpDown_orderQty.Value = 10;
                                }
                            }
                        }
                        else
                        {
                            if (select_product_type == "FUTURE")
                            {
                                intUpDown_orderQty.Value = 1;
                            }
                            else if (select_product_type == "OPTION")
                            {
                                intUpDown_orderQty.Value = 1;
                            }
                            else if (select_product_type == "STOCK")
                            {
                                intUpDown_orderQty.Value = 100;
                            }
                            else if (select_product_type == "BOND")
                            {
                                intUpDown_orderQty.Value = 10;
                            }
                            else if (select_product_type.StartsWith("TC.S.SSE.204"))
                            {
                                intUpDown_orderQty.Value = 1000;
                            }
                            else if (select_product_type.StartsWith("TC.S.SZSE.131"))
                            {
                                intUpDown_orderQty.Value = 10;
                            }
                        }


                        if (setting_dict.TryGetValue("CHANGE_QTY", out valueString))
                        {
                            int changeqty = 0;
                            bool result = Int32.TryParse(valueString, out changeqty);
                            if (result)
                            {
                                intUpDown_changeQty.Value = changeqty;
                            }
                            else
                            {
                                if (select_product_type == "FUTURE")
                                {
                                    intUpDown_changeQty.Value = 1;
                                }
                                else if (select_product_type == "OPTION")
                                {
                                    intUpDown_changeQty.Value = 1;
                                }
                                else if (select_product_type == "STOCK")
                                {
                                    intUpDown_changeQty.Value = 100;
                                }
                                else if (select_product_type == "BOND")
                                {
                                    intUpDown_changeQty.Value = 10;
                                }
                                else if (select_product_type.StartsWith("TC.S.SSE.204"))
                                {
                                    intUpDown_changeQty.Value = 1000;
                                }
                                else if (select_product_type.StartsWith("TC.S.SZSE.131"))
                                {
                                    intUpDown_changeQty.Value = 10;
                                }
                            }
                        }
                        else
                        {
                            if (select_product_type == "FUTURE")
                            {
                                intUpDown_changeQty.Value = 1;
                            }
                            else if (select_product_type == "OPTION")
                            {
                                intUpDown_changeQty.Value = 1;
                            }
                            else if (select_product_type == "STOCK")
                            {
                                intUpDown_changeQty.Value = 100;
                            }
                            else if (select_product_type == "BOND")
                            {
                                intUpDown_changeQty.Value = 10;
                            }
                            else if (select_product_type.StartsWith("TC.S.SSE.204"))
                            {
                                intUpDown_changeQty.Value = 1000;
                            }
                            else if (select_product_type.StartsWith("TC.S.SZSE.131"))
                            {
                                intUpDown_changeQty.Value = 10;
                            }
                        }
                        if (setting_dict.TryGetValue("FLAT_PRICE", out valueString))
                        {
                            int index = 0;
                            bool result = Int32.TryParse(valueString, out index);
                            if (result)
                            {
                                // A parsed index goes in unchecked. A value outside 0–3 leaves the
                                // combo with no valid selection, and no fallback to 0 happens.
                                this.comboBox_flatPrice.SelectedIndex = index;
                            }
                            else
                            {
                                this.comboBox_flatPrice.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            this.comboBox_flatPrice.SelectedIndex = 0;
                        }
                        if (setting_dict.TryGetValue("FLAT_TICK", out valueString))
                        {
                            int tick = 0;
                            bool result = Int32.TryParse(valueString, out tick);
                            if (result)
                            {
                                intUpDown_tick1.Value = tick;
                            }
                            else
                            {
                                this.intUpDown_tick1.Value = 1;
                            }
                        }
                        else
                        {
                            this.intUpDown_tick1.Value = 1;
                        }
                        if (setting_dict.TryGetValue("FLAT_TICK_ENABLE", out valueString))
                        {
                            if (valueString == "1")
                            {
                                checkbox_tick1.IsChecked = true;
                            }
                            else
                            {
                                checkbox_tick1.IsChecked = false;
                            }
                        }
                        else
                        {
                            checkbox_tick1.IsChecked = false;
                        }
                        if (setting_dict.TryGetValue("REVERSE_PRICE", out valueString))
                        {
                            int index = 0;
                            bool result = Int32.TryParse(valueString, out index);
                            if (result)
                            {
                                this.comboBox_reversePrice.SelectedIndex = index;
                            }
                            else
                            {
                                this.comboBox_reversePrice.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            this.comboBox_reversePrice.SelectedIndex = 0;
                        }
                        if (setting_dict.TryGetValue("REVERSE_TICK", out valueString))
                        {
                            int tick = 0;
                            bool result = Int32.TryParse(valueString, out tick);
                            if (result)
                            {
                                intUpDown_tick2.Value = tick;
                            }
                            else
                            {
                                this.intUpDown_tick2.Value = 1;
                            }
                        }
                        else
                        {
                            this.intUpDown_tick2.Value = 1;
                        }
                        if (setting_dict.TryGetValue("REVERSE_TICK_ENABLE", out valueString))
                        {
                            if (valueString == "1")
                            {
                                checkbox_tick2.IsChecked = true;
                            }
                            else
                            {
                                checkbox_tick2.IsChecked = false;
                            }
                        }
                        else
                        {
                            checkbox_tick2.IsChecked = false;
                        }
                    }

                    SetEvent();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
        }

        /// <summary>
        /// Same mapping as LoadDefaultSetting, but it reads the user's saved INI values and runs at
        /// once instead of being queued. Callers check dict_product_setting first and use
        /// LoadDefaultSetting when this product has no saved section.
        /// </summary>
        private void LoadSetting()
        {
            try
            {
                UnSetEvent();

                if (dict_product_setting.ContainsKey(select_product_type))
                {
                    Dictionary<string, string> setting_dict = dict_product_setting[select_product_type];

                    string valueString = "";
                    if (setting_dict.TryGetValue("PL_PRICE_TYPE", out valueString))
                    {
                        if (valueString == "0")
                        {
                            comboBox_plPriceType.SelectedIndex = 0;
                        }
                        else if (valueString == "1")
                        {
                            comboBox_plPriceType.SelectedIndex = 1;
                        }
                        else if (select_product_type == "OPTION")
                        {
                            comboBox_plPriceType.SelectedIndex = 1;
                        }
                        else
                        {
                            comboBox_plPriceType.SelectedIndex = 0;
                        }
                    }
                    else if (select_product_type == "OPTION")
                    {
                        comboBox_plPriceType.SelectedIndex = 1;
                    }
                    else
                    {
                        comboBox_plPriceType.SelectedIndex = 0;
                    }

                    if (MainContent.TCSystemName.StartsWith("Algo"))
                    {
                        if (setting_dict.TryGetValue("STRATEGY_PRICE", out valueString))
                        {
                            if (valueString == "0")
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 0;
                            }
                            else if (valueString == "1")
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 1;
                            }
                            else if (valueString == "2")
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 2;
                            }
                            else if (valueString == "3")
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 3;
                            }
                            else if (valueString == "4")
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 4;
                            }
                            else
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            comboBox_strategyOrderPrice.SelectedIndex = 0;
                        }
                    }

                    if (setting_dict.TryGetValue("PRICE", out valueString))
                    {
                        if (valueString == "0")
                        {
                            comboBox_price.SelectedIndex = 0;
                        }
                        else if (valueString == "1")
                        {
                            comboBox_price.SelectedIndex = 1;
                        }
                        else if (valueString == "2")
                        {
                            comboBox_price.SelectedIndex = 2;
                        }
                        else if (valueString == "3")
                        {
                            comboBox_price.SelectedIndex = 3;
                        }
                        else
                        {
                            comboBox_price.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        comboBox_price.SelectedIndex = 0;
                    }

                    if (setting_dict.TryGetValue("ORDER_QTY", out valueString))
                    {
                        int orderqty = 0;
                        bool result = Int32.TryParse(valueString, out orderqty);
                        if (result)
                        {
                            intUpDown_orderQty.Value = orderqty;
                        }
                        else
                        {
                            if (select_product_type == "FUTURE")
                            {
                                intUpDown_orderQty.Value = 1;
                            }
                            else if (select_product_type == "OPTION")
                            {
                                intUpDown_orderQty.Value = 1;
                            }
                            else if (select_product_type == "STOCK")
                            {
                                intUpDown_orderQty.Value = 100;
                            }
                            else if (select_product_type == "BOND")
                            {
                                intUpDown_orderQty.Value = 10;
                            }
                            else if (select_product_type == "TC.S.SSE.204")
                            {
                                intUpDown_orderQty.Value = 1000;
                            }
                            else if (select_product_type == "TC.S.SZSE.131")
                            {
                                intUpDown_orderQty.Value = 10;
                            }
                        }
                    }
                    else
                    {
                        if (select_product_type == "FUTURE")
                        {
                            intUpDown_orderQty.Value = 1;
                        }
                        else if (select_product_type == "OPTION")
                        {
                            intUpDown_orderQty.Value = 1;
                        }
                        else if (select_product_type == "STOCK")
                        {
                            intUpDown_orderQty.Value = 100;
                        }
                        else if (select_product_type == "BOND")
                        {
                            intUpDown_orderQty.Value = 10;
                        }
                        else if (select_product_type == "TC.S.SSE.204")
                        {
                            intUpDown_orderQty.Value = 1000;
                        }
                        else if (select_product_type == "TC.S.SZSE.131")
                        {
                            intUpDown_orderQty.Value = 10;
                        }
                    }


                    if (setting_dict.TryGetValue("CHANGE_QTY", out valueString))
                    {
                        int changeqty = 0;
                        bool result = Int32.TryParse(valueString, out changeqty);
                        if (result)
                        {
                            intUpDown_changeQty.Value = changeqty;
                        }
                        else
                        {
                            if (select_product_type == "FUTURE")
                            {
                                intUpDown_changeQty.Value = 1;
                            }
                            else if (select_product_type == "OPTION")
                            {
                                intUpDown_changeQty.Value = 1;
                            }
                            else if (select_product_type == "STOCK")
                            {
                                intUpDown_changeQty.Value = 100;
                            }
                            else if (select_product_type == "BOND")
                            {
                                intUpDown_changeQty.Value = 10;
                            }
                            else if (select_product_type == "TC.S.SSE.204")
                            {
                                intUpDown_changeQty.Value = 1000;
                            }
                            else if (select_product_type == "TC.S.SZSE.131")
                            {
                                intUpDown_changeQty.Value = 10;
                            }
                        }
                    }
                    else
                    {
                        if (select_product_type == "FUTURE")
                        {
                            intUpDown_changeQty.Value = 1;
                        }
                        else if (select_product_type == "OPTION")
                        {
                            intUpDown_changeQty.Value = 1;
                        }
                        else if (select_product_type == "STOCK")
                        {
                            intUpDown_changeQty.Value = 100;
                        }
                        else if (select_product_type == "BOND")
                        {
                            intUpDown_changeQty.Value = 10;
                        }
                        else if (select_product_type == "TC.S.SSE.204")
                        {
                            intUpDown_changeQty.Value = 1000;
                        }
                        else if (select_product_type == "TC.S.SZSE.131")
                        {
                            intUpDown_changeQty.Value = 10;
                        }
                    }
                    if (setting_dict.TryGetValue("FLAT_PRICE", out valueString))
                    {
                        int index = 0;
                        bool result = Int32.TryParse(valueString, out index);
                        if (result)
                        {
                            this.comboBox_flatPrice.SelectedIndex = index;
                        }
                        else
                        {
                            this.comboBox_flatPrice.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        this.comboBox_flatPrice.SelectedIndex = 0;
                    }
                    if (setting_dict.TryGetValue("FLAT_TICK", out valueString))
                    {
                        int tick = 0;
                        bool result = Int32.TryParse(valueString, out tick);
                        if (result)
                        {
                            intUpDown_tick1.Value = tick;
                        }
                        else
                        {
                            this.intUpDown_tick1.Value = 1;
                        }
                    }
                    else
                    {
                        this.intUpDown_tick1.Value = 1;
                    }
                    if (setting_dict.TryGetValue("FLAT_TICK_ENABLE", out valueString))
                    {
                        if (valueString == "1")
                        {
                            checkbox_tick1.IsChecked = true;
                        }
                        else
                        {
                            checkbox_tick1.IsChecked = false;
                        }
                    }
                    else
                    {
                        checkbox_tick1.IsChecked = false;
                    }
                    if (setting_dict.TryGetValue("REVERSE_PRICE", out valueString))
                    {
                        int index = 0;
                        bool result = Int32.TryParse(valueString, out index);
                        if (result)
                        {
                            this.comboBox_reversePrice.SelectedIndex = index;
                        }
                        else
                        {
                            this.comboBox_reversePrice.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        this.comboBox_reversePrice.SelectedIndex = 0;
                    }
                    if (setting_dict.TryGetValue("REVERSE_TICK", out valueString))
                    {
                        int tick = 0;
                        bool result = Int32.TryParse(valueString, out tick);
                        if (result)
                        {
                            intUpDown_tick2.Value = tick;
                        }
                        else
                        {
                            this.intUpDown_tick2.Value = 1;
                        }
                    }
                    else
                    {
                        this.intUpDown_tick2.Value = 1;
                    }
                    if (setting_dict.TryGetValue("REVERSE_TICK_ENABLE", out valueString))
                    {
                        if (valueString == "1")
                        {
                            checkbox_tick2.IsChecked = true;
                        }
                        else
                        {
                            checkbox_tick2.IsChecked = false;
                        }
                    }
                    else
                    {
                        checkbox_tick2.IsChecked = false;
                    }
                }

                SetEvent();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        bool firstReadDefaultINI = true;
        /// <summary>
        /// Loads TradePreference_default.ini into dict_product_setting_default. This happens only
        /// until one call gets past the file read. After that the defaults are cached for the life
        /// of the control, so edits to that file need a restart. Every PL_PRICE_TYPE found is also
        /// synced to the API, the same way ReadINI does it.
        /// </summary>
        private void ReadDefaultINI()
        {
            try
            {
                if (firstReadDefaultINI)
                {
                    string filepath = I4Framework.Prop.AppRootPath + @"TradePreference_default.ini";
                    if (System.IO.File.Exists(filepath))
                    {
                        string[] allSections = Common.ReadSections(filepath);
                        if (allSections != null)
                        {
                            for (int i = 0; i < allSections.Length; i++)
                            {
                                string section = allSections[i];
                                Dictionary<string, string> setting_dict = new Dictionary<string, string>();

                                string[] settings = Common.ReadKeyValuePairs(section, filepath);
                                if (settings != null)
                                {
                                    foreach (string setting in settings)
                                    {
                                        string[] setting_list = setting.Split('=');
                                        string key = setting_list[0];
                                        string value = setting_list[1];
                                        setting_dict[key] = value;
                                        if (key == "PL_PRICE_TYPE")
                                        {
                                            string alljsondatastr = MainContent.TradeAdvAPI.GetTradeCustom("ALL", section, "");
                                            JObject allJsonData = null;
                                            try
                                            {
                                                allJsonData = JObject.Parse(alljsondatastr);
                                            }
                                            catch (Exception) { }
                                            if (allJsonData == null)
                                            {
                                                allJsonData = new JObject();
                                            }
                                            if (allJsonData["MiddlePrice"] != null && allJsonData["MiddlePrice"].ToString() == value)
                                            {
                                                //值沒變時不用寫入
                                            }
                                            else
                                            {
                                                allJsonData["MiddlePrice"] = value;
                                                string new_alljsondatastr = allJsonData.ToString(Formatting.None);
                                                MainContent.TradeAdvAPI.SetTradeCustom("ALL", section, new_alljsondatastr);
                                                Func.SystemLogger(I4Framework.Define.LogStatus.SUCCESS, System.Windows.Application.Current, new string[] { "[ReadINI] SetTradeCustom ALL " + section + " MiddlePrice=" + value });
                                            }
                                        }
                                    }
                                    dict_product_setting_default[section] = setting_dict;
                                }
                            }

                            //不存在的項目需移除
                            if (!dict_product_setting_default.ContainsKey("FUTURE"))
                            {
                                listBox_productType.Items.Remove(listBoxItem_future);
                            }
                            if (!dict_product_setting_default.ContainsKey("OPTION"))
                            {
                                listBox_productType.Items.Remove(listBoxItem_option);
                            }
                            if (!dict_product_setting_default.ContainsKey("STOCK"))
                            {
                                listBox_productType.Items.Remove(listBoxItem_stock);
                            }
                            if (!dict_product_setting_default.ContainsKey("BOND"))
                            {
                                listBox_productType.Items.Remove(listBoxItem_bond);
                            }
                            if (!dict_product_setting_default.ContainsKey("TC.S.SSE.204"))
                            {
                                listBox_productType.Items.Remove(listBoxItem_sse204);
                            }
                            if (!dict_product_setting_default.ContainsKey("TC.S.SZSE.131"))
                            {
                                listBox_productType.Items.Remove(listBoxItem_szse131);
                            }
                        }
                        else
                        {
                            // With a null section list, firstReadDefaultINI stays true and the
                            // whole read is tried again on the next call. When the file does not
                            // exist, the flag is still cleared and no list items are removed.
                            return;
                        }
                    }
                }
                // This flag is cleared even when the file was missing. A default file added later
                // is therefore never read by this instance.
                firstReadDefaultINI = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        bool firstReadINI = true;
        /// <summary>
        /// Reads TradePreference.ini into dict_product_setting, one entry per section, keyed by the
        /// same strings as the list item Tags. A section already present is replaced by the file's
        /// copy, and a section that has vanished from the file stays in the dictionary. Only on the
        /// first pass does each PL_PRICE_TYPE get pushed to the trading API. Later passes run after
        /// every ConfirmChange, and that method has already synced the one value it changed.
        /// </summary>
        private void ReadINI()
        {
            try
            {
                string filepath = I4Framework.Prop.AppRootPath + @"TradePreference.ini";
                if (System.IO.File.Exists(filepath))
                {
                    string[] allSections = Common.ReadSections(filepath);
                    if (allSections != null)
                    {
                        for (int i = 0; i < allSections.Length; i++)
                        {
                            string section = allSections[i];
                            Dictionary<string, string> setting_dict = new Dictionary<string, string>();

                            string[] settings = Common.ReadKeyValuePairs(section, filepath);
                            if (settings != null)
                            {
                                foreach (string setting in settings)
                                {
                                    // Each entry is expected as "key=value". An entry with no '='
                                    // makes setting_list[1] throw, and the outer catch then skips
                                    // every remaining section. Only the text before the second '='
                                    // is kept as the value.
                                    string[] setting_list = setting.Split('=');
                                    string key = setting_list[0];
                                    string value = setting_list[1];
                                    setting_dict[key] = value;
                                    // The PL_PRICE_TYPE value is stored on the API as the
                                    // "MiddlePrice" field of the product's "ALL" custom JSON. A
                                    // GetTradeCustom reply that is empty or not valid JSON becomes
                                    // an empty object, so the value is still written.
                                    if (firstReadINI && key == "PL_PRICE_TYPE")
                                    {
                                        string alljsondatastr = MainContent.TradeAdvAPI.GetTradeCustom("ALL", section, "");
                                        JObject allJsonData = null;
                                        try
                                        {
                                            allJsonData = JObject.Parse(alljsondatastr);
                                        }
                                        catch (Exception) { }
                                        if (allJsonData == null)
                                        {
                                            allJsonData = new JObject();
                                        }
                                        // The call is skipped when the API already holds the same
                                        // string. For example, an INI "1" against a stored
                                        // "MiddlePrice":"1" causes no SetTradeCustom call. This
                                        // comparison keeps a repeated load from re-sending every
                                        // section.
                                        if (allJsonData["MiddlePrice"] != null && allJsonData["MiddlePrice"].ToString() == value)
                                        {
                                            //值沒變時不用寫入
                                        }
                                        else
                                        {
                                            allJsonData["MiddlePrice"] = value;
                                            string new_alljsondatastr = allJsonData.ToString(Formatting.None);
                                            MainContent.TradeAdvAPI.SetTradeCustom("ALL", section, new_alljsondatastr);
                                            Func.SystemLogger(I4Framework.Define.LogStatus.SUCCESS, System.Windows.Application.Current, new string[] { "[ReadINI] SetTradeCustom ALL " + section + " MiddlePrice=" + value });
                                        }
                                    }
                                }
                                dict_product_setting[section] = setting_dict;
                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                // This is reached only when the file is missing or every section was read. If
                // ReadSections returns null, the early return leaves firstReadINI true, so the
                // next call will sync with the API again.
                firstReadINI = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            
        }

        #region event
        /// <summary>
        /// Sets the quantity step for the chosen product before loading values. IntegerUpDown
        /// coerces Value to Minimum, so doing this the other way round could raise a loaded
        /// quantity. Handlers are off during this, so any coercion is not saved.
        /// </summary>
        private void listBox_productType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (listBox_productType.SelectedItem != null)
                {
                    ListBoxItem item = listBox_productType.SelectedItem as ListBoxItem;
                    select_product_type = item.Tag.ToString();
                    UnSetEvent();
                    switch (select_product_type)
                    {
                        case "FUTURE":
                            intUpDown_orderQty.Minimum = 1;
                            intUpDown_orderQty.Increment = 1;
                            intUpDown_changeQty.Minimum = 1;
                            intUpDown_changeQty.Increment = 1;
                            break;
                        case "OPTION":
                            intUpDown_orderQty.Minimum = 1;
                            intUpDown_orderQty.Increment = 1;
                            intUpDown_changeQty.Minimum = 1;
                            intUpDown_changeQty.Increment = 1;
                            break;
                        case "STOCK":
                            intUpDown_orderQty.Minimum = 100;
                            intUpDown_orderQty.Increment = 100;
                            intUpDown_changeQty.Minimum = 100;
                            intUpDown_changeQty.Increment = 100;
                            break;
                        case "BOND":
                            intUpDown_orderQty.Minimum = 10;
                            intUpDown_orderQty.Increment = 10;
                            intUpDown_changeQty.Minimum = 10;
                            intUpDown_changeQty.Increment = 10;
                            break;
                        case "TC.S.SSE.204":
                            intUpDown_orderQty.Minimum = 1000;
                            intUpDown_orderQty.Increment = 1000;
                            intUpDown_changeQty.Minimum = 1000;
                            intUpDown_changeQty.Increment = 1000;
                            break;
                        case "TC.S.SZSE.131":
                            intUpDown_orderQty.Minimum = 10;
                            intUpDown_orderQty.Increment = 10;
                            intUpDown_changeQty.Minimum = 10;
                            intUpDown_changeQty.Increment = 10;
                            break;
                    }
                    // Covers Tags that only begin with these codes, which the exact-match switch
                    // above misses.
                    if (select_product_type.StartsWith("TC.S.SSE.204"))
                    {
                        intUpDown_orderQty.Minimum = 1000;
                        intUpDown_orderQty.Increment = 1000;
                        intUpDown_changeQty.Minimum = 1000;
                        intUpDown_changeQty.Increment = 1000;
                    }
                    else if (select_product_type.StartsWith("TC.S.SZSE.131"))
                    {
                        intUpDown_orderQty.Minimum = 10;
                        intUpDown_orderQty.Increment = 10;
                        intUpDown_changeQty.Minimum = 10;
                        intUpDown_changeQty.Increment = 10;
                    }

                    // Strategy order price is hidden for BOND and both repo codes on every system.
                    // For other products it is shown only on Algo systems that are not AlgoMaster
                    // or AlgoM2, the same test the constructor uses.
                    if(select_product_type == "BOND" || select_product_type.StartsWith("TC.S.SSE.204") || select_product_type.StartsWith("TC.S.SZSE.131"))
                    {
                        text_strategyOrderPrice.Visibility = Visibility.Hidden;
                        comboBox_strategyOrderPrice.Visibility = Visibility.Hidden;
                    }
                    else if (MainContent.TCSystemName.StartsWith("Algo") && !MainContent.TCSystemName.ToLower().Contains("algomaster") && !MainContent.TCSystemName.ToLower().Contains("algom2"))
                    {
                        text_strategyOrderPrice.Visibility = Visibility.Visible;
                        comboBox_strategyOrderPrice.Visibility = Visibility.Visible;
                    }
                    // Events are restored before loading. LoadSetting and LoadDefaultSetting
                    // detach them again themselves, so their assignments are not saved back.
                    SetEvent();

                    if (dict_product_setting.ContainsKey(select_product_type))
                    {
                        LoadSetting();
                    }
                    else
                    {
                        LoadDefaultSetting();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }

        /// <summary>
        /// Every handler below saves the whole panel, not just the field that changed.
        /// </summary>
        private void comboBox_plPriceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SaveSetting();
        }
        private void comboBox_strategyOrderPrice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SaveSetting();
        }
        private void comboBox_price_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SaveSetting();
        }
        private void intUpDown_strategyOrder_orderQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SaveSetting();
        }
        private void intUpDown_strategyOrder_changeQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SaveSetting();
        }
        private void intUpDown_orderQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SaveSetting();
        }
        private void intUpDown_changeQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SaveSetting();
        }
        private void intUpDown_fastOrderBox_orderQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SaveSetting();
        }
        private void intUpDown_fastOrderBox_changeQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SaveSetting();
        }
        private void Checkbox_tick2_Click(object sender, RoutedEventArgs e)
        {
            SaveSetting();
        }

        private void Checkbox_tick1_Click(object sender, RoutedEventArgs e)
        {
            SaveSetting();
        }

        private void IntUpDown_tick2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SaveSetting();
        }

        private void IntUpDown_tick1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SaveSetting();
        }

        private void ComboBox_reversePrice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SaveSetting();
        }

        private void ComboBox_flatPrice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SaveSetting();
        }
        #endregion
    }
}
