/*
 * Drives the option skew view. Initial takes a product class, works out its underlying symbol and
 * strike labels, and subscribes four quote feeds for that underlying. The quote service's event
 * handlers then fill the bound price, implied volatility and historical volatility properties.
 * Subscriptions are reference-counted in m_mapSubQuoteInfo, keyed by symbol plus a kind suffix,
 * and that map is the lock for all subscription state. Greeks for single options can be released
 * late: DelayUnsubGreeks queues a record, and a background loop started in the constructor
 * releases records older than a configured timeout. Close stops that loop, detaches the handlers
 * and releases every remaining count.
 */
using I4Framework;
using OptionSkew.DataStruct;
using OptionSkew.Enum;
using OptionSkew.Provider;
using Puzzle.Predefine;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Puzzle.Predefine.Domains;
using Prism.Mvvm;
using TCoreAPI;

namespace OptionSkew.ViewModels
{
    public class OptionSkewViewModel : BindableBase
    {
        /// <summary>
        /// Quotes for this symbol drive LastPrice. Initial first sets it to a HOT option contract,
        /// then replaces it with that contract's underlying.
        /// </summary>
        private string m_strUnderlyingSymbol;
        /// <summary>
        /// Comes from GetUnderlying_F for the HOT option contract; Volatility Greeks for this
        /// symbol set IV and VariousValueForLine.
        /// </summary>
        private string m_strUnderlyingSymbol_F;

        /// <summary>
        /// Set by Close; the monitor loop checks it after each one-second sleep and returns.
        /// </summary>
        private bool m_bIsExitThreadMonitorSubscribe;

        private readonly RelayCommand m_objDrawerCommand;

        /// <summary>
        /// Static, so every view model shares the module's quote service and adds its own handlers
        /// to the same events.
        /// </summary>
        private static readonly IQuoteService m_objQuoteAPI = OptionSkewModule.m_objQuoteService;

        /// <summary>
        /// Pending delayed releases, each stamped with the time it was queued; guarded by locking
        /// m_mapSubQuoteInfo.
        /// </summary>
        public List<SubscribeInfo> m_arrSubscribeInfo = new List<SubscribeInfo>();
        /// <summary>
        /// Holds the generated user-define symbol and its parameter string under "Symbol" and
        /// "ExtParam". Initial writes them, and SubSymbol and the user-define handler read them.
        /// </summary>
        private System.Windows.DataObject m_objSubUserDefine = new System.Windows.DataObject();

        /// <summary>
        /// Signalled on every quote for the underlying; nothing in this class resets it.
        /// </summary>
        public ManualResetEvent m_eveUnderlyingQuote = new ManualResetEvent(false);
        private Dictionary<string, Dictionary<int, Dictionary<decimal, decimal>>> m_mapDrawLayerInfo = new Dictionary<string, Dictionary<int, Dictionary<decimal, decimal>>>();
        /// <summary>
        /// Subscription ledger mapping each key to a record with a reference Count and a Type. Keys
        /// are "&lt;underlying&gt;.0" to ".3" for the four underlying feeds, or a raw option symbol
        /// from SubGreeks.
        /// </summary>
        private Dictionary<string, SubscribeInfo> m_mapSubQuoteInfo = new Dictionary<string, SubscribeInfo>();
        /// <summary>
        /// Maps each strike to the SetPRIADJ text of its instrument; the axis label provider holds
        /// this same dictionary.
        /// </summary>
        private Dictionary<decimal, string> m_mapStrikeSuffix = new Dictionary<decimal, string>();

        #region Binding
        /// <summary>
        /// 商品代码
        /// </summary>
        private string _VarietyNameCode = "";
        public string VarietyNameCode
        {
            get { return _VarietyNameCode; }
            set { SetProperty(ref _VarietyNameCode, value); }
        }

        /// <summary>
        /// 商品名称
        /// </summary>
        private string _VarietyName = "";
        public string VarietyName
        {
            get { return _VarietyName; }
            set { SetProperty(ref _VarietyName, value); }
        }

        /// <summary>
        /// 交易所
        /// </summary>
        private string _Exchange = "";
        public string Exchange
        {
            get { return _Exchange; }
            set { SetProperty(ref _Exchange, value); }
        }

        /// <summary>
        /// 最新价
        /// </summary>
        private string _LastPrice = "-";
        public string LastPrice
        {
            get { return _LastPrice; }
            set { SetProperty(ref _LastPrice, value); }
        }

        /// <summary>
        /// IV
        /// </summary>
        private string _IV = "-";
        public string IV
        {
            get { return _IV; }
            set { SetProperty(ref _IV, value); }
        }

        /// <summary>
        /// HV5
        /// </summary>
        private string _HV5 = "-";
        public string HV5
        {
            get { return _HV5; }
            set { SetProperty(ref _HV5, value); }
        }

        /// <summary>
        /// HV20
        /// </summary>
        private string _HV20 = "-";
        public string HV20
        {
            get { return _HV20; }
            set { SetProperty(ref _HV20, value); }
        }

        /// <summary>
        /// HV45
        /// </summary>
        private string _HV45 = "-";
        public string HV45
        {
            get { return _HV45; }
            set { SetProperty(ref _HV45, value); }
        }

        /// <summary>
        /// HV60
        /// </summary>
        private string _HV60 = "-";
        public string HV60
        {
            get { return _HV60; }
            set { SetProperty(ref _HV60, value); }
        }

        /// <summary>
        /// HV90
        /// </summary>
        private string _HV90 = "-";
        public string HV90
        {
            get { return _HV90; }
            set { SetProperty(ref _HV90, value); }
        }

        /// <summary>
        /// 垂直軸標籤格式
        /// </summary>
        private string _VerticalTextFormatting = "0.#####";
        public string VerticalTextFormatting
        {
            get { return _VerticalTextFormatting; }
            set { SetProperty(ref _VerticalTextFormatting, value); }
        }

        private string _YAxisTextFormatting = "0.##";
        public string YAxisTextFormatting
        {
            get { return _YAxisTextFormatting; }
            set { SetProperty(ref _YAxisTextFormatting, value); }
        }

        /// <summary>
        /// 看漲、看跌、雙邊合約名稱
        /// </summary>
        private string _OptionTypeIndexItemCall = "";
        public string OptionTypeIndexItemCall
        {
            get { return _OptionTypeIndexItemCall; }
            set { SetProperty(ref _OptionTypeIndexItemCall, value); }
        }

        private string _OptionTypeIndexItemPut = "";
        public string OptionTypeIndexItemPut
        {
            get { return _OptionTypeIndexItemPut; }
            set { SetProperty(ref _OptionTypeIndexItemPut, value); }
        }

        private string _OptionTypeIndexItemBoth = "";
        public string OptionTypeIndexItemBoth
        {
            get { return _OptionTypeIndexItemBoth; }
            set { SetProperty(ref _OptionTypeIndexItemBoth, value); }
        }

        /// <summary>
        /// 下拉列表圖示
        /// </summary>
        private string _DrawerImage = "/OptionSkew;component/image/up-arrow.png";
        public string DrawerImage
        {
            get { return _DrawerImage; }
            set { SetProperty(ref _DrawerImage, value); }
        }

        /// <summary>
        /// 最新價水平線對應值
        /// </summary>
        private decimal _LastPriceForLine = 0;
        public decimal LastPriceForLine
        {
            get { return _LastPriceForLine; }
            set { SetProperty(ref _LastPriceForLine, value); }
        }

        /// <summary>
        /// 波動值水平線對應值
        /// </summary>
        private decimal _VariousValueForLine = 0;
        public decimal VariousValueForLine
        {
            get { return _VariousValueForLine; }
            set { SetProperty(ref _VariousValueForLine, value); }
        }

        /// <summary>
        /// 看漲、看跌、雙邊
        /// </summary>
        private OptionType _OptionType = OptionType.ALL;
        public OptionType OptionType
        {
            get { return _OptionType; }
            set { SetProperty(ref _OptionType, value); }
        }

        /// <summary>
        /// 顯示數據
        /// </summary>
        private DisplayDataType _DisplayDataType = DisplayDataType.IV;
        public DisplayDataType DisplayDataType
        {
            get { return _DisplayDataType; }
            set { SetProperty(ref _DisplayDataType, value); }
        }

        /// <summary>
        /// 偏差類型
        /// </summary>
        private SkewType _SkewType = SkewType.OTM_ATM;
        public SkewType SkewType
        {
            get { return _SkewType; }
            set { SetProperty(ref _SkewType, value); }
        }

        /// <summary>
        /// 偏差數
        /// </summary>
        private int _SkewCount = 4;
        public int SkewCount
        {
            get { return _SkewCount; }
            set { SetProperty(ref _SkewCount, value); }
        }

        /// <summary>
        /// 是否顯示
        /// </summary>
        private bool _IsDisplayStockSplit = false;
        public bool IsDisplayStockSplit
        {
            get { return _IsDisplayStockSplit; }
            set { SetProperty(ref _IsDisplayStockSplit, value); }
        }

        /// <summary>
        /// 隠藏菜单
        /// </summary>
        private bool _IsDrawerVisible = true;
        public bool IsDrawerVisible
        {
            get { return _IsDrawerVisible; }
            // UpdateDrawerImage runs after SetProperty, so it reads the new value.
            set { SetProperty(ref _IsDrawerVisible, value); UpdateDrawerImage(); }
        }


        /// <summary>
        /// 是否顯示
        /// </summary>
        private bool _IsVisibleStockSplitControl = false;
        public bool IsVisibleStockSplitControl
        {
            get { return _IsVisibleStockSplitControl; }
            set { SetProperty(ref _IsVisibleStockSplitControl, value); }
        }

        /// <summary>
        /// 可視范围
        /// </summary>
        private IRange _VisibleRangeLimit;
        public IRange VisibleRangeLimit
        {
            get { return _VisibleRangeLimit; }
            set { SetProperty(ref _VisibleRangeLimit, value); }
        }

        /// <summary>
        /// 履約市場
        /// </summary>
        public List<string> MonthList { get; set; }

        /// <summary>
        /// 横軸标签
        /// </summary>
        private StrikeAxisLabelProvider _StrikeAxisLabelProvider;      
        /// <summary>
        /// Initial replaces the provider as a whole, and the change notification lets the bound
        /// axis pick up the new one.
        /// </summary>
        public StrikeAxisLabelProvider StrikeAxisLabelProvider
        {
            get { return _StrikeAxisLabelProvider; }
            set { SetProperty(ref _StrikeAxisLabelProvider, value); }
        }
        #endregion

        #region ICommand
        /// <summary>
        /// 下拉與正常按鈕Command實例
        /// </summary>
        public ICommand DrawerCommand
        {
            get { return m_objDrawerCommand; }
        }
        #endregion

        public OptionSkewViewModel()
        {
            // The monitor loop runs on its own long-running task for the life of the instance,
            // until Close sets the exit flag.
            Task.Factory.StartNew(ThreadMonitorSubscribe, TaskCreationOptions.LongRunning);

            // The events belong to the shared static service, so these handlers keep this instance
            // referenced until Close detaches them.
            m_objQuoteAPI.OnQuoteData += QuoteService_OnQuoteData;
            m_objQuoteAPI.OnUserDefineData += QuoteService_OnUserDefineData;
            m_objQuoteAPI.OnGreeksData += QuoteService_OnGreeksData;
            m_objDrawerCommand = new RelayCommand(OnDrawClick);
        }

        private void UpdateDrawerImage()
        {
            // Shows the up arrow while the drawer is shown and the down arrow while it is hidden.
            if (IsDrawerVisible)
            {
                DrawerImage = "/OptionSkew;component/image/up-arrow.png";
            }
            else
            {
                DrawerImage = "/OptionSkew;component/image/down-arrow.png";
            }
        }

        /// <summary>
        /// 正常與下拉切換
        /// </summary>
        private void OnDrawClick()
        {
            // Goes through the property setter so the arrow image changes as well.
            IsDrawerVisible = !IsDrawerVisible;
        }

        /// <summary>
        /// 監控訂閱
        /// </summary>
        private void ThreadMonitorSubscribe()
        {
            // Loops until the exit flag is seen; an exception in one pass is logged and the loop
            // goes on.
            while (true)
            {
                try
                {
                    System.Threading.Thread.Sleep(1000);
                    if (m_bIsExitThreadMonitorSubscribe)
                        return;

                    lock (m_mapSubQuoteInfo)
                    {
                        for (int i = 0; i < m_arrSubscribeInfo.Count; i++)
                        {
                            TimeSpan elapsedTime = DateTime.Now - m_arrSubscribeInfo[i].Time;
                            // The timeout in milliseconds is re-read on every check, with a
                            // default of 600000 (ten minutes). A non-numeric setting makes
                            // int.Parse throw, and the catch logs it.
                            TimeSpan timeSpan = new TimeSpan(0, 0, 0, 0, int.Parse(Func.GetAppGlobalPermanentData("TimeToUnSub", "600000")));
                            // Example: a record queued at 10:00:00 with the default timeout is
                            // released on the first pass after 10:10:00.
                            if (elapsedTime > timeSpan)
                            {
                                // UnsubSymbol takes the same lock again; Monitor locks are
                                // re-entrant, so this does not block. Each expiry drops one
                                // reference, so a symbol queued twice needs two expiries.
                                UnsubSymbol(m_arrSubscribeInfo[i].Symbol);
                                // The i-- makes up for the removal, so the record that shifts into
                                // index i is not skipped.
                                m_arrSubscribeInfo.RemoveAt(i--);
                                continue;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("ThreadMonitorSubscribe() {0}", ex), true);
                }
            }
        }

        public void SubGreeks(string strTCoreSymbol)
        {
            try
            {
                lock (m_mapSubQuoteInfo)
                {
                    if (m_mapSubQuoteInfo.ContainsKey(strTCoreSymbol))
                    {
                        // For an already counted symbol, any cached Greeks are sent to the
                        // UpdateGreeks message at once, with the expiration date filled in.
                        m_mapSubQuoteInfo[strTCoreSymbol].Count++;

                        if (Global.g_mapGreeksInfo.ContainsKey(strTCoreSymbol))
                        {
                            // Each expiration date is fetched from the service once per symbol and
                            // cached; this lock covers the check and the add.
                            lock (Global.g_mapExpirationDate)
                            {
                                GreeksInfo objInfo = Global.g_mapGreeksInfo[strTCoreSymbol];
                                if (!Global.g_mapExpirationDate.ContainsKey(objInfo.Symbol))
                                {
                                    Global.g_mapExpirationDate.Add(objInfo.Symbol, m_objQuoteAPI.GetExpirationDate(objInfo.Symbol));
                                }
                                objInfo.ExpirationDate = Global.g_mapExpirationDate[objInfo.Symbol];
                            }

                            Func.SendMessage(this, Define.MessageType.ModelMessage, Global.g_mapGreeksInfo[strTCoreSymbol], "OptionSkew.UpdateGreeks");
                        }
                    }
                    else
                    {
                        // Type 2 makes UnsubSymbol release the symbol through UnSubGreeks with an
                        // empty type.
                        m_mapSubQuoteInfo.Add(strTCoreSymbol, new SubscribeInfo() { Symbol = strTCoreSymbol, Count = 1, Type = 2 });
                    }

                    WriteLog(string.Format("SubGreeks({0}), count:{1}", strTCoreSymbol, m_mapSubQuoteInfo[strTCoreSymbol].Count), false);

                    // The service subscribe call is made on every call, for the first reference
                    // and for later ones.
                    m_objQuoteAPI.SubGreeks(strTCoreSymbol, "");
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("SubGreeks() {0}", ex), true);
            }
        }

        /// <summary>
        /// 延遲退訂(Greeks資訊)
        /// </summary>
        /// <param name="strTCoreSymbol">報價源</param>
        public void DelayUnsubGreeks(string strTCoreSymbol)
        {
            try
            {
                // Only queues the symbol and leaves the reference count alone until the monitor
                // loop calls UnsubSymbol after the timeout. The record's Time defaults to now,
                // which starts that wait. A later SubGreeks call does not cancel a release that is
                // already queued.
                SubscribeInfo objInfo = new SubscribeInfo();
                objInfo.Symbol = strTCoreSymbol;
                lock (m_mapSubQuoteInfo)
                {
                    m_arrSubscribeInfo.Add(objInfo);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("DelayUnsubGreeks() {0}", ex), true);
            }
        }

        /// <summary>
        /// 取消訂閱
        /// </summary>
        /// <param name="strKey">訂閱鍵值</param>
        public void UnsubSymbol(string strKey)
        {
            try
            {
                lock (m_mapSubQuoteInfo)
                {
                    // Unknown keys are ignored. On the first Initial the old symbol is null, so
                    // the keys ".0" to ".3" are released here and have no effect.
                    if (m_mapSubQuoteInfo.ContainsKey(strKey))
                    {
                        SubscribeInfo objInfo = m_mapSubQuoteInfo[strKey];
                        // The count cannot go below zero, so extra release calls are harmless.
                        objInfo.Count--;
                        if (objInfo.Count <= 0)
                            objInfo.Count = 0;

                        // The service is unsubscribed only when the last reference goes. Type
                        // picks the call: 0 quote, 1 user-define with its Extend, 2 Greeks, 3
                        // Volatility Greeks. The entry is then removed, so the next subscribe
                        // starts a new record.
                        if (objInfo.Count == 0)
                        {
                            switch(objInfo.Type)
                            {
                                case 0:
                                    m_objQuoteAPI.UnSubSymbol(objInfo.Symbol);
                                    break;
                                case 1:
                                    m_objQuoteAPI.UnSubUserDefine(objInfo.Symbol, objInfo.Extend);
                                    break;
                                case 2:
                                    m_objQuoteAPI.UnSubGreeks(objInfo.Symbol, "");
                                    break;
                                case 3:
                                    m_objQuoteAPI.UnSubGreeks(objInfo.Symbol, "Volatility");
                                    break;
                            }
                            m_mapSubQuoteInfo.Remove(strKey);
                        }
                        WriteLog(string.Format("UnsubSymbol({0}), count:{1}", strKey, objInfo.Count), false);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("UnsubSymbol() {0}", ex), true);
            }
        }

        /// <summary>
        /// 關閉實例
        /// </summary>
        public void Close()
        {
            try
            {
                // The flag is set first so the monitor loop exits on its next pass.
                m_bIsExitThreadMonitorSubscribe = true;
                m_objQuoteAPI.OnQuoteData -= QuoteService_OnQuoteData;
                m_objQuoteAPI.OnUserDefineData -= QuoteService_OnUserDefineData;
                m_objQuoteAPI.OnGreeksData -= QuoteService_OnGreeksData;
                lock (m_mapSubQuoteInfo)
                {
                    // Copies the entries because UnsubSymbol removes keys from the map during this
                    // loop.
                    List<KeyValuePair<string, SubscribeInfo>> arrKey = m_mapSubQuoteInfo.ToList();
                    for (int i = 0; i < arrKey.Count; i++)
                    {
                        // Releases every outstanding reference. The loop ends because the record
                        // it holds keeps being decremented to zero, even after its key is removed.
                        while (arrKey[i].Value.Count > 0)
                            UnsubSymbol(arrKey[i].Key);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("Close() {0}", ex), true);
            }
        }

        /// <summary>
        /// Hides the stock-split control, then shows it if Global.IsStockSplit reports any symbol
        /// in the set. This runs on a thread-pool task, so Initial does not wait, and the property
        /// is set from that thread.
        /// </summary>
        private void CheckStockSplit(HashSet<SymbolInfoBase> arrSymbols)
        {
            Task.Run(() =>
            {
                IsVisibleStockSplitControl = false;
                foreach (SymbolInfoBase objInfo in arrSymbols)
                {
                    if (Global.IsStockSplit(objInfo.Symbol))
                    {
                        IsVisibleStockSplitControl = true;
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="objInfo">類型資訊</param>
        public void Initial(ClassTypeInfo objInfo)
        {
            try
            {
                WriteLog("Initial()", false);

                MonthList = objInfo.MonthList;
                VarietyNameCode = objInfo.Code;
                VarietyName = objInfo.Name;
                Exchange = objInfo.ExchangeInfo.Code;
                UpdateOptionTypeIndexItemName();
                CheckStockSplit(objInfo.SymbolInfoHashSet);
                // The dictionary is cleared in place, so any earlier label provider that shares it
                // sees the new contents too.
                m_mapStrikeSuffix.Clear();
                // The previous underlying is kept so its four subscriptions can be released at the
                // end. Setting the field to null lets the loop choose the first HOT contract
                // again.
                string strOldUnderlyingSymbol = m_strUnderlyingSymbol;
                m_strUnderlyingSymbol = null;

                foreach (SymbolInfoBase objTemp in objInfo.SymbolInfoHashSet)
                {
                    decimal decStrike = (decimal)Global.GetStrikePriceFromSymbol(objTemp.Symbol);
                    //因使用Hot求lastprice，故將原合約替換為Hot合約的最大月份Symbol
                    if (objTemp.Symbol.Contains(string.Format(".{0}.", objInfo.HOT)) && string.IsNullOrEmpty(m_strUnderlyingSymbol))
                    {
                        m_strUnderlyingSymbol = objTemp.Symbol;
                    }
                    // The first non-empty suffix for a strike wins. Example: strike 2.5 seen first
                    // with "" and then with "X" ends as "X", and a later "Y" does not replace it.
                    if (!m_mapStrikeSuffix.ContainsKey(decStrike) || m_mapStrikeSuffix[decStrike] == "")
                    {
                        m_mapStrikeSuffix[decStrike] = TCoreAPI.Util.GetInstrumentInfo(objTemp.Symbol).SetPRIADJ;
                    }
                }

                // Both this line and the next use the HOT option contract found by the loop.
                m_strUnderlyingSymbol_F = TCoreAPI.Util.GetUnderlying_F(m_strUnderlyingSymbol);
                TCoreAPI.Util.InstrumentInfo objInstrumentInfo = TCoreAPI.Util.GetInstrumentInfo(m_strUnderlyingSymbol);
                // Instrument info is read twice: first for the option, to get its underlying, then
                // for that underlying, to get its tick size.
                m_strUnderlyingSymbol = objInstrumentInfo.Underlying;
                objInstrumentInfo = TCoreAPI.Util.GetInstrumentInfo(m_strUnderlyingSymbol);
                ProcessDisplayTickSize(objInstrumentInfo.TickSize);
                // Built after ProcessDisplayTickSize so the axis uses the format derived from the
                // tick size.
                StrikeAxisLabelProvider = new StrikeAxisLabelProvider(m_mapStrikeSuffix, VerticalTextFormatting);
                if (m_strUnderlyingSymbol.Contains("TC.F."))
                {
                    // For symbols containing "TC.F.", the class's HOT code text in the underlying
                    // symbol is replaced by "HOT".
                    m_strUnderlyingSymbol = m_strUnderlyingSymbol.Replace(objInfo.HOT, "HOT");
                }

                // The millisecond timestamp gives each Initial call a different symbol; the
                // user-define handler accepts only data for the latest one.
                string strTCoreUserDefineSymbol = string.Format("UD.AEQ.{0}.{1}", m_strUnderlyingSymbol, DateTime.Now.ToString("yyyyMMddhhmmssfff"));
                // The user-define handler copies RTHV1String to RTHV5String into HV5 to HV90, in
                // that order.
                string strTCoreUserDefineExt = string.Format("TargetSymbol={0};RTHV=1,5,20,45,60,90", m_strUnderlyingSymbol);

                m_objSubUserDefine.SetData("Symbol", strTCoreUserDefineSymbol);
                m_objSubUserDefine.SetData("ExtParam", strTCoreUserDefineExt);
                WriteLog(string.Format("Initial() : UnderlyingSymbol:{0}, UserDefineSymbol:{1}, ExtParam:{2}", m_strUnderlyingSymbol, strTCoreUserDefineSymbol, strTCoreUserDefineExt), false);
                // Releases one reference on each of the previous underlying's four keys before
                // SubSymbol adds one for the current one, so re-initialising does not stack counts. Each entry
                // releases the symbol it stored, which for ".1" is the previous user-define
                // symbol.
                UnsubSymbol(string.Format("{0}.0", strOldUnderlyingSymbol));
                UnsubSymbol(string.Format("{0}.1", strOldUnderlyingSymbol));
                UnsubSymbol(string.Format("{0}.2", strOldUnderlyingSymbol));
                UnsubSymbol(string.Format("{0}.3", strOldUnderlyingSymbol));
                // Must come after the user-define data is stored, because SubSymbol reads it back
                // from m_objSubUserDefine.
                SubSymbol();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("Initial() {0}", ex), true);
            }
        }

        /// <summary>
        /// 根據TickSize決定最小刻度精度
        /// </summary>
        private void ProcessDisplayTickSize(string strTickSize)
        {
            WriteLog(string.Format("ProcessDisplayTickSize({0})", strTickSize), false);

            // An empty tick size keeps the current format.
            if (strTickSize == "")
                return;

            string strFormat = "0.";
            // Counts the characters after the first two as optional decimal places. Example:
            // "0.05" gives 2 and the format "0.##". A tick of "1" gives -1, so the loop does not
            // run and the format stays "0.".
            int decCount = strTickSize.Length - 2;
            for (int i = 0; i < decCount; i++)
            {
                strFormat = strFormat + "#";
            }
            VerticalTextFormatting = strFormat;
        }

        /// <summary>
        /// 訂閱報價
        /// </summary>
        private void SubSymbol()
        {

            // Does nothing when Initial resolved no underlying.
            if (!string.IsNullOrEmpty(m_strUnderlyingSymbol))
            {
                lock (m_mapSubQuoteInfo)
                {
                    SubscribeInfo objInfo;
                    string strKey = string.Format("{0}.0", m_strUnderlyingSymbol);
                    // Each key is created on first use and then gains one reference, and the
                    // service subscribe is called every time.
                    if (!m_mapSubQuoteInfo.ContainsKey(strKey))
                    {
                        m_mapSubQuoteInfo.Add(strKey, new SubscribeInfo());
                    }

                    objInfo = m_mapSubQuoteInfo[strKey];
                    objInfo.Type = 0;
                    objInfo.Count++;
                    objInfo.Symbol = m_strUnderlyingSymbol;
                    m_objQuoteAPI.SubSymbol(objInfo.Symbol);
                    strKey = string.Format("{0}.1", m_strUnderlyingSymbol);
                    if (!m_mapSubQuoteInfo.ContainsKey(strKey))
                    {
                        m_mapSubQuoteInfo.Add(strKey, new SubscribeInfo());
                    }
                    objInfo = m_mapSubQuoteInfo[strKey];
                    objInfo.Type = 1;
                    objInfo.Count++;
                    // Storing the user-define symbol and parameters on the record lets UnsubSymbol
                    // later release exactly this subscription.
                    objInfo.Symbol = m_objSubUserDefine.GetData("Symbol").ToString();
                    objInfo.Extend = m_objSubUserDefine.GetData("ExtParam").ToString();
                    m_objQuoteAPI.SubUserDefine(objInfo.Symbol, objInfo.Extend);
                    strKey = string.Format("{0}.2", m_strUnderlyingSymbol);
                    if (!m_mapSubQuoteInfo.ContainsKey(strKey))
                    {
                        m_mapSubQuoteInfo.Add(strKey, new SubscribeInfo());
                    }
                    objInfo = m_mapSubQuoteInfo[strKey];
                    objInfo.Type = 2;
                    objInfo.Count++;
                    objInfo.Symbol = m_strUnderlyingSymbol;
                    m_objQuoteAPI.SubGreeks(m_strUnderlyingSymbol, "");
                    // The ".3" key is named after the underlying, but its record and subscription
                    // use m_strUnderlyingSymbol_F, so releasing it unsubscribes Volatility Greeks
                    // for that symbol.
                    strKey = string.Format("{0}.3", m_strUnderlyingSymbol);
                    if (!m_mapSubQuoteInfo.ContainsKey(strKey))
                    {
                        m_mapSubQuoteInfo.Add(strKey, new SubscribeInfo());
                    }
                    objInfo = m_mapSubQuoteInfo[strKey];
                    objInfo.Type = 3;
                    objInfo.Count++;
                    objInfo.Symbol = m_strUnderlyingSymbol_F;
                    m_objQuoteAPI.SubGreeks(m_strUnderlyingSymbol_F, "Volatility");
                }

                WriteLog(string.Format("SubSymbol() SubSymbol:{0}, UnderlyingSymbol_F:{1}", m_strUnderlyingSymbol, m_strUnderlyingSymbol_F), false);
            }
        }

        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // Prefixes each message with the product code so logs from several instances can be
            // told apart.
            OptionSkewModule.WriteLog(string.Format("[{0}]{1}", VarietyNameCode, strMsg), bIsException);
        }

        #region QuoteService
        private void QuoteService_OnQuoteData(string symbol, QuoteData quoteData)
        {
            try
            {
                // The shared service raises this event for every subscribed symbol; only quotes
                // for the current underlying are used.
                if (m_strUnderlyingSymbol == quoteData.Symbol)
                {
                    // long.MinValue means there is no trading price. LastPrice then shows "-", and
                    // LastPriceForLine keeps its last value.
                    if (quoteData.TradingPrice == long.MinValue)
                        LastPrice = "-";
                    else
                    {
                        // If the price text does not parse as a decimal, the exception skips both
                        // the text update and the signal.
                        LastPriceForLine = decimal.Parse(quoteData.TradingPriceString);
                        LastPrice = quoteData.TradingPriceString;
                    }
                    m_eveUnderlyingQuote.Set();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("QuoteService_OnQuoteData() {0}", ex), true);
            }
        }

        private void QuoteService_OnUserDefineData(string symbol, UserDefineData quoteData)
        {
            try
            {
                // Only data for the latest generated symbol is used. The null-conditional covers
                // the case where no symbol has been stored yet.
                if (m_objSubUserDefine.GetData("Symbol")?.ToString() == quoteData.Symbol)
                {
                    HV5 = quoteData.RTHV1String;
                    HV20 = quoteData.RTHV2String;
                    HV45 = quoteData.RTHV3String;
                    HV60 = quoteData.RTHV4String;
                    HV90 = quoteData.RTHV5String;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("QuoteService_OnUserDefineData() {0}", ex), true);
            }
        }
        private void QuoteService_OnGreeksData(string symbol, GreeksData quoteData)
        {
            try
            {
                // Runs under the subscription lock, so the ledger check cannot interleave with
                // subscribe or unsubscribe calls.
                lock (m_mapSubQuoteInfo)
                {
                    // Only symbols with a ledger key of their own, which are the raw option
                    // symbols from SubGreeks, are cached, and only when they contain ".O.".
                    if (m_mapSubQuoteInfo.ContainsKey(quoteData.Symbol))
                    {
                        if (quoteData.Symbol.Contains(".O."))
                        {
                            if (!Global.g_mapGreeksInfo.ContainsKey(quoteData.Symbol))
                            {
                                Global.g_mapGreeksInfo.Add(quoteData.Symbol, new GreeksInfo());
                            }

                            GreeksInfo objInfo = Global.g_mapGreeksInfo[quoteData.Symbol];
                            objInfo.Delta = quoteData.DeltaString;
                            objInfo.Theta = quoteData.ThetaString;
                            objInfo.CPIV = quoteData.CPIVString;
                            objInfo.Symbol = quoteData.Symbol;
                        }
                    }
                    else if (m_strUnderlyingSymbol_F == quoteData.Symbol && quoteData.GreeksType == "Volatility") //標的物的波動度
                    {
                        // Example: a Volatility of 2534000000 divided by 100000000 gives 25.34,
                        // shown as "25.34". Because the format is "#.##", 0.5 shows as ".5" and
                        // zero as an empty string.
                        if (quoteData.Volatility != long.MinValue)
                        {
                            VariousValueForLine = (decimal)quoteData.Volatility / (decimal)100000000.0;
                            IV = VariousValueForLine.ToString("#.##");
                        }
                        else
                            IV = quoteData.VolatilityString;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("QuoteService_OnGreeksData() {0}", ex), true);
            }
        }

        /// <summary>
        /// 修改看漲、看跌、雙邊合約名稱
        /// </summary>
        private void UpdateOptionTypeIndexItemName()
        {
            try
            {
                // Initial sets VarietyName just before this call, so the check uses the new name;
                // "ETF" anywhere in it selects the ETF labels.
                if (_VarietyName.Contains("ETF"))
                {
                    OptionTypeIndexItemCall = Func.GetResource("OptionSkew.ETFCalls").ToString();
                    OptionTypeIndexItemPut = Func.GetResource("OptionSkew.ETFPuts").ToString();
                    OptionTypeIndexItemBoth = Func.GetResource("OptionSkew.ETFBoth").ToString();
                }
                else
                {
                    OptionTypeIndexItemCall = Func.GetResource("OptionSkew.OptCalls").ToString();
                    OptionTypeIndexItemPut = Func.GetResource("OptionSkew.OptPuts").ToString();
                    OptionTypeIndexItemBoth = Func.GetResource("OptionSkew.OptBoth").ToString();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("ChangeOptionTypeIndexItemName() {0}", ex), true);
            }
        }
        #endregion
    }
}
