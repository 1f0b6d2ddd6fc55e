/*
 * Drives a strike-versus-implied-volatility chart for one product code: one line per displayed
 * expiry month, plus fixed MIV, BIV, SIV, Settle, Historical and User lines for the selected
 * month, each point kept sorted by strike. Initial must run first. It groups the product's symbols
 * by month into call and put lists and underlyings, then subscribes to event channels named with
 * the code. A month event rebuilds the lines, picks out-of-the-money symbols around the
 * underlying's latest price and subscribes their greeks; a time event requests history ticks
 * instead. Greeks and history callbacks fill per-month strike-to-IV maps that snap events copy
 * into the User curve, which save, delete and the GetSetting/SetSetting round trip persist with
 * hidden lines and colors.
 */
using OptionSkew;
using OptionSkew.Provider;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using VolCurveManager.Enum;
using VolCurveManager.Models;
using VolCurveManager.Utility;
using TCoreSymbolInfo = PositionAnalyzer.DataStruct.TCoreSymbolInfo;
using VolCurveManager.Views;

namespace VolCurveManager.ViewModels
{
    /// <summary>
    /// Bindable view model behind the volatility curve chart; the four public collection properties
    /// forward to a model object that the view binds to.
    /// </summary>
    internal class VolatilityCurveGraphViewModel : BindableBase
    {
        #region VM屬性
        /// <summary>
        /// Last month or time event received; null until the first one, and the greeks, snap,
        /// delete and mouse handlers skip chart work while it is null. Its SelectedMonth decides
        /// whether the fixed per-strike lines are drawn.
        /// </summary>
        private ChartHistoryUpdateArgs m_objCurrentArgs;
        /// <summary>
        /// Holds the bound collections; the properties below read and write straight through to it.
        /// </summary>
        private VolatilityCurveGraph m_objModel = new VolatilityCurveGraph();

        /// <summary>
        /// Raised after a strike that is not yet on a line is inserted, so the view can refit its
        /// axes; updating an existing strike does not raise it.
        /// </summary>
        public event Action ZoomExtents;

        /// <summary>
        /// Setter raises a change only when a different collection instance is assigned; the
        /// constructor assigns fresh instances, and later code mutates them in place instead.
        /// </summary>
        public ObservableCollection<LineRenderableSeriesViewModel> ChartSeries
        {
            get { return m_objModel.ChartSeries; }
            set
            {
                if (m_objModel.ChartSeries == value)
                    return;
                m_objModel.ChartSeries = value;
                RaisePropertyChanged("ChartSeries");
            }
        }

        public ObservableCollection<ChartLineControlViewModel> SelectorItem
        {
            get { return m_objModel.SelectorItem; }
            set
            {
                if (m_objModel.SelectorItem == value)
                    return;
                m_objModel.SelectorItem = value;
                RaisePropertyChanged("SelectorItem");
            }
        }

        public ObservableCollection<AxisMarkerAnnotationViewModel> Annotations
        {
            get { return m_objModel.Annotations; }
            set
            {
                if (m_objModel.Annotations == value)
                    return;
                m_objModel.Annotations = value;
                RaisePropertyChanged("Annotations");
            }
        }

        /// <summary>
        /// Replaced in InitialMonthSymbol with a provider built from the strike suffix map, so axis
        /// labels reflect every strike seen for the product.
        /// </summary>
        public StrikeAxisLabelProvider StrikeAxisLabelProvider
        {
            get { return m_objModel.StrikeAxisLabelProvider; }
            set
            {
                if (m_objModel.StrikeAxisLabelProvider == value)
                    return;
                m_objModel.StrikeAxisLabelProvider = value;
                RaisePropertyChanged("StrikeAxisLabelProvider");
            }
        }
        #endregion

        /// <summary>
        /// Field initializers run before the constructor body, so this service is already set when
        /// the constructor attaches its callbacks.
        /// </summary>
        private IQuoteService m_objQuoteService = VolCurveManagerModule.m_objQuoteService;
        /// <summary>
        /// Shared with every line control created here; its color order is saved as ColorList by
        /// GetSetting and reapplied by SetSetting.
        /// </summary>
        private ColorManager m_objColorManager = new ColorManager();
        private string m_strVarietyNameCode = "";
        /// <summary>
        /// Query time for the Historical line, set by ProcessHistoryTime; history ticks earlier
        /// than it are skipped, and while it is null history callbacks draw nothing.
        /// </summary>
        private DateTime? m_dtQryTime;
        private VolatilityCurveGraphView m_objView;
        /// <summary>
        /// Semicolon-joined series names that should start hidden; written by SetSetting, reapplied
        /// by RestoreHideLine and used as the starting list in GetSetting.
        /// </summary>
        private string m_objRestoreSettingHideLine = "";
        /// <summary>
        /// Symbols currently subscribed for quotes; OnQuoteData ignores any other symbol. Entries
        /// are added without a duplicate check, so a symbol subscribed twice is listed twice and
        /// unsubscribed once per entry.
        /// </summary>
        private List<string> m_arrSubQuote = new List<string>();
        /// <summary>
        /// Symbols subscribed for greeks; OnGreeksData ignores any symbol not listed here, so
        /// clearing it stops all curve updates.
        /// </summary>
        private List<string> m_arrSubGreeks = new List<string>();
        /// <summary>
        /// Symbols with a pending history request; each is removed by UnsubHistoryTick once its
        /// response has been handled.
        /// </summary>
        private List<string> m_arrSubHistoryQuote = new List<string>();
        /// <summary>
        /// Latest underlying price used to find the at-the-money strike; stock underlyings are
        /// keyed by Variety and others by display month, matching the lookups in GetOTMSymbols.
        /// </summary>
        private Dictionary<string, decimal> m_mapTradingPrice = new Dictionary<string, decimal>();
        private Dictionary<string, string> m_mapUnderlyingF = new Dictionary<string, string>();
        /// <summary>
        /// Underlying symbol per display month, taken from the first option symbol seen for that
        /// month.
        /// </summary>
        private Dictionary<string, string> m_mapUnderlying = new Dictionary<string, string>();
        /// <summary>
        /// Call and put symbols per display month in the order the symbol set yields them;
        /// ProcessStrikeCountSymbol expects the same index in both lists to be the same strike.
        /// </summary>
        private Dictionary<string, List<string>> m_mapCallSymbols = new Dictionary<string, List<string>>();
        private Dictionary<string, List<string>> m_mapPutSymbols = new Dictionary<string, List<string>>();
        /// <summary>
        /// Per-month CIV lines keyed by display month string; the key is also the series name.
        /// </summary>
        private Dictionary<string, XyDataSeries<double, double>> m_mapDataSeriesAllMonth = new Dictionary<string, XyDataSeries<double, double>>();
        /// <summary>
        /// Fixed lines for the selected month, keyed by legend; cleared and rebuilt on every full
        /// selection.
        /// </summary>
        private Dictionary<Legend, XyDataSeries<double, double>> m_mapDataSeriesMonth = new Dictionary<Legend, XyDataSeries<double, double>>();
        /// <summary>
        /// Cursor markers for month lines, keyed by month name, and for fixed lines, keyed by the
        /// legend's string; SciChartMouseMove looks a series name up in both.
        /// </summary>
        private Dictionary<string, AxisMarkerAnnotationViewModel> m_mapAnnotationsByDate = new Dictionary<string, AxisMarkerAnnotationViewModel>();
        private Dictionary<string, AxisMarkerAnnotationViewModel> m_mapAnnotationsByStrike = new Dictionary<string, AxisMarkerAnnotationViewModel>();
        private bool m_bIsDisplayStockSplit;

        #region IV
        /// <summary>
        /// Each map goes display month, then strike, then IV. Last holds CIV and Settle holds
        /// PreImpVol from greeks, History holds CPIV from history ticks, Record is the User curve
        /// being shown and is set to null by DeleteIV, and Save is what GetSetting persists.
        /// </summary>
        private Dictionary<string, Dictionary<double, double>> m_mapLastIVData = new Dictionary<string, Dictionary<double, double>>();
        private Dictionary<string, Dictionary<double, double>> m_mapSettleIVData = new Dictionary<string, Dictionary<double, double>>();
        private Dictionary<string, Dictionary<double, double>> m_mapHistoryIVData = new Dictionary<string, Dictionary<double, double>>();
        private Dictionary<string, Dictionary<double, double>> m_mapRecordIVData = new Dictionary<string, Dictionary<double, double>>();
        private Dictionary<string, Dictionary<double, double>> m_mapSaveIVData = new Dictionary<string, Dictionary<double, double>>();

        /// <summary>
        /// Event channels fetched by a name that includes the product code, so graphs for different
        /// products do not receive each other's events.
        /// </summary>
        private IEventPlatform m_objProductExpirationSelectionChangedEventPlatform;
        private IEventPlatform m_objATMVolatilityGraphChartClickEventPlatform;
        private IEventPlatform m_objToolbarIsDisplayStockSplitChangedEventPlatform;
        private IEventPlatform m_objProductExpirationSnapIVEventPlatform;
        private IEventPlatform m_objProductExpirationSnapSettleIVEventPlatform;
        private IEventPlatform m_objProductExpirationSnapHistoryIVEventPlatform;
        private IEventPlatform m_objProductExpirationDeleteIVEventPlatform;
        private IEventPlatform m_objProductExpirationSaveIVEventPlatform;

        private IEventPlatform m_objATMLineColorChangedEventPlatform;
        private IEventPlatform m_objVolatilityCurveGraphLineColorChangedEventPlatform;

        // 履約價整數放大倍數
        private Dictionary<decimal, string> m_mapStrikeSuffix = new Dictionary<decimal, string>();
        #endregion

        /// <summary>
        /// Quote callbacks are attached at once, but each handler drops symbols not in its
        /// subscription list, so data arriving before Initial and a month selection is ignored.
        /// Dispose detaches them.
        /// </summary>
        public VolatilityCurveGraphViewModel()
        {
            ChartSeries = new ObservableCollection<LineRenderableSeriesViewModel>();
            SelectorItem = new ObservableCollection<ChartLineControlViewModel>();
            Annotations = new ObservableCollection<AxisMarkerAnnotationViewModel>();

            m_objQuoteService.OnGreeksData += OnGreeksData;
            m_objQuoteService.OnQuoteData += OnQuoteData;
            m_objQuoteService.OnHistoryTickData += OnHistoryTickData;
        }


        /// <summary>
        /// Returning early on an empty symbol set also skips every event subscription, so such a
        /// graph never reacts to month, snap or color events. The month maps are built before
        /// subscribing so they exist when the first month event arrives.
        /// </summary>
        public void Initial(ClassTypeInfo objInfo, VolatilityCurveGraphView objView)
        {
            m_objView = objView;
            m_strVarietyNameCode = objInfo.Code;
            WriteLog("Initial()");
            if (objInfo.SymbolInfoHashSet.Count == 0)
            {
                WriteLog("SymbolInfoHashSet is empty");
                return;
            }

            InitialMonthSymbol(objInfo);

            // Both the expiry selection channel and the ATM chart click channel feed the same
            // handler, so either one can switch the displayed month or time.
            m_objProductExpirationSelectionChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ProductExpirationSelectionChanged-{0}", m_strVarietyNameCode));
            m_objProductExpirationSelectionChangedEventPlatform.Subscribe(OnMonthUpdated);

            m_objATMVolatilityGraphChartClickEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ATMVolatilityGraphChartClick-{0}", m_strVarietyNameCode));
            m_objATMVolatilityGraphChartClickEventPlatform.Subscribe(OnMonthUpdated);

            m_objToolbarIsDisplayStockSplitChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ToolbarIsDisplayStockSplitChanged-{0}", m_strVarietyNameCode));
            m_objToolbarIsDisplayStockSplitChangedEventPlatform.Subscribe(IsDisplayStockSplitChanged);

            m_objProductExpirationSnapIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ProductExpirationSnapIV-{0}", m_strVarietyNameCode));
            m_objProductExpirationSnapIVEventPlatform.Subscribe(SnapIV);
            m_objProductExpirationSnapSettleIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ProductExpirationSnapSettleIV-{0}", m_strVarietyNameCode));
            m_objProductExpirationSnapSettleIVEventPlatform.Subscribe(SnapSettleIV);
            m_objProductExpirationSnapHistoryIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ProductExpirationSnapHistoryIV-{0}", m_strVarietyNameCode));
            m_objProductExpirationSnapHistoryIVEventPlatform.Subscribe(SnapHistoryIV);
            m_objProductExpirationDeleteIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ProductExpirationDeleteIV-{0}", m_strVarietyNameCode));
            m_objProductExpirationDeleteIVEventPlatform.Subscribe(DeleteIV);
            m_objProductExpirationSaveIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ProductExpirationSaveIV-{0}", m_strVarietyNameCode));
            m_objProductExpirationSaveIVEventPlatform.Subscribe(SaveIV);

            m_objATMLineColorChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.ATMLineColorChanged-{0}", m_strVarietyNameCode));
            m_objATMLineColorChangedEventPlatform.Subscribe(OnATMLineColorChanged);

            // This channel is only published to, from VolatilityCurveGraphColorChanged; nothing
            // here subscribes to it.
            m_objVolatilityCurveGraphLineColorChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("VolCurveManager.VolatilityCurveGraphLineColorChanged-{0}", m_strVarietyNameCode));
        }

        /// <summary>
        /// Builds the per-month symbol maps from the product's symbol set. Any parse failure is
        /// logged and leaves the maps as far as the loop got.
        /// </summary>
        private void InitialMonthSymbol(ClassTypeInfo objInfo)
        {
            try
            {
                string strLastMonth = "";

                m_mapStrikeSuffix.Clear();
                foreach (SettlementSymbolInfo objSymbolInfo in objInfo.SymbolInfoHashSet)
                {
                    // A month's lists are created only when its month differs from the previous
                    // symbol's, so symbols of one month must come together; a month seen again
                    // after another gets fresh, empty lists.
                    string strMonth = GlobalFunction.ConvertMonthToDisplay(objSymbolInfo.Month);
                    decimal strike = decimal.Parse(GlobalFunction.ParseTCoreSymbol(objSymbolInfo.Symbol).Strike);

                    if (strLastMonth != strMonth)
                    {
                        strLastMonth = strMonth;
                        m_mapUnderlyingF[strLastMonth] = TCoreAPI.Util.GetUnderlying_F(objSymbolInfo.Symbol);
                        m_mapUnderlying[strLastMonth] = TCoreAPI.Util.GetUnderlying(objSymbolInfo.Symbol);
                        m_mapCallSymbols[strLastMonth] = new List<string>();
                        m_mapPutSymbols[strLastMonth] = new List<string>();
                        WriteLog(string.Format("InitialMonthSymbol() set {0} -> {1} -> {2}", strLastMonth, m_mapUnderlyingF[strLastMonth], m_mapUnderlying[strLastMonth]));
                    }

                    // Symbols containing ".C." count as calls; every other symbol goes to the put
                    // list.
                    if (objSymbolInfo.Symbol.Contains(".C."))
                        m_mapCallSymbols[strLastMonth].Add(objSymbolInfo.Symbol);
                    else
                        m_mapPutSymbols[strLastMonth].Add(objSymbolInfo.Symbol);

                    // IV maps are created only when absent, so data already held for a month, such
                    // as a saved curve, is kept.
                    if (!m_mapLastIVData.ContainsKey(strLastMonth))
                        m_mapLastIVData[strLastMonth] = new Dictionary<double, double>();
                    if (!m_mapSettleIVData.ContainsKey(strLastMonth))
                        m_mapSettleIVData[strLastMonth] = new Dictionary<double, double>();
                    if (!m_mapSaveIVData.ContainsKey(strLastMonth))
                        m_mapSaveIVData[strLastMonth] = new Dictionary<double, double>();
                    if (!m_mapHistoryIVData.ContainsKey(strLastMonth))
                        m_mapHistoryIVData[strLastMonth] = new Dictionary<double, double>();

                    // Asked only when the strike is new or its stored value is empty, so each
                    // strike costs at most one lookup unless the answer was blank.
                    if (!m_mapStrikeSuffix.ContainsKey(strike) || m_mapStrikeSuffix[strike] == "")
                    {
                        m_mapStrikeSuffix[strike] = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", objSymbolInfo.Symbol);
                    }
                }

                // Built after the loop so the provider sees the complete strike map.
                StrikeAxisLabelProvider = new StrikeAxisLabelProvider(m_mapStrikeSuffix);


            }
            catch (Exception e)
            {
                WriteLog(string.Format("InitialMonthSymbol() {0}", e), true);
            }
        }

        /// <summary>
        /// Serializes three values. RecordIV holds one "month&amp;strike:iv;strike:iv" chunk per
        /// month joined by "#", so saved {A: {9000: 48.9, 9100: 46.9}} becomes
        /// "A&amp;9000:48.9;9100:46.9". HideLine is a ";" list and ColorList comes from the color
        /// manager. Returns null when anything throws.
        /// </summary>
        public DataObject GetSetting()
        {
            try
            {
                DataObject objData = new DataObject();
                List<string> strHideLine = new List<string>();
                List<string> strReocrdIV = new List<string>();

                // 先把原本的隱藏線的狀態讀進來
                strHideLine = new List<string>(m_objRestoreSettingHideLine.Split(';'));
                // Lines absent from ChartSeries keep their stored state; a visible line is removed
                // from the list and a hidden line is added once.
                foreach (LineRenderableSeriesViewModel line in this.ChartSeries)
                {
                    if (line.IsVisible)
                    {
                        int index = strHideLine.IndexOf(line.DataSeries.SeriesName);
                        if (index != -1)
                            strHideLine.RemoveAt(index);
                    }
                    else
                    {
                        if (!strHideLine.Contains(line.DataSeries.SeriesName))
                            strHideLine.Add(line.DataSeries.SeriesName);
                    }
                }

                foreach (KeyValuePair<string, Dictionary<double, double>> pair in m_mapSaveIVData)
                {
                    // Months whose saved curve is null, as after a delete followed by a save, are
                    // left out of RecordIV.
                    if (pair.Value != null)
                    {
                        string strRecordIV = string.Format("{0}&", pair.Key);
                        List<string> strDetailRecordIV = new List<string>();
                        foreach (KeyValuePair<double, double> pair2 in pair.Value)
                        {
                            strDetailRecordIV.Add(string.Format("{0}:{1}", pair2.Key, pair2.Value));
                        }
                        strRecordIV += string.Join(";", strDetailRecordIV);
                        strReocrdIV.Add(strRecordIV);
                    }
                }

                objData.SetData("RecordIV", string.Join("#", strReocrdIV));
                objData.SetData("HideLine", string.Join(";", strHideLine));
                objData.SetData("ColorList", m_objColorManager.GetColorList());

                return objData;

            }
            catch (Exception e)
            {
                WriteLog(string.Format("GetSetting() {0}", e), true);
            }
            return null;

        }

        /// <summary>
        /// Applies a saved setting: colors first, then the hidden-line list, which takes effect at
        /// the next RestoreHideLine, then the User curves, which SetRecordIV merges into the record
        /// map. A missing key makes GetData(...).ToString() throw, and the catch logs it.
        /// </summary>
        public void SetSetting(DataObject objData)
        {
            try
            {
                string strRecordIV = objData.GetData("RecordIV").ToString();
                string strHideLine = objData.GetData("HideLine").ToString();
                string strColorList = objData.GetData("ColorList").ToString();

                // 重新排序顏色
                m_objColorManager.SetColorList(strColorList);

                m_objRestoreSettingHideLine = strHideLine;
                this.SetRecordIV(strRecordIV);
            }
            catch (Exception e)
            {
                WriteLog(string.Format("SetSetting() {0}", e), true);
            }
        }

        /// <summary>
        /// Only hides lines whose selector name is in the stored list; it never makes a line
        /// visible again.
        /// </summary>
        private void RestoreHideLine()
        {
            try
            {
                if (!string.IsNullOrEmpty(m_objRestoreSettingHideLine))
                {
                    List<string> list = m_objRestoreSettingHideLine.Split(';').ToList<string>();

                    foreach (ChartLineControlViewModel item in this.SelectorItem)
                    {
                        if (list.Contains(item.Name))
                            item.SetLineVisible(false);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("RestoreHideLine() {0}", e), true);
            }
        }

        /// <summary>
        /// Parses RecordIV: "#" separates months, "&amp;" separates the month from its points, ";"
        /// separates points and ":" separates strike from IV. Empty point entries, such as after a
        /// trailing ";", are skipped. "A&amp;9000:48.9;" sets record["A"][9000] = 48.9. One try
        /// covers the whole loop, so a malformed chunk stops parsing of later months while earlier
        /// months stay applied.
        /// </summary>
        private void SetRecordIV(string strRecordIV)
        {
            try
            {
                if (!string.IsNullOrEmpty(strRecordIV))
                {
                    // Format 210416TXO-9000.C.#210416TXO-11000.P.&7700:90.8098289551358;7800:87.041050090678;7900:83.3046061455603;8000:79.6186284265029;8100:75.9800306906171;8200:72.288300723724;8300:68.7054615194743;8400:64.9973174100979;8500:61.5000528063494;8600:58.2457666513331;8700:55.0934030334258;8800:52.2240408375856;8900:49.7228725152516;9000:48.9067234516095;9100:46.9165753263968;9200:46.9316253632557;9300:47.4166237912643;9400:48.2157169865221;9500:49.1348852917533;9600:49.8634149639232;9700:49.358226160658;9800:46.4931518462686;9900:43.9561705643192;10000:39.6620785277885;10100:35.6242182695047;10200:32.9459089753903;10300:31.1581629797589;10400:29.982655393765;10500:29.2014155342841;10600:28.6788922436305;10700:28.3106117395475;10900:27.9535161110984;11100:28.8988980339736;&7800:118.253096115732;
                    string[] strAllMonthData = strRecordIV.Split('#');
                    for (int i = 0; i < strAllMonthData.Length; i++)
                    {
                        string strSelectMonth = strAllMonthData[i].Split('&')[0];
                        string[] strMonthData = strAllMonthData[i].Split('&')[1].Split(';');
                        if (!m_mapRecordIVData.ContainsKey(strSelectMonth))
                            m_mapRecordIVData[strSelectMonth] = new Dictionary<double, double>();
                        Dictionary<double, double> mapRecordIVData = m_mapRecordIVData[strSelectMonth] ?? new Dictionary<double, double>();
                        // Unless the record was deleted, the saved map and the record map now hold
                        // the same dictionary for this month, so points parsed below land in both.
                        // A later DeleteIV nulls only the record entry, so the saved curve survives it.
                        m_mapSaveIVData[strSelectMonth] = mapRecordIVData;
                        foreach (string objTmp in strMonthData)
                        {
                            if (objTmp != "")
                                mapRecordIVData[double.Parse(objTmp.Split(':')[0])] = double.Parse(objTmp.Split(':')[1]);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                WriteLog(string.Format("SetRecordIV() {0}", e), true);
            }
        }

        /// <summary>
        /// Clears the chart, drops quote and greek subscriptions, then unsubscribes every channel.
        /// The null checks cover an Initial that returned before fetching channels.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this.ResetData();

                m_objQuoteService.OnGreeksData -= OnGreeksData;
                m_objQuoteService.OnQuoteData -= OnQuoteData;
                m_objQuoteService.OnHistoryTickData -= OnHistoryTickData;

                m_objProductExpirationSelectionChangedEventPlatform?.Unsubscribe(OnMonthUpdated);

                m_objATMVolatilityGraphChartClickEventPlatform?.Unsubscribe(OnMonthUpdated);

                m_objToolbarIsDisplayStockSplitChangedEventPlatform?.Unsubscribe(IsDisplayStockSplitChanged);

                m_objProductExpirationSnapIVEventPlatform?.Unsubscribe(SnapIV);
                m_objProductExpirationSnapSettleIVEventPlatform?.Unsubscribe(SnapSettleIV);
                m_objProductExpirationSnapHistoryIVEventPlatform?.Unsubscribe(SnapHistoryIV);
                m_objProductExpirationDeleteIVEventPlatform?.Unsubscribe(DeleteIV);
                m_objProductExpirationSaveIVEventPlatform?.Unsubscribe(SaveIV);
                m_objATMLineColorChangedEventPlatform?.Unsubscribe(OnATMLineColorChanged);
            }
            catch (Exception e)
            {
                WriteLog(string.Format("Dispose() {0}", e), true);
            }
        }

        /// <summary>
        /// The payload must be a bool; the cast is outside any try. Replaying the last month event
        /// rebuilds the symbol selection with the new stock-split filter.
        /// </summary>
        private void IsDisplayStockSplitChanged(object obj)
        {
            bool isDisplayStockSplit = (bool)obj;
            WriteLog(string.Format("IsDisplayStockSplitChanged({0})", isDisplayStockSplit));
            
            m_bIsDisplayStockSplit = isDisplayStockSplit;
            if (this.m_objCurrentArgs != null)
                OnMonthUpdated(m_objCurrentArgs);
        }

        /// <summary>
        /// Copies the latest CIV curve so later greeks do not move the snapshot. DeleteIV first
        /// blanks the current User points on the chart; when the month has no record yet, its
        /// lookup throws inside DeleteIV and is logged there, and the snap still continues.
        /// </summary>
        private void SnapIV(object obj)
        {
            try
            {
                string strMonth = obj.ToString();
                if (m_mapLastIVData.ContainsKey(strMonth))
                {
                    Dictionary<double, double> tmp = m_mapLastIVData[strMonth].ToDictionary(entry => entry.Key, entry => entry.Value);
                    WriteLog(string.Format("SnapIV() Month:{0}", strMonth));
                    DeleteIV(strMonth);
                    m_mapRecordIVData[strMonth] = tmp;
                    DrawStoreIV(strMonth);
                }
                else
                {
                    WriteLog(string.Format("SnapIV() cannot find Month:{0}", strMonth));
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("SnapIV() {0}", e), true);
            }
        }

        /// <summary>
        /// Same sequence as SnapIV, copying the PreImpVol curve collected from greeks.
        /// </summary>
        private void SnapSettleIV(object obj)
        {
            try
            {
                string strMonth = obj.ToString();
                if (m_mapSettleIVData.ContainsKey(strMonth))
                {
                    Dictionary<double, double> tmp = m_mapSettleIVData[strMonth].ToDictionary(entry => entry.Key, entry => entry.Value);
                    WriteLog(string.Format("SnapSettleIV() Month:{0}", strMonth));
                    DeleteIV(strMonth);
                    m_mapRecordIVData[strMonth] = tmp;
                    DrawStoreIV(strMonth);
                }
                else
                {
                    WriteLog(string.Format("SnapSettleIV() cannot find Month:{0}", strMonth));
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("SnapSettleIV() {0}", e), true);
            }
        }

        /// <summary>
        /// Same sequence as SnapIV, copying the curve collected from history ticks.
        /// </summary>
        private void SnapHistoryIV(object obj)
        {
            try
            {
                string strMonth = obj.ToString();
                if (m_mapHistoryIVData.ContainsKey(strMonth))
                {
                    Dictionary<double, double> tmp = m_mapHistoryIVData[strMonth].ToDictionary(entry => entry.Key, entry => entry.Value);
                    WriteLog(string.Format("SnapHistoryIV() Month:{0}", strMonth));
                    DeleteIV(strMonth);
                    m_mapRecordIVData[strMonth] = tmp;
                    DrawStoreIV(strMonth);
                }
                else
                {
                    WriteLog(string.Format("SnapHistoryIV() cannot find Month:{0}", strMonth));
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("SnapHistoryIV() {0}", e), true);
            }
        }

        /// <summary>
        /// Draws the month's recorded curve into the User line only when that month is the selected
        /// one; otherwise the data waits in the record map until ProcessSelection redraws it. NaN
        /// points are skipped by DrawLine.
        /// </summary>
        private void DrawStoreIV(string strMonth)
        {
            try
            {
                if (m_mapRecordIVData.ContainsKey(strMonth))
                {
                    Dictionary<double, double> mapData = m_mapRecordIVData[strMonth];
                    WriteLog(string.Format("DrawStoreIV() Month:{0}", strMonth));
                    if (mapData != null && this.m_objCurrentArgs != null && m_objCurrentArgs.SelectedMonth == strMonth)
                    {
                        WriteLog(string.Format("DrawStoreIV() Month:{0}, Count:{1}", strMonth, mapData.Count));
                        foreach (KeyValuePair<double, double> pair in mapData)
                        {
                            DrawLine(Legend.User, pair.Key, pair.Value, false);
                        }
                    }
                }
                else
                {
                    WriteLog(string.Format("DrawStoreIV() cannot find Month:{0}", strMonth));
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("DrawStoreIV() {0}", e), true);
            }
        }

        /// <summary>
        /// Stores the record map's dictionary itself, not a copy, so save and record share one
        /// object until a snap replaces the record; if the record was deleted, null is saved.
        /// </summary>
        private void SaveIV(object obj)
        {
            try
            {
                string strMonth = obj.ToString();
                if (m_mapRecordIVData.ContainsKey(strMonth))
                {
                    WriteLog(string.Format("SaveIV() Month:{0}", strMonth));
                    m_mapSaveIVData[strMonth] = m_mapRecordIVData[strMonth];
                }
                else
                {
                    WriteLog(string.Format("SaveIV() cannot find Month:{0}", strMonth));
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("SaveIV() {0}", e), true);
            }
        }

        /// <summary>
        /// Blanks the User points by writing NaN at each recorded strike, so the X values stay on
        /// the line with empty Y. The entry is set to null rather than removed, so ContainsKey
        /// still finds the month.
        /// </summary>
        private void DeleteIV(object obj)
        {
            try
            {
                string strMonth = obj.ToString();
                Dictionary<double, double> mapRecordIV = m_mapRecordIVData[strMonth];
                if (mapRecordIV != null && this.m_objCurrentArgs != null && m_objCurrentArgs.SelectedMonth == strMonth)
                {
                    foreach (var item in mapRecordIV)
                    {
                        DrawLine(Legend.User, item.Key, double.NaN, true);
                    }
                }
                m_mapRecordIVData[strMonth] = null;
            }
            catch (Exception e)
            {
                WriteLog(string.Format("DeleteIV() {0}", e), true);
            }
        }

        /// <summary>
        /// Subscriptions are dropped first, so callbacks stop matching symbols before the series
        /// they draw into are cleared. Pending history requests are not touched here.
        /// </summary>
        private void ResetData()
        {
            UnsubAllGreeks();
            UnsubAllQuote();
            ChartSeries.Clear();
            m_mapDataSeriesAllMonth.Clear();
            m_mapDataSeriesMonth.Clear();
            SelectorItem.Clear();
            m_mapAnnotationsByDate.Clear();
            m_mapAnnotationsByStrike.Clear();
            Annotations.Clear();
        }

        /// <summary>
        /// Runs on the UI dispatcher because it rebuilds bound collections.
        /// </summary>
        private void OnMonthUpdated(object obj)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    ChartHistoryUpdateArgs objArgs = obj as ChartHistoryUpdateArgs;
                    if (objArgs != null)
                    {
                        WriteLog(string.Format("MonthUpdated() Mode:{0}, SelectedMonth:{1}", objArgs.Mode, objArgs.SelectedMonth));
                        // Round trip through the settings: captures current line visibility into
                        // the hidden-line list before the lines are rebuilt, and re-parses the
                        // saved curves into the record map, so each saved month's record and saved
                        // entry end up sharing one dictionary.
                        SetSetting(GetSetting());
                        // Set before the switch so DrawStoreIV inside ProcessSelection compares
                        // against the new selected month.
                        this.m_objCurrentArgs = objArgs;
                        switch (objArgs.Mode)
                        {
                            // None rebuilds everything for the listed months; Time only refreshes
                            // the Historical line and leaves the other lines as they are.
                            case SelectionMode.None:
                                ResetData();
                                ProcessSelection(objArgs.SelectedMonth, objArgs.DisplayMonth);
                                break;
                            case SelectionMode.Time:
                                ProcessHistoryTime(objArgs.SelectedMonth, objArgs.Time);
                                break;
                        }

                        RestoreHideLine();
                    }
                }
                catch (Exception e)
                {
                    WriteLog(string.Format("MonthUpdated() {0}", e), true);
                }
            });
        }

        /// <summary>
        /// Clears only the Historical line and requests one history response per out-of-the-money
        /// symbol. GetOTMSymbols subscribes the underlying quote again as a side step.
        /// </summary>
        private void ProcessHistoryTime(string strMonth, DateTime objTime)
        {
            try
            {
                WriteLog(string.Format("ProcessHistoryTime() Month:{0}, Time:{1}", strMonth, objTime));
                m_dtQryTime = objTime;

                if (m_mapDataSeriesMonth.ContainsKey(Legend.Historical))
                {
                    m_mapDataSeriesMonth[Legend.Historical].Clear();
                }
                List<string> arrSymbol = GetOTMSymbols(strMonth);
                if (arrSymbol == null)
                    return;
                foreach (string symbol in arrSymbol)
                {
                    SubHistoryTick(symbol);
                }
            }
            catch (Exception e)
            {
                this.WriteLog(string.Format("ProcessHistoryTime() {0}", e), true);
            }
        }

        /// <summary>
        /// Start and end are both 0, matching the filter in OnHistoryTickData, which drops
        /// responses with any other times.
        /// </summary>
        private void SubHistoryTick(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("SubHistoryTick() Symbol is empty");
                    return;
                }

                m_arrSubHistoryQuote.Add(strSymbol);
                m_objQuoteService.SubHistoryTick(strSymbol, 0, 0, "");
                WriteLog(string.Format("SubHistoryTick() {0}", strSymbol));
            }
            catch (Exception e)
            {
                WriteLog(string.Format("SubHistoryTick() {0}", e), true);
            }
        }

        /// <summary>
        /// Removes every matching entry and sends one unsubscribe per entry; i-- rechecks the slot
        /// the next item shifted into.
        /// </summary>
        private void UnsubHistoryTick(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("UnsubHistoryTickT() Symbol is empty");
                    return;
                }

                for (int i = 0; i < m_arrSubHistoryQuote.Count; i++)
                {
                    if (m_arrSubHistoryQuote[i] == strSymbol)
                    {
                        m_arrSubHistoryQuote.RemoveAt(i);
                        m_objQuoteService.UnSubHistoryTick(strSymbol, 0, 0, "");
                        WriteLog(string.Format("UnsubHistoryTick() {0}", strSymbol));
                        i--;
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("UnsubHistoryTick() {0}", e), true);
            }
        }

        /// <summary>
        /// Returns the out-of-the-money symbols around the underlying price for one month, or null
        /// for an empty or unknown month or on any exception, including a missing price after the
        /// wait.
        /// </summary>
        private List<string> GetOTMSymbols(string strMonth)
        {
            try
            {
                int iIndex = -1;
                bool bIsMatchPrice = false;
                List<string> arrSymbol = new List<string>();

                if (string.IsNullOrEmpty(strMonth))
                {
                    WriteLog("GetOTMSymbols() Month is empty");
                    return null;
                }

                if (!m_mapUnderlying.ContainsKey(strMonth))
                {
                    WriteLog(string.Format("cannot find {0} in m_mapUnderlying", strMonth));
                    return null;
                }

                SubQuote(m_mapUnderlying[strMonth]);
                TCoreSymbolInfo objSymbolInfo = GlobalFunction.ParseTCoreSymbol(m_mapUnderlying[strMonth]);
                // Stock-type underlyings are priced under their Variety; every other type uses the
                // display month, as OnQuoteData stores them.
                if(objSymbolInfo.Type == "S")
                {
                    // Waits up to 3 seconds for OnQuoteData to store a price for this underlying;
                    // the caller is on the UI thread. With no price by then the lookup below
                    // throws and the catch returns null. Stock underlyings are keyed by Variety,
                    // others by display month, matching OnQuoteData.
                    SpinWait.SpinUntil(() => m_mapTradingPrice.ContainsKey(objSymbolInfo.Variety), 3000);
                    GetParIndex(m_mapCallSymbols[strMonth], m_mapTradingPrice[objSymbolInfo.Variety], ref iIndex, ref bIsMatchPrice);
                    WriteLog(string.Format("ProcessSingleSelection() [{0}] -> {1}", objSymbolInfo.Variety, m_mapTradingPrice[objSymbolInfo.Variety]));
                }
                else
                {
                    SpinWait.SpinUntil(() => m_mapTradingPrice.ContainsKey(strMonth), 3000);
                    GetParIndex(m_mapCallSymbols[strMonth], m_mapTradingPrice[strMonth], ref iIndex, ref bIsMatchPrice);
                    WriteLog(string.Format("ProcessSingleSelection() [{0}] -> {1}", strMonth, m_mapTradingPrice[strMonth]));
                }
                

                // The at-the-money index comes from the call list but is also applied to the put
                // list.
                ProcessStrikeCountSymbol(ref arrSymbol, m_mapCallSymbols[strMonth], m_mapPutSymbols[strMonth], iIndex, bIsMatchPrice, m_bIsDisplayStockSplit);
                return arrSymbol;
            }
            catch (Exception e)
            {
                WriteLog(string.Format("GetOTMSymbols() {0}", e), true);
            }
            return null;
        }

        /// <summary>
        /// Creates the six fixed lines with color indices 8 to 13, then one line per month with
        /// color index 0, 1, 2 and so on. Each month then calls GetOTMSymbols, which can block up
        /// to 3 seconds on the UI thread, and subscribes greeks for the result.
        /// </summary>
        private void ProcessSelection(string strSelectedMonth, List<string> arrMonth)
        {
            try
            {
                #region 建Line        
                CreateLine(Legend.MIV, 8);
                CreateLine(Legend.BIV, 12);
                CreateLine(Legend.SIV, 13);
                CreateLine(Legend.Settle, 9);
                CreateLine(Legend.Historical, 11);
                CreateLine(Legend.User, 10);
                #endregion

                for (int i = 0; i < arrMonth.Count; i++)
                {
                    ChartLineControlViewModel objChartLineControl = new ChartLineControlViewModel();
                    LineRenderableSeriesViewModel lineSeries = new LineRenderableSeriesViewModel();
                    XyDataSeries<double, double> xySeries = new XyDataSeries<double, double>();
                    AxisMarkerAnnotationViewModel axisMarkerAnnotation = new AxisMarkerAnnotationViewModel();
                    string strMonth = arrMonth[i];

                    lineSeries.DataSeries = xySeries;
                    lineSeries.PointMarker = new EllipsePointMarker();
                    xySeries.SeriesName = strMonth;

                    this.ChartSeries.Add(lineSeries);
                    m_mapDataSeriesAllMonth[strMonth] = xySeries;

                    m_mapAnnotationsByDate[strMonth] = axisMarkerAnnotation;
                    Annotations.Add(axisMarkerAnnotation);

                    objChartLineControl.Initial(m_strVarietyNameCode, strMonth, m_objColorManager, i, true, lineSeries, true, axisMarkerAnnotation);
                    objChartLineControl.ColorChanged += VolatilityCurveGraphColorChanged;
                    SelectorItem.Add(objChartLineControl);

                    List<string> arrSymbol = GetOTMSymbols(strMonth);

                    if (arrSymbol != null)
                    {
                        for (int j = 0; j < arrSymbol.Count; j++)
                        {
                            SubGreeks(arrSymbol[j]);
                        }
                    }
                }

                // Runs after all lines exist so the User line is there to receive the recorded
                // curve.
                DrawStoreIV(strSelectedMonth);
            }
            catch (Exception e)
            {
                this.WriteLog(string.Format("ProcessSelection() {0}", e), true);
            }
        }

        /// <summary>
        /// Stores the color under "code-name" in the shared color table, then publishes without a
        /// payload so listeners reread the table.
        /// </summary>
        private void VolatilityCurveGraphColorChanged(string strName, System.Windows.Media.Color daColor)
        {
            string key = m_strVarietyNameCode + "-" + strName;
            GlobalFunction.LineColor[key] = daColor;
            m_objVolatilityCurveGraphLineColorChangedEventPlatform.Publish();
        }

        /// <summary>
        /// Applies shared colors to each selector item that has an entry under "code-name"; items
        /// without an entry keep their color.
        /// </summary>
        private void OnATMLineColorChanged(object obj)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    foreach (var n in this.SelectorItem)
                    {
                        string key = m_strVarietyNameCode + "-" + n.Name;
                        if (GlobalFunction.LineColor.ContainsKey(key))
                            n.SetLineColor(GlobalFunction.LineColor[key]);
                    }
                }
                catch (Exception e)
                {
                    WriteLog(string.Format("OnATMLineColorChanged() {0}", e), true);
                }
            });
        }

        /// <summary>
        /// 請把arrSourceCall和arrSourcePut照履約價排序
        /// </summary>
        public void ProcessStrikeCountSymbol(ref List<string> arrSymbol, List<string> arrSourceCall, List<string> arrSourcePut, int iMiddleIndex, bool bIsMatchPrice, bool bIsDisplayStockSplit)
        {
            // Walks out from the middle index. Calls [100,110,120,130] with price 115 give index 1
            // and no match, so the calls at 120 and 130 are added, then the puts at 110 and 100.
            // At price 110 the index is 1 with a match: put 110 first, then calls 120 and 130,
            // then put 100. Stock-split symbols are skipped unless the flag is set.
            int i = 1;
            WriteLog(string.Format("ProcessStrikeCountSymbol() Call Count:{0}, Put Count:{1}, MiddleIndex:{2}, IsMatchPrice:{3}, IsDisplayStockSplit:{4}", arrSourceCall.Count, arrSourcePut.Count, iMiddleIndex, bIsMatchPrice, bIsDisplayStockSplit));

            if (bIsMatchPrice)
                arrSymbol.Add(arrSourcePut[iMiddleIndex]);
            while (true)
            {
                if (iMiddleIndex + i >= arrSourceCall.Count)
                    break;
                if (bIsDisplayStockSplit || !GlobalFunction.IsStockSplit(arrSourceCall[iMiddleIndex + i]))
                    arrSymbol.Add(arrSourceCall[iMiddleIndex + i]);
                i++;
            }

            if (bIsMatchPrice)
                i = 1;
            else
                i = 0;
            while (true)
            {
                if (iMiddleIndex - i < 0)
                    break;
                if (bIsDisplayStockSplit || !GlobalFunction.IsStockSplit(arrSourcePut[iMiddleIndex - i]))
                    arrSymbol.Add(arrSourcePut[iMiddleIndex - i]);
                i++;
            }
        }

        /// <summary>
        /// Finds the first strike not below the price. An exact hit returns its index with the
        /// match flag set; otherwise it returns the index below, clamped to 0, so price 95 on
        /// [100,110,120,130] gives 0. When no strike reaches the price, on an empty list or after
        /// an exception, the index becomes Count/2: price 140 gives 2, and an empty list gives 0.
        /// </summary>
        public void GetParIndex(List<string> arrData, decimal dTradingPrice, ref int iIndex, ref bool bIsMatchPrice)
        {
            try
            {
                if (arrData.Count != 0)
                {
                    for (int i = 0; i < arrData.Count; i++)
                    {
                        decimal dStrike = decimal.Parse(GlobalFunction.ParseTCoreSymbol(arrData[i]).Strike);
                        if (dTradingPrice <= dStrike)
                        {
                            if (dTradingPrice == dStrike)
                            {
                                iIndex = i;
                                bIsMatchPrice = true;
                            }
                            else
                            {
                                iIndex = (i - 1) >= 0 ? (i - 1) : i;
                            }
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("GetParIndex() {0}", e), true);
            }
            iIndex = arrData.Count / 2;
        }

        /// <summary>
        /// Dispatcher.Invoke runs inline when already on the UI thread, so lines are added in call
        /// order. The legend string is the series name, the annotation key and the selector name,
        /// which lets mouse tracking and hidden-line matching find it.
        /// </summary>
        private void CreateLine(Legend enumType, int iColorIndex)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    ChartLineControlViewModel objChartLineControl = new ChartLineControlViewModel();
                    LineRenderableSeriesViewModel lineSeries = new LineRenderableSeriesViewModel();
                    XyDataSeries<double, double> xySeries = new XyDataSeries<double, double>();
                    AxisMarkerAnnotationViewModel axisMarkerAnnotation = new AxisMarkerAnnotationViewModel();

                    // Bid and ask lines use template markers with zero stroke, so only markers
                    // show; each marker is its own DataContext for its template's bindings.
                    if (enumType == Legend.BIV)
                    {
                        System.Windows.Controls.ControlTemplate template = m_objView.FindResource("BidPointMarkerStyle") as System.Windows.Controls.ControlTemplate;
                        SpritePointMarker bidMarker = new SpritePointMarker();
                        bidMarker.DataContext = bidMarker;
                        bidMarker.PointMarkerTemplate = template;
                        lineSeries.PointMarker = bidMarker;
                        lineSeries.StrokeThickness = 0;
                    }
                    else if (enumType == Legend.SIV)
                    {
                        System.Windows.Controls.ControlTemplate template = m_objView.FindResource("AskPointMarkerStyle") as System.Windows.Controls.ControlTemplate;
                        SpritePointMarker askMarker = new SpritePointMarker();
                        askMarker.DataContext = askMarker;
                        askMarker.PointMarkerTemplate = template;
                        lineSeries.PointMarker = askMarker;
                        lineSeries.StrokeThickness = 0;
                    }
                    else
                    {
                        lineSeries.PointMarker = new EllipsePointMarker();
                    }

                    lineSeries.DataSeries = xySeries;
                    xySeries.SeriesName = GlobalFunction.LegendTypeToString(enumType);

                    this.ChartSeries.Add(lineSeries);
                    m_mapDataSeriesMonth[enumType] = xySeries;

                    m_mapAnnotationsByStrike[GlobalFunction.LegendTypeToString(enumType)] = axisMarkerAnnotation;
                    Annotations.Add(axisMarkerAnnotation);

                    objChartLineControl.Initial(m_strVarietyNameCode, GlobalFunction.LegendTypeToString(enumType), m_objColorManager, iColorIndex, true, lineSeries, true, axisMarkerAnnotation);
                    objChartLineControl.ColorChanged += VolatilityCurveGraphColorChanged;
                    SelectorItem.Add(objChartLineControl);

                }
                catch (Exception e)
                {
                    WriteLog(string.Format("CreateLine() {0}", e), true);
                }
            });
        }

        /// <summary>
        /// Appends on every call, even for a symbol already listed, which GetOTMSymbols does on
        /// each month selection.
        /// </summary>
        private void SubQuote(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    this.WriteLog("SubQuote() Symbol is empty");
                    return;
                }
                m_arrSubQuote.Add(strSymbol);
                m_objQuoteService.SubSymbol(strSymbol);
                WriteLog(string.Format("SubQuote() {0}", strSymbol));
            }
            catch (Exception e)
            {
                WriteLog(string.Format("SubQuote() {0}", e), true);
            }
        }

        /// <summary>
        /// RemoveAt(i--) keeps the index at 0, so entries are unsubscribed from the front until the
        /// list is empty; an exception stops the loop and leaves the rest subscribed.
        /// </summary>
        private void UnsubAllQuote()
        {
            try
            {
                for (int i = 0; i < m_arrSubQuote.Count; i++)
                {
                    m_objQuoteService.UnSubSymbol(m_arrSubQuote[i]);
                    WriteLog(string.Format("UnsubAllQuote() {0}", m_arrSubQuote[i]));
                    m_arrSubQuote.RemoveAt(i--);
                }
            }
            catch (Exception e)
            {
                this.WriteLog(string.Format("UnsubAllQuote() {0}", e), true);
            }
        }

        /// <summary>
        /// Subscribes greeks with an empty second argument; only listed symbols pass the filter in
        /// OnGreeksData.
        /// </summary>
        private void SubGreeks(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("SubGreeks() Symbol is empty");
                    return;
                }
                m_arrSubGreeks.Add(strSymbol);
                m_objQuoteService.SubGreeks(strSymbol, "");
                WriteLog(string.Format("SubGreeks() {0}", strSymbol));
            }
            catch (Exception e)
            {
                WriteLog(string.Format("SubGreeks() {0}", e), true);
            }
        }

        /// <summary>
        /// Same front-first removal as UnsubAllQuote, with the same empty second argument used when
        /// subscribing.
        /// </summary>
        private void UnsubAllGreeks()
        {
            try
            {
                for (int i = 0; i < m_arrSubGreeks.Count; i++)
                {
                    m_objQuoteService.UnSubGreeks(m_arrSubGreeks[i], "");
                    WriteLog(string.Format("UnsubAllGreeks() {0}", m_arrSubGreeks[i]));
                    m_arrSubGreeks.RemoveAt(i--);
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("UnsubAllGreeks() {0}", e), true);
            }
        }

        /// <summary>
        /// Draws one point on a month line. NaN is ignored, so a missing value leaves the old point
        /// in place. An existing strike is updated in place; a new strike triggers a full rebuild.
        /// X [100,120] plus 110 becomes [100,120,110], which is sorted to [100,110,120] with the Y
        /// values moved alongside.
        /// </summary>
        private void DrawLine(string strMonth, double iX, double dValue)
        {
            try
            {
                if (double.IsNaN(dValue))
                {
                    return;
                }

                if (m_mapDataSeriesAllMonth.ContainsKey(strMonth))
                {
                    XyDataSeries<double, double> xySeries = m_mapDataSeriesAllMonth[strMonth];

                    if (xySeries.XValues.Contains(iX))
                    {
                        xySeries.Update(iX, dValue);
                    }
                    else
                    {
                        List<double> arrX = new List<double>(xySeries.XValues);
                        List<double> arrY = new List<double>(xySeries.YValues);

                        arrX.Add(iX);
                        arrY.Add(dValue);
                        SortPoint(arrX, arrY);
                        xySeries.Clear();
                        xySeries.Append(arrX, arrY);
                        ZoomExtents.Invoke();
                    }
                }

            }
            catch (Exception e)
            {
                WriteLog(string.Format("DrawLine() {0}", e), true);
            }
        }

        /// <summary>
        /// Same insert or update as the month overload, for the fixed lines. With bCanNull true a
        /// NaN is written instead of ignored, which DeleteIV uses to blank points while keeping
        /// their X values.
        /// </summary>
        private void DrawLine(Legend enumType, double iX, double dValue, bool bCanNull = false)
        {
            try
            {
                if (!bCanNull && double.IsNaN(dValue))
                {
                    return;
                }
                // Holds the map's lock while the series is read and rewritten.
                lock (m_mapDataSeriesMonth)
                {
                    if (m_mapDataSeriesMonth.ContainsKey(enumType))
                    {
                        XyDataSeries<double, double> xySeries = m_mapDataSeriesMonth[enumType];

                        if (xySeries.XValues.Contains(iX))
                        {
                            xySeries.Update(iX, dValue);
                        }
                        else
                        {
                            List<double> arrX = new List<double>(xySeries.XValues);
                            List<double> arrY = new List<double>(xySeries.YValues);

                            arrX.Add(iX);
                            arrY.Add(dValue);
                            SortPoint(arrX, arrY);
                            xySeries.Clear();
                            xySeries.Append(arrX, arrY);
                            ZoomExtents.Invoke();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("DrawLine() {0}", e), true);
            }
        }

        /// <summary>
        /// Bubble sort by X that swaps Y in step, keeping pairs together and the order of equal X
        /// values. Only the newly appended point is normally out of place.
        /// </summary>
        private void SortPoint(List<double> arrX, List<double> arrY)
        {
            for (int j = arrX.Count - 1; j >= 1; j--)
            {
                for (int i = 0; i <= j - 1; i++)
                {
                    if (arrX[i] > arrX[i + 1])
                    {
                        double temp = arrX[i];
                        double temp2 = arrY[i];
                        arrX[i] = arrX[i + 1];
                        arrY[i] = arrY[i + 1];
                        arrX[i + 1] = temp;
                        arrY[i + 1] = temp2;
                    }
                }
            }
        }

        /// <summary>
        /// Records an underlying price for GetOTMSymbols. Types other than S and F are parsed but
        /// not stored.
        /// </summary>
        private void OnQuoteData(string strSymbol, QuoteData objData)
        {
            try
            {
                if (!m_arrSubQuote.Contains(strSymbol))
                    return;

                // Without a trade price fall back to yesterday's close. With neither, no price is
                // stored, so a GetOTMSymbols waiting on this key gives up after its timeout.
                if(objData.TradingPriceString == "-")
                {
                    if (objData.YClosedPriceString == "-")
                    {
                        WriteLog(string.Format("OnQuoteData() {0} TradingPrice error!!", strSymbol));
                        return;
                    }
                }
                // A quote whose price text is not "-" but still not a number makes decimal.Parse
                // throw, and the catch logs it.
                decimal strTradingPrice = decimal.Parse(objData.TradingPriceString == "-" ? objData.YClosedPriceString : objData.TradingPriceString);

                TCoreSymbolInfo objSymbolInfo = GlobalFunction.ParseTCoreSymbol(strSymbol);
                if(objSymbolInfo.Type == "S")
                    m_mapTradingPrice[objSymbolInfo.Variety] = strTradingPrice;
                else if(objSymbolInfo.Type == "F")
                    m_mapTradingPrice[GlobalFunction.ConvertMonthToDisplay(objSymbolInfo.Month)] = strTradingPrice;
            }
            catch (Exception e)
            {
                WriteLog(string.Format("OnQuoteData() {0}", e), true);
            }
        }

        /// <summary>
        /// Plots one option's volatilities. Nothing is drawn or stored until a month event has set
        /// the current args.
        /// </summary>
        private void OnGreeksData(string strSymbol, GreeksData objData)
        {
            try
            {
                if (!m_arrSubGreeks.Contains(strSymbol))
                    return;

                TCoreSymbolInfo objSymbolInfo = GlobalFunction.ParseTCoreSymbol(strSymbol);
                if (objSymbolInfo == null)
                    return;

                if (m_objCurrentArgs != null)
                {
                    double dCIV = double.NaN, dSIV = double.NaN, dBIV = double.NaN, dPreIV = double.NaN, dMIV = double.NaN;
                    double dStrike = double.Parse(objSymbolInfo.Strike);
                    string strMonth = GlobalFunction.ConvertMonthToDisplay(objSymbolInfo.Month);

                    // A "-" value stays NaN, and DrawLine then skips that point.
                    if (objData.CPIVString != "-")
                        dCIV = double.Parse(objData.CPIVString);
                    if (objData.SIVString != "-")
                        dSIV = double.Parse(objData.SIVString);
                    if (objData.BIVString != "-")
                        dBIV = double.Parse(objData.BIVString);
                    if (objData.PreImpVolString != "-")
                        dPreIV = double.Parse(objData.PreImpVolString);
                    if (objData.MIVString != "-")
                        dMIV = double.Parse(objData.MIVString);

                    // Each month's own line gets CIV for every subscribed month, while bid, ask,
                    // settle and mid points go only to the selected month's fixed lines.
                    DrawLine(strMonth, dStrike, dCIV);
                    if (m_objCurrentArgs.SelectedMonth == strMonth)
                    {
                        DrawLine(Legend.SIV, dStrike, dSIV, false);
                        DrawLine(Legend.BIV, dStrike, dBIV, false);
                        DrawLine(Legend.Settle, dStrike, dPreIV, false);
                        DrawLine(Legend.MIV, dStrike, dMIV, false);
                    }

                    // NaN values are stored too, so a snapshot may carry NaN strikes that
                    // DrawStoreIV then skips.
                    if (m_mapLastIVData.ContainsKey(strMonth))
                    {
                        m_mapLastIVData[strMonth][double.Parse(objSymbolInfo.Strike)] = dCIV;
                    }

                    if (m_mapSettleIVData.ContainsKey(strMonth))
                    {
                        m_mapSettleIVData[strMonth][double.Parse(objSymbolInfo.Strike)] = dPreIV;
                    }
                }

            }
            catch (Exception e)
            {
                WriteLog(string.Format("OnGreeksData() {0}", e), true);
            }
        }

        /// <summary>
        /// Handles one history response: only subscribed symbols with 0/0 times pass. Item count -1
        /// returns before the unsubscribe, so the symbol stays pending for a later response.
        /// </summary>
        private void OnHistoryTickData(string strSymbol, Int32 iStartTime, Int32 iEndTime, Int32 iItemCount)
        {
            if (!m_arrSubHistoryQuote.Contains(strSymbol) || iStartTime != 0 || iEndTime != 0)
            {
                return;
            }
            WriteLog(string.Format("OnHistoryTickData() Symbol:{0}, StartTime:{1}, EndTime:{2}, ItemCount:{3}", strSymbol, iStartTime, iEndTime, iItemCount));

            if (iItemCount == -1)
            {
                return;
            }

            if (!m_dtQryTime.HasValue)
                return;

            // Takes the first tick, in index order, whose time is not earlier than the query time,
            // stores and draws its CPIV, then stops. Ticks with bad times or null data are
            // skipped.
            for (int i = 0; i < iItemCount; i++)
            {
                HistoryTickData objData = m_objQuoteService.GetHistoryTickData(strSymbol, 0, 0, i);
                if (objData != null)
                {
                    DateTime dtdTime;
                    double dValue;
                    bool bIsSuccess = GlobalFunction.GetLocalTime(objData.Date, objData.Time, out dtdTime);
                    TCoreSymbolInfo symbolinfo = GlobalFunction.ParseTCoreSymbol(strSymbol);
                    double strFilterStrike = double.Parse(symbolinfo.Strike);
                    string strFilterMonth = GlobalFunction.ConvertMonthToDisplay(symbolinfo.Month);
                    if (!bIsSuccess)
                    {
                        WriteLog(string.Format("OnHistoryTickData() time error!! TradingDay:{0}, TradingHours:{1}", objData.Date, objData.Time));
                        continue;
                    }
                    if (m_dtQryTime > dtdTime)
                        continue;

                    if (objData.CPIVString != "-")
                        dValue = double.Parse(objData.CPIVString);
                    else
                        dValue = double.NaN;

                    if (m_mapHistoryIVData.ContainsKey(strFilterMonth))
                    {
                        m_mapHistoryIVData[strFilterMonth][double.Parse(symbolinfo.Strike)] = dValue;
                    }
                    DrawLine(Legend.Historical, strFilterStrike, dValue, false);
                    WriteLog(string.Format("OnHistoryTickData() Strike:{0}, CPIV:{1}, Time:{2}", strFilterStrike, dValue, dtdTime));
                    break;
                }
                else
                {
                    WriteLog(string.Format("OnHistoryTickData() is null. symbol:{0}, {1}", strSymbol, i));
                }
            }
            // Runs whether or not a tick was found, so each request yields at most one point.
            UnsubHistoryTick(strSymbol);
        }

        /// <summary>
        /// Moves and shows the cursor marker for the hovered series, whether it is a month line or
        /// a fixed line; does nothing before the first month event.
        /// </summary>
        public void SciChartMouseMove(string strSeriesName, double dValue)
        {
            try
            {
                if (m_objCurrentArgs != null)
                {
                    if (m_mapAnnotationsByDate.ContainsKey(strSeriesName))
                    {
                        AxisMarkerAnnotationViewModel axisMarkerAnnotation = m_mapAnnotationsByDate[strSeriesName];
                        axisMarkerAnnotation.Y1 = dValue;
                        axisMarkerAnnotation.IsHidden = false;
                    }
                    if (m_mapAnnotationsByStrike.ContainsKey(strSeriesName))
                    {
                        AxisMarkerAnnotationViewModel axisMarkerAnnotation = m_mapAnnotationsByStrike[strSeriesName];
                        axisMarkerAnnotation.Y1 = dValue;
                        axisMarkerAnnotation.IsHidden = false;
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("SciChartMouseMove() {0}", e), true);
            }
        }

        /// <summary>
        /// Hides every marker, including month and fixed-line markers.
        /// </summary>
        public void SciChartMouseLeave()
        {
            try
            {
                foreach (var ann in Annotations)
                {
                    ann.IsHidden = true;
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("SciChartMouseLeave() {0}", e), true);
            }
        }

        /// <summary>
        /// Prefixes each message with the product code and a class tag before handing it to the
        /// module logger.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            VolCurveManagerModule.WriteLog(string.Format("[{0}][VolatilityCurveGraphViewModel]{1}", m_strVarietyNameCode, strMsg), bIsException);
        }
    }
}
