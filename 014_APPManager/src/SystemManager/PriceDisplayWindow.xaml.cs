/*
 * Lets the user browse a quote service's symbol classification tree and remembers where they
 * stopped. One static TCQuoteAPIEx client is shared by all instances; Loaded connects it on a
 * worker thread, and a three-second timer repeatedly asks it for the exchange list and fills the
 * exchange combo box on the UI thread. Choosing an exchange saves it and rebuilds the top level of
 * the tree. Expanding or selecting a node asks the client for the next level, using the
 * comma-separated path kept in each node's Tag. When the answer begins with "TC." the path counts
 * as complete: it is saved as DefaultClassID and no children are added. The saved
 * DefaultSymbolClassType and DefaultClassID are used to reselect the earlier exchange and walk
 * back down to the saved node, one level at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;

/// <summary>
/// PriceDisplayWindow.xaml 的互動邏輯
/// </summary>
namespace APPManager.SystemManager
{
    public partial class PriceDisplayWindow : Window
    {
        //TCore
        static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null;
        /// <summary>
        /// The saved comma-separated path, read once in the constructor; the tree is walked toward
        /// it only while m_key is empty.
        /// </summary>
        private string defaultClassID = string.Empty;
        /// <summary>
        /// Cleared when a path reaches a "TC." result.
        /// </summary>
        private string targetSymbol = string.Empty;
        private Dictionary<string, string> dict_classID;
        /// <summary>
        /// The saved exchange choice, matched against either the name or the display text of each
        /// exchange entry.
        /// </summary>
        private string DefaultSymbolClassType = string.Empty;
        /// <summary>
        /// The first element of every tree node's Tag, and the first key passed to
        /// GetSymbolClassifications in GetGroupList.
        /// </summary>
        private string m_classification = string.Empty; //US, CME ....
        /// <summary>
        /// Empty until a path has been completed in GetChildItem, and reset by a classification
        /// update. While it is empty, the default-path restore keeps running.
        /// </summary>
        private string m_key = string.Empty; //Classification Key US,ETF,XLB,GLD,

        private List<TreeViewItem> treeViewItemList;

        private bool isFirstTime = true;
        /// <summary>
        /// Written from the client's status callback and read before connecting, so Loaded does not
        /// call Connect again while connected.
        /// </summary>
        private bool tcoreIsConnected = false;
        List<string> list_class;

        private Timer groupListTimer;
        /// <summary>
        /// Three seconds. The timer also starts with a due time of zero, so the first exchange
        /// query runs immediately.
        /// </summary>
        private const int GetGroupListTimeInterval = 1000 * 3;  //定期要求的 TimerInterval

        private DataView _rootNodes;
        public DataView RootNodes { get { return _rootNodes; } }

        /// <summary>
        /// Reads the saved exchange and class path, creates the windows' shared quote client once
        /// and hooks its handlers to it (Loaded connects it), and starts the exchange-list timer.
        /// </summary>
        public PriceDisplayWindow()
        {
            InitializeComponent();
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }
            this.Loaded += new RoutedEventHandler(PriceDisplayWindow_Loaded);
            this.Closing += new System.ComponentModel.CancelEventHandler(QuoteAccountWindow_Closing);
            comboBox_exchange.SelectionChanged += new SelectionChangedEventHandler(comboBox_exchange_SelectionChanged);

            dict_classID = new Dictionary<string, string>();
            list_class = new List<string>();
            defaultClassID = Func.GetAppProperty("DefaultClassID", "").ToString();
            DefaultSymbolClassType = Func.GetAppProperty("DefaultSymbolClassType", "").ToString();

            // The client is static and created only once, so these handlers are attached only for
            // the window instance that creates it.
            if (QuoteAPI == null)
            {
                QuoteAPI = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
                QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
                QuoteAPI.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
            }
            // The timer is kept in a field, so it is not garbage collected and keeps firing.
            SetGetGroupListTimer(GetGroupListTimeInterval);
        }

        private void QuoteAccountWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            Button CloseButton = this.GetTemplateChild("PART_Close") as Button;
            if (CloseButton != null)
                CloseButton.Click += new RoutedEventHandler(btn_close_Click);

            Border Title = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (Title != null)
                Title.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NORMAL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void PriceDisplayWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Connecting runs on a separate thread, so a slow Connect does not hold up the UI
            // thread while the window is loading.
            new Thread(new ThreadStart(() =>
            {
                try
                {
                    if (!tcoreIsConnected && QuoteAPI != null)
                    {
                        // The host falls back to "." when nothing is stored.
                        string hostAddress = Func.GetAppGlobalPermanentData("TCHostAddress", ".", false).ToString();
                        string systemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();
                        // In a simulation session the system name gets "_SIM" appended, so "Quote"
                        // becomes "Quote_SIM".
                        if (Common.SessionType == "SIM")
                        {
                            systemName += "_SIM";
                        }
                        string serviceKey = "YOUR_SERVICE_KEY";
                        Func.SystemLogger(LogStatus.DEBUG, this, "QuoteAPI.Connect HostAddress=" + hostAddress + " SystemName=" + systemName);
                        int ret = QuoteAPI.Connect(hostAddress, systemName, serviceKey, 0);
                        // The return code is only traced; the connected state is set later, by
                        // QuoteAPI_OnCommandMsg.
                        Trace.WriteLine("ret = " + ret);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.NORMAL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            })).Start();
        }

        #region 交易所商品群
        //取得交易所商品群 

        //QuoteAPI FC event
        //分類樹更新時
        //[QuoteAPI_OnSymbolClassficationsUpdate] 
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, "[QuoteAPI_OnSymbolClassificationsUpdate]");
                // Clearing m_key re-enables the default-path restore in GetGroupList and
                // GetChildItem for the refreshed tree.
                m_key = string.Empty;

                // Refreshes the exchange list right away instead of waiting for the next timer
                // tick; the state argument is unused.
                GetSymbolClassification(null);
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NORMAL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        //TCore
        //[QuoteAPI_OnCommandMsg] MessageType='2', MessageCode='1', MessageString='CONNECT_STATUS_CONNECTED'.
        //[QuoteAPI_OnCommandMsg] MessageType='2', MessageCode='0', MessageString='CONNECT_STATUS_DISCONNECTED'.
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Only network connection-status messages are handled; every other message type and
            // status code leaves the state unchanged.
            if (MsgType == (int)CmdMsgType.COMMAND_TYPE_NETWORK_CONNECT_STATUS)
            {
                switch (MsgCode)
                {
                    case (int)ConnectStatus.CONNECT_STATUS_DISCONNECTED:
                        tcoreIsConnected = false;
                        break;
                    case (int)ConnectStatus.CONNECT_STATUS_CONNECTED:
                        Func.SystemLogger(LogStatus.DEBUG, this, "[CONNECT_STATUS_CONNECTED]");
                        tcoreIsConnected = true;
                        if (isFirstTime)
                        {
                            isFirstTime = false;
                        }
                        break;
                }
            }
        }

        //分類下拉選單
        private void comboBox_exchange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try 
            {
                // When the items are cleared the selection becomes null, and the dereference below
                // throws into the outer catch, which logs it.
                ComboBoxItem combobox_item = comboBox_exchange.SelectedItem as ComboBoxItem;
                m_classification = combobox_item.Name;
                // Saved before loading, so the next GetSymbolClassification pass selects this
                // exchange again.
                Func.SetAppProperty("DefaultSymbolClassType", combobox_item.Name);

                // GetGroupList only clears fields and posts its UI work to the Dispatcher, so it
                // can run on this worker thread.
                Thread t = new Thread(new ThreadStart(() => 
                { 
                    try 
                    {
                        GetGroupList();
                    }
                    catch (Exception ex) 
                    {
                        Func.SystemLogger(LogStatus.NORMAL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                    }
                }));
                t.SetApartmentState(ApartmentState.MTA);
                t.Start();
                
            } 
            catch (Exception ex) 
            {
                Func.SystemLogger(LogStatus.NORMAL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }

        }
        #endregion


        /// <summary>
        /// 取得子層清單
        /// value e.g. US,ETF,XBL,GLD
        /// </summary>
        private void GetChildItem(TreeViewItem tvItem)
        {
            try
            {
                if (tvItem != null && tvItem.Tag != null)
                {
                    string parmkey = tvItem.Tag.ToString();
                    bool isFirst = true;
                    // A first child with a non-empty Tag means the children are already loaded, so
                    // no query is made; a placeholder is removed before loading.
                    if (tvItem.Items.Count > 0)
                    {
                        if ((tvItem.Items[0] as TreeViewItem).Tag.ToString().Length > 0)
                        {
                            isFirst = false;
                        }
                        else
                        {
                            tvItem.Items.Clear();
                        }
                    }
                    
                    if (parmkey != null && parmkey.Length > 0)
                    {
                        if (isFirst)
                        {
                            string[] keysplit = parmkey.Split(',');
                            
                            string key1 = string.Empty;
                            string key2 = string.Empty;
                            string key3 = string.Empty;
                            string key4 = string.Empty;
                            string key5 = string.Empty;

                            // Splits the path into up to five keys and leaves the rest empty; for
                            // example "US,ETF" gives key1 "US" and key2 "ETF".
                            if (keysplit.Length <= 1)
                            {
                                key1 = keysplit[0];
                            }
                            else if (keysplit.Length <= 2)
                            {
                                key1 = keysplit[0];
                                key2 = keysplit[1];
                            }
                            else if (keysplit.Length <= 3)
                            {
                                key1 = keysplit[0];
                                key2 = keysplit[1];
                                key3 = keysplit[2];
                            }
                            else if (keysplit.Length <= 4)
                            {
                                key1 = keysplit[0];
                                key2 = keysplit[1];
                                key3 = keysplit[2];
                                key4 = keysplit[3];
                            }
                            else if (keysplit.Length <= 5)
                            {
                                key1 = keysplit[0];
                                key2 = keysplit[1];
                                key3 = keysplit[2];
                                key4 = keysplit[3];
                                key5 = keysplit[4];

                                m_key = parmkey;
                                Func.SetAppProperty("DefaultClassID", parmkey);
                                string[] url302_split = QuoteAPI.GetSymbolClassifications(key1, key2, key3, key4, key5).Split('|');
                                List<string> list_class = new List<string>();
                                for (int i = 0; i < url302_split.Length; i++)
                                {
                                    list_class.Add(url302_split[i]);
                                }
                                return;
                            }

                            // Asks for the level below the path; the client receives the same
                            // five-key form whatever the depth.
                            string url_302 = QuoteAPI.GetSymbolClassifications(key1, key2, key3, key4, key5);
                            // A result starting with "TC." ends the path. It is remembered and
                            // persisted, no children are added, and the method returns before the
                            // node is expanded.
                            if (url_302.StartsWith("TC."))
                            {
                                m_key = parmkey;
                                Func.SetAppProperty("DefaultClassID", parmkey);
                                string[] url302_split = url_302.Split('|');
                                List<string> list_class = new List<string>();
                                for (int i = 0; i < url302_split.Length; i++)
                                {
                                    list_class.Add(url302_split[i]);
                                }

                                if (targetSymbol != string.Empty)
                                {
                                    targetSymbol = string.Empty;
                                }
                                return;
                            }
                            // Any other result is a "|" list of "key,label" items. An item without
                            // a comma throws inside the per-item try, so only that item is logged
                            // and skipped.
                            string[] classifications = url_302.Split('|');
                            for (int i = 0; i < classifications.Length; i++)
                            {
                                try
                                {
                                    string[] currentClassfications = classifications[i].Split(',');
                                    string k = currentClassfications[0];
                                    string v = currentClassfications[1];
                                    TreeViewItem tvi = new TreeViewItem();
                                    string fullkey = string.Empty;
                                    if (key1 != string.Empty)
                                        fullkey += key1;
                                    if (key2 != string.Empty)
                                        fullkey += "," + key2;
                                    if (key3 != string.Empty)
                                        fullkey += "," + key3;
                                    if (key4 != string.Empty)
                                        fullkey += "," + key4;
                                    if (key5 != string.Empty)
                                        fullkey += "," + key5;

                                    // The child's Tag is the parent path plus its own key; for
                                    // example parent "US,ETF" and item "XLB,Materials" give Tag
                                    // "US,ETF,XLB" with header "Materials".
                                    fullkey += ","+k;
                                    tvi.Tag = fullkey;
                                    tvi.Header = v;
                                    int o;
                                    // A placeholder, and so an expander, is added when the path
                                    // contains "option" but neither "call" nor "put"
                                    // (case-insensitive), or when the key is an integer. Other
                                    // children get no expander but can still be selected.
                                    if ((fullkey.ToLower().Contains("option") && !fullkey.ToLower().Contains("call") && !fullkey.ToLower().Contains("put")) || int.TryParse(k, out o))
                                    {
                                        TreeViewItem emptychild = new TreeViewItem();
                                        emptychild.Tag = string.Empty;
                                        emptychild.Header = string.Empty;
                                        tvi.Items.Add(emptychild);
                                    }
                                    tvItem.Items.Add(tvi);
                                }
                                catch (Exception)
                                {
                                    Func.SystemLogger(LogStatus.NORMAL, this, classifications[i]);
                                }

                            }

                        }

                        tvItem.IsExpanded = true;
                        // ContextIdle runs after the new child containers are built, so their
                        // selection and scrolling take effect.
                        treeView.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate()
                        {
                            try
                            {
                                if (defaultClassID != string.Empty && m_key == string.Empty)
                                {
                                    string[] defaultClassID_split = defaultClassID.Split(',');

                                    foreach (TreeViewItem tvSubItem in tvItem.Items)
                                    {
                                        // Compares the saved path's first three, four or five keys
                                        // with each child's Tag. Selecting a match raises
                                        // SelectedItemChanged, which loads that child and
                                        // continues the walk one level down.
                                        if (defaultClassID_split.Length > 2 && defaultClassID_split[0] + "," + defaultClassID_split[1] + "," + defaultClassID_split[2] == tvSubItem.Tag.ToString())
                                        {
                                            tvSubItem.IsSelected = true;
                                            tvSubItem.BringIntoView();
                                            break;
                                        }
                                        else if (defaultClassID_split.Length > 3 && defaultClassID_split[0] + "," + defaultClassID_split[1] + "," + defaultClassID_split[2] + "," + defaultClassID_split[3] == tvSubItem.Tag.ToString())
                                        {
                                            tvSubItem.IsSelected = true;
                                            tvSubItem.BringIntoView();
                                            break;
                                        }
                                        else if (defaultClassID_split.Length > 4 && defaultClassID_split[0] + "," + defaultClassID_split[1] + "," + defaultClassID_split[2] + "," + defaultClassID_split[3] + "," + defaultClassID_split[4] == tvSubItem.Tag.ToString())
                                        {
                                            tvSubItem.IsSelected = true;
                                            tvSubItem.BringIntoView();
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // If the saved path cannot be matched without an exception, it is
                                // wiped, so later sessions do not retry it.
                                Func.SetAppProperty("DefaultClassID", string.Empty);
                                Func.SystemLogger(LogStatus.DEBUG, this, "defaultClassID = " + defaultClassID);
                            }
                        });

                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NORMAL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // The selection can become null when the tree is cleared; GetChildItem ignores a
                // null node.
                TreeViewItem newItem = treeView.SelectedItem as TreeViewItem;
                GetChildItem(newItem);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.NORMAL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void SetGetGroupListTimer(int timeInterval)
        {
            // System.Threading.Timer runs the callback on a thread-pool thread;
            // GetSymbolClassification moves its work to the UI thread.
            groupListTimer = new Timer(new TimerCallback(GetSymbolClassification), null, 0, timeInterval);
        }

        /// <summary>
        /// QuoteAPI.GetSymbolClassifications(String.Empty, String.Empty, String.Empty, String.Empty, String.Empty));
        /// </summary>
        private void GetSymbolClassification(object state)
        {
            //TC.API.SID:0|TC.API.SID:1
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate()
            {
                try
                {
                    string s = QuoteAPI.GetSymbolClassifications(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                    Func.SystemLogger(LogStatus.DEBUG, this, "GetSymbolClassifications return = " + s);
                    // An empty answer, for example before the client connects, leaves the current
                    // list untouched.
                    if (s == string.Empty) return;
                    String[] items = s.Split('|');
                    int i = 0;
                    comboBox_exchange.Items.Clear();
                    for (int a = 0; a < items.Length; a++)
                    {
                        string item = items[a];
                        // An item "A,Alpha" becomes name "A" and text "Alpha"; an item without a
                        // comma uses the whole item for both.
                        string[] itemss2 = item.Split(',');
                        if (item != string.Empty)
                        {
                            string Name = "";
                            string Content = "";
                            if (itemss2.Length > 1)
                            {
                                Name = itemss2[0];
                                Content = itemss2[1];
                            }
                            else
                            {
                                Name = item;
                                Content = item;
                            }
                            bool alreadyListed = false;

                            foreach (ComboBoxItem cb_item in comboBox_exchange.Items)
                            {
                                if (cb_item.Name == item)
                                {
                                    alreadyListed = true;
                                }
                            }
                            if (!alreadyListed)
                            {
                                if (DefaultSymbolClassType == Name || DefaultSymbolClassType == Content)
                                {
                                    // The saved exchange decides which entry is selected; with no
                                    // match the index stays 0, the first entry.
                                    i = a;
                                    m_classification = Name;
                                }
                                ComboBoxItem combo_item = new ComboBoxItem();
                                combo_item.Name = Name;
                                combo_item.Content = Content;
                                comboBox_exchange.Items.Add(combo_item);
                            }
                        }
                    }
                    // The list was rebuilt from empty, so setting the index raises
                    // SelectionChanged, and that reloads the tree through GetGroupList.
                    comboBox_exchange.SelectedIndex = i;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.NORMAL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Runs on the worker thread started by the exchange selection. It posts the top-level
        /// rebuild at Normal priority and the default-path restore at the lower ContextIdle
        /// priority, so the restore runs after the rebuild.
        /// </summary>
        private void GetGroupList()
        {
            dict_classID.Clear();
            list_class.Clear();
            treeViewItemList = new List<TreeViewItem>();
            //群組--不綁Symbol排版
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate()
            {
                try
                {
                    // Detached while clearing and refilling, so the removal of the old selection
                    // does not call GetChildItem on discarded nodes.
                    treeView.SelectedItemChanged -= treeView_SelectedItemChanged;
                    treeView.Items.Clear();
                    if (QuoteAPI != null)
                    {
                        string class_s = QuoteAPI.GetSymbolClassifications(m_classification, string.Empty, string.Empty, string.Empty, string.Empty);
                        string[] class_s_split = class_s.Split('|');

                        for (int i = 0; i < class_s_split.Length; i++)
                        {
                            try
                            {
                                string[] currentClassfications = class_s_split[i].Split(',');
                                string k = currentClassfications[0];
                                string v = currentClassfications[1];
                                TreeViewItem tvi = new TreeViewItem();
                                // Top-level Tags are "exchange,key", and each node gets a
                                // placeholder child so it shows an expander before its children
                                // are loaded.
                                tvi.Tag = m_classification + "," + k ;
                                tvi.Header = v;
                                TreeViewItem emptychild = new TreeViewItem();
                                emptychild.Tag = string.Empty;
                                emptychild.Header = string.Empty;
                                tvi.Items.Add(emptychild);
                                treeView.Items.Add(tvi);

                            }
                            catch (Exception)
                            {
                                Func.SystemLogger(LogStatus.NORMAL, this, class_s_split[i]);
                            }
                        }
                    }
                    // Reattached here, so selections from then on, including the restore posted
                    // next, load child levels.
                    treeView.SelectedItemChanged += treeView_SelectedItemChanged;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.NORMAL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            });

            //[TC$Block_App.TreeView.PriceDisplayWindow]
            treeView.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate()
            {
                try
                {
                    if (defaultClassID != string.Empty && m_key == string.Empty)
                    {
                        try
                        {
                            string[] defaultClassID_split = defaultClassID.Split(',');

                            foreach (TreeViewItem tvSubItem in treeView.Items)
                            {
                                // Matches the saved path's first two keys. A saved path with only
                                // one key throws IndexOutOfRange, which the inner catch logs.
                                if (defaultClassID_split[0]+","+defaultClassID_split[1] == tvSubItem.Tag.ToString())
                                {
                                    tvSubItem.IsSelected = true;
                                    tvSubItem.BringIntoView();
                                    break;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            Func.SystemLogger(LogStatus.NORMAL, this, "defaultClassID = " + defaultClassID);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.NORMAL, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// click 後找就好了
        /// </summary>
        private TreeViewItem SelectTreeViewItem(ItemCollection Collection, string Value)
        {
            if (Collection == null)

                return null;

            foreach (TreeViewItem item in Collection)
            {
                if (item.Tag != null && item.Tag.ToString().Equals(Value))
                {
                    item.IsSelected = true;
                    return item;
                }
                else
                {
                    if (item.Items != null)
                    {
                        TreeViewItem item2 = SelectTreeViewItem(item.Items, Value);
                        if (item2 != null)
                        {
                            item.IsExpanded = true;
                            item.BringIntoView();
                            return item2;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only expanding, not collapsing, loads children; the toggle's templated parent is the
        /// TreeViewItem whose Tag gives the path.
        /// </summary>
        private void Expander_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton exp = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (exp.IsChecked == true)
            {
                TreeViewItem NewItem = exp.TemplatedParent as TreeViewItem;
                if (NewItem != null && NewItem.Tag != null)
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, NewItem.Tag.ToString());
                    GetChildItem(NewItem);
                }
            }
        }
    }
}
