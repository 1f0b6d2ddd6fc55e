/*
 * Computes the account's excess equity, floating profit/loss and a margin level percentage from
 * the shared margin tables in MainControl, and writes them to an EquityData object that the
 * control binds to. The constructor sets that DataContext and registers for the
 * "OptionSheets_UpdateMarginData" message group, and each such message triggers a full recompute
 * in OnFrameworkMessageEx. Int64.MinValue is the "no value" marker throughout, and EquityData
 * renders it as "-". When the trading account has a group entry, the figures of the listed members
 * are summed; otherwise the account's own margin entry is read. Exceptions are logged instead of
 * propagated.
 */
namespace OptionSheets
{
    using I4Framework;
    using static I4Framework.Define;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Equity.xaml 的互動邏輯
    /// </summary>
    public partial class Equity : UserControl
    {
        /// <summary>
        /// This is bound as the DataContext, so every computed result reaches the UI through the
        /// change notifications of this object.
        /// </summary>
        EquityData equityData = new EquityData();
        public Equity()
        {
            InitializeComponent();
            this.DataContext = equityData;

            // Registers this control for the message group tested in OnFrameworkMessageEx;
            // messages of any other group fall through that test untouched.
            Func.RegisterMessage(this, "OptionSheets_UpdateMarginData", false);
        }

        /// <summary>
        /// 監聽功能端發送到AP端的信息
        /// </summary>
        /// <param name="sender">消息發送者</param>
        /// <param name="MsgType">消息類型</param>
        /// <param name="MsgData">消息內容</param>
        /// <param name="Group">消息組別</param>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Group.ToString() throws on a null Group, and the catch below then logs it.
                if (Group.ToString() == "OptionSheets_UpdateMarginData")
                {
                    // With no trading account selected, all three figures are reset to the
                    // Int64.MinValue marker so the view shows "-".
                    if (MainControl.m_trade_account == null)
                    {
                        equityData.ExcessEquity = Int64.MinValue;
                        equityData.OpenTradeEquity = Int64.MinValue;
                        equityData.Risk = Int64.MinValue;
                    }
                    else
                    {
                        #region 算出擁有Excess Liquidity & Floating Profit/Loss & Margin Level Setting (起始)

                        #region 算出幣值種類
                        // Counts margin entries whose key is "BrokerID-Account" or begins with it and "-". More
                        // than one means the entries are split per currency, and lookups then use
                        // only the base-currency entry.
                        var accountCurrencyCount = 0;
                        // Iterates over a copied key list. Matching is textual: for BrokerID "B"
                        // and Account "A", the keys "B-A" and "B-A-USD" both count, but "B-AX"
                        // does not.
                        foreach (var key in MainControl.dict_accountMargin.Keys.ToList())
                        {
                            if (key == MainControl.m_trade_account.BrokerID + "-" + MainControl.m_trade_account.Account || key.StartsWith(MainControl.m_trade_account.BrokerID + "-" + MainControl.m_trade_account.Account + "-"))
                            {
                                accountCurrencyCount++;
                            }
                        }
                        #endregion

                        // A group account lists its members in accountGroupDetail under the same
                        // "BrokerID-Account" key. If that entry exists, each member's margin entry
                        // is summed; otherwise the else branch reads the account's own entry.
                        if (MainControl.accountGroupDetail.ContainsKey(MainControl.m_trade_account.BrokerID + "-" + MainControl.m_trade_account.Account))
                        {
                            // The accumulators start at the marker. The first real value replaces
                            // the marker and later values add to it, so a group whose members all
                            // lack a field keeps the marker instead of reporting 0.
                            decimal nExcessEquity = Int64.MinValue;
                            decimal nOpenTradeEquity = Int64.MinValue;
                            Int64 nCurrMargin = Int64.MinValue;
                            Int64 nDynamicEquity = Int64.MinValue;

                            foreach (var detail in MainControl.accountGroupDetail[MainControl.m_trade_account.BrokerID + "-" + MainControl.m_trade_account.Account])
                            {
                                // Each detail string is split on ':' and its first two parts form
                                // the key, so "B:A2" gives "B-A2". A string with no colon makes
                                // arrangement[1] throw, which ends the whole update in the catch
                                // block.
                                var arrangement = detail.Split(':');
                                var key = arrangement[0] + "-" + arrangement[1];
                                // With several currency entries, the base-currency entry is always
                                // used. Otherwise the plain key is preferred, and the currency
                                // suffix is added only when the plain key is missing.
                                if (accountCurrencyCount > 1)
                                {
                                    key += "-" + Common.base_currency;
                                }
                                else
                                {
                                    if (false == MainControl.dict_accountMargin.ContainsKey(key))
                                    {
                                        key += "-" + Common.base_currency;

                                    }
                                }
                                // Members with no margin entry under the chosen key are skipped
                                // and add nothing to any sum.
                                if (MainControl.dict_accountMargin.ContainsKey(key))
                                {
                                    decimal nTryExcessEquity = Int64.MinValue;
                                    string ItemName_TryExcessEquity = "TryExcessEquity";
                                    // Item values arrive as strings scaled by one million. An
                                    // empty string and the text of Int64.MinValue both mean "no
                                    // value". For "12500000000" the result is 12500.
                                    String szValue = MainControl.dict_accountMargin[key].GetItemData(ItemName_TryExcessEquity);
                                    if (szValue != "")
                                    {
                                        if (szValue != Int64.MinValue.ToString())
                                        {
                                            // If the text does not parse, TryParse sets the out
                                            // value to 0, so an unparsable string counts as zero
                                            // rather than as missing.
                                            decimal.TryParse(szValue, out nTryExcessEquity);
                                            nTryExcessEquity = nTryExcessEquity / 1000000;
                                        }
                                        else
                                        {
                                            nTryExcessEquity = Int64.MinValue;
                                        }
                                    }
                                    else
                                    {
                                        nTryExcessEquity = Int64.MinValue;
                                    }


                                    decimal nOpenTradeEquity2 = Int64.MinValue;
                                    string ItemName_OpenTradeEquity2 = "FloatProfitByDate";
                                    szValue = MainControl.dict_accountMargin[key].GetItemData(ItemName_OpenTradeEquity2);
                                    if (szValue != "")
                                    {
                                        if (szValue != Int64.MinValue.ToString())
                                        {
                                            decimal.TryParse(szValue, out nOpenTradeEquity2);
                                            nOpenTradeEquity2 = nOpenTradeEquity2 / 1000000;
                                        }
                                        else
                                        {
                                            nOpenTradeEquity2 = Int64.MinValue;
                                        }
                                    }
                                    else
                                    {
                                        nOpenTradeEquity2 = Int64.MinValue;
                                    }
                                    // Current margin comes from a raw Int64 property rather than
                                    // from GetItemData, and it stays unscaled until the risk
                                    // calculation.
                                    Int64 nCurrMargin2 = MainControl.dict_accountMargin[key].CurrMargin;
                                    Int64 nDynamicEquity2 = Int64.MinValue;
                                    string ItemName_DynamicEquity2 = "DynamicEquity";
                                    szValue = MainControl.dict_accountMargin[key].GetItemData(ItemName_DynamicEquity2);
                                    if (szValue != "")
                                    {
                                        if (szValue != Int64.MinValue.ToString())
                                        {
                                            // Dynamic equity also stays unscaled here. The raw
                                            // integers are summed first and divided by one million
                                            // only when the ratio is computed.
                                            Int64.TryParse(szValue, out nDynamicEquity2);
                                        }
                                        else
                                        {
                                            nDynamicEquity2 = Int64.MinValue;                                            
                                        }
                                    }
                                    else
                                    {
                                        nDynamicEquity2 = Int64.MinValue;
                                    }

                                    if (nTryExcessEquity != Int64.MinValue)
                                    {
                                        if (nExcessEquity == Int64.MinValue)
                                        {
                                            nExcessEquity = nTryExcessEquity;
                                        }
                                        else
                                        {
                                            nExcessEquity = nExcessEquity + nTryExcessEquity;
                                        }
                                    }
                                    if (nOpenTradeEquity2 != Int64.MinValue)
                                    {
                                        if (nOpenTradeEquity == Int64.MinValue)
                                        {
                                            nOpenTradeEquity = nOpenTradeEquity2;
                                        }
                                        else
                                        {
                                            nOpenTradeEquity = nOpenTradeEquity + nOpenTradeEquity2;
                                        }
                                    }
                                    if(nCurrMargin2 != Int64.MinValue)
                                    {
                                        if(nCurrMargin == Int64.MinValue)
                                        {
                                            nCurrMargin = nCurrMargin2;
                                        }
                                        else
                                        {
                                            nCurrMargin = nCurrMargin + nCurrMargin2;
                                        }
                                    }
                                    if(nDynamicEquity2 != Int64.MinValue)
                                    {
                                        if(nDynamicEquity == Int64.MinValue)
                                        {
                                            nDynamicEquity = nDynamicEquity2;
                                        }
                                        else
                                        {
                                            nDynamicEquity = nDynamicEquity + nDynamicEquity2;
                                        }
                                    }
                                }
                            }
                            // Both figures are written even when they still hold the marker, which
                            // replaces any earlier figure with "-".
                            equityData.ExcessEquity = nExcessEquity;
                            equityData.OpenTradeEquity = nOpenTradeEquity;
                            // The margin level needs both sums. If either one stayed at the
                            // marker, Risk falls back to the marker.
                            if (nCurrMargin != Int64.MinValue && nDynamicEquity != Int64.MinValue)
                            {
                                decimal _nCurrMargin = nCurrMargin;
                                decimal _nDynamicEquity = nDynamicEquity;
                                _nCurrMargin = _nCurrMargin / 1000000;
                                _nDynamicEquity = _nDynamicEquity / 1000000;
                                decimal nRisk;
                                nRisk = 0;
                                // The "MarginLevelCal" global setting, which defaults to "1",
                                // picks the ratio direction: "1" gives margin divided by equity,
                                // and any other value gives equity divided by margin. A zero
                                // divisor yields the marker instead of a DivideByZeroException.
                                if (Func.GetAppGlobalPermanentData("MarginLevelCal", "1", false) == "1")
                                {
                                    if (_nDynamicEquity == 0)
                                    {
                                        nRisk = Int64.MinValue;
                                    }
                                    else
                                    {
                                        // The ratio is rounded to four places and then multiplied
                                        // by 100, which gives a percentage with two decimals. For
                                        // example, margin 30000 and equity 120000 give 0.25, which
                                        // becomes 25.00.
                                        nRisk = Math.Round(_nCurrMargin / _nDynamicEquity, 4)*100;
                                    }
                                }
                                else
                                {
                                    if (_nCurrMargin == 0)
                                    {
                                        nRisk = Int64.MinValue;
                                    }
                                    else
                                    {
                                        nRisk = Math.Round(_nDynamicEquity / _nCurrMargin, 4) * 100;
                                    }
                                }
                                equityData.Risk = nRisk;
                            }
                            else
                            {
                                equityData.Risk = Int64.MinValue;
                            }
                        }
                        else
                        {
                            // For an account without a group entry, the same key selection is
                            // applied to the account's own key.
                            var key = MainControl.m_trade_account.BrokerID + "-" + MainControl.m_trade_account.Account;
                            if (accountCurrencyCount > 1)
                            {
                                key = key + "-" + Common.base_currency;
                            }
                            else
                            {
                                if (false == MainControl.dict_accountMargin.ContainsKey(key))
                                {
                                    key += "-" + Common.base_currency;
                                }
                            }
                            if (MainControl.dict_accountMargin.ContainsKey(key))
                            {
                                decimal nTryExcessEquity = Int64.MinValue;
                                string ItemName_TryExcessEquity = "TryExcessEquity";
                                String szValue = MainControl.dict_accountMargin[key].GetItemData(ItemName_TryExcessEquity);
                                if (szValue != "")
                                {
                                    if (szValue != Int64.MinValue.ToString())
                                    {
                                        decimal.TryParse(szValue, out nTryExcessEquity);
                                        nTryExcessEquity = nTryExcessEquity / 1000000;
                                    }
                                    else
                                    {
                                        nTryExcessEquity = Int64.MinValue;
                                    }
                                }
                                else
                                {
                                    nTryExcessEquity = Int64.MinValue;
                                }
                                // Here each figure is stored as soon as it is read, so
                                // ExcessEquity is already updated before OpenTradeEquity and Risk
                                // are computed.
                                equityData.ExcessEquity = nTryExcessEquity;


                                decimal nOpenTradeEquity = Int64.MinValue;
                                string ItemName_OpenTradeEquity = "FloatProfitByDate";
                                szValue = MainControl.dict_accountMargin[key].GetItemData(ItemName_OpenTradeEquity);
                                if (szValue != "")
                                {
                                    if (szValue != Int64.MinValue.ToString())
                                    {
                                        decimal.TryParse(szValue, out nOpenTradeEquity);
                                        nOpenTradeEquity = nOpenTradeEquity / 1000000;
                                    }
                                    else
                                    {
                                        nOpenTradeEquity = Int64.MinValue;
                                    }
                                }
                                else
                                {
                                    nOpenTradeEquity = Int64.MinValue;
                                }
                                equityData.OpenTradeEquity = nOpenTradeEquity;
                                // This is the same unscaled raw margin as in the group branch,
                                // read directly from the entry.
                                Int64 nCurrMargin = MainControl.dict_accountMargin[key].CurrMargin;
                                Int64 nDynamicEquity = Int64.MinValue;
                                string ItemName_DynamicEquity = "DynamicEquity";
                                szValue = MainControl.dict_accountMargin[key].GetItemData(ItemName_DynamicEquity);
                                if (szValue != "")
                                {
                                    if (szValue != Int64.MinValue.ToString())
                                    {
                                        Int64.TryParse(szValue, out nDynamicEquity);
                                    }
                                    else
                                    {
                                        nDynamicEquity = Int64.MinValue;
                                    }
                                }
                                else
                                {
                                    nDynamicEquity = Int64.MinValue;
                                }
                                if (nCurrMargin != Int64.MinValue && nDynamicEquity != Int64.MinValue)
                                {

                                    decimal _nCurrMargin = nCurrMargin;
                                    decimal _nDynamicEquity = nDynamicEquity;
                                    _nCurrMargin = _nCurrMargin / 1000000;
                                    _nDynamicEquity = _nDynamicEquity / 1000000;
                                    decimal nRisk;
                                    nRisk = 0;
                                    // Risk is assigned inside each case here, but the outcomes
                                    // match the group branch: the marker on a zero divisor,
                                    // otherwise the rounded ratio times 100.
                                    if (Func.GetAppGlobalPermanentData("MarginLevelCal", "1", false) == "1")
                                    {
                                        if (_nDynamicEquity == 0)
                                        {
                                            equityData.Risk = Int64.MinValue;
                                        }
                                        else
                                        {
                                            nRisk = Math.Round(_nCurrMargin / _nDynamicEquity, 4) * 100;
                                            equityData.Risk = nRisk;
                                        }
                                    }
                                    else
                                    {
                                        if (_nCurrMargin == 0)
                                        {
                                            equityData.Risk = Int64.MinValue;
                                        }
                                        else
                                        {
                                            nRisk = Math.Round(_nDynamicEquity / _nCurrMargin, 4) * 100;
                                            equityData.Risk = nRisk;

                                        }
                                    }
                                }
                                else
                                {
                                    equityData.Risk = Int64.MinValue;
                                }
                            }
                            else
                            {
                                // When the margin entry is missing under both key forms, all three
                                // figures revert to the marker.
                                equityData.ExcessEquity = Int64.MinValue;
                                equityData.OpenTradeEquity = Int64.MinValue;
                                equityData.Risk = Int64.MinValue;
                            }
                        }
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed group detail string, is logged at debug
                // level. Values already assigned to equityData before the exception are kept.
                Func.SystemLogger(LogStatus.DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
