/*
 * Connects a flash order box view to quote, trade, symbol-info and platform-message events, and
 * reacts to them by cancelling orders, refreshing the account, updating option Greeks and
 * switching symbols. SubscriptionEvent wires every handler in one pass. Platform messages are
 * routed through OnEventPlatformMessage, which can lead to ApplySymbol. ApplySymbol is the central
 * step: it unsubscribes the old symbol, resets the data, reapplies the account, then subscribes
 * the new symbol and reloads reports, positions and margin. Shared fields such as
 * m_tradingAccount, symbolInfo and the price and quantity fields are read and reset across these
 * handlers.
 */
using FlashOrderBox.DataModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// FlashOrderBoxView.xaml 的互動邏輯
    /// </summary>
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        /// <summary>
        /// Cancels working orders on one side, or on both sides when side is 0, for example side 0
        /// cancels every report and side 1 cancels only reports whose Side is 1. The try block
        /// wraps the whole loop, so one failing CancelOrder call logs the error and skips the
        /// cancels still left in the list.
        /// </summary>
        private void CancelOrder(int side)
        {
            try
            {
                commonLogs.Debug(this, $"[CancelOrder] side={side}");
                // A side of 0 sends no Side filter and sends a cancel for each execution report
                // the helper holds.
                if (side == 0) // Cancel All
                {
                    foreach (ExecutionReport item in reportHelper.AllExecutionReport)
                    {
                        TradeAPI.CancelOrder(item.ReportID);
                    }

                }
                else
                {
                    // Any side other than 0 is matched exactly against ExecutionReport.Side, so a
                    // value that no report carries cancels nothing.
                    foreach (ExecutionReport item in reportHelper.AllExecutionReport)
                    {
                        if (item.Side == side)
                        {
                            TradeAPI.CancelOrder(item.ReportID);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Refreshes the selected account object when the trade API reports an account change, but
        /// only for group accounts. Single accounts and a null selection are left as they are.
        /// </summary>
        void OnAccountUpdate()
        {
            if (m_tradingAccount != null && m_tradingAccount.AccountGroupType == AccountGroupType.Group)
            {
                // The account list is fetched fresh, so the object passed on below is the updated
                // instance and not the stale m_tradingAccount.
                List<TradingAccount> accounts = TradeAPI.GetTradingAccount().ToList();
                foreach (TradingAccount account in accounts)
                {
                    // Broker and account IDs together identify the account. The first match is
                    // accepted and the search stops.
                    if (account.BrokerId == m_tradingAccount.BrokerId && account.AccountId == m_tradingAccount.AccountId)
                    {
                        this.AcceptTradingAccount(account);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Attaches all data-feed, trade, order-service and control handlers in one place. Each +=
        /// adds another handler, so calling this more than once would make every handler run once
        /// per call. Any exception is logged and stops the wiring of the handlers after it.
        /// </summary>
        void SubscriptionEvent()
        {
            try
            {
                QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                QuoteAPI.OnGreeksData += QuoteAPI_OnGreeksData;
                this.SymbolInfoService.SymbolInfoUpdate += this.SymbolInfoService_SymbolInfoUpdate;
                TradeAPI.OnQueryExecutionReport += TradeAPI_OnQueryExecutionReport;
                TradeAPI.OnReportReset += TradeAPI_OnReportReset;
                TradeAPI.OnExecutionReport += TradeAPI_OnExecutionReport;
                TradeAPI.OnPosition += TradeAPI_OnPosition;
                TradeAPI.OnPositionRemove += TradeAPI_OnPositionRemove;
                TradeAPI.OnGrpAcctPosition += TradeAPI_OnGrpAcctPosition;
                TradeAPI.OnGrpAcctPositionRemove += TradeAPI_OnGrpAcctPositionRemove;
                TradeAPI.OnBalanceMargin += TradeAPI_OnBalanceMargin;
                // Position updates also come from the module-level order service, and they feed
                // the Greeks tracking handlers below rather than the TradeAPI position handlers.
                FlashOrderBoxModule.OrderService.OnPosition += OnPositionTrack;
                FlashOrderBoxModule.OrderService.OnGrpAcctPosition += OnGrpAcctPositionTrack;
                TradeAPI.OnAccountUpdate += this.OnAccountUpdate;

                // All six quantity preset buttons share the same left- and right-click handlers.
                btn_1.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_1.PreviewMouseRightButtonDown += btnQty_PreviewMouseRightButtonDown;
                btn_5.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_5.PreviewMouseRightButtonDown += btnQty_PreviewMouseRightButtonDown;
                btn_10.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_10.PreviewMouseRightButtonDown += btnQty_PreviewMouseRightButtonDown;
                btn_20.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_20.PreviewMouseRightButtonDown += btnQty_PreviewMouseRightButtonDown;
                btn_50.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_50.PreviewMouseRightButtonDown += btnQty_PreviewMouseRightButtonDown;
                btn_100.PreviewMouseLeftButtonDown += btnQty_PreviewMouseLeftButtonDown;
                btn_100.PreviewMouseRightButtonDown += btnQty_PreviewMouseRightButtonDown;

                // Clearing the context menu stops the default text box menu from appearing on
                // right click, so the preview right-button handler attached below handles that
                // click.
                textBox_qty.ContextMenu = null;
                textBox_qty.GotKeyboardFocus += textBox_qty_GotKeyboardFocus;
                textBox_qty.PreviewMouseLeftButtonDown += textBox_qty_PreviewMouseLeftButtonDown;
                textBox_qty.PreviewMouseRightButtonDown += textBox_qty_PreviewMouseRightButtonDown;
                textBox_qty.TextChanged += textBox_qty_TextChanged;
                // The six editable quantity boxes share key, focus-lost and keyboard-focus-lost
                // handlers.
                textBox_qty1.KeyDown += textBox_qty_KeyDown;
                textBox_qty2.KeyDown += textBox_qty_KeyDown;
                textBox_qty3.KeyDown += textBox_qty_KeyDown;
                textBox_qty4.KeyDown += textBox_qty_KeyDown;
                textBox_qty5.KeyDown += textBox_qty_KeyDown;
                textBox_qty6.KeyDown += textBox_qty_KeyDown;
                textBox_qty1.LostFocus += textBox_qty_LostFocus;
                textBox_qty2.LostFocus += textBox_qty_LostFocus;
                textBox_qty3.LostFocus += textBox_qty_LostFocus;
                textBox_qty4.LostFocus += textBox_qty_LostFocus;
                textBox_qty5.LostFocus += textBox_qty_LostFocus;
                textBox_qty6.LostFocus += textBox_qty_LostFocus;
                textBox_qty1.LostKeyboardFocus += textBox_qty_LostKeyboardFocus;
                textBox_qty2.LostKeyboardFocus += textBox_qty_LostKeyboardFocus;
                textBox_qty3.LostKeyboardFocus += textBox_qty_LostKeyboardFocus;
                textBox_qty4.LostKeyboardFocus += textBox_qty_LostKeyboardFocus;
                textBox_qty5.LostKeyboardFocus += textBox_qty_LostKeyboardFocus;
                textBox_qty6.LostKeyboardFocus += textBox_qty_LostKeyboardFocus;


                btn_BuyOne.Click += btn_BuyOne_Click;
                btn_Bid.Click += btn_Bid_Click;
                btn_SellOne.Click += btn_SellOne_Click;
                btn_Offer.Click += btn_Offer_Click;

                btn_CancelALL.Click += CancelAll_Click;
                btn_CancelBuy.Click += btnCancelBuy_Click;
                btn_CancelSell.Click += btnCancelSell_Click;

                myDataGrid.PreviewMouseWheel += myDataGrid_PreviewMouseWheel;
                buttonSpinner_price.Spin += buttonSpinner_price_Spin;
            }
            catch (Exception e)
            {
               commonLogs.Error(this, e.Message + System.Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Copies position-level Delta, Gamma, Theta and Vega strings into SelectedAccount for
        /// group-account positions. Only a position for the current symbol and the selected broker
        /// and account is used. Any other position, or a state with no account or symbol, is
        /// ignored.
        /// </summary>
        void OnGrpAcctPositionTrack(Position pos, string arg2, bool isLast)
        {
            if (m_tradingAccount == null)
                return;

            if(string.IsNullOrEmpty(Symbol))
                return;

            if (pos.Symbol != Symbol || pos.BrokerID != m_tradingAccount.BrokerId || pos.AccountID != m_tradingAccount.AccountId)
            {
                return;
            }

            SelectedAccount.Delta = pos.DDeltaString;
            SelectedAccount.Gamma = pos.DGammaString;
            SelectedAccount.Theta = pos.DThetaString;
            SelectedAccount.Vega = pos.DVegaString;
        }

        /// <summary>
        /// Applies the same filter and Greeks copy as the group-account handler above, but for
        /// positions of single accounts sent through the order service OnPosition event.
        /// </summary>
        void OnPositionTrack(Position pos, string arg2, bool isLast)
        {
            if (m_tradingAccount == null)
                return;

            if (string.IsNullOrEmpty(Symbol))
                return;

            // A position for a different symbol, broker or account returns early, so updates for
            // other accounts never overwrite the Greeks shown here.
            if (pos.Symbol != Symbol || pos.BrokerID != m_tradingAccount.BrokerId || pos.AccountID != m_tradingAccount.AccountId)
            {
                return;
            }

            SelectedAccount.Delta = pos.DDeltaString;
            SelectedAccount.Gamma = pos.DGammaString;
            SelectedAccount.Theta = pos.DThetaString;
            SelectedAccount.Vega = pos.DVegaString;
        }




        /// <summary>
        /// Resolves the symbol saved in the layout once the symbol info service can supply it. The
        /// guard on a null symbolInfo makes this run its work once: after a successful lookup,
        /// later updates find symbolInfo set and do nothing.
        /// </summary>
        void OnSymbolClassificationsUpdate()
        {
            if (this.symbolInfo == null && !string.IsNullOrEmpty(this.layoutSave.Symbol))
            {
                // The lookup result is stored even if it is null, so a failed lookup leaves
                // symbolInfo null and the next service update tries again.
                var symbol = this.SymbolInfoService.GetSymbolInfo(this.layoutSave.Symbol);

                this.symbolInfo = symbol;

                if (this.symbolInfo != null)
                {
                    // When the symbol is found, it is applied, then reports are queried, then the
                    // group-account enable state is updated, in that order.
                    this.ApplySymbol(this.symbolInfo);
                    this.QueryExecutionReport();
                    UpdateGroupAccountEnableStatus();
                }
            }
        }

        private void SymbolInfoService_SymbolInfoUpdate()
        {
            OnSymbolClassificationsUpdate();
        }

        /// <summary>
        /// Handles platform messages, after the base class, only when the message Guid matches this
        /// view channel. Messages for other channels fall through untouched.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            base.OnEventPlatformMessage(obj);

            if (obj is EventPlatformArgs eventPlatformArgs && eventPlatformArgs.Guid == this.channel)
            {
                switch (eventPlatformArgs.EventPlatformChannel)
                {
                    // AddNewTab carries one SymbolInfoBase or a list of them. AddType 0 works with
                    // tabs and AddType 1 works with MDI child windows.
                    case EventPlatformChannelEnum.AddNewTab:
                        if (eventPlatformArgs is AddNewTabEventPlatformArgs args)
                        {
                            var addType = args.AddType;
                            var IsAddNewTab = args.IsAddNewTab;
                            if (addType == 0)
                            {
                                // With IsAddNewTab set, every symbol opens a new tab. For a list,
                                // the third AddTab argument is true only for the first symbol.
                                if (IsAddNewTab)
                                {
                                    if (eventPlatformArgs.Args is SymbolInfoBase symbolInfoBase)
                                    {
                                        this.mdiWindow.AddTab(symbolInfoBase, symbolInfoBase.Name, true);
                                    }
                                    else if (eventPlatformArgs.Args is List<SymbolInfoBase> symbolInfoBases)
                                    {
                                        for (int i = 0; i < symbolInfoBases.Count; i++)
                                        {
                                            this.mdiWindow.AddTab(symbolInfoBases[i], symbolInfoBases[i].Name, i == 0);
                                        }
                                    }
                                }
                                else
                                {
                                    // Without IsAddNewTab, this view itself takes the symbol. It
                                    // then publishes the current account so the new symbol is
                                    // paired with it.
                                    if (eventPlatformArgs.Args is SymbolInfoBase symbolInfoBase)
                                    {
                                        this.ApplySymbol(symbolInfoBase);
                                        // Tag is set in a queued dispatcher call and reads the
                                        // symbolInfo field when the call runs, so it shows the
                                        // name ApplySymbol left there, not the argument.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                        {
                                            this.Tag = this.symbolInfo.Name;
                                        }));
                                        this.ApplyAccount(m_tradingAccount);
                                    }
                                    else if (eventPlatformArgs.Args is List<SymbolInfoBase> symbolInfoBases)
                                    {
                                        // For a list, the first symbol replaces this view and each
                                        // later symbol opens its own tab. i == 0 is always false
                                        // in the else branch, so none of those tabs is passed
                                        // true.
                                        for (int i = 0; i < symbolInfoBases.Count; i++)
                                        {
                                            var symbol = symbolInfoBases[i];
                                            if (i == 0)
                                            {
                                                this.ApplySymbol(symbol);
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                                {
                                                    this.Tag = symbolInfo.Name;
                                                }));
                                                this.ApplyAccount(m_tradingAccount);
                                            }
                                            else
                                            {
                                                this.mdiWindow.AddTab(symbolInfoBases[i], symbolInfoBases[i].Name, i == 0);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (addType == 1)
                            {
                                // AddType 1 fills this view only while it has no symbol yet.
                                // Otherwise the symbol opens in a new MDI child window.
                                if (eventPlatformArgs.Args is SymbolInfoBase symbolInfoBase)
                                {
                                    if (this.symbolInfo == null)
                                    {
                                        this.ApplySymbol(symbolInfoBase);
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                        {
                                            this.Tag = symbolInfo.Name;
                                        }));
                                        this.ApplyAccount(m_tradingAccount);
                                    }
                                    else
                                    {
                                        this.mdiWindow.AddMdiChild(symbolInfoBase, symbolInfoBase.Name);
                                    }
                                }
                                else if (eventPlatformArgs.Args is List<SymbolInfoBase> symbolInfoBases)
                                {
                                    for (int i = 0; i < symbolInfoBases.Count; i++)
                                    {
                                        // For a list, only the first symbol can take over an empty
                                        // view. Every other symbol, including the first when this
                                        // view already has one, becomes an MDI child.
                                        if (i == 0 && this.symbolInfo == null)
                                        {
                                            this.ApplySymbol(symbolInfoBases[0]);
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                            {
                                                this.Tag = symbolInfo.Name;
                                            }));
                                            this.ApplyAccount(m_tradingAccount);
                                        }
                                        else
                                        {
                                            this.mdiWindow.AddMdiChild(symbolInfoBases[i], symbolInfoBases[i].Name);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    // Clears the shown account data on the UI thread first. Invoke waits, so the
                    // clear is done before the new account is applied.
                    case EventPlatformChannelEnum.TradingAccountSelected:
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                SelectedAccount.AccountDataClear();
                            }));
                            // A stored broker and account pair takes priority over the message
                            // argument. After the lookup the pair is blanked, so it is used only
                            // for this one selection, whether or not a match was found.
                            if (!string.IsNullOrEmpty(m_broker) && !string.IsNullOrEmpty(m_account))
                            {
                                var accounts = TradeAPI.GetTradingAccount();
                                foreach (var account in accounts)
                                {
                                    if (account.BrokerId == m_broker && account.AccountId == m_account)
                                    {
                                        this.ApplyTradingAccount(account);
                                        this.AcceptTradingAccount(account);
                                        break;
                                    }
                                }
                                m_broker = "";
                                m_account = "";
                            }
                            else
                            {
                                // Without a stored pair, the message argument is used. The as cast
                                // passes null when Args is not a TradingAccount.
                                this.AcceptTradingAccount(eventPlatformArgs.Args as TradingAccount);
                            }
                            break;
                        }
                    case EventPlatformChannelEnum.SetSyncSymbol:
                        {
                            // The sync flag is only applied once the view is loaded.
                            if (eventPlatformArgs is SetSyncSymbolEventPlatformArgs setSyncSymbolEventPlatformArgs && isLoaded)
                            {
                                SyncSymbol = setSyncSymbolEventPlatformArgs.IsSync;
                                if (changeSymbolPlatform != null)
                                {
                                    // The handler is unsubscribed first, so switching sync on
                                    // twice still leaves a single OnChangeSymbol subscription.
                                    this.changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
                                    if (SyncSymbol)
                                        this.changeSymbolPlatform.Subscribe(OnChangeSymbol);
                                }
                            }
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Reloads the order type matrix for the selected account and broker, then the market
        /// time-in-force values.
        /// </summary>
        private void OnOrderTypeMatrixUpdate(object obj)
        {
            try
            {
                GetOrderTypeMatrix(SelectedAccount.Account, SelectedAccount.BrokerID);
                GetMarketTIF();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Receives symbol changes broadcast while symbol sync is on, and applies the incoming
        /// symbol with isResetData cleared beforehand. Arguments that are not SymbolInfoBase are
        /// ignored.
        /// </summary>
        private void OnChangeSymbol(object obj)
        {
            try
            {
                if (obj is EventPlatformArgs eventPlatformArgs)
                {
                    if (eventPlatformArgs.Args is SymbolInfoBase symbolInfoBase)
                    {
                        isResetData = false;
                        ApplySymbol(symbolInfoBase);
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Publishes the given account on the event platform, tagged with this view channel, so
        /// listeners on the same channel can pick up the account. A null account is published as
        /// is.
        /// </summary>
        void ApplyAccount(TradingAccount tradingAccount)
        {
            var args = new AccountApplyEventPlatformArgs(this, this.channel);
            args.TradingAccount = tradingAccount;
            this.eventPlatform.Publish(args);
        }
        /// <summary>
        /// Switches the view to a new symbol. The symbol is always recorded in m_symbolInfoBase.
        /// Before the first load it is only parked in temp_symbolInfoBase and nothing else runs.
        /// </summary>
        protected override void ApplySymbol(SymbolInfoBase symbolInfoBase)
        {
            m_symbolInfoBase = symbolInfoBase;
            if (!isFirstLoaded)
            {
                this.temp_symbolInfoBase = symbolInfoBase;
                return;
            }

            // A virtual settlement wrapper is unwrapped, so the steps below work with the symbol
            // it wraps.
            if (symbolInfoBase is VirtualSettlementSymbolInfo symbolInfo)
            {
                symbolInfoBase = symbolInfo.SymbolInfo;
            }
            // Symbol is read before base.ApplySymbol runs, so the symbol being unsubscribed is the
            // one shown before the switch.
            this.DoUnSubSymbol(Symbol);
            if (isLoaded)
            {
                base.ApplySymbol(symbolInfoBase);
                UpdateGroupAccountEnableStatus();
            }
            // Data is reset and the account is reapplied even when the new symbol is null, which
            // leaves the view cleared and unsubscribed.
            ResetData();
            AcceptTradingAccount(m_tradingAccount);

            // The window title is updated before the null check, so it also changes when the view
            // is cleared.
            ChangeWindowTitle();
            if (symbolInfoBase == null)
                return;

            // Subscribing happens before reports, positions and margin are reloaded, so all of
            // them follow the new symbol.
            this.DoSubSymbol(symbolInfoBase.Symbol);
            ReLoadReport();
            UpdatePosition();
            ReLoadMargin();
        }

        /// <summary>
        /// Blanks the quote ladder and resets the quote tracking state so the next quote starts
        /// from scratch. Any exception is logged instead of thrown.
        /// </summary>
        private void ClearDataGrid()
        {
            try
            {
                // The saved quote data is emptied before the rows are reset.
                saveQuoteData.Clear();
                if (QuoteDataGridItemsSource != null)
                {
                    // The loop stops at Count - 1. Each row it visits gets empty text, zero ratios
                    // and widths, and the normal or none color indexes.
                    for (int i = 0; i < QuoteDataGridItemsSource.Count - 1; i++)
                    {
                        QuoteDataGridItemsSource[i].PriceF = "";
                        QuoteDataGridItemsSource[i].Price = "";
                        QuoteDataGridItemsSource[i].PriceB = "";
                        QuoteDataGridItemsSource[i].PriceLong = long.MinValue;
                        QuoteDataGridItemsSource[i].BidProfileRatio = 0;
                        QuoteDataGridItemsSource[i].AskProfileRatio = 0;
                        QuoteDataGridItemsSource[i].BidCurrentTradesRatio = 0;
                        QuoteDataGridItemsSource[i].AskCurrentTradesRatio = 0;
                        QuoteDataGridItemsSource[i].BidSnapShot = "";
                        QuoteDataGridItemsSource[i].AskSnapShot = "";
                        QuoteDataGridItemsSource[i].PricebyVol = "";
                        QuoteDataGridItemsSource[i].PriceVolBid = "";
                        QuoteDataGridItemsSource[i].PriceVolAsk = "";
                        QuoteDataGridItemsSource[i].CurrentTradesBid = "";
                        QuoteDataGridItemsSource[i].CurrentTradesAsk = "";
                        QuoteDataGridItemsSource[i].Bid = "";
                        QuoteDataGridItemsSource[i].Ask = "";
                        QuoteDataGridItemsSource[i].Buy = "";
                        QuoteDataGridItemsSource[i].Sell = "";
                        QuoteDataGridItemsSource[i].TradeQuantityString = "";
                        QuoteDataGridItemsSource[i].ReportBuyWidth = new GridLength(0);
                        QuoteDataGridItemsSource[i].ReportSellWidth = new GridLength(0);
                        QuoteDataGridItemsSource[i].CurrentTradesMax = 0;
                        QuoteDataGridItemsSource[i].PricebyVolMax = 0;
                        QuoteDataGridItemsSource[i].PriceVolMax = 0;
                        QuoteDataGridItemsSource[i].Color_CenterLine = (int)ColorNameIndex.clNone;
                        QuoteDataGridItemsSource[i].BuyWork = "";
                        QuoteDataGridItemsSource[i].BuyWork2 = "";
                        QuoteDataGridItemsSource[i].BuyMatch = "";
                        QuoteDataGridItemsSource[i].BuyMatch2 = "";
                        QuoteDataGridItemsSource[i].Alert = "";
                        QuoteDataGridItemsSource[i].BidMarketRatio = 0;
                        QuoteDataGridItemsSource[i].AskMarketRatio = 0;
                        QuoteDataGridItemsSource[i].BidMarketRatio2 = 0;
                        QuoteDataGridItemsSource[i].AskMarketRatio2 = 0;
                        QuoteDataGridItemsSource[i].MarketMax = 0;
                        QuoteDataGridItemsSource[i].TradeQuantity = 0;
                        QuoteDataGridItemsSource[i].FlagOfBuySell = 0;
                        QuoteDataGridItemsSource[i].Color_OrderBack = (int)ColorNameIndex.clBackNormal;
                        QuoteDataGridItemsSource[i].Color_OrderBackBid = (int)ColorNameIndex.clBackNormal;
                        QuoteDataGridItemsSource[i].Color_OrderBackAsk = (int)ColorNameIndex.clBackNormal;
                        QuoteDataGridItemsSource[i].Color_OrderBackOCOBid = (int)ColorNameIndex.clNone;
                        QuoteDataGridItemsSource[i].Color_OrderBackOCOAsk = (int)ColorNameIndex.clNone;
                        QuoteDataGridItemsSource[i].TradeVolume = "";
                    }
                }
                // Raising these flags makes the next incoming quote and price setting take the
                // first-time path.
                isFirstQuote = true;
                isFirstSetPrice = true;
                dict_price_time_ask.Clear();
                dict_price_time_bid.Clear();

                dictAskCurrentTrades.Clear();
                dictBidCurrentTrades.Clear();
                dictAskCurrentTrades_old.Clear();
                dictBidCurrentTrades_old.Clear();
                // Price fields are reset to long.MinValue, the same value the row PriceLong fields
                // get above.
                bestAsk = long.MinValue;
                bestBid = long.MinValue;
                tradingPrice = long.MinValue;
                midPrice = long.MinValue;
                simPrice = long.MinValue;
                highPrice = long.MinValue;
                lowPrice = long.MinValue;
                centerLinePrice = long.MinValue;
                last_centerLinePrice = long.MinValue;
                tradeVolume = 0;
                m_PriceVolMax = 0;
                m_PricebyVolMax = 0;
                m_MarketMax = 0;
                m_tradeVolume = 0;
                // The date field is reset to a fixed past value, and the volume and quantity
                // fields are reset to zero.
                yesterdayDate = new DateTime(2000, 1, 1);
                nCenterPrice = long.MinValue;
                m_currentTradesMax = 0;
                m_bidQuantity = 0;
                m_askQuantity = 0;
                m_flagOfBuySell = 0;
                tradingQuantity = 0;
                QuoteSummary.ClearData();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows option Greeks and implied volatility in the quote summary. The check uses
        /// greeks.Symbol and not the symbol parameter, and data for any symbol other than the
        /// subscribed one is dropped.
        /// </summary>
        private void QuoteAPI_OnGreeksData(string symbol, GreeksData greeks)
        {
            if (greeks.Symbol != SubedSymbol)
                return;
            QuoteSummary.Delta = greeks.DeltaString;
            QuoteSummary.lDelta = greeks.Delta;
            QuoteSummary.IV = greeks.ImpVolString;
            QuoteSummary.IVChange = greeks.ImpVolChangeString;
        }
    }
}
