/*
 * Loads an uppercased key=value table from TickSizeMapping.ini. The file under ComShared is
 * preferred, and the common Config folder is the fallback. GetKeyValue uppercases the symbol and
 * returns the value for its longest dotted prefix that appears in the table, or "" when none does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I4Framework;
using System.IO;
using System.Collections;

namespace ReadINI
{
    public class TickSizeMapping
    {
        Hashtable hash = new Hashtable();

        public string iniFilePath = "";

        public TickSizeMapping()
        {
            iniFilePath = Prop.AppManagerPath + @"TCoreRelease\ComShared\TickSizeMapping.ini";
            // The fallback path is used even if it is missing. The read then throws inside the try
            // and the table stays empty.
            if (!File.Exists(iniFilePath)) { iniFilePath = Prop.CommonComPath + @"Config\TickSizeMapping.ini"; }
            IniToHash(iniFilePath);
        }

        private void IniToHash(string filepath)
        {
            try
            {
                foreach (string s in File.ReadAllLines(filepath))
                {
                    // Lines without '=' or starting with '#' are skipped. Only text up to a second
                    // '=' is kept.
                    if (!s.Contains("=") || s.StartsWith("#")) { continue; }

                    string[] arr = s.Split('=');

                    string key = arr[0].Trim().ToUpper();
                    string value = arr[1].Trim().ToUpper();
                    // "TC.F.*" is stored as "TC.F" and is then matched by the prefix loop.
                    if (key.EndsWith(".*"))
                    {
                        key = key.Remove(key.Length - 2);
                    }

                    hash[key] = value;
                }
            }
            catch (Exception ex)
            { }
        }

        public string GetKeyValue(string symbol)
        {
            // Uppercasing makes lookups case-insensitive, to match the keys. This line is outside
            // the try, so a null symbol throws to the caller instead of returning "".
            symbol = symbol.ToUpper();//取TickSize強制大寫

            try
            {
                //avoid error
                if (symbol == "") { return ""; }

                if (hash.ContainsKey(symbol)) { return hash[symbol].ToString(); }

                string[] arraySymbol = symbol.Split('.');
                // "TC.F.TWF.TXF" tries "TC.F.TWF.TXF", then "TC.F.TWF", "TC.F" and "TC", and the
                // first hit wins.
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
