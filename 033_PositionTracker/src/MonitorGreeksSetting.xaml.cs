/*
 * Two-page settings window whose buttons switch between a detail panel and a classification panel.
 * ParamsInit gives both panels the view model held in `viewModel`, then sends two change messages
 * through the framework. When the window becomes hidden, three save messages go out. The close
 * button only hides the window, so the same instance can be shown again. Dragging the template's
 * title bar moves the window.
 */
using System.Windows;
using I4Framework;
using System.Windows.Controls;
using System.Windows.Input;
using PositionTracker.ViewModels;

namespace PositionTracker
{
    /// <summary>
    /// MonitorGreeksSetting.xaml 的交互逻辑
    /// </summary>
    public partial class MonitorGreeksSetting : Window
    {

        /// <summary>
        /// Must be assigned before ParamsInit runs, because that method copies this reference into
        /// both panels. It is a plain field, so assigning it alone does not update the panels.
        /// </summary>
        public PositionTrackerViewModel viewModel;
        public MonitorGreeksSetting()
        {
            InitializeComponent();
            // Reads the application's main window for both Owner and Icon, so a main window must
            // already exist when this window is built.
            this.Owner = System.Windows.Application.Current.MainWindow;
            this.Icon = System.Windows.Application.Current.MainWindow.Icon;
            this.Title = Func.GetResource("SettingWindow.k02", "Monitor Setting Window").ToString();
            this.IsVisibleChanged += MonitorGreeksSetting_IsVisibleChanged;
            // Opens on the detail page with btndetail highlighted, the same state the "btndetail"
            // case of Btn_Click sets.
            DetailUC.Visibility = Visibility.Visible;
            ClassificationUC.Visibility = Visibility.Hidden;
            btndetail.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
        }
        
        /// <summary>
        /// Hands the shared view model to both panels first, then sends the classification and
        /// detail change messages with this window as sender, so any handler of those messages can
        /// see the panels already holding the model.
        /// </summary>
        public void ParamsInit()
        {
            ClassificationUC.viewModel = viewModel;
            DetailUC.viewModel = viewModel;
            Func.SendMessage(this, I4Framework.Define.MessageType.OperationInstruction, null, "PositionTracker_ChangeClassifiMonitor");
            Func.SendMessage(this, I4Framework.Define.MessageType.OperationInstruction, null, "PositionTracker_ChangeDetailMonitor");
        }
        private void MonitorGreeksSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is the new IsVisible value, so the saves run only when the window turns
            // hidden (including through the close button's Hide). Showing the window sends
            // nothing.
            if (!(bool)e.NewValue)
            {
                // The real-time and classification saves go out with a null sender, while the
                // detail save below passes this window.
                Func.SendMessage(null, I4Framework.Define.MessageType.OperationInstruction, null, "PositionTracker_SaveRTMonitorSetting");
                Func.SendMessage(null, I4Framework.Define.MessageType.OperationInstruction, null, "PositionTracker_SaveCMonitorSetting");
                Func.SendMessage(this, I4Framework.Define.MessageType.OperationInstruction, null, "PositionTracker_SaveDetailMonitorSetting");
            }
            
        }
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                // Switches on the button's Name. Any other name, btntotal included, falls to
                // default and changes neither styles nor panels.
                var button = (sender as Button).Name;
                switch (button)
                {

                    case "btndetail":
                        this.btndetail.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        this.btnclassification.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                        this.btntotal.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                        DetailUC.Visibility = Visibility.Visible;
                        ClassificationUC.Visibility = Visibility.Hidden;
                       
                        break;
                    case "btnclassification":
                        this.btndetail.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                        this.btnclassification.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        this.btntotal.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                        DetailUC.Visibility = Visibility.Hidden;
                        ClassificationUC.Visibility = Visibility.Visible;
                       
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Looks up the close button and title bar by their template part names. A template without
        /// either part simply leaves that behaviour unhooked.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var p = this.GetTemplateChild("PART_Close") as Button;
            if (p != null)
            {
                p.Click += btn_close_Click;
            }
            var r = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (r != null)
            {
                r.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }
        private void Img_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Hide is used instead of Close, so the instance stays usable and IsVisibleChanged fires
        /// the save messages.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }
    }
}
