using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Xml;
using I4Framework;
using Microsoft.Win32;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// The launcher's shared state and helpers: the edition and session, the sign-in state and
    /// the login windows' helpers (Common.Login.cs), the hidden keys and password encodings
    /// (Common.Crypto.cs), the trading core's components and items (Common.TCore.cs), INI and
    /// update.xml files, screens and windows.
    /// </summary>
    public static partial class Common
    {
        /// <summary>The product edition the launcher runs as (MainContent.GetVersionType sets it).</summary>
        public enum VersionType
        {
            Other,
            AlgoStars,
            AlgoStarsOEM,
            AlgoTrader,
            AlgoTrader_dev,
            AlgoTraderPlus,
            AlgoTraderPlus_dev,
            AlgoCompass,
            BravoDex,
            EvviViaOEM,
            JALRELOR,
            MCTrader,
            MKT,
            TW,
        }

        public static VersionType version_type = VersionType.Other;

        /// <summary>"Production" or "SIM" (the SessionType setting), read by GetSessionType.</summary>
        public static string SessionType = "";

        /// <summary>0 live, 1 simulation, -1 not chosen: the simulation kind the login window picked.</summary>
        public static int SimType = -1;

        public static string UseLocalLogin => Func.GetAppGlobalPermanentData("UseLocalLogin", "0");
        public static string EnableCommunicationPassword => Func.GetAppGlobalPermanentData("EnableCommunicationPassword", "0");
        public static string EnableDynamicPassword => Func.GetAppGlobalPermanentData("EnableDynamicPassword", "0");
        public static string TradeBrokerID => Func.GetAppGlobalPermanentData("TradeBrokerID", "");
        public static string oem_enable_auto_login => Func.GetAppGlobalPermanentData("OEMEnableAutoLogin", "1");

        public static bool IsInRole_Administrator = false;
        public static bool install_teamviewer_enable_mcgo = false;

        /// <summary>The .NET Framework release number and version read from the registry.</summary>
        public static string netRelease = "";
        public static string netVersion = "";

        /// <summary>Values the app-store web pages handed over, passed on to the member service after sign-in.</summary>
        public static Hashtable hash_cgi_data = new Hashtable();

        /// <summary>Product key to product display name, kept in ProductName.ini of the user folder.</summary>
        public static Dictionary<string, string> dict_product_name = new Dictionary<string, string>();

        /// <summary>Guards update.xml against the update checks writing it at the same time.</summary>
        public static ReaderWriterLock _readerWriterLock_updateXml = new ReaderWriterLock();

        /// <summary>The union of the screens' working areas (GetAllWorkingArea).</summary>
        public static double workingArea_left = 0;
        public static double workingArea_top = 0;
        public static double workingArea_right = 0;
        public static double workingArea_bottom = 0;

        /// <summary>Reads the session type the launcher runs in.</summary>
        public static void GetSessionType()
        {
            SessionType = Func.GetAppGlobalPermanentData("SessionType", "");
        }

        #region INI files (the profile-file reader of TCoreAPI)
        public static string ReadValue(string section, string key, string filePath, string defaultValue = "")
        {
            return TCoreAPI.Util.ReadValue(section, key, filePath, defaultValue);
        }

        public static string ReadString(string section, string key, string defaultValue, string filePath)
        {
            return TCoreAPI.Util.ReadString(section, key, defaultValue, filePath);
        }

        public static bool WriteString(string section, string key, string value, string filePath, string encoding = "utf-8")
        {
            return TCoreAPI.Util.WriteString(section, key, value, filePath, encoding);
        }

        public static string[] ReadSections(string filePath)
        {
            return TCoreAPI.Util.ReadSections(filePath);
        }

        public static string[] ReadKeys(string section, string filePath)
        {
            return TCoreAPI.Util.ReadKeys(section, filePath);
        }

        public static string[] ReadKeyValuePairs(string section, string filePath)
        {
            return TCoreAPI.Util.ReadKeyValuePairs(section, filePath);
        }
        #endregion

        #region update.xml
        /// <summary>The property list of update.xml (UpdateXmlFile).</summary>
        public static I4Framework.Serializable.Property<string, string> ReadUpdateXml()
        {
            return UpdateXmlFile.Read(Prop.AppRootPath, cryptoKey);
        }

        /// <summary>Writes the property list back to update.xml (UpdateXmlFile).</summary>
        public static void WriteUpdateXml(Dictionary<string, string> values)
        {
            UpdateXmlFile.Write(Prop.AppRootPath, values, cryptoKey);
        }

        /// <summary>
        /// Starts update.xml afresh with the defaults the system update check fills in: the keys
        /// named after the system (TCSystemName) and every version 0.0.0.0.
        /// </summary>
        public static void CreateUpdateXml()
        {
            string system = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
            Dictionary<string, string> values = new Dictionary<string, string>
            {
                { "UpdateManagerKey", "UpdateManager2" }, { "UpdateManagerCurrVer", "0.0.0.0" }, { "UpdateManagerNewVer", "0.0.0.0" },
                { "TCoreKey", system + ".TCoreRelease" }, { "TCoreCurrVer", "0.0.0.0" }, { "TCoreNewVer", "0.0.0.0" },
                { "AppManagerKey", system }, { "AppManagerCurrVer", "0.0.0.0" }, { "AppManagerNewVer", "0.0.0.0" },
                { "PermanentDataCurrVer", "0.0.0.0" }, { "PermanentDataNewVer", "0.0.0.0" },
                { "FilesCurrVer", "" }, { "FilesNewVer", "" },
            };
            WriteUpdateXml(values);
        }

        /// <summary>Tells the launcher's menu how many system parts wait for an update.</summary>
        public static void ShowUpdateButtonToolTip()
        {
            Func.SendMessage(null, MessageType.COMMAND, null, "UpdateAppCountText");
        }

        /// <summary>How often (ms) the system update check runs: the SystemUpdateTimer setting in minutes, 30 by default.</summary>
        public static int GetSystemUpdateTimerTime()
        {
            int minutes;
            if (!int.TryParse(Func.GetAppGlobalPermanentData("SystemUpdateTimer", "30"), out minutes) || minutes <= 0)
            {
                minutes = 30;
            }
            return minutes * 60 * 1000;
        }
        #endregion

        #region screens and windows
        /// <summary>Records the union of every screen's working area (in device-independent units).</summary>
        public static void GetAllWorkingArea()
        {
            workingArea_left = SystemParameters.VirtualScreenLeft;
            workingArea_top = SystemParameters.VirtualScreenTop;
            workingArea_right = SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth;
            workingArea_bottom = SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight;
        }

        /// <summary>Centres a window on the screen the launcher's main window is on.</summary>
        public static void ShowWindowInCurrentScreen(Window window)
        {
            try
            {
                if (window == null)
                {
                    return;
                }
                System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Cursor.Position);
                Window main = Application.Current?.MainWindow;
                if (main != null && main.IsLoaded && main.Visibility == Visibility.Visible)
                {
                    screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(main).Handle);
                }
                double scaleX = 1, scaleY = 1;
                PresentationSource source = PresentationSource.FromVisual(window) ?? (main != null ? PresentationSource.FromVisual(main) : null);
                if (source != null && source.CompositionTarget != null)
                {
                    scaleX = source.CompositionTarget.TransformFromDevice.M11;
                    scaleY = source.CompositionTarget.TransformFromDevice.M22;
                }
                System.Drawing.Rectangle area = screen.WorkingArea;
                double width = window.ActualWidth > 0 ? window.ActualWidth : window.Width;
                double height = window.ActualHeight > 0 ? window.ActualHeight : window.Height;
                window.Left = area.Left * scaleX + (area.Width * scaleX - width) / 2;
                window.Top = area.Top * scaleY + (area.Height * scaleY - height) / 2;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region system settings
        /// <summary>
        /// Whether the user is an administrator: with currentRole the running token must hold the
        /// role (elevated); without it membership of the Administrators group is enough.
        /// </summary>
        public static bool IsCurrentUserAdmin(bool currentRole)
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            if (new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator))
            {
                return true;
            }
            return !currentRole && identity.Groups != null && identity.Groups.Any(g => g.Value == "S-1-5-32-544");
        }

        /// <summary>Reads the installed .NET Framework 4.x release and version.</summary>
        public static void GetNETVersionFromRegistry()
        {
            try
            {
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
                {
                    if (key != null)
                    {
                        netRelease = (key.GetValue("Release") ?? "").ToString();
                        netVersion = (key.GetValue("Version") ?? "").ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Lets the embedded web browser of this program use the IE 11 engine.</summary>
        public static void SetIEVersion()
        {
            try
            {
                string exe = Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
                {
                    key.SetValue(exe, 11001, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Lets web requests use TLS 1.1 and 1.2.</summary>
        public static void SetTLS()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        /// <summary>Keeps MD5 (the launcher's hashes) usable when the system enforces FIPS.</summary>
        public static void SetFIPS()
        {
            AppContext.SetSwitch("Switch.System.Security.Cryptography.UseLegacyFipsThrow", false);
        }
        #endregion

        #region data
        /// <summary>The value without trailing zeros (1.500 gives 1.5).</summary>
        public static decimal Normalize(decimal value)
        {
            return value / 1.000000000000000000000000000000000m;
        }

        /// <summary>The text of a server reply: gzip-packed replies are unpacked, the text is UTF-8.</summary>
        public static string UnpackData(byte[] data)
        {
            if (data != null && data.Length > 2 && data[0] == 0x1f && data[1] == 0x8b)
            {
                using (GZipStream gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            return data == null ? "" : Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Packs a folder into targetDir\name.7z with the program's 7-Zip when it is installed,
        /// otherwise into targetDir\name.zip.
        /// </summary>
        public static void PackFiles(string sourceDir, string targetDir, string name)
        {
            string exe7z = Prop.AppRootPath + "7z\\7z.exe";
            if (File.Exists(exe7z))
            {
                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(exe7z,
                    "a \"" + Path.Combine(targetDir, name + ".7z") + "\" \"" + sourceDir.TrimEnd('\\') + "\\*\" -y")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(info))
                {
                    process.WaitForExit();
                }
                return;
            }
            string zip = Path.Combine(targetDir, name + ".zip");
            if (File.Exists(zip))
            {
                File.Delete(zip);
            }
            ZipFile.CreateFromDirectory(sourceDir, zip);
        }

        /// <summary>Mails a report through the mail server the MailServer setting names.</summary>
        public static void Mail_Send(string from, string[] to, string subject, string body, bool isBodyHtml, string[] attachments, bool enableSsl)
        {
            using (MailMessage message = new MailMessage())
            {
                message.From = new MailAddress(from);
                foreach (string address in to)
                {
                    message.To.Add(address);
                }
                message.Subject = subject;
                message.Body = body;
                message.IsBodyHtml = isBodyHtml;
                foreach (string file in attachments ?? new string[0])
                {
                    if (File.Exists(file))
                    {
                        message.Attachments.Add(new Attachment(file));
                    }
                }
                int port;
                int.TryParse(Func.GetAppGlobalPermanentData("MailPort", "25"), out port);
                using (SmtpClient client = new SmtpClient(Func.GetAppGlobalPermanentData("MailServer", ""), port))
                {
                    client.EnableSsl = enableSsl;
                    client.Send(message);
                }
            }
        }

        /// <summary>
        /// The two legs of a spread symbol ("A^B"): F2/O2 legs are read as F/O and the second leg
        /// shares the first leg's first three parts; a TC.FO spread pairs a future with an option.
        /// Legs already filled are left as they are.
        /// </summary>
        public static void GetSymbolAB(string symbol, ref string symbolA, ref string symbolB)
        {
            try
            {
                if (symbol.IndexOf("^") > 0 && symbolA == "" && symbolB == "")
                {
                    string[] legs = symbol.Split('^');
                    if (legs[0].StartsWith("TC.FO."))
                    {
                        bool option = legs[0].Contains(".C.") || legs[0].Contains(".P.");
                        symbolA = legs[0].Replace("TC.FO", option ? "TC.O" : "TC.F");
                        symbolB = (option ? "TC.F." : "TC.O.") + symbolA.Split('.')[2] + "." + legs[1];
                    }
                    else
                    {
                        symbolA = legs[0].Replace("TC.F2", "TC.F").Replace("TC.O2", "TC.O");
                        string[] parts = symbolA.Split('.');
                        symbolB = parts[0] + "." + parts[1] + "." + parts[2] + "." + legs[1];
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static string ProductNameFile => Prop.AppRootPath + "Users\\ProductName.ini";

        /// <summary>Loads the product display names saved before.</summary>
        public static void ReadProductKeyName()
        {
            foreach (string pair in ReadKeyValuePairs("ProductName", ProductNameFile))
            {
                int at = pair.IndexOf('=');
                if (at > 0)
                {
                    dict_product_name[pair.Substring(0, at)] = pair.Substring(at + 1);
                }
            }
        }

        /// <summary>Records a product's display name and saves every known name.</summary>
        public static void SaveProductName(string productKey, string productName)
        {
            if (!string.IsNullOrEmpty(productKey))
            {
                dict_product_name[productKey] = productName;
            }
            foreach (KeyValuePair<string, string> pair in dict_product_name.ToList())
            {
                WriteString("ProductName", pair.Key, pair.Value, ProductNameFile);
            }
        }
        #endregion
    }
}
