/*
 * Shows per-month volatility and put/call figures in a grid bound to Collection_MonthData.
 * Selecting a row or pressing the settings button forwards the request to the MainControl set
 * through SetParent.
 */
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using TCoreAPI;

namespace VolatilityTrend
{
    /// <summary>
    /// Interaction logic for MonthAnalysisGrid.xaml
    /// </summary>
    public partial class MonthAnalysisGrid : UserControl
    {
        /// <summary>
        /// Stays null until SetParent is called. Selection handling checks for null, but the button
        /// handler does not.
        /// </summary>
        private MainControl m_parent;
        /// <summary>
        /// Grid rows come straight from this collection, and selection handling reads the grid's selected item.
        /// </summary>
        public ObservableCollection<MonthData> Collection_MonthData = new ObservableCollection<MonthData>();
        public MonthAnalysisGrid()
        {
            InitializeComponent();
            // Each label reads a resource key and falls back to the given default text when the
            // key is missing.
            Tbk_Month.Text = Func.GetResource("VolatilityTrend.Month.k01", "月份分析").ToString();
            btn_Month.Content = Func.GetResource("VolatilityTrend.Month.k02", "設定").ToString();
            DataGridTextColumn_Month.Header = Func.GetResource("VolatilityTrend.Month.k03", "月份").ToString();
            DataGridTextColumn_IV.Header = Func.GetResource("VolatilityTrend.Month.k04", "波動").ToString();
            DataGridTextColumn_Putd.Header = Func.GetResource("VolatilityTrend.Month.k05", "Putd").ToString();
            DataGridTextColumn_Calld.Header = Func.GetResource("VolatilityTrend.Month.k06", "Calld").ToString();
            Month_DataGrid.ItemsSource = Collection_MonthData;
        }

        private void btn_Month_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled after the settings window opens. SetbtnMonthEnable is the
            // public way to enable it again.
            SetbtnMonthEnable(false);
            m_parent.VolatilityTrend_ShowWindow(3);
        }

        public void SetbtnMonthEnable(bool bIsEnable)
        {
            btn_Month.IsEnabled = bIsEnable;
        }

        #region 訊息
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            // Only a default branch exists, so every framework message is ignored.
            switch (MsgType)
            {
                default:
                    break;
            }
        }
        #endregion
        #region 方法
        public void SetParent(MainControl parent)
        {
            m_parent = parent;
        }
        #endregion

        private void Month_DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, for example after the collection is
            // cleared, and then no month change is sent.
            int index = Month_DataGrid.SelectedIndex;
            if (index >= 0)
            {
                MonthData md = (MonthData)Month_DataGrid.SelectedItem;
                // Only Month is set on the data object before it is passed to the parent with code
                // 3.
                TCoreService.DataObject dataobject = new TCoreService.DataObject();
                dataobject.Month = md.strMonth;
                if (m_parent != null)
                {
                    m_parent.VolatilityTrend_ChangeMonth(dataobject, 3);
                }
            }
        }
    }
}
