/*
 * Shows position hold limits for one broker account chosen from a combo box. Framework messages
 * drive it: an account update rebuilds the combo box and a size change rescales the grid. Once the
 * hold-limit query is enabled, it also listens for query replies and errors. Pressing query clears
 * the grid and sends one QueryHoldLimit request per sub-account. Each reply names a file that is
 * parsed line by line into the bound collection, while an error reply opens a dialog. The selected
 * key kept in m_broker_acc ties these steps together, since replies for accounts outside its
 * sub-account list are ignored.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

using DataGridLength = System.Windows.Controls.DataGridLength;
using DataGridLengthUnitType = System.Windows.Controls.DataGridLengthUnitType;

using I4Framework;
using TCoreAPI;
using Define = I4Framework.Define;

using System.Windows.Threading;

using System.Runtime.InteropServices;

using System.Collections.ObjectModel;

namespace Order
{
    /// <summary>
    /// PositionLimitAmt.xaml 的互動邏輯
    /// </summary>
    public partial class PositionLimitAmt : UserControl
    {
        /// <summary>
        /// Key of the selected account in Common.accountMap; empty when there is no selection,
        /// which also blocks querying.
        /// </summary>
        string m_broker_acc = "";
        /// <summary>
        /// Rows shown in the grid; replaced with a fresh collection whenever the view is reset,
        /// then bound again by the first file reply.
        /// </summary>
        ObservableCollection<PositionLimitAmtData> limitAmtDatas = new ObservableCollection<PositionLimitAmtData>();
        /// <summary>
        /// Makes the query-message registration and the first account fill happen once, on the
        /// first Loaded with the feature enabled.
        /// </summary>
        bool isFirstLoad = true;

        public PositionLimitAmt()
        {
            this.InitializeComponent();
            int nColumnFontSize = 14;
            int nColumnHeight = 30;
            // The defaults passed here cover a missing setting; the checks below also fall back to
            // 14 and 30 when a parsed value is zero or negative.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out nColumnFontSize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out nColumnHeight);
            if (nColumnFontSize <= 0) nColumnFontSize = 14;
            if (nColumnHeight <= 0) nColumnHeight = 30;
            myDataGrid.FontSize = nColumnFontSize;
            myDataGrid.RowHeight = nColumnHeight;

            if (Common.AppExtendedResources == "Dark")
            {
                border_loading.Background = Func.GetResource("MainPageBG", null) as SolidColorBrush;
            }

            // Only account and size messages are registered here; query replies are registered
            // later in UserControl_Loaded, and only when the feature is enabled.
            Func.RegisterMessage(this, "OrderManager_OnAccountUpdate");
            Func.RegisterMessage(this, "OrderManager_SizeChange");
            this.myDataGrid.ContextMenu = this.CreateContentMenu();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // With EnableQueryHoldLimit other than "1" the handler returns at once, so the tab
                // stays as XAML sets it and no query messages are ever registered.
                string strEnableQueryHoldLimit = Func.GetAppGlobalPermanentData("EnableQueryHoldLimit", "0");
                if(strEnableQueryHoldLimit == "1")
                {
                    if (this.Parent != null)
                    {
                        TabItem tabItem_remote = this.Parent as TabItem;
                        if(tabItem_remote != null) tabItem_remote.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    return;
                }

                if (isFirstLoad)
                {
                    // The flag is cleared before the Tag check, so a first load with a null Tag
                    // skips the registrations and the account fill, and later loads will not retry
                    // them.
                    isFirstLoad = false;
                    if (this.Tag == null) return;
                    string strName = this.Tag.ToString();
                    Func.RegisterMessage(this, "OrderManager_QueryHoldLimit");
                    Func.RegisterMessage(this, "OrderManager_QueryHoldLimit_Error");
                    OnAccountUpdate();
                }



            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void OnAccountUpdate()
        {
            try
            {
                // The handler is detached while the list is rebuilt so that clearing and
                // reselecting items does not run the selection reset; it is reattached at the end.
                comboBox_account.SelectionChanged -= new SelectionChangedEventHandler(comboBox_account_SelectionChanged);
                int nIndex = -1;
                comboBox_account.Items.Clear();
                foreach (string key in Common.accountMap.Keys)
                {
                    // Accounts of type "S" are left out of the list.
                    if (Common.accountMap[key].AccountType == "S") continue;

                    string strShowName = "";
                    if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(key))
                    {
                        strShowName = ToggleButtons.dict_brokerAcc_showName[key];
                    }
                    else if (Common.accountMap[key].Account.StartsWith("1998_") || Common.accountMap[key].Account.StartsWith("1999_"))
                    {
                        strShowName = Common.accountMap[key].Account;
                    }
                    else
                    {
                        string[] strSplit = Common.accountMap[key].Account.Split('-');
                        if (strSplit.Length > 1)
                        {
                            strShowName = strSplit[1];
                        }
                        else
                        {
                            strShowName = Common.accountMap[key].Account;
                        }

                    }

                    ComboBoxItem comboItem = new ComboBoxItem();
                    comboItem.Content = strShowName;
                    // The Tag keeps the map key, which is what the rest of the control reads back
                    // as m_broker_acc.
                    comboItem.Tag = key;
                    comboBox_account.Items.Add(comboItem);
                    if (m_broker_acc == key)
                    {
                        nIndex = comboBox_account.Items.IndexOf(comboItem);
                    }
                }
                // If the previous selection is still listed it is kept and the grid is left as it
                // is; otherwise the first account, or none, is selected and the grid is cleared
                // below.
                if (nIndex >= 0)
                {
                    comboBox_account.SelectedIndex = nIndex;
                }
                else
                {
                    if (comboBox_account.Items.Count > 0)
                    {
                        comboBox_account.SelectedIndex = 0;
                        ComboBoxItem comboItem = comboBox_account.Items[0] as ComboBoxItem;
                        m_broker_acc = comboItem.Tag.ToString();
                    }
                    else
                        m_broker_acc = "";


                    // Nulling ItemsSource matters: ShowDataFromFile binds the new collection only
                    // when ItemsSource is null.
                    this.myDataGrid.ItemsSource = null;
                    limitAmtDatas = new ObservableCollection<PositionLimitAmtData>();
                    border_loading.Visibility = Visibility.Hidden;
                }

                comboBox_account.SelectionChanged += new SelectionChangedEventHandler(comboBox_account_SelectionChanged);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_query_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears the grid first, so a new query always starts from an empty, unbound
                // collection that the first reply will bind.
                this.myDataGrid.ItemsSource = null;
                limitAmtDatas = new ObservableCollection<PositionLimitAmtData>();

                if (m_broker_acc == "") return;

                border_loading.Visibility = Visibility.Visible;
                string strImagesPath = Prop.AppDictionariesRPath;
                // The loading overlay stays up until a reply file or an error arrives, or the
                // selection changes.
                image_loading.GifSource = "pack://siteoforigin:,,,/" + strImagesPath + "Images/loading.gif";

                // One request per sub-account; each reply comes back separately through
                // OnFrameworkMessageEx, and all of them append to the same collection.
                List<string> arrAccounts = Common.GetSubBrokerAccountList(m_broker_acc);
                foreach (string strSubAccount in arrAccounts)
                {
                    string strParams = "";
                    int nApID = 1;
                    ToggleButtons.TradeAPI.GeneralQuery(nApID, "QueryHoldLimit", strParams, 1, strSubAccount);
                    Func.SystemLogger(Define.LogStatus.INFO, this, "TradeAPI.GeneralQuery QueryHoldLimit " + strSubAccount + " param=" + strParams);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Changing the account discards shown rows and hides the loading overlay, so replies still
        /// pending for the old account are later rejected by the sub-account check in
        /// ShowDataFromFile.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBox_account.SelectedItem == null)
                {
                    m_broker_acc = "";
                }
                else
                {
                    ComboBoxItem comboItem = comboBox_account.SelectedItem as ComboBoxItem;
                    m_broker_acc = comboItem.Tag.ToString();
                }
                this.myDataGrid.ItemsSource = null;
                limitAmtDatas = new ObservableCollection<PositionLimitAmtData>();
                border_loading.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Maps an account to the path of the last reply file accepted for it.
        /// </summary>
        Dictionary<string, string> dict_query_file = new Dictionary<string, string>();
        /// <summary>
        /// Framework callback for every registered message; Group names the message, and MsgData
        /// carries its payload.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OrderManager_QueryHoldLimit")
                {
                    if (MsgData != null)
                    {
                        string strFile = MsgData.ToString();
                        ShowDataFromFile(strFile);
                    }
                }
                else if (Group.ToString() == "OrderManager_QueryHoldLimit_Error")
                {
                    if (MsgData != null)
                    {
                        // The error payload is matched without regard to case and loses its ERROR:
                        // prefix, e.g. "error:-300" becomes "-300".
                        string strMsgType = MsgData.ToString().ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(strMsgType);
                    }
                }
                else if (Group.ToString() == "OrderManager_OnAccountUpdate")
                {
                    OnAccountUpdate();
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // The payload is "fontSize|rowHeight", e.g. "16|32" sets font size 16 and row
                    // height 32.
                    string[] strsplit = MsgData.ToString().Split('|');
                    myDataGrid.FontSize = Convert.ToInt32(strsplit[0]);
                    myDataGrid.RowHeight = Convert.ToInt32(strsplit[1]);
                    // Queued at ApplicationIdle so it runs after the new font and row height are
                    // applied.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate
                    {
                        try
                        {
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                // Setting width 0 and then Auto makes each column measure again
                                // for the new size instead of keeping its earlier width.
                                myDataGrid.Columns[i].Width = new DataGridLength(0);
                                myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                            myDataGrid.UpdateLayout();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 從檔案讀取資料
        /// </summary>
        /// <param name="file"></param>
        private void ShowDataFromFile(string file)
        {
            try
            {
                if(File.Exists(file))
                {
                    FileInfo fInfo = new FileInfo(file);
                    // The account is read from the file name: without the extension, everything
                    // after the first underscore segment, e.g. "HoldLimit_F01-123.csv" gives
                    // "F01-123".
                    string strFName = fInfo.Name.Replace(fInfo.Extension, "");
                    string[] arrFName = strFName.Split('_');
                    if(arrFName.Length >= 2)
                    {
                        string strAccount = strFName.Replace(arrFName[0] + "_", "");
                        List<string> arrAccounts = Common.GetSubBrokerAccountList(m_broker_acc);
                        // Files for accounts outside the current selection's sub-accounts are
                        // skipped, though the loading overlay is still hidden below.
                        if(arrAccounts.Contains(strAccount))
                        {
                            string key = strAccount;
                            dict_query_file[key] = file;
                            using (StreamReader sr = new StreamReader(file))
                            {
                                string ss = null;
                                while ((ss = sr.ReadLine()) != null)
                                {
                                    // Each line is split on commas into up to seven fields;
                                    // missing fields become empty strings and fields beyond the
                                    // seventh are ignored.
                                    string[] arrValues = ss.Split(',');
                                    string f1 = "";
                                    if (arrValues.Length > 0) f1 = arrValues[0];
                                    string f2 = "";
                                    if (arrValues.Length > 1) f2 = arrValues[1];
                                    string f3 = "";
                                    if (arrValues.Length > 2) f3 = arrValues[2];
                                    string f4 = "";
                                    if (arrValues.Length > 3) f4 = arrValues[3];
                                    string f5 = "";
                                    if (arrValues.Length > 4) f5 = arrValues[4];
                                    string f6 = "";
                                    if (arrValues.Length > 5) f6 = arrValues[5];
                                    string f7 = "";
                                    if (arrValues.Length > 6) f7 = arrValues[6];

                                    limitAmtDatas.Add(new PositionLimitAmtData(f1, f2, f3, f4,f5,f6,f7));
                                }
                            }

                            // Only the first accepted reply after a reset binds the collection;
                            // later sub-account replies just append to it.
                            if (myDataGrid.ItemsSource == null)
                            {
                                myDataGrid.ItemsSource = limitAmtDatas;
                            }

                            // The grid's first visual child is expected to be a Decorator wrapping
                            // the ScrollViewer; the view is scrolled back to the top after each
                            // file.
                            var visual = VisualTreeHelper.GetChild(myDataGrid, 0) as Decorator;
                            if (visual != null)
                            {
                                var scrollViewer = visual.Child as ScrollViewer;
                                scrollViewer.ScrollToTop();
                            }
                        }
                    }
                }
                
                // Hides the overlay after any reply, so with several sub-accounts it disappears
                // once the first reply arrives.
                border_loading.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void ShowQueryFaileMessageWindow(string msg_type)
        {
            Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowQueryFaileMessageWindow] msg_type=" + msg_type);
            // The dialog and overlay are touched through the control's dispatcher rather than
            // directly in the caller's context.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    int nMessageID = -1;
                    // Only "-300", "-400" and "0" map to a dialog message; any other code shows
                    // nothing but still hides the loading overlay.
                    if (msg_type == "-300")
                    {
                        nMessageID = 14;
                    }
                    else if (msg_type == "-400")
                    {
                        nMessageID = 15;
                    }
                    else if (msg_type == "0")
                    {
                        nMessageID = 16;
                    }

                    if (nMessageID > 0)
                    {
                        DialogWindow window_query_fail = new DialogWindow(nMessageID, true, "", "");
                        window_query_fail.Owner = Application.Current.MainWindow;
                        if (m_broker_acc != "")
                        {
                            string strBrokerID = "";
                            string strAccount = "";
                            // Splits the key at its first hyphen; a key with no hyphen, or one
                            // that starts with a hyphen, is prefixed to the text unchanged.
                            if (m_broker_acc.IndexOf('-') > 0)
                            {
                                int nIndex = m_broker_acc.IndexOf('-');
                                strBrokerID = m_broker_acc.Substring(0, nIndex);
                                strAccount = m_broker_acc.Substring(nIndex + 1);

                                // When the broker ID has a display name, the prefix becomes
                                // name-account, e.g. key "B-123" with B mapped to N gives "N-123".
                                if (Common.dict_broker_id_name.ContainsKey(strBrokerID))
                                {
                                    strBrokerID = Common.dict_broker_id_name[strBrokerID];
                                    window_query_fail.text1.Text = strBrokerID + "-" + strAccount + " " + window_query_fail.text1.Text;
                                }
                                else
                                {
                                    window_query_fail.text1.Text = m_broker_acc + " " + window_query_fail.text1.Text;
                                }
                            }
                            else
                            {
                                window_query_fail.text1.Text = m_broker_acc + " " + window_query_fail.text1.Text;
                            }
                            
                        }
                        // Modal, so the queued callback blocks here until the dialog closes, and
                        // only then hides the overlay.
                        window_query_fail.ShowDialog();
                    }
                    border_loading.Visibility = Visibility.Hidden;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Builds the grid's context menu; if building the item throws, the catch logs it and an
        /// empty menu is still returned.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            try
            {
                MenuItem itemSetting = new MenuItem();
                itemSetting.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                // The Tag value selects the action in subitem_Click.
                itemSetting.Tag = 2; // 2: Setting
                itemSetting.FontSize = 14;
                itemSetting.Click += new RoutedEventHandler(subitem_Click);
                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", ImageFormat.Png);
                image.Height = 16;
                image.Width = 16;
                itemSetting.Icon = image;
                contextMenu.Items.Add(itemSetting);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }



            return contextMenu;
        }

        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                // The Tag is parsed back to an int; 2 is the only action handled.
                int type = int.Parse(item.Tag.ToString());
                if (type == 2)//2: Setting
                {
                    System.Windows.Point p = Mouse.GetPosition(item);
                    System.Windows.Point newP = item.PointToScreen(p);
                    ShowSettingWindow(newP);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        //視窗開啟
        private void ShowSettingWindow(System.Windows.Point point)
        {
            try
            {
                // The window receives this control and opens modally, centred on its owner.
                ColumnSettingWindow window_setting = new ColumnSettingWindow(this);
                window_setting.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window_setting.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }




    }
}
