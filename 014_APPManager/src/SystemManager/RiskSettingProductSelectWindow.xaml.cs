/*
 * Lets the user pick one product symbol for a settings screen and hands the pick back through a
 * tunnel message. The user can browse a tree of symbol classifications fetched level by level from
 * the shared quote API, or type into an autocomplete box backed by a symbol lookup; both routes
 * fill select_key and select_name and then call btn_ok_Click. Tree levels load lazily: each
 * expandable node carries an empty placeholder child, and selecting or expanding that node splits
 * its comma-separated Tag into up to five query parameters for GetSymbolClassification, which adds
 * the returned rows under m_treeViewItem. Closing is turned into hiding, so each instance is kept
 * in a static field by show type and reused, and its parent_win must be set before it is shown.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using TCoreAPI;
using System.Windows.Threading;

namespace APPManager.SystemManager
{
    /// <summary>
    /// RiskSettingProductSelectWindow.xaml 的互動邏輯
    /// </summary>
    public partial class RiskSettingProductSelectWindow : Window
    {

        /// <summary>
        /// One kept instance per show type: the constructor stores itself in self, self2 or self3
        /// for showType 1, 2 or 3, and in none of them for any other value. Because closing only
        /// hides the window, these references stay usable after the user dismisses it.
        /// </summary>
        public static RiskSettingProductSelectWindow self = null;
        public static RiskSettingProductSelectWindow self2 = null;
        public static RiskSettingProductSelectWindow self3 = null;

        /// <summary>
        /// Shared by all instances; GetSymbolClassification and DoSymbolLookup call through it.
        /// While it is null, Loaded starts a thread running kq instead of building the tree.
        /// </summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null;
        /// <summary>
        /// The pending pick, sent as "key,name" by btn_ok_Click. The OK button is enabled only
        /// while both are non-empty; GetChildItem clears both when a branch node is selected and
        /// fills them from a leaf node's Tag and Header.
        /// </summary>
        public String select_key = "";
        public String select_name = "";
        /// <summary>
        /// Static, so a classification update received through one window lets later windows build
        /// their root level straight from Loaded without waiting for another update.
        /// </summary>
        private static Boolean symbolClassisifationsReady = false;
        /// <summary>
        /// Entries shown by the autocomplete box; the constructor makes it the box's DataContext
        /// and DoSymbolLookup refills it on each lookup.
        /// </summary>
        private ObservableCollection<SymbolLookupData> symbolList = new ObservableCollection<SymbolLookupData>();
        /// <summary>
        /// The node whose children are being loaded. GetSymbolClassification reads it when its
        /// queued build runs, prefixes child tags with its Tag and adds children under it; null
        /// means the root level is being built.
        /// </summary>
        private TreeViewItem m_treeViewItem = null;
        /// <summary>
        /// Timestamp of the last double click that confirmed a pick. The same click can reach
        /// item_MouseDoubleClick more than once, from the item and from items enclosing it, all
        /// carrying one timestamp, so only the first runs btn_ok_Click.
        /// </summary>
        private int m_lastDoubleClickTimestamp = 0;
        public Window parent_win = null;
        private string strSymbolName = "";
        /// <summary>
        /// Upper bound on autocomplete entries: passed to Quote.SymbolLookup and also used as the
        /// loop bound when copying its results, so at most 20 rows are read.
        /// </summary>
        private int listResultCount = 20;
        /// <summary>
        /// Chooses the message name in btn_ok_Click. The constructor sets 3 for showType 2 and 4
        /// for showType 3; for showType 1 it keeps its current value, 0 unless a caller sets the
        /// public field.
        /// </summary>
        public int m_type = 0; // 0:selectSymbolFromTableix2, 1:selectSymbolFromTableix4 , 2: selectTradePreferenceSymbol, 3: selectPositionTransferSymbol, 4: selectChasingSymbol

        /// <summary>
        /// Also changes tree building: showType 2 drops the STK root, never adds the "ALL" nodes
        /// and rewrites items under HOT classifications to the hot symbol.
        /// </summary>
        private int m_showType = 1; // 1: 風險, 2:熱門商品 , 3 分批下單
        /// <summary>
        /// Root categories that may appear in the tree, matched exactly against each root row's
        /// key; read from an app property with FUT,OPT,STK as the default.
        /// </summary>
        private List<string> RiskSettingSymbolClassifications;
        /// <summary>
        /// Display names keyed by full comma path, recorded for rows fetched while param3 is empty.
        /// The option branch later looks up the first three path segments here to prefix option
        /// item names with the third-level name.
        /// </summary>
        private Dictionary<string, string> dict_param3_key_name = new Dictionary<string, string>();

        /// <summary>
        /// showType picks the stored instance, m_type and the tree rules. Handlers are attached
        /// once here and stay attached while the hidden instance is reused.
        /// </summary>
        public RiskSettingProductSelectWindow(int showType = 1)
        {
            this.InitializeComponent();

            if (showType == 1)
            {
                self = this;
            }else if (showType == 2)
            {
                self2 = this;
                m_type = 3;
            }else if (showType == 3)
            {
                self3 = this;
                m_type = 4;
            }
            m_showType = showType;

            this.Text_Contract.DataContext = symbolList;

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }

            // Called directly to hook the template's PART_Close button; when that part is not
            // found, GetTemplateChild gives null and nothing is hooked. WPF also calls this
            // override whenever it applies the template.
            this.OnApplyTemplate();

            this.Loaded += new RoutedEventHandler(RiskSettingProductSelectWindow_Loaded);
            this.treeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);
            this.btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            this.btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);
            this.Closing += new System.ComponentModel.CancelEventHandler(RiskSettingProductSelectWindow_Closing);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(RiskSettingProductSelectWindow_IsVisibleChanged);

            DownloadIndicator1.GifSource = Prop.AppDictionariesAPath + "Images\\loading.gif";

            // A property value such as "FUT,OPT" becomes the list FUT, OPT; entries are not
            // trimmed, so a space after a comma stops that category from matching a root key.
            RiskSettingSymbolClassifications = Func.GetAppCommonProperty("RiskSettingSymbolClassifications", "FUT,OPT,STK").ToString().Split(',').ToList<string>();
            if(m_showType == 2)
            {
                // The showType 2 list omits stocks; Remove does nothing if STK was not configured.
                RiskSettingSymbolClassifications.Remove("STK");
            }
        }

        /// <summary>
        /// Runs on both showing and hiding. It aligns the window's top with parent_win and centres
        /// it horizontally over it, e.g. parent Left 100 and width 800 with this width 400 gives
        /// Left 100 + 400 - 200 = 300, then syncs the OK button with the current pick. A null
        /// parent_win throws and is only logged.
        /// </summary>
        private void RiskSettingProductSelectWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                this.Top = parent_win.Top;
                this.Left = parent_win.Left + parent_win.ActualWidth / 2 - this.ActualWidth / 2;

                if (select_key != "" && select_name != "")
                {
                    btn_ok.IsEnabled = true;
                }
                else
                {
                    btn_ok.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Hooks the custom close button of the window template to btn_close_Click.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btn_close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                btn_close.Click += new RoutedEventHandler(this.btn_close_Click);
            }
        }
        /// <summary>
        /// The template's close button hides instead of closing and returns focus to the parent, as
        /// the cancel button does.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            parent_win.Activate();
        }

        /// <summary>
        /// Cancelling the close keeps the instance alive, which the static self fields and later
        /// reuse depend on; the window is only hidden and the parent reactivated.
        /// </summary>
        private void RiskSettingProductSelectWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            parent_win.Activate();
            e.Cancel = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            parent_win.Activate();
        }

        /// <summary>
        /// Confirms the pick. With both parts set, it sends "select_key,select_name" as a
        /// TunnelValue under a name chosen by m_type (0 risk, 1 sliced, 2 trade preference, 3
        /// position transfer, 4 chasing product) and saves the name through Common.SaveProductName;
        /// any other m_type sends nothing but still saves. It then clears the autocomplete box and
        /// hides, even when nothing was picked. Other handlers call it with null arguments, which
        /// it never reads.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            if(select_key != "" && select_name != "")
            {
                if(m_type == 0)
                {
                    Func.SendMessage(this, Define.MessageType.TunnelValue, select_key + "," + select_name, "APPM_AddRiskProduct");
                }
                else if(m_type == 1)
                {
                    Func.SendMessage(this, Define.MessageType.TunnelValue, select_key + "," + select_name, "APPM_AddSlicedProduct");
                }
                else if (m_type == 2)
                {
                    Func.SendMessage(this, Define.MessageType.TunnelValue, select_key + "," + select_name, "APPM_AddTradePreferenceProduct");
                }
                else if (m_type == 3)
                {
                    Func.SendMessage(this, Define.MessageType.TunnelValue, select_key + "," + select_name, "APPM_AddPositionTransferProduct");
                }
                else if (m_type == 4)
                {
                    Func.SendMessage(this, Define.MessageType.TunnelValue, select_key + "," + select_name, "APPM_AddChasingProduct");
                }
                Common.SaveProductName(select_key, select_name);
            }
            
            // With SelectedItem cleared, a later DropDownClosing finds no item and returns early
            // instead of confirming the same entry again.
            Text_Contract.SelectedItem = null;
            this.Text_Contract.Text = "";
            this.Hide();
            parent_win.Activate();
        }
        /// <summary>
        /// On first load without a quote API a background thread runs kq; with the API present and
        /// classifications already marked ready, the root level is rebuilt at once. If the API
        /// exists but no update has arrived yet, the tree is left as it is until
        /// QuoteAPI_OnSymbolClassificationsUpdate. Position and OK state are then set as in
        /// IsVisibleChanged.
        /// </summary>
        private void RiskSettingProductSelectWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (QuoteAPI == null)
                {
                    // This handler does not wait for the thread.
                    new Thread(new ThreadStart(kq)).Start();
                }
                else if(symbolClassisifationsReady)
                {
                    GetSymbolClassification("", "", "", "", "");
                }

                this.Top = parent_win.Top;
                this.Left = parent_win.Left + parent_win.ActualWidth / 2 - this.ActualWidth / 2;

                if (select_key != "" && select_name != "")
                {
                    btn_ok.IsEnabled = true;
                }
                else
                {
                    btn_ok.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Marks classifications ready for every window through the static flag and rebuilds this
        /// window's root level; the query runs on whatever thread raises this callback, while the
        /// tree changes are queued to the dispatcher.
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.PROCESS, this, "[QuoteAPI_OnSymbolClassificationsUpdate]");

                symbolClassisifationsReady = true;
                GetSymbolClassification("", "", "", "", "");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Only logs the message type, code and text.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, String MsgString)
        {
            Func.SystemLogger(Define.LogStatus.PROCESS, this, "[QuoteAPI_OnCommandMsg] MsgType=" + MsgType + " MsgCode=" + MsgCode + " MsgString=" + MsgString);
        }

        /// <summary>
        /// Builds a loading animation and adds it to myGrid spanning three rows and two columns;
        /// the later SetRow(gif, 2) replaces the first row setting, so it starts at row 2. The
        /// GifImage is returned even if setup failed part way, in which case it may not be in the
        /// grid.
        /// </summary>
        private GifImage GenerateGif()
        {
            GifImage gif = new GifImage();
            try
            {
                Grid.SetRow(gif, 0);
                Grid.SetColumn(gif, 0);
                Grid.SetRowSpan(gif, 3);
                Grid.SetColumnSpan(gif, 2);
                gif.Style = (Style)Func.GetResource("LoadingIndicator");
                string appPath = Prop.AppDictionariesRPath;
                gif.GifSource = @"pack://siteoforigin:,,,/" + appPath + "Images/loading.gif";
                Grid.SetRow(gif, 2);
                myGrid.Children.Add(gif);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return gif;
        }

        /// <summary>
        /// Fetches one level of the classification tree and builds it under m_treeViewItem, or as a
        /// new root when param1 is empty. The quote call runs synchronously on the caller's thread
        /// and returns rows split by '|', each "key,name". Two dispatcher posts follow: at Normal
        /// priority the root is cleared when needed, the loading indicator shown and the tree
        /// disabled; at the lower ContextIdle priority the items are built, so the indicator is up
        /// first. m_treeViewItem is read when the second post runs, not at call time.
        /// </summary>
        private void GetSymbolClassification(string param1, string param2, string param3, string param4, string param5)
        {
            try
            {
                string s = QuoteAPI.GetSymbolClassifications(param1, param2, param3, param4, param5);
                Trace.WriteLine(s);

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        // clear if is root list
                        if (param1 == "")
                        {
                            // Resetting m_treeViewItem makes the rows below be built as roots.
                            this.treeView.Items.Clear();
                            m_treeViewItem = null;
                        }
                        DownloadIndicator1.Visibility = Visibility.Visible;
                        treeView.IsEnabled = false;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));

                // This build uses the params and reply captured from the call, but the current
                // value of m_treeViewItem.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    try
                    {
                        // An empty reply leaves result_row empty, so the build only hides the
                        // indicator and re-enables the tree.
                        string[] result_row = { };
                        if (s != "")
                        {
                            // 回傳的結果
                            result_row = s.Split('|');

                            String tag_value = "";

                            for (int j = 0; j < result_row.Length; j++)
                            {
                                String path_key = result_row[j].Split(',')[0];
                                // Rows keyed FutIndex00 are skipped at every level.
                                if (path_key == "FutIndex00")
                                    continue;

                                // Each row must contain a comma; a row without one throws here and
                                // the catch below ends the build, leaving the rows added so far.
                                String path_name = result_row[j].Split(',')[1];


                                // tag_value is the row's full comma path: under a node tagged
                                // "FUT,A" a row with key "B" gets "FUT,A,B", while a root row
                                // keeps its bare key.
                                if (m_treeViewItem != null) tag_value = m_treeViewItem.Tag.ToString() + "," + path_key;
                                else tag_value = path_key;

                                // Names are recorded only for queries down to the second level.
                                if (param3 == "")
                                {
                                    dict_param3_key_name[tag_value] = path_name;
                                }

                                // At the root only configured categories are added, each with an
                                // empty-tag placeholder child so the expander shows and
                                // GetChildItem knows its children are not loaded yet.
                                if (param1 == "")
                                {
                                    if (RiskSettingSymbolClassifications.Contains(tag_value))
                                    {
                                        TreeViewItem treeItem_new = new TreeViewItem();
                                        treeItem_new.Header = path_name;
                                        treeItem_new.Tag = tag_value;

                                        TreeViewItem child = new TreeViewItem();
                                        child.Tag = "";
                                        child.Header = "";

                                        treeItem_new.Items.Add(child);
                                        treeView.Items.Add(treeItem_new);
                                    }
                                }
                                else
                                {
                                    // add_child_tag says whether the new item gets a placeholder
                                    // and so can be expanded further; is_all_alone asks for an
                                    // extra "ALL" node before this row. The branches below test
                                    // the category carried in tag_value.
                                    bool add_child_tag = true;
                                    bool is_all_alone = false;

                                    // At option levels from the third on, items are leaves and
                                    // only the first row asks for an "ALL" node. A row whose key
                                    // does not start with TC.O, queried while param4 is empty, is
                                    // turned into a wildcard: two more queries follow the first
                                    // row of each next level to reach a concrete symbol, whose dot
                                    // segments give the pattern.
                                    if (tag_value.ToUpper().Contains("OPT"))
                                    {
                                        if(param3 != "")
                                        {
                                            add_child_tag = false;
                                            if(j == 0)
                                            {
                                                is_all_alone = true;
                                            }

                                            if( path_key.StartsWith("TC.O") == false && param4 == "")
                                            {
                                                // Queries with this row's key as param4 and takes
                                                // the first returned row's key as the next level.
                                                string[] s1 = QuoteAPI.GetSymbolClassifications(param1, param2, param3, path_key, "").Split('|');

                                                if (s1.Length > 0 && s1[0] != "")
                                                {
                                                    String path_key1 = s1[0].Split(',')[0];
                                                    String path_name1 = s1[0].Split(',')[1];

                                                    // Descends once more with that key as param5; the
                                                    // first row's key here is the concrete symbol the
                                                    // wildcard is cut from.
                                                    string[] s2 = QuoteAPI.GetSymbolClassifications(param1, param2, param3, path_key, path_key1).Split('|');

                                                    if (s2.Length > 0 && s2[0] != "")
                                                    {
                                                        String path_key2 = s2[0].Split(',')[0];
                                                        String path_name2 = s2[0].Split(',')[1];

                                                        // An empty SetPRIADJ means no text is stripped from
                                                        // the segments below.
                                                        String priadj = Util.GetInstrumentInfo(path_key2).SetPRIADJ;
                                                        String HandleClassify = "";
                                                        string[] symbols_result = path_key2.Split('.');

                                                        // Copies dot segments 0 to 4, fewer if the symbol
                                                        // has fewer than six segments, joined by dots; e.g.
                                                        // "A.B.C.D.E.F" gives "A.B.C.D.E" and then
                                                        // "A.B.C.D.E.*". When segment 3 ends with the
                                                        // SetPRIADJ text, that text is removed from every
                                                        // copied segment.
                                                        for (int i = 0; i < symbols_result.Length - 1; i++)
                                                        {
                                                            if (HandleClassify != "")
                                                                HandleClassify += ".";

                                                            if (priadj != "" && symbols_result[3].EndsWith(priadj))
                                                                HandleClassify += symbols_result[i].Replace(priadj, "");
                                                            else
                                                                HandleClassify += symbols_result[i];

                                                            if (i == 4)
                                                                break;
                                                        }
                                                        HandleClassify += ".*";
                                                        path_key = HandleClassify;

                                                        // The item name gains the third-level name as a
                                                        // prefix, taken from dict_param3_key_name by the
                                                        // path's first three parts, or the raw third part
                                                        // when no name was recorded; e.g. third-level name N
                                                        // and row name R give "N R".
                                                        string[] tag_split = tag_value.Split(',');
                                                        string param3_name = "";
                                                        if (tag_split.Length >= 3 && dict_param3_key_name.ContainsKey(tag_split[0] + "," + tag_split[1] + "," + tag_split[2]))
                                                        {
                                                            param3_name = dict_param3_key_name[tag_split[0] + "," + tag_split[1] + "," + tag_split[2]];
                                                        }
                                                        if (param3_name == "")
                                                        {
                                                            param3_name = tag_split[2];
                                                        }
                                                        path_name = param3_name + " " + path_name;
                                                        
                                                    }
                                                }
                                            }
                                            // The Tag becomes the wildcard or, when none was
                                            // built, the row's own key, so selecting this leaf
                                            // picks that key directly.
                                            tag_value = path_key;
                                        }
                                    }
                                    else if (tag_value.ToUpper().Contains("FUT"))
                                    {
                                        // At future levels from the third on, items are leaves
                                        // tagged with the row key; the first row asks for an "ALL"
                                        // node unless the path runs under a HOT classification.
                                        if (param3 != "")
                                        {
                                            add_child_tag = false;
                                            if (tag_value.ToUpper().Contains(",HOT") == false && j == 0)
                                            {
                                                is_all_alone = true;
                                            }
                                            tag_value = path_key;
                                        }
                                    }
                                    else if (tag_value.ToUpper().Contains("STK"))
                                    {
                                        // Stock rows whose key contains TC.S. are leaf symbols;
                                        // other stock rows keep their comma path and a
                                        // placeholder, so they expand into another query.
                                        if(path_key.ToUpper().Contains("TC.S."))
                                        {
                                            add_child_tag = false;
                                            tag_value = path_key;
                                        }
                                        else
                                        {
                                            add_child_tag = true;
                                        }
                                    }

                                    if (m_showType != 2) //商品選擇 OR 分批下單
                                    {
                                        // The "ALL" node comes only from a first row and only when
                                        // a parent node exists, and it is added before that row's
                                        // own item.
                                        if (is_all_alone)
                                        {
                                            TreeViewItem treeItem_new = new TreeViewItem();
                                            if (m_treeViewItem != null)
                                            {
                                                // For a C or P parent the name joins up to two
                                                // ancestor headers before it, e.g. grandparent X,
                                                // parent Y and node C give "XYC"; the resource text
                                                // APPM.k3704, "[NAME] ALL" by default, then receives
                                                // that name.
                                                if (m_treeViewItem.Header.ToString().ToUpper() == "C" || m_treeViewItem.Header.ToString().ToUpper() == "P")
                                                {
                                                    String select_name = "";
                                                    select_name = m_treeViewItem.Header.ToString();
                                                    TreeViewItem treeItem1 = m_treeViewItem.Parent as TreeViewItem;
                                                    if (treeItem1 != null)
                                                    {
                                                        select_name = treeItem1.Header.ToString() + select_name;

                                                        TreeViewItem treeItem2 = treeItem1.Parent as TreeViewItem;
                                                        if (treeItem2 != null)
                                                        {
                                                            select_name = treeItem2.Header.ToString() + select_name;
                                                        }
                                                    }
                                                    treeItem_new.Header = Func.GetResource("APPM.k3704", "[NAME] ALL").ToString().Replace("[NAME]", select_name);
                                                }
                                                else
                                                {
                                                    treeItem_new.Header = Func.GetResource("APPM.k3704", "[NAME] ALL").ToString().Replace("[NAME]", m_treeViewItem.Header.ToString());
                                                }

                                                // HK 合約路徑 XX,XXX,F1,Symbol,Expiration
                                                bool is_hk_symbol = false;
                                                // is_hk_symbol blocks the "ALL" node when this row
                                                // and the next do not look like one series. For
                                                // TC.O. keys, dot segment 4 of this key and segment
                                                // 0 of the next row's key must both start with 20
                                                // and parse as integers; for other keys, segment 3
                                                // of both must match once the SetPRIADJ text is
                                                // stripped. A level with a single row has no next
                                                // row and is never blocked.
                                                string priadj_new = Util.GetInstrumentInfo(path_key).SetPRIADJ;
                                                string path_key_new = "";
                                                string[] symbols_result_new = path_key.Split('.');
                                                if (j < result_row.Length - 1)
                                                {
                                                    string[] symbols_result_s1 = result_row[j + 1].Split(',')[0].Split('.');
                                                    if (path_key.StartsWith("TC.O."))
                                                    {
                                                        string exp_result = "";
                                                        if (symbols_result_new.Length > 4)
                                                            exp_result = symbols_result_new[4];
                                                        string exp_result1 = "";
                                                        if (symbols_result_s1.Length > 0)
                                                            exp_result1 = symbols_result_s1[0];

                                                        if (!(exp_result.StartsWith("20") && exp_result1.StartsWith("20")))
                                                        {
                                                            is_hk_symbol = true;
                                                        }
                                                        else
                                                        {
                                                            int value;
                                                            if (!int.TryParse(exp_result, out value) || !int.TryParse(exp_result1, out value))
                                                            {
                                                                is_hk_symbol = true;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        string symbol_result = "";
                                                        if (symbols_result_new.Length > 3)
                                                            symbol_result = symbols_result_new[3];
                                                        string symbol_result2 = "";
                                                        if (symbols_result_s1.Length > 3)
                                                            symbol_result2 = symbols_result_s1[3];

                                                        if (priadj_new != "" && symbol_result.EndsWith(priadj_new))
                                                            symbol_result = symbol_result.Replace(priadj_new, "");
                                                        if (priadj_new != "" && symbol_result2.EndsWith(priadj_new))
                                                            symbol_result2 = symbol_result2.Replace(priadj_new, "");

                                                        if (!(symbol_result == symbol_result2))
                                                        {
                                                            is_hk_symbol = true;
                                                        }
                                                    }
                                                }

                                                // The wildcard keeps segments 0 to 3, e.g.
                                                // "A.B.C.D.E" gives "A.B.C.D.*". The "ALL" node has
                                                // no placeholder and no double-click handler, so it
                                                // acts as a selectable leaf whose Tag is the
                                                // wildcard.
                                                if (!is_hk_symbol)
                                                {
                                                    for (int i = 0; i < symbols_result_new.Length - 1; i++)
                                                    {
                                                        if (path_key_new != "")
                                                            path_key_new += ".";

                                                        if (priadj_new != "" && symbols_result_new[3].EndsWith(priadj_new))
                                                            path_key_new += symbols_result_new[i].Replace(priadj_new, "");
                                                        else
                                                            path_key_new += symbols_result_new[i];

                                                        if (i == 3)
                                                            break;
                                                    }
                                                    path_key_new += ".*";
                                                    treeItem_new.Tag = path_key_new;

                                                    // add one item
                                                    m_treeViewItem.Items.Add(treeItem_new);
                                                }
                                            }
                                        }
                                    }

                                    TreeViewItem treeItem = null;
                                    treeItem = new TreeViewItem();
                                    treeItem.Header = path_name;
                                    treeItem.Tag = tag_value;

                                    // In the hot-product window, rows under a classification
                                    // starting with HOT are swapped for their hot symbol: dot
                                    // segment 4 of the tag is replaced by param3, e.g. "A.B.C.D.E"
                                    // with param3 "HOT" becomes "A.B.C.D.HOT". If the lookup
                                    // returns a usable "ID,name" row, the item takes that name,
                                    // with E replaced by HOT, and the new symbol as Tag; otherwise
                                    // it keeps its original header and tag.
                                    if (m_showType == 2 && param3.StartsWith("HOT"))
                                    {
                                        if (tag_value.StartsWith("TC.F.") || tag_value.StartsWith("TC.O."))
                                        {
                                            String symbol = tag_value;

                                            String param3_now = symbol.Split('.')[4];
                                            string newSymbol = symbol.Replace("." + param3_now, "." + param3);
                                            List<String> results_new = Quote.SymbolLookup(QuoteAPI, 0, newSymbol);
                                            if (results_new != null && results_new.Count() > 0 && !results_new[0].ToLower().Contains("(null)"))
                                            {
                                                if (results_new.Count >= 1)
                                                {
                                                    String[] result_group = results_new[0].Split(',');
                                                    if (result_group.Length > 1)
                                                    {
                                                        string name = result_group[1];
                                                        name = name.Replace(param3_now, param3);
                                                        treeItem.Header = name;
                                                        treeItem.Tag = newSymbol;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Double-clicking confirms through item_MouseDoubleClick once
                                    // the preceding selection has filled the pick.
                                    treeItem.MouseDoubleClick += item_MouseDoubleClick;

                                    if (add_child_tag)
                                    {
                                        TreeViewItem child = new TreeViewItem();
                                        child.Tag = "";
                                        child.Header = "";
                                        treeItem.Items.Add(child);
                                    }

                                    // Children go under the node held in m_treeViewItem when this
                                    // post runs.
                                    m_treeViewItem.Items.Add(treeItem);
                                }
                            }
                        }
                        // The catch below restores the indicator and tree the same way, so a
                        // failed build does not leave the tree disabled, though rows already added
                        // stay.
                        DownloadIndicator1.Visibility = Visibility.Hidden;
                        treeView.IsEnabled = true;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        DownloadIndicator1.Visibility = Visibility.Hidden;
                        treeView.IsEnabled = true;
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Confirms only when a pick is set and this click's timestamp differs from the last one
        /// handled.
        /// </summary>
        private void item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (select_key != "" && select_name != "" && e.Timestamp != m_lastDoubleClickTimestamp)
                {
                    m_lastDoubleClickTimestamp = e.Timestamp;
                    btn_ok_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Tracks the newly selected node and loads its children through GetChildItem. The handler
        /// is detached while it runs, so selection changes caused by rebuilding items do not
        /// re-enter it, and it is attached again at the end.
        /// </summary>
        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // Cleared first so a selection that is not a TreeViewItem leaves no stale node for
                // later builds.
                this.m_treeViewItem = null;
                this.treeView.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);
               
                TreeViewItem treeViewItem = this.treeView.SelectedItem as TreeViewItem; //To add something to the children of the treeView's selected item, you need to cast it
                if (null != treeViewItem) //If the selected item is indeed a TreeViewItem and not null
                {
                    this.m_treeViewItem = treeViewItem;

                    if (treeViewItem.Tag != null)
                    {
                        this.GetChildItem(treeViewItem);
                    }
                }

                this.treeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Decides from a node's children whether it is a branch to load, a loaded branch or a
        /// leaf. A first child with an empty Tag is the placeholder: it is removed and a query is
        /// run. Any other children mean the branch is already loaded. No children make the node a
        /// leaf whose Tag and Header become the pick; any branch clears the pick, and the OK button
        /// follows.
        /// </summary>
        private void GetChildItem(TreeViewItem tvItem)
        {
            try
            {
                if (tvItem != null && tvItem.Tag != null)
                {
                    String s = tvItem.Tag.ToString();
                    bool is_add = true;
                    if (tvItem.Items.Count > 0)
                    {
                        // The cast assumes children are TreeViewItem objects, as every item built
                        // here is.
                        if ((tvItem.Items[0] as TreeViewItem).Tag.ToString() == "")
                        {
                            // 表示未添加過item,由此processing
                            is_add = true;
                            tvItem.Items.Clear();
                        }
                        else
                        {
                            is_add = false;
                        }
                        select_key = "";
                        select_name = "";
                    }
                    else
                    {
                        is_add = false;
                        // A leaf's Tag is a symbol key or wildcard, and its Header is the name
                        // sent with it.
                        select_key = tvItem.Tag.ToString();
                        select_name = tvItem.Header.ToString();
                    }


                    if (select_key != "" && select_name != "")
                    {
                        btn_ok.IsEnabled = true;
                    }
                    else
                    {
                        btn_ok.IsEnabled = false;
                    }

                    if (s != null && s != "")
                    {
                        if (is_add)
                        {
                            String param1 = "";
                            String param2 = "";
                            String param3 = "";
                            String param4 = "";
                            String param5 = "";
                            // Up to five comma parts fill param1 to param5 in order, e.g. "A,B,C"
                            // gives A, B, C and two empty params; a tag with more than five parts
                            // leaves all five empty, which GetSymbolClassification treats as a
                            // root query.
                            String[] tags = s.Split(',');
                            if (tags.Length <= 1)
                            {
                                param1 = tags[0];
                            }
                            else if (tags.Length <= 2)
                            {
                                param1 = tags[0];
                                param2 = tags[1];
                            }
                            else if (tags.Length <= 3)
                            {
                                param1 = tags[0];
                                param2 = tags[1];
                                param3 = tags[2];
                            }
                            else if (tags.Length <= 4)
                            {
                                param1 = tags[0];
                                param2 = tags[1];
                                param3 = tags[2];
                                param4 = tags[3];
                            }
                            else if (tags.Length <= 5)
                            {
                                param1 = tags[0];
                                param2 = tags[1];
                                param3 = tags[2];
                                param4 = tags[3];
                                param5 = tags[4];
                            }
                            GetSymbolClassification(param1, param2, param3, param4, param5);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles a node's expander toggle. Expanding selects and loads the toggle's node as a
        /// selection change would; collapsing re-selects the tree's current item.
        /// SelectedItemChanged is detached meanwhile, so setting IsSelected does not load the
        /// children a second time.
        /// </summary>
        private void Expander_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.m_treeViewItem = null;
                ToggleButton rb = sender as ToggleButton;
                this.treeView.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);

                if (rb.IsChecked == true)
                {
                    TreeViewItem treeViewItem = rb.TemplatedParent as TreeViewItem;
                    if (null != treeViewItem)
                    {
                        this.m_treeViewItem = treeViewItem;

                        if (treeViewItem.Tag != null)
                        {
                            this.GetChildItem(treeViewItem);
                        }

                        this.m_treeViewItem.IsSelected = true;
                    }
                }
                else
                {
                    // On collapse the selected node becomes the current node again.
                    this.m_treeViewItem = this.treeView.SelectedItem as TreeViewItem;
                    this.m_treeViewItem.IsSelected = true;
                }

                this.treeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.StackTrace);
            }
        }

        #region 客製化Window

        #region Exit Button-->按下btn或esc,關閉視窗
        /// <summary>
        /// Escape sets DialogResult to false, which for a window shown with ShowDialog asks it to
        /// close; the Closing handler then hides it instead.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
            }
        }
        #endregion

        /// <summary>
        /// Empties the autocomplete list, only logging a failure.
        /// </summary>
        void ClearSymbolList()
        {
            try
            {
                symbolList.Clear();
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        #endregion

        #region Text_Contract

        /// <summary>
        /// Selects all text in the box's inner TextBox, found by its template name "Text", so
        /// typing replaces it.
        /// </summary>
        private void Text_Contract_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                AutoCompleteBox acb = sender as AutoCompleteBox;
                if (acb != null)
                {
                    TextBox tb = FindVisualChildNamed<TextBox>(acb, "Text");
                    if (tb != null)
                        tb.SelectAll();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same whole-text selection as on double click, done whenever the box gains keyboard
        /// focus.
        /// </summary>
        private void Text_Contract_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                AutoCompleteBox acb = sender as AutoCompleteBox;
                if (acb != null)
                {
                    TextBox tb = FindVisualChildNamed<TextBox>(acb, "Text");
                    if (tb != null)
                        tb.SelectAll();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the textEmpty element only while the box holds no text.
        /// </summary>
        private void Text_Contract_TextChanged(object sender, RoutedEventArgs e)
        {
            if (this.Text_Contract.Text == string.Empty)
                this.textEmpty.Visibility = Visibility.Visible;
            else
                this.textEmpty.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Refills symbolList from the typed text each time the box populates its drop-down.
        /// </summary>
        private void Text_Contract_Populating(object sender, PopulatingEventArgs e)
        {
            DoSymbolLookup(this.Text_Contract.Text);
        }

        /// <summary>
        /// A drop-down closing with a selected entry confirms that entry at once; with no selection
        /// it does nothing.
        /// </summary>
        private void Text_Contract_DropDownClosing(object sender, RoutedPropertyChangingEventArgs<bool> e)
        {
            try
            {
                if (this.Text_Contract.SelectedItem == null)
                    return;

                SymbolLookupData slData = this.Text_Contract.SelectedItem as SymbolLookupData;
                strSymbolName = slData.Name;
                select_key = slData.ID;
                select_name = slData.Name;
                btn_ok_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Text_Contract_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Enter runs a fresh lookup and confirms the first result. A ".HOT" text is already
        /// confirmed inside DoSymbolLookup, so it is not confirmed again here.
        /// </summary>
        private void Text_Contract_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    string text = this.Text_Contract.Text;
                    DoSymbolLookup(text);
                    // For non-HOT text the lookup fills symbolList synchronously, so index 0 is
                    // the first result kept after filtering.
                    if (this.symbolList.Count > 0 && !text.Contains(".HOT"))
                    {
                        select_key = symbolList[0].ID;
                        select_name = symbolList[0].Name;
                        btn_ok_Click(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Registers OnMouseDownOutsideElement for presses outside the captured element and focuses
        /// the inner TextBox; the handler removes itself on its first call.
        /// </summary>
        private void Text_Contract_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Mouse.AddPreviewMouseDownOutsideCapturedElementHandler(this, OnMouseDownOutsideElement);
                AutoCompleteBox acb = sender as AutoCompleteBox;
                if (acb != null)
                {
                    TextBox tb = FindVisualChildNamed<TextBox>(acb, "Text");
                    if (tb != null)
                        tb.Focus();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A text containing ".HOT" is taken as the symbol itself, named by Util.GetSymbolName or
        /// by the text when no name is found, and confirmed at once; a TC.F2 text only leaves the
        /// list cleared. Other non-empty text goes to Quote.SymbolLookup, whose rows are "ID,name".
        /// </summary>
        public void DoSymbolLookup(string symbol)
        {
            try
            {
                // HOT texts bypass Quote.SymbolLookup entirely.
                if(symbol.Contains(".HOT"))
                {
                    symbolList.Clear();

                    var name = Util.GetSymbolName(symbol);
                    if (name == string.Empty)
                        name = symbol;

                    if (symbol.StartsWith("TC.F2"))
                        return;

                    var sl = new SymbolLookupData(symbol, name);
                    symbolList.Add(sl);

                    select_key = sl.ID;
                    select_name = sl.Name;
                    btn_ok_Click(null, null);
                }
                else
                {
                    List<String> results = null;
                    if (symbol != "")
                    {
                        results = Quote.SymbolLookup(QuoteAPI, this.listResultCount, symbol);
                    }
                    // For an empty text, no results or a "(null)" reply, the list is cleared right
                    // away and again later at ContextIdle.
                    if (results == null || results.Count() <= 0 || results[0].ToLower().Contains("(null)"))
                    {
                        symbolList.Clear();
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            try
                            {
                                symbolList.Clear();
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                    else
                    {
                        try
                        {
                            symbolList.Clear();
                            // Reads at most listResultCount rows; rows without a comma and TC.F2
                            // IDs are skipped but still use up a slot, so with 20 rows of which 3
                            // are TC.F2, 17 entries are shown.
                            for (int i = 0; i < results.Count && i < this.listResultCount; i++)
                            {
                                String[] result = results[i].Split(',');
                                if (result.Length > 1)
                                {
                                    String sID = result[0];
                                    String sName = result[1];

                                    if (sID.StartsWith("TC.F2"))
                                        continue;

                                    var sl = new SymbolLookupData(sID, sName);
                                    symbolList.Add(sl);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree for a child of the given type and name. The name
        /// test casts to TextBox, so the search suits TextBox children, the only type passed here.
        /// Any exception ends that branch of the search with null.
        /// </summary>
        private childItem FindVisualChildNamed<childItem>(DependencyObject obj, string theName) where childItem : DependencyObject
        {
            try
            {
                for (var index = 0; index <= VisualTreeHelper.GetChildrenCount(obj) - 1; index++)
                {
                    var child = VisualTreeHelper.GetChild(obj, index);
                    if (child != null && child is childItem && ((TextBox)child).Name == theName)
                        return (childItem)child;

                    var childOfchild = FindVisualChildNamed<childItem>(child, theName);
                    if (childOfchild != null)
                        return childOfchild;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Moves focus away from the autocomplete box to the nearest focusable element among its
        /// logical parents, within the box's focus scope, after unregistering itself so one press
        /// triggers it once.
        /// </summary>
        private void OnMouseDownOutsideElement(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Trace.WriteLine("OnMouseDownOutsideElement");

                Mouse.RemovePreviewMouseDownOutsideCapturedElementHandler(this, OnMouseDownOutsideElement);
                // The loop climbs logical parents until it reaches a focusable element or runs out
                // of parents.
                FrameworkElement element = (FrameworkElement)this.Text_Contract.Parent;
                while (element != null && element != null && !element.Focusable) { element = (FrameworkElement)element.Parent; }
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this.Text_Contract), element);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion
    }
}
