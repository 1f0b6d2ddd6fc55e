/*
 * Drives one option quote table in a WPF DataGrid. Each month takes a block of five rows: a header
 * row, call rows at offsets 1 and 2, and put rows at offsets 3 and 4. A cell's display index minus
 * one picks a strike from MainControl's strike list. Each instance registers its rows in
 * MainControl.dict_quoteTableDatas under its tag, and the selection handlers walk that shared
 * dictionary so selection flags are mirrored across every registered table. Left clicks and drag
 * selections turn cells into symbols held in MainControl's buy or sell lists, and a double click
 * opens an order box; a right click stores the symbol the context menu's widget entries publish,
 * and SetData refills the grid in the background and then scrolls to the hot month.
 */
using I4Framework;
using OptionQuoteSheets;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Markup;

namespace OptionSheets
{
    public partial class UserControlQuoteTable : UserControl, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Shared logger; every handler in this class catches all exceptions and passes them here
        /// instead of letting them reach WPF.
        /// </summary>
        private static readonly ICommonLogs commonLogs = OptionQuoteSheetsModule.CommonLogs;
        /// <summary>
        /// Holds the month list, strike list, symbol maps, buy and sell lists and the table
        /// registry that this control reads and writes.
        /// </summary>
        private MainControl MainControl { get; set; }
        /// <summary>
        /// Row data for this table; a row's position gives its month (row / 5) and its kind (row %
        /// 5), and this same collection object is what the constructor registers with MainControl.
        /// </summary>
        public ObservableCollection<QuoteTableData> datas = new ObservableCollection<QuoteTableData>();

        /// <summary>
        /// Strike index (display index minus one) and row of the last cell visited by
        /// DataGrid_SelectedCellsChanged; both are reset to -1 on each change.
        /// </summary>
        private int select_col = -1;
        private int select_row = -1;
        /// <summary>
        /// Synchronization context of the thread that constructs the control, captured before
        /// anything else runs.
        /// </summary>
        private readonly SynchronizationContext synchronizationContext;

        public UserControlQuoteTable(string tag, MainControl mainControl)
        {
            this.synchronizationContext = SynchronizationContext.Current;
            this.MainControl = mainControl;
            // The tag is also the table's key: title_tag is its string form, compared with
            // dict_quoteTableDatas keys to tell this table from the others and with the Delta to
            // ATV names in PART_Expander_Click.
            this.Tag = tag;
            title_tag = this.Tag.ToString();
            this.InitializeComponent();
            // Registering the live collection lets other tables reach this table's rows by index;
            // a later table with the same tag replaces this entry.
            this.MainControl.dict_quoteTableDatas[title_tag] = datas;

            // SelectedCellsChanged handles drag and keyboard selections, MouseLeftButtonUp handles
            // single clicks, and MouseDoubleClick opens an order box from whatever those two left
            // in m_symbol and m_side.
            this.dataGrid.SelectionChanged += new SelectionChangedEventHandler(DataGrid_SelectionChanged);
            this.dataGrid.MouseLeftButtonDown += new MouseButtonEventHandler(DataGrid_MouseLeftButtonDown);
            this.dataGrid.MouseLeftButtonUp += new MouseButtonEventHandler(DataGrid_MouseLeftButtonUp);
            this.dataGrid.MouseDoubleClick += new MouseButtonEventHandler(DataGrid_MouseDoubleClick);
            this.Loaded += new RoutedEventHandler(UserControlQuoteTable_Loaded);
            this.dataGrid.SelectedCellsChanged += new SelectedCellsChangedEventHandler(DataGrid_SelectedCellsChanged);

            #region 創建右鍵選單
            try
            {
                // Each line of the name file is read as key,value, where the key is a widget view
                // name and the value is the menu text. Lines with fewer than two fields are
                // skipped, extra fields are ignored, and a later line with the same key overwrites
                // an earlier one.
                string filename = Prop.AppCulturePath + "widget_menu.txt";
                if (File.Exists(filename))
                {
                    using (StreamReader sr = new StreamReader(filename))
                    {
                        String line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            string[] fields = line.Split(',');
                            if (fields.Length > 1)
                            {
                                dict_widget_name[fields[0]] = fields[1];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing or unreadable file only costs the localized headers, since
                // CreateContextMenu falls back to the raw keys.
                commonLogs.Error(this, ex);
            }
            // The menu is built only after the name file is read, so the headers can use the
            // loaded names.
            this.dataGrid.ContextMenu = CreateContextMenu();
            #endregion
        }

        #region ****右鍵選單****
        /// <summary>
        /// Static, so every quote table shares one name map and each new instance reads the file
        /// into it again.
        /// </summary>
        private static Dictionary<string, string> dict_widget_name = new Dictionary<string, string>();
        /// <summary>
        /// Builds up to four entries. An entry is skipped when its name appears in the
        /// disabled-widget setting; otherwise it takes its header from dict_widget_name or falls
        /// back to the lookup key, and carries in Tag the short name item_Click switches on.
        /// </summary>
        ContextMenu CreateContextMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            try
            {
                // The setting is tested with string Contains, so a widget is hidden whenever its
                // name appears anywhere in the text, including inside a longer word.
                string i4service_DisableWidgetList = Func.GetAppGlobalPermanentData("Master2_DisableWidgetList", "", false);
                if (!i4service_DisableWidgetList.Contains("OrderTicket"))
                {
                    MenuItem item_Orderticket = new MenuItem();
                    if (dict_widget_name.ContainsKey("OrderTicket"))
                    {
                        item_Orderticket.Header = dict_widget_name["OrderTicket"]; //外匯元件：交易下單
                    }
                    else
                    {
                        item_Orderticket.Header = "OrderTicket";
                    }
                    // Tag is the value item_Click switches on; Header is display text only.
                    item_Orderticket.Tag = "OrderTicket";
                    item_Orderticket.FontSize = 13;
                    item_Orderticket.Click += item_Click;
                    contextMenu.Items.Add(item_Orderticket);
                }
                if (!i4service_DisableWidgetList.Contains("FlashOrderBox"))
                {
                    MenuItem item_FlashOrderbox = new MenuItem();
                    // Here the name lookup key is FlashOrderBoxView, while the disable check and
                    // Tag use FlashOrderBox.
                    if (dict_widget_name.ContainsKey("FlashOrderBoxView"))
                    {
                        item_FlashOrderbox.Header = dict_widget_name["FlashOrderBoxView"]; //外匯元件：快速下單
                    }
                    else
                    {
                        item_FlashOrderbox.Header = "FlashOrderBoxView";
                    }
                    item_FlashOrderbox.Tag = "FlashOrderBox";
                    item_FlashOrderbox.FontSize = 13;
                    item_FlashOrderbox.Click += item_Click;
                    contextMenu.Items.Add(item_FlashOrderbox);
                }
                if (!i4service_DisableWidgetList.Contains("TrendChart"))
                {
                    MenuItem item_TrendChart = new MenuItem();
                    if (dict_widget_name.ContainsKey("TrendChartView"))
                    {
                        item_TrendChart.Header = dict_widget_name["TrendChartView"]; //技術線圖
                    }
                    else
                    {
                        item_TrendChart.Header = "TrendChartView";
                    }
                    item_TrendChart.Tag = "TrendChart";
                    item_TrendChart.FontSize = 13;
                    item_TrendChart.Click += item_Click;
                    contextMenu.Items.Add(item_TrendChart);
                }
                if (!i4service_DisableWidgetList.Contains("TimeAndSales"))
                {
                    MenuItem item_TimeAndSales = new MenuItem();
                    if (dict_widget_name.ContainsKey("TimeAndSalesView"))
                    {
                        item_TimeAndSales.Header = dict_widget_name["TimeAndSalesView"]; //外匯元件：明細帶價
                    }
                    else
                    {
                        item_TimeAndSales.Header = "TimeAndSalesView";
                    }
                    item_TimeAndSales.Tag = "TimeAndSales";
                    item_TimeAndSales.FontSize = 13;
                    item_TimeAndSales.Click += item_Click;
                    contextMenu.Items.Add(item_TimeAndSales);
                }
            }
            catch (Exception ex)
            {
                // If building fails partway, the entries added before the failure are still
                // returned.
                commonLogs.Error(this, ex);
            }
            return contextMenu;
        }

        /// <summary>
        /// Each entry publishes an OpenWidget event for the symbol stored by
        /// dataGrid_MouseRightButtonUp; the four cases differ only in the MenuGroupItems value that
        /// picks the widget.
        /// </summary>
        private void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var source = sender as MenuItem;
                if (source != null && source.Tag != null)
                {
                    string tag = source.Tag.ToString();
                    switch (tag)
                    {
                        case "OrderTicket":
                            // Both values come from the last right click. A click on a month
                            // header row or a column header leaves temp_option_data null; a click
                            // on column 0 or on a cell with no known symbol leaves
                            // right_click_symbol empty. In either case nothing is sent.
                            if (temp_option_data != null && !string.IsNullOrEmpty(right_click_symbol))
                            {
                                //發送開啟元件事件
                                var sendParam = new OpenWidgetEventPlatformArgs(this, new Guid())
                                {
                                    Symbol = right_click_symbol,
                                    Lots = 1,
                                    Args = MenuGroupItems.ItemOrder_OrderTicketView,
                                    SyncSymbol = false
                                };
                                // SetChannel must run first because the next line looks up the
                                // event platform by sendParam.EventPlatformChannel.
                                sendParam.SetChannel(EventPlatformChannelEnum.OpenWidget);
                                MainControl.eventPlatformFactory.FetchEventPlatform(sendParam.EventPlatformChannel).Publish(sendParam);
                            }
                            break;
                        case "FlashOrderBox":
                            if (temp_option_data != null && !string.IsNullOrEmpty(right_click_symbol))
                            {
                                //發送開啟元件事件
                                var sendParam = new OpenWidgetEventPlatformArgs(this, new Guid())
                                {
                                    Symbol = right_click_symbol,
                                    Lots = 1,
                                    Args = MenuGroupItems.ItemOrder_FlashOrders,
                                    SyncSymbol = false
                                };
                                sendParam.SetChannel(EventPlatformChannelEnum.OpenWidget);
                                MainControl.eventPlatformFactory.FetchEventPlatform(sendParam.EventPlatformChannel).Publish(sendParam);
                            }
                            break;
                        case "TrendChart":
                            if (temp_option_data != null && !string.IsNullOrEmpty(right_click_symbol))
                            {
                                //發送開啟元件事件
                                var sendParam = new OpenWidgetEventPlatformArgs(this, new Guid())
                                {
                                    Symbol = right_click_symbol,
                                    Lots = 1,
                                    Args = MenuGroupItems.ItemAnalysis_CandlestickChart,
                                    SyncSymbol = false
                                };
                                sendParam.SetChannel(EventPlatformChannelEnum.OpenWidget);
                                MainControl.eventPlatformFactory.FetchEventPlatform(sendParam.EventPlatformChannel).Publish(sendParam);
                            }
                            break;
                        case "TimeAndSales":
                            if (temp_option_data != null && !string.IsNullOrEmpty(right_click_symbol))
                            {
                                //發送開啟元件事件
                                var sendParam = new OpenWidgetEventPlatformArgs(this, new Guid())
                                {
                                    Symbol = right_click_symbol,
                                    Lots = 1,
                                    Args = MenuGroupItems.ItemQuote_TimeAndSales,
                                    SyncSymbol = false
                                };
                                sendParam.SetChannel(EventPlatformChannelEnum.OpenWidget);
                                MainControl.eventPlatformFactory.FetchEventPlatform(sendParam.EventPlatformChannel).Publish(sendParam);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        #endregion

        #region ****Table資料繪圖****
        /// <summary>
        /// Rebinds the grid to a new empty collection, then a worker thread queues one dispatcher
        /// job per row of datas to copy it across, so the grid fills row by row at ContextIdle
        /// priority.
        /// </summary>
        public void SetData()
        {
            new Thread(new ThreadStart(delegate
            {
                // The worker creates the collection, but it is only bound and filled inside
                // dispatcher jobs, so it is only touched on the UI thread.
                ObservableCollection<QuoteTableData> datas2 = new ObservableCollection<QuoteTableData>();
                //先清空資料
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    this.dataGrid.ItemsSource = datas2;
                }));
                // The grid gets the same QuoteTableData objects held in datas, not copies, so
                // later SetData or SetSelected calls on datas reach the displayed rows.
                foreach (var data in this.datas)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        datas2.Add(data);
                        // IndexOf finds the last row; for example, with 20 rows the add of the row
                        // at index 19 triggers the jump.
                        if (datas.IndexOf(data) == datas.Count - 1)
                        {
                            // Runs only after every row is in the grid, since JumpToATM indexes
                            // dataGrid.Items and would clamp to a shorter list otherwise.
                            JumpToATM(MainControl.m_index);
                        }
                    }));
                }
            })).Start();
        }
        #endregion

        #region ****欄位選擇****
        /// <summary>
        /// Handles drag and range selections. It clears every table's flags, takes the bounding box
        /// of the selected strike cells, flags that box in every registered table, and rebuilds the
        /// buy and sell lists from this table's part of it.
        /// </summary>
        private void DataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                // With Ctrl alone held, the change is left to DataGrid_MouseLeftButtonUp, which
                // toggles single cells instead of rebuilding the whole selection.
                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                {
                    return;
                }

                foreach (var key in this.MainControl.dict_quoteTableDatas.Keys)
                {
                    foreach (var od in this.MainControl.dict_quoteTableDatas[key])
                    {
                        // Flags for strike columns 0 to 39 are reset in each row of each table.
                        for (int j = 0; j < 40; j++)
                        {
                            od.SetSelected(j, 0);
                        }
                    }
                }

                int min_row = -1;
                int max_row = -1;
                int min_col = -1;
                int max_col = -1;
                select_col = -1;
                select_row = -1;
                for (int i = 0; i < dataGrid.SelectedCells.Count; i++)
                {
                    // Display column 0 holds no strike, so display index 1 becomes strike index 0;
                    // cells in display column 0 give -1 and are kept out of the box.
                    int col = dataGrid.SelectedCells[i].Column.DisplayIndex - 1;
                    // Cells without a realized container, where GetCell returns null, are skipped
                    // entirely.
                    DataGridCell l = DataGridHelper.GetCell(dataGrid.SelectedCells[i]);
                    if (l != null)
                    {
                        int row = DataGridHelper.GetRowIndex(l);
                        // Overwritten on each pass, so these end up as the last selected cell that
                        // had a container, even one in column -1.
                        select_col = col;
                        select_row = row;
                        if (col >= 0 && row >= 0)
                        {
                            // Example: cells at rows 6 and 8 in strike columns 2 and 4 give a box
                            // of rows 6 to 8 and columns 2 to 4, which flags every strike inside
                            // it, including unselected ones.
                            if (min_row == -1 || min_row > row)
                            {
                                min_row = row;
                            }
                            if (max_row == -1 || max_row < row)
                            {
                                max_row = row;
                            }
                            if (min_col == -1 || min_col > col)
                            {
                                min_col = col;
                            }
                            if (max_col == -1 || max_col < col)
                            {
                                max_col = col;
                            }
                        }
                    }
                }
                // Set when at least one strike cell was found, so the left button release that
                // ends this drag returns early instead of redoing the work as a single click.
                if (min_row >= 0 && max_row >= 0 && min_col >= 0 && max_col >= 0)
                {
                    isExtendSelectionMode = true;
                }

                // The lists are rebuilt from scratch, so earlier Ctrl-click picks are dropped.
                this.MainControl.list_buy_symbol.Clear();
                this.MainControl.list_sell_symbol.Clear();
                int side = 0;
                string symbol_temp = "";
                // If no strike cell was found, the bounds stay at -1 and no row position can
                // match, so nothing is flagged and no symbol is sent.
                for (int col = min_col; col <= max_col; col++)
                {
                    foreach (var key in this.MainControl.dict_quoteTableDatas.Keys)
                    {
                        foreach (var od in this.MainControl.dict_quoteTableDatas[key])
                        {
                            // The row is the item's position in its own table, so the same box
                            // lands on the same row and column numbers in every table.
                            int row = this.MainControl.dict_quoteTableDatas[key].IndexOf(od);
                            // Offset 0 in each five-row block is the month header and never maps
                            // to a symbol.
                            if (row >= min_row && row <= max_row && row % 5 != 0)
                            {
                                // Example: row 7 gives month list_month[1], and 7 % 5 = 2 marks it
                                // a call on the sell side; row 9 gives 9 % 5 = 4, a put on the
                                // sell side.
                                string prod = this.MainControl.list_month[row / 5];
                                if (col <= this.MainControl.list_strike.Count - 1)
                                {
                                    decimal strike = this.MainControl.list_strike[col];
                                    string Strike_c_p = "";
                                    if (row % 5 == 1 || row % 5 == 2)
                                    {
                                        Strike_c_p = "C";
                                    }
                                    else if (row % 5 == 3 || row % 5 == 4)
                                    {
                                        Strike_c_p = "P";
                                    }
                                    string strike_s = "";
                                    // A symbol exists only for a known month and strike pair. It
                                    // is built as productType.month.C-or-P.strike, where the
                                    // strike text comes from strike_strikePrice_map with
                                    // m_SetPRIADJ removed when the strike is mapped, and from the
                                    // decimal itself otherwise.
                                    if (this.MainControl.dict_month_strike_productType.ContainsKey(prod + "." + strike))
                                    {
                                        if (this.MainControl.strike_strikePrice_map.ContainsKey(strike))
                                        {
                                            strike_s = this.MainControl.dict_month_strike_productType[prod + "." + strike] + "." + prod + "." + Strike_c_p + "." + this.MainControl.strike_strikePrice_map[strike].Replace(this.MainControl.m_SetPRIADJ, "");
                                        }
                                        else
                                        {
                                            strike_s = this.MainControl.dict_month_strike_productType[prod + "." + strike] + "." + prod + "." + Strike_c_p + "." + strike;
                                        }
                                    }
                                    if (strike_s != "")
                                    {
                                        symbol_temp = strike_s;
                                        od.SetSelected(col, 1);
                                        // Cells are flagged in every table, but only this table's
                                        // rows feed the buy and sell lists, so each cell
                                        // contributes its symbol once.
                                        if (key == title_tag)
                                        {
                                            // Offsets 1 and 3 are the buy side (1); offsets 2 and
                                            // 4 are the sell side (2).
                                            if (row % 5 == 1 || row % 5 == 3)
                                            {
                                                side = 1;
                                            }
                                            else if (row % 5 == 2 || row % 5 == 4)
                                            {
                                                side = 2;
                                            }
                                            if (side == 1)
                                            {
                                                // The lists were just cleared, so this adds; Remove
                                                // only fires when two cells in the box build the
                                                // same symbol text.
                                                if (this.MainControl.list_buy_symbol.Contains(strike_s))
                                                {
                                                    this.MainControl.list_buy_symbol.Remove(strike_s);
                                                }
                                                else
                                                {
                                                    this.MainControl.list_buy_symbol.Add(strike_s);
                                                }
                                            }
                                            else if (side == 2)
                                            {
                                                if (this.MainControl.list_sell_symbol.Contains(strike_s))
                                                {
                                                    this.MainControl.list_sell_symbol.Remove(strike_s);
                                                }
                                                else
                                                {
                                                    this.MainControl.list_sell_symbol.Add(strike_s);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // symbol_temp and side hold the last cell in the box that built a symbol, in the
                // highest strike column. That single symbol becomes m_symbol and m_side for a
                // double click and is the only one sent to MainControl.
                m_symbol = "";
                m_side = 0;
                if (symbol_temp != "")
                {
                    m_symbol = symbol_temp;
                    m_side = side;
                    if (side == 1)
                    {
                        this.MainControl.SetBuySymbol(symbol_temp);
                    }
                    else if (side == 2)
                    {
                        this.MainControl.SetSellSymbol(symbol_temp);
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Row position and display index of the last left-clicked cell; m_col minus one is its
        /// strike index.
        /// </summary>
        private int m_row = -1;
        private int m_col = -1;
        /// <summary>
        /// Symbol the next double click opens an order box for.
        /// </summary>
        private string m_symbol = "";
        public string title_tag = "";
        /// <summary>
        /// Row data of the grid last pressed, set by Grid_MouseLeftButtonDown before the release
        /// reaches DataGrid_MouseLeftButtonUp.
        /// </summary>
        private QuoteTableData m_data;
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // m_symbol and m_side come from the latest click or drag; a release outside any
                // cell resets them to empty and 0 before this runs.
                this.MainControl.ShowOrderBox(m_symbol, m_side);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        /// <summary>
        /// Set by DataGrid_SelectedCellsChanged and consumed by the next left button release.
        /// </summary>
        private bool isExtendSelectionMode = false;
        /// <summary>
        /// 1 for the buy side, 2 for the sell side, 0 when no symbol is chosen.
        /// </summary>
        private int m_side = 0;
        /// <summary>
        /// Handles a single click. It builds the clicked cell's symbol, replaces the selection with
        /// it or, with Ctrl, toggles it in the buy or sell list, and flags the cell. A worker
        /// thread then mirrors the flag into the same row and column of every other table and
        /// passes the symbol to MainControl.
        /// </summary>
        private void DataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (isExtendSelectionMode)
                {
                    isExtendSelectionMode = false;
                    return;
                }

                m_symbol = "";
                m_side = 0;
                // Walks up the visual tree from the element hit until it reaches a cell or a
                // column header.
                DependencyObject depObj = (DependencyObject)(e.OriginalSource);
                while ((depObj != null) && !(depObj is DataGridCell || depObj is DataGridColumnHeader))
                {
                    depObj = VisualTreeHelper.GetParent(depObj);
                }
                if (depObj == null)
                {
                    return;
                }
                DataGridRow r = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
                m_row = r.GetIndex();
                if (depObj is DataGridCell)
                {
                    DataGridCell l = (DataGridCell)depObj;
                    m_col = l.Column.DisplayIndex;
                    if (m_data != null)
                    {
                        // Clicks are ignored for rows with RowColor 5, and in display column 0,
                        // which has no strike.
                        if (m_data.RowColor == 5)
                        {
                            return;
                        }
                        if (m_col - 1 < 0)
                        {
                            return;
                        }
                        // Example: a click on display column 3 of row 12 gives strike
                        // list_strike[2], month list_month[2] and offset 2, which is a sell-side
                        // call.
                        decimal strike = this.MainControl.list_strike[m_col - 1];
                        string prod = this.MainControl.list_month[m_row / 5];
                        string Strike_c_p = "";
                        if (m_row % 5 == 1 || m_row % 5 == 2)
                        {
                            Strike_c_p = "C";
                        }
                        else if (m_row % 5 == 3 || m_row % 5 == 4)
                        {
                            Strike_c_p = "P";
                        }
                        int side = 0;
                        if (m_row % 5 == 1 || m_row % 5 == 3)
                        {
                            side = 1;
                        }
                        else if (m_row % 5 == 2 || m_row % 5 == 4)
                        {
                            side = 2;
                        }
                        m_side = side;
                        bool multiple_select = false;
                        m_symbol = "";
                        string symbol = "";
                        if (this.MainControl.dict_month_strike_productType.ContainsKey(prod + "." + strike))
                        {
                            if (this.MainControl.strike_strikePrice_map.ContainsKey(strike))
                            {
                                symbol = this.MainControl.dict_month_strike_productType[prod + "." + strike] + "." + prod + "." + Strike_c_p + "." + this.MainControl.strike_strikePrice_map[strike].Replace(this.MainControl.m_SetPRIADJ, "");
                            }
                            else
                            {
                                symbol = this.MainControl.dict_month_strike_productType[prod + "." + strike] + "." + prod + "." + Strike_c_p + "." + strike;
                            }

                            m_symbol = symbol;
                            // Only Ctrl alone counts. With Ctrl, earlier picks are kept and this
                            // symbol is toggled; without it, this table's flags and both lists are
                            // cleared first, so the click replaces the selection.
                            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                            {
                                multiple_select = true;
                            }
                            if (!multiple_select)
                            {
                                if (this.MainControl.dict_quoteTableDatas.ContainsKey(title_tag))
                                {
                                    foreach (var od in this.MainControl.dict_quoteTableDatas[title_tag])
                                    {
                                        for (int j = 0; j < 40; j++)
                                        {
                                            od.SetSelected(j, 0);
                                        }
                                    }
                                }
                                this.MainControl.list_buy_symbol.Clear();
                                this.MainControl.list_sell_symbol.Clear();
                            }

                            //設定橫線上游標
                            if (side == 1)
                            {
                                // After a plain click the list is empty, so this adds; with Ctrl,
                                // clicking an already listed symbol removes it.
                                if (this.MainControl.list_buy_symbol.Contains(symbol))
                                {
                                    this.MainControl.list_buy_symbol.Remove(symbol);
                                }
                                else
                                {
                                    this.MainControl.list_buy_symbol.Add(symbol);
                                }
                            }
                            else if (side == 2)
                            {
                                if (this.MainControl.list_sell_symbol.Contains(symbol))
                                {
                                    this.MainControl.list_sell_symbol.Remove(symbol);
                                }
                                else
                                {
                                    this.MainControl.list_sell_symbol.Add(symbol);
                                }
                            }

                            m_data.SetSelected(m_col - 1, 1);
                        }

                        // Without a symbol none of the steps above ran, so the existing selection
                        // stays as it was.
                        if (symbol == "")
                        {
                            return;
                        }

                        // The mirroring and the MainControl call run on a new thread. side, symbol
                        // and multiple_select are locals captured here, while m_row and m_col are
                        // fields read only when the thread runs.
                        new Thread(new ThreadStart(delegate
                        {
                            try
                            {
                                if (!multiple_select)
                                {
                                    foreach (var key in this.MainControl.dict_quoteTableDatas.Keys)
                                    {
                                        if (key != title_tag)
                                        {
                                            foreach (var od in this.MainControl.dict_quoteTableDatas[key])
                                            {
                                                for (int j = 0; j < 40; j++)
                                                {
                                                    od.SetSelected(j, 0);
                                                }
                                            }
                                        }
                                    }
                                }

                                foreach (var key in this.MainControl.dict_quoteTableDatas.Keys)
                                {
                                    if (key != title_tag)
                                    {
                                        // Other tables are indexed with this table's row number,
                                        // so they must share its five-row layout and have at least
                                        // as many rows.
                                        this.MainControl.dict_quoteTableDatas[key][m_row].SetSelected(m_col - 1, 1);
                                    }
                                }

                                //設定橫線上游標
                                if (side == 1)
                                {
                                    this.MainControl.SetBuySymbol(symbol);
                                }
                                else if (side == 2)
                                {
                                    this.MainControl.SetSellSymbol(symbol);
                                }
                            }
                            catch (Exception ex)
                            {
                                commonLogs.Error(this, ex);
                            }
                        })).Start();
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        /// <summary>
        /// Attached in the constructor but takes no action.
        /// </summary>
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
        /// The sender is a Grid whose Tag holds the pressed row's QuoteTableData, kept for
        /// DataGrid_MouseLeftButtonUp.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                this.m_data = grid.Tag as QuoteTableData;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        private void DataGrid_Documents_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled keeps the DataGrid from scrolling a cell into view by
            // itself, for example when the cell gets focus.
            e.Handled = true;
        }
        #endregion

        #region ****Function****
        /// <summary>
        /// Scrolls to the hot month's row and a column derived from index; it does nothing for a
        /// negative index or when MainControl.IsVertical is "1".
        /// </summary>
        public void JumpToATM(int index)
        {
            try
            {
                if (index < 0)
                {
                    return;
                }
                if (this.MainControl.IsVertical == "1")
                {
                    return;
                }
                // An empty or unknown HotMonth falls back to the first month.
                atm_row_index = 0;
                if (this.MainControl.HotMonth != "")
                {
                    atm_row_index = this.MainControl.list_month.IndexOf(this.MainControl.HotMonth);
                }
                if (atm_row_index < 0)
                {
                    atm_row_index = 0;
                }
                // Each month takes five rows, and offset 2 is chosen within the block; for
                // example, a hot month at list position 2 gives row 12, clamped to the last row of
                // a shorter grid.
                atm_row_index = atm_row_index * 5 + 2;
                if (atm_row_index > dataGrid.Items.Count - 1)
                {
                    atm_row_index = dataGrid.Items.Count - 1;
                }

                // After the clamp, the row is in range whenever the grid has rows; an empty grid
                // leaves the row at -1 and fails this test.
                if (dataGrid.Items.Count > atm_row_index && dataGrid.Items.Count > 0)
                {
                    object row = dataGrid.Items[atm_row_index];
                    // The column is index + 9, clamped to the last column; for example, index 5
                    // gives column 14.
                    atm_col_index = index + 9;
                    if (atm_col_index > dataGrid.Columns.Count - 1)
                    {
                        atm_col_index = dataGrid.Columns.Count - 1;
                    }
                    DataGridColumn col = this.dataGrid.Columns[atm_col_index];
                    // ScrollIntoView brings the row and column into the viewport, then the same
                    // row item is passed to ItemsControlExtensions.ScrollToCenterOfView.
                    dataGrid.ScrollIntoView(row, col);
                    QuoteTableData data = dataGrid.Items[atm_row_index] as QuoteTableData;
                    ItemsControlExtensions.ScrollToCenterOfView(dataGrid, data);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
        /// <summary>
        /// Row and column of the last JumpToATM scroll, kept public.
        /// </summary>
        public int atm_row_index = 0;
        public int atm_col_index = 0;
        /// <summary>
        /// Set by a right click on a column header and cleared at the start of the next right
        /// click.
        /// </summary>
        private bool isColumnHeader = false;
        /// <summary>
        /// Framework message hook; it takes no action.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {

        }

        /// <summary>
        /// Blanks the first 50 data slots of every call and put row, leaving the month header rows
        /// at offset 0 untouched.
        /// </summary>
        public void ClearData()
        {
            try
            {
                foreach (var data in this.datas)
                {
                    // IndexOf gives the row's position, so rows 0, 5, 10 and so on are skipped.
                    if (datas.IndexOf(data) % 5 != 0)
                    {
                        for (int i = 0; i < 50; i++)
                        {
                            data.SetData(i, "");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Set by dataGrid_MouseRightButtonUp and read by item_Click to decide whether a menu entry
        /// may open a widget.
        /// </summary>
        QuoteTableData temp_option_data = null;
        private string right_click_symbol = "";
        /// <summary>
        /// Collapses or expands the rows under a month header; the sender's Tag holds the header
        /// row's data, and the rows below it are found by their position after it in datas.
        /// </summary>
        private void PART_Expander_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ctrl = sender as Control;
                if (ctrl.Tag != null)
                {
                    QuoteTableData quote_table_data = ctrl.Tag as QuoteTableData;
                    if (quote_table_data != null)
                    {
                        var index = datas.IndexOf(quote_table_data);
                        // In the Delta, Gamma, Theta, Vega, TV and ATV tables only offsets 1 and
                        // 3, the buy-side call and put rows, are toggled; other tables toggle all
                        // four rows.
                        if (title_tag == "Delta" || title_tag == "Gamma" || title_tag == "Theta" || title_tag == "Vega" || title_tag == "TV" || title_tag == "ATV")
                        {
                            datas[index + 1].RowVisibility = datas[index + 1].RowVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
                            datas[index + 3].RowVisibility = datas[index + 3].RowVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
                        }
                        else
                        {
                            datas[index + 1].RowVisibility = datas[index + 1].RowVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
                            datas[index + 2].RowVisibility = datas[index + 2].RowVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
                            datas[index + 3].RowVisibility = datas[index + 3].RowVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
                            datas[index + 4].RowVisibility = datas[index + 4].RowVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
                        }
                    }
                }
                // Marking the click handled stops it from bubbling further up the tree.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Records what was right-clicked for the context menu. It clears the last target, then
        /// stores the row data and symbol for a strike cell in a call or put row; a column header
        /// only sets isColumnHeader.
        /// </summary>
        private void dataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                temp_option_data = null;
                isColumnHeader = false;
                right_click_symbol = "";
                DependencyObject depObj = (DependencyObject)(e.OriginalSource);

                // iteratively traverse the visual tree
                while ((depObj != null) && !(depObj is DataGridCell || depObj is DataGridColumnHeader))
                {
                    depObj = VisualTreeHelper.GetParent(depObj);
                }
                // A hit on neither a cell nor a column header is marked handled and leaves the
                // target cleared.
                if (depObj == null)
                {
                    e.Handled = true;
                    return;
                }

                if (depObj is DataGridColumnHeader)
                {
                    isColumnHeader = true;
                }
                else if (depObj is DataGridCell)
                {
                    DataGridCell l = (DataGridCell)depObj;
                    int col = l.Column.DisplayIndex;
                    while ((depObj != null) && !(depObj is DataGridRow))
                    {
                        depObj = VisualTreeHelper.GetParent(depObj);
                    }

                    // Walks up again from the cell to its row container to get the row's index.
                    DataGridRow r = depObj as DataGridRow; //找到目前的row
                    if (r != null)
                    {
                        int row = FindRowIndex(r);
                        // Offset 0 is a month header; the else branch marks the event handled and
                        // stores nothing.
                        if (row % 5 != 0)
                        {
                            QuoteTableData od = dataGrid.Items[row] as QuoteTableData;
                            if (od != null)
                            {
                                temp_option_data = od;
                                // Display column 0 holds no strike; temp_option_data is set, but
                                // right_click_symbol stays empty, so item_Click sends nothing.
                                if (col - 1 < 0)
                                {
                                    e.Handled = true;
                                    return;
                                }
                                decimal strike = this.MainControl.list_strike[col - 1];
                                string prod = this.MainControl.list_month[row / 5];
                                string Strike_c_p = "";
                                if (row % 5 == 1 || row % 5 == 2)
                                {
                                    Strike_c_p = "C";
                                }
                                else if (row % 5 == 3 || row % 5 == 4)
                                {
                                    Strike_c_p = "P";
                                }
                                right_click_symbol = "";
                                // Uses the same symbol rule as the left-click handlers:
                                // productType.month.C-or-P.strike when the month and strike pair
                                // is known, otherwise empty.
                                if (this.MainControl.dict_month_strike_productType.ContainsKey(prod + "." + strike))
                                {
                                    if (this.MainControl.strike_strikePrice_map.ContainsKey(strike))
                                    {
                                        right_click_symbol = this.MainControl.dict_month_strike_productType[prod + "." + strike] + "." + prod + "." + Strike_c_p + "." + this.MainControl.strike_strikePrice_map[strike].Replace(this.MainControl.m_SetPRIADJ, "");
                                    }
                                    else
                                    {
                                        right_click_symbol = this.MainControl.dict_month_strike_productType[prod + "." + strike] + "." + prod + "." + Strike_c_p + "." + strike;
                                    }
                                }
                                if (string.IsNullOrEmpty(right_click_symbol))
                                {
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                        else
                        {
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Gets the row's item position in its owning DataGrid from that grid's item container
        /// generator.
        /// </summary>
        int FindRowIndex(DataGridRow row)
        {
            DataGrid dataGrid =
                ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            int index = dataGrid.ItemContainerGenerator.
                IndexFromContainer(row);
            return index;
        }
        #endregion
    }
}
