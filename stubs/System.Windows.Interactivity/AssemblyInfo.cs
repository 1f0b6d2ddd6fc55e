// Stand-in for the System.Windows.Interactivity assembly: the XAML namespace the parts use
// (xmlns "http://schemas.microsoft.com/expression/2010/interactivity").
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/expression/2010/interactivity", "i")]
