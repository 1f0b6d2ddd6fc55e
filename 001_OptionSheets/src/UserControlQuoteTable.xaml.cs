/*
 * Drives a WPF option quote grid. Each month takes five rows: a month row, then call buy, call
 * sell, put buy and put sell rows. Each column after the first stands for one strike in
 * MainControl.list_strike. Clicks and drag selections turn cells into symbol strings, highlight
 * the same cells in every table registered in MainControl.dict_quoteTableDatas, fill the shared
 * buy and sell symbol lists, and hand the last symbol to MainControl.self.
 * Grid_MouseLeftButtonDown must run before DataGrid_MouseLeftButtonUp, because it records the row
 * item that the click uses. A range selection sets a flag so that the next button-up is ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using I4Framework;
using static I4Framework.Define;
using System.Windows.Controls.Primitives;

namespace OptionSheets
{
    /// <summary>
    /// UserControlQuoteTable.xaml 的互動式邏輯
    /// </summary>
    public partial class UserControlQuoteTable : UserControl
    {
        /// <summary>
        /// Set when a cell-change event yields a valid selected rectangle, and cleared by the next
        /// left button-up. That button-up then returns at once, so a drag selection is not redone
        /// as a single-cell click.
        /// </summary>
        private bool isExtendSelectionMode= false;
        /// <summary>
        /// Rows bound to the grid. The constructor also stores this same collection in the shared
        /// table dictionary, so other tables can change its selection flags.
        /// </summary>
        public ObservableCollection<QuoteTableData> datas = new ObservableCollection<QuoteTableData>();
        /// <summary>
        /// Column and row of the last selected cell found in the most recent selection-change pass.
        /// Both are reset to -1 at the start of each pass.
        /// </summary>
        private int select_col = -1 ;
        private int select_row = -1;
        /// <summary>
        /// Symbol and side picked by the last click or selection. The double-click order box reads
        /// them. Side 0 with an empty symbol means nothing is picked.
        /// </summary>
        private string m_symbol = "";
        public string title_tag = "";
        private int m_side = 0;
        /// <summary>
        /// Grid row index and column display index of the last clicked cell. The background thread
        /// started on button-up also reads these fields.
        /// </summary>
        private int m_row = -1;
        private int m_col = -1;
        /// <summary>
        /// Row item of the last pressed cell, set by Grid_MouseLeftButtonDown. It stays null until
        /// a cell's inner Grid has been pressed, and button-up does nothing while it is null.
        /// </summary>
        private QuoteTableData m_data = null;
        /// <summary>
        /// The tag becomes title_tag, the key of this table in MainControl.dict_quoteTableDatas. A
        /// second table built with the same tag replaces the first one's entry.
        /// </summary>
        public UserControlQuoteTable(string tag)
        {
            InitializeComponent();
            this.Tag = tag;
            title_tag = this.Tag.ToString();
            
            MainControl.dict_quoteTableDatas[title_tag] = datas;
            dataGrid.ItemsSource = datas;
            dataGrid.SelectionChanged += DataGrid_SelectionChanged;
            dataGrid.MouseLeftButtonDown += DataGrid_MouseLeftButtonDown;
            dataGrid.MouseLeftButtonUp += DataGrid_MouseLeftButtonUp;
            dataGrid.MouseDoubleClick += DataGrid_MouseDoubleClick;
            dataGrid.PreviewKeyDown += DataGrid_PreviewKeyDown;
            this.Loaded += UserControlQuoteTable_Loaded;
            dataGrid.SelectedCellsChanged += DataGrid_SelectedCellsChanged;
            // Subscribes this control to the "OptionSheets_JumpToATM" group, which
            // OnFrameworkMessageEx handles.
            Func.RegisterMessage(this, "OptionSheets_JumpToATM", false);
        }
        /// <summary>
        /// Rebuilds the selection from the grid's selected cells. It clears all highlights, finds
        /// the bounding rows and columns, and then walks every table inside that rectangle. Every
        /// table gets the highlight, but only this table's cells toggle symbols in the buy and sell
        /// lists. Finally it passes the last symbol found to MainControl.self, or refreshes the
        /// report filter when no symbol was found.
        /// </summary>
        private void DataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                // Only the Control key held alone matches. The Ctrl-click toggle is then left
                // entirely to DataGrid_MouseLeftButtonUp.
                if(System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                {
                    return;
                }
                // Clears flags 0 to 39 on every row of every registered table, not only this one.
                foreach (string k in MainControl.dict_quoteTableDatas.Keys)
                {
                    foreach (QuoteTableData data in MainControl.dict_quoteTableDatas[k])
                    {
                        for (int value_idx = 0; value_idx < 40; value_idx++)
                        {
                            data.SetSelected(value_idx, 0);
                        }
                    }
                }
                // Bounds of the rectangle that covers all selected cells. Each stays -1 if no cell
                // with a valid row and column is found.
                int row_start = -1;
                int row_end = -1;
                int col_start = -1;
                int col_end = -1;
                select_col = -1;
                select_row = -1;
                for (int i = 0; i < dataGrid.SelectedCells.Count; i++)
                {
                    // Display index minus one gives the strike index. Column 0 gives -1 and is
                    // left out of the bounds.
                    int col = dataGrid.SelectedCells[i].Column.DisplayIndex -1;
                    var cell = DataGridHelper.GetCell(dataGrid.SelectedCells[i]);
                    if (cell != null)
                    {
                        // Cells whose container is not realized give null and are skipped.
                        int row = DataGridHelper.GetRowIndex(cell); 
                        select_col = col;
                        select_row= row;
                        if (col >= 0 && row >= 0)
                        {
                            if(row_start == -1 || row_start > row)
                            {
                                row_start = row;
                            }
                            if(row_end == -1 || row_end < row)
                            {
                                row_end = row;
                            }
                            if(col_start == -1 || col_start > col)
                            {
                                col_start = col;
                            }
                            if(col_end == -1 || col_end < col)
                            {
                                col_end = col;
                            }
                        }
                    }
                }
                // With a drag over rows 6 to 8 and strike columns 2 to 3, all four bounds are at
                // least 0, so the flag is set.
                if(row_start>=0 && row_end>= 0 && col_start >=0 && col_end>= 0)
                {
                    isExtendSelectionMode = true;
                }
                // Both symbol lists are rebuilt from nothing on every selection change, even when
                // no rectangle was found.
                MainControl.list_buy_symbol.Clear();
                MainControl.list_sell_symbol.Clear();
                {
                    int sell_buy = 0;
                    string final_symbol = "";
                    // When col_start is still -1, the loop runs only for y = -1. Rows are then
                    // skipped because no row lies between -1 and -1.
                    for (int y = col_start; y <= col_end; y++)
                    {
                        foreach (string type in MainControl.dict_quoteTableDatas.Keys)
                        {
                            foreach (QuoteTableData data in MainControl.dict_quoteTableDatas[type])
                            {
                                // The item's position in its own table is used as the row. This
                                // relies on every registered table having the same
                                // five-row-per-month layout as this one.
                                int data_row = MainControl.dict_quoteTableDatas[type].IndexOf(data);
                                if (data_row >= row_start && data_row <= row_end)
                                {
                                    // Month rows, where row % 5 is 0, carry no symbol. For row 7
                                    // the month is list_month[1], the row is a call row, and it is
                                    // a sell row.
                                    if (data_row % 5 != 0)
                                    {
                                        string month = MainControl.list_month[data_row / 5];
                                        // Skips columns beyond the strike list. The range is then
                                        // narrower than the set of visible columns.
                                        if(y > MainControl.list_strike.Count -1)
                                        {
                                            continue;
                                        }
                                        decimal strike_price = MainControl.list_strike[y];
                                        string cp = "";

                                        // Rows 1 and 2 of each block are calls, and rows 3 and 4
                                        // are puts.
                                        if (data_row % 5 == 1 || data_row % 5 == 2 )
                                        {
                                            cp = "C";
                                        }
                                        else if (data_row % 5 == 3 || data_row % 5 == 4 )
                                        {
                                            cp = "P";
                                        }
                                        string cond1 = "";
                                        if (MainControl.dict_month_strike_productType.ContainsKey(month + "." + strike_price))
                                        {
                                            if(MainControl.strike_strikePrice_map.ContainsKey(strike_price))
                                            {
                                                // The symbol is product type, month, C or P, and
                                                // strike, joined by dots. The strike text comes from
                                                // strike_strikePrice_map with m_SetPRIADJ removed
                                                // when the map has the strike; otherwise the decimal
                                                // strike is used as it is.
                                                cond1 = MainControl.dict_month_strike_productType[month + "." + strike_price] + "." + month + "." + cp + "." + MainControl.strike_strikePrice_map[strike_price].Replace(MainControl.m_SetPRIADJ,"");
                                            }
                                            else
                                            {
                                                cond1 =
                                                MainControl.dict_month_strike_productType[month + "." + strike_price] + "." + month + "." + cp + "." + strike_price;
                                            }
                                        }
                                        if (cond1 != "")
                                        {
                                            final_symbol = cond1;
                                            data.SetSelected(y, 1);
                                            // Rows of other tables only get the highlight flag.
                                            // Side and list membership come from this table's rows
                                            // alone.
                                            if (type == title_tag)
                                            {
                                                // sell_buy keeps the value from the last own-table
                                                // cell that was handled. A value of 1 goes to the
                                                // buy list and 2 to the sell list.
                                                if (data_row % 5 == 1 || data_row % 5 == 3)
                                                {
                                                    sell_buy = 1;
                                                }
                                                else if (data_row % 5 == 2 || data_row % 5 == 4)
                                                {
                                                    sell_buy = 2;
                                                }

                                                // BrokerMode 1 swaps buy and sell for every row.
                                                if (MainControl.BrokerMode == 1)
                                                {
                                                    if (sell_buy == 1)
                                                    {
                                                        sell_buy = 2;
                                                    }else if (sell_buy == 2)
                                                    {
                                                        sell_buy = 1;
                                                    }
                                                }
                                                // Adds the symbol, or removes it if it is already in
                                                // the list. A symbol met twice in one pass therefore
                                                // ends up absent.
                                                if (sell_buy == 1)
                                                {
                                                    if (MainControl.list_buy_symbol.Contains(cond1))
                                                    {
                                                        MainControl.list_buy_symbol.Remove(cond1);
                                                    }
                                                    else
                                                    {
                                                        MainControl.list_buy_symbol.Add(cond1);
                                                    }
                                                }
                                                else if (sell_buy == 2)
                                                {
                                                    if (MainControl.list_sell_symbol.Contains(cond1))
                                                    {
                                                        MainControl.list_sell_symbol.Remove(cond1);
                                                    }
                                                    else
                                                    {
                                                        MainControl.list_sell_symbol.Add(cond1);
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                    // The symbol from the last matching cell in the loop order, from any table,
                    // becomes the current pick together with the last own-table side.
                    m_symbol = "";
                    m_side = 0;
                    if (final_symbol != "")
                    {
                        m_symbol = final_symbol;
                        m_side = sell_buy;
                        if (sell_buy == 1)
                        {
                            MainControl.self.SetBuySymbol(final_symbol);
                        }
                        else if (sell_buy == 2)
                        {
                            MainControl.self.SetSellSymbol(final_symbol);
                        }
                    }
                    else
                    {
                        // No symbol came from the selection, so the report filter is refreshed
                        // instead of a symbol being set.
                        MainControl.self.FilterReport();
                    }
                }
            }catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the order box for the symbol and side left by the last click or selection. These
        /// may be empty and 0.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MainControl.self.ShowOrderBox(m_symbol, m_side, -1, -1, -1, -1);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// While MainControl.inInputFocus is set, every key is swallowed, so the grid does not
        /// react to typing meant for an input.
        /// </summary>
        private void DataGrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (MainControl.inInputFocus)
            {
                e.Handled = true;
                return;
            }
            // Enter places a new order only when quick order is checked. Enter is marked handled
            // in every case, so the grid itself never acts on it.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                if (UserControl1.self != null)
                {
                    if (UserControl1.self.checkBox_quickOrder.IsChecked.Value)
                    {
                        UserControl1.self.btn_newOrder_Click(null, null);
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles a single click. It finds the clicked cell and derives the strike, month, call or
        /// put, and side. It then sets m_symbol and m_side. Without Ctrl it resets this table's
        /// highlights and the symbol lists. It toggles the symbol in the list for its side and
        /// highlights the cell. A background thread then mirrors the highlight into the other
        /// tables and sends the symbol to MainControl.self.
        /// </summary>
        private void DataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Skips the button-up that ends a drag selection, which the cell-change handler
                // has already processed.
                if (isExtendSelectionMode)
                {
                    isExtendSelectionMode = false;
                    return;
                }
                m_symbol = "";
                m_side = 0;
                // Walks up the visual tree from the clicked element until it reaches a cell or a
                // column header.
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) &&
                !(dep is DataGridCell) &&
                !(dep is DataGridColumnHeader))
                {
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                }
                if (dep == null)
                {
                    return;
                }
                // The row index is taken from the row container that holds the clicked element.
                DataGridRow dr = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
                m_row = dr.GetIndex();
                if (!(dep is DataGridColumnHeader) && dep is DataGridCell)
                {
                    DataGridCell dgc = (DataGridCell)dep;
                    m_col = dgc.Column.DisplayIndex;
                    // m_data must have been set by a press on a cell's inner Grid; otherwise
                    // nothing happens.
                    if (m_data != null)
                    {
                        // Rows whose RowColor is 5 are ignored.
                        if (m_data.RowColor == 5)
                        {
                            return;
                        }
                        // Display column 0 maps to no strike.
                        if (m_col - 1 < 0)
                        {
                            return;
                        }
                        // Display column 3 and row 8 give strike list_strike[2], month
                        // list_month[1], a put, and the sell side.
                        decimal strike_price = MainControl.list_strike[m_col - 1];
                        string month = MainControl.list_month[m_row / 5];
                        string cp = "";
                        if (m_row % 5 == 1 || m_row % 5 == 2)
                        {
                            cp = "C";
                        }
                        else if (m_row % 5 == 3 || m_row % 5 == 4)
                        {
                            cp = "P";
                        }
                        int side = 0;
                        // Rows 1 and 3 are buy rows and rows 2 and 4 are sell rows, before any
                        // BrokerMode swap.
                        if (m_row % 5 == 1 || m_row % 5 == 3)
                        {
                            side = (int)FastOrderBox.FastOrderDefine.side.BUY;
                        }
                        else if (m_row % 5 == 2 || m_row % 5 == 4)
                        {
                            side = (int)FastOrderBox.FastOrderDefine.side.SELL;
                        }
                        if (MainControl.BrokerMode == 1)
                        {
                            if (side == (int)FastOrderBox.FastOrderDefine.side.BUY)
                            {
                                side = (int)FastOrderBox.FastOrderDefine.side.SELL;
                            }
                            else if (side == (int)FastOrderBox.FastOrderDefine.side.SELL)
                            {
                                side = (int)FastOrderBox.FastOrderDefine.side.BUY;
                            }
                        }
                        m_side = side;
                        bool multiple_select = false;
                        m_symbol = "";
                        string symbol = "";
                        // Same symbol format as in the selection handler. With no product type for
                        // the month and strike, symbol stays empty and the click stops after this
                        // block.
                        if (MainControl.dict_month_strike_productType.ContainsKey(month + "." + strike_price))
                        {
                            if(MainControl.strike_strikePrice_map.ContainsKey(strike_price))
                            {
                                symbol = MainControl.dict_month_strike_productType[month + "." + strike_price] + "." + month + "." + cp + "." + MainControl.strike_strikePrice_map[strike_price].Replace(MainControl.m_SetPRIADJ, "");
                            }
                            else
                            {
                                symbol =
                                MainControl.dict_month_strike_productType[month + "." + strike_price] + "." + month + "." + cp + "." + strike_price;
                            }
                            m_symbol = symbol;
                            // Only the Control key held alone keeps earlier picks, so further
                            // clicks add to or remove from them.
                            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                            {
                                multiple_select = true;
                            }
                            // A plain click clears only this table's flags here. The background
                            // thread clears the other tables.
                            if (!multiple_select)
                            {
                                if (MainControl.dict_quoteTableDatas.ContainsKey(title_tag))
                                {
                                    foreach (QuoteTableData data in MainControl.dict_quoteTableDatas[title_tag])
                                    {
                                        for (int value_idx = 0; value_idx < 40; value_idx++)
                                        {
                                            data.SetSelected(value_idx, 0);
                                        }
                                    }
                                }
                                MainControl.list_buy_symbol.Clear();
                                MainControl.list_sell_symbol.Clear();
                            }
                            // Same toggle as in a range selection: a second Ctrl-click on the same
                            // cell removes its symbol again.
                            if (side == (int)FastOrderBox.FastOrderDefine.side.BUY)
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
                            else if (side == (int)FastOrderBox.FastOrderDefine.side.SELL)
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
                            // Flags are indexed from 0 by strike, so the display column is reduced
                            // by one.
                            m_data.SetSelected(m_col - 1, 1);
                        }
                        if (symbol == "")
                        {
                            return;
                        }
                        // The other tables and the MainControl calls are handled on a new thread,
                        // after the UI-thread work above.
                        new Thread(() =>
                        {
                            try
                            {
                                // Clears flags 0 to 39 in every table except this one, unless Ctrl
                                // is held.
                                if (!multiple_select)
                                {
                                    foreach (string k in MainControl.dict_quoteTableDatas.Keys)
                                    {
                                        if (k == title_tag)
                                        {
                                            continue;
                                        }
                                        foreach (QuoteTableData data in MainControl.dict_quoteTableDatas[k])
                                        {
                                            for (int value_idx = 0; value_idx < 40; value_idx++)
                                            {
                                                data.SetSelected(value_idx, 0);
                                            }
                                        }
                                    }
                                }
                                // Highlights the same row and strike in each other table. This
                                // relies on each table having at least m_row + 1 rows; an
                                // exception here is logged and stops the rest of the thread.
                                foreach (string k in MainControl.dict_quoteTableDatas.Keys)
                                {
                                    if (k == title_tag)
                                    {
                                        continue;
                                    }
                                    MainControl.dict_quoteTableDatas[k][m_row].SetSelected(m_col - 1, 1);
                                }
                                if (side == (int)FastOrderBox.FastOrderDefine.side.BUY)
                                {
                                    MainControl.self.SetBuySymbol(symbol);
                                }
                                else if (side == (int)FastOrderBox.FastOrderDefine.side.SELL)
                                {
                                    MainControl.self.SetSellSymbol(symbol);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }).Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void DataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        private void UserControlQuoteTable_Loaded(object sender, RoutedEventArgs e)
        {
           
        }
        /// <summary>
        /// A cell's inner Grid carries its row item in Tag. Saving it on press gives
        /// DataGrid_MouseLeftButtonUp the item it needs.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid gd = sender as Grid;
                m_data = gd.Tag as QuoteTableData;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Marking the request handled stops the grid from scrolling a clicked cell into view.
        /// </summary>
        private void DataGrid_Documents_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Row and column last scrolled to by the jump-to-ATM message.
        /// </summary>
        public int atm_row_index = 0;
        public int atm_col_index = 0;
        /// <summary>
        /// Handles the jump-to-ATM message and does nothing in vertical layout. MsgData is parsed
        /// as a column offset, which is 0 if it does not parse. The row is the hot month's call
        /// sell row, and the column is the offset plus 9, each clamped to the grid. The grid then
        /// scrolls to that cell and centres its row.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if(Group.ToString() == "OptionSheets_JumpToATM")
                {
                    if(MainControl.isVertical=="1")
                    {
                        return;
                    }
                    int add_col = 0;
                    // A failed parse leaves add_col at 0.
                    int.TryParse(MsgData.ToString(), out add_col);
                    atm_row_index = 0;
                    if(MainControl.self.HotMonth!="")
                    {
                        atm_row_index = MainControl.list_month.IndexOf(MainControl.self.HotMonth);
                    }
                    if (atm_row_index <0)
                    {
                        atm_row_index = 0;
                    }
                    // A hot month at list index 1 gives row 1 × 5 + 2 = 7. A month that is missing
                    // or empty falls back to index 0, which gives row 2.
                    atm_row_index = atm_row_index * 5 + 2;
                    if (atm_row_index > dataGrid.Items.Count-1)
                    {
                        atm_row_index = dataGrid.Items.Count - 1;
                    }
                    if (dataGrid.Items.Count > atm_row_index && dataGrid.Items.Count > 0)
                    {
                        object item = dataGrid.Items[atm_row_index];
                        // With add_col 2, the column is 11, capped at the last column.
                        atm_col_index = add_col+9;
                        if(atm_col_index > dataGrid.Columns.Count-1)
                        {
                            atm_col_index = dataGrid.Columns.Count - 1;
                        }
                        
                        var column = dataGrid.Columns[atm_col_index];
                        dataGrid.ScrollIntoView(item, column);


                        QuoteTableData item_1 = dataGrid.Items[atm_row_index] as QuoteTableData;
                        // ScrollIntoView puts the cell in view, and this call then centres the
                        // same row.
                        dataGrid.ScrollToCenterOfView(item_1);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Toggles a month block. The four rows after the clicked month row change between
        /// collapsed and visible, and the month row's icon follows the new state. For a month row
        /// at index 5, rows 6 to 9 are toggled.
        /// </summary>
        private void img_expander_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image img = sender as Image;
                if(img.Tag!=null)
                {
                    QuoteTableData data = img.Tag as QuoteTableData;
                    if(data!=null)
                    {
                        // Relies on four rows following the clicked item. If the item is not in
                        // datas, IndexOf gives -1, and rows 0 to 3 are toggled instead.
                        int index = datas.IndexOf(data);
                        datas[index + 1].RowVisibility = datas[index + 1].RowVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
                        datas[index + 2].RowVisibility = datas[index + 2].RowVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
                        datas[index + 3].RowVisibility = datas[index + 3].RowVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
                        datas[index + 4].RowVisibility = datas[index + 4].RowVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
                        // Row index + 1 stands for the whole block, so the collapse icon shows
                        // while the block is open.
                        if (datas[index + 1].RowVisibility == Visibility.Visible)
                        {
                            datas[index].ExpanderImageSource = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/collapse.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        }
                        else
                        {
                            datas[index].ExpanderImageSource = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/expand.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        }

                    }
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Blanks the quote values in columns 0 to 49 of every non-month row, leaving month rows
        /// unchanged.
        /// </summary>
        public void ClearData()
        {
            try
            {
                foreach (var data in datas)
                {
                    // A row's position in datas decides whether it is a month row; rows 0, 5, 10
                    // and so on are left alone.
                    if (datas.IndexOf(data) % 5 != 0)
                    {
                        for (int col_idx = 0; col_idx < 50; col_idx++)
                        {
                            data.SetData(col_idx, "");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
