/*
 * Edits one investment-group entry in InvestGroupSetting.ini: its name, description, the trade
 * accounts it covers and the product classifications it includes, shown as two check-box trees.
 * Reload reads the section named by guid into accountlist and productlist, or nothing for a new
 * group. load_trade_account and load_product then build tvm2 and tvm1 and check the stored
 * entries. The product tree is built only after the static symbolClassisifationsReady flag is set,
 * through three levels of GetSymbolClassifications queries on the dispatcher. The OK handler turns
 * checked nodes back into ';'-terminated strings, resolves each product path to symbols with
 * writeproductsymbol and the findproductsymbol chain, writes the section and publishes a change
 * topic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// InvestGroupModifyWindow.xaml 的互動邏輯
    /// </summary>
    public partial class InvestGroupModifyWindow : Window
    {
        /// <summary>
        /// Static, so every instance of this window shares it; load_product and the
        /// findproductsymbol methods call GetSymbolClassifications on it. When it is null at load
        /// time, InvestGroupModifyWindow_Loaded starts a thread running gz.
        /// </summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// Section name of the group being edited; empty means a new group. Reload and Btn_ok_Click
        /// read it, and every close path resets it to empty, so it has to be set again before the
        /// window is reused.
        /// </summary>
        public string guid = "";
        /// <summary>
        /// Chooses the branch in load_product: "modify" checks only the stored entries, "add"
        /// checks everything, and any other value leaves tvm1 as it was.
        /// </summary>
        public string addormodify = "";
        /// <summary>
        /// Stored product paths from the Product key, in the forms "id1,id2,id3", "id1,id2," or
        /// "id1,,", which are the forms Btn_ok_Click writes; load_product uses them to pre-check
        /// nodes in modify mode.
        /// </summary>
        private List<string> productlist = new List<string>();
        /// <summary>
        /// Stored account ids of the form brokergroup-AccountID; load_trade_account checks every
        /// node whose id is in this list.
        /// </summary>
        private List<string> accountlist = new List<string>();
        /// <summary>
        /// Section names read from the ini file by Reload; Btn_ok_Click looks up the target section
        /// here to reject one that another group already uses.
        /// </summary>
        private List<string> sectionlist = new List<string>();
        /// <summary>
        /// Product classification tree bound to tab_product; its roots are level-1 classes, and
        /// each class can have up to two more levels of children.
        /// </summary>
        TreeViewerModel tvm1 = new TreeViewerModel();
        /// <summary>
        /// Flat account tree bound to tab_account, with one root node for each distinct broker
        /// account.
        /// </summary>
        TreeViewerModel tvm2 = new TreeViewerModel();
        /// <summary>
        /// Static, so once any instance has received the classification update, later instances can
        /// build the product tree straight away; nothing shown here clears it.
        /// </summary>
        static bool symbolClassisifationsReady;

        /// <summary>
        /// Classification key passed as the first argument to every GetSymbolClassifications call;
        /// it is read once, when the window object is created.
        /// </summary>
        string param1 = I4Framework.Func.GetAppGlobalPermanentData("InvestGroupSettingClassKey", "Portfolio");

        public InvestGroupModifyWindow()
        {
            InitializeComponent();

            // Copies the main window's icon only when that window has already loaded.
            if(I4Framework.Prop.MainWindow.IsLoaded)
                this.Icon = I4Framework.Prop.MainWindow.Icon;

            if (MainContent.AppExtendedResources == "Dark") //其他樣式Blue/LightBlue/VS2013Dark
                this.Style = I4Framework.Func.GetResource("BlackWindow") as Style; //其他樣式BlueWindow/LightBlueWindow/VS2013DarkWindow

            // Each tab binds to its own TreeViewerModel, so the two trees are filled and read
            // independently of each other.
            tab_product.DataContext = tvm1;
            tab_account.DataContext = tvm2;

            // Called here as well as by WPF when the template is applied; the null checks inside
            // make the early call harmless if the template parts do not exist yet.
            this.OnApplyTemplate();
            Loaded += InvestGroupModifyWindow_Loaded;
            // The Closing handler cancels the close, so the window is only hidden and this
            // instance is kept.
            Closing += InvestGroupModifyWindow_Closing;

            btn_ok.Click += Btn_ok_Click;
            btn_cancel.Click += Btn_cancel_Click;

            Style stylez = treeView2.FindResource("tvistyletrue") as Style;
            treeView2.ItemContainerStyle = stylez;
        }
        /// <summary>
        /// Cancelling the close and hiding instead keeps this instance alive so it can be shown
        /// again. guid and addormodify are cleared so that stale values do not carry into the next
        /// Reload.
        /// </summary>
        private void InvestGroupModifyWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            guid = "";
            addormodify = "";
            this.Hide(); //關閉選取商品管理視窗
            e.Cancel = true;
        }

        /// <summary>
        /// 初始化視窗，載入策略設定
        /// </summary>
        private void InvestGroupModifyWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // gz runs on its own thread and is not waited for. Reload goes ahead at once, and
            // load_product does nothing until symbolClassisifationsReady is set.
            if (QuoteAPI == null)
            {
                Thread getquoteAPI = new Thread(gz);
                getquoteAPI.Start();
            }
            Reload();
        }
        public void Reload()
        {
            // Rebuilds both trees for the current guid. Any exception is logged and stops the rest
            // of the reload, leaving the trees as far as they got.
            try
            {
                string setFileName = I4Framework.Prop.AppRootPath + @"InvestGroupSetting.ini";
                // ReadSections can yield null, which is why the loop is guarded.
                string[] allRule = Common.ReadSections(setFileName);
                if (allRule != null)
                {
                    for (int i = 0; i < allRule.Length; i++)
                    {
                        sectionlist.Add(allRule[i]); //所有section 名稱
                    }
                }

                // New group: both selection lists are emptied, so the account tree loads with
                // nothing checked, while add mode in load_product checks every product anyway.
                if (guid == "")
                {
                    accountlist.Clear();
                    productlist.Clear();
                    load_trade_account();
                    load_product();
                }
                else
                {
                    accountlist.Clear();
                    productlist.Clear();
                    // If the file is missing, the lists stay empty and the trees load as if
                    // nothing was stored; the text boxes keep whatever they showed before.
                    if (File.Exists(setFileName))
                    { 
                        textbox_key.Text = Common.ReadValue(guid, "Name", setFileName);
                        textbox_description.Text = Common.ReadValue(guid, "Description", setFileName);

                        // Values are ';'-terminated, so the piece after the last ';' is skipped.
                        // For example, "A;B;" splits to "A", "B" and "", and the loop stops before
                        // the empty tail, so only A and B are added.
                        string[] account = Common.ReadValue(guid, "Account", setFileName).Split(';');
                        for (int i = 0; i < account.Length - 1; i++)
                        {
                            if (account[i] != "")
                                accountlist.Add(account[i]);
                        }
                        // Same format as Account; each piece is a product path such as
                        // "id1,id2,id3" or "id1,," as written by Btn_ok_Click.
                        string[] product = Common.ReadValue(guid, "Product", setFileName).Split(';');
                        for (int i = 0; i < product.Length - 1; i++)
                        {
                            if (product[i] != "")
                                productlist.Add(product[i]);
                        }
                    }

                    load_trade_account();
                    load_product();
                }
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// 載入交易帳號
        /// </summary>
        private void load_trade_account()
        {
            // Errors anywhere in the loop, such as a short entry, are logged, and the tree keeps
            // the nodes added before the failure.
            try
            {
                // Records the ids already added, so a broker account that appears under several
                // keys gets only one node.
                var accounts = new List<string>();
                tvm2.Trees.Clear();
                // Both the key set and each account list are copied with ToList before iterating,
                // so the loops read a snapshot of the shared table.
                foreach (string aid in APPManager.SystemManager.TradeAccount.hash_trade_account.Keys.Cast<string>().ToList())
                { 
                    foreach (string account in ((List<string>)APPManager.SystemManager.TradeAccount.hash_trade_account[aid]).ToList())
                    {
                        // Each entry is comma-separated: account id, name, product-type letters,
                        // trade flag and broker. Fewer than five fields throws, and the catch
                        // below logs it.
                        string[] bal = account.Split(',');
                        string AccountID = bal[0];                          //帳號
                        string Name = bal[1];                               //姓名
                        string Type = bal[2];
                        string CanTrade = bal[3];
                        string broker = bal[4];

                        // Inserts '/' after every character and then drops the last one: type "SF"
                        // becomes "S/F/" and then "S/F". After that, each letter is replaced by
                        // its localized label.
                        string buytype = System.Text.RegularExpressions.Regex.Replace(Type, @".{1}", "$0/").Trim();
                        buytype = buytype.Substring(0, buytype.Length - 1);

                        buytype = buytype.Replace("S", I4Framework.Func.GetResource("SM.k118.S", "Stock").ToString());
                        buytype = buytype.Replace("F", I4Framework.Func.GetResource("SM.k118.F", "Future").ToString());
                        buytype = buytype.Replace("O", I4Framework.Func.GetResource("SM.k118.O", "Option").ToString());

                        // The node id joins the broker group and the account id; for example,
                        // group "G" and account "123" give "G-123". This is the form stored in the
                        // Account key and matched against accountlist.
                        string brokeraccount = MainContent.TradeAccountAPI.GetBrokerGroup(broker) + "-" + AccountID;

                        if (!accounts.Contains(brokeraccount))
                        {
                            accounts.Add(brokeraccount);
                            Treenotes treenote = new Treenotes();
                            treenote.Id = brokeraccount;
                            
                            // The label shows the account id, the name in parentheses and the
                            // localized product types.
                            treenote.Name = AccountID + " (" + Name + ") (" + buytype + ")";

                            if (accountlist.Contains(brokeraccount))
                            {
                                treenote.IsChecked = true;
                            }
                            tvm2.Trees.Add(treenote);
                        }
                    }
                    // Puts treeView into the account tab; this runs once for each key of the
                    // table.
                    tab_account.Content = treeView;
                }
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        
        /// <summary>
        /// 載入商品分類
        /// </summary>
        private void load_product()
        {
            // Does nothing until symbolClassisifationsReady is set.
            // QuoteAPI_OnSymbolClassificationsUpdate sets the flag and calls this method again, so
            // the product tree gets filled whether the load or the update comes first.
            try
            {
                if (symbolClassisifationsReady == true)
                {
                    // Modify mode: a leaf is checked only when its path is in productlist, and a
                    // parent is checked only when all its children are.
                    if (addormodify == "modify")
                    {
                        string resp1 = "";
                        // The rebuild is queued at ContextIdle on the window's dispatcher, so it
                        // runs on the UI thread whichever thread called load_product. Exceptions
                        // inside are logged by the delegate's own catch, because the outer catch
                        // has already returned by then.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            try
                            {
                                tvm1.Trees.Clear();
                                // The top-level reply is a '|'-separated list of "id,name" pairs;
                                // the id goes to Id and the name to Name.
                                resp1 = Convert.ToString(QuoteAPI.GetSymbolClassifications(param1, "", "", "", ""));

                                // Works as a non-empty check, because any string that contains
                                // "TC." is also non-empty.
                                if (resp1 != "" || resp1.Contains("TC.") == true)
                                {
                                    string[] clsArray1 = resp1.Split('|');
                                    for (int ii = 0; ii < clsArray1.Length; ii++)
                                    {
                                        Treenotes treenote1 = new Treenotes();
                                        treenote1.Name = clsArray1[ii].Split(',')[1];
                                        treenote1.Id = clsArray1[ii].Split(',')[0];
                                        tvm1.Trees.Add(treenote1);

                                        bool bIsAllChildrenChecked1 = true;
                                        // Queries the children of this level-1 class. A reply that
                                        // is empty or contains "TC." makes the class a leaf, and
                                        // the leaf matches the stored form "id1,,".
                                        string resp2 = Convert.ToString(QuoteAPI.GetSymbolClassifications(param1, clsArray1[ii].Split(',')[0], "", "", ""));
                                        if (resp2 == "" || resp2.Contains("TC.")==true)
                                        {
                                            if (productlist.Contains(clsArray1[ii].Split(',')[0] + ",,"))
                                            {
                                                treenote1.IsChecked = true;
                                            }
                                        }
                                        else
                                        {
                                            string[] clsArray2 = resp2.Split('|');
                                            for (int jj = 0; jj < clsArray2.Length; jj++)
                                            {
                                                Treenotes treenote2 = new Treenotes();
                                                treenote2.Name = clsArray2[jj].Split(',')[1];
                                                treenote2.Id = clsArray2[jj].Split(',')[0];
                                                treenote2.Parent = treenote1;
                                                treenote1.Children.Add(treenote2);

                                                bool bIsAllChildrenChecked2 = true;
                                                // Same test one level down; a leaf level-2 class
                                                // matches the stored form "id1,id2,".
                                                string resp3 = Convert.ToString(QuoteAPI.GetSymbolClassifications(param1, clsArray1[ii].Split(',')[0], clsArray2[jj].Split(',')[0], "", ""));
                                                if (resp3 == "" || resp3.Contains("TC.") == true)
                                                {
                                                    if (productlist.Contains(clsArray1[ii].Split(',')[0] + "," + clsArray2[jj].Split(',')[0] + ","))
                                                        treenote2.IsChecked = true;
                                                }
                                                else
                                                {
                                                    string[] clsArray3 = resp3.Split('|');
                                                    for (int kk = 0; kk < clsArray3.Length; kk++)
                                                    {
                                                        Treenotes treenote3 = new Treenotes();
                                                        treenote3.Name = clsArray3[kk].Split(',')[1];
                                                        treenote3.Id = clsArray3[kk].Split(',')[0];
                                                        treenote3.Parent = treenote2;
                                                        // A level-3 node matches "id1,id2,id3", with no
                                                        // trailing comma. A checked one expands both of its
                                                        // ancestors.
                                                        if (productlist.Contains(clsArray1[ii].Split(',')[0] + "," + clsArray2[jj].Split(',')[0] + "," + clsArray3[kk].Split(',')[0]))
                                                        {
                                                            treenote3.IsChecked = true;
                                                            treenote1.IsExpanded = true;
                                                            treenote2.IsExpanded = true;
                                                        }

                                                        // AND of the child states: children that are checked
                                                        // and then unchecked give false, so a level-2 node
                                                        // is checked only when all its level-3 children are.
                                                        bIsAllChildrenChecked2 = bIsAllChildrenChecked2 && treenote3.IsChecked;
                                                        treenote2.Children.Add(treenote3);
                                                    }
                                                    treenote2.IsChecked = bIsAllChildrenChecked2;
                                                }
                                                // Set once for each level-2 child, so after the loop
                                                // it reflects the checked state of the last child.
                                                treenote1.IsExpanded = treenote2.IsChecked;
                                                bIsAllChildrenChecked1 = bIsAllChildrenChecked1 && treenote2.IsChecked;
                                            }
                                            // A level-1 node is checked only when every level-2
                                            // child ended up checked.
                                            treenote1.IsChecked = bIsAllChildrenChecked1;
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                I4Framework.Func.SystemLogger(LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
                            }
                        }));
                    }
                    else if (addormodify == "add")
                    {
                        string resp1 = "";
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            try
                            {
                                tvm1.Trees.Clear();
                                resp1 = Convert.ToString(QuoteAPI.GetSymbolClassifications(param1, "", "", "", ""));

                                if (resp1 != "" || resp1.Contains("TC.") == true)
                                {
                                    string[] clsArray1 = resp1.Split('|');
                                    for (int ii = 0; ii < clsArray1.Length; ii++)
                                    {
                                        Treenotes treenote1 = new Treenotes();
                                        treenote1.Name = clsArray1[ii].Split(',')[1];
                                        treenote1.Id = clsArray1[ii].Split(',')[0];
                                        tvm1.Trees.Add(treenote1);

                                        bool bIsAllChildrenChecked1 = true;
                                        string resp2 = Convert.ToString(QuoteAPI.GetSymbolClassifications(param1, clsArray1[ii].Split(',')[0], "", "", ""));
                                        if (resp2 == "" || resp2.Contains("TC.") == true)
                                        {
                                            // A level-1 class with no sub-classes is checked
                                            // directly.
                                            treenote1.IsChecked = true;
                                        }
                                        else
                                        {
                                            string[] clsArray2 = resp2.Split('|');
                                            for (int jj = 0; jj < clsArray2.Length; jj++)
                                            {
                                                Treenotes treenote2 = new Treenotes();
                                                treenote2.Name = clsArray2[jj].Split(',')[1];
                                                treenote2.Id = clsArray2[jj].Split(',')[0];
                                                treenote2.Parent = treenote1;
                                                treenote1.Children.Add(treenote2);

                                                bool bIsAllChildrenChecked2 = true;
                                                string resp3 = Convert.ToString(QuoteAPI.GetSymbolClassifications(param1, clsArray1[ii].Split(',')[0], clsArray2[jj].Split(',')[0], "", ""));
                                                if (resp3 == "" || resp3.Contains("TC.") == true)
                                                {
                                                    treenote2.IsChecked = true;
                                                }
                                                else
                                                {
                                                    string[] clsArray3 = resp3.Split('|');
                                                    for (int kk = 0; kk < clsArray3.Length; kk++)
                                                    {
                                                        Treenotes treenote3 = new Treenotes();
                                                        treenote3.Name = clsArray3[kk].Split(',')[1];
                                                        treenote3.Id = clsArray3[kk].Split(',')[0];
                                                        treenote3.Parent = treenote2;
                                                        // Every level-3 node is checked, and both of its
                                                        // ancestors are expanded.
                                                        treenote3.IsChecked = true;
                                                        treenote1.IsExpanded = true;
                                                        treenote2.IsExpanded = true;
                                                        bIsAllChildrenChecked2 = bIsAllChildrenChecked2 && treenote3.IsChecked;
                                                        treenote2.Children.Add(treenote3);
                                                    }
                                                    treenote2.IsChecked = bIsAllChildrenChecked2;
                                                }
                                                // Every level-2 node is checked in this mode, so
                                                // every level-1 node with children ends up expanded.
                                                treenote1.IsExpanded = treenote2.IsChecked;
                                                bIsAllChildrenChecked1 = bIsAllChildrenChecked1 && treenote2.IsChecked;
                                            }
                                            treenote1.IsChecked = bIsAllChildrenChecked1;
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                I4Framework.Func.SystemLogger(LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
                            }
                        }));
                    }
                }
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            // Marks the classifications as available for all instances, then builds the product
            // tree. load_product queues the tree work on the window's dispatcher instead of
            // running it on the calling thread.
            try
            {
                I4Framework.Func.SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnSymbolClassificationsUpdate]");
                
                symbolClassisifationsReady = true;
                load_product();
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }

        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel leaves the ini file untouched and clears guid and addormodify for the next
            // use.
            guid = "";
            addormodify = "";
            I4Framework.Func.SystemLogger(LogStatus.Debug, this, "Btn_cancel_Click");
            this.Hide();
        }

        private string FindSection(string name)
        {
            // Returns the first section whose Name value equals name. It returns an empty string
            // when none matches, the file is missing or reading fails. This local guid hides the
            // field of the same name.
            string guid = "";
            try
            {
                string setFileName = I4Framework.Prop.AppRootPath + @"InvestGroupSetting.ini";
                if (File.Exists(setFileName))
                {
                    string[] allRule = Common.ReadSections(setFileName);
                    foreach (string ss in allRule)
                    {
                        if (Common.ReadValue(ss, "Name", setFileName) == name)
                        {
                            guid = ss;
                            break;
                        }
                    }
                }
            }
            catch (Exception) { }
            return guid;
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Validates the target section, turns both trees into ';'-terminated strings, writes
            // the section and publishes InvestGroupSettingChange.
            try
            {
                //選完商品後的下一步
                I4Framework.Func.SystemLogger(LogStatus.Debug, this, "Btn_ok_Click");

                // The saved values are rebuilt from the trees, not from these lists; the next
                // Reload fills them again from the file.
                productlist.Clear();
                accountlist.Clear();

                string setFileName = I4Framework.Prop.AppRootPath + @"InvestGroupSetting.ini";

                // When editing, the existing section is kept; a new group gets a freshly generated
                // GUID as its section name.
                string section = guid;                                      //guid

                if (string.IsNullOrEmpty(section))
                    section = Guid.NewGuid().ToString();

                if (string.IsNullOrWhiteSpace(section) || string.IsNullOrEmpty(section))
                {
                    var dw = new DialogWindow(58); //投資群組guid 為空
                    try
                    {
                        dw.Owner = this;
                        // Owner and placement are set inside a try. If that fails, the dialog is
                        // centered on screen, shown in the taskbar, given the app title and kept
                        // topmost.
                        if (MainContent.MainWindowPostfix == "4")
                            dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    catch (Exception)
                    {
                        dw.WindowStartupLocation = WindowStartupLocation.CenterScreen; //啟動時在螢幕中央
                        dw.ShowInTaskbar = true;
                        dw.Title = (I4Framework.Func.GetResource("App.LoginWindowTitle") ?? I4Framework.Func.GetResource("App.Name", "")) + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "");
                        dw.Topmost = true;
                    }
                    // The method returns after the dialog, before the reset at the end, so the
                    // window stays open with guid unchanged.
                    dw.ShowDialog();
                    return;
                }
                else if ((sectionlist.Contains(section) && guid != section) || section == "ALL" || section == "全部" || section == "全部")
                {
                    var dw = new DialogWindow(59); //投資群組guid 已存在/或為關鍵字ALL或是全部
                    try
                    {
                        dw.Owner = this;
                        if (MainContent.MainWindowPostfix == "4")
                            dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    catch (Exception)
                    {
                        dw.WindowStartupLocation = WindowStartupLocation.CenterScreen; //啟動時在螢幕中央
                        dw.ShowInTaskbar = true;
                        dw.Title = (I4Framework.Func.GetResource("App.LoginWindowTitle") ?? I4Framework.Func.GetResource("App.Name", "")) + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "");
                        dw.Topmost = true;
                    }
                    dw.ShowDialog();
                    return;
                }

                // True only for a new group, when guid was empty and section was just generated.
                if (guid != section)
                {
                    Common.WriteString(guid, null, null, setFileName);
                }

                string account = "";
                // Account holds the id of each checked account node followed by ';'. For example,
                // checked nodes G-1 and G-2 give "G-1;G-2;".
                for (int i = 0; i < tvm2.Trees.Count; i++)
                {
                    Treenotes treenote = tvm2.Trees[i];
                    if (treenote.IsChecked)
                        account += treenote.Id + ";";
                }
                string product = "";
                string productsymbol = "";
                // Walks the three-level tree and writes only checked leaves: a level-3 node as
                // "id1,id2,id3;", a childless level-2 node as "id1,id2,;" and a childless level-1
                // node as "id1,,;". These are the forms Reload splits and load_product matches.
                for (int i = 0; i < tvm1.Trees.Count; i++)
                {
                    Treenotes treenote1 = tvm1.Trees[i];
                    for (int j = 0; j < treenote1.Children.Count; j++)
                    {
                        Treenotes treenote2 = treenote1.Children[j];
                        for (int k = 0; k < treenote2.Children.Count; k++)
                        {
                            Treenotes treenote3 = treenote2.Children[k];
                            if (treenote3.IsChecked)
                            {
                                product += treenote1.Id + "," + treenote2.Id + "," + treenote3.Id + ";";
                                // writeproductsymbol turns the same path into a ';'-joined symbol
                                // list; a ';' is added after each result, so the symbol groups
                                // stay separated.
                                productsymbol += writeproductsymbol(param1, treenote1.Id, treenote2.Id, treenote3.Id) + ";";
                            }
                        }
                        if (treenote2.Children.Count == 0 && treenote2.IsChecked)
                        {
                            product += treenote1.Id + "," + treenote2.Id + "," + ";";
                            productsymbol += writeproductsymbol(param1, treenote1.Id, treenote2.Id) + ";";
                        }

                    }
                    if (treenote1.Children.Count == 0 && treenote1.IsChecked)
                    {
                        product += treenote1.Id + ",,;";
                        productsymbol += writeproductsymbol(param1, treenote1.Id) + ";";
                    }

                }

                // The five keys are written into section one by one, each with its own WriteString
                // call.
                Common.WriteString(section, "Name", textbox_key.Text, setFileName);
                Common.WriteString(section, "Description", textbox_description.Text, setFileName);
                Common.WriteString(section, "Account", account, setFileName);
                Common.WriteString(section, "Product", product, setFileName);
                Common.WriteString(section, "ProductSymbol", productsymbol, setFileName);
                TCMemberLoginAPILib.MemberLoginAPI memberApi = MainContent.memberAPI;
                string strTopic = "InvestGroupSettingChange";                             //商品族群設定檔案有改
                int number = 0;
                object traceNo = null;
                // Publishes the topic InvestGroupSettingChange with number 0 and a null payload,
                // only after all keys have been written; traceNo is passed by ref.
                memberApi.TopicPublish(strTopic, number, null, ref traceNo);
                I4Framework.Func.SystemLogger(LogStatus.Debug, this, "InvestGroupSettingChange");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Reached after a successful save or after a logged exception, but not after a
            // validation dialog; it resets the state and hides the window.
            guid = "";
            addormodify = "";
            this.Hide();
        }

        //將商品族群轉換為商品一覽
        private string findproductsymbol1(string p1, string p2 = "", string p3 = "", string p4 = "", string p5 = "")
        {
            // Resolves a path that has only the key set. A reply that is empty or contains "TC."
            // lists symbols: each entry's id is cut to its first four dot-separated parts and
            // duplicates are dropped, so "a.b.c.d.1" and "a.b.c.d.2" both give "a.b.c.d". Any
            // other reply lists sub-classes, and only the first one is followed, one level deeper,
            // through findproductsymbol2.
            List<string> symlist = new List<string>();
            string productsymbol = "";
            string resp1 = Convert.ToString(QuoteAPI.GetSymbolClassifications(p1, p2, p3, p4, p5));
        
            if (resp1 == "" || resp1.Contains("TC.") == true)
            {
                // An empty reply gives an empty result and only writes a debug log.
                if(resp1 == ""){

                    I4Framework.Func.SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnCommandMsg] SymbolClassifications =p1" + p1 + "p2" + p2 + "p3" + p3 + "p4" + p4 + "result" + resp1);
                }
                else
                { 
                    string[] clsArray = resp1.Split('|');
                    foreach (string psy in clsArray)
                    {
                        // Each id needs at least four dot-separated parts; a shorter one throws,
                        // and the caller's catch handles it.
                        string[] psl = psy.Split(',')[0].Split('.');
                        string sy = psl[0] + "." + psl[1] + "." + psl[2] + "." + psl[3];
                        if (symlist.Contains(sy) == false)
                        {
                            symlist.Add(sy);
                            // Joins with ';' between items and adds none at the end; Btn_ok_Click
                            // adds the trailing ';'.
                            if (productsymbol != "")
                                productsymbol += (";" + sy);
                            else
                                productsymbol = sy;
                        }
                    }
                }
            }
            else
            {
                productsymbol = findproductsymbol2(p1, resp1.Split('|')[0].Split(',')[0], p3, p4, p5);
            }
            return productsymbol;
        }
        private string findproductsymbol2(string p1, string p2, string p3 = "", string p4 = "", string p5 = "")
        {
            // Same steps with the level-1 id fixed; a sub-class reply descends into its first
            // entry through findproductsymbol3.
            List<string> symlist = new List<string>();
            string productsymbol = "";
            string resp2 = Convert.ToString(QuoteAPI.GetSymbolClassifications(p1, p2, p3, p4, p5));
            
            if (resp2 == "" || resp2.Contains("TC.") == true)
            {
                if (resp2 == "")
                {
                    I4Framework.Func.SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnCommandMsg] SymbolClassifications =p1" + p1 + "p2" + p2 + "p3" + p3 + "p4" + p4 + "result" + resp2);
                }
                else
                { 
                    string[] clsArray = resp2.Split('|');
                    foreach (string psy in clsArray)
                    {
                        string[] psl = psy.Split(',')[0].Split('.');
                        string sy = psl[0] + "." + psl[1] + "." + psl[2] + "." + psl[3];
                        if (symlist.Contains(sy) == false)
                        {
                            symlist.Add(sy);
                            if (productsymbol != "")
                                productsymbol += (";" + sy);
                            else
                                productsymbol = sy;
                        }
                    }
                }
            }
            else
            {
                productsymbol = findproductsymbol3(p1, p2, resp2.Split('|')[0].Split(',')[0], p4, p5);
            }
            return productsymbol;
        }
        private string findproductsymbol3(string p1, string p2, string p3, string p4 = "", string p5 = "")
        {
            // Same steps with the key, the level-1 id and the level-2 id fixed; a sub-class reply
            // descends through findproductsymbol4.
            List<string> symlist = new List<string>();
            string productsymbol = "";
            string resp3 = Convert.ToString(QuoteAPI.GetSymbolClassifications(p1, p2, p3, p4, p5));
        
            if (resp3 == "" || resp3.Contains("TC.") == true)
            {
                if (resp3 == "")
                {
                    I4Framework.Func.SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnCommandMsg] SymbolClassifications =p1" + p1 + "p2" + p2 + "p3" + p3 + "p4" + p4 + "result" + resp3);
                }
                else
                {
                    string[] clsArray = resp3.Split('|');
                    foreach (string psy in clsArray)
                    {
                        string[] psl = psy.Split(',')[0].Split('.');
                        string sy = psl[0] + "." + psl[1] + "." + psl[2] + "." + psl[3];
                        if (symlist.Contains(sy) == false)
                        {
                            symlist.Add(sy);
                            if (productsymbol != "")
                                productsymbol += (";" + sy);
                            else
                                productsymbol = sy;
                        }
                    }
                }
            }
            else
            {
                productsymbol = findproductsymbol4(p1, p2, p3, resp3.Split('|')[0].Split(',')[0], p5);
            }
            return productsymbol;
        }
        private string findproductsymbol4(string p1, string p2, string p3, string p4, string p5 = "")
        {
            // Fourth level: the id of the first sub-class found becomes the fifth argument for
            // findproductsymbol5.
            List<string> symlist = new List<string>();
            string productsymbol = "";
            string resp4 = Convert.ToString(QuoteAPI.GetSymbolClassifications(p1, p2, p3, p4, p5));
        
            if (resp4 == "" || resp4.Contains("TC.") == true)
            {
                if (resp4 == "")
                {
                    I4Framework.Func.SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnCommandMsg] SymbolClassifications =p1" + p1 + "p2" + p2 + "p3" + p3 + "p4" + p4 + "result" + resp4);
                }
                else
                {
                    string[] clsArray = resp4.Split('|');
                    foreach (string psy in clsArray)
                    {
                        string[] psl = psy.Split(',')[0].Split('.');
                        string sy = psl[0] + "." + psl[1] + "." + psl[2] + "." + psl[3];
                        if (symlist.Contains(sy) == false)
                        {
                            symlist.Add(sy);
                            if (productsymbol != "")
                                productsymbol += (";" + sy);
                            else
                                productsymbol = sy;
                        }
                    }
                }
            }
            else
            {
                productsymbol = findproductsymbol5(p1, p2, p3, p4, resp4.Split('|')[0].Split(',')[0]);
            }
            return productsymbol;
        }
        private string findproductsymbol5(string p1, string p2, string p3, string p4, string p5)
        {
            // Last level, with the same leaf handling as the others. When the reply still lists
            // sub-classes, the loop below goes deeper along the fifth argument.
            List<string> symlist = new List<string>();
            string productsymbol = "";
            string sy = "";
            
            string resp5 = Convert.ToString(QuoteAPI.GetSymbolClassifications(p1, p2, p3, p4, p5));
            if (resp5 == "" || resp5.Contains("TC.") == true)
            {
                if (resp5 == "")
                {
                    I4Framework.Func.SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnCommandMsg] SymbolClassifications =p1" + p1 + "p2" + p2 + "p3" + p3 + "p4" + p4 + "result" + resp5);
                }
                else
                {
                    string[] clsArray = resp5.Split('|');
                    foreach (string psy in clsArray)
                    {
                        string[] psl = psy.Split(',')[0].Split('.');
                        sy = psl[0] + "." + psl[1] + "." + psl[2] + "." + psl[3];
                        if (symlist.Contains(sy) == false)
                        {
                            symlist.Add(sy);
                            if (productsymbol != "")
                                productsymbol += (";" + sy);
                            else
                                productsymbol = sy;
                        }
                    }
                }
            }
            else
            {
                // Keeps adding the first child's id to the fifth argument, joined by '.', until a
                // reply is empty or lists symbols. For example, with p5 "X" and the replies
                // "Y,n|Z,m", then "W,k", then a symbol list, classPath goes "X", "X.Y", "X.Y.W",
                // and the symbols from the "X.Y.W" query are parsed.
                string classPath = p5;
                string resp6 = "";
                do
                {
                    resp6 = Convert.ToString(QuoteAPI.GetSymbolClassifications(p1, p2, p3, p4, classPath));
                    if (resp6 != "" && resp6.Contains("TC.") == false)
                    {
                        classPath = classPath + "." + resp6.Split('|')[0].Split(',')[0];
                    }
                }
                while (resp6 != "" && !resp6.Contains("TC."));

                // If the final reply is empty, the result stays empty, and this path writes no
                // debug log.
                if (resp6 != "")
                {
                    string[] clsArray = resp6.Split('|');
                    foreach (string psy in clsArray)
                    {
                        string[] psl = psy.Split(',')[0].Split('.');
                        sy = psl[0] + "." + psl[1] + "." + psl[2] + "." + psl[3];
                        if (symlist.Contains(sy) == false)
                        {
                            symlist.Add(sy);
                            if (productsymbol != "")
                                productsymbol += (";" + sy);
                            else
                                productsymbol = sy;
                        }
                    }
                }
            }
            return productsymbol;
        }
        private string writeproductsymbol(string p1 = "", string p2 = "", string p3 = "", string p4 = "", string p5 = "")
        {
            // Picks the findproductsymbol level by how many leading arguments are non-empty: p1
            // alone goes to level 1, p1 and p2 to level 2, and so on. Btn_ok_Click passes the key
            // and one to three ids, so it reaches findproductsymbol2, 3 or 4. An empty p1 gives an
            // empty string.
            string symlist = "";
            if (p1 != "")
            {
                if (p2 == "")
                {
                    symlist = findproductsymbol1(p1, p2, p3, p4, p5);
                }
                else
                {
                    if (p3 == "")
                    {
                        symlist = findproductsymbol2(p1, p2, p3, p4, p5);
                    }
                    else
                    {
                        if (p4 == "")
                        {
                            symlist = findproductsymbol3(p1, p2, p3, p4, p5);
                        }
                        else
                        {
                            if (p5 == "")
                            {
                                symlist = findproductsymbol4(p1, p2, p3, p4, p5);
                            }
                            else
                            {
                                if (p5 != "")
                                {
                                    symlist = findproductsymbol5(p1, p2, p3, p4, p5);
                                }
                            }
                        }
                    }
                }
            }
            return symlist;
        }

        public override void OnApplyTemplate()
        {
            // Hooks the template's close button and title bar. Either part may be absent, for
            // example before the template is applied, so each one is null-checked.
            System.Windows.Controls.Button closeButton = this.GetTemplateChild("PART_Close") as System.Windows.Controls.Button;
            if (closeButton != null)
            {
                closeButton.Click += new RoutedEventHandler(this.btn_close_Click);
            }

            Border titleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (titleBar != null)
            {
                titleBar.MouseLeftButtonDown += new MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
            }
        }
        /// <summary>
        /// Template close button: clears the state and hides the window, without raising Closing.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            guid = "";
            addormodify = "";
            this.Hide(); //關閉選取商品管理視窗
        }
        private void bdr_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by its title bar. DragMove throws when the left button
            // is not pressed, and that exception is logged instead of propagated.
            try
            {
                DragMove();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape hides the window the same way the close button does, clearing guid and
            // addormodify first.
            if (e.Key == Key.Escape)
            {
                guid = "";
                addormodify = "";
                this.Hide(); //關閉選取商品管理視窗
            }
        }
    }
}
