/*
 * Reads BrokerList2.ini from the application root into static maps, in the same way as BrokerList.
 * Here each section's SessionType value is stored in its own map and no broker is filtered out.
 * Each bracketed header becomes the current key and is seeded with an empty broker name. The
 * key=value lines that follow fill the name, the session key list, the session name list or the
 * session type for that key. Nothing is loaded if the file is missing. A read or parse error ends
 * loading silently, and entries stored before it remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I4Framework;
using System.IO;
using System.Diagnostics;

namespace ReadINI
{
    public class BrokerList2
    {
        public static Dictionary<string, string> dict_BrokerList = new Dictionary<string, string>();
        public static Dictionary<string, List<string>> dict_BrokerSessionKey = new Dictionary<string, List<string>>();
        public static Dictionary<string, List<string>> dict_BrokerSessionName = new Dictionary<string, List<string>>();
        /// <summary>
        /// Maps a section name to its raw, trimmed SessionType text. The value is not checked
        /// against SessionType.ini.
        /// </summary>
        public static Dictionary<string, string> dict_BrokerSessionType = new Dictionary<string, string>();

        public BrokerList2()
        {
            string iniFilePath = Prop.AppRootPath + "BrokerList2.ini";
            Trace.WriteLine("BrokerList: " + iniFilePath);
            if (File.Exists(iniFilePath))
                IniToHash(iniFilePath);
        }

        private void IniToHash(string filepath)
        {
            try
            {
                string sessionTypeStr = Func.GetAppGlobalPermanentData("SessionType", "", false);

                string[] lines = File.ReadAllLines(filepath);
                string key = "";
                foreach (string line in lines)
                {
                    // Removing all brackets and trimming gives the key, so "[ B1 ]" becomes "B1".
                    // A repeated header resets that broker's name to "".
                    if (line.StartsWith("[") && line.Contains("]"))
                    {
                        key = line.Replace("[", "").Replace("]", "").Trim();
                        dict_BrokerList[key] = "";//初始化
                    }
                    else if (line.Contains("="))
                    {
                        // Text after a second '=' is dropped, because only the first two pieces
                        // are read.
                        string[] arr = line.Split('=');
                        string name = arr[0].Trim();
                        string value = arr[1].Trim();
                        // Unlike BrokerList, this assigns without checking the key. A BrokerName
                        // line before any header is stored under the key "".
                        if (name == "BrokerName")
                            dict_BrokerList[key] = value;
                        else if (name == "SessionKey")
                        {
                            // Blank tokens are skipped and the rest trimmed: "K1||K2" gives
                            // ["K1","K2"]. A later SessionKey line in the same section replaces
                            // the list.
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
                            dict_BrokerSessionType[key] = value;
                        }
                    }
                }
            }
            catch (Exception ex)
            { }
        }
    }
}
