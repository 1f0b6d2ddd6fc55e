/*
 * Part of MainControl that sets up the chart panes, tears down quote subscriptions and displayed
 * data, and queues month-change requests. InitLine applies one of two fixed layouts to the three
 * chartGrid panes (series visibility, colour, thickness, Y axes and labels), chosen by
 * iSelectType. UnSubnInit unsubscribes every name held in the four subscription lists, replaces
 * those lists with empty ones, then blanks the labels, clears the cached prices, IVs and times,
 * and removes all plotted points. VolatilityTrend_ChangeMonth pushes each request onto
 * Stack_ChangeMonthData and starts a one-shot timer. Its tick handler locks the month controls and
 * calls ChamgeMonthData to process the stacked requests.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using I4Framework;
using static I4Framework.Define;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TCoreAPI;
#endregion

namespace VolatilityTrend
{
    public partial class MainControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Configures all three panes by name ("FirstPaneViewModel", "SecondPaneViewModel",
        /// "ThirdPaneViewModel") through chartGrid. The series touched are Line1, Line2, Line4 and
        /// Volumn, and the label slots are 1 to 6. Each call sets an absolute state, so running the
        /// method again with the same iSelectType gives the same layout, apart from settings that
        /// only one branch touches.
        /// </summary>
        private void InitLine()

        {
            // Any exception from a chartGrid call ends the configuration at that call, so the
            // panes stay partly configured, and the catch below only logs it.
            try
            {
                // Only the value 1 selects this layout. Every other value, including 0 and
                // negatives, falls through to the else branch.
                if (iSelectType == 1)
                //波動圖
                {
                    // Progress bars are switched on only in this branch. The else branch never
                    // sets them, so they keep whatever state they had before.
                    chartGrid.SetProgressBarVisible("FirstPaneViewModel", true); //初始化 Visible Volumn 直方圖、Yaxis
                    chartGrid.SetProgressBarVisible("SecondPaneViewModel", true);
                    chartGrid.SetProgressBarVisible("ThirdPaneViewModel", true);
                    // Y axes are addressed by index 1 to 3. Here the third pane shows only axis 1,
                    // while the second and first panes show axes 1 and 3 and hide axis 2.
                    chartGrid.SetYaxisVisible("ThirdPaneViewModel", Visibility.Visible, 1);
                    chartGrid.SetYaxisVisible("ThirdPaneViewModel", Visibility.Collapsed, 2);
                    chartGrid.SetYaxisVisible("ThirdPaneViewModel", Visibility.Collapsed, 3);
                    chartGrid.SetYaxisVisible("SecondPaneViewModel", Visibility.Visible, 1);
                    chartGrid.SetYaxisVisible("SecondPaneViewModel", Visibility.Collapsed, 2);
                    chartGrid.SetYaxisVisible("SecondPaneViewModel", Visibility.Visible, 3);
                    chartGrid.SetYaxisVisible("FirstPaneViewModel", Visibility.Visible, 1);
                    chartGrid.SetYaxisVisible("FirstPaneViewModel", Visibility.Collapsed, 2);
                    chartGrid.SetYaxisVisible("FirstPaneViewModel", Visibility.Visible, 3);


                    // Line1, Line2 and Line4 get thickness 2 in every pane. No other series is
                    // touched here.
                    chartGrid.ChangeSeriesStrokeThickness("FirstPaneViewModel",
                        "Line1", 2);
                    chartGrid.ChangeSeriesStrokeThickness("FirstPaneViewModel",
                        "Line2", 2);
                    chartGrid.ChangeSeriesStrokeThickness("FirstPaneViewModel",
                        "Line4", 2);
                    chartGrid.ChangeSeriesStrokeThickness("SecondPaneViewModel",
                        "Line1", 2);
                    chartGrid.ChangeSeriesStrokeThickness("SecondPaneViewModel",
                        "Line2", 2);
                    chartGrid.ChangeSeriesStrokeThickness("SecondPaneViewModel",
                        "Line4", 2);
                    chartGrid.ChangeSeriesStrokeThickness("ThirdPaneViewModel",
                        "Line1", 2);
                    chartGrid.ChangeSeriesStrokeThickness("ThirdPaneViewModel",
                        "Line2", 2);
                    chartGrid.ChangeSeriesStrokeThickness("ThirdPaneViewModel",
                        "Line4", 2);

                    
                    // Line2 is hidden in all three panes, yet it is still given a colour below in
                    // the first pane. The Volumn series is shown only in the first pane.
                    chartGrid.SetLineVisible("FirstPaneViewModel","Line1", true);
                    chartGrid.SetLineVisible("FirstPaneViewModel","Line2", false);
                    chartGrid.SetLineVisible("FirstPaneViewModel","Line4", true);
                    chartGrid.SetLineVisible("FirstPaneViewModel", "Volumn", true); 

                    chartGrid.SetLineVisible("SecondPaneViewModel", "Line1", true);
                    chartGrid.SetLineVisible("SecondPaneViewModel", "Line2", false);
                    chartGrid.SetLineVisible("SecondPaneViewModel", "Line4", true);
                    chartGrid.SetLineVisible("SecondPaneViewModel", "Volumn", false);

                    chartGrid.SetLineVisible("ThirdPaneViewModel", "Line1", true);
                    chartGrid.SetLineVisible("ThirdPaneViewModel", "Line2", false);
                    chartGrid.SetLineVisible("ThirdPaneViewModel", "Line4", false);
                    chartGrid.SetLineVisible("ThirdPaneViewModel", "Volumn", false);

                    // ChangeColor takes a Color, so the brush fields pass their .Color.
                    // SetFontColor further down takes the brush itself.
                    chartGrid.ChangeColor("FirstPaneViewModel","Line1", brush_vix.Color);
                    chartGrid.ChangeColor("FirstPaneViewModel", "Line2", DarkGreenc);
                    chartGrid.ChangeColor("FirstPaneViewModel", "Line4", brush_underlyingChange.Color);

                    // The second pane's visible pair, Line1 and Line4, takes the brush_calld and
                    // brush_putd colours.
                    chartGrid.ChangeColor("SecondPaneViewModel", "Line1", brush_calld.Color);
                    chartGrid.ChangeColor("SecondPaneViewModel","Line4", brush_putd.Color);

                    // The third pane shows only Line1, so only that series gets a colour.
                    chartGrid.ChangeColor("ThirdPaneViewModel","Line1", brush_priceChange.Color);

                    // Each pane shows a different label group: slots 1 to 3 in the first pane,
                    // slot 4 in the second and slot 5 in the third. Slot 6 is collapsed in every
                    // pane.
                    chartGrid.SetLableVisible("FirstPaneViewModel", 1, Visibility.Visible);
                    chartGrid.SetLableVisible("FirstPaneViewModel", 2, Visibility.Visible);
                    chartGrid.SetLableVisible("FirstPaneViewModel", 3, Visibility.Visible);
                    chartGrid.SetLableVisible("FirstPaneViewModel", 4, Visibility.Collapsed);
                    chartGrid.SetLableVisible("FirstPaneViewModel", 5, Visibility.Collapsed);
                    chartGrid.SetLableVisible("FirstPaneViewModel", 6, Visibility.Collapsed);
                    chartGrid.SetLableVisible("SecondPaneViewModel", 1, Visibility.Collapsed);
                    chartGrid.SetLableVisible("SecondPaneViewModel", 2, Visibility.Collapsed);
                    chartGrid.SetLableVisible("SecondPaneViewModel", 3, Visibility.Collapsed);
                    chartGrid.SetLableVisible("SecondPaneViewModel", 4, Visibility.Visible);
                    chartGrid.SetLableVisible("SecondPaneViewModel", 5, Visibility.Collapsed);
                    chartGrid.SetLableVisible("SecondPaneViewModel", 6, Visibility.Collapsed);
                    chartGrid.SetLableVisible("ThirdPaneViewModel", 1, Visibility.Collapsed);
                    chartGrid.SetLableVisible("ThirdPaneViewModel", 2, Visibility.Collapsed);
                    chartGrid.SetLableVisible("ThirdPaneViewModel", 3, Visibility.Collapsed);
                    chartGrid.SetLableVisible("ThirdPaneViewModel", 4, Visibility.Collapsed);
                    chartGrid.SetLableVisible("ThirdPaneViewModel", 5, Visibility.Visible);
                    chartGrid.SetLableVisible("ThirdPaneViewModel", 6, Visibility.Collapsed);

                    // Font colours are set for every slot in every pane, hidden or not, so a later
                    // visibility change needs no extra colour call. Slot 4 takes two brushes:
                    // brush_calld with 0 and brush_putd with 1. The other slots pass -1.
                    chartGrid.SetFontColor("FirstPaneViewModel", 1, brush_vix, -1);
                    chartGrid.SetFontColor("FirstPaneViewModel", 2, DarkRed, -1);
                    chartGrid.SetFontColor("FirstPaneViewModel", 3, brush_underlyingChange, -1);
                    chartGrid.SetFontColor("FirstPaneViewModel", 4, brush_calld, 0);
                    chartGrid.SetFontColor("FirstPaneViewModel", 4, brush_putd, 1);
                    chartGrid.SetFontColor("FirstPaneViewModel", 5, brush_priceChange, -1);

                    // These calls match the first pane's font colours exactly. The three pane
                    // blocks differ only in the pane name.
                    chartGrid.SetFontColor("SecondPaneViewModel", 1, brush_vix, -1);
                    chartGrid.SetFontColor("SecondPaneViewModel", 2, DarkRed, -1);
                    chartGrid.SetFontColor("SecondPaneViewModel", 3, brush_underlyingChange, -1);
                    chartGrid.SetFontColor("SecondPaneViewModel", 4, brush_calld, 0);
                    chartGrid.SetFontColor("SecondPaneViewModel", 4, brush_putd, 1);
                    chartGrid.SetFontColor("SecondPaneViewModel", 5, brush_priceChange, -1);

                    // This is the same colour table once more for the third pane.
                    chartGrid.SetFontColor("ThirdPaneViewModel", 1, brush_vix, -1);
                    chartGrid.SetFontColor("ThirdPaneViewModel", 2, DarkRed, -1);
                    chartGrid.SetFontColor("ThirdPaneViewModel", 3, brush_underlyingChange, -1);
                    chartGrid.SetFontColor("ThirdPaneViewModel", 4, brush_calld, 0);
                    chartGrid.SetFontColor("ThirdPaneViewModel", 4, brush_putd, 1);
                    chartGrid.SetFontColor("ThirdPaneViewModel", 5, brush_priceChange, -1);
                }
                else
                //Spread圖
                {

                    // In this layout the second and third panes show Y axes 1 and 3 and hide axis
                    // 2. The first pane shows axis 1.
                    chartGrid.SetYaxisVisible("FirstPaneViewModel", Visibility.Visible, 1);
                    chartGrid.SetYaxisVisible("FirstPaneViewModel", Visibility.Collapsed, 2);
                    chartGrid.SetYaxisVisible("FirstPaneViewModel", Visibility.Collapsed, 2);
                    chartGrid.SetYaxisVisible("SecondPaneViewModel", Visibility.Visible, 1);
                    chartGrid.SetYaxisVisible("SecondPaneViewModel", Visibility.Collapsed, 2);
                    chartGrid.SetYaxisVisible("SecondPaneViewModel", Visibility.Visible, 3);
                    chartGrid.SetYaxisVisible("ThirdPaneViewModel", Visibility.Visible, 1);
                    chartGrid.SetYaxisVisible("ThirdPaneViewModel", Visibility.Collapsed, 2);
                    chartGrid.SetYaxisVisible("ThirdPaneViewModel", Visibility.Visible, 3);

                    // Line1 in the first pane is drawn at thickness 3. Every other series in both
                    // layouts uses 2.
                    chartGrid.ChangeSeriesStrokeThickness("FirstPaneViewModel",
                        "Line1", 3);
                    chartGrid.ChangeSeriesStrokeThickness("FirstPaneViewModel",
                        "Line2", 2);
                    chartGrid.ChangeSeriesStrokeThickness("FirstPaneViewModel",
                        "Line4", 2);
                    chartGrid.ChangeSeriesStrokeThickness("SecondPaneViewModel",
                        "Line1", 2);
                    chartGrid.ChangeSeriesStrokeThickness("SecondPaneViewModel",
                        "Line2", 2);
                    chartGrid.ChangeSeriesStrokeThickness("SecondPaneViewModel",
                        "Line4", 2);
                    chartGrid.ChangeSeriesStrokeThickness("ThirdPaneViewModel",
                        "Line1", 2);
                    chartGrid.ChangeSeriesStrokeThickness("ThirdPaneViewModel",
                        "Line2", 2);
                    chartGrid.ChangeSeriesStrokeThickness("ThirdPaneViewModel",
                        "Line4", 2);

                    // The first pane keeps only Line1, with its Volumn series hidden. The second
                    // and third panes show Volumn, Line1 and Line4, which is the reverse of the
                    // Volumn setting in the other layout.
                    chartGrid.SetLineVisible("FirstPaneViewModel","Line1", true);
                    chartGrid.SetLineVisible("FirstPaneViewModel","Line2", false);
                    chartGrid.SetLineVisible("FirstPaneViewModel","Line4", false);
                    chartGrid.SetLineVisible("FirstPaneViewModel","Volumn", false); 

                    chartGrid.SetLineVisible("ThirdPaneViewModel","Volumn", true); 

                    chartGrid.SetLineVisible("SecondPaneViewModel","Volumn", true); 

                    chartGrid.SetLineVisible("SecondPaneViewModel", "Line1", true);
                    chartGrid.SetLineVisible("SecondPaneViewModel", "Line2", false);
                    chartGrid.SetLineVisible("SecondPaneViewModel", "Line4", true);

                    chartGrid.SetLineVisible("ThirdPaneViewModel", "Line1", true);
                    chartGrid.SetLineVisible("ThirdPaneViewModel", "Line2", false);
                    chartGrid.SetLineVisible("ThirdPaneViewModel", "Line4", true);

                    // Line1 takes the brush_vix colour in all three panes. Line2 and Line4 share
                    // DarkGreenc in the second pane, but Line4 in the third pane uses
                    // brush_underlyingChange.
                    chartGrid.ChangeColor("FirstPaneViewModel", "Line1", brush_vix.Color);
                    chartGrid.ChangeColor("SecondPaneViewModel", "Line1", brush_vix.Color);
                    chartGrid.ChangeColor("SecondPaneViewModel", "Line2", DarkGreenc);
                    chartGrid.ChangeColor("SecondPaneViewModel", "Line4", DarkGreenc);
                    chartGrid.ChangeColor("ThirdPaneViewModel", "Line1", brush_vix.Color);
                    chartGrid.ChangeColor("ThirdPaneViewModel", "Line2", DarkGreenc);
                    chartGrid.ChangeColor("ThirdPaneViewModel", "Line4", brush_underlyingChange.Color);

                    // Every label in the first pane is collapsed. The second and third panes show
                    // slots 1 to 3.
                    chartGrid.SetLableVisible("FirstPaneViewModel", 1, Visibility.Collapsed);
                    chartGrid.SetLableVisible("FirstPaneViewModel", 2, Visibility.Collapsed);
                    chartGrid.SetLableVisible("FirstPaneViewModel", 3, Visibility.Collapsed);
                    chartGrid.SetLableVisible("FirstPaneViewModel", 4, Visibility.Collapsed);
                    chartGrid.SetLableVisible("FirstPaneViewModel", 5, Visibility.Collapsed);
                    chartGrid.SetLableVisible("FirstPaneViewModel", 6, Visibility.Collapsed);
                    chartGrid.SetLableVisible("SecondPaneViewModel", 1, Visibility.Visible);
                    chartGrid.SetLableVisible("SecondPaneViewModel", 2, Visibility.Visible);
                    chartGrid.SetLableVisible("SecondPaneViewModel", 3, Visibility.Visible);
                    chartGrid.SetLableVisible("SecondPaneViewModel", 4, Visibility.Collapsed);
                    chartGrid.SetLableVisible("SecondPaneViewModel", 5, Visibility.Collapsed);
                    chartGrid.SetLableVisible("SecondPaneViewModel", 6, Visibility.Collapsed);
                    chartGrid.SetLableVisible("ThirdPaneViewModel", 1, Visibility.Visible);
                    chartGrid.SetLableVisible("ThirdPaneViewModel", 2, Visibility.Visible);
                    chartGrid.SetLableVisible("ThirdPaneViewModel", 3, Visibility.Visible);
                    chartGrid.SetLableVisible("ThirdPaneViewModel", 4, Visibility.Collapsed);
                    chartGrid.SetLableVisible("ThirdPaneViewModel", 5, Visibility.Collapsed);
                    chartGrid.SetLableVisible("ThirdPaneViewModel", 6, Visibility.Collapsed);


                    // This font-colour table is the same as the one in the first layout, so label
                    // colours do not depend on iSelectType.
                    chartGrid.SetFontColor("FirstPaneViewModel", 1, brush_vix, -1);
                    chartGrid.SetFontColor("FirstPaneViewModel", 2, DarkRed, -1);
                    chartGrid.SetFontColor("FirstPaneViewModel", 3, brush_underlyingChange, -1);
                    chartGrid.SetFontColor("FirstPaneViewModel", 4, brush_calld, 0);
                    chartGrid.SetFontColor("FirstPaneViewModel", 4, brush_putd, 1);
                    chartGrid.SetFontColor("FirstPaneViewModel", 5, brush_priceChange, -1);

                    chartGrid.SetFontColor("SecondPaneViewModel", 1, brush_vix, -1);
                    chartGrid.SetFontColor("SecondPaneViewModel", 2, DarkRed, -1);
                    chartGrid.SetFontColor("SecondPaneViewModel", 3, brush_underlyingChange, -1);
                    chartGrid.SetFontColor("SecondPaneViewModel", 4, brush_calld, 0);
                    chartGrid.SetFontColor("SecondPaneViewModel", 4, brush_putd, 1);
                    chartGrid.SetFontColor("SecondPaneViewModel", 5, brush_priceChange, -1);

                    chartGrid.SetFontColor("ThirdPaneViewModel", 1, brush_vix, -1);
                    chartGrid.SetFontColor("ThirdPaneViewModel", 2, DarkRed, -1);
                    chartGrid.SetFontColor("ThirdPaneViewModel", 3, brush_underlyingChange, -1);
                    chartGrid.SetFontColor("ThirdPaneViewModel", 4, brush_calld, 0);
                    chartGrid.SetFontColor("ThirdPaneViewModel", 4, brush_putd, 1);
                    chartGrid.SetFontColor("ThirdPaneViewModel", 5, brush_priceChange, -1);

                }
            }
            catch (Exception e)
            {
                // The log entry joins the message and stack trace, separated by a newline.
                Func.SystemLogger(LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Resets the control to an empty state. First it unsubscribes each name in list_SubSymbol,
        /// list_SubSymbolSP, list_SubSymbol1MK and list_SubVolatility1MK, and replaces each list
        /// after its loop. Then it blanks the labels, clears the cached state and removes all chart
        /// points. Because one try covers everything, an exception stops the remaining steps. For
        /// example, a throw in the first loop leaves the later lists, the labels and the points
        /// untouched.
        /// </summary>
        private void UnSubnInit()
        {
            try
            {

                
                // The kind of unsubscribe call depends on a substring of each name. "UD.AEQ." is
                // checked before ".F.", so a name containing both is handled as a user-defined
                // one.
                foreach (string szSubName in list_SubSymbol)
                {
                    if (szSubName.Contains("UD.AEQ."))
                    {
                        string szRTHV;
                        // Replace removes every "UD.AEQ." in the name, not only a leading one. The
                        // text after the last remaining dot is then cut off. For example,
                        // "UD.AEQ.ABC.X" becomes "ABC.X", iIndex is 3, and the result is "ABC".
                        string szTargetSymbol = szSubName.Replace("UD.AEQ.", "");
                        // The name must still contain a dot after the removal. Otherwise iIndex is
                        // -1, Substring throws, and control jumps to the catch.
                        int iIndex = szTargetSymbol.LastIndexOf('.', szTargetSymbol.Length - 1);
                        szTargetSymbol = szTargetSymbol.Substring(0, iIndex);

                        // With the example above this produces "TargetSymbol=ABC;RTHV=1,20", which
                        // is passed along with the full subscription name.
                        szRTHV = string.Format("TargetSymbol={0};RTHV=1,20", szTargetSymbol);

                        _quoteServices.UnSubUserDefine(szSubName, szRTHV);

                        //暗時IV/現時IV 之間 有非商業是期貨需要是48天但只有39天時的判斷 無法用UD更換IV天數，所以改抓Greek V.Type 為 F 的IV
                    }
                    else if (szSubName.Contains(".F."))
                    {
                        // Names of this kind drop only their "Volatility" Greeks. No plain symbol
                        // unsubscribe is made for them.
                        _quoteServices.UnSubGreeks(szSubName, "Volatility");
                    }
                    else
                    {
                        // All other names drop both the symbol quote and their Greeks, with an
                        // empty string as the second argument.
                        _quoteServices.UnSubSymbol(szSubName);
                        _quoteServices.UnSubGreeks(szSubName, "");
                    }
                    // One debug entry is written per processed name, whichever branch handled it.
                    Func.SystemLogger(LogStatus.Debug, this,
                        string.Format("UnSubnInit() Symbol:{0}", szSubName));
                }

                // The list is replaced only after the loop has finished, since changing it inside
                // the foreach would break the enumeration. Code holding the old list object still
                // sees the old names.
                list_SubSymbol = new List<string>();
                // Names in list_SubSymbolSP go only through UnSubSymbol, with no Greeks call.
                foreach (string szSubSymbolName in list_SubSymbolSP)
                {
                    _quoteServices.UnSubSymbol(szSubSymbolName);
                }

                // This list is replaced with a new one, like list_SubSymbol above.
                list_SubSymbolSP = new List<string>();

                foreach (string szSubSymbolName in list_SubSymbol1MK)
                {
                    // Each name is passed to UnSubSymbol1MK with 1 as the second argument.
                    UnSubSymbol1MK(szSubSymbolName, 1);
                }
                // This list is replaced with a new one after its loop, like the others.
                list_SubSymbol1MK = new List<string>();


                foreach (string szSubSymbolName in list_SubVolatility1MK)
                {
                    // Each name is passed to UnSubVolK with 1 as the second argument.
                    UnSubVolK(szSubSymbolName, 1);

                }
                // This is the last list replaced before the label and state reset begins.
                list_SubVolatility1MK = new List<string>();


                // Every label slot in all three panes is set to "-", whether visible or not. Slot
                // 4 is written twice, with 0 and with 1, matching how InitLine colours its two
                // parts.
                chartGrid.SetLabelValue("ThirdPaneViewModel", 1, "-", -1);
                chartGrid.SetLabelValue("ThirdPaneViewModel", 2, "-", -1);
                chartGrid.SetLabelValue("ThirdPaneViewModel", 3, "-", -1);
                chartGrid.SetLabelValue("ThirdPaneViewModel", 4, "-", 0);
                chartGrid.SetLabelValue("ThirdPaneViewModel", 4, "-", 1);
                chartGrid.SetLabelValue("ThirdPaneViewModel", 5, "-", -1);
                chartGrid.SetLabelValue("ThirdPaneViewModel", 6, "-", -1);

                chartGrid.SetLabelValue("SecondPaneViewModel", 1, "-", -1);
                chartGrid.SetLabelValue("SecondPaneViewModel", 2, "-", -1);
                chartGrid.SetLabelValue("SecondPaneViewModel", 3, "-", -1);
                chartGrid.SetLabelValue("SecondPaneViewModel", 4, "-", 0);
                chartGrid.SetLabelValue("SecondPaneViewModel", 4, "-", 1);
                chartGrid.SetLabelValue("SecondPaneViewModel", 5, "-", -1);
                chartGrid.SetLabelValue("SecondPaneViewModel", 6, "-", -1);

                chartGrid.SetLabelValue("FirstPaneViewModel", 1, "-", -1);
                chartGrid.SetLabelValue("FirstPaneViewModel", 2, "-", -1);
                chartGrid.SetLabelValue("FirstPaneViewModel", 3, "-", -1);
                chartGrid.SetLabelValue("FirstPaneViewModel", 4, "-", 0);
                chartGrid.SetLabelValue("FirstPaneViewModel", 4, "-", 1);
                chartGrid.SetLabelValue("FirstPaneViewModel", 5, "-", -1);
                chartGrid.SetLabelValue("FirstPaneViewModel", 6, "-", -1);

                // The month, underlying, future and symbol strings go back to "", so nothing from
                // the previous selection is left in them.
                m_strUnderlying = "";
                m_strUnderlying2 = "";
                m_strSubCallSymbol = "";
                m_strSubCallSymbol2 = "";
                m_strFuture = "";
                m_strFuture2 = "";
                m_strHot = "";
                m_strCustomSymbol = "";
                m_strMonth = "";
                m_strMonth2 = "";
                // Clear keeps the same list and dictionary objects. This differs from the
                // subscription lists above, which are replaced.
                m_arrListOpenTime.Clear();
                m_arrListCloseTime.Clear();
                // The cached close and open prices and IVs, each kept per symbol, are emptied.
                dic_Symbol2ClosePriceList.Clear();
                dic_Symbol2CloseIVList.Clear();
                dic_Symbol2OpenIVList.Clear();
                dic_Symbol2OpenPriceList.Clear();
                //清空contain Ticktime StikePrice V.Price Putcall V.IV的 List
                simpleQuoteGrid.Collection_TargerData.Clear();

                // Points are removed from all four series in every pane, whichever of them
                // InitLine made visible. This way a layout switch cannot show stale data.
                chartGrid.RemoveALLPoint("ThirdPaneViewModel", "Line2");
                chartGrid.RemoveALLPoint("ThirdPaneViewModel", "Line1");
                chartGrid.RemoveALLPoint("ThirdPaneViewModel", "Volumn");
                chartGrid.RemoveALLPoint("ThirdPaneViewModel", "Line4");

                chartGrid.RemoveALLPoint("SecondPaneViewModel", "Volumn");
                chartGrid.RemoveALLPoint("SecondPaneViewModel", "Line1");
                chartGrid.RemoveALLPoint("SecondPaneViewModel", "Line2");
                chartGrid.RemoveALLPoint("SecondPaneViewModel", "Line4");

                chartGrid.RemoveALLPoint("FirstPaneViewModel", "Line1");
                chartGrid.RemoveALLPoint("FirstPaneViewModel", "Line2");
                chartGrid.RemoveALLPoint("FirstPaneViewModel", "Volumn");
                chartGrid.RemoveALLPoint("FirstPaneViewModel", "Line4");


            }
            catch (Exception e)
            {
                // The exception is logged here, and whatever reset steps come after the failing
                // one are skipped.
                Func.SystemLogger(LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }


        }

        /// <summary>
        /// Queues a month-change request instead of acting at once. Each call pushes one entry and
        /// makes sure the timer is running. Calls that arrive before the tick all stack up for the
        /// same ChamgeMonthData run.
        /// </summary>
        public void VolatilityTrend_ChangeMonth(TCoreService.DataObject MsgData, int nUserControlIndex)
        {
            // Each request pairs the incoming message with the index of the user control it
            // applies to.
            ChangeMonthData ChangeMonthData_Temp = new ChangeMonthData() { MsgData = MsgData, index = nUserControlIndex };
            // lastcmd always points at the newest request, which is also the top of the stack
            // after the push.
            lastcmd = ChangeMonthData_Temp;
            // A stack is last-in, first-out, so the most recent request sits on top of older ones.
            Stack_ChangeMonthData.Push(ChangeMonthData_Temp);
            // Start is called only when the timer is not already running. Repeated calls add to
            // the stack without starting it again.
            if (!ChamgeMonthDataTimer.IsEnabled)
            {
                ChamgeMonthDataTimer.Start();

            }
            // The current SelectionMonth is copied into _SelectionMonth on every call, including
            // calls that only add to the stack.
            _SelectionMonth = SelectionMonth;
        }
        /// <summary>
        /// Runs once per timer start. It hands the stacked requests to ChamgeMonthData while user
        /// input to the month controls is blocked.
        /// </summary>
        private void ChamgeMonthDataTimer_tick(object sender, EventArgs eventArgs)
        {
            // Stopping the timer first makes each tick a one-shot. Another tick happens only after
            // a new VolatilityTrend_ChangeMonth call starts the timer again.
            ChamgeMonthDataTimer.Stop();
            // With nothing queued, the controls are left enabled and ChamgeMonthData is not
            // called. The stack is not popped in this method.
            if (Stack_ChangeMonthData.Count <= 0)
            {
                return;
            }
            // The panel and both month grids stop taking input. No code in this method turns them
            // back on.
            stackPanel.IsEnabled = false;
            monthAnalysisGrid.Month_DataGrid.IsHitTestVisible = false;
            xMonthAnalysisGrid.CrossMonth_DataGrid.IsHitTestVisible = false;
            // This call runs after the controls are locked, so clicks on the grids cannot come in
            // while it works.
            ChamgeMonthData();

        }
    }
}
