/*
 * Code-behind for a window that can be resized by dragging, moved, maximized and minimized from
 * its own title bar, and restyled as it gains or loses activation. Window_Loaded either wires
 * eight edge and corner thumbs to one shared drag handler or hides them all, depending on
 * EnableResize. Activation and deactivation both route through SetFocusStyle, which picks border
 * and title colours from application settings read through Func and from resources looked up by
 * key. Every handler that can fail logs the exception through Func.SystemLogger instead of letting
 * it escape.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPF.MDI
{
    /// <summary>
    /// Interaction logic for DetachWindow.xaml
    /// </summary>
    public partial class DetachWindow : Window
    {
        public MdiContainer container = null;
        /// <summary>
        /// Read only once, in Window_Loaded. Changing it afterwards neither attaches nor detaches
        /// the thumb handlers.
        /// </summary>
        public bool EnableResize = true;

        public DetachWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // All eight thumbs share Thumb_DragDelta, which decides which edges move from each
                // thumb's Tag.
                if (EnableResize)
                {
                    //Mouse Move Resize
                    ResizeLeft.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(Thumb_DragDelta);
                    ResizeTop.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(Thumb_DragDelta);
                    ResizeRight.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(Thumb_DragDelta);
                    ResizeBottom.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(Thumb_DragDelta);
                    ResizeTopLeft.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(Thumb_DragDelta);
                    ResizeTopRight.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(Thumb_DragDelta);
                    ResizeBottomRight.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(Thumb_DragDelta);
                    ResizeBottomLeft.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(Thumb_DragDelta);
                }
                else
                {
                    // Hidden thumbs take no mouse input, so the window cannot be resized through
                    // them.
                    ResizeLeft.Visibility = System.Windows.Visibility.Hidden;
                    ResizeTop.Visibility = System.Windows.Visibility.Hidden;
                    ResizeRight.Visibility = System.Windows.Visibility.Hidden;
                    ResizeBottom.Visibility = System.Windows.Visibility.Hidden;
                    ResizeTopLeft.Visibility = System.Windows.Visibility.Hidden;
                    ResizeTopRight.Visibility = System.Windows.Visibility.Hidden;
                    ResizeBottomRight.Visibility = System.Windows.Visibility.Hidden;
                    ResizeBottomLeft.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The letters in a thumb's Tag select the edges, so a Tag containing both T and L moves
        /// the top and left edges together. A thumb with no Tag makes Contains throw, and the catch
        /// logs it.
        /// </summary>
        private void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            try
            {
                string sTag = (string)((System.Windows.Controls.Primitives.Thumb)sender).Tag;
                if (sTag.Contains("T"))
                {
                    // Dragging the top edge moves the origin. The new height is clamped to
                    // MinHeight and MaxHeight, and Top shifts by exactly the height lost, so the
                    // bottom edge stays put. With Height 300 and VerticalChange +20, the height
                    // becomes 280 and Top moves down 20. If MinHeight is 290, the height stops at
                    // 290 and Top moves only 10.
                    double deltaVertical = this.Height;
                    double sourceHeight = Math.Min(Math.Max(this.MinHeight, this.ActualHeight - e.VerticalChange), this.MaxHeight);
                    this.Top = this.Top + (deltaVertical - sourceHeight);
                    this.Height = sourceHeight;
                }
                if (sTag.Contains("L"))
                {
                    // This mirrors the top edge horizontally. Left shifts by the width gained or
                    // lost, so the right edge stays fixed.
                    double deltaVertical = this.Width;
                    double sourceHeight = Math.Min(Math.Max(this.MinWidth, this.ActualWidth - e.HorizontalChange), this.MaxWidth);
                    this.Left = this.Left + (deltaVertical - sourceHeight);
                    this.Width = sourceHeight;
                }
                if (sTag.Contains("B"))
                {
                    // Bottom and right drags change only the size, because the window origin does
                    // not move.
                    this.Height = Math.Min(Math.Max(this.MinHeight, this.ActualHeight + e.VerticalChange), this.MaxHeight);
                }
                if (sTag.Contains("R"))
                {
                    this.Width = Math.Min(Math.Max(this.MinWidth, this.ActualWidth + e.HorizontalChange), this.MaxWidth);
                }
                // Marking the event handled stops it bubbling to ancestor elements.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void I4F_MainWindowTitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click toggles maximize only while the maximize button is visible. A window
            // that hides that button cannot be maximized this way.
            if (e.ClickCount == 2)
            {
                if ((Visibility)I4F_MainWindowMaximize.Visibility == Visibility.Visible)
                {
                    // Null arguments are fine here because the click handler never reads them.
                    I4F_MainWindowMaximize_Click(null, null);
                }
            }
            else
            {
                // A single press starts DragMove, which moves the window while the left button
                // stays down.
                this.DragMove();
            }
        }

        private void I4F_MainWindowMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void I4F_MainWindowMaximize_Click(object sender, RoutedEventArgs e)
        {
            // From Normal this maximizes the window. From any other state, including Minimized, it
            // restores to Normal.
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = WindowState.Maximized;
                return;
            }
            this.WindowState = WindowState.Normal;
        }

        private void I4F_MainWindowClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            this.SetFocusStyle(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.SetFocusStyle(false);
        }

        /// <summary>
        /// This runs in two independent steps. The first sets the border from the
        /// AppExtendedResources theme setting. The second sets the title foreground from whether
        /// AppManagerServer is blank and from MainWindowPostfix.
        /// </summary>
        private void SetFocusStyle(bool isFocus)
        {
            try
            {
                var MainWindowColor = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
                if (MainWindowColor == "Dark")
                {
                    System.Windows.Media.SolidColorBrush solidBrush = null;
                    var blueSolid = Func.GetResource("MainWindowBorder_Focus");
                    var graySolid = Func.GetResource("MainWindowBorder_NotFocus");

                    // The fixed colour strings are used only when either resource key is missing.
                    // When both are found, the focus brush replaces the not-focus brush while the
                    // window is active.
                    if (blueSolid != null && graySolid != null)
                    {
                        solidBrush = graySolid as System.Windows.Media.SolidColorBrush;
                        if (isFocus)
                        {
                            solidBrush = blueSolid as System.Windows.Media.SolidColorBrush;
                        }
                    }
                    else
                    {
                        System.Windows.Media.BrushConverter converter = new System.Windows.Media.BrushConverter();
                        solidBrush = converter.ConvertFromString("#474747") as System.Windows.Media.SolidColorBrush;
                        if (isFocus)
                        {
                            solidBrush = converter.ConvertFromString("#878787") as System.Windows.Media.SolidColorBrush;
                        }
                    }

                    // With VersionType TW, the brush goes on the named inner border. Otherwise it
                    // goes on the window's own border.
                    if (Func.GetAppGlobalPermanentData("VersionType", "", false) == "TW")
                    {
                        var border = this.FindName("I4F_MainWindowBorder") as Border;
                        if (border != null)
                        {
                            border.BorderBrush = solidBrush;
                            border.BorderThickness = new Thickness(1);
                        }
                    }
                    else
                    {
                        this.BorderBrush = solidBrush;
                        this.BorderThickness = new Thickness(1);
                    }
                }
                else
                {
                    // Outside the dark theme, the border is restyled only when AppManagerServer is
                    // blank and the content is a Grid whose first child is a Border. An empty Grid
                    // makes the index throw, which is logged.
                    if (Func.GetAppProperty("AppManagerServer", "").ToString().Trim() == "")
                    {

                        if (this.Content is System.Windows.Controls.Grid grid)
                        {

                            if (grid.Children[0] is Border border)
                            {
                                // The unfocused style is set first and overwritten on focus, so
                                // one of the two resource styles ends up applied. If a resource is
                                // not a Style, the cast yields null.
                                border.Style = Func.GetResource("CommonMainWindowBorder_notFocus") as Style;

                                if (isFocus)
                                {
                                    border.Style = Func.GetResource("CommonMainWindowBorder") as Style;
                                }
                            }
                        }
                    }
                }

                var titleBar = this.FindName("I4F_MainWindowTitle") as System.Windows.Controls.Label;
                if (Func.GetAppProperty("AppManagerServer", "").ToString().Trim() == "")
                {
                    if (titleBar != null)
                    {
                        if (isFocus)
                        {
                            titleBar.Foreground = System.Windows.Media.Brushes.White;
                        }
                        else
                        {
                            titleBar.Foreground = System.Windows.Media.Brushes.Gray;
                        }
                    }
                }
                else
                {
                    // Only MainWindowPostfix 4 outside the dark theme uses black for a focused
                    // title. Every other branch uses white, and all branches use gray when the
                    // window is inactive.
                    if (Func.GetAppCommonProperty("MainWindowPostfix", "").ToString() == "4" && MainWindowColor != "Dark")
                    {
                        if (titleBar != null)
                        {
                            if (isFocus)
                            {
                                titleBar.Foreground = System.Windows.Media.Brushes.Black;
                            }
                            else
                            {
                                titleBar.Foreground = System.Windows.Media.Brushes.Gray;
                            }
                        }
                    }
                    else
                    {

                        if (titleBar != null)
                        {
                            if (isFocus)
                            {
                                titleBar.Foreground = System.Windows.Media.Brushes.White;
                            }
                            else
                            {
                                titleBar.Foreground = System.Windows.Media.Brushes.Gray;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while styling is logged, which can leave the border updated but the
                // title colour unchanged.
                Func.SystemLogger(LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
