/*
 * Hosts a settings dialog, owned by the application's main window, that swaps setting pages into
 * its Context area. The constructor wires the template parts and applies the dark theme when the
 * common property asks for it. It titles the window from a resource plus the class type name.
 * Closing is cancelled and turned into Hide, so one instance is reused. The pages are created
 * lazily and cached on the shared MainControl, so their state survives between showings.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;

namespace OptionSheets
{
    /// <summary>
    /// SettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SettingWindow : Window
    {
        /// <summary>
        /// Shared controller: ShowPage reads and stores the page instances on it, and the title
        /// reads its classTypeInfo.
        /// </summary>
        public MainControl MainControl { get; set; }
        public SettingWindow(MainControl mainControl)
        {
            MainControl = mainControl;
            InitializeComponent();

            // Application.Current.MainWindow must already exist here, since both the owner and the
            // icon are taken from it.
            Owner = Application.Current.MainWindow;
            Icon = Application.Current.MainWindow.Icon;

            // Called directly so the close button and title bar handlers are hooked right after
            // InitializeComponent; each part is only wired if the current template supplies it.
            OnApplyTemplate();
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                Style = Func.GetResource("BlackWindow") as Style;
                grid_left.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#454545"));
                grid_right.Background = Func.GetResource("MainPageBG") as SolidColorBrush;
            }
            Closing += SettingWindow_Closing;
            // When classTypeInfo is null the title is just the resource text, without the " -
            // name" suffix.
            Title = Func.GetResource("OptionSheets.SettingWindow.k00", "") + (MainControl.classTypeInfo == null ? "" : " - " + MainControl.classTypeInfo.Name);
        }

        void SettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            // Cancelling the close keeps the window object alive, so later calls can show it again
            // with its pages intact.
            e.Cancel = true;
        }
        public override void OnApplyTemplate()
        {
            Button PART_Close = this.GetTemplateChild("PART_Close") as Button;
            if (PART_Close != null)
            {
                PART_Close.Click += new System.Windows.RoutedEventHandler(btn_close_Click);
            }

            //左上角拖曳視窗
            Border PART_TITLEBAR = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (PART_TITLEBAR != null)
            {
                PART_TITLEBAR.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left mouse button is no longer pressed when it runs; the
                // exception is logged instead of escaping the handler.
                DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_setting1_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(1);
        }
        private void btn_setting2_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(2);
        }
        private void btn_setting3_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(3);
        }

        /// <summary>
        /// Every call first resets all three buttons to the unselected style. Page 1 or 2 then
        /// creates its setting control on first use, stores it on MainControl, shows it in Context
        /// and marks its button selected. Any other number leaves every button unselected and
        /// Context unchanged.
        /// </summary>
        public void ShowPage(int page)
        {
            try
            {
                btn_setting1.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
                btn_setting2.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
                btn_setting3.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
                switch (page)
                {
                    case 1:
                        if (MainControl.generalSetting == null)
                        {
                            MainControl.generalSetting = new GeneralSetting(MainControl);
                        }
                        Context.Content = MainControl.generalSetting;
                        btn_setting1.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                        break;
                    case 2:
                        if (MainControl.alertSetting == null)
                        {
                            MainControl.alertSetting = new AlertSetting(MainControl);
                        }
                        Context.Content = MainControl.alertSetting;
                        btn_setting2.Style = Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
