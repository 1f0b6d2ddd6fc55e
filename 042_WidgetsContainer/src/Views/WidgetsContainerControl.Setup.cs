using Prism.Ioc;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WidgetsContainer.ViewModels;
using WPF.MDI;

namespace WidgetsContainer
{
    /// <summary>
    /// Kinds of the layout dialog; the values are LayoutSettingWindow's types.
    /// </summary>
    public enum LayoutCategory
    {
        /// <summary>
        /// 儲存頁面
        /// </summary>
        PagePanel = 4
    }
}

namespace WidgetsContainer.Views
{
    public partial class LayoutSettingWindow
    {
        public enum LayoutSettingWindowMode
        {
            /// <summary>
            /// 開啟頁面
            /// </summary>
            PageLayout = 3
        }
    }

    public partial class WidgetsContainerControl
    {
        /// <summary>
        /// The control the module shows; the opened-widget strip and the mini-mode menu reach it here.
        /// </summary>
        public static WidgetsContainerControl self;

        /// <summary>
        /// Keyed by menu title: the start-up parameter and the "newChildWindow" flag of widget_menu.txt.
        /// </summary>
        public static Dictionary<string, string> dict_StartUpParam = new Dictionary<string, string>();
        private Dictionary<string, string> dict_NewChildWindow = new Dictionary<string, string>();

        /// <summary>
        /// Open widgets, keyed by region type + start-up parameter (+ widget title).
        /// </summary>
        public static Dictionary<string, int> dict_RegionTypeCount = new Dictionary<string, int>();
        public static Dictionary<string, List<FrameworkElement>> dict_RegionTypeView = new Dictionary<string, List<FrameworkElement>>();

        /// <summary>
        /// Menu titles by region type (+ start-up parameter); title2 holds the widget titles set by OpenWidget.
        /// </summary>
        public static Dictionary<string, string> dict_regionType_title = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_regionType_title2 = new Dictionary<string, string>();
        private Dictionary<string, MenuContext> dict_regionType_menuContext = new Dictionary<string, MenuContext>();
        private Dictionary<string, FrameworkElement> dict_sourceGuid_RegionTypeView = new Dictionary<string, FrameworkElement>();
        private Dictionary<int, string> dict_mdichild_widgetTitle = new Dictionary<int, string>();

        /// <summary>
        /// Set when this process was started as a child window (WINTYPE= argument).
        /// </summary>
        private bool isChildWindow;

        /// <summary>
        /// The workspaces (WorkSpaceSettings in the WorkSpace folder); the layout dialog removes from it.
        /// </summary>
        internal static WorkSpaceSettings workSpaceSettings;

        /// <summary>
        /// Bounds of all screens' working areas.
        /// </summary>
        private int workingArea_left;
        private int workingArea_right;
        private int workingArea_top;
        private int workingArea_bottom;

        private bool IsAutoResize;
        private double MiniMode_Height = 29d;

        public WidgetsContainerControl()
        {
            InitializeComponent();
            self = this;
            CommonLogs = WidgetsContainerModule.CommonLogs;

            viewModel = new WidgetsContainerControlViewModel();
            DataContext = viewModel;

            menuManagerFactory = WidgetsContainerModule.ContainerProvider.Resolve<IMenuManagerFactory>();
            menuManager = menuManagerFactory.FetchMenuManager();

            ExcludeRegionTypes = new string[0];
            favoritesSeparator = new Separator();
            menuContextMap = new Dictionary<System.Type, MenuContext>();
            menuItemMap = new Dictionary<string, object>();
            contextMenu_apps = new ContextMenu();
            list_menu_apps = new List<MenuItem>();
            list_menu_apps2 = new List<MenuItem>();
            list_menu_apps_mc = new List<MenuItem>();
            list_menu_apps_mc2 = new List<MenuItem>();
            list_silent_window_pid = new List<string>();
            dict_child_window_name = new Dictionary<string, string>();
            dict_MdiChild_SelectedIndex = new Dictionary<MdiChild, int>();

            // The channels the multi-document area talks on (MdiContainer uses the same factory).
            var factory = WidgetsContainerModule.EventPlatformFactory;
            setMdiChildFocusPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.SetMdiChildFocus);
            setMdiChildFocusPlatform.Subscribe(OnSetMdiChildFocus);
            closeMdiChildByMdiPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.CloseMdiChildByMdi);
            closeMdiChildByMdiPlatform.Subscribe(OnCloseMdiChild);
            closeWidgetByMdiPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.CloseWidgetByMdi);
            closeWidgetByMdiPlatform.Subscribe(OnCloseWidget);
            updateOpenedWidgetItemByMdiPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.UpdateOpenedWidgetItem);
            updateOpenedWidgetItemByMdiPlatform.Subscribe(OnUpdateOpenedWidgetItem);
            openPageByMdiContainerPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.OpenPageByMdiContainer);
            openPageByMdiContainerPlatform.Subscribe(OnOpenPage);
            addWidgetToMdiPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.ResolveWidgetByMdi);
            addWidgetToMdiPlatform.Subscribe(OnResolveWidget);
            addWidgetToMdiEventPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.AddWidgetToMdi);
            closeMdiChildByWidgetContainerEventPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.CloseMdiChildByWidgetContainer);
            SilentModePlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.SilentMode);

            // Handlers are attached only when the factory yields a quote service; without
            // one, topic replies and the RTD setup never run.
            var quoteServiceFactory = CommonServiceLocator.ServiceLocator.Current.GetInstance<IQuoteServiceFactory>();
            this._quoteService = quoteServiceFactory.FetchQuoteService();
            if (this._quoteService != null)
            {
                // Hooked here, not in Loaded: the host creates this control before it sends
                // I4_SystemReady, on which the quote service connects and raises OnInitialized
                // once, and that may come before or after Loaded. Subscriptions and publishes are
                // sent only once the quote service reports it is ready.
                this._quoteService.OnSetTopic += this.OnSetTopic;
                this._quoteService.OnInitialized += QuoteService_OnInitialized;
            }

            // Messages between the workspace and its child-window processes.
            DCoreConnector.Prop.TCOMM.QuoteAPI.OnSetTopic += QuoteAPI_OnSetTopic;
            DCoreConnector.Prop.TCOMM.QuoteAPI.TopicSub(ProcessMessageTopic);
        }
    }
}
