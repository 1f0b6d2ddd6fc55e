/*
 * Holds the option sheet's shared static state and keeps each expiry month's at-the-money keys and
 * the implied volatilities shown for them up to date. The static fields are reachable through the
 * MainControl type from any instance. UpdateMonthATM runs only when the vertical layout is on. It
 * takes one or two strike prices and, when no month is given, moves each one onto the nearest
 * listed strike of every month in list_month. It then rebuilds that month's four call and put keys
 * in dic_Month2ATM and calls UpdateMonthIV when the first key has changed. UpdateMonthIV copies
 * the IVs for those keys and the price ratio into every row object that dic_Month2DGFV lists for
 * the month. FindVisualChildNamed is a separate helper that searches a WPF visual tree for a named
 * element of a given type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using Xceed.Wpf.Toolkit;
using I4Framework;
using FastOrderBox;
namespace OptionSheets
{
    public partial class MainControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// A static reference to a MainControl, null until something assigns it, so static code can
        /// reach an instance.
        /// </summary>
        public static MainControl self = null;
        public static int productType = 0;

        #region TradeAPI&QuoteAPI

        /// <summary>
        /// Both API handles start null, and code that uses them must run after they are assigned.
        /// </summary>
        public static TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI = null;
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null;
        #endregion
        //交易帳號
        public static TCTradeWrapperAPILib.ADIAccount m_trade_account = null;
        //帳號資訊
        public static ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount> accountMap = new ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount>();
        //account2position
        public static ConcurrentDictionary<string, Dictionary<string, TCTradeWrapperAPILib.ADIPosition>> dict_account_position = new ConcurrentDictionary<string, Dictionary<string, TCTradeWrapperAPILib.ADIPosition>>();

        /// <summary>
        /// Report data is held two ways: looked up by string key in the dictionary, and kept in
        /// order in the list.
        /// </summary>
        public static Dictionary<string, ReportData> dict_reportData = new Dictionary<string, ReportData>();
        public static List<ReportData> list_all_report = new List<ReportData>();

        //報價表格刷新
        public static Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport> reportMap = new Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>();

        //key：account code，value：帳戶名稱
        public static Dictionary<string, string> dict_accountName = new Dictionary<string, string>();
        //帳戶資訊歸併
        public static ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount> accountGroupMap = new ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount>();
        public static ConcurrentDictionary<string, List<string>> accountGroupDetail = new ConcurrentDictionary<string, List<string>>();

        //帳戶保證金
        public static Dictionary<string, TCTradeWrapperAPILib.ADIMargin> dict_accountMargin = new Dictionary<string, TCTradeWrapperAPILib.ADIMargin>();
        //QA面板的刷新
        public static Dictionary<string, ObservableCollection<QuoteTableData>> dict_quoteTableDatas = new Dictionary<string, ObservableCollection<QuoteTableData>>();
        //垂直詢價的刷新
        public static Dictionary<string, Dictionary<string, ObservableCollection<QuoteTableVerticalData>>> dict_quoteTableVerticalDatas = new Dictionary<string, Dictionary<string, ObservableCollection<QuoteTableVerticalData>>>();

        //快速下單
        public static Dictionary<string, FastOrderBox.FastOrderBoxMainWindow> dict_orderWin = new Dictionary<string, FastOrderBox.FastOrderBoxMainWindow>();

        //希臘值小數點位數控制
        public static int frac_Delta = 4;
        public static int frac_Gamma = 4;
        public static int frac_Theta = 4;
        public static int frac_Vega = 4;
        public static int frac_Rho = 4;
        public static int frac_IV = 2;

        //快捷键功能
        public static Dictionary<string, UserControlQuoteTable> dict_quoteTable = new Dictionary<string, UserControlQuoteTable>();
        /// <summary>
        /// Two separate lists of symbol strings, one for the buy side and one for the sell side,
        /// both empty at start.
        /// </summary>
        public static List<string> list_buy_symbol = new List<string>();
        public static List<string> list_sell_symbol = new List<string>();
        public static Dictionary<string, string> dict_month_enddate = new Dictionary<string, string>();
        public static Dictionary<string, decimal> dict_pointValue = new Dictionary<string, decimal>();
        /// <summary>
        /// A process-wide flag that starts false and is shared by every MainControl instance.
        /// </summary>
        public static bool inInputFocus = false;
        public static int BrokerMode = 0;
        public static int ShowBidAskVolume = 0;
        /// <summary>
        /// Maps a month string to an integer index. It starts empty and is not filled by the code
        /// here.
        /// </summary>
        public static Dictionary<string, int> dict_month_atm_index = new Dictionary<string, int>();

        /// <summary>
        /// A WPF KeyConverter, which can turn key names held in the HotKey strings below into Key
        /// values.
        /// </summary>
        public static KeyConverter keyConverter = new KeyConverter();
        public static string HotKey_ChangeProduct = "";
        public static string HotKey_ChangeQuoteToRightOne = "";
        public static string HotKey_ChangeQuoteToLeftOne = "";
        public static string HotKey_MoveCell = "";
        public static string HotKey_MoveOuterCell = "";
        public static string HotKey_SelectMultiQuoteCell = "";
        public static string HotKey_CancelSelectCell = "";
        public static string HotKey_ChangeOrderQty = "";
        public static string HotKey_ChangePriceType = "";
        public static string HotKey_ChangeOrderTick = "";
        public static string HotKey_ShowBidAskVolume = "";
        public static string HotKey_ChangeBrokerMode = "";
        public static string HotKey_NewOrder = "";
        public static string HotKey_CancelAllOrder = "";
        public static string HotKey_CancelBuyOrder = "";
        public static string HotKey_CancelSellOrder = "";
        public static string HotKey_ChangeToFiveOrder = "";

        /// <summary>
        /// Hot-key strings for the five-level order mode. Like the ones above, they start empty
        /// until set.
        /// </summary>
        public static string HotKey_FiveBuy = "";
        public static string HotKey_FiveSell = "";
        public static string HotKey_FiveMarketBuy = "";
        public static string HotKey_FiveMarketSell = "";
        public static string HotKey_FiveCancelAllOrder = "";
        public static string HotKey_FiveCancelBuyOrder = "";
        public static string HotKey_FiveCancelSellOrder = "";
        public static string HotKey_FiveChangeQuote1 = "";
        public static string HotKey_FiveChangeQuote2 = "";

        /// <summary>
        /// Read once, when the type is first initialised, from the app property
        /// "OptionSheet_isVertical" with default "0". UpdateMonthATM and UpdateMonthIV compare it
        /// as a string and do nothing while it equals "0", so changing the property later has no
        /// effect on these methods.
        /// </summary>
        public static string isVertical = Func.GetAppCommonProperty("OptionSheet_isVertical", "0").ToString();

        /// <summary>
        /// list_month is the set of months that UpdateMonthATM walks when it is called without a
        /// month.
        /// </summary>
        public static List<decimal> list_strike = new List<decimal>();
        public static List<string> list_month = new List<string>();
        public static Dictionary<string, string> dict_month_strike_productType = new Dictionary<string, string>();
        public static string m_SetPRIADJ = "";
        /// <summary>
        /// Maps a strike as a decimal to the text used in contract keys. UpdateMonthATM prefers
        /// this text over decimal.ToString(), which keeps trailing zeros (100.0m gives "100.0"), so
        /// the built keys match the text stored here.
        /// </summary>
        public static Dictionary<decimal, string> strike_strikePrice_map = new Dictionary<decimal, string>();

        /// <summary>
        /// One foreground and one background colour converter instance, shared by all MainControl
        /// instances.
        /// </summary>
        private static OptionSheets.Converter.ForegroundColorConverter fgConverter = new OptionSheets.Converter.ForegroundColorConverter();
        private static OptionSheets.Converter.BackgroundColorConverter bgConverter = new OptionSheets.Converter.BackgroundColorConverter();
        private static Worker_OnExecutionReport worker_report = null;

        /// <summary>
        /// Fixed sets of integer codes. They overlap: 4 and 6 are in the first two sets, 13 to 16
        /// are in the first and fourth, the seventh and eighth sets are each inside the third, and
        /// the ninth is inside the fourth. A single code can therefore match several sets.
        /// </summary>
        public static int[] list_execType1 = new int[] { 0, 1, 2, 4, 6, 11, 13, 14, 15, 16, 23 };
        public static int[] list_execType2 = new int[] { 3, 4, 5, 6, 7 };
        public static int[] list_execType3 = new int[] { 8, 9, 10, 12, 18 };
        public static int[] list_execType4 = new int[] { 13, 14, 15, 16, 20 };
        public static int[] list_execType7 = new int[] { 8, 9 };
        public static int[] list_execType8 = new int[] { 10, 12, 18 };
        public static int[] list_execType9 = new int[] { 20 };
        public static int[] list_canNotCancel = new int[] { 3, 5, 7, 8, 10, 11, 12, 15, 18, 21, 22 };

        /// <summary>
        /// Like worker_report, this worker field starts null and is private to the class.
        /// </summary>
        private static Worker_OnAccountUpdate worker_OnAccountUpdate = null;

        /// <summary>
        /// Greek values stored as long, one entry per string key. The string-valued dictionaries
        /// further down hold text forms alongside them.
        /// </summary>
        public static Dictionary<string, long> dict_delta_long = new Dictionary<string, long>();
        public static Dictionary<string, long> dict_gamma_long = new Dictionary<string, long>();
        public static Dictionary<string, long> dict_theta_long = new Dictionary<string, long>();
        public static Dictionary<string, long> dict_vega_long = new Dictionary<string, long>();
        public static Dictionary<string, string> dict_iv30 = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_iv60 = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_iv90 = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_hv10 = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_hv20 = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_hv30 = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_hv60 = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_mid = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_BIVChange = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_SIVChange = new Dictionary<string, string>();
        /// <summary>
        /// These hold a list of strings per key rather than a single value, so each key can carry
        /// several entries.
        /// </summary>
        public static Dictionary<string, List<string>> dict_bid = new Dictionary<string, List<string>>();
        public static Dictionary<string, List<string>> dict_ask = new Dictionary<string, List<string>>();
        public static Dictionary<string, List<string>> dict_bidVolume = new Dictionary<string, List<string>>();
        public static Dictionary<string, List<string>> dict_askVolume = new Dictionary<string, List<string>>();
        public static Dictionary<string, List<string>> dict_biv = new Dictionary<string, List<string>>();
        public static Dictionary<string, List<string>> dict_siv = new Dictionary<string, List<string>>();
        public static Dictionary<string, string> dict_change = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_tradingPrice = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_tradingPriceChange = new Dictionary<string, string>();
        /// <summary>
        /// Prices held as long per key, separate from the string price dictionaries above.
        /// </summary>
        public static Dictionary<string, long> dict_tradingPrice_long = new Dictionary<string, long>();
        public static Dictionary<string, long> dict_settlementPrice_long = new Dictionary<string, long>();
        public static Dictionary<string, long> dict_upperLimitPrice_long = new Dictionary<string, long>();
        public static Dictionary<string, long> dict_lowerLimitPrice_long = new Dictionary<string, long>();
        public static Dictionary<string, long> dict_referencePrice_long = new Dictionary<string, long>();
        public static Dictionary<string, string> dict_high = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_low = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_tradeVolume = new Dictionary<string, string>();
        /// <summary>
        /// The _color dictionaries store an int per key next to the matching value dictionary. The
        /// meaning of each int is not defined here.
        /// </summary>
        public static Dictionary<string, int> dict_tradingPriceChange_color = new Dictionary<string, int>();
        public static Dictionary<string, int> dict_high_color = new Dictionary<string, int>();
        public static Dictionary<string, int> dict_low_color = new Dictionary<string, int>();
        public static Dictionary<string, string> dict_delta = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_gamma = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_theta = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_vega = new Dictionary<string, string>();
        public static Dictionary<string, int> dict_delta_color = new Dictionary<string, int>();
        public static Dictionary<string, int> dict_gamma_color = new Dictionary<string, int>();
        public static Dictionary<string, int> dict_theta_color = new Dictionary<string, int>();
        public static Dictionary<string, int> dict_vega_color = new Dictionary<string, int>();
        /// <summary>
        /// dict_iv and dict_reset_iv both map a key to a decimal IV value, unlike the string-valued
        /// IV dictionaries above.
        /// </summary>
        public static Dictionary<string, decimal> dict_iv = new Dictionary<string, decimal>();
        public static Dictionary<string, int> dict_tradQuantity = new Dictionary<string, int>();
        public static Dictionary<string, string> dict_timeValueBuy = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_timeValueSell = new Dictionary<string, string>();
        public static Dictionary<string, decimal> dict_reset_iv = new Dictionary<string, decimal>();

        /// <summary>
        /// Rebuilds the ATM key list for one month, or for every month in list_month when month is
        /// empty. When a month is given, strikePrice and strikePrice2 are used as passed. When none
        /// is given, each strike is first moved onto that month's strike list. UpdateMonthIV is
        /// called only when the first key changes. Any exception is logged, and the method returns
        /// normally.
        /// </summary>
        private void UpdateMonthATM(decimal strikePrice, decimal strikePrice2 = 0, decimal UnderlyingTradingPrice = 0, string month = "")
        {
            try
            {

                // The ATM bookkeeping only serves the vertical layout, so nothing is touched in
                // any other layout.
                if (MainControl.isVertical == "0")
                {
                    return;
                }

                // An empty month means every month is recalculated from the same given strikes.
                if (month == "")
                {
                    // The given strikes are kept here because the snapping below overwrites
                    // strikePrice and strikePrice2 for each month.
                    decimal givenStrike = strikePrice;
                    decimal givenStrike2 = strikePrice2;
                    foreach (var i in list_month)
                    {
                        // Restoring the given strikes stops one month's snapped value from leaking
                        // into the next month's search.
                        strikePrice = givenStrike;
                        strikePrice2 = givenStrike2;
                        // The old first key (call at the first strike) is saved before clearing,
                        // so the method can tell afterwards whether the ATM really moved.
                        string oldATM = "";
                        if (dic_Month2ATM.ContainsKey(i))
                        {
                            if (dic_Month2ATM[i].Count > 0)
                            {
                                oldATM = dic_Month2ATM[i][0];
                            }
                            dic_Month2ATM[i].Clear();
                        }
                        // A month seen for the first time gets a new empty list, so the four adds
                        // below always have a target.
                        if (!dic_Month2ATM.ContainsKey(i))
                        {
                            dic_Month2ATM[i] = new List<string>();
                        }

                        //获取临近合约
                        if (dict_month_strke.ContainsKey(i))
                        {
                            // When the strike is not listed for this month, the search treats the
                            // list as ascending and picks the lower neighbour. Below the first
                            // entry it takes the first, and above the last it takes the last.
                            // Example with strikes 100, 105, 110: 103 gives 100, 95 gives 100 and
                            // 120 gives 110.
                            if (!dict_month_strke[i].Contains(strikePrice))
                            {
                                for (int j = 0; j < dict_month_strke[i].Count; j++)
                                {
                                    if (j == 0 && dict_month_strke[i][j] > strikePrice)
                                    {
                                        strikePrice = dict_month_strke[i][j];
                                        break;
                                    }
                                    else if (j == dict_month_strke[i].Count - 1 && dict_month_strke[i][j] < strikePrice)
                                    {
                                        strikePrice = dict_month_strke[i][j];
                                        break;
                                    }
                                    else if (dict_month_strke[i][j] < strikePrice && dict_month_strke[i][j + 1] > strikePrice)
                                    {
                                        strikePrice = dict_month_strke[i][j];
                                        break;
                                    }
                                }
                            }

                            // The second strike is moved by the same rule, on its own, so both
                            // strikes may end up on the same listed strike, which makes the ratio
                            // below zero.
                            if (!dict_month_strke[i].Contains(strikePrice2) && !dict_month_strke[i].Contains(strikePrice2))
                            {
                                for (int j = 0; j < dict_month_strke[i].Count; j++)
                                {
                                    if (j == 0 && dict_month_strke[i][j] > strikePrice2)
                                    {
                                        strikePrice2 = dict_month_strke[i][j];
                                        break;
                                    }
                                    else if (j == dict_month_strke[i].Count - 1 && dict_month_strke[i][j] < strikePrice2)
                                    {
                                        strikePrice2 = dict_month_strke[i][j];
                                        break;
                                    }
                                    else if (dict_month_strke[i][j] < strikePrice2 && dict_month_strke[i][j + 1] > strikePrice2)
                                    {
                                        strikePrice2 = dict_month_strke[i][j];
                                        break;
                                    }
                                }
                            }

                        }

                        // Key text defaults to the decimal's own ToString() and is replaced by the
                        // mapped text when the strike is in strike_strikePrice_map.
                        string strikeIndex = strikePrice.ToString();
                        string strikeIndex2 = strikePrice2.ToString();
                        if (strike_strikePrice_map.ContainsKey(strikePrice))
                        {
                            strikeIndex = strike_strikePrice_map[strikePrice];
                        }
                        if (strike_strikePrice_map.ContainsKey(strikePrice2))
                        {
                            strikeIndex2 = strike_strikePrice_map[strikePrice2];
                        }
                        // The order is fixed: call then put at the first strike, then call then
                        // put at the second. UpdateMonthIV reads positions 0 to 3 in exactly this
                        // order. With month "M1" and strike text "100", the first key is
                        // ".M1.C.100".
                        dic_Month2ATM[i].Add("." + i + ".C." + strikeIndex);
                        dic_Month2ATM[i].Add("." + i + ".P." + strikeIndex);
                        dic_Month2ATM[i].Add("." + i + ".C." + strikeIndex2);
                        dic_Month2ATM[i].Add("." + i + ".P." + strikeIndex2);
                  
                        // This is where the underlying price sits between the two strikes. With an
                        // underlying of 103 and strikes 100 and 105, the ratio is (103 − 100) /
                        // (105 − 100) = 0.6. Equal strikes would make the denominator zero, so
                        // the ratio is then left at zero, which means no ratio is given.
                        decimal ratio = strikePrice2 != strikePrice ? (UnderlyingTradingPrice - strikePrice) / (strikePrice2 - strikePrice) : 0;
                        // The IVs are refreshed only when the first-strike call key differs from
                        // before. A change in the second strike alone does not trigger an update.
                        if (dic_Month2ATM.ContainsKey(i) && dic_Month2ATM[i].Count > 0 && oldATM != dic_Month2ATM[i][0])
                        {
                            this.UpdateMonthIV(i, ratio);
                        }
                    }
                }
                else
                {
                    // This branch does the same for one named month, but uses the strikes as
                    // passed, with no nearest-strike search.
                    string oldATM = "";
                    if (dic_Month2ATM.ContainsKey(month))
                    {
                        if (dic_Month2ATM[month].Count > 0)
                        {
                            oldATM = dic_Month2ATM[month][0];
                        }
                        dic_Month2ATM[month].Clear();
                    }
                    if (!dic_Month2ATM.ContainsKey(month))
                    {
                        dic_Month2ATM[month] = new List<string>();
                    }

                    // As in the loop, mapped strike text wins over decimal.ToString() when the map
                    // has the strike.
                    string strikeIndex = strikePrice.ToString();
                    string strikeIndex2 = strikePrice2.ToString();
                    if (strike_strikePrice_map.ContainsKey(strikePrice))
                    {
                        strikeIndex = strike_strikePrice_map[strikePrice];
                    }
                    if (strike_strikePrice_map.ContainsKey(strikePrice2))
                    {
                        strikeIndex2 = strike_strikePrice_map[strikePrice2];
                    }
                    // The same four-key order as in the loop branch, which UpdateMonthIV depends
                    // on.
                    dic_Month2ATM[month].Add("." + month + ".C." + strikeIndex);
                    dic_Month2ATM[month].Add("." + month + ".P." + strikeIndex);
                    dic_Month2ATM[month].Add("." + month + ".C." + strikeIndex2);
                    dic_Month2ATM[month].Add("." + month + ".P." + strikeIndex2);

                    // The same ratio rule as in the loop branch, including zero when the two
                    // strikes are equal.
                    decimal ratio = strikePrice2 != strikePrice ? (UnderlyingTradingPrice - strikePrice) / (strikePrice2 - strikePrice) : 0;
                    // The list always has four entries here, so reading [0] is safe, and an update
                    // happens only when the first key changed.
                    if (oldATM != dic_Month2ATM[month][0])
                    {
                        this.UpdateMonthIV(month, ratio);
                    }
                    

                }


            }
            catch (Exception e)
            {
                // Errors are logged with message and stack trace and not rethrown, so the callers
                // carry on.
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Pushes the IVs of a month's four ATM keys into every row object listed in dic_Month2DGFV
        /// for that month. It expects dic_Month2ATM[month] to hold at least four keys in the order
        /// UpdateMonthATM writes them. A key missing from dict_MonthNStrike2iv leaves that IV field
        /// unchanged. Errors are logged and swallowed.
        /// </summary>
        private void UpdateMonthIV(string month, decimal ratio=0)
        {
            try
            {
                if (MainControl.isVertical == "0")
                {
                    return;
                }

                if (dic_Month2ATM.ContainsKey(month))
                {
                    // Positions 0 to 3 are call and put at the first strike, then call and put at
                    // the second, which matches UpdateMonthATM.
                    string oldCall1 = dic_Month2ATM[month][0];
                    string oldPut1 = dic_Month2ATM[month][1];
                    string oldCall2 = dic_Month2ATM[month][2];
                    string oldPut2 = dic_Month2ATM[month][3];
                    
                    if (dic_Month2DGFV.ContainsKey(month))
                    {
                        // Each row gets the same four values, so every row shown for the month
                        // carries identical ATM IVs.
                        foreach (var i in dic_Month2DGFV[month])
                        {
                            if (dict_MonthNStrike2iv.ContainsKey(oldCall1))
                            {
                                i.m_qtvd.CallIV1 = dict_MonthNStrike2iv[oldCall1];
                            }
                            if (dict_MonthNStrike2iv.ContainsKey(oldPut1))
                            {
                                i.m_qtvd.PutIV1 = dict_MonthNStrike2iv[oldPut1];
                            }

                            if (dict_MonthNStrike2iv.ContainsKey(oldCall2))
                            {
                                i.m_qtvd.CallIV2 = dict_MonthNStrike2iv[oldCall2];
                            }
                            if (dict_MonthNStrike2iv.ContainsKey(oldPut2))
                            {
                                i.m_qtvd.PutIV2 = dict_MonthNStrike2iv[oldPut2];
                            }
                            // A zero ratio, from equal strikes or from the default argument,
                            // leaves each row's existing ratio in place instead of resetting it.
                            if (ratio != 0)
                            {
                                i.m_qtvd.ratio = ratio;
                            }
                        }
                    }

                }



            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree under obj for the first element that is of type
        /// childItem, is a FrameworkElement, and has Name equal to theName. It returns null when
        /// nothing matches or when any exception is thrown during the walk.
        /// </summary>
        private childItem FindVisualChildNamed<childItem>(DependencyObject obj, string theName)
         where childItem : DependencyObject
        {
            try
            {


                    // Children are visited in index order, and each child's whole subtree is
                    // searched before its next sibling, so the first match in that order is
                    // returned.
                    for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
                    {
                        var child = VisualTreeHelper.GetChild(obj, i);
                        // The type and the Name must both match. A child of the right type with
                        // another name is not returned but is still searched below.
                        if (child != null && child is childItem && child is FrameworkElement && ((FrameworkElement)child).Name == theName)
                        {
                            return (childItem)child;
                        }
                        else
                        {
                            // The recursion goes only as deep as the tree, and a non-null result
                            // ends the search at once.
                            childItem childOfChild = FindVisualChildNamed<childItem>(child, theName);
                            if (childOfChild != null) return childOfChild;
                        }
                    }
                

                
                return null;
            }
            catch(Exception e)
            {


                // Any failure during the walk is turned into a null result, which is the same as
                // finding nothing.
                return null;
            }
        }
 }

}
