/*
 * Shows up to ten tag images for one app in the Image slots image0 to image9, each with its tag
 * name as a tooltip. StartLoadTag is the entry point and needs appid set first. It prepares the
 * app's folder under MainContent.AppTagsPath, then loads each tag from a cached file in that
 * folder or starts a background download for it. Each download runs on its own STA thread. Its
 * completion handler returns to the dispatcher, saves the image into the same folder and fills the
 * slot, so cached and downloaded images both end in AddTagImage.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;

namespace APPManager
{
    public partial class AppTag : UserControl
    {
        /// <summary>
        /// Must be set before StartLoadTag; while it is empty StartLoadTag does nothing.
        /// </summary>
        public string appid = "";
        /// <summary>
        /// Folder for this app's cached tag images, ending in a backslash. StartLoadTag sets it,
        /// and the download completion handler writes into it later.
        /// </summary>
        public string dirPath = "";

        public AppTag()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 開始取得功能
        /// </summary>
        public void StartLoadTag(JArray jarray_tag = null)
        {
            try
            {
                if (appid == "")
                    return;

                dirPath = MainContent.AppTagsPath + appid + "\\";
                if (!Directory.Exists(dirPath))
                    Directory.CreateDirectory(dirPath);

                // Without a tag list only the folder is prepared, and the slots keep whatever they
                // showed before.
                if (jarray_tag != null)
                {
                    // The list is walked on the UI thread at ContextIdle priority, so the slot
                    // updates wait behind higher-priority dispatcher work.
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        try
                        {
                            int idx = 0;
                            foreach (JObject jobj in jarray_tag)
                            {
                                // idx advances once per entry placed in a slot, so at most ten
                                // entries, idx 0 to 9, are used and the rest are ignored.
                                if (idx > 9)
                                    break;

                                string id = "";
                                string name = "";
                                string url1 = "";
                                if (jobj["id"] != null)
                                {
                                    id = jobj["id"].ToString();
                                }
                                if (jobj["name"] != null)
                                {
                                    name = jobj["name"].ToString();
                                }
                                if (jobj["url1"] != null)
                                {
                                    url1 = jobj["url1"].ToString();
                                }

                                // An entry lacking id, name or url1 ends the whole pass through
                                // return, not just this entry. Later entries and the slot clearing
                                // below are then skipped.
                                if (id == "" || name == "" || url1 == "")
                                    return;

                                // url1 is also the cache file name. If that file already exists in
                                // dirPath the image is read from disk; otherwise it is downloaded
                                // without the review flag.
                                if (!File.Exists(dirPath + url1))
                                {
                                    StartDownloadTagImage(url1, false, idx, name, false);
                                }
                                else
                                {
                                    ImageSource ims = I4Framework.Func.GetImageFromFile(this, dirPath + url1, System.Drawing.Imaging.ImageFormat.Png, true);
                                    AddTagImage(ims, idx, name);
                                }
                                idx++;
                            }
                            int jarray_count = jarray_tag.Count;
                            // Clears the slots past the end of the list. With 4 tags, image9 down
                            // to image4 are emptied; with 10 or more tags nothing is cleared.
                            for (int i = 9; i >= jarray_count; i--)
                            {
                                if (this.FindName("image" + i) is System.Windows.Controls.Image image)
                                {
                                    image.Source = null; image.ToolTip = "";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LogError, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LogError, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// 開始下載標幟圖片
        /// </summary>
        /// <param name="fileName">檔名</param>
        /// <param name="isReview">是否為檢視</param>
        private void StartDownloadTagImage(string fileName, bool isReview, int index, string name, bool showLoading = true)
        {
            if (fileName != "")
            {
                // Each image gets its own thread, so several downloads can run at once.
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        var appScreen = new Download.AppScreen()
                        {
                            index = index,
                            name = name
                        };
                        //訂閱
                        appScreen.OnCompletedEvent += appScreen_OnCompletedEvent;
                        appScreen.OnFailedEvent += appScreen_OnFailedEvent;
                        //開始下載檔案
                        appScreen.Download("APPManager", isReview, fileName);
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LogError, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }));
                // The apartment state has to be set before Start; the thread runs as STA.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }
        /// <summary>
        /// 下載失敗事件
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void appScreen_OnFailedEvent(object sender, System.EventArgs e)
        {
            // Only I4EventArgs carry a Data payload to log; other argument types are ignored.
            if (!(e is I4Framework.I4EventArgs _EventArgs))
                return;
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LogError, this, new[] { _EventArgs.Data.ToString() });
        }
        /// <summary>
        /// 下載完成事件
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void appScreen_OnCompletedEvent(object sender, System.EventArgs e)
        {
            // Completion is reported from the download's worker thread, so the work is posted back
            // to the dispatcher before any control is touched.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    if (!(sender is Download.AppScreen appScreen))
                        return;
                    int index = appScreen.index;
                    string name = appScreen.name;
                    string imagaFileName = appScreen.imageFileName;
                    System.IO.MemoryStream wsStream = appScreen.ImageMemStream;
                    //將檔案存起來
                    System.Drawing.Image.FromStream(wsStream).Save(dirPath + imagaFileName, System.Drawing.Imaging.ImageFormat.Png);
                    // The stream is first saved to disk as a PNG under dirPath, where StartLoadTag
                    // looks for cached images. Its buffer then becomes the displayed ImageSource.
                    ImageSource ims = I4Framework.Func.ImageFromBuffer(wsStream.GetBuffer());
                    AddTagImage(ims, index, name);
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LogError, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
        }
        /// <summary>
        /// 加入標籤的圖片
        /// </summary>
        /// <param name="source"></param>
        /// <param name="index"></param>
        /// <param name="name"></param>
        private void AddTagImage(ImageSource source, int index, string name)
        {
            //取得image
            try
            {
                // Slots are found by name, so an index outside 0 to 9 matches no Image and changes
                // nothing.
                if (this.FindName("image" + index) is System.Windows.Controls.Image image)
                {
                    image.Source = source;
                    image.ToolTip = name;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LogError, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
