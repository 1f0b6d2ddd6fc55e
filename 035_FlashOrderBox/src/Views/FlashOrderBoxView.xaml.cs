/*
 * Backs the quick-order ladder view: it sizes and fills the price grid, reads trade preference
 * files, and turns clicks on grid cells and buttons into orders. ResetData and ChangeSize both
 * work out the row count from the grid's height and fill QuoteDataGridItemsSource with blank rows.
 * When a centre price and symbol are known, both then run the same redraw chain:
 * UpdateListPriceUnit, UpdateListQty, UpdateBidAskList and UpdateListColor, in that order. The
 * recentring methods run that chain too, followed by UpdateBidAskGrid. Layout-dependent work is
 * queued on the Dispatcher at ContextIdle so that it runs after WPF has measured the grid.
 */
using FlashOrderBox.DataModels;
using FlashOrderBox.Report;
using I4Framework.Utilities;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using I4Framework;
using I4Framework.Utilities;
using System.Windows.Media.TextFormatting;
using Puzzle.Predefine.Domains.Services;
using System.Threading;
using Puzzle.Interfaces.Infrastructure;
using Xceed.Wpf.Toolkit;
using Util = TCoreAPI.Util;

namespace FlashOrderBox.Views
{
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        #region 慢單
        /// <summary>
        /// Moves the limit price in tbk_limitprice up or down by one tick for each spinner click,
        /// going through the symbol's tick table rather than adding a fixed step.
        /// </summary>
        private void buttonSpinner_price_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                // With no price typed there is nothing to step from, so the click is ignored.
                if (tbk_limitprice.Text == "" || tbk_limitprice.Text == null)
                {
                    return;
                }

                int nTick = 0;

                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    //上升
                    nTick = 1;
                }
                else
                {
                    //下降
                    nTick = -1;
                }

                decimal decold = 0m;
                Int64 iold = 0;
                // ConvertToTrade gives a scaled integer price. Dividing by the same factor that is
                // multiplied back two lines down turns it into a decimal for GetPriceByTick. For
                // example, 1005000000000 becomes 100.5, GetPriceByTick moves it one tick, and the
                // result is scaled back up before being shown.
                iold = Util.ConvertToTrade(Symbol, tbk_limitprice.Text);
                // The division is done in double and parsed back through a string. If TryParse
                // fails, decold stays 0 and the tick step starts from zero.
                decimal.TryParse((iold / 10000000000.0).ToString(), out decold);
                iold = (Int64)(Util.GetPriceByTick(Symbol, decold, nTick) * 10000000000);

                // ConvertToDisplay formats the stepped integer price the way this symbol displays
                // prices.
                tbk_limitprice.Text = Util.ConvertToDisplay(Symbol, iold);
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        /// <summary>
        /// Called when the visible area changes size. It grows or shrinks the row collection to fit
        /// the grid's new height and keeps the existing rows rather than rebuilding them.
        /// </summary>
        private void ChangeSize()
        {
            try
            {
                // The row count comes from the grid height less 10, divided by the row height. An
                // extra row is added when the height is not an exact multiple. For example, with
                // row height 20, a height of 210 gives Round(10) - 1 + 2 = 11 rows. A height of
                // 200 gives Round(9.5) = 10 under banker's rounding, so 10 - 1 + 1 = 10 rows.
                if ((myDataGrid.ActualHeight % m_rowHeight) == 0)
                {
                    nGridDataCount = (int)(Math.Round((myDataGrid.ActualHeight - 10) / m_rowHeight) - 1) + 1;
                }
                else
                {
                    nGridDataCount = (int)(Math.Round((myDataGrid.ActualHeight - 10) / m_rowHeight) - 1) + 2;
                }
                
                // When the count is unchanged, nothing is done, so repeated resize clicks do not
                // disturb the rows or trigger a redraw.
                if (nGridDataCount_old == nGridDataCount)
                {
                    return;
                }
                nGridDataCount_old = nGridDataCount;
                if (QuoteDataGridItemsSource != null)
                {
                    // An empty collection is filled from scratch with rows set to the default
                    // cursors, colour codes, font size, highlight digit and symbol.
                    if (QuoteDataGridItemsSource.Count == 0)
                    {
                        QuoteDataViewModel data = null;
                        for (int i = 0; i < nGridDataCount; i++)
                        {
                            data = new QuoteDataViewModel();
                            data.Cursor_TypeR = Cursors.Hand;
                            data.Cursor_TypeG = Cursors.Hand;
                            data.Color_Bid = 3;
                            data.Color_Ask = 1;
                            data.Color_TBid = 19;
                            data.Color_TAsk = 18;
                            data.Font_Size = m_fontSize;
                            data.Highlightdigit = highlightdigit;
                            data.Symbol = Symbol;
                            QuoteDataGridItemsSource.Add(data);
                        }
                    }
                    else if (nGridDataCount > QuoteDataGridItemsSource.Count)
                    {
                        int OldCount = QuoteDataGridItemsSource.Count;
                        for (int i = 0; i < (nGridDataCount - OldCount); i++)
                        {
                            QuoteDataViewModel data = new QuoteDataViewModel();

                            data.Cursor_TypeR = Cursors.Hand;
                            data.Cursor_TypeG = Cursors.Hand;
                            data.Color_Bid = 3;
                            data.Color_Ask = 1;
                            data.Color_TBid = 19;
                            data.Color_TAsk = 18;
                            data.Highlightdigit = highlightdigit;
                            data.Symbol = Symbol;
                            QuoteDataGridItemsSource.Insert(0, data);
                        }
                    }
                    else if (nGridDataCount < QuoteDataGridItemsSource.Count)
                    {
                        int OldCount = QuoteDataGridItemsSource.Count;
                        for (int i = 0; i < (OldCount - nGridDataCount); i++)
                        {
                            QuoteDataGridItemsSource.RemoveAt(0);
                        }
                    }

                    // Resets the colour codes and font size after a resize so that rows from an
                    // earlier layout look the same as new ones.
                    for (int i = 0; i < QuoteDataGridItemsSource.Count - 1; i++)
                    {
                        QuoteDataGridItemsSource[i].Color_Bid = 3;
                        QuoteDataGridItemsSource[i].Color_Ask = 1;
                        QuoteDataGridItemsSource[i].Color_Price = 16;
                        QuoteDataGridItemsSource[i].Color_Down = 0;
                        QuoteDataGridItemsSource[i].Font_Size = m_fontSize;
                    }

                    // Int64.MinValue marks that no centre price has been set yet. Without a centre
                    // price or symbol the rows stay blank until quotes arrive.
                    if (nCenterPrice != Int64.MinValue && Symbol != "")
                    {
                        UpdateListPriceUnit(nCenterPrice, Symbol);
                        UpdateListQty();
                        UpdateBidAskList(Symbol, AskPriceVolume, BidPriceVolume);
                        UpdateListColor(false);
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #region Initialize
        /// <summary>
        /// Creates a fresh, cleared account view model and binds the margin panel to it, so the
        /// panel shows empty values until account data is filled in.
        /// </summary>
        private void InitializeAccountDataViewModel()//更新帳務資料
        {
            try
            {
                SelectedAccount = new AccountDataViewModel();
                SelectedAccount.AccountDataClear();
                this.PART_MarginGrid.DataContext = SelectedAccount;
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// Binds both the quote summary panel and the buy/sell button area to one empty
        /// QuoteSummaryDataViewModel, so the two share the same quote values.
        /// </summary>
        private void InitializeQuoteSummaryDataViewModel()//商品即時報價
        {
            try
            {
                this.QuoteSummary = new QuoteSummaryDataViewModel("");
                QuoteSummary.ClearData();
                this.PART_QuoteGrid.DataContext = QuoteSummary;
                grid_buy_sell_button.DataContext = QuoteSummary;//報價區----登錄點

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// A failure here is only logged, so OrderSetting can be left unset.
        /// </summary>
        private void InitializeOrderSettingViewModel()
        {
            try
            {
                this.OrderSetting = new OrderSettingViewModel();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        /// <summary>
        /// Loads the default order quantity and quantity step for the symbol's asset type from the
        /// trade preference INI files, then pushes them into the quantity setter.
        /// </summary>
        private void GetTradePreferenceSetting(string symbol)
        {
            try
            {
                string AssetType = "";
                // The asset type key comes from the symbol prefix. Symbols starting with "TC.S."
                // are split further by GetBondsType: an empty result maps to STOCK and "0" maps to
                // BOND. A result of "1" maps to one of two exchange codes when the symbol contains
                // either of them. Any other case leaves AssetType empty, and that empty key then
                // decides which section is looked up.
                if (symbol.StartsWith("TC.F"))
                {
                    AssetType = "FUTURE";
                }
                else if (symbol.StartsWith("TC.O"))
                {
                    AssetType = "OPTION";
                }
                else if (symbol.StartsWith("TC.S."))
                {
                    var symbolBonds = Util.GetBondsType(symbol);
                    if (symbolBonds == "")
                    {
                        AssetType = "STOCK";
                    }
                    else if (symbolBonds == "0") //債券
                    {
                        AssetType = "BOND";
                    }
                    else if (symbolBonds == "1") //現股
                    {
                        if (symbol.Contains("TC.S.SSE.204"))//滬股通
                        {
                            AssetType = "TC.S.SSE.204";
                        }
                        else if (symbol.Contains("TC.S.SZSE.131")) //深股通
                        {
                            AssetType = "TC.S.SZSE.131";
                        }
                    }
                }
               
                // In the default file, the keys of every section are read from the AssetType
                // section. Each entry in data therefore holds the asset type's values, keyed by
                // that section's key names.
                var path = I4Framework.Prop.AppManagerPath + "TradePreference_default.ini";

                Dictionary<string, string> temp = new Dictionary<string, string>();
                Dictionary<string, Dictionary<string, string>> data = new Dictionary<string, Dictionary<string, string>>();

                if (File.Exists(path))
                {
                    string[] Sections = ReadSections(path);
                    
                    if (Sections != null)
                    {
                        foreach (string pSection in Sections.ToList())
                        {
                            var keys = ReadKeys(pSection, path);
                            if (keys != null)
                            {
                                temp = new Dictionary<string, string>();
                                foreach (string key in keys.ToList())
                                {
                                    temp[key] = ReadValue(AssetType, key, path, "");
                                }
                                data[pSection] = temp;
                            }
                        }
                    }
                }

                 // The user file is read second and stores each section's own values. A section
                 // present in both files is replaced as a whole, not merged key by key, so keys
                 // missing from the user section are lost.
                 path = I4Framework.Prop.AppManagerPath + "TradePreference.ini";
                if (File.Exists(path))
                {
                    string[] Sections = ReadSections(path);
                    if (Sections != null)
                    {
                        foreach (string pSection in Sections.ToList())
                        {
                            var keys = ReadKeys(pSection, path);
                            if (keys != null)
                            {
                                temp = new Dictionary<string, string>();
                                foreach (string key in keys.ToList())
                                {
                                    temp[key] = ReadValue(pSection, key, path, "");
                                }
                                data[pSection] = temp;
                            }
                        }
                    }
                }

                string PRICE = "";
                string ORDER_QTY = "";
                string CHANGE_QTY = "";
                
                temp = new Dictionary<string, string>();
                // Only the section named after the asset type is used. If it is missing, all three
                // settings stay empty and the defaults below apply.
                if (data.ContainsKey(AssetType))
                {
                    temp = data[AssetType];
                    if (temp.ContainsKey("PRICE"))
                    {
                        PRICE = temp["PRICE"];
                    }
                    if (temp.ContainsKey("ORDER_QTY"))
                    {
                        ORDER_QTY = temp["ORDER_QTY"];
                    }
                    if (temp.ContainsKey("CHANGE_QTY"))
                    {
                        CHANGE_QTY = temp["CHANGE_QTY"];
                    }                    
                }
                commonLogs.Debug(this, "[GetTradePreferenceSetting] CHANGE_QTY = " + CHANGE_QTY);
                commonLogs.Debug(this, "[GetTradePreferenceSetting] ORDER_QTY = " + ORDER_QTY);
                // PRICE is only logged; nothing else here uses it.
                commonLogs.Debug(this, "[GetTradePreferenceSetting] PRICE = " + PRICE);

                // A non-numeric ORDER_QTY leaves the current quantity unchanged. An empty
                // ORDER_QTY resets it to 1.
                if (ORDER_QTY != "")
                {
                    int i_ORDER_QTY = 0;
                    if (int.TryParse(ORDER_QTY, out i_ORDER_QTY))
                    {
                        viewModel.NumberSetterControlViewModel.CurrentNumber = i_ORDER_QTY;
                    }
                }
                else
                {
                    viewModel.NumberSetterControlViewModel.CurrentNumber = 1;
                }

                if (CHANGE_QTY != "")
                {
                    // Convert.ToInt32 throws on non-numeric text. The exception lands in the catch
                    // below, so UpdateGroupAccountOrderQty is skipped for that call.
                    IncrementQty = Convert.ToInt32(CHANGE_QTY);
                }
                else
                {
                    IncrementQty = Convert.ToInt32(1);
                }

                // Runs last so that the group account quantities are worked out from the quantity
                // and step just set.
                UpdateGroupAccountOrderQty();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        // 當Symbol改變時將畫面的Bid Offer Last都清除
        private void ResetData()
        {
            // isResetData makes this run only once while the flag is set. This method sets the
            // flag and does not clear it, so later calls return at once.
            if (isResetData == true)
            {
                return;
            }
            isResetData = true;
            try
            {
                ClearDataGrid();
                this.SetFirstPrice = false;
                if (this.symbolInfo != null)
                {
                    // Options get different Bid/Offer captions from the other symbol types. The
                    // captions are set later on the Dispatcher, after the current work is done.
                    if (this.symbolInfo.SymbolType == SymbolType.Options)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            this.viewModel.BidShow = I4Framework.Func.GetResource("FastOrderBox.k005").ToString();
                        this.viewModel.OfferShow = I4Framework.Func.GetResource("FastOrderBox.k006").ToString();
                        }));
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            this.viewModel.BidShow = I4Framework.Func.GetResource("FastOrderBox.k007").ToString();
                        this.viewModel.OfferShow = I4Framework.Func.GetResource("FastOrderBox.k008").ToString();
                        }));
                    }
                }

                // Same row-count formula as in ChangeSize.
                if ((myDataGrid.ActualHeight % m_rowHeight)==0)
                {                    
                    nGridDataCount = (int)(Math.Round((myDataGrid.ActualHeight - 10) / m_rowHeight) - 1) + 1;
                }
                else
                {
                    nGridDataCount = (int)(Math.Round((myDataGrid.ActualHeight - 10) / m_rowHeight) - 1) + 2;
                }
                // A brand-new collection replaces the old one, so every row starts blank: empty
                // Price, PriceLong 0 and ini() applied.
                QuoteDataGridItemsSource = new ObservableCollection<QuoteDataViewModel>();
                for (int i = 0; i < nGridDataCount; i++)
                {
                    QuoteDataViewModel data = new QuoteDataViewModel();
                    data.Color_Bid = 3;
                    data.Color_Ask = 1;
                    data.Color_TBid = 19;
                    data.Font_Size = m_fontSize;
                    data.Color_TAsk = 18;
                    data.Highlightdigit = highlightdigit;
                    data.Symbol = Symbol;
                    data.Price = "";
                    data.PriceLong = 0;
                    data.ini();
                    QuoteDataGridItemsSource.Add(data);
                }

                // Binding the new rows and redrawing are deferred to ContextIdle, which runs after
                // layout. The execution report query is queued next at the same priority, so it
                // runs after the ladder is rebound.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate{
                    myDataGrid.ItemsSource = QuoteDataGridItemsSource;
                    if (nCenterPrice != Int64.MinValue && Symbol != "")
                    {
                        UpdateListPriceUnit(nCenterPrice, Symbol);
                        UpdateListQty();
                        UpdateBidAskList(Symbol, AskPriceVolume, BidPriceVolume);
                        UpdateListColor(false);
                    }
                }));

                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate{
                    QueryExecutionReport();
                }));
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Clicking a bid cell places a limit buy at the price stored in the cell's Tag.
        /// </summary>
        private void Grid_MouseLeftButtonDown_Bid(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                // An empty or two-space Tag marks a row with no price, so no order is sent. A null
                // Tag throws on ToString, which the catch only logs.
                if (grid == null || grid.Tag.ToString() == "" || grid.Tag.ToString() == "  ")
                {
                    return;
                }

                string strPrice = grid.Tag.ToString();

                commonLogs.Debug(this, "[Grid_MouseLeftButtonDown_Bid] strPrice = " + strPrice.ToString());
                NewOrder((int)PriceType.LimitPrice, (int)CommonData.Side.Buy, strPrice); //預設用限價單
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Clicking an ask cell places a limit sell at the price stored in the cell's Tag. The same
        /// empty-Tag checks apply as for bid cells.
        /// </summary>
        private void Grid_MouseLeftButtonDown_Ask(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                if (grid == null || grid.Tag.ToString() == "" || grid.Tag.ToString() == "  ")
                {
                    return;
                }

                string strPrice = grid.Tag.ToString();

                commonLogs.Debug(this, "[Grid_MouseLeftButtonDown_Ask] strPrice = " + strPrice.ToString());
                NewOrder((int)PriceType.LimitPrice, (int)CommonData.Side.Sell, strPrice); //預設用限價單

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Clicking a price cell copies its price into the limit price box. On a double-click the
        /// ladder also recentres on the last trade price first; both clicks still copy the price.
        /// </summary>
        private void Grid_MouseLeftButtonDown_Price(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                if (grid == null)
                {
                    return;
                }

                if (e.ClickCount == 2)
                {
                    ToLastPrice();
                }

                if (grid.Tag != null)
                {
                    tbk_limitprice.Text = grid.Tag.ToString();
                }
                
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Recentres the ladder on midPrice and runs the full redraw chain. Returns true only if
        /// the centre actually moved, and false if it was already there or an exception was logged.
        /// </summary>
        public bool ToMidPrice()
        {
            try
            {
                if (nCenterPrice != midPrice)
                {
                    nCenterPrice = midPrice;
                    UpdateListPriceUnit(midPrice, Symbol);
                    UpdateListQty();
                    UpdateBidAskList(Symbol, AskPriceVolume, BidPriceVolume);
                    UpdateListColor(false);
                    UpdateBidAskGrid();
                    return true;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return false;
        }
        /// <summary>
        /// Same as ToMidPrice but centres on tradingPrice and returns nothing. If the centre is
        /// already at the last price, nothing is redrawn.
        /// </summary>
        public void ToLastPrice()
        {
            try
            {
                if (nCenterPrice != tradingPrice)
                {
                    nCenterPrice = tradingPrice;
                    UpdateListPriceUnit(nCenterPrice, Symbol);
                    UpdateListQty();
                    UpdateBidAskList(Symbol, AskPriceVolume, BidPriceVolume);
                    UpdateListColor(false);
                    UpdateBidAskGrid();
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void grid_report_sell_SL_MouseMove(object sender, MouseEventArgs e)
        {

        }
        private void grid_report_sell_S_MouseMove(object sender, MouseEventArgs e)
        {

        }
        /// <summary>
        /// On hover, records the report cell's price in strRpWinPrice and a side code in nRpSide.
        /// One foreground colour string gives 1, the other gives 2, and any other colour gives 0.
        /// </summary>
        private void grid_report_sell_L_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                if (grid.Tag == null)
                {
                    return;
                }
                strRpWinPrice = grid.Tag.ToString();
                // Assumes the cell's first child is a Viewbox that wraps a TextBlock. Any other
                // layout throws, and the exception is only logged.
                TextBlock tb = (((grid.Children[0] as Viewbox).Child) as TextBlock);
                if (tb.Foreground.ToString() == "#FFD0492D")
                {
                    nRpSide = 1;
                }
                else if (tb.Foreground.ToString() == "#FF68AC4E")
                {
                    nRpSide = 2;
                }
                else
                {
                    nRpSide = 0;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// ChangeSize is queued at ContextIdle, below layout priority, so ActualHeight already
        /// reflects the change when it runs.
        /// </summary>
        private void HidTop_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate{
                ChangeSize();
            }));
        }
        private void ShowTop_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                ChangeSize();
            }));
        }
        /// <summary>
        /// The cancel area is collapsed first. The deferred ChangeSize then sees the taller grid
        /// and adds rows.
        /// </summary>
        private void HidBottom_Click(object sender, RoutedEventArgs e)
        {
            CancelGrid.Visibility = Visibility.Collapsed;
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate{ ChangeSize(); }));
        }
        /// <summary>
        /// The cancel area is made visible first. The deferred ChangeSize then sees the shorter
        /// grid and removes rows.
        /// </summary>
        private void ShowBottom_Click(object sender, RoutedEventArgs e)
        {
            CancelGrid.Visibility = Visibility.Visible;
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                ChangeSize();
            }));
        }

        private void grid_report_buy_SL_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }
        private void grid_report_buy_S_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }
        private void grid_report_buy_L_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }
        private void grid_report_sell_SL_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }
        private void grid_report_sell_S_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }
        private void grid_report_sell_L_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void grid_report_buy_SL_MouseMove(object sender, MouseEventArgs e)
        {

        }
        private void grid_report_buy_S_MouseMove(object sender, MouseEventArgs e)
        {

        }
        /// <summary>
        /// Buy-side counterpart of grid_report_sell_L_MouseMove, with the same Tag and foreground
        /// checks.
        /// </summary>
        private void grid_report_buy_L_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                if (grid.Tag == null)
                {
                    return;
                }
                strRpWinPrice = grid.Tag.ToString();
                TextBlock tb = (((grid.Children[0] as Viewbox).Child) as TextBlock);
                if (tb.Foreground.ToString() == "#FFD0492D")
                {
                    nRpSide = 1;
                }
                else if (tb.Foreground.ToString() == "#FF68AC4E")
                {
                    nRpSide = 2;
                }
                else
                {
                    nRpSide = 0;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Undoes the hover emphasis from myDataGrid_MouseMove by putting rows back to normal
        /// weight and the base font size.
        /// </summary>
        private void myDataGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                for (int i = 0; i < QuoteDataGridItemsSource.Count() - 1; i++)
                {
                    QuoteDataGridItemsSource[i].Font_Weight = FontWeights.Normal;
                    QuoteDataGridItemsSource[i].Font_Size = m_fontSize;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Emphasises the row under the pointer by making every row with the same Price bold and
        /// larger. The other priced rows go back to normal.
        /// </summary>
        private void myDataGrid_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // The pointer must be over both a cell and a row; gaps between cells are ignored.
                if (TreeHelper.TryFindFromPoint<DataGridCell>(sender as UIElement, e.GetPosition(myDataGrid)) == null)
                {
                    return;
                }
                DataGridRow row = TreeHelper.TryFindFromPoint<DataGridRow>(sender as UIElement, e.GetPosition(myDataGrid));
                if (row == null)
                {
                    return;
                }

                QuoteDataViewModel pQuote = row.DataContext as QuoteDataViewModel;

                // Assumes the row's DataContext is a QuoteDataViewModel. A row without a price has
                // nothing to match.
                if (pQuote.Price == null)
                {
                    return;
                }
                for (int i = 0; i < QuoteDataGridItemsSource.Count() - 1; i++)
                {
                    // Blank rows keep their current style, so padding rows never get emphasis.
                    if (QuoteDataGridItemsSource[i].Price == "")
                    {
                        
                    }
                    else
                    {
                        //字體加大
                        if (QuoteDataGridItemsSource[i].Price == pQuote.Price)
                        {
                            QuoteDataGridItemsSource[i].Font_Weight = FontWeights.Bold;
                            // The hover font size is the base size plus an extra amount. That
                            // amount comes from the FastOrderBox_DataGridMouseMoveFontSize
                            // setting, parsed by FontSizeConverter.
                            QuoteDataGridItemsSource[i].Font_Size = m_fontSize + (double)new FontSizeConverter().ConvertFrom(FastOrderBox_DataGridMouseMoveFontSize);
                        }
                        else
                        {
                            QuoteDataGridItemsSource[i].Font_Weight = FontWeights.Normal;
                            QuoteDataGridItemsSource[i].Font_Size = m_fontSize;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resets the hand cursors on the rows, for example after rows have been added or rebuilt.
        /// </summary>
        public void ChangeCursor()
        {
            try
            {
                for (int i = 0; i < QuoteDataGridItemsSource.Count() - 1; i++)
                {
                    QuoteDataGridItemsSource[i].Cursor_TypeR = Cursors.Hand;
                    QuoteDataGridItemsSource[i].Cursor_TypeG = Cursors.Hand;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends a limit buy with the word "BID" in place of a numeric price, so NewOrder has to
        /// work out the actual price from that word.
        /// </summary>
        private void btn_Bid_Click(object sender, RoutedEventArgs e)
        {
            NewOrder((int)PriceType.LimitPrice, (int)CommonData.Side.Buy, "BID"); //預設用限價單
        }
        /// <summary>
        /// Sends a limit sell with the word "ASK" in place of a numeric price.
        /// </summary>
        private void btn_Offer_Click(object sender, RoutedEventArgs e)
        {
            NewOrder((int)PriceType.LimitPrice, (int)CommonData.Side.Sell, "ASK"); //預設用限價單
        }

        /// <summary>
        /// Sends a buy with price type 1 and price "0", unlike the limit orders above.
        /// </summary>
        private void btn_BuyOne_Click(object sender, RoutedEventArgs e)
        {
            NewOrder(1, (int)CommonData.Side.Buy, "0");
        }

        /// <summary>
        /// Sell counterpart of btn_BuyOne_Click, with the same price type and price.
        /// </summary>
        private void btn_SellOne_Click(object sender, RoutedEventArgs e)
        {
            NewOrder(1, (int)CommonData.Side.Sell, "0");
        }

    }
}
