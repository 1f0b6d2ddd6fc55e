/*
 * Turns one JSON notification string into user-facing output: a tray popup, an announcement entry,
 * a sound, a dialog, or an account action such as a reconnect, a password reset, an account
 * deletion or a shutdown. DequeueCommandMsg parses the text into a JObject and reads MsgType, plus
 * MsgCode for every type except announcements. It then builds the message string in stages: an
 * account prefix, then a body chosen by type and code, then a label. Branches that act rather than
 * inform return early, so no popup follows them. Work that touches windows is queued on the WPF
 * dispatcher, and the method reads settings, resources and lookup tables shared across
 * MainContent.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace APPManager
{
    public partial class MainContent
    {
        /// <summary>
        /// Every failure inside is caught by the outer handler and logged, so a bad message never
        /// reaches the caller; it is simply dropped. Settings come back from I4Framework as
        /// strings, so each switch compares against values such as "0" and "1". An absent setting
        /// takes the default passed to the getter, which is "0" for every setting read here.
        /// </summary>
        private void DequeueCommandMsg(string MsgString)
        {
            try
            {
                #region TCore名稱
                // The tray title comes from a persisted global value keyed "TCoreName", with the
                // default given here when nothing is stored. In a session whose type is "SIM" in
                // any letter case, a localized suffix is appended, so simulated and live sessions
                // can be told apart in the popup title.
                string TCoreName_Id = "TCoreName";
                string TCoreName_Value = "TCore";
                string TCoreName = I4Framework.Func.GetAppGlobalPermanentData(TCoreName_Id, TCoreName_Value);
                if (Common.SessionType.ToUpper() == "SIM")
                {
                    TCoreName += I4Framework.Func.GetResource("TCoreLogin.k042", "(SIM)").ToString();
                }
                #endregion

                // Called without a target type, the deserializer returns a JToken or null. Only a
                // null result reaches the plain-string branch at the end. Text that is not JSON at
                // all throws here and ends in the outer catch.
                object parsedMsg = JsonConvert.DeserializeObject(MsgString);
                if (parsedMsg != null)
                {
                    JObject jo = parsedMsg as JObject;
                    // A message with no MsgType key is ignored entirely: nothing is shown and
                    // nothing is logged.
                    if (jo["MsgType"] != null)
                    {
                        // A non-numeric MsgType makes int.Parse throw, which sends the message to
                        // the outer catch. MsgCode stays 0 for announcements, because their branch
                        // never reads it. For every other type, date, time and IsToday keep the
                        // defaults set here, and they are still passed to the tray call at the
                        // end.
                        int MsgType = int.Parse(jo["MsgType"].ToString());
                        int MsgCode = 0;
                        string date = "";
                        string time = "";
                        bool IsToday = true;

                        #region 系統訊息
                        // MsgType 5 is an announcement. Its date and time come from the annDate
                        // and annTime fields, not from the clock.
                        if (MsgType == 5)
                        {
                            if (jo["annDate"] != null)
                            {
                                date = jo["annDate"].ToString();
                            }
                            if (jo["annTime"] != null)
                            {
                                time = jo["annTime"].ToString();
                            }
                            else
                            {
                                time = "";
                            }
                            // The today check runs on the raw date before it is reformatted, so it
                            // compares the original yyyyMMdd text. A missing annDate leaves date
                            // empty, which never equals today, so such an announcement is flagged
                            // as not today.
                            if (date != DateTime.Now.ToString("yyyyMMdd"))
                            {
                                IsToday = false;
                            }
                            // Formatting happens only when a time exists. With no time, date also
                            // stays in its raw yyyyMMdd form.
                            if (!string.IsNullOrEmpty(time))
                            {
                                // PadLeft restores a leading zero lost by numeric encoding:
                                // "93005" becomes "093005" and then "09:30:05". After padding the
                                // length is always at least six, so the time length check below
                                // always passes. The date check still guards against a short
                                // annDate.
                                time = time.PadLeft(6, '0');
                                if (date.Length >= 8)
                                {
                                    // In a yyyyMMdd string, characters 4 to 7 are the month and
                                    // day. The year is dropped, and the result takes the form
                                    // MM/dd.
                                    date = date.Substring(4, 2) + "/" + date.Substring(6, 2);
                                }
                                if (time.Length >= 6)
                                {
                                    time = time.Substring(0, 2) + ":" + time.Substring(2, 2) + ":" + time.Substring(4, 2);
                                }
                            }
                        }
                        #endregion
                        else//其他
                        {
                            if (jo["MsgCode"] == null)//TC核心消息
                            {
                                return;
                            }
                            // A non-numeric MsgCode throws here and is handled by the outer catch.
                            MsgCode = int.Parse(jo["MsgCode"].ToString());
                        }

                        // Each optional field defaults to an empty string when its key is missing,
                        // so later concatenations never see null. Title and text are trimmed,
                        // while broker, login, account, side and quantity are kept exactly as
                        // sent.
                        string MsgTitle = "";
                        if (jo["MsgTitle"] != null)
                        {
                            MsgTitle = jo["MsgTitle"].ToString().Trim();
                        }

                        string MsgText = "";
                        if (jo["MsgText"] != null)
                        {
                            MsgText = jo["MsgText"].ToString().Trim();
                        }
                        string BrokerName = "";
                        if (jo["BrokerName"] != null)
                        {
                            BrokerName = jo["BrokerName"].ToString();
                        }
                        string LoginID = "";
                        if (jo["LoginID"] != null)
                        {
                            LoginID = jo["LoginID"].ToString();
                        }
                        string Account = "";
                        if (jo["Account"] != null)
                        {
                            Account = jo["Account"].ToString();
                        }
                        string Side = "";
                        if (jo["Side"] != null)
                        {
                            Side = jo["Side"].ToString();
                        }
                        string OrderQty = "";
                        if (jo["OrderQty"] != null)
                        {
                            OrderQty = jo["OrderQty"].ToString();
                        }

                        #region 錯誤訊息
                        // ErrorCode_int stays 0 when the field is absent or is not an integer,
                        // because TryParse writes 0 when it fails. The integer is used only for
                        // the order-failure note.
                        string ErrorCode = "";
                        if (jo["ErrorCode"] != null)
                        {
                            ErrorCode = jo["ErrorCode"].ToString();
                        }
                        int ErrorCode_int = 0;
                        int.TryParse(ErrorCode, out ErrorCode_int);
                        #endregion

                        string URL = "";
                        if (jo["URL"] != null)
                        {
                            URL = jo["URL"].ToString();
                        }
                        #region 帳號和API系列號
                        // The prefix lists whichever of broker, login and account are present,
                        // each followed by a space. With broker "B", login "L" and no account, it
                        // is "B L ". Later branches append to it, except announcements, which
                        // replace it.
                        string msg = "";
                        if (BrokerName != "")
                        {
                            msg += BrokerName + " ";
                        }
                        if (LoginID != "")
                        {
                            msg += LoginID + " ";
                        }
                        if (Account != "")
                        {
                            msg += Account + " ";
                        }
                        #endregion

                        // Popups default to on. Only user alert settings for specific order events
                        // turn this flag off. Branches that must show nothing return before the
                        // popup instead of clearing the flag.
                        bool PopupNotification = true;
                        #region MsgType = 2
                        // Connection events of type 2 may trigger account actions before any
                        // message text is built. Code -263 always returns after its handling,
                        // whichever reconnect setting applies, so it never produces a tray popup.
                        if (MsgType == 2)
                        {
                            if (MsgCode == -263)
                            {
                                string BrokerID = "";
                                // BrokerID is read only for this code. broker_name is looked up in
                                // the broker table and stays empty when the ID is unknown; in that
                                // case the dialog text starts with a space and shows only the
                                // login ID.
                                if (jo["BrokerID"] != null)
                                {
                                    BrokerID = jo["BrokerID"].ToString();
                                }
                                string broker_name = "";
                                if (SystemManager.TradeAccount.dict_broker_name.ContainsKey(BrokerID))
                                {
                                    broker_name = SystemManager.TradeAccount.dict_broker_name[BrokerID];
                                }

                                // This switch reads global permanent data, unlike the alert
                                // switches further down. "-1" does nothing, "1" reconnects at
                                // once, and "0", which is also the default when unset, asks the
                                // user. Any other value falls through to the return below with no
                                // action taken.
                                string TradeErrorAutoReconnect = I4Framework.Func.GetAppGlobalPermanentData("TradeErrorAutoReconnect", "0");
                                I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, this, "斷線重連 TradeErrorAutoReconnect=" + TradeErrorAutoReconnect);
                                if (TradeErrorAutoReconnect == "-1")
                                //無動作
                                {
                                    return;
                                }
                                else if (TradeErrorAutoReconnect == "1")
                                //自動重連
                                {
                                    // The automatic reconnect is called directly on the thread
                                    // running this method, not through the dispatcher.
                                    SystemManager.ConnectionWindow.self.DisconnectAndConnect(BrokerID, LoginID);
                                }
                                else if (TradeErrorAutoReconnect == "0")
                                //詢問重連
                                {
                                    // Asking needs a modal window, so the question is queued on
                                    // the UI dispatcher. This method returns without waiting for
                                    // the answer.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate()
                                    {
                                        try
                                        {
                                            I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, this, "詢問是否 斷線重連 " + BrokerID + " " + LoginID);

                                            DialogWindow dialog = new DialogWindow(78, true, "", broker_name + " " + LoginID);
                                            try
                                            {
                                                // The main window becomes the dialog's owner only
                                                // when DoNotShowMainWindow is not "1" and the main
                                                // window has loaded. With window postfix "4", the
                                                // dialog is centred on the screen. If setting either
                                                // of these throws, the fallback centres the dialog
                                                // and gives it a taskbar button, so it stays
                                                // reachable without an owner.
                                                if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                                                {
                                                    dialog.Owner = Application.Current.MainWindow;
                                                }
                                                if (MainWindowPostfix == "4")
                                                {
                                                    dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                dialog.ShowInTaskbar = true;
                                            }
                                            // Topmost keeps the question in front. ShowDialog
                                            // blocks this dispatcher callback until the window
                                            // closes. Only DialogResult true reconnects; closing
                                            // or cancelling just logs the refusal with broker and
                                            // login.
                                            dialog.Topmost = true;
                                            dialog.ShowDialog();
                                            if (dialog.DialogResult == true)
                                            {
                                                SystemManager.ConnectionWindow.self.DisconnectAndConnect(BrokerID, LoginID);
                                            }
                                            else
                                            {
                                                I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, this, "斷線重連 取消 " + BrokerID + " " + LoginID);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));
                                }
                                return;
                            }
                            else if (MsgCode == -202 || MsgCode == -208)
                            {
                                // For codes -202 and -208, the matching account's password is
                                // reset through the trade API and cleared in memory. Where
                                // accounts are kept depends on the layout: postfix "4" keeps them
                                // in the connection window's two lists, and other layouts in the
                                // two account panels. Neither code returns, so both continue to
                                // the generic event text and still pop up.
                                if (MainWindowPostfix == "4")
                                {
                                    foreach (var connData in SystemManager.ConnectionWindow.connDatas)
                                    {
                                        // A match needs the exact login ID and a stored broker
                                        // name that contains the message's broker name, so an
                                        // empty BrokerName matches any broker. Only the first
                                        // match in this list is handled, because of the break.
                                        if (connData.InventorID == LoginID && connData.BrokerName.Contains(BrokerName))
                                        {
                                            // The reset call is queued on the dispatcher, while
                                            // the stored credentials below are cleared at once on
                                            // the current thread. The queued call reads only the
                                            // broker and investor IDs, so clearing first does not
                                            // change what it sends.
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate()
                                            {
                                                try
                                                {
                                                    // A selected broker ID takes priority over the
                                                    // configured one. A comma-separated value keeps only
                                                    // its first entry, so "A,B" becomes "A". A comma at
                                                    // index 0 is left unsplit, because the test is
                                                    // IndexOf > 0.
                                                    string BrokerID = connData.SelectBrokerID;
                                                    if (string.IsNullOrEmpty(connData.SelectBrokerID))
                                                    {
                                                        BrokerID = connData.BrokerID;
                                                    }
                                                    if (BrokerID.IndexOf(",") > 0)
                                                    {
                                                        BrokerID = BrokerID.Split(new char[] { ',' })[0];
                                                    }
                                                    TradeAccountAPI.ResetAccountPassword(BrokerID, connData.InventorID);
                                                    I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, this, "ResetAccountPassword BrokerID=" + connData.BrokerID + " SelectBrokerID=" + connData.SelectBrokerID + " InventorID=" + connData.InventorID);
                                                }
                                                catch (Exception ex)
                                                {
                                                    I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                }
                                            }));
                                            // The trade and quote passwords and the quote login ID
                                            // are blanked in the matched entry, so the rejected
                                            // values are no longer held in the list.
                                            connData.Password = "";
                                            connData.Password_Quote = "";
                                            connData.InventorID_Quote = "";
                                            break;
                                        }
                                    }
                                    // The same match, reset and clearing are repeated on the login
                                    // list. Each list therefore handles at most one matching
                                    // entry, independently of the other.
                                    foreach (var connData in SystemManager.ConnectionWindow.connDatas_login)
                                    {
                                        if (connData.InventorID == LoginID && connData.BrokerName.Contains(BrokerName))
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate()
                                            {
                                                try
                                                {
                                                    string BrokerID = connData.SelectBrokerID;
                                                    if (string.IsNullOrEmpty(connData.SelectBrokerID))
                                                    {
                                                        BrokerID = connData.BrokerID;
                                                    }
                                                    if (BrokerID.IndexOf(",") > 0)
                                                    {
                                                        BrokerID = BrokerID.Split(new char[] { ',' })[0];
                                                    }
                                                    TradeAccountAPI.ResetAccountPassword(BrokerID, connData.InventorID);
                                                    I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, this, "ResetAccountPassword BrokerID=" + connData.BrokerID + " SelectBrokerID=" + connData.SelectBrokerID + " InventorID=" + connData.InventorID);
                                                }
                                                catch (Exception ex)
                                                {
                                                    I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                }
                                            }));
                                            connData.Password = "";
                                            connData.Password_Quote = "";
                                            connData.InventorID_Quote = "";
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // In other layouts the accounts are children of UI panels, so
                                    // the whole search runs inside the dispatcher callback rather
                                    // than only the API call.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate()
                                    {
                                        try
                                        {
                                            foreach (SystemManager.AccountListItem item in SystemManager.TradeAccount.self.stackPanel1.Children)
                                            {
                                                if (item.brokerName.Contains(BrokerName) && item.account == LoginID)
                                                {
                                                    // Here the reset and the password clearing both run
                                                    // on the dispatcher thread, in that order. Each
                                                    // panel handles at most one item whose broker name
                                                    // contains BrokerName and whose account equals
                                                    // LoginID.
                                                    TradeAccountAPI.ResetAccountPassword(item.brokerID, item.account);
                                                    I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, this, "ResetAccountPassword BrokerID=" + item.brokerID + " InventorID=" + item.account);
                                                    item.password = "";
                                                    break;
                                                }
                                            }
                                            foreach (SystemManager.AccountListItem item in SystemManager.TradeAccount.self.stackPanel2.Children)
                                            {
                                                if (item.brokerName.Contains(BrokerName) && item.account == LoginID)
                                                {
                                                    TradeAccountAPI.ResetAccountPassword(item.brokerID, item.account);
                                                    I4Framework.Func.SystemLogger(Define.LogStatus.DEBUG, this, "ResetAccountPassword BrokerID=" + item.brokerID + " InventorID=" + item.account);
                                                    item.password = "";
                                                    break;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));
                                }
                            }
                        }
                        #endregion

                        #region 交易執行訊息
                        // Announcements replace the whole message with their own text, which drops
                        // the account prefix. The verbatim pattern is the four characters
                        // backslash, r, backslash, n, so escaped line breaks sent as plain text
                        // become real ones.
                        if (MsgType == 5)
                        {
                            msg = MsgText.Replace(@"\r\n", Environment.NewLine);
                        }
                        else if (MsgType == 6)
                        {
                            // MsgType 6 is an order event. MsgCode 1 to 6 each build a different
                            // status line and use their own alert settings. Any other code leaves
                            // msg as the bare account prefix, which still pops up.
                            string Symbol = "";
                            if (jo["Symbol"] != null)
                            {
                                Symbol = jo["Symbol"].ToString();
                            }
                            string SymbolA = "";
                            if (jo["SymbolA"] != null)
                            {
                                SymbolA = jo["SymbolA"].ToString();
                            }
                            string SymbolB = "";
                            if (jo["SymbolB"] != null)
                            {
                                SymbolB = jo["SymbolB"].ToString();
                            }
                            string AvgPrice = "";
                            if (jo["AvgPrice"] != null)
                            {
                                AvgPrice = jo["AvgPrice"].ToString();
                            }
                            string MultAvgPrice = "";
                            // The average price arrives as an integer and is turned into display
                            // text by the quote utilities, but only when AvgPrice is present. A
                            // non-numeric value leaves L_Price at 0, which is still formatted.
                            // long.MinValue yields an empty price instead.
                            if (AvgPrice != "")
                            {
                                long L_Price = 0;
                                long.TryParse(AvgPrice, out L_Price);

                                #region TickSize
                                // Tick sizes are cached per symbol in dict_symbol_tickSize. On a
                                // miss, the main quote API is asked first, and the advanced quote
                                // API only when the main one is not connected. Empty answers are
                                // not cached, so the lookup is tried again on the next message.
                                string TickSize = "";
                                if (dict_symbol_tickSize.ContainsKey(Symbol))
                                {
                                    TickSize = dict_symbol_tickSize[Symbol];
                                }
                                else
                                {
                                    if (quoteAPI_connected)
                                    {
                                        TickSize = TCoreAPI.Util.GetInstrumentInfo(Symbol).TickSize;
                                    }
                                    else if (quoteAdvAPI_connected)
                                    {
                                        TickSize = QuoteAdvAPI.GetInstrumentInfo("2", Symbol);
                                    }
                                    if (!string.IsNullOrEmpty(TickSize))
                                    {
                                        dict_symbol_tickSize[Symbol] = TickSize;
                                    }
                                }
                                // The tick size, which may be empty, is written to the trace
                                // listeners together with the symbol.
                                System.Diagnostics.Trace.WriteLine(Symbol + " TickSize=" + TickSize);
                                int decimalPlace = -1;
                                decimal n;
                                // The number of decimals in the tick size sets the precision
                                // passed to ConvertToDisplay2. For "0.25", s is "0.25" and the dot
                                // is at index 1, so decimalPlace is 4 - 1 - 1 = 2 and the call
                                // receives 3. A missing or non-numeric tick size falls back to
                                // ConvertToDisplay with the symbol's own formatting.
                                if (decimal.TryParse(TickSize, out n))
                                {
                                    string s = n.ToString();
                                    decimalPlace = s.Length - s.IndexOf('.') - 1;
                                    MultAvgPrice = (L_Price == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay2(Symbol, L_Price, true, decimalPlace + 1));
                                }
                                else
                                {
                                    MultAvgPrice = (L_Price == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(Symbol, L_Price));
                                }
                                #endregion
                            }
                            string CumQty = "";
                            if (jo["CumQty"] != null)
                            {
                                CumQty = jo["CumQty"].ToString();
                            }
                            string ExecType = "";
                            if (jo["ExecType"] != null)
                            {
                                ExecType = jo["ExecType"].ToString();
                            }
                            string ExecTypeText = "";
                            if (jo["ExecTypeText"] != null)
                            {
                                ExecTypeText = jo["ExecTypeText"].ToString();
                            }
                            string OrderID = "";
                            if (jo["OrderID"] != null)
                            {
                                OrderID = jo["OrderID"].ToString();
                            }
                            string ReportID = "";
                            if (jo["ReportID"] != null)
                            {
                                ReportID = jo["ReportID"].ToString();
                            }
                            string OrderType = "";
                            if (jo["OrderType"] != null)
                            {
                                OrderType = jo["OrderType"].ToString();
                            }
                            // OrderType becomes an integer, 0 when absent or invalid. It is used
                            // for the order-type text, and in the no-reply messages it chooses
                            // between the filled and the plain timeout wording.
                            int type_int_temp = 0;
                            int.TryParse(OrderType, out type_int_temp);
                            string Spread = "";
                            if (jo["Spread"] != null)
                            {
                                Spread = jo["Spread"].ToString();
                            }
                            // A symbol containing "^" is treated as a spread: its title is the
                            // spread-type text followed by both legs joined with " & ". A plain
                            // symbol shows its own name. Names are resolved only while the quote
                            // API is connected; otherwise the raw codes are shown.
                            string SymbolText = "";
                            if (Symbol != "")
                            {
                                if (Symbol.Contains("^"))
                                {
                                    string SpreadTypeText = "";
                                    // The third dot-separated part refines the spread-type
                                    // resource key. For "A.B.C^D" that part is "C^D", giving
                                    // "TCoreAPI.SpreadType.k" + Spread + ".C^D". When that key
                                    // yields nothing, or the symbol has fewer than three parts,
                                    // the key without the suffix is tried.
                                    string[] spList = Symbol.Split('.');
                                    if (spList.Length >= 3)
                                    {
                                        string _eid = spList[2];
                                        SpreadTypeText = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + Spread + "." + _eid, "").ToString();
                                    }
                                    if (SpreadTypeText == "")
                                    {
                                        SpreadTypeText = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + Spread, "").ToString();
                                    }
                                    string tempA = SymbolA;
                                    string tempB = SymbolB;
                                    if (quoteAPI_connected)
                                    {
                                        tempA = TCoreAPI.Util.GetSymbolName(SymbolA);
                                        tempB = TCoreAPI.Util.GetSymbolName(SymbolB);
                                    }
                                    SymbolText = SpreadTypeText + " " + tempA + " & " + tempB;
                                }
                                else
                                {
                                    SymbolText = Symbol;
                                    if (quoteAPI_connected)
                                    {
                                        SymbolText = TCoreAPI.Util.GetSymbolName(Symbol);
                                    }
                                }
                            }
                            // The quantity unit depends on the symbol prefix. "TC.S" symbols use
                            // one unit, or another when GetBondsType returns a non-empty value.
                            // "TC.F" and "TC.O" share a third unit, and any other symbol gets
                            // none.
                            string Qty_OrderOrder = "";
                            if (Symbol.StartsWith("TC.S"))
                            {
                                Qty_OrderOrder = I4Framework.Func.GetResource("APPM.k3124", " Qty").ToString();
                                if (TCoreAPI.Util.GetBondsType(Symbol) != "")
                                {
                                    Qty_OrderOrder = I4Framework.Func.GetResource("APPM.k3125", " Qty").ToString();
                                }
                            }
                            else if (Symbol.StartsWith("TC.F") || Symbol.StartsWith("TC.O"))
                            {
                                Qty_OrderOrder = I4Framework.Func.GetResource("APPM.k3110", " Qty").ToString();
                            }
                            // GetOrderTypeText receives the parsed integer, so an absent or
                            // invalid OrderType is shown as type 0.
                            string TypeText = TCoreAPI.Util.GetOrderTypeText(type_int_temp);
                            if (MsgCode == 1)//報價，全部成交 
                            {
                                // Alert switches are read from common properties rather than
                                // global permanent data. A complete fill (ExecType "3") is kept
                                // out of the popup when AlertAllCum is "0", but partial fills
                                // still pop up.
                                string AlertAllCum = I4Framework.Func.GetAppCommonProperty("AlertAllCum", "0").ToString();
                                if (ExecType == "3" && AlertAllCum == "0")
                                {
                                    PopupNotification = false;
                                }
                                // The body is one line per field, each made of a localized label,
                                // a full-width colon and a value. Side "1" and "2" map to the buy
                                // and sell texts, and any other side maps to nothing. The contract
                                // and order lines are built the same way in every order event
                                // below.
                                msg += Environment.NewLine
                                    + I4Framework.Func.GetResource("APPM.k3105", "Contract").ToString() + "：" + SymbolText + Environment.NewLine
                                    + I4Framework.Func.GetResource("APPM.k3106", "Order").ToString() + "：" + (Side == "1" ? I4Framework.Func.GetResource("APPM.k3107", "Buy").ToString() : Side == "2" ? I4Framework.Func.GetResource("APPM.k3108", "Sell").ToString() : "") + " " + TypeText + I4Framework.Func.GetResource("APPM.k3109", "") + " " + OrderQty + Qty_OrderOrder + Environment.NewLine
                                    + I4Framework.Func.GetResource("APPM.k3111", "Status").ToString() + "：" + (ExecType == "3" ? I4Framework.Func.GetResource("APPM.k3112", "All filled") : I4Framework.Func.GetResource("APPM.k3113", "Partial filled")) + Environment.NewLine
                                    + I4Framework.Func.GetResource("APPM.k3114", "Filled").ToString() + "：" + CumQty + Qty_OrderOrder + Environment.NewLine
                                    + I4Framework.Func.GetResource("APPM.k3115", "Avg Price").ToString() + "：" + MultAvgPrice;
                                #region 成交聲音
                                // The fill sound does not depend on the popup setting. It plays
                                // for complete fills whenever AlertAllCumSound is "1", even when
                                // the popup is suppressed.
                                if (I4Framework.Func.GetAppCommonProperty("AlertAllCumSound", "0").ToString() == "1" && ExecType == "3")
                                {
                                    // The sound file lives under the culture folder and is skipped
                                    // when it does not exist. The player is created once, keeps
                                    // the path from its first creation, and is reused. Play does
                                    // not block, and a failure is logged without stopping the
                                    // message.
                                    string file_path = I4Framework.Prop.AppCulturePath + "alert_ordercum.wav";
                                    if (File.Exists(file_path))
                                    {
                                        try
                                        {
                                            if (soundPlayer_ordercum == null)
                                            {
                                                soundPlayer_ordercum = new System.Media.SoundPlayer(file_path);
                                            }
                                            soundPlayer_ordercum.Play();
                                        }
                                        catch (Exception ex)
                                        {
                                            I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                }
                                #endregion
                            }
                            else if (MsgCode == 2)//委託失敗 
                            {
                                // Order failures pop up only when AlertOrderFail is not "0".
                                // ExecType "12" picks the edit/delete failure status instead of
                                // the plain failure status. The note is derived from ExecTypeText
                                // together with the numeric ErrorCode.
                                if (I4Framework.Func.GetAppCommonProperty("AlertOrderFail", "0").ToString() == "0")
                                {
                                    PopupNotification = false;
                                }
                                msg += Environment.NewLine
                                        + I4Framework.Func.GetResource("APPM.k3105", "Contract").ToString() + "：" + SymbolText + Environment.NewLine
                                        + I4Framework.Func.GetResource("APPM.k3106", "Order").ToString() + "：" + (Side == "1" ? I4Framework.Func.GetResource("APPM.k3107", "Buy").ToString() : Side == "2" ? I4Framework.Func.GetResource("APPM.k3108", "Sell").ToString() : "") + " " + TypeText + I4Framework.Func.GetResource("APPM.k3109", "") + " " + OrderQty + Qty_OrderOrder + Environment.NewLine
                                        + I4Framework.Func.GetResource("APPM.k3111", "Status").ToString() + "：" + (ExecType == "12" ? I4Framework.Func.GetResource("APPM.k3126", "Delete/edit order failed") : I4Framework.Func.GetResource("APPM.k3116", "Order fail")) + Environment.NewLine
                                        + I4Framework.Func.GetResource("APPM.k3117", "OrderID").ToString() + "：" + OrderID + Environment.NewLine
                                        + I4Framework.Func.GetResource("APPM.k3118", "Note").ToString() + "：" + TCoreAPI.Util.ExecTypeTextToErrorMessage(ExecTypeText, ErrorCode_int);

                                #region 委託失敗聲音
                                // The failure sound has its own switch and its own cached player,
                                // and is handled like the fill sound. It plays whether or not the
                                // popup is shown.
                                if (I4Framework.Func.GetAppCommonProperty("AlertOrderFailSound", "0").ToString() == "1")
                                {
                                    string file_path = I4Framework.Prop.AppCulturePath + "alert_orderfail.wav";
                                    if (File.Exists(file_path))
                                    {
                                        try
                                        {
                                            if (soundPlayer_orderfail == null)
                                            {
                                                soundPlayer_orderfail = new System.Media.SoundPlayer(file_path);
                                            }
                                            soundPlayer_orderfail.Play();
                                        }
                                        catch (Exception ex)
                                        {
                                            I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                }
                                #endregion
                            }
                            else if (MsgCode == 3)//委託收不到回報 
                            {
                                // When AlertOrderNoResponse is "0" the method ends here. Unlike
                                // the fill and failure cases, nothing at all is shown.
                                if (I4Framework.Func.GetAppCommonProperty("AlertOrderNoResponse", "0").ToString() == "0")
                                {
                                    return;
                                }
                                // The current alert timeouts are read so the message can quote
                                // them. OrderType 1 selects the filled-timeout wording with
                                // TimeOutFilledSecond; any other type selects the plain wording
                                // with TimeOutSecond. The chosen number replaces the [SECOND]
                                // placeholder.
                                TCTradeAdvAPILib.OrderStatusItems setting = SystemManager.Setting.GetOrderStatusAlert();
                                msg += Environment.NewLine
                                        + I4Framework.Func.GetResource("APPM.k3105", "Contract").ToString() + "：" + SymbolText + Environment.NewLine
                                        + I4Framework.Func.GetResource("APPM.k3106", "Order").ToString() + "：" + (Side == "1" ? I4Framework.Func.GetResource("APPM.k3107", "Buy").ToString() : Side == "2" ? I4Framework.Func.GetResource("APPM.k3108", "Sell").ToString() : "") + " " + TypeText + I4Framework.Func.GetResource("APPM.k3109", "") + " " + OrderQty + Qty_OrderOrder + Environment.NewLine
                                        + I4Framework.Func.GetResource("APPM.k3111", "Status").ToString() + "：" + I4Framework.Func.GetResource("APPM.k3119", "Order").ToString() + " " + OrderID + " " + (type_int_temp == 1 ? I4Framework.Func.GetResource("APPM.k3121", "").ToString() : I4Framework.Func.GetResource("APPM.k3122", "").ToString()).Replace("[SECOND]", type_int_temp == 1 ? setting.TimeOutFilledSecond.ToString() : setting.TimeOutSecond.ToString());
                            }
                            else if (MsgCode == 4)//委託成功 
                            {
                                // Success popups follow AlertOrderSuccess. The message ends with
                                // the order ID and has no timeout or note.
                                if (I4Framework.Func.GetAppCommonProperty("AlertOrderSuccess", "0").ToString() == "0")
                                {
                                    PopupNotification = false;
                                }
                                msg += Environment.NewLine
                                        + I4Framework.Func.GetResource("APPM.k3105", "Contract").ToString() + "：" + SymbolText + Environment.NewLine
                                        + I4Framework.Func.GetResource("APPM.k3106", "Order").ToString() + "：" + (Side == "1" ? I4Framework.Func.GetResource("APPM.k3107", "Buy").ToString() : Side == "2" ? I4Framework.Func.GetResource("APPM.k3108", "Sell").ToString() : "") + " " + TypeText + I4Framework.Func.GetResource("APPM.k3109", "") + " " + OrderQty + Qty_OrderOrder + Environment.NewLine
                                        + I4Framework.Func.GetResource("APPM.k3111", "Status").ToString() + "：" + I4Framework.Func.GetResource("APPM.k3123", "Order Success") + Environment.NewLine
                                        + I4Framework.Func.GetResource("APPM.k3117", "OrderID").ToString() + "：" + OrderID;

                                #region 委託成功聲音
                                // The success sound follows AlertOrderSuccessSound on its own
                                // cached player. The same player is reused by the combined-order
                                // success below.
                                if (I4Framework.Func.GetAppCommonProperty("AlertOrderSuccessSound", "0").ToString() == "1")
                                {
                                    string file_path = I4Framework.Prop.AppCulturePath + "alert_orderok.wav";
                                    if (File.Exists(file_path))
                                    {
                                        try
                                        {
                                            if (soundPlayer_orderok == null)
                                            {
                                                soundPlayer_orderok = new System.Media.SoundPlayer(file_path);
                                            }
                                            soundPlayer_orderok.Play();
                                        }
                                        catch (Exception ex)
                                        {
                                            I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                }
                                #endregion
                            }
                            else if (MsgCode == 5)//市場收不到回報 
                            {
                                // A silent AlertMarketNoResponse ends the method. Otherwise the
                                // text matches the order no-reply case, except that its status
                                // label comes from a separate resource.
                                if (I4Framework.Func.GetAppCommonProperty("AlertMarketNoResponse", "0").ToString() == "0")
                                {
                                    return;
                                }
                                TCTradeAdvAPILib.OrderStatusItems setting = SystemManager.Setting.GetOrderStatusAlert();
                                msg += Environment.NewLine
                                        + I4Framework.Func.GetResource("APPM.k3105", "Contract").ToString() + "：" + SymbolText + Environment.NewLine
                                        + I4Framework.Func.GetResource("APPM.k3106", "Order").ToString() + "：" + (Side == "1" ? I4Framework.Func.GetResource("APPM.k3107", "Buy").ToString() : Side == "2" ? I4Framework.Func.GetResource("APPM.k3108", "Sell").ToString() : "") + " " + TypeText + I4Framework.Func.GetResource("APPM.k3109", "") + " " + OrderQty + Qty_OrderOrder + Environment.NewLine
                                        + I4Framework.Func.GetResource("APPM.k3111", "Status").ToString() + "：" + I4Framework.Func.GetResource("APPM.k3120", "Market").ToString() + " " + OrderID + " " + (type_int_temp == 1 ? I4Framework.Func.GetResource("APPM.k3121", "").ToString() : I4Framework.Func.GetResource("APPM.k3122", "").ToString()).Replace("[SECOND]", type_int_temp == 1 ? setting.TimeOutFilledSecond.ToString() : setting.TimeOutSecond.ToString());
                            }
                            else if (MsgCode == 6)//刪改回補回報過久 
                            {
                                // The slow edit/delete reply shares the AlertOrderNoResponse
                                // switch with code 3, so one setting silences both messages.
                                if (I4Framework.Func.GetAppCommonProperty("AlertOrderNoResponse", "0").ToString() == "0")
                                {
                                    return;
                                }
                                TCTradeAdvAPILib.OrderStatusItems setting = SystemManager.Setting.GetOrderStatusAlert();
                                msg += Environment.NewLine
                                        + I4Framework.Func.GetResource("APPM.k3105", "Contract").ToString() + "：" + SymbolText + Environment.NewLine
                                        + I4Framework.Func.GetResource("APPM.k3106", "Order").ToString() + "：" + (Side == "1" ? I4Framework.Func.GetResource("APPM.k3107", "Buy").ToString() : Side == "2" ? I4Framework.Func.GetResource("APPM.k3108", "Sell").ToString() : "") + " " + TypeText + I4Framework.Func.GetResource("APPM.k3109", "") + " " + OrderQty + Qty_OrderOrder + Environment.NewLine
                                        + I4Framework.Func.GetResource("APPM.k3111", "Status").ToString() + "：" + I4Framework.Func.GetResource("APPM.k3127", "Edit/delete order").ToString() + " " + OrderID + " " + (type_int_temp == 1 ? I4Framework.Func.GetResource("APPM.k3121", "").ToString() : I4Framework.Func.GetResource("APPM.k3122", "").ToString()).Replace("[SECOND]", type_int_temp == 1 ? setting.TimeOutFilledSecond.ToString() : setting.TimeOutSecond.ToString());
                            }
                        }
                        else if (MsgType == 8)//線指委託通知
                        {
                            // MsgType 8 is a combined-order notification. Its legs come from
                            // splitting the symbol with Common.GetSymbolAB rather than from
                            // message fields, and its spread-type key uses the SpreadType field.
                            string Symbol = "";
                            if (jo["Symbol"] != null)
                            {
                                Symbol = jo["Symbol"].ToString();
                            }
                            string CombineSide = "";
                            if (jo["CombineSide"] != null)
                            {
                                CombineSide = jo["CombineSide"].ToString();
                            }
                            string Quantity = "";
                            if (jo["Quantity"] != null)
                            {
                                Quantity = jo["Quantity"].ToString();
                            }
                            string FilledQuantity = "";
                            if (jo["FilledQuantity"] != null)
                            {
                                FilledQuantity = jo["FilledQuantity"].ToString();
                            }
                            string OrderID = "";
                            if (jo["OrderID"] != null)
                            {
                                OrderID = jo["OrderID"].ToString();
                            }
                            string ExecType = "";
                            if (jo["ExecType"] != null)
                            {
                                ExecType = jo["ExecType"].ToString();
                            }
                            string ExecTypeText = "";
                            if (jo["ExecTypeText"] != null)
                            {
                                ExecTypeText = jo["ExecTypeText"].ToString();
                            }
                            string OptCombCode = "";
                            if (jo["OptCombCode"] != null)
                            {
                                OptCombCode = jo["OptCombCode"].ToString();
                            }
                            string SpreadType = "";
                            if (jo["SpreadType"] != null)
                            {
                                SpreadType = jo["SpreadType"].ToString();
                            }
                            string SymbolA = "";
                            string SymbolB = "";
                            Common.GetSymbolAB(Symbol, ref SymbolA, ref SymbolB);
                            string SymbolText = "";
                            if (Symbol != "")
                            {
                                if (Symbol.Contains("^"))
                                {
                                    string SpreadTypeText = "";
                                    string[] spList = Symbol.Split('.');
                                    if (spList.Length >= 3)
                                    {
                                        string _eid = spList[2];
                                        SpreadTypeText = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + SpreadType + "." + _eid, "").ToString();
                                    }
                                    if (SpreadTypeText == "")
                                    {
                                        SpreadTypeText = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + SpreadType, "").ToString();
                                    }
                                    string tempA = SymbolA;
                                    string tempB = SymbolB;
                                    if (quoteAPI_connected)
                                    {
                                        tempA = TCoreAPI.Util.GetSymbolName(SymbolA);
                                        tempB = TCoreAPI.Util.GetSymbolName(SymbolB);
                                    }
                                    SymbolText = SpreadTypeText + " " + tempA + " & " + tempB;
                                }
                                else
                                {
                                    SymbolText = Symbol;
                                    if (quoteAPI_connected)
                                    {
                                        SymbolText = TCoreAPI.Util.GetSymbolName(Symbol);
                                    }
                                }
                            }
                            // Side, status and combination code are shown through resource keys
                            // built from their raw values; for example, ExecType "1" looks up
                            // "APPM.k3131.1". When no resource exists, the raw value passed as the
                            // default is shown instead.
                            msg += Environment.NewLine
                                    + I4Framework.Func.GetResource("APPM.k3105", "Contract").ToString() + "：" + SymbolText + Environment.NewLine
                                    + I4Framework.Func.GetResource("APPM.k3128", "CombineSide").ToString() + "：" + I4Framework.Func.GetResource("APPM.k3128." + CombineSide, CombineSide).ToString() + Environment.NewLine
                                    + I4Framework.Func.GetResource("APPM.k3129", "Quantity").ToString() + "：" + Quantity + Environment.NewLine
                                    + I4Framework.Func.GetResource("APPM.k3130", "FilledQuantity").ToString() + "：" + FilledQuantity + Environment.NewLine
                                    + I4Framework.Func.GetResource("APPM.k3111", "Status").ToString() + "：" + I4Framework.Func.GetResource("APPM.k3131." + ExecType, ExecType) + Environment.NewLine
                                    + I4Framework.Func.GetResource("APPM.k3118", "Note").ToString() + "：" + ExecTypeText + Environment.NewLine
                                    + I4Framework.Func.GetResource("APPM.k3132", "OptCombCode").ToString() + "：" + I4Framework.Func.GetResource("PositionAssembleSettingWindow.k01." + OptCombCode, OptCombCode).ToString();

                            // ExecType "1" and "-1" reuse the order success and failure popup
                            // switches and sounds. Any other ExecType always pops up and plays
                            // nothing.
                            string AlertOrderSuccess = I4Framework.Func.GetAppCommonProperty("AlertOrderSuccess", "0").ToString();
                            if (ExecType == "1" && AlertOrderSuccess == "0")
                            {
                                PopupNotification = false;
                            }
                            string AlertOrderFail = I4Framework.Func.GetAppCommonProperty("AlertOrderFail", "0").ToString();
                            if (ExecType == "-1" && AlertOrderFail == "0")
                            {
                                PopupNotification = false;
                            }
                            if (ExecType == "1")
                            {
                                if (I4Framework.Func.GetAppCommonProperty("AlertOrderSuccessSound", "0").ToString() == "1")
                                {
                                    //奏出委託成功聲
                                    string file_path = I4Framework.Prop.AppCulturePath + "alert_orderok.wav";
                                    if (File.Exists(file_path))
                                    {
                                        try
                                        {
                                            if (soundPlayer_orderok == null)
                                            {
                                                soundPlayer_orderok = new System.Media.SoundPlayer(file_path);
                                            }
                                            soundPlayer_orderok.Play();
                                        }
                                        catch (Exception ex)
                                        {
                                            I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                }
                            }
                            else if (ExecType == "-1")
                            {
                                if (I4Framework.Func.GetAppCommonProperty("AlertOrderFailSound", "0").ToString() == "1")
                                {
                                    //奏出委託失敗聲
                                    string file_path = I4Framework.Prop.AppCulturePath + "alert_orderfail.wav";
                                    if (File.Exists(file_path))
                                    {
                                        try
                                        {
                                            if (soundPlayer_orderfail == null)
                                            {
                                                soundPlayer_orderfail = new System.Media.SoundPlayer(file_path);
                                            }
                                            soundPlayer_orderfail.Play();
                                        }
                                        catch (Exception ex)
                                        {
                                            I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }
                                }
                            }
                        }
                        else if (MsgText.StartsWith("ERRCODE_"))
                        {
                            // Texts of the form ERRCODE_<broker>(<code>) are mapped to
                            // broker-specific wording from the error-code table. For
                            // "ERRCODE_B1(42)", strTemp is "B1(42)", the broker part is "B1" and
                            // the code part is "42". An unknown broker or code falls back to the
                            // raw text. A text without parentheses makes Substring throw, and the
                            // message goes to the outer catch.
                            string strTemp = MsgText.Replace("ERRCODE_", "");
                            string strBrokerID = strTemp.Substring(0, strTemp.IndexOf("("));
                            string strErrCode = MsgText;
                            strErrCode = strErrCode.Substring(strErrCode.IndexOf("(") + 1, strErrCode.IndexOf(")") - strErrCode.IndexOf("(") - 1);
                            // This branch runs only for types other than 5, 6 and 8, and it is
                            // tested before any MsgCode branch, so it wins whatever the code.
                            if (ReadINI.ErrCode.dict_broker_errCode.Keys.Contains(strBrokerID))
                            {
                                if (ReadINI.ErrCode.dict_broker_errCode[strBrokerID].ContainsKey(strErrCode))
                                {
                                    msg += ReadINI.ErrCode.dict_broker_errCode[strBrokerID][strErrCode];
                                }
                                else
                                {
                                    msg += MsgText;
                                }
                            }
                            else
                            {
                                msg += MsgText;
                            }
                        }
                        else if (MsgCode == -777)
                        {
                            // For code -777, a text containing "(-11)" replaces the server text
                            // with a fixed localized message and removes the account locally. Any
                            // other -777 text is shown as sent.
                            if (MsgText.Contains("(-11)"))
                            {
                                msg += I4Framework.Func.GetResource("APPM.k99067", "该资金账户已存在，不允许重复绑定，如有疑问请拨打 000-00000000");
                                I4Framework.Func.SystemLogger(Define.LogStatus.SYS, this, "LoginID=" + LoginID);
                                I4Framework.Func.SystemLogger(Define.LogStatus.SYS, this, "BrokerName=" + BrokerName);
                                string BrokerID = "";
                                // The broker ID is recovered by reverse lookup on the name table:
                                // the first key whose value exactly equals BrokerName. When
                                // nothing matches, nothing is deleted, but the message still pops
                                // up.
                                if (SystemManager.TradeAccount.dict_broker_name.ContainsValue(BrokerName))
                                {
                                    foreach (string id in SystemManager.TradeAccount.dict_broker_name.Keys.ToList())
                                    {
                                        if (SystemManager.TradeAccount.dict_broker_name[id] == BrokerName)
                                        {
                                            BrokerID = id;
                                            break;
                                        }
                                    }
                                }
                                I4Framework.Func.SystemLogger(Define.LogStatus.SYS, this, "BrokerID=" + BrokerID);

                                if (!string.IsNullOrEmpty(BrokerID))
                                {
                                    // DeleteAccount is queued on the dispatcher, so the deletion
                                    // may complete after the popup call below.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate()
                                    {
                                        try
                                        {
                                            connWin.DeleteAccount(BrokerID, LoginID);
                                        }
                                        catch (Exception ex)
                                        {
                                            I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));
                                }
                            }
                            else
                            {
                                msg += MsgText;
                            }
                        }
                        else if (MsgCode == -218)
                        {
                            // Codes -218 and -219 pick a resource keyed by ActionType "1" or "2",
                            // such as "TCoreEventLog.k-218-1". They fall back to the plain code
                            // key when that resource is empty or ActionType is anything else. The
                            // server text follows in parentheses.
                            string ActionType = "";
                            if (jo["ActionType"] != null)
                            {
                                ActionType = jo["ActionType"].ToString();
                            }
                            string prefix = "";
                            if (ActionType == "1" || ActionType == "2")
                            {
                                prefix = I4Framework.Func.GetResource("TCoreEventLog.k-218-" + ActionType, "").ToString();
                            }
                            if (prefix == "")
                            {
                                prefix = I4Framework.Func.GetResource("TCoreEventLog.k-218", "").ToString();
                            }
                            msg += prefix + " (" + MsgText + ")";
                        }
                        else if (MsgCode == -219)
                        {
                            string ActionType = "";
                            if (jo["ActionType"] != null)
                            {
                                ActionType = jo["ActionType"].ToString();
                            }
                            string prefix = "";
                            if (ActionType == "1" || ActionType == "2")
                            {
                                prefix = I4Framework.Func.GetResource("TCoreEventLog.k-219-" + ActionType, "").ToString();
                            }
                            if (prefix == "")
                            {
                                prefix = I4Framework.Func.GetResource("TCoreEventLog.k-219", "").ToString();
                            }
                            msg += prefix + " (" + MsgText + ")";
                        }
                        else if (MsgCode == -262)
                        {
                            // For -262 the text field carries the exchange, which replaces the
                            // [EXCHANGE] placeholder in the resource text.
                            string Exchange = MsgText;
                            msg += I4Framework.Func.GetResource("TCoreEventLog.k" + MsgCode, "").ToString().Replace("[EXCHANGE]", Exchange);
                        }
                        else if (MsgCode == -206)//非法的原始密碼 IllegalOldPassword
                        {
                            // Code -206 opens its own dialog only for MsgType 4 and then returns,
                            // so no popup follows. With any other type no body is added, and the
                            // popup shows only the account prefix.
                            if (MsgType == 4)
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate()
                                {
                                    try
                                    {
                                        DialogWindow dialog = new DialogWindow(89, true);
                                        try
                                        {
                                            // The dialog has no owner, so it is centred on the
                                            // screen and given a taskbar button. The try and the
                                            // catch set the same two values.
                                            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            dialog.ShowInTaskbar = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            dialog.ShowInTaskbar = true;
                                        }
                                        // Show is non-modal, so the callback does not block.
                                        // Turning Topmost on, activating the window and then
                                        // turning Topmost off brings it to the front once without
                                        // pinning it above other windows.
                                        dialog.Topmost = true;
                                        dialog.Show();
                                        dialog.Activate();
                                        dialog.Topmost = false;
                                    }
                                    catch (Exception ex)
                                    {
                                        I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                                return;
                            }
                        }
                        else if (MsgCode == -268)
                        {
                            // Code -268 with MsgType 4 follows EnableBlackListProcess: "1" shows
                            // the window and closes the system only on a true result, "2" forces
                            // shutdown, and any other value does nothing. Every case returns
                            // without a popup. With another MsgType the code falls through with no
                            // body and a prefix-only popup.
                            if (MsgType == 4)
                            {
                                string EnableBlackListProcess = I4Framework.Func.GetAppGlobalPermanentData("EnableBlackListProcess", "0");
                                I4Framework.Func.SystemLogger(Define.LogStatus.SYS, this, "EnableBlackListProcess=" + EnableBlackListProcess);
                                if (EnableBlackListProcess == "1" || EnableBlackListProcess == "2")
                                {
                                    if (EnableBlackListProcess == "2")
                                    {
                                        I4Framework.Func.SystemLogger(Define.LogStatus.SYS, this, "MsgCode=-268 --> KillProcess \"Apps\"");

                                        // In forced mode the "Apps" processes are killed at once
                                        // on the current thread, before the window is even queued.
                                        KillProcess("Apps");
                                    }

                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate()
                                    {
                                        try
                                        {
                                            // If the window is already showing and loaded, it is
                                            // refreshed with the new text instead of opening a
                                            // second one. Forced mode then closes the system.
                                            // Otherwise a DialogResult already set to true also
                                            // triggers shutdown, and the callback returns either
                                            // way.
                                            if (BlackListWindow.isShowingWindow && BlackListWindow.self.IsLoaded)
                                            {
                                                BlackListWindow.self.SetData(EnableBlackListProcess, MsgText);
                                                BlackListWindow.self.Topmost = true;

                                                if (EnableBlackListProcess == "2")
                                                {
                                                    I4Framework.Func.SystemLogger(Define.LogStatus.SYS, this, "MsgCode=-268 --> CloseSystem by force");
                                                    CloseSystem(true);
                                                    return;
                                                }
                                                else if (BlackListWindow.self != null)
                                                {
                                                    if (BlackListWindow.self.DialogResult != null)
                                                    {
                                                        if (BlackListWindow.self.DialogResult == true)
                                                        {
                                                            I4Framework.Func.SystemLogger(Define.LogStatus.SYS, this, "MsgCode=-268 --> CloseSystem by user");
                                                            this.CloseSystem(true);
                                                        }
                                                    }
                                                }
                                                return;
                                            }
                                            // A new window is shown modally and centred, with a
                                            // taskbar button only in the fallback path. After it
                                            // closes, forced mode shuts down regardless of the
                                            // answer, and mode "1" shuts down only on a true
                                            // result.
                                            BlackListWindow dialog = new BlackListWindow(EnableBlackListProcess, MsgText);

                                            try
                                            {
                                                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                            }
                                            catch (Exception ex)
                                            {
                                                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                dialog.ShowInTaskbar = true;
                                            }
                                            dialog.Topmost = true;
                                            dialog.ShowDialog();

                                            if (EnableBlackListProcess == "2")
                                            {
                                                I4Framework.Func.SystemLogger(Define.LogStatus.SYS, this, "MsgCode=-268 --> CloseSystem by force");
                                                CloseSystem(true);
                                                return;
                                            }
                                            else if (dialog.DialogResult != null)
                                            {
                                                if (dialog.DialogResult == true)
                                                {
                                                    I4Framework.Func.SystemLogger(Define.LogStatus.SYS, this, "MsCode=-268 --> CloseSystem by user");
                                                    this.CloseSystem(true);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));
                                }
                                return;
                            }
                        }
                        else
                        {
                            // All remaining codes use generic event wording. For a quote message
                            // (type 1) with code 2, the symbol's display name is appended after
                            // the prefix.
                            if (MsgType == 1)
                            {
                                if (MsgCode == 2)//取得即時報價訊息 
                                {
                                    string Symbol = "";
                                    if (jo["Symbol"] != null)
                                    {
                                        Symbol = jo["Symbol"].ToString();
                                    }
                                    string SymbolText = "";
                                    if (Symbol != "")
                                    {
                                        // This name lookup does not check whether the quote API is
                                        // connected. An empty name falls back to the raw symbol,
                                        // and an empty symbol adds nothing.
                                        SymbolText = TCoreAPI.Util.GetSymbolName(Symbol);
                                        if (SymbolText != "")
                                        {
                                            msg += SymbolText + " ";
                                        }
                                        else
                                        {
                                            msg += Symbol + " ";
                                        }
                                    }
                                }
                            }
                            // Code 2000 borrows the text of event -104 and gets neither the server
                            // text nor a Quote or Trade label. Other codes look up
                            // "TCoreEventLog.k" plus the code, for example "TCoreEventLog.k-202"
                            // for -202, then add MsgText on its own line when it is not blank.
                            if (MsgCode == 2000)
                            {
                                msg += I4Framework.Func.GetResource("TCoreEventLog.k-104", "").ToString();
                            }
                            else
                            {
                                msg += I4Framework.Func.GetResource("TCoreEventLog.k" + MsgCode, "").ToString();
                                if (MsgText.Trim() != "")
                                {
                                    msg += Environment.NewLine + MsgText;
                                }
                                // Labels are prepended to the whole message, prefix included, so a
                                // trade event reads label, colon, prefix, event text. Types other
                                // than 1 and 2 get no label.
                                if (MsgType == 1)
                                {
                                    msg = I4Framework.Func.GetResource("APPM.k2802", "Quote") + "：" + msg;
                                }
                                if (MsgType == 2)
                                {
                                    msg = I4Framework.Func.GetResource("APPM.k2803", "Trade") + "：" + msg;
                                }
                            }
                        }
                        #endregion

                        // Announcements are added with the formatted date and time.
                        // PopupNotification is never cleared for them, so they also raise a tray
                        // popup below.
                        if (MsgType == 5)
                        {
                            //此動作強制保持在UI Thread，否則網路下單時會卡住
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate()
                            {
                                try
                                {
                                    //新增公告訊息
                                    ShowAnnouncement(date, time, MsgTitle, msg, URL);
                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        // Tray popups use a fixed mode name for MsgType 7 and the session-aware
                        // core name otherwise. Besides the text, the call receives type, code,
                        // broker and login, plus the announcement date, time and IsToday, which
                        // stay empty, empty and true for other types.
                        if (PopupNotification)
                        {
                            string modeName = "";
                            if (MsgType == 7) modeName = "MultiCharts";
                            else modeName = TCoreName;
                            ShowSystemTrayMessage(modeName, msg, URL, "", "", false, MsgType, MsgCode, BrokerName, LoginID, date, time, IsToday);
                        }
                    }//if MsgType
                }
                else//string
                {
                    // When deserialization yields null, the raw string is shown unchanged under
                    // the core name, with type 2 and code 11.
                    ShowSystemTrayMessage(TCoreName, MsgString, "", "", "", false, 2, 11);
                }
            }
            catch (Exception ex)
            {
                // Failures from any branch end here, logged with Application.Current as the
                // source. Work already queued on the dispatcher before the failure still runs.
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
