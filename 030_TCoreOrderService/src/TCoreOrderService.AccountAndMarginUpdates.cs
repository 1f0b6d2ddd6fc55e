/*
 * Turns trade-API notifications into account, margin and portfolio state for the order service.
 * For the group and normal account types, TradeAPI_OnAccountUpdate rebuilds its share of the
 * _accounts dictionary under the _AccountLock writer lock and hands the raw records to
 * FetchTradingAccount and UpdateTradingAccount. After releasing the lock it clears positions of
 * the accounts UpdateTradingAccount adds to newAccount and queues account-update commands on
 * _orderWorkSet. Position, margin and group-position types go to their own handlers, and
 * OnMarginUpdate turns scaled integer margin fields into display strings, queuing one command per
 * record. After a normal-account update, PortfolioUpdate rebuilds _portfolios from an INI file by
 * matching its account keys against _accounts, while the static helpers derive leg symbols and
 * display names for spread symbols joined with '^'.
 */
using I4Framework;
using TCoreAPI;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Linq;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Enum;
using IniFile = TCoreAPI.Util;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        #region TCTradeWrapper Event

        /// <summary>
        ///  交易API传入帳號類型回應事件
        /// </summary>
        public void TradeAPI_OnAccountUpdate(int type, string accountMask, int count)
        {
            // Dispatches on the notification type: 0x1f and 1 rebuild group and normal accounts
            // inline, the position, margin and group-position types go to their handlers, and any
            // other type returns with no effect.
            switch (type)
            {
                default:
                    return;
                case 0x1f:
                    // The EnableTradeAccountGroup setting, read with a default of "1", turns the
                    // group path off only when it is exactly "0"; any other value lets group
                    // accounts load.
                    if (I4Framework.Func.GetAppGlobalPermanentData("EnableTradeAccountGroup", "1", false) == "0")
                        return;

                    // Without a trade API there is nothing to read, so the group accounts already
                    // in _accounts stay untouched.
                    if (_tradeApi == null)
                        return;

                    // Stays false unless UpdateTradingAccount returns true; an exception anywhere
                    // before that leaves it false, and the update commands at the end are then not
                    // fed.
                    bool b_AccountSendToOrderManager = false;

                    // Broker-account keys of the group accounts held before this rebuild, used to
                    // tell which incoming accounts were not loaded before.
                    var dicHasAccount = new Dictionary<string, string>();
                    // Update commands for incoming group accounts whose key was not in
                    // dicHasAccount; these are fed last.
                    var dicNoAccountAccountLocalClient = new Dictionary<string, AccountUpdateCommand>();
                    // Update commands for the accounts returned in newAccount, one per key, fed
                    // before those in dicNoAccountAccountLocalClient.
                    var dicNoAccountAccountCommand = new Dictionary<string, AccountUpdateCommand>();
                    try
                    {
                        //劃撥損益，針對subaccount變更部斷使用鏡像部位
                        List<TradingAccount> newAccount = new List<TradingAccount>();
                        // A timeout of -1 waits without limit for the writer lock, so readers
                        // taking _AccountLock are held off while _accounts is partly rebuilt.
                        _AccountLock.AcquireWriterLock(-1);
                        try
                        {
                            // Keys are gathered first and removed in a second loop because
                            // removing from _accounts while enumerating its Keys would throw.
                            var needRemoveKey = new List<string>();
                            foreach (var key in _accounts.Keys)
                            {
                                // Only group entries are dropped; entries of any other group type
                                // stay in place.
                                if (_accounts[key].AccountGroupType == AccountGroupType.Group)
                                    needRemoveKey.Add(key);
                            }
                            foreach (var key in needRemoveKey)
                            {
                                // The key is rebuilt from BrokerId and AccountId rather than taken
                                // from the dictionary key, so it has the same "broker-account"
                                // form as the keys built from the incoming records below.
                                string tmpKey = $"{_accounts[key].BrokerId}-{_accounts[key].AccountId}";
                                dicHasAccount.Add(tmpKey, tmpKey);
                                _accounts.Remove(key);
                            }
                            needRemoveKey.Clear();

                            // Collects the raw API records in index order for FetchTradingAccount.
                            var accList = new List<TCTradeWrapperAPILib.ADIAccount>();
                            for (int index = 0; index < count; index++)
                            {
                                var acctgrp = new TCTradeWrapperAPILib.ADIAccount();
                                // Fills acctgrp in place with the record at this index; an empty
                                // mask string is passed for every index here.
                                _tradeApi.GetAccountData(type, index, "", acctgrp);

                                // Same "BrokerID-Account" form as tmpKey, e.g. broker B1 and
                                // account A1 give "B1-A1".
                                string key = $"{acctgrp.BrokerID}-{acctgrp.Account}";

                                var account = new TradingAccount()
                                {
                                    AccountId = acctgrp.Account,
                                    AccountName = acctgrp.AccountName,
                                    AccountType = acctgrp.AccountType,
                                    BrokerId = acctgrp.BrokerID,
                                    BrokerName = acctgrp.BrokerName,
                                    DisplayAccountType = GetAccountDisplayType(acctgrp),
                                    LoginId = acctgrp.LoginID,
                                    OrderExchange = acctgrp.OrderExchange,
                                    AccountGroupType = AccountGroupType.Group
                                };
                                _logManager.Debug(this, "[TradeAPI_OnAccountUpdate] (Group) BrokerID=" + acctgrp.BrokerID + " Account=" + acctgrp.Account + " AccountType=" + acctgrp.AccountType + " OrderExchange=" + acctgrp.OrderExchange);


                                // Maps the GrpAcctOrdType item code to the enum; "10", "11", "21"
                                // and "22" have their own values, and a missing or unknown code
                                // falls back to Multiplier, the same as "11".
                                switch (acctgrp.GetStringItem("GrpAcctOrdType"))
                                {
                                    case "10":
                                        account.GrpAcctOrdType = GrpAcctOrdTypeType.DefinedQty;
                                        break;
                                    case "11":
                                        account.GrpAcctOrdType = GrpAcctOrdTypeType.Multiplier;
                                        break;
                                    case "21":
                                        account.GrpAcctOrdType = GrpAcctOrdTypeType.AutoOpenClose;
                                        break;
                                    case "22":
                                        account.GrpAcctOrdType = GrpAcctOrdTypeType.AssignQty;
                                        break;
                                    default:
                                        account.GrpAcctOrdType = GrpAcctOrdTypeType.Multiplier;
                                        break;
                                }

                                if (account.AccountGroupType == AccountGroupType.Group)
                                {
                                    // Each sub-account copies the group's GrpAcctOrdType, so all
                                    // sub-accounts of one group share the order type picked above.
                                    var count2 = acctgrp.GetSubAccountCount();
                                    for (int j = 0; j < count2; j++)
                                    {
                                        // Sub-account data is colon separated as broker, account,
                                        // account type and quantity or multiplier: "B1:A1:T:3"
                                        // gives QtyOrMultiplier 3, while a non-numeric fourth
                                        // field such as "B1:A1:T:x" gives 1. Fewer than four
                                        // fields throws, which the inner catch logs, ending the
                                        // rebuild before FetchTradingAccount runs.
                                        String[] subAcctValue = acctgrp.GetSubAccountData(j).Split(':');
                                        string SbrokerID = subAcctValue[0];
                                        string SAccount = subAcctValue[1];
                                        string SaccountType = subAcctValue[2];
                                        int QtyOrMultiplier = 1;
                                        if (!Int32.TryParse(subAcctValue[3], out QtyOrMultiplier))
                                            QtyOrMultiplier = 1;

                                        var subAcc = new SubAccount
                                        {
                                            BrokerId = SbrokerID,
                                            AccountId = SAccount,
                                            AccountType = SaccountType,
                                            QtyOrMultiplier = QtyOrMultiplier,
                                            GrpAcctOrdType = account.GrpAcctOrdType
                                        };
                                        account.SubAccounts.Add(subAcc);
                                    }
                                }

                                // Assigning through the indexer means a key repeated in the feed
                                // keeps only its last record.
                                _accounts[key] = account;

                                // accList keeps every raw record in index order, including any
                                // whose key repeated.
                                accList.Add(acctgrp);

                                // Example: with B1-A1 loaded before and B1-A1 and B2-A2 arriving
                                // now, only B2-A2 gets an update command here; a key repeated in
                                // the feed overwrites its earlier command.
                                if (!dicHasAccount.ContainsKey(key))
                                {
                                    var command = new AccountUpdateCommand()
                                    {
                                        BrokerID = acctgrp.BrokerID,
                                        AccountID = acctgrp.Account
                                    };
                                    dicNoAccountAccountLocalClient[key] = command;
                                }
                            }

                            // The last argument marks the call as the group path; its result goes
                            // to UpdateTradingAccount together with the same API handle.
                            var rudeAccountList = FetchTradingAccount(type, accountMask, count, accList, true);
                            // Both the returned flag and the accounts UpdateTradingAccount adds to
                            // newAccount drive the work done after the lock is released.
                            b_AccountSendToOrderManager = UpdateTradingAccount(rudeAccountList, _tradeApi, newAccount, true);
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        // Reached after the inner catch as well, so an exception while rebuilding
                        // still frees the writer lock before positions are cleared.
                        _AccountLock.ReleaseWriterLock();

                        // Runs outside the lock; each account in newAccount has its positions
                        // cleared and gets one update command.
                        foreach (var acct in newAccount)
                        {
                            var removeCommand = new RemoveAccountPositionsCommand()
                            {
                                BrokerID = acct.BrokerId,
                                AccountID = acct.AccountId,
                                Exchange = acct.OrderExchange,
                                IsGroupAccount = true
                            };


                            // The same removal command is applied locally here and is also queued
                            // on the work set under the account's key.
                            RemovePositions(removeCommand);

                            string key = $"{acct.BrokerId}-{acct.AccountId}";
                            // Queued under the broker-account key ahead of the update command for
                            // that key, which is fed at the end.
                            _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = key, Value = removeCommand });

                            // Keeps one command per key if newAccount repeats an account, since
                            // Dictionary.Add would throw on a repeated key.
                            if (!dicNoAccountAccountCommand.ContainsKey(key))
                            {
                                var command = new AccountUpdateCommand()
                                {
                                    BrokerID = acct.BrokerId,
                                    AccountID = acct.AccountId
                                };
                                dicNoAccountAccountCommand.Add(key, command);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logManager.Error(this, ex);
                    }
                    // Returning here skips both batches of update commands, but the removal
                    // commands above are already queued; unlike the normal path, no portfolio
                    // reload follows.
                    if (!b_AccountSendToOrderManager)
                        return;

                    // 部位
                    foreach (var key in dicNoAccountAccountCommand.Keys)
                        _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = key, Value = dicNoAccountAccountCommand[key] });

                    // 交易帳號拉部位狀態
                    foreach (var key in dicNoAccountAccountLocalClient.Keys)
                        _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = key, Value = dicNoAccountAccountLocalClient[key] });

                    break;
                // Normal accounts: the same rebuild as the group path, but without the feature
                // switch, without sub-accounts and with IsGroupAccount left unset on the removal
                // commands.
                case 1:
                    // Returns before any change, so the normal accounts already loaded stay and no
                    // portfolio reload happens.
                    if (_tradeApi == null)
                        return;

                    // Set only by UpdateTradingAccount; stays false if anything throws before it.
                    bool accountSendToOrderManager = false;

                    // Broker-account keys of the normal accounts present before this rebuild.
                    var dicKeyValueHasAccount = new Dictionary<string, string>();
                    var dicKeyAccountLocalClient = new Dictionary<string, AccountUpdateCommand>();
                    var dicKeyAccountCommand = new Dictionary<string, AccountUpdateCommand>();
                    try
                    {
                        //劃撥損益，針對subaccount變更部斷使用鏡像部位
                        List<TradingAccount> newAccount = new List<TradingAccount>();
                        // Waits without limit for exclusive access while normal entries are
                        // swapped out.
                        _AccountLock.AcquireWriterLock(-1);
                        try
                        {
                            // Only Normal entries are collected, so group entries loaded by the
                            // 0x1f path survive.
                            var removeTypeList = new List<string>();
                            foreach (var key in _accounts.Keys)
                            {
                                if (_accounts[key].AccountGroupType == AccountGroupType.Normal)
                                    removeTypeList.Add(key);
                            }
                            foreach (var key in removeTypeList)
                            {
                                string tmpKey = $"{_accounts[key].BrokerId}-{_accounts[key].AccountId}";
                                dicKeyValueHasAccount.Add(tmpKey, tmpKey);
                                _accounts.Remove(key);
                            }

                            // Raw records for FetchTradingAccount, kept in index order.
                            var resultList = new List<TCTradeWrapperAPILib.ADIAccount>();
                            for (int index = 0; index < count; index++)
                            {
                                var result = new TCTradeWrapperAPILib.ADIAccount();
                                // The record at this index is filled in place, with an empty
                                // account mask.
                                _tradeApi.GetAccountData(type, index, "", result);

                                string key = $"{result.BrokerID}-{result.Account}";

                                // Add throws on a key already in _accounts, e.g. a group entry
                                // with the same broker-account; the inner catch then logs it, and
                                // the remaining records and FetchTradingAccount are skipped.
                                _accounts.Add(key, new TradingAccount()
                                {
                                    AccountId = result.Account,
                                    AccountName = result.AccountName,
                                    AccountType = result.AccountType,
                                    BrokerId = result.BrokerID,
                                    BrokerName = result.BrokerName,
                                    DisplayAccountType = GetAccountDisplayType(result),
                                    LoginId = result.LoginID,
                                    OrderExchange = result.OrderExchange,
                                    AccountGroupType = AccountGroupType.Normal
                                });
                                _logManager.Debug(this, "[TradeAPI_OnAccountUpdate] BrokerID=" + result.BrokerID + " Account=" + result.Account + " AccountType=" + result.AccountType + " OrderExchange=" + result.OrderExchange);

                                resultList.Add(result);

                                // Accounts not loaded before this rebuild get an update command,
                                // fed last.
                                if (!dicKeyValueHasAccount.ContainsKey(key))
                                {
                                    var command = new AccountUpdateCommand()
                                    {
                                        BrokerID = result.BrokerID,
                                        AccountID = result.Account
                                    };
                                    dicKeyAccountLocalClient.Add(key, command);
                                }
                            }

                            // Raw records go through FetchTradingAccount with the group flag
                            // false.
                            var newAccountList = FetchTradingAccount(type, accountMask, count, resultList, false);
                            // Fills newAccount and returns the flag that decides whether the
                            // update commands below are fed.
                            accountSendToOrderManager = UpdateTradingAccount(newAccountList, _tradeApi, newAccount, false);
                        }
                        catch (Exception ex)
                        {
                            _logManager.Error(this, ex);
                        }
                        // Released after the inner catch, so the lock is freed even when
                        // rebuilding throws.
                        _AccountLock.ReleaseWriterLock();

                        // For each account in newAccount, positions are cleared locally, the
                        // removal is queued, and one update command per key is kept.
                        foreach (var acct in newAccount)
                        {
                            var removeCommand = new RemoveAccountPositionsCommand()
                            {
                                BrokerID = acct.BrokerId,
                                AccountID = acct.AccountId,
                                Exchange = acct.OrderExchange
                            };

                            RemovePositions(removeCommand);

                            string key = $"{ acct.BrokerId}-{ acct.AccountId}";
                            _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = key, Value = removeCommand });
                            // Dictionary.Add would throw on a repeated key, so the check keeps one
                            // command per broker-account.
                            if (!dicKeyAccountCommand.ContainsKey(key))
                            {
                                var command = new AccountUpdateCommand()
                                {
                                    BrokerID = acct.BrokerId,
                                    AccountID = acct.AccountId
                                };
                                dicKeyAccountCommand.Add(key, command);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        _logManager.Error(this, ex);
                    }

                    // Unlike the group path this does not return, so the portfolio reload after
                    // the block runs whether or not the flag is set and even after a logged
                    // exception.
                    if (accountSendToOrderManager)
                    {
                        foreach (var key in dicKeyAccountCommand.Keys)
                            _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = key, Value = dicKeyAccountCommand[key] });

                        foreach (var key in dicKeyAccountLocalClient.Keys)
                            _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = key, Value = dicKeyAccountLocalClient[key] });
                    }

                    //OS交易帳號載入後被清空後，會丟空portfolio list
                    //之後api account on update後，需要（再）刷新portfolio list中account的data
                    PortfolioUpdate();

                    break;

                // These position notification types share one handler, which receives the type
                // unchanged.
                case 0x06:
                case 0x07:
                case 0x0e:
                    OnPositionUpdate(type, accountMask, count);
                    break;
                // Both types go to OnMarginUpdate, which marks 0x05 records as Query and all
                // others as RealTime.
                case 0x05: //Margin
                case 0x09:
                    OnMarginUpdate(type, accountMask, count);
                    break;
                // Group-account positions are handled apart from the ordinary position types.
                case 0x21://Group Account
                    OnGrpAcctPositionUpdate(type, accountMask, count);
                    break;
            }
        }

        /// <summary>
        /// TradeAPI更新PositionTracker
        /// </summary>
        public void TradeApi_OnPositionTracker()
        {
            // The tracker object is filled in place by GetPositionTracker and then handed to the
            // work set.
            var tracker = new TCTradeWrapperAPILib.adiPositionTracker();

            _tradeApi.GetPositionTracker(tracker);

            // Every tracker update is queued under the fixed key "PositionTracker" rather than an
            // account key.
            _orderWorkSet.Feed(new PositionCommandWorkSetContext()
            {
                Key = "PositionTracker",
                Value = new UpdatePositionTrackerCommand() { ObjPositionTracker = tracker }
            });
        }

        /// <summary>
        /// Rebuilds _portfolios from the portfolio INI file and raises OnPortfolioUpdate; it does
        /// nothing when no accounts are loaded or no file is found, leaving the previous list in
        /// place.
        /// </summary>
        private void PortfolioUpdate()
        {
            try
            {
                // The reader lock is held only for the count check and is released on both
                // branches before any file work.
                _AccountLock.AcquireReaderLock(-1);
                if (_accounts.Count == 0)
                {
                    _AccountLock.ReleaseReaderLock();
                    return;
                }
                _AccountLock.ReleaseReaderLock();

                string portfolioFile = string.Empty;
                // The named file in the application manager folder takes priority; the default
                // file is used only when it is missing.
                portfolioFile = Path.Combine(I4Framework.Prop.AppManagerPath, PORTFOLIO_FILE_NAME);
                if (!File.Exists(portfolioFile))
                {
                    portfolioFile = Path.Combine(I4Framework.Prop.AppManagerPath, PORTFOLIO_DEFAULT_FILE_NAME);
                }

                if (File.Exists(portfolioFile))
                {
                    // Opening the file yields its full path through Name, and the stream is closed
                    // at once so the INI reads below can open it again; an open failure throws
                    // into the catch, skipping the reload.
                    FileStream test = File.Open(portfolioFile, FileMode.Open);
                    if (test == null)
                    {
                        return;
                    }
                    String path = test.Name;
                    test.Close();


                    // Each INI section becomes one Portfolio, in the order ReadSections returns
                    // them.
                    string[] sections = IniFile.ReadSections(path);
                    // The list is cleared only after the sections were read, so an exception from
                    // reading them keeps the previous portfolios.
                    _portfolios.Clear();

                    foreach (var section in sections)
                    {
                        // The all-accounts section is added with the parameterless constructor and
                        // reads no keys from the file.
                        if (section == Portfolio.ALLSection)
                        {
                            _portfolios.Add(new Portfolio());
                        }
                        else
                        {
                            var description = IniFile.ReadValue(section, "Description", path, "");

                            var accountStr = IniFile.ReadValue(section, "Account", path, "");
                            // Account lists entries separated by ';' that must match _accounts
                            // keys in "broker-account" form; e.g. "B1-A1;B9-X;" keeps B1-A1 when
                            // it is loaded, drops B9-X when it is not, and drops the empty entry
                            // after the final ';'.
                            var accountList = accountStr.Split(';');
                            var accounts = new List<TradingAccount>();

                            foreach (var account in accountList)
                            {
                                // Accounts not currently loaded are skipped, so a portfolio can
                                // end up with an empty account list.
                                if (_accounts.ContainsKey(account))
                                    accounts.Add(_accounts[account]);
                            }

                            var productSymbol = IniFile.ReadValue(section, "ProductSymbol", path, "");
                            // ProductSymbol uses the same ';' separator; empty entries are
                            // dropped, but symbols are kept as written without any lookup.
                            var productList = productSymbol.Split(';');
                            var products = new List<string>();

                            foreach (var product in productList)
                            {
                                if (!string.IsNullOrEmpty(product))
                                    products.Add(product);
                            }

                            var p = new Portfolio(section, description, accounts, products);
                            _portfolios.Add(p);
                        }
                    }

                    // Raised only after the whole file was read, with the list instance that was
                    // just rebuilt.
                    OnPortfolioUpdate?.Invoke(_portfolios);
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Reads count margin records of the given type through the trade API, converts each to a
        /// BalanceMargin of display strings and queues one AddAccountMarginCommand per record.
        /// </summary>
        public void OnMarginUpdate(int type, string accountMask, int count)
        {
            // A zero count returns before touching the API.
            if (count == 0)
            {
                return;
            }
            try
            {
                
                // Without a trade API nothing is read or queued.
                if (_tradeApi != null)
                {
                    var requestMargins = new List<BalanceMargin>();
                    for (int i = 0; i < count; i++)
                    {
                        TCTradeWrapperAPILib.ADIMargin result = new TCTradeWrapperAPILib.ADIMargin();
                        // A zero return from GetAccountData ends the loop, so records after the
                        // first failed index are not read.
                        if (_tradeApi.GetAccountData(type, i, accountMask, result) == 0)
                        {
                            break;
                        }

                        string key = string.Empty;
                        // The key combines broker, account and client currency through
                        // BalanceMargin.KeyFormat, so one account can have one entry per currency.
                        key = string.Format(BalanceMargin.KeyFormat, result.BrokerID, result.Account, result.CurrencyToClient);

                        // Each amount uses long.MinValue to mean no value, shown as "-"; otherwise
                        // it is divided by 1000000, e.g. 1234500000 becomes 1234.5. Fields read
                        // through GetItemData use an empty string for no value and go through
                        // decimal.Parse. Date and time are packed decimal digits split with / and
                        // %, e.g. a time of 143005 gives 14:30:05, marked UTC; digits that do not
                        // form a valid date make the DateTime constructor throw into the catch
                        // below.
                        var margin = new BalanceMargin()
                        {
                            //PK=unique
                            Key = key,
                            LoginID = result.LoginID,
                            UserName = result.UserName,
                            BrokerID = result.BrokerID,
                            BrokerName = result.BrokerName,
                            AccountID = result.Account,
                            AccountName = result.AccountName,

                            MarginDataType = type == 0x05 ? MarginDataType.Query : MarginDataType.RealTime,
                            TransactionTimeUTC = new DateTime(result.TransactDate/ 10000, result.TransactDate % 10000 / 100, result.TransactDate % 100, result.TransactTime / 10000, result.TransactTime % 10000 / 100, result.TransactTime % 100, DateTimeKind.Utc),

                            BeginningBalance = result.BeginningBalance == long.MinValue ? "-" : ((decimal)result.BeginningBalance / 1000000).ToString(),
                            Commissions = result.Commissions == long.MinValue ? "-" : ((decimal)result.Commissions / 1000000).ToString(),
                            FrozenCommission = result.FrozenCommission == long.MinValue ? "-" : ((decimal)result.FrozenCommission / 1000000).ToString(),
                            ExchangeClearinigFee = result.ExchangeClearinigFee == long.MinValue ? "-" : ((decimal)result.ExchangeClearinigFee / 1000000).ToString(),
                            BrokerageFee = result.BrokerageFee == long.MinValue ? "-" : ((decimal)result.BrokerageFee / 1000000).ToString(),
                            GrossPL = result.GrossPL == long.MinValue ? "-" : ((decimal)result.GrossPL / 1000000).ToString(),
                            GrossOptionPL = string.IsNullOrEmpty(result.GetItemData("GrossOptionPL")) ? "-" : (decimal.Parse(result.GetItemData("GrossOptionPL")) / 1000000).ToString(),
                            OptionPremium = result.OptionPremium == long.MinValue ? "-" : ((decimal)result.OptionPremium / 1000000).ToString(),
                            CashIn = result.CashIn == long.MinValue ? "-" : ((decimal)result.CashIn / 1000000).ToString(),
                            NetPL = result.NetPL == long.MinValue ? "-" : ((decimal)result.NetPL / 1000000).ToString(),
                            Deposit = result.Deposit == long.MinValue ? "-" : ((decimal)result.Deposit / 1000000).ToString(),
                            Withdraw = result.Withdraw == long.MinValue ? "-" : ((decimal)result.Withdraw / 1000000).ToString(),
                            CashActivity = result.CashActivity == long.MinValue ? "-" : ((decimal)result.CashActivity / 1000000).ToString(),
                            ExcessEquity = result.ExcessEquity == long.MinValue ? "-" : ((decimal)result.ExcessEquity / 1000000).ToString("N0"),
                            WithdrawQuota = result.WithdrawQuota == long.MinValue ? "-" : ((decimal)result.WithdrawQuota / 1000000).ToString(),
                            EndingBalance = result.EndingBalance == long.MinValue ? "-" : ((decimal)result.EndingBalance / 1000000).ToString(),
                            OpenTradeEquity = result.OpenTradeEquity == long.MinValue ? "-" : ((decimal)result.OpenTradeEquity / 1000000).ToString(),
                            TotalEquity = result.TotalEquity == long.MinValue ? "-" : ((decimal)result.TotalEquity / 1000000).ToString(),
                            OptionNetMarketValue = result.OptionNetMarketValue == long.MinValue ? "-" : ((decimal)result.OptionNetMarketValue / 1000000).ToString(),
                            AccountValueAtMarket = result.AccountValueAtMarket == long.MinValue ? "-" : ((decimal)result.AccountValueAtMarket / 1000000).ToString(),
                            InitialMarginRequirement = result.InitialMarginRequirement == long.MinValue ? "-" : ((decimal)result.InitialMarginRequirement / 1000000).ToString(),
                            MaintenanceMarginRequirement = result.MaintenanceMarginRequirement == long.MinValue ? "-" : ((decimal)result.MaintenanceMarginRequirement / 1000000).ToString(),
                            CurrMargin = result.CurrMargin == long.MinValue ? "-" : ((decimal)result.CurrMargin / 1000000).ToString(),
                            MarginDeficit = result.MarginDeficit == long.MinValue ? "-" : ((decimal)result.MarginDeficit / 1000000).ToString(),
                            FrozenMargin = result.FrozenMargin == long.MinValue ? "-" : ((decimal)result.FrozenMargin / 1000000).ToString(),
                            FrozenCash = result.FrozenCash == long.MinValue ? "-" : ((decimal)result.FrozenCash / 1000000).ToString(),
                            ReserveBalance = result.ReserveBalance == long.MinValue ? "-" : ((decimal)result.ReserveBalance / 1000000).ToString(),
                            Credit = result.Credit == long.MinValue ? "-" : ((decimal)result.Credit / 1000000).ToString(),
                            Mortgage = result.Mortgage == long.MinValue ? "-" : ((decimal)result.Mortgage / 1000000).ToString(),
                            PreMortgage = result.PreMortgage == long.MinValue ? "-" : ((decimal)result.PreMortgage / 1000000).ToString(),
                            PreCredit = result.PreCredit == long.MinValue ? "-" : ((decimal)result.PreCredit / 1000000).ToString(),
                            PreDeposit = result.PreDeposit == long.MinValue ? "-" : ((decimal)result.PreDeposit / 1000000).ToString(),
                            PreMargin = result.PreMargin == long.MinValue ? "-" : ((decimal)result.PreMargin / 1000000).ToString(),
                            ExchangeMargin = result.ExchangeMargin == long.MinValue ? "-" : ((decimal)result.ExchangeMargin / 1000000).ToString(),
                            DeliveryMargin = result.DeliveryMargin == long.MinValue ? "-" : ((decimal)result.DeliveryMargin / 1000000).ToString(),
                            ExchangeDeliveryMargin = result.ExchangeDeliveryMargin == long.MinValue ? "-" : ((decimal)result.ExchangeDeliveryMargin / 1000000).ToString(),
                            ExerciseIncome = result.ExerciseIncome == long.MinValue ? "-" : ((decimal)result.ExerciseIncome / 1000000).ToString(),
                            IncomeBalance = result.IncomeBalance == long.MinValue ? "-" : ((decimal)result.IncomeBalance / 1000000).ToString(),
                            InterestBase = result.InterestBase == long.MinValue ? "-" : ((decimal)result.InterestBase / 1000000).ToString(),
                            Interest = result.Interest == long.MinValue ? "-" : ((decimal)result.Interest / 1000000).ToString(),
                            CurrencyToSystem = result.CurrencyToSystem,
                            CurrencyToClient = result.CurrencyToClient,
                            CurrencyConversionRate = result.CurrencyConversionRate == long.MinValue ? "-" : ((decimal)result.CurrencyConversionRate / 1000000).ToString(),
                            ConvertedAccountValueAtMkt = result.ConvertedAccountValueAtMkt == long.MinValue ? "-" : ((decimal)result.ConvertedAccountValueAtMkt / 1000000).ToString(),
                            TryExcessEquity = string.IsNullOrEmpty(result.GetItemData("TryExcessEquity")) ? "-" : (decimal.Parse(result.GetItemData("TryExcessEquity")) / 1000000).ToString("N0"),
                            MarketPremium = string.IsNullOrEmpty(result.GetItemData("MarketPremium")) ? "-" : (decimal.Parse(result.GetItemData("MarketPremium")) / 1000000).ToString(),
                            DynamicEquity = string.IsNullOrEmpty(result.GetItemData("DynamicEquity")) ? "-" : (decimal.Parse(result.GetItemData("DynamicEquity")) / 1000000).ToString(),
                            RiskRate = string.IsNullOrEmpty(result.GetItemData("RiskRate")) ? "-" : (decimal.Parse(result.GetItemData("RiskRate")) / 1000000).ToString()
                        };

                        // TryExcessEquity from the initializer is replaced here: a missing,
                        // unparsable or zero value shows "-", and any other value is divided by
                        // 1000000 and formatted by the MarginIsIntegerType setting.
                        decimal tryExcessEquity;
                        decimal.TryParse(result.GetItemData("TryExcessEquity"), out tryExcessEquity);
                        if (tryExcessEquity == decimal.Zero)
                        {
                            margin.TryExcessEquity = "-";
                        }
                        else
                        {
                            tryExcessEquity /= 1000000;
                            // N2 gives two decimals with group separators, e.g. 2500000000 becomes
                            // "2,500.00" in a culture using ',' for groups; Integer and any other
                            // setting use "#", giving "2500" with no separators and any fraction
                            // rounded off.
                            switch (_gobalSetting.MarginIsIntegerType)
                            {
                                case MarginIsIntegerTypeEnum.N2:
                                    margin.TryExcessEquity = tryExcessEquity.ToString("N2");
                                    break;
                                case MarginIsIntegerTypeEnum.Integer:
                                default:
                                    margin.TryExcessEquity = tryExcessEquity.ToString("#");
                                    break;
                            }
                        }

                        requestMargins.Add(margin);
                    }

                    // Commands are fed only after every record was converted, so a decimal.Parse
                    // failure or invalid date on any record throws into the catch and none of that
                    // batch is queued.
                    for (var i = 0; i < requestMargins.Count; i++)
                    {
                        var margin = requestMargins[i];
                        // Each margin is queued under its own channel key.
                        _orderWorkSet.Feed(new MarginCommandWorkSetContext()
                        {
                            Key = margin.ToChannelKey(),
                            Value = new AddAccountMarginCommand() { Margin = margin }
                        });
                    }

                    requestMargins.Clear();
                }
            }
            catch (Exception ex)
            {

                // Failures here go to Trace output rather than _logManager.
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region Helper

        /// <summary>
        /// Splits a spread symbol "legA^legB" into two full leg symbols, writing _SymbolA and
        /// _SymbolB only when both arrive as empty strings; otherwise the refs are left as passed.
        /// </summary>
        public static void GetSymbolAB(string _Symbol, ref string _SymbolA, ref string _SymbolB)
        {
            try
            {
                // IndexOf > 0 requires a '^' that is not the first character; a symbol without one
                // leaves both refs unchanged.
                if (_Symbol.IndexOf("^") > 0 && _SymbolA == "" && _SymbolB == "")
                {
                    string[] syms = _Symbol.Split('^');
                    // Symbols starting with "TC.FO." mix two types: a ".C." or ".P." segment
                    // decides the first leg's type, and the second leg takes the other type with
                    // the first leg's third segment as its root.
                    if (syms[0].StartsWith("TC.FO."))
                    {
                        if (syms[0].Contains(".C.") || syms[0].Contains(".P."))
                        {
                            // Example: "TC.FO.ABC.C.100^M1" gives _SymbolA "TC.O.ABC.C.100" and
                            // _SymbolB "TC.F.ABC.M1".
                            _SymbolA = syms[0].Replace("TC.FO", "TC.O");
                            string[] syms2 = _SymbolA.Split('.');
                            _SymbolB = "TC.F." + syms2[2] + "." + syms[1];
                        }
                        else
                        {
                            // Example: "TC.FO.ABC.M1^M2" gives _SymbolA "TC.F.ABC.M1" and _SymbolB
                            // "TC.O.ABC.M2".
                            _SymbolA = syms[0].Replace("TC.FO", "TC.F");
                            string[] syms2 = _SymbolA.Split('.');
                            _SymbolB = "TC.O." + syms2[2] + "." + syms[1];
                        }
                    }
                    else
                    {
                        // Other spreads keep one type for both legs: "TC.F2" and "TC.O2" collapse
                        // to "TC.F" and "TC.O", and the second leg reuses the first three
                        // segments, e.g. "TC.F2.ABC.M1^M2" gives "TC.F.ABC.M1" and "TC.F.ABC.M2".
                        _SymbolA = syms[0].Replace("TC.F2", "TC.F").Replace("TC.O2", "TC.O");
                        string[] syms2 = _SymbolA.Split('.');
                        // A first leg with fewer than three '.' segments throws here after
                        // _SymbolA was already set, so _SymbolB stays empty.
                        _SymbolB = syms2[0] + "." + syms2[1] + "." + syms2[2] + "." + syms[1];
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go to Trace, and the refs keep whatever was assigned before the failure.
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds a display product code and product name for a plain or spread symbol, preferring
        /// a spread-type label followed by both legs, then leg or symbol names from Util, then the
        /// raw symbol.
        /// </summary>
        public static void GetProductAndProductName(string _Symbol, string _SymbolA, string _SymbolB, string _SpreadType, string _SpreadTypeString, ref string _Product, ref string _ProductName)
        {
            try
            {
                string s_SpreadTypeString = "";
                // The symbol's third '.' segment, when present, narrows the spread-type resource
                // key, e.g. "TC.F.ABC.M1" with spread type 3 looks up "TCoreAPI.SpreadType.k3.ABC"
                // first.
                string[] sybs = _Symbol.Split('.');
                if (sybs.Length >= 3)
                {
                    string s_Code = sybs[2];
                    s_SpreadTypeString = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType + "." + s_Code, "").ToString();
                }
                // A non-empty _SpreadTypeString from the caller overrides the resource lookup
                // above.
                if (!String.IsNullOrEmpty(_SpreadTypeString))
                {
                    s_SpreadTypeString = _SpreadTypeString;
                }
                // Falls back to the resource keyed by spread type alone when neither the narrowed
                // key nor the caller supplied a label.
                if (s_SpreadTypeString == "")
                {
                    s_SpreadTypeString = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType, "").ToString();
                }
                // An empty or "0" spread type, or no label found, means the names are built from
                // the symbols alone.
                if (String.IsNullOrEmpty(_SpreadType) || _SpreadType == "0" || String.IsNullOrEmpty(s_SpreadTypeString))
                {
                    if (_Symbol.IndexOf("^") > 0)
                    {
                        // With both legs known the product becomes the two leg show names joined
                        // with " & " and the name the two leg symbol names; otherwise only the
                        // product is set to the raw symbol and the name is filled at the end.
                        if (_SymbolA != "" && _SymbolB != "")
                        {
                            var symA = Util.GetProductShowName(_SymbolA);
                            var symB = Util.GetProductShowName(_SymbolB);
                            _Product = symA + " & " + symB;

                            var symAName = Util.GetSymbolName(_SymbolA);
                            var symBName = Util.GetSymbolName(_SymbolB);
                            _ProductName = symAName + " & " + symBName;
                        }
                        else
                        {
                            _Product = _Symbol;
                        }
                    }
                    else
                    {
                        // A plain symbol takes its show name and symbol name directly; empty
                        // results are replaced by the fallbacks at the end.
                        _Product = Util.GetProductShowName(_Symbol);
                        _ProductName = Util.GetSymbolName(_Symbol);
                    }
                }
                else
                {
                    // With a spread label both outputs start from it and get the legs appended.
                    _Product = s_SpreadTypeString;
                    _ProductName = s_SpreadTypeString;
                    string symA = Util.GetProductShowName(_SymbolA);
                    string symB = Util.GetProductShowName(_SymbolB);
                    // Example: label "S" with leg show names "A1" and "A2" gives "S A1 & A2".
                    if (symA != "" && symB != "")
                    { _Product += " " + symA + " & " + symB; }
                    else
                    {
                        // If either leg has no show name, the legs come from splitting the raw
                        // symbol at '^'.
                        string[] symes = _Symbol.Split('^');
                        if (symes.Length > 1)
                        {
                            symA = symes[0];
                            string[] SymA2 = symA.Split('.');
                            // A first leg with more than three '.' segments keeps only the
                            // segments from the fourth on, e.g. "TC.F.ABC.M1^M2" appends "M1 &
                            // M2"; a first leg such as "A.B.C." in "A.B.C.^X", whose trimmed part
                            // is empty, falls back to the whole first leg.
                            if (SymA2.Length > 3)
                            {
                                symA = "";
                                for (int i = 3; i < SymA2.Length; i++)
                                {
                                    if (symA.Length > 0)
                                    { symA += "."; }
                                    symA += SymA2[i];
                                }
                            }
                            if (symA == "")
                            { symA = symes[0]; }
                            // Only the part right after the first '^' is used as the second leg;
                            // any further '^' parts are ignored.
                            symB = symes[1];
                            _Product += " " + symA + " & " + symB;
                        }
                        else
                        {
                            // With no '^' the label is replaced, not prefixed, by the symbol's
                            // show name or else the raw symbol.
                            string sym = Util.GetProductShowName(_Symbol);
                            if (sym != "")
                            {
                                _Product = sym;
                            }
                            else
                            {
                                _Product = _Symbol;
                            }
                        }
                    }
                    // The name is built the same way as the product, using symbol names instead of
                    // show names.
                    string symA_name = Util.GetSymbolName(_SymbolA);
                    string symB_name = Util.GetSymbolName(_SymbolB);
                    if (symA_name != "" && symB_name != "")
                    { _ProductName += " " + symA_name + " & " + symB_name; }
                    else
                    {
                        string[] symes = _Symbol.Split('^');
                        if (symes.Length > 1)
                        {
                            symA_name = symes[0];
                            string[] SymA2 = symA_name.Split('.');
                            if (SymA2.Length > 3)
                            {
                                symA_name = "";
                                for (int i = 3; i < SymA2.Length; i++)
                                {
                                    if (symA_name.Length > 0)
                                    { symA_name += "."; }
                                    symA_name += SymA2[i];
                                }
                            }
                            if (symA_name == "")
                            { symA_name = symes[0]; }
                            symB_name = symes[1];
                            _ProductName += " " + symA_name + " & " + symB_name;
                        }
                        else
                        {
                            // A symbol without '^' replaces the label with its symbol name, or the
                            // raw symbol when that is empty.
                            string sym = Util.GetSymbolName(_Symbol);
                            if (sym != "")
                            {
                                _ProductName = sym;
                            }
                            else
                            {
                                _ProductName = _Symbol;
                            }
                        }
                    }
                }
                // Last fallbacks: an empty product becomes the raw symbol, and an empty name
                // copies the product, so the name is filled even when only a product was found.
                if (_Product == "")
                { _Product = _Symbol; }
                if (_ProductName == "")
                { _ProductName = _Product; }
            }
            catch (Exception ex)
            {
                // On any exception the refs keep what was assigned so far and the error goes to
                // Trace.
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
