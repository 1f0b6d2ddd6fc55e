/*
 * Shows option exercise rows in a WPF window backed by one static ObservableCollection, which
 * outlives the window because closing only hides it. SetData parses a JSON message and resolves a
 * display label for its account from SystemManager.TradeAccount. It then drops the rows already
 * held for that broker and account and appends one row for each entry of the Data array.
 * UpdateBrokerName repeats the label resolution for every held row when OnFrameworkMessageEx
 * receives the UpdateBrokerName group. OnApplyTemplate wires the template's close button and title
 * bar, so the custom chrome can hide and drag the window.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using static I4Framework.Prop;

namespace APPManager
{
    /// <summary>
    /// OptionExerciseWindow.xaml 的互動邏輯
    /// </summary>
    public partial class OptionExerciseWindow : Window
    {
        /// <summary>
        /// Set by the constructor to the most recently created window.
        /// </summary>
        static public OptionExerciseWindow self = null;

        /// <summary>
        /// Static, so rows survive hiding and new window instances; the constructor binds the grid
        /// straight to it.
        /// </summary>
        static public ObservableCollection<OptionExerciseData> exerciseDatas = new ObservableCollection<OptionExerciseData>();
     
        public OptionExerciseWindow()
        {
            InitializeComponent();

            self = this;

            // Takes the main window's icon when one exists; otherwise falls back to AppLogo.ico
            // under AppDictionariesAPath.
            if (I4Framework.Prop.MainWindow != null)
            {
                this.Icon = I4Framework.Prop.MainWindow.Icon;
            }

            if (this.Icon == null)
            {                
                Uri iconUri = new Uri(I4Framework.Prop.AppDictionariesAPath + "Images\\AppLogo.ico", UriKind.RelativeOrAbsolute);
                this.Icon = BitmapFrame.Create(iconUri);
            }

            // Called explicitly after InitializeComponent to attach the close-button and title-bar
            // handlers; if the template parts are not found, nothing is hooked.
            this.OnApplyTemplate();
            dataGrid.ItemsSource = exerciseDatas;
            this.Loaded += OptionExerciseWindow_Loaded;
            this.Closing += OptionExerciseWindow_Closing;

            // In the dark theme, the BlackWindow style resource replaces the window style.
            if (MainContent.AppExtendedResources == "Dark" )
            {
                this.Style = I4Framework.Func.GetResource("BlackWindow", null) as Style;                
            }

            // Subscribes this window to the UpdateBrokerName message group; OnFrameworkMessageEx
            // then filters on that group name.
            Func.RegisterMessage(this, "UpdateBrokerName", false);
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Only the UpdateBrokerName group is acted on, and any other group is ignored.
                // Exceptions, including one from a null Group, are logged rather than propagated.
                if (Group.ToString() == "UpdateBrokerName")
                {
                    UpdateBrokerName();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        void UpdateBrokerName()
        {
           
            try
            {
                // For each row, the key into both account tables is "BrokerID,InventorID". A row
                // whose key appears in neither table keeps its current ShowAccount.
                foreach (OptionExerciseData o in exerciseDatas)
                {
                    string Broker = o.BrokerID;
                    string Account = o.InventorID;                  
                    // Writes every account key that ends with this row's account to the debug
                    // trace; this does not affect the result.
                    foreach (string a in SystemManager.TradeAccount.dict_account.Keys)
                    {
                        if (a.EndsWith(Account))
                        {
                            Trace.WriteLine("dict_account key=" + a);
                        }
                    }
                    string brokername = "";                   
                    // The broker name comes from dict_account when the key is present; an empty
                    // name makes the label fall back to the broker id.
                    if (SystemManager.TradeAccount.dict_account.ContainsKey(Broker + "," + Account))
                    {
                        brokername = SystemManager.TradeAccount.dict_account[Broker + "," + Account].brokerName;
                    }

                    if (SystemManager.TradeAccount.hash_trade_account.ContainsKey(Broker + "," + Account))
                    {
                        List<string> list = (List<string>)SystemManager.TradeAccount.hash_trade_account[Broker + "," + Account];
                        // With more than one entry for the key, the label is the broker name (or
                        // broker id) plus the row's account, e.g. "B1 12345". With a single entry,
                        // the text before the first comma of that entry replaces the account.
                        if (list.Count > 1)
                        {
                            if (brokername == "")
                            {
                                o.ShowAccount = Broker + " " + Account;
                            }
                            else
                            {
                                o.ShowAccount = brokername + " " + Account;
                            }
                        }
                        else
                        {
                            // Uses the first entry that contains a comma and skips entries without
                            // one; if no entry has a comma, ShowAccount is left unchanged.
                            foreach (string s in list)
                            {
                                string[] ss = s.Split(',');

                                if (ss.Length > 1)
                                {
                                    if (brokername == "")
                                    {
                                        o.ShowAccount = Broker + " " + ss[0];
                                       
                                    }
                                    else
                                    {
                                        o.ShowAccount = brokername + " " + ss[0];
                                        
                                    }
                                    break;
                                }
                            }
                        }
                    }   
         
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
           

        }
        /// <summary>
        /// Returns true only when at least one row was added; a message that only removes rows, or
        /// whose JSON is not an object, returns false. Parsing errors are logged rather than
        /// thrown.
        /// </summary>
        public bool SetData(string param)
        {
            bool chg = false;

            try
            {
                JObject data = JsonConvert.DeserializeObject(param) as JObject;
                if (data != null)
                {
                    string Broker = "";
                    string Account = "";

                    string showaccount = "";
                    // Rows are replaced only when the message names an account. Without ACCOUNT,
                    // Broker and Account stay empty, and new rows are added with empty ids and an
                    // empty label.
                    if (data["ACCOUNT"] != null)
                    {
                        showaccount = data["ACCOUNT"].ToString();
                        try
                        {
                            // ACCOUNT is split on dashes: "B1-12345" gives Broker "B1" and Account
                            // "12345". A value with no dash leaves both empty, and showaccount
                            // keeps the raw text.
                            string[] ss = showaccount.Split('-');
                            if (ss.Length > 1)
                            {
                                Broker = ss[0];
                                // Account is what remains after the broker id and its dash are
                                // removed from the text.
                                Account = showaccount.Replace(Broker + "-", "");
                                string brokername = "";
                                if (SystemManager.TradeAccount.dict_account.ContainsKey(Broker + "," + Account))
                                {
                                    brokername = SystemManager.TradeAccount.dict_account[Broker + "," + Account].brokerName;
                                }

                                if (SystemManager.TradeAccount.hash_trade_account.ContainsKey(Broker + "," + Account))
                                {
                                    List<string> list = (List<string>)SystemManager.TradeAccount.hash_trade_account[Broker + "," + Account];
                                    // Same labelling rule as UpdateBrokerName, applied here to the
                                    // local showaccount that every new row of this message
                                    // receives.
                                    if (list.Count > 1)
                                    {
                                        if (brokername == "")
                                        {
                                            showaccount = Broker + " " + Account;
                                        }
                                        else
                                        {
                                            showaccount = brokername + " " + Account;
                                        }
                                    }
                                    else
                                    {
                                        foreach (string s in list)
                                        {
                                            string[] sss = s.Split(',');

                                            if (sss.Length > 1)
                                            {
                                                if (brokername == "")
                                                {
                                                    showaccount = Broker + " " + sss[0];
                                                    break;
                                                }
                                                else
                                                {
                                                    showaccount = brokername + " " + sss[0];
                                                    break;
                                                }

                                            }
                                        }
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // A failure while building the label is logged and processing
                            // continues, so old rows are still removed and new rows still added.
                            I4Framework.Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                        //取代之
                        List<OptionExerciseData> ls_old = exerciseDatas.ToList();
                        // Iterates a snapshot list so rows can be removed from the bound
                        // collection inside the loop. Every row with the same BrokerID and
                        // InventorID is dropped, including rows added by earlier messages.
                        foreach (OptionExerciseData ex in ls_old)
                        {
                            if (ex.BrokerID == Broker && ex.InventorID == Account)
                            {
                                exerciseDatas.Remove(ex);
                            }
                        }
                    }

                    if (data["Data"] != null)
                    {
                        // A Data value that is not an array is ignored; each element of the array
                        // is read as a JObject.
                        JArray array = data["Data"] as JArray;
                        if (array != null)
                        {
                            foreach (JObject v in array)
                            {
                                if (v != null)
                                {

                                    // Every field defaults to "" when its key is missing, so a
                                    // sparse entry still becomes a row.
                                    string type = "";
                                    if (v["TYPE"] != null)
                                    {
                                        type = v["TYPE"].ToString();
                                    }
                                    if (v["ACCOUNT"] != null)
                                    {
                                        v["ACCOUNT"].ToString();
                                    }
                                    string opt_id = "";
                                    if (v["OPT_ID"] != null)
                                    {
                                        opt_id = v["OPT_ID"].ToString();
                                    }
                                    string stk_id = "";
                                    if (v["STK_ID"] != null)
                                    {
                                        stk_id = v["STK_ID"].ToString();
                                    }
                                    string opthold_type = "";
                                    if (v["OPTHOLD_TYPE"] != null)
                                    {
                                        opthold_type = v["OPTHOLD_TYPE"].ToString();
                                    }
                                    string exercise_price = "";
                                    if (v["EXERCISE_PRICE"] != null)
                                    {
                                        exercise_price = v["EXERCISE_PRICE"].ToString();
                                    }
                                    string exercise_amount = "";
                                    if (v["EXERCISE_AMOUNT"] != null)
                                    {
                                        exercise_amount = v["EXERCISE_AMOUNT"].ToString();
                                    }
                                    string exefrozen_balance = "";
                                    if (v["EXEFROZEN_BALANCE"] != null)
                                    {
                                        exefrozen_balance = v["EXEFROZEN_BALANCE"].ToString();
                                    }
                                    string settle_amount = "";
                                    if (v["SETTLE_AMOUNT"] != null)
                                    {
                                        settle_amount = v["SETTLE_AMOUNT"].ToString();
                                    }
                                    string settle_balance = "";
                                    if (v["SETTLE_BALANCE"] != null)
                                    {
                                        settle_balance = v["SETTLE_BALANCE"].ToString();
                                    }
                                    decimal d = 0;
                                    decimal d2 = 0;
                                    // The frozen and settle balances are reformatted with the "N"
                                    // format: "1234.5" becomes "1,234.50" under en-US culture, and
                                    // text that fails to parse becomes 0 and shows as "0.00". The
                                    // other numeric fields stay as received.
                                    decimal.TryParse(exefrozen_balance, out d);
                                    decimal.TryParse(settle_balance, out d2);

                                    exefrozen_balance = d.ToString("N");
                                    settle_balance = d2.ToString("N");

                                    // Every row of one message gets the same Broker, Account and
                                    // showaccount, all taken from its top-level ACCOUNT.
                                    OptionExerciseData data2 = new OptionExerciseData(type, Broker, Account, showaccount, opt_id, stk_id, opthold_type,
                                    exercise_price, exercise_amount, exefrozen_balance, settle_amount, settle_balance);

                                    // Locks on the collection object itself while marking the
                                    // change and adding the row.
                                    lock (exerciseDatas)
                                    {
                                        chg = true;
                                        exerciseDatas.Add(data2);
                                    }
                                    
                                }

                            }
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return chg;
        }
        /// <summary>
        /// Cancels the close and hides the window instead, so the window and its static rows can be
        /// shown again later.
        /// </summary>
        private void OptionExerciseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //關閉時改為隱藏
            this.Hide();
            e.Cancel=true;
        }
      
        void OptionExerciseWindow_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

 
        /// <summary>
        /// Looks up the PART_Close button and the PART_TITLEBAR border in the window template; each
        /// handler is attached only when its part exists.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btn_close = this.GetTemplateChild("PART_Close") as Button;
           
            if (btn_close != null)
            {
                btn_close.Click += new RoutedEventHandler(btn_close_Click);
            }

            Border titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (titlebar != null)
            {
                titlebar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
         
            }

        }

        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            //關閉時改為隱藏
            this.Hide();

            // After hiding, activation returns to the application's main window.
            Application.Current.MainWindow.Activate();
        }
        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left mouse button is not pressed; that exception is
                // logged rather than raised.
                this.DragMove();
            }
            catch(Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
    
    }
}
