/*
 * Loads and connects the quote API components and sends Greeks subscriptions. Each pushed Greeks
 * block is turned into rows for a caller's callback. The constructor reads the system name from
 * global permanent data and appends "_SIM" when the last non-blank line of SessionType.ini is SIM.
 * It calls Connection only when a global setting is given, and the actual connects happen after
 * the framework's system-ready message. QuoteAPIEx_OnQuoteData matches each Greeks push to an
 * entry in dictionary by GreeksType and decodes it in blocks of ten values. It then removes the
 * entry and its pending mark in queryCountDictionary, unsubscribes, and calls the stored callback
 * on the thread pool with an isLast flag. The API handles and system name are static, so all
 * instances and every GreeksDataProvider share them.
 */
using I4Framework;
using Microsoft.Win32;
using Predefine.Utilities;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace TCoreGreeksService
{
    // TCoreGreeksService
    internal partial class GreeksService : IGreeksService, IDisposable
    {
        #region Constants (6)

        private const string PERMENENTDATA_FILE_NAME = "I4Framework.PermanentData.xml";
        private const string PROPERTY_ENTRY = "property";
        /// <summary>
        /// Key under which the system name is read from the application's global permanent data.
        /// </summary>
        private const string GET_SYSTEMNAME = "TCSystemName";
        private const int CONNECT_TYPE = 0; //Run in TCore
        #endregion Constants

        #region Declarations
        private Puzzle.Predefine.Interfaces.Services.IGobalSetting gobalSetting;
        /// <summary>
        /// Static, so the most recently constructed instance decides the system name used by every
        /// connect and registry lookup.
        /// </summary>
        private static string _systemName_ = "AlgoMaster64UAT";
        /// <summary>
        /// Shared by all instances and passed to each GreeksDataProvider as they are at the moment
        /// GetGreeksDataProvider is called; they stay null until assigned.
        /// </summary>
        private static TCQuoteAdvAPILib.QuoteAdvAPI GS_quoteAdvAPI = null;
        private static TCQuoteWrapperAPILib.TCQuoteAPIEx GS_quoteAPIEx = null;
        private readonly ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// Keyed by GreeksType; each value holds the parameter object, the callback and the
        /// caller's state. An entry is removed when its Greeks arrive, so each GreeksType answers
        /// at most one callback. Guarded by readerWriterLockSlim.
        /// </summary>
        private readonly Dictionary<string, Tuple<PositionAnalyzerParameterData, Action<Guid, int, Dictionary<int, PositionAnalyzerData>, object, bool>, object>> dictionary = new Dictionary<string, Tuple<PositionAnalyzerParameterData, Action<Guid, int, Dictionary<int, PositionAnalyzerData>, object, bool>, object>>();
        private readonly ReaderWriterLockSlim queryCountReaderWriterLockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// For each query Guid, the GreeksTypes still awaited. When the set empties, the callback
        /// receives isLast true and the Guid is dropped.
        /// </summary>
        private readonly Dictionary<Guid, HashSet<string>> queryCountDictionary = new Dictionary<Guid, HashSet<string>>();
        const string Volatility = "Volatility";

        // dll容器
        [DllImportAttribute("kernel32.dll", EntryPoint = "SetDllDirectory", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAsAttribute(UnmanagedType.Bool)]
        private static extern bool SetDllDirectory([MarshalAsAttribute(UnmanagedType.LPWStr)][InAttribute()] string lpPathName);

        /// <summary>
        /// Takes the install directory and a DLL name and returns a COM dispatch object, which
        /// GetQuoteAdvAPI casts to the quote API type.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ApiLoader64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IDispatch LoadApi(string TCorePath, string DllName);
        [System.Runtime.InteropServices.DllImport("ApiLoader64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern void FreeApiLib();

        /// <summary>
        /// Minimal IDispatch declaration with the standard IID, so LoadApi's return value can be
        /// marshaled as a COM interface.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("00020400-0000-0000-C000-000000000046")]
        private interface IDispatch
        {
            int GetTypeInfoCount();

            [return: MarshalAs(UnmanagedType.Interface)]
            System.Runtime.InteropServices.ComTypes.ITypeInfo GetTypeInfo(
                [In, MarshalAs(UnmanagedType.U4)] int iTInfo,
                [In, MarshalAs(UnmanagedType.U4)] int lcid);

            void GetIDsOfNames(
                [In] ref Guid riid,
                [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 1)] string[] rgszNames,
                [In, MarshalAs(UnmanagedType.U4)] int cNames,
                [In, MarshalAs(UnmanagedType.U4)] int lcid,
                [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 1)] int[] rgDispId);
        }

        /// <summary>
        /// Static lock that keeps the two connect calls of one ready message from overlapping with
        /// those of another.
        /// </summary>
        private static object loadapi = new object();
        private Puzzle.Interfaces.Infrastructure.ICommonLogs _logManager;

        #endregion Declarations

        #region Events Handler
        public event Action<string, VolData> OnVolData;
        #endregion

        #region Constructor
        /// <summary>
        /// Static, so once any instance has run InitializeVolatility, later calls on every instance
        /// return at once.
        /// </summary>
        private static bool isVolatilityInitialized = false;

        public GreeksService(IGobalSetting gobalSetting)
        {
            Puzzle.Interfaces.Infrastructure.ICommonLogsFactory commonLogFactory = CommonServiceLocator.ServiceLocator.Current.GetInstance<Puzzle.Interfaces.Infrastructure.ICommonLogsFactory>();
            _logManager = commonLogFactory.GetInstance();

            string tcSystemName = Func.GetAppGlobalPermanentData(GET_SYSTEMNAME, "", false);
            string sessionType = "";
            string sessionFile = Prop.AppManagerPath + "SessionType.ini";
            // Every non-blank line overwrites sessionType, so the last non-blank trimmed line
            // wins; lines "REAL", "", "SIM" give SIM.
            if (File.Exists(sessionFile))
            {
                foreach (string str in File.ReadAllLines(sessionFile))
                {
                    if (str.Trim() == "")
                    {
                        continue;
                    }
                    else
                    {

                        sessionType = str.Trim();
                    }
                }
            }

            if (sessionType == "SIM")
            {
                // The EndsWith check keeps the suffix from doubling, so a name already ending in
                // "_SIM" stays as it is.
                if (!tcSystemName.EndsWith("_SIM")) tcSystemName = tcSystemName + "_SIM";
            }

            _systemName_ = tcSystemName;

            this.gobalSetting = gobalSetting;
            if (this.gobalSetting != null)
            {
                Connection();
            }
        }

        /// <summary>
        /// Only the I4_SystemReady group acts. The connects run 200 ms later on a continuation and
        /// assume both static handles are already assigned. Exceptions are logged there because
        /// nothing awaits that task.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "I4_SystemReady")
            {
                Task.Delay(200).ContinueWith(x =>
                {
                    try
                    {
                        lock (loadapi)
                        {
                            int result = GS_quoteAdvAPI.Connect(".", _systemName_);
                            _logManager.Info(string.Format("[{0}] TCoreGreeksService QuoteAdvAPI Connect result[{0}], TCSystemName[{1}]", result, _systemName_));
                            Thread.Sleep(100);
                            int result2 = TCoreAPI.Quote.Connect(GS_quoteAPIEx, 0); // 不跑在tcore 0:tcore 1:API;
                            _logManager.Info(string.Format("[{0}] TCoreGreeksService QuoteAPI Connect result[{0}]", result2));
                        }
                    }
                    catch (Exception ex)
                    {
                        _logManager.Error(this, ex);
                    }
                });
            }
        }

        /// <summary>
        /// Loading runs on a separate thread that is joined at once, so the caller blocks until it
        /// finishes. The install path comes from the registry key named after the system name. If
        /// that file and Components\ApiLoader64.dll beside it both exist, the DLL search directory
        /// is set to Components and TCQuoteAdvAPI.dll is loaded through the loader. Any skipped or
        /// failed load, with failures logged, falls back to a directly created QuoteAdvAPI.
        /// </summary>
        TCQuoteAdvAPILib.QuoteAdvAPI GetQuoteAdvAPI()
        {
            TCQuoteAdvAPILib.QuoteAdvAPI QuoteAdvAPI = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    string system = _systemName_;
                    object value = Registry.GetValue($"HKEY_LOCAL_MACHINE\\Software\\TOUCHANCE\\{system}", "TCore", "");
                    string filePath = "";
                    // A missing registry value leaves filePath empty, so File.Exists fails and the
                    // fallback below is used.
                    if (value != null) filePath = value.ToString();
                    if (File.Exists(filePath))
                    {
                        FileInfo fi = new FileInfo(filePath);
                        if (File.Exists(fi.DirectoryName + "\\Components\\ApiLoader64.dll"))
                        {
                            // Pointing the DLL search path at Components lets the loader's own
                            // dependencies resolve from that folder.
                            SetDllDirectory(fi.DirectoryName + "\\Components");
                            var dispatch = LoadApi(fi.DirectoryName, "TCQuoteAdvAPI.dll");
                            QuoteAdvAPI = (TCQuoteAdvAPILib.QuoteAdvAPI)dispatch;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logManager.Error(this, ex);
                }
                if (QuoteAdvAPI == null)
                {
                    QuoteAdvAPI = new TCQuoteAdvAPILib.QuoteAdvAPI();
                }
            });
            thread.Start();
            thread.Join();
            return QuoteAdvAPI;
        }

        private void QuoteAPIEx_OnQuoteData(int SymbolType, int DataType, object QuoteData)
        {
            // Other data types are ignored, as are Greeks pushes without a GreeksType.
            if (DataType == (int)TCQuoteWrapperAPILib.ENUM_StorageDataType.SDT_API_WARP_GREEKS_DATA)
            {
                var quote = (TCQuoteWrapperAPILib.OptionGreeks)QuoteData;

                if (string.IsNullOrEmpty(quote.GreeksType))
                {
                    return;
                }

                bool hand = false;
                PositionAnalyzerParameterData parameterData = null;

                // Both a GreeksType with no entry and an entry with a null parameter object drop
                // the push without a callback.
                readerWriterLockSlim.ReadThreadSafe(() =>
                {
                    hand = dictionary.ContainsKey(quote.GreeksType);
                    if (hand)
                    {
                        parameterData = dictionary[quote.GreeksType].Item1;
                    }
                });

                if (!hand || parameterData == null)
                {
                    return;
                }

                // Each block of ten values yields one row. Slot 0 is never read and only starts
                // the row and its gap. Slots 1 to 6 are delta, gamma, vega, theta, rho and current
                // PNL, slot 7 is skipped, slot 8 is the underlying price and slot 9 is forward
                // PNL. Rows are keyed by gapPercent, which with Interval 5 runs 0, 5, -5, 10, -10,
                // 15 and so on. Interval must be nonzero once a second block exists, or gapPercent
                // stays 0 and the second Add throws on a duplicate key.
                var result = new Dictionary<decimal, PositionAnalyzerData>();
                var ptr = 0;
                decimal gapPercent = 0;
                do
                {
                    PositionAnalyzerData positionAnalyzerData = null;
                    for (int i = 0; i < 10; i++)
                    {
                        if (i == 0)
                        {
                            positionAnalyzerData = new PositionAnalyzerData();
                            positionAnalyzerData.Symbol = quote.Symbol;
                            positionAnalyzerData.GapPercent = gapPercent;
                            readerWriterLockSlim.WriteThreadSafe(() =>
                            {
                                result.Add(gapPercent, positionAnalyzerData);
                            });
                            if (gapPercent == 0)
                            {
                                gapPercent = parameterData.Interval;
                            }
                            else if (gapPercent > 0)
                            {
                                gapPercent = gapPercent * -1;
                            }
                            else
                            {
                                gapPercent = (gapPercent * -1) + parameterData.Interval;
                            }
                            continue;
                        }

                        var tmp = quote.GetValueFromIndex(ptr + i);

                        //以Underlying price做為有無資料判斷
                        if (i == 8)
                        {
                            if (tmp == 0)
                            {
                                // When the first block has no underlying price, the method returns
                                // before removing the entry, unsubscribing or calling back, so the
                                // entry remains in dictionary.
                                if (ptr == 0)
                                {
                                    return; //第0筆就沒有值,直接Bypass
                                }
                                else
                                {
                                    break; //當有其他檔有傳遞,但某一檔Grggks沒有到該序號,則break此檔,後面的值依然在順利放入
                                }
                            }
                            else
                            {
                                // Scaled by 10^10, so a raw 1234500000000 becomes 123.45.
                                positionAnalyzerData.UnderlyingPrice = GetGoodNumber(tmp, 10000000000);
                            }
                        }
                        else if (i == 1)
                        {
                            // Delta alone is scaled by 10^12, so a raw 500000000000 becomes 0.5.
                            positionAnalyzerData.Delta = GetGoodNumber(tmp, 1000000000000);
                        }
                        else if (i == 2)
                        {
                            positionAnalyzerData.Gamma = GetGoodNumber(tmp, 10000000000);
                        }
                        else if (i == 3)
                        {
                            positionAnalyzerData.Vega = GetGoodNumber(tmp, 10000000000);
                        }
                        else if (i == 4)
                        {
                            positionAnalyzerData.Theta = GetGoodNumber(tmp, 10000000000);
                        }
                        else if (i == 5)
                        {
                            positionAnalyzerData.Rho = GetGoodNumber(tmp, 10000000000);
                        }
                        else if (i == 6)
                        {
                            positionAnalyzerData.CurrentPNL = GetGoodNumber(tmp, 10000000000);
                        }
                        else if (i == 7)
                        {
                            // 波動率現價  
                        }
                        else if (i == 9)
                        {
                            positionAnalyzerData.ForwardPNL = GetGoodNumber(tmp, 10000000000);
                        }
                    }
                    ptr += 10;
                    //因為陣列長度固定100, 每10分成一筆,一共10筆. 
                    //因為TCore可能因為現價的shock造成Underlying price為空, 所以用隱含判斷: 當UnderlyingPrice==0時,就不為第一筆以後的數。
                } while (quote.GetValueFromIndex(ptr + 8) != 0);

                Action<Guid, int, Dictionary<int, PositionAnalyzerData>, object, bool> callBack = null;
                object state = null;

                // The callback and state are taken and the entry removed in one write-locked step,
                // so a repeated push for this GreeksType finds no entry and returns early.
                readerWriterLockSlim.WriteThreadSafe(() =>
                {
                    if (dictionary.ContainsKey(quote.GreeksType))
                    {
                        callBack = dictionary[quote.GreeksType].Item2;
                        state = dictionary[quote.GreeksType].Item3;
                        dictionary.Remove(quote.GreeksType);
                    }
                });

                var isLast = true;

                // isLast stays true when the Guid is not tracked. With a Guid awaiting {A, B}, A's
                // arrival leaves {B} and gives isLast false; B's arrival empties the set, gives
                // true and removes the Guid.
                queryCountReaderWriterLockSlim.WriteThreadSafe(() =>
                {
                    if (this.queryCountDictionary.ContainsKey(parameterData.QueryGuid))
                    {
                        if (this.queryCountDictionary[parameterData.QueryGuid].Contains(parameterData.GreeksType))
                        {
                            this.queryCountDictionary[parameterData.QueryGuid].Remove(parameterData.GreeksType);
                        }

                        //查詢倉位有part1及part2
                        //有part1但沒有part2要將結果設為isLast = false
                        isLast = this.queryCountDictionary[parameterData.QueryGuid].Count == 0;
                    }

                    //區分當isLast等於true時才做Remove
                    if (isLast)
                    {
                        this.queryCountDictionary.Remove(parameterData.QueryGuid);
                    }
                });

                // Unsubscribing after each answer means one subscription yields one result.
                UnSubGreeks(quote.Symbol, parameterData.GreeksType);

                // The callback runs on the thread pool, outside every lock, and receives the rows
                // built in result, keyed by their order of creation.
                var data = new Dictionary<int, PositionAnalyzerData>();
                foreach (var row in result.Values)
                {
                    data.Add(data.Count, row);
                }
                // The callback receives the query Guid and the shock (ChgIV) along with the rows,
                // so a caller can match the rows to its query.
                Task.Run(() =>
                {
                    if (callBack != null)
                    {
                        callBack(parameterData.QueryGuid, parameterData.ChgIV, data, state, isLast);
                    }
                });
            }

            return;
        }

        /// <summary>
        /// long.MinValue and 0 both mean no value and give 0. Other values are divided as decimal,
        /// so -25000000000 with factor 10^10 gives exactly -2.5.
        /// </summary>
        decimal GetGoodNumber(long number, long factor)
        {
            if (number == long.MinValue || number == 0)
            {
                return 0;
            }
            return ((decimal)number) / ((decimal)factor);
        }

        private void QuoteAPIEx_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }

        // OnCommandMsg
        private void QuoteAdvAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // On SDK login success the Volatility custom Greeks setting is sent again. This is not
            // gated by isVolatilityInitialized, so it repeats on every successful login.
            if (MsgType == (int)TCQuoteAdvAPILib.CommandMsgType.CMD_MSG_SDK_EVENT
                && MsgCode == (int)TCQuoteAdvAPILib.SDK_Event.SDK_EVENT_LOGIN_SUCCESS)
            {
                Trace.WriteLine("[QuoteAdvAPI_OnCommandMsg] " + MsgString);

                SetCustomGreekSetting("{\"GreeksType\" : \"Volatility\", \"RequestFunc\" : \"Volatility\"}");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// 取得到期日
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        private string GetExpirationDate(string symbol)
        {
            return GS_quoteAPIEx.GetExpirationDate(symbol);
        }

        /// <summary>
        /// 訂閱用
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="greeksType"></param>
        private void SubGreeks(string symbol, string greeksType)
        {
            TCoreGreeksServiceModule.Logger.Debug("GreeksService SubGreeks() symbol = "+ symbol+ ", greeksType = "+ greeksType);
            TCoreAPI.Quote.SubGreeks(GS_quoteAPIEx, symbol, greeksType);
        }

        /// <summary>
        /// 退訂用
        /// </summary>
        /// <param name="symbol"></param>
        private void UnSubGreeks(string symbol, string greeksType)
        {
            TCoreGreeksServiceModule.Logger.Debug("GreeksService UnSubGreeks() symbol = " + symbol + ", greeksType = " + greeksType);
            TCoreAPI.Quote.UnSubGreeks(GS_quoteAPIEx, symbol, greeksType);            
        }

        /// <summary>
        /// 設置要查詢的Greeks格式
        /// </summary>
        /// <param name="jObj"></param>
        public void SetCustomGreekSetting(object jobj)
        {
            if (GS_quoteAdvAPI == null)
                return;

            try
            {
                string strParam;
                if ((strParam = jobj as string) != null)
                {
                    GS_quoteAdvAPI.SetCustomGreeksSetting(strParam);
                }
                else
                {
                    var str = Utility.SerializableToJson(jobj);
                    TCoreGreeksServiceModule.Logger.Debug("GreeksService SetCustomGreekSetting() strParam = " + str);
                    GS_quoteAdvAPI.SetCustomGreeksSetting(Utility.SerializableToJson(jobj));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// 設置Spread
        /// </summary>
        /// <param name="obj"></param>
        public void EditSpread(SpreadSetting obj)
        {
            if (GS_quoteAdvAPI == null)
                return;

            try
            {
                var _spread = new TCQuoteAdvAPILib.Spread();
                _spread.Symbol = "";
                if (!string.IsNullOrEmpty(obj.Symbol))
                    _spread.Symbol = obj.Symbol;
                _spread.SymbolName = "";
                if (!string.IsNullOrEmpty(obj.SymbolName))
                    _spread.SymbolName = obj.SymbolName;
                _spread.Formula = "";
                if (!string.IsNullOrEmpty(obj.Formula))
                    _spread.Formula = obj.Formula;
                _spread.SymbolA = "";
                if (!string.IsNullOrEmpty(obj.SymbolA))
                    _spread.SymbolA = obj.SymbolA;
                _spread.SymbolB = "";
                if (!string.IsNullOrEmpty(obj.SymbolB))
                    _spread.SymbolB = obj.SymbolB;
                _spread.SymbolC = "";
                if (!string.IsNullOrEmpty(obj.SymbolC))
                    _spread.SymbolC = obj.SymbolC;
                _spread.SymbolD = "";
                if (!string.IsNullOrEmpty(obj.SymbolD))
                    _spread.SymbolD = obj.SymbolD;
                _spread.SymbolE = "";

                if (!string.IsNullOrEmpty(obj.SymbolE))
                    _spread.SymbolE = obj.SymbolE;
                _spread.Storage = 1;

                GS_quoteAdvAPI.EditSpread(_spread.Symbol, _spread.SymbolName, _spread);
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }
        #endregion Methods
        /// <summary>
        /// Get GreeksDataProvider instance
        /// </summary>
        /// <param name="targetPrice"></param>
        /// <param name="currentDate"></param>
        /// <param name="count"></param>
        /// <param name="interval"></param>
        /// <returns></returns>
        public IGreeksDataProvider GetGreeksDataProvider(decimal targetPrice, DateTime currentDate, int count, decimal interval)
        {
            // The provider receives the static handles as they are now; if both are null, the
            // parameter objects it builds have no data source.
            return new GreeksDataProvider(targetPrice, currentDate, count, interval, GreeksService.GS_quoteAdvAPI, GreeksService.GS_quoteAPIEx);
        }


        /// <summary>
        /// 開啟波動率查詢(程式啟動後幫忙訂閱)
        /// </summary>
        public void InitializeVolatility()
        {
            // The flag is set before sending, so if QuoteAdvAPI is still null here the setting is
            // skipped and later calls do not retry. The login handler sends the same setting again
            // on each login.
            if (isVolatilityInitialized) return;

            isVolatilityInitialized = true;
           
            SetCustomGreekSetting("{\"GreeksType\" : \"Volatility\", \"RequestFunc\" : \"Volatility\"}");
        }
    }
}
