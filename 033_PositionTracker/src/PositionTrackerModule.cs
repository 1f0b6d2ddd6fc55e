/*
 * Prism module that, when initialised, stores the container and the services it resolves in static
 * properties and adds the position tracker view to the widget menu. The static helpers read those
 * properties. WriteLog routes text by level to Trace or the common log. getSymbolMonthList returns
 * a futures class type's month list while caching its underlying, futures-to-class-type and
 * expiration-date maps. GetExpirationDate shares the expiration cache, and all these helpers need
 * OnInitialized to have run first.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using PositionTracker.Views;
using System;
using System.Diagnostics;
using Puzzle.Predefine.Domains.Menu;
using Prism.Ioc;
using TCoreAPI;
using Puzzle.Predefine.Domains;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services;
using I4Framework;

namespace PositionTracker
{
    public class PositionTrackerModule : Prism.Modularity.IModule
    {
        private bool _isSymbolInfoReady = false;
        private static readonly Guid guid = Guid.NewGuid();
        public static IContainerProvider ContainerProvider { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }

        public static ICommonLogs logManager { get; private set; }

        public static IEventPlatformFactory EventPlatform { get; private set; }

        public static IRTDService RTDService { get; private set; }

        public static IGobalSetting GobalSetting { get; private set; }

        public static IQuoteService QuoteService { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            var commenuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            var menuManager = commenuManagerFactory.FetchMenuManager(commenuManagerFactory.GetMainMenuName());

            EventPlatform = containerProvider.Resolve<IEventPlatformFactory>();

            // Each static is set only while still null, so a second initialisation keeps the first
            // container and services; EventPlatform, set above, is replaced every time.
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }

            if (SymbolInfoService == null)
            {
                SymbolInfoService = ContainerProvider.Resolve<ISymbolInfoService>();
                // Subscribed once, together with the first resolution of the service.
                SymbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
            }

            if (QuoteService == null)
            {
                QuoteService = ContainerProvider.Resolve<IQuoteService>();
            }

            if (logManager == null)
            {
                logManager = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }

            if (RTDService == null)
            {
                RTDService = ContainerProvider.Resolve<IRTDService>();
            }

            if (GobalSetting == null)
            {
                GobalSetting = ContainerProvider.Resolve<IGobalSetting>();
            }

            // Registers the widget entry for the view with a default 1000×600 size and an 800×600
            // minimum; the widget type and item index use the same enum value.
            menuManager.UpdateMenuItem(MenuGroup.MenuGroup_Widget, (int)MenuGroupItems.ItemTest_PositionTrackerModuleView, new MenuContext
            {
                WindowTitle = nameof(PositionTrackerView),
                Group = MenuGroup.MenuGroup_Widget,
                WidgetType = MenuGroupItems.ItemTest_PositionTrackerModuleView,
                MenuGroupItemIndex = (int)MenuGroupItems.ItemTest_PositionTrackerModuleView,
                ControlName = nameof(PositionTrackerView),
                Width = 1000,
                Height = 600,
                MinWidth = 800,
                MinHeight = 600,
                RegionType = typeof(PositionTrackerView),
                MdiChildMaskRegionType = MenuGroupItems.PositionMarquee.ToString(),
                EnableFilterAccount = true,
                EnableSymbolPickerMerge = true,
            });
        }

        private void SymbolInfoService_SymbolInfoUpdate()
        {
            // Set when the symbol service reports an update; nothing in this class clears it.
            this._isSymbolInfoReady = true;
        }

        public static bool IsDebugMode = false;

        /// <summary>
        ///     紀錄訊息 - 0/only TRACE or 1/Debug or 2/WARN or 3/ERROR
        /// </summary>
        public static void WriteLog(string strMsg, int nType = 1)
        {
            // Any level outside 0 to 3 is dropped silently.
            switch (nType)
            {
                case 0:
                    Trace.WriteLine(strMsg);
                    break;
                case 1:

                    // Level 1 is written only when IsDebugMode is true; levels 2 and 3 are always
                    // written.
                    if (IsDebugMode)
                    {
                        logManager.Debug(strMsg);
                    }


                    break;
                case 2:
                    logManager.Warn(strMsg);
                    break;
                case 3:
                    logManager.Error(strMsg);
                    break;
            }
        }

        /// <summary>
        /// Static caches shared by all callers and never cleared. They map class type to
        /// underlying, futures underlying to class type, and "classType.month" or symbol to
        /// expiration date.
        /// </summary>
        public static Dictionary<string, string> _mapUnderlying = new Dictionary<string, string>();
        public static Dictionary<string, string> _mapFutToClassType = new Dictionary<string, string>();
        public static Dictionary<string, string> _mapExpirationDate = new Dictionary<string, string>();

        /// <summary>
        /// sClassTypeInfo needs at least two dot-separated parts; "X.Y" queries the futures class
        /// type ("X", "Y"). The maps are filled only on the first call for a class type; later
        /// calls just return the month list.
        /// </summary>
        public static List<string> getSymbolMonthList(string sClassTypeInfo)
        {
            var rtn = new List<string>();

            string[] aryClassInfo = sClassTypeInfo.Split('.');

            var ctInfo = SymbolInfoService.GetClassTypeInfo(aryClassInfo[0],
                aryClassInfo[1], SymbolType.Futures.ToString());

            // When no class type is found, the result is the empty new list and the miss is logged
            // below.
            if (ctInfo != null)
            {
                rtn = ctInfo.MonthList;

                if (!_mapUnderlying.ContainsKey(sClassTypeInfo))
                {
                    //第一個代號
                    var sSymbol = ctInfo.SymbolInfoHashSet.First().Symbol;
                    // The first symbol in the set supplies the underlying for the whole class
                    // type; First throws if the set is empty.
                    var sUnderlying = Util.GetInstrumentInfo(sSymbol).Underlying;
                    var sUnderlyingF = Util.GetInstrumentInfo(sSymbol).Underlying_F;

                    // An underlying starting with "TC.F." is cut to its first four dot parts, so
                    // "TC.F.A.B.C" becomes "TC.F.A.B"; fewer than four parts throw on aryU[3].
                    if (sUnderlying.IndexOf("TC.F.") == 0)
                    {
                        var aryU = sUnderlying.Split('.');
                        sUnderlying = string.Format("TC.F.{0}.{1}", aryU[2], aryU[3]);
                    }

                    _mapUnderlying.Add(sClassTypeInfo, sUnderlying);
                    // The class-type key is new here, but Dictionary.Add throws if this
                    // Underlying_F was already recorded for any class type.
                    _mapFutToClassType.Add(sUnderlyingF, sClassTypeInfo);

                    //第一個月份
                    var sMonth = rtn[0];

                    // The first symbol's expiry is stored against the first month; rtn[0] throws
                    // if MonthList is empty.
                    var sExpirationDate = Util.GetExpirationDate(sSymbol);

                    // Dates shorter than eight characters are not cached, so that month gets no
                    // entry.
                    if (sExpirationDate.Length >= 8)
                    {
                        var sKey = string.Format("{0}.{1}", sClassTypeInfo, sMonth);
                        _mapExpirationDate[sKey] = sExpirationDate;
                    }
                    
                    // idx points at the next unused month, since index 0 went to the first symbol.
                    var idx = 1;

                    // The first symbol and symbols containing the current month are skipped; each other symbol is
                    // paired with the next month-list entry in enumeration order, and the loop
                    // stops once the months run out.
                    foreach (var infoSymbol in ctInfo.SymbolInfoHashSet)
                    {
                        if(rtn.Count <= idx)
                        {
                            break;                        
                        }

                        // The month test uses the most recently paired month. Example: months [M1,
                        // M2, M3] with symbols S1 (first), S2, S3 in set order: S2 is tested
                        // against M1 and takes M2, then S3 is tested against M2 and takes M3, and
                        // idx 3 ends the loop.
                        if(infoSymbol.Symbol != sSymbol && infoSymbol.Symbol.IndexOf(sMonth) < 0)
                        {
                            sUnderlyingF = Util.GetInstrumentInfo(infoSymbol.Symbol).Underlying_F;
                            // Each paired symbol's futures underlying also maps back to this class
                            // type, with the same duplicate-key rule as above.
                            _mapFutToClassType.Add(sUnderlyingF, sClassTypeInfo);

                            var tmp1 = rtn[idx];
                            // After this step sMonth equals rtn[idx], whether or not the branch
                            // runs.
                            if(tmp1 != sMonth)
                            {
                                sMonth = tmp1;
                            }

                            sExpirationDate = Util.GetExpirationDate(infoSymbol.Symbol);

                            if (sExpirationDate.Length >= 8)
                            {
                                var sKey = string.Format("{0}.{1}", sClassTypeInfo, sMonth);
                                _mapExpirationDate[sKey] = sExpirationDate;
                            }

                            idx += 1;
                        }
                    }
                }
            }

            // Logged at level 1, so it appears only in debug mode.
            if(rtn.Count == 0)
            {
                WriteLog(sClassTypeInfo + " no list", 1);
            }

            return rtn;
        }

        /// <summary>
        /// Returns the cached date for a key, asking SymbolInfoService once per key and keeping
        /// that first answer. The cache also holds what getSymbolMonthList stored under
        /// "classType.month" keys.
        /// </summary>
        public static string GetExpirationDate(string symbol)
        {
            if (!_mapExpirationDate.ContainsKey(symbol))
            {
                _mapExpirationDate[symbol] = SymbolInfoService.GetExpirationDate(symbol);
            }

            return _mapExpirationDate[symbol];
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
