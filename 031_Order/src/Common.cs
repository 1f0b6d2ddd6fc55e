/*
 * Holds the order module's shared static state and helpers. Other parts of the program read and
 * write the margin, position, report and account lists, observable collections and dictionaries
 * kept here; the ObservableCollections are the ones that bound grids observe. The order methods
 * fill an NOPStock or NOPFutOpt, send it through ToggleButtons.TradeAPI, log the result and show a
 * modal dialog when the return code is negative. Other helpers export a DataGrid to CSV, split and
 * name spread symbols, find an option's underlying and clamp numeric up-down inputs.
 * DispatcherHelper.Initialize must run on the UI thread before CheckBeginInvokeOnUI is used, and
 * most methods here catch their own exceptions, either logging them or dropping them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using Newtonsoft.Json.Linq;
using TCoreAPI;
using TCTradeWrapperAPILib;
using FastOrderBox;
using static I4Framework.Define;
using Forms = System.Windows.Forms;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;

namespace Order
{
    public static class Common
    {
        /// <summary>
        /// Marshals work onto one captured dispatcher. UIDispatcher stays null until Initialize
        /// runs, so calling CheckBeginInvokeOnUI before that throws a NullReferenceException.
        /// </summary>
        public static class DispatcherHelper
        {
            public static Dispatcher UIDispatcher { get; private set; }
            public static void CheckBeginInvokeOnUI(Action action)
            {
                // CheckAccess is true only on the thread that owns the captured dispatcher. In
                // that case the action runs inline and has finished before this method returns.
                if (UIDispatcher.CheckAccess())
                {
                    action();
                }
                else 
                {
                    // From any other thread the action is only queued. This method returns at
                    // once, and any exception the action throws surfaces on the dispatcher thread,
                    // not in the caller.
                    UIDispatcher.BeginInvoke(action);
                }                    
            }
            /// <summary>
            /// Captures the dispatcher of whichever thread calls first. Call it from the UI thread,
            /// because Dispatcher.CurrentDispatcher creates a new dispatcher for a thread that has
            /// none.
            /// </summary>
            public static void Initialize()
            {
                // Later calls are ignored, so the first caller's thread stays the target even if
                // Initialize is called again from another thread.
                if (UIDispatcher != null) 
                {
                    return;
                }
                    
                UIDispatcher = Dispatcher.CurrentDispatcher;
            }
        }

        public static string isDecimal = "0";
        public static int ShowDigitLength = 0;
        public static SumMarginData SummarginData = new SumMarginData();
        public static PositionData SumPositionData = new PositionData();
        public static string MarginCurreccy = "";
        public static string PositionnCurreccy = "";
        /// <summary>
        /// Static field initializers run in textual order when the class is first touched. Func
        /// must be usable by then, and an exception here surfaces as a TypeInitializationException
        /// on the first access to Common.
        /// </summary>
        public static string AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
        public static string BaseCurrencyString = "BaseCurrency";
        /// <summary>
        /// Read once at type initialization, with "1" as the default when nothing is stored. The
        /// value is kept as a string, not parsed.
        /// </summary>
        public static string MarginLevelCal = Func.GetAppGlobalPermanentData("MarginLevelCal", "1");                   //風險指標計算方式 0:E/M 1:(E/M-1)*100%
        public static List<MarginData> list_all_margin = new List<MarginData>();        
        public static List<ReportData> list_all_report = new List<ReportData>();
        public static List<RPTExecutionReport> list_all_wash_report = new List<RPTExecutionReport>();
        public static List<PositionData> list_all_position_temp = new List<PositionData>();
        public static List<PositionData> list_all_position = new List<PositionData>();     //持倉列表
        public static List<PositionData> list_all_position2 = new List<PositionData>();

        /// <summary>
        /// Unlike the List fields above, these collections raise change notifications, so adding or
        /// removing items updates any control bound to them.
        /// </summary>
        public static ObservableCollection<PositionData> positionDatas = new ObservableCollection<PositionData>();
        public static ObservableCollection<PositionData> positionDatas2 = new ObservableCollection<PositionData>();       //持倉查詢
        public static ObservableCollection<ExerciseData> exerciseDatas = new ObservableCollection<ExerciseData>();         //轉檔查詢
        public static ObservableCollection<LockReportData> lockReportDatas = new ObservableCollection<LockReportData>();   //鎖倉查詢
        public static ObservableCollection<CoverQtyData> coverQtyDatas = new ObservableCollection<CoverQtyData>();         //備兌查詢
        /// <summary>
        /// Mutated by AddMarginData, RemoveMarginData and ClearMarginData below, each of which
        /// holds _marginDataLock.
        /// </summary>
        public static ObservableCollection<MarginData> marginDatas = new ObservableCollection<MarginData>();
        public static List<ClosedPositionData> closedPositionDatas = new List<ClosedPositionData>();

        public static ObservableCollection<CombReportData> combReportDatas = new ObservableCollection<CombReportData>();   //組合回報查詢
        public static ObservableCollection<CommonGenerayQueryData> autoExerciseDatas = new ObservableCollection<CommonGenerayQueryData>();   //自動轉檔查詢
        public static ObservableCollection<PositionData> optPositionDatas = new ObservableCollection<PositionData>();       //期權持倉查詢

        public static ObservableCollection<ClosedPositionData> closedPositionSummary = new ObservableCollection<ClosedPositionData>();
        public static Dictionary<string, ClosedPositionData> dic_closedPositionSummary = new Dictionary<string, ClosedPositionData>();

        public static Dictionary<string, bool> dict_broker_acc_hasBaseCurrency = new Dictionary<string, bool>();     //basecurrency是否啟用

        public static List<UserControl2> list_uc2 = new List<UserControl2>();

        public static Dictionary<string, string> dict_accountName = new Dictionary<string, string>();

        public static Dictionary<string, List<string>> dict_groupID_showAcc = new Dictionary<string, List<string>>();

        /// <summary>
        /// Adds a margin row only if the collection doesn't already hold an equal item. The
        /// Contains check and the Add happen under the same lock, so two threads cannot both pass
        /// the check and insert the same item twice through this method.
        /// </summary>
        public static void AddMarginData(MarginData data)
        {
            try
            {
                lock (_marginDataLock)
                {
                    // Contains uses MarginData's equality, which is reference equality unless
                    // MarginData overrides Equals. Each call is a linear scan.
                    if (!marginDatas.Contains(data))
                    {
                        marginDatas.Add(data);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one raised by a bound view reacting to the change, is
                // logged with its stack trace and not rethrown.
                Func.SystemLogger(LogStatus.Write_With_Both, null, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Removing an item that isn't present is a no-op, because ObservableCollection.Remove just
        /// returns false.
        /// </summary>
        public static void RemoveMarginData(MarginData data)
        {
            try
            {
                lock (_marginDataLock)
                {
                    marginDatas.Remove(data);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Write_With_Both, null, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Clear raises a single Reset notification rather than one removal per item.
        /// </summary>
        public static void ClearMarginData()
        {
            try
            {
                lock (_marginDataLock)
                {
                    marginDatas.Clear();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Write_With_Both, null, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        } 

        /// <summary>
        /// This is declared after the methods that lock on it, but static initializers complete
        /// before any static method can run, so it is never null when those methods lock on it.
        /// </summary>
        private static readonly object _marginDataLock = new object();

        /// <summary>
        /// Does nothing when TradeAPI is null. Otherwise it makes two DoSomething calls with code
        /// 12: the first always passes 1, and the second passes is32or64 when that is 32 or 64, or
        /// 1 again for any other value.
        /// </summary>
        public static void RegisterTCoreDLL(int is32or64)
        {
            try
            {
                if(ToggleButtons.TradeAPI != null)
                {
                    Func.SystemLogger(Define.LogStatus.Write, null, "[RegisterTCoreDLL] start is32or64="+ is32or64);
                    // outValue is a ref out-parameter of DoSomething. The returned value is never
                    // read; it is reset to null before each call.
                    object outValue = null;
                    ToggleButtons.TradeAPI.DoSomething(12, 1, "", ref outValue);
                    if (is32or64 == 32 || is32or64 == 64)
                    {
                        outValue = null;
                        ToggleButtons.TradeAPI.DoSomething(12, is32or64, "", ref outValue);
                    }
                    else
                    {
                        outValue = null;
                        ToggleButtons.TradeAPI.DoSomething(12, 1, "", ref outValue);
                    }
                    Func.SystemLogger(Define.LogStatus.Write, null, "[RegisterTCoreDLL] end");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Write_With_Both, null, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Dividing a decimal by 1 written with many trailing zeros drops trailing zeros from its
        /// scale. For example, 1.2500m becomes 1.25m, and the numeric value is unchanged.
        /// </summary>
        public static decimal Normalize(this decimal value)
        {
            return value / 1.000000000000000000000000000000000m;
        }

        /// <summary>
        /// Writes a Trace dump of every position and margin row for diagnosis. It only reads the
        /// lists and changes nothing.
        /// </summary>
        public static void PrintLog()
        {
            try
            {
                Trace.WriteLine("╔════════════════════════════════════════════════════");
                // ToList copies the list first, so the loop body enumerates a snapshot instead of
                // the live static list.
                foreach (var data in list_all_position.ToList())
                {
                    // Looked up once per position. PointValue is printed as the string the
                    // instrument info returns.
                    string point_value = Util.GetInstrumentInfo(data.Symbol).PointValue;
                    // The three stored average prices are divided by this fixed scale before
                    // printing. Every other field is printed as stored.
                    decimal AvgPrice = (decimal)data.AvgPrice / 10000000000m;
                    decimal LongAvgPrice = (decimal)data.LongAvgPrice / 10000000000m;
                    decimal ShortAvgPrice = (decimal)data.ShortAvgPrice / 10000000000m;
                    Trace.WriteLine("╠ [PrintLog] (Position) ●HasPrice=" + data.HasPrice + " ●Account=" + data.Account
                                                                                + " ●AccountName=" + data.AccountName
                                                                                + " ●BrokerID=" + data.BrokerID
                                                                                + " ●Symbol=" + data.Symbol
                                                                                + " ●TradingPrice=" + data.TradingPrice
                                                                                + " ●ReferencePrice=" + data.ReferencePrice
                                                                                + " ●point_value=" + point_value
                                                                                + " ●Qty=" + data.Qty
                                                                                + " ●Side=" + data.Side
                                                                                + " ●SumLongQty=" + data.SumLongQty
                                                                                + " ●SumShortQty=" + data.SumShortQty
                                                                                + " ●MarketValue=" + data.MarketValue
                                                                                + " ●AvgPrice=" + AvgPrice
                                                                                + " ●PositionCost=" + data.PositionCost
                                                                                + " ●LongAvgPrice=" + LongAvgPrice
                                                                                + " ●ShortAvgPrice=" + ShortAvgPrice
                                                                                + " ●DayPL=" + data.DayPL
                                                                                + " ●OpenPL=" + data.OpenPL);
                }
                Trace.WriteLine("╚════════════════════════════════════════════════════");                

                Trace.WriteLine("╔════════════════════════════════════════════════════");
                foreach (var data in list_all_margin.ToList())
                {
                    Trace.WriteLine("╠ [PrintLog] (Margin) Account=" + data.Account + " AccountName=" + data.AccountName + " BrokerID=" + data.BrokerID + " CurrencyToClient=" + data.CurrencyToClient + " CurrencyToSystem=" + data.CurrencyToSystem);
                    // The equations are labels built from the stored fields. Nothing here
                    // recomputes or checks that the parts add up to Dynamic, ExcessEquity or
                    // NetLiquidityValue.
                    Trace.WriteLine("╠ [PrintLog] (Margin) 1. Dynamic(" + data.Dynamic + ") = EndingBalance(" + data.EndingBalance +
                                                                  ") + GrossPL(" + data.GrossPL +
                                                                  ") + OpenTradeEquityFuture(" + data.OpenTradeEquityFuture +
                                                                  ") + OptionPremium(" + data.OptionPremium +
                                                                  ") + CashIn(" + data.CashIn +
                                                                  ") - Commission(" + data.Commission +
                                                                  ") + MVS(" + data.MVS + ")");
                    Trace.WriteLine("╠ [PrintLog] (Margin) 2. ExcessEquity(" + data.ExcessEquity + ") = Dynamic(" + data.Dynamic +
                                                                         ") - CurrMargin(" + data.CurrMargin +
                                                                         ") - FrozenMargin(" + data.FrozenMargin +
                                                                         ") - FrozenCommission(" + data.FrozenCommission +
                                                                         ") - DeliveryMargin(" + data.DeliveryMargin +
                                                                         ") - FrozenCash(" + data.FrozenCash +
                                                                         ") + Credit(" + data.Credit + ")");
                    Trace.WriteLine("╠ [PrintLog] (Margin) 3. NetLiquidityValue(" + data.NetLiquidityValue + ") = Dynamic(" + data.Dynamic + ") + MVO(" + data.MVO + ") + MVS(" + data.MVS + ")");
                }
                Trace.WriteLine("╚════════════════════════════════════════════════════");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Write_With_Both, null, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Returns true when the text holds only digits, '.' and '-'. Only characters are checked,
        /// not format, so "1-.2" passes, and an empty string also returns true because nothing
        /// matches.
        /// </summary>
        public static bool IsTextAllowed_Num(string text)
        {
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }
        /// <summary>
        /// Same test as IsTextAllowed_Num but without '-', so "12.5" passes and "-3" fails.
        /// </summary>
        public static bool IsTextAllowed_PosNum(string text)
        {
            Regex regex = new Regex("[^0-9.]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Digits only, so "42" passes and "4.2" fails. A new Regex is built on every call.
        /// </summary>
        public static bool IsTextAllowed_PosInt(string text)
        {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Builds CSV text in memory from the grid's visible columns in display order, then asks
        /// for a save path and writes the file. type picks the row class: 0 MarginData, 1
        /// ReportData, 2 PositionData, 3 and 5 ClosedPositionData, 4 ExerciseData. Every row in
        /// dataGrid.Items must be of that class.
        /// </summary>
        public static void ExportCsv(DataGrid dataGrid, string name, int type)
        {
            try
            {
                string headerString = "";
                List<string> itemStringList = new List<string>();

                // Starts one empty string per grid item. Each column found below appends its cell
                // to every row string, so the rows grow column by column.
                for (int listTodataRowCnt = 0; listTodataRowCnt < dataGrid.Items.Count; listTodataRowCnt++)
                {
                    string rowString = "";
                    itemStringList.Add(rowString);
                }

                // Walks display positions 0 to Count-1 and, for each position, searches every
                // column for the one showing there. This puts the CSV columns in the order the
                // user sees, not the declaration order.
                for (int headerSeq = 0; headerSeq < dataGrid.Columns.Count; headerSeq++)
                {
                    foreach (var dgCol in dataGrid.Columns)
                    {
                        DataGridTextColumn dataCol = dgCol as DataGridTextColumn;
                        if (dataCol != null)
                        {
                            // Hidden columns and columns at other display positions are skipped. A
                            // position whose column is hidden therefore contributes nothing to the
                            // header or the rows.
                            if (dataCol.Visibility != Visibility.Visible || dataCol.DisplayIndex != headerSeq)
                            {
                                continue;
                            }

                            // The separator is written before every column except display position
                            // 0, in both the header and each row.
                            if (headerSeq > 0)
                            {
                                headerString += ",";
                            }
                            headerString += dataCol.Header;

                            int colSeq = dataGrid.Columns.IndexOf(dataCol);
                            for (int itemSeq = 0; itemSeq < dataGrid.Items.Count; itemSeq++)
                            {
                                string contentString = itemStringList[itemSeq];
                                if (headerSeq > 0)
                                {
                                    contentString += ",";
                                }

                                // The five branches differ only in the cast. Each one reads the
                                // column binding's property off the item by reflection and appends
                                // its ToString text.
                                if (type == 0)
                                {
                                    MarginData item = dataGrid.Items[itemSeq] as MarginData;
                                    var binding = dataCol.Binding as System.Windows.Data.Binding;
                                    if (binding != null && binding.Path != null)
                                    {
                                        string path = binding.Path.Path;
                                        // The binding path must be a plain property name of the
                                        // item's class. A nested or unknown path makes GetProperty
                                        // return null, and the resulting exception reaches the
                                        // outer catch, which logs it and writes no file.
                                        object val = item.GetType().GetProperty(path).GetValue(item, null);
                                        if (val != null)
                                        {
                                            // Commas are removed, not quoted, because the values
                                            // are written unquoted. For example, a formatted
                                            // "1,234.5" is stored as "1234.5".
                                            contentString += val.ToString().Replace(",", "");
                                        }
                                        else
                                        {
                                            contentString = contentString ?? "";
                                        }
                                    }
                                    else
                                    {
                                        contentString = contentString ?? "";
                                    }
                                }
                                else if (type == 1)
                                {
                                    ReportData item = dataGrid.Items[itemSeq] as ReportData;
                                    var binding = dataCol.Binding as System.Windows.Data.Binding;
                                    if (binding != null && binding.Path != null)
                                    {
                                        string path = binding.Path.Path;
                                        object val = item.GetType().GetProperty(path).GetValue(item, null);
                                        if (val != null)
                                        {
                                            contentString += val.ToString().Replace(",", "");
                                        }
                                        else
                                        {
                                            contentString = contentString ?? "";
                                        }
                                    }
                                    else
                                    {
                                        contentString = contentString ?? "";
                                    }
                                }
                                else if (type == 2)
                                {
                                    PositionData item = dataGrid.Items[itemSeq] as PositionData;
                                    var binding = dataCol.Binding as System.Windows.Data.Binding;
                                    if (binding != null && binding.Path != null)
                                    {
                                        string path = binding.Path.Path;
                                        object val = item.GetType().GetProperty(path).GetValue(item, null);
                                        if (val != null)
                                        {
                                            contentString += val.ToString().Replace(",", "");
                                        }
                                        else
                                        {
                                            contentString = contentString ?? "";
                                        }
                                    }
                                    else
                                    {
                                        contentString = contentString ?? "";
                                    }
                                }
                                else if (type == 3)
                                {
                                    ClosedPositionData item = dataGrid.Items[itemSeq] as ClosedPositionData;
                                    var binding = dataCol.Binding as System.Windows.Data.Binding;
                                    if (binding != null && binding.Path != null)
                                    {
                                        string path = binding.Path.Path;
                                        object val = item.GetType().GetProperty(path).GetValue(item, null);
                                        if (val != null)
                                        {
                                            contentString += val.ToString().Replace(",", "");
                                        }
                                        else
                                        {
                                            contentString = contentString ?? "";
                                        }
                                    }
                                    else
                                    {
                                        contentString = contentString ?? "";
                                    }
                                }
                                else if (type == 4)
                                {
                                    ExerciseData item = dataGrid.Items[itemSeq] as ExerciseData;
                                    var binding = dataCol.Binding as System.Windows.Data.Binding;
                                    if (binding != null && binding.Path != null)
                                    {
                                        string path = binding.Path.Path;
                                        object val = item.GetType().GetProperty(path).GetValue(item, null);
                                        if (val != null)
                                        {
                                            contentString += val.ToString().Replace(",", "");
                                        }
                                        else
                                        {
                                            contentString = contentString ?? "";
                                        }
                                    }
                                    else
                                    {
                                        contentString = contentString ?? "";
                                    }
                                }
                                else if (type == 5)
                                {
                                    ClosedPositionData item = dataGrid.Items[itemSeq] as ClosedPositionData;
                                    var binding = dataCol.Binding as System.Windows.Data.Binding;
                                    if (binding != null && binding.Path != null)
                                    {
                                        string path = binding.Path.Path;
                                        object val = item.GetType().GetProperty(path).GetValue(item, null);
                                        if (val != null)
                                        {
                                            contentString += val.ToString().Replace(",", "");
                                        }
                                        else
                                        {
                                            contentString = contentString ?? "";
                                        }
                                    }
                                    else
                                    {
                                        contentString = contentString ?? "";
                                    }
                                }

                                itemStringList[itemSeq] = contentString;
                            }
                            // Only one column can occupy a given display position, so the search
                            // for this position stops at the first match.
                            break;
                        }
                        // Template columns have no single binding to reflect on. Their cells are
                        // filled only for type 1, and for any other type just the separator is
                        // appended, leaving the cell empty.
                        DataGridTemplateColumn templateCol = dgCol as DataGridTemplateColumn;
                        if (templateCol != null && templateCol.Visibility == Visibility.Visible && templateCol.DisplayIndex == headerSeq)
                        {
                            if (headerSeq > 0)
                            {
                                headerString += ",";
                            }
                            headerString += templateCol.Header;

                            int colSeq = dataGrid.Columns.IndexOf(templateCol);
                            for (int itemSeq = 0; itemSeq < dataGrid.Items.Count; itemSeq++)
                            {
                                string contentString = itemStringList[itemSeq];
                                if (headerSeq > 0)
                                {
                                    contentString += ",";
                                }

                                if (type == 1 && templateCol.Header != null)
                                {
                                    ReportData item = dataGrid.Items[itemSeq] as ReportData;

                                    // Template columns are recognised by comparing their header
                                    // text with localized resources, so a header that matches none
                                    // of these four resource texts yields an empty cell.
                                    if (templateCol.Header.ToString() == Func.GetResource("TradeReport.k20", "").ToString())
                                    {
                                        contentString += item.OrderQtyString.Replace(",", "");
                                    }
                                    else if (templateCol.Header.ToString() == Func.GetResource("TradeReport.k22", "").ToString())
                                    {
                                        contentString += item.OrderPrice.Replace(",", "");
                                    }
                                    else if (templateCol.Header.ToString() == Func.GetResource("TradeReport.k221", "").ToString())
                                    {
                                        contentString += item.StopPrice.Replace(",", "");
                                    }
                                    else if (templateCol.Header.ToString() == Func.GetResource("TradeReport.k65", "").ToString())
                                    {
                                        contentString += item.LeavesQtyString.Replace(",", "");
                                    }
                                }

                                itemStringList[itemSeq] = contentString;
                            }
                            break;
                        }
                    }
                }

                // The dialog opens only after all row text has been built. Cancelling discards
                // that work and writes nothing.
                Forms.SaveFileDialog saveDialog = new Forms.SaveFileDialog();
                saveDialog.Filter = "CSV File|*.csv";
                // Personal maps to the user's Documents folder. The suggested file name is the
                // caller's name with ".csv" appended.
                saveDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                saveDialog.Title = Func.GetResource("TradeReport.k62", "Export CSV").ToString();
                saveDialog.FileName = name + ".csv";
                if (saveDialog.ShowDialog() != Forms.DialogResult.OK)
                {
                    return;
                }

                string filePath = "";
                if (saveDialog.FileName != "")
                {
                    filePath = saveDialog.FileName;
                }
                else
                {
                    return;
                }

                try
                {
                    // FileMode.Create overwrites an existing file. Encoding.UTF8 writes a
                    // byte-order mark ahead of the header line.
                    StreamWriter streamWriter = new StreamWriter(new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8);
                    streamWriter.WriteLine(headerString);
                    for (int cnt = 0; cnt < itemStringList.Count; cnt++)
                    {
                        streamWriter.WriteLine(itemStringList[cnt]);
                    }
                    // Close flushes the buffered lines. If a WriteLine throws before this point,
                    // the stream is left open and the error goes to the message box below.
                    streamWriter.Close();
                }
                catch (Exception ex2)
                {
                    // File errors, such as a locked or read-only target, are shown to the user.
                    // Errors from building the text go to the outer catch and are only logged.
                    Forms.MessageBox.Show(ex2.Message);
                }
            }
            catch (Exception ex1)
            {
                Func.SystemLogger(Define.LogStatus.Write_With_Both, null, $"{ex1.Message}{Environment.NewLine}{ex1.StackTrace}");
            }
        }

        /// <summary>
        /// Sends one stock order through TradeAPI.NewOrder2. Price and StopPrice arrive as display
        /// strings and are converted per order type, and a negative return code opens a modal error
        /// dialog naming the symbol.
        /// </summary>
        public static void NewOrderStock(string BrokerID, string Account, string Symbol, int Side, int Qty, string Price, string StopPrice, int OrderType, int TimeInForce)
        {
            try
            {
                // An empty account or broker returns silently, before anything is built, logged or
                // sent.
                if (Account == "" || BrokerID == "")
                {
                    return;
                }

                NOPStock nop = new NOPStock();
                nop.Symbol = Symbol;
                nop.BrokerID = BrokerID;
                nop.Account = Account;
                nop.OrderQty = Qty;
                // UserKey1 carries the logged-in member ID and UserKey3 a fixed "OrderTicket" tag.
                // UserKey2 is filled after the switch.
                nop.UserKey1 = Member.MemberID;
                nop.UserKey3 = "OrderTicket";
                nop.TimeInForce = TimeInForce;
                nop.OrderType = OrderType;

                // Only Lmt, SLmt and SyntheticLmt send a converted limit price. Every market-style
                // and exchange-matched type here sends "0", and an OrderType with no case leaves
                // Price and StopPrice at whatever NOPStock holds by default.
                switch (OrderType)
                {
                    case (int)ADIOrderType.Mkt:
                        nop.Price = "0";
                        break;
                    case (int)ADIOrderType.Lmt:
                        // ConvertToTrade turns the display price string into the symbol's integer
                        // trade representation. The long is then sent as a string.
                        long Price_limit = Util.ConvertToTrade(Symbol, Price);
                        nop.Price = Price_limit.ToString();
                        break;
                    // Plain stop types are sent with Synthetic.no and keep their own OrderType.
                    case (int)ADIOrderType.SMkt:
                        nop.Synthetic = (int)Synthetic.no;
                        long StopPrice_SMkt = Util.ConvertToTrade(Symbol, StopPrice);
                        nop.StopPrice = StopPrice_SMkt.ToString();
                        nop.Price = "0";
                        break;
                    case (int)ADIOrderType.SLmt:
                        nop.Synthetic = (int)Synthetic.no;
                        long StopPrice_SLmt = Util.ConvertToTrade(Symbol, StopPrice);
                        nop.StopPrice = StopPrice_SLmt.ToString();
                        long Price_SLmt = Util.ConvertToTrade(Symbol, Price);
                        nop.Price = Price_SLmt.ToString();
                        break;
                    // The synthetic variants are rewritten to the matching plain stop type with
                    // Synthetic.yes, so the API never receives SyntheticMkt or SyntheticLmt as the
                    // order type.
                    case (int)ADIOrderType.SyntheticMkt:              //停損觸發市價單
                        nop.OrderType = (int)ADIOrderType.SMkt;
                        nop.Synthetic = (int)Synthetic.yes;
                        long StopPrice_SyntheticMkt = Util.ConvertToTrade(Symbol, StopPrice);
                        nop.StopPrice = StopPrice_SyntheticMkt.ToString();
                        nop.Price = "0";
                        break;
                    case (int)ADIOrderType.SyntheticLmt:              //停損觸發限價單
                        nop.OrderType = (int)ADIOrderType.SLmt;
                        nop.Synthetic = (int)Synthetic.yes;
                        long StopPrice_SyntheticLmt = Util.ConvertToTrade(Symbol, StopPrice);
                        nop.StopPrice = StopPrice_SyntheticLmt.ToString();
                        long Price_SyntheticLmt = Util.ConvertToTrade(Symbol, Price);
                        nop.Price = Price_SyntheticLmt.ToString();
                        break;
                    case (int)ADIOrderType.MarketCenterMkt:            //交易所撮合市價
                        nop.Price = "0";
                        break;
                    case (int)ADIOrderType.MarketCenterLmt:            //交易所撮合限價
                        nop.Price = "0";
                        break;
                    case (int)ADIOrderType.CrossMktLmt:                //盤中零股限價單(含撮合/沖銷)
                        nop.Price = "0";
                        break;
                    case (int)ADIOrderType.PreMatchMkt:                //開市前撮合市價單
                        nop.Price = "0";
                        break;
                    case (int)ADIOrderType.PreMatchLmt:                //開市前撮合限價單
                        nop.Price = "0";
                        break;
                }

                string MSG = "";

                // Side is sent unchanged. MSG only labels it, so a side other than Buy or Sell
                // still goes out, with an empty label.
                switch (Side)
                {
                    case (int)ADISide.Buy:
                        MSG = "Buy";
                        break;
                    case (int)ADISide.Sell:
                        MSG = "Sell";
                        break;
                }
                nop.Side = Side;

                // For example, Side Buy with Qty 5 gives "Buy Qty=5", and UserKey2 becomes
                // {"MSG":"Buy Qty=5"} as compact JSON.
                MSG = MSG + " Qty=" + Qty;

                JObject obj = new JObject();
                obj["MSG"] = MSG;
                nop.UserKey2 = obj.ToString(Newtonsoft.Json.Formatting.None);

                // With no TradeAPI nothing is sent, logged or shown.
                if(ToggleButtons.TradeAPI != null)
                {
                    // The return value is the only success signal used here: the full order is
                    // logged either way, and only a negative value is treated as an error.
                    int result = ToggleButtons.TradeAPI.NewOrder2((int)ADIFuncCode.NewOrder_Stock, nop);
                    
                    Func.SystemLogger(LogStatus.Write, Application.Current, "[New Order] ret=" + result + " ●[Symbol]" + nop.Symbol + " ●[BrokerID]" + nop.BrokerID + " ●[Account]" + nop.Account + 
                                                                        " ●[OrderQty]" + nop.OrderQty + " ●[UserKey1]" + nop.UserKey1 + " ●[UserKey2]" + nop.UserKey2 + 
                                                                        " ●[UserKey3]" + nop.UserKey3 + " ●[Side]" + nop.Side + " ●[OrderType]" + nop.OrderType + 
                                                                        " ●[TimeInForce]" + nop.TimeInForce + " ●[Price]" + nop.Price + " ●[StopPrice]" + nop.StopPrice + 
                                                                        " ●[ExtCommands]" + nop.ExtCommands + " ●[Synthetic]" + nop.Synthetic);
                    if (result < 0)
                    {
                        string symbolName = Util.GetSymbolName(nop.Symbol);
                        string errormessage = Util.GetNewOrderErrorMsg(result);
                        Func.SystemLogger(Define.LogStatus.Write, Application.Current, "[New Order] error message = " + errormessage + " symbol = " + nop.Symbol);
                        // ShowDialog blocks this call until the user dismisses the dialog. The
                        // dialog is a WPF window, so this path must run on the UI thread.
                        var dialog = new DialogWindow((int)Define.DialogType.OK, true, "", "");
                        dialog.Owner = Prop.MainWindow;
                        dialog.text1.Text = errormessage + Environment.NewLine + "(" + symbolName + ")";
                        dialog.ShowDialog();
                    }
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.Write_With_Both, Application.Current, $"{exc.Message}{Environment.NewLine}{exc.StackTrace}");
            }
        }

        /// <summary>
        /// Futures and options version of NewOrderStock. It follows the same price conversion,
        /// synthetic remapping, UserKey2 JSON and error dialog, and it also sends PositionEffect,
        /// SlicedType and DiscloseQty exactly as the caller passes them.
        /// </summary>
        public static void NewOrderFutureOption(string BrokerID, string Account, string Symbol, int Side, int Qty, string Price, string StopPrice, int OrderType, int TimeInForce, int PositionEffect, int SlicedType, int DiscloseQty)
        {
            try
            {
                if (Account == "" || BrokerID == "")
                {
                    return;
                }

                NOPFutOpt nop = new NOPFutOpt();
                nop.Symbol = Symbol;
                nop.BrokerID = BrokerID;
                nop.Account = Account;
                nop.OrderQty = Qty;
                nop.UserKey1 = Member.MemberID;
                nop.UserKey3 = "OrderTicket";
                nop.TimeInForce = TimeInForce;
                nop.PositionEffect = PositionEffect;
                nop.OrderType = OrderType;
                nop.SlicedType = SlicedType;
                nop.DiscloseQty = DiscloseQty;

                // The block-bodied cases behave the same as the single-line ones. Only Lmt, SLmt
                // and SyntheticLmt send a converted limit price.
                switch (OrderType)
                {
                    case (int)ADIOrderType.Mkt:
                        nop.Price = "0";
                        break;
                    case (int)ADIOrderType.Lmt:
                        long Price_limit = Util.ConvertToTrade(Symbol, Price);
                        nop.Price = Price_limit.ToString();
                        break;
                    case (int)ADIOrderType.SMkt:
                        nop.Synthetic = (int)Synthetic.no;
                        long StopPrice_SMkt = Util.ConvertToTrade(Symbol, StopPrice);
                        nop.StopPrice = StopPrice_SMkt.ToString();
                        nop.Price = 0.ToString();
                        break;
                    case (int)ADIOrderType.SLmt:
                        {
                            nop.Synthetic = (int)Synthetic.no;
                            long StopPrice_SLmt = Util.ConvertToTrade(Symbol, StopPrice);
                            nop.StopPrice = StopPrice_SLmt.ToString();
                            long Price_SLmt = Util.ConvertToTrade(Symbol, Price);
                            nop.Price = Price_SLmt.ToString();
                            break;
                        }
                    case (int)ADIOrderType.SyntheticMkt:
                        {
                            nop.OrderType = (int)ADIOrderType.SMkt;
                            nop.Synthetic = (int)Synthetic.yes;
                            long StopPrice_SyntheticMkt = Util.ConvertToTrade(Symbol, StopPrice);
                            nop.StopPrice = StopPrice_SyntheticMkt.ToString();
                            nop.Price = 0.ToString();
                            break;
                        }
                    case (int)ADIOrderType.SyntheticLmt:
                        {
                            nop.OrderType = (int)ADIOrderType.SLmt;
                            nop.Synthetic = (int)Synthetic.yes;
                            long StopPrice_SyntheticLmt = Util.ConvertToTrade(Symbol, StopPrice);
                            nop.StopPrice = StopPrice_SyntheticLmt.ToString();
                            long Price_SyntheticLmt = Util.ConvertToTrade(Symbol, Price);
                            nop.Price = Price_SyntheticLmt.ToString();
                            break;
                        }
                    case (int)ADIOrderType.MarketCenterMkt:            //交易所撮合市價
                        nop.Price = "0";
                        break;
                    case (int)ADIOrderType.MarketCenterLmt:            //交易所撮合限價
                        nop.Price = "0";
                        break;
                    case (int)ADIOrderType.CrossMktLmt:                //盤中零股限價單(含撮合/沖銷)
                        nop.Price = "0";
                        break;
                    case (int)ADIOrderType.PreMatchMkt:                //開市前撮合市價單
                        nop.Price = "0";
                        break;
                    case (int)ADIOrderType.PreMatchLmt:                //開市前撮合限價單
                        nop.Price = "0";
                        break;
                }

                string MSG = "";

                switch (Side)
                {
                    case (int)ADISide.Buy:
                        MSG = "Buy";
                        break;
                    case (int)ADISide.Sell:
                        MSG = "Sell";
                        break;
                }
                nop.Side = Side;

                MSG = MSG + " Qty=" + Qty;

                JObject obj = new JObject();
                obj["MSG"] = MSG;
                nop.UserKey2 = obj.ToString(Newtonsoft.Json.Formatting.None);

                // result keeps 0 when TradeAPI is null, which the error check never sees because
                // it sits inside the same null guard.
                int result = 0;
                if (ToggleButtons.TradeAPI != null)
                {
                    result = ToggleButtons.TradeAPI.NewOrder2((int)ADIFuncCode.NewOrder_FutOpt, nop);
                    // This log line also prints touch, group and sliced fields that this method
                    // never sets, so they show NOPFutOpt's defaults.
                    Func.SystemLogger(LogStatus.Write, Application.Current, "[New Order] ret=" + result + " ●[Symbol]" + nop.Symbol + " ●[BrokerID]" + nop.BrokerID + " ●[Account]" + nop.Account + " ●[OrderQty]" + nop.OrderQty + " ●[UserKey1]" + nop.UserKey1 + " ●[UserKey2]" + nop.UserKey2 + " ●[UserKey3]" + nop.UserKey3 + " ●[Side]" + nop.Side + " ●[OrderType]" + nop.OrderType + " ●[PositionEffect]" + nop.PositionEffect + " ●[TimeInForce]" + nop.TimeInForce + " ●[Price]" + nop.Price + " ●[StopPrice]" + nop.StopPrice + " ●[TouchPrice]" + nop.TouchPrice + " ●[TouchField]" + nop.TouchField + " ●[TouchCondition]" + nop.TouchCondition + " ●[GroupType]" + nop.GroupType + " ●[GroupID]" + nop.GroupID + " ●[ExtCommands]" + nop.ExtCommands + " ●[Synthetic]" + nop.Synthetic + " ●[SlicedType]" + nop.SlicedType + " ●[DiscloseQty]" + nop.DiscloseQty);
                    if (result < 0)
                    {
                        string symbolName = Util.GetSymbolName(nop.Symbol);
                        string errormessage = Util.GetNewOrderErrorMsg(result);
                        Func.SystemLogger(LogStatus.Write, Application.Current, "[New Order] error message = " + errormessage + " symbol = " + nop.Symbol);
                        var dialog = new DialogWindow((int)Define.DialogType.OK, true, "", "");
                        dialog.Owner = Prop.MainWindow;
                        dialog.text1.Text = errormessage + Environment.NewLine + "(" + symbolName + ")";
                        dialog.ShowDialog();
                    }
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(LogStatus.Write_With_Both, Application.Current, $"{exc.Message}{Environment.NewLine}{exc.StackTrace}");
            }
        }

        public static void RestoreDataGridColumnInfo(DataGrid dg, string param, object obj)
        {
            
        }

        /// <summary>
        /// Saves the grid's column layout as comma-joined DisplayIndex values in Columns
        /// declaration order. For example, three columns with the last two swapped store "0,2,1"
        /// under the key param.
        /// </summary>
        public static void SaveDataGridColumnInfo(DataGrid dg, string param, object obj)
        {
            try
            {
                List<int> indexList = new List<int>();
                foreach (DataGridColumn column in dg.Columns)
                {
                    indexList.Add(column.DisplayIndex);
                }
                Func.SetAppCommonProperty(param, string.Join(",", indexList.ToArray()));
                // The property is set locally first; this message then passes obj and param to
                // Func.SendMessage with MessageType.SaveCommonProperty.
                Func.SendMessage(obj, MessageType.SaveCommonProperty, null, param);
            }
            catch (Exception ex)
            {
                // Message and stack trace are logged as two separate entries.
                Func.SystemLogger(LogStatus.Write_With_Both, obj, ex.Message);
                Func.SystemLogger(LogStatus.Write_With_Both, obj, ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps a price to a color code: 0 neutral, 1 above reference, 2 below reference, 3 at or
        /// over upper, 4 at or under lower. Codes 3 and 4 are possible only with type 1. For
        /// example, with reference 100, upper 110 and lower 90, the value 105 gives 1 and 110 gives
        /// 3.
        /// </summary>
        public static int getColorType(int type, long value, long reference, long upper, long lower)
        {
            // 類型/數值/昨收/漲停/跌停
            if (value == long.MinValue) return 0;
            // Without usable upper and lower limits, zero or long.MinValue, the method falls back
            // to the plain above/below coloring of type 0.
            if (upper == 0 || lower == 0 || upper == long.MinValue || lower == long.MinValue)
            {
                type = 0; //使用之前沒有輸入漲停/跌停的固定色
            }

            if (type == 0)
            {
                //紅漲綠跌(BSPreference=0)
                if (value == 0) { return 0; }
                // Zero and the reference itself are both neutral, so the limit checks below never
                // color a value equal to the reference, even if it also equals a limit.
                if (value == reference) { return 0; }
                if (value > reference) { return 1; }//紅
                if (value < reference) { return 2; }//綠
                return 0;
            }
            else if (type == 1)
            {
                //紅漲停綠跌停（顏色反轉）(BSPreference=1)
                if (value == 0) { return 0; }
                if (value == reference) { return 0; }
                // Limits are tested before the plain comparison, so a value at or beyond a limit
                // gets 3 or 4 instead of 1 or 2.
                if (value >= upper) { return 3; } //粉紅
                if (value <= lower) { return 4; } //青
                if (value > reference) { return 1; } //紅
                if (value < reference) { return 2; } //綠
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Returns the underlying symbol for a derivative symbol and caches it by the first five
        /// dot-separated segments. When the fifth segment parses as an integer, it first tries
        /// Underlying.segment and checks that candidate with a quote SymbolLookup; if the lookup
        /// finds nothing, it rebuilds the suffix. Errors are logged and ret holds whatever was set
        /// before the failure.
        /// </summary>
        public static string GetUnderlying(string symbol)
        {
            string ret = "";
            try
            {
                string[] symArray = symbol.Split('.');
                string prodKey = "";
                // Symbols with fewer than five segments get no cache key, so the cache is not
                // consulted for them.
                if (symArray.Length >= 5)
                {
                    prodKey = symArray[0] + "." + symArray[1] + "." + symArray[2] + "." + symArray[3] + "." + symArray[4];
                }
                if (prodKey != "" && dict_product_underlying.ContainsKey(prodKey))
                {
                    return dict_product_underlying[prodKey];
                }
                // Cache miss: InstrumentInfo.Underlying is the answer unless the strike-style
                // adjustment below applies.
                TCoreAPI.Util.InstrumentInfo instInfo = TCoreAPI.Util.GetInstrumentInfo(symbol);
                ret = instInfo.Underlying;
                string [] symbolSplitArray = symbol.Split('.');
                int strikePrice = 0;
                if( symbolSplitArray.Length > 4 && int.TryParse(symbolSplitArray[4], out strikePrice) )
                {
                    // The integer is split into its last two digits and the rest. For example,
                    // 2405 gives 24 and 5.
                    int monthPart = strikePrice / 100;
                    int pricePart = strikePrice % 100;
                    // The last two digits are raised to the next multiple of 3 strictly above
                    // them, so 5 becomes 6 and 6 becomes 9. The fallback suffix for 2405 is
                    // therefore "2406".
                    pricePart = ((pricePart / 3) + 1) * 3;
                    ret = $"{instInfo.Underlying}.{strikePrice}";
                    // The quote API confirms whether Underlying.2405 exists as a symbol. Only an
                    // empty result switches to the adjusted suffix.
                    List<string> list_symbol = TCoreAPI.Quote.SymbolLookup(UserControl4.QuoteAPI, 0, ret);
                    if (list_symbol.Count == 0)
                    {
                        ret = $"{instInfo.Underlying}.{monthPart}{pricePart.ToString("D2")}";
                        Func.SystemLogger(LogStatus.Write, null, "[GetUnderlying] symbol=" + symbol + " underlying=" + ret);
                    }
                }
                // The result, including the plain Underlying value, is stored for later calls with
                // the same five-segment prefix.
                dict_product_underlying[prodKey] = ret;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Write_With_Both, null, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
            return ret;
        }
        public static Dictionary<string, string> dict_product_underlying = new Dictionary<string, string>();

        public static Dictionary<string, long> dict_symbol_tradingPrice = new Dictionary<string, long>();
        /// <summary>
        /// Splits a two-leg spread symbol "A^B" into the full symbols of both legs. The second leg
        /// is rebuilt from the first leg's first three segments plus the text after '^'. It acts
        /// only when '^' is not the first character and both outputs are still empty, so leg
        /// symbols the caller already knows are kept.
        /// </summary>
        public static void GetSymbolAB(string _Symbol, ref string _SymbolA, ref string _SymbolB)
        {
            try
            {
                if (_Symbol.IndexOf("^") > 0 && _SymbolA == "" && _SymbolB == "")
                {
                    string[] symArray = _Symbol.Split('^');

                    // TC.FO spreads mix a future and an option. For example, "TC.FO.ABC.C.X1^X2"
                    // gives A "TC.O.ABC.C.X1" and B "TC.F.ABC.X2", and a leg without ".C." or
                    // ".P." gives A "TC.F.ABC.X1" and B "TC.O.ABC.X2".
                    if (symArray[0].StartsWith("TC.FO."))
                    {
                        if (symArray[0].Contains(".C.") || symArray[0].Contains(".P."))
                        {
                            _SymbolA = symArray[0].Replace("TC.FO", "TC.O");
                            string[] symArray2 = _SymbolA.Split('.');
                            _SymbolB = "TC.F." + symArray2[2] + "." + symArray[1];
                        }
                        else
                        {
                            _SymbolA = symArray[0].Replace("TC.FO", "TC.F");
                            string[] symArray2 = _SymbolA.Split('.');
                            _SymbolB = "TC.O." + symArray2[2] + "." + symArray[1];
                        }
                    }
                    else
                    {
                        // For other prefixes, a trailing 2 in F2 or O2 is dropped and both legs
                        // share A's first three segments. For example, "TC.F2.ABC.X1^X2" gives
                        // "TC.F.ABC.X1" and "TC.F.ABC.X2".
                        _SymbolA = symArray[0].Replace("TC.F2", "TC.F").Replace("TC.O2", "TC.O");
                        string[] symArray2 = _SymbolA.Split('.');
                        _SymbolB = symArray2[0] + "." + symArray2[1] + "." + symArray2[2] + "." + symArray[1];
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills the product and product-name strings shown for a symbol. A spread-type label is
        /// resolved first. Without one, the method uses the instrument's own names, or the leg
        /// names joined by " &amp; ". With one, the label is prefixed and the leg names or raw leg
        /// text are appended. Empty results fall back to the symbol, and an empty name falls back
        /// to the product.
        /// </summary>
        public static void GetProductAndProductName(string _Symbol, string _SymbolA, string _SymbolB, string _SpreadType, string _SpreadTypeString, ref string _Product, ref string _ProductName)
        {
            try
            {
                string spreadTypeStr = "";
                string[] symArray = _Symbol.Split('.');
                // The third segment of the symbol selects a region-specific resource,
                // "TCoreAPI.SpreadType.k" + type + "." + that segment, which is tried first.
                if( symArray.Length >= 3 )
                {
                    string locale = symArray[2];
                    spreadTypeStr = Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType + "." + locale, "").ToString();
                }
                // A non-empty _SpreadTypeString from the caller overrides the resource lookup.
                if (!string.IsNullOrEmpty(_SpreadTypeString))
                {
                    spreadTypeStr = _SpreadTypeString;
                }
                // If neither gave text, the resource without the region suffix is tried.
                if (spreadTypeStr == "")
                {
                    spreadTypeStr = Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType, "").ToString();
                }
                // Spread type absent or "0", or no label found, means the symbol is named like an
                // ordinary instrument.
                if (string.IsNullOrEmpty(_SpreadType) || _SpreadType == "0" || string.IsNullOrEmpty(spreadTypeStr))
                {
                    if (_Symbol.IndexOf("^") > 0)
                    {
                        // A spread with both legs known shows "ShowNameA & ShowNameB", and its
                        // name is built the same way. Without both legs, only _Product is set
                        // here, to the raw symbol.
                        if (_SymbolA != "" && _SymbolB != "")
                        {
                            string Product_A = TCoreAPI.Util.GetProductShowName(_SymbolA);
                            string Product_B = TCoreAPI.Util.GetProductShowName(_SymbolB);
                            _Product = Product_A + " & " + Product_B;

                            string ProductName_A = TCoreAPI.Util.GetSymbolName(_SymbolA);
                            string ProductName_B = TCoreAPI.Util.GetSymbolName(_SymbolB);
                            _ProductName = ProductName_A + " & " + ProductName_B;

                        }
                        else
                        {
                            _Product = _Symbol;
                        }
                    }
                    else
                    {
                        _Product = TCoreAPI.Util.GetProductShowName(_Symbol);
                        _ProductName = TCoreAPI.Util.GetSymbolName(_Symbol);
                    }
                }
                else
                {
                    // With a label, both outputs start from it and get the leg text appended. For
                    // example, label "Spread" with legs named X and Y gives "Spread X & Y".
                    _Product = spreadTypeStr;
                    _ProductName = spreadTypeStr;

                    string AppendText_A = TCoreAPI.Util.GetProductShowName(_SymbolA);
                    string AppendText_B = TCoreAPI.Util.GetProductShowName(_SymbolB);
                    if (AppendText_A != "" && AppendText_B != "")
                    {
                        _Product = _Product + " " + AppendText_A + " & " + AppendText_B;
                    }
                    else
                    {
                        // When the legs have no show names, the raw symbol text is used: segments
                        // from the fourth onward of the part before '^', and the whole part after
                        // it. For example, "TC.F.ABC.X1^X2" appends "X1 & X2".
                        string[] tmpSym = _Symbol.Split('^');
                        if(tmpSym.Length > 1)
                        {
                            AppendText_A = tmpSym[0];
                            string[] ayySymbol = AppendText_A.Split('.');
                            // A first part with three or fewer segments is used whole. The join
                            // result is also replaced by the whole part if it comes out empty.
                            if (ayySymbol.Length > 3)
                            {
                                AppendText_A = "";
                                for (int i = 3; i < ayySymbol.Length; ++i)
                                {
                                    if (AppendText_A.Length > 0) AppendText_A += ".";
                                    AppendText_A += ayySymbol[i];
                                }
                            }
                            if (AppendText_A == "")
                            {
                                AppendText_A = tmpSym[0];
                            }
                            AppendText_B = tmpSym[1];
                            _Product = _Product + " " + AppendText_A + " & " + AppendText_B;
                        }
                        else
                        {
                            string proShowName = TCoreAPI.Util.GetProductShowName(_Symbol);
                            if (proShowName != "")
                            {
                                _Product = proShowName;
                            }
                            else
                            {
                                _Product = _Symbol;
                            }
                        }
                    }

                    // Repeats the same resolution for the display name, using GetSymbolName
                    // instead of GetProductShowName.
                    string AppendText_Name_A = TCoreAPI.Util.GetSymbolName(_SymbolA);
                    string AppendText_Name_B = TCoreAPI.Util.GetSymbolName(_SymbolB);
                    if (AppendText_Name_A != "" && AppendText_Name_B != "")
                    {
                        _ProductName = _ProductName + " " + AppendText_Name_A + " & " + AppendText_Name_B;
                    }
                    else{
                        string[] tmpSym = _Symbol.Split('^');
                        if(tmpSym.Length > 1)
                        {
                            AppendText_Name_A = tmpSym[0];
                            string[] ayySymbol = AppendText_Name_A.Split('.');
                            if (ayySymbol.Length > 3)
                            {
                                AppendText_Name_A = "";
                                for (int i = 3; i < ayySymbol.Length; ++i)
                                {
                                    if (AppendText_Name_A.Length > 0) AppendText_Name_A += ".";
                                    AppendText_Name_A += ayySymbol[i];
                                }
                            }
                            if (AppendText_Name_A == "")
                            {
                                AppendText_Name_A = tmpSym[0];
                            }
                            AppendText_Name_B = tmpSym[1];
                            _ProductName = _ProductName + " " + AppendText_Name_A + " & " + AppendText_Name_B;
                        }
                        else
                        {
                            string symbolName = TCoreAPI.Util.GetSymbolName(_Symbol);
                            if (symbolName != "")
                            {
                                _ProductName = symbolName;
                            }
                            else
                            {
                                _ProductName = _Symbol;
                            }
                        }
                    }
                }
                // Final fallbacks: an empty product becomes the raw symbol, and an empty name
                // copies the product after that step, so neither output stays empty unless an
                // exception cut the method short.
                if (_Product == "") _Product = _Symbol;
                if (_ProductName == "") _ProductName = _Product;
            }
            catch (Exception)
            {
            }
        }

        public static List<string> list_filter_position_symbol = new List<string>();    //帳號下的子帳設定過濾期權持倉查詢
        /// <summary>
        /// Expands a comma-separated list of account keys. For example, "G1,B-A" with G1 in
        /// accountGroupDetail holding ["B1:A1","B2:A2"] gives ["B1-A1","B2-A2","B-A"]. Order
        /// follows the input and duplicates are kept.
        /// </summary>
        public static List<string> GetSubBrokerAccountList(string broker_acc)
        {
            List<string> broker_acc_list = new List<string>();
            try
            {
                string[] broker_accs = broker_acc.Split(',');
                foreach (string one in broker_accs)
                {
                    // Only keys present in accountGroupDetail are expanded. Anything else is
                    // copied through unchanged, even if it is not a broker-account pair.
                    if (accountGroupDetail.ContainsKey(one))
                    {
                        List<string> list = accountGroupDetail[one];
                        foreach (string boker_acc_pair in list)
                        {
                            string[] boker_acc_pair_arr = boker_acc_pair.Split(':');
                            // Each group member is stored as "broker:account" and is rewritten
                            // with '-' between the two parts. Entries without ':' are dropped, and
                            // anything after a second ':' is ignored.
                            if (boker_acc_pair_arr.Length > 1)
                            {
                                string _broker = boker_acc_pair_arr[0];
                                string _acc = boker_acc_pair_arr[1];
                                broker_acc_list.Add(_broker + "-" + _acc);
                            }
                        }
                    }
                    else
                    {
                        broker_acc_list.Add(one);
                    }
                }
            }
            catch (Exception)
            {
            }
            return broker_acc_list;
        }

        public static Dictionary<string, string> dict_broker_id_name = new Dictionary<string, string>();


        /// <summary>
        /// These maps are ConcurrentDictionary and tolerate concurrent access. The m_dict_ maps
        /// from m_dict_AccMVO onward are plain Dictionary, which gives no thread safety of its own.
        /// </summary>
        public static ConcurrentDictionary<string, ADIAccount> accountMap = new ConcurrentDictionary<string, ADIAccount>();

        public static ConcurrentDictionary<string, ADIAccount> accountGroupMap = new ConcurrentDictionary<string, ADIAccount>();

        public static ConcurrentDictionary<string, List<string>> accountGroupDetail = new ConcurrentDictionary<string, List<string>>();

        /// <summary>
        /// All keys in these maps are strings and no key format is enforced here. Callers must
        /// agree on how keys are built when reading and writing.
        /// </summary>
        public static ConcurrentDictionary<string, RPTExecutionReport> reportMap = new ConcurrentDictionary<string, RPTExecutionReport>();

        public static ConcurrentDictionary<string, ADIMargin> marginMap = new ConcurrentDictionary<string, ADIMargin>();

        public static ConcurrentDictionary<string, decimal> m_dict_AccPL = new ConcurrentDictionary<string, decimal>();

        public static ConcurrentDictionary<string, decimal> m_dict_AccPLFuture = new ConcurrentDictionary<string, decimal>();

        public static ConcurrentDictionary<string, ReportData> dict_reportData = new ConcurrentDictionary<string, ReportData>();

        public static ConcurrentDictionary<string, MarginData> dict_marginData = new ConcurrentDictionary<string, MarginData>();

        public static Dictionary<string, decimal> m_dict_AccMVO = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_AccMVS = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_AccOTEnPL = new Dictionary<string, decimal>();

        public static Dictionary<string, int> m_dict_Status = new Dictionary<string, int>();

        public static Dictionary<string, decimal> m_dict_UsedMargin = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_FrozenMargin = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_Commission = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_OpenAmount = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_CloseAmount = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_CloseProfitByDate = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_CloseProfitByTrade = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_PreMargin = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_FrozenCash = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_CashIn = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_StrikeFrozen = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_StrikeFrozenAmount = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_AbandonFrozen = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_CombLongPosition = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_CombShortPosition = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_CombLongFrozen = new Dictionary<string, decimal>();

        public static Dictionary<string, decimal> m_dict_CombShortFrozen = new Dictionary<string, decimal>();


        public static double ColsedPositionHeight = 90d;

        public static Dictionary<string, string> dict_reportID_symbol = new Dictionary<string, string>();

        /// <summary>
        /// Two-level maps: an outer string key selects an inner dictionary of string keys to int
        /// quantities. Inner dictionaries must be created before they are written to.
        /// </summary>
        public static Dictionary<string, Dictionary<string, int>> dict_acc_reportID_workBuyQty = new Dictionary<string, Dictionary<string, int>>();

        public static Dictionary<string, Dictionary<string, int>> dict_acc_reportID_workSellQty = new Dictionary<string, Dictionary<string, int>>();

        public static Dictionary<string, FastOrderBoxMainWindow> dict_orderWin = new Dictionary<string, FastOrderBoxMainWindow>();

        public static int frac_Delta = 4;

        public static int frac_Gamma = 4;

        public static int frac_Theta = 4;

        public static int frac_Vega = 4;

        public static int frac_Rho = 4;

        public static int frac_IV = 2;

        /// <summary>
        /// Clamps an Xceed up-down control's value into [Minimum, Maximum] and rewrites its Text to
        /// match. For example, an IntegerUpDown with Maximum 100 and Value 150 ends at 100 and
        /// shows "100". Other object types are ignored.
        /// </summary>
        public static void CheckInputValueVaild(object obj)
        {
            try
            {
                if (obj is IntegerUpDown)
                {
                    IntegerUpDown upDown = obj as IntegerUpDown;
                    // Reading .Value on a null Value, Maximum or Minimum throws
                    // InvalidOperationException. The empty catch swallows it and leaves the
                    // control untouched.
                    int data = upDown.Value.Value;
                    int max = upDown.Maximum.Value;
                    int min = upDown.Minimum.Value;
                    int newData = data;
                    if (newData > max)
                    {
                        newData = max;
                    }
                    // The minimum is applied second, so if Minimum exceeds Maximum the result is
                    // Minimum.
                    if (newData < min)
                    {
                        newData = min;
                    }
                    upDown.Value = newData;
                    // Text is set explicitly as well as Value so the displayed text is replaced
                    // with the clamped number at once, using String.Format's default culture
                    // formatting.
                    upDown.Text = String.Format("{0}", newData);
                }
                else if (obj is DecimalUpDown)
                {
                    DecimalUpDown upDown = obj as DecimalUpDown;
                    decimal data = upDown.Value.Value;
                    decimal max = upDown.Maximum.Value;
                    decimal min = upDown.Minimum.Value;
                    decimal newData = data;
                    if (newData > max)
                    {
                        newData = max;
                    }
                    if (newData < min)
                    {
                        newData = min;
                    }
                    upDown.Value = newData;
                    upDown.Text = String.Format("{0}", newData);
                }
                else if (obj is DoubleUpDown)
                {
                    DoubleUpDown upDown = obj as DoubleUpDown;
                    // DoubleUpDown's Value, Maximum and Minimum are read as doubles and clamped
                    // the same way as the integer and decimal cases.
                    double data = (double)upDown.Value.Value;
                    double max = (double)upDown.Maximum.Value;
                    double min = (double)upDown.Minimum.Value;
                    double newData = data;
                    if (newData > max)
                    {
                        newData = max;
                    }
                    if (newData < min)
                    {
                        newData = min;
                    }
                    upDown.Value = newData;
                    upDown.Text = String.Format("{0}", newData);
                }
            }
            catch (Exception)
            {
            }
        }

    }

}
