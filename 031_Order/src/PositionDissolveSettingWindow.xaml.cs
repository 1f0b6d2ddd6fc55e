/*
 * Shows a dialog for splitting an option combination position. It loads the position's summed long
 * and short quantities into two integer spinners and lets the user pick one side and a quantity.
 * On OK it sends one OPTCOMB request through the trade API for that position's broker and account.
 * The position passed to the constructor is both the data context and the source of every request
 * field. When it is null the dialog opens empty and OK does nothing.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace Order
{
    /// <summary>
    /// PositionDissolveSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class PositionDissolveSettingWindow : Window
    {
        /// <summary>
        /// Held for the OK handler; null when the dialog was opened without a position.
        /// </summary>
        PositionData positionData;

        public PositionDissolveSettingWindow(PositionData pdata)
        {
            InitializeComponent();

            positionData = pdata;
            this.DataContext = positionData;
            // The dark theme swaps in the black window style and shows the separator line; other
            // themes keep the XAML defaults.
            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
                line.Visibility = Visibility.Visible;
            }
            this.Icon = Application.Current.MainWindow.Icon;

            if (positionData != null)
            {
                intUpDown_qty_long.Value = positionData.SumLongQty;
                intUpDown_qty_short.Value = positionData.SumShortQty;

                // A side whose summed quantity is zero or negative is disabled so it cannot be
                // chosen or edited.
                if (positionData.SumLongQty <= 0)
                {
                    stackPanel_long.IsEnabled = false;
                }

                if (positionData.SumShortQty <= 0)
                {
                    stackPanel_short.IsEnabled = false;
                }


                // Long is preselected whenever it holds quantity, even if short does too; with
                // neither side positive, no radio is checked.
                if (positionData.SumLongQty > 0)
                {
                    radio_long.IsChecked = true;
                }
                else if (positionData.SumShortQty > 0)
                {
                    radio_short.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Hooks the close button and title bar supplied by the window template; each part is
        /// looked up by name and null-checked, so a style without them simply leaves that behaviour
        /// unhooked.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button minButton = this.GetTemplateChild("PART_Close") as Button;
                if (minButton != null)
                {
                    minButton.Click += new RoutedEventHandler(this.btn_close_Click);
                }

                Border titleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (titleBar != null)
                {
                    titleBar.MouseLeftButtonDown += new MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which holds because this only runs from
            // the title bar's MouseLeftButtonDown.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void intUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops any typed text that Common.IsTextAllowed_PosInt
            // refuses before it reaches the spinner.
            e.Handled = !(Common.IsTextAllowed_PosInt(e.Text));
        }

        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Clipboard commands are swallowed so pasted text cannot get past the typed-input
            // filter above.
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (positionData == null) return;

                if (radio_long.IsChecked == true)
                {
                    // A zero or negative quantity on the chosen side returns without sending
                    // anything and leaves the dialog open.
                    if (intUpDown_qty_long.Value <= 0) return;
                }
                else if (radio_short.IsChecked == true)
                {
                    if (intUpDown_qty_short.Value <= 0) return;
                }

                int volume = 0;
                int side = 0; // 1:Buy(Long) 2:Sell(Short)
                if (radio_long.IsChecked == true)
                {
                    volume = (int)intUpDown_qty_long.Value;
                    side = 1;
                }
                else if (radio_short.IsChecked == true)
                {
                    volume = (int)intUpDown_qty_short.Value;
                    side = 2;
                }

                // For example, with the long radio checked and 3 in its spinner, the request
                // carries SIDE=1&VOLUME=3; ACTIONTYPE is always 2 from this dialog.
                string strParam = "SYMBOL=" + positionData.Symbol + "&SIDE=" + side + "&VOLUME=" + volume + "&ACTIONTYPE=2" + "&OPTCOMB_CODE=" + positionData.OptCombCode + "&OPTCOMB_ID=" + positionData.OptCombID;
                strParam += "&HedgeFlag=" + positionData.HedgeFlag;
                strParam += "&HedgeFlag2=" + positionData.HedgeFlag2;
                // The target is the broker ID and account joined by a hyphen, e.g. broker B and
                // account A give "B-A".
                string strBroker = positionData.BrokerID + "-" + positionData.Account;
                int nApID = 1;
                ToggleButtons.TradeAPI.GeneralQuery(nApID, "OPTCOMB", strParam, 1, strBroker);
                Func.SystemLogger(Define.LogStatus.INFO, this, "拆分組合 TradeAPI.GeneralQuery OPTCOMB " + strParam + " " + strBroker);

                // Closing happens only after the request was sent; if anything above throws, the
                // catch logs it and the dialog stays open.
                this.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void intUpDown_KeyUp(object sender, KeyEventArgs e)
        {
            Common.CheckInputValueVaild(sender);
        }
    }
}
