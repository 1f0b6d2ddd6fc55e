/*
 * Maintains Common.positionDatas, the list behind the position grid, closes futures and option
 * positions with one or two orders, and reacts to framework messages that drive filtering, loading
 * indicators and error dialogs. OnFrameworkMessageEx receives the messages and, for refresh and
 * filter groups, calls SetFilter. SetFilter merges new positions from Common.list_all_position in
 * "Account Product" order, drops rows that are gone or filtered out, and records which quote and
 * greeks symbols to subscribe or release. The subscribe and release calls run later on a
 * thread-pool thread in DoUnSubAndSub, while m_subSymbolList is updated at once so later passes
 * don't request a symbol twice. Most methods wrap their body in a try block that logs any
 * exception and returns.
 */
using I4Framework;
using TCoreAPI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Threading;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using TCTradeWrapperAPILib;
using TCQuoteWrapperAPILib;
using Newtonsoft.Json.Linq;

namespace Order
{
    public partial class UserControl4 : UserControl
    {
        /// <summary>
        /// 交易功能列
        /// </summary>
        /// <param name="pdata"></param>
        /// <param name="qty"></param>
        /// <param name="side"></param>
        /// <param name="price_type"></param>
        void CloseFutureOptionPosition(PositionData pdata, int qty, int side/*1:sell 2:buy*/, int price_type/*0:市價 1:對價 2:超價 3:漲停 4:跌停*/, int tick, string ExtCommands)
        {
            // Builds one NOPFutOpt order from the position and sends it as a closing order. When
            // buying back a short position that has a Covered part, a second order with
            // PositionEffect 11 follows for the remainder. price_type sets Price, OrderType and
            // TimeInForce, and each order's quantity is capped by what the position holds, so a
            // qty larger than the position sends no more than the position. Any exception, such as
            // a malformed order-type matrix, is logged and stops both orders.
            try
            {
                string Account = pdata.Account;
                string Pro = pdata.Product;//產品名
                string BrokerID = pdata.BrokerID;

                NOPFutOpt SendOrder = new NOPFutOpt();
                SendOrder.Symbol = pdata.Symbol;     // 指定的商品代稱
                SendOrder.BrokerID = BrokerID;				// 複委託券商
                SendOrder.Account = Account;          // 期貨商分配帳號
                SendOrder.Strategy = I4Framework.Func.GetResource("CancelPositionStrategy", "Close Position").ToString(); // 請自行指定約定條件
                SendOrder.UserKey1 = TCoreAPI.Member.MemberID; // 使用者代號 (存放本次交易的操作人，除錯用)
                SendOrder.UserKey3 = "OrderTicket"; // Order Source
                // side_str becomes the MSG value in UserKey2 and grows with each order's quantity.
                string side_str = "";
                int order_qty = 0;//委託量
                int order_qty_covered = 0;//委託量-沖銷
                // price_type values follow the parameter comment. Any other value leaves
                // OrderType, TimeInForce and Price at whatever a new NOPFutOpt holds.
                switch (price_type)
                {
                    case 0://市價
                        SendOrder.OrderType = 1;//委託單類 0限價/1市價
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] brokerid=" + BrokerID + " account=" + Account + " symbol=" + SendOrder.Symbol + " GetOrderTypeMatrix start...");
                        // The matrix string is upper-cased before parsing, so the key and
                        // time-in-force lookups below can use upper-case literals.
                        string OrderType = ToggleButtons.TradeAPI.GetOrderTypeMatrix(BrokerID, Account, SendOrder.Symbol, 0).ToUpper();
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] brokerid=" + BrokerID + " account=" + Account + " symbol=" + SendOrder.Symbol + " GetOrderTypeMatrix=" + OrderType);
                        // Parses entries of the form KEY:VAL,VAL separated by ';'. For example,
                        // "MARKET:IOC,FOK;LIMIT:ROD" gives MARKET → [IOC, FOK] and LIMIT → [ROD].
                        // Empty segments, such as the one after a trailing ';', are skipped. A
                        // segment without ':' makes s2[1] throw, and the catch below abandons the
                        // order.
                        string[] s1 = OrderType.Split(';');
                        foreach (string str in s1)
                        {
                            if (str != "")
                            {
                                string[] s2 = str.Split(':');
                                List<string> res = s2[1].Split(',').ToList();
                                // Entries go into the shared ToggleButtons.dict_orderTypeMatrix,
                                // overwriting the same key but keeping keys left by earlier calls.
                                // If this reply lacks MARKET, a MARKET entry from an earlier
                                // symbol is used below.
                                ToggleButtons.dict_orderTypeMatrix[s2[0]] = res;
                            }
                        }
                        // Preference order is ROD (1), then IOC (2), then FOK (3); with the sample
                        // matrix above, TimeInForce becomes 2. If MARKET is absent or lists none
                        // of these, TimeInForce keeps its default.
                        if (ToggleButtons.dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            List<string> L1 = ToggleButtons.dict_orderTypeMatrix["MARKET"];
                            if (L1.Contains("ROD"))
                            {
                                SendOrder.TimeInForce = 1;
                            }
                            else if (L1.Contains("IOC"))
                            {
                                SendOrder.TimeInForce = 2;
                            }
                            else if (L1.Contains("FOK"))
                            {
                                SendOrder.TimeInForce = 3;
                            }
                        }
                        SendOrder.Price = "0";
                        break;
                    // A sell is priced at the position's Bid and a buy at its Ask, each converted
                    // by ConvertToTrade for the symbol.
                    case 1://對價
                        SendOrder.OrderType = 2;
                        SendOrder.TimeInForce = 1;
                        if (side == 1)
                        {
                            SendOrder.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                        }
                        else
                        {
                            SendOrder.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                        }
                        break;
                    // Starts from TradingPrice and passes -tick for a sell and +tick for a buy to
                    // GetPriceByTick. If TradingPrice does not parse, TryParse leaves dec at 0 and
                    // the offset is applied to 0.
                    case 2://超價
                        {
                            SendOrder.OrderType = 2;
                            SendOrder.TimeInForce = 1;
                            decimal dec;
                            dec = 0;
                            decimal.TryParse(pdata.TradingPrice, out dec);
                            if (side == 1)
                            {
                                dec = Util.GetPriceByTick(pdata.Symbol, dec, -1 * tick);
                            }
                            else
                            {
                                dec = Util.GetPriceByTick(pdata.Symbol, dec, 1 * tick);
                            }
                            SendOrder.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, dec.ToString()).ToString();
                            break;
                        }
                    case 3://漲停
                        SendOrder.OrderType = 22;
                        SendOrder.TimeInForce = 2;
                        SendOrder.Price = "0";
                        break;
                    case 4://跌停
                        SendOrder.OrderType = 20;
                        SendOrder.TimeInForce = 2;
                        SendOrder.Price = "0";
                        break;
                }


                // The side parameter is the inverse of the API's Side code: side 1 (sell) maps to
                // Side 2, and side 2 (buy) maps to Side 1. Any other value leaves Side unset and
                // side_str empty, while the quantity code below still treats it as a buy of short
                // quantity.
                if (side == 1)
                {
                    SendOrder.Side = 2;//委託買賣別 1買/2賣
                    side_str = "Sell";
                }
                else if (side == 2)
                {
                    SendOrder.Side = 1;//委託買賣別 1買/2賣
                    side_str = "Buy";
                }
                SendOrder.ExtCommands = ExtCommands;

                order_qty = 0;
                order_qty_covered = 0;
                // A sell closes long quantity in a single order. A buy closes short quantity in
                // two parts: the part not Covered goes in the first order, and the Covered part is
                // kept for the second. For example, SumShortQty 9 with Covered 3 gives order_qty 6
                // and order_qty_covered 3.
                if (side == 1)
                {
                    order_qty = pdata.SumLongQty;
                }
                else
                {
                    order_qty = (pdata.SumShortQty - pdata.Covered);
                    order_qty_covered = pdata.Covered;
                }
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] brokerid=" + BrokerID + " account=" + Account + " symbol=" + SendOrder.Symbol + " side=" + side + " qty_normal=" + order_qty + " qty_covered=" + order_qty_covered);
                //平倉
                SendOrder.PositionEffect = 1;//委託開平倉
                // Caps the request at the closable amount. For example, qty 8 with order_qty 6
                // sends 6, and qty 4 sends 4. An order_qty of 0 or less makes OrderQty
                // non-positive, so the send below is skipped.
                SendOrder.OrderQty = Math.Min(order_qty, qty);
                side_str += " Qty=" + SendOrder.OrderQty;
                // UserKey2 carries compact JSON such as {"MSG":"Sell Qty=6"}.
                JObject jo = new JObject();
                jo["MSG"] = side_str;
                SendOrder.UserKey2 = jo.ToString(Newtonsoft.Json.Formatting.None);
                SendOrder.SlicedType = 0; //委託滿單類 0一般單/1IOC單
                SendOrder.DiscloseQty = 0; //冰山單揭露量※若設為 0，則不會是冰山單
                // NewOrder2 is only called when the trade API exists and the quantity is positive.
                // A negative return is a failure code that is turned into a message and logged;
                // nothing here shows a dialog or retries.
                if (ToggleButtons.TradeAPI != null && SendOrder.OrderQty > 0)
                {
                    int res = ToggleButtons.TradeAPI.NewOrder2(9, SendOrder);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] [New Order] ●[Symbol]" + SendOrder.Symbol.ToString() + " ●[BrokerID]" + SendOrder.BrokerID.ToString() + " ●[Account]" + SendOrder.Account.ToString() + " ●[OrderQty]" + SendOrder.OrderQty.ToString() + " ●[UserKey1]" + SendOrder.UserKey1.ToString() + " ●[UserKey2]" + SendOrder.UserKey2.ToString() + " ●[UserKey3]" + SendOrder.UserKey3.ToString() + " ●[Side]" + SendOrder.Side.ToString() + " ●[OrderType]" + SendOrder.OrderType.ToString() + " ●[PositionEffect]" + SendOrder.PositionEffect.ToString() + " ●[TimeInForce]" + SendOrder.TimeInForce.ToString() + " ●[Price]" + SendOrder.Price.ToString() + " ●[ChasePrice]" + SendOrder.ChasePrice.ToString() + " ●[StopPrice]" + SendOrder.StopPrice.ToString() + " ●[TouchPrice]" + SendOrder.TouchPrice.ToString() + " ●[TouchField]" + SendOrder.TouchField.ToString() + " ●[TouchCondition]" + SendOrder.TouchCondition.ToString() + " ●[GroupType]" + SendOrder.GroupType.ToString() + " ●[GroupID]" + SendOrder.GroupID.ToString() + " ●[ExtCommands]" + SendOrder.ExtCommands.ToString() + " ●[Synthetic]" + SendOrder.Synthetic.ToString());

                    if (res < 0)
                    {
                        string name = Util.GetSymbolName(SendOrder.Symbol);
                        string err_msg = Util.GetNewOrderErrorMsg(res);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] [New Order] error message = " + err_msg + " symbol = " + SendOrder.Symbol);
                    }
                }
                // The second order is for qty - order_qty, with the same sample numbers 8 - 6 = 2.
                // It is capped at Covered, and when qty <= order_qty it comes out <= 0, so
                // nothing is sent.
                if (order_qty_covered > 0)
                {
                    // The same SendOrder object is reused, so symbol, price, side and time in
                    // force stay as in the first order; only PositionEffect, quantity and UserKey2
                    // change. order_qty_covered is nonzero only on the buy path.
                    SendOrder.PositionEffect = 11;
                    SendOrder.OrderQty = Math.Min(qty - order_qty, order_qty_covered);
                    // side_str still holds the first quantity, so the message reads like "Buy
                    // Qty=6 Qty=2".
                    side_str += " Qty=" + SendOrder.OrderQty;
                    jo = new JObject();
                    jo["MSG"] = side_str;
                    SendOrder.UserKey2 = jo.ToString(Newtonsoft.Json.Formatting.None);
                    SendOrder.SlicedType = 0; //委託滿單類 0一般單/1IOC單
                    SendOrder.DiscloseQty = 0; //冰山單揭露量※若設為 0，則不會是冰山單
                    // This send also runs when the first order was skipped or failed. For example,
                    // order_qty 0, qty 5 and Covered 3 send only this order, for min(5, 3) = 3.
                    if (ToggleButtons.TradeAPI != null && SendOrder.OrderQty > 0)
                    {
                        int res = ToggleButtons.TradeAPI.NewOrder2(9, SendOrder);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] [New Order] ●[Symbol]" + SendOrder.Symbol.ToString() + " ●[BrokerID]" + SendOrder.BrokerID.ToString() + " ●[Account]" + SendOrder.Account.ToString() + " ●[OrderQty]" + SendOrder.OrderQty.ToString() + " ●[UserKey1]" + SendOrder.UserKey1.ToString() + " ●[UserKey2]" + SendOrder.UserKey2.ToString() + " ●[UserKey3]" + SendOrder.UserKey3.ToString() + " ●[Side]" + SendOrder.Side.ToString() + " ●[OrderType]" + SendOrder.OrderType.ToString() + " ●[PositionEffect]" + SendOrder.PositionEffect.ToString() + " ●[TimeInForce]" + SendOrder.TimeInForce.ToString() + " ●[Price]" + SendOrder.Price.ToString() + " ●[ChasePrice]" + SendOrder.ChasePrice.ToString() + " ●[StopPrice]" + SendOrder.StopPrice.ToString() + " ●[TouchPrice]" + SendOrder.TouchPrice.ToString() + " ●[TouchField]" + SendOrder.TouchField.ToString() + " ●[TouchCondition]" + SendOrder.TouchCondition.ToString() + " ●[GroupType]" + SendOrder.GroupType.ToString() + " ●[GroupID]" + SendOrder.GroupID.ToString() + " ●[ExtCommands]" + SendOrder.ExtCommands.ToString() + " ●[Synthetic]" + SendOrder.Synthetic.ToString());

                        if (res < 0)
                        {
                            string name = Util.GetSymbolName(SendOrder.Symbol);
                            string err_msg = Util.GetNewOrderErrorMsg(res);
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] [New Order] error message = " + err_msg + " symbol = " + SendOrder.Symbol);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// 確認UseQuoteDataGreeks
        /// </summary>
        /// <param name="pd"></param>
        private void UseQuoteDataGreeks(PositionData pd)
        {
            // Hands the cached greeks entry for the symbol to OnQuoteGreeks when the row has none
            // yet. SetFilter calls this for rows whose symbol is already subscribed, because no
            // new subscription will be made for them. The market type passed is 1, 2 or 3 for
            // symbols starting "TC.S.", "TC.F." or "TC.O.", and 0 for any other prefix. Does
            // nothing once pd.QuoteDataGreeks is set or when dict_quoteDataGreeks has no entry for
            // the symbol.
            try
            {
                if (pd.QuoteDataGreeks == null && dict_quoteDataGreeks.ContainsKey(pd.Symbol))
                {
                    //避免未成功解賦閱quote的問題
                    int MarketType = 0;
                    if (pd.Symbol.StartsWith("TC.S."))
                    {
                        MarketType = 1;
                    }
                    else if (pd.Symbol.StartsWith("TC.F."))
                    {
                        MarketType = 2;
                    }
                    else if (pd.Symbol.StartsWith("TC.O."))
                    {
                        MarketType = 3;
                    }
                    OnQuoteGreeks(dict_quoteDataGreeks[pd.Symbol], MarketType, null);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 確認UseQuote
        /// </summary>
        /// <param name="pd"></param>
        private void UseQuoteData(PositionData pd)
        {
            // Same pattern as UseQuoteDataGreeks, but for quotes: a row without QuoteData receives
            // the cached dict_quoteData entry through OnQuote, using the same
            // prefix-to-market-type mapping.
            try
            {
                if (pd.QuoteData == null && dict_quoteData.ContainsKey(pd.Symbol))
                {
                    //避免未成功解賦閱quote的問題
                    int MarketType = 0;
                    if (pd.Symbol.StartsWith("TC.S."))
                    {
                        MarketType = 1;
                    }
                    else if (pd.Symbol.StartsWith("TC.F."))
                    {
                        MarketType = 2;
                    }
                    else if (pd.Symbol.StartsWith("TC.O."))
                    {
                        MarketType = 3;
                    }
                    OnQuote(dict_quoteData[pd.Symbol], MarketType, null);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 設定商品號碼查詢
        /// </summary>
        /// <param name="list_symbol"></param>
        void SetFilter(List<string> list_symbol = null)
        {
            // Works in two passes. The first merges positions from Common.list_all_position into
            // Common.positionDatas. The second walks a snapshot of positionDatas and removes rows
            // that are no longer held, belong to accounts outside the current group, fail the
            // symbol, account or currency filters, or do not match ToggleButtons.productType and
            // list_symbol. Only rows with IsShow set can survive the second pass. Meanwhile it
            // collects symbols to subscribe and release and hands them to DoUnSubAndSub. A null or
            // empty list_symbol means no contract filter.
            try
            {
                // Rows already in positionDatas are skipped, so repeated calls only add positions
                // that are new since the last pass.
                foreach (PositionData pd in Common.list_all_position.ToList())//Clone Memory
                {
                    if (!Common.positionDatas.Contains(pd))
                    {
                        //依照目前的Account & ProductID轉換成我們顯示順序的Index
                        bool isAdd = false;
                        // Keeps positionDatas ordered by the string "Account Product" using
                        // string.Compare. For example, with rows keyed "A1 X" and "B2 Y", a new
                        // "A1 Z" compares greater than "A1 X" and smaller than the next row "B2
                        // Y", so it is inserted at index 1.
                        for (int i = 0; i < Common.positionDatas.Count; i++)
                        {
                            int res = string.Compare(pd.Account + " " + pd.Product, Common.positionDatas[i].Account + " " + Common.positionDatas[i].Product);
                            // Later indexes are only reached after the new key compared greater
                            // than or equal to the previous row, so this branch fires only at
                            // index 0, for a key smaller than the first row.
                            if (res < 0)
                            {
                                //要插入的倉位時，已經大於原本的編號，可直接插入
                                lock (Common.positionDatas)
                                {
                                    Common.positionDatas.Insert(i,pd);
                                }
                                isAdd = true;
                                break;
                            }
                            else if (res == 0)
                            {
                                //如果新的倉位已經存在於編號，代表必須插入到後一個，可直接插入
                                lock (Common.positionDatas)
                                {
                                    // An equal key appends the row to the end of the whole list,
                                    // not next to the equal row, so two positions with the same
                                    // account and product can be placed apart.
                                    Common.positionDatas.Add(pd);
                                }
                                isAdd = true;
                                break;
                            }
                            else
                            {
                                //新的倉位還沒有大於目前編號，需要往下比大小
                                if (i < Common.positionDatas.Count - 1)
                                {
                                    // Looks one row ahead to decide whether the new row belongs
                                    // between row i and row i + 1.
                                    int  res2 = string.Compare(pd.Account + " " + pd.Product, Common.positionDatas[i + 1].Account + " " + Common.positionDatas[i + 1].Product);
                                    if (res2 >= 0)
                                    {
                                        //新的倉位 >= 下一個對象，往下比大小
                                        continue;
                                    }
                                    else
                                    {
                                        //新倉位比下一個對象小，可插入在兩個對象之間
                                        lock (Common.positionDatas)
                                        {
                                            Common.positionDatas.Insert(i + 1, pd);
                                        }
                                        isAdd = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    //已經最後一個，且為新的倉位比最後一個對象大 > 插在最後一個
                                    lock (Common.positionDatas)
                                    {
                                        // Reached at the last row only when the new key is greater
                                        // than it.
                                        Common.positionDatas.Add(pd);
                                    }
                                    isAdd = true;
                                    break;
                                }
                            }
                        }
                        //新的倉位有可能為第一個，直接插到Common.positionDatas中
                        if (!isAdd)
                        {
                            // Every branch inside the loop sets isAdd once the list has rows, so
                            // this add only happens when positionDatas was empty.
                            Common.positionDatas.Add(pd);
                        }

                    }
                }
                // Passed to DoUnSubAndSub by index: 0 and 1 release quotes and greeks, and 2 and 3
                // subscribe quotes and greeks. The greeks lists only ever receive position
                // symbols, never the related Future.
                List<string> list_symbol_subquote = new List<string>();
                List<string> list_symbol_unsubquote = new List<string>();
                List<string> list_symbol_subquote_greeks = new List<string>();
                List<string> list_symbol_unsubquote_greeks = new List<string>();
                // Iterates a copy because rows are removed inside the loop. Each iteration either
                // continues, which keeps the row, or falls through to the removal at the end; a
                // null entry also falls through and is removed.
                foreach (PositionData pd in Common.positionDatas.ToList())
                {
                    
                    if (pd != null)
                    {
                        // The position is no longer held: release its feeds if no other shown row
                        // still needs them, then remove it.
                        if (!Common.list_all_position.Contains(pd))
                        {
                            //不在列表
                            //取消商品 & 取消關連期貨
                            if (m_subSymbolList.Contains(pd.Symbol))
                            {
                                //商品還存在倉位管理，有訂閱，需進行確認
                                bool aa = true;
                                // The symbol is released only when no other row in positionDatas
                                // with the same symbol has IsShow set. This scan reads the live
                                // list, which may already lack rows removed earlier in this pass.
                                foreach (PositionData pdd in Common.positionDatas)
                                {
                                    if (pdd != pd)
                                    {
                                        //不是自己
                                        if (pd.Symbol == pdd.Symbol)
                                        {
                                            //symbol都一樣
                                            if (pdd.IsShow)
                                            {
                                                //被隱藏，不能斷，否則又被取消了
                                                aa = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (aa)
                                {
                                    //加入取消列表
                                    list_symbol_unsubquote.Add(pd.Symbol);
                                    list_symbol_unsubquote_greeks.Add(pd.Symbol);
                                    // Removing the symbol from m_subSymbolList at once stops later
                                    // rows of the same pass from adding it to the release list
                                    // again.
                                    m_subSymbolList.Remove(pd.Symbol);
                                    if (list_log_quote_symbol.Contains(pd.Symbol))
                                    {
                                        list_log_quote_symbol.Remove(pd.Symbol);
                                    }

                                    // The related Future is considered only after the position's
                                    // own symbol was released. It is kept when any other shown row
                                    // has it as Symbol or as Future. Only its quote is released,
                                    // matching the subscribe path, which never asks greeks for a
                                    // Future.
                                    if (m_subSymbolList.Contains(pd.Future))
                                    {
                                        //期貨存在倉位管理，有訂閱，需進行確認
                                        bool bb = true;
                                        foreach (PositionData pdd in Common.positionDatas)
                                        {
                                            if (pdd != pd)
                                            {
                                                //不是自己
                                                if (pd.Future == pdd.Symbol || pd.Future == pdd.Future)
                                                {
                                                    //symbol都一樣
                                                    if (pdd.IsShow)
                                                    {
                                                        //被隱藏，不能斷，否則又被取消了
                                                        bb = false;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        if (bb)
                                        {
                                            list_symbol_unsubquote.Add(pd.Future);
                                            m_subSymbolList.Remove(pd.Future);
                                            if (list_log_quote_symbol.Contains(pd.Future))
                                            {
                                                list_log_quote_symbol.Remove(pd.Future);
                                            }
                                        }
                                    }
                                }
                            }
                            //實際移除
                            lock (Common.positionDatas)
                            {
                                // The row is removed whether or not any feed was released.
                                Common.positionDatas.Remove(pd);
                            }
                            continue;
                        }
                        else
                        {
                            // Accounts are matched as "BrokerID-Account". Rows of accounts outside
                            // the shown list for ToggleButtons.groupID, or with no entry for the
                            // group, skip this block and are removed at the end.
                            if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(pd.BrokerID + "-" + pd.Account))
                            {
                                // The first row of a symbol subscribes its quote and greeks, plus
                                // the related Future quote when one is set. Later rows and later
                                // passes reuse the feed and pull cached data instead. Subscribing
                                // happens before the filters below, so a symbol stays subscribed
                                // even when its row is then filtered out.
                                if (!m_subSymbolList.Contains(pd.Symbol))
                                {
                                    list_symbol_subquote.Add(pd.Symbol);
                                    list_symbol_subquote_greeks.Add(pd.Symbol);
                                    m_subSymbolList.Add(pd.Symbol);

                                    if (pd.Future != null && pd.Future != "" && !m_subSymbolList.Contains(pd.Future))
                                    {
                                        list_symbol_subquote.Add(pd.Future);
                                        m_subSymbolList.Add(pd.Future);
                                    }
                                }
                                else
                                {
                                    UseQuoteData(pd);
                                    UseQuoteDataGreeks(pd);
                                }

                                // Each non-empty filter list (symbols, "BrokerID-Account" pairs,
                                // CurrencyToClient values) must contain the row's value; an empty
                                // list disables that filter.
                                if (list_filter_symbol.Count > 0)
                                {
                                    if (!list_filter_symbol.Contains(pd.Symbol))
                                    {
                                        lock (Common.positionDatas)
                                        {
                                            Common.positionDatas.Remove(pd);
                                        }
                                        continue;//不在篩選條件就跳出
                                    }
                                }

                                if (list_filter_brokerAcc.Count > 0)
                                {
                                    if (!list_filter_brokerAcc.Contains(pd.BrokerID + "-" + pd.Account))
                                    {
                                        lock (Common.positionDatas)
                                        {
                                            Common.positionDatas.Remove(pd);
                                        }
                                        continue;//不在篩選條件就跳出
                                    }
                                }
                                if (list_filter_currency.Count > 0)
                                {
                                    if (!list_filter_currency.Contains(pd.CurrencyToClient))
                                    {
                                        lock (Common.positionDatas)
                                        {
                                            Common.positionDatas.Remove(pd);
                                        }
                                        continue;//不在篩選條件就跳出
                                    }
                                }

                                // productType 0 keeps every shown row, 1 keeps shown "TC.S."
                                // symbols, and 2 keeps shown "TC.F." symbols. Contains is used, so
                                // the text may appear anywhere in the symbol. Types 3 and 4 are
                                // decided below; non-matching rows of types 1 and 2 end up
                                // removed.
                                if ((ToggleButtons.productType == 0 && pd.IsShow) || (ToggleButtons.productType == 1 && pd.Symbol.Contains("TC.S.") && pd.IsShow) || (ToggleButtons.productType == 2 && pd.Symbol.Contains("TC.F.") && pd.IsShow))
                                {
                                    continue;
                                }

                                // Without a contract list, productType 3 keeps shown "TC.O." and
                                // "TC.F." rows, and productType 4 keeps nothing, so all its rows
                                // are removed.
                                if (list_symbol == null || list_symbol.Count == 0)
                                {
                                    //沒有查詢商品代號直接跳出
                                    if ((ToggleButtons.productType == 3) && (pd.Symbol.Contains("TC.O.") || pd.Symbol.Contains("TC.F.")) && pd.IsShow)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    // Builds two contract keys from the dotted symbol. For
                                    // example, "TC.F.A.B.C" gives contractnumber1 "TC.F.A.B" and
                                    // contractnumber2 "TC.F.A". Symbols with fewer than four parts
                                    // keep nothing here and are removed.
                                    string[] s1 = pd.Symbol.Split('.');
                                    if (s1.Length >= 4)
                                    {
                                        string contractnumber1, contractnumber2;

                                        contractnumber1 = string.Format("{0}.{1}.{2}.{3}", new object[4] { s1[0], s1[1], s1[2], s1[3] });
                                        contractnumber2 = string.Format("{0}.{1}.{2}", new object[3] { s1[0], s1[1], s1[2] });

                                        if (pd.IsShow)
                                        {
                                            // Type 3 keeps every shown "TC.O." row and any shown
                                            // row whose contract key is listed; type 4 keeps only
                                            // listed contracts.
                                            if (ToggleButtons.productType == 3)
                                            {
                                                //選擇權商品，或列表中有此商品，就保留顯示
                                                if (pd.Symbol.Contains("TC.O.") || list_symbol.Contains(contractnumber1) || list_symbol.Contains(contractnumber2))
                                                {
                                                    continue;
                                                }
                                            }
                                            else if (ToggleButtons.productType == 4)
                                            {
                                                //如果是選擇期選
                                                //找到就保留顯示
                                                if (list_symbol.Contains(contractnumber1) || list_symbol.Contains(contractnumber2))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Every row that reaches this point without a continue is dropped from the
                    // grid list.
                    lock (Common.positionDatas)
                    { //實際移除
                        Common.positionDatas.Remove(pd);
                    }
                }//foreach


                //訂閱商品
                List<List<string>> list_list_symbol = new List<List<string>>();
                list_list_symbol.Add(list_symbol_unsubquote);
                list_list_symbol.Add(list_symbol_unsubquote_greeks);
                list_list_symbol.Add(list_symbol_subquote);
                list_list_symbol.Add(list_symbol_subquote_greeks);

                // The subscription calls run on a pool thread after this pass. The four lists are
                // not touched here afterwards, so DoUnSubAndSub is their only user.
                ThreadPool.QueueUserWorkItem(new WaitCallback(DoUnSubAndSub), list_list_symbol);

                //如果訂閱或取消都不做處理會無法取消全部商品的訂閱
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Message, null, "OrderManager_CalcSumMarketValue");
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Message, null, "OrderManager_CalcNetMarketValue");
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Message, null, "OrderManager_CalcPositionLeverageRatio");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread with the four lists built by SetFilter, processed in index
        /// order: release quotes, release greeks, subscribe quotes, subscribe greeks. Because
        /// releases come first, a symbol present in both a release list and a subscribe list ends
        /// up subscribed. An exception from any call stops the remaining calls and is logged. A
        /// state that is not a List&lt;List&lt;string&gt;&gt; makes the cast yield null, and the
        /// first index throws.
        /// </summary>
        void DoUnSubAndSub(Object state)
        {
            try
            {
                List<List<string>> list_list_symbol = state as List<List<string>>;
                var list_symbol_unsubquote = list_list_symbol[0];
                var list_symbol_unsubquote_greeks = list_list_symbol[1];
                var list_symbol_subquote = list_list_symbol[2];
                var list_symbol_subquote_greeks = list_list_symbol[3];

                foreach (string symbol in list_symbol_unsubquote)
                {
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                }

                foreach (string symbol in list_symbol_unsubquote_greeks)
                {
                    TCoreAPI.Quote.UnSubGreeks(QuoteAPI, symbol, "");
                }

                foreach (string symbol in list_symbol_subquote)
                {
                    TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, symbol);
                }

                foreach (string symbol in list_symbol_subquote_greeks)
                {
                    TCoreAPI.Quote.SubGreeks(QuoteAPI, symbol, "");
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves the column layout whenever the user reorders columns. OnFrameworkMessageEx
        /// detaches this handler while restoring a saved layout, so the restore is not saved back.
        /// </summary>
        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }

        /// <summary>
        /// 傳送訊息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="MsgType"></param>
        /// <param name="MsgData"></param>
        /// <param name="Group"></param>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            // Dispatches on Group.ToString(), and each group reads MsgData in its own format. A
            // null Group, or a null payload in a branch that calls MsgData.ToString(), throws and
            // is logged by the catch below. WPF elements are set directly here, which WPF only
            // allows on their dispatcher thread.
            try
            {
                if (Group.ToString() == "OrderManager_ChangeAccount")
                {
                    if (MsgData != null)
                    {
                        {
                            m_broker_acc = MsgData.ToString();
                        }
                    }
                    else
                    {
                        m_broker_acc = "";
                    }
                }
                else if (Group.ToString() == "OrderManager_ShowPositionCOMErrorMsg")
                {
                    // The loading indicator is hidden first. Then "1" shows the error border and
                    // "0" hides it; any other value leaves border_error as it was.
                    border_loading.Visibility = Visibility.Hidden;

                    if (MsgData.ToString()=="1")
                    {
                        border_error.Visibility = Visibility.Visible;
                    }
                    else if (MsgData.ToString() == "0")
                    {
                        border_error.Visibility = Visibility.Hidden;
                    }
                }
                else if (Group.ToString() == "OrderManager_ShowQueryPositionFailMsgWindow")
                {

                    int tyep = 0;
                    // Non-numeric payloads are ignored.
                    if (int.TryParse(MsgData.ToString(), out tyep))
                    {
                        ShowQueryFaileMessageWindow(tyep);
                    }
                }
                else if (Group.ToString() == "OrderManager_ShowLoadingPosition")
                {

                    // Shows the loading gif when any account of the current group is still in
                    // list_showLoading_position. A group id with no entry in dict_groupID_showAcc
                    // throws KeyNotFoundException, which is logged. This branch never hides the
                    // border; PositionReloadOK and ShowPositionCOMErrorMsg do.
                    foreach (string str in Common.dict_groupID_showAcc[ToggleButtons.groupID])
                    {
                        if (ToggleButtons.list_showLoading_position.Contains(str))
                        {
                            border_loading.Visibility = Visibility.Visible;
                            string ss = I4Framework.Prop.AppDictionariesRPath;
                            // The gif path is resolved against the application's site of origin,
                            // under the dictionaries path.
                            image_loading.GifSource = @"pack://siteoforigin:,,,/" + ss + "Images/loading.gif";
                        }
                    }
                }
                else if (Group.ToString() == "TCoreAPI_OnSymbolLookupUpdate")
                {
                    // Fills names only for rows whose ProductName is exactly "", iterating a copy
                    // of the list.
                    foreach (PositionData pd in Common.list_all_position.ToList())
                    {
                        if (pd.ProductName == "")
                        {
                            pd.ProductName = Util.GetSymbolName(pd.Symbol);
                        }
                    }
                }
                else if (Group.ToString() == "OrderManager_PositionReloadOK")
                {
                    // Once a reload completes, the pending reload timer is disposed and the button
                    // returns to its enabled "Reload" state.
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }
                    btn_reload.IsEnabled = true;
                    btn_reload.Content = I4Framework.Func.GetResource("PositionReport.k002", "Reload").ToString();//Reload
                    border_loading.Visibility = Visibility.Hidden;
                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    // The payload is a comma-separated contract list; for example,
                    // "TC.F.A.B,TC.O.C.D" gives two entries. Entries are not trimmed. An empty
                    // payload runs SetFilter without a list.
                    string str = MsgData.ToString();
                    if (str == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        List<string> list1 = str.Split(',').ToList();
                        SetFilter(list1);
                    }
                }
                else if (Group.ToString() == "OrderManager_EnableAnalysisAll")
                {
                    string str = MsgData.ToString();
                    // Only the exact text "1" enables; anything else disables.
                    sodata.EnableAnalysisAll = (str == "1") ? true : false;
                }
                else if (
                    Group.ToString() == "OrderManager_RefreshPositionData"
                    || Group.ToString() == "OrderManager_RefreshPositionData_Now"
                    || Group.ToString() == "OrderManager_RefreshData"
                    )
                {
                    // With a group selected, only refresh messages carrying that same group id are
                    // processed, and a null or empty payload is ignored. With no group selected,
                    // every refresh message proceeds.
                    if (ToggleButtons.groupID != "")
                    {
                        if ((MsgData == null) || MsgData.ToString() == "")
                        {
                            return;
                        }
                        else
                        {
                            string groupid = MsgData.ToString();
                            if (groupid != ToggleButtons.groupID)
                            {
                                return;
                            }
                        }
                    }


                    // Recomputes the "all analysed" flag from the grid's current rows before
                    // SetFilter changes them. It becomes true only if at least one row has
                    // EnableAnalysis and every such row has IsAnalysis. For example, three enabled
                    // rows with two analysed give false; no enabled rows leave it false.
                    sodata.IsAnalysisAll = false;
                    if (myDataGrid.Items.Count > 0)
                    {
                        bool isall = true;
                        int c = 0;
                        foreach (PositionData pd in myDataGrid.Items)
                        {
                            if (pd.EnableAnalysis)
                            {
                                c += 1;
                                if (!pd.IsAnalysis)
                                {
                                    isall = false;
                                    break;
                                }
                            }
                        }
                        if (c > 0)
                        {
                            sodata.IsAnalysisAll = isall;
                        }
                    }

                    // Refreshes call SetFilter without a contract list, so under productType 4 no
                    // rows remain until an OrderManager_SetFilter message supplies one.
                    SetFilter();
                }
                else if (Group.ToString() == "OrderManager_ChangeProductType")
                {
                    // int.Parse throws on a non-numeric payload. The new type is only stored and
                    // takes effect on the next SetFilter call.
                    int type = int.Parse(MsgData.ToString());
                    ToggleButtons.productType = type;
                }
                else if (Group.ToString() == "OrderManager_PositionColumnIndex")
                {
                    // The reorder handler is detached during the restore so restored positions are
                    // not saved as a user change.
                    myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                   Common.RestoreDataGridColumnInfo(myDataGrid, "OrderManager_PositionColumnIndex",this);
                    myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
                }
                else if (Group.ToString() == "OrderManager_ReCalcPL")
                {
                    // This group is accepted and does nothing.
                    return;
                }
                else if (Group.ToString() == "OrderManager_AddAllPosition")
                {
                    // Marks every enabled row that is not yet analysed, and sends only those newly
                    // marked rows in one OrderManager_PositionAddAnalysis message. The list is
                    // sent even when it is empty.
                    List<PositionData> list1 = new List<PositionData>();
                    foreach (PositionData pd in myDataGrid.Items)
                    {
                        if (pd.EnableAnalysis)
                        {
                            if (!pd.IsAnalysis)
                            {
                                pd.IsAnalysis = true;
                                list1.Add(pd);
                            }
                        }
                    }
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Message, list1, "OrderManager_PositionAddAnalysis");
                    sodata.IsAnalysisAll = true;
                }
                else if (Group.ToString() == "OrderManager_EnableTradeButtons")
                {
                    // Enables or disables the whole trade button panel at once.
                    stackPanel_buttons.IsEnabled = true;
                }
                else if (Group.ToString() == "OrderManager_DisableTradeButtons")
                {
                    stackPanel_buttons.IsEnabled = false;
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // The payload is "font|rowHeight"; for example, "14|24" sets FontSize 14 and
                    // RowHeight 24. Both parts must be integer text for Convert.ToInt32, and a
                    // missing part throws.
                    string[] s1 = MsgData.ToString().Split('|');

                    myDataGrid.FontSize = (double)Convert.ToInt32(s1[0]);
                    myDataGrid.RowHeight = (double)Convert.ToInt32(s1[1]);

                    // Column sizing waits for ApplicationIdle so it runs after the new font and
                    // row height are laid out. Each width is reset to 0 and then to Auto so every
                    // column is sized again for the new font.
                    this.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                        (ThreadStart)(() =>
                        {
                            try
                            {
                                for (int i = 0; i < myDataGrid.Columns.Count; i++)
                                {
                                    myDataGrid.Columns[i].Width = new DataGridLength(0);
                                    myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                                }
                                myDataGrid.UpdateLayout();
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                            }
                        }
                        )
                    );
                }
                else if (Group.ToString() == "OrderManager_MarginDataSumChange" || Group.ToString() == "OrderManager_PositionDataSumChange")
                {
                    // Both sum-change groups lead to the same recalculation.
                    PositionDataSumChange();
                }
                else if (Group.ToString() == "OrderManager_ExecEtfOptExercise_Error" && MsgData != null)
                {
                    // For example, "error:-300" becomes "-300", which ShowQueryFaileMessageWindow2
                    // maps to window type 14.
                    string msg = MsgData.ToString().ToUpper().Replace("ERROR:", "");
                    ShowQueryFaileMessageWindow2(msg, "ExecEtfOptExercise");
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 執行失敗，跳出訊息視窗
        /// </summary>
        void ShowQueryFaileMessageWindow2(string msg_type, string query_type)
        {
            // Logs the code, then queues the dialog on the dispatcher at Normal priority, so
            // callers on any thread return before it opens. Only the codes "-300", "-400" and "0"
            // produce a dialog (types 14, 15 and 16); any other code is logged and dropped.
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, "[ShowQueryFaileMessageWindow] msg_type=" + msg_type);
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                (ThreadStart)(() =>
                {
                    try
                    {
                        int win_type = -1;
                        if (msg_type == "-300")
                        {
                            //提示ETF選擇權有缺交易時間的商品
                            win_type = 14;
                        }
                        else if (msg_type == "-400")
                        {
                            //提示ETF選擇權部分商品的行情正在整B，不支援留倉履約。
                            win_type = 15;
                        }
                        else if (msg_type == "0")
                        {
                            //提示留倉履約資訊已超過２分鐘，資料可能有異動，請重新再點擊留倉履約。
                            win_type = 16;
                        }

                        // win_type stays -1 for unknown codes, so no window is built.
                        if (win_type > 0)
                        {
                            // For ExecEtfOptExercise, the dialog text is prefixed with the broker
                            // account from ExerciseWindow.m_broker_acc; other query types add no
                            // prefix.
                            DialogWindow aw = new DialogWindow(win_type, true, "", "");
                            aw.Owner = Application.Current.MainWindow;
                            string broker_acc = "";
                            if (query_type == "ExecEtfOptExercise")
                            {
                                broker_acc = ExerciseWindow.m_broker_acc;
                            }

                            if (broker_acc != "")
                            {
                                string broker_id = "";
                                string account = "";
                                // Splits at the first '-' unless it is the first character. For
                                // example, "B1-123" with B1 mapped to a broker name N shows "N-123
                                // " before the text. An unknown broker id, no '-', or a leading
                                // '-' keeps the raw string.
                                if (broker_acc.IndexOf('-') > 0)
                                {
                                    int ss = broker_acc.IndexOf('-');
                                    broker_id = broker_acc.Substring(0, ss);
                                    account = broker_acc.Substring(ss + 1);

                                    if (Common.dict_broker_id_name.ContainsKey(broker_id))
                                    {
                                        broker_id = Common.dict_broker_id_name[broker_id];
                                        aw.text1.Text = broker_id + "-" + account + " " + aw.text1.Text;
                                    }
                                    else
                                    {
                                        aw.text1.Text = broker_acc + " " + aw.text1.Text;
                                    }
                                }
                                else
                                {
                                    aw.text1.Text = broker_acc + " " + aw.text1.Text;
                                }
                            }

                            // Symbols containing '^' get the combined-exercise label; all others
                            // get the single-exercise label, after a full-width colon.
                            if (query_type == "ExecEtfOptExercise" && ExerciseWindow.m_symbol != "")
                            {
                                if (ExerciseWindow.m_symbol.Contains("^"))
                                {
                                    aw.text1.Text += "：" + I4Framework.Func.GetResource("ExerciseWindow.k16", "Comb Exercise").ToString();//組合履約
                                }
                                else
                                {
                                    aw.text1.Text += "：" + I4Framework.Func.GetResource("ExerciseWindow.k15", "Exercise").ToString();//履約
                                }
                            }
                            // ShowDialog is modal over the main window and blocks this dispatcher
                            // callback until the user closes it.
                            aw.ShowDialog();
                        }
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                    }
                }
                )
            );
        }
    }
}
