/*
 * Code-behind for a quote control whose constructor only builds the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

using I4Framework;
using static I4Framework.Define;
using System.Windows.Controls.Primitives;

namespace OptionSheets
{
    /// <summary>
    /// UserControlQuote.xaml 的互動式邏輯
    /// </summary>
    public partial class UserControlQuote : UserControl
    {


        public UserControlQuote()
        {
            InitializeComponent();
        }



    }
}
