/*
 * Keeps the strategy settings file path and trading account list for the module's windows, and
 * writes one strategy's name, quantity, price type and slicing flag to that file, grouped under
 * the strategy's Guid.
 */
using System;
using System.Collections.Generic;

namespace StrategySetting
{
    public static class Common
    {
        /// <summary>
        /// AccountSettingWindow reads and writes this path directly, so it holds a real path only
        /// after SaveStrategy or other code has set it.
        /// </summary>
        public static string file = "";
        public static List<Puzzle.Predefine.Domains.Services.Order.TradingAccount> list_tradingAccount = new List<Puzzle.Predefine.Domains.Services.Order.TradingAccount>();
        public static void SaveStrategy(StrategyItem item)
        {
            // Resolved once, on the first save, to OrderStrategy.ini in the entry assembly's
            // folder; later calls reuse the cached path.
            if (string.IsNullOrEmpty(file))
            {
                System.IO.FileInfo path = new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                file = path.Directory.FullName + "\\" + "OrderStrategy.ini";
            }
            // If the file does not exist yet, nothing is written and the change is not saved.
            if (System.IO.File.Exists(file))
            {
                TCoreAPI.Util.WriteString(item.Guid, "Name", item.Name.ToString(), file, "utf-8");
                TCoreAPI.Util.WriteString(item.Guid, "SetQty", item.Qty.ToString(), file, "utf-8");
                TCoreAPI.Util.WriteString(item.Guid, "PriceType", item.PriceType.ToString(), file, "utf-8");
                // Slicing is stored as "1" or "0", the same two values the StrategyItem
                // constructor reads back.
                TCoreAPI.Util.WriteString(item.Guid, "Sliced", (item.EnableSliced ? "1" : "0"), file, "utf-8");
            }
        }
    }
}
