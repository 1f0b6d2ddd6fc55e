// Stand-in for the Xceed.Wpf.Toolkit assembly: the XAML namespace the parts use
// (xmlns "http://schemas.xceed.com/wpf/xaml/toolkit") and the theme that holds the control templates.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/toolkit", "xctk")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
