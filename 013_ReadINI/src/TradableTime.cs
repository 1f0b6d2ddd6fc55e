/*
 * Loads key=value lines from TradableTime.txt. The file under ComShared is preferred, and the
 * common Config folder is the fallback. Keys keep their case and spacing, but any trailing ".*" is
 * removed. GetKeyValue uppercases the symbol, finds its longest dotted prefix in the table, and
 * splits that value on ';' into a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I4Framework;
using System.IO;
using System.Collections;

namespace ReadINI
{
    public class TradableTime
    {
        Hashtable hash = new Hashtable();

        public string iniFilePath = "";

        public TradableTime()
        {
            iniFilePath = Prop.AppManagerPath + @"TCoreRelease\ComShared\TradableTime.txt";
            if (!File.Exists(iniFilePath)) { iniFilePath = Prop.CommonComPath + @"Config\TradableTime.txt"; }
            IniToHash(iniFilePath);
        }

        private void IniToHash(string filepath)
        {
            try
            {
                foreach (string s in File.ReadAllLines(filepath))
                {
                    // The line is trimmed before both tests, so indented comments and
                    // whitespace-only lines are skipped too.
                    if (s.Trim().Length == 0 || s.Trim().StartsWith("#")) { continue; }

                    // Each line is parsed in its own try. A line with no '=' fails at arr[1], and
                    // only that line is skipped.
                    try
                    {
                        string[] arr = s.Split('=');

                        // Neither the key nor the value is trimmed or uppercased. A key must be
                        // written in uppercase with no spaces to match the uppercased lookup.
                        string key = arr[0];
                        string value = arr[1];
                        if (key.EndsWith(".*"))
                        {
                            key = key.Remove(key.Length - 2);
                        }

                        hash[key] = value;
                    }
                    catch (Exception ex)
                    { }
                }
            }
            catch (Exception ex)
            { }
        }

        //回傳市場開收盤時間, ex:市場日開盤時間:0900;市場日收盤時間:1345
        public List<string> GetKeyValue(string symbol)
        {
            // This runs before the try, so a null symbol throws to the caller.
            symbol = symbol.ToUpper();

            List<string> list = new List<string>();

            try
            {
                //avoid error
                if (symbol == "") { return list; }

                // "0900;1345" gives ["0900","1345"].
                if (hash.ContainsKey(symbol)) { list = new List<string>(hash[symbol].ToString().Split(';')); }
                else
                {
                    string[] arr_key = symbol.Split('.');
                    string value = "";
                    for (int i = arr_key.Length; i > 0; i--)
                    {
                        string tradable_key = String.Join(".", arr_key, 0, i);
                        if (hash.ContainsKey(tradable_key))
                        {
                            value = hash[tradable_key].ToString();
                            break;
                        }
                    }
                    // When no prefix matches, value stays "" and the split returns [""], a list
                    // with one empty item. Only an empty symbol returns an empty list.
                    list = new List<string>(value.Split(';'));
                }
                return list;
            }
            catch (Exception ex)
            {
                return list;
            }
        }
    }

}
