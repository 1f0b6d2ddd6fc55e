/*
 * Lists triggered quote alerts in a WPF window backed by a static ObservableCollection and a
 * sorted ListCollectionView over it. SetData parses one JSON alert message and converts its touch
 * date and time from UTC to local. It then builds readable condition and quote texts, and either
 * updates the row with the same AlertID or adds a new one. The clear button empties the list and
 * records each cleared alert's id and raw touch time in list_delete_id_time. SetData checks that
 * list, so the same trigger is not shown again. Closing only hides the window, so the data
 * survives.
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
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using static I4Framework.Prop;

namespace APPManager
{
    /// <summary>
    /// QuoteAlertWindow.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteAlertWindow : Window
    {
        static public QuoteAlertWindow self = null;

        static public ObservableCollection<QuoteAlertData> quoteAlertDatas = new ObservableCollection<QuoteAlertData>();
        /// <summary>
        /// Rebuilt by each constructor over the same static collection and sorted by Time,
        /// descending. Time is an "HH:mm:ss" string, so rows are ordered by time of day as text.
        /// </summary>
        static public ListCollectionView view = null;
        /// <summary>
        /// Each entry is the AlertID followed directly by the raw TouchTime: alert "7" at "93005"
        /// gives "793005".
        /// </summary>
        static public List<string> list_delete_id_time = new List<string>();


        public QuoteAlertWindow()
        {
            InitializeComponent();

            self = this;

            if (I4Framework.Prop.MainWindow != null)
            {
                this.Icon = I4Framework.Prop.MainWindow.Icon;
            }

            if (this.Icon == null)
            {                
                Uri iconUri = new Uri(I4Framework.Prop.AppDictionariesAPath + "Images\\AppLogo.ico", UriKind.RelativeOrAbsolute);
                this.Icon = BitmapFrame.Create(iconUri);
            }

            this.OnApplyTemplate();
            view = new ListCollectionView(quoteAlertDatas);
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription("Time", System.ComponentModel.ListSortDirection.Descending));
            dataGrid.ItemsSource = view;


            this.Loaded += QuoteAlertWindow_Loaded;
            this.Closing += QuoteAlertWindow_Closing;

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = I4Framework.Func.GetResource("BlackWindow", null) as Style;

            }
        }

        private void QuoteAlertWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        void QuoteAlertWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// JSON that is not an object leaves di null, so the first index throws and the error is
        /// logged. Messages without TouchTime add nothing, because all the work sits inside the
        /// Time check.
        /// </summary>
        public void SetData(string data)
        {
            try
            {

                JObject di = JsonConvert.DeserializeObject(data) as JObject;

                string Symbol = "";
                string Date = "";
                string Time = "";
                string Time2 = "";
                string TouchField = "";
                string TouchCondition = "";
                string TouchValue = "";
                string TouchQuote = "";
                string Status = "";
                string AlertID = "";
                if (di["Symbol"] != null)
                {
                    Symbol = di["Symbol"].ToString();
                }
                if (di["Touch"] != null)
                {
                    TouchQuote = di["Touch"].ToString();
                }
                if (di["TouchDate"] != null)
                {
                    Date = di["TouchDate"].ToString();
                }
                if (di["TouchTime"] != null)
                {
                    Time = di["TouchTime"].ToString();
                }
                if (di["TouchField"] != null)
                {
                    TouchField = di["TouchField"].ToString();
                }
                if (di["TouchCondition"] != null)
                {
                    TouchCondition = di["TouchCondition"].ToString();
                }
                if (di["TouchValue"] != null)  
                {
                    TouchValue = di["TouchValue"].ToString();
                }
                if (di["Touch"] != null)
                {
                    TouchQuote = di["Touch"].ToString();
                }
                if (di["Status"] != null)
                {
                    Status = di["Status"].ToString();
                }
                if (di["AlertID"] != null)
                {
                    AlertID = di["AlertID"].ToString();
                }

                //更新的狀態，表示已停用或刪除
                if (Status == "-1")
                {
                    return;
                }
        
                // The raw time and date are kept aside. t1 forms the dismissed-alert key, and
                // together with the raw Date it is stored as a new row's TouchTime and TouchDate;
                // Time receives the converted value.
                string t1 = Time;
                string t2 = Date;

                if (Time!="")
                { 
                    try
                    {
                        // A plain number of up to six digits is read as HHmmss: "93005" gives 9,
                        // 30 and 5, formatted as "09:30:05". Values that contain a colon or fail
                        // to parse are left as they are.
                        if (Time != "" && Time.Length <= 6 && Time.IndexOf(':') < 0)
                        {
                            int time = 0;
                            if (int.TryParse(Time, out time))
                            {
                                Time = string.Format("{0:00}:{1:00}:{2:00}", (time / 10000) % 100, (time / 100) % 100, time % 100);
                            }
                        }               
                        // An eight-character yyyyMMdd date gets slashes after its fourth and sixth
                        // characters, giving the ten-character form that the UTC conversion below
                        // requires.
                        if (t2.Length >= 8)
                        {
                            t2 = t2.Substring(0, 4) + "/" + t2.Substring(4, 2) + "/" + t2.Substring(6, 2);
                        }

                        

                        if (t2 != "" && t2 != "-")
                        {
                            try
                            {
                                // Only a ten-character date is combined with the time, read as UTC
                                // and converted to local time; a date of any other length leaves
                                // Time as already formatted.
                                if (t2.Length == 10)
                                {
                                    DateTime d = DateTime.SpecifyKind( DateTime.Parse(t2+" "+Time), DateTimeKind.Utc);
                                    DateTime d2 = d.ToLocalTime();
                                    t2 = d2.ToString("yyyy/MM/dd");
                                    Time = d2.ToString("HH:mm:ss");
                                }
                            }
                            catch (Exception ex)
                            {
                                // If the date and time fail to parse, Time is cleared.
                                Time = ""; 
                            }                           

                        }
                        else
                        {
                            try
                            {
                                // With no usable date, the time alone is parsed, which
                                // DateTime.Parse places on the current date, and then converted to
                                // local time; a failure clears Time.
                                t2 = "-";
                                DateTime d = DateTime.SpecifyKind(DateTime.Parse(Time), DateTimeKind.Utc);
                                Time = d.ToLocalTime().ToString("HH:mm:ss");

                            }
                            catch(Exception ex) {
                                Time = "";
                            }
                                                   
                        }
                           
                        // Alerts dismissed by the clear button are ignored when the same AlertID
                        // and raw touch time arrive again; a later trigger with a new touch time
                        // appears again.
                        if (list_delete_id_time.Contains(AlertID + t1))
                        {
                            return;
                        }

                        // Field and condition codes are turned into text with resource keys such
                        // as "TouchField.k1", passing the raw code as the second argument.
                        string fieldstring = Func.GetResource("TouchField.k" + TouchField, TouchField).ToString();
                        string conditionstring = Func.GetResource("TouchCondition.k" + TouchCondition, TouchCondition).ToString();
                        string Value = TouchValue;
                        string Quote = TouchQuote;

                        // For field codes 1, 2 and 3, the threshold and triggered values are
                        // integers that ConvertToDisplay renders for the symbol. For other fields,
                        // or values that do not parse as long, the text is shown as received.
                        if (TouchField=="1" || TouchField== "2" || TouchField == "3")
                        {
                            long iValue = 0;
                            if (long.TryParse(TouchValue, out iValue))
                            {
                                Value = TCoreAPI.Util.ConvertToDisplay(Symbol, iValue);
                            }

                            long iQuote = 0;
                            if (long.TryParse(TouchQuote, out iQuote))
                            {
                                Quote = TCoreAPI.Util.ConvertToDisplay(Symbol, iQuote);
                            }
                        }

                        // For example, field text F, condition text C and value 100 give "F C
                        // 100"; the quote text is F followed by the triggered quote.
                        string cond = fieldstring + " " + conditionstring + " " + Value;
                        string quote = fieldstring + " " + Quote;
                        lock (quoteAlertDatas)
                        {
                            bool find = false;
                            foreach (QuoteAlertData oo in quoteAlertDatas)
                            {
                                // Matching uses AlertID alone. A matched row only has Time,
                                // Condition and Quote refreshed, and keeps its first TouchDate,
                                // TouchTime and Symbol.
                                if (oo.AlertID == AlertID )
                                {
                                    find = true;
                                    //更新時間、條件與報價即可
                                    oo.Time = Time;
                                    oo.Condition = cond;
                                    oo.Quote = quote;
                                    break;
                                }
                            }
                            if (find == false)
                            {
                                // A new row stores the raw Date and t1 together with the converted
                                // local Time.
                                QuoteAlertData qad = new QuoteAlertData(AlertID, Date, t1, Time, Symbol, cond, quote);
                                quoteAlertDatas.Add(qad);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
     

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
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Records every listed alert's id plus touch time before clearing, skipping keys already
        /// recorded, so SetData drops repeats of those triggers.
        /// </summary>
        private void Btn_clear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                lock (quoteAlertDatas)
                {
                    foreach (QuoteAlertData o in quoteAlertDatas)
                    {
                        if (!list_delete_id_time.Contains(o.AlertID + o.TouchTime))
                        {
                            list_delete_id_time.Add(o.AlertID + o.TouchTime);
                        }
                    }
                    quoteAlertDatas.Clear();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
    }
}
