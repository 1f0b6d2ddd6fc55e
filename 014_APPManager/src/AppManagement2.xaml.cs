/*
 * Runs a toolbar-style user control that shows favorite app items in one panel and, when MC access
 * applies, launcher icons for installed MC executables in a second panel, then resizes the main
 * window to fit them. The constructor decides whether the MC panel shows and fills it through
 * ShowMCApps and AddMCApp. AddItem and RemoveItem move shared AppListItemSmall2 objects from
 * MainContent.list_appListItemSmall2 into or out of stackPanel. Each change queues
 * UpdateAppManagerWidth and UpdateToolBarWidth on the dispatcher, and a timer started on Loaded
 * repeats that pair a few more times. State lives mostly in MainContent and Common statics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using TCoreAPI;
using System.Diagnostics;

namespace APPManager
{
    /// <summary>
    /// AppManagement2.xaml 的互動邏輯
    /// </summary>
    public partial class AppManagement2 : UserControl
    {
        #region var
        /// <summary>
        /// Points at the most recently constructed instance, so other classes can reach this
        /// control without holding a reference; a second construction replaces it.
        /// </summary>
        public static AppManagement2 self;
        /// <summary>
        /// Thread-pool timer created once in AppManagement2_Loaded; DoUpdateWidth disposes it and
        /// sets it back to null after five scheduled width refreshes.
        /// </summary>
        System.Threading.Timer updateWidthTimer;
        /// <summary>
        /// Counts how many times DoUpdateWidth has queued a width refresh; it only ever goes up, so
        /// after it reaches 5 the timer is stopped for good.
        /// </summary>
        int DoUpdateWidth_count;
        #endregion

        public AppManagement2()
        {
            InitializeComponent();
            self = this;
            this.Loaded += AppManagement2_Loaded;

            // Of these message groups, OnFrameworkMessageEx below acts only on UpdateAppCountText;
            // the other groups get no handling in that method.
            I4Framework.Func.RegisterMessage(this, "RefreshUpdateCount");
            I4Framework.Func.RegisterMessage(this, "PleaseDoNextAppUpdate");
            I4Framework.Func.RegisterMessage(this, "CancelUpdateAll");
            I4Framework.Func.RegisterMessage(this, "UpdateAppCountText");

            // The MC panel is filled only when the version type or permission allows MC apps and
            // neither the system name nor the version type marks a JALRELOR build; every other
            // case hides the panel and its separator line1.
            if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission)
            {
                if (MainContent.TCSystemName.StartsWith("JALRELOR") == false && Common.version_type != Common.VersionType.JALRELOR)
                {
                    //multicharts app
                    ShowMCApps();
                }
                else
                {
                    line1.Visibility = Visibility.Collapsed;
                    stackPanel_mc.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                line1.Visibility = Visibility.Collapsed;
                stackPanel_mc.Visibility = Visibility.Collapsed;
            }

            #region New Theme
            // The theme tweak is wrapped so that a missing resource or a failed brush conversion
            // cannot abort construction; any error is swallowed and the default look stays.
            try
            {
                // Only the postfix "4" window with a non-Dark resource set gets the lighter
                // separator colour and the alternate app store image style.
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    line1.Stroke = new BrushConverter().ConvertFromString("#B6B4B6") as SolidColorBrush;
                    line2.Stroke = new BrushConverter().ConvertFromString("#B6B4B6") as SolidColorBrush;
                    image_appstore.Style = this.Resources["AppStoreImageStyle2"] as Style;
                }
            }
            catch (Exception ex)
            {

            }
            #endregion
        }
        #region private void AddMCApp(string exePath,string tag, string name)
        /// <summary>
        /// Builds one clickable icon for an executable and appends it to stackPanel_mc. Tag and
        /// name are stored on the Image so item_MouseLeftButtonUp can hand them back to
        /// Common.ExecMCApp. A missing file only logs and adds nothing; any other error is logged
        /// and swallowed, so the caller still records the entry in list_mc_exe_path.
        /// </summary>
        private void AddMCApp(string exePath, string tag, string name)
        {
            try
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[AddMCApp] name=" + name + " tag=" + tag + " exePath" + exePath);

                if (File.Exists(exePath))
                {
                    System.Windows.Controls.Image iconItem = new System.Windows.Controls.Image();
                    iconItem.Style = I4Framework.Func.GetResource("AppItemImageStyle") as Style;
                    iconItem.ToolTip = name;
                    iconItem.Tag = tag;
                    iconItem.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    iconItem.Margin = new Thickness(5, 8, 5, 5);
                    iconItem.UseLayoutRounding = true;

                    // Takes the icon Windows associates with the executable and converts its
                    // native icon handle into a WPF BitmapSource at the icon's full size.
                    System.Windows.Media.ImageSource icon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.Icon.ExtractAssociatedIcon(exePath).Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                    iconItem.Source = icon;
                    iconItem.MouseLeftButtonUp += item_MouseLeftButtonUp;
                    stackPanel_mc.Children.Add(iconItem);

                    // The width update is queued at ContextIdle so it runs after the current work
                    // on the UI thread; adding several icons in a row queues one recalculation
                    // each, and the last one sees the final child count.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        UpdateAppManagerWidth();
                        UpdateToolBarWidth();
                        Application.Current.MainWindow.UpdateLayout();
                    }));

                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[AddMCApp] add to stackpanel " + exePath);
                }
                else
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[AddMCApp] mc app not exist!! " + exePath);
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        #endregion
        #region public void ShowMCApps()
        /// <summary>
        /// Looks for each known MC executable in two install folders, adds an icon for the first
        /// folder where it exists, and records it in MainContent.list_mc_exe_path. Each app gets at
        /// most one entry, and an app missing from both folders is only logged. The list is cleared
        /// first so it reflects just this scan, and it is published to other members when it ends
        /// up non-empty.
        /// </summary>
        public void ShowMCApps()
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] start");

            try
            {
                MainContent.list_mc_exe_path.Clear();

                string mc_root32 = Common.mc_root32, mc_root64 = Common.mc_root64;
                string mc_exe32 = Common.mc_exe32, mc_exe64 = Common.mc_exe64;

                // On a 64-bit OS the two folder and exe pairs are swapped, so the 64-bit location
                // is tried first; after this the "32" variables always hold the preferred location
                // and the "64" variables the fallback.
                if (Environment.Is64BitOperatingSystem)
                {
                    mc_root32 = Common.mc_root64;
                    mc_root64 = Common.mc_root32;

                    mc_exe32 = Common.mc_exe64;
                    mc_exe64 = Common.mc_exe32;
                }

                #region Add MC
                if (File.Exists(mc_root32 + mc_exe32))
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] " + mc_root32 + mc_exe32);

                    string exePath = mc_root32 + mc_exe32;
                    string tag = "MC";
                    string name = "MultiCharts";
                    AddMCApp(exePath, tag, name);
                    // Each list entry has the form "path|name|tag", matching the three values
                    // handed to AddMCApp.
                    MainContent.list_mc_exe_path.Add(exePath + "|" + name + "|" + tag);
                }
                else if (File.Exists(mc_root64 + mc_exe64))
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] " + mc_root64 + mc_exe64);

                    string exePath = mc_root64 + mc_exe64;
                    string tag = "MC";
                    string name = "MultiCharts";

                    AddMCApp(exePath, tag, name);
                    MainContent.list_mc_exe_path.Add(exePath + "|" + name + "|" + tag);
                }
                else
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] not exist!! " + mc_root32 + mc_exe32);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] not exist!! " + mc_root64 + mc_exe64);
                }
                #endregion

                #region Add QuoteManager
                if (File.Exists(mc_root32 + "QuoteManager.exe"))
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] " + mc_root32 + "QuoteManager.exe");

                    string exePath = mc_root32 + "QuoteManager.exe";
                    string tag = "QuoteManager.exe";
                    // The display name comes from a resource key with the English text as
                    // fallback, so the tooltip follows the UI language.
                    string name = I4Framework.Func.GetResource("APPM.k107", "QuoteManager").ToString();//"QuoteManager";

                    AddMCApp(exePath, tag, name);
                    MainContent.list_mc_exe_path.Add(exePath + "|" + name + "|" + tag);
                }
                else if (File.Exists(mc_root64 + "QuoteManager.exe"))
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] " + mc_root64 + "QuoteManager.exe");

                    string exePath = mc_root64 + "QuoteManager.exe";
                    string tag = "QuoteManager.exe";
                    string name = I4Framework.Func.GetResource("APPM.k107", "QuoteManager").ToString();//"QuoteManager";

                    AddMCApp(exePath, tag, name);
                    MainContent.list_mc_exe_path.Add( exePath + "|" + name + "|" + tag);
                }
                else
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] not exist!! " + mc_root32 + "QuoteManager.exe");
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] not exist!! " + mc_root64 + "QuoteManager.exe");
                }
                #endregion

                #region Add PLEditor
                if (File.Exists(mc_root32 + "PLEditor.exe"))
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] " + mc_root32 + "PLEditor.exe");

                    string exePath = mc_root32 + "PLEditor.exe";
                    string tag = "PLEditor.exe";
                    string name = I4Framework.Func.GetResource("APPM.k108", "PowerLanguage Editor").ToString();//"PowerLanguage Editor";

                    AddMCApp(exePath, tag, name);
                    MainContent.list_mc_exe_path.Add(exePath + "|" + name + "|" + tag);
                }
                else if (File.Exists(mc_root64 + "PLEditor.exe"))
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] " + mc_root64 + "PLEditor.exe");

                    string exePath = mc_root64 + "PLEditor.exe";
                    string tag = "PLEditor.exe";
                    string name = I4Framework.Func.GetResource("APPM.k108", "PowerLanguage Editor").ToString();//"PowerLanguage Editor";

                    AddMCApp(exePath, tag, name);
                    MainContent.list_mc_exe_path.Add(exePath + "|" + name + "|" + tag);
                }
                else
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] not exist!! " + mc_root32 + "PLEditor.exe");
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] not exist!! " + mc_root64 + "PLEditor.exe");
                }
                #endregion

                #region Add OR3DVisualizer
                if (File.Exists(mc_root32 + "OR3DVisualizer.exe"))
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] " + mc_root32 + "OR3DVisualizer.exe");

                    string exePath = mc_root32 + "OR3DVisualizer.exe";
                    string tag = "OR3DVisualizer.exe";
                    string name = I4Framework.Func.GetResource("APPM.k109", "3D Optimization Charts").ToString();//"3D Optimization Charts";

                    AddMCApp(exePath, tag, name);
                    MainContent.list_mc_exe_path.Add(exePath + "|" + name + "|" + tag);
                }
                else if (File.Exists(mc_root64 + "OR3DVisualizer.exe"))
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] " + mc_root64 + "OR3DVisualizer.exe");

                    string exePath = mc_root64 + "OR3DVisualizer.exe";
                    string tag = "OR3DVisualizer.exe";
                    string name = I4Framework.Func.GetResource("APPM.k109", "3D Optimization Charts").ToString();//"3D Optimization Charts";

                    AddMCApp(exePath, tag, name);
                    MainContent.list_mc_exe_path.Add(exePath + "|" + name + "|" + tag);
                }
                else
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] not exist!! " + mc_root32 + "OR3DVisualizer.exe");
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] not exist!! " + mc_root64 + "OR3DVisualizer.exe");
                }
                #endregion

                #region Add MCPortfolio
                if (File.Exists(mc_root32 + "MCPortfolio.exe"))
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] " + mc_root32 + "MCPortfolio.exe");

                    string exePath = mc_root32 + "MCPortfolio.exe";
                    string tag = "MCPortfolio.exe";
                    string name = I4Framework.Func.GetResource("APPM.k110", "Portfolio Trader").ToString();//"Portfolio Trader";

                    // A product version starting with "8.8" swaps the display name for a different
                    // resource string. Reading the version can throw or return null; either way
                    // the error is swallowed and the default name is kept.
                    try
                    {
                        if (FileVersionInfo.GetVersionInfo(mc_root32 + "MCPortfolio.exe").ProductVersion.StartsWith("8.8"))
                        {
                            name = I4Framework.Func.GetResource("APPM.k111", "Portfolio Backtester").ToString();//"Portfolio Backtester";
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    AddMCApp(exePath, tag, name);
                    MainContent.list_mc_exe_path.Add(exePath + "|" + name + "|" + tag);
                }
                else if (File.Exists(mc_root64 + "MCPortfolio.exe"))
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] " + mc_root64 + "MCPortfolio.exe");

                    string exePath = mc_root64 + "MCPortfolio.exe";
                    string tag = "MCPortfolio.exe";
                    string name = I4Framework.Func.GetResource("APPM.k110", "Portfolio Trader").ToString();//"Portfolio Trader";

                    try
                    {
                        if (FileVersionInfo.GetVersionInfo(mc_root64 + "MCPortfolio.exe").ProductVersion.StartsWith("8.8"))
                        {
                            name = I4Framework.Func.GetResource("APPM.k111", "Portfolio Backtester").ToString();//"Portfolio Backtester";
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    AddMCApp(exePath, tag, name);
                    MainContent.list_mc_exe_path.Add(exePath + "|" + name + "|" + tag);
                }
                else
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] not exist!! " + mc_root32 + "MCPortfolio.exe");
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ShowMCApps] not exist!! " + mc_root64 + "MCPortfolio.exe");
                }
                #endregion

                #region Publish Topic App_InstalledMCAppList
                // The message is all entries joined with commas, for example "p1|n1|t1,p2|n2|t2"
                // for two found apps; nothing is published when no app was found.
                if (MainContent.list_mc_exe_path.Count > 0)
                {
                    object publishLog = "";
                    // The publish log is passed by reference and not read afterwards.
                    MainContent.memberAPI.TopicPublish(
                    topic: "App_InstalledMCAppList"
                    , dest: 0
                    , message: string.Join(",", MainContent.list_mc_exe_path)
                    , log: ref publishLog);
                }
                #endregion
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        #endregion

        #region private void item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        /// <summary>
        /// Click handler shared by all MC icons; it passes the tooltip text as the name, the tag as
        /// the app identifier and 0 to Common.ExecMCApp. A sender that is not an Image, or a null
        /// tooltip, throws and is logged.
        /// </summary>
        private void item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Controls.Image iconItem = sender as System.Windows.Controls.Image;
                if (iconItem.Tag != null)
                {
                    string name = iconItem.ToolTip.ToString();
                    string tag = iconItem.Tag.ToString();
                    Common.ExecMCApp(name, tag, 0);

                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        #endregion

        #region private void stackPanel_goToAppList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        private void stackPanel_goToAppList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Switches the main content to page (1, 1) through MainContent.self.
            MainContent.self.ShowPage(1, 1);
        }
        #endregion

        #region timing update
        /// <summary>
        /// Loaded can fire each time the control returns to the visual tree. Each time, the shared
        /// MainContent timers are restarted to fire soon (100 ms and 1000 ms) and then run at their
        /// usual periods, while the width timer is created only on the first load or after it
        /// stopped.
        /// </summary>
        private void AppManagement2_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainContent.updateTimer != null)
                {
                    MainContent.updateTimer.Change(100, MainContent.timerStartTime);
                }
                if (MainContent.self.appIdListTimer != null)
                {
                    MainContent.self.appIdListTimer.Change(1000, MainContent.self.appIdListTimerStartTime);
                }
                if (updateWidthTimer == null)
                {
                    // First tick after 5 seconds, then every 10 seconds.
                    updateWidthTimer = new System.Threading.Timer(new System.Threading.TimerCallback(DoUpdateWidth), null, 5000, 10000);
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so all UI work is marshalled through the dispatcher. The
        /// count is checked before it is incremented: ticks one to five, at about 5, 15, 25, 35 and
        /// 45 seconds, each queue a refresh and raise the count from 0 to 5, and the sixth tick at
        /// about 55 seconds disposes the timer without queuing anything.
        /// </summary>
        private void DoUpdateWidth(object state)
        {
            try
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[DoUpdateWidth] DoUpdateWidth_count=" + DoUpdateWidth_count);

                if (DoUpdateWidth_count >= 5)
                {
                    updateWidthTimer.Dispose();
                    updateWidthTimer = null;
                    return;
                }

                // Background priority keeps these repeated refreshes behind input and rendering
                // work.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
                {
                    try
                    {
                        UpdateAppManagerWidth();
                        UpdateToolBarWidth();
                        Application.Current.MainWindow.UpdateLayout();
                    }
                    catch (Exception err)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
                    }
                }));

                DoUpdateWidth_count++;
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        #endregion

        #region public void AddItem(string appid)
        /// <summary>
        /// Adds the item for appid to stackPanel only if the id is among MainContent.FavoriteApps
        /// and a matching AppListItemSmall2 already exists in the shared list; otherwise nothing
        /// happens. An item already in the panel is not added twice, but its image is still
        /// reloaded and the width update still runs.
        /// </summary>
        public void AddItem(string appid)
        {
            try
            {
                if (!MainContent.FavoriteApps.Contains(appid))
                {
                    return;
                }

                foreach (AppListItemSmall2 item in MainContent.list_appListItemSmall2)
                {
                    if (item.appId == appid)
                    {
                        item.LoadExistImage();

                        // Ordered insertion applies only in the new app manager modes "1" or "2"
                        // or the postfix "4" window, and only when AppItemOrder is non-empty; in
                        // every other case the item is appended at the end.
                        if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                        {
                            if (MainContent.AppItemOrder.Count > 0)
                            {
                                if (!stackPanel.Children.Contains(item))
                                {
                                    if (stackPanel.Children.Count == 0)
                                    {
                                        stackPanel.Children.Add(item);
                                    }
                                    else
                                    {
                                        bool IsAdd = false;
                                        // Walks a snapshot of the children and inserts before the
                                        // first one that either has no position in AppItemOrder or
                                        // comes later in it. Example: order [a, b, c], panel [c,
                                        // x] with x unlisted; adding b compares with c (1 < 2) and
                                        // goes to index 0, giving [b, c, x]. An item that is not
                                        // in AppItemOrder itself matches nothing and falls through
                                        // to the append.
                                        foreach (AppListItemSmall2 item2 in stackPanel.Children.Cast<AppListItemSmall2>().ToArray())
                                        {
                                            int Index1 = MainContent.AppItemOrder.IndexOf(item.appId);
                                            int Index2 = MainContent.AppItemOrder.IndexOf(item2.appId);

                                            if (Index2 < 0 && Index1 >= 0)
                                            {
                                                int Index4 = stackPanel.Children.IndexOf(item2);
                                                stackPanel.Children.Insert(Index4, item);
                                                IsAdd = true;
                                                break;
                                            }
                                            else if (Index1 >= 0 && Index2 >= 0 && Index1 < Index2)
                                            {
                                                int Index4 = stackPanel.Children.IndexOf(item2);
                                                stackPanel.Children.Insert(Index4, item);
                                                IsAdd = true;
                                                break;
                                            }
                                        }

                                        if (!IsAdd)
                                        {
                                            stackPanel.Children.Add(item);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (!stackPanel.Children.Contains(item))
                                {
                                    stackPanel.Children.Add(item);
                                }
                            }
                        }
                        else
                        {
                            if (!stackPanel.Children.Contains(item))
                            {
                                stackPanel.Children.Add(item);
                            }
                        }

                        UpdateItemBGColor();

                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {                            
                                UpdateAppManagerWidth();
                                UpdateToolBarWidth();
                                Application.Current.MainWindow.UpdateLayout();
                            }
                            catch (Exception err)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
                            }
                        }));
                        // Only the first item with a matching id is handled.
                        break;
                    }
                }

            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        #endregion

        #region private void UpdateToolBarWidth()
        /// <summary>
        /// Shows column 1 of the grid and the separator line1 only while stackPanel has children,
        /// using the same MC and JALRELOR condition as the constructor; when that condition fails,
        /// the layout is left as it is.
        /// </summary>
        private void UpdateToolBarWidth()
        {
            try
            {
                if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission)
                {
                    if (MainContent.TCSystemName.StartsWith("JALRELOR") == false && Common.version_type != Common.VersionType.JALRELOR)
                    {
                        if (stackPanel.Children.Count == 0)
                        {
                            // A zero-width column hides that column's content completely; Auto
                            // restores it to the width of its content.
                            grid.ColumnDefinitions[1].Width = new GridLength(0);
                            line1.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            grid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Auto);
                            line1.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        #endregion

        #region public void UpdateAppManagerWidth()

        /// <summary>
        /// Sets the main window width from the number of icons instead of measured sizes: 45 per
        /// child in both panels plus a fixed 45 and 5. Example: 3 favorites and 2 MC icons give 5 ×
        /// 45 + 50 = 275. The result is capped at 1000 and then raised to the window's MinWidth, so
        /// a MinWidth above 1000 wins. TW builds never resize.
        /// </summary>
        public void UpdateAppManagerWidth()
        {
            if (Common.version_type == Common.VersionType.TW)
            {
                return;
            }

            try
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[UpdateAppManagerWidth] start");
                
                // When the floating-mode control exists and has the same Visibility as this one,
                // the window width is left alone.
                if (FloatingModeUserControl.self != null && FloatingModeUserControl.self.Visibility == this.Visibility)
                {
                    return;
                }

                int count1 = stackPanel.Children.Count;
                int count2 = stackPanel_mc.Children.Count;

                double width = 0;
                // An empty panel adds nothing, so with no icons at all the width is 50 before the
                // MinWidth check.
                if (count1 > 0)
                {
                    width = width + (count1 * 45);
                }
                if (count2 > 0)
                {
                    width = width + (count2 * 45);
                }
               
                width = width + 45;
                width = width + 5;

                if (width > 1000)
                {
                    width = 1000;
                }
                if (width < Application.Current.MainWindow.MinWidth)
                {
                    width = Application.Current.MainWindow.MinWidth;
                }
                Application.Current.MainWindow.Width = width;
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[UpdateAppManagerWidth] count1=" + count1 + " count2=" + count2 + " width = " + width);
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        #endregion

        #region public void RemoveItem(string appid)
        /// <summary>
        /// Takes the item for appid out of stackPanel, without the FavoriteApps check that AddItem
        /// makes. If the item exists in the shared list but is not in the panel, the width update
        /// is still queued; an unknown appid does nothing at all.
        /// </summary>
        public void RemoveItem(string appid)
        {
            try
            {
                foreach (AppListItemSmall2 item in MainContent.list_appListItemSmall2)
                {
                    if (item.appId == appid)
                    {
                        if (stackPanel.Children.Contains(item))
                        {
                            stackPanel.Children.Remove(item);
                        }

                        UpdateItemBGColor();

                        // Unlike the other queued refreshes, this lambda has no try block of its
                        // own, so an exception here is not caught by the surrounding handler,
                        // which has already returned.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            UpdateAppManagerWidth();
                            UpdateToolBarWidth();
                            Application.Current.MainWindow.UpdateLayout();
                        }));
                        break;
                    }
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        #endregion

        #region update item background color


        private void UpdateItemBGColor()
        {
        }
        #endregion

        /// <summary>
        /// Framework message callback. For the UpdateAppCountText group, the message text becomes
        /// the badge count, and an empty text or "0" hides the badge. A null Group or MsgData
        /// throws and is logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                string groupStr = Group.ToString();
                if (groupStr == "UpdateAppCountText")
                {
                    if (MsgData.ToString( )== "" || MsgData.ToString()=="0")
                    {
                        border_count.Visibility = Visibility.Collapsed;
                        text_count.Text = "";
                    }
                    else
                    {
                        border_count.Visibility = Visibility.Visible;
                        text_count.Text = MsgData.ToString();
                    }
                }
            }
            catch (Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Opens the shared app store window. On the first open its content is set to
        /// MainContent.page1_3 and the MenuBar2 buttons are switched to match; later opens keep
        /// whatever content it has. It is shown, brought to the front, then moved to the current
        /// screen.
        /// </summary>
        private void image_appstore_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (MainContent.appStoreWin.Context.Content == null)
                {
                    MainContent.appStoreWin.Context.Content = MainContent.page1_3;
                    MenuBar2.self.btn1.Visibility = System.Windows.Visibility.Visible;
                    MenuBar2.self.btn1_2.Visibility = System.Windows.Visibility.Collapsed;
                }

                MainContent.appStoreWin.Show();

                MainContent.appStoreWin.Activate();

                Common.ShowWindowInCurrentScreen(MainContent.appStoreWin);
            }
            catch (Exception err)
            {
                // Logs with Application.Current as the source, unlike the rest of this class,
                // which passes this.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, Application.Current, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        #region Horizontal Scrollbar
        /// <summary>
        /// Turns the vertical mouse wheel into horizontal scrolling in fixed 35-pixel steps,
        /// whatever the size of the wheel delta: a positive delta (wheel away from the user)
        /// scrolls left, anything else scrolls right.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender;

            if (e.Delta > 0)
            {
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - 35);
            }
            else
            {
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + 35);
            }
            e.Handled = true; //cancel default scrollviewer handler
        }

        /// <summary>
        /// The horizontal scrollbar is hidden while the pointer is outside; hidden still allows
        /// scrolling, unlike Disabled, so the wheel handler keeps working.
        /// </summary>
        private void ScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            scrollViewer_apps.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        /// <summary>
        /// Auto shows the bar only when the content is wider than the viewport. These handlers
        /// always change scrollViewer_apps, whatever the sender is.
        /// </summary>
        private void ScrollViewer_MouseEnter(object sender, MouseEventArgs e)
        {
            scrollViewer_apps.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
        #endregion
    }
}
