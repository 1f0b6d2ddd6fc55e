/*
 * Top-level menu groups; each value equals the first value of its items in MenuGroupItems.
 */
using System;

namespace Puzzle.Predefine.Enum.Menu
{
    public enum MenuGroup
    {
        MenuGroup_Void = 0,

        MenuGroup_Quote = 1000,
        MenuGroup_Order = 2000,
        MenuGroup_DataReport = 3000,
        MenuGroup_Account = 4000,
        MenuGroup_Analysis = 5000,
        MenuGroup_TransactionSetting = 6000,
        MenuGroup_SystemSetting = 7000,
        MenuGroup_MakeMarket = 8000,
        MenuGroup_Information = 9000,
        MenuGroup_Test = 10000,
        MenuGroup_Diagnostics = 11000,
        /// <summary>
        /// Widget breaks the 1000 step at 90000.
        /// </summary>
        MenuGroup_Widget = 90000
    }
}
