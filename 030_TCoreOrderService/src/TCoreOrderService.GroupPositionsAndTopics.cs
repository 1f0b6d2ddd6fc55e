/*
 * Turns trade-API callbacks into position, margin and fill-report updates for the order service.
 * Grouped position pushes are read one row at a time into Position objects, named through the
 * shared _productShowNameDict_ cache, and queued on _orderWorkSet, with isLast marking the end of
 * each batch. SetWorkingQty sums _dctLeavesQty entries for flat positions and queues those
 * positions again. Topic callbacks either rebuild the display strings of every cached position
 * under the _PositionLock writer lock and then raise OnPosition, or turn a returned margin into
 * can-open volume. RecoveringFilledReport feeds recovered fills one step behind and keeps the
 * newest one in lastFillReport.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Newtonsoft.Json;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Timers;
using System.Windows;
using TCoreAPI;
using static TCoreAPI.Util;
using TCTradeWrapperAPILib;

namespace TCoreOrderService
{
    public partial class TCoreOrderService
        : IAccountService
        , IProcessMessageService
        , IOrderService
    {
        #region Account Vairable
        /// <summary>
        /// Reads count rows of the given update type from _tradeApi and queues each usable row. A
        /// zero count returns at once, and a null _tradeApi does nothing. All rows are collected
        /// before any is fed, so an exception while reading is logged and nothing from that call
        /// reaches _orderWorkSet.
        /// </summary>
        public void OnGrpAcctPositionUpdate(int type, string accountMask, int count)
        {
            if (count == 0) return;
            try
            {
                if (this._tradeApi != null)
                {
                    List<Position> tempPositionList = new List<Position>();

                    for(int i = 0; i<count; i++)
                    {
                        ADIPosition adiPosition = new ADIPosition();
                        // A zero return ends the read early; rows already collected are still
                        // queued below.
                        if (this._tradeApi.GetAccountData(type, i, accountMask, adiPosition) == 0)
                            break;

                        string strKey = string.Empty;
                        string showName = string.Empty;
                        // Multi-leg positions are keyed by both leg symbols, and their show name
                        // joins the two leg names; for example, legs named X and Y give "X & Y".
                        // Each leg name and the joined name are cached separately, so a later
                        // spread that shares a leg reuses that leg's entry.
                        if (IsMultiLegs(adiPosition.SecurityType))
                        {
                            strKey = string.Format(Position.KeyFormat2, adiPosition.Exchange, adiPosition.SymbolA, adiPosition.SymbolB, adiPosition.BrokerID, adiPosition.Account);
                            if (!_productShowNameDict_.ContainsKey(adiPosition.Symbol))
                            {
                                string sA, sB;

                                if (!_productShowNameDict_.ContainsKey(adiPosition.SymbolA))
                                {
                                    // The symbol name is tried first, and the product show name is
                                    // used only when it is null or empty. Whichever value results
                                    // is cached, even if it is empty too.
                                    sA = TCoreAPI.Util.GetSymbolName(adiPosition.SymbolA);
                                    if (sA.IsNullOrEmpty())
                                    {
                                        sA = TCoreAPI.Util.GetProductShowName(adiPosition.SymbolA);
                                    }
                                    _productShowNameDict_[adiPosition.SymbolA] = sA;
                                }
                                else
                                {
                                    sA = _productShowNameDict_[adiPosition.SymbolA];
                                }

                                if (!_productShowNameDict_.ContainsKey(adiPosition.SymbolB))
                                {
                                    sB = TCoreAPI.Util.GetSymbolName(adiPosition.SymbolB);
                                    if (sB.IsNullOrEmpty())
                                    {
                                        sB = TCoreAPI.Util.GetProductShowName(adiPosition.SymbolB);
                                    }
                                    _productShowNameDict_[adiPosition.SymbolB] = sB;
                                }
                                else
                                {
                                    sB = _productShowNameDict_[adiPosition.SymbolB];
                                }

                                showName = string.Format("{0} & {1}", sA, sB);
                                _productShowNameDict_[adiPosition.Symbol] = showName;
                            }
                            else
                            {
                                showName = _productShowNameDict_[adiPosition.Symbol];
                            }
                        }
                        else
                        {
                            // The single-leg key is built from exchange, symbol, broker and
                            // account. The name lookup repeats the leg logic above for the one
                            // symbol.
                            strKey = string.Format(Position.KeyFormat, adiPosition.Exchange, adiPosition.Symbol, adiPosition.BrokerID, adiPosition.Account);

                            if (!_productShowNameDict_.ContainsKey(adiPosition.Symbol))
                            {
                                showName = TCoreAPI.Util.GetSymbolName(adiPosition.Symbol);
                                if (showName.IsNullOrEmpty())
                                {
                                    showName = TCoreAPI.Util.GetProductShowName(adiPosition.Symbol);
                                }
                                _productShowNameDict_[adiPosition.Symbol] = showName;
                            }
                            else
                            {
                                showName = _productShowNameDict_[adiPosition.Symbol];
                            }
                        }

                        // ShowAccount uses the same "broker-account" form that GetWorkingQty and
                        // the RETURN_USEDMARGIN topic build as account keys.
                        string strShowAccount = string.Format("{0}-{1}", adiPosition.BrokerID, adiPosition.Account);
                        // Each raw value goes two ways: TCoreConvertToDecimal gives the numeric
                        // field, and TCoreConvertToDisplay gives the text for the chosen
                        // DigitalFormatIndex. Both are passed the symbol with the raw value. PnL
                        // and Greek values are read by item name through GetItemData.
                        Position pos = new Position()
                        {
                            iUpdateType = type,
                            Key = strKey,
                            BrokerID = adiPosition.BrokerID,
                            AccountID = adiPosition.Account,
                            ShowAccount = strShowAccount,
                            Exchange = adiPosition.Exchange,
                            Security = adiPosition.Security,
                            Symbol = adiPosition.Symbol,
                            ProductShowName = showName,
                            SymbolType = GetSymbolType(adiPosition.SecurityType),
                            Quantity = adiPosition.Quantity,
                            SumLongQty = adiPosition.SumLongQty,
                            SumShortQty = adiPosition.SumShortQty,
                            TodayBuyQty = adiPosition.TdBuyQty,
                            TodaySellQty = adiPosition.TdSellQty,
                            Security2 = adiPosition.Security2,
                            Month = adiPosition.Month,
                            Month2 = adiPosition.Month2,
                            CallPut = adiPosition.CallPut,
                            CallPut2 = adiPosition.CallPut2,
                            StrikeString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.StrikePrice, (int)DigitalFormatIndex.CommonWithSymbolDigit),
                            Strike2String = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.StrikePrice2, (int)DigitalFormatIndex.CommonWithSymbolDigit),
                            TdBSPnL = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("TdBSPnL")),
                            FloatProfitByDate = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("FloatProfitByDate")),
                            LongAvgPrice = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.LongAvgPrice),
                            ShortAvgPrice = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.ShortAvgPrice),
                            TdBSPnLString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("TdBSPnL"), (int)DigitalFormatIndex.MarginIsInteger),
                            FloatProfitByDateString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("FloatProfitByDate"), (int)DigitalFormatIndex.MarginIsInteger),
                            LongAvgPriceString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.LongAvgPrice, (int)DigitalFormatIndex.AvgPriceShowDigitLength),
                            ShortAvgPriceString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.ShortAvgPrice, (int)DigitalFormatIndex.AvgPriceShowDigitLength),


                            PosDelta = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("PosDelta")),
                            DDelta = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("$Delta")),
                            DGamma = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("$Gamma")),
                            DVega = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("$Vega")),
                            DTheta = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("$Theta")),
                            DRho = TCoreConvertToDecimal(adiPosition.Symbol, adiPosition.GetItemData("$Rho")),
                            PosDeltaString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("PosDelta"), (int)DigitalFormatIndex.MarginIsInteger),
                            DDeltaString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("$Delta"), (int)DigitalFormatIndex.MarginIsInteger),
                            DGammaString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("$Gamma"), (int)DigitalFormatIndex.MarginIsInteger),
                            DVegaString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("$Vega"), (int)DigitalFormatIndex.MarginIsInteger),
                            DThetaString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("$Theta"), (int)DigitalFormatIndex.MarginIsInteger),
                            DRhoString = TCoreConvertToDisplay(adiPosition.Symbol, adiPosition.GetItemData("$Rho"), (int)DigitalFormatIndex.MarginIsInteger),
                        };

                        // Rows missing an exchange, broker or account are logged and dropped. A
                        // dropped row is never in the list when isLast is chosen, so the flag
                        // lands on the last kept row.
                        if (string.IsNullOrEmpty(pos.Exchange) || string.IsNullOrEmpty(pos.BrokerID) || string.IsNullOrEmpty(pos.AccountID))
                        {
                            _logManager.Warn(string.Format("[{0}] OnGrpAcctPositionUpdate OnPositionUpdate[{1}] adiMargin Data Unsatisfied, Skipped, Exchange[{2}], BrokerID[{3}], AccountID[{4}]", _shortID, strKey, adiPosition.Exchange, adiPosition.BrokerID, adiPosition.Account));
                            continue;
                        }

                        tempPositionList.Add(pos);
                    }

                    // isLast is true only for the final kept position; for example, three kept
                    // rows are fed with false, false, true. An empty list feeds nothing. Each
                    // command is keyed by pos.ToChannelKey().
                    for (int i = 0; i<tempPositionList.Count; i++)
                    {
                        var pos = tempPositionList[i];
                        _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = pos.ToChannelKey(), Value = new AddAccountPositionCommand() { Position = pos, isLast = (i == tempPositionList.Count - 1) } });
                    }
                    tempPositionList.Clear();
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] TCoreOrderService OnGrpAcctPositionUpdate exception {1}", _shortID, ex.ToString()));
            }
        }

        /// <summary>
        /// Returns cached instrument info for a symbol and loads it from TCoreAPI.Util on a miss.
        /// Only results with a non-empty Underlying or Currency are cached; other results are
        /// returned but fetched again on the next call. An exception is logged as a stack trace,
        /// and default(InstrumentInfo) is returned.
        /// </summary>
        private InstrumentInfo GetInfo(string symbol)
        {
            try
            {
                // Only one thread can hold an upgradeable read lock at a time, so the contains
                // check and the add cannot interleave with another GetInfo call. Plain readers can
                // still enter until the write lock is taken.
                infoReaderWriterLockSlim.EnterUpgradeableReadLock();

                if (!infoDictionary.ContainsKey(symbol))
                {
                    infoReaderWriterLockSlim.EnterWriteLock();

                    var instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(symbol);

                    if (!string.IsNullOrEmpty(instrumentInfo.Underlying) || !string.IsNullOrEmpty(instrumentInfo.Currency))
                    {
                        infoDictionary.Add(symbol, instrumentInfo);
                    }
                    else
                    {
                        return instrumentInfo;
                    }
                }
                return infoDictionary[symbol];
            }
            catch (Exception ex)
            {
                _logManager.Warn(Environment.NewLine + ex.StackTrace);
            }
            finally
            {
                // Releases whichever of the two locks this thread still holds, which covers the
                // cached, uncached and exception paths.
                if (infoReaderWriterLockSlim.IsUpgradeableReadLockHeld)
                {
                    infoReaderWriterLockSlim.ExitUpgradeableReadLock();
                }

                if (infoReaderWriterLockSlim.IsWriteLockHeld)
                {
                    infoReaderWriterLockSlim.ExitWriteLock();
                }
            }
            return default(InstrumentInfo);
        }

        /// <summary>
        /// Recomputes WorkingLong and WorkingShort for one position from _dctLeavesQty. Returns
        /// true when at least one inner entry matched the position's account and symbol. Both
        /// totals are zeroed first, so a position with no matching keys ends at zero and returns
        /// false.
        /// </summary>
        private bool GetWorkingQty(Position pos)
        {
            bool bDetermineWorking = false;
            pos.WorkingLong = 0;
            pos.WorkingShort = 0;

            string acckey = string.Format("{0}-{1}", pos.BrokerID, pos.AccountID);
            string symbol = pos.Symbol;

            lock (_dctLeavesQty)
            {

                foreach (string strKey in _dctLeavesQty.Keys)
                {
                    // Keys are read as "account:x-symbol-side", with the account in
                    // "broker-account" form and the first dash segment unused. Keys without
                    // exactly one ':' are ignored. For example, "B-A:x-SYM-Sell" gives account
                    // "B-A", symbol "SYM" and the Sell side.
                    string[] splitAccountData = strKey.Split(':');

                    if (splitAccountData.Count() == 2)
                    {
                        string strAccountKey = splitAccountData[0];
                        string[] SymboutAccount = splitAccountData[1].Split('-');

                        // BS starts at 0 and keeps that value when the side segment is absent or
                        // matches neither Buy nor Sell, so such keys are handled like keys whose
                        // side set BS to 0.
                        int BS = 0;
                        string strSymbol = SymboutAccount[1];

                        if (SymboutAccount.Count() == 3)
                        {
                            if (SymboutAccount[2] == BSType.Buy.ToString())
                            {
                                BS = 0;
                            }
                            else if (SymboutAccount[2] == BSType.Sell.ToString())
                            {
                                BS = 1;
                            }
                        }

                        if (acckey == strAccountKey && symbol == strSymbol)
                        {
                            var workingList = _dctLeavesQty[strKey];
                            // Every quantity in the inner dictionary is added to one side, and
                            // several matching keys accumulate into the same totals.
                            foreach (string strguid in workingList.Keys)
                            {
                                if (BS == (int)BSType.Buy)
                                {
                                    pos.WorkingLong += workingList[strguid];
                                    bDetermineWorking = true;
                                }
                                else if (BS == (int)BSType.Sell)
                                {
                                    pos.WorkingShort += workingList[strguid];
                                    bDetermineWorking = true;
                                }
                            }
                        }
                    }

                }
            }

            return bDetermineWorking;
        }

        /// <summary>
        /// Finds flat positions, meaning Quantity, SumLongQty and SumShortQty are all zero, that
        /// still have matching _dctLeavesQty entries, and queues them on _orderWorkSet like fresh
        /// position rows. The scan runs under the reader lock, which is released after the catch.
        /// Feeding happens after that release, so it runs outside the lock.
        /// </summary>
        private void SetWorkingQty()
        {
            List<Position> workingAddList = new List<Position>();
            // -1 waits without a timeout. GetWorkingQty takes the _dctLeavesQty monitor while this
            // reader lock is held.
            _PositionLock.AcquireReaderLock(-1);
            try
            {
                Position pos = null;
                foreach (var poss in _positions)
                {
                    foreach (var p in poss.Value)
                    {
                        pos = p.Value;

                        if (pos != null && pos.Quantity == 0 && pos.SumLongQty == 0 && pos.SumShortQty == 0)
                        {
                            if (GetWorkingQty(pos))
                            {
                                workingAddList.Add(pos);
                            }
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
            _PositionLock.ReleaseReaderLock();


            int count = workingAddList.Count;
            for (int i = 0; i < workingAddList.Count; i++)
            {
                var pos = workingAddList[i];
                // This uses the same batch-flag rule as OnGrpAcctPositionUpdate: only the last
                // queued position has isLast set.
                _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = pos.ToChannelKey(), Value = new AddAccountPositionCommand() { Position = pos, isLast = (i == count - 1) } });
            }
            workingAddList.Clear();
        }


        #endregion

        /// <summary>
        /// Dispatches on the topic name, and topics other than the five handled here are ignored.
        /// Only strParam is used; lParam and pvParam are not read.
        /// </summary>
        private void TradeApi_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            if (strTopic == "ProcessMessageServiceTopicName")
            {
                // Passes strParam unchanged to the UIFrameworkReceiveMessage event channel.
                EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.UIFrameworkReceiveMessage).Publish(strParam);
            }
            else if (strTopic == "App_AvgPriceShowDigitLength")
            {
                // The clear is called before the loop, so every string rebuilt below is formatted
                // after it.
                _gobalSetting.ClearAvgPriceShowDigitLength();
                List<Position> list = new List<Position>();
                // The writer lock is held because each cached Position is modified in place.
                // OnPosition is raised only after the lock is released.
                _PositionLock.AcquireWriterLock(-1);
                try
                {
                    foreach (var positions in this._positions.Values)
                        foreach (var pos in positions.Values)
                        {
                            // Decimal values are scaled by 10^10 and cast to long before being
                            // passed to TCoreConvertToDisplay; for example, 12.5 becomes
                            // 125000000000, and digits past the tenth decimal are truncated. A
                            // scaled value outside the long range throws OverflowException, which
                            // the catch logs; the positions not yet reached keep their old strings
                            // and are left out of the list.
                            pos.AveragePriceString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.AveragePrice * 10000000000m), (int)DigitalFormatIndex.AvgPriceShowDigitLength);
                            pos.OpenPriceString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.OpenPrice * 10000000000m), (int)DigitalFormatIndex.AvgPriceShowDigitLength);
                            pos.LongAvgPriceString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.LongAvgPrice * 10000000000m), (int)DigitalFormatIndex.AvgPriceShowDigitLength);
                            pos.ShortAvgPriceString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.ShortAvgPrice * 10000000000m), (int)DigitalFormatIndex.AvgPriceShowDigitLength);
                            pos.TodayBuyAvgPriceString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.TodayBuyAvgPrice * 10000000000m), (int)DigitalFormatIndex.AvgPriceShowDigitLength);
                            pos.TodaySellAvgPriceString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.TodaySellAvgPrice * 10000000000m), (int)DigitalFormatIndex.AvgPriceShowDigitLength);
                            pos.TodayNetAvgPriceString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.TodayNetAvgPrice * 10000000000m), (int)DigitalFormatIndex.AvgPriceShowDigitLength);

                            list.Add(pos);
                        }

                }
                catch (Exception ex)
                {
                    _logManager.Error(this, ex);
                }
                _PositionLock.ReleaseWriterLock();
                // Each rebuilt position is reported with an empty second argument. The third
                // argument is true only for the last position, and an empty list raises nothing.
                if (OnPosition != null)
                {
                    for (int x = 0; x < list.Count; x++)
                    {
                        var pos = list[x];
                        if (x == list.Count - 1)
                        {
                            OnPosition(pos, string.Empty, true);
                        }
                        else
                        {
                            OnPosition(pos, string.Empty, false);
                        }

                    }
                }
                list.Clear();
            }
            else if (strTopic == "App_MarginIsInteger")
            {
                // Follows the same flow as the average-price topic, but for cost, profit and Greek
                // display strings, formatted with DigitalFormatIndex.MarginIsInteger.
                _gobalSetting.ClearMarginIsIntegerType();
                List<Position> list = new List<Position>();
                _PositionLock.AcquireWriterLock(-1);
                try
                {
                    foreach (var positions in this._positions.Values)
                        foreach (var pos in positions.Values)
                        {
                            pos.OpenCostString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.OpenCost * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.PositionCostString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.PositionCost * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.FloatProfitByDateString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.FloatProfitByDate * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.FloatProfitByTradeString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.FloatProfitByTrade * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.LongFloatProfitByDateString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.LongFloatProfitByDate * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.ShortFloatProfitByDateString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.ShortFloatProfitByDate * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.LongFloatProfitByTradeString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.LongFloatProfitByTrade * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.ShortFloatProfitByTradeString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.ShortFloatProfitByTrade * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.CloseProfitByDateString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.CloseProfitByDate * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.CloseProfitByTradeString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.CloseProfitByTrade * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.TodayProfitString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.TodayProfit * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.TotalProfitString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.TotalProfit * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.PosDeltaString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.PosDelta * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.DDeltaString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.DDelta * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.DGammaString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.DGamma * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.DThetaString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.DTheta * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.DVegaString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.DVega * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.DRhoString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.DRho * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.DCharmString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.DCharm * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.DVannaString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.DVanna * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.DVommaString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.DVomma * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.DSpeedString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.DSpeed * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);
                            pos.DZommaString = TCoreConvertToDisplay(pos.Symbol, (long)(pos.DZomma * 10000000000m), (int)DigitalFormatIndex.MarginIsInteger);

                            list.Add(pos);

                        }
                }
                catch (Exception ex)
                {
                    _logManager.Error(this, ex);
                }
                _PositionLock.ReleaseWriterLock();
                if (OnPosition != null)
                {
                    for (int x = 0; x < list.Count; x++)
                    {
                        var pos = list[x];
                        if (x == list.Count - 1)
                        {
                            OnPosition(pos, string.Empty, true);
                        }
                        else
                        {
                            OnPosition(pos, string.Empty, false);
                        }

                    }
                }
                list.Clear();
            }
            else if (strTopic == "RETURN_USEDMARGIN")
            {
                _logManager.Info(string.Format("OrderServices ReturnTopic.C_ReturnUsedMargin Param:{0}", strParam));
                // strParam must split on '@' into exactly three parts (symbol, account, margin);
                // otherwise only the log line above is written. The account part splits on ':'
                // into broker, exchange and account. For example, "SYM@B:E:A@1500" gives key
                // "SYM@B:E:A", broker B, exchange E, account A and margin 1500.
                string[] temg = strParam.Split('@');
                if (temg.Count() == 3)
                {
                    string keyWithoutSymbol = string.Format("{0}@{1}", temg[0], temg[1]);
                    string strMargin = temg[2];
                    string symbol = temg[0];

                    string[] accArr = temg[1].Split(':');
                    string brokerID = accArr[0];
                    string exchange = accArr[1];
                    string _acc = accArr[2];

                    decimal margin;
                    // A margin that fails to parse stays 0, and a value equal to long.MinValue is
                    // also replaced by 0.
                    decimal.TryParse(strMargin, out margin);
                    if (margin == long.MinValue)
                    {
                        margin = 0;
                    }
                    string topic = "";
                    // The margin is stored under the key on every reply, but the waiting topic is
                    // taken and removed. A repeat reply for the same key therefore only stores the
                    // margin, unless a new wait entry was added in between.
                    lock (this._queryMarginTopicToMargin)
                    {
                        this._queryMarginTopicToMargin[keyWithoutSymbol] = margin;
                        foreach (string key in this._WaitMarginTopic.Keys)
                        {
                            if (key == keyWithoutSymbol)
                            {
                                topic = this._WaitMarginTopic[key];
                                this._WaitMarginTopic.Remove(key);
                                break;
                            }
                        }
                    }
                    // Volumes are updated only when a waiting topic was found for this key. The
                    // balance map is looked up by "broker-account", and a missing account skips
                    // the update.
                    if (!topic.IsNullOrEmpty())
                    {
                        SimpleTCSymbol stcs = new SimpleTCSymbol(symbol);
                        string acckey = string.Format("{0}-{1}", brokerID, _acc);
                        this._MarginLock.AcquireReaderLock(-1);
                        Dictionary<string, BalanceMargin> bal = this._balMargins.FirstOrDefault(p => p.Key == acckey).Value;
                        this._MarginLock.ReleaseReaderLock();
                        if (bal != null)
                        {
                            try
                            {
                                decimal exc;
                                // Uses ExcessEquity from the first balance entry. An empty map
                                // yields a null Value, and the resulting exception is logged by
                                // the catch. An ExcessEquity that cannot be parsed stays 0.
                                decimal.TryParse(bal.FirstOrDefault().Value.ExcessEquity, out exc);
                                // Can-open volume is excess equity divided by margin, truncated
                                // toward zero; for example, 10000 / 1500 gives 6. Sell is always
                                // updated, and Buy only for stock symbols. When either amount is
                                // not positive, long.MinValue is passed instead of a count.
                                if (exc > 0 && margin > 0)
                                {
                                    UpdateCanOpenVolume(BSType.Sell, (long)(exc / margin), topic);
                                    if (stcs.SymbolType == SymbolType.Stock) //股票
                                    {
                                        UpdateCanOpenVolume(BSType.Buy, (long)(exc / margin), topic);
                                    }
                                }
                                else
                                {
                                    UpdateCanOpenVolume(BSType.Sell, long.MinValue, topic);
                                    if (stcs.SymbolType == SymbolType.Stock) //股票
                                    {
                                        UpdateCanOpenVolume(BSType.Buy, long.MinValue, topic);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                _logManager.Error(this, ex);
                            }
                        }
                    }
                }
            }
            else if (strTopic == "InvestGroupSettingChange")
            {
                // Calls PortfolioUpdate; strParam is not read for this topic.
                PortfolioUpdate();
            }
        }

        /// <summary>
        /// Only logs the query key and configuration text; nothing is parsed or stored.
        /// </summary>
        public void TradeAPI_OnUserAppConfig(string queryKey, string appConfig)
        {
            _logManager.Info(string.Format("[{0}] TCoreOrderService TradeAPI_OnUserAppConfig[{1},{2}] ", _shortID, queryKey, appConfig));
        }

        /// <summary>
        /// Reads each filled order of an execution report by the key "ReportID-index" and queues it
        /// on _orderWorkSet as a recovered report, one step late. Each successful row feeds the
        /// previously held lastFillReport and keeps a clone of the current report, so the newest
        /// report stays in lastFillReport after the method returns. For three fills with
        /// bReportReset false, the loop feeds whatever was held before, then fill 0, then fill 1;
        /// fill 2, flagged isLast, is held.
        /// </summary>
        protected void RecoveringFilledReport(RPTExecutionReport executionReport, bool isGroupHeader, bool bReportReset)
        {
            for (int i = 0; i < executionReport.FilledOrdersCount; i++)
            {
                string adiKey = string.Format("{0}-{1}", executionReport.ReportID, i);

                RptFilledOrder adiFilled = new RptFilledOrder();
                // Rows for which GetReportData does not return 1 are skipped without logging and
                // leave lastFillReport unchanged.
                if (_tradeApi.GetReportData(0, adiKey, adiFilled) == 1)
                {
                    _logManager.Info(string.Format("[{0}] TCoreOrderService _tradeApi.GetReportData recovering filled[{1}]", _shortID, adiKey));
                    Puzzle.Predefine.Domains.Services.Order.FilledReport report = FetchFilledReport(adiFilled);

                    if (report != null)
                    {
                        bool isLast = false;
                        // isLast is set only on the final index, and never when bReportReset is
                        // true. If the final row is skipped, no report from this call is flagged.
                        if ((!bReportReset) && (i == (executionReport.FilledOrdersCount - 1)))
                        {
                            isLast = true;
                        }

                        report.IsLast = isLast;

                        if (isGroupHeader)
                        {
                            // For a group header, Key is replaced with "GR" followed by the
                            // report's ReportID.
                            report.Key = string.Concat("GR", report.ReportID);
                        }

                        report.IsRecoveredReport = true;

                        if (lastFillReport != null)
                        {
                            var workSetContext = new FilledReportWorkSetDataContext()
                            {
                                Key = lastFillReport.ToChannelKey(),
                                Value = lastFillReport
                            };
                            _orderWorkSet.Feed(workSetContext);
                        }

                        // The clone is taken after IsLast, Key and IsRecoveredReport are set on
                        // report, so the held value is built from a report that already carries
                        // them.
                        lastFillReport = report.GetClone();
                    }
                    else
                    {
                        _logManager.Info(string.Format("[{0}] TCoreOrderService RecoveringFilledReport[{1}] Execution Report Error", _shortID, adiKey));
                    }
                }
            }
        }
    }
}
