/*
 * Reads GlobalSetting.ini from the common Config folder into two tables, one for [GlobalOrder] and
 * one for [GlobalFuture]. Keys and values are uppercased, and any trailing ".*" is removed from
 * keys. Only these two exact header lines switch tables. Any other header is skipped as a line
 * without '=', and the lines after it still go to whichever table was last selected. GetKeyValue
 * chooses a table by section name and returns the value for the longest dotted prefix of the
 * symbol, or "".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I4Framework;
using System.IO;
using System.Collections;

namespace ReadINI
{
    public class GlobalSetting
    {
        Hashtable hash_GlobalOrder = new Hashtable();
        Hashtable hash_GlobalFuture = new Hashtable();

        public GlobalSetting()
        {
            string filePath = Prop.CommonComPath + @"Config\GlobalSetting.ini";
            IniToHash(filePath);
        }

        private void IniToHash(string filepath)
        {
            try
            {
                string[] lines = File.ReadAllLines(filepath);
                // 0 means no known header has been seen yet. Lines before the first known header
                // are ignored.
                int index = 0;
                foreach (string line in lines)
                {
                    // Headers must match exactly. A header with spaces or different case is not
                    // recognized.
                    if (line == "[GlobalOrder]")
                    {
                        index = 1;
                    }
                    else if (line == "[GlobalFuture]")
                    {
                        index = 2;
                    }
                    else if (index == 1)
                    {
                        // '#' marks a comment only as the first character. Text after a second '='
                        // is dropped.
                        if (!line.Contains("=") || line.StartsWith("#")) { continue; }

                        string[] arr = line.Split('=');

                        string key = arr[0].Trim().ToUpper();
                        string value = arr[1].Trim().ToUpper();
                        if (key.EndsWith(".*"))
                        {
                            // "TC.F.*" becomes "TC.F", so the prefix search can match it.
                            key = key.Remove(key.Length - 2);
                        }

                        hash_GlobalOrder[key] = value;
                    }
                    else if (index == 2)
                    {
                        if (!line.Contains("=") || line.StartsWith("#")) { continue; }

                        string[] arr = line.Split('=');

                        string key = arr[0].Trim().ToUpper();
                        string value = arr[1].Trim().ToUpper();
                        if (key.EndsWith(".*"))
                        {
                            key = key.Remove(key.Length - 2);
                        }

                        hash_GlobalFuture[key] = value;
                    }
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// The section name must be exactly "GlobalOrder" or "GlobalFuture", or the result is "".
        /// The symbol is not uppercased, so lowercase input misses the uppercased keys.
        /// </summary>
        public string GetKeyValue(string section, string symbol)
        {
            try
            {
                //avoid error
                if (symbol == "") { return ""; }

                if (section == "GlobalOrder")
                {
                    string[] arraySymbol = symbol.Split('.');
                    // "TC.F.TWF" tries "TC.F.TWF", then "TC.F", then "TC".
                    for (int i = arraySymbol.Length; i > 0; i--)
                    {
                        string key = String.Join(".", arraySymbol, 0, i);
                        if (hash_GlobalOrder.ContainsKey(key))
                        {
                            return hash_GlobalOrder[key].ToString();
                        }
                    }
                    return "";
                }
                else if (section == "GlobalFuture")
                {
                    // This exact check gives the same result as the loop's first pass below.
                    if (hash_GlobalFuture.ContainsKey(symbol)) { return hash_GlobalFuture[symbol].ToString(); }

                    string[] arraySymbol = symbol.Split('.');
                    for (int i = arraySymbol.Length; i > 0; i--)
                    {
                        string key = String.Join(".", arraySymbol, 0, i);
                        if (hash_GlobalFuture.ContainsKey(key))
                        {
                            return hash_GlobalFuture[key].ToString();
                        }
                    }
                    return "";
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }
    }

}
