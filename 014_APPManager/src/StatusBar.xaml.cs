/*
 * A status bar control that shows three connection lights, the server and local clocks, the login
 * id and an RTD toggle. The last instance built is kept in the static self, and the light data
 * lives in one static StatusLightData. Callers set a light through SetLightColor, and the bound
 * border picks up the new color through property change notices. Clicking a clock swaps the server
 * and local time texts. Clicking the RTD icon flips rtd_status, publishes and stores it, writes
 * Office registry values and updates the icon.
 */
using I4Framework;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// StatusBar.xaml 的互動邏輯
    /// </summary>
    public partial class StatusBar : UserControl
    {
        /// <summary>
        /// Reassigned by every construction, so with several status bars it refers to the newest
        /// one.
        /// </summary>
        public static StatusBar self = null;
        /// <summary>
        /// Starts false; the RTD click flips it, and both SetRTDToTCore and SetRTDStatus read it to
        /// choose their branch.
        /// </summary>
        public bool rtd_status = false;

        /// <summary>
        /// Shared light colors; the StatusLightData brush getters return these same objects for
        /// states 1, 0 and -1.
        /// </summary>
        public static System.Windows.Media.SolidColorBrush brush_red = new BrushConverter().ConvertFromString("#D0492D") as SolidColorBrush;
        public static System.Windows.Media.SolidColorBrush brush_orange = new BrushConverter().ConvertFromString("#EA8223") as SolidColorBrush;
        public static System.Windows.Media.SolidColorBrush brush_green = new BrushConverter().ConvertFromString("#68AC4E") as SolidColorBrush;
        /// <summary>
        /// A single static data object, so every status bar shows the same lights.
        /// </summary>
        public static StatusLightData statusLightData = new StatusLightData();

        public StatusBar()
        {
            InitializeComponent();
            self = this;
            // Binding the border to the shared data means light changes need no direct access to
            // this control.
            border_light.DataContext = statusLightData;
            text_serverTime.DataContext = MainContent.serverTimeData;
            text_localTime.DataContext = MainContent.serverTimeData;

            // The RTD menu is shown only when the stored flag is exactly "1".
            if (Func.GetAppGlobalPermanentData("EnableRTD", "", false) == "1")
            {
                menu_rtd.Visibility = Visibility.Visible;
            }
            else
            {
                menu_rtd.Visibility = Visibility.Collapsed;
            }

            //2021-10-22 無燈號，改為訊息圖示改為綠底，並調整其他的配色
            try
            {
                // A different palette applies only to this main window layout outside the Dark
                // theme; any error here is ignored and the XAML colors stay.
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    //Line Color
                    line1.Stroke = new BrushConverter().ConvertFromString("#B6B4B6") as SolidColorBrush;
                    //時間
                    text_serverTime.Foreground = Brushes.Black;
                    //訊息圖示
                    menu_message.Style = this.Resources["ImageMessageStyle2"] as Style;
                    //帳號
                    text_loginid.Foreground = new BrushConverter().ConvertFromString("#2D7DCF") as SolidColorBrush;
                }

            }catch(Exception ex)
            { }

        }




        /// <summary>
        /// 設定狀態
        /// </summary>
        /// <param name="type"></param>
        /// <param name="status">狀態：1=正常(綠) 0=警告(橘) -1=斷線(紅)</param>
        public void SetLightColor(string type, int status)
        {
            try
            {
                // Unknown type strings are ignored, and setting the value a light already has
                // raises no notice because the setters return early.
                if (type == "Trade")
                {
                    statusLightData.StatusTrade = status;
                }
                else if (type == "Quote")
                {
                    statusLightData.StatusQuote = status;
                }
                else if (type == "Message")
                {
                    statusLightData.StatusMessage = status;
                }
            }
            catch (Exception ex)
            {
            }


        }

        /// <summary>
        /// 變更登入號
        /// </summary>
        /// <param name="loginid"></param>
        public void ChangeLoginID(string loginid)
        {
            // The id is written straight into the text; no binding is involved.
            text_loginid.Text = loginid;
        }

        /// <summary>
        /// 顯示訊息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menu_message_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the message log through the shared MainContent instance.
            MainContent.self.ShowSystemMessageLog();
        }

        /// <summary>
        /// 2020-11-24 增加手動調整時間顯示功能(UI顯示GMT OR GMT+8)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void text_serverTime_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Both time texts share one data context and only one is visible at a time; each
                // click hands visibility to the other.
                text_serverTime.Visibility = Visibility.Collapsed;
                text_localTime.Visibility = Visibility.Visible;
            }catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        private void text_localTime_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                text_localTime.Visibility = Visibility.Collapsed;
                text_serverTime.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// 2021-10-06 增加RTD switch
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Menu_rtd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The flag is flipped first, and then publishing and the icon both use the new
                // value.
                rtd_status = !rtd_status;
                SetRTDToTCore(rtd_status);
                SetRTDStatus();
            }catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Publishes the RTD flag and stores it, choosing the branch by rtd_status, then walks the
        /// Office version subkeys. It returns true only when at least one numeric subkey exists, in
        /// either branch. It returns false when the Office key is absent or anything throws.
        /// </summary>
        public bool SetRTDToTCore(bool status)
        {
            bool success = false;
            try
            {
                RegistryKey reg_root;
                object msgPack;
                // The published topic and the stored RTDStatus both get "1" or "0" to match
                // rtd_status; msgPack is reset to null before each call that takes it by ref.
                if (rtd_status)
                {
                    msgPack = null;
                    MainContent.memberAPI.TopicPublish("RTDEnable", 1, "1", ref msgPack);
                    Func.SystemLogger(LogStatus.INFO, this, "[SetRTDToTCore] send topic RTDEnable strParam=1");
                    Func.SetAppGlobalPermanentData("RTDStatus", "1");
                }
                else
                {
                    msgPack = null;
                    MainContent.memberAPI.TopicPublish("RTDEnable", 1, "0", ref msgPack);
                    Func.SystemLogger(LogStatus.INFO, this, "[SetRTDToTCore] send topic RTDEnable strParam=0");
                    Func.SetAppGlobalPermanentData("RTDStatus", "0");

                }

                reg_root = Registry.CurrentUser;
                // Opened for writing; if the key does not exist the result is null and the loop is
                // skipped.
                reg_root = reg_root.OpenSubKey("Software\\Microsoft\\Office", true);
                if (reg_root != null)
                {
                    var orgs = reg_root.GetSubKeyNames();
                    foreach(var org in orgs)
                    {
                        //只處理版本號的子機碼
                        double officever = 0;
                        // Only subkey names that parse as a number, such as 16.0, are treated as
                        // versions; all other names are skipped.
                        bool result = Double.TryParse(org, out officever);
                        if (result)
                        {
                            // Name is the full path starting at HKEY_CURRENT_USER, which
                            // Registry.SetValue needs, e.g.
                            // HKEY_CURRENT_USER\Software\Microsoft\Office\16.0\Excel\Options.
                            var path = reg_root.OpenSubKey(org).Name + "\\Excel\\Options";
                            if (rtd_status)
                            {
                                //主動開啟：Registry\Software\Microsoft\Office\16.0\Excel\Options\RTDThrottleInterval = 0
                                Microsoft.Win32.Registry.SetValue(path, "RTDThrottleInterval", 0);
                                Func.SystemLogger(LogStatus.INFO, this, "[SetRTDToTCore] " + path + " RTDThrottleInterval=0");
                                success = true;

                            }
                            else
                            {
                                // Turning RTD off writes nothing to the registry, so a value set
                                // earlier stays.
                                success = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return success;
        }

        /// <summary>
        /// 依照參數切換RTD圖示
        /// </summary>
        public void SetRTDStatus()
        {
            try
            {
                // Picks the on or off icon style from this control's resources; a missing key
                // yields a null style.
                if (rtd_status)
                {
                    menu_rtd.Style = this.Resources["ImageRTDStyle_on"] as Style;
                }
                else
                {
                    menu_rtd.Style = this.Resources["ImageRTDStyle_off"] as Style;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }




    }


    /// <summary>
    /// 狀態燈號 Binding 資料類別
    /// </summary>
    public class StatusLightData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for one property name; with no listeners it does nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// -100 means no status reported yet; the getters map it to gray and an empty text.
        /// </summary>
        private int _StatusTrade=-100;
        private int _StatusQuote = -100;
        private int _StatusMessage = -100;
        /// <summary>
        /// These brush fields start gray, but the brush getters compute from the status values and
        /// never read them.
        /// </summary>
        private SolidColorBrush _BrushTrade = Brushes.Gray;
        private SolidColorBrush _BrushQuote = Brushes.Gray;
        private SolidColorBrush _BrushMessage = Brushes.Gray;
        private SolidColorBrush _BrushAll = Brushes.Gray;

        public StatusLightData()
        {
        }
        #region Properties
        /// <summary>
        /// 交易停損停利掛單狀態
        /// </summary>
        public int StatusTrade
        {
            get { return _StatusTrade; }
            set
            {
                // Equal values return early, so repeated reports raise no notices.
                if (_StatusTrade == value)
                    return;

                _StatusTrade = value;
                // Besides this property, the derived text, the combined status and both brushes
                // are announced, because their getters compute from this value.
                Notify("StatusTrade");
                Notify("StatusTradeString");
                Notify("StatusAll");
                Notify("BrushTrade");
                Notify("BrushAll");
            }
        }


        /// <summary>
        /// 報價連線狀態
        /// </summary>
        public int StatusQuote
        {
            get { return _StatusQuote; }
            set
            {
                if (_StatusQuote == value)
                    return;

                _StatusQuote = value;
                // The same set of notices as StatusTrade, for the quote light.
                Notify("StatusQuote");
                Notify("StatusQuoteString");
                Notify("StatusAll");
                Notify("BrushQuote");
                Notify("BrushAll");
            }
        }

        /// <summary>
        /// 訊息連線狀態
        /// </summary>
        public int StatusMessage
        {
            get { return _StatusMessage; }
            set
            {
                if (_StatusMessage == value)
                    return;

                _StatusMessage = value;
                // The same set of notices as StatusTrade, for the message light.
                Notify("StatusMessage");
                Notify("StatusMessageString");
                Notify("StatusAll");
                Notify("BrushMessage");
                Notify("BrushAll");
            }
        }

        /// <summary>
        /// 總狀態：三者相同時取該值，否則為0
        /// </summary>
        public int StatusAll
        {
            // 1 only if all three are 1, -1 only if all are -1, and -100 only if none has
            // reported; any mix gives 0, e.g. 1, 1, -1 or 1, -100, 1 both give 0.
            get {
                if (StatusTrade == 1 && StatusQuote == 1 && StatusMessage == 1)
                {
                    return 1;
                }
                else if (StatusTrade == -1 && StatusQuote == -1 && StatusMessage == -1)
                {
                    return -1;
                }else if(StatusTrade == -100 && StatusQuote == -100 && StatusMessage == -100)
                {
                    return -100;
                }
                else
                {
                    return 0;
                }
            }
            // Assignments are ignored; the value is always computed from the three statuses.
            set
            {
            }
        }

        /// <summary>
        /// 交易停損停利掛單狀態
        /// </summary>
        public string StatusTradeString
        {
            get {
                // Both 0 and -1 give the Error text; any other value, including the initial -100,
                // gives an empty string.
                if (StatusTrade == 1)
                {
                    return Func.GetResource("StatusBar.k04", "Normal").ToString();
                }
                else if (StatusTrade == 0)
                {
                    return Func.GetResource("StatusBar.k05", "Error").ToString();
                }
                else if (StatusTrade == -1)
                {
                    return Func.GetResource("StatusBar.k05", "Error").ToString();
                }
                else
                {
                    return "";
                }
            }
            set
            {
            }
        }


        /// <summary>
        /// 報價連線狀態
        /// </summary>
        public string StatusQuoteString
        {
            get
            {
                // The same mapping as StatusTradeString, applied to the quote state.
                if (StatusQuote == 1)
                {
                    return Func.GetResource("StatusBar.k04", "Normal").ToString();
                }
                else if (StatusQuote == 0)
                {
                    return Func.GetResource("StatusBar.k05", "Error").ToString();
                }
                else if (StatusQuote == -1)
                {
                    return Func.GetResource("StatusBar.k05", "Error").ToString();
                }
                else
                {
                    return "";
                }

            }
            set
            {
            }
        }

        /// <summary>
        /// 訊息連線狀態
        /// </summary>
        public string StatusMessageString
        {
            get
            {
                // The same mapping as StatusTradeString, applied to the message state.
                if (StatusMessage == 1)
                {
                    return Func.GetResource("StatusBar.k04", "Normal").ToString();
                }
                else if (StatusMessage == 0)
                {
                    return Func.GetResource("StatusBar.k05", "Error").ToString();
                }
                else if (StatusMessage == -1)
                {
                    return Func.GetResource("StatusBar.k05", "Error").ToString();
                }
                else
                {
                    return "";
                }

            }
            set
            {
            }
        }

        /// <summary>
        /// 交易停損停利掛單狀態
        /// </summary>
        public SolidColorBrush BrushTrade
        {
            get
            {
                // Maps 1, 0 and -1 to the shared green, orange and red brushes; anything else,
                // such as the initial -100, is gray.
                if (StatusTrade == 1)
                {
                    return StatusBar.brush_green;
                }
                else if (StatusTrade == 0)
                {
                    return StatusBar.brush_orange;
                }
                else if (StatusTrade == -1)
                {
                    return StatusBar.brush_red;
                }
                else
                {
                    return Brushes.Gray;
                }
            }
            set
            {
            }
        }


        /// <summary>
        /// 報價連線狀態
        /// </summary>
        public SolidColorBrush BrushQuote
        {
            get
            {
                if (StatusQuote == 1)
                {
                    return StatusBar.brush_green;
                }
                else if (StatusQuote == 0)
                {
                    return StatusBar.brush_orange;
                }
                else if (StatusQuote == -1)
                {
                    return StatusBar.brush_red;
                }
                else
                {
                    return Brushes.Gray;
                }

            }
            set
            {
            }
        }

        /// <summary>
        /// 訊息連線狀態
        /// </summary>
        public SolidColorBrush BrushMessage
        {
            get
            {
                if (StatusMessage == 1)
                {
                    return StatusBar.brush_green;
                }
                else if (StatusMessage == 0)
                {
                    return StatusBar.brush_orange;
                }
                else if (StatusMessage == -1)
                {
                    return StatusBar.brush_red;
                }
                else
                {
                    return Brushes.Gray;
                }

            }
            set
            {
            }
        }

        /// <summary>
        /// 總狀態燈號
        /// </summary>
        public SolidColorBrush BrushAll
        {
            get
            {
                // Follows StatusAll, so a mix of states shows orange even when one light is red,
                // e.g. 1, -1, 1 gives orange.
                if (StatusAll == 1)
                {
                    return StatusBar.brush_green;
                }
                else if (StatusAll == 0)
                {
                    return StatusBar.brush_orange;
                }
                else if (StatusAll == -1)
                {
                    return StatusBar.brush_red;
                }
                else
                {
                    return Brushes.Gray;
                }

            }
            set
            {
            }
        }

        #endregion
    }
}
