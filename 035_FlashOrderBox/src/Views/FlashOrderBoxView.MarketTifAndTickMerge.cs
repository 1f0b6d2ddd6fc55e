/*
 * Builds the buy and sell market-order time-in-force menus, handles picking one entry in them, and
 * rebuilds the quote ladder when the tick-merge choice changes. GetMarketTIF fills both menus on
 * the UI thread and shows the IOC, ROD and FOK entries allowed by the "MARKET" entry of
 * dict_orderTypeMatrix. Item_tif_Click keeps one entry checked per menu, and the two button
 * handlers open or close those same menus. cmbTick_SelectionChanged stores the merge factor in
 * nMergeTick and calls MergeTick, which re-centres on tradingPrice and re-runs the ladder update
 * methods in a fixed order.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using Newtonsoft.Json;
using static I4Framework.Define;
using FlashOrderBox.DataModels;
using Puzzle.Predefine.Domains;
using I4Framework;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace FlashOrderBox.Views
{
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {
  
        /// <summary>
        /// Can be called from any thread, because all menu work is posted to the view's dispatcher.
        /// </summary>
        private void GetMarketTIF()
        {
            // ContextIdle queues the rebuild at low priority after pending UI work, so the method
            // returns before the menus are filled.
            base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
        {
            ////市价
            menu_buy_market.Items.Clear();
            // Each menu gets the same three entries; Tag holds the code matched against the
            // matrix, and Header is the localized text with the code as fallback.
            MenuItem item_buy_market = new MenuItem()
            {
                FontSize = 13,
                IsCheckable = true,
                Header = Func.GetResource("FlashOrderBox.IOC.Show", "IOC").ToString(),
                Tag = "IOC",
            };
            // Every entry shares Item_tif_Click, which needs them all to sit in one ContextMenu so
            // it can clear the others.
            item_buy_market.Click += Item_tif_Click;
            menu_buy_market.Items.Add(item_buy_market);
            MenuItem item_buy_market1 = new MenuItem()
            {
                FontSize = 13,
                IsCheckable = true,
                Header = Func.GetResource("FlashOrderBox.ROD.Show", "ROD").ToString(),
                Tag = "ROD",
            };
            item_buy_market1.Click += Item_tif_Click;
            menu_buy_market.Items.Add(item_buy_market1);
            MenuItem item_buy_market2 = new MenuItem()
            {
                FontSize = 13,
                IsCheckable = true,
                Header = Func.GetResource("FlashOrderBox.FOK.Show", "FOK").ToString(),
                Tag = "FOK",
            };
            item_buy_market2.Click += Item_tif_Click;
            menu_buy_market.Items.Add(item_buy_market2);
            // The sell menu is rebuilt exactly like the buy menu so both sides offer the same
            // choices.
            menu_sell_market.Items.Clear();
            MenuItem item_sell_market = new MenuItem()
            {
                FontSize = 13,
                IsCheckable = true,
                Header = Func.GetResource("FlashOrderBox.IOC.Show", "IOC").ToString(),
                Tag = "IOC",
            };
            item_sell_market.Click += Item_tif_Click;
            menu_sell_market.Items.Add(item_sell_market);
            MenuItem item_sell_market1 = new MenuItem()
            {
                FontSize = 13,
                IsCheckable = true,
                Header = Func.GetResource("FlashOrderBox.ROD.Show", "ROD").ToString(),
                Tag = "ROD",
            };
            item_sell_market1.Click += Item_tif_Click;
            menu_sell_market.Items.Add(item_sell_market1);
            MenuItem item_sell_market2 = new MenuItem()
            {
                FontSize = 13,
                IsCheckable = true,
                Header = Func.GetResource("FlashOrderBox.FOK.Show", "FOK").ToString(),
                Tag = "FOK",
            };
            item_sell_market2.Click += Item_tif_Click;
            menu_sell_market.Items.Add(item_sell_market2);

            // Without a "MARKET" key, all six entries stay visible and none is checked.
            if (dict_orderTypeMatrix.ContainsKey("MARKET"))
            {

                foreach (MenuItem item_buy_market_show in menu_buy_market.Items)
                {
                    // Checks are cleared first so that the default pass below leaves exactly one
                    // checked item.
                    item_buy_market_show.IsChecked = false;
                    if (dict_orderTypeMatrix["MARKET"].Contains(item_buy_market_show.Tag.ToString()))
                    {

                        item_buy_market_show.Visibility = Visibility.Visible;

                    }
                    else
                    {

                        item_buy_market_show.Visibility = Visibility.Collapsed;

                    }

                }
                foreach (MenuItem item_sell_market_show in menu_sell_market.Items)
                {
                    item_sell_market_show.IsChecked = false;
                    if (dict_orderTypeMatrix["MARKET"].Contains(item_sell_market_show.Tag.ToString()))
                    {
                        item_sell_market_show.Visibility = Visibility.Visible;

                    }
                    else
                    {
                        item_sell_market_show.Visibility = Visibility.Collapsed;

                    }


                }

                // The first visible entry in IOC, ROD, FOK order becomes the default; for example,
                // if MARKET allows ROD and FOK, IOC is collapsed and ROD is checked.
                foreach (MenuItem item_buy_market_show in menu_buy_market.Items)
                {
                    if(item_buy_market_show.Visibility == Visibility.Visible)
                    {
                        item_buy_market_show.IsChecked = true;
                        break;
                    }
                }
                foreach (MenuItem item_sell_market_show in menu_sell_market.Items)
                {
                    if (item_sell_market_show.Visibility == Visibility.Visible)
                    {
                        item_sell_market_show.IsChecked = true;
                        break;
                    }
                }
            }
        }));



        }
        void Item_tif_Click(object sender, RoutedEventArgs e)
        {
            // IsCheckable entries toggle themselves on click, so setting true again keeps an
            // already-checked entry from ending up unchecked.
            MenuItem itemTransferSide = sender as MenuItem;
            itemTransferSide.IsChecked = true;
            // Unchecking every sibling makes the menu act like a radio group within one side.
            foreach (MenuItem item in (itemTransferSide.Parent as ContextMenu).Items)
            {
                if (item != itemTransferSide) { item.IsChecked = false; }
            }
        }



        /// <summary>
        /// 點擊button彈出menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btn_BuyMarketTIF_Click(object sender, RoutedEventArgs e)
        {
            // The menu is attached on first click, so the button works even if no ContextMenu was
            // set beforehand.
            if (btn_BuyMarketTIF.ContextMenu == null)
            {
                btn_BuyMarketTIF.ContextMenu = menu_buy_market;
            }
            // Toggling IsOpen lets a second click on the button close the open menu.
            btn_BuyMarketTIF.ContextMenu.IsOpen = !btn_BuyMarketTIF.ContextMenu.IsOpen;
        }
        void btn_SellMarketTIF_Click(object sender, RoutedEventArgs e)
        {
            if (btn_SellMarketTIF.ContextMenu == null)
            {
                btn_SellMarketTIF.ContextMenu = menu_sell_market;
            }
            btn_SellMarketTIF.ContextMenu.IsOpen = !btn_SellMarketTIF.ContextMenu.IsOpen;
        }

        /// <summary>
        ///  floating Tip Merge Tick
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void floatingTipMergeTick_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }
        /// <summary>
        /// 合併檔位
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbTick_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The merge factor is one more than the combo index: index 0 gives 1 (no merging),
                // index 2 gives 3; with no selection the index is -1, giving 0, which takes the
                // red branch.
                nMergeTick = cmbTick.SelectedIndex + 1;
                if (nMergeTick == 1)
                {
                    // White marks the unmerged state and red any other factor, so the user can see
                    // when ticks are grouped.
                    viewModel.MergeTickColor = Brushes.White;
                }
                else
                {
                    viewModel.MergeTickColor = Brushes.Red;
                }

                MergeTick();

            }

            catch (Exception ex)
            {
                // Errors are logged with their stack trace and swallowed, so a failed merge leaves
                // the combo selection changed.
                Func.SystemLogger(LogStatus.Error, null, $"{ex.Message + Environment.NewLine + ex.StackTrace}");

            }
        }

        /// <summary>
        /// Merge Tick
        /// </summary>
        private void MergeTick()
        {
            try
            {
                // The ladder is re-centred on the last trading price before its price rows are
                // regenerated.
                nCenterPrice = tradingPrice;
                UpdateListPriceUnit(nCenterPrice, Symbol);
                UpdateListQty();
                UpdateBidAskList(Symbol, AskPriceVolume, BidPriceVolume);
                // The row count is taken after the bid/ask rows are rebuilt and before colouring
                // and the grid refresh that use it.
                nGridDataCount = QuoteDataGridItemsSource.Count();
                UpdateListColor(false);
                UpdateBidAskGrid();

            }

            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, $"{ex.Message + Environment.NewLine + ex.StackTrace}");

            }
        }

    }

}
