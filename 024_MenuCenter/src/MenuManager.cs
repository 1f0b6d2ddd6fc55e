/*
 * Keeps the entries of one named menu and turns them into WPF menu items. Callers register each
 * MenuContext through UpdateMenuItem, which files it three ways: by RegionType, by WidgetType, and
 * under its group and item number. The lookup methods read those maps back. MakeMenu reads a
 * widget_menu.txt layout and wires a click handler and context onto each listed item whose id
 * matches a registered ControlName, so entries must be registered before MakeMenu runs. Each
 * manager also records a status for every load-completed event the Prism module manager raises
 * after the manager is built.
 */
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using I4Framework;
namespace MenuCenter
{
    public class MenuManager : IMenuManager
    {
        /// <summary>
        /// Set only by the string constructor; a manager built with the parameterless one returns
        /// null from GetMenuName.
        /// </summary>
        private readonly string _menuName;
        private IModuleManager _moduleManager;
        /// <summary>
        /// Called by UpdateMenuItem while it still holds the _menuStruct lock, even when filing the
        /// entry failed.
        /// </summary>
        public Action<MenuContext> OnMenuItemUpdated { get; set; }
        /// <summary>
        /// Holds one status per load-completed event, in arrival order; Clear leaves it untouched.
        /// </summary>
        private List<ModuleLoadedStatus> _moduleLoaded = new List<ModuleLoadedStatus>();

        /// <summary>
        /// Sorted by MenuGroup and then by item number, which is the order MakeMenu walks it;
        /// guarded by a lock on itself.
        /// </summary>
        private SortedList<MenuGroup, SortedList<int, MenuContext>> _menuStruct = new SortedList<MenuGroup, SortedList<int, MenuContext>>();
        /// <summary>
        /// Keeps the first context registered per WidgetType; guarded by readerWriterLockSlim.
        /// </summary>
        private Dictionary<MenuGroupItems, MenuContext> _widgetMap = new Dictionary<MenuGroupItems, MenuContext>();
        private ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();
        private Dictionary<Type, MenuContext> _dictionary = new Dictionary<Type, MenuContext>();
        /// <summary>
        /// Resolves IModuleManager through ServiceLocator, so the locator must be set up before any
        /// manager is created; loads completed earlier are not recorded.
        /// </summary>
        public MenuManager()
        {
            _moduleManager = ServiceLocator.Current.GetInstance<IModuleManager>();
            _moduleManager.LoadModuleCompleted += ModuleManager_LoadModuleCompleted;
            _moduleManager.ModuleDownloadProgressChanged += ModuleManager_ModuleDownloadProgressChanged;
        }

        /// <summary>
        /// Chains to the parameterless constructor so that named managers also subscribe to module
        /// events.
        /// </summary>
        public MenuManager(string menuName) : this()
        {
            this._menuName = menuName;
        }

        private void ModuleManager_ModuleDownloadProgressChanged(object sender, ModuleDownloadProgressChangedEventArgs e)
        {
        }

        public ModuleLoadedStatus[] GetLoadedModules()
        {
            return _moduleLoaded.ToArray();
        }

        /// <summary>
        /// The whole snapshot is built before Add, so any exception while building it is traced and
        /// nothing is added for that event. ErrorMsg holds the exception's full ToString text,
        /// stack trace included.
        /// </summary>
        private void ModuleManager_LoadModuleCompleted(object sender, LoadModuleCompletedEventArgs e)
        {
            try
            {
                _moduleLoaded.Add(
                   new ModuleLoadedStatus()
                   {
                       IsErrorHandled = e.IsErrorHandled,
                       ErrorMsg = e.Error == null ? string.Empty : e.Error.ToString(),

                       DependsOn = new List<string>(e.ModuleInfo.DependsOn),
                       ModuleName = e.ModuleInfo == null ? string.Empty : e.ModuleInfo.ModuleName,
                       ModuleType = e.ModuleInfo == null ? string.Empty : e.ModuleInfo.ModuleType,
                       ModuleFile = e.ModuleInfo == null ? string.Empty : e.ModuleInfo.Ref,
                       ModuleStatus = e.ModuleInfo == null ? string.Empty : e.ModuleInfo.State.ToString()
                   });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Empties only the group structure; the RegionType and WidgetType maps keep their entries,
        /// so Contains and both GetMenuContext overloads still find them.
        /// </summary>
        public void Clear()
        {
            lock (_menuStruct)
            {
                _menuStruct.Clear();
            }
        }

        public string GetMenuName()
        {
            return _menuName;
        }

        public object MakeMenu(RoutedEventHandler OnClick, ILanguageSupport languageSupport)
        {
            List<MenuItem> menuList = new List<MenuItem>();
            bool bWidgetMenu = false;
            List<MenuItem> menuMap = new List<MenuItem>();
            // The culture folder is checked first and the application root second, so a
            // culture-specific layout overrides the shared one. With neither file present, menuMap
            // stays empty and an empty list is returned.
            string filePath = Prop.AppCulturePath + "widget_menu.txt";
            if (!File.Exists(filePath))
                filePath = Prop.AppRootPath + "widget_menu.txt";
            if (File.Exists(filePath))
            {
                bWidgetMenu = true;
                StreamReader sr = new StreamReader(filePath);
                string sLine = null;
                MenuItem menuItem = null;
                MenuItem mi = null;
                string groupHeader = "";
                // A line starting with "[" opens a group, with every bracket removed ("[Tools]"
                // becomes "Tools"). Each other non-blank line becomes a child of the latest group,
                // and lines before the first group are skipped. For example, "Clock,World Clock,x"
                // gives Header "World Clock" and Tag "Clock,x"; fields after the third are
                // dropped.
                while ((sLine = sr.ReadLine()) != null)
                {
                    if (sLine.Trim() != "")
                    {
                        if (sLine.StartsWith("["))
                        {
                            groupHeader = sLine.Replace("[", "").Replace("]", "");
                            menuItem = new MenuItem();
                            menuItem.Header = groupHeader;
                            menuList.Add(menuItem);
                        }
                        else if (groupHeader != "" && menuItem != null)
                        {
                            string[] cfgItems = sLine.Trim().Split(',');
                            mi = new MenuItem();
                            mi.Header = cfgItems[1];
                            mi.Tag = cfgItems[0];
                            if (cfgItems.Length > 2)
                                mi.Tag = mi.Tag + "," + cfgItems[2];
                            menuMap.Add(mi);
                            menuItem.Items.Add(mi);
                        }
                    }
                }
                sr.Close();
            }
            lock (_menuStruct)
            {
                foreach (var group2Menu in _menuStruct)
                {
                    // Entries in MenuGroup.MenuGroup_Void never get a menu item wired.
                    if (group2Menu.Key == MenuGroup.MenuGroup_Void)
                        continue;

                    // Every file item whose id, the Tag text before its first comma, equals this
                    // entry's ControlName gets OnClick, and the context becomes its Tag and
                    // DataContext. Several file items can share one entry.
                    foreach (var item2Menu in group2Menu.Value)
                    {
                        languageSupport.GetString(item2Menu.Value.WindowTitle);
                        if (bWidgetMenu)
                        {
                            foreach (MenuItem mi2 in menuMap)
                            {
                                string[] tgs = mi2.Tag.ToString().Split(',');
                                string id = tgs[0];
                                if (id == item2Menu.Value.ControlName)
                                {
                                    mi2.Click += OnClick;
                                    mi2.Tag = item2Menu.Value;
                                    mi2.DataContext = item2Menu.Value;
                                }
                            }
                        }
                    }
                }
                // Items whose Tag text starts with "APPID:" get OnClick but keep their text Tag,
                // so the handler can receive either a MenuContext or a string as Tag.
                foreach (MenuItem mi in menuMap)
                {
                    if (mi.Tag.ToString().StartsWith("APPID:"))
                    {
                        mi.Click += OnClick;
                    }
                }
            }
            // Only groups and items from the layout file appear; a registered entry with no
            // matching file item gets no menu item.
            return menuList;
        }

        /// <summary>
        /// A null RegionType returns false before any map changes. Dictionary.Add throws if the
        /// RegionType is already present, and this happens before the other maps are touched.
        /// Registering group g and item 3 twice leaves the second context in the group structure,
        /// while the widget map keeps the first when both share a WidgetType.
        /// </summary>
        public bool UpdateMenuItem(MenuGroup group, int item, MenuContext context)
        {
            System.Diagnostics.Trace.WriteLine($"[UpdateMenuItem] RegionType={context.RegionType} WidgetType={context.WidgetType}");

            if (context.RegionType == null)
                return false;
            lock (_dictionary)
            {
                _dictionary.Add(context.RegionType, context);
            }
            // The upgradeable lock keeps the ContainsKey check and the Add together, so no other
            // writer can add the same key between them.
            readerWriterLockSlim.EnterUpgradeableReadLock();
            try
            {
                if (!_widgetMap.ContainsKey(context.WidgetType))
                {
                    readerWriterLockSlim.EnterWriteLock();
                    try
                    {
                        _widgetMap.Add(context.WidgetType, context);
                    }
                    finally
                    {
                        readerWriterLockSlim.ExitWriteLock();
                    }
                }
            }
            finally
            {
                readerWriterLockSlim.ExitUpgradeableReadLock();
            }
            lock (_menuStruct)
            {
                bool retValue = true;
                // Returns false only when filing into the group structure throws; the callback
                // runs in either case.
                try
                {
                    if (_menuStruct.ContainsKey(group))
                    {
                        if (_menuStruct[group].ContainsKey(item))
                            _menuStruct[group][item] = context;
                        else
                            _menuStruct[group].Add(item, context);
                    }
                    else
                    {
                        _menuStruct.Add(group, new SortedList<int, MenuContext>());
                        _menuStruct[group].Add(item, context);
                    }
                }
                catch(Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);

                    retValue = false;
                }

                if (OnMenuItemUpdated != null)
                    OnMenuItemUpdated(context);
                return retValue;
            }
        }
        /// <summary>
        /// Returns null for a RegionType that was never registered, rather than throwing.
        /// </summary>
        public MenuContext GetMenuContext(Type type)
        {
            if (_dictionary.ContainsKey(type))
            {
                return _dictionary[type];
            }
            return null;
        }

        /// <summary>
        /// Copies the values into a new list, so the caller holds a snapshot that later
        /// registrations do not change.
        /// </summary>
        public IEnumerable<MenuContext> GetAllMenuContext()
        {
            return _dictionary.Values.ToList();
        }
        public bool Contains(Type type)
        {
            return _dictionary.ContainsKey(type);
        }

        /// <summary>
        /// Returns null for an unknown widget type; otherwise returns the first context registered
        /// with it.
        /// </summary>
        public MenuContext GetMenuContext(MenuGroupItems widgetType)
        {
            readerWriterLockSlim.EnterReadLock();
            try
            {
                if (_widgetMap.ContainsKey(widgetType))
                {
                    return _widgetMap[widgetType];
                }
            }
            finally
            {
                readerWriterLockSlim.ExitReadLock();
            }
            return null;
        }
    }
}
