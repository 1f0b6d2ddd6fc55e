/*
 * User control for one history entry; it keeps the guid, time and name given to it in public
 * fields and shows the time and name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using StrategyOrder.Views;
using I4Framework;

namespace StrategyOrder.Views
{
    /// <summary>
    /// HistoryReportItem.xaml 的互動邏輯
    /// </summary>
    public partial class HistoryReportItem : UserControl
    {
        public string guid = "";
        public string time = "";
        public string name = "";
        public HistoryReportItem(string guid, string time, string name)
        {
            // Must run first so that text_time and text_name exist before they are assigned.
            InitializeComponent();
            this.guid = guid;
            this.time = time;
            this.name = name;
            text_time.Text = time;
            text_name.Text = name;
        }
    }
}
