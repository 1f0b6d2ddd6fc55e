/*
 * Draws one option skew line on a chart: either a Greek value against strike price for a single
 * expiry month, or the value against days left to expiry for a single strike across months. The
 * constructor sorts the class's symbols into call and put lists per month, hooks the Greeks event,
 * starts a worker task and registers a framework message. QuoteService_OnGreeksData queues Greeks
 * quotes, ThreadGreeksQuote gives them an expiration date, and UpdateGreeks draws them on the
 * line's UI thread; UpdateChart picks which symbols to subscribe and draw. Stop undoes the hook
 * and the registration and ends the worker.
 */
using I4Framework;
using static I4Framework.Define;
using OptionSkew.DataStruct;
using OptionSkew.Enum;
using OptionSkew.ViewModels;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using CallPutType = Puzzle.Predefine.Domains.Services.Quote.CallPutTypeEnum;
using SciChart.Charting;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;

namespace OptionSkew
{
    class ChartManager
    {
        /// <summary>
        /// Guards the plotted point lists and the subscription list, which are touched from the
        /// quote worker's draws, framework messages and the UI calls.
        /// </summary>
        private object m_objLock = new object();

        /// <summary>
        /// Call and put lines. Whenever OptionType is Both, every point, put symbols included, is
        /// drawn on the call line and the put line is left without data.
        /// </summary>
        private IRenderableSeries m_objFastLineCall;
        private IRenderableSeries m_objFastLinePut;
        private OptionSkewViewModel m_objViewModel;
        private ClassTypeInfo m_objClassInfo;
        /// <summary>
        /// Rebuilt from the point lists each time a new X value arrives; a quote for an X already
        /// plotted updates its point in place instead.
        /// </summary>
        private XyDataSeries<double, double> m_objCallDataSeries;
        private XyDataSeries<double, double> m_objPutDataSeries;
        private IQuoteService m_objQuoteAPI = OptionSkewModule.m_objQuoteService;
        /// <summary>
        /// In StrikePrice mode this is a month key of m_mapExpireDateSymbol. In the other mode it
        /// is a strike as text, compared with the tail of each symbol and parsed as a decimal. Null
        /// or empty draws nothing.
        /// </summary>
        private string m_strSkewData;

        /// <summary>
        /// Set once per queued quote and once by Stop; being auto-reset, one wake lets the worker
        /// drain every quote queued so far.
        /// </summary>
        private AutoResetEvent m_eveGreeksQuote = new AutoResetEvent(false);
        /// <summary>
        /// Parallel point lists kept sorted by X: entry i of each X list pairs with entry i of its
        /// Y list and with point i of the current data series, which the in-place Update in
        /// DrawData depends on.
        /// </summary>
        private List<double> m_arrCallDataX = new List<double>();
        private List<double> m_arrCallDataY = new List<double>();
        private List<double> m_arrPutDataX = new List<double>();
        private List<double> m_arrPutDataY = new List<double>();
        /// <summary>
        /// Symbols that DrawData accepts; UpdateChart and RemoveData swap in a new list rather than
        /// changing this one.
        /// </summary>
        private List<string> m_arrDrawSymbol = new List<string>();
        /// <summary>
        /// Symbols this manager has subscribed, so each is subscribed once and every one is handed
        /// to DelayUnsubGreeks by RemoveData.
        /// </summary>
        private List<string> m_arrSubGreeks = new List<string>();
        private Queue<GreeksInfo> m_quGreeksInfo = new Queue<GreeksInfo>();
        /// <summary>
        /// Month text to that month's call and put symbol lists, filled once by the constructor.
        /// </summary>
        private Dictionary<string, SymbolData> m_mapExpireDateSymbol = new Dictionary<string, SymbolData>();

        private bool m_bIsLineVisible;
        /// <summary>
        /// Volatile because Stop writes it on the caller's thread while the worker task reads it in
        /// its loop.
        /// </summary>
        private volatile bool m_bIsStopped;

        public ChartManager(IRenderableSeries objFastLineCall, IRenderableSeries objFastLinePut, OptionSkewViewModel objViewModel, ClassTypeInfo objInfo, string strSkewData)
        {
            m_objFastLineCall = objFastLineCall;
            m_objFastLinePut = objFastLinePut;
            m_objViewModel = objViewModel;
            m_objClassInfo = objInfo;
            // The handler is attached here and detached by Stop.
            m_objQuoteAPI.OnGreeksData += QuoteService_OnGreeksData;
            m_strSkewData = strSkewData;
            for (int i = 0; i < objInfo.MonthList.Count; ++i)
            {
                var objMonth = objInfo.MonthList[i];
                SymbolData objSymbolData = new SymbolData();

                // A symbol joins every month whose text it contains. One containing ".C." goes to
                // Call and any other goes to Put, in the enumeration order of SymbolInfoHashSet.
                foreach (SymbolInfoBase item in objInfo.SymbolInfoHashSet)
                {
                    if (item.Symbol.Contains(objMonth))
                    {
                        if (item.Symbol.Contains(".C."))
                        {
                            objSymbolData.Call.Add(item.Symbol);
                        }
                        else
                        {
                            objSymbolData.Put.Add(item.Symbol);
                        }
                    }
                }

                // Dictionary.Add throws on a repeated key, so MonthList entries must be distinct.
                m_mapExpireDateSymbol.Add(objMonth, objSymbolData);
            }
            // One long-running task per ChartManager, looping until Stop.
            Task.Factory.StartNew(new Action(ThreadGreeksQuote), TaskCreationOptions.LongRunning);

            // Pairs with the group check in OnFrameworkMessageEx and with UnRegisterMessage in
            // Stop.
            Func.RegisterMessage(this, "OptionSkew.UpdateGreeks");
        }

        /// <summary>
        /// Consumer side of m_quGreeksInfo: fills in the expiration date and pushes each quote to
        /// the chart on the line's UI thread, as the series are controls.
        /// </summary>
        private void ThreadGreeksQuote()
        {
            while (!m_bIsStopped)
            {
                // Blocks until a quote is queued or Stop sets the event; after Stop, the inner
                // loop still drains what is queued before the flag ends the outer loop.
                if (m_eveGreeksQuote.WaitOne())
                {
                    while (m_quGreeksInfo.Count != 0)
                    {
                        GreeksInfo objInfo;
                        // The queue is shared with the event handler, so both sides lock it around
                        // Enqueue and Dequeue.
                        lock (m_quGreeksInfo)
                        {
                            objInfo = m_quGreeksInfo.Dequeue();
                        }
                        // The expiration date is fetched from the quote service only the first
                        // time a symbol is seen and is kept in the shared Global map; locking the
                        // map keeps the workers of other managers from adding the same key twice.
                        lock (Global.g_mapExpirationDate)
                        {
                            if (!Global.g_mapExpirationDate.ContainsKey(objInfo.Symbol))
                            {
                                Global.g_mapExpirationDate.Add(objInfo.Symbol, m_objQuoteAPI.GetExpirationDate(objInfo.Symbol));
                            }
                            objInfo.ExpirationDate = Global.g_mapExpirationDate[objInfo.Symbol];
                        }
                        ((DispatcherObject)m_objFastLineCall).Dispatcher.Invoke(() => UpdateGreeks(objInfo));
                    }
                }
            }
        }

        /// <summary>
        /// Runs on whatever thread raises OnGreeksData. It copies the text fields into a new
        /// GreeksInfo, keyed by quoteData.Symbol rather than by the symbol argument, and leaves the
        /// expiration date for the worker to fill.
        /// </summary>
        private void QuoteService_OnGreeksData(string symbol, GreeksData quoteData)
        {
            GreeksInfo objGreeksInfo = new GreeksInfo();
            objGreeksInfo.Delta = quoteData.DeltaString;
            objGreeksInfo.Theta = quoteData.ThetaString;
            objGreeksInfo.CPIV = quoteData.CPIVString;
            objGreeksInfo.Symbol = quoteData.Symbol;
            lock (m_quGreeksInfo)
            {
                m_quGreeksInfo.Enqueue(objGreeksInfo);
            }
            m_eveGreeksQuote.Set();
        }

        /// <summary>
        /// Draws for the "OptionSkew.UpdateGreeks" group; the GreeksInfo is used as the message
        /// carries it, with no expiration lookup of its own.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "OptionSkew.UpdateGreeks")
            {
                UpdateGreeks(MsgData as GreeksInfo);
            }
        }

        /// <summary>
        /// Quotes that arrive while the line is hidden are dropped; UpdateChart draws the cached
        /// values when the line is shown again.
        /// </summary>
        private void UpdateGreeks(GreeksInfo objInfo)
        {
            lock (m_objLock)
            {
                if (m_bIsLineVisible)
                {
                    DrawData(objInfo);
                }
            }
        }

        public void UpdateChart()
        {
            // Waits on the view model's underlying-quote event before the last price is read
            // below, both for the middle strike and for the call/put choice.
            m_objViewModel.m_eveUnderlyingQuote.WaitOne();
            lock (m_objLock)
            {
                if (m_bIsLineVisible)
                {
                    List<string> arrLegalSymbol = new List<string>();
                    // Clears every point and unsubscribes every symbol first. The loop below
                    // subscribes again whatever is still wanted, since m_arrSubGreeks is empty by
                    // then.
                    RemoveData();

                    if (string.IsNullOrEmpty(m_strSkewData))//No Data
                    {
                        return;
                    }

                    // Strike mode: m_strSkewData names a month. An unknown month leaves the list
                    // empty, so the chart stays blank.
                    if (m_objViewModel.SkewType == SkewType.StrikePrice)
                    {
                        if (m_mapExpireDateSymbol.ContainsKey(m_strSkewData))
                        {
                            SymbolData objData = m_mapExpireDateSymbol[m_strSkewData];
                            int iCallIndex = -1;
                            int iPutIndex = -1;
                            bool bIsCallMatchPrice = false;
                            bool bIsPutMatchPrice = false;
                            Global.GetMiddlePriceIndex(objData.Call, m_objViewModel, ref iCallIndex, ref bIsCallMatchPrice);
                            Global.GetMiddlePriceIndex(objData.Put, m_objViewModel, ref iPutIndex, ref bIsPutMatchPrice);

                            // With Both, one combined walk from the call-side middle index takes
                            // calls above that index and puts from that index down, and DrawData
                            // puts them all on the call line.
                            if (m_objViewModel.OptionType == OptionType.Both)
                            {
                                Global.ProcessStrikeCountSymbol(ref arrLegalSymbol, objData.Call, objData.Put, iCallIndex, bIsCallMatchPrice, m_objViewModel.SkewCount, m_objViewModel.IsDisplayStockSplit);
                            }
                            else
                            {
                                if (m_objViewModel.OptionType == OptionType.Call || m_objViewModel.OptionType == OptionType.Both)
                                {
                                    Global.ProcessStrikeCountSymbol(ref arrLegalSymbol, objData.Call, iCallIndex, bIsCallMatchPrice, m_objViewModel.SkewCount, m_objViewModel.IsDisplayStockSplit);
                                }
                                if (m_objViewModel.OptionType == OptionType.Put || m_objViewModel.OptionType == OptionType.Both)
                                {
                                    Global.ProcessStrikeCountSymbol(ref arrLegalSymbol, objData.Put, iPutIndex, bIsPutMatchPrice, m_objViewModel.SkewCount, m_objViewModel.IsDisplayStockSplit);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Time mode with Both follows one strike through the months on one side
                        // only. Example: a last price of 98 and m_strSkewData "100" give 98 < 100,
                        // so the calls at strike 100 are chosen; at a last price of 100 or more,
                        // the puts are chosen.
                        if (m_objViewModel.OptionType == OptionType.Both)
                        {
                            //Call Value Equal SkewData To Call Chart
                            if (m_objViewModel.LastPriceForLine < decimal.Parse(m_strSkewData))
                            {
                                ProcessTimeCountSymbol(arrLegalSymbol, m_strSkewData, CallPutType.Call);
                                //Put Value Equal SkewData To Put Chart
                            }
                            else
                            {
                                ProcessTimeCountSymbol(arrLegalSymbol, m_strSkewData, CallPutType.Put);
                            }
                        }
                        else
                        {
                            if (m_objViewModel.OptionType == OptionType.Call || m_objViewModel.OptionType == OptionType.Both)
                            {
                                ProcessTimeCountSymbol(arrLegalSymbol, m_strSkewData, CallPutType.Call);
                            }
                            if (m_objViewModel.OptionType == OptionType.Put || m_objViewModel.OptionType == OptionType.Both)
                            {
                                ProcessTimeCountSymbol(arrLegalSymbol, m_strSkewData, CallPutType.Put);
                            }
                        }
                    }

                    // A symbol that is already in the Greeks cache is drawn straight away (here,
                    // or by the cached resend of SubGreeks); the others appear when their first
                    // quote arrives. DrawData draws only the symbols of this list.
                    m_arrDrawSymbol = arrLegalSymbol;
                    for (int i = 0; i < arrLegalSymbol.Count; ++i)
                    {
                        if (!m_arrSubGreeks.Contains(arrLegalSymbol[i]))
                        {
                            m_objViewModel.SubGreeks(arrLegalSymbol[i]);
                            m_arrSubGreeks.Add(arrLegalSymbol[i]);
                        }
                        if (Global.g_mapGreeksInfo.ContainsKey(arrLegalSymbol[i]))
                        {
                            GreeksInfo objGreeks = Global.g_mapGreeksInfo[arrLegalSymbol[i]];
                            DrawData(objGreeks);
                        }
                    }
                }
                else
                {
                    RemoveData();
                }
            }
        }

        /// <summary>
        /// Empties the chart and the point lists and hands every subscribed symbol to
        /// DelayUnsubGreeks; its caller holds m_objLock.
        /// </summary>
        private void RemoveData()
        {
            m_arrDrawSymbol = new List<string>();

            // A null DataSeries clears the drawn line; new series objects are built on the next
            // new point.
            m_objFastLineCall.DataSeries = null;
            m_objFastLinePut.DataSeries = null;

            m_arrCallDataX.Clear();
            m_arrCallDataY.Clear();
            m_arrPutDataX.Clear();
            m_arrPutDataY.Clear();

            for (int i = 0; i < m_arrSubGreeks.Count; ++i)
            {
                m_objViewModel.DelayUnsubGreeks(m_arrSubGreeks[i]);
            }
            m_arrSubGreeks.Clear();
        }

        /// <summary>
        /// Filters to m_arrDrawSymbol, then plots the Greek chosen by DisplayDataType. A "-" value
        /// means there is no value and draws nothing, and None also draws nothing.
        /// </summary>
        private void DrawData(GreeksInfo objGreeks)
        {
            int iCountdownDays = GetCountdownDays(objGreeks.ExpirationDate);
            if (!m_arrDrawSymbol.Contains(objGreeks.Symbol))
            {
                return;
            }

            switch (m_objViewModel.DisplayDataType)
            {
                case DisplayDataType.None:
                    break;
                case DisplayDataType.Volatility:
                    if (objGreeks.CPIV != "-")
                    {
                        DrawData(double.Parse(objGreeks.CPIV), objGreeks.Symbol, iCountdownDays);
                    }
                    break;
                case DisplayDataType.Delta:
                    if (objGreeks.Delta != "-")
                    {
                        DrawData(double.Parse(objGreeks.Delta), objGreeks.Symbol, iCountdownDays);
                    }
                    break;
                case DisplayDataType.Theta:
                    if (objGreeks.Theta != "-")
                    {
                        DrawData(double.Parse(objGreeks.Theta), objGreeks.Symbol, iCountdownDays);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// X is the strike parsed from the symbol in StrikePrice mode and the countdown days
        /// otherwise. A new X is appended, both lists are sorted together, a fresh series is built
        /// from all points and a ZoomExtent message is sent. A known X only has its Y replaced at
        /// the same index in the lists and in the series. Example: call X [100, 110] and a quote at
        /// 105 give [100, 105, 110]; a later 105 quote updates point 1. Two symbols with equal X
        /// share one point, and the latest value wins.
        /// </summary>
        private void DrawData(double dData, string strSymbol, int iCountdownDays)
        {
            double dStrikePrice = Global.GetStrikePriceFromSymbol(strSymbol);
            if (m_objViewModel.SkewType == SkewType.StrikePrice)
            {
                if (strSymbol.Contains(".C.") || m_objViewModel.OptionType == OptionType.Both)
                {
                    if (!m_arrCallDataX.Contains(dStrikePrice))
                    {
                        m_objCallDataSeries = new XyDataSeries<double, double>();
                        m_arrCallDataX.Add(dStrikePrice);
                        m_arrCallDataY.Add(dData);
                        SortPoint(m_arrCallDataX, m_arrCallDataY);

                        m_objCallDataSeries.Append(m_arrCallDataX, m_arrCallDataY);
                        m_objFastLineCall.DataSeries = m_objCallDataSeries;
                        Func.SendMessage(this, MessageType.TypeFunction, "", "OptionSkew.ZoomExtent");
                    }
                    else
                    {
                        int iIndex = m_arrCallDataX.FindIndex(x => x == dStrikePrice);
                        m_arrCallDataY[iIndex] = dData;
                        m_objCallDataSeries.Update(iIndex, dData);
                    }
                }
                else
                {
                    if (!m_arrPutDataX.Contains(dStrikePrice))
                    {
                        m_objPutDataSeries = new XyDataSeries<double, double>();
                        m_arrPutDataX.Add(dStrikePrice);
                        m_arrPutDataY.Add(dData);
                        SortPoint(m_arrPutDataX, m_arrPutDataY);

                        m_objPutDataSeries.Append(m_arrPutDataX, m_arrPutDataY);
                        m_objFastLinePut.DataSeries = m_objPutDataSeries;
                        Func.SendMessage(this, MessageType.TypeFunction, "", "OptionSkew.ZoomExtent");
                    }
                    else
                    {
                        int iIndex = m_arrPutDataX.FindIndex(x => x == dStrikePrice);
                        m_arrPutDataY[iIndex] = dData;
                        m_objPutDataSeries.Update(iIndex, dData);
                    }
                }
            }
            else
            {
                if (strSymbol.Contains(".C.") || m_objViewModel.OptionType == OptionType.Both)
                {
                    if (!m_arrCallDataX.Contains(iCountdownDays))
                    {
                        m_objCallDataSeries = new XyDataSeries<double, double>();
                        m_arrCallDataX.Add(iCountdownDays);
                        m_arrCallDataY.Add(dData);
                        SortPoint(m_arrCallDataX, m_arrCallDataY);

                        m_objCallDataSeries.Append(m_arrCallDataX, m_arrCallDataY);
                        m_objFastLineCall.DataSeries = m_objCallDataSeries;
                        Func.SendMessage(this, MessageType.TypeFunction, "", "OptionSkew.ZoomExtent");
                    }
                    else
                    {
                        int iIndex = m_arrCallDataX.FindIndex(x => x == iCountdownDays);
                        m_arrCallDataY[iIndex] = dData;
                        m_objCallDataSeries.Update(iIndex, dData);
                    }
                }
                else
                {
                    if (!m_arrPutDataX.Contains(iCountdownDays))
                    {
                        m_objPutDataSeries = new XyDataSeries<double, double>();
                        m_arrPutDataX.Add(iCountdownDays);
                        m_arrPutDataY.Add(dData);
                        SortPoint(m_arrPutDataX, m_arrPutDataY);

                        m_objPutDataSeries.Append(m_arrPutDataX, m_arrPutDataY);
                        m_objFastLinePut.DataSeries = m_objPutDataSeries;
                        Func.SendMessage(this, MessageType.TypeFunction, "", "OptionSkew.ZoomExtent");
                    }
                    else
                    {
                        int iIndex = m_arrPutDataX.FindIndex(x => x == iCountdownDays);
                        m_arrPutDataY[iIndex] = dData;
                        m_objPutDataSeries.Update(iIndex, dData);
                    }
                }
            }
        }

        /// <summary>
        /// Whole days from now until the end of the expiry day, truncated. At noon on the expiry
        /// day 12 hours remain, giving 0; at noon the day before, 36 hours remain, giving 1. A
        /// missing or "-" date counts as 0.
        /// </summary>
        private int GetCountdownDays(string strDate)
        {
            if (string.IsNullOrEmpty(strDate) || strDate == "-")
            {
                return 0;
            }
            DateTime objExpirationDate = DateTime.ParseExact(strDate, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
            return (objExpirationDate.AddDays(1) - DateTime.Now).Days;
        }

        /// <summary>
        /// Bubble sort by X that moves each Y along with its X, leaving both lists ascending by X;
        /// equal X values keep their order.
        /// </summary>
        private void SortPoint(List<double> arrX, List<double> arrY)
        {
            for (int i = arrX.Count - 1; i >= 1; i--)
            {
                for (int j = 0; j <= i - 1; j++)
                {
                    if (arrX[j] > arrX[j + 1])
                    {
                        double tmp = arrX[j];
                        double tmpy = arrY[j];
                        arrX[j] = arrX[j + 1];
                        arrY[j] = arrY[j + 1];
                        arrX[j + 1] = tmp;
                        arrY[j + 1] = tmpy;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first SkewCount months in MonthList order, stopping early when the months run
        /// out. From each month it adds the first call or put whose strike text equals strSkewData
        /// exactly. Any eType other than Put is treated as Call.
        /// </summary>
        private void ProcessTimeCountSymbol(List<string> arrSymbol, string strSkewData, CallPutType eType)
        {
            for (int i = 0; i < m_objViewModel.SkewCount; ++i)
            {
                if (i >= m_objClassInfo.MonthList.Count)
                {
                    break;
                }

                if (m_mapExpireDateSymbol.ContainsKey(m_objClassInfo.MonthList[i]))
                {
                    SymbolData objData = m_mapExpireDateSymbol[m_objClassInfo.MonthList[i]];
                    switch (eType)
                    {
                        default:
                        case CallPutType.Call:
                            {
                                int iIndex = objData.Call.FindIndex(x => IsMatchStrikePrice(x, strSkewData));
                                if (iIndex != -1)
                                {
                                    arrSymbol.Add(objData.Call[iIndex]);
                                }
                                break;
                            }
                        case CallPutType.Put:
                            {
                                int iIndex = objData.Put.FindIndex(x => IsMatchStrikePrice(x, strSkewData));
                                if (iIndex != -1)
                                {
                                    arrSymbol.Add(objData.Put[iIndex]);
                                }
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Exact text match of everything after the first ".C.", or after ".P." when there is no
        /// ".C.", so "100" does not match a symbol ending in "100.0".
        /// </summary>
        private bool IsMatchStrikePrice(string strSymbol, string strSearchStrikePrice)
        {
            int iStrIndex = strSymbol.IndexOf(".C.");

            if (iStrIndex == -1)
            {
                iStrIndex = strSymbol.IndexOf(".P.");
            }

            iStrIndex += 3;

            return strSymbol.Substring(iStrIndex, strSymbol.Length - iStrIndex) == strSearchStrikePrice;
        }

        /// <summary>
        /// Only a change of state redraws: showing the line reselects and subscribes the symbols,
        /// and hiding it clears the chart and unsubscribes them.
        /// </summary>
        public void SetLineVisible(bool bVisible)
        {
            if (m_bIsLineVisible != bVisible)
            {
                m_bIsLineVisible = bVisible;
                UpdateChart();
            }
        }

        /// <summary>
        /// Ends this manager when its line list is rebuilt: no more Greeks or messages reach it,
        /// and its worker leaves its loop.
        /// </summary>
        public void Stop()
        {
            m_objQuoteAPI.OnGreeksData -= QuoteService_OnGreeksData;
            Func.UnRegisterMessage(this, "OptionSkew.UpdateGreeks");
            m_bIsStopped = true;
            // Set after the flag, so the woken worker sees the flag once it has drained the queue.
            m_eveGreeksQuote.Set();
        }

        /// <summary>
        /// Applies one color to both lines. Each line must be a FastLineRenderableSeries with an
        /// EllipsePointMarker, whose stroke and fill take the color as well.
        /// </summary>
        public void ChangeColor(System.Windows.Media.Color objColor)
        {
            ChangeColor(m_objFastLineCall, objColor);
            ChangeColor(m_objFastLinePut, objColor);
        }

        private void ChangeColor(IRenderableSeries objRenderableSeries, Color objColor)
        {
            FastLineRenderableSeries objFast = objRenderableSeries as FastLineRenderableSeries;
            EllipsePointMarker objMarker = objFast.PointMarker as EllipsePointMarker;
            objFast.Stroke = objColor;
            objMarker.Stroke = objColor;
            objMarker.Fill = objColor;
        }
    }
}
