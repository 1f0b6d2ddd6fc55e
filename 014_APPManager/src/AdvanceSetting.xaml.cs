/*
 * Hosts the advanced-settings view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>
    /// AdvanceSetting.xaml 的互動邏輯
    /// </summary>
    public partial class AdvanceSetting : UserControl
    {
        public AdvanceSetting()
        {
            InitializeComponent();
        }
    }
}
