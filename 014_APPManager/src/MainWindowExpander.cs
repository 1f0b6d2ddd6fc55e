/*
 * Small control that acts both as a toggle and as a drag handle for the main window. Pressing the
 * left button records the pointer's screen position and captures the mouse. Each move shifts the
 * window by the pointer's travel since the last event and sets windowMoved if the window's
 * position changed. Releasing toggles the main window border only when nothing moved, then resets
 * the state. Collapsing pins the window to the top of the screen and makes it topmost, while
 * expanding restores topmost from the MainWindowTopmost application property.
 */
namespace APPManager
{
    using I4Framework;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    /// <summary>
    /// MainWindowExpander.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindowExpander : UserControl
    {
        /// <summary>
        /// Refers to the most recently constructed instance, since each constructor call reassigns
        /// it.
        /// </summary>
        public static MainWindowExpander self;

        /// <summary>
        /// True between a press and its release while this control holds mouse capture; MouseMove
        /// does nothing at other times.
        /// </summary>
        private bool inDrag = false;
        /// <summary>
        /// Pointer position in screen coordinates at the last press or move; each move is measured
        /// from it.
        /// </summary>
        private Point anchorPoint;

        public MainWindowExpander()
        {
            InitializeComponent();
            self = this;
            this.MouseLeftButtonDown += MainWindowExpander_MouseLeftButtonDown;
            this.MouseLeftButtonUp += MainWindowExpander_MouseLeftButtonUp;
            this.MouseMove += MainWindowExpander_MouseMove;
        }
        /// <summary>
        /// Set by MouseMove when the window's Left or Top actually changed, so a press and release
        /// with no movement counts as a click.
        /// </summary>
        bool windowMoved = false;
        private void MainWindowExpander_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!windowMoved)
                {
                    Border mainWindowBorder = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowBorder") as Border;
                    if (mainWindowBorder != null)
                    {
                        if (mainWindowBorder.Visibility == Visibility.Visible)
                        {
                            mainWindowBorder.Visibility = Visibility.Collapsed;
                            // Collapsed mode keeps the window at the top edge, and MouseMove also
                            // pins Top to 0 while the border is collapsed.
                            I4Framework.Prop.MainWindow.Top = 0;
                            button.Style = I4Framework.Func.GetResource("MainWindowExpanderButtonStyle_Down") as Style;
                            Application.Current.MainWindow.Topmost = true;
                        }
                        else
                        {
                            mainWindowBorder.Visibility = Visibility.Visible;
                            button.Style = I4Framework.Func.GetResource("MainWindowExpanderButtonStyle_Up") as Style;
                            // Expanding sets topmost only if the application property
                            // MainWindowTopmost is "1"; any other value, including the "0"
                            // default, clears it.
                            if (Func.GetAppCommonProperty("MainWindowTopmost", "0").ToString() == "1")
                            {
                                Application.Current.MainWindow.Topmost = true;
                            }
                            else
                            {
                                Application.Current.MainWindow.Topmost = false;
                            }
                        }
                    }
                }
                // Reset on every release so the next press starts out as a click.
                windowMoved = false;
                if (this.inDrag)
                {
                    // Release capture so other elements receive mouse input again.
                    this.ReleaseMouseCapture();
                    this.inDrag = false;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {

                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void MainWindowExpander_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Stored in screen coordinates because the window moves under the pointer; a point
                // relative to this control would shift along with it.
                this.anchorPoint = this.PointToScreen(e.GetPosition(this));
                this.inDrag = true;

                // Capture keeps MouseMove and MouseLeftButtonUp arriving here even when a fast
                // drag leaves the control's bounds.
                this.CaptureMouse();

                e.Handled = true;
            }
            catch (Exception ex)
            {

                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void MainWindowExpander_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (this.inDrag)
                {
                    Point currentPoint = this.PointToScreen(e.GetPosition(this));

                    var x = I4Framework.Prop.MainWindow.Left;
                    var y = I4Framework.Prop.MainWindow.Top;
                    // The horizontal shift is the pointer's travel since the last event. For
                    // example, anchor X 500 and current X 510 move the window 10 to the right. The
                    // anchor then becomes 510, so the next move is measured from there.
                    I4Framework.Prop.MainWindow.Left = (I4Framework.Prop.MainWindow.Left + currentPoint.X - this.anchorPoint.X);

                    Border mainWindowBorder = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowBorder") as Border;
                    if (mainWindowBorder != null && mainWindowBorder.Visibility == Visibility.Visible)
                    {
                        I4Framework.Prop.MainWindow.Top = (I4Framework.Prop.MainWindow.Top + currentPoint.Y - this.anchorPoint.Y);
                    }
                    else
                    {
                        // With the border collapsed, only horizontal dragging applies and Top
                        // stays at 0.
                        I4Framework.Prop.MainWindow.Top = 0;
                    }
                    this.anchorPoint = currentPoint;
                    var x2 = I4Framework.Prop.MainWindow.Left;
                    var y2 = I4Framework.Prop.MainWindow.Top;
                    // The window's position before and after, not the pointer's travel, decides
                    // whether the release will toggle; a move that leaves Left and Top unchanged
                    // keeps windowMoved false.
                    if (x != x2 || y != y2)
                    {
                        windowMoved = true;
                    }
                }
            }
            catch (Exception ex)
            {

                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
