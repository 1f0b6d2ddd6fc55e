/*
 * Shows one app as a clickable tile. The constructor stores the app's identity, works out
 * isReview, shows the icon when the app's AppInfo.xml exists under MainContent.AppFilesPath, and
 * wires the mouse handlers. Clicking the border or the icon calls ExecuteApp, which reads
 * AppInfo.xml and passes the resolved executable to MainContent.self.ExecuteApp. Clicking the star
 * flips favorite and calls AddToFavorite, which updates the shared MainContent.FavoriteApps list
 * and AppManagement2.self, then rewrites favorite_apps.txt from the tiles in
 * MainContent.list_appListItemBig.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using APPManager.Download;
using I4Framework;
using I4Framework.Serializable;

namespace APPManager
{
    /// <summary>
    /// AppListItemBig.xaml 的互動邏輯
    /// </summary>
    public partial class AppListItemBig : UserControl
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
        /// <summary>
        /// Mirrors whether appId is in MainContent.FavoriteApps. It is set from that list in the
        /// constructor and flipped by the star handlers before AddToFavorite syncs the list.
        /// </summary>
        public bool favorite = false;
        /// <summary>
        /// The attribute only describes a default. The property starts as None because None is the
        /// enum's zero value, and the constructor sets Copy only for installed apps.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(DragDropEffects.None)]
        public DragDropEffects dragDropEffect { get; set; }

        public AppListItemBig(String appid, String appname, String appnewversion, String status_code, String cate, String force_update)
        {
            this.InitializeComponent();

            this.appId = appid;
            this.appName = appname;
            this.appNewVersion = appnewversion;
            this.statusCode = status_code;
            this.cate = cate;
            this.forceUpdate = force_update;

            // isReview is true when UpdateBeta is "2", or when it is "1" and OnlyRelease is "0".
            // The lookup defaults to "1", so UpdateBeta "1" with no OnlyRelease setting gives
            // false, as does any other UpdateBeta value.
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

            Func.SystemLogger(Define.LogStatus.DEBUG, null, "14 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview", "0") + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0").ToString());

            this.text.Text = appName;
            // Only apps whose AppInfo.xml exists under AppFilesPath get the icon, an IconFileName
            // and the Copy drag effect. For other apps these keep their initial values.
            if (File.Exists(MainContent.AppFilesPath + appid + "\\AppInfo.xml"))
            {
                LoadExistImage();
                IconFileName = MainContent.AppFilesPath + appid + "\\AppImg.ico";
                this.dragDropEffect = DragDropEffects.Copy;
            }


            this.border.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(border_MouseLeftButtonUp);
            this.image.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(image_MouseLeftButtonUp);
            this.image_star.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(image_star_MouseLeftButtonUp);

            if (MainContent.FavoriteApps.Contains(appid))
            {
                image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/star1.png");
                favorite = true;
            }
        }

        /// <summary>
        /// Flips favorite and shows star1 for a favorite or star2 otherwise. The flag must change
        /// before AddToFavorite runs, because AddToFavorite branches on it.
        /// </summary>
        private void image_star_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (favorite)
            {
                favorite = false;
                image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/star2.png");
            }
            else
            {
                favorite = true;
                image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/star1.png");
            }
            AddToFavorite();
            // Marking the event handled stops the routed MouseLeftButtonUp from bubbling on to
            // ancestor elements' handlers.
            e.Handled = true;
        }

        private void image_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ExecuteApp();
            e.Handled = true;
        }

        private void border_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ExecuteApp();
            e.Handled = true;
        }

        private void image_star_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (favorite)
            {
                favorite = false;
                image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/star2.png");
            }
            else
            {
                favorite = true;
                image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/star1.png");
            }
            AddToFavorite();
            e.Handled = true;
        }

        /// <summary>
        /// Brings the shared list and AppManagement2.self in line with favorite, then rewrites the
        /// whole favorites file. The Contains guards keep repeated calls from adding a duplicate id
        /// or failing a removal.
        /// </summary>
        private void AddToFavorite()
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

            // This StreamWriter constructor overwrites an existing file instead of appending, so
            // each call replaces the file with the line built below.
            StreamWriter sw = new StreamWriter(Prop.AppGlobalRootPath + "favorite_apps.txt");

            String tmp = "";
            // Builds one line of comma-separated "id;name" pairs in FavoriteApps order, taking
            // each name from the matching tile. For example, FavoriteApps [A, B] with tiles A
            // "Calc" and B "Notes" gives "A;Calc,B;Notes". Ids with no tile in list_appListItemBig
            // are left out, and an empty list writes an empty line.
            foreach (String id in MainContent.FavoriteApps)
            {
                foreach (AppListItemBig item in MainContent.list_appListItemBig)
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

        /// <summary>
        /// Launches the installed app. A non-empty ExeName replaces the path built from
        /// AppInfo.xml. The method returns silently when AppInfo.xml is in neither
        /// MainContent.appPath nor MainContent.ExternalPath, or when it yields no map.
        /// </summary>
        public void ExecuteApp(String ExeName = "", bool askUpdate = true, bool doNotShowLoading = false, bool registerTCore = true)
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

            // The path is appPath followed by APPDIR and APPEXE. For example, appPath "...\\A1\\",
            // APPDIR "bin" and APPEXE "run.exe" give "...\\A1\\bin\\run.exe".
            String exeName = appPath + AppInfoMap["APPDIR"] + "\\" + AppInfoMap["APPEXE"];
            if (ExeName != "")
            {
                exeName = ExeName;
            }

            // A name registered in MainContent.dict_appName for this appId takes precedence over
            // APPNAME from the file.
            String AppName = AppInfoMap["APPNAME"];
            if (MainContent.dict_appName.ContainsKey(appId))
            {
                AppName = MainContent.dict_appName[appId];
            }

            String cate = AppInfoMap.ContainsKey("CATE") ? AppInfoMap["CATE"] : "";
            // A missing CATE gives an empty category, and a missing FORCE gives "0".
            String force_update = AppInfoMap.ContainsKey("FORCE") ? AppInfoMap["FORCE"] : "0";

            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ExecuteApp] ExecuteApp " + appId);

            MainContent.self.ExecuteApp(exeName, appId, cate, "", AppName, false, force_update, askUpdate, null, null, "", "", true, registerTCore, "", doNotShowLoading);
        }

        /// <summary>
        /// Sets the tile icon from AppImg.png in the app's AppFilesPath folder. If that file is
        /// absent, the image is left as it was.
        /// </summary>
        public void LoadExistImage()
        {
            String appIconPath = MainContent.AppFilesPath + appId + "\\";
            if (File.Exists(appIconPath + "AppImg.png"))
            {
                this.image.Source = Func.GetImageFromFile(this, appIconPath + "AppImg.png");
            }
        }
    }
}
