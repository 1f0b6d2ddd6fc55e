/*
 * Window that pairs open positions of one broker account into a combination and submits it as an
 * OPTCOMB request. Selections cascade. Loaded fills the account combo. An account change makes
 * FilterProduct rebuild the product combo and list_product from CombPositionStrategySetting.ini. A
 * product change makes FilterStrategy show only the strategy items that file allows, and strategy
 * or account changes make SelectSymbol1 list candidate first legs. Choosing a first leg runs
 * SetQtyMax and SelectSymbol2, which lists second legs matched against it. Every leg item carries
 * its PositionData in Tag and a signed quantity at the start of Content, which the quantity limit
 * and the request both read back.
 */
#pragma warning disable 1591

namespace Order
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Input;
    using I4Framework;
    using System.Collections.Generic;
    using System.Linq;
    using TCoreAPI;
    using InstrumentInfo = TCoreAPI.Util.InstrumentInfo;
    using static I4Framework.Define;

    /// <summary>
    /// PositionAssembleSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class PositionAssembleSettingWindow : Window
    {
        /// <summary>
        /// Account to preselect, in the "BrokerID-Account" form the account items use as Tag.
        /// Loaded compares each item's tag against it, and an empty or unmatched value falls back
        /// to the first account in the list.
        /// </summary>
        private string m_broker_acc = "";
        /// <summary>
        /// Product keys, each made of the first four dot-separated symbol segments, that the
        /// product combo offers for the current account. FilterProduct clears and rebuilds it, and
        /// several leg filters in SelectSymbol1 and SelectSymbol2 reject positions whose product
        /// key is not in it.
        /// </summary>
        private List<string> list_product = new List<string>();

        public PositionAssembleSettingWindow(string broker_acc)
        {
            // InitializeComponent has to come first because the statements below touch the named
            // controls line and comboBox_strategy, which it creates.
            this.InitializeComponent();
            m_broker_acc = broker_acc;

            // Only the exact resource value "Dark" switches to the BlackWindow style and makes the
            // element named line visible; any other theme keeps the XAML defaults.
            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;

                line.Visibility = Visibility.Visible;
            }

            // Account items are built after the window has loaded. Until then comboBox_account is
            // empty, so SelectSymbol1 finds no account tag and lists nothing.
            this.Loaded += PositionAssembleSettingWindow_Loaded;

            this.Icon = System.Windows.Application.Current.MainWindow.Icon;

            // EnableCoverage defaults to "1", and only the exact value "0" hides the two strategy
            // items whose displayed text equals resources k01.7 and k01.8. Matching is on text, so
            // those resources must resolve to the strings the items show. FilterStrategy repeats
            // this check because it resets every item's visibility.
            string EnableCoverage = Func.GetAppGlobalPermanentData("EnableCoverage", "1");
            if(EnableCoverage == "0")
            {
                foreach (ComboBoxItem cmi in comboBox_strategy.Items)
                {
                    if (cmi.Content.ToString() == Func.GetResource("PositionAssembleSettingWindow.k01.7", "").ToString() ||
                        cmi.Content.ToString() == Func.GetResource("PositionAssembleSettingWindow.k01.8", "").ToString())
                    {
                        cmi.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void PositionAssembleSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // list keeps each distinct "BrokerID,Account" pair once. dicAccShowName keeps the
                // ShowAccount of the first visible position seen for that pair. Positions with
                // IsShow false add no account.
                List<string> list = new List<string>();
                Dictionary<string, string> dicAccShowName = new Dictionary<string, string>();
                // ToList iterates a snapshot, so the loop does not enumerate the shared
                // Common.list_all_position directly. The same pattern is used in every position
                // scan below.
                foreach (PositionData pd in Common.list_all_position.ToList())
                {
                    if (pd.IsShow)
                    {
                        string acc = pd.BrokerID + "," + pd.Account;
                        if (!list.Contains(acc))
                        {
                            list.Add(acc);
                            dicAccShowName[acc] = pd.ShowAccount;
                        }
                    }
                }
                // Sorting the joined keys orders accounts by broker first, then by account text.
                // Example: broker B1 with accounts 200 and 100 yields "B1,100" before "B1,200".
                list.Sort();
                foreach (string acc in list)
                {
                    ComboBoxItem cmi = new ComboBoxItem();
                    // The comma key is split back into broker and account and rejoined with '-' as
                    // the Tag. That is the form FilterProduct, SelectSymbol1 and SelectSymbol2
                    // compare against BrokerID + "-" + Account. Example: "B1,100" becomes Tag
                    // "B1-100", while Content shows the stored display name.
                    string[] tempArry = acc.Split(',');
                    string tempBrocker = tempArry[0];
                    string tempAccount = tempArry[1];
                    cmi.Tag = tempBrocker + "-" + tempAccount;
                    cmi.Content = dicAccShowName[acc];
                    comboBox_account.Items.Add(cmi);
                    // Preselecting the item equal to m_broker_acc raises SelectionChanged on the
                    // account combo, which starts the product, strategy and leg cascade.
                    if (tempBrocker + "-" + tempAccount == m_broker_acc)
                        comboBox_account.SelectedItem = cmi;
                }
                // With no match for m_broker_acc, the first account is chosen whenever at least
                // one exists. An empty list leaves the index at -1 and every later list empty.
                if (comboBox_account.SelectedIndex < 0 && comboBox_account.Items.Count > 0)
                    comboBox_account.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                // On an exception the window stays open with whatever account items were added
                // before it.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public override void OnApplyTemplate()
        {
            try
            {
                // Hooks the custom template's close button and title bar. A template without
                // PART_Close or PART_TITLEBAR leaves out that behaviour and raises no error.
                Button btnClose = this.GetTemplateChild("PART_Close") as Button;
                if (btnClose != null)
                    btnClose.Click += btn_close_Click;

                //滑鼠左鍵可拖曳
                Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (bdr != null)
                    bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region Mouse Events

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove moves the window with the mouse while the left button is held on the title
            // bar.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region IntUpDown Events

        private void intUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text that Common.IsTextAllowed_PosInt refuses is marked handled, so it never
            // reaches the quantity box.
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Blocking copy, cut and paste stops pasted text from getting past the
            // PreviewTextInput filter above.
            if ((e.Command == ApplicationCommands.Copy) || (e.Command == ApplicationCommands.Cut) || (e.Command == ApplicationCommands.Paste))
            {
                e.Handled = true;
            }
        }

        #endregion

        #region ComboBox Events

        private void ComboBox_strategy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Indices 6 and 7 are the ones SetQtyMax and Btn_ok_Click treat as single-leg, so
                // grid rows 5 and 6 collapse to zero height for them. Any other index, including
                // -1, restores a 10-unit row and an auto-sized row.
                int strategy = comboBox_strategy.SelectedIndex;
                if (strategy == 6 || strategy == 7)
                {
                    grid.RowDefinitions[5].Height = new GridLength(0);
                    grid.RowDefinitions[6].Height = new GridLength(0);
                }
                else
                {
                    grid.RowDefinitions[5].Height = new GridLength(10);
                    grid.RowDefinitions[6].Height = new GridLength(1, GridUnitType.Auto);
                }

                // The first-leg list depends on the strategy, so it is rebuilt on every change.
                // That includes the reset to -1 done by FilterStrategy, in which case the list is
                // only cleared.
                SelectSymbol1();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }  
        
        private void ComboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem item = comboBox_account.SelectedItem as ComboBoxItem;

                // FilterProduct must run first, because it rebuilds list_product and the product
                // selection that SelectSymbol1 reads. SelectSymbol1 is called again afterwards so
                // the first-leg list reflects the new account whatever the cascade did.
                FilterProduct();
                SelectSymbol1();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void FilterProduct()
        {
            try
            {
                // Starts from an empty combo and an empty list_product, with text_no_product
                // shown. The notice is hidden again only if at least one product gets added.
                // Clearing the items also drops the current product selection.
                comboBox_product.Items.Clear();

                text_no_product.Visibility = Visibility.Visible;

                list_product.Clear();
                // With no account selected b_a_acc stays empty. BrokerID + "-" + Account always
                // contains the '-', so no position matches and no product is offered.
                string b_a_acc = "";
                ComboBoxItem item = comboBox_account.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    b_a_acc = item.Tag.ToString();
                }

                // The settings file is looked up under Prop.AppRootPath first and
                // Prop.AppManagerPath second. With neither present no product is offered.
                // FilterStrategy, SelectSymbol1 and SelectSymbol2 repeat the same two-step lookup.
                string path = Prop.AppRootPath + "CombPositionStrategySetting.ini";
                if (!System.IO.File.Exists(path))
                {
                    path = Prop.AppManagerPath + "CombPositionStrategySetting.ini";
                }
                if (System.IO.File.Exists(path))
                {
                    // Section names of the ini file are compared with the third dot-separated
                    // segment of each position symbol. Positions whose segment names no section
                    // are skipped.
                    string[] sessionAry = Util.ReadSections(path);
                    foreach (PositionData pd in Common.list_all_position.ToList())
                    {
                        if (b_a_acc == pd.BrokerID + "-" + pd.Account)
                        {
                            // Symbols are expected to have at least four dot-separated segments. A
                            // shorter one throws on indexing, and the catch below logs it, so the
                            // rebuild ends with only the products added so far.
                            string[] symbolAry = pd.Symbol.Split('.');
                            if (sessionAry.Contains(symbolAry[2]))
                            {
                                // SymbolLookup is called with -2 on the full symbol to get a
                                // display name. The raw result is traced with the symbol for
                                // diagnosis.
                                List<string> list = Quote.SymbolLookup(UserControl4.QuoteAPI, -2, pd.Symbol);
                                System.Diagnostics.Trace.WriteLine("SymbolLookup symbol=" + pd.Symbol + " reslut=" + string.Join("&", list));
                                // For a symbol "X.Y.Z.W.V" the derived keys are product_only
                                // "X.Y.Z", productExchange "X.Y.Z.W" and productExchangeYYYYMMDD
                                // "X.Y2.Z.W". The last one has "2" appended to the second segment
                                // and is then used as a key prefix.
                                string product_only = symbolAry[0] + "." + symbolAry[1] + "." + symbolAry[2];
                                string productExchange = symbolAry[0] + "." + symbolAry[1] + "." + symbolAry[2] + "." + symbolAry[3];
                                string productExchangeYYYYMMDD = symbolAry[0] + "." + symbolAry[1] + "2." + symbolAry[2] + "." + symbolAry[3];
                                // showName falls back to product_only. It is replaced by the third
                                // segment of the first lookup result when that result has more
                                // than two segments.
                                string showName = product_only;
                                if (list.Count > 0)
                                {
                                    string[] temp = list[0].Split('.');
                                    if (temp.Length > 2)
                                    {
                                        showName = temp[2];
                                        // An item already added for the same productExchange gets
                                        // its text refreshed with this lookup's name, so the last
                                        // position of that product decides the name shown.
                                        foreach (object item2 in comboBox_product.Items)
                                        {
                                            ComboBoxItem productItem = item2 as ComboBoxItem;
                                            if (productItem != null && productItem.Tag.ToString() == productExchange)
                                            {
                                                productItem.Content = symbolAry[3] + " " + showName;
                                            }
                                        }
                                    }
                                }
                                // Keys are searched in every section, not only the one named by
                                // the third segment. A key qualifies when it starts with
                                // productExchangeYYYYMMDD plus "^", or equals product_only
                                // exactly. Example: either "X.Y2.Z.W^V" or "X.Y.Z" enables product
                                // "X.Y.Z.W".
                                foreach (string session in sessionAry)
                                {
                                    string[] keyAry = Util.ReadKeys(session, path);
                                    foreach (string key in keyAry)
                                    {
                                        bool isAdd = false;
                                        if (key.StartsWith(productExchangeYYYYMMDD + "^"))
                                        {
                                            // Only the first qualifying key adds an item for a
                                            // productExchange. Later matches, whether from other
                                            // keys, other sections or other positions of the same
                                            // product, already find it in list_product.
                                            if (!list_product.Contains(productExchange))
                                            {
                                                list_product.Add(productExchange);
                                                isAdd = true;
                                            }
                                        }
                                        else if (key == product_only)
                                        {
                                            if (!list_product.Contains(productExchange))
                                            {
                                                list_product.Add(productExchange);
                                                isAdd = true;
                                            }
                                        }
                                        if (isAdd)
                                        {
                                            ComboBoxItem newItem = new ComboBoxItem();
                                            newItem.Tag = productExchange;
                                            // Item text is the fourth segment, a space and
                                            // showName, while Tag keeps the full productExchange
                                            // that FilterStrategy and SelectSymbol1 parse.
                                            newItem.Content = symbolAry[3] + " " + showName;
                                            comboBox_product.Items.Add(newItem);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Selecting the first product raises SelectionChanged on the product combo, so
                // FilterStrategy runs for it before SelectSymbol1 is called from the account
                // handler.
                if (comboBox_product.Items.Count > 0)
                {
                    comboBox_product.SelectedIndex = 0;

                    text_no_product.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void ComboBox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The selection is null after FilterProduct clears the items, or when no product
                // was found. Passing "" then clears the strategy selection without touching
                // strategy visibility.
                if(comboBox_product.SelectedItem == null)
                {
                    FilterStrategy("");

                    return;
                }

                ComboBoxItem item = comboBox_product.SelectedItem as ComboBoxItem;
                // The tag is the productExchange key "s0.s1.s2.s3" that FilterProduct stored.
                string product = item.Tag.ToString();
                FilterStrategy(product);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void FilterStrategy(string product)
        {
            try
            {
                // Clearing the strategy selection first means a product with no permitted strategy
                // ends with nothing selected. The change also reaches SelectSymbol1, which then
                // empties the first-leg list.
                comboBox_strategy.SelectedIndex = -1;
                if (product == "")
                    return;

                //先將所有的 策略 名稱隱藏起來
                for (int i = 0; i < comboBox_strategy.Items.Count; i++)
                {
                    ComboBoxItem item = comboBox_strategy.Items[i] as ComboBoxItem;
                    item.Visibility = Visibility.Collapsed;
                }

                // The product tag is split again. For "X.Y.Z.W" this gives product_only "X.Y.Z"
                // and the dated prefix "X.Y2.Z.W", the same forms FilterProduct matched.
                string[] productAry = product.Split('.');
                string product_only = productAry[0] + "." + productAry[1] + "." + productAry[2];
                string productExchange = productAry[0] + "." + productAry[1] + "." + productAry[2] + "." + productAry[3];
                string productExchangeYYYYMMDD = productAry[0] + "." + productAry[1] + "2." + productAry[2] + "." + productAry[3];

                string path = Prop.AppRootPath + "CombPositionStrategySetting.ini";
                if (!System.IO.File.Exists(path))
                {
                    path = Prop.AppManagerPath + "CombPositionStrategySetting.ini";
                }
                if (System.IO.File.Exists(path))
                {
                    // Unlike FilterProduct, only the section named by the third segment is read
                    // here. A product offered because of a key in another section can end up with
                    // no visible strategy.
                    string section = productAry[2];
                    string[] keyAry = Util.ReadKeys(section, path);
                    foreach (string key in keyAry)
                    {
                        if (key == product_only)
                        {
                            // The value is a comma-separated list of strategy item indices.
                            // Indices are matched as whole split entries, so "1,11" shows items 1
                            // and 11 but not item 0. Visibility accumulates over every matching
                            // key, and nothing in this loop hides an item again.
                            string str_v = Util.ReadString(section, key, "", path);
                            string[] strAry = str_v.Split(',');
                            for (int i = 0; i < comboBox_strategy.Items.Count; i++)
                            {
                                ComboBoxItem item = comboBox_strategy.Items[i] as ComboBoxItem;
                                if (strAry.Contains(i.ToString()))
                                {
                                    item.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        // A product can be enabled both by its plain key and by dated keys. Each
                        // matching key adds its indices to the visible set.
                        if (key.StartsWith(productExchangeYYYYMMDD + "^"))
                        {
                            string str_v = Util.ReadString(section, key, "", path);
                            string[] strAry = str_v.Split(',');
                            for (int i = 0; i < comboBox_strategy.Items.Count; i++)
                            {
                                ComboBoxItem item = comboBox_strategy.Items[i] as ComboBoxItem;
                                if (strAry.Contains(i.ToString()))
                                {
                                    item.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }

                // This must run after the settings file has made items visible. Otherwise entries
                // permitted by the file would show again even with EnableCoverage set to "0". It
                // must also run before the first visible item is selected below, so a hidden
                // coverage strategy is never the one selected.
                string EnableCoverage = Func.GetAppGlobalPermanentData("EnableCoverage", "1");
                if (EnableCoverage == "0")
                {
                    foreach (ComboBoxItem item in comboBox_strategy.Items)
                    {
                        if (item.Content.ToString() == Func.GetResource("PositionAssembleSettingWindow.k01.7", "").ToString() ||
                            item.Content.ToString() == Func.GetResource("PositionAssembleSettingWindow.k01.8", "").ToString())
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                // The lowest-indexed visible item is selected, which raises SelectionChanged on
                // the strategy combo. If none is visible, the index stays at -1 from the reset
                // above.
                foreach (ComboBoxItem item in comboBox_strategy.Items)
                {
                    if (item.Visibility == Visibility.Visible)
                    {
                        item.IsSelected = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SelectSymbol1()
        {
            try
            {
                // Reads the account tag, strategy index and product tag from the three combos. A
                // missing one keeps its default of "" or -1, and the leg list is then only
                // cleared.
                string b_a_acc = "";
                int strategy = -1;
                ComboBoxItem item = comboBox_account.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    b_a_acc = item.Tag.ToString();
                }
                if (comboBox_strategy != null)
                {
                    strategy = comboBox_strategy.SelectedIndex;
                }
                ComboBoxItem comboboxitem_product = comboBox_product.SelectedItem as ComboBoxItem;
                string product = "";
                if(comboboxitem_product != null && comboboxitem_product.Tag != null)
                {
                    product = comboboxitem_product.Tag.ToString();
                }
                // The selected product's SetPRIADJ becomes the reference value. In the option-leg
                // branch a position qualifies only when its own SetPRIADJ equals it, or when both
                // are null or empty.
                InstrumentInfo info = Util.GetInstrumentInfo(product);
                string priadj1 = info.SetPRIADJ;

                if (comboBox_symbol1 != null)
                {                   
                    // Clearing the items raises the combo's SelectionChanged with nothing
                    // selected, so the leg-1 labels, the quantity limit and the second-leg list
                    // are reset too.
                    comboBox_symbol1.Items.Clear();                    
                }

                if (b_a_acc != "" && strategy >= 0)
                {
                    string callPut = "";
                    string longShort = "";
                    // Maps the strategy index to what the first leg must be. callPut is the
                    // required CallPut: "C", "P", "" for none, or "CP" for either. longShort picks
                    // the quantity field: "L" LongAvailable, "S" ShortAvailable, "C" Covered, or
                    // "LS" for both. Indices outside 0–13 leave both empty, and nothing is listed.
                    switch (strategy)
                    {
                        case 0:
                            callPut = "C";
                            longShort = "L";
                            break;
                        case 1:
                            callPut = "P";
                            longShort = "L";
                            break;
                        case 2:
                            callPut = "P";
                            longShort = "L";
                            break;
                        case 3:
                            callPut = "C";
                            longShort = "L";
                            break;
                        case 4:
                            callPut = "C";
                            longShort = "S";
                            break;
                        case 5:
                            // For strategy 5 the required CallPut depends on the product text: a
                            // tag containing ".DCE" asks for "P", any other asks for "C", both on
                            // the short side. SelectSymbol2 inverts the same test for the second
                            // leg.
                            if(product.Contains(".DCE"))
                            {
                                callPut = "P";
                                longShort = "S";
                            }
                            else
                            {
                                callPut = "C";
                                longShort = "S";
                            }
                            break;
                        case 6:
                            callPut = "C";
                            longShort = "S";
                            break;
                        case 7:
                            callPut = "C";
                            longShort = "C";
                            break;
                        case 8:
                            callPut = "";
                            longShort = "L";
                            break;
                        case 9:
                            callPut = "";
                            longShort = "LS";
                            break;
                        case 10:
                            callPut = "";
                            longShort = "LS";
                            break;
                        case 11:
                            callPut = "CP";
                            longShort = "S";
                            break;
                        case 12:
                            callPut = "CP";
                            longShort = "L";
                            break;
                        case 13:
                            callPut = "CP";
                            longShort = "L";
                            break;
                    }
                    // A non-empty callPut selects the option-leg branch, used by strategies 0–7
                    // and 11–13. Strategies 8–10 have callPut "" and use the branch further down.
                    if (callPut != "" && longShort != "")
                    {
                        foreach (PositionData pd in Common.list_all_position.ToList())
                        {
                            InstrumentInfo tempinfo = Util.GetInstrumentInfo(pd.Symbol);
                            string priadj2 = tempinfo.SetPRIADJ;
                            // Two empty SetPRIADJ values count as equal even if one is null and
                            // the other is "". Different non-empty values exclude the position.
                            if ((string.IsNullOrEmpty(priadj1) && string.IsNullOrEmpty(priadj2)) ||
                                (priadj1 == priadj2))
                            {
                                // StartsWith(product) accepts any symbol beginning with the
                                // product key. For example, product "X.Y.Z.W" accepts "X.Y.Z.W.V".
                                if (b_a_acc == pd.BrokerID + "-" + pd.Account && pd.Symbol.StartsWith(product))
                                {
                                    int qty = 0;
                                    if (longShort == "L")
                                        qty = pd.LongAvailable;
                                    else if (longShort == "S")
                                        qty = pd.ShortAvailable;
                                    else if (longShort == "C")
                                        qty = pd.Covered;
                                    // Strategy 13 also needs both long and short availability
                                    // above zero on the same position. The quantity listed is
                                    // still the long side.
                                    if ((strategy == 13 && (pd.LongAvailable > 0 && pd.ShortAvailable > 0)) ||
                                        (strategy != 13))
                                    {
                                        string[] symbolAry = pd.Symbol.Split('.');
                                        string product_only = symbolAry[0] + "." + symbolAry[1] + "." + symbolAry[2];
                                        // qty must be positive, so a position with nothing
                                        // available on the required side is not listed.
                                        if (list_product.Contains(product) && pd.IsShow && qty > 0)
                                        {
                                            bool isCallPut = false;
                                            // "CP" accepts a position whose CallPut is "C" or "P".
                                            // Any other callPut must match exactly.
                                            if (callPut == "CP" && (pd.CallPut == "C" || pd.CallPut == "P"))
                                                isCallPut = true;
                                            else if (pd.CallPut == callPut)
                                                isCallPut = true;
                                            if (isCallPut)
                                            {
                                                ComboBoxItem borkeraccountdary = new ComboBoxItem();
                                                borkeraccountdary.Tag = pd;
                                                // The leading sign records the side: "+" for
                                                // LongAvailable, "-" for ShortAvailable or Covered.
                                                // SetQtyMax parses the number back, and the leg-1
                                                // label and Btn_ok_Click read the sign, so the
                                                // "sign, quantity, space, product" format must be
                                                // kept. Example: "+3 " followed by the product text.
                                                if (longShort == "L")
                                                {
                                                    borkeraccountdary.Content = "+" + qty + " " + pd.Product;
                                                }
                                                else if (longShort == "S" || longShort == "C")
                                                {
                                                    borkeraccountdary.Content = "-" + qty + " " + pd.Product;
                                                }
                                                comboBox_symbol1.Items.Add(borkeraccountdary);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (longShort != "")
                    {
                        // Branch for strategies 8, 9 and 10. Unlike the option branch it compares
                        // no SetPRIADJ, and it requires the position's first four segments to
                        // equal the product exactly.
                        foreach (PositionData pd in Common.list_all_position.ToList())
                        {
                            if (b_a_acc == pd.BrokerID + "-" + pd.Account)
                            {
                                int qty = 0;
                                int qty_l = 0;
                                int qty_s = 0;
                                // For "LS" both sides are collected separately, each only when
                                // positive, so one position can yield a long item and a short
                                // item.
                                if (longShort == "LS")
                                {
                                    if (pd.LongAvailable > 0)
                                    {
                                        qty_l = pd.LongAvailable;
                                    }
                                    if (pd.ShortAvailable > 0)
                                    {
                                        qty_s = pd.ShortAvailable;
                                    }
                                }
                                else if (longShort == "L")
                                    qty = pd.LongAvailable;
                                else if (longShort == "S")
                                    qty = pd.ShortAvailable;
                                else if (longShort == "C")
                                    qty = pd.Covered;
                                string[] symbolAry = pd.Symbol.Split('.');
                                string product_only = symbolAry[0] + "." + symbolAry[1] + "." + symbolAry[2];
                                string productExchange = symbolAry[0] + "." + symbolAry[1] + "." + symbolAry[2] + "." + symbolAry[3];
                                string productExchangeYYYYMMDD = symbolAry[0] + "." + symbolAry[1] + "." + symbolAry[2] + "." + symbolAry[3];
                                string productExchangeYYYYMMDD1 = symbolAry[0] + "." + symbolAry[1] + "2." + symbolAry[2] + "." + symbolAry[3];
                                // Exact equality here, unlike the prefix test in the option
                                // branch: "X.Y.Z.W.V" qualifies for product "X.Y.Z.W" only through
                                // its first four segments.
                                if (productExchange == product)
                                {
                                    if (strategy == 9)//跨月價差
                                    {
                                        // Strategy 9 gives each visible position without CallPut
                                        // up to two entries sharing the same Tag. Example: long 2
                                        // and short 1 give "+2 Product" and "-1 Product".
                                        if (pd.IsShow && (qty_l > 0 || qty_s > 0) && pd.CallPut == "" && longShort == "LS")
                                        {
                                            if (qty_l > 0)
                                            {
                                                ComboBoxItem borkeraccountdary = new ComboBoxItem();
                                                borkeraccountdary.Tag = pd;                                                
                                                borkeraccountdary.Content = "+" + qty_l + " " + pd.Product;                                                
                                                comboBox_symbol1.Items.Add(borkeraccountdary);
                                            }
                                            if (qty_s > 0)
                                            {
                                                ComboBoxItem borkeraccountdary = new ComboBoxItem();
                                                borkeraccountdary.Tag = pd;                                                
                                                borkeraccountdary.Content = "-" + qty_s + " " + pd.Product;                                                
                                                comboBox_symbol1.Items.Add(borkeraccountdary);
                                            }
                                        }
                                    }
                                    else if (strategy == 10)//跨市場價差
                                    {
                                        // Strategy 10 lists a position only if the settings file
                                        // has a dated key for its product that names this
                                        // strategy.
                                        if (pd.IsShow && (qty_l > 0 || qty_s > 0) && pd.CallPut == "")
                                        {
                                            string path = Prop.AppRootPath + "CombPositionStrategySetting.ini";
                                            if (!System.IO.File.Exists(path))
                                            {
                                                path = Prop.AppManagerPath + "CombPositionStrategySetting.ini";
                                            }
                                            if (System.IO.File.Exists(path))
                                            {
                                                string[] keyAry = Util.ReadKeys(symbolAry[2], path);
                                                if (keyAry != null)
                                                {
                                                    foreach (string key in keyAry)
                                                    {
                                                        // The key must start with the "2"-marked prefix plus
                                                        // "^", and its value must contain the text "10". The
                                                        // value test is a substring search, so "1,10"
                                                        // qualifies; FilterStrategy instead splits the value
                                                        // on commas.
                                                        if (key.StartsWith(productExchangeYYYYMMDD1 + "^"))
                                                        {
                                                            string str_v = Util.ReadString(symbolAry[2], key, "", path);
                                                            if (str_v.Contains(strategy.ToString()) && longShort == "LS")
                                                            {
                                                                bool isAdd = false;
                                                                if (qty_l > 0)
                                                                {
                                                                    ComboBoxItem borkeraccountdary = new ComboBoxItem();
                                                                    borkeraccountdary.Tag = pd;                                                                    
                                                                    borkeraccountdary.Content = "+" + qty_l + " " + pd.Product;                                                                    
                                                                    comboBox_symbol1.Items.Add(borkeraccountdary);
                                                                    isAdd = true;
                                                                }
                                                                if (qty_s > 0)
                                                                {
                                                                    ComboBoxItem borkeraccountdary = new ComboBoxItem();
                                                                    borkeraccountdary.Tag = pd;
                                                                    
                                                                    borkeraccountdary.Content = "-" + qty_s + " " + pd.Product;                                                                    
                                                                    comboBox_symbol1.Items.Add(borkeraccountdary);
                                                                    isAdd = true;
                                                                }
                                                                // Once a matching key has produced entries, the key
                                                                // loop stops, so one position is listed once even
                                                                // when several keys match.
                                                                if (isAdd)
                                                                    break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }                                    
                                    else if (list_product.Contains(product) && pd.IsShow && qty > 0 && pd.CallPut == "")
                                    {
                                        // Strategy 8 arrives here. It adds one "+LongAvailable"
                                        // entry for each visible position without CallPut whose
                                        // product is in list_product and whose long quantity is
                                        // positive.
                                        ComboBoxItem borkeraccountdary = new ComboBoxItem();
                                        borkeraccountdary.Tag = pd;
                                        if (longShort == "L")
                                        {
                                            borkeraccountdary.Content = "+" + qty + " " + pd.Product;
                                        }
                                        else if (longShort == "S" || longShort == "C")
                                        {
                                            borkeraccountdary.Content = "-" + qty + " " + pd.Product;
                                        }
                                        comboBox_symbol1.Items.Add(borkeraccountdary);
                                    }                                    
                                }
                            }
                        }
                    }
                              
                    // Selecting the first leg raises its SelectionChanged, which fills the leg-1
                    // labels, sets the quantity limit and builds the second-leg list.
                    if(comboBox_symbol1.Items.Count > 0)
                    {
                        comboBox_symbol1.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SelectSymbol2()
        {
            try
            {
                // Second-leg candidates are chosen relative to pd1, the position stored in the
                // selected first-leg item's Tag.
                string b_a_acc = "";
                int strategy = -1;
                PositionData pd1 = null;
                ComboBoxItem item = comboBox_account.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    b_a_acc = item.Tag.ToString();
                }
                if (comboBox_strategy != null)
                {
                    strategy = comboBox_strategy.SelectedIndex;
                }
                ComboBoxItem comboboxitem_symbol1 = comboBox_symbol1.SelectedItem as ComboBoxItem;
                if (comboboxitem_symbol1 != null && comboboxitem_symbol1.Tag != null)
                {
                    pd1 = comboboxitem_symbol1.Tag as PositionData;
                }
                if (comboBox_symbol2 != null)
                {
                    // The list is cleared before the pd1 test, so a missing first leg always
                    // leaves an empty second-leg list.
                    comboBox_symbol2.Items.Clear();
                }

                if (pd1 == null)
                    return;

                // pd1's SetPRIADJ is the reference for the strike-matching branch, compared the
                // same way SelectSymbol1 compares the product's value.
                InstrumentInfo info = Util.GetInstrumentInfo(pd1.Symbol);
                string priadj = info.SetPRIADJ;

                if (b_a_acc != "" && strategy >= 0 && pd1 != null)
                {
                    string callPut = "";
                    string longShort = "";
                    string strike = "";
                    // Maps the strategy to what the second leg must be. strike compares pd2's
                    // strike with pd1's: "H" keeps only higher, "L" only lower, "E" only equal
                    // strikes. "-" marks strategy 13, which matches by symbol instead. Strategies
                    // 6 and 7 have no case, so nothing is listed, matching their single-leg
                    // handling.
                    switch (strategy)
                    {
                        case 0:
                            callPut = "C";
                            longShort = "S";
                            strike = "H";
                            break;
                        case 1:
                            callPut = "P";
                            longShort = "S";
                            strike = "L";
                            break;
                        case 2:
                            callPut = "P";
                            longShort = "S";
                            strike = "H";
                            break;
                        case 3:
                            callPut = "C";
                            longShort = "S";
                            strike = "L";
                            break;
                        case 4:
                            callPut = "P";
                            longShort = "S";
                            strike = "E";
                            break;
                        case 5:
                            // Strategy 5 reads the product tag again. With ".DCE" the second leg
                            // is a "C" with a higher strike, otherwise a "P" with a lower strike.
                            // Combined with SelectSymbol1's choice, the two legs always differ in
                            // CallPut.
                            ComboBoxItem comboitem = comboBox_product.SelectedItem as ComboBoxItem;
                            string product = comboitem.Tag.ToString();
                            if (product.Contains(".DCE"))
                            {
                                callPut = "C";
                                longShort = "S";
                                strike = "H";
                            }
                            else
                            {
                                callPut = "P";
                                longShort = "S";
                                strike = "L";
                            }
                            break;
                        case 8:
                            callPut = "";
                            longShort = "S";
                            break;
                        case 9:
                            callPut = "";
                            longShort = "LS";
                            break;
                        case 10:
                            callPut = "";
                            longShort = "LS";
                            break;
                        // For strategies 11 and 12 the side depends on pd1.CallPut. If it is
                        // neither "C" nor "P", longShort stays empty and no second leg is listed.
                        // strike stays empty, so these strategies use the lower branch.
                        case 11:
                            callPut = "";
                            if (pd1.CallPut == "C")
                            {
                                longShort = "L";
                            }
                            else if (pd1.CallPut == "P")
                            {
                                longShort = "S";
                            }
                            break;
                        case 12:
                            callPut = "";
                            if (pd1.CallPut == "C")
                            {
                                longShort = "S";
                            }
                            else if (pd1.CallPut == "P")
                            {
                                longShort = "L";
                            }
                            break;
                        case 13:
                            callPut = "CP";
                            longShort = "S";
                            strike = "-";
                            break;
                    }
                    // With callPut, longShort and strike all set, meaning strategies 0–5 and 13,
                    // the strike-matching branch runs. Strategies 8–12 leave strike or callPut
                    // empty and fall to the branch below.
                    if (callPut != "" && longShort != "" && strike != "")
                    {
                        foreach (PositionData pd2 in Common.list_all_position.ToList())
                        {
                            InstrumentInfo info2 = Util.GetInstrumentInfo(pd2.Symbol);
                            string priadj2 = info2.SetPRIADJ;
                            // A candidate must share pd1's SetPRIADJ, or both values must be null
                            // or empty, and it must belong to the selected account.
                            if((string.IsNullOrEmpty(priadj) && string.IsNullOrEmpty(priadj2)) ||
                               (priadj == priadj2))
                            {
                                if (b_a_acc == pd2.BrokerID + "-" + pd2.Account)
                                {
                                    int qty = 0;
                                    if (longShort == "L")
                                        qty = pd2.LongAvailable;
                                    else if (longShort == "S")
                                        qty = pd2.ShortAvailable;
                                    string[] symbolAry = pd2.Symbol.Split('.');
                                    string productExchange = symbolAry[0] + "." + symbolAry[1] + "." + symbolAry[2] + "." + symbolAry[3];
                                    string product_only = symbolAry[0] + "." + symbolAry[1] + "." + symbolAry[2];
                                    // Strategy 13 pairs the first leg with positions of the same
                                    // symbol, pd1's own position included, shown as
                                    // "-ShortAvailable". No availability test is made here;
                                    // SelectSymbol1 already required both sides above zero for
                                    // this strategy.
                                    if (strategy == 13)
                                    {
                                        if (pd2.Symbol == pd1.Symbol)
                                        {
                                            ComboBoxItem borkeraccountdary = new ComboBoxItem();
                                            borkeraccountdary.Tag = pd2;
                                            if (longShort == "L")
                                            {
                                                borkeraccountdary.Content = "+" + qty + " " + pd2.Product;
                                            }
                                            else if (longShort == "S")
                                            {
                                                borkeraccountdary.Content = "-" + qty + " " + pd2.Product;
                                            }
                                            comboBox_symbol2.Items.Add(borkeraccountdary);
                                        }
                                    }
                                    else if (list_product.Contains(productExchange) && pd2.IsShow && qty > 0 && pd2.CallPut == callPut && pd2 != pd1 &&
                                       pd2.Underlying == pd1.Underlying && pd2.Month == pd1.Month)
                                    {
                                        // The remaining candidates must be visible, have a
                                        // positive quantity on the required side, carry exactly
                                        // the required CallPut, be a different position object,
                                        // and share pd1's Underlying and Month.
                                        decimal strckprice1;
                                        decimal strckprice2;
                                        // A strike that fails to parse counts as 0. Example: pd1
                                        // at 100 and pd2 at 105 is kept under "H", skipped under
                                        // "L" and skipped under "E".
                                        decimal.TryParse(pd1.StrikePrice, out strckprice1);
                                        decimal.TryParse(pd2.StrikePrice, out strckprice2);

                                        if (strike == "H")
                                        {
                                            if (strckprice1 >= strckprice2)
                                                continue;
                                        }
                                        else if (strike == "L")
                                        {
                                            if (strckprice1 <= strckprice2)
                                                continue;
                                        }
                                        else if (strike == "E")
                                        {
                                            if (strckprice1 != strckprice2)
                                                continue;
                                        }

                                        // Point values must be equal after parsing. Two
                                        // unparseable values both become 0 and pass.
                                        decimal pointValue1;
                                        decimal pointValue2;
                                        string str_temp1 = Util.GetInstrumentInfo(pd1.Symbol).PointValue;
                                        string str_temp2 = Util.GetInstrumentInfo(pd2.Symbol).PointValue;
                                        decimal.TryParse(str_temp1, out pointValue1);
                                        decimal.TryParse(str_temp2, out pointValue2);
                                        if (pointValue1 == pointValue2)
                                        {
                                            ComboBoxItem borkeraccountdary = new ComboBoxItem();
                                            borkeraccountdary.Tag = pd2;
                                            if (longShort == "L")
                                            {
                                                borkeraccountdary.Content = "+" + qty + " " + pd2.Product;
                                            }
                                            else if (longShort == "S")
                                            {
                                                borkeraccountdary.Content = "-" + qty + " " + pd2.Product;
                                            }
                                            comboBox_symbol2.Items.Add(borkeraccountdary);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (longShort != "")
                    {
                        // Branch for strategies 8–12. The position must belong to the selected
                        // account. Which side's quantity is read depends on longShort, with "LS"
                        // collecting both.
                        foreach (PositionData pd2 in Common.list_all_position.ToList())
                        {
                            if (b_a_acc == pd2.BrokerID + "-" + pd2.Account)
                            {
                                int qty = 0;
                                int qty_l = 0;
                                int qty_s = 0;
                                if (longShort == "LS")
                                {
                                    if (pd2.LongAvailable > 0)
                                    {
                                        qty_l = pd2.LongAvailable;
                                    }
                                    if (pd2.ShortAvailable > 0)
                                    {
                                        qty_s = pd2.ShortAvailable;
                                    }
                                }
                                else if (longShort == "L")
                                    qty = pd2.LongAvailable;
                                else if (longShort == "S")
                                    qty = pd2.ShortAvailable;
                                string[] symbolAry = pd2.Symbol.Split('.');
                                string productExchange = symbolAry[0] + "." + symbolAry[1] + "." + symbolAry[2] + "." + symbolAry[3];
                                string product_only = symbolAry[0] + "." + symbolAry[1] + "." + symbolAry[2];
                                // Keys built from pd1's symbol. For pd1 "X.Y.Z.W" the dated prefix
                                // is "X.Y2.Z.W", which strategy 10 extends with the candidate's
                                // fourth segment.
                                string[] symbolAry1 = pd1.Symbol.Split('.');
                                string productExchange1 = symbolAry1[0] + "." + symbolAry1[1] + "." + symbolAry1[2] + "." + symbolAry1[3];
                                string productExchangeYYYYMMDD1 = symbolAry1[0] + "." + symbolAry1[1] + "2." + symbolAry1[2] + "." + symbolAry1[3];
                                // Strategy 9 pairs pd1 with a visible position without CallPut on
                                // the same Exchange and with the same fourth segment, but in a
                                // different Month.
                                if (strategy == 9) // 跨月價差
                                {
                                    if (pd2.IsShow && pd2.CallPut == "" && pd2.Exchange == pd1.Exchange && symbolAry[3] == symbolAry1[3] && pd2.Month != pd1.Month)
                                    {
                                        int m1 = 0;
                                        int m2 = 0;
                                        // Both months must parse as integers, and the candidate's
                                        // month must be strictly greater, so the second leg is
                                        // always the later one. Example: pd1.Month 5 with
                                        // pd2.Month 7 qualifies; 7 with 5 does not.
                                        if (int.TryParse(pd1.Month, out m1) && int.TryParse(pd2.Month, out m2) && m1 < m2)
                                        {
                                            // The second leg takes the opposite side from the
                                            // first leg's sign. After a "+" first leg the
                                            // candidate needs ShortAvailable and is shown with
                                            // "-", and the reverse after a "-" first leg.
                                            if ((comboboxitem_symbol1.Content.ToString().StartsWith("+")) && qty_s > 0)
                                            {
                                                ComboBoxItem symbolItem = new ComboBoxItem();
                                                symbolItem.Tag = pd2;
                                                symbolItem.Content = "-" + qty_s + " " + pd2.Product;
                                                comboBox_symbol2.Items.Add(symbolItem);
                                            }
                                            else if ((comboboxitem_symbol1.Content.ToString().StartsWith("-")) && qty_l > 0)
                                            {
                                                ComboBoxItem symbolItem = new ComboBoxItem();
                                                symbolItem.Tag = pd2;
                                                symbolItem.Content = "+" + qty_l + " " + pd2.Product;
                                                comboBox_symbol2.Items.Add(symbolItem);
                                            }
                                        }
                                    }
                                }
                                else if (strategy == 10)//跨市場價差
                                {
                                    if (pd2.IsShow && pd2.CallPut == "")
                                    {
                                        string path = Prop.AppRootPath + "CombPositionStrategySetting.ini";
                                        if (!System.IO.File.Exists(path))
                                        {
                                            path = Prop.AppManagerPath + "CombPositionStrategySetting.ini";
                                        }
                                        if (System.IO.File.Exists(path))
                                        {
                                            // Strategy 10 reads the section named by pd1's third
                                            // segment and tests every key whose value contains
                                            // "10".
                                            string[] keyAry = Util.ReadKeys(symbolAry1[2], path);
                                            foreach (string key in keyAry)
                                            {
                                                string str_v = Util.ReadString(symbolAry1[2], key, "", path);
                                                if (str_v.Contains(strategy.ToString()))
                                                {
                                                    // The key must be exact. Example: pd1 "X.Y.Z.W" with
                                                    // candidate "X.Y.Z.V" needs key "X.Y2.Z.W^V" in
                                                    // section "Z". The side is again opposite to the
                                                    // first leg's sign.
                                                    if (key == productExchangeYYYYMMDD1 + "^" + symbolAry[3])
                                                    {
                                                        if ((comboboxitem_symbol1.Content.ToString().StartsWith("+")) && qty_s > 0)
                                                        {
                                                            ComboBoxItem symbolItem = new ComboBoxItem();
                                                            symbolItem.Tag = pd2;
                                                            symbolItem.Content = "-" + qty_s + " " + pd2.Product;
                                                            comboBox_symbol2.Items.Add(symbolItem);
                                                        }
                                                        else if ((comboboxitem_symbol1.Content.ToString().StartsWith("-")) && qty_l > 0)
                                                        {
                                                            ComboBoxItem symbolItem = new ComboBoxItem();
                                                            symbolItem.Tag = pd2;
                                                            symbolItem.Content = "+" + qty_l + " " + pd2.Product;
                                                            comboBox_symbol2.Items.Add(symbolItem);
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                                else if (list_product.Contains(productExchange) && pd2.IsShow && qty > 0 && pd2.CallPut == "" &&
                                    pd2.Exchange == pd1.Exchange)
                                {
                                    // Reached for strategies 8, 11 and 12 by visible positions
                                    // without CallPut, on pd1's Exchange, with a listed product
                                    // and a positive quantity. Strategy 8 may pair pd1 with
                                    // itself; the others need a different position.
                                    if (strategy == 8 || pd2 != pd1)
                                    {
                                        bool isAdd = false;
                                        if (strategy == 8)//跨商品價差
                                        {
                                            // Strategy 8 needs the same fourth segment and the
                                            // same Month as pd1.
                                            if (symbolAry[3] == symbolAry1[3] && pd2.Month == pd1.Month)
                                            {
                                                isAdd = true;
                                            }
                                        }
                                        else if (strategy == 10)//跨市場價差
                                        {
                                            if (symbolAry[3] != symbolAry1[3] && pd2.Month == pd1.Month)
                                            {
                                                isAdd = true;
                                            }
                                        }
                                        else if(strategy == 11 || strategy == 12)
                                        {
                                            // Strategies 11 and 12 need the candidate's Symbol to
                                            // equal pd1.Underlying.
                                            if(pd1.Underlying == pd2.Symbol)
                                            {
                                                isAdd = true;
                                            }
                                        }

                                        if (isAdd)
                                        {
                                            ComboBoxItem borkeraccountdary = new ComboBoxItem();
                                            borkeraccountdary.Tag = pd2;
                                            // The sign follows longShort, as in SelectSymbol1, so
                                            // SetQtyMax and the labels can read it back.
                                            if (longShort == "L")
                                            {
                                                borkeraccountdary.Content = "+" + qty + " " + pd2.Product;
                                            }
                                            else if (longShort == "S")
                                            {
                                                borkeraccountdary.Content = "-" + qty + " " + pd2.Product;
                                            }
                                            comboBox_symbol2.Items.Add(borkeraccountdary);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Selecting the first second leg raises that combo's SelectionChanged, which
                    // fills the leg-2 labels and recalculates the quantity limit.
                    if (comboBox_symbol2.Items.Count > 0)
                    {
                        comboBox_symbol2.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ComboBox_symbol1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem comboboxitem_symbol1 = comboBox_symbol1.SelectedItem as ComboBoxItem;
                if (comboboxitem_symbol1 != null && comboboxitem_symbol1.Tag != null)
                {
                    // Shows the point value, CallPut and side of the chosen first leg. The side
                    // comes from the sign of the item text, not from the position's quantities.
                    PositionData pd = comboboxitem_symbol1.Tag as PositionData;
                    string str_pointValue = Util.GetInstrumentInfo(pd.Symbol).PointValue;
                    text_symbolinfo1.Text = Func.GetResource("PositionAssembleSettingWindow.k03", "PointValue:").ToString();
                    text_pointValue1.Text = str_pointValue;
                    // A call is painted with the OM_FG_Up brush and a put with OM_FG_Down.
                    // Anything else gets blank filler text and keeps its previous foreground.
                    if (pd.CallPut == "C")
                    {
                        text_callPut1.Text = Func.GetResource("PositionAssembleSettingWindow.k04", "Call").ToString();
                        text_callPut1.Foreground = Func.GetResource("OM_FG_Up") as SolidColorBrush;
                    }
                    else if (pd.CallPut == "P")
                    {
                        text_callPut1.Text = Func.GetResource("PositionAssembleSettingWindow.k05", "Put").ToString();
                        text_callPut1.Foreground = Func.GetResource("OM_FG_Down") as SolidColorBrush;
                    }
                    else
                    {
                        text_callPut1.Text = "　　";
                    }
                    if (comboboxitem_symbol1.Content.ToString().StartsWith("+"))
                    {
                        text_longShort1.Text = Func.GetResource("PositionAssembleSettingWindow.k06", "Long").ToString();
                        text_longShort1.Foreground = Func.GetResource("OM_FG_Up") as SolidColorBrush;
                    }
                    else
                    {
                        text_longShort1.Text = Func.GetResource("PositionAssembleSettingWindow.k07", "Short").ToString();
                        text_longShort1.Foreground = Func.GetResource("OM_FG_Down") as SolidColorBrush;
                    }
                    // The leg-1 strike label is the opposite of what SelectSymbol2 requires of leg
                    // 2. For strategy 0, leg 1 shows Low while leg 2 must have a higher strike
                    // ("H"). Strategy 5 mirrors the ".DCE" test used for the legs.
                    switch (comboBox_strategy.SelectedIndex)
                    {
                        case 0: text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString(); break;
                        case 1: text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString(); break;
                        case 2: text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString(); break;
                        case 3: text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString(); break;
                        case 4: text_strikePrice1.Text = "　　　　"; break;
                        case 5:
                            if (pd.Symbol.Contains(".DCE."))
                                text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString();
                            else
                                text_strikePrice1.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString(); break;
                        case 6: text_strikePrice1.Text = "　　　　"; break;
                        case 7: text_strikePrice1.Text = "　　　　"; break;
                        case 8: text_strikePrice1.Text = "　　　　"; break;
                        case 9: text_strikePrice1.Text = "　　　　"; break;
                        case 10: text_strikePrice1.Text = "　　　　"; break;
                        case 11: text_strikePrice1.Text = "　　　　"; break;
                        case 12: text_strikePrice1.Text = "　　　　"; break;
                        case 13: text_strikePrice1.Text = "　　　　"; break;
                            
                    }
                }
                else
                {
                    // With no first leg, every leg-1 label is emptied.
                    text_symbolinfo1.Text = "";
                    text_pointValue1.Text = "";
                    text_callPut1.Text = "";
                    text_longShort1.Text = "";
                    text_strikePrice1.Text = "";
                }
                // SetQtyMax runs before SelectSymbol2 rebuilds the second-leg list. Refilling that
                // list changes its selection, so ComboBox_symbol2_SelectionChanged recalculates
                // the limit once a second leg is chosen or cleared.
                SetQtyMax();

                SelectSymbol2();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ComboBox_symbol2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                PositionData pd1 = null;
                ComboBoxItem comboboxitem_symbol1 = comboBox_symbol1.SelectedItem as ComboBoxItem;
                if (comboboxitem_symbol1 != null && comboboxitem_symbol1.Tag != null)
                {
                    pd1 = comboboxitem_symbol1.Tag as PositionData;
                }

                // The leg-2 labels are filled the same way as leg 1's, from the selected
                // second-leg item.
                ComboBoxItem comboboxitem_symbol2 = comboBox_symbol2.SelectedItem as ComboBoxItem;
                if (comboboxitem_symbol2 != null && comboboxitem_symbol2.Tag != null)
                {
                    PositionData pd = comboboxitem_symbol2.Tag as PositionData;
                    string str_pointValue = Util.GetInstrumentInfo(pd.Symbol).PointValue;
                    text_symbolinfo2.Text = Func.GetResource("PositionAssembleSettingWindow.k03", "PointValue:").ToString();
                    text_pointValue2.Text = str_pointValue;
                    if (pd.CallPut == "C")
                    {
                        text_callPut2.Text = Func.GetResource("PositionAssembleSettingWindow.k04", "Call").ToString();
                        text_callPut2.Foreground = Func.GetResource("OM_FG_Up") as SolidColorBrush;
                    }
                    else if (pd.CallPut == "P")
                    {
                        text_callPut2.Text = Func.GetResource("PositionAssembleSettingWindow.k05", "Put").ToString();
                        text_callPut2.Foreground = Func.GetResource("OM_FG_Down") as SolidColorBrush;
                    }
                    else
                    {
                        text_callPut2.Text = "　　";
                    }
                    if (comboboxitem_symbol2.Content.ToString().StartsWith("+"))
                    {
                        text_longShort2.Text = Func.GetResource("PositionAssembleSettingWindow.k06", "Long").ToString();
                        text_longShort2.Foreground = Func.GetResource("OM_FG_Up") as SolidColorBrush;
                    }
                    else
                    {
                        text_longShort2.Text = Func.GetResource("PositionAssembleSettingWindow.k07", "Short").ToString();
                        text_longShort2.Foreground = Func.GetResource("OM_FG_Down") as SolidColorBrush;
                    }
                    // Leg-2 strike labels mirror leg 1's: strategy 0 shows High here and Low for
                    // leg 1. Strategies 6 and 7 blank every leg-2 label because they use no second
                    // leg.
                    switch (comboBox_strategy.SelectedIndex)
                    {
                        case 0: text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString(); break;
                        case 1: text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString(); break;
                        case 2: text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString(); break;
                        case 3: text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString(); break;
                        case 4: text_strikePrice2.Text = "　　　　"; break;
                        case 5:
                            if (pd.Symbol.Contains(".DCE."))
                                text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k08", "High").ToString();
                            else
                                text_strikePrice2.Text = Func.GetResource("PositionAssembleSettingWindow.k09", "Low").ToString(); break;
                        case 6:
                            text_symbolinfo2.Text = "";
                            text_pointValue2.Text = "";
                            text_callPut2.Text = "";
                            text_longShort2.Text = "";
                            text_strikePrice2.Text = "";
                            break;
                        case 7: 
                            text_symbolinfo2.Text = "";
                            text_pointValue2.Text = "";
                            text_callPut2.Text = "";
                            text_longShort2.Text = "";
                            text_strikePrice2.Text = ""; 
                            break;
                        case 8: text_strikePrice2.Text = "　　　　"; break;
                        case 9: text_strikePrice2.Text = "　　　　"; break;
                        case 10: text_strikePrice2.Text = "　　　　"; break;
                        case 11: text_strikePrice2.Text = "　　　　"; break;
                    }
                }
                else
                {
                    text_symbolinfo2.Text = "";
                    text_pointValue2.Text = "";
                    text_callPut2.Text = "";
                    text_longShort2.Text = "";
                    text_strikePrice2.Text = "";
                }
                // Any second-leg change alters the quantity limit, so the limit is recalculated
                // here.
                SetQtyMax();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SetQtyMax()
        {
            try
            {
                // Quantities are read back from the item text, not from the positions. "-7
                // Product" splits on spaces to "-7", parses to -7 and becomes 7 after Math.Abs.
                // Text that does not parse leaves 0.
                int qty1 = 0;
                int qty2 = 0;
                PositionData pd1 = null;
                ComboBoxItem comboboxitem_symbol1 = comboBox_symbol1.SelectedItem as ComboBoxItem;
                if (comboboxitem_symbol1 != null && comboboxitem_symbol1.Tag != null)
                {
                    string str_v = comboboxitem_symbol1.Content.ToString();
                    string[] valAry = str_v.Split(' ');
                    int.TryParse(valAry[0], out qty1);
                    qty1 = Math.Abs(qty1);
                }
                PositionData pd2 = null;
                ComboBoxItem comboboxitem_symbol2 = comboBox_symbol2.SelectedItem as ComboBoxItem;
                if (comboboxitem_symbol2 != null && comboboxitem_symbol2.Tag != null)
                {
                    string str_v = comboboxitem_symbol2.Content.ToString();
                    string[] valAry = str_v.Split(' ');
                    int.TryParse(valAry[0], out qty2);
                    qty2 = Math.Abs(qty2);
                }

                int strategy = comboBox_strategy.SelectedIndex;
                // Strategies 6 and 7 need only the first leg, so its quantity alone sets the
                // limit. Example: qty1 5 gives Maximum 5 and Value 5.
                if(strategy == 6 || strategy == 7)// 單商品選擇權賣方
                {
                    if(qty1 > 0)
                    {
                        intUpDown_qty.IsEnabled = true;
                        intUpDown_qty.Maximum = 1;
                        intUpDown_qty.Maximum = qty1;
                        intUpDown_qty.Value = intUpDown_qty.Maximum;
                        btn_ok.IsEnabled = true;
                    }
                    else
                    {
                        intUpDown_qty.IsEnabled = false;
                        intUpDown_qty.Maximum = 0;
                        intUpDown_qty.Maximum = 0;
                        intUpDown_qty.Value = 0;
                        btn_ok.IsEnabled = false;
                    }
                }
                else
                {
                    // Other strategies need both legs, and the limit is the smaller quantity.
                    // Example: qty1 7 and qty2 4 give Maximum 4 and Value 4. A zero on either side
                    // disables the box and the OK button.
                    if (qty1 > 0 && qty2 > 0)
                    {
                        intUpDown_qty.IsEnabled = true;
                        intUpDown_qty.Maximum = 1;
                        intUpDown_qty.Maximum = Math.Min(qty1, qty2);
                        intUpDown_qty.Value = intUpDown_qty.Maximum;
                        btn_ok.IsEnabled = true;
                    }
                    else
                    {
                        // Disabling also sets Maximum and Value to 0, and the 0 value later stops
                        // Btn_ok_Click from sending.
                        intUpDown_qty.IsEnabled = false;
                        intUpDown_qty.Maximum = 0;
                        intUpDown_qty.Maximum = 0;
                        intUpDown_qty.Value = 0;
                        btn_ok.IsEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both legs are taken from item tags. For single-leg strategies pd2 may stay null.
                PositionData pd1 = null;
                ComboBoxItem comboboxitem_symbol1 = comboBox_symbol1.SelectedItem as ComboBoxItem;
                if (comboboxitem_symbol1 != null && comboboxitem_symbol1.Tag != null)
                {
                    pd1 = comboboxitem_symbol1.Tag as PositionData;
                }
                PositionData pd2 = null;
                ComboBoxItem comboboxitem_symbol2 = comboBox_symbol2.SelectedItem as ComboBoxItem;
                if (comboboxitem_symbol2 != null && comboboxitem_symbol2.Tag != null)
                {
                    pd2 = comboboxitem_symbol2.Tag as PositionData;
                }
                int strategy = comboBox_strategy.SelectedIndex;
                // Every early return leaves the window open and sends nothing. A strategy of -1
                // and missing legs are only logged at INFO level.
                if (strategy < 0)
                {
                    Func.SystemLogger(LogStatus.INFO, this, "[Btn_ok_Click] strategy<0 strategy=" + strategy);
                    return;
                }
                else if (strategy == 6 || strategy == 7) // 單商品選擇權賣方
                {
                    if (pd1 == null)
                    {
                        Func.SystemLogger(LogStatus.INFO, this, "[Btn_ok_Click] pd1 is null strategy=" + strategy);
                        return;
                    }
                }
                else
                {
                    if (pd1 == null || pd2 == null)
                    {
                        Func.SystemLogger(LogStatus.INFO, this, "[Btn_ok_Click] pd1 & pd2 are null strategy=" + strategy);
                        return;
                    }
                }
                string param = "";
                // The request is addressed to pd1's own BrokerID-Account. The leg filters only
                // list positions of the selected account, so both legs share it.
                string b_a_acc = pd1.BrokerID + "-" + pd1.Account;
                // Strategies 0–3, 8 and 13 send SIDEA=1 and SIDEB=2, while 4 and 5 send 2 and 2.
                // Strategies 6 and 7 send a single SYMBOL with SIDE 2 or 1.
                switch (strategy)
                {
                    case 0:
                        if (pd1 == null || pd2 == null) return;
                        param = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=1&SIDEB=2";
                        break;
                    case 1:
                        if (pd1 == null || pd2 == null) return;
                        param = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=1&SIDEB=2";
                        break;
                    case 2:
                        if (pd1 == null || pd2 == null) return;
                        param = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=1&SIDEB=2";
                        break;
                    case 3:
                        if (pd1 == null || pd2 == null) return;
                        param = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=1&SIDEB=2";
                        break;
                    case 4:
                        if (pd1 == null || pd2 == null) return;
                        param = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=2&SIDEB=2";
                        break;
                    case 5:
                        if (pd1 == null || pd2 == null) return;
                        param = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=2&SIDEB=2";
                        break;
                    case 6:
                        if (pd1 == null) return;
                        param = "SYMBOL=" + pd1.Symbol + "&SIDE=2";
                        break;
                    case 7:
                        if (pd1 == null) return;
                        param = "SYMBOL=" + pd1.Symbol + "&SIDE=1";
                        break;
                    case 8:
                        if (pd1 == null || pd2 == null) return;
                        param = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=1&SIDEB=2";
                        break;
                    case 9:
                        if (pd1 == null || pd2 == null) return;
                        {
                            // For strategies 9 and 10 the sides follow the first leg's sign: "+"
                            // gives SIDEA=1, SIDEB=2, and "-" gives 2 and 1.
                            int sidea = 0;
                            int sideb = 0;
                            if (comboboxitem_symbol1.Content.ToString().StartsWith("+"))
                            {
                                sidea = 1;
                                sideb = 2;
                            }
                            else if (comboboxitem_symbol1.Content.ToString().StartsWith("-"))
                            {
                                sidea = 2;
                                sideb = 1;
                            }
                            param = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=" + sidea + "&SIDEB=" + sideb;
                        }
                        break;
                    case 10:
                        if (pd1 == null || pd2 == null) return;
                        {
                            int sidea = 0;
                            int sideb = 0;
                            if (comboboxitem_symbol1.Content.ToString().StartsWith("+"))
                            {
                                sidea = 1;
                                sideb = 2;
                            }
                            else if (comboboxitem_symbol1.Content.ToString().StartsWith("-"))
                            {
                                sidea = 2;
                                sideb = 1;
                            }
                            param = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=" + sidea + "&SIDEB=" + sideb;
                        }
                        break;
                    case 11: //可轉單邊保護多
                        if (pd1 == null || pd2 == null)
                        {
                            return;
                        }
                        // For strategies 11 and 12 the sides depend on pd1.CallPut. Strategy 11
                        // sends 2/1 for "C" and 2/2 for "P"; strategy 12 sends 1/2 for "C" and 1/1
                        // for "P".
                        if (pd1.CallPut == "C")
                        {
                            param = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=2&SIDEB=1";
                        }
                        else if (pd1.CallPut == "P")
                        {
                            param = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=2&SIDEB=2";
                        }
                        break;
                    case 12: //可轉單邊保護空
                        if (pd1 == null || pd2 == null)
                        {
                            return;
                        }
                        if (pd1.CallPut == "C")
                        {
                            param = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=1&SIDEB=2";
                        }
                        else if (pd1.CallPut == "P")
                        {
                            param = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=1&SIDEB=1";
                        }
                        break;
                    case 13:
                        if (pd1 == null || pd2 == null) return;                        
                        param = "SYMBOLA=" + pd1.Symbol + "&SYMBOLB=" + pd2.Symbol + "&SIDEA=1&SIDEB=2";
                        break;
                }
                // OPTCOMB_CODE is the strategy index plus one. Example: strategy 0 with volume 3
                // yields
                // "SYMBOLA=<leg1>&SYMBOLB=<leg2>&SIDEA=1&SIDEB=2&VOLUME=3&ACTIONTYPE=1&OPTCOMB_CODE=1",
                // followed by the hedge flags.
                param += "&VOLUME=" + intUpDown_qty.Value + "&ACTIONTYPE=1&OPTCOMB_CODE=" + (strategy + 1);
                // HedgeFlag2 is appended only when a second leg exists, so single-leg requests
                // carry one flag.
                param += "&HedgeFlag=" + pd1.HedgeFlag;
                if (pd2 != null)
                    param += "&HedgeFlag2=" + pd2.HedgeFlag;
                // The volume is checked after the parameters are built but before anything is
                // sent. A zero volume, which SetQtyMax sets when a leg is missing, returns without
                // closing the window.
                if (intUpDown_qty.Value <= 0)
                {
                    Func.SystemLogger(LogStatus.INFO, this, "[Btn_ok_Click] qty<=0 strategy=" + strategy);
                    return;
                }
                int type = 1;
                // The request goes out as GeneralQuery type 1 with name "OPTCOMB" for pd1's
                // account. The window is closed only after the call returns and the request is
                // logged.
                ToggleButtons.TradeAPI.GeneralQuery(type, "OPTCOMB", param, 1, b_a_acc);
                Func.SystemLogger(LogStatus.INFO, this, "建立組合 TradeAPI.GeneralQuery OPTCOMB " + param + " " + b_a_acc);
                this.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        private void intUpDown_KeyUp(object sender, KeyEventArgs e)
        {
            // Common.CheckInputValueVaild runs on every key release in the quantity box, after the
            // text filter and the blocked clipboard commands above.
            Common.CheckInputValueVaild(sender);
        }

    }
}
