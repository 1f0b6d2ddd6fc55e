/*
 * Hosts an editable grid of per-month lower and upper percentage bounds, bound to an observable
 * collection that the owner fills. Two spinner handlers step a row's upper or lower bound by 0.01,
 * finding the row by comparing the spinner's Tag with each item's month text. Text edits in the
 * grid are forwarded to the owning control, which must be supplied through SetParent before any
 * edit arrives. The templated title bar and close button are wired up when the template is
 * applied, so the window can be dragged and hidden.
 */
namespace VolatilityTrend
{
    using System.Windows;

    public partial class CrossMonthSettingWindow : Window
    {
        /// <summary>
        /// Owner that is notified on every text change; it stays null until SetParent is called,
        /// and a notification before then throws and is only logged.
        /// </summary>
        private MainControl m_parent;

        /// <summary>
        /// Rows shown in the grid; the constructor binds this instance as ItemsSource, so adding or
        /// removing items updates the grid without reassigning the source.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<CrossMonthSettingData> Collection_CrossMonthSettingData = new System.Collections.ObjectModel.ObservableCollection<CrossMonthSettingData>();

        public CrossMonthSettingWindow()
        {
            try
            {
                this.InitializeComponent();
                // The title and column headers are looked up by resource key.
                this.Title = I4Framework.Func.GetResource("VolatilityTrend.CrossMonthSettingWindow.Title.k01", "跨月設定").ToString();
                this.CrossMonthSetting_DataGrid.ItemsSource = this.Collection_CrossMonthSettingData;
                this.DataGridTextColumn_CrossMonth.Header = I4Framework.Func.GetResource("VolatilityTrend.CrossMonthSettingWindow.Title.k02", "月份").ToString();
                this.DataGridTextColumn_IVDown.Header = I4Framework.Func.GetResource("VolatilityTrend.CrossMonthSettingWindow.Title.k03", "下限%").ToString();
                this.DataGridTextColumn_IVUp.Header = I4Framework.Func.GetResource("VolatilityTrend.CrossMonthSettingWindow.Title.k04", "上限%").ToString();
            }
            catch (System.Exception ex)
            {
                // Any failure during setup is logged rather than rethrown, so the window can still
                // open only partly set up.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        public void SetParent(MainControl parent)
        {
            m_parent = parent;
        }

        /// <summary>
        /// Steps the upper bound (strIVUp) of the row whose month text equals the spinner's Tag:
        /// Increase adds 0.01, and any other direction subtracts 0.01.
        /// </summary>
        private void buttonSpinner_StrikePrice_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                var senderControl = sender as Xceed.Wpf.Toolkit.ButtonSpinner;
                double increaseValue = 0.01;
                // +
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    increaseValue = 0.01;
                }
                // -
                else
                {
                    increaseValue = -0.01;
                }

                // A spinner without a Tag can't be matched to a row, so the spin is ignored.
                if (senderControl.Tag == null)
                {
                    return;
                }

                var monthTag = senderControl.Tag.ToString();
                CrossMonthSettingData currSetting = null;
                // Linear search; when several rows share the same month text, only the first one
                // is changed.
                foreach(var data in Collection_CrossMonthSettingData)
                {
                    if (data.strCrossMonth == monthTag)
                    {
                        currSetting = data;
                        break;
                    }
                }

                if (currSetting == null)
                {
                    return;
                }

                double oriValue;
                // The TryParse result is ignored, so empty or unparsable text leaves oriValue at 0
                // and one increase writes 0.01. For example, "1.5" becomes 1.51 on increase and
                // 1.49 on decrease.
                double.TryParse(currSetting.strIVUp, out oriValue);
                oriValue += increaseValue;
                currSetting.strIVUp = oriValue.ToString();
            }
            catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same lookup and ±0.01 step as the upper-bound handler, but applied to strIVDown.
        /// </summary>
        private void buttonSpinner_StrikePrice2_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                var senderControl = sender as Xceed.Wpf.Toolkit.ButtonSpinner;
                double increaseValue = 0.01;
                // +
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    increaseValue = 0.01;
                }
                // -
                else
                {
                    increaseValue = -0.01;
                }

                if (senderControl.Tag == null)
                {
                    return;
                }

                var monthTag = senderControl.Tag.ToString();
                CrossMonthSettingData currSetting = null;
                foreach (var data in Collection_CrossMonthSettingData)
                {
                    if (data.strCrossMonth == monthTag)
                    {
                        currSetting = data;
                        break;
                    }
                }

                if (currSetting == null)
                {
                    return;
                }

                double oriValue;
                double.TryParse(currSetting.strIVDown, out oriValue);
                oriValue += increaseValue;
                currSetting.strIVDown = oriValue.ToString();
            }
            catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Looks up named parts of the custom window template; each part is optional, and a missing
        /// part is skipped rather than causing a failure.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var btn_close = this.GetTemplateChild("PART_Close") as System.Windows.Controls.Button;
            if (btn_close != null)
            {
                btn_close.Click += this.btn_close_Click;
            }

            var bdr_titlebar_view = this.GetTemplateChild("PART_TITLEBAR") as System.Windows.Controls.Border;
            if (bdr_titlebar_view != null)
            {
                // The title bar brush comes from shared resources; if the lookup returns something
                // other than a Brush, the as-cast yields null.
                bdr_titlebar_view.Background = I4Framework.Func.GetResource("WindowTitleBackground", null) as System.Windows.Media.Brush;
                bdr_titlebar_view.MouseLeftButtonDown += this.bdr_MouseLeftButtonDown;
            }

            var window_border = this.GetTemplateChild("PART_Window") as System.Windows.Controls.Border;

            var tbk_title = this.GetTemplateChild("PART_Tbk") as System.Windows.Controls.TextBlock;
            if (tbk_title != null)
            {
                tbk_title.Foreground = I4Framework.Func.GetResource("WindowTitleForeGround", null) as System.Windows.Media.Brush;
            }
        }

        /// <summary>
        /// Hiding instead of closing keeps the instance and its rows, so the same window can be
        /// shown again.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove lets the window be moved by dragging the title bar; it requires the left
            // button to be down, which this event ensures.
            this.DragMove();
        }

        private void tbk_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                // Each text change in the grid asks the owner to re-read the settings; a null
                // owner throws here and is logged.
                m_parent.CrossMonthSettingDataUpdate();
            }
            catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
