/*
 * Code-behind for a WPF order-manager user control: it schedules a trade-API connection, routes
 * query results and account updates, and keeps display settings in sync across shared position and
 * margin data. Init runs from both constructors. It builds the XAML tree, subscribes to framework
 * messages, and reads the margin-decimal and digit-length settings into the shared Common class,
 * falling back to per-app properties when the global value is the "-1" marker. On the first Loaded
 * event the control restores the splitter row proportions, which SaveGridRowSize writes back after
 * each drag. Query results arriving through OnGeneralQueryReturn or the GENERAL.QUERY.RETURN topic
 * become strings and pass into HandleGeneralQueryMessage, which republishes them as success or
 * _Error page messages. Account updates go onto concurrent queues and are handed to background
 * workers that are started once and only resumed afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Diagnostics;
using System.IO;
using I4Framework;
using TCoreAPI;
using TCTradeWrapperAPILib;
using static I4Framework.Define;
using System.Windows.Controls.Primitives;
using System.Threading;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using FastOrderBox;
using Microsoft.Win32;
using NewOrderBox;
using Trace = System.Diagnostics.Trace;

namespace Order
{
    /// <summary>
    /// ToggleButtons.xaml 的互動邏輯
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        public bool AccountStatusChange = false;//判斷account status是不是有新增的(if true, select all tag 要做處理)
        /// <summary>
        /// Created on the first queued position update in TradeAPI_OnAccountUpdate and resumed for
        /// later ones; each instance has its own, unlike the static account-update worker.
        /// </summary>
        private Worker_Position worker_position = null;
        private DispatcherTimer timer_CalcNetMarketValue;
        private DispatcherTimer timer_CalcSumMarketValue;
        private DispatcherTimer timer_CalcPositionLeverageRatio;


        /// <summary>
        /// Broker account passed to the constructor; stays empty when the parameterless constructor
        /// ran.
        /// </summary>
        private string default_BrokerAccount = "";
        /// <summary>
        /// WPF's XAML loader needs a public parameterless constructor, and for a call with no
        /// arguments C# picks this overload over the optional-parameter one below, so both paths
        /// reach Init, this one with an empty account.
        /// </summary>
        public ToggleButtons()
        {
            Init("");
        }

        /// <summary>
        /// Keeps acc in default_BrokerAccount via Init; Init is the single setup path, so anything
        /// added to construction belongs there rather than in either constructor.
        /// </summary>
        public ToggleButtons(string acc = "")
        {
            Init(acc);
        }
        /// <summary>
        /// 未被選中的account
        /// </summary>
        List<string> list_unchecked_account = new List<string>();


        List<string> list_position_acc_symbol = new List<string>();
     
        /// <summary>
        /// 紀錄所有query position對應的realtime & filled log string
        /// </summary>
        Dictionary<string, string> dict_rt_position_log_string = new Dictionary<string, string>();
        Dictionary<string, string> dict_q_position_log_string = new Dictionary<string, string>();
        Dictionary<string, string> dict_rt_margin_log_string = new Dictionary<string, string>();
        
        
        /// <summary>
        /// 紀錄OrderManager是否開啟
        /// </summary>
        bool isFirstLoad = true;
        /// <summary>
        /// 紀錄收到的realtime position的佇列
        /// </summary>
        ConcurrentQueue<string> realTimePositionQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// 紀錄account update的資料回來的次數
        /// </summary>
        Dictionary<string,int> dict_position_accMask_itemCount = new Dictionary<string, int>();
        /// <summary>
        /// acc update event
        /// </summary>
        ConcurrentQueue<OnAccountUpdateStruct> onAccountUpdateQueue = new ConcurrentQueue<OnAccountUpdateStruct>();
        /// <summary>
        /// 紀錄acc||symbol跟float profit
        /// </summary>
        Dictionary<string, string> dict_accountSymbol_FloatProfitByDate = new Dictionary<string, string>();
        Dictionary<string, string> dict_accountSymbol_FloatProfitByTrade = new Dictionary<string, string>();
        /// <summary>
        /// execution report的event queue
        /// </summary>
        ConcurrentQueue<RPTExecutionReport> executionReportQueue = new ConcurrentQueue<RPTExecutionReport>();
        /// <summary>
        /// 紀錄"目前被打勾的item ["." + order.BrokerAccount.Replace(":","") + "." + order.ProductKey]"
        /// </summary>
        List<string> list_select_tag = new List<string>();
        /// <summary>
        /// 紀錄"目前被打勾的group ["." + order.BrokerAccount.Replace(":","") + "." + order.ProductKey]"
        /// </summary>
        List<string> list_select_tag_group = new List<string>();
        /// <summary>
        /// The whole setup runs in one try, so a failure is only logged and every step after the
        /// failing one is skipped; a non-numeric OrderManager_ShowDigitLength property, for
        /// example, throws from Convert.ToInt32 outside the inner try and leaves the
        /// unhandled-exception and window-state handlers unsubscribed.
        /// </summary>
        private void Init(string acc)
        {
            try
            {
                // Must come first: it creates the named XAML elements, such as checkBox_all and
                // the test buttons, that later code attaches handlers to or shows.
                InitializeComponent();
              
                self = this;
                default_BrokerAccount = acc;
                OrderManager_Jalrelor = I4Framework.Func.GetAppCommonProperty("OrderManager_Jalrelor", "0").ToString();
                // Each instance registers a new empty list under its groupID in the shared
                // dictionary, replacing any list an earlier instance left under the same id.
                List<string> _tmp_showAcc = new List<string>();
                Common.dict_groupID_showAcc[groupID] = _tmp_showAcc;
                Common.DispatcherHelper.Initialize();

                // Registers each message name with the framework so that message is delivered to
                // this instance.
                I4Framework.Func.RegisterMessage(this, "OrderManager_ListType");
                I4Framework.Func.RegisterMessage(this, "ReloadPositionData");
                I4Framework.Func.RegisterMessage(this, "ReloadMarginData");
                I4Framework.Func.RegisterMessage(this, "ReloadClosedPositionData");
                I4Framework.Func.RegisterMessage(this, "OrderComponentReady");
                I4Framework.Func.RegisterMessage(this, "OrderManager_ChangeAccountPositionPL");
                I4Framework.Func.RegisterMessage(this, "OrderManager_ChangeAccountPositionPLFuture");
                I4Framework.Func.RegisterMessage(this, "OrderManager_ChangeAccount");
                I4Framework.Func.RegisterMessage(this, "OrderManager_ChangeAccountByGroupID");
                I4Framework.Func.RegisterMessage(this, "OrderManager_ChangeAccountMVO");
                I4Framework.Func.RegisterMessage(this, "OrderManager_ChangeAccountMVS");
                I4Framework.Func.RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate");
                I4Framework.Func.RegisterMessage(this, "OrderManager_IsDecimalChange");
                I4Framework.Func.RegisterMessage(this, "OrderManager_ShowDigitLength_Changed");
                I4Framework.Func.RegisterMessage(this, "OrderManager_CalcSumMarketValue");
                I4Framework.Func.RegisterMessage(this, "OrderManager_CalcNetMarketValue");
                I4Framework.Func.RegisterMessage(this, "OrderManager_CalcPositionLeverageRatio");

                checkBox_all.Click += new RoutedEventHandler(checkBox_all_Click);

                // The global value defaults to "-1", which the checks below treat as not set and
                // replace with the per-app property.
                string app_AvgPriceShowDigitLength = I4Framework.Func.GetAppGlobalPermanentData("AvgPriceShowDigitLength", "-1", false);

                string app_MarginIsInteger = I4Framework.Func.GetAppGlobalPermanentData("MarginIsInteger", "-1", false);
                // Margin display mode: a global MarginIsInteger value wins, and only when it is
                // "-1" does the per-app OrderManager_IsDecimal property (default "1") supply
                // Common.isDecimal, kept as the raw string.
                if (app_MarginIsInteger == "-1")
                {
                    string tmp = I4Framework.Func.GetAppCommonProperty("OrderManager_IsDecimal", "1").ToString();
                    Common.isDecimal = tmp;
                }
                else
                {
                    Common.isDecimal = app_MarginIsInteger;
                }

                // Same precedence for the average-price digit count: the global value first,
                // otherwise the per-app OrderManager_ShowDigitLength with default "0".
                if (app_AvgPriceShowDigitLength == "-1")
                {
                    string str_digit = I4Framework.Func.GetAppCommonProperty("OrderManager_ShowDigitLength", "0").ToString();
                    // This conversion has no local catch, so a non-numeric property value jumps to
                    // the outer catch and skips the rest of Init.
                    Common.ShowDigitLength = Convert.ToInt32(str_digit);
                }
                else 
                {
                    // A global value that is not an integer, e.g. "2.5", makes Convert.ToInt32
                    // throw and falls back to 1 digit with a log entry.
                    try
                    {
                        Common.ShowDigitLength = Convert.ToInt32(app_AvgPriceShowDigitLength);
                    }
                    catch (Exception ex)
                    {
                        Common.ShowDigitLength = 1;

                        I4Framework.Func.SystemLogger(LogStatus.Normal, this, ex.Message
                                                                            + Environment.NewLine +
                                                                            ex.StackTrace);
                    }

                }

                // Both subscriptions are on objects shared by the whole application, so each
                // ToggleButtons instance adds its own handler.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                Application.Current.MainWindow.StateChanged += MainWindow_StateChanged;

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Normal, this, ex.Message
                                                                   + Environment.NewLine +
                                                                   ex.StackTrace);
            }
        }

        /// <summary>
        /// In WPF an owned window is minimized and hidden with its owner, so clearing Owner first
        /// lets each order window stay on screen while the main window is minimized; on any other
        /// state, including Maximized, they are re-owned by the main window.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            try
            {
                if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                {
                    // ToList snapshots the shared dictionary so its values can change while the
                    // loop runs without breaking the enumeration.
                    foreach (Window w in Common.dict_orderWin.Values.ToList())
                    {
                        w.Owner = null;
                        // Normal is forced in both branches, so an order window the user had
                        // minimized or maximized is reset each time the main window changes state.
                        w.WindowState = WindowState.Normal;
                        w.Show();
                    }
                }
                else
                {
                    foreach (Window w in Common.dict_orderWin.Values.ToList())
                    {
                        w.Owner = Application.Current.MainWindow;
                        w.WindowState = WindowState.Normal;
                        w.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Normal, this, ex.Message
                                                                   + Environment.NewLine +
                                                                   ex.StackTrace);
            }
        }

        /// <summary>
        /// Only terminating exceptions are logged, with the exception object and flag at Debug
        /// level; non-terminating ones pass without a log entry.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                if (e.IsTerminating)
                {
                    I4Framework.Func.SystemLogger(LogStatus.Debug, this, string.Format("[CurrentDomain_UnhandledException] ExceptionObject={0} IsTerminating={1}", e.ExceptionObject, e.IsTerminating));
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Normal, this, ex.Message
                                                                   + Environment.NewLine +
                                                                   ex.StackTrace);
            }
        }

        /// <summary>
        /// Loaded can fire again each time the control re-enters the visual tree, so the TradeAPI
        /// check runs on every load while the layout setup is guarded by isFirstLoad.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (TradeAPI == null)
                {
                    // The new thread only posts ConnectTradeAPI back to this control's dispatcher
                    // at ContextIdle and then ends, so ConnectTradeAPI itself runs on the UI
                    // thread once pending higher-priority dispatcher work is done.
                    Thread t = new Thread(delegate () 
                    { 
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(ConnectTradeAPI)); 
                    

                    });
                    t.Start();
                
                }
                if (isFirstLoad == true)//execute only once
                {
                    // Cleared before the work below, so a failure in that work is not retried on a
                    // later load.
                    isFirstLoad = false;

                    if (this.Tag != null)
                    {
                        // Tag holds the product type as text, e.g. "2" gives 2; a non-numeric Tag
                        // makes int.Parse throw, which skips the splitter hookup and the row
                        // restore.
                        productType = int.Parse(this.Tag.ToString());
                    }

                    GridSplitter splitter2 = I4Framework.Prop.MainPage.FindName("splitter2") as GridSplitter;
                    if (splitter2 != null)
                    {
                        // Saving after each splitter drag is what gives RestoreGridRowSize
                        // proportions to reload next time.
                        splitter2.DragCompleted += new DragCompletedEventHandler(splitter_DragCompleted);
                    }
                    this.RestoreGridRowSize();

                    // The presence of DebugMode.txt in the app root is the only switch for the two
                    // test buttons; its content is not read.
                    if (File.Exists(I4Framework.Prop.AppRootPath + "DebugMode.txt"))
                    {
                        test_btn.Visibility = Visibility.Visible;
                        test_btn2.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Normal, this, ex.Message
                                                                    + Environment.NewLine +
                                                                    ex.StackTrace);
            }
        }

        /// <summary>
        /// Turns one query result into a page message: the name picks the message, and a result
        /// starting with ERROR in any letter case (ToUpper before StartsWith) selects the _Error
        /// variant. For most names a non-error result is a file path and is forwarded only if that
        /// file exists; e.g. QueryStatement with "error: timeout" sends
        /// OrderManager_QueryStatement_Error, while a path to an existing file is sent as
        /// OrderManager_QueryStatement.
        /// </summary>
        private void HandleGeneralQueryMessage(int index, string queryName, string resultString)
        {
            // Logged before the try; a null resultString concatenates as empty here but makes
            // ToUpper throw below, so a null result is logged and no message is sent.
            I4Framework.Func.SystemLogger(LogStatus.Debug, this, "[HandleGeneralQueryMessage] queryName=" + queryName + " resultString=" + resultString);
            try
            {
                if (queryName == "QueryRiskToday")
                {
                    if (resultString.ToUpper().StartsWith("ERROR"))
                        I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_QueryRiskToday_Error");
                    else
                    {
                        // A success result names a file; if the file is absent nothing is sent at
                        // all, neither success nor error.
                        if (File.Exists(resultString))
                            I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_QueryRiskToday");
                    }
                }
                else if (queryName == "QueryRiskHistory")
                {
                    if (resultString.ToUpper().StartsWith("ERROR"))
                        I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_QueryRiskHistory_Error");
                    else
                    {
                        if (File.Exists(resultString))
                            I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_QueryRiskHistory");
                    }
                }
                else if (queryName == "QueryHistoryOrder")
                {
                    if (resultString.ToUpper().StartsWith("ERROR"))
                        I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_QueryHistoryOrder_Error");
                    else
                    {
                        if (File.Exists(resultString))
                            I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_QueryHistoryOrder");
                    }
                }
                else if (queryName == "QueryHistoryFilled")
                {
                    if (resultString.ToUpper().StartsWith("ERROR"))
                        I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_QueryHistoryFilled_Error");
                    else
                    {
                        if (File.Exists(resultString))
                            I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_QueryHistoryFilled");
                    }
                }
                else if (queryName == "QueryStatement")
                {
                    if (resultString.ToUpper().StartsWith("ERROR"))
                        I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_QueryStatement_Error");
                    else
                    {
                        if (File.Exists(resultString))
                            I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_QueryStatement");
                    }
                }
                else if (queryName == "QueryDeliver")
                {
                    if (resultString.ToUpper().StartsWith("ERROR"))
                        I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_QueryDeliver_Error");
                    else
                    {
                        if (File.Exists(resultString))
                            I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_QueryDeliver");
                    }
                }
                else if (queryName == "QueryHoldLimit")
                {
                    if (resultString.ToUpper().StartsWith("ERROR"))
                        I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_QueryHoldLimit_Error");
                    else
                    {
                        if (File.Exists(resultString))
                            I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_QueryHoldLimit");
                    }
                }
                else if (queryName == "COVER_QTY")
                {
                    // COVER_QTY differs: a success result is forwarded without any file check, and
                    // an error is reported only when index is 1.
                    if (resultString.ToUpper().StartsWith("ERROR"))
                    {
                        if (index == 1)
                        {
                            I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_QueryCoverQty_Error");
                        }
                    }
                    else
                        I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_QueryCoverQty");
                }
                else if (queryName == "COVER_LOCK")
                {
                    // COVER_LOCK reports only failures; a successful result produces no message.
                    if (resultString.ToUpper().StartsWith("ERROR"))
                    {
                        I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_DoCoverLock_Error");
                    }
                }
                else if (queryName == "ExecEtfOptExercise")
                {
                    // Only errors with index 1 are reported; every other outcome is silent.
                    if (resultString.ToUpper().StartsWith("ERROR"))
                    {
                        if (index == 1)
                        {
                            I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_ExecEtfOptExercise_Error");
                        }
                    }
                }
                else if (queryName == "ExeAgreement")
                {
                    // ExeAgreement is the reverse: only non-error results are forwarded, as
                    // OrderManager_AutoExercise.
                    if (!resultString.ToUpper().StartsWith("ERROR"))
                    {
                        I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_AutoExercise");
                    }
                }
                else if (queryName == "QueryDerivativesMsg")
                {
                    // Both outcomes require index 1, and a success also requires the returned file
                    // to exist.
                    if (resultString.ToUpper().StartsWith("ERROR"))
                    {
                        if (index == 1)
                        {
                            I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_QueryDerivativesMsg_Error");
                        }
                    }
                    else
                    {
                        if (File.Exists(resultString))
                        {
                            if (index == 1)
                            {
                                I4Framework.Func.SendMessage(this, MessageType.PagetoPage, resultString, "OrderManager_QueryDerivativesMsg");
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Normal, this, ex.Message
                                                                    + Environment.NewLine +
                                                                    ex.StackTrace);
            }
        }

        /// <summary>
        /// Converts the returned object to a string with ToString, leaving null as null, and passes
        /// it on with the index unchanged; query names not listed here, COVER_LOCK among them, are
        /// ignored by this handler.
        /// </summary>
        private void TradeAPI_OnGeneralQueryReturn(int lIndex, string strQueryName, ref object varQueryResult)
        {
            try
            {
                I4Framework.Func.SystemLogger(LogStatus.Debug, this, "[TradeAPI_OnGeneralQueryReturn] strQueryName=" + strQueryName);
                if (strQueryName == "QueryRiskToday")
                {
                    string resultString = null;
                    if (varQueryResult != null)
                    {
                        resultString = varQueryResult.ToString();
                    }

                    HandleGeneralQueryMessage(lIndex, strQueryName, resultString);
                }
                else if (strQueryName == "QueryRiskHistory")
                {
                    string resultString = null;
                    if (varQueryResult != null)
                    {
                                resultString = varQueryResult.ToString();
                    }

                    HandleGeneralQueryMessage(lIndex, strQueryName, resultString);
                }
                else if (strQueryName == "QueryHistoryOrder")
                {
                    string resultString = null;
                    if (varQueryResult != null)
                    {
                                resultString = varQueryResult.ToString();
                    }

                    HandleGeneralQueryMessage(lIndex, strQueryName, resultString);
                }
                else if (strQueryName == "QueryHistoryFilled")
                {
                    string resultString = null;
                    if (varQueryResult != null)
                    {
                                resultString = varQueryResult.ToString();
                    }

                    HandleGeneralQueryMessage(lIndex, strQueryName, resultString);
                }
                else if (strQueryName == "QueryStatement")
                {
                    string resultString = null;
                    if (varQueryResult != null)
                    {
                                resultString = varQueryResult.ToString();
                    }

                    HandleGeneralQueryMessage(lIndex, strQueryName, resultString);
                }
                else if (strQueryName == "QueryDeliver")
                {
                    string resultString = null;
                    if (varQueryResult != null)
                    {
                                resultString = varQueryResult.ToString();
                    }

                    HandleGeneralQueryMessage(lIndex, strQueryName, resultString);
                }
                else if (strQueryName == "QueryHoldLimit")
                {
                    string resultString = null;
                    if (varQueryResult != null)
                    {
                        resultString = varQueryResult.ToString();
                    }

                    HandleGeneralQueryMessage(lIndex, strQueryName, resultString);
                }
                else if (strQueryName == "COVER_QTY")
                {
                    string resultString = null;
                    if (varQueryResult != null)
                    {
                        resultString = varQueryResult.ToString();
                    }

                    HandleGeneralQueryMessage(lIndex, strQueryName, resultString);
                }
                else if (strQueryName == "ExecEtfOptExercise")
                {
                    string resultString = null;
                    if (varQueryResult != null)
                    {
                        resultString = varQueryResult.ToString();
                    }

                    HandleGeneralQueryMessage(lIndex, strQueryName, resultString);
                }
                else if (strQueryName == "ExeAgreement")
                {
                    string resultString = null;
                    if (varQueryResult != null)
                    {
                        resultString = varQueryResult.ToString();
                    }

                    HandleGeneralQueryMessage(lIndex, strQueryName, resultString);
                }
                else if (strQueryName == "QueryDerivativesMsg")
                {
                    string resultString = null;
                    if (varQueryResult != null)
                    {
                        resultString = varQueryResult.ToString();
                      
                    }
                    HandleGeneralQueryMessage(lIndex, strQueryName, resultString);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Normal, this, ex.Message
                                                                    + Environment.NewLine +
                                                                    ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles three topics: general query returns, converted the same way as in
        /// TradeAPI_OnGeneralQueryReturn with lParam as the index but for a shorter list of names,
        /// and two display settings that are stored in Common and pushed to every bound row.
        /// </summary>
        private void TradeAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            try
            {
                if (strTopic == "GENERAL.QUERY.RETURN")
                {
                        if (strParam == "QueryRiskToday")
                        {
                            string resultString = null;
                            if (pvParam != null)
                            {
                                        resultString = pvParam.ToString();
                            }

                            // Each result is also written to System.Diagnostics.Trace, which only
                            // reaches attached trace listeners.
                            System.Diagnostics.Trace.WriteLine(strTopic + " " + strParam + " " + resultString);
                            HandleGeneralQueryMessage(lParam, strParam, resultString);
                        }
                        else if (strParam == "QueryRiskHistory")
                        {
                            string resultString = null;
                            if (pvParam != null)
                            {
                                        resultString = pvParam.ToString();
                            }

                            System.Diagnostics.Trace.WriteLine(strTopic + " " + strParam + " " + resultString);
                            HandleGeneralQueryMessage(lParam, strParam, resultString);
                        }
                        else if (strParam == "QueryHistoryOrder")
                        {
                            string resultString = null;
                            if (pvParam != null)
                            {
                                        resultString = pvParam.ToString();
                            }

                            System.Diagnostics.Trace.WriteLine(strTopic + " " + strParam + " " + resultString);
                            HandleGeneralQueryMessage(lParam, strParam, resultString);
                        }
                        else if (strParam == "QueryHistoryFilled")
                        {
                            string resultString = null;
                            if (pvParam != null)
                            {
                                        resultString = pvParam.ToString();
                            }

                            System.Diagnostics.Trace.WriteLine(strTopic + " " + strParam + " " + resultString);
                            HandleGeneralQueryMessage(lParam, strParam, resultString);
                        }
                        else if (strParam == "QueryStatement")
                        {
                            string resultString = null;
                            if (pvParam != null)
                            {
                                        resultString = pvParam.ToString();
                            }

                            System.Diagnostics.Trace.WriteLine(strTopic + " " + strParam + " " + resultString);
                            HandleGeneralQueryMessage(lParam, strParam, resultString);
                        }
                        else if (strParam == "QueryDeliver")
                        {
                            string resultString = null;
                            if (pvParam != null)
                            {
                                        resultString = pvParam.ToString();
                            }

                            System.Diagnostics.Trace.WriteLine(strTopic + " " + strParam + " " + resultString);
                            HandleGeneralQueryMessage(lParam, strParam, resultString);
                        }
                        else if (strParam == "ExecEtfOptExercise")
                        {
                            string resultString = null;
                            if (pvParam != null)
                            {
                                resultString = pvParam.ToString();
                            }

                            System.Diagnostics.Trace.WriteLine(strTopic + " " + strParam + " " + resultString);
                            HandleGeneralQueryMessage(lParam, strParam, resultString);
                        }
                }
                else if (strTopic == "App_AvgPriceShowDigitLength")
                {
                    // strParam holds the new digit count; an unparsable value falls back to 1, the
                    // same fallback Init uses.
                    string value = strParam;
                    try
                    {
                        Common.ShowDigitLength = Convert.ToInt32(value);

                    }
                    catch (Exception ex)
                    {
                        Common.ShowDigitLength = 1;
                        I4Framework.Func.SystemLogger(LogStatus.Normal, this, ex.Message
                                                                            + Environment.NewLine +
                                                                            ex.StackTrace);
                    }
                    // Each list is locked while it is walked so NotifyAvgPrice reaches every row
                    // present; other code taking the same lock cannot add or remove rows mid-loop.
                    lock (Common.positionDatas)
                    {
                        for (int i = 0; i < Common.positionDatas.Count; i++)
                        {

                            Common.positionDatas[i].NotifyAvgPrice();
                        }
                    }
                    lock (Common.positionDatas2)
                    {
                        for (int i = 0; i < Common.positionDatas2.Count; i++)
                        {

                            Common.positionDatas2[i].NotifyAvgPrice();
                        }
                    }
                }
                else if (strTopic == "App_MarginIsInteger")
                {
                    // The value is stored as the raw string with no check, then every position,
                    // closed-position and margin row is told to re-raise all its properties so
                    // bound cells reformat.
                    try
                    {
                        string value = strParam;

                        Common.isDecimal  = value ;
                        lock (Common.positionDatas)
                        {

                            for (int i = 0; i < Common.positionDatas.Count; i++)
                            {

                                Common.positionDatas[i].NotifyAll();
                            }
                        }
                        lock (Common.positionDatas2)
                        {
                            for (int i = 0; i < Common.positionDatas2.Count; i++)
                            {

                                Common.positionDatas2[i].NotifyAll();
                            }
                        }
                        lock (Common.closedPositionSummary)
                        {
                            for (int i = 0; i < Common.closedPositionSummary.Count; i++)
                            {

                                Common.closedPositionSummary[i].NotifyAll();
                            }
                        }
                        lock (Common.closedPositionDatas)
                        {
                            for (int i = 0; i < Common.closedPositionDatas.Count; i++)
                            {

                                Common.closedPositionDatas[i].NotifyAll();
                            }
                        }
                        // dict_marginData is enumerated under its own lock, since adding or
                        // removing keys during a foreach would throw; the lock keeps other holders
                        // of it from doing so.
                        lock (Common.dict_marginData)
                        {

                            foreach (KeyValuePair<string, MarginData> kv in Common.dict_marginData)
                            {
                                kv.Value.NotifyAll();
                            }
                        }


                        // The two summary rows are single objects, notified after the lists and
                        // without a lock.
                        Common.SummarginData.NotifyAll();
                        Common.SumPositionData.NotifyAll();
                       
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(LogStatus.Normal, this, ex.Message
                                                                           + Environment.NewLine +
                                                                           ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Normal, this, ex.Message
                                                                    + Environment.NewLine +
                                                                    ex.StackTrace);
            }
        }

        private void splitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            SaveGridRowSize();
        }

        /// <summary>
        /// Stores the current pixel heights of rows 1 and 2 as "top,bottom"; RestoreGridRowSize
        /// reuses them as star weights, so only their ratio matters: 300 and 150 pixels are saved
        /// as "300,150" and restored as 300* and 150*, a 2:1 split at any window size.
        /// </summary>
        private void SaveGridRowSize()
        {
            try
            {
                Grid MainGrid = I4Framework.Prop.MainPage.FindName("OM_MainGrid") as Grid;

                double topHeightRatio;
                double bottomHeightRatio;
                if (MainGrid != null)
                {
                    // ActualHeight is 0 before layout, so the values are meaningful only once the
                    // grid has been measured, as after a splitter drag.
                    topHeightRatio = MainGrid.RowDefinitions[1].ActualHeight;
                    bottomHeightRatio = MainGrid.RowDefinitions[2].ActualHeight;

                    I4Framework.Func.SetAppCommonProperty("OrderManager_RowHeightRatio", topHeightRatio + "," + bottomHeightRatio);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Normal, this, ex.Message
                                                                    + Environment.NewLine +
                                                                    ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the saved pair to rows 1 and 2 of OM_MainGrid; with no saved value the default
        /// "1,1" gives an even split.
        /// </summary>
        private void RestoreGridRowSize()
        {
            try
            {
                string RowHeightRatio = I4Framework.Func.GetAppCommonProperty("OrderManager_RowHeightRatio", "1,1").ToString();
                // A stored value without a comma leaves s with one element, so s[1] throws and the
                // catch leaves both rows unchanged.
                string[] s = RowHeightRatio.Split(',');

                Grid MainGrid = I4Framework.Prop.MainPage.FindName("OM_MainGrid") as Grid;

                if (MainGrid != null)
                {
                    double top = 1;
                    double bottom = 1;
                    // TryParse writes 0 to its out variable on failure, replacing the preset 1, so
                    // an unparsable part gives that row zero star weight.
                    double.TryParse(s[0], out top);
                    double.TryParse(s[1], out bottom);
                    MainGrid.RowDefinitions[1].Height = new GridLength(top, GridUnitType.Star);
                    MainGrid.RowDefinitions[2].Height = new GridLength(bottom, GridUnitType.Star);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Normal, this, ex.Message
                                                                    + Environment.NewLine +
                                                                    ex.StackTrace);
            }
        }
        private void SendTotalPLToMargin(string broker_acc)
        {
            try
            {
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Normal, this, ex.Message
                                                                    + Environment.NewLine +
                                                                    ex.StackTrace);
            }
        }

        private void TradeAPI_OnInstrumentInfoUpdate()
        {
            try
            {
                I4Framework.Func.SystemLogger(LogStatus.Debug, this, "[TradeAPI_OnInstrumentInfoUpdate]");

                foreach (PositionData d in Common.list_all_position.ToList())
                {
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Normal, this, ex.Message
                                                                    + Environment.NewLine +
                                                                    ex.StackTrace);
            }
        }

        /// <summary>
        /// Sorts account updates by dataType into two background paths: the listed types are queued
        /// whole for the shared account-update worker, while type 7 queues only the account mask
        /// for this instance's position worker.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            try
            {
                if (dataType == 31 || dataType == 1 || dataType == 9 || dataType == 21 ||
                    dataType == 12 || dataType == 2 || dataType == 15 || dataType == 32 ||
                    dataType == 10 || dataType == 6 || dataType == 8)
                {
                    //改變event執行緒
                    OnAccountUpdateStruct _st = new OnAccountUpdateStruct();
                    // The struct copies all three arguments so the worker sees this update's
                    // values after the callback has returned.
                    _st.dataType = dataType;
                    _st.AccMask = AccMask;
                    _st.itemCount = itemCount;
                    this.onAccountUpdateQueue.Enqueue(_st);
                    // worker_OnAccountUpdate is static, so one worker serves every instance: the
                    // first update creates and starts it, and later ones only Resume it after
                    // enqueueing.
                    if (ToggleButtons.worker_OnAccountUpdate == null)
                    {
                        ToggleButtons.worker_OnAccountUpdate = new Worker_OnAccountUpdate();
                        ToggleButtons.worker_OnAccountUpdate.Start();
                    }
                    else
                    {
                        ToggleButtons.worker_OnAccountUpdate.Resume();
                    }

                }
                else if (dataType == 10 || dataType == 7)
                {
                    try
                    {
                        // Keeps only the latest item count per account mask; a repeated mask
                        // overwrites its earlier count.
                        dict_position_accMask_itemCount[AccMask] = itemCount;
                        I4Framework.Func.SendMessage(this, MessageType.PagetoPage, 0, "OrderManager_ShowPositionCOMErrorMsg");
                        // Logged at Debug when the mask is in the static list_showLoading_position
                        // list or the update reports zero or fewer items.
                        if (ToggleButtons.list_showLoading_position.Contains(AccMask) || itemCount <= 0)
                        {
                            I4Framework.Func.SystemLogger(LogStatus.Debug, this, ".............ACCOUNT_DATA_TYPE_REALTIME_POSITION itemCount=" + itemCount + " AccMash=" + AccMask);
                        }
                        // An empty mask stops here: the count is recorded and the message sent,
                        // but no position refresh is queued.
                        if (AccMask == "")
                        {
                            return;
                        }
                        try
                        {
                                // Contains scans a snapshot of the queue, so an account already
                                // waiting is not queued twice: updates for A, A, B that arrive
                                // before the worker drains leave a queue of A, B.
                                if (!realTimePositionQueue.Contains(AccMask))
                                {
                                    realTimePositionQueue.Enqueue(AccMask);
                                    // The worker is created and started for the first queued
                                    // account and only resumed afterwards, and this happens only
                                    // when a new mask was actually enqueued.
                                    if (worker_position == null)
                                    {
                                        worker_position = new Worker_Position();
                                        worker_position.Start();
                                    }
                                    else
                                    {
                                        worker_position.Resume();
                                    }
                                }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(LogStatus.Normal, this, ex.Message
                                                                                + Environment.NewLine +
                                                                                ex.StackTrace);
                        }
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(LogStatus.Normal, this, ex.Message
                                                                        + Environment.NewLine +
                                                                        ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Normal, this, ex.Message
                                                                    + Environment.NewLine +
                                                                    ex.StackTrace);
            }
        }
    }
}
