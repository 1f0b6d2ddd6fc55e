/*
 * Routes the container's menu clicks and manages the MDI child windows that host widgets. A click
 * on an item either passes work to an external app launcher, starts a child process, or builds an
 * MdiChild holding widgets resolved from the module container. Opening and closing share per-key
 * counters and view lists, keyed by region type name plus start-up parameter and sometimes plus a
 * widget title, so the opened-widget menu stays in step. AddMdiChildToMdiContainer prepares those
 * keys right away but queues the real work on the dispatcher at Background priority, so the child
 * appears only after the call returns. SavePage and SaveAllPage choose a page name from a fixed
 * "last" name, an existing page file or a dialog, then either forward the save to the main window
 * as a topic or call DoSavePage.
 */
using Newtonsoft.Json.Linq;
using Prism;
using Prism.Ioc;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Infrastructure.Style;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WidgetsContainer.ViewModels;
using WPF.MDI;
using I4Framework;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// WidgetsContainerControl.xaml 的互動邏輯
    /// </summary>
    [TemplatePart(Name = "PART_MdiContainer", Type = typeof(MdiContainer))]
    [TemplatePart(Name = "PART_Menu", Type = typeof(Menu))]
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Asks for the app store by publishing the "App_ShowAppStore" topic through the quote
        /// service. When no quote service has been set, the click does nothing.
        /// </summary>
        private void Item_appstore_Click(object sender, RoutedEventArgs e)
        {
            if (_quoteService != null)
            {
                _quoteService.TopicPublish("App_ShowAppStore", 0, "");
            }
        }

        /// <summary>
        /// Resolves the style manager from the module's container and appends its resource
        /// dictionary to the application-wide merged dictionaries. Every call adds one more
        /// dictionary. On a key lookup, WPF gives precedence to dictionaries merged later.
        /// </summary>
        private void SetStyle()
        {
            var styleEngineManager = WidgetsContainerModule.ContainerProvider.Resolve<IStyleManager>();
            Application.Current.Resources.MergedDictionaries.Add(styleEngineManager.GetResourceDictionary());
        }

        /// <summary>
        /// The menu item's Tag picks the path. A string starting "APPID:" launches an app by id. A
        /// string starting "MC:" sends the header and the rest of the text. A MenuContext opens a
        /// widget inside this container. The header and start-up parameter are kept in fields
        /// because SetMdiChildProperty reads click_menuItem_startUpParam later.
        /// </summary>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            // These fields are cleared first so a value from an earlier click cannot carry into
            // this one, including a click whose sender is not a MenuItem.
            click_menuItem_title = "";
            click_menuItem_startUpParam = "";
            if (sender is MenuItem menuItem)
            {
                click_menuItem_title = menuItem.Header.ToString();
                // Start-up parameters are found by header text, so two items with the same header
                // share one parameter.
                if (dict_StartUpParam.ContainsKey(click_menuItem_title))
                {
                    click_menuItem_startUpParam = dict_StartUpParam[click_menuItem_title];
                }

                if (menuItem.Tag.ToString().StartsWith("APPID:"))
                {
                    // The id is the text after the first colon: "APPID:abc" gives "abc", and
                    // "APPID:a:b" gives only "a".
                    string app_id = menuItem.Tag.ToString().Split(':')[1];
                    MssageSender.ExecI4App(app_id);
                }
                else if (menuItem.Tag.ToString().StartsWith("MC:"))
                {
                    // Substring(3) removes "MC:", and the header and the remainder are joined with
                    // a comma. For header "T1" and tag "MC:[1,2]", the sent text is "T1,[1,2]".
                    String listJsonStr = menuItem.Tag.ToString().Substring(3);
                    String appmcBackupThreadId = menuItem.Header.ToString();
                    this.MssageSender.ExecMCApp(appmcBackupThreadId + "," + listJsonStr);
                }
                else if (menuItem.Tag is MenuContext menuContext)
                {
                    Trace.WriteLine("[OnClick] menuContext.GetHashCode=" + menuContext.GetHashCode());
                    string RegionType = menuContext.RegionType.ToString();
                    // Every counter and view list for this click uses the key region type name
                    // plus start-up parameter, for example "Quote" + "TW" = "QuoteTW". Both
                    // entries are created here so the later indexing and increments find them.
                    if (!dict_RegionTypeCount.ContainsKey(RegionType + click_menuItem_startUpParam))
                    {
                        dict_RegionTypeCount[RegionType + click_menuItem_startUpParam] = 0;
                    }
                    if (!dict_RegionTypeView.ContainsKey(RegionType + click_menuItem_startUpParam))
                    {
                        dict_RegionTypeView[RegionType + click_menuItem_startUpParam] = new List<System.Windows.FrameworkElement>();
                    }
                    // For a single-instance item, a count above zero focuses the first child whose
                    // first context has the same region type and then returns without opening
                    // another. This applies unless MiniMode and MiniModeWidget are both 1. The
                    // search matches region type only, while the count key also includes the
                    // start-up parameter.
                    if (menuContext.SingleInstance)
                    {
                        if (MiniMode != 1 || this.MiniModeWidget != 1)
                        {
                            if (dict_RegionTypeCount[RegionType + click_menuItem_startUpParam] > 0)
                            {
                                foreach (MdiChild mdichild in PART_MdiContainer.Children)
                                {
                                    if (mdichild.Tag is List<MenuContext> list_menuContext)
                                    {
                                        if (list_menuContext[0].RegionType.ToString() == RegionType)
                                        {
                                            mdichild.Focus();
                                            break;
                                        }
                                    }
                                }
                                return;
                            }
                        }
                    }
                    // A dict_NewChildWindow flag of "1" means the widget opens in a separate
                    // process. A fresh GUID is recorded in childGuidHashSet and passed to
                    // StartChildProcess with the region type. This happens only outside double
                    // mini mode and when start_regionType is empty; otherwise the click falls
                    // through and opens in this container.
                    string is_new_child_window = "";
                    string startUpParam = click_menuItem_startUpParam;
                    string menu_title = click_menuItem_title;
                    if (dict_NewChildWindow.ContainsKey(menu_title))
                    {
                        is_new_child_window = dict_NewChildWindow[menu_title];
                    }
                    if (is_new_child_window == "1")
                    {
                        if (MiniMode != 1 || this.MiniModeWidget != 1)
                        {
                            if (string.IsNullOrEmpty(start_regionType))
                            {
                                string childGuid = Guid.NewGuid().ToString("N");
                                this.childGuidHashSet.Add(childGuid);
                                StartChildProcess(childGuid, "", "", menuContext.RegionType.ToString());
                                return;
                            }
                        }
                    }

                    // Open arguments are built only when a start-up parameter exists. With null
                    // arguments, AddMdiChildToMdiContainer uses an empty parameter and turns the
                    // mask on.
                    OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs = null;
                    if (!string.IsNullOrEmpty(startUpParam))
                    {
                        openWidgetEventPlatformArgs = new OpenWidgetEventPlatformArgs(null, Guid.Empty);
                        openWidgetEventPlatformArgs.StartUpParam = startUpParam;
                    }
                    // When a ResolveAction exists and the item is not single-instance, the action
                    // gets the current count and returns the elements to host. All of them go into
                    // one new MdiChild, created on the first element, and the count rises once per
                    // element. This path runs synchronously. If the list is empty, no child is
                    // created.
                    if (menuContext.ResolveAction != null && !menuContext.SingleInstance)
                    {
                        List<FrameworkElement> list_ele = menuContext.ResolveAction(dict_RegionTypeCount[RegionType + click_menuItem_startUpParam]);
                        MdiChild mdiChild = null;
                        foreach (FrameworkElement ele in list_ele)
                        {
                            dict_RegionTypeCount[RegionType + click_menuItem_startUpParam]++;
                            if (mdiChild == null)
                            {
                                mdiChild = new MdiChild();
                                mdiChild.Closing += MdiChild_Closing;
                                mdiChild.Loaded += MdiChild_Loaded;

                                List<MenuContext> list_menuContext = new List<MenuContext>();
                                list_menuContext.Add(menuContext);
                                SetMdiChildProperty(mdiChild, list_menuContext, startUpParam);
                                if (menuContext.MinWidth > 0)
                                {
                                    mdiChild.MinWidth = menuContext.MinWidth;
                                }
                                if (menuContext.MinHeight > 0)
                                {
                                    mdiChild.MinHeight = menuContext.MinHeight;
                                }
                                PART_MdiContainer.Children.Add(mdiChild);
                            }
                            // An element without a Tag takes its tab title from
                            // dict_regionType_title, keyed here by region type alone without the
                            // start-up parameter.
                            if (ele.Tag == null)
                            {
                                if (dict_regionType_title.ContainsKey(menuContext.RegionType.ToString()))
                                {
                                    ele.Tag = dict_regionType_title[menuContext.RegionType.ToString()];
                                }
                            }
                            // The element is recorded once in the view list so MdiChild_Closing
                            // can find it and lower the count. The Contains check stops duplicates
                            // when the action returns the same instance again.
                            mdiChild.AddContent(ele, menuContext);
                            if (!dict_RegionTypeView[RegionType + click_menuItem_startUpParam].Contains(ele))
                            {
                                dict_RegionTypeView[RegionType + click_menuItem_startUpParam].Add(ele);
                            }

                            this.UpdateOpenedWidgetItem(mdiChild.Title, RegionType, ele);
                        }
                    }
                    else
                    {
                        AddMdiChildToMdiContainer(
                            menuContext,
                            RegionType,
                            openWidgetEventPlatformArgs);
                    }
                }
            }
        }
        /// <summary>
        /// Creates or reuses an MdiChild for a widget resolved by region type. Only the key setup
        /// runs on the caller's turn. Everything else is queued on the application dispatcher at
        /// Background priority, so the caller returns before the child exists. Exceptions inside
        /// the queued work are logged and never reach the caller.
        /// </summary>
        private void AddMdiChildToMdiContainer(MenuContext menuContext,
                string RegionType,
                OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs, WindowState windowState = WindowState.Normal)
        {
            string StartUpParam = "";
            if (openWidgetEventPlatformArgs != null)
            {
                StartUpParam = openWidgetEventPlatformArgs.StartUpParam;
            }
            CommonLogs.Debug(this, $"[AddMdiChildToMdiContainer] {menuContext.ControlName} StartUpParam={StartUpParam}");
            // The keys are created before queueing so the increments inside the queued delegate
            // always find their entry.
            if (!dict_RegionTypeCount.ContainsKey(RegionType + StartUpParam))
            {
                dict_RegionTypeCount[RegionType + StartUpParam] = 0;
            }
            if (!dict_RegionTypeView.ContainsKey(RegionType + StartUpParam))
            {
                dict_RegionTypeView[RegionType + StartUpParam] = new List<System.Windows.FrameworkElement>();
            }

            if (openWidgetEventPlatformArgs != null)
            {
                if (!string.IsNullOrEmpty(openWidgetEventPlatformArgs.WidgetTitle))
                {
                    // When a widget title is given, a separate counter keyed region type +
                    // parameter + title is used. The queued code increments this key instead of
                    // the plain one, and MdiChild_Closing looks for it by appending the child's
                    // Title.
                    if (!dict_RegionTypeCount.ContainsKey(RegionType + StartUpParam + openWidgetEventPlatformArgs.WidgetTitle))
                    {
                        dict_RegionTypeCount[RegionType + StartUpParam + openWidgetEventPlatformArgs.WidgetTitle] = 0;
                    }
                }
            }
            // This variable is declared outside the delegate and assigned inside it, so it stays
            // null until the queued work runs.
            MdiChild? mdiChild = null;
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
            new ThreadStart(() =>
            {
                try
                {
                    // For excluded region types, an existing child with that region type is
                    // focused and the work stops, so nothing is resolved or counted. If the search
                    // throws, the error is logged and a new child is created below.
                    if (ExcludeRegionTypes.Contains(RegionType))
                    {
                        try
                        {
                            if (PART_MdiContainer != null)
                            {
                                foreach (MdiChild mdichild in PART_MdiContainer.Children)
                                {
                                    if (mdichild.Tag is List<MenuContext> list_menuContext)
                                    {
                                        if (list_menuContext[0].RegionType.ToString() == RegionType)
                                        {
                                            mdichild.Focus();
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ext)
                        {
                            CommonLogs.Error(this, ext);
                        }
                    }

                    #region 指定 FrameworkElement 不強制開啟 MDI Child
                    // If this SourceGuid was recorded earlier, the element it points to is
                    // selected in whichever child holds it, and that child is focused. The earlier
                    // element is reused instead of resolving a new one.
                    if (openWidgetEventPlatformArgs != null)
                    {
                        if (!string.IsNullOrEmpty(openWidgetEventPlatformArgs.SourceGuid))
                        {
                            if (dict_sourceGuid_RegionTypeView.ContainsKey(openWidgetEventPlatformArgs.SourceGuid))
                            {
                                var fe = dict_sourceGuid_RegionTypeView[openWidgetEventPlatformArgs.SourceGuid];
                                foreach (MdiChild _mdiChild in PART_MdiContainer.Children)
                                {
                                    if (_mdiChild.ItemsSource.Contains(fe))
                                    {
                                        _mdiChild.PART_TabControl.SelectedItem = fe;
                                        _mdiChild.Focus();
                                        return;
                                    }
                                }
                            }
                        }
                        // When AddNewWindow is false, the first child whose first context matches
                        // the region type is reused, and the new widget becomes another tab in it.
                        // When it is true, mdiChild stays null and a new child is built.
                        if (openWidgetEventPlatformArgs.AddNewWindow == false)
                        {
                            foreach (MdiChild _mdiChild in PART_MdiContainer.Children)
                            {
                                if (_mdiChild.Tag is List<MenuContext> list_menuContext)
                                {
                                    if (list_menuContext.Count > 0)
                                    {
                                        if (list_menuContext[0].RegionType.ToString() == RegionType)
                                        {
                                            mdiChild = _mdiChild;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion 指定 FrameworkElement 不強制開啟 MDI Child

                    // A new child gets the Closing and Loaded handlers. The mask is turned on only
                    // when there are no arguments, or when Param, Symbol, Month and ClassTypeInfo
                    // are all empty and Args is None. In other words, a widget opened without any
                    // open parameter shows its mask.
                    if (mdiChild == null)
                    {
                        mdiChild = new MdiChild();

                        mdiChild.Closing += MdiChild_Closing;
                        mdiChild.Loaded += MdiChild_Loaded;
                        List<MenuContext> list_menuContext = new List<MenuContext>();
                        list_menuContext.Add(menuContext);
                        SetMdiChildProperty(
                            mdiChild,
                            list_menuContext,
                            StartUpParam,
                            true,
                            openWidgetEventPlatformArgs == null ||
                            (
                                string.IsNullOrEmpty(openWidgetEventPlatformArgs.Param) &&
                                string.IsNullOrEmpty(openWidgetEventPlatformArgs.Symbol) &&
                                openWidgetEventPlatformArgs.ClassTypeInfo == null &&
                                string.IsNullOrEmpty(openWidgetEventPlatformArgs.Month) &&
                                openWidgetEventPlatformArgs.Args == MenuGroupItems.None));
                        // SetMdiChildProperty sets fixed minimums of 300 wide and 400 high. A
                        // context value above zero replaces them here.
                        if (menuContext.MinWidth > 0)
                        {
                            mdiChild.MinWidth = menuContext.MinWidth;
                        }
                        if (menuContext.MinHeight > 0)
                        {
                            mdiChild.MinHeight = menuContext.MinHeight;
                        }
                        if (openWidgetEventPlatformArgs != null)
                        {
                            // Only true raises Topmost. False keeps the value SetMdiChildProperty
                            // copied from the context.
                            if (openWidgetEventPlatformArgs.IsTopmost == true)
                            {
                                mdiChild.Topmost = openWidgetEventPlatformArgs.IsTopmost;
                            }
                        }
                    }

                    if (openWidgetEventPlatformArgs != null)
                    {
                        if (!string.IsNullOrEmpty(openWidgetEventPlatformArgs.WidgetTitle))
                        {
                            mdiChild.WidgetTitle = openWidgetEventPlatformArgs.WidgetTitle;
                        }
                    }
                    // This increment matches the key prepared before queueing: the plain key when
                    // there is no widget title, and the titled key otherwise.
                    if (openWidgetEventPlatformArgs == null || string.IsNullOrEmpty(openWidgetEventPlatformArgs.WidgetTitle))
                    {
                        dict_RegionTypeCount[RegionType + StartUpParam]++;
                    }
                    else
                    {
                        dict_RegionTypeCount[RegionType + StartUpParam + openWidgetEventPlatformArgs.WidgetTitle]++;
                    }
                    // The widget is resolved by its region type from the module container. Whether
                    // it is a new or shared instance depends on how that type is registered there.
                    FrameworkElement ele = WidgetsContainerModule.ContainerProvider.Resolve(menuContext.RegionType) as FrameworkElement;

                    CommonLogs.Debug(this, "Resolve " + menuContext.RegionType);
                    if (openWidgetEventPlatformArgs != null)
                    {
                        if (!string.IsNullOrEmpty(openWidgetEventPlatformArgs.WidgetTitle))
                        {
                            // A widget title overrides the child's title and is remembered twice:
                            // by region type, and by the child's hash code.
                            dict_regionType_title2[menuContext.RegionType.ToString()] = openWidgetEventPlatformArgs.WidgetTitle;
                            mdiChild.Title = openWidgetEventPlatformArgs.WidgetTitle;
                            dict_mdichild_widgetTitle[mdiChild.GetHashCode()] = openWidgetEventPlatformArgs.WidgetTitle;
                        }
                        // The open arguments are passed to widgets that accept them.
                        // IChannelObject gets the args Guid as its channel id, and
                        // IMasterOpenWidget gets the whole argument object. The
                        // SourceGuid-to-element mapping lets a later open with the same SourceGuid
                        // take the reuse path above.
                        if (ele is IChannelObject channelObject)
                        {
                            channelObject.SetChannelId(openWidgetEventPlatformArgs.Guid);
                        }
                        if (ele is IMasterOpenWidget masterOpenWidget)
                        {
                            masterOpenWidget.SetOpenParameter(openWidgetEventPlatformArgs);
                        }
                        if (!string.IsNullOrEmpty(openWidgetEventPlatformArgs.SourceGuid))
                        {
                            dict_sourceGuid_RegionTypeView[openWidgetEventPlatformArgs.SourceGuid] = ele;
                        }
                    }
                    // The child is added to the container only when it is not already there, which
                    // happens when an existing child was reused.
                    mdiChild.AddContent(ele, menuContext);
                    if (!PART_MdiContainer.Children.Contains(mdiChild))
                    {
                        PART_MdiContainer.Children.Add(mdiChild);
                    }
                    // Tool windows and excluded region types get the tool-window style. They skip
                    // the tab title, the view list and the opened-widget menu update that other
                    // widgets go through.
                    if (menuContext.IsToolWindow)
                    {
                        CommonLogs.Debug(this, "set MdiChild to SimpleStyle");
                        mdiChild.SetToolWindowStyle();
                    }
                    else if (ExcludeRegionTypes.Contains(RegionType))
                    {
                        CommonLogs.Debug(this, "set MdiChild to SimpleStyle");
                        mdiChild.SetToolWindowStyle();
                    }
                    else
                    {
                        // An untagged element's title comes, in order, from dict_regionType_title
                        // under region type + parameter, then under region type alone, then from
                        // the context's WindowTitle.
                        if (ele.Tag == null)
                        {
                            if (dict_regionType_title.ContainsKey(menuContext.RegionType.ToString() + StartUpParam))
                            {
                                ele.Tag = dict_regionType_title[menuContext.RegionType.ToString() + StartUpParam];
                            }
                            else if (dict_regionType_title.ContainsKey(menuContext.RegionType.ToString()))
                            {
                                ele.Tag = dict_regionType_title[menuContext.RegionType.ToString()];
                            }
                            else
                            {
                                ele.Tag = menuContext.WindowTitle;
                            }
                        }

                        CommonLogs.Debug(this, "Create MenuItem " + menuContext.RegionName);
                        if (!dict_RegionTypeView[RegionType + StartUpParam].Contains(ele))
                        {
                            dict_RegionTypeView[RegionType + StartUpParam].Add(ele);
                        }
                        // The opened-widget entry carries the widget title when one was given, so
                        // it can be told apart from untitled widgets of the same region type.
                        if (openWidgetEventPlatformArgs == null || string.IsNullOrEmpty(openWidgetEventPlatformArgs.WidgetTitle))
                        {
                            this.UpdateOpenedWidgetItem(mdiChild.Title, RegionType, ele);
                        }
                        else
                        {
                            this.UpdateOpenedWidgetItem(mdiChild.Title, RegionType, ele, openWidgetEventPlatformArgs.WidgetTitle);
                        }
                    }

                    // The new tab is selected and its child focused only when the child's tab
                    // control actually holds the element.
                    if (mdiChild.PART_TabControl != null && mdiChild.PART_TabControl.Items.Contains(ele))
                    {
                        mdiChild.PART_TabControl.SelectedItem = ele;
                        mdiChild.Focus();
                    }
                    if (openWidgetEventPlatformArgs != null)
                    {
                        if (openWidgetEventPlatformArgs.From != null)
                        {
                            // A widget opened from another MdiChild is placed 15 units right of
                            // and below that child's top-left corner. A source at (100, 50) gives
                            // (115, 65).
                            if (openWidgetEventPlatformArgs.From is MdiChild from_mdiChild)
                            {
                                Point mousePosition = new Point(from_mdiChild.Left + 15, from_mdiChild.Top + 15);
                                mdiChild.Position = mousePosition;
                            }
                        }
                    }
                    // In double mini mode each child is detached into its own window sized from
                    // the context's Width and Height. The container reference is set first if it
                    // is missing.
                    if (mdiChild is not null && MiniMode == 1 && this.MiniModeWidget == 1)
                    {
                        if (mdiChild.Container == null)
                        {
                            mdiChild.Container = this.PART_MdiContainer;
                        }
                        mdiChild.AddDetachWindow(false, menuContext.Width, menuContext.Height);
                    }
                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }
            }));
        }

        /// <summary>
        /// Undoes the bookkeeping done when widgets were opened. The handler unsubscribes itself
        /// first, so a repeated Closing on the same child does nothing. A child with no items
        /// returns early. The start-up parameter is looked up by the child's Title, because
        /// dict_StartUpParam is keyed by menu header text. A child whose title differs from its
        /// header therefore uses an empty parameter.
        /// </summary>
        private void MdiChild_Closing(object sender, RoutedEventArgs e)
        {
            try
            {
                MdiChild mdiChild = sender as MdiChild;
                mdiChild.Closing -= MdiChild_Closing;
                if (mdiChild.ItemsSource.Count == 0)
                    return;
                List<MenuContext> list_menuContext = (mdiChild as FrameworkElement).Tag as List<MenuContext>;

                string mdichild_title = mdiChild.Title;
                string startUpParam = "";
                if (dict_StartUpParam.ContainsKey(mdichild_title))
                {
                    startUpParam = dict_StartUpParam[mdichild_title];
                }
                foreach (MenuContext menuContext in list_menuContext)
                {
                    string RegionType = menuContext.RegionType.ToString();
                    // For each context and each hosted element, the element, or a TempWidget's
                    // RealContent, is removed from the view list. Each removal lowers one counter,
                    // clamped at zero, and refreshes the opened-widget menu. A child holding two
                    // tabs of one region type lowers that counter by two.
                    foreach (FrameworkElement ele in mdiChild.ItemsSource)
                    {
                        bool isRemoved = false;
                        if (dict_RegionTypeView[RegionType + startUpParam].Contains(ele))
                        {
                            dict_RegionTypeView[RegionType + startUpParam].Remove(ele);
                            isRemoved = true;
                        }
                        else if (ele is TempWidget tempWidget)
                        {
                            if (dict_RegionTypeView[RegionType + startUpParam].Contains(tempWidget.RealContent))
                            {
                                dict_RegionTypeView[RegionType + startUpParam].Remove(tempWidget.RealContent);
                                isRemoved = true;
                            }
                        }
                        if (isRemoved)
                        {
                            // The titled key is checked first. Children opened with a widget title
                            // take that title as their Title, so region type + parameter + Title
                            // matches the key created when they were opened.
                            if (dict_RegionTypeCount.ContainsKey(RegionType + startUpParam + mdiChild.Title))
                            {
                                dict_RegionTypeCount[RegionType + startUpParam + mdiChild.Title]--;
                                if (dict_RegionTypeCount[RegionType + startUpParam + mdiChild.Title] < 0)
                                {
                                    dict_RegionTypeCount[RegionType + startUpParam + mdiChild.Title] = 0;
                                }
                                this.UpdateOpenedWidgetItem(mdiChild.Title, RegionType, null, mdiChild.Title);
                            }
                            else if (dict_RegionTypeCount.ContainsKey(RegionType + startUpParam))
                            {
                                dict_RegionTypeCount[RegionType + startUpParam]--;

                                if (dict_RegionTypeCount[RegionType + startUpParam] < 0)
                                {
                                    dict_RegionTypeCount[RegionType + startUpParam] = 0;
                                }
                                this.UpdateOpenedWidgetItem(mdiChild.Title, RegionType, null);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Sets the child's title, name, size, topmost flag and overlay regions from the first
        /// context only; any other contexts in the list are not read. Exceptions are logged, so a
        /// failure can leave the child only partly configured.
        /// </summary>
        private void SetMdiChildProperty(
            MdiChild mdiChild,
            List<MenuContext> list_menuContext,
            string startUpParam,
            bool useTitleContent = true,
            bool useMaskContent = true)
        {
            try
            {
                string mdi_child_title = list_menuContext[0].WindowTitle;
                string real_startUpParam = "";
                // A non-empty click_menuItem_startUpParam wins over the argument. Because OnClick
                // is the only place that resets it, a value left by the last menu click also
                // applies to later opens made in code. For example, after a click with "TW", an
                // open passing "US" still gets "TW".
                if (!string.IsNullOrEmpty(click_menuItem_startUpParam))
                {

                    real_startUpParam = click_menuItem_startUpParam;
                }
                else if (!string.IsNullOrEmpty(startUpParam))
                {

                    real_startUpParam = startUpParam;
                }
                mdiChild.StartUpParam = real_startUpParam;
                // The title is chosen in this order: dict_regionType_title under region type +
                // parameter, then under region type alone, then the framework resource named after
                // the type's Name. If that result is empty, the context's WindowTitle is used.
                if (dict_regionType_title.ContainsKey(list_menuContext[0].RegionType.ToString() + real_startUpParam))
                {
                    mdi_child_title = dict_regionType_title[list_menuContext[0].RegionType.ToString() + real_startUpParam];
                }
                else if (dict_regionType_title.ContainsKey(list_menuContext[0].RegionType.ToString()))
                {
                    mdi_child_title = dict_regionType_title[list_menuContext[0].RegionType.ToString()];
                }
                else
                {
                    mdi_child_title = I4Framework.Func.GetResource(list_menuContext[0].RegionType.Name)!.ToString()!;
                }
                if (string.IsNullOrEmpty(mdi_child_title))
                {
                    mdi_child_title = list_menuContext[0].WindowTitle;
                }
                mdiChild.Title = mdi_child_title;
                // Name comes from WindowTitle, not the displayed title. The 400 by 300 minimums
                // here are defaults that callers replace with context values afterwards.
                mdiChild.Name = list_menuContext[0].WindowTitle;
                mdiChild.Height = list_menuContext[0].Height;
                mdiChild.Width = list_menuContext[0].Width;
                mdiChild.MinHeight = 400;
                mdiChild.MinWidth = 300;
                mdiChild.Topmost = list_menuContext[0].Topmost;
                mdiChild.AutoHideTitle = list_menuContext[0].AutoHideTitle;
                // The region type list is always left empty, either newly created or cleared,
                // whether the child is new or reused.
                if (mdiChild.RegionTypeList == null)
                {
                    mdiChild.RegionTypeList = new List<Type>();
                }
                else
                {
                    mdiChild.RegionTypeList.Clear();
                }
                // Prism's RegionManager.SetRegionName makes each ContentControl a named region, so
                // views registered for that region appear in the title bar or mask. The title
                // region needs useTitleContent to be true. The mask content is created whenever a
                // mask region is named, but IsMask is switched on only when useMaskContent is
                // true.
                if (useTitleContent && !String.IsNullOrEmpty(list_menuContext[0].MdiChildTitleRegionType))
                {
                    ContentControl contentControl = new ContentControl();
                    RegionManager.SetRegionName(contentControl, list_menuContext[0].MdiChildTitleRegionType);
                    mdiChild.TitleContent = contentControl;
                }
                if (!String.IsNullOrEmpty(list_menuContext[0].MdiChildMaskRegionType))
                {
                    ContentControl contentControl2 = new ContentControl();
                    RegionManager.SetRegionName(contentControl2, list_menuContext[0].MdiChildMaskRegionType);
                    mdiChild.MaskContent = contentControl2;
                    if (useMaskContent)
                    {
                        mdiChild.IsMask = true;
                    }
                }
            }
            catch (Exception Ex)
            {
                CommonLogs.Error(this, Ex);
            }
        }

        /// <summary>
        /// Saves this window's page first, then, only if that worked, each child process listed in
        /// dict_child_window_name that is not silent. Results are combined with &amp;&amp;, so
        /// after the first failure no further child saves are attempted. Keys are copied with
        /// ToList before looping. GetProcessById throws for a pid that is not running, and that
        /// error is logged before the loop moves on.
        /// </summary>
        private bool SaveAllPage()
        {
            bool isSavePage = false;
            isSavePage = SavePage(child_pid: "");
            if (isSavePage)
            {
                foreach (string child_pid in dict_child_window_name.Keys.ToList())
                {
                    try
                    {
                        if (list_silent_window_pid.Contains(child_pid)) continue;

                        int pid = 0;
                        if (int.TryParse(child_pid, out pid) && Process.GetProcessById(pid) != null)
                        {
                            isSavePage = isSavePage && SavePage(child_pid: child_pid);
                        }
                    }
                    catch (Exception ex)
                    {
                        CommonLogs.Error(this, ex);
                    }
                }
            }
            return isSavePage;
        }

        /// <summary>
        /// Silent mode always returns false. With use_last, the page name becomes "last" in the
        /// main window, or windowName + "_last" in a child window. Otherwise the name is resolved
        /// from the child pid, the window title, an existing page file or a dialog. The method then
        /// either publishes the save to the main window or falls through to DoSavePage.
        /// </summary>
        private bool SavePage(bool use_last = false, string child_pid = "")
        {
            if (m_silent_mode == 1) return false;
            CommonLogs.Debug(this, "SavePage use_last=" + use_last + " pageName=" + pageName);
            if (use_last)
            {
                if (isChildWindow)
                {
                    // If windowName already ends with "_last", pageName keeps whatever value it
                    // held before this call.
                    if (!windowName.EndsWith("_last"))
                    {
                        pageName = windowName + "_last";
                    }
                }
                else
                {
                    pageName = "last";
                }
            }
            else
            {
                string child_window_name = "";
                // The pid is turned into a window name through dict_child_window_name. An unknown
                // pid leaves the name null, which the emptiness checks below treat as no name.
                if (!string.IsNullOrEmpty(child_pid))
                {
                    dict_child_window_name.TryGetValue(child_pid, out child_window_name);
                }
                // Inside a child window, the name is read from the main window's title label with
                // "_last" removed. This replaces any name found from the pid.
                if (isChildWindow)
                {
                    child_window_name = (I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitle") as System.Windows.Controls.Label)!.Content.ToString()!.Replace("_last", "");
                }
                CommonLogs.Debug(this, "SavePage child_window_name=" + child_window_name);
                string selected_page = "";
                if (!string.IsNullOrEmpty(child_window_name))
                {
                    // A file in the Pages folder under the app root named PAGE_FILE followed by
                    // the window name means the page already exists. Saving then reuses that name
                    // without showing the dialog.
                    string pagePath = I4Framework.Prop.AppRootPath + @"Pages";

                    if (Directory.Exists(pagePath))
                    {
                        string[] files = Directory.GetFiles(pagePath);
                        if (files.Length > 0)
                        {
                            foreach (var file in files)
                            {
                                FileInfo fileInfo = new FileInfo(file);
                                if (fileInfo.Name == $"{PAGE_FILE}{child_window_name}")
                                {
                                    selected_page = child_window_name;
                                    break;
                                }
                            }
                        }
                    }

                }

                if (!string.IsNullOrEmpty(selected_page))
                {
                    string defaultPageName = selected_page;
                    string path = Assembly.GetEntryAssembly()?.Location;
                    FileInfo fileInfo = new FileInfo(path);
                    if (string.IsNullOrEmpty(defaultPageName))
                    {
                        defaultPageName = windowName;
                    }
                    // In the main window, a non-empty child name means this save belongs to a
                    // child process. The main window publishes SAVE_PAGE followed by the name,
                    // ",PID=" and the pid, returns true, and does not save locally. For name
                    // "Trade" and pid "1234", the topic text is SAVE_PAGE + "Trade,PID=1234".
                    if (isChildWindow == false && !string.IsNullOrEmpty(child_window_name))
                    {
                        //child要求儲存內容時，通知主視窗儲存，會帶pid過去
                        if (!string.IsNullOrEmpty(defaultPageName))
                        {
                            TopicPublish($"{SAVE_PAGE}{defaultPageName},PID=" + child_pid);
                            return true;
                        }
                        return false;
                    }
                    else
                    {
                        pageName = defaultPageName;
                        CommonLogs.Debug(this, "SavePage isChildWindow=" + isChildWindow + " pageName=" + pageName + " windowName=" + windowName);
                    }
                }
                else
                {
                    // When no page file matches, a layout dialog is shown with the child or window
                    // name filled in. Spaces are stripped from that name before it becomes the
                    // suggested layout name.
                    pageSettingWin = new LayoutSettingWindow((int)LayoutCategory.PagePanel);

                    if (!string.IsNullOrEmpty(child_window_name))
                    {
                        pageSettingWin.text_window_name.Text = child_window_name;
                    }
                    if (isChildWindow)
                    {
                        var label = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitle") as System.Windows.Controls.Label;
                        pageSettingWin.text_window_name.Text = label.Content.ToString().Replace("_last", "");
                    }
                    pageSettingWin.text_window_name.Visibility = Visibility.Visible;
                    if (!string.IsNullOrEmpty(pageSettingWin.text_window_name.Text))
                    {
                        pageSettingWin.viewModel.NewLayoutName = pageSettingWin.text_window_name.Text.Trim().Replace(" ", "");
                    }
                    // Setting the owner keeps the dialog tied to this window. ShowDialog blocks
                    // until it closes, and a null or false DialogResult makes SavePage return
                    // false.
                    pageSettingWin.Owner = Window.GetWindow(this);
                    pageSettingWin.ShowDialog();
                    if (pageSettingWin.DialogResult is not null)
                    {
                        if ((bool)pageSettingWin.DialogResult)
                        {
                            // The entered name is trimmed and has all spaces removed. An empty
                            // result falls back to windowName.
                            string defaultPageName = pageSettingWin.viewModel.NewLayoutName.Trim().Replace(" ", "");
                            string path = Assembly.GetEntryAssembly()?.Location;
                            FileInfo fileInfo = new FileInfo(path);
                            if (string.IsNullOrEmpty(defaultPageName))
                            {
                                defaultPageName = windowName;
                            }

                            if (isChildWindow == false && !string.IsNullOrEmpty(child_window_name))
                            {
                                //child要求儲存內容時，通知主視窗儲存，會帶pid過去
                                if (!string.IsNullOrEmpty(defaultPageName))
                                {
                                    TopicPublish($"{SAVE_PAGE}{defaultPageName},PID=" + child_pid);
                                    return true;
                                }
                                return false;
                            }
                            else
                            {
                                pageName = defaultPageName;
                                CommonLogs.Debug(this, "SavePage isChildWindow=" + isChildWindow + " pageName=" + pageName + " windowName=" + windowName);
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }

                }

            }
            // Every path that gets here, including use_last, needs a non-empty pageName. With one,
            // DoSavePage writes the page and the method returns true; otherwise it returns false.
            if (string.IsNullOrEmpty(pageName))
            {
                return false;
            }
            DoSavePage(pageName);
            return true;
        }

    }
}
