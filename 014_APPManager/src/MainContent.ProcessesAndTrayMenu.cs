/*
 * Finds, stops and waits on the platform's processes, and handles the tray menu. Each process scan
 * joins the .NET process list with a WMI Win32_Process query to get each process's executable
 * path, then matches on path prefix (and sometimes name prefix): the app root, its AppFiles
 * folder, the TCore folder found through the registry, or the MC install roots. CheckProcess only
 * reports a match; KillProcess kills matches, and for "Apps" first publishes App_CloseApp and
 * calls KillProcessAndWait. For TCore with useCoreQuit it disconnects the APIs under a 12-second
 * timer that calls ForceKillTCore. TCSystemName and the keep-alive and wait lists are shared
 * static state; defining TRACE keeps the Trace.WriteLine calls compiled in.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Media.Animation;
using System.Threading;
using System.Diagnostics;
using System.Management;
using System.Windows.Interop;
using System.Drawing;
using System.Net.Sockets;
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using TCoreAPI;

namespace APPManager
{
	/// <summary>
	/// Interaction logic for MainContent.xaml
	/// </summary>
	public partial class MainContent : System.Windows.Controls.UserControl
	{
		// 檢查程式是否執行中，包含各種未知來源的CAPI(如果有找到則回傳true)
		public static bool CheckProcess(string name)
		{
			try
			{
				// Each method here appends "_SIM" to the shared TCSystemName in a SIM session; the
				// EndsWith test keeps repeat calls from stacking the suffix, e.g. "X" becomes
				// "X_SIM" once and stays so.
				if((Common.SessionType == "SIM") && !TCSystemName.EndsWith("_SIM"))
				{
					TCSystemName += "_SIM";
				}

				// Registry.GetValue returns null when the key does not exist; that case falls back
				// to the app root as the TCore prefix.
				var TCore = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + TCSystemName,
							   "TCore", "");

				string TCorePath = "";
				if(TCore != null)
				{
					DirectoryInfo folder_TCore = new DirectoryInfo(TCore.ToString());
					// The registry value is taken as a path and its parent folder becomes the
					// prefix that a TCore executable path must start with; a value C:\A\B gives
					// the prefix C:\A.
					TCorePath = folder_TCore.Parent.FullName;
				}
				else
				{
					TCorePath = Prop.AppRootPath;
				}

				// The executable path and command line come from WMI; the join on process id keeps
				// only processes present in both snapshots, and ProcessId arrives as uint, hence
				// the double cast.
				using(var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
				{
					using(var results = searcher.Get())
					{
						var query = from p in Process.GetProcesses()
									join mo in results.Cast<ManagementObject>()
									on p.Id equals (int)(uint)mo["ProcessId"]
									select new
									{
										Process = p,
										Path = (string)mo["ExecutablePath"],
										CommandLine = (string)mo["CommandLine"],
									};

						foreach(var item in query)
						{
							// Errors for one process, such as reading ProcessName after it has
							// exited, are swallowed so the scan continues with the next one.
							try
							{
								// Three modes: "Apps" matches any path under the AppFiles folder,
								// "TCore" needs the name prefix plus the TCore folder, and any
								// other name needs the name prefix plus the app root.
								if(name == "Apps")
								{
									if((item.Path != null) && item.Path.StartsWith(Prop.AppRootPath + @"AppFiles"))
									{
										return true;
									}
								}
								else if(name == "TCore")
								{
									if(item.Process.ProcessName.StartsWith(name) && ((item.Path != null) && item.Path.StartsWith(TCorePath)))
									{
										return true;
									}
								}
								else
								{
									if(item.Process.ProcessName.StartsWith(name) && ((item.Path != null) && item.Path.StartsWith(Prop.AppRootPath)))
									{
										return true;
									}
								}
							}
							catch(Exception ex)
							{
							}
						}
					}
				}

				// Both "nothing found" and a logged failure give false.
				return false;
			}
			catch(Exception ex)
			{
				Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
			}

			return false;
		}

		/// <summary>
		/// Kills nothing itself and acts only for "Apps": it collects running processes of apps
		/// listed in wait_for_kill_appids (skipping keep-alive apps) into list_wait_app_close, then
		/// blocks until they exit or about 10 seconds pass.
		/// </summary>
		public static void KillProcessAndWait(string name)
		{
			try
			{
				if(name == "Apps")
				{
					// Keep-alive prefixes have the form AppRoot + AppFiles\ + app id; any process
					// whose path starts with one is left alone.
					List<string> keep_alive_appids = new List<string>();
					foreach(var appid in list_keepAliveAppID)
					{
						keep_alive_appids.Add(Prop.AppRootPath + @"AppFiles\" + appid);
					}

					using(var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
					{
						using(var results = searcher.Get())
						{
							var query = from p in Process.GetProcesses()
										join mo in results.Cast<ManagementObject>()
										on p.Id equals (int)(uint)mo["ProcessId"]
										select new
										{
											Process = p,
											Path = (string)mo["ExecutablePath"],
											CommandLine = (string)mo["CommandLine"],
										};

							foreach(var item in query)
							{
								try
								{
									if(name == "Apps")
									{
										bool is_keepAliveApp = false;
										foreach(var path in keep_alive_appids)
										{
											if((item.Path != null) && item.Path.StartsWith(path))
											{
												is_keepAliveApp = true;
												break;
											}
										}
										if(!is_keepAliveApp)
										{
											if((item.Path != null) && item.Path.StartsWith(Prop.AppRootPath + @"AppFiles"))
											{
												DirectoryInfo folder_AppFiles = new DirectoryInfo(Prop.AppRootPath + @"AppFiles");
												FileInfo file = new FileInfo(item.Path);
												DirectoryInfo folder_apps = file.Directory;
												// Walks up from the executable's folder until its
												// parent is AppFiles, so the folder reached is the
												// app's top folder: for AppFiles\AppA\bin\x.exe, bin
												// has parent AppA, AppA has parent AppFiles, giving
												// the app id "AppA".
												while(folder_apps.Parent.FullName != folder_AppFiles.FullName)
												{
													folder_apps = folder_apps.Parent;
												}
												string full_appid = folder_apps.Name;

												// Only apps named in wait_for_kill_appids are waited
												// on; any other AppFiles process is left for
												// KillProcess to kill.
												if(wait_for_kill_appids.Contains(full_appid))
												{
													list_wait_app_close.Add(item.Process);
												}
											}
										}
									}
									
								}
								catch(Exception ex)
								{
									Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}
						}
					}

					// The polling runs on a separate MTA thread, but Join blocks the caller until
					// it ends, so the call stays synchronous.
					Thread th = new Thread(() => {
						try
						{
							int count = 0;
							// Polls every 500 ms for at most 20 rounds, so the wait ends after
							// roughly 10 seconds even if some processes are still in the list.
							while((list_wait_app_close.Count > 0) && (count < 20))
							{
								System.Threading.Thread.Sleep(500);
								count++;

								// Iterates over a copy because items are removed from the list
								// during the loop.
								foreach(var _item in list_wait_app_close.ToList())
								{
									if(_item.HasExited)
									{
										list_wait_app_close.Remove(_item);
									}
								}
							}
						}
						catch(Exception ex)
						{
							Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
						}
						return;
					});
					th.SetApartmentState(ApartmentState.MTA);
					th.Start();
					th.Join();
				}
			}
			catch(Exception ex)
			{
				Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		// MC授權軟體退出系統後，無損壞的檔案(A50NP/DLL/VXD等)，皆需關閉
		public static bool KillProcess(string name, bool useCoreQuit = false, bool killMCApp = true)
		{
			// Logs the caller's arguments before any override. The result is true once the scan
			// finishes, even if single kills failed, since those are logged per item; false only
			// when an error escapes the outer try.
			Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] name=" + name + " useCoreQuit=" + useCoreQuit +
							  " killMCApp=" + killMCApp
							  );

			try
			{
				// Forced off for JALRELOR, per the note below, whatever the caller passed.
				if(TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
				{
					// JALRELOR 系統不刪除MC(因為JALRELOR會重新安裝MC版本，在關閉系統時會造成版本不同時，刪掉舊的MC版本導致新的不能使用)
					Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] JALRELOR set killMCApp=" + killMCApp);
					killMCApp = false;
				}

				if(name == "Apps")
				{
					Func.SystemLogger(LogStatus.DEBUG, null, "send topic App_CloseApp" );

					// When the member API is connected, apps are first asked to close through the
					// App_CloseApp topic, then given the KillProcessAndWait window plus 2 seconds;
					// any still running are killed by the scan below, and without a connection
					// they are killed at once.
					if(memberAPI != null && memberAPI_connected)
					{
						// notify all app to close first
						object topic_result = "";
						memberAPI.TopicPublish("App_CloseApp", 0, "", ref topic_result);

						KillProcessAndWait("Apps");

						System.Threading.Thread.Sleep(2000);
					}
				}

				// The graceful TCore path returns true without scanning processes, whether or not
				// the disconnects succeed, since their errors are swallowed.
				if((useCoreQuit) && (name == "TCore"))
				{
					try
					{
						TimerCallback timerDelegate = new TimerCallback(ForceKillTCore);
						System.Threading.Timer killTCore_timer = null;
						// The watchdog fires ForceKillTCore once after 12000 ms (period 0 means no
						// repeat); it is armed only when the KillTCore setting, defaulting to "1",
						// is "1", and is disposed at the end if the shutdown sequence finishes
						// first.
						if(Func.GetAppGlobalPermanentData("KillTCore", "1", false) == "1") {
							killTCore_timer = new System.Threading.Timer(timerDelegate, null, 12000, 0);
						}

						Trace.WriteLine("TCore CoreQuit & Disconnect......start");

						// Order: account APIs, then the advanced APIs, then the base APIs are
						// disconnected, a 500 ms pause follows, and the member API gets CoreQuit
						// last.
						if(QuoteAccountAPI != null)
						{
							Trace.WriteLine("QuoteAccountAPI Disconnect");
							QuoteAccountAPI.Disconnect();
							Trace.WriteLine("QuoteAccountAPI Disconnect over");
						}

						if(TradeAccountAPI != null)
						{
							Trace.WriteLine("TradeAccountAPI Disconnect");
							TradeAccountAPI.Disconnect();
							Trace.WriteLine("TradeAccountAPI Disconnect over");
						}

						if(QuoteAdvAPI != null && quoteAdvAPI_connected)
						{
							Trace.WriteLine("QuoteAdvAPI Disconnect");
							// The connected flag is cleared before Disconnect, so it reads false
							// even if Disconnect throws.
							quoteAdvAPI_connected = false;
							QuoteAdvAPI.Disconnect();
							Trace.WriteLine("QuoteAdvAPI Disconnect over");
						}

						if(TradeAdvAPI != null)
						{
							Trace.WriteLine("TradeAdvAPI Disconnect");
							TradeAdvAPI.Disconnect();
							Trace.WriteLine("TradeAdvAPI Disconnect over");
						}

						if(QuoteAPI != null && quoteAPI_connected)
						{
							Trace.WriteLine("QuoteAPI Disconnect");
							quoteAPI_connected = false;
							QuoteAPI.Disconnect();
							Trace.WriteLine("QuoteAPI Disconnect over");
						}

						if(TradeAPI != null)
						{
							Trace.WriteLine("TradeAPI Disconnect");
							TradeAPI.Disconnect();
							Trace.WriteLine("TradeAPI Disconnect over");
						}

						Thread.Sleep(500);

						if(memberAPI != null)
						{
							Trace.WriteLine("MemberLoginAPI CoreQuit");
							memberAPI.CoreQuit();
							Trace.WriteLine("MemberLoginAPI CoreQuit over");

							if(memberAPI_connected)
							{
								Trace.WriteLine("MemberLoginAPI Disconnect");
								memberAPI.Disconnect();
								Trace.WriteLine("MemberLoginAPI Disconnect over");
							}
						}

						Trace.WriteLine("TCore CoreQuit & Disconnect......OK");

						if(killTCore_timer != null)
						{
							killTCore_timer.Dispose();
							killTCore_timer = null;
						}
					}
					catch(Exception ex)
					{
					}

					return true;
				}

				// An empty TCSystemName is filled from the saved settings before the SIM suffix
				// and registry lookup use it.
				if(TCSystemName == "")
				{
					TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
				}

				if((Common.SessionType == "SIM") && !TCSystemName.EndsWith("_SIM"))
				{
					TCSystemName += "_SIM";
				}
								
				var TCore = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + TCSystemName,
							   "TCore", "");

				string TCorePath = "";
				if(TCore != null)
				{
					DirectoryInfo folder_TCore = new DirectoryInfo(TCore.ToString());
					TCorePath = folder_TCore.Parent.FullName;
				}
				else
				{
					TCorePath = Prop.AppRootPath;
				}

				List<string> keep_alive_appids = new List<string>();
				foreach(var appid in list_keepAliveAppID)
				{
					keep_alive_appids.Add(Prop.AppRootPath + @"AppFiles\" + appid);
				}

				using(var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
				{
					using(var results = searcher.Get())
					{
						var query = from p in Process.GetProcesses()
									join mo in results.Cast<ManagementObject>()
									on p.Id equals (int)(uint)mo["ProcessId"]
									select new
									{
										Process = p,
										Path = (string)mo["ExecutablePath"],
										CommandLine = (string)mo["CommandLine"],
									};

						foreach(var item in query)
						{
							try
							{
								// In "Apps" mode keep-alive apps are skipped entirely; AppFiles
								// processes are always killed, while processes under the MC roots
								// are killed only when killMCApp holds and either the MC edition
								// or MC permission applies, or an AlgoMaster2 system has the MC
								// service key.
								if (name == "Apps")
								{
									bool is_keepAliveApp = false;
									foreach (var path in keep_alive_appids)
									{
										if ((item.Path != null) && item.Path.StartsWith(path))
										{
											is_keepAliveApp = true;
											break;
										}
									}
									if (!is_keepAliveApp)
									{
										if ((item.Path != null) && item.Path.StartsWith(Prop.AppRootPath + @"AppFiles"))
										{
											Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill app process path=" + item.Path);

											item.Process.Kill();
											// WaitForExit with no timeout blocks this scan until
											// the process has ended.
											item.Process.WaitForExit();
										}
										else if ( (Common.version_type == Common.VersionType.MCTrader) || Common.hasMCPermission)
										{
											// 如果要關閉系統
											if (killMCApp)
											{
												// An empty root is skipped because every path starts
												// with the empty string and would be killed.
												if (Common.mc_root32 != "")
												{
													if ((item.Path != null) && item.Path.StartsWith(Common.mc_root32))
													{
														Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill MC process path=" + item.Path);

														item.Process.Kill();
														item.Process.WaitForExit();
													}
												}

												if (Common.mc_root64 != "")
												{
													if ((item.Path != null) && item.Path.StartsWith(Common.mc_root64))
													{
														Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill MC process path=" + item.Path);

														item.Process.Kill();
														item.Process.WaitForExit();
													}
												}
											}
										}
										else if((TCSystemName.Contains("AlgoMaster2") || TCSystemName.Contains("AlgoM2")) && Common.GetAppServiceKeyList().Contains(Common.mc_service_key) && killMCApp != false)
										{
											if(Common.mc_root32 != "")
											{
												if((item.Path != null) && item.Path.StartsWith(Common.mc_root32))
												{
													Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill MC process path=" + item.Path);

													item.Process.Kill();
													item.Process.WaitForExit();
												}
											}

											if(Common.mc_root64 != "")
											{
												if((item.Path != null) && item.Path.StartsWith(Common.mc_root64))
												{
													Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill MC process path=" + item.Path);

													item.Process.Kill();
													item.Process.WaitForExit();
												}
											}
										}
									}
								}
								else
								{
									// Named processes under the TCore folder are killed, but TCore
									// itself only when KillTCore is "1"; otherwise the name must
									// match under the app root.
									if (item.Process.ProcessName.StartsWith(name) && ((item.Path != null) && item.Path.StartsWith(TCorePath)))
									{
										if (name == "TCore")
										{
											if (Func.GetAppGlobalPermanentData("KillTCore", "1", false) == "1")
											{
												Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill TCore process path=" + item.Path);

												item.Process.Kill();
												item.Process.WaitForExit();
											}
											else
											{
												Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[KillProcess] KillTCore = 0 ...... Do NOT kill TCore!!");
											}
										}
										else
										{
											item.Process.Kill();
											item.Process.WaitForExit();
										}
									}
									else
									{
										if (item.Process.ProcessName.StartsWith(name) && ((item.Path != null) && item.Path.StartsWith(Prop.AppRootPath)))
										{
											Func.SystemLogger(LogStatus.DEBUG, null, "[KillProcess] kill process path=" + item.Path);

											item.Process.Kill();
											item.Process.WaitForExit();
										}
									}
								}
							}
							catch(Exception ex)
							{
								Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
							}
						}
					}
				}


				// Reached after the whole scan, even if some kills threw and were logged.
				return true;
			}
			catch(Exception ex)
			{
				Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);

				return false;
			}
		}

		/// <summary>
		/// Timer callback, run on a thread-pool thread when CoreQuit has not completed within 12
		/// seconds; state is unused. It drops the member connection, then kills every TCore-named
		/// process under the TCore folder, ignoring per-process errors.
		/// </summary>
		public static void ForceKillTCore(Object state)
		{
			try
			{
				Func.SystemLogger(LogStatus.DEBUG, Application.Current, "[ForceKillTCore] CoreQuit timeout(12s)!! force to kill TCore.exe/TCore64.exe process");

				if(memberAPI != null)
				{
					memberAPI.Disconnect();
				}

				if((Common.SessionType == "SIM") && !TCSystemName.EndsWith("_SIM"))
				{
					TCSystemName += "_SIM";
				}

				var TCore = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + TCSystemName,
							   "TCore", "");
								
				string TCorePath = "";
				if(TCore != null)
				{
					DirectoryInfo folder_TCore = new DirectoryInfo(TCore.ToString());
					TCorePath = folder_TCore.Parent.FullName;
				}
				else
				{
					TCorePath = Prop.AppRootPath;
				}

				using(var searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
				{
					using(var results = searcher.Get())
					{
						var query = from p in Process.GetProcesses()
									join mo in results.Cast<ManagementObject>()
									on p.Id equals (int)(uint)mo["ProcessId"]
									select new
									{
										Process = p,
										Path = (string)mo["ExecutablePath"],
										CommandLine = (string)mo["CommandLine"],
									};

						foreach(var item in query)
						{
							try
							{
								if (item.Process.ProcessName.StartsWith("TCore") && ((item.Path != null) && item.Path.StartsWith(TCorePath)))
								{
									Func.SystemLogger(LogStatus.DEBUG, null, "[ForceKillTCore] kill TCore process path=" + item.Path);

									item.Process.Kill();
									item.Process.WaitForExit();
								}
							}
							catch(Exception ex)
							{
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Reuses the log window while it is still loaded; otherwise builds a new one in the
		/// bottom-right of the work area, left of the notification strip.
		/// </summary>
		public void ShowSystemMessageLog()
		{
			try
			{
				if((systemMessageLogWindow != null) && systemMessageLogWindow.IsLoaded)
				{
					systemMessageLogWindow.Show();
					systemMessageLogWindow.Activate();
				}
				else
				{
					systemMessageLogViewer = new SystemMessageLogViewer();

					systemMessageLogWindow = new Window();
					systemMessageLogWindow.KeyDown += systemMessageLogWindow_KeyDown;
					systemMessageLogWindow.Style = Func.GetResource("AppWindowStyle") as Style;
					// The Closed handler clears both fields, so the next call builds a fresh
					// window instead of showing a closed one, which WPF does not allow.
					systemMessageLogWindow.Closed += systemMessageLogWindow_Closed;
					systemMessageLogWindow.ResizeMode = ResizeMode.NoResize;
					systemMessageLogWindow.Icon = Application.Current.MainWindow.Icon;
					systemMessageLogWindow.Title = Func.GetResource("APPM.k811", "Message Log").ToString();
					systemMessageLogWindow.Height = 550;
					systemMessageLogWindow.Width = 410;
					systemMessageLogWindow.Content = systemMessageLogViewer;

					Rect screenSize = SystemParameters.WorkArea;
					// With a work-area right edge of 1920 and notify_message_width of 300, Left is
					// 1920 - 410 - 300 = 1210; with a bottom of 1040, Top is 1040 - 550 = 490.
					systemMessageLogWindow.Left = screenSize.Right - systemMessageLogWindow.Width - notify_message_width;
					systemMessageLogWindow.Top = screenSize.Bottom - systemMessageLogWindow.Height;

					systemMessageLogWindow.Show();
					systemMessageLogWindow.Activate();
				}
			}
			catch(Exception ex)
			{
				Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}
		private void systemMessageLogWindow_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				if(e.Key == Key.Escape)
				{
					systemMessageLogWindow.Close();
				}
			}
			catch(Exception ex)
			{
				Func.SystemLogger(LogStatus.ERROR, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}
		private void systemMessageLogWindow_Closed(object sender, EventArgs e)
		{
			// Nulling the fields makes IsLoaded checks unnecessary next time and lets the closed
			// window be collected.
			systemMessageLogWindow = null;
			systemMessageLogViewer = null;
		}
		/// <summary>
		/// Handles tray menu clicks, which are WinForms ToolStripMenuItem items, by their Tag
		/// string; unknown tags do nothing, and a null Tag throws inside the try and is logged.
		/// </summary>
		private void mi_Click(object sender, EventArgs e)
		{
			try
			{
				System.Windows.Forms.ToolStripMenuItem item = sender as System.Windows.Forms.ToolStripMenuItem;
				if(item == null) return;

				string tag = item.Tag.ToString();
				switch(tag)
				{
					case "help":
						// A closed help window cannot be shown again, so a new one is made when
						// the old one is gone or unloaded.
						if((helpWin == null) || !helpWin.IsLoaded)
							helpWin = new APPManager.SystemManager.HelpWindow();
						helpWin.Show();
						helpWin.Activate();

						Common.ShowWindowInCurrentScreen(helpWin);
						break;

					case "log":
						ShowSystemMessageLog();
						break;

					case "unlock":
						ShowMainWindow(true);
						break;

					case "close":
						Func.SystemLogger(LogStatus.DEBUG, this, "CloseSystem from mi_Click close");
						CloseSystem(true);
						break;

					case "loginout":

						// All windows except the main one are hidden, and the default layout is
						// flagged for reload before the login/logout flow starts.
						foreach(Window w in Application.Current.Windows)
						{
							if(w != Application.Current.MainWindow)
							{
								w.Hide();
							}
						}
						needLoadDefaultLayout = true;
						TCLogInOut(true);
						break;

					case "5":
						object command_result = "";
						// Uses memberAPI without a null check; an error here is caught and logged
						// by the outer handler.
						memberAPI.TopicPublish("AppManager_Command", 4, "", ref command_result);
						break;

					case "0": // HELP
						string HelpSite = Func.GetAppGlobalPermanentData("HelpSite1", "", false).ToString();
						try// use default browser
						{
							// Opens the help site through the shell's default handler and falls
							// back to launching iexplore if that throws.
							System.Diagnostics.Process.Start(new ProcessStartInfo(HelpSite));
						}
						catch(Exception ex) // use Internet Explore
						{
							System.Diagnostics.Process.Start("iexplore", HelpSite);
						}
						break;

					case "1":
						// Page choice depends on NewAppManager and MainWindowPostfix; in the "1"
						// layout the settings page opens first and then its own sub-page (3 here,
						// 2 for System Setting, 1 for User).
						if(NewAppManager == "1")
						{
							ShowPage(3, 1, "", "", true);

							SystemSettingPage.self.ShowPage(3);
						}
						else if(NewAppManager == "2" || MainWindowPostfix == "4")
						{
							ShowPage(3, 3);
						}
						else
						{
							ShowPage(5, 1);
						}

						// With MainWindowPostfix "4" the page is switched but the main window is
						// not brought forward.
						if(MainWindowPostfix != "4")
						{
							ShowMainWindow(true);
						}
						break;
					case "2": // System Layout
						if(NewAppManager == "1")
						{
							// launchpad
							ShowPage(2, 1);
						}
						else if(NewAppManager == "2" || MainWindowPostfix == "4")
						{
							ShowPage(2, 1);
						}
						else
						{
							ShowPage(1, 1);
						}

						if(MainWindowPostfix != "4")
						{
							ShowMainWindow(true);
						}
						break;

					case "3": // System Setting
						if(NewAppManager == "1")
						{
							ShowPage(3, 1, "", "", true);

							SystemSettingPage.self.ShowPage(2);
						}
						else if(NewAppManager == "2" || MainWindowPostfix == "4")
						{
							ShowPage(3, 2);
						}
						else
						{
							ShowPage(4, 1);
						}

						if(MainWindowPostfix != "4")
						{
							ShowMainWindow(true);
						}
						break;

					case "4": // User
						if(NewAppManager == "1")
						{
							ShowPage(3, 1, "", "", true);
							SystemSettingPage.self.ShowPage(1);
						}
						else if(NewAppManager == "2" || MainWindowPostfix == "4")
						{
							// Both non-"1" branches for User open the same page, ShowPage(3, 1).
							ShowPage(3, 1);
						}
						else
						{
							ShowPage(3, 1);
						}

						if(MainWindowPostfix != "4")
						{
							ShowMainWindow(true);
						}
						break;
				}
			}
			catch(Exception ex)
			{
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}
	} // class
} // namespace
