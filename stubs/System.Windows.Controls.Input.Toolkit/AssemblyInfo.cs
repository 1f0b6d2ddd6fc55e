// Stand-in for the System.Windows.Controls.Input.Toolkit assembly: its theme holds the
// AutoCompleteBox template (the XAML reaches it by clr-namespace:System.Windows.Controls).
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
