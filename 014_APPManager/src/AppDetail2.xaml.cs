/*
 * Code-behind for a highlight panel that publishes its newest instance in self and whose ClearData
 * empties the highlight text.
 */
using System.Windows;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>
    /// AppDetail2.xaml 的互動邏輯
    /// </summary>
    public partial class AppDetail2 : UserControl
    {
        public static AppDetail2    self;

        public AppDetail2()
        {
            InitializeComponent();
            self = this;
        }

        public void ClearData()
        {
            text_highlight.Text = "";
        }
    }
}
