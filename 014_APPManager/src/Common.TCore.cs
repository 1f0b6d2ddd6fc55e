using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using I4Framework;
using Microsoft.Win32;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// The trading core's side of the launcher: its executable and components, the items its
    /// client libraries exchange, the member's app service keys and the charting suite the core
    /// serves.
    /// </summary>
    public static partial class Common
    {
        /// <summary>Whether the member holds the charting-suite permission.</summary>
        public static bool hasMCPermission = false;

        /// <summary>The charting suite's 32- and 64-bit folders (with a trailing backslash) and executables.</summary>
        public static string mc_root32 => Func.GetAppGlobalPermanentData("MCRoot32", "");
        public static string mc_root64 => Func.GetAppGlobalPermanentData("MCRoot64", "");
        public static string mc_exe32 => Func.GetAppGlobalPermanentData("MCExe32", "");
        public static string mc_exe64 => Func.GetAppGlobalPermanentData("MCExe64", "");

        /// <summary>The system names of the charting-suite editions (the AllMCSystemName setting, comma separated).</summary>
        public static List<string> all_mc_system_name => Func.GetAppGlobalPermanentData("AllMCSystemName", "")
            .Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();

        public static TCTradeAccountAPILib.AccountItem Get_TCTradeAccountAPILib_AccountItem() => new TCTradeAccountAPILib.AccountItem();
        public static TCTradeAccountAPILib.BrokerItem Get_TCTradeAccountAPILib_BrokerItem() => new TCTradeAccountAPILib.BrokerItem();
        public static TCTradeAccountAPILib.InvestorItem Get_TCTradeAccountAPILib_InvestorItem() => new TCTradeAccountAPILib.InvestorItem();
        public static TCTradeAccountAPILib.GroupAccountItem Get_TCTradeAccountAPILib_GroupAccountItem() => new TCTradeAccountAPILib.GroupAccountItem();
        public static TCTradeAccountAPILib.TradeAlertItem Get_TCTradeAccountAPILib_TradeAlertItem() => new TCTradeAccountAPILib.TradeAlertItem();
        public static TCQuoteAccountAPILib.QuoteItem Get_TCQuoteAccountAPILib_QuoteItem() => new TCQuoteAccountAPILib.QuoteItem();
        public static TCQuoteAdvAPILib.GreeksParameters Get_TCQuoteAdvAPILib_GreeksParameters() => new TCQuoteAdvAPILib.GreeksParameters();
        public static TCTradeAdvAPILib.OrderSecurityItem Get_TCTradeAdvAPILib_OrderSecurityItem() => new TCTradeAdvAPILib.OrderSecurityItem();
        public static TCTradeAdvAPILib.OrderStatusItems Get_TCTradeAdvAPILib_OrderStatusItems() => new TCTradeAdvAPILib.OrderStatusItems();
        public static TCTradeAdvAPILib.MCGORTMonitorSettingItem Get_TCTradeAdvAPILib_MCGORTMonitorSettingItem() => new TCTradeAdvAPILib.MCGORTMonitorSettingItem();

        /// <summary>The trading core's executable as the launcher registered it for this system ("" when none is).</summary>
        public static string GetTCoreExeFilepath()
        {
            object path = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + MainContent.TCSystemName, "TCore", "");
            return path == null ? "" : path.ToString();
        }

        /// <summary>Registers the trading core's client components (the core's Components\RegAPI.bat).</summary>
        public static void RegisterTCoreComponents()
        {
            MainContent.xxxExecTCoreBatch();
        }

        /// <summary>The app service keys the member service grants the member (comma list, empty entries dropped).</summary>
        public static List<string> GetAppServiceKeyList()
        {
            string list = MainContent.memberAPI == null ? "" : MainContent.memberAPI.GetAppServiceKeyList("");
            return (list ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }

        /// <summary>Connects the trade settings client to the trading core.</summary>
        public static void TrackingTradeAdvAPIConnect()
        {
            try
            {
                if (MainContent.TradeAdvAPI == null)
                {
                    return;
                }
                int ret = MainContent.TradeAdvAPI.Connect(Func.GetAppGlobalPermanentData("TCHostAddress", "."), MainContent.TCSystemName);
                Func.SystemLogger(LogStatus.INFO, null, "[TrackingTradeAdvAPIConnect] TradeAdvAPI.Connect return=" + ret);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts one of the charting suite's programs: tag "MC" is the suite itself, any other
        /// tag names its executable. The suite's folder for this system's bitness is tried first.
        /// </summary>
        public static void ExecMCApp(string name, string tag, int from = 1)
        {
            Func.SystemLogger(LogStatus.INFO, null, "[ExecMCApp] name=" + name + " tag=" + tag + " from=" + from);
            string[] roots = Environment.Is64BitOperatingSystem ? new[] { mc_root64, mc_root32 } : new[] { mc_root32, mc_root64 };
            string[] exes = Environment.Is64BitOperatingSystem ? new[] { mc_exe64, mc_exe32 } : new[] { mc_exe32, mc_exe64 };
            for (int i = 0; i < roots.Length; i++)
            {
                string path = roots[i] + (tag == "MC" ? exes[i] : tag);
                if (roots[i] != "" && File.Exists(path))
                {
                    Process.Start(new ProcessStartInfo(path) { WorkingDirectory = Path.GetDirectoryName(path) });
                    return;
                }
            }
            Func.SystemLogger(LogStatus.INFO, null, "[ExecMCApp] not found " + tag);
        }

        /// <summary>Starts the charting suite after sign-in (StartAutoRunMC).</summary>
        public static void AutoRunMC()
        {
            ExecMCApp("MultiCharts", "MC");
        }
    }
}
