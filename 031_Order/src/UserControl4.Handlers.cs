/*
 * Handles user events for a grid of positions: first-load setup, analysis check boxes, order and
 * exercise buttons, and a column filter popup. On first load it reads an app setting and the
 * control's Tag to set the symbol filter, hide buttons and columns, attach a context menu and
 * restore column order. Order and close buttons map their Tag to a side and an order box type,
 * then pass the selected row to ShowOrderBox. ShowOrderBox builds a merged account list and opens
 * either a fast order window or a standard order box. Fast windows are tracked in
 * Common.dict_orderWin until OrderWin_Closed drops them. image_filter_MouseLeftButtonDown builds
 * the filter popup and stores filter_type, which checkBox_Click reads to pick the product, account
 * or currency list to edit, so the popup must be built before its boxes are clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using TCoreAPI;

namespace Order
{
    /// <summary>
    /// UserControl4.xaml 的交互逻辑
    /// </summary>
    public partial class UserControl4 : UserControl
    {
        /// <summary>
        /// Two try blocks nest here. A failure while setting the symbol filter reaches the outer
        /// catch. A failure in Tag parsing, context menu setup or column restore reaches the inner
        /// one. Both only log, so the control stays loaded with whatever setup finished before the
        /// throw.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded can fire again when the control is re-parented or re-shown. The flag
                // keeps the filter, context menu and handler setup to the first load, so handlers
                // are not attached twice.
                if (isFirstLoad)
                {
                    // The flag is cleared before any setup step runs, so a setup step that throws
                    // is not retried on a later Loaded event.
                    isFirstLoad = false;

                    // The default "" makes a missing key behave the same as an empty setting.
                    string listsymbol = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    // An empty setting means no symbol restriction and is passed as null.
                    // Otherwise it is a comma-separated symbol list.
                    if (listsymbol == "")
                    {
                        SetFilter(null);
                    }
                    else
                    {
                        // Example: "A,B" gives ["A","B"]. Entries are not trimmed, so "A, B" gives
                        // "A" and " B" with a leading space.
                        List<string> list_symbol = listsymbol.Split(',').ToList<string>();
                        SetFilter(list_symbol);
                    }

                    try
                    {
                        //這邊加上根據xml的命令切換grid上按鈕可不可見，以適應client使用端的需求
                        bool IsNeedToMarket = true;
                        // With no Tag, all buttons and columns keep their XAML visibility.
                        if (Tag != null)
                        {
                            string tempTag = Tag.ToString();
                            // Starting empty lets a Tag with a blank column part skip the column
                            // loop below.
                            string[] sortItem = new string[0];
                            // Tag format is "flags:columns". A colon at index 0 has no flags part
                            // and falls to the else branch, so the whole Tag is read as a column
                            // list.
                            if (tempTag.IndexOf(":") > 0)
                            {
                                // The split is on every colon, but only parts 0 and 1 are read.
                                // Example: "1,0:0,2" gives the flags "1,0" and the columns "0,2",
                                // so the buttons stay visible, IsNeedToMarket becomes false, and
                                // columns 0 and 2 stay visible.
                                string[] tempTagSplit = tempTag.Split(':');
                                // With a comma, the first flag hides the button grid when it is
                                // "0" and the second clears IsNeedToMarket. At least two
                                // comma-separated values are needed here or sss[1] throws.
                                if (tempTagSplit[0].Contains(','))
                                {
                                    // Example: "0,1" collapses grid_buttons and leaves
                                    // IsNeedToMarket true.
                                    string[] sss = tempTagSplit[0].Split(',');
                                    if (sss[0] == "0")
                                    {
                                        grid_buttons.Visibility = Visibility.Collapsed;
                                    }
                                    if (sss[1] == "0")
                                    {
                                        IsNeedToMarket = false;
                                    }
                                }
                                else
                                {
                                    // Without a comma the single flag controls only the button
                                    // grid, and IsNeedToMarket keeps its true value.
                                    if (tempTagSplit[0] == "0")
                                    {
                                        grid_buttons.Visibility = Visibility.Collapsed;
                                    }
                                }
                                // A blank column part after the colon keeps sortItem empty, so no
                                // column visibility is changed.
                                if (tempTagSplit[1].Trim() != "")
                                {
                                    sortItem = tempTagSplit[1].Split(',');
                                }
                            }
                            else
                            {
                                // This branch also takes a Tag that starts with a colon. Example:
                                // ":1,2" splits into ":1" and "2", so only column 2 stays visible.
                                // An empty Tag splits into one empty entry, which matches no
                                // index, so every column is collapsed.
                                sortItem = tempTag.Split(',');
                            }
                            if (sortItem.Length > 0)
                            {
                                // Tag entries are zero-based column indexes; every column whose
                                // index is not listed is collapsed. Example: "0,2" leaves columns
                                // 0 and 2 visible and hides the rest. An empty list leaves all
                                // columns as they are.
                                for (int i = 0; i < myDataGrid.Columns.Count; i++)
                                {
                                    // The match is an exact string compare against the index
                                    // written as i + "". Entries such as " 2" or "02" do not equal
                                    // "2", so that column is hidden.
                                    if (sortItem.Contains(i + ""))
                                    {
                                        myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                        }

                        // Because this block runs on the first load only, the menu is created and
                        // the opening handler subscribed once per control.
                        myDataGrid.ContextMenu = CreateContentMenu();
                        myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;

                        // The handler is detached while saved column order is restored, so the
                        // restore itself is not taken as a user reorder. It is attached again
                        // afterwards.
                        myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                        RestoreColumnSetting();
                        myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
                    }
                    catch (Exception ex)
                    {
                        // Only logs the message and stack trace. The outer catch never sees this
                        // exception, so the filter set above stays in place.
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The checkbox Tag carries the position object. Checking it sends an add-analysis message
        /// and unchecking sends a remove message, then the grid is refiltered.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A sender that is not a CheckBox, or one without a Tag, makes the handler do
                // nothing.
                CheckBox check = sender as CheckBox;
                if (check != null && check.Tag != null)
                {
                    object position = check.Tag;
                    if (check.IsChecked == true)
                    {
                        // Both branches send the same Tag object and message type. They differ
                        // only in the message name string.
                        Func.SendMessage(this, Define.MessageType.Order, position, "OrderManager_PositionAddAnalysis");
                    }
                    else
                    {
                        Func.SendMessage(this, Define.MessageType.Order, position, "OrderManager_PositionRemoveAnalysis");
                    }

                    // The select-all state is recomputed from scratch after every toggle. It
                    // becomes true only if at least one row allows analysis and every such row is
                    // selected. With no such rows it stays false.
                    sodata.IsAnalysisAll = false;

                    // Example: three enabled rows with IsAnalysis true, true, false. The loop
                    // breaks at the third row with truecount 3 and tempbool false, so
                    // IsAnalysisAll stays false. Rows with EnableAnalysis false are skipped. An
                    // item that is not PositionData makes the foreach cast throw, and the catch
                    // logs it.
                    if (myDataGrid.Items.Count > 0)
                    {
                        bool tempbool = true;
                        int truecount = 0;
                        // This loop stops at the first enabled row that is not selected, since one
                        // miss already makes the result false.
                        foreach (PositionData item in myDataGrid.Items)
                        {
                            if (item.EnableAnalysis == true)
                            {
                                truecount++;
                                if (!item.IsAnalysis)
                                {
                                    tempbool = false;
                                    break;
                                }
                            }
                        }
                        // truecount counts only the enabled rows seen before any break, so it is
                        // zero only when no row allows analysis.
                        if (truecount > 0)
                        {
                            sodata.IsAnalysisAll = tempbool;
                        }
                    }
                    // Passes null, the same argument the first load uses when no symbol list is
                    // configured.
                    SetFilter(null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads the selected row at click time and hands it to ShowOrderBox with a Close or
        /// Exercise type.
        /// </summary>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A sender that is not a Grid, or one without a Tag, is ignored.
                Grid btn = sender as Grid;
                if (btn != null && btn.Tag != null)
                {
                    // The cast gives null when no row is selected or the selection is not a
                    // PositionData.
                    PositionData position = myDataGrid.SelectedItem as PositionData;
                    // The Tag picks the closing action: "0" Buy close, "1" Sell close, "2" Cover
                    // close, "3" exercise. Any other Tag does nothing. With no selected row,
                    // position is null and the error is caught and logged inside ShowOrderBox.
                    if (btn.Tag.ToString() == "0")
                    {
                        // ShowOrderBox does not keep Buy for a Buy close. It picks Cover or Sell
                        // from the sign of the position quantity.
                        ShowOrderBox(position, (int)Define.SideEnum.Buy, (int)Define.OrderBoxType.Close);
                    }
                    else if (btn.Tag.ToString() == "1")
                    {
                        ShowOrderBox(position, (int)Define.SideEnum.Sell, (int)Define.OrderBoxType.Close);
                    }
                    else if (btn.Tag.ToString() == "2")
                    {
                        // Tag "2" reaches the last close branch in ShowOrderBox, which uses
                        // pdata.ShortAvailable as the quantity.
                        ShowOrderBox(position, (int)Define.SideEnum.Cover, (int)Define.OrderBoxType.Close);
                    }
                    else if (btn.Tag.ToString() == "3")
                    {
                        // With the Exercise type, ShowOrderBox uses pdata.Covered as the quantity.
                        ShowOrderBox(position, (int)Define.SideEnum.Sell, (int)Define.OrderBoxType.Exercise);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens either the fast order window or the standard order box for a position. pdata must
        /// not be null, or the exception is logged and no window opens.
        /// </summary>
        private void ShowOrderBox(PositionData pdata, int side, int type, bool isCheckOrderBoxType = true)
        {
            try
            {
                int contractSize = 1;
                // Symbols with the "TC.S." prefix get a contract size of 100. All others use 1.
                // This size is passed only for new orders.
                if (pdata.Symbol.StartsWith("TC.S."))
                {
                    contractSize = 100;
                }

                // The account list merges plain accounts and account groups as "BrokerID,Account".
                // Duplicates are skipped, so an account found in both maps appears once.
                List<string> list_brokeracc = new List<string>();
                // ToList copies the values first, so the loop walks that copy rather than the map.
                // Example: accountMap holds B1/A1 and accountGroupMap holds B1/A1 and B2/A2, which
                // gives ["B1,A1","B2,A2"], with plain accounts listed first.
                foreach (TCTradeWrapperAPILib.ADIAccount acc in Common.accountMap.Values.ToList())
                {
                    if (!list_brokeracc.Contains(acc.BrokerID + "," + acc.Account))
                    {
                        list_brokeracc.Add(acc.BrokerID + "," + acc.Account);
                    }
                }
                foreach (TCTradeWrapperAPILib.ADIAccount acc in Common.accountGroupMap.Values.ToList())
                {
                    if (!list_brokeracc.Contains(acc.BrokerID + "," + acc.Account))
                    {
                        list_brokeracc.Add(acc.BrokerID + "," + acc.Account);
                    }
                }

                // When no value is stored, "0" is returned, which selects the standard order box.
                string showorderbox_type = Func.GetAppGlobalPermanentData("OrderBoxType", "0", true);
                // A missing OrderManager_STK value defaults to "0", which still allows the fast
                // order box when the global type is "1".
                string showorderbox_op = Func.GetAppCommonDefaultProperty("OrderManager_STK", "0").ToString();
                // The fast order box is used only when the global type is "1", the stock option is
                // "0" and the caller has not turned the check off. In that case side and type are
                // ignored.
                if (showorderbox_type == "1" && showorderbox_op == "0" && isCheckOrderBoxType)
                {
                    // The fast window gets only the account, broker and symbol. The side, type,
                    // contract size and account list built above are not passed to it.
                    FastOrderBox.FastOrderBoxMainWindow mainwin = FastOrderBox.MutilControl.ShowOrderBox(pdata.Account, pdata.BrokerID, pdata.Symbol, false, -50, 0);
                    mainwin.ShowInTaskbar = true;
                    mainwin.ResizeMode = ResizeMode.CanMinimize;
                    CommonControl.MainControl.IsDoubleClickToMaximize = true;
                    // The key combines the symbol with the window's hash code, so several windows
                    // for the same symbol can be tracked at once. OrderWin_Closed removes the
                    // entry when the window closes.
                    Common.dict_orderWin[pdata.Symbol + "," + mainwin.GetHashCode()] = mainwin;
                    // Each fast window gets its own Closed subscription. That is how its
                    // dictionary entry is removed.
                    mainwin.Closed += OrderWin_Closed;
                }
                else
                {
                    // All three side branches make the same call and pass side through unchanged.
                    // Cover from the new-order buttons reaches the last branch. Example: a Sell
                    // new order on a symbol starting with "TC.S." opens with contractSize 100.
                    if (type == (int)Define.OrderBoxType.New)
                    {
                        if (side == (int)Define.SideEnum.Buy)
                        {
                            NewOrderBox.MutilControl.ShowOrderBox((int)Define.OrderBoxType.New, pdata.Account, pdata.BrokerID, pdata.Symbol, contractSize, side, "", list_brokeracc);
                        }
                        else if (side == (int)Define.SideEnum.Sell)
                        {
                            NewOrderBox.MutilControl.ShowOrderBox((int)Define.OrderBoxType.New, pdata.Account, pdata.BrokerID, pdata.Symbol, contractSize, side, "", list_brokeracc);
                        }
                        else
                        {
                            NewOrderBox.MutilControl.ShowOrderBox((int)Define.OrderBoxType.New, pdata.Account, pdata.BrokerID, pdata.Symbol, contractSize, side, "", list_brokeracc);
                        }
                    }
                    else if (type == (int)Define.OrderBoxType.Close)//平仓
                    {
                        // A Buy close chooses the order side from the sign of the quantity.
                        // Positive gives Cover with pdata.Qty. Negative gives Sell with pdata.Qty.
                        // Zero or unparsable text gives Sell with quantity 1.
                        if (side == (int)Define.SideEnum.Buy)//平空
                        {
                            int qty = 0;
                            // The sign comes from QtyString, not from the Qty property. TryParse
                            // leaves qty at 0 when parsing fails, so text such as "" or "1,000"
                            // counts as zero. Example: "-3" gives Sell with pdata.Qty.
                            int.TryParse(pdata.QtyString, out qty);
                            if (qty > 0)
                            {
                                NewOrderBox.MutilControl.ShowOrderBox((int)Define.OrderBoxType.Close, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Qty, (int)Define.SideEnum.Cover, "", list_brokeracc);
                            }
                            else if (qty < 0)
                            {
                                NewOrderBox.MutilControl.ShowOrderBox((int)Define.OrderBoxType.Close, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Qty, (int)Define.SideEnum.Sell, "", list_brokeracc);
                            }
                            else
                            {
                                NewOrderBox.MutilControl.ShowOrderBox((int)Define.OrderBoxType.Close, pdata.Account, pdata.BrokerID, pdata.Symbol, 1, (int)Define.SideEnum.Sell, "", list_brokeracc);
                            }
                        }
                        else if (side == (int)Define.SideEnum.Sell)//平多
                        {
                            // Sell close uses the long available quantity. Any other side uses the
                            // short available quantity.
                            NewOrderBox.MutilControl.ShowOrderBox((int)Define.OrderBoxType.Close, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.LongAvailable, side, "", list_brokeracc);
                        }
                        else //平空
                        {
                            // A Cover close, sent by Tag "2" in Grid_MouseLeftButtonUp, lands
                            // here.
                            NewOrderBox.MutilControl.ShowOrderBox((int)Define.OrderBoxType.Close, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.ShortAvailable, side, "", list_brokeracc);
                        }
                    }
                    else if (type == (int)Define.OrderBoxType.Exercise)//行权
                    {
                        // Both branches make the same call with pdata.Covered as the quantity and
                        // side passed through.
                        if (side == (int)Define.SideEnum.Sell)
                        {
                            NewOrderBox.MutilControl.ShowOrderBox((int)Define.OrderBoxType.Exercise, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", list_brokeracc);
                        }
                        else
                        {
                            NewOrderBox.MutilControl.ShowOrderBox((int)Define.OrderBoxType.Exercise, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", list_brokeracc);
                        }
                    }
                    else if (type == (int)Define.OrderBoxType.DoExercise)
                    {
                        // Only a positive parsed quantity opens an exercise box. A zero, negative
                        // or unparsable QtyString opens nothing.
                        int qty = 0;
                        int.TryParse(pdata.QtyString, out qty);
                        if (qty != 0)
                        {
                            if (qty > 0)
                            {
                                NewOrderBox.MutilControl.ShowOrderBox((int)Define.OrderBoxType.Exercise, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side, "", list_brokeracc);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A null pdata throws at pdata.Symbol before any window opens, and the exception
                // is logged here.
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes only the first entry that maps to the closed window, matched by reference rather
        /// than by key.
        /// </summary>
        private void OrderWin_Closed(object sender, EventArgs e)
        {
            try
            {
                Window win = sender as Window;
                // The keys are copied to a list so Remove can run inside the loop without changing
                // the collection being enumerated. The break stops after the first match.
                foreach (string key in Common.dict_orderWin.Keys.ToList())
                {
                    if (Common.dict_orderWin[key] == win)
                    {
                        Common.dict_orderWin.Remove(key);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens new orders for the selected row. Tag "1" sends Cover and Tag "2" sends Sell, both
        /// with the New type. Any other Tag does nothing.
        /// </summary>
        private void Grid_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid btn = sender as Grid;
                if (btn != null && btn.Tag != null)
                {
                    PositionData position = myDataGrid.SelectedItem as PositionData;
                    if (btn.Tag.ToString() == "1")
                    {
                        ShowOrderBox(position, (int)Define.SideEnum.Cover, (int)Define.OrderBoxType.New);
                    }
                    else if (btn.Tag.ToString() == "2")
                    {
                        ShowOrderBox(position, (int)Define.SideEnum.Sell, (int)Define.OrderBoxType.New);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Does the same Tag mapping as Grid_MouseLeftButtonUp_1, for a Button sender instead of a
        /// Grid.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn != null && btn.Tag != null)
                {
                    PositionData position = myDataGrid.SelectedItem as PositionData;
                    if (btn.Tag.ToString() == "1")
                    {
                        ShowOrderBox(position, (int)Define.SideEnum.Cover, (int)Define.OrderBoxType.New);
                    }
                    else if (btn.Tag.ToString() == "2")
                    {
                        ShowOrderBox(position, (int)Define.SideEnum.Sell, (int)Define.OrderBoxType.New);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        private void Image_MouseLeftButtonUp_positive(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A sender that is not an Image gives null, and the Tag read throws into the
                // catch.
                Image btn = sender as Image;
                // The image Tag must hold a PositionData. Otherwise the symbol access throws and
                // the exception is only logged.
                PositionData tempPosition = btn.Tag as PositionData;
                // For symbols containing ".CZCE." the exercisable amount is SumLongQty. For all
                // other symbols it is LongAvailable. When the amount is zero or less, a dialog
                // opens instead of the exercise window.
                if (tempPosition.Symbol.Contains(".CZCE."))//行权
                {
                    if (tempPosition.SumLongQty > 0)
                    {
                        // ShowDialog blocks until the exercise window closes. The window is built
                        // from the same position object held in the Tag.
                        ExerciseWindow olw = new ExerciseWindow(tempPosition);
                        olw.ShowDialog();
                    }
                    else
                    {
                        // The shortfall is logged at the CORRECT level with the symbol and the
                        // quantity that failed the check.
                        Func.SystemLogger(Define.LogStatus.CORRECT, this, "可行权数量不足 Symbol=" + tempPosition.Symbol + " SumLongQty=" + tempPosition.SumLongQty);
                        DialogWindow dw = new DialogWindow((int)Define.UIDialogType.CLOSE_NO_COVER, true);//没有可以行权的合约
                        // Setting the owner makes the dialog open over the main window, as a modal
                        // child of it.
                        dw.Owner = Application.Current.MainWindow;
                        dw.ShowDialog();
                    }
                }
                else
                {
                    // Example: a non-CZCE symbol with LongAvailable 0 skips the exercise window
                    // and shows the CLOSE_NO_COVER dialog.
                    if (tempPosition.LongAvailable > 0)
                    {
                        ExerciseWindow olw = new ExerciseWindow(tempPosition);
                        olw.ShowDialog();
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.CORRECT, this, "可行权数量不足 Symbol=" + tempPosition.Symbol + " LongAvailable=" + tempPosition.LongAvailable);
                        DialogWindow dw = new DialogWindow((int)Define.UIDialogType.CLOSE_NO_COVER, true);//没有可以行权的合约
                        dw.Owner = Application.Current.MainWindow;
                        dw.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the CLOSE_NO_COVERED dialog without reading the sender or any position, so every
        /// click gives the same message.
        /// </summary>
        private void Image_MouseLeftButtonUp_negative(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DialogWindow dw = new DialogWindow((int)Define.UIDialogType.CLOSE_NO_COVERED, true);//没有可以被行权的合约
                dw.Owner = Application.Current.MainWindow;
                dw.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the popup for the filter named by the image Tag: "product", "account" or
        /// "currency". Items already in the filter list are listed first, checked. Unlisted values
        /// follow, unchecked.
        /// </summary>
        private void image_filter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image image = sender as Image;
                // The popup is anchored to the clicked image, so each filter header opens it under
                // its own icon.
                floatingFilter.PlacementTarget = image;
                // Clearing first keeps a repeat click from stacking a second copy of the items.
                stackPanel_product.Children.Clear();
                if (image.Tag != null)
                {
                    // checkBox_Click reads this value later. Any other Tag value still sets it but
                    // builds no items and opens no popup.
                    filter_type = image.Tag.ToString();
                    if (filter_type == "product")
                    {
                        // Sorted in place, so the checked entries show in order and the stored
                        // filter list keeps that order too.
                        list_filter_symbol.Sort();
                        // Cleared here so it can collect the symbols that are not yet in the
                        // filter.
                        list_filter_symbol_temp.Clear();
                        foreach (string symbol in list_filter_symbol)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox check = new CheckBox();
                            check.Tag = symbol;
                            check.IsChecked = true;
                            check.VerticalAlignment = VerticalAlignment.Center;
                            check.Click += checkBox_Click;
                            string lval = "";
                            lval = TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ;
                            // The box shows the product display name. For a "TC.S" symbol with a
                            // non-empty symbol name, that name is appended in brackets. Example:
                            // show name "X" and name "Y" give "X(Y)".
                            check.Content = TCoreAPI.Util.GetProductShowName(symbol);
                            string name = TCoreAPI.Util.GetSymbolName(symbol);
                            if (!string.IsNullOrEmpty(name) && symbol.StartsWith("TC.S"))
                            {
                                check.Content += "(" + name + ")";
                            }
                            // Only the "Dark" resource set changes the text colour. Other settings
                            // keep the default foreground.
                            if (Common.AppExtendedResources == "Dark")
                            {
                                check.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            }
                            sp.Children.Add(check);
                            stackPanel_product.Children.Add(sp);
                        }

                        //list_all_position部分的内容需要进行判断，对于显示的账户才能够显示对应的按钮。若不显示则不赋值显示按钮
                        foreach (PositionData data1 in Common.list_all_position.ToList())
                        {
                            // Unlisted values are offered only from visible positions whose
                            // "BrokerID-Account" belongs to the current group's shown accounts.
                            // Each value is added once.
                            if (data1.IsShow)
                            {
                                if (!list_filter_symbol.Contains(data1.Symbol) && Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(data1.BrokerID + "-" + data1.Account) &&
                                !list_filter_symbol_temp.Contains(data1.Symbol))
                                {
                                    list_filter_symbol_temp.Add(data1.Symbol);
                                }
                            }
                        }
                        // Sorting keeps the unchecked entries in order as well. They always follow
                        // all the checked ones.
                        list_filter_symbol_temp.Sort();
                        foreach (string symbol in list_filter_symbol_temp)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox check = new CheckBox();
                            check.Tag = symbol;
                            check.VerticalAlignment = VerticalAlignment.Center;
                            check.Click += checkBox_Click;
                            string lval = "";
                            lval = TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ;
                            check.Content = TCoreAPI.Util.GetProductShowName(symbol);
                            string name = TCoreAPI.Util.GetSymbolName(symbol);
                            if (!string.IsNullOrEmpty(name) && symbol.StartsWith("TC.S"))
                            {
                                check.Content += "(" + name + ")";
                            }
                            if (Common.AppExtendedResources == "Dark")
                            {
                                check.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            }
                            sp.Children.Add(check);
                            stackPanel_product.Children.Add(sp);
                        }

                        // The snapshot of the current filter is taken only when the popup opens.
                        // Clicking again while it is already open rebuilds the items but keeps the
                        // earlier snapshot in the temp list.
                        if (!floatingFilter.IsOpen)
                        {
                            // The popup opens here, after all of its items are in place.
                            floatingFilter.IsOpen = true;

                            // Each filter type sets its own label on the select-all box from a
                            // resource key.
                            checkBox_filterAll.Content = Func.GetResource("PositionReport.k04", "").ToString();

                            // The temp list is reused here. It first held the unlisted values and
                            // now holds a copy of the active filter taken at opening time.
                            list_filter_symbol_temp.Clear();
                            foreach (string item in list_filter_symbol)
                            {
                                list_filter_symbol_temp.Add(item);
                            }
                        }
                    }
                    else if (filter_type == "account")
                    {
                        // This branch follows the same pattern as the product branch, keyed by
                        // "BrokerID-Account" strings instead of symbols.
                        list_filter_brokerAcc.Sort();
                        list_filter_brokerAcc_temp.Clear();
                        foreach (string account in list_filter_brokerAcc)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox check = new CheckBox();
                            check.Tag = account;
                            check.IsChecked = true;
                            check.VerticalAlignment = VerticalAlignment.Center;
                            check.Click += checkBox_Click;
                            TextBlock tb = new TextBlock();
                            //根据BrokerID显示账号名称。
                            string[] acc_id_no = account.Split('-');
                            if (acc_id_no.Length > 1)
                            {
                                string bc_id = acc_id_no[0];
                                string bc_name = TCoreAPI.Util.GetBrokerName(bc_id);
                                string bc_con = bc_name;
                                for (int i = 1; i < acc_id_no.Length; i++)
                                {
                                    bc_con = bc_con + "-" + acc_id_no[i];
                                }
                                tb.Text = bc_con;
                            }
                            else
                            {
                                tb.Text = account;
                            }
                            check.Content = tb;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                check.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            }
                            sp.Children.Add(check);
                            stackPanel_product.Children.Add(sp);
                        }

                        //list_all_position部分的内容需要进行判断，对于显示的账户才能够显示对应的按钮。若不显示则不赋值显示按钮
                        foreach (PositionData data1 in Common.list_all_position.ToList())
                        {
                            // The key is built in the same "BrokerID-Account" form used by
                            // list_filter_brokerAcc and by the group's shown-account list, so all
                            // three compare directly.
                            string account = data1.BrokerID + "-" + data1.Account;
                            if (data1.IsShow)
                            {
                                if (!list_filter_brokerAcc.Contains(account) && Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(account) &&
                                    !list_filter_brokerAcc_temp.Contains(account))
                                {
                                    list_filter_brokerAcc_temp.Add(account);
                                }
                            }
                        }
                        list_filter_brokerAcc_temp.Sort();
                        foreach (string account in list_filter_brokerAcc_temp)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox check = new CheckBox();
                            check.Tag = account;
                            check.VerticalAlignment = VerticalAlignment.Center;
                            check.Click += checkBox_Click;
                            TextBlock tb = new TextBlock();
                            //根据BrokerID显示账号名称。
                            string[] acc_id_no = account.Split('-');
                            if (acc_id_no.Length > 1)
                            {
                                string bc_id = acc_id_no[0];
                                string bc_name = TCoreAPI.Util.GetBrokerName(bc_id);
                                string bc_con = bc_name;
                                for (int i = 1; i < acc_id_no.Length; i++)
                                {
                                    bc_con = bc_con + "-" + acc_id_no[i];
                                }
                                tb.Text = bc_con;
                            }
                            else
                            {
                                tb.Text = account;
                            }
                            check.Content = tb;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                check.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            }
                            sp.Children.Add(check);
                            stackPanel_product.Children.Add(sp);
                        }

                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;

                            checkBox_filterAll.Content = Func.GetResource("PositionReport.k03", "").ToString();

                            // As with products, the snapshot of the active account filter is taken
                            // only when the popup first opens.
                            list_filter_brokerAcc_temp.Clear();
                            foreach (string symbol in list_filter_brokerAcc)
                            {
                                list_filter_brokerAcc_temp.Add(symbol);
                            }
                        }
                    }
                    else if (filter_type == "currency")
                    {
                        // This branch follows the same pattern again, keyed by currency strings.
                        list_filter_currency.Sort();
                        list_filter_currency_temp.Clear();
                        foreach (string currency in list_filter_currency)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox check = new CheckBox();
                            check.Tag = currency;
                            check.IsChecked = true;
                            check.VerticalAlignment = VerticalAlignment.Center;
                            check.Click += checkBox_Click;
                            // The currency text is shown as it is, with no name lookup.
                            check.Content = currency;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                check.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            }
                            sp.Children.Add(check);
                            stackPanel_product.Children.Add(sp);
                        }

                        foreach (PositionData pd in Common.list_all_position.ToList())
                        {
                            // Values come from CurrencyToClient, but the group check still uses
                            // the position's "BrokerID-Account".
                            string currency = pd.CurrencyToClient;
                            if (pd.IsShow)
                            {
                                if (!list_filter_currency.Contains(currency) && Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID) && Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(pd.BrokerID + "-" + pd.Account) &&
                                    !list_filter_currency_temp.Contains(currency))
                                {
                                    list_filter_currency_temp.Add(currency);
                                }
                            }
                        }
                        list_filter_currency_temp.Sort();
                        foreach (string currency in list_filter_currency_temp)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox check = new CheckBox();
                            check.Tag = currency;
                            check.VerticalAlignment = VerticalAlignment.Center;
                            check.Click += checkBox_Click;
                            check.Content = currency;
                            if (Common.AppExtendedResources == "Dark")
                            {
                                check.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                            }
                            sp.Children.Add(check);
                            stackPanel_product.Children.Add(sp);
                        }

                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;

                            checkBox_filterAll.Content = Func.GetResource("PositionReport.k42", "").ToString();

                            // The snapshot of the active currency filter is taken only at opening,
                            // as in the other two branches.
                            list_filter_currency_temp.Clear();
                            foreach (string item in list_filter_currency)
                            {
                                list_filter_currency_temp.Add(item);
                            }
                        }
                    }
                }
                // The event is marked handled so the click on the filter image does not go on to
                // the grid header beneath it.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds or removes the clicked item's Tag in the filter list for the current filter_type.
        /// The Contains checks keep each list free of duplicates.
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A sender that is not a CheckBox gives null, and the Tag read throws into the
                // catch.
                CheckBox check = sender as CheckBox;
                if (check.Tag != null)
                {
                    if (filter_type == "product")
                    {
                        // Checked and unchecked items share this handler, so checking an unlisted
                        // item adds it. Example: the list ["A"] with unlisted "B": checking B
                        // gives ["A","B"], then unchecking A gives ["B"].
                        string tag = check.Tag.ToString();
                        if (check.IsChecked == true)
                        {
                            if (!list_filter_symbol.Contains(tag))
                            {
                                list_filter_symbol.Add(tag);
                            }
                        }
                        else
                        {
                            if (list_filter_symbol.Contains(tag))
                            {
                                list_filter_symbol.Remove(tag);
                            }
                        }
                    }
                    else if (filter_type == "account")
                    {
                        string tag = check.Tag.ToString();
                        if (check.IsChecked == true)
                        {
                            if (!list_filter_brokerAcc.Contains(tag))
                            {
                                list_filter_brokerAcc.Add(tag);
                            }
                        }
                        else
                        {
                            if (list_filter_brokerAcc.Contains(tag))
                            {
                                list_filter_brokerAcc.Remove(tag);
                            }
                        }
                    }
                    else if (filter_type == "currency")
                    {
                        string tag = check.Tag.ToString();
                        if (check.IsChecked == true)
                        {
                            if (!list_filter_currency.Contains(tag))
                            {
                                list_filter_currency.Add(tag);
                            }
                        }
                        else
                        {
                            if (list_filter_currency.Contains(tag))
                            {
                                list_filter_currency.Remove(tag);
                            }
                        }
                    }

                    // This runs after every click, whatever the filter type, so the select-all box
                    // tracks the popup.
                    bool isselectall = true;
                    // The "all" box is checked only when no item in the popup is unchecked. Each
                    // child is assumed to be a StackPanel whose first child is a CheckBox.
                    foreach (StackPanel sp1 in stackPanel_product.Children)
                    {
                        // The foreach cast throws for a child that is not a StackPanel. Only
                        // IsChecked equal to false counts as unchecked, so an indeterminate (null)
                        // box still counts as checked.
                        CheckBox check3 = sp1.Children[0] as CheckBox;
                        if (check3.IsChecked == false)
                        {
                            isselectall = false;
                            break;
                        }
                    }
                    // Example: three items with one unchecked set the select-all box to false.
                    // Rechecking that item sets it back to true.
                    if (isselectall)
                    {
                        checkBox_filterAll.IsChecked = true;
                    }
                    else
                    {
                        checkBox_filterAll.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The body is empty, so the mouse leaving the popup changes neither the filter lists nor
        /// whether the popup is open.
        /// </summary>
        private void floatingProductFilter_MouseLeave(object sender, MouseEventArgs e)
        {
        }
    }
}
