/*
 * Code-behind for a WPF window where the user picks an option contract and edits the inputs for a
 * Greeks calculation. The view model comes from the XAML DataContext and gets a back reference to
 * this window. The constructor subscribes it to service events, and closing the window clears its
 * symbols and unsubscribes. A caller passes a symbol to SetData, which sets the call/put radio
 * buttons and the title and then hands the symbol to the view model. Spinner handlers step the
 * strike, target price, days left, volatility and rate, and TextChanged handlers clamp typed
 * values; input errors come back through ShowErrorMsg as a modal dialog.
 */
using I4Framework;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;
using OptionChains.ViewModels;
using Puzzle.Interfaces.Infrastructure;

namespace OptionChains.Views
{
    /// <summary>
    /// GreeksCalculatorWindowView.xaml 的互動邏輯
    /// </summary>
    public partial class GreeksCalculatorWindowView : Window
    {
        // Log系統_TableName：commoninplog
        /// <summary>
        /// 調整Log系統
        /// </summary>
        private static readonly ICommonLogs commonLogs = OptionChainsModule.CommonLogs;

        /// <summary>
        /// Taken from the DataContext in the constructor. Every handler reads or writes its strings
        /// and lookup tables, so the XAML must supply a GreeksCalculatorWindowViewModel there or
        /// the next constructor line throws.
        /// </summary>
        private GreeksCalculatorWindowViewModel viewModel;

        /// <summary>
        /// Codes that ShowErrorMsg receives as a long. TradingPriceError is 1 and each later member
        /// counts up by one, so OtherError is 6.
        /// </summary>
        public enum ErrorCode
        {
            TradingPriceError = 1,
            TargetPriceError,
            IVError,
            RateError,
            EndDateError,
            OtherError
        }

        public GreeksCalculatorWindowView()
        {
            InitializeComponent();
            viewModel = this.DataContext as GreeksCalculatorWindowViewModel;
            // Gives the view model a way back to this window so its calculation can call
            // ShowErrorMsg.
            viewModel.view = this;
            // Owning the window to the main window keeps it above that window and minimizes and
            // closes it with it.
            this.Owner = Application.Current.MainWindow;
            Closed += GreeksCalculatorWindowView_Closed;
            // The same theme setting is read again in InitSetStyle, so the dark window style and
            // the black title text never apply together.
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }
            this.InitSetText();
            this.InitSetStyle();
            // Subscribed after the text and styles are set. UnSetServiceEvents in the Closed
            // handler is the matching release.
            viewModel.SetServiceEvents();
        }

        private void GreeksCalculatorWindowView_Closed(object sender, EventArgs e)
        {
            // Clearing both symbols before unsubscribing leaves the view model with no contract,
            // so nothing from it refers to the closed window's contract.
            viewModel.strSymbol = "";
            viewModel.strTargetSymbol = "";
            viewModel.UnSetServiceEvents();
        } 

        /// <summary>
        /// 改變語言
        /// </summary>
        private void InitSetText()
        {
            // Each label comes from a resource key, and the second argument is passed as the
            // default text for that key.
            tbk_TitleStrikePrice.Text = Func.GetResource("GreeksCalculator.Title.k01", "行權價").ToString();
            tbk_TitleTargetPrice.Text = Func.GetResource("GreeksCalculator.Title.k02", "標的價格").ToString();
            tbk_TitleEndDate.Text = Func.GetResource("GreeksCalculator.Title.k03", "到期時間").ToString();
            tbk_TitleIV.Text = Func.GetResource("GreeksCalculator.Title.k04", "波動率").ToString();
            tbk_TitleRate.Text = Func.GetResource("GreeksCalculator.Title.k05", "利率").ToString();
            RadioBtnCall.Content = Func.GetResource("GreeksCalculator.Button.k01", "看漲期權").ToString();
            RadioBtnPut.Content = Func.GetResource("GreeksCalculator.Button.k02", "看跌期權").ToString();
            Btn_StartCalculate.Content = Func.GetResource("GreeksCalculator.Button.k05", "計算").ToString();
        }

        /// <summary>
        /// 非深色主題時將標題文字設為黑色
        /// </summary>
        private void InitSetStyle()
        {
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() != "Dark")
            {
                // One Style instance is shared by all five title blocks. Assigning it replaces
                // whatever style those blocks had, leaving just the black foreground.
                Style style = new Style();
                Setter set = new Setter(TextBlock.ForegroundProperty, Brushes.Black);
                style.Setters.Add(set);
                tbk_TitleStrikePrice.Style = style;
                tbk_TitleTargetPrice.Style = style;
                tbk_TitleEndDate.Style = style;
                tbk_TitleIV.Style = style;
                tbk_TitleRate.Style = style;
            }            
        }

        /// <summary>
        /// RadioBtn 切換看跌期權跟看漲期權(影響到canvas資料)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioBtnPut_Click(object sender, RoutedEventArgs e)
        {
            // The symbol marks its side with a ".C." or ".P." segment. If it is already a put,
            // nothing reloads; otherwise the same contract with ".C." swapped for ".P." is loaded.
            if (viewModel.strSymbol.Contains(".P."))
            {
                return;
            } 
            string strSymbol = viewModel.strSymbol.Replace(".C.", ".P.");
            this.SetGreeksData(strSymbol);
        }

        /// <summary>
        /// RadioBtn 切換看跌期權跟看漲期權(影響到canvas資料)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioBtnCall_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of the put handler: a put symbol has ".P." replaced by ".C." and is reloaded,
            // and a call symbol is left alone.
            if (viewModel.strSymbol.Contains(".C."))
            {
                return;
            } 
            string strSymbol = viewModel.strSymbol.Replace(".P.", ".C.");
            this.SetGreeksData(strSymbol);
        }

        /// <summary>
        /// 設定模組目前合約的資訊
        /// </summary>
        /// <param name="strSymbol">標的序號</param>
        private void SetGreeksData(string strSymbol)
        {
            // An empty symbol returns before any control or the view model is touched.
            if (string.IsNullOrEmpty(strSymbol))
            {
                return;
            }
            // Keeps the radio buttons in step with the symbol when it arrives from SetData or the
            // strike spinner. Setting IsChecked in code raises Checked, not Click, so the Click
            // handlers above do not fire again.
            if (strSymbol.Contains(".C."))
            {
                RadioBtnCall.IsChecked = true;
            }
            else if (strSymbol.Contains(".P."))
            {
                RadioBtnPut.IsChecked = true;
            }
            // The title is the localized prefix plus the symbol's display name, cut before its
            // first 'C' and then before its first 'P'. For example, "XYZ 100C" becomes "XYZ 100".
            Window.GetWindow(this).Title = Func.GetResource("GreeksCalculator.Title.k00", "期权计算器").ToString() + " - "
                                                + Util.GetSymbolName(strSymbol).Split('C')[0].Split('P')[0];
            // The view model loads the contract last, after the radio buttons and title already
            // show it.
            viewModel.SetGreeksData(strSymbol);
        }

        /// <summary>
        /// 開始計算
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_StartCalculate_Click(object sender, RoutedEventArgs e)
        {
            // Validation and the calculation run in the view model, which reports bad input back
            // through ShowErrorMsg.
            viewModel.StartCalc();
        }

        /// <summary>
        /// 顯示錯誤視窗
        /// </summary>
        /// <param name="lCheckError"></param>
        public void ShowErrorMsg(long lCheckError)
        {
            // Manual sizing is needed for the fixed 300 by 150 size to take effect; the checkbox
            // and the No button are hidden.
            DialogWindow dia = new DialogWindow(false);
            dia.SizeToContent = SizeToContent.Manual;
            dia.Height = 150;
            dia.Width = 300;
            dia.checkBox.Visibility = Visibility.Collapsed;
            dia.Owner = Application.Current.MainWindow;
            dia.btn_no.Visibility = Visibility.Collapsed;
            // TargetPriceError, IVError, RateError and EndDateError each get their own text.
            // TradingPriceError, OtherError and any other value fall to the generic message in the
            // else branch.
            if (lCheckError == (long)ErrorCode.TargetPriceError)
            {
                dia.txtBlock1.Text = Func.GetResource("GreeksCalculator.Error.k01", "標的價格輸入錯誤").ToString();
            }
            else if (lCheckError == (long)ErrorCode.IVError)
            {
                dia.txtBlock1.Text = Func.GetResource("GreeksCalculator.Error.k03", "波動率輸入錯誤").ToString();
            }
            else if (lCheckError == (long)ErrorCode.RateError)
            {
                dia.txtBlock1.Text = Func.GetResource("GreeksCalculator.Error.k04", "利率輸入錯誤").ToString();
            }
            else if (lCheckError == (long)ErrorCode.EndDateError)
            {
                dia.txtBlock1.Text = Func.GetResource("GreeksCalculator.Error.k05", "到期時間輸入錯誤").ToString();
            }
            else
            {
                dia.txtBlock1.Text = Func.GetResource("GreeksCalculator.Error.k06", "輸入參數有務請重新確認").ToString();
            }
            // The four raw input strings are logged before the dialog opens, so the rejected
            // values are recorded. ShowDialog then blocks until the dialog is dismissed.
            Func.SystemLogger(Define.LogStatus.INFO, this, "param TargetPrice= " + viewModel.strTargetPrice + " IV= " + 
                viewModel.strIV + " Rate= " + viewModel.strRate + " Enddate= " + viewModel.strLeftDate);
            dia.ShowDialog();
        }

        /// <summary>
        /// Hooks the close button and title bar from the window template. Each part is looked up by
        /// name and skipped when the applied style does not contain it.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button closeButton = this.GetTemplateChild("PART_Close") as Button;
            if (closeButton != null)
            {
                closeButton.Click += new RoutedEventHandler(btn_close_Click);
            }
            System.Windows.Controls.Border b = this.GetTemplateChild("PART_TITLEBAR") as System.Windows.Controls.Border;
            // Dragging is attached to the title bar alone, so clicks in the input boxes still
            // select and edit text.
            if (b != null)
            {
                //只允許window頂端的border可以拖動視窗(不然部份text會沒辦法選取和編輯)
                b.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which this MouseLeftButtonDown handler
            // guarantees.
            DragMove();
        }

        /// <summary>
        /// 就算OK也關閉
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Closing raises Closed, which runs the view model cleanup above.
            Close();
        }

        /// <summary>
        /// 設定試算視窗所需資料
        /// </summary>
        /// <param name="strSymbol"></param>
        public void SetData(string strSymbol)
        {
            // Public entry point for callers outside the window. An exception from loading the
            // contract is logged to commonLogs and not passed back to the caller.
            try
            {
                //設定模組合約報價
                this.SetGreeksData(strSymbol);
            }
            catch (Exception e)
            {
                // Log系統_TableName：commoninplog
                commonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        #region Spinner
        /// <summary>
        /// 行權價Spin(用加減號直接改變行權價資料)
        /// 暫不做訂閱，應該沒人會短時間內頻繁的轉換行權價
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSpinner_StrikePrice_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            // Steps one place through list_StrikePrice. Example: with ["100","105","110"] and the
            // current strike "105", Increase gives index 2, "110"; at "110", Increase gives 3,
            // which is at least Count, so nothing changes. If the current strike is not in the
            // list, IndexOf returns -1: Increase then lands on index 0 and Decrease gives -2 and
            // returns.
            try
            {
                if (tbk_StrikePrice.Text == "" || tbk_StrikePrice.Text == null)
                {
                    return;
                }
                int iAddOrMinus = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    iAddOrMinus = 1;
                }
                else
                {
                    iAddOrMinus = -1;
                }
                int index = viewModel.list_StrikePrice.IndexOf(viewModel.strStrikePrice);
                if (index + iAddOrMinus >= viewModel.list_StrikePrice.Count || (index + iAddOrMinus) < 0)
                {
                    return;
                }
                index += iAddOrMinus;
                string strSymbol = "";
                // The strike is looked up to find its contract symbol. A strike with no entry
                // leaves the current contract unchanged.
                if (viewModel.dic_StrikePrice2Symbol.ContainsKey(viewModel.list_StrikePrice[index]))
                {
                    strSymbol = viewModel.dic_StrikePrice2Symbol[viewModel.list_StrikePrice[index]];
                }
                else
                {
                    return;
                }
                //看漲 看跌設定
                if (viewModel.strCP == "C")
                {
                    if (strSymbol.Contains(".P."))
                    {
                        strSymbol = strSymbol.Replace(".P.", ".C.");
                    }
                }
                else if (viewModel.strCP == "P")
                {
                    if (strSymbol.Contains(".C."))
                    {
                        strSymbol = strSymbol.Replace(".C.", ".P.");
                    }
                }

                // Reloads through the same path as SetData, updating the radio buttons, title and
                // view model.
                SetGreeksData(strSymbol);
            }
            catch (Exception exce)
            {
                // Errors are logged and swallowed so a failed spin leaves the window usable.
                Func.SystemLogger(Define.LogStatus.ERROR, this, exce.Message + Environment.NewLine + exce.StackTrace);
            }
        }

        /// <summary>
        /// 改變標的價格Spin 由加減號改變
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSpinner_TargetPrice_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                if (tbk_TargetPrice.Text == "" || tbk_TargetPrice.Text == null)
                {
                    return;
                }
                int iAddOrMinus = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    iAddOrMinus = 1;
                }
                else
                {
                    iAddOrMinus = -1;
                }
                decimal decTargetPrice = 0;
                // The displayed price is converted to a long for the target symbol and divided by
                // 1e10 to get a decimal. Util.GetPriceByTick moves it by one tick up or down, and
                // the result is multiplied back by the same 1e10 for display. If the decimal parse
                // fails, the step starts from 0.
                long lTargetPrice = Util.ConvertToTrade(viewModel.strTargetSymbol, this.tbk_TargetPrice.Text);
                decimal.TryParse((lTargetPrice / 1e+10).ToString(), out decTargetPrice);
                lTargetPrice = (long)(Util.GetPriceByTick(viewModel.strTargetSymbol, decTargetPrice, iAddOrMinus) * 10000000000);
                this.tbk_TargetPrice.Text = Util.ConvertToDisplay(viewModel.strTargetSymbol, lTargetPrice);

            }
            catch (Exception exce)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, exce.Message + Environment.NewLine + exce.StackTrace);
            }
        }


        /// <summary>
        /// 到期天數改變
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSpinner_EndDate_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                if (tbk_EndDate.Text == "" || tbk_EndDate.Text == null)
                {
                    return;
                }
                int iAddOrMinus = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    iAddOrMinus = 1;
                }
                else
                {
                    iAddOrMinus = -1;
                }
                // An unparsable day count starts from 0. After the one-day step, the value is
                // floored at 0 and then capped at the whole days from today to strEndDate.
                // Example: with an end date 10 days ahead and "10" shown, Increase gives 11, which
                // is capped back to 10.
                int iLeftDate = 0;
                int.TryParse(viewModel.strLeftDate, out iLeftDate);
                iLeftDate += iAddOrMinus;
                if (iLeftDate < 0)
                {
                    iLeftDate = 0;
                }
                //取得剩餘距離多小天 由當天日期起算
                DateTime dtEndDate = new DateTime();
                DateTime.TryParse(viewModel.strEndDate, out dtEndDate);
                TimeSpan span = dtEndDate - DateTime.Today;
                if (iLeftDate > span.Days)
                {
                    iLeftDate = span.Days;
                }
                // The result goes to the view model's strLeftDate, while the volatility and rate
                // spinners write their box text directly.
                viewModel.strLeftDate = iLeftDate.ToString();
            }
            catch (Exception exce)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, exce.Message + Environment.NewLine + exce.StackTrace);
            }
        }


        /// <summary>
        /// 改變波動率TBK由上下Spin鍵
        /// 暫不進程改變Canves，並不會那麼頻繁改變
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSpinner_IV_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                if (tbk_IV.Text == "" || tbk_IV.Text == null)
                {
                    return;
                }
                int iAddOrMinus = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    iAddOrMinus = 1;
                }
                else
                {
                    iAddOrMinus = -1;
                }
                // Volatility moves in steps of 0.01 and is floored at 0. Example: "0.25" plus
                // Increase gives 0.26, and "0.005" plus Decrease gives -0.005, which becomes 0.
                // Decimal addition keeps the larger scale, so "0.2" becomes "0.21".
                decimal decIV = 0;
                decimal.TryParse(tbk_IV.Text, out decIV);
                decIV = decIV + (iAddOrMinus * (decimal)0.01);
                if (decIV < 0)
                {
                    decIV = 0;
                }
                tbk_IV.Text = decIV.ToString();
            }
            catch (Exception exce)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, exce.Message + Environment.NewLine + exce.StackTrace);
            }
        }


        /// <summary>
        /// 調整無風險利率
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSpinner_Rate_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                if (tbk_Rate.Text == "" || tbk_Rate.Text == null)
                {
                    return;
                }
                int iAddOrMinus = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    iAddOrMinus = 1;
                }
                else
                {
                    iAddOrMinus = -1;
                }
                decimal decRate = 0;
                decimal.TryParse(tbk_Rate.Text, out decRate);
                // Rate moves in steps of 0.05 and is floored at 0. Example: "0.03" plus Decrease
                // gives -0.02, which becomes 0, and "1" plus Increase gives "1.05".
                decRate = decRate + (iAddOrMinus * (decimal)0.05);
                if(decRate < 0)
                {
                    decRate = 0;
                }
                tbk_Rate.Text = decRate.ToString();
            }
            catch (Exception exce)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, exce.Message + Environment.NewLine + exce.StackTrace);
            }
        } 

        /// <summary>
        /// 目標價格 輸入檢查
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbk_TargetPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Raises a typed price that is below the tick size to the tick size. Example: with
            // tick "0.5", typing "0.2" sets strTargetPrice to "0.5". Nothing is checked when the
            // tick size or the text does not parse.
            TextBox txt = sender as TextBox;
            if (!string.IsNullOrEmpty(txt.Text))
            {
                decimal decimalPrecision = 0;
                if (decimal.TryParse(viewModel.strTargetPriceTickSize, out decimalPrecision))
                {
                    decimal decimalValue = 0;
                    if (decimal.TryParse(txt.Text, out decimalValue) && decimalValue < decimalPrecision)
                    {
                        viewModel.strTargetPrice = decimalPrecision.ToString();
                    }
                }
            }

        }

        /// <summary>
        /// 到期日 輸入檢查
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbk_EndDate_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a parsable negative day count is reset to "0"; non-numeric text is left for the
            // calculation's own check.
            TextBox txt = sender as TextBox;
            if (!string.IsNullOrEmpty(txt.Text))
            {
                decimal decimalValue = 0;
                if (decimal.TryParse(txt.Text, out decimalValue) && decimalValue < 0)
                {
                    viewModel.strLeftDate = "0";
                }
            }
        }

        /// <summary>
        /// A parsable negative volatility is reset to "0"; other text is left as typed.
        /// </summary>
        private void tbk_IV_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (!string.IsNullOrEmpty(txt.Text))
            {
                decimal decimalValue = 0;
                if (decimal.TryParse(txt.Text, out decimalValue) && decimalValue < 0)
                {
                    viewModel.strIV = "0";
                }
            }
        }

        /// <summary>
        /// A parsable negative rate is reset to "0.00"; other text is left as typed.
        /// </summary>
        private void tbk_Rate_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (!string.IsNullOrEmpty(txt.Text))
            {
                decimal decimalValue = 0;
                if (decimal.TryParse(txt.Text, out decimalValue) && decimalValue < 0)
                {
                    viewModel.strRate = "0.00";
                }
            }
        }
        #endregion
    }
}
