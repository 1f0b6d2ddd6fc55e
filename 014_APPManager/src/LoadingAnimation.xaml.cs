/*
 * WPF user control code-behind; the constructor just builds the visual tree declared in the
 * control's XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>
    /// LoadingAnimation.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingAnimation : UserControl
    {
        public LoadingAnimation()
        {
            InitializeComponent();
        }
    }
}
