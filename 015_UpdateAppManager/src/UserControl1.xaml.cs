/*
 * Applies a staged update to an installed application from one WPF control. The constructor reads
 * update.xml and ends the process unless NeedUpdate is "1". If the file's first line lacks
 * "<root>", it is decrypted through a native AES library before reading. Once the control has
 * loaded, a background thread runs DoUpdate, which applies the TCore, permanent-data,
 * parameter-file and AppManager packages in that order. Each package comes from a
 * "<key>.<newver>.zip" in the Update folder and is extracted by 7z.exe. DoUpdate records each new
 * version in the same XML document, resets NeedUpdate to 0, then starts the main program or shows
 * a failure message, depending on the shared copyFileFlag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;

using Microsoft.Win32;

using I4Framework;
using LogStatus = I4Framework.Define.LogStatus;

namespace UpdateAppManager
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Shared success flag for copying and bookkeeping: 1 means no failure has been recorded.
        /// CopyTo, WriteINISetting, a missing TCore INI and a failed final update.xml save set it
        /// to 0. Each stage sets it back to 1 just before its own copy or extraction. The value
        /// DoUpdate reads at the end therefore reflects only failures since the last reset, plus
        /// the final save.
        /// </summary>
        private static int copyFileFlag = 1;

        /// <summary>
        /// Evaluated once, when the type is initialised: true when the current Windows identity is
        /// in the built-in Administrators role. It decides whether the TCore path is written to
        /// HKEY_LOCAL_MACHINE during the permanent-data merge, and whether the "runas" verb is set
        /// on the processes this class starts.
        /// </summary>
        public static bool IsInRole_Administrator = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        /// <summary>
        /// Login details taken from the second command-line argument in UserControl_Loaded.
        /// extern_login becomes true, and extern_args keeps the whole unsplit argument, only when
        /// both the id part and the password part are non-empty. extern_args is later handed
        /// unchanged to the main program when no layout list applies.
        /// </summary>
        public static bool extern_login = false;
        public static string extern_id = "";
        public static string extern_pwd = "";
        public static string extern_broker = "";
        public static string extern_account = "";
        public static string extern_args = "";

        /// <summary>
        /// Text encoding named by the AppBinaryEncoding application property, UTF-8 when the
        /// property is unset. It is passed to every UnZip call.
        /// </summary>
        System.Text.Encoding encoding;

        /// <summary>
        /// Full path of update.xml and of its decrypted working copy. The working copy exists only
        /// while an encrypted update.xml is being processed. Its presence is what tells each stage
        /// to save into the copy instead of into update.xml itself.
        /// </summary>
        string updateInfoFileName = "";
        string updateInfoFileName_decrypt = "";
        /// <summary>
        /// Set to 1 by process7z_ErrorDataReceived as soon as 7z.exe writes any non-blank line to
        /// standard error. UnZip clears it before extracting, clears it again before its single
        /// retry, and returns false if it is 1 at the end.
        /// </summary>
        int error_flag;

        /// <summary>
        /// Key passed to AesEncryptFile and AesDecryptFile. It is the 32-character lowercase hex
        /// MD5 digest of a fixed string, computed once at type initialisation through
        /// CreateMD5Hash.
        /// </summary>
        private static string cryptoKey = CreateMD5Hash("CRYPTO_KEY_PLACEHOLDER");

        /// <summary>
        /// Progress counters used by CopyTo. total_file_count is the number of files found under
        /// unzipDir before a copy. current_file_count goes up by one for every file CopyTo visits,
        /// filtered ones included, and is mirrored into myClass.Current so the bar advances.
        /// </summary>
        double total_file_count;
        double current_file_count;

        /// <summary>
        /// Package keys and versions read from update.xml in the constructor. The permanent-data
        /// and files keys are AppManagerKey with ".PermanentData" or ".Files" appended, so both
        /// stay empty when AppManagerKey is missing. A stage does its work only when its key and
        /// new version are set, its zip exists, the current and new versions differ and the zip is
        /// not empty.
        /// </summary>
        private string app_manager_key = "";
        private string app_manager_curr_ver = "";
        private string app_manager_new_ver = "";

        private string permanent_data_key = "";
        private string permanent_data_curr_ver = "";
        private string permanent_data_new_ver = "";

        private string files_key = "";
        private string files_curr_ver = "";
        private string files_new_ver = "";

        private string tcore_key = "";
        private string tcore_curr_ver = "";
        private string tcore_new_ver = "";

        /// <summary>
        /// rootDir is the install root from Prop.AppRootPath. Names are appended to it with plain
        /// concatenation, so it is expected to end with a path separator. updateDir holds the
        /// downloaded zip files. unzipDir is the scratch folder that only the permanent-data and
        /// files stages extract into.
        /// </summary>
        private string rootDir = "";
        private string updateDir = "";
        private string unzipDir = "";

        /// <summary>
        /// Display name for the AppManager stage, taken from update.xml. When it is empty, the
        /// localized resource k001 is shown in its place.
        /// </summary>
        string app_manager_name = "";

        /// <summary>
        /// Release notes for each section of UpdateInfo.txt. The matching text becomes the tooltip
        /// of image_updateInfo while the TCore or AppManager stage runs. The image is collapsed
        /// when that text is empty.
        /// </summary>
        string UpdateInfoAppManager = "";
        string UpdateInfoTCore = "";
        /// <summary>
        /// Paths taken from 7z.exe's standard error during one extraction. UnZip moves these files
        /// aside and then extracts the whole archive a second time.
        /// </summary>
        private List<string> list_error_file = new List<string>();

        /// <summary>
        /// View model set as the DataContext. The worker thread writes the package name, version,
        /// message and progress numbers into it, and the window reads them through bindings.
        /// </summary>
        public MyClass myClass = new MyClass();

        /// <summary>
        /// Last non-blank trimmed line of SessionType.ini. The value "SIM" makes UpdateTCore append
        /// "_SIM" to the system name it writes, and adds the SIM text to the desktop shortcut name.
        /// </summary>
        private string SessionType = "";

        public UserControl1()
        {
            InitializeComponent();

            try
            {
                string file_sessionType = Prop.AppRootPath + "SessionType.ini";
                if (File.Exists(file_sessionType))
                {
                    // Each non-blank line overwrites SessionType, so a file holding "LIVE" and
                    // then "SIM" yields "SIM". Read errors are swallowed and leave SessionType
                    // empty.
                    string[] lines = File.ReadAllLines(file_sessionType);
                    foreach (string line in lines)
                    {
                        if (line.Trim() != "")
                        {
                            SessionType = line.Trim();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // --------------------------------------------------------
            // 設定配色
            // --------------------------------------------------------
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                // Dark theme: a square 1-pixel border, a dark background and light text. Any other
                // AppExtendedResources value keeps the colours defined in the XAML.
                border.BorderThickness = new Thickness(1);
                border.CornerRadius = new CornerRadius(0);

                border.BorderBrush = new BrushConverter().ConvertFromString("#575757") as Brush;
                border.Background = new BrushConverter().ConvertFromString("#2D2D30") as Brush;
                text_appname.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                text_version.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                text_info.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                text_precent.Foreground = new BrushConverter().ConvertFromString("#FFFFFF") as Brush;
            }

            // --------------------------------------------------------
            // 設定UpdateAppManager長條
            // --------------------------------------------------------
            if (Func.GetAppGlobalPermanentData("VersionType", "", false) == "TW")
            {
                // With VersionType "TW", the progress bar is made 17 pixels high and the
                // percentage text bound to PercentString is shown.
                progress.Height = 17;
                text_precent.Visibility = Visibility.Visible;
            }

            // The bindings read myClass, so the values assigned below appear in the window as soon
            // as it is drawn.
            this.DataContext = myClass;

            myClass.Current = 0;
            myClass.Total = 100;
            myClass.Name = "";
            myClass.Version = "";
            myClass.Message = "";

            // The first message is the unzip text. Stages switch it to the copying text once
            // extraction is done.
            myClass.Message = Func.GetResource("UpdateAppManager.k011", "Unziping files. Please wait...").ToString();

            // The encoding is looked up by name from the application property, falling back to the
            // "UTF-8" name when the property is absent.
            encoding = System.Text.Encoding.GetEncoding(Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString());

            btn_ok.Click += btn_ok_Click;

            rootDir = Prop.AppRootPath;
            updateDir = Prop.AppRootPath + @"Update";
            unzipDir = Prop.AppRootPath + @"Update\Unzip";

            // Defaults to "0", so an update.xml without a NeedUpdate entry ends the process
            // further down.
            string needUpdate = "0";

            // update.xml lives in the install root. The _decrypt name is only ever used as a
            // temporary plain-text copy.
            updateInfoFileName = rootDir + "update.xml";
            updateInfoFileName_decrypt = rootDir + "update_decrypt.xml";

            // Without update.xml there is nothing to apply, and the else branch exits the process
            // before the window is shown.
            if (File.Exists(updateInfoFileName))
            {
                // ReadUpdateXml returns the key/value pairs. Each field below is set only when its
                // key is present and otherwise stays empty.
                I4Framework.Serializable.Property<string, string> keyValue_list = ReadUpdateXml();

                if (keyValue_list.ContainsKey("AppManagerKey"))
                {
                    app_manager_key = keyValue_list["AppManagerKey"];
                    // Derived keys: AppManagerKey "X" gives "X.PermanentData" and "X.Files". The
                    // stages then look for zip names such as "X.Files.<ver>.zip".
                    permanent_data_key = app_manager_key + ".PermanentData";
                    files_key = app_manager_key + ".Files";
                }
                if (keyValue_list.ContainsKey("AppManagerCurrVer"))
                {
                    app_manager_curr_ver = keyValue_list["AppManagerCurrVer"];
                }
                if (keyValue_list.ContainsKey("AppManagerNewVer"))
                {
                    app_manager_new_ver = keyValue_list["AppManagerNewVer"];
                }
                if (keyValue_list.ContainsKey("PermanentDataCurrVer"))
                {
                    permanent_data_curr_ver = keyValue_list["PermanentDataCurrVer"];
                }
                if (keyValue_list.ContainsKey("PermanentDataNewVer"))
                {
                    permanent_data_new_ver = keyValue_list["PermanentDataNewVer"];
                }
                if (keyValue_list.ContainsKey("FilesCurrVer"))
                {
                    files_curr_ver = keyValue_list["FilesCurrVer"];
                }
                if (keyValue_list.ContainsKey("FilesNewVer"))
                {
                    files_new_ver = keyValue_list["FilesNewVer"];
                }
                if (keyValue_list.ContainsKey("TCoreKey"))
                {
                    tcore_key = keyValue_list["TCoreKey"];
                }
                if (keyValue_list.ContainsKey("TCoreCurrVer"))
                {
                    tcore_curr_ver = keyValue_list["TCoreCurrVer"];
                }
                if (keyValue_list.ContainsKey("TCoreNewVer"))
                {
                    tcore_new_ver = keyValue_list["TCoreNewVer"];
                }
                // NeedUpdate is compared later as the exact string "1"; values such as " 1" or
                // "true" count as no update.
                if (keyValue_list.ContainsKey("NeedUpdate"))
                {
                    needUpdate = keyValue_list["NeedUpdate"];
                }
                if (keyValue_list.ContainsKey("AppManagerName"))
                {
                    app_manager_name = keyValue_list["AppManagerName"];
                }

                // Every parsed value except AppManagerName is written to the debug log, which
                // helps trace why a stage was skipped.
                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "AppManagerKey = " + app_manager_key });
                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "AppManagerCurrVer = " + app_manager_curr_ver });
                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "AppManagerNewVer = " + app_manager_new_ver });
                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "PermanentDataCurrVer = " + permanent_data_curr_ver });
                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "PermanentDataNewVer = " + permanent_data_new_ver });
                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "FilesCurrVer = " + files_curr_ver });
                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "FilesNewVer = " + files_new_ver });
                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "TCoreKey = " + tcore_key });
                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "TCoreCurrVer = " + tcore_curr_ver });
                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "TCoreNewVer = " + tcore_new_ver });
                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "NeedUpdate = " + needUpdate });

                try
                {
                    // Lines after an exact "[AppManager]" line go to UpdateInfoAppManager, and
                    // lines after "[TCore]" go to UpdateInfoTCore, joined with newlines. Lines
                    // before either header are dropped. For example, "[TCore]", "note A", "note B"
                    // makes the TCore text "note A" and "note B" on two lines.
                    string updateInfoFile = Prop.AppRootPath + @"UpdateInfo.txt";
                    if (File.Exists(updateInfoFile))
                    {
                        using (var reader = new StreamReader(updateInfoFile))
                        {
                            string line;
                            int section = 0;
                            while ((line = reader.ReadLine()) != null)
                            {
                                // Headers must match exactly, with no trimming. A header line with
                                // trailing spaces is treated as content of the current section.
                                if (line == @"[AppManager]")
                                {
                                    section = 1;
                                }
                                else if (line == @"[TCore]")
                                {
                                    section = 2;
                                }
                                else if (section == 1)
                                {
                                    // The newline is added only between lines, so the text never
                                    // starts with an empty line.
                                    if (UpdateInfoAppManager.Length > 0)
                                    {
                                        UpdateInfoAppManager += Environment.NewLine;
                                    }
                                    UpdateInfoAppManager += line;
                                }
                                else if (section == 2)
                                {
                                    if (UpdateInfoTCore.Length > 0)
                                    {
                                        UpdateInfoTCore += Environment.NewLine;
                                    }
                                    UpdateInfoTCore += line;
                                }
                            }
                        }
                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "UpdateInfoAppManager = " + UpdateInfoAppManager });
                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "UpdateInfoTCore = " + UpdateInfoTCore });
                    }
                }
                catch (Exception ex)
                {
                    // On any read error both texts are cleared, so a partly read file never shows
                    // notes.
                    UpdateInfoAppManager = "";
                    UpdateInfoTCore = "";
                    Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }

                // 不需要更新系統，直接結束
                if (needUpdate != "1")
                {
                    // Environment.Exit ends the whole process from inside the constructor, so the
                    // window never appears when no update is pending.
                    Environment.Exit(0);
                    return;
                }
            }
            else
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Deletes the paths listed in RemoveFileList.txt at the install root, one path per line,
        /// each relative to rootDir. Blank lines and lines holding only "\" or "/" are skipped, so
        /// those lines cannot resolve to the root itself. A folder is removed through
        /// DeleteDirectory and a file with File.Delete; a path matching neither is ignored. A
        /// failure on one line is logged and the loop moves on. UpdateFiles calls this whenever it
        /// has a files key and a new version.
        /// </summary>
        private void DeleteFilesRemoveFiles()
        {
            try
            {
                string RemoveFileList = rootDir + @"RemoveFileList.txt";
                if (File.Exists(RemoveFileList))
                {
                    StreamReader sr = new StreamReader(RemoveFileList);
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        try
                        {
                            if (line.Trim() == "" || line.Trim() == @"\" || line.Trim() == @"/")
                            {
                                continue;
                            }
                            // The untrimmed line is appended to rootDir. For example, rootDir
                            // "D:\App\" and the line "Plugins\Old" give "D:\App\Plugins\Old".
                            string target = rootDir + line;
                            if (Directory.Exists(target))
                            {
                                DeleteDirectory(target);
                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[DeleteAPPMRemoveFiles] delete " + target });
                            }
                            else if (File.Exists(target))
                            {
                                File.Delete(target);
                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[DeleteAPPMRemoveFiles] delete " + target });
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        /// <summary>
        /// Same deletion pass as DeleteFilesRemoveFiles, but reading RemoveFileListAPPM.txt.
        /// UpdateAppManager calls it after its own stage and before AdditionalProcess, whenever it
        /// has a key and a new version.
        /// </summary>
        private void DeleteAPPMRemoveFiles()
        {
            try
            {
                string RemoveFileList = rootDir + @"RemoveFileListAPPM.txt";
                if (File.Exists(RemoveFileList))
                {
                    StreamReader sr = new StreamReader(RemoveFileList);
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        try
                        {
                            if (line.Trim() == "" || line.Trim() == @"\" || line.Trim() == @"/")
                            {
                                continue;
                            }
                            string target = rootDir + line;
                            if (Directory.Exists(target))
                            {
                                DeleteDirectory(target);
                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[DeleteAPPMRemoveFiles] delete " + target });
                            }
                            else if (File.Exists(target))
                            {
                                File.Delete(target);
                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[DeleteAPPMRemoveFiles] delete " + target });
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same deletion pass, but both the list and every listed path are relative to the
        /// TCoreRelease folder. The list is read after the TCore stage has extracted its package,
        /// so whichever list file exists at that point is the one used.
        /// </summary>
        private void DeleteTCoreRemoveFiles()
        {
            try
            {
                string RemoveFileList = rootDir + @"TCoreRelease\RemoveFileList.txt";
                if (File.Exists(RemoveFileList))
                {
                    StreamReader sr = new StreamReader(RemoveFileList);
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        try
                        {
                            if (line.Trim() == "" || line.Trim() == @"\" || line.Trim() == @"/")
                            {
                                continue;
                            }
                            // For example, the line "Old.dll" resolves to rootDir +
                            // "TCoreRelease\Old.dll".
                            string target = rootDir + @"TCoreRelease\" + line;
                            if (Directory.Exists(target))
                            {
                                DeleteDirectory(target);
                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[DeleteTCoreRemoveFiles] delete " + target });
                            }
                            else if (File.Exists(target))
                            {
                                File.Delete(target);
                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[DeleteTCoreRemoveFiles] delete " + target });
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The OK button becomes visible only in the two failure layouts set by DoUpdate, and it
        /// ends the process.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Runs on the UI thread once the control has loaded. It sets the window icon and title,
        /// parses the login arguments, then starts the update on a background thread so the window
        /// can keep redrawing progress. Errors in the setup part are logged, and the update still
        /// starts.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The current culture's AppLogo.ico is copied into the UpdateAppManager folder,
                // overwriting any earlier copy, so that the pack URI relative to the application's
                // site of origin can load it.
                string imageFileName_source = Prop.AppRootPath + Prop.AppCulture + @"\Dictionaries\Images\AppLogo.ico";
                string imageFileName_dest = Prop.AppRootPath + @"UpdateAppManager\AppLogo.ico";

                File.Copy(imageFileName_source, imageFileName_dest, true);

                Uri uri = new Uri(@"pack://siteoforigin:,,,/UpdateAppManager\AppLogo.ico", UriKind.RelativeOrAbsolute);
                Application.Current.MainWindow.Icon = BitmapFrame.Create(uri);

                // When a first argument exists it becomes the window title, with each "[]"
                // replaced by a space; "System[]Update" shows "System Update". Otherwise the
                // localized k09 text is used.
                string[] args = Environment.GetCommandLineArgs();
                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "start args count = " + args.Length });
                if(args.Length > 1)
                {
                    Application.Current.MainWindow.Title = args[1].Replace("[]", " ");
                }
                else
                {
                    Application.Current.MainWindow.Title = Func.GetResource("UpdateAppManager.k09", "System Update").ToString();
                }

                // The second entry is split into login parts only when Prop.CommandLineArguments
                // has exactly two entries. "[,]" becomes a space and the result is split on
                // spaces, so "id[,]pw[,]broker[,]acct" yields the id, password, broker and
                // account. Fewer than two parts leaves every extern field untouched, and parts
                // beyond the fourth are ignored.
                if(Prop.CommandLineArguments.Length == 2)
                {
                    string[] args_sp = Prop.CommandLineArguments[1].Replace("[,]"," ").Split( ' ' );
                    if(args_sp.Length >= 2)
                    {
                        extern_id = args_sp[0];
                        extern_pwd = args_sp[1];
                        if(args_sp.Length >= 3)
                        {
                            extern_broker = args_sp[2];
                        }
                        if(args_sp.Length >= 4)
                        {
                            extern_account = args_sp[3];
                        }
                        if(extern_id != "" && extern_pwd != "")
                        {
                            extern_login = true;
                            extern_args = Prop.CommandLineArguments[1];
                        }
                    }
                }

                // The header logo reuses the icon just loaded. If any earlier step threw, this
                // line is skipped and the logo stays as defined in the XAML.
                image_logo.Source = Application.Current.MainWindow.Icon;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            // DoUpdate runs on a new MTA thread, and anything it lets escape is logged here. It
            // changes controls only through Dispatcher.BeginInvoke. The MyClass property changes
            // it makes reach the window through the WPF bindings.
            Thread thread = new Thread(() =>
            {
                try
                {
                    DoUpdate();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
                return;
            });
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
        }

        /// <summary>
        /// Drives the whole update on the worker thread. It loads update.xml into one XmlDocument,
        /// through the decrypted copy when the file is encrypted, and empties WaitForDelete. The
        /// four stages then run on that same document and node list, so each can record its new
        /// version. Next it refreshes the desktop shortcut, sets NeedUpdate to 0 and writes the
        /// file back, encrypting it again if needed. Finally it starts the main program and kills
        /// its own process, or shows a failure message with an OK button.
        /// </summary>
        private void DoUpdate()
        {
            try
            {
                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "DoUpdate()" });
                
                XmlDocument doc = new XmlDocument();

                // Only the first line is tested. If it contains "<root>" after trimming and
                // lower-casing, the file is plain XML. Otherwise it is decrypted into
                // update_decrypt.xml, and that copy exists for the rest of the run.
                if (File.ReadLines(updateInfoFileName).ToList()[0].Trim().ToLower().Contains("<root>"))
                {
                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, null, new string[] { "[DoUpdate] update.xml is decrypt file" });
                    doc.Load(updateInfoFileName);
                }
                else
                {
                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, null, new string[] { "[DoUpdate] update.xml is encrypt file" });
                    AesDecryptFile(updateInfoFileName, updateInfoFileName_decrypt, cryptoKey);
                    doc.Load(updateInfoFileName_decrypt);
                }
                // "//property" selects every property element anywhere in the document. The stages
                // change these same node objects, so their edits are part of doc whenever doc is
                // saved.
                XmlNodeList nodelist = doc.SelectNodes("//property");
                // WaitForDelete holds files that UnZip moved aside in an earlier run. It is
                // cleared here, before any new extraction can add to it.
                string tempDir = Prop.AppRootPath + @"WaitForDelete\";

                if (Directory.Exists(tempDir))
                {
                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "delete WaitForDelete" });
                    DeleteDirectory(tempDir);
                }

                // The stages run in this order: TCore, permanent data, files, then AppManager.
                // DeleteZipFile matches by substring, and the permanent-data and files keys begin
                // with the AppManager key. Any zip cleanup in the AppManager stage therefore also
                // matches their zip files.
                UpdateTCore(doc, nodelist);
                UpdatePermanentData(doc, nodelist);
                UpdateFiles(doc, nodelist);
                UpdateAppManager(doc, nodelist);
                // Writes every running process with its executable path to the debug log once the
                // stages are done.
                LogAllExe();

                // The shortcut is refreshed after the stages, so it reads the file description of
                // the program version just installed.
                CreateAPPMShortCut();

                //更新update.xml檔 把 NeedUpdate 值設回 0
                try
                {
                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "更新update.xml (NeedUpdate=0)" });
                    // On each property element, attribute 0 is the key and attribute 1 the value.
                    // Setting NeedUpdate to "0" makes the constructor exit straight away on the
                    // next start.
                    foreach (XmlNode item in nodelist)
                    {
                        XmlAttributeCollection xac = item.Attributes;
                        if (xac[0].Value == "NeedUpdate")
                        {
                            xac[1].Value = "0";
                        }
                    }

                    // If the decrypted working copy exists, update.xml was encrypted. In that case
                    // the edited document is saved to the copy, encrypted back over update.xml,
                    // and the copy is deleted. Otherwise the plain update.xml is overwritten.
                    if (File.Exists(updateInfoFileName_decrypt))
                    {
                        doc.Save(updateInfoFileName_decrypt);
                        AesEncryptFile(updateInfoFileName_decrypt, updateInfoFileName, cryptoKey);
                        File.Delete(updateInfoFileName_decrypt);
                    }
                    else
                    {
                        doc.Save(updateInfoFileName);
                    }
                    
                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "更新update.xml 完成" });
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    // A failed save marks the run as failed, so the main program is not started
                    // and the k05 failure message is shown instead.
                    copyFileFlag = 0;
                    Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { "set copyFileFlag=0" });
                }

                Thread.Sleep(2000);

                // 開啟AppManager
                if (copyFileFlag == 1)
                {
                    List<string> layoutList = new List<string>();

                    try
                    {
                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "取得DefaultLayout" });

                        // Unless NewAppManager is "2", the DefaultLayout name selects
                        // AppLayout_<name>.txt, and the first comma-separated field of each line
                        // is collected. The lines "Chart,1,2" and "Quote" give the list Chart,
                        // Quote, which is later passed as "run Chart,Quote".
                        if (Func.GetAppGlobalPermanentData("NewAppManager", "0", false).ToString() != "2")
                        {
                            string layoutName = Func.GetAppGlobalPermanentData("DefaultLayout", "", false).ToString();
                            if (layoutName != "")
                            {
                                string layoutFile = "";
                                layoutFile = Prop.AppRootPath + "AppLayout_" + layoutName + ".txt";

                                if (File.Exists(layoutFile))
                                {
                                    StreamReader sr = new StreamReader(layoutFile);
                                    string line;
                                    while ((line = sr.ReadLine()) != null)
                                    {
                                        string[] temp = line.Split(',');
                                        string processName = temp[0];
                                        layoutList.Add(processName);
                                    }
                                    sr.Close();
                                }
                            }
                        }
                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "取得DefaultLayout 完成" });
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }

                    // Choosing the program to start. With FinalExeName set, the first listed name
                    // that exists under rootDir wins. With it empty, the fixed names are checked
                    // in order and each existing one replaces the previous, so the last existing
                    // name wins. AppManager.exe is the starting value even when it is absent.
                    string app_manager_exe = "";
                    string finalExeName = Prop.FinalExeName;
                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "取得 FinalExeName=" + finalExeName });
                    // For example, FinalExeName "A.exe,B.exe" with only B.exe present selects
                    // rootDir + "B.exe". If none of the listed names exists, the choice stays
                    // empty.
                    if (finalExeName != "")
                    {
                        string[] exeNames = finalExeName.Split(',');
                        for (int i=0;i<exeNames.Length;i++)
                        {
                            if (File.Exists(rootDir + exeNames[i]))
                            {
                                app_manager_exe = rootDir + exeNames[i];
                                break;
                            }
                        }
                    }
                    else
                    {
                        app_manager_exe = rootDir + "AppManager.exe";
                        if (File.Exists(rootDir + "AlgoStars.exe"))
                        {
                            app_manager_exe = rootDir + "AlgoStars.exe";
                        }
                        if (File.Exists(rootDir + "MCTrader.exe"))
                        {
                            app_manager_exe = rootDir + "MCTrader.exe";
                        }
                        if (File.Exists(rootDir + "JALRELOR.exe"))
                        {
                            app_manager_exe = rootDir + "JALRELOR.exe";
                        }
                        if (File.Exists(rootDir + "AlgoMaster.exe"))
                        {
                            app_manager_exe = rootDir + "AlgoMaster.exe";
                        }
                    }

                    // For two of the fixed candidate names, Launcher.exe in rootDir is started
                    // instead whenever it exists.
                    if (app_manager_exe.Contains("MCTrader.exe") && File.Exists(rootDir + "Launcher.exe"))
                    {
                        app_manager_exe = rootDir + "Launcher.exe";
                    }
                    if (app_manager_exe.Contains("JALRELOR.exe") && File.Exists(rootDir + "Launcher.exe"))
                    {
                        app_manager_exe = rootDir + "Launcher.exe";
                    }
                    
                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "執行AppManager app_manager_exe=" + app_manager_exe });
                    // An empty choice or a missing file switches the window to the error layout on
                    // the UI thread. In the k10 text, [path] is replaced by the chosen path and
                    // literal "\n" sequences become line breaks. The process then stays open until
                    // OK is pressed.
                    if (app_manager_exe == "" || !File.Exists(app_manager_exe))
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                stackPanel.Margin = new Thickness(0, 28, 0, 0);
                                stackPanel_buttons.Visibility = Visibility.Visible;
                                viewBox.Visibility = Visibility.Collapsed;
                                viewBox2.Margin = new Thickness(2, 20, 2, 0);
                                myClass.Name = "";
                                myClass.Version = "";
                                progress.Visibility = Visibility.Collapsed;
                                myClass.Message = Func.GetResource("UpdateAppManager.k10", "AppManager execute fail!\n[path] not exist!").ToString().Replace("\\n", "\r\n").Replace("[path]", app_manager_exe);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                            return;
                        }));
                    }
                    else
                    {
                        try
                        {
                            // The program starts in its own folder with no window. A non-empty
                            // layout list takes precedence over the external login arguments; with
                            // neither, it starts without arguments.
                            ProcessStartInfo startInfo = new ProcessStartInfo(app_manager_exe);
                            FileInfo fi = new FileInfo(app_manager_exe);
                            startInfo.WorkingDirectory = fi.DirectoryName;
                            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            startInfo.UseShellExecute = false;
                            startInfo.CreateNoWindow = true;
                            if (IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
                            {
                                startInfo.Verb = "runas";
                            }

                            // string.Join of a non-empty list can still be empty when every first
                            // field was blank; the check skips arguments in that case.
                            if (layoutList.Count > 0)
                            {
                                string args = string.Join(",", layoutList);
                                if(args != "")
                                {
                                    startInfo.Arguments = @"run " + args;
                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "args = " + startInfo.Arguments });
                                }
                            }
                            else if(extern_args != "")
                            {
                                startInfo.Arguments = extern_args;
                                // Only *** is logged, which keeps the id and password held in
                                // extern_args out of the log.
                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "args = ***" });
                            }
                            
                            Process process = Process.Start(startInfo);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                        // The updater kills its own process whether or not the start succeeded,
                        // because the catch above only logs.
                        Process.GetCurrentProcess().Kill();
                    }
                }
                else
                {
                    // copyFileFlag is 0 here, so the window shows the k05 failure text and the OK
                    // button instead of launching anything.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            stackPanel.Margin = new Thickness(0, 28, 0, 0);
                            stackPanel_buttons.Visibility = Visibility.Visible;
                            viewBox.Visibility = Visibility.Collapsed;
                            viewBox2.Margin = new Thickness(2, 20, 2, 0);
                            myClass.Name = "";
                            myClass.Version = "";
                            progress.Visibility = Visibility.Collapsed;
                            myClass.Message = Func.GetResource("UpdateAppManager.k05", "Update failed! Please check your network or reboot and update again.").ToString().Replace("\\n", "\r\n");
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                        return;
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Joins Process.GetProcesses with the WMI Win32_Process table on process id to get each
        /// executable path, then writes name and path to the debug log. A process present on only
        /// one side is left out by the join. Every error is swallowed, so logging cannot stop the
        /// update.
        /// </summary>
        private void LogAllExe()
        {
            try
            {
                // Win32_Process reports ProcessId as an unsigned 32-bit value, hence the
                // (int)(uint) cast in the join.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (ManagementObjectCollection moc = searcher.Get())
                {
                    foreach (var q in
                        from p in Process.GetProcesses()
                        join mo in moc.Cast<ManagementObject>()
                        on p.Id equals (int)(uint)mo["ProcessId"]
                        select new
                        {
                            Process = p,
                            Path = (string)mo["ExecutablePath"],
                            CommandLine = (string)mo["CommandLine"],
                        })
                    {
                        try
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[LogAllExe] " + q.Process.ProcessName + " " + q.Path });
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Applies the permanent-data package. After killing the AppManager-family and Apps
        /// processes, it extracts the zip into unzipDir. The downloaded
        /// I4Framework.PermanentData.xml is merged into the installed one, not copied over it, and
        /// then removed. The rest of the package is copied over rootDir with CopyTo filter 1. On
        /// success PermanentDataCurrVer is recorded and the zip and scratch folder are deleted. A
        /// zip that is empty, already current or fails to extract is deleted without being applied.
        /// </summary>
        private void UpdatePermanentData(XmlDocument xd, XmlNodeList nodelist)
        {
            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[UpdatePermanentData]" });
            try
            {
                if (permanent_data_key != "" && permanent_data_new_ver != "")
                {
                    // For example, key "X.PermanentData" and version "1.0.3" give
                    // Update\X.PermanentData.1.0.3.zip.
                    string zipFile = updateDir + @"\" + permanent_data_key + "." + permanent_data_new_ver + ".zip";
                    if (File.Exists(zipFile))
                    {
                        FileInfo fileInfo = new FileInfo(zipFile);
                        // The test is plain string inequality, so a lower new version is applied
                        // just like a higher one.
                        if (permanent_data_curr_ver != permanent_data_new_ver)
                        {
                            // A zero-byte zip is deleted in the else branch without any extraction
                            // attempt.
                            if (fileInfo.Length > 0)
                            {
                                // KillProcess returns true whenever it returns normally, so this
                                // block is skipped only if the process query throws, which the
                                // outer catch logs.
                                if (KillProcess("AppManager") && KillProcess("Apps"))
                                {
                                    myClass.Name = Func.GetResource("UpdateAppManager.k07", "Setting File").ToString();
                                    myClass.Version = permanent_data_new_ver;

                                    // unzipDir is deleted and recreated empty, so the copy below
                                    // sees only this package's files.
                                    if (Directory.Exists(unzipDir))
                                    {
                                        DeleteDirectory(unzipDir);
                                    }
                                    Directory.CreateDirectory(unzipDir);
                                    
                                    // The bar is reset to 0 of 100, the scale that 7z.exe's
                                    // percentage lines are written against.
                                    myClass.Total = 100;
                                    myClass.Current = 0;
                                    if (UnZip(zipFile, unzipDir, encoding))
                                    {
                                        try
                                        {
                                            // Working names: the installed file, the downloaded
                                            // file and a _decrypt plain copy of each. Stale
                                            // _decrypt copies are removed first.
                                            string installPermanentData = rootDir + "I4Framework.PermanentData.xml";
                                            string downloadPermanentData = unzipDir + @"\I4Framework.PermanentData.xml";
                                            string installPermanentData_decrypt = rootDir + "I4Framework.PermanentData_decrypt.xml";
                                            string downloadPermanentData_decrypt = unzipDir + @"\I4Framework.PermanentData_decrypt.xml";

                                            if (File.Exists(installPermanentData_decrypt))
                                            {
                                                File.Delete(installPermanentData_decrypt);
                                            }

                                            if (File.Exists(downloadPermanentData_decrypt))
                                            {
                                                File.Delete(downloadPermanentData_decrypt);
                                            }

                                            // The merge runs only when the package contains the
                                            // XML. Otherwise the remaining files are copied as
                                            // they are.
                                            if (File.Exists(downloadPermanentData))
                                            {
                                                // downloadIsEncrypt records the format of the
                                                // download. The merged result is written back in
                                                // that format, whatever the installed file's format
                                                // was.
                                                bool downloadIsEncrypt = false;

                                                // Each file gets its own first-line "<root>" test
                                                // and is brought to plain form: copied if plain,
                                                // decrypted otherwise. If the installed file is
                                                // missing, ReadLines throws, and the catch below
                                                // deletes the zip and scratch folder without copying
                                                // anything.
                                                if (File.ReadLines(installPermanentData).ToList()[0].Trim().ToLower().Contains("<root>"))
                                                {
                                                    File.Copy(installPermanentData, installPermanentData_decrypt, true);
                                                }
                                                else
                                                {
                                                    AesDecryptFile(installPermanentData, installPermanentData_decrypt, cryptoKey);
                                                }

                                                if (File.ReadLines(downloadPermanentData).ToList()[0].Trim().ToLower().Contains("<root>"))
                                                {
                                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[UpdatePermanentData] download PermanentData is decrypt" });
                                                    File.Copy(downloadPermanentData, downloadPermanentData_decrypt, true);
                                                }
                                                else
                                                {
                                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[UpdatePermanentData] download PermanentData is encrypt" });
                                                    downloadIsEncrypt = true;
                                                    AesDecryptFile(downloadPermanentData, downloadPermanentData_decrypt, cryptoKey);
                                                }


                                                XmlDocument xdp = new XmlDocument();
                                                xdp.Load(installPermanentData_decrypt);

                                                XmlDocument xdn = new XmlDocument();
                                                xdn.Load(downloadPermanentData_decrypt);

                                                XmlNodeList nodelistn = xdn.SelectNodes("//property");
                                                // Merge rule: each downloaded property except
                                                // AppCulture and UpdateBeta overwrites the installed
                                                // property with the same key. The keys UpdateReview,
                                                // UpdateReviewNew and StartAutoRunMC keep their
                                                // local values, and keys missing locally are
                                                // appended. Installed A=1, B=2 plus downloaded A=5,
                                                // C=7 gives A=5, B=2, C=7. Installed keys absent
                                                // from the download are kept.
                                                foreach (XmlNode item1 in nodelistn)
                                                {
                                                    XmlAttributeCollection xac1 = item1.Attributes;
                                                    if (xac1[0].Value == "AppCulture" || xac1[0].Value == "UpdateBeta")
                                                    {
                                                        continue;
                                                    }
                                                    bool bExist = false;
                                                    // The installed list is selected again for each
                                                    // downloaded item, so properties appended in earlier
                                                    // iterations are found too. The first match ends the
                                                    // search.
                                                    XmlNodeList nodelistp = xdp.SelectNodes("//property");
                                                    foreach (XmlNode item2 in nodelistp)
                                                    {
                                                        try
                                                        {
                                                            XmlAttributeCollection xac2 = item2.Attributes;
                                                            if (xac2[0].Value == xac1[0].Value)
                                                            {
                                                                bExist = true;
                                                                // These three keys are still marked as found, so
                                                                // they are neither overwritten nor appended twice.
                                                                if(xac2[0].Value != "UpdateReview" && xac2[0].Value != "UpdateReviewNew" && xac2[0].Value != "StartAutoRunMC")
                                                                {
                                                                    xac2[1].Value = xac1[1].Value;
                                                                }
                                                                // For TCSystemName, and only when running as
                                                                // administrator, the TCore path is registered under
                                                                // a fixed HKEY_LOCAL_MACHINE\Software subkey, in a
                                                                // child named after the system name. At this point
                                                                // the value already holds the downloaded name.
                                                                // TCore.exe is preferred over TCore64.exe.
                                                                if (xac2[0].Value == "TCSystemName" && IsInRole_Administrator)
                                                                {
                                                                    string tcore_exe_path = Prop.AppRootPath + @"TCoreRelease\TCore.exe";
                                                                    if (!File.Exists(tcore_exe_path))
                                                                    {
                                                                        tcore_exe_path = Prop.AppRootPath + @"TCoreRelease\TCore64.exe";
                                                                    }
                                                                    if (File.Exists(tcore_exe_path))
                                                                    {
                                                                        // Registry.GetValue returns null when the key is
                                                                        // absent, and the "" default when only the value is
                                                                        // missing. The path is written in both cases, and
                                                                        // whenever the stored path differs from the one
                                                                        // found.
                                                                        object register_tcore_value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + xac2[1].Value, "TCore", "");
                                                                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "TCore path old register Key=" + (register_tcore_value == null ? "" : register_tcore_value.ToString()) });
                                                                        if (register_tcore_value == null || (register_tcore_value.ToString() != tcore_exe_path))
                                                                        {
                                                                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "TCore path new register Key=" + xac2[1].Value + " Value=" + tcore_exe_path });
                                                                            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + xac2[1].Value, "TCore", tcore_exe_path);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "TCore.exe/TCore64.exe not exist " + tcore_exe_path });
                                                                    }
                                                                }
                                                                break;
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                                        }
                                                    }

                                                    // A new key becomes a <property key="..."
                                                    // value="..."> element appended under the document's
                                                    // root element.
                                                    if (!bExist)
                                                    {
                                                        XmlAttribute xa1 = xdp.CreateAttribute("key");
                                                        xa1.Value = xac1[0].Value;
                                                        XmlAttribute xa2 = xdp.CreateAttribute("value");
                                                        xa2.Value = xac1[1].Value;

                                                        XmlNode root = xdp.SelectSingleNode("//root");
                                                        XmlNode property = xdp.CreateNode(XmlNodeType.Element, "property", null);
                                                        property.Attributes.Append(xa1);
                                                        property.Attributes.Append(xa2);

                                                        root.AppendChild(property);
                                                    }
                                                }

                                                // The merged document is saved to the installed
                                                // _decrypt copy. That copy is then encrypted over
                                                // the installed file when the download was
                                                // encrypted, or copied over it when the download was
                                                // plain.
                                                xdp.Save(installPermanentData_decrypt);

                                                if (downloadIsEncrypt)
                                                {
                                                    AesEncryptFile(installPermanentData_decrypt, installPermanentData, cryptoKey);
                                                }
                                                else
                                                {
                                                    File.Copy(installPermanentData_decrypt, installPermanentData, true);
                                                }
                                            }

                                            // Both plain copies are removed. A failure here is
                                            // ignored, because the merged result is already in
                                            // place.
                                            try
                                            {
                                                if (File.Exists(installPermanentData_decrypt))
                                                {
                                                    File.Delete(installPermanentData_decrypt);
                                                }
                                                if (File.Exists(downloadPermanentData_decrypt))
                                                {
                                                    File.Delete(downloadPermanentData_decrypt);
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                            
                                            // The downloaded XML is deleted from unzipDir before
                                            // the copy, so CopyTo cannot overwrite the merged file
                                            // with it.
                                            if (File.Exists(unzipDir + @"\I4Framework.PermanentData.xml"))
                                            {
                                                File.Delete(unzipDir + @"\I4Framework.PermanentData.xml");
                                            }
                                            
                                            // Set just before the copy, so only failures in this
                                            // copy count against the stage.
                                            copyFileFlag = 1;

                                            DirectoryInfo di = new DirectoryInfo(unzipDir);
                                            // Progress now counts files: Total is the number of
                                            // files under unzipDir, and Current rises by one per
                                            // file in CopyTo. With 40 files, Current 10 shows
                                            // "25.00 %". An empty folder shows a full bar, 100 of
                                            // 100.
                                            total_file_count = Directory.GetFiles(unzipDir, "*", SearchOption.AllDirectories).Length;
                                            current_file_count = 0;
                                            if (total_file_count > 0)
                                            {
                                                myClass.Total = total_file_count;
                                                myClass.Current = current_file_count;
                                            }
                                            else
                                            {
                                                myClass.Total = 100;
                                                myClass.Current = 100;
                                            }
                                            myClass.Message = Func.GetResource("UpdateAppManager.k012", "Copying files. Please wait...").ToString();
                                            // Filter 1 copies everything except Thumbs.db and
                                            // names containing ".exe.config", so program config
                                            // files already in rootDir keep their contents.
                                            CopyTo(di, rootDir, true, 1);
                                            // On a copy failure only the scratch folder is
                                            // removed; the zip and the recorded version stay as
                                            // they were.
                                            if (copyFileFlag == 0)
                                            {
                                                if (Directory.Exists(unzipDir))
                                                {
                                                    DeleteDirectory(unzipDir);
                                                }
                                            }
                                            else
                                            {
                                                //更新update.xml檔
                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "更新update.xml (PermanentDataCurrVer=" + permanent_data_new_ver + ")" });
                                                // The new version goes into the shared document.
                                                // When the decrypted working copy exists, the
                                                // document is saved there, and update.xml itself is
                                                // rewritten only at the end of DoUpdate.
                                                foreach (XmlNode item in nodelist)
                                                {
                                                    XmlAttributeCollection xac = item.Attributes;
                                                    if (xac[0].Value == "PermanentDataCurrVer")
                                                    {
                                                        xac[1].Value = permanent_data_new_ver;
                                                    }
                                                }
                                                if (File.Exists(updateInfoFileName_decrypt))
                                                {
                                                    xd.Save(updateInfoFileName_decrypt);
                                                }
                                                else
                                                {
                                                    xd.Save(updateInfoFileName);
                                                }
                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "更新update.xml 完成" });

                                                // Removes every file in Update whose name contains
                                                // the key, so older downloads of this package go
                                                // too.
                                                DeleteZipFile(updateDir, permanent_data_key);
                                                if (Directory.Exists(unzipDir))
                                                {
                                                    DeleteDirectory(unzipDir);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any error in the merge or copy deletes the zip and
                                            // scratch folder without recording the new version.
                                            Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                            DeleteZipFile(updateDir, permanent_data_key);
                                            if (Directory.Exists(unzipDir))
                                            {
                                                DeleteDirectory(unzipDir);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        DeleteZipFile(updateDir, permanent_data_key);

                                        if (Directory.Exists(unzipDir))
                                        {
                                            DeleteDirectory(unzipDir);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                DeleteZipFile(updateDir, permanent_data_key);
                            }
                        }
                        else
                        {
                            DeleteZipFile(updateDir, permanent_data_key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Applies the parameter-file package. It kills the TCore, AppManager-family and Apps
        /// processes, extracts into unzipDir and copies everything over rootDir with filter 0. It
        /// then handles optional folders for an external application located through registry
        /// values. On success it records FilesCurrVer and cleans up. Help files are copied through
        /// CopyMCPLFiles, and the RemoveFileList.txt deletions run whenever a files key and new
        /// version are set.
        /// </summary>
        private void UpdateFiles(XmlDocument xd, XmlNodeList nodelist)
        {
            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[UpdateFiles]" });
            try
            {
                // The zip name, version test and empty-file test follow the same pattern as in
                // UpdatePermanentData, here with files_key and the FilesCurrVer/FilesNewVer
                // values.
                if (files_key != "" && files_new_ver != "")
                {
                    string zipFile = updateDir + @"\" + files_key + "." + files_new_ver + ".zip";
                    if (File.Exists(zipFile))
                    {
                        FileInfo fileInfo = new FileInfo(zipFile);
                        if (files_curr_ver != files_new_ver)
                        {
                            if (fileInfo.Length > 0)
                            {
                                // TCore processes are stopped too, since this package is copied
                                // over the whole install root.
                                if (KillProcess("TCore") && KillProcess("AppManager") && KillProcess("Apps"))
                                {
                                    myClass.Name = Func.GetResource("UpdateAppManager.k08", "Parameter Files").ToString();
                                    myClass.Version = files_new_ver;

                                    if (Directory.Exists(unzipDir))
                                    {
                                        DeleteDirectory(unzipDir);
                                    }
                                    Directory.CreateDirectory(unzipDir);

                                    myClass.Total = 100;
                                    myClass.Current = 0;
                                    if (UnZip(zipFile, unzipDir, encoding))
                                    {
                                        try
                                        {
                                            // Reset just before the copy, so only failures from
                                            // here on decide whether FilesCurrVer is recorded.
                                            copyFileFlag = 1;

                                            DirectoryInfo di = new DirectoryInfo(unzipDir);
                                            total_file_count = Directory.GetFiles(unzipDir, "*", SearchOption.AllDirectories).Length;
                                            current_file_count = 0;
                                            if (total_file_count > 0)
                                            {
                                                myClass.Total = total_file_count;
                                                myClass.Current = current_file_count;
                                            }
                                            else
                                            {
                                                myClass.Total = 100;
                                                myClass.Current = 100;
                                            }
                                            myClass.Message = Func.GetResource("UpdateAppManager.k012", "Copying files. Please wait...").ToString();
                                            // Filter 0 copies every file, including the
                                            // *.exe.config names that filter 1 skips.
                                            CopyTo(di, rootDir, true, 0);

                                            try
                                            {
                                                string mc_root64 = "";
                                                string mc_root32 = "";
                                                string mc_exe64 = "";
                                                string mc_exe32 = "";

                                                // Registry lookup of the external application. The
                                                // 64-bit entry is read through a base key opened in
                                                // the operating system's native view. The 32-bit
                                                // entry comes from the WOW6432Node path, or from the
                                                // plain SOFTWARE path when that gives no directory.
                                                // Each directory gets a trailing backslash so file
                                                // names can be appended.
                                                RegistryKey regkey;
                                                if(Environment.Is64BitOperatingSystem)
                                                {
                                                    regkey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64);
                                                }
                                                else
                                                {
                                                    regkey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry32);
                                                }
                                                // OpenSubKey returns null when the subkey does not
                                                // exist, and the 64-bit paths then stay empty.
                                                RegistryKey regkey_mc = regkey.OpenSubKey(@"Software\TS Support\MultiCharts64", false);
                                                if (regkey_mc != null) 
                                                {
                                                    object mc_root64_class = regkey_mc.GetValue("Directory", null);
                                                    if (mc_root64_class != null)
                                                    {
                                                        mc_root64 = mc_root64_class.ToString();
                                                    }

                                                    mc_root64_class = regkey_mc.GetValue("MainChartApp", null);
                                                    if (mc_root64_class != null)
                                                    {
                                                        mc_exe64 = mc_root64_class.ToString();
                                                    }
                                                    
                                                    if(mc_root64 != "" && !mc_root64.EndsWith(@"\"))
                                                    {
                                                        mc_root64 += @"\";
                                                    }
                                                }
                                                // Registry.GetValue returns null for a missing key
                                                // or value, and the null check leaves the string
                                                // empty.
                                                object registryValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\TS Support\MultiCharts\", "Directory", null);
                                                if (registryValue != null)
                                                {
                                                    mc_root32 = registryValue.ToString();
                                                }

                                                registryValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\TS Support\MultiCharts\", "MainChartApp", null);
                                                if (registryValue != null)
                                                {
                                                    mc_exe32 = registryValue.ToString();
                                                }
                                                
                                                if(mc_root32 != "" && !mc_root32.EndsWith(@"\"))
                                                {
                                                    mc_root32 += @"\";
                                                }

                                                // The plain SOFTWARE path is read only when the
                                                // WOW6432Node path gave no directory.
                                                if(mc_root32 == "")
                                                {
                                                    registryValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\TS Support\MultiCharts\", "Directory", null);
                                                    if (registryValue != null)
                                                    {
                                                        mc_root32 = registryValue.ToString();
                                                    }

                                                    registryValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\TS Support\MultiCharts\", "MainChartApp", null);
                                                    if (registryValue != null)
                                                    {
                                                        mc_exe32 = registryValue.ToString();
                                                    }
                                                    if(mc_root32 != "" && !mc_root32.EndsWith(@"\"))
                                                    {
                                                        mc_root32 += @"\";
                                                    }
                                                }

                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "mc_root64 " + mc_root64 });
                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "mc_root32 " + mc_root32 });
                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "mc_exe64 " + mc_exe64 });
                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "mc_exe32 " + mc_exe32 });

                                                // Product versions for which the package's folders
                                                // are applied. An installed application with any
                                                // other product version is left untouched.
                                                string[] x64_mc_versions = {"12.0.19611.400"};
                                                string[] x32_mc_versions = {"12.0.19610.400"};

                                                // The 64-bit step needs three things: the installed
                                                // main executable's product version is in the 64-bit
                                                // list, and the package left the matching folder
                                                // under rootDir. The folder is then copied into the
                                                // installation with filter 1 and removed from
                                                // rootDir. The installation's import batch file, if
                                                // present, is run and awaited before moving on.
                                                if (mc_root64 != "" && mc_exe64 != "" && File.Exists(mc_root64 + mc_exe64))
                                                {
                                                    string ver = FileVersionInfo.GetVersionInfo(mc_root64 + mc_exe64).ProductVersion;
                                                    if (x64_mc_versions.Contains(ver))
                                                    {
                                                        if (Directory.Exists(rootDir + "MultiCharts64"))
                                                        {
                                                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "start copy " + rootDir + @"MultiCharts64" + " --> " + mc_root64 });
                                                            DirectoryInfo di2_x64 = new DirectoryInfo(rootDir + @"MultiCharts64");
                                                            CopyTo(di2_x64, mc_root64, true, 1);
                                                            // The folder is removed from rootDir after copying,
                                                            // so its files do not remain in the install root.
                                                            DeleteDirectory(rootDir + @"MultiCharts64");

                                                            string mc_import_x64 = mc_root64 + @"MCImport.bat";
                                                            if (File.Exists(mc_import_x64))
                                                            {
                                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, Application.Current, new string[] { "start run " + mc_import_x64 });
                                                                ProcessStartInfo startInfo = new ProcessStartInfo();
                                                                startInfo.FileName = mc_import_x64;
                                                                FileInfo fi = new FileInfo(mc_import_x64);
                                                                startInfo.WorkingDirectory = fi.DirectoryName;
                                                                startInfo.UseShellExecute = false;
                                                                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                                                startInfo.CreateNoWindow = true;
                                                                if (IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
                                                                {
                                                                    startInfo.Verb = "runas";
                                                                }
                                                                Process cmd = Process.Start(startInfo);
                                                                // WaitForExit blocks this worker thread until the
                                                                // batch file finishes, so the import is complete
                                                                // before the stage goes on.
                                                                cmd.WaitForExit();
                                                                cmd.Close();
                                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, Application.Current, new string[] { "end run " + mc_import_x64 });
                                                            }
                                                        }
                                                    }
                                                }

                                                // Same steps for the 32-bit installation, with its
                                                // own version list and folder name.
                                                if (mc_root32 != "" && mc_exe32 != "" && File.Exists(mc_root32 + mc_exe32))
                                                {
                                                    string ver = FileVersionInfo.GetVersionInfo(mc_root32 + mc_exe32).ProductVersion;
                                                    if (x32_mc_versions.Contains(ver))
                                                    {
                                                        if (Directory.Exists(rootDir + "MultiCharts"))
                                                        {
                                                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "start copy " + rootDir + @"MultiCharts" + " --> " + mc_root32 });
                                                            DirectoryInfo di2_x32 = new DirectoryInfo(rootDir + @"MultiCharts");
                                                            CopyTo(di2_x32, mc_root32, true, 1);
                                                            DeleteDirectory(rootDir + @"MultiCharts");

                                                            string mc_import_x32 = mc_root32 + @"MCImport.bat";
                                                            if (File.Exists(mc_import_x32))
                                                            {
                                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, Application.Current, new string[] { "start run " + mc_import_x32 });
                                                                ProcessStartInfo startInfo = new ProcessStartInfo();
                                                                startInfo.FileName = mc_import_x32;
                                                                FileInfo fi = new FileInfo(mc_import_x32);
                                                                startInfo.WorkingDirectory = fi.DirectoryName;
                                                                startInfo.UseShellExecute = false;
                                                                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                                                startInfo.CreateNoWindow = true;
                                                                if (IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6)
                                                                {
                                                                    startInfo.Verb = "runas";
                                                                }
                                                                Process cmd = Process.Start(startInfo);
                                                                cmd.WaitForExit();
                                                                cmd.Close();
                                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, Application.Current, new string[] { "end run " + mc_import_x32 });
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                            }
                                            
                                            // Only copyFileFlag decides success here. Exceptions
                                            // from the registry block above are logged and
                                            // ignored, but failures of its CopyTo calls still
                                            // clear the flag.
                                            if (copyFileFlag == 0)
                                            {
                                                if (Directory.Exists(unzipDir))
                                                {
                                                    DeleteDirectory(unzipDir);
                                                }
                                            }
                                            else
                                            {

                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "更新update.xml (FilesCurrVer=" + files_new_ver + ")" });
                                                foreach (XmlNode item in nodelist)
                                                {
                                                    XmlAttributeCollection xac = item.Attributes;
                                                    if (xac[0].Value == "FilesCurrVer")
                                                    {
                                                        xac[1].Value = files_new_ver;
                                                    }
                                                }
                                                if (File.Exists(updateInfoFileName_decrypt))
                                                {
                                                    xd.Save(updateInfoFileName_decrypt);
                                                }
                                                else
                                                {
                                                    xd.Save(updateInfoFileName);
                                                }
                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "更新update.xml 完成" });

                                                // The zip for this package and any older versions
                                                // are removed together, because DeleteZipFile
                                                // matches by substring.
                                                DeleteZipFile(updateDir, files_key);
                                                if (Directory.Exists(unzipDir))
                                                {
                                                    DeleteDirectory(unzipDir);
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            DeleteZipFile(updateDir, tcore_key);
                                            if (Directory.Exists(unzipDir))
                                            {
                                                DeleteDirectory(unzipDir);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        DeleteZipFile(updateDir, files_key);

                                        if (Directory.Exists(unzipDir))
                                        {
                                            DeleteDirectory(unzipDir);
                                        }
                                    }

                                    // Help files are copied after every attempt that got past the
                                    // process kill, whether it succeeded or not.
                                    CopyMCPLFiles();
                                }
                            }
                            else
                            {
                                DeleteZipFile(updateDir, files_key);
                            }
                        }
                        else
                        {
                            DeleteZipFile(updateDir, files_key);
                        }
                    }

                    // Runs even when the zip was missing, empty or already applied.
                    DeleteFilesRemoveFiles();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Applies the TCore package. It kills the TCore, AppManager-family and Apps processes,
        /// shows the TCore release notes and extracts the zip straight into rootDir. It then writes
        /// SystemName and Version into TCoreRelease\ComShared\SystemSettings.ini. Success needs
        /// both a clean extraction and an existing INI; it then records TCoreCurrVer, deletes the
        /// zip and makes sure the Configs and Plugins folders exist. CopyMCDlls and the
        /// TCoreRelease removal list follow.
        /// </summary>
        private void UpdateTCore(XmlDocument xd, XmlNodeList nodelist)
        {
            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[UpdateTCore]" });
            try
            {
                if (tcore_key != "" && tcore_new_ver != "")
                {
                    string zipFile = updateDir + @"\" + tcore_key + "." + tcore_new_ver + ".zip";
                    if (File.Exists(zipFile))
                    {
                        FileInfo fileInfo = new FileInfo(zipFile);
                        // String inequality again: a lower new version is extracted too, and
                        // CopyMCDlls later treats that case as a downgrade.
                        if (tcore_curr_ver != tcore_new_ver)
                        {
                            if (fileInfo.Length > 0)
                            {
                                if (KillProcess("TCore") && KillProcess("AppManager") && KillProcess("Apps"))
                                {
                                    // The tooltip and image visibility belong to controls, so they
                                    // are set on the UI thread. BeginInvoke does not wait, so
                                    // extraction starts at once.
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            image_updateInfo.ToolTip = UpdateInfoTCore;
                                            if (UpdateInfoTCore != "")
                                            {
                                                image_updateInfo.Visibility = Visibility.Visible;
                                            }
                                            else
                                            {
                                                image_updateInfo.Visibility = Visibility.Collapsed;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                        }
                                        return;
                                    }));

                                    // The progress header shows the TCoreName setting, or "TCore"
                                    // when it is unset.
                                    string TCoreName = Func.GetAppGlobalPermanentData("TCoreName", "TCore", false);
                                    myClass.Name = TCoreName;
                                    myClass.Version = tcore_new_ver;

                                    myClass.Total = 100;
                                    myClass.Current = 0;

                                    try
                                    {
                                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "備份 TCoreRelease" });
                                        // ComShared is created before extraction, so that folder
                                        // exists afterwards even if the package does not contain
                                        // it.
                                        if (!Directory.Exists(rootDir + @"TCoreRelease\ComShared"))
                                        {
                                            Directory.CreateDirectory(rootDir + @"TCoreRelease\ComShared");
                                        }

                                        copyFileFlag = 1;
                                        // The package is extracted directly over the install, with
                                        // no scratch copy. copyFileFlag is reset first because
                                        // WriteINISetting can clear it.
                                        bool bUnzip = UnZip(zipFile, rootDir, encoding);

                                        // The INI is looked up after extraction, so a
                                        // SystemSettings.ini shipped in the package is the one
                                        // written to.
                                        string systemSettingsIni = Prop.AppRootPath + @"TCoreRelease\ComShared\SystemSettings.ini";
                                        if (File.Exists(systemSettingsIni))
                                        {
                                            // In a SIM session the system name gets a suffix:
                                            // TCSystemName "ABC" is written as "ABC_SIM".
                                            if (SessionType == "SIM")
                                            {
                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { systemSettingsIni + " set SystemName = " + Func.GetAppGlobalPermanentData("TCSystemName", "", false) + "_SIM" });
                                                WriteINISetting(systemSettingsIni, "SYSTEM", "SystemName", Func.GetAppGlobalPermanentData("TCSystemName", "", false) + "_SIM");
                                            }
                                            else
                                            {
                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { systemSettingsIni + " set SystemName = " + Func.GetAppGlobalPermanentData("TCSystemName", "", false) });
                                                WriteINISetting(systemSettingsIni, "SYSTEM", "SystemName", Func.GetAppGlobalPermanentData("TCSystemName", "", false));
                                            }
                                            // Version is stamped with the new TCore version
                                            // whether or not the extraction reported errors.
                                            WriteINISetting(systemSettingsIni, "SYSTEM", "Version", tcore_new_ver);
                                        }
                                        else
                                        {
                                            // A missing INI fails the stage and shows a blocking
                                            // message box from this worker thread, which pauses
                                            // the update until it is closed.
                                            copyFileFlag = 0;
                                            Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { "set copyFileFlag=0" });
                                            MessageBox.Show("TCore SystemSettings.ini not exist!! (" + systemSettingsIni + ")");
                                        }


                                        // On failure only the message changes; the zip and
                                        // TCoreCurrVer are left as they were.
                                        if (copyFileFlag == 0 || !bUnzip)
                                        {
                                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "TCore 更新失敗 回復備份檔" });
                                            myClass.Message = Func.GetResource("UpdateAppManager.k04", "Update failed! Recovering files...").ToString();
                                        }
                                        else
                                        {
                                            //更新update.xml檔

                                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "更新update.xml (TCoreCurrVer=" + tcore_new_ver + ")" });
                                            foreach (XmlNode item in nodelist)
                                            {
                                                XmlAttributeCollection xac = item.Attributes;
                                                if (xac[0].Value == "TCoreCurrVer")
                                                {
                                                    xac[1].Value = tcore_new_ver;
                                                }
                                            }
                                            if (File.Exists(updateInfoFileName_decrypt))
                                            {
                                                xd.Save(updateInfoFileName_decrypt);
                                            }
                                            else
                                            {
                                                xd.Save(updateInfoFileName);
                                            }
                                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "更新update.xml 完成" });

                                            try
                                            {
                                                DeleteZipFile(updateDir, tcore_key);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                            // Configs and Plugins under TCoreRelease are created
                                            // when absent, so they exist after every successful
                                            // TCore update.
                                            if (!Directory.Exists(rootDir + @"TCoreRelease\Configs"))
                                            {
                                                Directory.CreateDirectory(rootDir + @"TCoreRelease\Configs");
                                            }
                                            if (!Directory.Exists(rootDir + @"TCoreRelease\Plugins"))
                                            {
                                                Directory.CreateDirectory(rootDir + @"TCoreRelease\Plugins");
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Any error in this block deletes the zip without
                                        // recording the version.
                                        DeleteZipFile(updateDir, tcore_key);
                                    }

                                    try
                                    {
                                        UpdateTCoreDescription();
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                    }
                                    
                                    // Runs after every attempt that got past the process kill,
                                    // successful or not.
                                    CopyMCDlls();
                                }
                            }
                            else
                            {
                                DeleteZipFile(updateDir, tcore_key);
                            }
                        }
                        else
                        {
                            DeleteZipFile(updateDir, tcore_key);
                        }
                    }

                    // Runs whenever a TCore key and new version are set, even when no zip was
                    // found.
                    DeleteTCoreRemoveFiles();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Copies help files from the Files folder under TCoreRelease into the external
        /// application's 64-bit and 32-bit folders, found through the same registry lookup as in
        /// UpdateFiles. The .hhc file goes to the 64-bit folder always, and to the 32-bit folder
        /// only when the culture is not en-US. The GBK .chm is copied under the plain .chm name for
        /// zh-CHS, and the UTF8 .chm for zh-CHT. Each destination has its own try, so a failure for
        /// one folder does not stop the other.
        /// </summary>
        private void CopyMCPLFiles()
        {
            try
            {
                string srcDir = Prop.AppRootPath + @"TCoreRelease\MultiCharts\Files";
                if (Directory.Exists(srcDir))
                {
                    string mcRoot64 = "";
                    string mcRoot32 = "";

                    RegistryKey regkey;
                    if(Environment.Is64BitOperatingSystem)
                    {
                        regkey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64);
                    }
                    else
                    {
                        regkey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry32);
                    }
                    // A null subkey means no 64-bit installation, and mcRoot64 then stays empty so
                    // every 64-bit copy is skipped.
                    RegistryKey regkey_mc = regkey.OpenSubKey(@"Software\TS Support\MultiCharts64", false);
                    if (regkey_mc != null) 
                    {
                        object mckeymc = regkey_mc.GetValue("Directory", null);
                        if (mckeymc != null)
                        {
                            mcRoot64 = mckeymc.ToString();
                        }

                        if(mcRoot64 != "" && !mcRoot64.EndsWith(@"\"))
                        {
                            mcRoot64 += @"\";
                        }
                    }
                    // The 32-bit directory comes from WOW6432Node first and falls back to the
                    // plain SOFTWARE path below.
                    object registryValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\TS Support\MultiCharts\", "Directory", null);
                    if (registryValue != null)
                    {
                        mcRoot32 = registryValue.ToString();
                    }
                    
                    if(mcRoot32 != "" && !mcRoot32.EndsWith(@"\"))
                    {
                        mcRoot32 += @"\";
                    }

                    if(mcRoot32 == "")
                    {
                        registryValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\TS Support\MultiCharts\", "Directory", null);
                        if (registryValue != null)
                        {
                            mcRoot32 = registryValue.ToString();
                        }
                        if(mcRoot32 != "" && !mcRoot32.EndsWith(@"\"))
                        {
                            mcRoot32 += @"\";
                        }
                    }

                    // Only the top level of the source folder is read, and existing destination
                    // files are overwritten.
                    DirectoryInfo di = new DirectoryInfo(srcDir);
                    FileInfo[] fileInfos = di.GetFiles("*.*");
                    foreach (FileInfo fileInfo in fileInfos)
                    {
                        try
                        {
                            if (mcRoot64 != "")
                            {
                                // The culture-specific .chm files are both renamed to the same
                                // plain .chm name at the destination, so only the variant matching
                                // Prop.AppCulture is ever copied.
                                if (fileInfo.Name == "PowerLanguage.hhc")
                                {
                                    string dest = mcRoot64 + fileInfo.Name;
                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCPLFiles] " + fileInfo.Name + " --> " + mcRoot64 });
                                    fileInfo.CopyTo(dest, true);
                                }
                                else if (fileInfo.Name == "PowerLanguage_GBK.chm" && Prop.AppCulture == "zh-CHS")
                                {
                                    string dest = mcRoot64 + "PowerLanguage.chm";
                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCPLFiles] " + fileInfo.Name + " --> " + mcRoot64 });
                                    fileInfo.CopyTo(dest, true);
                                }
                                else if (fileInfo.Name == "PowerLanguage_UTF8.chm" && Prop.AppCulture == "zh-CHT")
                                {
                                    string dest = mcRoot64 + "PowerLanguage.chm";
                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCPLFiles] " + fileInfo.Name + " --> " + mcRoot64 });
                                    fileInfo.CopyTo(dest, true);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }

                        try
                        {
                            if (mcRoot32 != "")
                            {
                                // Unlike the 64-bit branch, the 32-bit folder gets the .hhc file
                                // only for cultures other than en-US.
                                if (fileInfo.Name == "PowerLanguage.hhc" && Prop.AppCulture != "en-US")
                                {
                                    string dest = mcRoot32 + fileInfo.Name;
                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCPLFiles] " + fileInfo.Name + " --> " + mcRoot32 });
                                    fileInfo.CopyTo(dest, true);
                                }
                                else if (fileInfo.Name == "PowerLanguage_GBK.chm" && Prop.AppCulture == "zh-CHS")
                                {
                                    string dest = mcRoot32 + "PowerLanguage.chm";
                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCPLFiles] " + fileInfo.Name + " --> " + mcRoot32 });
                                    fileInfo.CopyTo(dest, true);
                                }
                                else if (fileInfo.Name == "PowerLanguage_UTF8.chm" && Prop.AppCulture == "zh-CHT")
                                {
                                    string dest = mcRoot32 + "PowerLanguage.chm";
                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCPLFiles] " + fileInfo.Name + " --> " + mcRoot32 });
                                    fileInfo.CopyTo(dest, true);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Copies .dll, .ini and .bat files from the ExtendDll folder under TCoreRelease into each
        /// registry-found installation folder. A file missing at the destination is always copied.
        /// When TCore was upgraded (new version above current), an existing DLL is replaced only by
        /// a higher file version, and an existing other file only by a newer write time. When TCore
        /// was downgraded or the two versions compare equal, bCopy stays true and the file is
        /// copied.
        /// </summary>
        private void CopyMCDlls()
        {
            try
            {
                string srcDir = Prop.AppRootPath + @"TCoreRelease\MultiCharts\ExtendDll";
                if (Directory.Exists(srcDir))
                {
                    string mcRoot64 = "";
                    string mcRoot32 = "";

                    RegistryKey regkey;
                    if(Environment.Is64BitOperatingSystem)
                    {
                        regkey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64);
                    }
                    else
                    {
                        regkey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry32);
                    }
                    RegistryKey regkey_mc = regkey.OpenSubKey(@"Software\TS Support\MultiCharts64", false);
                    if (regkey_mc != null) 
                    {
                        object mckeymc = regkey_mc.GetValue("Directory", null);
                        if (mckeymc != null)
                        {
                            mcRoot64 = mckeymc.ToString();
                        }

                        if(mcRoot64 != "" && !mcRoot64.EndsWith(@"\"))
                        {
                            mcRoot64 += @"\";
                        }
                    }
                    object registryValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\TS Support\MultiCharts\", "Directory", null);
                    if (registryValue != null)
                    {
                        mcRoot32 = registryValue.ToString();
                    }
                    
                    if(mcRoot32 != "" && !mcRoot32.EndsWith(@"\"))
                    {
                        mcRoot32 += @"\";
                    }

                    if(mcRoot32 == "")
                    {
                        registryValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\TS Support\MultiCharts\", "Directory", null);
                        if (registryValue != null)
                        {
                            mcRoot32 = registryValue.ToString();
                        }
                        if(mcRoot32 != "" && !mcRoot32.EndsWith(@"\"))
                        {
                            mcRoot32 += @"\";
                        }
                    }

                    DirectoryInfo di = new DirectoryInfo(srcDir);
                    // GetFiles returns top-level files only. The extension test below is
                    // case-insensitive, so ".Dll" counts.
                    FileInfo[] fileInfos = di.GetFiles();
                    foreach (FileInfo fileInfo in fileInfos)
                    {
                        if (fileInfo.Extension.ToUpper() != ".DLL" && fileInfo.Extension.ToUpper() != ".INI" && fileInfo.Extension.ToUpper() != ".BAT")
                        {
                            continue;
                        }

                        try
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] file=" + fileInfo.Name });
                            // Both roots are tried in turn, and an empty one (no installation
                            // found) is skipped.
                            List<string> list = new List<string>();
                            list.Add(mcRoot64);
                            list.Add(mcRoot32);
                            foreach(string i in list)
                            {
                                if (i != "")
                                {
                                    // bCopy starts true, so a missing destination and every case
                                    // not ruled out below lead to a copy.
                                    bool bCopy = true;
                                    string dest = i + fileInfo.Name;

                                    if(fileInfo.Extension.ToUpper() == ".DLL")
                                    {
                                        if (File.Exists(dest))
                                        {
                                            FileVersionInfo vinfo1 = FileVersionInfo.GetVersionInfo(fileInfo.FullName);
                                            FileVersionInfo vinfo2 = FileVersionInfo.GetVersionInfo(dest);

                                            int compareTo = CompareVersion(tcore_new_ver, tcore_curr_ver);
                                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] tcore_new_ver=" + tcore_new_ver });
                                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] tcore_curr_ver=" + tcore_curr_ver });
                                            if (compareTo > 0)
                                            {
                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] tcore 一般更新" });

                                                int result = CompareVersion(vinfo1.FileVersion, vinfo2.FileVersion);

                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] vinfo1.FileVersion=" + vinfo1.FileVersion });
                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] vinfo2.FileVersion=" + vinfo2.FileVersion });
                                                if (result == 0)
                                                {
                                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] 档案版本相同 --> 不更新" });
                                                    bCopy = false;
                                                }
                                                else if (result < 0)
                                                {
                                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] 档案版本比较旧 --> 不更新" });
                                                    bCopy = false;
                                                }
                                                else if (result > 0)
                                                {
                                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] 档案版本比较新 --> 要更新" });
                                                }
                                            }
                                            else if (compareTo < 0)
                                            {
                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] tcore 退版 --> 一律更新" });
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (File.Exists(dest))
                                        {
                                            // Files other than DLLs carry no version, so last
                                            // write times are compared instead. A package file
                                            // written later than the installed one is copied.
                                            FileInfo finfo1 = new FileInfo(dest);
                                            DateTime writeTime1 = fileInfo.LastWriteTime;
                                            DateTime writeTime2 = finfo1.LastWriteTime;

                                            int compareTo = CompareVersion(tcore_new_ver, tcore_curr_ver);
                                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] tcore_new_ver=" + tcore_new_ver });
                                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] tcore_curr_ver=" + tcore_curr_ver });
                                            if (compareTo > 0)
                                            {
                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] tcore 一般更新" });
                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] time1=" + writeTime1 });
                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] time2=" + writeTime2 });

                                                if (writeTime1 == writeTime2)
                                                {
                                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] 修改時間相同 --> 不更新" });
                                                    bCopy = false;
                                                }
                                                else if (writeTime1 < writeTime2)
                                                {
                                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] 修改時間比较旧 --> 不更新" });
                                                    bCopy = false;
                                                }
                                                else if (writeTime1 > writeTime2)
                                                {
                                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] 修改時間比较新 --> 要更新" });
                                                }
                                            }
                                            else if (compareTo < 0)
                                            {
                                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] tcore 退版 --> 一律更新" });
                                            }
                                        }
                                    }
                                    
                                    // Existing files are overwritten when bCopy holds; a skip is
                                    // logged with the destination root.
                                    if (bCopy)
                                    {
                                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] " + fileInfo.Name + " --> " + i });
                                        fileInfo.CopyTo(dest, true);
                                    }
                                    else
                                    {
                                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyMCDlls] " + fileInfo.Name + " --> " + i + " SKIP!! (version no change or older)" });
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Compares dotted versions segment by segment and returns the first nonzero difference:
        /// negative when v1 is lower, positive when higher, 0 when equal. Missing segments count as
        /// "0" and null as an empty string, so "1.2" equals "1.2.0". Segments that both parse as
        /// long compare numerically, so "1.2.10" is above "1.2.9".
        /// </summary>
        private static int CompareVersion(string v1, string v2)
        {
            string[] p1 = (v1 ?? "").Split('.');
            string[] p2 = (v2 ?? "").Split('.');
            // The loop runs for the longer of the two lists, padding the shorter one with "0".
            for (int i = 0; i < Math.Max(p1.Length, p2.Length); i++)
            {
                string s1 = i < p1.Length ? p1[i].Trim() : "0";
                string s2 = i < p2.Length ? p2[i].Trim() : "0";
                long n1, n2;
                // When either segment is not a whole number, String.Compare (culture-sensitive)
                // decides instead, so "1.a" and "1.b" compare as text.
                int c = (long.TryParse(s1, out n1) && long.TryParse(s2, out n2)) ? n1.CompareTo(n2) : String.Compare(s1, s2);
                if (c != 0)
                {
                    return c;
                }
            }
            return 0;
        }

        private void UpdateTCoreDescription()
        {
        }

        /// <summary>
        /// Applies the AppManager package. After killing the AppManager-family and Apps processes,
        /// it backs up five program folders to "&lt;name&gt;_bak" and extracts the zip straight
        /// into rootDir. On failure it copies the backups back. On success it records
        /// AppManagerCurrVer, deletes the backups and the zip, and sets AppVersion in the main
        /// program's .config. The APPM removal list and AdditionalProcess follow whenever a key and
        /// new version are set.
        /// </summary>
        private void UpdateAppManager(XmlDocument xd, XmlNodeList nodelist)
        {
            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[UpdateAppManager]" });
            try
            {
                if (app_manager_key != "" && app_manager_new_ver != "")
                {
                    string zipFile = updateDir + @"\" + app_manager_key + "." + app_manager_new_ver + ".zip";
                    if (File.Exists(zipFile))
                    {
                        FileInfo fileInfo = new FileInfo(zipFile);
                        if (app_manager_curr_ver != app_manager_new_ver)
                        {
                            if (fileInfo.Length > 0)
                            {
                                // TCore processes are left running here, since this package does
                                // not go into TCoreRelease.
                                if (KillProcess("AppManager") && KillProcess("Apps"))
                                {
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            image_updateInfo.ToolTip = UpdateInfoAppManager;
                                            if (UpdateInfoAppManager != "")
                                            {
                                                image_updateInfo.Visibility = Visibility.Visible;
                                            }
                                            else
                                            {
                                                image_updateInfo.Visibility = Visibility.Collapsed;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                        }
                                        return;
                                    }));

                                    // The header uses AppManagerName from update.xml when given,
                                    // else the localized k001 text.
                                    if (app_manager_name != "")
                                    {
                                        myClass.Name = app_manager_name;
                                    }
                                    else
                                    {
                                        myClass.Name = Func.GetResource("UpdateAppManager.k001", "TC Manager").ToString();
                                    }
                                    myClass.Version = app_manager_new_ver;

                                    myClass.Message = Func.GetResource("UpdateAppManager.k011", "Unziping files. Please wait...").ToString();

                                    myClass.Total = 100;
                                    myClass.Current = 0;

                                    try
                                    {
                                        // Each backup folder is deleted and recreated before
                                        // copying, so it holds only the current contents; filter 1
                                        // leaves out Thumbs.db and *.exe.config names. A missing
                                        // source folder makes CopyTo log the error and clear
                                        // copyFileFlag, which is reset again below before
                                        // extraction.
                                        DirectoryInfo comp_info = new DirectoryInfo(rootDir + "Components");
                                        string comp_destDirectory = rootDir + "Components_bak";
                                        if (Directory.Exists(comp_destDirectory))
                                        {
                                            DeleteDirectory(comp_destDirectory);
                                        }
                                        Directory.CreateDirectory(comp_destDirectory);
                                        CopyTo(comp_info, comp_destDirectory, true, 1);

                                        DirectoryInfo serv_info = new DirectoryInfo(rootDir + "Services");
                                        string serv_destDirectory = rootDir + "Services_bak";
                                        if (Directory.Exists(serv_destDirectory))
                                        {
                                            DeleteDirectory(serv_destDirectory);
                                        }
                                        Directory.CreateDirectory(serv_destDirectory);
                                        CopyTo(serv_info, serv_destDirectory, true, 1);

                                        DirectoryInfo ss_info = new DirectoryInfo(rootDir + "Shared Components");
                                        string ss_destDirectory = rootDir + "Shared Components_bak";
                                        if (Directory.Exists(ss_destDirectory))
                                        {
                                            DeleteDirectory(ss_destDirectory);
                                        }
                                        Directory.CreateDirectory(ss_destDirectory);
                                        CopyTo(ss_info, ss_destDirectory, true, 1);

                                        DirectoryInfo sse_info = new DirectoryInfo(rootDir + "Shared Services");
                                        string sse_destDirectory = rootDir + "Shared Services_bak";
                                        if (Directory.Exists(sse_destDirectory))
                                        {
                                            DeleteDirectory(sse_destDirectory);
                                        }
                                        Directory.CreateDirectory(sse_destDirectory);
                                        CopyTo(sse_info, sse_destDirectory, true, 1);

                                        DirectoryInfo comc_info = new DirectoryInfo(rootDir + "Common Components");
                                        string comc_destDirectory = rootDir + "Common Components_bak";
                                        if (Directory.Exists(comc_destDirectory))
                                        {
                                            DeleteDirectory(comc_destDirectory);
                                        }
                                        Directory.CreateDirectory(comc_destDirectory);
                                        CopyTo(comc_info, comc_destDirectory, true, 1);

                                        // The five program folders are created if missing, so
                                        // extraction and any later restore have a target.
                                        Directory.CreateDirectory(rootDir + "Components");
                                        Directory.CreateDirectory(rootDir + "Services");
                                        Directory.CreateDirectory(rootDir + "Shared Components");
                                        Directory.CreateDirectory(rootDir + "Shared Services");
                                        Directory.CreateDirectory(rootDir + "Common Components");

                                        // Reset after the backups so their failures do not count.
                                        // Nothing between here and the check clears the flag, so
                                        // the outcome rests on UnZip's result.
                                        copyFileFlag = 1;
                                        bool bUnzip = UnZip(zipFile, rootDir, encoding);
                                        if (copyFileFlag == 0 || !bUnzip)
                                        {
                                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "AppManager 更新失敗 回復備份檔" });
                                            myClass.Message = Func.GetResource("UpdateAppManager.k04", "Update failed! Recovering files...").ToString();
                                            // Restore copies each backup over its program folder
                                            // and then deletes the backup. Files added by the
                                            // package stay, because CopyTo only adds and
                                            // overwrites. The zip is kept and no version is
                                            // recorded.
                                            if(Directory.Exists(comp_destDirectory))
                                            {
                                                DirectoryInfo comp_info_b = new DirectoryInfo(comp_destDirectory);
                                                CopyTo(comp_info_b, rootDir + "Components", true, 1);
                                                DeleteDirectory(comp_destDirectory);
                                            }

                                            if(Directory.Exists(serv_destDirectory))
                                            {
                                                DirectoryInfo serv_info_b = new DirectoryInfo(serv_destDirectory);
                                                CopyTo(serv_info_b, rootDir + "Services", true, 1);
                                                DeleteDirectory(serv_destDirectory);
                                            }

                                            if(Directory.Exists(ss_destDirectory))
                                            {
                                                DirectoryInfo ss_info_b = new DirectoryInfo(ss_destDirectory);
                                                CopyTo(ss_info_b, rootDir + "Shared Components", true, 1);
                                                DeleteDirectory(ss_destDirectory);
                                            }

                                            if(Directory.Exists(sse_destDirectory))
                                            {
                                                DirectoryInfo sse_info_b = new DirectoryInfo(sse_destDirectory);
                                                CopyTo(sse_info_b, rootDir + "Shared Services", true, 1);
                                                DeleteDirectory(sse_destDirectory);
                                            }

                                            if(Directory.Exists(comc_destDirectory))
                                            {
                                                DirectoryInfo ss_info_b = new DirectoryInfo(comc_destDirectory);
                                                CopyTo(ss_info_b, rootDir + "Common Components", true, 1);
                                                DeleteDirectory(comc_destDirectory);
                                            }
                                        }
                                        else
                                        {
                                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "更新update.xml (AppManagerCurrVer=" + app_manager_new_ver + ")" });
                                            // Records the new version in the shared document,
                                            // saved to the decrypted copy when one exists.
                                            foreach (XmlNode item in nodelist)
                                            {
                                                XmlAttributeCollection xac = item.Attributes;
                                                if (xac[0].Value == "AppManagerCurrVer")
                                                {
                                                    xac[1].Value = app_manager_new_ver;
                                                }
                                            }
                                            if (File.Exists(updateInfoFileName_decrypt))
                                            {
                                                xd.Save(updateInfoFileName_decrypt);
                                            }
                                            else
                                            {
                                                xd.Save(updateInfoFileName);
                                            }
                                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "更新update.xml 完成" });

                                            // Backup and zip removal errors are ignored, because
                                            // the update itself has already succeeded.
                                            try
                                            {
                                                if(Directory.Exists(comp_destDirectory))
                                                {
                                                    DeleteDirectory(comp_destDirectory);
                                                }
                                                if(Directory.Exists(serv_destDirectory))
                                                {
                                                    DeleteDirectory(serv_destDirectory);
                                                }
                                                if(Directory.Exists(ss_destDirectory))
                                                {
                                                    DeleteDirectory(ss_destDirectory);
                                                }
                                                if(Directory.Exists(sse_destDirectory))
                                                {
                                                    DeleteDirectory(sse_destDirectory);
                                                }
                                                if(Directory.Exists(comc_destDirectory))
                                                {
                                                    DeleteDirectory(comc_destDirectory);
                                                }
                                                DeleteZipFile(updateDir, app_manager_key);
                                            }
                                            catch (Exception)
                                            {
                                            }

                                            // Config choice mirrors the program choice in
                                            // DoUpdate. It is the first existing FinalExeName
                                            // entry with ".config" appended, otherwise the last
                                            // existing fixed name, with AppManager.exe.config as
                                            // the starting value.
                                            string appConfigFileName = "";
                                            string finalExeName = Prop.FinalExeName;
                                            if (finalExeName != "")
                                            {
                                                string[] exeNames = finalExeName.Split(',');
                                                for (int i = 0; i < exeNames.Length; i++)
                                                {
                                                    if (File.Exists(rootDir + exeNames[i] + ".config"))
                                                    {
                                                        appConfigFileName = rootDir + exeNames[i] + ".config";
                                                        break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                appConfigFileName = rootDir + "AppManager.exe.config";
                                                if (File.Exists(rootDir + "AlgoStars.exe.config"))
                                                {
                                                    appConfigFileName = rootDir + "AlgoStars.exe.config";
                                                }
                                                if (File.Exists(rootDir + "MCTrader.exe.config"))
                                                {
                                                    appConfigFileName = rootDir + "MCTrader.exe.config";
                                                }
                                                if (File.Exists(rootDir + "JALRELOR.exe.config"))
                                                {
                                                    appConfigFileName = rootDir + "JALRELOR.exe.config";
                                                }
                                                if (File.Exists(rootDir + "AlgoMaster.exe.config"))
                                                {
                                                    appConfigFileName = rootDir + "AlgoMaster.exe.config";
                                                }
                                            }

                                            if (File.Exists(appConfigFileName))
                                            {
                                                try
                                                {
                                                    // Finds the first <setting name="AppVersion">
                                                    // anywhere in the config and writes the new version
                                                    // into its <value> child. A config without that
                                                    // setting is left unchanged.
                                                    XDocument updateDoc = XDocument.Load(appConfigFileName);
                                                    XElement appSettingElement = updateDoc.Descendants("setting").Where(element => (string)element.Attribute("name") == "AppVersion").FirstOrDefault();

                                                    if (appSettingElement != null)
                                                    {
                                                        appSettingElement.Element("value").Value = app_manager_new_ver;

                                                        // Save to File
                                                        updateDoc.Save(appConfigFileName);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // An error anywhere in backup, extraction or bookkeeping
                                        // deletes the zip without recording the version.
                                        Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                        DeleteZipFile(updateDir, app_manager_key);
                                    }
                                }
                            }
                            else
                            {
                                DeleteZipFile(updateDir, app_manager_key);
                            }
                        }
                        else
                        {
                            DeleteZipFile(updateDir, app_manager_key);
                        }
                    }
                    // Runs even when no zip was present.
                    DeleteAPPMRemoveFiles();
                    // Runs after the removal list, so config files are added only for program
                    // names still present.
                    AdditionalProcess();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Returns the full paths of files directly inside dir whose names match name once spaces
        /// are removed from both; "My App.lnk" matches "MyApp.lnk". A missing folder gives an empty
        /// list, and errors are logged without throwing.
        /// </summary>
        private List<string> SearchFile(string dir, string name)
        {
            List<string> list = new List<string>();

            try
            {
                if (Directory.Exists(dir))
                {
                    string[] fileNames = Directory.GetFiles(dir);

                    foreach (string fileName in fileNames)
                    {
                        try
                        {
                            FileInfo fileInfo = new FileInfo(fileName);
                            // 刪除空白後比較檔名
                            if (fileInfo.Name.Replace(" ", "") == name.Replace(" ", ""))
                            {
                                list.Add(fileName);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            return list;
        }

        /// <summary>
        /// Keeps one desktop shortcut to the main program up to date when ShowApps is "1", which is
        /// also its default. The name comes from the program's file description plus a SIM marker
        /// and a culture postfix. Existing shortcuts with that name on the common and user desktops
        /// are kept when target, arguments and icon already match. Otherwise they are deleted once
        /// a trial shortcut saves. A new shortcut is written only when none was kept.
        /// </summary>
        private void CreateAPPMShortCut()
        {
            try
            {
                if(Func.GetAppGlobalPermanentData("ShowApps", "1", false) == "1")
                {
                    FileVersionInfo fileInfo = null;
                    string finalExeName = Prop.FinalExeName;
                    // Version info comes from the first existing FinalExeName entry, otherwise
                    // from the last existing of the fixed names, with Launcher.exe checked last.
                    if (finalExeName != "")
                    {
                        string[] exeNames = finalExeName.Split(',');
                        for (int i = 0; i < exeNames.Length; i++)
                        {
                            if (File.Exists(Prop.AppRootPath + exeNames[i]))
                            {
                                fileInfo = FileVersionInfo.GetVersionInfo(Prop.AppRootPath + exeNames[i]);
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (File.Exists(Prop.AppRootPath + "AppManager.exe"))
                        {
                            fileInfo = FileVersionInfo.GetVersionInfo(Prop.AppRootPath + "AppManager.exe");
                        }
                        if (File.Exists(Prop.AppRootPath + "AlgoStars.exe"))
                        {
                            fileInfo = FileVersionInfo.GetVersionInfo(Prop.AppRootPath + "AlgoStars.exe");
                        }
                        if (File.Exists(Prop.AppRootPath + "MCTrader.exe"))
                        {
                            fileInfo = FileVersionInfo.GetVersionInfo(Prop.AppRootPath + "MCTrader.exe");
                        }
                        if (File.Exists(Prop.AppRootPath + "JALRELOR.exe"))
                        {
                            fileInfo = FileVersionInfo.GetVersionInfo(Prop.AppRootPath + "JALRELOR.exe");
                        }
                        if (File.Exists(Prop.AppRootPath + "AlgoMaster.exe"))
                        {
                            fileInfo = FileVersionInfo.GetVersionInfo(Prop.AppRootPath + "AlgoMaster.exe");
                        }
                        if (File.Exists(Prop.AppRootPath + "Launcher.exe"))
                        {
                            fileInfo = FileVersionInfo.GetVersionInfo(Prop.AppRootPath + "Launcher.exe");
                        }
                    }
                    
                    // The FileDescription of the chosen program's version resource becomes the
                    // base of the shortcut name.
                    string description = fileInfo.FileDescription;

                    // For example, description "Trader", a SIM session and postfix " Beta" give
                    // "Trader(SIM) Beta.lnk" with the default k11 text.
                    string shortcutName = description + (SessionType == "SIM" ? Func.GetResource("UpdateAppManager.k11", "(SIM)").ToString() : "") + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", true) + ".lnk";
                    string shortcutName_noSpace = description + (SessionType == "SIM" ? Func.GetResource("UpdateAppManager.k11", "(SIM)").ToString() : "") + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", true).Replace(" ", "") + ".lnk";
                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] shortcutName=" + shortcutName });
                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] shortcutName_noSpace=" + shortcutName_noSpace });

                    // New shortcuts are written to the current user's desktop, never to the common
                    // one.
                    string linkFile = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\" + shortcutName;
                    string linkFile_noSpace = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\" + shortcutName_noSpace;

                    // Both desktops are searched with the same name. SearchFile ignores spaces, so
                    // shortcuts differing only in spacing are found too.
                    List<string> listCommonDesktop = SearchFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), shortcutName);
                    List<string> listNormalDesktop = SearchFile(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), shortcutName);

                    // Target choice: the first existing FinalExeName entry, or else the fixed
                    // names in if/else-if order, so here the first existing name wins and
                    // AppManager.exe is the fallback.
                    ShellLink shortcut = new ShellLink();
                    string finalExeName2 = Prop.FinalExeName;
                    if (finalExeName2 != "")
                    {
                        string[] exeNames2 = finalExeName2.Split(',');
                        for (int i = 0; i < exeNames2.Length; i++)
                        {
                            if (File.Exists(Prop.AppRootPath + exeNames2[i]))
                            {
                                shortcut.Target = Prop.AppRootPath + exeNames2[i];
                                break;
                            }
                        }
                    }
                    else if(File.Exists(Prop.AppRootPath + "AlgoStars.exe"))
                    {
                        shortcut.Target = Prop.AppRootPath + "AlgoStars.exe";
                    }
                    else if (File.Exists(Prop.AppRootPath + "MCTrader.exe"))
                    {
                        shortcut.Target = Prop.AppRootPath + "MCTrader.exe";
                    }
                    else if (File.Exists(Prop.AppRootPath + "JALRELOR.exe"))
                    {
                        shortcut.Target = Prop.AppRootPath + "JALRELOR.exe";
                    }
                    else if (File.Exists(Prop.AppRootPath + "AlgoMaster.exe"))
                    {
                        shortcut.Target = Prop.AppRootPath + "AlgoMaster.exe";
                    }
                    else
                    {
                        shortcut.Target = Prop.AppRootPath + "AppManager.exe";
                    }
                    // The same Launcher.exe substitution as in DoUpdate follows, so the shortcut
                    // and the program DoUpdate starts stay aligned.
                    if (shortcut.Target.Contains("MCTrader.exe") && File.Exists(Prop.AppRootPath + "Launcher.exe"))
                    {
                        shortcut.Target = Prop.AppRootPath + "Launcher.exe";
                    }
                    if (shortcut.Target.Contains("JALRELOR.exe") && File.Exists(Prop.AppRootPath + "Launcher.exe"))
                    {
                        shortcut.Target = Prop.AppRootPath + "Launcher.exe";
                    }
                    
                    string iconFileName = Prop.AppRootPath + @"UpdateAppManager\AppLogo.ico";
                    // Icon search: the current culture's AppLogo.ico, then the zh-CHS, zh-CHT and
                    // en-US copies in that order.
                    iconFileName = Prop.AppRootPath + Prop.AppCulture + @"\Dictionaries\Images\AppLogo.ico";
                    if (!File.Exists(iconFileName))
                    {
                        iconFileName = Prop.AppRootPath + @"zh-CHS\Dictionaries\Images\AppLogo.ico";
                        if (!File.Exists(iconFileName))
                        {
                            iconFileName = Prop.AppRootPath + @"zh-CHT\Dictionaries\Images\AppLogo.ico";
                        }
                        if (!File.Exists(iconFileName))
                        {
                            iconFileName = Prop.AppRootPath + @"en-US\Dictionaries\Images\AppLogo.ico";
                        }
                    }
                    // A ShortCut.AppLogo setting swaps in a different image file name, searched
                    // through the same culture fallback chain.
                    string postfix = Func.GetAppCommonProperty("ShortCut.AppLogo", "").ToString();
                    if(postfix != "")
                    {
                        iconFileName = Prop.AppRootPath + Prop.AppCulture + @"\Dictionaries\Images\" + postfix;
                        if (!File.Exists(iconFileName))
                        {
                            iconFileName = Prop.AppRootPath + @"zh-CHS\Dictionaries\Images\" + postfix;
                            if (!File.Exists(iconFileName))
                            {
                                iconFileName = Prop.AppRootPath + @"zh-CHT\Dictionaries\Images\" + postfix;
                            }
                            if (!File.Exists(iconFileName))
                            {
                                iconFileName = Prop.AppRootPath + @"en-US\Dictionaries\Images\" + postfix;
                            }
                        }
                    }
                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] iconFileName = " + iconFileName });

                    if (File.Exists(iconFileName))
                    {
                        // The icon path is stored with forward slashes. The comparisons below go
                        // through FileInfo.FullName, which turns them back into backslashes, so
                        // both spellings match. Without any icon file, the target supplies the
                        // icon.
                        shortcut.IconPath = iconFileName.Replace('\\', '/');
                    }
                    else
                    {
                        shortcut.IconPath = shortcut.Target;
                    }

                    //更改工作區名稱
                    string layoutFile = Prop.AppRootPath + "AppLayout_layout1.txt";
                    // Only the first line of AppLayout_layout1.txt is used. Unless it is blank,
                    // "run " plus that line becomes the shortcut's arguments.
                    if (File.Exists(layoutFile))
                    {
                        StreamReader sr = new StreamReader(layoutFile);
                        string line = sr.ReadLine();
                        sr.Close();
                        if (line.Trim() != "")
                        {
                            shortcut.Arguments = @"run " + line;
                        }
                    }

                    // bModify becomes true when an existing shortcut already matches, and then no
                    // new shortcut is written.
                    bool bModify = false;
                    
                    //先刪除舊的圖示
                    if (description == "咏春Pro")
                    {
                        // For one specific description value, a common-desktop shortcut with a
                        // fixed older name is deleted, but only when it points at the same target.
                        string shortcutName_AlgoStars = "AlgoStars 策略星" + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", true).ToString() + ".lnk";
                        List<string> listCommonDesktop_AlgoStars = SearchFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), shortcutName_AlgoStars);
                        try
                        {
                            if (listCommonDesktop_AlgoStars.Count > 0)
                            {
                                ShellLink desktopShortcut = new ShellLink(listCommonDesktop_AlgoStars[0]);
                                if (desktopShortcut.Target == shortcut.Target)
                                {
                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[DeleteOldShorcut] 咏春Pro = " + listCommonDesktop_AlgoStars[0] });
                                    File.Delete(listCommonDesktop_AlgoStars[0]);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] AlgoStars 策略星 刪除失敗 " });
                            Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }

                    // For two other description values, a common-desktop shortcut with a matching
                    // fixed older name is deleted, whatever its target.
                    if (description == "MC 中国版" || description == "MC 中國版")
                    {
                        if (description == "MC 中国版")
                        {
                            string shortcutName_MCProZH = "MC 资管版" + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", true).ToString() + ".lnk";
                            List<string> listCommonDesktop_MCProZH = SearchFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), shortcutName_MCProZH);
                            try
                            {
                                if (listCommonDesktop_MCProZH.Count > 0)
                                {
                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[DeleteOldShorcut] MCProCHS = " + listCommonDesktop_MCProZH[0] });
                                    File.Delete(listCommonDesktop_MCProZH[0]);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] MCProCHS 刪除失敗 " });
                                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }
                        else if (description == "MC 中國版")
                        {
                            string shortcutName_MCProZT = "MC 資管版" + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", true).ToString() + ".lnk";
                            List<string> listCommonDesktop_MCProZT = SearchFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), shortcutName_MCProZT);
                            try
                            {
                                if (listCommonDesktop_MCProZT.Count > 0)
                                {
                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[DeleteOldShorcut] MCProCHT = " + listCommonDesktop_MCProZT[0] });
                                    File.Delete(listCommonDesktop_MCProZT[0]);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] MCProCHT 刪除失敗 " });
                                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        }
                    }

                    // For each existing shortcut, target and arguments are compared as strings and
                    // the icons by full path. Any difference leads to replacement.
                    foreach(string commonIcon in listCommonDesktop)
                    {
                        ShellLink commonShortcut = new ShellLink(commonIcon);
                        string target_old = commonShortcut.Target;
                        string argus_old = commonShortcut.Arguments;
                        string icon_old = commonShortcut.IconPath;

                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] 1 target_old= " + target_old });
                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] 1 shortcut.Target= " + shortcut.Target });
                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] 1 argus_old= " + argus_old });
                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] 1 shortcut.Arguments= " + shortcut.Arguments });
                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] 1 icon_old= " + icon_old });
                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] 1 shortcut.IconPath= " + shortcut.IconPath });

                        // FileInfo accepts a path without touching the disk, so FullName gives a
                        // normalized form of both icon paths for the comparison.
                        FileInfo fi1 = new FileInfo(icon_old);
                        FileInfo fi2 = new FileInfo(shortcut.IconPath);

                        // An exact match means this shortcut is already correct, and it is left in
                        // place.
                        if (target_old == shortcut.Target && argus_old == shortcut.Arguments && fi1.FullName == fi2.FullName)
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] 1 same Target=" + shortcut.Target + " Arguments=" + shortcut.Arguments + " IconPath=" + shortcut.IconPath });
                            bModify = true;
                        }
                        else
                        {
                            //測試短檔名稱是不是需要修改
                            string linkFile2 = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\" + "temp_" + shortcutName;
                            // A temp_ shortcut is saved as a trial. The old shortcut is deleted
                            // only if that trial file appeared, so where saving fails the old
                            // shortcut survives.
                            try
                            {
                                ShellLink shortcut2 = new ShellLink();
                                shortcut2.IconPath = shortcut.IconPath;
                                shortcut2.Target = shortcut.Target;
                                shortcut2.Arguments = shortcut.Arguments;
                                shortcut2.WorkingDirectory = Prop.AppRootPath;
                                shortcut2.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
                                shortcut2.Save(linkFile2);
                            }
                            catch (Exception)
                            {
                            }
                            // The trial file is removed at once; its only job was to show that a
                            // save here succeeds.
                            if(File.Exists(linkFile2))
                            {
                                File.Delete(linkFile2);
                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] 1 delete old shorcut " + shortcutName + " " + commonIcon });
                                File.Delete(commonIcon);
                            }
                        }
                    }
                    // Same check and replacement for matches on the current user's desktop.
                    foreach (string normalIcon in listNormalDesktop)
                    {
                        ShellLink normalShortcut = new ShellLink(normalIcon);
                        string target_old = normalShortcut.Target;
                        string argus_old = normalShortcut.Arguments;
                        string icon_old = normalShortcut.IconPath;

                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] 2 target_old= " + target_old });
                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] 2 shortcut.Target= " + shortcut.Target });
                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] 2 argus_old= " + argus_old });
                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] 2 shortcut.Arguments= " + shortcut.Arguments });
                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] 2 icon_old= " + icon_old });
                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] 2 shortcut.IconPath= " + shortcut.IconPath });

                        FileInfo fi1 = new FileInfo(icon_old);
                        FileInfo fi2 = new FileInfo(shortcut.IconPath);

                        if (target_old == shortcut.Target && argus_old == shortcut.Arguments && fi1.FullName == fi2.FullName)
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] 2 same Target=" + shortcut.Target + " Arguments=" + shortcut.Arguments + " IconPath=" + shortcut.IconPath });
                            bModify = true;
                        }
                        else
                        {
                            //測試短檔名稱是不是需要修改
                            string linkFile2 = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\" + "temp_" + shortcutName;
                            try
                            {
                                ShellLink shortcut2 = new ShellLink();
                                shortcut2.IconPath = shortcut.IconPath;
                                shortcut2.Target = shortcut.Target;
                                shortcut2.Arguments = shortcut.Arguments;
                                shortcut2.WorkingDirectory = Prop.AppRootPath;
                                shortcut2.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
                                shortcut2.Save(linkFile2);
                            }
                            catch (Exception)
                            {
                            }
                            if (File.Exists(linkFile2))
                            {
                                File.Delete(linkFile2);
                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] 2 delete old shorcut " + shortcutName + " " + normalIcon });
                                File.Delete(normalIcon);
                            }
                        }
                    }
                    //再創新的
                    if (!bModify)
                    {
                        // Written only when no existing shortcut matched. A save failure is logged
                        // and leaves the desktop without this shortcut.
                        try
                        {
                            shortcut.WorkingDirectory = Prop.AppRootPath;
                            shortcut.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] 2 linkFile=" + linkFile });
                            shortcut.Save(linkFile);
                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CreateAPPMShortCut] 2 create new shortcut " + shortcutName });
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// For each of four alternate program names that exists without its own .config, copies
        /// AppManager.exe.config under that name. An existing config is never overwritten. The
        /// first exception stops the remaining checks and is logged.
        /// </summary>
        private void AdditionalProcess()
        {
            try
            {
                if (File.Exists(Prop.AppRootPath + "AlgoStars.exe") && !File.Exists(Prop.AppRootPath + "AlgoStars.exe.config") && File.Exists(Prop.AppRootPath + "AppManager.exe.config"))
                {
                    File.Copy(Prop.AppRootPath + "AppManager.exe.config", Prop.AppRootPath + "AlgoStars.exe.config");
                }
                if (File.Exists(Prop.AppRootPath + "MCTrader.exe") && !File.Exists(Prop.AppRootPath + "MCTrader.exe.config") && File.Exists(Prop.AppRootPath + "AppManager.exe.config"))
                {
                    File.Copy(Prop.AppRootPath + "AppManager.exe.config", Prop.AppRootPath + "MCTrader.exe.config");
                }
                if (File.Exists(Prop.AppRootPath + "JALRELOR.exe") && !File.Exists(Prop.AppRootPath + "JALRELOR.exe.config") && File.Exists(Prop.AppRootPath + "AppManager.exe.config"))
                {
                    File.Copy(Prop.AppRootPath + "AppManager.exe.config", Prop.AppRootPath + "JALRELOR.exe.config");
                }
                if (File.Exists(Prop.AppRootPath + "AlgoMaster.exe") && !File.Exists(Prop.AppRootPath + "AlgoMaster.exe.config") && File.Exists(Prop.AppRootPath + "AppManager.exe.config"))
                {
                    File.Copy(Prop.AppRootPath + "AppManager.exe.config", Prop.AppRootPath + "AlgoMaster.exe.config");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Copies a folder tree file by file, overwriting existing files and creating destination
        /// folders as needed. filter 1 skips Thumbs.db and names containing ".exe.config"; 2 copies
        /// only names containing ".exe" or ".dll"; 0 copies everything; any other value copies
        /// nothing. Every visited file advances the progress count, filtered ones included.
        /// Failures are logged and clear copyFileFlag, except for file copies of the names listed
        /// in the catch; no exception leaves the method.
        /// </summary>
        public void CopyTo(DirectoryInfo source, string destDirectory, bool recursive, int filter = 1)
        {
            try
            {
                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[CopyTo] " + source + " --> " + destDirectory });
                DirectoryInfo dest = new DirectoryInfo(destDirectory);
                if (!dest.Exists)
                {
                    dest.Create();
                }
                
                // Files of this folder are handled before its subfolders, so progress rises folder
                // by folder.
                FileInfo[] fileInfos = source.GetFiles();
                foreach (FileInfo fileInfo in fileInfos)
                {
                    try
                    {
                        // The count is raised before the filter test, so it reaches
                        // total_file_count even when files are skipped.
                        current_file_count++;
                        myClass.Current = current_file_count;
                        
                        if (filter == 1)
                        {
                            // The Thumbs.db test ignores case. The ".exe.config" test is
                            // case-sensitive and matches anywhere in the name.
                            if(fileInfo.Name.ToLower() != "thumbs.db" && !fileInfo.Name.Contains(".exe.config"))
                            {
                                fileInfo.CopyTo(dest.FullName + @"\" + fileInfo.Name, true);
                            }
                        }
                        else if (filter == 2)
                        {
                            // Both tests look for the text anywhere in the lower-cased name, so
                            // "a.dll.bak" also passes.
                            if(fileInfo.Name.ToLower().Contains(".exe") || fileInfo.Name.ToLower().Contains(".dll"))
                            {
                                fileInfo.CopyTo(dest.FullName + @"\" + fileInfo.Name, true);
                            }
                        }
                        else if (filter == 0)
                        {
                            fileInfo.CopyTo(dest.FullName + @"\" + fileInfo.Name, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed copy of any of these seven names is logged but does not mark
                        // the update as failed.
                        if(fileInfo.Name != "WPFToolkit.Extended.dll" && fileInfo.Name != "SevenZipSharp.dll" && fileInfo.Name != "WebModules.dll" && fileInfo.Name != "Microsoft.Windows.Shell.dll" && fileInfo.Name != "MouseKeyboardActivityMonitor.dll" && fileInfo.Name != "pdf.dll" && fileInfo.Name != "verpatch.exe" )
                        {
                            copyFileFlag = 0;
                            Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { "set copyFileFlag=0" });
                        }
                        Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
                
                // With recursive false, only the top-level files are copied.
                if (!recursive)
                    return;
                
                DirectoryInfo[] directoryInfos = source.GetDirectories();
                foreach (DirectoryInfo directoryInfo in directoryInfos)
                {
                    try
                    {
                        // The separator is added only when neither side supplies one. Destination
                        // "D:\A" with child "B" gives "D:\A\B", and destination "D:\A\" gives
                        // "D:\A" + "B", the same path.
                        if (dest.FullName.EndsWith(@"\") || directoryInfo.Name.StartsWith(@"\"))
                        {
                            CopyTo(directoryInfo, dest.FullName + directoryInfo.Name, true, filter);
                        }
                        else
                        {
                            CopyTo(directoryInfo, dest.FullName + @"\" + directoryInfo.Name, recursive, filter);
                        }
                    }
                    catch (Exception ex)
                    {
                        copyFileFlag = 0;
                        Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { "set copyFileFlag=0" });
                        Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
            }
            catch (Exception ex)
            {
                copyFileFlag = 0;
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { "set copyFileFlag=0" });
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Kills processes of the install, chosen by name. "Apps" matches executables under rootDir
        /// + "AppFiles", and "TCore" those under rootDir + "TCoreRelease". "AppManager" matches six
        /// process-name prefixes with executables under rootDir. Any other name matches that prefix
        /// under rootDir. Each kill waits for the process to exit. A process with a null
        /// ExecutablePath throws on StartsWith and is skipped by the per-item catch.
        /// </summary>
        private bool KillProcess(string name)
        {
            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[KillProcess] name=" + name });
            // Process.GetProcesses is joined with WMI on process id because the executable path
            // comes from WMI, while the kill is done through the Process object.
            using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
            using (ManagementObjectCollection collection = searcher.Get())
            {
                foreach (var q in
                        from p in Process.GetProcesses()
                        join mo in collection.Cast<ManagementObject>()
                        on p.Id equals (int)(uint)mo["ProcessId"]
                        select new {
                            Process = p,
                            Path = (string)mo["ExecutablePath"],
                            CommandLine = (string)mo["CommandLine"],
                        })
                {
                    try
                    {
                        // The path tests are case-sensitive prefix checks against rootDir, so a
                        // differently cased path does not match.
                        if(name == "Apps")
                        {
                            if(q.Path.StartsWith(Prop.AppRootPath + "AppFiles"))
                            {
                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[KillProcess] " + q.Path });
                                q.Process.Kill();
                                q.Process.WaitForExit();
                            }
                        }
                        else if(name == "AppManager")
                        {
                            // The six prefixes are the candidate program names plus Launcher. The
                            // path check keeps copies installed elsewhere running.
                            if((q.Process.ProcessName.StartsWith("AppManager") || q.Process.ProcessName.StartsWith("AlgoStars") || q.Process.ProcessName.StartsWith("MCTrader") || q.Process.ProcessName.StartsWith("JALRELOR") || q.Process.ProcessName.StartsWith("AlgoMaster") || q.Process.ProcessName.StartsWith("Launcher")) && q.Path.StartsWith(Prop.AppRootPath))
                            {
                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[KillProcess] " + q.Path });
                                q.Process.Kill();
                                q.Process.WaitForExit();
                            }
                        }
                        else if (name == "TCore")
                        {
                            // Every process started from the TCoreRelease folder is stopped,
                            // whatever its name.
                            if (q.Path.StartsWith(Prop.AppRootPath + "TCoreRelease"))
                            {
                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[KillProcess] " + q.Path });
                                q.Process.Kill();
                                q.Process.WaitForExit();
                            }
                        }
                        else
                        {
                            // Generic case: process-name prefix plus an executable under rootDir.
                            if (q.Process.ProcessName.StartsWith(name) && q.Path.StartsWith(Prop.AppRootPath))
                            {
                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[KillProcess] " + q.Path });
                                q.Process.Kill();
                                q.Process.WaitForExit();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Always true on a normal return, so the && chains at call sites stop only when the
            // WMI query throws.
            return true;
        }

        /// <summary>
        /// decompress archive from source path to destination path
        /// Remark: This function invokes 7z.exe to do decompressing job
        /// </summary>
        /// <param name="zipFilePath">Source path of an archive file</param>
        /// <param name="destinationPath">A local folder to save the extracated files</param>
        /// <returns>bool value. Success(True) or Fail(False)</returns>
        private bool UnZip(string zipFilePath, string destinationPath, Encoding encoding)
        {
            // Clears error_flag and then extracts with 7z.exe from the
            // UpdateAppManager\Components\7z folder. Returns false for an empty path, a missing
            // 7z.exe, or an exception while starting it.
            error_flag = 0;
            if (zipFilePath != string.Empty)
            {
                try
                {
                    string todir = destinationPath;
                    if (!Directory.Exists(todir))
                    {
                        Directory.CreateDirectory(todir);
                    }

                    try
                    {
                        string path7zdir = todir;
                        string path7zfilename = zipFilePath;
                        // The tool is looked up under the install root, not on PATH.
                        string path7zexename = Prop.AppRootPath + @"UpdateAppManager\Components\7z\7z.exe";
                        if (File.Exists(path7zexename))
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "UnZip by 7z.exe" });
                            // Error lines collected by process7z_ErrorDataReceived start from an
                            // empty list for this run.
                            list_error_file.Clear();
                     
                            Process unzip7z = new Process();
                            unzip7z.StartInfo.FileName = path7zexename;
                            // "x" extracts with full paths, -o names the output folder (no space
                            // after the switch), -y answers yes to every prompt, and -bsp1 sends
                            // progress percentages to standard output, where the output handler
                            // reads them.
                            unzip7z.StartInfo.Arguments = "x \"" + path7zfilename + "\" -o\"" + path7zdir + "\" -y -bsp1";
                            unzip7z.StartInfo.UseShellExecute = false;
                            unzip7z.StartInfo.RedirectStandardOutput = true;
                            unzip7z.StartInfo.RedirectStandardError = true;
                            unzip7z.StartInfo.CreateNoWindow = true;
                            unzip7z.OutputDataReceived += new DataReceivedEventHandler(process7z_OutputDataReceived);
                            unzip7z.ErrorDataReceived += new DataReceivedEventHandler(process7z_ErrorDataReceived);
                            unzip7z.Start();
                            unzip7z.BeginOutputReadLine();
                            unzip7z.BeginErrorReadLine();
                            // The parameterless WaitForExit also waits until the asynchronous
                            // output and error handlers have reached end of stream, so error_flag
                            // and list_error_file are complete afterwards. The exit code is not
                            // consulted; only standard-error output marks failure.
                            unzip7z.WaitForExit();

                            // The bar is shown full for 300 ms before the caller resets it for
                            // copying.
                            myClass.Current = 100;
                            System.Threading.Thread.Sleep(300);
                        }
                        else
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "解壓縮失敗 7z.exe 不存在" });
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { "解壓縮失敗" + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace });
                        return false;
                    }

                    try
                    {
                        // Retry once. Each path named on standard error that still exists is moved
                        // into WaitForDelete under a GUID-prefixed name, and the whole archive is
                        // extracted again. The moved files are deleted at the start of the next
                        // DoUpdate.
                        if (error_flag == 1)
                        {
                            error_flag = 0;
                            string tmpdestdir = Prop.AppRootPath + @"WaitForDelete\";
                            if (!Directory.Exists(tmpdestdir))
                            {
                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "create WaitForDelete" });
                                Directory.CreateDirectory(tmpdestdir);
                            }

                            foreach(string file in list_error_file)
                            {
                                if(File.Exists(file))
                                {
                                    FileInfo finfo1 = new FileInfo(file);
                                    Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "move block file " + file + " --> " + tmpdestdir + finfo1.Name });
                                    // The GUID prefix keeps equal names from different folders
                                    // apart; two files called "a.dll" cannot collide in
                                    // WaitForDelete.
                                    File.Move(file, tmpdestdir + Guid.NewGuid() + finfo1.Name);
                                }
                            }

                       
                            string path7zdir = todir;
                            string path7zfilename = zipFilePath;
                            string path7zexename = Prop.AppRootPath + @"UpdateAppManager\Components\7z\7z.exe";
                            if (File.Exists(path7zexename))
                            {
                                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "UnZip by 7z.exe" });
                                list_error_file.Clear();

                                Process unzip7z = new Process();
                                unzip7z.StartInfo.FileName = path7zexename;
                                unzip7z.StartInfo.Arguments = "x \"" + path7zfilename + "\" -o\"" + path7zdir + "\" -y -bsp1";
                                unzip7z.StartInfo.UseShellExecute = false;
                                unzip7z.StartInfo.RedirectStandardOutput = true;
                                unzip7z.StartInfo.RedirectStandardError = true;
                                unzip7z.StartInfo.CreateNoWindow = true;
                                unzip7z.OutputDataReceived += new DataReceivedEventHandler(process7z_OutputDataReceived);
                                unzip7z.ErrorDataReceived += new DataReceivedEventHandler(process7z_ErrorDataReceived);
                                unzip7z.Start();
                                unzip7z.BeginOutputReadLine();
                                unzip7z.BeginErrorReadLine();
                                unzip7z.WaitForExit();

                                myClass.Current = 100;
                                System.Threading.Thread.Sleep(300);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // false only if the retry also produced error output. Exceptions inside the
                    // retry block are swallowed.
                    if (error_flag == 1)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Runs on a thread-pool thread for each standard-error line of 7z.exe. Any non-blank line
        /// sets error_flag. The text after the last colon is taken as a file path, so "message :
        /// name" adds "name". A null line marks end of stream and is ignored.
        /// </summary>
        private void process7z_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                Trace.WriteLine( "[process7z_ErrorDataReceived] " + e.Data);
                if (e.Data != null && e.Data.Trim().Length>0)
                {
                    error_flag = 1;
                    // Split always returns at least one element, so the last element exists even
                    // for a line without colons; that whole line is then added.
                    string[] list = e.Data.Split(':');
                    if(list != null && list.Length>0)
                    {
                        list_error_file.Add(list[list.Length-1].Trim());
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        
        /// <summary>
        /// Turns 7z.exe progress lines into the bar value. The text before the first "%" is parsed
        /// as a number and capped at myClass.Total. A line such as " 37% 3 - a.dll" sets Current to
        /// 37; lines without "%", or with a non-numeric prefix, are ignored.
        /// </summary>
        void process7z_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                Trace.WriteLine( "[process7z_OutputDataReceived] " + e.Data);
                if ( e.Data != null && e.Data.Length>0 && e.Data.IndexOf( "%" ) >= 0 )
                {
                    // double.TryParse accepts the leading spaces that 7z.exe puts before the
                    // percentage.
                    string[] porcess = e.Data.Split( '%' );
                    double processnum = 0;
                    if ( double.TryParse( porcess[ 0 ], out processnum ) )
                    {
                        // The cap keeps Current within the bar when Total is below 100.
                        if(processnum > myClass.Total)
                        {
                            processnum = myClass.Total;
                        }
                        myClass.Current = processnum;
                        Trace.WriteLine( "[process7z_OutputDataReceived] myClass.Current " + myClass.Current);
                    }
                }
            }
            catch ( Exception ex )
            {
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Deletes a folder tree bottom-up, setting each file's attributes to Normal first so
        /// read-only files can be deleted. Every failure is logged and skipped. A locked file
        /// therefore stays, and the final non-recursive Directory.Delete then fails and is logged
        /// too. No exception leaves the method.
        /// </summary>
        private void DeleteDirectory(string target_dir)
        {
            try
            {
                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[DeleteDirectory] target_dir=" + target_dir });
                string[] files = Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);

                foreach (string file in files)
                {
                    try
                    {
                        Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, this, new string[] { "[DeleteDirectory] delete file " + file });
                        // Clearing attributes first is what lets File.Delete remove read-only
                        // files.
                        File.SetAttributes(file, FileAttributes.Normal);
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { "[DeleteDirectory]......1 " + ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }

                // Subfolders are emptied by recursion before this folder's own Directory.Delete,
                // which only succeeds on an empty folder.
                foreach (string dir in dirs)
                {
                    try
                    {
                        DeleteDirectory(dir);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { "[DeleteDirectory]......2 " + ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }

                try
                {
                    // false means non-recursive: anything left inside makes this call throw, and
                    // that is logged.
                    Directory.Delete(target_dir, false);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { "[DeleteDirectory]......3 " + ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { "[DeleteDirectory]......4 " + ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void ClearTCoreDirectory(string target_dir, List<string> exclude_files)
        {
            try
            {
                string[] files = Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);
                
                foreach (string file in files)
                {
                    try
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                        FileInfo fi = new FileInfo(file);
                        if (exclude_files.Contains(fi.Name))
                        {
                            continue;
                        }
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Deletes every file directly in path whose name contains filename, ignoring case, so all
        /// downloaded versions of a package go at once. The AppManager key also matches the
        /// ".PermanentData" and ".Files" zip names built from it. There is no catch here, so errors
        /// reach the caller.
        /// </summary>
        private void DeleteZipFile(string path, string filename)
        {
            string[] fileNames = Directory.GetFiles(path);
            foreach (string name in fileNames)
            {
                // Only the file name is tested, not the folder part of the path.
                if(Path.GetFileName(name).ToUpper().Contains(filename.ToUpper()))
                {
                    File.Delete(name);
                }
            }
        }
        
        /// <summary>
        /// Writes key=value under [section] of an INI file through the Win32
        /// WritePrivateProfileString function, which creates the file or section when missing. An
        /// exception from the call clears copyFileFlag and shows a message box.
        /// </summary>
        private static void WriteINISetting(string iniFilePath, string section, string key, string value)
        {
            try
            {
                Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, null, new string[] { iniFilePath + " set " + key + " = " + value });
                WritePrivateProfileString(section, key, value, iniFilePath);
            }
            catch (Exception)
            {
                copyFileFlag = 0;
                Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, null, new string[] { "set copyFileFlag=0" });
                MessageBox.Show("Update TCore SystemSettings.ini error!!");
            }
        }

        /// <summary>
        /// Unicode import of the Win32 INI writer. SetLastError keeps the error code available to
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool WritePrivateProfileString(string lpAppName,
            string lpKeyName, string lpString, string lpFileName);

        /// <summary>
        /// Returns the MD5 digest of the ASCII bytes of input as 32 lowercase hex characters, two
        /// per byte. Any exception yields an empty string.
        /// </summary>
        static string CreateMD5Hash(string input)
        {
            try
            {
                // Use input string to calculate MD5 hash
                using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                {
                    byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
                    byte[] hashBytes = md5.ComputeHash(inputBytes);

                    Array.Clear(inputBytes, 0, inputBytes.Length);

                    // Convert the byte array to hexadecimal string
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < hashBytes.Length; i++)
                    {
                        // "x2" pads each byte to two digits, so byte 10 becomes "0a" and the
                        // result is always 32 characters.
                        sb.Append(hashBytes[i].ToString("x2"));
                    }
                    return sb.ToString();
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Native file encryption entry points in EncryptInterface.dll, called with the cdecl
        /// convention. Each takes a source path, a destination path and the key string, and writes
        /// its result to the destination file.
        /// </summary>
        [DllImport("EncryptInterface.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AesEncryptFile(string sourceFile, string encryptFile, string CryptoKey);

        [DllImport("EncryptInterface.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AesDecryptFile(string encryptFile, string decryptFile, string CryptoKey);

        /// <summary>
        /// Reads update.xml into a key/value collection for the constructor. When the first line
        /// lacks "&lt;root&gt;", the file is decrypted to update_decrypt.xml first. That decrypted
        /// copy is deleted afterwards, so DoUpdate later creates a fresh one. Errors are logged,
        /// and the collection is returned as far as it was filled.
        /// </summary>
        private static I4Framework.Serializable.Property<string, string> ReadUpdateXml()
        {
            I4Framework.Serializable.Property<string, string> propertyCollection = new I4Framework.Serializable.Property<string, string>();
            try
            {
                string fileName = Prop.AppRootPath + @"update.xml";
                string decryptFileName = Prop.AppRootPath + @"update_decrypt.xml";
              
                if (File.Exists(fileName))
                {
                    XmlTextReader xmlReader = null;
                    try
                    {
                        if (File.ReadLines(fileName).ToList()[0].Trim().ToLower().Contains("<root>"))
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, null, new string[] { "[ShowUpdateButtonToolTip] update.xml is decrypt file" });
                            xmlReader = new XmlTextReader(fileName);
                        }
                        else
                        {
                            Func.SystemLogger(LogStatus.LOG4NET_DEBUG_LEVEL, null, new string[] { "[ShowUpdateButtonToolTip] update.xml is encrypt file" });
                            AesDecryptFile(fileName, decryptFileName, cryptoKey);
                            xmlReader = new XmlTextReader(decryptFileName);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // The collection reads the property elements from whichever reader was opened
                    // above, plain or decrypted.
                    propertyCollection.ReadXml(xmlReader);
                    xmlReader.Close();

                    try
                    {
                        // The decrypted copy is removed so no plain copy of update.xml stays on
                        // disk between the constructor and DoUpdate.
                        if (File.Exists(decryptFileName))
                        {
                            File.Delete(decryptFileName);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
               Func.SystemLogger(LogStatus.LOG4NET_ERR_LEVEL, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return propertyCollection;
        }

        /// <summary>
        /// Bindable progress state for the window. Every setter raises PropertyChanged for its own
        /// name, and Current also raises it for PercentString, so the percentage text follows the
        /// bar.
        /// </summary>
        public class MyClass : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// The event field is read at call time; with no subscribers nothing is raised.
            /// </summary>
            protected void Notify(string propertyName)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            double current;
            /// <summary>
            /// Bar position. Values come from the 7z.exe percentages during extraction and from the
            /// file counter during copying.
            /// </summary>
            public double Current
            {
                get
                {
                    return current;
                }
                set
                {
                    current = value;
                    Notify("Current");
                    Notify("PercentString");
                }
            }

            double total;
            /// <summary>
            /// Bar maximum: 100 during extraction, the file count during copying. Changing it
            /// raises only "Total", so PercentString refreshes at the next Current change.
            /// </summary>
            public double Total
            {
                get
                {
                    return total;
                }
                set
                {
                    total = value;
                    Notify("Total");
                }
            }

            string name;
            public string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    name = value;
                    Notify("Name");
                }
            }

            string version;
            public string Version
            {
                get
                {
                    return version;
                }
                set
                {
                    version = value;
                    Notify("Version");
                }
            }

            string message;
            public string Message
            {
                get
                {
                    return message;
                }
                set
                {
                    message = value;
                    Notify("Message");
                }
            }

            /// <summary>
            /// Current as a percentage of Total with two decimals: Current 37 of Total 100 gives
            /// "37.00 %", and 10 of 40 gives "25.00 %". The setter ignores any value.
            /// </summary>
            public string PercentString
            {
                get
                {
                    return ( ( ( Current * 100 ) / total ).ToString( "f2" ) + " %" );
                }
                set
                {
                }
            }
        }
    }
}
