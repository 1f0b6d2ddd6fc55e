/*
 * Turns account records from the trading API into TradingAccount entries, and turns the service's
 * query and order calls into command objects fed to its stores and work set. Each query method
 * builds a request carrying the caller's txid, wraps it in a store context keyed by the request's
 * ToChannelKey(), and feeds it to _reportStore; when that store is null it logs a warning and
 * drops the request. SendOrder queues an OrderData on _orderWorkSet, DoSendOrder routes an order
 * by its OrderAction, and the GenTCoreNOP builders map OrderData fields onto the API's new-order
 * request types. Account lookups read _accounts under _AccountLock, and position reloads clear
 * _positions under _PositionLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows;

using Puzzle.Predefine.Interfaces;
using Puzzle.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using TCoreAPI;
using TCTradeWrapperAPILib;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IProcessMessageService, Puzzle.Predefine.Interfaces.Services.Order.IAccountService, Puzzle.Predefine.Interfaces.Services.Order.IOrderService
    {
        /// <summary>
        /// Builds a readable product list from the one-letter codes in AccountType, using localized
        /// resource text with English fallbacks.
        /// </summary>
        internal string GetAccountDisplayType(ADIAccount account)
        {
            // Puts a comma after every character and splits on it, so "SF" becomes "S,F," and then
            // {"S","F",""}; the trailing empty item falls to the default branch. A null
            // AccountType makes Regex.Replace throw.
            string[] aTypes = System.Text.RegularExpressions.Regex.Replace(account.AccountType, ".{1}", "$0,").Trim().Split(',');

            StringBuilder displayType = new StringBuilder();
            for (int i = 0; i < aTypes.Length; i++)
            {
                switch (aTypes[i])
                {
                    case "S":
                        displayType.Append(_gobalSetting.GetResource("AccountType.S", "Stock").ToString());
                        break;
                    case "F":
                        displayType.Append(_gobalSetting.GetResource("AccountType.F", "Future").ToString());
                        break;
                    case "O":
                        displayType.Append(_gobalSetting.GetResource("AccountType.O", "Option").ToString());
                        break;
                    default:
                        // Unknown letters and the empty tail item skip the separator, so they
                        // leave no stray "/" behind.
                        continue;
                }
                displayType.Append("/");
            }
            // Each known letter appended a "/" after itself, so the last one is trimmed: "SF"
            // gives "Stock/Future" when the resources hold those fallbacks, and "X" gives an empty
            // string.
            return displayType.ToString().TrimEnd('/');
        }

        /// <summary>
        /// Same character split as GetAccountDisplayType, but yields the set of SymbolType values
        /// the account may trade; unknown letters add nothing, and repeated letters collapse in the
        /// set.
        /// </summary>
        internal HashSet<SymbolType> GetSymbolTypeHashSet(ADIAccount account)
        {
            string[] aTypes = System.Text.RegularExpressions.Regex.Replace(account.AccountType, ".{1}", "$0,").Trim().Split(',');

            HashSet<SymbolType> symbolTypeHashSet = new HashSet<SymbolType>();
            for (int i = 0; i < aTypes.Length; i++)
            {
                switch (aTypes[i])
                {
                    case "S":
                        symbolTypeHashSet.Add(SymbolType.Stock);
                        break;
                    case "F":
                        symbolTypeHashSet.Add(SymbolType.Futures);
                        break;
                    case "O":
                        symbolTypeHashSet.Add(SymbolType.Options);
                        break;
                }
            }
            return symbolTypeHashSet;
        }

        /// <summary>
        /// Expands API accounts into TradingAccount entries and fills the name caches. One entry is
        /// added per non-empty exchange per non-empty AccountType character, so AccountType "SF"
        /// with OrderExchange "A:B" yields four entries that differ only in OrderExchange.
        /// </summary>
        protected List<TradingAccount> FetchTradingAccount(int type, string accountMask, int count, List<ADIAccount> fromTCoreAccounts, Boolean bGroup = false)
        {
            List<TradingAccount> toAccounts = new List<TradingAccount>();

            foreach (ADIAccount account in fromTCoreAccounts)
            {
                // The non-short-circuit | still gives a plain OR here: every account passes when
                // bGroup is true, and otherwise only accounts with Status 2 pass.
                if (account.Status == 2 | bGroup)
                {
                    // "BrokerID-Account" is the same key format IsGroupAccount uses against
                    // _accounts.
                    String iKey = String.Format("{0}-{1}", account.BrokerID, account.Account);
                    // "SF" becomes "S/F/" and then "S/F" before each letter is swapped for its
                    // resource text. FindResource throws when a key is missing, so the WPF
                    // application must define all three.
                    string displayType = System.Text.RegularExpressions.Regex.Replace(account.AccountType, ".{1}", "$0/").Trim().TrimEnd('/');
                    displayType = displayType.Replace("S", Application.Current.FindResource("AccountType.S").ToString());
                    displayType = displayType.Replace("F", Application.Current.FindResource("AccountType.F").ToString());
                    displayType = displayType.Replace("O", Application.Current.FindResource("AccountType.O").ToString());
                    // Indexer assignment overwrites on a repeated key, so the last account with
                    // the same broker and account ID wins in both caches.
                    _accountsName[iKey] = account.AccountName;
                    // Gives labels such as "1234 (Name)(Stock/Future)" from the account ID, name
                    // and localized types.
                    _accountsShowName[iKey] = String.Format("{0} ({1})({2})", account.Account, account.AccountName, displayType);

                    // Colon-separated exchanges; empty pieces from leading, trailing or doubled
                    // colons are skipped below.
                    String[] aExchanges = account.OrderExchange.Split(':');
                    // Splitting on the empty pattern returns one item per character plus empty
                    // items at both ends, which is why the inner loop filters empty strings.
                    String[] aAccounts = System.Text.RegularExpressions.Regex.Split(account.AccountType, string.Empty);
                    foreach (String exchange in aExchanges)
                    {
                        if (String.IsNullOrEmpty(exchange) == false)
                        {
                            foreach (String accountType in aAccounts)
                            {
                                if (String.IsNullOrEmpty(accountType) == false)
                                {
                                    // The group flag follows the caller's bGroup argument, not any
                                    // field of the account itself.
                                    AccountGroupType groupType = AccountGroupType.Normal;

                                    if (bGroup)
                                    {
                                        groupType = AccountGroupType.Group;
                                    }
                                    TradingAccount tract = new TradingAccount
                                    {
                                        AccountId = account.Account,
                                        AccountName = account.AccountName,
                                        AccountType = account.AccountType,
                                        BrokerId = account.BrokerID,
                                        BrokerName = account.BrokerName,
                                        LoginId = account.LoginID,
                                        OrderExchange = exchange,
                                        AccountGroupType = groupType
                                    };

                                    if (tract.AccountGroupType == AccountGroupType.Group)
                                    {
                                        // Maps the account's string code to the group order type.
                                        // An empty or unrecognised code becomes Multiplier, the
                                        // same as "11". It is set before the sub-accounts are
                                        // read, as each of them copies it.
                                        string sGrpAcctOrdType = account.GetStringItem("GrpAcctOrdType");
                                        switch (sGrpAcctOrdType)
                                        {
                                            case "10":
                                                tract.GrpAcctOrdType = GrpAcctOrdTypeType.DefinedQty;
                                                break;
                                            case "11":
                                                tract.GrpAcctOrdType = GrpAcctOrdTypeType.Multiplier;
                                                break;
                                            case "21":
                                                tract.GrpAcctOrdType = GrpAcctOrdTypeType.AutoOpenClose;
                                                break;
                                            case "22":
                                                tract.GrpAcctOrdType = GrpAcctOrdTypeType.AssignQty;
                                                break;
                                            default:
                                                tract.GrpAcctOrdType = GrpAcctOrdTypeType.Multiplier;
                                                break;
                                        }

                                        // Only group entries read sub-accounts; each group entry
                                        // for each exchange and type character gets its own copy
                                        // of the list.
                                        int subaccount_count = account.GetSubAccountCount();
                                        for (int i = 0; i < subaccount_count; i++)
                                        {
                                            // Each record is expected as broker:account:type:qty;
                                            // a record with fewer than four colon-separated parts
                                            // throws IndexOutOfRangeException and ends the whole
                                            // fetch.
                                            string[] subaccount_data = account.GetSubAccountData(i).Split(':');
                                            string iBrokerId = subaccount_data[0];
                                            string iAccountId = subaccount_data[1];
                                            string iAccountType = subaccount_data[2];
                                            int qtyOrMultiplier = 1;
                                            // TryParse writes 0 on failure, so the multiplier is
                                            // reset to 1; "abc" becomes 1, while "0" or "-2" parse
                                            // and are kept as given.
                                            if (!int.TryParse(subaccount_data[3], out qtyOrMultiplier))
                                            {
                                                qtyOrMultiplier = 1;
                                            }
                                            SubAccount subAccount = new SubAccount
                                            {
                                                BrokerId = iBrokerId,
                                                AccountId = iAccountId,
                                                AccountType = iAccountType,
                                                QtyOrMultiplier = qtyOrMultiplier,
                                                GrpAcctOrdType = tract.GrpAcctOrdType
                                            };
                                            tract.SubAccounts.Add(subAccount);
                                        }
                                    }

                                    // Display text and symbol types come from the whole
                                    // AccountType string, so every entry for the account carries
                                    // all its types, not just the character of this loop turn.
                                    tract.DisplayAccountType = GetAccountDisplayType(account);
                                    tract.SymbolTypeHashSet.UnionWith(GetSymbolTypeHashSet(account));
                                    toAccounts.Add(tract);
                                }
                            }
                        }
                    }
                }
            }
            return toAccounts;
        }

        /// <summary>
        /// Requests the execution reports for one account and symbol type; no result is returned
        /// here, and nothing is queued when _reportStore is null.
        /// </summary>
        public void QueryExecutionReport(string exchange, SymbolType symbolType, string brokerId, string accountId, string txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryExecutionReport[{1},{2},{3},{4}] txid[{5}] fail, _reportStore is null", _shortID, exchange, symbolType, brokerId, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryExecutionReport[{1},{2},{3},{4}] txid[{5}]", _shortID, exchange, symbolType, brokerId, accountId, txid));
            ReportRequest reportRequest = new ReportRequest
            {
                Command = ReportCommand.ExecutionReportRequest,
                Exchange = exchange,
                SymbolType = symbolType,
                BrokerID = brokerId,
                Account = accountId,
                TxID = txid
            };
            // The channel key comes from the request itself, so the store can route requests for
            // the same channel together.
            ReportCommandContext comandContext = new ReportCommandContext() {
                Key = reportRequest.ToChannelKey(),
                Value = reportRequest
            };
            _reportStore.Feed(comandContext);
        }

        /// <summary>
        /// With bFromServer true, cached positions are discarded and the trade API is asked to
        /// reload account data; otherwise the request goes through the report store like the other
        /// queries.
        /// </summary>
        public void QueryPosition(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid, Boolean bFromServer)
        {
            if (bFromServer)
            {
                // A timeout of -1 waits without limit for the writer lock, so this blocks until
                // all readers of _positions have released it.
                _PositionLock.AcquireWriterLock(-1);
                // Clearing first means readers see no positions until the server reply refills the
                // cache.
                _positions.Clear();
                _PositionLock.ReleaseWriterLock();

                // Called after the lock is released, so the API call does not hold the position
                // lock.
                _tradeApi.QueryAccountData(6, brokerId, accountId);
            }
            else
            {
                // Calls the five-argument overload below; bFromServer is not passed on.
                QueryPosition(exchange, brokerId, accountId, symbols, txid);
            }
        }

        /// <summary>
        /// Non-group position query; it sends IsGroupAccount false, while QueryGrpAcctPosition
        /// sends true with otherwise identical fields.
        /// </summary>
        public void QueryPosition(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryPosition[{1},{2},{3}] txid[{4}] fail, _reportStore is null", _shortID, exchange, brokerId, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryPosition[{1},{2},{3}] txid[{4}]", _shortID, exchange, brokerId, accountId, txid));

            bool isGroupAccount = false;

            PositionRequestCommand positionCommand = new PositionRequestCommand
            {
                Exchange = exchange,
                Symbols = symbols,
                BrokerID = brokerId,
                AccountID = accountId,
                IsGroupAccount = isGroupAccount,
                TxID = txid
            };
            PositionCommandStoreContext comandContext = new PositionCommandStoreContext
            {
                Key = positionCommand.ToChannelKey(),
                Value = positionCommand
            };
            _reportStore.Feed(comandContext);
        }

        /// <summary>
        /// Group-account position query; it differs from QueryPosition only in setting
        /// IsGroupAccount to true.
        /// </summary>
        public void QueryGrpAcctPosition(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryGrpAcctPosition[{1},{2},{3}] txid[{4}] fail, _reportStore is null", _shortID, exchange, brokerId, accountId, txid));
                return;
            }


            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryGrpAcctPosition[{1},{2},{3}] txid[{4}]", _shortID, exchange, brokerId, accountId, txid));
            PositionRequestCommand positionCommand = new PositionRequestCommand
            {
                Exchange = exchange,
                Symbols = symbols,
                BrokerID = brokerId,
                AccountID = accountId,
                IsGroupAccount = true,
                TxID = txid
            };
            PositionCommandStoreContext comandContext = new PositionCommandStoreContext
            {
                Key = positionCommand.ToChannelKey(),
                Value = positionCommand
            };
            _reportStore.Feed(comandContext);
        }

        /// <summary>
        /// Sends a MarginRequest command with no callback, so any result must reach callers by
        /// another path than this call.
        /// </summary>
        public void QueryMargin(string brokerId, string accountId, string txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryMargin[{1},{2}] txid[{3}] fail, _reportStore is null", _shortID, brokerId, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryMargin[{1},{2}] txid[{3}]", _shortID, brokerId, accountId, txid));
            MarginRequestCommand marginCommand = new MarginRequestCommand
            {
                CommandType = MarginCommandType.MarginRequest,
                BrokerID = brokerId,
                AccountID = accountId,
                TxID = txid
            };
            MarginCommandStoreContext comandContext = new MarginCommandStoreContext
            {
                Key = marginCommand.ToChannelKey(),
                Value = marginCommand
            };
            _reportStore.Feed(comandContext);
        }

        /// <summary>
        /// Same as the overload above but sends a MarginQuery command and carries the caller's
        /// callback, converted to Action&lt;object&gt; by Convert.
        /// </summary>
        public void QueryMargin(string brokerId, string accountId, string txid, Action<BalanceMargin> callback)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryMargin[{1},{2}] txid[{3}] fail, _reportStore is null", _shortID, brokerId, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryMargin[{1},{2}] txid[{3}]", _shortID, brokerId, accountId, txid));
            MarginRequestCommand marginCommand = new MarginRequestCommand
            {
                CommandType = MarginCommandType.MarginQuery,
                BrokerID = brokerId,
                AccountID = accountId,
                TxID = txid,
                Callback = Convert<BalanceMargin>(callback)
            };
            MarginCommandStoreContext comandContext = new MarginCommandStoreContext
            {
                Key = marginCommand.ToChannelKey(),
                Value = marginCommand
            };
            _reportStore.Feed(comandContext);
        }
        /// <summary>
        /// Queues a hedge-pool request for one account through the report store, in the same way as
        /// the other queries.
        /// </summary>
        public void QueryHedgePool(string brokerId, string accountId, string txid)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryHedgePool[{1},{2}] txid[{3}] fail, _reportStore is null", _shortID, brokerId, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryHedgePool[{1},{2}] txid[{3}]", _shortID, brokerId, accountId, txid));
            Command.HedgePoolRequestCommand hedgePoolCommand = new Command.HedgePoolRequestCommand
            {
                BrokerID = brokerId,
                AccountID = accountId,
                TxID = txid
            };
            Context.HedgePoolCommandStoreContext comandContext = new Context.HedgePoolCommandStoreContext
            {
                Key = hedgePoolCommand.ToChannelKey(),
                Value = hedgePoolCommand
            };
            _reportStore.Feed(comandContext);
        }

        /// <summary>
        /// Maps a return code from the trading API to a fixed message: 0 is the success text, and
        /// -10 to -15, -20 and -22 to -25 each have their own text.
        /// </summary>
        public static string GetTCoreAPIReturnErrorDescription(int errID)
        {
            if (errID == 0)
            {
                return "请求发送成功";
            }
            if (errID == -10)
            {
                return "Unknow Error";
            }
            if (errID == -11)
            {
                return @"买卖别不对";
            }
            if (errID == -12)
            {
                return @"複式单商品代码解晰错误";
            }
            if (errID == -13)
            {
                return @"下单帐号, 不可下此交易所商品";
            }
            if (errID == -14)
            {
                return @"下单错误, 不支援的价格或 OrderType 或 TimeInForce";
            }
            if (errID == -15)
            {
                return @"不支援证券下单";
            }
            if (errID == -20)
            {
                return @"连线未建立";
            }
            if (errID == -22)
            {
                return @"价格的TickSize错误";
            }
            if (errID == -23)
            {
                return @"下单数量超过该商品的上下限";
            }
            if (errID == -24)
            {
                return @"下单数量错误";
            }
            if (errID == -25)
            {
                return @"价格不能小于0";
            }
            // Any other code, such as -21, -16 or any positive value, gets this generic fallback.
            return @"未知错误!!";
        }

        /// <summary>
        /// True only when the "BrokerId-AccountId" key is present in _accounts and marked as a
        /// group; a missing key gives false.
        /// </summary>
        protected bool IsGroupAccount(string BrokerId, string AccountId)
        {
            string account_key = string.Format("{0}-{1}", BrokerId, AccountId);

            // A reader lock with infinite wait; both return paths below release it before leaving.
            _AccountLock.AcquireReaderLock(-1);
            if (_accounts.ContainsKey(account_key))
            {
                if (_accounts[account_key].AccountGroupType == AccountGroupType.Group)
                {
                    _AccountLock.ReleaseReaderLock();
                    return true;
                }
            }
            _AccountLock.ReleaseReaderLock();
            return false;
        }

        public void QueryFilledReport(string exchange, SymbolType symbolType, string brokerId, string accountId, string txid, Action<List<FilledReport>> callback)
        {
            if (_reportStore == null)
            {
                _logManager.Warn(string.Format("[{0}] TCoreOrderService QueryFilledReport[{1},{2},{3},{4}] txid[{5}] fail, _reportStore is null", _shortID, exchange, symbolType, brokerId, accountId, txid));
                return;
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService QueryFilledReport[{1},{2},{3},{4}] txid[{5}]", _shortID, exchange, symbolType, brokerId, accountId, txid));
            ReportRequest reportRequest = new ReportRequest
            {
                Command = ReportCommand.FilledReportRequest,
                Exchange = exchange,
                SymbolType = symbolType,
                BrokerID = brokerId,
                Account = accountId,
                TxID = txid,
                Callback = Convert<List<FilledReport>>(callback)
            };
            ReportCommandContext comandContext = new ReportCommandContext()
            {
                Key = reportRequest.ToChannelKey(),
                Value = reportRequest
            };
            _reportStore.Feed(comandContext);
        }

        /// <summary>
        /// Calls the callback at once on the caller's thread with the _portfolios field itself, so
        /// the callback sees the service's own list. A null callback throws NullReferenceException.
        /// </summary>
        public void QueryPortfolio(string txid, Action<List<Portfolio>> callback)
        {
            callback(_portfolios);
        }

        /// <summary>
        /// Wraps a typed callback so it can be stored as Action&lt;object&gt;; the wrapper casts
        /// its argument to T, so passing an object of another type throws InvalidCastException.
        /// </summary>
        public Action<object> Convert<T>(Action<T> myActionT)
        {
            // Null maps to null rather than to a wrapper, so a missing callback stays detectable.
            if (myActionT == null) return null;
            else return new Action<object>(o => { myActionT((T)o); });
        }

        /// <summary>
        /// When already connected, OnInitialized is raised at once with false; otherwise Init
        /// starts unless a connection attempt is already under way.
        /// </summary>
        public void Initialize()
        {
            if (_isConnected)
            {
                if (OnInitialized != null)
                {
                    OnInitialized(false);
                }
            }
            else
            {
                // The check and the set of _isConnecting happen under lockObj, so two concurrent
                // callers cannot both start Init; the second one returns without doing anything.
                lock (lockObj)
                {
                    if (_isConnecting == false)
                    {
                        _isConnecting = true;
                        Init();
                    }
                }
            }
        }

        /// <summary>
        /// Queues the order rather than sending it at once; a null order or a missing work set is
        /// only logged, and the order is dropped.
        /// </summary>
        public void SendOrder(OrderData ordData)
        {
            if (ordData != null && _orderWorkSet != null)
            {
                _logManager.Info(string.Format("[{0}] TCoreOrderService SendOrder[{1}]", _shortID, ordData.ToString()));

                // Keying by the order's channel key lets the work set group orders that share a
                // channel.
                OrderCommandWorkSetContext orderContext = new OrderCommandWorkSetContext
                {
                    Key = ordData.ToChannelKey(),
                    Value = ordData
                };
                _orderWorkSet.Feed(orderContext);
            }
            else
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService Null OrderData or _orderWorkSet is null", _shortID));
            }
        }

        /// <summary>
        /// Routes one order by its OrderAction; null data and any action not listed below are
        /// ignored without a log.
        /// </summary>
        protected void DoSendOrder(OrderData ordData)
        {
            if (ordData != null)
            {
                if (OrderAction.NewOrder.Equals(ordData.OrderAction))
                {
                    // New orders are sent only when GetNoMktTransByOrderMatrix returns true; on
                    // false the order is dropped here without any log.
                    if (GetNoMktTransByOrderMatrix(ordData) == false)
                    {
                        return;
                    }
                    NewOrder(ordData);
                }
                else if (OrderAction.CancelOrder.Equals(ordData.OrderAction))
                {
                    // A cancel needs only the ReportID of the existing order; the other fields are
                    // not used.
                    CancelOrder(ordData.ReportID);
                }
                else if (OrderAction.ReplacePrice.Equals(ordData.OrderAction))
                {
                    ReplacePriceOrder(ordData);
                }
                else if (OrderAction.ReplaceQty.Equals(ordData.OrderAction))
                {
                    ReplaceQtyOrder(ordData);
                }
                else if (OrderAction.ReplacePriceAndQty.Equals(ordData.OrderAction))
                {
                    ReplacePriceAndQtyOrder(ordData);
                }
            }
        }

        /// <summary>
        /// Maps TimeInForce to the API's integer codes: FillAndKill 3, FOK 2, IOC 1, and every
        /// other value 0.
        /// </summary>
        protected int GetTCoreTimeInForce(TimeInForce timeInForce)
        {
            switch (timeInForce)
            {
                case TimeInForce.FillAndKill:
                    return 3;
                case TimeInForce.FOK:
                    return 2;
                case TimeInForce.IOC:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Maps OpenCloseType to the API's position-effect codes as listed; any value not named
        /// here returns 4.
        /// </summary>
        protected int GetTCorePositionEffect(OpenCloseType openClose)
        {
            switch (openClose)
            {
                case OpenCloseType.Unknown:
                    return -1;
                case OpenCloseType.None:
                    return 0;
                case OpenCloseType.Open:
                    return 1;
                case OpenCloseType.CloseT:
                    return 11;
                case OpenCloseType.CloseY:
                    return 10;
                case OpenCloseType.Auto:
                    return 5;
                case OpenCloseType.CloseToday:
                    return 2;
                case OpenCloseType.Close:
                    return 3;
                default:
                    return 4;
            }
        }

        /// <summary>
        /// Prefix plus a new GUID, for example "svc" followed by a 36-character GUID; the default
        /// empty prefix returns the bare GUID.
        /// </summary>
        protected string GenUserKey(string serviceKeyBase = "")
        {
            return serviceKeyBase + Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Builds a stock new-order request from OrderData. Unlike GenTCoreNOPFutOpt it sets no
        /// PositionEffect, TouchField or TouchCondition, and any exception makes it return null,
        /// which callers must check.
        /// </summary>
        protected NOPStock GenTCoreNOPStock(OrderData ordData, string strSubOrdData)
        {
            NOPStock nop_req = new NOPStock();

            try
            {
                nop_req.Symbol = ordData.Symbol;
                nop_req.BrokerID = ordData.BrokerId;
                nop_req.Account = ordData.AccountId;
                nop_req.OrderType = (int)ordData.OrderType;
                // Price, StopPrice and TouchPrice all go through ConvertPriceFromOrderDataPrice,
                // so a null price becomes "0".
                nop_req.Price = ConvertPriceFromOrderDataPrice(ordData.Symbol, ordData.DisplayPrice);
                nop_req.StopPrice = ConvertPriceFromOrderDataPrice(ordData.Symbol, ordData.StopPrice);
                nop_req.TouchPrice = ConvertPriceFromOrderDataPrice(ordData.Symbol, ordData.TouchPrice);
                nop_req.TimeInForce = GetTCoreTimeInForce(ordData.TimeInForce);
                nop_req.OrderQty = ordData.OrderQty;
                // Any BSType other than Buy, including unset values, is sent as side 2.
                nop_req.Side = (BSType.Buy.Equals(ordData.BSType)) ? 1 : 2;
                nop_req.Synthetic = ordData.Synthetic;
                nop_req.UserKey1 = ordData.UserKey1;
                nop_req.UserKey2 = ordData.UserKey2;
                nop_req.UserKey3 = ordData.UserKey3;
                nop_req.Strategy = ordData.Strategy;
                nop_req.SlicedType = ordData.SlicedType;
                nop_req.DiscloseQty = ordData.DiscloseQty;
                nop_req.Variance = ordData.Variance;
                nop_req.Interval = ordData.Interval;
                nop_req.LeftoverAction = ordData.LeftoverAction;
                nop_req.GroupID = ordData.GroupID;
                nop_req.GroupType = ordData.GroupType;
                nop_req.Breakeven = ordData.Breakeven;
                nop_req.BreakevenOffset = ordData.BreakevenOffset;
                nop_req.TrailingField = ordData.TrailingField;
                nop_req.TrailingType = ordData.TrailingType;
                nop_req.TrailingAmount = ordData.TrailingAmount;

                // TCoreExtCommand_FitOrderFreq is always appended last, after the caller's
                // ExtCommands when present.
                string strExtCommands = string.Empty;
                if (String.IsNullOrEmpty(ordData.ExtCommands))
                {
                    strExtCommands = TCoreExtCommand_FitOrderFreq;
                }
                else
                {
                    strExtCommands = ordData.ExtCommands + ";" + TCoreExtCommand_FitOrderFreq;
                }

                // Sub-order data, when given, goes first: ExtCommands "A" with sub-order data "B"
                // gives "B;A;" followed by the frequency command.
                if (string.IsNullOrEmpty(strSubOrdData))
                {
                    nop_req.ExtCommands = string.Format("{0}", strExtCommands);
                }
                else
                {
                    nop_req.ExtCommands = string.Format("{0};{1}", strSubOrdData, strExtCommands);
                }
                // Auto-additional orders are flagged through ChasePrice with a fixed marker
                // string.
                if (ordData.AutoAdditional)
                {
                    nop_req.ChasePrice = "AdditionalOrder";
                }
            }
            catch
            {
                // The exception is swallowed without logging, and the caller receives null in
                // place of a half-filled request.
                nop_req = null;
            }

            return nop_req;
        }

        /// <summary>
        /// Returns "0" for null. A price starting with an entry of Define_Price_String is
        /// uppercased and given a "+0T" offset unless it already ends in T with a sign; every other
        /// price goes through TCoreAPI.Util.ConvertToTrade.
        /// </summary>
        private string ConvertPriceFromOrderDataPrice(string symbol, string price)
        {
            string converted_price = "";

            if (price != null)
            {
                foreach (string x in Define_Price_String)
                {
                    // StartsWith is checked on the price as given, so matching is case-sensitive
                    // even though the result is uppercased.
                    if (price.StartsWith(x) == true)
                    {
                        if (price.ToUpper().EndsWith("T") == true)
                        {
                            // With P as a listed prefix, "P+2T" is kept as is, while "PT" has no
                            // sign, falls through, and becomes "PT+0T".
                            if ((price.ToUpper().Contains("+") == true) || (price.ToUpper().Contains("-") == true))
                            {
                                converted_price = price.ToUpper();
                                break;
                            }
                        }
                        // Reached for prefixed prices without a signed T offset: "P" becomes
                        // "P+0T"; the break stops at the first matching prefix.
                        converted_price = price.ToUpper() + "+0T";
                        break;
                    }
                }
            }
            else
            {
                converted_price = "0";
            }

            // An empty result here means no prefix matched a non-null price, so the value is
            // converted numerically for this symbol.
            if (converted_price == "")
            {
                converted_price = TCoreAPI.Util.ConvertToTrade(symbol, price).ToString();
            }
            return converted_price;
        }
        /// <summary>
        /// Futures and options version of the request builder: the same field mapping as the stock
        /// one, plus PositionEffect, TouchField and TouchCondition; on an exception it writes a
        /// trace line and returns null.
        /// </summary>
        protected NOPFutOpt GenTCoreNOPFutOpt(OrderData ordData, string strSubOrdData)
        {
            NOPFutOpt nop_req = new NOPFutOpt();

            try
            {
                nop_req.Symbol = ordData.Symbol;
                nop_req.BrokerID = ordData.BrokerId;
                nop_req.Account = ordData.AccountId;
                nop_req.OrderType = (int)ordData.OrderType;
                nop_req.Price = ConvertPriceFromOrderDataPrice(ordData.Symbol, ordData.DisplayPrice);
                nop_req.StopPrice = ConvertPriceFromOrderDataPrice(ordData.Symbol, ordData.StopPrice);
                nop_req.TouchPrice = ConvertPriceFromOrderDataPrice(ordData.Symbol, ordData.TouchPrice);
                nop_req.TimeInForce = GetTCoreTimeInForce(ordData.TimeInForce);
                nop_req.OrderQty = ordData.OrderQty;
                nop_req.Side = (BSType.Buy.Equals(ordData.BSType)) ? 1 : 2;
                // OpenClose goes through GetTCorePositionEffect, so an unmapped value is sent as
                // 4.
                nop_req.PositionEffect = GetTCorePositionEffect(ordData.OpenClose);
                nop_req.Synthetic = ordData.Synthetic;
                nop_req.UserKey1 = ordData.UserKey1;
                nop_req.UserKey2 = ordData.UserKey2;
                nop_req.UserKey3 = ordData.UserKey3;
                nop_req.Strategy = ordData.Strategy;
                nop_req.SlicedType = ordData.SlicedType;
                nop_req.DiscloseQty = ordData.DiscloseQty;
                nop_req.Variance = ordData.Variance;
                nop_req.Interval = ordData.Interval;
                nop_req.LeftoverAction = ordData.LeftoverAction;
                nop_req.GroupID = ordData.GroupID;
                nop_req.GroupType = ordData.GroupType;
                nop_req.Breakeven = ordData.Breakeven;
                nop_req.BreakevenOffset = ordData.BreakevenOffset;
                nop_req.TrailingField = ordData.TrailingField;
                nop_req.TrailingType = ordData.TrailingType;
                nop_req.TrailingAmount = ordData.TrailingAmount;
                nop_req.TouchField = ordData.TouchField;
                nop_req.TouchCondition = ordData.TouchCondition;

                string strExtCommands = string.Empty;
                if (String.IsNullOrEmpty(ordData.ExtCommands))
                {
                    strExtCommands = TCoreExtCommand_FitOrderFreq;
                }
                else
                {
                    strExtCommands = ordData.ExtCommands + ";" + TCoreExtCommand_FitOrderFreq;
                }

                if (string.IsNullOrEmpty(strSubOrdData))
                {
                    nop_req.ExtCommands = string.Format("{0}", strExtCommands);
                }
                else
                {
                    nop_req.ExtCommands = string.Format("{0};{1}", strSubOrdData, strExtCommands);
                }
                if (ordData.AutoAdditional)
                {
                    nop_req.ChasePrice = "AdditionalOrder";
                }
            }
            catch (Exception ex)
            {
                // The message and stack trace go to Trace only; callers learn of the failure
                // solely through the null return.
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                nop_req = null;
            }
            return nop_req;
        }
    }
}
