/*
 * Runs a settings window that groups entry buttons into three sections and shows one settings view
 * at a time. A section tab (border1–border3, chosen by its Tag) goes through ChangeSettingSection,
 * which shows one of myGrid1–myGrid3 and picks a default page. An entry button goes through
 * btn_Click, which passes its numeric Tag to ShowPage. ShowPage either puts a view held by
 * MainContent into the Context host, or puts a scrolling page into scrollViewer and, for numbers
 * 501–509, jumps to an offset from Setting.systemSetting_offset. Scrolling feeds the current
 * offset back to CalcSystemSettingSelectItem, which highlights the entry whose part of the page is
 * in view, and closing only hides the window so the same instance is reused.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace APPManager.SystemManager
{
    /// <summary>
    /// AllSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AllSettingWindow : Window
    {
        /// <summary>
        /// Builds the window and decides once which entries are visible, from stored global flags
        /// and the edition. It then applies the theme and wires the close, load and scroll
        /// handlers. Every flag is compared with the string "1", so any other stored value hides
        /// its entry.
        /// </summary>
        public AllSettingWindow()
        {
            // Must run before anything else here, because every named element used below (border3,
            // the btn_ fields, scrollViewer, myGrid1) is created from the XAML by this call.
            InitializeComponent();
            // Subscribes this window to framework messages in the "ChangeSettingButtonVisibility"
            // group; OnFrameworkMessageEx reacts to that same group name by re-running the entry
            // trimming.
            Func.RegisterMessage(this, "ChangeSettingButtonVisibility", false);

            #region 是否開啟 警示設定、交易組合、風險試算、分割設定、投組設定、交易偏好 可視（Visible、Hidden）
            // The second argument is the value used when the key is missing. Entries defaulting to
            // "0" (this tab, adjusted price, position transfer, chasing) stay hidden unless
            // switched on, and those defaulting to "1" stay shown unless switched off. Hiding
            // border3 removes the tab that leads to section 3 through border_MouseLeftButtonDown.
            if (Func.GetAppGlobalPermanentData("EnableLayout", "0", false) == "1")
            {
                this.border3.Visibility = Visibility.Visible;
            }
            else
            {
                this.border3.Visibility = Visibility.Hidden;
            }

            if (Func.GetAppGlobalPermanentData("InvestGroupSetting", "1", false) == "1")
            {
                this.btn_investGroupSetting.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden, unlike Collapsed, keeps the button's slot in the layout, so the entries
                // after it do not shift up when one is turned off.
                this.btn_investGroupSetting.Visibility = Visibility.Hidden;
            }

            if (Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1", false) == "1")
            {
                this.btn_slicedSetting.Visibility = Visibility.Visible;
            }
            else
            {
                this.btn_slicedSetting.Visibility = Visibility.Hidden;
            }

            if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "1")
            {
                this.btn_riskSetting.Visibility = Visibility.Visible;
            }
            else
            {
                this.btn_riskSetting.Visibility = Visibility.Hidden;
            }

            if (Func.GetAppGlobalPermanentData("EnableAdjustedPriceSetting", "0", false) == "1")
            {
                this.btn_adjustedPriceSetting.Visibility = Visibility.Visible;
            }
            else
            {
                this.btn_adjustedPriceSetting.Visibility = Visibility.Hidden;
            }

            if (Func.GetAppGlobalPermanentData("EnableMarketConvertSetting", "1", false) == "1")
            {
                this.btn_marketConvertSetting.Visibility = Visibility.Visible;
            }
            else
            {
                this.btn_marketConvertSetting.Visibility = Visibility.Hidden;
            }

            // In the TW edition the market-convert entry is hidden whatever its flag says. This
            // check must stay after the flag check, or the flag would turn the entry back on.
            if (Common.version_type == Common.VersionType.TW)
            {
                this.btn_marketConvertSetting.Visibility = Visibility.Hidden;
            }

            if (Func.GetAppGlobalPermanentData("EnableGeneralSetting", "1", false) == "1")
            {
                this.btn_general.Visibility = Visibility.Visible;
            }
            else
            {
                this.btn_general.Visibility = Visibility.Hidden;
            }

            if (Func.GetAppGlobalPermanentData("EnableTradePreference", "1", false) == "1")
            {
                this.btn_tradePreference.Visibility = Visibility.Visible;
            }
            else
            {
                this.btn_tradePreference.Visibility = Visibility.Hidden;
            }

            // This check only ever hides the entry; when the flag is "1" the button keeps the
            // visibility given in the XAML. ChangeSettingSection checks this button second when it
            // picks section 1's default page.
            if (Func.GetAppGlobalPermanentData("EnableTradeAccountGroup", "1", false) != "1")
            {
                this.btn_tradeGroup.Visibility = Visibility.Hidden;
            }

            if (Func.GetAppGlobalPermanentData("EnableRollingPosition", "0", false) == "1")
            {
                this.btn_positionTransferSetting.Visibility = Visibility.Visible;
            }
            else
            {
                this.btn_positionTransferSetting.Visibility = Visibility.Hidden;
            }

            if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "1")
            {
                this.btn_chasingSetting.Visibility = Visibility.Visible;
            }
            else
            {
                this.btn_chasingSetting.Visibility = Visibility.Hidden;
            }
            #endregion

            #region 是否開啟 語系
            // The entry is shown only when CultureList holds at least two comma-separated entries.
            // A missing value means the Setting page's default list of three, as there. This check
            // controls btn_systemSetting8, which is the 語言 (language) button.
            if (Func.GetAppGlobalPermanentData("CultureList", "简体中文:zh-CHS,繁體中文:zh-CHT,English:en-US", false).ToString().Split(',').Length > 1)
            {
                this.btn_systemSetting8.Visibility = Visibility.Visible;
            }
            else
            {
                this.btn_systemSetting8.Visibility = Visibility.Hidden;
            }
            #endregion

            // The dark theme swaps in the BlackWindow style and gives both divider lines a dark
            // stroke. In the light theme the two unselected tab captions start black, and
            // ChangeSettingSection recolours all three captions whenever the section changes.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
                line.Stroke = new BrushConverter().ConvertFromString("#3F3F46") as SolidColorBrush;
                line2.Stroke = new BrushConverter().ConvertFromString("#3F3F46") as SolidColorBrush;
            }
            else
            {
                this.text2.Foreground = Brushes.Black;
                this.text3.Foreground = Brushes.Black;
            }

            // The main window's icon is copied only once that window has loaded; otherwise the
            // window keeps whatever icon its XAML or style gives it.
            if (Prop.MainWindow.IsLoaded)
            {
                Icon = Prop.MainWindow.Icon;
            }

            // Called directly so the close button and title bar get their handlers if the template
            // is already applied. GetTemplateChild returns null for parts that do not exist yet,
            // which is why OnApplyTemplate checks each part before using it.
            OnApplyTemplate();
            // Closing is cancelled and turned into Hide, so the window object, and the views
            // placed in it, stay alive to be shown again.
            this.Closing += AllSettingWindow_Closing;
            // The entry trimming in ChangeSettingButtonVisibility is deferred to Loaded, where it
            // reads the visibility of sections on Setting.self.
            this.Loaded += AllSettingWindow_Loaded;

            // Removing the handler before adding it guarantees exactly one subscription. ShowPage
            // depends on that, because it detaches and re-attaches the same handler around its own
            // changes.
            scrollViewer.ScrollChanged -= scrollViewer_ScrollChanged;
            scrollViewer.ScrollChanged += scrollViewer_ScrollChanged;

            #region TW 版本 顯示調整
            // The TW edition gets a fixed 700×600 size and a reduced section 1. This block runs
            // after the flag checks, so it overrides their results for section 1 buttons.
            if (Common.version_type == Common.VersionType.TW)
            {

                // Any exception here is swallowed, which leaves the size and visibility exactly as
                // far as the loop had got.
                try
                {
                    this.Width = 700;
                    this.Height = 600;

                    // Only direct children of myGrid1 that are Buttons are examined; other
                    // elements in the grid are left untouched.
                    foreach (var item in myGrid1.Children)
                    {
                        if (item is Button button)
                        {
                            // A button with no Tag is skipped and keeps its earlier visibility.
                            if (button.Tag != null)
                            {
                                // Every tagged button except the one tagged "8" is hidden.
                                // ShowPage maps 8 to generalSetting, so section 1 ends up offering
                                // the general settings page alone.
                                if (button.Tag.ToString() != "8")
                                {
                                    button.Visibility = Visibility.Hidden;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            #endregion

            #region 不顯示下單室
            // When DoNotShowMainWindow is "1", btn_systemSetting6 is hidden; ShowPage maps its
            // page, 506, to the "closeOption" part of the settings page.
            if (MainContent.DoNotShowMainWindow == "1")
            {
                btn_systemSetting6.Visibility = Visibility.Hidden;
            }
            #endregion
        }

        /// <summary>
        /// Runs the trimming once the window has loaded. Later trims come through
        /// OnFrameworkMessageEx.
        /// </summary>
        private void AllSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ChangeSettingButtonVisibility();
        }

        /// <summary>
        /// Handles every close request, such as the system menu or Alt+F4. It hides the window
        /// instead of letting it close.
        /// </summary>
        private void AllSettingWindow_Closing(object sender, CancelEventArgs e)
        {
            this.Hide();
            // Cancelling is required here; without it the window would be closed for good and
            // could not be shown again, even though it has just been hidden.
            e.Cancel = true;
        }

        /// <summary>
        /// Hooks the custom template's parts: PART_Close hides the window and PART_TITLEBAR makes
        /// the window draggable. A part that the current style lacks is simply skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            System.Windows.Controls.Button closeButton = this.GetTemplateChild("PART_Close") as System.Windows.Controls.Button;
            if (closeButton != null)
            {
                closeButton.Click += new RoutedEventHandler(btn_close_Click);
            }

            System.Windows.Controls.Border bdr = this.GetTemplateChild("PART_TITLEBAR") as System.Windows.Controls.Border;
            if (bdr != null)
            {
                bdr.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        /// <summary>
        /// Shared by the template close button and the Escape key. Like Closing, it only hides the
        /// window.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed. That failure is
                // logged instead of being allowed to escape the mouse handler.
                this.DragMove();
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { exc.Message + Environment.NewLine + exc.StackTrace });
            }
        }

        /// <summary>
        /// Escape routes through the same path as the close button. Null arguments are fine because
        /// btn_close_Click does not read them.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btn_close_Click(null, null);
            }
        }

        /// <summary>
        /// Maps a section tab's Tag "1", "2" or "3" to ChangeSettingSection; any other Tag does
        /// nothing. A sender that is not a Border, or has no Tag, throws, and the exception is
        /// logged.
        /// </summary>
        private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                switch ((sender as System.Windows.Controls.Border).Tag.ToString())
                {
                    case "1":
                        ChangeSettingSection(1);
                        break;
                    case "2":
                        ChangeSettingSection(2);
                        break;
                    case "3":
                        ChangeSettingSection(3);
                        break;
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Highlights one of the three tabs with #3399FF, shows its button grid, hides the other
        /// two grids and then shows a page. A page of -1 means the section's default page; any
        /// other value is passed straight to ShowPage without checking that it belongs to the
        /// section. Sections other than 1–3 change nothing.
        /// </summary>
        public void ChangeSettingSection(int section, int page = -1)
        {
            try
            {
                switch (section)
                {
                    case 1:
                        border1.Background = new BrushConverter().ConvertFrom("#3399FF") as SolidColorBrush;
                        border2.Background = Brushes.Transparent;
                        border3.Background = Brushes.Transparent;

                        myGrid1.Visibility = Visibility.Visible;
                        myGrid2.Visibility = Visibility.Hidden;
                        myGrid3.Visibility = Visibility.Hidden;

                        // Section 1's default is the first visible entry in this order: general
                        // (8), trade group (0), then risk (1). For example, with general hidden by
                        // its flag and trade group visible, page 0 is shown. If none of the three
                        // is visible, ShowPage is not called, so the host and the highlights keep
                        // their previous state.
                        if (page == -1)
                        {
                            if (btn_general.Visibility == Visibility.Visible)
                            {
                                ShowPage(8);
                            }
                            else if (btn_tradeGroup.Visibility == Visibility.Visible)
                            {
                                ShowPage(0);
                            }
                            else if (btn_riskSetting.Visibility == Visibility.Visible)
                            {
                                ShowPage(1);
                            }
                        }
                        else
                        {
                            ShowPage(page);
                        }

                        // Only the light theme recolours the captions, white for the selected tab
                        // and black for the others, to read against the blue highlight. The dark
                        // theme leaves the caption colours to its style.
                        if (MainContent.AppExtendedResources != "Dark")
                        {
                            text1.Foreground = Brushes.White;
                            text2.Foreground = Brushes.Black;
                            text3.Foreground = Brushes.Black;
                        }
                        break;
                    case 2:
                        border1.Background = Brushes.Transparent;
                        border2.Background = new BrushConverter().ConvertFrom("#3399FF") as SolidColorBrush;
                        border3.Background = Brushes.Transparent;

                        myGrid1.Visibility = Visibility.Hidden;
                        myGrid2.Visibility = Visibility.Visible;
                        myGrid3.Visibility = Visibility.Hidden;

                        // Section 2 defaults to page 5, which loads the scrolling settings page
                        // and scrolls it to the top.
                        if (page == -1)
                        {
                            ShowPage(5);
                        }
                        else
                        {
                            ShowPage(page);
                        }

                        if (MainContent.AppExtendedResources != "Dark")
                        {
                            text1.Foreground = Brushes.Black;
                            text2.Foreground = Brushes.White;
                            text3.Foreground = Brushes.Black;
                        }
                        break;
                    case 3:
                        border1.Background = Brushes.Transparent;
                        border2.Background = Brushes.Transparent;
                        border3.Background = new BrushConverter().ConvertFrom("#3399FF") as SolidColorBrush;

                        myGrid1.Visibility = Visibility.Hidden;
                        myGrid2.Visibility = Visibility.Hidden;
                        myGrid3.Visibility = Visibility.Visible;

                        // Section 3 defaults to page 6, the workspace page.
                        if (page == -1)
                        {
                            ShowPage(6);
                        }
                        else
                        {
                            ShowPage(page);
                        }

                        if (MainContent.AppExtendedResources != "Dark")
                        {
                            text1.Foreground = Brushes.Black;
                            text2.Foreground = Brushes.Black;
                            text3.Foreground = Brushes.White;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// Entry buttons carry their page number in Tag. A Tag that does not parse as an int is
        /// ignored; a sender that is not a Button, or has no Tag, throws, and the exception is
        /// logged.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;
                int page = -1;
                if (int.TryParse(btn.Tag.ToString(), out page))
                {
                    ShowPage(page);
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { exc.Message + Environment.NewLine + exc.StackTrace });
            }
        }

        /// <summary>
        /// Shows one page and marks exactly one entry as selected. It first resets every entry to
        /// the plain style, then gives the entry that matches the page the selected style. An
        /// unknown page number therefore leaves all entries unselected and the content unchanged.
        /// </summary>
        public void ShowPage(int page)
        {
            // The scroll handler is detached while this method runs, so a ScrollChanged raised
            // during these changes does not re-run CalcSystemSettingSelectItem and overwrite the
            // highlight set below.
            scrollViewer.ScrollChanged -= scrollViewer_ScrollChanged;
            try
            {
                // The reset covers every entry in all three sections, so moving to a page in
                // another section also clears the old highlight there.
                btn_general.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_tradeGroup.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_riskSetting.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_slicedSetting.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_investGroupSetting.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_tradePreference.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;

                btn_systemSetting1.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_systemSetting2.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_systemSetting3.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_systemSetting4.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_systemSetting5.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_systemSetting6.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_systemSetting7.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_systemSetting8.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_systemSetting9.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;

                btn_workSpace.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_adjustedPriceSetting.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_marketConvertSetting.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_positionTransferSetting.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_chasingSetting.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;

                // There are two kinds of page. Pages 0–11 swap the displayed view, using either
                // the Context host or scrollViewer, and hide the other host. Pages 501–509 only
                // scroll the page already in scrollViewer.
                switch (page)
                {
                    #region 更多設定
                    // The Context pages (0–4 and 7–11) show a view kept on MainContent. The same
                    // view object is shown each time, so its state survives switching away and
                    // back.
                    case 0:
                        Context.Content = MainContent.page10;
                        Context.Visibility = Visibility.Visible;
                        scrollViewer.Visibility = Visibility.Hidden;
                        btn_tradeGroup.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    case 1:
                        Context.Content = MainContent.riskSetting;
                        Context.Visibility = Visibility.Visible;
                        scrollViewer.Visibility = Visibility.Hidden;
                        btn_riskSetting.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    case 2:
                        Context.Content = MainContent.slicedSetting;
                        Context.Visibility = Visibility.Visible;
                        scrollViewer.Visibility = Visibility.Hidden;
                        btn_slicedSetting.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    case 3:
                        Context.Content = MainContent.investGropuSetting;
                        Context.Visibility = Visibility.Visible;
                        scrollViewer.Visibility = Visibility.Hidden;
                        btn_investGroupSetting.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    case 4:
                        Context.Content = MainContent.tradePreference;
                        Context.Visibility = Visibility.Visible;
                        scrollViewer.Visibility = Visibility.Hidden;
                        btn_tradePreference.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    // Page 5 is the only place the scrolling settings page is loaded; the 501–509
                    // jumps rely on it already being in scrollViewer. It is also highlighted with
                    // btn_systemSetting1 because it opens at its first part.
                    case 5:
                        scrollViewer.Content = MainContent.page5;
                        // Starting at the top matches the btn_systemSetting1 highlight. Without
                        // this call, a later return to page 5 would keep the old offset while
                        // marking the first entry.
                        scrollViewer.ScrollToTop();
                        Context.Visibility = Visibility.Hidden;
                        scrollViewer.Visibility = Visibility.Visible;
                        btn_systemSetting1.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    case 6:
                        // page9 takes priority over page11. If both are null, scrollViewer keeps
                        // whatever it showed before, yet it is still made visible and the
                        // workspace entry is still highlighted.
                        if (MainContent.page9 != null)
                        {
                            scrollViewer.Content = MainContent.page9;
                        }
                        else if (MainContent.page11 != null)
                        {
                            scrollViewer.Content = MainContent.page11;
                        }
                        Context.Visibility = Visibility.Hidden;
                        scrollViewer.Visibility = Visibility.Visible;
                        btn_workSpace.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    case 7:
                        Context.Content = MainContent.adjustedPriceSetting;
                        Context.Visibility = Visibility.Visible;
                        scrollViewer.Visibility = Visibility.Hidden;
                        btn_adjustedPriceSetting.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    case 8:
                        Context.Content = MainContent.generalSetting;
                        Context.Visibility = Visibility.Visible;
                        scrollViewer.Visibility = Visibility.Hidden;
                        btn_general.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    case 9:
                        Context.Content = MainContent.marketConvertSetting;
                        Context.Visibility = Visibility.Visible;
                        scrollViewer.Visibility = Visibility.Hidden;
                        btn_marketConvertSetting.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    case 10:
                        Context.Content = MainContent.positionTransfer;
                        Context.Visibility = Visibility.Visible;
                        scrollViewer.Visibility = Visibility.Hidden;
                        btn_positionTransferSetting.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    case 11:
                        Context.Content = MainContent.chasingSetting;
                        Context.Visibility = Visibility.Visible;
                        scrollViewer.Visibility = Visibility.Hidden;
                        btn_chasingSetting.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    #endregion

                    #region 應用程式設定
                    // Each jump reads its offset from Setting.systemSetting_offset by key. A key
                    // missing from that table throws KeyNotFoundException, which is logged, and
                    // the entry stays unselected after the reset above. These cases never change
                    // scrollViewer.Content.
                    case 501:   //通知
                        scrollViewer.ScrollToVerticalOffset(Setting.systemSetting_offset["notify"]);
                        btn_systemSetting1.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    case 502:   //登入選項
                        scrollViewer.ScrollToVerticalOffset(Setting.systemSetting_offset["loginSetting"]);
                        btn_systemSetting2.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    case 503:   //密碼
                        scrollViewer.ScrollToVerticalOffset(Setting.systemSetting_offset["password"]);
                        btn_systemSetting3.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    case 504:   //回報
                        scrollViewer.ScrollToVerticalOffset(Setting.systemSetting_offset["report"]);
                        btn_systemSetting4.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    case 505:   //提示音/警示視窗
                        scrollViewer.ScrollToVerticalOffset(Setting.systemSetting_offset["alert"]);
                        btn_systemSetting5.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    case 506:   //關閉選項
                        scrollViewer.ScrollToVerticalOffset(Setting.systemSetting_offset["closeOption"]);
                        btn_systemSetting6.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    case 507:   //主題顏色
                        scrollViewer.ScrollToVerticalOffset(Setting.systemSetting_offset["colorTheme"]);
                        btn_systemSetting7.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    case 508:   //語言
                        scrollViewer.ScrollToVerticalOffset(Setting.systemSetting_offset["language"]);
                        btn_systemSetting8.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    case 509:   //其他        
                        scrollViewer.ScrollToVerticalOffset(Setting.systemSetting_offset["other"]);
                        btn_systemSetting9.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                        break;
                    #endregion
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
            // Re-attached after the try/catch, so the handler is restored even when a step above
            // failed and was logged.
            scrollViewer.ScrollChanged += scrollViewer_ScrollChanged;
        }

        /// <summary>
        /// Reacts only to messages in the "ChangeSettingButtonVisibility" group; MsgType and
        /// MsgData are not read.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "ChangeSettingButtonVisibility")
            {
                ChangeSettingButtonVisibility();
            }
        }

        /// <summary>
        /// Hides the login, password, alert and language entries when the matching part of the
        /// settings page (Setting.self) is not visible. It only ever hides entries, so a part that
        /// becomes visible again does not bring its entry back. It does nothing while Setting.self
        /// is null.
        /// </summary>
        private void ChangeSettingButtonVisibility()
        {
            if (Setting.self != null)
            {
                // Visible is the only accepted state; both Hidden and Collapsed on the settings
                // page hide the entry.
                if (Setting.self.text_loginSetting.Visibility != Visibility.Visible)
                {
                    btn_systemSetting2.Visibility = Visibility.Hidden;
                }
                if (Setting.self.title_password.Visibility != Visibility.Visible)
                {
                    btn_systemSetting3.Visibility = Visibility.Hidden;
                }
                if (Setting.self.text_alert.Visibility != Visibility.Visible)
                {
                    btn_systemSetting5.Visibility = Visibility.Hidden;
                }
                if (Setting.self.text_language.Visibility != Visibility.Visible)
                {
                    btn_systemSetting8.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// 系統設定 item 選擇調整
        /// </summary>
        /// <param name="offset"></param>
        private void CalcSystemSettingSelectItem(double offset)
        {
            // Finds the part of the settings page that contains the given offset and highlights
            // its entry. The loop assumes the table's keys come in ascending offset order. For
            // example, with notify=0, loginSetting=120 and password=300, an offset of 150 matches
            // neither 0 nor (0,120) at i=0, then lands in (120,300) at i=1 and selects
            // loginSetting.
            try
            {
                //找出當前 offset 落在哪一個區域
                string key = "";
                // The keys are copied to a list so that each index i can look at the next key,
                // i+1, and compare against that part's offset.
                List<string> keys = Setting.systemSetting_offset.Keys.ToList();
                for (int i = 0; i < keys.Count; i++)
                {
                    string item = keys[i];
                    double value = Setting.systemSetting_offset[item];
                    // An offset exactly on a part's start selects that part. An offset equal to
                    // the next part's start is not inside the open range below, so it is picked up
                    // by this check on the next pass.
                    if (offset == value)
                    {
                        key = item;
                        break;
                    }
                    else
                    {
                        // Every key except the last is tested against the open range up to the
                        // next key's offset.
                        if (i < Setting.systemSetting_offset.Count - 1)
                        {
                            string next_key = keys[i + 1];
                            double next_value = Setting.systemSetting_offset[next_key];

                            // Both bounds are strict, so this test never matches the boundary
                            // values themselves; the equality check handles those.
                            if (offset > value && offset < next_value)
                            {
                                key = item;
                                break;
                            }
                            else if (offset < value)
                            {
                                // With ascending offsets this can only happen at i=0, meaning the
                                // offset lies before the first part. The first key is then chosen,
                                // which also keeps next_key from being used when i is 0.
                                key = next_key;
                                if (i == 0)
                                {
                                    key = keys[0];
                                }
                                break;
                            }
                        }
                        else if (i == Setting.systemSetting_offset.Count - 1)
                        {
                            // Past the last part's start, the last part is selected. If no branch
                            // matches, key stays unset and every entry is left unselected.
                            if (offset > Setting.systemSetting_offset[item])
                            {
                                key = item;
                                break;
                            }
                        }
                    }
                }

                //clear selected
                btn_systemSetting1.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                // After the reset, at most one entry is re-marked by the key chain below, so the
                // highlight never shows two parts at once.
                btn_systemSetting2.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_systemSetting3.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_systemSetting4.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_systemSetting5.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_systemSetting6.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_systemSetting7.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_systemSetting8.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;
                btn_systemSetting9.Style = Func.GetResource("APPM.SystemSettingItem", null) as Style;

                //set selected
                if (key == "notify")
                {
                    btn_systemSetting1.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                }
                else if (key == "loginSetting")
                {
                    btn_systemSetting2.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;

                }
                else if (key == "password")
                {
                    btn_systemSetting3.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                }
                else if (key == "report")
                {
                    btn_systemSetting4.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;

                }
                else if (key == "alert")
                {
                    btn_systemSetting5.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                }
                else if (key == "closeOption")
                {
                    btn_systemSetting6.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                }
                else if (key == "colorTheme")
                {
                    btn_systemSetting7.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                }
                else if (key == "language")
                {
                    btn_systemSetting8.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                }
                else if (key == "other")
                {
                    btn_systemSetting9.Style = Func.GetResource("APPM.SystemSettingItem_Selected", null) as Style;
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { exc.Message + Environment.NewLine + exc.StackTrace });
            }
        }

        /// <summary>
        /// Replaces the default wheel scrolling with half of the wheel delta per event.
        /// </summary>
        private void scrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                ScrollViewer v = (ScrollViewer)sender;
                // A standard wheel notch gives Delta 120, so the view moves 60 units per notch. A
                // positive Delta (wheel turned away from the user) lowers the offset and scrolls
                // up.
                double offset = v.VerticalOffset - (e.Delta * 0.5);
                v.ScrollToVerticalOffset(offset);
                // Marking the event handled stops the ScrollViewer from also applying its own
                // wheel step, which would scroll twice per notch.
                e.Handled = true;
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { exc.Message + Environment.NewLine + exc.StackTrace });
            }
        }

        private void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Every scroll, whether from the user or from ShowPage's jumps once its handler is
            // attached again, re-derives the highlighted entry from the current offset.
            CalcSystemSettingSelectItem(scrollViewer.VerticalOffset);
        }
    }
}
