/*
 * Dialog for choosing one trading account per exchange and product slot: stock (S), futures (F),
 * options (O), or futures/options (FO), thirteen slots in all. Each choice is stored in the
 * ACCOUNT group of the shared settings file as BrokerId-AccountId. On load, the dialog walks
 * Common.list_tradingAccount, adds each account to every slot list whose letter appears in its
 * AccountType, and preselects the entry that matches the saved value. OK writes all thirteen slots
 * and then broadcasts a StrategySetting.UpdateAccount message. Cancel and the template's close
 * button only set DialogResult to false. The view model comes from the XAML DataContext, not from
 * the constructor argument.
 */
using I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
using StrategySetting;
using StrategySetting.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace StrategySetting.Views
{
    /// <summary>
    /// AccountSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AccountSettingWindow : Window
    {
        /// <summary>
        /// Strategy view model passed in by the code that opens this dialog.
        /// </summary>
        StrategySettingViewModel parent_viewModel;
        /// <summary>
        /// Taken from the DataContext declared in XAML; SetTradingAccount needs it to be an
        /// AccountSettingWindowViewModel, not null.
        /// </summary>
        AccountSettingWindowViewModel viewModel;
        public AccountSettingWindow(StrategySettingViewModel p_viewModel)
        {
            InitializeComponent();
            parent_viewModel = p_viewModel;
            this.viewModel = this.DataContext as AccountSettingWindowViewModel;
            // With the dark theme active, the BlackWindow style is applied before the template
            // hookup below.
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }
            // Called here so the template's close button, if the template has one, is wired to the
            // cancel handler.
            OnApplyTemplate();
        }
        /// <summary>
        /// An account can land in several lists because each check tests for a single letter. For
        /// example, an AccountType containing both F and O goes into 11 lists: SSE.FO, SZSE.FO,
        /// five F lists and four O lists. None of these is an S list.
        /// </summary>
        void SetTradingAccount()
        {
            foreach(TradingAccount tradingAccount in Common.list_tradingAccount)
            {
                string displayName = tradingAccount.DisplayName;
                // A fresh ComboBoxItem is built for each list, because one WPF element can sit in
                // only one items control at a time.
                ComboBoxItem item = null;
                // Contains is a substring test, so an AccountType such as "SF" counts as both
                // stock and futures.
                if (tradingAccount.AccountType.Contains("S"))
                {
                    item = new ComboBoxItem();
                    item.Tag = tradingAccount;
                    item.Content = displayName;
                    viewModel.ListTradingAccount_SSE_S.Add(item);
                    // The saved value is reread from the file for each account that qualifies. It
                    // has the BrokerId-AccountId form that btn_ok_Click writes, and an empty saved
                    // value never selects anything.
                    string sav = TCoreAPI.Util.ReadString("ACCOUNT", "SSE.S", "", Common.file);
                    if ((!string.IsNullOrEmpty(sav)) && tradingAccount.BrokerId + "-" + tradingAccount.AccountId == sav)
                    {
                        // The matching item was just appended, so its index is Count-1; if two
                        // accounts produce the same key, the later one stays selected.
                        this.comboBox_sse_s.SelectedIndex = viewModel.ListTradingAccount_SSE_S.Count - 1;
                    }
                }
                // FO slots accept an account that has either the F or the O letter.
                if (tradingAccount.AccountType.Contains("F") || tradingAccount.AccountType.Contains("O"))
                {
                    item = new ComboBoxItem();
                    item.Tag = tradingAccount;
                    item.Content = displayName;
                    viewModel.ListTradingAccount_SSE_FO.Add(item);
                    string sav = TCoreAPI.Util.ReadString("ACCOUNT", "SSE.FO", "", Common.file);
                    if ((!string.IsNullOrEmpty(sav)) && tradingAccount.BrokerId + "-" + tradingAccount.AccountId == sav)
                    {
                        this.comboBox_sse_fo.SelectedIndex = viewModel.ListTradingAccount_SSE_FO.Count - 1;
                    }
                }
                if (tradingAccount.AccountType.Contains("F"))
                {
                    item = new ComboBoxItem();
                    item.Tag = tradingAccount;
                    item.Content = displayName;
                    viewModel.ListTradingAccount_CFFEX_F.Add(item);
                    string sav = TCoreAPI.Util.ReadString("ACCOUNT", "CFFEX.F", "", Common.file);
                    if ((!string.IsNullOrEmpty(sav)) && tradingAccount.BrokerId + "-" + tradingAccount.AccountId == sav)
                    {
                        this.comboBox_cffex_f.SelectedIndex = viewModel.ListTradingAccount_CFFEX_F.Count - 1;
                    }
                }
                if (tradingAccount.AccountType.Contains("O"))
                {
                    item = new ComboBoxItem();
                    item.Tag = tradingAccount;
                    item.Content = displayName;
                    viewModel.ListTradingAccount_CFFEX_O.Add(item);
                    string sav = TCoreAPI.Util.ReadString("ACCOUNT", "CFFEX.O", "", Common.file);
                    if ((!string.IsNullOrEmpty(sav)) && tradingAccount.BrokerId + "-" + tradingAccount.AccountId == sav)
                    {
                        this.comboBox_cffex_o.SelectedIndex = viewModel.ListTradingAccount_CFFEX_O.Count - 1;
                    }
                }
                if (tradingAccount.AccountType.Contains("S"))
                {
                    item = new ComboBoxItem();
                    item.Tag = tradingAccount;
                    item.Content = displayName;
                    viewModel.ListTradingAccount_SZSE_S.Add(item);
                    string sav = TCoreAPI.Util.ReadString("ACCOUNT", "SZSE.S", "", Common.file);
                    if ((!string.IsNullOrEmpty(sav)) && tradingAccount.BrokerId + "-" + tradingAccount.AccountId == sav)
                    {
                        this.comboBox_szse_s.SelectedIndex = viewModel.ListTradingAccount_SZSE_S.Count - 1;
                    }
                }
                if (tradingAccount.AccountType.Contains("F") || tradingAccount.AccountType.Contains("O"))
                {
                    item = new ComboBoxItem();
                    item.Tag = tradingAccount;
                    item.Content = displayName;
                    viewModel.ListTradingAccount_SZSE_FO.Add(item);
                    string sav = TCoreAPI.Util.ReadString("ACCOUNT", "SZSE.FO", "", Common.file);
                    if ((!string.IsNullOrEmpty(sav)) && tradingAccount.BrokerId + "-" + tradingAccount.AccountId == sav)
                    {
                        this.comboBox_szse_fo.SelectedIndex = viewModel.ListTradingAccount_SZSE_FO.Count - 1;
                    }
                }
                if (tradingAccount.AccountType.Contains("F"))
                {
                    item = new ComboBoxItem();
                    item.Tag = tradingAccount;
                    item.Content = displayName;
                    viewModel.ListTradingAccount_SHFE_F.Add(item);
                    string sav = TCoreAPI.Util.ReadString("ACCOUNT", "SHFE.F", "", Common.file);
                    if ((!string.IsNullOrEmpty(sav)) && tradingAccount.BrokerId + "-" + tradingAccount.AccountId == sav)
                    {
                        this.comboBox_shfe_f.SelectedIndex = viewModel.ListTradingAccount_SHFE_F.Count - 1;
                    }
                }
                if (tradingAccount.AccountType.Contains("O"))
                {
                    item = new ComboBoxItem();
                    item.Tag = tradingAccount;
                    item.Content = displayName;
                    viewModel.ListTradingAccount_SHFE_O.Add(item);
                    string sav = TCoreAPI.Util.ReadString("ACCOUNT", "SHFE.O", "", Common.file);
                    if ((!string.IsNullOrEmpty(sav)) && tradingAccount.BrokerId + "-" + tradingAccount.AccountId == sav)
                    {
                        this.comboBox_shfe_o.SelectedIndex = viewModel.ListTradingAccount_SHFE_O.Count - 1;
                    }
                }
                if (tradingAccount.AccountType.Contains("F"))
                {
                    item = new ComboBoxItem();
                    item.Tag = tradingAccount;
                    item.Content = displayName;
                    viewModel.ListTradingAccount_DCE_F.Add(item);
                    string sav = TCoreAPI.Util.ReadString("ACCOUNT", "DCE.F", "", Common.file);
                    if ((!string.IsNullOrEmpty(sav)) && tradingAccount.BrokerId + "-" + tradingAccount.AccountId == sav)
                    {
                        this.comboBox_dce_f.SelectedIndex = viewModel.ListTradingAccount_DCE_F.Count - 1;
                    }
                }
                if (tradingAccount.AccountType.Contains("O"))
                {
                    item = new ComboBoxItem();
                    item.Tag = tradingAccount;
                    item.Content = displayName;
                    viewModel.ListTradingAccount_DCE_O.Add(item);
                    string sav = TCoreAPI.Util.ReadString("ACCOUNT", "DCE.O", "", Common.file);
                    if ((!string.IsNullOrEmpty(sav)) && tradingAccount.BrokerId + "-" + tradingAccount.AccountId == sav)
                    {
                        this.comboBox_dce_o.SelectedIndex = viewModel.ListTradingAccount_DCE_O.Count - 1;
                    }
                }
                if (tradingAccount.AccountType.Contains("F"))
                {
                    item = new ComboBoxItem();
                    item.Tag = tradingAccount;
                    item.Content = displayName;
                    viewModel.ListTradingAccount_CZCE_F.Add(item);
                    string sav = TCoreAPI.Util.ReadString("ACCOUNT", "CZCE.F", "", Common.file);
                    if ((!string.IsNullOrEmpty(sav)) && tradingAccount.BrokerId + "-" + tradingAccount.AccountId == sav)
                    {
                        this.comboBox_czce_f.SelectedIndex = viewModel.ListTradingAccount_CZCE_F.Count - 1;
                    }
                }
                if (tradingAccount.AccountType.Contains("O"))
                {
                    item = new ComboBoxItem();
                    item.Tag = tradingAccount;
                    item.Content = displayName;
                    viewModel.ListTradingAccount_CZCE_O.Add(item);
                    string sav = TCoreAPI.Util.ReadString("ACCOUNT", "CZCE.O", "", Common.file);
                    if ((!string.IsNullOrEmpty(sav)) && tradingAccount.BrokerId + "-" + tradingAccount.AccountId == sav)
                    {
                        this.comboBox_czce_o.SelectedIndex = viewModel.ListTradingAccount_CZCE_O.Count - 1;
                    }
                }
                if (tradingAccount.AccountType.Contains("F"))
                {
                    item = new ComboBoxItem();
                    item.Tag = tradingAccount;
                    item.Content = displayName;
                    viewModel.ListTradingAccount_INE_F.Add(item);
                    string sav = TCoreAPI.Util.ReadString("ACCOUNT", "INE.F", "", Common.file);
                    if ((!string.IsNullOrEmpty(sav)) && tradingAccount.BrokerId + "-" + tradingAccount.AccountId == sav)
                    {
                        this.comboBox_ine_f.SelectedIndex = viewModel.ListTradingAccount_INE_F.Count - 1;
                    }
                }

            }
        }
        /// <summary>
        /// Setting DialogResult closes a modal dialog, but the handler keeps running, so the writes
        /// below still happen after the close.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            // A slot with no selection is written as an empty string, which clears any earlier
            // choice. The Tag cast relies on SetTradingAccount having stored a TradingAccount in
            // every item.
            TCoreAPI.Util.WriteString("ACCOUNT", "SSE.S", this.comboBox_sse_s.SelectedItem == null ? "" : ((TradingAccount)((ComboBoxItem)this.comboBox_sse_s.SelectedItem).Tag).BrokerId + "-" + ((TradingAccount)((ComboBoxItem)this.comboBox_sse_s.SelectedItem).Tag).AccountId, Common.file);
            TCoreAPI.Util.WriteString("ACCOUNT", "SSE.FO", this.comboBox_sse_fo.SelectedItem == null ? "" : ((TradingAccount)((ComboBoxItem)this.comboBox_sse_fo.SelectedItem).Tag).BrokerId + "-" + ((TradingAccount)((ComboBoxItem)this.comboBox_sse_fo.SelectedItem).Tag).AccountId, Common.file);
            TCoreAPI.Util.WriteString("ACCOUNT", "CFFEX.F", this.comboBox_cffex_f.SelectedItem == null ? "" : ((TradingAccount)((ComboBoxItem)this.comboBox_cffex_f.SelectedItem).Tag).BrokerId + "-" + ((TradingAccount)((ComboBoxItem)this.comboBox_cffex_f.SelectedItem).Tag).AccountId, Common.file);
            TCoreAPI.Util.WriteString("ACCOUNT", "CFFEX.O", this.comboBox_cffex_o.SelectedItem == null ? "" : ((TradingAccount)((ComboBoxItem)this.comboBox_cffex_o.SelectedItem).Tag).BrokerId + "-" + ((TradingAccount)((ComboBoxItem)this.comboBox_cffex_o.SelectedItem).Tag).AccountId, Common.file);
            TCoreAPI.Util.WriteString("ACCOUNT", "SZSE.S", this.comboBox_szse_s.SelectedItem == null ? "" : ((TradingAccount)((ComboBoxItem)this.comboBox_szse_s.SelectedItem).Tag).BrokerId + "-" + ((TradingAccount)((ComboBoxItem)this.comboBox_szse_s.SelectedItem).Tag).AccountId, Common.file);
            TCoreAPI.Util.WriteString("ACCOUNT", "SZSE.FO", this.comboBox_szse_fo.SelectedItem == null ? "" : ((TradingAccount)((ComboBoxItem)this.comboBox_szse_fo.SelectedItem).Tag).BrokerId + "-" + ((TradingAccount)((ComboBoxItem)this.comboBox_szse_fo.SelectedItem).Tag).AccountId, Common.file);
            TCoreAPI.Util.WriteString("ACCOUNT", "SHFE.F", this.comboBox_shfe_f.SelectedItem == null ? "" : ((TradingAccount)((ComboBoxItem)this.comboBox_shfe_f.SelectedItem).Tag).BrokerId + "-" + ((TradingAccount)((ComboBoxItem)this.comboBox_shfe_f.SelectedItem).Tag).AccountId, Common.file);
            TCoreAPI.Util.WriteString("ACCOUNT", "SHFE.O", this.comboBox_shfe_o.SelectedItem == null ? "" : ((TradingAccount)((ComboBoxItem)this.comboBox_shfe_o.SelectedItem).Tag).BrokerId + "-" + ((TradingAccount)((ComboBoxItem)this.comboBox_shfe_o.SelectedItem).Tag).AccountId, Common.file);
            TCoreAPI.Util.WriteString("ACCOUNT", "DCE.F", this.comboBox_dce_f.SelectedItem == null ? "" : ((TradingAccount)((ComboBoxItem)this.comboBox_dce_f.SelectedItem).Tag).BrokerId + "-" + ((TradingAccount)((ComboBoxItem)this.comboBox_dce_f.SelectedItem).Tag).AccountId, Common.file);
            TCoreAPI.Util.WriteString("ACCOUNT", "DCE.O", this.comboBox_dce_o.SelectedItem == null ? "" : ((TradingAccount)((ComboBoxItem)this.comboBox_dce_o.SelectedItem).Tag).BrokerId + "-" + ((TradingAccount)((ComboBoxItem)this.comboBox_dce_o.SelectedItem).Tag).AccountId, Common.file);
            TCoreAPI.Util.WriteString("ACCOUNT", "CZCE.F", this.comboBox_czce_f.SelectedItem == null ? "" : ((TradingAccount)((ComboBoxItem)this.comboBox_czce_f.SelectedItem).Tag).BrokerId + "-" + ((TradingAccount)((ComboBoxItem)this.comboBox_czce_f.SelectedItem).Tag).AccountId, Common.file);
            TCoreAPI.Util.WriteString("ACCOUNT", "CZCE.O", this.comboBox_czce_o.SelectedItem == null ? "" : ((TradingAccount)((ComboBoxItem)this.comboBox_czce_o.SelectedItem).Tag).BrokerId + "-" + ((TradingAccount)((ComboBoxItem)this.comboBox_czce_o.SelectedItem).Tag).AccountId, Common.file);
            TCoreAPI.Util.WriteString("ACCOUNT", "INE.F", this.comboBox_ine_f.SelectedItem == null ? "" : ((TradingAccount)((ComboBoxItem)this.comboBox_ine_f.SelectedItem).Tag).BrokerId + "-" + ((TradingAccount)((ComboBoxItem)this.comboBox_ine_f.SelectedItem).Tag).AccountId, Common.file);

            // Broadcast only after all thirteen slots are written, so a listener that rereads the
            // file sees the new values.
            Func.SendMessage(this, I4Framework.Define.MessageType.ContentRecevie, null, "StrategySetting.UpdateAccount");
        }

        /// <summary>
        /// Cancel writes nothing to the file and sends no message.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        /// <summary>
        /// Routes the template's PART_Close button to the cancel handler, so closing by that button
        /// also leaves DialogResult false and saves nothing.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button button_Close = this.GetTemplateChild("PART_Close") as Button;
            if (button_Close != null)
            {
                button_Close.Click += new RoutedEventHandler(this.btn_cancel_Click);
            }
        }

        /// <summary>
        /// The slot lists and their saved selections are filled when the window raises Loaded, not
        /// in the constructor.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetTradingAccount();
        }
    }
}
