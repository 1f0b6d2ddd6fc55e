/*
 * Builds process-wide maps from BrokerList.ini in the application root. One map links each
 * bracketed section name to a broker name, and two more link it to pipe-separated session key and
 * session name lists. The constructor first creates a SessionType, which fills its static list
 * from SessionType.ini, and then parses the broker file only if that file exists. A section whose
 * SessionType value is missing from that list is removed from the name map, but its key and name
 * lists are kept. Any read or parse error is swallowed, so entries stored before the error remain.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ReadINI
{
    public class BrokerList
    {
        /// <summary>
        /// These maps are static and shared by all instances. Each construction adds or overwrites
        /// entries and never clears old ones.
        /// </summary>
        public static Dictionary<string, string> dict_BrokerList = new Dictionary<string, string>();
        public static Dictionary<string, List<string>> dict_BrokerSessionKey = new Dictionary<string, List<string>>();
        public static Dictionary<string, List<string>> dict_BrokerSessionName = new Dictionary<string, List<string>>();

        public BrokerList()
        {
            // The object itself is not used. Creating it fills SessionType.list_sessionType, which
            // the SessionType branch below reads.
            SessionType st = new SessionType();

            string iniFilePath = Prop.AppRootPath + "BrokerList.ini";
            Trace.WriteLine("BrokerList: " + iniFilePath);
            if (File.Exists(iniFilePath))
                IniToHash(iniFilePath);
        }

        private void IniToHash(string filepath)
        {
            try
            {
                string[] lines = File.ReadAllLines(filepath);
                string key = "";
                foreach (string line in lines)
                {
                    // A header changes the current key: every '[' and ']' is removed and the
                    // result is trimmed, so "[ A ]" becomes "A". The key is seeded with an empty
                    // name so the broker appears even without a BrokerName line.
                    if (line.StartsWith("[") && line.Contains("]"))
                    {
                        key = line.Replace("[", "").Replace("]", "").Trim();
                        dict_BrokerList[key] = "";//初始化
                    }
                    else if (line.Contains("="))
                    {
                        // Only the first two pieces of the split are used, so any text after a
                        // second '=' is dropped. A line with no text after its '=' still yields
                        // two pieces, one of them empty.
                        string[] arr = line.Split('=');
                        string name = arr[0].Trim();
                        string value = arr[1].Trim();
                        if (name == "BrokerName")
                        {
                            // The name is set only for keys still in the map. A BrokerName line
                            // before any header (key "") is ignored, and a section removed by an
                            // earlier SessionType line is not brought back.
                            if (dict_BrokerList.ContainsKey(key))
                                dict_BrokerList[key] = value;
                        }
                        else if (name == "SessionKey")
                        {
                            // Blank tokens are dropped and the rest are trimmed, so "A| |B " gives
                            // ["A","B"]. A repeated SessionKey line in a section replaces the
                            // earlier list.
                            string[] arr_value = value.Split('|');
                            List<string> list = new List<string>();
                            foreach (string v in arr_value)
                            {
                                if (v.Trim() != "")
                                    list.Add(v.Trim());
                            }
                            dict_BrokerSessionKey[key] = list;
                        }
                        else if (name == "SessionName")
                        {
                            string[] arr_value = value.Split('|');
                            List<string> list = new List<string>();
                            foreach (string v in arr_value)
                            {
                                if (v.Trim() != "")
                                    list.Add(v.Trim());
                            }
                            dict_BrokerSessionName[key] = list;
                        }
                        else if (name == "SessionType")
                        {
                            // An empty type list turns filtering off. If SessionType comes before
                            // BrokerName, the section is removed first, and the ContainsKey check
                            // then skips the name.
                            if (SessionType.list_sessionType.Count > 0)
                            {
                                if (!SessionType.list_sessionType.Contains(value))
                                {
                                    dict_BrokerList.Remove(key);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            { }
        }
    }
}
