/*
 * Code-behind for a layout item user control; it only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace WidgetsContainer
{
    /// <summary>
    /// LayoutItem.xaml 的交互逻辑
    /// </summary>
    public partial class LayoutItem : UserControl
    {
        public LayoutItem()
        {
            InitializeComponent();
        }

    }
}
