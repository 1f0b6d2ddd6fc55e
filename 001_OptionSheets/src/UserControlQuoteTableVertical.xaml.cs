/*
 * Code-behind for a vertical option quote table made of one DataGrid per contract month, laid side
 * by side in a panel that a separate scroll bar shifts horizontally. A click or a range selection
 * maps cells to option symbols, with columns repeating every five as call buy, call sell, strike,
 * put buy and put sell. Each symbol is toggled in MainControl's shared buy and sell lists, its
 * cell is marked in the tables shared through MainControl.dict_quoteTableVerticalDatas, and the
 * symbol is passed to MainControl. A framework message scrolls the table to center the hot month
 * and the at-the-money row.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using FastOrderBox;

namespace OptionSheets
{
    /// <summary>
    /// UserControlQuoteTableVertical.xaml 的互動邏輯
    /// </summary>
    public partial class UserControlQuoteTableVertical : UserControl, IComponentConnector
    {
        /// <summary>
        /// Month to row collection; the jump-to-ATM handler looks up the hot month's collection
        /// here to pick the row it centers.
        /// </summary>
        public Dictionary<string, ObservableCollection<QuoteTableVerticalData>> m_dicMonth2data = new Dictionary<string, ObservableCollection<QuoteTableVerticalData>>();
        /// <summary>
        /// Row and display column of the last clicked cell; the background thread in
        /// DataGrid_MouseLeftButtonUp reads these fields to mark the same cell in the other tables.
        /// </summary>
        private int m_row = -1;
        private int m_col = -1;
        /// <summary>
        /// Symbol picked by the last click or range selection, or empty when the last click
        /// resolved to none; DataGrid_MouseDoubleClick opens the order box for it.
        /// </summary>
        private string m_symbol = "";
        /// <summary>
        /// Last cell visited while scanning a range selection, or -1 when no usable cell was found.
        /// </summary>
        private int select_col = -1;
        private int select_row = -1;

        /// <summary>
        /// Row item under the last clicked cell, taken from the shared dictionary rather than from
        /// the grid's own items.
        /// </summary>
        private QuoteTableVerticalData m_data;
        /// <summary>
        /// Key of this control's tables in MainControl.dict_quoteTableVerticalDatas, copied from
        /// Tag on load; it stays empty until then, so no shared entry matches before load.
        /// </summary>
        public string title_tag = "";
        /// <summary>
        /// Trade side of the last click after any BrokerMode swap, or 0 when the click chose no
        /// side.
        /// </summary>
        private int m_side;
        /// <summary>
        /// Row and month column last centered by the jump-to-ATM message.
        /// </summary>
        public int atm_row_index;
        public int atm_col_index;

        public UserControlQuoteTableVertical()
        {
            InitializeComponent();
            this.Loaded += UserControlQuoteTableVertical_Loaded;
            // OnFrameworkMessageEx acts only on messages of this group.
            Func.RegisterMessage(this, "OptionSheets_JumpToATM", false);
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void UserControlQuoteTableVertical_Loaded(object sender, RoutedEventArgs e)
        {
            // Tag must be set before Loaded or ToString throws on null; its value links this
            // control to its shared table entry.
            title_tag = this.Tag.ToString();
        }

        public void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While an input box has focus, every key is swallowed so the grid neither navigates
            // nor triggers orders.
            if (MainControl.inInputFocus)
            {
                e.Handled = true;
                return;
            }
            // Enter places an order straight away only when the quick-order box is checked; it is
            // marked handled either way so the DataGrid does not act on it.
            if (e.Key == Key.Return)
            {
                if (UserControl1.self != null)
                {
                    if (UserControl1.self.checkBox_quickOrder.IsChecked.Value == true)
                    {
                        UserControl1.self.btn_newOrder_Click(null, null);
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Set by DataGrid_SelectedCellsChanged when a range of cells was found, so the mouse-up
        /// that ends the drag is consumed instead of replacing the range with a single cell.
        /// </summary>
        private bool isExtendSelectionMode = false;

        public void DataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The flag is consumed once, so the next plain click is handled normally.
                if (isExtendSelectionMode)
                {
                    isExtendSelectionMode = false;
                    return;
                }
                m_symbol = "";
                m_side = 0;
                // Walk up from the hit element to the enclosing cell or header; reaching null
                // means the click was not inside any cell or header.
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                //機制:指定滑出偵測
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                if (dep == null)
                {
                    return;
                }
                // The row index is used both in the month's collection and in
                // MainControl.list_strike, so both must follow the grid's row order.
                DataGridRow row = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
                m_row = row.GetIndex();
                var dg = sender as DataGrid;
                // Each month grid carries its contract month in Tag.
                var m_month = dg.Tag.ToString();
                if (!(dep is DataGridColumnHeader) && dep is DataGridCell)
                {
                    var cell = dep as DataGridCell;
                    m_col = cell.Column.DisplayIndex;
                    //find m_data
                    foreach (var key in MainControl.dict_quoteTableVerticalDatas.Keys)
                    {
                        if (key == title_tag)
                        {
                            foreach (var h in MainControl.dict_quoteTableVerticalDatas[key])
                            {
                                if (h.Key == m_month)
                                {
                                    var dds = h.Value;
                                    m_data = dds[m_row];
                                    break;
                                }
                            }
                            break;
                        }
                    }
                    if (m_data != null)
                    {
                        // Rows with RowColor 5 are not selectable.
                        if (m_data.RowColor == 5)
                        {
                            return;
                        }
                        // Columns repeat in groups of five and position 2 of each group is the
                        // strike price. Example: display index 7 gives 7 % 5 = 2 and is ignored,
                        // while index 8 gives 3, a put buy.
                        if (m_col % 5 == 2)
                        {//履約價不能點擊
                            return;
                        }
                        decimal strikePrice = MainControl.list_strike[m_row];
                        string contract_month = m_month;
                        string PC = "";
                        if (m_col % 5 == 0 || m_col % 5 == 1)
                        {
                            PC = "C";
                        }
                        else if (m_col % 5 == 3 || m_col % 5 == 4)
                        {
                            PC = "P";
                        }
                        int side = 0;

                        if (m_col % 5 == 0 || m_col % 5 == 3)
                        {
                            side = (int)FastOrderDefine.side.BUY;
                        }
                        else if (m_col % 5 == 1 || m_col % 5 == 4)
                        {
                            side = (int)FastOrderDefine.side.SELL;
                        }

                        //委託下單模式: 0=藍方交易; 1=紅方交易
                        if (MainControl.BrokerMode == 1)
                        {
                            if (side == (int)FastOrderDefine.side.BUY)
                            {
                                side = (int)FastOrderDefine.side.SELL;
                            }
                            else if (side == (int)FastOrderDefine.side.SELL)
                            {
                                side = (int)FastOrderDefine.side.BUY;
                            }
                        }
                        m_side = side;
                        bool multiple_select = false;

                        //group = Commodity, ContractMonth
                        //clear
                        m_symbol = "";

                        // 2019-05-28: 
                        // 1. 選到「彩色區塊」，會選取左邊的市場價格
                        // 2. 或選到的「CALL/PUT內容值」為空
                        // ==> 皆直接忽略選取事件

                        string symbol = "";
                        // The key is the month, a dot and the strike; with no product type for it,
                        // symbol stays empty and the click ends below without starting a thread.
                        if (MainControl.dict_month_strike_productType.ContainsKey(contract_month + "." + strikePrice))
                        {
                            // The symbol is product type, month, C or P, and strike joined by
                            // dots; a mapped strike text, with m_SetPRIADJ removed, replaces the
                            // raw decimal when one exists.
                            if (MainControl.strike_strikePrice_map.ContainsKey(strikePrice))//修正0525
                            {
                                symbol = MainControl.dict_month_strike_productType[contract_month + "." + strikePrice] + "." + contract_month + "." + PC + "." + MainControl.strike_strikePrice_map[strikePrice].Replace(MainControl.m_SetPRIADJ, "");
                            }
                            else
                            {
                                symbol = MainControl.dict_month_strike_productType[contract_month + "." + strikePrice] + "." + contract_month + "." + PC + "." + strikePrice;
                            }
                            {
                                m_symbol = symbol;
                                // Holding Ctrl keeps earlier picks, so a repeat click on a picked
                                // symbol removes it from its list; without Ctrl, all marks in this
                                // control's tables and both lists are cleared first, so the symbol
                                // is always added.
                                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                                {
                                    multiple_select = true;
                                }
                                if (multiple_select == false)
                                {
                                    if (MainControl.dict_quoteTableVerticalDatas.ContainsKey(title_tag))
                                    {
                                        foreach (var vs in MainControl.dict_quoteTableVerticalDatas[title_tag].Values)
                                        {
                                            foreach (var v in vs)
                                            {
                                                v.SetSelected((int)QuoteTableVerticalData.INDEX.CALL1, 0);
                                                v.SetSelected((int)QuoteTableVerticalData.INDEX.CALL2, 0);
                                                v.SetSelected((int)QuoteTableVerticalData.INDEX.PUT1, 0);
                                                v.SetSelected((int)QuoteTableVerticalData.INDEX.PUT2, 0);
                                            }
                                        }
                                    }
                                    MainControl.list_buy_symbol.Clear();
                                    MainControl.list_sell_symbol.Clear();
                                }
                                if (side == (int)FastOrderDefine.side.BUY)
                                {
                                    if (MainControl.list_buy_symbol.Contains(symbol))
                                    {
                                        MainControl.list_buy_symbol.Remove(symbol);
                                    }
                                    else
                                    {
                                        MainControl.list_buy_symbol.Add(symbol);
                                    }
                                }
                                else if (side == (int)FastOrderDefine.side.SELL)
                                {
                                    if (MainControl.list_sell_symbol.Contains(symbol))
                                    {
                                        MainControl.list_sell_symbol.Remove(symbol);
                                    }
                                    else
                                    {
                                        MainControl.list_sell_symbol.Add(symbol);
                                    }
                                }
                                // Only this control's table is marked here; the other tables are
                                // updated on the background thread.
                                m_data.SetSelected(m_col, 1);
                            }
                        }
                        if (symbol == "") return;
                        // The new thread reads the m_row and m_col fields when it runs, while the
                        // month, side, symbol and Ctrl state are locals captured here.
                        new Thread(() =>
                        {

                            try
                            {
                                if (multiple_select == false)
                                {
                                    foreach (var key in MainControl.dict_quoteTableVerticalDatas.Keys)
                                    {
                                        if (key != title_tag)
                                        {
                                            foreach (var vs in MainControl.dict_quoteTableVerticalDatas[key].Values)
                                            {
                                                foreach (var v in vs)
                                                {
                                                    v.SetSelected((int)QuoteTableVerticalData.INDEX.CALL1, 0);
                                                    v.SetSelected((int)QuoteTableVerticalData.INDEX.CALL2, 0);
                                                    v.SetSelected((int)QuoteTableVerticalData.INDEX.PUT1, 0);
                                                    v.SetSelected((int)QuoteTableVerticalData.INDEX.PUT2, 0);
                                                }
                                            }
                                        }
                                    }
                                }
                                // Mark the same month, row and column in every other table so all
                                // copies of the quote table show the same pick.
                                foreach (var key in MainControl.dict_quoteTableVerticalDatas.Keys)
                                {
                                    if (key != title_tag)
                                    {
                                        foreach (var h in MainControl.dict_quoteTableVerticalDatas[key])
                                        {
                                            if (h.Key == m_month)
                                            {
                                                h.Value[m_row].SetSelected(m_col, 1);
                                            }
                                        }
                                    }
                                }
                                // The symbol goes to MainControl by side: buys through
                                // SetBuySymbol, sells through SetSellSymbol.
                                if (side == (int)FastOrderDefine.side.BUY)
                                {
                                    MainControl.self.SetBuySymbol(symbol);
                                }
                                else if (side == (int)FastOrderDefine.side.SELL)
                                {
                                    MainControl.self.SetSellSymbol(symbol);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                        }).Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //讓滑鼠一次選取多格
        public void DataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                // Ctrl selections are left to DataGrid_MouseLeftButtonUp, which toggles single
                // symbols instead of replacing the whole selection.
                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control) return;
                //指定掛單模式
                DataGrid dg;
                // Unlike a single click, a range clears every mark in every table, this control's
                // and the others'.
                foreach (var key in MainControl.dict_quoteTableVerticalDatas.Keys)
                {
                    foreach (var vs in MainControl.dict_quoteTableVerticalDatas[key].Values)
                    {
                        foreach (var v in vs)
                        {
                            v.SetSelected((int)QuoteTableVerticalData.INDEX.CALL1, 0);
                            v.SetSelected((int)QuoteTableVerticalData.INDEX.CALL2, 0);
                            v.SetSelected((int)QuoteTableVerticalData.INDEX.PUT1, 0);
                            v.SetSelected((int)QuoteTableVerticalData.INDEX.PUT2, 0);
                        }
                    }
                }
                dg = sender as DataGrid;
                var row_min = -1;
                var row_max = -1;
                var col_min = -1;
                var col_max = -1;
                select_col = -1;
                select_row = -1;
                // Build the bounding box of the selected cells, skipping display index 2 only;
                // strike columns of later month groups are filtered again when symbols are built.
                for (int i = 0; i < dg.SelectedCells.Count; i++)
                {
                    var curCol = dg.SelectedCells[i].Column.DisplayIndex;
                    // 2019-05-28: 選到「彩色區塊」，會選取左邊的市場價格 --- 不處理
                    if(curCol == 2)
                    {
                        continue;
                    }
                    var cell = DataGridHelper.GetCell(dg.SelectedCells[i]);
                    if (cell != null)
                    {
                        var curRow = DataGridHelper.GetRowIndex(cell);
                        select_col = curCol;
                        select_row = curRow;
                        if (curCol != 2)//不取履約價
                        {
                            if (row_min == -1 || row_min > curRow)
                            {
                                row_min = curRow;
                            }
                            if (row_max == -1 || row_max < curRow)
                            {
                                row_max = curRow;
                            }
                            if (col_min == -1 || col_min > curCol)
                            {
                                col_min = curCol;
                            }
                            if (col_max == -1 || col_max < curCol)
                            {
                                col_max = curCol;
                            }
                        }
                    }
                }
                //範圍選取
                if (row_min >= 0 && row_max >= 0 && col_min >= 0 && col_max >= 0)
                {
                    // Any selected cell outside column 2 sets the flag, which the next mouse-up
                    // consumes.
                    isExtendSelectionMode = true;
                }
                //clear
                MainControl.list_buy_symbol.Clear();
                MainControl.list_sell_symbol.Clear();
                // side keeps the value of the last cell handled in this control's tables and is
                // reused when the chart symbol is sent.
                int side = 0;
                string symbol_for_chart = "";
                var Name = dg.Tag.ToString();
                // The whole rectangle is marked, not only the selected cells. Example: cells at
                // row 3, column 0 and row 5, column 1 mark rows 3 to 5 in columns 0 and 1, six
                // cells. With nothing found, the bounds stay -1, the loop runs once with no
                // matching rows and FilterReport is called.
                for (int i = col_min; i <= col_max; i++)
                {
                    foreach (var DATAGRIDKEY in MainControl.dict_quoteTableVerticalDatas.Keys)
                    {
                        foreach (var Dict_DataGridVertical in MainControl.dict_quoteTableVerticalDatas[DATAGRIDKEY])
                        {
                            string dd_name = Dict_DataGridVertical.Key;
                            // Tables of every control are scanned for this grid's month and all of
                            // them are marked, but only this control's key feeds the buy and sell
                            // lists.
                            if (Name != dd_name) continue;
                            var dds = Dict_DataGridVertical.Value;
                            foreach (QuoteTableVerticalData ddd in dds)
                            {
                                // The row index is the item's position in its collection.
                                var k = dds.IndexOf(ddd);
                                if ((k >= row_min) && (k <= row_max))
                                {
                                    decimal strikePrice = ddd.StrikePrice;
                                    string PC = "";
                                    if (i % 5 == 0 || i % 5 == 1)
                                    {
                                        PC = "C";
                                    }
                                    else if (i % 5 == 3 || i % 5 == 4)
                                    {
                                        PC = "P";
                                    }
                                    string symbol1 = "";
                                    // Strikes with no product type and strike-price columns
                                    // produce no symbol.
                                    if (!MainControl.dict_month_strike_productType.ContainsKey(dd_name + "." + strikePrice)) continue;
                                    if(i%5 == 2) continue;

                                    if (MainControl.strike_strikePrice_map.ContainsKey(strikePrice))//修正0525
                                    {
                                        symbol1 = MainControl.dict_month_strike_productType[dd_name + "." + strikePrice] + "." + dd_name + "." + PC + "." + MainControl.strike_strikePrice_map[strikePrice].Replace(MainControl.m_SetPRIADJ, "");
                                    }
                                    else
                                    {
                                        symbol1 = MainControl.dict_month_strike_productType[dd_name + "." + strikePrice] + "." + dd_name + "." + PC + "." + strikePrice;
                                    }
                                    {
                                        symbol_for_chart = symbol1;
                                        ddd.SetSelected(i, 1);
                                        if (DATAGRIDKEY == title_tag)
                                        {
                                            if (i % 5 == 0 || i % 5 == 3)
                                            {
                                                side = (int)FastOrderDefine.side.BUY;
                                            }
                                            else if (i % 5 == 1 || i % 5 == 4)
                                            {
                                                side = (int)FastOrderDefine.side.SELL;
                                            }
                                            //委託下單模式: 0=藍方交易; 1=紅方交易
                                            if (MainControl.BrokerMode == 1)
                                            {
                                                if (side == (int)FastOrderDefine.side.BUY)
                                                {
                                                    side = (int)FastOrderDefine.side.SELL;
                                                }
                                                else if (side == (int)FastOrderDefine.side.SELL)
                                                {
                                                    side = (int)FastOrderDefine.side.BUY;
                                                }
                                            }

                                            if (side == (int)FastOrderDefine.side.BUY)
                                            {
                                                if (MainControl.list_buy_symbol.Contains(symbol1))
                                                {
                                                    MainControl.list_buy_symbol.Remove(symbol1);
                                                }
                                                else
                                                {
                                                    MainControl.list_buy_symbol.Add(symbol1);
                                                }
                                            }
                                            else if (side == (int)FastOrderDefine.side.SELL)
                                            {
                                                if (MainControl.list_sell_symbol.Contains(symbol1))
                                                {
                                                    MainControl.list_sell_symbol.Remove(symbol1);
                                                }
                                                else
                                                {
                                                    MainControl.list_sell_symbol.Add(symbol1);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // This runs once per column of the range and symbol_for_chart carries over
                    // between columns, so once any column produced a symbol each later pass
                    // re-sends the latest one; FilterReport is called only while none has been
                    // found.
                    m_symbol = "";
                    if (symbol_for_chart != "")
                    {
                        m_symbol = symbol_for_chart;
                        if (side == (int)FastOrderDefine.side.BUY)
                        {
                            MainControl.self.SetBuySymbol(symbol_for_chart);
                        }
                        else if (side == (int)FastOrderDefine.side.SELL)
                        {
                            MainControl.self.SetSellSymbol(symbol_for_chart);
                        }
                    }
                    else
                    {
                        MainControl.self.FilterReport();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the order box for whatever symbol the last click or range left in
                // m_symbol, which may be empty.
                MainControl.self.ShowOrderBox(m_symbol, 0, -1.0d, -1.0d, -1.0d, -1.0d);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OptionSheets_JumpToATM")
                {
                    // Does nothing while MainControl.isVertical is "0".
                    if (MainControl.isVertical == "0")
                    {
                        return;
                    }
                    int row_index = 0;
                    // MsgData carries the ATM row; unparseable data leaves row 0.
                    int.TryParse(MsgData.ToString(), out row_index);
                    atm_col_index = 0;
                    if (MainControl.self.HotMonth != "")
                    {
                        // The hot month's position in list_month picks the grid to center; an
                        // empty or unknown hot month falls back to the first grid.
                        atm_col_index = MainControl.list_month.IndexOf(MainControl.self.HotMonth);
                    }
                    if (atm_col_index < 0)
                    {
                        atm_col_index = 0;
                    }
                    if (UserControlQuoteTableVertical_Panel.Children.Count <= 0)
                    {
                        return;
                    }
                    //把要置中月差該單位放到StackPanel ScrollViewer置中
                    var p1 = UserControlQuoteTableVertical_Panel.Children[atm_col_index] as DataGridForVertical;
                    var v1 = p1.VerticalDatagrid;
                    //寬度重算!
                    var col_width = v1.ActualWidth;
                    var bar_width = ScrollBar.ActualWidth;
                    double offset = 0;
                    // Every grid is taken to be as wide as this one. Example: width 300, bar width
                    // 900 and index 2 give left_margin 600, offset_left 300 and offset 300,
                    // showing grid 2 from 300 to 600 in the 900-wide view; a negative result is
                    // clamped to 0.
                    double left_margin = (atm_col_index == 0 ? v1.ActualWidth * 0 : v1.ActualWidth * atm_col_index);
                    double offset_left = ((bar_width - col_width) / 2);
                    offset = left_margin - offset_left;
                    if (offset < 0)
                    {
                        offset = 0;
                    }
                    // Setting Value raises ScrollBar_ValueChanged, which shifts the panel.
                    ScrollBar.Value = offset;
                    var key = MainControl.list_month[atm_col_index];
                    atm_row_index = row_index;
                    //畫面置中排數
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                    {
                        try
                        {
                            if (m_dicMonth2data.ContainsKey(MainControl.list_month[atm_col_index]))
                            {
                                ObservableCollection<QuoteTableVerticalData> qv = m_dicMonth2data[MainControl.list_month[atm_col_index]];
                                if (row_index > qv.Count - 1)
                                {
                                    row_index = qv.Count - 1;
                                }
                                var item = qv[row_index];
                                v1.ScrollToCenterOfView(item);
                                v1.UpdateLayout();
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ScrollBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void UserControlQuoteTableVertical_Panel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Maximum is the panel width minus the visible width minus the current value. Example:
            // panel 2000, bar 800 and value 0 give 1200; ViewportSize equals the visible width so
            // the thumb matches the visible share.
            ScrollBar.Maximum = UserControlQuoteTableVertical_Panel.ActualWidth - ScrollBar.ActualWidth - ScrollBar.Value;
            if (ScrollBar.ActualWidth > 0)
            {
                ScrollBar.ViewportSize = ScrollBar.ActualWidth;
            }
        }

        private void ScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Scrolling is done with a negative left margin: a value of 300 moves the panel 300
            // units left.
            double offset = ScrollBar.Value * -1;
            UserControlQuoteTableVertical_Panel.Margin = new Thickness(offset, 0, 0, 0);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Same recalculation as the panel's handler, run when the control itself is resized.
            ScrollBar.Maximum = UserControlQuoteTableVertical_Panel.ActualWidth - ScrollBar.ActualWidth - ScrollBar.Value;
            if (ScrollBar.ActualWidth > 0)
            {
                ScrollBar.ViewportSize = ScrollBar.ActualWidth;
            }
        }
    }
}
