/*
 * Sums open and day P/L for the current account group into a shared total and refreshes the
 * position grid through a one-shot timer. The timer callback posts SetFilter back to the UI
 * thread. The rest builds and handles the grid's right-click menu. The right-button handler
 * records the clicked column and position row, and the menu click handler uses them to freeze
 * columns, launch the DOM app or publish a chart topic. Column visibility and order are saved to,
 * and restored from, two comma-separated app properties kept in column-collection order. RTD copy
 * builds tab-separated spreadsheet formulas on the clipboard from RTDHeader and RTDList.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using I4Framework;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using static Order.ToggleButtons;

namespace Order
{
    /// <summary>
    /// UserControl4.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl4 : UserControl
    {
        #region 自定義方法

        /// <summary>
        /// 統計損益
        /// </summary>
        void PositionDataSumChange()
        {
            // Any exception in this outer block is logged, and SumPositionData keeps its previous
            // totals, because both fields are written only at the very end.
            try
            {
                // Allowed accounts are keys of the form "BrokerID-Account" for the current group.
                // Margins and positions are matched against this list using the same
                // concatenation.
                List<string> ltBrokerAcc = Common.dict_groupID_showAcc[ToggleButtons.groupID].ToList();

                // Both accumulators are in the selected margin currency and start at zero, so a
                // group with no matching positions writes 0 to both totals.
                decimal openpl = 0;
                decimal dayopl = 0;

                #region 統計貨幣
                // The currency combo rebuild has its own try, so a failure while filling the combo
                // still lets the P/L totals below be computed.
                try
                {
                    // ltCurr collects the currency of every margin that passes the group check and
                    // the optional account filter. Duplicates may be added because only membership
                    // is tested later.
                    List<string> ltCurr = new List<string>();
                    foreach (MarginData md in Common.list_all_margin.ToList())
                    {
                        // An empty list_filter_brokerAcc means no account filter, so every account
                        // in the group passes the inner test.
                        if (ltBrokerAcc.Contains(md.BrokerID + "-" + md.Account))
                            if (list_filter_brokerAcc.Count <= 0 || list_filter_brokerAcc.Contains(md.BrokerID + "-" + md.Account))
                            {
                                ltCurr.Add(md.CurrencyToSystem);
                                // The Contains check keeps each currency in the combo once,
                                // however many accounts use it.
                                if (!Cbx_Currency.Items.Contains(md.CurrencyToSystem))
                                {
                                    Cbx_Currency.Items.Add(md.CurrencyToSystem);
                                }
                            }
                    }
                    //移除不需要的貨幣
                    for (int i = Cbx_Currency.Items.Count - 1; i >= 0; i--)
                    {
                        // Walking indexes from the end means removing an item never shifts an
                        // entry that is still to be visited.
                        if (!ltCurr.Contains(Cbx_Currency.Items[i]))
                        {
                            Cbx_Currency.Items.Remove(Cbx_Currency.Items[i]);
                        }
                    }

                    // Once the combo holds only currencies in use, the stored margin currency is
                    // selected when it is present, and otherwise the first entry is chosen.
                    if (Common.MarginCurreccy == "" && Cbx_Currency.Items.Count <= 0)
                    {
                        Cbx_Currency.SelectedIndex = 0;
                    }
                    else
                    {
                        Cbx_Currency.SelectedItem = Common.MarginCurreccy;

                        if (Cbx_Currency.Items.Contains(Common.MarginCurreccy))
                        {
                            Cbx_Currency.SelectedItem = Common.MarginCurreccy;
                        }
                        else
                        {
                            Cbx_Currency.SelectedIndex = 0;
                        }
                    }
                }
                catch (Exception exx)
                {
                    Func.SystemLogger(Define.LogStatus.DBG, this, exx.Message + Environment.NewLine + exx.StackTrace);
                }
                #endregion
                #region OpenPL,DayPL 貨幣轉換
                // ToList lets the loop run over a separate list instead of enumerating the shared
                // position collection directly.
                foreach (var pd in Common.list_all_position.ToList())
                {
                    if (ltBrokerAcc.Contains(pd.BrokerID + "-" + pd.Account))
                    {
                        // The account filter and the symbol filter each apply only when non-empty.
                        // A position must pass both to be counted.
                        if (list_filter_brokerAcc.Count > 0 && !list_filter_brokerAcc.Contains(pd.BrokerID + "-" + pd.Account))
                            continue;
                        if (list_filter_symbol.Count > 0 && !list_filter_symbol.Contains(pd.Symbol))
                            continue;
                        {
                            // The rate key is the position currency, a slash, then the margin
                            // currency; for example, a USD position summed in TWD looks up
                            // "USD/TWD".
                            string rate = Util.GetCurrencyExchangeRate(pd.CurrencyToSystem + "/" + Common.MarginCurreccy);

                            decimal rateD = 0;
                            // If the rate string cannot be parsed, TryParse leaves rateD at 0 and
                            // the position adds nothing. For example, OpenPL 1500 at rate "30.5"
                            // adds 45750 to openpl.
                            decimal.TryParse(rate, out rateD);

                            // long.MinValue marks a P/L with no value and is counted as 0, so it
                            // cannot push the sum to an extreme.
                            decimal dopl = pd.DayPL == long.MinValue ? 0 : pd.DayPL;
                            decimal opl = pd.OpenPL == long.MinValue ? 0 : pd.OpenPL;
                            openpl += opl * rateD;
                            dayopl += dopl * rateD;
                        }
                    }
                }
                #endregion

                // Both totals are published together, after all positions have been summed.
                Common.SumPositionData.OpenPL = openpl;
                Common.SumPositionData.DayPL = dayopl;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DBG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 控制資料更新的程式
        /// </summary>
        /// <param name="dueTime"></param>
        void StartRefreshTimer(int dueTime = 1000)
        {
            // Any exception while creating the timer is logged and no refresh is scheduled.
            try
            {
                // A timer is created only when none is pending, so repeated calls during the due
                // time collapse into a single refresh. A period of 0 makes it fire once.
                if (refreshTimer == null)
                {
                    refreshTimer = new Timer(RefreshView, null, dueTime, 0);
                }
            }catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DBG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 更新資料
        /// </summary>
        /// <param name="state"></param>
        void RefreshView(object state)
        {
            try
            {
                // RefreshView runs on a thread-pool thread. Disposing the timer and clearing the
                // field lets the next StartRefreshTimer call arm a fresh one-shot timer.
                if (refreshTimer != null)
                {
                    refreshTimer.Dispose();
                    refreshTimer = null;
                }

                // SetFilter works on UI elements, so it is queued on the control's Dispatcher at
                // Background priority, below input and rendering work.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                  {
                      try
                      {
                          SetFilter(null);
                      }
                      catch (Exception ex)
                      {
                          Func.SystemLogger(Define.LogStatus.DBG, this, ex.Message + Environment.NewLine + ex.StackTrace);
                      }
                  }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DBG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region DataGrid 右鍵選單功能
        /// <summary>
        /// Builds the grid's context menu. Integer Tags 0 to 6 are parsed and switched on in
        /// subitem_Click. The string Tags "log", "rtd" and "rtd_this" are checked before parsing.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            //建立右鍵選單
            ContextMenu contextMenu = new ContextMenu();

            // If building fails partway, items added so far stay and the partial menu is still
            // returned.
            try
            {
                //【open】
                MenuItem subItem = new MenuItem();
                // The Open item carries Tag 0, which has no case in the click switch, so clicking
                // it does nothing itself. Its child items carry the actions.
                subItem.Header = Func.GetResource("PositionReport.Menu.k00", "Open...").ToString();
                subItem.Tag = 0;
                subItem.FontSize = 14;
                subItem.Click += subitem_Click;

                // When OrderManager_Jalrelor is "1", the Open item and the submenu built under it
                // are not added to the menu.
                if (OrderManager_Jalrelor != "1")
                    contextMenu.Items.Add(subItem);

                #region 開啟MC圖表
                // The chart child is built only when the stored system name starts with
                // "MCTrader". It goes into the Open submenu, not the top level.
                string opname = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                if (opname.StartsWith("MCTrader"))
                {
                    MenuItem subItemOpenMC = new MenuItem();
                    subItemOpenMC.Header = Func.GetResource("PositionReport.Menu.k02", "Open MC Chart").ToString();
                    subItemOpenMC.Tag = 6;
                    subItemOpenMC.FontSize = 14;
                    Image image3 = new Image();
                    image3.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/MultiCharts.png", System.Drawing.Imaging.ImageFormat.Png);
                    image3.Height = 16;
                    image3.Width = 16;
                    subItemOpenMC.Icon = image3;
                    subItemOpenMC.Click += subitem_Click;
                    subItem.Items.Add(subItemOpenMC);


                }
                #endregion 開啟MC圖表

                // The DomTrader child (Tag 5) starts the external app with the right-clicked row's
                // symbol, broker and account.
                if (OrderManager_Jalrelor != "1")
                {
                    MenuItem subItem2 = new MenuItem();
                    subItem2.Header = Func.GetResource("PositionReport.Menu.k01", "DomTrader").ToString();
                    subItem2.Tag = 5;
                    subItem2.FontSize = 14;
                    Image image2 = new Image();
                    image2.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/A00026.png", System.Drawing.Imaging.ImageFormat.Png);
                    image2.Height = 16;
                    image2.Width = 16;
                    subItem2.Icon = image2;
                    subItem2.Click += subitem_Click;
                    subItem.Items.Add(subItem2);
                }

                // The Order Box child (Tag 4) is always placed in the Open submenu and acts on the
                // grid's selected row.
                MenuItem subItem1 = new MenuItem();
                subItem1.Header = Func.GetResource("PositionReport.k88", "Order Box").ToString();
                subItem1.Tag = 4;
                subItem1.FontSize = 14;
                subItem1.Click += subitem_Click;
                Image image1 = new Image();
                image1.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/order_box.png", System.Drawing.Imaging.ImageFormat.Png);
                image1.Height = 16;
                image1.Width = 16;
                subItem1.Icon = image1;
                subItem.Items.Add(subItem1);

                // The separator follows Open only when Open is shown. This puts the Freeze item at
                // top-level index 2 or 0, which myDataGrid_ContextMenuOpening relies on.
                if (OrderManager_Jalrelor != "1")
                    contextMenu.Items.Add(new Separator());
                //【Freeze】
                subItem1 = new MenuItem();
                // Freeze item, Tag 1. Its header and icon are replaced each time the menu opens,
                // depending on whether columns are frozen.
                subItem1.Header = Func.GetResource("TradeReport.k60", "").ToString();
                subItem1.Tag = 1;
                subItem1.FontSize = 14;
                subItem1.Click += subitem_Click;
                image1 = new Image();
                image1.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png);
                image1.Height = 16;
                image1.Width = 16;
                subItem1.Icon = image1;
                contextMenu.Items.Add(subItem1);

                //【Column Setting】
                subItem1 = new MenuItem();
                subItem1.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString();
                // Tag 3 routes to the CSV export case in subitem_Click.
                subItem1.Tag = 3;
                subItem1.FontSize = 14;
                subItem1.Click += subitem_Click;
                image1 = new Image();
                image1.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/csv.png", System.Drawing.Imaging.ImageFormat.Png);
                image1.Height = 16;
                image1.Width = 16;
                subItem1.Icon = image1;
                contextMenu.Items.Add(subItem1);

                {
                    // The two RTD copy items are added only when the OrderManagerRTD setting is
                    // "1". They come after Freeze, so they never shift its index.
                    string OrderManagerRTD = Func.GetAppGlobalPermanentData("OrderManagerRTD", "0", false).ToString();
                    if (OrderManagerRTD == "1")
                    {
                        subItem1 = new MenuItem();
                        subItem1.Header = Func.GetResource("TradeReport.k83", "Copy this RTD tag").ToString();
                        subItem1.Tag = "rtd_this";
                        subItem1.FontSize = 14;
                        subItem1.Click += subitem_Click;
                        contextMenu.Items.Add(subItem1);

                        MenuItem subItem2222 = new MenuItem();
                        subItem2222.Header = Func.GetResource("TradeReport.k82", "Copy all RTD tag").ToString();
                        subItem2222.Tag = "rtd";
                        subItem2222.FontSize = 14;
                        subItem2222.Click += subitem_Click;
                        contextMenu.Items.Add(subItem2222);
                    }
                }

                contextMenu.Items.Add(new Separator());
                //【Column Setting】
                subItem1 = new MenuItem();
                subItem1.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                // Tag 2 opens the column setting dialog.
                subItem1.Tag = 2;
                subItem1.FontSize = 14;
                subItem1.Click += subitem_Click;
                image1 = new Image();
                image1.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/tool.png", System.Drawing.Imaging.ImageFormat.Png);
                image1.Height = 16;
                image1.Width = 16;
                subItem1.Icon = image1;
                contextMenu.Items.Add(subItem1);

                contextMenu.Items.Add(new Separator());
                //【Print log 】
                subItem1 = new MenuItem();
                subItem1.Header = Func.GetResource("Margin.k00", "Print log").ToString();
                // The "log" Tag is matched as a string in subitem_Click and prints the shared log.
                subItem1.Tag = "log";
                subItem1.FontSize = 14;
                subItem1.Click += subitem_Click;
                contextMenu.Items.Add(subItem1);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DBG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // The menu is returned even if an exception stopped it partway.
            return contextMenu;
        }

        /// <summary>
        /// 滑鼠右鍵，暫存右鍵點到位置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Any exception during the tree walk or row lookup is logged, and temp_position_data
            // stays null.
            try
            {
                // Clearing the saved row first means a right-click off a row leaves no stale
                // position for the DomTrader and chart actions.
                temp_position_data = null;
                DependencyObject parent = (DependencyObject)e.OriginalSource;
                // Walks up the visual tree from the clicked element until it reaches a cell, a
                // column header or the root. Reaching the root means the click was on neither, and
                // nothing else is recorded.
                while (parent != null
                    && !(parent is DataGridCell)
                    && !(parent is DataGridColumnHeader))
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }
                if (parent == null)
                    return;

                // A header click records only the column's display index for Freeze and leaves
                // temp_position_data null.
                if (parent is DataGridColumnHeader)
                {
                    DataGridColumnHeader header = parent as DataGridColumnHeader;
                    frozenColumnIndex = header.DisplayIndex;
                }
                if (parent is DataGridCell)
                {
                    DataGridCell cell = parent as DataGridCell;
                    // For a cell, the display index of its column is saved the same way, and then
                    // the walk continues up to the enclosing row.
                    frozenColumnIndex = cell.Column.DisplayIndex;


                    while (parent != null && !(parent is DataGridRow))
                    {
                        parent = VisualTreeHelper.GetParent(parent);
                    }
                    DataGridRow row = parent as DataGridRow;

                    //find the row/index
                    if (row != null)
                    {
                        // The row's item index is turned back into its PositionData, which the
                        // DomTrader and chart cases read.
                        int index = FindRowIndex(row);
                        PositionData rr = myDataGrid.Items[index] as PositionData;
                        if (rr != null)
                        {
                            temp_position_data = rr;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DBG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 搜尋dataGrid中滑鼠點的index
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private int FindRowIndex(DataGridRow row)
        {
            // Maps the row container back to its owning DataGrid and asks its generator for the
            // index of the item the row displays.
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            return dataGrid.ItemContainerGenerator.IndexFromContainer(row);
        }

        /// <summary>
        /// 右鍵選單的Click方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // String Tags are handled first; any other Tag is parsed as an integer for the
                // switch below.
                MenuItem item = sender as MenuItem;
                if (item.Tag.ToString() == "log")
                {
                    Common.PrintLog();
                }
                else if (item.Tag.ToString() == "rtd")
                {
                    CopyRTD();
                }
                else if (item.Tag.ToString() == "rtd_this")
                {
                    // Copying this row's RTD uses the grid's selected item, not the right-clicked
                    // row, and does nothing when no row is selected.
                    if (myDataGrid.SelectedItem != null)
                    {
                        PositionData p = myDataGrid.SelectedItem as PositionData;

                        if (p != null)
                        {
                            CopyRTD(p.BrokerID + "-" + p.Account, p.Symbol);
                        }

                    }



                }
                else
                {
                    int Menu_Index = int.Parse(item.Tag.ToString());
                    switch (Menu_Index)
                    {
                        case 1: //Freeze
                            // Freeze acts as a toggle. If columns are already frozen,
                            // frozenColumnIndex becomes -1, so the count becomes 0 and the columns
                            // are released. Otherwise, columns up to the right-clicked one are
                            // frozen; for example, display index 2 freezes 3 columns.
                            if (myDataGrid.FrozenColumnCount > 0)
                            {
                                frozenColumnIndex = -1;
                            }
                            myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;

                            // The new count is stored as an app property and sent as a message,
                            // each time under the same key.
                            Func.SetAppCommonProperty("OrderManager_PositionFrozenColumn", myDataGrid.FrozenColumnCount.ToString(), false);
                            Func.SendMessage(this, Define.MessageType.TCPlusProc, myDataGrid.FrozenColumnCount, "OrderManager_PositionFrozenColumn");
                            break;
                        case 2: //ColumnSetting

                            // The mouse position relative to the menu item is converted to screen
                            // coordinates before the setting window is shown.
                            Point relativePoint = Mouse.GetPosition(item);
                            Point absolutePoint = item.PointToScreen(relativePoint);
                            ShowSettingWindow(absolutePoint);
                            break;
                        case 3: //csv export
                            // Exports the grid as CSV, titled with the localized "Position" text.
                            Common.ExportCsv(myDataGrid, ((string)Func.GetResource("TradeReport.k623", "Position")).ToString(), 2);
                            break;
                        case 4: // Order Box 

                            // Order Box works on the selected row and stops if there is none, or
                            // if it is not a PositionData.
                            PositionData pd = myDataGrid.SelectedItem as PositionData;
                            if (pd == null)
                                break;

                            ShowOrderBox(pd, 1, 1);

                            break;

                        case 5://DomTrader  呼叫 ExecAPP API

                            // The app is launched with "appid?Symbol,BrokerID,Account", for
                            // example "A00026?XYZ,B1,ACC1". Nothing follows the '?' when no row
                            // was right-clicked.
                            string tempStr = "";

                            //判斷商品名稱
                            if (temp_position_data != null)
                            {
                                tempStr = temp_position_data.Symbol + "," + temp_position_data.BrokerID + "," + temp_position_data.Account;
                            }

                            // The DomTrader app id is read from a common property and defaults to
                            // "A00026".
                            string appid = Func.GetAppCommonProperty("AppID_DomTrader", "A00026").ToString();
                            Func.SendMessage(Application.Current, Define.MessageType.TCPlusProc, appid + "?" + tempStr, "I4_ExecApp");
                            Func.SystemLogger(Define.LogStatus.INF, this, "[subitem_Click] " + appid + "?" + tempStr);
                            break;

                        case 6:// MC Chart
                            {
                                // The chart is requested only for a right-clicked row, by
                                // publishing the row's symbol on the MCOPENCHART topic.
                                if (temp_position_data != null)
                                {

                                    //打開圖表方式:利用tcapi裡的Topic方式傳輸
                                    object topicData = null;
                                    QuoteAPI.TopicPublish("MCOPENCHART", 1, temp_position_data.Symbol, ref topicData);

                                    Func.SystemLogger(Define.LogStatus.INF, this, "TopicPublish MCOPENCHART " + temp_position_data.Symbol);
                                }


                                break;
                            }


                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DBG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void CopyRTD(string BrokerAcc = null, string Symbol = null)
        {

            // Any exception is logged and the clipboard is left untouched, because SetText is the
            // final step.
            try
            {
                string str = "";

                //header
                str = getcopyheader();

                // If either argument is null, every item currently in the grid (after filtering)
                // is copied. Otherwise only the given account and symbol are copied.
                if (BrokerAcc == null || Symbol == null)
                {
                    foreach (PositionData p in this.myDataGrid.Items)
                    {
                        string tBrokerAcc = p.BrokerID + "-" + p.Account;
                        string tSymbol = p.Symbol;
                        str += GetCopyALLToRTD(tBrokerAcc, tSymbol);
                    }
                }
                else
                {
                    str += GetCopyALLToRTD(BrokerAcc, Symbol);
                }
                // Header lines come first, then one tab-separated line per position, so pasting
                // into a spreadsheet fills one cell per formula.
                Clipboard.SetText(str, TextDataFormat.UnicodeText);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DBG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }


        }
        private string getcopyheader()
        {
            string rs = "";

            try
            {
                // The first header line is a System RTD formula built from the system name, the
                // service key and the manager path.
                string tcsysname = Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();
                string TCPath = Prop.AppManagerPath;
                // Backslashes are doubled for the formula text, so C:\App\ becomes C:\\App\\.
                TCPath = TCPath.Replace("\\", "\\\\");

                string tcuuid = Prop.AppServiceKey;
                tcuuid = Util.RSADecrypt(tcuuid);
                // If decrypting the service key yields nothing, the stored key is used as it
                // stands.
                if (string.IsNullOrEmpty(tcuuid))
                {
                    tcuuid = Prop.AppServiceKey;
                }
                rs = "=RTD(\"IRTDT\",,\"System\",\"" + tcsysname + "\",\"" + tcuuid + "\",\"" + TCPath + "TCoreRelease\\\\Components\\\\\")" + "\t" + Environment.NewLine;


                // The second header line is RTDHeader joined by tabs and ending in a newline. An
                // empty RTDHeader adds no second line.
                for (int j = 0; j < RTDHeader.Count; j++)
                {
                    if (j != (RTDHeader.Count - 1))
                    {
                        rs += RTDHeader[j] + "\t";
                    }
                    else
                    {
                        rs += RTDHeader[j] + Environment.NewLine;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DBG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // An exception while building returns whatever was built before it, possibly an empty
            // string.
            return rs;

        }
        private string GetCopyALLToRTD(string broker_acc, string symbol)
        {

            string rs = "";

            try
            {
                // Builds one Position formula per RTDList entry, separated by tabs, with a newline
                // after the last. An empty RTDList returns "".
                for (int j = 0; j < RTDList.Count; j++)
                {
                    if (j != (RTDList.Count - 1))
                    {
                        // Each entry is appended right after the symbol, inside the symbol's
                        // opening quote, so the entry supplies the rest of the formula text.
                        rs += "=RTD(\"IRTDT\",,\"Position\",\"" + broker_acc + "\",\"" + symbol + RTDList[j] + "\t";
                    }
                    else
                    {
                        rs += "=RTD(\"IRTDT\",,\"Position\",\"" + broker_acc + "\",\"" + symbol + RTDList[j] + Environment.NewLine;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DBG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return rs;

        }

        /// <summary>
        /// 顯示欄位設置
        /// </summary>
        /// <param name="point"></param>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                // Opens ColumnSettingWindow as a modal dialog owned by this control; ShowDialog
                // blocks until the dialog closes.
                ColumnSettingWindow window = new ColumnSettingWindow(this);
                //設定顯示出來的位置
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DBG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 修改欄位可視性
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                // For each text or template column with a header, the first colDatas entry whose
                // Name equals the header text sets its visibility. Columns with no matching entry
                // keep their current visibility.
                foreach (var dataGridColumn in myDataGrid.Columns)
                {                    
                    DataGridTextColumn textColumn = dataGridColumn as DataGridTextColumn;
                    if (textColumn != null && textColumn.Header != null)
                    {
                        foreach (ColumnData data in ColumnSettingWindow.colDatas)
                        {
                            if (textColumn.Header.ToString() == data.Name)
                            {
                                textColumn.Visibility = data.Check == true ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                            //RTD多一欄標題是空的，對應K棒欄位設定
                            else if (textColumn.Header.ToString() == "" && data.Name == ((string)Func.GetResource("Quote.k19", "K-Bar")).ToString())
                                {
                                textColumn.Visibility = data.Check == true ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                    else
                    {
                        DataGridTemplateColumn templateColumn = dataGridColumn as DataGridTemplateColumn;
                        if (templateColumn != null && templateColumn.Header != null)
                        {
                            foreach (ColumnData data in ColumnSettingWindow.colDatas)
                            {
                                if (templateColumn.Header.ToString() == data.Name)
                                {
                                    templateColumn.Visibility = data.Check == true ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                                //RTD多一欄標題是空的，對應K棒欄位設定
                                else if (templateColumn.Header.ToString() == "" && data.Name == ((string)Func.GetResource("Quote.k19", "K-Bar")).ToString())
                                    {
                                    templateColumn.Visibility = data.Check == true ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                            }
                        }
                    }
                }
                // The new visibility is saved right after it is applied, so the stored state
                // matches the dialog's checkboxes.
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DBG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 儲存欄位的顯示與否
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                // Builds two parallel lists in Columns collection order: a 1/0 visibility flag and
                // the current DisplayIndex. Columns that are neither text nor template columns add
                // no entry.
                List<int> okList = new List<int>();
                List<int> idxList = new List<int>();
                foreach (var dataGridColumn in myDataGrid.Columns)
                {
                    DataGridTextColumn textColumn = dataGridColumn as DataGridTextColumn;
                    if (textColumn != null)
                    {
                        okList.Add(textColumn.Visibility == Visibility.Visible ? 1 : 0);
                        idxList.Add(textColumn.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn templateColumn = dataGridColumn as DataGridTemplateColumn;
                        if (templateColumn != null)
                        {
                            okList.Add(templateColumn.Visibility == Visibility.Visible ? 1 : 0);
                            idxList.Add(templateColumn.DisplayIndex);
                        }
                    }
                }
                // For example, columns A, B and C, with B hidden and shown first, store "1,0,1"
                // for visibility and "1,0,2" for indexes.
                Func.SetAppCommonProperty("OrderManager_PositionColumnVisibleNew", string.Join(",", okList.ToArray()), false);
                Func.SetAppCommonProperty("OrderManager_PositionColumnIndexNew", string.Join(",", idxList.ToArray()), false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DBG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 還原欄位
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                // An empty stored value skips that part of the restore, leaving the XAML defaults.
                string visibleSetStr = Func.GetAppCommonProperty("OrderManager_PositionColumnVisibleNew", "").ToString();
                string indexSetStr = Func.GetAppCommonProperty("OrderManager_PositionColumnIndexNew", "").ToString();
                if (visibleSetStr != "")
                {
                    string[] visibleOkStr = visibleSetStr.Split(',');
                    List<string> okList = new List<string>(visibleOkStr);

                    // When fewer flags are stored than there are columns, the new columns are
                    // padded as hidden, and their collection positions are appended as display
                    // indexes. For example, 5 stored entries and 7 columns add "0","0" and ",5,6".
                    if (okList.Count < myDataGrid.Columns.Count)
                    {
                        for (int j = 1; j <= myDataGrid.Columns.Count - visibleOkStr.Length; j++)
                        {
                            okList.Add("0");
                            if (indexSetStr != "")
                            {
                                indexSetStr = indexSetStr + "," + (visibleOkStr.Length + j - 1);
                            }
                        }
                    }

                    foreach (var dataGridColumn in myDataGrid.Columns)
                    {
                        DataGridTextColumn textColumn = dataGridColumn as DataGridTextColumn;
                        if (textColumn != null)
                        {
                            // Visibility is looked up by each text column's position in the
                            // Columns collection. Template columns are not changed in this loop.
                            int i = myDataGrid.Columns.IndexOf(textColumn);
                            if (okList.Count > i)
                            {
                                if (okList[i] == "0")
                                {
                                    textColumn.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    textColumn.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }
                if (indexSetStr != "")
                {
                    // Inverts the stored list: idxs[displayIndex] holds a column position. For
                    // "1,0,2", idxs becomes {1,0,2}, so column 1 shows first, column 0 second and
                    // column 2 third.
                    string[] indexSetStri = indexSetStr.Split(',');
                    int[] idxs = new int[indexSetStri.Length];
                    for (int j = 0; j < indexSetStri.Length; j++)
                    {
                        // A stored index that is not a number, or that falls outside 0 to count-1,
                        // throws, and the catch skips the remaining restore steps.
                        idxs[int.Parse(indexSetStri[j])] = j;
                    }
                    // Display indexes are assigned in ascending order, one column at a time.
                    for (int j = 0; j < idxs.Length; j++)
                    {
                        if (myDataGrid.Columns.Count > idxs[j])
                        {
                            myDataGrid.Columns[idxs[j]].DisplayIndex = j;
                        }
                    }
                }

                // Runs last, so columns whose header is null, empty or "NULLCOL" (ignoring spaces)
                // stay collapsed whatever the stored flags say.
                foreach (var dataGridColumn in self.myDataGrid.Columns)
                {
                    DataGridTextColumn textColumn = dataGridColumn as DataGridTextColumn;
                    if (textColumn != null)
                    {
                        if (textColumn.Header == null || textColumn.Header.ToString() == "" || textColumn.Header.ToString().Trim(' ') == "NULLCOL")
                        {
                            textColumn.Visibility = Visibility.Collapsed;
                        }
                    }
                    DataGridTemplateColumn templateColumn = dataGridColumn as DataGridTemplateColumn;
                    if (templateColumn != null)
                    {
                        if (templateColumn.Header == null || templateColumn.Header.ToString() == "" || templateColumn.Header.ToString().Trim(' ') == "NULLCOL")
                        {
                            templateColumn.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DBG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        #endregion

        #region 按右鍵區
        /// <summary>
        /// Runs before the menu is shown and updates the Freeze item's label and icon, plus the RTD
        /// item's enabled state, to the grid's current state.
        /// </summary>
        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                DataGrid item = sender as DataGrid;

                if (item != null)
                {
                    //解凍/凍結選單
                    if (myDataGrid.FrozenColumnCount > 0)
                    {
                        // Index 2 when Open is shown (Open, separator, Freeze), otherwise 0. This
                        // matches the order in CreateContentMenu.
                        MenuItem mi = (MenuItem)myDataGrid.ContextMenu.Items[OrderManager_Jalrelor != "1" ? 2 : 0];
                        mi.Header = ((string)Func.GetResource("TradeReport.k61", "Release Column")).ToString();
                        Image image = new Image();
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png);
                        image.Height = 18;
                        image.Width = 18;
                        mi.Icon = image;
                    }
                    else
                    {
                        // With no frozen columns, the same item is relabelled Freeze, with the
                        // lock icon.
                        MenuItem mi = (MenuItem)myDataGrid.ContextMenu.Items[OrderManager_Jalrelor != "1" ? 2 : 0];
                        mi.Header = ((string)Func.GetResource("TradeReport.k60", "Freeze Column")).ToString();
                        Image image = new Image();
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png);
                        image.Height = 18;
                        image.Width = 18;
                        mi.Icon = image;
                    }
                }

                // "Copy this RTD tag" is enabled only while a row is selected, matching what its
                // click handler needs.
                string OrderManagerRTD = Func.GetAppGlobalPermanentData("OrderManagerRTD", "0", false).ToString();
                if (OrderManagerRTD == "1")
                {
                    foreach (var dataGridRow in myDataGrid.ContextMenu.Items)
                    {
                        MenuItem mi = dataGridRow as MenuItem;
                        // The RTD item is found by its Tag rather than by position, because it
                        // appears only when the OrderManagerRTD setting is "1".
                        if (mi != null && mi.Tag != null && mi.Tag.ToString() == "rtd_this")
                        {
                            if (myDataGrid.SelectedItem != null)
                            {
                                mi.IsEnabled = true;
                            }
                            else
                            {
                                mi.IsEnabled = false;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.DBG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
