/*
 * Keeps a WPF panel listing quote connections, Greeks entries and an option-data server, and
 * drives the reconnect and alert logic for two quote APIs. Callbacks from
 * MainContent.QuoteAccountAPI and MainContent.QuoteAdvAPI arrive here and update flags and retry
 * counters on MainContent. Per-quote data goes into static dictionaries, and the matching rows are
 * then built or reused in stackPanel1 on the dispatcher thread. Rows are nested as a category row,
 * then a QuoteListHeader, then group items that hold list items. UpdateConnectQuoteStatus later
 * reads the cached quote items to set the quote flags on the ConnectionWindow connection entries.
 * Because the caches are static, they outlive any one instance and are shared with every other
 * user of this class.
 */
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using PopupKeyboard;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Media3D;
using System.Windows.Threading;


namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteAccountEX.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteAccountEX : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set by the constructor to the most recently created instance, so other code can reach
        /// this control statically.
        /// </summary>
        public static QuoteAccountEX self = null;
        /// <summary>
        /// Headers keyed by quote group name; "OptionData" and "Greeks" are fixed keys used by the
        /// methods below.
        /// </summary>
        public static Dictionary<string, QuoteListHeader> dict_quoteHeader = new Dictionary<string, QuoteListHeader>();
        /// <summary>
        /// Group items keyed by group + "_" + brokerGroupName (for example "Greeks_" + brokerID).
        /// The option-data entry is the exception and uses the single key "OptionData".
        /// </summary>
        public static Dictionary<string, QuoteListGroupItemEX> dict_quoteGroupItem = new Dictionary<string, QuoteListGroupItemEX>();
        /// <summary>
        /// quoteAcc_OnQuoteStatus removes a quote ID from this list once a status for it arrives.
        /// </summary>
        public static List<string> list_waiting_connect_quoteid = new List<string>();
        /// <summary>
        /// Raw Greeks list string from the last quoteAdv_OnGreeksListUpadte; entries are separated
        /// by ';' and each holds at least greeksID,brokerID.
        /// </summary>
        public static string GreeksList = "";
        /// <summary>
        /// Set to the greeksID of the first list entry only when that entry is well formed;
        /// otherwise it keeps its earlier value.
        /// </summary>
        public static string default_greeksID = "";
        /// <summary>
        /// Maps greeksID to brokerID; it is cleared and rebuilt on each Greeks list update.
        /// </summary>
        public static Dictionary<string, string> dict_greeks_id = new Dictionary<string, string>();
        /// <summary>
        /// List items keyed by quote ID, plus the fixed keys "OptionData" and "Greeks_ICE". Entries
        /// are reused across updates and are not removed by the ClearQuoteList message.
        /// </summary>
        public static Dictionary<string, QuoteListItemEX> dict_quoteID_quoteListItem = new Dictionary<string, QuoteListItemEX>();
        /// <summary>
        /// Latest QuoteItem per QuoteID from the account API; UpdateConnectQuoteStatus scans it to
        /// match connections.
        /// </summary>
        private static Dictionary<string, TCQuoteAccountAPILib.QuoteItem> dict_quoteItem = new Dictionary<string, TCQuoteAccountAPILib.QuoteItem>();
        /// <summary>
        /// Two-level cache of quote items: QuoteGroup first, then QuoteID.
        /// </summary>
        public static Dictionary<string, Dictionary<string, TCQuoteAccountAPILib.QuoteItem>> dict_quote_group_id = new Dictionary<string, Dictionary<string, TCQuoteAccountAPILib.QuoteItem>>();
        public QuoteAccountEX()
        {
            InitializeComponent();

            // Assigned after InitializeComponent, so static callers only see an instance whose
            // named controls already exist.
            self = this;

            // In these MainContent modes the group box is collapsed and the scroll viewer margin
            // is zeroed, so the list fills the control.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = System.Windows.Visibility.Collapsed;
                scrollViewer.Margin = new Thickness(0);
            }

            // Subscribes this control to the "ClearQuoteList" message group, which is handled by
            // OnFrameworkMessageEx.
            Func.RegisterMessage(this, "ClearQuoteList");
        }

        /// <summary>
        /// Handles framework messages; only the "ClearQuoteList" group has an effect, and any
        /// exception is logged rather than thrown.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "ClearQuoteList")
                {
                    // Only header and group-item caches and the panel are cleared.
                    // dict_quoteID_quoteListItem and the quote item caches stay, so later updates
                    // reuse those list items.
                    dict_quoteHeader.Clear();
                    dict_quoteGroupItem.Clear();

                    stackPanel1.Children.Clear();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs quoteAccountAPIConnect on a new thread and returns at once. Each call starts
        /// another thread, including the retries from quoteAcc_OnCommandMsg.
        /// </summary>
        public void QuoteAccountAPIConnect()
        {
            Func.SystemLogger(LogStatus.INFORMATION, this, "[QuoteAccountAPIConnect]");
            Thread quoteAccountAPIConnectThread = new Thread(quoteAccountAPIConnect);
            quoteAccountAPIConnectThread.Start();
        }

        /// <summary>
        /// Same pattern as QuoteAccountAPIConnect, for the advanced quote API;
        /// quoteAdv_OnCommandMsg calls it when it retries.
        /// </summary>
        public void QuoteAdvAPIConnect()
        {
            Func.SystemLogger(LogStatus.INFORMATION, this, "[QuoteAdvAPIConnect]");
            Thread quoteAdvAPIConnectThread = new Thread(quoteAdvAPIConnect);
            quoteAdvAPIConnectThread.Start();
        }

        /// <summary>
        /// Does nothing when MainContent.QuoteAdvAPI is null; errors from the engine call are
        /// logged, not rethrown.
        /// </summary>
        public void StartGreekEngine()
        {
            try
            {
                if (MainContent.QuoteAdvAPI != null)
                {
                    Func.SystemLogger(LogStatus.INFORMATION, this, "QuoteAdvAPI.StartGreekEngine");
                    MainContent.QuoteAdvAPI.StartGreekEngine();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Mirror of StartGreekEngine: it stops the engine only when the API object exists and logs
        /// any exception.
        /// </summary>
        public void StopGreekEngine()
        {
            try
            {
                if (MainContent.QuoteAdvAPI != null)
                {
                    Func.SystemLogger(LogStatus.INFORMATION, this, "QuoteAdvAPI.StopGreekEngine");
                    MainContent.QuoteAdvAPI.StopGreekEngine();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Callback from the advanced quote API. MsgType 2 updates the connected flag; MsgType 1
        /// triggers retries or a tray alert.
        /// </summary>
        private void quoteAdv_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // The whole handler is queued to the UI dispatcher, so the connection state on
            // MainContent is changed on the UI thread in the order messages arrive.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                try
                {


                    // With MsgType 2, MsgCode 1 marks the API as connected and resets the retry
                    // counter, and MsgCode 0 marks it disconnected; other codes change nothing.
                    if (MsgType == 2)
                    {
                        switch (MsgCode)
                        {
                            case 0:
                                MainContent.quoteAdvAPI_connected = false;
                                break;

                            case 1:
                                MainContent.quoteAdvAPI_connected = true;
                                MainContent.quoteAdvAPI_connect_count = 0;
                                break;
                        }
                    }
                    else if (MsgType == 1)
                    {
                        // MsgType 1 is acted on only while the API is not marked connected.
                        if (!MainContent.quoteAdvAPI_connected)
                        {
                            // Up to three reconnects are made. A counter of 0, 1 or 2 is raised to
                            // 1, 2 or 3 and a connect starts; once it reads 3, only the tray alert
                            // is shown until a MsgCode 1 resets it.
                            if (MainContent.quoteAdvAPI_connect_count < 3)
                            {
                                MainContent.quoteAdvAPI_connect_count++;
                                QuoteAdvAPIConnect();
                            }
                            else
                            {
                                // Queues a further dispatcher operation for the tray message,
                                // which runs after the current handler has finished.
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    try
                                    {
                                        MainContent.self.ShowSystemTrayMessage(Func.GetResource("APPM.k918.1", "QuoteAdvAPI Error").ToString(), MsgString, "", "");
                                    }
                                    catch (Exception ex)
                                    {

                                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Callback from the advanced API with the Greeks list. It stores the list, rebuilds the
        /// Greeks rows and, when a member API exists, publishes the list and may start the engine.
        /// </summary>
        private void quoteAdv_OnGreeksListUpadte(string greeksList)
        {
            try
            {
                Func.SystemLogger(LogStatus.INFORMATION, this, "GreeksList=" + greeksList);

                // Stored before AddGreeksQuoteItem, which reads the list on the dispatcher thread.
                GreeksList = greeksList;
                AddGreeksQuoteItem(GreeksList);

                // Publishing, the settings message and the engine autostart all depend on
                // MainContent.memberAPI; without it only the UI rows are built.
                if (MainContent.memberAPI != null)
                {
                    object outObject = null;
                    MainContent.memberAPI.TopicPublish("App_GreeksList", 0, GreeksList, ref outObject);

                    // Sends a function message named "ShowTCoreGreeksSetting" through the
                    // framework after the list has been published.
                    Func.SendMessage(this, MessageType.Function, 1, "ShowTCoreGreeksSetting");

                    // The engine starts here only when the saved app value "StartGreekEngine"
                    // equals "1". The default "0" leaves it stopped.
                    string strStartGreekEngine = Func.GetAppGlobalPermanentData("StartGreekEngine", "0", false);
                    Func.SystemLogger(LogStatus.INFORMATION, this, "StartGreekEngine=" + strStartGreekEngine);
                    if (strStartGreekEngine == "1")
                    {
                        StartGreekEngine();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Callback from the quote account API. Unlike the advanced handler, it runs on the calling
        /// thread and only the tray alert is queued to the dispatcher.
        /// </summary>
        private void quoteAcc_OnCommandMsg(int MsgType, int MsgCode, string Msg)
        {
            try
            {
                // MsgType 2 with MsgCode 11 returns before the log line, so these messages are
                // neither logged nor acted on.
                if (MsgType == 2 && MsgCode == 11)
                {
                    return;
                }


                Func.SystemLogger(LogStatus.INFORMATION, this, "[quoteAcc_OnCommandMsg] MsgType=" + MsgType + " MsgCode=" + MsgCode + " Msg=" + Msg);

                if (MsgType == 2)
                {
                    switch (MsgCode)
                    {
                        case 0:
                            MainContent.quoteAccountAPI_connected = false;
                            break;

                        case 1:
                            MainContent.quoteAccountAPI_connected = true;
                            MainContent.quoteAccountAPI_connect_count = 0;
                            break;
                    }
                }
                else if (MsgType == 1)
                {
                    // The reconnect and alert path for MsgType 1 runs only when the common
                    // property "SystemAlertMessage" is "1" (the default). Any other value also
                    // turns off the reconnect.
                    string strSystemAlertMessage = Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString();
                    if (strSystemAlertMessage == "1")
                    {
                        // Same retry rule as the advanced API: up to three reconnects while
                        // disconnected, then a tray alert until MsgCode 1 resets the counter.
                        if (!MainContent.quoteAccountAPI_connected)
                        {
                            if (MainContent.quoteAccountAPI_connect_count < 3)
                            {
                                MainContent.quoteAccountAPI_connect_count++;
                                QuoteAccountAPIConnect();
                            }
                            else
                            {
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    try
                                    {
                                        MainContent.self.ShowSystemTrayMessage(Func.GetResource("APPM.k918", "QuoteAPI Error").ToString(), Msg, "", "");
                                    }
                                    catch (Exception ex)
                                    {

                                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// 將報價伺服器的item加到畫面上
        /// </summary>
        public void AddOptionDataServerQuoteItem(string ServerName, string ServerAddress, int Status)
        {
            // All panel work is queued to the dispatcher, so this method can be called from the
            // API callback thread; it is called from quoteAcc_OnQuoteStatus.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {

                    // Looks for an existing "OptionData" category row so that repeated server
                    // updates do not add a second one.
                    QuoteListCategoryItemEX categoryItem = null;
                    foreach (var item in stackPanel1.Children)
                    {
                        QuoteListCategoryItemEX curItem = item as QuoteListCategoryItemEX;
                        if (curItem != null)
                        {
                            if (!string.IsNullOrEmpty(curItem.cate) && curItem.cate == "OptionData")
                            {
                                categoryItem = curItem;
                                break;
                            }
                        }
                    }

                    if (categoryItem == null)
                    {
                        categoryItem = new QuoteListCategoryItemEX();
                        categoryItem.cate = "OptionData";
                        categoryItem.text.Text = Func.GetResource("SM.k157", "Option Data Service").ToString();
                        // Inserted at index 0, so the option-data category sits at the top of the
                        // panel; rows inserted later at 0 go above it.
                        stackPanel1.Children.Insert(0, categoryItem);
                    }

                    QuoteListItemEX optionDataItemEx = null;
                    // A single list item under the fixed key "OptionData" holds the server entry;
                    // each call overwrites its name, broker group name and status.
                    if (dict_quoteID_quoteListItem.ContainsKey("OptionData"))
                    {
                        optionDataItemEx = dict_quoteID_quoteListItem["OptionData"];
                    }

                    if (optionDataItemEx == null)
                    {
                        optionDataItemEx = new QuoteListItemEX();
                        optionDataItemEx.quoteid = "OptionData";
                        dict_quoteID_quoteListItem["OptionData"] = optionDataItemEx;




                        optionDataItemEx.group = "OptionData";

                    }
                    // quotename and brokerGroupName both take ServerName, and brokerGroupName then
                    // serves as the key in the group item's dictionary below.
                    optionDataItemEx.quotename = ServerName;
                    optionDataItemEx.brokerGroupName = ServerName;
                    optionDataItemEx.status = Status;

                    QuoteListHeader quoteListHeader = null;
                    if (dict_quoteHeader.ContainsKey("OptionData"))
                    {
                        quoteListHeader = dict_quoteHeader["OptionData"];
                    }
                    // The header is created once and placed directly after the option-data
                    // category row; later calls reuse the cached header.
                    if (quoteListHeader == null)
                    {
                        quoteListHeader = new QuoteListHeader("OptionData");
                        dict_quoteHeader["OptionData"] = quoteListHeader;

                        // The header is inserted at the category row's index + 1, which puts it
                        // right below the category. The loop breaks after the first insert.
                        if (!stackPanel1.Children.Contains(quoteListHeader))
                        {
                            foreach (var item in stackPanel1.Children)
                            {
                                if (item is QuoteListCategoryItemEX)
                                {
                                    if (categoryItem.cate == "OptionData")
                                    {
                                        stackPanel1.Children.Insert(stackPanel1.Children.IndexOf(categoryItem) + 1, quoteListHeader);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // A new group item is built on each call and replaces the cached one under
                    // "OptionData", carrying the latest server address.
                    QuoteListGroupItemEX quoteListGroupItem = new QuoteListGroupItemEX("OptionData", ServerName);
                    quoteListGroupItem.ServerAddress = ServerAddress;
                    dict_quoteGroupItem["OptionData"] = quoteListGroupItem;
                    quoteListGroupItem.dict_brokerGroupName_quoteListItem[optionDataItemEx.brokerGroupName] = optionDataItemEx;
                    // Clearing the header's group dictionary before AddItem leaves only the newest
                    // server group under the option-data header.
                    quoteListHeader.dict_quoteListGroupItem.Clear();
                    quoteListHeader.AddItem(quoteListGroupItem);

                    // If the info page is open and showing the option-data group, it is told to
                    // refresh so the new status and address appear.
                    if (QuoteInfoPageEX.self != null)
                    {
                        if (QuoteInfoPageEX.self.group == optionDataItemEx.group)
                        {
                            QuoteInfoPageEX.self.UpdateAccountInfo();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// 將Greeks的item加到畫面上
        /// </summary>
        /// <param name="GreeksList"></param>
        private void AddGreeksQuoteItem(string GreeksList)
        {
            // Builds the Greeks category, header and per-broker group items from a
            // "greeksID,brokerID;..." string.
            Func.SystemLogger(LogStatus.INFORMATION, this, "[AddGreeksQuoteItem] GreeksList=" + GreeksList);

            // Cleared on the calling thread before the rebuild is queued, so until the dispatcher
            // runs the loop the dictionary stays empty.
            dict_greeks_id.Clear();

            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    // String.Split always returns at least one element, so the check below always
                    // passes and the category row is inserted even for an empty list.
                    string[] greeksList = GreeksList.Split(';');
                    // Each call inserts a new Greeks category row at index 0, placing it above any
                    // existing rows.
                    if (greeksList.Length > 0)
                    {
                        QuoteListCategoryItemEX categoryItem = new QuoteListCategoryItemEX();
                        categoryItem.cate = "Greeks";
                        categoryItem.text.Text = Func.GetResource("SM.k148", "Greeks Quote Service").ToString();
                        stackPanel1.Children.Insert(0, categoryItem);
                        QuoteListHeader quoteListHeader = null;

                        for (int i = 0; i < greeksList.Length; i++)
                        {
                            // Entries with fewer than two comma-separated parts are skipped. For
                            // "G1,B1;bad;G2,B2" only G1 and G2 are used.
                            string[] gl = greeksList[i].Split(',');
                            if (gl.Length < 2)
                                continue;
                            string greeksID = gl[0];
                            string brokerID = gl[1];


                            // Only the entry at index 0 sets the default. If that first entry is
                            // skipped for being malformed, default_greeksID is not changed.
                            if (i == 0)
                            {
                                default_greeksID = greeksID;
                            }

                            dict_greeks_id[greeksID] = brokerID;

                            // Every entry shares one list item under "Greeks_ICE". Its fields are
                            // overwritten per entry, so after the loop it holds the last valid
                            // entry's IDs.
                            QuoteListItemEX itemEx = null;
                            if (dict_quoteID_quoteListItem.ContainsKey("Greeks_ICE"))
                            {
                                itemEx = dict_quoteID_quoteListItem["Greeks_ICE"];
                            }

                            if (itemEx == null)
                            {
                                itemEx = new QuoteListItemEX();
                                itemEx.quoteid = "Greeks_ICE";
                                dict_quoteID_quoteListItem["Greeks_ICE"] = itemEx;


                            }
                            itemEx.greeksID = greeksID;
                            itemEx.quotename = "Greeks_ICE";
                            itemEx.group = "Greeks";
                            itemEx.brokerGroupName = brokerID;

                            // One header per call is created lazily on the first valid entry and
                            // cached under "Greeks", replacing any earlier one.
                            if (quoteListHeader == null)
                            {
                                quoteListHeader = new QuoteListHeader("Greeks");
                                dict_quoteHeader["Greeks"] = quoteListHeader;
                            }

                            // The header is placed right after the Greeks category row created
                            // above.
                            if (!stackPanel1.Children.Contains(quoteListHeader))
                            {
                                foreach (var item in stackPanel1.Children)
                                {
                                    if (item is QuoteListCategoryItemEX)
                                    {
                                        if (categoryItem.cate == "Greeks")
                                        {
                                            stackPanel1.Children.Insert(stackPanel1.Children.IndexOf(categoryItem) + 1, quoteListHeader);
                                            break;
                                        }
                                    }
                                }
                            }

                            // A group item is created only for a broker not yet in
                            // dict_quoteGroupItem. Brokers already seen in an earlier update are
                            // not re-added to the new header.
                            QuoteListGroupItemEX quoteListGroupItem = null;
                            if (!dict_quoteGroupItem.ContainsKey("Greeks_" + brokerID))
                            {
                                quoteListGroupItem = new QuoteListGroupItemEX("Greeks", brokerID);
                                dict_quoteGroupItem["Greeks_" + brokerID] = quoteListGroupItem;

                                if (!quoteListGroupItem.dict_brokerGroupName_quoteListItem.ContainsKey(itemEx.brokerGroupName))
                                {
                                    quoteListGroupItem.dict_brokerGroupName_quoteListItem[itemEx.brokerGroupName] = itemEx;
                                }

                                quoteListHeader.AddItem(quoteListGroupItem);
                            }


                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }


        /// <summary>
        /// Status callback from the account API for one quote ID. It refreshes caches on the
        /// calling thread, rebuilds the matching panel rows on the dispatcher, and in mode "4"
        /// updates the connection flags.
        /// </summary>
        private void quoteAcc_OnQuoteStatus(string QuoteID, int Status)
        {
            Func.SystemLogger(LogStatus.INFORMATION, this, "[quoteAcc_OnQuoteStatus] QuoteID=" + QuoteID + " Status=" + Status);

            try
            {

                // The fixed ID "GREEKS.SERVER" also drives the option-data row. Its account info
                // string is split into server name and address before the normal handling below.
                if (QuoteID == "GREEKS.SERVER")
                {
                    string strInfo = MainContent.QuoteAccountAPI.GetAccountInfo("GREEKS.SERVER");
                    Func.SystemLogger(LogStatus.INFORMATION, this, "[quoteAcc_OnCommandMsg] accInfo=" + strInfo);
                    if (!string.IsNullOrEmpty(strInfo))
                    {
                        // The info string is split on this literal separator, so
                        // "name<sep>address" yields both parts. With no separator, only the name
                        // is set and the address stays "".
                        string seperator = "\\\\|||//";
                        string[] strInfoList = strInfo.Split(new string[] { seperator }, StringSplitOptions.None);
                        string ServerName = "";
                        string ServerAddress = "";
                        // Only non-empty info reaches this point, so at least the name is filled.
                        if (strInfoList.Length > 0)
                        {
                            ServerName = strInfoList[0];
                        }

                        if (strInfoList.Length > 1)
                        {
                            ServerAddress = strInfoList[1];
                        }

                        Func.SystemLogger(LogStatus.INFORMATION, this, "[quoteAcc_OnCommandMsg] ServerName=" + ServerName);
                        Func.SystemLogger(LogStatus.INFORMATION, this, "[quoteAcc_OnCommandMsg] ServerAddress=" + ServerAddress);
                        AddOptionDataServerQuoteItem(ServerName, ServerAddress, Status);

                    }
                }


                // Receiving any status for a quote ID takes it off the waiting list.
                if (list_waiting_connect_quoteid.Contains(QuoteID))
                {
                    list_waiting_connect_quoteid.Remove(QuoteID);
                }

                // Collects the matching quote item off the UI thread so that the dispatcher lambda
                // only has to touch controls.
                List<TCQuoteAccountAPILib.QuoteItem> quotelist = new List<TCQuoteAccountAPILib.QuoteItem>();

                // GetList with index -1 and a null item is used to get the count; each index is
                // then fetched into a fresh QuoteItem.
                int quoteCount = MainContent.QuoteAccountAPI.GetList(-1, null);
                Func.SystemLogger(LogStatus.INFORMATION, this, "[quoteAcc_OnQuoteStatus] quoteCount=" + quoteCount);
                for (int i = 0; i < quoteCount; i++)
                {
                    // A fresh object for each index, so every item that is kept in the caches is
                    // its own instance.
                    TCQuoteAccountAPILib.QuoteItem quoteItem = Common.Get_TCQuoteAccountAPILib_QuoteItem();
                    if (MainContent.QuoteAccountAPI.GetList(i, quoteItem) > 0)
                    {
                        // Only the entry whose QuoteID matches the callback is cached. The loop
                        // stops at the first match, so the list holds at most one item.
                        if (quoteItem.QuoteID == QuoteID)
                        {
                            quotelist.Add(quoteItem);
                            dict_quoteItem[quoteItem.QuoteID] = quoteItem;
                            Func.SystemLogger(LogStatus.INFORMATION, this, "[quoteAcc_OnQuoteStatus] QuoteItem LoginID=" + quoteItem.LoginID + " QuoteGroup=" + quoteItem.QuoteGroup + " QuoteID=" + quoteItem.QuoteID + " QuoteName=" + quoteItem.QuoteName + " BrokerGroupName=" + quoteItem.BrokerGroupName + " Status=" + quoteItem.Status);

                            if (!dict_quote_group_id.ContainsKey(quoteItem.QuoteGroup))
                            {
                                Dictionary<string, TCQuoteAccountAPILib.QuoteItem> dicts = new Dictionary<string, TCQuoteAccountAPILib.QuoteItem>();
                                dict_quote_group_id[quoteItem.QuoteGroup] = dicts;
                            }

                            dict_quote_group_id[quoteItem.QuoteGroup][quoteItem.QuoteID] = quoteItem;
                            break;
                        }
                    }
                }

                // Background priority lets the panel rebuild run after other pending dispatcher
                // work. UpdateConnectQuoteStatus below can run before this lambda does.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    try
                    {
                        foreach (TCQuoteAccountAPILib.QuoteItem quoteItem in quotelist)
                        {
                            // Each quote ID keeps one list item across updates; only its fields
                            // are refreshed from the latest QuoteItem.
                            QuoteListItemEX itemEx = null;
                            if (dict_quoteID_quoteListItem.ContainsKey(quoteItem.QuoteID))
                            {
                                itemEx = dict_quoteID_quoteListItem[quoteItem.QuoteID];
                            }

                            if (itemEx == null)
                            {
                                itemEx = new QuoteListItemEX();
                                itemEx.quoteid = quoteItem.QuoteID;
                                dict_quoteID_quoteListItem[itemEx.quoteid] = itemEx;
                            }
                            itemEx.quotename = quoteItem.QuoteName;
                            itemEx.loginid = quoteItem.LoginID;
                            // Group and broker group names are trimmed here but not in
                            // dict_quote_group_id, so both caches can hold keys differing in
                            // whitespace.
                            itemEx.group = quoteItem.QuoteGroup.Trim();
                            itemEx.brokerGroupName = quoteItem.BrokerGroupName.Trim();

                            itemEx.isBackup = quoteItem.IsBackup;
                            itemEx.isDefault = quoteItem.IsDefault;
                            itemEx.needpassword = quoteItem.NeedPassword;
                            itemEx.status = quoteItem.Status;
                            itemEx.memoCode = quoteItem.MemoCode;

                            QuoteListHeader quoteListHeader = null;

                            // Headers are looked up by trimmed group name and created on first
                            // use.
                            if (!dict_quoteHeader.ContainsKey(itemEx.group))
                            {
                                quoteListHeader = new QuoteListHeader(itemEx.group);
                                dict_quoteHeader[itemEx.group] = quoteListHeader;
                            }
                            else
                            {
                                quoteListHeader = dict_quoteHeader[itemEx.group];
                            }

                            QuoteListGroupItemEX quoteListGroupItem = null;
                            // Group items are keyed by "group_broker". For example, group "G" with
                            // broker "B" becomes "G_B", which a later quote sharing both names
                            // reuses.
                            if (!dict_quoteGroupItem.ContainsKey(itemEx.group + "_" + itemEx.brokerGroupName))
                            {
                                quoteListGroupItem = new QuoteListGroupItemEX(itemEx.group, itemEx.brokerGroupName);
                                dict_quoteGroupItem[itemEx.group + "_" + itemEx.brokerGroupName] = quoteListGroupItem;
                            }
                            else
                            {
                                quoteListGroupItem = dict_quoteGroupItem[itemEx.group + "_" + itemEx.brokerGroupName];
                            }

                            // The first list item registered for a broker group name stays; later
                            // items with the same name are not added to the dictionary.
                            if (!quoteListGroupItem.dict_brokerGroupName_quoteListItem.ContainsKey(itemEx.brokerGroupName))
                            {
                                quoteListGroupItem.dict_brokerGroupName_quoteListItem[itemEx.brokerGroupName] = itemEx;
                            }

                            // Called on every status update, including for a group item the header
                            // already holds.
                            quoteListHeader.AddItem(quoteListGroupItem);

                            // Checks for a category row for the group, since only this path adds
                            // categories at the end of the panel, titled with the raw group name.
                            bool bCategoryExist = false;
                            foreach (var item in stackPanel1.Children)
                            {
                                QuoteListCategoryItemEX curItem = item as QuoteListCategoryItemEX;
                                if (curItem != null)
                                {
                                    if (curItem.cate == itemEx.group)
                                    {
                                        bCategoryExist = true;
                                        break;
                                    }
                                }
                            }

                            // New group categories are appended, which keeps them below the
                            // option-data and Greeks rows inserted at index 0.
                            if (!bCategoryExist)
                            {
                                QuoteListCategoryItemEX categoryItem = new QuoteListCategoryItemEX();
                                categoryItem.cate = itemEx.group;
                                categoryItem.text.Text = itemEx.group;
                                stackPanel1.Children.Add(categoryItem);
                            }

                            // The header goes directly after its category row, so each group reads
                            // as category, then header.
                            if (!stackPanel1.Children.Contains(quoteListHeader))
                            {
                                foreach (var item in stackPanel1.Children)
                                {
                                    QuoteListCategoryItemEX curItem = item as QuoteListCategoryItemEX;
                                    if (curItem != null)
                                    {
                                        if (curItem.cate == itemEx.group)
                                        {
                                            stackPanel1.Children.Insert(stackPanel1.Children.IndexOf(curItem) + 1, quoteListHeader);
                                            break;
                                        }
                                    }
                                }
                            }

                            // Refreshes the info page only when it is showing the group this quote
                            // belongs to.
                            if (QuoteInfoPageEX.self != null)
                            {
                                if (QuoteInfoPageEX.self.group == itemEx.group)
                                {

                                    QuoteInfoPageEX.self.UpdateAccountInfo();


                                }
                            }
                        }

                        // After the rebuild, each non-Greeks category row is hidden when nothing
                        // but another category (or the end of the panel) follows it. For example,
                        // [Cat A, Cat B, Header B] hides A and shows B.
                        foreach (var item in stackPanel1.Children)
                        {
                            QuoteListCategoryItemEX curItem = item as QuoteListCategoryItemEX;
                            if (curItem != null)
                            {
                                if (curItem.cate != "Greeks")
                                {
                                    // The last child has no next element, so it is checked first
                                    // to avoid indexing past the end.
                                    if (stackPanel1.Children.IndexOf(curItem) == stackPanel1.Children.Count - 1)
                                    {
                                        curItem.Visibility = System.Windows.Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        int indexOfCur = stackPanel1.Children.IndexOf(curItem);
                                        if (stackPanel1.Children[indexOfCur + 1] is QuoteListCategoryItemEX)
                                        {
                                            curItem.Visibility = System.Windows.Visibility.Collapsed;
                                        }
                                        else
                                        {
                                            curItem.Visibility = System.Windows.Visibility.Visible;
                                        }
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));

                // Only in window mode "4" are the quote flags on the connection entries refreshed
                // after each status.
                if (MainContent.MainWindowPostfix == "4")
                {
                    UpdateConnectQuoteStatus();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            Func.SystemLogger(LogStatus.INFORMATION, this, "[quoteAcc_OnQuoteStatus] QuoteID=" + QuoteID + " Status=" + Status + " ......end");
        }

        /// <summary>
        /// For each entry in the two connection lists, sets QuoteChecked and QuoteEnable from the
        /// cached quote items. Any exception is logged against Application.Current.
        /// </summary>
        public static void UpdateConnectQuoteStatus()
        {
            try
            {
                foreach (var connData in ConnectionWindow.connDatas)
                {
                    bool bHasQuoteEnable = false;
                    // The broker ID to match is SelectBrokerID, or BrokerID when that is empty.
                    string brokerid = connData.SelectBrokerID;
                    if (string.IsNullOrEmpty(connData.SelectBrokerID))
                    {
                        brokerid = connData.BrokerID;
                    }

                    // Only the part before the first comma is kept. "A,B" becomes "A", while a
                    // string that starts with a comma is left unchanged because IndexOf returns 0.
                    if (brokerid.IndexOf(",") > 0)
                    {
                        brokerid = brokerid.Split(',')[0];
                    }

                    // Entries with a Status other than 2 always end with both flags false.
                    if (connData.Status == 2)
                    {
                        // ToList takes a copy of the values, so the scan iterates over a snapshot
                        // of the cache.
                        foreach (TCQuoteAccountAPILib.QuoteItem quoteItem in dict_quoteItem.Values.ToList<TCQuoteAccountAPILib.QuoteItem>())
                        {
                            // A quote matches if its ID equals the chosen broker ID or appears as
                            // a substring of BrokerID. With BrokerID "A,B", quote "B" matches
                            // through Contains; the first match decides.
                            if (brokerid == quoteItem.QuoteID || connData.BrokerID.Contains(quoteItem.QuoteID))
                            {
                                bHasQuoteEnable = true;
                                // Quote status 1 gives checked and enabled; 0 or 3 gives checked
                                // but disabled; any other value gives unchecked but enabled.
                                if (quoteItem.Status == 1)
                                {
                                    connData.QuoteChecked = true;
                                    if (connData.Status == 2)
                                    {
                                        connData.QuoteEnable = true;
                                    }
                                    else
                                    {
                                        connData.QuoteEnable = false;
                                    }

                                }
                                else if (quoteItem.Status == 0 || quoteItem.Status == 3)
                                {
                                    connData.QuoteChecked = true;
                                    connData.QuoteEnable = false;
                                }
                                else
                                {
                                    connData.QuoteChecked = false;
                                    if (connData.Status == 2)
                                    {
                                        connData.QuoteEnable = true;
                                    }
                                    else
                                    {
                                        connData.QuoteEnable = false;
                                    }
                                }
                                break;
                            }
                        }

                        // If no cached quote matched, both flags are reset so that stale values
                        // from an earlier pass are not kept.
                        if (bHasQuoteEnable == false)
                        {
                            connData.QuoteChecked = false;
                            connData.QuoteEnable = false;
                        }
                    }
                    else
                    {
                        connData.QuoteEnable = false;
                        connData.QuoteChecked = false;
                    }
                }

                // Same matching for the login connection list. Here only quote status 0 gives
                // checked-but-disabled; status 3 falls to the last branch.
                foreach (var connData in ConnectionWindow.connDatas_login)
                {
                    bool bHasQuoteEnable = false;
                    string brokerid = connData.SelectBrokerID;
                    if (string.IsNullOrEmpty(connData.SelectBrokerID))
                    {
                        brokerid = connData.BrokerID;
                    }

                    if (brokerid.IndexOf(",") > 0)
                    {
                        brokerid = brokerid.Split(',')[0];
                    }

                    if (connData.Status == 2)
                    {
                        foreach (TCQuoteAccountAPILib.QuoteItem quoteItem in dict_quoteItem.Values.ToList<TCQuoteAccountAPILib.QuoteItem>())
                        {
                            if (brokerid == quoteItem.QuoteID || connData.BrokerID.Contains(quoteItem.QuoteID))
                            {
                                bHasQuoteEnable = true;
                                if (quoteItem.Status == 1)
                                {
                                    connData.QuoteChecked = true;
                                    if (connData.Status == 2)
                                    {
                                        connData.QuoteEnable = true;
                                    }
                                    else
                                    {
                                        connData.QuoteEnable = false;
                                    }

                                }
                                else if (quoteItem.Status == 0)
                                {
                                    // Status 0 marks the quote checked but not enabled for this
                                    // login entry.
                                    connData.QuoteChecked = true;
                                    connData.QuoteEnable = false;
                                }
                                else
                                {
                                    // Any status other than 1 or 0, including 3 in this loop,
                                    // clears QuoteChecked; QuoteEnable is set according to the
                                    // entry's Status.
                                    connData.QuoteChecked = false;
                                    if (connData.Status == 2)
                                    {
                                        connData.QuoteEnable = true;
                                    }
                                    else
                                    {
                                        connData.QuoteEnable = false;
                                    }
                                }
                                break;
                            }
                        }

                        if (bHasQuoteEnable == false)
                        {
                            connData.QuoteChecked = false;
                            connData.QuoteEnable = false;
                        }
                    }
                    else
                    {
                        connData.QuoteEnable = false;
                        connData.QuoteChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
