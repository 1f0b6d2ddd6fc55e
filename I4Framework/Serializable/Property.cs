using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace I4Framework.Serializable
{
    /// <summary>
    /// A dictionary kept as an XML file of the framework's property format:
    /// <c>&lt;root&gt;&lt;property key="K" value="V" /&gt;...&lt;/root&gt;</c> (AppInfo.xml, SettingInfo.xml,
    /// I4Framework.PermanentData.xml). ReadXml adds every property element of the document it reads;
    /// WriteXml writes the whole root element.
    /// </summary>
    public class Property<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element || reader.Name != "property")
                    continue;
                string key = reader.GetAttribute("key");
                if (key == null)
                    continue;
                this[Convert<TKey>(key)] = Convert<TValue>(reader.GetAttribute("value") ?? "");
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("root");
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                writer.WriteStartElement("property");
                writer.WriteAttributeString("key", pair.Key == null ? "" : pair.Key.ToString());
                writer.WriteAttributeString("value", pair.Value == null ? "" : pair.Value.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static T Convert<T>(string text)
        {
            return (T)System.Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
