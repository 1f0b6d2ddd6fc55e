using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace TCoreAPI
{
    /// <summary>
    /// INI settings files, read and written the way the Windows profile functions do it, in
    /// managed code: "[section]" lines, "key=value" lines, ';' comment lines; section and key
    /// names match without regard to case; values are trimmed and lose one pair of surrounding
    /// quotes. A missing file reads as empty and is created by the first write. Files are read
    /// and written as UTF-8 unless the caller names another encoding; a byte order mark in the
    /// file wins.
    /// </summary>
    public static partial class Util
    {
        static readonly object iniLock = new object();

        /// <summary>
        /// The value of key in section, or def when the file, section or key is missing. At most
        /// size - 1 characters are returned.
        /// </summary>
        public static string ReadString(string section, string key, string def, string file, string encoding = "utf-8", int size = 1024)
        {
            string value = FindValue(ReadIni(file, encoding), section, key) ?? def ?? "";
            if (size > 0 && value.Length > size - 1)
            {
                value = value.Substring(0, size - 1);
            }
            return value;
        }

        /// <summary>
        /// Same as ReadString, with the default last.
        /// </summary>
        public static string ReadValue(string section, string key, string file, string def)
        {
            return FindValue(ReadIni(file, null), section, key) ?? def ?? "";
        }

        /// <summary>
        /// Sets key in section to value, adding the section and key when missing. A null value
        /// removes the key; a null key removes the whole section.
        /// </summary>
        public static bool WriteString(string section, string key, string value, string file, string encoding = "utf-8")
        {
            if (section == null || string.IsNullOrEmpty(file))
            {
                return false;
            }
            lock (iniLock)
            {
                try
                {
                    List<string> lines = ReadLines(file, encoding);
                    int start = FindSection(lines, section);
                    if (start < 0)
                    {
                        if (key == null || value == null)
                        {
                            return true;
                        }
                        lines.Add("[" + section + "]");
                        lines.Add(key + "=" + value);
                    }
                    else
                    {
                        int end = SectionEnd(lines, start);
                        if (key == null)
                        {
                            lines.RemoveRange(start, end - start);
                        }
                        else
                        {
                            int at = FindKey(lines, start + 1, end, key);
                            if (value == null)
                            {
                                if (at >= 0)
                                {
                                    lines.RemoveAt(at);
                                }
                            }
                            else if (at >= 0)
                            {
                                lines[at] = key + "=" + value;
                            }
                            else
                            {
                                // New keys go after the section's last entry, before blank lines.
                                int insert = end;
                                while (insert > start + 1 && lines[insert - 1].Trim() == "")
                                {
                                    insert--;
                                }
                                lines.Insert(insert, key + "=" + value);
                            }
                        }
                    }
                    string dir = Path.GetDirectoryName(Path.GetFullPath(file));
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    File.WriteAllLines(file, lines, FileEncoding(file, encoding));
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Names of all sections in the file, in file order (empty when there is no file).
        /// </summary>
        public static string[] ReadSections(string file)
        {
            return ReadIni(file, null).Select(s => s.Key).ToArray();
        }

        /// <summary>
        /// Names of all keys of a section, in file order (empty when there is no such section).
        /// </summary>
        public static string[] ReadKeys(string section, string file)
        {
            KeyValuePair<string, List<string>> found = FindSectionLines(ReadIni(file, null), section);
            if (found.Value == null)
            {
                return new string[0];
            }
            return found.Value.Where(l => l.Contains("=")).Select(l => l.Substring(0, l.IndexOf('=')).Trim()).ToArray();
        }

        /// <summary>
        /// The entries of a section as written ("key=value"), comments and blank lines left out.
        /// </summary>
        public static string[] ReadKeyValuePairs(string section, string file)
        {
            KeyValuePair<string, List<string>> found = FindSectionLines(ReadIni(file, null), section);
            return found.Value == null ? new string[0] : found.Value.ToArray();
        }

        // Sections of a file with their entry lines (trimmed, no comments, no blank lines).
        static List<KeyValuePair<string, List<string>>> ReadIni(string file, string encoding)
        {
            List<KeyValuePair<string, List<string>>> sections = new List<KeyValuePair<string, List<string>>>();
            List<string> current = null;
            lock (iniLock)
            {
                foreach (string raw in ReadLines(file, encoding))
                {
                    string line = raw.Trim();
                    if (line == "" || line.StartsWith(";"))
                    {
                        continue;
                    }
                    string name = SectionName(line);
                    if (name != null)
                    {
                        current = new List<string>();
                        sections.Add(new KeyValuePair<string, List<string>>(name, current));
                    }
                    else if (current != null)
                    {
                        current.Add(line);
                    }
                }
            }
            return sections;
        }

        static KeyValuePair<string, List<string>> FindSectionLines(List<KeyValuePair<string, List<string>>> sections, string section)
        {
            return sections.FirstOrDefault(s => string.Equals(s.Key, section, StringComparison.OrdinalIgnoreCase));
        }

        static string FindValue(List<KeyValuePair<string, List<string>>> sections, string section, string key)
        {
            if (section == null || key == null)
            {
                return null;
            }
            // Like the profile functions, a repeated section or key answers with its first entry.
            foreach (KeyValuePair<string, List<string>> s in sections)
            {
                if (!string.Equals(s.Key, section, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                foreach (string line in s.Value)
                {
                    int eq = line.IndexOf('=');
                    if (eq >= 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        string value = line.Substring(eq + 1).Trim();
                        if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                        {
                            value = value.Substring(1, value.Length - 2);
                        }
                        return value;
                    }
                }
            }
            return null;
        }

        static string SectionName(string line)
        {
            line = line.Trim();
            int close = line.IndexOf(']');
            return line.StartsWith("[") && close > 0 ? line.Substring(1, close - 1).Trim() : null;
        }

        static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                if (string.Equals(SectionName(lines[i]), section, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        static int SectionEnd(List<string> lines, int start)
        {
            int i = start + 1;
            while (i < lines.Count && SectionName(lines[i]) == null)
            {
                i++;
            }
            return i;
        }

        static int FindKey(List<string> lines, int from, int to, string key)
        {
            for (int i = from; i < to; i++)
            {
                string line = lines[i].Trim();
                int eq = line.IndexOf('=');
                if (!line.StartsWith(";") && eq >= 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        static List<string> ReadLines(string file, string encoding)
        {
            List<string> lines = new List<string>();
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return lines;
            }
            using (StreamReader reader = new StreamReader(file, NamedEncoding(encoding), true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }
            return lines;
        }

        // The encoding a rewrite keeps: UTF-8 with its byte order mark when the file has one,
        // else the one named.
        static Encoding FileEncoding(string file, string encoding)
        {
            return File.Exists(file) && HasUtf8Bom(file) ? new UTF8Encoding(true) : NamedEncoding(encoding);
        }

        static bool HasUtf8Bom(string file)
        {
            byte[] head = new byte[3];
            using (FileStream stream = File.OpenRead(file))
            {
                return stream.Read(head, 0, 3) == 3 && head[0] == 0xEF && head[1] == 0xBB && head[2] == 0xBF;
            }
        }

        static Encoding NamedEncoding(string encoding)
        {
            if (string.IsNullOrEmpty(encoding) || encoding.Equals("utf-8", StringComparison.OrdinalIgnoreCase))
            {
                return new UTF8Encoding(false);
            }
            try
            {
                return Encoding.GetEncoding(encoding);
            }
            catch (ArgumentException)
            {
                return new UTF8Encoding(false);
            }
        }
    }
}
