/*
 * Shows combination report rows from the shared Common.combReportDatas through a
 * ListCollectionView, filtered by the selected group's accounts, the product type toggle and an
 * optional symbol list. The constructor registers for framework message groups, applies the stored
 * font size and row height, wraps the data in the view and builds a context menu. Loaded does
 * nothing unless the EnableCombReport global value is "1". When it is, Loaded makes the host tab
 * visible and applies the stored symbol filter on the first such load. OnFrameworkMessageEx
 * handles refresh, symbol-name, filter and size messages, and the context menu opens
 * ColumnSettingWindow modally with this control as its host.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Order
{
    public partial class CombReport : UserControl
    {
        /// <summary>
        /// Loaded can fire more than once in WPF, for example when a tab is shown again. This flag
        /// makes the stored TargetSymbolList filter apply only on the first enabled load; later
        /// filters arrive through OrderManager_SetFilter.
        /// </summary>
        bool isFirstLoad = true;
        /// <summary>
        /// Filtering and refreshing act on this view, not on the shared source collection.
        /// </summary>
        ListCollectionView view = null;
        public CombReport()
        {
            InitializeComponent();
            this.Loaded += CombReport_Loaded;
            Func.RegisterMessage(this, "OrderManager_SizeChange");
            Func.RegisterMessage(this, "OrderManager_RefreshData");
            Func.RegisterMessage(this, "OrderManager_RefreshCombReportData");
            Func.RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate");
            Func.RegisterMessage(this, "OrderManager_SetFilter");
            Func.RegisterMessage(this, "OrderManager_RefreshCombReportData");
            int fontsize = 14;
            int rowheight = 30;
            // Same fallback as in ColumnSettingWindow: a value that fails to parse or is not
            // positive returns to 14 and 30.
            int.TryParse(Func.GetAppCommonProperty("ColumnFontSize", "14").ToString(), out fontsize);
            int.TryParse(Func.GetAppCommonProperty("ColumnRowHeight", "30").ToString(), out rowheight);
            if (fontsize <= 0)
            {
                fontsize = 14;
            }
            if (rowheight <= 0)
            {
                rowheight = 30;
            }
            myDataGrid.FontSize = fontsize;
            myDataGrid.RowHeight = rowheight;

            view = new ListCollectionView(Common.combReportDatas);
            myDataGrid.ItemsSource = view;

            myDataGrid.ContextMenu = CreateContentMenu();

            // When this global value is "1", the column whose header matches the "CombReport.k12"
            // resource is made visible.
            string EnableCombReportFilledID = Func.GetAppGlobalPermanentData("EnableCombReportFilledID", "0", false);
            if (EnableCombReportFilledID == "1")
            {
                foreach (var col in myDataGrid.Columns)
                {
                    DataGridTextColumn combCol = col as DataGridTextColumn;
                    if (combCol != null && combCol.Header.ToString() == Func.GetResource("CombReport.k12", "组合编号").ToString())
                    {
                        combCol.Visibility = Visibility.Visible;
                    }
                }
            }
        }
        private void CombReport_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the report is not enabled, the method returns early, so the tab's
                // visibility is left unchanged and no filter is installed.
                string EnableCombReport = Func.GetAppGlobalPermanentData("EnableCombReport", "0", false);
                if (EnableCombReport == "1")
                {
                    if (this.Parent != null)
                    {
                        TabItem b = this.Parent as TabItem;
                        if (b != null)
                        {
                            b.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    return;
                }
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    string symbol = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (symbol == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        // A comma-separated list such as "TC.F.X.Y,TC.O.A.B" becomes two entries
                        // for the symbol matching in SetFilter.
                        List<string> list_symbol = symbol.Split(',').ToList();
                        SetFilter(list_symbol);
                    }
                }
                // Refresh re-runs the current filter against the shared collection.
                if (view != null)
                    view.Refresh();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OrderManager_RefreshData" || Group.ToString() == "OrderManager_RefreshCombReportData")
                {
                    // When a group is selected, only refresh messages whose data equals that group
                    // ID cause a refresh. Null or empty data is ignored. With no group selected,
                    // every refresh message refreshes.
                    if (ToggleButtons.groupID != "")
                    {
                        if (MsgData == null || MsgData.ToString() == "")
                        {
                            return;
                        }
                        else
                        {
                            string account_Id = MsgData.ToString();
                            if (account_Id != ToggleButtons.groupID)
                            {
                                return;
                            }
                        }
                    }
                    if (view != null)
                        view.Refresh();
                }
                else if (Group.ToString() == "TCoreAPI_OnSymbolLookupUpdate")
                {
                    // After a symbol lookup update, rows with an empty ProductName get a name from
                    // the symbol. Rows that already have a name are left unchanged.
                    foreach (var c in Common.combReportDatas)
                    {
                        if (c.ProductName == "")
                        {
                            c.ProductName = TCoreAPI.Util.GetSymbolName(c.Symbol);
                        }
                    }
                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    // An empty string removes the symbol list. Otherwise the list is split on
                    // commas, as in CombReport_Loaded.
                    string symbol = MsgData.ToString();
                    if (symbol == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        List<string> list_symbol = symbol.Split(',').ToList();
                        SetFilter(list_symbol);
                    }
                }
                else if (Group.ToString() == "OrderManager_SizeChange")
                {
                    // Payload comes from ColumnSettingWindow as "fontsize|rowheight". For example,
                    // "16|32" sets FontSize 16 and RowHeight 32.
                    string[] lData = MsgData.ToString().Split('|');
                    myDataGrid.FontSize = Convert.ToInt32(lData[0]);
                    myDataGrid.RowHeight = Convert.ToInt32(lData[1]);
                    // Column resizing is queued at ApplicationIdle priority so that it runs after
                    // the new font size has been laid out.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate
                    {
                        try
                        {
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                // this re-initialises the column's width and forces
                                // the update logic to be run without invalidation
                                myDataGrid.Columns[i].Width = new DataGridLength(0);
                                myDataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                            myDataGrid.UpdateLayout();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Installs the filter on the dispatcher. The predicate reads ToggleButtons.groupID and
        /// productType each time it runs, so a later Refresh picks up new toggle values, while
        /// list_symbol is fixed when the predicate is built.
        /// </summary>
        private void SetFilter(List<string> list_symbol = null)
        {
            if (view != null)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        view.Filter = new Predicate<object>(item =>
                        {
                            CombReportData d = item as CombReportData;
                            if (d != null)
                            {
                                // A row passes only if the selected group has an entry in
                                // dict_groupID_showAcc that contains the row's "BrokerID-Account"
                                // key. A group without an entry shows nothing.
                                if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                                {
                                    if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(d.BrokerID + "-" + d.Account))
                                    {
                                        bool result = true;
                                        // "All" accepts every row of the group. Stock and Future
                                        // accept symbols that contain "TC.S." or "TC.F."
                                        // respectively.
                                        if (ToggleButtons.productType == (int)ToggleButtons.ProductType_Position.All)//全部
                                        {
                                            return result;
                                        }
                                        else if (ToggleButtons.productType == (int)ToggleButtons.ProductType_Position.Stock)//股票
                                        {
                                            if (d.Symbol.Contains("TC.S."))
                                            {
                                                return result;
                                            }
                                        }
                                        else if (ToggleButtons.productType == (int)ToggleButtons.ProductType_Position.Future)//期货
                                        {
                                            if (d.Symbol.Contains("TC.F."))
                                            {
                                                return result;
                                            }
                                        }
                                        else if (ToggleButtons.productType == (int)ToggleButtons.ProductType_Position.Option)//期权
                                        {
                                            // Without a symbol list, Option accepts both "TC.O."
                                            // and "TC.F." symbols. With a list, every "TC.O." row
                                            // passes, and other rows pass only by prefix match.
                                            if (list_symbol == null || list_symbol.Count == 0)
                                            {
                                                if (d.Symbol.Contains("TC.O.") || d.Symbol.Contains("TC.F."))
                                                {
                                                    return result;
                                                }
                                            }
                                            else
                                            {
                                                // For "TC.F.X.Y.Z", symbol1 is "TC.F.X.Y" and
                                                // symbol2 is "TC.F.X". The row passes if either
                                                // appears in list_symbol. Symbols with fewer than
                                                // four parts are rejected.
                                                string[] symbolSplit = d.Symbol.Split('.');
                                                if (symbolSplit.Length >= 4)
                                                {
                                                    string symbol1 = string.Format("{0}.{1}.{2}.{3}", symbolSplit[0], symbolSplit[1], symbolSplit[2], symbolSplit[3]);
                                                    string symbol2 = string.Format("{0}.{1}.{2}", symbolSplit[0], symbolSplit[1], symbolSplit[2]);
                                                    if (d.Symbol.Contains("TC.O.") || list_symbol.Contains(symbol1) || list_symbol.Contains(symbol2))
                                                    {
                                                        return result;
                                                    }
                                                }
                                            }
                                        }
                                        else if (ToggleButtons.productType == (int)ToggleButtons.ProductType_Position.OtherOption)//自选期权
                                        {
                                            // OtherOption shows nothing without a symbol list.
                                            // With a list, only the prefix match counts, and
                                            // "TC.O." symbols are not accepted automatically.
                                            if (list_symbol == null || list_symbol.Count == 0)
                                            {
                                                return false;
                                            }
                                            else
                                            {
                                                string[] symbolSplit = d.Symbol.Split('.');
                                                if (symbolSplit.Length >= 4)
                                                {
                                                    string symbol1 = string.Format("{0}.{1}.{2}.{3}", symbolSplit[0], symbolSplit[1], symbolSplit[2], symbolSplit[3]);
                                                    string symbol2 = string.Format("{0}.{1}.{2}", symbolSplit[0], symbolSplit[1], symbolSplit[2]);
                                                    if (list_symbol.Contains(symbol1) || list_symbol.Contains(symbol2))
                                                    {
                                                        return result;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                            // Reached when the product type matched none of the cases or the
                            // symbol test failed, so the row is hidden.
                            return false;
                        });
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
        }
        /// <summary>
        /// Builds a single-item menu whose Tag 2 routes to the column settings window. If loading
        /// the icon fails, the error is logged and the menu is returned without the item.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            try
            {
                MenuItem subItem = new MenuItem();
                subItem.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();//"筛选列表";
                subItem.Tag = 2;
                subItem.FontSize = 14;
                subItem.Click += new RoutedEventHandler(subitem_Click);
                Image icon = new System.Windows.Controls.Image();
                icon.Source = Func.GetImageFromFile(this,I4Framework.Prop.AppDictionariesAPath + "Images/tool.png", ImageFormat.Png, true);
                icon.Height = 16;
                icon.Width = 16;

                subItem.Icon = icon;
                contextMenu.Items.Add(subItem);
            
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return contextMenu;
        }
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem a = sender as MenuItem;
                // The Tag is parsed back to an int, and only value 2 is handled.
                int type = int.Parse(a.Tag.ToString());
                if (type == 2)
                {
                    Point point = Mouse.GetPosition(a);
                    Point point2 = a.PointToScreen(point);
                    ShowSettingWindow(point2);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region 打底版实现
        /// <summary>
        /// Opens the settings window modally, centred on its owner, with this control as the host
        /// whose columns it lists.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow subwindow = new ColumnSettingWindow(this);
                subwindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                subwindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion 打底版实现
    }
}
