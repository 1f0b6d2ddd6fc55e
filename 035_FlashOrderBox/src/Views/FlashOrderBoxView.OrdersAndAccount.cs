/*
 * Turns the widget's order inputs and the selected trading account into order requests, and sends
 * them or holds them locally. NewOrder reads the quantity box, the position-effect and
 * time-in-force combo boxes, the market-order menus and two time-in-force matrices queried from
 * AccountAPI. It then calls NewOrderStockFutureOption, which builds an OrderData, adds group
 * sub-accounts, and either sends it through TradeAPI or files it in the OCO dictionaries.
 * AcceptTradingAccount fills SelectedAccount, m_tradingAccount and accountDatas, which both order
 * methods read later. CheckMarginInfoVisible and the cancel click handlers work against the same
 * SelectedAccount state.
 */
using Puzzle.Predefine.Domains;
using Prism.Ioc;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Xceed.Wpf.Toolkit;
using Puzzle.Predefine.Domains.Services.Order;
using FlashOrderBox.DataModels;
using Puzzle.Predefine.Enum.Services.Order;
using TCoreAPI;
using Newtonsoft.Json;
using I4Framework;


namespace FlashOrderBox.Views
{
    /// <summary>
    /// FlashOrderBoxView.xaml 的互動邏輯
    /// </summary>
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
        #region Order相關
        /// <summary>
        /// Resolves an order type and side into the final order type, time-in-force, synthetic flag
        /// and slicing values, then delegates to NewOrderStockFutureOption. OrderType may be
        /// rewritten to a trailing variant, and timeInForce is chosen from the UI or from the
        /// broker's matrices depending on that type. price is passed through unchanged. Any
        /// exception, such as a combo box with no selected item, is logged in the catch below and
        /// no order is sent.
        /// </summary>
        private void NewOrder(int OrderType, int side, string price = "0")
        {
            try
            {

                // Without a displayed account, or when both Account and BrokerID are empty, no
                // order is built. Only the concatenation is checked here, so a single empty field
                // still passes this test and is caught later in NewOrderStockFutureOption.
                if (SelectedAccount.AccountDisplay == "") return;
                if (SelectedAccount.Account + SelectedAccount.BrokerID == string.Empty) return;

                // These values are the fallbacks. timeInForce stays 1 whenever no branch below
                // recognises the chosen type or tag, and positionEffect is overwritten from the
                // combo box further down.
                int qty = 1;
                int timeInForce = 1;
                string textTIF = "";
                int positionEffect = (int)PositionEffect.OpenClose;
                // If the quantity text does not parse, the method returns without logging. A
                // parsed value of 0 or less gets past this point but is stopped by the qty > 0
                // check before sending.
                if (!int.TryParse(textBox_qty.Text, out qty))
                {
                    return;
                }
                // A value of -1 means not set. NewOrderStockFutureOption only copies SlicedType,
                // DiscloseQty and Variance into the order when they differ from -1, and synthetic
                // becomes 1 only in the stop and trailing branches.
                int synthetic = 0;
                int SlicedType = 0;
                int DiscloseQty = -1;
                int DiscloseQtyUnit = -1;
                int Variance = -1;

                //OCO 
                if (OrderSetting.EnableOCO)
                {
                    // uid is a field, so once generated it is reused by every later order while it
                    // stays non-empty, and those orders share one OCO group ID.
                    // NewOrderStockFutureOption tests only uid, not EnableOCO, when it decides
                    // whether to hold an order for OCO.
                    if (uid == "") uid = GetGUID();
                }

                // The matrix is rebuilt from the broker on every order, so each decision below
                // uses the current answer for this account and symbol. The string is split on ';'
                // into entries of the form TYPE:TIF,TIF. For example "STOP:ROD,IOC;MARKET:IOC"
                // gives ["STOP"] = {ROD, IOC} and ["MARKET"] = {IOC}.
                dict_orderTypeMatrix.Clear();
                //TimeInForce格式: ROD:ROD,SEG,IOC;IOC:ROD,SEG,IOC;STOP:ROD,SEG,IOC;STPLMT:ROD,SEG,IOC;......
                //ROD = 1; IOC = 2; FOK = 3; GTC = 4; GTD = 5, OPG = 6; MOC = 7; TFXQ=8
                string TimeInForceMatrix = AccountAPI.GetTimeInForce(SelectedAccount.BrokerID, SelectedAccount.Account, Symbol, 0);
                commonLogs.Debug(this, "[GetOrderTypeMatrix] brokerid=" + SelectedAccount.BrokerID + " account=" + SelectedAccount.Account + " symbol=" + Symbol + " result="+ TimeInForceMatrix);
                foreach (string matrix in TimeInForceMatrix.Split(';'))
                {
                    // Empty pieces, such as the one after a trailing ';', are skipped.
                    if (matrix != string.Empty)
                    {
                        // An entry with no ':' makes text[1] throw IndexOutOfRangeException. The
                        // outer catch logs it and nothing is sent. A repeated order-type key keeps
                        // the last list.
                        string[] text = matrix.Split(':');
                        List<string> textTIFs = text[1].Split(',').ToList<string>();
                        dict_orderTypeMatrix[text[0]] = textTIFs;
                    }
                }
                // This is the same query with a last argument of 1, and its result is stored
                // separately. The stop and trailing branches read it when they mark an order
                // synthetic.
                dict_orderTypeMatrix_synthetic.Clear();
                TimeInForceMatrix = AccountAPI.GetTimeInForce(SelectedAccount.BrokerID, SelectedAccount.Account, Symbol, 1);
                commonLogs.Debug(this, "[GetOrderTypeMatrix] synthetic=1 brokerid=" + SelectedAccount.BrokerID + " account=" + SelectedAccount.Account + " symbol=" + Symbol + " result=" + TimeInForceMatrix);
                foreach (string matrix in TimeInForceMatrix.Split(';'))
                {
                    if (matrix != string.Empty)
                    {
                        string[] text = matrix.Split(':');
                        List<string> textTIFs = text[1].Split(',').ToList<string>();
                        dict_orderTypeMatrix_synthetic[text[0]] = textTIFs;
                    }
                }

                //啟用Trailing Stop Price
                if (OrderSetting.EnableTrailing)
                {
                    // When trailing is enabled, a limit order becomes TRAILING for the Limit or
                    // BothAmount settings. STOP becomes TSTOP and STPLMT becomes TSTPLMT for the
                    // Amount or BothAmount settings. The time-in-force branches below therefore
                    // see the converted type.
                    if (OrderType == (int)OrderTypeVM.LMT)
                    {
                        if (OrderSetting.TrailingType == (int)Trailing.Limit || OrderSetting.TrailingType == (int)Trailing.BothAmount)
                            OrderType = (int)OrderTypeVM.TRAILING;
                    }
                    else if (OrderType == (int)OrderTypeVM.STOP)
                    {
                        if (OrderSetting.TrailingType == (int)Trailing.Amount || OrderSetting.TrailingType == (int)Trailing.BothAmount)
                            OrderType = (int)OrderTypeVM.TSTOP;
                    }
                    else if (OrderType == (int)OrderTypeVM.STPLMT)
                    {
                        if (OrderSetting.TrailingType == (int)Trailing.Amount || OrderSetting.TrailingType == (int)Trailing.BothAmount)
                            OrderType = (int)OrderTypeVM.TSTPLMT;
                    }
                }
                //倉別
                positionEffect = int.Parse((combobox_PositionEffect.SelectedItem as ComboBoxItem).Tag.ToString());
                //有效條件
                if (OrderType == (int)OrderTypeVM.LMT)
                {
                    // For limit orders the combo box Tag drives the time-in-force. Tags outside
                    // the switch, such as AutoSlicedROD or IcebergROD, leave timeInForce at 1 here
                    // and are handled by the slicing blocks after the branches.
                    textTIF = (combobox_TimeInForce.SelectedItem as ComboBoxItem).Tag.ToString();
                    switch (textTIF)
                    {
                        case "ROD":
                            timeInForce = (int)TimeInForce.ROD;
                            break;
                        case "IOC":
                            timeInForce = (int)TimeInForce.IOC;
                            break;
                        case "FOK":
                            timeInForce = (int)TimeInForce.FOK;
                            break;
                        case "GTC":
                            timeInForce = (int)TimeInForce.GTC;
                            break;
                        case "GTD":
                            timeInForce = (int)TimeInForce.GTD;
                            break;
                        case "OPG":
                            timeInForce = (int)TimeInForce.OPG;
                            break;
                        case "TFXQ":
                            timeInForce = (int)TimeInForce.TFXQ;
                            break;
                    }
                }
                else if (OrderType == (int)OrderTypeVM.MKT)
                {
                    // For market orders the time-in-force comes from the first visible, checked
                    // item in the buy or sell market menu, chosen by side (1 buy, 2 sell). Any
                    // other side leaves market_tif empty.
                    string market_tif = "";
                    if (side == 1)
                    {
                        // The loop stops at the first match, so if several items are checked the
                        // one earliest in menu order wins.
                        foreach (MenuItem menuItem in menu_buy_market.Items)
                        {
                            if (menuItem.Visibility == Visibility.Visible && menuItem.IsChecked)
                            {
                                market_tif = menuItem.Tag.ToString();
                                break;
                            }
                        }
                    }
                    else if (side == 2)
                    {
                        // This mirrors the buy menu loop above for the sell side.
                        foreach (MenuItem menuItem in menu_sell_market.Items)
                        {
                            if (menuItem.Visibility == Visibility.Visible && menuItem.IsChecked)
                            {
                                market_tif = menuItem.Tag.ToString();
                                break;
                            }
                        }
                    }

                    // With no menu choice, the broker's MARKET entry is used with the preference
                    // IOC, then ROD, then FOK. If MARKET lists none of those three, timeInForce
                    // keeps 1. If there is no MARKET entry at all, IOC is used.
                    if (string.IsNullOrEmpty(market_tif))
                    {
                        //未設定MarketOrder TimeInForce
                        if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            List<string> tifs = dict_orderTypeMatrix["MARKET"];
                            if (tifs.Contains("IOC")) timeInForce = (int)TimeInForce.IOC;
                            else if (tifs.Contains("ROD")) timeInForce = (int)TimeInForce.ROD;
                            else if (tifs.Contains("FOK")) timeInForce = (int)TimeInForce.FOK;
                        }
                        else
                        {
                            //先用預設值
                            timeInForce = (int)TimeInForce.IOC;
                        }
                    }
                    else if (market_tif == "ROD")
                    {
                        timeInForce = (int)TimeInForce.ROD;
                    }
                    else if (market_tif == "IOC")
                    {
                        timeInForce = (int)TimeInForce.IOC;
                    }
                    else if (market_tif == "FOK")
                    {
                        timeInForce = (int)TimeInForce.FOK;
                    }

                }
                else if (OrderType == (int)OrderTypeVM.CLOSE)
                {
                    switch (textTIF)
                    {
                        case "ROD":
                            timeInForce = (int)TimeInForce.ROD;
                            break;
                        case "IOC":
                            timeInForce = (int)TimeInForce.IOC;
                            break;
                        case "FOK":
                            timeInForce = (int)TimeInForce.FOK;
                            break;
                        case "GTC":
                            timeInForce = (int)TimeInForce.GTC;
                            break;
                        case "GTD":
                            timeInForce = (int)TimeInForce.GTD;
                            break;
                        case "OPG":
                            timeInForce = (int)TimeInForce.OPG;
                            break;
                        case "TFXQ":
                            timeInForce = (int)TimeInForce.TFXQ;
                            break;
                    }
                }
                else if (OrderType == (int)OrderTypeVM.STOP)
                {
                    // When the broker's native matrix has no STOP entry, the order is flagged
                    // synthetic and its time-in-force comes from the synthetic matrix, preferring
                    // ROD, then IOC, then FOK. Otherwise the native STOP list is used with the
                    // same preference and synthetic stays 0.
                    if (!dict_orderTypeMatrix.ContainsKey("STOP"))
                    {
                        synthetic = 1;
                        if (dict_orderTypeMatrix_synthetic.ContainsKey("STOP"))
                        {
                            List<string> tif = dict_orderTypeMatrix_synthetic["STOP"];
                            if (tif.Contains("ROD")) timeInForce = (int)TimeInForce.ROD;
                            else if (tif.Contains("IOC")) timeInForce = (int)TimeInForce.IOC;
                            else if (tif.Contains("FOK")) timeInForce = (int)TimeInForce.FOK;
                        }
                    }
                    else if (dict_orderTypeMatrix.ContainsKey("STOP"))
                    {
                        List<string> tif = dict_orderTypeMatrix["STOP"];
                        if (tif.Contains("ROD")) timeInForce = (int)TimeInForce.ROD;
                        else if (tif.Contains("IOC")) timeInForce = (int)TimeInForce.IOC;
                        else if (tif.Contains("FOK")) timeInForce = (int)TimeInForce.FOK;
                    }
                }
                else if (OrderType == (int)OrderTypeVM.STPLMT)
                {
                    //先查是否支援STPLMT
                    if (!dict_orderTypeMatrix.ContainsKey("STPLMT"))
                    {
                        // STPLMT follows the same synthetic fallback as STOP when the broker does
                        // not list it natively. Only when it is listed natively does the combo box
                        // choose the time-in-force.
                        synthetic = 1;
                        if (dict_orderTypeMatrix_synthetic.ContainsKey("STPLMT"))
                        {
                            List<string> tif = dict_orderTypeMatrix_synthetic["STPLMT"];
                            if (tif.Contains("ROD")) { timeInForce = (int)TimeInForce.ROD; }
                            else if (tif.Contains("IOC")) { timeInForce = (int)TimeInForce.IOC; }
                            else if (tif.Contains("FOK")) { timeInForce = (int)TimeInForce.FOK; }
                        }
                    }
                    else
                    {
                        //支援STPLMT
                        textTIF = (combobox_TimeInForce.SelectedItem as ComboBoxItem).Tag.ToString();
                        // For natively supported stop-limit orders the Tag is mapped exactly as
                        // for limit orders. textTIF is also set here, so the slicing blocks below
                        // can act on stop-limit orders too.
                        switch (textTIF)
                        {
                            case "ROD":
                                timeInForce = (int)TimeInForce.ROD;
                                break;
                            case "IOC":
                                timeInForce = (int)TimeInForce.IOC;
                                break;
                            case "FOK":
                                timeInForce = (int)TimeInForce.FOK;
                                break;
                            case "GTC":
                                timeInForce = (int)TimeInForce.GTC;
                                break;
                            case "GTD":
                                timeInForce = (int)TimeInForce.GTD;
                                break;
                            case "OPG":
                                timeInForce = (int)TimeInForce.OPG;
                                break;
                            case "TFXQ":
                                timeInForce = (int)TimeInForce.TFXQ;
                                break;
                        }
                    }
                }
                else if (OrderType == (int)OrderTypeVM.TSTOP)
                {
                    // Trailing stop is always synthetic. Without a TSTOP entry in the synthetic
                    // matrix, timeInForce stays 1.
                    synthetic = 1;
                    if (dict_orderTypeMatrix_synthetic.ContainsKey("TSTOP"))
                    {
                        List<string> tif = dict_orderTypeMatrix_synthetic["TSTOP"];
                        if (tif.Contains("ROD")) timeInForce = (int)TimeInForce.ROD;
                        else if (tif.Contains("IOC")) timeInForce = (int)TimeInForce.IOC;
                        else if (tif.Contains("FOK")) timeInForce = (int)TimeInForce.FOK;
                    }
                }
                else if (OrderType == (int)OrderTypeVM.TSTPLMT)
                {
                    // Trailing stop-limit is always synthetic and reads the TSTPLMT list with the
                    // preference ROD, IOC, FOK.
                    synthetic = 1;
                    if (dict_orderTypeMatrix_synthetic.ContainsKey("TSTPLMT"))
                    {
                        List<string> tif = dict_orderTypeMatrix_synthetic["TSTPLMT"];
                        if (tif.Contains("ROD")) timeInForce = (int)TimeInForce.ROD;
                        else if (tif.Contains("IOC")) timeInForce = (int)TimeInForce.IOC;
                        else if (tif.Contains("FOK")) timeInForce = (int)TimeInForce.FOK;
                    }
                }
                else if (OrderType == (int)OrderTypeVM.TRAILING)
                {
                    // A trailing limit order is always synthetic, yet takes its time-in-force from
                    // the combo box like a plain limit order.
                    synthetic = 1;
                    textTIF = (combobox_TimeInForce.SelectedItem as ComboBoxItem).Tag.ToString();
                    switch (textTIF)
                    {
                        case "ROD":
                            timeInForce = (int)TimeInForce.ROD;
                            break;
                        case "IOC":
                            timeInForce = (int)TimeInForce.IOC;
                            break;
                        case "FOK":
                            timeInForce = (int)TimeInForce.FOK;
                            break;
                        case "GTC":
                            timeInForce = (int)TimeInForce.GTC;
                            break;
                        case "GTD":
                            timeInForce = (int)TimeInForce.GTD;
                            break;
                        case "OPG":
                            timeInForce = (int)TimeInForce.OPG;
                            break;
                        case "TFXQ":
                            timeInForce = (int)TimeInForce.TFXQ;
                            break;
                    }
                }

                // The sliced and iceberg tags are only reachable when textTIF was read from the
                // combo box, that is for LMT, native STPLMT and TRAILING. Both force ROD and reset
                // DiscloseQty before reading the broker's settings.
                if (textTIF == "AutoSlicedROD")
                {
                    SlicedType = (int)SlicedTypeEnum.Auto;
                    timeInForce = (int)TimeInForce.ROD;
                    {
                        DiscloseQty = -1;
                        // The setting string is split on ',' into KEY:VALUE pairs. TYPE is parsed
                        // into DiscloseQtyUnit and QTY into DiscloseQty. Unknown keys are ignored,
                        // and a pair with no ':' throws and ends in the outer catch.
                        string SlicedSetting = TCoreAPI.Util.GetSlicedSetting(SelectedAccount.BrokerID, SelectedAccount.Account, Symbol);
                        if (!string.IsNullOrEmpty(SlicedSetting))
                        {
                            foreach (string setting in SlicedSetting.Split(','))
                            {
                                string[] sp = setting.Split(':');
                                if (sp[0] == "TYPE")
                                    int.TryParse(sp[1], out DiscloseQtyUnit);
                                else if (sp[0] == "QTY")
                                    int.TryParse(sp[1], out DiscloseQty);
                            }
                            // When the unit is 1, QTY is taken as a percentage of the order
                            // quantity and rounded up to a whole lot. For qty 7 and QTY 30, 210 %
                            // 100 is 10, so DiscloseQty = 2 + 1 = 3. For qty 10 it is exactly 300
                            // / 100 = 3.
                            if (DiscloseQtyUnit == 1)
                            {
                                if ((qty * DiscloseQty) % 100 != 0)
                                {
                                    DiscloseQty = (((qty * DiscloseQty) / 100) + 1);
                                }
                                else
                                {
                                    DiscloseQty = ((qty * DiscloseQty) / 100);
                                }
                            }
                        }
                    }
                }
                else if (textTIF == "IcebergROD")
                {
                    SlicedType = (int)SlicedTypeEnum.Iceberg;
                    timeInForce = (int)TimeInForce.ROD;
                    {
                        DiscloseQty = -1;
                        string IcebergSetting = TCoreAPI.Util.GetIcebergSetting(SelectedAccount.BrokerID, SelectedAccount.Account, Symbol);
                        if (!string.IsNullOrEmpty(IcebergSetting))
                        {
                            // Iceberg settings use the same pair format as the sliced settings,
                            // plus a RATIO key that is parsed into Variance. A failed TryParse
                            // leaves that value at 0 rather than -1.
                            foreach (string setting in IcebergSetting.Split(','))
                            {
                                string[] sp = setting.Split(':');
                                if (sp[0] == "TYPE")
                                    int.TryParse(sp[1], out DiscloseQtyUnit);
                                else if (sp[0] == "QTY")
                                    int.TryParse(sp[1], out DiscloseQty);
                                else if (sp[0] == "RATIO")
                                    int.TryParse(sp[1], out Variance);
                            }
                            // This applies the same round-up percentage conversion as the sliced
                            // branch. For qty 5 and QTY 50, 250 % 100 is 50, so DiscloseQty = 2 +
                            // 1 = 3.
                            if (DiscloseQtyUnit == 1)
                            {
                                if ((qty * DiscloseQty) % 100 != 0)
                                {
                                    DiscloseQty = (((qty * DiscloseQty) / 100) + 1);
                                }
                                else
                                {
                                    DiscloseQty = ((qty * DiscloseQty) / 100);
                                }
                            }
                        }
                    }
                }

                // A parsed quantity of zero or below is dropped here without a log entry.
                if (qty > 0)
                {
                    commonLogs.Debug(this, "NewOrder Symbol=" + Symbol + " qty=" + qty + " OrderType=" + OrderType + " side=" + side + " price=" + price + " TimeInForce=" + timeInForce + " PositionEffect=" + positionEffect
                        + " synthetic=" + synthetic + " SlicedType=" + SlicedType + " DiscloseQty=" + DiscloseQty + " Variance=" + Variance);
                    // All resolved values are passed positionally. OrderType now holds the
                    // possibly converted trailing type, and price is the caller's string.
                    NewOrderStockFutureOption(qty, side, positionEffect, OrderType, timeInForce, price, synthetic,
                        SlicedType, DiscloseQty, Variance);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the UI reads, matrix parsing or the downstream call all end
                // here. The order is simply not placed, and only the log records it.
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /* 下單
         * qty : 委託數量
         * side : 1買進 2賣出
         * positionEffect : Open/Close
             Open = 0，Close = 1，CloseToday = 2，CloseYesterday = 3，OpenClose = 4，CloseOpen = 5，
             發委都沒有帶（OI 委託),
             OICover(TT 沖銷倉民幣, ChiNext 股票,  SSE/SZSE 股票 ), OIBorrow(融資借券) , Collateralization( 質押)，
             ODD ( 零股交易)， CashRepayment(現沖還款)
             DayCloseToday(當沖平今倉) , DayCloseYesterday (當沖平昨倉)
             FarEastBuy(遠月轉入買), FarEastSell (遠月轉入賣)
             NearEastBuy (遠月轉出買), NearEastSell (遠月轉出賣)
             <para>  = 400 自動選擇 (有庫存  Close/ 無庫存 OpenClose)</para>
             401 自動選擇 (有庫存  Close/ 無庫存 Open)
             402 自動選擇 (有庫存  Close/ 無庫存 CloseOpen)
             403 自動選擇 (有庫存  CloseYesterday/ 無庫存 Open)
             404 自動選擇 (有庫存  CloseToday or CloseYesterday/ 無庫存 Open)
             405 自動選擇 (有庫存  CloseYesterday/ 無庫存 CloseOpen)
             406 自動選擇 (有庫存  CloseToday or CloseYesterday/ 無庫存 CloseOpen)
             407 自動選擇 (有庫存  CloseYesterday or CloseToday/ 無庫存 Open   CU) >
         * orderType : 1市價 2限價 3觸價 4停價
         * timeInForce: 1ROD 2IOC 3FOK 7MOC 8TFXQ
         * price: 委託價
         * synthetic: 1 啟用合成單
         * SlicedType: 分割單類型
         * DiscloseQty: 分割單量
         * Variance : 冰山最大波動 單位 %
         * */
        public void NewOrderStockFutureOption(
            int qty, int side, int positionEffect, int orderType,
            int timeInForce, string price = "0", int synthetic = 0, int SlicedType = -1, int DiscloseQty = -1, int Variance = -1)
        {
            // Builds one OrderData from explicit parameters plus the current Symbol,
            // SelectedAccount, StopPriceType and tick box. It then either files the order for OCO
            // and returns, or attaches an error dialog callback and sends it through TradeAPI. The
            // order is dropped without sending when the symbol, account or broker is empty, qty is
            // not positive, TradeAPI is null, side is not 1 or 2, or a futures or options position
            // effect is unknown.
            try
            {
                string BrokerID = SelectedAccount.BrokerID;
                string Account = SelectedAccount.Account;
                // These guards repeat the caller's checks, so direct callers of this public method
                // get the same protection.
                if (Symbol == string.Empty || qty <= 0)
                    return;
                if (Account == string.Empty || BrokerID == string.Empty)
                    return;
                if (TradeAPI == null)
                    return;

                try
                {
                    // UserKey3 tags every order placed from this widget with a fixed string.
                    var order = new OrderData();
                    order.UserKey3 = "FlashOrderBoxView";
                    order.Synthetic = synthetic;
                    order.Symbol = Symbol;
                    order.BrokerId = BrokerID;
                    order.AccountId = Account;
                    order.OrderQty = qty;
                    // A -1 marks an optional field as not supplied, and the OrderData default is
                    // left in place.
                    if (SlicedType != -1)
                        order.SlicedType = SlicedType;
                    if (DiscloseQty != -1)
                        order.DiscloseQty = DiscloseQty;
                    if (Variance != -1)
                        order.Variance = Variance;
                    // The integers are cast directly to the library enums, so the caller's
                    // numbering must match them.
                    order.OrderType = (Puzzle.Predefine.Enum.Services.Order.OrderType)orderType; //1 市價 2 限價 3 觸價 4 停價
                    order.TimeInForce = (Puzzle.Predefine.Enum.Services.Order.TimeInForce)timeInForce; //1 ROD(Rest of Date) ; 2 IOC ; 3 FOK
                    // Any side other than 1 or 2 is logged and the order is abandoned.
                    if (side == 1)
                        order.BSType = BSType.Buy; //1 買進
                    else if (side == 2)
                        order.BSType = BSType.Sell; //2 賣出
                    else
                    {
                        commonLogs.Error(this, "unknow Side = " + side);
                        return;
                    }

                    // OpenClose is only set for symbols prefixed TC.F or TC.O. Other symbols keep
                    // the OrderData default whatever positionEffect says.
                    if (Symbol.StartsWith("TC.F") || Symbol.StartsWith("TC.O"))
                    {
                        if (positionEffect == (int)PositionEffect.Open)
                            order.OpenClose = OpenCloseType.Open;
                        else if (positionEffect == (int)PositionEffect.Close)
                            order.OpenClose = OpenCloseType.Close;
                        else if (positionEffect == (int)PositionEffect.OpenClose)
                            order.OpenClose = OpenCloseType.Auto;
                        else if (positionEffect == (int)PositionEffect.CloseOpen)
                            order.OpenClose = OpenCloseType.CloseOpen;
                        else if (positionEffect == (int)PositionEffect.AutoOrManual)
                        {
                            //TC.O.SSE、TC.O.SZSE自動選擇賣出為開倉，其餘選智能開平倉
                            if (Symbol.StartsWith("TC.O.SSE") || Symbol.StartsWith("TC.O.SZSE"))
                            {
                                // Under AutoOrManual, a sell on TC.O.SSE or TC.O.SZSE opens a
                                // position while a buy uses Auto. All other futures and options
                                // use Auto on both sides.
                                if (side == 2)
                                    order.OpenClose = OpenCloseType.Open;
                                else
                                    order.OpenClose = OpenCloseType.Auto;
                            }
                            else
                            {
                                order.OpenClose = OpenCloseType.Auto;
                            }
                        }
                        else if (positionEffect == (int)PositionEffect.CloseToday)
                        {
                            order.OpenClose = OpenCloseType.CloseToday;
                        }
                        else if (positionEffect == (int)PositionEffect.CloseYesterday)
                        {
                            order.OpenClose = OpenCloseType.CloseYesterday;
                        }
                        else
                        {
                            // An unrecognised position effect on futures or options is logged and
                            // no order is sent.
                            commonLogs.Error(this, "unknow PositionEffect = " + positionEffect);
                            return;
                        }
                    }

                    // Each order type fills a different set of price fields. Types without a case
                    // here leave all price fields unset and still go on to be sent.
                    switch (orderType)
                    {
                        case 1:
                            // For market orders (type 1) the price is 0, and the price argument is
                            // ignored.
                            order.Price = 0;
                            break;
                        case 2:
                            order.DisplayPrice = price;
                            break;
                        case 3:
                            // For type 3 the trigger price goes in StopPrice and no DisplayPrice
                            // is set. TouchField depends on both the side and StopPriceType.
                            order.StopPrice = price;
                            // The middle and high trigger settings swap codes between sides. For a
                            // buy, TRIGGER_M gives 3 and TRIGGER_H gives 2, while for a sell they
                            // give 2 and 3. TRIGGER_L gives 1 on both sides. The same table is
                            // repeated in every stop and trailing case below.
                            if (side == 1)
                            {
                                if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_L)
                                    order.TouchField = 1;
                                else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_M)
                                    order.TouchField = 3;
                                else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_H)
                                    order.TouchField = 2;
                            }
                            else
                            {
                                if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_L)
                                    order.TouchField = 1;
                                else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_M)
                                    order.TouchField = 2;
                                else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_H)
                                    order.TouchField = 3;
                            }
                            break;
                        case 4:
                            // For type 4, price is both the trigger and the base of the limit
                            // price. A string that does not parse as a decimal yields 0.
                            order.StopPrice = price;
                            decimal stopLimitPrice = 0;
                            decimal.TryParse(price, out stopLimitPrice);
                            // Value.Value throws if the tick box is empty. The exception is caught
                            // by the inner catch and the order is not sent.
                            int tick = intUpDown_stl_tick.Value.Value;
                            //依每個交易所tick轉換display price
                            //deep -= -價格上移, move +=價格下移       
                            if (order.BSType == BSType.Buy)
                            {
                                // A buy shifts the limit price by minus the tick count and a sell
                                // by plus the tick count. The exchange tick size comes from
                                // GetPriceByTick, so the limit price stays a valid price for the
                                // symbol.
                                stopLimitPrice = TCoreAPI.Util.GetPriceByTick(Symbol, stopLimitPrice, -tick);
                            }
                            else if (order.BSType == BSType.Sell)
                            {
                                stopLimitPrice = TCoreAPI.Util.GetPriceByTick(Symbol, stopLimitPrice, +tick);
                            }
                            // The shifted limit price is stored as text. For example, a sell with
                            // tick 2 on a symbol with a 0.5 tick and a trigger of 100 gets
                            // whatever GetPriceByTick returns for two steps from 100.
                            order.DisplayPrice = stopLimitPrice.ToString();
                            if (side == 1)
                            {
                                if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_L)
                                    order.TouchField = 1;
                                else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_M)
                                    order.TouchField = 3;
                                else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_H)
                                    order.TouchField = 2;
                            }
                            else
                            {
                                if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_L)
                                    order.TouchField = 1;
                                else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_M)
                                    order.TouchField = 2;
                                else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_H)
                                    order.TouchField = 3;
                            }
                            break;
                        case 5:
                            // Type 5 carries only a trigger, with DisplayPrice "0", a
                            // TrailingAmount of 0 and a TrailingType of 1.
                            order.StopPrice = price;
                            order.DisplayPrice = "0";
                            order.TrailingAmount = 0;
                            order.TrailingType = 1;

                            if (side == 1)
                            {
                                if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_L)
                                    order.TouchField = 1;
                                else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_M)
                                    order.TouchField = 3;
                                else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_H)
                                    order.TouchField = 2;
                            }
                            else
                            {
                                if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_L)
                                    order.TouchField = 1;
                                else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_M)
                                    order.TouchField = 2;
                                else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_H)
                                    order.TouchField = 3;
                            }
                            // The trailing reference field copies the trigger field just chosen,
                            // so both follow the same side-dependent table.
                            order.TrailingField = order.TouchField;
                            break;
                        case 6:
                            {
                                // Type 6 combines the type 4 tick-shifted limit price with the
                                // type 5 trailing fields.
                                order.StopPrice = price;
                                decimal temp = 0;
                                decimal.TryParse(price, out temp);
                                int tick1 = intUpDown_stl_tick.Value.Value;
                                //依每個交易所tick轉換display price
                                //deep -= -價格上移, move +=價格下移       
                                if (order.BSType == BSType.Buy)
                                {
                                    temp = TCoreAPI.Util.GetPriceByTick(Symbol, temp, -tick1);
                                }
                                else if (order.BSType == BSType.Sell)
                                {
                                    temp = TCoreAPI.Util.GetPriceByTick(Symbol, temp, +tick1);
                                }
                                order.DisplayPrice = temp.ToString();
                                order.TrailingAmount = 0;
                                order.TrailingType = 1;

                                if (side == 1)
                                {
                                    if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_L)
                                        order.TouchField = 1;
                                    else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_M)
                                        order.TouchField = 3;
                                    else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_H)
                                        order.TouchField = 2;
                                }
                                else
                                {
                                    if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_L)
                                        order.TouchField = 1;
                                    else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_M)
                                        order.TouchField = 2;
                                    else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_H)
                                        order.TouchField = 3;
                                }
                                order.TrailingField = order.TouchField;
                                break;
                            }
                        case 9:
                            // Type 9 puts the price in DisplayPrice with no StopPrice and adds the
                            // same trailing fields and TouchField table.
                            order.DisplayPrice = price;
                            order.TrailingAmount = 0;
                            order.TrailingType = 1;

                            if (side == 1)
                            {
                                if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_L)
                                    order.TouchField = 1;
                                else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_M)
                                    order.TouchField = 3;
                                else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_H)
                                    order.TouchField = 2;
                            }
                            else
                            {
                                if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_L)
                                    order.TouchField = 1;
                                else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_M)
                                    order.TouchField = 2;
                                else if (StopPriceType == (int)StopPriceTypeVM.TRIGGER_H)
                                    order.TouchField = 3;
                            }
                            order.TrailingField = order.TouchField;
                            break;
                    }

                    // For a group account, one SubAcctOrdData is added per entry in accountDatas.
                    // Disabled entries are still added, with SendOrder set to false, and
                    // QtyOrMultiplier is passed through as configured.
                    if (m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                    {
                        foreach (var subAccount in accountDatas)
                        {
                            SubAcctOrdData groupAccountData = new SubAcctOrdData();
                            groupAccountData.SendOrder = subAccount.Enable;
                            groupAccountData.SubBrokerId = subAccount.BrokerID;
                            groupAccountData.SubAccount = subAccount.Account;
                            groupAccountData.QtyOrMtpl = subAccount.QtyOrMultiplier;
                            // A sub-account marked ShortShell opens a position on sells, whatever
                            // OpenClose the parent order carries.
                            if (subAccount.ShortShell && order.BSType == BSType.Sell)
                                groupAccountData.OpenClose = OpenCloseType.Open;
                            order.SubAcctOrder.Add(groupAccountData);
                        }
                    }

                    // The chase setting is copied onto every order, including orders held for OCO.
                    order.AutoAdditional = OrderSetting.EnableChase;

                    //OCO
                    if (uid != "")
                    {
                        // While uid is non-empty the order is not sent here. It is tagged with the
                        // OCO group and stored, and UpdateListQty is expected to present the held
                        // orders.
                        order.GroupType = (int)GrpType.OCOGrp;
                        order.GroupID = "OCOID=" + uid;
                        // Held orders are grouped by "Account,BrokerID,Symbol". For example
                        // "A1,B2,TC.F.X" collects every OCO order for that account and symbol.
                        string key = Account + "," + BrokerID + "," + Symbol;
                        if(!dict_oco_order.ContainsKey(key))
                        {
                            List<OrderData> orderDatas = new List<OrderData>();
                            dict_oco_order[key] = orderDatas;
                        }
                        dict_oco_order[key].Add(order);

                        // The price bucket is DisplayPrice when present and otherwise StopPrice,
                        // because the second TryParse overwrites the first. A stop-limit with
                        // StopPrice 100 and DisplayPrice 99 is filed under 99, and an unparseable
                        // price is filed under 0.
                        decimal price2 = 0;
                        if(order.StopPrice !=null && order.StopPrice!="")
                        {
                            decimal.TryParse(order.StopPrice, out price2);
                        }
                        if(order.DisplayPrice!=null && order.DisplayPrice!="")
                        {
                            decimal.TryParse(order.DisplayPrice, out price2);
                        }
                        if(order.BSType == BSType.Buy)
                        {
                            if (!dict_oco_buy.ContainsKey(key))
                            {
                                Dictionary<decimal, int> price_qty = new Dictionary<decimal, int>();
                                dict_oco_buy[key] = price_qty;
                            }
                            if(!dict_oco_buy[key].ContainsKey(price2))
                            {
                                dict_oco_buy[key][price2] = 0;
                            }
                            // Quantities at the same price add up. Two buys of 3 and 2 at 99 leave
                            // dict_oco_buy[key][99] = 5.
                            dict_oco_buy[key][price2] += order.OrderQty;
                        }
                        else if(order.BSType == BSType.Sell)
                        {
                            if (!dict_oco_sell.ContainsKey(key))
                            {
                                Dictionary<decimal, int> price_qty = new Dictionary<decimal, int>();
                                dict_oco_sell[key] = price_qty;
                            }
                            if (!dict_oco_sell[key].ContainsKey(price2))
                            {
                                dict_oco_sell[key][price2] = 0;
                            }
                            dict_oco_sell[key][price2] += order.OrderQty;
                        }
                        // The OCO path returns before OnErrorCallback is set, so held orders get
                        // no error dialog from this method.
                        UpdateListQty();
                        return;
                    }

                    // Broker errors can arrive off the UI thread, so the dialog is marshalled
                    // through Dispatcher.Invoke. It shows only the message, with the checkbox and
                    // the second button collapsed, and is modal to this widget's window.
                    order.OnErrorCallback = (message) =>
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            new TCoreAPI.DialogWindow(false)
                            {
                                Owner = Window.GetWindow(this),
                                txtBlock1 = { Text = message },
                                checkBox = { Visibility = Visibility.Collapsed },
                                btn_no = { Visibility = Visibility.Collapsed },
                            }.ShowDialog();
                        });
                    };

                    // The callback must be attached before this call, so that errors from this
                    // send reach it.
                    TradeAPI.SendOrder(order);
                }
                catch (Exception ex)
                {
                    // The inner catch covers order building and sending. The outer catch covers
                    // the SelectedAccount reads at the top.
                    commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 交易帳號
        /// <summary>
        /// Applies a newly chosen trading account, or null, to the view. It first clears
        /// SelectedAccount and stores m_tradingAccount. It then fills SelectedAccount and the group
        /// sub-account grid on the UI thread, and finally reloads matrices, positions, reports,
        /// margin and quote state. UI changes go through Dispatcher.Invoke, so the method can be
        /// called from a non-UI thread.
        /// </summary>
        private void AcceptTradingAccount(TradingAccount tradingAccount)
        {
            try
            {
                // 清空選定帳號相關資訊
                this.Dispatcher.Invoke(() => { SelectedAccount.AccountDataClear(); });
                // m_tradingAccount is set even when null. NewOrderStockFutureOption reads its
                // AccountGroupType, so order sending with a null account fails there and is caught
                // and logged.
                m_tradingAccount = tradingAccount;
                // With a null account SelectedAccount stays cleared, but the refresh calls after
                // this block still run against the empty selection.
                if (tradingAccount != null)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        SelectedAccount.Account = tradingAccount.AccountId;
                        SelectedAccount.BrokerID = tradingAccount.BrokerId;
                        SelectedAccount.BrokerName = tradingAccount.BrokerName;
                        SelectedAccount.AccountDisplay = tradingAccount.DisplayName;
                        SelectedAccount.OrderExchange = tradingAccount.OrderExchange;
                        SelectedAccount.Symbol = Symbol;
                        viewModel.QtyVisibility = Visibility.Visible;
                        // The quantity setter is reset to IncrementQty each time an account is
                        // applied.
                        viewModel.NumberSetterControlViewModel.CurrentNumber = IncrementQty;
                        // accountDatas is rebuilt from scratch, so sub-accounts from a previous
                        // group never carry over.
                        accountDatas.Clear();
                        if (tradingAccount.AccountGroupType == AccountGroupType.Group)
                        {
                            grid_group_account.Visibility = Visibility.Visible;
                            // In DefinedQty mode the quantity box stays visible and column 3 is
                            // hidden. In other modes the box is hidden and column 3 shown. Both
                            // branches apply the same column widths: auto for column 0, 20 for
                            // column 1 and 33 for the rest.
                            if( tradingAccount.GrpAcctOrdType ==GrpAcctOrdTypeType.DefinedQty)
                            {
                                viewModel.QtyVisibility = Visibility.Visible;
                                for (int c = 0; c < grid_qtySetting.ColumnDefinitions.Count; c++)
                                {
                                    if (c == 0)
                                        grid_qtySetting.ColumnDefinitions[c].Width = new GridLength(1, GridUnitType.Auto);
                                    else if (c == 1)
                                        grid_qtySetting.ColumnDefinitions[c].Width = new GridLength(20);
                                    else
                                        grid_qtySetting.ColumnDefinitions[c].Width = new GridLength(33);

                                }
                                dataGrid_account.Columns[3].Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                viewModel.QtyVisibility = Visibility.Collapsed;
                                for (int c = 0; c < grid_qtySetting.ColumnDefinitions.Count; c++)
                                {
                                    if (c == 0)
                                        grid_qtySetting.ColumnDefinitions[c].Width = new GridLength(1, GridUnitType.Auto);
                                    else if (c == 1)
                                        grid_qtySetting.ColumnDefinitions[c].Width = new GridLength(20);
                                    else
                                        grid_qtySetting.ColumnDefinitions[c].Width = new GridLength(33);

                                }
                                dataGrid_account.Columns[3].Visibility = Visibility.Visible;
                            }
                            // This runs after the block above and overrides column 3. AssignQty
                            // collapses it and labels column 4 as quantity, while other modes show
                            // it at auto width and label column 4 as a multiplier.
                            if (tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.AssignQty)
                            {
                                dataGrid_account.Columns[3].Width = new DataGridLength(0);
                                dataGrid_account.Columns[3].Visibility = Visibility.Collapsed;
                                dataGrid_account.Columns[4].Header = Func.GetResource("FlashOrderBox.GroupAccount.OrderQty", "数量").ToString(); ;
                            }
                            else
                            {
                                dataGrid_account.Columns[3].Width = new DataGridLength(1,DataGridLengthUnitType.Auto);
                                dataGrid_account.Columns[3].Visibility = Visibility.Visible;
                                dataGrid_account.Columns[4].Header = Func.GetResource("FlashOrderBox.GroupAccount.Multiplier", "乘数").ToString(); ;
                            }
                            // Each sub-account computes its own order quantity and keeps a back
                            // reference to this view.
                            foreach (var account in tradingAccount.SubAccounts)
                            {
                                var accountData = new AccountData(account.BrokerId, account.AccountId, 
                                    account.AccountType, account.QtyOrMultiplier, tradingAccount.GrpAcctOrdType);
                                accountData.view = this;
                                accountData.CalcOrderQty();
                                // A sub-account is enabled only when its AccountType contains the
                                // letter matching the symbol prefix: S for TC.S, F for TC.F, O for
                                // TC.O. For example, a TC.F symbol disables an account whose type
                                // is "S". If symbolInfo is null the constructor's defaults are
                                // kept.
                                if (symbolInfo != null)
                                {
                                    if (Symbol.StartsWith("TC.S") && accountData.AccountType.Contains("S"))
                                    {
                                        accountData.IsEnabled = true;
                                        accountData.Enable = true;
                                    }
                                    else if (Symbol.StartsWith("TC.F") && accountData.AccountType.Contains("F"))
                                    {
                                        accountData.IsEnabled = true;
                                        accountData.Enable = true;
                                    }
                                    else if (Symbol.StartsWith("TC.O") && accountData.AccountType.Contains("O"))
                                    {
                                        accountData.IsEnabled = true;
                                        accountData.Enable = true;
                                    }
                                    else
                                    {
                                        accountData.IsEnabled = false;
                                        accountData.Enable = false;
                                    }                                   
                                }
                                
                                accountDatas.Add(accountData);
                            }
                            // For group accounts the total-quantity text and a column at least 35
                            // wide are shown, and the group total is recomputed after the
                            // sub-accounts are added.
                            text_totalOrderQty.Visibility = Visibility.Visible;
                            grid_qty.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Auto);
                            grid_qty.ColumnDefinitions[0].MinWidth = 35;
                            UpdateGroupAccountOrderQty();
                        }
                        else
                        {
                            // Single accounts hide the group grid and collapse the quantity column
                            // to zero width.
                            grid_group_account.Visibility = Visibility.Collapsed;
                            text_totalOrderQty.Visibility = Visibility.Collapsed;
                            grid_qty.ColumnDefinitions[0].Width = new GridLength(0);
                            grid_qty.ColumnDefinitions[0].MinWidth = 0;
                        }
                    });
                }

                // These refreshes run after the dispatcher work has finished, because Invoke is
                // synchronous, so each one sees the new SelectedAccount.
                GetOrderTypeMatrix(SelectedAccount.Account, SelectedAccount.BrokerID);
                GetMarketTIF();
                UpdatePosition();
                ReLoadReport();
                ReLoadMargin();
                ClearBidAskQty();
                UpdateCancelButton();
                QueryExecutionReport();
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets SelectedAccount's colour indices from its long and short quantities. It runs
        /// asynchronously on the UI thread, so callers on other threads return before the colours
        /// change.
        /// </summary>
        private void CheckMarginInfoVisible()
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    // Flat, no-long and no-short positions each get their own background and
                    // foreground pair, tested in that order. When both quantities are non-zero,
                    // this method leaves the colours unchanged.
                    if (SelectedAccount.LongQty == 0 && SelectedAccount.ShortQty == 0)
                    {
                        SelectedAccount.ColorBackground = 6;
                        SelectedAccount.ColorForeground = 4;
                    }
                    else if (SelectedAccount.LongQty == 0)
                    {
                        SelectedAccount.ColorBackground = 1;
                        SelectedAccount.ColorForeground = 6;
                    }
                    else if (SelectedAccount.ShortQty == 0)
                    {
                        SelectedAccount.ColorBackground = 3;
                        SelectedAccount.ColorForeground = 6;
                    }
                    else
                    {
                        var isLongShortProfit = ShowLongShortProfit;
                    }
                }
                catch (Exception ex)
                {
                    // Errors inside the queued delegate are logged here, since the caller has
                    // already returned.
                    commonLogs.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
        #endregion

        #region 撤單
        /// <summary>
        /// This cancels the sell-side working orders through the shared CancelOrder routine.
        /// </summary>
        private void btnCancelSell_Click(object sender, RoutedEventArgs e)
        {
            CancelOrder((int)(SideEnum.Sell));
        }

        /// <summary>
        /// This cancels the buy-side working orders through the same routine.
        /// </summary>
        private void btnCancelBuy_Click(object sender, RoutedEventArgs e)
        {
            CancelOrder((int)(SideEnum.Buy));
        }

        /// <summary>
        /// This passes 0 instead of a side value, which CancelOrder uses for cancel-all.
        /// </summary>
        private void CancelAll_Click(object sender, RoutedEventArgs e)
        {
            CancelOrder(0);
        }
        #endregion
    }
}
