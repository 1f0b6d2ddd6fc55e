/*
 * Presents the cash and margin figures of one selected trading account as display strings, arrow
 * visibilities and brushes for WPF binding. SetServiceEvents takes the order service and global
 * setting from RealtimeFundModule and subscribes to OnBalanceMargin. OnAccountUpdate fills the
 * account list from that service, and ChangeTradingAccount copies the chosen account's broker and
 * account ids into _BrokerID and _AccountId. GetRealtimeFundData and SearchRealtimeFund query the
 * margin for those ids, and both the query callback and the pushed event feed
 * ShowRealtimeFundData, which formats every figure. Queries need SetServiceEvents to have run
 * first, because the constructor stores nothing.
 */
using System;
using System.Collections.Generic;
using Prism.Commands;
using Prism.Mvvm;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using I4Framework;
using System.ComponentModel;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services;
using System.Diagnostics;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows;

namespace RealtimeFund.ViewModels
{
    public class RealtimeFundViewModel : BindableBase
    {
        /// <summary>
        /// The injected service is not kept, so _orderServices stays null until SetServiceEvents
        /// copies RealtimeFundModule._orderService.
        /// </summary>
        public RealtimeFundViewModel(IOrderService orderServices)
        {
            
        }

        /// <summary>
        /// This is compared with the integer value of each pushed record's MarginDataType, so only
        /// records of the current mode are shown, and ShowRealtimeFundData uses it to choose
        /// between Risk and RiskRate.
        /// </summary>
        public int _Mode = 0; //0:Realtime 1:Query
        
        #region Variable

        /// <summary>
        /// True while OnBalanceMargin is subscribed. OnBalanceMargin and ClearShowRealtimeFundData
        /// check it so that UnSetServiceEvents runs only after a subscription was made.
        /// </summary>
        public bool _IsSetServiceEvents = false;

        /// <summary>
        /// Set in SetServiceEvents and used by every margin query, so it is null before that call.
        /// </summary>
        private IOrderService _orderServices;

        /// <summary>
        /// Set in SetServiceEvents and may stay null, in which case ShowRealtimeFundData keeps the
        /// plain "N" format.
        /// </summary>
        private IGobalSetting _gobalSetting;

        /// <summary>
        /// Combo box items whose Tag holds a TradingAccount and whose Content holds its display
        /// name. OnAccountUpdate replaces the whole collection.
        /// </summary>
        private ObservableCollection<ComboBoxItem> _listAccount;
        public ObservableCollection<ComboBoxItem> ListAccount
        {
            get { return _listAccount; }
            set
            {
                if (_listAccount == value) return;
                SetProperty(ref _listAccount, value);
            }
        }

        private TradingAccount _SelectTradingAccount;
        public TradingAccount SelectTradingAccount
        {
            get { return _SelectTradingAccount; }
            set
            {
                if (_SelectTradingAccount == value) return;
                SetProperty(ref _SelectTradingAccount, value);
            }
        }

        /// <summary>
        /// A value of -1 means no selection. Setting the index also sets SelectTradingAccount from
        /// the Tag of the item at that index, so any non-negative value must be below
        /// ListAccount.Count. It does not change _BrokerID or _AccountId; only ChangeTradingAccount
        /// copies those.
        /// </summary>
        private int _selectAccountIndex = -1;
        public int SelectAccountIndex
        {
            get { return _selectAccountIndex; }
            set
            {
                if (_selectAccountIndex == value) return;
                SetProperty(ref _selectAccountIndex, value);

                if (SelectAccountIndex >= 0)
                {
                    // For example, index 1 on a two-item list selects the second item's account,
                    // and an item whose Tag is not a TradingAccount yields null.
                    ComboBoxItem item = this.ListAccount[this.SelectAccountIndex] as ComboBoxItem;
                    this.SelectTradingAccount = item.Tag as TradingAccount;
                }
                else
                {
                    this.SelectTradingAccount = null;
                }
            }
        }


        /// <summary>
        /// These strings are bound by the view. ShowRealtimeFundData fills them with formatted
        /// numbers or raw text, and ClearShowRealtimeFundData resets them to "-".
        /// </summary>
        private string _strEndingBalance = "";
        public string strEndingBalance
        {
            get { return _strEndingBalance; }
            set
            {
                SetProperty(ref _strEndingBalance, value);
            }
        }

        private string _strGrossPL;
        public string strGrossPL
        {
            get { return _strGrossPL; }
            set
            {
                SetProperty(ref _strGrossPL, value);
            }
        }

        private string _strOpenTradeEquity;
        public string strOpenTradeEquity
        {
            get { return _strOpenTradeEquity; }
            set
            {
                SetProperty(ref _strOpenTradeEquity, value);
            }
        }

        private string _strCommissions;
        public string strCommissions
        {
            get { return _strCommissions; }
            set
            {
                SetProperty(ref _strCommissions, value);
            }
        }

        private string _strFrozenCommission;
        public string strFrozenCommission
        {
            get { return _strFrozenCommission; }
            set
            {
                SetProperty(ref _strFrozenCommission, value);
            }
        }

        private string _strOptionPremium;
        public string strOptionPremium
        {
            get { return _strOptionPremium; }
            set
            {
                SetProperty(ref _strOptionPremium, value);
            }
        }

        private string _strCurrMargin;
        public string strCurrMargin
        {
            get { return _strCurrMargin; }
            set
            {
                SetProperty(ref _strCurrMargin, value);
            }
        }

        private string _strFrozenMargin;
        public string strFrozenMargin
        {
            get { return _strFrozenMargin; }
            set
            {
                SetProperty(ref _strFrozenMargin, value);
            }
        }

        private string _strDeposit;
        public string strDeposit
        {
            get { return _strDeposit; }
            set
            {
                SetProperty(ref _strDeposit, value);
            }
        }

        private string _strWithdraw;
        public string strWithdraw
        {
            get { return _strWithdraw; }
            set
            {
                SetProperty(ref _strWithdraw, value);
            }
        }

        private string _strExcessEquity;
        public string strExcessEquity
        {
            get { return _strExcessEquity; }
            set
            {
                SetProperty(ref _strExcessEquity, value);
            }
        }

        private string _strTotalEquity;
        public string strTotalEquity
        {
            get { return _strTotalEquity; }
            set
            {
                SetProperty(ref _strTotalEquity, value);
            }
        }

        private string _strRisk;
        public string strRisk
        {
            get { return _strRisk; }
            set
            {
                SetProperty(ref _strRisk, value);
            }
        }

        private string _strMarketPremium;
        public string strMarketPremium
        {
            get { return _strMarketPremium; }
            set
            {
                SetProperty(ref _strMarketPremium, value);
            }
        }

        private string _strGrossOptionPL;
        public string strGrossOptionPL
        {
            get { return _strGrossOptionPL; }
            set
            {
                SetProperty(ref _strGrossOptionPL, value);
            }
        }

        private string _strOptionNetMarketValue;
        public string strOptionNetMarketValue
        {
            get { return _strOptionNetMarketValue; }
            set
            {
                SetProperty(ref _strOptionNetMarketValue, value);
            }
        }

        private string _strFrozenCash;
        public string strFrozenCash
        {
            get { return _strFrozenCash; }
            set
            {
                SetProperty(ref _strFrozenCash, value);
            }
        }


        /// <summary>
        /// These are the up and down arrows for open trade equity, and at most one of them is
        /// Visible. The choice follows the sign of the parsed value, and both are Collapsed for
        /// zero or for text that does not parse.
        /// </summary>
        private Visibility _vbShowOpenTradeEquityUpPath;
        public Visibility vbShowOpenTradeEquityUpPath
        {
            get { return _vbShowOpenTradeEquityUpPath; }
            set
            {
                SetProperty(ref _vbShowOpenTradeEquityUpPath, value);
            }
        }

        private Visibility _vbShowOpenTradeEquityDownpPath;
        public Visibility vbShowOpenTradeEquityDownPath
        {
            get { return _vbShowOpenTradeEquityDownpPath; }
            set
            {
                SetProperty(ref _vbShowOpenTradeEquityDownpPath, value);
            }
        }

        /// <summary>
        /// The brush is looked up from the OM_FG_Up, OM_FG_Down or OM_FG_Par resource. The as cast
        /// leaves it null when the resource is not a SolidColorBrush.
        /// </summary>
        private Brush _bsOpenTradeEquityFGColor;
        public Brush bsOpenTradeEquityFGColor
        {
            get { return _bsOpenTradeEquityFGColor; }
            set
            {
                SetProperty(ref _bsOpenTradeEquityFGColor, value);
            }
        }

        /// <summary>
        /// These total equity arrows follow the same sign rules as the open trade equity pair.
        /// </summary>
        private Visibility _vbShowTotalEquityUpPath;
        public Visibility vbShowTotalEquityUpPath
        {
            get { return _vbShowTotalEquityUpPath; }
            set
            {
                SetProperty(ref _vbShowTotalEquityUpPath, value);
            }
        }

        private Visibility _vbShowTotalEquityDownPathh;
        public Visibility vbShowTotalEquityDownPath
        {
            get { return _vbShowTotalEquityDownPathh; }
            set
            {
                SetProperty(ref _vbShowTotalEquityDownPathh, value);
            }
        }

        private Brush _bsTotalEquityFGColor;
        public Brush bsTotalEquityFGColor
        {
            get { return _bsTotalEquityFGColor; }
            set
            {
                SetProperty(ref _bsTotalEquityFGColor, value);
            }
        }

        /// <summary>
        /// Broker and account ids of the selected account, copied by ChangeTradingAccount. Queries
        /// are skipped while either id is empty, and pushed margins carrying other ids are ignored.
        /// </summary>
        public string _BrokerID = "";
        public string _AccountId = "";
        #endregion


        /// <summary>
        /// Connects the view model to the shared order service. It copies the service and setting,
        /// subscribes, requests a first snapshot, and only then marks itself subscribed. An
        /// exception at any step is traced and leaves _IsSetServiceEvents false.
        /// </summary>
        public void SetServiceEvents()
        {
            try
            {
                this._orderServices = RealtimeFundModule._orderService;
                this._gobalSetting = RealtimeFundModule._gobalSetting;

                RealtimeFundModule._orderService.OnBalanceMargin += OnBalanceMargin;

                // This call does nothing until an account is selected and its ids have been copied
                // by ChangeTradingAccount.
                GetRealtimeFundData();

                this._IsSetServiceEvents = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Detaches the pushed-margin handler, and clears the flag only if the removal did not
        /// throw.
        /// </summary>
        public void UnSetServiceEvents()
        {
            try
            {
                RealtimeFundModule._orderService.OnBalanceMargin -= OnBalanceMargin;
                this._IsSetServiceEvents = false;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Handles margins pushed by the order service. Records of another mode, or for another
        /// broker and account pair, are dropped. A Query-type record is shown once and then the
        /// handler unsubscribes itself, while other types leave the subscription in place.
        /// </summary>
        private void OnBalanceMargin(BalanceMargin margin, string arg2, bool isLast)
        {
            try
            {
                // For example, with _Mode 0 a record whose MarginDataType converts to 1 returns
                // here.
                if ((int)margin.MarginDataType != _Mode) return;
                // Both ids must match exactly, so while _BrokerID and _AccountId are empty only
                // records with empty ids pass.
                if (_BrokerID != margin.BrokerID || _AccountId != margin.AccountID) return;

                ShowRealtimeFundData(margin);


                if (margin.MarginDataType == Puzzle.Predefine.Domains.Services.Order.MarginDataType.Query && _IsSetServiceEvents)
                {
                    UnSetServiceEvents();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Requests the current margin for the copied ids and sends the reply to OnQueryCompleted.
        /// Unlike GetRealtimeFundData, it makes no selection or empty-id check and has no catch.
        /// </summary>
        public void SearchRealtimeFund()
        {
            _orderServices.QueryMargin(_BrokerID, _AccountId, "", OnQueryCompleted);
        }

        /// <summary>
        /// Callback for QueryMargin. Exceptions thrown while formatting are traced here, so they do
        /// not propagate out of the callback.
        /// </summary>
        private void OnQueryCompleted(BalanceMargin margin)
        {
            try
            {
                ShowRealtimeFundData(margin);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Turns one BalanceMargin into the bound display values. Each string field is parsed as a
        /// decimal with the current culture and reformatted with one shared format. Text that does
        /// not parse, including null, is shown unchanged. Open trade equity and total equity also
        /// set the arrow visibility and colour from their sign.
        /// </summary>
        private void ShowRealtimeFundData(BalanceMargin margin)
        {
            // "N" uses the current culture's default number of decimal digits. A
            // MarginIsIntegerType that renders as "Integer" gives "N0", one that renders as "N2"
            // gives "N2", and any other value keeps "N". Under an en-US culture, 1234.567 becomes
            // "1,235" with N0 and "1,234.57" with N2.
            string format = "N";
            if (_gobalSetting != null)
            {
                if (_gobalSetting.MarginIsIntegerType.ToString() == "Integer")
                    format = "N0";
                else if (_gobalSetting.MarginIsIntegerType.ToString() == "N2")
                    format = "N2";
            }

            // One variable is reused for every field; each TryParse overwrites it, and its value
            // is read only after a successful parse.
            decimal tempDec = 0;
            if (decimal.TryParse(margin.EndingBalance, out tempDec))
            {
                strEndingBalance = tempDec.ToString(format);
            }
            else
            {
                strEndingBalance = margin.EndingBalance;
            }

            if (decimal.TryParse(margin.GrossPL, out tempDec))
            {
                strGrossPL = tempDec.ToString(format);
            }
            else
            {
                strGrossPL = margin.GrossPL;
            }

            // A parsed -250 shows the down arrow with OM_FG_Down, 300 shows the up arrow with
            // OM_FG_Up, and 0 shows neither arrow with OM_FG_Par.
            if (decimal.TryParse(margin.OpenTradeEquity, out tempDec))
            {
                strOpenTradeEquity = tempDec.ToString(format);
                if (tempDec == 0)
                {
                    vbShowOpenTradeEquityUpPath = Visibility.Collapsed;
                    vbShowOpenTradeEquityDownPath = Visibility.Collapsed;
                    bsOpenTradeEquityFGColor = I4Framework.Func.GetResource("OM_FG_Par") as SolidColorBrush;
                }
                else if (tempDec > 0)
                {
                    vbShowOpenTradeEquityUpPath = Visibility.Visible;
                    vbShowOpenTradeEquityDownPath = Visibility.Collapsed;
                    bsOpenTradeEquityFGColor = I4Framework.Func.GetResource("OM_FG_Up") as SolidColorBrush;
                }
                else
                {
                    vbShowOpenTradeEquityUpPath = Visibility.Collapsed;
                    vbShowOpenTradeEquityDownPath = Visibility.Visible;
                    bsOpenTradeEquityFGColor = I4Framework.Func.GetResource("OM_FG_Down") as SolidColorBrush;
                }
            }
            else
            {
                // Text that does not parse is shown as is, with both arrows hidden and the neutral
                // brush, so no arrow from an earlier record remains.
                strOpenTradeEquity = margin.OpenTradeEquity;
                vbShowOpenTradeEquityUpPath = Visibility.Collapsed;
                vbShowOpenTradeEquityDownPath = Visibility.Collapsed;
                bsOpenTradeEquityFGColor = I4Framework.Func.GetResource("OM_FG_Par") as SolidColorBrush;
            }

            if (decimal.TryParse(margin.Commissions, out tempDec))
            {
                strCommissions = tempDec.ToString(format);
            }
            else
            {
                strCommissions = margin.Commissions;
            }

            if (decimal.TryParse(margin.FrozenCommission, out tempDec))
            {
                strFrozenCommission = tempDec.ToString(format);
            }
            else
            {
                strFrozenCommission = margin.FrozenCommission;
            }

            if (decimal.TryParse(margin.OptionPremium, out tempDec))
            {
                strOptionPremium = tempDec.ToString(format);
            }
            else
            {
                strOptionPremium = margin.OptionPremium;
            }

            if (decimal.TryParse(margin.CurrMargin, out tempDec))
            {
                strCurrMargin = tempDec.ToString(format);
            }
            else
            {
                strCurrMargin = margin.CurrMargin;
            }

            if (decimal.TryParse(margin.FrozenMargin, out tempDec))
            {
                strFrozenMargin = tempDec.ToString(format);
            }
            else
            {
                strFrozenMargin = margin.FrozenMargin;
            }

            if (decimal.TryParse(margin.Deposit, out tempDec))
            {
                strDeposit = tempDec.ToString(format);
            }
            else
            {
                strDeposit = margin.Deposit;
            }

            if (decimal.TryParse(margin.Withdraw, out tempDec))
            {
                strWithdraw = tempDec.ToString(format);
            }
            else
            {
                strWithdraw = margin.Withdraw;
            }

            if (decimal.TryParse(margin.ExcessEquity, out tempDec))
            {
                strExcessEquity = tempDec.ToString(format);
            }
            else
            {
                strExcessEquity = margin.ExcessEquity;
            }

            // Total equity drives its own arrows and brush with the same sign rules as open trade
            // equity.
            if (decimal.TryParse(margin.TotalEquity, out tempDec))
            {
                strTotalEquity = tempDec.ToString(format);
                if (tempDec == 0)
                {
                    vbShowTotalEquityUpPath = Visibility.Collapsed;
                    vbShowTotalEquityDownPath = Visibility.Collapsed;
                    bsTotalEquityFGColor = I4Framework.Func.GetResource("OM_FG_Par") as SolidColorBrush;
                }
                else if(tempDec > 0)
                {
                    vbShowTotalEquityUpPath = Visibility.Visible;
                    vbShowTotalEquityDownPath = Visibility.Collapsed;
                    bsTotalEquityFGColor = I4Framework.Func.GetResource("OM_FG_Up") as SolidColorBrush;
                }
                else
                {
                    vbShowTotalEquityUpPath = Visibility.Collapsed;
                    vbShowTotalEquityDownPath = Visibility.Visible;
                    bsTotalEquityFGColor = I4Framework.Func.GetResource("OM_FG_Down") as SolidColorBrush;
                }
            }
            else
            {
                strTotalEquity = margin.TotalEquity;
                vbShowTotalEquityUpPath = Visibility.Collapsed;
                vbShowTotalEquityDownPath = Visibility.Collapsed;
                bsTotalEquityFGColor = I4Framework.Func.GetResource("OM_FG_Par") as SolidColorBrush;
            }

            // Realtime mode fills strRisk from margin.Risk, and any other mode fills the same
            // field from margin.RiskRate.
            if (_Mode == (int)MarginDataType.RealTime)
            {
                if (decimal.TryParse(margin.Risk, out tempDec))
                {
                    strRisk = tempDec.ToString(format);
                }
                else
                {
                    strRisk = margin.Risk;
                }
            }
            else
            {
                if (decimal.TryParse(margin.RiskRate, out tempDec))
                {
                    strRisk = tempDec.ToString(format);
                }
                else
                {
                    strRisk = margin.RiskRate;
                }
            }

            if (decimal.TryParse(margin.MarketPremium, out tempDec))
            {
                strMarketPremium = tempDec.ToString(format);
            }
            else
            {
                strMarketPremium = margin.MarketPremium;
            }

            if (decimal.TryParse(margin.GrossOptionPL, out tempDec))
            {
                strGrossOptionPL = tempDec.ToString(format);
            }
            else
            {
                strGrossOptionPL = margin.GrossOptionPL;
            }

            if (decimal.TryParse(margin.OptionNetMarketValue, out tempDec))
            {
                strOptionNetMarketValue = tempDec.ToString(format);
            }
            else
            {
                strOptionNetMarketValue = margin.OptionNetMarketValue;
            }

            if (decimal.TryParse(margin.FrozenCash, out tempDec))
            {
                strFrozenCash = tempDec.ToString(format);
            }
            else
            {
                strFrozenCash = margin.FrozenCash;
            }
        }

        /// <summary>
        /// Unsubscribes if needed, then resets every display string to "-", hides both arrow pairs
        /// and applies neutral brushes. OnAccountUpdate calls it when no account is available.
        /// </summary>
        public void ClearShowRealtimeFundData()
        {
            if (_IsSetServiceEvents)
            {
                UnSetServiceEvents();
            }

            strEndingBalance = "-";
            strGrossPL = "-";
            vbShowOpenTradeEquityUpPath = Visibility.Collapsed;
            vbShowOpenTradeEquityDownPath = Visibility.Collapsed;
            bsOpenTradeEquityFGColor = I4Framework.Func.GetResource("OM_FG_Par") as SolidColorBrush;
            strOpenTradeEquity = "-";
            strCommissions = "-";
            strFrozenCommission = "-";
            strOptionPremium = "-";
            strCurrMargin = "-";
            strFrozenMargin = "-";
            strDeposit = "-";
            strWithdraw = "-";
            strExcessEquity = "-";
            strTotalEquity = "-";
            vbShowTotalEquityUpPath = Visibility.Collapsed;
            vbShowTotalEquityDownPath = Visibility.Collapsed;
            bsTotalEquityFGColor = I4Framework.Func.GetResource("OM_FG_Par") as SolidColorBrush;
            strRisk = "-";
            strMarketPremium = "-";
            strGrossOptionPL = "-";
            strOptionNetMarketValue = "-";
            strFrozenCash = "-";
        }


        /// <summary>
        /// Rebuilds the account list from the order service with one entry per distinct display
        /// name. It then selects the first entry and requests its margin, or clears the display
        /// when the list is empty. Any exception is traced and leaves the list as far as it was
        /// built.
        /// </summary>
        public void OnAccountUpdate()
        {
            try
            {
                // Resetting to -1 first clears SelectTradingAccount and makes the later assignment
                // of 0 a real change. Without it, an index already at 0 would return early and
                // never read the account from the new list.
                SelectAccountIndex = -1;

                // A new instance is assigned instead of clearing the old one, so the ListAccount
                // setter raises a change notification for the bound combo box.
                ListAccount = new ObservableCollection<ComboBoxItem>(); ;
                List<TradingAccount> sources = _orderServices.GetTradingAccount();
                foreach (var value in sources)
                {
                    string displayName = value.DisplayName;

                    // Duplicates are detected by display name, so when two accounts share a name
                    // only the first one returned by GetTradingAccount is kept.
                    bool isRepeat = false;
                    foreach (ComboBoxItem item in ListAccount)
                    {
                        if (item.Content.ToString() == displayName)
                        {
                            isRepeat = true;
                            break;
                        }
                    }

                    if (!isRepeat)
                    {
                        ComboBoxItem ci = new ComboBoxItem();
                        ci.Tag = value;
                        ci.Content = displayName;
                        ListAccount.Add(ci);
                    }
                }
                if (ListAccount.Count > 0)
                {
                    SelectAccountIndex = 0;
                    // This query uses the ids already in _BrokerID and _AccountId. This method
                    // does not call ChangeTradingAccount, so those are the ids from that method's
                    // last call.
                    GetRealtimeFundData();
                }
                else
                {
                    SelectAccountIndex = -1;
                    ClearShowRealtimeFundData();
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Requests a margin snapshot only when an account is selected and both ids are non-empty,
        /// and the result arrives in OnQueryCompleted. Exceptions are traced, including the one
        /// raised when SetServiceEvents has not yet supplied the service.
        /// </summary>
        public void GetRealtimeFundData()
        {
            try
            {
                if (SelectAccountIndex < 0) return;
                
                if (_BrokerID.Length > 0 && _AccountId.Length > 0)
                {
                    _orderServices.QueryMargin(_BrokerID, _AccountId, "", OnQueryCompleted);
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Copies the broker and account ids from the selected item's TradingAccount, so later
        /// queries and event filtering target that account. With SelectAccountIndex at -1 the
        /// indexer throws, the exception is traced, and the previous ids remain.
        /// </summary>
        public void ChangeTradingAccount()
        {
            try
            {
                ComboBoxItem item = this.ListAccount[SelectAccountIndex] as ComboBoxItem;
                TradingAccount account = (item.Tag as TradingAccount);

                _AccountId = account.AccountId;
                _BrokerID = account.BrokerId;

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
