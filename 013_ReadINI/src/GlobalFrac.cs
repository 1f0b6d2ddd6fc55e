/*
 * Loads pipe-delimited lines from GlobalFrac.ini. The preferred file is under ComShared, with the
 * common Config folder as fallback. Each line gives a key from its second field and a value made
 * of its third and fourth fields joined by a comma. GetKeyValue returns the value for the longest
 * dotted prefix of the symbol that appears in the table, or "" when none does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I4Framework;
using System.IO;
using System.Collections;

namespace ReadINI
{
    public class GlobalFrac
    {
        Hashtable hash = new Hashtable();

        public string iniFilePath = "";

        public GlobalFrac()
        {
            iniFilePath = Prop.AppManagerPath + @"TCoreRelease\ComShared\GlobalFrac.ini";
            if (!File.Exists(iniFilePath)) { iniFilePath = Prop.CommonComPath + @"Config\GlobalFrac.ini"; }
            IniToHash(iniFilePath);
        }

        private void IniToHash(string filepath)
        {
            try
            {
                foreach (string s in File.ReadAllLines(filepath))
                {
                    // Lines that are blank after trimming, or that start with '#', are skipped.
                    if (s.Trim().Length == 0 || s.StartsWith("#")) { continue; }

                    // "x|TC.F.*|2|8" becomes key "TC.F" with value "2,8". A line with fewer than
                    // four fields throws. The outer catch then ends loading, so later lines are
                    // not read.
                    string[] arr = s.Split('|');

                    // The key is neither trimmed nor uppercased, so matching is exact and
                    // case-sensitive.
                    string key = arr[1];
                    string value = arr[2] + "," + arr[3];
                    if (key.EndsWith(".*"))
                    {
                        key = key.Remove(key.Length - 2);//去掉 ends .*
                    }

                    hash[key] = value;
                }
            }
            catch (Exception ex)
            { }
        }

        public string GetKeyValue(string symbol)
        {
            try
            {
                //avoid error
                if (symbol == "")
                    return "";

                // There is no separate exact check, because the first pass with i equal to the
                // field count tests the whole symbol.
                string[] arraySymbol = symbol.Split('.');
                for (int i = arraySymbol.Length; i > 0; i--)
                {
                    string key = String.Join(".", arraySymbol, 0, i);
                    if (hash.ContainsKey(key))
                    {
                        return hash[key].ToString();
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                return "";
            }
        }
    }

}
