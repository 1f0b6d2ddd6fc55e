/*
 * Loads one error-code table per broker, read from each file whose name starts with "ErrCode_" in
 * the Strings folder for the current culture. Each file is parsed on its own thread. A thread
 * registers its empty table under a lock and then fills it outside the lock. The constructor
 * returns without waiting for the threads, so readers may find a table that is partly filled or
 * not yet registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I4Framework;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace ReadINI
{
    public class ErrCode
    {
        /// <summary>
        /// Maps a broker name, taken from the file name, to a table of code-to-text entries. A
        /// later construction replaces each broker's table.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> dict_broker_errCode = new Dictionary<string, Dictionary<string, string>>();

        public ErrCode()
        {
            string path = Prop.CommonComPath + Prop.AppCulture + @"\Strings\";
            // GetFiles throws if the folder is missing. That exception is not caught in this
            // constructor.
            string[] filePathList = Directory.GetFiles(path);
            for (int i = 0; i < filePathList.Length; i++)
            {
                string fileFullName = filePathList[i];

                FileInfo fi = new FileInfo(fileFullName);
                if (!fi.Name.StartsWith("ErrCode_")) { continue; }
                Trace.WriteLine("ErrCode file: " + fileFullName);

                // fileFullName is declared inside the loop, so each lambda captures its own path
                // rather than a shared loop variable.
                Thread th = new Thread(() =>
                {
                    try
                    {
                        IniToHash(fileFullName);
                    }
                    catch (Exception ex)
                    { }
                });
                th.Start();
            }
        }

        private void IniToHash(string filepath)
        {
            try
            {
                // "ErrCode_X.ini" gives the broker name "X". Replace removes every occurrence, not
                // only the prefix and the suffix.
                string brokerName = new FileInfo(filepath).Name.Replace("ErrCode_", "").Replace(".ini", "");
                Dictionary<string, string> dict_errCode = new Dictionary<string, string>();
                // Only the write to the shared map is locked. The per-broker table is filled after
                // the lock is released.
                lock (dict_broker_errCode)
                {
                    dict_broker_errCode[brokerName] = dict_errCode;
                }

                string[] lines = File.ReadAllLines(filepath);
                foreach (string line in lines)
                {
                    // Section headers, '#' comments and blank lines are skipped. For a line like
                    // "E1=Bad", only the text before a second '=' is kept as the value.
                    if (!line.StartsWith("[") && !line.StartsWith("#") && line.Trim() != "" && line.Contains("="))
                    {
                        string[] arr = line.Split('=');
                        string k = arr[0].Trim();
                        string v = arr[1].Trim();
                        dict_errCode[k] = v;
                    }
                }
            }
            catch (Exception ex)
            { }
        }

    }
}
