using System;
using System.IO;
using System.Text;
using System.Xml;
using I4Framework.Serializable;

namespace I4Framework
{
    /// <summary>
    /// One settings file of the property format, read when first used and again whenever the file
    /// changed on disk (another app of the same install may write it), written at every Set.
    /// A file that is not plain XML (an encrypted copy) reads as empty: no decoder is kept here.
    /// </summary>
    internal class PropertyFile
    {
        private readonly object sync = new object();
        private Property<string, string> map;
        private DateTime stamp;

        public PropertyFile(string path)
        {
            FilePath = path;
        }

        public string FilePath { get; }

        public string Get(string key, bool reload = false)
        {
            lock (sync)
            {
                string value;
                return Load(reload).TryGetValue(key, out value) ? value : null;
            }
        }

        public void Set(string key, string value)
        {
            lock (sync)
            {
                Load(false)[key] = value ?? "";
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                using (XmlTextWriter writer = new XmlTextWriter(FilePath, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();
                    map.WriteXml(writer);
                }
                stamp = File.GetLastWriteTimeUtc(FilePath);
            }
        }

        private Property<string, string> Load(bool force)
        {
            DateTime current = File.Exists(FilePath) ? File.GetLastWriteTimeUtc(FilePath) : DateTime.MinValue;
            if (map != null && !force && current == stamp)
                return map;
            map = new Property<string, string>();
            stamp = current;
            if (current == DateTime.MinValue)
                return map;
            try
            {
                using (XmlTextReader reader = new XmlTextReader(FilePath))
                {
                    map.ReadXml(reader);
                }
            }
            catch (XmlException ex)
            {
                map.Clear();
                Func.SystemLogger(Define.LogStatus.ERROR, null, "[PropertyFile] " + FilePath + " is not plain XML: " + ex.Message);
            }
            return map;
        }
    }
}
