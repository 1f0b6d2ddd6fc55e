/*
 * Hosts the option sheet's main user control and routes keyboard shortcuts across its panels. The
 * constructor reads broker mode, bid/ask-volume display and a set of hotkey strings from the
 * application's common properties. It then hooks key, closing and window-state events on the
 * application's main window. MainWindow_PreviewKeyDown turns each key press into a text such as
 * "Ctrl+Shift+F5" and compares it with those hotkeys to switch product or quote tab, move the
 * selected quote cell, toggle display modes, and place or cancel orders. MainWindow_KeyUp
 * separately handles Alt combinations for UserControl4. Cell moves use GetCell and FindVisualChild
 * to reach the visual cell for focus, and defer scrolling to the dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;


using FastOrderBox;
using I4Framework;
using static I4Framework.Define;
using TCommonCSharpAPILib;
using TCoreAPI;
using TCTradeWrapperAPILib;


namespace OptionSheets
{
    /// <summary>
    /// Interaction logic for MainControl.xaml
    /// </summary>
    public partial class MainControl : UserControl
    {
        public bool uc3_symbol_link = false;
        public bool uc4_symbol_link = false;
        public SettingWindow settingWin;
        public AlertSetting alertSetting;
        public HotKeySetting hotKeySetting;
        public Dictionary<string, decimal> dict_alert_iv_up = new Dictionary<string, decimal>();
        public Dictionary<string, decimal> dict_alert_iv_down = new Dictionary<string, decimal>();
        public Dictionary<string, int> dict_alert_volume = new Dictionary<string, int>();

        public string m_symbol = "";

        List<string> list_underlying = new List<string>();
        public string underlying_hot = "";
        public string HotMonth = "";
        private Boolean needJumpToATM = true;
        public Dictionary<string, List<DataGridForVertical>> dic_Month2DGFV = new Dictionary<string, List<DataGridForVertical>>();
        public Dictionary<string, List<string>> dic_Month2ATM = new Dictionary<string, List<string>>();
        public Dictionary<string, decimal> dict_MonthNStrike2iv = new Dictionary<string, decimal>();
        public GeneralSetting generalSetting = new GeneralSetting();
        string calls = "";
        public bool is_iv_reseted = false;
        private System.Threading.Timer queueTimer;
        internal Dictionary<string, decimal> dict_strikeString_to_strikeDecimal = new Dictionary<string, decimal>();
        List<string> list_sub_symbol = new List<string>();
        List<string> list_report_symbol = new List<string>();
        Dictionary<string, List<decimal>> dict_month_strke = new Dictionary<string, List<decimal>>();
        Dictionary<string, string> dict_quote_data = new Dictionary<string, string>();
        Dictionary<string, QuoteData> dict_binding_data = new Dictionary<string, QuoteData>();
        Dictionary<string, List<AlertColorData>> dict_binding_alert_color = new Dictionary<string, List<AlertColorData>>();
        Boolean isFirstTimeUpdate = true;
        Boolean s3_is_empty = true;
        public String class_key = "";
        Boolean isFirstRestoreOrderWin = true;
        Dictionary<String, Border> dict_border = new Dictionary<string, Border>();
        public Dictionary<decimal, int> dict_five_leaves_qty_buy = new Dictionary<decimal, int>();
        public Dictionary<decimal, int> dict_five_leaves_qty_sell = new Dictionary<decimal, int>();
        /// <summary>
        /// ConcurrentQueue allows enqueue and dequeue from different threads without an external
        /// lock.
        /// </summary>
        private ConcurrentQueue<RPTExecutionReport> executionReportQueue = new ConcurrentQueue<RPTExecutionReport>();
        private ConcurrentQueue<OnAccountUpdateStruct> onAccountUpdateQueue = new ConcurrentQueue<OnAccountUpdateStruct>();
        private Queue calc_greeks_queue = new Queue();
        private bool is_underlying_hot_first_quote = true;
        public bool needSetFastOrderWindowAccount = true;

        public MainControl()
        {
            InitializeComponent();
            // Publishes this instance through the static self field, the same way
            // UserControl1.self to UserControl4.self are reached below. The field holds only the
            // most recently constructed instance.
            MainControl.self = this;
            // The new instance is not stored, so only the side effects of its constructor count
            // here.
            new CommonControl.MainControl(true, true);
            // A missing or non-numeric property falls back to 0. For example, a stored "1" gives
            // BrokerMode 1, and "abc" fails TryParse and leaves 0.
            if (!int.TryParse(Func.GetAppCommonProperty("BrokerMode", "0").ToString(), out BrokerMode))
            {
                BrokerMode = 0;
            }
            if (!int.TryParse(Func.GetAppCommonProperty("ShowBidAskVolume", "0").ToString(), out ShowBidAskVolume))
            {
                ShowBidAskVolume = 0;
            }

            // The rest of the setup waits for the Loaded event, after the visual tree exists.
            this.Loaded += MainControl_Loaded;

            // Each hotkey defaults to an empty string. A hotkey only fires when its text equals,
            // character for character, what MainWindow_PreviewKeyDown builds: modifiers in the
            // order Ctrl, Shift, Alt, joined by "+", then the key name.
            HotKey_ChangeProduct = Func.GetAppCommonProperty("OptionSheets_HotKey_ChangeProduct", "").ToString();
            HotKey_ChangeQuoteToRightOne = Func.GetAppCommonProperty("OptionSheets_HotKey_ChangeQuoteToRightOne", "").ToString();
            HotKey_ChangeQuoteToLeftOne = Func.GetAppCommonProperty("OptionSheets_HotKey_ChangeQuoteToLeftOne", "").ToString();
            HotKey_MoveCell = Func.GetAppCommonProperty("OptionSheets_HotKey_MoveCell", "").ToString();
            HotKey_MoveOuterCell = Func.GetAppCommonProperty("OptionSheets_HotKey_MoveOuterCell", "").ToString();
            HotKey_SelectMultiQuoteCell = Func.GetAppCommonProperty("OptionSheets_HotKey_SelectMultiQuoteCell", "").ToString();
            HotKey_CancelSelectCell = Func.GetAppCommonProperty("OptionSheets_HotKey_CancelSelectCell", "").ToString();
            HotKey_ChangeOrderQty = Func.GetAppCommonProperty("OptionSheets_HotKey_ChangeOrderQty", "").ToString();
            HotKey_ChangePriceType = Func.GetAppCommonProperty("OptionSheets_HotKey_ChangePriceType", "").ToString();
            HotKey_ChangeOrderTick = Func.GetAppCommonProperty("OptionSheets_HotKey_ChangeOrderTick", "").ToString();
            HotKey_ShowBidAskVolume = Func.GetAppCommonProperty("OptionSheets_HotKey_ShowBidAskVolume", "").ToString();
            HotKey_ChangeBrokerMode = Func.GetAppCommonProperty("OptionSheets_HotKey_ChangeBrokerMode", "").ToString();
            HotKey_NewOrder = Func.GetAppCommonProperty("OptionSheets_HotKey_NewOrder", "").ToString();
            HotKey_CancelAllOrder = Func.GetAppCommonProperty("OptionSheets_HotKey_CancelAllOrder", "").ToString();
            HotKey_CancelBuyOrder = Func.GetAppCommonProperty("OptionSheets_HotKey_CancelBuyOrder", "").ToString();
            HotKey_CancelSellOrder = Func.GetAppCommonProperty("OptionSheets_HotKey_CancelSellOrder", "").ToString();
            HotKey_ChangeToFiveOrder = Func.GetAppCommonProperty("OptionSheets_HotKey_ChangeToFiveOrder", "").ToString();
            HotKey_FiveBuy = Func.GetAppCommonProperty("OptionSheets_HotKey_FiveBuy", "").ToString();
            HotKey_FiveSell = Func.GetAppCommonProperty("OptionSheets_HotKey_FiveSell", "").ToString();
            HotKey_FiveMarketBuy = Func.GetAppCommonProperty("OptionSheets_HotKey_FiveMarketBuy", "").ToString();
            HotKey_FiveMarketSell = Func.GetAppCommonProperty("OptionSheets_HotKey_FiveMarketSell", "").ToString();
            HotKey_FiveCancelAllOrder = Func.GetAppCommonProperty("OptionSheets_HotKey_FiveCancelAllOrder", "").ToString();
            HotKey_FiveCancelBuyOrder = Func.GetAppCommonProperty("OptionSheets_HotKey_FiveCancelBuyOrder", "").ToString();
            HotKey_FiveCancelSellOrder = Func.GetAppCommonProperty("OptionSheets_HotKey_FiveCancelSellOrder", "").ToString();
            HotKey_FiveChangeQuote1 = Func.GetAppCommonProperty("OptionSheets_HotKey_FiveChangeQuote1", "").ToString();
            HotKey_FiveChangeQuote2 = Func.GetAppCommonProperty("OptionSheets_HotKey_FiveChangeQuote2", "").ToString();

            // PreviewKeyDown tunnels from the main window down to the focused element, so hotkeys
            // are seen before any child control can consume the key. Setting Handled there stops
            // the key from reaching the child.
            Application.Current.MainWindow.PreviewKeyDown += new KeyEventHandler(MainWindow_PreviewKeyDown);
            Application.Current.MainWindow.KeyUp += new KeyEventHandler(MainWindow_KeyUp);
            // Order windows are saved before the main window closes. This handler runs even if
            // another Closing handler later cancels the close.
            Application.Current.MainWindow.Closing += MainWindow_Closing;

            Func.RegisterMessage(this, "OptionSheets_ShowBidAskVolume", false);
            Func.RegisterMessage(this, "OptionSheets_TransWay", false);
            Func.RegisterMessage(this, "OptionSheets_JumpToATM", false);

            //當主視窗縮小時，報價視窗和下單視窗要直接顯示在他的後面
            Application.Current.MainWindow.StateChanged += MainWindow_StateChanged;

            //第一次調取債券的交易單位較耗時，所以先在後台調取一次。
            Util.GetBondsLongTradingUnit("TC.S.SSE.204000");
            // The results are discarded; only the time spent in these calls matters.
            Util.GetBondsShortTradingUnit("TC.S.SSE.204180");
            Util.GetBondsLongTradingUnit("TC.S.SZSE.131000");
            Util.GetBondsShortTradingUnit("TC.S.SZSE.131050");
        }

        /// <summary>
        /// In WPF an owned window is minimized together with its owner. On minimize, each order
        /// window is therefore detached (Owner = null) and shown normally, so it stays visible on
        /// its own. On any other state it is re-attached, so it stays above the main window again.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                // ToList iterates over a snapshot, so changes to dict_orderWin during Show cannot
                // break the enumeration.
                foreach (FastOrderBoxMainWindow win in dict_orderWin.Values.ToList<FastOrderBoxMainWindow>())
                {
                    Window win_tmp = (Window)win;
                    win_tmp.Owner = null;
                    win_tmp.WindowState = WindowState.Normal;
                    win_tmp.Show();
                }
            }
            else
            {
                foreach (FastOrderBoxMainWindow win in dict_orderWin.Values.ToList<FastOrderBoxMainWindow>())
                {
                    Window win_tmp = (Window)win;
                    win_tmp.Owner = Application.Current.MainWindow;
                    win_tmp.WindowState = WindowState.Normal;
                    win_tmp.Show();
                }
            }
        }

        /// <summary>
        /// Saves the order windows while they still exist, before the main window and its owned
        /// windows close.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            SaveOrderWindow();
        }

        /// <summary>
        /// Handles only Alt combinations aimed at UserControl4, and acts when the key is released.
        /// A combination with Alt held cannot be matched in MainWindow_PreviewKeyDown, because
        /// there the pressed key is reported as System and dropped from the built text.
        /// </summary>
        public void MainWindow_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Only the Alt flag is examined. Any other modifiers held at the same time are
                // ignored, so Ctrl+Alt+B and Alt+B both produce "Alt+B".
                if (Keyboard.Modifiers != ModifierKeys.None)
                {
                    if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
                    {
                        String s = "Alt";
                        // While Alt is held, WPF reports e.Key as Key.System and puts the real key
                        // in e.SystemKey. Inside this branch the condition is always true, so
                        // SystemKey is used. Example: Alt+B gives s = "Alt+B".
                        Key key = Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) ? e.SystemKey : e.Key;
                        s += "+" + key;

                        // The four configurable Five hotkeys must therefore be stored in the form
                        // "Alt+<Key>" to match here.
                        if (s == HotKey_FiveMarketBuy)
                        {
                            UserControl4.self.btn_market_buy_Click(null, null);
                            e.Handled = true;
                        }
                        else if (s == HotKey_FiveMarketSell)
                        {
                            UserControl4.self.btn_market_sell_Click(null, null);
                            e.Handled = true;
                        }
                        else if (s == HotKey_FiveCancelBuyOrder)
                        {
                            UserControl4.self.btn_cancel_Click(UserControl4.self.btn_cancel_buy, null);
                            e.Handled = true;
                        }
                        else if (s == HotKey_FiveCancelSellOrder)
                        {
                            UserControl4.self.btn_cancel_Click(UserControl4.self.btn_cancel_sell, null);
                            e.Handled = true;
                        }
                        else if (s == "Alt+Up" || s == "Alt+Down")
                        {
                            int index = UserControl4.self.dataGrid.SelectedIndex;
                            if (index == -1)
                            {
                                for (int i = 0; i < UserControl4.self.dataGrid.Items.Count; i++)
                                {
                                    FiveData data = UserControl4.self.dataGrid.Items[i] as FiveData;
                                    if (data.Price != null && data.Price != "")
                                    {
                                        index = i;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                if (s == "Alt+Up")
                                {
                                    index--;
                                }
                                else if (s == "Alt+Down")
                                {
                                    index++;
                                }

                                // Clamp to the grid. Example: with 10 rows, Alt+Down on row 9
                                // gives 10, clamped back to 9; Alt+Up on row 0 stays 0.
                                if (index < 0)
                                {
                                    index = 0;
                                }
                                if (index > UserControl4.self.dataGrid.Items.Count - 1)
                                {
                                    index = UserControl4.self.dataGrid.Items.Count - 1;
                                }
                            }

                            UserControl4.self.dataGrid.SelectedIndex = index;
                            e.Handled = true;
                        }
                        else if (s == "Alt+Left" || s == "Alt+Right")
                        {
                            if (UserControl4.self.tabControl.SelectedIndex == 0)
                            {
                                UserControl4.self.tabControl.SelectedIndex = 1;
                            }
                            else
                            {
                                UserControl4.self.tabControl.SelectedIndex = 0;
                            }
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failing shortcut does not escape
                // the key event.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 熱鍵事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Auto-repeat is ignored, so holding a key triggers its action once, for example
                // one new order per press.
                if (e.IsRepeat)
                {
                    return;
                }

                // keyConverter turns the pressed key into its name. With Alt held the name is the
                // System key, which is why the Alt branch below also checks for "System".
                string temp = keyConverter.ConvertToString(e.Key);
                string key_value = "";
                // is_key becomes false when the pressed key is itself a modifier, so it is not
                // appended twice. Example: pressing LeftCtrl gives "LeftCtrl", which contains
                // "Ctrl", so key_value is just "Ctrl". Pressing F5 while Ctrl and Shift are held
                // gives "Ctrl+Shift+F5".
                bool is_key = true;
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                {
                    if (key_value.Length > 0)
                    {
                        key_value += "+";
                    }
                    key_value += "Ctrl";
                    if (temp.Contains("Ctrl"))
                    {
                        is_key = false;
                    }
                }
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                {
                    if (key_value.Length > 0)
                    {
                        key_value += "+";
                    }
                    key_value += "Shift";
                    if (temp.Contains("Shift"))
                    {
                        is_key = false;
                    }
                }
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
                {
                    if (key_value.Length > 0)
                    {
                        key_value += "+";
                    }
                    key_value += "Alt";
                    if (temp.Contains("Alt"))
                    {
                        is_key = false;
                    }
                    else if (temp.Contains("System"))
                    {
                        is_key = false;
                    }
                }
                //特別的key
                if (is_key)
                {
                    if (key_value.Length > 0)
                    {
                        key_value += "+";
                    }
                    key_value += temp;
                }


                // A bare Tab is swallowed for the whole main window, which stops WPF's Tab focus
                // navigation. Shift+Tab builds "Shift+Tab" and still passes through.
                if (key_value == "Tab")
                {
                    e.Handled = true;
                    return;
                }

                //當按鍵編輯區域時，不要響應
                {
                    // While inInputFocus is set, only Backspace and the four bare arrows are left
                    // to the editor. Every other hotkey below still fires.
                    if (inInputFocus)
                    {
                        if (key_value == "Backspace" || key_value == "Up" || key_value == "Down" || key_value == "Left" || key_value == "Right")
                        {
                            return;
                        }
                    }
                }

                if (key_value == HotKey_ChangeProduct)
                {
                    //從最靠上index=0開始查找當前選中的ckeckbox.index+1,循環
                    int index = -1;
                    foreach (UIElement temp_tbtn in OptionSelector.self.stackPanel.Children)
                    {
                        ToggleButton tbtn = temp_tbtn as ToggleButton;
                        if (tbtn != null)
                        {
                            if (tbtn.IsChecked == true)
                            {
                                index = OptionSelector.self.stackPanel.Children.IndexOf(tbtn);
                                break;
                            }
                        }
                    }
                    // Example: with three buttons and index 2 checked, the index becomes 3 and
                    // wraps to 0. With none checked, -1 becomes 0, so the first button is chosen.
                    index++;
                    if (index > OptionSelector.self.stackPanel.Children.Count - 1)
                    {
                        index = 0;
                    }

                    ToggleButton new_tb = OptionSelector.self.stackPanel.Children[index] as ToggleButton;
                    new_tb.IsChecked = true;
                    // Setting IsChecked in code raises Checked but not Click, so the click handler
                    // is called directly to apply the product change.
                    TBtn_Click(new_tb, null);
                    e.Handled = true;
                }
                else if (key_value == HotKey_ChangeQuoteToRightOne || key_value == "Ctrl+Next")
                {
                    int index = UserControl2.self.tabControl.SelectedIndex;
                    index++;
                    if (index > UserControl2.self.tabControl.Items.Count - 1)
                    {
                        index = 0;
                    }
                    UserControl2.self.tabControl.SelectedIndex = index;
                    e.Handled = true;
                }
                else if (key_value == HotKey_ChangeQuoteToLeftOne)
                {
                    // Wraps the other way: from index 0 to the last tab.
                    int index = UserControl2.self.tabControl.SelectedIndex;
                    index--;
                    if (index < 0)
                    {
                        index = UserControl2.self.tabControl.Items.Count - 1;
                    }
                    UserControl2.self.tabControl.SelectedIndex = index;
                    e.Handled = true;

                    e.Handled = true;
                }
                else if (key_value == "Up" || key_value == "Down" || key_value == "Left" || key_value == "Right")
                {
                    foreach (TabItem TBItem in UserControl2.self.tabControl.Items)
                    {
                        // 當前所在報價頁面的Index
                        if (TBItem.IsSelected == true)
                        {
                            if (TBItem.Content != null)
                            {
                                UserControlQuoteTable uc_quote_table = TBItem.Content as UserControlQuoteTable;
                                UserControlQuoteTableVertical uc_quote_table_vertical = TBItem.Content as UserControlQuoteTableVertical;
                                //鍵盤上移，假如有選中列，判斷當前行大於0就減1；假如沒有選中列，從atm位置開始；
                                if (uc_quote_table != null)
                                {
                                    int row_index = 0;
                                    int col_index = 0;
                                    // With nothing selected, the first press only places the
                                    // cursor: it starts at the ATM row and at the ATM column index
                                    // minus 8, and the arrow direction is not applied.
                                    if (uc_quote_table.dataGrid.SelectedCells.Count == 0)
                                    {
                                        row_index = uc_quote_table.atm_row_index;
                                        col_index = uc_quote_table.atm_col_index - 8;
                                    }
                                    else
                                    {
                                        DataGridCellInfo cellInfo = uc_quote_table.dataGrid.SelectedCells[0];
                                        // col_index is the column's display position, and it is
                                        // later used to index Columns, so the display order and
                                        // the collection order must agree.
                                        col_index = cellInfo.Column.DisplayIndex;
                                        // If the cell container is not realized, GetCell yields
                                        // null and row_index stays 0.
                                        DataGridCell dgcell = DataGridHelper.GetCell(uc_quote_table.dataGrid.SelectedCells[0]);
                                        if (dgcell != null)
                                        {
                                            row_index = DataGridHelper.GetRowIndex(dgcell);
                                        }

                                        if (key_value == "Up")
                                        {
                                            row_index--;
                                        }
                                        else if (key_value == "Down")
                                        {
                                            row_index++;
                                        }
                                        else if (key_value == "Left")
                                        {
                                            col_index--;
                                        }
                                        else if (key_value == "Right")
                                        {
                                            col_index++;
                                        }
                                    }

                                    // Clamp to the grid bounds. Example: in 20 rows, Down on row
                                    // 19 gives 20, clamped to 19.
                                    if (row_index < 0)
                                    {
                                        row_index = 0;
                                    }
                                    if (col_index < 0)
                                    {
                                        col_index = 0;
                                    }
                                    if (row_index > uc_quote_table.dataGrid.Items.Count - 1)
                                    {
                                        row_index = uc_quote_table.dataGrid.Items.Count - 1;
                                    }
                                    if (col_index > uc_quote_table.dataGrid.Columns.Count - 1)
                                    {
                                        col_index = uc_quote_table.dataGrid.Columns.Count - 1;
                                    }

                                    // The current cell is set first, then the selection is
                                    // replaced by that one cell, so only one cell stays selected.
                                    uc_quote_table.dataGrid.CurrentCell = new DataGridCellInfo(uc_quote_table.dataGrid.Items[row_index], uc_quote_table.dataGrid.Columns[col_index]);
                                    uc_quote_table.dataGrid.SelectedCells.Clear();
                                    uc_quote_table.dataGrid.SelectedCells.Add(uc_quote_table.dataGrid.CurrentCell);
                                    // With row virtualization the row container can be null.
                                    // GetCell then returns null and no focus is given, but the
                                    // selection still moves.
                                    DataGridRow dgr = uc_quote_table.dataGrid.ItemContainerGenerator.ContainerFromIndex(row_index) as DataGridRow;
                                    DataGridCell cell = GetCell(uc_quote_table.dataGrid, dgr, col_index);
                                    if (cell != null)
                                    {
                                        cell.Focus();
                                    }
                                    // Scrolling waits until ContextIdle, so it runs after the grid
                                    // has laid out the new selection. row_index is captured by the
                                    // closure. Errors are logged inside because they would
                                    // otherwise surface on the dispatcher loop.
                                    uc_quote_table.dataGrid.Dispatcher.BeginInvoke((ThreadStart)(() =>
                                    {
                                        try
                                        {
                                            QuoteTableData data = uc_quote_table.dataGrid.Items[row_index] as QuoteTableData;
                                            ItemsControlExtensions.ScrollToCenterOfView(uc_quote_table.dataGrid, data);
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }), DispatcherPriority.ContextIdle, null);

                                }
                                else if (uc_quote_table_vertical != null)
                                {
                                    int row_index = 0;
                                    int col_index = 0;
                                    int selected_count = 0;
                                    int month_index = 0;
                                    DataGrid m_dataGrid_old = null;
                                    DataGridForVertical m_dg4vertical_old = null;
                                    // The panel holds one DataGridForVertical per month. The scan
                                    // stops at the first grid with a selection, so selected_count
                                    // is either 0 or that grid's count. This relies on the move
                                    // below leaving at most one grid selected.
                                    foreach (DataGridForVertical dg4vertical in uc_quote_table_vertical.UserControlQuoteTableVertical_Panel.Children)
                                    {
                                        selected_count += dg4vertical.VerticalDatagrid.SelectedCells.Count;
                                        if (dg4vertical.VerticalDatagrid.SelectedCells.Count > 0)
                                        {
                                            m_dg4vertical_old = dg4vertical;
                                            m_dataGrid_old = dg4vertical.VerticalDatagrid; //獲得原來的Index
                                            break;
                                        }
                                    }

                                    // With no selection, the cursor starts at the ATM row in
                                    // column 0 of the month grid at atm_col_index. The arrow
                                    // direction is not applied on this first press.
                                    if (selected_count == 0)
                                    {
                                        row_index = uc_quote_table_vertical.atm_row_index;
                                        col_index = 0;
                                        month_index = uc_quote_table_vertical.atm_col_index;
                                        m_dg4vertical_old = uc_quote_table_vertical.UserControlQuoteTableVertical_Panel.Children[month_index] as DataGridForVertical;
                                        m_dataGrid_old = m_dg4vertical_old != null ? m_dg4vertical_old.VerticalDatagrid : null;
                                    }
                                    else
                                    {
                                        month_index = uc_quote_table_vertical.UserControlQuoteTableVertical_Panel.Children.IndexOf(m_dg4vertical_old);
                                        DataGridCellInfo cellInfo = m_dataGrid_old.SelectedCells[0];
                                        col_index = cellInfo.Column.DisplayIndex;
                                        DataGridCell dgcell = DataGridHelper.GetCell(m_dataGrid_old.SelectedCells[0]);
                                        if (dgcell != null)
                                        {
                                            row_index = DataGridHelper.GetRowIndex(dgcell);
                                        }

                                        if (key_value == "Up")
                                        {
                                            row_index--;
                                        }
                                        else if (key_value == "Down")
                                        {
                                            row_index++;
                                        }

                                        // Each month grid has columns 0 to 4, and column 2 is
                                        // stepped over in both directions. Example: column 3 with
                                        // Left goes to 2, then 1. Column 1 with Right goes to 2,
                                        // then 3.
                                        if (key_value == "Left")
                                        {
                                            col_index--;
                                            if (col_index % 5 == 2)
                                            {
                                                col_index--;
                                            }
                                        }
                                        else if (key_value == "Right")
                                        {
                                            col_index++;
                                            if (col_index % 5 == 2)
                                            {
                                                col_index++;
                                            }
                                        }
                                    }

                                    if (row_index < 0)
                                    {
                                        row_index = 0;
                                    }
                                    if (row_index > m_dataGrid_old.Items.Count - 1)
                                    {
                                        row_index = m_dataGrid_old.Items.Count - 1;
                                    }
                                    // In C#, -1 % 5 is -1, not 2, so leaving column 0 to the left
                                    // is not skipped above. It arrives here as -1. Leaving column
                                    // 4 to the right gives 5, which is 0 modulo 5, and also
                                    // arrives here.
                                    if (col_index < 0 || col_index > 4) //超出當前月份的DataGridForVertical時換到相鄰月份
                                    {
                                        if (month_index == 0 && col_index < 0) //第一個月份的DataGridForVertical最左邊一列出現col_index<0
                                        {
                                            col_index = 0;
                                        }
                                        else if (month_index == list_month.Count - 1 && col_index > 4) //最後一個月份的DataGridForVertical最右邊一列不在拆month_index+1
                                        {
                                            col_index--;
                                        }
                                        else if (col_index < 0)
                                        {
                                            // Example: Left from column 0 of month 2 lands on
                                            // column 4 of month 1. Right from column 4 of month 1
                                            // lands on column 0 of month 2.
                                            month_index--;
                                            col_index = 4;
                                        }
                                        else if (col_index > 4)
                                        {
                                            month_index++;
                                            col_index = 0;
                                        }
                                    }

                                    DataGridForVertical m_dg4vertical_new = uc_quote_table_vertical.UserControlQuoteTableVertical_Panel.Children[month_index] as DataGridForVertical;
                                    DataGrid m_dataGrid_new = m_dg4vertical_new.VerticalDatagrid;
                                    m_dataGrid_new.CurrentCell = new DataGridCellInfo(m_dataGrid_new.Items[row_index], m_dataGrid_new.Columns[col_index]);
                                    // The old grid's selection is cleared before the new cell is
                                    // added. This keeps at most one grid selected, which the
                                    // search above depends on.
                                    m_dataGrid_old.SelectedCells.Clear();
                                    m_dataGrid_new.SelectedCells.Add(m_dataGrid_new.CurrentCell);
                                    DataGridRow dgr = m_dataGrid_new.ItemContainerGenerator.ContainerFromIndex(row_index) as DataGridRow;
                                    DataGridCell cell = GetCell(m_dataGrid_new, dgr, col_index);
                                    if (cell != null)
                                    {
                                        cell.Focus();
                                    }
                                    m_dataGrid_new.Dispatcher.BeginInvoke((ThreadStart)(() =>
                                    {
                                        try
                                        {
                                            double dataGridWidth = m_dataGrid_new.ActualWidth;
                                            // Scrolls so the target month grid is centred,
                                            // assuming every month grid has the same width.
                                            // Example: grid 300 wide, panel 900, month 3 gives 3 ×
                                            // 300 − (900 − 300) / 2 = 600. For month 0 the result
                                            // is −300, which is clamped to 0.
                                            double vertical_datagrid_panel_width = uc_quote_table_vertical.ScrollBar.ActualWidth;
                                            double offsetWidth = 0;
                                            double temp1 = month_index == 0 ? m_dataGrid_new.ActualWidth * 0 : m_dataGrid_new.ActualWidth * month_index;
                                            double half_gap = (vertical_datagrid_panel_width - dataGridWidth) / 2;
                                            offsetWidth = temp1 - half_gap;

                                            if (offsetWidth < 0)
                                            {
                                                offsetWidth = 0;
                                            }
                                            uc_quote_table_vertical.ScrollBar.Value = offsetWidth;

                                            QuoteTableVerticalData vdata = m_dataGrid_new.Items[row_index] as QuoteTableVerticalData;
                                            ItemsControlExtensions.ScrollToCenterOfView(m_dataGrid_new, vdata);
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }), DispatcherPriority.ContextIdle, null);
                                    break;
                                }
                                break;
                            }
                        }
                    }
                    // Arrow keys are always marked handled, even when the selected tab holds other
                    // content. Outside inInputFocus, arrows therefore never reach other controls
                    // in the main window.
                    e.Handled = true;
                }
                else if (key_value == HotKey_CancelSelectCell)
                {
                    // The selected tab's content is cast to UserControlQuoteTable, and that grid's
                    // selected cells are cleared.
                    foreach (TabItem TBItem in UserControl2.self.tabControl.Items)
                    {
                        if (TBItem.IsSelected == true && TBItem.Content != null)
                        {
                            (TBItem.Content as UserControlQuoteTable).dataGrid.SelectedCells.Clear();
                        }
                    }
                    e.Handled = true;
                }
                else if (key_value == HotKey_ChangeOrderQty)
                {
                    // Moves focus to the quantity control. Handled stops the hotkey itself from
                    // being typed into it.
                    UserControl1.self.intUpDown_qty.Focus();
                    e.Handled = true;
                }
                else if (key_value == HotKey_ChangePriceType)
                {
                    // Toggles between the two price types. 0 switches to 1 with the mid radio
                    // button; any other value switches to 0 with the hit radio button. Each radio
                    // button is set together with its call, so the UI and the value agree.
                    if (UserControl1.self.greeksData.PriceType == 0)
                    {
                        UserControl1.self.radioButton_mid.IsChecked = true;
                        UserControl1.self.ChangePriceType(1);
                    }
                    else
                    {
                        UserControl1.self.radioButton_hit.IsChecked = true;
                        UserControl1.self.ChangePriceType(0);
                    }
                    e.Handled = true;
                }
                else if (key_value == HotKey_ChangeOrderTick)
                {
                    UserControl1.self.intUpDown_chase.Focus();
                    e.Handled = true;
                }
                else if (key_value == HotKey_ShowBidAskVolume)
                {
                    // The setting checkbox is updated to mirror the new mode, then UserControl2
                    // applies it. Any nonzero value counts as on and switches to 0.
                    if (ShowBidAskVolume == 0)
                    {
                        generalSetting.checkBox_showBidAsk.IsChecked = true;
                        UserControl2.self.ShowBidAskVolume(1);
                    }
                    else
                    {
                        generalSetting.checkBox_showBidAsk.IsChecked = false;
                        UserControl2.self.ShowBidAskVolume(0);
                    }
                    e.Handled = true;
                }
                else if (key_value == HotKey_ChangeBrokerMode)
                {
                    // Same toggle pattern as above, for broker mode.
                    if (BrokerMode == 0)
                    {
                        generalSetting.checkBox_brokerMode.IsChecked = true;
                        UserControl2.self.ChangeBrokerMode(1);
                    }
                    else
                    {
                        generalSetting.checkBox_brokerMode.IsChecked = false;
                        UserControl2.self.ChangeBrokerMode(0);
                    }
                    e.Handled = true;
                }
                else if (key_value == HotKey_NewOrder || key_value == "Ctrl+Return")
                {
                    // "Ctrl+Return" is a fixed binding in addition to the configurable one.
                    UserControl1.self.NewOrder(true);
                    e.Handled = true;
                }
                else if (key_value == HotKey_CancelAllOrder)
                {
                    // The three cancel shortcuts share one handler. The button passed as sender is
                    // the only thing that tells them apart, so this argument must stay the
                    // matching button.
                    UserControl3.self.btn_cancel_Click(UserControl3.self.btn_cancelAll, null);
                    e.Handled = true;
                }
                else if (key_value == HotKey_CancelBuyOrder)
                {
                    UserControl3.self.btn_cancel_Click(UserControl3.self.btn_cancelBuy, null);
                    e.Handled = true;
                }
                else if (key_value == HotKey_CancelSellOrder)
                {
                    UserControl3.self.btn_cancel_Click(UserControl3.self.btn_cancelSell, null);
                    e.Handled = true;
                }
                else if (key_value == HotKey_FiveBuy)
                {
                    UserControl4.self.btn_buy_Click(null, null);
                    e.Handled = true;
                }
                else if (key_value == HotKey_FiveSell)
                {
                    UserControl4.self.btn_sell_Click(null, null);
                    e.Handled = true;
                }
                else if (key_value == HotKey_FiveCancelAllOrder)
                {
                    // Cancels the orders at the price of the selected row. Nothing happens when no
                    // row is selected.
                    if (UserControl4.self.dataGrid.SelectedItem != null)
                    {
                        FiveData data = UserControl4.self.dataGrid.SelectedItem as FiveData;
                        UserControl4.self.CancelOrderByPrice(data.Price);
                    }
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so one failing shortcut does not break later key handling.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the DataGridCell at the given column index of a row container, or null. Callers
        /// treat null as "skip focusing". First the cells presenter is looked up in the row's
        /// visual tree. If the template has not been applied yet, it is applied and the lookup
        /// repeats. If the cell is not generated because of column virtualization, the grid is
        /// asked to scroll that column into view and the lookup repeats. Any exception also yields
        /// null.
        /// </summary>
        public static DataGridCell GetCell(DataGrid dataGrid, DataGridRow rowContainer, int column)
        {
            try
            {
                if (rowContainer != null)
                {
                    DataGridCellsPresenter presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
                    if (presenter == null)
                    {
                        rowContainer.ApplyTemplate();
                        presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
                    }
                    if (presenter != null)
                    {
                        DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                        if (cell == null)
                        {
                            dataGrid.ScrollIntoView(rowContainer, dataGrid.Columns[column]);
                            cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                        }
                        return cell;
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first descendant of type T, or null if
        /// there is none or an exception occurs. Each child's whole subtree is searched before its
        /// next sibling, so a deep match under child 0 wins over a direct match at child 1.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    if (child != null && child is T)
                    {
                        return (T)child;
                    }
                    else
                    {
                        T childOfChild = FindVisualChild<T>(child);
                        if (childOfChild != null)
                        {
                            return childOfChild;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
