/*
 * Shows the installed apps as a striped list of AppListItemSmall rows, with a pending-update count
 * and an "update all" button, and drives batch updates of those apps. Adding or removing a row
 * re-sorts it by MainContent.AppItemOrder, restripes the rows and publishes the panel's app ids to
 * a topic. Update-all puts every row with a visible update button into MainContent.update_queue
 * and hands off to MainContent.CheckUpdateQueue. A layout-driven chain, CheckIfAppNeedUpdate2,
 * updates one pending layout app per call and then runs the layout's apps once none are left.
 * Framework messages refresh the count, advance either kind of batch, or cancel the layout chain.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace APPManager
{
    /// <summary>
    /// AppManagement.xaml 的互動邏輯
    /// </summary>
    public partial class AppManagement : UserControl
    {
        /// <summary>
        /// True while a layout-driven update chain is in progress. CheckIfAppNeedUpdate2 sets it
        /// when it starts an update and clears it when no pending layout app remains, and
        /// CancelUpdateAll also clears it. The PleaseDoNextAppUpdate handler reads it to choose
        /// between continuing the layout chain and draining update_queue.
        /// </summary>
        bool updateAll_applayout = false;
        /// <summary>
        /// Layout name saved by CheckIfAppNeedUpdate2 so that the next step of the chain can pass
        /// it on to ExecuteLayoutApps.
        /// </summary>
        string updateAll_layoutName = "";
        /// <summary>
        /// Static handle to the most recently constructed instance, set in the constructor.
        /// SendInstalledAppidListTopic reads the panel through it.
        /// </summary>
        public static AppManagement self;

        public AppManagement()
        {
            InitializeComponent();
            self = this;
            this.Loaded += AppManagement_Loaded;
            btn_updateAll.Click += Btn_updateAll_Click;
            stackPanel_goToAppList.MouseLeftButtonUp += StackPanel_goToAppList_MouseLeftButtonUp;
            // These three groups are delivered to OnFrameworkMessageEx, which switches on the
            // group name.
            Func.RegisterMessage(this, "RefreshUpdateCount", false);
            Func.RegisterMessage(this, "PleaseDoNextAppUpdate", false);
            Func.RegisterMessage(this, "CancelUpdateAll", false);

            // In the dark theme the labels turn white and the border is darkened. The scroll
            // viewer's margin is removed.
            if (MainContent.AppExtendedResources == "Dark")
            {
                text_text1.Foreground = Brushes.White;
                text_text2.Foreground = Brushes.White;
                rect.Stroke = new BrushConverter().ConvertFromString("#2d2d30") as Brush;
                scrollViewer.Margin = new Thickness(0);
            }
        }

        private void StackPanel_goToAppList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // This hint is visible only while the panel has no rows (see Loaded, AddItem and
            // RemoveItem), so clicking it takes the user to the app list page.
            MainContent.self.ShowPage(1, 1, "", "", true);
        }

        private void Btn_updateAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // While either of these buttons is visible, no update starts. A modal DialogWindow
                // is shown instead, and the method returns once it closes.
                if (MainContent.self.btn3.Visibility == Visibility.Visible || (MenuBar.btn4 != null && MenuBar.btn4.Visibility == Visibility.Visible))
                {
                    DialogWindow dw = new DialogWindow(8, true, "", "", true);

                    // The dialog gets an owner only when the main window is meant to be shown and
                    // is loaded. If anything here throws, it falls back to a centred dialog that
                    // appears in the taskbar and carries its own title.
                    try
                    {
                        if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded == true)
                        {
                            dw.Owner = Application.Current.MainWindow;
                        }

                        if (MainContent.MainWindowPostfix == "4")
                        {
                            dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception)
                    {
                        dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        dw.ShowInTaskbar = true;
                        dw.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false).ToString();
                    }

                    dw.ShowDialog();
                }
                else
                {
                    // Resets the download cancel flag so that an earlier cancel does not stop this
                    // new batch.
                    APPManager.Download.DownloadingApp.cancelDownload = false;
                    // Queues each row whose update button is visible. The Contains check stops an
                    // id that was queued by an earlier click from being added twice.
                    foreach (AppListItemSmall item in stackPanel.Children)
                    {
                        if (item.btn_update.Visibility == Visibility.Visible)
                        {
                            if (!MainContent.update_queue.Contains(item.appId))
                                MainContent.update_queue.Add(item.appId);
                        }
                    }

                    MainContent.GrayWindow(false);
                    // Every queued id found in the panel gets disabled buttons and a "Waiting"
                    // label, including ids queued before this click. This keeps the user from
                    // starting or deleting those apps while the batch runs.
                    foreach (AppListItemSmall item in stackPanel.Children)
                    {
                        if (MainContent.update_queue.Contains(item.appId))
                        {
                            item.btn_update.IsEnabled = false;
                            item.btn_delete.IsEnabled = false;
                            item.btn_update.Content = Func.GetResource("APPM.k949", "Waiting").ToString();
                        }
                    }
                    
                    // In these modes the matching big list items also swap their execute button
                    // for a disabled "Waiting" install button.
                    if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                    {
                        foreach (AppListItemBig2 item in MainContent.list_appListItemBig2)
                        {
                            if(MainContent.update_queue.Contains(item.appId))
                            {
                                item.btn_execute.Visibility = Visibility.Collapsed;
                                item.btn_install.Visibility = Visibility.Visible;
                                item.btn_install.IsEnabled = false;
                                item.btn_install.Content = Func.GetResource("APPM.k949", "Waiting").ToString();
                            }
                        }
                    }

                    // Starts processing the queue. Later PleaseDoNextAppUpdate messages call
                    // CheckUpdateQueue again while update_queue is non-empty.
                    MainContent.self.CheckUpdateQueue();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR,this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void AppManagement_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainContent.updateTimer != null)
                {
                    // Restarts both timers each time the control loads. They fire first after 100
                    // ms and 1000 ms respectively, then at their stored periods.
                    MainContent.updateTimer.Change(100, MainContent.timerStartTime);
                }

                if (MainContent.self.appIdListTimer != null)
                {
                    MainContent.self.appIdListTimer.Change(1000, MainContent.self.appIdListTimerStartTime);
                }


                // The labels and count appear only when hash_update_app has entries. For example,
                // 3 pending apps show "3", and none shows an empty string.
                if (MainContent.self.hash_update_app.Count == 0)
                {
                    text_text1.Visibility = Visibility.Collapsed;
                    text_text2.Visibility = Visibility.Collapsed;
                    text_count.Visibility = Visibility.Collapsed;
                    text_count.Text = "";
                }
                else
                {
                    text_text1.Visibility = Visibility.Visible;
                    text_text2.Visibility = Visibility.Visible;
                    text_count.Visibility = Visibility.Visible;
                    text_count.Text = MainContent.self.hash_update_app.Count.ToString();
                }

                // Broadcasts the count text, which is empty when no updates are pending, to the
                // UpdateAppCountText group.
                Func.SendMessage(this, Define.MessageType.UPDATE_TEXT, text_count.Text, "UpdateAppCountText");

                if (stackPanel.Children.Count == 0)
                {
                    stackPanel_goToAppList.Visibility = Visibility.Visible;
                }
                else
                {
                    stackPanel_goToAppList.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR,this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void AddItem(AppListItemSmall item)
        {
            try
            {
                // Sorting applies only in these modes and only when AppItemOrder has entries.
                // Otherwise the row is appended. In every branch, a row already in the panel is
                // left where it is.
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
                                bool isAdd = false;
                                // Iterates a copy of the children so that inserting into the panel
                                // cannot disturb the enumeration. Any child that is not an
                                // AppListItemSmall makes the cast throw, and the catch below logs
                                // it.
                                foreach (AppListItemSmall item2 in stackPanel.Children.Cast<AppListItemSmall>().ToArray())
                                {
                                    int ai = MainContent.AppItemOrder.IndexOf(item.appId);
                                    int bi = MainContent.AppItemOrder.IndexOf(item2.appId);

                                    // The new row goes before the first existing row that is
                                    // missing from the order (when the new row is in it) or that
                                    // ranks later. Example: the order is [A,B,C] and the panel is
                                    // [A,C,X], where X is unlisted. Adding B checks A (0 is not
                                    // after 1), then C (2 is after 1), giving [A,B,C,X]. A new row
                                    // that is not in the order never matches, so it is appended.
                                    if (bi == -1 && ai >= 0)
                                    {
                                        int index = stackPanel.Children.IndexOf(item2);
                                        stackPanel.Children.Insert(index, item);
                                        isAdd = true;
                                        break;
                                    }

                                    if (ai >= 0 && bi >= 0 && ai < bi)
                                    {
                                        int index = stackPanel.Children.IndexOf(item2);
                                        stackPanel.Children.Insert(index, item);
                                        isAdd = true;
                                        break;
                                    }
                                }

                                if (!isAdd)
                                {
                                    stackPanel.Children.Add(item);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!stackPanel.Children.Contains(item))
                            stackPanel.Children.Add(item);
                    }
                }
                else
                {
                    if (!stackPanel.Children.Contains(item))
                        stackPanel.Children.Add(item);
                }
                // The row indexes have shifted, so the stripes are recomputed before the app id
                // list is published.
                UpdateItemBGColor();
                if (stackPanel.Children.Count == 0)
                {
                    stackPanel_goToAppList.Visibility = Visibility.Visible;
                }
                else
                {
                    stackPanel_goToAppList.Visibility = Visibility.Collapsed;
                }

                SendInstalledAppidListTopic();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR,this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void RemoveItem(AppListItemSmall item)
        {
            try
            {
                if (stackPanel.Children.Contains(item))
                {
                    stackPanel.Children.Remove(item);
                }

                // This restripes and publishes even when the row was not in the panel.
                UpdateItemBGColor();

                if (stackPanel.Children.Count == 0)
                {
                    stackPanel_goToAppList.Visibility = Visibility.Visible;
                }
                else
                {
                    stackPanel_goToAppList.Visibility = Visibility.Collapsed;
                }

                SendInstalledAppidListTopic();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SendInstalledAppidListTopic()
        {
            // Deferred to ContextIdle priority, so it runs after pending layout and input work and
            // reads the panel as it is at that point. It reads the panel through the static self
            // rather than this instance. The ids are comma-joined in panel order, for example
            // "a1,a2", and an empty panel publishes an empty string.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
            {
                List<string> lists = new List<string>();
                if (self != null)
                {
                    foreach(AppListItemSmall item in self.stackPanel.Children)
                    {
                        lists.Add(item.appId);
                    }
                }

                // Receives the publish result by ref. Nothing reads it afterwards.
                object result = "";
                MainContent.memberAPI.TopicPublish("App_InstalledAppidList", 0,  string.Join(",",lists) , ref result);
            });
        }

        private void UpdateItemBGColor()
        {
            try
            {
                // Alternating stripes by position: rows at even indexes, starting with the first
                // at index 0, get the darker shade of the current theme, and odd rows get the
                // lighter one.
                foreach (AppListItemSmall item in stackPanel.Children)
                {
                    int index = stackPanel.Children.IndexOf(item);
                    if (MainContent.AppExtendedResources == "Dark")
                    {
                        if (index % 2 == 0)
                        {
                            item.Background = new BrushConverter().ConvertFromString("#333337") as Brush;
                        }
                        else
                        {
                            item.Background = new BrushConverter().ConvertFromString("#2D2D30") as Brush;
                        }
                    }
                    else
                    {
                        if (index % 2 == 0)
                        {
                            item.Background = new BrushConverter().ConvertFromString("#F2F2F2") as Brush;
                        }
                        else
                        {
                            item.Background = Brushes.White;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 檢查若該item為需更新的app則自動update
        /// </summary>
        private void CheckIfAppNeedUpdate()
        {
            try
            {
                string tmp = "";
                // Walks a copy of update_queue so that DoUpdate may change the queue during the
                // loop. For each queued id, the first matching row in list_appListItemSmall starts
                // its update.
                foreach (string appId in MainContent.update_queue.ToList())
                {
                    foreach (AppListItemSmall item in MainContent.list_appListItemSmall)
                    {
                        if (item.appId == appId)
                        {
                            tmp = appId;
                            item.DoUpdate(null, 2, false ,false ,false, true);
                            break;
                        }
                    }
                }

                // tmp holds the last queued id that matched a row. Only that id is removed from
                // the queue here.
                if (MainContent.update_queue.Contains(tmp))
                {
                    MainContent.update_queue.Remove(tmp);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 檢查若該item於需更新的hash內則自動update
        /// </summary>
        public void CheckIfAppNeedUpdate2(string layout_name = "")
        {
            try
            {
                bool isfind = false;
                string appId = "";
                // Takes the first panel row that is both pending update (hash_update_app) and part
                // of the layout (hash_layout_appid), starts its update and stops. Each call
                // updates at most one app.
                foreach (object _item in stackPanel.Children)
                {
                    AppListItemSmall item = _item as AppListItemSmall;
                    if (item != null)
                    {
                        if (MainContent.self.hash_update_app.ContainsKey(item.appId) && MainContent.hash_layout_appid.ContainsKey(item.appId))
                        {
                            isfind = true;
                            appId = item.appId;
                            item.DoUpdate(null, 2, true ,false ,true, true);
                            break;
                        }
                    }
                }

                // Drops the started app from update_queue so that CheckUpdateQueue does not update
                // it a second time.
                if (MainContent.update_queue.Contains(appId))
                {
                    MainContent.update_queue.Remove(appId);
                }

                // No pending layout app is left, so the chain ends. The layout's apps run through
                // LayoutSetting if it exists, otherwise through WorkSpace.
                if (!isfind)
                {
                    updateAll_applayout = false;
                    if(LayoutSetting.self == null)
                    {
                        SystemManager.WorkSpace.self.ExecuteLayoutApps(null,layout_name);
                    }
                    else
                    {
                        LayoutSetting.self.ExecuteLayoutApps(null, layout_name);
                    }
                    
                }
                else
                {
                    // Remembers the layout so that the PleaseDoNextAppUpdate handler calls this
                    // method again. Example: with two pending layout apps, the first call updates
                    // one, the next message updates the second, and the third call finds none and
                    // runs the layout.
                    updateAll_applayout = true;
                    updateAll_layoutName = layout_name;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Group selects the handler. Unknown groups are ignored.
                switch (Group.ToString())
                {
                    case "RefreshUpdateCount":
                        // MsgData must be an integer string. Anything else throws FormatException,
                        // which the catch below logs. With a count of 0 the button is hidden but
                        // keeps its space, while its container collapses.
                        if (int.Parse(MsgData.ToString()) >= 1)
                        {
                            btn_updateAll.Visibility = Visibility.Visible;
                            stackPanel_updateAll.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            btn_updateAll.Visibility = Visibility.Hidden;
                            stackPanel_updateAll.Visibility = Visibility.Collapsed;
                        }

                        // Same count refresh as on load. The shown number comes from
                        // hash_update_app, not from MsgData.
                        if (MainContent.self.hash_update_app.Count == 0)
                        {
                            text_text1.Visibility = Visibility.Collapsed;
                            text_text2.Visibility = Visibility.Collapsed;
                            text_count.Visibility = Visibility.Collapsed;
                            text_count.Text = "";
                        }
                        else
                        {
                            text_text1.Visibility = Visibility.Visible;
                            text_text2.Visibility = Visibility.Visible;
                            text_count.Visibility = Visibility.Visible;
                            text_count.Text = MainContent.self.hash_update_app.Count.ToString();
                        }

                        Func.SendMessage(this, Define.MessageType.UPDATE_TEXT, text_count.Text, "UpdateAppCountText");
                        break;

                    case "PleaseDoNextAppUpdate":
                        if (updateAll_applayout)
                        {
                            // The layout name of the running chain is passed on to
                            // ExecuteLayoutApps when the chain finishes.
                            CheckIfAppNeedUpdate2(updateAll_layoutName);
                        }
                        else
                        {
                            // Outside a layout chain, the next queued app is processed only while
                            // update_queue still has entries.
                            if(MainContent.update_queue.Count > 0)
                                MainContent.self.CheckUpdateQueue();
                        }
                        break;

                    case "CancelUpdateAll":
                        // Only stops the layout chain, so the next PleaseDoNextAppUpdate takes the
                        // queue branch. update_queue itself is left unchanged.
                        updateAll_applayout = false;
                        break;


                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
