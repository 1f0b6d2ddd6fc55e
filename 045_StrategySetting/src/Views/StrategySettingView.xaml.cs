/*
 * Shows the order strategies saved in an INI file next to the entry assembly as rows of a data
 * grid, and lets the user add, open and delete them. The constructor binds the grid to the view
 * model's strategyItems and stores the file path in the shared Common.file. On load, the control
 * picks a channel, subscribes to its event platform and rebuilds every row from the file. An
 * AddNewTab message on that channel that carries a StrategyGuid appends that one section as a row.
 * Symbol subscriptions for the rows are passed to the view model on separate threads.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Predefine.Utilities;
using StrategySetting.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using TCoreAPI;

namespace StrategySetting.Views
{
    public partial class StrategySettingView : UserControl, IMasterWidget, IDisposable
    {
        /// <summary>
        /// Set through SetMdiWindow and passed as From when the symbol picker is requested.
        /// </summary>
        private IMdiWindow mdiWindow;
        public IMdiWindow MdiWindow
        {
            get { return mdiWindow; }
        }

        /// <summary>
        /// Used to get the platform for this control's own channel and, separately, the OpenWidget
        /// platform that the buttons publish to.
        /// </summary>
        public IEventPlatformFactory eventPlatformFactory;
        /// <summary>
        /// The platform for the current channel; null until SetChannelId runs, which is why Dispose
        /// checks it.
        /// </summary>
        private IEventPlatform eventPlatform;
        public IGobalSetting gobalSetting;

        private StrategySettingViewModel viewModel;
        /// <summary>
        /// Stays Guid.Empty until SetChannelId is called, either by the host or by
        /// UserControl_Loaded. Incoming messages are accepted only when their Guid equals this
        /// value.
        /// </summary>
        public Guid channel = Guid.Empty;
        private readonly ICommonLogs commonLogs = StrategySettingModule.CommonLogs;
        public StrategySettingView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            // InitializeComponent must leave DataContext set to a StrategySettingViewModel;
            // otherwise the cast yields null and the next line throws.
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            this.gobalSetting = gobalSetting;

            viewModel = this.DataContext as StrategySettingViewModel;
            // Gives the view model a reference back to this view before its service events are
            // hooked up.
            viewModel.view = this;
            viewModel.SetServiceEvents();
            // The grid shows the view model's collection directly, so every Add, Remove or Clear
            // on strategyItems appears in the grid.
            this.dataGrid.ItemsSource = viewModel.strategyItems;
            FileInfo exefile = new FileInfo(Assembly.GetEntryAssembly().Location);
            // Common.file is static, so every instance of this view, and any other code that reads
            // Common.file, uses this same path.
            Common.file = exefile.Directory.FullName + "\\OrderStrategy.ini";
        }

        /// <summary>
        /// Steps: drop framework message registrations, ask the view model on a background thread
        /// to unsubscribe every symbol (null item), detach the view model's service events, and
        /// finally leave the channel's event platform if one was joined.
        /// </summary>
        public void Dispose()
        {
            I4Framework.Func.UnRegisterAllMessage(this);
            UnSubSymbols();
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

        public Guid GetChannelId()
        {
            return channel;
        }

        /// <summary>
        /// Unsubscribes from the previous platform first, so the handler never stays attached to
        /// two channels. The new platform is looked up by the Guid's string form.
        /// </summary>
        public void SetChannelId(Guid channel)
        {
            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }
            this.channel = channel;
            eventPlatform = eventPlatformFactory.FetchEventPlatform(this.channel.ToString());
            eventPlatform.Subscribe(OnEventPlatformMessage);
        }

        public void SetNewTabParameter(IMdiWindow mdiWindow, object parameter) { }

        /// <summary>
        /// Nothing is saved for this widget's layout, and SetSettingString ignores its input.
        /// </summary>
        string IMasterWidget.GetSettingString()
        {
            return "";
        }

        void IMasterWidget.SetSettingString(string setting)
        {

        }

        /// <summary>
        /// Asks for the symbol picker to be opened as a topmost widget. The request carries this
        /// control's channel as its Guid, and StrategyMode "1" is serialized as compact JSON in
        /// Param.
        /// </summary>
        private void btn_newStrategy_Click(object sender, RoutedEventArgs e)
        {
            OpenAddNewTabWidgetEventPlatformArgs platformArgs = new OpenAddNewTabWidgetEventPlatformArgs(this, channel);
            // The request goes to the OpenWidget channel, on which 042 opens 010's symbol picker
            // on this view's channel; the picker's saved basket comes back as AddNewTab below.
            platformArgs.SetChannel(EventPlatformChannelEnum.OpenWidget);
            platformArgs.Args = MenuGroupItems.ItemWidget_SymbolPicker;
            platformArgs.IsTopmost = true;
            platformArgs.From = mdiWindow;

            JObject obj = new JObject();
            obj["StrategyMode"] = "1"; //0:查看模式，1：新增模式，2：编辑模式
            platformArgs.Param = obj.ToString(Newtonsoft.Json.Formatting.None);

            // Published on the OpenWidget platform, not on this control's own channel platform
            // held in the eventPlatform field.
            IEventPlatform eventPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.OpenWidget);
            eventPlatform.Publish(platformArgs);
        }


        /// <summary>
        /// Ignores anything that is not an EventPlatformArgs or that belongs to another channel.
        /// Within this channel only AddNewTab is handled, and only when its JSON Args has a
        /// StrategyGuid. Any exception, such as Args that is not a JSON object (the cast gives null
        /// and the indexer throws), is logged and not rethrown.
        /// </summary>
        private void OnEventPlatformMessage(object obj)
        {
            try
            {
                EventPlatformArgs eventArgs = obj as EventPlatformArgs;
                if (eventArgs != null && eventArgs.Guid == this.channel)
                {
                    EventPlatformChannelEnum channel = eventArgs.EventPlatformChannel;
                    switch (channel)
                    {
                        case EventPlatformChannelEnum.AddNewTab:    //添加smallwin关闭后消息
                            if (eventArgs is Puzzle.Predefine.Domains.AddNewTabEventPlatformArgs addNewTabEventArgs)
                            {
                                JObject param = JsonConvert.DeserializeObject(addNewTabEventArgs.Args.ToString()) as JObject;
                                if (param["StrategyGuid"] != null)
                                {
                                    string StrategyGuid = param["StrategyGuid"].ToString();
                                    // Adds just this one section as a row; a message without
                                    // StrategyGuid changes nothing.
                                    UpdateOrderStrategy(StrategyGuid);
                                }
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

        /// <summary>
        /// 更新预设单
        /// </summary>
        /// <param name="StrategyGuid">策略guid</param>
        private void UpdateOrderStrategy(string StrategyGuid = "")
        {
            // Does nothing when the INI file does not exist, so the current rows stay as they are.
            // With a guid, it appends one row for that section; with the default empty guid, it
            // rebuilds the whole list.
            if (File.Exists(Common.file))
            {
                if (!string.IsNullOrEmpty(StrategyGuid))
                {
                    string id = StrategyGuid;
                    // A missing section gives null and nothing is added. Only the six known keys
                    // are read, and other keys are ignored.
                    string[] keys = Util.ReadKeys(id, Common.file);
                    if (keys != null)
                    {
                        string Name = "";
                        string Symbol = "";
                        string Qty = "";
                        string SetQty = "";
                        string PriceType = "";
                        string Sliced = "";
                        foreach (string key in keys)
                        {
                            if (key == "Name")
                                Name = Util.ReadString(id, key, "", Common.file, "utf-8", 1024);
                            else if (key == "Symbol")
                                Symbol = Util.ReadString(id, key, "", Common.file, "utf-8", 1024);
                            else if (key == "Qty")
                                Qty = Util.ReadString(id, key, "", Common.file, "utf-8", 1024);
                            else if (key == "SetQty")
                                SetQty = Util.ReadString(id, key, "", Common.file, "utf-8", 1024);
                            else if (key == "PriceType")
                                PriceType = Util.ReadString(id, key, "", Common.file, "utf-8", 1024);
                            else if (key == "Sliced")
                                Sliced = Util.ReadString(id, key, "", Common.file, "utf-8", 1024);
                        }

                        // A section lacking a non-empty Name, Symbol or Qty is skipped without any
                        // message.
                        if (!string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Symbol) && !string.IsNullOrEmpty(Qty))
                        {
                            int iSetQty = 1;
                            // TryParse sets 0 when parsing fails, so this reset is what gives the
                            // default of 1. A numeric SetQty is kept as written: "3" gives 3 and
                            // "0" stays 0.
                            if (!int.TryParse(SetQty, out iSetQty))
                            {
                                iSetQty = 1;
                            }
                            int iPriceType = 0;
                            // A missing or non-numeric PriceType leaves 0.
                            int.TryParse(PriceType, out iPriceType);
                            StrategyItem item = new StrategyItem(viewModel, id, Name, Symbol, Qty, iSetQty, iPriceType, Sliced);
                            // 更新UI界面
                            this.Dispatcher.BeginInvoke(
                            DispatcherPriority.Normal,
                            new System.Threading.ThreadStart(() =>
                            {
                                // Queued to the UI dispatcher because the message can arrive on
                                // another thread, and strategyItems is bound to the grid.
                                viewModel.strategyItems.Add(item);
                                SubSymbols(item);
                            }));
                        }
                    }
                }
                else
                {
                    // A full reload releases all symbol subscriptions (null item) and empties the
                    // list before reading, so repeated Loaded events do not duplicate rows.
                    UnSubSymbols();
                    viewModel.strategyItems.Clear();
                    string[] ids = Util.ReadSections(Common.file);
                    if (ids != null)
                    {
                        foreach (string id in ids)
                        {
                            // The ACCOUNT section holds account settings, not a strategy, so it
                            // never becomes a row.
                            if (id == "ACCOUNT") continue;
                            string[] keys = Util.ReadKeys(id, Common.file);
                            if (keys != null)
                            {
                                string Name = "";
                                string Symbol = "";
                                string Qty = "";
                                string SetQty = "";
                                string PriceType = "";
                                string Sliced = "";
                                foreach (string key in keys)
                                {
                                    if (key == "Name")
                                        Name = Util.ReadString(id, key, "", Common.file, "utf-8", 1024);
                                    else if (key == "Symbol")
                                        Symbol = Util.ReadString(id, key, "", Common.file, "utf-8", 20480);
                                    else if (key == "Qty")
                                        Qty = Util.ReadString(id, key, "", Common.file, "utf-8", 20480);
                                    else if (key == "SetQty")
                                        SetQty = Util.ReadString(id, key, "", Common.file, "utf-8", 1024);
                                    else if (key == "PriceType")
                                        PriceType = Util.ReadString(id, key, "", Common.file, "utf-8", 1024);
                                    else if (key == "Sliced")
                                        Sliced = Util.ReadString(id, key, "", Common.file, "utf-8", 1024);
                                }

                                if (!string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Symbol) && !string.IsNullOrEmpty(Qty))
                                {
                                    int iSetQty = 1;
                                    // On this path both failures give 1: a non-numeric "x" parses
                                    // to 0 and is then raised, and "-2" is also raised to 1.
                                    int.TryParse(SetQty, out iSetQty);
                                    if (iSetQty <= 0)
                                    {
                                        iSetQty = 1;
                                    }
                                    int iPriceType = 0;
                                    int.TryParse(PriceType, out iPriceType);
                                    StrategyItem item = new StrategyItem(viewModel, id, Name, Symbol, Qty, iSetQty, iPriceType, Sliced);
                                    // Added directly, without the dispatcher, because this path
                                    // runs from UserControl_Loaded on the UI thread.
                                    viewModel.strategyItems.Add(item);
                                    SubSymbols(item);

                                }
                            }
                        }
                    }
                }

            }

        }


        /// <summary>
        /// Starts a new thread for each call so the caller does not wait on the view model's
        /// subscription work. The calls are not awaited, and nothing here orders them against each
        /// other.
        /// </summary>
        private void SubSymbols(StrategyItem item = null)
        {
            Thread thread = new Thread(new System.Threading.ThreadStart(() =>
            {
                viewModel.SubSymbols(item);
            }));
            thread.Start();
        }

        /// <summary>
        /// Same threading as SubSymbols; a null item is what Dispose and the full reload pass.
        /// </summary>
        private void UnSubSymbols(StrategyItem item = null)
        {
            Thread thread = new Thread(new System.Threading.ThreadStart(() =>
            {
                viewModel.UnSubSymbols(item);
            }));
            thread.Start();
        }

        /// <summary>
        /// Each row's button carries its StrategyItem in Tag. The request goes out with Guid.Empty
        /// rather than this control's channel, AddNewWindow false, and the strategy's Guid as JSON
        /// in Param.
        /// </summary>
        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag != null)
            {
                if (btn.Tag is StrategyItem item)
                {
                    //打开预设单
                    OpenWidgetEventPlatformArgs platformArgs = new OpenWidgetEventPlatformArgs(this, Guid.Empty);
                    JObject obj = new JObject();
                    obj["StrategyGuid"] = item.Guid;
                    platformArgs.Param = obj.ToString(Newtonsoft.Json.Formatting.None);
                    platformArgs.Args = MenuGroupItems.ItemWidget_StrategyOrder;
                    platformArgs.SetChannel(EventPlatformChannelEnum.OpenWidget);
                    platformArgs.AddNewWindow = false;

                    IEventPlatform eventPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.OpenWidget);
                    eventPlatform.Publish(platformArgs);
                }
            }
        }


        /// <summary>
        /// Joins a channel only if the host has not already set one, then rebuilds the rows from
        /// the file and has the view model refresh its accounts.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (channel == Guid.Empty)
            {
                SetChannelId(this.TryGetChannel());
            }
            UpdateOrderStrategy();
            viewModel.OnAccountUpdate();
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag != null)
            {
                if (btn.Tag is StrategyItem item)
                {
                    // The prompt text comes from the resource key, with the Chinese text as
                    // fallback, and [NAME] is replaced by the strategy's name.
                    DialogWindow diaWin = new DialogWindow(false);
                    diaWin.txtBlock1.Text = $"{I4Framework.Func.GetResource("StrategySetting.DeleteConfirm", "是否确定删除策略：[NAME]？")}".ToString().Replace("[NAME]", item.Name);
                    diaWin.btn_ok.Content = $"{I4Framework.Func.GetResource("StrategySetting.Delete", "删除")}".ToString();
                    diaWin.Owner = Window.GetWindow(this);
                    diaWin.ShowDialog();
                    // ShowDialog blocks until the dialog closes. Only an explicit true result
                    // deletes anything; null or false leaves both the file and the grid unchanged.
                    if (diaWin.DialogResult != null && diaWin.DialogResult == true)
                    {
                        // Writes the strategy's section with a null key and value before the row
                        // is removed from the bound collection.
                        Util.WriteString(item.Guid, null, null, Common.file);
                        viewModel.strategyItems.Remove(item);
                    }
                }
            }
        }


        //打开帐户设置
        private void btn_account_Click(object sender, RoutedEventArgs e)
        {
            // Modal window sharing this view's view model, so account changes made there are seen
            // here.
            AccountSettingWindow window = new AccountSettingWindow(viewModel);
            window.Owner = Window.GetWindow(this);
            window.ShowDialog();
        }

        private void btn_slicedSetting_Click(object sender, RoutedEventArgs e)
        {
            // Publishes the topic only when the module has a quote service; otherwise the click
            // does nothing.
            if ((StrategySettingModule.QuoteService != null))
            {
                StrategySettingModule.QuoteService.TopicPublish("App_ShowSlicedSettingWindow", 0, "");
            }
        }

        private void intUpDown_qty_KeyDown(object sender, KeyEventArgs e)
        {

        }
    }
}
