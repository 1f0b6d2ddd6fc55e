namespace VolatilityTrend
{
    using System.Windows;

    /// <summary>
    /// The per-month call and put bands (percent of IV) that colour the month grid; an edit
    /// recolours it at once and is saved with the other settings (MainControl.MonthSettingDataUpdate).
    /// </summary>
    public partial class MonthSettingWindow : Window
    {
        private MainControl m_parent;

        /// <summary>
        /// The grid's ItemsSource is set to this instance in the constructor: fill or clear it,
        /// never replace it.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<MonthSettingData> Collection_MonthSettingData = new System.Collections.ObjectModel.ObservableCollection<MonthSettingData>();

        public MonthSettingWindow()
        {
            try
            {
                this.InitializeComponent();
                this.Title = I4Framework.Func.GetResource("VolatilityTrend.MonthSettingWindow.Title.k01", "月份設定").ToString();
                this.MonthSetting_DataGrid.ItemsSource = this.Collection_MonthSettingData;
                this.DataGridTextColumn_Month.Header = I4Framework.Func.GetResource("VolatilityTrend.MonthSettingWindow.Title.k02", "月份").ToString();
                this.DataGridTextColumn_CalldDown.Header = "Calld " + I4Framework.Func.GetResource("VolatilityTrend.CrossMonthSettingWindow.Title.k03", "下限%").ToString();
                this.DataGridTextColumn_CalldUp.Header = "Calld " + I4Framework.Func.GetResource("VolatilityTrend.CrossMonthSettingWindow.Title.k04", "上限%").ToString();
                this.DataGridTextColumn_PutdDown.Header = "Putd " + I4Framework.Func.GetResource("VolatilityTrend.CrossMonthSettingWindow.Title.k03", "下限%").ToString();
                this.DataGridTextColumn_PutdUp.Header = "Putd " + I4Framework.Func.GetResource("VolatilityTrend.CrossMonthSettingWindow.Title.k04", "上限%").ToString();
            }
            catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        public void SetParent(MainControl parent)
        {
            m_parent = parent;
        }

        /// <summary>
        /// Closing only hides the window: the same window is shown again, and hiding it re-enables
        /// the month grid's button.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }

        private void tbk_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                m_parent.MonthSettingDataUpdate();
            }
            catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
