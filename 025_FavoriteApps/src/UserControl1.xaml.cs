/*
 * Runs a favorites button whose popup shows paged app tiles and a list of running app processes.
 * Loaded reads a per-culture table of app names. Each click that opens the popup rereads
 * favorite_apps.txt, syncs list_appItem to it through AddAppItem, adds page dots with
 * UpdateAppCount and resets to page 0. It then rescans processes with GetRunningProcess and
 * rebuilds the rows through AddProcessItem. The dots and wrapPanel share currentPage and
 * AppsPerPage, and the static self lets tiles and rows close floatingTip.
 */
using I4Framework;
using I4Framework.Serializable;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace FavoriteApps
{
    /// <summary>
    /// UserControl1.xaml 的交互逻辑
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Holds the most recently constructed instance; AppItem and ProcessItem reach floatingTip
        /// through it.
        /// </summary>
        public static UserControl1 self;
        /// <summary>
        /// Tiles in display order; page n shows indexes n*AppsPerPage through (n+1)*AppsPerPage-1.
        /// Tiles persist across openings and are pruned, not rebuilt.
        /// </summary>
        List<AppItem> list_appItem = new List<AppItem>();
        List<ProcessItem> list_processItem = new List<ProcessItem>();

        int currentPage = 0;
        /// <summary>
        /// One dot per page, with list index equal to page number. The constructor adds the first
        /// dot, so list_point[0] always exists.
        /// </summary>
        List<Border> list_point = new List<Border>();
        int AppsPerPage = 9;

        /// <summary>
        /// Maps an app folder name to a localized display name, which AddProcessItem prefers over
        /// APPNAME.
        /// </summary>
        Dictionary<string, string> dict_appName = new Dictionary<string, string>();

        public UserControl1()
        {
            InitializeComponent();
            self = this;
            this.Loaded += UserControl1_Loaded;
            btn_favorite.MouseMove += Btn_favorite_MouseMove;
            btn_favorite.MouseLeave += Btn_favorite_MouseLeave;
            btn_favorite.Click += Btn_favorite_Click;
            floatingTip.MouseLeave += FloatingTip_MouseLeave;
            floatingTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            floatingTip.PlacementTarget = this;
            floatingTip.HorizontalOffset = -120;
            floatingTip.VerticalOffset = 10;
            floatingTip1.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            floatingTip1.PlacementTarget = this;
            floatingTip1.HorizontalOffset = -18;
            floatingTip1.VerticalOffset = 5;
            // The first dot starts in the dark colour that marks the current page, so page 0 is
            // selected before any tiles exist.
            Border border = new Border();
            border.CornerRadius = new CornerRadius(2);
            border.Background = new BrushConverter().ConvertFromString("#3d3d3d") as Brush;
            border.BorderThickness = new Thickness(0);
            border.Width = 9;
            border.Height = 9;
            border.Margin = new Thickness(4, 0, 4, 0);
            border.Cursor = Cursors.Hand;
            border.SnapsToDevicePixels = true;
            border.MouseLeftButtonDown += Point_MouseLeftButtonDown;
            list_point.Add(border);
            stackPanel.Children.Add(border);
        }

        private void UserControl1_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if(File.Exists(Prop.AppGlobalRootPath + "favorite_apps.txt"))
                {
                    //判断文件是否存在，若存在则再显示快速访问按钮
                    btn_favorite.Visibility = Visibility.Visible;
                }

                //获取AppName_{语言}.txt中的信息
                string AppNameFilePath = Prop.AppRootPath + "AppName_" + Prop.AppCulture + ".txt";
                // Lines are read as id,name. A line without a comma is skipped, text after a
                // second comma is dropped, and a repeated id keeps its last name.
                if (File.Exists(AppNameFilePath))
                {
                    StreamReader sr = new StreamReader(AppNameFilePath);
                    string line = null;
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] sp = line.Split(',');
                        if (sp.Length > 1)
                        {
                            dict_appName[sp[0]] = sp[1];
                        }
                    }
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The clicked dot's index becomes currentPage: every dot turns light, the clicked one
        /// turns dark, and wrapPanel is refilled with that page's slice. Clicking the current dot
        /// does nothing.
        /// </summary>
        private void Point_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            int index = list_point.IndexOf(border);
            if (index == currentPage)
            { return; }

            foreach (Border b in list_point)
            {
                b.Background = new BrushConverter().ConvertFromString("#dddddd") as Brush;
            }
            border.Background = new BrushConverter().ConvertFromString("#3d3d3d") as Brush;

            currentPage = index;

            wrapPanel.Children.Clear();
            // With 9 per page and index 1, i runs from 9 to 17, but only indexes below
            // list_appItem.Count are added. With 11 tiles, only 9 and 10 are shown.
            for (int i = index * AppsPerPage; i < (index + 1) * AppsPerPage; i++)
            {
                if (i <= list_appItem.Count - 1)
                {
                    wrapPanel.Children.Add(list_appItem[i]);
                }
            }
        }

        /// <summary>
        /// Grows the dots to ceiling(count / AppsPerPage); for example, 19 tiles give 19/9 = 2 plus
        /// 1 for the remainder, so 3 dots. New dots start unselected, and none are removed when
        /// tiles disappear.
        /// </summary>
        public void UpdateAppCount()
        {
            int pointsCount = list_appItem.Count / AppsPerPage;
            if (list_appItem.Count % AppsPerPage > 0)
            {
                pointsCount++;
            }
            while (list_point.Count < pointsCount)
            {
                Border border = new Border();
                border.CornerRadius = new CornerRadius(2);
                border.Background = new BrushConverter().ConvertFromString("#dddddd") as Brush;
                border.BorderThickness = new Thickness(0);
                border.Width = 9;
                border.Height = 9;
                border.Margin = new Thickness(4, 0, 4, 0);
                border.Cursor = Cursors.Hand;
                border.SnapsToDevicePixels = true;
                border.MouseLeftButtonDown += Point_MouseLeftButtonDown;
                list_point.Add(border);
                stackPanel.Children.Add(border);
            }
        }

        /// <summary>
        /// A click while the popup is open only closes it; otherwise both lists are refreshed,
        /// favorites first.
        /// </summary>
        private void Btn_favorite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (floatingTip.IsOpen)
                {
                    floatingTip.IsOpen = false;
                }
                else
                {
                    //获取所有使用-最爱到的应用
                    string filePath = Prop.AppGlobalRootPath + "favorite_apps.txt";
                    // A missing file is created holding one empty line, so no ids are read and the
                    // tiles get cleared.
                    if (!File.Exists(filePath))
                    {
                        StreamWriter writer = new StreamWriter(filePath);
                        writer.WriteLine("");
                        writer.Close();
                    }
                    if (File.Exists(filePath))
                    {
                        List<string> appList = new List<string>();
                        floatingTip.IsOpen = true;
                        StreamReader sr = new StreamReader(filePath);
                        string line = null;
                        // Each non-empty line replaces appList, so only the last one counts. Its
                        // comma-separated entries each take the form id;name.
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (line != "") /*line为应用id列表，以逗号分隔*/
                            {
                                appList = line.Split(',').ToList();
                            }
                        }
                        // The read loop ends with line null, so line is non-null here only when
                        // ids were read. When nothing was read, the branch below clears every
                        // tile.
                        if (appList.Count > 0)
                        {
                            line = string.Join(",", appList);
                        }
                        sr.Close();
                        if (line != null)
                        {
                            // Drops tiles whose id does not occur as a substring of the joined
                            // list. The add-app tile's empty id occurs in any string, so it is
                            // kept. Iterating over a copy allows removal.
                            foreach (AppItem item in list_appItem.ToList().Cast<AppItem>())
                            {
                                if (!line.Contains(item.appid))
                                {
                                    list_appItem.Remove(item);
                                }
                            }
                        }
                        else if (line == null || line == "")
                        {
                            list_appItem.Clear();
                            this.wrapPanel.Children.Clear();
                        }

                        // Each entry needs a ';'. Without one, i[1] throws into the outer catch,
                        // which skips the rest of this refresh, including the process list.
                        foreach (string item in appList)
                        {
                            string[] i = item.Split(';');
                            AddAppItem(i[0], i[1]);
                        }

                        //增加入口
                        if (Func.GetAppGlobalPermanentData("NewAppManager", "0", false) != "0")
                        {
                            // Added after the favorites so the add-app tile ends up last. With the
                            // setting's default "0", this tile is left out.
                            AddAppItem("", "");
                        }

                        // Resets page state to 0 with its dot dark, matching wrapPanel, which
                        // AddAppItem leaves on the first page.
                        UpdateAppCount();
                        currentPage = 0;
                        foreach (Border border in list_point)
                        {
                            border.Background = new BrushConverter().ConvertFromString("#dddddd") as Brush;
                        }
                        list_point[0].Background = new BrushConverter().ConvertFromString("#3d3d3d") as Brush;
                    }

                    //获取当前运行中进程
                    GetRunningProcess();
                    // Process rows are rebuilt from scratch on every opening, unlike the tiles.
                    list_processItem.Clear();
                    foreach (Process p in list_process)
                    {
                        AddProcessItem(p);
                    }

                    //绑定进程列表
                    stackPanel_process.Children.Clear();
                    foreach (ProcessItem item in list_processItem)
                    {
                        stackPanel_process.Children.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        List<Process> list_process = new List<Process>();
        /// <summary>
        /// Keeps processes that have a main window and whose executable lies under
        /// AppGlobalRootPath but outside AppRootPath. Processes whose MainModule cannot be read
        /// throw and are skipped silently.
        /// </summary>
        private void GetRunningProcess()
        {
            list_process.Clear();
            foreach (Process p in Process.GetProcesses())
            {
                if (p.MainWindowHandle != IntPtr.Zero)
                {
                    try
                    {
                        if (p.MainModule.FileName.StartsWith(Prop.AppGlobalRootPath)
                            && (!p.MainModule.FileName.StartsWith(Prop.AppRootPath)))
                        {
                            list_process.Add(p);
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// An empty appid re-adds the add-app tile at the end after removing any earlier one, so at
        /// most one exists. Any other id gets a tile only if its AppFiles folder has both
        /// AppInfo.xml and AppImg.png and no tile with that id exists yet.
        /// </summary>
        private void AddAppItem(string appid, string appname)
        {
            try
            {
                if(appid == "")
                {
                    foreach (AppItem item in list_appItem.ToList().Cast<AppItem>())
                    {
                        if (item.appid == "")
                        {
                            list_appItem.Remove(item);
                        }
                    }

                    AppItem app = new AppItem("", "");
                    app.image.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\add_app.png", ImageFormat.Png, true);
                    list_appItem.Add(app);
                }
                else
                {
                    string unpackFolder = Prop.AppGlobalRootPath + "AppFiles\\" + appid + "\\";
                    if (File.Exists(unpackFolder + "AppInfo.xml")
                    && File.Exists(unpackFolder + "AppImg.png"))
                    {
                        //加载App主界面图标
                        AppItem app = null;
                        foreach (AppItem item in list_appItem)
                        {
                            if (item.appid == appid)
                            {
                                app = item;
                                break;
                            }
                        }
                        if (app == null)
                        {
                            app = new AppItem(appid, appname);
                            app.image.Source = Func.GetImageFromFile(this, unpackFolder + "AppImg.png", ImageFormat.Png, true);
                            list_appItem.Add(app);
                        }
                    }
                }

                // Always redraws page 0, whatever currentPage is; the click handler then resets
                // currentPage to match.
                this.wrapPanel.Children.Clear();
                foreach (AppItem item in list_appItem)
                {
                    if (this.wrapPanel.Children.Count == AppsPerPage)
                    {
                        break;
                    }
                    this.wrapPanel.Children.Add(item);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Takes the app folder to be the parent of the executable's directory; for example,
        /// ...\A\bin\a.exe gives ...\A\. The row's id is that folder's name. Any failure is logged
        /// and the process gets no row.
        /// </summary>
        private void AddProcessItem(Process p)
        {
            try
            {
                FileInfo f = new FileInfo(p.MainModule.FileName);
                var dir = f.Directory.Parent;
                var tempFolder = dir.FullName + "\\";
                if (File.Exists(tempFolder + "AppInfo.xml")
                    && File.Exists(tempFolder + "AppImg.png"))
                {
                    Property<string, string> tempPropFile = new Property<string, string>();
                    XmlTextReader reader2 = new XmlTextReader(tempFolder + "AppInfo.xml");
                    tempPropFile.ReadXml(reader2);
                    reader2.Close();


                    if (tempPropFile != null && tempPropFile.ContainsKey("APPNAME"))
                    {
                        var m = dir.Name;
                        var appName = tempPropFile["APPNAME"];
                        // A name from the culture table overrides the APPNAME read from
                        // AppInfo.xml.
                        if (dict_appName.ContainsKey(m))
                        {
                            appName = dict_appName[m];
                        }
                        ProcessItem proc = null;
                        proc = new ProcessItem(p, m, appName, p.Id);
                        proc.image.Source = Func.GetImageFromFile(this, tempFolder + "AppImg.png", ImageFormat.Png, true);
                        list_processItem.Add(proc);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Closing on leave keeps the popup open only while the pointer stays over it.
        /// </summary>
        private void FloatingTip_MouseLeave(object sender, MouseEventArgs e)
        {
            floatingTip.IsOpen = false;
        }

        private void Btn_favorite_MouseLeave(object sender, MouseEventArgs e)
        {
            floatingTip1.IsOpen = false;
        }

        private void Btn_favorite_MouseMove(object sender, MouseEventArgs e)
        {
            floatingTip1.IsOpen = true;
        }

        /// <summary>
        /// Loads star.png from the common images folder into the sending Image; a failure is logged
        /// and the image source is left unchanged.
        /// </summary>
        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                (sender as Image).Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\star.png", ImageFormat.Png, true);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
