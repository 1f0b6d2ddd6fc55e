/*
 * Shows the detail page for one app. Each time the control loads, it clears the old content,
 * builds an info URL from the stored AppInfoUrl template, the app id and the UI language, and
 * fetches JSON on a background thread. The parsed fields go to this page and to the three shared
 * AppDetail panels through the Dispatcher, using the review or release block. Screenshots download
 * on their own threads and are inserted in index order as each finishes, while update notes are
 * split into per-version blocks. appId must be set before loading, because the URL, both button
 * lookups and the screenshot filter all use it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Threading;
using System.Drawing;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.IO;
using I4Framework;
using System.Windows.Threading;
using APPManager.Download;

namespace APPManager
{
    /// <summary>
    /// AppInfoPage2.xaml 的互動邏輯
    /// </summary>
    public partial class AppInfoPage2 : UserControl
    {
        #region Component

        /// <summary>
        /// Static reference to an instance of this page; the constructor does not assign it.
        /// </summary>
        public static AppInfoPage2 self;

        /// <summary>
        /// Identifies the shown app: fills the [APPID] placeholder, selects the matching list item
        /// for install and execute, and filters incoming screenshot results.
        /// </summary>
        public string appId;
        public string appName;
        public string appVersion;
        public string appNewVersion;
        public string statusCode;
        public bool isReview = false;
        public UserControl BackContent;
        public System.Drawing.Image IconImage;
        public bool isInstalled = false;
        public string appInstallPath;
        public string exeFileName;
        public string appRemoveExe;
        public string appDIR;
        public string zipEncodeName;
        public System.Text.Encoding appBinaryEncoding;
        public Frame BackFrame = null;
        public string timeStamp = "";
        public string cate;
        public bool isExternalApp = false;
        public string sid;

        /// <summary>
        /// Maps a version label to its formatted note lines, filled by SetUpdateInfo from the
        /// update_info text.
        /// </summary>
        private Dictionary<string,string> dict_updateInfo = new Dictionary<string,string>();

        #endregion

        #region AppInfoPage2
        /// <summary>
        /// Wires the tab, button and back handlers, then makes sure the three detail panels exist.
        /// </summary>
        public AppInfoPage2()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(AppInfoPage2_Loaded);
            text_Tab1.MouseLeftButtonUp += new MouseButtonEventHandler(text_Tab_MouseLeftButtonUp);
            text_Tab2.MouseLeftButtonUp += new MouseButtonEventHandler(text_Tab_MouseLeftButtonUp);
            text_Tab3.MouseLeftButtonUp += new MouseButtonEventHandler(text_Tab_MouseLeftButtonUp);
            btn_install.Click += new RoutedEventHandler(btn_install_Click);
            btn_execute.Click += new RoutedEventHandler(btn_execute_Click);
            image_back.MouseLeftButtonUp += new MouseButtonEventHandler(image_back_MouseLeftButtonUp);

            // The detail panels are created once and kept in their static self fields, so every
            // page instance shares the same three panels; that is why the Loaded handler clears
            // them before filling them again.
            if (AppDetail1.self == null)
            {
                AppDetail1.self = new AppDetail1();
            }
            if (AppDetail2.self == null)
            {
                AppDetail2.self = new AppDetail2();
            }
            if (AppDetail3.self == null)
            {
                AppDetail3.self = new AppDetail3();
            }
        }
        #endregion

        #region Methods

        #region Implement Method
        private void image_back_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Returns to the previous view through MainContent.ShowPage.
            MainContent.self.ShowPage(1, 1, "", "", true);
        }

        /// <summary>
        /// Install is forwarded to the small list item for this app; if no item in
        /// MainContent.list_appListItemSmall has the same appId, the click does nothing.
        /// </summary>
        private void btn_install_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (AppListItemSmall appLis in MainContent.list_appListItemSmall)
                {
                    if (appLis.appId == appId)
                    {
                        appLis.DoUpdate(null, 1, false, false, false, true);
                        // Only the first matching item is updated.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Launch works the same way: it looks up the matching big list item in
        /// list_appListItemBig2 and calls ExecuteApp on the first match only.
        /// </summary>
        private void btn_execute_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (AppListItemBig2 appLis in MainContent.list_appListItemBig2)
                {
                    if (appLis.appId == appId)
                    {
                        appLis.ExecuteApp("", true, false, false);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each tab TextBlock carries its tab number in Tag; a sender that is not a TextBlock, or
        /// has no Tag, is ignored.
        /// </summary>
        void text_Tab_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TextBlock tb = sender as TextBlock;
                if (tb == null)
                    return;
                if (tb.Tag == null)
                    return;
                string tab = tb.Tag.ToString();
                ChangeTab(tab);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the indicator under the chosen tab, hides the other two, and puts the matching
        /// shared panel into Context. Any value other than "1", "2" or "3" leaves everything
        /// unchanged.
        /// </summary>
        private void ChangeTab(string tab)
        {
            switch (tab)
            {
                case "1":
                    image_indicator1.Visibility = Visibility.Visible;
                    image_indicator2.Visibility = Visibility.Hidden;
                    image_indicator3.Visibility = Visibility.Hidden;
                    Context.Content = AppDetail1.self;
                    break;
                case "2":
                    image_indicator1.Visibility = Visibility.Hidden;
                    image_indicator2.Visibility = Visibility.Visible;
                    image_indicator3.Visibility = Visibility.Hidden;
                    Context.Content = AppDetail2.self;
                    break;
                case "3":
                    image_indicator1.Visibility = Visibility.Hidden;
                    image_indicator2.Visibility = Visibility.Hidden;
                    image_indicator3.Visibility = Visibility.Visible;
                    Context.Content = AppDetail3.self;
                    break;
            }
        }

        /// <summary>
        /// Blanks the header fields so that data from an app shown earlier does not stay visible
        /// while the new request is running.
        /// </summary>
        private void ClearData()
        {
            text_company.Text = "";
            text_appName.Text = "";
            text_version.Text = "";
            text_date.Text = "";
            text_appid.Text = "";
        }

        /// <summary>
        /// Runs on every load, not just the first, so the page and its panels are refilled each
        /// time the control enters the visual tree.
        /// </summary>
        private void AppInfoPage2_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearData();
                AppDetail1.self.ClearData();
                AppDetail2.self.ClearData();
                AppDetail3.self.ClearData();

                text_appid.Text = appId;
                // Each load starts on the first tab.
                ChangeTab("1");
                // When no AppInfoUrl is stored, the fields stay empty and nothing is requested.
                string AppInfoUrl = Func.GetAppGlobalPermanentData("AppInfoUrl", "", false);
                if (AppInfoUrl != "")
                {
                    // Maps the app culture to the language code put into the URL. For example,
                    // "zh-CHT" lowercases to "zh-cht" and gives "zh_tw"; any culture not listed
                    // falls back to "en_us".
                    string lang = "en_us";
                    if (Prop.AppCulture.ToLower() == "zh-cht")
                        lang = "zh_tw";
                    else if (Prop.AppCulture.ToLower() == "zh-chs")
                        lang = "zh_cn";
                    AppInfoUrl = AppInfoUrl.Replace("[APPID]",appId).Replace("[LANG]",lang);
                    // The blocking HTTP call runs on a new thread so the UI is not held up. Any
                    // failure there is logged by the inner catch, because exceptions on that
                    // thread never reach the outer try.
                    new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(AppInfoUrl);
                            // A proxy configured in MainContent is used when present; otherwise
                            // the request keeps the default proxy.
                            if (MainContent.m_proxy != null)
                            {
                                request.Proxy = MainContent.m_proxy;
                            }
                            request.Method = "GET";
                            // No persistent connection is kept, and no "Expect: 100-continue"
                            // handshake is sent.
                            request.KeepAlive = false;
                            request.ServicePoint.Expect100Continue = false;
                            request.ContentType = "text/plain";
                            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                            using (Stream stream = response.GetResponseStream())
                            {
                                if (stream == null)
                                {
                                    stream.Close();
                                    return;
                                }

                                // The response body is read as UTF-8 text and then closed before
                                // parsing.
                                var enc = System.Text.Encoding.GetEncoding("utf-8");
                                StreamReader streamReader = new StreamReader(stream, enc);
                                string returnString = streamReader.ReadToEnd();
                                streamReader.Close();
                                stream.Close();
                                var isReview = false;
                                if (returnString != null)
                                {
                                    // The body must be a JSON object; an array or other top-level
                                    // value makes the JObject cast throw, and that exception is
                                    // logged.
                                    var data = JsonConvert.DeserializeObject(returnString);
                                    JObject obj = (JObject)data;
                                    // WPF controls may only be changed on their owning thread, so
                                    // all writes to the page and panels are queued on the
                                    // Dispatcher at Background priority.
                                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                    {
                                        // The JObject indexer returns null for a missing key, so
                                        // each field is written only when the key is present.
                                        if (obj["company"] != null)
                                        {
                                            text_company.Text = obj["company"].ToString();
                                        }
                                        if (obj["appname"] != null)
                                        {
                                            text_appName.Text = obj["appname"].ToString();
                                        }
                                        if (obj["highlights"] != null)
                                        {
                                            AppDetail2.self.text_highlight.Text = obj["highlights"].ToString();
                                        }
                                        JObject releaseObj = null;
                                        // A review build reads the "review" block and marks
                                        // screenshots as review. If that block is missing or is
                                        // not an object, the check below falls back to "release"
                                        // and clears the review flag.
                                        if (MainContent.isReviewVersion)
                                        {
                                            releaseObj = obj["review"] as JObject;
                                            isReview = true;
                                        }
                                        else
                                        {
                                            releaseObj = obj["release"] as JObject;
                                            isReview = false;
                                        }
                                        if (releaseObj == null)
                                        {
                                            releaseObj = obj["release"] as JObject;
                                            isReview = false;
                                        }
                                        if (releaseObj != null)
                                        {

                                            if (releaseObj["version"] != null)
                                            {
                                                text_version.Text = releaseObj["version"].ToString();
                                            }
                                            if (releaseObj["updatedAt"] != null)
                                            {
                                                // Only the date part before the first space is kept,
                                                // with dashes turned into slashes; "YYYY-MM-DD
                                                // hh:mm:ss" is shown as "YYYY/MM/DD".
                                                text_date.Text = releaseObj["updatedAt"].ToString().Split(' ')[0].Replace("-", "/");
                                            }
                                            if (releaseObj["description"] != null)
                                            {
                                                // The same description goes into both description
                                                // fields of the first panel.
                                                AppDetail1.self.text_description.Text = releaseObj["description"].ToString();
                                                AppDetail1.self.text_description_all.Text = releaseObj["description"].ToString();
                                            }
                                            if (releaseObj["screenshot1"] != null)
                                            {
                                                // Each of up to five screenshots is fetched
                                                // separately with its position 0–4, and that
                                                // position later fixes its order in the strip.
                                                StartDownloadScreen(releaseObj["screenshot1"].ToString(), isReview, 0);
                                            }
                                            if (releaseObj["screenshot2"] != null)
                                            {
                                                StartDownloadScreen(releaseObj["screenshot2"].ToString(), isReview, 1);
                                            }
                                            if (releaseObj["screenshot3"] != null)
                                            {
                                                StartDownloadScreen(releaseObj["screenshot3"].ToString(), isReview, 2);
                                            }
                                            if (releaseObj["screenshot4"] != null)
                                            {
                                                StartDownloadScreen(releaseObj["screenshot4"].ToString(), isReview, 3);
                                            }
                                            if (releaseObj["screenshot5"] != null)
                                            {
                                                StartDownloadScreen(releaseObj["screenshot5"].ToString(), isReview, 4);
                                            }
                                            if (releaseObj["update_info"] != null)
                                            {
                                                SetUpdateInfo(releaseObj["update_info"].ToString());
                                            }
                                        }
                                    }));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    })).Start();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Splits update notes into version blocks. A line starting with "version:" (ASCII or
        /// full-width colon, any case) begins a new block, and the lines that follow become its
        /// content. For example, "Version: 1.1\r\nFixed crash\r\n&gt; Added tab" gives key "1.1"
        /// with content "&gt; Fixed crash" and "&gt; Added tab" on separate lines.
        /// </summary>
        private void SetUpdateInfo(string msg)
        {
            try
            {
                // Entries from any earlier call are dropped before parsing.
                dict_updateInfo.Clear();
                if (msg != "")
                {
                    // Lines are split only on "\r\n"; text that uses bare "\n" stays as a single
                    // line.
                    string[] msg_aryLine = msg.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    string versionCurr = "";
                    string content = "";
                    foreach (string line in msg_aryLine)
                    {
                        try
                        {
                            // Only empty lines are skipped; lines made only of spaces are kept.
                            if (line.Length == 0) continue;
                            if (line.Trim().ToLower().StartsWith("version:") || line.Trim().ToLower().StartsWith("version："))
                            {
                                // A new header closes the block in progress, which is then saved
                                // under its version.
                                if (versionCurr != "")
                                {
                                    dict_updateInfo[versionCurr] = content;
                                    versionCurr = "";
                                    content = "";
                                }

                                // Both header forms are 8 characters long, so Substring(8) removes
                                // either one. For example, "Version: 2.0" gives "2.0". Any
                                // "Update:" or "Update：" in the label is replaced by the text
                                // GetResource returns for APPM.k2213.
                                versionCurr = line.Trim().Substring(8).Trim().Replace("Update:", Func.GetResource("APPM.k2213", "Update: ").ToString().Trim()).Trim().Replace("Update：", Func.GetResource("APPM.k2213", "Update: ").ToString().Trim());
                            }
                            else
                            {
                                if (content != "")
                                {
                                    content += Environment.NewLine;
                                }
                                // Every content line is prefixed with "> " unless it already
                                // starts with ">".
                                content += line.Trim().StartsWith(">") ? line.Trim() : "> " + line.Trim();
                                if (msg_aryLine.Last() == line)
                                {
                                    dict_updateInfo[versionCurr] = content;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // If one line fails, the line and the error are logged and parsing
                            // continues with the next line.
                            Func.SystemLogger(Define.LogStatus.ERROR, this, line);
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            
                        }
                    }
                    // The block still open after the last line is saved as well, even when the
                    // message ends with a line break or blank lines.
                    if (versionCurr != "")
                    {
                        dict_updateInfo[versionCurr] = content;
                    }
                }
                // The show-all control is made visible only when there is more than one version
                // block.
                if(dict_updateInfo.Count > 1)
                {
                    AppDetail3.self.text_showAll.Visibility = Visibility.Visible;
                }
                if (dict_updateInfo.Count > 0)
                {
                    // The keys and values are copied into lists so the first entry and the
                    // remaining entries can be read by position.
                    List<string> keys = dict_updateInfo.Keys.Cast<string>().ToList();
                    List<string> values = dict_updateInfo.Values.Cast<string>().ToList();
                    // The first entry fills the fixed version control of the third panel. Each
                    // further entry gets a new VersionUpdateInfo with a 30-unit top margin, added
                    // to stackPanel_all.
                    AppDetail3.self.versionUpdateInfo.text_version.Text = Func.GetResource("APPM.k2210", "Version: ").ToString() + keys[0];
                    AppDetail3.self.versionUpdateInfo.text_info.Text = values[0];
                    for (int i = 1; i < keys.Count; i++)
                    {
                        string versionCurrent = keys[i];
                        string content = values[i];
                        VersionUpdateInfo vui = new VersionUpdateInfo();
                        vui.text_version.Text = Func.GetResource("APPM.k2210", "Version: ").ToString() + versionCurrent;
                        vui.text_info.Text = content;
                        vui.Margin = new Thickness(0, 30, 0, 0);
                        AppDetail3.self.stackPanel_all.Children.Add(vui);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Downloads one screenshot on its own STA thread, so several can run in parallel and
        /// finish in any order. An empty file name is skipped. The result comes back through the
        /// completed and failed handlers, which use the index given here.
        /// </summary>
        private void StartDownloadScreen(string fileName, bool isReview, int index, bool showLoading = true)
        {
            if (fileName != "")
            {
                Thread t = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        // The index travels with the AppScreen so that the completed handler knows
                        // the slot of each image.
                        AppScreen appScreen = new AppScreen() { index = index };
                        appScreen.OnCompletedEvent += appScreen_OnCompletedEvent;
                        appScreen.OnFailedEvent += appScreen_OnFailedEvent;
                        appScreen.Download(appId, isReview, fileName);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
            }
        }

        /// <summary>
        /// Failed downloads are only logged, and only when the arguments are I4EventArgs.
        /// </summary>
        void appScreen_OnFailedEvent(object sender, EventArgs e)
        {
            I4EventArgs i4e = e as I4EventArgs;
            if (i4e == null)
                return;

            Func.SystemLogger(Define.LogStatus.ERROR, this, i4e.Data.ToString());
        }

        /// <summary>
        /// Adds a finished screenshot on the UI thread at ContextIdle priority, because the event
        /// can be raised on the download thread.
        /// </summary>
        void appScreen_OnCompletedEvent(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    AppScreen appScreen = sender as AppScreen;
                    if (appScreen == null)
                        return;
                    // A result for another app is dropped; this can happen when the page has moved
                    // to a different app while an earlier download was still running.
                    if (appScreen.AppId != appId)
                        return;
                    int index = appScreen.index;
                    // The same stream is read twice: once into a System.Drawing image kept in
                    // IconImage, and once from its buffer into the WPF image source.
                    IconImage = System.Drawing.Image.FromStream(appScreen.ImageMemStream);
                    System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                    img.Source = Func.ImageFromBuffer(appScreen.ImageMemStream.GetBuffer());
                    // The screenshot index is kept in Tag, which the ordering below reads back
                    // from every child.
                    img.Tag = index;
                    bool checkadd = false;
                    // Inserts the image before the first existing image with a larger index. For
                    // example, with tags [0, 3] and new index 1, it goes in at position 1 to give
                    // [0, 1, 3]. Later larger tags only set checkadd again, because Contains
                    // blocks a second insert.
                    List<System.Windows.Controls.Image> existList = AppDetail1.self.stackPanel_screenShot.Children.Cast<System.Windows.Controls.Image>().ToList();
                    foreach (System.Windows.Controls.Image img1 in existList)
                    {
                        int indexCurrent = int.Parse(img1.Tag.ToString());
                        if (index < indexCurrent)
                        {
                            int idx = AppDetail1.self.stackPanel_screenShot.Children.IndexOf(img1);
                            if (!AppDetail1.self.stackPanel_screenShot.Children.Contains(img))
                            {
                                AppDetail1.self.stackPanel_screenShot.Children.Insert(idx, img);
                            }
                            checkadd = true;
                        }
                    }
                    // When no existing image has a larger index, the new image goes at the end.
                    if (!checkadd)
                    {
                        AppDetail1.self.stackPanel_screenShot.Children.Add(img);
                    }
                    // Margins are set again after each insert: every image gets a 20-unit right
                    // gap except the last one, so with three images the first two have 20 and the
                    // third has 0.
                    for (int i = 0; i < AppDetail1.self.stackPanel_screenShot.Children.Count; i++)
                    {
                        System.Windows.Controls.Image image = AppDetail1.self.stackPanel_screenShot.Children[i] as System.Windows.Controls.Image;
                        
                        if (i == AppDetail1.self.stackPanel_screenShot.Children.Count - 1)
                        {
                            image.Margin = new Thickness(0, 0, 0, 8);
                        }
                        else
                        {
                            image.Margin = new Thickness(0, 0, 20, 8);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
        #endregion
        #endregion
    }
}
