/*
 * Loads a key=value mapping, with keys and values both uppercased. The file under AppManagerPath's
 * ComShared folder is preferred, and the common Config folder is the fallback. GetKeyValue returns
 * the value for the longest dotted prefix of the symbol that appears in the table, or "" when none
 * does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I4Framework;
using System.IO;
using System.Collections;

namespace ReadINI
{
    public class ContractMultiplierMapping
    {
        /// <summary>
        /// Keys are stored uppercased with any trailing ".*" removed, so wildcard entries are found
        /// by the prefix search in GetKeyValue.
        /// </summary>
        Hashtable hash = new Hashtable();

        public string iniFilePath = "";

        public ContractMultiplierMapping()
        {
            iniFilePath = Prop.AppManagerPath + @"TCoreRelease\ComShared\ContractMultiplierMapping.ini";
            // The fallback path is used even when that file does not exist either. ReadAllLines
            // then throws, the error is caught, and the table stays empty.
            if (!File.Exists(iniFilePath)) { iniFilePath = Prop.CommonComPath + @"Config\ContractMultiplierMapping.ini"; }
            IniToHash(iniFilePath);
        }

        private void IniToHash(string filepath)
        {
            try
            {
                foreach (string s in File.ReadAllLines(filepath))
                {
                    // A line is skipped as a comment only when '#' is its first character.
                    if (!s.Contains("=") || s.StartsWith("#")) { continue; }

                    string[] arr = s.Split('=');

                    string key = arr[0].Trim().ToUpper();
                    string value = arr[1].Trim().ToUpper();
                    // For example, "TC.F.*=50" is stored as key "TC.F" with value "50".
                    if (key.EndsWith(".*")) { key = key.Remove(key.Length - 2); }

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
                if (symbol == "") { return ""; }

                // The symbol is not uppercased, so a lowercase symbol will not match the
                // uppercased keys.
                if (hash.ContainsKey(symbol)) { return hash[symbol].ToString(); }

                string[] arraySymbol = symbol.Split('.');
                // For example, "TC.F.TWF.TXF" tries "TC.F.TWF.TXF", then "TC.F.TWF", "TC.F" and
                // "TC", and the first hit is returned.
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
