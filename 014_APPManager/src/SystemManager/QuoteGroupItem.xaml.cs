/*
 * Code-behind for a user control; its only logic is loading the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using static I4Framework.Define;

namespace APPManager.SystemManager
{
    /// <summary>
    /// QuoteGroupItem.xaml 的互動邏輯
    /// </summary>
    public partial class QuoteGroupItem : UserControl
    {
        public QuoteGroupItem()
        {
            InitializeComponent();
        }
    }
}
