/*
 * Represents one broker as a clickable tile. On click it enforces connection limits, may ask for a
 * consent, and then opens a TradeAccountLoginWindow loaded with the broker's permission texts.
 * BrokerList creates each tile and sets its Tag to the broker id, along with list_service_id and
 * parent_win; the click handler reads BrokerList's static maps for category membership and
 * permission text. The login window is shown without blocking, parent_win is disabled in the
 * meantime, and win_Closed re-enables it. Any limit dialog ends the click before the login window
 * is shown.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static I4Framework.Define;

namespace APPManager.SystemManager
{
    /// <summary>
    /// BrokerListItem.xaml 的互動邏輯
    /// </summary>
    public partial class BrokerListItem : UserControl
    {
        /// <summary>
        /// Holds the service ids for the current region, set by BrokerList; each one is looked up
        /// in BrokerList.dict_permission, and null means no permissions are added.
        /// </summary>
        public List<int> list_service_id;
        public Window parent_win;

        public BrokerListItem()
        {
            InitializeComponent();

            // Clicks are taken on button release over the grid.
            this.grid.MouseLeftButtonUp += new MouseButtonEventHandler(grid_MouseLeftButtonUp);

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.text_name.Foreground = Func.GetResource("AppManagerItemFGColor", null) as SolidColorBrush;
            }
        }

        /// <summary>
        /// grid點擊事件
        /// </summary>
        void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // In these builds the limit counts only logged-in connections whose broker has no
                // adapter entry or whose adapter lacks the prefix tested here. For example, three
                // logins, one of which has an adapter with that prefix, give cc = 2, and a tradecc
                // of 2 blocks the click.
                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    int cc = 0;
                    foreach (var item in ConnectionWindow.connDatas_login)
                    {
                        if(!TradeAccount.dict_broker_adapter.ContainsKey(item.SelectBrokerID) || !TradeAccount.dict_broker_adapter[item.SelectBrokerID].StartsWith("AlgoTradeSIM"))
                        {
                            cc += 1;
                        }
                    }

                    if (MainContent.tradecc <= cc)
                    {
                        // The dialog is modal; after it closes, the click ends without opening the
                        // login window.
                        DialogWindow dialog = new DialogWindow(70, true, "", "", true);
                        // Setting Owner can throw, for example when the chosen window has not been
                        // shown yet; the fallback centers the dialog on screen, lists it in the
                        // taskbar and gives it the application title.
                        try
                        {
                            if (Application.Current.MainWindow.IsLoaded)
                            {
                                dialog.Owner = Application.Current.MainWindow;
                            }
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                        }
                        catch (Exception)
                        {
                            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            dialog.ShowInTaskbar = true;
                            dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                        }
                        dialog.ShowDialog();
                        return;
                    }
                }
                else if (MainContent.tradecc >= 0)
                {
                    int cc = ConnectionWindow.connDatas_login.Count + ConnectionWindow.connDatas.Count;
                    if (MainContent.tradecc <= cc)
                    {
                        DialogWindow dialog = new DialogWindow(84, true, "", MainContent.tradecc.ToString(), true);
                        try
                        {
                            // Owner preference is the broker window, then the connection window,
                            // then the main window, each only if it is loaded.
                            if (MainContent.win_broker != null && MainContent.win_broker.IsLoaded)
                            {
                                dialog.Owner = MainContent.win_broker;
                            }
                            else if (MainContent.connWin != null && MainContent.connWin.IsLoaded)
                            {
                                dialog.Owner = MainContent.connWin;
                            }
                            else if (Application.Current.MainWindow.IsLoaded)
                            {
                                dialog.Owner = Application.Current.MainWindow;
                            }
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                        }
                        catch (Exception)
                        {
                            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            dialog.ShowInTaskbar = true;
                            dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                        }
                        dialog.ShowDialog();
                        return;
                    }
                }

                try
                {
                    // Optional consent step: the setting lists category ids separated by commas,
                    // and entries that are not integers are skipped, so "3,x,7" checks 3 and 7.
                    // The first listed category that contains this broker opens the consent
                    // window.
                    int brokerTag = (int)this.Tag;
                    foreach (string id in Func.GetAppGlobalPermanentData("ShowTradeAccountConsentBrokerCateID", "", false).Split(new char[] { ',' }))
                    {
                        int cat_id = 0;
                        if (int.TryParse(id, out cat_id))
                        {
                            if (BrokerList.dict_cate_broker.ContainsKey(cat_id) && BrokerList.dict_cate_broker[cat_id].Contains(brokerTag))
                            {
                                AddTradeAccountConsentWindow write_win = new AddTradeAccountConsentWindow();
                                System.Windows.Window win = System.Windows.Window.GetWindow(this);
                                if (win != null)
                                {
                                    write_win.Owner = win;
                                }
                                write_win.ShowDialog();
                                // Only a true result proceeds to login; null or false end the
                                // click.
                                bool? isClick = write_win.DialogResult;
                                if (isClick != null && isClick == true)
                                {
                                    break;
                                }
                                else
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure in the consent check is logged, and the login window still opens.
                    Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }

                // The window is created before the per-type checks, which may still return without
                // showing it.
                TradeAccountLoginWindow win_login = new TradeAccountLoginWindow();
                win_login.Closed += new EventHandler(win_Closed);
                win_login.loginData.Broker = this.text_name.Text;
                
                // With postfix "4" the broker window owns the login window; otherwise the main
                // window does.
                if(MainContent.MainWindowPostfix == "4")
                {
                    win_login.Owner = MainContent.win_broker;
                }
                else
                {
                    win_login.Owner = Application.Current.MainWindow;
                }
                win_login.Topmost = true;

                // Each service id adds one permission text, in list order; ids missing from
                // dict_permission are only logged.
                if (list_service_id != null)
                {
                    foreach (int id in list_service_id)
                    {
                        if (BrokerList.dict_permission.ContainsKey(id))
                        {
                            string permission = BrokerList.dict_permission[id];

                            // Per business type limits apply outside the JALRELOR builds. Any type
                            // containing "F" is checked first, then "O" and "S" alone. Other types
                            // keep header 84 with a count of 0.
                            if (!(MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR))
                            {
                                // For example, a permission containing the line "BizType=SF" gives
                                // "SF", which contains F, so header 842 and tradecc_f are used.
                                string bizType = GetBizType(permission);
                                if (MainContent.IsOverTradeccSFO(bizType))
                                {
                                    int cc = 0;
                                    int headKey = 84;
                                    if (bizType.Contains("F"))
                                    {
                                        headKey = 842; cc = MainContent.tradecc_f;
                                    }
                                    else if (bizType == "O")
                                    {
                                        headKey = 843; cc = MainContent.tradecc_o;
                                    }
                                    else if (bizType == "S")
                                    {
                                        headKey = 841; cc = MainContent.tradecc_s;
                                    }

                                    DialogWindow dialog = new DialogWindow(headKey, true, "", cc.ToString(), true);
                                    try
                                    {
                                        if (MainContent.win_broker != null && MainContent.win_broker.IsLoaded)
                                        {
                                            dialog.Owner = MainContent.win_broker;
                                        }
                                        else if (MainContent.connWin != null && MainContent.connWin.IsLoaded)
                                        {
                                            dialog.Owner = MainContent.connWin;
                                        }
                                        else if (Application.Current.MainWindow.IsLoaded)
                                        {
                                            dialog.Owner = Application.Current.MainWindow;
                                        }
                                        if (MainContent.MainWindowPostfix == "4")
                                        {
                                            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                        dialog.ShowInTaskbar = true;
                                        dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                                    }
                                    dialog.ShowDialog();
                                    // Returning here leaves the login window unshown; parent_win
                                    // has not been disabled yet, so nothing needs restoring.
                                    return;
                                }
                            }

                            win_login.list_permission.Add(permission);
                            // Holding Ctrl during the click logs the full permission text at debug
                            // level.
                            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                            {
                                Func.SystemLogger(LogStatus.DEBUG, this, new string[] { win_login.loginData.Broker + " permission = " + permission });
                            }

                            // The API result is a comma-separated list of id:name pairs. For
                            // example, "A1:Alpha,B2:Beta" adds A1 and B2 to list_brokerID and
                            // Alpha and Beta to list_brokerName. Entries without a colon are
                            // skipped, and the empty string returned on failure adds nothing.
                            string acc_permission = AddAccountPermission(permission);

                            foreach (string info in acc_permission.Split(new char[] { ',' }))
                            {
                                string[] infoSP = info.Split(new char[] { ':' });
                                // For an entry such as "A:B:C", only A and B are used, so both
                                // lists stay the same length.
                                if(infoSP.Length > 1)
                                {
                                    win_login.list_brokerID.Add(infoSP[0]);
                                    win_login.list_brokerName.Add(infoSP[1]);
                                }
                            }
                        }
                        else
                        {
                            Func.SystemLogger(LogStatus.DEBUG, this, new string[] { win_login.loginData.Broker + " touService=" + id + " 找不到對應的 permission" });
                        }
                    }
                }
                else
                {
                    Func.SystemLogger(LogStatus.DEBUG, this, new string[] { win_login.loginData.Broker + " 無對應的 permission" });
                }

                if (MainContent.MainWindowPostfix != "4")
                {
                    Application.Current.MainWindow.Activate();
                }
                // parent_win is disabled here and re-enabled in win_Closed, which was hooked when
                // the login window was created.
                if (parent_win != null)
                {
                    parent_win.IsEnabled = false;
                }
                // Show does not block, so this handler returns while the login window stays open.
                win_login.Show();
                win_login.Activate();
                win_login.textBox_account.Focus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        void win_Closed(object sender, EventArgs e)
        {
            if (parent_win != null)
            {
                parent_win.IsEnabled = true;
            }
        }

        /// <summary>
        /// API failures are logged and turned into an empty string, which the caller treats as
        /// having no broker entries.
        /// </summary>
        private string AddAccountPermission(string permission)
        {
            string result = "";
            try
            {
                result = MainContent.TradeAccountAPI.AddAccountPermission(permission);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            return result;
        }

        /// <summary>
        /// Scans the permission text line by line, splitting on CRLF, CR or LF. It returns the
        /// trimmed text between the first and any second '=' of the first "BizType=" line whose
        /// value is non-empty, so "X=1\nBizType= SF \n" gives "SF". It returns "" when there is no
        /// such line or when the text is null, since the failed Split is caught.
        /// </summary>
        private string GetBizType(string permission)
        {
            string result = "";
            try
            {
                foreach (string item in permission.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None))
                {
                    if (item.StartsWith("BizType="))
                    {
                        string[] split1 = item.Split('=');
                        if (split1.Length > 1)
                        {
                            result = split1[1].Trim();
                        }
                        if(result != "")
                        {
                            break;
                        }
                    }
                }
                // Logs the full permission text together with the result at debug level on every
                // call.
                Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[GetBizType] permission=" + permission + " BizType=" + result });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            return result;
        }
    }
}
