using System.Text.RegularExpressions;
using TCoreAPI;

namespace OptionSheets
{
    /// <summary>
    /// Helpers of the sheet: input filters and the INI file of the alert settings. Both sheets
    /// build this file (044's project links it); 001's sheet state is in Common.Sheet.cs.
    /// </summary>
    public static partial class Common
    {
        /// <summary>Digits and '.' only; an empty string passes.</summary>
        public static bool IsTextAllowed_PosNum(string text)
        {
            return !Regex.IsMatch(text, "[^0-9.]+");
        }

        /// <summary>Digits only; an empty string passes.</summary>
        public static bool IsTextAllowed_PosInt(string text)
        {
            return !Regex.IsMatch(text, "[^0-9]+");
        }

        /// <summary>Keys of an INI section (empty when the file or section is missing).</summary>
        public static string[] ReadKeys(string section, string iniPath)
        {
            return Util.ReadKeys(section, iniPath);
        }

        public static string ReadValue(string section, string key, string iniPath, string def)
        {
            return Util.ReadValue(section, key, iniPath, def);
        }

        /// <summary>
        /// Writes key=value into section; a null key removes the whole section, a null value the key.
        /// </summary>
        public static bool WritePrivateProfileString(string section, string key, string value, string iniPath)
        {
            return Util.WriteString(section, key, value, iniPath);
        }
    }
}
