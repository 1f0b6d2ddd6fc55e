/*
 * Hosts the symbol picker. It has a class pane of shared stock, futures and option class view
 * models, a symbol list or option grid chosen by the selected class's type, and a strategy grid
 * backed by a static collection. Event-platform messages with this view's channel id drive it.
 * Exchange and class notices are answered by re-publishing what OnOpenParameter stored, so
 * OnOpenParameter has to run before they arrive for the answers to carry anything. OK either
 * writes the strategy to OrderStrategy.ini next to the entry assembly and requests a tab keyed by
 * its GUID, or publishes the chosen add type.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using SymbolPicker.DataStruct;
using SymbolPicker.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;
using Xceed.Wpf.Toolkit;

namespace SymbolPicker.Views
{
    public partial class SymbolInfoPickerView : BaseUserControl
    {
        /// <summary>
        /// Static, so every picker instance shares one strategy list; each new picker clears it in
        /// its constructor, emptying any grid another open picker shows.
        /// </summary>
        public static ObservableCollection<StrategyItem> strategyItems = new ObservableCollection<StrategyItem>();
        /// <summary>
        /// The class pane's tabs: the stock, futures and option class pickers' view models, made
        /// by the first picker and shared by all, like the basket, so they stay subscribed once.
        /// </summary>
        private static ClassTypePickerBaseViewModel[] classTypePickers;
        /// <summary>
        /// Filled by OnOpenParameter from the symbol the picker was opened on; while null, the
        /// exchange and class notices go unanswered.
        /// </summary>
        private ExchangeInfo openWidgetExchangeInfo = null;
        private ClassTypeInfo openWidgetClassTypeInfo = null;
        /// <summary>
        /// Section name under which SaveStrategy writes this picker's strategy; the AddNewTab
        /// request carries the same value so the strategy can be found again.
        /// </summary>
        private string strategy_guid = "";

        public SymbolInfoPickerView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;

            // A fresh GUID per picker means each picker saves into its own ini section rather than
            // overwriting another's.
            strategy_guid = Guid.NewGuid().ToString();
            strategyItems.Clear();
            dataGrid_strategy.ItemsSource = strategyItems;

            // The ?? keeps the first set of class view models, so later pickers reuse them instead
            // of creating new ones.
            classTypePickers = classTypePickers ?? new ClassTypePickerBaseViewModel[]
            {
                new StocksClassTypeInfoPickerViewModel(SymbolPickerModule.SymbolInfoService),
                new FuturesClassTypeInfoPickerViewModel(SymbolPickerModule.SymbolInfoService),
                new OptionsClassTypeInfoPickerViewModel(SymbolPickerModule.SymbolInfoService)
            };
            PART_ClassType.ItemsSource = classTypePickers;
        }

        protected override void OnEventPlatformMessage(object message)
        {
            // Messages this view published itself, and messages carrying another channel id, are
            // ignored, so several pickers can share the event platform without reacting to each
            // other.
            if (message is EventPlatformArgs _EventPlatformArgs && _EventPlatformArgs.Sender != this && _EventPlatformArgs.Guid == GetChannelId())
            {
                switch (_EventPlatformArgs.EventPlatformChannel)
                {
                    case EventPlatformChannelEnum.EventPlatformChannel_SymbolInfoPicker:
                        if (_EventPlatformArgs.Sender is StockAndFuturesSymbolInfoPickerView)
                        {
                            if ((_EventPlatformArgs.Args is SymbolInfoBase))
                            {
                                if (grid_strategy.Visibility == Visibility.Visible)
                                {
                                    // Strategy mode: the row is requested asynchronously as an Add
                                    // on the SystemOrderStrategy channel. The null event args are
                                    // unused by btn_add_Click.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        btn_add_Click(btn_add, null);
                                    }));
                                }
                                else
                                {
                                    // Outside strategy mode, the OK button's Click event is raised
                                    // synchronously, as if the user had pressed OK.
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        PART_OKButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                    }));
                                }
                            }
                        }
                        break;
                    case EventPlatformChannelEnum.EventPlatformChannel_ExchangeInfoPickerView:
                        //收到交易所信息
                        if (openWidgetExchangeInfo != null)
                        {
                            // Answers the exchange notice by publishing the opened symbol's
                            // exchange on the ClassTypeInfoList channel.
                            EventPlatformArgs _EventPlatformArgs1 = new EventPlatformArgs(this, GetChannelId());
                            _EventPlatformArgs1.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_ClassTypeInfoList);
                            _EventPlatformArgs1.Args = openWidgetExchangeInfo;
                            eventPlatform.Publish(_EventPlatformArgs1);
                        }
                        break;

                    case EventPlatformChannelEnum.EventPlatformChannel_ClassTypeInfoPickerView:
                        //收到类别信息
                        if (openWidgetClassTypeInfo != null)
                        {
                            // Likewise, a class notice is answered with the opened class on the
                            // SymbolInfoList channel.
                            EventPlatformArgs _EventPlatformArgs1 = new EventPlatformArgs(this, GetChannelId());
                            _EventPlatformArgs1.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_SymbolInfoList);
                            _EventPlatformArgs1.Args = openWidgetClassTypeInfo;
                            eventPlatform.Publish(_EventPlatformArgs1);
                        }
                        break;

                    case EventPlatformChannelEnum.RequestClassInfo:
                        // The symbol lists ask for their class as they load: they get the class of
                        // the symbol the picker was opened on, which is shown at once.
                        AnswerClassInfo();
                        break;

                    case EventPlatformChannelEnum.EventPlatformChannel_SymbolInfoList:
                        //當收到消息為ClassTypeInfo時，顯示border
                        if (_EventPlatformArgs.Args is ClassTypeInfo classInfo)
                        {
                            ShowSymbolList(classInfo);

                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Hands the symbol lists the picker's class, when it has one, and shows the list for its
        /// type.
        /// </summary>
        private void AnswerClassInfo()
        {
            // With no class stored, neither the response nor the list switch happens, and every
            // pane keeps its current visibility.
            if (openWidgetClassTypeInfo != null)
            {
                EventPlatformArgs response = new EventPlatformArgs(this, GetChannelId());
                response.SetChannel(EventPlatformChannelEnum.ClassInfoResponse);
                response.Args = openWidgetClassTypeInfo;
                eventPlatform.Publish(response);
                ShowSymbolList(openWidgetClassTypeInfo);
            }
        }

        /// <summary>
        /// A class chosen in the class pane becomes the picker's class; an exchange node chooses
        /// none.
        /// </summary>
        private void ClassType_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if ((e.NewValue as SymbolInfoTreeViewItemModel)?.Info is ClassTypeInfo classInfo)
            {
                openWidgetClassTypeInfo = classInfo;
                AnswerClassInfo();
            }
        }

        /// <summary>
        /// Shows the symbol list for stocks and futures or the option grid for options.
        /// </summary>
        private void ShowSymbolList(ClassTypeInfo classInfo)
        {
            // Invoke runs the visibility changes on the view's dispatcher and waits for them, so
            // callers on other threads can use it.
            Dispatcher.Invoke(new Action(() =>
            {
                switch (classInfo.SymbolType)
                {
                    case SymbolType.Futures:
                    case SymbolType.Stock:
                        {
                            PART_Stock_Future.Visibility = Visibility.Visible;
                            PART_Option.Visibility = Visibility.Collapsed;
                            stackPanel_addType.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case SymbolType.Options:
                        {
                            PART_Stock_Future.Visibility = Visibility.Collapsed;
                            PART_Option.Visibility = Visibility.Visible;
                            // When StrategyMode is "1" the add-type panel stays hidden for
                            // options; its previous visibility is left unchanged.
                            if (StrategyMode != "1")
                                stackPanel_addType.Visibility = Visibility.Visible;
                            break;
                        }
                    // Any other symbol type hides all three panels.
                    default:
                        {
                            PART_Option.Visibility = Visibility.Collapsed;
                            PART_Stock_Future.Visibility = Visibility.Collapsed;
                            stackPanel_addType.Visibility = Visibility.Collapsed;
                            break;
                        }
                }
            }));
        }

        protected override void OnOpenParameter(SymbolInfoBase symbolInfoBase)
        {
            // Only remembers the exchange and class here; they are published later, when the
            // matching notices or requests arrive.
            openWidgetExchangeInfo = symbolInfoBase.ExchangeInfo;
            openWidgetClassTypeInfo = symbolInfoBase.ClassTypeInfo;
        }

        public void SaveStrategy(string name)
        {
            // The ini file sits in the entry executable's folder, so every picker reads and writes
            // the same file.
            FileInfo _FileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
            var iniPath = _FileInfo.Directory.FullName + "\\OrderStrategy.ini";

            string symbol = "";
            // Symbols and quantities are stored as two parallel comma-joined lists in grid order;
            // for rows A with Qty 2 and B with Qty -1 this gives Symbol "A,B" and Qty "2,-1".
            foreach (StrategyItem item in strategyItems)
            {
                if (symbol.Length > 0)
                {
                    symbol += ",";
                }
                symbol += item.Symbol;
            }

            string qty = "";
            foreach (StrategyItem item in strategyItems)
            {
                if (qty.Length > 0)
                {
                    qty += ",";
                }
                qty += item.Qty;
            }

            // All three keys go under strategy_guid's section, so saving again from the same
            // picker overwrites the earlier values.
            Util.WriteString(strategy_guid, "Name", name, iniPath, "utf-8");
            Util.WriteString(strategy_guid, "Symbol", symbol, iniPath, "utf-8");
            Util.WriteString(strategy_guid, "Qty", qty, iniPath, "utf-8");
        }

        public void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (grid_strategy.Visibility == Visibility.Visible)
                {
                    // An empty strategy or an empty name returns silently, leaving the picker open
                    // with no message.
                    if (strategyItems.Count == 0)
                    {
                        return;
                    }

                    string name = textBox_strategyName.Text;
                    if (string.IsNullOrEmpty(name))
                    {
                        return;
                    }

                    FileInfo _FileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                    var iniPath = _FileInfo.Directory.FullName + "\\OrderStrategy.ini";
                    if (File.Exists(iniPath) == true)
                    {
                        // Scans every saved strategy's Name; a match shows the duplicate-name
                        // dialog and returns before anything is written.
                        string[] sections = Util.ReadSections(iniPath);
                        if (sections != null)
                        {
                            foreach (string section in sections)
                            {
                                string _name = Util.ReadString(section, "Name", "", iniPath, "utf-8", 1024);
                                if (!string.IsNullOrEmpty(_name))
                                {
                                    if (_name == name)
                                    {
                                        DialogWindow window = new DialogWindow(false) { Owner = Window.GetWindow(this), txtBlock1 = { Text = Func.GetResource("StrategySetting.NameDuplicate", "策略名称重复").ToString() }, btn_no = { Visibility = Visibility.Collapsed } };
                                        window.ShowDialog();
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    // Saved before the AddNewTab request is published, so the file already holds
                    // the strategy when the GUID is sent.
                    SaveStrategy(name);

                    AddNewTabEventPlatformArgs _AddNewTabEventPlatformArgs = new AddNewTabEventPlatformArgs(this, GetChannelId());
                    _AddNewTabEventPlatformArgs.SetChannel(EventPlatformChannelEnum.AddNewTab);
                    // The tab request carries only the GUID, as compact JSON such as
                    // {"StrategyGuid":"…"}.
                    JObject _JObject = new JObject();
                    _JObject["StrategyGuid"] = strategy_guid;
                    _AddNewTabEventPlatformArgs.Args = _JObject.ToString(Newtonsoft.Json.Formatting.None);

                    if (eventPlatform != null)
                    {
                        eventPlatform.Publish(_AddNewTabEventPlatformArgs);
                    }
                }
                else
                {
                    FireSymbolSelected();
                }
                // Reached only on success; the early returns above and any exception keep the
                // picker open.
                MdiChildClose(false);
            }
            catch (Exception ex)
            {
                // Exceptions are logged with their stack trace and not rethrown.
                Func.SystemLogger(LogStatus.UnKnown, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }

        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            MdiChildClose(true);
        }

        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            FireSymbolSelected();
        }

        private void FireSymbolSelected()
        {
            //确认选择了下一层标
            EventPlatformArgs _EventPlatformArgs = new EventPlatformArgs(this, GetChannelId());
            _EventPlatformArgs.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_SystemOrderStrategy);
            // The listener receives a two-item list, IsAddNewTab then AddType, in that order.
            List<object> args = new List<object>();
            args.Add(IsAddNewTab);
            args.Add(AddType);
            _EventPlatformArgs.Args = args;
            eventPlatform.Publish(_EventPlatformArgs);
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            int tag = 0;
            // A Tag that does not parse as an int leaves AddType unchanged.
            if (int.TryParse(radioButton.Tag.ToString(), out tag))
            {
                AddType = tag;
            }
        }

        private void btn_addAll_Click(object sender, RoutedEventArgs e)
        {
            EventPlatformArgs _EventPlatformArgs = new EventPlatformArgs(this, GetChannelId());
            _EventPlatformArgs.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_SystemOrderStrategy);

            // The plain string "AddAll" is the whole message, and the SystemOrderStrategy listener
            // tells it apart from "Add" by its text.
            string json = "AddAll";
            _EventPlatformArgs.Args = json;

            eventPlatform.Publish(_EventPlatformArgs);
        }

        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            EventPlatformArgs _EventPlatformArgs = new EventPlatformArgs(this, GetChannelId());
            _EventPlatformArgs.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_SystemOrderStrategy);

            string json = "Add";
            _EventPlatformArgs.Args = json;

            eventPlatform.Publish(_EventPlatformArgs);
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid_strategy.SelectedItems != null)
            {
                // Copied to a list first: removing from strategyItems changes the grid's
                // SelectedItems, which must not change while it is being iterated.
                var items = dataGrid_strategy.SelectedItems.Cast<object>().ToList();
                foreach (var item in items)
                {
                    if (item is StrategyItem data)
                    {
                        if (strategyItems.Contains(data))
                        {
                            strategyItems.Remove(data);
                        }
                    }
                }
            }
        }

        private void btn_up_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid_strategy.SelectedItem != null)
            {
                StrategyItem item = dataGrid_strategy.SelectedItem as StrategyItem;
                int index = strategyItems.IndexOf(item);

                // Row 0 cannot move up, and an unknown item (index -1) also fails this test.
                if (index > 0)
                {
                    strategyItems.Move(index, index - 1);
                }
            }
        }

        private void btn_down_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid_strategy.SelectedItem != null)
            {
                StrategyItem item = dataGrid_strategy.SelectedItem as StrategyItem;
                int index = strategyItems.IndexOf(item);

                // The last row cannot move down, and an item not in the list (index -1) is skipped
                // too.
                if (index >= 0 && index < strategyItems.Count - 1)
                {
                    strategyItems.Move(index, index + 1);
                }
            }
        }

        private void btn_spin(object sender, SpinEventArgs e)
        {
            // The spinner's Tag must hold the row's StrategyItem.
            StrategyItem item = (sender as ButtonSpinner).Tag as StrategyItem;
            int new_qty = item.Qty;
            if (e.Direction == SpinDirection.Increase)
            {
                new_qty += item.QtyIncrement;
                // Zero is skipped in both directions: Qty 1 with increment 1, spun down, gives 0
                // and then -1; spun up from -1 it gives 0 and then 1.
                if (new_qty == 0)
                {
                    new_qty += item.QtyIncrement;
                }
            }
            else
            {
                new_qty -= item.QtyIncrement;
                if (new_qty == 0)
                {
                    new_qty -= item.QtyIncrement;
                }
            }
            item.Qty = new_qty;
        }

        //只允许输入整数
        private void textBox_qty_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_Int(e.Text);
        }

        private static bool IsTextAllowed_Int(string text)
        {
            // Matches any run of characters other than digits and '-'; "7" and "-" pass, while "a"
            // or "." are blocked.
            Regex regex = new Regex("[^0-9-]+");
            return !regex.IsMatch(text);
        }
    }
}
