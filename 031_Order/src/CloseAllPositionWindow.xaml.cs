/*
 * Shows a dialog for closing all positions, bound to a PositionData through DataContext. Three
 * radio buttons set price_type to 0, 1 or 2, and the tick spinner is enabled only for 2. The
 * caller reads the public price_type and tick fields after the dialog closes. OK sets DialogResult
 * to true and Cancel sets it to false. The template's close button and title bar are wired up when
 * the template is applied.
 */
using Order;
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Func = I4Framework.Func;

namespace Order
{
    /// <summary>
    /// CloseAllPositionWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CloseAllPositionWindow : Window
    {
        
        /// <summary>
        /// Stays 0 until a radio button is clicked; radio1, radio2 and radio3 map to 0, 1 and 2.
        /// </summary>
        public int price_type;
        /// <summary>
        /// Keeps its last value even when mode 0 or 1 is chosen, so read it together with
        /// price_type.
        /// </summary>
        public int tick = 1;
        public CloseAllPositionWindow(PositionData pdata)
        {
            InitializeComponent();

            DataContext = pdata;
            // Needs Application.Current.MainWindow to be set before this window is built.
            this.Icon = (Application.Current.MainWindow).Icon;

            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);

            radio1.Click += new RoutedEventHandler(radio1_Click);
            radio2.Click += new RoutedEventHandler(radio2_Click);
            radio3.Click += new RoutedEventHandler(radio3_Click);

            this.intUpDown_tick.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_tick_ValueChanged);

            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = I4Func.GetResource("BlackWindow", null) as Style;
            }
        }

        private void intUpDown_tick_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A cleared spinner (null) leaves tick at its previous value.
            if (intUpDown_tick.Value.HasValue)
                tick = intUpDown_tick.Value.Value;
        }

        private void radio3_Click(object sender, RoutedEventArgs e)
        {
            if (radio3.IsChecked == true)
            {
                price_type = 2;
                // Only mode 2 uses a tick offset, so the spinner is enabled only here.
                intUpDown_tick.IsEnabled = true;
            }
        }

        private void radio2_Click(object sender, RoutedEventArgs e)
        {
            if (radio2.IsChecked == true)
            {
                price_type = 1;
                intUpDown_tick.IsEnabled = false;
            }
        }

        private void radio1_Click(object sender, RoutedEventArgs e)
        {
            if (radio1.IsChecked == true)
            {
                price_type = 0;
                intUpDown_tick.IsEnabled = false;
            }
        }
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        public override void OnApplyTemplate()
        {
            try
            {
                // Missing template parts are skipped, so a style without them still works but
                // loses that behaviour.
                Button close = this.GetTemplateChild("PART_Close") as Button;
                if (close != null)
                {
                    close.Click += new RoutedEventHandler(btn_close_Click);
                }

                Border titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (titlebar != null)
                {
                    titlebar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
                }
            }
            catch (Exception ex)
            {
                I4Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user move the window by dragging the template's title bar.
            DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false, the same result
            // as Cancel.
            Close();
        }
    }
}
