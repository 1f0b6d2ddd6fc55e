/*
 * Edits Greeks calculation parameters for option products, reading them from and saving them back
 * through the quote APIs. Once symbol classifications are available, GetSymbolClassifications
 * builds category tabs. ChangeType fills the product list for a category. Selecting a product maps
 * each month to a product id and calls GetGreeksSetting, which fetches parameters on a worker
 * thread into dict_product_greeksParam and adds one grid row per month. Grid and dialog handlers
 * change those stored parameter objects in place and enable Apply and Restore; Apply sends the
 * loaded products through SetGreeksSetting, while Restore refetches and drops local edits. The
 * classification keys m_param1 and m_param2 and the static m_symbolType are shared by every query
 * step.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;
using Xceed.Wpf.Toolkit;
using static I4Framework.Define;

namespace APPManager.SystemManager
{
    /// <summary>
    /// GreeksSettingWindow2.xaml 的互動邏輯
    /// </summary>
    public partial class GreeksSettingWindow2 : Window
    {
        /// <summary>
        /// QuoteAPI
        /// </summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;

        /// <summary>
        /// Rows of the data grid, one per month of the selected product; cleared on each reload and
        /// filled through the dispatcher because GetGreeksSetting builds rows on a worker thread.
        /// </summary>
        public ObservableCollection<GreeksSettingData> settingDatas = new ObservableCollection<GreeksSettingData>();

        /// <summary>
        /// LoadSymbolClassifications
        /// </summary>
        public static bool symbolClassisifationsReady = false;

        /// <summary>
        /// iGreekSetting
        /// </summary>
        public static int m_symbolType = 0;

        List<string> list_month = new List<string>();

        /// <summary>
        /// Maps a month key from the classification query to the product id derived from that
        /// month's first usable Call symbol; Apply and GetGreeksSetting both walk its keys, so it
        /// decides which products are read and written.
        /// </summary>
        Dictionary<string, string> dict_month_product = new Dictionary<string, string>();

        /// <summary>
        /// Holds the parameter objects being edited, keyed by product id, plus the symbol-type
        /// default keyed by the numeric m_symbolType string; product ids are built with two dots,
        /// so the two kinds of key cannot collide.
        /// </summary>
        Dictionary<string, TCQuoteAdvAPILib.GreeksParameters> dict_product_greeksParam = new Dictionary<string, TCQuoteAdvAPILib.GreeksParameters>();

        /// <summary>
        /// Root classification key read from persistent app data with "TCOREGREEKS" as the
        /// fallback; when it is empty GetSymbolClassifications builds nothing.
        /// </summary>
        string m_param1 = Func.GetAppGlobalPermanentData("GreeksSettingClassKey", "TCOREGREEKS", false);
        /// <summary>
        /// Category key chosen by ChangeType; every deeper classification query passes it as the
        /// second level.
        /// </summary>
        string m_param2 = "";
        string m_product = "";

        /// <summary>
        /// Slot indices into the ExtCommands list, which SetExtCommands stores joined with "||" and
        /// pads to six entries.
        /// </summary>
        private const int AutoRate = 0;
        private const int Freq = 1;
        private const int DateType = 2;
        private const int Days = 3;
        private const int Discount = 4;
        private const int DiscountLimit = 5;

        /// <summary>
        /// Parameter object of the product whose model-setting dialog was last opened; the dialog's
        /// handlers write into it only while it is non-null, so it stays null until the dialog is
        /// first opened.
        /// </summary>
        TCQuoteAdvAPILib.GreeksParameters temp_greeksParam = null;

        /// <summary>
        /// GreeksSettingWindow
        /// </summary>
        public GreeksSettingWindow2()
        {
            InitializeComponent();

            // Borrows the main window's icon and falls back to the logo file under the app
            // dictionary path when none is set.
            if (Prop.MainWindow != null)
                this.Icon = Prop.MainWindow.Icon;
            if (this.Icon == null)
            {
                var iconUri = new Uri(Prop.AppDictionariesAPath + @"Images\AppLogo.ico", UriKind.RelativeOrAbsolute);
                this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);
            }

            // Hooks the close button and title-bar drag from the template; the null checks inside
            // let this run even when a part is not found.
            OnApplyTemplate();

            // Binding the collection once means later Clear and Add calls update the grid without
            // rebinding.
            dataGrid.ItemsSource = settingDatas;

            this.KeyDown += GreeksSettingWindow2_KeyDown;
            this.Loaded += GreeksSettingWindow2_Loaded;
            listBox.SelectionChanged += ListBox_SelectionChanged;
            // The dark theme swaps the window style and recolors the divider line and title text;
            // the tab builder and click handler check the same setting for text colors.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
                line.Stroke = new BrushConverter().ConvertFromString("#3F3F46") as SolidColorBrush;
                text_title.Foreground = Brushes.White;
            }
        }

        private void GreeksSettingWindow2_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Both Escape and Enter close the window at once; edits not yet applied are not
                // sent.
                if (e.Key == Key.Escape || e.Key == Key.Return)
                {
                    this.Close();
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void GetSymbolClassifications()
        {
            // Work is posted to the window's dispatcher, so this can be called from the
            // classification update handler as well as from Loaded and still touch the tab panel
            // on the UI thread.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    if (m_param1 == "")
                        return;

                    string ret = QuoteAPI.GetSymbolClassifications(m_param1,"", "", "", "");
                    Func.SystemLogger(LogStatus.Info, this, "[GetSymbolClassifications] m_param1=" + m_param1 + " s=" + ret);
                    if (ret == "")
                        return;

                    // Old tabs are removed first so a repeated update rebuilds rather than
                    // duplicates them.
                    stackPanel.Children.Clear();
                    // The reply is a '|' separated list of "key,value" pairs; for example
                    // "K1,Name1|K2,Name2" gives two tabs tagged K1 and K2. An entry without a
                    // comma throws at index 1 and the catch ends the build.
                    var list = ret.Split('|');
                    foreach (string str in list)
                    {
                        var keyValue = str.Split(',');
                        string strKey = keyValue[0];
                        string strValue = keyValue[1];

                        Border border = new Border();
                        border.MouseLeftButtonDown += Border_MouseLeftButtonDown;
                        // The key travels in Tag so the click handler can pass it to ChangeType.
                        border.Tag = strKey;
                        border.Cursor = Cursors.Hand;
                        border.Width = 100;
                        border.Height = 30;
                        TextBlock textBlock = new TextBlock();
                        textBlock.HorizontalAlignment = HorizontalAlignment.Center;
                        textBlock.VerticalAlignment = VerticalAlignment.Center;
                        textBlock.Text = strValue;
                        // With hit testing off on the text, clicks land on the border, whose
                        // handler casts sender to Border.
                        textBlock.IsHitTestVisible = false;
                        border.Child = textBlock;

                        // Only the first tab gets the highlight color, matching the automatic
                        // ChangeType call for it below.
                        if (stackPanel.Children.Count == 0)
                        {
                            border.Background = new BrushConverter().ConvertFromString("#3399FF") as SolidColorBrush;
                            textBlock.Foreground = Brushes.White;
                        }
                        else
                        {
                            border.Background = Brushes.Transparent;
                            if (MainContent.AppExtendedResources == "Dark")
                            {
                                textBlock.Foreground = Brushes.White;
                            }
                            else
                            {
                                textBlock.Foreground = Brushes.Black;
                            }
                        }
                        stackPanel.Children.Add(border);
                    }

                    // Loads the first tab's products so the window is not empty once the tabs
                    // appear.
                    if (stackPanel.Children.Count > 0)
                    {
                        var border = (stackPanel.Children[0] as Border);
                        if (border.Tag != null)
                            ChangeType(border.Tag.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(this, ex);
                }
            }));
        }

        void ChangeType(string param2)
        {
            try
            {
                // Chooses a category: derives the symbol type from its key, refills the product
                // list and selects the first product, which raises ListBox_SelectionChanged and
                // loads that product's months.
                dict_month_product.Clear();
                m_param2 = param2;

                // The symbol type is found by case-insensitive substring, checked in the order
                // future, stock, index; a key matching none leaves m_symbolType at its previous
                // value, and since the field is static that value can come from an earlier window.
                if (param2.ToLower().Contains("future"))
                {
                    m_symbolType = (int)SymbolType.Future;
                }
                else if (param2.ToLower().Contains("stock"))
                {
                    m_symbolType = (int)SymbolType.Stock;
                }
                else if (param2.ToLower().Contains("index"))
                {
                    m_symbolType = (int)SymbolType.Index;
                }

                // Clearing the list raises SelectionChanged with no selected item, which the
                // handler ignores; clearing the rows removes stale months before the new query.
                listBox.Items.Clear();
                settingDatas.Clear();
                string ret = QuoteAPI.GetSymbolClassifications(m_param1, m_param2, "", "", "");
                if (ret == "")
                    return;

                var list = ret.Split('|');
                foreach (string str in list)
                {
                    var keyValue = str.Split(',');
                    string strKey = keyValue[0];
                    string strValue = keyValue[1];

                    ListBoxItem listBoxItem = new ListBoxItem();
                    listBoxItem.Content = strValue;
                    listBoxItem.Tag = strKey;
                    listBox.Items.Add(listBoxItem);
                }

                if (listBox.Items.Count > 0)
                {
                    // Setting the index triggers the product load; with an empty reply nothing is
                    // selected and the grid stays empty.
                    listBox.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Border_MouseLeftButtonDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Switches category through ChangeType before restyling, then highlights the clicked
            // tab and clears the background of every other tab; in the light theme each tab's
            // text, the clicked one included, is set to black by the loop.
            try
            {
                Border border = sender as Border;

                ChangeType(border.Tag.ToString());

                border.Background = new BrushConverter().ConvertFromString("#3399FF") as SolidColorBrush;
                (border.Child as TextBlock).Foreground = Brushes.White;

                foreach (var item in stackPanel.Children)
                {
                    Border b = item as Border;
                    if (b != border)
                    {
                        b.Background = Brushes.Transparent;
                    }

                    if (MainContent.AppExtendedResources != "Dark")
                    {
                        (b.Child as TextBlock).Foreground = Brushes.Black;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clearing the list raises this event with no selection, so null is an expected
                // case.
                if (listBox.SelectedItem == null)
                    return;

                ListBoxItem item = listBox.SelectedItem as ListBoxItem;
                string strKey = item.Tag.ToString();
                m_product = item.Content.ToString();
                // The third-level query returns the product's months as "key,value" pairs; the
                // month map is cleared only after this call returns, so a throwing call leaves the
                // old map in place.
                string ret = QuoteAPI.GetSymbolClassifications(m_param1, m_param2, strKey, "", "");
                dict_month_product.Clear();
                if (ret == "")
                    return;

                var list = ret.Split('|');
                foreach (var str in list)
                {
                    var keyValue = str.Split(',');
                    string strKey2 = keyValue[0];
                    string strValue = keyValue[1];

                    string month = strKey2;
                    // For each month the Call symbols are listed, and only the first symbol with
                    // more than four dot-separated parts is used; months with no such symbol get
                    // no map entry and so no grid row.
                    string ret2 = QuoteAPI.GetSymbolClassifications(m_param1, m_param2, strKey, month, "Call");
                    if (ret2 == "")
                        continue;

                    var list2 = ret2.Split('|');
                    foreach (var item2 in list2)
                    {
                        var str2 = item2.Split(',');
                        string strKey3 = str2[0];
                        string strValue2 = str2[1];
                        var strList = strKey3.Split('.');
                        if (strList.Length > 4)
                        {
                            // The product id is parts 2 to 4 of the symbol; when part 3 ends with
                            // the instrument's SetPRIADJ text, that text is removed, so parts
                            // A.B.C.DX.E with SetPRIADJ "X" give "C.D.E" instead of "C.DX.E".
                            string strProduct = strList[2] + "." + strList[3] + "." + strList[4];
                            var info = TCoreAPI.Util.GetInstrumentInfo(strKey3);
                            if (info.SetPRIADJ != "" && strList[3].EndsWith(info.SetPRIADJ))
                            {
                                strProduct = strList[2] + "." + strList[3].Replace(info.SetPRIADJ, "") + "." + strList[4];
                            }
                            // Several months can map to the same product id; GetGreeksSetting then
                            // keeps only the last fetched parameters for that id, and Apply sends
                            // it once per month.
                            dict_month_product[month] = strProduct;
                            break;
                        }
                    }
                }

                // Loads parameters now that the month map is complete; the load reads the map from
                // a worker thread.
                GetGreeksSetting();
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        void GetGreeksSetting()
        {
            // Disabling the tabs and product list keeps m_symbolType and the month map from
            // changing while the worker thread reads them; the final dispatcher callback enables
            // them again.
            stackPanel.IsEnabled = false;
            listBox.IsEnabled = false;
            // Clearing the stored objects drops any unapplied edits, which is how Restore discards
            // them.
            dict_product_greeksParam.Clear();
            settingDatas.Clear();

            new Thread(new ThreadStart(delegate ()
            {
                try
                {
                    // The symbol-type default is fetched under the bare greeks id only when a type
                    // is known; its GreeksName falls back to that id when the server leaves it
                    // blank.
                    if (m_symbolType > (int)SymbolType.None)
                    {
                        var greeksParameters1 = Common.Get_TCQuoteAdvAPILib_GreeksParameters();
                        MainContent.QuoteAdvAPI.GetGreeksOptions(QuoteAccountEX.default_greeksID, m_symbolType, greeksParameters1);
                        if (string.IsNullOrEmpty(greeksParameters1.GreeksName))
                            greeksParameters1.GreeksName = QuoteAccountEX.default_greeksID;
                        Func.SystemLogger(LogStatus.Info, this, "===========GetGreeksOptions " + QuoteAccountEX.default_greeksID +
                            " Model=" + greeksParameters1.Model +
                            " UnderlyingType=" + greeksParameters1.UnderlyingType +
                            " AveragedVolatility=" + greeksParameters1.AveragedVolatility +
                            " VolatilityForCalculation=" + greeksParameters1.VolatilityForCalculation +
                            " InterestRate=" + greeksParameters1.InterestRate +
                            " ExtCommands=" + greeksParameters1.ExtCommands
                        );

                        dict_product_greeksParam[m_symbolType.ToString()] = greeksParameters1;
                    }

                    // Set when any month needed its model forced; read only in the final callback.
                    bool needChangeModel = false;

                    foreach (string strMouth in dict_month_product.Keys)
                    {
                        string strProduct = dict_month_product[strMouth];

                        TCQuoteAdvAPILib.GreeksParameters greeksParameters = Common.Get_TCQuoteAdvAPILib_GreeksParameters();
                        // Product-level parameters use "<greeksId>:<productId>" as the key, the
                        // same key SetGreeksSetting writes to.
                        MainContent.QuoteAdvAPI.GetGreeksOptions(QuoteAccountEX.default_greeksID + ":" + strProduct, m_symbolType, greeksParameters);
                        if (string.IsNullOrEmpty(greeksParameters.GreeksName))
                            greeksParameters.GreeksName = QuoteAccountEX.default_greeksID;

                        Func.SystemLogger(LogStatus.Info, this, "===========GetGreeksOptions " + QuoteAccountEX.default_greeksID + ":" + strProduct +
                            " Model=" + greeksParameters.Model +
                            " UnderlyingType=" + greeksParameters.UnderlyingType +
                            " AveragedVolatility=" + greeksParameters.AveragedVolatility +
                            " VolatilityForCalculation=" + greeksParameters.VolatilityForCalculation +
                            " InterestRate=" + greeksParameters.InterestRate +
                            " ExtCommands=" + greeksParameters.ExtCommands
                        );

                        // Stored before the fallback copy below, so the fallback changes the
                        // stored object itself.
                        dict_product_greeksParam[strProduct] = greeksParameters;

                        // If the product-level parameters have any unset (zero) core field, all
                        // core fields plus rate and ExtCommands are copied from the symbol-type
                        // default, so a product never shows a partial mix. This only happens
                        // when the default was loaded above; when m_symbolType is None the
                        // product values are kept as loaded.
                        if (dict_product_greeksParam.ContainsKey(m_symbolType.ToString()) &&
                            (greeksParameters.Model == 0 ||
                            greeksParameters.UnderlyingType == 0 ||
                            greeksParameters.AveragedVolatility == 0 ||
                            greeksParameters.VolatilityForCalculation == 0
                            ))
                        {
                            greeksParameters.Model = dict_product_greeksParam[m_symbolType.ToString()].Model;
                            greeksParameters.UnderlyingType = dict_product_greeksParam[m_symbolType.ToString()].UnderlyingType;
                            greeksParameters.AveragedVolatility = dict_product_greeksParam[m_symbolType.ToString()].AveragedVolatility;
                            greeksParameters.VolatilityForCalculation = dict_product_greeksParam[m_symbolType.ToString()].VolatilityForCalculation;
                            greeksParameters.InterestRate = dict_product_greeksParam[m_symbolType.ToString()].InterestRate;
                            greeksParameters.ExtCommands = dict_product_greeksParam[m_symbolType.ToString()].ExtCommands;
                        }

                        // Row values come from the parameters after any fallback, so the grid
                        // shows what Apply would send.
                        GreeksSettingData data = new GreeksSettingData(strMouth, dict_month_product[strMouth]);
                        data.Model = greeksParameters.Model;
                        data.UnderlyingType = greeksParameters.UnderlyingType;
                        data.AveragedVolatility = greeksParameters.AveragedVolatility;
                        data.VolatilityForCalculation = greeksParameters.VolatilityForCalculation;
                        // InterestRate is held as a long scaled by 10^10; for example 150000000
                        // shows as 0.015, and doubleUpDown_rate_ValueChanged applies the reverse
                        // scale.
                        data.InterestRate = greeksParameters.InterestRate / 10000000000.0;

                        // AutoRate is 1 when the ExtCommands text begins with "1", tested on the
                        // whole string before splitting.
                        if (greeksParameters.ExtCommands.StartsWith("1"))
                            data.AutoRate = 1;
                        else
                            data.AutoRate = 0;

                        // Separators are collapsed from "||" to "|" before splitting; for example
                        // "1||5||2" gives update frequency 5, while a missing, unparsable or
                        // non-positive slot 1 gives 1.
                        string[] arraryExtCommands = greeksParameters.ExtCommands.Replace("||", "|").Split('|');
                        int updateFreq = 0;
                        if (arraryExtCommands.Length > 1)
                            int.TryParse(arraryExtCommands[Freq], out updateFreq);
                        if (updateFreq <= 0)
                            updateFreq = 1;
                        data.UpdateFreq = updateFreq;

                        // Rows are added on the dispatcher at ContextIdle because settingDatas is
                        // bound to the grid and must be changed on the UI thread.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                settingDatas.Add(data);
                            }
                            catch (Exception ex)
                            {
                                Logger.Exception(this, ex);
                            }
                        }));

                        // A product whose model is not TheoPrice is switched to it in both the row
                        // and the stored parameters, and needChangeModel makes the final callback
                        // save all products.
                        if (data.Model != (int)TCQuoteAdvAPILib.TCGreeksModel.TCGreeksModelType_TheoPrice)
                        {
                            needChangeModel = true;
                            data.Model = (int)TCQuoteAdvAPILib.TCGreeksModel.TCGreeksModelType_TheoPrice;
                            greeksParameters.Model = (int)TCQuoteAdvAPILib.TCGreeksModel.TCGreeksModelType_TheoPrice;
                        }
                    }

                    // Posted at the same priority after all row additions; Apply and Restore start
                    // disabled because freshly loaded values hold no edits.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            btn_apply.IsEnabled = false;
                            btn_restore.IsEnabled = false;
                            stackPanel.IsEnabled = true;
                            listBox.IsEnabled = true;
                            if (needChangeModel)
                            {
                                // With null arguments Apply writes every loaded product, saving
                                // the forced model change without a user click.
                                btn_apply_Click(null, null);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(this, ex);
                        }
                    }));

                }
                catch (Exception ex)
                {
                    Logger.Exception(this, ex);
                }
            })).Start();
        }

        /// <summary>
        /// GreeksSettingWindow Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GreeksSettingWindow2_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The engine status is copied into the static QuoteInfoPageEX.GreekEngineStatus;
                // only the disabled value shows Disabled, and any other value shows Enabled.
                int val = MainContent.QuoteAdvAPI.GreekEngineStatus();
                QuoteInfoPageEX.GreekEngineStatus = val;

                if (val == (int)TCQuoteWrapperAPILib.TCGreeksEngineStatus.TCGES_DISABLED)
                {
                    this.text_status.Text = Func.GetResource("APPM.k30012", "Disabled").ToString();
                    border_status.Background = Brushes.Gray;
                }
                else
                {
                    this.text_status.Text = Func.GetResource("APPM.k30011", "Enabled").ToString();
                    border_status.Background = new BrushConverter().ConvertFromString("#D0492D") as SolidColorBrush;
                }

                // Without a QuoteAPI, InitQuoteAPI runs on a new thread; with one, categories load
                // here only after classifications were reported ready, otherwise the
                // classification update handler loads them when it runs.
                if (QuoteAPI == null)
                {
                    new Thread(new ThreadStart(InitQuoteAPI)).Start();
                }
                else
                {
                    if (symbolClassisifationsReady == true)
                    {
                        GetSymbolClassifications();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            try
            {
                // Marks classifications ready in the static flag, so a later window with an
                // existing QuoteAPI loads at once, and builds the tabs for this window.
                Func.SystemLogger(LogStatus.Info, this, "[QuoteAPI_OnSymbolClassificationsUpdate]");
                symbolClassisifationsReady = true;
                GetSymbolClassifications();
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }

        /// <seealso cref="System.Windows.Window" />
        public override void OnApplyTemplate()
        {
            // GetTemplateChild returns null when a part is absent or the template is not applied
            // yet, so each hook is skipped in that case.
            var BTN_CLOSE = this.GetTemplateChild("PART_Close") as Button;

            if (BTN_CLOSE != null)
                BTN_CLOSE.Click += btn_close_Click;

            var BORDER_TITLE = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (BORDER_TITLE != null)
                BORDER_TITLE.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
        }

        /// <summary>
        /// 滑鼠鍵點選標題列
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not pressed; the catch logs it instead
                // of letting it escape.
                DragMove();
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        void SetGreeksSetting(TCQuoteAdvAPILib.GreeksParameters greeksParam, string product)
        {
            // Each save runs on its own thread so the UI does not wait on the API; Apply starts
            // one thread per month, so saves may finish in any order.
            new Thread(new ThreadStart(delegate ()
            {
                try
                {
                    MainContent.QuoteAdvAPI.SetGreeksOptions(QuoteAccountEX.default_greeksID + ":" + product, m_symbolType, greeksParam);
                    Func.SystemLogger(LogStatus.Info, this, "===========SetGreeksOptions " + QuoteAccountEX.default_greeksID + ":" + product +
                    " Model=" + greeksParam.Model +
                    " UnderlyingType=" + greeksParam.UnderlyingType +
                    " AveragedVolatility=" + greeksParam.AveragedVolatility +
                    " VolatilityForCalculation=" + greeksParam.VolatilityForCalculation +
                    " InterestRate=" + greeksParam.InterestRate +
                    " ExtCommands=" + greeksParam.ExtCommands);

                }
                catch (Exception ex)
                {
                    Logger.Exception(this, ex);
                }
            })).Start();
        }

        private void comboBox_model_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The combo's Tag carries its row's GreeksSettingData, whose Product picks the
                // stored parameter object; SelectedIndex is stored as the model number, so item
                // order in the combo must match the model codes.
                ComboBox comboBox = sender as ComboBox;
                if (comboBox.Tag == null)
                    return;
                GreeksSettingData data = comboBox.Tag as GreeksSettingData;
                if (!dict_product_greeksParam.ContainsKey(data.Product))
                    return;
                var greeksParam = dict_product_greeksParam[data.Product];

                // Only a real change enables Apply and Restore, so selection events raised while
                // the grid shows loaded values leave the buttons off.
                if (greeksParam.Model != comboBox.SelectedIndex)
                {
                    greeksParam.Model = comboBox.SelectedIndex;
                    btn_apply.IsEnabled = true;
                    btn_restore.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void comboBox_underlyingType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Same pattern as the model combo, storing SelectedIndex as the underlying type
                // code.
                ComboBox comboBox = sender as ComboBox;
                if (comboBox.Tag == null)
                    return;
                GreeksSettingData data = comboBox.Tag as GreeksSettingData;
                if (!dict_product_greeksParam.ContainsKey(data.Product))
                    return;
                var greeksParam = dict_product_greeksParam[data.Product];

                if (greeksParam.UnderlyingType != comboBox.SelectedIndex)
                {
                    greeksParam.UnderlyingType = comboBox.SelectedIndex;
                    btn_apply.IsEnabled = true;
                    btn_restore.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void comboBox_averagedVolatility_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Same pattern, storing SelectedIndex as the averaged volatility code.
                ComboBox comboBox = sender as ComboBox;
                if (comboBox.Tag == null)
                    return;
                GreeksSettingData data = comboBox.Tag as GreeksSettingData;
                if (!dict_product_greeksParam.ContainsKey(data.Product))
                    return;
                var greeksParam = dict_product_greeksParam[data.Product];

                if (greeksParam.AveragedVolatility != comboBox.SelectedIndex)
                {
                    greeksParam.AveragedVolatility = comboBox.SelectedIndex;
                    btn_apply.IsEnabled = true;
                    btn_restore.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }


        private void comboBox_volatilityForCalculation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Same pattern, storing SelectedIndex as the code of the volatility used for
                // calculation.
                ComboBox comboBox = sender as ComboBox;
                if (comboBox.Tag == null)
                    return;
                GreeksSettingData data = comboBox.Tag as GreeksSettingData;
                if (!dict_product_greeksParam.ContainsKey(data.Product))
                    return;
                var greeksParam = dict_product_greeksParam[data.Product];

                if (greeksParam.VolatilityForCalculation != comboBox.SelectedIndex)
                {
                    greeksParam.VolatilityForCalculation = comboBox.SelectedIndex;
                    btn_apply.IsEnabled = true;
                    btn_restore.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void doubleUpDown_rate_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // The grid shows the rate unscaled and the stored value is scaled by 10^10, so
                // 0.015 is written as 150000000.
                DoubleUpDown doubleUpDown = sender as DoubleUpDown;
                if (doubleUpDown.Tag == null)
                    return;
                GreeksSettingData data = doubleUpDown.Tag as GreeksSettingData;

                var greeksParam = dict_product_greeksParam[data.Product];
                if (greeksParam.InterestRate != doubleUpDown.Value)
                {
                    greeksParam.InterestRate = (long)(doubleUpDown.Value * 10000000000L);
                    btn_apply.IsEnabled = true;
                    btn_restore.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void checkBox_autoRate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Writes "1" or "0" into ExtCommands slot 0 through SetExtCommands, which pads the
                // list and enables Apply when the text changes.
                CheckBox checkBox = sender as CheckBox;
                if (checkBox.Tag == null)
                    return;
                GreeksSettingData data = checkBox.Tag as GreeksSettingData;
                var greeksParam = dict_product_greeksParam[data.Product];
                string str = checkBox.IsChecked == true ? "1" : "0";
                SetExtCommands(greeksParam, AutoRate, str);
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void btn_restore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Refetches from the server; because GetGreeksSetting replaces the stored objects,
                // every unapplied edit is lost.
                btn_apply.IsEnabled = false;
                btn_restore.IsEnabled = false;
                GetGreeksSetting();
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Walks months rather than products, so a product id shared by several months is
                // saved once per month; products whose parameters were not loaded are skipped.
                btn_apply.IsEnabled = false;
                btn_restore.IsEnabled = false;
                foreach (string strMouth in dict_month_product.Keys)
                {
                    string strProduct = dict_month_product[strMouth];
                    if (!dict_product_greeksParam.ContainsKey(strProduct))
                        continue;
                    SetGreeksSetting(dict_product_greeksParam[strProduct], strProduct);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting the index keeps rows from staying selected; the grid's edit controls still
            // work through their Tag.
            dataGrid.SelectedIndex = -1;
        }

        private void comboBox_updateFreq_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Stores SelectedIndex as the update frequency in slot 1; index 0 stores "0",
                // which GetGreeksSetting reads back as 1.
                ComboBox comboBox = sender as ComboBox;
                if (comboBox.Tag == null)
                    return;
                GreeksSettingData data = comboBox.Tag as GreeksSettingData;
                if (!dict_product_greeksParam.ContainsKey(data.Product))
                    return;
                var greeksParam = dict_product_greeksParam[data.Product];
                SetExtCommands(greeksParam, Freq, comboBox.SelectedIndex.ToString());
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// 模型設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_modelSetting_Click(object sender, RoutedEventArgs e)
        {
            GreeksSettingData data = (sender as Button).Tag as GreeksSettingData;

            // The dialog edits this product's parameter object directly through temp_greeksParam,
            // so changes stay pending until Apply like the grid edits. Missing slots are read
            // with the same defaults SetExtCommands uses for padding.
            temp_greeksParam = dict_product_greeksParam[data.Product];
            var list = temp_greeksParam.ExtCommands.Replace("||", "|").Split('|').ToList();
            string[] extDefaults = { "0", "1", "1", "0", "0", "25" };
            while (list.Count < extDefaults.Length)
                list.Add(extDefaults[list.Count]);

            // Setting the controls below raises their change handlers, which write into
            // temp_greeksParam; a stored day type of 0 is shown but not written back, because
            // those handlers store only types 1 and up.
            int dayType;
            if (int.TryParse(list[DateType], out dayType))
            {
                comboBox_setting_dayType.SelectedIndex = dayType;
            }
            else
            {
                comboBox_setting_dayType.SelectedIndex = 1;
            }

            int days;
            if (int.TryParse(list[Days], out days))
            {
                if (days == 0)
                {
                    // A Days value of 0 or unparsable shows the trading-day count of the current
                    // calendar year, passed as yyyy0101 to yyyy1231 integers; the TextChanged
                    // handler then writes that count into slot 3, so opening the dialog can itself
                    // enable Apply.
                    var year = DateTime.Now.ToString("yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    int fromDate = 0;
                    int.TryParse(year + "0101", out fromDate);
                    int toDate = 0;
                    int.TryParse(year + "1231", out toDate);
                    int iDays = Quote.GetTradeingDays(MainContent.QuoteAPI, "TC.O." + data.Product, fromDate, toDate);
                    textBox_setting_day.Text = iDays.ToString();
                }
                else
                {
                    textBox_setting_day.Text = days.ToString();
                }
            }
            else
            {
                var year = DateTime.Now.ToString("yyyy", System.Globalization.CultureInfo.InvariantCulture);
                int fromDate = 0;
                int.TryParse(year + "0101", out fromDate);
                int toDate = 0;
                int.TryParse(year + "1231", out toDate);
                int iDays = Quote.GetTradeingDays(MainContent.QuoteAPI, "TC.O." + data.Product, fromDate, toDate);
                textBox_setting_day.Text = iDays.ToString();
            }

            // Any discount value other than "0" counts as on; setting IsChecked in code raises no
            // Click, so nothing is written here.
            if (list[Discount] == "0")
            {
                checkBox_discount.IsChecked = false;
            }
            else
            {
                checkBox_discount.IsChecked = true;
            }

            int disscount;
            // An unparsable limit shows 25, the same default used when padding.
            if (int.TryParse(list[DiscountLimit], out disscount))
            {
                intUpDown_setting_day2.Value = disscount;
            }
            else
            {
                intUpDown_setting_day2.Value = 25;
            }

            // The mask is shown with the panel; closing hides both but leaves edits pending until
            // Apply.
            border_modelSetting.Visibility = Visibility.Visible;
            border_mask.Visibility = Visibility.Visible;
        }

        private void image_setting_close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only hides the panel; values already written into temp_greeksParam stay in the
            // stored parameters.
            border_modelSetting.Visibility = Visibility.Collapsed;
            border_mask.Visibility = Visibility.Collapsed;
        }

        void SetExtCommands(TCQuoteAdvAPILib.GreeksParameters greeksParam, int type, string val)
        {
            // Treats ExtCommands as six slots (auto rate, frequency, date type, days, discount,
            // discount limit), pads a short list from the first missing slot with the defaults 0,
            // 1, 1, 0, 0, 25, replaces one slot and joins with "||"; for example "1||2" pads to
            // 1,2,1,0,0,25 and setting Freq to "3" stores "1||3||1||0||0||25".
            if (type >= 0)
            {
                var list = greeksParam.ExtCommands.Replace("||", "|").Split('|').ToList();
                bool needModify = false;
                // Padding alone counts as a change, so an incomplete string is rewritten and Apply
                // enabled even when the target slot already held the value.
                if (list.Count < 6)
                {
                    needModify = true;
                    // Split returns at least one element, so an empty ExtCommands arrives as one
                    // empty entry and takes the one-entry branch, leaving slot 0 empty.
                    if (list.Count == 0)
                    {
                        list.Add("0");
                        list.Add("1");
                        list.Add("1");
                        list.Add("0");
                        list.Add("0");
                        list.Add("25");
                    }
                    else if (list.Count == 1)
                    {
                        list.Add("1");
                        list.Add("1");
                        list.Add("0");
                        list.Add("0");
                        list.Add("25");
                    }
                    else if (list.Count == 2)
                    {
                        list.Add("1");
                        list.Add("0");
                        list.Add("0");
                        list.Add("25");
                    }
                    else if (list.Count == 3)
                    {
                        list.Add("0");
                        list.Add("0");
                        list.Add("25");
                    }
                    else if (list.Count == 4)
                    {
                        list.Add("0");
                        list.Add("25");
                    }
                    else if (list.Count == 5)
                    {
                        list.Add("25");
                    }
                }

                if (list[type] != val)
                {
                    needModify = true;
                    list[type] = val;
                }

                // Only a change touches the string and enables Apply and Restore.
                if (needModify)
                {
                    greeksParam.ExtCommands = string.Join("||", list);
                    btn_apply.IsEnabled = true;
                    btn_restore.IsEnabled = true;
                }
            }
        }

        private void comboBox_setting_dayType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null check covers selection events raised before the text box exists; index 3
            // shows the day-count box, and only indices 1 and up are stored in slot 2.
            if (textBox_setting_day != null)
            {
                if (comboBox_setting_dayType.SelectedIndex == 3)
                {
                    textBox_setting_day.Visibility = Visibility.Visible;
                }
                else
                {
                    textBox_setting_day.Visibility = Visibility.Collapsed;
                }

                if (temp_greeksParam != null)
                {
                    if (comboBox_setting_dayType.SelectedIndex >= 1)
                        SetExtCommands(temp_greeksParam, DateType, comboBox_setting_dayType.SelectedIndex.ToString());
                }
            }
        }

        private void checkBox_discount_Click(object sender, RoutedEventArgs e)
        {
            if (temp_greeksParam != null)
            {
                // Discount is stored in slot 4 only while a day type of 1 or more is selected.
                if (comboBox_setting_dayType.SelectedIndex >= 1)
                {
                    string str = "0";
                    if (checkBox_discount.IsChecked == true)
                        str = "1";
                    SetExtCommands(temp_greeksParam, Discount, str);
                }
            }
        }

        private void intUpDown_setting_day2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (temp_greeksParam != null)
            {
                // The limit is stored in slot 5 under the same day-type condition; a null value
                // turns into an empty string.
                if (comboBox_setting_dayType.SelectedIndex >= 1)
                {
                    string str = intUpDown_setting_day2.Value.ToString();
                    SetExtCommands(temp_greeksParam, DiscountLimit, str);
                }
            }
        }

        private void textBox_setting_day_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (temp_greeksParam != null)
            {
                int val;
                // Only text that parses as an int is stored, in normalized form, so "007" is
                // stored as "7".
                if (int.TryParse(textBox_setting_day.Text, out val))
                {
                    SetExtCommands(temp_greeksParam, Days, val.ToString());
                }
            }
        }

        private void textBox_setting_day_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed characters that IsTextAllowed_PosInt does not accept, limiting typing
            // in the days box to positive-integer input.
            e.Handled = !TCoreAPI.Util.IsTextAllowed_PosInt(e.Text);
        }
    }
}
