using CommonControl;
using FastOrderBox;
using I4Framework;
using static I4Framework.Define;
using I4Layout;
using LangInclude;
using MessageBox.Net;
using Newtonsoft.Json;
using Order.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using TCoreAPI;
using TCoreSocketAPI;
using TCTradeWrapperAPILib;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace Order
{
    public partial class ToggleButtons: UserControl
    {
        // On_Account_Update 管理 Begin
        private object _lockerOnAccountUpdate = new object();
        /// <summary>
        /// Account updates queued by EnqueueOnAccountUpdate and drained by DequeueOnAccountUpdate,
        /// both under _lockerOnAccountUpdate.
        /// </summary>
        private Queue<OnAccountUpdateStruct> _OnAccountUpdate = new Queue<OnAccountUpdateStruct>();
        private Worker_OnAccountUpdate _worker_OnAccountUpdate;

        /// <summary>
        /// One queued account update: which data type to query, the account key "BrokerID-Account",
        /// and how many items the API reports. A negative itemCount carries an error code instead
        /// of a count.
        /// </summary>
        struct OnAccountUpdateStruct
        {
            public int dataType;
            public string AccMask;
            public int itemCount;
        }

        /// <summary>
        /// A per-update copy of the queued values for the thread-pool job.
        /// </summary>
        struct ThreadPoolObject
        {
            public int dataType;
            public string AccMask;
            public int itemCount;
        }

        /// <summary>
        /// Stop joins the old worker's thread before the new worker starts, so at most one thread
        /// drains this queue at a time.
        /// </summary>
        public void RestartLoop_OnAccountUpdate()
        {
            if (_worker_OnAccountUpdate != null)
            {
                _worker_OnAccountUpdate.Stop();
                _worker_OnAccountUpdate = null;
            }
            _worker_OnAccountUpdate = new Worker_OnAccountUpdate();
            _worker_OnAccountUpdate.Start();
        }

        /// <summary>
        /// Callers on any thread may enqueue; the lock serializes them against the drain loop.
        /// </summary>
        void EnqueueOnAccountUpdate(OnAccountUpdateStruct d)
        {
            lock (_lockerOnAccountUpdate)
            {
                _OnAccountUpdate.Enqueue(d);
            }
        }

        /// <summary>
        /// Drains the whole queue while holding the lock, so EnqueueOnAccountUpdate blocks until
        /// every pending update has been dispatched. Each update is split into two UI-thread steps
        /// and one thread-pool step. Only dispatch happens under the lock; the posted work runs
        /// later, outside it.
        /// </summary>
        internal void DequeueOnAccountUpdate()
        {
            lock (_lockerOnAccountUpdate)
            {
                while (_OnAccountUpdate.Count > 0)
                {
                    var d = _OnAccountUpdate.Dequeue(); 
                    // This is declared inside the loop, so each queued thread-pool job captures
                    // its own copy and never sees a later update's values.
                    ThreadPoolObject threadPoolObject = new ThreadPoolObject();
                    threadPoolObject.dataType = d.dataType;
                    threadPoolObject.AccMask = d.AccMask;
                    threadPoolObject.itemCount = d.itemCount;
                    // The first UI delegate fills this list and the second reads it. That only
                    // works because both are posted to the same dispatcher in order and run one
                    // after the other.
                    List<string> list_logined_acc = new List<string>();

                    UIi4.BeginInvoke((MethodInvoker)delegate ()
                    {
                        try
                        {
                            // The loop iterates over a copy of the children, so buttons can be
                            // removed while it runs. A button whose Tag account no longer exists
                            // in accountMap is dropped.
                            foreach (ToggleButton obj in wrapPanel.Children.Cast<ToggleButton>().ToList())
                            {
                                string traderAcc = obj.Tag.ToString();

                                if (!Common.accountMap.ContainsKey(traderAcc))
                                {
                                    wrapPanel.Children.Remove(obj);
                                }
                            }

                            // The select-all checkbox is hidden only when neither individual
                            // account buttons nor group buttons are present.
                            if (wrapPanel.Children.Count == 0 && wrapPanel_Group.Children.Count == 0)
                            {
                                checkBox_all.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                checkBox_all.Visibility = Visibility.Visible;
                            }

                            foreach (var key in Common.accountMap.Keys.ToList())
                            {
                                ADIAccount account1 = Common.accountMap[key];
                                // Status 2 is the state treated as logged in here. Only those
                                // accounts get a button in the next delegate.
                                if (account1.Status == 2)
                                {
                                    list_logined_acc.Add(key);
                                }
                            }

                            //有登入的券商帳號時才打開對應controlbar
                            if (this.Visibility == Visibility.Visible)
                            {
                                // Trade buttons are enabled when any account or group exists at
                                // all, whatever the login status. This is only sent while this
                                // control is visible.
                                if ((Common.accountGroupMap.Count > 0) || (Common.accountMap.Count > 0))
                                {
                                    Func.SendMessage(this, (MessageType)MessageType.FormTextEvent, null, "OrderManager_EnableTradeButtons");
                                }
                                else
                                {
                                    Func.SendMessage(this, (MessageType)MessageType.FormTextEvent, null, "OrderManager_DisableTradeButtons");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });

                    UIi4.BeginInvoke((MethodInvoker)delegate ()
                    {
                        foreach (var key_Account in list_logined_acc)
                        {
                            try
                            {
                                // The account is looked up again rather than taken from the first
                                // delegate. Its status may have changed in between, so it is
                                // rechecked below.
                                ADIAccount account = Common.accountMap[key_Account];

                                if (account.Status == 2)
                                {
                                    bool bLast = false;
                                    // AddBtn is told which account is the last in this batch.
                                    if (key_Account == list_logined_acc.Last())
                                    {
                                        bLast = true;
                                    }

                                    AddBtn(account, false, bLast);
                                    Func.SystemLogger(LogStatus.Debug, this, "[TradeAPI_OnAccountUpdate] Account=" + account.Account + " AccountName=" + account.AccountName + " LoginID=" + account.LoginID + " Status=" + account.Status);

                                    //增加登入帳號狀態判斷，
                                    //若表頭群組的 combox 選擇的群組和登入帳號跟此處帶出來的判斷是同一個群組時，
                                    //將登入帳號加入當群組
                                    //否則將該登入帳號去除群組
                                    if (default_BrokerAccount != "")
                                    {
                                        string bks_accs = account.BrokerID + "-" + account.Account;

                                        if (bks_accs == default_BrokerAccount)
                                        {
                                            if (!Common.dict_groupID_showAcc[groupID].Contains(bks_accs))
                                            {
                                                Common.dict_groupID_showAcc[groupID].Add(bks_accs);
                                                Func.SendMessage(this, (MessageType)MessageType.FormTextEvent, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                            }
                                        }
                                        else
                                        {
                                            if (Common.dict_groupID_showAcc[groupID].Contains(bks_accs))
                                            {
                                                Common.dict_groupID_showAcc[groupID].Remove(bks_accs);
                                                Func.SendMessage(this, (MessageType)MessageType.FormTextEvent, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                    });

                    // Position loading runs off the UI thread. It calls GetAccountData once per
                    // item, updates the shared position list and margin dictionaries, and then
                    // updates the pending-load bookkeeping.
                    ThreadPool.QueueUserWorkItem(state =>
                    {
                        int dataType = (int)threadPoolObject.dataType;
                        string AccMask = (string)threadPoolObject.AccMask;
                        string BrokerID = default(string);
                        string Account = default(string);
                        string strLog = default(string);
                        try
                        {
                            // strLog builds a one-line summary of this account's positions,
                            // starting with the account key.
                            strLog = AccMask;

                            int itemCount = (int)threadPoolObject.itemCount;
                            // These are the keys ("Symbol,OptCombID,SpreadTypeString") of
                            // positions reported in this pass. Existing rows for the account whose
                            // key is missing are removed afterwards.
                            List<String> list_ad_symbol = new List<String>();

                            // A negative itemCount skips this loop entirely. Each item is wrapped
                            // in its own try, so one bad item does not stop the rest.
                            for (int i = 0; i < itemCount; i++)
                            {
                                try
                                {
                                    ADIPosition adipData = new ADIPosition();
                                    int ret = TradeAPI.GetAccountData(dataType, i, AccMask, adipData);
                                    if (ret != (int)ADIAPI_Error.ADIAPI_NO_ERROR)
                                    {
                                        Func.SystemLogger(LogStatus.Debug, this, "GetAccountData ret=" + ret + " dataType=" + dataType + " AccMask=" + AccMask + " i=" + i);
                                    }
                                    else
                                    {
                                        int LongSelfCloseVolume = 0;
                                        int ShortSelfCloseVolume = 0;
                                        int CombLongPosition = 0;
                                        int CombShortPosition = 0;

                                        BrokerID = adipData.BrokerID;
                                        Account = adipData.Account;

                                        // Items with an empty symbol are skipped without logging.
                                        if (adipData.Symbol == "")
                                        {
                                            continue;
                                        }

                                        // Only symbols containing TC.F2, TC.O2 or TC.FO are
                                        // processed; every other symbol is skipped at the else
                                        // below.
                                        if (adipData.Symbol.Contains("TC.F2") || adipData.Symbol.Contains("TC.O2") || adipData.Symbol.Contains("TC.FO"))
                                        {
                                            // A position with no long, short or net quantity
                                            // zeroes and hides the first matching existing row and
                                            // goes no further. Because its key is not added to
                                            // list_ad_symbol, the cleanup after the loop also
                                            // removes that row from the list.
                                            if (adipData.SumLongQty <= 0 && adipData.SumShortQty <= 0 && adipData.Quantity <= 0)
                                            {
                                                foreach (PositionData item in Common.list_all_position2.ToList())
                                                {
                                                    if (item.Account == adipData.Account && item.Symbol == adipData.Symbol && item.OptCombID == adipData.GetItemData("OptCombID") && item.SpreadTypeString == adipData.GetItemData("SpreadTypeString"))
                                                    {
                                                        item.IsShow = false;
                                                        item.Qty = 0;
                                                        item.SumLongQty = 0;
                                                        item.SumShortQty = 0;
                                                        item.CalcMarketValue();
                                                        item.TQty = 0;
                                                        item.YQty = 0;
                                                        break;
                                                    }
                                                }
                                                continue;
                                            }

                                            list_ad_symbol.Add(adipData.Symbol + "," + adipData.GetItemData("OptCombID") + "," + adipData.GetItemData("SpreadTypeString"));

                                            var strCombLongPosition = adipData.GetItemData("CombLongPosition");
                                            var strCombShortPosition = adipData.GetItemData("CombShortPosition");
                                            // A missing or unparsable value leaves the count at 0.
                                            int.TryParse(strCombLongPosition, out CombLongPosition);
                                            int.TryParse(strCombShortPosition, out CombShortPosition);

                                            var strLongSelfCloseVolume = adipData.GetItemData("LongSelfCloseVolume");
                                            var strShortSelfCloseVolume = adipData.GetItemData("ShortSelfCloseVolume");
                                            int.TryParse(strLongSelfCloseVolume, out LongSelfCloseVolume);
                                            int.TryParse(strShortSelfCloseVolume, out ShortSelfCloseVolume);

                                            Func.SystemLogger(LogStatus.Debug, this, string.Format("Query Account={0},Symbol={1},Quantity={2},SumLongQty={3},SumShortQty={4},TodayLongQty={5},TodayShortQty={6},YdLongQty={7},YdShortQty={8},LongFrozen={9},ShortFrozen={10},Side={11},AvgPrice={12},UsedMargin={13},OpenPrice={14},OpenCost={15},CombPosition={16},LongAvailable={17},ShortAvailable={18},CombLongPosiiton={19},CombShortPosition={20},LongAvgPrice={21},ShortAvgPrice={22},Lock_ExecFrozen={23},LongSelfCloseVolume={24},ShortSelfCloseVolume={25},SpreadType={26},OptCombCode={27},OptCombID={28},SpreadTypeString={29}",
                                                adipData.Account,
                                                adipData.Symbol,
                                                adipData.Quantity,
                                                adipData.SumLongQty,
                                                adipData.SumShortQty,
                                                adipData.TodayLongQty,
                                                adipData.TodayShortQty,
                                                adipData.YdLongQty,
                                                adipData.YdShortQty,
                                                adipData.LongFrozen,
                                                adipData.ShortFrozen,
                                                adipData.Side,
                                                adipData.AvgPrice,
                                                adipData.UsedMargin,
                                                adipData.OpenPrice,
                                                adipData.OpenCost,
                                                adipData.CombPosition,
                                                adipData.LongAvailable,
                                                adipData.ShortAvailable,
                                                strCombLongPosition,
                                                strCombShortPosition,
                                                adipData.LongAvgPrice,
                                                adipData.ShortAvgPrice,
                                                adipData.Lock_ExecFrozen,
                                                strLongSelfCloseVolume,
                                                strShortSelfCloseVolume,
                                                adipData.GetItemData("SpreadType"),
                                                adipData.GetItemData("OptCombCode"),
                                                adipData.GetItemData("OptCombID"),
                                                adipData.GetItemData("SpreadTypeString")));

                                            // Appends one entry per position: show name, long,
                                            // short, quantity and side.
                                            strLog += "|" + Util.GetProductShowName2(adipData.Symbol) + "," + adipData.SumLongQty + "," + adipData.SumShortQty + "," + adipData.Quantity + "," + adipData.Side;
                                        }
                                        else
                                        {
                                            continue;
                                        }

                                        var setPRIADJ = Util.GetInstrumentInfo(adipData.Symbol).SetPRIADJ;


                                        String reportObjectIndex = "";

                                        if (reportObjectIndex == "")
                                        {
                                            // The row's display index is the product show name of
                                            // the symbol.
                                            reportObjectIndex = Util.GetProductShowName(adipData.Symbol);
                                        }

                                        var strtime = "";
                                        try
                                        {
                                            // TransactTime is read as HHMMSS packed into one
                                            // number, for example 93015 gives "09:30:15".
                                            strtime = String.Format("{0:00}:{1:00}:{2:00}", (int)(adipData.TransactTime / 10000) % 100, (int)(adipData.TransactTime / 100) % 100, (int)(adipData.TransactTime) % 100);
                                        }
                                        catch (Exception) { strtime = ""; }
                                        var strExpDate = Util.GetExpirationDate(adipData.Symbol);

                                        var SpreadType = adipData.GetItemData("SpreadType");
                                        // An empty spread type defaults to "0".
                                        if (SpreadType == "") SpreadType = "0";
                                        var SpreadTypeString = adipData.GetItemData("SpreadTypeString");

                                        decimal strategyLongAvgPrice = decimal.Zero;
                                        decimal strategyShortAvgPrice = decimal.Zero;

                                        // long.MinValue is the "no value" marker used throughout
                                        // this row. The strategy average prices are always passed
                                        // as unset.
                                        strategyLongAvgPrice = long.MinValue;
                                        strategyShortAvgPrice = long.MinValue;

                                        var OptCombID = adipData.GetItemData("OptCombID");
                                        var strOptCombCode = adipData.GetItemData("OptCombCode");
                                        // When OptCombCode is empty, GroupCode is used in its
                                        // place.
                                        if (strOptCombCode == "") strOptCombCode = adipData.GetItemData("GroupCode");

                                        var strOptCombEnableAmount = adipData.GetItemData("OptCombEnableAmount");
                                        int strOptCombEnableAmountInt = 0;
                                        int.TryParse(strOptCombEnableAmount, out strOptCombEnableAmountInt);
                                        var HedgeFlag = adipData.GetItemData("HedgeFlag");
                                        var HedgeFlag2 = adipData.GetItemData("HedgeFlag2");

                                        // Money fields come in as fixed-point longs scaled by
                                        // 10^10; for example 25000000000 becomes 2.5.
                                        // long.MinValue means absent and is passed through
                                        // unchanged rather than scaled. Integer fields at
                                        // int.MinValue (absent) become 0.
                                        PositionData pData = new PositionData(adipData.Account, reportObjectIndex, adipData.Side.ToString(), adipData.Quantity
                                            , (adipData.TodayLongQty - adipData.TodayShortQty), (adipData.YdLongQty - adipData.YdShortQty)
                                            , adipData.Side == 1 ? adipData.Quantity : 0, adipData.Side == 2 ? adipData.Quantity : 0, adipData.AvgPrice
                                            , adipData.LongAvgPrice, adipData.ShortAvgPrice, strategyLongAvgPrice, strategyShortAvgPrice
                                            , adipData.BrokerID, adipData.Symbol, adipData.SymbolA, adipData.SymbolB, adipData.CurrencyToSystem, adipData.AccountName
                                            , adipData.UsedMargin == long.MinValue ? long.MinValue : ((decimal)adipData.UsedMargin / 10000000000)
                                            , adipData.FrozenMargin == long.MinValue ? long.MinValue : ((decimal)adipData.FrozenMargin / 10000000000)
                                            , adipData.Commission == long.MinValue ? long.MinValue : ((decimal)adipData.Commission / 10000000000)
                                            , adipData.StrikePrice == long.MinValue ? "" : Util.ConvertToDisplay(adipData.Symbol, adipData.StrikePrice)
                                            , adipData.CallPut
                                            , adipData.SettlementPrice == long.MinValue ? "" : Util.ConvertToDisplay(adipData.Symbol, adipData.SettlementPrice)
                                            , adipData.PrevSettlementPrice == long.MinValue ? "" : Util.ConvertToDisplay(adipData.Symbol, adipData.PrevSettlementPrice)
                                            , "", "", "", 0, true, 0
                                            , adipData.LongFrozen <= int.MinValue ? 0 : adipData.LongFrozen
                                            , adipData.ShortFrozen <= int.MinValue ? 0 : adipData.ShortFrozen
                                            , adipData.LongFrozenAmount <= long.MinValue ? 0 : adipData.LongFrozenAmount
                                            , adipData.ShortFrozenAmount <= long.MinValue ? 0 : adipData.ShortFrozenAmount
                                            , adipData.OpenVolume <= int.MinValue ? 0 : adipData.OpenVolume
                                            , adipData.CloseVolume <= int.MinValue ? 0 : adipData.CloseVolume
                                            , adipData.PositionCost == long.MinValue ? long.MinValue : ((decimal)adipData.PositionCost / 10000000000)
                                            , adipData.OpenCost == long.MinValue ? long.MinValue : ((decimal)adipData.OpenCost / 10000000000)
                                            , adipData.OpenAmount == long.MinValue ? long.MinValue : ((decimal)adipData.OpenAmount / 10000000000)
                                            , adipData.CloseAmount == long.MinValue ? long.MinValue : ((decimal)adipData.CloseAmount / 10000000000)
                                            , adipData.CloseProfitByDate == long.MinValue ? long.MinValue : ((decimal)adipData.CloseProfitByDate / 10000000000)
                                            , adipData.CloseProfitByTrade == long.MinValue ? long.MinValue : ((decimal)adipData.CloseProfitByTrade / 10000000000)
                                            , adipData.PreMargin == long.MinValue ? long.MinValue : ((decimal)adipData.PreMargin / 10000000000)
                                            , adipData.FrozenCash == long.MinValue ? long.MinValue : ((decimal)adipData.FrozenCash / 10000000000)
                                            , adipData.CashIn == long.MinValue ? long.MinValue : ((decimal)adipData.CashIn / 10000000000)
                                            , adipData.StrikeFrozen <= int.MinValue ? 0 : adipData.StrikeFrozen
                                            , adipData.StrikeFrozenAmount == long.MinValue ? long.MinValue : ((decimal)adipData.StrikeFrozenAmount / 10000000000)
                                            , adipData.AbandonFrozen <= int.MinValue ? 0 : adipData.AbandonFrozen
                                            , CombLongPosition <= int.MinValue ? 0 : CombLongPosition
                                            , CombShortPosition <= int.MinValue ? 0 : CombShortPosition
                                            , adipData.CombLongFrozen <= int.MinValue ? 0 : adipData.CombLongFrozen
                                            , adipData.CombShortFrozen <= int.MinValue ? 0 : adipData.CombShortFrozen
                                            , adipData.Covered <= int.MinValue ? 0 : adipData.Covered
                                            , adipData.TodayLongQty <= int.MinValue ? 0 : adipData.TodayLongQty
                                            , adipData.TodayShortQty <= int.MinValue ? 0 : adipData.TodayShortQty
                                            , adipData.YdLongQty <= int.MinValue ? 0 : adipData.YdLongQty
                                            , adipData.YdShortQty <= int.MinValue ? 0 : adipData.YdShortQty
                                            , adipData.WorkingLong <= int.MinValue ? 0 : adipData.WorkingLong
                                            , adipData.WorkingShort <= int.MinValue ? 0 : adipData.WorkingShort
                                            , strtime
                                            , adipData.Lock_ExecFrozen <= int.MinValue ? 0 : adipData.Lock_ExecFrozen
                                            , adipData.LongAvailable <= int.MinValue ? 0 : adipData.LongAvailable
                                            , adipData.ShortAvailable <= int.MinValue ? 0 : adipData.ShortAvailable
                                            , adipData.TdBuyQty <= int.MinValue ? 0 : adipData.TdBuyQty
                                            , adipData.TdSellQty <= int.MinValue ? 0 : adipData.TdSellQty
                                            , adipData.TdTotalQty <= int.MinValue ? 0 : adipData.TdTotalQty
                                            , adipData.OpenPrice == long.MinValue ? 0 : adipData.OpenPrice
                                            , adipData.Exchange
                                            , strExpDate, SpreadType, SpreadTypeString, LongSelfCloseVolume <= int.MinValue ? 0 : LongSelfCloseVolume, ShortSelfCloseVolume <= int.MinValue ? 0 : ShortSelfCloseVolume, setPRIADJ, OptCombID, strOptCombCode
                                            , strOptCombEnableAmountInt <= int.MinValue ? 0 : strOptCombEnableAmountInt, HedgeFlag, HedgeFlag2);

                                        // The row stores itself in dataobj.
                                        pData.dataobj = pData;

                                        // Symbols starting with TC.F. or TC.S. get a fixed Delta
                                        // of 1, shown with Common.frac_Delta decimals. For
                                        // example, 2 decimals gives "1.00".
                                        if (pData.Symbol.StartsWith("TC.F.") || pData.Symbol.StartsWith("TC.S."))
                                        {
                                            pData.Delta = string.Format("{0:F" + Common.frac_Delta + "}", 1);
                                        }

                                        decimal value = decimal.Zero;
                                        value = pData.UsedMargin == long.MinValue ? decimal.Zero : pData.UsedMargin;

                                        if (pData.UsedMargin != long.MinValue)
                                        {
                                            // The margin dictionaries are keyed by Account
                                            // concatenated with Symbol, with no separator. An
                                            // entry is written only when the source field is
                                            // present, so a missing value keeps the previous
                                            // entry.
                                            Common.m_dict_UsedMargin[pData.Account + pData.Symbol] = value;
                                        }

                                        if (pData.FrozenMargin != long.MinValue)
                                        {
                                            Common.m_dict_FrozenMargin[pData.Account + pData.Symbol] = value;
                                        }

                                        if (pData.Commission != long.MinValue)
                                        {
                                            Common.m_dict_Commission[pData.Account + pData.Symbol] = value;
                                        }

                                        if (pData.OpenAmount != long.MinValue)
                                        {
                                            Common.m_dict_OpenAmount[pData.Account + pData.Symbol] = value;
                                        }

                                        if (pData.CloseAmount != long.MinValue)
                                        {
                                            Common.m_dict_CloseAmount[pData.Account + pData.Symbol] = value;
                                        }

                                        if (pData.CloseProfitByDate != long.MinValue)
                                        {
                                            Common.m_dict_CloseProfitByDate[pData.Account + pData.Symbol] = value;
                                        }

                                        if (pData.CloseProfitByTrade != long.MinValue)
                                        {
                                            Common.m_dict_CloseProfitByTrade[pData.Account + pData.Symbol] = value;
                                        }

                                        if (pData.PreMargin != long.MinValue)
                                        {
                                            Common.m_dict_PreMargin[pData.Account + pData.Symbol] = value;
                                        }

                                        if (pData.FrozenCash != long.MinValue)
                                        {
                                            Common.m_dict_FrozenCash[pData.Account + pData.Symbol] = value;
                                        }

                                        if (pData.CashIn != long.MinValue)
                                        {
                                            Common.m_dict_CashIn[pData.Account + pData.Symbol] = value;
                                        }

                                        // The frozen and combination counts are always
                                        // overwritten, because absent values were already turned
                                        // into 0.
                                        Common.m_dict_StrikeFrozen[pData.Account + pData.Symbol] = pData.StrikeFrozen;

                                        if (pData.StrikeFrozenAmount != long.MinValue)
                                        {
                                            Common.m_dict_StrikeFrozenAmount[pData.Account + pData.Symbol] = value;
                                        }

                                        Common.m_dict_AbandonFrozen[pData.Account + pData.Symbol] = pData.AbandonFrozen;

                                        Common.m_dict_CombLongPosition[pData.Account + pData.Symbol] = pData.CombLongPosition;
                                        Common.m_dict_CombShortPosition[pData.Account + pData.Symbol] = pData.CombShortPosition;
                                        Common.m_dict_CombLongFrozen[pData.Account + pData.Symbol] = pData.CombLongFrozen;
                                        Common.m_dict_CombShortFrozen[pData.Account + pData.Symbol] = pData.CombShortFrozen;

                                        // Pushes the row to the views. It runs once for each item
                                        // that gets this far.
                                        SendMessageToUC4(pData, false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }

                            // The summary is logged only when it differs from the last one logged
                            // for this account, so repeated identical refreshes do not flood the
                            // log.
                            if (!dict_q_position_log_string.ContainsKey(AccMask) || dict_q_position_log_string[AccMask] != strLog)
                            {
                                Func.SystemLogger(LogStatus.Debug, this, (int)LogLevel.TRACE + "strLog=" + strLog);
                                dict_q_position_log_string[AccMask] = strLog;
                            }

                            // The loop iterates over a snapshot, so rows can be removed while it
                            // runs. Rows of this account that were not reported in this pass are
                            // zeroed, hidden and dropped. With zero items, every row of the
                            // account is removed.
                            foreach (PositionData item in Common.list_all_position2.ToList())
                            {
                                if (item.BrokerID + "-" + item.Account == AccMask)
                                {
                                    if (!list_ad_symbol.Contains(item.Symbol + "," + item.OptCombID + "," + item.SpreadTypeString))
                                    {
                                        item.IsShow = false;
                                        item.Qty = 0;
                                        item.SumLongQty = 0;
                                        item.SumShortQty = 0;
                                        item.CalcMarketValue();
                                        item.TQty = 0;
                                        item.YQty = 0;
                                        Common.list_all_position2.Remove(item);
                                        
                                    }
                                }
                            }

                            // The position views are refreshed after the list has been reconciled.
                            Func.SendMessage(this, (MessageType)MessageType.FormTextEvent, "", "OrderManager_UpdatePosition");
                            Func.SendMessage(this, (MessageType)MessageType.FormTextEvent, null, "OrderManager_RefreshPositionData2");

                            //更新群組內的成交資料
                            foreach (var key_groupID in Common.dict_groupID_showAcc.Keys)
                            {
                                // The empty group ID is skipped; the unkeyed refresh was already
                                // sent above.
                                if (key_groupID != "")
                                {
                                    Func.SendMessage(this, (MessageType)MessageType.FormTextEvent, key_groupID, "OrderManager_RefreshPositionData2");
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                        // This step runs even if the processing above threw, so the pending-load
                        // list is still updated.
                        int itemCount_ = (int)threadPoolObject.itemCount;

                        // A non-negative count means the query completed. When the last pending
                        // account is removed, the reload-finished message is sent. That message is
                        // sent again on every later completion while the list stays empty.
                        if (itemCount_ >= 0)
                        {
                            if (list_showLoading_position.Contains(AccMask))
                            {
                                list_showLoading_position.Remove(AccMask);
                                Func.SystemLogger(LogStatus.Debug, this, "list_showLoading_position remove acc=" + AccMask);
                            }

                            if (list_showLoading_position.Count == 0)
                            {
                                Func.SendMessage(this, (MessageType)MessageType.FormTextEvent, null, "OrderManager_PositionReloadOK");
                            }
                        }
                        else if (itemCount_ == (int)TCTradeWrapperAPILib.ADIAPI_Error.ADIAPI_GW_PIPE_DISCONNECT)
                        {
                            if (list_showLoading_position.Contains(AccMask))
                            {
                                list_showLoading_position.Remove(AccMask);
                                Func.SystemLogger(LogStatus.Debug, this, "list_showLoading_position remove acc=" + AccMask);
                                Func.SendMessage(this, (MessageType)MessageType.FormTextEvent, ShowMsgBoxType.ShowFailTypePosition, "OrderManager_ShowQueryPositionFailMsgWindow");
                            }
                        }

                    });
                }
            }
        }
        // On_Account_Update 管理 End


        // On_ExecutionReport 管理 Begin
        private object _lockerOnExecutionReport = new object();
        /// <summary>
        /// Execution reports are queued by EnqueueReport and drained by DequeueReport under
        /// _lockerOnExecutionReport.
        /// </summary>
        private Queue<ReportData> _OnExecutionReport = new Queue<ReportData>();
        private Worker_OnExecutionReport _worker_OnExecutionReport;


        /// <summary>
        /// The old worker is stopped and joined before the replacement starts.
        /// </summary>
        public void RestartLoop_OnExecutionReport()
        {
            if (_worker_OnExecutionReport != null)
            {
                _worker_OnExecutionReport.Stop();
                _worker_OnExecutionReport = null;
            }
            _worker_OnExecutionReport = new Worker_OnExecutionReport();
            _worker_OnExecutionReport.Start();
        }

        void EnqueueReport(ReportData d)
        {
            lock (_lockerOnExecutionReport)
            {
                _OnExecutionReport.Enqueue(d);
            }
        }

        /// <summary>
        /// Drains all queued reports while holding the lock. While FirstShowPrice is set, reports
        /// are buffered and sent in batches as JSON. Otherwise each report goes straight to every
        /// UserControl2.
        /// </summary>
        internal void DequeueReport()
        {
            lock (_lockerOnExecutionReport)
            {
                while (_OnExecutionReport.Count > 0)
                {
                    try
                    {
                        var d = _OnExecutionReport.Dequeue();

                        #region UpdateOrderSet
                        // In buffered mode the same report object goes into both the order batch
                        // and the report batch.
                        if (FirstShowPrice)
                        {
                            Common.OrderDataList.Add(d);
                        }
                        else
                        {
                            foreach (UserControl2 item in Common.list_uc2)
                            {
                                item.UpdateOrder(d);
                            }
                        }
                        #endregion

                        #region UpdateReportSet
                        if (FirstShowPrice)
                        {
                            Common.ReportDataList.Add(d);
                        }
                        else
                        {
                            // With direct price sorting, the report is also inserted at the front
                            // of the full report list before filtering.
                            if (UserControl2.isDirectPriceSort == false)
                                UpdateReportSet(d);
                            else
                                UpdateReportSetWithSortIndex(d);
                        }
                        #endregion

                        if (FirstShowPrice)
                        {
                            // Each batch is sent at most once per ORDERDATASPANTIME_MS and cleared
                            // after sending. The timing check only runs when a new report arrives,
                            // so a buffered batch waits for the next report after the interval.
                            if ((DateTime.Now - Common.orderdataspantime).TotalMilliseconds >= Common.ORDERDATASPANTIME_MS)
                            {
                                Common.orderdataspantime = DateTime.Now;

                                string strJson = JsonConvert.SerializeObject(Common.OrderDataList, Newtonsoft.Json.Formatting.Indented);
                                CopyDataHandler(strJson);
                                Common.OrderDataList.Clear();
                            }

                            if ((DateTime.Now - Common.reportdataspantime).TotalMilliseconds >= Common.ORDERDATASPANTIME_MS)
                            {
                                Common.reportdataspantime = DateTime.Now;
                                string strJson = JsonConvert.SerializeObject(Common.ReportDataList, Newtonsoft.Json.Formatting.Indented);
                                CopyDataHandler2(strJson);
                                Common.ReportDataList.Clear();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing report shows a message box from this worker thread; the drain
                        // loop then goes on with the next report.
                        System.Windows.MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
        }

        #region UpdateReportSet
        /// <summary>
        /// Offers a single report to every UserControl2 filter as an incremental update.
        /// </summary>
        void UpdateReportSet(ReportData reportData)
        {
            try
            {
                foreach (UserControl2 item in Common.list_uc2)
                {
                    item.SetFilter(null, true, reportData, false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Only report type 0 is handled here. The newest report is inserted at index 0, so the
        /// full list stays newest-first.
        /// </summary>
        void UpdateReportSetWithSortIndex(ReportData reportData)
        {
            try
            {
                if (reportType == 0)
                {
                    Common.list_all_report.Insert(0, reportData);
                    foreach (UserControl2 item in Common.list_uc2)
                    {
                        item.SetFilter(null, true, reportData, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        // On_ExecutionReport 管理 End


        // MarginData 管理 Begin
        // MarginData Service Handle By ThreadPool
        void QueryMarginHandle(MarginData myData)
        {
            // Adding margin data runs on the thread pool, so the caller returns immediately.
            ThreadPool.QueueUserWorkItem(state =>
            {
                Common.AddMarginData(myData);
            });
        }
        // MarginData 管理 End


        // OnExercise 管理 Begin
        void QueryExerciseQuantityStatus(List<ExerciseData> list_edata, string AccMask)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    try
                    {
                        // The loop iterates over a snapshot, so entries can be removed while it
                        // runs.
                        foreach (ExerciseData edata in Common.exerciseDatas.Cast<ExerciseData>().ToList())
                        {
                            if (edata.BrokerID + "-" + edata.Account == AccMask)
                            {
                                Common.exerciseDatas.Remove(edata);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    foreach (ExerciseData edata in list_edata)
                    {
                        SendMessageToExerciseStatus(edata);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
        }
        // OnExercise 管理 End


        // OnToLock 管理 Begin
        void QueryLockedHandle(List<LockReportData> list_data, string AccMask)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    try
                    {
                        foreach (LockReportData edata in Common.lockReportDatas.Cast<LockReportData>().ToList())
                        {
                            if (edata.BrokerID + "-" + edata.Account == AccMask)
                            {
                                Common.lockReportDatas.Remove(edata);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    foreach (var edata in list_data)
                    {
                        SendMessageToLockReport(edata);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
        }
        // OnToLock 管理 End


        // OnCombin 管理 Begin
        void QueryCombPositionHandle(List<CombReportData> list_data, string AccMask)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    try
                    {
                        foreach (CombReportData cdata in Common.combReportDatas.Cast<CombReportData>().ToList())
                        {
                            if (cdata.BrokerID + "-" + cdata.Account == AccMask)
                            {
                                Common.combReportDatas.Remove(cdata);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    foreach (CombReportData cdata in list_data)
                    {
                        SendMessageToCombReport(cdata);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
        }
        // OnCombin 管理 End
    }


    // Position_Thread Begin
    #region Position_Thread

    internal class Worker_Position
    {
        Thread _thread;
        ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// The event starts signalled, so the first pass runs at once. Each later pass needs a
        /// Resume, and the event resets itself after releasing one wait.
        /// </summary>
        AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        
        public Worker_Position() {}

        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                // A pass runs before shutdown is checked. After Stop, one more pass runs before
                // the thread exits.
                ToggleButtons.self.DequeuePosition(null);
            } while (!_shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        /// <summary>
        /// Shutdown is set before pause is signalled, so the woken thread sees it and leaves. Join
        /// blocks the caller until then, so Stop must not be called from the worker's own thread.
        /// </summary>
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }

    #endregion
    // Position_Thread End
}
