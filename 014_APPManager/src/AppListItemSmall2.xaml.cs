/*
 * Implements one compact WPF list entry for an app: it shows the name, installed and offered
 * versions, update notes and icon, supports drag-and-drop reordering, and mirrors download and
 * install progress. The constructor checks for AppInfo.xml under MainContent.AppFilesPath plus
 * appId to decide whether the app is installed; if the file is absent, it shows the offered
 * version and fetches the icon on a new thread. Progress and enable/disable requests arrive as
 * framework messages whose group names end with this appId. Download and install callbacks queue
 * their UI work on the Dispatcher and update this item together with the matching
 * AppListItemBig/AppListItemBig2 entries and AppInfoPage2 for the same appId. Reordering rewrites
 * AppManagement2.self.stackPanel and saves the comma-joined appId order as "AppItemOrder".
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using APPManager.Download;
using I4Framework;
using I4Framework.Utilities;
using Newtonsoft.Json;
using System.Data;
using System.Windows.Controls;
using System.Windows;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics.Eventing.Reader;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Effects;
using TCoreAPI;
using Gma.QrCodeNet.Encoding.Windows.Render;
using Gma.QrCodeNet.Encoding;
using ReadINI;
using System.Drawing.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.IO.Packaging;
using I4Framework.Serializable;
using System.Diagnostics.Eventing;
using System.Windows.Interop;
using System.Management;
using APPManager.Download;

namespace APPManager
{
    /// <summary>
    /// AppListItemSmall2.xaml 的互動邏輯
    /// </summary>
    public partial class AppListItemSmall2 : UserControl
    {
        /// <summary>
        /// Raw status string passed to the constructor; after an install it is copied unchanged
        /// onto the matching AppListItemBig or AppListItemBig2 entry.
        /// </summary>
        public string statusCode = "";
        /// <summary>
        /// Key of this item: it suffixes every registered message group, names the app's folder
        /// under MainContent.AppFilesPath, and is matched against menu item Tags and list entries.
        /// </summary>
        public string appId = "";
        public string appName = "";
        /// <summary>
        /// Installed version read from the APPVER key of AppInfo.xml; empty while the app is not
        /// installed, and replaced by appNewVersion once an install completes.
        /// </summary>
        public string appVersion = "";
        /// <summary>
        /// Version offered by the caller; it is displayed as the new version and, while nothing is
        /// installed, also in the version label.
        /// </summary>
        public string appNewVersion = "";
        public string cate = "";
        /// <summary>
        /// TIMESTAMP value from AppInfo.xml, or empty when that key is absent or the app is not
        /// installed.
        /// </summary>
        public string appTimeStamp = "";
        /// <summary>
        /// Full path to the app executable, built as AppFilesPath + appId + "\" + APPDIR + "\" +
        /// APPEXE from AppInfo.xml.
        /// </summary>
        public string ExeFileName = "";
        /// <summary>
        /// Folder that contains the executable; unlike ExeFileName it ends with a backslash.
        /// </summary>
        public string appWorkingPath = "";
        /// <summary>
        /// Points at AppImg.ico in the app folder, while LoadExistImage reads AppImg.png from the
        /// same folder.
        /// </summary>
        public string IconFileName = "";
        public string forceUpdate = "";
        public string description = "";
        /// <summary>
        /// Set once in the constructor from MainContent.UpdateBeta and the OnlyRelease property.
        /// </summary>
        public bool isReview = false;
        public bool needUpdate = false;
        /// <summary>
        /// Cursor image rendered from this control when a drag starts; DragSource_GiveFeedback
        /// shows it for the duration of the drag.
        /// </summary>
        private System.Windows.Input.Cursor Cursor_self;
        /// <summary>
        /// System.Drawing copy of the downloaded icon, filled only in the icon-download completion
        /// handler.
        /// </summary>
        public System.Drawing.Image IconImage;
        /// <summary>
        /// DataContext of progress_bar; its Ratio runs 0 to 100, with download progress filling 0
        /// to 50 and unzip progress filling 50 to 100.
        /// </summary>
        public AppListItemData data = new AppListItemData();
        /// <summary>
        /// True when AppInfo.xml has TSR = "1"; while true, every code path that re-enables buttons
        /// keeps btn_delete disabled.
        /// </summary>
        public bool TSR = false;
        /// <summary>
        /// Cleared both when a download fails and when an install completes.
        /// </summary>
        public bool isUpdateing = false;
        /// <summary>
        /// Set by SetUpdateInfo when at least two update-note lines were joined with a newline.
        /// </summary>
        public bool multiLine = false;


        /// <summary>
        /// DefaultValue only records a default for designers and serializers and assigns nothing;
        /// the value starts as the enum's zero value, None, and becomes Copy only for installed
        /// apps.
        /// </summary>
        [System.ComponentModel.DefaultValue(DragDropEffects.None)]
        public DragDropEffects dragDropEffect { get; set; }
        /// <summary>
        /// Pointer position relative to the window root at the moment the left button went down,
        /// used as the origin for the drag-distance check.
        /// </summary>
        public Point startPoint = new Point();
        /// <summary>
        /// Armed by a left button press and disarmed on button release or after DoDragDrop returns,
        /// so a drag starts only from a press on this item.
        /// </summary>
        public bool isDragging = false;

        /// <summary>
        /// Fills the labels from the arguments, registers message groups for this appId, and then
        /// picks the installed or not-installed path depending on whether AppInfo.xml exists in the
        /// app folder.
        /// </summary>
        public AppListItemSmall2(string appid, string appname, string appnewversion, string status_code, string cate, string force_update, string descrip = "", string updatedAt = "", string updateInfo = "")
        {
            InitializeComponent();
      
            // Binding the progress bar to data lets later Ratio assignments move the bar without
            // touching the control directly.
            this.progress_bar.DataContext = this.data;
            // These four handlers make the item both a drag source and a drop target for
            // reordering within the same panel.
            this.MouseMove += AppListItemSmall2_MouseMove;
            this.MouseLeftButtonDown += AppListItemSmall2_MouseLeftButtonDown;
            this.DragEnter += AppListItemSmall2_DragEnter;
            this.DragOver += AppListItemSmall2_DragOver;


            this.appId = appid;
            this.appName = appname;
            this.appNewVersion = appnewversion;
            this.statusCode = status_code;
            this.cate = cate;
            this.forceUpdate = force_update;
            this.description = descrip;

            // Secondary labels are sized two points below the title text as it comes from XAML;
            // for example, a title of 14 gives 12.
            this.text_version.FontSize = this.text.FontSize - 2;
            this.text_newVersion_title.FontSize = this.text.FontSize - 2;
            this.text_updatedAt_title.FontSize = this.text.FontSize - 2;
            this.text_newVersion.FontSize = this.text.FontSize - 2;
            this.text_updatedAt.FontSize = this.text.FontSize - 2;
            this.text_updateInfo.FontSize = this.text.FontSize - 2;
            this.text_newVersion.Text = this.appNewVersion;

            // Keeps only the text before the first space and turns dashes into slashes, so "1-2-3
            // x" shows as "1/2/3"; an empty string stays empty.
            this.text_updatedAt.Text = updatedAt.Split(' ')[0].Replace("-", "/");
            // Passing the description as the fallback means the description is shown whenever
            // updateInfo is empty.
            SetUpdateInfo(updateInfo, descrip);

            // UpdateBeta "2" always enables review; "1" enables it only when the OnlyRelease
            // property, defaulting to "1", is "0"; any other value disables it.
            if (MainContent.UpdateBeta == "2")
            {
                this.isReview = true;
            }
            else if (MainContent.UpdateBeta == "1" && Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
            {
                this.isReview = true;
            }
            else
            {
                isReview = false;
            }

            this.text.Text = appName;
            this.text_description.Text = descrip;
            this.image.ToolTip = appName;

            // Each group name carries this appId, and these are the exact strings
            // OnFrameworkMessageEx compares, so messages meant for other apps do not change this
            // item.
            Func.RegisterMessage(this, "UpdateDownloadProgressBarValue" + this.appId, false);
            Func.RegisterMessage(this, "UpdateUnzipProgressBarValue" + this.appId, false);
            Func.RegisterMessage(this, "DisableAppListItem" + this.appId, false);
            Func.RegisterMessage(this, "EnableAppListItem" + this.appId, false);

            // Loaded gives a second chance to fetch the icon if the image is still empty once the
            // control is in the tree.
            this.Loaded += AppListItemSmall2_Loaded;

            // The presence of AppInfo.xml is what marks the app as installed for this item.
            if (System.IO.File.Exists(MainContent.AppFilesPath + appid + "\\AppInfo.xml"))
            {
                try
                {
                    Func.SystemLogger(Define.LogStatus.Normal, this, "[AppListItemSmall2] GetAppInfoMap 1 "+ this.appId);
                    // The parsed map supplies version, timestamp, folder, executable and TSR; a
                    // null map leaves the item showing only the name and description.
                    Property<string, string> appInfo = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appid + "\\AppInfo.xml", this, true);
                    if (appInfo != null)
                    {
                        // If any step in this block throws, the catch below discards the error and
                        // the item keeps whatever was already assigned.
                        this.appVersion = appInfo["APPVER"];
                        this.text_version.Text = "V" + this.appVersion;
                        if (appInfo.ContainsKey("TIMESTAMP"))
                        {
                            this.appTimeStamp = appInfo["TIMESTAMP"];
                        }
                        else
                        {
                            this.appTimeStamp = "";
                        }
                        // Example: with appId "A1", APPDIR "bin" and APPEXE "run.exe", this
                        // becomes AppFilesPath + "A1\bin\run.exe".
                        this.ExeFileName = MainContent.AppFilesPath + appid + "\\" + appInfo["APPDIR"] + "\\" + appInfo["APPEXE"];
                        this.appWorkingPath = MainContent.AppFilesPath + appid + "\\" + appInfo["APPDIR"] + "\\";
                        this.IconFileName = MainContent.AppFilesPath + appid + "\\AppImg.ico";
                        // Only installed items advertise Copy; items that are not installed keep
                        // the initial None.
                        this.dragDropEffect = DragDropEffects.Copy;
                        // Uses the cached AppImg.png when present, otherwise downloads the icon.
                        this.LoadExistImage();
                        // The hand cursor and hit testing make the icon clickable, which lets
                        // image_MouseLeftButtonUp launch the app.
                        this.image.Cursor = System.Windows.Input.Cursors.Hand;
                        this.image.IsHitTestVisible = true;
                        // A missing TSR key or any value other than "1" leaves TSR false and the
                        // delete button as XAML sets it.
                        if (appInfo.ContainsKey("TSR") && appInfo["TSR"] == "1")
                        {
                            TSR = true;
                            this.btn_delete.IsEnabled = false;
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }
            else
            {
                // When nothing is installed, the offered version is shown in place of an installed
                // one, and the icon is always fetched from the network.
                this.text_version.Text = "V" + appnewversion;
                this.appVersion = "";
                this.appTimeStamp = "";
                this.StartDownloadImage(true);
            }
        }

        /// <summary>
        /// Accepts only drags that carry the "AppListItem" format, which MouseMove sets, so other
        /// drag data gets no Move effect from this item.
        /// </summary>
        private void AppListItemSmall2_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("AppListItem"))
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Writes the hovered item's appId into the shared DataObject as "b_appId"; the source
        /// reads it after DoDragDrop returns. Each later entry overwrites it, so the last item
        /// entered is the drop target.
        /// </summary>
        private void AppListItemSmall2_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent("AppListItem"))
                {
                    e.Effects = DragDropEffects.Move;
                    e.Handled = true;

                    // The value is written only when the event was raised by an element other than
                    // this control itself, typically one of its child elements.
                    if (sender != e.OriginalSource)
                    {
                        e.Data.SetData("b_appId", this.appId);
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, "[SetUpdateInfo] " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Records where the press happened and arms dragging; MouseMove decides later whether the
        /// pointer has moved far enough to begin a drag.
        /// </summary>
        private void AppListItemSmall2_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                startPoint = e.GetPosition(null);
                isDragging = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, "[SetUpdateInfo] " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts a drag once the pointer moves past the system minimum distance with the left
        /// button held, then, if the drop landed on another item, moves this item next to it and
        /// saves the new order.
        /// </summary>
        private void AppListItemSmall2_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // Releasing the button disarms dragging, so a later move without a new press
                // cannot start a drag.
                if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                {
                    this.isDragging = false;
                    return;
                }

                Point mousePos = e.GetPosition(null);
                // The offset from the press point; either axis alone can trigger the drag.
                Vector diff = this.startPoint - mousePos;

                if (this.isDragging)
                {
                    // Example: with a horizontal minimum of 4, moving 5 pixels sideways starts the
                    // drag, while moving 3 on each axis does not.
                    if (System.Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        System.Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        try
                        {
                            // "AppListItem" marks the drag as an item reorder; only its presence
                            // is checked by the targets. "a_appId" identifies the source.
                            DataObject dragData = new DataObject();
                            dragData.SetData("AppListItem", this.GetHashCode());
                            dragData.SetData("a_appId", this.appId);

                            // The cursor is built before DoDragDrop because GiveFeedback fires
                            // during the drag and needs it ready.
                            this.Cursor_self = CursorHelper.CreateCursor(this, 0, 0, 96, 96);

                            // DoDragDrop blocks until the drop or cancel, so the feedback handler
                            // is attached only for this one drag and removed right after.
                            GiveFeedbackEventHandler d = new GiveFeedbackEventHandler(this.DragSource_GiveFeedback);
                            this.GiveFeedback += d;
                            DragDropEffects dragEffect = System.Windows.DragDrop.DoDragDrop(this, dragData, DragDropEffects.Move);
                            this.GiveFeedback -= d;
                            this.isDragging = false;

                            // Reorders only on a Move drop whose recorded target is a different
                            // app; dropping on itself or outside any item changes nothing.
                            if (dragEffect == DragDropEffects.Move && dragData.GetDataPresent("b_appId") && dragData.GetData("b_appId").ToString() != this.appId)
                            {
                                string a_appId = this.appId;
                                string b_appId = dragData.GetData("b_appId").ToString();
                                // Both positions are taken before removal because their relative
                                // order decides whether the item lands after or before the target.
                                int a_index = -1;
                                int b_index = -1;
                                // Iterates a snapshot, and only AppListItemSmall2 children take
                                // part; other child types are skipped.
                                foreach (var o in AppManagement2.self.stackPanel.Children.Cast<object>().ToList())
                                {
                                    var ali = o as AppListItemSmall2;
                                    if (ali != null)
                                    {
                                        if (ali.appId == a_appId)
                                        {
                                            a_index = AppManagement2.self.stackPanel.Children.IndexOf(ali);
                                        }
                                        else if (ali.appId == b_appId)
                                        {
                                            b_index = AppManagement2.self.stackPanel.Children.IndexOf(ali);
                                        }
                                    }
                                }
                                // Removing first and then reinserting is what moves the item; the
                                // target's index is re-read after removal because it may have
                                // shifted by one.
                                if (AppManagement2.self.stackPanel.Children.Contains(this))
                                {
                                    AppManagement2.self.stackPanel.Children.Remove(this);
                                    int r_index = -1;
                                    foreach (var o in AppManagement2.self.stackPanel.Children.Cast<object>().ToList())
                                    {
                                        var ali = o as AppListItemSmall2;
                                        if (ali != null && ali.appId == b_appId)
                                        {
                                            // Example with [A,B,C,D]: dragging A onto C removes A,
                                            // C is now at 1, and A goes to 2, giving [B,C,A,D];
                                            // dragging D onto B gives index 1 and [A,D,B,C].
                                            if (a_index < b_index)
                                            {
                                                r_index = AppManagement2.self.stackPanel.Children.IndexOf(ali) + 1;
                                            }
                                            else
                                            {
                                                r_index = AppManagement2.self.stackPanel.Children.IndexOf(ali);
                                            }
                                            break;
                                        }
                                    }
                                    // If the target is no longer in the panel, the item goes to
                                    // the top instead of the insert failing.
                                    if (r_index < 0)
                                    {
                                        r_index = 0;
                                    }
                                    AppManagement2.self.stackPanel.Children.Insert(r_index, this);
                                    // Builds the order string from AppListItemSmall2 children
                                    // only, for example "A1,B2,C3", with no trailing comma.
                                    string aiOrder = "";
                                    foreach (var o in AppManagement2.self.stackPanel.Children.Cast<object>().ToList())
                                    {
                                        var ali = o as AppListItemSmall2;
                                        if (ali != null)
                                        {
                                            if (aiOrder.Length > 0)
                                            {
                                                aiOrder += ",";
                                            }
                                            aiOrder += ali.appId;
                                        }
                                    }
                                    // Saves the order under the global key "AppItemOrder" so the
                                    // sequence survives a restart.
                                    Func.SetAppGlobalPermanentData("AppItemOrder", aiOrder);
                                    Func.SystemLogger(Define.LogStatus.Normal, this, "set AppItemOrder = " + aiOrder);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, "[SetUpdateInfo] " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, "[SetUpdateInfo] " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Replaces the system drag cursors with the image of this item; setting UseDefaultCursors
        /// to false stops WPF from reapplying its own cursor.
        /// </summary>
        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                System.Windows.Input.Mouse.SetCursor(this.Cursor_self);
                e.UseDefaultCursors = false;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts an icon download whenever the image is still unset at load time, including when a
        /// download started in the constructor has not finished yet.
        /// </summary>
        private void AppListItemSmall2_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.image.Source==null)
            {
                this.StartDownloadImage(true);
            }
        }

        /// <summary>
        /// Fills text_updateInfo from release notes: msg is split on CRLF, and only the note lines
        /// from the first "version:" header up to the next header are shown; msg2 is the fallback
        /// used when msg is empty.
        /// </summary>
        public void SetUpdateInfo(string msg, string msg2)
        {
            try
            {
                // In this branch multiLine keeps its previous value.
                if (msg == "")
                {
                    this.text_updateInfo.Text = msg2;
                }
                else
                {
                    // Only CRLF separates lines; a lone LF stays inside a line.
                    string[] lines = msg.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    string title = "";
                    string uInfo = "";
                    // title only marks that the first version header has been seen; a second
                    // header ends the loop.
                    this.multiLine = false;
                    foreach (string line in lines)
                    {
                        // Only zero-length lines are skipped; a line of spaces passes and adds an
                        // empty trimmed entry.
                        if (line.Length != 0)
                        {
                            // Headers are matched case-insensitively after trimming, with either
                            // an ASCII colon or a full-width colon.
                            if (line.Trim().ToLower().StartsWith("version:") || line.Trim().ToLower().StartsWith("version："))
                            {
                                if (title != "")
                                {
                                    break;
                                }
                                else
                                {
                                    // Example: "Version: 2.0" becomes " 2.0"; only the header text
                                    // is cut, and the space after the colon remains.
                                    title = line.ToLower().Trim().Replace("version:", "").Replace("version：", "").Replace("update:", Func.GetResource("APPM.k2213", "Update: ").ToString().Trim()).Replace("update：", Func.GetResource("APPM.k2213", "Update: ").ToString().Trim());
                                }
                            }
                            else
                            {
                                // Example: the note lines "Update: fixes" and "More" give "Update:
                                // fixes" + newline + "More" and set multiLine to true.
                                if (uInfo!="")
                                {
                                    uInfo += Environment.NewLine;
                                    this.multiLine = true;
                                }
                                uInfo += line.Trim();
                                // The check compares text, not position, so it is met at any line
                                // whose content equals the final line.
                                if (lines.Last() == line)
                                {
                                    break;
                                }

                            }
                        }
                    }
                    this.text_updateInfo.Text = uInfo;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, "[SetUpdateInfo] " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the cached AppImg.png from the app folder, makes delete visible, and gives
        /// matching custom menu items this icon; when the PNG is missing it starts a download
        /// instead.
        /// </summary>
        public void LoadExistImage()
        {
            try
            {
                string fPath = MainContent.AppFilesPath + this.appId + "\\";
                if (System.IO.File.Exists(fPath + "AppImg.png"))
                {
                    this.image.Source = Func.GetImageFromFile(this, fPath + "AppImg.png", ImageFormat.Png, true);
                    this.btn_delete.Visibility = Visibility.Visible;
                    // Keys are copied to a list first; each value is walked as MenuItems, covering
                    // the top items and their direct children only.
                    foreach (string key in MainContent.dict_custom_menu.Keys.ToList())
                    {
                        foreach (System.Windows.Controls.MenuItem menuItem in MainContent.dict_custom_menu[key])
                        {
                            // Items are matched by a Tag equal to appId, and only those without an
                            // icon are changed, so an icon set earlier is kept; the header also
                            // becomes appName.
                            if (menuItem.Tag != null && menuItem.Tag.ToString() == this.appId && menuItem.Icon == null)
                            {
                                // A new Image element is created for each menu item because a WPF
                                // element can have only one parent.
                                System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                                img.Source = this.image.Source;
                                img.Height = 16;
                                img.Width = 16;
                                menuItem.Icon = img;
                                menuItem.Header = this.appName;
                            }
                            // Only one level below each listed item is searched; deeper submenus
                            // are not visited.
                            foreach (System.Windows.Controls.MenuItem menuItem2 in menuItem.Items)
                            {
                                if (menuItem2.Tag != null && menuItem2.Tag.ToString() == this.appId && menuItem2.Icon == null)
                                {
                                    System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                                    img.Source = this.image.Source;
                                    img.Height = 16;
                                    img.Width = 16;
                                    menuItem2.Icon = img;
                                    menuItem2.Header = this.appName;
                                }
                            }
                        }
                    }
                }
                else
                {
                    this.StartDownloadImage(true);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each call starts a new thread running DownloadAppImage, so two calls start two
        /// downloads.
        /// </summary>
        public void StartDownloadImage(bool showLoading = true)
        {
            try
            {
                // A thread created this way is a foreground thread and keeps the process alive
                // until it ends.
                new Thread(DownloadAppImage).Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on the worker thread; AppImage reports back through its completed and failed
        /// events, which is why the completion handler switches to the Dispatcher.
        /// </summary>
        private void DownloadAppImage()
        {
            try
            {
                AppImage appImg = new AppImage();
                appImg.OnCompletedEvent += new AppImage.DownloadCompletedDelegate(this.appImg_OnCompletedEvent);
                appImg.OnFailedEvent += new AppImage.DownloadFailedDelegate(this.appImg_OnFailedEvent);
                // MainContent.isReviewVersion is passed along so the download follows the current
                // review setting.
                appImg.Download(this.appId, MainContent.isReviewVersion);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Logs the failure detail only when the arguments are I4EventArgs; the item keeps its
        /// current image, and no retry is started here.
        /// </summary>
        private void appImg_OnFailedEvent(object sender, EventArgs e)
        {
            try
            {
                I4EventArgs evt = e as I4EventArgs;
                if (evt == null)
                {
                    return;
                }
                Func.SystemLogger(Define.LogStatus.Error, this, evt.Data.ToString());
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Needs the AppImage sender to reach its ImageMemStream; all control updates are queued on
        /// the Dispatcher because this may run on the download thread.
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
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        // The same stream feeds both the System.Drawing copy and the WPF source
                        // shown in the control.
                        this.IconImage = System.Drawing.Image.FromStream(appImg.ImageMemStream);
                        this.image.Source = Func.ImageFromBuffer(appImg.ImageMemStream.GetBuffer());
                        // Hides the loading indicator once the icon is shown.
                        this.DownloadInfoIndicator.Visibility = Visibility.Hidden;

                        // Applies the same menu icon rules as LoadExistImage, so menu items
                        // created before the download finished also get the icon.
                        foreach (string key in MainContent.dict_custom_menu.Keys.ToList())
                        {
                            foreach (System.Windows.Controls.MenuItem menuItem in MainContent.dict_custom_menu[key])
                            {
                                if (menuItem.Tag != null && menuItem.Tag.ToString() == this.appId && menuItem.Icon == null)
                                {
                                    System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                                    img.Source = this.image.Source;
                                    img.Height = 16;
                                    img.Width = 16;
                                    menuItem.Icon = img;
                                    menuItem.Header = this.appName;
                                }
                                foreach (System.Windows.Controls.MenuItem menuItem2 in menuItem.Items)
                                {
                                    if (menuItem2.Tag != null && menuItem2.Tag.ToString() == this.appId && menuItem2.Icon == null)
                                    {
                                        System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                                        img.Source = this.image.Source;
                                        img.Height = 16;
                                        img.Width = 16;
                                        menuItem2.Icon = img;
                                        menuItem2.Header = this.appName;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Puts this item, the matching big-list entries and AppInfoPage2 back into their state
        /// before the download after a failure, then asks for the next queued update.
        /// </summary>
        private void downloadingWindow_OnFailedEvent(object sender, EventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.Normal, this, "[downloadingWindow_OnFailedEvent] appid=" + appId);
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        // Clears the gray overlay so the window can be used again.
                        MainContent.GrayWindow(false);

                        this.DownloadInfoIndicator2.Visibility = Visibility.Hidden;
                        isUpdateing = false;
                        // Re-enables only the first AppListItemBig with this appId.
                        foreach (AppListItemBig item in MainContent.list_appListItemBig)
                        {
                            if (item.appId == this.appId)
                            {
                                item.image.IsEnabled = true;
                                item.image.Opacity = 1;
                                break;
                            }
                        }
                        // Resets progress and restores the Install and Update labels so the user
                        // can retry.
                        this.data.Ratio = 0;
                        this.btn_install.Content = Func.GetResource("APPM.k1803", "Install").ToString();
                        this.btn_update.Content = Func.GetResource("APPM.k1804", "Update").ToString();
                        this.btn_install.IsEnabled = true;
                        this.btn_update.IsEnabled = true;
                        if (TSR)
                        {
                            this.btn_delete.IsEnabled = false;
                        }
                        else
                        {
                            this.btn_delete.IsEnabled = true;
                        }
                        this.btn_update.Visibility = Visibility.Visible;
                        this.btn_delete.Visibility = Visibility.Visible;
                        this.btn_cancel.Visibility = Visibility.Collapsed;

                        // If a valid AppInfo.xml still exists, the previous version is installed,
                        // so Execute is shown and Install hidden; otherwise both are re-enabled
                        // and their visibility is left as it was.
                        foreach (AppListItemBig2 appm in MainContent.list_appListItemBig2)
                        {
                            if (appm.appId == this.appId)
                            {
                                appm.data.Ratio = 0;
                                if (System.IO.File.Exists(MainContent.AppFilesPath + appId + "\\AppInfo.xml") && AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this, true) != null)
                                {
                                    appm.btn_install.Content = Func.GetResource("APPM.k2002", "Install").ToString();
                                    appm.btn_install.IsEnabled = true;
                                    appm.btn_execute.Content = Func.GetResource("APPM.k2001", "Execute").ToString();
                                    appm.btn_execute.IsEnabled = true;
                                    appm.btn_install.Visibility = Visibility.Collapsed;
                                    appm.btn_execute.Visibility = Visibility.Visible;

                                    // AppInfoPage2 is updated only when it is the current page and
                                    // shows this same app.
                                    if (AppInfoPage2.self != null && MainContent.self.Context.Content == AppInfoPage2.self && this.appId == AppInfoPage2.self.appId)
                                    {
                                        AppInfoPage2.self.btn_install.Content = Func.GetResource("APPM.k2002", "Install").ToString();
                                        AppInfoPage2.self.btn_install.IsEnabled = true;
                                        AppInfoPage2.self.btn_execute.Content = Func.GetResource("APPM.k2001", "Execute").ToString();
                                        AppInfoPage2.self.btn_execute.IsEnabled = true;
                                        AppInfoPage2.self.btn_install.Visibility = Visibility.Collapsed;
                                        AppInfoPage2.self.btn_execute.Visibility = Visibility.Visible;
                                    }
                                }
                                else
                                {
                                    appm.btn_install.Content = Func.GetResource("APPM.k2002", "Install").ToString();
                                    appm.btn_install.IsEnabled = true;
                                    appm.btn_execute.Content = Func.GetResource("APPM.k2001", "Execute").ToString();
                                    appm.btn_execute.IsEnabled = true;

                                    if (AppInfoPage2.self != null && MainContent.self.Context.Content == AppInfoPage2.self && this.appId == AppInfoPage2.self.appId)
                                    {
                                        AppInfoPage2.self.btn_install.Content = Func.GetResource("APPM.k2002", "Install").ToString();
                                        AppInfoPage2.self.btn_install.IsEnabled = true;
                                        AppInfoPage2.self.btn_execute.Content = Func.GetResource("APPM.k2001", "Execute").ToString();
                                        AppInfoPage2.self.btn_execute.IsEnabled = true;
                                    }
                                }
                                break;
                            }
                        }

                        // Hides the download indicator as the last step of the reset.
                        this.DownloadInfoIndicator.Visibility = Visibility.Hidden;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
                // Sent right after queueing the UI reset and not after it runs, so the next update
                // may begin before these controls change.
                Func.SendMessage(this, Define.MessageType.Global, null, "PleaseDoNextAppUpdate");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Download done and install starting: every button label on this item switches to
        /// Installing, and cancel is disabled because the install can no longer be cancelled.
        /// </summary>
        private void downloadingWindow_OnDownloadCompletedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    this.btn_install.Content = Func.GetResource("APPM.k948", "Installing").ToString();
                    this.btn_update.Content = Func.GetResource("APPM.k948", "Installing").ToString();
                    this.btn_cancel.Content = Func.GetResource("APPM.k948", "Installing").ToString();
                    this.btn_cancel.IsEnabled = false;
                    // The big-list entry and AppInfoPage2 use resource key APPM.k2003 for the same
                    // state, while this item uses APPM.k948.
                    foreach (AppListItemBig2 appm in MainContent.list_appListItemBig2)
                    {
                        if (appm.appId == this.appId)
                        {
                            appm.btn_install.Content = Func.GetResource("APPM.k2003", "Installing").ToString();
                            appm.btn_execute.Content = Func.GetResource("APPM.k2003", "Installing").ToString();

                            if (AppInfoPage2.self != null && MainContent.self.Context.Content == AppInfoPage2.self && this.appId == AppInfoPage2.self.appId)
                            {
                                AppInfoPage2.self.btn_install.Content = Func.GetResource("APPM.k2003", "Installing").ToString();
                                AppInfoPage2.self.btn_execute.Content = Func.GetResource("APPM.k2003", "Installing").ToString();
                            }
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
        /// <summary>
        /// Finishes an install: re-reads AppInfo.xml and, if it is valid, refreshes TSR, the
        /// panels, lists and menus, then runs the app if it was waiting to start; an unreadable
        /// file triggers a re-download unless cancel is still shown.
        /// </summary>
        private void downloadingWindow_OnInstalledCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.Normal, this, "[downloadingWindow_OnInstalledCompletedEvent] start");
                // Cleared on the calling thread before the UI work is queued.
                this.isUpdateing = false;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        Func.SystemLogger(Define.LogStatus.Normal, this, "[AppListItemSmall2] GetAppInfoMap 2 " + this.appId);
                        // A null map here means the install left no usable AppInfo.xml, which
                        // leads to the re-download branch below.
                        Property<string, string> appInfo = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appId + "\\AppInfo.xml", this, true);
                        if (appInfo != null)
                        {
                            // TSR is recomputed from the new install; a missing key or any value
                            // other than "1" turns it off.
                            if (appInfo.ContainsKey("TSR"))
                            {
                                if (appInfo["TSR"] == "1")
                                {
                                    TSR = true;
                                    this.btn_delete.IsEnabled = false;
                                }
                                else
                                {
                                    this.TSR = false;
                                }
                            }
                            else
                            {
                                this.TSR = false;
                            }

                            // Releases the next queued update and sends the current size of
                            // hash_update_app so update counters can refresh.
                            Func.SendMessage(this, Define.MessageType.Global, null, "PleaseDoNextAppUpdate");
                            Func.SendMessage(this, Define.MessageType.Global, MainContent.self.hash_update_app.Count, "RefreshUpdateCount");

                            // Drops this app from hash_layout_appid once it is installed.
                            if (MainContent.hash_layout_appid.ContainsKey(this.appId))
                            {
                                MainContent.hash_layout_appid.Remove(this.appId);
                            }
                            // A first install adds the item to the panel; an update leaves the
                            // existing entry where it is.
                            if (!AppManagement2.self.stackPanel.Children.Contains(this))
                            {
                                AppManagement2.self.AddItem(this.appId);
                            }
                            MainContent.self.AddAppMenuItem(this.appId, this.appName);

                            // From here on the offered version counts as installed.
                            this.appVersion = this.appNewVersion;
                            // NewAppManager "1" keeps its items in list_appListItemBig; an
                            // existing entry is refreshed and re-enabled, and a missing one is
                            // created, added to AppList2 and saved in the item order.
                            if (MainContent.NewAppManager == "1")
                            {
                                AppListItemBig appBig = null;
                                foreach (AppListItemBig tib in MainContent.list_appListItemBig)
                                {
                                    if (tib.appId == this.appId)
                                    {
                                        appBig = tib;
                                        appBig.appName = this.appName;
                                        appBig.image.ToolTip = this.appName;
                                        appBig.appNewVersion = appNewVersion;
                                        appBig.appVersion = appNewVersion;
                                        appBig.statusCode = statusCode;
                                        appBig.cate = cate;
                                        appBig.forceUpdate = forceUpdate;
                                        appBig.image.Source = this.image.Source;
                                        break;
                                    }
                                }
                                if (appBig==null)
                                {
                                    appBig = new AppListItemBig(appId, appName, appNewVersion, statusCode, cate, forceUpdate);
                                    MainContent.list_appListItemBig.Add(appBig);
                                    AppList2.self.AddAppListItem(appBig);
                                    MainContent.SaveAppItemOrder();
                                }
                                else
                                {
                                    appBig.image.IsEnabled = true;
                                    appBig.image.Opacity = 1;
                                }                               
                                // Rebuilds the app list so the new or changed entry is shown.
                                MainContent.self.UpdateAppList();
                            }
                            else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                            {
                                foreach (AppListItemBig2 p in MainContent.list_appListItemBig2)
                                {
                                    if (p.appId == this.appId)
                                    {
                                        p.btn_install.Visibility = Visibility.Collapsed;
                                        p.image_star.IsEnabled = true;
                                        p.appName = this.appName;
                                        p.image.ToolTip = this.appName;
                                        p.appNewVersion = appNewVersion;
                                        p.appVersion = appNewVersion;
                                        p.statusCode = statusCode;
                                        p.cate = cate;
                                        p.forceUpdate = forceUpdate;
                                        // The icon is copied only when one has loaded, so a
                                        // missing image does not blank the entry's picture.
                                        if (this.image.Source!=null)
                                        {
                                            p.image.Source = this.image.Source;
                                        }
                                        if (AppInfoPage2.self != null && MainContent.self.Context.Content == AppInfoPage2.self && this.appId == AppInfoPage2.self.appId)
                                        {
                                            AppInfoPage2.self.btn_install.Visibility = Visibility.Collapsed;
                                        }
                                        p.data.Ratio = 0;
                                        p.btn_install.Content = Func.GetResource("APPM.k2002", "Install").ToString();
                                        p.btn_install.IsEnabled = true;
                                        p.btn_execute.Content = Func.GetResource("APPM.k2001", "Execute").ToString();
                                        p.btn_execute.IsEnabled = true;

                                        if (AppInfoPage2.self != null && MainContent.self.Context.Content == AppInfoPage2.self && this.appId == AppInfoPage2.self.appId)
                                        {
                                            AppInfoPage2.self.btn_install.Content = Func.GetResource("APPM.k2002", "Install").ToString();
                                            AppInfoPage2.self.btn_install.IsEnabled = true;
                                            AppInfoPage2.self.btn_execute.Content = Func.GetResource("APPM.k2001", "Execute").ToString();
                                            AppInfoPage2.self.btn_execute.IsEnabled = true;
                                        }

                                        // COMINGSOON = "1" swaps Execute for a coming-soon button;
                                        // an APPEXE ending in ".url" gets the Go label instead of
                                        // Execute.
                                        try
                                        {
                                            string cs = "";
                                            if (appInfo.ContainsKey("COMINGSOON"))
                                            {
                                                cs = appInfo["COMINGSOON"];
                                            }
                                            if (cs == "1")
                                            {
                                                p.btn_execute.Visibility = Visibility.Collapsed;
                                                p.btn_comingSoon.Visibility = Visibility.Visible;
                                            }
                                            else
                                            {
                                                p.btn_execute.Visibility = Visibility.Visible;
                                                p.btn_comingSoon.Visibility = Visibility.Collapsed;

                                                if (appInfo.ContainsKey("APPEXE") && appInfo["APPEXE"].ToLower().EndsWith(".url"))
                                                {
                                                    p.btn_execute.Content = Func.GetResource("APPM.k2005", "Go").ToString();
                                                }
                                            }
                                        }
                                        catch (Exception f)
                                        {
                                        }
                                        break;
                                    }
                                }
                            }

                            // This item now shows only the delete button; install and update are
                            // hidden but enabled so they work if shown again later.
                            this.btn_install.Visibility = Visibility.Collapsed;
                            this.btn_update.Visibility = Visibility.Collapsed;
                            this.btn_delete.Visibility = Visibility.Visible;
                            this.btn_install.IsEnabled = true;
                            this.btn_update.IsEnabled = true;
                            if (TSR)
                            {
                                this.btn_delete.IsEnabled = false;
                            }
                            else
                            {
                                this.btn_delete.IsEnabled = true;
                            }
                            this.btn_cancel.Visibility = Visibility.Collapsed;
                            // Hides the new badge and shows the installed version, for example
                            // "V2.0".
                            this.border_new.Visibility = Visibility.Collapsed;
                            this.text_version.Text = "V" + appNewVersion;
                            this.data.Ratio = 0;
                            this.btn_install.Content = Func.GetResource("APPM.k1803", "Install").ToString();
                            this.btn_update.Content = Func.GetResource("APPM.k1804", "Update").ToString();

                            this.DownloadInfoIndicator2.Visibility = Visibility.Hidden;
                            this.image.Cursor = System.Windows.Input.Cursors.Hand;
                            this.image.IsHitTestVisible = true;

                            // If the app was queued to start after installing, it is launched
                            // through the big-list entry that matches the active manager mode, and
                            // the LoadApp message is used otherwise; without a queued start, the
                            // gray overlay is cleared.
                            if (MainContent.self.hash_waitToExec_app.ContainsKey(this.appId))
                            {
                                if (MainContent.NewAppManager == "1")
                                {
                                    foreach (AppListItemBig appbig in MainContent.list_appListItemBig)
                                    {
                                        if (appbig.appId == this.appId)
                                        {
                                            appbig.ExecuteApp("", true, false, true);
                                            break;
                                        }
                                    }
                                }
                                else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                                {
                                    foreach (AppListItemBig2 appbig in MainContent.list_appListItemBig2)
                                    {
                                        if (appbig.appId == this.appId)
                                        {
                                            appbig.ExecuteApp("", true, false, false);
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    Func.SendMessage(this, Define.MessageType.Global, this.appId, "LoadApp");
                                }
                            }
                            else
                            {
                                MainContent.GrayWindow(false);
                            }
                        }
                        else if (btn_cancel.Visibility != Visibility.Visible)
                        {
                            Func.SystemLogger(Define.LogStatus.Normal, this, "[downloadingWindow_OnInstalledCompletedEvent] info is null -> ReDownloadErrorApp " + this.appId);
                            MainContent.self.ReDownloadErrorApp(this.appId);
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles the four appId-suffixed groups registered in the constructor. Download percent p
        /// maps to p/2 and unzip percent to p/2 + 50; for example, download 60 gives 30 and unzip
        /// 40 gives 70.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "UpdateDownloadProgressBarValue" + this.appId)
                {
                    double downLen = double.Parse(MsgData.ToString()) / 2;
                    this.data.Ratio = downLen;
                    // The loading gif is assigned and shown only the first time progress goes
                    // above zero while it is hidden.
                    if (downLen > 0 && this.DownloadInfoIndicator.Visibility != Visibility.Visible)
                    {
                        this.DownloadInfoIndicator.GifSource = Prop.AppDictionariesAPath + "Images\\loading.gif";
                        this.DownloadInfoIndicator.Visibility = Visibility.Visible;
                    }
                }
                else if (Group.ToString() == "UpdateUnzipProgressBarValue" + this.appId)
                {
                    double downLen = double.Parse(MsgData.ToString()) / 2 + 50;
                    this.data.Ratio = downLen;
                    if (downLen > 0 && this.DownloadInfoIndicator.Visibility != Visibility.Visible)
                    {
                        this.DownloadInfoIndicator.GifSource = Prop.AppDictionariesAPath + "Images\\loading.gif";
                        this.DownloadInfoIndicator.Visibility = Visibility.Visible;
                    }
                }
                else if (Group.ToString() == "DisableAppListItem" + this.appId)
                {
                    // Disabling the whole control blocks clicks and drags, and the half opacity
                    // shows that state.
                    this.IsEnabled = false;
                    this.image.Opacity = 0.5;
                }
                else if (Group.ToString() == "EnableAppListItem" + this.appId)
                {
                    // Enabling also hides the loading indicator, so a cancelled or finished job
                    // leaves no spinner behind.
                    this.IsEnabled = true;
                    this.image.Opacity = 1;
                    this.DownloadInfoIndicator.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clicking the icon launches the app through its big-list entry, using list_appListItemBig
        /// when NewAppManager is "1" and list_appListItemBig2 for every other value. Clicks are
        /// ignored while cancel is visible or update is disabled; these loops do not stop at the
        /// first match, so every matching entry launches.
        /// </summary>
        public void image_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (this.btn_cancel.Visibility == Visibility.Visible)
                {
                    return;
                }
                if (!this.btn_update.IsEnabled)
                {
                    return;
                }
                if (MainContent.NewAppManager == "1")
                {
                    foreach (AppListItemBig appbig in MainContent.list_appListItemBig)
                    {
                        if (appbig.appId == this.appId)
                        {
                            appbig.ExecuteApp("", true, false, true);
                        }
                    }
                }
                else
                {
                    foreach (AppListItemBig2 appbig in MainContent.list_appListItemBig2)
                    {
                        if (appbig.appId == this.appId)
                        {
                            appbig.ExecuteApp("", true, false, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
