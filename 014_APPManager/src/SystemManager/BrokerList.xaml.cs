/*
 * Loads a broker directory from a configured web endpoint and shows it as a searchable,
 * category-filtered panel of BrokerListItem tiles. GetBrokerList clears the shared static maps and
 * starts a worker thread. The worker builds the request URL, downloads and parses the JSON into
 * local maps, then queues two dispatcher callbacks: the first publishes the maps and rebuilds the
 * category combo box, and the second rebuilds the tiles from the published maps. FilterBroker runs
 * whenever the search text or the selected category changes, and it only toggles tile visibility.
 * Each BrokerListItem also reads the static maps when it is clicked.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static I4Framework.Define;

namespace APPManager.SystemManager
{
    /// <summary>
    /// BrokerList.xaml 的互動邏輯
    /// </summary>
    public partial class BrokerList : UserControl
    {
        /// <summary>
        /// Maps a category id to its display name, chosen by Prop.AppCulture when the response is
        /// parsed; these ids also become the Tag of the combo box items.
        /// </summary>
        public static Dictionary<int, string> dict_category = new Dictionary<int, string>();
        /// <summary>
        /// Maps a broker id to the broker's raw JSON object; each key also becomes the Tag of one
        /// tile.
        /// </summary>
        public static Dictionary<int, JObject> dict_broker = new Dictionary<int, JObject>();
        /// <summary>
        /// Maps a category id to the ids of brokers listed under it; every id in dict_category has
        /// an entry here, possibly empty.
        /// </summary>
        public static Dictionary<int, List<int>> dict_cate_broker = new Dictionary<int, List<int>>();
        /// <summary>
        /// Maps a service id (a key of the response's top-level touServices) to permission text,
        /// which BrokerListItem looks up for each of its service ids.
        /// </summary>
        public static Dictionary<int, string> dict_permission = new Dictionary<int, string>();
        /// <summary>
        /// Handed to every tile, which disables this window while its login window is open and
        /// re-enables it on close.
        /// </summary>
        public Window parent_win;

        public BrokerList()
        {
            InitializeComponent();

            textBox_search.TextChanged += new TextChangedEventHandler(textBox_search_TextChanged);

            // The tooltip text carries literal backslash-n sequences, which are turned into real
            // line breaks. The XAML must set a ToolTip, because ToString on a null one would
            // throw.
            text_notFind.ToolTip = text_notFind.ToolTip.ToString().Replace("\\n", Environment.NewLine);
            this.Loaded += new RoutedEventHandler(BrokerList_Loaded);

            // In the dark theme the divider gets a fixed color and the search icon is swapped for
            // the white image.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.line.Stroke = new BrushConverter().ConvertFromString("#3F3F46") as Brush;
                this.img_search.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/search_white.png", System.Drawing.Imaging.ImageFormat.Png, true);
            }

            // Under either condition the not-found hint is hidden, and nothing else in this
            // control shows it again.
            if(MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
            {
                this.text_notFind.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Loaded can fire again each time the control re-enters the visual tree, so a previous
        /// download error is hidden and the search box regains focus each time.
        /// </summary>
        void BrokerList_Loaded(object sender, RoutedEventArgs e)
        {
            this.border_error.Visibility = Visibility.Collapsed;

            this.textBox_search.Focus();
        }

        /// <summary>
        /// Typing only filters the existing tiles; no new download is made.
        /// </summary>
        void textBox_search_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                FilterBroker();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 更新委託商清單
        /// </summary>
        public void GetBrokerList()
        {
            // Refreshes the directory and can be called again to reload. The code up to the thread
            // start runs on the caller's UI thread, the request and parsing run on a worker, and
            // all control updates are sent back through the dispatcher.
            try
            {
                // Clearing the search text raises TextChanged, so FilterBroker runs once over the
                // old tiles before they are replaced.
                this.textBox_search.Text = "";
                // Until the worker publishes new maps the shared maps stay empty, so a tile
                // clicked in that window finds no categories or permissions.
                BrokerList.dict_category.Clear();
                BrokerList.dict_broker.Clear();
                BrokerList.dict_cate_broker.Clear();
                BrokerList.dict_permission.Clear();
                // Only one of the dispatcher callbacks queued below hides the loading indicator
                // again, either on success or on a WebException.
                this.DownloadInfoIndicator2.GifSource = Prop.AppDictionariesAPath + @"Images\loading.gif";
                this.DownloadInfoIndicator2.Visibility = Visibility.Visible;

                System.Threading.Thread formatTask = new System.Threading.Thread(delegate ()
                { 
                    try
                    {
                        // Local maps are filled off the UI thread so the shared ones are never
                        // changed piece by piece while the UI reads them; they are swapped in as
                        // whole objects later.
                        Dictionary<int, string> category = new Dictionary<int, string>();
                        Dictionary<int, JObject> brokers = new Dictionary<int, JObject>();
                        Dictionary<int, List<int>> cateBroker = new Dictionary<int, List<int>>();
                        Dictionary<int, string> permission = new Dictionary<int, string>();

                        // The region goes into the URL and into the hashed code, and it later
                        // selects each broker's service list, so all three use the same value.
                        string REGIONS = Func.GetAppGlobalPermanentData("TACRegion", "TCORE", false);
                        if(Common.LoginMCPRO == 1)
                        {
                            REGIONS = Func.GetAppGlobalPermanentData("TACRegion", "MCPRO", false);
                        }

                        // Joins the configured broker list with commas; for example, ["A","B"]
                        // gives "A,B", and a null or empty list leaves "".
                        string b = "";
                        if(MainContent.list_broker_list != null && MainContent.list_broker_list.Count > 0)
                        {
                            foreach(string value in MainContent.list_broker_list)
                            {
                                if(b.Length > 0)
                                {
                                    b += ",";
                                }
                                b += value;
                            }
                        }

                        // The date uses the invariant culture so its digits and calendar do not
                        // follow the user's locale; the code therefore changes when the local date
                        // changes.
                        string sdate = DateTime.Now.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                        // The hash input is the date, region, broker list, IsVisible and pass
                        // code, concatenated in that order with no separators; changing the order
                        // changes the code that is sent.
                        string code = Common.CreateMD5Hash(sdate + REGIONS + b + MainContent.IsVisible + Common.pass_code);
                        // The configured template supplies the [REGION] and [CODE] placeholders; b
                        // and si are appended with '&' only when they are non-empty.
                        string url = Func.GetAppGlobalPermanentData("BrokerListUrl", "", false).Replace("[REGION]", REGIONS).Replace("[CODE]", code);
                        if(b != "")
                        {
                            url += "&b=" + b;
                        }
                        if (MainContent.IsVisible != "")
                        {
                            url += "&si=" + MainContent.IsVisible;
                        }

                        // With an empty URL setting, no request is made and no UI update is
                        // queued.
                        if (url != "" )
                        {
                            System.Net.HttpWebRequest listRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                            if (MainContent.m_proxy != null)
                            {
                                listRequest.Proxy = MainContent.m_proxy;
                            }
                            listRequest.Method = "GET";
                            listRequest.KeepAlive = false;
                            listRequest.ServicePoint.Expect100Continue = false;
                            listRequest.ContentType = "text/plain";

                            // GetResponse throws a WebException for network failures and error
                            // status codes; that exception lands in the WebException handler
                            // below, which shows the error border.
                            using (System.IO.Stream objStreamReceive = ((System.Net.HttpWebResponse)listRequest.GetResponse()).GetResponseStream())
                            {
                                if (objStreamReceive != null)
                                {
                                    Encoding objEncoding = Encoding.GetEncoding("utf-8");
                                    System.IO.StreamReader objStreamReader = new System.IO.StreamReader(objStreamReceive, objEncoding);

                                    string repMsg = objStreamReader.ReadToEnd();
                                    objStreamReader.Close();
                                    objStreamReceive.Close();

                                    if (repMsg != null)
                                    {
                                        // A body whose top level is not a JSON object yields null
                                        // here, so parsing is skipped and empty maps are still
                                        // published below.
                                        Newtonsoft.Json.Linq.JObject jObject = Newtonsoft.Json.JsonConvert.DeserializeObject(repMsg) as Newtonsoft.Json.Linq.JObject;

                                        if (jObject != null)
                                        {
                                            if (jObject["categories"] != null)
                                            {
                                                // Each category needs id, nameChs, nameCht,
                                                // orderIndex and isVisible; if one is missing, a
                                                // cast or ToString throws and the general catch ends
                                                // the worker.
                                                foreach (Newtonsoft.Json.Linq.JObject cate in jObject["categories"] as Newtonsoft.Json.Linq.JArray)
                                                {
                                                    int id = (int)cate["id"];
                                                    string nameChs = cate["nameChs"].ToString();
                                                    string nameCht = cate["nameCht"].ToString();
                                                    int orderIndex = (int)cate["orderIndex"];
                                                    bool isVisible = (bool)cate["isVisible"];

                                                    // zh-cht takes nameCht, while zh-chs and every other
                                                    // culture take nameChs. A repeated id overwrites the
                                                    // name and resets that category's broker list.
                                                    if (Prop.AppCulture.ToLower() == "zh-cht")
                                                    {
                                                        category[id] = nameCht;
                                                    }
                                                    else if (Prop.AppCulture.ToLower() == "zh-chs")
                                                    {
                                                        category[id] = nameChs;
                                                    }
                                                    else
                                                    {
                                                        category[id] = nameChs;
                                                    }

                                                    // Every category gets a list before any broker is
                                                    // read, so broker assignment and FilterBroker can
                                                    // index any declared category.
                                                    List<int> list = new List<int>();
                                                    cateBroker[id] = list;
                                                }
                                            }

                                            if (jObject["brokers"] != null)
                                            {
                                                foreach (Newtonsoft.Json.Linq.JObject broker in jObject["brokers"] as Newtonsoft.Json.Linq.JArray)
                                                {
                                                    int broker_id = 0;

                                                    // Brokers without an id are skipped. A repeated id
                                                    // replaces the stored object, but the id is added to
                                                    // the category lists again.
                                                    if (broker["id"] != null)
                                                    {
                                                        broker_id = (int)broker["id"];
                                                        brokers[broker_id] = broker;

                                                        if (broker["cat"] != null)
                                                        {
                                                            foreach (var catid in broker["cat"].ToArray())
                                                            {
                                                                int cat_id = (int)catid;
                                                                // Category ids not declared under categories are
                                                                // ignored, so such a broker appears only under All.
                                                                if (cateBroker.ContainsKey(cat_id))
                                                                {
                                                                    cateBroker[cat_id].Add(broker_id);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            if (jObject["touServices"] != null)
                                            {
                                                // The property names of touServices are converted to
                                                // int keys; a non-numeric name makes ToObject throw.
                                                permission = (jObject["touServices"] as Newtonsoft.Json.Linq.JObject).ToObject<Dictionary<int, string>>();
                                            }
                                        }
                                    }
                                }
                            }

                            // Both rebuilds run at ContextIdle on the UI thread after parsing
                            // finishes. The worker builds local maps, which are published to the
                            // static dictionaries here on the UI thread.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate ()
                            {
                                // The shared maps are replaced rather than filled, so the objects
                                // cleared earlier are simply dropped.
                                BrokerList.dict_category = category;
                                BrokerList.dict_broker = brokers;
                                BrokerList.dict_cate_broker = cateBroker;
                                BrokerList.dict_permission = permission;

                                this.DownloadInfoIndicator2.Visibility = Visibility.Collapsed;

                                // The handler is detached so that clearing the items and selecting
                                // All do not run FilterBroker in the middle of the rebuild; it is
                                // reattached at the end.
                                this.comboBox_type.SelectionChanged -= new SelectionChangedEventHandler(comboBox_type_SelectionChanged);

                                this.comboBox_type.Items.Clear();
                                ComboBoxItem itemAll = new ComboBoxItem();
                                itemAll.Content = Func.GetResource("SM.k402", "All").ToString();
                                // Tag -1 marks All, which FilterBroker treats as no category
                                // filter; a category whose id is -1 would be treated the same way.
                                itemAll.Tag = -1;
                                this.comboBox_type.Items.Add(itemAll);
                                comboBox_type.SelectedIndex = 0;
                                // Items follow the enumeration order of dict_category, with no
                                // sorting applied.
                                foreach (int key in BrokerList.dict_category.Keys)
                                {
                                    string value = BrokerList.dict_category[key];
                                    ComboBoxItem item = new ComboBoxItem();
                                    item.Content = value;
                                    item.Tag = key;
                                    this.comboBox_type.Items.Add(item);
                                }

                                this.comboBox_type.SelectionChanged += new SelectionChangedEventHandler(comboBox_type_SelectionChanged);
                            }));

                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate ()
                            {
                                // This callback is queued after the first one at the same
                                // priority, so it runs after the maps are published and reads the
                                // new dict_broker.
                                this.wrapPanel.Children.Clear();
                                foreach (int key in BrokerList.dict_broker.Keys)
                                {
                                    JObject value = BrokerList.dict_broker[key];
                                    string name = "";
                                    if(value["name"] != null)
                                    {
                                        name = value["name"].ToString();
                                    }
                                    List<int> list_service_id = new List<int>();
                                    if (value["touServices"] != null)
                                    {
                                        JObject obj = value["touServices"] as JObject;
                                        // Only the service ids listed under the current region are
                                        // kept. For example, touServices {"R1":[3,5]} with region
                                        // "R1" gives [3,5], and any other region gives an empty
                                        // list.
                                        if (obj[REGIONS] != null)
                                        {
                                            foreach (var serviceid in obj[REGIONS].ToArray())
                                            {
                                                int sid = (int)serviceid;
                                                list_service_id.Add(sid);
                                            }
                                        }
                                    }

                                    BrokerListItem item = new BrokerListItem();
                                    item.parent_win = this.parent_win;
                                    item.text_name.Text = name;
                                    item.list_service_id = list_service_id;
                                    // The broker id in Tag is what FilterBroker and the tile's
                                    // consent check match against dict_cate_broker.
                                    item.Tag = key;

                                    this.wrapPanel.Children.Add(item);
                                }
                            }));
                        }
                    }
                    catch (System.Net.WebException ce)
                    {
                        // Network and HTTP failures hide the loading indicator and show the error
                        // border, while the old tiles stay in place.
                        Func.SystemLogger(LogStatus.ERROR, this, new string[] { "WebException " + ce.Message + Environment.NewLine + ce.StackTrace + Environment.NewLine + ce.Status});
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate ()
                        {
                            this.DownloadInfoIndicator2.Visibility = Visibility.Collapsed;

                            this.border_error.Visibility = Visibility.Visible;
                        }));
                    }
                    catch (Exception ex)
                    {
                        // Other failures, such as invalid JSON or missing fields, are only logged;
                        // the indicator stays visible and no rebuild is queued.
                        Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                });

                // The apartment state has to be set before Start, because setting it afterwards
                // throws.
                formatTask.SetApartmentState(System.Threading.ApartmentState.MTA);
                formatTask.Start();
            }
            catch (Exception ex)
            {
                // Only failures that occur before the worker starts reach here; the worker catches
                // its own failures.
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void comboBox_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                FilterBroker();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Shows a tile only if it passes two filters. The first is category membership, which is
        /// skipped for All. The second is a case-insensitive substring match of the tile's name
        /// against the search text, which is skipped when the text is empty. For example, category
        /// 5 with search "ab" shows a tile whose id is in dict_cate_broker[5] and whose name
        /// contains "AB" or "ab".
        /// </summary>
        private void FilterBroker()
        {
            try
            {
                ComboBoxItem item = this.comboBox_type.SelectedItem as ComboBoxItem;
                // SelectedItem is null while the combo box is being cleared or has no items, and
                // nothing is changed then.
                if (item == null)
                {
                    return;
                }
                int listTypeTag = (int)item.Tag;

                // Both sides are lowercased with the current culture, so matching ignores case.
                string searchContent = textBox_search.Text.ToLower();

                if (listTypeTag == -1)
                {
                    // Each child is cast to BrokerListItem, which holds because the panel is only
                    // filled with those tiles.
                    foreach (BrokerListItem child in this.wrapPanel.Children)
                    {
                        if (searchContent == "")
                        {
                            child.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            if (child.text_name.Text.ToLower().Contains(searchContent))
                            {
                                child.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                child.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
                else
                {
                    foreach (BrokerListItem child in this.wrapPanel.Children)
                    {
                        int dataTag = (int)child.Tag;
                        // Each category id in dict_category received a list during parsing, so
                        // this lookup matches combo items built from the same published maps.
                        if (BrokerList.dict_cate_broker[listTypeTag].Contains(dataTag))
                        {
                            if (searchContent == "")
                            {
                                child.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                if (child.text_name.Text.ToLower().Contains(searchContent))
                                {
                                    child.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    child.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                        else
                        {
                            child.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
