using I4Framework;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Infrastructure.Style;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Puzzle.Infrastructure
{
    /// <summary>
    /// The widgets' shared styles: the culture's Style.xaml (Prop.AppDictionariesAPath), read once;
    /// an empty dictionary when there is none. Icons and templates are its entries by key (an
    /// icon's key is the menu group's name).
    /// </summary>
    public class StyleManager : IStyleManager
    {
        private ResourceDictionary resourceDictionary;

        public ResourceDictionary GetResourceDictionary()
        {
            if (resourceDictionary == null)
            {
                string file = Path.Combine(Prop.AppDictionariesAPath, "Style.xaml");
                resourceDictionary = File.Exists(file)
                    ? new ResourceDictionary { Source = new Uri(file, UriKind.Absolute) }
                    : new ResourceDictionary();
            }
            return resourceDictionary;
        }

        public object GetIcon(MenuGroup menuGroup)
        {
            return GetResourceDictionary()[menuGroup.ToString()];
        }

        public ControlTemplate GetControlTemplate(string key)
        {
            return GetResourceDictionary()[key] as ControlTemplate;
        }
    }
}
