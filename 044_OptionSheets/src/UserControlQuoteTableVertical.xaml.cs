/*
 * Code-behind for a row of per-month DataGrids that shows option quotes and lets the user pick
 * contracts to buy or sell. A click or a drag selection turns each grid cell into a contract
 * symbol built from MainControl's lookup tables: product type, month, C or P, and strike. The
 * symbol is toggled in MainControl.list_buy_symbol or list_sell_symbol. The cell is also marked
 * selected in the row data of every table in MainControl.dict_quoteTableVerticalDatas that shows
 * the same month. The last symbol is kept in m_symbol so a double click can open the order box for
 * it. JumpToATM and the size and scroll handlers move the grids sideways by shifting the panel's
 * left margin from a separate ScrollBar.
 */
using I4Framework;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace OptionSheets
{
    /// <summary>
    /// UserControlQuoteTableVertical.xaml 的互動邏輯
    /// </summary>
    public partial class UserControlQuoteTableVertical : UserControl
    {
        /// <summary>
        /// Month-keyed row collections that JumpToATM reads to find the row to center; nothing in
        /// this class adds to it.
        /// </summary>
        public Dictionary<string, ObservableCollection<QuoteTableVerticalData>> m_dicMonth2data = new Dictionary<string, ObservableCollection<QuoteTableVerticalData>>();
        /// <summary>
        /// Row data of the last clicked cell, looked up by month and row index in
        /// MainControl.dict_quoteTableVerticalDatas.
        /// </summary>
        private QuoteTableVerticalData m_data = null;
        /// <summary>
        /// Copied from Tag on load and used as this control's key into
        /// MainControl.dict_quoteTableVerticalDatas, so Tag must match one of its keys.
        /// </summary>
        public string title_tag = "";

        /// <summary>
        /// Row and DisplayIndex of the last clicked cell; the mirroring thread reads them to select
        /// the same cell in other tables.
        /// </summary>
        private int m_row = -1;
        private int m_col = -1;
        /// <summary>
        /// Set by the last click: 0 when nothing is chosen, 1 for a buy column, 2 for a sell
        /// column.
        /// </summary>
        private int m_side = 0;
        /// <summary>
        /// Symbol of the last click or selection, used by the double-click handler; it is emptied
        /// at the start of each click.
        /// </summary>
        private string m_symbol = "";

        /// <summary>
        /// Set when a selection change produced a non-empty range, so the next left-button release
        /// does not redo the work as a single click; that release resets it.
        /// </summary>
        private bool isExtendSelectionMode;
        /// <summary>
        /// Column and row of the last selected cell processed in DataGrid_SelectedCellsChanged, or
        /// -1 when none.
        /// </summary>
        private int select_col = -1;
        private int select_row = -1;

        /// <summary>
        /// Owner holding the shared dictionaries, symbol lists and order box used by every handler
        /// here.
        /// </summary>
        private MainControl MainControl { get; set; }

        public int atm_row_index;            // 可見的ATM行的編號
        public int atm_col_index;            // 可見的ATM行的編號

        public UserControlQuoteTableVertical(MainControl mainControl)
        {
            this.MainControl = mainControl;
            InitializeComponent();

            // Tag is read on Loaded, so handlers that run before then still see an empty
            // title_tag.
            Loaded += UserControlQuoteTableVertical_Loaded;
        }

        /// <summary>
        /// Grid左鍵按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void UserControlQuoteTableVertical_Loaded(object sender, RoutedEventArgs e)
        {
            // Throws if Tag is null. The resulting string must equal a key of
            // MainControl.dict_quoteTableVerticalDatas for clicks to find this control's rows.
            this.title_tag = this.Tag.ToString();
        }

        /// <summary>
        /// DataGrid左鍵點選
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A drag selection already handled this gesture in DataGrid_SelectedCellsChanged,
                // so the flag is consumed and the handler stops.
                if (isExtendSelectionMode)
                {
                    isExtendSelectionMode = false;
                    return;
                }

                // Reset first so an early return leaves no stale symbol for the double-click
                // handler.
                m_symbol = "";
                m_side = 0;

                DependencyObject dep = (DependencyObject)e.OriginalSource;

                // Walks up from the clicked visual until a cell or column header is found. Clicks
                // on anything else reach null and are ignored.
                while ((dep != null) &&
                    !(dep is DataGridCell) &&
                    !(dep is DataGridColumnHeader) /*点的是表头*/
                    )
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                {
                    return;
                }

                DataGrid dg = sender as DataGrid;
                // The row container of the clicked element gives the row index, which is used for
                // both the month's row collection and MainControl.list_strike.
                var row = ItemsControl.ContainerFromElement(dg, e.OriginalSource as DependencyObject) as DataGridRow;
                m_row = row.GetIndex();
                DataGrid sel = sender as DataGrid;
                // Each grid's Tag holds its month, which is the inner key into the per-title month
                // dictionaries.
                string m_month = sel.Tag.ToString();

                if (dep is DataGridColumnHeader)
                {
                }
                else
                if (dep is DataGridCell)
                {
                    DataGridCell cell = dep as DataGridCell;
                    // DisplayIndex, not the position in the Columns collection, decides the cell's
                    // role, so reordering columns changes the mapping.
                    m_col = cell.Column.DisplayIndex;
                    // Finds this control's entry by title_tag, then the collection for this month,
                    // and takes the clicked row.
                    foreach (string key in MainControl.dict_quoteTableVerticalDatas.Keys)
                    {
                        if (key == title_tag)
                        {
                            foreach (var m2d in MainControl.dict_quoteTableVerticalDatas[key])
                            {
                                if (m2d.Key == m_month)
                                {

                                    var data = m2d.Value;
                                    m_data = data[m_row];
                                    break;
                                }
                            }
                            break;
                        }
                    }

                    if (m_data != null)
                    {
                        if (m_data.RowColor == 5) //停牌無事件
                        {
                            return;
                        }

                        // Columns repeat in groups of five: remainders 0 and 1 are the call side,
                        // 3 and 4 are the put side, and remainder 2 cannot be selected. For
                        // example, DisplayIndex 8 gives 8 % 5 = 3, a put buy column.
                        if (m_col % 5 == 2)   //履約價
                        {
                            return;
                        }

                        // The strike is taken by row index from MainControl.list_strike, so every
                        // month's rows must follow the same order as that list.
                        decimal strikePrice = MainControl.list_strike[m_row];
                        string expirationMonth = m_month;

                        string CallPut = "";

                        if (m_col % 5 == 0 || m_col % 5 == 1)  //Call
                        {
                            CallPut = "C";
                        }
                        else
                        if (m_col % 5 == 3 || m_col % 5 == 4)  //Put
                        {
                            CallPut = "P";
                        }

                        // selectType 1 sends the symbol to the buy list and 2 to the sell list. It
                        // stays 0 only for remainder 2, which already returned above.
                        int selectType = 0;
                        if (m_col % 5 == 0 || m_col % 5 == 3)  //買進價
                        {
                            selectType = 1;                 //買進
                        }
                        else
                        if (m_col % 5 == 1 || m_col % 5 == 4)  //賣出價
                        {
                            selectType = 2;                 //賣出
                        }
                        m_side = selectType;

                        bool multiple_select = false;
                        m_symbol = "";

                        string symbol = "";
                        // Lookup keys are month + "." + strike. A decimal keeps its scale in
                        // ToString, so 100 and 100.0 form different keys.
                        if (MainControl.dict_month_strike_productType.ContainsKey(expirationMonth + "." + strikePrice))
                        {
                            // Strikes listed in strike_strikePrice_map use the mapped text with
                            // m_SetPRIADJ removed instead of the plain strike, giving
                            // type.month.C-or-P.text.
                            if (MainControl.strike_strikePrice_map.ContainsKey(strikePrice))
                            {
                                //前置到期履約價被調整後的契約名稱
                                symbol = MainControl.dict_month_strike_productType[expirationMonth + "." + strikePrice] + "." + expirationMonth + "." + CallPut + "." + MainControl.strike_strikePrice_map[strikePrice].Replace(MainControl.m_SetPRIADJ, "");
                            }
                            else
                            {
                                symbol = MainControl.dict_month_strike_productType[expirationMonth + "." + strikePrice] + "." + expirationMonth + "." + CallPut + "." + strikePrice;
                            }

                            m_symbol = symbol;
                            // Holding Ctrl alone adds to the current picks. Ctrl together with
                            // another modifier does not, because the whole modifier set must equal
                            // Control.
                            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                            {
                                multiple_select = true;
                            }

                            // 選擇其他列清除已選列背景色
                            if (!multiple_select)
                            {
                                // Clears the four selectable columns in every month of this
                                // control's tables and empties both symbol lists before the new
                                // pick.
                                if (MainControl.dict_quoteTableVerticalDatas.ContainsKey(title_tag))
                                {
                                    foreach (var data in MainControl.dict_quoteTableVerticalDatas[title_tag].Values)
                                    {
                                        foreach (var r in data)
                                        {
                                            r.SetSelected(0, 0);
                                            r.SetSelected(1, 0);
                                            r.SetSelected(3, 0);
                                            r.SetSelected(4, 0);
                                        }
                                    }
                                }
                                MainControl.list_buy_symbol.Clear();
                                MainControl.list_sell_symbol.Clear();
                            }

                            // Toggles the symbol: one already in the list is removed, otherwise it
                            // is added, so a Ctrl-click on a picked cell takes it back out.
                            if (selectType == 1)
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
                            else
                            if (selectType == 2)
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

                            // The cell is marked selected only when a symbol could be built;
                            // otherwise the method returns below without mirroring.
                            m_data.SetSelected(m_col, 1);
                        }

                        // No product type for this month and strike means no contract, so nothing
                        // is mirrored to other tables.
                        if (symbol == "")
                        {
                            return;
                        }

                        // A background thread mirrors the pick into every other table. Without
                        // Ctrl it first clears their four selectable columns, then it selects the
                        // same row and column in each table showing this month.
                        var thread = new Thread(() =>
                        {
                            try
                            {
                                if (!multiple_select)
                                {
                                    foreach (string key in MainControl.dict_quoteTableVerticalDatas.Keys)
                                    {
                                        if (key != title_tag)
                                        {
                                            foreach (var data in MainControl.dict_quoteTableVerticalDatas[key].Values)
                                            {
                                                foreach (var r in data)
                                                {
                                                    r.SetSelected(0, 0);
                                                    r.SetSelected(1, 0);
                                                    r.SetSelected(3, 0);
                                                    r.SetSelected(4, 0);
                                                }
                                            }
                                        }
                                    }
                                }

                                foreach (string key in MainControl.dict_quoteTableVerticalDatas.Keys)
                                {
                                    if (key != title_tag)
                                    {
                                        foreach (var m2d in MainControl.dict_quoteTableVerticalDatas[key])
                                        {
                                            if (m2d.Key == m_month)
                                            {
                                                m2d.Value[m_row].SetSelected(m_col, 1);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.LOGINFO, this, (ex.Message + Environment.NewLine + ex.StackTrace));
                            }
                        });
                        thread.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the handler is logged and swallowed, including an index out of
                // range from mismatched row data.
                Func.SystemLogger(Define.LogStatus.LOGINFO, this, (ex.Message + Environment.NewLine + ex.StackTrace));
            }
        }

        public void DataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                // With Ctrl held the selection change is ignored, leaving the Ctrl-click path in
                // DataGrid_MouseLeftButtonUp to add to the picks.
                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                {
                    return;
                }

                // Unlike a single click, a new range clears the selectable columns in every table
                // of every title.
                foreach (string key in MainControl.dict_quoteTableVerticalDatas.Keys)
                {
                    foreach (var m2d in MainControl.dict_quoteTableVerticalDatas[key])
                    {
                        foreach (var r in m2d.Value)
                        {
                            r.SetSelected(0, 0);
                            r.SetSelected(1, 0);
                            r.SetSelected(3, 0);
                            r.SetSelected(4, 0);
                        }
                    }
                }

                DataGrid d = (sender as DataGrid);
                int startLine = -1;
                int endLine = -1;

                int startColumn = -1;
                int endColumn = -1;

                select_col = -1;
                select_row = -1;
                // Finds the bounding rows and columns of the selected cells, skipping DisplayIndex
                // 2. For cells at row 3 column 0 and row 5 column 1 this gives rows 3 to 5 and
                // columns 0 to 1, so row 4 is included even though it was not selected.
                int selectCount = d.SelectedCells.Count;
                for (int i = 0; i < selectCount; i++)
                {
                    int c = d.SelectedCells[i].Column.DisplayIndex;
                    if (c == 2)
                    {
                        continue;
                    }
                    // Cells for which DataGridHelper.GetCell returns null are left out of the
                    // range.
                    DataGridCell cell = DataGridHelper.GetCell(d.SelectedCells[i]);
                    if (cell != null)
                    {
                        int r = DataGridHelper.GetRowIndex(cell);
                        select_col = c;
                        select_row = r;
                        if (c != 2)
                        {
                            if (startLine == -1 || startLine > r)
                            {
                                startLine = r;
                            }
                            if (endLine == -1 || endLine < r)
                            {
                                endLine = r;
                            }
                            if (startColumn == -1 || startColumn > c)
                            {
                                startColumn = c;
                            }
                            if (endColumn == -1 || endColumn < c)
                            {
                                endColumn = c;
                            }
                        }
                    }
                }

                // Any usable cell in the range marks the gesture as a drag, so the following
                // button release is skipped.
                if (startLine >= 0 && endLine >= 0 && startColumn >= 0 && endColumn >= 0)
                {
                    isExtendSelectionMode = true;
                }

                // The lists are rebuilt from scratch for the range.
                MainControl.list_buy_symbol.Clear();
                MainControl.list_sell_symbol.Clear();
                int selectType = 0;
                string m_s = "";

                string m_month = "";
                var tag = d.Tag.ToString();
                // When no cell qualified, both bounds are -1 and the loop runs once with j = -1.
                // No row index lies in [-1, -1], so only m_symbol is reset.
                for (int j = startColumn; j <= endColumn; j++)
                {
                    foreach (string key in MainControl.dict_quoteTableVerticalDatas.Keys)
                    {
                        foreach (var m2d in MainControl.dict_quoteTableVerticalDatas[key])
                        {
                            var month = m2d.Key;
                            // Only collections for this grid's month, taken from its Tag, are
                            // touched, but that includes the same month in every title's tables.
                            if (tag != month)
                            {
                                continue;
                            }
                            var data = m2d.Value;
                            foreach (var r in data)
                            {
                                // IndexOf gives each row's position for the comparison with
                                // startLine and endLine.
                                int index = data.IndexOf(r);
                                if (index >= startLine && index <= endLine)
                                {
                                    // The strike here comes from the row itself, not from
                                    // MainControl.list_strike as in the click handler.
                                    decimal strikePrice = r.StrikePrice;
                                    var explorationMonth = month;

                                    string CallPut = "";

                                    if (j % 5 == 0 || j % 5 == 1)  //Call
                                    {
                                        CallPut = "C";
                                    }
                                    else
                                    if (j % 5 == 3 || j % 5 == 4)  //Put
                                    {
                                        CallPut = "P";
                                    }
                                    var symbol = "";
                                    if (MainControl.dict_month_strike_productType.ContainsKey(explorationMonth + "." + strikePrice))
                                    {
                                        // Columns with remainder 2 build no symbol, so
                                        // DisplayIndex 7, 12 and so on inside the range are
                                        // skipped along with 2.
                                        if (j % 5 != 2)
                                        {
                                            if (MainControl.strike_strikePrice_map.ContainsKey(strikePrice))
                                            {
                                                //前置到期履約價被調整後的契約名稱
                                                symbol = MainControl.dict_month_strike_productType[explorationMonth + "." + strikePrice] + "." + explorationMonth + "." + CallPut + "." + MainControl.strike_strikePrice_map[strikePrice].Replace(MainControl.m_SetPRIADJ, "");
                                            }
                                            else
                                            {
                                                symbol = MainControl.dict_month_strike_productType[explorationMonth + "." + strikePrice] + "." + explorationMonth + "." + CallPut + "." + strikePrice;
                                            }
                                        }
                                    }

                                    if (symbol != "")
                                    {
                                        m_s = symbol;
                                        r.SetSelected(j, 1);

                                        // Every title's rows get the selection mark, but only this
                                        // control's title adds to the buy and sell lists.
                                        if (key == title_tag)
                                        {
                                            if (j % 5 == 0 || j % 5 == 3)   //買進
                                            {
                                                selectType = 1;
                                            }
                                            else
                                            if (j % 5 == 1 || j % 5 == 4)   //賣出
                                            {
                                                selectType = 2;
                                            }

                                            if (selectType == 1)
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
                                            else
                                            if (selectType == 2)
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
                                        }
                                    }
                                }
                            }

                        }
                    }
                    // m_s is not reset per column. After each column, m_symbol and the
                    // SetBuySymbol or SetSellSymbol call use the last symbol found so far, with
                    // the side from the last cell that set selectType.
                    m_symbol = "";
                    if (m_s != "")
                    {
                        m_symbol = m_s;
                        if (selectType == 1)
                        {
                            MainControl.SetBuySymbol(m_s);
                        }
                        else
                        if (selectType == 2)
                        {
                            MainControl.SetSellSymbol(m_s);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOGINFO, this, (ex.Message + Environment.NewLine + ex.StackTrace));
            }
        }

        public void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the order box for the symbol of the last click or selection; it is empty
                // if that gesture built none.
                MainControl.ShowOrderBox(m_symbol, 0);
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOGINFO, this, (ex.Message + Environment.NewLine + ex.StackTrace));
            }
        }

        public void JumpToATM(int index)
        {
            try
            {
                // Skipped entirely when MainControl.IsVertical is "0".
                if (MainControl.IsVertical == "0")
                {
                    return;
                }

                // The grid to center is the hot month's position in MainControl.list_month. An
                // empty HotMonth, or a month missing from the list (IndexOf -1), falls back to the
                // first grid.
                atm_col_index = 0;
                if (MainControl.HotMonth != "")
                {
                    atm_col_index = MainControl.list_month.IndexOf(MainControl.HotMonth);
                }

                if (atm_col_index < 0)
                {
                    atm_col_index = 0;
                }

                if (UserControlQuoteTableVertical_Panel.Children.Count <= 0)
                {
                    return;
                }

                // The panel's children must follow MainControl.list_month order, one
                // DataGridForVertical per month, for this index to pick the right grid.
                var ux = UserControlQuoteTableVertical_Panel.Children[atm_col_index] as DataGridForVertical;
                DataGrid _dg = ux.VerticalDatagrid;
                double one_dg_width = _dg.ActualWidth;
                double all_dg_width = ScrollBar.ActualWidth;
                double jump_width = 0;
                // All grids are taken to be as wide as this one. The target's left edge is its
                // index times that width, and the offset backs off by half the free space to
                // center it. For width 200, index 3 and a 500-wide bar: 600 - (500 - 200) / 2 =
                // 450.
                double center_width = (atm_col_index == 0) ? (_dg.ActualWidth * 0) : (_dg.ActualWidth * atm_col_index);
                double left_width = (all_dg_width - one_dg_width) / 2;
                // 跳转到当前行左侧固定位置
                jump_width = center_width - left_width;
                // A target near the left would give a negative offset, so it is clamped to 0.
                if (jump_width < 0)
                {
                    jump_width = 0;
                }

                // Setting Value fires ScrollBar_ValueChanged, which moves the panel.
                ScrollBar.Value = jump_width;

                var ux_month = MainControl.list_month[atm_col_index];
                // The row index passed in is stored as this control's ATM row.
                atm_row_index = index;
                
                // Scrolling the row is deferred to ContextIdle so it runs after pending layout
                // work.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    try
                    {
                        if (m_dicMonth2data.ContainsKey(MainControl.list_month[atm_col_index]))
                        {
                            var ux_datalist = m_dicMonth2data[MainControl.list_month[atm_col_index]];
                            // An index past the end is clamped to the last row. An empty
                            // collection makes it -1 and the indexer throws, which the catch logs.
                            if (index > ux_datalist.Count - 1)
                            {
                                index = ux_datalist.Count - 1;
                            }
                            var ux_data = ux_datalist[index];
                            _dg.ScrollToCenterOfView(ux_data);
                            _dg.UpdateLayout();
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.LOGINFO, this, (ex.Message + Environment.NewLine + ex.StackTrace));
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOGINFO, this, (ex.Message + Environment.NewLine + ex.StackTrace));
            }
        }

        private void ScrollBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void UserControlQuoteTableVertical_Panel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Maximum is the panel width minus the visible width minus the current offset; for
            // example, panel 1200, bar 500 and offset 100 give 600. ViewportSize matches the bar
            // width so the thumb reflects the visible share.
            ScrollBar.Maximum = UserControlQuoteTableVertical_Panel.ActualWidth - ScrollBar.ActualWidth - ScrollBar.Value;
            if (ScrollBar.ActualWidth > 0)
            {
                ScrollBar.ViewportSize = ScrollBar.ActualWidth;
            }
        }

        private void ScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // A negative left margin shifts the panel left by the scroll amount, which is how the
            // grids scroll.
            UserControlQuoteTableVertical_Panel.Margin = new Thickness((ScrollBar.Value * -1), 0, 0, 0);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Same recalculation as the panel handler, for when the control itself is resized.
            ScrollBar.Maximum = UserControlQuoteTableVertical_Panel.ActualWidth - ScrollBar.ActualWidth - ScrollBar.Value;
            if (ScrollBar.ActualWidth > 0)
            {
                ScrollBar.ViewportSize = ScrollBar.ActualWidth;
            }
        }
    }
}
