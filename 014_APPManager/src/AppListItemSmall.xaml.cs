/*
 * Shows one app as a row in the app management list and drives its install, update, cancel and
 * uninstall. The constructor reads the app's local AppInfo.xml and picks a state: installed
 * (version check, icon, auto-run), unreadable (folder deleted, app fetched again) or absent
 * (install button only). DoUpdate starts a DownloadingApp whose failed, download-completed and
 * installed events come back here and are passed through the Dispatcher, so buttons, the matching
 * AppListItemBig or AppListItemBig2 items and AppInfoPage2 can be reset or synced. State is shared
 * through static MainContent members such as update_queue, hash_update_app, list_keepAliveAppID
 * and dict_autoRunAppID. DoUpdate queues the app instead of starting it while any row in
 * MainContent.list_appListItemSmall has isUpdateing set, and progress arrives as broadcast
 * messages keyed by appId.
 */
using I4Framework;
using static I4Framework.Define;
using I4Framework.Serializable;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using APPManager.Download;
using System.Windows.Threading;

namespace APPManager {
	/// <summary>
	/// AppListItemSmall.xaml 的互動邏輯
	/// </summary>
	public partial class AppListItemSmall : UserControl {
		/// <summary>
		/// Status value from the server list; it is handed to DownloadingApp and copied onto the
		/// matching large list item after an install.
		/// </summary>
		public string statusCode = "";
        /// <summary>
        /// Set once in the constructor from MainContent.UpdateBeta and the OnlyRelease property;
        /// the cases are traced there.
        /// </summary>
        public bool isReview = false;
        public bool needUpdate = false;
        /// <summary>
        /// Filled only when the icon comes from a download in appImg_OnCompletedEvent; it stays
        /// null when LoadExistImage reads AppImg.png from disk.
        /// </summary>
        public System.Drawing.Image IconImage;
		/// <summary>
		/// When true, every button reset in this class keeps btn_delete disabled, so an app flagged
		/// TSR in AppInfo.xml cannot be uninstalled from this row.
		/// </summary>
		public bool TSR = false;
		/// <summary>
		/// True from DoUpdate's start until the failed event, the installed event or a cancel;
		/// DoUpdate scans every small row for it and queues the app when another row is busy.
		/// </summary>
		public bool isUpdateing = false;
		/// <summary>
		/// Created anew by each DoUpdate that gets past the running and queue checks;
		/// btn_cancel_Click does nothing beyond re-enabling the row while it is still null.
		/// </summary>
		private DownloadingApp downloadingWindow = null;
        /// <summary>
        /// True when the update notes hold more than one non-empty line; together with the 392
        /// width test it decides whether btn_showMore is shown.
        /// </summary>
        public bool multiLine = false;

        public string appId = "";
        public string appName = "";
        public string appVersion = "";
        /// <summary>
        /// Version offered by the server; MainContent.CompareVersion(appVersion, appNewVersion)
        /// returning true is what puts the row into the update-available state.
        /// </summary>
        public string appNewVersion = "";
		public string cate = "";
        /// <summary>
        /// Value of the TIMESTAMP key from AppInfo.xml, or empty when the key is absent or the app
        /// is not installed; DoUpdate passes it to DownloadingApp.
        /// </summary>
        public string appTimeStamp = "";
        /// <summary>
        /// Full path of the installed executable; it stays empty until AppInfo.xml is read, and
        /// DoUpdate hands it to ProcessRunning to stop an update of a running app.
        /// </summary>
        public string ExeFileName = "";
        public string appWorkingPath = "";
        public string IconFileName = "";
        public string forceUpdate = "";
        public string description = "";

		/// <summary>
		/// Set by DoUpdate; with value 1 the installed version is passed to DownloadingApp as an
		/// empty string, so the download is handled as a fresh install.
		/// </summary>
		private int m_install_or_update = 1; // 1:install, 2:update
		/// <summary>
		/// Bound as the DataContext of progress_bar; Ratio runs 0 to 100, where download progress
		/// fills the first half and unzip progress the second half.
		/// </summary>
		public AppListItemData data = new AppListItemData();

        /// <summary>
        /// The attribute only informs designers and serializers and does not set the property, so
        /// it starts at DragDropEffects.None and becomes Copy only after AppInfo.xml has been read.
        /// </summary>
        [DefaultValue(DragDropEffects.None)]
		public DragDropEffects dragDropEffect { get; set; }

        /// <summary>
        /// True for the single row whose update notes are fully shown; btn_showMore_Click sets it
        /// on the clicked row and clears it on every other row.
        /// </summary>
        private bool isExpanded = false;
        /// <summary>
        /// Builds the row from one server list entry. The parameters fill the public fields, then
        /// the presence and readability of AppInfo.xml under AppFilesPath plus appid decides the
        /// installed, reinstall or not-installed state traced below.
        /// </summary>
        public AppListItemSmall(string appid, string appname, string appnewversion, string status_code, string cate, string force_update, string descrip, string updatedAt, string updateInfo) {
			this.InitializeComponent();

            // NewAppManager "1" shows the plain description; "2", or window postfix "4" when
            // NewAppManager is not "1", shows the version, date and notes grid; any other value
            // keeps the XAML defaults.
            if (MainContent.NewAppManager == "1") {
                this.text_description.Visibility = Visibility.Visible;
                this.grid_update_info.Visibility = Visibility.Collapsed;
            } else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4") {
                this.text_description.Visibility = Visibility.Collapsed;
                this.grid_update_info.Visibility = Visibility.Visible;
            }

			// The binding is set before the message registration below, so progress broadcasts
			// that arrive later move the bar at once.
			this.progress_bar.DataContext = this.data;

			this.btn_install.Click += new RoutedEventHandler(this.btn_install_Click);
			this.btn_update.Click += new RoutedEventHandler(this.btn_update_Click);
			this.btn_delete.Click += new RoutedEventHandler(this.btn_delete_Click);
			this.btn_cancel.Click += new RoutedEventHandler(this.btn_cancel_Click);
			this.btn_showMore.Click += new RoutedEventHandler(this.btn_showMore_Click);

			this.appId = appid;
			this.appName = appname;
			this.appNewVersion = appnewversion;
            this.statusCode = status_code;
			this.cate = cate;
            this.forceUpdate = force_update;
            this.description = descrip;

            // Secondary texts are two points smaller than the title; a title at size 14 gives 12
            // for each of these.
            this.text_version.FontSize = this.text.FontSize - 2;
            this.text_newVersion_title.FontSize = this.text.FontSize - 2;
            this.text_updatedAt_title.FontSize = this.text.FontSize - 2;
            this.text_newVersion.FontSize = this.text.FontSize - 2;
            this.text_updatedAt.FontSize = this.text.FontSize - 2;
            this.text_updateInfo.FontSize = this.text.FontSize - 2;

            this.text_newVersion.Text = appNewVersion;
            // Keeps only the text before the first space and turns dashes into slashes, so a value
            // shaped like "YYYY-MM-DD hh:mm" shows as "YYYY/MM/DD"; a value without a space is
            // kept whole apart from the dashes.
            this.text_updatedAt.Text = updatedAt.Split(' ')[0].Replace("-", "/");
            // Runs before the control has been laid out, so ActualWidth is still zero and only
            // multiLine can turn on the show-more button here; the Loaded handler checks again
            // once widths are known.
            SetUpdateInfo(updateInfo, this.description);

            // Cases: UpdateBeta "2" gives true; UpdateBeta "1" gives true only when the
            // OnlyRelease property is "0", and that property falls back to "1" when unset; every
            // other combination gives false.
            if (MainContent.UpdateBeta == "2") {
                this.isReview = true;
            } else if (MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0") {
                this.isReview = true;
            } else {
                this.isReview = false;
            }

            this.text.Text = this.appName;
            this.text_description.Text = this.description;

            // The group names end with this row's appId, and OnFrameworkMessageEx compares
            // incoming groups against the same two names, so rows for different apps ignore each
            // other's progress.
            Func.RegisterMessage(this, "UpdateDownloadProgressBarValue" + appId);
			Func.RegisterMessage(this, "UpdateUnzipProgressBarValue" + appId);

            this.Loaded += new RoutedEventHandler(AppListItemSmall_Loaded);

            // Three outcomes: the file exists and parses (installed row), it exists but
            // GetAppInfoMap returns null or a step throws before infoRead (folder removed and app
            // fetched again), or it is absent (install button only).
            if (File.Exists(MainContent.AppFilesPath + appid + "\\AppInfo.xml")) {
				// Becomes true only once the install paths have been derived, so the catch below
				// removes the folder only when reading failed, not when a later step such as
				// auto-run throws.
				bool infoRead = false;
				try {
                    // The ServiceKey pass has its own catch, so any failure in it is ignored and
                    // the main read through GetAppInfoMap below still runs.
                    try {
                        string appInfoFilePath = MainContent.AppFilesPath + appid + "\\AppInfo.xml";
                        if (File.Exists(appInfoFilePath)) {
                            Property<string, string> appInfo = new Property<string, string>();
                            XmlTextReader reader = new XmlTextReader(appInfoFilePath);
                            appInfo.ReadXml(reader);
                            reader.Close();

                            // An empty decrypt result is handled as a key stored in plain text:
                            // the raw value becomes serviceKey and AppInfo.xml is rewritten with
                            // it encrypted, so the next load decrypts successfully and skips this
                            // rewrite.
                            string serviceKey = Common.RSADecrypt(appInfo["ServiceKey"]);
                            if (string.IsNullOrEmpty(serviceKey)) {
                                serviceKey = appInfo["ServiceKey"];
                                appInfo["ServiceKey"] = Common.RSAEncrypt(serviceKey);
                                XmlTextWriter tr = new XmlTextWriter(appInfoFilePath, System.Text.Encoding.UTF8);
                                tr.Formatting = System.Xml.Formatting.Indented;
                                appInfo.WriteXml(tr);
                                tr.Close();
                            }

                            // Path shape: AppFilesPath, appId, APPDIR and APPEXE plus ".config";
                            // with APPDIR "bin" and APPEXE "run.exe" it ends in
                            // "bin\run.exe.config". Its ServiceKey setting is overwritten with a
                            // freshly encrypted value on every load that finds the file.
                            string appConfFilePath = MainContent.AppFilesPath + appId + "\\" + appInfo["APPDIR"] + "\\" + appInfo["APPEXE"] + ".config";
                            if (File.Exists(appConfFilePath)) {
                                try {
                                    XDocument xmlDoc = XDocument.Load(appConfFilePath);
                                    // Only the first setting element whose name attribute is
                                    // ServiceKey is touched; if that element has no value child,
                                    // the access below throws, the catch logs it and the file is
                                    // left unsaved.
                                    XElement element = xmlDoc.Descendants("setting").
                                        Where(e => (string)e.Attribute("name") == "ServiceKey").
                                        FirstOrDefault();
                                    if (element != null) {
                                        element.Element("value").Value = Common.RSAEncrypt(serviceKey);
                                        xmlDoc.Save(appConfFilePath);
                                    }
                                } catch (Exception ex) {
                                    Func.SystemLogger(LogStatus.ERROR, null, ex.Message + System.Environment.NewLine + ex.StackTrace);
                                }
                            }
                        }
                    } catch (Exception) { }
                    Func.SystemLogger(LogStatus.DEBUG, this, "[AppListItemSmall] GetAppInfoMap 1 " + appId);
                    // The main read: a non-null map means an installed app, while null falls to
                    // the reinstall branch further down unless a download is already showing its
                    // cancel button.
                    Property<string, string> AppInfoMap = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appid + "\\AppInfo.xml", this, true);

                    if (AppInfoMap != null) {
						// appVersion must be set before CheckVersion below, because CheckVersion
						// compares this installed value with the server version.
						appVersion = AppInfoMap["APPVER"];
						text_version.Text = "V" + appVersion;
						if (AppInfoMap.ContainsKey("TIMESTAMP")) {
							appTimeStamp = AppInfoMap["TIMESTAMP"];
						} else {
							appTimeStamp = "";
						}

                        // Both paths share AppFilesPath, appid and APPDIR; ExeFileName adds
                        // APPEXE, and appWorkingPath ends with a backslash so file names can be
                        // appended to it directly.
                        ExeFileName = MainContent.AppFilesPath + appid + "\\" + AppInfoMap["APPDIR"] + "\\" + AppInfoMap["APPEXE"];
                        appWorkingPath = MainContent.AppFilesPath + appId + "\\" + AppInfoMap["APPDIR"] + "\\";
                        // From here on the install counts as readable, so failures in
                        // CheckVersion, icon loading or auto-run are only logged and leave the
                        // folder in place.
                        infoRead = true;
                        IconFileName = MainContent.AppFilesPath + appid + "\\AppImg.ico";
                        dragDropEffect = DragDropEffects.Copy;

                        // Decides between the update-available and up-to-date states and also
                        // publishes update notices and adjusts the tray icon, so it has side
                        // effects beyond this row.
                        CheckVersion(appnewversion);
						LoadExistImage();

						this.image.Cursor = Cursors.Hand;
                        this.image.IsHitTestVisible = true;
                        // Broadcasts the enable message for this appId so other views can let the
                        // installed app be opened.
                        Func.SendMessage(this, MessageType.BROADCAST, null, "EnableAppListItem" + appId);

						// TSR "1" locks uninstall for this row; any other value or a missing key
						// leaves TSR false and delete enabled.
						if (AppInfoMap.ContainsKey("TSR") && AppInfoMap["TSR"] == "1") {
							TSR = true;
							btn_delete.IsEnabled = false;
						}

						// KEEP "1" adds the appId once to the shared keep-alive list; the Contains
						// test prevents duplicates when rows are rebuilt.
						if (AppInfoMap.ContainsKey("KEEP") && AppInfoMap["KEEP"] == "1") {
							if (!MainContent.list_keepAliveAppID.Contains(appId)) {
								MainContent.list_keepAliveAppID.Add(appId);
							}
						}

                        // 自開程式
                        if (AppInfoMap.ContainsKey("AUTO") && AppInfoMap["AUTO"] == "1") {
                            // With AUTO "1", the program to launch is APPDIR plus AUTOEXE when
                            // that key exists, otherwise APPDIR plus APPEXE; the result is stored
                            // in dict_autoRunAppID under appId, replacing any earlier entry.
                            string autoRunProg = "";
                            if (AppInfoMap.ContainsKey("AUTOEXE")) {
                                autoRunProg = MainContent.AppFilesPath + appid + "\\" + AppInfoMap["APPDIR"] + "\\" + AppInfoMap["AUTOEXE"];
                            } else {
                                autoRunProg = MainContent.AppFilesPath + appid + "\\" + AppInfoMap["APPDIR"] + "\\" + AppInfoMap["APPEXE"];
                            }

                            MainContent.dict_autoRunAppID[appId] = autoRunProg;

                            // Launching is skipped only for an auto-run path that contains the
                            // executable name below and only when a running process's path
                            // contains that same name; every other auto-run path is launched.
                            bool launch = true;
                            string tickDownloaderExe = "TickDownloader.exe";
                            if (autoRunProg.Contains(tickDownloaderExe)) {
                                // WMI Win32_Process rows are joined with Process.GetProcesses by
                                // process id to obtain each ExecutablePath; processes whose path
                                // is not readable give null, and the resulting exception in
                                // Contains is caught, so those processes are skipped.
                                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process")) {
                                    using (var results = searcher.Get()) {
                                        var query = from p in Process.GetProcesses()
                                                    join mo in results.Cast<ManagementObject>()
                                                    on p.Id equals (int)(uint)mo["ProcessId"]
                                                    select new {
                                                        Process = p,
                                                        Path = (string)mo["ExecutablePath"],
                                                        CommandLine = (string)mo["CommandLine"],
                                                    };
                                        foreach (var item in query) {
                                            try {
                                                if (item.Path.Contains(tickDownloaderExe)) {
                                                    launch = false;
                                                    break;
                                                }
                                            } catch (Exception) { }
                                        }
                                    }
                                }
                            }
                            
                            // The launch is delegated to the matching large list item:
                            // AppListItemBig when NewAppManager is "1", AppListItemBig2 for the
                            // version type or permission checked below, and nothing is launched in
                            // any other mode even though the path was recorded.
                            if (launch) {
                                bool hasDoUpdate = true;
                                bool showDialog = false;
                                if (MainContent.NewAppManager == "1") {
                                    foreach (AppListItemBig appListItemBig in MainContent.list_appListItemBig) {
                                        if (appListItemBig.appId == appId) {
                                            Func.SystemLogger(LogStatus.DEBUG, this, appid + " AUTO=" + AppInfoMap["AUTO"] + " path=" + autoRunProg);
                                            appListItemBig.ExecuteApp(autoRunProg, false, hasDoUpdate, showDialog);
                                        }
                                    }
                                } else if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission) {
                                    foreach (AppListItemBig2 appListItemBig2 in MainContent.list_appListItemBig2) {
                                        if (appListItemBig2.appId == appId) {
                                            Func.SystemLogger(LogStatus.DEBUG, this, appid + " AUTO=" + AppInfoMap["AUTO"] + " path=" + autoRunProg);
                                            appListItemBig2.ExecuteApp(autoRunProg, false, hasDoUpdate, showDialog);
                                        }
                                    }
                                }
                            } else {
                                Func.SystemLogger(LogStatus.DEBUG, this, appid + " already executed. Do not launch again.");
                            }
                        }
                    } else if (btn_cancel.Visibility != Visibility.Visible) {
						// Reached when the map is null and no download is in progress; the row
						// drops to the install state, the app folder is deleted, and the icon is
						// fetched again because the local AppImg.png went with the folder.
						this.btn_install.Visibility = Visibility.Visible;
						this.btn_update.Visibility = Visibility.Hidden;
						this.btn_delete.Visibility = Visibility.Hidden;
						this.border_new.Visibility = Visibility.Hidden;
						Func.SystemLogger(LogStatus.DEBUG, this, "AppInfo.xml讀取為null，移除App " + appId);
						// The folder is fetched again only when DeleteDirectory reports success;
						// on failure the row just stays in the install state.
						bool deleteResult = MainContent.DeleteDirectory(MainContent.AppFilesPath + appId, this);
						StartDownloadImage(true);
						if (deleteResult) {
							Func.SystemLogger(LogStatus.DEBUG, this, "App移除完畢，自動下載App " + appid);
							// ShowApps "0" hands the reinstall to MainContent.ReDownloadErrorApp;
							// any other value installs directly through DoUpdate in install mode,
							// which can still stop at the system update dialog or wait in the
							// queue.
							if (MainContent.ShowApps == "0") {                                
                                Func.SystemLogger(LogStatus.DEBUG, this, "[AppListItemSmall] info is null -> ReDownloadErrorApp " + appId);
                                MainContent.self.ReDownloadErrorApp(appId);
                            } else {                                
                                DoUpdate(null, 1);
							}
						}
					}
				} catch (Exception ex) {
					// Exceptions from the ServiceKey pass never reach here because of their own
					// catch; this one handles failures from GetAppInfoMap onward.
					Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
					// An install whose info was read stays; only an unreadable one is removed.
					if (!infoRead) {
						this.btn_install.Visibility = Visibility.Visible;
						this.btn_update.Visibility = Visibility.Hidden;
						this.btn_delete.Visibility = Visibility.Hidden;
						this.border_new.Visibility = Visibility.Hidden;
						Func.SystemLogger(LogStatus.DEBUG, this, "讀取AppInfo.xml發生錯誤，移除App " + appId);
						bool deleteResult = MainContent.DeleteDirectory(MainContent.AppFilesPath + appId, this);
                        // Clearing these makes the reinstall below and any later CheckVersion
                        // treat the app as having no installed version and no timestamp.
                        appVersion = "";
                        appTimeStamp = "";
                        StartDownloadImage(true);
						if (deleteResult) {
							Func.SystemLogger(LogStatus.DEBUG, this, "App移除完畢，自動下載App " + appid);
							if (MainContent.ShowApps == "0") {
								MainContent.self.ReDownloadErrorApp(appId);
							} else {
								DoUpdate(null, 1);
							}
						}
					}
				}
			} else {
				// Not installed: the version label shows the server version, and only the install
				// button is visible.
				this.text_version.Text = "V" + appNewVersion;
				this.btn_install.Visibility = Visibility.Visible;
				this.btn_update.Visibility = Visibility.Hidden;
				this.btn_delete.Visibility = Visibility.Hidden;
				this.border_new.Visibility = Visibility.Hidden;
				appVersion = "";
                appTimeStamp = "";
            }

			// Dark resource set: titles turn white and secondary texts take the #d1d1d1 grey; the
			// show-more button takes the ButtonSquare style from the resources.
			if (MainContent.AppExtendedResources == "Dark") {
				text.Foreground = Brushes.White;
				text_version.Foreground = Brushes.White;
				text_newVersion_title.Foreground = new BrushConverter().ConvertFromString("#d1d1d1") as System.Windows.Media.Brush;
                text_newVersion.Foreground = new BrushConverter().ConvertFromString("#d1d1d1") as System.Windows.Media.Brush;
                text_updatedAt_title.Foreground = new BrushConverter().ConvertFromString("#d1d1d1") as System.Windows.Media.Brush;
                text_updatedAt.Foreground = new BrushConverter().ConvertFromString("#d1d1d1") as System.Windows.Media.Brush;
                text_updateInfo.Foreground = new BrushConverter().ConvertFromString("#d1d1d1") as System.Windows.Media.Brush;
                text_description.Foreground = new BrushConverter().ConvertFromString("#d1d1d1") as System.Windows.Media.Brush;
                btn_showMore.Style = Func.GetResource("ButtonSquare", null) as Style;
			}
        }

        /// <summary>
        /// Runs after layout, when text widths are real, so it repeats the show-more decision that
        /// SetUpdateInfo made with zero width.
        /// </summary>
        private void AppListItemSmall_Loaded(object sender, RoutedEventArgs e) {
            try {
                // The constructor may already have started an icon download; when Source is still
                // null at load time, another download thread starts.
                if (this.image.Source == null) {
                    StartDownloadImage(true);
                }

                // Skipped for an expanded row or when show-more is already visible; otherwise
                // multiLine is rebuilt from the displayed notes, which SetUpdateInfo joined with
                // Environment.NewLine, the same CRLF this split uses.
                if (!this.isExpanded && this.btn_showMore.Visibility == Visibility.Collapsed) {
                    string[] stringSeparators = new string[] { "\r\n" };
                    string[] lines = text_updateInfo.Text.Split(stringSeparators, StringSplitOptions.None);
                    string updateInfoText = "";
                    multiLine = false;
                    foreach (string line in lines) {
                        if (line.Length > 0) {
                            if (updateInfoText != "") {
                                updateInfoText += Environment.NewLine;
                                multiLine = true;
                            }
                            updateInfoText += line.Trim();
                            if (lines.Last() == line) {
                                break;
                            }
                        }
                    }
                    // 392 is the width in device-independent units beyond which the single
                    // collapsed line is clipped; wider text or more than one line shows the
                    // show-more button.
                    if (text_updateInfo.ActualWidth > 392 || multiLine) { // 只顯示一句話
                        btn_showMore.Visibility = Visibility.Visible;
                    } else {
                        btn_showMore.Visibility = Visibility.Collapsed;
                    }
                }
            } catch (Exception ex) {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills the notes text. msg2 is used only when msg is exactly empty; lines are split on
        /// CRLF, the first "version:" header (ASCII or full-width colon) is consumed, and the other
        /// non-empty lines are trimmed and joined.
        /// </summary>
        public void SetUpdateInfo(string msg, string msg2) {
            try {
                string msg3 = msg;
                if (msg == "") {
                    msg3 = msg2;
                }
                string[] stringSeparators = new string[] { "\r\n" };
                string[] lines = msg3.Split(stringSeparators, StringSplitOptions.None);
                string version = "";
                string updateInfoText = "";
                multiLine = false;
                // Example: "Version: 1.2\r\nFix A\r\nFix B\r\nVersion: 1.1\r\nOld" shows "Fix A"
                // and "Fix B" on two lines with multiLine true, because the second header ends the
                // loop before "Old".
                foreach (string line in lines) {
                    if (line.Length > 0) {
                        // The header test ignores case and surrounding spaces, so "VERSION:" and "
                        // version：" both count as headers.
                        if (line.Trim().ToLower().StartsWith("version:") || line.Trim().ToLower().StartsWith("version：")) {
                            // A second header ends the parse, so only the notes of the first entry
                            // in the text are shown.
                            if (version != "") {
                                break;
                            }
                            version = line.ToLower().Trim().Replace("version:", "").Replace("version：", "").Replace("update:", Func.GetResource("APPM.k2213", "Update: ").ToString().Trim()).Replace("update：", Func.GetResource("APPM.k2213", "Update: ").ToString().Trim());
                        } else {
                            if (updateInfoText != "") {
                                updateInfoText += Environment.NewLine;
                                multiLine = true;
                            }
                            updateInfoText += line.Trim();
                            if (lines.Last() == line) {
                                break;
                            }
                        }
                    }
                }
                // Setting Text does not update ActualWidth until the next layout pass, so the
                // width test below uses the previous layout; the Loaded handler and
                // btn_showMore_Click repeat it with fresh widths.
                text_updateInfo.Text = updateInfoText;

                // Only a collapsed row without a visible show-more button is re-evaluated; an
                // expanded row keeps its state.
                if (!this.isExpanded && this.btn_showMore.Visibility == Visibility.Collapsed) {
                    if (text_updateInfo.ActualWidth > 392 || multiLine) { // 只顯示一句話
                        btn_showMore.Visibility = Visibility.Visible;
                    } else {
                        btn_showMore.Visibility = Visibility.Collapsed;
                    }
                }
            } catch (Exception ex) {
                Func.SystemLogger(LogStatus.ERROR, this, "[SetUpdateInfo] " + ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Accordion behaviour: every other row is collapsed back to one line and its show-more
        /// button re-evaluated, then this row is opened to full height.
        /// </summary>
        private void btn_showMore_Click(object sender, RoutedEventArgs e) {
            try {
                // The loop casts each child of AppManagement.self.stackPanel to AppListItemSmall;
                // a child of another type throws, the catch logs it, and this row is not expanded.
                foreach (AppListItemSmall appListItem in AppManagement.self.stackPanel.Children) {
                    if (appListItem != this) {
                        appListItem.isExpanded = false;
                        // 60 is the collapsed height of the first row; UpdateLayout forces a
                        // layout pass so ActualWidth is current before the 392 test on the next
                        // line.
                        appListItem.grid_main.RowDefinitions[0].Height = new GridLength(60.0);
                        appListItem.btn_showMore.Visibility = Visibility.Collapsed;
                        appListItem.UpdateLayout();
                        if (appListItem.text_updateInfo.ActualWidth > 392 || appListItem.multiLine) { // 只顯示一句話
                            appListItem.btn_showMore.Visibility = Visibility.Visible;
                        } else {
                            appListItem.btn_showMore.Visibility = Visibility.Collapsed;
                        }
                    }
                }

                // Auto height lets the row grow to the full notes; the show-more button is hidden
                // because there is nothing more to reveal.
                this.grid_main.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
                this.btn_showMore.Visibility = Visibility.Collapsed;
                this.isExpanded = true;
            } catch (Exception ex) {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Cancels this row's download and releases every waiting row. The row is re-enabled first,
        /// even when no download window exists.
        /// </summary>
        public void btn_cancel_Click(object sender, RoutedEventArgs e) {
			try {
                Func.SystemLogger(LogStatus.DEBUG, this, "[btn_cancel_Click] 取消更新 appid=" + appId);
                if (appId != "") {
                    Func.SendMessage(this, MessageType.BROADCAST, null, "EnableAppListItem" + appId);
                }
                if (downloadingWindow != null) {
					// Cleared before the cancel call, so DoUpdate on another row no longer sees
					// this row as busy.
					isUpdateing = false;
					try {
						// The row's buttons are reset only when CancelDownloadApp reports true;
						// the queue is cleared further down in either case.
						if (downloadingWindow.CancelDownloadApp()) {
							btn_install.Visibility = Visibility.Hidden;
							// The update button comes back only when the installed version still
							// compares as older than the server version.
							if (MainContent.CompareVersion(appVersion, appNewVersion)) {
								btn_update.Visibility = Visibility.Visible;
							}
							btn_delete.Visibility = Visibility.Visible;
							btn_install.IsEnabled = true;
							btn_update.IsEnabled = true;
							if (TSR) {
								btn_delete.IsEnabled = false;
							} else {
								btn_delete.IsEnabled = true;
							}
							btn_cancel.Visibility = Visibility.Hidden;
							data.Ratio = 0;
							btn_install.Content = Func.GetResource("APPM.k1803", "Install").ToString();  // "安裝";
							btn_update.Content = Func.GetResource("APPM.k1804", "Update").ToString();  // "更新";
							DownloadInfoIndicator2.Visibility = Visibility.Hidden;
							// Rows whose update button reads the localized "Waiting" text from the
							// same resource key DoUpdate uses are re-enabled and relabelled, so
							// the text comparison is what identifies queued rows.
							foreach (AppListItemSmall child in AppManagement.self.stackPanel.Children) {
								if (child.btn_update.Visibility == Visibility.Visible && child.btn_update.Content.ToString() == Func.GetResource("APPM.k949", "Waiting").ToString()) {  // "等待"
									child.btn_update.IsEnabled = true;
									if (child.TSR) {
										child.btn_delete.IsEnabled = false;
									} else {
										child.btn_delete.IsEnabled = true;
									}
									child.btn_update.Content = Func.GetResource("APPM.k1804", "Update").ToString();  // "更新";
								}
							}
						}
					} catch (Exception ex) {
						Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
					}
					try {
						// Clearing update_queue means queued apps are not started later; the loop
						// then resets every visible update button in list_appListItemSmall,
						// whether or not it was waiting.
						MainContent.update_queue.Clear();
						foreach (AppListItemSmall child in MainContent.list_appListItemSmall) {
							if (child.btn_update.Visibility == Visibility.Visible) {
								child.btn_update.IsEnabled = true;
								child.btn_update.Content = Func.GetResource("APPM.k1804", "Update").ToString();  // "更新";
								if (child.TSR) {
									child.btn_delete.IsEnabled = false;
								} else {
									child.btn_delete.IsEnabled = true;
								}
							}
						}
					} catch (Exception ex) {
						Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
					}
                }
            } catch (Exception ex) {
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Uninstalls the app: stops when the app is running, deletes the install folder, per-user
		/// data, the backup zip and matching desktop shortcuts, then updates counts, favourites and
		/// the other views.
		/// </summary>
		private void btn_delete_Click(object sender, RoutedEventArgs e) {
			try {
				Func.SystemLogger(LogStatus.DEBUG, this, "解除安裝App " + appId);

				string basePath = MainContent.AppFilesPath + appId;
				string fullExeName = "";
				// FULLEXENAME is read only from a readable AppInfo.xml; when it is missing,
				// fullExeName stays empty for the running check below.
				if (File.Exists(MainContent.AppFilesPath + appId + "\\AppInfo.xml")) {
					Property<string, string> AppInfoMap = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this, true);
					if (AppInfoMap != null) {
						if (AppInfoMap.ContainsKey("FULLEXENAME")) {
							fullExeName = AppInfoMap["FULLEXENAME"];
						}
					}
				}
				// When ProcessRunning reports the app as running, the uninstall stops before
				// anything is deleted.
				if (MainContent.ProcessRunning(fullExeName, appId, appName, true)) {
					return;
				}

                if (Directory.Exists(basePath)) {
					MainContent.DeleteDirectory(basePath, this);
				}
                
                // Per-user data sits in a folder named by appId inside the parent directory of
                // Prop.AppUsersRootPath, beside the users root rather than under it.
                DirectoryInfo localAppDataPath = new DirectoryInfo(new DirectoryInfo(Prop.AppUsersRootPath).Parent.FullName + "\\" + appId);
                if (localAppDataPath.Exists) {
                    MainContent.DeleteDirectory(localAppDataPath.FullName, this);
				}

				// The backup archive lives next to the app folder: AppFilesPath plus appId plus
				// ".bak.zip"; TrimEnd keeps a trailing backslash from producing "\.bak.zip".
				if (File.Exists(basePath.TrimEnd('\\') + ".bak.zip")) {
					File.Delete(basePath.TrimEnd('\\') + ".bak.zip");
				}
				// Records the uninstall with the version that was installed, before the favourites
				// and lists are updated below.
				new LogMemberAction().LogAction(MainContent.login_id, appId, appVersion, MainContent.AppRegions, "DEL");

				#region 讀取桌面資料夾
				try {
					DirectoryInfo diDesktop = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));

                    // 讀取「桌面」資料夾底下所有的 .lnk 檔案 (捷徑檔)
                    FileInfo[] _fileInfo = diDesktop.GetFiles("*.lnk");
                    // A shortcut is removed when its arguments contain both "run" and the appId;
                    // shortcuts that cannot be read are logged and skipped.
                    List<string> deleteLists = new List<string>();
                    foreach (var item in _fileInfo) {
                        try {
                            ShellLink lnk = new ShellLink(item.FullName);
                            if (lnk.Arguments.Contains("run") && lnk.Arguments.Contains(appId)) {
                                deleteLists.Add(item.FullName);
                            }
                        } catch (Exception) {
                            Func.SystemLogger(LogStatus.ERROR, "Detect Desktop Shortcut Error: " + item.FullName);
                        }
                    }
                    // Deletion happens after the scan; a failing File.Delete jumps to the catch
                    // below, so later shortcuts in the list stay.
                    foreach (string item in deleteLists) {
                        File.Delete(item);
                    }
                } catch (Exception ex) {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
                #endregion

                btn_install.Visibility = Visibility.Visible;
				btn_update.Visibility = Visibility.Hidden;
				btn_delete.Visibility = Visibility.Hidden;
				border_new.Visibility = Visibility.Hidden;

                // An uninstalled app no longer needs an update, so it leaves hash_update_app and
                // the new count is broadcast.
                MainContent.self.hash_update_app.Remove(appId); // 移除更新數量(未安裝不需更新)
                Func.SendMessage(this, MessageType.BROADCAST, MainContent.self.hash_update_app.Count, "RefreshUpdateCount");

                MainContent.self.UpdateAppList();

				if (MainContent.FavoriteApps.Contains(appId)) {
					MainContent.FavoriteApps.Remove(appId);
				}

                if (AppManagement2.self != null) {
                    AppManagement2.self.RemoveItem(appId);
                }

                // favorite_apps.txt is rewritten as comma-separated "id;name" pairs; with
                // FavoriteApps A and B where only A has a large item named Foo, the file gets
                // "A;Foo", and B drops out of the file while staying in FavoriteApps.
                StreamWriter sw = new StreamWriter(Prop.AppGlobalRootPath + "favorite_apps.txt");
				string content = "";
                foreach (string id in MainContent.FavoriteApps) {
                    // The names come from AppListItemBig2 in mode "2" or postfix "4", otherwise
                    // from AppListItemBig, matching the list the current layout uses.
                    if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4") {
                        foreach (AppListItemBig2 apl in MainContent.list_appListItemBig2) {
                            if (id == apl.appId) {
                                if (content.Length > 0) {
                                    content += ",";
                                }
                                content += id + ";" + apl.appName;
                                break;
                            }
                        }
                    } else {
                        foreach (AppListItemBig apl in MainContent.list_appListItemBig) {
                            if (id == apl.appId) {
                                if (content.Length > 0) {
                                    content += ",";
                                }
                                content += id + ";" + apl.appName;
                                break;
                            }
                        }
                    }
                }
				sw.WriteLine(content);
				sw.Close();

				// Once uninstalled, the icon no longer reacts to clicks, and the disable broadcast
				// lets other views do the same.
				this.image.Cursor = Cursors.Arrow;
                this.image.IsHitTestVisible = false;
                Func.SendMessage(this, MessageType.BROADCAST, null, "DisableAppListItem" + appId);
            } catch (Exception ex) {
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Mode 2 passes the installed version to DownloadingApp.
		/// </summary>
		private void btn_update_Click(object sender, RoutedEventArgs e) {
			DoUpdate(null, 2);
		}

		/// <summary>
		/// Mode 1 passes an empty installed version, which makes the download a fresh install.
		/// </summary>
		private void btn_install_Click(object sender, RoutedEventArgs e) {
			DoUpdate(null, 1);
		}
        
		/// <summary>
		/// Stores the server version, then sets the update-available or up-to-date state. While a
		/// download shows its cancel button, only the stored version changes.
		/// </summary>
		public void CheckVersion(string app_new_version) {
			try {
				appNewVersion = app_new_version;
				
				if (btn_cancel.Visibility == Visibility.Visible) {
					return;
				}

				// Progress and button captions are reset; a disabled update button keeps its
				// caption, so a queued row still reads "Waiting".
				data.Ratio = 0;
				btn_install.Content = Func.GetResource("APPM.k1803", "Install").ToString();  // "安裝";
				if (btn_update.IsEnabled) {
					btn_update.Content = Func.GetResource("APPM.k1804", "Update").ToString();  // "更新";
				}

				#region 自啟動APP可以啟動已安裝的APP
				try {
					// In mode "2" or postfix "4", the matching large item gets its execute button
					// enabled, labelled "Go" for an APPEXE ending in ".url" and "Execute"
					// otherwise, and TSR and KEEP are applied as in the constructor.
					if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4") {
                        foreach (AppListItemBig2 apl2 in MainContent.list_appListItemBig2) {
                            if (apl2.appId == this.appId) {
                                apl2.data.Ratio = 0;
                                if (File.Exists(MainContent.AppFilesPath + appId + "\\AppInfo.xml")) {
                                    Property<string, string> AppInfoMap = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this, true);
                                    if (AppInfoMap != null) {
                                        if (AppInfoMap.ContainsKey("APPEXE")) {
                                            if (AppInfoMap["APPEXE"].ToLower().EndsWith(".url")) {
                                                apl2.btn_execute.Content = Func.GetResource("APPM.k2005", "Go").ToString();  // "前往";
                                            } else {
                                                apl2.btn_execute.Content = Func.GetResource("APPM.k2001", "Execute").ToString();  // "啟動";
                                            }
                                        }
                                        apl2.btn_execute.IsEnabled = true;

                                        if (AppInfoMap.ContainsKey("TSR") && AppInfoMap["TSR"] == "1") {
                                            TSR = true;
                                            btn_delete.IsEnabled = false;
                                        }

                                        if (AppInfoMap.ContainsKey("KEEP") && AppInfoMap["KEEP"] == "1") {
                                            if (!MainContent.list_keepAliveAppID.Contains(appId)) {
                                                MainContent.list_keepAliveAppID.Add(appId);
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
                } catch (Exception ex) {
					Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
				}
				#endregion

				Func.SystemLogger(LogStatus.DEBUG, this, "[CheckVersion] " + appId + " appVersion=" + appVersion + " appNewVersion=" + appNewVersion);

                // CompareVersion returning true means the installed version is behind and an
                // update is needed.
                if (MainContent.CompareVersion(appVersion, appNewVersion)) {
					Func.SystemLogger(LogStatus.DEBUG, this, "[CheckVersion] " + appId + " version not match --> need update");
					btn_update.Visibility = Visibility.Visible;
					border_new.Visibility = Visibility.Visible;
					border_new.ToolTip = appNewVersion;
					text_newVersion.Text = appNewVersion;

					// The tray balloon and the tray icon change are raised for each row that needs
					// an update.
					MainContent.self.ShowSystemTrayMessage(appName, Func.GetResource("APPM.k917", "Update available, please update").ToString(), "", appId, appNewVersion);  // "有可用的更新，請更新
                    MainContent.self.ChangeSystemTrayIcon(true);

					// Publishes on AppManager_Command: forceUpdate "1" sends level 2 with only
					// appid and ver; otherwise level 1 with type 1 added, for example
					// {"appid":"X","ver":"1.2","type":1}.
					JObject body = new JObject();
					body["appid"] = appId;
					body["ver"] = appNewVersion;
					if (forceUpdate == "1") {
						object publishResult = "";
						MainContent.memberAPI.TopicPublish("AppManager_Command", 2, body.ToString(Newtonsoft.Json.Formatting.None), ref publishResult);
                    } else {
						body["type"] = 1;
						object publishResult = "";
						MainContent.memberAPI.TopicPublish("AppManager_Command", 1, body.ToString(Newtonsoft.Json.Formatting.None), ref publishResult);
                    }
					
                    // Records the pending version per app, so the broadcast count equals the
                    // number of distinct apps awaiting update.
                    MainContent.self.hash_update_app[appId] = appNewVersion;
                    Func.SendMessage(this, MessageType.BROADCAST, MainContent.self.hash_update_app.Count, "RefreshUpdateCount");
                    // This local array hides the data field; it carries {"update","1"} to the
                    // group named by appId, not the progress bar.
                    string[] data = { "update", "1" };
					Func.SendMessage(this, MessageType.BROADCAST, data, appId);

                    // Only for this one app id, a close topic is also published, and only while
                    // memberAPI exists and is connected.
                    if (appId == "A00078") {
                        Func.SystemLogger(LogStatus.DEBUG, null, "send topic App_CloseApp_TickDownloader");
                        if (MainContent.memberAPI != null && MainContent.memberAPI_connected) {
                            object publishResult = "";
                            MainContent.memberAPI.TopicPublish("App_CloseApp_TickDownloader", 0, "", ref publishResult);
						}
					}
				} else {
					// Up-to-date branch: the label shows the installed version, update badges are
					// hidden and the app is dropped from hash_update_app.
					Func.SystemLogger(LogStatus.DEBUG, this, "[CheckVersion] " + appId + " version not change");
					text_version.Text = "V" + appVersion;
					btn_update.Visibility = Visibility.Hidden;
					border_new.Visibility = Visibility.Hidden;

					// alertAppid keeps the version last seen as current for this app.
					MainContent.alertAppid[appId] = appVersion;
					MainContent.self.ChangeSystemTrayIcon(false);
					if (MainContent.self.hash_update_app.ContainsKey(appId)) {
                        MainContent.self.hash_update_app.Remove(appId);
                    }

					// Carries {"update","0"} to the appId group, the counterpart of the
					// update-available broadcast.
					string[] data = {"update", "0"};
					Func.SendMessage(this, MessageType.BROADCAST, data, appId);
				}
			} catch (Exception ex) {
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// A local AppImg.png is used when present and also reveals the delete button; otherwise
		/// the icon is downloaded on a background thread.
		/// </summary>
		public void LoadExistImage() {
			try {
				string filePath = MainContent.AppFilesPath + appId + "\\";
                if (File.Exists(filePath + "AppImg.png")) {
                    image.Source = Func.GetImageFromFile(this, filePath + "AppImg.png", System.Drawing.Imaging.ImageFormat.Png, true);
                    btn_delete.Visibility = Visibility.Visible;
                } else {
					StartDownloadImage(true);
                }
			} catch (Exception ex) {
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Each call starts a new thread that runs AppImage.Download; the completed handler moves
		/// the image onto the UI thread, while the loading gif is shown at once on the calling
		/// thread.
		/// </summary>
		public void StartDownloadImage(bool showLoading = true) {
			try {
				if (showLoading) {
					DownloadInfoIndicator.GifSource = Prop.AppDictionariesAPath + "Images\\" + "loading.gif";
					DownloadInfoIndicator.Visibility = Visibility.Visible;
                }
                Thread thread = new Thread(delegate () {
					try {
                        AppImage appImg = new AppImage();
                        appImg.OnCompletedEvent +=
                            new AppImage.DownloadCompletedDelegate(appImg_OnCompletedEvent);
                        appImg.OnFailedEvent +=
                            new AppImage.DownloadFailedDelegate(appImg_OnFailedEvent);
                        appImg.Download(appId, MainContent.isReviewVersion);
                    } catch (Exception ex) {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                    }
                    return;
                });
				thread.SetApartmentState(ApartmentState.MTA);
				thread.Start();
			} catch (Exception ex) {
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Only I4EventArgs failures are logged; the loading indicator is left as it is, so a
		/// failed download keeps showing the loading gif.
		/// </summary>
		private void appImg_OnFailedEvent(object sender, EventArgs e) {
			try {
				I4EventArgs ea = e as I4EventArgs;
				if (ea == null) {
					return;
				}
                Func.SystemLogger(LogStatus.ERROR, this, ea.Data.ToString());
            } catch (Exception ex) {
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// The event is raised from the download side, so the image update is queued on this
		/// control's Dispatcher before any WPF object is touched.
		/// </summary>
		private void appImg_OnCompletedEvent(object sender, EventArgs e) {
			try {
				AppImage appImg = sender as AppImage;
				if (appImg == null) {
					return;
				}
				// 下載完成要改GIF為IMG
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate () {
					// The same stream feeds both the System.Drawing copy kept in IconImage and the
					// WPF image source; the loading gif is hidden only if both succeed.
					try {
						IconImage = System.Drawing.Image.FromStream(appImg.ImageMemStream);
						image.Source = Func.ImageFromBuffer(appImg.ImageMemStream.GetBuffer());
						DownloadInfoIndicator.Visibility = Visibility.Hidden;
					} catch (Exception ex) {
						Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
					}
				}));
            } catch (Exception ex) {
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Starts an install or update. In order: optional system-update dialog, disable broadcast,
		/// running-process check, queueing when another row is busy, then a new DownloadingApp with
		/// handlers and the downloading UI state.
		/// </summary>
		public void DoUpdate(string downloadVersion, int install_or_update, bool showCancelButton = false, bool force_to_close = false, bool showDialog = false, bool checkSystemUpdate = true) {
			try {                
                Func.SystemLogger(LogStatus.DEBUG, this, "[DoUpdate] " + appId + " downloadVersion=" + downloadVersion + " install_or_update=" + install_or_update + " force_to_close=" + force_to_close);
				m_install_or_update = install_or_update;

                #region 檢查系統更新勾選
                // When btn3 or MenuBar.btn4 is visible, a system update is pending: dialog type 8
                // is shown and the method returns without downloading, whatever the user chooses.
                if (checkSystemUpdate) {
                    if (MainContent.self.btn3.Visibility == Visibility.Visible || (MenuBar.btn4 != null && MenuBar.btn4.Visibility == Visibility.Visible)) {
                        DialogWindow dialogWindow = new DialogWindow(8, true, "", "", true);
                        try {
                            // Owner is set only when the main window is shown and loaded; if that
                            // access throws, the dialog is centred on screen, shown in the taskbar
                            // and given the login window title, since it has no owner to follow.
                            if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded) {
                                dialogWindow.Owner = Application.Current.MainWindow;
                            }
                            if (MainContent.MainWindowPostfix == "4") {
                                dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                        } catch (Exception) {
                            dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            dialogWindow.ShowInTaskbar = true;
                            dialogWindow.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                        }
                        dialogWindow.ShowDialog();
                        // Only an explicit false result broadcasts the enable message; a true or
                        // null result sends nothing.
                        if (dialogWindow.DialogResult == false && appId != "") {
                            Func.SendMessage(this, MessageType.BROADCAST, null, "EnableAppListItem" + appId);
                        }
                        return;
                    }
                }
                #endregion
                
                // The row is disabled before the running check; each early return below re-enables
                // it, except the queued path, which stays disabled while waiting.
                if (appId != "") {
                    Func.SendMessage(this, MessageType.BROADCAST, null, "DisableAppListItem" + appId);
                }

                // A running app cancels the update: buttons return to the installed state, the row
                // is re-enabled, and PleaseDoNextAppUpdate lets the next queued app proceed.
                if (MainContent.ProcessRunning(ExeFileName, appId, appName, true, force_to_close, (int)AlertMode.Update)) {
                    Func.SystemLogger(LogStatus.DEBUG, this, "[DoUpdate] appid=" + appId + " this app is running, cancel update");
					btn_install.Visibility = Visibility.Hidden;
					if (MainContent.CompareVersion(appVersion, appNewVersion)) {
						btn_update.Visibility = Visibility.Visible;
					}
					btn_delete.Visibility = Visibility.Visible;
					btn_install.IsEnabled = true;
					btn_update.IsEnabled = true;
					if (TSR) {
						btn_delete.IsEnabled = false;
					} else {
						btn_delete.IsEnabled = true;
					}
					btn_cancel.Visibility = Visibility.Hidden;
					data.Ratio = 0;
					btn_install.Content = Func.GetResource("APPM.k1803", "Install").ToString();  // "安裝";
					btn_update.Content = Func.GetResource("APPM.k1804", "Update").ToString();  // "更新";
					DownloadInfoIndicator2.Visibility = Visibility.Hidden;
                    if (appId != "") {
                        Func.SendMessage(this, MessageType.BROADCAST, null, "EnableAppListItem" + appId);
                    }
                    Func.SendMessage(this, MessageType.BROADCAST, null, "PleaseDoNextAppUpdate");
                    return;
				}
				// One download at a time: if any small row is busy, this appId joins update_queue
				// once and the row shows "Waiting" with update and delete disabled until a later
				// broadcast resumes it.
				foreach (AppListItemSmall child in MainContent.list_appListItemSmall) {
					if(child.isUpdateing) {
						Func.SystemLogger(LogStatus.DEBUG, this, "[DoUpdate] appid=" + appId + " other app(" + child.appId + ") is updateing, add to update_queue");
						if (!MainContent.update_queue.Contains(appId)) {
							MainContent.update_queue.Add(appId);
						}
						btn_update.IsEnabled = false;
						btn_delete.IsEnabled = false;
						btn_update.Content = Func.GetResource("APPM.k949", "Waiting").ToString();  // "等待";
						if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4") {
                            foreach (AppListItemBig2 apl2 in MainContent.list_appListItemBig2) {
                                if (apl2.appId == appId) {
                                    apl2.btn_install.IsEnabled = false;
                                    apl2.btn_install.Content = Func.GetResource("APPM.k949", "Waiting").ToString();  // "等待";
                                    break;
                                }
                            }
                        }
						return;
					}
				}
                // Install mode sends an empty current version; update mode sends appVersion, along
                // with the timestamp, status and category needed by DownloadingApp.
                downloadingWindow = new DownloadingApp(appId, appName, m_install_or_update == 1 ? "" : appVersion, downloadVersion, appTimeStamp, statusCode, cate, showCancelButton, true);
                // The static cancel flag is cleared before the download starts, so a cancel from
                // an earlier download does not stop this one.
                DownloadingApp.cancelDownload = false;
                try {
                    if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded) {
                        downloadingWindow.Owner = Application.Current.MainWindow;
                    }
                    if (MainContent.MainWindowPostfix == "4") {
                        downloadingWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                } catch (Exception) {
                    downloadingWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                // Handlers are attached before Show or StartDownload, so no completion or failure
                // can be raised before this row listens.
                downloadingWindow.OnFailedEvent += new DownloadingApp.DownloadFailedDelegate(downloadingWindow_OnFailedEvent);
				downloadingWindow.OnDownloadCompletedEvent += new DownloadingApp.DownloadCompletedDelegate(downloadingWindow_OnDownloadCompletedEvent);
				downloadingWindow.OnInstalledCompletedEvent += new DownloadingApp.InstalledCompletedDelegate(downloadingWindow_OnInstalledCompletedEvent);

				// With showDialog the window is shown and briefly made topmost to bring it to the
				// front; otherwise the download starts without showing the window.
				if (showDialog) {
                    downloadingWindow.Topmost = true;
                    downloadingWindow.Show();
                    downloadingWindow.Topmost = false;
                } else {
                    downloadingWindow.StartDownload();
                }
                // Set only after the download has been started; a throw before this point leaves
                // the row not busy, and the catch logs it.
                isUpdateing = true;

                // The matching large item's icon is dimmed and disabled during the download and
                // gets this row's icon when one has loaded.
                foreach (AppListItemBig child in MainContent.list_appListItemBig) {
					if (child.appId == appId) {
						child.image.IsEnabled = false;
						child.image.Opacity = 0.3;
                        if (this.image.Source == null) {
                            break;
                        }

                        child.image.Source = this.image.Source;
                        break;
					}
				}

				// Downloading state: captions read "Downloading", install, update and delete are
				// disabled and hidden, and cancel is the only active button.
				btn_install.Content = Func.GetResource("APPM.k947", "Downlading").ToString();  // "下載中";
				btn_update.Content = Func.GetResource("APPM.k947", "Downlading").ToString();  // "下載中";
				btn_cancel.Content = Func.GetResource("APPM.k1806", "Cancel").ToString();  // "取消";
				btn_install.IsEnabled = false;
				btn_update.IsEnabled = false;
				btn_delete.IsEnabled = false;
				btn_update.Visibility = Visibility.Hidden;
				btn_delete.Visibility = Visibility.Hidden;
				btn_cancel.Visibility = Visibility.Visible;
				btn_cancel.IsEnabled = true;

                // The matching AppListItemBig2 and, when it is on screen for this app,
                // AppInfoPage2 show the same downloading state with their buttons disabled.
                foreach (AppListItemBig2 apl2 in MainContent.list_appListItemBig2) {
                    if (apl2.appId == appId) {
                        apl2.btn_install.Content = Func.GetResource("APPM.k2004", "Downlading").ToString();  // "下載中";
						apl2.btn_install.IsEnabled = false;
						apl2.btn_execute.Content = Func.GetResource("APPM.k2004", "Downlading").ToString();  // "下載中";
						apl2.btn_execute.IsEnabled = false;
						if (AppInfoPage2.self != null) {
							if (MainContent.self.Context.Content == AppInfoPage2.self && this.appId == AppInfoPage2.self.appId) {
								AppInfoPage2.self.btn_install.Content = Func.GetResource("APPM.k2004", "Downlading").ToString();  // "下載中";
								AppInfoPage2.self.btn_install.IsEnabled = false;
								AppInfoPage2.self.btn_execute.Content = Func.GetResource("APPM.k2004", "Downlading").ToString();  // "下載中";
								AppInfoPage2.self.btn_execute.IsEnabled = false;
							}
						}
						break;
					}
                }

				// A second indicator, separate from the icon loader, shows the download activity.
				DownloadInfoIndicator2.GifSource = Prop.AppDictionariesAPath + "Images\\" + "loading.gif";
				DownloadInfoIndicator2.Visibility = Visibility.Visible;
			} catch (Exception ex) {
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Download failure: the busy flag is cleared and the row re-enabled at once; button resets
		/// run later on the UI thread; progress, count and next-update broadcasts follow
		/// immediately.
		/// </summary>
		private void downloadingWindow_OnFailedEvent(object sender, EventArgs e) {
			try {
                Func.SystemLogger(LogStatus.DEBUG, this, "[downloadingWindow_OnFailedEvent] appid=" + appId);
                isUpdateing = false;
                if (appId != "") {
                    Func.SendMessage(this, MessageType.BROADCAST, null, "EnableAppListItem" + appId);
                }
                // Everything inside BeginInvoke runs later on the UI thread, so the broadcasts
                // after this block can be handled before the buttons have been reset.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate () {
                    try {
                        MainContent.GrayWindow(false);
                        DownloadInfoIndicator2.Visibility = Visibility.Hidden;
						foreach (AppListItemBig child in MainContent.list_appListItemBig) {
							if (child.appId == appId) {
								child.image.IsEnabled = true;
								child.image.Opacity = 1;
								break;
							}
						}

						data.Ratio = 0;
						btn_install.Content = Func.GetResource("APPM.k1803", "Install").ToString();  // "安裝";
						btn_update.Content = Func.GetResource("APPM.k1804", "Update").ToString();  // "更新";
						btn_install.IsEnabled = true;
						btn_update.IsEnabled = true;
						if (TSR) {
							btn_delete.IsEnabled = false;
						} else {
							btn_delete.IsEnabled = true;
						}
						// Update and delete are both made visible after a failure, without
						// checking whether an older version is installed.
						btn_update.Visibility = Visibility.Visible;
						btn_delete.Visibility = Visibility.Visible;
						btn_cancel.Visibility = Visibility.Hidden;

						#region 恢復畫面按鈕
                        // If the app still has a readable AppInfo.xml, its large item shows
                        // "Execute" and hides "Install"; otherwise captions and enabled flags are
                        // reset while visibility is left unchanged.
                        foreach (AppListItemBig2 apl2 in MainContent.list_appListItemBig2) {
                            if (apl2.appId == appId) {
                                apl2.data.Ratio = 0;
                                if (File.Exists(MainContent.AppFilesPath + appId + "\\AppInfo.xml") && AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this, true) != null) {
                                    apl2.btn_install.Content = Func.GetResource("APPM.k2002", "Install").ToString();  // "安裝";
                                    apl2.btn_install.IsEnabled = true;
                                    apl2.btn_execute.Content = Func.GetResource("APPM.k2001", "Execute").ToString();  // "啟動";
                                    apl2.btn_execute.IsEnabled = true;
                                    apl2.btn_install.Visibility = Visibility.Hidden;
                                    apl2.btn_execute.Visibility = Visibility.Visible;
                                    if (AppInfoPage2.self != null) {
										if (MainContent.self.Context.Content == AppInfoPage2.self && this.appId == AppInfoPage2.self.appId) {
											AppInfoPage2.self.btn_install.Content = Func.GetResource("APPM.k2002", "Install").ToString();  // "安裝";
											AppInfoPage2.self.btn_install.IsEnabled = true;
											AppInfoPage2.self.btn_execute.Content = Func.GetResource("APPM.k2001", "Execute").ToString();  // "啟動";
											AppInfoPage2.self.btn_execute.IsEnabled = true;
											AppInfoPage2.self.btn_install.Visibility = Visibility.Hidden;
											AppInfoPage2.self.btn_execute.Visibility = Visibility.Visible;
										}
									}
								} else {
                                    apl2.btn_install.Content = Func.GetResource("APPM.k2002", "Install").ToString();  // "安裝";
                                    apl2.btn_install.IsEnabled = true;
                                    apl2.btn_execute.Content = Func.GetResource("APPM.k2001", "Execute").ToString();  // "啟動";
                                    apl2.btn_execute.IsEnabled = true;
                                    if (AppInfoPage2.self != null) {
										if (MainContent.self.Context.Content == AppInfoPage2.self && this.appId == AppInfoPage2.self.appId) {
											AppInfoPage2.self.btn_install.Content = Func.GetResource("APPM.k2002", "Install").ToString();  // "安裝";
											AppInfoPage2.self.btn_install.IsEnabled = true;
											AppInfoPage2.self.btn_execute.Content = Func.GetResource("APPM.k2001", "Execute").ToString();  // "啟動";
											AppInfoPage2.self.btn_execute.IsEnabled = true;
										}
									}
								}
                                break;
							}
						}
						#endregion

						// When nothing else is queued, every large item is returned to an idle
						// state using the same installed and not-installed layouts as above.
						if (MainContent.update_queue.Count <= 0) {
                            foreach (AppListItemBig2 apl2 in MainContent.list_appListItemBig2) {
                                apl2.data.Ratio = 0;
                                if (File.Exists(MainContent.AppFilesPath + apl2.appId + "\\AppInfo.xml") && AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this, true) != null) {
                                    apl2.btn_install.Content = Func.GetResource("APPM.k2002", "Install").ToString();  // "安裝";
                                    apl2.btn_install.IsEnabled = true;
                                    apl2.btn_execute.Content = Func.GetResource("APPM.k2001", "Execute").ToString();  // "啟動";
                                    apl2.btn_execute.IsEnabled = true;
                                    apl2.btn_install.Visibility = Visibility.Hidden;
                                    apl2.btn_execute.Visibility = Visibility.Visible;
                                    if (AppInfoPage2.self != null) {
                                        if (MainContent.self.Context.Content == AppInfoPage2.self && this.appId == AppInfoPage2.self.appId) {
											AppInfoPage2.self.btn_install.Content = Func.GetResource("APPM.k2002", "Install").ToString();  // "安裝";
											AppInfoPage2.self.btn_install.IsEnabled = true;
											AppInfoPage2.self.btn_execute.Content = Func.GetResource("APPM.k2001", "Execute").ToString();  // "啟動";
											AppInfoPage2.self.btn_execute.IsEnabled = true;
											AppInfoPage2.self.btn_install.Visibility = Visibility.Hidden;
											AppInfoPage2.self.btn_execute.Visibility = Visibility.Visible;
										}
                                    }
                                } else {
                                    apl2.btn_install.Content = Func.GetResource("APPM.k2002", "Install").ToString();  // "安裝";
                                    apl2.btn_install.IsEnabled = true;
                                    apl2.btn_execute.Content = Func.GetResource("APPM.k2001", "Execute").ToString();  // "啟動";
                                    apl2.btn_execute.IsEnabled = true;
                                    if (AppInfoPage2.self != null) {
                                        if (MainContent.self.Context.Content == AppInfoPage2.self && this.appId == AppInfoPage2.self.appId) {
											AppInfoPage2.self.btn_install.Content = Func.GetResource("APPM.k2002", "Install").ToString();  // "安裝";
											AppInfoPage2.self.btn_install.IsEnabled = true;
											AppInfoPage2.self.btn_execute.Content = Func.GetResource("APPM.k2001", "Execute").ToString();  // "啟動";
											AppInfoPage2.self.btn_execute.IsEnabled = true;
										}
                                    }
                                }
                            }
						}

						// The icon loader is hidden here as well, in case an icon download was
						// still showing it.
						DownloadInfoIndicator.Visibility = Visibility.Hidden;
					} catch (Exception ex) {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                    }
                }));

                // Progress returns to zero both through the broadcast group and directly on this
                // row's data.
                Func.SendMessage(this, MessageType.BROADCAST, 0, "UpdateDownloadProgressBarValue" + appId);
				UpdateDownloadProgressBarValue(0);
				Func.SendMessage(this, MessageType.BROADCAST, MainContent.self.hash_update_app.Count, "RefreshUpdateCount");
				// Lets the next queued app start its update.
				Func.SendMessage(this, MessageType.BROADCAST, null, "PleaseDoNextAppUpdate");
			} catch (Exception ex) {
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Download finished and install starting: captions switch to "Installing" and cancel is
		/// disabled so the install cannot be interrupted from this row.
		/// </summary>
		private void downloadingWindow_OnDownloadCompletedEvent(object sender, EventArgs e) {
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate () {
				try {
					btn_install.Content = Func.GetResource("APPM.k948", "Installing").ToString();  // "安裝中";
					btn_update.Content = Func.GetResource("APPM.k948", "Installing").ToString();  // "安裝中";
					btn_cancel.Content = Func.GetResource("APPM.k948", "Installing").ToString();  // "安裝中";
					btn_cancel.IsEnabled = false;
                    // The matching large item and, when it is open for this app, AppInfoPage2 are
                    // relabelled "Installing" as well.
                    foreach (AppListItemBig2 apl2 in MainContent.list_appListItemBig2) {
                        if (apl2.appId == appId) {
                            apl2.btn_install.Content = Func.GetResource("APPM.k2003", "Installing").ToString();  // "安裝中";
							apl2.btn_execute.Content = Func.GetResource("APPM.k2003", "Installing").ToString();  // "安裝中";
							if (AppInfoPage2.self != null) {
								if (MainContent.self.Context.Content == AppInfoPage2.self && this.appId == AppInfoPage2.self.appId) {
									AppInfoPage2.self.btn_install.Content = Func.GetResource("APPM.k2003", "Installing").ToString();  // "安裝中";
                                    AppInfoPage2.self.btn_execute.Content = Func.GetResource("APPM.k2003", "Installing").ToString();  // "安裝中";
                                }
                            }
                            break;
						}
                    }
                } catch (Exception ex) {
					Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
				}
			}));
		}

		/// <summary>
		/// Install finished: the busy flag is cleared before AfterInstalled, so the next-update
		/// broadcast it sends finds no row busy.
		/// </summary>
		private void downloadingWindow_OnInstalledCompletedEvent(object sender, EventArgs e) {
            try {
                Func.SystemLogger(LogStatus.DEBUG, this, "[downloadingWindow_OnInstalledCompletedEvent] start");
				isUpdateing = false;
                AfterInstalled();
			} catch (Exception ex) {
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Refreshes everything after an install: re-reads AppInfo.xml, registers the row in the
		/// lists, syncs the large items, sets the installed button state and runs the app if it is
		/// waiting to run. The work is queued on the Dispatcher, so it can be called from any
		/// thread.
		/// </summary>
		public void AfterInstalled() {
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate () {
				try {
                    Func.SystemLogger(LogStatus.DEBUG, this, "[AppListItemSmall] GetAppInfoMap 2 " + appId);
                    Property<string, string> AppInfoMap = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this, true);
					if (AppInfoMap != null) {
						// TSR is recomputed from the fresh file, so an update that drops the flag
						// unlocks uninstall again.
						if (AppInfoMap.ContainsKey("TSR")) {
							if (AppInfoMap["TSR"] == "1") {
								TSR = true;
								btn_delete.IsEnabled = false;
							} else {
								TSR = false;
							}
						} else {
							TSR = false;
						}

						if (AppInfoMap.ContainsKey("KEEP")) {
							if (AppInfoMap["KEEP"] == "1") {
								if (!MainContent.list_keepAliveAppID.Contains(appId)) {
									MainContent.list_keepAliveAppID.Add(appId);
								}
							}
						}

						// These broadcasts go out before the UI below is set, letting the next
						// queued app start right away.
						Func.SendMessage(this, MessageType.BROADCAST, null, "PleaseDoNextAppUpdate");
						Func.SendMessage(this, MessageType.BROADCAST, MainContent.self.hash_update_app.Count, "RefreshUpdateCount");

						// The app is removed from hash_layout_appid once it is installed.
						if (MainContent.hash_layout_appid.ContainsKey(appId)) {
							MainContent.hash_layout_appid.Remove(appId);
						}
						// The row joins the AppManagement list only if it is not already there, so
						// repeated installs do not add duplicates.
						if (!AppManagement.self.stackPanel.Children.Contains(this)) {
							AppManagement.self.AddItem(this);
						}

                        // With postfix "4", the matching AppListItemSmall2 row is added to
                        // AppManagement2 if missing, and a menu entry is added for the app.
                        if (MainContent.MainWindowPostfix == "4") {
                            foreach (AppListItemSmall2 child in MainContent.list_appListItemSmall2) {
                                if (child.appId == appId) {
                                    if (!AppManagement2.self.stackPanel.Children.Contains(child)) {
                                        AppManagement2.self.AddItem(appId);
                                    }
                                    MainContent.self.AddAppMenuItem(appId, appName);
                                    break;
                                }
                            }
                        }

                        // The installed version is refreshed from the new file before it is copied
                        // to the large items and shown as the version label.
                        appVersion = AppInfoMap["APPVER"];
						// Mode "1": an existing AppListItemBig is updated and its icon re-enabled;
						// if none exists, one is created, added to AppList2, and the item order is
						// saved.
						if (MainContent.NewAppManager == "1") {
							AppListItemBig APL = null;
							foreach (AppListItemBig child in MainContent.list_appListItemBig) {
								if (child.appId == appId) {
                                    APL = child;
                                    APL.appName = appName;
                                    APL.appNewVersion = appNewVersion;
                                    APL.appVersion = appVersion;
                                    APL.statusCode = statusCode;
                                    APL.cate = cate;
                                    APL.forceUpdate = forceUpdate;
                                    APL.image.Source = this.image.Source;
                                    break;
                                }
							}
							if (APL == null) {
                                APL = new AppListItemBig(appId, appName, appVersion, statusCode, cate, forceUpdate);
                                MainContent.list_appListItemBig.Add(APL);
                                AppList2.self.AddAppListItem(APL);
                                MainContent.SaveAppItemOrder();
                            } else {
                                APL.image.IsEnabled = true;
                                APL.image.Opacity = 1;
                            }
							MainContent.self.UpdateAppList();
						} else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4") {
                            // Mode "2" or postfix "4": the matching AppListItemBig2 hides its
                            // install button, enables its star, takes the row's data and switches
                            // to the execute layout.
                            foreach (AppListItemBig2 apl2 in MainContent.list_appListItemBig2) {
                                if (apl2.appId == appId) {
                                    apl2.btn_install.Visibility = Visibility.Hidden;
                                    apl2.image_star.IsEnabled = true;

                                    apl2.appName = appName;
                                    apl2.appNewVersion = appNewVersion;
                                    apl2.appVersion = appVersion;
                                    apl2.statusCode = statusCode;
                                    apl2.cate = cate;
                                    apl2.forceUpdate = forceUpdate;
                                    if (this.image.Source != null) {
                                        apl2.image.Source = this.image.Source;
                                    }
                                    if (AppInfoPage2.self != null) {
                                        if (MainContent.self.Context.Content == AppInfoPage2.self && this.appId == AppInfoPage2.self.appId) {
                                            AppInfoPage2.self.btn_install.Visibility = Visibility.Hidden;
                                        }
                                    }
                                    apl2.data.Ratio = 0;
                                    apl2.btn_install.Content = Func.GetResource("APPM.k2002", "Install").ToString();  // "安裝";
                                    apl2.btn_install.IsEnabled = true;
                                    apl2.btn_execute.Content = Func.GetResource("APPM.k2001", "Execute").ToString();  // "啟動";
                                    apl2.btn_execute.IsEnabled = true;
                                    if (AppInfoPage2.self != null) {
                                        if (MainContent.self.Context.Content == AppInfoPage2.self && this.appId == AppInfoPage2.self.appId) {
											AppInfoPage2.self.btn_install.Content = Func.GetResource("APPM.k2002", "Install").ToString();  // "安裝";
											AppInfoPage2.self.btn_install.IsEnabled = true;
											AppInfoPage2.self.btn_execute.Content = Func.GetResource("APPM.k2001", "Execute").ToString();  // "啟動";
											AppInfoPage2.self.btn_execute.IsEnabled = true;
										}
                                    }
                                    // COMINGSOON "1" swaps the execute button for the coming-soon
                                    // button; otherwise execute shows, labelled "Go" when APPEXE
                                    // ends in ".url".
                                    try {
                                        string comingSoon = "";
                                        if (AppInfoMap.ContainsKey("COMINGSOON")) {
                                            comingSoon = AppInfoMap["COMINGSOON"];
                                        }
                                        if (comingSoon == "1") {
                                            apl2.btn_execute.Visibility = Visibility.Hidden;
                                            apl2.btn_comingSoon.Visibility = Visibility.Visible;
                                        } else {
                                            apl2.btn_execute.Visibility = Visibility.Visible;
                                            apl2.btn_comingSoon.Visibility = Visibility.Hidden;
                                            if (AppInfoMap.ContainsKey("APPEXE") && AppInfoMap["APPEXE"].ToLower().EndsWith(".url")) {
                                                apl2.btn_execute.Content = Func.GetResource("APPM.k2005", "Go").ToString();  // "前往";

                                            }
                                        }
                                    } catch (Exception) { }
                                    break;
								}
                            }
						}

						// Installed state for this row: only delete is visible, enabled unless
						// TSR, the new badge is hidden and progress is back to zero.
						btn_install.Visibility = Visibility.Hidden;
						btn_update.Visibility = Visibility.Hidden;
						btn_delete.Visibility = Visibility.Visible;
						btn_install.IsEnabled = true;
						btn_update.IsEnabled = true;
						if (TSR) {
							btn_delete.IsEnabled = false;
						} else {
							btn_delete.IsEnabled = true;
						}
						btn_cancel.Visibility = Visibility.Hidden;
						border_new.Visibility = Visibility.Hidden;
						text_version.Text = "V" + appVersion;
						data.Ratio = 0;
						btn_install.Content = Func.GetResource("APPM.k1803", "Install").ToString();  // "安裝";
						btn_update.Content = Func.GetResource("APPM.k1804", "Update").ToString();  // "更新";
						DownloadInfoIndicator2.Visibility = Visibility.Hidden;
						image.Cursor = Cursors.Hand;
                        this.image.IsHitTestVisible = true;
                        Func.SendMessage(this, MessageType.BROADCAST, null, "EnableAppListItem" + appId);

                        // An appId in hash_waitToExec_app is launched right after install through
                        // the large item for the current mode, or through a LoadApp broadcast
                        // otherwise; the key is not removed here.
                        if (MainContent.self.hash_waitToExec_app.ContainsKey(appId)) {
                            if (MainContent.NewAppManager == "1") {
                                foreach (AppListItemBig child in MainContent.list_appListItemBig) {
                                    if (child.appId == appId) {
                                        child.ExecuteApp("", true, false, true);
                                        break;
                                    }
                                }
                            } else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4") {
                                foreach (AppListItemBig2 apl2 in MainContent.list_appListItemBig2) {
                                    if (apl2.appId == appId) {
                                        apl2.ExecuteApp("", true, false, false);
                                        break;
                                    }
                                }
                            } else {
                                Func.SendMessage(this, MessageType.BROADCAST, appId, "LoadApp");
                            }
                        } else {
							// Without a pending launch, the grey overlay on the window is turned
							// off.
							MainContent.GrayWindow(false);
						}
					} else if (btn_cancel.Visibility != Visibility.Visible) {
                        // A null map after install, with no download in progress, hands the app to
                        // ReDownloadErrorApp.
                        Func.SystemLogger(LogStatus.DEBUG, this, "[downloadingWindow_OnInstalledCompletedEvent] info is null -> ReDownloadErrorApp " + appId);
                        MainContent.self.ReDownloadErrorApp(appId);
                    }
                } catch (Exception ex) {
					Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
				}
			}));

			// Runs at once on the calling thread, before the queued UI block above.
			Func.SendMessage(this, MessageType.BROADCAST, 0, "UpdateDownloadProgressBarValue" + appId);
			UpdateDownloadProgressBarValue(0);
		}

		/// <summary>
		/// Single place where the progress ratio is written for download progress; unzip progress
		/// writes data.Ratio directly.
		/// </summary>
		void UpdateDownloadProgressBarValue(double percent) {
			try {
				data.Ratio = percent;
            } catch (Exception ex) {
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Maps the two progress groups onto one 0 to 100 bar: download p becomes p/2 and unzip p
		/// becomes p/2 + 50, so download 40 shows 20 and unzip 40 shows 70.
		/// </summary>
		public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group) {
			try {
				if (Group.ToString() == ("UpdateDownloadProgressBarValue" + appId)) {
                    // MsgData is parsed from its string form with the current culture; a
                    // non-numeric value throws and is only logged.
                    double m_percent = double.Parse(MsgData.ToString()) / 2;
                    UpdateDownloadProgressBarValue(m_percent);
                } else if (Group.ToString() == "UpdateUnzipProgressBarValue" + appId) {
                    double m_percent = double.Parse(MsgData.ToString()) / 2 + 50;
                    data.Ratio = m_percent;
                }
			} catch (Exception ex) {
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// A click on the icon runs the app through its large item, but is ignored while a download
		/// shows cancel or while the update button is disabled for waiting or downloading.
		/// </summary>
		private void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			try {
				if (btn_cancel.Visibility == Visibility.Visible) {
					return;
				}

				if (btn_update.IsEnabled == false) {
					return;
				}

				// Mode "1" runs through AppListItemBig; every other mode runs through
				// AppListItemBig2, with its last argument false.
				if (MainContent.NewAppManager == "1") {
                    foreach (AppListItemBig child in MainContent.list_appListItemBig) {
                        if (child.appId == appId) {
                            child.ExecuteApp("", true, false, true);
                        }
                    }
                } else {
                    foreach (AppListItemBig2 apl2 in MainContent.list_appListItemBig2) {
                        if (apl2.appId == appId) {
                            apl2.ExecuteApp("", true, false, false);
                        }
                    }
                }
            } catch (Exception ex) {
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
			}
		}
	}
}
