/*
 * Handles callbacks from the trade-advanced API and keeps quote alerts, order-security items and
 * order-status alert flags in step with it, all through static members of the Setting control. On
 * a quote-alert update the handler pulls every alert from the API and keeps the new ones. It may
 * then play a sound, show the alert window on the UI dispatcher and arm a one-shot timer that
 * hides the window again. Command messages drive connection state, reconnect retries and the
 * order-security refresh. The refresh rebuilds dict_orderSecurityItem per account and deletes
 * unwanted items in the API. The order-status methods read the API's alert flags and write back
 * values taken from the static Alert* setting strings.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using TCTradeAdvAPILib;

namespace APPManager.SystemManager
{
    public partial class Setting : UserControl, IComponentConnector
    {
        /// <summary>
        /// Quote-alert callback: when strData is "OK", collects alerts that are neither rejected
        /// nor already shown, then notifies the user by sound and/or popup according to settings
        /// read fresh on every call.
        /// </summary>
        private static void TradeAdvAPI_OnQuoteAlertUpdate(string strData)
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[TradeAdvAPI_OnQuoteAlertUpdate] strData=" + strData);
                // Any other payload is only logged; nothing is fetched or shown.
                if (strData == "OK")
                {
                    int count = MainContent.TradeAdvAPI.GetQuoteAlertCount();
                    List<string> list_data = new List<string>();
                    for (int i = 0; i < count; i++)
                    {
                        string ret_data = MainContent.TradeAdvAPI.GetQuoteAlert(i);
                        Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[TradeAdvAPI_OnQuoteAlertUpdate] i=" + i + " data=" + ret_data);
                        // Each alert arrives as a JSON object string; missing keys leave the
                        // matching local as the empty string.
                        JObject jObject = JsonConvert.DeserializeObject(ret_data) as JObject;
                        string touch = "";
                        string status = "";
                        string alert_id = "";
                        string touch_time = "";
                        if (jObject["Touch"] != null)
                        {
                            touch = jObject["Touch"].ToString();
                        }
                        if (jObject["Status"] != null)
                        {
                            status = jObject["Status"].ToString();
                        }
                        if (jObject["AlertID"] != null)
                        {
                            alert_id = jObject["AlertID"].ToString();
                        }
                        if (jObject["TouchTime"] != null)
                        {
                            touch_time = jObject["TouchTime"].ToString();
                        }
                        // An alert is kept only when Status is not "-1", Touch is non-empty, and
                        // the concatenation of AlertID and TouchTime is not in the window's
                        // deleted list, for example AlertID "7" with TouchTime "10:01" is checked
                        // as "710:01".
                        if (status != "-1"
                            && touch != ""
                            && !QuoteAlertWindow.list_delete_id_time.Contains(alert_id + touch_time))
                        {
                            // Alerts whose AlertID already exists in the window's data are
                            // skipped, so a repeated update does not add the same alert twice.
                            bool duplicate = false;
                            foreach (var item in QuoteAlertWindow.quoteAlertDatas)
                            {
                                if (item.AlertID == alert_id)
                                {
                                    duplicate = true;
                                    break;
                                }
                            }
                            if (!duplicate)
                            {
                                list_data.Add(ret_data);
                            }
                        }
                    }

                    // Sound settings are reread on every update and stored in the shared static
                    // fields, so a settings change applies to the next alert without a restart.
                    AlertMessageSound = Func.GetAppCommonProperty("AlertMessageSound", "0").ToString();
                    AlertMessageSoundFile = Func.GetAppCommonProperty("AlertMessageSoundFile", "").ToString();
                    Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[TradeAdvAPI_OnQuoteAlertUpdate] AlertMessageSound=" + AlertMessageSound + " AlertMessageSoundFile=" + AlertMessageSoundFile);

                    // When no sound file is configured or the configured path is missing, the
                    // fallback is tada.wav under the culture path; it may be missing as well,
                    // which is only logged.
                    if (AlertMessageSoundFile == "" || !File.Exists(AlertMessageSoundFile))
                    {
                        AlertMessageSoundFile = Prop.AppCulturePath + "tada.wav";
                        if (File.Exists(AlertMessageSoundFile))
                        {
                            Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[TradeAdvAPI_OnQuoteAlertUpdate] set AlertMessageSoundFile=" + AlertMessageSoundFile);
                        }
                        else
                        {
                            Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[TradeAdvAPI_OnQuoteAlertUpdate] AlertMessageSoundFile (tada.wav) not exist " + AlertMessageSoundFile);
                        }
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[TradeAdvAPI_OnQuoteAlertUpdate] set AlertMessageSoundFile=" + AlertMessageSoundFile);
                    }

                    // The sound, the popup and the hide timer all depend on at least one new
                    // alert; an update with only filtered-out alerts stays silent.
                    if (list_data.Count > 0)
                    {
                        // Sound plays only when AlertMessageSound is "1" and the chosen file
                        // exists.
                        if (AlertMessageSound == "1"
                            && File.Exists(AlertMessageSoundFile))
                        {
                            string soundFile = AlertMessageSoundFile;
                            if (File.Exists(soundFile))
                            {
                                try
                                {
                                    // The player is created on the first alert that plays a sound
                                    // and is reused after that; SoundPlayer.Play returns at once
                                    // and plays in the background.
                                    if (soundPlayer_quoteAlert == null)
                                    {
                                        soundPlayer_quoteAlert = new SoundPlayer(soundFile);
                                    }
                                    soundPlayer_quoteAlert.Play();
                                }
                                catch (Exception er)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, Application.Current, er.Message + Environment.NewLine + er.StackTrace);
                                }
                            }
                        }

                        // The popup is shown only when AlertMessage is "1", which is also the
                        // default when the setting is absent.
                        AlertMessage = Func.GetAppCommonProperty("AlertMessage", "1").ToString();
                        if (AlertMessage == "1")
                        {
                            // Window work is queued on the main window's dispatcher because WPF
                            // elements must be used on the thread that owns them, and this
                            // callback may come from another thread.
                            MainContent.self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                            {
                                try
                                {
                                    // A window that was never created, or one that is no longer
                                    // loaded, is replaced by a new instance before data is added;
                                    // a hidden but loaded window is reused.
                                    if (QuoteAlertWindow.self == null
                                       || !QuoteAlertWindow.self.IsLoaded)
                                    {
                                        QuoteAlertWindow.self = new QuoteAlertWindow();
                                    }


                                    // list_data is captured by the queued delegate and is read
                                    // later on the UI thread, after this method may already have
                                    // returned.
                                    foreach (var item in list_data)
                                    {
                                        QuoteAlertWindow.self.SetData(item);
                                    }
                                    QuoteAlertWindow.self.Topmost = true;
                                    QuoteAlertWindow.self.Show();
                                    QuoteAlertWindow.self.Activate();
                                    // The window is pinned to the bottom-left of the work area,
                                    // for example with a work-area bottom of 1040 and a window
                                    // height of 200 its Top becomes 840.
                                    Rect desktopWorkingArea = SystemParameters.WorkArea;
                                    QuoteAlertWindow.self.Left = desktopWorkingArea.Left;
                                    QuoteAlertWindow.self.Top = desktopWorkingArea.Bottom - QuoteAlertWindow.self.Height;

                                }
                                catch (Exception er)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, Application.Current, er.Message + Environment.NewLine + er.StackTrace);
                                }
                            });

                            // AlertMessageTime is in seconds and becomes the timer's due time in
                            // milliseconds, so 3 becomes 3000 ms; a value of 0 or below arms no
                            // timer and leaves the window open.
                            AlertMessageTime = 3;
                            int.TryParse(Func.GetAppCommonProperty("AlertMessageTime", "3").ToString(), out AlertMessageTime);
                            Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[TradeAdvAPI_OnQuoteAlertUpdate] AlertMessageTime=" + AlertMessageTime);
                            if (AlertMessageTime > 0)
                            {
                                // The period of 0 makes the timer fire once. A new alert while the
                                // timer is pending moves the due time forward with Change, so the
                                // window stays up for the full time after the latest alert.
                                if (quoteAlertTimer == null)
                                {
                                    quoteAlertTimer = new Timer(QuoteAlertTimeUp, null, AlertMessageTime * 1000, 0);
                                }
                                else
                                {
                                    quoteAlertTimer.Change(AlertMessageTime * 1000, 0);
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception er)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, er.Message + Environment.NewLine + er.StackTrace);
            }
        }

        /// <summary>
        /// Timer callback that runs once on a thread-pool thread after the alert delay. It disposes
        /// and clears the shared timer so the next alert creates a new one, then hides the alert
        /// window on the UI thread.
        /// </summary>
        private static void QuoteAlertTimeUp(object state)
        {
            try
            {
                if (quoteAlertTimer != null)
                {
                    quoteAlertTimer.Dispose();
                    quoteAlertTimer = null;
                }
                // The window is hidden, not closed, so it stays loaded and the next alert reuses
                // it together with its data.
                MainContent.self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    try
                    {
                        if (QuoteAlertWindow.self != null)
                        {
                            QuoteAlertWindow.self.Hide();
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            catch (Exception er)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, er.Message + Environment.NewLine + er.StackTrace);
            }

        }

        /// <summary>
        /// Loads order-security settings only when MainWindowPostfix is "4"; for any other value
        /// nothing happens.
        /// </summary>
        public static void GetOrderSecurity()
        {
            try
            {
                if (MainContent.MainWindowPostfix == "4")
                {
                    // With EnableRiskSetting set to "0" the per-account item map is emptied and
                    // nothing is fetched from the API.
                    if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0")
                    {
                        dict_orderSecurityItem.Clear();
                    }
                    else
                    {
                        // Both branches run the same fetch; the else branch then also syncs with
                        // the risk-setting data, depending on SyncApConfig.
                        if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
                        {
                            GetOrderSecuritySettingFromTCore();
                        }
                        else
                        {
                            GetOrderSecuritySettingFromTCore();
                            string syncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0", false);
                            Func.SystemLogger(LogStatus.DEBUG, null, "[GetOrderSecurity] SyncApConfig=" + syncApConfig);
                            // Only SyncApConfig values "1" and "2" take part in syncing; the
                            // default "0" keeps the freshly fetched items as they are.
                            if (syncApConfig == "1" || syncApConfig == "2")
                            {
                                if (RiskSetting.getUserSetting)
                                {
                                    // With no stored user data, the TCore-saved setting is pushed
                                    // into the application config. Otherwise the map just built by
                                    // the fetch is cleared, while dict_orderSecurityID and any
                                    // deletions done in the API remain.
                                    if (RiskSetting.userSettingData == "")
                                    {
                                        RiskSetting.self.SetTCoreSavedSettingToApConfig();
                                    }
                                    else
                                    {
                                        dict_orderSecurityItem.Clear();
                                    }
                                }
                            }
                        }


                    }
                }
            }
            catch (Exception er)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, er.Message + Environment.NewLine + er.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds dict_orderSecurityItem from the API for every trade-alert account and symbol
        /// pair. It deletes items in the API that are filtered out and fills in a stock open/close
        /// delay from the default risk setting when it is missing. It ends by calling
        /// SetOrderSecurityItem.
        /// </summary>
        public static void GetOrderSecuritySettingFromTCore()
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[GetOrderSecuritySettingFromTCore] start");
                // The map is cleared before the readiness check, so when trade-alert items are not
                // yet ready it stays empty until a later call.
                dict_orderSecurityItem.Clear();

                if (TradeAccount.tradeAlertItemReady)
                {
                    string settingSymbols = MainContent.TradeAccountAPI.GetTradeAlertSymbolList();
                    Func.SystemLogger(LogStatus.DEBUG, "SystemManager.Setting", "GetTradeAlertSymbolList=" + settingSymbols);
                    // The symbol list is separated by ';'; "A;B" gives two symbols, and an empty
                    // string gives one empty symbol that is still queried.
                    List<string> list_symbol = settingSymbols.Split(';').ToList();
                    foreach (string broker_acc in TradeAccount.list_tradeAlertAccount)
                    {
                        foreach (string symbol in list_symbol)
                        {
                            // The per-pair count bounds the index used by GetOrderSecurity, which
                            // fills a fresh item for each index.
                            int cnt = MainContent.TradeAdvAPI.GetSecurityItemCount(broker_acc, symbol);
                            Func.SystemLogger(LogStatus.DEBUG, "SystemManager.Setting", "[GetSecurityItemCount] count=" + cnt + " broker_acc=" + broker_acc + " symbol=" + symbol);
                            Func.SystemLogger(LogStatus.DEBUG, Application.Current, "GetSecurityItemCount count=" + cnt);

                            for (int ii = 0; ii < cnt; ii++)
                            {
                                OrderSecurityItem orderSecurityItem = Common.Get_TCTradeAdvAPILib_OrderSecurityItem();
                                MainContent.TradeAdvAPI.GetOrderSecurity(broker_acc, symbol, ii, orderSecurityItem);
                                Func.SystemLogger(LogStatus.DEBUG, Application.Current, string.Format("[GetOrderSecurity] Account={0} Action={1} AlertID={2} OcDelayTime={3} OpenLimit={4} Status={5} Symbol={6} UserKey={7}",
                                    orderSecurityItem.Account,
                                    orderSecurityItem.Action,
                                    orderSecurityItem.AlertID,
                                    orderSecurityItem.OcDelayTime,
                                    orderSecurityItem.OpenLimit,
                                    orderSecurityItem.Status,
                                    orderSecurityItem.Symbol,
                                    orderSecurityItem.UserKey
                                ));
                                // Every fetched item is recorded by AlertID before filtering, so
                                // items deleted below still appear in dict_orderSecurityID; a
                                // repeated AlertID overwrites the earlier entry.
                                TradeAccount.dict_orderSecurityID[orderSecurityItem.AlertID] = orderSecurityItem;

                                // For these system names and version types, items with the symbols
                                // FUTURE, OPTION or STOCK are deleted and skip the rest of the
                                // loop body, including the delay fill-in.
                                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
                                {
                                    if (orderSecurityItem.Symbol == "FUTURE" || orderSecurityItem.Symbol == "OPTION" || orderSecurityItem.Symbol == "STOCK")
                                    {
                                        TradeAccount.self.DeleteOrderSecurity(orderSecurityItem);
                                        continue;
                                    }
                                }

                                // Filter chain: an item with a null or empty UserKey is deleted;
                                // an item whose account is neither "ALL" nor a trade-alert account
                                // is deleted; only items whose Action is not 3 are grouped by
                                // account. Neither delete branch ends the loop body, so both still
                                // reach the delay fill-in below.
                                if (orderSecurityItem.UserKey == null || orderSecurityItem.UserKey == "")
                                {
                                    TradeAccount.self.DeleteOrderSecurity(orderSecurityItem);
                                }
                                else if (orderSecurityItem.Account != "ALL" && !TradeAccount.list_tradeAlertAccount.Contains(orderSecurityItem.Account))
                                {
                                    TradeAccount.self.DeleteOrderSecurity(orderSecurityItem);
                                }
                                else if (orderSecurityItem.Action != 3)
                                {
                                    // Storing the list before the loop guarantees the dictionary
                                    // key exists for the lookup that follows; for a new account
                                    // the list is empty and the loop finds nothing.
                                    List<OrderSecurityItem> list_orderSecurityItem = null;
                                    if (dict_orderSecurityItem.ContainsKey(orderSecurityItem.Account))
                                    {
                                        list_orderSecurityItem = dict_orderSecurityItem[orderSecurityItem.Account];
                                    }
                                    else
                                    {
                                        list_orderSecurityItem = new List<OrderSecurityItem>();
                                    }
                                    dict_orderSecurityItem[orderSecurityItem.Account] = list_orderSecurityItem;
                                    bool passed = true;
                                    // Two items with the same Account, Symbol and UserKey count as
                                    // duplicates. The one fetched later is deleted in the API and
                                    // left out of the list, and the one seen first is kept.
                                    foreach (var item in dict_orderSecurityItem[orderSecurityItem.Account])
                                    {
                                        if (item.Account == orderSecurityItem.Account && item.Symbol == orderSecurityItem.Symbol && item.UserKey == orderSecurityItem.UserKey)
                                        {
                                            Func.SystemLogger(LogStatus.DEBUG, Application.Current, "setting duplicated --> delete AlertID=" + orderSecurityItem.AlertID + " Account=" + orderSecurityItem.Account
                                                            + " Symbol=" + orderSecurityItem.Symbol
                                                            + " UserKey=" + orderSecurityItem.UserKey);
                                            TradeAccount.self.DeleteOrderSecurity(orderSecurityItem);
                                            passed = false;
                                            break;
                                        }
                                    }
                                    if (!passed)
                                    {
                                        continue;
                                    }
                                    // Adding to the local list also updates the dictionary,
                                    // because the same list instance was stored under the account
                                    // key.
                                    list_orderSecurityItem.Add(orderSecurityItem);
                                }

                                try
                                {
                                    // Fills in a missing delay only for STOCK items keyed
                                    // TradeAlert_OcDelayTime with OcDelayTime 0, and only when
                                    // default settings exist for "ALL" and "STOCK".
                                    if (orderSecurityItem.UserKey == "TradeAlert_OcDelayTime"
                                        && orderSecurityItem.OcDelayTime == 0
                                        && orderSecurityItem.Symbol == "STOCK"
                                        && RiskSetting.dict_account_setting_default.ContainsKey("ALL")
                                        && RiskSetting.dict_account_setting_default["ALL"].ContainsKey("STOCK"))
                                    {
                                        // The default entry is read as JSON; a missing key keeps
                                        // its "0" default.
                                        JObject jObject = JsonConvert.DeserializeObject(RiskSetting.dict_account_setting_default["ALL"]["STOCK"].ToString()) as JObject;
                                        string tradeAlert_OcDelayTime_Enable = "0";
                                        string tradeAlert_OcDelayTime = "0";
                                        if (jObject["TradeAlert_OcDelayTime_Enable"] != null)
                                        {
                                            tradeAlert_OcDelayTime_Enable = jObject["TradeAlert_OcDelayTime_Enable"].ToString();
                                        }
                                        if (jObject["TradeAlert_OcDelayTime"] != null)
                                        {
                                            tradeAlert_OcDelayTime = jObject["TradeAlert_OcDelayTime"].ToString();
                                        }
                                        // A value that does not parse leaves 0, and the update is
                                        // skipped unless the delay is positive. For example,
                                        // Enable "1" with delay "5" sets OcDelayTime 5 and Status
                                        // 1 and pushes the update to the API.
                                        int OcDelayTime = 0;
                                        int.TryParse(tradeAlert_OcDelayTime, out OcDelayTime);
                                        int Status = 0;
                                        int.TryParse(tradeAlert_OcDelayTime_Enable, out Status);
                                        if (OcDelayTime > 0)
                                        {
                                            orderSecurityItem.OcDelayTime = OcDelayTime;
                                            orderSecurityItem.Status = Status;
                                            TradeAccount.self.UpdateOrderSecurity(orderSecurityItem);
                                        }
                                    }
                                }
                                catch (Exception er)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, Application.Current, er.Message + Environment.NewLine + er.StackTrace);
                                }


                            }
                        }
                    }

                    // After all pairs are processed, these system types call SetOrderSecurityItem
                    // once with "ALL" and an empty symbol. Other systems call it once each for
                    // FUTURE, OPTION and STOCK.
                    if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
                    {
                        TradeAccount.self.SetOrderSecurityItem("ALL", "");
                    }
                    else
                    {
                        string syncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0", false);
                        Func.SystemLogger(LogStatus.DEBUG, Application.Current, "SyncApConfig=" + syncApConfig);
                        if (syncApConfig == "1" || syncApConfig == "2")
                        {
                            // With syncing on, the three calls run only when the user or default
                            // risk setting has not been fetched or is empty; when both are present
                            // they are skipped.
                            if (!RiskSetting.getUserSetting
                                || !RiskSetting.getDefaultSetting
                                || RiskSetting.userSettingData == ""
                                || RiskSetting.defaultSettingData == "")
                            {
                                TradeAccount.self.SetOrderSecurityItem("ALL", "FUTURE");
                                TradeAccount.self.SetOrderSecurityItem("ALL", "OPTION");
                                TradeAccount.self.SetOrderSecurityItem("ALL", "STOCK");
                            }
                        }
                        else
                        {
                            TradeAccount.self.SetOrderSecurityItem("ALL", "FUTURE");
                            TradeAccount.self.SetOrderSecurityItem("ALL", "OPTION");
                            TradeAccount.self.SetOrderSecurityItem("ALL", "STOCK");
                        }
                    }



                }
                else
                {
                    // When trade-alert items are not ready, this only sets the waiting flag; no
                    // items are fetched in this call.
                    waiting_get_orderSecurity = true;
                }
            }
            catch (Exception er)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, er.Message + Environment.NewLine + er.StackTrace);
            }
        }

        /// <summary>
        /// Command-message callback of the trade-advanced API that tracks connection state, retries
        /// the connection and starts the order-security load once permissions arrive.
        /// </summary>
        private static void TradeAdvAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                // Type 2 with code 11 returns before any logging, so it also skips the closing
                // "end" log line.
                if (MsgType == 2 && MsgCode == 11)
                {
                    return;
                }

                Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[TradeAdvAPI_OnCommandMsg] MsgType=" + MsgType + " MsgCode=" + MsgCode + " MsgString=" + MsgString);

                if (MsgType == 2)
                {
                    if (MsgCode == 1) //api online
                    {
                        // Going online resets the retry counter, so the next disconnect again gets
                        // three reconnect attempts.
                        MainContent.tradeAdvAPI_connected = true;
                        MainContent.tradeAdvAPI_connect_count = 0;

                        // After reconnecting, the order-status alerts, trade custom settings,
                        // market-convert settings and sliced settings are restored. The
                        // trade-preference restore is queued on its dispatcher; the other restores
                        // run on the callback thread.
                        RestoreOrderStatusAlert();
                        if (MainContent.tradePreference != null)
                        {
                            MainContent.tradePreference.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                            {
                                try
                                {
                                    MainContent.tradePreference.RestoreTradeCustom();
                                }
                                catch (Exception er)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, Application.Current, er.Message + Environment.NewLine + er.StackTrace);
                                }
                            });
                        }

                        if (MarketConvertSetting.self != null)
                        {
                            MarketConvertSetting.self.RestoreMarketConvertSetting();
                        }

                        if (SlicedSetting.self != null)
                        {
                            SlicedSetting.self.RestoreSlicedSetting();
                        }


                    }
                    else if (MsgCode == 0) //api offline
                    {
                        MainContent.tradeAdvAPI_connected = false;
                    }
                }
                else if (MsgType == 4)
                {
                    // The permission flag is set before GetOrderSecurity runs, and chasing
                    // defaults are then pushed to TCore if that panel exists.
                    is_COMMAND_MSG_PERMISSION_READY = true;
                    GetOrderSecurity();
                    if (ChasingSetting.self != null)
                    {
                        ChasingSetting.self.SetDefaultToTCore();
                    }
                }
                else if (MsgType == 1 && !MainContent.tradeAdvAPI_connected)
                {
                    // Type 1 while disconnected retries up to three times. With a counter of 0, 1
                    // and 2 it reconnects and raises the counter to 3; later messages of this kind
                    // only show a tray message.
                    if (MainContent.tradeAdvAPI_connect_count < 3)
                    {
                        MainContent.tradeAdvAPI_connect_count++;
                        TradeAdvAPIConnect();
                    }
                    else
                    {
                        // The tray message uses the API's message text as its body and is shown on
                        // the application dispatcher.
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                        {
                            try
                            {
                                MainContent.self.ShowSystemTrayMessage(Func.GetResource("APPM.k918.3", "TradeAdvAPI Error").ToString(), MsgString);
                            }
                            catch (Exception er)
                            {
                                Func.SystemLogger(LogStatus.ERROR, Application.Current, er.Message + Environment.NewLine + er.StackTrace);
                            }
                        });
                    }

                }
                Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[TradeAdvAPI_OnCommandMsg] MsgType=" + MsgType + " MsgCode=" + MsgCode + " MsgString=" + MsgString + " ......end");
            }
            catch (Exception er)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, er.Message + Environment.NewLine + er.StackTrace);
            }
        }

        /// <summary>
        /// Reads the API's current order-status alert flags into a new item. On any exception it
        /// logs the error and returns null.
        /// </summary>
        public static OrderStatusItems GetOrderStatusAlert()
        {
            try
            {
                OrderStatusItems orderStatusItems = Common.Get_TCTradeAdvAPILib_OrderStatusItems();
                MainContent.TradeAdvAPI.GetOrderStatusAlert(orderStatusItems);
                Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[GetOrderStatusAlert] AllFilled=" + orderStatusItems.AllFilled
                                    + " SomeFilled=" + orderStatusItems.SomeFilled
                                    + " Fail=" + orderStatusItems.Fail
                                    + " OrderSuccess=" + orderStatusItems.OrderSuccess
                                    + " TimeOut=" + orderStatusItems.TimeOut
                                    + " TimeOutSecond=" + orderStatusItems.TimeOutSecond
                                    + " TimeOutFilled=" + orderStatusItems.TimeOutFilled
                                    + " TimeOutFilledSecond=" + orderStatusItems.TimeOutFilledSecond);
                return orderStatusItems;
            }
            catch (Exception er)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, er.Message + Environment.NewLine + er.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Builds an order-security item for an account and symbol with every other field zero or
        /// empty. An item with this empty UserKey, if read back from the API, would be deleted by
        /// the refresh in GetOrderSecuritySettingFromTCore.
        /// </summary>
        public static OrderSecurityItem NewOrderSecurityItem(string broker_acc, string symbol)
        {
            try
            {
                OrderSecurityItem orderSecurityItem = Common.Get_TCTradeAdvAPILib_OrderSecurityItem();
                orderSecurityItem.Account = broker_acc;
                orderSecurityItem.Action = 0;
                orderSecurityItem.AlertID = "";
                orderSecurityItem.OcDelayTime = 0;
                orderSecurityItem.OpenLimit = 0;
                orderSecurityItem.Status = 0;
                orderSecurityItem.Symbol = symbol;
                orderSecurityItem.UserKey = "";
                return orderSecurityItem;
            }
            catch (Exception er)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, er.Message + Environment.NewLine + er.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Reads the current alert flags from the API, overwrites them from the static Alert*
        /// settings and writes them back in one call.
        /// </summary>
        public static void SetOrderStatusAlert()
        {
            try
            {
                // A null from GetOrderSecurityItem's counterpart GetOrderStatusAlert makes the
                // next field access throw; the catch below logs it and nothing is sent.
                OrderStatusItems orderStatusItems = GetOrderStatusAlert();
                // AllFilled, Fail and OrderSuccess turn on when either the popup flag or the sound
                // flag is "1"; SomeFilled, TimeOut and TimeOutFilled follow only their own flag.
                if (AlertAllCum == "1" || AlertAllCumSound == "1")
                {
                    orderStatusItems.AllFilled = 1;
                }
                else
                {
                    orderStatusItems.AllFilled = 0;
                }

                orderStatusItems.SomeFilled = AlertPartCum == "1" ? 1 : 0;

                if (AlertOrderFail == "1" || AlertOrderFailSound == "1")
                {
                    orderStatusItems.Fail = 1;
                }
                else
                {
                    orderStatusItems.Fail = 0;
                }

                if (AlertOrderSuccess == "1" || AlertOrderSuccessSound == "1")
                {
                    orderStatusItems.OrderSuccess = 1;
                }
                else
                {
                    orderStatusItems.OrderSuccess = 0;
                }

                // The two timeout second values are copied whether or not their timeout flag is
                // on.
                orderStatusItems.TimeOut = AlertOrderNoResponse == "1" ? 1 : 0;
                orderStatusItems.TimeOutFilled = AlertMarketNoResponse == "1" ? 1 : 0;
                orderStatusItems.TimeOutSecond = AlertOrderNoResponseTime;
                orderStatusItems.TimeOutFilledSecond = AlertMarketNoResponseTime;
                Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[SetOrderStatusAlert] AllFilled=" + orderStatusItems.AllFilled
                                    + " SomeFilled=" + orderStatusItems.SomeFilled
                                    + " Fail=" + orderStatusItems.Fail
                                    + " OrderSuccess=" + orderStatusItems.OrderSuccess
                                    + " TimeOut=" + orderStatusItems.TimeOut
                                    + " TimeOutSecond=" + orderStatusItems.TimeOutSecond
                                    + " TimeOutFilled=" + orderStatusItems.TimeOutFilled
                                    + " TimeOutFilledSecond=" + orderStatusItems.TimeOutFilledSecond);
                // The API receives the whole item, so fields not set above keep the values
                // GetOrderStatusAlert read.
                MainContent.TradeAdvAPI.SetOrderStatusAlert(orderStatusItems);
            }
            catch (Exception er)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, er.Message + Environment.NewLine + er.StackTrace);
            }
        }
    }
}
