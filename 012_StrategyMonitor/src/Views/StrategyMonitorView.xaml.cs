/*
 * Shows the legs of one saved order strategy and the history of its past sends. LoadStrategy reads
 * the strategy's name, symbols, quantities, price type, slicing flag and multiplier from an INI
 * file beside the entry assembly. It queues one SymbolItem row per leg into the view model's
 * collection and subscribes each symbol. A second INI file lists past sends in the list box, and
 * picking one reloads the strategy under that OrderGuid and asks the trade API for its report.
 * StrategyGuid, OrderGuid and Tag are saved and restored as JSON, and framework messages refresh
 * account data or the history list.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Predefine.Utilities;
using StrategyMonitor.Models;
using StrategyMonitor.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Reflection;
using TCoreAPI;
using System.Threading;
using Common = StrategyOrder.Common;
using HistoryReportItem = StrategyOrder.Views.HistoryReportItem;

namespace StrategyMonitor.Views
{
    public partial class StrategyMonitorView : UserControl, IMasterWidget, IDisposable, IChannelObject, IWidget, IAddNewTabWidget, IMasterOpenWidget
    {

        public IMdiWindow MdiWindow
        {
            get
            {
                return mdiWindow;
            }
        }

        /// <summary>
        /// Stays Empty until SetChannelId or SetOpenParameter assigns it; UserControl_Loaded treats
        /// Empty as meaning no channel has been chosen yet.
        /// </summary>
        public System.Guid channel = System.Guid.Empty;

        private IMdiWindow mdiWindow;

        public IEventPlatformFactory eventPlatformFactory;

        /// <summary>
        /// Replaced on every SetChannelId call; it stays null until a channel is set, which is why
        /// Dispose and SetChannelId check it before unsubscribing.
        /// </summary>
        private IEventPlatform eventPlatform;

        public IGobalSetting gobalSetting;

        private StrategyMonitorViewModel viewModel;

        //日志
        private readonly ICommonLogs commonLogs = StrategyMonitorModule.CommonLogs;

        //记录下单数据
        public string OrderGuid = "";
        /// <summary>
        /// Together with OrderGuid this names a history entry: history sections are keyed
        /// "StrategyGuid_OrderGuid", and both halves are matched against that form when selecting
        /// entries.
        /// </summary>
        public string StrategyGuid = "";

        /// <summary>
        /// The view model is taken from the DataContext that InitializeComponent sets up, so that
        /// call must come first; if the DataContext is not a StrategyMonitorViewModel the cast
        /// yields null and the next line throws.
        /// </summary>
        public StrategyMonitorView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            this.gobalSetting = gobalSetting;

            viewModel = this.DataContext as StrategyMonitorViewModel;
            viewModel.view = this;
            viewModel.SetServiceEvents();

            // The grid shows the same collection that LoadStrategy clears and fills, so rows
            // appear as the queued adds run.
            dataGrid.ItemsSource = viewModel.symbolItems;


            // Both INI paths sit in the entry assembly's folder and are assigned to static members
            // of Common, so every open view sets and reads the same two files.
            FileInfo f = new FileInfo(Assembly.GetEntryAssembly().Location);

            Common.file = f.Directory.FullName + @"\OrderStrategy.ini";
            Common.file_history = f.Directory.FullName + @"\OrderStrategyHistory.ini";

            // Both groups are handled in OnFrameworkMessageEx and released by UnRegisterAllMessage
            // in Dispose.
            Func.RegisterMessage(this, "StrategySetting.UpdateAccount", false);
            Func.RegisterMessage(this, "StrategyManager.UpdateHistory", false);
        }


        /// <summary>
        /// Undoes the constructor and channel setup: message registrations, view model service
        /// events, and the platform subscription if a channel was ever set.
        /// </summary>
        public void Dispose()
        {
            Func.UnRegisterAllMessage(this);

            viewModel.UnSetServiceEvents();
            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }
        }

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
        }

        public System.Guid GetChannelId()
        {
            return this.channel;
        }

        /// <summary>
        /// Unsubscribing from the old platform first keeps the handler from being attached to two
        /// channels; the new platform is looked up by the channel's string form.
        /// </summary>
        public void SetChannelId(System.Guid channel)
        {
            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }

            this.channel = channel;
            this.eventPlatform = this.eventPlatformFactory.FetchEventPlatform(this.channel.ToString());
            this.eventPlatform.Subscribe(OnEventPlatformMessage);
        }

        /// <summary>
        /// Only a string parameter is used, taken as the strategy guid; any other parameter type
        /// leaves the view unchanged.
        /// </summary>
        public void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            if (parameter is string)
            {
                this.StrategyGuid = parameter as string;
                LoadStrategy();
            }
        }

        /// <summary>
        /// Returns an empty string when no strategy is loaded or when building the JSON throws; in
        /// the throwing case the exception is logged. SetSettingString does not read Tag back,
        /// because LoadStrategy sets Tag again from the strategy's Name.
        /// </summary>
        string IMasterWidget.GetSettingString()
        {
            string ret = "";
            try
            {
                if (!string.IsNullOrEmpty(StrategyGuid))
                {
                    JObject o = new JObject
                    {
                        { "StrategyGuid", this.StrategyGuid},
                        { "Tag", this.Tag.ToString()},
                        { "OrderGuid", this.OrderGuid}
                    };

                    ret = o.ToString(Formatting.None);

                }
            }
            catch (Exception ex)
            {
                this.commonLogs.Error(this, ex);
            }
            return ret;
        }

        void IMasterWidget.SetSettingString(string setting)
        {
            try
            {
                // JSON that is not an object, such as an array or a bare value, gives null here
                // and the method returns without loading.
                JObject o = JsonConvert.DeserializeObject(setting) as JObject;
                if (o == null)
                    return;

                if (o["StrategyGuid"] != null)
                {
                    this.StrategyGuid = o["StrategyGuid"].ToString();
                }
                if (o["OrderGuid"] != null)
                {
                    this.OrderGuid = o["OrderGuid"].ToString();

                }

                // LoadStrategy queues its row work at Normal priority. The selection block below
                // runs at ContextIdle, which is lower than both Normal and Loaded, so it runs
                // after that queued work and after load-time work such as LoadHistoryList filling
                // the list box.
                LoadStrategy();

                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    // Detaching the handler stops this programmatic selection from running
                    // listBox_SelectionChanged, which would unsubscribe the symbols and load the
                    // strategy a second time.
                    listBox.SelectionChanged -= listBox_SelectionChanged;

                    foreach (HistoryReportItem item in listBox.Items)
                    {
                        if (item.guid == StrategyGuid + "_" + OrderGuid)
                        {
                            listBox.SelectedItem = item;
                            break;
                        }
                    }

                    listBox.SelectionChanged += listBox_SelectionChanged;
                }));
            }
            catch (Exception ex)
            {
                this.commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 接收平台消息
        /// </summary>
        /// <param name="obj">消息内容</param>
        private void OnEventPlatformMessage(object obj)
        {

        }

        /// <summary>
        /// Every UI change is queued through the dispatcher. Because the clear is queued before any
        /// row add at the same Normal priority, it always runs first, so old rows never mix with
        /// new ones.
        /// </summary>
        private void LoadStrategy()
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                // The legs change under this lock, which the view model's loops off the UI thread
                // copy them under.
                lock (viewModel.symbolItems)
                    viewModel.symbolItems.Clear();
            }));

            // Any earlier select-all state is dropped for the new set of rows.
            viewModel.SelectAll = false;

            if (String.IsNullOrEmpty(StrategyGuid))
                return;


            string Name = Util.ReadString(StrategyGuid, "Name", "", Common.file, "utf-8", 1024);
            string Symbol = Util.ReadString(StrategyGuid, "Symbol", "", Common.file, "utf-8", 20480);
            string Qty = Util.ReadString(StrategyGuid, "Qty", "", Common.file, "utf-8", 20480);
            string PriceType = Util.ReadString(StrategyGuid, "PriceType", "", Common.file, "utf-8", 1024);
            string Sliced = Util.ReadString(StrategyGuid, "Sliced", "", Common.file, "utf-8", 1024);
            string SetQty = Util.ReadString(StrategyGuid, "SetQty", "", Common.file, "utf-8", 1024);

            // Name and Symbol are both required; if either is missing the grid stays empty,
            // because the clear is already queued.
            if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Symbol))
            {
                return;
            }

            // An unparsable or missing price type becomes 0, since TryParse writes 0 on failure.
            int price_type = 0;
            int.TryParse(PriceType, out price_type);

            int set_qty = 1;
            // TryParse sets set_qty to 0 when it fails, so the multiplier has to be put back to 1
            // here.
            if (!int.TryParse(SetQty, out set_qty))
            {
                set_qty = 1;
            }

            bool enable_sliced = Sliced == "1" ? true : false;

            // Symbols and quantities are matched by position. If their counts differ, for example
            // "A,B" with "1", no rows are added at all.
            string[] symbol_ss = Symbol.Split(new char[] { ',' });
            string[] qty_ss = Qty.Split(new char[] { ',' });

            if (symbol_ss.Length == qty_ss.Length)
            {
                for (int n = 0; n < symbol_ss.Length; n++)
                {
                    string symbol = symbol_ss[n];
                    string qty_s = qty_ss[n];

                    int qty = 1;
                    // The initial 1 is overwritten: TryParse leaves 0 for an unparsable entry. For
                    // example, Qty "2,3" with SetQty "5" gives leg quantities 10 and 15.
                    int.TryParse(qty_s, out qty);

                    qty = qty * set_qty;

                    // This check runs now, on the calling thread, before any of the queued adds or
                    // SubSymbol calls have run.
                    if (!viewModel.list_sub_symbol.Contains(symbol))
                    {
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            try
                            {

                                // symbol and qty are declared inside the loop, so each queued
                                // delegate captures its own leg's values.
                                SymbolItem item = new SymbolItem(this, StrategyGuid, symbol, qty, price_type, enable_sliced);

                                viewModel.dict_symbol_item[symbol] = item;

                                lock (viewModel.symbolItems)
                                    viewModel.symbolItems.Add(item);

                                viewModel.SubSymbol(symbol);

                                // The count equals the number of legs only after the last leg's
                                // add, so the report query is sent once. The view model's hash
                                // code is passed as the request's identifier string.
                                if (viewModel.symbolItems.Count == symbol_ss.Length)
                                {
                                    if (!String.IsNullOrEmpty(this.OrderGuid))
                                    {
                                        viewModel.TradeAPI.QueryStrategyReport(StrategyGuid, this.OrderGuid, viewModel.GetHashCode().ToString());
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                commonLogs.Error(this, ex);
                            }
                        }));
                    }

                }
            }

            // Name cannot be empty here because of the earlier return; the Tag is set on the UI
            // thread and is later written by GetSettingString.
            if (!String.IsNullOrEmpty(Name))
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    this.Tag = Name;
                }));
            }

            // When an OrderGuid is set and a history file exists, the strategy is treated as
            // already sent, and the order button is disabled.
            if (!String.IsNullOrEmpty(this.OrderGuid) && File.Exists(Common.file_history))
            {
                viewModel.EnableButton = false;
            }
        }

        /// <summary>
        /// Assigns the channel field directly without fetching or subscribing to an event platform.
        /// Because the channel is then non-empty, UserControl_Loaded does not call SetChannelId.
        /// </summary>
        void IMasterOpenWidget.SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            this.channel = openWidgetEventPlatformArgs.Guid;

            if (!string.IsNullOrEmpty(openWidgetEventPlatformArgs.Param))
            {
                // Only StrategyGuid is read from the parameter, so the strategy opens with
                // whatever OrderGuid the view already holds, an empty one for a new view.
                object setting = JsonConvert.DeserializeObject(openWidgetEventPlatformArgs.Param);
                if (setting != null)
                {
                    //从其它模块快捷打开参数
                    JObject o = setting as JObject;

                    if (o != null)
                    {
                        if (o["StrategyGuid"] != null)
                        {
                            this.StrategyGuid = o["StrategyGuid"].ToString();

                            LoadStrategy();
                        }
                    }

                }

            }

        }

        /// <summary>
        /// Picks a channel only when none was assigned, then builds the history list and pushes
        /// account data to the view model.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.channel == System.Guid.Empty)
            {
                this.SetChannelId(this.TryGetChannel());
            }

            LoadHistoryList();
            viewModel.OnAccountUpdate();
        }


        /// <summary>
        /// Rebuilds the list box with the handler detached, so clearing and preselecting do not
        /// trigger loads. Inserting each item at index 0 reverses the file's section order, and the
        /// entry matching the current StrategyGuid_OrderGuid pair is selected.
        /// </summary>
        public void LoadHistoryList()
        {
            listBox.Items.Clear();
            listBox.SelectionChanged -= listBox_SelectionChanged;

            if (File.Exists(Common.file_history))
            {
                string[] sss = Util.ReadSections(Common.file_history);

                if (sss != null)
                {
                    foreach (string section in sss)
                    {
                        // The part before the first underscore is the strategy guid; history
                        // entries whose strategy is no longer a section in Common.file are left
                        // out.
                        string guid = section.Split(new char[] { '_' })[0];

                        string[] ss = Util.ReadSections(Common.file);
                        if (ss != null && ss.Contains(guid))
                        {
                            string StrategyName = Util.ReadString(section, "Name", "", Common.file_history, "utf-8", 1024);

                            string SendTime = Util.ReadString(section, "SendTime", "", Common.file_history, "utf-8", 1024);

                            // Entries without a name or send time are skipped and are not shown.
                            if (string.IsNullOrEmpty(StrategyName) || string.IsNullOrEmpty(SendTime))
                                continue;

                            HistoryReportItem item = new HistoryReportItem(section, SendTime, StrategyName);

                            listBox.Items.Insert(0, item);
                            if (section == StrategyGuid + "_" + this.OrderGuid)
                            {
                                listBox.SelectedItem = item;
                            }
                        }
                    }
                }
            }

            listBox.SelectionChanged += listBox_SelectionChanged;
        }

        /// <summary>
        /// The row's SymbolItem is read from the button's Tag, and anything else is ignored.
        /// Cancel, like chase below, passes a list of symbol names, here holding a single symbol.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            //要撤销报单单号
            if (btn != null)
            {
                SymbolItem si = btn.Tag as SymbolItem;
                if (si != null)
                {
                    List<string> list = new List<string>();
                    list.Add(si.Symbol);
                    viewModel.CancelOrder(list);
                }
            }
        }

        /// <summary>
        /// Unlike cancel and chase, resend passes the SymbolItem objects themselves.
        /// </summary>
        private void btn_resend_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                SymbolItem si = btn.Tag as SymbolItem;
                if (si != null)
                {
                    List<SymbolItem> list = new List<SymbolItem>();
                    list.Add(si);
                    viewModel.ResendOrder(list);
                }
            }
        }

        private void btn_chase_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                SymbolItem si = btn.Tag as SymbolItem;
                if (si != null)
                {
                    List<string> list = new List<string>();
                    list.Add(si.Symbol);
                    viewModel.ChaseOrder(list);
                }
            }
        }

        //选择
        private void checkBox_selected_Click(object sender, RoutedEventArgs e)
        {
            // Both branches enable the order button only if some selected row still has ExecType
            // -1. For example, with two rows selected and ExecTypes -1 and 0, the button is
            // enabled. When a row is checked, SelectAll becomes true only if every row is now
            // selected; when a row is unchecked, SelectAll is always false.
            if ((sender as CheckBox).IsChecked == true)
            {
                bool hasUnsentSelected = false;
                foreach (SymbolItem si in viewModel.symbolItems)
                {

                    if (si.Selected && si.ExecType == -1)
                    {
                        hasUnsentSelected = true;
                        break;
                    }
                }
                viewModel.EnableButton = hasUnsentSelected;

                bool allSelected = true;

                foreach (SymbolItem sii in viewModel.symbolItems)
                {
                    if (!sii.Selected)
                    {
                        allSelected = false;
                        break;
                    }
                }
                viewModel.SelectAll = allSelected;
            }
            else
            {
                bool hasUnsentSelected = false;
                foreach (SymbolItem si in viewModel.symbolItems)
                {
                    if (si.Selected && si.ExecType == -1)
                    {
                        hasUnsentSelected = true;
                        break;
                    }
                }
                viewModel.EnableButton = hasUnsentSelected;

                viewModel.SelectAll = false;
            }


        }

        /// <summary>
        /// Applies the current SelectAll value to every row, then applies the same unsent-row rule
        /// as checkBox_selected_Click to the button.
        /// </summary>
        private void checkBox_selectAll_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.SelectAll)
            {
                foreach (SymbolItem si in viewModel.symbolItems)
                {
                    si.Selected = true;
                }
                bool hasUnsentSelected = false;
                foreach (SymbolItem si in viewModel.symbolItems)
                {
                    if (si.Selected && si.ExecType == -1)
                    {
                        hasUnsentSelected = true;
                        break;
                    }
                }
                viewModel.EnableButton = hasUnsentSelected;
            }
            else
            {
                foreach (SymbolItem si in viewModel.symbolItems)
                {
                    si.Selected = false;
                }

                // With no rows selected there is nothing to send, so the button is turned off
                // directly without scanning.
                viewModel.EnableButton = false;
            }
        }

        /// <summary>
        /// If any selected row has no time-in-force choices or none chosen, a single dialog is
        /// shown and nothing is sent. Otherwise the button's Tag string is passed to SendOrder.
        /// </summary>
        private void btn_order_Click(object sender, RoutedEventArgs e)
        {
            foreach (SymbolItem si in viewModel.symbolItems)
            {
                if (si.Selected)
                {
                    if (si.ListTimeInForce.Count == 0 || si.TimeInForceIndex < 0)
                    {
                        var dw = new TCoreAPI.DialogWindow(false) { Owner = Window.GetWindow(this) };
                        dw.txtBlock1.Text = Func.GetResource("StrategyMonitor.NoAccount", "请登录并设定下单帐号").ToString();
                        dw.btn_no.Visibility = Visibility.Collapsed;
                        dw.ShowDialog();
                        return;
                    }
                }
            }

            Button btn = sender as Button;
            viewModel.SendOrder(btn.Tag.ToString());
        }

        /// <summary>
        /// Creates an order guid only once per view: the hash code followed by HHmmss. For example,
        /// 12345678 at 09:05:07 gives "12345678090507". The order button is then disabled.
        /// </summary>
        public void GetOrderGuid()
        {
            if (String.IsNullOrEmpty(this.OrderGuid))
            {
                this.OrderGuid = this.GetHashCode() + DateTime.Now.ToString("HHmmss");

                viewModel.EnableButton = false;
            }
        }

        /// <summary>
        /// Current subscriptions are dropped before another strategy is loaded. The entry's guid is
        /// split into its strategy and order parts, and if the strategy no longer exists in
        /// Common.file the entry is removed instead.
        /// </summary>
        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBox.SelectedItem == null)
                return;

            viewModel.UnSubSymbols();

            HistoryReportItem report = listBox.SelectedItem as HistoryReportItem;

            string[] ss = report.guid.Split(new char[] { '_' });

            string guid = ss[0];

            string[] sss = Util.ReadSections(Common.file);
            if (sss != null && sss.Contains(guid))
            {
                StrategyGuid = ss[0];
                OrderGuid = ss[1];

                LoadStrategy();
            }
            else
            {
                // If removing the entry raises this event again with no selection, the null check
                // at the top returns.
                listBox.Items.Remove(report);
            }
        }

        /// <summary>
        /// Groups are compared as strings. An account update is pushed to each row, and a history
        /// update rebuilds the list box.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "StrategySetting.UpdateAccount")
            {
                foreach (SymbolItem item in viewModel.symbolItems)
                {
                    item.UpdateAccount();
                }
            }
            else if (Group.ToString() == "StrategyManager.UpdateHistory")
            {
                LoadHistoryList();
            }
        }
    }
}
