/*
 * Lets the user pick one trade account in a modal window. On Loaded it builds one checkbox per
 * distinct broker-group-and-account pair read from `TradeAccount.hash_trade_account`. Clicking a
 * checkbox copies its tag and label into the two public fields and unchecks all the others, so at
 * most one box is checked. The OK, cancel and close buttons and the Escape key only set
 * `DialogResult`, which closes a window shown with `ShowDialog`. The caller reads
 * `select_broker_acc` and `select_account_name` after the dialog returns true.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace APPManager.SystemManager
{
    /// <summary>
    /// 選擇交易提醒帳號視窗
    /// </summary>
    public partial class SelectTradeAlertAccountWindow : Window
    {
        /// <summary>
        /// Holds the "broker group-account" key of the checked box. It is empty when no box is
        /// checked.
        /// </summary>
        public string select_broker_acc = "";
        /// <summary>
        /// Holds the full label text of the checked box, for example "A1 (Name) (Stock/Future)".
        /// </summary>
        public string select_account_name = "";

        /// <summary>
        /// 建構子
        /// </summary>
        public SelectTradeAlertAccountWindow()
        {
            InitializeComponent();

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }

            this.OnApplyTemplate();

            this.Loaded += SelectTradeAlertAccountWindow_Loaded;

            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);
        }

        /// <summary>
        /// 按下取消按鈕
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// 按下確定按鈕
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // OK returns true even when nothing is checked, in which case the caller receives two
            // empty strings.
            this.DialogResult = true;
        }

        /// <summary>
        /// 啟動視窗時
        /// </summary>
        private void SelectTradeAlertAccountWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> acc = new List<string>();
                // Each key maps to a list of comma-separated account records. The same account can
                // appear under more than one group, which is why duplicates are filtered below.
                foreach (string trade_group in TradeAccount.hash_trade_account.Keys.Cast<string>().ToList())
                {
                    foreach (string trade_broker_acc in ((List<string>)TradeAccount.hash_trade_account[trade_group]).ToList())
                    {
                        // A record needs at least five fields in the order account, name, rights,
                        // version, broker id. Fewer fields throw, and the catch below then stops
                        // building the rest of the list.
                        string[] data = trade_broker_acc.Split(',');
                        string account = data[0];
                        string account_name = data[1];
                        string account_rights = data[2];
                        string account_version = data[3];
                        string account_brokerid = data[4];

                        // The regex appends "/" after every character, so "SF" becomes "S/F/". The
                        // trailing slash is then cut to give "S/F", and each letter is replaced
                        // with its localized name, giving for example "Stock/Future".
                        string rights = System.Text.RegularExpressions.Regex.Replace(account_rights, ".{1}", "$0/").Trim();
                        rights = rights.Substring(0, rights.Length - 1);
                        rights = rights.Replace("S", Func.GetResource("SM.k118.S", "Stock").ToString());
                        rights = rights.Replace("F", Func.GetResource("SM.k118.F", "Future").ToString());
                        rights = rights.Replace("O", Func.GetResource("SM.k118.O", "Option").ToString());
                        // The key joins the broker group and the account number. An account
                        // repeated under several trade groups therefore gets one box, while the
                        // same number under different broker groups gets separate boxes.
                        string broker_account = MainContent.TradeAccountAPI.GetBrokerGroup(account_brokerid) + "-" + account;
                        if (!acc.Contains(broker_account))
                        {
                            CheckBox checkBox = new CheckBox();
                            TextBlock textBlock = new TextBlock();
                            textBlock.Text = account + " (" + account_name + ") (" + rights + ")";
                            checkBox.Margin = new Thickness(5, 2, 5, 2);
                            checkBox.Content = textBlock;
                            // `checkBox_Click` reads the Tag back as the selected key.
                            checkBox.Tag = broker_account;
                            checkBox.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            checkBox.Click += checkBox_Click;
                            stackPanel.Children.Add(checkBox);

                            acc.Add(broker_account);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Check 按下時
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both fields are cleared first, so unchecking the currently checked box leaves no
                // selection.
                select_broker_acc = "";
                select_account_name = "";
                CheckBox checkBox = sender as CheckBox;
                if (checkBox.IsChecked == true)
                {
                    select_broker_acc = checkBox.Tag.ToString();

                    TextBlock textBlock = checkBox.Content as TextBlock;
                    select_account_name = textBlock.Text;

                    // Setting `IsChecked` in code does not raise `Click`, so unchecking the other
                    // boxes does not re-enter this handler.
                    foreach (CheckBox ch in stackPanel.Children)
                    {
                        if (ch != checkBox)
                            ch.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// ApplyTemplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button cmdClose = this.GetTemplateChild("PART_Close") as Button;
            if (cmdClose != null)
                cmdClose.Click += btn_close_Click;

            Border titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (titlebar != null)
                titlebar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
        }

        /// <summary>
        /// 按下關閉按鈕
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // The template close button gives the same false result as cancel.
            this.DialogResult = false;
        }

        /// <summary>
        /// bdr_MouseLeftButtonDown
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 鍵盤按下時
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // The handler ignores its arguments, so nulls are passed.
                btn_close_Click(null, null);
            }
        }
    }
}
