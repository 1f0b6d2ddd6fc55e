/*
 * Sends orders that close or reverse net positions, manages extended orders, and reports working
 * (leaves) quantities. CloseNetPositionByQty and ReverseNetPosition follow the same path: they
 * resolve the account, or each sub-account of a group, into position keys and read the matching
 * positions under _PositionLock. For each matching position they build an opposite-side OrderData,
 * choose order type and time in force, run the market-order confirmation in
 * GetNoMktTransByOrderMatrix, and pass the order to NewOrder. FireLeavesQty works on _dctLeavesQty
 * and _dctFireLeavesQty under their own locks. QueryWorkingOrderQty and ClearLeavesQty set state
 * for it and then resume leavesqtyWorker.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Constants;
using I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using TCoreAPI;
using TCTradeWrapperAPILib;
using EventHandler = System.EventHandler;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Sends one closing order for each position that matches the symbol exactly, in the
        /// account or in every sub-account of a group account, for the given qty. If the account
        /// key is not in _accounts, no order is sent and only the start and end lines are logged.
        /// </summary>
        public void CloseNetPositionByQty(string brokerID, string account, string symbol, int qty,
            OrderType orderType = OrderType.Undefined, TimeInForce timeInForce = TimeInForce.None, object objParam = null)
        {
            _logManager.Info(
                $"[{_shortID}] TCoreOrderService _tradeApi.CloseNetPositionByQty Start {brokerID},{account},{symbol},{qty}");
            try
            {
                // The provider is the third dot-separated part of the symbol, so "A.B.C.D" gives
                // "C". A symbol with fewer than three parts throws here; the outer catch only logs
                // it, and no order is sent.
                var provider = symbol.Split('.')[2];
                // _accounts is keyed "broker-account", while positions use
                // PuzzleConstant.AccountKeyFormat with the provider in front, so both keys are
                // built.
                var key = string.Format("{0}-{1}", brokerID, account);
                var keyList = new List<string>();
                if (_accounts.ContainsKey(key))
                {
                    //子帳號模式帳號群組
                    if (_accounts[key].AccountGroupType == AccountGroupType.Group)
                    {
                        // A group account is never used as a position key itself: each of its
                        // sub-accounts is looked up under the same provider.
                        foreach (var subAccount in _accounts[key].SubAccounts)
                        {
                            var _positionKey = string.Format(PuzzleConstant.AccountKeyFormat, provider, subAccount.BrokerId,
                                subAccount.AccountId);
                            keyList.Add(_positionKey);
                        }
                    }
                    else
                    {
                        var _positionKey = string.Format(PuzzleConstant.AccountKeyFormat, provider, brokerID, account);
                        keyList.Add(_positionKey);
                    }
                }

                foreach (var _keyString in keyList)
                {
                    // The reader lock is taken with an infinite wait and released on both
                    // branches. Only the lookup of the inner dictionary happens under the lock;
                    // the positions in it are walked after it is released.
                    _PositionLock.AcquireReaderLock(-1);
                    if (!_positions.ContainsKey(_keyString))
                    {
                        _PositionLock.ReleaseReaderLock();
                        continue;
                    }

                    var dicSymbol2Position = _positions[_keyString];
                    _PositionLock.ReleaseReaderLock();

                    // Every position with this exact symbol gets its own order. The inner loop's
                    // breaks below skip the rest of this key's positions, but the outer loop still
                    // goes on to the next key.
                    foreach (var dicSymbol2Pos in dicSymbol2Position.Values)
                    {
                        if (dicSymbol2Pos != null && dicSymbol2Pos.Symbol == symbol)
                        {
                            var ord = new OrderData();
                            try
                            {
                                // objParam is expected to be a JSON object text. If it is null, is
                                // not JSON, or has no UserKey3, the exception is only traced and
                                // the order goes out without UserKey3.
                                var JsonParams =
                                    JsonConvert.DeserializeObject(objParam.ToString()) as Newtonsoft.Json.Linq.JObject;

                                //UserKey3參數讀取
                                if (JsonParams["UserKey3"] != null)
                                    ord.UserKey3 = JsonParams["UserKey3"].ToString();
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                            ord.AccountId = dicSymbol2Pos.AccountID;
                            ord.BrokerId = dicSymbol2Pos.BrokerID;
                            // Closing means trading the opposite side, so a Buy position gives a
                            // Sell order and any other side gives a Buy order.
                            ord.BSType = dicSymbol2Pos.BSType == BSType.Buy ? BSType.Sell : BSType.Buy;
                            ord.Exchange = dicSymbol2Pos.Exchange;
                            ord.Symbol = dicSymbol2Pos.Symbol;
                            ord.OrderAction = OrderAction.NewOrder;

                            // The caller's type and time in force are used only when both are
                            // given; if either is missing, the order falls back to LIMIT with a
                            // time in force taken from the matrix.
                            if (orderType == OrderType.Undefined || timeInForce == TimeInForce.None) //判斷User是否有參數給予
                            {
                                ord.OrderType = OrderType.LIMIT;

                                ord.TimeInForce = TimeInForce.ROD;

                                // The matrix is an uppercased list of entries separated by ';'.
                                // Only the first entry that contains LIMIT is examined.
                                var matrix = _tradeApi
                                    .GetOrderTypeMatrix(ord.BrokerId, ord.AccountId, ord.Symbol, 0).ToUpper()
                                    .Split(';');

                                foreach (var m in matrix)
                                {
                                    // Within that first LIMIT entry, ROD wins over IOC, and IOC
                                    // wins over FOK. For example, "MARKET IOC;LIMIT IOC;LIMIT ROD"
                                    // gives IOC because the loop stops at the second entry.
                                    if (m.IndexOf("LIMIT") != -1) //Favor LIMIT or MARKET order, not all exchangeresp. to market order
                                    {
                                        if (m.IndexOf("ROD") != -1)
                                        {
                                            ord.TimeInForce = TimeInForce.ROD;
                                            break;
                                        }
                                        else if (m.IndexOf("IOC") != -1)
                                        {
                                            ord.TimeInForce = TimeInForce.IOC;
                                            break;
                                        }
                                        else
                                        {
                                            // A LIMIT entry that names none of ROD, IOC or FOK
                                            // still ends the search, and the time in force stays
                                            // at the ROD set above.
                                            if (m.IndexOf("FOK") != -1)
                                            {
                                                ord.TimeInForce = TimeInForce.FOK;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                ord.OrderType = orderType;
                                ord.TimeInForce = timeInForce;
                            }

                            // The price is set after side, symbol and order type are filled in, so
                            // those values are already on the order when
                            // SetFlatReversePriceByTradePreference is called with "FLAT".
                            SetFlatReversePriceByTradePreference(ord, symbol, "FLAT");

                            ord.OpenClose = OpenCloseType.Auto;

                            // A false result means the user declined the market-order dialog. The
                            // loop then stops for this key, so no order is sent for its remaining
                            // positions.
                            if (!GetNoMktTransByOrderMatrix(ord))
                                break;

                            // A flat position ends this key's loop without sending an order.
                            if (dicSymbol2Pos.Quantity == 0)
                                break;

                            // OpenClose stays Auto unless the position reports a positive Covered
                            // amount.
                            if (dicSymbol2Pos.Covered > 0)
                                ord.OpenClose = OpenCloseType.SmartCover;

                            ord.SymbolType = dicSymbol2Pos.SymbolType;
                            ord.ExtCommands = "CancelCloseWorking=2";
                            // The order quantity is the caller's qty as given; it is not compared
                            // with the position size here.
                            ord.OrderQty = qty;
                            NewOrder(ord);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception inside the loops stops further orders, and orders already passed
                // to NewOrder are not undone.
                _logManager.Error(
                    $"[{_shortID}] TCoreOrderService _tradeApi.CloseNetPositionByQty Error {e.Message}");
            }

            _logManager.Error(
                $"[{_shortID}] TCoreOrderService _tradeApi.CloseNetPositionByQty End");
        }

        /// <summary>
        /// Sends, for each matching position, an opposite-side order for twice the open size, so a
        /// long becomes an equal short. Keys and matrix selection work the same way as in
        /// CloseNetPositionByQty.
        /// </summary>
        public void ReverseNetPosition(string brokerID, string account, string symbol, OrderType orderType = OrderType.Undefined,
            TimeInForce timeInForce = TimeInForce.None, object objParam = null)
        {
            _logManager.Info(
                $"[{_shortID}] TCoreOrderService _tradeApi.ReverseNetPosition Start {brokerID},{account},{symbol}");
            try
            {
                // The provider comes from the third dot-separated part of the symbol, with the
                // same group expansion and reader-lock use as the close path.
                var provider = symbol.Split('.')[2];
                var key = string.Format("{0}-{1}", brokerID, account);
                var keyList = new List<string>();

                if (_accounts.ContainsKey(key))
                {
                    //子帳號模式帳號群組
                    if (_accounts[key].AccountGroupType == AccountGroupType.Group)
                    {
                        foreach (var subAccount in _accounts[key].SubAccounts)
                        {
                            var _positionKey = string.Format(PuzzleConstant.AccountKeyFormat, provider, subAccount.BrokerId,
                                subAccount.AccountId);
                            keyList.Add(_positionKey);
                        }
                    }
                    else
                    {
                        var _positionKey = string.Format(PuzzleConstant.AccountKeyFormat, provider, brokerID, account);
                        keyList.Add(_positionKey);
                    }
                }

                foreach (var _keyString in keyList)
                {
                    _PositionLock.AcquireReaderLock(-1);
                    if (!_positions.ContainsKey(_keyString))
                    {
                        _PositionLock.ReleaseReaderLock();
                        continue;
                    }

                    var dicSymbol2Position = _positions[_keyString];
                    _PositionLock.ReleaseReaderLock();

                    foreach (var dicSymbol2Pos in dicSymbol2Position.Values)
                    {
                        if (dicSymbol2Pos != null && dicSymbol2Pos.Symbol == symbol)
                        {
                            var ord = new OrderData();
                            try
                            {
                                var JsonParams =
                                    JsonConvert.DeserializeObject(objParam.ToString()) as Newtonsoft.Json.Linq.JObject;

                                //UserKey3參數讀取
                                if (JsonParams["UserKey3"] != null)
                                    ord.UserKey3 = JsonParams["UserKey3"].ToString();
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                            ord.AccountId = dicSymbol2Pos.AccountID;
                            ord.BrokerId = dicSymbol2Pos.BrokerID;
                            ord.Exchange = dicSymbol2Pos.Exchange;
                            ord.Symbol = dicSymbol2Pos.Symbol;
                            ord.OrderAction = OrderAction.NewOrder;
                            // The time in force is chosen the same way as in the close path: LIMIT
                            // by default, then ROD, IOC or FOK from the first LIMIT matrix entry.
                            if (orderType == OrderType.Undefined || timeInForce == TimeInForce.None) //判斷User是否有參數給予
                            {
                                ord.OrderType = OrderType.LIMIT;
                                ord.TimeInForce = TimeInForce.ROD;

                                var matrix = _tradeApi
                                    .GetOrderTypeMatrix(ord.BrokerId, ord.AccountId, ord.Symbol, 0).ToUpper()
                                    .Split(';');

                                foreach (var m in matrix)
                                {
                                    if (m.IndexOf("LIMIT") != -1) //Favor LIMIT or MARKET order, not all exchangeresp. to market order
                                    {
                                        if (m.IndexOf("ROD") != -1)
                                        {
                                            ord.TimeInForce = TimeInForce.ROD;
                                            break;
                                        }
                                        else if (m.IndexOf("IOC") != -1)
                                        {
                                            ord.TimeInForce = TimeInForce.IOC;
                                            break;
                                        }
                                        else
                                        {
                                            if (m.IndexOf("FOK") != -1)
                                            {
                                                ord.TimeInForce = TimeInForce.FOK;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                ord.OrderType = orderType;
                                ord.TimeInForce = timeInForce;
                            }

                            ord.OpenClose = OpenCloseType.Auto;

                            // The market dialog check runs before the quantity checks, so a
                            // declined dialog stops this key's loop even for a flat position.
                            if (!GetNoMktTransByOrderMatrix(ord))
                                break;

                            if (dicSymbol2Pos.Quantity == 0)
                                break;

                            // Positions whose Quantity and Covered cancel out are skipped as well;
                            // for example, Quantity 5 with Covered -5 sends no order.
                            if (dicSymbol2Pos.Quantity + dicSymbol2Pos.Covered == 0)
                                break;

                            ord.SymbolType = dicSymbol2Pos.SymbolType;
                            // The quantity is doubled so the order first flattens and then opens
                            // the opposite side: a position of 3 long gives a Sell of 6.
                            ord.OrderQty = Math.Abs(dicSymbol2Pos.Quantity) * 2;
                            if (dicSymbol2Pos.BSType == BSType.Buy)
                                ord.BSType = BSType.Sell;
                            else
                                ord.BSType = BSType.Buy;

                            // Unlike the close path, the price is set after side and quantity, and
                            // with "REVERSE".
                            SetFlatReversePriceByTradePreference(ord, symbol, "REVERSE");

                            NewOrder(ord);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logManager.Error(
                    $"[{_shortID}] TCoreOrderService _tradeApi.ReverseNetPosition Error {e.Message}");
            }

            _logManager.Debug(
                $"[{_shortID}] TCoreOrderService _tradeApi.ReverseNetPosition End");
        }

        /// <summary>
        /// Queues a request for active execution reports instead of answering directly. The
        /// callback is not invoked here; it travels inside the request that is fed to _reportStore.
        /// </summary>
        public void QueryActiveReports(string exchange, SymbolType symbolType, string brokerId, string accountId,
            HashSet<string> symbols, string txid, Action<HashSet<ExecutionReport>> callback)
        {
            // Without a report store the request is dropped after a warning, and the callback is
            // never called.
            if (_reportStore == null)
            {
                _logManager.Warn(
                    $"[{_shortID}] TCoreOrderService QueryActiveReports[{exchange},{symbolType},{brokerId},{accountId}] txid[{txid}] fail, _reportStore is null");
                return;
            }

            _logManager.Info($"[{_shortID}] TCoreOrderService QueryActiveReports[{exchange},{symbolType},{brokerId},{accountId}] txid[{txid}]");

            var request = new ReportRequest
            {
                Command = ReportCommand.ActvieReportRequest,
                Exchange = exchange,
                SymbolType = symbolType,
                BrokerID = brokerId,
                Account = accountId,
                Symbols = symbols,
                TxID = txid,
                Callback = Convert(callback)
            };

            // The command is keyed by the request's own channel key, which _reportStore receives
            // together with the request.
            var command = new ReportCommandContext
            {
                Key = request.ToChannelKey(),
                Value = request
            };

            // Feed hands the command over; the results reach the caller only through the callback
            // carried in the request.
            _reportStore.Feed(command);
        }

        /// <summary>
        /// DeleteExtendOrder, StopExtendOrder and ActiveExtendOrder each call _tradeApi.ExtendOrder
        /// with the same first argument and differ only in the second code. Failures are logged and
        /// not passed to the caller.
        /// </summary>
        public void DeleteExtendOrder(string reportID)
        {
            _logManager.Info($"[{_shortID}] TCoreOrderService DeleteExtendOrder: start ");

            try
            {
                _tradeApi.ExtendOrder(2, 0, reportID);
            }
            catch (Exception e)
            {
                _logManager.Error($"[{_shortID}] TCoreOrderService _tradeApi.DeleteExtendOrder Error {e.Message}");
            }
        }

        public void StopExtendOrder(string reportID)
        {
            _logManager.Info($"[{_shortID}] TCoreOrderService StopExtendOrder: start ");

            try
            {
                _tradeApi.ExtendOrder(2, 12, reportID);
            }
            catch (Exception e)
            {
                _logManager.Error($"[{_shortID}] TCoreOrderService _tradeApi.StopExtendOrder Error {e.Message}");
            }
        }
        public void ActiveExtendOrder(string reportID)
        {
            _logManager.Info($"[{_shortID}] TCoreOrderService ActiveExtendOrder: start ");

            try
            {
                _tradeApi.ExtendOrder(2, 11, reportID);
            }
            catch (Exception e)
            {
                _logManager.Error($"[{_shortID}] TCoreOrderService _tradeApi.ActiveExtendOrder Error {e.Message}");
            }
        }

        /// <summary>
        /// Unlike the other extended-order calls, this one sends the whole order serialized to JSON
        /// instead of a report ID.
        /// </summary>
        public void NewExtendOrder(ExtendOrder ord)
        {
            _logManager.Info($"[{_shortID}] TCoreOrderService NewExtendOrder: start ");

            try
            {
                var jOrd = Utility.SerializableToJson(ord);
                _tradeApi.ExtendOrder(2, 1, jOrd);
            }
            catch (Exception e)
            {
                _logManager.Error($"[{_shortID}] TCoreOrderService _tradeApi.NewExtendOrder Error {e.Message}");
            }
        }

        /// <summary>
        /// Returns true unless the order is MARKET, the API returns a non-empty warning text for
        /// this broker-account and symbol, and the user closes the dialog with a false result.
        /// </summary>
        public bool GetNoMktTransByOrderMatrix(OrderData ord)
        {
            bool ret = true;

            if (ord.OrderType == OrderType.MARKET)
            {
                // The account key here is "broker-account", the same form used for _accounts.
                var NoMktTrans = _tradeApi.GetNoMarketTrans(ord.BrokerId+"-"+ord.AccountId, ord.Symbol);
                if (!string.IsNullOrEmpty(NoMktTrans))
                {
                    // The dialog has to run on the application's UI dispatcher. Wait blocks the
                    // calling thread until the dialog code finishes, so the change to ret is
                    // visible when the method returns.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            var dialogWindow = TCoreAPI.Util.ShowMarketDialogMessage(NoMktTrans, Application.Current.MainWindow, ord.Symbol);
                            // A dialog result of null or true leaves ret true, so only an explicit
                            // false stops the order.
                            if (dialogWindow.DialogResult.HasValue && dialogWindow.DialogResult == false)
                                ret = false;
                        }
                        catch (Exception ex)
                        {
                            // If showing the dialog throws, the error is logged and ret stays
                            // true, so the order proceeds.
                            I4Framework.Func.SystemLogger(default(I4Framework.Define.LogStatus), this,
                                new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    })).Wait();
                }
            }
            return ret;

        }

        /// <summary>
        /// Makes the next FireLeavesQty pass report every quantity and total, even unchanged ones,
        /// and wakes the worker so that pass runs.
        /// </summary>
        public void QueryWorkingOrderQty(string txid)
        {
            _bReplyWorgingOrderQty = true;
            leavesqtyWorker.Resume();
        }

        /// <summary>
        /// Sets every known leaves quantity to zero instead of removing it. The next FireLeavesQty
        /// pass can then report the zeros before it prunes them.
        /// </summary>
        public void ClearLeavesQty()
        {
            lock (_dctLeavesQty)
            {
                foreach (var dicSymbol2LeavesQty in _dctLeavesQty.Values)
                {
                    // The keys are copied first so the values can be written while the symbols are
                    // walked.
                    var symbols = dicSymbol2LeavesQty.Keys.ToList();
                    foreach (var symbol in symbols)
                    {
                        dicSymbol2LeavesQty[symbol] = 0;
                    }
                }
            }
            // The worker is resumed after the lock is released, so the pass it runs can take
            // _dctLeavesQty.
            leavesqtyWorker.Resume();
        }

        /// <summary>
        /// Aggregates working (leaves) quantities per symbol and account, prunes zero entries and
        /// raises OnWorgingOrderQty (account, exchange, symbol, side, qty) for changes plus one
        /// total per symbol.
        /// </summary>
        public static void FireLeavesQty(TCoreOrderService p)
        {
            // The flag is read once at the start so the whole pass uses one value. It is reset at
            // the end only if it was set here; a request that arrives during the pass therefore
            // applies to the next pass.
            bool FireAll = p._bReplyWorgingOrderQty;
            List<string> removedKeys = new List<string>();
            List<string> removedSymbols = new List<string>();
            Dictionary<string, Dictionary<string, int>> dct =
                new Dictionary<string, Dictionary<string, int>>();
            // The first phase, under the _dctLeavesQty lock, builds dct: for each
            // "accountID:exchange" key, dct[exchange][accountID] gets the sum of that key's symbol
            // quantities.
            lock (p._dctLeavesQty)
            {
                foreach (var key in p._dctLeavesQty.Keys)
                {
                    Dictionary<string, int> dicSymbol2LeavesQty = p._dctLeavesQty[key];
                    string[] fullKeys = key.Split(':');
                    // Only keys with exactly one ':' are aggregated. Other keys are still removed
                    // when their inner map is empty.
                    if (fullKeys.Count() == 2)
                    {
                        var accountID = fullKeys[0];
                        var exchange = fullKeys[1];
                        //移除LeavesQty==0的商品
                        foreach (var symbol in dicSymbol2LeavesQty.Keys)
                        {
                            // Zero entries are marked for removal but still added to the sum, so a
                            // symbol that drops to zero still produces an entry in dct.
                            if (dicSymbol2LeavesQty[symbol] == 0)
                            {
                                removedSymbols.Add(symbol);
                            }

                            // Sums build up across symbols; for example, inner values 3 and 0
                            // under "A1:X" give dct["X"]["A1"] = 3, and the zero entry is then
                            // removed.
                            if (dct.ContainsKey(exchange))
                            {
                                var dicAccount2LeavesQty = dct[exchange];
                                if (dicAccount2LeavesQty.ContainsKey(accountID))
                                {
                                    var qty = dicAccount2LeavesQty[accountID];
                                    qty += dicSymbol2LeavesQty[symbol];
                                    dicAccount2LeavesQty[accountID] = qty;
                                }
                                else
                                {
                                    dicAccount2LeavesQty.Add(accountID, dicSymbol2LeavesQty[symbol]);
                                }
                            }
                            else
                            {
                                var newDct = new Dictionary<string, int>();
                                dct.Add(exchange, newDct);
                                newDct.Add(accountID, dicSymbol2LeavesQty[symbol]);
                            }
                        }

                        // Removals wait until the loop is done because a dictionary cannot change
                        // while its Keys are being enumerated.
                        for (int i = removedSymbols.Count - 1; i >= 0; i--)
                        {
                            var removedKey = removedSymbols[i];
                            dicSymbol2LeavesQty.Remove(removedKey);
                        }
                        removedSymbols.Clear();
                    }
                    // An outer key whose symbols have all been removed is pruned too, so cleared
                    // entries do not build up.
                    if (dicSymbol2LeavesQty.Count == 0)
                    {
                        removedKeys.Add(key);
                    }
                }

                for (int i = removedKeys.Count - 1; i >= 0; i--)
                {
                    var removedKey = removedKeys[i];
                    p._dctLeavesQty.Remove(removedKey);
                }
                removedKeys.Clear();
            }

            //Fire
            lock (p._dctFireLeavesQty)
            {
                // The second phase compares dct with _dctFireLeavesQty, the values last reported,
                // and raises events only for differences, or for everything when FireAll is set.
                foreach (var key in dct.Keys)
                {
                    int side = 0;


                    // Keys of dct are "exchange-symbol-side" (the part after ':' of the leaves
                    // key), and their maps go by broker-account: below, accountID holds the
                    // symbol and symbol walks the accounts. Side stays 0 (Buy) unless the third
                    // part names Sell.
                    var fullKeys = key.Split('-');
                    var exchange = fullKeys[0];
                    var accountID = fullKeys[1];
                    if (fullKeys.Count() == 3)
                    {
                        if (fullKeys[2] == BSType.Buy.ToString())
                        {
                            side = 0;
                        }
                        else if (fullKeys[2] == BSType.Sell.ToString())
                        {
                            side = 1;
                        }
                    }


                    var dicSymbol2LeavesQty = dct[key];
                    bool isAccountChanged = false;
                    // Entries in the last-reported map that no longer appear in dct are left as
                    // they are in this branch.
                    if (p._dctFireLeavesQty.ContainsKey(key))
                    {
                        foreach (var symbol in dicSymbol2LeavesQty.Keys)
                        {
                            if (p._dctFireLeavesQty[key].ContainsKey(symbol))
                            {
                                // A changed value is reported even when it is zero. Positive
                                // values update the stored snapshot, and zero values are queued to
                                // be dropped from it.
                                if (FireAll || p._dctFireLeavesQty[key][symbol] != dicSymbol2LeavesQty[symbol])
                                {
                                    isAccountChanged = true;
                                    var qty = dicSymbol2LeavesQty[symbol];
                                    if (qty > 0)
                                    {
                                        p._dctFireLeavesQty[key][symbol] = qty;
                                    }
                                    else
                                    {
                                        removedKeys.Add(symbol); //約定：退單交易中true + LeavesQty=0 的回報，要在WorkingOrderQty事件也會update鍵值為0的symbol，讓上層拿掉持倉(之後若有改動，需要測試此回報的處理)
                                    }
                                    p.OnWorgingOrderQty?.Invoke(symbol, exchange, accountID, side, qty);
                                }
                            }
                            else
                            {
                                // An entry seen for the first time is stored and reported whatever
                                // its value, zero included.
                                isAccountChanged = true;
                                var qty = dicSymbol2LeavesQty[symbol];
                                p._dctFireLeavesQty[key].Add(symbol, qty);
                                p.OnWorgingOrderQty?.Invoke(symbol, exchange, accountID, side, qty);
                            }
                        }
                    }
                    else
                    {
                        // A key seen for the first time is stored with all its entries, and every
                        // entry is reported.
                        isAccountChanged = true;
                        var newDct = new Dictionary<string, int>();
                        p._dctFireLeavesQty.Add(key, newDct);

                        foreach (var symbol in dicSymbol2LeavesQty.Keys)
                        {
                            var qty = dicSymbol2LeavesQty[symbol];
                            newDct.Add(symbol, qty);
                            p.OnWorgingOrderQty?.Invoke(symbol, exchange, accountID, side, qty);
                        }
                    }


                    //Fire(OnWorgingOrderQty)
                    if (FireAll)
                    {
                        isAccountChanged = true;
                    }
                    // The total event is raised once per key, and only when at least one entry was
                    // reported or FireAll is set.
                    if (isAccountChanged)
                    {
                        int ttl_sum = 0;
                        foreach (var symbol in dicSymbol2LeavesQty.Keys)
                        {
                            ttl_sum += dicSymbol2LeavesQty[symbol];
                        }
                        // An empty account carries the total of all accounts for this symbol and
                        // side, for example accounts with 3 and 2 working lots give ttl_sum 5.
                        p.OnWorgingOrderQty?.Invoke("", exchange, accountID, side, ttl_sum);
                    }

                    // Zero entries are dropped from the snapshot only after the total is computed.
                    // The total uses dct, so the dropped entries add nothing to it anyway.
                    for (int i = removedKeys.Count - 1; i >= 0; i--)
                    {
                        var removedKey = removedKeys[i];
                        p._dctFireLeavesQty[key].Remove(removedKey);
                    }
                    removedKeys.Clear();
                }
            }

            // dct is local and rebuilt on every pass, so nothing carries over from one call to the
            // next.
            dct.Clear();
            //暫時解法：由於強制回覆ReplyWorkingOrderQty造成上層risk計算成交的call次數，此處強制降低call的頻率
            if (FireAll)
            {
                // The flag is cleared only after every key has been reported in full.
                p._bReplyWorgingOrderQty = false;
            }
            // Every call blocks its thread for 300 ms, even when nothing was reported.
            Thread.Sleep(300); //降低call的頻率
        }

        /// <summary>
        /// Passes straight through to _tradeApi with the same arguments.
        /// </summary>
        public int GetTradeDate(string symbol, int date, int time, int n)
        {
            return _tradeApi.GetTradeDate(symbol, date, time, n);
        }

        /// <summary>
        /// Cancels the reports stored for one strategy order and symbol under the key
        /// "strategyGuid_orderGuid". Nothing happens if either level of the lookup is missing.
        /// </summary>
        public void CancelStrategyOrder(string strStrategyGuid, string strOrderGuid, string strSymbol)
        {
            string strKey = string.Format("{0}_{1}", strStrategyGuid, strOrderGuid);

            _logManager.Info(
                $"[CancelStrategyOrder] strategyGuid={strStrategyGuid}, orderGuid={strOrderGuid}, symbol={strSymbol}");

            if (dict_strategy_report.ContainsKey(strKey) && dict_strategy_report[strKey].ContainsKey(strSymbol))
            {
                foreach (var rp in dict_strategy_report[strKey][strSymbol].AllReports.Values)
                {
                    // Only reports with ExecType 6, 4 or 0 are cancelled. Each cancel's return
                    // value is logged and not checked.
                    if (rp.ExecType == 6 || rp.ExecType == 4 ||
                        rp.ExecType == 0)
                    {
                        int work = _tradeApi.CancelOrder(rp.ReportID, "");
                        _logManager.Info(
                            $"[CancelStrategyOrder] reportID={rp.ReportID}, return={work}");
                    }
                }
            }
        }

        /// <summary>
        /// 策略追單
        /// </summary>
        public void ChaseStrategyOrder(string strStrategyGuid, string strOrderGuid, string strSymbol, int iTick)
        {
            // Uses the same "strategyGuid_orderGuid" key and symbol lookup as CancelStrategyOrder.
            string strKey = string.Format("{0}_{1}", strStrategyGuid, strOrderGuid);

            _logManager.Info(
                $"[ChaseStrategyOrder] strategyGuid={strStrategyGuid}, orderGuid={strOrderGuid}, symbol={strSymbol}, tick={iTick}");

            if (dict_strategy_report.ContainsKey(strKey) && dict_strategy_report[strKey].ContainsKey(strSymbol))
            {
                foreach (var rp in dict_strategy_report[strKey][strSymbol].AllReports.Values)
                {
                    // Only reports that still have a leaves quantity are replaced; filled ones are
                    // skipped.
                    if (rp.LeavesQty > 0)
                    {
                        int work = 0;

                        // The stored price is an integer scaled by 10^10, so a raw value of
                        // 1234500000000000 gives 123450.
                        var price = System.Convert.ToDecimal(rp.Price) / 10000000000;
                        // Reports with Side 1 move iTick ticks up, and all others move iTick ticks
                        // down. A negative iTick reverses both directions.
                        if (rp.Side == 1)
                        {
                            price = TCoreAPI.Util.GetPriceByTick(strSymbol, price, iTick);
                        }
                        else
                        {
                            price = TCoreAPI.Util.GetPriceByTick(strSymbol, price, -iTick);
                        }

                        // The replace keeps the report's original quantity and sends only the
                        // shifted price.
                        ReplaceOrder(work, rp.ReportID, rp.OriginalQty, rp.Symbol, price, 0);
                    }
                }
            }
        }
    }
}
