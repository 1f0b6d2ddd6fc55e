/*
 * Saves and restores the height split between the two rows of MainGrid, and builds the product
 * selector from the quote API's classification lists. On load it starts AWXThread when QuoteAPI is
 * null, hooks the splitter and reapplies the saved split. The first classification update calls
 * GetAllSymbolClass. That method asks for the exchanges under a key, then for each exchange's
 * products, and adds one ToggleButton per product to OptionSelector's stack panel. The button
 * matching the saved exchange and product, or the first button when either is empty, is checked
 * and loaded. Clicking another button clears the quote tabs, saves the choice and reloads that
 * product.
 */
using System;
using System.Linq;
using System.Xml.Xsl;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using System.Media;
using System.Windows.Resources;
using Microsoft.Win32;
using I4Framework;
using NewOrderBox;
using FastOrderBox;
using System.Windows.Threading;
using System.Drawing;
using Color = System.Drawing.Color;

namespace OptionSheets
{
    /// <summary>
    /// MainControl.xaml 的互動邏輯
    /// </summary>
    /// 
    public partial class MainControl : System.Windows.Controls.UserControl
    {
        #region 開啟/關閉程式
        private void MainControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The connection thread starts only while QuoteAPI is null, so running Loaded
                // again after the API exists does not start a second AWXThread.
                if (QuoteAPI == null)
                {
                    new Thread(AWXThread).Start();  //6.14新增(透過Thread建立快易報價連線並執行起來，確認連上後再啟動報價功能)
                }

                // The splitter is looked up on Prop.MainPage, not on this control. If it is not
                // found, drags are not saved, but the stored split is still restored below.
                GridSplitter splitter = Prop.MainPage.FindName("splitter2") as GridSplitter;//改變報價表(option)與下半部(報價看盤)的大小
                if (splitter != null)
                {
                    splitter.DragCompleted += splitter_DragCompleted;
                }
                RestoreGridRowSize();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void splitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            SaveGridRowSize();//切換行數高度時紀錄上下兩部分的畫面高度比
        }

        /// <summary>
        /// Stores actual pixel heights rather than ratios. RestoreGridRowSize reapplies them as
        /// star sizes, so only their proportion matters: 300 and 150 saved here come back as 300*
        /// and 150*, a 2:1 split at any window size.
        /// </summary>
        private void SaveGridRowSize()//儲存網格列寬
        {
            try
            {
                Grid mainGrid = Prop.MainPage.FindName("MainGrid") as Grid;
                if (mainGrid != null)
                {
                    double row1Ratio = mainGrid.RowDefinitions[0].ActualHeight;  // 第一行上方(報價表)
                    double row2Ratio = mainGrid.RowDefinitions[1].ActualHeight;  // 第二行下方(報價看盤)
                    Func.SetAppCommonProperty("OptionSheets_RowHeightRatio", row1Ratio + "," + row2Ratio);//合併成"Ratio1, Ratio2"格式
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void RestoreGridRowSize()//還原儲存的網格高度
        {
            try
            {
                // The default "1,1" gives two equal rows when nothing has been saved yet. The
                // stored value is expected to be two numbers joined by a comma, as SaveGridRowSize
                // writes it.
                string[] ratios = Func.GetAppCommonProperty("OptionSheets_RowHeightRatio", "1,1").ToString().Split(',');  //儲存上下端的畫面高度比(同時修改第一行/第二行的高度)

                Grid mainGrid = Prop.MainPage.FindName("MainGrid") as Grid;
                if (mainGrid != null)
                {
                    double ratio1 = 1.0, ratio2 = 1.0;
                    double.TryParse(ratios[0], out ratio1);
                    double.TryParse(ratios[1], out ratio2);
                    // Star units make the two rows share the grid's available height in the ratio
                    // ratio1:ratio2 instead of fixing pixel heights.
                    mainGrid.RowDefinitions[0].Height = new GridLength(ratio1, GridUnitType.Star);
                    mainGrid.RowDefinitions[1].Height = new GridLength(ratio2, GridUnitType.Star);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 產品類型/交易所篩選按鈕動態生成
        /// <summary>
        /// isFirstTimeUpdate makes only the first notification build the buttons; every later call
        /// returns at once. An empty DefaultKey falls back to "OPTIONS".
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()//初始化標的大綱(一次性運行)，將交易所/交易類型+交易日+月份+標的明細下載並更新
        {
            try
            {
                if (isFirstTimeUpdate == false)
                {
                    return;
                }
                isFirstTimeUpdate = false;
                string param1 = Func.GetAppCommonProperty("DefaultKey", "").ToString();
                if (param1 == "")
                    param1 = "OPTIONS";
                GetAllSymbolClass(param1);        //取得全部產品分類
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Replies from GetSymbolClassifications are lists of "code,name" entries separated by '|'.
        /// Every entry is split on ',' and indexed at 0 and 1, so each one must carry both parts.
        /// All UI work is queued through Dispatcher.BeginInvoke, while the blocking API calls run
        /// on the calling thread.
        /// </summary>
        private void GetAllSymbolClass(string param1)//取得全部產品分類
        {
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        UserControl2.self.text_loading.Text = Func.GetResource("UserControlQuote.k05", "Loading...").ToString();
                        UserControl2.self.border_loading.Visibility = Visibility.Visible;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));  //顯示loading字眼

                string SelectExchange = Func.GetAppCommonProperty("SelectExchange", "").ToString();  //交易所ex: TAIEX
                string SelectProduct = Func.GetAppCommonProperty("SelectProduct", "").ToString();  //交易類型ex: OPTF

                // With only the key filled in and the other filters empty, the reply lists the
                // exchanges. An empty reply shows the Failed banner, sends the message that
                // enables the product selector, and ends the method.
                string s1 = QuoteAPI.GetSymbolClassifications(param1, "", "", "", "");//由Key值param(參考說明書)取得

                if (s1 == "")
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            UserControl2.self.text_loading.Text = Func.GetResource("UserControlQuote.k10", "Failed").ToString();
                            UserControl2.self.border_loading.Visibility = Visibility.Visible;
                            Func.SendMessage(this, Define.MessageType.ALL, "1", "OptionSheets_EnableProductSelector");
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));  //開啟產品選擇器        
                    return;
                }

                string[] s2 = s1.Split('|');

                // The check is a substring test on the whole reply. A saved exchange therefore
                // counts as present if its text appears anywhere, including in a display name. An
                // empty saved value always passes, because Contains("") is true.
                if (!s1.Contains(SelectExchange))
                {
                    SelectExchange = "";
                    Func.SetAppCommonProperty("SelectExchange", SelectExchange);
                }

                foreach (string item in s2)
                {
                    string[] s3 = item.Split(',');
                    string param2 = s3[0];      //交易所
                    string name2 = s3[1];

                    // One blocking call per exchange; an exchange that returns an empty string is
                    // skipped and the loop moves on to the next one.
                    string s4 = QuoteAPI.GetSymbolClassifications(param1, param2, "", "", "");
                    if (s4 == "")
                    {
                        // s3_is_empty starts out unchanged by this method and is cleared only
                        // after a non-empty reply, so the failure banner shows only if no exchange
                        // has answered yet. The loop still moves on to the remaining exchanges
                        // either way.
                        if (s3_is_empty)  //只在一開始判斷一次(其餘由下方TBtn_Click功能判斷)
                        {
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                try
                                {
                                    UserControl2.self.text_loading.Text = Func.GetResource("UserControlQuote.k10", "Failed").ToString();
                                    UserControl2.self.border_loading.Visibility = Visibility.Visible;
                                    Func.SendMessage(this, Define.MessageType.ALL, "1", "OptionSheets_EnableProductSelector");
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));  //開啟產品選擇器        
                        }
                        continue;
                    }

                    s3_is_empty = false;
                    // Each successful exchange queues the Loading text again. This replaces a
                    // Failed banner that an earlier empty exchange may have queued.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            UserControl2.self.text_loading.Text = Func.GetResource("UserControlQuote.k05", "Loading...").ToString();
                            UserControl2.self.border_loading.Visibility = Visibility.Visible;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));  //顯示loading字眼

                    // The saved product is checked only against the product list of its own
                    // exchange. If it is not there, it is cleared and saved as empty, which
                    // switches the button code below to the first-button fallback.
                    if (SelectExchange == param2 && !s4.Contains(SelectProduct))
                    {
                        SelectProduct = "";
                        Func.SetAppCommonProperty("SelectProduct", SelectProduct);
                    }

                    // s4 is already known to be non-empty here, so this check only skips a reply
                    // that is made of whitespace.
                    if (s4.Trim() != "")
                    {
                        string[] s5 = s4.Split('|');
                        foreach (string ii in s5)
                        {
                            string[] s6 = ii.Split(',');
                            string param3 = s6[0];      //交易類型(產品)
                            string name3 = s6[1];

                            // param3 and name3 are declared inside the loop, so each queued lambda
                            // captures its own pair. The buttons are created later on the
                            // dispatcher thread, in the order they were queued.
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                try
                                {
                                    ToggleButton tBtn = new ToggleButton();
                                    tBtn.MinWidth = 80;  //讓View畫面等長(因為ToggleButton長度依Content長度而定)
                                    tBtn.FontSize = 13;
                                    tBtn.Margin = new Thickness(0, 0, 2, 2);
                                    tBtn.Content = name3;
                                    // The Tag packs key, exchange and product, joined by commas.
                                    // TBtn_Click splits it back in that same order.
                                    tBtn.Tag = param1 + "," + param2 + "," + param3;

                                    tBtn.PreviewMouseDown += TBtn_PreviewMouseDown;
                                    tBtn.Click += TBtn_Click;
                                    tBtn.MouseLeftButtonUp += TBtn_MouseLeftButtonUp;

                                    OptionSelector.self.stackPanel.Children.Add(tBtn);

                                    // With no saved selection, only the button that is first in
                                    // the panel (Children.Count == 1) is checked and has its
                                    // classifications loaded.
                                    if (SelectExchange == "" || SelectProduct == "")  //先嘗試第一個產品選擇器
                                    {
                                        if (OptionSelector.self.stackPanel.Children.Count == 1)
                                        {
                                            tBtn.IsChecked = true;
                                            GetSymbolClassifications(param1, param2, param3);
                                        }
                                    }
                                    else
                                    {
                                        // With a saved selection, only the button whose exchange
                                        // and product both match is checked and loaded. If no
                                        // button matches, nothing is loaded.
                                        if (SelectExchange == param2 && SelectProduct == param3)
                                        {
                                            tBtn.IsChecked = true;
                                            GetSymbolClassifications(param1, param2, param3);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TBtn_Click(object sender, RoutedEventArgs e)//產品選擇按鈕使用方法(按下去找listen事件)
        {
            try
            {
                // The panel is disabled before the reload so that no other product can be clicked
                // while this one is loading.
                OptionSelector.self.stackPanel.IsEnabled = false;
                ToggleButton tBtn = sender as ToggleButton;

                // This gives the buttons radio-button behaviour: every other child is unchecked.
                // Each child is cast to ToggleButton, so the panel is expected to hold only these
                // buttons.
                foreach (ToggleButton item in OptionSelector.self.stackPanel.Children)
                {
                    if (item != tBtn)
                    {
                        item.IsChecked = false;
                    }
                }

                string[] s = tBtn.Tag.ToString().Split(',');
                string param1 = s[0];//Key
                string param2 = s[1];//交易所
                string param3 = s[2];//交易類型

                // Horizontal quote tables are cleared and detached from their tab by setting
                // Content to null. Vertical tables stay attached and only drop their month-to-data
                // dictionary.
                foreach (TabItem item in UserControl2.self.tabControl.Items)
                {
                    if (item.Content != null)
                    {
                        UserControlQuoteTable uc1 = item.Content as UserControlQuoteTable;
                        UserControlQuoteTableVertical uc2 = item.Content as UserControlQuoteTableVertical;
                        if (uc1 != null)
                        {
                            uc1.ClearData();
                            uc1.UpdateLayout();
                            item.Content = null;
                            item.UpdateLayout();
                        }
                        else if (uc2 != null)
                        {
                            uc2.m_dicMonth2data.Clear();
                        }
                    }
                }

                //清除畫面
                UserControl2.self.text_loading.Text = Func.GetResource("UserControlQuote.k05", "Loading...").ToString();
                UserControl2.self.border_loading.Visibility = Visibility.Visible;

                // Saving the choice before reloading means a later GetAllSymbolClass run checks
                // this same button again.
                Func.SetAppCommonProperty("SelectExchange", param2);
                Func.SetAppCommonProperty("SelectProduct", param3);

                // ContextIdle priority lets the Loading banner and the emptied tabs render before
                // GetSymbolClassifications runs on the dispatcher thread.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    try
                    {
                        GetSymbolClassifications(param1, param2, param3);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        void TBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Marking the press as handled on an already-checked button stops a second click from
        /// unchecking it or starting a reload, so the selected product stays pressed.
        /// </summary>
        void TBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)//將已選擇的交易選擇按鍵控制為按下狀態
        {
            try
            {
                if ((sender as ToggleButton).IsChecked == true)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Resets the per-product state: every quote, Greek, volatility, colour and binding
        /// dictionary, the strike, month and underlying lists, and the hot month and symbol. This
        /// lets a newly chosen product start from empty caches.
        /// </summary>
        private void ClearData()//換產品時要清除的轄區
        {
            try
            {
                m_SetPRIADJ = "";
                dict_month_enddate.Clear();
                HotMonth = "";
                m_symbol = "";
                list_strike.Clear();
                list_sub_symbol.Clear();
                list_month.Clear();
                dict_month_strke.Clear();
                dict_month_strike_productType.Clear();
                list_underlying.Clear();
                underlying_hot = "";
                // Setting is_underlying_hot_first_quote back to true and is_iv_reseted to false
                // lets the first-quote and IV-reset handling run again for the new product.
                is_underlying_hot_first_quote = true;
                dict_quote_data.Clear();
                dict_binding_data.Clear();
                dict_binding_alert_color.Clear();
                dict_border.Clear();
                dict_mid.Clear();
                dict_BIVChange.Clear();
                dict_SIVChange.Clear();
                dict_bid.Clear();
                dict_ask.Clear();
                dict_bidVolume.Clear();
                dict_askVolume.Clear();
                dict_biv.Clear();
                dict_siv.Clear();
                dict_change.Clear();
                dict_tradingPrice.Clear();
                dict_tradingPriceChange.Clear();
                dict_tradingPrice_long.Clear();
                dict_settlementPrice_long.Clear();
                dict_upperLimitPrice_long.Clear();
                dict_lowerLimitPrice_long.Clear();
                dict_referencePrice_long.Clear();
                dict_high.Clear();
                dict_low.Clear();
                dict_tradingPriceChange_color.Clear();
                dict_high_color.Clear();
                dict_low_color.Clear();
                dict_tradeVolume.Clear();
                dict_delta.Clear();
                dict_gamma.Clear();
                dict_theta.Clear();
                dict_vega.Clear();
                dict_delta_color.Clear();
                dict_gamma_color.Clear();
                dict_theta_color.Clear();
                dict_vega_color.Clear();
                dict_delta_long.Clear();
                dict_gamma_long.Clear();
                dict_theta_long.Clear();
                dict_vega_long.Clear();
                dict_iv30.Clear();
                dict_iv60.Clear();
                dict_iv90.Clear();
                dict_hv10.Clear();
                dict_hv20.Clear();
                dict_hv30.Clear();
                dict_hv60.Clear();
                dict_iv.Clear();
                is_iv_reseted = false;
                dict_reset_iv.Clear();
                dict_tradQuantity.Clear();
                dict_timeValueBuy.Clear();  //時間價值
                dict_timeValueSell.Clear();  //時間價值
                // The default at-the-money index per month is cleared as well, so it is set again
                // from the new product's strikes instead of the old ones.
                dict_month_atm_index.Clear();        //預設的價平index
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
