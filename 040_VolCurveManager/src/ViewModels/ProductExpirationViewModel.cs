/*
 * Drives the per-variety list of expiry months in the volatility curve manager, where each month
 * gets a header row for live values, a Settlement row and a User row in ItemsSource. Initial wires
 * the quote-service callbacks and named event channels. A ToolbarMonthChanged event then rebuilds
 * the rows and subscribes greeks, quotes and two synthetic spread symbols per month. It then
 * either restores saved settings or publishes the selection. Incoming greeks and quotes update the
 * header and Settlement rows, while a chart-chosen time lets history ticks and match lists fill
 * the User row. Month clicks pass through a one-second debounce timer before the selection is
 * published.
 */
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using VolCurveManager.Enum;
using VolCurveManager.Models;
using VolCurveManager.Utility;

namespace VolCurveManager.ViewModels
{
    /// <summary>
    /// ProductExpirationViewModel
    /// </summary>
    class ProductExpirationViewModel : BindableBase
    {
        #region Variable
        /// <summary>
        /// Both services are read from static fields of VolCurveManagerModule by the field
        /// initialisers, so that module has to set them before this view model is constructed.
        /// </summary>
        private IQuoteService m_objQuoteService = VolCurveManagerModule.m_objQuoteService;
        private IGreeksService m_objGreekServices = VolCurveManagerModule.m_objGreekServices;
        /// <summary>
        /// Debounce timer for month clicks. ProcessMonthClick parks the pending
        /// ChartHistoryUpdateArgs in its Tag, and MonthClickDelaySendTimer publishes it when the
        /// interval elapses.
        /// </summary>
        private DispatcherTimer m_objMonthClickDelaySendTimer = new DispatcherTimer();
        /// <summary>
        /// Variety code set by Initial. It is the suffix of every event channel name, the first
        /// part of the LineColor keys matched in OnLineColorChanged, and the prefix of every log
        /// line.
        /// </summary>
        private string m_strVarietyNameCode = "";
        /// <summary>
        /// Hot month in display form, compared against each month from the toolbar to choose the
        /// initially selected header.
        /// </summary>
        private string m_strHotMonth = "";
        /// <summary>
        /// Month last selected. ObjHeader_OnMonthClick uses it to hide the previously shown month
        /// when a different one is clicked.
        /// </summary>
        private string m_strCurSelectedMonth = "";
        /// <summary>
        /// Prefix of the difference spread symbol built in EditSpread and SubCustomQuote. The
        /// percent prefix on the next line begins with this same text, so every test that tells the
        /// two apart checks the percent prefix first.
        /// </summary>
        private readonly string m_strCustomSymbolTitle = @"TC.SP.Algo.VolCurveManager.";
        private readonly string m_strCustomSymbolPercentTitle = @"TC.SP.Algo.VolCurveManager.Percent.";
        /// <summary>
        /// Symbols subscribed for Volatility greeks. OnGreeksData ignores records whose Symbol is
        /// not listed here, and UnsubAllQuote empties it.
        /// </summary>
        private List<string> m_arrSubGreeks = new List<string>();
        /// <summary>
        /// Underlying F symbols subscribed for quotes, which OnQuoteData routes to
        /// ProcessQuoteData.
        /// </summary>
        private List<string> m_arrSubQuote = new List<string>();
        /// <summary>
        /// Synthetic spread symbols, two per month, subscribed for quotes, which OnQuoteData routes
        /// to ProcessCustomQuote.
        /// </summary>
        private List<string> m_arrSubCustomQuote = new List<string>();
        /// <summary>
        /// History-tick and match-list requests made by ObjHeader_OnRequestHistorical. Their
        /// entries are removed by their own data callbacks, not by UnsubAllQuote.
        /// </summary>
        private List<string> m_arrSubHistoryQuote = new List<string>();
        private List<string> m_arrSubMatchListQuote = new List<string>();
        /// <summary>
        /// Maps a display month to its underlying F symbol (and, on the next line, to its
        /// underlying symbol). InitialMonthSymbol fills both, and they are read whenever a month is
        /// subscribed.
        /// </summary>
        private Dictionary<string, string> m_mapUnderlyingF = new Dictionary<string, string>();
        private Dictionary<string, string> m_mapUnderlying = new Dictionary<string, string>();
        /// <summary>
        /// Reverse lookup from any subscribed symbol (the F symbol or either spread symbol) to its
        /// display month. Every data callback uses it to find the header in m_mapGroup.
        /// </summary>
        private Dictionary<string, string> m_mapSymbolToMonth = new Dictionary<string, string>();
        /// <summary>
        /// Header view model per displayed month, cleared and rebuilt on each ToolbarMonthChanged
        /// event.
        /// </summary>
        private Dictionary<string, VolatilityCurveHeaderViewModel> m_mapGroup = new Dictionary<string, VolatilityCurveHeaderViewModel>();
        /// <summary>
        /// Saved curve data per month. Unlike m_mapGroup it survives ResetData, so a saved month
        /// gets its data back through SetStoreData when OnMonthUpdated rebuilds it.
        /// ObjHeader_OnSaved and RestoreSetting write it, and ObjHeader_OnDeleted removes from it.
        /// </summary>
        private Dictionary<string, VolatilityCurveHeader> m_mapStoreData = new Dictionary<string, VolatilityCurveHeader>();
        /// <summary>
        /// Last value and last direction per symbol, used by ProcessChanged. Volatility and price
        /// keep separate maps, so the same symbol key can be tracked for both without collision.
        /// </summary>
        private Dictionary<string, string> m_mapLastVolatilityValue = new Dictionary<string, string>();
        private Dictionary<string, string> m_mapLastPriceValue = new Dictionary<string, string>();
        private Dictionary<string, ChangedType> m_mapLastVolatilityChangedType = new Dictionary<string, ChangedType>();
        private Dictionary<string, ChangedType> m_mapLastPriceChangedType = new Dictionary<string, ChangedType>();
        /// <summary>
        /// Time chosen by a Time-mode chart click; null means none. ObjHeader_OnRequestHistorical
        /// needs it set, and the history and match-list callbacks skip records earlier than it.
        /// OnMonthUpdated clears it.
        /// </summary>
        private DateTime? m_dtSpecifiedTime;
        /// <summary>
        /// Settings handed in by SetSetting. RestoreSetting applies them later, once a month update
        /// flagged IsRestoreSetting has built the headers.
        /// </summary>
        private DataObject m_objRestoreSetting;
        /// <summary>
        /// The smaller tick size of the first contract's two underlyings, used by
        /// ProcessCustomQuote to format the difference spread. It stays 0 if InitialTickSize finds
        /// no contract.
        /// </summary>
        private decimal m_dTickSize;
        /// <summary>
        /// Named event channels, each fetched in Initial with the variety code appended. The
        /// toolbar, line-colour and chart-click channels are subscribed; the selection, snap, save
        /// and delete ones are only published to.
        /// </summary>
        private IEventPlatform m_objToolbarMonthChangedEventPlatform;
        private IEventPlatform m_objSelectionChangedEventPlatform;
        private IEventPlatform m_objToolbarCollapseListEventPlatform;
        private IEventPlatform m_objToolbarExpandListEventPlatform;
        private IEventPlatform m_objToolbarReloadEventPlatform;
        private IEventPlatform m_objATMVolatilityGraphChartClickEventPlatform;
        private IEventPlatform m_objSnapIVEventPlatform;
        private IEventPlatform m_objSnapSettleIVEventPlatform;
        private IEventPlatform m_objSnapHistoryIVEventPlatform;
        private IEventPlatform m_objSaveIVEventPlatform;
        private IEventPlatform m_objDeleteIVEventPlatform;
        private IEventPlatform m_objATMLineColorChangedEventPlatform;
        private IEventPlatform m_objVolatilityCurveGraphLineColorChangedEventPlatform;
        #endregion

        #region Property
        /// <summary>
        /// Flat list bound by the view. Each month adds three entries in order: its header, then
        /// its Settlement row, then its User row. It is changed only through
        /// Application.Current.Dispatcher.Invoke.
        /// </summary>
        public ObservableCollection<BindableBase> ItemsSource { get; } = new ObservableCollection<BindableBase>();
        #endregion

        #region Private Member
        /// <summary>
        /// Months from the last ToolbarMonthChanged event, in the order received. It is null until
        /// one arrives, which OnReload checks.
        /// </summary>
        private List<string> m_arrMonth;
        #endregion

        /// <summary>
        /// Only configures the debounce timer; the object does nothing until Initial is called.
        /// </summary>
        public ProductExpirationViewModel()
        {
            // 延遲合約頁籤切換timer
            m_objMonthClickDelaySendTimer.Interval = TimeSpan.FromMilliseconds(1000);
            // DispatcherTimer raises Tick on the dispatcher of the thread that created it, so the
            // delayed publish runs on that thread.
            m_objMonthClickDelaySendTimer.Tick += MonthClickDelaySendTimer;
        }

        /// <summary>
        /// Call once before any toolbar event arrives. It fixes the variety code, the tick size and
        /// the month-to-symbol maps, then attaches the quote callbacks and subscribes to this
        /// variety's event channels. Dispose undoes those attachments.
        /// </summary>
        public void Initial(ClassTypeInfo objInfo)
        {
            // Set first because WriteLog and every channel name below depend on it.
            m_strVarietyNameCode = objInfo.Code;
            WriteLog("Initial()");

            // Initial tick size
            InitialTickSize(objInfo);

            // Initial month to underlying
            InitialMonthSymbol(objInfo);

            // Set quote callback
            m_objQuoteService.OnGreeksData += OnGreeksData;
            m_objQuoteService.OnQuoteData += OnQuoteData;
            m_objQuoteService.OnHistoryTickData += OnHistoryTickData;
            m_objQuoteService.OnMatchListData += OnMatchListData;

            // Fetch event
            m_objSelectionChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ProductExpirationSelectionChanged-{0}", m_strVarietyNameCode));
            // Channel names embed the variety code, so instances for different varieties never see
            // each other's events. The snap, save and delete channels fetched here, like the
            // selection channel above, are only published to.
            m_objSnapIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ProductExpirationSnapIV-{0}", m_strVarietyNameCode));
            m_objSnapSettleIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ProductExpirationSnapSettleIV-{0}", m_strVarietyNameCode));
            m_objSnapHistoryIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ProductExpirationSnapHistoryIV-{0}", m_strVarietyNameCode));
            m_objSaveIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ProductExpirationSaveIV-{0}", m_strVarietyNameCode));
            m_objDeleteIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ProductExpirationDeleteIV-{0}", m_strVarietyNameCode));
            m_objToolbarMonthChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ToolbarMonthChanged-{0}", m_strVarietyNameCode));
            // Dispose unsubscribes exactly the seven handlers subscribed from here down.
            m_objToolbarMonthChangedEventPlatform.Subscribe(OnMonthUpdated);
            m_objToolbarCollapseListEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ToolbarCollapseList-{0}", m_strVarietyNameCode));
            m_objToolbarCollapseListEventPlatform.Subscribe(OnCollapseList);
            m_objToolbarExpandListEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ToolbarExpandList-{0}", m_strVarietyNameCode));
            m_objToolbarExpandListEventPlatform.Subscribe(OnExpandList);
            m_objToolbarReloadEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ToolbarReload-{0}", m_strVarietyNameCode));
            m_objToolbarReloadEventPlatform.Subscribe(OnReload);
            m_objATMLineColorChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ATMLineColorChanged-{0}", m_strVarietyNameCode));
            // Both colour channels share OnLineColorChanged. It recolours every header from
            // GlobalFunction.LineColor rather than from the event argument.
            m_objATMLineColorChangedEventPlatform.Subscribe(OnLineColorChanged);
            m_objVolatilityCurveGraphLineColorChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.VolatilityCurveGraphLineColorChanged-{0}", m_strVarietyNameCode));
            m_objVolatilityCurveGraphLineColorChangedEventPlatform.Subscribe(OnLineColorChanged);
            m_objATMVolatilityGraphChartClickEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ATMVolatilityGraphChartClick-{0}", m_strVarietyNameCode));
            m_objATMVolatilityGraphChartClickEventPlatform.Subscribe(OnSpecifiedTime);


        }

        /// <summary>
        /// Initial tick size
        /// </summary>
        /// <param name="objInfo">ClassTypeInfo</param>
        private void InitialTickSize(ClassTypeInfo objInfo)
        {
            // Reads only the first contract the set enumerates, because the loop breaks after one,
            // and takes the tick sizes of its underlying F and underlying symbols.
            try
            {
                // Just take values for the first time
                foreach (SettlementSymbolInfo objContractInfo in objInfo.SymbolInfoHashSet)
                {
                    string strUnderlyingF = objContractInfo.Symbol.GetUnderlying_F();
                    string strUnderlying = objContractInfo.Symbol.GetUnderlying();
                    // A TickSize string that fails to parse leaves 0, and as the smaller value
                    // that 0 becomes m_dTickSize. Example: F tick 0.5 and underlying tick 1 give
                    // m_dTickSize 0.5.
                    decimal.TryParse(strUnderlyingF.GetInstrumentInfo().TickSize, out decimal dUnderlyingFTickSize);
                    decimal.TryParse(strUnderlying.GetInstrumentInfo().TickSize, out decimal dUnderlyingTickSize);
                    // Take min tick size
                    if (dUnderlyingFTickSize > dUnderlyingTickSize)
                        m_dTickSize = dUnderlyingTickSize;
                    else
                        m_dTickSize = dUnderlyingFTickSize;
                    WriteLog($"InitialTickSize() Symbol:{objContractInfo.Symbol}, TickSize:{dUnderlyingTickSize}, F_TickSize:{dUnderlyingFTickSize}");
                    break;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"InitialTickSize() {ex}", true);
            }
        }

        /// <summary>
        /// Initial month symbol
        /// </summary>
        /// <param name="objInfo">ClassTypeInfo</param>
        private void InitialMonthSymbol(ClassTypeInfo objInfo)
        {
            // Builds the month-to-symbol maps, converting each contract month to the display form
            // also used for m_strHotMonth.
            try
            {
                string strMonth = "";
                m_strHotMonth = GlobalFunction.ConvertMonthToDisplay(objInfo.HOT);
                foreach (SettlementSymbolInfo settlementSymbolInfo in objInfo.SymbolInfoHashSet)
                {
                    string strExpMonth = GlobalFunction.ConvertMonthToDisplay(settlementSymbolInfo.Month);
                    // A month is recorded only when it differs from the previous contract's month,
                    // so a run of contracts for one month keeps the first contract's symbols. If
                    // the same month reappears after a different one, the later contract
                    // overwrites the entry.
                    if (strMonth != strExpMonth)
                    {
                        strMonth = strExpMonth;
                        m_mapUnderlyingF[strMonth] = settlementSymbolInfo.Symbol.GetUnderlying_F();
                        m_mapUnderlying[strMonth] = settlementSymbolInfo.Symbol.GetUnderlying();
                        WriteLog($"InitialMonthSymbol() set {strMonth} -> {m_mapUnderlyingF[strMonth]}");
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"InitialMonthSymbol() {ex}", true);
            }
        }

        /// <summary>
        /// On specified time
        /// </summary>
        /// <param name="obj"></param>
        private void OnSpecifiedTime(object obj)
        {
            try
            {
                // Only Time-mode chart clicks change m_dtSpecifiedTime. Other modes and other
                // argument types leave the previous time in place.
                if (obj is ChartHistoryUpdateArgs objArgs)
                {
                    
                    if(objArgs.Mode == Enum.SelectionMode.Time)
                    {
                        WriteLog($"OnSpecifiedTime() Month:{objArgs.SelectedMonth}, Time:{objArgs.Time}");
                        m_dtSpecifiedTime = objArgs.Time;
                    }
                    
                }
            }
            catch (Exception ex)
            {
                WriteLog($"OnSpecifiedTime() {ex}", true);
            }
        }

        /// <summary>
        /// Get setting
        /// </summary>
        /// <returns>DataObject</returns>
        public DataObject GetSetting()
        {
            // Serialises the current state under three keys. SelectMonth is empty if no header is
            // selected, and if several are selected the last one enumerated wins. ShowMonth is the
            // shown month names joined by ';'. Data is one entry per month, joined by ';'.
            try
            {
                DataObject objSetting = new DataObject();
                List<string> arrDevData = new List<string>();
                List<string> arrShowMonth = new List<string>();
                objSetting.SetData("SelectMonth", "");
                foreach (KeyValuePair<string, VolatilityCurveHeaderViewModel> kvp in m_mapGroup)
                {
                    VolatilityCurveHeader objStoreData = kvp.Value.getStoreData();
                    if (kvp.Value.IsSelected)
                    {
                        objSetting.SetData("SelectMonth", kvp.Key);
                    }
                    if (kvp.Value.IsShowMonth)
                    {
                        arrShowMonth.Add(kvp.Key);
                    }
                    // Each entry is comma-separated key=value pairs over ten fixed keys, which
                    // RestoreSetting reads back. The separators ';', ',' and '=' must stay in step
                    // with its Split calls. Values come from the header's getStoreData, not from
                    // the User row.
                    arrDevData.Add($"Month={kvp.Key},Price={objStoreData.Price},Vol={objStoreData.IV},L_Slp={objStoreData.PSkw},R_Slp={objStoreData.CSkw},Spd={objStoreData.Spd},SpdPercent={objStoreData.SpdPercent},Days={objStoreData.Days},ATV={objStoreData.ATV},ATVPercent={objStoreData.ATVPercent}");
                }
                objSetting.SetData("Data", string.Join(";", arrDevData));
                objSetting.SetData("ShowMonth", string.Join(";", arrShowMonth));
                return objSetting;
            }
            catch (Exception ex)
            {
                WriteLog($"GetSetting() {ex}", true);
            }
            // Reached only after an exception, in which case callers get null.
            return null;
        }

        /// <summary>
        /// Set setting
        /// </summary>
        /// <param name="objSetting">DataObject</param>
        public void SetSetting(DataObject objSetting)
        {
            try
            {
                // Only stores the object. Nothing is applied until OnMonthUpdated receives an
                // event with IsRestoreSetting set and calls RestoreSetting.
                m_objRestoreSetting = objSetting;
            }
            catch (Exception ex)
            {
                WriteLog($"SetSetting() {ex}", true);
            }
        }

        /// <summary>
        /// Restore setting
        /// </summary>
        /// <param name="objArg">ChartHistoryUpdateArgs</param>
        private void RestoreSetting(ChartHistoryUpdateArgs objArg)
        {
            // Runs inside OnMonthUpdated after all headers exist, so the m_mapGroup lookups below
            // see the newly built months.
            try
            {
                WriteLog($"RestoreSetting()");
                if (m_objRestoreSetting != null)
                {
                    // DataObject.GetData returns null for an absent format, so a setting object
                    // missing any of these three keys throws here. The exception is logged, and
                    // nothing is restored or published.
                    string strData = m_objRestoreSetting.GetData("Data").ToString();
                    string strSelectMonth = m_objRestoreSetting.GetData("SelectMonth").ToString();
                    string strShowMonth = m_objRestoreSetting.GetData("ShowMonth").ToString();
                    
                    if (strData != "")
                    {
                        // Example: "Month=A,Price=1,...;Month=B,..." splits into one string per
                        // month, and each is then split into key=value pairs.
                        string[] arrData = strData.Split(';');



                        // One instance is reused for every entry. Because GetSetting writes all
                        // ten keys per entry, each field is overwritten on every pass.
                        VolatilityCurveHeader objStoreData = new VolatilityCurveHeader();
                        for (int i = 0; i < arrData.Length; i++)
                        {
                            string[] itemData = arrData[i].Split(',');
                            for (int j = 0; j < itemData.Length; j++)
                            {
                                // An item without '=' makes the [1] index throw, which aborts the
                                // whole restore through the outer catch. Keys outside the ten
                                // listed are ignored.
                                string strKey = itemData[j].Split('=')[0];
                                string strVol = itemData[j].Split('=')[1];
                                if (strKey == "Month")
                                {
                                    objStoreData.Expiry = strVol;
                                }
                                else if (strKey == "Price")
                                {
                                    objStoreData.Price = strVol;
                                }
                                else if (strKey == "Vol")
                                {
                                    objStoreData.IV = strVol;
                                }
                                else if (strKey == "L_Slp")
                                {
                                    objStoreData.PSkw = strVol;
                                }
                                else if (strKey == "R_Slp")
                                {
                                    objStoreData.CSkw = strVol;
                                }
                                    else if (strKey == "Spd")
                                {
                                    objStoreData.Spd = strVol;
                                }
                                else if (strKey == "SpdPercent")
                                {
                                    objStoreData.SpdPercent = strVol;
                                }
                                    else if (strKey == "Days")
                                {
                                    objStoreData.Days = strVol;
                                }
                                    else if (strKey == "ATV")
                                {
                                    objStoreData.ATV = strVol;
                                }
                                else if (strKey == "ATVPercent")
                                {
                                    objStoreData.ATVPercent = strVol;
                                }
                            }

                            // Entries for months not currently in m_mapGroup are skipped, as are
                            // months whose header has no User child.
                            if (m_mapGroup.ContainsKey(objStoreData.Expiry))
                            {
                                VolatilityCurveHeaderViewModel objAutofit = m_mapGroup[objStoreData.Expiry];

                                VolatilityCurveDataViewModel objUser = objAutofit.GetChild(FitType.User);
                                if (objUser != null)
                                {
                                    // GlobalFunction.CopyCurveData is given objStoreData as its
                                    // second argument, both for a new VolatilityCurveHeader and
                                    // for the User row. That new object becomes the month's entry
                                    // in m_mapStoreData and the header's store data.
                                    VolatilityCurveHeader objAutofitStoreData = new VolatilityCurveHeader();
                                    GlobalFunction.CopyCurveData(objAutofitStoreData, objStoreData);
                                    GlobalFunction.CopyCurveData(objUser, objStoreData);
                                    m_mapStoreData[objStoreData.Expiry] = objAutofitStoreData;
                                    objAutofit.SetStoreData(objAutofitStoreData);
                                }
                            }
                        }
                    }
                    // When a ShowMonth list exists, visibility is reset first so that only the
                    // selected month stays shown; then every listed month present in m_mapGroup is
                    // shown. The selected month is therefore shown even when absent from the list.
                    // With an empty list, the flags set by OnMonthUpdated are left as they are.
                    if(strShowMonth != "")
                    {
                        string[] arrMonth = strShowMonth.Split(';');
                        foreach (KeyValuePair<string, VolatilityCurveHeaderViewModel> kvp in m_mapGroup)
                        {
                            if(kvp.Key == strSelectMonth)
                            {
                                kvp.Value.IsShowMonth = true;
                            }
                            else
                                kvp.Value.IsShowMonth = false;
                            
                        }
                        for (int i = 0; i < arrMonth.Length; i++)
                        {
                            if (m_mapGroup.ContainsKey(arrMonth[i]))
                            {
                                m_mapGroup[arrMonth[i]].IsShowMonth = true;
                            }
                        }
                    }

                    // The restore path publishes immediately through ProcessMonthClick with
                    // bIsRestoreSetting true, bypassing the debounce timer. With no saved
                    // selection, nothing is published at all.
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        if (strSelectMonth != "")
                        {
                            ProcessMonthClick(strSelectMonth, true);
                        }
                        else
                        {
                            WriteLog($"SelectMonth is empty");
                        }
                    }));
                }
                else
                {
                    WriteLog($"RestoreSetting is null");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"RestoreSetting() {ex}", true);
            }
        }

        /// <summary>
        /// Dispose resource
        /// </summary>
        public void Dispose()
        {
            // Releases the greeks, quote and spread subscriptions first, then detaches from the
            // quote service and from the channels subscribed in Initial. The null-conditional
            // calls let Dispose run even if Initial stopped before fetching a channel.
            try
            {
                UnsubAllQuote();
                // Quote callbacks added in Initial are removed here and the delay timer is stopped.
                m_objQuoteService.OnGreeksData -= OnGreeksData;
                m_objQuoteService.OnQuoteData -= OnQuoteData;
                m_objQuoteService.OnHistoryTickData -= OnHistoryTickData;
                m_objQuoteService.OnMatchListData -= OnMatchListData;
                m_objMonthClickDelaySendTimer.Stop();
                m_objToolbarMonthChangedEventPlatform?.Unsubscribe(OnMonthUpdated);
                m_objToolbarCollapseListEventPlatform?.Unsubscribe(OnCollapseList);
                m_objToolbarExpandListEventPlatform?.Unsubscribe(OnExpandList);
                m_objToolbarReloadEventPlatform?.Unsubscribe(OnReload);
                m_objATMLineColorChangedEventPlatform?.Unsubscribe(OnLineColorChanged);
                m_objVolatilityCurveGraphLineColorChangedEventPlatform?.Unsubscribe(OnLineColorChanged);
                m_objATMVolatilityGraphChartClickEventPlatform?.Unsubscribe(OnSpecifiedTime);

            }
            catch (Exception ex)
            {
                WriteLog($"Dispose() {ex}", true);
            }
        }

        /// <summary>
        /// Reset data
        /// </summary>
        private void ResetData()
        {
            
            
            // Drops every greeks, quote and spread subscription and forgets the headers.
            // m_mapStoreData and the last-value maps are kept, so saved data and change directions
            // carry over to the rebuilt months.
            UnsubAllQuote();
            m_arrSubGreeks.Clear();
            m_mapGroup.Clear();
        }

        /// <summary>
        /// Process subscribe underlying
        /// </summary>
        /// <param name="obj"></param>
        private void OnMonthUpdated(object obj)
        {
            try
            {
                // Rebuilds the whole month list in this order: reset subscriptions and rows,
                // create three rows per month, subscribe each month's data, pick the selected
                // month, then either restore saved settings or publish the selection.
                if (obj is MonthChangedArgs objMonthChanged)
                {
                    ChartHistoryUpdateArgs objSelectionChanged = new ChartHistoryUpdateArgs();
                    bool bContainHOT = false;
                    WriteLog($"MonthUpdated() Month count:{objMonthChanged.Month.Count}, IsRestoreSetting:{objMonthChanged.IsRestoreSetting}");
                    // A chart time picked for the previous month set no longer applies.
                    m_dtSpecifiedTime = null;
                    m_arrMonth = objMonthChanged.Month;
                    ResetData();
                    // clear layout
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        // Invoke runs on the UI thread and waits, so the old rows are gone before
                        // the new ones are added below.
                        ItemsSource.Clear();
                    }));

                    objSelectionChanged.Mode = Enum.SelectionMode.None;
                    objSelectionChanged.DisplayMonth = new List<string>();
                    objSelectionChanged.IsRestoreSetting = objMonthChanged.IsRestoreSetting;
                    // Worked example: months [A, B] with hot month B give ItemsSource [A header, A
                    // settle, A user, B header, B settle, B user], with B selected and hot and
                    // DisplayMonth [B].
                    for (int i = 0; i < m_arrMonth.Count; i++)
                    {
                        // Initial UI
                        VolatilityCurveHeaderViewModel objHeader = new VolatilityCurveHeaderViewModel();
                        VolatilityCurveDataViewModel objUser = new VolatilityCurveDataViewModel();
                        VolatilityCurveDataViewModel objSettlement = new VolatilityCurveDataViewModel();
                        string strExpMonth = m_arrMonth[i];
                        objHeader.Expiry = strExpMonth;
                        objHeader.FitType = FitType.Autofit;
                        objHeader.AddChild(FitType.Settlement, objSettlement);
                        objHeader.AddChild(FitType.User, objUser);
                        // Header events are hooked for each new header. The headers from earlier
                        // updates have already been dropped from m_mapGroup by ResetData.
                        objHeader.OnMonthClick += ObjHeader_OnMonthClick;
                        objHeader.OnShowMonthClick += ObjHeader_OnShowMonthClick;
                        objHeader.OnSnappedAutofit += ObjHeader_OnSnappedAutofit;
                        objHeader.OnSnappedSettle += ObjHeader_OnSnappedSettle;
                        objHeader.OnDeleted += ObjHeader_OnDeleted;
                        objHeader.OnSaved += ObjHeader_OnSaved;
                        objHeader.OnRequestHistorical += ObjHeader_OnRequestHistorical;
                        // Only the hot month is preselected here, and m_strCurSelectedMonth is
                        // updated only in that case.
                        if (m_strHotMonth == strExpMonth)
                        {
                            objHeader.IsSelected = true;
                            objHeader.IsHot = true;
                            objSelectionChanged.SelectedMonth = strExpMonth;
                            objSelectionChanged.DisplayMonth.Add(strExpMonth);
                            bContainHOT = true;
                            m_strCurSelectedMonth = strExpMonth;
                        }
                        objUser.FitType = FitType.User;
                        objSettlement.FitType = FitType.Settlement;
                        // Data saved earlier for this month, by ObjHeader_OnSaved or
                        // RestoreSetting, is put back on the new header.
                        if (m_mapStoreData.ContainsKey(strExpMonth))
                        {
                            objHeader.SetStoreData(m_mapStoreData[strExpMonth]);
                        }
                        Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            ItemsSource.Add(objHeader);
                            ItemsSource.Add(objSettlement);
                            ItemsSource.Add(objUser);
                        }));
                        // Registered before the subscriptions below, so the data callbacks'
                        // m_mapGroup lookups can find this header.
                        m_mapGroup[strExpMonth] = objHeader;

                        // Subscribe quote
                        SubGreeks(strExpMonth);
                        SubQuote(strExpMonth);
                        // SubCustomQuote also defines the two spread symbols through EditSpread
                        // before subscribing them.
                        SubCustomQuote(strExpMonth);
                    }
                    // If the hot month is not among them, the first month in the received order is
                    // selected. It is not marked hot, and m_strCurSelectedMonth keeps its earlier
                    // value.
                    if (!bContainHOT)
                    {
                        if (m_arrMonth.Count > 0)
                        {
                            m_mapGroup[m_arrMonth[0]].IsSelected = true;
                            objSelectionChanged.SelectedMonth = m_arrMonth[0];
                            objSelectionChanged.DisplayMonth.Add(m_arrMonth[0]);
                        }
                    }
                    // In restore mode no selection is published here; RestoreSetting publishes it
                    // after applying the saved selection.
                    if (objSelectionChanged.IsRestoreSetting)
                    {
                        RestoreSetting(objSelectionChanged);
                    }
                    else
                    {
                        m_objSelectionChangedEventPlatform.Publish(objSelectionChanged);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"MonthUpdated() {ex}", true);
            }
        }

        /// <summary>
        /// OnSaved callback
        /// </summary>
        /// <param name="strExpire">strExpire</param>
        private void ObjHeader_OnSaved(string strExpire)
        {
            try
            {
                WriteLog($"ObjHeader_OnSaved()");
                // Snapshots the header's current store data so it survives later month rebuilds,
                // then tells listeners which month was saved. An unknown month throws in the
                // indexer and is logged without publishing.
                m_mapStoreData[strExpire] = m_mapGroup[strExpire].getStoreData();
                m_objSaveIVEventPlatform.Publish(strExpire);
            }
            catch (Exception ex)
            {
                WriteLog($"ObjHeader_OnSaved() {ex}", true);
            }
        }

        /// <summary>
        /// OnDeleted callback
        /// </summary>
        /// <param name="strExpire">strExpire</param>
        private void ObjHeader_OnDeleted(string strExpire)
        {
            WriteLog($"ObjHeader_OnDeleted()");
            // After the snapshot is removed, a rebuilt header for this month starts without saved
            // data. Removing a missing month is a no-op.
            m_mapStoreData.Remove(strExpire);
            m_objDeleteIVEventPlatform.Publish(strExpire);
        }

        /// <summary>
        /// OnSnappedSettle callback
        /// </summary>
        /// <param name="strExpire">strExpire</param>
        private void ObjHeader_OnSnappedSettle(string strExpire)
        {
            WriteLog($"ObjHeader_OnSnappedSettle()");
            // Only forwards the month on this variety's SnapSettleIV channel; the work is done by
            // whoever subscribes to it.
            m_objSnapSettleIVEventPlatform.Publish(strExpire);
        }

        /// <summary>
        /// OnSnappedAutofit callback
        /// </summary>
        /// <param name="strExpire">strExpire</param>
        private void ObjHeader_OnSnappedAutofit(string strExpire)
        {
            WriteLog($"ObjHeader_OnSnappedAutofit()");
            // Only forwards the month on this variety's SnapIV channel.
            m_objSnapIVEventPlatform.Publish(strExpire);
        }

        /// <summary>
        /// OnRequestHistorical callback
        /// </summary>
        /// <param name="strMonth">strMonth</param>
        private void ObjHeader_OnRequestHistorical(string strMonth)
        {
            WriteLog($"ObjHeader_OnRequestHistorical()");
            // Does nothing until a Time-mode chart click has set m_dtSpecifiedTime.
            if (m_dtSpecifiedTime.HasValue)
            {
                // The spread symbols are redefined through EditSpread before their match lists are
                // requested.
                EditSpread(m_mapUnderlyingF[strMonth], m_mapUnderlying[strMonth]);

                // One Volatility history-tick request on the F symbol fills the User row's IV,
                // skews and ATV in OnHistoryTickData. The three match-list requests fill its
                // Price, Spd and SpdPercent in OnMatchListData.
                SubHistoryTick(m_mapUnderlyingF[strMonth]);

                SubMatchList(m_mapUnderlyingF[strMonth]);

                SubMatchList($"{m_strCustomSymbolTitle}{m_mapUnderlyingF[strMonth]}{m_mapUnderlying[strMonth]}");

                SubMatchList($"{m_strCustomSymbolPercentTitle}{m_mapUnderlyingF[strMonth]}{m_mapUnderlying[strMonth]}");
                // Published once the requests are sent; the data itself arrives later through the
                // callbacks.
                m_objSnapHistoryIVEventPlatform.Publish(strMonth);
            }
            else
            {
                WriteLog($"doesn't have specified time");
                return;
            }
        }

        /// <summary>
        /// OnCollapseList callback
        /// </summary>
        /// <param name="obj"></param>
        private void OnCollapseList(object obj)
        {
            try
            {
                WriteLog($"OnCollapseList()");
                // Applies to every header regardless of the event argument. OnExpandList mirrors
                // it with true.
                foreach (KeyValuePair<string, VolatilityCurveHeaderViewModel> kvp in m_mapGroup)
                {
                    kvp.Value.IsExpand = false;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"OnCollapseList() {ex}", true);
            }
        }

        /// <summary>
        /// OnExpandList callback
        /// </summary>
        /// <param name="obj"></param>
        private void OnExpandList(object obj)
        {
            try
            {
                WriteLog($"OnExpandList()");
                foreach (KeyValuePair<string, VolatilityCurveHeaderViewModel> kvp in m_mapGroup)
                {
                    kvp.Value.IsExpand = true;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"OnExpandList() {ex}", true);
            }
        }

        /// <summary>
        /// OnReload callback
        /// </summary>
        /// <param name="obj"></param>
        private void OnReload(object obj)
        {
            try
            {
                WriteLog($"OnReload()");
                // Publishes a None-mode selection that lists every received month as displayed and
                // carries no SelectedMonth, then clears every header's selection flag.
                if (m_arrMonth != null)
                {
                    ChartHistoryUpdateArgs objSelectionChanged = new ChartHistoryUpdateArgs();
                    objSelectionChanged.Mode = Enum.SelectionMode.None;
                    objSelectionChanged.DisplayMonth = m_arrMonth;
                    m_objSelectionChangedEventPlatform.Publish(objSelectionChanged);
                    foreach (KeyValuePair<string, VolatilityCurveHeaderViewModel> kvp in m_mapGroup)
                    {
                        kvp.Value.IsSelected = false;
                    }
                }
                else
                {
                    WriteLog($"OnReload() no month");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"OnReload() {ex}", true);
            }
        }


        /// <summary>
        /// The expire month click event callback
        /// </summary>
        /// <param name="strMonth">selected month</param>
        private void ObjHeader_OnMonthClick(string strMonth)
        {
            WriteLog($"ObjHeader_OnMonthClick() PreSelMonth:{m_strCurSelectedMonth}, SelMonth:{strMonth}");
            // When switching to a different month, the previous one is hidden before
            // ProcessMonthClick gathers the months with IsShowMonth set, so the old month drops
            // out of DisplayMonth. Clicking the current month again keeps it shown.
            if (m_strCurSelectedMonth != strMonth)
            {
                if (m_mapGroup.ContainsKey(m_strCurSelectedMonth))
                {
                    m_mapGroup[m_strCurSelectedMonth].IsShowMonth = false;
                }
                else
                {
                    WriteLog($"cannot find the key in Group");
                }
            }
            ProcessMonthClick(strMonth, false);

        }

        /// <summary>
        /// The expire month show event callback
        /// </summary>
        private void ObjHeader_OnShowMonthClick()
        {
            // A show-month toggle keeps the current selection and only republishes it with the new
            // display list. If no header is selected, strMonth stays empty and ProcessMonthClick
            // returns without publishing.
            try
            {
                string strMonth = "";
                WriteLog($"ObjHeader_OnShowMonthClick()");
                foreach (KeyValuePair<string, VolatilityCurveHeaderViewModel> kvp in m_mapGroup)
                {
                    if(kvp.Value.IsSelected)
                    {
                        strMonth = kvp.Value.Expiry;
                        break;
                    }
                }
                ProcessMonthClick(strMonth, false);
            }
            catch (Exception ex)
            {
                WriteLog($"ObjHeader_OnShowMonthClick() {ex}", true);
            }
        }

        /// <summary>
        /// MonthClickDelaySendTimer callback
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void MonthClickDelaySendTimer(object sender, EventArgs e)
        {
            // Stopped first so it fires once per burst of clicks. Tag holds the last args stored
            // by ProcessMonthClick.
            m_objMonthClickDelaySendTimer.Stop();
            m_objSelectionChangedEventPlatform.Publish(m_objMonthClickDelaySendTimer.Tag);
        }
        /// <summary>
        /// Process month click
        /// </summary>
        /// <param name="strMonth">selected month</param>
        /// <param name="bIsRestoreSetting">is restore setting</param>
        private void ProcessMonthClick(string strMonth, bool bIsRestoreSetting = false )
        {
            // Marks strMonth as the only selected header, collects the shown months, and publishes
            // a ChartHistoryUpdateArgs either at once (restore) or after the one-second debounce.
            try
            {
                ChartHistoryUpdateArgs objSelectionChanged = new ChartHistoryUpdateArgs();
                List<string> displayMonth = new List<string>();
                bool bIsMonthExpired = false;
                

                //motify month display and selected
                WriteLog($"ProcessMonthClick({strMonth},{bIsRestoreSetting})");
                // For an empty or null month nothing changes and nothing is published.
                if (string.IsNullOrEmpty(strMonth))
                {
                    return;
                }
                // bIsMonthExpired becomes true when strMonth is a key of m_mapGroup.
                foreach (KeyValuePair<string, VolatilityCurveHeaderViewModel> kvp in m_mapGroup)
                {
                    if (kvp.Key == strMonth)
                    {                                              
                        kvp.Value.IsSelected = true;
                        bIsMonthExpired = true;
                    }
                    else
                    {
                        kvp.Value.IsSelected = false;
                    }
                    if (kvp.Value.IsShowMonth)
                    {
                        displayMonth.Add(kvp.Value.Expiry);
                    }
                }

                // Fallback for a month not in m_mapGroup: the first entry the dictionary
                // enumerates is selected and added to DisplayMonth. If m_mapGroup is empty,
                // ToList()[0] throws and the catch logs it.
                if (!bIsMonthExpired)
                {
                    WriteLog($"cannot find expired month. month:{strMonth}");
                    strMonth = m_mapGroup.ToList()[0].Key;
                    WriteLog($"Select new month:{strMonth}");
                    m_mapGroup[strMonth].IsSelected = true;
                    if (!displayMonth.Contains(strMonth))
                    {
                        displayMonth.Add(strMonth);
                    }
                }

                objSelectionChanged.SelectedMonth = strMonth;
                objSelectionChanged.DisplayMonth = displayMonth;
                objSelectionChanged.IsRestoreSetting = bIsRestoreSetting;
                m_strCurSelectedMonth = strMonth;
                if (bIsRestoreSetting)
                {
                    m_objSelectionChangedEventPlatform.Publish(objSelectionChanged);
                }
                else
                {
                    // Each click replaces the Tag and restarts the 1000 ms countdown. Clicks at 0,
                    // 400 and 900 ms therefore publish once, with the 900 ms selection, at about
                    // 1900 ms.
                    m_objMonthClickDelaySendTimer.Tag = objSelectionChanged;
                    if (m_objMonthClickDelaySendTimer.IsEnabled)
                    {
                        m_objMonthClickDelaySendTimer.Stop();
                    }
                    m_objMonthClickDelaySendTimer.Start();
                }

            }
            catch (Exception ex)
            {
                WriteLog($"ProcessMonthClick() {ex}", true);
            }
        }

        /// <summary>
        /// Subscribe custom quote
        /// </summary>
        /// <param name="strMonth">strMonth</param>
        private void SubCustomQuote(string strMonth)
        {
            try
            {
                if (string.IsNullOrEmpty(strMonth))
                {
                    WriteLog($"SubCustomQuote() Month is empty");
                    return;
                }

                // Needs both underlyings of the month. With F symbol X and underlying Y, it builds
                // the plain prefix plus "XY" and the percent prefix plus "XY", maps both to the
                // month, defines them through EditSpread, then subscribes them.
                if (m_mapUnderlyingF.ContainsKey(strMonth) && m_mapUnderlying.ContainsKey(strMonth))
                {
                    string strSymbol = $"{m_strCustomSymbolTitle}{m_mapUnderlyingF[strMonth]}{m_mapUnderlying[strMonth]}";
                    string strSymbolPercent = $"{m_strCustomSymbolPercentTitle}{m_mapUnderlyingF[strMonth]}{m_mapUnderlying[strMonth]}";
                    m_arrSubCustomQuote.Add(strSymbol);
                    m_arrSubCustomQuote.Add(strSymbolPercent);
                    m_mapSymbolToMonth[strSymbol] = strMonth;
                    m_mapSymbolToMonth[strSymbolPercent] = strMonth;
                    EditSpread(m_mapUnderlyingF[strMonth], m_mapUnderlying[strMonth]);
                    m_objQuoteService.SubSymbol(strSymbol);
                    m_objQuoteService.SubSymbol(strSymbolPercent);
                    WriteLog($"SubCustomQuote() {strSymbol}");
                }
                else
                {
                    WriteLog($"SubCustomQuote() cannot find the {strMonth} in m_mapUnderlyingF or m_mapUnderlying");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"SubCustomQuote() {ex}", true);
            }
        }

        /// <summary>
        /// Subscribe quote
        /// </summary>
        /// <param name="strMonth">strMonth</param>
        private void SubQuote(string strMonth)
        {
            try
            {
                if (string.IsNullOrEmpty(strMonth))
                {
                    WriteLog($"SubQuote() Month is empty");
                    return;
                }
                if (m_mapUnderlyingF.ContainsKey(strMonth))
                {
                    // The F symbol is mapped to the month here and again in SubGreeks; both write
                    // the same pair.
                    m_arrSubQuote.Add(m_mapUnderlyingF[strMonth]);
                    m_mapSymbolToMonth[m_mapUnderlyingF[strMonth]] = strMonth;
                    m_objQuoteService.SubSymbol(m_mapUnderlyingF[strMonth]);
                    WriteLog($"SubQuote() {m_mapUnderlyingF[strMonth]}");
                }
                else
                {
                    WriteLog($"SubQuote() cannot find the {strMonth} in m_mapUnderlyingF");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"SubQuote() {ex}", true);
            }
        }

        /// <summary>
        /// Subscribe greeks
        /// </summary>
        /// <param name="strMonth">strMonth</param>
        private void SubGreeks(string strMonth)
        {
            try
            {
                if (string.IsNullOrEmpty(strMonth))
                {
                    WriteLog($"SubGreeks() Month is empty");
                    return;
                }
                if (m_mapUnderlyingF.ContainsKey(strMonth))
                {
                    m_arrSubGreeks.Add(m_mapUnderlyingF[strMonth]);
                    m_mapSymbolToMonth[m_mapUnderlyingF[strMonth]] = strMonth;
                    // Greeks are requested under the type name "Volatility", the same string
                    // OnGreeksData filters on and UnsubAllQuote passes when unsubscribing.
                    m_objQuoteService.SubGreeks(m_mapUnderlyingF[strMonth], "Volatility");
                    WriteLog($"SubGreeks() {m_mapUnderlyingF[strMonth]}");
                }
                else
                {
                    WriteLog($"SubGreeks() cannot find the {strMonth} in m_mapUnderlyingF");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"SubGreeks() {ex}", true);
            }
        }

        /// <summary>
        /// Unsubscribe all quote
        /// </summary>
        private void UnsubAllQuote()
        {
            try
            {
                // RemoveAt(i--) removes the entry just handled and steps i back, so i is 0 on
                // every pass and each list is emptied from the front. An exception midway leaves
                // the remaining entries listed.
                for (int i = 0; i < m_arrSubGreeks.Count; i++)
                {
                    m_objQuoteService.UnSubGreeks(m_arrSubGreeks[i], "Volatility");
                    WriteLog($"UnsubAllQuote() greeks:{m_arrSubGreeks[i]}");
                    m_arrSubGreeks.RemoveAt(i--);
                }
                for (int i = 0; i < m_arrSubQuote.Count; i++)
                {
                    m_objQuoteService.UnSubSymbol(m_arrSubQuote[i]);
                    WriteLog($"UnsubAllQuote() quote:{m_arrSubQuote[i]}");
                    m_arrSubQuote.RemoveAt(i--);
                }
                for (int i = 0; i < m_arrSubCustomQuote.Count; i++)
                {
                    m_objQuoteService.UnSubSymbol(m_arrSubCustomQuote[i]);
                    WriteLog($"UnsubAllQuote() quote:{m_arrSubCustomQuote[i]}");
                    m_arrSubCustomQuote.RemoveAt(i--);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"UnsubAllQuote() {ex}", true);
            }
        }

        /// <summary>
        /// Subscribe match list
        /// </summary>
        /// <param name="strSymbol">strSymbol</param>
        private void SubMatchList(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog($"SubMatchList() Symbol is empty");
                    return;
                }
                // There is no duplicate check: requesting the same symbol twice adds it twice, and
                // UnsubMatchList removes one entry per call.
                m_arrSubMatchListQuote.Add(strSymbol);
                // Both time arguments are 0, matching the GetMatchListData and UnSubMatchList
                // calls for the same symbol.
                m_objQuoteService.SubMatchList(strSymbol, 0, 0);
                WriteLog($"SubMatchList() {strSymbol}");
            }
            catch (Exception ex)
            {
                WriteLog($"SubMatchList() {ex}", true);
            }
        }

        /// <summary>
        /// Unsubscribe match list
        /// </summary>
        /// <param name="strSymbol">strSymbol</param>
        private void UnsubMatchList(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog($"UnsubMatchList() Symbol is empty");
                    return;
                }
                // List.Remove drops only the first matching entry, and the service is unsubscribed
                // only when the symbol was listed.
                if (m_arrSubMatchListQuote.Contains(strSymbol))
                {
                    m_arrSubMatchListQuote.Remove(strSymbol);
                    m_objQuoteService.UnSubMatchList(strSymbol, 0, 0);
                    WriteLog($"UnsubMatchList() {strSymbol}");
                }
                else
                {
                    WriteLog($"UnsubMatchList() cannot find the {strSymbol} in m_arrSubHistoryQuote");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"UnsubMatchList() {ex}", true);
            }
        }

        /// <summary>
        /// Edit spread 
        /// </summary>
        /// <param name="strSymbolA">strSymbolA</param>
        /// <param name="strSymbolB">strSymbolB</param>
        private void EditSpread(string strSymbolA, string strSymbolB)
        {
            try
            {
                // Defines two synthetic symbols over A and B through the greeks service: the
                // difference A.Price-B.Price under the plain prefix, and the ratio A.Price/B.Price
                // under the percent prefix. Each name is the prefix followed directly by A and
                // then B, the same form SubCustomQuote and ObjHeader_OnRequestHistorical build.
                SpreadSetting objSetting = new SpreadSetting();
                objSetting.Symbol = $"{m_strCustomSymbolTitle}{strSymbolA}{strSymbolB}";
                objSetting.SymbolName = objSetting.Symbol;
                objSetting.SymbolA = strSymbolA;
                objSetting.SymbolB = strSymbolB;
                objSetting.Formula = "A.Price-B.Price";
                m_objGreekServices.EditSpread(objSetting);

                objSetting = new SpreadSetting();
                objSetting.Symbol = $"{m_strCustomSymbolPercentTitle}{strSymbolA}{strSymbolB}";
                objSetting.SymbolName = objSetting.Symbol;
                objSetting.SymbolA = strSymbolA;
                objSetting.SymbolB = strSymbolB;
                // The ratio feeds CalculateSpdPercent, which turns it into a percentage difference
                // from 1.
                objSetting.Formula = "A.Price/B.Price";
                m_objGreekServices.EditSpread(objSetting);

                WriteLog($"EditSpread() SymbolA:{strSymbolA}, SymbolB:{strSymbolB}");
            }
            catch (Exception ex)
            {
                WriteLog($"EditSpread() {ex}", true);
            }
        }

        /// <summary>
        /// Subscribe history tick 
        /// </summary>
        /// <param name="strSymbol">strSymbol</param>
        private void SubHistoryTick(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog($"SubHistoryTick() Symbol is empty");
                    return;
                }
                m_arrSubHistoryQuote.Add(strSymbol);
                // Time arguments 0, 0 are the only ones OnHistoryTickData accepts; callbacks with
                // other start or end times are ignored.
                m_objQuoteService.SubHistoryTick(strSymbol, 0, 0, "Volatility");
                WriteLog($"SubHistoryTick() {strSymbol}");
            }
            catch (Exception ex)
            {
                WriteLog($"SubHistoryTick() {ex}", true);
            }
        }

        /// <summary>
        /// Unsubscribe history tick 
        /// </summary>
        /// <param name="strSymbol">strSymbol</param>
        private void UnsubHistoryTick(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog($"UnsubHistoryTick() Symbol is empty");
                    return;
                }
                // Unlike UnsubMatchList, this removes every occurrence, with one service
                // unsubscribe per occurrence. The i-- keeps the index on the entry that moved into
                // the removed slot.
                for (int i = 0; i < m_arrSubHistoryQuote.Count; i++)
                {
                    if (m_arrSubHistoryQuote[i] == strSymbol)
                    {
                        m_arrSubHistoryQuote.RemoveAt(i);
                        m_objQuoteService.UnSubHistoryTick(strSymbol, 0, 0, "Volatility");
                        WriteLog($"UnsubHistoryTick() {strSymbol}");
                        i--;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"UnsubHistoryTick() {ex}", true);
            }
        }

        /// <summary>
        /// On match list data callback
        /// </summary>
        /// <param name="strSymbol">symbol</param>
        /// <param name="iStartTime">start time</param>
        /// <param name="iEndTime">end time</param>
        /// <param name="iItemCount">item count</param>
        private void OnMatchListData(string strSymbol, int iStartTime, int iEndTime, int iItemCount)
        {
            // The service calls this for any symbol, but only symbols added by SubMatchList are
            // handled. A count of -1 returns before unsubscribing, so the symbol stays listed.
            if (!m_arrSubMatchListQuote.Contains(strSymbol))
                return;

            WriteLog($"OnMatchListData() Symbol:{strSymbol}, StartTime:{iStartTime}, EndTime:{iEndTime}, ItemCount:{iItemCount}");

            if (iItemCount == -1) // API not get match list data
                return;

            lock (m_arrSubMatchListQuote)
            {
                // Scans items by index and uses the first one that is non-null, has a convertible
                // time and is not earlier than m_dtSpecifiedTime; after that item the loop breaks.
                for (int i = 0; i < iItemCount; i++)
                {
                    // The month lookup relies on SubQuote or SubCustomQuote having mapped this
                    // symbol during the month update.
                    string strMonth = m_mapSymbolToMonth[strSymbol];
                    MatchListData objData = m_objQuoteService.GetMatchListData(strSymbol, 0, 0, i);
                    if (objData != null)
                    {
                        if (!GlobalFunction.GetLocalTime(objData.Date, objData.FilledTime, out DateTime objTime))
                        {
                            WriteLog($"OnMatchListData() time error!! TradingDay:{objData.Date}, TradingHours:{objData.FilledTime}");
                            continue;
                        }

                        // Example: with a specified time of 10:00, items stamped 09:59 are skipped
                        // and the first item at or after 10:00 is used.
                        if (m_dtSpecifiedTime != null && m_dtSpecifiedTime > objTime)
                        {
                            continue;
                        }
                        // Returning here also skips the UnsubMatchList call after the lock, so the
                        // symbol stays in m_arrSubMatchListQuote.
                        if (!m_mapGroup.ContainsKey(strMonth))
                        {
                            WriteLog($"cannot find {strMonth} in m_mapGroup");
                            return;
                        }
                        VolatilityCurveDataViewModel objUser = m_mapGroup[strMonth].GetChild(FitType.User);
                        if (objUser != null)
                        {
                            // The percent prefix is tested before the plain prefix because it
                            // begins with the plain prefix's text. Any other symbol is the F
                            // symbol, whose price goes to Price.
                            if (strSymbol.Contains(m_strCustomSymbolPercentTitle))
                            {
                                objUser.SpdPercent = CalculateSpdPercent(objData.TradingPrice);
                            }
                            else if (strSymbol.Contains(m_strCustomSymbolTitle))
                            {
                                objUser.Spd = objData.TradingPriceString;
                            }
                            else
                            {
                                objUser.Price = objData.TradingPriceString;
                            }
                        }
                        else
                        {
                            WriteLog($"OnMatchListData() cannot find User. Month:{strMonth}");
                        }
                        WriteLog($"OnMatchListData() Symbol:{strSymbol}, Time:{objTime}, Price:{objData.TradingPriceString}");

                        break;
                    }
                    else
                    {
                        WriteLog($"OnMatchListData() is null. symbol:{strSymbol}, {i}");
                    }
                }
            }
            // Each match-list request is answered once: after the scan, the symbol is unsubscribed
            // whether or not an item was used.
            UnsubMatchList(strSymbol);
        }

        /// <summary>
        /// On history tick data callback
        /// </summary>
        /// <param name="strSymbol">symbol</param>
        /// <param name="iStartTime">start time</param>
        /// <param name="iEndTime">end time</param>
        /// <param name="iItemCount">item count</param>
        private void OnHistoryTickData(string strSymbol, int iStartTime, int iEndTime, int iItemCount)
        {
            // Only the 0, 0 request made by SubHistoryTick is handled.
            if (!m_arrSubHistoryQuote.Contains(strSymbol) || iStartTime != 0 || iEndTime != 0)
                return;

            

            WriteLog($"OnHistoryTickData() Symbol:{strSymbol}, StartTime:{iStartTime}, EndTime:{iEndTime}, ItemCount:{iItemCount}");

            if (iItemCount == -1) // API not get history tick data
                return;

            lock (m_arrSubHistoryQuote)
            {
                // Same scan as in OnMatchListData: the first usable item at or after
                // m_dtSpecifiedTime fills the User row, then the loop breaks.
                for (int i = 0; i < iItemCount; i++)
                {
                    string strMonth = m_mapSymbolToMonth[strSymbol];
                    HistoryTickData objData = m_objQuoteService.GetHistoryTickData(strSymbol, 0, 0, i);
                    if (objData != null)
                    {
                        if (!GlobalFunction.GetLocalTime(objData.Date, objData.Time, out DateTime objTime))
                        {
                            WriteLog($"OnHistoryTickData() time error!! TradingDay:{objData.Date}, TradingHours:{objData.Time}");
                            continue;
                        }

                        if (m_dtSpecifiedTime != null && m_dtSpecifiedTime > objTime)
                        {
                            continue;
                        }
                        if (!m_mapGroup.ContainsKey(strMonth))
                        {
                            WriteLog($"cannot find {strMonth} in m_mapGroup");
                            return;
                        }
                        VolatilityCurveHeaderViewModel objAutofit = m_mapGroup[strMonth];
                        VolatilityCurveDataViewModel objUser = objAutofit.GetChild(FitType.User);
                        if (objUser != null)
                        {
                            string strCallSke = "-";
                            string strPutSke = "-";
                            // CallD and PutD are shown as a percentage of Volatility; e.g. CallD
                            // 200 and Volatility 1000 gives "20.00". A Volatility of 0 leaves
                            // the value as "-".
                            if (objData.CallD != long.MinValue && objData.Volatility != long.MinValue && objData.Volatility != 0)
                                strCallSke = ((decimal)objData.CallD / (decimal)objData.Volatility * 100).ToString("F2");
                            if (objData.PutD != long.MinValue && objData.Volatility != long.MinValue && objData.Volatility != 0)
                                strPutSke = ((decimal)objData.PutD / (decimal)objData.Volatility * 100).ToString("F2");
                            // Days is copied from the header, which ProcessQuoteData sets from
                            // live quotes.
                            objUser.Days = objAutofit.Days;
                            objUser.IV = objData.VolatilityString;
                            objUser.PSkw = strPutSke;
                            objUser.CSkw = strCallSke;
                            objUser.ATV = objData.ATVString;
                            // ATVPercent is computed from the raw ATV and YATV of the history
                            // record.
                            objUser.ATVPercent = CalculateATVPercent(objData.ATV, objData.YATV);
                        }
                        else
                        {
                            WriteLog($"OnHistoryTickData() cannot find User. Month:{strMonth}");
                        }

                        // The log shows the header's live values, not the ones just written to the
                        // User row.
                        WriteLog($"OnHistoryTickData() Symbol:{strSymbol}, Vol:{objAutofit.IV}, L_Slp:{objAutofit.PSkw}, R_Slp:{objAutofit.CSkw}, Time:{objData.Time}");
                        break;
                    }
                    else
                    {
                        WriteLog($"OnHistoryTickData() is null. symbol:{strSymbol}, {i}");
                    }
                }
            }
            // Same one-shot pattern as for match lists: every occurrence of the symbol is removed
            // and unsubscribed.
            UnsubHistoryTick(strSymbol);
        }

        /// <summary>
        /// On greeks data callback
        /// </summary>
        /// <param name="strSymbol">symbol</param>
        /// <param name="objData">greeks data</param>
        private void OnGreeksData(string strSymbol, GreeksData objData)
        {
            try
            {
                // Greeks records of any other type are ignored.
                if (objData.GreeksType == "Volatility")
                {
                    // Two checks must pass: the record's own Symbol must be one subscribed by
                    // SubGreeks, and the callback symbol must map to a month.
                    if ( !m_arrSubGreeks.Contains(objData.Symbol) || !m_mapSymbolToMonth.ContainsKey(strSymbol))
                        return;

                    // The header row receives today's values, and the Settlement row receives the
                    // previous-day fields (PreVolatility, YPSkew, YCSkew, YATV).
                    VolatilityCurveHeaderViewModel objAutofit = m_mapGroup[m_mapSymbolToMonth[strSymbol]];
                    VolatilityCurveDataViewModel objSettlement = objAutofit.GetChild(FitType.Settlement);
                    // The IV direction is tracked per symbol in the volatility maps.
                    // strTradingPriceChanged stays empty for a first value or for "-", and the
                    // header's IVChanged text is replaced only when it is non-empty.
                    ProcessChanged(objData.Symbol, objData.VolatilityString, m_mapLastVolatilityValue, m_mapLastVolatilityChangedType, out string strTradingPriceChanged, out ChangedType enumChangedType);
                    string strATV;
                    string strYATV;
                    if (objData.ATV == long.MinValue)
                    {
                        strATV = "-";
                    }
                    else
                    {
                        // ATV is divided by GlobalDefine.TCORE_PRICE and multiplied by
                        // StraddleWeight. For example, ATV equal to 3 × TCORE_PRICE with weight
                        // 0.5 gives "1.5". The "#.####" format prints up to four decimals, no
                        // leading zero below 1, and an empty string for 0.
                        strATV = ((decimal)objData.ATV / GlobalDefine.TCORE_PRICE * (decimal)objData.StraddleWeight).ToString("#.####");
                    }

                    

                    if (objData.YATV == long.MinValue)
                    {
                        strYATV = "-";
                    }
                    else
                    {
                        strYATV = ((decimal)objData.YATV / GlobalDefine.TCORE_PRICE * (decimal)objData.StraddleWeight).ToString("#.####");
                    }

                    objAutofit.IV = objData.VolatilityString;
                    objAutofit.IVChangedType = enumChangedType;
                    objAutofit.PSkw = objData.PSkewString;
                    objAutofit.CSkw = objData.CSkewString;
                    objAutofit.ATV = strATV;
                    objAutofit.ATVPercent = CalculateATVPercent(objData.ATV, objData.YATV);
                    if (strTradingPriceChanged != "")
                    {
                        objAutofit.IVChanged = strTradingPriceChanged;
                    }

                    objSettlement.IV = objData.PreVolatilityString;
                    objSettlement.PSkw = objData.YPSkewString;
                    objSettlement.CSkw = objData.YCSkewString;
                    objSettlement.ATV = strYATV;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"OnGreeksData() {ex}", true);
            }
        }

        /// <summary>
        /// On quote data callback
        /// </summary>
        /// <param name="strSymbol">symbol</param>
        /// <param name="objData">quote data</param>
        private void OnQuoteData(string strSymbol, QuoteData objData)
        {
            try
            {
                bool bCustomSym = false;
                // Custom spread symbols are checked first. A symbol in neither list, or one with
                // no month mapping, is ignored.
                if (m_arrSubCustomQuote.Contains(strSymbol))
                {
                    bCustomSym = true;
                }
                if (!m_arrSubQuote.Contains(strSymbol) && !bCustomSym)
                    return;

                if (!m_mapSymbolToMonth.ContainsKey(strSymbol))
                    return;

                // If the mapped month is missing from m_mapGroup, the indexer throws and the catch
                // logs it, so the quote is dropped.
                VolatilityCurveHeaderViewModel objAutofit = m_mapGroup[m_mapSymbolToMonth[strSymbol]];
                VolatilityCurveDataViewModel objSettlement = objAutofit.GetChild(FitType.Settlement);
                if (bCustomSym)
                {
                    ProcessCustomQuote(objData, objAutofit, objSettlement);
                }
                else
                {
                    ProcessQuoteData(objData, objAutofit, objSettlement);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"OnQuoteData() {ex}", true);
            }
        }

        /// <summary>
        /// Process quote data
        /// </summary>
        /// <param name="objData"></param>
        /// <param name="objAutofit"></param>
        /// <param name="objSettlement"></param>
        private void ProcessQuoteData(QuoteData objData, VolatilityCurveHeaderViewModel objAutofit, VolatilityCurveDataViewModel objSettlement)
        {
            try
            {
                // The price direction is tracked per symbol in the price maps, separately from
                // volatility.
                ProcessChanged(objData.Symbol, objData.TradingPriceString, m_mapLastPriceValue, m_mapLastPriceChangedType, out string strTradingPriceChanged, out ChangedType enumChangedType);
                objAutofit.Price = objData.TradingPriceString;
                objAutofit.PriceChangedType = enumChangedType;
                
                // Header days count from today. Settlement days below count from the date
                // GetTradingDate returns for today with DayDirection.Subtract.
                objAutofit.Days = GetRemainingDays(objData.EndDate, DateTime.Today).ToString();
                objAutofit.QuoteChanged = $"{objData.ChangeString} ({objData.ChangePercentString})";
                if (strTradingPriceChanged != "")
                {
                    objAutofit.PriceChanged = strTradingPriceChanged;
                }
                // The direction of the daily change is read from the sign in the text: any '-'
                // means Down, and everything else, including zero, means Up.
                if (objData.ChangePercentString.Contains("-"))
                {
                    objAutofit.QuoteChangedType = ChangedType.Down;
                }
                else
                {
                    objAutofit.QuoteChangedType = ChangedType.Up;
                }

                objSettlement.Price = objData.ReferencePriceString;
                objSettlement.Days = GetRemainingDays(objData.EndDate, GlobalFunction.GetTradingDate(DateTime.Today, objData.Symbol, DayDirection.Subtract)).ToString();
            }
            catch (Exception ex)
            {
                WriteLog($"ProcessQuoteData() {ex}", true);
            }
        }

        /// <summary>
        /// Process custom quote
        /// </summary>
        /// <param name="objData"></param>
        /// <param name="objAutofit"></param>
        /// <param name="objSettlement"></param>
        private void ProcessCustomQuote(QuoteData objData, VolatilityCurveHeaderViewModel objAutofit, VolatilityCurveDataViewModel objSettlement)
        {
            try
            {
                // Ratio symbols set SpdPercent for the header (from the trading price) and for
                // Settlement (from the reference price). The difference symbol sets Spd, formatted
                // through ConvertValueByTickSize with m_dTickSize after dividing by
                // GlobalDefine.TCORE_PRICE.
                if (objData.Symbol.Contains(m_strCustomSymbolPercentTitle))
                {
                    objAutofit.SpdPercent = CalculateSpdPercent(objData.TradingPrice);
                    objSettlement.SpdPercent = CalculateSpdPercent(objData.ReferencePrice);
                }
                else
                {
                    string strValue;
                    // A missing price is marked by long.MinValue here, as CalculateSpdPercent
                    // checks for the same kind of field.
                    if (objData.TradingPrice != long.MinValue)
                    {
                        strValue = GlobalFunction.ConvertValueByTickSize((decimal)objData.TradingPrice / GlobalDefine.TCORE_PRICE, m_dTickSize);
                    }
                    else
                    {
                        strValue = "-";
                    }
                    objAutofit.Spd = strValue;

                    if (objData.ReferencePrice != long.MinValue)
                    {
                        strValue = GlobalFunction.ConvertValueByTickSize((decimal)objData.ReferencePrice / GlobalDefine.TCORE_PRICE, m_dTickSize);
                    }
                    else
                    {
                        strValue = "-";
                    }
                    objSettlement.Spd = strValue;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"ProcessCustomQuote() {ex}", true);
            }
        }

        /// <summary>
        /// Get remaining days
        /// </summary>
        /// <param name="iEndDate">endate</param>
        /// <param name="objCurrDate">Today</param>
        /// <returns>remaining days</returns>
        public int GetRemainingDays(int iEndDate, DateTime objCurrDate)
        {
            try
            {
                // An end date of 0 returns 0.
                if (iEndDate != 0)
                {
                    // iEndDate is read as YYYYMMDD: /10000 gives the year, (%10000)/100 the month
                    // and %100 the day. Impossible parts make the DateTime constructor throw,
                    // which is logged, and the method returns 0.
                    DateTime objDate = new DateTime(iEndDate / 10000, (iEndDate % 10000) / 100, iEndDate % 100);
                    // Returns whole days between the dates, negative once the end date has passed.
                    // It is 0 on the end date itself when objCurrDate has no time part.
                    System.TimeSpan dif = objDate.Date - objCurrDate;
                    return dif.Days;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"ConverterToRemainingDays() {ex}", true);
            }
            return 0;
        }

        /// <summary>
        /// Process value changed
        /// </summary>
        /// <param name="strKey">key</param>
        /// <param name="strValue">value</param>
        /// <param name="mapLastValue">store last value reference</param>
        /// <param name="mapLastChangedType">store last changed type reference</param>
        /// <param name="strTradingPriceChanged">value changed</param>
        /// <param name="enumChangedType">changed type</param>
        private void ProcessChanged(string strKey, string strValue, Dictionary<string, string> mapLastValue, Dictionary<string, ChangedType> mapLastChangedType, out string strTradingPriceChanged, out ChangedType enumChangedType)
        {
            // For "-" these defaults are returned (Par and empty text) and nothing is stored, so
            // the previous value remains the comparison base.
            enumChangedType = ChangedType.Par;
            strTradingPriceChanged = "";
            if (strValue != "-")
            {
                int iChangeColor = (int)ChangedType.Par;
                // For a key's first value there is no comparison, so iChangeColor stays Par.
                if (mapLastValue.ContainsKey(strKey))
                {
                    // The library call compares the old and new text and sets the change text and
                    // colour code by ref.
                    TCoreAPI.Util.GetPriceChangeStringAndColor(mapLastValue[strKey], strValue, ref strTradingPriceChanged, ref iChangeColor);
                }
                switch (iChangeColor)
                {
                    case (int)ChangedType.Up:
                        enumChangedType = ChangedType.Up;
                        break;
                    case (int)ChangedType.Down:
                        enumChangedType = ChangedType.Down;
                        break;
                    // Any result other than Up or Down keeps the last direction stored for the
                    // key, so an unchanged tick does not reset the arrow. A key with no history
                    // gets Par.
                    default:
                        if (mapLastChangedType.ContainsKey(strKey))
                        {
                            enumChangedType = mapLastChangedType[strKey];
                        }
                        else
                        {
                            enumChangedType = ChangedType.Par;
                        }
                        break;
                }
                // The new value becomes the base for the next call with this key.
                mapLastValue[strKey] = strValue;
                mapLastChangedType[strKey] = enumChangedType;
            }
        }

        /// <summary>
        /// Calculate spread percent
        /// </summary>
        /// <param name="lValue">Value</param>
        private string CalculateSpdPercent(long lValue)
        {
            try
            {
                // long.MinValue marks a missing value and gives "-".
                if (lValue == long.MinValue)
                {
                    return "-";
                }
                // Example: 10250000000 / 10000000000 = 1.025, then (1.025 - 1) × 100 = 2.5,
                // printed "2.50". A value of 9800000000 gives "-2.00".
                double dValue = ((double)lValue / 10000000000);
                dValue = (dValue - 1) * 100;
                return dValue.ToString("0.00");
            }
            catch (Exception ex)
            {
                WriteLog($"ConverterToRemainingDays() {ex}", true);
            }
            return "-";
        }

        /// <summary>
        /// CalculateATVPercent
        /// </summary>
        /// <param name="lTodayValue">Today value</param>
        /// <param name="lYesterdayValue">Yesterday value</param>
        private string CalculateATVPercent(long lTodayValue, long lYesterdayValue)
        {
            try
            {
                // Either value missing gives "-".
                if (lTodayValue == long.MinValue || lYesterdayValue == long.MinValue)
                {
                    return "-";
                }
                // Both values are divided by the same constant, which leaves the ratio below
                // unchanged.
                double dTodayValue = ((double)lTodayValue / 100000000);
                double dYesterdayValue = ((double)lYesterdayValue / 100000000);
                
                // The result is the plain fraction (today - yesterday) / yesterday. For example,
                // today 110000000 and yesterday 100000000 give (1.1 - 1.0) / 1.0, printed "0.10".
                // A yesterday value of 0 does not throw: double division gives infinity or NaN,
                // which is formatted as text.
                double dValue = (dTodayValue - dYesterdayValue) / dYesterdayValue;
                return dValue.ToString("0.00");
            }
            catch (Exception ex)
            {
                WriteLog($"CalculateATVPercent() {ex}", true);
            }
            return "-";
        }

        /// <summary>
        /// On line color changed
        /// </summary>
        /// <param name="obj">obj</param>
        private void OnLineColorChanged(object obj)
        {
            try
            {
                // Every header is reset to white first, so months that have lost their colour
                // entry go back to white.
                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    foreach (KeyValuePair<string, VolatilityCurveHeaderViewModel> kvp in m_mapGroup)
                    {
                        kvp.Value.ExpiryColor = new SolidColorBrush(Colors.White);
                    }
                }));
                // LineColor keys are read as variety-month, and only entries for this variety
                // whose month has a header are applied. ToList iterates over a snapshot of the
                // dictionary. A key without '-' makes [1] throw, which ends the loop in the catch.
                foreach (KeyValuePair<string, Color> objItem in GlobalFunction.LineColor.ToList())
                {
                    string strVariety = objItem.Key.Split('-')[0];
                    string strMonth = objItem.Key.Split('-')[1];
                    if (strVariety == m_strVarietyNameCode && m_mapGroup.ContainsKey(strMonth))
                    {
                        Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            // Each colour is applied through a synchronous Invoke on the UI
                            // thread.
                            m_mapGroup[strMonth].ExpiryColor = new SolidColorBrush(objItem.Value);
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"OnLineColorChanged() {ex}", true);
            }
        }

        /// <summary>
        /// Write log
        /// </summary>
        /// <param name="strMsg">log message</param>
        /// <param name="bIsException">is exception</param>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // Prefixes the variety code and class name, so lines from instances for different
            // varieties can be told apart. bIsException marks lines written from catch blocks.
            VolCurveManagerModule.WriteLog($"[{m_strVarietyNameCode}][{this.GetType().Name}]{strMsg}", bIsException);
        }
    }
}
