/*
 * Edits four order-splitting setting groups, each kept per account and per symbol: type 1 sliced,
 * 2 iceberg, 3 time-sliced and 4 auto-sliced. Each group lives in its own INI file under
 * Prop.AppRootPath, beside a matching *_default.ini. ReadINI and ReadDefaultINI parse these files
 * into eight nested dictionaries of comma-separated KEY:VALUE strings. LoadDefaultSetting and then
 * LoadSetting push those strings into the controls while the change handlers are detached. Control
 * handlers funnel into ConfirmChange, which writes one group, publishes sliced_setting_change,
 * re-reads every file and, when auto slicing is enabled, sends the JSON from
 * ConvertUserSettingToJson to TradeAdvAPI.SetTradeCustom.
 */
using APPManager.SystemManager;
using I4Framework;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;

namespace APPManager
{
    /// <summary>
    /// SlicedSetting.xaml 的互動邏輯
    /// </summary>
    public partial class SlicedSetting : UserControl
    {
        /// <summary>
        /// Public static reference that the constructor overwrites on every construction, so it
        /// points at the most recently created instance rather than at any particular window.
        /// </summary>
        public static SlicedSetting self = null;
        /// <summary>
        /// Tag of the selected product row. It is either a product-class key (ALL, FUTURE, OPTION,
        /// STOCK, BOND, TC.S.SSE.204, TC.S.SZSE.131) or a concrete symbol. It is used as the INI
        /// key when saving. While it is empty, ConfirmChange writes nothing.
        /// </summary>
        String select_symbol = "";
        /// <summary>
        /// Tag of the selected account item, used as the INI section name. The value "ALL" holds
        /// account-wide entries and "+" is the pseudo-item that opens the account picker. While it
        /// is empty, ConfirmChange writes nothing.
        /// </summary>
        String select_broker_acc = "";
        /// <summary>
        /// Product class derived from select_symbol in listBox_product_SelectionChanged. The
        /// quantity-type handlers read it to choose the step and minimum. For tags that do not
        /// start with TC.F., TC.O. or TC.S. it stays equal to the tag itself, so the class rows map
        /// straight through, for example "FUTURE" stays "FUTURE".
        /// </summary>
        string productType = "";

        /// <summary>
        /// User sliced settings from SlicedSetting.ini. The outer key is the INI section (an
        /// account or "ALL"), the inner key is a symbol or class, and the value is a string such as
        /// "ENABLE:1,TYPE:0,QTY:100". The dictionaries for types 2 to 4 below use the same shape.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> dict_acc_setting1 = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Iceberg settings from IcebergSetting.ini, with the TYPE, QTY and RATIO keys after
        /// ENABLE.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> dict_acc_setting2 = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Time-sliced settings from TimeSlicedSetting.ini, with the INTERVAL_TYPE, INTERVAL,
        /// QTY_TYPE, QTY, VARIANCE and LEFTOVERACTION keys. It stays empty when the
        /// EnableTimeSlicedSetting flag is not "1", because ReadINI(3) returns early in that case.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> dict_acc_setting3 = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Auto-sliced settings from AutoSlicedSetting.ini, with the ENABLE, TYPE and QTY keys.
        /// Here ENABLE can be 0, because ConfirmChange takes it from the on/off radio buttons
        /// instead of fixing it at 1.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> dict_acc_setting4 = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Fallback values from the four *_default.ini files, in the same shape as the user
        /// dictionaries. LoadDefaultSetting reads only their "ALL" section, keyed by product class.
        /// ConvertUserSettingToJson looks them up by the exact account and symbol before it
        /// overlays the user values.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> dict_acc_setting_default1 = new Dictionary<string, Dictionary<string, string>>();
        Dictionary<string, Dictionary<string, string>> dict_acc_setting_default2 = new Dictionary<string, Dictionary<string, string>>();
        Dictionary<string, Dictionary<string, string>> dict_acc_setting_default3 = new Dictionary<string, Dictionary<string, string>>();
        Dictionary<string, Dictionary<string, string>> dict_acc_setting_default4 = new Dictionary<string, Dictionary<string, string>>();
        
        /// <summary>
        /// Guards SlicedSetting_Loaded. WPF raises Loaded again whenever the control is re-attached
        /// to a visual tree, and only the first time should rebuild the account list through
        /// Reload.
        /// </summary>
        bool fistLoaded = true;
        /// <summary>
        /// Attaches the handlers, subscribes to the APPM_AddSlicedProduct message group and loads
        /// both the default and the user INI dictionaries. It then rewrites the ENABLE flags of
        /// three files and applies the theme, version and feature-flag visibility rules to the
        /// panels and product rows.
        /// </summary>
        public SlicedSetting(int type) //type=1:Market , 3:Limit
        {
            // Named XAML controls are null until InitializeComponent runs, so it must come before
            // any of the handler hookups below.
            InitializeComponent();
            self = this;
            
            // Reload is deferred to Loaded so that the account combo is populated only once the
            // control is live, not inside the constructor.
            this.Loaded += SlicedSetting_Loaded;

            btn_delete.Click += btn_delete_Click;
            listBox_product.SelectionChanged += listBox_product_SelectionChanged;
            comboBox_account.SelectionChanged += comboBox_account_SelectionChanged;

            // These are the control handlers that LoadDefaultSetting and LoadSetting detach and
            // re-attach around programmatic value changes. A handler added here must also be added
            // to both of those lists, or loading values would trigger ConfirmChange and write them
            // back to disk.
            intUpDown_qty1.ValueChanged += IntUpDown_qty1_ValueChanged;
            combobox_type1.SelectionChanged += Combobox_type1_SelectionChanged;
            
            intUpDown_qty2.ValueChanged += IntUpDown_qty2_ValueChanged;
            combobox_type2.SelectionChanged += Combobox_type2_SelectionChanged;
            intUpDown_ratio.ValueChanged += IntUpDown_ratio_ValueChanged;

            intUpDown_timeSliced_interval.ValueChanged += IntUpDown_timeSliced_interval_ValueChanged;
            combobox_timeSliced_interval.SelectionChanged += Combobox_timeSliced_interval_SelectionChanged;

            intUpDown_timeSliced_qty.ValueChanged += IntUpDown_timeSliced_qty_ValueChanged;
            combobox_timeSliced_qtyType.SelectionChanged += Combobox_timeSliced_qtyType_SelectionChanged;

            intUpDown_timeSliced_variance.ValueChanged += IntUpDown_timeSliced_variance_ValueChanged;
            combobox_timeSliced_leftOverAction.SelectionChanged += Combobox_timeSliced_leftOverAction_SelectionChanged;

            // Click is used rather than Checked, so only user clicks save type 4; the IsChecked
            // assignments made while loading do not raise Click.
            radioBtn_autoSliced_on.Click += RadioBtn_autoSliced_on_Click;
            radioBtn_autoSliced_off.Click += RadioBtn_autoSliced_off_Click;

            intUpDown_autoSliced_qty.ValueChanged += IntUpDown_autoSliced_qty_ValueChanged;
            combobox_autoSliced_type.SelectionChanged += Combobox_autoSliced_type_SelectionChanged;

            // Subscribes this instance to the framework message group. Incoming messages reach
            // OnFrameworkMessageEx, and the finalizer unsubscribes.
            Func.RegisterMessage(this, "APPM_AddSlicedProduct");
            
            Common.ReadProductKeyName();
            // Types 3 and 4 are skipped inside both readers when their admin flag is not "1".
            // ReadDefaultINI(1) also prunes product-class rows that have no default entry in the
            // ALL section.
            ReadDefaultINI(1);
            ReadDefaultINI(2);
            ReadDefaultINI(3);
            ReadDefaultINI(4);
            ReadINI(1);
            ReadINI(2);
            ReadINI(3);
            ReadINI(4);

            // For the sliced, iceberg and time-sliced files, every loaded entry is written back
            // with ENABLE:0 replaced by ENABLE:1, so those three groups start every session
            // enabled. For example, "ENABLE:0,TYPE:1,QTY:5" becomes "ENABLE:1,TYPE:1,QTY:5" under
            // the same section and key. AutoSlicedSetting.ini is left alone, so its on/off choice
            // survives.
            string filePath = Prop.AppRootPath + "SlicedSetting.ini";
            if (System.IO.File.Exists(filePath))
            {
                // Only the entries that ReadINI loaded just above are rewritten, and the keys are
                // copied with ToList before the loop starts.
                foreach (var acc in dict_acc_setting1.Keys.ToList())
                {
                    var product_setting = dict_acc_setting1[acc];
                    foreach (var symbol in product_setting.Keys.ToList())
                    {
                        string value = product_setting[symbol];
                        value = value.Replace("ENABLE:0", "ENABLE:1"); //啟動
                        Common.WriteString(acc, symbol, value, filePath);
                    }
                }
            }
            filePath = Prop.AppRootPath + "IcebergSetting.ini";
            if (System.IO.File.Exists(filePath))
            {
                foreach (var acc in dict_acc_setting2.Keys.ToList())
                {
                    var product_setting = dict_acc_setting2[acc];
                    foreach (var symbol in product_setting.Keys.ToList())
                    {
                        string value = product_setting[symbol];
                        value = value.Replace("ENABLE:0", "ENABLE:1"); //啟動
                        Common.WriteString(acc, symbol, value, filePath);
                    }
                }
            }
            filePath = Prop.AppRootPath + "TimeSlicedSetting.ini";
            if (System.IO.File.Exists(filePath))
            {
                foreach (var acc in dict_acc_setting3.Keys.ToList())
                {
                    var product_setting = dict_acc_setting3[acc];
                    foreach (var symbol in product_setting.Keys.ToList())
                    {
                        string value = product_setting[symbol];
                        value = value.Replace("ENABLE:0", "ENABLE:1"); //啟動
                        Common.WriteString(acc, symbol, value, filePath);
                    }
                }
            }

            // Layout tweaks for the MainWindowPostfix "4" layout when the theme is not Dark. Any
            // exception here is swallowed so that construction continues with the default look.
            try
            {
                if ((MainContent.MainWindowPostfix == "4") && (MainContent.AppExtendedResources != "Dark"))
                {
                    border_right.Background = System.Windows.Media.Brushes.White;
                    border_right.BorderBrush = new System.Windows.Media.BrushConverter().ConvertFromString("#888888") as System.Windows.Media.SolidColorBrush;
                    border_right.CornerRadius = new CornerRadius(3);
                    btn_add.Style = Func.GetResource("BlueButtonSquare") as Style;
                    btn_remove.Style = Func.GetResource("RedButtonSquare") as Style;
                }
            }
            catch (Exception) { }

            // For these system-name and version conditions, the stock, bond and two exchange-bond
            // class rows are taken out of the product list. This leaves only the classes that
            // remain in the XAML and that ReadDefaultINI(1) did not prune.
            if (MainContent.TCSystemName.StartsWith("JALRELOR") || (Common.version_type == Common.VersionType.TW) || (Common.version_type == Common.VersionType.JALRELOR))
            {
                listBox_product.Items.Remove(listBoxItem_stock);
                listBox_product.Items.Remove(listBoxItem_bond);
                listBox_product.Items.Remove(listBoxItem_sse204);
                listBox_product.Items.Remove(listBoxItem_szse131);
            }

            //20220106 修改:如果admin沒有打開功能，就要在ui中關閉設定區
            if(Func.GetAppGlobalPermanentData("EnableTimeSlicedSetting", "1", false) != "1")
            {
                // With time slicing disabled by the admin flag (which defaults to "1"), the
                // time-sliced panel is hidden. The auto-sliced type option whose text equals
                // resource SlicedSettingWindow.k06.2 is also hidden. The item is matched by its
                // displayed text, so the XAML item and that resource must keep the same text.
                grid_timeSliced.Visibility = Visibility.Collapsed;
                foreach (var item in combobox_autoSliced_type.Items)
                {
                    ComboBoxItem cboItem = item as ComboBoxItem;
                    if ((cboItem != null) && (cboItem.Content.ToString() == Func.GetResource("SlicedSettingWindow.k06.2").ToString()))
                    {
                        cboItem.Visibility = Visibility.Collapsed;
                        break;
                    }
                }               
            }

            if (Func.GetAppGlobalPermanentData("EnableAutoSlicedSetting", "1", false) != "1")
            {
                // Hides the auto-sliced panel when the admin flag is not "1". ConfirmChange,
                // ReadINI and ReadDefaultINI skip type 4 in the same case.
                grid_autoSliced.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs Reload on the first Loaded event only. Any exception is logged rather than allowed
        /// to reach the dispatcher.
        /// </summary>
        private void SlicedSetting_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is cleared before Reload, so an exception inside Reload still prevents
                // a retry on a later Loaded.
                if (fistLoaded)
                {
                    fistLoaded = false;
                    Reload();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Sets the sliced quantity step and minimum for the selected quantity type, then saves
        /// type 1. Index 0 means whole lots: 100 for STOCK and 10 for BOND. Other indexes allow
        /// single units. The exchange-prefix checks come last, so they override the class branch.
        /// FUTURE and OPTION match no branch and keep the step of 1 set on product selection.
        /// </summary>
        private void Combobox_type1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (productType == "STOCK")
                {
                    if (combobox_type1.SelectedIndex == 0) //整股
                    {
                        intUpDown_qty1.Increment = 100;
                        intUpDown_qty1.Minimum = 100;
                    }
                    else //零股
                    {
                        intUpDown_qty1.Increment = 1;
                        intUpDown_qty1.Minimum = 1;
                    }
                }
                else if (productType == "BOND")
                {
                    if (combobox_type1.SelectedIndex == 0) //整股
                    {
                        intUpDown_qty1.Increment = 10;
                        intUpDown_qty1.Minimum = 10;
                    }
                    else //零股
                    {
                        intUpDown_qty1.Increment = 1;
                        intUpDown_qty1.Minimum = 1;
                    }
                }
                // Exchange bonds get their own lot sizes: 1000 for TC.S.SSE.204 and 10 for
                // TC.S.SZSE.131 at index 0. productType is the prefix string itself for these
                // symbols, so the STOCK and BOND branches above never apply to them.
                if (select_symbol.StartsWith("TC.S.SSE.204"))
                {
                    //20220301 bond1604 先只開放張為單位
                    if (combobox_type1.SelectedIndex == 0) //整張
                    {
                        intUpDown_qty1.Increment = 1000;
                        intUpDown_qty1.Minimum = 1000;
                    }
                    else //剩餘
                    {
                        intUpDown_qty1.Increment = 1;
                        intUpDown_qty1.Minimum = 1;
                    }
                }
                else if (select_symbol.StartsWith("TC.S.SZSE.131"))
                {
                    //20220301 bond1604 先只開放張為單位
                    if (combobox_type1.SelectedIndex == 0) //整張
                    {
                        intUpDown_qty1.Increment = 10;
                        intUpDown_qty1.Minimum = 10;
                    }
                    else
                    {
                        intUpDown_qty1.Increment = 1;
                        intUpDown_qty1.Minimum = 1;
                    }
                }
                // Raises a value that sits below the new minimum. For example, a stock at odd lots
                // with value 30 switched to whole lots gets minimum 100 and value 100. The
                // assignment raises ValueChanged, which also runs ConfirmChange(1) before the
                // explicit call below.
                if (intUpDown_qty1.Value < intUpDown_qty1.Minimum && intUpDown_qty1.Value.HasValue && intUpDown_qty1.Minimum.HasValue)
                {
                    intUpDown_qty1.Value = intUpDown_qty1.Minimum;
                }
                // Persists the new type index and the possibly clamped quantity under the current
                // account and symbol.
                ConfirmChange(1);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Iceberg counterpart of Combobox_type1_SelectionChanged. It uses the same class and
        /// prefix rules on the iceberg quantity control, then saves type 2 together with the
        /// current ratio.
        /// </summary>
        private void Combobox_type2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (productType == "STOCK")
                {
                    if (combobox_type2.SelectedIndex == 0) //整股
                    {
                        intUpDown_qty2.Increment = 100;
                        intUpDown_qty2.Minimum = 100;
                    }
                    else //零股
                    {
                        intUpDown_qty2.Increment = 1;
                        intUpDown_qty2.Minimum = 1;
                    }
                }
                else if (productType == "BOND")
                {
                    if (combobox_type2.SelectedIndex == 0) //整股
                    {
                        intUpDown_qty2.Increment = 10;
                        intUpDown_qty2.Minimum = 10;
                    }
                    else //零股
                    {
                        intUpDown_qty2.Increment = 1;
                        intUpDown_qty2.Minimum = 1;
                    }
                }
                if (select_symbol.StartsWith("TC.S.SSE.204"))
                {
                    //20220301 bond1604 先只開放張為單位
                    if (combobox_type2.SelectedIndex == 0) //整張
                    {
                        intUpDown_qty2.Increment = 1000;
                        intUpDown_qty2.Minimum = 1000;
                    }
                    else //剩餘
                    {
                        intUpDown_qty2.Increment = 1;
                        intUpDown_qty2.Minimum = 1;
                    }
                }
                else if (select_symbol.StartsWith("TC.S.SZSE.131"))
                {
                    //20220301 bond1604 先只開放張為單位
                    if (combobox_type2.SelectedIndex == 0) //整張
                    {
                        intUpDown_qty2.Increment = 10;
                        intUpDown_qty2.Minimum = 10;
                    }
                    else
                    {
                        intUpDown_qty2.Increment = 1;
                        intUpDown_qty2.Minimum = 1;
                    }
                }
                // Clamps as for type 1; the assignment raises IntUpDown_qty2_ValueChanged, which
                // saves type 2 as well.
                if (intUpDown_qty2.Value < intUpDown_qty2.Minimum && intUpDown_qty2.Value.HasValue && intUpDown_qty2.Minimum.HasValue)
                {
                    intUpDown_qty2.Value = intUpDown_qty2.Minimum;
                }
                ConfirmChange(2);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Both radio buttons save type 4. ConfirmChange reads radioBtn_autoSliced_on.IsChecked to
        /// write ENABLE:1 or ENABLE:0. ConfirmChange ignores the call when auto slicing is
        /// disabled.
        /// </summary>
        private void RadioBtn_autoSliced_off_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange(4);
        }
        private void RadioBtn_autoSliced_on_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange(4);
        }
        /// <summary>
        /// A new auto-sliced type index is stored raw. ConvertUserSettingToJson later maps indexes
        /// 0, 1 and 2 to the SlicedType values 4, 1 and 2.
        /// </summary>
        private void Combobox_autoSliced_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ConfirmChange(4);
        }
        private void IntUpDown_autoSliced_qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange(4);
        }

        /// <summary>
        /// Time-sliced handlers all save type 3. ConfirmChange drops them when the
        /// EnableTimeSlicedSetting flag is not "1".
        /// </summary>
        private void Combobox_timeSliced_leftOverAction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ConfirmChange(3);
        }

        private void IntUpDown_timeSliced_variance_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange(3);
        }

        /// <summary>
        /// Applies the same lot rules as the type 1 handler, but to the time-sliced quantity
        /// control, then saves type 3.
        /// </summary>
        private void Combobox_timeSliced_qtyType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (productType == "STOCK")
                {
                    if (combobox_timeSliced_qtyType.SelectedIndex == 0) //整股
                    {
                        intUpDown_timeSliced_qty.Increment = 100;
                        intUpDown_timeSliced_qty.Minimum = 100;
                    }
                    else //零股
                    {
                        intUpDown_timeSliced_qty.Increment = 1;
                        intUpDown_timeSliced_qty.Minimum = 1;
                    }
                }
                else if (productType == "BOND")
                {
                    if (combobox_timeSliced_qtyType.SelectedIndex == 0) //整股
                    {
                        intUpDown_timeSliced_qty.Increment = 10;
                        intUpDown_timeSliced_qty.Minimum = 10;
                    }
                    else //零股
                    {
                        intUpDown_timeSliced_qty.Increment = 1;
                        intUpDown_timeSliced_qty.Minimum = 1;
                    }
                }
                if (select_symbol.StartsWith("TC.S.SSE.204"))
                {
                    //20220301 bond1604 先只開放張為單位
                    if (combobox_timeSliced_qtyType.SelectedIndex == 0) //整張
                    {
                        intUpDown_timeSliced_qty.Increment = 1000;
                        intUpDown_timeSliced_qty.Minimum = 1000;
                    }
                    else //剩餘
                    {
                        intUpDown_timeSliced_qty.Increment = 1;
                        intUpDown_timeSliced_qty.Minimum = 1;
                    }
                }
                else if (select_symbol.StartsWith("TC.S.SZSE.131"))
                {
                    //20220301 bond1604 先只開放張為單位
                    if (combobox_timeSliced_qtyType.SelectedIndex == 0) //整張
                    {
                        intUpDown_timeSliced_qty.Increment = 10;
                        intUpDown_timeSliced_qty.Minimum = 10;
                    }
                    else
                    {
                        intUpDown_timeSliced_qty.Increment = 1;
                        intUpDown_timeSliced_qty.Minimum = 1;
                    }
                }
                // Keeps the time-sliced quantity at or above the minimum just chosen; the
                // assignment saves type 3 through its own ValueChanged handler as well.
                if (intUpDown_timeSliced_qty.Value < intUpDown_timeSliced_qty.Minimum && intUpDown_timeSliced_qty.Value.HasValue && intUpDown_timeSliced_qty.Minimum.HasValue)
                {
                    intUpDown_timeSliced_qty.Value = intUpDown_timeSliced_qty.Minimum;
                }
                ConfirmChange(3);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void IntUpDown_timeSliced_qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange(3);
        }

        private void Combobox_timeSliced_interval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ConfirmChange(3);
        }

        private void IntUpDown_timeSliced_interval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange(3);
        }

        /// <summary>
        /// The ratio is saved with the rest of the iceberg group; the ToolTipOpening handlers
        /// derive the displayed quantity range from it.
        /// </summary>
        private void IntUpDown_ratio_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange(2);
        }

        private void IntUpDown_qty1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange(1);
        }

        private void IntUpDown_qty2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ConfirmChange(2);
        }

        /// <summary>
        /// Writes the current type 1 controls for the selected account and symbol. ConfirmChange
        /// writes ENABLE:1 for this type whatever the source of the call.
        /// </summary>
        private void CheckBox_enable1_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange(1);
        }

        private void CheckBox_enable2_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange(2);
        }

        /// <summary>
        /// Switches the edited product. It derives the product class, relabels the whole-lot combo
        /// item and loads the class defaults followed by the account's own entry. It then publishes
        /// a change and sets each quantity control's step and minimum from the loaded type indexes.
        /// </summary>
        private void listBox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection occurs when the list is cleared to -1 during an account switch;
                // the current values are then left as they are.
                if (listBox_product.SelectedItem == null)
                {
                    return;
                }
                else
                {
                    ListBoxItem item = (listBox_product.SelectedItem as ListBoxItem);
                    if (item!=null && item.Tag != null)
                    {
                        select_symbol = item.Tag.ToString();

                        // Starts from the raw tag, so class rows such as "ALL" or "STOCK" keep
                        // their own name as the class, and the TC. prefixes then refine concrete
                        // symbols.
                        productType = select_symbol;
                        if (select_symbol.StartsWith("TC.F."))
                        {
                            productType = "FUTURE";
                        }
                        else if (select_symbol.StartsWith("TC.O."))
                        {
                            productType = "OPTION";
                        }
                        else if (select_symbol.StartsWith("TC.S."))
                        {                            
                            // A non-empty result from Util.GetBondsType marks a bond. The two
                            // exchange prefixes then get their own class names so that the
                            // defaults stored under those keys apply.
                            string bondsType = Util.GetBondsType(select_symbol);
                            if (bondsType != "") //判別是否為"國內債券
                            {
                                productType = "BOND";
                                //20220301 利率債
                                if(select_symbol.StartsWith("TC.S.SSE.204"))
                                {
                                    productType = "TC.S.SSE.204";
                                }
                                else if (select_symbol.StartsWith("TC.S.SZSE.131"))
                                {
                                    productType = "TC.S.SZSE.131";
                                }
                            }
                            else
                            {
                                productType = "STOCK";
                            }
                        }
                        // Only item 0 of the two type combos is relabelled for futures/options,
                        // stock and bond. The exchange-bond classes and ALL fall through and keep
                        // the current label. The time-sliced quantity-type combo is not relabelled
                        // here.
                        if (productType == "FUTURE" || productType == "OPTION")
                        {
                            (combobox_type1.Items[0] as ComboBoxItem).Content = Func.GetResource("SlicedSettingWindow.k07").ToString(); //口
                            (combobox_type2.Items[0] as ComboBoxItem).Content = Func.GetResource("SlicedSettingWindow.k07").ToString(); //口
                        }
                        else if (productType == "STOCK")
                        {
                            (combobox_type1.Items[0] as ComboBoxItem).Content = Func.GetResource("SlicedSettingWindow.k08").ToString(); //股
                            (combobox_type2.Items[0] as ComboBoxItem).Content = Func.GetResource("SlicedSettingWindow.k08").ToString(); //股
                        }
                        else if (productType == "BOND")
                        {
                            (combobox_type1.Items[0] as ComboBoxItem).Content = Func.GetResource("SlicedSettingWindow.k09").ToString(); //張
                            (combobox_type2.Items[0] as ComboBoxItem).Content = Func.GetResource("SlicedSettingWindow.k09").ToString(); //張
                        }
                        // Defaults from the ALL section for this class are applied first. The user
                        // entry for account and symbol then overwrites only the keys it contains.
                        // For example, a default of "TYPE:0,QTY:100" with a user entry of
                        // "ENABLE:1,QTY:300" shows type 0 and quantity 300. Both calls detach the
                        // handlers, so loading saves nothing.
                        LoadDefaultSetting(productType);
                        LoadSetting();
                        object o = null;
                        // Announces the new selection on the sliced_setting_change topic with no
                        // payload, the same topic that ConfirmChange and the delete and remove
                        // buttons publish on.
                        MainContent.memberAPI.TopicPublish("sliced_setting_change", 0, null, ref o);

                        // Steps and minimums are set after loading, because the loaders change
                        // SelectedIndex with the type handlers detached, so those handlers never
                        // ran for the loaded indexes. Setting Minimum here does not clamp the
                        // loaded value the way the type handlers do.
                        if (productType == "FUTURE" || productType == "OPTION")
                        {
                            intUpDown_qty1.Increment = 1;
                            intUpDown_qty1.Minimum = 1;
                            intUpDown_qty2.Increment = 1;
                            intUpDown_qty2.Minimum = 1;
                            intUpDown_timeSliced_qty.Increment = 1;
                            intUpDown_timeSliced_qty.Minimum = 1;
                        }
                        else if (productType == "STOCK")
                        {
                            if (combobox_type1.SelectedIndex == 0) //整股
                            {
                                intUpDown_qty1.Increment = 100;
                                intUpDown_qty1.Minimum = 100;
                            }
                            else //零股
                            {
                                intUpDown_qty1.Increment = 1;
                                intUpDown_qty1.Minimum = 1;
                            }

                            if (combobox_type2.SelectedIndex == 0) //整股
                            {
                                intUpDown_qty2.Increment = 100;
                                intUpDown_qty2.Minimum = 100;
                            }
                            else //零股
                            {
                                intUpDown_qty2.Increment = 1;
                                intUpDown_qty2.Minimum = 1;
                            }

                            if (combobox_timeSliced_qtyType.SelectedIndex == 0) //整股
                            {
                                intUpDown_timeSliced_qty.Increment = 100;
                                intUpDown_timeSliced_qty.Minimum = 100;
                            }
                            else //零股
                            {
                                intUpDown_timeSliced_qty.Increment = 1;
                                intUpDown_timeSliced_qty.Minimum = 1;
                            }
                        }
                        else if (productType == "BOND")
                        {
                            if (combobox_type1.SelectedIndex == 0) //整股
                            {
                                intUpDown_qty1.Increment = 10;
                                intUpDown_qty1.Minimum = 10;
                            }
                            else //零股
                            {
                                intUpDown_qty1.Increment = 1;
                                intUpDown_qty1.Minimum = 1;
                            }

                            if (combobox_type2.SelectedIndex == 0) //整股
                            {
                                intUpDown_qty2.Increment = 10;
                                intUpDown_qty2.Minimum = 10;
                            }
                            else //零股
                            {
                                intUpDown_qty2.Increment = 1;
                                intUpDown_qty2.Minimum = 1;
                            }

                            if (combobox_timeSliced_qtyType.SelectedIndex == 0) //整股
                            {
                                intUpDown_timeSliced_qty.Increment = 10;
                                intUpDown_timeSliced_qty.Minimum = 10;
                            }
                            else //零股
                            {
                                intUpDown_timeSliced_qty.Increment = 1;
                                intUpDown_timeSliced_qty.Minimum = 1;
                            }
                        }
                        // The exchange-bond prefixes are checked after the class branches, so they
                        // override the stock and bond sizes for all three quantity controls.
                        if (select_symbol.StartsWith("TC.S.SSE.204"))
                        {
                            //20220301 bond1604 先只開放張為單位
                            if (combobox_type1.SelectedIndex == 0) //整張
                            {
                                intUpDown_qty1.Increment = 1000;
                                intUpDown_qty1.Minimum = 1000;
                            }
                            else //剩餘
                            {
                                intUpDown_qty1.Increment = 1;
                                intUpDown_qty1.Minimum = 1;
                            }
                            if (combobox_type2.SelectedIndex == 0) //整張
                            {
                                intUpDown_qty2.Increment = 1000;
                                intUpDown_qty2.Minimum = 1000;
                            }
                            else //剩餘
                            {
                                intUpDown_qty2.Increment = 1;
                                intUpDown_qty2.Minimum = 1;
                            }
                            if (combobox_timeSliced_qtyType.SelectedIndex == 0) //整張
                            {
                                intUpDown_timeSliced_qty.Increment = 1000;
                                intUpDown_timeSliced_qty.Minimum = 1000;
                            }
                            else //剩餘
                            {
                                intUpDown_timeSliced_qty.Increment = 1;
                                intUpDown_timeSliced_qty.Minimum = 1;
                            }
                        }
                        else if (select_symbol.StartsWith("TC.S.SZSE.131"))
                        {
                            //20220301 bond1604 先只開放張為單位
                            if (combobox_type1.SelectedIndex == 0) //整張
                            {
                                intUpDown_qty1.Increment = 10;
                                intUpDown_qty1.Minimum = 10;
                            }
                            else
                            {
                                intUpDown_qty1.Increment = 1;
                                intUpDown_qty1.Minimum = 1;
                            }
                            if (combobox_type2.SelectedIndex == 0) //整張
                            {
                                intUpDown_qty2.Increment = 10;
                                intUpDown_qty2.Minimum = 10;
                            }
                            else
                            {
                                intUpDown_qty2.Increment = 1;
                                intUpDown_qty2.Minimum = 1;
                            }
                            if (combobox_timeSliced_qtyType.SelectedIndex == 0) //整張
                            {
                                intUpDown_timeSliced_qty.Increment = 10;
                                intUpDown_timeSliced_qty.Minimum = 10;
                            }
                            else
                            {
                                intUpDown_timeSliced_qty.Increment = 1;
                                intUpDown_timeSliced_qty.Minimum = 1;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Removes the message-group subscription when the garbage collector finalizes the
        /// instance.
        /// </summary>
        ~SlicedSetting()
        {
            Func.UnRegisterMessage(this, "APPM_AddSlicedProduct");
        }
        /// <summary>
        /// Deletes the selected account from all four groups. The account is removed from each
        /// in-memory dictionary, and Common.WriteString is called with the account as section and a
        /// null key and value in each file. The dictionary removal is needed because ReadINI only
        /// adds or replaces sections and never drops one. Finally, the combo item is removed and
        /// index 0 is selected.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                object selectedItem = comboBox_account.SelectedItem;
                var cmbItem = selectedItem as ComboBoxItem;
                if(cmbItem != null)
                {
                    for (int type = 1; type <= 4; type++)
                    {
                        // The Tag is read as the section name; accounts are added to the combo
                        // with their account key as Tag by Reload and by the picker branch of
                        // comboBox_account_SelectionChanged.
                        string broker_acc = cmbItem.Tag.ToString();
                        string filePath = Prop.AppRootPath + "SlicedSetting.ini";
                        if (type == 2)
                        {
                            filePath = Prop.AppRootPath + "IcebergSetting.ini";
                        }
                        else if (type == 3)
                        {
                            filePath = Prop.AppRootPath + "TimeSlicedSetting.ini";
                        }
                        else if (type == 4)
                        {
                            filePath = Prop.AppRootPath + "AutoSlicedSetting.ini";
                        }

                        if (type == 1)
                        {
                            if (dict_acc_setting1.ContainsKey(broker_acc))
                            {
                                dict_acc_setting1.Remove(broker_acc);
                            }
                        }
                        else if (type == 2)
                        {
                            if (dict_acc_setting2.ContainsKey(broker_acc))
                            {
                                dict_acc_setting2.Remove(broker_acc);
                            }
                        }
                        else if (type == 3)
                        {
                            if (dict_acc_setting3.ContainsKey(broker_acc))
                            {
                                dict_acc_setting3.Remove(broker_acc);
                            }
                        }
                        else if (type == 4)
                        {
                            if (dict_acc_setting4.ContainsKey(broker_acc))
                            {
                                dict_acc_setting4.Remove(broker_acc);
                            }
                        }

                        Common.WriteString(broker_acc, null, null, filePath);
                        object o = null;
                        // The change topic is published once per type inside the loop, so
                        // listeners receive four notifications for one delete.
                        MainContent.memberAPI.TopicPublish("sliced_setting_change", 0, null, ref o);
                    }
                }
                // Selecting index 0 after the removal raises comboBox_account_SelectionChanged,
                // which rebuilds the product list for the item now at the top.
                comboBox_account.Items.Remove(selectedItem);
                comboBox_account.SelectedIndex = 0; 
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Hides the host window instead of closing it, so the control, its dictionaries and its
        /// selection survive until the window is shown again.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Window win = Window.GetWindow(this);
                if (win != null)
                {
                    win.Hide();
                }                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Serialises one group's controls, writes the result under section select_broker_acc and
        /// key select_symbol, publishes the change and re-reads all INI files. When auto slicing is
        /// enabled, it also pushes the merged JSON for that pair to TradeAdvAPI. Type 1 is sliced,
        /// 2 iceberg, 3 time-sliced and 4 auto-sliced; any other number writes to
        /// SlicedSetting.ini.
        /// </summary>
        private void ConfirmChange(int type)
        {
            try
            {
                // Both flags are read on every call, so a change to the admin settings applies to
                // the next save without reloading the control.
                string enableTimeSliced = Func.GetAppGlobalPermanentData("EnableTimeSlicedSetting", "1", false);
                string enableAutoSliced = Func.GetAppGlobalPermanentData("EnableAutoSlicedSetting", "1", false);
                if ((type == 3) && (enableTimeSliced != "1"))
                {
                    return;
                }
                if ((type == 4) && (enableAutoSliced != "1"))
                {
                    return;
                }

                // Nothing is saved until both an account and a product are selected, for example
                // while the constructor and Reload are still filling the lists.
                if (select_broker_acc == "" || select_symbol == "")
                {
                    return;
                }
                string filePath = Prop.AppRootPath + "SlicedSetting.ini";
                if (type == 2)
                {
                    filePath = Prop.AppRootPath + "IcebergSetting.ini";
                }
                else if (type == 3)
                {
                    filePath = Prop.AppRootPath + "TimeSlicedSetting.ini";
                }
                else if (type == 4)
                {
                    filePath = Prop.AppRootPath + "AutoSlicedSetting.ini";
                }

                // The stored format is comma-separated KEY:VALUE pairs. For example, type 2 with
                // index 0, quantity 500 and ratio 10 gives "ENABLE:1,TYPE:0,QTY:500,RATIO:10". A
                // null Value concatenates as empty text, giving "QTY:", which the loaders later
                // parse as 0 through TryParse.
                string value = "";
                if (type == 1)
                {
                    value += "ENABLE:1";
                    value += ",TYPE:" + combobox_type1.SelectedIndex;
                    value += ",QTY:" + intUpDown_qty1.Value;
                }
                else if (type == 2)
                {
                    value += "ENABLE:1";
                    value += ",TYPE:" + combobox_type2.SelectedIndex;
                    value += ",QTY:" + intUpDown_qty2.Value;
                    value += ",RATIO:" + intUpDown_ratio.Value;
                }
                else if(type == 3)
                {
                    value += "ENABLE:1";
                    value += ",INTERVAL_TYPE:" + combobox_timeSliced_interval.SelectedIndex;
                    value += ",INTERVAL:" + intUpDown_timeSliced_interval.Value;
                    value += ",QTY_TYPE:" + combobox_timeSliced_qtyType.SelectedIndex;
                    value += ",QTY:" + intUpDown_timeSliced_qty.Value;
                    value += ",VARIANCE:" + intUpDown_timeSliced_variance.Value;
                    value += ",LEFTOVERACTION:" + combobox_timeSliced_leftOverAction.SelectedIndex;
                }
                else if (type == 4)
                {
                    // Only the auto-sliced group stores a real on/off state. The other three
                    // groups are written with ENABLE:1, which matches the rewrite the constructor
                    // applies at startup.
                    value += "ENABLE:" + (radioBtn_autoSliced_on.IsChecked.Value ? "1" : "0");
                    value += ",TYPE:" + combobox_autoSliced_type.SelectedIndex;
                    value += ",QTY:" + intUpDown_autoSliced_qty.Value;
                }
                // Writes one key in one section; other symbols of the same account and other
                // groups' files are not touched.
                Common.WriteString(select_broker_acc, select_symbol, value, filePath);
                object o = null;
                MainContent.memberAPI.TopicPublish("sliced_setting_change", 0, null, ref o);
                Func.SystemLogger(Define.LogStatus.DEBG, null, "sliced_setting_change publish");

                //Read ini
                ReadDefaultINI(1);
                // All files are re-read so that the dictionaries include the value just written,
                // because ConvertUserSettingToJson reads the dictionaries and not the controls.
                // ReadDefaultINI(1) also re-applies the product-row pruning.
                ReadDefaultINI(2);
                ReadDefaultINI(3);
                ReadDefaultINI(4);
                ReadINI(1);
                ReadINI(2);
                ReadINI(3);
                ReadINI(4);

                // Without a TradeAdvAPI connection, the setting is still saved and published
                // locally; only the push is skipped, with a debug log.
                if (MainContent.TradeAdvAPI == null)
                {
                    Func.SystemLogger(Define.LogStatus.DEBG, Application.Current, "[ConfirmChange] TradeAdvAPI is null");
                    return;
                }

                // The push happens only with auto slicing enabled. dict_all holds at most the one
                // account and symbol pair just saved, using the same account-to-symbol-to-JSON
                // shape that RestoreSlicedSetting fills for every pair. When
                // ConvertUserSettingToJson returns null because a group is incomplete, nothing is
                // sent.
                if (enableAutoSliced == "1")
                {
                    //下單回報有setting -> 呼叫API設定
                    Dictionary<string, Dictionary<string, string>> dict_all = new Dictionary<string, Dictionary<string, string>>();
                    //呼叫API設定

                    JObject jObject = ConvertUserSettingToJson(select_broker_acc, select_symbol);
                    if (jObject != null)
                    {
                        // Serialised without indentation, so the JSON is a single line in the
                        // SetTradeCustom call and in the debug log.
                        string setting = jObject.ToString(Newtonsoft.Json.Formatting.None);
                        if (!dict_all.ContainsKey(select_broker_acc))
                        {
                            Dictionary<string, string> setting_product = new Dictionary<string, string>();
                            dict_all[select_broker_acc] = setting_product;
                        }
                        dict_all[select_broker_acc][select_symbol] = setting;
                    }

                    foreach (var brk_acc in dict_all.Keys.ToList())
                    {
                        foreach (var product in dict_all[brk_acc].Keys.ToList())
                        {
                            string json_data = dict_all[brk_acc][product];
                            MainContent.TradeAdvAPI.SetTradeCustom(brk_acc, product, json_data);
                            Func.SystemLogger(Define.LogStatus.DEBG, Application.Current, "[ConfirmChange] SetTradeCustom " + brk_acc + " " + product + " " + json_data);
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the JSON for one account and symbol by merging each group's default entry for
        /// that exact pair with the user entry, where later keys win. It returns null when a
        /// required group lacks a key. Defaults are looked up by the exact account, so class
        /// entries under "ALL" only apply when broker_acc is "ALL". Exceptions are logged and also
        /// yield null.
        /// </summary>
        private JObject ConvertUserSettingToJson(string broker_acc, string symbol)
        {
            string enableTimeSliced = Func.GetAppGlobalPermanentData("EnableTimeSlicedSetting", "1", false);
            string enableAutoSliced = Func.GetAppGlobalPermanentData("EnableAutoSlicedSetting", "1", false);

            JObject jObject = null;
            try
            {
                // The auto-sliced fields are collected and required only when that feature is
                // enabled. Both callers only reach this method in that state, so these fields are
                // filled whenever the JSON is built.
                string allsliced_enable = "";
                string allsliced_type = "";
                string allsliced_qty = "";
                if(enableAutoSliced == "1")
                {                    
                    if (dict_acc_setting_default4.ContainsKey(broker_acc) && dict_acc_setting_default4[broker_acc].ContainsKey(symbol))
                    {
                        // Each pair is split on ':' and pairs without a value part are skipped.
                        // Unknown keys such as RATIO are ignored.
                        string[] pairs = dict_acc_setting_default4[broker_acc][symbol].Split(',');
                        foreach (string pair in pairs)
                        {
                            string[] keyValue = pair.Split(':');
                            if (keyValue.Length >= 2)
                            {
                                if (keyValue[0] == "ENABLE")
                                {
                                    allsliced_enable = keyValue[1];
                                }
                                else if (keyValue[0] == "TYPE")
                                {
                                    // Maps the stored combo index to the value sent as SlicedType:
                                    // index 0 becomes "4", 1 becomes "1" and 2 becomes "2". Any
                                    // other index leaves the type empty, which makes the method
                                    // return null below.
                                    if (keyValue[1] == "0")
                                        allsliced_type = "4"; //停損停利
                                    else if (keyValue[1] == "1")
                                        allsliced_type = "1"; //不成單
                                    else if (keyValue[1] == "2")
                                        allsliced_type = "2"; //限價單
                                }
                                else if (keyValue[0] == "QTY")
                                {
                                    allsliced_qty = keyValue[1];
                                }
                            }
                        }
                    }

                    // The user entry is applied after the default, so each key found here replaces
                    // the default value. For example, a default of QTY:10 and a user value of
                    // QTY:20 send 20.
                    if (dict_acc_setting4.ContainsKey(broker_acc) && dict_acc_setting4[broker_acc].ContainsKey(symbol))
                    {
                        string[] pairs = dict_acc_setting4[broker_acc][symbol].Split(',');
                        foreach (string pair in pairs)
                        {
                            string[] keyValue = pair.Split(':');
                            if (keyValue.Length >= 2)
                            {
                                if (keyValue[0] == "ENABLE")
                                {
                                    allsliced_enable = keyValue[1];
                                }
                                else if (keyValue[0] == "TYPE")
                                {
                                    if (keyValue[1] == "0")
                                        allsliced_type = "4"; //停損停利
                                    else if (keyValue[1] == "1")
                                        allsliced_type = "1"; //不成單
                                    else if (keyValue[1] == "2")
                                        allsliced_type = "2"; //限價單
                                }
                                else if (keyValue[0] == "QTY")
                                {
                                    allsliced_qty = keyValue[1];
                                }
                            }
                        }
                    }

                    // All three auto-sliced values must be present, from either source, before any
                    // JSON is produced.
                    if ((allsliced_enable == "") || (allsliced_type == "") || (allsliced_qty == ""))
                    {
                        return jObject;
                    }
                }
                
                // The sliced group is always required, whatever the feature flags. Its QTY and
                // TYPE values are passed through unchanged, with no index mapping.
                string allSliced_qty = "";
                string allSliced_qtyType = "";
                if (dict_acc_setting_default1.ContainsKey(broker_acc) && dict_acc_setting_default1[broker_acc].ContainsKey(symbol))
                {
                    string[] pairs = dict_acc_setting_default1[broker_acc][symbol].Split(',');
                    foreach (string pair in pairs)
                    {
                        string[] keyValue = pair.Split(':');
                        if(keyValue.Length >= 2)
                        {
                            if (keyValue[0] == "QTY")
                            {
                                allSliced_qty = keyValue[1];
                            }
                            else if (keyValue[0] == "TYPE")
                            {
                                allSliced_qtyType = keyValue[1];
                            }
                        }
                    }                    
                }
                if (dict_acc_setting1.ContainsKey(broker_acc) && dict_acc_setting1[broker_acc].ContainsKey(symbol))
                {
                    string[] pairs = dict_acc_setting1[broker_acc][symbol].Split(',');
                    foreach (string pair in pairs)
                    {
                        string[] keyValue = pair.Split(':');
                        if (keyValue.Length >= 2)
                        {
                            if (keyValue[0] == "QTY")
                            {
                                allSliced_qty = keyValue[1];
                            }
                            else if (keyValue[0] == "TYPE")
                            {
                                allSliced_qtyType = keyValue[1];
                            }
                        }
                    }
                }

                // A pair with only auto-sliced or iceberg entries therefore yields null, because
                // the sliced group is checked first.
                if((allSliced_qty == "") || (allSliced_qtyType == ""))
                {
                    return jObject; //如果沒找到符合合約代碼的設定, 就不呼叫EAPI
                }

                // The iceberg group is also required. Its RATIO value is sent as Iceberg_Var.
                string Iceberg_qty = "";
                string Iceberg_qtyType = "";
                string Iceberg_ratio = "";
                if (dict_acc_setting_default2.ContainsKey(broker_acc) && dict_acc_setting_default2[broker_acc].ContainsKey(symbol))
                {
                    string[] pairs = dict_acc_setting_default2[broker_acc][symbol].Split(',');
                    foreach (string pair in pairs)
                    {
                        string[] keyValue = pair.Split(':');
                        if (keyValue.Length >= 2)
                        {
                            if (keyValue[0] == "QTY")
                            {
                                Iceberg_qty = keyValue[1];
                            }
                            else if (keyValue[0] == "TYPE")
                            {
                                Iceberg_qtyType = keyValue[1];
                            }
                            else if (keyValue[0] == "RATIO")
                            {
                                Iceberg_ratio = keyValue[1];
                            }
                        }
                    }
                }
                if (dict_acc_setting2.ContainsKey(broker_acc) && dict_acc_setting2[broker_acc].ContainsKey(symbol))
                {
                    string[] pairs = dict_acc_setting2[broker_acc][symbol].Split(',');
                    foreach (string pair in pairs)
                    {
                        string[] keyValue = pair.Split(':');
                        if (keyValue.Length >= 2)
                        {
                            if (keyValue[0] == "QTY")
                            {
                                Iceberg_qty = keyValue[1];
                            }
                            else if (keyValue[0] == "TYPE")
                            {
                                Iceberg_qtyType = keyValue[1];
                            }
                            else if (keyValue[0] == "RATIO")
                            {
                                Iceberg_ratio = keyValue[1];
                            }
                        }
                    }
                }
                // A missing iceberg value stops the method here, even when the sliced and auto
                // groups are complete.
                if ((Iceberg_qty == "") || (Iceberg_qtyType == "") || (Iceberg_ratio == ""))
                {
                    return jObject;
                }

                // The time-sliced values are gathered and required only when that feature is
                // enabled. When it is disabled they stay empty and are left out of the JSON.
                string tsliced_qty = "";
                string tsliced_qtyType = "";
                string tsliced_variance = "";
                string tsliced_interval = "";
                string tsliced_intervalType = "";
                string tsliced_left = "";
                if (enableTimeSliced == "1")
                {
                    if (dict_acc_setting_default3.ContainsKey(broker_acc) && dict_acc_setting_default3[broker_acc].ContainsKey(symbol))
                    {
                        string[] pairs = dict_acc_setting_default3[broker_acc][symbol].Split(',');
                        foreach (string pair in pairs)
                        {
                            string[] keyValue = pair.Split(':');
                            if (keyValue.Length >= 2)
                            {
                                if (keyValue[0] == "QTY")
                                {
                                    tsliced_qty = keyValue[1];
                                }
                                else if (keyValue[0] == "QTY_TYPE")
                                {
                                    tsliced_qtyType = keyValue[1];
                                }
                                else if (keyValue[0] == "VARIANCE")
                                {
                                    tsliced_variance = keyValue[1];
                                }
                                else if (keyValue[0] == "INTERVAL")
                                {
                                    tsliced_interval = keyValue[1];
                                }
                                else if (keyValue[0] == "INTERVAL_TYPE")
                                {
                                    // Converts the interval unit index into a unit suffix: 0
                                    // becomes "m", 1 becomes "s" and 2 becomes "ms". For example,
                                    // INTERVAL_TYPE:1 with INTERVAL:30 sends TimeSliced_Interval
                                    // "30" and TimeSliced_IntType "s". Any other index leaves the
                                    // unit empty and the method returns null.
                                    if (keyValue[1] == "0")
                                        tsliced_intervalType = "m";
                                    else if (keyValue[1] == "1")
                                        tsliced_intervalType = "s";
                                    else if (keyValue[1] == "2")
                                        tsliced_intervalType = "ms";
                                }
                                else if (keyValue[0] == "LEFTOVERACTION")
                                {
                                    tsliced_left = keyValue[1];
                                }
                            }
                        }                      
                    }
                    // The user entry overrides the default for each time-sliced key found.
                    if (dict_acc_setting3.ContainsKey(broker_acc) && dict_acc_setting3[broker_acc].ContainsKey(symbol))
                    {
                        string[] pairs = dict_acc_setting3[broker_acc][symbol].Split(',');
                        foreach (string pair in pairs)
                        {
                            string[] keyValue = pair.Split(':');
                            if (keyValue.Length >= 2)
                            {
                                if (keyValue[0] == "QTY")
                                {
                                    tsliced_qty = keyValue[1];
                                }
                                else if (keyValue[0] == "QTY_TYPE")
                                {
                                    tsliced_qtyType = keyValue[1];
                                }
                                else if (keyValue[0] == "VARIANCE")
                                {
                                    tsliced_variance = keyValue[1];
                                }
                                else if (keyValue[0] == "INTERVAL")
                                {
                                    tsliced_interval = keyValue[1];
                                }
                                else if (keyValue[0] == "INTERVAL_TYPE")
                                {
                                    if (keyValue[1] == "0")
                                        tsliced_intervalType = "m";
                                    else if (keyValue[1] == "1")
                                        tsliced_intervalType = "s";
                                    else if (keyValue[1] == "2")
                                        tsliced_intervalType = "ms";
                                }
                                else if (keyValue[0] == "LEFTOVERACTION")
                                {
                                    tsliced_left = keyValue[1];
                                }
                            }
                        }                        
                    }

                    // All six time-sliced values are needed, from either source, once the feature
                    // is on.
                    if ((tsliced_qty == "") || (tsliced_qtyType == "") || (tsliced_variance == "") || (tsliced_interval == "") || (tsliced_intervalType == "") || (tsliced_left == ""))
                    {
                        return jObject; 
                    }
                }

                // Produces a flat object of string values, for example Command "AutoSliced",
                // ENABLE "1", SlicedType "4", QTY "50", AllSliced_Qty "100", AllSliced_QtyType
                // "0", Iceberg_Qty "500", Iceberg_QtyType "0" and Iceberg_Var "10", plus the
                // TimeSliced_* keys when that feature is on.
                jObject = new JObject();
                jObject["Command"] = "AutoSliced";
                jObject["ENABLE"] = allsliced_enable;
                jObject["SlicedType"] = allsliced_type;
                jObject["QTY"] = allsliced_qty;

                jObject["AllSliced_Qty"] = allSliced_qty;
                jObject["AllSliced_QtyType"] = allSliced_qtyType;

                jObject["Iceberg_Qty"] = Iceberg_qty;
                jObject["Iceberg_QtyType"] = Iceberg_qtyType;
                jObject["Iceberg_Var"] = Iceberg_ratio;

                if (enableTimeSliced == "1")
                {
                    jObject["TimeSliced_Qty"] = tsliced_qty;
                    jObject["TimeSliced_QtyType"] = tsliced_qtyType;
                    jObject["TimeSliced_Var"] = tsliced_variance;
                    jObject["TimeSliced_Interval"] = tsliced_interval;
                    jObject["TimeSliced_IntType"] = tsliced_intervalType;
                    jObject["TimeSliced_Action"] = tsliced_left;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return jObject;
        }

        /// <summary>
        /// Fills every control group from the "ALL" section entries keyed by the given product
        /// class. All control handlers are detached first, so that these assignments do not reach
        /// ConfirmChange and write defaults into the user files, and they are re-attached at the
        /// end. A class with no default entry leaves the controls unchanged.
        /// </summary>
        private void LoadDefaultSetting(string productType)
        {
            try
            {
                intUpDown_qty1.ValueChanged -= IntUpDown_qty1_ValueChanged;
                combobox_type1.SelectionChanged -= Combobox_type1_SelectionChanged;
                intUpDown_qty2.ValueChanged -= IntUpDown_qty2_ValueChanged;
                combobox_type2.SelectionChanged -= Combobox_type2_SelectionChanged;
                intUpDown_ratio.ValueChanged -= IntUpDown_ratio_ValueChanged;
                intUpDown_timeSliced_interval.ValueChanged -= IntUpDown_timeSliced_interval_ValueChanged;
                combobox_timeSliced_interval.SelectionChanged -= Combobox_timeSliced_interval_SelectionChanged;
                intUpDown_timeSliced_qty.ValueChanged -= IntUpDown_timeSliced_qty_ValueChanged;
                combobox_timeSliced_qtyType.SelectionChanged -= Combobox_timeSliced_qtyType_SelectionChanged;
                intUpDown_timeSliced_variance.ValueChanged -= IntUpDown_timeSliced_variance_ValueChanged;
                combobox_timeSliced_leftOverAction.SelectionChanged -= Combobox_timeSliced_leftOverAction_SelectionChanged;                
                radioBtn_autoSliced_on.Click -= RadioBtn_autoSliced_on_Click;
                radioBtn_autoSliced_off.Click -= RadioBtn_autoSliced_off_Click;
                intUpDown_autoSliced_qty.ValueChanged -= IntUpDown_autoSliced_qty_ValueChanged;
                combobox_autoSliced_type.SelectionChanged -= Combobox_autoSliced_type_SelectionChanged;

                if (dict_acc_setting_default1.ContainsKey("ALL"))
                {
                    Dictionary<string, string> product_setting = dict_acc_setting_default1["ALL"];
                    if (product_setting.ContainsKey(productType))
                    {
                        foreach (string pair in product_setting[productType].Split(','))
                        {
                            string[] keyValue = pair.Split(':');
                            // Every comma part must contain a colon. A part without one makes
                            // index 1 throw, which ends the load in the catch below.
                            string key = keyValue[0];
                            string value = keyValue[1];
                            int value_int = 0;
                            // TryParse leaves 0 when parsing fails, so an empty or non-numeric
                            // value such as "QTY:" sets the control or index to 0.
                            int.TryParse(value, out value_int);
                            if (key == "TYPE")
                            {
                                combobox_type1.SelectedIndex = value_int;
                            }
                            else if (key == "QTY")
                            {
                                intUpDown_qty1.Value = value_int;
                            }
                        }
                    }
                }
                if (dict_acc_setting_default2.ContainsKey("ALL"))
                {
                    Dictionary<string, string> product_setting = dict_acc_setting_default2["ALL"];
                    if (product_setting.ContainsKey(productType))
                    {
                        foreach (string pair in product_setting[productType].Split(','))
                        {
                            string[] keyValue = pair.Split(':');
                            string key = keyValue[0];
                            string value = keyValue[1];
                            int value_int = 0;
                            int.TryParse(value, out value_int);
                            if (key == "TYPE")
                            {
                                // Changing this index does not run Combobox_type2_SelectionChanged
                                // while detached, so the step and minimum are set afterwards by
                                // listBox_product_SelectionChanged.
                                combobox_type2.SelectedIndex = value_int;
                            }
                            else if (key == "QTY")
                            {
                                intUpDown_qty2.Value = value_int;
                            }
                            else if (key == "RATIO")
                            {
                                intUpDown_ratio.Value = value_int;
                            }
                        }
                    }
                }
                if (dict_acc_setting_default3.ContainsKey("ALL"))
                {
                    Dictionary<string, string> product_setting = dict_acc_setting_default3["ALL"];
                    if (product_setting.ContainsKey(productType))
                    {
                        foreach (string pair in product_setting[productType].Split(','))
                        {
                            string[] keyValue = pair.Split(':');
                            string key = keyValue[0];
                            string value = keyValue[1];
                            int value_int = 0;
                            int.TryParse(value, out value_int);
                            if (key == "INTERVAL_TYPE")
                            {
                                combobox_timeSliced_interval.SelectedIndex = value_int;
                            }
                            else if (key == "INTERVAL")
                            {
                                intUpDown_timeSliced_interval.Value = value_int;
                            }
                            else if (key == "QTY_TYPE")
                            {
                                combobox_timeSliced_qtyType.SelectedIndex = value_int;
                            }
                            else if (key == "QTY")
                            {
                                intUpDown_timeSliced_qty.Value = value_int;
                            }
                            else if (key == "VARIANCE")
                            {
                                intUpDown_timeSliced_variance.Value = value_int;
                            }
                            else if (key == "LEFTOVERACTION")
                            {
                                combobox_timeSliced_leftOverAction.SelectedIndex = value_int;
                            }
                        }                        
                    }
                }

                if (dict_acc_setting_default4.ContainsKey("ALL"))
                {
                    Dictionary<string, string> product_setting = dict_acc_setting_default4["ALL"];
                    if (product_setting.ContainsKey(productType))
                    {
                        foreach (string pair in product_setting[productType].Split(','))
                        {
                            string[] keyValue = pair.Split(':');
                            string key = keyValue[0];
                            string value = keyValue[1];
                            int value_int = 0;
                            int.TryParse(value, out value_int);
                            // ENABLE "1" checks the on button. Any other text, including an empty
                            // value, checks the off button.
                            if (key == "ENABLE")
                            {
                                if (value == "1")
                                    radioBtn_autoSliced_on.IsChecked = true;
                                else
                                    radioBtn_autoSliced_off.IsChecked = true;
                            }
                            else if (key == "TYPE")
                            {
                                combobox_autoSliced_type.SelectedIndex = value_int;
                            }
                            else if (key == "QTY")
                            {
                                intUpDown_autoSliced_qty.Value = value_int;
                            }
                        }
                    }
                }

                // The re-attach list must mirror the detach list above exactly. An extra += would
                // subscribe a handler twice and save twice per change, and a missing one would
                // stop that control from saving.
                intUpDown_qty1.ValueChanged += IntUpDown_qty1_ValueChanged;
                combobox_type1.SelectionChanged += Combobox_type1_SelectionChanged;
                intUpDown_qty2.ValueChanged += IntUpDown_qty2_ValueChanged;
                combobox_type2.SelectionChanged += Combobox_type2_SelectionChanged;
                intUpDown_ratio.ValueChanged += IntUpDown_ratio_ValueChanged;
                intUpDown_timeSliced_interval.ValueChanged += IntUpDown_timeSliced_interval_ValueChanged;
                combobox_timeSliced_interval.SelectionChanged += Combobox_timeSliced_interval_SelectionChanged;
                intUpDown_timeSliced_qty.ValueChanged += IntUpDown_timeSliced_qty_ValueChanged;
                combobox_timeSliced_qtyType.SelectionChanged += Combobox_timeSliced_qtyType_SelectionChanged;
                intUpDown_timeSliced_variance.ValueChanged += IntUpDown_timeSliced_variance_ValueChanged;
                combobox_timeSliced_leftOverAction.SelectionChanged += Combobox_timeSliced_leftOverAction_SelectionChanged;
                radioBtn_autoSliced_on.Click += RadioBtn_autoSliced_on_Click;
                radioBtn_autoSliced_off.Click += RadioBtn_autoSliced_off_Click;
                intUpDown_autoSliced_qty.ValueChanged += IntUpDown_autoSliced_qty_ValueChanged;
                combobox_autoSliced_type.SelectionChanged += Combobox_autoSliced_type_SelectionChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the selected account's stored entry for select_symbol on top of whatever the
        /// controls hold, normally the class defaults just loaded. It also sets the visibility of
        /// the button grid and whether the remove button is enabled. The same detach and re-attach
        /// pairing as LoadDefaultSetting keeps these assignments from being saved.
        /// </summary>
        private void LoadSetting()
        {
            try
            {
                intUpDown_qty1.ValueChanged -= IntUpDown_qty1_ValueChanged;
                combobox_type1.SelectionChanged -= Combobox_type1_SelectionChanged;
                intUpDown_qty2.ValueChanged -= IntUpDown_qty2_ValueChanged;
                combobox_type2.SelectionChanged -= Combobox_type2_SelectionChanged;
                intUpDown_ratio.ValueChanged -= IntUpDown_ratio_ValueChanged;
                intUpDown_timeSliced_interval.ValueChanged -= IntUpDown_timeSliced_interval_ValueChanged;
                combobox_timeSliced_interval.SelectionChanged -= Combobox_timeSliced_interval_SelectionChanged;
                intUpDown_timeSliced_qty.ValueChanged -= IntUpDown_timeSliced_qty_ValueChanged;
                combobox_timeSliced_qtyType.SelectionChanged -= Combobox_timeSliced_qtyType_SelectionChanged;
                intUpDown_timeSliced_variance.ValueChanged -= IntUpDown_timeSliced_variance_ValueChanged;
                combobox_timeSliced_leftOverAction.SelectionChanged -= Combobox_timeSliced_leftOverAction_SelectionChanged;
                radioBtn_autoSliced_on.Click -= RadioBtn_autoSliced_on_Click;
                radioBtn_autoSliced_off.Click -= RadioBtn_autoSliced_off_Click;
                intUpDown_autoSliced_qty.ValueChanged -= IntUpDown_autoSliced_qty_ValueChanged;
                combobox_autoSliced_type.SelectionChanged -= Combobox_autoSliced_type_SelectionChanged;

                // The account-level buttons are hidden while the shared "ALL" account is selected.
                if (select_broker_acc == "ALL")
                {
                    grid_buttons.Visibility = Visibility.Collapsed;
                }
                else
                {
                    grid_buttons.Visibility = Visibility.Visible;
                }

                // Class rows cannot be removed; only concrete symbols added for an account enable
                // the remove button, matching the guard in btn_remove_Click.
                if (select_symbol == "ALL" || select_symbol == "FUTURE" || select_symbol == "OPTION" || select_symbol == "STOCK" || select_symbol == "BOND" || select_symbol == "TC.S.SSE.204" || select_symbol == "TC.S.SZSE.131")
                {
                    btn_remove.IsEnabled = false;
                }
                else
                {
                    btn_remove.IsEnabled = true;
                }

                // When the account or the symbol has no entry in a group, that group's controls
                // keep their previous values. After listBox_product_SelectionChanged these are the
                // class defaults.
                if (dict_acc_setting1.ContainsKey(select_broker_acc))
                {
                    Dictionary<string, string> product_setting = dict_acc_setting1[select_broker_acc];
                    if (product_setting.ContainsKey(select_symbol))
                    {
                        foreach (string pair in product_setting[select_symbol].Split(','))
                        {
                            string[] keyValue = pair.Split(':');
                            string key = keyValue[0];
                            string value = keyValue[1];
                            int value_int = 0;
                            int.TryParse(value, out value_int);
                            if (key == "TYPE")
                            {
                                combobox_type1.SelectedIndex = value_int;
                            }
                            else if (key == "QTY")
                            {
                                intUpDown_qty1.Value = value_int;
                            }
                        }                        
                    }
                }
                if (dict_acc_setting2.ContainsKey(select_broker_acc))
                {
                    Dictionary<string, string> product_setting = dict_acc_setting2[select_broker_acc];
                    if (product_setting.ContainsKey(select_symbol))
                    {
                        foreach (string pair in product_setting[select_symbol].Split(','))
                        {
                            string[] keyValue = pair.Split(':');
                            string key = keyValue[0];
                            string value = keyValue[1];
                            int value_int = 0;
                            int.TryParse(value, out value_int);
                            if (key == "TYPE")
                            {
                                combobox_type2.SelectedIndex = value_int;
                            }
                            else if (key == "QTY")
                            {
                                intUpDown_qty2.Value = value_int;
                            }
                            else if (key == "RATIO")
                            {
                                intUpDown_ratio.Value = value_int;
                            }
                        }                        
                    }
                }
                if (dict_acc_setting3.ContainsKey(select_broker_acc))
                {
                    Dictionary<string, string> product_setting = dict_acc_setting3[select_broker_acc];
                    if (product_setting.ContainsKey(select_symbol))
                    {
                        foreach (string pair in product_setting[select_symbol].Split(','))
                        {
                            string[] keyValue = pair.Split(':');
                            string key = keyValue[0];
                            string value = keyValue[1];
                            int value_int = 0;
                            int.TryParse(value, out value_int);
                            if (key == "INTERVAL_TYPE")
                            {
                                combobox_timeSliced_interval.SelectedIndex = value_int;
                            }
                            else if (key == "INTERVAL")
                            {
                                intUpDown_timeSliced_interval.Value = value_int;
                            }
                            else if (key == "QTY_TYPE")
                            {
                                combobox_timeSliced_qtyType.SelectedIndex = value_int;
                            }
                            else if (key == "QTY")
                            {
                                intUpDown_timeSliced_qty.Value = value_int;
                            }
                            else if (key == "VARIANCE")
                            {
                                intUpDown_timeSliced_variance.Value = value_int;
                            }
                            else if (key == "LEFTOVERACTION")
                            {
                                combobox_timeSliced_leftOverAction.SelectedIndex = value_int;
                            }
                        }                        
                    }
                }
                if (dict_acc_setting4.ContainsKey(select_broker_acc))
                {
                    Dictionary<string, string> product_setting = dict_acc_setting4[select_broker_acc];
                    if (product_setting.ContainsKey(select_symbol))
                    {
                        foreach (string pair in product_setting[select_symbol].Split(','))
                        {
                            string[] keyValue = pair.Split(':');
                            string key = keyValue[0];
                            string value = keyValue[1];
                            int value_int = 0;
                            int.TryParse(value, out value_int);
                            // The on/off state comes only from the stored ENABLE value; the radio
                            // button Click handlers do not run because nothing is clicked.
                            if (key == "ENABLE")
                            {
                                if (value == "1")
                                    radioBtn_autoSliced_on.IsChecked = true;
                                else
                                    radioBtn_autoSliced_off.IsChecked = true;
                            }
                            else if (key == "TYPE")
                            {
                                combobox_autoSliced_type.SelectedIndex = value_int;
                            }
                            else if (key == "QTY")
                            {
                                intUpDown_autoSliced_qty.Value = value_int;
                            }
                        }
                    }
                }                

                intUpDown_qty1.ValueChanged += IntUpDown_qty1_ValueChanged;
                combobox_type1.SelectionChanged += Combobox_type1_SelectionChanged;
                intUpDown_qty2.ValueChanged += IntUpDown_qty2_ValueChanged;
                combobox_type2.SelectionChanged += Combobox_type2_SelectionChanged;
                intUpDown_ratio.ValueChanged += IntUpDown_ratio_ValueChanged;
                intUpDown_timeSliced_interval.ValueChanged += IntUpDown_timeSliced_interval_ValueChanged;
                combobox_timeSliced_interval.SelectionChanged += Combobox_timeSliced_interval_SelectionChanged;
                intUpDown_timeSliced_qty.ValueChanged += IntUpDown_timeSliced_qty_ValueChanged;
                combobox_timeSliced_qtyType.SelectionChanged += Combobox_timeSliced_qtyType_SelectionChanged;
                intUpDown_timeSliced_variance.ValueChanged += IntUpDown_timeSliced_variance_ValueChanged;
                combobox_timeSliced_leftOverAction.SelectionChanged += Combobox_timeSliced_leftOverAction_SelectionChanged;
                radioBtn_autoSliced_on.Click += RadioBtn_autoSliced_on_Click;
                radioBtn_autoSliced_off.Click += RadioBtn_autoSliced_off_Click;
                intUpDown_autoSliced_qty.ValueChanged += IntUpDown_autoSliced_qty_ValueChanged;
                combobox_autoSliced_type.SelectionChanged += Combobox_autoSliced_type_SelectionChanged;
            }

            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// Handles an account switch. Picking the "+" item opens the account picker and adds or
        /// selects the chosen account. Any other item rebuilds the product list from that account's
        /// sliced entries and loads its settings.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection occurs when Reload clears the combo to -1; there is nothing to
                // load then.
                if (comboBox_account.SelectedItem == null)
                {
                    return;
                }
                if (comboBox_account.SelectedItem != null)
                {
                    ComboBoxItem item = comboBox_account.SelectedItem as ComboBoxItem;
                    if (item != null && item.Tag != null)
                    {
                        select_broker_acc = item.Tag.ToString();
                    }
                                        
                    // "+" is a pseudo-account. Because select_broker_acc has already been set to
                    // "+", ConfirmChange calls made during this branch use that section until a
                    // new selection replaces it.
                    if (select_broker_acc == "+") //開啟交易帳號選擇視窗
                    {
                        SelectTradeAlertAccountWindow win = new SelectTradeAlertAccountWindow();
                        Window parent = Window.GetWindow(this);
                        if (parent != null)
                        {
                            win.Owner = parent;
                        }
                        // The picker is modal. Only a true DialogResult with a non-empty account
                        // proceeds, and a cancel or an empty pick returns the selection to index
                        // 0.
                        win.ShowDialog();
                        if (win.DialogResult.HasValue)
                        {
                            if (win.DialogResult.Value == true)
                            {
                                if (!string.IsNullOrEmpty(win.select_broker_acc))
                                {
                                    // Looks for an existing item with the picked account so the
                                    // same account is never listed twice; an existing one is
                                    // simply selected.
                                    int target_index = -1;
                                    foreach (var accountItem in comboBox_account.Items)
                                    {
                                        var cmbItem = accountItem as ComboBoxItem;
                                        if ((cmbItem != null) && (cmbItem.Tag.ToString() == win.select_broker_acc))
                                        {
                                            target_index = comboBox_account.Items.IndexOf(accountItem);
                                            break;
                                        }
                                    }
                                    if(target_index < 0)
                                    {
                                        ComboBoxItem item_ = new ComboBoxItem();
                                        item_.Content = win.select_account_name;
                                        item_.Tag = win.select_broker_acc;
                                        // The new item goes just before the current last item.
                                        // Setting SelectedIndex re-enters this handler for the new
                                        // account, which rebuilds the product list and selects
                                        // product row 0, so select_symbol becomes that row's tag.
                                        target_index = comboBox_account.Items.Count - 1;
                                        comboBox_account.Items.Insert(target_index, item_);
                                        comboBox_account.SelectedIndex = target_index;
                                        // The FUTURE defaults are then written for all four groups
                                        // under the new account and the selected symbol. This
                                        // gives the account a section in SlicedSetting.ini, which
                                        // is what Reload reads to list accounts again.
                                        LoadDefaultSetting("FUTURE");

                                        ConfirmChange(1);
                                        ConfirmChange(2);
                                        ConfirmChange(3);
                                        ConfirmChange(4);
                                    }
                                    else
                                    {
                                        comboBox_account.SelectedIndex = target_index;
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
                        // Clearing to -1 first makes the later assignment of index 0 raise
                        // SelectionChanged even if row 0 was already selected, so the new
                        // account's values load.
                        this.listBox_product.SelectedIndex = -1;
                        // The list is copied with ToList before removing. Class rows stay, and
                        // rows for concrete symbols from the previous account are removed.
                        foreach(ListBoxItem it in this.listBox_product.Items.Cast<ListBoxItem>().ToList()) //移除商品設定
                        {
                            if ((it.Tag.ToString() != "ALL") && (it.Tag.ToString() != "FUTURE") && 
                                (it.Tag.ToString() != "OPTION") && (it.Tag.ToString() != "STOCK") && 
                                (it.Tag.ToString() != "BOND")&& (it.Tag.ToString() != "TC.S.SSE.204") && 
                                (it.Tag.ToString() != "TC.S.SZSE.131"))
                            {
                                this.listBox_product.Items.Remove(it);
                            }
                        }

                        // Selecting row 0 runs listBox_product_SelectionChanged for the new
                        // account before the symbol rows below are added.
                        this.listBox_product.SelectedIndex = 0;
                        // Only symbols with a sliced entry get rows; a symbol present only in
                        // another group's file is not listed. Common.dict_product_name supplies a
                        // display name when it has one, and otherwise the raw key is shown.
                        if (dict_acc_setting1.ContainsKey(select_broker_acc))
                        {
                            foreach(string key in dict_acc_setting1[select_broker_acc].Keys.ToList())
                            {
                                if ((key != "ALL") && (key != "FUTURE") && (key != "OPTION") && (key != "STOCK") && (key != "BOND") && (key != "TC.S.SSE.204") && (key != "TC.S.SZSE.131"))
                                {
                                    ListBoxItem product_item = new ListBoxItem();
                                    product_item.Content = key;
                                    if (Common.dict_product_name.ContainsKey(key))
                                    {
                                        product_item.Content = Common.dict_product_name[key];
                                    }
                                    product_item.Tag = key;
                                    this.listBox_product.Items.Add(product_item); 
                                }
                            }
                        }
                        // Re-applies the account's entry for the selected row after the list
                        // rebuild.
                        LoadSetting();
                    }
                }           
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void image_delete_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// Loads one group's *_default.ini into its default dictionary. Each section becomes a
        /// dictionary built from its "key=value" lines, split on '='. A section replaces the
        /// earlier in-memory copy, and sections missing from the file stay as they were. Types 3
        /// and 4 are skipped when their admin flag is not "1".
        /// </summary>
        private void ReadDefaultINI(int type)
        {
            try
            {
                string enableTimeSliced = Func.GetAppGlobalPermanentData("EnableTimeSlicedSetting", "1", false);
                string enableAutoSliced = Func.GetAppGlobalPermanentData("EnableAutoSlicedSetting", "1", false);
                if ((type == 3) && (enableTimeSliced != "1"))
                {
                    return;
                }
                if ((type == 4) && (enableAutoSliced != "1"))
                {
                    return;
                }

                string filePath = Prop.AppRootPath + "SlicedSetting_default.ini";
                if (type == 2)
                {
                    filePath = Prop.AppRootPath + "IcebergSetting_default.ini";
                }
                else if (type == 3)
                {
                    filePath = Prop.AppRootPath + "TimeSlicedSetting_default.ini";
                }
                else if (type == 4)
                {
                    filePath = Prop.AppRootPath + "AutoSlicedSetting_default.ini";
                }

                if (System.IO.File.Exists(filePath))
                {
                    string[] allSections = Common.ReadSections(filePath);
                    // A missing or unreadable section list leaves the dictionary as it was and
                    // also skips the product-row pruning below.
                    if (allSections == null)
                    {
                        return;
                    }

                    foreach (string section in allSections)
                    {
                        Dictionary<string, string> product_setting = new Dictionary<string, string>();
                        string[] allKeyValuePairs = Common.ReadKeyValuePairs(section, filePath);
                        if (allKeyValuePairs != null)
                        {

                            foreach (string keyValue in allKeyValuePairs)
                            {
                                // Every line needs an '='. The value is the text between the first
                                // and second '=', so stored values must not contain '='.
                                string[] keyValueSplit = keyValue.Split('=');
                                string key = keyValueSplit[0];
                                string value = keyValueSplit[1];
                                product_setting[key] = value;
                            }

                            if (type == 1)
                            {
                                dict_acc_setting_default1[section] = product_setting;
                            }
                            else if (type == 2)
                            {
                                dict_acc_setting_default2[section] = product_setting;
                            }
                            else if (type == 3)
                            {
                                dict_acc_setting_default3[section] = product_setting;
                            }
                            else if (type == 4)
                            {
                                dict_acc_setting_default4[section] = product_setting;
                            }
                        }
                    }
                }
                    

                // Product-class rows whose class has no entry in the ALL section of
                // SlicedSetting_default.ini are removed from the list. For example, if the section
                // has only FUTURE and OPTION, the stock, bond and exchange-bond rows go. Nothing
                // is pruned when the ALL section is absent.
                if (type == 1 && dict_acc_setting_default1.ContainsKey("ALL"))
                {
                    if (!dict_acc_setting_default1["ALL"].ContainsKey("FUTURE"))
                    {
                        listBox_product.Items.Remove(listBoxItem_future);
                    }

                    if (!dict_acc_setting_default1["ALL"].ContainsKey("OPTION"))
                    {
                        listBox_product.Items.Remove(listBoxItem_option);
                    }

                    if (!dict_acc_setting_default1["ALL"].ContainsKey("STOCK"))
                    {
                        listBox_product.Items.Remove(listBoxItem_stock);
                    }

                    if (!dict_acc_setting_default1["ALL"].ContainsKey("BOND"))
                    {
                        listBox_product.Items.Remove(listBoxItem_bond);
                    }
                    if (!dict_acc_setting_default1["ALL"].ContainsKey("TC.S.SSE.204"))
                    {
                        listBox_product.Items.Remove(listBoxItem_sse204);
                    }
                    if (!dict_acc_setting_default1["ALL"].ContainsKey("TC.S.SZSE.131"))
                    {
                        listBox_product.Items.Remove(listBoxItem_szse131);
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// User-file counterpart of ReadDefaultINI: it fills dict_acc_setting1 to dict_acc_setting4
        /// from the four user INI files with the same parsing rules. It only adds or replaces
        /// sections, which is why the delete and remove buttons also edit the dictionaries
        /// directly.
        /// </summary>
        private void ReadINI(int type)
        {
            try
            {
                string enableTimeSliced = Func.GetAppGlobalPermanentData("EnableTimeSlicedSetting", "1", false);
                string enableAutoSliced = Func.GetAppGlobalPermanentData("EnableAutoSlicedSetting", "1", false);
                if ((type == 3) && (enableTimeSliced != "1"))
                {
                    return;
                }
                if ((type == 4) && (enableAutoSliced != "1"))
                {
                    return;
                }

                string filePath = Prop.AppRootPath + "SlicedSetting.ini";
                if (type == 2)
                {
                    filePath = Prop.AppRootPath + "IcebergSetting.ini";
                }
                else if (type == 3)
                {
                    filePath = Prop.AppRootPath + "TimeSlicedSetting.ini";
                }
                else if (type == 4)
                {
                    filePath = Prop.AppRootPath + "AutoSlicedSetting.ini";
                }

                if (System.IO.File.Exists(filePath))
                {
                    string[] allSections = Common.ReadSections(filePath);
                    if (allSections == null)
                    {
                        return;
                    }

                    foreach (string section in allSections)
                    {
                        Dictionary<string, string> product_setting = new Dictionary<string, string>();
                        string[] allKeyValuePairs = Common.ReadKeyValuePairs(section, filePath);
                        if (allKeyValuePairs != null)
                        {

                            foreach (string keyValue in allKeyValuePairs)
                            {
                                string[] keyValueSplit = keyValue.Split('=');
                                string key = keyValueSplit[0];
                                string value = keyValueSplit[1];
                                product_setting[key] = value;
                            }

                            if (type == 1)
                            {
                                dict_acc_setting1[section] = product_setting;
                            }
                            else if (type == 2)
                            {
                                dict_acc_setting2[section] = product_setting;
                            }
                            else if (type == 3)
                            {
                                dict_acc_setting3[section] = product_setting;
                            }
                            else if (type == 4)
                            {
                                dict_acc_setting4[section] = product_setting;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Public entry point that first enforces the admin flags on the files. With sliced
        /// settings disabled, SlicedSetting.ini is deleted. With auto slicing disabled,
        /// AutoSlicedSetting.ini is deleted and the method stops. Otherwise it pushes one JSON per
        /// account and symbol that has an auto-sliced entry, default or user. It relies on the
        /// dictionaries that the constructor already loaded.
        /// </summary>
        public void RestoreSlicedSetting()
        {
            try
            {
                string enableSliced = Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1", false);
                string enableAutoSliced = Func.GetAppGlobalPermanentData("EnableAutoSlicedSetting", "1", false);
                string filePath;
                if (enableSliced != "1") //如果admin沒有啟用"碎單設定"功能，那就把碎單設定檔案的內容清除
                {
                    filePath = Prop.AppRootPath + "SlicedSetting.ini";
                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.Delete(filePath);
                    }
                }

                if (enableAutoSliced != "1") //如果admin沒有啟用"自動碎單設定"功能，那就把碎單設定檔案的內容清除
                {
                    filePath = Prop.AppRootPath + "AutoSlicedSetting.ini";
                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.Delete(filePath);
                    }
                    return;
                }

                // Without TradeAdvAPI nothing is pushed; the file deletions above have already
                // happened.
                if (MainContent.TradeAdvAPI == null)
                {
                    Func.SystemLogger(Define.LogStatus.DEBG, Application.Current, "[RestoreSlicedSetting] TradeAdvAPI is null");
                    return;
                }

                //下單回報有setting -> 呼叫API設定
                Dictionary<string, Dictionary<string, string>> dict_all = new Dictionary<string, Dictionary<string, string>>();
                //呼叫API設定
                for (int type = 0; type < 2; type++)
                {
                    // Pass 0 walks the default auto-sliced pairs and pass 1 the user pairs. A pair
                    // found in both gets the same merged JSON twice, and dict_all keeps one copy.
                    Dictionary<string, Dictionary<string, string>> dict_default = new Dictionary<string, Dictionary<string, string>>();
                    if (type == 0)
                        dict_default = dict_acc_setting_default4;
                    else if (type == 1)
                        dict_default = dict_acc_setting4;

                    foreach (var brk_acc in dict_default.Keys.ToList())
                    {
                        foreach (var product in dict_default[brk_acc].Keys.ToList())
                        {
                            // Pairs whose groups are incomplete return null and are skipped, so
                            // only fully specified pairs reach SetTradeCustom.
                            JObject jObject = ConvertUserSettingToJson(brk_acc, product);
                            if (jObject != null)
                            {
                                string setting = jObject.ToString(Newtonsoft.Json.Formatting.None);
                                if (!dict_all.ContainsKey(brk_acc))
                                {
                                    Dictionary<string, string> setting_product = new Dictionary<string, string>();
                                    dict_all[brk_acc] = setting_product;
                                }
                                dict_all[brk_acc][product] = setting;
                            }
                        }
                    }
                }

                foreach (var brk_acc in dict_all.Keys.ToList())
                {
                    foreach (var product in dict_all[brk_acc].Keys.ToList())
                    {
                        string json_data = dict_all[brk_acc][product];
                        MainContent.TradeAdvAPI.SetTradeCustom(brk_acc, product, json_data);
                        Func.SystemLogger(Define.LogStatus.DEBG, Application.Current, "[RestoreSlicedSetting] SetTradeCustom " + brk_acc + " " + product + " " + json_data);
                    }
                }                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the account combo. It removes every item except "ALL" and "+", re-reads the
        /// four user files and inserts an item for each non-ALL section of the sliced file.
        /// Accounts found only in other groups' files are not listed.
        /// </summary>
        public void Reload()
        {
            try
            {
                // Clearing the selection first makes the final assignment of index 0 raise
                // SelectionChanged, so the first item's settings are loaded even if it was
                // selected before. The -1 change itself returns early in the handler.
                comboBox_account.SelectedIndex = -1;
                foreach (ComboBoxItem item in comboBox_account.Items.Cast<ComboBoxItem>().ToList())
                {
                    if (item.Tag.ToString() != "ALL" && item.Tag.ToString() != "+")
                    {
                        comboBox_account.Items.Remove(item);
                    }
                }
                ReadINI(1);
                ReadINI(2);
                ReadINI(3);
                ReadINI(4);
                foreach (var acc in this.dict_acc_setting1.Keys.ToList())
                {
                    if (acc != "ALL")
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Tag = acc;
                        if (TradeAccount.dict_showName.ContainsKey(acc))
                        {
                            item.Content = TradeAccount.dict_showName[acc];
                        }
                        else
                        {
                            item.Content = acc;
                        }
                        // Each account is inserted at index 1, pushing earlier ones down. Accounts
                        // A, B and C therefore appear in the order C, B, A below the first item.
                        // TradeAccount.dict_showName supplies the display name when it has one.
                        comboBox_account.Items.Insert(1, item);
                    }
                }
                comboBox_account.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the product picker modally. It reuses RiskSettingProductSelectWindow.self when
        /// that already exists and otherwise creates a new one. It sets m_type to 1 and makes this
        /// control's window its owner and parent_win.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RiskSettingProductSelectWindow win = null;
                if (RiskSettingProductSelectWindow.self == null)
                {
                    win = new RiskSettingProductSelectWindow(1);
                }
                else
                {
                    win = RiskSettingProductSelectWindow.self;
                }
                win.m_type = 1;

                Window parent = Window.GetWindow(this);
                win.parent_win = parent;
                win.Owner = parent;
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes the selected concrete symbol from the current account. The class rows and an
        /// empty selection are ignored. The key is cleared in all four user files, the change is
        /// published and the dictionaries are updated. The row just above the removed one is
        /// selected, or row 0 when the removed row was first; for example, removing row 5 selects
        /// row 4.
        /// </summary>
        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (select_symbol == "" || select_symbol == "ALL" || select_symbol == "FUTURE" || select_symbol == "OPTION" || select_symbol == "STOCK" || select_symbol == "BOND" || select_symbol == "TC.S.SSE.204" || select_symbol == "TC.S.SZSE.131")
                {
                    return;
                }
                int target = 0;
                foreach (ListBoxItem listBoxItem in listBox_product.Items.Cast<ListBoxItem>().ToList())
                {
                    if (listBoxItem.Tag.ToString() == select_symbol)
                    {
                        // Remembers the index of the row above before removing; a match at row 0
                        // gives -1, which the code below turns into row 0.
                        target = listBox_product.Items.IndexOf(listBoxItem) - 1;
                        listBox_product.Items.Remove(listBoxItem);
                    }
                }
                for (int type = 1; type <= 4; type++)
                {

                    string filePath = Prop.AppRootPath + "SlicedSetting.ini";
                    if (type == 2)
                    {
                        filePath = Prop.AppRootPath + "IcebergSetting.ini";
                    }
                    else if (type == 3)
                    {
                        filePath = Prop.AppRootPath + "TimeSlicedSetting.ini";
                    }
                    else if (type == 4)
                    {
                        filePath = Prop.AppRootPath + "AutoSlicedSetting.ini";
                    }

                    // A null value is passed with the account as section and the symbol as key in
                    // every group's file.
                    Common.WriteString(select_broker_acc, select_symbol, null, filePath);
                }

                object o = null;
                MainContent.memberAPI.TopicPublish("sliced_setting_change", 0, null, ref o);
                Func.SystemLogger(Define.LogStatus.DEBG, null, "sliced_setting_change publish");
                // The dictionaries are edited directly because ReadINI would not drop the key.
                // Without this, LoadSetting and ConvertUserSettingToJson would still see the
                // removed symbol.
                if (dict_acc_setting1.ContainsKey(select_broker_acc) && dict_acc_setting1[select_broker_acc].ContainsKey(select_symbol))
                {
                    dict_acc_setting1[select_broker_acc].Remove(select_symbol);
                }
                if (dict_acc_setting2.ContainsKey(select_broker_acc) && dict_acc_setting2[select_broker_acc].ContainsKey(select_symbol))
                {
                    dict_acc_setting2[select_broker_acc].Remove(select_symbol);
                }
                if (dict_acc_setting3.ContainsKey(select_broker_acc) && dict_acc_setting3[select_broker_acc].ContainsKey(select_symbol))
                {
                    dict_acc_setting3[select_broker_acc].Remove(select_symbol);
                }
                if (dict_acc_setting4.ContainsKey(select_broker_acc) && dict_acc_setting4[select_broker_acc].ContainsKey(select_symbol))
                {
                    dict_acc_setting4[select_broker_acc].Remove(select_symbol);
                }
                // The new selection runs listBox_product_SelectionChanged, which loads the
                // settings for the neighbouring row.
                if (target >= 0)
                {
                    listBox_product.SelectedIndex = target;
                }
                else
                {
                    listBox_product.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles APPM_AddSlicedProduct messages, whose data is "symbol,displayName". A symbol
        /// already in the list is selected. Otherwise a row is added and selected, which loads its
        /// settings through listBox_product_SelectionChanged. Class defaults are then loaded for
        /// the derived class and all four groups are saved under the current account.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "APPM_AddSlicedProduct")
                {
                    // ss[0] is the symbol tag and ss[1] the display text; a display name
                    // containing a comma keeps only the part before it.
                    string[] ss = MsgData.ToString().Split(',');
                    string symbol = "";

                    int no = -1;
                    foreach (ListBoxItem listBoxItem in listBox_product.Items)
                    {
                        if (listBoxItem.Tag.ToString() == ss[0])
                        {
                            no = listBox_product.Items.IndexOf(listBoxItem);
                        }
                    }
                    if (no >= 0)
                    {
                        listBox_product.SelectedIndex = no; //如果已存在，就直接出現商品中
                    }
                    else
                    {
                        ListBoxItem listBoxItem = new ListBoxItem();
                        listBoxItem.Content = ss[1];
                        listBoxItem.Tag = ss[0];
                        symbol = listBoxItem.Tag.ToString();
                        listBox_product.Items.Add(listBoxItem);
                        listBox_product.SelectedItem = listBoxItem;
                    }

                    // This local productType hides the field of the same name, so the field keeps
                    // the value set by the selection change. symbol is set only in the new-row
                    // branch; for an existing row it stays empty and no class matches.
                    string productType = "";
                    if (symbol.StartsWith("TC.F."))
                    {
                        productType = "FUTURE";
                    }
                    else if (symbol.StartsWith("TC.O."))
                    {
                        productType = "OPTION";
                    }
                    else if (symbol.StartsWith("TC.S."))
                    {
                        // The bond test reads select_symbol, which the selection just made has
                        // already set to the message's symbol.
                        string bondsType = Util.GetBondsType(select_symbol);
                        if (bondsType != "") //判別是否為"國內債券
                        {
                            productType = "BOND";
                            //20220301 利率債
                            if (select_symbol.StartsWith("TC.S.SSE.204"))
                            {
                                productType = "TC.S.SSE.204";
                            }
                            else if (select_symbol.StartsWith("TC.S.SZSE.131"))
                            {
                                productType = "TC.S.SZSE.131";
                            }
                        }
                        else
                        {
                            productType = "STOCK";
                        }
                    }
                    // Defaults for the derived class are written into the controls without saving,
                    // and the four ConfirmChange calls then persist them for the selected account
                    // and symbol. With an empty class no default entry matches, and the controls
                    // keep the values just loaded.
                    LoadDefaultSetting(productType);
                    ConfirmChange(1);
                    ConfirmChange(2);
                    ConfirmChange(3);
                    ConfirmChange(4);
                }
            }
            catch (Exception ex){
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the iceberg tooltip from the quantity and the ratio as a percentage: the range is
        /// qty plus or minus qty × ratio / 100, truncated toward zero and floored at 1. For
        /// example, qty 100 and ratio 15 give 85 to 115, and qty 3 with ratio 50 gives 1.5 and 4.5,
        /// shown as 1 to 4.
        /// </summary>
        private void TextBlock_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                var tb = sender as TextBlock;
                if (tb != null)
                {
                    // Value.Value throws when a control is empty. The catch then logs the error
                    // and leaves the previous tooltip in place.
                    int qty = intUpDown_qty2.Value.Value;
                    int ratio = intUpDown_ratio.Value.Value;

                    // qty * ratio is multiplied in int and then divided by 100.0, so the bounds
                    // are fractional before the int cast below.
                    double lowRange = qty - (qty * ratio / 100.0);
                    double highRange = qty + (qty * ratio / 100.0);
                    int qty_jalrelorWin_min = (int)lowRange;
                    int qty_jalrelorWin_max = (int)highRange;
                    // The floor of 1 covers large ratios. For example, qty 1 with ratio 150 gives
                    // -0.5, which truncates to 0 and is raised to 1.
                    if (qty_jalrelorWin_min <= 0) qty_jalrelorWin_min = 1;
                    if (qty_jalrelorWin_max <= 0) qty_jalrelorWin_max = 1;
                    // Resource k03.1 is a template whose [N], [X] and [Y] placeholders receive the
                    // ratio and the minimum and maximum quantities.
                    tb.ToolTip = Func.GetResource("SlicedSettingWindow.k03.1").ToString().
                        Replace("[N]", ratio.ToString()).Replace("[X]", qty_jalrelorWin_min.ToString()).Replace("[Y]", qty_jalrelorWin_max.ToString());

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Same iceberg range calculation as TextBlock_ToolTipOpening, shown on the ratio control
        /// itself when its tooltip opens.
        /// </summary>
        private void intUpDown_ratio_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                var upDown = sender as Xceed.Wpf.Toolkit.IntegerUpDown;
                if (upDown != null)
                {
                    int qty = intUpDown_qty2.Value.Value;
                    int ratio = intUpDown_ratio.Value.Value;

                    double lowRange = qty - (qty * ratio / 100.0);
                    double highRange = qty + (qty * ratio / 100.0);
                    int qty_jalrelorWin_min = (int)lowRange;
                    int qty_jalrelorWin_max = (int)highRange;
                    if (qty_jalrelorWin_min <= 0) qty_jalrelorWin_min = 1;
                    if (qty_jalrelorWin_max <= 0) qty_jalrelorWin_max = 1;
                    upDown.ToolTip = Func.GetResource("SlicedSettingWindow.k03.1").ToString().
                        Replace("[N]", ratio.ToString()).Replace("[X]", qty_jalrelorWin_min.ToString()).Replace("[Y]", qty_jalrelorWin_max.ToString());

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Time-sliced counterpart of the iceberg tooltip, using the time-sliced quantity and
        /// VARIANCE as the percentage. For example, qty 200 and variance 10 give 180 to 220.
        /// </summary>
        private void TextBlock_ToolTipOpening2(object sender, ToolTipEventArgs e)
        {
            try
            {
                var tb = sender as TextBlock;
                if (tb != null)
                {
                    int qty = intUpDown_timeSliced_qty.Value.Value;
                    int ratio = intUpDown_timeSliced_variance.Value.Value;

                    double lowRange = qty - (qty * ratio / 100.0);
                    double highRange = qty + (qty * ratio / 100.0);
                    int qty_jalrelorWin_min = (int)lowRange;
                    int qty_jalrelorWin_max = (int)highRange;
                    if (qty_jalrelorWin_min <= 0) qty_jalrelorWin_min = 1;
                    if (qty_jalrelorWin_max <= 0) qty_jalrelorWin_max = 1;
                    tb.ToolTip = Func.GetResource("SlicedSettingWindow.k03.1").ToString().
                        Replace("[N]", ratio.ToString()).Replace("[X]", qty_jalrelorWin_min.ToString()).Replace("[Y]", qty_jalrelorWin_max.ToString());

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Time-sliced range tooltip shown on the variance control, using the same calculation and
        /// floor of 1 as TextBlock_ToolTipOpening2.
        /// </summary>
        private void intUpDown_ratio_ToolTipOpening2(object sender, ToolTipEventArgs e)
        {
            try
            {
                var upDown = sender as Xceed.Wpf.Toolkit.IntegerUpDown;
                if (upDown != null)
                {
                    int qty = intUpDown_timeSliced_qty.Value.Value;
                    int ratio = intUpDown_timeSliced_variance.Value.Value;

                    double lowRange = qty - (qty * ratio / 100.0);
                    double highRange = qty + (qty * ratio / 100.0);
                    int qty_jalrelorWin_min = (int)lowRange;
                    int qty_jalrelorWin_max = (int)highRange;
                    if (qty_jalrelorWin_min <= 0) qty_jalrelorWin_min = 1;
                    if (qty_jalrelorWin_max <= 0) qty_jalrelorWin_max = 1;
                    upDown.ToolTip = Func.GetResource("SlicedSettingWindow.k03.1").ToString().
                        Replace("[N]", ratio.ToString()).Replace("[X]", qty_jalrelorWin_min.ToString()).Replace("[Y]", qty_jalrelorWin_max.ToString());

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STAT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
