/*
 * Shows the newest entries of a local system message log as a list of item controls, ten at a
 * time, and can narrow them to one numeric message type. A type button or radio button calls
 * ChangeType, which stores the filter and has ReadMessageLog re-read the whole file, reverse it so
 * the newest lines come first, and show the first ten lines that pass the filter. The list_msg and
 * index fields record how far parsing has got, so AddMoreItem can carry on from there when the
 * scroll viewer reaches the bottom. AddLogItem builds each row and can also be called from outside
 * with isRealTime set, to put a new entry at the top.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace APPManager
{
    /// <summary>
    /// SystemMessageLogViewer.xaml 的互動邏輯
    /// </summary>
    public partial class SystemMessageLogViewer : UserControl
    {
        /// <summary>
        /// Active type filter. 0 shows every entry; any other value keeps only lines whose parsed
        /// type equals it. ReadMessageLog, AddMoreItem and AddLogItem all read it.
        /// </summary>
        private int m_type = 0;

        /// <summary>
        /// Sets the theme styles and which type buttons are visible. Under local login it also does
        /// the first load, by going through btn_Click.
        /// </summary>
        public SystemMessageLogViewer()
        {
            InitializeComponent();

            #region UI

            // In the dark theme btn1 starts with the selected style, which matches m_type's
            // starting value of 0. In the light theme the styles are left as the XAML sets them
            // until the first btn_Click.
            if (MainContent.AppExtendedResources == "Dark")
            {
                border.Background = new BrushConverter().ConvertFromString("#252525") as Brush;
                grid.Background = new BrushConverter().ConvertFromString("#2D2D30") as Brush;

                btn1.Style = Func.GetResource("APPM.SystemSettingItemSmall2_Selected") as Style;
                btn2.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as Style;
                btn3.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as Style;
                btn4.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as Style;
                btn5.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as Style;
                btn6.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as Style;
                btn7.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as Style;
                btn8.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as Style;
                btn9.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as Style;

                border_loading.Background = Func.GetResource("MainPageBG") as SolidColorBrush;
            }

            // btn8 is shown only when at least one of the two executable paths is non-empty.
            if (Common.mc_exe32 != "" || Common.mc_exe64 != "")
            {
                btn8.Visibility = Visibility.Visible;
            }
            else
            {
                btn8.Visibility = Visibility.Collapsed;
            }

            // In local-login mode only btn2 stays visible among btn1 to btn8. btn9 is not touched
            // here, so it keeps the visibility set above or in XAML.
            if (Common.UseLocalLogin == "1")
            {
                btn1.Visibility = Visibility.Collapsed;
                btn2.Visibility = Visibility.Visible;
                btn3.Visibility = Visibility.Collapsed;
                btn4.Visibility = Visibility.Collapsed;
                btn5.Visibility = Visibility.Collapsed;
                btn6.Visibility = Visibility.Collapsed;
                btn7.Visibility = Visibility.Collapsed;
                btn8.Visibility = Visibility.Collapsed;

                // Calling the click handler directly highlights btn2 and loads the log filtered by
                // btn2's Tag. A null event args is fine because btn_Click reads only the sender.
                btn_Click(btn2, null);
            }

            #endregion
        }

        /// <summary>
        /// Single entry point for changing the filter. Every change throws away the loaded entries
        /// and re-reads the file from the start, so the paging state is never reused across
        /// filters.
        /// </summary>
        public void ChangeType(int type)
        {
            try
            {
                this.m_type = type;

                ReadMessageLog();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Radio-button version of btn_Click. It changes the filter without restyling the buttons.
        /// </summary>
        private void radioBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton rb = sender as RadioButton;
                // IsChecked is a nullable bool, so comparing it with true treats both the
                // indeterminate and unchecked states as "do nothing".
                if (rb.IsChecked == true)
                {
                    // A Tag that is missing or not an integer throws here. The catch below logs it
                    // and the current filter stays as it was.
                    int type = int.Parse(rb.Tag.ToString());
                    ChangeType(type);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Every line of the log file, newest first once ReadMessageLog has reversed it, with "{,}"
        /// already turned into line breaks.
        /// </summary>
        private List<string> list_msg = new List<string>();
        /// <summary>
        /// Position in list_msg of the last line looked at, whether or not it was shown.
        /// AddMoreItem starts at index + 1. The value -1 means nothing has been looked at yet.
        /// </summary>
        private int index = -1;

        /// <summary>
        /// Rebuilds the view from scratch: it clears the rows and paging state, reads the file
        /// again and shows up to 10 matching entries. If the file is missing, the list is simply
        /// left empty.
        /// </summary>
        private void ReadMessageLog()
        {
            // The rows, the cached lines and the paging index are reset together so that
            // AddMoreItem never adds rows after a different filter's results.
            stackPanel.Children.Clear();
            list_msg.Clear();
            index = -1;
            // Scrolling back to the top before refilling keeps the ScrollChanged handler from
            // reading the old bottom position as a request for more rows.
            scrollViewer.ScrollToVerticalOffset(0);

            try
            {
                // The log file sits in a Logs folder under the application's global root path.
                string file = I4Framework.Prop.AppGlobalRootPath + "\\Logs\\SystemMessageLog.txt";

                if (System.IO.File.Exists(file))
                {
                    System.IO.StreamReader sr = new System.IO.StreamReader(file);

                    string line = null;

                    // Each physical line is one entry. Replacing "{,}" restores the line breaks
                    // that an entry's message text holds inside a single line.
                    while ((line = sr.ReadLine()) != null)
                    {
                        //將 "{,}" 換成換行
                        line = line.Replace("{,}", Environment.NewLine);
                        list_msg.Add(line);
                    }

                    sr.Close();

                    //反轉
                    list_msg.Reverse();

                    // Counts only the entries actually handed to AddLogItem. Lines that are
                    // skipped or filtered out do not count toward the page of 10.
                    int nShow = 0;

                    //最新的10筆
                    for (int i = 0; i < list_msg.Count; i++)
                    {
                        try
                        {
                            // This check runs before index is updated, so after ten shown entries
                            // index points at the tenth shown line and AddMoreItem resumes right
                            // after it.
                            if (nShow >= 10)
                            {
                                break;
                            }

                            // index moves forward even for lines that turn out to be skipped,
                            // filtered out or broken, so none of them is parsed again on the next
                            // page.
                            index = i;

                            // Fields are closed by ']'. For example "[D][1][5][app][T][u]hello"
                            // splits into 7 parts, "[D", "[1", "[5", "[app", "[T", "[u" and
                            // "hello", and each field keeps its leading '[' until it is stripped
                            // below.
                            string[] arr = list_msg[i].Split(']');

                            // These defaults matter for the shorter formats: type "0" and code "0"
                            // still parse as integers, and an empty url keeps the link hidden in
                            // AddLogItem.
                            string title = "";
                            string time = "";
                            string date = "";
                            string appid = "";
                            string type = "0";
                            string code = "0";
                            string msg = "";
                            string url = "";

                            // 7 or more parts give date/time, type, code, appid, title, url and
                            // message, in that order. With 6 parts there is no url, with 5 there
                            // is no code, and with 4 there is neither type nor code.
                            if (arr.Length > 6)
                            {
                                date = arr[0];
                                time = arr[0];
                                type = arr[1];
                                code = arr[2];
                                appid = arr[3];
                                title = arr[4];
                                url = arr[5];
                                // Splitting also cut the message at any ']' inside it. This loop
                                // joins the remaining parts back together with ']' so that
                                // brackets inside the message text survive.
                                for (int j = 6; j < arr.Length; j++)
                                {
                                    if (msg.Length > 0)
                                    {
                                        msg += "]";
                                    }

                                    msg += arr[j];
                                }
                            }
                            else if (arr.Length > 5)
                            {
                                // Six parts: the same layout as above, minus the url field.
                                date = arr[0];
                                time = arr[0];
                                type = arr[1];
                                code = arr[2];
                                appid = arr[3];
                                title = arr[4];
                                for (int j = 5; j < arr.Length; j++)
                                {
                                    if (msg.Length > 0)
                                    {
                                        msg += "]";
                                    }

                                    msg += arr[j];
                                }
                            }
                            else if (arr.Length > 4)
                            {
                                // Five parts: there is no code field, so appid and title move
                                // forward by one position and code stays "0".
                                date = arr[0];
                                time = arr[0];
                                type = arr[1];
                                appid = arr[2];
                                title = arr[3];
                                for (int j = 4; j < arr.Length; j++)
                                {
                                    if (msg.Length > 0)
                                    {
                                        msg += "]";
                                    }

                                    msg += arr[j];
                                }
                            }
                            else if (arr.Length > 3)
                            {
                                // Four parts: only the time stamp, appid, title and message. type
                                // stays "0", so the line is shown only when the filter is 0.
                                date = arr[0];
                                time = arr[0];
                                appid = arr[1];
                                title = arr[2];
                                for (int j = 3; j < arr.Length; j++)
                                {
                                    if (msg.Length > 0)
                                    {
                                        msg += "]";
                                    }

                                    msg += arr[j];
                                }
                            }
                            else
                            {
                                // Lines with fewer than 4 parts, such as blank lines, are skipped
                                // without counting toward the page.
                                continue;
                            }

                            // Removes the '[' that splitting on ']' left at the start of each
                            // field. A field without one is left unchanged.
                            if (date.StartsWith("["))
                            {
                                date = date.Substring(1);
                            }
                            if (time.StartsWith("["))
                            {
                                time = time.Substring(1);
                            }
                            if (appid.StartsWith("["))
                            {
                                appid = appid.Substring(1);
                            }
                            if (title.StartsWith("["))
                            {
                                title = title.Substring(1);
                            }
                            if (msg.StartsWith("["))
                            {
                                msg = msg.Substring(1);
                            }
                            if (type.StartsWith("["))
                            {
                                type = type.Substring(1);
                            }
                            if (code.StartsWith("["))
                            {
                                code = code.Substring(1);
                            }
                            if (url.StartsWith("["))
                            {
                                url = url.Substring(1);
                            }

                            // A type that is not numeric makes int.Parse throw. The outer catch
                            // below then logs it and moves on to the next line.
                            if (m_type != 0 && int.Parse(type) != m_type)
                            {
                                continue;
                            }

                            // Date and time both come from the first field. For example "03-05
                            // 14:20:07" gives date "03-05" (the first 5 characters) and time
                            // "14:20:07" (8 characters from offset 6). A field shorter than 14
                            // characters throws and the line is skipped.
                            date = date.Substring(0, 5);
                            time = time.Substring(6, 8);

                            try
                            {
                                // The counter goes up before the call, so an entry whose code
                                // fails int.Parse still uses up one of the 10 slots.
                                nShow++;
                                AddLogItem(title, msg, time, date, appid, int.Parse(type), int.Parse(code), url, false);
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Catches errors for a single line, so one bad entry is logged and the
                            // loop goes on with the rest.
                            I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Appends the next page of up to 10 matching entries from the cached lines, starting after
        /// index, without reading the file again. The ScrollChanged handler calls it once the user
        /// reaches the bottom. When the cache is used up it adds nothing.
        /// </summary>
        private void AddMoreItem()
        {
            try
            {
                int nShow = 0;

                //最新的10筆
                for (int i = index + 1; i < list_msg.Count; i++)
                {
                    try
                    {
                        // As in ReadMessageLog, the page is full after 10 shown entries, and index
                        // is left at the last shown line.
                        if (nShow >= 10)
                        {
                            break;
                        }

                        // index moves forward for every line looked at, so a later call never
                        // looks at the same line twice.
                        index = i;

                        string[] arr = list_msg[i].Split(']');

                        string date = "";
                        string time = "";
                        string appid = "";
                        string title = "";
                        string msg = "";
                        string type = "0";
                        string code = "0";
                        string url = "";

                        if (arr.Length > 6)
                        {
                            date = arr[0];
                            time = arr[0];
                            type = arr[1];
                            code = arr[2];
                            appid = arr[3];
                            title = arr[4];
                            url = arr[5];
                            // string.Join puts the message back together from the seventh part
                            // onward, restoring any ']' that the split removed from inside the
                            // message.
                            msg = string.Join("]", arr, 6, arr.Length - 6);
                        }
                        else if (arr.Length > 5)
                        {
                            date = arr[0];
                            time = arr[0];
                            type = arr[1];
                            code = arr[2];
                            appid = arr[3];
                            title = arr[4];
                            msg = string.Join("]", arr, 5, arr.Length - 5);
                        }
                        else if (arr.Length > 4)
                        {
                            date = arr[0];
                            time = arr[0];
                            type = arr[1];
                            appid = arr[2];
                            title = arr[3];
                            msg = string.Join("]", arr, 4, arr.Length - 4);
                        }
                        else if (arr.Length > 3)
                        {
                            date = arr[0];
                            time = arr[0];
                            appid = arr[1];
                            title = arr[2];
                            msg = string.Join("]", arr, 3, arr.Length - 3);
                        }
                        else
                        {
                            continue;
                        }

                        if (date.StartsWith("["))
                        {
                            date = date.Substring(1);
                        }
                        if (time.StartsWith("["))
                        {
                            time = time.Substring(1);
                        }
                        if (appid.StartsWith("["))
                        {
                            appid = appid.Substring(1);
                        }
                        if (title.StartsWith("["))
                        {
                            title = title.Substring(1);
                        }
                        if (msg.StartsWith("["))
                        {
                            msg = msg.Substring(1);
                        }
                        if (type.StartsWith("["))
                        {
                            type = type.Substring(1);
                        }
                        if (code.StartsWith("["))
                        {
                            code = code.Substring(1);
                        }
                        if (url.StartsWith("["))
                        {
                            url = url.Substring(1);
                        }

                        // Same type filter as ReadMessageLog. Filtered-out lines do not count
                        // toward the 10.
                        if (m_type != 0 && int.Parse(type) != m_type)
                        {
                            continue;
                        }

                        // Same fixed offsets as in ReadMessageLog: characters 0 to 4 are the date
                        // and characters 6 to 13 are the time.
                        date = date.Substring(0, 5);
                        time = time.Substring(6, 8);

                        try
                        {
                            nShow++;
                            AddLogItem(title, msg, time, date, appid, int.Parse(type), int.Parse(code), url, false);
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds one row control and adds it to stackPanel. isRealTime true puts it at the top,
        /// which suits live entries when the list is newest first. false appends it, as the paged
        /// loading does. It also sets the row's icon from the application lists when the appid
        /// matches, and otherwise uses the main window icon.
        /// </summary>
        public void AddLogItem(string title, string msg, string time, string date, string appid, int type, int code, string url, bool isRealTime)
        {
            try
            {
                SystemMessageLogItem item = new SystemMessageLogItem();
                item.txt_appname.Text = title;

                //檢查訊息內容是否為html
                if (msg.Contains("<br") || msg.Contains("&nbsp") || msg.Contains("<p") || msg.Contains("<a") || msg.Contains("<img"))
                {
                    // The message is treated as HTML if it contains any of these tag or entity
                    // fragments, and it is then shown in the embedded browser instead of the text
                    // block.
                    item.webBrowser.Visibility = Visibility.Visible;

                    // The meta tag declares UTF-8 so that non-ASCII text in the message renders
                    // correctly when it is passed in as a string.
                    string html = "<meta http-equiv='Content-Type' content='text/html;charset=UTF-8'>";

                    // The dark theme colours the page background and text so the browser area
                    // matches the surrounding row. scroll='no' turns off the browser's own
                    // scrollbar.
                    if (MainContent.AppExtendedResources == "Dark")
                    {
                        html += "<body bgcolor='#333337' scroll='no'>";
                        html += "<font size='2' color='#D1D1D1'>";
                    }
                    else
                    {
                        html += "<body scroll='no'>";
                        html += "<font size='2'>";
                    }

                    html += msg;

                    html += "</font>";
                    html += "</body>";

                    // The message is placed into the page as it is, so any markup in the log text
                    // is rendered.
                    item.webBrowser.NavigateToString(html);
                }
                else
                {
                    // Plain messages go into the text block. The "{,}" line breaks restored on
                    // reading show as real line breaks here.
                    item.txt_info.Visibility = Visibility.Visible;
                    item.txt_info.Text = msg;
                }

                item.txt_time.Text = time;
                item.txt_date.Text = date;
                item.type = type;
                // The row stores the code as text. Lines without a code field end up with "0".
                item.msgCode = code.ToString();
                item.txt_url.Text = url;

                // The url line is shown only when a url field was parsed. In the shorter formats
                // it stays hidden.
                if (item.txt_url.Text != null && item.txt_url.Text != "")
                {
                    item.txt_url.Visibility = Visibility.Visible;
                }

                // The loaders have already filtered by type, so this mainly affects rows inserted
                // in real time. A row of another type is added but collapsed, so it stays in the
                // panel while hidden.
                if (m_type != 0 && m_type != type)
                {
                    item.Visibility = Visibility.Collapsed;
                }

                // Becomes true once a loaded app entry with the same appid and a non-null image
                // has given this row its icon.
                bool isFindApp = false;

                try
                {
                    // Which app list gets searched depends on the version type, the system name
                    // and the NewAppManager setting. When none of these branches applies, no
                    // search happens and the fallback icon is used.
                    if (Common.version_type == Common.VersionType.AlgoStarsOEM &&
                        !MainContent.TCSystemName.StartsWith("AlgoMaster") &&
                        !MainContent.TCSystemName.StartsWith("AlgoM2"))
                    {
                        foreach (System.Windows.UIElement ctrl in APPManager.AppList.self.stackPanel1.Children)
                        {
                            var appItem = ctrl as AppListItem;
                            if (appItem != null)
                            {
                                if (appItem.appId == appid)
                                {
                                    if (appItem.image.Source != null)
                                    {
                                        item.image.Source = appItem.image.Source;
                                        isFindApp = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // The break above leaves only the first loop, so stackPanel2 is always
                        // searched as well, and a match there replaces an icon found in
                        // stackPanel1.
                        foreach (System.Windows.UIElement ctrl in APPManager.AppList.self.stackPanel2.Children)
                        {
                            var appItem = ctrl as AppListItem;
                            if (appItem != null)
                            {
                                if (appItem.appId == appid)
                                {
                                    if (appItem.image.Source != null)
                                    {
                                        item.image.Source = appItem.image.Source;
                                        isFindApp = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (MainContent.NewAppManager == "1")
                    {
                        // The foreach casts every child to AppListItemSmall. A child of any other
                        // type throws, and the catch below falls back to the default icon.
                        foreach (AppListItemSmall appItem in APPManager.AppManagement.self.stackPanel.Children)
                        {
                            if (appItem.appId == appid)
                            {
                                if (appItem.image.Source != null)
                                {
                                    item.image.Source = appItem.image.Source;
                                    isFindApp = true;
                                    break;
                                }
                            }
                        }
                    }
                    else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                    {
                        // Also used when the main window postfix is "4", even if NewAppManager is
                        // not "2". The same casting rule applies to wrapPanel's children.
                        foreach (AppListItemBig2 appItem in APPManager.AppList3.self.wrapPanel.Children)
                        {
                            if (appItem.appId == appid)
                            {
                                if (appItem.image.Source != null)
                                {
                                    item.image.Source = appItem.image.Source;
                                    isFindApp = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    // A failure while searching, such as a list that has not been created yet,
                    // still leaves the row with the default icon.
                    isFindApp = false;
                    I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

                if(!isFindApp)
                {
                    // The main window's icon is the default whenever no app icon was found.
                    item.image.Source = Prop.MainWindow.Icon;
                }

                // Real-time entries go to the top because the list is ordered newest first. Paged
                // loads append, because they already walk the lines from newest to oldest.
                if (isRealTime)
                {
                    //insert中要即時加入
                    stackPanel.Children.Insert(0, item);
                }
                else
                {
                    //load中才會使用
                    stackPanel.Children.Add(item);
                }
                
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles all nine type buttons. It restyles them so that only the clicked one looks
        /// selected, then applies its Tag as the new filter. Tags "0" to "8" match btn1 to btn9,
        /// and Tag "0" means all types.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every button is reset first, so the selection moves instead of adding up. The
                // dark and light themes use different style families.
                if (MainContent.AppExtendedResources == "Dark")
                {
                    btn1.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as Style;
                    btn2.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as Style;
                    btn3.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as Style;
                    btn4.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as Style;
                    btn5.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as Style;
                    btn6.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as Style;
                    btn7.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as Style;
                    btn8.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as Style;
                    btn9.Style = Func.GetResource("APPM.SystemSettingItemSmall2") as Style;
                }
                else
                {
                    btn1.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
                    btn2.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
                    btn3.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
                    btn4.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
                    btn5.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
                    btn6.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
                    btn7.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
                    btn8.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
                    btn9.Style = Func.GetResource("APPM.SystemSettingItem") as Style;
                }

                // The selected style comes from the same family as the reset style chosen above.
                Style styleSelected = Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                if (MainContent.AppExtendedResources == "Dark")
                {
                    styleSelected = Func.GetResource("APPM.SystemSettingItemSmall2_Selected") as Style;
                }

                // A Tag outside "0" to "8" gives no highlight, but the value is still parsed and
                // applied as a filter.
                string buttonType = (sender as Button).Tag.ToString();
                switch (buttonType)
                {
                    case "0":
                        btn1.Style = styleSelected;
                        break;
                    case "1":
                        btn2.Style = styleSelected;
                        break;
                    case "2":
                        btn3.Style = styleSelected;
                        break;
                    case "3":
                        btn4.Style = styleSelected;
                        break;
                    case "4":
                        btn5.Style = styleSelected;
                        break;
                    case "5":
                        btn6.Style = styleSelected;
                        break;
                    case "6":
                        btn7.Style = styleSelected;
                        break;
                    case "7":
                        btn8.Style = styleSelected;
                        break;
                    case "8":
                        btn9.Style = styleSelected;
                        break;
                }

                // A non-numeric Tag throws here, after the styles have already changed. The catch
                // logs it and the previous filter stays in effect.
                int type = int.Parse(buttonType.ToString());
                ChangeType(type);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Makes sure the log is read automatically only on the first Loaded event, because Loaded
        /// can fire again each time the control is put back into the visual tree.
        /// </summary>
        private bool isFirstLoad = true;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Under local login the constructor has already loaded the log, so this first Loaded
            // reads it again with the same filter.
            if (isFirstLoad)
            {
                isFirstLoad = false;
                ReadMessageLog();
            }
        }

        /// <summary>
        /// Loads older entries on demand. The next page is added each time the user scrolls to the
        /// very bottom.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // A ScrollableHeight of 0 means all rows fit on screen with no scrolling. Nothing
                // more is loaded then, even if older entries are left in list_msg. Once rows are
                // added the bottom moves down, so one scroll to the bottom loads one page.
                if (scrollViewer.ScrollableHeight > 0 && scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight)
                {
                    //已經到最底
                    //自動新增更舊的記錄
                    AddMoreItem();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
