/*
 * Nested helper classes for MainContent, each holding a few values together with a method that
 * acts on them, mostly through dialogs and page changes. bp parses a parameter string in three
 * shapes: comma-separated app data to queue an update-and-relaunch with the app's saved window
 * placement, space-separated page and coordinate tokens to show pages and the main window, or
 * "appId?query" to run an app or open its info page. Some classes are linked by reference fields
 * (bs to br to bq to bp, ch and ci to cg), and methods log their errors through those links. bs,
 * ch and other classes show confirmation dialogs and act on the answer: they publish a MANAGER_MSG
 * topic, reset stored trade-account passwords or reconnect a broker. bw supplies a shared instance
 * with process-id key and result mappings for joining running processes to WMI process records.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Media;
using System.Xml.Linq;
using I4Framework;
using Newtonsoft.Json.Linq;
using TCMemberLoginAPILib;
using TCTradeAccountAPILib;
using WebModules;
using Xceed.Wpf.Toolkit;
using Action = System.Action;
using UserControl = System.Windows.Controls.UserControl;
using ToolTip = System.Windows.Controls.ToolTip;
using Brushes = System.Windows.Media.Brushes;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Windows.Size;
using Application = System.Windows.Application;
using WindowStartupLocation = System.Windows.WindowStartupLocation;
using Gma.QrCodeNet.Encoding;

namespace APPManager
{
	public partial class MainContent : UserControl
	{
		private sealed partial class bp
		{
			/// <summary>
			/// Stored update flag: a "TCore" alert without beta permission shows dialog 8 and
			/// stops. Otherwise the app id is the first comma field of strParam. The app's running
			/// window placement is looked up and packed into a relaunch string, which is stored in
			/// rn.hash_waitToExec_app. Then DoUpdate is called on the matching list item, but only
			/// if hash_update_app already holds that app id.
			/// </summary>
			internal void ru()
			{
				try
				{
					// The flag is set when UpdateBeta is "2", or when UpdateBeta is "1" and
					// OnlyRelease reads "0"; a missing OnlyRelease defaults to "1" here, so
					// UpdateBeta "1" alone leaves the flag false.
					bool flag = false;
					if (UpdateBeta == "2")
					{
						flag = true;
					}
					else if (UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
					{
						flag = true;
					}
					else
					{
						flag = false;
					}
					// This log reads OnlyRelease with a default of "0", while the check above uses
					// a default of "1", so a missing property logs differently from how it was
					// decided.
					Func.SystemLogger(Define.LogStatus.忽略, null, "7 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0") + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0"));
					// When the TCore alert is present and the beta conditions are not met, the
					// method shows the dialog and returns without queuing any update.
					if (alertAppid.ContainsKey("TCore") && !flag)
					{
						DialogWindow dialogWindow = new DialogWindow(8, true, "", "");
						// Setting the owner touches Application.Current.MainWindow; if that
						// throws, the catch turns the dialog into a centred, taskbar-visible
						// window with its own title instead.
						try
						{
							if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
							{
								dialogWindow.Owner = Application.Current.MainWindow;
							}
							if (MainWindowPostfix == "4")
							{
								dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
							}
						}
						catch (Exception)
						{
							dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
							dialogWindow.ShowInTaskbar = true;
							dialogWindow.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
						}
						dialogWindow.ShowDialog();
					}
					else
					{
						// strParam is comma-separated: field 0 is the app id, and field 6, when
						// present, is copied unchanged into the relaunch string.
						string[] array = strParam.Split(',');
						string text = array[0];
						string text2 = "";
						// WMI rows are joined to Process.GetProcesses on process id to pair each
						// process with its ExecutablePath and CommandLine; processes with no WMI
						// row of the same id drop out of the join.
						using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
						{
							using (ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get())
							{
								foreach (var item in (from p in Process.GetProcesses()
													  join ManagementObject mo in managementObjectCollection.Cast<ManagementObject>() on
													  p.Id equals (int)(uint)mo["ProcessId"]
													  select new
													  {
														  Process = p,
														  Path = (string)mo["ExecutablePath"],
														  CommandLine = (string)mo["CommandLine"]
													  }))
								{
									try
									{
										// A process matches when its executable lies under
										// AppRootPath\AppFiles\<appId>; the break below keeps the
										// first match in join order.
										if (item.Path != null && item.Path.StartsWith(Prop.AppRootPath + "AppFiles\\" + text))
										{
											int id = item.Process.Id;
											IntPtr intPtr = new MyProcess2().FindWindowsHandle(id);
											WINDOWPLACEMENT lpwndpl = default;
											GetWindowPlacement(intPtr, ref lpwndpl);
											// The placement rectangle's Width and Height fields
											// are read as the right and bottom edges, so the size
											// is derived by subtraction below.
											int left = lpwndpl.rcNormalPosition.X;
											int top = lpwndpl.rcNormalPosition.Y;
											int right = lpwndpl.rcNormalPosition.Width;
											int bottom = lpwndpl.rcNormalPosition.Height;
											int showCmd = lpwndpl.showCmd;
											string text3 = "";
											if (array.Length > 6)
											{
												text3 = array[6];
											}
											// Example: X=100, Y=50, Width=900, Height=650 gives an
											// 800 by 600 window, which is kept; Width=300 with
											// X=100 gives 200, which is below the limit.
											int num = right - left;
											int num2 = bottom - top;
											// If the window is narrower or shorter than 300, right
											// and bottom become -1 while left, top and showCmd are
											// still passed on.
											if (num < 300 || num2 < 300)
											{
												right = -1;
												bottom = -1;
											}
											// The relaunch string keeps the input layout, e.g.
											// "App1,100,50,900,650,1," when field 6 is absent.
											text2 = text + "," + left + "," + top + "," + right + "," + bottom + "," + showCmd + "," + text3;
											break;
										}
									}
									catch (Exception e)
									{
										// A failure on one process is logged and the loop moves on
										// to the next process.
										Func.SystemLogger(Define.LogStatus.錯誤, rn, e.Message + Environment.NewLine + e.StackTrace);
									}
								}
							}
						}
						// The list layout decides which panel holds the app items: AppManagement's
						// AppListItemSmall entries for the newer layouts, AppList's stackPanel1
						// otherwise.
						if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
						{
							rn.ShowPage(2);
							foreach (AppListItemSmall item2 in AppManagement.self.stackPanel.Children)
							{
								if (item2 != null && item2.appId == text)
								{
									if (MainContent.self.hash_update_app.ContainsKey(item2.appId))
									{
										// With no matching running window, the original strParam
										// is queued unchanged instead of a placement string.
										if (text2 == "")
										{
											rn.hash_waitToExec_app[text] = strParam;
										}
										else
										{
											rn.hash_waitToExec_app[text] = text2;
										}
										item2.DoUpdate(null, 2, false, true);
									}
									// The search stops at the first item with the app id, whether
									// or not an update was queued for it.
									break;
								}
							}
						}
						else
						{
							foreach (object child in AppList.self.stackPanel1.Children)
							{
								if (child is AppListItem appListItem && appListItem.appId == text)
								{
									if (MainContent.self.hash_update_app.ContainsKey(appListItem.appId))
									{
										if (text2 == "")
										{
											rn.hash_waitToExec_app[text] = strParam;
										}
										else
										{
											rn.hash_waitToExec_app[text] = text2;
										}
										appListItem.DoUpdate(2);
									}
									break;
								}
							}
						}
					}
				}
				catch (Exception e2)
				{
					// strTopic and strParam are added to the log so the input that failed can be
					// seen.
					Func.SystemLogger(Define.LogStatus.錯誤, rn, e2.Message + Environment.NewLine + e2.StackTrace + Environment.NewLine + " strTopic=" + strTopic + Environment.NewLine + " strParam=" + strParam);
				}
			}

			/// <summary>
			/// In layout "4" the app store page is attached if empty and page 1 is shown. Otherwise
			/// strParam is split on spaces: three or more tokens open app token[1]'s info page and
			/// read token[2] as "x,y". Two tokens select a page from token[0] and read token[1] as
			/// "x,y". One token is read as "x,y". The main window is then shown at those
			/// coordinates, -1 meaning none given.
			/// </summary>
			internal void rv()
			{
				try
				{
					if (MainWindowPostfix == "4")
					{
						if (appStoreWin.Context.Content == null)
						{
							appStoreWin.Context.Content = page1_3;
						}
						rn.ShowPage(1);
					}
					else
					{
						double num = -1.0;
						double num2 = -1.0;
						string[] array = strParam.Split(' ');
						// Example: "a App1 120,80" opens App1's info page (not in layout "1") and
						// uses 120,80; token 0 is not read in this branch.
						if (array.Length > 2)
						{
							if (!(NewAppManager == "1"))
							{
								if (NewAppManager == "2" || MainWindowPostfix == "4")
								{
									AppListItemBig2 appListItemBig = null;
									foreach (object child in AppList3.self.wrapPanel.Children)
									{
										if (child is AppListItemBig2 appListItemBig2 && appListItemBig2.appId == array[1])
										{
											appListItemBig = appListItemBig2;
											break;
										}
									}
									if (appListItemBig != null)
									{
										appListItemBig.GoToInfoPage();
									}
								}
								else
								{
									AppListItem appListItem = null;
									foreach (object child2 in AppList.self.stackPanel1.Children)
									{
										if (child2 is AppListItem appListItem2 && appListItem2.appId == array[1])
										{
											appListItem = appListItem2;
											break;
										}
									}
									if (appListItem != null)
									{
										// AppInfoPage is reused as a single shared instance,
										// created on first need, and its fields are overwritten
										// from the list item before it becomes the visible
										// content.
										if (AppInfoPage.self == null)
										{
											AppInfoPage.self = new AppInfoPage();
										}
										AppInfoPage.self.appId = appListItem.appId;
										AppInfoPage.self.appName = appListItem.appName;
										AppInfoPage.self.image.Source = appListItem.image.Source;
										AppInfoPage.self.appVersion = appListItem.appVersion;
										AppInfoPage.self.appNewVersion = appListItem.appNewVersion;
										AppInfoPage.self.exeFileName = appListItem.ExeFileName;
										AppInfoPage.self.statusCode = appListItem.statusCode;
										MainContent.self.Context.Content = AppInfoPage.self;
									}
								}
							}
							string[] array2 = array[2].Split(',');
							// double.TryParse sets its output to 0 on failure, so "abc,80" yields
							// 0 and 80 rather than the -1 defaults.
							if (array2.Length == 2)
							{
								double.TryParse(array2[0], out num);
								double.TryParse(array2[1], out num2);
							}
						}
						else if (array.Length > 1)
						{
							// Example: "2,3 120,80" calls ShowPage(2, 3); both numbers must be at
							// least 1. "3 120,80" calls ShowPage(3).
							string[] array3 = array[0].Split(',');
							if (array3.Length > 1)
							{
								int result = -1;
								int result2 = -1;
								int.TryParse(array3[0], out result);
								int.TryParse(array3[1], out result2);
								if (result >= 1 && result2 >= 1)
								{
									rn.ShowPage(result, result2);
								}
							}
							else
							{
								int result3 = -1;
								if (int.TryParse(array[0], out result3))
								{
									rn.ShowPage(result3);
								}
							}
							string[] array4 = array[1].Split(',');
							if (array4.Length == 2)
							{
								double.TryParse(array4[0], out num);
								double.TryParse(array4[1], out num2);
							}
						}
						else if (array.Length == 1)
						{
							// A single token without exactly one comma, including an empty
							// strParam, leaves both coordinates at -1.
							string[] array5 = array[0].Split(',');
							if (array5.Length == 2)
							{
								double.TryParse(array5[0], out num);
								double.TryParse(array5[1], out num2);
							}
						}
						rn.ShowMainWindow(true, num, num2);
					}
				}
				catch (Exception e)
				{
					Func.SystemLogger(Define.LogStatus.錯誤, rn, e.Message + Environment.NewLine + e.StackTrace);
				}
			}

			/// <summary>
			/// Parses strParam in the same way as rv, with no early branch for layout "4". In
			/// layout "4", a single token calls the five-argument ShowMainWindow with -1
			/// coordinates and ignores any parsed values. Two or more tokens in that layout do not
			/// show the main window at all.
			/// </summary>
			internal void rw()
			{
				try
				{
					double num = -1.0;
					double num2 = -1.0;
					string[] array = strParam.Split(' ');
					if (array.Length > 2)
					{
						if (!(NewAppManager == "1"))
						{
							if (NewAppManager == "2" || MainWindowPostfix == "4")
							{
								AppListItemBig2 appListItemBig = null;
								foreach (object child in AppList3.self.wrapPanel.Children)
								{
									if (child is AppListItemBig2 appListItemBig2 && appListItemBig2.appId == array[1])
									{
										appListItemBig = appListItemBig2;
										break;
									}
								}
								if (appListItemBig != null)
								{
									appListItemBig.GoToInfoPage();
								}
							}
							else
							{
								AppListItem appListItem = null;
								foreach (object child2 in AppList.self.stackPanel1.Children)
								{
									if (child2 is AppListItem appListItem2 && appListItem2.appId == array[1])
									{
										appListItem = appListItem2;
										break;
									}
								}
								if (appListItem != null)
								{
									if (AppInfoPage.self == null)
									{
										AppInfoPage.self = new AppInfoPage();
									}
									AppInfoPage.self.appId = appListItem.appId;
									AppInfoPage.self.appName = appListItem.appName;
									AppInfoPage.self.image.Source = appListItem.image.Source;
									AppInfoPage.self.appVersion = appListItem.appVersion;
									AppInfoPage.self.appNewVersion = appListItem.appNewVersion;
									AppInfoPage.self.exeFileName = appListItem.ExeFileName;
									AppInfoPage.self.statusCode = appListItem.statusCode;
									MainContent.self.Context.Content = AppInfoPage.self;
								}
							}
						}
						string[] array2 = array[2].Split(',');
						if (array2.Length == 2)
						{
							double.TryParse(array2[0], out num);
							double.TryParse(array2[1], out num2);
						}
					}
					else if (array.Length > 1)
					{
						string[] array3 = array[0].Split(',');
						if (array3.Length > 1)
						{
							int result = -1;
							int result2 = -1;
							int.TryParse(array3[0], out result);
							int.TryParse(array3[1], out result2);
							if (result >= 1 && result2 >= 1)
							{
								rn.ShowPage(result, result2);
							}
						}
						else
						{
							int result3 = -1;
							if (int.TryParse(array[0], out result3))
							{
								rn.ShowPage(result3);
							}
						}
						string[] array4 = array[1].Split(',');
						if (array4.Length == 2)
						{
							double.TryParse(array4[0], out num);
							double.TryParse(array4[1], out num2);
						}
					}
					else if (array.Length == 1)
					{
						string[] array5 = array[0].Split(',');
						if (array5.Length == 2)
						{
							double.TryParse(array5[0], out num);
							double.TryParse(array5[1], out num2);
						}
						if (MainWindowPostfix == "4")
						{
							rn.ShowMainWindow(true, -1.0, -1.0, -1, false);
						}
					}
					// Outside layout "4", the main window is shown with whatever coordinates were
					// parsed, -1 meaning none.
					if (MainWindowPostfix != "4")
					{
						rn.ShowMainWindow(true, num, num2);
					}
				}
				catch (Exception e)
				{
					Func.SystemLogger(Define.LogStatus.錯誤, rn, e.Message + Environment.NewLine + e.StackTrace);
				}
			}

			/// <summary>
			/// strParam is "appId?query". If the app folder holds AppInfo.xml, the app is run
			/// through ExecRunAsApp and nothing else happens. Otherwise the main window is
			/// activated, dialog 30 is shown titled with the app's display name, and the app's info
			/// page is opened after the dialog closes.
			/// </summary>
			internal void rx()
			{
				try
				{
					// Example: "App1?x=1" gives id "App1" and query "x=1"; for "App1?a?b" only "a"
					// is kept as the query.
					string[] array = strParam.Split('?');
					string text = array[0];
					string q = "";
					if (array.Length > 1)
					{
						q = array[1];
					}
					bool openByAppManager = true;
					if (File.Exists(appPath + text + "\\" + "AppInfo.xml"))
					{
						Func.SystemLogger(Define.LogStatus.忽略, rn, "[ExecRunAsApp] 1");
						rn.ExecRunAsApp(text, q, openByAppManager);
						return;
					}
					if (DoNotShowMainWindow != "1")
					{
						SystemWindows.GlobalActivate(Application.Current.MainWindow);
					}
					string topic = "";
					// The display name is looked up in list_appListItemSmall for the newer layouts
					// and in AppList.stackPanel2 otherwise; if no item matches, "APP" is used.
					if (NewAppManager == "1" || NewAppManager == "2" || MainWindowPostfix == "4")
					{
						foreach (AppListItemSmall appListItemSmall in list_appListItemSmall)
						{
							if (appListItemSmall.appId == text)
							{
								topic = appListItemSmall.appName;
								break;
							}
						}
					}
					else
					{
						foreach (object child in AppList.self.stackPanel2.Children)
						{
							if (child is AppListItem appListItem && appListItem.appId == text)
							{
								topic = appListItem.appName;
								break;
							}
						}
					}
					if (topic == "")
					{
						topic = "APP";
					}
					DialogWindow dialogWindow = new DialogWindow(30, true, topic, "");
					// Same owner fallback as in ru: if the main window cannot be used as owner,
					// the dialog is centred, shown in the taskbar and given its own title.
					try
					{
						if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
						{
							dialogWindow.Owner = Application.Current.MainWindow;
						}
						if (MainWindowPostfix == "4")
						{
							dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
						}
					}
					catch (Exception)
					{
						dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
						dialogWindow.ShowInTaskbar = true;
						dialogWindow.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()) + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
					}
					dialogWindow.ShowDialog();
					rn.ShowAppInfoPage(text);
				}
				catch (Exception e)
				{
					Func.SystemLogger(Define.LogStatus.錯誤, rn, e.Message + Environment.NewLine + e.StackTrace);
				}
			}
		}
		
		/// <summary>
		/// Holds a process id and a link back to bp, which bs reaches through br to publish the id
		/// and to log errors.
		/// </summary>
		private sealed class bq
		{
			public int ProcessID;

			public bp ry;
		}

		/// <summary>
		/// Holds the count shown in bs's dialog and the link to bq.
		/// </summary>
		private sealed class br
		{
			public int Count;

			public bq rz;
		}

		private sealed class bs
		{
			public string appid;

			public br sa;

			/// <summary>
			/// Shows dialog 72 with [APPNAME] and [COUNT] filled in, using the app name from
			/// list_appListItemSmall or the raw appid if none matches. A yes or no answer is
			/// published to MANAGER_MSG with 2 and "ProcessID=&lt;id&gt;;Action=1" or "Action=0".
			/// If the dialog closes with no result, nothing is published.
			/// </summary>
			internal void sb()
			{
				try
				{
					DialogWindow dialogWindow = new DialogWindow(72, true, "", "");
					// Unlike the dialogs in bp, there is no inner try here; if reading MainWindow
					// throws, the outer catch logs it and no dialog appears.
					if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
					{
						dialogWindow.Owner = Application.Current.MainWindow;
					}
					if (MainWindowPostfix == "4")
					{
						dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
					}
					string text = appid;
					foreach (AppListItemSmall appListItemSmall in list_appListItemSmall)
					{
						if (appListItemSmall.appId == appid)
						{
							text = appListItemSmall.appName;
							break;
						}
					}
					dialogWindow.text3.Text = dialogWindow.text3.Text.Replace("[APPNAME]", text).Replace("[COUNT]", sa.Count.ToString());
					dialogWindow.ShowDialog();
					bool? dialogResult = dialogWindow.DialogResult;
					string p = "";
					if (dialogResult.HasValue)
					{
						dialogResult = dialogWindow.DialogResult;
						if (dialogResult.GetValueOrDefault())
						{
							p = "1";
						}
						else
						{
							p = "0";
						}
						// Example: ProcessID 4312 with the dialog accepted sends
						// "ProcessID=4312;Action=1".
						string strParam = "ProcessID=" + sa.rz.ProcessID + ";Action=" + p;
						Func.SystemLogger(Define.LogStatus.忽略, sa.rz.ry.rn, "send topic MANAGER_MSG " + 2 + " " + strParam);
						object result = "";
						memberAPI.TopicPublish("MANAGER_MSG", 2, strParam, ref result);
					}
				}
				catch (Exception e)
				{
					Func.SystemLogger(Define.LogStatus.錯誤, sa.rz.ry.rn, e.Message + Environment.NewLine + e.StackTrace);
				}
			}
		}

		private sealed class bt
		{
			public string broker_acc;

			public string errmsg;

			public bp sc;

			/// <summary>
			/// Sets the error text on the two-step authentication window registered for broker_acc;
			/// if no window is registered for that account, nothing happens.
			/// </summary>
			internal void sd()
			{
				try
				{
					if (AuthenticationTwoStepWindow.dict_win.ContainsKey(broker_acc))
					{
						AuthenticationTwoStepWindow.dict_win[broker_acc].textBlock_msg.Text = errmsg;
					}
				}
				catch (Exception e)
				{
					Func.SystemLogger(Define.LogStatus.錯誤, sc.rn, e.Message + Environment.NewLine + e.StackTrace);
				}
			}
		}

		private sealed class bu
		{
			public string broker_account;

			public bp se;

			/// <summary>
			/// Opens the settlement window for broker_account through bp's rn and logs any failure
			/// through it.
			/// </summary>
			internal void sf()
			{
				try
				{
					se.rn.ShowSettlementWindow(broker_account);
				}
				catch (Exception e)
				{
					Func.SystemLogger(Define.LogStatus.錯誤, se.rn, e.Message + Environment.NewLine + e.StackTrace);
				}
			}
		}

		private sealed class bv
		{
			public string name;

			public string tag;

			/// <summary>
			/// Runs Common.ExecMCApp with name and tag; any exception is discarded without logging.
			/// </summary>
			internal void sg()
			{
				try
				{
					Common.ExecMCApp(name, tag);
				}
				catch (Exception)
				{
				}
			}
		}

		[Serializable]
		private sealed class bw
		{
			/// <summary>
			/// A single shared instance, so the instance mapping methods below can be used without
			/// a new object each time.
			/// </summary>
			public static readonly bw sh = new bw();

			/// <summary>
			/// Static delegate slots whose types match this class's methods: process and WMI id
			/// keys, the joined-row result, and ThreadStart, JProperty and XElement callbacks.
			/// </summary>
			public static Func<Process, int> si;

			public static Func<ManagementObject, int> sj;

			public static Func<Process, ManagementObject, a<Process, string, string>> sk;

			public static Func<Process, int> sl;

			public static Func<ManagementObject, int> sm;

			public static Func<Process, ManagementObject, a<Process, string, string>> sn;

			public static Func<Process, int> so;

			public static Func<ManagementObject, int> sp;

			public static Func<Process, ManagementObject, a<Process, string, string>> sq;

			public static ThreadStart sr;

			public static ThreadStart ss;

			public static ThreadStart su;

			public static ThreadStart sv;

			public static ThreadStart sw;

			public static ThreadStart sx;

			public static ThreadStart sy;

			public static Func<JProperty, string> sz;

			public static Func<JProperty, string> ta;

			public static Func<JProperty, string> tb;

			public static Func<JProperty, string> tc;

			public static Func<JProperty, string> td;

			public static Func<JProperty, string> te;

			public static Func<JProperty, string> tf;

			public static Func<JProperty, string> tg;
			public static Func<Process, int> th;

			public static Func<ManagementObject, int> ti;

			public static Func<Process, ManagementObject, a<Process, string, string>> tj;

			public static Func<Process, int> tk;

			public static Func<ManagementObject, int> tl;

			public static Func<Process, ManagementObject, a<Process, string, string>> tm;

			public static Func<Process, int> tn;

			public static Func<ManagementObject, int> to;

			public static Func<Process, ManagementObject, a<Process, string, string>> tp;

			public static Func<Process, int> tq;

			public static Func<ManagementObject, int> tr;

			public static Func<Process, ManagementObject, a<Process, string, string>> ts;

			public static ThreadStart tt;

			public static Func<Process, int> tu;

			public static Func<ManagementObject, int> tv;

			public static Func<Process, ManagementObject, a<Process, string, string>> tw;

			public static Func<Process, int> tx;

			public static Func<ManagementObject, int> ty;

			public static Func<Process, ManagementObject, a<Process, string, string>> tz;

			public static Func<Process, int> ua;

			public static Func<ManagementObject, int> ub;

			public static Func<Process, ManagementObject, a<Process, string, string>> uc;

			public static Func<XElement, bool> ud;

			public static Func<Process, int> ue;

			public static Func<ManagementObject, int> uf;

			public static Func<Process, ManagementObject, a<Process, string, string>> ug;

			public static Func<Process, int> uh;

			public static Func<ManagementObject, int> ui;

			public static Func<Process, ManagementObject, a<Process, string, string>> uj;

			public static Func<Process, int> uk;

			public static Func<ManagementObject, int> ul;

			public static Func<Process, ManagementObject, a<Process, string, string>> um;

			public static Func<Process, int> un;

			public static Func<ManagementObject, int> uo;

			public static Func<Process, ManagementObject, a<Process, string, string>> up;

			public static ThreadStart uq;

			public static Func<Process, int> ur;

			public static Func<ManagementObject, int> us;

			public static Func<Process, ManagementObject, a<Process, string, string>> ut;

			internal int uu(Process p)
			{
				return p.Id;
			}

			internal int uv(ManagementObject mo)
			{
				// WMI returns ProcessId boxed as a uint, and unboxing must use that exact type, so
				// it is unboxed to uint before narrowing to int to match Process.Id.
				return (int)(uint)mo["ProcessId"];
			}

			internal a<Process, string, string> uw(Process p, ManagementObject mo)
			{
				// Pairs the process with its WMI ExecutablePath and CommandLine, in the shape the
				// join in ru builds inline.
				return new a<Process, string, string>(p, (string)mo["ExecutablePath"], (string)mo["CommandLine"]);
			}

			/// <summary>
			/// Refreshes the MC app list when AppManagement2 has been created; errors are
			/// discarded.
			/// </summary>
			internal void vi()
			{
				try
				{
					if (AppManagement2.self != null)
					{
						AppManagement2.self.ShowMCApps();
					}
				}
				catch (Exception)
				{
				}
			}

			/// <summary>
			/// Same id key, WMI key and joined-row mappings as uu, uv and uw above.
			/// </summary>
			internal int wv(Process p)
			{
				return p.Id;
			}

			internal int ww(ManagementObject mo)
			{
				return (int)(uint)mo["ProcessId"];
			}

			internal a<Process, string, string> wx(Process p, ManagementObject mo)
			{
				return new a<Process, string, string>(p, (string)mo["ExecutablePath"], (string)mo["CommandLine"]);
			}
		}

		/// <summary>
		/// Holds the fields of an incoming account or announcement message and the MainContent it
		/// acts on; ch and ci reach LoginID and the logger through this instance.
		/// </summary>
		private sealed class cg
		{
			public string LoginID;

			public string BrokerName;

			public string MsgText;

			public string date;

			public string time;

			public string MsgTitle;

			public string msg;

			public string URL;

			public MainContent xu;

			/// <summary>
			/// Searches both trade-account panels for the first item whose broker name contains
			/// BrokerName and whose account equals LoginID. For that item it resets the stored
			/// password through TradeAccountAPI and clears the item's password field. At most one
			/// item per panel is changed.
			/// </summary>
			internal void xv()
			{
				try
				{
					foreach (SystemManager.AccountListItem child in SystemManager.TradeAccount.self.stackPanel1.Children)
					{
						// The broker match is by substring, so BrokerName "ABC" also matches a
						// broker listed as "ABC Trading".
						if (child.brokerName.Contains(BrokerName) && child.account == LoginID)
						{
							TradeAccountAPI.ResetAccountPassword(child.brokerID, child.account);
							Func.SystemLogger(Define.LogStatus.忽略, xu, "ResetAccountPassword BrokerID=" + child.brokerID + " InventorID=" + child.account);
							child.password = "";
							break;
						}
					}
					foreach (SystemManager.AccountListItem child2 in SystemManager.TradeAccount.self.stackPanel2.Children)
					{
						if (child2.brokerName.Contains(BrokerName) && child2.account == LoginID)
						{
							TradeAccountAPI.ResetAccountPassword(child2.brokerID, child2.account);
							Func.SystemLogger(Define.LogStatus.忽略, xu, "ResetAccountPassword BrokerID=" + child2.brokerID + " InventorID=" + child2.account);
							child2.password = "";
							break;
						}
					}
				}
				catch (Exception e)
				{
					Func.SystemLogger(Define.LogStatus.錯誤, xu, e.Message + Environment.NewLine + e.StackTrace);
				}
			}

			/// <summary>
			/// Passes the stored date, time, title, message and URL to ShowAnnouncement.
			/// </summary>
			internal void xw()
			{
				try
				{
					xu.ShowAnnouncement(date, time, MsgTitle, msg, URL);
				}
				catch (Exception e)
				{
					Func.SystemLogger(Define.LogStatus.錯誤, xu, e.Message + Environment.NewLine + e.StackTrace);
				}
			}
		}

		private sealed class ch
		{
			public string BrokerID;

			public string broker_name;

			public cg xx;

			/// <summary>
			/// Asks in a topmost dialog 78, labelled with broker name and LoginID, whether to
			/// disconnect and reconnect. Only a true result calls DisconnectAndConnect for BrokerID
			/// and LoginID. A false or missing result falls through and logs the cancellation.
			/// </summary>
			internal void xy()
			{
				try
				{
					Func.SystemLogger(Define.LogStatus.忽略, xx.xu, "詢問是否 斷線重連 " + BrokerID + " " + xx.LoginID);
					DialogWindow dialogWindow = new DialogWindow(78, true, "", broker_name + " " + xx.LoginID);
					try
					{
						if (DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
						{
							dialogWindow.Owner = Application.Current.MainWindow;
						}
						if (MainWindowPostfix == "4")
						{
							dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
						}
					}
					catch (Exception e)
					{
						Func.SystemLogger(Define.LogStatus.錯誤, Application.Current, e.Message + Environment.NewLine + e.StackTrace);
						dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
						dialogWindow.ShowInTaskbar = true;
					}
					// Topmost is set after the owner setup so the prompt stays above other windows
					// even when it has no owner.
					dialogWindow.Topmost = true;
					dialogWindow.ShowDialog();
					bool? dialogResult = dialogWindow.DialogResult;
					if (dialogResult.HasValue)
					{
						dialogResult = dialogWindow.DialogResult;
						if (dialogResult.GetValueOrDefault())
						{
							SystemManager.ConnectionWindow.self.DisconnectAndConnect(BrokerID, xx.LoginID);
							return;
						}
					}
					Func.SystemLogger(Define.LogStatus.忽略, xx.xu, "斷線重連 取消 " + BrokerID + " " + xx.LoginID);
				}
				catch (Exception e2)
				{
					Func.SystemLogger(Define.LogStatus.錯誤, xx.xu, e2.Message + Environment.NewLine + e2.StackTrace);
				}
			}
		}

		private sealed class ci
		{
			public SystemManager.ConnectionData connData;

			public cg xz;

			/// <summary>
			/// Resets the stored password for connData.InventorID, using SelectBrokerID when set
			/// and BrokerID otherwise. When that value lists several ids, only the part before the
			/// first comma is used.
			/// </summary>
			internal void ya()
			{
				try
				{
					string text = connData.SelectBrokerID;
					if (string.IsNullOrEmpty(connData.SelectBrokerID))
					{
						text = connData.BrokerID;
					}
					// Example: "123,456" becomes "123"; a leading comma as in ",456" gives IndexOf
					// 0, so the value is used unchanged.
					if (text.IndexOf(",") > 0)
					{
						text = text.Split(',')[0];
					}
					TradeAccountAPI.ResetAccountPassword(text, connData.InventorID);
					Func.SystemLogger(Define.LogStatus.忽略, xz.xu, "ResetAccountPassword BrokerID=" + connData.BrokerID + " SelectBrokerID=" + connData.SelectBrokerID + " InventorID=" + connData.InventorID);
				}
				catch (Exception e)
				{
					Func.SystemLogger(Define.LogStatus.錯誤, xz.xu, e.Message + Environment.NewLine + e.StackTrace);
				}
			}
		}

		private sealed partial class cj
		{
			/// <summary>
			/// Pairs a connection record with the cg instance that holds the related login details.
			/// </summary>
			public SystemManager.ConnectionData connData;

			public cg yb;
		}
	}
}
