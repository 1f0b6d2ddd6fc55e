/*
 * Shows the app list in stackPanel1, lets the user drag an item out as a Windows shortcut file,
 * and drives a bulk update of the listed apps that have pending updates. A press on stackPanel1
 * stores the start point and the hit item and builds my_cursor; a later move past the system drag
 * distance writes a temporary .lnk file, runs a modal drag that uses my_cursor as the pointer
 * image, and then deletes the file. The update-all button fills MainContent.update_queue and
 * starts it through MainContent.self.CheckUpdateQueue. Framework messages show or hide that button
 * and, on PleaseDoNextAppUpdate, continue either the general queue or the layout update run kept
 * in updateAll_applayout and updateAll_layoutName.
 */
using APPManager.Download;
using APPManager.SystemManager;
using I4Framework;
using I4Framework.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace APPManager
{
    /// <summary>
    /// AppList.xaml 的互動邏輯
    /// </summary>
    public partial class AppList : UserControl
    {
        /// <summary>
        /// Last constructed instance, set in the constructor so other code can reach this control
        /// without a reference; creating a second AppList replaces it.
        /// </summary>
        public static AppList self = null;
        /// <summary>
        /// Pointer visual for the drag. It starts as an empty Border, is rebuilt on each press that
        /// hits an item, and is passed to CursorHelper.CreateCursor in DragSource_GiveFeedback.
        /// </summary>
        private Border my_cursor = new Border();
        
        /// <summary>
        /// Press position in window coordinates (GetPosition(null)). Each later move is compared
        /// against it to decide when the drag starts.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// Item under the last press. Any move made without the left button clears it, so a drag
        /// can only start from a fresh press on an item.
        /// </summary>
        AppListItem draggedItem;

        /// <summary>
        /// True only while DoDragDrop runs, so mouse moves raised during the modal drag cannot
        /// start a second drag.
        /// </summary>
        bool isDragging = false;

        /// <summary>
        /// While true, PleaseDoNextAppUpdate continues CheckIfAppNeedUpdate2 for one layout instead
        /// of the general queue. CheckIfAppNeedUpdate2 clears it when no matching app is left, and
        /// CancelUpdateAll clears it as well.
        /// </summary>
        bool updateAll_applayout = false;
        /// <summary>
        /// Layout name handed back to CheckIfAppNeedUpdate2 on each continuation and finally passed
        /// to ExecuteLayoutApps.
        /// </summary>
        string updateAll_layoutName = "";
        public AppList()
        {
            InitializeComponent();
            self = this;
            // Preview (tunnelling) events let the panel see the press and the moves before the
            // child items handle them.
            this.stackPanel1.PreviewMouseMove += new MouseEventHandler(stackPanel1_PreviewMouseMove);
            this.stackPanel1.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(stackPanel1_PreviewMouseLeftButtonDown);
            btn_updateAll.Click += new RoutedEventHandler(btn_updateAll_Click);
            // Each group registered here is one case of the switch in OnFrameworkMessageEx.
            Func.RegisterMessage(this, "RefreshUpdateCount");
            Func.RegisterMessage(this, "PleaseDoNextAppUpdate");
            Func.RegisterMessage(this, "CancelUpdateAll");

            // In this window variant the update-all button starts hidden, and the
            // RefreshUpdateCount case never shows it. groupBox is emptied and collapsed, so it
            // takes no space, while scrollViewer is placed directly in grid.
            if (MainContent.MainWindowPostfix == "4")
            {
                btn_updateAll.Visibility = Visibility.Hidden;
                groupBox.Content = null;
                groupBox.Visibility = Visibility.Collapsed;
                grid.Children.Add(scrollViewer);
                grid2.Width = 650;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each timer is checked for null so a timer that has not been created yet is
                // skipped.
                if (MainContent.updateTimer != null)
                {
                    // Timer.Change(dueTime, period) in milliseconds: the next tick comes after 100
                    // ms and then repeats every timerStartTime ms.
                    MainContent.updateTimer.Change(100 /* This very moment change the first delay time */,
                        MainContent.timerStartTime /* From now on change the delay time */ );
                }
                if (MainContent.self.appIdListTimer != null)
                {
                    // Same pattern for the app id timer, whose first tick comes after 1000 ms.
                    MainContent.self.appIdListTimer.Change(1000 /* This very moment change the first delay time */,
                        MainContent.self.appIdListTimerStartTime /* From now on change the delay time */ );
                }
            }
            catch (Exception ex)
            {
                // Every handler in this class logs the message and stack trace here instead of
                // letting the exception escape into WPF event dispatch.
                Func.SystemLogger(Define.LogStatus.Error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void stackPanel1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //記錄滑鼠按下點座標
                startPoint = e.GetPosition(null);



                //找出滑鼠點下去的物件（必須實作TryFindFromPoint<T>)
                draggedItem = TreeHelper.TryFindFromPoint<AppListItem>((UIElement)sender, e.GetPosition(stackPanel1));

                // my_cursor is rebuilt only when the press hits an item. A press elsewhere leaves
                // draggedItem null, so no drag can start and the old my_cursor is never shown.
                if (draggedItem != null)
                {
                    // The pointer card copies the item's icon source at 25×25 and its text and
                    // style into new elements, in a white, rounded, 80 % opaque box, because the
                    // item itself stays in the list.
                    Image image = new Image();
                    image.Source = draggedItem.image.Source;
                    image.Width = 25;
                    image.Height = 25;
                    TextBlock textBlock = new TextBlock();
                    textBlock.Text = draggedItem.text.Text;
                    textBlock.Style = draggedItem.text.Style;
                    textBlock.VerticalAlignment = VerticalAlignment.Center;
                    textBlock.Margin = new Thickness(5, 0, 0, 0);
                    // This local stackPanel1 hides the field of the same name inside this block.
                    // Only the new horizontal panel is filled here.
                    StackPanel stackPanel1 = new StackPanel();
                    stackPanel1.Orientation = Orientation.Horizontal;
                    stackPanel1.Children.Add(image);
                    stackPanel1.Children.Add(textBlock);
                    my_cursor = new Border();
                    my_cursor.Background = System.Windows.Media.Brushes.White;
                    my_cursor.CornerRadius = new CornerRadius(5);
                    my_cursor.Padding = new Thickness(5);
                    my_cursor.BorderBrush = System.Windows.Media.Brushes.Gray;
                    my_cursor.BorderThickness = new Thickness(1);
                    my_cursor.SetValue(TextOptions.TextFormattingModeProperty, TextFormattingMode.Display);
                    my_cursor.SetValue(TextOptions.TextRenderingModeProperty, TextRenderingMode.ClearType);
                    my_cursor.Opacity = 0.8;
                    my_cursor.Child = stackPanel1;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// The drag starts once the left button is held and the pointer has moved further than the
        /// system minimum on either axis from startPoint. For example, with a 4-pixel minimum, a
        /// move of (5, 1) starts it and a move of (3, 3) does not. Items whose dragDropEffect is
        /// None never start a drag.
        /// </summary>
        private void stackPanel1_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    //以滑鼠起始點與目前點相減，計算拖曳的距離
                    Point mousePos = e.GetPosition(null);
                    Vector diff = startPoint - mousePos;

                    //如果有拖曳物件 ， 滑鼠移動的距離大於可拖曳範圍——開始拖曳
                    if (draggedItem != null && draggedItem.dragDropEffect != DragDropEffects.None && isDragging != true &&
                        e.LeftButton == MouseButtonState.Pressed && (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
                    {
                        // The shortcut goes into the temp folder, named after the app plus the
                        // culture-specific postfix. The finally block deletes this same path
                        // whether or not a file was written or the drag succeeded.
                        string fileName = System.IO.Path.GetTempPath() + draggedItem.appName + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture) + ".lnk";

                        try
                        {
                            DataObject da = new DataObject();
                            // Only Copy items get a shortcut in the data object. For any other
                            // effect the DataObject stays empty and the drag carries no data.
                            if (draggedItem.dragDropEffect == DragDropEffects.Copy)
                            {
                                // The shortcut starts the manager executable from the app root
                                // with the arguments "run <appId>", so the dropped file opens this
                                // app through the manager. Backslashes in the icon path are turned
                                // into forward slashes.
                                new ShellLink()
                                {
                                    Target = I4Framework.Prop.AppRootPath + APPManager.MainContent.AppManagerExeName,
                                    Arguments = "run " + draggedItem.appId,
                                    WorkingDirectory = I4Framework.Prop.AppRootPath,
                                    Description = draggedItem.appName,
                                    DisplayMode = ShellLink.LinkDisplayMode.edmNormal,
                                    IconPath = draggedItem.IconFileName.Replace('\\', '/')
                                }.Save(fileName);
                                StringCollection files = new StringCollection();
                                files.Add(fileName); da.SetFileDropList(files);
                            }

                            // DoDragDrop blocks until the drop or cancel, so the feedback handler
                            // and isDragging cover exactly that modal span.
                            this.isDragging = true;
                            GiveFeedbackEventHandler givefeedback = new GiveFeedbackEventHandler(DragSource_GiveFeedback);

                            this.GiveFeedback += givefeedback;
                            DragDrop.DoDragDrop(this, da, draggedItem.dragDropEffect);
                            this.GiveFeedback -= givefeedback;

                            this.isDragging = false;
                        }
                        finally
                        {
                            // Runs even when saving or dragging throws; that exception then
                            // reaches the outer catch and is logged.
                            File.Delete(fileName);
                        }
                    }
                }
                else
                {
                    // A move with the button up drops any pending press, so a stale item cannot be
                    // dragged later.
                    draggedItem = null;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Called repeatedly during the drag. Each call builds a cursor from my_cursor and sets it,
        /// and setting UseDefaultCursors to false and Handled stops the system drag cursors from
        /// replacing it.
        /// </summary>
        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                Point p = Mouse.GetPosition(null); ;
                Mouse.SetCursor(CursorHelper.CreateCursor(my_cursor, 0, 0, 96, 96));
                if (draggedItem.dragDropEffect == DragDropEffects.Copy)
                {
                    my_cursor.Visibility = Visibility.Visible;
                }
                e.UseDefaultCursors = false;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Handles the framework messages registered in the constructor by switching on their group
        /// name. A MsgData that int.Parse cannot read throws and is logged by the catch.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                switch (Group.ToString())
                {
                    case "RefreshUpdateCount":
                        // MsgData carries the number of apps with updates as text. The button
                        // shows only for two or more: 1 hides it and 3 shows it.
                        if (MainContent.MainWindowPostfix != "4")
                        {
                            if (int.Parse(MsgData.ToString()) >= 2)
                            {
                                btn_updateAll.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                btn_updateAll.Visibility = Visibility.Hidden;
                            }
                        }
                        break;

                    // Continues after one app's update: a layout run picks the next app of that
                    // layout; otherwise the general queue advances if anything is left in it.
                    case "PleaseDoNextAppUpdate":
                        if (updateAll_applayout == true)
                        {
                            CheckIfAppNeedUpdate2(updateAll_layoutName);
                        }
                        else
                        {
                            if (MainContent.update_queue.Count > 0)
                            {
                                MainContent.self.CheckUpdateQueue();
                            }
                        }
                        break;
                    // Stops only the layout run; update_queue is left as it is.
                    case "CancelUpdateAll":
                        updateAll_applayout = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// If btn3 or MenuBar.btn4 is visible, a dialog is shown instead of any update. Otherwise
        /// every listed app that has a pending update in hash_update_app is queued, each queued app
        /// is sent a close topic, and processing starts.
        /// </summary>
        private void btn_updateAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((MainContent.self.btn3.Visibility == Visibility.Visible) || 
                    (MenuBar.btn4 != null && MenuBar.btn4.Visibility == Visibility.Visible))
                {
                    // The dialog is owned by the main window only when that window is loaded and
                    // meant to be shown. If that access throws, the dialog falls back to a centred
                    // standalone window with a taskbar entry and a title built from resources.
                    DialogWindow dialog = new DialogWindow(8, true, "", "", true);
                    try
                    {
                        if (MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded)
                        {
                            dialog.Owner = Application.Current.MainWindow;
                        }
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    }
                    catch (Exception)
                    {
                        dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        dialog.ShowInTaskbar = true;
                        dialog.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture);
                    }
                    dialog.ShowDialog();
                }
                else
                {
                    // Clears the download cancel flag before a new run, so a cancel from an
                    // earlier run does not stop this one.
                    APPManager.Download.DownloadingApp.cancelDownload = false;
                    foreach (object o in stackPanel1.Children)
                    {
                        AppListItem aplor = o as AppListItem;
                        if (aplor != null)
                        {
                            // The Contains check keeps each app id in the queue at most once, even
                            // when the button is pressed again.
                            if (MainContent.self.hash_update_app.ContainsKey(aplor.appId) && !MainContent.update_queue.Contains(aplor.appId))
                                MainContent.update_queue.Add(aplor.appId);
                        }
                    }

                    // Every queued id gets the close topic, including ids that were queued before
                    // this click.
                    foreach (string appid in MainContent.update_queue)
                    {
                        Func.SystemLogger(Define.LogStatus.Info, null, "send topic App_CloseApp_" + appid);
                        MainContent.memberAPI.TopicPublish("App_CloseApp_" + appid, 0, "", "");
                    }
                    CheckIfAppNeedUpdate();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this , new String[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Queues each listed app with a pending update, then marks every listed item whose id is
        /// queued as waiting, and starts processing. Marking runs in a second pass after queueing,
        /// so items queued earlier also show as waiting.
        /// </summary>
        private void CheckIfAppNeedUpdate()
        {
            try
            {
                foreach (object o in stackPanel1.Children)
                {
                    AppListItem aplor = o as AppListItem;
                    if (aplor != null)
                    {
                        if (MainContent.self.hash_update_app.ContainsKey(aplor.appId) && !MainContent.update_queue.Contains(aplor.appId))
                            MainContent.update_queue.Add(aplor.appId);
                    }
                }

                foreach (object o in stackPanel1.Children)
                {

                    AppListItem aplor = o as AppListItem;
                    if (aplor != null)
                    {
                        if (MainContent.update_queue.Contains(aplor.appId))
                        {
                            // A waiting item shows its status text, loses the hover highlight and
                            // gets the arrow cursor.
                            aplor.text_status.Text = Func.GetResource("APPM.k949", "Waiting").ToString(); //"等待更新";
                            aplor.text_status.Visibility = Visibility.Visible;
                            aplor.border_highlight.Visibility = Visibility.Collapsed;
                            aplor.grid.Cursor = Cursors.Arrow;
                        }
                    }
                }

                // OnFrameworkMessageEx calls this again on PleaseDoNextAppUpdate while the queue
                // is not empty.
                MainContent.self.CheckUpdateQueue();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new String[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Updates the apps of one layout one at a time and launches the layout when none is left.
        /// Each call starts at most one update, for the first listed item that has a pending update
        /// and appears in hash_layout_appid. It then sets updateAll_applayout, so the next
        /// PleaseDoNextAppUpdate calls this again with the same layout name.
        /// </summary>
        public void CheckIfAppNeedUpdate2(string layout_name = "")
        {
            try
            {
                bool needcheck = false;
                string appid = "";
                foreach (object o in stackPanel1.Children)
                {
                    AppListItem aplor = o as AppListItem;
                    if (aplor != null)
                    {
                        if (MainContent.self.hash_update_app.ContainsKey(aplor.appId) && MainContent.hash_layout_appid.ContainsKey(aplor.appId))
                        {
                            needcheck = true;
                            appid = aplor.appId;
                            aplor.DoUpdate(2, true);
                            // The break limits each call to one update. For example, three
                            // matching apps take three calls and three completions, and a fourth
                            // call finds none.
                            break;
                        }
                    }
                }
                // The started app is taken out of the general queue so the queue does not update
                // it a second time.
                if (MainContent.update_queue.Contains(appid))
                {
                    MainContent.update_queue.Remove(appid);
                }

                // No matching app is left, so the run ends and the layout's apps are launched
                // through LayoutSetting when it exists, otherwise through WorkSpace.
                if (needcheck == false)
                {
                    updateAll_applayout = false;

                    if (LayoutSetting.self == null)
                    {
                        WorkSpace.self.ExecuteLayoutApps(null, layout_name);
                    }
                    else
                    {
                        LayoutSetting.self.ExecuteLayoutApps(null, layout_name);
                    }
                }
                else
                {
                    updateAll_applayout = true;
                    updateAll_layoutName = layout_name;
                }
                


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new String[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
