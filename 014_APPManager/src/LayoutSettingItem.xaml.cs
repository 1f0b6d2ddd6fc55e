/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>
    /// LayoutSettingItem.xaml 的交互逻辑
    /// </summary>
    public partial class LayoutSettingItem : UserControl
    {
        public LayoutSettingItem()
        {
            InitializeComponent();
        }
    }
}
