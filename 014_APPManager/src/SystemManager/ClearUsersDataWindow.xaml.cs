/*
 * Lists each installed app whose AppInfo.xml loads as a checkbox row, shown with the size of that
 * app's user-data folder, and lets the user pick which ones to clear. Rows are built when the
 * window loads, from one of two app sources chosen by MainContent settings. A select-all box and
 * the per-item boxes keep each other partly in step. OK and Cancel only set DialogResult, so the
 * caller acts on the checked boxes in list_checkBox, whose Tag values hold the app ids.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using I4Framework;
using System.IO;
using System.Threading;
using APPManager.Download;

namespace APPManager.SystemManager
{
    public partial class ClearUsersDataWindow : Window
    {
        /// <summary>
        /// One checkbox per listed row, in display order, with Tag set to the app id. This is what
        /// the caller reads after the dialog returns.
        /// </summary>
        public List<CheckBox> list_checkBox = new List<CheckBox>();

        public ClearUsersDataWindow()
        {
            InitializeComponent();

            btn_ok.Click += btn_ok_Click;
            btn_no.Click += btn_no_Click;
            checkBox_all.Click += checkBox_all_Click;
            Loaded += ClearUsersDataWindow_Loaded;

            if (MainContent.AppExtendedResources == "Dark")
            {
                border.BorderBrush = new BrushConverter().ConvertFromString("#575757") as Brush;
                border.BorderThickness = new Thickness(1);
                PART_Title.Background = Func.GetResource("MainPageBG") as SolidColorBrush;
                border_apps.Background = Func.GetResource("DataGridBG") as SolidColorBrush;
                this.Activated += ClearUsersDataWindow_Activated;
                this.Deactivated += ClearUsersDataWindow_Deactivated;
            }
        }

        private void ClearUsersDataWindow_Deactivated(object sender, EventArgs e)
        {
            border.BorderBrush = Func.GetResource("WindowDeactivatedBorderBrush") as SolidColorBrush;
        }

        private void ClearUsersDataWindow_Activated(object sender, EventArgs e)
        {
            border.BorderBrush = Func.GetResource("WindowActivatedBorderBrush") as SolidColorBrush;
        }

        /// <summary>
        /// Each row is a horizontal StackPanel holding a checkbox and a size TextBlock. The null
        /// check skips the TextBlock, so only checkboxes take the select-all state.
        /// </summary>
        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (var item in stackPanel_app.Children)
                {
                    var stackPanel_item = item as StackPanel;

                    foreach (var item2 in stackPanel_item.Children)
                    {
                        var checkBoxItem = item2 as CheckBox;
                        if (checkBoxItem != null)
                            checkBoxItem.IsChecked = this.checkBox_all.IsChecked;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ClearUsersDataWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The two lists are filled in step, so index i in both refers to the same app.
                List<string> list_appId = new List<string>();
                List<string> list_name = new List<string>();

                if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                {
                    foreach (var item in MainContent.list_appListItemSmall)
                    {
                        list_appId.Add(item.appId);
                        list_name.Add(item.appName);
                    }
                }
                else
                {
                    // Only AppListItem children are taken, so any other element in the panel is
                    // ignored.
                    foreach (var item in AppList.self.stackPanel1.Children)
                    {
                        var appitem = item as AppListItem;
                        if (appitem != null)
                        {
                            list_appId.Add(appitem.appId);
                            list_name.Add(appitem.appName);
                        }
                    }
                }

                for (int i = 0; i < list_appId.Count; i++)
                {
                    var aid = list_appId[i];
                    var name = list_name[i];

                    // Apps whose info file does not yield a map get no row at all, so they can
                    // never be selected for clearing.
                    if (Download.AppInfo.GetAppInfoMap(MainContent.AppFilesPath + aid + "\\AppInfo.xml", this, true) != null)
                    {
                        long dir_sz = 0;

                        //-- 获取应用用户数据目录总大小
                        string users_dir = Prop.AppUsersRootPath;
                        if (Directory.Exists(users_dir))
                        {
                            DirectoryInfo di_users = new DirectoryInfo(users_dir);
                            DirectoryInfo di_parentDir = di_users.Parent;

                            // Size is measured from a sibling of the users root named after the
                            // app id. For example, if the root is ...\Data\Users, the folder
                            // measured is ...\Data\<appId>. If either folder is missing, the size
                            // stays 0.
                            if (Directory.Exists(di_parentDir.FullName + "\\" + aid))
                                dir_sz = DirSize(di_parentDir.FullName + "\\" + aid);
                        }

                        //-- 在界面添加控件选项
                        StackPanel panel = new StackPanel();
                        panel.Margin = new Thickness(0, 3, 0, 3);
                        panel.Orientation = Orientation.Horizontal;

                        CheckBox cb = new CheckBox();
                        cb.Tag = aid;    //-- 应用id
                        cb.Content = name;  //-- 显示应用名称 
                        cb.Margin = new Thickness(0, 0, 10, 0);
                        cb.VerticalAlignment = VerticalAlignment.Center;
                        cb.HorizontalAlignment = HorizontalAlignment.Left;
                        cb.Click += checkbox_Click;

                        if (MainContent.AppExtendedResources == "Dark")
                        {
                            cb.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                        }

                        TextBlock tb2 = new TextBlock();
                        // Bytes are shown as KB rounded to two places. For example, 1536 bytes
                        // shows as 1.5 KB, and 1000 bytes (0.9765625) shows as 0.98 KB.
                        tb2.Text = "( " + Math.Round((((double)dir_sz) / 1024), 2, MidpointRounding.AwayFromZero) + " KB )"; //-- 显示应用数据大小
                        tb2.Foreground = Brushes.Gray;
                        tb2.FontSize = 12;
                        tb2.HorizontalAlignment = HorizontalAlignment.Right;
                        tb2.VerticalAlignment = VerticalAlignment.Center;

                        if (MainContent.AppExtendedResources == "Dark")
                        {
                            tb2.Foreground = Func.GetResource("DataGridFG") as SolidColorBrush;
                        }

                        list_checkBox.Add(cb);

                        panel.Children.Add(cb);
                        panel.Children.Add(tb2);
                        stackPanel_app.Children.Add(panel);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the total byte length of all files under sourceDir. Files directly in the folder
        /// are added first. When recurse is set, subfolders are then summed in parallel: each
        /// worker keeps a local subtotal, and the subtotals are merged into size with
        /// Interlocked.Add. On any exception, the error is logged and the sum gathered so far is
        /// returned.
        /// </summary>
        private long DirSize(string sourceDir, bool recurse = true)
        {
            long size = 0;

            try
            {
                string[] fileEntries = Directory.GetFiles(sourceDir);
                foreach (var item in fileEntries)
                {
                    Interlocked.Add(ref size, (new FileInfo(item)).Length);
                }

                if (recurse)
                {
                    string[] subdirEntries = Directory.GetDirectories(sourceDir);
                    Parallel.For<long>(
                        0,
                        subdirEntries.Length,
                        () => 0,
                        (i, loop, subtotal) =>
                        {
                            // Reparse points such as junctions and symbolic links are not
                            // followed, so linked folders are neither counted twice nor walked in
                            // a loop.
                            if ((File.GetAttributes(subdirEntries[i]) & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint)
                            {
                                subtotal += DirSize(subdirEntries[i], true);
                                return subtotal;
                            }
                            return subtotal;
                        },
                        (x) => Interlocked.Add(ref size, x)
                    );
                }

                return size;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return size;
        }

        /// <summary>
        /// Unchecking any single app clears select-all. Checking every app by hand does not set
        /// select-all back on.
        /// </summary>
        private void checkbox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var checkBox = sender as CheckBox;

                if (checkBox.IsChecked == false)
                    checkBox_all.IsChecked = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_no_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult ends a ShowDialog call and closes the window, returning false
            // to the caller.
            this.DialogResult = false;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Returns true to the caller, which then reads the checked entries in list_checkBox.
            this.DialogResult = true;
        }
    }
}
