/*
 * Holds trading accounts under one reader/writer lock and answers lookups for the account combo
 * box. Each account is indexed three ways: by broker, account and order exchange; by display name,
 * where several accounts can share a name; and by its string form for membership tests. Callers
 * Clear, then AddTradingAccount for each account, set FilterSymbolInfo and read FilterCollection
 * for the names to show. GetRealTradingAccount maps a chosen name or broker/account pair back to
 * an account that fits the filter's exchange and symbol type.
 */
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AccountSearch.Model
{
    public class TradingAccountCollection
    {
        public Puzzle.Predefine.Domains.SymbolInfoBase FilterSymbolInfo { get; set; }
        /// <summary>
        /// With no filter symbol, returns every display name. Otherwise a name is listed if any of
        /// its accounts has the filter's exchange code as OrderExchange and the filter's symbol
        /// type in SymbolTypeHashSet. Example: name A with accounts on exchanges X and Y and a
        /// filter on Y lists A once. A new list is built on each read, and any exception yields an
        /// empty list.
        /// </summary>
        public List<string> FilterCollection
        {
            get
            {
                try
                {
                    readerWriterLockSlim.EnterReadLock();
                    if (FilterSymbolInfo == null)
                    {
                        return displayNameMap.Keys.ToList();
                    }
                    AccountSearchModule.m_objCommonLogs.Debug(this, "=========[FilterCollection] FilterSymbolInfo.ExchangeInfo.Code=" + FilterSymbolInfo.ExchangeInfo.Code + " FilterSymbolInfo.SymbolType="+ FilterSymbolInfo.SymbolType);
                    List<string> filteredNames = new List<string>();
                    foreach (var item in displayNameMap)
                    {
                        for (int i = 0; i < item.Value.Count; i++)
                        {
                            TradingAccount tradingAccount = item.Value[i];
                            AccountSearchModule.m_objCommonLogs.Debug(this, "[FilterCollection] " + item.Key + " BrokerId =" + tradingAccount.BrokerId + " AccountId=" + tradingAccount.AccountId + " OrderExchange=" + tradingAccount.OrderExchange);
                            foreach (var symbolType in tradingAccount.SymbolTypeHashSet)
                            {
                                AccountSearchModule.m_objCommonLogs.Debug(this, "[FilterCollection] symbolType=" + symbolType);
                            }
                            if (tradingAccount.OrderExchange == FilterSymbolInfo.ExchangeInfo.Code
                                && tradingAccount.SymbolTypeHashSet.Contains(FilterSymbolInfo.SymbolType))
                            {
                                filteredNames.Add(item.Key);
                                AccountSearchModule.m_objCommonLogs.Debug(this, "[FilterCollection] add!!!!");
                                // Stops at the first matching account so each name is added only
                                // once.
                                break;
                            }
                        }
                    }

                    return filteredNames;
                }
                catch (Exception)
                {
                    // ignored
                }
                finally
                {
                    // Releases the lock only if it was actually taken, so a failure in
                    // EnterReadLock does not lead to an unmatched exit.
                    if (readerWriterLockSlim.IsReadLockHeld)
                        readerWriterLockSlim.ExitReadLock();
                }
                return new List<string>();
            }
        }

        /// <summary>
        /// Guards all three indexes; readers can run together while Clear and AddTradingAccount
        /// take exclusive access.
        /// </summary>
        private readonly ReaderWriterLockSlim readerWriterLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// Broker id to account id to order exchange to account; the first account added for a
        /// given triple is kept and later ones with the same triple are not stored here.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, Dictionary<string, TradingAccount>>> map = new Dictionary<string, Dictionary<string, Dictionary<string, TradingAccount>>>();
        /// <summary>
        /// String forms of every added account, read only by IsContains.
        /// </summary>
        private readonly HashSet<string> allTradingAccount = new HashSet<string>();
        /// <summary>
        /// Display name to accounts in insertion order; every add appends, so adding the same
        /// account twice lists it twice.
        /// </summary>
        private readonly Dictionary<string, List<TradingAccount>> displayNameMap = new Dictionary<string, List<TradingAccount>>();

        /// <summary>
        /// Empties all three indexes together under the write lock so readers never see them out of
        /// step; exceptions are swallowed.
        /// </summary>
        public void Clear()
        {
            try
            {
                readerWriterLockSlim.EnterWriteLock();
                map.Clear();
                allTradingAccount.Clear();
                displayNameMap.Clear();
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                if (readerWriterLockSlim.IsWriteLockHeld)
                    readerWriterLockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// Creates missing levels of the nested map on demand before storing the account.
        /// Exceptions are swallowed, so an account that cannot be indexed, such as one with a null
        /// key field, may be left partly added.
        /// </summary>
        public void AddTradingAccount(TradingAccount tradingAccount)
        {
            try
            {
                readerWriterLockSlim.EnterWriteLock();
                if (!map.ContainsKey(tradingAccount.BrokerId))
                {
                    map.Add(tradingAccount.BrokerId, new Dictionary<string, Dictionary<string, TradingAccount>>());
                }
                if (!map[tradingAccount.BrokerId].ContainsKey(tradingAccount.AccountId))
                {
                    map[tradingAccount.BrokerId].Add(tradingAccount.AccountId, new Dictionary<string, TradingAccount>());
                }
                if (!map[tradingAccount.BrokerId][tradingAccount.AccountId].ContainsKey(tradingAccount.OrderExchange))
                {
                    map[tradingAccount.BrokerId][tradingAccount.AccountId].Add(tradingAccount.OrderExchange, tradingAccount);
                }

                var displayName = tradingAccount.DisplayName;
                if (!displayNameMap.ContainsKey(displayName))
                {
                    displayNameMap.Add(displayName, new List<TradingAccount>());
                }
                displayNameMap[displayName].Add(tradingAccount);

                var account = tradingAccount.ToString();
                if (!allTradingAccount.Contains(account))
                {
                    allTradingAccount.Add(account);
                }
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                if (readerWriterLockSlim.IsWriteLockHeld)
                    readerWriterLockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// With no filter, returns the first account under the name. With a filter, returns the
        /// first one whose exchange and symbol type match. Returns null for an unknown name or no
        /// match. Unlike the other members, exceptions are rethrown to the caller.
        /// </summary>
        public TradingAccount GetRealTradingAccount(string displayName)
        {
            try
            {
                readerWriterLockSlim.EnterReadLock();
                if (displayNameMap.ContainsKey(displayName))
                {
                    if (FilterSymbolInfo == null)
                    {
                        if (displayNameMap[displayName].Count > 0)
                        {
                            return displayNameMap[displayName].First();
                        }
                    }
                    // Reached with no filter only when the name's list is empty, so the loop body
                    // then never runs.
                    for (int i = 0; i < displayNameMap[displayName].Count; i++)
                    {
                        TradingAccount tradingAccount = displayNameMap[displayName][i];
                        if (tradingAccount.OrderExchange == FilterSymbolInfo.ExchangeInfo.Code
                            && tradingAccount.SymbolTypeHashSet.Contains(FilterSymbolInfo.SymbolType))
                        {
                            return tradingAccount;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (readerWriterLockSlim.IsReadLockHeld)
                    readerWriterLockSlim.ExitReadLock();
            }
            return null;
        }

        /// <summary>
        /// With no filter, returns the first exchange entry in the dictionary's enumeration order.
        /// With a filter, returns only the entry keyed by the filter's exchange code, and only if
        /// its symbol types include the filter's type; otherwise returns null.
        /// </summary>
        public TradingAccount GetRealTradingAccount(string brokerId, string accountId)
        {
            try
            {
                readerWriterLockSlim.EnterReadLock();
                if (map.ContainsKey(brokerId) && map[brokerId].ContainsKey(accountId))
                {
                    if (FilterSymbolInfo == null)
                    {
                        if (map[brokerId][accountId].Count > 0)
                        {
                            var item = map[brokerId][accountId].First();
                            return item.Value;
                        }
                    }
                    else if (map[brokerId][accountId].ContainsKey(FilterSymbolInfo.ExchangeInfo.Code)
                            && map[brokerId][accountId][FilterSymbolInfo.ExchangeInfo.Code].SymbolTypeHashSet.Contains(FilterSymbolInfo.SymbolType))
                    {
                        return map[brokerId][accountId][FilterSymbolInfo.ExchangeInfo.Code];
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (readerWriterLockSlim.IsReadLockHeld)
                    readerWriterLockSlim.ExitReadLock();
            }
            return null;
        }

        /// <summary>
        /// Compares by ToString form, so a different instance with the same string counts as
        /// present; null or any exception gives false.
        /// </summary>
        public bool IsContains(TradingAccount tradingAccount)
        {
            if (tradingAccount == null)
            {
                return false;
            }

            try
            {
                readerWriterLockSlim.EnterReadLock();
                return allTradingAccount.Contains(tradingAccount.ToString());
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                if (readerWriterLockSlim.IsReadLockHeld) 
                    readerWriterLockSlim.ExitReadLock();
            }
            return false;
        }
    }
}
