/*
 * Collects the distinct non-blank tokens from the pipe-separated lines of SessionType.ini into a
 * static list. BrokerList uses that list to filter brokers by session type. The file is read only
 * if it exists, and a read error is swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I4Framework;
using System.IO;
using System.Diagnostics;

namespace ReadINI
{
    class SessionType
    {
        /// <summary>
        /// This list is static and never cleared, so each construction can only add to it. When it
        /// is empty, BrokerList does no filtering.
        /// </summary>
        public static List<string> list_sessionType = new List<string> ();

        public SessionType()
        {
            string iniFilePath = Prop.AppRootPath + "SessionType.ini";
            Trace.WriteLine("SessionType: " + iniFilePath);
            if (File.Exists(iniFilePath))
                IniToHash(iniFilePath);
        }

        private void IniToHash(string filepath)
        {
            try
            {

                string[] lines = File.ReadAllLines(filepath);
                foreach (string line in lines)
                {
                    string[] arr = line.Split('|');
                    foreach (string str in arr)
                    {
                        // The blank test trims the token, but the stored token does not, and
                        // duplicates are found by exact text. "A | B" stores "A " and " B", which
                        // will not equal trimmed values.
                        if(str.Trim()!=""&&!list_sessionType.Contains(str))
                            list_sessionType.Add(str);
                    }
                }
            }
            catch (Exception ex)
            { }
        }
    }
}
