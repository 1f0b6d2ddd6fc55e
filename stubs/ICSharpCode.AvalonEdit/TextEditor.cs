// Stand-in for ICSharpCode.AvalonEdit's TextEditor and its XAML namespace
// (xmlns "http://icsharpcode.net/sharpdevelop/avalonedit"): a plain text editor, shown as a text
// box, that keeps the text it is given (Text, IsReadOnly, the scroll bar visibilities).
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    /// <summary>
    /// A multi-line text box: it accepts Enter and Tab, does not wrap, and draws like a TextBox.
    /// </summary>
    public class TextEditor : TextBox
    {
        public TextEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            TextWrapping = System.Windows.TextWrapping.NoWrap;
        }
    }
}
