/*
 * Shows one key label as a keycap; the constructor writes the given text, empty by default, into
 * the template's text block.
 */
using System.Windows;
using System.Windows.Controls;

namespace OptionSheets
{
    /// <summary>
    /// KeyBoardLetter.xaml 的互動邏輯
    /// </summary>
    public partial class KeyBoardLetter : UserControl
    {
        public KeyBoardLetter(string key = "")
        {
            InitializeComponent();

            textBlock.Text = key;
        }
    }
}
