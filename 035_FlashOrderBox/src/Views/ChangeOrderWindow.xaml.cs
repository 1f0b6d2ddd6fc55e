/*
 * Provides a small dialog that changes the total quantity resting at one price of the flash order
 * box ladder for one side. On load it gathers the parent's working LIMIT reports for the selected
 * account, broker, symbol and clicked price (strRpWinPrice), sums their remaining quantities into
 * the quantity box and orders them newest first. Confirming compares the edited quantity with that
 * sum: a larger value adds quantity through one replace or new order, and a smaller one cancels or
 * shrinks reports newest first. Every exit path closes the window and restores the parent ladder's
 * cursors.
 */
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Utilities;
using TCoreAPI;
using System.Windows.Controls;
using Newtonsoft.Json;
using FlashOrderBox.DataModels;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// ChangeOrderWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ChangeOrderWindow : Window
    {
        private FlashOrderBoxView parent;
        /// <summary>
        /// m_qty starts at zero and becomes the summed LeavesQty found on load. A non-zero
        /// m_synthetic makes the load gather nothing, so the quantity box then shows zero.
        /// </summary>
        private int m_side = (int)Puzzle.Predefine.Enum.Services.Order.OrderBs.Buy,
            m_qty, m_synthetic;
        /// <summary>
        /// These hold lookup results from the parent's reportMapbyPrice, which is keyed first by
        /// "account,broker,symbol" and then by price string.
        /// </summary>
        private Dictionary<string, Dictionary<string, ExecutionReport>> tmpDict;
        private Dictionary<string, ExecutionReport> tmpReportMap;
        int[] orderType_synthetic = new int[] {(int)OrderType.SyntheticMarket
                                        , (int)OrderType.MarggingStockAllImmediate
                                        };
        int[] orderType_synthetic_limit = new int[] {(int)OrderType.SyntheticLimit
                                        , (int)OrderType.MarggingStockAllImmediate
                                        };
        /// <summary>
        /// list_report holds the matched reports newest first. list_reportTime holds their
        /// transaction times as ints and is used only to build that order.
        /// </summary>
        List<ExecutionReport> list_report = new List<ExecutionReport>();
        List<int> list_reportTime = new List<int>();
        /// <summary>
        /// These are captured once, when the type is first used, so
        /// FlashOrderBoxModule.OnInitialized must already have set them.
        /// </summary>
        private static readonly Puzzle.Interfaces.Infrastructure.ICommonLogs commonLogs = FlashOrderBoxModule.CommonLogs;
        private static readonly Puzzle.Predefine.Interfaces.Services.Order.IOrderService orderService = FlashOrderBoxModule.OrderService;
        /// <summary>
        /// The constructor only stores the side and synthetic flag and wires the handlers. The
        /// report lookup waits for Loaded, where the parent's current account, symbol and price are
        /// read. Errors here are logged, not rethrown.
        /// </summary>
        public ChangeOrderWindow(FlashOrderBoxView p, int side, int synthetic)
        {
            try
            {
                commonLogs.Debug($"side={side} synthetic={synthetic}");
                InitializeComponent();
                parent = p;
                m_side = side;
                m_synthetic = synthetic;

                image_ok.MouseLeftButtonUp += image_ok_MouseLeftButtonUp;
                image_cancel.MouseLeftButtonUp += image_cancel_MouseLeftButtonUp;
                Loaded += ChangeOrderWindow_Loaded;
                Closing += ChangeOrderWindow_Closing;
            }
            catch (Exception ex)
            {
                commonLogs.Error($"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Clearing this reference lets the parent see that no change window is open, whichever
        /// path closed this one.
        /// </summary>
        private void ChangeOrderWindow_Closing(object sender, CancelEventArgs e)
        {
            parent.changeOrderWin = null;
        }

        private void ChangeOrderWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The key must match how the parent fills reportMapbyPrice, for example
                // "A1,B2,XYZ": account, broker id and symbol joined by commas.
                var counterkey = parent.SelectedAccount.Account + "," + parent.SelectedAccount.BrokerID + "," + parent.Symbol;
                if (parent.reportMapbyPrice.TryGetValue(counterkey, out tmpDict))
                {
                    if (tmpDict.TryGetValue(parent.strRpWinPrice, out tmpReportMap))
                    {
                        foreach (var rp in tmpReportMap.Values.ToList())
                        {
                            // Only LIMIT reports on this window's side count, and only when
                            // m_synthetic is 0. For example, two buy LIMIT reports with LeavesQty
                            // 3 and 5 give m_qty 8.
                            if (rp.Side == m_side && m_synthetic == 0 && rp.OrderType == OrderType.LIMIT)
                            {
                                m_qty += rp.LeavesQty;
                                list_reportTime.Add(rp.TransactDateTime.ToIntTime());
                            }
                        }
                    }
                }
                // Sorting and then reversing gives descending times. As a result, the newest
                // orders come first in list_report and are cut first when the quantity is lowered.
                list_reportTime.Sort();
                list_reportTime.Reverse();
                // Rebuilds the report list in that time order. Times [200,100,100] match the
                // report at 200 once and both reports at 100 on each pass of 100; the Contains
                // check keeps each report from being added twice.
                foreach (var t in list_reportTime)
                {
                    foreach (var rp in tmpReportMap.Values.ToList())
                    {
                        if (rp.TransactDateTime.ToIntTime() == t && rp.Side == m_side && m_synthetic == 0 && rp.OrderType == OrderType.LIMIT && !list_report.Contains(rp))
                        {
                            list_report.Add(rp);
                        }
                    }
                }
                intUpDown_qty.Value = m_qty;
                // While the window is open, every grid row except the last switches to the Pen
                // cursor. A center cursor that is Hand is left as it is.
                for (int i = 0; i < parent.QuoteDataGridItemsSource.Count()- 1; i++)
                {
                    if (parent.QuoteDataGridItemsSource[i].CenterCursor != Cursors.Hand)
                    {
                        parent.QuoteDataGridItemsSource[i].CenterCursor = Cursors.Pen;
                    }
                    parent.QuoteDataGridItemsSource[i].ChangePriceCursor = Cursors.Pen;
                }
                // This handler is hooked only once loading has finished. From then on, clicking
                // away dismisses the window and restores cursors like cancel does, but it does not
                // clear the parent's enable flags.
                Deactivated += ChangeOrderWindow_Deactivated;
            }
            catch (Exception ex)
            {
                commonLogs.Error($"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        private void ChangeOrderWindow_Deactivated(object sender, EventArgs e)
        {
            try
            {
                // The work is deferred to ContextIdle, after the input that moved focus has been
                // handled. The Visibility check means nothing is done if the window is no longer
                // visible by the time this runs. Otherwise it closes, resets cursors and
                // reactivates the parent's window.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                {
                    if (this.Visibility == Visibility.Visible)
                    {
                        Close();
                        parent.changeVolumePrice = "";
                        for (int i = 0; i < parent.QuoteDataGridItemsSource.Count()- 1; i++)
                        {
                            if (parent.QuoteDataGridItemsSource[i].CenterCursor != Cursors.Hand)
                            {
                                parent.QuoteDataGridItemsSource[i].CenterCursor = Cursors.Arrow;
                            }
                            // Rows whose buy or sell cursor is Hand get a Hand change-price cursor
                            // back; all other rows get Arrow.
                            if (parent.QuoteDataGridItemsSource[i].BuyCursor == Cursors.Hand || parent.QuoteDataGridItemsSource[i].SellCursor == Cursors.Hand)
                            {
                                parent.QuoteDataGridItemsSource[i].ChangePriceCursor = Cursors.Hand;
                            }
                            else
                            {
                                parent.QuoteDataGridItemsSource[i].ChangePriceCursor = Cursors.Arrow;
                            }
                        }
                        Window.GetWindow(parent).Activate();
                    }
                });
            }
            catch (Exception ex)
            {
                commonLogs.Error($"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        private void image_cancel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The handler is unsubscribed before Close so that the deactivation raised by
                // closing does not also queue the idle-time restore.
                Deactivated -= ChangeOrderWindow_Deactivated;
                Close();
                // Cancelling sends no orders. It only clears the parent's change-volume flags and
                // price and resets the row cursors.
                parent.enableChangeBuyVolume = false;
                parent.enableChangeSellVolume = false;
                parent.changeVolumePrice = "";
                for (int i = 0; i < parent.QuoteDataGridItemsSource.Count()- 1; i++)
                {
                    if (parent.QuoteDataGridItemsSource[i].CenterCursor != Cursors.Hand)
                    {
                        parent.QuoteDataGridItemsSource[i].CenterCursor = Cursors.Arrow;
                    }
                    if (parent.QuoteDataGridItemsSource[i].BuyCursor == Cursors.Hand || parent.QuoteDataGridItemsSource[i].SellCursor == Cursors.Hand)
                    {
                        parent.QuoteDataGridItemsSource[i].ChangePriceCursor = Cursors.Hand;
                    }
                    else
                    {
                        parent.QuoteDataGridItemsSource[i].ChangePriceCursor = Cursors.Arrow;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error($"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        private void image_ok_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Value.Value reads the nullable value from the box. A null value throws here; the
                // catch below only logs it, and the window stays open.
                int newQty = intUpDown_qty.Value.Value;
                if (newQty > m_qty)
                {
                    // 修改價位增量下單
                    int addedQty = newQty - m_qty;
                    // With exactly one report at this price, the extra quantity goes to that
                    // order. For example, m_qty 5 edited to 8 gives addedQty 3.
                    if (list_report.Count == 1)
                    {
                        ExecutionReport end_rp = list_report[0];
                        // A report whose Synthetic is "1" gets a replace on its ReportID with
                        // OrderQty set to minus addedQty (-3 in the example). Any other report
                        // gets a new order for addedQty that copies its symbol, broker, account,
                        // side, type, time in force and price strings.
                        if (end_rp.Synthetic == "1")
                        {
                            OrderData orderData = new OrderData();
                            orderData.UserKey3 = "FlashOrderBoxView";
                            orderData.OrderAction = OrderAction.ReplacePriceAndQty;
                            orderData.ReportID = end_rp.ReportID;
                            orderData.OrderQty = -addedQty;
                            orderService.SendOrder(orderData);
                        }
                        else
                        {
                            OrderData orderData = new OrderData();
                            orderData.UserKey3 = "FlashOrderBoxView";
                            orderData.Symbol = end_rp.Symbol;
                            orderData.BrokerId = end_rp.BrokerID;
                            orderData.AccountId = end_rp.Account;
                            orderData.OrderQty = addedQty;
                            orderData.BSType = end_rp.BSType;
                            orderData.OrderType = end_rp.OrderType;
                            orderData.TimeInForce = (TimeInForce)end_rp.TimeInForce;
                            orderData.Price = end_rp.Price;
                            // The order service sends the price and stop price as written (display text).
                            orderData.DisplayPrice = end_rp.PriceString;
                            orderData.StopPrice = end_rp.StopPriceString;
                            orderData.SymbolType = SymbolType.BidAsk;
                            orderService.SendOrder(orderData);
                        }
                    }
                    else
                    {
                        // With zero or several reports, the first one whose Price equals the
                        // clicked price converted to trade units supplies the side, type, time in
                        // force, position effect and synthetic flag. If none matches, p stays at
                        // list_report.Count, so no order is sent; an empty list likewise sends
                        // nothing.
                        int p = list_report.Count, t_side = 0, otype = (int)OrderType.LIMIT, tif = 1, t_synthetic = 0,t_positionEffect = 4;
                        long the_price = TCoreAPI.Util.ConvertToTrade(parent.Symbol, parent.strRpWinPrice);
                        for (int j = 0; j < list_report.Count; j++)
                        {
                            if (list_report[j].Price == the_price)
                            {
                                tif = list_report[j].TimeInForce;
                                otype = (int)list_report[j].OrderType;
                                t_side = list_report[j].Side;
                                t_positionEffect = list_report[j].PositionEffect;
                                int.TryParse(list_report[j].Synthetic, out t_synthetic);
                                p = j;
                                break;
                            }
                        }
                        commonLogs.Debug($"[New Order] 增量 qty={newQty} side={t_side} OrderType={otype}" +
                            $"PositionEffect={t_positionEffect} TimeInForce={tif} price={parent.strRpWinPrice}" +
                            $"synthetic{t_synthetic}");
                        // The new order goes through the parent's NewOrderStockFutureOption for
                        // addedQty at the clicked price string.
                        if (newQty > 0 && p < list_report.Count)
                        {
                            parent.NewOrderStockFutureOption(addedQty, t_side, t_positionEffect, otype, tif
                           , parent.strRpWinPrice, t_synthetic, -1, -1, -1);
                        }
                    }
                }
                else if (newQty < m_qty)
                {
                    //部分成交依照修價器先後順序刪單
                    int cutQty = m_qty - newQty;
                    // Quantity is cut newest first. For example, reports with LeavesQty 3 then 5
                    // and an edit from 8 to 4 (cutQty 4) cancel the first report, leaving cutQty
                    // 1. The second report then gets a replace with OrderQty 1, and the loop
                    // stops.
                    foreach (var rp in list_report)
                    {
                        if (cutQty <= 0)
                        {
                            break;
                        }
                        if (cutQty >= rp.LeavesQty)
                        {
                            // 按照修價器視窗 時間先後 先刪單
                            orderService.CancelOrder(rp.ReportID);
                            commonLogs.Debug("[CancelOrder] ReportID=" + rp.ReportID);
                            cutQty -= rp.LeavesQty;
                        }
                        else
                        {
                            // 減少部份剩餘委託量
                            OrderData orderData = new OrderData();
                            orderData.UserKey3 = "FlashOrderBoxView";
                            orderData.OrderAction = OrderAction.ReplacePriceAndQty;
                            orderData.ReportID = rp.ReportID;
                            orderData.OrderQty = cutQty;
                            orderService.SendOrder(orderData);
                            cutQty = 0;
                        }
                    }
                }
                // Equal quantities send nothing. Every outcome then closes the window and resets
                // the parent's flags, price and cursors exactly as cancel does.
                Deactivated -= ChangeOrderWindow_Deactivated;
                Close();
                parent.enableChangeBuyVolume = false;
                parent.enableChangeSellVolume = false;
                parent.changeVolumePrice = "";
                for (int i = 0; i < parent.QuoteDataGridItemsSource.Count()- 1; i++)
                {
                    if (parent.QuoteDataGridItemsSource[i].CenterCursor != Cursors.Hand)
                    {
                        parent.QuoteDataGridItemsSource[i].CenterCursor = Cursors.Arrow;
                    }
                    if (parent.QuoteDataGridItemsSource[i].BuyCursor == Cursors.Hand || parent.QuoteDataGridItemsSource[i].SellCursor == Cursors.Hand)
                    {
                        parent.QuoteDataGridItemsSource[i].ChangePriceCursor = Cursors.Hand;
                    }
                    else
                    {
                        parent.QuoteDataGridItemsSource[i].ChangePriceCursor = Cursors.Arrow;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere above skips the close and reset, and is only logged.
                commonLogs.Error($"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }
    }
}
