/*
 * Reads pipe-delimited TradeName_Pats.txt into two inverse tables. One maps the first field to the
 * second and third fields joined with '.', and the other maps that joined text back to the first
 * field. ConvertToSymbol looks up the joined text, and ConvertToTradeName looks up the first
 * field. Each returns "" when the key is missing.
 */
using System;
using System.Collections;
using System.IO;
using I4Framework;

namespace ReadINI
{
    public class TradeNameConverter
    {
        Hashtable hash_tradeName = new Hashtable();
        Hashtable hash_symbol = new Hashtable();
        public string filePath = "";

        public TradeNameConverter()
        {
            filePath = Prop.AppManagerPath + @"TCoreRelease\ComShared\TradeName_Pats.txt";
            if (!File.Exists(filePath)) { filePath = Prop.CommonComPath + @"Config\TradeName_Pats.txt"; }

            // If neither file exists, both tables stay empty and every conversion returns "".
            if (File.Exists(filePath))
                FileToHash(filePath);
        }

        private void FileToHash(string filepath)
        {
            // Nothing here is caught, so a read error or a bad line throws out of the constructor.
            foreach (string s in File.ReadAllLines(filepath))
            {
                // Only a truly empty line is skipped. A whitespace-only line splits into one
                // field, and arr[1] then throws.
                if (s == "" || s.StartsWith("#")) { continue; }

                string[] arr = s.Split('|');

                string key = arr[0];
                string value = arr[1] + "." + arr[2];

                // Later lines overwrite earlier ones. With "A|X|Y" then "B|X|Y", "X.Y" maps back
                // to "B" only, while both "A" and "B" map to "X.Y".
                hash_tradeName[value] = key;
                hash_symbol[key] = value;
            }
        }

        public string ConvertToSymbol(string id)//e.g: TX00 -> TIF.F_O
        {
            try
            {
                // Hashtable.ContainsKey throws on a null key. The catch then returns "".
                if (hash_tradeName.ContainsKey(id))
                {
                    return hash_tradeName[id].ToString();
                }
                else
                    return "";
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        public string ConvertToTradeName(string symbol)//e.g: TXFF3 -> TIFF3.F_O
        {
            try
            {
                if (hash_symbol.ContainsKey(symbol))
                {
                    return hash_symbol[symbol].ToString();
                }
                else
                    return "";
            }
            catch (Exception ex)
            {
                return "";
            }
        }
    }

}
