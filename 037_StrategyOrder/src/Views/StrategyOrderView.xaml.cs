/*
 * A WPF view that loads a saved order strategy, a comma-separated list of symbols and quantities
 * stored in an ini file under a strategy GUID, into a grid of SymbolItem rows, and hands order,
 * cancel, resend and chase actions to StrategyOrderViewModel. The strategy GUID arrives by one of
 * several routes: SetNewTabParameter, SetSettingString restoring a saved layout, SetOpenParameter,
 * or an AddNewTab message on the event channel; each then calls LoadStrategy. The view listens on
 * an event platform fetched per channel GUID and on the framework group
 * "StrategySetting.UpdateAccount", and Dispose releases both along with the view model's service
 * events. The constructor has to run first because it takes the view model from DataContext and
 * sets the static ini paths in Common that LoadStrategy reads.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Common;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Predefine.Utilities;
using StrategyOrder.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace StrategyOrder.Views
{
    public partial class StrategyOrderView : UserControl, IMasterWidget, IDisposable, IChannelObject, IWidget, IAddNewTabWidget, IMasterOpenWidget
    {
        /// <summary>
        /// Stays null until SetMdiWindow is called, which is why LoadStrategy and
        /// UserControl_Loaded test it before use.
        /// </summary>
        private IMdiWindow mdiWindow;

        public IMdiWindow MdiWindow
        {
            get
            {
                return mdiWindow;
            }
        }

        /// <summary>
        /// 消息通道Guid
        /// </summary>
        public Guid channel = Guid.Empty;

        /// <summary>
        /// 常用日志输出
        /// </summary>
        private readonly ICommonLogs commonLogs = StrategyOrderModule.CommonLogs;

        public IEventPlatformFactory eventPlatformFactory;
        private IEventPlatform eventPlatform;
        public IGobalSetting gobalSetting;
        private StrategyOrderViewModel viewModel;

        /// <summary>
        /// Empty until GetOrderGuid generates one or a saved setting restores it; once non-empty,
        /// LoadStrategy requests the strategy report and may disable the order button.
        /// </summary>
        public string OrderGuid = "";
        /// <summary>
        /// Used as the ini section name for every value LoadStrategy reads, and as the saved
        /// identity in GetSettingString.
        /// </summary>
        public string StrategyGuid = "";

        public StrategyOrderView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            this.InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            this.gobalSetting = gobalSetting;
            // The view model comes from the DataContext set in XAML; every later use assumes this
            // cast succeeded.
            viewModel = this.DataContext as StrategyOrderViewModel;
            viewModel.view = this;
            viewModel.SetServiceEvents();
            // The grid is bound directly to the view model's collection, so rows added or cleared
            // there show up without further wiring.
            dataGrid.ItemsSource = viewModel.symbolItems;

            // The ini files sit in the folder of the entry executable; Common.file is static, so
            // every open view reads the same files.
            FileInfo f = new FileInfo(Assembly.GetEntryAssembly().Location);
            Common.file = f.Directory.FullName + "\\OrderStrategy.ini";
            Common.file_history = f.Directory.FullName + "\\OrderStrategyHistory.ini";

            // This registration is what makes the framework call OnFrameworkMessageEx for the
            // account-update group; Dispose undoes it.
            I4Framework.Func.RegisterMessage(this, "StrategySetting.UpdateAccount");
        }

        public void Dispose()
        {
            I4Framework.Func.UnRegisterAllMessage(this);
            viewModel.UnSetServiceEvents();
            if (this.eventPlatform != null)
            {
                this.eventPlatform.Unsubscribe(this.OnEventPlatformMessage);
            }
        }

        /// <summary>
        ///  设置MDI窗口
        /// </summary>
        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
            // A strategy may already have been restored before the window was attached, so the
            // search mask is hidden at once instead of waiting for LoadStrategy.
            if (!string.IsNullOrEmpty(this.StrategyGuid))
            {
                this.mdiWindow.HideSearchMask();
            }
        }


        /// <summary>
        /// 获取通讯频道
        /// </summary>
        public Guid GetChannelId()
        {
            return this.channel;
        }

        /// <summary>
        ///  设置通讯频道
        /// </summary>
        public void SetChannelId(Guid channel)
        {
            // The handler is removed from the old channel's platform first, so after switching
            // only the new channel delivers messages to this view.
            if (this.eventPlatform != null)
            {
                this.eventPlatform.Unsubscribe(this.OnEventPlatformMessage);
            }

            this.channel = channel;
            this.eventPlatform = this.eventPlatformFactory.FetchEventPlatform(this.channel.ToString());
            this.eventPlatform.Subscribe(this.OnEventPlatformMessage);
        }

        /// <summary>
        /// 新增一个窗口
        /// </summary>
        /// <param name="mdiWindow">提供创建标签的接口</param>
        public void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
            // Only a string parameter is taken, as a strategy GUID; any other type is ignored.
            switch (parameter)
            {
                case string strategyGuid:
                    this.StrategyGuid = strategyGuid;
                    LoadStrategy();
                    break;
            }
        }

        string IMasterWidget.GetSettingString()
        {
            // With no strategy loaded the result stays empty, so an empty tab saves nothing; any
            // exception is logged and an empty string returned.
            string res = "";
            try
            {
                if (!string.IsNullOrEmpty(this.StrategyGuid))
                {
                    res = new JObject()
                    {
                        ["StrategyGuid"] = this.StrategyGuid,
                        ["Tag"] = this.Tag.ToString(),
                        ["OrderGuid"] = this.OrderGuid
                    }.ToString(Formatting.None);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
            return res;
        }
        void IMasterWidget.SetSettingString(string setting)
        {
            try
            {
                // JSON that is not an object yields null and the call returns without loading; a
                // missing key leaves the current value unchanged.
                var jobj = JsonConvert.DeserializeObject(setting) as JObject;
                if (jobj == null)
                {
                    return;
                }

                if (jobj[nameof(StrategyGuid)] != null)
                {
                    this.StrategyGuid = jobj[nameof(StrategyGuid)].ToString();
                }
                if (jobj[nameof(OrderGuid)] != null)
                {
                    this.OrderGuid = jobj[nameof(OrderGuid)].ToString();
                }
                // The saved "Tag" is not read back; LoadStrategy sets Tag again from the ini Name.
                LoadStrategy();
            }
            catch (Exception ex)
            {
                this.commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 消息通道回调接口
        /// </summary>
        /// <param name="obj"></param>
        private void OnEventPlatformMessage(object obj)
        {
            // Messages for other channel GUIDs are dropped, and of the channel kinds only
            // AddNewTab is handled.
            if (obj is EventPlatformArgs eventPlatformArgs && eventPlatformArgs.Guid == this.channel)
            {
                switch (eventPlatformArgs.EventPlatformChannel)
                {
                    case EventPlatformChannelEnum.AddNewTab:
                        if (eventPlatformArgs is AddNewTabEventPlatformArgs args)
                        {
                            switch (args.Args)
                            {
                                case string strategyGuid:
                                    // A view without a strategy takes the GUID itself; a view
                                    // already showing one asks the MDI window to add a tab,
                                    // passing the GUID on.
                                    if (string.IsNullOrEmpty(this.StrategyGuid))
                                    {
                                        this.StrategyGuid = strategyGuid;
                                        LoadStrategy();
                                    }
                                    else
                                    {
                                        this.mdiWindow.AddTab(strategyGuid,"", true);
                                    }
                                    break;
                            }
                        }
                        break;
                }
            }
        }

        private void LoadStrategy()
        {
            // The clear is queued on the dispatcher ahead of the row additions below; with equal
            // Normal priority the dispatcher runs it first, so old rows never mix with new ones.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(()=> { viewModel.symbolItems.Clear(); }));

            viewModel.SelectAll = false;
            if (string.IsNullOrEmpty(this.StrategyGuid))
            {
                return;
            }
            
            // Symbol and Qty are comma-separated lists read with extra arguments; the other keys
            // are single values.
            string Name = TCoreAPI.Util.ReadString(this.StrategyGuid, "Name", "", Common.file);
            string symbol_s = TCoreAPI.Util.ReadString(this.StrategyGuid, "Symbol", "", Common.file, "utf-8", 20480);
            string qty_s = TCoreAPI.Util.ReadString(this.StrategyGuid, "Qty", "", Common.file, "utf-8", 20480);
            string price_type_s = TCoreAPI.Util.ReadString(this.StrategyGuid, "PriceType", "", Common.file);
            string enable_sliced_s = TCoreAPI.Util.ReadString(this.StrategyGuid, "Sliced", "", Common.file);
            string setqty_s = TCoreAPI.Util.ReadString(this.StrategyGuid, "SetQty", "", Common.file);
            // Without a name or a symbol list, the method returns with the grid left empty by the
            // queued clear.
            if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(symbol_s))
            {
                return;
            }

            int price_type = 0;
            // An unparsable price type leaves 0, since TryParse writes 0 on failure.
            int.TryParse(price_type_s, out price_type);

            int setqty = 1;
            // TryParse writes 0 on failure, so the default of 1 is set again here to keep the
            // multiplier from zeroing every quantity.
            if (!int.TryParse(setqty_s, out setqty))
            {
                setqty = 1;
            }
            bool enable_sliced = enable_sliced_s == "1" ? true : false;

            // Example: Symbol "A,B,C", Qty "2,5,1" and SetQty 3 give rows with quantities 6, 15
            // and 3.
            string[] symbol_ss = symbol_s.Split(',');
            string[] qty_ss = qty_s.Split(',');

            // When the two lists differ in length no rows are created, but Tag and the button
            // state below are still updated.
            if (symbol_ss.Length == qty_ss.Length)
            {
                for (int i = 0; i < symbol_ss.Length; i++)
                {
                    string symbol = symbol_ss[i];
                    string qty_s1 = qty_ss[i];
                    int qty = 1;
                    // An unparsable entry makes TryParse write 0, so that row gets quantity 0
                    // whatever SetQty is.
                    int.TryParse(qty_s1, out qty);

                    qty *= setqty;

                    // Symbols already in list_sub_symbol are skipped here and get no row.
                    if (!viewModel.list_sub_symbol.Contains(symbol))
                    {
                        // Rows are built on the UI thread because symbolItems is bound to the
                        // grid; symbol and qty are declared inside the loop, so each queued lambda
                        // keeps its own values.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            if (this.mdiWindow != null)
                            {
                                this.mdiWindow.HideSearchMask();
                            }
                            try
                            {
                                SymbolItem symbolItem = new SymbolItem(this, this.StrategyGuid, symbol, qty, price_type, enable_sliced);
                                // The dictionary is keyed by symbol, so a repeated symbol
                                // overwrites the earlier entry while both rows stay in the
                                // collection.
                                viewModel.dict_symbol_item[symbol] = symbolItem;
                                viewModel.symbolItems.Add(symbolItem);
                                viewModel.SubSymbol(symbol);

                                // The report query is sent once the row count reaches the number
                                // of listed symbols, normally after the last row; if any symbol
                                // was skipped the count never reaches it and no query is sent.
                                if (viewModel.symbolItems.Count == symbol_ss.Length && !string.IsNullOrEmpty(OrderGuid))
                                {
                                    viewModel.TradeAPI.QueryStrategyReport(this.StrategyGuid, OrderGuid, viewModel.GetHashCode().ToString());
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

            if (!string.IsNullOrEmpty(Name))
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    // Tag becomes the strategy name, which GetSettingString later saves.
                    this.Tag = Name;
                }));
            }

            // An existing order GUID together with the history file disables the order button.
            if (!string.IsNullOrEmpty(OrderGuid) && File.Exists(Common.file_history))
            {
                viewModel.EnableButton = false;
            }
        }

        /// <summary>
        ///  初始化参数
        /// </summary>
        void IMasterOpenWidget.SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            // Setting the channel here means UserControl_Loaded will not look one up with
            // TryGetChannel, since it only does so while the channel is Empty.
            this.channel = openWidgetEventPlatformArgs.Guid;
            if (!string.IsNullOrEmpty(openWidgetEventPlatformArgs.Param))
            {
                var jobj = JsonConvert.DeserializeObject(openWidgetEventPlatformArgs.Param);
                if (jobj != null && jobj is JObject jObject && jObject[nameof(StrategyGuid)] != null)
                {
                    this.StrategyGuid = jObject[nameof(StrategyGuid)].ToString();
                    LoadStrategy();
                }
            }
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a view that got no channel from SetOpenParameter or SetChannelId looks one up
            // and subscribes.
            if (channel == Guid.Empty)
            {
                SetChannelId(this.TryGetChannel());
            }

            viewModel.OnAccountUpdate();

            // With no strategy chosen, the search mask is shown so the user can pick one.
            if (string.IsNullOrEmpty(this.StrategyGuid) && this.mdiWindow != null)
            {
                this.mdiWindow.ShowSearchMask();
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // Each row button's Tag carries its SymbolItem; the one symbol is wrapped in a
                // list for the same CancelOrder call used for batches.
                if (button.Tag is SymbolItem item)
                {
                    List<string> symbols = new List<string>();
                    symbols.Add(item.Symbol);
                    viewModel.CancelOrder(symbols);
                }
            }
        }

        private void btn_resend_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // Same pattern as cancel, but ResendOrder takes the row objects rather than
                // symbols.
                if (button.Tag is SymbolItem item)
                {
                    List<SymbolItem> symbolItems = new List<SymbolItem>();
                    symbolItems.Add(item);
                    viewModel.ResendOrder(symbolItems);
                }
            }
        }

        private void btn_chase_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // Chase goes through the same single-element list path as cancel.
                if (button.Tag is SymbolItem item)
                {
                    List<string> symbols = new List<string>();
                    symbols.Add(item.Symbol);
                    viewModel.ChaseOrder(symbols);
                }
            }
        }

        /// <summary>
        /// Both branches recompute EnableButton as "any selected row with ExecType -1". SelectAll
        /// becomes true only on a check that leaves every row selected, for example checking the
        /// third of three rows when the other two are already selected; any uncheck clears it.
        /// </summary>
        private void checkBox_selected_Click(object sender, RoutedEventArgs e)
        {
            //选中？
            if (sender is CheckBox checkBox && checkBox.IsChecked == true)
            {
                //是否可以报单？
                bool enableBtn = false;
                foreach (var item in viewModel.symbolItems)
                {
                    if (item.Selected && item.ExecType == -1)
                    {
                        enableBtn = true;
                        break;
                    }
                }
                viewModel.EnableButton = enableBtn;

                //是否需要选择全选复选框
                bool selectAll = true;

                foreach (var item in viewModel.symbolItems)
                {
                    if (!item.Selected)
                    {
                        selectAll = false;
                        break;
                    }
                }
                viewModel.SelectAll = selectAll;
            }
            else
            {
                //是否可以报单？
                bool enableBtn = false;
                foreach (var item in viewModel.symbolItems)
                {
                    if (item.Selected && item.ExecType == -1)
                    {
                        enableBtn = true;
                        break;
                    }
                }
                viewModel.EnableButton = enableBtn;
                viewModel.SelectAll = false;
            }
        }

        private void checkBox_selectAll_Click(object sender, RoutedEventArgs e)
        {
            // viewModel.SelectAll is read as the new state of the select-all box, and every row is
            // then set to match it.
            if (viewModel.SelectAll)
            {
                foreach (var item in viewModel.symbolItems)
                {
                    item.Selected = true;
                }
                //是否可以报单？
                bool enableBtn = false;
                foreach (var item in viewModel.symbolItems)
                {
                    if (item.Selected && item.ExecType == -1)
                    {
                        enableBtn = true;
                        break;
                    }
                }
                viewModel.EnableButton = enableBtn;
            }
            else
            {
                foreach (var item in viewModel.symbolItems)
                {
                    item.Selected = false;
                }
                // With nothing selected no row can be sent, so the button is disabled without
                // scanning.
                viewModel.EnableButton = false;
            }
        }

        private void btn_order_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in viewModel.symbolItems)
            {
                if (item.Selected)
                {
                    // One selected row with no time-in-force options or no chosen index shows the
                    // login/account dialog and stops the whole send, so no row is sent.
                    if (item.ListTimeInForce.Count == 0 || item.TimeInForceIndex < 0)
                    {
                        new TCoreAPI.DialogWindow(false)
                        {
                            Owner = Window.GetWindow(this),
                            txtBlock1 = { Text = I4Framework.Func.GetResource("StrategyMonitor.NoAccount", "请登录并设定下单帐号").ToString() },
                            btn_no = { Visibility = Visibility.Collapsed }
                        }.ShowDialog();
                        return;
                    }
                }
            }

            var btn = sender as Button;
            // The button's Tag gives the action name (Send, Cancel or Chase) passed
            // to the view model.
            viewModel.SendOrder(btn.Tag.ToString());
        }

        public void GetOrderGuid()
        {
            // A GUID is generated only once per view: for example, hash code 12345678 at 09:30:05
            // gives "12345678093005"; the button is disabled at the same moment.
            if (string.IsNullOrEmpty(OrderGuid))
            {
                OrderGuid = this.GetHashCode() + DateTime.Now.ToString("HHmmss");
                viewModel.EnableButton = false;
            }
        }

        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            // Only the account-update group is handled; each row refreshes its own account through
            // UpdateAccount.
            if (Group.ToString() == "StrategySetting.UpdateAccount")
            {
                foreach (var item in viewModel.symbolItems)
                {
                    item.UpdateAccount();
                }
            }
        }

    }
}
