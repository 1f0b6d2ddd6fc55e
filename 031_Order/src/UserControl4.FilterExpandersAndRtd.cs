/*
 * Drives the filter popup, group expanders and currency selector of a position grid, and builds
 * two parallel lists of position field labels and field names. The field filter_type chooses which
 * of three live lists (list_filter_symbol, list_filter_brokerAcc, list_filter_currency) the popup
 * edits. The select-all box changes the active list directly. OK then clears the matching temp
 * list, restyles that column header, shows or hides the clear button, and calls SetFilter and
 * PositionDataSumChange. Cancel copies the temp list back over the live one. SetRTDToList and
 * SetRTDMap append 56 entries each in the same order, so a header and a field name share an index.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using TCoreAPI;
using TCTradeWrapperAPILib;

namespace Order
{
    /// <summary>
    /// UserControl4.xaml
    /// </summary>
    public partial class UserControl4 : UserControl
    {
        #region 篩選顛色 更新以及清除以及現在沒用到的函數

        /// <summary>
        /// Commits the filter that was edited in the popup. Only the branch for the current
        /// filter_type runs, so the other two lists and headers stay as they were. The grid is
        /// re-filtered and the sums are recomputed after the header and button state are updated.
        /// </summary>
        private void btn_filter_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                floatingFilter.IsOpen = false;
                if (this.filter_type == "product")
                {
                    // Emptying the snapshot is what commits the edit. Cancel restores from this
                    // list, so it has to be filled again before the popup is next cancelled, or
                    // cancel would leave the symbol filter empty.
                    list_filter_symbol_temp.Clear();
                    // A header gets the "2" style while its list holds any entry and the plain
                    // style when the list is empty, so the header shows whether a filter is
                    // active.
                    if (list_filter_symbol.Count > 0)
                    {
                        Style stringStyle = this.Resources["ProductColumnHeaderStyle2"] as Style;
                        // In the Dark theme the "_white" variant of the same style replaces the
                        // one fetched above.
                        if (Common.AppExtendedResources == "Dark") stringStyle = this.Resources["ProductColumnHeaderStyle2_white"] as Style;

                        // The product column is found by position (index 4), so reordering the
                        // grid's columns would restyle the wrong header.
                        myDataGrid.Columns[4].HeaderStyle = stringStyle;
                    }
                    else
                    {
                        Style stringBindStyle = this.Resources["ProductColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark") stringBindStyle = this.Resources["ProductColumnHeaderStyle_white"] as Style;
                        myDataGrid.Columns[4].HeaderStyle = stringBindStyle;
                    }
                }
                else if (this.filter_type == "account")
                {
                    list_filter_brokerAcc_temp.Clear();
                    if (list_filter_brokerAcc.Count > 0)
                    {
                        Style stringStyle = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;
                        if (Common.AppExtendedResources == "Dark") stringStyle = this.Resources["ShowAccountColumnHeaderStyle2_white"] as Style;
                        // The account column is found by position (index 3), in the same way as
                        // the product column.
                        myDataGrid.Columns[3].HeaderStyle = stringStyle;
                    }
                    else
                    {
                        Style stringBindStyle = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                        if (Common.AppExtendedResources == "Dark") stringBindStyle = this.Resources["ShowAccountColumnHeaderStyle_white"] as Style;
                        myDataGrid.Columns[3].HeaderStyle = stringBindStyle;
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency_temp.Clear();
                    if (list_filter_currency.Count > 0)
                    {
                        // The currency column is found by its header text rather than by index.
                        // The loop stops at the first DataGridTextColumn whose header equals the
                        // localized resource text. If no header matches, no style changes.
                        foreach (var j in myDataGrid.Columns)
                        {
                            DataGridTextColumn dgg = j as DataGridTextColumn;
                            if (dgg != null && dgg.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                            {
                                Style stringStyle = this.Resources["CurrencyColumnHeaderStyle2"] as Style;
                                if (Common.AppExtendedResources == "Dark") stringStyle = this.Resources["CurrencyColumnHeaderStyle2_white"] as Style;

                                dgg.HeaderStyle = stringStyle;
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (var j in myDataGrid.Columns)
                        {
                            DataGridTextColumn dgg = j as DataGridTextColumn;
                            if (dgg != null && dgg.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                            {
                                Style stringBindStyle = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                                if (Common.AppExtendedResources == "Dark") stringBindStyle = this.Resources["CurrencyColumnHeaderStyle_white"] as Style;
                                dgg.HeaderStyle = stringBindStyle;
                                break;
                            }
                        }
                    }
                }

                // The clear button depends on all three lists, not just the one edited. For
                // example, with 2 symbols and no accounts or currencies selected it stays visible.
                if (list_filter_currency.Count == 0 && list_filter_symbol.Count == 0 && list_filter_brokerAcc.Count == 0)
                {
                    btn_clearFilter.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btn_clearFilter.Visibility = Visibility.Visible;
                }
                // Filtering and re-summing run last, so they see the committed lists and the
                // updated header state.
                SetFilter(null);
                PositionDataSumChange();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Selects or clears every option in the popup and updates the live list for the current
        /// filter_type. Setting IsChecked in code does not raise a box's Click event, so the list
        /// is changed here directly rather than through per-box handlers.
        /// </summary>
        private void checkBox_filterAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkBox_filterAll.IsChecked == true)
                {
                    // Each child of stackPanel_product must be a StackPanel whose first child is
                    // the option CheckBox. A child of another type makes the foreach cast throw,
                    // and the exception is logged with the remaining rows left unchanged.
                    foreach (StackPanel sp_cbx in this.stackPanel_product.Children)
                    {
                        CheckBox cbx = sp_cbx.Children[0] as CheckBox;
                        if (cbx != null)
                        {
                            cbx.IsChecked = true;
                            // The Tag holds the value stored in the filter list. A null Tag throws
                            // here, and the catch below logs it, so later rows are not processed.
                            string tag = cbx.Tag.ToString();
                            if (filter_type == "product")
                            {
                                // The Contains check keeps the list free of duplicates when some
                                // options were already checked before Select All. For example,
                                // with A already present, checking all of A, B and C yields A, B,
                                // C rather than A, A, B, C.
                                if (!list_filter_symbol.Contains(tag))
                                {
                                    list_filter_symbol.Add(tag);
                                }
                            }
                            else if (filter_type == "account")
                            {
                                if (!list_filter_brokerAcc.Contains(tag))
                                {
                                    list_filter_brokerAcc.Add(tag);
                                }
                            }
                            else if (filter_type == "currency")
                            {
                                if (!list_filter_currency.Contains(tag))
                                {
                                    list_filter_currency.Add(tag);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Unchecking clears only the active list. The other two filter types keep
                    // their selections.
                    if (filter_type == "product")
                    {
                        list_filter_symbol.Clear();
                    }
                    else if (filter_type == "account")
                    {
                        list_filter_brokerAcc.Clear();
                    }
                    else if (filter_type == "currency")
                    {
                        list_filter_currency.Clear();
                    }
                    foreach (StackPanel sp_cbx in this.stackPanel_product.Children)
                    {
                        CheckBox cbx = sp_cbx.Children[0] as CheckBox;
                        if (cbx != null)
                        {
                            cbx.IsChecked = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Discards the popup edits by replacing the live list for the current filter_type with its
        /// temp snapshot, then closes the popup. Unlike OK, it does not restyle headers, re-filter
        /// or recompute sums, because the list returns to the state those were built from.
        /// </summary>
        private void btn_filter_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (filter_type == "product")
                {
                    // The list is cleared first and then refilled, so the result is an exact copy
                    // of the snapshot, including an empty one.
                    list_filter_symbol.Clear();
                    foreach (var i in list_filter_symbol_temp)
                    {
                        list_filter_symbol.Add(i);
                    }
                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc.Clear();
                    foreach (var i in list_filter_brokerAcc_temp)
                    {
                        list_filter_brokerAcc.Add(i);
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency.Clear();
                    foreach (var i in list_filter_currency_temp)
                    {
                        list_filter_currency.Add(i);
                    }
                }


                floatingFilter.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //展開合併符號 '+'
        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
        }

        //展開expander
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Records the expanded state under the expander's Tag text. The indexer adds a missing
            // key or overwrites an existing one, so expanding the same group again is harmless.
            // Expanders without a Tag are not recorded.
            Expander expander = sender as Expander;
            if (expander.Tag != null)
            {
                string expanderTag = expander.Tag.ToString();
                // The dictionary is reached through the converter type, so one store is shared by
                // every instance of this control.
                Order.Converter.IsExpandConverter.dict[expanderTag] = true;
            }
        }

        //縮合expander
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            Expander expander = sender as Expander;
            if (expander.Tag != null)
            {
                string expanderTag = expander.Tag.ToString();
                // The collapsed state is kept as false rather than removed, so the key stays in
                // the dictionary once a group has been expanded.
                Order.Converter.IsExpandConverter.dict[expanderTag] = false;
            }
        }

        /// <summary>
        /// Only horizontal scrolling of a grouped grid matters here. Vertical scrolling and
        /// ungrouped grids leave the expander margins alone.
        /// </summary>
        private void myDataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            DataGrid dg = (DataGrid)sender;
            if (dg.IsGrouping && e.HorizontalChange != 0)
            {
                // refresh expander margins
                TraverseVisualTree(dg, e.HorizontalOffset);
            }
        }

        /// <summary>
        /// Walks the visual tree depth first and sets a left margin equal to the horizontal scroll
        /// offset on each ToggleButton that is not a CheckBox. For example, an offset of 120 gives
        /// Thickness(120, 0, 0, 0), which moves the group toggle right by the distance scrolled.
        /// </summary>
        private void TraverseVisualTree(DependencyObject reference, double offset)
        {
            int count = VisualTreeHelper.GetChildrenCount(reference);
            // A leaf element ends this branch of the recursion.
            if (count == 0)
                return;

            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(reference, i);

                // The search does not descend into a ToggleButton, so nested toggles inside one
                // are left as they are.
                if (child is System.Windows.Controls.Primitives.ToggleButton)
                {
                    // CheckBox derives from ToggleButton, so it is excluded explicitly to keep row
                    // check boxes from being shifted.
                    if (!(child is CheckBox))
                    {
                        System.Windows.Controls.Primitives.ToggleButton expander =
                            (System.Windows.Controls.Primitives.ToggleButton)child;

                        // set the margin
                        expander.Margin = new Thickness(offset, 0, 0, 0);
                    }
                }
                else
                    TraverseVisualTree(child, offset);
            }
        }

        #endregion

        /// <summary>
        /// Stores the selected currency text in the shared Common.MarginCurreccy and recomputes the
        /// sums. With no selection the value becomes an empty string. Both branches recompute, so
        /// the totals follow every change, including the selection being cleared.
        /// </summary>
        private void Cbx_Currency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (Cbx_Currency.SelectedItem != null)
                {
                    string o = Cbx_Currency.SelectedItem.ToString();
                    if (o != null)
                    {
                        Common.MarginCurreccy = o.ToString();
                    }
                    else
                    {
                        Common.MarginCurreccy = "";
                    }

                    PositionDataSumChange();
                }
                else
                {
                    Common.MarginCurreccy = "";

                    PositionDataSumChange();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the position assembly settings for m_broker_acc as a modal dialog. ShowDialog
        /// blocks until that window closes.
        /// </summary>
        private void Btn_assemble_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PositionAssembleSettingWindow newOrder = new PositionAssembleSettingWindow(this.m_broker_acc);
                Window parent = Window.GetWindow(this);
                // Window.GetWindow returns null when the control is not yet inside a window, so
                // the application's main window becomes the owner instead.
                if (parent == null)
                {
                    newOrder.Owner = Application.Current.MainWindow;
                }
                else
                {
                    newOrder.Owner = parent;
                }
                newOrder.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Appends 56 localized column captions to RTDHeader. The order matters: caption i labels
        /// the field that SetRTDMap appends at index i, for example the captions at index 17 and
        /// "CurrencyToSystem" in that list.
        /// </summary>
        private void SetRTDToList()
        {
            try
            {
                // Each caption is read from the PositionReport resource key passed as the first
                // argument of GetResource.
                string strPositionReport_k03 = Func.GetResource("PositionReport.k03", "投资者").ToString();
                string strPositionReport_k04 = Func.GetResource("PositionReport.k04", "合约").ToString();
                string strPositionReport_k06 = Func.GetResource("PositionReport.k06", "多仓").ToString();
                string strPositionReport_k07 = Func.GetResource("PositionReport.k07", "空仓").ToString();
                string strPositionReport_k081 = Func.GetResource("PositionReport.k081", "今多").ToString();
                string strPositionReport_k082 = Func.GetResource("PositionReport.k082", "今空").ToString();
                string strPositionReport_k091 = Func.GetResource("PositionReport.k091", "昨多").ToString();
                string strPositionReport_k092 = Func.GetResource("PositionReport.k092", "昨空").ToString();
                string strPositionReport_k12 = Func.GetResource("PositionReport.k12", "市值").ToString();
                string strPositionReport_k13 = Func.GetResource("PositionReport.k13", "持仓成本").ToString();
                string strPositionReport_k14 = Func.GetResource("PositionReport.k14", "均价").ToString();
                string strPositionReport_k15 = Func.GetResource("PositionReport.k15", "逐笔浮动盈亏").ToString();
                string strPositionReport_k30 = Func.GetResource("PositionReport.k30", "占用保证金").ToString();
                string strPositionReport_k31 = Func.GetResource("PositionReport.k31", "手续费").ToString();
                string strPositionReport_k39 = Func.GetResource("PositionReport.k39", "多仓均价").ToString();
                string strPositionReport_k40 = Func.GetResource("PositionReport.k40", "空仓均价").ToString();
                string strPositionReport_k41 = Func.GetResource("PositionReport.k41", "逐日浮动盈亏").ToString();
                string strPositionReport_k42 = Func.GetResource("PositionReport.k42", "币别").ToString();
                string strPositionReport_k47 = Func.GetResource("PositionReport.k47", "多仓冻结").ToString();
                string strPositionReport_k48 = Func.GetResource("PositionReport.k48", "空仓冻结").ToString();
                string strPositionReport_k49 = Func.GetResource("PositionReport.k49", "多头开仓冻结金额").ToString();
                string strPositionReport_k50 = Func.GetResource("PositionReport.k50", "空头开仓冻结金额").ToString();
                string strPositionReport_k51 = Func.GetResource("PositionReport.k51", "开仓量").ToString();
                string strPositionReport_k52 = Func.GetResource("PositionReport.k52", "平仓量").ToString();
                string strPositionReport_k53 = Func.GetResource("PositionReport.k53", "今日开仓金额").ToString();
                string strPositionReport_k54 = Func.GetResource("PositionReport.k54", "今日平仓金额").ToString();
                string strPositionReport_k55 = Func.GetResource("PositionReport.k55", "开仓成本").ToString();
                string strPositionReport_k56 = Func.GetResource("PositionReport.k56", "逐日盯市平仓盈亏").ToString();
                string strPositionReport_k57 = Func.GetResource("PositionReport.k57", "逐笔对冲平仓盈亏").ToString();
                string strPositionReport_k58 = Func.GetResource("PositionReport.k58", "上次占用保证金").ToString();
                string strPositionReport_k59 = Func.GetResource("PositionReport.k59", "冻结资金(权利金)").ToString();
                string strPositionReport_k60 = Func.GetResource("PositionReport.k60", "当日资金差额").ToString();
                string strPositionReport_k61 = Func.GetResource("PositionReport.k61", "执行冻结").ToString();
                string strPositionReport_k62 = Func.GetResource("PositionReport.k62", "执行冻结金额").ToString();
                string strPositionReport_k63 = Func.GetResource("PositionReport.k63", "放弃执行冻结").ToString();
                string strPositionReport_k641 = Func.GetResource("PositionReport.k641", "组合多仓").ToString();
                string strPositionReport_k642 = Func.GetResource("PositionReport.k642", "组合空仓").ToString();
                string strPositionReport_k65 = Func.GetResource("PositionReport.k65", "组合多头冻结").ToString();
                string strPositionReport_k66 = Func.GetResource("PositionReport.k66", "组合空头冻结").ToString();
                string strPositionReport_k67 = Func.GetResource("PositionReport.k67", "备兑仓").ToString();
                string strPositionReport_k72 = Func.GetResource("PositionReport.k72", "更新时间").ToString();
                string strPositionReport_k73 = Func.GetResource("PositionReport.k73", "委托中(多)").ToString();
                string strPositionReport_k74 = Func.GetResource("PositionReport.k74", "委托中(空)").ToString();
                string strPositionReport_k76 = Func.GetResource("PositionReport.k76", "锁券/执行冻结").ToString();
                string strPositionReport_k77 = Func.GetResource("PositionReport.k77", "多仓可平仓量").ToString();
                string strPositionReport_k78 = Func.GetResource("PositionReport.k78", "空仓可平仓量").ToString();
                string strPositionReport_k79 = Func.GetResource("PositionReport.k79", "买成").ToString();
                string strPositionReport_k80 = Func.GetResource("PositionReport.k80", "卖成").ToString();
                string strPositionReport_k81 = Func.GetResource("PositionReport.k81", "今成交").ToString();
                string strPositionReport_k89 = Func.GetResource("PositionReport.k89", "开仓均价").ToString();
                string strPositionReport_k96 = Func.GetResource("PositionReport.k96", "冻结保证金").ToString();
                string strPositionReport_k101 = Func.GetResource("PositionReport.k101", "多头开仓均价").ToString();
                string strPositionReport_k102 = Func.GetResource("PositionReport.k102", "空头开仓均价").ToString();
                string strPositionReport_k103 = Func.GetResource("PositionReport.k103", "估算当日盈亏").ToString();
                string strPositionReport_k104 = Func.GetResource("PositionReport.k104", "当日平均买进").ToString();
                string strPositionReport_k105 = Func.GetResource("PositionReport.k105", "当日平均卖出").ToString();

                // Entries are appended, never replaced, so a second call adds another 56 captions
                // after the first set. An exception part way through leaves the list partly
                // filled, because the catch below ignores it.
                RTDHeader.Add(strPositionReport_k03);
                RTDHeader.Add(strPositionReport_k04);
                RTDHeader.Add(strPositionReport_k06);
                RTDHeader.Add(strPositionReport_k07);
                RTDHeader.Add(strPositionReport_k081);
                RTDHeader.Add(strPositionReport_k082);
                RTDHeader.Add(strPositionReport_k091);
                RTDHeader.Add(strPositionReport_k092);
                RTDHeader.Add(strPositionReport_k12);
                RTDHeader.Add(strPositionReport_k13);
                RTDHeader.Add(strPositionReport_k14);
                RTDHeader.Add(strPositionReport_k15);
                RTDHeader.Add(strPositionReport_k30);
                RTDHeader.Add(strPositionReport_k31);
                RTDHeader.Add(strPositionReport_k39);
                RTDHeader.Add(strPositionReport_k40);
                RTDHeader.Add(strPositionReport_k41);
                RTDHeader.Add(strPositionReport_k42);
                RTDHeader.Add(strPositionReport_k47);
                RTDHeader.Add(strPositionReport_k48);
                RTDHeader.Add(strPositionReport_k49);
                RTDHeader.Add(strPositionReport_k50);
                RTDHeader.Add(strPositionReport_k51);
                RTDHeader.Add(strPositionReport_k52);
                RTDHeader.Add(strPositionReport_k53);
                RTDHeader.Add(strPositionReport_k54);
                RTDHeader.Add(strPositionReport_k55);
                RTDHeader.Add(strPositionReport_k56);
                RTDHeader.Add(strPositionReport_k57);
                RTDHeader.Add(strPositionReport_k58);
                RTDHeader.Add(strPositionReport_k59);
                RTDHeader.Add(strPositionReport_k60);
                RTDHeader.Add(strPositionReport_k61);
                RTDHeader.Add(strPositionReport_k62);
                RTDHeader.Add(strPositionReport_k63);
                RTDHeader.Add(strPositionReport_k641);
                RTDHeader.Add(strPositionReport_k642);
                RTDHeader.Add(strPositionReport_k65);
                RTDHeader.Add(strPositionReport_k66);
                RTDHeader.Add(strPositionReport_k67);
                RTDHeader.Add(strPositionReport_k72);
                RTDHeader.Add(strPositionReport_k73);
                RTDHeader.Add(strPositionReport_k74);
                RTDHeader.Add(strPositionReport_k76);
                RTDHeader.Add(strPositionReport_k77);
                RTDHeader.Add(strPositionReport_k78);
                RTDHeader.Add(strPositionReport_k79);
                RTDHeader.Add(strPositionReport_k80);
                RTDHeader.Add(strPositionReport_k81);
                RTDHeader.Add(strPositionReport_k89);
                RTDHeader.Add(strPositionReport_k96);
                RTDHeader.Add(strPositionReport_k101);
                RTDHeader.Add(strPositionReport_k102);
                RTDHeader.Add(strPositionReport_k103);
                RTDHeader.Add(strPositionReport_k104);
                RTDHeader.Add(strPositionReport_k105);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Appends 56 field-name fragments to RTDList in the same order as the captions in
        /// SetRTDToList. Like that method, it appends on each call and silently stops part way if
        /// an exception occurs.
        /// </summary>
        private void SetRTDMap()
        {

            try
            {
                TCTradeWrapperAPILib.ADIPosition NewPosition = new TCTradeWrapperAPILib.ADIPosition();

                // Each entry is a string tail. It closes one quoted argument, adds the field name
                // as the next quoted argument and closes a parenthesis, so any text it is joined
                // to must supply the opening part.
                RTDList.Add("\",\"AccountName\")");
                RTDList.Add("\",\"Symbol\")");
                RTDList.Add("\",\"SumLongQty\")");
                RTDList.Add("\",\"SumShortQty\")");
                RTDList.Add("\",\"TodayLongQty\")");
                RTDList.Add("\",\"TodayShortQty\")");
                RTDList.Add("\",\"YdLongQty\")");
                RTDList.Add("\",\"YdShortQty\")");
                RTDList.Add("\",\"MarketPrice\")");
                RTDList.Add("\",\"PositionCost\")");
                RTDList.Add("\",\"AvgPrice\")");
                RTDList.Add("\",\"FloatProfitByTrade\")");
                RTDList.Add("\",\"UsedMargin\")");
                RTDList.Add("\",\"Commission\")");
                RTDList.Add("\",\"LongAvgPrice\")");
                RTDList.Add("\",\"ShortAvgPrice\")");
                RTDList.Add("\",\"FloatProfitByDate\")");
                // This field pairs with the currency caption (PositionReport.k42), the same text
                // that btn_filter_ok_Click uses to find the currency column.
                RTDList.Add("\",\"CurrencyToSystem\")");
                RTDList.Add("\",\"LongFrozen\")");
                RTDList.Add("\",\"ShortFrozen\")");
                RTDList.Add("\",\"LongFrozenAmount\")");
                RTDList.Add("\",\"ShortFrozenAmount\")");
                RTDList.Add("\",\"OpenVolume\")");
                RTDList.Add("\",\"CloseVolume\")");
                RTDList.Add("\",\"OpenAmount\")");
                RTDList.Add("\",\"CloseAmount\")");
                RTDList.Add("\",\"OpenCost\")");
                RTDList.Add("\",\"CloseProfitByDate\")");
                RTDList.Add("\",\"CloseProfitByTrade\")");
                RTDList.Add("\",\"PreMargin\")");
                RTDList.Add("\",\"FrozenCash\")");
                RTDList.Add("\",\"CashIn\")");
                RTDList.Add("\",\"StrikeFrozen\")");
                RTDList.Add("\",\"StrikeFrozenAmount\")");
                RTDList.Add("\",\"AbandonFrozen\")");
                RTDList.Add("\",\"CombLongPosition\")");
                RTDList.Add("\",\"CombShortPosition\")");
                RTDList.Add("\",\"CombLongFrozen\")");
                RTDList.Add("\",\"CombShortFrozen\")");
                RTDList.Add("\",\"Covered\")");
                RTDList.Add("\",\"TransactTime\")");
                RTDList.Add("\",\"WorkingLong\")");
                RTDList.Add("\",\"WorkingShort\")");
                RTDList.Add("\",\"Lock_ExecFrozen\")");
                RTDList.Add("\",\"LongAvailable\")");
                RTDList.Add("\",\"ShortAvailable\")");
                RTDList.Add("\",\"TdBuyQty\")");
                RTDList.Add("\",\"TdSellQty\")");
                RTDList.Add("\",\"TdTotalQty\")");
                RTDList.Add("\",\"OpenPrice\")");
                RTDList.Add("\",\"FrozenMargin\")");
                RTDList.Add("\",\"LongOpenPrice\")");
                RTDList.Add("\",\"ShortOpenPrice\")");
                RTDList.Add("\",\"TodayProfit\")");
                RTDList.Add("\",\"TdBuyAvgPrice\")");
                // The last entry pairs with the last caption (PositionReport.k105), which keeps
                // both lists at 56 entries.
                RTDList.Add("\",\"TdSellAvgPrice\")");
            }
            catch (Exception)
            {
            }
        }
    }
}
