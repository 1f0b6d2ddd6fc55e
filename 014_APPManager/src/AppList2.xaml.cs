/*
 * Shows large app items in a paged wrapPanel with a row of page dots beneath it, and lets the user
 * drag an item out as a Windows shortcut in the same way as the small list.
 * MainContent.list_appListItemBig holds every item in order and MainContent.AppsPerPage sets the
 * page size. AddAppListItem and RemoveAppListItem update the panel and the list, and both refresh
 * the dot count through UpdateAppCount. A click on a dot refills wrapPanel with that page's slice
 * of the list and recolours the dots.
 */
using APPManager.Download;
using I4Framework;
using I4Framework.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace APPManager
{
    /// <summary>
    /// AppList2.xaml 的互動邏輯
    /// </summary>
    public partial class AppList2 : UserControl
    {
        /// <summary>
        /// Last constructed instance; each new AppList2 replaces it.
        /// </summary>
        public static AppList2 self = null;
        /// <summary>
        /// One dot per page in page order, so a dot's index in this list is its page number. This
        /// class only ever adds dots to it.
        /// </summary>
        private List<Border> list_point = new List<Border>();
        /// <summary>
        /// Zero-based page shown in wrapPanel. It starts at 0, which is why the first dot starts
        /// dark.
        /// </summary>
        private int currentPage = 0;


        private Point startPoint;
        AppListItemBig draggedItem;
        /// <summary>
        /// Built on each press that hits an item and turned into the drag cursor in
        /// DragSource_GiveFeedback.
        /// </summary>
        private Border my_cursor = null;

        bool isDragging = false;

        public AppList2()
        {
            InitializeComponent();
            self = this;

            // The first dot exists from the start and is dark (#3d3d3d) because page 0 is shown.
            // Dots added later by UpdateAppCount start light (#dddddd).
            Border border = new Border();
            border.CornerRadius = new CornerRadius(2);
            border.Background = new BrushConverter().ConvertFromString("#3d3d3d") as Brush;
            border.BorderThickness = new Thickness(0);
            border.Width = 9;
            border.Height = 9;
            border.Margin = new Thickness(4, 0, 4, 0);
            border.Cursor = Cursors.Hand;
            border.SnapsToDevicePixels = true;
            border.MouseLeftButtonDown += new MouseButtonEventHandler(point_MouseLeftButtonDown);
            list_point.Add(border);

            // Preview events let the panel see the press and the moves before the large items
            // handle them.
            this.wrapPanel.PreviewMouseMove += new MouseEventHandler(wrapPanel_PreviewMouseMove);
            this.wrapPanel.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(wrapPanel_PreviewMouseLeftButtonDown);

            this.stackPanel.Children.Add(border);
        }

        /// <summary>
        /// Stores the press point and the AppListItemBig under it. If an item is hit, it builds a
        /// 102×99 card with a 48×48 icon and a centred label as the drag cursor; a press on empty
        /// space leaves the previous card in place.
        /// </summary>
        private void wrapPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //記錄滑鼠按下點座標
                startPoint = e.GetPosition(null);

                //找出滑鼠點下去的物件（必須實作TryFindFromPoint<T>)
                draggedItem = TreeHelper.TryFindFromPoint<AppListItemBig>((UIElement)sender, e.GetPosition(wrapPanel));

                if (draggedItem != null)
                {
                    Image image = new Image();
                    image.Source = draggedItem.image.Source;
                    image.Width = 48;
                    image.Height = 48;
                    TextBlock textBlock = new TextBlock();
                    textBlock.Text = draggedItem.text.Text;
                    textBlock.FontSize = 15;
                    textBlock.TextWrapping = TextWrapping.Wrap;
                    // BlockLineHeight with LineHeight 15 and Height 30 fixes the label at two
                    // 15-pixel lines, so a long name wraps once and the rest is cut off.
                    textBlock.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                    textBlock.LineHeight = 15;
                    textBlock.Height = 30;
                    textBlock.Width = 100;
                    textBlock.TextAlignment = TextAlignment.Center;
                    textBlock.VerticalAlignment = VerticalAlignment.Center;
                    textBlock.Margin = new Thickness(0,5,0,0);
                    StackPanel stackPanel1 = new StackPanel();
                    stackPanel1.Orientation = Orientation.Vertical;
                    stackPanel1.VerticalAlignment = VerticalAlignment.Center;
                    stackPanel1.HorizontalAlignment = HorizontalAlignment.Center;
                    stackPanel1.Children.Add(image);
                    stackPanel1.Children.Add(textBlock);
                    my_cursor = new Border();
                    my_cursor.Height = 99;
                    my_cursor.Width = 102;
                    my_cursor.Background = System.Windows.Media.Brushes.White;
                    my_cursor.CornerRadius = new CornerRadius(5);
                    my_cursor.Padding = new Thickness(0);
                    my_cursor.BorderBrush = System.Windows.Media.Brushes.Gray;
                    my_cursor.BorderThickness = new Thickness(1);
                    my_cursor.SetValue(TextOptions.TextFormattingModeProperty, TextFormattingMode.Display);
                    my_cursor.SetValue(TextOptions.TextRenderingModeProperty, TextRenderingMode.ClearType);
                    my_cursor.Opacity = 0.9;
                    my_cursor.Child = stackPanel1;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Starts a drag once the button is held and the move exceeds the system minimum on either
        /// axis from startPoint. Copy items write a temporary shortcut that runs "run
        /// &lt;appId&gt;" through the manager, and the file is deleted after the modal drag ends.
        /// </summary>
        private void wrapPanel_PreviewMouseMove(object sender, MouseEventArgs e)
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
                        string fileName = System.IO.Path.GetTempPath() + draggedItem.appName + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture) + ".lnk";

                        try
                        {
                            DataObject da = new DataObject();
                            if (draggedItem.dragDropEffect == DragDropEffects.Copy)
                            {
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

                            // isDragging stays true for the whole blocking DoDragDrop call, so
                            // moves raised during it cannot start a nested drag.
                            this.isDragging = true;
                            GiveFeedbackEventHandler givefeedback = new GiveFeedbackEventHandler(DragSource_GiveFeedback);

                            this.GiveFeedback += givefeedback;
                            DragDrop.DoDragDrop(this, da, draggedItem.dragDropEffect);
                            this.GiveFeedback -= givefeedback;

                            this.isDragging = false;
                        }
                        finally
                        {
                            // Runs even when saving or dragging throws; the exception then goes to
                            // the outer catch and is logged.
                            File.Delete(fileName);
                        }
                    }
                }
                else
                {
                    // A move with the button up drops the pending press, so no stale item can be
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
        /// Called repeatedly during the drag. It sets a cursor built from my_cursor and turns off
        /// the default drag cursors by marking the event handled.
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
        /// Ignores an item already in the panel. Otherwise the item is shown only while the panel
        /// holds fewer than AppsPerPage items: with 12 per page the 13th item is not shown. The dot
        /// count is refreshed from list_appListItemBig in both cases.
        /// </summary>
        public void AddAppListItem(AppListItemBig item)
        {
            try
            {
                if (!this.wrapPanel.Children.Contains(item))
                {
                    if (wrapPanel.Children.Count < MainContent.AppsPerPage)
                    {
                        this.wrapPanel.Children.Add(item);
                    }
                    UpdateAppCount();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Finds the first item with this app id, removes it from list_appListItemBig (saving the
        /// new order), and removes it from wrapPanel if it is shown. UpdateAppCount runs before the
        /// removal, so it counts the list as it was.
        /// </summary>
        public void RemoveAppListItem(string appid)
        {
            try
            {
                UpdateAppCount();
                // Loops over a ToList copy because the loop body removes items from the same list.
                foreach (AppListItemBig u in MainContent.list_appListItemBig.Cast<AppListItemBig>().ToList())
                {
                    if (u.appId == appid)
                    {
                        if (MainContent.list_appListItemBig.Contains(u))
                        {
                            MainContent.list_appListItemBig.Remove(u);
                            MainContent.SaveAppItemOrder();
                        }
                        if (this.wrapPanel.Children.Contains(u))
                        {
                            this.wrapPanel.Children.Remove(u);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        /// <summary>
        /// Page count is a ceiling division: 25 items with 12 per page gives 25 / 12 = 2 with
        /// remainder 1, so 3 pages. Dots are added until there are that many. With 0 items the
        /// count is 0 and the constructor's dot stays. An AppsPerPage of 0 throws and is logged by
        /// the catch.
        /// </summary>
        public void UpdateAppCount()
        {
            try
            {
                int theoryCnt = MainContent.list_appListItemBig.Count / MainContent.AppsPerPage;
                if (MainContent.list_appListItemBig.Count % MainContent.AppsPerPage > 0)//有餘數是1
                {
                    theoryCnt++;
                }
                while (list_point.Count < theoryCnt)
                {
                    Border border = new Border();
                    border.CornerRadius = new CornerRadius(2);
                    border.Background = new BrushConverter().ConvertFromString("#dddddd") as Brush;
                    border.BorderThickness = new Thickness(0);
                    border.Width = 9;
                    border.Height = 9;
                    border.Margin = new Thickness(4, 0, 4, 0);
                    border.Cursor = Cursors.Hand;
                    border.SnapsToDevicePixels = true;
                    border.MouseLeftButtonDown += new MouseButtonEventHandler(point_MouseLeftButtonDown);
                    list_point.Add(border);
                    this.stackPanel.Children.Add(border);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Switches to the clicked dot's page; a click on the current page does nothing. All dots
        /// turn light, the clicked one turns dark, and wrapPanel is refilled with the items from
        /// index×AppsPerPage to (index+1)×AppsPerPage−1. For example, page 2 with 12 per page and
        /// 30 items shows items 24 to 29.
        /// </summary>
        private void point_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border bor = sender as Border;
                int index = list_point.IndexOf(bor);
                if (index == this.currentPage)
                {
                    return;
                }

                foreach (Border item in list_point)
                {
                    item.Background = new BrushConverter().ConvertFromString("#dddddd") as Brush;
                }
                bor.Background = new BrushConverter().ConvertFromString("#3d3d3d") as Brush;
                this.currentPage = index;
                this.wrapPanel.Children.Clear();

                for (int i = index * MainContent.AppsPerPage; i < (index+1) * MainContent.AppsPerPage; i++)
                {
                    // Indices past the end of the list are skipped, so the last page can be only
                    // partly filled.
                    if (i <= MainContent.list_appListItemBig.Count - 1)
                    {
                        this.wrapPanel.Children.Add(MainContent.list_appListItemBig[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
