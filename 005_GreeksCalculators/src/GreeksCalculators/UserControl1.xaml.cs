/*
 * Drives a WPF option Greeks calculator. It takes an option symbol and gathers the option price,
 * the underlying price, days to expiry, volatility and rate from quote subscriptions. It sends
 * these as JSON to the advanced quote API and shows the Greeks that come back on the GREEKS.RETURN
 * topic. SetGreeksData is the entry point: it unsubscribes the previous symbols, replaces the
 * shared requestData object (also the DataContext) and subscribes the new ones. Quote callbacks
 * fill requestData and call SetCustomGreeksSetting(-1), which sends one default request per
 * SetGreeksData once every needed field is present, while the Calculate button sends a request
 * with the user's IV and rate. Both API objects are set up through the dispatcher, so callers
 * check for null and the connect handlers repeat the subscriptions.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using Xceed.Wpf.Toolkit;

namespace GreeksCalculators
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Win32 call that sets the DLL search directory for the whole process. InitGetAPI points
        /// it at the API\K folder under the app base directory before the quote client is created.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Advanced quote client. It receives the JSON built by SetCustomGreeksSetting and reports
        /// GreekEngineStatus, and its connect message retries the default request. InitGetAPI
        /// creates it at once; only its event is hooked later on the dispatcher.
        /// </summary>
        public TCQuoteAdvAPILib.QuoteAdvAPI QuoteAdvAPI;
        /// <summary>
        /// Quote client for quotes, greeks subscriptions, symbol lookup and the GREEKS.RETURN
        /// topic. It stays null until the dispatcher runs the delegate queued in InitGetAPI, which
        /// is why the subscription and lookup methods return early on null.
        /// </summary>
        public TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// This control's hash code. It is sent as RequestID in every request and compared with
        /// strParam in QuoteAPI_OnSetTopic, so only replies to this instance's requests are read.
        /// </summary>
        long lhashcode = 0;
        /// <summary>
        /// Holds the current symbol's state as display strings. SetGreeksData replaces it with a
        /// new instance and makes that the DataContext, so code should always read this field
        /// rather than keep an older reference.
        /// </summary>
        RequestData requestData = new RequestData();
        /// <summary>
        /// Decimal places for each Greek taken from a GREEKS.RETURN reply; for example, 4 formats
        /// 0.52341 as 0.5234.
        /// </summary>
        public int frac_Delta = 4;
        public int frac_Gamma = 4;
        public int frac_Theta = 4;
        public int frac_Vega = 4;
        public int frac_Rho = 4;
        public int frac_Theory = 4;

        /// <summary>
        /// Places for rate and volatility: RF from replies uses 5, and IV uses 4 both in replies
        /// and in values derived from historical volatility in QuoteAPI_OnQuoteData.
        /// </summary>
        public int frac_RF = 5;
        public int frac_IV = 4;

        /// <summary>
        /// Maps each strike key (strike text plus the instrument's SetPRIADJ suffix) to itself.
        /// Being a dictionary, a call and a put at the same strike give one entry. SetGreeksData
        /// and the connect handler build strikes only while this is empty.
        /// </summary>
        public ConcurrentDictionary<string, string> dic_StrikePrice = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Maps the same strike keys to the symbol last seen for them, which may be a call or a
        /// put; the strike spinner swaps the marker to the current side.
        /// </summary>
        public ConcurrentDictionary<string, string> dic_StrikePrice2Symbol = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Keys of dic_StrikePrice sorted by CompareStrike; the strike spinner steps one index
        /// along this list.
        /// </summary>
        public List<string> list_StrikePrice = new List<string>();

        /// <summary>
        /// Theme name from the app's common properties, read once by InitSetStyle.
        /// </summary>
        string strAppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

        /// <summary>
        /// Arms one default request. SetGreeksData sets it, and SetCustomGreeksSetting(-1) clears
        /// it only after passing all its checks, just before sending. Quote callbacks that arrive
        /// before every field is known therefore keep retrying until one send gets through.
        /// </summary>
        bool bSetDefault = true;
        /// <summary>
        /// JSON of the last request SetCustomGreeksSetting sent. The click handler empties it first
        /// and reads it afterwards to learn whether a request went out.
        /// </summary>
        string strjobjparam = "";

        public UserControl1()
        {
            InitializeComponent();

            // Taken once before any request is built and never changed, so replies to requests
            // sent at any later point still match.
            lhashcode = this.GetHashCode();

            // API creation is only queued here, so no quote call can be made yet; text, style and
            // spinner events are set on the XAML elements directly.
            InitGetAPI();
            InitSetText();
            InitSetStyle();
            InitSetFontSize();
            InitSetEvent();

            // The host hands the app's first symbol as its last argument (the launcher's
            // "appid?symbol" exec parameter): an option symbol opens the calculator on it.
            string[] args = Prop.CommandLineArguments;
            string first = args.Length > 0 ? args[args.Length - 1] : "";
            // Only a symbol with a call or put marker is loaded. It is queued at ApplicationIdle,
            // a lower priority than the ContextIdle work that creates QuoteAPI. QuoteAdvAPI, which
            // SetGreeksData calls directly, already exists because InitGetAPI creates it
            // synchronously.
            if (first.Contains(".C.") || first.Contains(".P."))
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => SetGreeksData(first)));
        }

        /// <summary>
        /// 連線
        /// </summary>
        void InitGetAPI()
        {
            if (QuoteAPI == null)
            {
                // A worker thread sets the DLL directory, then queues creation of QuoteAPI back
                // onto the UI thread at ContextIdle. The client is therefore built and its events
                // hooked on the dispatcher thread, after the constructor returns.
                new Thread(() =>
                {
                    string str_path = AppDomain.CurrentDomain.BaseDirectory + @"\API\K"; 
                    SetDllDirectory(str_path); 
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        // Calls the static GetQuoteAPIFromCLSID through reflection (null target,
                        // InvokeMethod); it tries COM activation and falls back to a plain
                        // instance.
                        QuoteAPI = (TCQuoteWrapperAPILib.TCQuoteAPIEx)this.GetType().InvokeMember("GetQuoteAPIFromCLSID", System.Reflection.BindingFlags.InvokeMethod, null, null, null); 
                        // The handlers are attached in the same delegate that creates the client,
                        // so the connect message can resubscribe a symbol that was set before the
                        // client existed.
                        QuoteAPI.OnCommandMsg += new TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnCommandMsgEventHandler(QuoteAPI_OnCommandMsg); 
                        QuoteAPI.OnQuoteData += new TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnQuoteDataEventHandler(QuoteAPI_OnQuoteData); 
                        QuoteAPI.OnSymbolClassificationsUpdate += new TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler(QuoteAPI_OnSymbolClassificationsUpdate); 
                        // GREEKS.RETURN carries the calculation replies that QuoteAPI_OnSetTopic
                        // filters by RequestID; the finalizer unsubscribes it.
                        QuoteAPI.TopicSub("GREEKS.RETURN"); 
                        QuoteAPI.OnSetTopic += new TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnSetTopicEventHandler(QuoteAPI_OnSetTopic);
                    }));
                }).Start();
            }

            // QuoteAdvAPI is created at once on the constructor's thread so SetGreeksData can
            // query GreekEngineStatus; only its connect-message handler is attached later through
            // the dispatcher.
            if (QuoteAdvAPI == null)
            {
                QuoteAdvAPI = GreeksCalculators.UserControl1.GetQuoteAdvAPI();
                new Thread(() =>
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        QuoteAdvAPI.OnCommandMsg += new TCQuoteAdvAPILib._IQuoteAdvAPIEvents_OnCommandMsgEventHandler(QuoteAdvAPI_OnCommandMsg);                         
                    }));
                }).Start();
            }
        }

        /// <summary>
        /// 設置文字
        /// </summary>
        void InitSetText()
        {
            // Each label reads a resource key with a built-in fallback text; SetGreeksData later
            // overwrites the two radio labels depending on the underlying.
            tbk_TitleStrikePrice.Text = Func.GetResource("GreeksCalculator.Title.k01", "行權價").ToString(); //行權價                     
            tbk_TitleTargetPrice.Text = Func.GetResource("GreeksCalculator.Title.k02", "標的價格").ToString(); //標的價格                      
            tbk_TitleEndDate.Text = Func.GetResource("GreeksCalculator.Title.k03", "到期時間").ToString(); //到期時間                 
            tbk_TitleIV.Text = Func.GetResource("GreeksCalculator.Title.k04", "波動率").ToString(); //波動率              
            tbk_TitleRate.Text = Func.GetResource("GreeksCalculator.Title.k05", "利率").ToString(); //利率       
            RadioBtnCall.Content = Func.GetResource("GreeksCalculator.Button.k01", "看漲期權").ToString(); //看漲期權 (台股已轉換文字為認購期權)
            RadioBtnPut.Content = Func.GetResource("GreeksCalculator.Button.k02", "看跌期權").ToString(); //看跌期權 (台股已轉換文字為認沽期權)
            Btn_StartCalculate.Content = Func.GetResource("GreeksCalculator.Button.k05", "計算").ToString(); //計算                   
        }

        /// <summary>
        /// 設置樣式
        /// </summary>
        void InitSetStyle()
        {
            // Any theme other than Dark, including an empty value, gives the five title text
            // blocks one shared style with a black foreground; under Dark they keep their
            // inherited look.
            if (strAppExtendedResources != "Dark")
            {
                Style st = new Style();
                Setter set1 = new Setter(TextBlock.ForegroundProperty, Brushes.Black);
                st.Setters.Add(set1);

                tbk_TitleStrikePrice.Style = st;
                tbk_TitleTargetPrice.Style = st;
                tbk_TitleEndDate.Style = st;
                tbk_TitleIV.Style = st;
                tbk_TitleRate.Style = st;
            }
        }

        /// <summary>
        /// 設定字體大小
        /// </summary>
        void InitSetFontSize()
        {

        }

        /// <summary>
        /// 註冊事件
        /// </summary>
        void InitSetEvent()
        {
            // Only the spinners are wired here, and each handler returns at once when its text box
            // is empty.
            buttonSpinner_StrikePrice.Spin += new EventHandler<SpinEventArgs>(buttonSpinner_buttonSpinner_StrikePrice_Spin);
            buttonSpinner_TargetPrice.Spin += new EventHandler<SpinEventArgs>(buttonSpinner_TargetPrice_Spin);
            buttonSpinner_EndDate.Spin += new EventHandler<SpinEventArgs>(buttonSpinner_buttonSpinner_EndDate_Spin);
            buttonSpinner_IV.Spin += new EventHandler<SpinEventArgs>(buttonSpinner_buttonSpinner_IV_Spin);
            buttonSpinner_Rate.Spin += new EventHandler<SpinEventArgs>(buttonSpinner_buttonSpinner_Rate_Spin);
        }

        /// <summary>
        /// 行權價格增減
        /// </summary>
        void buttonSpinner_buttonSpinner_StrikePrice_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                if (tbk_StrikePrice.Text == "" || tbk_StrikePrice.Text == null)
                    return;
                int num = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    num = 1;
                }
                else
                {
                    num = -1;
                }
                // IndexOf gives -1 when the current strike is not in the list. Increase then moves
                // to index 0, the lowest strike, and Decrease returns through the range check
                // below.
                int idx = list_StrikePrice.IndexOf(requestData.strStrikePrice);
                if (idx + num >= list_StrikePrice.Count || idx + num < 0)
                {
                    return;
                }

                int newidx = idx + num;

                string symbol = "";

                // A strike with no symbol ends the step. Otherwise its symbol, which may be either
                // side, is turned to the side in requestData.strCP before the whole calculator is
                // reloaded for it.
                if (dic_StrikePrice2Symbol.ContainsKey(list_StrikePrice[newidx]))
                {
                    symbol = dic_StrikePrice2Symbol[list_StrikePrice[newidx]];
                }
                else
                {
                    return;
                }
                if (requestData.strCP == "C")
                {
                    if (symbol.Contains(".P."))
                    {
                        symbol = symbol.Replace(".P.", ".C.");
                    }
                }
                else if (requestData.strCP == "P")
                {
                    if (symbol.Contains(".C."))
                    {
                        symbol = symbol.Replace(".C.", ".P.");
                    }
                }

                // SetGreeksData replaces requestData, so target price, IV and rate are filled
                // again for the new strike and any values typed for the old one are dropped.
                SetGreeksData(symbol);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 標的價 增減
        /// </summary>        
        void buttonSpinner_TargetPrice_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                if (tbk_TargetPrice.Text == "" || tbk_TargetPrice.Text == null)
                    return;

                int num = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    num = 1;
                }
                else
                {
                    num = -1;
                }

                decimal dprice = 0;
                // Turns the display text into the underlying's trade integer and scales it down by
                // 10^10 to a decimal. GetPriceByTick moves it one tick, and the result is scaled
                // back and shown. For example, 1005000000000 divided by 10^10 is 100.5 before the
                // tick is applied.
                Int64 nSourcePrice = TCoreAPI.Util.ConvertToTrade(requestData.strTargetSymbol, tbk_TargetPrice.Text);
                // The division runs in double and passes through text into decimal; if that parse
                // fails, dprice stays 0 and the tick is taken from zero.
                decimal.TryParse((nSourcePrice / 10000000000.0).ToString(), out dprice);
                Int64 nPrice = (Int64)(TCoreAPI.Util.GetPriceByTick(requestData.strTargetSymbol, dprice, num) * 10000000000);

                // Only the text box changes here; this handler sends no request.
                tbk_TargetPrice.Text = TCoreAPI.Util.ConvertToDisplay(requestData.strTargetSymbol, nPrice);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 剩餘天數增減
        /// </summary>        
        void buttonSpinner_buttonSpinner_EndDate_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                if (tbk_EndDate.Text == "" || tbk_EndDate.Text == null)
                    return;

                int num = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    num = 1;
                }
                else
                {
                    num = -1;
                }


                // Works on requestData.strLeftDate, the count of days left, not on a date. An
                // unparsable count starts from 0 before the step is applied.
                string strleftDate = requestData.strLeftDate;
                int leftdays = 0;
                int.TryParse(strleftDate, out leftdays);
                leftdays = leftdays + num;
                // The lower bound 0 is applied first, then the upper bound of whole days from
                // today to strEndDate. Because the upper bound comes last, it wins when expiry is
                // already past and the result is negative. For example, with 10 days left and
                // expiry 10 days away, Increase stays at 10 and Decrease gives 9.
                if (leftdays < 0)
                {
                    leftdays = 0;
                }

                DateTime date1;
                DateTime.TryParse(requestData.strEndDate, out date1);
                var days = date1 - DateTime.Today;
                if (leftdays > days.Days)
                {
                    leftdays = days.Days;
                }

                // Written back to requestData, not to the text box; SetCustomGreeksSetting turns
                // this count into EndDate as today plus that many days.
                requestData.strLeftDate = leftdays.ToString();


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 波動率單一數值進行增減
        /// </summary>        
        void buttonSpinner_buttonSpinner_IV_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                if (tbk_IV.Text == "" || tbk_IV.Text == null)
                    return;

                int num = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    num = 1;
                }
                else
                {
                    num = -1;
                }

                // An unparsable IV text counts as 0, so one step gives 0.01 or -0.01. Nothing here
                // stops a negative result; checkDataCorrect rejects it later.
                decimal dpriodd = 0;
                decimal.TryParse(tbk_IV.Text, out dpriodd);

                // The 0.01 step goes through double text into decimal, so the sum uses exact
                // decimal arithmetic. Decimal addition keeps the larger scale, so 0.2500 plus 0.01
                // shows as 0.2600.
                double dSpin = (num) * 0.01;
                decimal dfrac = 0;
                decimal.TryParse(dSpin.ToString(), out dfrac);

                dpriodd = dpriodd + dfrac;

                tbk_IV.Text = dpriodd.ToString();

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 利率單一數值進行增減
        /// </summary> 
        void buttonSpinner_buttonSpinner_Rate_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                if (tbk_Rate.Text == "" || tbk_Rate.Text == null)
                    return;

                int num = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    num = 1;
                }
                else
                {
                    num = -1;
                }

                decimal dpriodd = 0;
                decimal.TryParse(tbk_Rate.Text, out dpriodd);

                // Each step adds or removes a whole 1, so 1.5 becomes 2.5 or 0.5. Like the IV
                // spinner this can go negative, which checkDataCorrect rejects.
                dpriodd = dpriodd + num;

                tbk_Rate.Text = dpriodd.ToString();

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 釋放釋放
        /// </summary>
        ~UserControl1()
        {
            // On collection, this releases the option's quote (mode 1, quote only), the
            // underlying's user-defined quote, its quote plus greeks (mode 0), the GREEKS.RETURN
            // topic and both connections. It runs on the finalizer thread and calls both API
            // objects directly.
            UnSubQuote(requestData.strSymbol, 1);

            UnSubUserDefQuote(requestData.strTargetSymbol);
            UnSubQuote(requestData.strTargetSymbol, 0);
            QuoteAPI.TopicUnsub("GREEKS.RETURN");
            QuoteAdvAPI.Disconnect();
            QuoteAPI.Disconnect();
        }

        /// <summary>
        /// Mode 0 drops both the quote (SubSymbol kind 1) and the greeks subscription, 1 only the
        /// quote, and 2 only the greeks; any other mode does nothing. Unlike SubQuote it runs at
        /// once on the caller's thread, and it returns early on an empty symbol or a missing
        /// QuoteAPI.
        /// </summary>
        public void UnSubQuote(string strSymbol, int Value = 0)
        {
            try
            {
                if (strSymbol == "")
                    return;

                if (QuoteAPI == null)
                {
                    return;
                }

                if (Value == 0)
                {
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, strSymbol);
                    TCoreAPI.Quote.UnSubGreeks(QuoteAPI, strSymbol, "");
                }
                else if (Value == 1)
                {
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, strSymbol);
                }
                else if (Value == 2)
                {
                    TCoreAPI.Quote.UnSubGreeks(QuoteAPI, strSymbol, "");
                }


            }
            catch (Exception ex)
            {                
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 送出 UnSubQuote 請求
        /// </summary>
        public void UnSubUserDefQuote(string strSymbol)
        {
            try
            {
                if (strSymbol == "")
                    return;

                if (QuoteAPI == null)
                {
                    return;
                }

                // These parameters must match the ones SubUserDefQuote builds (same prefixed
                // symbol, security type 9 and ExtParam) so the unsubscribe names the same feed.
                TCQuoteWrapperAPILib.DataParameters dataParameters = new TCQuoteWrapperAPILib.DataParameters();
                dataParameters.Symbol = "UD.AEQ." + strSymbol;
                dataParameters.SecurityType = 9;
                dataParameters.ExtParam = "TargetSymbol=" + strSymbol + ";RTHV=1,20";
                QuoteAPI.UnsubQuote((int)TCQuoteWrapperAPILib.DataKind.DATA_USEDEF_QUOTE, dataParameters);

                Func.SystemLogger(Define.LogStatus.Log, this, "UnsubQuote DATA_USEDEF_QUOTE " + strSymbol);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 送出 SubQuote 請求
        /// </summary>
        public void SubQuote(string strSymbol, int Value = 0)
        {
            try
            {
                // All work is queued to the UI thread at ContextIdle, so the QuoteAPI null check
                // happens when the delegate runs, not at the call. A call made before QuoteAPI
                // exists is dropped, and the connect handler subscribes again. The surrounding try
                // covers only the queuing.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    Func.SystemLogger(Define.LogStatus.Log, this, "Sub strSymbol =" + strSymbol +  "Value=" + Value);
                    if (strSymbol == "")
                        return;

                    if (QuoteAPI == null)
                    {
                        return;
                    }

                    // Mode 0 subscribes quote and greeks, and 1 subscribes the quote only; there
                    // is no greeks-only branch here, so mode 2 does nothing.
                    if (Value == 0)
                    {
                        TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, strSymbol);
                        TCoreAPI.Quote.SubGreeks(QuoteAPI, strSymbol, "");
                    }
                    else if (Value == 1)
                    {
                        TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, strSymbol);
                    }
                }));

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 送出  SubQuote 請求
        /// </summary>
        public void SubUserDefQuote(string strSymbol)
        {
            try
            {
                if (strSymbol == "")
                    return;

                if (QuoteAPI == null)
                {
                    return;
                }

                // Fallback source of volatility. It is started only from the greeks branch of
                // QuoteAPI_OnQuoteData when HV_W4 is missing, and read back in its
                // DATA_USEDEF_QUOTE branch by matching index 1 against the same prefixed symbol.
                TCQuoteWrapperAPILib.DataParameters dataParameters = new TCQuoteWrapperAPILib.DataParameters();
                dataParameters.Symbol = "UD.AEQ." + strSymbol;
                dataParameters.SecurityType = 9;
                dataParameters.ExtParam = "TargetSymbol=" + strSymbol + ";RTHV=1,20";
                QuoteAPI.SubQuote((int)TCQuoteWrapperAPILib.DataKind.DATA_USEDEF_QUOTE, dataParameters);

                Func.SystemLogger(Define.LogStatus.Log, this, "SubQuote DATA_USEDEF_QUOTE "  + strSymbol);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 接收報價  (四捨五入,取固定小數點)
        /// </summary>
        /// <param name="SecurityType"></param>
        /// <param name="DataType"></param>
        /// <param name="QuoteData"></param>  
        void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                // Three kinds of data arrive here. The user-defined feed and greeks only fill
                // requestData.strIV, while quotes fill the option and underlying prices and then
                // try the default request.
                if (DataType == (int)TCQuoteWrapperAPILib.DataKind.DATA_USEDEF_QUOTE)
                {
                    TCQuoteWrapperAPILib.UsedefQuote usedefQuote = (TCQuoteWrapperAPILib.UsedefQuote)QuoteData;
                    if (usedefQuote.GetStringFromIndex(1) == "UD.AEQ." + requestData.strTargetSymbol)
                    {
                        if (requestData.strIV == "" || requestData.strIV == "-")
                        {
                            // Index 30 holds the value used as IV. long.MinValue gives '-';
                            // otherwise the value is divided by 100 and by 10^10 and rounded to
                            // frac_IV places, so 2500000000000 gives 2.5, shown as 2.5000.
                            long rawIV = usedefQuote.GetValueFromIndex(30);
                            string ivText = (rawIV == long.MinValue) ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)rawIV / 100 / 10000000000, frac_IV));
                            requestData.strIV = ivText;
                        }

                        // Once a usable IV is stored, the feed is dropped; while IV is still '-',
                        // the subscription stays and later messages try again.
                        if (!(requestData.strIV == "") && !(requestData.strIV == "-"))
                        {
                            UnSubUserDefQuote(requestData.strTargetSymbol);
                        }
                    }
                }
                else if (DataType == (int)TCQuoteWrapperAPILib.OnQuoteDataType.LAPI_QUOTE_DATA_TYPE_GREEKS)
                {
                    // Stock and future underlyings are handled the same way. Greeks for another
                    // symbol end the current underlying's greeks subscription, and the
                    // OptionTraderGreeks type is skipped.
                    switch (SecurityType)
                    {
                        case (int)Define.CodeInfo.SECURITY_STOCK:
                            {
                                TCQuoteWrapperAPILib.OptionGreeks optionGreeks = (TCQuoteWrapperAPILib.OptionGreeks)QuoteData;
                                if (optionGreeks.Symbol != requestData.strTargetSymbol)
                                {
                                    UnSubQuote(requestData.strTargetSymbol, 2);
                                    break;
                                }

                                if (optionGreeks.GreeksType != null && optionGreeks.GreeksType == "OptionTraderGreeks")
                                {
                                    break;
                                }
                                
                                // Only a blank or '-' IV is replaced, so a value stored earlier
                                // stays. Storing IV here sends no request, and the default request
                                // leaves IV out anyway.
                                if (requestData.strIV == "" || requestData.strIV == "-")
                                {
                                    string ivText = (optionGreeks.HV_W4 == long.MinValue) ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)optionGreeks.HV_W4 / 100 / 10000000000, frac_IV));
                                    UnSubQuote(requestData.strTargetSymbol, 2);
                                    // A missing HV_W4 (long.MinValue) switches to the user-defined
                                    // feed and leaves strIV untouched for that feed's handler to
                                    // fill. Otherwise HV_W4 is scaled as in the user-defined
                                    // branch: divided by 100, then by 10^10.
                                    if ((decimal)optionGreeks.HV_W4 == long.MinValue || (decimal)optionGreeks.HV_W4 == decimal.MinValue)
                                    {
                                        SubUserDefQuote(requestData.strTargetSymbol);
                                        break;
                                    }

                                    requestData.strIV = ivText;
                                }

                                break;
                            }
                        case (int)Define.CodeInfo.SECURITY_FUTURE:
                            {
                                TCQuoteWrapperAPILib.OptionGreeks optionGreeks = (TCQuoteWrapperAPILib.OptionGreeks)QuoteData;
                                if (optionGreeks.Symbol != requestData.strTargetSymbol)
                                {
                                    UnSubQuote(requestData.strTargetSymbol, 2);
                                    break;
                                }

                                if (optionGreeks.GreeksType != null && optionGreeks.GreeksType == "OptionTraderGreeks")
                                {
                                    break;
                                }

                                if (requestData.strIV == "" || requestData.strIV == "-")
                                {
                                    // Same steps as the stock case above.
                                    string ivText = (optionGreeks.HV_W4 == long.MinValue) ? "-" : string.Format("{0:F" + frac_IV + "}", Math.Round((decimal)optionGreeks.HV_W4 / 100 / 10000000000, frac_IV));
                                    UnSubQuote(requestData.strTargetSymbol, 2);
                                    if ((decimal)optionGreeks.HV_W4 == long.MinValue || (decimal)optionGreeks.HV_W4 == decimal.MinValue)
                                    {
                                        SubUserDefQuote(requestData.strTargetSymbol);
                                        break;
                                    }

                                    requestData.strIV = ivText;
                                }

                                break;
                            }
                    }
                }
                else if (DataType == (int)TCQuoteWrapperAPILib.OnQuoteDataType.LAPI_QUOTE_DATA_TYPE_QUOTE)
                {
                    switch (SecurityType)
                    {
                        case (int)Define.CodeInfo.SECURITY_OPTION:
                            {
                                TCQuoteWrapperAPILib.QuoteDataOption quoteDataOption = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;
                                // A quote for any other option, such as one left from a previous
                                // symbol, is unsubscribed by its own symbol.
                                if (quoteDataOption.Symbol != requestData.strSymbol)
                                {
                                    UnSubQuote(quoteDataOption.Symbol, 1);
                                    break;
                                }

                                // The price falls back from trading to reference to previous close
                                // whenever the current one is zero or below. If the last value is
                                // long.MinValue the trading price becomes '0'; otherwise it is
                                // divided by 10^10, so 1234500000000 gives 123.45.
                                decimal price = quoteDataOption.TradingPrice;
                                if (price <= 0m)
                                {
                                    price = quoteDataOption.ReferencePrice;
                                }

                                if (price <= 0m)
                                {
                                    price = quoteDataOption.YClosedPrice;
                                }

                                requestData.strTradingPrice = ((price == long.MinValue) ? "0" : (price / 10000000000m).ToString());

                                // The option subscription stays open, so strTradingPrice keeps
                                // updating on every quote while SetCustomGreeksSetting(-1) sends
                                // at most once per SetGreeksData.
                                SetCustomGreeksSetting(-1);
                                break;
                            }
                        case (int)Define.CodeInfo.SECURITY_STOCK:
                            {
                                TCQuoteWrapperAPILib.QuoteDataStock quoteDataStock = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;
                                if (quoteDataStock.Symbol != requestData.strTargetSymbol)
                                {
                                    UnSubQuote(requestData.strTargetSymbol, 1);
                                    break;
                                }

                                // The underlying price is taken only while
                                // requestData.strTargetPrice is blank or '-', and the quote
                                // subscription is dropped right after, so the first quote fixes
                                // it. A long.MinValue price gives '-'.
                                if (requestData.strTargetPrice == "" || requestData.strTargetPrice == "-")
                                {
                                    decimal price = quoteDataStock.TradingPrice;
                                    if (price <= 0m)
                                    {
                                        price = quoteDataStock.ReferencePrice;
                                    }

                                    if (price <= 0m)
                                    {
                                        price = quoteDataStock.YClosedPrice;
                                    }

                                    requestData.strTargetPrice = ((price == long.MinValue) ? "-" : (price / 10000000000m).ToString());

                                    // Called before unsubscribing; it sends the default request
                                    // only if the option's trading price has already arrived.
                                    SetCustomGreeksSetting(-1);
                                    UnSubQuote(requestData.strTargetSymbol, 1);
                                }

                                break;
                            }
                        case (int)Define.CodeInfo.SECURITY_FUTURE:
                            {
                                TCQuoteWrapperAPILib.QuoteDataFuture quoteDataFuture = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;
                                if (quoteDataFuture.Symbol != requestData.strTargetSymbol)
                                {
                                    UnSubQuote(requestData.strTargetSymbol, 1);
                                    break;
                                }

                                if (requestData.strTargetPrice == "" || requestData.strTargetPrice == "-")
                                {
                                    // Same fallback and one-shot rule as the stock case.
                                    decimal price = quoteDataFuture.TradingPrice;
                                    if (price <= 0m)
                                    {
                                        price = quoteDataFuture.ReferencePrice;
                                    }

                                    if (price <= 0m)
                                    {
                                        price = quoteDataFuture.YClosedPrice;
                                    }

                                    requestData.strTargetPrice = ((price == long.MinValue) ? "-" : (price / 10000000000m).ToString());

                                    SetCustomGreeksSetting(-1);
                                    UnSubQuote(requestData.strTargetSymbol, 1);
                                }

                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 接收 OnSetTopic
        /// </summary>
        /// <param name="strTopic"></param>
        /// <param name="lParam"></param>
        /// <param name="strParam"></param>
        /// <param name="pvParam"></param> 
        void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.Log, this, "[QuoteAPI_OnSetTopic]1 strTopic = " + strTopic + " strParam = " + strParam + " pvParam = " + pvParam);
                // Only GREEKS.RETURN messages whose strParam equals this control's hash code, the
                // RequestID it sent, are read; any other message is only logged.
                if (strTopic == "GREEKS.RETURN" && strParam == lhashcode.ToString())
                {                    
                    // The button is re-enabled through the dispatcher before any parsing, so it
                    // comes back even when a field below fails to parse and the catch ends the
                    // handler.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        Btn_StartCalculate.IsEnabled = true;
                    }));

                        // pvParam holds the JSON reply; a result that is not an object leaves
                        // every value as it was.
                        JObject jObj = JsonConvert.DeserializeObject(pvParam.ToString()) as JObject;
                        if (jObj != null)
                        {
                            // Each field that is present and not long.MinValue replaces the '--'
                            // set by the click handler; absent or missing fields keep what was
                            // there. Delta is divided by 10^12, so 523400000000 gives 0.5234 at
                            // frac_Delta 4.
                            if (jObj["Delta"] != null)
                            {
                                decimal value = decimal.Parse(jObj["Delta"].ToString());
                                if (value != long.MinValue)
                                {
                                    value = value / 1000000000000;
                                    requestData.strDelta = value.ToString("F" + frac_Delta);
                                }
                            }

                            if (jObj["Gamma"] != null)
                            {
                                // Gamma, Vega, Theta, Rho and Theory are divided by 10^10; for
                                // example, Gamma 123456789 gives 0.0123456789, shown as 0.0123.
                                decimal value = decimal.Parse(jObj["Gamma"].ToString());
                                if (value != long.MinValue)
                                {
                                    value = value / 10000000000;
                                    requestData.strGamma = value.ToString("F" + frac_Gamma);
                                }
                            }

                            if (jObj["Vega"] != null)
                            {
                                decimal value = decimal.Parse(jObj["Vega"].ToString());
                                if (value != long.MinValue)
                                {
                                    value = value / 10000000000;
                                    requestData.strVega = value.ToString("F" + frac_Vega);
                                }
                            }

                            if (jObj["Theta"] != null)
                            {
                                decimal value = decimal.Parse(jObj["Theta"].ToString());
                                if (value != long.MinValue)
                                {
                                    value = value / 10000000000;
                                    requestData.strTheta = value.ToString("F" + frac_Theta);
                                }
                            }

                            if (jObj["Rho"] != null)
                            {
                                decimal value = decimal.Parse(jObj["Rho"].ToString());
                                if (value != long.MinValue)
                                {
                                    value = value / 10000000000;
                                    requestData.strRho = value.ToString("F" + frac_Rho);
                                }
                            }

                            if (jObj["Theory"] != null)
                            {
                                decimal value = decimal.Parse(jObj["Theory"].ToString());
                                if (value != long.MinValue)
                                {
                                    value = value / 10000000000;
                                    requestData.strTheory = value.ToString("F" + frac_Theory);
                                }
                            }

                            // RF and IV are taken from the reply only when GreekEngineStatus() is
                            // 1, the same status for which SetGreeksData skips the greeks
                            // subscription that supplies historical volatility. RF is divided by
                            // 10^10 and shown with frac_RF places.
                            int status = QuoteAdvAPI.GreekEngineStatus();
                            Func.SystemLogger(Define.LogStatus.Log, this, "[GreekEngineStatus] GreekEngineStatus = " + status);
                            if (status == 1)
                            {
                                if (jObj["RF"] != null)
                                {
                                    decimal value = decimal.Parse(jObj["RF"].ToString());
                                    if (value != long.MinValue)
                                    {
                                        value = value / 10000000000;
                                        requestData.strRate = value.ToString("F" + frac_RF);
                                    }
                                }

                                if (jObj["IV"] != null)
                                {
                                    decimal value = decimal.Parse(jObj["IV"].ToString());
                                    if (value != long.MinValue)
                                    {
                                        value = value / 10000000000;
                                        requestData.strIV = value.ToString("F" + frac_IV);
                                    }
                                }
                            }
                        }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 推送行情驗證
        /// </summary>      
        void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            // New classifications clear the strike dictionary and the sorted strike list made from
            // it before both are rebuilt for the current symbol (SetStrikePrice adds every key to
            // the list again, and a repeated strike would hold the spinner on the same strike).
            dic_StrikePrice.Clear();
            list_StrikePrice.Clear();
            // With an empty requestData.strSymbol, SetStrikePrice returns at once, leaving both
            // collections empty until SetGreeksData or the connect handler builds them.
            SetStrikePrice(requestData.strSymbol);
        }

        #region Func 
        /// <summary>
        /// 啟動時預設的symbol , 行權價,標的價, 到期時間 , 波動率 利率
        /// </summary> 
        public int SetGreeksData(string strSymbol)
        {
            try
            {
                // Re-arms the single default request for the new symbol.
                bSetDefault = true;

                // The old symbols are unsubscribed before requestData is replaced, because
                // afterwards they are no longer known.
                UnSubUserDefQuote(requestData.strTargetSymbol);
                UnSubQuote(requestData.strSymbol, 1);
                UnSubQuote(requestData.strTargetSymbol, 0);

                // A fresh instance clears every value of the previous symbol, including typed IV
                // and rate, and becomes the control's DataContext.
                requestData = new RequestData();
                this.DataContext = requestData;

                requestData.strSymbol = strSymbol;
                // The underlying comes from GetUnderlying; the tick sizes of both the option and
                // its underlying are kept in requestData.
                requestData.strTargetSymbol = TCoreAPI.Util.GetUnderlying(strSymbol);
                requestData.strTradingPriceTickSize = TCoreAPI.Util.GetInstrumentInfo(requestData.strSymbol).TickSize; 
                requestData.strTargetPriceTickSize = TCoreAPI.Util.GetInstrumentInfo(requestData.strTargetSymbol).TickSize;

                // The expiry arrives as text. Its first eight characters are read as year, month
                // and day and rebuilt with slashes before parsing. A shorter string makes
                // Substring throw, so the method logs and returns 0 with requestData already
                // replaced.
                string strDate = TCoreAPI.Util.GetExpirationDate(strSymbol);
                Func.SystemLogger(Define.LogStatus.Log, this, "SetGreeksData strEndDate =" +  strDate);

                strDate = strDate.Substring(0, 4) + "/" + strDate.Substring(4, 2) + "/" + strDate.Substring(6, 2);
                DateTime date1;
                // If parsing fails, date1 stays DateTime.MinValue and the day count below becomes
                // a large negative number.
                DateTime.TryParse(strDate, out date1);

                requestData.strEndDate = date1.ToShortDateString();
                var days = date1 - DateTime.Today;
                // Whole days from today to expiry; expiry ten days away gives 10. The date spinner
                // and checkDataCorrect bound this count, and SetCustomGreeksSetting adds it back
                // to today.
                requestData.strLeftDate = days.Days.ToString();

                // With status 1, only the underlying's quote is subscribed, since replies then
                // carry IV and RF. Any other status also subscribes its greeks, whose HV_W4 fills
                // IV.
                int gstatus = QuoteAdvAPI.GreekEngineStatus();

                SubQuote(requestData.strSymbol, 1);
                if (gstatus == 1)
                {
                    SubQuote(requestData.strTargetSymbol, 1);
                }
                else
                {
                    SubQuote(requestData.strTargetSymbol, 0);
                }
                #region  行權價
                // The strike is the text after the last 'C' (or 'P') in the symbol, minus its
                // first character, plus the instrument's SetPRIADJ. A symbol ending in '.C.100'
                // gives '.100', then '100' plus the suffix. SetStrikePrice builds keys the same
                // way, which lets the strike spinner find the current strike.
                string strCallValue = "";
                if (requestData.strSymbol.Contains(".C."))
                {
                    string[] strarr = requestData.strSymbol.Split('C');
                    strCallValue = strarr[strarr.Length - 1];
                }
                else if (requestData.strSymbol.Contains(".P."))
                {
                    string[] strarr = requestData.strSymbol.Split('P');
                    strCallValue = strarr[strarr.Length - 1];
                }


                string strpriadj = "";
                strpriadj = TCoreAPI.Util.GetInstrumentInfo(strSymbol).SetPRIADJ;

                string strstrval = strCallValue.Substring(1, strCallValue.Length - 1) + strpriadj;

                requestData.strStrikePrice = strstrval;
                #endregion
                #region  C P 
                if (strSymbol.Contains(".C."))
                {
                    requestData.strCP = "C";
                }
                else if (strSymbol.Contains(".P."))
                {
                    requestData.strCP = "P";
                }
                #endregion
                // With engine status 0 the rate starts at '0'; with status 1 it waits for RF in a
                // reply, and any other status leaves it blank.
                if (gstatus == 0)
                {
                    requestData.strRate = "0";
                }
                // If the prices are not yet known, this returns at its field checks; the quote
                // callbacks call it again once they arrive.
                SetCustomGreeksSetting(-1);

                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    try
                    {
                        // Underlyings containing 'TC.S.' get the k03/k04 radio labels and all
                        // others get k01/k02; the radio matching strCP is then checked.
                        if (requestData.strTargetSymbol.Contains("TC.S."))  //台股
                        {
                            RadioBtnCall.Content = Func.GetResource("GreeksCalculator.Button.k03", "認購期權").ToString(); //認購期權;
                            RadioBtnPut.Content = Func.GetResource("GreeksCalculator.Button.k04", "認沽期權").ToString(); //認沽期權;
                        }
                        else
                        {
                            RadioBtnCall.Content = Func.GetResource("GreeksCalculator.Button.k01", "看漲期權").ToString(); //看漲期權;
                            RadioBtnPut.Content = Func.GetResource("GreeksCalculator.Button.k02", "看跌期權").ToString(); //看跌期權;
                        }


                        if (requestData.strCP == "C")
                        {
                            RadioBtnCall.IsChecked = true;
                        }
                        else if (requestData.strCP == "P")
                        {
                            RadioBtnPut.IsChecked = true;
                        }


                        // Window.GetWindow returns null when the control is not in a window, and
                        // the inner catch then logs the exception. The title uses the symbol name
                        // cut at its first 'C' and then at its first 'P'.
                        Window.GetWindow(this).Title = Func.GetResource("GreeksCalculator.Title.k00", "期權計算器").ToString() + "-" + TCoreAPI.Util.GetSymbolName(requestData.strSymbol).Split('C')[0].Split('P')[0]; // 期權計算器-
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }));
                // The strike list is built only while the dictionary is empty, so switching
                // between call and put or stepping strikes reuses it.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    if (dic_StrikePrice.Count <= 0)
                    {
                        SetStrikePrice(strSymbol);
                    }

                }));

                // 1 means the symbol was set up; 0 means an exception was logged.
                return 1;

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return 0;
            }

        }

        /// <summary>
        /// GA 商品組
        /// </summary>         
        void SetStrikePrice(string strSymbol)
        {
            try
            {
                if (QuoteAPI == null || strSymbol == "")
                    return;

                string strPath = "";
                string param1 = "";
                string param2 = "";
                string param3 = "";
                string param4 = "";
                string param5 = "";
                try
                {
                    // SymbolLookup with -1 returns paths for the symbol, and the first one is
                    // split on '.' into up to five parameters. With more than five parts, the
                    // fifth parameter holds everything after the fourth dot, so 'a.b.c.d.e.f'
                    // gives param5 'e.f'.
                    List<string> strlit = TCoreAPI.Quote.SymbolLookup(QuoteAPI, -1, strSymbol);
                    if (strlit != null)
                    {
                        strPath = strlit[0];
                    }
                    // An empty path returns from the whole method, not just this block.
                    if (strPath == "")
                        return;
                    string[] str = strPath.Split('.');
                    int count = str.Length;
                    if (count > 5)
                    {
                        param1 = str[0];
                        param2 = str[1];
                        param3 = str[2];
                        param4 = str[3];
                        param5 = strPath.Replace(str[0] + "." + str[1] + "." + str[2] + "." + str[3] + ".", "");
                    }
                    else if (count == 5)
                    {
                        param1 = str[0];
                        param2 = str[1];
                        param3 = str[2];
                        param4 = str[3];
                        param5 = str[4];
                    }
                    else if (count == 4)
                    {
                        param1 = str[0];
                        param2 = str[1];
                        param3 = str[2];
                        param4 = str[3];
                    }
                    else if (count == 3)
                    {
                        param1 = str[0];
                        param2 = str[1];
                        param3 = str[2];
                    }
                    else if (count == 2)
                    {
                        param1 = str[0];
                        param2 = str[1];
                    }
                    else if (count == 1)
                    {
                        param1 = str[0];
                    }

                    Func.SystemLogger(Define.LogStatus.Log, this, "param strPath= " + strPath + " param1= " + param1
                           + " param2= " + param2 + " param3= " + param3 + " param4= " + param4 + " param5= " + param5);
                }
                catch (Exception ex)
                {

                    // If the lookup throws, this catch logs and the classification query below
                    // still runs with whatever parameters were set.
                    Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

                try
                {

                    // Classifications come back as '|'-separated entries whose first comma field
                    // is a symbol. Each symbol's strike key is built as in SetGreeksData and
                    // written to both dictionaries, so a call and a put at one strike share a key
                    // and the later symbol wins.
                    string strFirstF = QuoteAPI.GetSymbolClassifications(param1, param2, param3, param4, param5);
                    Func.SystemLogger(Define.LogStatus.Log, this, "param GetSymbolClassifications= " + strFirstF);

                    string[] strgaget = strFirstF.Split('|');
                    foreach (string strfirstgalist in strgaget)
                    {
                        string strsym = strfirstgalist.Split(',')[0];

                        string strCallValue = "";
                        if (strsym.Contains(".C."))
                        {
                            string[] strarr = strsym.Split('C');
                            strCallValue = strarr[strarr.Length - 1];
                        }
                        else if (strsym.Contains(".P."))
                        {
                            string[] strarr = strsym.Split('P');
                            strCallValue = strarr[strarr.Length - 1];
                        }

                        string strpriadj = "";
                        strpriadj = TCoreAPI.Util.GetInstrumentInfo(strsym).SetPRIADJ;
                        // An entry with neither marker leaves strCallValue empty, so Substring(1,
                        // -1) throws; the catch then ends the loop and the list is not rebuilt.
                        string strstrval = strCallValue.Substring(1, strCallValue.Length - 1) + strpriadj;

                        dic_StrikePrice[strstrval] = strstrval;
                        dic_StrikePrice2Symbol[strstrval] = strsym;
                    }

                    // The sorted list is rebuilt from all keys, including those from earlier
                    // calls, because the dictionaries are cleared only by the
                    // classification-update handler.
                    list_StrikePrice.Clear();
                    foreach (string ss in dic_StrikePrice.Keys.ToList())
                    {
                        list_StrikePrice.Add(ss);
                    }

                    // Strikes are ordered by numeric value when both parse as numbers, and by
                    // text otherwise.
                    list_StrikePrice.Sort(CompareStrike);
                }
                catch (Exception ex)
                {

                    Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Uses numeric order when both strings parse as decimals, so '95' comes before '100',
        /// which ordinal order would reverse. Otherwise it falls back to ordinal text order, as for
        /// a key whose suffix stops it from parsing.
        /// </summary>
        private static int CompareStrike(string a, string b)
        {
            decimal da, db;
            if (decimal.TryParse(a, out da) && decimal.TryParse(b, out db))
                return da.CompareTo(db);
            return string.CompareOrdinal(a, b);
        }

        /// <summary>
        /// 轉網頁 ,行權價 是否在台股
        /// </summary> 
        void Btn_StartCalculate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //檢查 TargetPrice IV Rate EndDate
                long returnvalue = checkDataCorrect();
                // Codes 2 to 5 name the first failing field in checkDataCorrect's order; 6 and any
                // other code get the generic message. The dialog is modal, owned by the main
                // window, and shows a single button.
                if (returnvalue != 0)
                {    //彈出boby 警告
                    TCoreAPI.DialogWindow dialogWindow = new TCoreAPI.DialogWindow(false);
                    dialogWindow.SizeToContent = SizeToContent.Manual;
                    dialogWindow.Height = 150;
                    dialogWindow.Width = 300;
                    dialogWindow.checkBox.Visibility = Visibility.Collapsed;
                    dialogWindow.Owner = Application.Current.MainWindow;
                    dialogWindow.btn_no.Visibility = Visibility.Collapsed;

                    if (returnvalue == 2)
                    {
                        dialogWindow.txtBlock1.Text = Func.GetResource("GreeksCalculator.Error.k01", "標的價格輸入錯誤").ToString();  //標的價格輸入錯誤
                    }
                    else if (returnvalue == 3)
                    {
                        dialogWindow.txtBlock1.Text = Func.GetResource("GreeksCalculator.Error.k03", "波動率輸入錯誤").ToString();  //波動率輸入錯誤
                    }
                    else if (returnvalue == 4)
                    {
                        dialogWindow.txtBlock1.Text = Func.GetResource("GreeksCalculator.Error.k04", "利率輸入錯誤").ToString();   //利率輸入錯誤
                    }
                    else if (returnvalue == 5)
                    {
                        dialogWindow.txtBlock1.Text = Func.GetResource("GreeksCalculator.Error.k05", "到期時間輸入錯誤").ToString(); //到期時間輸入錯誤
                    }
                    else
                    {
                        dialogWindow.txtBlock1.Text = Func.GetResource("GreeksCalculator.Error.k06", "輸入參數有務請重新確認").ToString();  //輸入參數有務請重新確認
                    }

                    Func.SystemLogger(Define.LogStatus.Log, this, "param TargetPrice= " + tbk_TargetPrice.Text + " IV= "
                         + tbk_IV.Text + " Rate= " + tbk_Rate.Text + " Enddate= " + tbk_EndDate.Text);

                    dialogWindow.ShowDialog();
                    // Returns after the dialog closes, with nothing sent.
                    return;
                }

                // Emptied first so the check below shows whether SetCustomGreeksSetting(0) got as
                // far as sending. It does not when a required field is blank or when parsing IV,
                // rate or a price throws.
                strjobjparam = "";
                SetCustomGreeksSetting(0);
                if (strjobjparam == "")
                    return;

                // The Greeks show '--', and the button stays disabled until a GREEKS.RETURN reply
                // with this control's RequestID arrives.
                string empty = "--";
                requestData.strDelta = empty;
                requestData.strGamma = empty;
                requestData.strVega = empty;
                requestData.strTheta = empty;
                requestData.strRho = empty;
                requestData.strTheory = empty;


                Btn_StartCalculate.IsEnabled = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// 送出重新計算
        /// </summary>  
        void SetCustomGreeksSetting(int i = 0)
        {
            // A blank day count, end date or symbol, or a blank or '-' underlying or option price,
            // stops both modes before anything is built. bSetDefault is left untouched, so the
            // default request stays armed.
            if (requestData.strLeftDate == "" || requestData.strEndDate == ""
                || requestData.strSymbol == "" || requestData.strTargetPrice == "-"
                || requestData.strTargetPrice == "" || requestData.strTradingPrice == ""
                || requestData.strTradingPrice == "-")
            {
                return;
            }

            try
            {
                DateTime enddatetime = DateTime.Today;
                int leftdays = 0;
                // EndDate is today plus strLeftDate days, written as yyyyMMdd and sent as a long
                // of eight digits; an unparsable count sends today.
                int.TryParse(requestData.strLeftDate, out leftdays);
                enddatetime = enddatetime.AddDays(leftdays);
                string strdatetime = enddatetime.ToString("yyyyMMdd");

                JObject jobjPara = new JObject();
                jobjPara["GreeksType"] = "Calculator";
                jobjPara["RequestID"] = lhashcode.ToString();
                jobjPara["Symbol"] = requestData.strSymbol;
                // double.Parse reads with the current culture. A value it cannot read throws, and
                // the catch logs it together with strEndDate, with nothing sent.
                jobjPara["TargetPrice"] = double.Parse(requestData.strTargetPrice);
                jobjPara["TradingPrice"] = double.Parse(requestData.strTradingPrice);
                jobjPara["EndDate"] = long.Parse(strdatetime);
                // Mode 0, from the button, adds IV and rate from requestData. Mode -1, the default
                // request, leaves them out and adds TargetSymbol and RequestFunc DEFAULT, but only
                // while bSetDefault is set, the engine status is not 0 and the underlying is
                // known. Any other value sends the base fields alone.
                if (i == 0)
                {
                    jobjPara["IV"] = double.Parse(requestData.strIV);
                    jobjPara["RF"] = double.Parse(requestData.strRate);
                }
                else if (i == -1)
                {
                    if (bSetDefault == false)
                        return;

                    if (QuoteAdvAPI.GreekEngineStatus() == 0)
                        return;

                    if (requestData.strTargetSymbol == "")
                        return;

                    jobjPara["TargetSymbol"] = requestData.strTargetSymbol;
                    jobjPara["RequestFunc"] = "DEFAULT";

                    bSetDefault = false;
                }

                string param = jobjPara.ToString(Formatting.None);
                // The result is read in QuoteAPI_OnSetTopic, matched by RequestID; nothing comes
                // back from this call.
                QuoteAdvAPI.SetCustomGreeksSetting(param);
                // strjobjparam keeps the JSON payload of the latest send.
                strjobjparam = param;
                Func.SystemLogger(Define.LogStatus.Log, this, "SetCustomGreeksSetting jobjparam = " + param);

            }
            catch (Exception ex)
            {              
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                Func.SystemLogger(Define.LogStatus.Log, this, "Sub requestData.strEndDate =" + requestData.strEndDate);

            }
        }

        /// <summary>
        /// 檢查是否有誤
        /// </summary>        
        /// <returns> 0 目前計算 , 2 標的價 , 3 波動率 , 4 利率 ,5 到期時間 , 6 例外 </returns>
        long checkDataCorrect()
        {
            // Fields are checked in a fixed order and the first failure decides the code. The
            // underlying price must parse and be above 0, IV and rate must parse and be 0 or more,
            // and the day count must be a whole number from 0 to the days left until strEndDate.
            // IV '-' gives 3 even when the rate is also bad.
            long lvalue = 0;

            try
            {
                //標的價格
                double providecheck = 0.0;
                if (!double.TryParse(tbk_TargetPrice.Text, out providecheck) || providecheck <= 0)
                {
                    lvalue = 2;
                    return lvalue;
                }

                //波動率
                if (!double.TryParse(tbk_IV.Text, out providecheck) || providecheck < 0)
                {
                    lvalue = 3;
                    return lvalue;
                }

                //利率
                if (!double.TryParse(tbk_Rate.Text, out providecheck) || providecheck < 0)
                {
                    lvalue = 4;
                    return lvalue;
                }

                //相差天數
                int DifDay = 0;
                if (!int.TryParse(tbk_EndDate.Text, out DifDay))
                {
                    lvalue = 5;
                    return lvalue;
                }
                else
                {
                    DateTime date1;
                    // Days left run from today to requestData.strEndDate, so a count of 12 with
                    // expiry 10 days away gives 5.
                    DateTime.TryParse(requestData.strEndDate, out date1);
                    var days = date1 - DateTime.Today;

                    if (DifDay < 0 || DifDay > days.Days)
                    {
                        lvalue = 5;
                        return lvalue;
                    }
                }
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                lvalue = 6;
                return lvalue;
            }

            return lvalue;
        }

        /// <summary>
        /// 買權
        /// </summary> 
        void RadioBtnCall_Click(object sender, RoutedEventArgs e)
        {    // C
            string symbol = "";
            // Clicking the side already shown does nothing. Otherwise every '.P.' in the symbol
            // becomes '.C.', and SetGreeksData reloads the calculator, dropping values typed for
            // the other side.
            if (requestData.strSymbol.Contains(".C."))
            {
                return;
            }


            symbol = requestData.strSymbol.Replace(".P.", ".C.");
            SetGreeksData(symbol);

        }

        /// <summary>
        /// 賣權
        /// </summary>
        void RadioBtnPut_Click(object sender, RoutedEventArgs e)
        {// P
            string symbol = "";
            // Mirror of the call handler: every '.C.' becomes '.P.' before the reload.
            if (requestData.strSymbol.Contains(".P."))
            {
                return;
            }


            symbol = requestData.strSymbol.Replace(".C.", ".P.");

            SetGreeksData(symbol);
        }

        /// <summary>
        /// 連線狀態
        /// </summary>
        void QuoteAdvAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                // Only message type 2 with code 1, logged as connected, is acted on. The default
                // request is tried again, and bSetDefault still limits it to one send per
                // SetGreeksData.
                if (MsgType == 2)
                {
                    switch (MsgCode)
                    {
                        case 1:

                            Func.SystemLogger(Define.LogStatus.Log, this, "QuoteAdvAPI_OnCommandMsg_CONNECT_STATUS_CONNECTED");
                            
                            SetCustomGreeksSetting(-1);

                            break;
                    }
                }                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 連線狀態
        /// </summary>
        void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == 2)
                {
                    switch (MsgCode)
                    {
                        case 1:

                            Func.SystemLogger(Define.LogStatus.Log, this, "QuoteAPI_OnCommandMsg_CONNECT_STATUS_CONNECTED");

                            // On connection the option and its underlying are subscribed again,
                            // as SetGreeksData does, and the strike list is built if it is still
                            // empty, since both are skipped while QuoteAPI is not there yet.
                            SubQuote(requestData.strSymbol, 1);
                            SubQuote(requestData.strTargetSymbol, QuoteAdvAPI.GreekEngineStatus() == 1 ? 1 : 0);
                            if (dic_StrikePrice.Count <= 0)
                            {
                                SetStrikePrice(requestData.strSymbol);
                            }

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 取得QuoteAPI (called through reflection by InitGetAPI)
        /// </summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx GetQuoteAPIFromCLSID()
        {
            TCQuoteWrapperAPILib.TCQuoteAPIEx result = null;
            try
            {
                // The CLSID is the GUID attribute of the wrapper type, resolved with
                // Marshal.GetTypeFromCLSID and created through Activator.
                result = (TCQuoteWrapperAPILib.TCQuoteAPIEx)Activator.CreateInstance(Marshal.GetTypeFromCLSID(typeof(TCQuoteWrapperAPILib.TCQuoteAPIEx).GUID));
            }
            catch (Exception ex)
            {
                // No COM class answers to the CLSID (the client library here is a plain class):
                // the client is created directly.
                Func.SystemLogger(Define.LogStatus.Log, "Common", "[GetQuoteAPIFromCLSID] " + ex.Message);
                result = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
            }
            // Logged after either path. The method never returns null: if the fallback constructor
            // throws, the exception propagates out.
            Func.SystemLogger(Define.LogStatus.Log, "Common", "[GetQuoteAPIFromCLSID] new api");

            return result;
        }

        /// <summary>
        /// 取得QuoteAdvAPI
        /// </summary>        
        public static TCQuoteAdvAPILib.QuoteAdvAPI GetQuoteAdvAPI()
        {
            TCQuoteAdvAPILib.QuoteAdvAPI result = null;
            if (result == null)
            {
                try
                {
                    // COM activation by a fixed CLSID, with a plain instance built in the catch on
                    // failure. Each call makes a new object; InitGetAPI calls this only while
                    // QuoteAdvAPI is null.
                    result = (TCQuoteAdvAPILib.QuoteAdvAPI)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("DD72C177-CF3C-4D8C-A1E4-5552BF1B9688")));
                }
                catch (Exception ex)
                {
                    // As in GetQuoteAPIFromCLSID: with no COM class for the CLSID, a plain instance.
                    Func.SystemLogger(Define.LogStatus.Log, "Common", "[GetQuoteAdvAPI] " + ex.Message);
                    result = new TCQuoteAdvAPILib.QuoteAdvAPI();
                }
                Func.SystemLogger(Define.LogStatus.Log, "Common", "[GetQuoteAdvAPI] new api");
            }
            

            return result;
        }
        #endregion

    }
}
