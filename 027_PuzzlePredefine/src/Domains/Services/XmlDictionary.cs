using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Puzzle.Predefine.Domains.Services
{
    /// <summary>
    /// A settings file of the framework's property format, read once when created: in the file
    /// fileName of folder directory, every element named entry gives its "key" attribute the text
    /// of its "value" attribute (&lt;property key="TCHostAddress" value="." /&gt;). A missing folder
    /// or file, or one that is no XML, gives no keys.
    /// </summary>
    public class XmlDictionary
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public XmlDictionary(string directory, string fileName, string entry)
        {
            if (string.IsNullOrEmpty(directory) || string.IsNullOrEmpty(fileName))
            {
                return;
            }
            string path = Path.Combine(directory, fileName);
            if (!File.Exists(path))
            {
                return;
            }
            try
            {
                foreach (XElement element in XDocument.Load(path).Descendants(entry))
                {
                    string key = (string)element.Attribute("key");
                    if (key != null)
                    {
                        values[key] = (string)element.Attribute("value") ?? "";
                    }
                }
            }
            catch (XmlException)
            {
            }
        }

        /// <summary>The value kept under key; "" when the file has none.</summary>
        public string LookupXml(string key)
        {
            string value;
            return key != null && values.TryGetValue(key, out value) ? value : "";
        }
    }
}
