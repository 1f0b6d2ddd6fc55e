using CommonServiceLocator;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using I4Framework;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Constants;
using System.Windows;
using TCoreAPI;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, Puzzle.Predefine.Interfaces.IProcessMessageService, IOrderService
    {
        public string GetTradePreferenceSetting(string symbol, string key)
        {
            string strSetting = "";
            try
            {
                string strBoundType = "";

                if (symbol.StartsWith("TC.F"))
                {
                    strBoundType = "FUTURE";
                }
                else if (symbol.StartsWith("TC.O"))
                {
                    strBoundType = "OPTION";
                }
                else if (symbol.StartsWith("TC.S."))
                {
                    string boundType = Util.GetBondsType(symbol);
                    if (boundType == "")
                    {
                        strBoundType = "STOCK";
                    }
                    else if (boundType == "0")
                    {
                        strBoundType = "BOND";
                    }
                    else if (boundType == "1")
                    {
                        if (symbol.Contains("TC.S.SSE.204"))
                        {
                            strBoundType = "TC.S.SSE.204";
                        }
                        else if (symbol.Contains("TC.S.SZSE.131"))
                        {
                            strBoundType = "TC.S.SZSE.131";
                        }
                    }
                }

                string iniFile = I4Framework.Prop.AppManagerPath + "TradePreference_default.ini";
                string[] subSections;
                Dictionary<string, string> _config = new Dictionary<string, string>();
                Dictionary<string, Dictionary<string, string>> _allconfig = new Dictionary<string, Dictionary<string, string>>();

                if (File.Exists(iniFile))
                {
                    string[] sections = Util.ReadSections(iniFile);
                    if (sections != null)
                    {
                        foreach (string section in sections.ToList())
                        {
                            subSections = Util.ReadKeys(section, iniFile);
                            if (subSections != null)
                            {
                                _config = new Dictionary<string, string>();
                                foreach (string subsection in subSections.ToList())
                                {
                                    _config[subsection] = Util.ReadValue(strBoundType, subsection, iniFile, "");
                                }
                                _allconfig[section] = _config;
                            }
                        }
                    }
                }

                iniFile = I4Framework.Prop.AppManagerPath + "TradePreference.ini";
                Dictionary<string, Dictionary<string, string>> customizeconfig = new Dictionary<string, Dictionary<string, string>>();
                if (File.Exists(iniFile))
                {
                    string[] sections = Util.ReadSections(iniFile);
                    if (sections != null)
                    {
                        foreach (string section in sections.ToList())
                        {
                            subSections = Util.ReadKeys(section, iniFile);
                            if (subSections != null)
                            {
                                _config = new Dictionary<string, string>();
                                foreach (string subsection in subSections.ToList())
                                {
                                    _config[subsection] = Util.ReadValue(section, subsection, iniFile, "");
                                }
                                customizeconfig[section] = _config;
                            }
                        }
                    }
                }

                _config = new Dictionary<string, string>();
                if (customizeconfig.ContainsKey(strBoundType))
                {
                    _config = customizeconfig[strBoundType];
                    if (_config.ContainsKey(key))
                    {
                        strSetting = _config[key];
                    }
                }
                if (String.IsNullOrEmpty(strSetting))
                {
                    _config = _allconfig[strBoundType];
                    if (_config.ContainsKey(key))
                    {
                        strSetting = _config[key];
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return strSetting;
        }

        private void SetFlatReversePriceByTradePreference(OrderData ord, string symbol, string key)
        {
            if (ord.OrderType != Puzzle.Predefine.Enum.Services.Order.OrderType.STOPLIMIT)
            {
                ord.DisplayPrice = "LAST";
                if (ord.OrderType == Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT)
                {
                    string setting = "0";
                    if (key == "FLAT")
                    {
                        setting = I4Framework.Func.GetAppGlobalPermanentData("EnableTradePreferenceFlat", "0");
                    }
                    else if (key == "REVERSE")
                    {
                        setting = I4Framework.Func.GetAppGlobalPermanentData("EnableTradePreferenceReverse", "0");
                    }


                    if (setting == "1")
                    {
                        string priceSetting = GetTradePreferenceSetting(symbol, key + "_PRICE");
                        if (priceSetting == "0")
                        {
                            if (ord.BSType == BSType.Sell)
                            {
                                ord.DisplayPrice = "BID";
                            }
                            else
                            {
                                ord.DisplayPrice = "ASK";
                            }
                        }
                        else if (priceSetting == "1")
                        {
                            ord.DisplayPrice = "LAST";
                        }
                        else if (priceSetting == "2")
                        {
                            if (ord.BSType == BSType.Sell)
                            {
                                ord.DisplayPrice = "ASK";
                            }
                            else
                            {
                                ord.DisplayPrice = "BID";
                            }
                        }

                        string tickSetting = GetTradePreferenceSetting(symbol, key + "_TICK");
                        string tickEnableSetting = GetTradePreferenceSetting(symbol, key + "_TICK_ENABLE");
                        if (tickEnableSetting == "1")
                        {
                            if (ord.BSType == BSType.Sell)
                            {
                                ord.DisplayPrice += "-" + tickSetting + "T";
                            }
                            else
                            {
                                ord.DisplayPrice += "+" + tickSetting + "T";
                            }
                        }
                        else
                        {
                            ord.DisplayPrice += "+0T";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 一鍵平倉
        /// </summary>
        /// <param name="brokerID"></param>
        /// <param name="account"></param>
        /// <param name="symbol"></param>
        public void CloseAllPosition(string brokerID, string account, string symbol, Puzzle.Predefine.Enum.Services.Order.OrderType orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Undefined, Puzzle.Predefine.Enum.Services.Order.TimeInForce timeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.None, object objParam = null)
        {
#if TRACE
            _logManager.Info($"[{_shortID}] {nameof(TCoreOrderService)} _tradeApi.CloseAllPosition Start {brokerID},{account},{symbol}");
#endif

            try
            {
                var market = symbol.Split('.')[2];
                var accountKey = string.Format("{0}-{1}", brokerID, account);
                List<string> AccountTypeKeys = new List<string>();
                if (_accounts.ContainsKey(accountKey))
                {
                    if (_accounts[accountKey].AccountGroupType == AccountGroupType.Group)
                    {
                        foreach (SubAccount subAccount in _accounts[accountKey].SubAccounts)
                        {
                            string key = string.Format(PuzzleConstant.AccountKeyFormat, market, subAccount.BrokerId, subAccount.AccountId);
                            AccountTypeKeys.Add(key);
                        }
                    }
                    else
                    {
                        string key = string.Format(PuzzleConstant.AccountKeyFormat, market, brokerID, account);
                        AccountTypeKeys.Add(key);
                    }

                    foreach (string key in AccountTypeKeys)
                    {
                        _PositionLock.AcquireReaderLock(-1);
                        if (_positions.ContainsKey(key) == false)
                        {
                            _PositionLock.ReleaseReaderLock();
                            continue;
                        }
                        Dictionary<string, Position> accountPositions = _positions[key];
                        _PositionLock.ReleaseReaderLock();

                        foreach (var pos in accountPositions.Values)
                        {
                            if (pos != null)
                            {
                                if (pos.Symbol == symbol)
                                {
                                    OrderData orderData = new OrderData();
                                    try
                                    {
                                        JObject joItemParam = JsonConvert.DeserializeObject(objParam.ToString()) as JObject;
                                        if (joItemParam["UserKey3"] != null)
                                        {
                                            orderData.UserKey3 = joItemParam["UserKey3"].ToString();
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Trace.WriteLine(e.Message + Environment.NewLine + e.StackTrace);
                                    }

                                    orderData.AccountId = pos.AccountID;
                                    orderData.BrokerId = pos.BrokerID;

                                    orderData.Exchange = pos.Exchange;
                                    orderData.Symbol = pos.Symbol;
                                    orderData.OrderAction = Puzzle.Predefine.Enum.Services.Order.OrderAction.NewOrder;

                                    if (orderType == Puzzle.Predefine.Enum.Services.Order.OrderType.Undefined ||
                                        timeInForce == Puzzle.Predefine.Enum.Services.Order.TimeInForce.None)
                                    {
                                        orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
                                        orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                        string[] otm = _tradeApi.GetOrderTypeMatrix(orderData.BrokerId, orderData.AccountId, orderData.Symbol, (int)0).ToUpper().Split(';');
                                        foreach (string otmstr in otm)
                                        {
                                            if (otmstr.IndexOf("LIMIT") != -1)
                                            {
                                                if (otmstr.IndexOf("ROD") != -1)
                                                {
                                                    orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                                    break;
                                                }
                                                else if (otmstr.IndexOf("IOC") != -1)
                                                {
                                                    orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                                                    break;
                                                }
                                                else if (otmstr.IndexOf("FOK") != -1)
                                                {
                                                    orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                                                    break;
                                                }
                                                else
                                                {
                                                    break;
                                                }

                                            }
                                        }
                                    }
                                    else
                                    {
                                        orderData.OrderType = orderType;
                                        orderData.TimeInForce = timeInForce;
                                    }

                                    orderData.OpenClose = Puzzle.Predefine.Domains.Services.Order.OpenCloseType.Close;
                                    if (GetNoMktTransByOrderMatrix(orderData) == false)
                                    {
                                        break;
                                    }
                                    orderData.SymbolType = pos.SymbolType;

                                    bool bLong = false, bShort = false;
                                    if (pos.SumLongQty > 0)
                                    {
                                        bLong = true;
                                    }
                                    if (pos.SumShortQty > 0)
                                    {
                                        bShort = true;
                                    }

                                    if (pos.Covered > 0)
                                    {
                                        orderData.OpenClose = Puzzle.Predefine.Domains.Services.Order.OpenCloseType.CoveredCall;
                                        orderData.BSType = BSType.Buy;
                                        SetFlatReversePriceByTradePreference(orderData, symbol, "FLAT");
                                        orderData.OrderQty = pos.Covered;
                                        NewOrder(orderData);
                                    }
                                    else if (bLong && bShort)
                                    {
                                        orderData.ExtCommands = "CancelCloseWorking=1";

                                        orderData.BSType = BSType.Sell;
                                        SetFlatReversePriceByTradePreference(orderData, symbol, "FLAT");
                                        orderData.OrderQty = pos.SumLongQty;
                                        NewOrder(orderData);

                                        orderData.BSType = BSType.Buy;
                                        SetFlatReversePriceByTradePreference(orderData, symbol, "FLAT");
                                        orderData.OrderQty = pos.SumShortQty;
                                        NewOrder(orderData);
                                    }
                                    else if (bLong)
                                    {
                                        orderData.ExtCommands = "CancelCloseWorking=2";

                                        orderData.BSType = BSType.Sell;
                                        SetFlatReversePriceByTradePreference(orderData, symbol, "FLAT");
                                        orderData.OrderQty = pos.SumLongQty;
                                        NewOrder(orderData);
                                    }
                                    else if (bShort)
                                    {
                                        orderData.ExtCommands = "CancelCloseWorking=2";

                                        orderData.BSType = BSType.Buy;
                                        SetFlatReversePriceByTradePreference(orderData, symbol, "FLAT");
                                        orderData.OrderQty = pos.SumShortQty;
                                        NewOrder(orderData);
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] {nameof(TCoreOrderService)} _tradeApi.CloseAllPosition Error {ex.Message}");
            }

            _logManager.Debug($"[{_shortID}] {nameof(TCoreOrderService)} _tradeApi.CloseAllPosition End");
        }

        /// <summary>
        /// 淨平倉
        /// </summary>
        /// <param name="brokerID"></param>
        /// <param name="account"></param>
        /// <param name="symbol"></param>
        public void CloseNetPosition(string brokerID, string account, string symbol, Puzzle.Predefine.Enum.Services.Order.OrderType orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Undefined, Puzzle.Predefine.Enum.Services.Order.TimeInForce timeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.None, object objParam = null)
        {
#if TRACE
            _logManager.Info($"[{_shortID}] {nameof(TCoreOrderService)} _tradeApi.CloseNetPosition Start {brokerID},{account},{symbol}");
#endif

            try
            {
                var market = symbol.Split('.')[2];
                var accountKey = string.Format("{0}-{1}", brokerID, account);
                List<string> AccountTypeKeys = new List<string>();
                if (_accounts.ContainsKey(accountKey))
                {
                    if (_accounts[accountKey].AccountGroupType == AccountGroupType.Group)
                    {
                        foreach (SubAccount subAccount in _accounts[accountKey].SubAccounts)
                        {
                            string key = string.Format(PuzzleConstant.AccountKeyFormat, market, subAccount.BrokerId, subAccount.AccountId);
                            AccountTypeKeys.Add(key);
                        }
                    }
                    else
                    {
                        string key = string.Format(PuzzleConstant.AccountKeyFormat, market, brokerID, account);
                        AccountTypeKeys.Add(key);
                    }

                    foreach (string key in AccountTypeKeys)
                    {
                        _PositionLock.AcquireReaderLock(-1);
                        if (_positions.ContainsKey(key) == false)
                        {
                            _PositionLock.ReleaseReaderLock();
                            continue;
                        }
                        Dictionary<string, Position> accountPositions = _positions[key];
                        _PositionLock.ReleaseReaderLock();

                        foreach (var pos in accountPositions.Values)
                        {
                            if (pos != null)
                            {
                                if (pos.Symbol == symbol)
                                {
                                    OrderData orderData = new OrderData();
                                    try
                                    {
                                        JObject joItemParam = JsonConvert.DeserializeObject(objParam.ToString()) as JObject;
                                        if (joItemParam["UserKey3"] != null)
                                        {
                                            orderData.UserKey3 = joItemParam["UserKey3"].ToString();
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Trace.WriteLine(e.Message + Environment.NewLine + e.StackTrace);
                                    }

                                    orderData.AccountId = pos.AccountID;
                                    orderData.BrokerId = pos.BrokerID;

                                    orderData.Exchange = pos.Exchange;
                                    orderData.Symbol = pos.Symbol;
                                    orderData.OrderAction = Puzzle.Predefine.Enum.Services.Order.OrderAction.NewOrder;

                                    if (orderType == Puzzle.Predefine.Enum.Services.Order.OrderType.Undefined ||
                                        timeInForce == Puzzle.Predefine.Enum.Services.Order.TimeInForce.None)
                                    {
                                        orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
                                        orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                        string[] otm = _tradeApi.GetOrderTypeMatrix(orderData.BrokerId, orderData.AccountId, orderData.Symbol, (int)0).ToUpper().Split(';');
                                        foreach (string otmstr in otm)
                                        {
                                            if (otmstr.IndexOf("LIMIT") != -1)
                                            {
                                                if (otmstr.IndexOf("ROD") != -1)
                                                {
                                                    orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                                    break;
                                                }
                                                else if (otmstr.IndexOf("IOC") != -1)
                                                {
                                                    orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                                                    break;
                                                }
                                                else if (otmstr.IndexOf("FOK") != -1)
                                                {
                                                    orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                                                    break;
                                                }
                                                else
                                                {
                                                    break;
                                                }

                                            }
                                        }
                                    }
                                    else
                                    {
                                        orderData.OrderType = orderType;
                                        orderData.TimeInForce = timeInForce;
                                    }

                                    orderData.OpenClose = Puzzle.Predefine.Domains.Services.Order.OpenCloseType.Auto;
                                    if (GetNoMktTransByOrderMatrix(orderData) == false)
                                    {
                                        break;
                                    }
                                    if (pos.Quantity == 0)
                                    {
                                        break;
                                    }
                                    if (pos.Quantity > 0)
                                    {
                                        orderData.BSType = BSType.Sell;
                                    }
                                    else if (pos.Quantity < 0)
                                    {
                                        orderData.BSType = BSType.Buy;
                                    }
                                    SetFlatReversePriceByTradePreference(orderData, symbol, "FLAT");
                                    orderData.SymbolType = pos.SymbolType;
                                    orderData.ExtCommands = "CancelCloseWorking=2";
                                    orderData.OrderQty = Math.Abs(pos.Quantity);

                                    NewOrder(orderData);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] {nameof(TCoreOrderService)} _tradeApi.CloseNetPosition Error {ex.Message}");
            }

            _logManager.Error($"[{_shortID}] {nameof(TCoreOrderService)} _tradeApi.CloseNetPosition End");
        }

        /// <summary>
        /// 淨平倉單筆數量試算(以百分比)
        /// </summary>
        /// <param name="brokerID"></param>
        /// <param name="account"></param>
        /// <param name="symbol"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public int QtyOfCloseNetPositionByPercent(string brokerID, string account, string symbol, decimal percent, Position pos = null)
        {
            int qty = 0;
            if (pos == null)
            {
                var market = symbol.Split('.')[2];
                var key = string.Format(PuzzleConstant.AccountKeyFormat, market, brokerID, account);
                _PositionLock.AcquireReaderLock(-1);
                Dictionary<string, Position> positions;
                try
                {
                    positions = _positions[key];
                }
                finally
                {
                    _PositionLock.ReleaseReaderLock();
                }
                foreach (var tar in positions.Values)
                {
                    if (tar == null)
                    {
                        continue;
                    }
                    if (tar.Symbol != symbol)
                    {
                        continue;
                    }
                    pos = tar;
                    break;
                }
            }
            if (pos == null)
            {
                return qty;
            }
            if (pos.SymbolType == SymbolType.StockTheDouble)
            {
                if (_T0Stock.Count == 0)
                {
                    using (StreamReader sr = new StreamReader(I4Framework.Prop.AppManagerPath + @"TCoreRelease\ComShared\T+0.txt"))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            string varifySymbol = "TC.S." + line;
                            _T0Stock.Add(varifySymbol, varifySymbol);
                        }
                        sr.Dispose();
                    }
                }

                int subqty = 0;
                if (_T0Stock.ContainsKey(symbol))
                {
                    subqty = pos.Quantity;
                    qty = (int)Math.Round(percent * Math.Abs(pos.Quantity), 0, MidpointRounding.AwayFromZero);
                }
                else if (pos.BSType == BSType.Sell)
                {
                    subqty = pos.YdShortQty;
                    qty = (int)Math.Round(percent * Math.Abs(pos.YdShortQty), 0, MidpointRounding.AwayFromZero);
                }
                else if (pos.BSType == BSType.Buy)
                {
                    subqty = pos.YdLongQty;
                    qty = (int)Math.Round(percent * Math.Abs(pos.YdLongQty), 0, MidpointRounding.AwayFromZero);
                }

                int unit = 1;
                if (pos.BSType == BSType.Sell)
                {
                    if (!Utility.IsNullOrEmpty(Util.GetInstrumentInfo(symbol).BUnit))
                    {
                        int.TryParse(Util.GetInstrumentInfo(symbol).BUnit, out unit);
                    }
                }
                else if (pos.BSType == BSType.Buy)
                {
                    if (!Utility.IsNullOrEmpty(Util.GetInstrumentInfo(symbol).SUnit))
                    {
                        int.TryParse(Util.GetInstrumentInfo(symbol).SUnit, out unit);
                    }
                }
                if (percent == decimal.One)
                {
                    qty = (qty / unit) * unit;
                }
                else
                {
                    if (subqty < 100)
                    {
                        qty = (qty / unit) * unit;
                    }
                    else
                    {
                        qty = (qty / 100) * 100;
                    }
                }
            }
            else
            {
                qty = (int)Math.Round(percent * Math.Abs(pos.Quantity), 0, MidpointRounding.AwayFromZero);
                if (qty == 0)
                {
                    qty = 1;
                }
            }
            return qty;
        }

        /// <summary>
        /// 淨平倉(以百分比)
        /// </summary>
        /// <param name="brokerID"></param>
        /// <param name="account"></param>
        /// <param name="symbol"></param>
        /// <param name="percent"></param>
        /// <param name="orderType"></param>
        /// <param name="timeInForce"></param>
        /// <param name="objParam"></param>
        public void CloseNetPositionByPercent(string brokerID, string account, string symbol, decimal percent, Puzzle.Predefine.Enum.Services.Order.OrderType orderType = Puzzle.Predefine.Enum.Services.Order.OrderType.Undefined, Puzzle.Predefine.Enum.Services.Order.TimeInForce timeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.None, object objParam = null)
        {
#if TRACE
            _logManager.Info($"[{_shortID}] {nameof(TCoreOrderService)} _tradeApi.CloseNetPositionByPercent Start {brokerID},{account},{symbol},{percent}");
#endif

            try
            {
                var market = symbol.Split('.')[2];
                var accountKey = string.Format("{0}-{1}", brokerID, account);
                List<string> AccountTypeKeys = new List<string>();
                if (_accounts.ContainsKey(accountKey))
                {
                    if (_accounts[accountKey].AccountGroupType == AccountGroupType.Group)
                    {
                        foreach (SubAccount subAccount in _accounts[accountKey].SubAccounts)
                        {
                            string key = string.Format(PuzzleConstant.AccountKeyFormat, market, subAccount.BrokerId, subAccount.AccountId);
                            AccountTypeKeys.Add(key);
                        }
                    }
                    else
                    {
                        string key = string.Format(PuzzleConstant.AccountKeyFormat, market, brokerID, account);
                        AccountTypeKeys.Add(key);
                    }

                    foreach (string key in AccountTypeKeys)
                    {
                        _PositionLock.AcquireReaderLock(-1);
                        if (_positions.ContainsKey(key) == false)
                        {
                            _PositionLock.ReleaseReaderLock();
                            continue;
                        }
                        Dictionary<string, Position> accountPositions = _positions[key];
                        _PositionLock.ReleaseReaderLock();

                        foreach (var pos in accountPositions.Values)
                        {
                            if (pos != null)
                            {
                                if (pos.Symbol == symbol)
                                {
                                    OrderData orderData = new OrderData();
                                    try
                                    {
                                        JObject joItemParam = JsonConvert.DeserializeObject(objParam.ToString()) as JObject;
                                        if (joItemParam["UserKey3"] != null)
                                        {
                                            orderData.UserKey3 = joItemParam["UserKey3"].ToString();
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Trace.WriteLine(e.Message + Environment.NewLine + e.StackTrace);
                                    }

                                    orderData.AccountId = pos.AccountID;
                                    orderData.BrokerId = pos.BrokerID;
                                    orderData.BSType = pos.BSType == BSType.Buy ? BSType.Sell : BSType.Buy;

                                    orderData.Exchange = pos.Exchange;
                                    orderData.Symbol = pos.Symbol;
                                    orderData.OrderAction = Puzzle.Predefine.Enum.Services.Order.OrderAction.NewOrder;

                                    if (orderType == Puzzle.Predefine.Enum.Services.Order.OrderType.Undefined ||
                                        timeInForce == Puzzle.Predefine.Enum.Services.Order.TimeInForce.None)
                                    {
                                        orderData.OrderType = Puzzle.Predefine.Enum.Services.Order.OrderType.LIMIT;
                                        orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                        string[] otm = _tradeApi.GetOrderTypeMatrix(orderData.BrokerId, orderData.AccountId, orderData.Symbol, (int)0).ToUpper().Split(';');
                                        foreach (string otmstr in otm)
                                        {
                                            if (otmstr.IndexOf("LIMIT") != -1)
                                            {
                                                if (otmstr.IndexOf("ROD") != -1)
                                                {
                                                    orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                                    break;
                                                }
                                                else if (otmstr.IndexOf("IOC") != -1)
                                                {
                                                    orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                                                    break;
                                                }
                                                else if (otmstr.IndexOf("FOK") != -1)
                                                {
                                                    orderData.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                                                    break;
                                                }
                                                else
                                                {
                                                    break;
                                                }

                                            }
                                        }
                                    }
                                    else
                                    {
                                        orderData.OrderType = orderType;
                                        orderData.TimeInForce = timeInForce;
                                    }

                                    SetFlatReversePriceByTradePreference(orderData, symbol, "FLAT");

                                    orderData.OpenClose = Puzzle.Predefine.Domains.Services.Order.OpenCloseType.Auto;
                                    if (GetNoMktTransByOrderMatrix(orderData) == false)
                                    {
                                        break;
                                    }
                                    if (pos.Quantity == 0)
                                    {
                                        break;
                                    }
                                    if (pos.Covered > 0)
                                    {
                                        orderData.OpenClose = Puzzle.Predefine.Domains.Services.Order.OpenCloseType.CoveredCall;
                                    }
                                    orderData.SymbolType = pos.SymbolType;
                                    orderData.ExtCommands = "CancelCloseWorking=2";
                                    orderData.OrderQty = QtyOfCloseNetPositionByPercent(pos.BrokerID, pos.AccountID, symbol, percent, null);
                                    if (orderData.OrderQty == 0)
                                    {
                                        break;
                                    }
                                    NewOrder(orderData);
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error($"[{_shortID}] {nameof(TCoreOrderService)} _tradeApi.CloseNetPositionByPercent Error {ex.Message}");
            }

            _logManager.Error($"[{_shortID}] {nameof(TCoreOrderService)} _tradeApi.CloseNetPositionByPercent End");
        }

    }
}
