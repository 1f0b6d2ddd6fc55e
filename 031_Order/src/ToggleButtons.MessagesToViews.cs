/*
 * Feeds trade-API callbacks into the order manager's shared in-memory collections and asks the
 * trade API to reload per-account data. Order reports are merged into Common.dict_reportData by
 * ReportID. Then either the work is queued on the WPF dispatcher to update Common.list_all_report
 * and re-run every UserControl2 filter, or list_all_report is changed directly on the caller's
 * thread. Position records are merged into one of two position stores, chosen by substrings in the
 * symbol and matched on account, symbol and broker, plus combination and spread keys for the
 * second store; exercise, lock and combination records are pushed to the front of their lists. The
 * Get* methods clear stored rows for the accounts of the current groupID, mark those accounts as
 * loading, send a show-loading message and then call TradeAPI.QueryAccountData with a type code
 * for each kind of data.
 */
using I4Framework;
using TCoreAPI;
using NewOrderBox;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using static I4Framework.Define;

namespace Order
{
    /// <summary>
    /// ToggleButtons.xaml 的互動邏輯
    /// </summary>
    public partial class ToggleButtons : UserControl
    {

        /// <summary>
        /// Merges one order report into the cached ReportData for its ReportID, or creates and
        /// caches a new one, then updates Common.list_all_report and the UserControl2 views. With
        /// useDispatcher, the list and view work is queued on this control's Dispatcher at the
        /// given priority; without it, the list is changed at once on the calling thread and no
        /// general view refresh happens. Exceptions, including those inside the queued work, are
        /// logged through Func.SystemLogger and not rethrown.
        /// </summary>
        private void SendMessageToUC2_test(
            ReportData report, bool useDispatcher, System.Windows.Threading.DispatcherPriority priority = System.Windows.Threading.DispatcherPriority.ContextIdle, int reportType = (int)ReportType.OnRtnOrder

            )
        {
            try
            {

                // Neither value is assigned later in this method, so every record built or updated
                // here gets empty Date and Time strings.
                string OrderDate = "";
                string OrderTime = "";


                // The symbol is recorded under the ReportID on every call, before any reportType
                // check, so reports of any type leave an entry in this mapping.
                Common.dict_reportID_symbol[report.ReportID] = report.Symbol;

                ReportData reportData = null;
                // isHistory marks a ReportID that was already cached; such reports update the
                // existing object in place and are not added to list_all_report again below.
                bool isHistory = false;

                int slicedtype = report.SlicedType;


                // reportData is assigned only inside this branch.
                if (reportType == (int)ReportType.OnRtnOrder)
                {
                    // A null ReportID skips the lookup and goes to the creation branch.
                    if (report.ReportID != null && Common.dict_reportData.ContainsKey(report.ReportID))
                    {
                        isHistory = true;
                        reportData = Common.dict_reportData[report.ReportID];

                        // A NEWOK report only refreshes the error code and text on the cached
                        // record; every other field, ExecType included, keeps its previous value,
                        // and no group comparison or filtering runs. ExecTypeText is copied raw
                        // here, while the other update path passes it through
                        // ConvertToLocalString.
                        if (report.ExecType == (int)TradeAPI_ConstValue.TC_EXECTYPE_NEWOK)
                        {
                            reportData.ErrorCode = report.ErrorCode;
                            reportData.ExecTypeText = report.ExecTypeText;
                        }
                        else
                        {
                            // Each ExecType is turned into a signature string that lists the
                            // groups it belongs to in a fixed order, so two ExecTypes compare
                            // equal only if they fall in exactly the same groups. Group 6 is added
                            // when the ExecType is not in list_canNotCancel. This signature must
                            // be built from the cached record before its ExecType is overwritten
                            // below.
                            string oldGroup = "";
                            if (list_execType9.Contains(reportData.ExecType)) { oldGroup += "9,"; }
                            if (list_execType8.Contains(reportData.ExecType)) { oldGroup += "8,"; }
                            if (list_execType7.Contains(reportData.ExecType)) { oldGroup += "7,"; }
                            if (!list_canNotCancel.Contains(reportData.ExecType)) { oldGroup += "6,"; }
                            if (list_execType4.Contains(reportData.ExecType)) { oldGroup += "4,"; }
                            if (list_execType3.Contains(reportData.ExecType)) { oldGroup += "3,"; }
                            if (list_execType2.Contains(reportData.ExecType)) { oldGroup += "2,"; }
                            if (list_execType1.Contains(reportData.ExecType)) { oldGroup += "1,"; }

                            // Example: if the cached ExecType is only in list_execType1 and not in
                            // list_canNotCancel, oldGroup is "6,1,"; if the new ExecType is only
                            // in list_execType2 and is in list_canNotCancel, this gives "2,", the
                            // strings differ and isChange becomes true.
                            string timeNewGroup = "";
                            if (list_execType9.Contains(report.ExecType)) { timeNewGroup += "9,"; }
                            if (list_execType8.Contains(report.ExecType)) { timeNewGroup += "8,"; }
                            if (list_execType7.Contains(report.ExecType)) { timeNewGroup += "7,"; }
                            if (!list_canNotCancel.Contains(report.ExecType)) { timeNewGroup += "6,"; }
                            if (list_execType4.Contains(report.ExecType)) { timeNewGroup += "4,"; }
                            if (list_execType3.Contains(report.ExecType)) { timeNewGroup += "3,"; }
                            if (list_execType2.Contains(report.ExecType)) { timeNewGroup += "2,"; }
                            if (list_execType1.Contains(report.ExecType)) { timeNewGroup += "1,"; }

                            bool isChange = false;
                            if (oldGroup != timeNewGroup) { isChange = true; }

                            string priAdj = TCoreAPI.Util.GetInstrumentInfo(report.Symbol).SetPRIADJ;

                            // The product display name is refreshed only for records whose
                            // SpreadType is empty or "0"; other records keep the Product they were
                            // created with.
                            if (reportData.SpreadType == "" || reportData.SpreadType == "0")
                            {
                                reportData.Product = TCoreAPI.Util.GetProductShowName(report.Symbol);
                            }


                            // From here the cached object is overwritten field by field from the
                            // report. BuySell, BrokerID, SymbolA, SymbolB, SpreadType,
                            // SpreadTypeString, the price-adjustment value and ProductName are not
                            // reassigned, so they keep the values set at creation.
                            reportData.PositionEffect = report.PositionEffect;
                            reportData.ExecType = report.ExecType;
                            reportData.Date = OrderDate;
                            reportData.Time = OrderTime;
                            reportData.Account = report.Account;
                            reportData.ReportID = report.ReportID;

                            // Status is the numeric ExecType, then ": " and its localized text,
                            // the same format the creation path passes to the constructor.
                            reportData.Status = report.ExecType + ": " + I4Framework.Func.ConvertToLocalString(TCoreAPI.Trade.GetExecTypeText(report.ExecType));
                            // Negative OrderQty, OriginalQty and CumQty are clamped to 0, e.g. -1
                            // becomes 0; SendQty and LeavesQty are copied as they are.
                            reportData.OrderQty = report.OrderQty < 0 ? 0 : report.OrderQty;
                            reportData.OriginalQty = report.OriginalQty < 0 ? 0 : report.OriginalQty;
                            reportData.SendQty = report.SendQty;
                            reportData.CumQty = report.CumQty < 0 ? 0 : report.CumQty;
                            reportData.StopPrice = report.StopPrice;
                            reportData.OrderPrice = report.OrderPrice;
                            reportData.AvgPrice = report.AvgPrice;
                            // C13 holds the ExecType as text, e.g. "3" for ExecType 3.
                            reportData.C13 = report.ExecType.ToString();


                            reportData.ErrorCode = report.ErrorCode;
                            reportData.ExecTypeText = I4Framework.Func.ConvertToLocalString(report.ExecTypeText);
                            // Trader and UserKey1 both take report.UserKey1.
                            reportData.Trader = report.UserKey1;
                            reportData.OrderType = report.OrderType;
                            reportData.TimeInForce = report.TimeInForce;
                            reportData.OrderID = report.OrderID;
                            reportData.COND = report.COND;
                            reportData.ItsOdSeq = report.ItsOdSeq;
                            reportData.LeavesQty = report.LeavesQty;
                            reportData.StrikePrice = report.StrikePrice;
                            // CallPut is kept only for symbols that start with the prefix returned
                            // by Util.get_TC_O for the current OrderManager_Jalrelor value; any
                            // other symbol gets an empty string.
                            reportData.CallPut = report.Symbol.StartsWith(Util.get_TC_O(OrderManager_Jalrelor)) ? report.CallPut : "";
                            reportData.Symbol = report.Symbol;
                            reportData.Group = report.Group;
                            reportData.TouchCondition = report.TouchCondition;
                            reportData.SlicedType = slicedtype;
                            reportData.Strategy = report.Strategy;
                            reportData.UserKey1 = report.UserKey1;//策略名稱
                            reportData.UserKey3 = report.UserKey3;

                            reportData.DayTrade = report.DayTrade;

                            // Only a change of group signature re-runs filtering here, and only
                            // for views with a non-empty listType other than the all-orders list.
                            // SetFilter receives the changed record. This call runs on the calling
                            // thread, not through the Dispatcher.
                            if (isChange)
                            {
                                foreach (UserControl2 uc in Common.list_uc2)
                                {
                                    if (!string.IsNullOrEmpty(uc.listType) && uc.listType != ((int)Order_List_Type.Type_AllOrder).ToString())
                                    {
                                        uc.SetFilter(null, true, reportData);
                                    }
                                }

                            }

                        }



                    }
                    else
                    {
                        // The miss is logged only on the dispatcher path.
                        if (useDispatcher) { Func.SystemLogger(LogStatus.debug, this, "dict_reportData do not have ReportID=" + report.ReportID + " ExecType=" + report.ExecType); }

                        string spread = report.SpreadType;
                        // An empty SpreadType is stored as "0", the value that lets the update
                        // path keep refreshing Product for this record.
                        if (spread == "") spread = "0";
                        string spreadstring = report.SpreadTypeString;
                        string priAdj = TCoreAPI.Util.GetInstrumentInfo(report.Symbol).SetPRIADJ;

                        // The constructor takes positional arguments, so their order must match
                        // ReportData's parameter list; many adjacent arguments share a type, and a
                        // swap would still compile. report.UserKey1 is passed twice, as on the
                        // update path.
                        reportData = new ReportData(
                            OrderDate, OrderTime, report.BrokerID, report.Account, report.ReportID, TCoreAPI.Util.GetProductShowName(report.Symbol), report.BuySell, report.PositionEffect,
                            report.ExecType + ": " + I4Framework.Func.ConvertToLocalString(TCoreAPI.Trade.GetExecTypeText(report.ExecType)), (report.OrderQty < 0 ? 0 : report.OrderQty), (report.CumQty < 0 ? 0 : report.CumQty), (report.StopPrice), report.OrderPrice, report.AvgPrice, report.ExecType.ToString(), report.ExecTypeText, report.UserKey1,
                            report.OrderType, report.TimeInForce, report.OrderID, report.COND, report.ItsOdSeq, report.ExecType, report.LeavesQty, report.StrikePrice, report.Symbol.StartsWith(Util.get_TC_O(OrderManager_Jalrelor)) ? report.CallPut : "", report.Symbol, report.SymbolA, report.SymbolB, report.Group, report.TouchCondition,
                            (report.OriginalQty < 0 ? 0 : report.OriginalQty), report.ErrorCode, slicedtype, report.Strategy, report.UserKey1, spread, spreadstring, priAdj, report.UserKey3
                            , report.DayTrade, report.SendQty
                            );



                        // The symbol-name lookup has its own try/catch, so a failure there is
                        // logged and the record is still cached without ProductName.
                        try
                        {
                            reportData.ProductName = TCoreAPI.Util.GetSymbolName(report.Symbol);
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
                        }


                        // Once cached by ReportID, the next report with the same ID takes the
                        // update path and counts as history.
                        Common.dict_reportData[report.ReportID] = reportData;
                    }
                }



                if (useDispatcher)
                {
                    // Below Exec_SendingX the dispatcher path only refreshes all views. Otherwise
                    // a new ReportID is inserted into list_all_report and the views are refreshed,
                    // while a cached record queues nothing.
                    if (reportData.ExecType < (int)RealTime_ExecType_enum.Exec_SendingX)
                    {
                        // BeginInvoke returns at once and the refresh runs later on the UI thread.
                        // The delegate needs its own try/catch because the outer one has already
                        // exited when it runs.
                        this.Dispatcher.BeginInvoke(priority, new ThreadStart(delegate
                        {
                            try
                            {

                                foreach (UserControl2 uc in Common.list_uc2)
                                {
                                    uc.SetFilter(null);
                                }

                            }
                            catch (Exception e)
                            {
                                Func.SystemLogger(LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
                            }
                        }));

                    }
                    else if (!isHistory)
                    {

                        // The captured reportData is read when the delegate runs. The variable is
                        // not reassigned after this point, so it is the record built or updated
                        // above.
                        this.Dispatcher.BeginInvoke(priority, new ThreadStart(delegate
                        {
                            try
                            {
                                if (reportType == (int)ReportType.OnRtnOrder)
                                {
                                    // Inserting at index 0 keeps the newest real-time report
                                    // first.
                                    Common.list_all_report.Insert(0, reportData);

                                    foreach (UserControl2 uc in Common.list_uc2)
                                    {
                                        uc.SetFilter(null);
                                    }
                                }

                            }
                            catch (Exception e)
                            {
                                Func.SystemLogger(LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
                            }
                        }));
                    }
                }
                else//不使用dispatcher
                {
                    // Without the dispatcher, no general view refresh is done and list_all_report
                    // is changed directly on the calling thread.
                    if (reportData.ExecType < (int)RealTime_ExecType_enum.Exec_SendingX)
                    {
                        try
                        {
                            // A record whose ExecType is below Exec_SendingX is taken out of
                            // list_all_report if present.
                            if (Common.list_all_report.Contains(reportData))
                            {
                                Common.list_all_report.Remove(reportData);
                            }
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
                        }

                    }
                    else
                    {
                        if (reportType == (int)ReportType.OnRtnOrder)
                        {
                            if (!isHistory)
                            {
                                // New records are appended at the end here, unlike the front
                                // insertion on the dispatcher path; cached records are not added
                                // again.
                                Common.list_all_report.Add(reportData);
                            }
                        }
                    }
                }



            }
            catch (Exception e)
            {
                // Any failure in merging or in the synchronous list update skips the remaining
                // steps and is only logged.
                Func.SystemLogger(LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Merges one PositionData into the in-memory position stores. Symbols containing "TC.F2",
        /// "TC.O2" or "TC.FO" go to list_all_position2, matched on account, symbol, broker,
        /// OptCombID and SpreadTypeString; all others go to list_all_position, matched on account,
        /// symbol and broker only. Every matching entry is updated in place. If none matches, pdata
        /// itself is added: always in the second store, and in the first only when isRealTime is
        /// true. Exceptions are logged, not rethrown.
        /// </summary>
        private void SendMessageToUC4(PositionData pdata, bool isRealTime)
        {
            try
            {

                int index = -1;
                // Contains is used rather than StartsWith, so the substring may appear anywhere in
                // the symbol.
                if (pdata.Symbol.Contains("TC.F2") || pdata.Symbol.Contains("TC.O2") || pdata.Symbol.Contains("TC.FO"))
                {
                    index = -1;
                    // One lock covers both the update pass and the existence check, so other code
                    // that locks the same list cannot add a matching entry between them.
                    lock (Common.list_all_position2)
                    {
                        // The loop walks a snapshot and does not stop at the first match, so every
                        // entry with the same key receives the new values.
                        foreach (PositionData dataInMemory in Common.list_all_position2.ToList())
                        {
                            if (pdata.Account == dataInMemory.Account
                                && pdata.Symbol == dataInMemory.Symbol
                                && pdata.BrokerID == dataInMemory.BrokerID
                                && pdata.OptCombID == dataInMemory.OptCombID
                                && pdata.SpreadTypeString == dataInMemory.SpreadTypeString
                                )
                            {
                                index = Common.positionDatas2.IndexOf(dataInMemory);
                                // IsShow is set to true on every merged entry.
                                dataInMemory.IsShow = true;

                                dataInMemory.Time = pdata.Time;
                                dataInMemory.Product = pdata.Product;
                                dataInMemory.Side = pdata.Side;
                                dataInMemory.Qty = pdata.Qty;
                                dataInMemory.SumLongQty = pdata.SumLongQty;
                                dataInMemory.SumShortQty = pdata.SumShortQty;
                                dataInMemory.TQty = pdata.TQty;
                                dataInMemory.YQty = pdata.YQty;
                                dataInMemory.TodayLongQty = pdata.TodayLongQty;
                                dataInMemory.TodayShortQty = pdata.TodayShortQty;
                                dataInMemory.YdLongQty = pdata.YdLongQty;
                                dataInMemory.YdShortQty = pdata.YdShortQty;
                                dataInMemory.UsedMargin = pdata.UsedMargin;
                                dataInMemory.FrozenMargin = pdata.FrozenMargin;
                                dataInMemory.AvgPrice = pdata.AvgPrice;
                                dataInMemory.OpenPrice = pdata.OpenPrice;
                                dataInMemory.LongAvgPrice = pdata.LongAvgPrice;
                                dataInMemory.ShortAvgPrice = pdata.ShortAvgPrice;
                                dataInMemory.OptCombID = pdata.OptCombID;
                                dataInMemory.OptCombCode = pdata.OptCombCode;
                                dataInMemory.OptCombEnableAmount = pdata.OptCombEnableAmount;
                                dataInMemory.SpreadType = pdata.SpreadType;
                                dataInMemory.SpreadTypeString = pdata.SpreadTypeString;
                                dataInMemory.HedgeFlag = pdata.HedgeFlag;
                                dataInMemory.HedgeFlag2 = pdata.HedgeFlag2;
                                // These descriptive fields are copied only when
                                // OrderManager_Jalrelor is "1". In other modes, the first values
                                // received for them are kept.
                                if (OrderManager_Jalrelor == "1")
                                {
                                    dataInMemory.Exchange = pdata.Exchange;//string
                                    dataInMemory.FutureOrOption = pdata.FutureOrOption;//string
                                    dataInMemory.BrokerID = pdata.BrokerID;//string
                                    dataInMemory.Month = pdata.Month;//string
                                    dataInMemory.CallPut = pdata.CallPut;//string
                                    dataInMemory.CurrencyToClient = pdata.CurrencyToClient;//string
                                    dataInMemory.Time = pdata.Time;
                                    dataInMemory.TradingPrice = pdata.TradingPrice;//double
                                    dataInMemory.StrikePrice = pdata.StrikePrice;//double
                                }
                            }
                        }

                        // index is recomputed from list_all_position2 itself, so whether pdata is
                        // added depends only on a key match in that list.
                        index = -1;

                        foreach (PositionData dataInMemory in Common.list_all_position2)
                        {
                            if (pdata.Account == dataInMemory.Account
                                && pdata.Symbol == dataInMemory.Symbol
                                && pdata.BrokerID == dataInMemory.BrokerID
                                && pdata.OptCombID == dataInMemory.OptCombID
                                && pdata.SpreadTypeString == dataInMemory.SpreadTypeString
                                )
                            {
                                index = Common.list_all_position2.IndexOf(dataInMemory);
                                break;
                            }
                        }

                        if (index < 0)
                        {
                            // The incoming object itself is stored, so later updates with the same
                            // key modify this instance.
                            Common.list_all_position2.Add(pdata);
                        }
                    }//lock
                }
                else
                {

                    // This store uses a narrower key; OptCombID and SpreadTypeString play no part
                    // in matching here.
                    lock (Common.list_all_position)
                    {

                        foreach (PositionData dataInMemory in Common.list_all_position.ToList())
                        {
                            if (pdata.Account == dataInMemory.Account
                                && pdata.Symbol == dataInMemory.Symbol
                                && pdata.BrokerID == dataInMemory.BrokerID
                            )
                            {
                                index = Common.positionDatas.IndexOf(dataInMemory);
                                dataInMemory.IsShow = true;

                                dataInMemory.Time = pdata.Time;
                                dataInMemory.YQty = pdata.YQty;
                                dataInMemory.YdLongQty = pdata.YdLongQty;
                                dataInMemory.YdShortQty = pdata.YdShortQty;

                                dataInMemory.Side = pdata.Side;
                                dataInMemory.Qty = pdata.Qty;
                                dataInMemory.SumLongQty = pdata.SumLongQty;
                                dataInMemory.SumShortQty = pdata.SumShortQty;
                                dataInMemory.TQty = pdata.TQty;
                                dataInMemory.YQty = pdata.YQty;
                                dataInMemory.TodayLongQty = pdata.TodayLongQty;
                                dataInMemory.TodayShortQty = pdata.TodayShortQty;
                                dataInMemory.YdLongQty = pdata.YdLongQty;
                                dataInMemory.YdShortQty = pdata.YdShortQty;

                                dataInMemory.LongAvgPrice = pdata.LongAvgPrice;
                                dataInMemory.ShortAvgPrice = pdata.ShortAvgPrice;

                                dataInMemory.AvgPrice = pdata.AvgPrice;
                                dataInMemory.OpenPrice = pdata.OpenPrice;

                                dataInMemory.FrozenAmount = pdata.FrozenAmount;
                                dataInMemory.LongFrozen = pdata.LongFrozen;
                                dataInMemory.ShortFrozen = pdata.ShortFrozen;
                                dataInMemory.Covered = pdata.Covered;
                                dataInMemory.WorkingLong = pdata.WorkingLong;
                                dataInMemory.WorkingShort = pdata.WorkingShort;
                                dataInMemory.Lock_ExecFrozen = pdata.Lock_ExecFrozen;
                                dataInMemory.LongAvailable = pdata.LongAvailable;
                                dataInMemory.ShortAvailable = pdata.ShortAvailable;

                                dataInMemory.TodayBuyQty = pdata.TodayBuyQty;
                                dataInMemory.TodaySellQty = pdata.TodaySellQty;
                                dataInMemory.TodayTotalQty = pdata.TodayTotalQty;




                                dataInMemory.LongSelfCloseVolume = pdata.LongSelfCloseVolume;
                                dataInMemory.ShortSelfCloseVolume = pdata.ShortSelfCloseVolume;
                                dataInMemory.PositionCost = pdata.PositionCost;
                                dataInMemory.OpenCost = pdata.OpenCost;
                                dataInMemory.MarketValue = pdata.MarketValue;

                                dataInMemory.AbsMarketValue = pdata.AbsMarketValue;
                                dataInMemory.SumNetMarketValue = pdata.SumNetMarketValue;

                                // Int64.MinValue in the incoming record is treated as no value, so
                                // the stored DayPL, OpenPL, LongOpenPrice, ShortOpenPrice and
                                // TodayProfit are kept; e.g. an update with DayPL equal to
                                // Int64.MinValue leaves the previous DayPL in place.
                                if (pdata.DayPL != Int64.MinValue)
                                    dataInMemory.DayPL = pdata.DayPL;

                                if (pdata.OpenPL != Int64.MinValue)
                                    dataInMemory.OpenPL = pdata.OpenPL;


                                if (pdata.LongOpenPrice != Int64.MinValue)
                                    dataInMemory.LongOpenPrice = pdata.LongOpenPrice;

                                if (pdata.ShortOpenPrice != Int64.MinValue)
                                    dataInMemory.ShortOpenPrice = pdata.ShortOpenPrice;



                                if (pdata.TodayProfit != Int64.MinValue)
                                    dataInMemory.TodayProfit = pdata.TodayProfit;

                                dataInMemory.CurrencyToClient = pdata.CurrencyToClient;
                                dataInMemory.ExchangeRate = pdata.ExchangeRate;
                                dataInMemory.TdBuyAvgPrice = pdata.TdBuyAvgPrice;
                                dataInMemory.TdSellAvgPrice = pdata.TdSellAvgPrice;
                                dataInMemory.Product = pdata.Product;



                                dataInMemory.Commission = pdata.Commission;
                                dataInMemory.StrikePrice = pdata.StrikePrice;
                                dataInMemory.CallPut = pdata.CallPut;
                                dataInMemory.UsedMargin = pdata.UsedMargin;
                                dataInMemory.FrozenMargin = pdata.FrozenMargin;
                                dataInMemory.ColorSide = pdata.ColorSide;
                                dataInMemory.ColorQty = pdata.ColorQty;
                                dataInMemory.ColorAvgPrice = pdata.ColorAvgPrice;

                                dataInMemory.OpenAmount = pdata.OpenAmount;
                                dataInMemory.CloseAmount = pdata.CloseAmount;
                                dataInMemory.CloseProfitByDate = pdata.CloseProfitByDate;
                                dataInMemory.CloseProfitByTrade = pdata.CloseProfitByTrade;
                                dataInMemory.PreMargin = pdata.PreMargin;
                                dataInMemory.FrozenCash = pdata.FrozenCash;
                                dataInMemory.CashIn = pdata.CashIn;
                                dataInMemory.StrikeFrozen = pdata.StrikeFrozen;
                                dataInMemory.StrikeFrozenAmount = pdata.StrikeFrozenAmount;
                                dataInMemory.AbandonFrozen = pdata.AbandonFrozen;
                                dataInMemory.CombLongPosition = pdata.CombLongPosition;
                                dataInMemory.CombShortPosition = pdata.CombShortPosition;
                                dataInMemory.CombLongFrozen = pdata.CombLongFrozen;
                                dataInMemory.CombShortFrozen = pdata.CombShortFrozen;
                                dataInMemory.HedgeFlag = pdata.HedgeFlag;
                                dataInMemory.HedgeFlag2 = pdata.HedgeFlag2;
                            }
                        }

                        // index is recomputed here, so the add decision rests only on a key match
                        // in list_all_position.
                        index = -1;

                        foreach (PositionData dataInMemory in Common.list_all_position.ToList())
                        {
                            if (pdata.Account == dataInMemory.Account
                                && pdata.Symbol == dataInMemory.Symbol
                                && pdata.BrokerID == dataInMemory.BrokerID
                                    )
                            {
                                index = Common.list_all_position.IndexOf(dataInMemory);
                                break;
                            }
                        }

                        // A position that is not yet known is added only for real-time updates; a
                        // non-real-time record with no match is dropped. The single & evaluates
                        // both sides, which gives the same result as && for two bools.
                        if ((index < 0) & isRealTime)
                        {
                            Common.list_all_position.Add(pdata);
                        }
                    }
                }

            }


            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Each call inserts at index 0, so the newest exercise record comes first. index starts at
        /// -1 and is not changed, so the insert always runs and the same record can appear more
        /// than once.
        /// </summary>
        private void SendMessageToExerciseStatus(ExerciseData edata)
        {
            try
            {

                int index = -1;


                if (index < 0)
                {
                    Common.exerciseDatas.Insert(0, edata);
                }

            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Inserts at the front so the newest lock report is first; an exception from the
        /// collection is logged.
        /// </summary>
        private void SendMessageToLockReport(LockReportData data)
        {
            try
            {
                Common.lockReportDatas.Insert(0, data);
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Inserts at the front so the newest combination report is first; an exception from the
        /// collection is logged.
        /// </summary>
        private void SendMessageToCombReport(CombReportData data)
        {
            try
            {
                Common.combReportDatas.Insert(0, data);
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Maps a strategy number given as text to a localized name from resource keys Strategy.k00
        /// to Strategy.k05. Numbers come in pairs that share a key, e.g. "2" and "4" both give
        /// Strategy.k01, and "5" and "12" both give Strategy.k02. Any other value, including null
        /// or "01", returns an empty string.
        /// </summary>
        public static string GetStrategyName(string strategyNo)
        {
            string name = "";
            switch (strategyNo)
            {
                case "1":
                case "3": name = Func.GetResource("Strategy.k00", "").ToString(); break;
                case "2":
                case "4": name = Func.GetResource("Strategy.k01", "").ToString(); break;
                case "5":
                case "12": name = Func.GetResource("Strategy.k02", "").ToString(); break;
                case "6":
                case "11": name = Func.GetResource("Strategy.k03", "").ToString(); break;
                case "7":
                case "10": name = Func.GetResource("Strategy.k04", "").ToString(); break;
                case "8":
                case "9": name = Func.GetResource("Strategy.k05", "").ToString(); break;
            }

            return name;
        }



        private void SendMessageToUC5(PositionData pdata)
        {
        }



        /// <summary>
        /// Starts a reload of closed-position data for the accounts of the current groupID. For
        /// each group entry that is also a key of Common.accountMap, the account is marked as
        /// loading, a show-loading message is sent, and TradeAPI.QueryAccountData is called with
        /// type 12. Only the request is made here; this method does not refill the collections it
        /// clears.
        /// </summary>
        private void GetClosedPositionData()
        {
            try
            {
                // All three closed-position collections are cleared in full, including rows of
                // accounts outside groupID.
                Common.closedPositionDatas.Clear();
                Common.closedPositionSummary.Clear();
                Common.dic_closedPositionSummary.Clear();

                // The log shows every available group ID and then the one looked up below.
                foreach (string str in Common.dict_groupID_showAcc.Keys)
                {
                    Func.SystemLogger(LogStatus.debug, this, "[GetClosedPosition] g_id=" + str);
                }

                Func.SystemLogger(LogStatus.debug, this, "[GetClosedPosition] groupID=" + groupID);
                // ToList works on a copy of the group's entries. Entries have the form
                // BrokerID-Account, the same format that is built from the account fields below.
                foreach (string acc_broker in Common.dict_groupID_showAcc[groupID].ToList())
                {
                    Func.SystemLogger(LogStatus.debug, this, "[GetClosedPosition] broker_acc=" + acc_broker);

                    // The inner loop is a linear search for a key equal to the group entry; break
                    // stops at the first match, so each group entry issues at most one query.
                    foreach (string acc_broker_key in Common.accountMap.Keys.ToList())
                    {
                        Func.SystemLogger(LogStatus.debug, this, "[GetClosedPosition] key=" + acc_broker_key);

                        if (acc_broker_key == acc_broker)
                        {
                            TCTradeWrapperAPILib.ADIAccount account = Common.accountMap[acc_broker_key];

                            string acc = account.BrokerID + "-" + account.Account;
                            // Each BrokerID-Account is held once in the loading list; an account
                            // that is already marked is not added again, but the message and the
                            // query still go out.
                            if (!list_showLoading_closedPosition.Contains(acc))
                            {
                                list_showLoading_closedPosition.Add(acc);
                            }

                            // The account is marked and the show-loading message is sent before
                            // the query is issued.
                            Func.SendMessage(this, MessageType.P_ACCOUNT_ABOUT, null, System.Windows.Threading.DispatcherPriority.Normal, "OrderManager_ShowLoadingClosedPosition");

                            // GetMarginData uses type 5 and GetPositionData passes its own
                            // argument.
                            TradeAPI.QueryAccountData(12, account.BrokerID, account.Account);
                            Func.SystemLogger(LogStatus.debug, this, "[GetClosedPosition] QueryAccountData BrokerID=" + account.BrokerID + " Account=" + account.Account);

                            break;
                        }
                    }

                }

            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Starts a reload of margin data for the current groupID. dict_marginData is cleared as a
        /// whole. Then, for each group entry found in accountMap, the account's old rows are
        /// removed from list_all_margin and, through Common.RemoveMarginData, from marginDatas.
        /// After that the account is marked as loading and queried with type 5. Rows are matched by
        /// joining BrokerID and Account with "-", the group-entry format.
        /// </summary>
        private void GetMarginData()
        {
            try
            {
                bool queryData = false;

                Common.dict_marginData.Clear();

                foreach (string acc_broker in Common.dict_groupID_showAcc[groupID].ToList())
                {
                    foreach (string acc_broker_key in Common.accountMap.Keys.ToList())
                    {
                        if (acc_broker_key == acc_broker)
                        {

                            // Cast and ToList take a snapshot so rows can be removed while
                            // iterating; every matching row is removed, not just the first.
                            foreach (MarginData item in Common.list_all_margin.Cast<MarginData>().ToList())
                            {
                                if ((item.BrokerID + "-" + item.Account) == acc_broker)
                                {
                                    Common.list_all_margin.Remove(item);
                                }
                            }

                            // marginDatas rows are removed through Common.RemoveMarginData rather
                            // than a direct Remove call.
                            foreach (MarginData item in Common.marginDatas.Cast<MarginData>().ToList())
                            {
                                if ((item.BrokerID + "-" + item.Account) == acc_broker)
                                {
                                    Common.RemoveMarginData(item);
                                }
                            }

                            TCTradeWrapperAPILib.ADIAccount account = Common.accountMap[acc_broker_key];
                            string acc = account.BrokerID + "-" + account.Account;
                            if (!list_showLoading_margin.Contains(acc))
                            {
                                list_showLoading_margin.Add(acc);
                                Func.SystemLogger(LogStatus.debug, this, "list_showLoading_margin add acc=" + acc);
                            }
                            Func.SendMessage(this, MessageType.P_ACCOUNT_ABOUT, null, System.Windows.Threading.DispatcherPriority.Normal, "OrderManager_ShowLoadingMargin");
                            TradeAPI.QueryAccountData(5, account.BrokerID, account.Account);

                            queryData = true;
                            Func.SystemLogger(LogStatus.debug, this, "[GetMarginData] QueryAccountData BrokerID=" + account.BrokerID + " Account=" + account.Account);
                            break;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Starts a reload of positions for the current groupID, using query_type as the
        /// TradeAPI.QueryAccountData type. Every entry whose BrokerID-Account belongs to the group
        /// is first removed from list_all_position, positionDatas, list_all_position2 and
        /// positionDatas2, and entries of other accounts stay. The method then sends the two
        /// refresh messages. For each group entry found in accountMap, it marks the account as
        /// loading, sends the show-loading message and issues the query.
        /// </summary>
        private void GetPositionData(int query_type)
        {
            try
            {
                // This is the same lock SendMessageToUC4 takes, so a merge and this removal do not
                // run on that list at the same time.
                lock (Common.list_all_position)
                {
                    foreach (PositionData dataInMemory in Common.list_all_position.ToList())
                    {
                        // Membership is a Contains test on the group's entries; e.g. BrokerID "B"
                        // and Account "123" match the entry "B-123".
                        if (Common.dict_groupID_showAcc[groupID].Contains(dataInMemory.BrokerID + "-" + dataInMemory.Account))
                        {
                            Common.list_all_position.Remove(dataInMemory);
                        }
                    }
                }

                foreach (PositionData dataInMemory in Common.positionDatas.ToList())
                {
                    // positionDatas is locked for each single removal. list_all_position and
                    // list_all_position2 are locked as in SendMessageToUC4; positionDatas2 is
                    // changed without a lock here.
                    lock (Common.positionDatas)
                    {
                        if (Common.dict_groupID_showAcc[groupID].Contains(dataInMemory.BrokerID + "-" + dataInMemory.Account))
                        {

                            Common.positionDatas.Remove(dataInMemory);
                        }
                    }
                }

                lock (Common.list_all_position2)
                {
                    foreach (PositionData dataInMemory in Common.list_all_position2.ToList())
                    {
                        if (Common.dict_groupID_showAcc[groupID].Contains(dataInMemory.BrokerID + "-" + dataInMemory.Account))
                        {
                            Common.list_all_position2.Remove(dataInMemory);
                        }
                    }
                }

                foreach (PositionData dataInMemory in Common.positionDatas2.ToList())
                {
                    if (Common.dict_groupID_showAcc[groupID].Contains(dataInMemory.BrokerID + "-" + dataInMemory.Account))
                    {
                        Common.positionDatas2.Remove(dataInMemory);
                    }
                }

                // Both refresh messages are sent after all removals and before any query is
                // issued.
                Func.SendMessage(this, MessageType.P_ACCOUNT_ABOUT, null, "OrderManager_RefreshPositionData");
                Func.SendMessage(this, MessageType.P_ACCOUNT_ABOUT, null, "OrderManager_RefreshPositionData2");
                bool queryData = false;

                foreach (string acc_broker in Common.dict_groupID_showAcc[groupID].ToList())
                {
                    foreach (string acc_broker_key in Common.accountMap.Keys.ToList())
                    {
                        if (acc_broker_key == acc_broker)
                        {
                            TCTradeWrapperAPILib.ADIAccount account = Common.accountMap[acc_broker_key];

                            int queryType = query_type;

                            string acc = account.BrokerID + "-" + account.Account;
                            if (!list_showLoading_position.Contains(acc))
                            {
                                list_showLoading_position.Add(acc);
                                Func.SystemLogger(LogStatus.debug, this, "list_showLoading_position add acc=" + acc);
                            }
                            Func.SendMessage(this, MessageType.P_ACCOUNT_ABOUT, null, System.Windows.Threading.DispatcherPriority.Normal, "OrderManager_ShowLoadingPosition");
                            // query_type is passed unchanged for every account.
                            TradeAPI.QueryAccountData(queryType, account.BrokerID, account.Account);
                            queryData = true;

                            Func.SystemLogger(LogStatus.debug, this, "[GetPositionData] QueryAccountData BrokerID=" + account.BrokerID + " Account=" + account.Account + " Type=" + queryType);
                            break;
                        }
                    }

                }

            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

    }
}
