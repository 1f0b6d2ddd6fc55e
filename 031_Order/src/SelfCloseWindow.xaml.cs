/*
 * Shows a dialog that sends a self-close request for one position. The constructor stores the
 * position and a type, wires the handlers and may hide the quantity row. On load, type 0 turns on
 * the long and short radio buttons and preselects one. Choosing a side caps the quantity picker at
 * that side's available amount. OK reads the quantity and side and sends them through
 * ToggleButtons.TradeAPI.GeneralQuery. The result stays in qty and closeFlag, and DialogResult
 * becomes true.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Newtonsoft.Json;
using I4Framework;
using Define = I4Framework.Define;

namespace Order
{
    /// <summary>
    /// SelfCloseWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SelfCloseWindow : Window
    {
        /// <summary>
        /// Supplies the symbol, product names, broker, account and the long and short quantities
        /// available that bound the quantity picker.
        /// </summary>
        public PositionData positionData;
        /// <summary>
        /// Set only in Btn_ok_Click, from the picker's value at the moment OK is pressed.
        /// </summary>
        public int qty;
        //1=多平倉,3=空平倉
        public int closeFlag = 0;
        /// <summary>
        /// Only 0 gets the self-close layout in SelfCloseWindow_Loaded; any other value leaves the
        /// title, buttons and picker as the XAML defines them.
        /// </summary>
        private int m_type;
        public SelfCloseWindow(PositionData pd, int type = 0)
        {
            InitializeComponent();
            positionData = pd;
            m_type = type;
            btn_ok.Click += Btn_ok_Click;
            radioBtn_1.Click += RadioBtn_1_Click;
            radioBtn_2.Click += RadioBtn_2_Click;
            Loaded += SelfCloseWindow_Loaded;
            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }

            // For symbols with this prefix the quantity row and its divider are collapsed, but the
            // picker still exists and Btn_ok_Click still reads its value.
            if (pd.Symbol.StartsWith("TC.O.DCE"))
            {
                this.grid_qty.Visibility = Visibility.Collapsed;
                this.line_qty.Visibility = Visibility.Collapsed;
            }

        }

        private void RadioBtn_2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Switching to the short side caps the quantity at what can be closed short and
                // resets it to 1, so a value above the new cap never carries over.
                this.intUpDown_qty.Maximum = positionData.ShortAvailable;
                this.intUpDown_qty.Value = 1;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void RadioBtn_1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same as the short side, but capped by the long quantity available.
                this.intUpDown_qty.Maximum = positionData.LongAvailable;
                this.intUpDown_qty.Value = 1;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);

            }
        }

        private void SelfCloseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // For type 0 this suffixed title is overwritten a few lines below, so the product
                // suffix shows only for other types.
                this.Title += " - " + positionData.Product;
                this.text_security.Text = positionData.ProductName;

                if (m_type == 0)
                {
                    this.Title = Func.GetResource("SelfCloseWindow.k01","Self Close").ToString();
                    this.stackPanel_button1.Visibility = Visibility.Visible;
                    intUpDown_qty.IsEnabled = true;
                    // A side is selectable only if it has a positive available quantity; if both
                    // are zero, neither is checked and no maximum is set here.
                    this.radioBtn_1.IsEnabled = positionData.LongAvailable > 0;
                    this.radioBtn_2.IsEnabled = positionData.ShortAvailable > 0;

                    // Long takes precedence: with 5 long and 2 short available, the long button is
                    // checked and the cap is 5.
                    if (positionData.LongAvailable > 0)
                    {
                        this.intUpDown_qty.Maximum = positionData.LongAvailable;
                        this.radioBtn_1.IsChecked = true;
                    }
                    else if (positionData.ShortAvailable > 0)
                    {
                        this.intUpDown_qty.Maximum = positionData.ShortAvailable;
                        this.radioBtn_2.IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        #region 自平API

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Value is nullable; if the picker is empty, reading .Value throws, the catch logs
                // it and the dialog stays open.
                qty = this.intUpDown_qty.Value.Value;

                // With neither button checked, closeFlag keeps its prior value, which is 0 on
                // first use.
                if (this.radioBtn_1.IsChecked == true)
                {
                    closeFlag = 1;
                }
                else if (this.radioBtn_2.IsChecked == true)
                {
                    closeFlag = 3;
                }

                // Example: symbol S with quantity 2 on the long side gives
                // SYMBOL=S&VOLUME=2&SELFCLOSEFLAG=1, and the tag is BrokerID-Account.
                var paramstr = "SYMBOL=" + positionData.Symbol + "&VOLUME=" + qty + "&SELFCLOSEFLAG=" + closeFlag;
                var tag = positionData.BrokerID + "-" + positionData.Account;

                ToggleButtons.TradeAPI.GeneralQuery(1, "SELFCLOSE", paramstr, 1, tag);

                Func.SystemLogger(Define.LogStatus.Info, this, "TradeAPI.GeneralQuery SELFCLOSE " + paramstr + " " + tag);

                // Set only once the request went out; if building or sending it threw, the dialog
                // stays open, as the close window does.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Closing this way leaves DialogResult unset, so ShowDialog returns false and no
            // request is sent.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }

        private void intUpDown_qty_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        #region 改寫Window
        /// <summary>
        /// Hooks the close button and title bar of the custom window template when those parts
        /// exist; if a lookup returns null, that part is simply not wired.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                System.Windows.Controls.Button btn_close = this.GetTemplateChild("PART_Close") as System.Windows.Controls.Button;
                if (btn_close != null)
                {
                    btn_close.Click += btn_close_Click;
                }
                System.Windows.Controls.Border bdr_titlebar = this.GetTemplateChild("PART_TITLEBAR") as System.Windows.Controls.Border;
                if (bdr_titlebar != null)
                {
                    bdr_titlebar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Lets the window be dragged by its custom title bar, since the template supplies its own.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Closes without setting DialogResult, the same as pressing Escape.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
           
            this.Close();
        }
        #endregion 改寫Window
    }
}
