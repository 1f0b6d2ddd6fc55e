using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// The layouts page: a layout is the set of app windows that were open, one line per window
    /// in AppLayout_name.txt ("appId,left,top,right,bottom,showCmd,extra", the form the launcher
    /// also queues app restarts in). It saves the running apps as a layout, starts a layout's
    /// apps at their places, marks the default layout (started after sign-in) and deletes
    /// layouts.
    /// </summary>
    public class LayoutSetting : UserControl
    {
        public static LayoutSetting self = null;

        private readonly StackPanel stackPanel = new StackPanel();

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [StructLayout(LayoutKind.Sequential)]
        private struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public System.Drawing.Point ptMinPosition;
            public System.Drawing.Point ptMaxPosition;
            public System.Drawing.Rectangle rcNormalPosition;
        }

        public LayoutSetting()
        {
            if (GetType() == typeof(LayoutSetting))
            {
                self = this;
            }
            Button save = new Button { Content = Func.GetResource("APPM.k2401", "Save Layout").ToString(), HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(10) };
            save.Click += (s, e) =>
            {
                LayoutSaveWindow window = new LayoutSaveWindow();
                if (window.ShowDialog() == true)
                {
                    SaveLayout(window.textBox.Text.Trim(), true);
                }
                MainContent.GrayWindow(false);
            };
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(save, Dock.Top);
            panel.Children.Add(save);
            panel.Children.Add(new ScrollViewer { Content = stackPanel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = panel;
            Loaded += (s, e) => ReloadList();
        }

        private static string LayoutFile(string name) => Prop.AppRootPath + "AppLayout_" + name + ".txt";

        /// <summary>
        /// The layout started after sign-in. The launcher reads the common property first and the
        /// global permanent data after it (the restart reads only the latter), so both hold it.
        /// </summary>
        private static string DefaultLayout
        {
            get
            {
                string name = Func.GetAppCommonProperty("DefaultLayout", "").ToString();
                return name != "" ? name : Func.GetAppGlobalPermanentData("DefaultLayout", "");
            }
            set
            {
                Func.SetAppCommonProperty("DefaultLayout", value);
                Func.SetAppGlobalPermanentData("DefaultLayout", value);
            }
        }

        /// <summary>Lists the saved layouts with their save, default and delete controls.</summary>
        public void ReloadList()
        {
            stackPanel.Children.Clear();
            string defaultLayout = DefaultLayout;
            foreach (FileInfo file in new DirectoryInfo(Prop.AppRootPath).GetFiles("AppLayout_*.txt"))
            {
                string name = Path.GetFileNameWithoutExtension(file.Name).Substring("AppLayout_".Length);
                LayoutSettingItem item = new LayoutSettingItem();
                item.text.Text = name;
                item.btn_save.Content = Func.GetResource("APPM.k2402", "Save").ToString();
                item.btn_delete.Content = Func.GetResource("APPM.k2403", "Delete").ToString();
                item.btn_rename.Visibility = Visibility.Collapsed;
                item.checkBox_default.IsChecked = name == defaultLayout;
                item.btn_save.Click += (s, e) => SaveLayout(name, true);
                item.btn_delete.Click += (s, e) =>
                {
                    File.Delete(LayoutFile(name));
                    if (DefaultLayout == name)
                    {
                        DefaultLayout = "";
                    }
                    ReloadList();
                    MainContent.self.ImportLayouts();
                };
                item.checkBox_default.Click += (s, e) =>
                {
                    DefaultLayout = item.checkBox_default.IsChecked == true ? name : "";
                    ReloadList();
                };
                stackPanel.Children.Add(item);
            }
        }

        /// <summary>Saves the windows of the running apps the launcher started as the named layout.</summary>
        public void SaveLayout(string layoutName, bool showMessage)
        {
            try
            {
                List<string> lines = new List<string>();
                foreach (KeyValuePair<int, string> app in MainContent.dict_pid_appid.ToList())
                {
                    try
                    {
                        Process.GetProcessById(app.Key);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }
                    IntPtr hwnd = new MyProcess2().FindWindowsHandle(app.Key);
                    WINDOWPLACEMENT wp = new WINDOWPLACEMENT { length = Marshal.SizeOf(typeof(WINDOWPLACEMENT)) };
                    if (hwnd == IntPtr.Zero || !GetWindowPlacement(hwnd, ref wp))
                    {
                        continue;
                    }
                    // rcNormalPosition holds a RECT: Width and Height carry the right and bottom edges.
                    lines.Add(app.Value + "," + wp.rcNormalPosition.X + "," + wp.rcNormalPosition.Y + "," + wp.rcNormalPosition.Width + ","
                        + wp.rcNormalPosition.Height + "," + wp.showCmd + ",");
                }
                File.WriteAllLines(LayoutFile(layoutName), lines);
                Func.SystemLogger(LogStatus.INFO, this, "[SaveLayout] " + layoutName + " apps=" + lines.Count);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ReloadList();
                    MainContent.self.ImportLayouts();
                    if (showMessage)
                    {
                        new DialogWindow(22, true, "", "", true).ShowDialog();
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads the named layout into MainContent.hash_layout_appid and layout_list_app (one
        /// entry per app, with its placement), then has the app list update the layout's apps
        /// that have an update (CheckIfAppNeedUpdate2), which starts the layout through
        /// ExecuteLayoutApps once none is left.
        /// </summary>
        public void LoadLayout(string layoutName)
        {
            try
            {
                if (!File.Exists(LayoutFile(layoutName)))
                {
                    return;
                }
                MainContent.hash_layout_appid.Clear();
                MainContent.layout_list_app.Clear();
                foreach (string line in File.ReadAllLines(LayoutFile(layoutName)))
                {
                    string[] seg = line.Split(',');
                    if (seg.Length < 6)
                    {
                        continue;
                    }
                    MainContent.layout_appid app = new MainContent.layout_appid();
                    app.appid = seg[0];
                    app.x = ToInt(seg[1]);
                    app.y = ToInt(seg[2]);
                    app.width = ToInt(seg[3]);
                    app.height = ToInt(seg[4]);
                    app.status = ToInt(seg[5]);
                    app.layout_name = layoutName;
                    MainContent.hash_layout_appid[app.appid] = app;
                    MainContent.layout_list_app.Add(app);
                }
                if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                {
                    AppManagement.self.CheckIfAppNeedUpdate2(layoutName);
                }
                else
                {
                    AppList.self.CheckIfAppNeedUpdate2(layoutName);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts every installed app of the layout LoadLayout read (MainContent.layout_list_app),
        /// each with its saved window placement; each app carries its layout's name.
        /// </summary>
        public void ExecuteLayoutApps(object sender, string layoutName)
        {
            try
            {
                foreach (MainContent.layout_appid app in MainContent.layout_list_app.ToList())
                {
                    string dir = MainContent.appPath + app.appid + "\\";
                    I4Framework.Serializable.Property<string, string> info = Download.AppInfo.GetAppInfoMap(dir + "AppInfo.xml", this, true);
                    if (info == null || !info.ContainsKey("APPDIR") || !info.ContainsKey("APPEXE"))
                    {
                        continue;
                    }
                    string name = info.ContainsKey("APPNAME") ? info["APPNAME"] : app.appid;
                    string cate = info.ContainsKey("CATE") ? info["CATE"] : "";
                    string force = info.ContainsKey("FORCE") ? info["FORCE"] : "0";
                    MainContent.self.ExecuteApp(dir + info["APPDIR"] + "\\" + info["APPEXE"], app.appid, cate, "", name, false, force, true, app, null, "", "", true, false, app.layout_name);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private static int ToInt(string text)
        {
            int value;
            int.TryParse(text, out value);
            return value;
        }
    }
}

namespace APPManager.SystemManager
{
    /// <summary>The layouts page of the second app manager (NewAppManager "2", layout "4").</summary>
    public class WorkSpace : LayoutSetting
    {
        public static new WorkSpace self = null;

        public WorkSpace()
        {
            self = this;
        }
    }
}
