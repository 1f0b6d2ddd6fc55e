/*
 * Code-behind for a grid of cross-month rows. The constructor fills header and button texts from
 * resource keys and binds the grid to Collection_CrossMonthData. The button disables itself and
 * asks the parent to show the calendar-spread window, and selecting a row sends its two months,
 * joined by "-", to the parent. SetParent must run before either event fires, because both
 * handlers dereference m_parent.
 */
using I4Framework;
using System.Collections.ObjectModel;
using TCoreAPI;
using System;
using System.Windows.Controls;
using System.Windows;

namespace VolatilityTrend
{
    /// <summary>
    /// Interaction logic for CrossMonthAnalysisGrid.xaml
    /// </summary>
    public partial class CrossMonthAnalysisGrid : UserControl
    {
        /// <summary>
        /// Bound once as ItemsSource, so change the items inside this collection; assigning a new
        /// collection to the field would leave the grid showing the old one.
        /// </summary>
        public ObservableCollection<CrossMonthData> Collection_CrossMonthData = new ObservableCollection<CrossMonthData>();
        private MainControl m_parent;
        public CrossMonthAnalysisGrid()
        {
            InitializeComponent();
            Tbk_CrossMonth.Text = Func.GetResource("VolatilityTrend.CrossMonth.k01", "跨月交易").ToString();
            btn_CrossMonth.Content = Func.GetResource("VolatilityTrend.CrossMonth.k02", "設定").ToString();
            DataGridTextColumn_CrossMonth.Header = Func.GetResource("VolatilityTrend.CrossMonth.k03", "月份").ToString();
            DataGridTextColumn_IV.Header = Func.GetResource("VolatilityTrend.CrossMonth.k04", "波動").ToString();
            DataGridTextColumn_Strategy.Header = Func.GetResource("VolatilityTrend.CrossMonth.k05", "策略提示").ToString();
            CrossMonth_DataGrid.ItemsSource = Collection_CrossMonthData;
        }

        private void btn_CrossMonth_Click(object sender, RoutedEventArgs e)
        {
            // Nothing in this class re-enables the button; a caller has to call
            // SetbtnMonthEnable(true).
            SetbtnMonthEnable(false);
            this.m_parent.VolatilityTrend_ShowWindow((int)WindowMode.Calendarspread);
        }

        public void SetbtnMonthEnable(bool bIsEnable)
        {
            this.btn_CrossMonth.IsEnabled = bIsEnable;
        }

        public void SetParent(MainControl parent)
        {
            this.m_parent = parent;
        }

        private void CrossMonth_DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Int32 index = this.CrossMonth_DataGrid.SelectedIndex;
            // SelectedIndex is -1 when the selection is cleared, so clearing sends nothing to the
            // parent.
            if (index >= 0)
            {
                CrossMonthData data = (CrossMonthData)this.CrossMonth_DataGrid.SelectedItem;
                TCoreService.DataObject postValue = new TCoreService.DataObject();
                // For example, strForntMonth "A" and strBehindMonth "B" give Month "A-B".
                postValue.Month = data.strForntMonth + "-" + data.strBehindMonth;
                m_parent.VolatilityTrend_ChangeMonth(postValue, (int)WindowMode.Calendarspread);
            }
        }
    }
}
