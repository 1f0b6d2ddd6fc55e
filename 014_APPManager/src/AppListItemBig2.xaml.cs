/*
 * Shows one app as a large tile with install, execute and coming-soon buttons, category and
 * audience labels, and a progress bar bound to data. The constructor sets button visibility from
 * the app's AppInfo.xml and applies the dark style when it is chosen. It also registers for two
 * per-app messages, whose values OnFrameworkMessageEx turns into data.Ratio. Clicking the border
 * opens the shared AppInfoPage2 filled from this tile, the execute button runs ExecuteApp, and the
 * install button hands off to the AppListItemSmall with the same appId. If no local icon was
 * loaded, the Loaded event starts a background download whose completion handler sets the image on
 * the UI thread.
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
using System.Windows.Threading;
using APPManager.Download;
using I4Framework;
using I4Framework.Serializable;

namespace APPManager
{
    /// <summary>
    /// AppListItemBig2.xaml 的互動邏輯
    /// </summary>
    public partial class AppListItemBig2 : UserControl
    {
        public String statusCode;
        public bool isReview;
        public bool needUpdate;
        public System.Drawing.Image IconImage;
        public String appId = "";
        public String appName = "";
        public String appVersion = "";
        public String appNewVersion = "";
        public String cate = "";
        public String appTimeStamp = "";
        public String ExeFileName = "";
        public String appWorkingPath = "";
        public String IconFileName = "";
        public String forceUpdate = "";
        public bool favorite = false;
        [System.ComponentModel.DefaultValueAttribute(DragDropEffects.None)]
        public DragDropEffects dragDropEffect { get; set; }

        /// <summary>
        /// Binding source for progress_bar. OnFrameworkMessageEx maps a 0–100 download value onto
        /// 0–50 of its Ratio and a 0–100 unzip value onto 50–100.
        /// </summary>
        public AppListItemData data = new AppListItemData();

        public AppListItemBig2(String appid, String appname, String appnewversion, String status_code, String cate, String force_update, String target_audience)
        {
            this.InitializeComponent();

            this.progress_bar.DataContext = this.data;
            this.appId = appid;
            this.appName = appname;
            this.appNewVersion = appnewversion;
            this.statusCode = status_code;
            this.cate = cate;
            this.forceUpdate = force_update;
            this.text_targetAudience.Text = target_audience;

            // isReview is true for UpdateBeta "2", or for "1" with OnlyRelease "0". The
            // OnlyRelease lookup defaults to "1", so an unset property gives false.
            if (MainContent.UpdateBeta == "2")
            {
                isReview = true;
            }
            else if (MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
            {
                isReview = true;
            }
            else
            {
                isReview = false;
            }

            this.text.Text = appName;
            // The description key is cate with Prop.AppCulture appended directly, so each category
            // needs one entry per culture. A missing key leaves text_category unchanged.
            if (MainContent.hash_cate_des.ContainsKey(cate + Prop.AppCulture))
            {
                this.text_category.Text = MainContent.hash_cate_des[cate + Prop.AppCulture].ToString();
            }

            // Hidden rather than Collapsed, so the star keeps its layout space while it is
            // invisible and receives no clicks.
            if (MainContent.DoNotShowMainWindow == "1")
            {
                image_star.Visibility = Visibility.Hidden;
            }

            // For an installed app, this hides the install button, enables the star and sets the
            // execute and coming-soon buttons from AppInfo.xml. When the file is absent, none of
            // these are touched here.
            if (File.Exists(MainContent.AppFilesPath + appid + "\\AppInfo.xml"))
            {
                LoadExistImage();
                IconFileName = MainContent.AppFilesPath + appid + "\\AppImg.ico";
                this.dragDropEffect = DragDropEffects.Copy;
                btn_install.Visibility = Visibility.Collapsed;
                this.image_star.IsEnabled = true;

                // Any exception while reading AppInfo.xml is swallowed. The button changes made so
                // far stay in place and construction goes on.
                try
                {
                    Property<String, String> AppInfoMap = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appid + "\\AppInfo.xml", this, true);

                    if (AppInfoMap != null)
                    {
                        String ComingSoon = "";

                        if (AppInfoMap.ContainsKey("COMINGSOON"))
                        {
                            ComingSoon = AppInfoMap["COMINGSOON"];
                        }

                        // COMINGSOON "1" replaces the execute button with the disabled coming-soon
                        // one. In EvviViaOEM builds both buttons keep their XAML visibility, so
                        // execute stays collapsed.
                        if (ComingSoon == "1")
                        {
                            if (Common.version_type != Common.VersionType.EvviViaOEM)
                            {
                                btn_execute.Visibility = Visibility.Collapsed;
                                btn_comingSoon.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            if (Common.version_type != Common.VersionType.EvviViaOEM)
                            {
                                btn_execute.Visibility = Visibility.Visible;
                                btn_comingSoon.Visibility = Visibility.Collapsed;
                            }

                            // An APPEXE ending in .url, compared case-insensitively, relabels the
                            // execute button from the APPM.k2005 resource, with "Go" passed as the
                            // fallback text.
                            if (AppInfoMap.ContainsKey("APPEXE"))
                            {
                                if (AppInfoMap["APPEXE"].ToLower().EndsWith(".url"))
                                {
                                    btn_execute.Content = ((String)Func.GetResource("APPM.k2005", "Go")).ToString();
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
            }


            // The border opens the info page instead of launching the app; launching goes only
            // through btn_execute.
            this.border.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(border_MouseLeftButtonUp);
            this.image_star.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(image_star_MouseLeftButtonUp);
            this.btn_execute.Click += new RoutedEventHandler(btn_execute_Click);
            this.btn_install.Click += new RoutedEventHandler(btn_install_Click);

            // The icon download waits for Loaded and starts only if image.Source is still empty by
            // then.
            this.Loaded += new RoutedEventHandler(AppListItemBig2_Loaded);

            if (MainContent.FavoriteApps.Contains(appid))
            {
                image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite_checked.png");
                favorite = true;
            }

            // The group names include appId, so each tile reacts only to its own progress.
            // OnFrameworkMessageEx compares the incoming group against these same two strings.
            Func.RegisterMessage(this, "UpdateDownloadProgressBarValue" + appId);
            Func.RegisterMessage(this, "UpdateUnzipProgressBarValue" + appId);

            // Dark theme: an arrow cursor except in EvviViaOEM builds, light text colours, the
            // ButtonSquare style on all three buttons, a 10-unit border margin and a fixed 250 by
            // 180 size.
            if (MainContent.AppExtendedResources == "Dark")
            {
                if (Common.version_type != Common.VersionType.EvviViaOEM)
                {
                    this.border.Cursor = Cursors.Arrow;
                }
                this.text.Foreground = Brushes.White;
                this.text_category.Foreground = new BrushConverter().ConvertFromString("#d1d1d1") as Brush;
                this.text_targetAudience.Foreground = new BrushConverter().ConvertFromString("#d1d1d1") as Brush;
                this.btn_execute.Style = Func.GetResource("ButtonSquare") as Style;
                this.btn_install.Style = Func.GetResource("ButtonSquare") as Style;
                this.btn_comingSoon.Style = Func.GetResource("ButtonSquare") as Style;
                this.btn_execute.Foreground = Brushes.White;
                this.btn_install.Foreground = Brushes.White;
                this.btn_comingSoon.Foreground = new BrushConverter().ConvertFromString("#d1d1d1") as Brush;
                this.border.Margin = new Thickness(10);
                this.Width = 250;
                this.Height = 180;
            }
        }

        private void AppListItemBig2_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.image.Source == null)
            {
                StartDownloadImage(true);
            }
        }

        /// <summary>
        /// Maps the two phases onto one bar: the download value is halved, and the unzip value is
        /// halved and shifted by 50. For example, download "100" gives 50 and unzip "40" gives 70.
        /// Groups for other apps are ignored, and a value that fails to parse is logged while the
        /// bar keeps its last ratio.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "UpdateDownloadProgressBarValue" + appId)
                {
                    Double ratio = Double.Parse(MsgData.ToString()) / 2;
                    this.data.Ratio = ratio;
                }
                else if (Group.ToString() == "UpdateUnzipProgressBarValue" + appId)
                {
                    Double ratio = Double.Parse(MsgData.ToString()) / 2 + 50;
                    this.data.Ratio = ratio;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Installing is delegated to the small tile with the same appId in
        /// MainContent.list_appListItemSmall. Only the first match is used, and with no match the
        /// click does nothing.
        /// </summary>
        private void btn_install_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (AppListItemSmall item in MainContent.list_appListItemSmall)
                {
                    if (item.appId == appId)
                    {
                        item.DoUpdate(null, 1, false, false, false, true);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handled is set whether or not ExecuteApp throws, so the routed Click stops here.
        /// </summary>
        private void btn_execute_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ExecuteApp();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + "\r\n" + ex.StackTrace);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Flips favorite and shows favorite_checked.png or favorite.png to match. It then persists
        /// the change through AddToFavorite, which branches on the new value.
        /// </summary>
        private void image_star_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (favorite)
                {
                    favorite = false;
                    image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite.png");
                }
                else
                {
                    favorite = true;
                    image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite_checked.png");
                }
                AddToFavorite();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + "\r\n" + ex.StackTrace);
            }
            e.Handled = true;
        }

        /// <summary>
        /// AppInfoPage2.self is created once and reused by every tile, so each value it displays is
        /// overwritten here; any field not assigned would keep the previous tile's value. The
        /// button visibility, content and enabled state are copied so the page offers the same
        /// actions as the tile.
        /// </summary>
        public void GoToInfoPage()
        {
            try
            {
                if (AppInfoPage2.self == null)
                {
                    AppInfoPage2.self = new AppInfoPage2();
                }
                AppInfoPage2.self.appId = appId;
                AppInfoPage2.self.appName = appName;
                AppInfoPage2.self.image.Source = image.Source;
                AppInfoPage2.self.appVersion = appVersion;
                AppInfoPage2.self.appNewVersion = appNewVersion;
                AppInfoPage2.self.exeFileName = ExeFileName;
                AppInfoPage2.self.statusCode = statusCode;

                AppInfoPage2.self.text_category.Text = text_category.Text;
                AppInfoPage2.self.text_targetAudience.Text = text_targetAudience.Text;

                AppInfoPage2.self.btn_install.Visibility = btn_install.Visibility;
                AppInfoPage2.self.btn_install.Content = btn_install.Content;
                AppInfoPage2.self.btn_install.IsEnabled = btn_install.IsEnabled;
                AppInfoPage2.self.btn_execute.Visibility = btn_execute.Visibility;
                AppInfoPage2.self.btn_execute.Content = btn_execute.Content;
                AppInfoPage2.self.btn_execute.IsEnabled = btn_execute.IsEnabled;

                // Copies the ten tag slots, 0 through 9: appTag's imageN supplies the picture and
                // tooltip for the page's image_tagN and text_tagN. A slot is skipped if any of the
                // three elements is missing. Text falls back to an empty string, and slots without
                // a picture are collapsed on the page.
                for (int i = 0; i <= 9; i++)
                {
                    Image target_tag = appTag.FindName("image" + i) as Image;
                    Image image_tag = AppInfoPage2.self.FindName("image_tag" + i) as Image;
                    TextBlock text_tag = AppInfoPage2.self.FindName("text_tag" + i) as TextBlock;

                    if (target_tag != null && image_tag != null && text_tag != null)
                    {
                        image_tag.Source = target_tag.Source;
                        if (target_tag.ToolTip != null)
                        {
                            text_tag.Text = target_tag.ToolTip.ToString();
                        }
                        else
                        {
                            text_tag.Text = "";
                        }

                        if (image_tag.Source == null)
                        {
                            image_tag.Visibility = Visibility.Collapsed;
                            text_tag.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            image_tag.Visibility = Visibility.Visible;
                            text_tag.Visibility = Visibility.Visible;
                        }
                    }
                }

                // The page is shown and back navigation is enabled only after every field has been
                // filled.
                MainContent.self.Context.Content = AppInfoPage2.self;

                MainContent.self.EnableBackButton(true);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        private void border_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GoToInfoPage();
        }

        private void image_star_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (favorite)
                {
                    favorite = false;
                    image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite.png");
                }
                else
                {
                    favorite = true;
                    image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite_checked.png");
                }
                AddToFavorite();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + "\r\n" + ex.StackTrace);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Syncs the list and AppManagement2.self, then rewrites favorite_apps.txt as
        /// comma-separated "id;name" pairs, with names taken from the tiles in
        /// list_appListItemBig2. For example, FavoriteApps [A, B] with tiles "Calc" and "Notes"
        /// writes "A;Calc,B;Notes". Ids without a tile in that list are not written, and exceptions
        /// are logged.
        /// </summary>
        private void AddToFavorite()
        {
            try
            {
                if (favorite)
                {
                    if (!MainContent.FavoriteApps.Contains(appId))
                    {
                        MainContent.FavoriteApps.Add(appId);
                    }

                    if (AppManagement2.self != null)
                    {
                        AppManagement2.self.AddItem(appId);
                    }
                }
                else
                {
                    if (MainContent.FavoriteApps.Contains(appId))
                    {
                        MainContent.FavoriteApps.Remove(appId);
                    }

                    if (AppManagement2.self != null)
                    {
                        AppManagement2.self.RemoveItem(appId);
                    }
                }

                // The writer replaces the whole file on each call.
                StreamWriter sw = new StreamWriter(Prop.AppGlobalRootPath + "favorite_apps.txt");

                String tmp = "";
                foreach (String id in MainContent.FavoriteApps)
                {
                    foreach (AppListItemBig2 item in MainContent.list_appListItemBig2)
                    {
                        if (id == item.appId)
                        {
                            if (tmp.Length > 0)
                            {
                                tmp += ",";
                            }

                            tmp += id + ";" + item.appName;
                            break;
                        }
                    }
                }

                sw.WriteLine(tmp);

                sw.Close();
            }
            catch (Exception ex)
            {
                 Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resolves AppInfo.xml under MainContent.appPath, then MainContent.ExternalPath, and
        /// returns silently if neither exists or the map is null. Otherwise it launches through
        /// MainContent.self.ExecuteApp. A non-empty ExeName overrides the built path, and
        /// registerTCoreDLL defaults to false and is passed through unchanged.
        /// </summary>
        public void ExecuteApp(String ExeName = "", bool askUpdate = true, bool doNotShowLoading = false, bool registerTCoreDLL = false)
        {
            try
            {
                String appPath = MainContent.appPath + appId + "\\";
                if (!File.Exists(appPath + "AppInfo.xml"))
                {
                    appPath = MainContent.ExternalPath + appId + "\\";
                    if (!File.Exists(appPath + "AppInfo.xml"))
                    {
                        return;
                    }
                }
                Property<String, String> AppInfoMap = AppInfo.GetAppInfoMap(appPath + "AppInfo.xml", this, true);

                if (AppInfoMap == null)
                {
                    return;
                }

                // For example, appPath "...\\A1\\", APPDIR "bin" and APPEXE "run.exe" give
                // "...\\A1\\bin\\run.exe".
                String exeName = appPath + AppInfoMap["APPDIR"] + "\\" + AppInfoMap["APPEXE"];
                if (ExeName != "")
                {
                    exeName = ExeName;
                }

                // A name registered in MainContent.dict_appName for this appId takes precedence
                // over APPNAME.
                String AppName = AppInfoMap["APPNAME"];
                if (MainContent.dict_appName.ContainsKey(appId))
                {
                    AppName = MainContent.dict_appName[appId];
                }

                String cate = AppInfoMap.ContainsKey("CATE") ? AppInfoMap["CATE"] : "";
                String force_update = AppInfoMap.ContainsKey("FORCE") ? AppInfoMap["FORCE"] : "0";

                // isScriptApp is passed to MainContent.self.ExecuteApp and is true unless
                // MainContent.MainWindowPostfix is "4".
                bool isScriptApp = true;

                if (MainContent.MainWindowPostfix == "4")
                {
                    isScriptApp = false;
                }


                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ExecuteApp] ExecuteApp " + appId);

                MainContent.self.ExecuteApp(exeName, appId, cate, "", AppName, false, force_update, askUpdate, null, null, "", "", isScriptApp, registerTCoreDLL, "", doNotShowLoading);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets the icon from AppImg.png in the app's AppFilesPath folder. If that file is missing,
        /// image.Source stays null, which lets the Loaded handler start a download.
        /// </summary>
        public void LoadExistImage()
        {
            try
            {
                String appIconPath = MainContent.AppFilesPath + appId + "\\";
                if (File.Exists(appIconPath + "AppImg.png"))
                {
                    this.image.Source = Func.GetImageFromFile(this, appIconPath + "AppImg.png");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }


        /// <summary>
        /// Fetches the icon off the UI thread. It returns at once if an image is already set;
        /// otherwise it shows the loading animation when showLoading is true and starts a thread
        /// that downloads through AppImage.
        /// </summary>
        public void StartDownloadImage(bool showLoading = true)
        {
            try
            {
                if (this.image.Source != null)
                {
                    return;
                }

                if (showLoading)
                {
                    DownloadInfoIndicator.GifSource = Prop.AppDictionariesAPath + "Images\\loading.gif";
                    DownloadInfoIndicator.Visibility = Visibility.Visible;
                }

                Thread downloadImgThread = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        AppImage appImg = new AppImage();

                        // The handlers are attached before Download so a result raised during that
                        // call is not missed. They run on whichever thread raises them.
                        appImg.OnCompletedEvent += appImg_OnCompletedEvent;
                        appImg.OnFailedEvent += appImg_OnFailedEvent;
                        appImg.Download(appId, MainContent.isReviewVersion);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + "\r\n" + ex.StackTrace);
                    }
                }));
                downloadImgThread.SetApartmentState(ApartmentState.MTA);
                downloadImgThread.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Logs the failure text carried in I4EventArgs.Data; any other argument type is ignored.
        /// </summary>
        void appImg_OnFailedEvent(object sender, EventArgs e)
        {
            try
            {
                I4EventArgs iargs = e as I4EventArgs;
                if (iargs == null)
                {
                    return;
                }

                Func.SystemLogger(Define.LogStatus.ERROR, this, iargs.Data.ToString());
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Takes the downloaded bytes from the AppImage that raised the event. WPF elements can
        /// only be changed on their own thread, so the assignment is queued to this control's
        /// Dispatcher.
        /// </summary>
        private void appImg_OnCompletedEvent(object sender, EventArgs e)
        {

            try
            {
                AppImage appImg = sender as AppImage;
                if (appImg == null)
                {
                    return;
                }

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    try
                    {
                        // Two results come from the same stream: IconImage as a System.Drawing
                        // image, and image.Source from the stream's buffer. The loading indicator
                        // is hidden only after both succeed.
                        IconImage = System.Drawing.Image.FromStream(appImg.ImageMemStream);

                        this.image.Source = Func.ImageFromBuffer(appImg.ImageMemStream.GetBuffer());
                        DownloadInfoIndicator.Visibility = Visibility.Hidden;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + "\r\n" + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + "\r\n" + ex.StackTrace);
            }
        }
    }
}
