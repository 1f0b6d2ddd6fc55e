/*
 * Hosts an order-entry widget that binds its controls to an OrderTicketViewModel and feeds that
 * model a symbol, an account and button actions. A symbol reaches this window from saved settings,
 * open or new-tab parameters, messages on this widget's channel, or the change-symbol channel
 * while symbol sync is on, and every path that sets it here ends in SetSymbol, usually queued on
 * the dispatcher. SetSymbol clears the model's symbol and account data, stores the new symbol,
 * then queries the position and trade preferences. The isLoaded flag, kept by the Loaded and
 * Unloaded handlers, gates both sync toggling and applying the symbol to the base widget. m_symbol
 * keeps a saved symbol that could not yet be resolved so that OnSymbolClassificationsUpdate can
 * try it again.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OrderTicket.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace OrderTicket.Views
{
    public partial class OrderTicketView : SimpleSymbolWidget
    {
        /// <summary>
        /// One logger taken from the module and shared by every instance; all handlers here report
        /// exceptions through it rather than let them escape to the dispatcher or the event
        /// platform.
        /// </summary>
        private readonly static ICommonLogs commonLogs = OrderTicketModule.CommonLogs;

        /// <summary>
        /// Created in the constructor and never replaced; it holds the symbol, account and order
        /// state that the XAML binds to through DataContext.
        /// </summary>
        OrderTicketViewModel viewModel;
        private bool isFirstLoad = true;
        /// <summary>
        /// Fetched in the constructor but subscribed only while SyncSymbol is true, through
        /// SetOpenParameter, SetSettingString or a SetSyncSymbol message.
        /// </summary>
        private IEventPlatform changeSymbolPlatform;
        private IEventPlatform orderTypeMatrixPlatform;
        /// <summary>
        /// Persisted as "1" or "0" by GetSettingString and also sent to the symbol search through
        /// SendSetSyncSymbolMessageToSymbolSearch.
        /// </summary>
        private bool SyncSymbol = false;
        /// <summary>
        /// True between the Loaded and Unloaded events; SetSymbol calls base.ApplySymbol only while
        /// it is true, and SetSyncSymbol messages are ignored while it is false.
        /// </summary>
        private bool isLoaded = false;
        /// <summary>
        /// Holds the raw text last passed to SetSettingString, kept even when that text fails to
        /// parse.
        /// </summary>
        private string settingString = "";
        /// <summary>
        /// The symbol text read from saved settings; it stays set after a failed lookup so that
        /// OnSymbolClassificationsUpdate can resolve it later.
        /// </summary>
        public string m_symbol = "";
        /// <summary>
        /// Stays null until the lookup of m_symbol succeeds; OnSymbolClassificationsUpdate does
        /// anything only while it is still null.
        /// </summary>
        public SymbolInfoBase m_symbolInfo = null;
        /// <summary>
        /// Filled by SetOpenParameter only when the open arguments carry a non-empty value, so an
        /// empty value never clears one set earlier.
        /// </summary>
        public string m_broker = "";
        public string m_account = "";

        /// <summary>
        /// The order matters: the view model must have its view reference and be the DataContext
        /// before SetServiceEvents runs, and the order-type-matrix subscription starts at once
        /// while the change-symbol one waits until sync is enabled.
        /// </summary>
        public OrderTicketView(IEventPlatformFactory eventPlatformFactory)
        {
            this.InitializeComponent();
            this.viewModel = new OrderTicketViewModel();
            this.viewModel.view = this;
            this.DataContext = this.viewModel;
            this.viewModel.SetServiceEvents();

            this.changeSymbolPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChangeSymbol);
            this.orderTypeMatrixPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.OrderTypeMatrixUpdate);
            this.orderTypeMatrixPlatform.Subscribe(this.OnOrderTypeMatrixUpdate);
        }
       
        /// <summary>
        /// The payload is ignored; any update makes the view model fetch the order type matrix
        /// again, queued at ContextIdle so it runs on the UI thread after pending layout and input
        /// work.
        /// </summary>
        private void OnOrderTypeMatrixUpdate(object obj)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                // This try is needed because the queued delegate runs later on the dispatcher,
                // outside any try around the BeginInvoke call.
                try
                {
                    this.viewModel.GetOrderTypeMatrix();
                }
                catch (Exception ex)
                {
                    commonLogs.Error(this, ex);
                }
            }));
        }

        /// <summary>
        /// Handler for the change-symbol channel, live only while symbol sync is on; payloads that
        /// are not EventPlatformArgs carrying a SymbolInfoBase are dropped without a log entry.
        /// </summary>
        private void OnChangeSymbol(object obj)
        {
            try
            {
                if (obj is EventPlatformArgs eventPlatformArgs)
                {
                    if (eventPlatformArgs.Args is SymbolInfoBase _symbolInfo)
                    {
                        // The event may arrive on any thread, so SetSymbol is marshalled to the UI
                        // thread, and its own try catches failures that the outer try can no
                        // longer see.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                this.SetSymbol(_symbolInfo);
                            }
                            catch (Exception ex)
                            {
                                commonLogs.Error(this, ex);
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Base processing runs first; after that only messages whose Guid equals this widget's
        /// channel are handled, which keeps one widget from reacting to messages meant for another.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            try
            {
                base.OnEventPlatformMessage(obj);

                if (obj is EventPlatformArgs eventPlatformArgs)
                {
                    if (eventPlatformArgs.Guid == this.channel)
                    {
                        switch (eventPlatformArgs.EventPlatformChannel)
                        {
                            // AddNewTab is acted on only for the Symbol and Layout add types; any
                            // other AddType, or an args object of another type, falls through to
                            // break.
                            case EventPlatformChannelEnum.AddNewTab:
                                if (eventPlatformArgs is AddNewTabEventPlatformArgs addEventPlatformArgs)
                                {
                                    if (addEventPlatformArgs.AddType == (int)AddTabTypeEnum.Symbol)
                                    {
                                        // When IsAddNewTab is true, each symbol, single or in a
                                        // list, opens in a new tab and this window keeps its own
                                        // symbol.
                                        if (addEventPlatformArgs.IsAddNewTab)
                                        {
                                            //От сервиса пришел добавить новую вкладку с инструментом
                                            if (eventPlatformArgs.Args is SymbolInfoBase symbolInfo)
                                            {
                                                //Отправляем в np окно 
                                                this.mdiWindow.AddTab(symbolInfo, "", true);
                                            }
                                            else if (eventPlatformArgs.Args is List<SymbolInfoBase> symbolInfos)
                                            {
                                                for (int i = 0; i < symbolInfos.Count; i++)
                                                {
                                                    //Отправляем в np окно 
                                                    this.mdiWindow.AddTab(symbolInfos[i], "", true);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            //От сервиса пришел установить инструмент на текущее окно
                                            if (eventPlatformArgs.Args is SymbolInfoBase symbolLookupData)
                                            {
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                                {
                                                    try
                                                    {
                                                        this.SetSymbol(symbolLookupData);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        commonLogs.Error(this, ex);
                                                    }
                                                }));
                                            }
                                            else if (eventPlatformArgs.Args is List<SymbolInfoBase> symbolInfos)
                                            {
                                                // With a list, the first symbol goes to this window
                                                // and the rest open in new tabs; for example a list
                                                // of three sets item 0 here and adds tabs for items
                                                // 1 and 2.
                                                for (int i = 0; i < symbolInfos.Count; i++)
                                                {
                                                    // Copying the item into a loop-local variable lets
                                                    // the queued lambda capture this item rather than
                                                    // the index i, whose value has moved on by the time
                                                    // the dispatcher runs it.
                                                    var symbolInfo = symbolInfos[i];
                                                    if (i == 0)
                                                    {
                                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                                        {
                                                            try
                                                            {
                                                                this.SetSymbol(symbolInfo);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                commonLogs.Error(this, ex);
                                                            }
                                                        }));
                                                    }
                                                    else
                                                    {
                                                        //Отправляем в nonepage окно 
                                                        this.mdiWindow.AddTab(symbolInfos[i], "", true);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (addEventPlatformArgs.AddType == (int)AddTabTypeEnum.Layout)
                                    {
                                        //От сервиса пришел установить инструмент на текущее окно
                                        if (eventPlatformArgs.Args is SymbolInfoBase symbolLookupData)
                                        {
                                            // For a layout, a symbol is set here only when this
                                            // window has none yet; otherwise it is placed in
                                            // another MDI child, so an occupied ticket is never
                                            // overwritten.
                                            if (string.IsNullOrEmpty(this.viewModel.Symbol))
                                            {
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                                {
                                                    try
                                                    {
                                                        this.SetSymbol(symbolLookupData);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        commonLogs.Error(this, ex);
                                                    }
                                                }));
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    this.mdiWindow.AddMdiChild(symbolLookupData, "");
                                                }
                                                catch (Exception ex)
                                                {
                                                    commonLogs.Error(this, ex);
                                                }
                                            }
                                        }
                                        else if (eventPlatformArgs.Args is List<SymbolInfoBase> symbolInfos)
                                        {
                                            // The empty-symbol check is made now for item 0,
                                            // before the queued SetSymbol runs; with an empty
                                            // window and three symbols, item 0 is set here and
                                            // items 1 and 2 go to AddMdiChild, while with a filled
                                            // window all three go to AddMdiChild.
                                            for (int i = 0; i < symbolInfos.Count; i++)
                                            {
                                                if (i == 0 && string.IsNullOrEmpty(this.viewModel.Symbol))
                                                {
                                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                                    {
                                                        try
                                                        {
                                                            this.SetSymbol(symbolInfos[0]);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            commonLogs.Error(this, ex);
                                                        }
                                                    }));
                                                }
                                                else
                                                {
                                                    this.mdiWindow.AddMdiChild(symbolInfos[i], "");
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            case EventPlatformChannelEnum.TradingAccountSelected:
                                // Invoke runs synchronously on the UI thread, so the account data
                                // is cleared before any new account is set; a null Args just
                                // leaves the ticket with no account.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    this.viewModel.ClearAccountData();
                                    if (eventPlatformArgs.Args != null)
                                    {
                                        this.viewModel.SetAccount(eventPlatformArgs.Args as TradingAccount, this.channel);
                                    }
                                }));
                                break;
                            case EventPlatformChannelEnum.SetSyncSymbol:
                                if (eventPlatformArgs is SetSyncSymbolEventPlatformArgs setSyncSymbolEventPlatformArgs)
                                {
                                    // While unloaded the message is ignored entirely, and
                                    // SyncSymbol keeps its previous value.
                                    if (this.isLoaded)
                                    {
                                        this.SyncSymbol = setSyncSymbolEventPlatformArgs.IsSync;
                                        if (this.changeSymbolPlatform != null)
                                        {
                                            // The handler is always removed first and added back
                                            // only when sync is on, so a false value leaves the
                                            // view unsubscribed and a repeated true value
                                            // re-registers it instead of stacking another
                                            // subscription on top.
                                            this.changeSymbolPlatform.Unsubscribe(this.OnChangeSymbol);
                                            if (this.SyncSymbol)
                                            {
                                                this.changeSymbolPlatform.Subscribe(this.OnChangeSymbol);
                                            }
                                        }
                                    }
                                }
                                break;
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
        /// Reports this widget's sync state on its own channel and to the MDI window's title
        /// content; the work is queued at ContextIdle, so it sends SyncSymbol as it stands when the
        /// delegate runs, not as it was at the call.
        /// </summary>
        private void SendSetSyncSymbolMessageToSymbolSearch()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                commonLogs.Debug(this, "[SendSetSyncSymbolMessageToSymbolSearch] symbol=" + this.viewModel.Symbol + " SyncSymbol=" + this.SyncSymbol.ToString());
                SetSyncSymbolEventPlatformArgs parameters = new SetSyncSymbolEventPlatformArgs(this, this.channel);
                parameters.IsSync = this.SyncSymbol;
                if (this.eventPlatform != null)
                {
                    this.eventPlatform.Publish(parameters);
                }
                if (this.mdiWindow != null)
                {
                    this.mdiWindow.SendMessageToTitleContent(parameters);
                }
            }));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // isFirstLoad is cleared on the first Loaded event and not read anywhere else in this
            // class.
            if (this.isFirstLoad)
            {
                this.isFirstLoad = false;
            }

            // The flag is set before the sync message is sent, so SetSyncSymbol replies that
            // arrive after this point are honoured.
            this.isLoaded = true;
            this.SendSetSyncSymbolMessageToSymbolSearch();

            // A symbol set while unloaded skipped ApplySymbol in SetSymbol, so it is applied here
            // once the control is in the tree; the lookup uses the ConvertToHOT form of the
            // symbol, as SetSymbol does.
            if (!string.IsNullOrEmpty(this.viewModel.Symbol))
            {
                base.ApplySymbol(OrderTicketModule.SymbolInfoService.GetSymbolInfo(this.viewModel.ConvertToHOT(this.viewModel.Symbol)));
            }
        }

        /// <summary>
        /// After unloading, SetSymbol still updates the view model but no longer calls ApplySymbol,
        /// and SetSyncSymbol messages are ignored until the next Loaded.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.isLoaded = false;
        }

        /// <summary>
        /// The step size and its lower bound are decided by ChangeQty; the two quantity buttons
        /// differ only in passing -1 or +1.
        /// </summary>
        private void btn_qtyDown_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel.ChangeQty(-1);
        }

        /// <summary>
        /// The Regex helpers match any run of characters outside their allowed set and return true
        /// only when there is none; each checks characters only, so the placement of dots or minus
        /// signs is not validated, and an empty string passes.
        /// </summary>
        private static bool IsTextAllowed_Int(string text)
        {
            Regex regex = new Regex("[^0-9-]+");
            return !regex.IsMatch(text);
        }

        private static bool IsTextAllowed_Num(string text)
        {
            Regex regex = new Regex("[^0-9.-]+");
            return !regex.IsMatch(text);
        }

        private static bool IsTextAllowed_PosNum(string text)
        {
            // Digits and dots only, so "12.5" passes while "-" or "a" is rejected.
            Regex regex = new Regex("[^0-9.]+");
            return !regex.IsMatch(text);
        }

        private static bool IsTextAllowed_PosNum2(string text)
        {
            Regex regex = new Regex("[^0-9.-]+");
            return !regex.IsMatch(text);
        }

        private static bool IsTextAllowed_PosInt(string text)
        {
            // Digits only; for example "7" passes while ".", "-" or "e" is rejected.
            Regex regex = new Regex("[^0-9]+");
            return !regex.IsMatch(text);
        }

        private void btn_qtyUp_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel.ChangeQty(1);
        }

        private void textBox_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true cancels the typed text, so the quantity box accepts only
            // digits as they are typed.
            e.Handled = !IsTextAllowed_PosInt(e.Text);
        }

        private void textBox_price_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.viewModel.Symbol))
            {
                // Symbols whose text contains "TC.F2" or "TC.O2" may also take a minus sign in the
                // price box; all other symbols, and an empty symbol, accept only digits and dots.
                if (this.viewModel.Symbol.Contains("TC.F2") || this.viewModel.Symbol.Contains("TC.O2"))
                {
                    e.Handled = !IsTextAllowed_PosNum2(e.Text);
                }
                else
                {
                    e.Handled = !IsTextAllowed_PosNum(e.Text);
                }
            }
            else
            {
                e.Handled = !IsTextAllowed_PosNum(e.Text);
            }
        }

        /// <summary>
        /// ChangePrice and ChangePrice2 step two separate price inputs of the view model, each by
        /// -1 or +1 as passed; the step size lies in the view model.
        /// </summary>
        private void btn_priceDown_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel.ChangePrice(-1);
        }

        private void btn_priceUp_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel.ChangePrice(1);
        }

        private void btn_priceDown2_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel.ChangePrice2(-1);
        }

        private void btn_priceUp2_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel.ChangePrice2(1);
        }

        /// <summary>
        /// The three quote borders pass 0 for bid, 1 for the trading price and 2 for ask to
        /// SetPrice, which copies the chosen quote into the price.
        /// </summary>
        private void border_bid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.viewModel.SetPrice(0);
        }

        private void border_tradingPrice_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.viewModel.SetPrice(1);
        }

        private void border_ask_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.viewModel.SetPrice(2);
        }

        /// <summary>
        /// NewOrder takes 1 from the buy button and 2 from the sell button; the order itself is
        /// built and sent by the view model.
        /// </summary>
        private void btn_buy_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel.NewOrder(1);
        }

        private void btn_sell_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel.NewOrder(2);
        }

        private void btn_closeNetQty_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel.CloseNetPosition();
        }

        /// <summary>
        /// Serialises the layout state as one compact JSON line with the keys Tag, Symbol, Account
        /// and SyncSymbol; on any exception it logs and returns the empty string.
        /// </summary>
        public override string GetSettingString()
        {
            string setting = "";
            try
            {
                JObject jsonObject = new JObject
                {
                    ["Tag"] = this.Tag == null ? "" : this.Tag.ToString(),
                };
                var symbol = this.viewModel.Symbol == null ? "" : this.viewModel.Symbol;
                // The symbol is stored in its ConvertToHOT form, and SetSettingString runs
                // ConvertToHOT on it again before the lookup.
                symbol = this.viewModel.ConvertToHOT(symbol);
                jsonObject["Symbol"] = symbol;
                jsonObject["Account"] = this.viewModel.SelectTradingAccount == null ? "" : this.viewModel.SelectTradingAccount.ToString();
                // Stored as the strings "1" and "0", which are the only two values
                // SetSettingString recognises.
                jsonObject["SyncSymbol"] = this.SyncSymbol ? "1" : "0";
                setting = jsonObject.ToString(Formatting.None);
            }
            catch (Exception ex)
            {
                OrderTicketModule.CommonLogs.Error(this, ex);
            }
            return setting;
        }

        /// <summary>
        /// Restores the state written by GetSettingString, reading back Tag, Symbol and SyncSymbol;
        /// text that is not valid JSON throws in DeserializeObject and is logged by the outer
        /// catch, while JSON that is not an object yields null and fails at the first indexer
        /// inside the inner try.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            this.settingString = setting;
            try
            {
                var jsonObject = JsonConvert.DeserializeObject(setting) as JObject;
                try
                {
                    if (jsonObject["Tag"] != null)
                    {
                        // This Tag may be replaced soon after, because SetSymbol queues an update
                        // that sets Tag to the symbol's name or symbol text.
                        this.Tag = jsonObject["Tag"].ToString();
                    }

                    if (jsonObject["Symbol"] != null)
                    {
                        m_symbol = jsonObject["Symbol"].ToString();
                        m_symbolInfo = OrderTicketModule.SymbolInfoService.GetSymbolInfo(this.viewModel.ConvertToHOT(m_symbol));
                        if (m_symbolInfo != null)
                        {
                            // SetSymbol assigns the Symbol, as on the retry in
                            // OnSymbolClassificationsUpdate, and also loads the trade preferences,
                            // sets the tab title and hides the search mask.
                            this.SetSymbol(m_symbolInfo);
                        }
                        else
                        {
                            // The symbol could not be resolved yet, so the search mask is shown
                            // while m_symbol is kept for a later retry.
                            this.mdiWindow.ShowSearchMask();
                        }
                    }
                    else
                    {
                        this.mdiWindow.ShowSearchMask();
                    }

                    if (jsonObject["SyncSymbol"] != null)
                    {
                        var syncSymbol = jsonObject["SyncSymbol"].ToString();
                        // Any value other than "1" or "0" leaves SyncSymbol as it was, for example
                        // as SetOpenParameter set it.
                        if (syncSymbol == "1")
                        {
                            this.SyncSymbol = true;
                        }
                        else if (syncSymbol == "0")
                        {
                            this.SyncSymbol = false;
                        }
                    }

                    // This runs even when the Symbol key was missing, so a saved sync setting
                    // still subscribes the view to change-symbol events.
                    if (this.SyncSymbol)
                    {
                        if (this.changeSymbolPlatform != null)
                        {
                            this.changeSymbolPlatform.Subscribe(this.OnChangeSymbol);
                        }
                    }
                }
                catch (Exception ex)
                {
                    commonLogs.Error(this, ex);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        private void btn_cancelAll_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel.CancelAll();
        }

        private void btn_cancelLast_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel.CancelLast();
        }

        /// <summary>
        /// The Guid from the open arguments becomes this widget's channel, which
        /// OnEventPlatformMessage and SendSetSyncSymbolMessageToSymbolSearch use to address only
        /// this widget.
        /// </summary>
        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            base.SetOpenParameter(openWidgetEventPlatformArgs);
            this.channel = openWidgetEventPlatformArgs.Guid;
            this.SyncSymbol = openWidgetEventPlatformArgs.SyncSymbol;

            var broker = openWidgetEventPlatformArgs.BrokerId;
            var account = openWidgetEventPlatformArgs.AccountId;
            // Broker and account are copied only when non-empty, so an open without them keeps any
            // values set earlier.
            if (!string.IsNullOrEmpty(broker))
            {
                this.m_broker = broker;
            }

            if (!string.IsNullOrEmpty(account))
            {
                this.m_account = account;
            }

            if (this.SyncSymbol)
            {
                if (this.changeSymbolPlatform != null)
                {
                    this.changeSymbolPlatform.Subscribe(this.OnChangeSymbol);
                }
            }

            // The sync message is queued, so it goes out after this method returns and reflects
            // the SyncSymbol value set above.
            this.SendSetSyncSymbolMessageToSymbolSearch();

            // Passes the symbolInfo inherited from the base widget; when that is null, SetSymbol
            // returns at once and the ticket stays empty.
            this.SetSymbol(this.symbolInfo);

        }

        /// <summary>
        /// Only a SymbolInfoBase parameter is acted on, and SetSymbol is queued on the dispatcher;
        /// the mdiWindow argument and any other parameter type are ignored.
        /// </summary>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            if (parameter is SymbolInfoBase symbolLookupData)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        this.SetSymbol(symbolLookupData);
                    }
                    catch (Exception ex)
                    {
                        commonLogs.Error(this, ex);
                    }
                }));
            }
        }

        /// <summary>
        /// 设置账户
        /// </summary>
        /// <param name="account"></param>
        public void SetAccount(TradingAccount account)
        {
            // A null account is logged and then ignored, so the base widget keeps whatever account
            // it already had.
            commonLogs.Debug(this, "[SetAccount] account=" + account);
            if (account != null)
            {
                base.ApplyTradingAccount(account);
            }
        }

        /// <summary>
        /// 按不同产品类型更改button文字
        /// </summary>
        public void ChangeTextBySymbol()
        {
            // With an empty symbol the two labels keep their current text; symbols starting with
            // "TC.S" use the k04.1 and k05.1 resources and all others use k04 and k05.
            if (!string.IsNullOrEmpty(this.viewModel.Symbol))
            {
                if (this.viewModel.Symbol.StartsWith("TC.S"))
                {
                    this.text_canBuy.Text = I4Framework.Func.GetResource("OrderTicket.k04.1", "可买").ToString();
                    this.text_canSell.Text = I4Framework.Func.GetResource("OrderTicket.k05.1", "可卖").ToString();
                }
                else
                {
                    this.text_canBuy.Text = I4Framework.Func.GetResource("OrderTicket.k04", "可买开").ToString();
                    this.text_canSell.Text = I4Framework.Func.GetResource("OrderTicket.k05", "可卖开").ToString();
                }
            }
        }

        /// <summary>
        /// 设置合约
        /// </summary>
        /// <param name="symbolLookupData"></param>
        public void SetSymbol(SymbolInfoBase symbolLookupData)
        {
            try
            {
                if (symbolLookupData == null)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(symbolLookupData.Symbol))
                {
                    if (this.viewModel.Symbol == symbolLookupData.Symbol)
                    {
                        return;
                    }

                    // Both clears run before the new symbol is stored, so positions and account
                    // data from the previous symbol never remain beside the new one.
                    this.viewModel.ClearSymbolData();
                    this.viewModel.ClearAccountData();

                    this.viewModel.Symbol = symbolLookupData.Symbol;

                    // While unloaded this step is skipped and UserControl_Loaded performs it later
                    // for whatever symbol is current then.
                    if (this.isLoaded)
                    {
                        base.ApplySymbol(OrderTicketModule.SymbolInfoService.GetSymbolInfo(this.viewModel.ConvertToHOT(this.viewModel.Symbol)));
                    }

                    // This lookup uses the plain symbol rather than the ConvertToHOT form, and its
                    // result only sets the tab Tag, preferring Name and falling back to Symbol
                    // when Name is empty.
                    var symbolInfo = OrderTicketModule.SymbolInfoService.GetSymbolInfo(this.viewModel.Symbol);
                    if (symbolInfo != null)
                    {
                        // The Tag update is queued, so it lands after the rest of this method,
                        // which also means it overwrites a Tag restored by SetSettingString.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            if (!string.IsNullOrEmpty(symbolInfo.Name))
                            {
                                this.Tag = symbolInfo.Name;
                            }
                            else
                            {
                                this.Tag = symbolInfo.Symbol;
                            }
                        }));
                    }

                    // The position query and trade preference load run only after Symbol holds the
                    // new value, since both read the symbol from the view model.
                    this.viewModel.QueryPosition();

                    this.viewModel.GetTradePreferenceSetting(this.viewModel.Symbol, true, true);

                    // Once a symbol is set, the MDI window's search mask is hidden;
                    // SetSettingString shows it when no symbol can be restored.
                    if (this.mdiWindow != null)
                    {
                        this.mdiWindow.HideSearchMask();
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Runs OnSymbolClassificationsUpdate on a new background thread instead of the UI thread.
        /// </summary>
        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            new Thread(new ThreadStart(() =>
            {
                this.OnSymbolClassificationsUpdate();
            })).Start();
        }

        /// <summary>
        /// Retries a saved symbol only when one was read from settings and its info is still
        /// missing; if the lookup fails again, SetSymbol returns at once on null and m_symbolInfo
        /// stays null, so the next call tries once more, while after a success later calls do
        /// nothing.
        /// </summary>
        public void OnSymbolClassificationsUpdate()
        {
            if (m_symbolInfo == null)
            {
                if (!string.IsNullOrEmpty(m_symbol))
                {
                    this.m_symbolInfo = OrderTicketModule.SymbolInfoService.GetSymbolInfo(this.viewModel.ConvertToHOT(this.m_symbol));
                    this.SetSymbol(this.m_symbolInfo);
                }
            }
        }
    }
}
