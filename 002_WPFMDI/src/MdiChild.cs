using I4Framework;
using static I4Framework.Define;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace WPF.MDI
{
    /// <summary>
    /// One window of the multi-document area: a title bar (title, title content, window buttons)
    /// over a tab control whose tabs are widgets, and a mask that can cover the tabs. It is the
    /// IMdiWindow its widgets and its title and mask contents talk to.
    /// Tag holds one MenuContext per tab and RegionTypeList one region type per tab, both in the
    /// order of ItemsSource.
    /// </summary>
    public class MdiChild : ContentControl, IMdiWindow
    {
        internal const double MinimizedWidth = 160;
        internal const double MinimizedHeight = 29;

        /// <summary>
        /// Raised with ClosingEventArgs before the child closes; Cancel keeps it open.
        /// </summary>
        public static readonly RoutedEvent ClosingEvent =
            EventManager.RegisterRoutedEvent("Closing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MdiChild));

        /// <summary>
        /// Sent by a tab's close button with the tab's widget as parameter.
        /// </summary>
        public static readonly RoutedCommand CloseTabCommand = new RoutedCommand("CloseTab", typeof(MdiChild));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(MdiChild), new PropertyMetadata(""));
        public static readonly DependencyProperty TitleContentProperty =
            DependencyProperty.Register("TitleContent", typeof(object), typeof(MdiChild), new PropertyMetadata(null, OnAppendContentChanged));
        public static readonly DependencyProperty MaskContentProperty =
            DependencyProperty.Register("MaskContent", typeof(object), typeof(MdiChild), new PropertyMetadata(null, OnAppendContentChanged));
        public static readonly DependencyProperty IsMaskProperty =
            DependencyProperty.Register("IsMask", typeof(bool), typeof(MdiChild), new PropertyMetadata(false, OnIsMaskChanged, CoerceIsMask));
        public static readonly DependencyProperty WindowStateProperty =
            DependencyProperty.Register("WindowState", typeof(WindowState), typeof(MdiChild), new PropertyMetadata(WindowState.Normal, OnWindowStateChanged));
        public static readonly DependencyProperty TopmostProperty =
            DependencyProperty.Register("Topmost", typeof(bool), typeof(MdiChild), new PropertyMetadata(false, OnTopmostChanged));
        public static readonly DependencyProperty AutoHideTitleProperty =
            DependencyProperty.Register("AutoHideTitle", typeof(bool), typeof(MdiChild), new PropertyMetadata(false));
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(MdiChild), new PropertyMetadata(false));

        public TabControl PART_TabControl;

        /// <summary>
        /// Place and size in the normal state, kept while the child is maximized or minimized;
        /// NaN (none, as saved layouts write it) until the child first leaves the normal state.
        /// </summary>
        public Rect originalDimension = new Rect(double.NaN, double.NaN, double.NaN, double.NaN);

        /// <summary>
        /// The title content, parked here while the child is minimized.
        /// </summary>
        public ContentControl titleContentControl;

        private readonly FrameworkElement titleBar;
        private readonly Button addTabButton;
        private readonly Button settingButton;
        private readonly Button detachButton;
        private readonly Button minimizeButton;
        private readonly Button maximizeButton;
        private readonly Panel tabHeaderPanel;
        private readonly ContextMenu settingMenu = new ContextMenu();
        private bool isToolWindow;
        private double minWidthBeforeMinimize;
        private double minHeightBeforeMinimize;
        private bool isMoving;
        private Point moveOffset;
        private FrameworkElement dragItem;
        private Point dragStart;
        private DragAdorner dragAdorner;
        private AdornerLayer dragLayer;

        public MdiChild()
        {
            Template = (ControlTemplate)MdiContainer.Resource("MdiChildTemplate");
            ApplyTemplate();
            PART_TabControl = (TabControl)GetTemplateChild("PART_TabControl");
            PART_TabControl.ApplyTemplate();
            tabHeaderPanel = PART_TabControl.Template.FindName("HeaderPanel", PART_TabControl) as Panel;
            PART_TabControl.ItemsSource = ItemsSource;
            PART_TabControl.SelectionChanged += TabControl_SelectionChanged;
            PART_TabControl.PreviewMouseLeftButtonDown += TabControl_PreviewMouseLeftButtonDown;
            PART_TabControl.PreviewMouseMove += TabControl_PreviewMouseMove;
            PART_TabControl.PreviewMouseLeftButtonUp += TabControl_PreviewMouseLeftButtonUp;
            PART_TabControl.LostMouseCapture += (s, e) =>
            {
                if (e.OriginalSource == PART_TabControl)
                {
                    EndTabDrag();
                }
            };
            ItemsSource.CollectionChanged += ItemsSource_CollectionChanged;

            titleBar = (FrameworkElement)GetTemplateChild("PART_TitleBar");
            titleBar.MouseLeftButtonDown += TitleBar_MouseLeftButtonDown;
            titleBar.MouseMove += TitleBar_MouseMove;
            titleBar.MouseLeftButtonUp += TitleBar_MouseLeftButtonUp;

            addTabButton = (Button)GetTemplateChild("PART_AddTabButton");
            settingButton = (Button)GetTemplateChild("PART_SettingButton");
            detachButton = (Button)GetTemplateChild("PART_DetachButton");
            minimizeButton = (Button)GetTemplateChild("PART_MinimizeButton");
            maximizeButton = (Button)GetTemplateChild("PART_MaximizeButton");
            addTabButton.Click += (s, e) => ShowMask(true);
            settingButton.Click += SettingButton_Click;
            detachButton.Click += DetachButton_Click;
            minimizeButton.Click += minimizeButton_Click;
            maximizeButton.Click += maximizeButton_Click;
            ((Button)GetTemplateChild("PART_CloseButton")).Click += closeButton_Click;
            foreach (string name in new[] { "PART_ResizeRight", "PART_ResizeBottom", "PART_ResizeBottomRight" })
            {
                ((Thumb)GetTemplateChild(name)).DragDelta += Thumb_DragDelta;
            }

            CommandBindings.Add(new CommandBinding(CloseTabCommand, (s, e) => CloseTab(e.Parameter)));
            UpdateButtons();
        }

        public event RoutedEventHandler Closing
        {
            add { AddHandler(ClosingEvent, value); }
            remove { RemoveHandler(ClosingEvent, value); }
        }

        /// <summary>
        /// The tabs' widgets (or TempWidgets standing for widgets not shown yet).
        /// </summary>
        public ObservableCollection<FrameworkElement> ItemsSource { get; } = new ObservableCollection<FrameworkElement>();

        public List<Type> RegionTypeList { get; set; }

        /// <summary>
        /// The region type of the selected tab.
        /// </summary>
        public Type SelectedRegionType { get; set; }

        /// <summary>
        /// The RegionTypeGroup of the first tab's menu context.
        /// </summary>
        public string RegionTypeGroup { get; set; }

        public string StartUpParam { get; set; }

        public string WidgetTitle { get; set; }

        /// <summary>
        /// The container the child belongs to, also while it sits in a detach window.
        /// </summary>
        public MdiContainer Container { get; set; }

        /// <summary>
        /// True while the child sits in a detach window of its own.
        /// </summary>
        public bool IsDetach { get; private set; }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Shown in the title bar; a view in it that is an IWidget gets this child as its MDI
        /// window, and is sent messages by SendMessageToTitleContent.
        /// </summary>
        public object TitleContent
        {
            get { return GetValue(TitleContentProperty); }
            set { SetValue(TitleContentProperty, value); }
        }

        /// <summary>
        /// Shown over the tabs while IsMask is true, typically a picker whose choice is sent to
        /// the selected tab.
        /// </summary>
        public object MaskContent
        {
            get { return GetValue(MaskContentProperty); }
            set { SetValue(MaskContentProperty, value); }
        }

        public bool IsMask
        {
            get { return (bool)GetValue(IsMaskProperty); }
            set { SetValue(IsMaskProperty, value); }
        }

        public WindowState WindowState
        {
            get { return (WindowState)GetValue(WindowStateProperty); }
            set { SetValue(WindowStateProperty, value); }
        }

        /// <summary>
        /// A Topmost child stays above the others of its container.
        /// </summary>
        public bool Topmost
        {
            get { return (bool)GetValue(TopmostProperty); }
            set { SetValue(TopmostProperty, value); }
        }

        /// <summary>
        /// True: the title bar shows only while the mouse is over the child.
        /// </summary>
        public bool AutoHideTitle
        {
            get { return (bool)GetValue(AutoHideTitleProperty); }
            set { SetValue(AutoHideTitleProperty, value); }
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            internal set { SetValue(IsActiveProperty, value); }
        }

        /// <summary>
        /// Top-left corner in the container. Only a child in the normal state takes a new one.
        /// </summary>
        public Point Position
        {
            get { return new Point(Coordinate(Canvas.GetLeft(this)), Coordinate(Canvas.GetTop(this))); }
            set
            {
                if (WindowState == WindowState.Normal)
                {
                    Canvas.SetLeft(this, value.X);
                    Canvas.SetTop(this, value.Y);
                }
            }
        }

        public double Left
        {
            get { return Position.X; }
        }

        public double Top
        {
            get { return Position.Y; }
        }

        /// <summary>
        /// The container the child is shown in: its own, a detach window's, or the one whose
        /// dialog it is.
        /// </summary>
        internal MdiContainer Host { get; set; }

        /// <summary>
        /// Names this child in the widgets the workspace builds for its AddTab.
        /// </summary>
        internal Guid ChildGuid { get; } = Guid.NewGuid();

        private double NormalWidth
        {
            get { return double.IsNaN(Width) ? ActualWidth : Width; }
        }

        private double NormalHeight
        {
            get { return double.IsNaN(Height) ? ActualHeight : Height; }
        }

        /// <summary>
        /// Adds a widget as a new tab, with its menu context, and selects it unless it is a
        /// TempWidget (those become the real widget when their tab is selected). A context that
        /// enables the symbol picker's merge tells the picker in this child's mask (registered
        /// when the mask was set) to show it.
        /// </summary>
        public void AddContent(FrameworkElement content, MenuContext menuContext)
        {
            if (content == null)
            {
                return;
            }
            if (!(Tag is List<MenuContext> contexts))
            {
                contexts = new List<MenuContext>();
                Tag = contexts;
            }
            if (RegionTypeList == null)
            {
                RegionTypeList = new List<Type>();
            }
            contexts.Add(menuContext);
            RegionTypeList.Add(menuContext?.RegionType);
            if (string.IsNullOrEmpty(RegionTypeGroup))
            {
                RegionTypeGroup = menuContext?.RegionTypeGroup;
            }
            if (menuContext != null && menuContext.EnableSymbolPickerMerge)
            {
                Func.SendMessage(this, MessageType.DEFAULT, true, $"EnableSymbolPickerMerge_{GetHashCode()}");
            }
            if (content is ITempWidget)
            {
                ItemsSource.Add(content);
                return;
            }
            PrepareContent(content);
            ItemsSource.Add(content);
            PART_TabControl.SelectedItem = content;
        }

        /// <summary>
        /// Disposes a tab's widget before its caller takes it out of ItemsSource.
        /// </summary>
        public void ReleaseTabItem(FrameworkElement view)
        {
            if (ItemsSource.Contains(view))
            {
                Dispose(view is ITempWidget temp ? temp.RealContent : view);
            }
        }

        public void SelectWidgetTab(FrameworkElement view)
        {
            if (ItemsSource.Contains(view))
            {
                PART_TabControl.SelectedItem = view;
            }
        }

        /// <summary>
        /// A tool window has a title and a close button only.
        /// </summary>
        public void SetToolWindowStyle()
        {
            isToolWindow = true;
            UpdateButtons();
        }

        public void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void maximizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        /// <summary>
        /// Minimizes, or brings a minimized child back to normal.
        /// </summary>
        public void minimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState == WindowState.Minimized ? WindowState.Normal : WindowState.Minimized;
        }

        /// <summary>
        /// Moves the child out of its container into a window of its own, at its place on screen
        /// (atCurrentPosition) or at x, y (centred on the workspace when they are not given). A
        /// child that was in the container leaves the workspace's widget counts through
        /// UpdateOpenedWidgetItem.
        /// </summary>
        public void AddDetachWindow(bool atCurrentPosition, double width, double height, double x = double.NaN, double y = double.NaN)
        {
            MdiContainer home = Container ?? Host;
            if (home == null || IsDetach)
            {
                return;
            }
            if (atCurrentPosition && IsLoaded)
            {
                Point screen = PointToScreen(new Point(0, 0));
                PresentationSource source = PresentationSource.FromVisual(this);
                if (source?.CompositionTarget != null)
                {
                    screen = source.CompositionTarget.TransformFromDevice.Transform(screen);
                }
                x = screen.X;
                y = screen.Y;
            }
            bool wasDocked = home.Children.Remove(this);
            IsDetach = true;
            Container = home;

            var window = new DetachWindow
            {
                container = new MdiContainer(true),
                Width = width,
                Height = height,
                Title = Title,
                Owner = Window.GetWindow(home),
                Topmost = Topmost
            };
            window.contentControl.Content = window.container;
            window.I4F_MainWindowTitle.Content = Title;
            if (!double.IsNaN(x) && !double.IsNaN(y))
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = x;
                window.Top = y;
            }
            else
            {
                window.WindowStartupLocation = window.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            }
            WindowState = WindowState.Maximized;
            window.container.Children.Add(this);
            home.list_detach_window.Add(window);
            window.Closed += (s, e) => DetachWindow_Closed(home, window);
            UpdateButtons();
            window.Show();
            if (wasDocked)
            {
                MdiContainer.Publish(EventPlatformChannelEnum.UpdateOpenedWidgetItem, this);
            }
        }

        #region IMdiWindow

        /// <summary>
        /// Closes the child at its widget's request; the workspace first hears of it on
        /// CloseMdiChildByMdi.
        /// </summary>
        public void CloseMdiWindow()
        {
            if (!IsDetach)
            {
                MdiContainer.Publish(EventPlatformChannelEnum.CloseMdiChildByMdi, new EventPlatformArgs(this, ChildGuid) { Args = this });
            }
            Close();
        }

        public void CloseCurrentTab()
        {
            CloseTab(PART_TabControl.SelectedItem);
        }

        /// <summary>
        /// Closes one tab: the workspace hears of it on CloseWidgetByMdi, the widget is disposed,
        /// and the child closes with its last tab.
        /// </summary>
        public void CloseTab(object obj)
        {
            if (!(obj is FrameworkElement view) || !ItemsSource.Contains(view))
            {
                return;
            }
            int index = ItemsSource.IndexOf(view);
            Type regionType = RegionTypeList != null && index < RegionTypeList.Count ? RegionTypeList[index] : null;
            var args = new Dictionary<string, object>
            {
                ["RegionType"] = regionType?.ToString() ?? "",
                ["FrameworkElement"] = view,
                ["WidgetTitle"] = WidgetTitle ?? "",
                ["MdiChildTitle"] = Title ?? ""
            };
            MdiContainer.Publish(EventPlatformChannelEnum.CloseWidgetByMdi, new EventPlatformArgs(this, ChildGuid) { Args = args });
            ReleaseTabItem(view);
            ItemsSource.Remove(view);
            if (ItemsSource.Count == 0)
            {
                Close();
            }
        }

        /// <summary>
        /// Hides the mask; cancelled or not, the tabs under it stay as they were.
        /// </summary>
        public void CloseMask(bool isCancel)
        {
            IsMask = false;
        }

        /// <summary>
        /// Lets a normal child take the size its content asks for.
        /// </summary>
        public void SizeToContent()
        {
            if (WindowState != WindowState.Normal)
            {
                return;
            }
            Width = double.NaN;
            Height = double.NaN;
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                Width = ActualWidth;
                Height = ActualHeight;
            }));
        }

        /// <summary>
        /// Asks the workspace for another widget of the selected tab's kind, with parameter, as a
        /// tab of this child; it comes back on AddWidgetToMdi.
        /// </summary>
        public void AddTab(object parameter, string tabTitle = "", bool isSelect = true)
        {
            RequestWidget(parameter, tabTitle, isSelect, 0);
        }

        /// <summary>
        /// Asks the workspace for another widget of the selected tab's kind, with parameter, in a
        /// new child.
        /// </summary>
        public void AddMdiChild(object parameter, string tabTitle = "")
        {
            RequestWidget(parameter, tabTitle, true, 1);
        }

        public object GetCurrentTabContent()
        {
            return PART_TabControl.SelectedItem ?? ItemsSource.FirstOrDefault();
        }

        /// <summary>
        /// Publishes the message on the selected tab's channel.
        /// </summary>
        public void SendMessage(EventPlatformArgs eventPlatformArgs)
        {
            SendTo(GetCurrentContentChannel(), eventPlatformArgs);
        }

        /// <summary>
        /// Publishes the message on the title content's channel.
        /// </summary>
        public void SendMessageToTitleContent(EventPlatformArgs eventPlatformArgs)
        {
            object host = TitleContent ?? titleContentControl;
            WireAppendContent(host);
            SendTo(AppendView(host) is IChannelObject channelObject ? channelObject.GetChannelId() : Guid.Empty, eventPlatformArgs);
        }

        public Guid GetCurrentContentChannel()
        {
            object content = GetCurrentTabContent();
            if (content is ITempWidget temp)
            {
                content = temp.RealContent;
            }
            return content is IChannelObject channelObject ? channelObject.GetChannelId() : Guid.Empty;
        }

        /// <summary>
        /// Shows the view as a modal dialog child over the container this child is shown in,
        /// until the view raises Closed or the dialog is closed.
        /// </summary>
        public void ShowDialog(IDialogView view)
        {
            MdiContainer host = Host ?? Container;
            if (host == null || !(view is FrameworkElement element))
            {
                return;
            }
            var dialog = new MdiChild { Title = element.Tag?.ToString() ?? Title };
            dialog.SetToolWindowStyle();
            dialog.AddContent(element, null);
            view.Closed += v =>
            {
                if (host.DialogMdiChild == dialog)
                {
                    host.DialogMdiChild = null;
                }
            };
            host.DialogMdiChild = dialog;
        }

        /// <summary>
        /// The items of the title bar's settings menu; an empty list hides its button.
        /// </summary>
        public void SetSettingItem(List<MenuItem> listMenuItem)
        {
            settingMenu.Items.Clear();
            if (listMenuItem != null)
            {
                foreach (MenuItem item in listMenuItem)
                {
                    (item.Parent as ItemsControl)?.Items.Remove(item);
                    settingMenu.Items.Add(item);
                }
            }
            UpdateButtons();
        }

        public void ShowSearchMask()
        {
            ShowMask(false);
        }

        public void HideSearchMask()
        {
            IsMask = false;
        }

        public string GetTitle()
        {
            return Title;
        }

        #endregion

        internal void PublishFocus()
        {
            MdiContainer.Publish(EventPlatformChannelEnum.SetMdiChildFocus, new EventPlatformArgs(this, ChildGuid) { Args = this });
        }

        /// <summary>
        /// A maximized child fills the container it is shown in.
        /// </summary>
        internal void FitToHost()
        {
            if (Host == null || Host.DialogMdiChild == this || Host.ActualWidth <= 0 || Host.ActualHeight <= 0)
            {
                return;
            }
            Canvas.SetLeft(this, 0);
            Canvas.SetTop(this, 0);
            Width = Host.ActualWidth;
            Height = Host.ActualHeight;
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            Host?.Activate(this);
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if ((bool)e.NewValue)
            {
                Host?.Activate(this);
            }
        }

        private static double Coordinate(double value)
        {
            return double.IsNaN(value) ? 0 : value;
        }

        private static object AppendView(object host)
        {
            return host is ContentControl contentControl ? contentControl.Content : host;
        }

        private static void Log(Exception ex)
        {
            Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
        }

        /// <summary>
        /// A message is not sent again on the channel its sender published it on. It goes out
        /// stamped with the target's channel, as receivers take only messages of their own channel.
        /// </summary>
        private static void SendTo(Guid channel, EventPlatformArgs eventPlatformArgs)
        {
            if (channel == Guid.Empty || eventPlatformArgs == null || channel == eventPlatformArgs.Guid)
            {
                return;
            }
            eventPlatformArgs.Guid = channel;
            MdiContainer.EventPlatformFactory?.FetchEventPlatform(channel.ToString()).Publish(eventPlatformArgs);
        }

        private static void Dispose(object view)
        {
            try
            {
                (view as IDisposable)?.Dispose();
            }
            catch (Exception ex)
            {
                Log(ex);
            }
        }

        /// <summary>
        /// A view without a channel gets one of its own, so each tab, the title and the mask are
        /// reached apart.
        /// </summary>
        private static void AssignChannel(object view)
        {
            if (view is IChannelObject channelObject && channelObject.GetChannelId() == Guid.Empty)
            {
                channelObject.SetChannelId(Guid.NewGuid());
            }
        }

        private static void OnAppendContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var child = (MdiChild)d;
            child.WireAppendContent(e.NewValue);
            child.UpdateButtons();
        }

        /// <summary>
        /// A mask region that no module fills holds no view: it never covers the tabs, as nothing
        /// in it could lift the cover again.
        /// </summary>
        private static object CoerceIsMask(DependencyObject d, object value)
        {
            return (bool)value && AppendView(((MdiChild)d).MaskContent) != null;
        }

        private static void OnIsMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                var child = (MdiChild)d;
                child.WireAppendContent(child.MaskContent);
            }
        }

        private static void OnWindowStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MdiChild)d).ChangeWindowState((WindowState)e.OldValue, (WindowState)e.NewValue);
        }

        private static void OnTopmostChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var child = (MdiChild)d;
            if (child.Host != null && child.Host.Children.Contains(child))
            {
                child.Host.Place(child);
            }
        }

        /// <summary>
        /// Leaving the normal state keeps its place and size in originalDimension, and coming
        /// back restores them. A minimized child is a 160 x 29 title bar whose title content is
        /// parked in titleContentControl.
        /// </summary>
        private void ChangeWindowState(WindowState oldState, WindowState newState)
        {
            if (oldState == WindowState.Normal)
            {
                originalDimension = new Rect(Position, new Size(NormalWidth, NormalHeight));
            }
            if (oldState == WindowState.Minimized)
            {
                MinWidth = minWidthBeforeMinimize;
                MinHeight = minHeightBeforeMinimize;
                if (titleContentControl != null)
                {
                    TitleContent = titleContentControl;
                    titleContentControl = null;
                }
            }
            switch (newState)
            {
                case WindowState.Normal:
                    if (originalDimension.Width > 0 && originalDimension.Height > 0)
                    {
                        Canvas.SetLeft(this, originalDimension.X);
                        Canvas.SetTop(this, originalDimension.Y);
                        Width = originalDimension.Width;
                        Height = originalDimension.Height;
                    }
                    break;
                case WindowState.Maximized:
                    FitToHost();
                    break;
                case WindowState.Minimized:
                    minWidthBeforeMinimize = MinWidth;
                    minHeightBeforeMinimize = MinHeight;
                    MinWidth = MinimizedWidth;
                    MinHeight = MinimizedHeight;
                    Width = MinimizedWidth;
                    Height = MinimizedHeight;
                    if (TitleContent is ContentControl title)
                    {
                        titleContentControl = title;
                        TitleContent = null;
                    }
                    break;
            }
            Host?.ArrangeMinimized();
        }

        private void UpdateButtons()
        {
            bool windowButtons = !isToolWindow && !IsDetach;
            minimizeButton.Visibility = windowButtons ? Visibility.Visible : Visibility.Collapsed;
            maximizeButton.Visibility = windowButtons ? Visibility.Visible : Visibility.Collapsed;
            detachButton.Visibility = isToolWindow ? Visibility.Collapsed : Visibility.Visible;
            addTabButton.Visibility = !isToolWindow && AppendView(MaskContent) != null ? Visibility.Visible : Visibility.Collapsed;
            settingButton.Visibility = settingMenu.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A widget shown in a tab gets this child as its MDI window and a channel.
        /// </summary>
        private void PrepareContent(FrameworkElement content)
        {
            try
            {
                if (content is IWidget widget)
                {
                    widget.SetMdiWindow(this);
                }
                AssignChannel(content);
            }
            catch (Exception ex)
            {
                Log(ex);
            }
        }

        /// <summary>
        /// The view in the title or mask content is appended content of this child.
        /// </summary>
        private void WireAppendContent(object host)
        {
            object view = AppendView(host);
            try
            {
                if (view is IWidget widget && widget.MdiWindow != this)
                {
                    widget.SetMdiWindow(this);
                }
                if (view is IMdiChildAppendContent append)
                {
                    append.IsAppendContent = true;
                }
                AssignChannel(view);
            }
            catch (Exception ex)
            {
                Log(ex);
            }
        }

        /// <summary>
        /// Shows the mask afresh; with isAddNewTab its choice is meant for a new tab.
        /// </summary>
        private void ShowMask(bool isAddNewTab)
        {
            if (MaskContent == null)
            {
                return;
            }
            WireAppendContent(MaskContent);
            IMdiChildAppendContent append = AppendView(MaskContent) as IMdiChildAppendContent;
            try
            {
                append?.ResetState();
                if (append != null)
                {
                    append.IsAddNewTab = isAddNewTab;
                }
            }
            catch (Exception ex)
            {
                Log(ex);
            }
            IsMask = true;
            append?.SetFocus();
        }

        private void RequestWidget(object parameter, string tabTitle, bool isSelect, int addType)
        {
            if (!(Tag is List<MenuContext> contexts) || contexts.Count == 0)
            {
                return;
            }
            int index = PART_TabControl.SelectedIndex;
            MenuContext menuContext = contexts[index >= 0 && index < contexts.Count ? index : 0];
            if (menuContext == null)
            {
                return;
            }
            var data = new ResolveWidgetData
            {
                MenuContext = menuContext,
                Guid = ChildGuid,
                WidgetArgs = parameter,
                TabTitle = tabTitle,
                IsSelect = isSelect,
                AddType = addType
            };
            MdiContainer.Publish(EventPlatformChannelEnum.ResolveWidgetByMdi, new EventPlatformArgs(this, ChildGuid) { Args = data });
        }

        /// <summary>
        /// Raises Closing; unless cancelled, disposes the widgets and leaves the container. A
        /// detached child closes its window, which releases it.
        /// </summary>
        private void Close()
        {
            if (IsDetach)
            {
                (Window.GetWindow(this) as DetachWindow)?.Close();
                return;
            }
            var args = new ClosingEventArgs(ClosingEvent);
            RaiseEvent(args);
            if (args.Cancel)
            {
                return;
            }
            ReleaseAll();
            if (Host != null)
            {
                if (Host.DialogMdiChild == this)
                {
                    Host.DialogMdiChild = null;
                }
                else
                {
                    Host.Children.Remove(this);
                }
            }
        }

        private void ReleaseAll()
        {
            foreach (FrameworkElement item in ItemsSource)
            {
                Dispose(item is ITempWidget temp ? temp.RealContent : item);
            }
            Dispose(AppendView(TitleContent ?? titleContentControl));
            Dispose(AppendView(MaskContent));
        }

        /// <summary>
        /// A detach window closed by the user takes its child with it; the child already left
        /// the workspace's counts when it was detached.
        /// </summary>
        private void DetachWindow_Closed(MdiContainer home, DetachWindow window)
        {
            home.list_detach_window.Remove(window);
            if (IsDetach)
            {
                IsDetach = false;
                window.container.Children.Remove(this);
                ReleaseAll();
            }
        }

        /// <summary>
        /// Puts a detached child back into its container in the normal state; the workspace
        /// counts its widgets again through UpdateOpenedWidgetItem.
        /// </summary>
        private void Attach()
        {
            MdiContainer home = Container;
            if (!IsDetach || home == null)
            {
                return;
            }
            var window = Window.GetWindow(this) as DetachWindow;
            IsDetach = false;
            Host?.Children.Remove(this);
            WindowState = WindowState.Normal;
            home.Children.Add(this);
            window?.Close();
            UpdateButtons();
            home.Activate(this);
            MdiContainer.Publish(EventPlatformChannelEnum.UpdateOpenedWidgetItem, this);
        }

        private void DetachButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsDetach)
            {
                Attach();
            }
            else
            {
                AddDetachWindow(true, ActualWidth, ActualHeight);
            }
        }

        private void SettingButton_Click(object sender, RoutedEventArgs e)
        {
            settingMenu.PlacementTarget = settingButton;
            settingMenu.Placement = PlacementMode.Bottom;
            settingMenu.IsOpen = true;
        }

        /// <summary>
        /// The menu contexts and region types follow the tabs taken out of ItemsSource.
        /// </summary>
        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            List<MenuContext> contexts = Tag as List<MenuContext>;
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                for (int i = 0; i < e.OldItems.Count; i++)
                {
                    if (contexts != null && e.OldStartingIndex < contexts.Count)
                    {
                        contexts.RemoveAt(e.OldStartingIndex);
                    }
                    if (RegionTypeList != null && e.OldStartingIndex < RegionTypeList.Count)
                    {
                        RegionTypeList.RemoveAt(e.OldStartingIndex);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                contexts?.Clear();
                RegionTypeList?.Clear();
            }
            if (tabHeaderPanel != null)
            {
                tabHeaderPanel.Visibility = ItemsSource.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The selected tab sets SelectedRegionType, turns a TempWidget into its real widget, and
        /// tells the workspace when this child is the active one.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != PART_TabControl)
            {
                return;
            }
            int index = PART_TabControl.SelectedIndex;
            if (RegionTypeList != null && index >= 0 && index < RegionTypeList.Count)
            {
                SelectedRegionType = RegionTypeList[index];
            }
            if (PART_TabControl.SelectedItem is ITempWidget temp && temp.RealContent != null)
            {
                Dispatcher.BeginInvoke(new Action(() => ShowRealContent(temp)));
            }
            if (IsActive)
            {
                PublishFocus();
            }
        }

        /// <summary>
        /// The TempWidget's place in ItemsSource goes to its real widget, which then takes the
        /// TempWidget's title and its new-tab parameter or saved setting.
        /// </summary>
        private void ShowRealContent(ITempWidget temp)
        {
            var holder = temp as FrameworkElement;
            int index = ItemsSource.IndexOf(holder);
            if (index < 0)
            {
                return;
            }
            FrameworkElement real = temp.RealContent;
            if (holder.Tag != null)
            {
                real.Tag = holder.Tag;
            }
            PrepareContent(real);
            ItemsSource[index] = real;
            PART_TabControl.SelectedItem = real;
            try
            {
                temp.SetNewTabParameterToContent();
            }
            catch (Exception ex)
            {
                Log(ex);
            }
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (!isToolWindow && !IsDetach)
                {
                    maximizeButton_Click(null, null);
                }
                return;
            }
            if (IsDetach)
            {
                Window.GetWindow(this)?.DragMove();
                return;
            }
            if (Host == null || Host.DialogMdiChild == this || WindowState != WindowState.Normal)
            {
                return;
            }
            Point point = e.GetPosition(Host);
            moveOffset = new Point(point.X - Position.X, point.Y - Position.Y);
            isMoving = titleBar.CaptureMouse();
        }

        /// <summary>
        /// The title bar stays inside the container's top and left edges.
        /// </summary>
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMoving && Host != null)
            {
                Point point = e.GetPosition(Host);
                Position = new Point(Math.Max(0, point.X - moveOffset.X), Math.Max(0, point.Y - moveOffset.Y));
            }
        }

        private void TitleBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isMoving)
            {
                isMoving = false;
                titleBar.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Tag R, B or BR says which edges the thumb moves; sizes stay at or above the minimums.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (WindowState != WindowState.Normal)
            {
                return;
            }
            string tag = (string)((Thumb)sender).Tag;
            if (tag.Contains("R"))
            {
                Width = Math.Max(MinWidth, ActualWidth + e.HorizontalChange);
            }
            if (tag.Contains("B"))
            {
                Height = Math.Max(MinHeight, ActualHeight + e.VerticalChange);
            }
            e.Handled = true;
        }

        /// <summary>
        /// A press on a tab header (not its close button) of a docked child with more than one
        /// tab may start dragging that tab out.
        /// </summary>
        private void TabControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragItem = null;
            DependencyObject source = e.OriginalSource as DependencyObject;
            TabItem tabItem = FindAncestor<TabItem>(source);
            if (tabItem != null && FindAncestor<ButtonBase>(source) == null
                && ItemsControl.ItemsControlFromItemContainer(tabItem) == PART_TabControl
                && ItemsSource.Count > 1 && !IsDetach && Host != null && Host == Container)
            {
                dragItem = tabItem.Content as FrameworkElement;
                dragStart = e.GetPosition(Host);
            }
        }

        /// <summary>
        /// Past a few drag distances the tab's picture follows the mouse in the adorner layer.
        /// </summary>
        private void TabControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (dragItem == null)
            {
                return;
            }
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                EndTabDrag();
                return;
            }
            if (dragAdorner == null)
            {
                Point point = e.GetPosition(Host);
                if (Math.Abs(point.X - dragStart.X) < SystemParameters.MinimumHorizontalDragDistance * 4
                    && Math.Abs(point.Y - dragStart.Y) < SystemParameters.MinimumVerticalDragDistance * 4)
                {
                    return;
                }
                dragLayer = AdornerLayer.GetAdornerLayer(Host);
                if (dragLayer == null)
                {
                    dragItem = null;
                    return;
                }
                dragAdorner = new DragAdorner(Host) { Brush = new VisualBrush(dragItem) { Stretch = Stretch.None } };
                dragLayer.Add(dragAdorner);
                PART_TabControl.CaptureMouse();
            }
            var size = new Size(Math.Min(Math.Max(dragItem.ActualWidth, 120), 320), Math.Min(Math.Max(dragItem.ActualHeight, 80), 240));
            dragAdorner.Rect = new Rect(e.GetPosition(dragLayer), size);
        }

        /// <summary>
        /// A tab dropped in the container outside this child becomes a child of its own there.
        /// </summary>
        private void TabControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (dragAdorner != null && dragItem != null)
            {
                FrameworkElement view = dragItem;
                Point point = e.GetPosition(Host);
                EndTabDrag();
                if (!new Rect(Position, RenderSize).Contains(point) && new Rect(Host.RenderSize).Contains(point))
                {
                    SplitTab(view, point);
                }
                e.Handled = true;
                return;
            }
            EndTabDrag();
        }

        private void EndTabDrag()
        {
            dragItem = null;
            if (dragAdorner != null)
            {
                dragLayer?.Remove(dragAdorner);
                dragAdorner = null;
                PART_TabControl.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Splitted is raised while the new child is still empty, so a handler may set it up;
        /// then the tab moves over with its menu context.
        /// </summary>
        private void SplitTab(FrameworkElement view, Point point)
        {
            MdiContainer home = Host;
            int index = ItemsSource.IndexOf(view);
            if (index < 0)
            {
                return;
            }
            MenuContext menuContext = Tag is List<MenuContext> contexts && index < contexts.Count ? contexts[index] : null;
            var child = new MdiChild
            {
                Container = Container,
                Title = Title,
                StartUpParam = StartUpParam,
                WidgetTitle = WidgetTitle,
                Width = NormalWidth,
                Height = NormalHeight,
                MinWidth = MinWidth,
                MinHeight = MinHeight,
                Topmost = Topmost,
                AutoHideTitle = AutoHideTitle
            };
            home.RaiseSplitted(this, child);
            ItemsSource.Remove(view);
            child.AddContent(view, menuContext);
            child.Position = new Point(point.X, point.Y);
            home.Children.Add(child);
            home.Activate(child);
        }

        private static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return element as T;
        }
    }
}
