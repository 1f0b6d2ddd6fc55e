/*
 * Code-behind for a user control that only loads its XAML layout and has no behaviour of its own.
 */
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>
    /// SystemTrayMessageBoxContainer.xaml 的互動邏輯
    /// </summary>
    public partial class SystemTrayMessageBoxContainer : UserControl
    {
        public SystemTrayMessageBoxContainer()
        {
            this.InitializeComponent();
        }
    }
}
