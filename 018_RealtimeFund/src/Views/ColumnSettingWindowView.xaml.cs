/*
 * Drives a settings window that lists the fund view's columns with check boxes and applies each
 * toggle to the parent RealtimeFundView. The grid binds to the static
 * ColumnSettingWindowViewModel.colDatas collection. ReloadColumns rebuilds it from the view's
 * static setting_ fields, where "1" means shown. A check box click updates the matching row,
 * writes "1" or "0" to the user settings file under the row's key, sets the matching view field's
 * Visibility, syncs the view's menu item and sends a reload message. SetGridVisible applies show
 * or hide by localized title instead of by key.
 */
using I4Framework;
using RealtimeFund.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Puzzle.Interfaces.Infrastructure;
using TCoreAPI;

namespace RealtimeFund.Views
{
    /// <summary>
    /// Interaction logic for ColumnSettingWindowView.xaml
    /// </summary>
    public partial class ColumnSettingWindowView : Window
    {
        /// <summary>
        /// Read once, when the class is first used, so RealtimeFundModule.OnInitialized must
        /// already have set CommonLogs; otherwise this field keeps null for the life of the
        /// process.
        /// </summary>
        private static readonly ICommonLogs commonLogs = RealtimeFundModule.CommonLogs;

        /// <summary>
        /// The fund view whose fields this window shows and hides. ReloadColumns and CheckBox_Click
        /// do nothing while it is null.
        /// </summary>
        RealtimeFundView parent = null;
        /// <summary>
        /// The window is owned by the application's main window and copies its icon, so a main
        /// window must exist. The grid is bound to the shared static collection, so every instance
        /// of this window shows and edits the same rows.
        /// </summary>
        public ColumnSettingWindowView(RealtimeFundView p)
        {
            InitializeComponent();
            this.parent = p;
            this.Owner = System.Windows.Application.Current.MainWindow;
            this.Icon = System.Windows.Application.Current.MainWindow.Icon;
            myDataGrid.ItemsSource = ColumnSettingWindowViewModel.colDatas;
            // Rows are filled when the window loads, after InitializeComponent has created the
            // grid; ReloadColumns is also public for callers that need to refresh the rows.
            this.Loaded += ColumnSettingWindow_Loaded;

            //主题样式加载
            var theme = Func.GetAppCommonProperty("AppExtendedResources", "");
            // The dark style is applied only when the application property's text is exactly
            // "Dark"; any other value keeps the style defined in XAML.
            if (theme.ToString() == "Dark")
            {
                // If the resource is not a Style, the as cast yields null and the window falls
                // back to its default style.
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
        }

        private void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ReloadColumns();
        }

        /// <summary>
        /// 重载显示列信息
        /// </summary>
        public void ReloadColumns()
        {
            try
            {
                // Clearing first keeps each reload from appending duplicate rows. With no parent,
                // the list is left empty.
                ColumnSettingWindowViewModel.colDatas.Clear();
                if (this.parent != null)
                {
                    // Each row takes its title from a localized resource and is checked only when
                    // the stored setting is exactly "1". It carries the key used for the settings
                    // file and the switch in CheckBox_Click. Example: setting_Mode "1" gives a
                    // checked Mode row, while "0", an empty value or null gives an unchecked one.
                    // The order of these calls is the order of the rows in the grid.
                    ColumnSettingWindowViewModel.colDatas.Add(new ColumnData(Func.GetResource("RealtimeFund.Title.k02", "").ToString(), RealtimeFundView.setting_Mode == "1" ? true : false, "Mode"));
                    ColumnSettingWindowViewModel.colDatas.Add(new ColumnData(Func.GetResource("RealtimeFund.Title.k03", "").ToString(), RealtimeFundView.setting_EndingBalance == "1" ? true : false, "EndingBalance"));
                    ColumnSettingWindowViewModel.colDatas.Add(new ColumnData(Func.GetResource("RealtimeFund.Title.k04", "").ToString(), RealtimeFundView.setting_GrossPL == "1" ? true : false, "GrossPL"));
                    ColumnSettingWindowViewModel.colDatas.Add(new ColumnData(Func.GetResource("RealtimeFund.Title.k05", "").ToString(), RealtimeFundView.setting_OpenTradeEquity == "1" ? true : false, "OpenTradeEquity"));
                    ColumnSettingWindowViewModel.colDatas.Add(new ColumnData(Func.GetResource("RealtimeFund.Title.k06", "").ToString(), RealtimeFundView.setting_Commissions == "1" ? true : false, "Commissions"));
                    ColumnSettingWindowViewModel.colDatas.Add(new ColumnData(Func.GetResource("RealtimeFund.Title.k07", "").ToString(), RealtimeFundView.setting_FrozenCommission == "1" ? true : false, "FrozenCommission"));
                    ColumnSettingWindowViewModel.colDatas.Add(new ColumnData(Func.GetResource("RealtimeFund.Title.k08", "").ToString(), RealtimeFundView.setting_OptionPremium == "1" ? true : false, "OptionPremium"));
                    ColumnSettingWindowViewModel.colDatas.Add(new ColumnData(Func.GetResource("RealtimeFund.Title.k10", "").ToString(), RealtimeFundView.setting_CurrMargin == "1" ? true : false, "CurrMargin"));
                    ColumnSettingWindowViewModel.colDatas.Add(new ColumnData(Func.GetResource("RealtimeFund.Title.k11", "").ToString(), RealtimeFundView.setting_FrozenMargin == "1" ? true : false, "FrozenMargin"));
                    ColumnSettingWindowViewModel.colDatas.Add(new ColumnData(Func.GetResource("RealtimeFund.Title.k12", "").ToString(), RealtimeFundView.setting_Deposit == "1" ? true : false, "Deposit"));
                    ColumnSettingWindowViewModel.colDatas.Add(new ColumnData(Func.GetResource("RealtimeFund.Title.k13", "").ToString(), RealtimeFundView.setting_Withdraw == "1" ? true : false, "Withdraw"));
                    ColumnSettingWindowViewModel.colDatas.Add(new ColumnData(Func.GetResource("RealtimeFund.Title.k14", "").ToString(), RealtimeFundView.setting_ExcessEquity == "1" ? true : false, "ExcessEquity"));
                    ColumnSettingWindowViewModel.colDatas.Add(new ColumnData(Func.GetResource("RealtimeFund.Title.k15", "").ToString(), RealtimeFundView.setting_TotalEquity == "1" ? true : false, "TotalEquity"));
                    ColumnSettingWindowViewModel.colDatas.Add(new ColumnData(Func.GetResource("RealtimeFund.Title.k16", "").ToString(), RealtimeFundView.setting_Risk == "1" ? true : false, "Risk"));
                    ColumnSettingWindowViewModel.colDatas.Add(new ColumnData(Func.GetResource("RealtimeFund.Title.k17", "").ToString(), RealtimeFundView.setting_MarketPremium == "1" ? true : false, "MarketPremium"));
                    ColumnSettingWindowViewModel.colDatas.Add(new ColumnData(Func.GetResource("RealtimeFund.Title.k18", "").ToString(), RealtimeFundView.setting_GrossOptionPL == "1" ? true : false, "GrossOptionPL"));
                    ColumnSettingWindowViewModel.colDatas.Add(new ColumnData(Func.GetResource("RealtimeFund.Title.k19", "").ToString(), RealtimeFundView.setting_OptionNetMarketValue == "1" ? true : false, "OptionNetMarketValue"));
                    ColumnSettingWindowViewModel.colDatas.Add(new ColumnData(Func.GetResource("RealtimeFund.Title.k20", "").ToString(), RealtimeFundView.setting_FrozenCash == "1" ? true : false, "FrozenCash"));
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not shown. Rows added before the failure stay in the list.
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// 点击CheckBox->列显示/隐藏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a parent view there are no fields to toggle, so the click is ignored and
                // no message is sent.
                if (this.parent != null)
                {
                    CheckBox cbx = sender as CheckBox;
                    // The check box Tag is compared with each row's display Name, not its Key, so
                    // the Tag must hold the localized title. If no row has that title, nothing is
                    // changed, but the reload message below is still sent.
                    string colName = cbx.Tag.ToString();
                    // The loop does not stop at the first match, so rows sharing one title are all
                    // updated.
                    foreach (var item in ColumnSettingWindowViewModel.colDatas)
                    {
                        if (item.Name == colName)
                        {
                            // A null IsChecked counts as hidden. The new state is then written to
                            // the user settings section and file as "1" or "0" under the row's
                            // key, encoded as UTF-8. This matches the "1" convention that
                            // ReloadColumns applies to the setting_ fields.
                            item.Visible = cbx.IsChecked == true ? true : false;
                            //值写入到指定有文件
                            Util.WriteString(RealtimeFundView.user_setting_section, item.Key, item.Visible ? "1" : "0", RealtimeFundView.user_setting_file, "utf-8");
                            // Maps the key to the view field of the same name. Collapsed, rather
                            // than Hidden, also gives up the column's layout space. An unknown key
                            // falls to default and skips only this step; the file write and menu
                            // sync still happen.
                            switch (item.Key)
                            {
                                case "Mode":
                                    this.parent.Mode.Visibility = item.Visible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                case "EndingBalance":
                                    this.parent.EndingBalance.Visibility = item.Visible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                case "GrossPL":
                                    this.parent.GrossPL.Visibility = item.Visible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                case "OpenTradeEquity":
                                    this.parent.OpenTradeEquity.Visibility = item.Visible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                case "Commissions":
                                    this.parent.Commissions.Visibility = item.Visible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                case "FrozenCommission":
                                    this.parent.FrozenCommission.Visibility = item.Visible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                case "OptionPremium":
                                    this.parent.OptionPremium.Visibility = item.Visible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                case "CurrMargin":
                                    this.parent.CurrMargin.Visibility = item.Visible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                case "FrozenMargin":
                                    this.parent.FrozenMargin.Visibility = item.Visible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                case "Deposit":
                                    this.parent.Deposit.Visibility = item.Visible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                case "Withdraw":
                                    this.parent.Withdraw.Visibility = item.Visible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                case "ExcessEquity":
                                    this.parent.ExcessEquity.Visibility = item.Visible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                case "TotalEquity":
                                    this.parent.TotalEquity.Visibility = item.Visible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                case "Risk":
                                    this.parent.Risk.Visibility = item.Visible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                case "MarketPremium":
                                    this.parent.MarketPremium.Visibility = item.Visible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                case "GrossOptionPL":
                                    this.parent.GrossOptionPL.Visibility = item.Visible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                case "OptionNetMarketValue":
                                    this.parent.OptionNetMarketValue.Visibility = item.Visible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                case "FrozenCash":
                                    this.parent.FrozenCash.Visibility = item.Visible ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                default:
                                    break;
                            }
                            //同步列表菜单的选中状态
                            foreach (MenuItem menuItem in this.parent.list_menuItem)
                            {
                                // The view's menu items are matched by Key in their Tag, unlike
                                // the check box, which matches by title. Only the first matching
                                // menu item is updated.
                                if (menuItem.Tag.ToString() == item.Key)
                                {
                                    menuItem.IsChecked = cbx.IsChecked.Value;
                                    break;
                                }
                            }
                        }
                    }
                    // The message text is the fixed prefix followed by the clicked title. For
                    // example, a Tag of "Title A" gives "RealtimeFund_ChangeColumnShowHide -Title
                    // A".
                    Func.SendMessage(this, Define.MessageType.Reload, null, "RealtimeFund_ChangeColumnShowHide -" + colName);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hooks the close button and title bar only when the applied template defines parts with
        /// these names. When the template lacks them, GetTemplateChild returns null and that hook
        /// is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button btn_close = GetTemplateChild("PART_Close") as Button;
                if (btn_close != null)
                {
                    btn_close.Click += btn_close_Click;
                }

                Border bdr = GetTemplateChild("PART_TITLEBAR") as Border;
                if (bdr != null)
                {
                    bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Moves the window while the left button is held on the title bar. DragMove requires
            // the left button to be down, which this event ensures.
            DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Hides instead of closing, so the same instance, with its parent link and template
            // hooks, can be shown again; a closed WPF window cannot be shown again.
            this.Hide();
        }

        /// <summary>
        /// 设置界面上列的显示和隐藏
        /// </summary>
        /// <param name="name">列标题名字</param>
        /// <param name="bVisibility">显示或隐藏</param>
        /// <param name="realtimeFundView"></param>
        public static void SetGridVisible(string name, bool bVisibility, RealtimeFundView realtimeFundView)
        {
            // Maps the flag to Visible or Collapsed; Collapsed also frees the column's layout
            // space.
            Visibility visibility = Visibility.Collapsed;
            if (bVisibility)
            {
                visibility = Visibility.Visible;
            }
            // Matching is by localized title, with each resource read with its fallback text. Only
            // the first equal title is applied. A name that matches none of the branches changes
            // nothing, and there is no branch for the k02 title used by the Mode row. Unlike
            // CheckBox_Click, this writes nothing to the settings file and updates no grid row,
            // menu item or message.
            if (name == Func.GetResource("RealtimeFund.Title.k03", "静态权益").ToString())
            {
                realtimeFundView.EndingBalance.Visibility = visibility;
            }
            else if (name == Func.GetResource("RealtimeFund.Title.k04", "平仓盈亏").ToString())
            {
                realtimeFundView.GrossPL.Visibility = visibility;
            }
            else if (name == Func.GetResource("RealtimeFund.Title.k05", "持仓盈亏").ToString())
            {
                realtimeFundView.OpenTradeEquity.Visibility = visibility;
            }
            else if (name == Func.GetResource("RealtimeFund.Title.k06", "手续费").ToString())
            {
                realtimeFundView.Commissions.Visibility = visibility;
            }
            else if (name == Func.GetResource("RealtimeFund.Title.k07", "冻结手续费").ToString())
            {
                realtimeFundView.FrozenCommission.Visibility = visibility;
            }
            else if (name == Func.GetResource("RealtimeFund.Title.k08", "权利金收支").ToString())
            {
                realtimeFundView.OptionPremium.Visibility = visibility;
            }

            else if (name == Func.GetResource("RealtimeFund.Title.k10", "占用保证金").ToString())
            {
                realtimeFundView.CurrMargin.Visibility = visibility;
            }
            else if (name == Func.GetResource("RealtimeFund.Title.k11", "冻结保证金").ToString())
            {
                realtimeFundView.FrozenMargin.Visibility = visibility;
            }
            else if (name == Func.GetResource("RealtimeFund.Title.k12", "入金金额").ToString())
            {
                // Example: a name equal to the k12 title with bVisibility false sets Deposit to
                // Collapsed and leaves every other field as it was.
                realtimeFundView.Deposit.Visibility = visibility;
            }
            else if (name == Func.GetResource("RealtimeFund.Title.k13", "出金金额").ToString())
            {
                realtimeFundView.Withdraw.Visibility = visibility;
            }
            else if (name == Func.GetResource("RealtimeFund.Title.k14", "可用资金").ToString())
            {
                realtimeFundView.ExcessEquity.Visibility = visibility;
            }
            else if (name == Func.GetResource("RealtimeFund.Title.k15", "动态权益").ToString())
            {
                realtimeFundView.TotalEquity.Visibility = visibility;
            }
            else if (name == Func.GetResource("RealtimeFund.Title.k16", "风险度1(%)").ToString())
            {
                realtimeFundView.Risk.Visibility = visibility;
            }
            else if (name == Func.GetResource("RealtimeFund.Title.k17", "市值权益").ToString())
            {
                realtimeFundView.MarketPremium.Visibility = visibility;
            }
            else if (name == Func.GetResource("RealtimeFund.Title.k18", "市值盈亏").ToString())
            {
                realtimeFundView.GrossOptionPL.Visibility = visibility;
            }
            else if (name == Func.GetResource("RealtimeFund.Title.k19", "期权市值").ToString())
            {
                realtimeFundView.OptionNetMarketValue.Visibility = visibility;
            }
            else if (name == Func.GetResource("RealtimeFund.Title.k20", "冻结资金").ToString())
            {
                // FrozenCash is the last branch; a title reaching this point unmatched leaves the
                // view unchanged.
                realtimeFundView.FrozenCash.Visibility = visibility;
            }
        }
    }
}
