/*
 * Drains two queues of pushed trading data. DequeueReport forwards execution reports for accounts
 * listed in Common.accountMap. DequeuePosition takes each queued account mask, reads every
 * position item through TradeAPI.GetAccountData, turns the scaled integer fields into a
 * PositionData and sends it on. It then zeroes and removes cached positions the account no longer
 * returns, from both Common.list_all_position and Common.positionDatas, broadcasts refresh
 * messages and clears the account's loading flag. A COM failure while reading positions requeues
 * the account, re-registers the library and retries once through positionCOMRetrying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using I4Framework;
using TCTradeWrapperAPILib;

namespace Order
{
    public partial class ToggleButtons
    {
        /// <summary>
        /// True only while DequeuePosition is calling itself from its COM-failure handler. A second
        /// COM failure inside that nested call therefore requeues the account without recursing
        /// again, so there is at most one level of nesting.
        /// </summary>
        private bool positionCOMRetrying = false;

        /// <summary>
        /// 取得手動報單回復表格監聽
        /// </summary>
        public void DequeueReport()
        {
            // One try wraps the whole loop, so an exception from one report ends the drain.
            // Reports still in the queue stay there until the next call.
            try
            {
                RPTExecutionReport rpt;
                while (executionReportQueue.TryDequeue(out rpt))
                {
                    // Builds the same "BrokerID-Account" form that DequeuePosition compares
                    // account masks against. For example, broker "B1" and account "123" give
                    // "B1-123".
                    string AccountKey = rpt.BrokerID + "-" + rpt.Account;
                    if (Common.accountMap.ContainsKey(AccountKey))
                    {
                        this.SendMessageToUC2(rpt, true, DispatcherPriority.Normal, 0);
                        // This buy/sell working-quantity refresh is sent once per forwarded
                        // report, not once per drain, so a burst of N reports sends N refresh
                        // messages.
                        Func.SendMessage(this, Define.MessageType.OrderManager, null, MessageReceive.OrderManager_UpdateWorkBuySellQty);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 取得 Position 行情推送
        /// </summary>
        public void DequeuePosition(object state)
        {
            try
            {
                string AccMask;
                // Each dequeued string is an account mask in the form BrokerID-Account. The
                // cleanup loops below compare it with p.BrokerID + "-" + p.Account.
                while (realTimePositionQueue.TryDequeue(out AccMask))
                {
                    // A null mask, or one with no entry in dict_position_accMask_itemCount, is
                    // removed from the queue and dropped without any refresh or cleanup.
                    if (AccMask != null && dict_position_accMask_itemCount.ContainsKey(AccMask))
                    {
                        // The count sets how many indexes are read. With 0 the item loop is
                        // skipped, returned_symbols stays empty, and every cached position of this
                        // account is cleared below.
                        int ItemCount = dict_position_accMask_itemCount[AccMask];
                        int DataType = 7; // 全部持倉
                        // Starts as the mask and gets "|symbol,long,short,qty" appended for each
                        // item read. It is compared after the loop so the position list is logged
                        // only when it changes.
                        string strLog = AccMask;
                        // Holds the symbols of open positions seen in this pass. Any cached symbol
                        // missing from it is treated as closed after the loop.
                        List<string> returned_symbols = new List<string>();
                        // 更新結算資金波動
                        bool sum_change = false;
                        // Indexes run from 0 to ItemCount-1. Each index fills its own ADIPosition
                        // through GetAccountData.
                        for (int i = 0; i < ItemCount; i++)
                        {
                            // Any exception for one item reaches the catch below, which returns
                            // from the whole method. The later cleanup, refresh messages and
                            // loading-flag update are then skipped for this account, and the
                            // queued masks after it wait for the next call.
                            try
                            {
                                // A new position object is created for every item, because
                                // GetAccountData fills the object that is passed to it.
                                ADIPosition position = new ADIPosition();
                                if (position == null)
                                {
                                    Func.SystemLogger(Define.LogStatus.Message, this, "new ADIPosition failed, position is null");
                                    continue;
                                }
                                // Only a return value of 1 counts as success. On any other value
                                // the index is logged and skipped, so its symbol is never added to
                                // returned_symbols.
                                int re = TradeAPI.GetAccountData(DataType, i, AccMask, position);

                                if (re != 1)
                                {
                                    Func.SystemLogger(Define.LogStatus.Message, this, "GetAccountData ret=" + re + " dataType=" + DataType + " AccMask=" + AccMask + " i=" + i);
                                    continue;
                                }
                                if (position == null)
                                {
                                    Func.SystemLogger(Define.LogStatus.Message, this, "GetAccountData ADIPosition failed, position is null AccMask=" + AccMask);
                                    continue;
                                }

                                int CombLongPosition = 0;
                                int CombShortPosition = 0;
                                string strCombLongPosition = position.GetItemData("CombLongPosition");
                                string strCombShortPosition = position.GetItemData("CombShortPosition");
                                // int.TryParse sets its out value to 0 when it fails, so an empty
                                // or non-numeric combination quantity becomes 0.
                                int.TryParse(strCombLongPosition, out CombLongPosition);
                                int.TryParse(strCombShortPosition, out CombShortPosition);

                                int LongSelfCloseVolume = 0;
                                int ShortSelfCloseVolume = 0;
                                string strLongSelfCloseVolume = position.GetItemData("LongSelfCloseVolume");
                                string strShortSelfCloseVolume = position.GetItemData("ShortSelfCloseVolume");
                                int.TryParse(strLongSelfCloseVolume, out LongSelfCloseVolume);
                                int.TryParse(strShortSelfCloseVolume, out ShortSelfCloseVolume);

                                // The log entry is appended before the symbol checks, so skipped,
                                // hedge and closed items also show up in strLog.
                                strLog += "|" + position.Symbol + "," + position.SumLongQty + "," + position.SumShortQty + "," + position.Quantity;

                                // An item with an empty symbol is skipped entirely and adds
                                // nothing to returned_symbols.
                                if (position.Symbol == "")
                                    continue;
                                //對沖單
                                if (position.Symbol.Contains("TC.F2") || position.Symbol.Contains("TC.O2") || position.Symbol.Contains("TC.FO"))
                                {
                                    // Symbols containing these markers are not sent and not added
                                    // to returned_symbols. Any cached entry for them is therefore
                                    // removed by the cleanup after the loop.
                                    continue;
                                }
                                else if (position.SumLongQty <= 0 && position.SumShortQty <= 0)
                                {
                                    // For a position with no long and no short quantity, the first
                                    // cached entry with the same broker, account and symbol is
                                    // zeroed and its market value recomputed. Its symbol is not
                                    // added to returned_symbols, so the cleanup after the loop
                                    // also removes that entry from list_all_position. ToList
                                    // iterates over a copy.
                                    foreach (var p in Common.list_all_position.ToList())
                                    {
                                        if (p.BrokerID == position.BrokerID && p.Account == position.Account && p.Symbol == position.Symbol)
                                        {
                                            p.Qty = 0;
                                            p.SumLongQty = 0;
                                            p.SumShortQty = 0;
                                            p.CalcMarketValue();
                                            break;
                                        }
                                    }
                                    continue;
                                }
                                returned_symbols.Add(position.Symbol);

                                // Reads the price-adjustment setting from the instrument info. It
                                // is passed to PositionData near the end of the constructor's
                                // argument list.
                                string PriceAdjType = TCoreAPI.Util.GetInstrumentInfo(position.Symbol).SetPRIADJ;
                                string SymbolName = "";
                                if (SymbolName == "")
                                    SymbolName = TCoreAPI.Util.GetProductShowName(position.Symbol);
                                string OpenTime = "";
                                try
                                {
                                    // TransactTime is read as an HHMMSS integer. For example,
                                    // 93015 gives 93015/10000%100 = 9, 93015/100%100 = 30 and
                                    // 93015%100 = 15, which formats as "09:30:15".
                                    OpenTime = String.Format("{0:00}:{1:00}:{2:00}", position.TransactTime / 10000 % 100, position.TransactTime / 100 % 100, position.TransactTime % 100);
                                }
                                catch (Exception)
                                {
                                    OpenTime = "";
                                }
                                // Together with SpreadType and SpreadTypeString, this is passed
                                // straight into PositionData without further conversion.
                                string ExpireDate = TCoreAPI.Util.GetExpirationDate(position.Symbol);
                                string SpreadType = position.GetItemData("SpreadType");
                                // An empty spread type is stored as "0", so later code always gets
                                // a value.
                                if (SpreadType == "")
                                    SpreadType = "0";
                                string SpreadTypeString = position.GetItemData("SpreadTypeString");
                                //浮動損益以日計
                                string strFloatProfitByDate = position.GetItemData("FloatProfitByDate");
                                //浮動損益以交易
                                string strFloatProfitByTrade = position.GetItemData("FloatProfitByTrade");
                                // The dictionaries are locked because other code also uses them.
                                // sum_change becomes true the first time an Account+Symbol key is
                                // seen or when its raw floating-profit string differs from the
                                // stored one. The comparison uses the unscaled text.
                                lock (dict_accountSymbol_FloatProfitByDate)
                                {
                                    if (!dict_accountSymbol_FloatProfitByDate.ContainsKey(position.Account + position.Symbol) || dict_accountSymbol_FloatProfitByDate[position.Account + position.Symbol] != strFloatProfitByDate)
                                    {
                                        sum_change = true;
                                        dict_accountSymbol_FloatProfitByDate[position.Account + position.Symbol] = strFloatProfitByDate;
                                    }
                                }
                                lock (dict_accountSymbol_FloatProfitByTrade)
                                {
                                    if (!dict_accountSymbol_FloatProfitByTrade.ContainsKey(position.Account + position.Symbol) || dict_accountSymbol_FloatProfitByTrade[position.Account + position.Symbol] != strFloatProfitByTrade)
                                    {
                                        sum_change = true;
                                        dict_accountSymbol_FloatProfitByTrade[position.Account + position.Symbol] = strFloatProfitByTrade;
                                    }
                                }
                                //當日平倉盈虧
                                string strTodayProfit = position.GetItemData("TodayProfit");
                                // Int64.MinValue serves as the "no value" marker. It stays when
                                // the text is empty or is itself the MinValue text. Otherwise the
                                // value is parsed and divided by 10^10; for example, "25000000000"
                                // becomes 2.5. If parsing fails, decimal.TryParse leaves 0.
                                decimal TodayProfit = Int64.MinValue;
                                if (strTodayProfit != "")
                                {
                                    if (strTodayProfit != Int64.MinValue.ToString())
                                    {
                                        decimal.TryParse(strTodayProfit, out TodayProfit);
                                        TodayProfit /= 10000000000;
                                    }
                                }
                                //當日平均買開成交價格
                                string strTdBuyAvgPrice = position.GetItemData("TdBuyAvgPrice");
                                // Unlike the profit fields, the today average buy price keeps its
                                // raw integer scale. Empty text or the MinValue text leaves the
                                // MinValue marker in place.
                                long TdBuyAvgPrice = Int64.MinValue;
                                if (strTdBuyAvgPrice != "")
                                {
                                    if (strTdBuyAvgPrice != Int64.MinValue.ToString())
                                    {
                                        Int64.TryParse(strTdBuyAvgPrice, out TdBuyAvgPrice);
                                    }
                                }
                                //當日平均賣開成交價格
                                string strTdSellAvgPrice = position.GetItemData("TdSellAvgPrice");
                                // Handled the same way as the buy average: the raw integer scale
                                // is kept, and empty or MinValue text leaves the marker.
                                long TdSellAvgPrice = Int64.MinValue;
                                if (strTdSellAvgPrice != "")
                                {
                                    if (strTdSellAvgPrice != Int64.MinValue.ToString())
                                    {
                                        Int64.TryParse(strTdSellAvgPrice, out TdSellAvgPrice);
                                    }
                                }
                                //HedgeFlag
                                string HedgeFlag = position.GetItemData("HedgeFlag");
                                string HedgeFlag2 = position.GetItemData("HedgeFlag2");

                                //只依日計算
                                decimal FloatProfitByDate, FloatProfitByTrade;
                                // Floating profit by date follows the same marker-or-scale rule.
                                // For example, "-5000000000" becomes -0.5.
                                if (strFloatProfitByDate == "" || strFloatProfitByDate == Int64.MinValue.ToString())
                                {
                                    FloatProfitByDate = Int64.MinValue;
                                }
                                else
                                {
                                    decimal.TryParse(strFloatProfitByDate, out FloatProfitByDate);
                                    FloatProfitByDate /= 10000000000;
                                }
                                //只依交易計算
                                if (strFloatProfitByTrade == "" || strFloatProfitByTrade == Int64.MinValue.ToString())
                                {
                                    FloatProfitByTrade = Int64.MinValue;
                                }
                                else
                                {
                                    decimal.TryParse(strFloatProfitByTrade, out FloatProfitByTrade);
                                    FloatProfitByTrade /= 10000000000;
                                }
                                string LongOpenPrice = position.GetItemData("LongOpenPrice");
                                string ShortOpenPrice = position.GetItemData("ShortOpenPrice");
                                // TryParse always assigns its out value. An empty or non-numeric
                                // open price therefore ends as 0, while a literal MinValue text
                                // stays MinValue.
                                Int64 longOpenPrice = Int64.MinValue, shortOpenPrice = Int64.MinValue;
                                Int64.TryParse(LongOpenPrice, out longOpenPrice);
                                Int64.TryParse(ShortOpenPrice, out shortOpenPrice);

                                string OptCombID = position.GetItemData("OptCombID");
                                string OptCombCode = position.GetItemData("OptCombCode");
                                string OptCombEnableAmount = position.GetItemData("OptCombEnableAmount");
                                int OptCombEnableAmount_int = 0;
                                // A non-numeric enabled amount becomes 0. A MinValue amount is
                                // also mapped to 0 in the constructor call.
                                Int32.TryParse(OptCombEnableAmount, out OptCombEnableAmount_int);
                                // Arguments are positional and must follow the constructor's
                                // order. Today and yesterday quantities are passed as net values
                                // (long minus short). Money fields keep Int64.MinValue or are
                                // divided by 10^10; for example, UsedMargin 15000000000 becomes
                                // 1.5. Count fields map Int32.MinValue to 0. Price fields become
                                // display strings through ConvertToDisplay, with "" when absent.
                                PositionData posData = new PositionData(
                                                                        position.Account
                                                                    , SymbolName
                                                                    , position.Side.ToString()
                                                                    , position.Quantity
                                                                , (position.TodayLongQty - position.TodayShortQty)
                                                                , (position.YdLongQty - position.YdShortQty)
                                                                    , (int)position.SumLongQty
                                                                    , (int)position.SumShortQty
                                                                    , position.AvgPrice
                                                                    , position.LongAvgPrice
                                                                    , position.ShortAvgPrice
                                                                    , FloatProfitByDate
                                                                    , FloatProfitByTrade
                                                                    , position.BrokerID
                                                                    , position.Symbol, position.SymbolA, position.SymbolB
                                                                    , position.CurrencyToSystem
                                                                    , position.AccountName
                                                                    , position.UsedMargin == Int64.MinValue ? Int64.MinValue : (decimal)position.UsedMargin / 10000000000
                                                                    , position.FrozenMargin == Int64.MinValue ? Int64.MinValue : (decimal)position.FrozenMargin / 10000000000
                                                                    , position.Commission == Int64.MinValue ? Int64.MinValue : (decimal)position.Commission / 10000000000
                                                                    , position.StrikePrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(position.Symbol, position.StrikePrice)
                                                                    , position.CallPut
                                                                    , position.SettlementPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(position.Symbol, position.SettlementPrice)
                                                                    , position.PrevSettlementPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(position.Symbol, position.PrevSettlementPrice), "", "", "", 0, true
                                                                    , 0
                                                                    , position.LongFrozen == Int32.MinValue ? 0 : position.LongFrozen,
                                                                    position.ShortFrozen == Int32.MinValue ? 0 : position.ShortFrozen
                                                                    , position.LongFrozenAmount == Int64.MinValue ? 0 : position.LongFrozenAmount,
                                                                    position.ShortFrozenAmount == Int64.MinValue ? 0 : position.ShortFrozenAmount
                                                                    , position.OpenVolume == Int32.MinValue ? 0 : position.OpenVolume,
                                                                    position.CloseVolume == Int32.MinValue ? 0 : position.CloseVolume
                                                                    , position.PositionCost == Int64.MinValue ? Int64.MinValue : (decimal)position.PositionCost / 10000000000,
                                                                    position.OpenCost == Int64.MinValue ? Int64.MinValue : (decimal)position.OpenCost / 10000000000
                                                                    , position.OpenAmount == Int64.MinValue ? Int64.MinValue : (decimal)position.OpenAmount / 10000000000,
                                                                    position.CloseAmount == Int64.MinValue ? Int64.MinValue : (decimal)position.CloseAmount / 10000000000
                                                                    , position.CloseProfitByDate == Int64.MinValue ? Int64.MinValue : (decimal)position.CloseProfitByDate / 10000000000,
                                                                    position.CloseProfitByTrade == Int64.MinValue ? Int64.MinValue : (decimal)position.CloseProfitByTrade / 10000000000
                                                                    , position.PreMargin == Int64.MinValue ? Int64.MinValue : (decimal)position.PreMargin / 10000000000,
                                                                    position.FrozenCash == Int64.MinValue ? Int64.MinValue : (decimal)position.FrozenCash / 10000000000
                                                                    , position.CashIn == Int64.MinValue ? Int64.MinValue : (decimal)position.CashIn / 10000000000,
                                                                    position.StrikeFrozen == Int32.MinValue ? 0 : position.StrikeFrozen
                                                                    , position.StrikeFrozenAmount == Int64.MinValue ? Int64.MinValue : (decimal)position.StrikeFrozenAmount / 10000000000,
                                                                    position.AbandonFrozen == Int32.MinValue ? 0 : position.AbandonFrozen
                                                                    , CombLongPosition == Int32.MinValue ? 0 : CombLongPosition,
                                                                    CombShortPosition == Int32.MinValue ? 0 : CombShortPosition
                                                                    , position.CombLongFrozen == Int32.MinValue ? 0 : position.CombLongFrozen,
                                                                    position.CombShortFrozen == Int32.MinValue ? 0 : position.CombShortFrozen
                                                                    , position.Covered == Int32.MinValue ? 0 : position.Covered,
                                                                    position.TodayLongQty == Int32.MinValue ? 0 : position.TodayLongQty
                                                                    , position.TodayShortQty == Int32.MinValue ? 0 : position.TodayShortQty,
                                                                    position.YdLongQty == Int32.MinValue ? 0 : position.YdLongQty
                                                                    , position.YdShortQty == Int32.MinValue ? 0 : position.YdShortQty,
                                                                    position.WorkingLong == Int32.MinValue ? 0 : position.WorkingLong,
                                                                   position.WorkingShort == Int32.MinValue ? 0 : position.WorkingShort
                                                                    , OpenTime,
                                                                    position.Lock_ExecFrozen == Int32.MinValue ? 0 : position.Lock_ExecFrozen,
                                                                    position.LongAvailable == Int32.MinValue ? 0 : position.LongAvailable
                                                                    , position.ShortAvailable == Int32.MinValue ? 0 : position.ShortAvailable,
                                                                    position.TdBuyQty == Int32.MinValue ? 0 : position.TdBuyQty
                                                                    , position.TdSellQty == Int32.MinValue ? 0 : position.TdSellQty,
                                                                    position.TdTotalQty == Int32.MinValue ? 0 : position.TdTotalQty
                                                                    , position.OpenPrice == Int64.MinValue ? 0 : position.OpenPrice, position.Exchange, ExpireDate, SpreadType, SpreadTypeString, LongSelfCloseVolume, ShortSelfCloseVolume
                                                                    , PriceAdjType, OptCombID, OptCombCode, OptCombEnableAmount_int == Int32.MinValue ? 0 : OptCombEnableAmount_int, HedgeFlag, HedgeFlag2);
                                // These five fields are not constructor arguments, so they are set
                                // on the object afterwards.
                                posData.LongOpenPrice = longOpenPrice;
                                posData.ShortOpenPrice = shortOpenPrice;
                                posData.TodayProfit = TodayProfit;
                                posData.TdBuyAvgPrice = TdBuyAvgPrice;
                                posData.TdSellAvgPrice = TdSellAvgPrice;

                                // Values already stored in the Common.m_dict_* maps under the
                                // Account+Symbol key replace the ones just read from the position.
                                // A field with no stored entry keeps the value computed from the
                                // position object.
                                decimal storedValue;
                                if (Common.m_dict_UsedMargin.TryGetValue(posData.Account + posData.Symbol, out storedValue))
                                {
                                    posData.UsedMargin = storedValue;
                                }
                                if (Common.m_dict_FrozenMargin.TryGetValue(posData.Account + posData.Symbol, out storedValue))
                                {
                                    posData.FrozenMargin = storedValue;
                                }
                                if (Common.m_dict_Commission.TryGetValue(posData.Account + posData.Symbol, out storedValue))
                                {
                                    posData.Commission = storedValue;
                                }
                                if (Common.m_dict_OpenAmount.TryGetValue(posData.Account + posData.Symbol, out storedValue))
                                {
                                    posData.OpenAmount = storedValue;
                                }
                                if (Common.m_dict_CloseAmount.TryGetValue(posData.Account + posData.Symbol, out storedValue))
                                {
                                    posData.CloseAmount = storedValue;
                                }
                                if (Common.m_dict_CloseProfitByDate.TryGetValue(posData.Account + posData.Symbol, out storedValue))
                                {
                                    posData.CloseProfitByDate = storedValue;
                                }
                                if (Common.m_dict_CloseProfitByTrade.TryGetValue(posData.Account + posData.Symbol, out storedValue))
                                {
                                    posData.CloseProfitByTrade = storedValue;
                                }
                                if (Common.m_dict_PreMargin.TryGetValue(posData.Account + posData.Symbol, out storedValue))
                                {
                                    posData.PreMargin = storedValue;
                                }
                                if (Common.m_dict_FrozenCash.TryGetValue(posData.Account + posData.Symbol, out storedValue))
                                {
                                    posData.FrozenCash = storedValue;
                                }
                                if (Common.m_dict_CashIn.TryGetValue(posData.Account + posData.Symbol, out storedValue))
                                {
                                    posData.CashIn = storedValue;
                                }
                                if (Common.m_dict_StrikeFrozen.TryGetValue(posData.Account + posData.Symbol, out storedValue))
                                {
                                    // Stored values are decimals, so these count fields are cast
                                    // to int, which truncates any fractional part.
                                    posData.StrikeFrozen = (int)storedValue;
                                }
                                if (Common.m_dict_StrikeFrozenAmount.TryGetValue(posData.Account + posData.Symbol, out storedValue))
                                {
                                    posData.StrikeFrozenAmount = storedValue;
                                }
                                if (Common.m_dict_AbandonFrozen.TryGetValue(posData.Account + posData.Symbol, out storedValue))
                                {
                                    posData.AbandonFrozen = (int)storedValue;
                                }
                                if (Common.m_dict_CombLongPosition.TryGetValue(posData.Account + posData.Symbol, out storedValue))
                                {
                                    posData.CombLongPosition = (int)storedValue;
                                }
                                if (Common.m_dict_CombShortPosition.TryGetValue(posData.Account + posData.Symbol, out storedValue))
                                {
                                    posData.CombShortPosition = (int)storedValue;
                                }
                                if (Common.m_dict_CombLongFrozen.TryGetValue(posData.Account + posData.Symbol, out storedValue))
                                {
                                    posData.CombLongFrozen = (int)storedValue;
                                }
                                if (Common.m_dict_CombShortFrozen.TryGetValue(posData.Account + posData.Symbol, out storedValue))
                                {
                                    posData.CombShortFrozen = (int)storedValue;
                                }

                                if (position.Side == 2) // 短倉部位
                                {
                                    // A short position always gets a non-positive cost. A MinValue
                                    // marker is first turned into 0, and any other value is
                                    // negated by magnitude; for example, 1200 and -1200 both
                                    // become -1200.
                                    decimal tmp_pc = posData.PositionCost == Int64.MinValue ? 0 : posData.PositionCost;
                                    posData.PositionCost = -Math.Abs(tmp_pc);
                                }
                                // When an exchange rate is present, the client currency is set to
                                // the system currency and the parsed rate is stored. Otherwise the
                                // instrument's own currency is used, and the rate is set to the
                                // MinValue marker.
                                string ExchangeRateStr = position.GetItemData("ExchangeRate");
                                if (ExchangeRateStr != Int64.MinValue.ToString() && ExchangeRateStr != "")
                                {
                                    decimal ExchangeRate;
                                    Decimal.TryParse(position.GetItemData("ExchangeRate"), out ExchangeRate);
                                    posData.CurrencyToClient = posData.CurrencyToSystem;
                                    posData.ExchangeRate = ExchangeRate;
                                }
                                else
                                {
                                    posData.CurrencyToClient = TCoreAPI.Util.GetInstrumentInfo(position.Symbol).Currency;
                                    posData.ExchangeRate = Int64.MinValue;
                                }
                                // Market price is scaled by 10^6, not 10^10. For example,
                                // "2500000" gives a market value of 2.5 and an absolute value of
                                // 2.5. Empty or MinValue text sets all three fields to the marker.
                                string MarketPriceStr = position.GetItemData("MarketPrice");
                                decimal MarketPrice = 0;
                                Decimal.TryParse(MarketPriceStr, out MarketPrice);
                                if (MarketPriceStr != "" && MarketPriceStr != Int64.MinValue.ToString())
                                {
                                    posData.MarketValue = MarketPrice / 1000000;
                                    posData.AbsMarketValue = Math.Abs(MarketPrice / 1000000);
                                    posData.SumNetMarketValue = MarketPrice / 1000000;
                                }
                                else
                                {
                                    posData.MarketValue = Int64.MinValue;
                                    posData.AbsMarketValue = Int64.MinValue;
                                    posData.SumNetMarketValue = Int64.MinValue;
                                }
                                // The object stores a reference to itself in dataobj.
                                posData.dataobj = posData;
                                // Symbols starting with the TC.F. or TC.S. prefixes get a delta of
                                // 1, shown with Common.frac_Delta decimal places. For example, a
                                // frac_Delta of 2 gives "1.00".
                                if (posData.Symbol.StartsWith("TC.F.") || posData.Symbol.StartsWith("TC.S."))
                                {
                                    posData.Delta = string.Format("{0:F" + Common.frac_Delta + "}", 1);
                                }

                                // Because this sits inside the item loop, it is sent once per open
                                // position of the account rather than once per account.
                                SendTotalPLToMargin(position.BrokerID + "-" + position.Account); // 發送保證金帳戶列表「當日平倉盈虧」
                                this.SendMessageToUC4(posData, true);


                                // 更新 position summary 中 TodayProfit
                                if (TodayProfit != Int64.MinValue)
                                {
                                    // Only a summary entry that already exists under
                                    // BrokerID-Account-Symbol is updated. No new entry is created
                                    // here, and a MinValue TodayProfit leaves the summary
                                    // unchanged.
                                    string KeyPosition = position.BrokerID + "-" + position.Account + "-" + position.Symbol;
                                    if (Common.dic_closedPositionSummary.ContainsKey(KeyPosition))
                                    {
                                        Common.dic_closedPositionSummary[KeyPosition].TodayProfit = TodayProfit;
                                    }
                                }
                                // After each successful item, the COM error message is sent with
                                // 0. The COM-failure branch below sends 1.
                                Func.SendMessage(this, Define.MessageType.OrderManager, 0, MessageReceive.OrderManager_ShowPositionCOMErrorMsg);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                // A failure counts as a COM problem when the message mentions both
                                // "COM" and "CLSID", or contains the fixed identifier string.
                                // Every other exception takes the else branch.
                                if (
                                             (ex.Message.Contains("COM") && ex.Message.Contains("CLSID"))
                                             || ex.Message.Contains("D5F1627F-0150-45C4-86EB-6FAAC952775C")
                                    )
                                {
                                    // The mask is requeued only if it is not already waiting, so
                                    // repeated failures do not pile up duplicate entries.
                                    if (!realTimePositionQueue.Contains(AccMask))
                                    {
                                        realTimePositionQueue.Enqueue(AccMask);
                                    }
                                    Func.SendMessage(this, Define.MessageType.OrderManager, 1, MessageReceive.OrderManager_ShowPositionCOMErrorMsg);

                                    // The library is re-registered through Common.RegisterTCoreDLL
                                    // with 32 and then 64, followed by a 100 ms pause before the
                                    // retry.
                                    Common.RegisterTCoreDLL(32);
                                    Common.RegisterTCoreDLL(64);
                                    Thread.Sleep(100);
                                    // After requeueing the account and re-registering the COM
                                    // library, the method calls itself once to drain the queue again;
                                    // a failure inside that call leaves the account queued for the
                                    // next call instead of nesting further.
                                    if (!positionCOMRetrying)
                                    {
                                        positionCOMRetrying = true;
                                        try
                                        {
                                            DequeuePosition(state);
                                        }
                                        finally
                                        {
                                            // The finally block clears the flag even if the retry
                                            // throws, so a later COM failure in a new call can
                                            // retry again.
                                            positionCOMRetrying = false;
                                        }
                                    }
                                }
                                else
                                {
                                    // Any other exception sends 0, so no COM error state is shown
                                    // for it.
                                    Func.SendMessage(this, Define.MessageType.OrderManager, 0, MessageReceive.OrderManager_ShowPositionCOMErrorMsg);
                                }
                                // Returning here leaves both the item loop and the queue loop.
                                // Items not yet read and the per-account cleanup for this mask are
                                // skipped.
                                return;
                            }
                        }
                        // The position list is logged only when it differs from the last string
                        // logged for this mask. The number 7 from DataType is prefixed directly
                        // before "strLog=".
                        if (!dict_rt_position_log_string.ContainsKey(AccMask) || dict_rt_position_log_string[AccMask] != strLog)
                        {
                            Func.SystemLogger(Define.LogStatus.Message, this, DataType + "strLog=" + strLog);
                            dict_rt_position_log_string[AccMask] = strLog;
                        }

                        //切換帳號時 原帳號的position reload 但無倉位時 倉位清空
                        foreach (PositionData p in Common.list_all_position.ToList())
                        {
                            // A cached position of this account whose symbol was not returned in
                            // this pass is zeroed and removed from list_all_position. Its
                            // floating-profit keys are also dropped, so a reopened position is
                            // treated as new. The loop iterates over a ToList copy, which allows
                            // Remove inside it.
                            if ((p.BrokerID + "-" + p.Account) == AccMask && !returned_symbols.Contains(p.Symbol))
                            {
                                p.Qty = 0;
                                p.SumLongQty = 0;
                                p.SumShortQty = 0;
                                Common.list_all_position.Remove(p);
                                sum_change = true;
                                lock (dict_accountSymbol_FloatProfitByDate)
                                {
                                    if (dict_accountSymbol_FloatProfitByDate.ContainsKey(p.Account + p.Symbol))
                                    {
                                        dict_accountSymbol_FloatProfitByDate.Remove(p.Account + p.Symbol);
                                    }
                                }
                                lock (dict_accountSymbol_FloatProfitByTrade)
                                {
                                    if (dict_accountSymbol_FloatProfitByTrade.ContainsKey(p.Account + p.Symbol))
                                    {
                                        dict_accountSymbol_FloatProfitByTrade.Remove(p.Account + p.Symbol);
                                    }
                                }
                            }
                        }
                        // However many items or removals changed the sums, at most one sum-change
                        // message is sent per account pass.
                        if (sum_change)
                            Func.SendMessage(this, Define.MessageType.OrderManager, null, MessageReceive.OrderManager_PositionDataSumChange);
                        try
                        {
                            // Stale entries are zeroed at once while the lock is held. Their
                            // removal from positionDatas is posted to the Dispatcher and runs
                            // later on that thread, outside this lock.
                            lock (Common.positionDatas)
                            {
                                foreach (var pd in Common.positionDatas.Cast<PositionData>().ToList())
                                {
                                    if ((pd.BrokerID + "-" + pd.Account) == AccMask)
                                    {
                                        if (!returned_symbols.Contains(pd.Symbol))
                                        {
                                            pd.Qty = 0;
                                            pd.SumLongQty = 0;
                                            pd.SumShortQty = 0;
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                            new ThreadStart(() =>
                                            {
                                                try
                                                {
                                                    Common.positionDatas.Remove(pd);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                }
                                            }));
                                        }
                                        
                                        // Because stale entries were just zeroed, a filtered
                                        // position that disappeared meets this test. Its symbol is
                                        // then taken out of the filter list, and the filter change
                                        // is announced.
                                        if (pd.IsFilter)
                                        {
                                            if (pd.Qty == 0 && pd.SumLongQty == 0 && pd.SumShortQty == 0 && Common.list_filter_position_symbol.Contains(pd.Symbol))
                                            {
                                                Common.list_filter_position_symbol.Remove(pd.Symbol);
                                                Func.SendMessage(this, Define.MessageType.OrderManager, null, MessageReceive.OrderManager_FilterPositionSymbol);
                                            }
                                        }
                                    }
                                }
                                
                            }
                            
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        // These update and refresh messages go out for every mask that reaches
                        // this point, even when nothing changed.
                        Func.SendMessage(this, Define.MessageType.OrderManager, "", MessageReceive.OrderManager_UpdatePosition);
                        Func.SendMessage(this, Define.MessageType.OrderManager, null, MessageReceive.OrderManager_RefreshPositionData);
                        //對應各群組的refresh
                        foreach (string id in Common.dict_groupID_showAcc.Keys)
                        {
                            // An empty group id is skipped. Every other group gets its own refresh
                            // message with its id as the argument.
                            if (id == "")
                                continue;
                            Func.SendMessage(this, Define.MessageType.OrderManager, id, MessageReceive.OrderManager_RefreshPositionData);
                        }
                        // A negative item count leaves the mask in the loading list, so the
                        // reload-complete message is not sent for it.
                        if (ItemCount >= 0)
                        {
                            if (list_showLoading_position.Contains(AccMask))
                            {
                                list_showLoading_position.Remove(AccMask);
                                Func.SystemLogger(Define.LogStatus.Message, this, "list_showLoading_position remove acc=" + AccMask);
                            }

                            // Reload completion is announced only when no account is still waiting
                            // in list_showLoading_position.
                            if (list_showLoading_position.Count == 0)
                            {
                                Func.SendMessage(this, Define.MessageType.OrderManager, null, MessageReceive.OrderManager_PositionReloadOK);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // This outer catch ends the whole drain. Masks still in the queue are processed on
                // the next call.
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
