/*
 * Launches an installed app after a chain of gatekeeping checks, then tracks the process it
 * started. ExecuteApp reads the app's AppInfo.xml and .config and checks its service key against
 * the list from memberAPI, an optional RUNKEY signature, a per-app instance limit, and forced or
 * offered updates; most failing checks show a DialogWindow unless silent, then return. It then
 * runs optional PREEXE and AfterInstallExe helpers, records usage through UpdateXPL, shows a
 * loading dialog and builds the command line. URL apps are opened as they are and end there.
 * Executables are started hidden, registered in the shared pid/uid/appId/layout/parent
 * dictionaries and hooked to eprocess_Exited. A worker thread then reads the main window handle
 * and hands back to the Dispatcher to bring the window forward and tear down the loading UI.
 */
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Linq;
using Xceed.Wpf.Toolkit;

namespace APPManager
{
  /// <summary>
  /// MainContent.xaml 的互動邏輯
  /// </summary>
  public partial class MainContent : UserControl
  {
    /// <summary>
    /// restoreOpenApp skips all AppInfo checks and does not show a new loading dialog. A loadingWin
    /// that is passed in and loaded is reused, and every cleanup block below runs only when
    /// loadingWin is null or not loaded. uid defaults to a new GUID. exec_param is a
    /// comma-separated list of KEY=VALUE options (WINTYPE, WINNAME, SILENTMODE, PID, KEEPTOP) that
    /// is also appended to the executable's arguments.
    /// </summary>
    public void ExecuteApp( string exeFileName, string appId, string appCate, string timeStamp, string appName = "App", bool restoreOpenApp = false, string force_update = "0", bool askUpdate = true, layout_appid app = null, DialogWindow loadingWin = null, string uid = "", string exec_param = "", bool setOwner = true, bool registerTCore = false, string layout_name="",bool doNotShowLoading=false )
    {
      Func.SystemLogger ( LogStatus.Log_INFO, this, "[ExecuteApp] start " + appId +" layout_name = "+ layout_name ); //2016/03/01 增加紀錄
      // The deferred retry below starts from this name, so it looks up the localized name again
      // and does not append the WINNAME suffix a second time.
      string orig_appName = appName;
      try
      {
        if ( dict_appName.ContainsKey ( appId ) )
        {
          appName = dict_appName[appId];//使用後台語系取代
        }

        // silent_mode 1 suppresses most error dialogs, starts the exe through
        // StartProcessNoActivate, and requires a live parent PID, or the new process is killed.
        int silent_mode = 0;

        // Stays null unless exec_param contains WINTYPE=CHILD; a child window gets no update
        // prompt and no loading dialog.
        string win_type = null;
        try
        {
          if ( !string.IsNullOrEmpty ( exec_param ) )
          {
            if ( exec_param.Contains ( "WINTYPE=CHILD" ) )
            {
              win_type = "CHILD";
              // Options are split on ',' and then on '='. Only the first WINNAME pair is used, and
              // an empty value leaves appName unchanged. Example: exec_param
              // "WINTYPE=CHILD,WINNAME=Quote" with appName "Chart" gives "Chart - Quote".
              foreach ( string s1 in exec_param.Split(new char[1]{','}) )
              {
                string[] s = s1.Split ( new char[1] { '=' } );
                if ( s.Length > 1 && s[0].ToUpper() == "WINNAME" )//子視窗的名稱
                {
                  if ( string.IsNullOrEmpty(s[1]) )
                  {
                    break;
                  }

                  appName = appName + " - " + s[1];
                  break;
                }
              }
            }
            // This is a substring test, so SILENTMODE=1 anywhere in exec_param turns silent mode
            // on. Errors in this parsing are swallowed, and the values set so far are kept.
            if ( exec_param.Contains ( "SILENTMODE=1" ) )
            {
              silent_mode = 1;
            }
          }
        }
        catch ( System.Exception )
        {
        }

        AppServiceKeyList = memberAPI.GetAppServiceKeyList ( "" );//2016/10/3需求從Server取得app執行key
        Func.SystemLogger ( LogStatus.Log_INFO, this, "AppServiceKeyList = " + AppServiceKeyList ); 

        if ( appId != "Master2" ) //master2 是基於 Master1 的，所以 ServiceKey 跟 Master1 是一樣的，Master2 近來時不需要再驗證一次 ServiceKey，避免第一次驗證不過，第二次會通過。
        {
          // AppInfo.xml lives under AppFilesPath\<appId>\. A null result or a missing ServiceKey
          // entry lets the launch go on past this check.
          I4Framework.Serializable.Property<string, string> property = Download.AppInfo.GetAppInfoMap ( AppFilesPath + appId + @"\AppInfo.xml", this, true );
          if ( property != null && property.ContainsKey ( "ServiceKey" ) )
          {
            // ServiceKey may be stored RSA-encrypted or plain: an empty decrypt result falls back
            // to the raw value. Every key read below uses the same fallback.
            string AppServiceKey = Common.RSADecrypt ( property["ServiceKey"].ToString () );
            if ( string.IsNullOrEmpty (AppServiceKey) )
            {
              AppServiceKey = property["ServiceKey"].ToString ();
            }

            // An empty key, or one not in AppServiceKeyList, blocks the launch. The dialog appears
            // only when neither doNotShowLoading nor silent mode is set, but the method returns
            // either way.
            if ( string.IsNullOrEmpty (AppServiceKey) || !AppServiceKeyList.Contains ( AppServiceKey ) )
            {
              if(!doNotShowLoading && silent_mode == 0 )
              {
                // Every dialog in this method is placed the same way. It is owned by the main
                // window when that window is loaded and DoNotShowMainWindow is not "1". It is
                // centered for MainWindowPostfix "4". If reading the main window throws, it is
                // centered, gets its own taskbar entry, and takes a title built from the resources
                // plus the culture-specific postfix.
                DialogWindow dwindow = new DialogWindow ( 53, true, appName, "", true );
                try
                {
                  if ( DoNotShowMainWindow != "1"  && Application.Current.MainWindow.IsLoaded )
                  {
                    dwindow.Owner = Application.Current.MainWindow;
                  }

                  if ( MainWindowPostfix == "4" )
                  {
                    dwindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                  }
                }
                catch ( System.Exception )
                {
                  dwindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                  dwindow.ShowInTaskbar = true;
                  dwindow.Title = Func.GetResource ( "App.LoginWindowTitle", Func.GetResource ( "App.Name", "" ).ToString () ).ToString () + Func.GetAppGlobalPermanentData ( "Postfix." + Prop.AppCulture, "" ).ToString ();
                }

                dwindow.ShowDialog ();
                GrayWindow ( false );
              }
              return;
            }
          }

          // In the newer list layouts the app's list item is checked. If it is updating, shows its
          // cancel button, or the appId is in update_queue, the launch is postponed instead of
          // running during the download.
          if ( NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4" )
          {
            foreach ( AppListItemSmall item in AppManagement.self.stackPanel.Children )
            {
              if ( item != null && item.appId == appId )
              {
                // An idle item with nothing queued ends the scan, and the launch continues.
                if ( !item.isUpdateing && item.btn_cancel.Visibility != Visibility.Visible && !update_queue.Contains(appId) )
                {
                  break;
                }
                //下載中的app稍後再開啟
                this.Dispatcher.BeginInvoke ( DispatcherPriority.ApplicationIdle, new ThreadStart ( () =>
                  {
                    // The retry is queued at ApplicationIdle with the same arguments, so it reruns
                    // every check once the dispatcher is idle. It queues itself again for as long
                    // as the download state persists.
                    ExecuteApp ( exeFileName, appId, appCate, timeStamp, orig_appName, restoreOpenApp, force_update, askUpdate, app, loadingWin, uid, exec_param, setOwner, registerTCore, layout_name, doNotShowLoading );
                  } ) ); //必須覺得也在其他地方會跳出視窗，要用 BeginInvoke，不要影響到原本的執行緒
                return;
              }
            }
          }
        }

        // merchant is the key that RUNKEY is verified against; exec_key is the key passed to the
        // app on its command line. Both stay empty when no ServiceKey is found.
        string merchant = "";
        string exec_key = "";
        string appdir = ""; //如果目錄下不是執行檔，而是開啟網頁，就要存放網頁路徑
        string url = "0"; //跨使用者存取網址服務,用來區進是一般正常API還是URL

        // When restoring an open app, or when the exe file is missing, the AppInfo checks,
        // instance limit, update handling and helper exes are all skipped, and the code goes
        // straight to launching.
        if ( !restoreOpenApp && File.Exists ( exeFileName ) )//2015/12/8 增加restoreOpenApp參數判斷
        {
          I4Framework.Serializable.Property<string, string> appInfo = Download.AppInfo.GetAppInfoMap ( AppFilesPath + appId + @"\AppInfo.xml", this, true );

          // An <exe>.config beside the executable picks the path. With it, a missing AppInfo
          // triggers a redownload and RUNKEY can be checked. Without it, only the URL and key
          // values are read.
          string configFilePath = exeFileName + ".config";

          if ( File.Exists ( configFilePath ) )
          {
            // Searches the whole config for a setting element whose name attribute is ServiceKey;
            // its value child becomes merchant. Without such a setting, the AppInfo ServiceKey is
            // used instead.
            XElement XelementKey = XDocument.Load ( configFilePath ).Descendants("setting").Where ( e => (string)e.Attribute("name")=="ServiceKey").FirstOrDefault ();
            if(XelementKey == null )
            {
              if ( appInfo != null && appInfo.ContainsKey ( "ServiceKey" ) )
              {
                merchant = Common.RSADecrypt ( appInfo["ServiceKey"].ToString () );
                if(string.IsNullOrEmpty (merchant) )
                {
                  merchant = appInfo["ServiceKey"].ToString ();
                }
              }
            }
            else
            {
              merchant = Common.RSADecrypt(XelementKey.Element("value").Value);
              if ( string.IsNullOrEmpty (merchant) )
              {
                merchant = XelementKey.Element("value").Value;
              }
            }

            // With a config present, a missing AppInfo is treated as a broken install. Outside
            // silent mode the dialog is shown and ReDownloadErrorApp fetches the app again; in
            // silent mode the launch just stops.
            if ( appInfo == null )//app設定檔
            {
              if ( silent_mode == 0 )
              {
                DialogWindow dwindow = new DialogWindow ( 11, true, appName, "", true );
                try
                {
                  if ( DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded )
                  {
                    dwindow.Owner = Application.Current.MainWindow;
                  }

                  if ( MainWindowPostfix == "4" )
                  {
                    dwindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                  }
                }
                catch ( System.Exception )
                {
                  dwindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                  dwindow.ShowInTaskbar = true;
                  dwindow.Title = Func.GetResource ( "App.LoginWindowTitle", Func.GetResource ( "App.Name", "" ).ToString () ).ToString () + Func.GetAppGlobalPermanentData ( "Postfix." + Prop.AppCulture, "" ).ToString ();
                }
                dwindow.ShowDialog ();
                ReDownloadErrorApp ( appId );
              }
              return;
            }

            // COMINGSOON=1 ends the launch with no dialog and no log entry.
            if ( appInfo.ContainsKey ( "COMINGSOON" ) && appInfo["COMINGSOON"] == "1" )
            {
              return;
            }

            // A present APPURL makes appdir non-empty, which later routes the launch through the
            // URL branch even when exeFileName is a normal exe.
            if ( appInfo.ContainsKey ( "APPURL" ) )
            {
              appdir = appInfo["APPURL"].ToString ();
            }
            if ( appInfo.ContainsKey ( "URL" ) )
            {
              url = appInfo["URL"].ToString ();
            }

            if ( appInfo.ContainsKey ( "ServiceKey" ) )
            {
              exec_key = Common.RSADecrypt ( appInfo["ServiceKey"].ToString () );
              if(string.IsNullOrEmpty (exec_key) )
              {
                exec_key = appInfo["ServiceKey"].ToString ();
              }
            }

            // With UseRunKey "1", RUNKEY must equal Base64(MD5(UTF-8 bytes of appId + merchant)).
            // For appId "A1" and merchant "K" the hash is taken over the bytes of "A1K". A
            // mismatch or a missing RUNKEY shows the dialog unless silent, and returns.
            if ( UseRunKey == "1" )
            {
              if ( appInfo != null && appInfo.ContainsKey ( "RUNKEY" ) )
              {
                String sign_key = appInfo["RUNKEY"].ToString ();
                byte[] keyArray = Encoding.UTF8.GetBytes (appId + merchant );
                string sign_key_encoded = Convert.ToBase64String(System.Security.Cryptography.MD5.Create().ComputeHash(keyArray));
                if ( sign_key != sign_key_encoded )
                {
                  if ( silent_mode == 0 )
                  {
                    // The same dialog is used for a mismatched RUNKEY here and for a missing
                    // RUNKEY below.
                    DialogWindow dwindow = new DialogWindow ( 10, true, appName, "", true );
                    try
                    {
                      if ( DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded )
                      {
                        dwindow.Owner = Application.Current.MainWindow;
                      }

                      if ( MainWindowPostfix == "4" )
                      {
                        dwindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                      }
                    }
                    catch ( System.Exception )
                    {
                      dwindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                      dwindow.ShowInTaskbar = true;
                      dwindow.Title = Func.GetResource ( "App.LoginWindowTitle", Func.GetResource ( "App.Name", "" ).ToString () ).ToString () + Func.GetAppGlobalPermanentData ( "Postfix." + Prop.AppCulture, "" ).ToString ();
                    }
                    dwindow.ShowDialog ();
                  }
                  return;
                }
              }
              else
              {
                if ( silent_mode == 0 )
                {
                  DialogWindow dwindow = new DialogWindow ( 10, true, appName, "", true );
                  try
                  {
                    if ( DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded )
                    {
                      dwindow.Owner = Application.Current.MainWindow;
                    }

                    if ( MainWindowPostfix == "4" )
                    {
                      dwindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                  }
                  catch ( System.Exception )
                  {
                    dwindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dwindow.ShowInTaskbar = true;
                    dwindow.Title = Func.GetResource ( "App.LoginWindowTitle", Func.GetResource ( "App.Name", "" ).ToString () ).ToString () + Func.GetAppGlobalPermanentData ( "Postfix." + Prop.AppCulture, "" ).ToString ();
                  }
                  dwindow.ShowDialog ();
                }
                return;
              }
            }
          }
          else
          {
            // Without a config file, a missing AppInfo stops the launch silently, and RUNKEY is
            // never checked on this path.
            if ( appInfo == null )
            {
              return;
            }

            if ( appInfo.ContainsKey ( "COMINGSOON" ) && appInfo["COMINGSOON"] == "1" )
            {
              return;
            }

            if ( appInfo.ContainsKey ( "APPURL" ) )
            {
              appdir = appInfo["APPURL"].ToString ();
            }
            if ( appInfo.ContainsKey ( "URL" ) )
            {
              url = appInfo["URL"].ToString ();
            }

            if ( appInfo.ContainsKey ( "ServiceKey" ) )
            {
              exec_key = Common.RSADecrypt ( appInfo["ServiceKey"].ToString () );
              if(string.IsNullOrEmpty (exec_key) )
              {
                exec_key = appInfo["ServiceKey"].ToString ();
              }
            }
          }

          // dict_appid_instance_limit caps how many copies of this app may run at once. With a
          // limit of 2 and two matching processes already running, curr_count reaches 2 and the
          // launch is refused.
          if ( dict_appid_instance_limit.ContainsKey ( appId ) )
          {
            // Any exception while counting is swallowed, and the launch goes on as if under the
            // limit.
            try
            {
              int curr_count = 0;
              // The WMI Win32_Process rows are joined with Process.GetProcesses on process id (the
              // WMI uint id is cast to int) to get each executable path.
              using ( var searcher = new ManagementObjectSearcher ( "SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process" ) )
              using ( ManagementObjectCollection objects = searcher.Get () )
              {
                //先確認app數量  程序集裡的所有process join  Process.GetProcesses()所有process比較
                foreach ( var item in Process.GetProcesses ().Join ( objects.Cast<ManagementObject> (), p => p.Id, mo => (int)(uint)mo["ProcessId"], ( p, mo ) => new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"] } ) )
                {
                  try
                  {
                    // A process counts when its path starts with AppRootPath + "AppFiles\" +
                    // appId. Null paths and per-item errors are skipped, so one unreadable process
                    // does not stop the count.
                    if ( item.Path != null && item.Path.StartsWith ( Prop.AppRootPath + @"AppFiles\" + appId ) )
                    {
                      curr_count++;
                    }
                  }
                  catch ( System.Exception )
                  {
                  }
                }
              }

              if ( curr_count >= dict_appid_instance_limit[appId] )
              {
                if ( silent_mode == 0 )
                {
                  DialogWindow dwindow = new DialogWindow ( 91, true, appName, "", true );
                  try
                  {
                    if ( DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded )
                    {
                      dwindow.Owner = Application.Current.MainWindow;
                    }

                    if ( MainWindowPostfix == "4" )
                    {
                      dwindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                  }
                  catch ( System.Exception )
                  {
                    dwindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dwindow.ShowInTaskbar = true;
                    dwindow.Title = Func.GetResource ( "App.LoginWindowTitle", Func.GetResource ( "App.Name", "" ).ToString () ).ToString () + Func.GetAppGlobalPermanentData ( "Postfix." + Prop.AppCulture, "" ).ToString ();
                  }
                  dwindow.ShowDialog ();
                }
                return;
              }
            }
            catch ( System.Exception )
            {
            }
          }

          Func.SystemLogger ( LogStatus.Log_INFO, this, "[ExecuteApp] " + appId + " dict_force_update.count=" + dict_force_update.Count ); //2016/03/01 增加紀錄
          // dict_force_update maps appId to a forced version string; it is filled elsewhere.
          if ( dict_force_update.ContainsKey ( appId ) )//跳出window強制更新
          {
            string force_ver = dict_force_update[appId];
            string app_curr_ver = appInfo["APPVER"];

            Func.SystemLogger ( LogStatus.Log_INFO, this, "[ExecuteApp] " + appId + " app_curr_ver=" + app_curr_ver + " app_force_ver=" + force_ver ); //2016/03/01 增加紀錄
            // An update is forced when APPVER is empty, or when force_ver is non-empty and
            // CompareVersion2(force_ver, app_curr_ver) returns true. Otherwise the entry is
            // dropped, so later launches skip this check.
            if ( string.IsNullOrEmpty ( app_curr_ver ) || ( !string.IsNullOrEmpty ( force_ver ) && CompareVersion2 ( force_ver, app_curr_ver ) ) )
            {
              Func.SystemLogger ( LogStatus.Log_INFO, this, "[ExecuteApp] " + appId + " 強制更新 " + force_ver ); //2016/03/01 增加紀錄

              // The forced dialog passes "1" where the offered update below passes the caller's
              // force_update. Its result is ignored: once it closes, the update always starts.
              DialogWindow dwindow = new DialogWindow ( 2, true, appName, "1", true );   //打開視窗
              dwindow.appId = appId;
              dwindow.appName = appName;
              dwindow.ExeFileName = exeFileName;
              dwindow.appCate = appCate;
              dwindow.timeStamp = timeStamp;
              try
              {
                if ( DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded )
                {
                  dwindow.Owner = Application.Current.MainWindow;
                }

                if ( MainWindowPostfix == "4" )
                {
                  dwindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
              }
              catch ( System.Exception )
              {
                dwindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                dwindow.ShowInTaskbar = true;
                dwindow.Title = Func.GetResource ( "App.LoginWindowTitle", Func.GetResource ( "App.Name", "" ).ToString () ).ToString () + Func.GetAppGlobalPermanentData ( "Postfix." + Prop.AppCulture, "" ).ToString ();
              }
              if ( MainWindowPostfix == "4" )
              {
                dwindow.Topmost = true;
              }
              dwindow.ShowDialog ();

              // Marks the app as waiting to launch. The mark is removed only after a process
              // starts successfully further down.
              hash_waitToExec_app[appId] = appId;
              // New layouts update through the matching AppListItemSmall, passing force_ver. The
              // older layout uses the AppListItem in AppList's stackPanel1, whose DoUpdate takes
              // no version.
              if ( NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4" )
              {
                GrayWindow ( false );

                foreach ( AppListItemSmall item in list_appListItemSmall )
                {
                  if ( item.appId == appId )
                  {
                    item.DoUpdate ( force_ver, 2, true, false, false,true );
                    break;
                  }
                }
              }
              else
              {
                foreach ( var child in AppList.self.stackPanel1.Children )
                {
                  AppListItem item = child as AppListItem;
                  if ( item != null )
                  {
                    if ( item.appId == appId )
                    {
                      item.DoUpdate ( 2, true, false );
                      break;
                    }
                  }
                }
              }
              return;
            }
            else
            {
              dict_force_update.Remove ( appId ); //表示目前版本不可能比強制更新版本還要新，所以應該是已經開出來了
              Func.SystemLogger ( LogStatus.Log_INFO, this, "[ExecuteApp] " + appId + " 目前版本比強制更新版本還要新 --> 移除 dict_force_update" ); 
            }
          }
          else if ( askUpdate && hash_update_app.Contains ( appId ) && string.IsNullOrEmpty(win_type))
          {
            // The optional prompt needs askUpdate, an entry in hash_update_app, and a non-child
            // window. The main window is shown and activated first unless it is kept hidden or
            // MainWindowPostfix is "4".
            if ( MainWindowPostfix != "4" && DoNotShowMainWindow != "1" )
            {
              Prop.MainWindow.Show ();
              Prop.MainWindow.Activate ();
              if ( Func.GetAppCommonProperty ( "AppManagerTopmost", "0" ).ToString () == "1" )
              {
                Application.Current.MainWindow.Topmost = true;
              }
            }

            DialogWindow dwindow = new DialogWindow ( 2, true, appName, force_update, true );   //詢問是否更新
            dwindow.appId = appId;
            dwindow.appName = appName;
            dwindow.ExeFileName = exeFileName;
            dwindow.appCate = appCate;
            dwindow.timeStamp = timeStamp;
            try
            {
              if ( DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded )
              {
                dwindow.Owner = Application.Current.MainWindow;
              }

              if ( MainWindowPostfix == "4" )
              {
                dwindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
              }
            }
            catch ( System.Exception )
            {
              dwindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
              dwindow.ShowInTaskbar = true;
              dwindow.Title = Func.GetResource ( "App.LoginWindowTitle", Func.GetResource ( "App.Name", "" ).ToString () ).ToString () + Func.GetAppGlobalPermanentData ( "Postfix." + Prop.AppCulture, "" ).ToString ();
            }
            if ( MainWindowPostfix == "4" )
            {
              dwindow.Topmost = true;
            }
            dwindow.ShowDialog ();

            // Only an explicit confirmation starts the update and returns. Declining or closing
            // the dialog launches the currently installed version.
            if ( dwindow.DialogResult.HasValue && dwindow.DialogResult.Value )
            {
              hash_waitToExec_app[appId] = appId;
              if ( NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4" )
              {
                GrayWindow ( false );

                foreach ( AppListItemSmall item in list_appListItemSmall )
                {
                  if ( item.appId == appId )
                  {
                    item.DoUpdate ( null, 2, true, false, false, true );
                    break;
                  }
                }
              }
              else
              {
                foreach ( var child in AppList.self.stackPanel1.Children )
                {
                  AppListItem item = child as AppListItem;
                  if ( item != null )
                  {
                    if ( item.appId == appId )
                    {
                      item.DoUpdate ( 2, true, false );
                      break;
                    }
                  }
                }
              }
              return;
            }
          }

          // PREEXE runs hidden from AppFilesPath\<appId>\<APPDIR>\ with its own folder as working
          // directory. WaitForExit blocks this call, so the app starts only after the pre-exe
          // ends. A missing file is skipped without notice.
          if ( appInfo.ContainsKey ( "PREEXE" ) ) //執行前，先執行指定的 exe
          {
            string preexefile = AppFilesPath + appId + @"\" + appInfo["APPDIR"] + @"\" + appInfo["PREEXE"];
            if ( File.Exists ( preexefile ) )
            {
              Func.SystemLogger ( LogStatus.Log_INFO, Application.Current, "[ExecuteApp] start pre-execute " + preexefile );
              ProcessStartInfo psinfo = new ProcessStartInfo ();

              psinfo.FileName = preexefile;
              FileInfo fi = new FileInfo ( preexefile );
              psinfo.WorkingDirectory = fi.DirectoryName;
              psinfo.UseShellExecute = false;
              psinfo.WindowStyle = ProcessWindowStyle.Hidden;
              psinfo.CreateNoWindow = true;

              if ( Common.IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6 )
              {
                psinfo.Verb = "runas";
              }
              Process proc = Process.Start ( psinfo );
              proc.WaitForExit ();
              proc.Close ();
              Func.SystemLogger ( LogStatus.Log_INFO, Application.Current, "[ExecuteApp] end pre-execute " + preexefile );
            }
          }

          // AfterInstallExe runs once per product version. AfterInstallExeVer.txt holds
          // "name=version" lines, and a line naming the current ProductVersion skips the run.
          // Example: setup.exe at 1.2 is recorded as "setup.exe=1.2", so the next launch with the
          // same file skips it.
          if ( appInfo.ContainsKey ( "AfterInstallExe" ) ) //檢查執行過的 exe
          {
            string afterinstallexe = AppFilesPath + appId + @"\" + appInfo["APPDIR"] + @"\" + appInfo["AfterInstallExe"];
            if ( File.Exists ( afterinstallexe ) )
            {
              bool needRun = true;
              string curr_afterinstallexe_ver = System.Diagnostics.FileVersionInfo.GetVersionInfo(afterinstallexe).ProductVersion;
              string logFile = AppFilesPath + appId + @"\AfterInstallExeVer.txt";
              if ( File.Exists ( logFile ) )
              {
                StreamReader logReader = new StreamReader(logFile);
                string content = null;
                string ver_read = "";
                try
                {
                  while ( ( content = logReader.ReadLine () ) != null )
                  {
                    string[] contents = content.Split(new char[1] { '=' });
                    if ( contents[0] == appInfo[ "AfterInstallExe"] )
                    {
                      ver_read = contents[1];
                      break;
                    }
                  }
                }
                catch ( System.Exception )
                {
                }
                logReader.Close ();

                if ( ver_read == curr_afterinstallexe_ver )
                {
                  needRun = false;
                }
              }

              if ( needRun )
              {
                try
                {
                  // The file is overwritten with one line before the exe starts, so the version is
                  // recorded even if the run fails, and other lines are dropped.
                  using ( StreamWriter logWriter = new StreamWriter(logFile) )
                  {
                    string log = string.Format("{0}={1}", appInfo["AfterInstallExe"], curr_afterinstallexe_ver);
                    logWriter.WriteLine ( log );
                  }
                }
                catch ( System.Exception )
                {
                }

                Func.SystemLogger(LogStatus.Log_INFO, this, "execute AfterInstallExe " + afterinstallexe);
                // Runs with "/q /norestart" and waits, again blocking until the helper exits.
                Process.Start(new ProcessStartInfo(afterinstallexe, "/q /norestart")).WaitForExit();
              }
            }
          }
        }

        // TW builds record usage without a layout name; other builds pass layout_name.
        if ( Common.version_type == Common.VersionType.TW )
        {
          UpdateXPL ( appId, "" ); //記錄使用時間
        }
        else
        {
          UpdateXPL ( appId, layout_name ); //記錄使用時間
        }

        // Both are read by every later exit path, including the Dispatcher callbacks, which
        // dispose the timer and close the dialog.
        DialogWindow loadingDialog = null;
        Timer appLoadingTimer = null;
        try
        {
          try
          {
            // No loading dialog is shown with doNotShowLoading or for child windows. A loaded
            // loadingWin from the caller is reused; otherwise a new non-modal DialogWindow is
            // created and tagged with exeFileName.
            if(!doNotShowLoading && string.IsNullOrEmpty(win_type) )
            {
              if ( loadingWin == null || !loadingWin.IsLoaded )
              {
                loadingDialog = new DialogWindow ( 4, false, appName, "", setOwner );  //載入 //v1.0.2.443 (2016/8/23) 增加設定 dialogwindow 的 owner
                loadingDialog.appId = appId;
                if ( string.IsNullOrEmpty ( exec_param ) )
                {
                  loadingDialog.Tag = exeFileName;
                }
                else if ( !exec_param.Contains ( "WINTYPE=CHILD" ) )
                {
                  loadingDialog.Tag = exeFileName;
                }

                if ( MainWindowPostfix == "4" )
                {
                  loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                if ( setOwner )
                {
                  try
                  {
                    if ( DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded )
                    {
                      loadingDialog.Owner = Application.Current.MainWindow;
                    }
                  }
                  catch ( System.Exception )
                  {
                    loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                  }
                }

                // The new dialog is shown only for fresh launches. On a restore it is created but
                // never shown, and the cleanup blocks still close it.
                if ( !restoreOpenApp && ( loadingWin == null || !loadingWin.IsLoaded ) )//2015/12/8 修改開啟視窗邏輯
                {
                  loadingDialog.Show ();
                  loadingDialog.Activate ();

                  // This one-shot Timer (period 0) calls ShowStopAppLoadingButton on a thread-pool
                  // thread after 5000 ms, with the dialog as state. Cleanup disposes it first if
                  // the app appears sooner.
                  int appLoadingTimeout = 5000; //app 讀取顯示時間為5秒
                  appLoadingTimer = new Timer ( ShowStopAppLoadingButton, loadingDialog, appLoadingTimeout, 0 );
                }
              }
              else
              {
                loadingDialog = loadingWin;
              }
            }
          }
          catch ( System.Exception ex )
          {
            // A failure while building the loading UI is logged, and the launch continues without
            // it.
            Func.SystemLogger(LogStatus.Log_CRITICAL, this, "[ExecuteApp] 1 " + ex.Message + Environment.NewLine + ex.StackTrace);
          }

          // An empty uid gets a new GUID in "N" form: 32 hex digits, no hyphens. It tags this
          // launch in hash_pid_uid and dict_app_uid_hwnd and goes on the command line.
          if ( uid == "" )
          {
            uid = Guid.NewGuid ().ToString ("N");
          }
          ProcessStartInfo psinfo = new ProcessStartInfo ();
          FileInfo fileinfo = new FileInfo ( exeFileName );
          psinfo.WorkingDirectory = fileinfo.DirectoryName;
          psinfo.FileName = exeFileName;
          // TickDownloader gets one argument of the form file|display "<path>&<flag>", where flag
          // is 0 for silent or doNotShowLoading launches and 1 otherwise. With
          // tick_download_file_path C:\t.csv and flag 1, the arguments are file|display
          // "C:\t.csv&1".
          if ( psinfo.FileName.Contains ( "TickDownloader.exe" ) ) //丟下載檔案給 TickDownload , 2015/04/24 改為呼叫已經開啟的視窗
          {
            int display_window = 1;
            if ( doNotShowLoading || silent_mode == 1 )
            {
              display_window = 0; //我們這時不會打開下載視窗,也不會打開 appmanager的下載進度視窗
            }
            psinfo.Arguments = "file|display \"" + tick_download_file_path + "&" + (display_window) + "\"";
            Func.SystemLogger ( LogStatus.Log_INFO, this, "TickDownloader.exe Arguments=" + psinfo.Arguments );

            // If a TickDownloader process is already running, the loading dialog closes at once;
            // the start below still goes ahead with the same arguments.
            bool start_download = true;
            using ( var searcher = new ManagementObjectSearcher ( "SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process" ) )
            using ( ManagementObjectCollection objects = searcher.Get () )
            {
              foreach ( var item in Process.GetProcesses ().Join ( objects.Cast<ManagementObject> (), p => p.Id, mo => (int)(uint)mo["ProcessId"], ( p, mo ) => new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"] } ) )
              {
                try
                {
                  if ( item.Path != null && item.Path.Contains ( "TickDownloader.exe" ) )
                  {
                    start_download = false;
                    break;
                  }
                }
                catch ( System.Exception )
                {
                }
              }
            }
            if ( !start_download&&loadingDialog !=null)
            {
              loadingDialog.Close();
              loadingDialog = null;
            }
          }
          else
          {
            // 1 when no layout_appid is passed, 0 when one is.
            int send_wpf_movie_stop = 1;
            if ( app != null )
            {
              send_wpf_movie_stop = 0;
            }
            // The first token is the TCSystemName global, or Prop.AppID when DebugMode.txt exists
            // in AppRootPath.
            string mcc_no =  Func.GetAppGlobalPermanentData ( "TCSystemName","" ,false );
            string option_param = "";
            if ( Common.version_type == Common.VersionType.TW )
            {
              // TW layout: "<system>
              // <appId>,<exec_key>,<culture>,<login_id>,<movie_stop>,<option_param> <uid> _". For
              // system SYS, app A1, key K, culture zh-TW, login u1, no layout_appid and an empty
              // option_param, this gives "SYS A1,K,zh-TW,u1,1, <uid> _".
              psinfo.Arguments = ( System.IO.File.Exists( Prop.AppRootPath + "DebugMode.txt" ) ? Prop.AppID : mcc_no ) + " " + appId + "," + exec_key + "," + Prop.AppCulture + "," + login_id + "," + send_wpf_movie_stop + "," + option_param + " " + uid + " _";
            }
            else
            {
              // Other builds add Common.pwd_md5 as a seventh comma field, and pass layout_name as
              // the last token, or "_" when it is empty.
              psinfo.Arguments = ( System.IO.File.Exists( Prop.AppRootPath + "DebugMode.txt" ) ? Prop.AppID : mcc_no ) + " " + appId + "," + exec_key + "," + Prop.AppCulture + "," + login_id + "," + send_wpf_movie_stop + "," + option_param + "," + Common.pwd_md5 + " " + uid + " " + ( layout_name == "" ? "_" : layout_name );
            }
            // exec_param is appended after a space, so the app receives the same KEY=VALUE
            // options.
            if ( exec_param != "" )
            {
              psinfo.Arguments = psinfo.Arguments + " " + exec_param;
            }
          }
          Func.SystemLogger ( LogStatus.Log_INFO, this, "start get PID exec_param=" + exec_param );
          int parent_pid = -1;

          // PID=<n> names the parent process; a non-numeric value leaves parent_pid at -1, which
          // means no parent. For Master2 the parent's Exited event is also wired to
          // eprocess_Exited, and the handler is removed first so repeated launches do not attach
          // it twice.
          if ( !string.IsNullOrEmpty ( exec_param ) )
          {
            foreach ( string s1 in exec_param.Split ( new char[1] { ',' } ) )
            {
              string[] s = s1.Split ( new char[1] { '=' } );
              if ( s.Length > 1 )
              {
                if ( s[0].ToUpper () == "PID" )
                {
                  if ( Int32.TryParse ( s[1], out parent_pid ) )
                  {
                    if ( appId =="Master2" )
                    {
                      Func.SystemLogger ( LogStatus.Log_INFO, this, "PID=" + parent_pid );
                      Process other_process = Process.GetProcessById ( parent_pid );
                      if ( other_process!=null )
                      {
                        other_process.Exited -= eprocess_Exited;
                        other_process.EnableRaisingEvents = true;
                        other_process.Exited += eprocess_Exited;
                        Func.SystemLogger ( LogStatus.Log_INFO, this, "PID process add eprocess_Exited" );
                      }
                      else
                      {
                        Func.SystemLogger ( LogStatus.Log_INFO, this, "PID process is null" );
                      }
                    }
                  }
                  else
                  {
                    parent_pid = -1;
                  }
                }
              }
            }
          }

          Process eprocess = null;
          FileInfo fi = new FileInfo ( exeFileName );
          // A .URL file or a non-empty APPURL is started through psinfo as built so far, before
          // the hidden-window and runas settings below are applied. No process is tracked, so
          // eprocess_Exited and the pid maps play no part.
          if ( fi.Extension.ToUpper () == ".URL" || appdir != "" ) //開啟URL
          {
            // With EnableWebSocket "1" and URL "1" the page opens with a login token. The
            // shortcut's URL= line gives the base, with '/' appended if missing, and USER and PSWD
            // (login_id and Common.pwd_md5) are posted as a form to base +
            // "ts-web/ts-web/algo-key.jsp".
            if ( Func.GetAppGlobalPermanentData ( "EnableWebSocket", "0",false ) == "1" )
            {
              if ( url == "1" ) //如果是url=1,加上Cookie開啟網頁
              {
                try
                {
                  string u = "";
                  StreamReader rdr = new StreamReader(exeFileName);

                  string nextLine = null;
                  while ( ( nextLine = rdr.ReadLine () ) != null )
                  {
                    if ( nextLine.ToUpper().StartsWith("URL=") )
                    {
                      u = nextLine.Substring(4);
                      break;
                    }
                  }
                  rdr.Close ();

                  if ( u.EndsWith ( "/" ) == false )
                  {
                    u += "/";
                  }
                  HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create ( u + "ts-web/ts-web/algo-key.jsp" );
                  if ( m_proxy != null )
                  {
                    httpWebRequest.Proxy = m_proxy;
                  }
                  httpWebRequest.Method = "POST";
                  httpWebRequest.KeepAlive = false;
                  httpWebRequest.ServicePoint.Expect100Continue = false;
                  httpWebRequest.ContentType = "text/plain";

                  string responseText = null;

                  string param = "" + System.Uri.EscapeUriString ( "USER" ) + "=" + System.Uri.EscapeUriString ( login_id ) + "&" + System.Uri.EscapeUriString ( "PSWD" ) + "=" + System.Uri.EscapeUriString ( Common.pwd_md5 );
                  byte[] bs = Encoding.UTF8.GetBytes ( param );

                  httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                  httpWebRequest.ContentLength = bs.Length;

                  using ( Stream reqStream = httpWebRequest.GetRequestStream () )
                  {
                    reqStream.Write ( bs, 0, bs.Length );
                  } // using 可做完後自動關閉 req variable

                  using ( WebResponse response = httpWebRequest.GetResponse () )
                  {
                    Stream stream = response.GetResponseStream ();
                    StreamReader reader = new StreamReader ( stream );

                    responseText = reader.ReadToEnd ();
                    rdr.Close ();
                    // The reply is parsed as JSON. Its ALGO-X3-KEY value builds base +
                    // "ts-web/#c=<login_id>&e=<key>", which is opened with the default handler, or
                    // with Internet Explorer if that throws. Without the key, only a log line is
                    // written.
                    object r1 = JsonConvert.DeserializeObject ( responseText );
                    if ( r1 != null )
                    {
                      JObject r = r1 as JObject;
                      if ( r["ALGO-X3-KEY"] != null )
                      {
                        string aerk = r["ALGO-X3-KEY"].ToString ();
                        u = u + "ts-web/#c=" + login_id + "&e=" + aerk;
                        try
                        {
                          ProcessStartInfo info2 = new ProcessStartInfo ();
                          info2.FileName = u;
                          Process.Start ( info2 ); //預設瀏覽器
                        }
                        catch ( System.Exception )
                        {
                          Process.Start ( "iexplore", u );
                        }
                      }
                      else
                      {
                        Func.SystemLogger ( LogStatus.Log_INFO, this, "ALGO-X3-KEY not exist!!" ); //2016/03/01 增加紀錄
                      }
                    }
                  }

                  // This cleanup repeats on every exit once the loading UI is set up. Only when
                  // the caller did not pass a live loadingWin, it calls GrayWindow(false),
                  // disposes the timer before it fires, closes the dialog, and sends
                  // Cmd_CloseProcessByName with "EnableAppListItem" + appId.
                  if ( loadingWin == null || !loadingWin.IsLoaded )
                  {
                    GrayWindow ( false );

                    if ( appLoadingTimer != null )
                    {
                      appLoadingTimer.Dispose ();
                      appLoadingTimer = null;
                    }
                    if ( loadingDialog != null )
                    {
                      loadingDialog.Close ();
                      loadingDialog = null;
                    }
                    if ( appId != "" )
                    {
                      Func.SendMessage ( this, MessageType.Cmd_CloseProcessByName, null, "EnableAppListItem" + appId );
                    }
                  }
                  return;
                }
                catch ( Win32Exception ex )
                {
                  // Both failure paths of the token flow log, run the same cleanup and return
                  // without a redownload, unlike failures when starting an exe.
                  Func.SystemLogger ( LogStatus.Log_CRITICAL, Application.Current, "(" + ex.NativeErrorCode + ") " + ex.Message + Environment.NewLine + ex.StackTrace );

                  if ( loadingWin == null || !loadingWin.IsLoaded )
                  {
                    GrayWindow ( false );

                    if ( appLoadingTimer != null )
                    {
                      appLoadingTimer.Dispose ();
                      appLoadingTimer = null;
                    }
                    if ( loadingDialog != null )
                    {
                      loadingDialog.Close ();
                      loadingDialog = null;
                    }
                    if ( appId != "" )
                    {
                      Func.SendMessage ( this, MessageType.Cmd_CloseProcessByName, null, "EnableAppListItem" + appId );
                    }
                  }
                  return;
                }
                catch ( Exception ex )
                {
                  Func.SystemLogger ( LogStatus.Log_CRITICAL, this, "[ExecuteApp] url=1 " + ex.Message + Environment.NewLine + ex.StackTrace );

                  if ( loadingWin == null || !loadingWin.IsLoaded )
                  {
                    GrayWindow ( false );

                    if ( appLoadingTimer != null )
                    {
                      appLoadingTimer.Dispose ();
                      appLoadingTimer = null;
                    }
                    if ( loadingDialog != null )
                    {
                      loadingDialog.Close ();
                      loadingDialog = null;
                    }
                    if ( appId != "" )
                    {
                      Func.SendMessage ( this, MessageType.Cmd_CloseProcessByName, null, "EnableAppListItem" + appId );
                    }
                  }
                  return;
                }
              }
              else
              {
                // EnableWebSocket is "1" but URL is not "1": the shortcut or APPURL is started
                // directly.
                Process.Start ( psinfo );

                if ( loadingWin == null || !loadingWin.IsLoaded )
                {
                  GrayWindow ( false );

                  if ( appLoadingTimer != null )
                  {
                    appLoadingTimer.Dispose ();
                    appLoadingTimer = null;
                  }
                  if ( loadingDialog != null )
                  {
                    loadingDialog.Close ();
                    loadingDialog = null;
                  }
                  if ( appId != "" )
                  {
                    Func.SendMessage ( this, MessageType.Cmd_CloseProcessByName, null, "EnableAppListItem" + appId );
                  }
                }
                return;
              }
            }
            // Reached when EnableWebSocket is not "1"; the same start and cleanup as above.
            Process.Start ( psinfo );

            if ( loadingWin == null || !loadingWin.IsLoaded )
            {
              GrayWindow ( false );

              if ( appLoadingTimer != null )
              {
                appLoadingTimer.Dispose ();
                appLoadingTimer = null;
              }
              if ( loadingDialog != null )
              {
                loadingDialog.Close ();
                loadingDialog = null;
              }
              if ( appId != "" )
              {
                Func.SendMessage ( this, MessageType.Cmd_CloseProcessByName, null, "EnableAppListItem" + appId );
              }
            }
            return;
          }

          // Executables start without the shell and without a console window. For an administrator
          // on an OS with major version 6 or higher, the runas verb is also set.
          psinfo.UseShellExecute = false;

          psinfo.WindowStyle = ProcessWindowStyle.Hidden;

          psinfo.CreateNoWindow = true;
          if ( Common.IsInRole_Administrator && Environment.OSVersion.Version.Major >= 6 )
          {
            psinfo.Verb = "runas";
          }

          if ( silent_mode == 1 )//不使用 Process.Start，避免啟動時搶走焦點
          {
            // The return value is used as a process id, and only a positive one is looked up.
            // Otherwise eprocess stays null, and the launch ends through the cleanup below.
            int execResult = StartProcessNoActivate ( exeFileName, psinfo.Arguments, psinfo.WorkingDirectory );
            if ( execResult > 0 )
            {
              eprocess = Process.GetProcessById ( execResult );
            }
          }
          else
          {
            Func.SystemLogger ( LogStatus.Log_INFO, this, "[ExecuteApp] Process.Start Verb=" + psinfo.Verb ); //2016/03/01 增加紀錄
            eprocess = Process.Start ( psinfo );
          }

          // Exited is raised only with EnableRaisingEvents set; eprocess_Exited then handles the
          // app's end.
          if ( eprocess != null )
          {
            eprocess.EnableRaisingEvents = true;
            eprocess.Exited += new EventHandler ( eprocess_Exited );
          }

          // Process.Start returns null when no new process is started. Only the loading UI is torn
          // down then, and the app stays in hash_waitToExec_app.
          if ( eprocess == null )
          {
            if ( loadingWin == null || !loadingWin.IsLoaded )
            {
              GrayWindow ( false );

              if ( appLoadingTimer != null )
              {
                appLoadingTimer.Dispose ();
                appLoadingTimer = null;
              }
              if ( loadingDialog != null )
              {
                loadingDialog.Close ();
                loadingDialog = null;
              }
              if ( appId != "" )
              {
                Func.SendMessage ( this, MessageType.Cmd_CloseProcessByName, null, "EnableAppListItem" + appId );
              }
            }
            return;
          }

          // From here the process is tracked: it leaves the wait set, and its pid maps to this
          // launch's uid and appId.
          hash_waitToExec_app.Remove ( appId );

          hash_pid_uid[eprocess.Id] = uid; //記錄執行程式 pid 對應 uid
          dict_pid_appid[eprocess.Id] = appId; //記錄 appid 對應 的 process id

          try
          {
            // Children are listed per parent pid without duplicates: two children 200 and 201 of
            // parent 100 give 100 -> [200, 201]. Errors here are ignored.
            if ( parent_pid != -1 )
            {
              if ( !dict_parent_child_process_id.ContainsKey ( parent_pid ) )
              {
                List<int> children_pid = new List<int>();
                dict_parent_child_process_id[parent_pid] = children_pid;
              }
              if ( !dict_parent_child_process_id[parent_pid].Contains ( eprocess.Id ) )
              {
                dict_parent_child_process_id[parent_pid].Add ( eprocess.Id );
              }
            }
          }
          catch ( System.Exception )
          {
          }

          // GetProcessById throws when no such process runs, which leaves parent_process null. A
          // silent launch without a PID option is killed the same way, because parent_pid is -1.
          if ( silent_mode == 1 ) //要判斷是否 parent app process 是存在的，如果 parent_pid 不存在child app process 就要把自己關閉
          {
            Process parent_process = null;
            try
            {
              if ( parent_pid != -1 )
              {
                parent_process = Process.GetProcessById ( parent_pid );
              }
            }
            catch ( System.Exception )
            {
            }
            if ( parent_process == null )
            {
              Func.SystemLogger ( LogStatus.Log_INFO, this, "[ExecuteApp] parent process (" + parent_pid + ") not exist --> kill child process(" + eprocess.Id + ")" ); //2016/03/01 增加紀錄
              eprocess.Kill ();
              return;
            }
          }

          // TW builds store an empty layout name for each pid; others store layout_name.
          if ( Common.version_type == Common.VersionType.TW )
          {
            dict_processId_layoutName[eprocess.Id] = "";
          }
          else
          {
            dict_processId_layoutName[eprocess.Id] = layout_name;
          }

          // Shared by the worker thread and the Dispatcher callback; the callback is queued only
          // after the thread has assigned it.
          IntPtr hwnd = IntPtr.Zero;
          try
          {
            // Polls every 10 ms for at most 501 rounds (about 5 s), but the first round after the
            // 5 ms mark ends the loop, reading HasExited and MainWindowHandle once. need_show
            // means the process was alive at that moment; process_exit means it had already quit.
            Thread t = new Thread(delegate() //等 exe 的視窗開出來後再關閉 loading winodw
            {
              DateTime waitForWindow2Show = DateTime.Now.AddMilliseconds(5);
              int time_out = 501;
              bool need_show = false;
              bool process_exit = false;
              do
              {
                if ( DateTime.Now > waitForWindow2Show )
                {
                  if ( !eprocess.HasExited )
                  {
                    need_show = true;
                  }
                  else //app 自己就關閉了
                  {
                    process_exit = true;
                  }
                  hwnd = eprocess.MainWindowHandle;
                  break;
                }
                time_out--;
                Thread.Sleep(10);

              } while ( time_out > 0 );

              // Window calls and loading-UI teardown are posted to the Dispatcher so the WPF
              // objects are touched on their own thread.
              this.Dispatcher.BeginInvoke ( DispatcherPriority.Normal, new ThreadStart ( () =>
              {
                if ( need_show && hwnd != IntPtr.Zero )
                {
                  if ( silent_mode == 0 )
                  {
                    // In normal mode the window is shown without activation and made topmost
                    // (insert-after handle -1). Its title is set to psinfo.Arguments, and it is
                    // restored on a restore launch. It is then made topmost again, focused, and
                    // brought to the foreground.
                    ShowWindowAsync ( hwnd, SW_SHOWNOACTIVATE );
                    SetWindowPos ( hwnd, new IntPtr ( -1 ), 0, 0, 0, 0, SWP_NOSIZE|SWP_NOMOVE);
                    SetWindowText ( hwnd, psinfo.Arguments );

                    if ( restoreOpenApp  )//.重新開啟 2015/12/08
                    {
                      ShowWindowAsync ( hwnd, SW_RESTORE );
                    }

                    IntPtr WindownIndex = new IntPtr(-1);
                    SetWindowPos ( hwnd, WindownIndex, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE );
                    SetFocus ( hwnd );
                    SetForegroundWindow ( hwnd );
                    ShowWindow ( hwnd , 1);
                  }
                  else if ( exec_param != "" )//silent_mode == 1 && exec_param != ""
                  {
                    // In silent mode only KEEPTOP=TRUE acts (case-insensitive), and the window is
                    // made topmost.
                    foreach ( string s1 in exec_param.Split(new char[1]{','}) )
                    {
                      string[] s = s1.Split ( new char[1] { '=' } );
                      if ( s.Length > 1 )
                      {
                        if ( s[0].ToUpper() == "KEEPTOP" && s[1].ToUpper() == "TRUE" )
                        {
                          SetWindowPos ( hwnd, new IntPtr( -1 ) , 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE );//設定為最高視窗
                          break;
                        }
                      }
                    }
                  }
                }

                // Cleanup runs whether or not a window was found, so the loading dialog also
                // closes for apps that have no main window or have already exited.
                if ( loadingWin == null || !loadingWin.IsLoaded )
                {
                  GrayWindow ( false );

                  if ( appLoadingTimer != null )
                  {
                    appLoadingTimer.Dispose ();
                    appLoadingTimer = null;
                  }
                  if ( loadingDialog != null )
                  {
                    loadingDialog.Close ();
                    loadingDialog = null;
                  }
                  if ( appId != "" )
                  {
                    Func.SendMessage ( this, MessageType.Cmd_CloseProcessByName, null, "EnableAppListItem" + appId );
                  }
                }
              } ) );

              // The handle is stored under uid only when both flags stay false, that is, when the
              // polling loop ran out without checking the process.
              if ( need_show == false )
              {
                if ( process_exit == false )
                {
                  dict_app_uid_hwnd[uid] = hwnd;
                }
              }
            } );
            // The thread uses MTA; everything WPF-related is posted to the Dispatcher.
            t.SetApartmentState ( ApartmentState.MTA );
            t.Start ();
          }
          catch ( Exception ex )
          {
            // If the thread cannot be created or started, the loading UI is closed on the
            // Dispatcher and the app is downloaded again.
            Func.SystemLogger ( LogStatus.Log_CRITICAL, this, "[ExecuteApp] 5 " + ex.Message + Environment.NewLine + ex.StackTrace );
            this.Dispatcher.BeginInvoke ( DispatcherPriority.Normal, new ThreadStart ( () =>
            {
              if ( loadingWin == null || !loadingWin.IsLoaded )
              {
                GrayWindow ( false );

                if ( appLoadingTimer != null )
                {
                  appLoadingTimer.Dispose ();
                  appLoadingTimer = null;
                }
                if ( loadingDialog != null )
                {
                  loadingDialog.Close ();
                  loadingDialog = null;
                }
              }
            } ) ); //結束前先關掉 loadingDialog
            ReDownloadErrorApp(appId);
          }
        }
        catch ( Win32Exception ex )
        {
          // Win32 errors from starting the process land here. The loading UI is closed, and every
          // native code except 740 triggers a redownload.
          Func.SystemLogger ( LogStatus.Log_CRITICAL, Application.Current, "(" + ex.NativeErrorCode + ") " + ex.Message + Environment.NewLine + ex.StackTrace );
          this.Dispatcher.BeginInvoke ( DispatcherPriority.Normal, new ThreadStart ( () =>
          {
            if ( loadingWin == null || !loadingWin.IsLoaded )
            {
              GrayWindow ( false );

              if ( appLoadingTimer != null )
              {
                appLoadingTimer.Dispose ();
                appLoadingTimer = null;
              }
              if ( loadingDialog != null )
              {
                loadingDialog.Close ();
                loadingDialog = null;
              }
            }
          } ) ); //結束前先關掉 loadingDialog
          if ( ex.NativeErrorCode != 740 )
          {
            ReDownloadErrorApp ( appId );
          }
        }
        catch ( Exception ex )
        {
          // Any other failure during launch closes the loading UI and redownloads the app.
          Func.SystemLogger ( LogStatus.Log_CRITICAL, this, "[ExecuteApp] 6 " + ex.Message + Environment.NewLine + ex.StackTrace );
          this.Dispatcher.BeginInvoke ( DispatcherPriority.Normal, new ThreadStart ( () =>
          {
            if ( loadingWin == null || !loadingWin.IsLoaded )
            {
              GrayWindow ( false );

              if ( appLoadingTimer != null )
              {
                appLoadingTimer.Dispose ();
                appLoadingTimer = null;
              }
              if ( loadingDialog != null )
              {
                loadingDialog.Close ();
                loadingDialog = null;
              }
            }
          } ) ); //結束前先關掉 loadingDialog
          ReDownloadErrorApp ( appId );
        }
      }
      catch ( Win32Exception ex )
      {
        // The outer handlers cover the checks before the loading UI exists, such as AppInfo reads
        // and update lookups. They only log, so the launch is dropped with no dialog and no
        // redownload.
        Func.SystemLogger ( LogStatus.Log_CRITICAL, Application.Current, "(" + ex.NativeErrorCode + ") " + ex.Message + Environment.NewLine + ex.StackTrace );
      }
      catch ( Exception ex )
      {
        Func.SystemLogger ( LogStatus.Log_CRITICAL, this, "[ExecuteApp] 7 " + ex.Message + Environment.NewLine + ex.StackTrace );
      }
    }
  }
}
