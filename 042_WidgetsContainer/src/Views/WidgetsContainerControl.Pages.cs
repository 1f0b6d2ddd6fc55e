/*
 * Saves and reopens page layouts for the MDI widget container and rebuilds the favorites section
 * of the widget menu. DoSavePage walks the docked MDI children in stacking order and then the
 * detached windows. It turns each child's geometry, menu contexts and per-tab widget settings into
 * one MdiContainerSettings object and writes it through ConfigStore under PAGE_FILE plus the page
 * name. OpenDefinedPage and OpenPage decide whether a page loads into this window through
 * LoadLayout or is handed to WakeUpSilentWindow or StartChildProcess with a new GUID.
 * LoadFavoriteList clears every favorite mark, strips the entries above favoritesSeparator, then
 * re-marks entries listed in WorkSpace\UserSetting.ini, sharing pageName, dict_StartUpParam,
 * menuContextMap and the MiniMode flags with the rest of the class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using WPF.MDI;
using Puzzle.Predefine.Domains.Menu;
using System.Threading;
using System.ComponentModel;
using Puzzle.Predefine.Domains.Services.Quote;
using WidgetsContainer.ViewModels;
using Puzzle.Predefine.Interfaces;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using DCoreConnector;
using Prism.Regions;
using Puzzle.Predefine.Domains;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.Windows.Media.Animation;
using System.Windows.Interop;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// Widgets Container
    /// </summary>
    /// <remarks>
    /// Inherits UserControl.
    /// Implements IComponentConnector.
    /// </remarks>
    public partial class WidgetsContainerControl : UserControl
	{
        /// <summary>
        /// 覆寫存檔
        /// 存頁設定
        /// </summary>
        /// <param name="page_name">頁名</param>
        private void DoSavePage(string page_name)
        {
            // A null or empty page name returns before anything is queued on the dispatcher, so no
            // file is written and pageName keeps its previous value.
            if (string.IsNullOrEmpty(page_name))
            {
                return; // 目前是預期留空的狀況, 所以先處理為正常情況靜默退出.
            }

            // The whole save is queued on this control's Dispatcher at Normal priority, and the
            // trailing Wait() blocks the caller until that operation has run. When DoSavePage
            // returns, the file has therefore been written or the failure logged. All reads of
            // window geometry, MdiChild properties and widget settings happen on the dispatcher's
            // thread.
            this.Dispatcher.BeginInvoke(

                DispatcherPriority.Normal,
                new ThreadStart(
                        () =>
                        {
                            // One try block wraps the whole save. Any exception raised before
                            // SavePublicConfig means no file is written for this call, including
                            // one thrown by a single widget outside the inner WidgetTitle blocks.
                            try
                            {

                                // pageName is assigned first because the file key, WindowName and
                                // the child-window titles all read the field. It stays set to the
                                // new name even if the save later fails.
                                pageName = page_name;

                                // LayoutSettingCollection here and each child's
                                // SettingStringCollection below are added to directly, so a
                                // freshly constructed settings object is expected to already hold
                                // them.
                                var setting = new MdiContainerSettings() { FileName = pageName };

                                // With MiniMode 1 the outer bounds come from the
                                // MainWindow_Left/Top/Height/Width fields rather than from
                                // thisWindow. In every other mode the live Left, Top, Height and
                                // Width of thisWindow are stored.
                                if (MiniMode == 1)
                                {
                                    setting.X = MainWindow_Left;
                                    setting.Y = MainWindow_Top;
                                    setting.Height = MainWindow_Height;
                                    setting.Width = MainWindow_Width;
                                }
                                else
                                {
                                    setting.X = thisWindow.Left;
                                    setting.Y = thisWindow.Top;
                                    setting.Height = thisWindow.Height;
                                    setting.Width = thisWindow.Width;
                                }
                                // WindowState always comes from thisWindow, whichever branch
                                // supplied the bounds.
                                setting.WindowState = thisWindow.WindowState;

                                // i becomes the saved Z value. It advances only for children that
                                // are actually written, so stored Z values run 0, 1, 2… with no
                                // gaps even when children are skipped.
                                int i = 0;
                                if (PART_MdiContainer.Children.Count > 0)
                                {
                                    List<MdiChild> children = PART_MdiContainer.Children.ToList();

                                    // Sorting by Panel ZIndex ascending puts the bottom-most child
                                    // first. For example, children with ZIndex 5, 2 and 9 are
                                    // visited as 2, 5, 9 and saved with Z 0, 1, 2. If the one at 5
                                    // is excluded, the others get Z 0 and 1. Only the ToList copy
                                    // is sorted.
                                    children.Sort((x, y) => Panel.GetZIndex(x).CompareTo(Panel.GetZIndex(y)));

                                    foreach (MdiChild child in children)
                                    {
                                        var menu_list_x = child.Tag as List<MenuContext>;
                                        List<MenuContext> menu_list = menu_list_x;

                                        // A child is saved only when its Tag holds a
                                        // List<MenuContext>, and only the first MenuContext's
                                        // RegionType string is checked against ExcludeRegionTypes.
                                        // An empty list makes menu_list[0] throw, which reaches
                                        // the outer catch and ends the save.
                                        if (menu_list_x != null && !ExcludeRegionTypes.Contains(menu_list[0].RegionType.ToString()))
                                        {
                                            // Current position and size are stored together with
                                            // originalDimension, so both sets of geometry end up
                                            // in the file. MenuContextList is a ToList copy, so
                                            // later changes to the Tag list do not alter this
                                            // setting.
                                            var childSetting = new MdiChildSetting
                                            {
                                                X = child.Position.X,
                                                Y = child.Position.Y,
                                                Z = i,
                                                Height = child.Height,
                                                Width = child.Width,
                                                MenuContextList = menu_list.ToList(),
                                                WindowState = child.WindowState,
                                                Topmost = child.Topmost,
                                                AutoHideTitle = child.AutoHideTitle,
                                                OriginalX = child.originalDimension.X,
                                                OriginalY = child.originalDimension.Y,
                                                OriginalHeight = child.originalDimension.Height,
                                                OriginalWidth = child.originalDimension.Width
                                            };

                                            // A startup parameter is attached only when
                                            // dict_StartUpParam has an entry keyed by the child's
                                            // Title text.
                                            if (dict_StartUpParam.ContainsKey(child.Title))
                                            {
                                                childSetting.StartUpParam = dict_StartUpParam[child.Title];
                                            }

                                            // The child setting is added to the page before its
                                            // tabs are filled. The tab entries appended below
                                            // still reach the file because the collection holds
                                            // this same instance.
                                            setting.LayoutSettingCollection.Add(childSetting);
                                            i++;

                                            // The foreach casts each ItemsSource entry to
                                            // FrameworkElement, so any other item type throws
                                            // InvalidCastException into the outer catch.
                                            foreach (FrameworkElement item in child.ItemsSource)
                                            {
                                                // The TabItemSetting is added first, so every tab
                                                // gets an entry in tab order. A tab that matches
                                                // none of the widget checks below keeps the
                                                // SettingString a new TabItemSetting starts with.
                                                var childTabItem = new TabItemSetting();
                                                childSetting.SettingStringCollection.Add(childTabItem);

                                                // Three sources may set SettingString, in this
                                                // order: ITempWidget on the item, IMasterWidget on
                                                // the item, then IMasterWidget on the item's
                                                // DataContext. Each later match overwrites the
                                                // earlier value, so an item that is both an
                                                // ITempWidget and an IMasterWidget ends with the
                                                // IMasterWidget string.
                                                if (item is ITempWidget)
                                                {
                                                    var obj = item as ITempWidget;
                                                    {
                                                        CommonLogs.Debug(this, "GetSettingString......1");
                                                        childTabItem.SettingString = obj.GetSettingString();
                                                    }
                                                    // When the temporary widget returns null or empty, a
                                                    // JSON object is built from TabTitle and WidgetArgs
                                                    // instead, so the tab still gets a non-empty setting
                                                    // string.
                                                    if (string.IsNullOrEmpty(childTabItem.SettingString))
                                                    {
                                                        //暫存Widget暫時不靠object來轉換。
                                                        JObject jobj = new JObject();

                                                        // Tag always holds the tab title. Symbol fields are
                                                        // added only for the two WidgetArgs shapes below,
                                                        // and any other WidgetArgs type leaves just Tag.
                                                        jobj["Tag"] = obj.TabTitle;

                                                        if (obj.WidgetArgs != null)
                                                        {
                                                            // A single ClassTypeInfo becomes three scalar
                                                            // fields. Reading ExchangeInfo.Code on a null
                                                            // ExchangeInfo throws into the outer catch.
                                                            if (obj.WidgetArgs is ClassTypeInfo)
                                                            {
                                                                ClassTypeInfo old_arg = obj.WidgetArgs as ClassTypeInfo;

                                                                SymbolType sym = old_arg.SymbolType;
                                                                string symbolType = sym.ToString();
                                                                string ExchangeInfoCode = old_arg.ExchangeInfo.Code;
                                                                string ClassTypeInfoCode = old_arg.Code;

                                                                jobj["_SymbolType"] = symbolType;
                                                                jobj["_ExchangeInfoCode"] = ExchangeInfoCode;
                                                                jobj["_ClassTypeInfoCode"] = ClassTypeInfoCode;
                                                            }
                                                            else if (obj.WidgetArgs is List<ClassTypeInfo>)
                                                            {
                                                                // A list becomes three comma-joined strings built in
                                                                // one loop, so position n in each string belongs to
                                                                // the same info. For example, two infos with
                                                                // exchange codes A and B and codes X and Y give
                                                                // _ExchangeInfoCodeList "A,B" and
                                                                // _ClassTypeInfoCodeList "X,Y". An empty list gives
                                                                // three empty strings.
                                                                List<ClassTypeInfo> new_arg = obj.WidgetArgs as List<ClassTypeInfo>;
                                                                List<string> str_symbolType = new List<string>();
                                                                List<string> str_exchange = new List<string>();
                                                                List<string> str_classType = new List<string>();
                                                                foreach (ClassTypeInfo info in new_arg)
                                                                {
                                                                    SymbolType sym = info.SymbolType;
                                                                    string symbolType = sym.ToString();
                                                                    string ExchangeInfoCode = info.ExchangeInfo.Code;
                                                                    string ClassTypeInfoCode = info.Code;
                                                                    str_symbolType.Add(symbolType);
                                                                    str_exchange.Add(ExchangeInfoCode);
                                                                    str_classType.Add(ClassTypeInfoCode);
                                                                }
                                                                jobj["_SymbolTypeList"] = string.Join(",", str_symbolType);
                                                                jobj["_ExchangeInfoCodeList"] = string.Join(",", str_exchange);
                                                                jobj["_ClassTypeInfoCodeList"] = string.Join(",", str_classType);
                                                            }
                                                        }

                                                        // Serialised without indentation, e.g. {"Tag":"T"}
                                                        // when WidgetArgs is null.
                                                        childTabItem.SettingString = JsonConvert.SerializeObject(jobj);
                                                    }
                                                }

                                                // The title comes from dict_mdichild_widgetTitle
                                                // keyed by the MdiChild's GetHashCode, so every tab
                                                // of one child shares it. An empty string means no
                                                // title is merged below.
                                                var widget_title = "";
                                                if (dict_mdichild_widgetTitle.ContainsKey(child.GetHashCode()))
                                                {
                                                    widget_title = dict_mdichild_widgetTitle[child.GetHashCode()];
                                                }

                                                if (item is IMasterWidget)
                                                {
                                                    CommonLogs.Debug(this, "GetSettingString......3");
                                                    // The master widget's string is taken as is; the
                                                    // step below rewrites it only when there is a title.
                                                    childTabItem.SettingString = (item as IMasterWidget).GetSettingString();

                                                    // The title is merged only when the string parses as
                                                    // a JSON object. The as-cast yields null for arrays
                                                    // or scalars, leaving the string unchanged.
                                                    // Malformed or null text throws, is logged here, and
                                                    // keeps the GetSettingString result, so one bad
                                                    // widget does not abort the save.
                                                    try
                                                    {
                                                        if(!string.IsNullOrEmpty(widget_title))
                                                        {
                                                            var jobj = JsonConvert.DeserializeObject(childTabItem.SettingString) as JObject;
                                                            if(jobj != null)
                                                            {
                                                                jobj["WidgetTitle"] = widget_title;
                                                                childTabItem.SettingString = JsonConvert.SerializeObject(jobj);
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        CommonLogs.Error(this, ex);
                                                    }
                                                }

                                                // This check runs even after the item itself
                                                // matched. A view whose DataContext is an
                                                // IMasterWidget is saved with the view model's
                                                // string, overwriting any value set above.
                                                if (item.DataContext is IMasterWidget)
                                                {
                                                    CommonLogs.Debug(this, "GetSettingString......5");
                                                    // The same WidgetTitle merge as above, applied to
                                                    // the view model's setting string.
                                                    childTabItem.SettingString = (item.DataContext as IMasterWidget).GetSettingString();
                                                    try
                                                    {
                                                        if (!string.IsNullOrEmpty(widget_title))
                                                        {
                                                            var jobj = JsonConvert.DeserializeObject(childTabItem.SettingString) as JObject;
                                                            if (jobj != null)
                                                            {
                                                                jobj["WidgetTitle"] = widget_title;
                                                                childTabItem.SettingString = JsonConvert.SerializeObject(jobj);
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        CommonLogs.Error(this, ex);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Detached windows are saved after all docked children. Only the
                                // first child of each detach window's container is read, and a
                                // window whose container is null or empty is skipped.
                                foreach (var dw in PART_MdiContainer.list_detach_window)
                                {
                                    if (dw.container != null && dw.container.Children.Count > 0)
                                    {
                                        var child = dw.container.Children[0];
                                        if (child != null)
                                        {
                                            var menu_list_x = child.Tag as List<MenuContext>;
                                            List<MenuContext> menu_list = menu_list_x;

                                            // The same Tag and ExcludeRegionTypes filter as for
                                            // docked children.
                                            if (menu_list_x != null && !ExcludeRegionTypes.Contains(menu_list[0].RegionType.ToString()))
                                            {
                                                // Size, position and WindowState come from the
                                                // detach window itself (ActualHeight, ActualWidth,
                                                // Left, Top), while Topmost, AutoHideTitle and
                                                // originalDimension still come from the child. Z is
                                                // left unassigned, i is not advanced, and no
                                                // StartUpParam lookup is made for detached children.
                                                var childSetting = new MdiChildSetting
                                                {
                                                    Height = dw.ActualHeight,
                                                    Width = dw.ActualWidth,
                                                    MenuContextList = menu_list.ToList(),
                                                    WindowState = dw.WindowState,
                                                    Topmost = child.Topmost,
                                                    AutoHideTitle = child.AutoHideTitle,
                                                    OriginalX = child.originalDimension.X,
                                                    OriginalY = child.originalDimension.Y,
                                                    OriginalHeight = child.originalDimension.Height,
                                                    OriginalWidth = child.originalDimension.Width,
                                                    IsDetach = true,
                                                    X = dw.Left,
                                                    Y = dw.Top
                                                };

                                                setting.LayoutSettingCollection.Add(childSetting);

                                                // Tabs are converted exactly as for docked children:
                                                // temporary-widget fallback JSON, then master
                                                // widget, then DataContext master widget, with later
                                                // matches overwriting earlier ones.
                                                foreach (FrameworkElement item in child.ItemsSource)
                                                {
                                                    var childTabItem = new TabItemSetting();
                                                    childSetting.SettingStringCollection.Add(childTabItem);

                                                    if (item is ITempWidget)
                                                    {
                                                        var obj = item as ITempWidget;
                                                        {
                                                            CommonLogs.Debug(this, "GetSettingString......2");
                                                            childTabItem.SettingString = obj.GetSettingString();
                                                        }
                                                        // The fallback JSON uses the same keys as in the
                                                        // docked case.
                                                        if (string.IsNullOrEmpty(childTabItem.SettingString))
                                                        {
                                                            //暫存Widget暫時不靠object來轉換。
                                                            JObject jobj = new JObject();

                                                            jobj["Tag"] = obj.TabTitle;

                                                            if (obj.WidgetArgs != null)
                                                            {
                                                                if (obj.WidgetArgs is ClassTypeInfo)
                                                                {
                                                                    ClassTypeInfo old_arg = obj.WidgetArgs as ClassTypeInfo;

                                                                    SymbolType sym = old_arg.SymbolType;
                                                                    string symbolType = sym.ToString();
                                                                    string ExchangeInfoCode = old_arg.ExchangeInfo.Code;
                                                                    string ClassTypeInfoCode = old_arg.Code;

                                                                    jobj["_SymbolType"] = symbolType;
                                                                    jobj["_ExchangeInfoCode"] = ExchangeInfoCode;
                                                                    jobj["_ClassTypeInfoCode"] = ClassTypeInfoCode;
                                                                }
                                                                else if (obj.WidgetArgs is List<ClassTypeInfo>)
                                                                {
                                                                    List<ClassTypeInfo> new_arg = obj.WidgetArgs as List<ClassTypeInfo>;
                                                                    List<string> str_symbolType = new List<string>();
                                                                    List<string> str_exchange = new List<string>();
                                                                    List<string> str_classType = new List<string>();
                                                                    foreach (ClassTypeInfo info in new_arg)
                                                                    {
                                                                        SymbolType sym = info.SymbolType;
                                                                        string symbolType = sym.ToString();
                                                                        string ExchangeInfoCode = info.ExchangeInfo.Code;
                                                                        string ClassTypeInfoCode = info.Code;
                                                                        str_symbolType.Add(symbolType);
                                                                        str_exchange.Add(ExchangeInfoCode);
                                                                        str_classType.Add(ClassTypeInfoCode);
                                                                    }
                                                                    jobj["_SymbolTypeList"] = string.Join(",", str_symbolType);
                                                                    jobj["_ExchangeInfoCodeList"] = string.Join(",", str_exchange);
                                                                    jobj["_ClassTypeInfoCodeList"] = string.Join(",", str_classType);
                                                                }
                                                            }

                                                            childTabItem.SettingString = JsonConvert.SerializeObject(jobj);
                                                        }
                                                    }

                                                    // The title lookup uses the MdiChild inside the
                                                    // detach window, not the window.
                                                    var widget_title = "";
                                                    if (dict_mdichild_widgetTitle.ContainsKey(child.GetHashCode()))
                                                    {
                                                        widget_title = dict_mdichild_widgetTitle[child.GetHashCode()];
                                                    }

                                                    if (item is IMasterWidget)
                                                    {
                                                        CommonLogs.Debug(this, "GetSettingString......4");
                                                        childTabItem.SettingString = (item as IMasterWidget).GetSettingString();
                                                        try
                                                        {
                                                            if (!string.IsNullOrEmpty(widget_title))
                                                            {
                                                                var jobj = JsonConvert.DeserializeObject(childTabItem.SettingString) as JObject;
                                                                if (jobj != null)
                                                                {
                                                                    jobj["WidgetTitle"] = widget_title;
                                                                    childTabItem.SettingString = JsonConvert.SerializeObject(jobj);
                                                                }
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            CommonLogs.Error(this, ex);
                                                        }
                                                    }

                                                    // As in the docked case, the view model's string
                                                    // overwrites one taken from the item.
                                                    if (item.DataContext is IMasterWidget)
                                                    {
                                                        CommonLogs.Debug(this, "GetSettingString......6");
                                                        childTabItem.SettingString = (item.DataContext as IMasterWidget).GetSettingString();
                                                        try
                                                        {
                                                            if (!string.IsNullOrEmpty(widget_title))
                                                            {
                                                                var jobj = JsonConvert.DeserializeObject(childTabItem.SettingString) as JObject;
                                                                if (jobj != null)
                                                                {
                                                                    jobj["WidgetTitle"] = widget_title;
                                                                    childTabItem.SettingString = JsonConvert.SerializeObject(jobj);
                                                                }
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            CommonLogs.Error(this, ex);
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }

                                // Container-wide values are set last: IsAutoResize mirrors the
                                // container, StartRegionType is the current start_regionType, and
                                // WindowName repeats pageName.
                                setting.IsAutoResize = PART_MdiContainer.IsAutoResize;
                                setting.StartRegionType = start_regionType;
                                setting.WindowName = pageName;
                                // The file key is PAGE_FILE followed by the page name. An
                                // exception after this call is still caught, but the file is
                                // already written.
                                ConfigStore.SavePublicConfig(setting, PAGE_FILE + pageName);
                                CommonLogs.Debug(this, "SavePage file=page_" + pageName);

                                // 如果是子視窗 要改掉主視窗 左上角的I4F 旁邊的 字
                                if (isChildWindow)
                                {
                                    (I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label).Content = pageName.Replace("_last", "");
                                    // Both titles drop every "_last" occurrence, so a page saved
                                    // as Trade_last shows as Trade. Replace removes the substring
                                    // anywhere in the name, not only at the end.
                                    Window.GetWindow(this).Title = pageName.Replace("_last", "");
                                    // The published topic carries the unmodified pageName, e.g.
                                    // CHANGE_NAME followed by "Trade_last,PID=" and this process's
                                    // ID.
                                    TopicPublish(CHANGE_NAME + pageName + ",PID=" + Process.GetCurrentProcess().Id);
                                }

                            }
                            catch (Exception ex)
                            {
                                // Errors are only logged; DoSavePage returns nothing to the
                                // caller, so a failed save shows up only in the log.
                                CommonLogs.Error(this, ex);
                            }
                        })).Wait();
        }

        /// <summary>
        /// Opens a page only when the path exists; a missing file is ignored with no message. The
        /// path reaches OpenPage as its name with isReloadPage false, so the occupied-window rules
        /// there decide where it opens.
        /// </summary>
        private void OpenDefinedPage(string file)
        {
            if (File.Exists(file))
            {
                OpenPage(file);
            }
        }

        /// <summary>
        /// 開啟已經有定義的頁面
        /// </summary>
        /// <param name="name"></param>
        /// <param name="isReloadPage"></param>
        private void OpenPage(string name = "", bool isReloadPage = false)
        {
            // An empty name shows the layout picker and uses its selection. A non-empty name is a
            // page file path or layout name supplied by the caller.
            CommonLogs.Debug(this, "[OpenPage] name=" + name);
            if (string.IsNullOrEmpty(name))
            {
                // The picker is modal and owned by the window hosting this control; pageSettingWin
                // keeps referring to it after it closes.
                pageSettingWin = new LayoutSettingWindow((int)LayoutSettingWindow.LayoutSettingWindowMode.PageLayout)
                {
                    Owner = Window.GetWindow(this)
                };
                pageSettingWin.ShowDialog();
                // DialogResult is a bool?, so only an explicit true continues. Cancelling leaves
                // it false or null, and nothing happens.
                if (pageSettingWin.DialogResult != null && pageSettingWin.DialogResult == true)
                {
                    // inputName is the selected layout's Tag, used below as a file name under
                    // WorkSpace. outputName is the text typed in that layout's text box; an empty
                    // output name ends the method without loading anything.
                    string inputName = pageSettingWin.viewModel.SelectLayout.Tag.ToString();
                    string outputName = pageSettingWin.viewModel.SelectLayout.text_name.Text;

                    if (!string.IsNullOrEmpty(outputName))
                    {
                        // The window counts as occupied in mini mode or when it already has MDI
                        // children. An occupied window never receives the page: a silent window is
                        // woken if any silent PIDs are listed, otherwise a new child process is
                        // started.
                        if (MiniMode == 1 || PART_MdiContainer.Children.Count > 0)
                        {
                            if (list_silent_window_pid.Count > 0)
                            {
                                WakeUpSilentWindow(outputName);
                                return;
                            }

                            // A GUID in "N" format is 32 hex digits without hyphens. It is added
                            // to childGuidHashSet before StartChildProcess is called.
                            string guid = Guid.NewGuid().ToString("N");
                            childGuidHashSet.Add(guid);
                            StartChildProcess(guid, inputName, outputName);
                            return;
                        }

                        //若存檔中指定了起始功能，則開啟子視窗
                        try
                        {
                            // The file path is the entry assembly's directory plus WorkSpace\ plus
                            // the selected name. If that file names a non-empty StartRegionType,
                            // the page also goes to a child process even though this window is
                            // empty.
                            FileInfo fi = new FileInfo(Assembly.GetEntryAssembly().Location);
                            string configFolderPath = fi.Directory.FullName + "\\WorkSpace\\";

                            if(File.Exists(configFolderPath + inputName))
                            {
                                string text = "";

                                // The whole file is read as text; an empty file skips the
                                // StartRegionType check.
                                using (StreamReader sr = new StreamReader(configFolderPath + inputName))
                                {
                                    text = sr.ReadToEnd();
                                    sr.Dispose();
                                }

                                if (!string.IsNullOrEmpty(text))
                                {
                                    // If the text is not a JSON object, jobj is null and the index
                                    // below throws. Like malformed JSON, that is logged by the
                                    // catch, and the method falls through to loading here.
                                    JObject jobj = JsonConvert.DeserializeObject(text) as JObject;
                                    // A missing StartRegionType key, or one whose string form is
                                    // empty, means the page loads into this window.
                                    if (jobj["StartRegionType"] != null && !string.IsNullOrEmpty(jobj["StartRegionType"].ToString()))
                                    {
                                        string guid = Guid.NewGuid().ToString("N");
                                        childGuidHashSet.Add(guid);
                                        StartChildProcess(guid, inputName, outputName);
                                        return;
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            CommonLogs.Error(this, ex);
                        }

                        // Reached when the window is empty and no child process was started,
                        // including after a logged read failure. The Tag name, not the typed name,
                        // is loaded.
                        ShowLoadLayoutErrorMsg(LoadLayout(inputName, LoadLayoutType.Page));
                    }
                }
            }
            else
            {
                // A reload skips every occupied-window check and loads straight into this window.
                // Unlike the other paths, its LoadLayout result is not passed to
                // ShowLoadLayoutErrorMsg.
                if (isReloadPage)
                {
                    LoadLayout(name, LoadLayoutType.Page);
                    return;
                }

                if (PART_MdiContainer.Children.Count > 0 || MiniMode == 1)
                {
                    // WakeUpSilentWindow receives the name as given, which may be a full file path
                    // here, whereas the picker branch passes the typed output name.
                    if (list_silent_window_pid.Count > 0)
                    {
                        WakeUpSilentWindow(name);
                        return;
                    }

                    string guid = Guid.NewGuid().ToString("N");
                    childGuidHashSet.Add(guid);

                    // Only an existing file goes to a child process; the GUID is registered before
                    // this check in both cases.
                    if (File.Exists(name))
                    {
                        FileInfo fi = new FileInfo(name);
                        // The display name is the file name with PAGE_FILE removed. For example, a
                        // file named PAGE_FILE followed by Trade gives Trade. Replace removes
                        // every occurrence, not only a prefix.
                        StartChildProcess(guid, name, fi.Name.Replace(PAGE_FILE, ""));
                        return;
                    }
                    else
                    {
                        // A name that is not an existing file is loaded into this window even
                        // though it is occupied, with any load error shown.
                        ShowLoadLayoutErrorMsg(LoadLayout(name, LoadLayoutType.Page));
                        return;
                    }
                }
                else
                {
                    // An empty, non-mini window loads the named page directly.
                    ShowLoadLayoutErrorMsg(LoadLayout(name, LoadLayoutType.Page));
                    return;
                }
            }
        }

        /// <summary>
        /// 更新我的最愛清單
        /// </summary>
        private void LoadFavoriteList()
        {
            // Rebuilds favorites in four steps: clear every check mark, clear IsFavorite on all
            // menu contexts, delete the old entries above favoritesSeparator, then re-mark from
            // UserSetting.ini.
            CommonLogs.Debug(this, "[LoadFavoriteList] start");
            try
            {
                // Mini mode with MiniModeWidget 1 uses the mini-mode widget button's context menu;
                // every other combination uses the widgets menu. Each step repeats the same test,
                // so all steps work on one menu per call.
                if (MiniMode == 1 && MiniModeWidget == 1)
                {
                    foreach (var regionTypeRoot in MiniModeMenu.self.btn_widget.ContextMenu.Items)
                    {
                        if (regionTypeRoot is MenuItem)
                        {
                            // Only two levels are handled. A root with sub-items has its sub-items
                            // unchecked but not itself, while a root without sub-items is
                            // unchecked itself. Entries that are not MenuItems, such as
                            // separators, are skipped.
                            if ((regionTypeRoot as MenuItem).Items.Count > 0)
                            {
                                foreach (var regionTypeEntry in (regionTypeRoot as MenuItem).Items)
                                {
                                    if (regionTypeEntry is MenuItem)
                                    {
                                        (regionTypeEntry as MenuItem).IsChecked = false;
                                        // The favorite check box is part of the item's control
                                        // template and is found by name. FindName returns null
                                        // when the template lacks it or is not yet applied, and
                                        // then only IsChecked is cleared.
                                        var checkBox = ((regionTypeEntry as MenuItem).Template.FindName("checkBox_isFavorite", (regionTypeEntry as MenuItem)) as CheckBox);
                                        if(checkBox != null)
                                        {
                                            checkBox.IsChecked = false;
                                        }
                                        CommonLogs.Debug(this, $"[LoadFavoriteList] {(regionTypeEntry as MenuItem).Header} 取消最愛");
                                    }
                                }
                            }
                            else
                            {
                                (regionTypeRoot as MenuItem).IsChecked = false;
                                var checkBox = ((regionTypeRoot as MenuItem).Template.FindName("checkBox_isFavorite", (regionTypeRoot as MenuItem)) as CheckBox);
                                if (checkBox != null)
                                {
                                    checkBox.IsChecked = false;
                                }
                                CommonLogs.Debug(this, $"[LoadFavoriteList] {(regionTypeRoot as MenuItem).Header} 取消最愛");
                            }
                        }
                    }

                }
                else
                {
                    foreach (var regionTypeRoot in widgets.Items)
                    {
                        if (regionTypeRoot is MenuItem)
                        {
                            if ((regionTypeRoot as MenuItem).Items.Count > 0)
                            {
                                foreach (var regionTypeEntry in (regionTypeRoot as MenuItem).Items)
                                {
                                    if (regionTypeEntry is MenuItem)
                                    {
                                        (regionTypeEntry as MenuItem).IsChecked = false;
                                        var checkBox = ((regionTypeEntry as MenuItem).Template.FindName("checkBox_isFavorite", (regionTypeEntry as MenuItem)) as CheckBox);
                                        if (checkBox != null)
                                        {
                                            checkBox.IsChecked = false;
                                        }
                                        CommonLogs.Debug(this, $"[LoadFavoriteList] {(regionTypeEntry as MenuItem).Header} 取消最愛");
                                    }
                                }
                            }
                            else
                            {
                                (regionTypeRoot as MenuItem).IsChecked = false;
                                var checkBox = ((regionTypeRoot as MenuItem).Template.FindName("checkBox_isFavorite", (regionTypeRoot as MenuItem)) as CheckBox);
                                if (checkBox != null)
                                {
                                    checkBox.IsChecked = false;
                                }
                                CommonLogs.Debug(this, $"[LoadFavoriteList] {(regionTypeRoot as MenuItem).Header} 取消最愛");
                            }
                        }
                    }
                }

                // Every non-null MenuContext in menuContextMap loses its IsFavorite flag;
                // TryGetValue and the indexer read the same entry.
                foreach (Type menuType in menuContextMap.Keys)
                {
                    MenuContext menuContext;
                    if (menuContextMap.TryGetValue(menuType, out menuContext))
                    {
                        if (menuContextMap[menuType] != null)
                        {
                            menuContextMap[menuType].IsFavorite = false;
                        }
                    }
                }

                // Removal calls RemoveAt(0) once for each position before the separator. For
                // example, a separator at index 3 in a menu of 10 items gives three removals,
                // leaving it at index 0. A separator at index 0 or absent (IndexOf gives -1)
                // removes nothing.
                int start = -1;
                int count = 0;

                //移除按鈕中原先的最愛清單
                if (MiniMode == 1 && MiniModeWidget == 1)
                {
                    start = MiniModeMenu.self.btn_widget.ContextMenu.Items.IndexOf(favoritesSeparator);
                    count = MiniModeMenu.self.btn_widget.ContextMenu.Items.Count;
                    for (int i = 0; i < count; i++)
                    {
                        if (i < start)
                        {
                            MiniModeMenu.self.btn_widget.ContextMenu.Items.RemoveAt(0);
                        }
                    }
                }
                else
                {
                    // The same removal for the widgets menu.
                    start = widgets.Items.IndexOf(favoritesSeparator);
                    count = widgets.Items.Count;
                    for (int i = 0; i < count; i++)
                    {
                        if (i < start)
                        {
                            widgets.Items.RemoveAt(0);
                        }
                    }
                }

                // 重新讀取自選功能
                // 讀取存檔
                FileInfo fi = new FileInfo(Assembly.GetEntryAssembly().Location);
                // Favorites are re-read only when WorkSpace\UserSetting.ini exists next to the
                // entry assembly. Otherwise the menus stay fully cleared and only the separator
                // visibility is updated below.
                string path = fi.Directory.FullName + "\\WorkSpace\\UserSetting.ini";

                if (File.Exists(path))
                {
                    // FavoriteList in section Framework is comma-separated. The default empty
                    // string splits into a single empty token.
                    var favoriteRegionsStr = TCoreAPI.Util.ReadString("Framework", "FavoriteList", "", path);
                    CommonLogs.Debug(this, "LoadLayout FavoriteList=" + favoriteRegionsStr);
                    foreach (var ffrt in favoriteRegionsStr.Split(','))
                    {
                        // First pass per token: the MenuContext whose key type's FullName equals
                        // the token is marked IsFavorite. The break stops at the first matching
                        // type, whether or not its context is null.
                        foreach (Type menuType in menuContextMap.Keys)
                        {
                            if (ffrt == menuType.FullName)
                            {
                                if (!menuContextMap.TryGetValue(menuType, out MenuContext menuContext) || menuContextMap[menuType] == null)
                                {
                                    break;
                                }

                                menuContextMap[menuType].IsFavorite = true;
                                break;
                            }
                        }

                        // Second pass per token: menu entries are matched by RegionType text plus
                        // startup parameter, a different key from the FullName above, so a token
                        // can satisfy either pass.
                        if (MiniMode == 1 && MiniModeWidget == 1)
                        {
                            // The roots are copied with ToList, so the loop enumerates a snapshot
                            // rather than the live ItemCollection.
                            foreach (object regionTypeRoot in MiniModeMenu.self.btn_widget.ContextMenu.Items.Cast<object>().ToList())
                            {
                                // Only sub-items of roots that have children are matched. A leaf
                                // root is never re-marked here, even though the clearing step
                                // unchecked it.
                                if (regionTypeRoot is MenuItem && (regionTypeRoot as MenuItem).Items.Count > 0)
                                {
                                    foreach (object regionTypeEntry in (regionTypeRoot as MenuItem).Items)
                                    {
                                        if (regionTypeEntry is MenuItem)
                                        {
                                            if (regionTypeEntry is MenuItem && (regionTypeEntry as MenuItem).DataContext is MenuContext)
                                            {
                                                var menuItem = regionTypeEntry as MenuItem;
                                                var entryContext = menuItem.DataContext as MenuContext;
                                                // The startup parameter is looked up by the item's
                                                // Header text, the same kind of key DoSavePage uses
                                                // with MdiChild titles.
                                                var name = menuItem.Header.ToString();
                                                var start_param = "";
                                                if (dict_StartUpParam.ContainsKey(name))
                                                {
                                                    start_param = dict_StartUpParam[name];
                                                }

                                                // For example, an entry whose RegionType prints as R
                                                // and whose header maps to startup parameter P
                                                // matches only the token RP; without a parameter, it
                                                // matches R.
                                                if (ffrt == entryContext.RegionType.ToString() + start_param)
                                                {
                                                    AddToFavorites(entryContext, name);
                                                    menuItem.IsChecked = true;

                                                    var checkBox = (menuItem.Template.FindName("checkBox_isFavorite", menuItem) as CheckBox);
                                                    if (checkBox == null)
                                                    {
                                                        // AddToFavorites and IsChecked have already run on a
                                                        // match. Both breaks leave only the sub-item loop,
                                                        // so the search continues in the other roots and one
                                                        // token can mark several entries.
                                                        break;
                                                    }

                                                    checkBox.IsChecked = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The same matching against the widgets menu when not in mini-widget
                            // mode.
                            foreach (object regionTypeRoot in widgets.Items.Cast<object>().ToList())
                            {
                                if (regionTypeRoot is MenuItem && (regionTypeRoot as MenuItem).Items.Count > 0)
                                {
                                    foreach (object regionTypeEntry in (regionTypeRoot as MenuItem).Items)
                                    {
                                        if (regionTypeEntry is MenuItem)
                                        {
                                            if (regionTypeEntry is MenuItem && (regionTypeEntry as MenuItem).DataContext is MenuContext)
                                            {
                                                var menuItem = regionTypeEntry as MenuItem;
                                                var entryContext = menuItem.DataContext as MenuContext;
                                                var name = menuItem.Header.ToString();
                                                var start_param = "";
                                                if (dict_StartUpParam.ContainsKey(name))
                                                {
                                                    start_param = dict_StartUpParam[name];
                                                }

                                                if (ffrt == entryContext.RegionType.ToString() + start_param)
                                                {
                                                    AddToFavorites(entryContext, name);
                                                    menuItem.IsChecked = true;

                                                    var checkBox = (menuItem.Template.FindName("checkBox_isFavorite", menuItem) as CheckBox);
                                                    if (checkBox == null)
                                                    {
                                                        break;
                                                    }

                                                    checkBox.IsChecked = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The separator is shown when menuItemMap holds any entries and collapsed when it
                // is empty; this method does not clear menuItemMap itself.
                if (menuItemMap.Count > 0)
                {
                    favoritesSeparator.Visibility = Visibility.Visible;
                }
                else
                {
                    favoritesSeparator.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the rebuild where it happened and is only logged. This can
                // leave marks cleared or old entries removed without the new ones added.
                CommonLogs.Error(this, ex);
            }
        }
    }
}
