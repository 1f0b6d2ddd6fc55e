using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace I4Framework
{
    /// <summary>
    /// Resource lookup. A key is looked up in the application's WPF resources (where the host and
    /// LoadResourceDictionary merge the culture's dictionaries, styles and brushes included), then in
    /// the strings of the culture's dictionary files (every *.xaml in AppDictionariesAPath, read as
    /// XML, so strings resolve even where WPF is not loaded), and gives defaultValue when absent.
    /// </summary>
    public static partial class Func
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly Dictionary<string, Dictionary<string, string>> cultureStrings =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public static object GetResource(string key, object defaultValue = null)
        {
            if (key == null) return defaultValue;
            object found = WpfHost.Available ? WpfHost.FindResource(key) : null;
            if (found != null) return found;
            string text;
            if (CultureStrings(Prop.AppDictionariesAPath).TryGetValue(key, out text)) return text;
            return defaultValue;
        }

        private static Dictionary<string, string> CultureStrings(string folder)
        {
            lock (cultureStrings)
            {
                Dictionary<string, string> strings;
                if (cultureStrings.TryGetValue(folder, out strings)) return strings;
                strings = new Dictionary<string, string>();
                if (Directory.Exists(folder))
                {
                    foreach (string file in Directory.GetFiles(folder, "*.xaml"))
                        ReadStrings(file, strings);
                }
                cultureStrings[folder] = strings;
                return strings;
            }
        }

        /// <summary>Adds the x:Key'd string entries of a resource dictionary file to strings.</summary>
        private static void ReadStrings(string file, Dictionary<string, string> strings)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(file))
                {
                    reader.Read();
                    while (!reader.EOF)
                    {
                        string key = reader.NodeType == XmlNodeType.Element && reader.LocalName == "String"
                            ? reader.GetAttribute("Key", XamlNamespace) : null;
                        if (key != null)
                            strings[key] = reader.ReadElementContentAsString();
                        else
                            reader.Read();
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(Define.LogStatus.ERROR, null, "[GetResource] " + file + ": " + ex.Message);
            }
        }
    }
}
