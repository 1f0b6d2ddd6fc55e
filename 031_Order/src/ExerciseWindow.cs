/*
 * Runs a WPF dialog that sends option exercise and give-up requests for positions in
 * Common.list_all_position. When the window loads it fills an account list. Choosing an account
 * fills the position list, and choosing a position sets up the exchange-specific panels, the
 * quantity limits and a quote subscription. In combination mode SetLeg2 then fills a second list
 * with matching opposite-side legs. The OK and give-up buttons build an ampersand-joined key=value
 * string from the selected positions and controls and pass it to
 * ToggleButtons.TradeAPI.GeneralQuery under "ExecEtfOptExercise". The static fields data, data2
 * and sub_symbol carry the current selection between handlers and are cleared when the window
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using I4Framework;
using TCoreAPI;
using TCQuoteWrapperAPILib;

namespace Order
{
    public partial class ExerciseWindow
    {
        /// <summary>
        /// Primary selected position, shared by every instance because it is static. The
        /// constructor and the position selection handler set it, the OK and give-up handlers read
        /// it, and closing the window sets it back to null.
        /// </summary>
        static PositionData data = null;
        /// <summary>
        /// Second leg of a combination exercise. When it is null, btn_ok_Click builds a
        /// single-symbol request; when both data and data2 are set, it builds a combined TC.O2
        /// symbol.
        /// </summary>
        static PositionData data2 = null;
        /// <summary>
        /// Shared quote connection. The constructor starts a connection only while this is null,
        /// and every subscribe or unsubscribe call in this class is skipped while it is still null.
        /// </summary>
        public static TCQuoteAPIEx QuoteAPI = null;
        /// <summary>
        /// Symbol currently subscribed for quotes, or empty when none is. It is kept so the old
        /// symbol can be unsubscribed before a new one is subscribed and when the window closes,
        /// and the quote callback acts only on quotes for this symbol.
        /// </summary>
        static string sub_symbol = "";
        /// <summary>
        /// Exercise mode: 1 for a single position, 2 for a combination. RadioButton_Click sets it
        /// from the button Tag, and the account and position handlers read it to filter lists and
        /// to decide whether to call SetLeg2.
        /// </summary>
        int m_exercise_type = 1;
        /// <summary>
        /// Broker/account key in the form "BrokerID-Account" for the last request sent. The
        /// constructor clears it, and it is written just before each GeneralQuery call.
        /// </summary>
        public static string m_broker_acc = "";
        /// <summary>
        /// Symbol of the last request sent. In combination mode this is the combined TC.O2 symbol
        /// rather than the first leg's symbol.
        /// </summary>
        public static string m_symbol = "";
        /// <summary>
        /// Takes the position to preselect. It is stored in the static data field so that the
        /// Loaded and account handlers can later find its account and select the same object again.
        /// </summary>
        public ExerciseWindow(PositionData pd)
        {
            InitializeComponent();

            // Parents the dialog to the main window so that it stays above it.
            Owner = System.Windows.Application.Current.MainWindow;
            data = pd;
            m_symbol = "";
            m_broker_acc = "";
            // Loaded fills combobox_account, which then cascades into filling the position lists.
            // That is why the selection handlers are wired here, before the window loads.
            Loaded += ExerciseWindow_Loaded;
            Closing += ExerciseWindow_Closing;
            btn_ok.Click += btn_ok_Click;
            btn_giveUp.Click += btn_giveUp_Click;
            btn_cancel.Click += btn_cancel_Click;
            combobox_position.SelectionChanged += combobox_position_SelectionChanged;
            combobox_position2.SelectionChanged += Combobox_position2_SelectionChanged;
            combobox_account.SelectionChanged += combobox_account_SelectionChanged;

            // The dark theme swaps in the BlackWindow style. Otherwise the default style is kept.
            if (Common.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow", null) as Style;
            }

            // Connects on a separate thread so the constructor does not wait. Until QuoteAPI is
            // assigned, position selection does not subscribe to quotes.
            if (QuoteAPI == null)
            {
                new Thread(ConnectQuoteAPI).Start();
            }

            // The setting defaults to "1", so the combination radio button is shown unless the
            // stored value is something else.
            string ins = Func.GetAppGlobalPermanentData("EnableExerciseCombPosition", "1");
            if (ins == "1")
            {
                radioBtn_combPosition.Visibility = Visibility.Visible;
            }
            else
            {
                radioBtn_combPosition.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Unsubscribes the current quote symbol and drops the static selections. Any exception is
        /// only logged, so the window still closes.
        /// </summary>
        void ExerciseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (QuoteAPI != null)
                {
                    if (sub_symbol != "") Quote.UnSubSymbol(QuoteAPI, 1, sub_symbol);
                }
                // Both fields are static, so clearing them keeps this window's selection from
                // carrying over once the window is gone.
                data = null;
                data2 = null;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Quote callback. Only option quotes (DataType 1, SymbolType 3) are handled. A quote for
        /// sub_symbol updates the UI, and a quote for any other symbol is unsubscribed straight
        /// away.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SymbolType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == 1 && SymbolType == 3) //期權報價
                {
                    QuoteDataOption quote = (QuoteDataOption)QuoteData;
                    if (quote.Symbol == sub_symbol)
                    {
                        // The work touches controls, so it is queued with BeginInvoke onto the
                        // window's dispatcher instead of running on the calling thread.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                // The item is read when the queued work runs, so the OptionStyle
                                // goes to whatever position is selected at that moment.
                                var selected = combobox_position.SelectedItem as System.Windows.Controls.ComboBoxItem;
                                if (selected != null && selected.Tag != null)
                                {
                                    PositionData pd = selected.Tag as PositionData;
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnQuoteData] Symbol=" + quote.Symbol + " OptionStyle=" + quote.OptionStyle);
                                    // An empty OptionStyle leaves the subscription in place to
                                    // wait for a later quote. Once a style arrives it is stored on
                                    // the position, the symbol is unsubscribed so this happens
                                    // only once, and the button state is worked out again.
                                    if (quote.OptionStyle != "")
                                    {
                                        pd.OptionStyle = quote.OptionStyle;
                                        Quote.UnSubSymbol(QuoteAPI, 1, quote.Symbol);
                                        UpdatePositionCanExerciseStatus(pd);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                    else
                    {
                        // Drops subscriptions for symbols that are no longer the one this window
                        // is tracking.
                        Quote.UnSubSymbol(QuoteAPI, 1, quote.Symbol);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {

        }

        /// <summary>
        /// Give-up action: sends ACTIONTYPE=2 with the quantity typed in. The finally block closes
        /// the window on every path, including a declined confirmation and an exception.
        /// </summary>
        void btn_giveUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Positions with ValueType 1 ask for confirmation first, using the k09 text. Only
                // an explicit false result stops the request; a null DialogResult lets it go
                // ahead.
                if (data.ValueType == 1)
                {
                    TCoreAPI.DialogWindow dw = new TCoreAPI.DialogWindow(false);
                    dw.Owner = System.Windows.Application.Current.MainWindow;
                    dw.txtBlock1.Text = Func.GetResource("ExerciseWindow.k09", "").ToString();
                    dw.ShowDialog();
                    if (dw.DialogResult != null && !dw.DialogResult.GetValueOrDefault())
                    {
                        return;
                    }
                }

                // Casting the nullable spinner Value throws if it is empty. That exception is
                // logged and the window still closes.
                int qty = (int)intUpDown_qty.Value;
                if (ToggleButtons.TradeAPI != null)
                {
                    // For example, with a quantity of 3 and SumLongQty 5 this gives
                    // "SYMBOL=<symbol>&VOLUME=3&ACTIONTYPE=2&LONGQTY=5".
                    string info = "SYMBOL=" + data.Symbol + "&VOLUME=" + qty + "&ACTIONTYPE=2&LONGQTY=" + data.SumLongQty;
                    m_symbol = data.Symbol;
                    m_broker_acc = data.BrokerID + "-" + data.Account;

                     // stackPanel_type is only made visible for TC.O.SHFE symbols in
                     // combobox_position_SelectionChanged, so its visibility acts as the exchange
                     // test here. If none of the three radio buttons is checked, no CLOSE key is
                     // added.
                     if (stackPanel_type.Visibility != Visibility.Visible)//非上期所
                    {
                        info += "&CLOSE=1";
                    }
                    else
                    {
                        if (radioBtn_t.IsChecked == true) //当日行权转仓
                        {
                            info += "&CLOSE=2";
                        }
                        else if (radioBtn_y.IsChecked == true) //隔日行权转仓
                        {
                            info += "&CLOSE=3";
                        }
                        else if (radioBtn_auto.IsChecked == true) //到期前平仓
                        {
                            info += "&CLOSE=4";
                        }
                    }

                    int MsgID = 1;
                    // The account key is passed both in m_broker_acc and as a separate argument.
                    // The key is built as BrokerID-Account, matching the Tag of the account
                    // combobox items.
                    ToggleButtons.TradeAPI.GeneralQuery(MsgID, "ExecEtfOptExercise", info, 1, m_broker_acc);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "TradeAPI.GeneralQuery ExecEtfOptExercise " + info + " " + m_broker_acc);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Sets up the whole form for the selected position: panel visibility per exchange, data
        /// bindings, the quote subscription, quantity limits and button state.
        /// </summary>
        void combobox_position_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var selected = combobox_position.SelectedItem as System.Windows.Controls.ComboBoxItem;
                // A null selection occurs when combobox_account_SelectionChanged clears the list.
                // The form is blanked and both action buttons are disabled.
                if (selected == null || selected.Tag == null)
                {
                    text_security.DataContext = null;
                    grid1.DataContext = null;
                    grid_qty.DataContext = null;
                    btn_ok.IsEnabled = false;
                    btn_giveUp.IsEnabled = false;
                    text_msg.Visibility = Visibility.Collapsed;
                    text_msg2.Visibility = Visibility.Collapsed;
                }
                else
                {
                    PositionData pd = selected.Tag as PositionData;
                    data = pd;

                    // These visibility choices are later read by btn_ok_Click and btn_giveUp_Click
                    // to decide which CLOSEFLAG and CLOSE values are sent. The exercise-type panel
                    // appears only for SSE and SZSE symbols.
                    if (data.Symbol.StartsWith("TC.O.SSE") || data.Symbol.StartsWith("TC.O.SZSE"))
                    {
                        stackPanel_exerciseType.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        stackPanel_exerciseType.Visibility = Visibility.Collapsed;
                    }

                    if (data.Symbol.StartsWith("TC.O.SHFE"))
                    {
                        stackPanel_type.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        stackPanel_type.Visibility = Visibility.Collapsed;
                    }

                    // Unsubscribes the old symbol before subscribing the new one, so at most one
                    // symbol is subscribed at a time. The subscription lets QuoteAPI_OnQuoteData
                    // fill in OptionStyle.
                    if (QuoteAPI != null)
                    {
                        if (sub_symbol != "") Quote.UnSubSymbol(QuoteAPI, 1, sub_symbol);
                        sub_symbol = pd.Symbol;
                        Quote.SubSymbol(QuoteAPI, 1, sub_symbol);
                    }

                    text_security.DataContext = data;
                    grid1.DataContext = data;
                    grid_qty.DataContext = data;

                    // The close-flag combobox is only offered for SHFE and DCE symbols. Other
                    // exchanges get CLOSEFLAG=1 when the request is built.
                    if (data.Symbol.StartsWith("TC.O.SHFE") || data.Symbol.StartsWith("TC.O.DCE"))
                    {
                        stackPanel_closeflag.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        stackPanel_closeflag.Visibility = Visibility.Collapsed;
                    }

                    // CZCE symbols are capped by SumLongQty and all other symbols by
                    // LongAvailable. The same split is used in btn_ok_Click and
                    // intUpDown_qty_KeyUp. The spinner starts at the cap, so the default is the
                    // full quantity.
                    if (data.Symbol.Contains(".CZCE."))
                    {
                        intUpDown_qty.Maximum = data.SumLongQty;
                        text_maxQty1.Text = data.SumLongQty.ToString();
                        intUpDown_qty.Value = data.SumLongQty;
                    }
                    else
                    {
                        intUpDown_qty.Maximum = data.LongAvailable;
                        text_maxQty1.Text = data.LongAvailable.ToString();
                        intUpDown_qty.Value = data.LongAvailable;
                    }

                    // The item label starts with "-" whenever SumLongQty is not positive, because
                    // it is built as sign plus quantity. For example, SumLongQty 0 gives "-0
                    // <product>", so both buttons are disabled and text_msg2 is shown.
                    if (selected.Content.ToString().StartsWith("-"))
                    {
                        btn_ok.IsEnabled = false;
                        btn_giveUp.IsEnabled = false;
                        text_msg.Visibility = Visibility.Collapsed;
                        text_msg2.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // In combination mode the leg-two list is rebuilt for the newly selected
                        // first leg.
                        UpdatePositionCanExerciseStatus(pd);

                        if (m_exercise_type == 2) SetLeg2();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills combobox_position2 with the positions that can be paired with data as a
        /// combination exercise, then sets the leg-two quantity cap and the panels.
        /// </summary>
        private void SetLeg2()
        {
            try
            {
                // The account item's Tag is the "BrokerID-Account" string built in
                // ExerciseWindow_Loaded. It is compared against each position below.
                var selectedcomb = combobox_account.SelectedItem as System.Windows.Controls.ComboBoxItem;
                // Clearing the list drops any current selection, which resets data2 through
                // Combobox_position2_SelectionChanged.
                combobox_position2.Items.Clear();
                if (selectedcomb != null)
                {
                    PositionData sel = data;

                    string underlying1 = Common.GetUnderlying(sel.Symbol);
                    // A failed TryParse leaves the value at 0. The point value and strike
                    // comparisons below therefore work on 0 in that case.
                    decimal.TryParse(Util.GetInstrumentInfo(sel.Symbol).PointValue, out decimal pointvalue1);
                    decimal.TryParse(sel.StrikePrice, out decimal strikeprice1);

                    // Iterates a copy made by ToList rather than the shared position list itself.
                    var list = Common.list_all_position.ToList();
                    foreach (PositionData pd in list)
                    {
                        if (selectedcomb.Tag.ToString() == pd.BrokerID + "-" + pd.Account)
                        {
                            if (pd.ExerciseVisibility1 == Visibility.Visible || pd.ExerciseVisibility2 == Visibility.Visible || pd.ExerciseVisibility3 == Visibility.Visible || pd.ExerciseVisibility4 == Visibility.Visible)
                            {
                                // A candidate must be a different position object with the
                                // opposite CallPut, the same Month, the same underlying, an equal
                                // point value and an equal SetPRIADJ.
                                if (sel != pd && sel.CallPut != pd.CallPut && sel.Month == pd.Month)
                                {
                                    string underlying2 = Common.GetUnderlying(pd.Symbol);
                                    if (underlying1 == underlying2)
                                    {
                                        decimal.TryParse(Util.GetInstrumentInfo(pd.Symbol).PointValue, out decimal pointvalue2);

                                        if (pointvalue1 == pointvalue2)
                                        {
                                            decimal.TryParse(pd.StrikePrice, out decimal strikeprice2);
                                            // If the first leg is a call, the candidate put must
                                            // have a higher strike; if the first leg is a put, the
                                            // candidate call must have a lower strike. For
                                            // example, a call at 2.5 pairs with a put at 2.6 but
                                            // not with one at 2.5 or 2.4.
                                            if (sel.CallPut == "C")
                                            {
                                                if (strikeprice1 >= strikeprice2) continue;
                                            }
                                            else
                                            {
                                                if (strikeprice1 <= strikeprice2) continue;
                                            }

                                            string adj1 = Util.GetInstrumentInfo(sel.Symbol).SetPRIADJ;
                                            string adj2 = Util.GetInstrumentInfo(pd.Symbol).SetPRIADJ;
                                            if (adj1 == adj2)
                                            {
                                                if (pd.IsShow)
                                                {
                                                    // Uses the same display filter as the first-leg
                                                    // list: IsShow must be true and ExerciseVisibility1
                                                    // or ExerciseVisibility3 must be Visible.
                                                    if (pd.ExerciseVisibility1 == Visibility.Visible || pd.ExerciseVisibility3 == Visibility.Visible)
                                                    {
                                                        System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
                                                        item.Tag = pd;
                                                        // For example, SumLongQty 3 gives the label "+3
                                                        // <product>".
                                                        item.Content = (pd.SumLongQty > 0 ? "+" : "-") + pd.SumLongQty + " " + pd.Product;

                                                        combobox_position2.Items.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The first match is selected automatically. The second quantity panel
                    // replaces the first, and the buttons are enabled.
                    if (combobox_position2.Items.Count > 0)
                    {
                        // Setting SelectedIndex raises Combobox_position2_SelectionChanged, which
                        // sets data2 before the cap below is applied.
                        combobox_position2.SelectedIndex = 0;
                        stackPanel_qty1.Visibility = Visibility.Collapsed;
                        stackPanel_qty2.Visibility = Visibility.Visible;
                        stackPanel_buttons.IsEnabled = true;

                        var selectedpos = combobox_position2.SelectedItem as System.Windows.Controls.ComboBoxItem;
                        PositionData c2 = selectedpos.Tag as PositionData;
                        if (c2.Symbol.Contains(".CZCE."))
                        {
                            // The cap is the smaller quantity of the two legs. For example, 5 on
                            // the first leg and 3 on the second gives a maximum and default of 3.
                            intUpDown_qty2.Maximum = Math.Min(sel.SumLongQty, c2.SumLongQty);
                        }
                        else
                        {
                            intUpDown_qty2.Maximum = Math.Min(sel.LongAvailable, c2.LongAvailable);
                        }
                        intUpDown_qty2.Value = intUpDown_qty2.Maximum;
                        text_maxQty2.Text = intUpDown_qty2.Maximum.ToString();
                        text_noMatchSymbol.Visibility = Visibility.Collapsed;
                        combobox_position2.IsEnabled = true;
                    }
                    else
                    {
                        // With no matching leg the action buttons are disabled and
                        // text_noMatchSymbol tells the user why.
                        stackPanel_qty1.Visibility = Visibility.Visible;
                        stackPanel_qty2.Visibility = Visibility.Collapsed;
                        stackPanel_buttons.IsEnabled = false;
                        text_noMatchSymbol.Visibility = Visibility.Visible;
                        combobox_position2.IsEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Tracks the chosen second leg in data2 and recomputes the paired quantity cap from both
        /// legs.
        /// </summary>
        private void Combobox_position2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var selected = combobox_position2.SelectedItem as System.Windows.Controls.ComboBoxItem;
                if (selected == null || selected.Tag == null)
                {
                    // A null data2 makes btn_ok_Click fall back to a single-symbol request.
                    data2 = null;
                }
                else
                {
                    PositionData pd = selected.Tag as PositionData;
                    data2 = pd;
                    // Which quantity is used depends on whether the first leg, data, is a CZCE
                    // symbol.
                    if (data.Symbol.Contains(".CZCE."))
                    {
                        intUpDown_qty2.Maximum = Math.Min(data.SumLongQty, data2.SumLongQty);
                    }
                    else
                    {
                        intUpDown_qty2.Maximum = Math.Min(data.LongAvailable, data2.LongAvailable);
                    }
                    intUpDown_qty2.Value = intUpDown_qty2.Maximum;
                    text_maxQty2.Text = intUpDown_qty2.Maximum.ToString();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Decides whether exercising is allowed now and which exchange-specific controls and
        /// quantity minimum apply.
        /// </summary>
        private void UpdatePositionCanExerciseStatus(PositionData pd)
        {
            try
            {
                string canExerciseAnyTime = Func.GetAppCommonProperty("OrderManager_CanExerciseAnyTime", "").ToString();//获取配置是否能随时行权
                // When OptionStyle is "0", the buttons are enabled only if the anytime setting is
                // "1" or LeftDay is 0. Any other OptionStyle, including an empty one, enables
                // them.
                if (pd.OptionStyle == "0")
                {
                    if (canExerciseAnyTime == "1")//1能随时行权
                    {
                        btn_ok.IsEnabled = true;
                        btn_giveUp.IsEnabled = true;
                        text_msg.Visibility = Visibility.Collapsed;
                        text_msg2.Visibility = Visibility.Collapsed;
                    }
                    else                   //不能随时行权 
                    {
                        if (pd.LeftDay == 0)
                        {
                            btn_ok.IsEnabled = true;
                            btn_giveUp.IsEnabled = true;
                            text_msg.Visibility = Visibility.Collapsed;
                            text_msg2.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            btn_ok.IsEnabled = false;
                            btn_giveUp.IsEnabled = false;
                            text_msg.Visibility = Visibility.Visible;
                            text_msg2.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                else
                {
                    btn_ok.IsEnabled = true;
                    btn_giveUp.IsEnabled = true;
                    text_msg.Visibility = Visibility.Collapsed;
                    text_msg2.Visibility = Visibility.Collapsed;
                }

                // For DCE symbols the give-up button is hidden and the minimum becomes 0. A
                // quantity of 0 then sends btn_ok_Click down its zero-quantity branch.
                if (pd.Symbol.Contains(".DCE."))
                {
                    btn_giveUp.Visibility = Visibility.Collapsed;
                    text_msg3.Visibility = Visibility.Visible;
                    text_msg4.Visibility = Visibility.Collapsed;
                    intUpDown_qty.Minimum = 0;
                }
                else
                {
                    if (pd.Symbol.StartsWith("TC.O.SSE") || pd.Symbol.StartsWith("TC.O.SZSE"))//上交所和深交所不支持放弃行权
                    {
                        btn_giveUp.Visibility = Visibility.Collapsed;
                        text_msg4.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        btn_giveUp.Visibility = Visibility.Visible;
                        text_msg4.Visibility = Visibility.Visible;
                    }

                    text_msg3.Visibility = Visibility.Collapsed;
                    // Every exchange other than DCE requires at least 1 lot.
                    intUpDown_qty.Minimum = 1;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the account list from positions that are shown and exercisable, one entry per
        /// broker/account pair, then selects the account of the preselected position.
        /// </summary>
        void ExerciseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> tmp = new List<string>();
                Dictionary<string, string> dic = new Dictionary<string, string>();
                var list = Common.list_all_position.ToList();
                foreach (PositionData pd in list)
                {
                    if (pd.IsShow)
                    {
                        if (pd.ExerciseVisibility1 == Visibility.Visible || pd.ExerciseVisibility3 == Visibility.Visible)
                        {
                            // Uses "BrokerID,Account" as the key so that duplicates are skipped.
                            // The display name comes from the first position seen for each key,
                            // and the keys are sorted as strings.
                            string ss = pd.BrokerID + "," + pd.Account;
                            if (!tmp.Contains(ss))
                            {
                                tmp.Add(ss);
                                dic[ss] = pd.ShowAccount;
                            }
                        }
                    }
                }

                tmp.Sort();
                foreach (string s in tmp)
                {
                    System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
                    string[] ss = s.Split(',');
                    string brokerID = ss[0];
                    string account = ss[1];
                    // The Tag is rebuilt with "-" so it matches the "BrokerID-Account" comparisons
                    // in the other handlers.
                    item.Tag = brokerID + "-" + account;
                    item.Content = dic[s];
                    combobox_account.Items.Add(item);

                    // Setting SelectedItem raises combobox_account_SelectionChanged, which fills
                    // the position list and reselects data. If no account matches, nothing is
                    // selected and the position list stays empty.
                    if (data.BrokerID == brokerID && data.Account == account)
                    {
                        combobox_account.SelectedItem = item;
                    }
                }
                Icon = System.Windows.Application.Current.MainWindow.Icon;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the first-leg list for the selected account and current mode. RadioButton_Click
        /// also calls it directly with null arguments.
        /// </summary>
        void combobox_account_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var selected = combobox_account.SelectedItem as System.Windows.Controls.ComboBoxItem;
                int j = -1;
                // Clearing both lists triggers their selection handlers with a null item, which
                // blanks the form and data2 before the lists are refilled.
                combobox_position.Items.Clear();
                combobox_position2.Items.Clear();
                if (selected != null)
                {
                    var list = Common.list_all_position.ToList();
                    foreach (PositionData pd in list)
                    {
                        if (selected.Tag.ToString() == pd.BrokerID + "-" + pd.Account)
                        {
                            if (pd.ExerciseVisibility1 == Visibility.Visible || pd.ExerciseVisibility2 == Visibility.Visible || pd.ExerciseVisibility3 == Visibility.Visible || pd.ExerciseVisibility4 == Visibility.Visible)
                            {
                                // In single mode every exercisable position is listed. In
                                // combination mode only SSE and SZSE symbols pass this test.
                                if (!(m_exercise_type == 2 && !(pd.Symbol.StartsWith("TC.O.SSE") || pd.Symbol.StartsWith("TC.O.SZSE"))))//组合行权选上交所和深交所
                                {
                                    if (pd.IsShow)
                                    {
                                        if (pd.ExerciseVisibility1 == Visibility.Visible || pd.ExerciseVisibility3 == Visibility.Visible)
                                        {
                                            System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
                                            item.Tag = pd;
                                            item.Content = (pd.SumLongQty > 0 ? "+" : "-") + pd.SumLongQty + " " + pd.Product;

                                            combobox_position.Items.Add(item);

                                            // Reference equality finds the current data object, so
                                            // the same position stays selected after the list is
                                            // rebuilt.
                                            if (pd == data)
                                            {
                                                j = combobox_position.Items.Count - 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Falls back to the first item if data is not in the list. An empty list leaves
                // the blank state from the clear above.
                if (j >= 0)
                {
                    combobox_position.SelectedIndex = j;
                }
                else if (combobox_position.Items.Count > 0)
                {
                    combobox_position.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Exercise action. It first checks that a position exists, then either sends a
        /// zero-quantity request with ACTIONTYPE=2 or a normal ACTIONTYPE=1 request, single or
        /// combined.
        /// </summary>
        void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Set only when the empty-position dialog is shown. It keeps the window open on that
            // path, while every other exit, including a declined confirmation or an exception,
            // closes the window in finally.
            bool emptyPos = false;

            try
            {
                // Single mode checks the first leg's cap. Combination mode checks the paired cap
                // only when the leg-two quantity panel is showing.
                if (m_exercise_type == 1)
                {
                    if (data.Symbol.Contains(".CZCE."))
                    {
                        if (data.SumLongQty <= 0)
                        {
                            emptyPos = true;
                            DialogWindow dw = new DialogWindow(10, true);
                            dw.Owner = this;
                            dw.ShowDialog();
                            return;
                        }
                    }
                    else
                    {
                        if (data.LongAvailable <= 0)
                        {
                            emptyPos = true;
                            DialogWindow dw = new DialogWindow(10, true);
                            dw.Owner = this;
                            dw.ShowDialog();
                            return;
                        }
                    }
                }
                else
                {
                    if (stackPanel_qty2.Visibility == Visibility.Visible)
                    {
                        if (intUpDown_qty2.Maximum <= 0)
                        {
                            emptyPos = true;
                            DialogWindow dw = new DialogWindow(10, true);
                            dw.Owner = this;
                            dw.ShowDialog();
                            return;
                        }
                    }
                }

                // A quantity of zero can be reached when UpdatePositionCanExerciseStatus has set
                // Minimum to 0, which it does for DCE symbols.
                int qty = (int)intUpDown_qty.Value;
                if (qty == 0)
                {
                    if (data.ValueType == 1)
                    {
                        TCoreAPI.DialogWindow dw = new TCoreAPI.DialogWindow(false);
                        dw.Owner = System.Windows.Application.Current.MainWindow;
                        dw.txtBlock1.Text = Func.GetResource("ExerciseWindow.k09", "").ToString();
                        dw.ShowDialog();
                        if (dw.DialogResult != null && !dw.DialogResult.GetValueOrDefault())
                        {
                            return;
                        }
                    }

                    if (ToggleButtons.TradeAPI != null)
                    {
                        // The zero-quantity path sends the whole SumLongQty as VOLUME with
                        // ACTIONTYPE=2 and adds no CLOSEFLAG or CLOSE keys. For example,
                        // SumLongQty 4 gives "VOLUME=4&ACTIONTYPE=2&LONGQTY=4".
                        string info = "SYMBOL=" + data.Symbol + "&VOLUME=" + data.SumLongQty + "&ACTIONTYPE=2&LONGQTY=" + data.SumLongQty;
                        m_symbol = data.Symbol;
                        m_broker_acc = data.BrokerID + "-" + data.Account;

                        int MsgID = 1;
                        ToggleButtons.TradeAPI.GeneralQuery(MsgID, "ExecEtfOptExercise", info, 1, m_broker_acc);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "TradeAPI.GeneralQuery ExecEtfOptExercise " + info + " " + m_broker_acc);
                    }
                }
                else
                {
                    // Positions with ValueType 2 ask for confirmation using the k08 text. As
                    // above, only an explicit false result cancels the request.
                    if (data.ValueType == 2)
                    {
                        TCoreAPI.DialogWindow dw = new TCoreAPI.DialogWindow(false);
                        dw.Owner = System.Windows.Application.Current.MainWindow;
                        dw.txtBlock1.Text = Func.GetResource("ExerciseWindow.k08", "").ToString();
                        dw.ShowDialog();
                        if (dw.DialogResult != null && !dw.DialogResult.GetValueOrDefault())
                        {
                            return;
                        }
                    }

                    // Both branches of this check build and send the same request, so any change
                    // to the request format has to be made in each of them.
                    if (checkBox_autoExercise.IsChecked == true)
                    {
                        if (ToggleButtons.TradeAPI != null)
                        {
                            string info = "";

                            if (data != null && data2 != null)
                            {
                                // Joins the two legs into one symbol. With "TC.O.SSE.X1" and
                                // "TC.O.SSE.X2", tmp2 is "TC.O.SSE.", the symbol becomes
                                // "TC.O.SSE.X1^X2", and then "TC.O2.SSE.X1^X2". A symbol with
                                // fewer than three dot-separated parts throws, which is logged.
                                string symbol = data.Symbol + "^";
                                string[] tmp = data.Symbol.Split('.');
                                string tmp2 = tmp[0] + "." + tmp[1] + "." + tmp[2] + ".";
                                symbol += data2.Symbol.Replace(tmp2, "");
                                symbol = symbol.Replace("TC.O.", "TC.O2.");//组合期权symbol一律用TC.O2
                                info = "SYMBOL=" + symbol;
                                m_symbol = symbol;
                                // A combination request sends the paired quantity from
                                // intUpDown_qty2 as VOLUME.
                                qty = (int)intUpDown_qty2.Value;
                            }
                            else if (data != null)
                            {
                                info = "SYMBOL=" + data.Symbol;
                                m_symbol = data.Symbol;
                            }

                            // LONGQTY always comes from the first leg's SumLongQty, even in
                            // combination mode.
                            info += "&VOLUME=" + qty + "&ACTIONTYPE=1&LONGQTY=" + data.SumLongQty;

                            // If the close-flag panel is visible but nothing is selected in it, no
                            // CLOSEFLAG key is added.
                            if (stackPanel_closeflag.Visibility == Visibility.Visible) //上期所、大商所
                            {
                                var comboBox_closeflag1 = comboBox_closeflag.SelectedItem as System.Windows.Controls.ComboBoxItem;
                                if (comboBox_closeflag1 != null)
                                {
                                    info += "&CLOSEFLAG=" + comboBox_closeflag1.Tag.ToString();
                                }
                            }
                            else//其他交易所
                            {
                                info += "&CLOSEFLAG=1";
                            }

                            if (stackPanel_type.Visibility != Visibility.Visible)//非上期所
                            {
                                info += "&CLOSE=1";
                            }
                            else
                            {
                                if (radioBtn_t.IsChecked == true) //当日行权转仓
                                {
                                    info += "&CLOSE=2";
                                }
                                else if (radioBtn_y.IsChecked == true) //隔日行权转仓
                                {
                                    info += "&CLOSE=3";
                                }
                                else if (radioBtn_auto.IsChecked == true) //到期前平仓
                                {
                                    info += "&CLOSE=4";
                                }
                            }

                            // The account key is taken from the first leg. SetLeg2 only offers
                            // second legs from the same account.
                            m_broker_acc = data.BrokerID + "-" + data.Account;
                            int MsgID = 1;
                            ToggleButtons.TradeAPI.GeneralQuery(MsgID, "ExecEtfOptExercise", info, 1, m_broker_acc);
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "TradeAPI.GeneralQuery ExecEtfOptExercise " + info + " " + m_broker_acc);
                        }
                    }
                    else
                    {
                        if (ToggleButtons.TradeAPI != null)
                        {
                            string info = "";

                            if (data != null && data2 != null)
                            {
                                string symbol = data.Symbol + "^";
                                string[] tmp = data.Symbol.Split('.');
                                string tmp2 = tmp[0] + "." + tmp[1] + "." + tmp[2] + ".";
                                symbol += data2.Symbol.Replace(tmp2, "");
                                symbol = symbol.Replace("TC.O.", "TC.O2.");//组合期权symbol一律用TC.O2
                                info = "SYMBOL=" + symbol;
                                m_symbol = symbol;
                                qty = (int)intUpDown_qty2.Value;
                            }
                            else if (data != null)
                            {
                                info = "SYMBOL=" + data.Symbol;
                                m_symbol = data.Symbol;
                            }

                            info += "&VOLUME=" + qty + "&ACTIONTYPE=1&LONGQTY=" + data.SumLongQty;

                            if (stackPanel_closeflag.Visibility == Visibility.Visible) //上期所、大商所
                            {
                                var comboBox_closeflag1 = comboBox_closeflag.SelectedItem as System.Windows.Controls.ComboBoxItem;
                                if (comboBox_closeflag1 != null)
                                {
                                    info += "&CLOSEFLAG=" + comboBox_closeflag1.Tag.ToString();
                                }
                            }
                            else//其他交易所
                            {
                                info += "&CLOSEFLAG=1";
                            }

                            if (stackPanel_type.Visibility != Visibility.Visible)//非上期所
                            {
                                info += "&CLOSE=1";
                            }
                            else
                            {
                                if (radioBtn_t.IsChecked == true) //当日行权转仓
                                {
                                    info += "&CLOSE=2";
                                }
                                else if (radioBtn_y.IsChecked == true) //隔日行权转仓
                                {
                                    info += "&CLOSE=3";
                                }
                                else if (radioBtn_auto.IsChecked == true) //到期前平仓
                                {
                                    info += "&CLOSE=4";
                                }
                            }

                            m_broker_acc = data.BrokerID + "-" + data.Account;
                            int MsgID = 1;
                            ToggleButtons.TradeAPI.GeneralQuery(MsgID, "ExecEtfOptExercise", info, 1, m_broker_acc);
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "TradeAPI.GeneralQuery ExecEtfOptExercise " + info + " " + m_broker_acc);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                // This block runs after the early returns above, so only the empty-position path
                // leaves the window open.
                if (emptyPos == false)
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Hooks the templated close button and title bar. If either part is absent from the
        /// template it is simply skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                System.Windows.Controls.Button btn_close = GetTemplateChild("PART_Close") as System.Windows.Controls.Button;
                if (btn_close != null)
                {
                    btn_close.Click += btn_close_Click;
                }

                System.Windows.Controls.Border bdr = GetTemplateChild("PART_TITLEBAR") as System.Windows.Controls.Border;
                if (bdr != null)
                {
                    bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Lets the user drag the window by its custom title bar.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Clamps typed quantities on key release. Text that does not parse counts as 0 and is
        /// raised to Minimum, and values above the position's cap are lowered to the cap. For
        /// example, typing 9 with LongAvailable 5 shows 5.
        /// </summary>
        private void intUpDown_qty_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                int num = 0;
                int.TryParse(intUpDown_qty.Text, out num);
                // Caps against the same quantities that combobox_position_SelectionChanged uses
                // for Maximum: SumLongQty for CZCE and LongAvailable otherwise.
                if (data.Symbol.Contains(".CZCE."))
                {
                    if (num > data.SumLongQty)
                    {
                        num = data.SumLongQty;
                        intUpDown_qty.Value = num;
                        intUpDown_qty.Text = num.ToString();
                        e.Handled = true;
                    }
                    else if (num < intUpDown_qty.Minimum.Value)
                    {
                        num = intUpDown_qty.Minimum.Value;
                        intUpDown_qty.Value = num;
                        intUpDown_qty.Text = num.ToString();
                        e.Handled = true;
                    }
                }
                else
                {
                    if (num > data.LongAvailable)
                    {
                        num = data.LongAvailable;
                        intUpDown_qty.Value = num;
                        intUpDown_qty.Text = num.ToString();
                        e.Handled = true;
                    }
                    else if (num < intUpDown_qty.Minimum.Value)
                    {
                        num = intUpDown_qty.Minimum.Value;
                        intUpDown_qty.Value = num;
                        intUpDown_qty.Text = num.ToString();
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Escape closes the window just like the cancel button.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Switches between single and combination mode based on the radio button Tag.
        /// m_exercise_type is set before the lists are rebuilt, because the account filter and the
        /// position handler both read it.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selected = sender as System.Windows.Controls.RadioButton;
                if (selected.Tag.ToString() == "1")//NormalPosition
                {
                    text_noMatchSymbol.Visibility = Visibility.Collapsed;
                    combobox_position2.IsEnabled = true;
                    m_exercise_type = 1;
                    // Rebuilds the position list for single mode. data is reselected if it is
                    // still listed.
                    combobox_account_SelectionChanged(combobox_account, null);
                    grid2.Visibility = Visibility.Collapsed;
                    // Leaving combination mode drops the second leg and restores the
                    // single-quantity panel, so btn_ok_Click sends a single-symbol request.
                    combobox_position2.Items.Clear();
                    stackPanel_qty1.Visibility = Visibility.Visible;
                    stackPanel_qty2.Visibility = Visibility.Collapsed;
                    data2 = null;
                    stackPanel_buttons.IsEnabled = true;

                    UpdatePositionCanExerciseStatus(data);
                }
                else if (selected.Tag.ToString() == "2")//CombPosition
                {
                    text_noMatchSymbol.Visibility = Visibility.Collapsed;
                    combobox_position2.IsEnabled = true;
                    m_exercise_type = 2;
                    // Rebuilds the position list so that only SSE and SZSE positions remain,
                    // before the second-leg list is filled.
                    combobox_account_SelectionChanged(combobox_account, null);
                    grid2.Visibility = Visibility.Visible;
                    // Fills the second-leg list and caps for whatever data is now selected.
                    SetLeg2();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
