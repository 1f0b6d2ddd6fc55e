/*
 * Shared base for the picker views: it ties a view to a channel on the event platform, to its own
 * MDI window and optionally to the window of the widget that opened it, and sends a picked
 * selection to all three. The first construction reads a comma-separated widget menu file into two
 * static dictionaries keyed by label, and the hosting window's title later picks the start-up
 * parameter sent with a selection. Loading subscribes on the channel and then calls OnLoaded;
 * unloading out of any window, or Dispose, unsubscribes and releases the view model. Derived views
 * set eventPlatformFactory and viewModel in their constructors and override the virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Predefine.Utilities;

namespace SymbolPicker.Views
{
    public class BaseUserControl : UserControl, IChannelObject, IMdiChildAppendContent, IWidget, IDisposable, IMasterOpenWidget
    {
        public bool IsAppendContent { get; set; } = false;
        protected IMdiWindow mdiWindow = null;
        public IMdiWindow MdiWindow
        {
            get { return this.mdiWindow; }
        }

        /// <summary>
        /// Window of the widget that opened this picker, taken in SetOpenParameter; selections are
        /// also sent to it, and its mask is closed together with the picker.
        /// </summary>
        protected IMdiWindow ownerWidgetsMdiWindow = null;
        private object mapTabContent = null;
        /// <summary>
        /// Guid.Empty means no channel yet; UserControl_Loaded subscribes only while it is still
        /// empty.
        /// </summary>
        protected Guid channel = Guid.Empty;

        protected IEventPlatform eventPlatform;
        protected IEventPlatformFactory eventPlatformFactory;
        protected SymbolPicker.ViewModels.BaseViewModel viewModel;

        private bool isAddNewTab = false;
        public bool IsAddNewTab
        {
            get { return isAddNewTab; }
            set
            {
                if (isAddNewTab != value)
                {
                    isAddNewTab = value;
                }
            }
        }

        private int addType;
        /// <summary>
        /// Add Type
        /// </summary>
        public int AddType
        {
            get { return addType; }
            set
            {
                if (addType != value)
                {
                    addType = value;
                }
            }
        }
        /// <summary>
        /// Text of the StrategyMode field from the open parameter; the value "1" switches the
        /// layout to strategy mode in SetOpenParameter.
        /// </summary>
        public string StrategyMode = "0";
        public BaseUserControl()
        {
            // The dictionaries are static, so the file is read only while they are empty; if the
            // file is missing or yields no entries, each new instance tries again.
            if (dict_StartUpParam.Count == 0)
            {
                // The culture-specific file is preferred, and the copy under the root path is the
                // fallback.
                string menuFilePath = Prop.AppCulturePath + "widget_menu.txt";
                if (!File.Exists(menuFilePath))
                {
                    menuFilePath = Prop.AppRootPath + "widget_menu.txt";
                }
                if (File.Exists(menuFilePath))
                {
                    using (StreamReader streamReader = new StreamReader(menuFilePath))
                    {
                        string line;
                        while ((line = streamReader.ReadLine()) != null)
                        {
                            // Blank lines and lines starting with "[" are skipped. Every other
                            // line needs at least one comma, or fields[1] throws.
                            if (!(line.Trim() == "") && !line.StartsWith("["))
                            {
                                string[] fields = line.Trim().Split(new char[]
                                {
                                    ','
                                });
                                // The second field is the label key: the line "a,Quote,1,x" stores
                                // "1" as the new child window and "x" as the start-up parameter
                                // under "Quote", while "a,Quote" stores empty strings for both. A
                                // repeated label overwrites the earlier entry.
                                string label = fields[1];
                                string newChildWindow = "";
                                string startUpParam = "";
                                if (fields.Length > 2)
                                {
                                    newChildWindow = fields[2];
                                }
                                if (fields.Length > 3)
                                {
                                    startUpParam = fields[3];
                                }
                                dict_StartUpParam[label] = startUpParam;
                                dict_NewChildWindow[label] = newChildWindow;
                            }
                        }
                        streamReader.Dispose();
                    }
                }
            }

        }


        /// <summary>
        /// Clears the select-all box on the three class picker views before closing. An appended
        /// picker closes only its mask and passes isCancel along; otherwise its whole MDI window
        /// closes. When there is an owner, its mask is closed with false.
        /// </summary>
        protected void MdiChildClose(bool isCancel = false)
        {
            if (this is OptionsClassTypeInfoPickerView optionsView)
            {
                optionsView.checkBox_all.IsChecked = false;
            }
            else if (this is StocksClassTypeInfoPickerView stocksView)
            {
                stocksView.checkBox_all.IsChecked = false;
            }
            else if (this is FuturesClassTypeInfoPickerView futuresView)
            {
                futuresView.checkBox_all.IsChecked = false;
            }
            if (mdiWindow != null)
            {
                if (IsAppendContent == true)
                {
                    mdiWindow.CloseMask(isCancel);
                }
                else
                {
                    mdiWindow.CloseMdiWindow();
                }
            }

            if (ownerWidgetsMdiWindow != null)
            {
                ownerWidgetsMdiWindow.CloseMask(false);
            }
        }


        /// <summary>
        /// Fire SymbolSelected Event 
        /// </summary>
        /// <param name="args"></param>
        protected void FireSymbolSelectedEvent(object args, EventPlatformChannelEnum eventPlatformChannelEnum, bool isMerge)
        {
            // The args carry this view's channel Guid and copy the current IsAddNewTab and
            // AddType, so those must be set before this is called.
            AddNewTabEventPlatformArgs eventPlatformArgs = new AddNewTabEventPlatformArgs(this, GetChannelId());
            eventPlatformArgs.SetChannel(eventPlatformChannelEnum);
            eventPlatformArgs.Args = args;
            eventPlatformArgs.IsAddNewTab = this.IsAddNewTab;
            eventPlatformArgs.AddType = this.AddType;
            eventPlatformArgs.IsMergeTab = isMerge;
            if (mdiWindow != null)
            {
                // The window title is the label key into the menu file dictionary; a title not
                // found there leaves StartUpParam unset.
                string labelContent = mdiWindow.GetTitle();
                if (!string.IsNullOrEmpty(labelContent) && dict_StartUpParam.ContainsKey(labelContent))
                {
                    eventPlatformArgs.StartUpParam = dict_StartUpParam[labelContent];
                }
            }

            // The same args object goes out on up to three paths: the channel's event platform,
            // this picker's window and the owner widget's window, each skipped when null.
            if (eventPlatform != null)
            {
                eventPlatform.Publish(eventPlatformArgs);
            }

            if (mdiWindow != null)
            {
                mdiWindow.SendMessage(eventPlatformArgs);
            }

            if (ownerWidgetsMdiWindow != null)
            {
                ownerWidgetsMdiWindow.SendMessage(eventPlatformArgs);
            }
        }

        public Guid GetChannelId()
        {
            return channel;
        }

        /// <summary>
        /// Unsubscribes from the previous platform first so the handler does not stay on two
        /// channels; eventPlatformFactory must already have been set by the derived constructor.
        /// </summary>
        public void SetChannelId(Guid guid)
        {
            if (this.eventPlatform != null)
            {
                this.eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }
            this.channel = guid;
            this.eventPlatform = eventPlatformFactory.FetchEventPlatform(guid.ToString());
            this.eventPlatform.Subscribe(OnEventPlatformMessage);
        }

        /// <summary>
        /// OnEventPlatformMessage
        /// </summary>
        /// <param name="message"></param>
        protected virtual void OnEventPlatformMessage(object message)
        {
        }

        protected virtual void OnLoaded()
        {
        }

        public virtual void SetFocus()
        {
            
        }

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
            // The group name contains the window's hash code, so only the picker in this window
            // reacts; OnFrameworkMessageEx rebuilds the same text to match it.
            string messageGroup = $"EnableSymbolPickerMerge_{mdiWindow.GetHashCode()}";
            Trace.WriteLine("register " + messageGroup);
            Func.RegisterMessage(this, messageGroup, false);
        }

        protected void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a load with no channel yet subscribes; later loads keep the existing channel.
            if (channel == Guid.Empty)
                SetChannelId(this.TryGetChannel());
            OnLoaded();
        }

        protected void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // GetWindow returns null once the control is in no window, so a view that is unloaded
            // while still inside a window stays subscribed.
            var window = System.Windows.Window.GetWindow(this);
            if (window == null)
            {
                if (eventPlatform != null)
                    eventPlatform.Unsubscribe(OnEventPlatformMessage);
                if (viewModel != null)
                    viewModel.Release();
            }
        }

        public void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            try
            {
                // Only a sender that is an IWidget provides an owner window; the owner's current
                // tab content is captured at the moment of opening.
                if (openWidgetEventPlatformArgs.Sender is IWidget iw)
                {
                    ownerWidgetsMdiWindow = iw.MdiWindow;

                    if (ownerWidgetsMdiWindow != null)
                    {
                        mapTabContent = ownerWidgetsMdiWindow.GetCurrentTabContent();
                    }
                }

                if (openWidgetEventPlatformArgs is OpenAddNewTabWidgetEventPlatformArgs addNewTabArgs)
                {
                    this.IsAddNewTab = addNewTabArgs.IsAddNewTab;
                    if (!string.IsNullOrEmpty(addNewTabArgs.Param))
                    {
                        // Param is parsed as a JSON object, and only its StrategyMode field is
                        // read.
                        JObject stateOriginalObj = JsonConvert.DeserializeObject(addNewTabArgs.Param) as JObject;
                        if (stateOriginalObj["StrategyMode"] != null)
                        {
                            StrategyMode = stateOriginalObj["StrategyMode"].ToString();
                            // Strategy mode shows the strategy grid and hides the add type and
                            // group mode panels; each element is looked up by name and skipped
                            // when the view has none with that name.
                            if (StrategyMode == "1")
                            {
                                var gridStrategy = this.FindName("grid_strategy") as Grid;
                                if (gridStrategy != null)
                                {
                                    gridStrategy.Visibility = Visibility.Visible;
                                }
                                var stackPanelAddType = this.FindName("stackPanel_addType") as StackPanel;
                                if (stackPanelAddType != null)
                                {
                                    stackPanelAddType.Visibility = Visibility.Collapsed;
                                }
                                var gridGroupMode = this.FindName("grid_groupMode") as Grid;
                                if (gridGroupMode != null)
                                {
                                    gridGroupMode.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                    }
                }

                if (openWidgetEventPlatformArgs.Symbol != null)
                {
                    // Uses the static service set by SymbolPickerModule; a symbol for which the
                    // service returns null skips OnOpenParameter.
                    SymbolInfoBase symbolInfoBase = SymbolPickerModule.SymbolInfoService.GetSymbolInfo(openWidgetEventPlatformArgs.Symbol);
                    if (symbolInfoBase != null)
                    {
                        this.OnOpenParameter(symbolInfoBase);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure while applying the parameters is logged and not rethrown, so
                // settings applied before the error remain.
                Func.SystemLogger(LogStatus.Fail, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hook for derived views to show the symbol passed in when the picker was opened.
        /// </summary>
        protected  virtual void OnOpenParameter(SymbolInfoBase symbolInfoBase)
        {
            
        }

        public void ResetState()
        {
            if (viewModel != null)
            {
                viewModel.ResetState();
            }
        }

        public void Dispose()
        {
            if (eventPlatform != null)
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            if (viewModel != null)
                viewModel.Release();
        }

        /// <summary>
        /// Static, so shared by all picker instances: label to start-up parameter and label to new
        /// child window text, filled by the first constructor that reads the menu file.
        /// </summary>
        public static Dictionary<string, string> dict_StartUpParam = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_NewChildWindow = new Dictionary<string, string>();

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // MsgData is cast to bool, so messages in this group must carry a bool; true shows the
            // merge control, and false leaves it as it was.
            if (Group.ToString() == $"EnableSymbolPickerMerge_{MdiWindow.GetHashCode()}" && (bool)MsgData)
            {
                viewModel.VisibilityMerge = Visibility.Visible;
            }
        }
    }
}
