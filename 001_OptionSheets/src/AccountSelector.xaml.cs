/*
 * Tracks which trading account the option sheet works with, driven by an account combo box.
 * Picking an item stores its tagged account in MainControl's static m_trade_account, refreshes
 * positions, narrows the report list to that account or its group, and sends silent framework
 * messages for margin and the hot underlying. Clicking the combo while it is empty instead asks
 * the host to show its main window, centred on the current one.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace OptionSheets
{
    public partial class AccountSelector
    {
        /// <summary>
        /// Holds the most recently constructed selector; each new instance overwrites it.
        /// </summary>
        public static AccountSelector self;

        public AccountSelector()
        {
            InitializeComponent();
            self = this;
        }

        /// <summary>
        /// Three cases: no selection shows the not-logged-in text and clears the account; an item
        /// with a Tag makes that account current; an item without one clears it. Every case
        /// refilters the report and requests a margin update, and all end with the underlying
        /// message below.
        /// </summary>
        private void comboBox_account_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (comboBox_account.SelectedItem != null)
            {
                text_notLogin.Visibility = Visibility.Collapsed;
                System.Windows.Controls.ComboBoxItem comboboxItem = comboBox_account.SelectedItem as System.Windows.Controls.ComboBoxItem;
                if (comboboxItem != null && comboboxItem.Tag != null)
                {
                    TCTradeWrapperAPILib.ADIAccount account = comboboxItem.Tag as TCTradeWrapperAPILib.ADIAccount;
                    MainControl.m_trade_account = account;
                    MainControl.self.UpdatePositionData();
                    FilterReport();
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Silent, null, "OptionSheets_UpdateMarginData");
                    // One-shot flag: the first account chosen after it is raised goes to every
                    // open fast order window, then it is lowered so later picks leave those
                    // windows alone.
                    if (MainControl.self.needSetFastOrderWindowAccount)
                    {
                        MainControl.self.needSetFastOrderWindowAccount = false;
                        // ToList copies the windows first, so the loop is unaffected if the
                        // dictionary changes while accounts are switched.
                        foreach (FastOrderBox.FastOrderBoxMainWindow orderWin in MainControl.dict_orderWin.Values.ToList())
                        {
                            orderWin.ChangeAccount(account.Account, account.BrokerID);
                        }
                    }
                }
                else
                {
                    MainControl.m_trade_account = null;
                    FilterReport();
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Silent, null, "OptionSheets_UpdateMarginData");
                }
            }
            else
            {
                text_notLogin.Visibility = Visibility.Visible;
                MainControl.m_trade_account = null;
                FilterReport();
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Silent, null, "OptionSheets_UpdateMarginData");
            }
            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Silent, null, "OptionSheets_ChangeUnderlyingHot");
        }

        /// <summary>
        /// Builds the "BrokerID-Account" keys the report should show and passes them to
        /// UserControl3.self when it exists; with no account the list stays empty. A grouped
        /// account expands to its members: entry "B1:A1" splits on ':' into "B1-A1". An entry
        /// without ':' makes arr[1] throw, the catch logs it and no list is sent.
        /// </summary>
        private void FilterReport()
        {
            try
            {
                List<string> accountList = new List<string>();
                if (MainControl.m_trade_account != null)
                {
                    string accountKey = MainControl.m_trade_account.BrokerID + "-" + MainControl.m_trade_account.Account;
                    if (MainControl.accountGroupDetail.ContainsKey(accountKey))
                    {
                        foreach (var accountDetail in MainControl.accountGroupDetail[accountKey])
                        {
                            var arr = accountDetail.Split(new char[] { ':' });
                            accountList.Add(arr[0] + "-" + arr[1]);
                        }
                    }
                    else
                    {
                        accountList.Add(accountKey);
                    }
                }
                if (UserControl3.self != null)
                {
                    UserControl3.self.UpdateListByAccount(accountList);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// With no accounts loaded, the click is marked handled so the empty dropdown never opens,
        /// and the host is asked to show its main window instead.
        /// </summary>
        private void comboBox_account_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (comboBox_account.Items.Count == 0)
                {
                    e.Handled = true;
                    string showMainInfo = "";
                    string appManager = Func.GetAppGlobalPermanentData("NewAppManager", "0", false).ToString();
                    // NewAppManager "1" or "2" adds ",1"; any other value, including the default
                    // "0", sends "3" alone.
                    if (appManager == "1" || appManager == "2")
                    {
                        showMainInfo = "3,1";
                    }
                    else
                    {
                        showMainInfo = "3";
                    }
                    // Appends the main window's centre as "x,y": Left 100, ActualWidth 800, Top
                    // 50, ActualHeight 600 give "3 500,350".
                    showMainInfo = showMainInfo + " " + (System.Windows.Application.Current.MainWindow.Left + System.Windows.Application.Current.MainWindow.ActualWidth / 2) + "," + (System.Windows.Application.Current.MainWindow.Top + System.Windows.Application.Current.MainWindow.ActualHeight / 2);
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Attention, showMainInfo, "I4_ShowMainWindow");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
