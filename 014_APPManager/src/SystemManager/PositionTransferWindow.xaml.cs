/*
 * Holds a bindable set of position-rollover settings and shows a window around a shared rollover
 * panel. Each setter of PosionTransferData returns early when the value is unchanged and otherwise
 * raises PropertyChanged, so bound controls update only on real changes. DateWaterMarkVisibility
 * is computed from SettlementType and the month list rather than stored. PositionTransferWindow
 * places MainContent.positionTransfer inside its border, takes the dark style when that theme is
 * active, and hides instead of closing, so one window instance and its panel are reused. Its
 * template's close button and title bar are wired in OnApplyTemplate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using I4Framework;
using static I4Framework.Define;
using System.ComponentModel;

/// <summary>
/// PositionTransferWindow.xaml 的互動邏輯
/// </summary>
namespace APPManager.SystemManager
{
    /// <summary>
    /// Each setter compares against the stored value first, so assigning the same value raises no
    /// PropertyChanged; for strings the == comparison is by value.
    /// </summary>
    public class PosionTransferData : INotifyPropertyChanged
    {
        //產品(只選期貨用，非選項)
        private string _Product;
        public string Product
        {
            get { return _Product; }
            set { if (_Product == value) return; _Product = value; Notify("Product"); }
        }

        //平倉月份 yyyymm 1910
        private string _CloseMonth;
        public string CloseMonth
        {
            get { return _CloseMonth; }
            set { if (_CloseMonth == value) return; _CloseMonth = value;
                Notify("CloseMonth");
            }
        }
        //開倉月份 yyyymm 1910
        private string _OpenMonth;
        public string OpenMonth
        {
            get { return _OpenMonth; }
            set { if (_OpenMonth == value) return; _OpenMonth = value;
                Notify("OpenMonth");
            }
        }

        //調整(+1個月)
        private int _MonthPlus = 1;
        public int MonthPlus
        {
            get { return _MonthPlus; }
            set
            {
                if (_MonthPlus == value) return;
                _MonthPlus = value;
                Notify("MonthPlus");
            }
        }

        //週
        private int _Week = 1;
        public int Week
        {
            get { return _Week; }
            set
            {
                if (_Week == value) return;
                _Week = value;
                Notify("Week");
            }
        }
        //星期
        private int _WeekDay = 1;
        public int WeekDay
        {
            get { return _WeekDay; }
            set
            {
                if (_WeekDay == value) return;
                _WeekDay = value;
                Notify("WeekDay");
            }
        }
        //月
        private int _Month = 1;
        public int Month
        {
            get { return _Month; }
            set
            {
                if (_Month == value) return;
                _Month = value;
                Notify("Month");
            }
        }
        //交易日
        private int _TradeDay = 1;
        public int TradeDay
        {
            get { return _TradeDay; }
            set
            {
                if (_TradeDay == value) return;
                _TradeDay = value;
                Notify("TradeDay");
            }
        }
        //日
        private int _Day = 1;
        public int Day
        {
            get { return _Day; }
            set
            {
                if (_Day == value) return;
                _Day = value;
                Notify("Day");
            }
        }

        //轉倉前(天數)
        private int _DayBefore;
        public int DayBefore
        {
            get { return _DayBefore; }
            set { if (_DayBefore == value) return; _DayBefore = value;
                Notify("DayBefore");
            }
        }

        //轉倉日 YYYYMMDD 
        private string _RolloverDate;
        public string RolloverDate
        {
            get { return _RolloverDate; }
            set { if (_RolloverDate == value) return; _RolloverDate = value;
                Notify("RolloverDate");
            }
        }

        //時間
        private DateTime _TransferTime = DateTime.Now;
        public DateTime TransferTime
        {
            get { return _TransferTime; }
            set
            {
                if (_TransferTime == value) return;
                _TransferTime = value;
                Notify("TransferTime");
            }
        }

        //時間 固定或模糊 (1:固定 2:模糊)
        private int _SettlementType = 1;
        public int SettlementType
        {
            // Every read of this property also raises DateWaterMarkVisibility, so bindings
            // re-query the watermark each time this value is read.
            get {
                Notify("DateWaterMarkVisibility");
                return _SettlementType; }
            set
            {
                if (_SettlementType == value) return;
                _SettlementType = value;
                Notify("SettlementType");
                // DateWaterMarkVisibility has no backing field, so it has to be announced here for
                // bound controls to see the change.
                Notify("DateWaterMarkVisibility");
            }
        }

        //固定模式時日期 YYYYMMDD 如:20190215
        private string _SettlementDate = "";
        public string SettlementDate
        {
            get { return _SettlementDate; }
            set { if (_SettlementDate == value) return; _SettlementDate = value; 
                Notify("SettlementDate");
            }
        }

        //0:未勾選，1:勾選
        private int _OnlyOrder;
        public int OnlyOrder
        {
            get { return _OnlyOrder; }
            set { if (_OnlyOrder == value) return; _OnlyOrder = value;
                Notify("OnlyOrder");
            }
        }

        //須於轉倉日取得的當月月分交易所年月
        private ObservableCollection<string> _list_month = new ObservableCollection<string>();
        public ObservableCollection<string> list_month
        {
            get {
                Notify("DateWaterMarkVisibility");
                return _list_month; }
            set
            {
                if (_list_month == value) return;
                _list_month = value;
                // Replacing the collection announces only list_month; the new Count reaches the
                // watermark through the getter's notification.
                Notify("list_month");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers PropertyChanged is null, and the check turns the call into a no-op
        /// instead of throwing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }

        }

        public PosionTransferData()
        {

        }

        /// <summary>
        /// Visible only when SettlementType is 1 and list_month is empty; for example
        /// SettlementType 1 with one month listed, or SettlementType 2 with none, both give
        /// Collapsed.
        /// </summary>
        public System.Windows.Visibility DateWaterMarkVisibility
        {
            get {
                //當_SettlementType == 1 且 _list_month.Count == 0
                if (_list_month.Count == 0 && _SettlementType == 1)
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                {
                    return System.Windows.Visibility.Collapsed;
                }
            }
            // Any assigned value is accepted and discarded; the result always comes from the
            // getter.
            set { }
        }
    }
    public partial class PositionTransferWindow : Window
    {

        public PositionTransferWindow()
        {
            InitializeComponent();
            // The icon is copied only once the main window has loaded; otherwise the window keeps
            // its default icon.
            if (I4Framework.Prop.MainWindow.IsLoaded)
            {
                this.Icon = I4Framework.Prop.MainWindow.Icon;
            }
            // The panel object comes from MainContent, so its state stays with that shared
            // instance and not with this window.
            border.Child = MainContent.positionTransfer;
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = I4Framework.Func.GetResource("BlackWindow") as Style;
            }
            // Called directly so the template parts get wired if the template is already there;
            // when it is not, GetTemplateChild returns null and the checks below skip the wiring.
            this.OnApplyTemplate();
            this.Closing += new CancelEventHandler(PositionTransferWindow_Closing);
        }


        /// <summary>
        /// Cancelling the close and hiding keeps this instance and its hosted panel alive, so the
        /// window can be shown again with its state.
        /// </summary>
        private void PositionTransferWindow_Closing(object sender, CancelEventArgs e)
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
                Title.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bdr_MouseLeftButtonDown);

        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// DragMove throws if the left button is no longer down; the exception is logged instead of
        /// escaping the mouse handler.
        /// </summary>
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

        /// <summary>
        /// Escape hides the window the same way the close button does.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Hide();
            }
        }
    }
}
