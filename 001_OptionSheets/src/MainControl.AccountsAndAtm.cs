/*
 * Keeps the main control's account picker, the point-value table and the shading of the quote
 * tables around the current price in step with the data held by the control. UpdateAccounts and
 * UpdateAccounts2 reconcile the items of AccountSelector's combo box with accountMap and
 * accountGroupMap, then reselect m_trade_account or fall back to the first item. UpdatePointValue
 * fills dict_pointValue from instrument info for each subscribed symbol. UpdateAtm and UpdateAtm2
 * recolor cells in UserControl2's tabs against a price, and WriteReportDataToFiles hands report
 * data to UserControl3's filter. These methods reach other views through their static self fields,
 * so those views must already exist. Each public method catches exceptions and logs them with
 * Func.SystemLogger.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using I4Framework;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;

namespace OptionSheets
{
    /// <summary>
	/// MainControl.xaml 的互動邏輯
	/// </summary>
	public partial class MainControl : UserControl
    {
        private struct OnAccountUpdateStruct
        {
            public int nType;
            public string AcctMask;
            public int nCount;
        }
        /// <summary>
        /// Refreshes dict_pointValue for each subscribed symbol from its instrument info. It
        /// iterates a snapshot taken by ToList rather than the live list.
        /// </summary>
        public void UpdatePointValue()
        {
            try
            {
                foreach (string item in this.list_sub_symbol.ToList())
                {
                    Util.InstrumentInfo instrument = Util.GetInstrumentInfo(item);
                    decimal pv = new decimal();
                    // TryParse leaves pv at zero when PointValue is missing or is not a number, so
                    // such values fall into the check below.
                    decimal.TryParse(instrument.PointValue, out pv);
                    // Zero, negative and unparsable point values become 1, so a multiplier read
                    // from dict_pointValue is never zero or negative; e.g. "50" stays 50 and "abc"
                    // becomes 1.
                    if (pv <= 0)
                    {
                        pv = 1;
                    }
                    // Indexer assignment adds new symbols and overwrites existing ones, so calling
                    // this again with unchanged data gives the same table.
                    dict_pointValue[item] = pv;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// Cancels both the quote subscription and the Greeks subscription for each symbol, in list
        /// order. An empty list does nothing.
        /// </summary>
        private void UnSubscribeSymbols(List<string> list_symbol)
        {
            list_symbol.ForEach(symbol =>
            {
                Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                Quote.UnSubGreeks(QuoteAPI, symbol, "");
            });
        }
        /// <summary>
        /// Reconciles the account combo box in two passes. Stale items are removed first, then
        /// items are added for the given keys taken from accountGroupMap, and finally a selection
        /// is ensured.
        /// </summary>
        public void UpdateAccounts(List<string> list_broker_acc)
        {
            try
            {
                // Iterates a copy of Items so items can be removed inside the loop. An item stays
                // when its BrokerID-Account key is found in either map; e.g. broker B1 with
                // account 123 gives "B1-123".
                foreach (System.Windows.Controls.ComboBoxItem comboboxItem in AccountSelector.self.comboBox_account.Items.Cast<System.Windows.Controls.ComboBoxItem>().ToList<System.Windows.Controls.ComboBoxItem>())
                {
                    TCTradeWrapperAPILib.ADIAccount acc = comboboxItem.Tag as TCTradeWrapperAPILib.ADIAccount;
                    if (!accountMap.Keys.ToList<string>().Contains(acc.BrokerID + "-" + acc.Account) && !accountGroupMap.Keys.ToList<string>().Contains(acc.BrokerID + "-" + acc.Account))
                    {
                        // Clearing the selection before removal means the check at the end sees no
                        // selection and picks the first remaining item.
                        if (AccountSelector.self.comboBox_account.SelectedItem == comboboxItem)
                        {
                            AccountSelector.self.comboBox_account.SelectedIndex = -1;
                        }
                        AccountSelector.self.comboBox_account.Items.Remove(comboboxItem);
                    }
                }
                foreach (string broker_acc in list_broker_acc)
                {
                    // The indexer throws for a key that is not in accountGroupMap. The outer catch
                    // then logs it, and the rest of the list is not processed.
                    TCTradeWrapperAPILib.ADIAccount account = accountGroupMap[broker_acc];
                    bool isNewAccount = true;
                    // Matches on BrokerID and Account so an account already listed is not added
                    // twice, even when the list repeats a key.
                    foreach (System.Windows.Controls.ComboBoxItem comboboxItem2 in AccountSelector.self.comboBox_account.Items.Cast<System.Windows.Controls.ComboBoxItem>().ToList<System.Windows.Controls.ComboBoxItem>())
                    {
                        TCTradeWrapperAPILib.ADIAccount acc2 = comboboxItem2.Tag as TCTradeWrapperAPILib.ADIAccount;
                        if (acc2.BrokerID == account.BrokerID && acc2.Account == account.Account)
                        {
                            isNewAccount = false;
                            break;
                        }
                    }
                    if (isNewAccount)
                    {
                        // Builds a readable type label. Each character of AccountType gets a
                        // trailing slash, the last slash is cut, and the letter codes are swapped
                        // for resource text; e.g. "SF" becomes "S/F/", then "S/F", then
                        // "Stock/Future" with the default resources.
                        string accountType = Regex.Replace(account.AccountType, ".{1}", "$0/").Trim();
                        accountType = accountType.Substring(0, accountType.Length - 1);
                        accountType = accountType.Replace("S", Func.GetResource("AccountType.S", "Stock").ToString());
                        accountType = accountType.Replace("F", Func.GetResource("AccountType.F", "Future").ToString());
                        accountType = accountType.Replace("O", Func.GetResource("AccountType.O", "Option").ToString());
                        System.Windows.Controls.ComboBoxItem newItem = new System.Windows.Controls.ComboBoxItem();
                        newItem.Content = account.Account + " (" + accountType + ")";
                        newItem.Tag = account;
                        AccountSelector.self.comboBox_account.Items.Add(newItem);
                        // Reselects the account that m_trade_account refers to, so rebuilding the
                        // list keeps the current trade account selected.
                        if (m_trade_account != null && m_trade_account.BrokerID == account.BrokerID && m_trade_account.Account == account.Account)
                        {
                            AccountSelector.self.comboBox_account.SelectedItem = newItem;
                        }
                    }
                }
                // Falls back to the first item when nothing is selected, e.g. after the selected
                // account was removed above. An empty combo stays unselected.
                if (AccountSelector.self.comboBox_account.Items.Count > 0 && AccountSelector.self.comboBox_account.SelectedItem == null)
                {
                    AccountSelector.self.comboBox_account.SelectedIndex = 0;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// Same reconciliation as UpdateAccounts, with three differences. New items come from
        /// accountMap, only accounts with Status 2 are added, and the label also shows AccountName.
        /// </summary>
        public void UpdateAccounts2(List<string> list_broker_acc)
        {
            try
            {
                foreach (System.Windows.Controls.ComboBoxItem comboboxItem in AccountSelector.self.comboBox_account.Items.Cast<System.Windows.Controls.ComboBoxItem>().ToList<System.Windows.Controls.ComboBoxItem>())
                {
                    TCTradeWrapperAPILib.ADIAccount acc = comboboxItem.Tag as TCTradeWrapperAPILib.ADIAccount;
                    if (!accountMap.Keys.ToList<string>().Contains(acc.BrokerID + "-" + acc.Account) && !accountGroupMap.Keys.ToList<string>().Contains(acc.BrokerID + "-" + acc.Account))
                    {
                        if (AccountSelector.self.comboBox_account.SelectedItem == comboboxItem)
                        {
                            AccountSelector.self.comboBox_account.SelectedIndex = -1;
                        }
                        AccountSelector.self.comboBox_account.Items.Remove(comboboxItem);
                    }
                }
                foreach (string broker_acc in list_broker_acc)
                {
                    // A key missing from accountMap throws here and ends the pass through the
                    // outer catch.
                    TCTradeWrapperAPILib.ADIAccount account = accountMap[broker_acc];
                    bool isNewAccount = true;
                    // Accounts with any other Status are not added. If such an account is already
                    // in the combo, it stays there as long as its key remains in one of the maps.
                    if (account.Status == 2)
                    {
                        foreach (System.Windows.Controls.ComboBoxItem comboboxItem2 in AccountSelector.self.comboBox_account.Items.Cast<System.Windows.Controls.ComboBoxItem>().ToList<System.Windows.Controls.ComboBoxItem>())
                        {
                            TCTradeWrapperAPILib.ADIAccount acc2 = comboboxItem2.Tag as TCTradeWrapperAPILib.ADIAccount;
                            if (acc2.BrokerID == account.BrokerID && acc2.Account == account.Account)
                            {
							    isNewAccount = false;
							    break;									
							}
						}
                        if (isNewAccount)
						{
						    string accountType = Regex.Replace(account.AccountType, ".{1}", "$0/").Trim();
                            accountType = accountType.Substring(0, accountType.Length - 1);
                            accountType = accountType.Replace("S", Func.GetResource("AccountType.S", "Stock").ToString());
                            accountType = accountType.Replace("F", Func.GetResource("AccountType.F", "Future").ToString());
                            accountType = accountType.Replace("O", Func.GetResource("AccountType.O", "Option").ToString());
                            System.Windows.Controls.ComboBoxItem newItem = new System.Windows.Controls.ComboBoxItem();

                            // When the account contains a dash, the label shows only the text
                            // after the first dash, unless the account starts with 1999 or 1998.
                            // E.g. "A-100" shows "100", while "1999-100" shows in full. Any text
                            // after a second dash is dropped.
                            string[] ary_temp = account.Account.Split('-');
                            if (ary_temp.Length > 1 && !account.Account.StartsWith("1999") && !account.Account.StartsWith("1998"))
                            {
                                newItem.Content = ary_temp[1] + " (" + account.AccountName + ") (" + accountType + ")";
                            }
                            else
                            {
                                newItem.Content = account.Account + " (" + account.AccountName + ") (" + accountType + ")";
                            }
                            newItem.Tag = account;
                            AccountSelector.self.comboBox_account.Items.Add(newItem);
                            if (m_trade_account != null && m_trade_account.BrokerID == account.BrokerID && m_trade_account.Account == account.Account)
                            {
                                AccountSelector.self.comboBox_account.SelectedItem = newItem;
                            }
                        }
                    }
                }
                if (AccountSelector.self.comboBox_account.Items.Count > 0 && AccountSelector.self.comboBox_account.SelectedItem == null)
                {
                    AccountSelector.self.comboBox_account.SelectedIndex = 0;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// Passes a report to UserControl3's filter. Type 0 calls SetFilter on UserControl3.self
        /// directly, type 1 does so only when that instance exists, and types 2 and 3 return at
        /// once. Exceptions are caught inside the delegates, so they are logged there instead of
        /// surfacing as the AggregateException that Parallel.Invoke raises.
        /// </summary>
        private void WriteReportDataToFiles(ReportData reportData, int reportType)
        {
            try
            {
                if (reportType == 0)
                {
                    Parallel.Invoke(delegate
                    {
                        try
                        {
                            UserControl3.self.SetFilter(null, true, reportData);
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                        }
                    });
                    return;
                }
                if (reportType == 1)
                {
                    Parallel.Invoke(delegate
                    {
                        try
                        {
                            if (UserControl3.self != null)
                            {
                                UserControl3.self.SetFilter(null, true, reportData);
                            }
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                        }
                    });
                    return;
                }
                if (reportType == 2)
                {
                    return;
                }
                if (reportType == 3)
                {
                    return;
                }
                Parallel.Invoke(delegate
                {
                    try
                    {
                        if (reportType == 0)
                        {
                            MainControl.list_all_report.Insert(0, reportData);
                            if (UserControl3.self != null)
                            {
                                UserControl3.self.SetFilter(null, true, reportData);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                    }
                });
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// Shades every quote tab against the given price. Cells at or below the price get color 0
        /// on the first row pair and color 1 on the second pair, and cells above it get the
        /// reverse.
        /// </summary>
        public void UpdateAtm(decimal price)
        {
            try
            {
                // Position of the price in list_strike, or -1 when the price is not an exact
                // strike. The horizontal tables use this position, so with -1 every column counts
                // as above the price.
                int i = list_strike.IndexOf(price);

                foreach (System.Windows.Controls.TabItem tabItem in UserControl2.self.tabControl.Items)
                {
                    UserControlQuoteTable quoteTable = tabItem.Content as UserControlQuoteTable;
                    UserControlQuoteTableVertical quoteTable2 = tabItem.Content as UserControlQuoteTableVertical;
                    if (quoteTable != null)
                    {
                        // datas is read in blocks of five rows. Each row at a multiple of five
                        // starts a block, and rows +1 to +4 are recolored, so Count has to be a
                        // multiple of five for the last block to stay in range.
                        for (int idx = 0; idx < quoteTable.datas.Count; idx++)
                        {
                            if (idx % 5 == 0)
                            {
                                // Colors 50 columns per row by position. With i = 2, columns 0 to
                                // 2 give rows +1 and +2 color 0 and rows +3 and +4 color 1, and
                                // columns 3 to 49 get the opposite.
                                for (int j = 0; j < 50; j++)
                                {
                                    if (j <= i)
                                    {
                                        quoteTable.datas[idx + 1].SetColor2(j, 0);
                                        quoteTable.datas[idx + 2].SetColor2(j, 0);
                                        quoteTable.datas[idx + 3].SetColor2(j, 1);
                                        quoteTable.datas[idx + 4].SetColor2(j, 1);
                                    }
                                    else
                                    {
                                        quoteTable.datas[idx + 1].SetColor2(j, 1);
                                        quoteTable.datas[idx + 2].SetColor2(j, 1);
                                        quoteTable.datas[idx + 3].SetColor2(j, 0);
                                        quoteTable.datas[idx + 4].SetColor2(j, 0);
                                    }
                                }
                            }
                        }
                    }
                    else if (quoteTable2 != null)
                    {
                        // Vertical tables compare each row's StrikePrice with the price instead of
                        // using list_strike, so no exact match is needed. Rows are walked in
                        // collection order, and column 2 is never recolored.
                        foreach (ObservableCollection<QuoteTableVerticalData> OCs in quoteTable2.m_dicMonth2data.Values)
                        {
                            bool abovePrice = false;
                            foreach (QuoteTableVerticalData p in OCs)
                            {
                                // Zero-strike rows have no strike to compare, so abovePrice
                                // decides their side. E.g. with strikes 100, 0, 120, 0 and price
                                // 110, the first zero row is shaded as at or below and the second
                                // as above.
                                if (p.StrikePrice == decimal.Zero)
                                {
                                    if (!abovePrice)
                                    {
                                        p.SetColor2(0, 0);
                                        p.SetColor2(1, 0);
                                        p.SetColor2(3, 1);
                                        p.SetColor2(4, 1);
                                    }
                                    else
                                    {
                                        p.SetColor2(0, 1);
                                        p.SetColor2(1, 1);
                                        p.SetColor2(3, 0);
                                        p.SetColor2(4, 0);
                                    }
                                }
                                else if (p.StrikePrice <= price)
                                {
                                    p.SetColor2(0, 0);
                                    p.SetColor2(1, 0);
                                    p.SetColor2(3, 1);
                                    p.SetColor2(4, 1);
                                }
                                else
                                {
                                    // Once one strike exceeds price, abovePrice stays set, so later
                                    // zero-strike rows are shaded as above price.
                                    abovePrice = true;
                                    p.SetColor2(0, 1);
                                    p.SetColor2(1, 1);
                                    p.SetColor2(3, 0);
                                    p.SetColor2(4, 0);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// Variant of UpdateAtm driven by this.quote. It uses quote.Price and recolors only blocks
        /// and months whose options belong to quote.Symbol, leaving the shading of other
        /// underlyings unchanged.
        /// </summary>
        public void UpdateAtm2()
        {
            try
            {
                // quote must be set before the call. Its Price is located in list_strike as in
                // UpdateAtm, giving -1 when it is not an exact strike.
                int i = list_strike.IndexOf(quote.Price);
                foreach (System.Windows.Controls.TabItem tabItem in UserControl2.self.tabControl.Items)
                {
                    UserControlQuoteTable quoteTable = tabItem.Content as UserControlQuoteTable;
                    UserControlQuoteTableVertical quoteTable2 = tabItem.Content as UserControlQuoteTableVertical;
                    if (quoteTable != null)
                    {
                        for (int i2 = 0; i2 < quoteTable.datas.Count; i2++)
                        {
                            if (i2 % 5 == 0)
                            {
                                // Finds the block's option symbol: the first subscribed symbol
                                // that starts with "TC.O." and contains the block's Month. When
                                // none matches, strSymbol stays empty and is passed to
                                // GetUnderlying as it is.
                                string strMonth = quoteTable.datas[i2 + 1].Month;
                                string strSymbol = "";
                                foreach (string symbol in this.list_sub_symbol)
                                {
                                    if (symbol.StartsWith("TC.O.") && symbol.Contains(strMonth))
                                    {
                                        strSymbol = symbol;
                                        break;
                                    }
                                }
                                // Only blocks whose option underlying equals quote.Symbol are
                                // recolored, so a quote for one underlying does not reshade the
                                // blocks of another.
                                if (Util.GetUnderlying(strSymbol) == this.quote.Symbol)
                                {
                                    for (int j = 0; j < 50; j++)
                                    {
                                        if (j <= i)
                                        {
                                            quoteTable.datas[i2 + 1].SetColor2(j, 0);
                                            quoteTable.datas[i2 + 2].SetColor2(j, 0);
                                            quoteTable.datas[i2 + 3].SetColor2(j, 1);
                                            quoteTable.datas[i2 + 4].SetColor2(j, 1);
                                        }
                                        else
                                        {
                                            quoteTable.datas[i2 + 1].SetColor2(j, 1);
                                            quoteTable.datas[i2 + 2].SetColor2(j, 1);
                                            quoteTable.datas[i2 + 3].SetColor2(j, 0);
                                            quoteTable.datas[i2 + 4].SetColor2(j, 0);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (quoteTable2 != null)
                    {
                        // The month key is the fifth dot-separated part of quote.Symbol; e.g.
                        // "A.B.C.D.E" gives "E". Symbols with fewer parts, or whose fifth part
                        // contains "HOT", leave the table unchanged.
                        string[] ary_symbol = this.quote.Symbol.Split('.');
                        if (ary_symbol.Length > 4 && !ary_symbol[4].Contains("HOT"))
                        {
                            // Scans all keys for an exact match, so only that month's collection
                            // is recolored. The shading rules below are the same as in UpdateAtm's
                            // vertical branch.
                            foreach (string key in quoteTable2.m_dicMonth2data.Keys)
                            {
                                if (key == ary_symbol[4])
                                {
                                    bool abovePrice = false;
                                    foreach (QuoteTableVerticalData p in quoteTable2.m_dicMonth2data[key])
                                    {
                                        if (p.StrikePrice == decimal.Zero)
                                        {
                                            if (!abovePrice)
                                            {
                                                p.SetColor2(0, 0);
                                                p.SetColor2(1, 0);
                                                p.SetColor2(3, 1);
                                                p.SetColor2(4, 1);
                                            }
                                            else
                                            {
                                                p.SetColor2(0, 1);
                                                p.SetColor2(1, 1);
                                                p.SetColor2(3, 0);
                                                p.SetColor2(4, 0);
                                            }
                                        }
                                        else if (p.StrikePrice <= this.quote.Price)
                                        {
                                            p.SetColor2(0, 0);
                                            p.SetColor2(1, 0);
                                            p.SetColor2(3, 1);
                                            p.SetColor2(4, 1);
                                        }
                                        else
                                        {
                                            abovePrice = true;
                                            p.SetColor2(0, 1);
                                            p.SetColor2(1, 1);
                                            p.SetColor2(3, 0);
                                            p.SetColor2(4, 0);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
    }
}
