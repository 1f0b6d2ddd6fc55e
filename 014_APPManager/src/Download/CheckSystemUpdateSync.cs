/*
 * Checks five components for updates and installs the one that can update itself: the update
 * manager, TCore, the app manager, permanent data and files. CheckAvailableUpdate starts a
 * background thread. That thread reads the local keys and versions from update.xml, writing back
 * any defaults it had to fill in. It then asks the server for versions by key, stores them in
 * static fields and sets the do_update flags by comparing versions. If the update manager is
 * outdated, the thread also starts its binary download, and the completion handler runs
 * UpdateManager to unpack the zip and record the new version. ShowUpdateDialog relies on the
 * fields filled by that check: it first handles forced versions from
 * MainContent.manager_update_fver, then the normal flags, opening a modal download window per
 * component before calling MainContent.DoSystemUpdate.
 */
using I4Framework;
using static I4Framework.Define;
using I4Framework.Serializable;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

namespace APPManager.Download
{
    /// <summary>
    /// Instance fields hold the local key and version triple for each component. Static fields hold
    /// server versions and decision flags, so they are visible to every instance and persist
    /// between checks.
    /// </summary>
    class CheckSystemUpdateSync
    {
        /// <summary>
        /// Update manager key, current version and new version, taken from update.xml by the
        /// background thread of CheckAvailableUpdate; a missing key defaults to the fixed name
        /// UpdateManager2.
        /// </summary>
        public String uptm_id = "";
        public String uptm_ver = "";
        public String uptm_new_ver = "";

        /// <summary>
        /// TCore triple; when update.xml has no TCoreKey, the key is the TCSystemName value plus
        /// ".TCoreRelease".
        /// </summary>
        public String tcore_id = "";
        public String tcore_ver = "";
        public String tcore_new_ver = "";

        /// <summary>
        /// App manager triple; when absent from update.xml, the key is the TCSystemName value
        /// itself, so an empty TCSystemName gives an empty key.
        /// </summary>
        public String appm_id = "";
        public String appm_ver = "";
        public String appm_new_ver = "";

        /// <summary>
        /// The key is never stored in update.xml: each check rebuilds it as the app manager key
        /// plus ".PermanentData". Only the two versions are persisted.
        /// </summary>
        public String PermanentDataKey = "";
        public String PermanentDataCurrVer = "";
        public String PermanentDataNewVer = "";

        public String FilesKey = "";
        public String FilesCurrVer = "";
        public String FilesNewVer = "";


        public static CheckSystemUpdateSync self = null;

        /// <summary>
        /// Versions reported by the server for each key. FilesServerVer is only assigned when the
        /// server returns FilesKey, so it can keep a value from an earlier check.
        /// </summary>
        public static String uptm_server_ver = "";
        public static String tcore_server_ver = "";
        public static String appm_server_ver = "";
        public static String PermanentDataServerVer = "";
        public static String FilesServerVer = "";

        public static Boolean firstCheck = true;
        /// <summary>
        /// When true after the normal downloads in ShowUpdateDialog, MainContent.DoSystemUpdate is
        /// skipped and the flag is cleared for the next run.
        /// </summary>
        public static Boolean downloadError = false;

        /// <summary>
        /// Cleared by ShowUpdateDialog before the forced downloads; the forced path calls
        /// MainContent.DoSystemUpdate only if it is true once the download windows have closed.
        /// </summary>
        public static Boolean force_downloadSuccess = false;

        /// <summary>
        /// One decision flag per component, in the order update manager, TCore, app manager,
        /// permanent data, files. The background check sets them; ShowUpdateDialog acts on flags 1
        /// to 4 only.
        /// </summary>
        static Boolean do_update0 = false;
        static Boolean do_update1 = false;
        static Boolean do_update2 = false;
        static Boolean do_update3 = false;
        static Boolean do_update4 = false;


        /// <summary>
        /// Returns as soon as the thread is started, so results arrive asynchronously; callers
        /// should wait for MainContent.flag_CheckUpdate_0 before reading the version fields or
        /// calling ShowUpdateDialog.
        /// </summary>
        public void CheckAvailableUpdate()
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "CheckTCoreUpdateSync.CheckAvailableTC");
            XmlTextReader reader = null;

            if (firstCheck)
            {
                firstCheck = false;
            }

            try
            {
                // Without an update.xml there is nothing to compare. A fresh file is created and
                // the check is reported finished without contacting the server.
                if (!File.Exists(Prop.AppRootPath + "update.xml"))
                {
                    Common.CreateUpdateXml();
                    // Setting this flag releases anyone waiting on the check even though no
                    // versions were read on this path.
                    MainContent.flag_CheckUpdate_0 = true;
                    return;
                }

                // Flags are cleared before the thread starts, so a reader sees no pending update
                // while the new check is still running.
                do_update0 = false;
                do_update1 = false;
                do_update2 = false;
                do_update3 = false;
                do_update4 = false;

                Thread _Thread = new Thread(() =>
                {

                    //===== update.xml file modify=====
                    Func.SystemLogger(LogStatus.DEBUG, this, "CheckTCoreUpdateSync start thread");
                    // Property map of name to value from update.xml. Missing entries are added to
                    // this map and the whole map is written back once at the end, guarded by flag.
                    Property<String, String> dic_info = Common.ReadUpdateXml();
                    // The system name is read once and reused to build every default key below;
                    // its default is an empty string.
                    String tc_system_serial = Func.GetAppGlobalPermanentData("TCSystemName", "", false);

                    Func.SystemLogger(LogStatus.DEBUG, this, "================start================");
                    // Becomes true when any entry had to be defaulted, so update.xml is rewritten
                    // once rather than per key.
                    Boolean flag = false; //檢查是否xml要更動

                    // Each entry follows the same pattern: use the stored value, or else assign a
                    // default, put it into dic_info and set flag. For example, a file lacking
                    // TCoreKey with system name "X" ends up storing "X.TCoreRelease".
                    if (dic_info.ContainsKey("UpdateManagerKey"))
                    {
                        uptm_id = dic_info["UpdateManagerKey"];
                    }
                    else
                    {
                        uptm_id = "UpdateManager2";
                        dic_info["UpdateManagerKey"] = uptm_id;
                        flag = true;
                    }

                    if (dic_info.ContainsKey("UpdateManagerCurrVer"))
                    {
                        uptm_ver = dic_info["UpdateManagerCurrVer"];
                    }
                    else
                    {
                        uptm_ver = "0.0.0.0";
                        dic_info["UpdateManagerCurrVer"] = uptm_ver;
                        flag = true;
                    }

                    if (dic_info.ContainsKey("UpdateManagerNewVer"))
                    {
                        uptm_new_ver = dic_info["UpdateManagerNewVer"];
                    }
                    else
                    {
                        uptm_new_ver = "0.0.0.0";
                        dic_info["UpdateManagerNewVer"] = uptm_new_ver;
                        flag = true;
                    }

                    if (dic_info.ContainsKey("TCoreKey"))
                    {
                        tcore_id = dic_info["TCoreKey"];
                    }
                    else
                    {
                        // The TCore key is scoped by system name, so different systems request
                        // different TCore packages.
                        String s = tc_system_serial;
                        tcore_id = s + ".TCoreRelease";
                        dic_info["TCoreKey"] = tcore_id;
                        flag = true;
                    }

                    if (dic_info.ContainsKey("TCoreCurrVer"))
                    {
                        tcore_ver = dic_info["TCoreCurrVer"];
                    }
                    else
                    {
                        tcore_ver = "0.0.0.0";
                        dic_info["TCoreCurrVer"] = tcore_ver;
                        flag = true;
                    }

                    if (dic_info.ContainsKey("TCoreNewVer"))
                    {
                        tcore_new_ver = dic_info["TCoreNewVer"];
                    }
                    else
                    {
                        tcore_new_ver = "0.0.0.0";
                        dic_info["TCoreNewVer"] = tcore_new_ver;
                        flag = true;
                    }

                    Func.SystemLogger(LogStatus.DEBUG, this, "tcore_ver=" + tcore_ver);

                    if (dic_info.ContainsKey("AppManagerKey"))
                    {
                        appm_id = dic_info["AppManagerKey"];
                    }
                    else
                    {
                        // The app manager key is the bare system name; PermanentDataKey and
                        // FilesKey below are derived from it.
                        String s1 = tc_system_serial;

                        appm_id = s1;
                        dic_info["AppManagerKey"] = appm_id;
                        flag = true;
                    }

                    if (dic_info.ContainsKey("AppManagerCurrVer"))
                    {
                        appm_ver = dic_info["AppManagerCurrVer"];
                    }
                    else
                    {
                        appm_ver = "0.0.0.0";
                        dic_info["AppManagerCurrVer"] = appm_ver;
                        flag = true;
                    }

                    if (dic_info.ContainsKey("AppManagerNewVer"))
                    {
                        appm_new_ver = dic_info["AppManagerNewVer"];
                    }
                    else
                    {
                        appm_new_ver = "0.0.0.0";
                        dic_info["AppManagerNewVer"] = appm_new_ver;
                        flag = true;
                    }

                    Func.SystemLogger(LogStatus.DEBUG, this, "appm_ver=" + appm_ver);

                    // Derived key, not persisted: with AppManagerKey "X" it becomes
                    // "X.PermanentData". The else branch falls back to the system name, although
                    // by this point AppManagerKey has been ensured above.
                    if (dic_info.ContainsKey("AppManagerKey"))
                    {
                        PermanentDataKey = dic_info["AppManagerKey"] + ".PermanentData";
                    }
                    else
                    {
                        String s1 = tc_system_serial;

                        PermanentDataKey = s1 + ".PermanentData";
                    }

                    if (dic_info.ContainsKey("PermanentDataCurrVer"))
                    {
                        PermanentDataCurrVer = dic_info["PermanentDataCurrVer"];
                    }
                    else
                    {
                        PermanentDataCurrVer = "0.0.0.0";
                        dic_info["PermanentDataCurrVer"] = PermanentDataCurrVer;
                        flag = true;
                    }

                    if (dic_info.ContainsKey("PermanentDataNewVer"))
                    {
                        PermanentDataNewVer = dic_info["PermanentDataNewVer"];
                    }
                    else
                    {
                        PermanentDataNewVer = "0.0.0.0";
                        dic_info["PermanentDataNewVer"] = PermanentDataNewVer;
                        flag = true;
                    }

                    Func.SystemLogger(LogStatus.DEBUG, this, "PermanentDataCurrVer=" + PermanentDataCurrVer);

                    // Same derivation for files: AppManagerKey "X" gives "X.Files".
                    if (dic_info.ContainsKey("AppManagerKey"))
                    {
                        FilesKey = dic_info["AppManagerKey"] + ".Files";
                    }
                    else
                    {
                        String s1 = tc_system_serial;

                        FilesKey = s1 + ".Files";
                    }

                    // Both file versions must be present. If only one exists, both are reset to
                    // empty and written back, so the pair stays consistent.
                    if (dic_info.ContainsKey("FilesCurrVer") && dic_info.ContainsKey("FilesNewVer"))
                    {
                        FilesCurrVer = dic_info["FilesCurrVer"];
                        FilesNewVer = dic_info["FilesNewVer"];
                    }
                    else
                    {
                        FilesCurrVer = "";
                        FilesNewVer = "";
                        dic_info["FilesCurrVer"] = "";
                        dic_info["FilesNewVer"] = "";
                        flag = true;
                    }

                    // Rewrites update.xml only when at least one default was added, keeping the
                    // file stable on ordinary runs.
                    if (flag)
                    {
                        Common.WriteUpdateXml(dic_info);
                    }
                    Func.SystemLogger(LogStatus.DEBUG, this, "FilesCurrVer=" + FilesCurrVer);

                    //===== make info key string=====
                    String keys = "";
                    // Comma-joined request in fixed order, for example
                    // "UpdateManager2,X.TCoreRelease,X,X.PermanentData,X.Files".
                    keys = uptm_id + "," + tcore_id + "," + appm_id + "," + PermanentDataKey + "," + FilesKey;


                    //===== get info key =====
                    AppManagerInfoSync appM = new AppManagerInfoSync();
                    // Returns a map from each key the server knows to its server version; keys the
                    // server does not know are simply absent.
                    Dictionary<String, String> dic = appM.CheckAndDownload(keys);

                    //===== check server version =====
                    if (!dic.ContainsKey(uptm_id) || !dic.ContainsKey(tcore_id) || !dic.ContainsKey(appm_id) || !dic.ContainsKey(PermanentDataKey))
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "[CheckAvailableTC] update key not found");
                        MainContent.flag_CheckUpdate_0 = true;
                        return;
                    }

                    // Stored in static fields so that ShowUpdateDialog, which may run on another
                    // instance, sees the same server versions.
                    uptm_server_ver = dic[uptm_id];
                    tcore_server_ver = dic[tcore_id];
                    appm_server_ver = dic[appm_id];
                    PermanentDataServerVer = dic[PermanentDataKey];

                    Func.SystemLogger(LogStatus.DEBUG, this, "uptm_id=" + uptm_id);
                    Func.SystemLogger(LogStatus.DEBUG, this, "uptm_ver=" + uptm_ver);
                    Func.SystemLogger(LogStatus.DEBUG, this, "uptm_new_ver=" + uptm_new_ver);
                    Func.SystemLogger(LogStatus.DEBUG, this, "uptm_server_ver=" + uptm_server_ver);

                    Func.SystemLogger(LogStatus.DEBUG, this, "tcore_id=" + tcore_id);
                    Func.SystemLogger(LogStatus.DEBUG, this, "tcore_ver=" + tcore_ver);
                    Func.SystemLogger(LogStatus.DEBUG, this, "tcore_new_ver=" + tcore_new_ver);
                    Func.SystemLogger(LogStatus.DEBUG, this, "tcore_server_ver=" + tcore_server_ver);

                    Func.SystemLogger(LogStatus.DEBUG, this, "appm_id=" + appm_id);
                    Func.SystemLogger(LogStatus.DEBUG, this, "appm_ver=" + appm_ver);
                    Func.SystemLogger(LogStatus.DEBUG, this, "appm_new_ver=" + appm_new_ver);
                    Func.SystemLogger(LogStatus.DEBUG, this, "appm_server_ver=" + appm_server_ver);

                    Func.SystemLogger(LogStatus.DEBUG, this, "PermanentDataKey=" + PermanentDataKey);
                    Func.SystemLogger(LogStatus.DEBUG, this, "PermanentDataCurrVer=" + PermanentDataCurrVer);
                    Func.SystemLogger(LogStatus.DEBUG, this, "PermanentDataNewVer=" + PermanentDataNewVer);
                    Func.SystemLogger(LogStatus.DEBUG, this, "PermanentDataServerVer=" + PermanentDataServerVer);

                    // Copies the local keys and current versions (not the server versions) into
                    // the AppManager section of UserSetting.ini. Any failure here is ignored so
                    // the version comparison still runs.
                    try
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "start... write update version to UserSetting.ini");

                        string filePath = Prop.AppRootPath + "UserSetting.ini";
                        TCoreAPI.Util.WriteString("AppManager", "AppManagerKey", appm_id, filePath);
                        TCoreAPI.Util.WriteString("AppManager", "AppManagerVer", appm_ver, filePath);
                        TCoreAPI.Util.WriteString("AppManager", "TCoreKey", tcore_id, filePath);
                        TCoreAPI.Util.WriteString("AppManager", "TCoreVer", tcore_ver, filePath);
                        TCoreAPI.Util.WriteString("AppManager", "PermanentDataKey", PermanentDataKey, filePath);
                        TCoreAPI.Util.WriteString("AppManager", "PermanentDataVer", PermanentDataCurrVer, filePath);
                        
                        TCoreAPI.Util.WriteString("AppManager", "FilesKey", FilesKey, filePath);
                        TCoreAPI.Util.WriteString("AppManager", "FilesVer", FilesCurrVer, filePath);

                        TCoreAPI.Util.WriteString("AppManager", "UpdateManagerKey", uptm_id, filePath);
                        TCoreAPI.Util.WriteString("AppManager", "UpdateManagerVer", uptm_ver, filePath);

                        Func.SystemLogger(LogStatus.DEBUG, this, "end... write update version to UserSetting.ini");
                    }
                    catch (Exception e1)
                    {
                    }

                    // The files key is optional on the server; when it is absent, FilesServerVer
                    // keeps its previous value.
                    if (dic.ContainsKey(FilesKey))
                    {
                        FilesServerVer = dic[FilesKey];
                    }

                    Func.SystemLogger(LogStatus.DEBUG, this, "FilesKey=" + FilesKey);
                    Func.SystemLogger(LogStatus.DEBUG, this, "FilesCurrVer=" + FilesCurrVer);
                    Func.SystemLogger(LogStatus.DEBUG, this, "FilesNewVer=" + FilesNewVer);
                    Func.SystemLogger(LogStatus.DEBUG, this, "FilesServerVer=" + FilesServerVer);

                    //===== compare server version and current version =====
                    do_update0 = false;
                    if (uptm_server_ver != "")
                    {
                        do_update0 = MainContent.CompareVersion(uptm_server_ver, uptm_ver);
                    }

                    do_update1 = false;
                    if (tcore_server_ver != "")
                    {
                        do_update1 = MainContent.CompareVersion(tcore_server_ver, tcore_ver);
                    }

                    do_update2 = false;
                    if (appm_server_ver != "")
                    {
                        do_update2 = MainContent.CompareVersion(appm_server_ver, appm_ver);
                    }

                    do_update3 = false;
                    if (PermanentDataServerVer != "")
                    {
                        do_update3 = MainContent.CompareVersion(PermanentDataServerVer, PermanentDataCurrVer);
                    }

                    do_update4 = false;
                    if (FilesServerVer != "")
                    {
                        do_update4 = MainContent.CompareVersion(FilesServerVer, FilesCurrVer);
                    }

                    // The check is reported finished before the update manager download begins, so
                    // waiters do not block on that download.
                    MainContent.flag_CheckUpdate_0 = true;


                    //1.先檢查UpdateManager是否要升級
                    if (do_update0)
                    {
                        // Handlers are attached before Download is called, so a completion or
                        // failure raised during the call still reaches them. The call passes the
                        // key, the server version, the update.xml entry name for the new version
                        // and the current version.
                        AppManagerBinary fileM0 = new AppManagerBinary();
                        fileM0.OnDownloadCompletedEvent += updateManagerBinary_OnCompletedEvent;
                        fileM0.OnFailedEvent += updateManagerBinary_OnFailedEvent;
                        fileM0.Download(uptm_id, uptm_server_ver, "UpdateManagerNewVer", uptm_ver);
                    }
                });

                // Apartment state can only be set before Start, so this order is required.
                _Thread.SetApartmentState(ApartmentState.MTA);
                _Thread.Start();
            }
            catch (Exception E)
            {
                // Only exceptions raised while setting up the thread on the calling thread land
                // here; exceptions inside the thread body are not caught by this block. On error,
                // update.xml is recreated.
                Func.SystemLogger(LogStatus.ERROR, this, E.Message + Environment.NewLine + E.StackTrace);
                if (reader != null)
                {
                    reader.Close();
                }
                Common.CreateUpdateXml();
            }
        }

        /// <summary>
        /// A failed update manager download is only logged. UpdateManager does not run, so the
        /// installed version stays unchanged.
        /// </summary>
        void updateManagerBinary_OnFailedEvent(object sender, EventArgs e)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "updateManagerBinary_OnFailedEvent");
        }

        /// <summary>
        /// A finished download triggers installation on whatever thread raises the event.
        /// </summary>
        void updateManagerBinary_OnCompletedEvent(object sender, EventArgs e)
        {
            UpdateManager();
        }

        /// <summary>
        /// Installs a downloaded update manager. It reads update.xml, which may be plain or
        /// AES-encrypted, and picks up the update manager key, current version and new version. If
        /// the versions differ and Update\&lt;key&gt;.&lt;new&gt;.zip exists with content, it
        /// unpacks and copies the zip into the application root. It then advances the current
        /// version, sets AppVersion in the updater config files and saves update.xml in its
        /// original format. The update.xml writer lock is held from reading to saving.
        /// </summary>
        private void UpdateManager()
        {
            try
            {
                String update_key = "";
                String update_currver = "";
                String update_newver = "";
                String updatefile = Prop.AppRootPath + "update.xml";
                // Temporary plaintext copy used when update.xml is encrypted. Its presence later
                // decides whether the save re-encrypts, and finally removes it.
                String update_decrypt = Prop.AppRootPath + "update_decrypt.xml";

                // Returning before taking the lock means finally sees no held writer lock and
                // releases nothing.
                if (!File.Exists(updatefile))
                {
                    return;
                }

                // A timeout of -1 waits indefinitely for the shared lock, so concurrent readers
                // and writers of update.xml are serialized with this install.
                Common._readerWriterLock_updateXml.AcquireWriterLock(-1);
                XmlDocument doc = new XmlDocument();

                // Format check: if the trimmed, lower-cased first line contains "<root>", the file
                // is treated as plain XML; otherwise it is decrypted first. An empty file makes
                // the [0] index throw, and the outer catch logs that.
                if (File.ReadLines(updatefile).ToList()[0].Trim().ToLower().Contains("<root>"))
                {
                    Func.SystemLogger(LogStatus.DEBUG, null, "[UpdateManager] update.xml is decrypt file");

                    doc.Load(updatefile);
                }
                else
                {
                    //70172 修改AES Key產生方式，需重新產生
                    FileInfo fileInfo = new FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                    // Common is initialised with the entry assembly's directory, with a trailing
                    // backslash, before Common.cryptoKey is used for decryption.
                    Common.SetInit(fileInfo.Directory.FullName + "\\");

                    Func.SystemLogger(LogStatus.DEBUG, null, "[UpdateManager] update.xml is encrypt file");
                    Common.AesDecryptFile(updatefile, update_decrypt, Common.cryptoKey);
                    doc.Load(update_decrypt);
                }

                // Properties are matched by attribute position: the first attribute is the name
                // and the second is the value, whatever the attributes are called.
                XmlNodeList xnList = doc.SelectNodes("//property");
                foreach (XmlNode xn in xnList)
                {
                    XmlAttributeCollection x = xn.Attributes;
                    switch (x[0].Value)
                    {
                        case "UpdateManagerKey":
                            update_key = x[1].Value;
                            break;
                        case "UpdateManagerCurrVer":
                            update_currver = x[1].Value;
                            break;
                        case "UpdateManagerNewVer":
                            update_newver = x[1].Value;
                            break;
                    }
                }

                Boolean flag = false;

                if ((update_key != "") && (update_newver != "") && (update_currver != update_newver))
                {
                    string rootDir = Prop.AppRootPath;
                    String apppath = Prop.AppRootPath + "Update";
                    String unzipDir = Prop.AppRootPath + "Update\\Unzip";
                    String tcpath = apppath + "\\" + update_key + "." + update_newver + ".zip";

                    FileInfo fileInfo = new FileInfo(tcpath);
                    if (File.Exists(tcpath))
                    {
                        // A zero-length zip is deleted in the else branch without installing
                        // anything, so a later download can replace it.
                        if (fileInfo.Length > 0)
                        {
                            // Old unpacked files are removed first so that nothing stale is copied
                            // into the root.
                            if (Directory.Exists(unzipDir))
                            {
                                MainContent.DeleteDirectory(unzipDir);
                            }

                            Directory.CreateDirectory(unzipDir);

                            // The encoding for MainContent.UnZip comes from the AppBinaryEncoding
                            // app property, with UTF-8 as the default.
                            Encoding encoding = Encoding.GetEncoding(Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString());
                            if (MainContent.UnZip(tcpath, unzipDir, encoding))
                            {
                                //===== copy unzip file to root directory =====
                                try
                                {
                                    // These existence checks only log; the copy below runs
                                    // regardless.
                                    if (!Directory.Exists(unzipDir))
                                    {
                                        Func.SystemLogger(LogStatus.DEBUG, this, "unzipDir not exist   " + unzipDir);
                                    }

                                    if (!Directory.Exists(rootDir))
                                    {
                                        Func.SystemLogger(LogStatus.DEBUG, this, "rootDir not exist   " + rootDir);
                                    }

                                    // Copies the unpacked tree over the application root. The zip
                                    // and the unpack folder are removed only after the copy
                                    // succeeds.
                                    MainContent.CopyTo(new System.IO.DirectoryInfo(unzipDir), rootDir, true);

                                    //===== delete zip file =====
                                    if (File.Exists(tcpath))
                                    {
                                        File.Delete(tcpath);
                                    }

                                    //===== delete unzip directory =====
                                    if (Directory.Exists(unzipDir))
                                    {
                                        MainContent.DeleteDirectory(unzipDir);
                                    }

                                    //===== xml modify =====
                                    foreach (XmlNode xn in xnList)
                                    {
                                        XmlAttributeCollection x = xn.Attributes;
                                        if (x[0].Value == "UpdateManagerCurrVer")
                                        {
                                            x[1].Value = update_newver;
                                            flag = true;
                                        }
                                    }

                                    //===== update manager config modify =====
                                    {
                                        // Each updater config has two possible file names, and the
                                        // first that exists is edited. A failure editing one
                                        // config is logged and does not stop the other.
                                        String appM_config = rootDir + "UptI4Framework.exe.config";
                                        if (!File.Exists(appM_config))
                                        {
                                            appM_config = rootDir + "UpdateI4Framework.exe.config";
                                        }

                                        if (File.Exists(appM_config))
                                        {
                                            try
                                            {
                                                XDocument xmlDoc = XDocument.Load(appM_config);
                                                // Sets the value element of the first setting named
                                                // AppVersion. A setting without a value element
                                                // throws here, and the local catch logs it.
                                                XElement element = xmlDoc.Descendants("setting").Where(e => (string)e.Attribute("name") == "AppVersion").FirstOrDefault();
                                                if (element != null)
                                                {
                                                    element.Element("value").Value = update_newver;
                                                    xmlDoc.Save(appM_config);
                                                }
                                            }
                                            catch (Exception e1)
                                            {
                                                Func.SystemLogger(LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
                                            }
                                        }

                                        // Second updater config, handled exactly like the first.
                                        appM_config = rootDir + "UptI4Framework2.exe.config";
                                        if (!File.Exists(appM_config))
                                        {
                                            appM_config = rootDir + "UpdateI4Framework2.exe.config";
                                        }

                                        if (File.Exists(appM_config))
                                        {
                                            try
                                            {
                                                XDocument xmlDoc = XDocument.Load(appM_config);
                                                XElement element = xmlDoc.Descendants("setting").Where(e => (string)e.Attribute("name") == "AppVersion").FirstOrDefault();
                                                if (element != null)
                                                {
                                                    element.Element("value").Value = update_newver;
                                                    xmlDoc.Save(appM_config);
                                                }
                                            }
                                            catch (Exception e1)
                                            {
                                                Func.SystemLogger(LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
                                            }
                                        }
                                    }
                                }
                                catch (Exception e1)
                                {
                                    // If the copy or cleanup fails, leftovers are removed and flag
                                    // stays false, so update.xml keeps the old current version and
                                    // the install can be retried.
                                    Func.SystemLogger(LogStatus.ERROR, this, e1.Message + Environment.NewLine + e1.StackTrace);
                                    //===== delete zip file =====
                                    if (File.Exists(tcpath))
                                    {
                                        File.Delete(tcpath);
                                    }

                                    //===== delete unzip directory =====
                                    if (Directory.Exists(unzipDir))
                                    {
                                        MainContent.DeleteDirectory(unzipDir);
                                    }
                                }
                            }
                            else
                            {
                                //===== delete zip file =====
                                if (File.Exists(tcpath))
                                {
                                    File.Delete(tcpath);
                                }

                                //===== delete unzip directory =====
                                if (Directory.Exists(unzipDir))
                                {
                                    MainContent.DeleteDirectory(unzipDir);
                                }
                            }
                        }
                        else
                        {
                            File.Delete(tcpath);
                        }
                    }
                }

                // Saves in the file's original format. If the decrypted temp exists, the document
                // is written there, encrypted back over update.xml, and the temp is deleted;
                // otherwise update.xml is saved as plain XML. Save errors are ignored.
                try
                {
                    if (flag)
                    {
                        if (File.Exists(update_decrypt))
                        {
                            //70172 修改AES Key產生方式，需重新產生
                            FileInfo fileInfo = new FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                            // Same Common initialisation as before decryption, done again before
                            // encrypting with Common.cryptoKey.
                            Common.SetInit(fileInfo.Directory.FullName + "\\");

                            doc.Save(update_decrypt);
                            Common.AesEncryptFile(update_decrypt,updatefile,Common.cryptoKey);
                            File.Delete(update_decrypt);
                        }
                        else
                        {
                            doc.Save(updatefile);
                        }
                    }
                }
                catch (Exception e1)
                {
                }
            }
            catch (Exception E)
            {
                Func.SystemLogger(LogStatus.ERROR, this, E.Message + Environment.NewLine + E.StackTrace);
            }
            finally
            {
                // Cleanup runs only if this call took the lock. The temp plaintext file is deleted
                // while the lock is still held, then the lock is released.
                if (Common._readerWriterLock_updateXml.IsWriterLockHeld)
                {
                    try
                    {
                        if (File.Exists(Prop.AppRootPath + "update_decrypt.xml"))
                        {
                            File.Delete(Prop.AppRootPath + "update_decrypt.xml");
                        }
                    }
                    catch (Exception)
                    {
                    }
                    Common._readerWriterLock_updateXml.ReleaseWriterLock();
                }
            }
        }

        /// <summary>
        /// Opens modal WPF windows, so it must run on a UI thread, and it relies on the fields
        /// filled by CheckAvailableUpdate. Forced updates are handled first; a successful forced
        /// download ends in DoSystemUpdate and returns early, otherwise the normal update flags are
        /// processed.
        /// </summary>
        public void ShowUpdateDialog()
        {
            try
            {
                // Forced updates are on unless the EnableForceUpdate global value is set to
                // something other than "1".
                if (Func.GetAppGlobalPermanentData("EnableForceUpdate", "1", false) == "1")
                {
                    // Forced versions are looked up under the same keys as the normal check; a key
                    // that is absent leaves an empty string, and that component is skipped.
                    String tcore_server_fver = "";
                    String appm_server_fver = "";
                    String PermanentDataServerFVer = "";
                    String FilesServerFVer = "";

                    if (MainContent.manager_update_fver.ContainsKey(tcore_id))
                    {
                        tcore_server_fver = MainContent.manager_update_fver[tcore_id];
                    }

                    if (MainContent.manager_update_fver.ContainsKey(appm_id))
                    {
                        appm_server_fver = MainContent.manager_update_fver[appm_id];
                    }

                    if (MainContent.manager_update_fver.ContainsKey(PermanentDataKey))
                    {
                        PermanentDataServerFVer = MainContent.manager_update_fver[PermanentDataKey];
                    }

                    if (MainContent.manager_update_fver.ContainsKey(FilesKey))
                    {
                        FilesServerFVer = MainContent.manager_update_fver[FilesKey];
                    }

                    Func.SystemLogger(LogStatus.DEBUG, this, "============ force update version ============");
                    Func.SystemLogger(LogStatus.DEBUG, this, "tcore_server_fver=" + tcore_server_fver);
                    Func.SystemLogger(LogStatus.DEBUG, this, "appm_server_fver=" + appm_server_fver);
                    Func.SystemLogger(LogStatus.DEBUG, this, "PermanentDataServerFVer=" + PermanentDataServerFVer);
                    Func.SystemLogger(LogStatus.DEBUG, this, "FilesServerFVer=" + FilesServerFVer);
                    Func.SystemLogger(LogStatus.DEBUG, this, "==============================================");
                    Boolean needTCoreUpdate = false;
                    Boolean needAppManagerUpdate = false;
                    Boolean needPermanentDataUpdate = false;
                    Boolean needFilesUpdate = false;

                    // Both versions must be non-empty. Files have empty current versions by
                    // default, so they are not force-updated until a files version has been
                    // recorded.
                    if (!String.IsNullOrEmpty(tcore_server_fver) && !String.IsNullOrEmpty(tcore_ver))
                    {
                        needTCoreUpdate = MainContent.CompareVersion2(tcore_server_fver, tcore_ver);
                    }

                    if (!String.IsNullOrEmpty(appm_server_fver) && !String.IsNullOrEmpty(appm_ver))
                    {
                        needAppManagerUpdate = MainContent.CompareVersion2(appm_server_fver, appm_ver);
                    }

                    if (!String.IsNullOrEmpty(PermanentDataServerFVer) && !String.IsNullOrEmpty(PermanentDataCurrVer))
                    {
                        needPermanentDataUpdate = MainContent.CompareVersion2(PermanentDataServerFVer, PermanentDataCurrVer);
                    }

                    if (!String.IsNullOrEmpty(FilesServerFVer) && !String.IsNullOrEmpty(FilesCurrVer))
                    {
                        needFilesUpdate = MainContent.CompareVersion2(FilesServerFVer, FilesCurrVer);
                    }

                    if (needTCoreUpdate || needAppManagerUpdate || needPermanentDataUpdate || needFilesUpdate)
                    {
                        // Must be true after all download windows have closed for the forced path
                        // to continue to DoSystemUpdate.
                        force_downloadSuccess = false;
                        // For each component that needs a forced update, the start window and
                        // splash screen are closed, then a modal download window for the forced
                        // version is shown. The windows open in turn, in the order TCore, app
                        // manager, permanent data, files.
                        if (needTCoreUpdate)
                        {
                            if (MainContent.startWin != null)
                            {
                                MainContent.startWin.Close();
                            }

                            Func.CloseSplashScreen();
                            CheckTCoreUpdate(tcore_server_fver);
                        }

                        if (needAppManagerUpdate)
                        {
                            if (MainContent.startWin != null)
                            {
                                MainContent.startWin.Close();
                            }

                            Func.CloseSplashScreen();
                            CheckAppManagerUpdate(appm_server_fver);
                        }

                        if (needPermanentDataUpdate)
                        {
                            if (MainContent.startWin != null)
                            {
                                MainContent.startWin.Close();
                            }

                            Func.CloseSplashScreen();
                            CheckPermanentDataUpdate(PermanentDataServerFVer);
                        }

                        if (needFilesUpdate)
                        {
                            if (MainContent.startWin != null)
                            {
                                MainContent.startWin.Close();
                            }

                            Func.CloseSplashScreen();
                            CheckFilesUpdate(FilesServerFVer);
                        }

                        // Success hands off to MainContent.DoSystemUpdate and skips the normal
                        // prompt entirely.
                        if (force_downloadSuccess)
                        {
                            MainContent.DoSystemUpdate();
                            return;
                        }
                        else
                        {
                            // After a failed forced download, a normal update flag is cleared when
                            // its server version equals the forced version, so that version is not
                            // downloaded again in this call. For example, forced and server TCore
                            // both 2.0 clears do_update1, while server 2.1 keeps it.
                            downloadError = false;
                            Func.SystemLogger(LogStatus.DEBUG, this, "[CheckAvailableUpdate] 下載更新發生 error，不執行強制更新");
                            if (tcore_server_fver == tcore_server_ver)
                            {
                                do_update1 = false;
                            }

                            if (appm_server_fver == appm_server_ver)
                            {
                                do_update2 = false;
                            }

                            if (PermanentDataServerFVer == PermanentDataServerVer)
                            {
                                do_update3 = false;
                            }

                            if (FilesServerFVer == FilesServerVer)
                            {
                                do_update4 = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors in the forced path are logged, and the normal update handling below still
                // runs.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            if (do_update1 || do_update2 || do_update3 || do_update4)
            {
                // Records each pending version in MainContent.hash_update_system2 under the names
                // TCore, AppManager, PermanentData and SettingFile; SettingFile is the entry for
                // the files component.
                if (do_update1)
                {
                    MainContent.hash_update_system2["TCore"] = tcore_server_ver;
                }

                if (do_update2)
                {
                    MainContent.hash_update_system2["AppManager"] = appm_server_ver;
                }

                if (do_update3)
                {
                    MainContent.hash_update_system2["PermanentData"] = PermanentDataServerVer;
                }

                if (do_update4)
                {
                    MainContent.hash_update_system2["SettingFile"] = FilesServerVer;
                }

                // When VersionType is TW, the confirmation is skipped and downloads start
                // directly. Otherwise dialog 57 asks first, and only an explicit false result
                // cancels; a null result continues.
                if (Func.GetAppGlobalPermanentData("VersionType", "", false) != "TW")
                {
                    DialogWindow dialog = new DialogWindow(57, true, "", "", true);
                    // The dialog is owned by and centred on the start window only while that
                    // window is loaded; otherwise it is centred on the screen.
                    if (MainContent.startWin != null && MainContent.startWin.IsLoaded)
                    {
                        dialog.Owner = MainContent.startWin;
                        dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    else
                    {
                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }

                    dialog.ShowInTaskbar = true;
                    // Title combines the login window title resource, filled in with the app name,
                    // and the global postfix for the current culture.
                    dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                    dialog.ShowDialog();

                    if (dialog.DialogResult == false)
                    {
                        return;
                    }
                }

                // Same close-and-download sequence as the forced path, but with no version
                // argument, so each window uses the normal server version.
                if (do_update1)
                {
                    if (MainContent.startWin != null)
                    {
                        MainContent.startWin.Close();
                    }
                    Func.CloseSplashScreen();
                    CheckTCoreUpdate();
                }
                if (do_update2)
                {
                    if (MainContent.startWin != null)
                    {
                        MainContent.startWin.Close();
                    }
                    Func.CloseSplashScreen();
                    CheckAppManagerUpdate();
                }
                if (do_update3)
                {
                    if (MainContent.startWin != null)
                    {
                        MainContent.startWin.Close();
                    }
                    Func.CloseSplashScreen();
                    CheckPermanentDataUpdate();
                }
                if (do_update4)
                {
                    if (MainContent.startWin != null)
                    {
                        MainContent.startWin.Close();
                    }
                    Func.CloseSplashScreen();
                    CheckFilesUpdate();
                }

                // A download error stops before DoSystemUpdate and is cleared; otherwise the
                // system update runs.
                if (downloadError)
                {
                    downloadError = false;
                    Func.SystemLogger(LogStatus.DEBUG, "[CheckAvailableUpdate] 下載更新發生 error，直接進入登入畫面");
                }
                else
                {
                    MainContent.DoSystemUpdate();
                }
            }
        }

        private void CheckTCoreUpdate(String downloadVersion = null)
        {
            // Display name comes from the TCoreName global value, with "TCore" as the default.
            String tcore_name = Func.GetAppGlobalPermanentData("TCoreName", "TCore", false);
            if (String.IsNullOrEmpty(downloadVersion))
            {
                DownloadWindow downloadWindow = new DownloadWindow(tcore_name, tcore_server_ver, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
                downloadWindow.tcore_id = tcore_id;
                downloadWindow.tcore_server_ver = tcore_server_ver;
                downloadWindow.tcore_curr_ver = tcore_ver;
                downloadWindow.ShowInTaskbar = true;
                downloadWindow.ShowDialog();
            }
            else
            {
                DownloadWindow downloadWindow = new DownloadWindow(tcore_name, downloadVersion, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
                downloadWindow.tcore_id = tcore_id;
                downloadWindow.tcore_server_ver = downloadVersion;
                downloadWindow.tcore_curr_ver = tcore_ver;
                downloadWindow.ShowInTaskbar = true;
                downloadWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Same pattern for the app manager, using Common.login_window_title as the display name.
        /// </summary>
        private void CheckAppManagerUpdate(String downloadVersion = null)
        {
            if (String.IsNullOrEmpty(downloadVersion))
            {
                DownloadWindow downloadWindow = new DownloadWindow(Common.login_window_title, appm_server_ver, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
                downloadWindow.appm_id = appm_id;
                downloadWindow.appm_server_ver = appm_server_ver;
                downloadWindow.appm_curr_ver = appm_ver;
                downloadWindow.ShowInTaskbar = true;
                downloadWindow.ShowDialog();
            }
            else
            {
                DownloadWindow downloadWindow = new DownloadWindow(Common.login_window_title, downloadVersion, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
                downloadWindow.appm_id = appm_id;
                downloadWindow.appm_server_ver = downloadVersion;
                downloadWindow.appm_curr_ver = appm_ver;
                downloadWindow.ShowInTaskbar = true;
                downloadWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Same pattern for permanent data, shown under the "Setting File" resource label.
        /// </summary>
        private void CheckPermanentDataUpdate(String downloadVersion = null)
        {
            if (String.IsNullOrEmpty(downloadVersion))
            {
                DownloadWindow downloadWindow = new DownloadWindow(Func.GetResource("APPM.k942", "Setting File").ToString(), PermanentDataServerVer, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
                downloadWindow.ShowInTaskbar = true;
                downloadWindow.pdata_id = PermanentDataKey;
                downloadWindow.pdata_server_ver = PermanentDataServerVer;
                downloadWindow.pdata_curr_ver = PermanentDataCurrVer;
                downloadWindow.ShowInTaskbar = true;
                downloadWindow.ShowDialog();
            }
            else
            {
                DownloadWindow downloadWindow = new DownloadWindow(Func.GetResource("APPM.k942", "Setting File").ToString(), downloadVersion, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
                downloadWindow.ShowInTaskbar = true;
                downloadWindow.pdata_id = PermanentDataKey;
                downloadWindow.pdata_server_ver = downloadVersion;
                downloadWindow.pdata_curr_ver = PermanentDataCurrVer;
                downloadWindow.ShowInTaskbar = true;
                downloadWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Same pattern for files, shown under the "Parameter Files" resource label and passing
        /// FilesKey and the files versions to the window.
        /// </summary>
        private void CheckFilesUpdate(String downloadVersion = null)
        {
            if (String.IsNullOrEmpty(downloadVersion))
            {
                DownloadWindow downloadWindow = new DownloadWindow(Func.GetResource("APPM.k946", "Parameter Files").ToString(), FilesServerVer, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
                downloadWindow.ShowInTaskbar = true;
                downloadWindow.files_id = FilesKey;
                downloadWindow.files_server_ver = FilesServerVer;
                downloadWindow.files_curr_ver = FilesCurrVer;
                downloadWindow.ShowInTaskbar = true;
                downloadWindow.ShowDialog();
            }
            else
            {
                DownloadWindow downloadWindow = new DownloadWindow(Func.GetResource("APPM.k946", "Parameter Files").ToString(), downloadVersion, Func.GetResource("APPM.k908", "is downloading...").ToString(), false);
                downloadWindow.ShowInTaskbar = true;
                downloadWindow.files_id = FilesKey;
                downloadWindow.files_server_ver = downloadVersion;
                downloadWindow.files_curr_ver = FilesCurrVer;
                downloadWindow.ShowInTaskbar = true;
                downloadWindow.ShowDialog();
            }
        }
    }
}
