/*
 * Shows one broker account's settlement statement in a reusable window and lets the user ask for
 * another day's statement over the CTP_SETTLEMENT topic. ShowMessage fills the window from either
 * inline text or a path to a text or HTML file. Each request, from the reload button or a date
 * picker change, publishes a request string and calls StartTimer, which shows a downloading notice
 * and arms a five-second one-shot timer. If ShowMessage delivers content first it disposes the
 * timer; otherwise ShowNoResult reports that there is no result and shows the reload button.
 * broker_acc and select_date are shared by all handlers and decide what is requested, and closing
 * only hides the window, so the same instance receives later messages.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using TCMemberLoginAPILib;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using Xceed.Wpf.Toolkit;

namespace APPManager
{
    /// <summary>
    /// ShowSettlementWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ShowSettlementWindow : Window
    {
        #region declare variable
        #region public
        /// <summary>
        /// Account key in BrokerID-InventorID form; ShowMessage resets it on every call, and the
        /// requests, the margin link check and the OK acknowledgement all read it.
        /// </summary>
        public string broker_acc = "";
        /// <summary>
        /// Date of the shown statement as yyyyMMdd, or empty; while empty, requests omit the date
        /// and ShowMessage adopts whatever date the next message carries.
        /// </summary>
        public string select_date = "";//選取的日期(日月增減)

        public bool dontShowAgain;
        /// <summary>
        /// Bound as DataContext, so its Message, InfoString, visibility and title properties drive
        /// the XAML; textEditor.Text is set directly alongside it, and ShowNoResult tests that text
        /// to decide whether a result arrived.
        /// </summary>
        public SettlementData settlementData = new SettlementData();
        #endregion
        #region private
        /// <summary>
        /// One-shot timeout armed by StartTimer; it is disposed and nulled when content arrives, so
        /// an answered request does not show the no-result notice.
        /// </summary>
        Timer noResultTimer = null;
        /// <summary>
        /// Message format selector: 1 means msg names a file, any other value means inline text.
        /// </summary>
        int m_type = 0;
        #endregion
        #endregion
        //************************************************************************************************
        //                                     Initialize Functions
        //************************************************************************************************
        public ShowSettlementWindow(String msg,int type = 0)
        {
            InitializeComponent();
            
            // Bindings resolve against settlementData; ShowMessage, StartTimer and ShowNoResult
            // update its properties rather than the controls, except for textEditor.
            this.DataContext = settlementData;
           
            try
            {
                // The main window's icon is borrowed only once that window is loaded; a failure
                // here is logged and construction continues.
                if (Application.Current.MainWindow.IsLoaded == true)
                {
                    this.Icon = Application.Current.MainWindow.Icon;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            m_type = type;
            // Formatting Now as a date-only string and parsing it back drops the time of day, so
            // the latest day the picker offers is today.
            DateTime todayCal = Convert.ToDateTime(System.DateTime.Now.ToString("yyyy/MM/dd",System.Globalization.CultureInfo.InvariantCulture));
            datePicker.DisplayDateEnd = todayCal;
            // Parses msg and fills broker_acc before the margin-link check below needs it.
            ShowMessage(msg,m_type);

            btn_ok.Click += btn_ok_Click;
            btn_cancel.Click += btn_cancel_Click;
            btn_reload.Click += btn_reload_Click;

            // ShowMessage may already have attached this handler, because it re-adds it after
            // setting the date, so removing it before adding keeps exactly one subscription.
            datePicker.SelectedDateChanged -= datePicker_SelectedDateChanged;
            datePicker.SelectedDateChanged += datePicker_SelectedDateChanged;

            this.Closing += ShowSettlementWindow_Closing;
            this.Loaded += ShowSettlementWindow_Loaded;
            PART_Title.MouseLeftButtonDown += PART_Title_MouseLeftButtonDown;

            // The dark theme needs explicit light text and a visible border on these elements.
            if (MainContent.AppExtendedResources == "Dark")
            {
                text_date.Foreground = System.Windows.Media.Brushes.White;
                text_info.Foreground = System.Windows.Media.Brushes.White;
                border.BorderBrush = new System.Windows.Media.BrushConverter().ConvertFromString("#575757") as System.Windows.Media.Brush;
                border.BorderThickness = new Thickness(1);
                PART_Title.Background = Func.GetResource("MainPageBG", null) as SolidColorBrush;
            }
            //要考量可顯示的帳號
            try
            {
                // The margin center link is shown only for a known account with a configured
                // MarginCenterUrl; Loaded repeats this check and can also hide the link for some
                // account types.
                if (broker_acc == "")
                {
                    stackPanel_marginCenter.Visibility = Visibility.Collapsed;
                }
                else if (Func.GetAppGlobalPermanentData("MarginCenterUrl","",false) != "")
                {
                    stackPanel_marginCenter.Visibility = Visibility.Visible;
                }
                else
                {
                    stackPanel_marginCenter.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ShowSettlementWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same visibility rule as the constructor, evaluated again because broker_acc may
                // have changed since construction; matching login connections can then override
                // it.
                if (broker_acc == "")
                {
                    stackPanel_marginCenter.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (Func.GetAppGlobalPermanentData("MarginCenterUrl", "", false) != "")
                    {
                        stackPanel_marginCenter.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        stackPanel_marginCenter.Visibility = Visibility.Collapsed;
                    }

                    //1. 實體：只有期交所帳號且具有業務員資格
                    //2. 海外：只有一般海外帳戶(A)且具有業務員資格
                    foreach (APPManager.SystemManager.ConnectionData data in APPManager.SystemManager.ConnectionWindow.connDatas_login)
                    {
                        // Connections are matched on the BrokerID-InventorID key; the first match
                        // whose AccountType is S, or contains O with a non-empty Level, hides the
                        // link and ends the scan.
                        if (broker_acc == (data.BrokerID + "-" + data.InventorID))
                        {
                            if (data.AccountType == "S" || (data.AccountType.Contains("O") && data.Level != ""))
                            {
                                stackPanel_marginCenter.Visibility = Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }



        private void PART_Title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left mouse button is down, so the catch keeps a stray
                // event from escaping.
                DragMove();
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        //************************************************************************************************
        //                                       Custom Functions
        //************************************************************************************************
        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string Data = "";
                // Without a selected date the request asks for the default statement, e.g.
                // ACC-1,Request; with a date it appends it, e.g. ACC-1,Request,yyyyMMdd.
                if (select_date == "")
                {
                    Data = broker_acc + ",Request";
                    Func.SystemLogger(Define.LogStatus.INFO, this, "(reload) send topic CTP_SETTLEMENT lParam=0 strParam=" + Data);
                    MainContent.memberAPI.TopicPublish("CTP_SETTLEMENT", 0, Data, "");
                

                }
                else
                {
                    Data = broker_acc + ",Request," + select_date;
                    Func.SystemLogger(Define.LogStatus.INFO, this, "(reload) send topic CTP_SETTLEMENT lParam=0 strParam=" + Data);
                    MainContent.memberAPI.TopicPublish("CTP_SETTLEMENT", 0, Data, "");
                

                }
                // Clears the view and arms the five-second no-result timeout for this request.
                StartTimer();
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void ShowMessage(string msg,int type = 0)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMessage] type=" + type);
                // State from the previous message is cleared first, so a message that yields no
                // account leaves broker_acc empty.
                broker_acc = "";
                string message = "";
                string date = "";
                settlementData.Message = "";
                textEditor.Text = "";
                // A type 1 msg is account@date@path@encoding; if a field is missing, indexing
                // throws and the outer catch logs it, which leaves the view cleared.
                if (type == 1)
                {
                    String[] str = msg.Split('@');
                    broker_acc = str[0];
                    date = str[1].Trim();  //&(帳號@資料日期@檔案路徑檔名@檔案編碼)
                    string filepath = str[2];
                    string encoding = str[3];
                    // Encoding names with no hyphen are normalised for Encoding.GetEncoding, e.g.
                    // utf8 becomes UTF-8; names that do not start with UTF pass through unchanged.
                    if (encoding.ToUpper().StartsWith("UTF") && encoding.IndexOf("-")<0)
                    {
                        encoding = encoding.ToUpper().Replace("UTF", "UTF-");
                    }

                    if (File.Exists(filepath))
                    {
                        // HTML files go to the browser, and message holds the path, which still
                        // counts as content and cancels the no-result timer; doubled backslashes
                        // are collapsed before the Uri is built.
                        if (filepath.ToLower().EndsWith(".html"))
                        {
                            filepath = filepath.Replace("\\\\", "\\");
                            textEditor.Visibility = Visibility.Collapsed;
                            webBrowser.Visibility = Visibility.Visible;
                            webBrowser.Source = new Uri(filepath);
                            message = filepath;
                        }
                        else
                        {
                            textEditor.Visibility = Visibility.Visible;
                            webBrowser.Visibility = Visibility.Collapsed;
                            // FileShare.ReadWrite allows reading a file that another process still
                            // has open for writing.
                            using (StreamReader sr = new StreamReader(new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.GetEncoding(encoding)))
                            {
                                message = sr.ReadToEnd();
                            }
                        }
                    }
                    else
                    {
                        // A missing file leaves message empty, which the type 1 branch below
                        // treats as no content.
                        Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowMessage] settlement txt file not exist!! " + filepath);
                    }
                }
                else
                {
                    // The inline form is account[@date]:body, split at the first colon, so the
                    // body may itself contain colons.
                    int index = msg.IndexOf(':');
                    if (index >= 0)
                    {
                        broker_acc = msg.Substring(0, index);
                        String[] str = broker_acc.Split('@');
                        broker_acc = str[0];
                        if (str.Length > 1)
                        {
                            date = str[1].Trim();
                        }
                        message = msg.Substring(index + 1);
                    }
                }

                try
                {
                    // In day-step mode (select_date empty), any incoming date is adopted; once the
                    // user has picked a date, the picker is reset only if the message is for that
                    // same date. The handler is detached around the assignment so that setting
                    // SelectedDate does not publish another request. ParseExact requires yyyyMMdd;
                    // any other text throws and is logged here without stopping the rest of
                    // ShowMessage.
                    if (select_date == "") //日月增減
                    {
                        if (date != "")
                        {
                            datePicker.SelectedDateChanged -= datePicker_SelectedDateChanged;
                            DateTime new_select_date = DateTime.ParseExact(date, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                            datePicker.SelectedDate = new_select_date;
                            select_date = date;
                            datePicker.SelectedDateChanged += datePicker_SelectedDateChanged;
                        }
                    }
                    else  //日曆選擇器
                    {
                        if (date != "" && select_date == date)
                        {
                            datePicker.SelectedDateChanged -= datePicker_SelectedDateChanged;
                            DateTime new_select_date = DateTime.ParseExact(date, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                            datePicker.SelectedDate = new_select_date;
                            select_date = date;
                            datePicker.SelectedDateChanged += datePicker_SelectedDateChanged;
                        }
                    }
                }
                catch(Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

                settlementData.BrokerAccount = broker_acc;
                settlementData.WinTitle = Func.GetResource("APPM.k1501", "Settlement Info.").ToString() + " " + broker_acc;
                // Non-empty content means the request was answered, so the info panel is hidden
                // and the pending no-result timer is cancelled.
                if (message != "")
                {
                    settlementData.Message = message;
                    textEditor.Text = message;
                    settlementData.InfoVisibility = Visibility.Collapsed;
                    if (noResultTimer != null)
                    {
                        noResultTimer.Dispose();
                        noResultTimer = null;
                    }
                }
                else if (type == 1)
                {
                    settlementData.Message = "";
                    textEditor.Text = "";
                    settlementData.ReloadVisibility = Visibility.Hidden;
                    if (noResultTimer != null)
                    {
                        noResultTimer.Dispose();
                        noResultTimer = null;
                    }
                }
                else
                {
                    // An inline message without a colon, or with nothing after it, is shown whole,
                    // including any prefix.
                    settlementData.Message = msg;
                    textEditor.Text = msg;
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Closing is cancelled and the window is hidden so later ShowMessage calls can reuse the
        /// instance; content is cleared so the previous statement does not reappear when the window
        /// is shown again.
        /// </summary>
        private void ShowSettlementWindow_Closing(object sender, CancelEventArgs e)
        {
            settlementData.Message = "";
            textEditor.Text = "";
            this.Hide();
            e.Cancel = true;
        }
        private void datePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A cleared picker has no value and sends nothing.
                if (datePicker.SelectedDate.HasValue == true)
                {
                    // Adds the account to the shared list once; duplicates are skipped.
                    if (!MainContent.list_do_not_show_margin_center_url.Contains(broker_acc))
                    {
                        MainContent.list_do_not_show_margin_center_url.Add(broker_acc);
                        Func.SystemLogger(Define.LogStatus.INFO, this, "list_do_not_show_margin_center_url add " + broker_acc);
                    }
                    // The chosen day becomes select_date and is sent as account,Request,yyyyMMdd.
                    select_date = datePicker.SelectedDate.Value.ToString("yyyyMMdd");
                    string Data = broker_acc + ",Request," + select_date;
                    Func.SystemLogger(Define.LogStatus.INFO, this, "(date change) send topic CTP_SETTLEMENT lParam=0 strParam=" + Data);
                    MainContent.memberAPI.TopicPublish("CTP_SETTLEMENT", 0, Data, "");
                    StartTimer();
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void StartTimer()
        {
            try
            {
                // Resets the display to a downloading state before any reply can arrive.
                settlementData.Message = "";
                textEditor.Text = "";
                settlementData.SelectDateString = "";
                settlementData.InfoString = Func.GetResource("APPM.k1506", "Downloading...").ToString();
                settlementData.ReloadVisibility = Visibility.Hidden;
                settlementData.InfoVisibility = Visibility.Visible;
                if (noResultTimer != null)
                {
                    noResultTimer.Dispose();
                    noResultTimer = null;
                }
                // A due time of 5000 ms with period 0 fires once; any earlier timer is disposed
                // first, so only the latest request can report no result.
                noResultTimer = new Timer(new TimerCallback(ShowNoResult), null, 5000, 0);
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the UI work is posted to the dispatcher; it reports no
        /// result only if no content has reached textEditor by then.
        /// </summary>
        private void ShowNoResult(object state)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
            {                
                try
                {
                    if (textEditor.Text == "")
                    {
                        settlementData.SelectDateString = select_date;
                        settlementData.InfoString = Func.GetResource("APPM.k1505", "No settlement information!!").ToString();
                        settlementData.ReloadVisibility = Visibility.Visible;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
        }
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            MainContent.GrayWindow(false);
            this.Hide();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainContent.GrayWindow(false);

                // Accounts already in the auto-check list skip the prompt. Otherwise a confirmed
                // dialog adds the account, rewrites DontShowSettlementMsg.txt with the whole list
                // one per line, and sets AutoCheckSettlement on the first connection whose
                // BrokerID or SelectBrokerID, joined with InventorID, matches.
                if (!MainContent.list_autoCheckSettlement_account.Contains(broker_acc))
                {
                    DialogWindow dw = new DialogWindow(93, true, "", broker_acc, true);//顯示對話窗(以後不再顯示/確認本次顯示結果)
                    dw.Owner = this;
                    dw.ShowDialog();
                    if(dw.DialogResult != null)
                    {
                        if(dw.DialogResult == true)
                        {
                            MainContent.list_autoCheckSettlement_account.Add(broker_acc);
                            Func.SystemLogger(Define.LogStatus.INFO, this, "[btn_ok_Click] list_autoCheckSettlement_account add " + broker_acc);
                            //將設定結果寫入檔案
                            StreamWriter sw = new StreamWriter(Prop.AppUsersRootPath + "DontShowSettlementMsg.txt");
                            foreach (string item in MainContent.list_autoCheckSettlement_account)
                            {
                                sw.WriteLine(item);
                            }
                            sw.Close();

                            //將結果同步回關鍵數字(SystemData)
                            foreach (APPManager.SystemManager.ConnectionData connData in APPManager.SystemManager.ConnectionWindow.connDatas_login)
                            {
                                if (connData.BrokerID +"-" + connData.InventorID == broker_acc || connData.SelectBrokerID + "-" + connData.InventorID == broker_acc)
                                {
                                    connData.AutoCheckSettlement = 1;
                                    break;
                                }
                            }
                        }
                    }
                    
                }


                // The OK acknowledgement is published whatever the dialog returned.
                Func.SystemLogger(Define.LogStatus.INFO, this, "(manual) send topic CTP_SETTLEMENT lParam=0 strParam=" + broker_acc + ",OK");
                MainContent.memberAPI.TopicPublish("CTP_SETTLEMENT", 0, broker_acc + ",OK", "");
                
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // The call to Hide sits outside the try, so the window hides even if saving the
            // setting or publishing failed.
            this.Hide();
        }

        private void datePicker_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Replaces the picker's watermark text through the template part PART_Watermark,
                // returning quietly if any element along the way is not found.
                var datePicker = sender as DatePicker;
                if (datePicker == null) return;

                var textBox = GetChildOfType<DatePickerTextBox>(datePicker);
                if (textBox == null) return;

                var watermark = textBox.Template.FindName("PART_Watermark", textBox) as ContentControl;
                if (watermark == null) return;

                watermark.Content = Func.GetResource("APPM.k1504", "Select a date").ToString();
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Searches the visual tree depth-first in pre-order and returns the first descendant of
        /// type T; it returns null when there is none or depObj is null, and depObj itself is not
        /// tested.
        /// </summary>
        public static T GetChildOfType<T>(DependencyObject depObj)where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }

        /// <summary>
        /// Launches the configured MarginCenterUrl through the shell; an empty or invalid value
        /// throws and is only logged.
        /// </summary>
        private void stackPanel_marginCenter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //開啟瀏覽器
                Process.Start(new ProcessStartInfo(Func.GetAppGlobalPermanentData("MarginCenterUrl", "", false)));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Escape acts as cancel and Enter as OK; neither handler reads its arguments, so nulls are
        /// passed.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btn_cancel_Click(null, null);
            }
            else if (e.Key == Key.Return)
            {
                btn_ok_Click(null, null);

            }
        }
    }
}
