/*
 * Manages the framework's main window: saving and restoring its size and position, colouring its
 * border and title by theme and focus, and resizing or maximizing it from custom thumbs and a
 * title-bar double-click. The constructor reads command-line flags and measures the union of all
 * screens' working areas. The framework then calls I4EventInitialize, whose LOADED_AGAIN case
 * subscribes the static handlers to the main window. On Loaded the window's size is restored
 * before its position and a timer for periodic full garbage collections starts; on Closing the
 * same parts are saved through the app's permanent-data store under FullScreen, WindowWidth,
 * WindowHeight, WindowPositionX and WindowPositionY. All state is static and so shared by every
 * instance in the process, and most handlers catch and log their own exceptions instead of letting
 * them escape.
 */
using I4Framework;
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Define = I4Framework.Define;
using Func = I4Framework.Func;
using Prop = I4Framework.Prop;
using System.ComponentModel;
using System.Windows.Interop;
using System.Diagnostics;

namespace CommonControl
{
    public partial class MainControl : UserControl
    {
        /// <summary>
        /// Set only from the fifth comma field of the second command-line argument. When false,
        /// Loaded restores nothing and Closing saves nothing, whatever the two per-app flags below
        /// say.
        /// </summary>
        private static bool doSaveAndRestore = false;
        /// <summary>
        /// Copied from the constructor's arguments. Together with doSaveAndRestore they choose
        /// which of size and position are restored on Loaded and saved on Closing. Being static,
        /// the last constructed MainControl decides for the whole process.
        /// </summary>
        public static bool isSaveWindowSize = false;
        public static bool isSaveWindowPosition = false;
        /// <summary>
        /// Size that the title-bar double-click returns to. It is first taken on Loaded, before any
        /// saved size is applied, and is refreshed each time a double-click maximizes from the
        /// normal state.
        /// </summary>
        public static double normalWidth = 0;
        public static double normalHeight = 0;

        /// <summary>
        /// Kept in a static field so the timer stays referenced for the life of the process.
        /// SetGCTimer creates it once, and later calls leave it alone.
        /// </summary>
        private static System.Threading.Timer gcTimer = null;

        /// <summary>
        /// The framework's own switch (Prop.IsDoubleClickToMaximize), which the workspace turns off
        /// in its mini mode; the apps set it here.
        /// </summary>
        public static bool IsDoubleClickToMaximize
        {
            get { return Prop.IsDoubleClickToMaximize; }
            set { Prop.IsDoubleClickToMaximize = value; }
        }

        /// <summary>
        /// Parsed from the SILENTMODE key of the fifth command-line argument. It stays 0 when the
        /// key is absent and is only logged in the shown code.
        /// </summary>
        private static int SILENTMODE = 0;

        /// <summary>
        /// The two flags say which parts of the window geometry this app wants persisted, though
        /// the command line can still turn both off through doSaveAndRestore. Parsing errors are
        /// logged and do not stop construction. The desktop bounds are measured at the end whether
        /// or not parsing succeeded.
        /// </summary>
        public MainControl(bool saveWindowSize, bool saveWindowPosition)
        {
            isSaveWindowSize = saveWindowSize;
            isSaveWindowPosition = saveWindowPosition;
            Trace.WriteLine("[MainControl] CommandLineArguments=" + string.Join(" ", Prop.CommandLineArguments));
            Trace.WriteLine("[MainControl] AppUsersPath=" + Prop.AppUsersPath);
            Trace.WriteLine("[MainControl] AppUsersRootPath=" + Prop.AppUsersRootPath);
            try
            {
                // A null argument array skips all parsing, so doSaveAndRestore and SILENTMODE keep
                // their current static values.
                string[] strCmdLineArgs = Prop.CommandLineArguments;
                if (strCmdLineArgs != null)
                {
                    // Index 1 holds a comma-separated list whose fifth field switches saving and
                    // restoring. For example, "a,b,c,d,1" sets doSaveAndRestore to true.
                    // "a,b,c,d", or a fifth field of "x", leaves the current value unchanged.
                    if (strCmdLineArgs.Length > 1)
                    {
                        string[] tArgv = strCmdLineArgs[1].Split(',');

                        if (tArgv.Length > 4)
                        {
                            if (tArgv[4] == "1")
                            {
                                doSaveAndRestore = true;
                            }
                            else if (tArgv[4] == "0")
                            {
                                doSaveAndRestore = false;
                            }
                        }
                    }


                    // Index 4 carries comma-separated KEY=VALUE pairs, and keys are matched
                    // case-insensitively. For "SilentMode=3,Other" the first pair sets SILENTMODE
                    // to 3, and "Other" is skipped because it has no '='.
                    if (strCmdLineArgs.Length > 4)
                    {
                        int iloop;
                        string[] lsCmdThird = strCmdLineArgs[4].Split(',');
                        int iMax = lsCmdThird.Length;
                        for (iloop = 0; iloop < iMax; iloop++)
                        {
                            string[] sArgv = lsCmdThird[iloop].Split('=');
                            if (sArgv.Length > 1)
                            {
                                if (sArgv[0].ToUpper() == "WINTYPE")
                                {

                                }
                                else if (sArgv[0].ToUpper() == "SILENTMODE")
                                {
                                    // int.TryParse writes 0 into the field when the text is not a
                                    // number, so "SILENTMODE=on" resets any earlier value to 0.
                                    int.TryParse(sArgv[1].ToUpper(), out SILENTMODE);
                                }
                            }
                        }
                    }

                }

            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_DEBUG, this, ex.Message + Environment.NewLine + ex.StackTrace);                
            }

            Func.SystemLogger(Define.LogStatus.LOG_INFORMATION, this, "CommonControl.MainControl SILENTMODE = " + SILENTMODE);
            // Fills the static desktop bounds that RestoreWindowPosition clamps against, so it has
            // to run before the main window raises Loaded.
            GetAllWorkingArea();
        }

        /// <summary>
        /// Subscribed in I4EventInitialize. In order, it marks the title, records the normal size,
        /// restores geometry, colours the dark-theme border and starts the collection timer. An
        /// exception is logged and skips the remaining steps.
        /// </summary>
        private static void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // 顯示 Sim標記
                if (Func.GetAppProperty("AppManagerServer", "").ToString().Trim() == "")
                {
                    // The suffix is added only when no AppManagerServer property is set. LoginType
                    // "EDU" takes precedence over SessionType "SIM", so at most one suffix is
                    // appended per Loaded event.
                    object TitleLabel = Prop.MainWindow.FindName("I4F_MainWindowTitle");

                    if (TitleLabel != null)
                    {
                        Label TitleLabelI4 = TitleLabel as Label;
                        if (TitleLabelI4 != null)
                        {
                            if (Func.GetAppGlobalPermanentData("LoginType", "", false) == "EDU")
                            {
                                TitleLabelI4.Content += Func.GetResource("CommonControl.k02", "(SIM)").ToString();
                            }
                            else if (Func.GetAppGlobalPermanentData("SessionType", "", false) == "SIM")
                            {
                                TitleLabelI4.Content += Func.GetResource("CommonControl.k01", "(SIM)").ToString();
                            }
                        }
                    }
                }

                // 紀錄這一次視窗大小
                normalWidth = Application.Current.MainWindow.ActualWidth;
                normalHeight = Application.Current.MainWindow.ActualHeight;

                Func.SystemLogger(Define.LogStatus.LOG_INFORMATION, Application.Current, "[CommonControl] normalWidth="+normalWidth+" normalHeight="+normalHeight );

                // normalWidth and normalHeight were read from ActualWidth and ActualHeight just
                // above, before RestoreWindowSize changes the size, so a first double-click
                // restore returns to the initial layout size. Size is restored before position
                // because CenterWindowOnScreen and the right-edge clamp in RestoreWindowPosition
                // read the window's width.
                if (doSaveAndRestore)
                {
                    if (isSaveWindowSize)
                    {
                        RestoreWindowSize();
                    }
                    if (isSaveWindowPosition)
                    {
                        RestoreWindowPosition();
                    }
                    else
                    {
                        // Without saved-position support, the window is centred on the primary
                        // screen, or pinned to 0,0 when AppStartupCenterScreen is not "1", instead
                        // of staying where it opened.
                        CenterWindowOnScreen();
                    }
                }

                // Set Main Window Border Color
                if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                {
                    // The theme's MainPageBorder brush is used when present; otherwise the fixed
                    // grey brush is. With VersionType "TW" the one-unit border goes on the named
                    // inner Border, and other versions put it on the window itself, the same split
                    // SetFocusStyle uses.
                    object resource = Func.GetResource("MainPageBorder", null);

                    SolidColorBrush Border_Color = new BrushConverter().ConvertFromString("#575757") as SolidColorBrush;

                    if (resource != null)
                    {
                        Border_Color = Func.GetResource("MainPageBorder", null) as SolidColorBrush;
                    }

                    if (Func.GetAppGlobalPermanentData("VersionType", "", false) == "TW")
                    {
                        Border I4F_MainWindowBorder = Prop.MainWindow.FindName("I4F_MainWindowBorder") as Border;

                        if (I4F_MainWindowBorder != null)
                        {
                            I4F_MainWindowBorder.BorderBrush = Border_Color;
                            I4F_MainWindowBorder.BorderThickness = new System.Windows.Thickness(1);
                        }
                    }
                    else
                    {
                        Application.Current.MainWindow.BorderBrush = Border_Color;
                        Application.Current.MainWindow.BorderThickness = new System.Windows.Thickness(1);
                    }
                }

                // Set GC Collect
                SetGCTimer();
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_DEBUG, null, ex.Message + Environment.NewLine + ex.StackTrace);                
            }
            
        }

        /// <summary>
        /// Both defaults are 30*60*1000 = 1,800,000 ms, so the first collection runs 30 minutes
        /// after Loaded and then every 30 minutes. Because of the null check, repeated Loaded
        /// events keep the first timer and its original schedule.
        /// </summary>
        private static void SetGCTimer(int dueTime = 30 * 60 * 1000, int periodTime = 30 * 60 * 1000)
        {
            try
            {
                if (gcTimer == null)
                    gcTimer = new System.Threading.Timer(new TimerCallback(DoGCCollect), null, dueTime, periodTime);
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_DEBUG, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The timer calls this on a thread-pool thread, and it starts a separate thread for the
        /// collection so the callback returns at once. GC.Collect(2) forces a blocking collection
        /// of generations 0 through 2, that is, of the whole managed heap.
        /// </summary>
        private static void DoGCCollect(object state)
        {
            Thread thread = new Thread(new ThreadStart(
                () =>
                {
                    try
                    {
                        GC.Collect(2);
                    }
                    catch (System.Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.LOG_DEBUG, null, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));

            thread.Start();
        }

        /// <summary>
        /// Centres the window using SystemParameters, which are in device-independent units like
        /// Left and Top. Example: a 1920x1080 primary screen and a 1200x800 window give Left = 960
        /// - 600 = 360 and Top = 540 - 400 = 140. Because AppStartupCenterScreen defaults to "1",
        /// the window is centred unless that key holds another value.
        /// </summary>
        private static void CenterWindowOnScreen()
        {
            try
            {
                if (Func.GetAppGlobalPermanentData("AppStartupCenterScreen", "1", false) == "1")
                {
                    double Sw = SystemParameters.PrimaryScreenWidth;
                    double Sh = SystemParameters.PrimaryScreenHeight;

                    double Ww = Application.Current.MainWindow.Width;
                    double Wh = Application.Current.MainWindow.Height;

                    Application.Current.MainWindow.Left = Sw / 2 - Ww / 2;
                    Application.Current.MainWindow.Top = Sh / 2 - Wh / 2;
                }
                else
                {
                    Application.Current.MainWindow.Left = 0;
                    Application.Current.MainWindow.Top = 0;
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_DEBUG, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Subscribed in I4EventInitialize. It saves the same parts Loaded restores, behind the
        /// same doSaveAndRestore gate, and never sets e.Cancel, so closing always proceeds.
        /// </summary>
        private static void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (doSaveAndRestore)
                {
                    if (isSaveWindowSize)
                    {
                        SaveWindowSize();
                    }
                    if (isSaveWindowPosition)
                    {
                        SaveWindowPosition();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_DEBUG, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A maximized window stores only FullScreen=1 and leaves the last saved width and height
        /// in place, so the stored normal size survives until the window is next closed
        /// unmaximized. Sizes below MinWidth or MinHeight are not written. Values are written with
        /// ToString in the current culture and read back by double.Parse in RestoreWindowSize.
        /// </summary>
        private static void SaveWindowSize()
        {
            try
            {
                if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
                {
                    Func.SetAppPermanentData("FullScreen", "1");
                }
                else
                {
                    Func.SetAppPermanentData("FullScreen", "0");
                    double width = Application.Current.MainWindow.ActualWidth;
                    double height = Application.Current.MainWindow.ActualHeight;
                    double minWidth = Prop.MainWindow.MinWidth;
                    double minHeight = Prop.MainWindow.MinHeight;
                    if ((width >= minWidth) && (height >= minHeight))
                    {
                        Func.SetAppPermanentData("WindowWidth", width.ToString());
                        Func.SetAppPermanentData("WindowHeight", height.ToString());
                        Trace.WriteLine("[SaveWindowSize] width=" + width + " height=" + height);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_DEBUG, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Left and Top are stored as they are, even for a maximized window; RestoreWindowPosition
        /// ignores them whenever FullScreen is "1".
        /// </summary>
        private static void SaveWindowPosition()
        {
            try
            {
                double left = Application.Current.MainWindow.Left;
                double top = Application.Current.MainWindow.Top;
                Func.SetAppPermanentData("WindowPositionX", left.ToString());
                Func.SetAppPermanentData("WindowPositionY", top.ToString());
                Trace.WriteLine("[SaveWindowPosition] x=" + left + " y=" + top);
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_DEBUG, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs before RestoreWindowPosition. Missing keys default to "-1", which fails the
        /// positive check and keeps the designed size. A value double.Parse cannot read throws, is
        /// logged, and also keeps the designed size. Example: with MinWidth 800 and MinHeight 600,
        /// a saved 1024x700 is applied and a saved 700x700 is ignored.
        /// </summary>
        private static void RestoreWindowSize()
        {
            try
            {
                if (Func.GetAppPermanentData("FullScreen", "0").ToString() == "1")
                {
                    Prop.MainWindow.WindowState = WindowState.Maximized;
                }
                else
                {
                    double width = double.Parse(Func.GetAppPermanentData("WindowWidth", "-1").ToString());
                    double height = double.Parse(Func.GetAppPermanentData("WindowHeight", "-1").ToString());
                    double minWidth = Prop.MainWindow.MinWidth;
                    double minHeight = Prop.MainWindow.MinHeight;
                    if ((width > 0) && (height > 0) && (width >= minWidth && height >= minHeight))
                    {
                        Trace.WriteLine("[RestoreWindowSize] width=" + width + " height=" + height);
                        Application.Current.MainWindow.Width = width;
                        Application.Current.MainWindow.Height = height;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_DEBUG, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Does nothing when FullScreen is "1", because RestoreWindowSize has already maximized the
        /// window. If both keys are missing (-1, -1), it falls back to CenterWindowOnScreen. Only
        /// the horizontal position is checked against the desktop; Top is applied as saved.
        /// </summary>
        private static void RestoreWindowPosition()
        {
            try
            {
                if (Func.GetAppPermanentData("FullScreen", "0").ToString() == "0")
                {
                    double left = double.Parse(Func.GetAppPermanentData("WindowPositionX", "-1").ToString());
                    double top = double.Parse(Func.GetAppPermanentData("WindowPositionY", "-1").ToString());
                    if (left == -1 && top == -1)
                    {
                        CenterWindowOnScreen();
                    }
                    else
                    {
                        // The working-area bounds come from Windows Forms in device pixels, while
                        // Left is in device-independent units, and TransformFromDevice.M11
                        // converts between them. Example: at 150% scaling M11 is about 0.667, so a
                        // 0..1920 pixel desktop becomes 0..1280 units. Without a presentation
                        // source the factor stays 1.
                        double scaleX = 1.0;
                        PresentationSource source = PresentationSource.FromVisual(Application.Current.MainWindow);
                        if (source != null && source.CompositionTarget != null)
                        {
                            scaleX = source.CompositionTarget.TransformFromDevice.M11;
                        }
                        double areaLeft = workingArea_left * scaleX;
                        double areaRight = workingArea_right * scaleX;
                        // The left bound is inclusive and the right bound exclusive, so a saved
                        // left exactly on the right edge counts as off the desktop.
                        if (left>=areaLeft && left < areaRight)
                        {
                            Application.Current.MainWindow.Left = left;
                            Application.Current.MainWindow.Top = top;
                            Func.SystemLogger(Define.LogStatus.LOG_INFORMATION, "CommonControl.MainControl", "[RestoreWindowPosition] x=" + left + " y=" + top);
                        }
                        else
                        {
                            // Off-desktop positions are clamped. With a 0..1280 area and a
                            // 1000-unit-wide window, a saved left of -300 becomes 0, and a saved
                            // left of 1500 becomes 1280 - 1000 = 280, which puts the window's
                            // right edge on the desktop's right edge.
                            if (left < areaLeft)
                            {
                                Application.Current.MainWindow.Left = areaLeft;
                            }
                            else if (left >= areaRight)
                            {
                                Application.Current.MainWindow.Left = areaRight-Application.Current.MainWindow.ActualWidth;
                            }
                            
                            Application.Current.MainWindow.Top = top;
                            Func.SystemLogger(Define.LogStatus.LOG_INFORMATION, "CommonControl.MainControl", "[RestoreWindowPosition] x=" + Application.Current.MainWindow.Left + " y=" + top);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_DEBUG, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Union of all screens' working areas in pixels. Starting from 0, left and top can only
        /// move negative, and right and bottom can only grow. The fields are never reset, so each
        /// constructor call can widen them but never shrink them.
        /// </summary>
        private static double workingArea_left = 0;
        private static double workingArea_right = 0;
        private static double workingArea_top = 0;
        private static double workingArea_bottom = 0;
        /// <summary>
        /// Example: a primary working area of 0..1920 and a second screen at -1280..0 give left =
        /// -1280 and right = 1920; top and bottom take the extremes in the same way.
        /// </summary>
        private void GetAllWorkingArea()
        {
            try
            {
                int count = System.Windows.Forms.Screen.AllScreens.Length;
                for (int i = 0; i < count; i++)
                {
                    // WorkingArea excludes taskbars and docked bars, so the bounds describe the
                    // usable desktop rather than the full screens.
                    Rectangle screen = System.Windows.Forms.Screen.AllScreens[i].WorkingArea;
                    if (screen.Left < workingArea_left)
                    {
                        workingArea_left = screen.Left;
                    }
                    if (screen.Right > workingArea_right)
                    {
                        workingArea_right = screen.Right;
                    }
                    if (screen.Top < workingArea_top)
                    {
                        workingArea_top = screen.Top;
                    }
                    if (screen.Bottom > workingArea_bottom)
                    {
                        workingArea_bottom = screen.Bottom;
                    }
                }
                Func.SystemLogger(Define.LogStatus.LOG_INFORMATION, this, "[GetAllWorkingArea] workingArea_left=" + workingArea_left + " workingArea_right=" + workingArea_right + " workingArea_top=" + workingArea_top + " workingArea_bottom=" + workingArea_bottom);
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_DEBUG, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Status callback from the framework. LOADED_COMMON_AGAIN only applies the
        /// AppManagerTopmost setting, and then only ever to true. LOADED_AGAIN wires the resize
        /// thumbs and the main window's lifecycle and focus events to the static handlers in this
        /// class. Other statuses are ignored.
        /// </summary>
        public static void I4EventInitialize(I4EventArgs i4e)
        {
            switch (i4e.Status)
            {
                case Define.Status.LOADED_COMMON_AGAIN:
                    if (Func.GetAppCommonProperty("AppManagerTopmost", "0").ToString() == "1") Application.Current.MainWindow.Topmost = true;
                    break;
                case Define.Status.LOADED_AGAIN:
                    Func.SystemLogger(Define.LogStatus.LOG_INFORMATION, null, "CommonControl.I4EventInitialize");

                    try
                    {
                        // Each Thumb is looked up by name, and a missing one is skipped. All of
                        // them share Thumb_DragDelta, which reads the edge to move from the
                        // thumb's Tag.
                        Thumb resizeleft = Prop.MainWindow.FindName("ResizeLeft") as Thumb;
                        Thumb resizetop = Prop.MainWindow.FindName("ResizeTop") as Thumb;
                        Thumb resizeright = Prop.MainWindow.FindName("ResizeRight") as Thumb;
                        Thumb resizebottom = Prop.MainWindow.FindName("ResizeBottom") as Thumb;
                        Thumb resizetopleft = Prop.MainWindow.FindName("ResizeTopLeft") as Thumb;
                        Thumb resizetopright = Prop.MainWindow.FindName("ResizeTopRight") as Thumb;
                        Thumb resizebottomright = Prop.MainWindow.FindName("ResizeBottomRight") as Thumb;
                        Thumb resizebottomleft = Prop.MainWindow.FindName("ResizeBottomLeft") as Thumb;

                        if (resizeleft != null) resizeleft.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                        if (resizetop != null) resizetop.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                        if (resizeright != null) resizeright.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                        if (resizebottom != null) resizebottom.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                        if (resizetopleft != null) resizetopleft.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                        if (resizetopright != null) resizetopright.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                        if (resizebottomright != null) resizebottomright.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                        if (resizebottomleft != null) resizebottomleft.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);

                        // These subscriptions have to be in place before the main window raises
                        // Loaded; otherwise MainWindow_Loaded never runs, and no size, position or
                        // border is restored for that window.
                        Application.Current.MainWindow.Closing += MainWindow_Closing;
                        Application.Current.MainWindow.Loaded += MainWindow_Loaded;

                        Application.Current.MainWindow.Activated += MainWindow_Activated;
                        Application.Current.MainWindow.Deactivated += MainWindow_Deactivated;
                        Application.Current.MainWindow.StateChanged += MainWindow_StateChanged;

                        // The double-click maximize handler is attached only when no
                        // AppManagerServer property is set; otherwise this code adds nothing to
                        // the title bar.
                        if (Func.GetAppProperty("AppManagerServer", "").ToString().Trim() == "")
                        {
                            //設定MainWindow 可以 mouse click on 雙擊
                            FrameworkElement borderGrid = Prop.MainWindow.FindName("I4F_MainWindowTitleBar") as FrameworkElement;
                            if (borderGrid != null)
                            {
                                borderGrid.MouseLeftButtonDown += new MouseButtonEventHandler( borderGrid_MouseLeftButtonDown);
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.LOG_DEBUG, null, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The correction is queued rather than done inline, so it reads the Top the window has
        /// after the state change settles. A negative Top is pulled to 0, and the resulting state
        /// and position are logged.
        /// </summary>
        private static void MainWindow_StateChanged(object sender, EventArgs e)
        {
            Application.Current.MainWindow.Dispatcher.BeginInvoke(
                DispatcherPriority.ContextIdle, //use lower than the one that performs layout
                new ThreadStart(
                    () =>
                    {
                        try
                        {
                            if (Application.Current.MainWindow.Top < 0)
                            {
                                Application.Current.MainWindow.Top = 0;
                            }
                            Func.SystemLogger(Define.LogStatus.LOG_INFORMATION, "CommonControl.MainControl", "[MainWindow_StateChanged] state = " + Application.Current.MainWindow.WindowState.ToString());
                            Func.SystemLogger(Define.LogStatus.LOG_INFORMATION, "CommonControl.MainControl", "[MainWindow_StateChanged] restore window position top=" + Application.Current.MainWindow.Top + " left=" + Application.Current.MainWindow.Left);
                        }
                        catch (System.Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.LOG_DEBUG, "CommonControl.MainControl", ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));            
        }

        /// <summary>
        /// Together with MainWindow_Activated, keeps the border and title colours in step with
        /// whether the main window is the active one.
        /// </summary>
        private static void MainWindow_Deactivated(object sender, EventArgs e)
        {
            SetFocusStyle(false);
        }

        private static void MainWindow_Activated(object sender, EventArgs e)
        {
            SetFocusStyle(true);
        }

        /// <summary>
        /// Applies the active or inactive look in three steps: border colour for the dark theme,
        /// border style for other themes when no AppManagerServer is set, then title colour.
        /// Settings and resources are read again on every call, so a changed theme takes effect at
        /// the next activation.
        /// </summary>
        private static void SetFocusStyle(bool isFocus)
        {
            try
            {
                string AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString(); // Dark Og Light

                if (AppExtendedResources == "Dark")
                {
                    SolidColorBrush bdrWinColor = null;

                    object resource_focus = Func.GetResource("MainWindowBorder_Focus", null);
                    object resource_notFocus = Func.GetResource("MainWindowBorder_NotFocus", null);

                    // The theme's brush pair is used only when both resources exist. If either is
                    // missing, the fixed greys are used, with the lighter one marking the active
                    // window.
                    if (resource_focus != null && resource_notFocus != null)
                    {
                        bdrWinColor = resource_notFocus as SolidColorBrush;

                        if (isFocus)
                        {
                            bdrWinColor = resource_focus as SolidColorBrush;
                        }
                    }
                    else
                    {
                        bdrWinColor = new BrushConverter().ConvertFromString("#474747") as SolidColorBrush;

                        if (isFocus)
                        {
                            bdrWinColor = new BrushConverter().ConvertFromString("#878787") as SolidColorBrush;
                        }
                    }

                    if (Func.GetAppGlobalPermanentData("VersionType", "", false) == "TW")
                    {
                        Border I4F_MainWindowBorder = Prop.MainWindow.FindName("I4F_MainWindowBorder") as Border;

                        if (I4F_MainWindowBorder != null)
                        {
                            I4F_MainWindowBorder.BorderBrush = bdrWinColor;
                            I4F_MainWindowBorder.BorderThickness = new System.Windows.Thickness(1);
                        }
                    }
                    else
                    {
                        Application.Current.MainWindow.BorderBrush = bdrWinColor;
                        Application.Current.MainWindow.BorderThickness = new System.Windows.Thickness(1);
                    }
                }
                else if (Func.GetAppProperty("AppManagerServer", "").ToString().Trim() == "")
                {
                    // Relies on the main window's Content being a Grid whose first child is the
                    // frame Border; any other layout is left untouched. The not-focused style is
                    // assigned first and then replaced when the window has focus.
                    Grid MainWin_Grid = Prop.MainWindow.Content as Grid;

                    if (MainWin_Grid != null)
                    {
                        Border MainWind_Border = MainWin_Grid.Children[0] as Border;
                        if (MainWind_Border != null)
                        {
                            MainWind_Border.Style = Func.GetResource("CommonMainWindowBorder_notFocus", null) as Style;
                            if (isFocus)
                            {
                                MainWind_Border.Style = Func.GetResource("CommonMainWindowBorder", null) as Style;
                            }
                        }

                    }
                }


                Label TitleLabel = Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label;


                // With no AppManagerServer the title is white when active and grey when not. With
                // a server, MainWindowPostfix "4" in a non-dark theme gives black and grey, and
                // all other cases give white and grey. A missing title label is skipped.
                if (Func.GetAppProperty("AppManagerServer", "").ToString().Trim() == "")
                {
                    if (TitleLabel != null)
                    {
                        if (isFocus)
                        {
                            TitleLabel.Foreground = System.Windows.Media.Brushes.White;
                        }
                        else
                        {
                            TitleLabel.Foreground = System.Windows.Media.Brushes.Gray;
                        }
                    }
                }
                else if (Func.GetAppCommonProperty("MainWindowPostfix", "").ToString() == "4" && AppExtendedResources != "Dark")
                {
                    if (TitleLabel != null)
                    {
                        if (isFocus)
                        {
                            TitleLabel.Foreground = System.Windows.Media.Brushes.Black;
                        }
                        else
                        {
                            TitleLabel.Foreground = System.Windows.Media.Brushes.Gray;
                        }
                    }
                }
                else
                {
                    if (TitleLabel != null)
                    {
                        if (isFocus)
                        {
                            TitleLabel.Foreground = System.Windows.Media.Brushes.White;
                        }
                        else
                        {
                            TitleLabel.Foreground = System.Windows.Media.Brushes.Gray;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_DEBUG, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private static void MainWindow_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SetFocusStyle(false);
        }

        private static void MainWindow_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SetFocusStyle(true);
        }

        private static void MainWindow_LostFocus(object sender, RoutedEventArgs e)
        {
            SetFocusStyle(false);
        }

        private static void MainWindow_GotFocus(object sender, RoutedEventArgs e)
        {
            SetFocusStyle(true);
        }


        /// <summary>
        /// Acts only on the second click of a double-click, and only while IsDoubleClickToMaximize
        /// is on. From Normal it records the size, caps MaxWidth and MaxHeight and maximizes. From
        /// any other state it restores normalWidth and normalHeight and lifts the caps.
        /// </summary>
        public static void borderGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (IsDoubleClickToMaximize)
                {
                    if (e.ClickCount == 2)
                    {

                        if (Application.Current.MainWindow.WindowState == WindowState.Normal)
                        {
                            // 儲存 MaximizeWindow 之前的大小
                            normalWidth = Application.Current.MainWindow.ActualWidth;
                            normalHeight = Application.Current.MainWindow.ActualHeight;

                            // The maximized size is bounded by MaxWidth and MaxHeight. Capping
                            // them to the WorkingArea of the monitor holding the window keeps the
                            // maximized window out of that monitor's taskbar area.
                            var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(Application.Current.MainWindow).Handle);

                            Application.Current.MainWindow.MaxHeight = screen.WorkingArea.Height;
                            Application.Current.MainWindow.MaxWidth = screen.WorkingArea.Width;

                            Application.Current.MainWindow.WindowState = WindowState.Maximized;
                        }
                        else
                        {
                            // 還原 MaximizeWindow 之前的大小
                            Application.Current.MainWindow.Width = normalWidth;
                            Application.Current.MainWindow.Height = normalHeight;
                            // The very large limits undo the caps set when maximizing, so the
                            // restored window can again be resized beyond the monitor's working
                            // area.
                            Application.Current.MainWindow.MaxHeight = 9999999;
                            Application.Current.MainWindow.MaxWidth = 9999999;

                            Application.Current.MainWindow.WindowState = WindowState.Normal;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_DEBUG, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each Thumb's Tag names its edges with the letters T, L, B and R, combined for corners
        /// such as "TL", so one handler serves all eight thumbs. A Tag that is not a string either
        /// fails the cast or yields null; the exception is logged and the drag changes nothing.
        /// </summary>
        private static void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                Thumb senderObject = (Thumb)sender;

                string direction = (string)senderObject.Tag;

                // Top and left drags resize and move together. The new size is clamped to the
                // Min/Max range, and the window shifts by the amount the size actually changed, so
                // the opposite edge stays put. Example: height 500 with MinHeight 400, and the top
                // edge dragged down by 150, gives 350, which is clamped to 400, so Top moves down
                // by 100.
                if (direction.Contains("T"))
                {
                    double heightOld = Prop.MainWindow.Height;
                    double heightNew = Math.Min(Math.Max(Prop.MainWindow.MinHeight, Prop.MainWindow.ActualHeight - e.VerticalChange), Prop.MainWindow.MaxHeight);

                    Prop.MainWindow.Top = Prop.MainWindow.Top + (heightOld - heightNew);
                    Prop.MainWindow.Height = heightNew;
                }
                if (direction.Contains("L"))
                {
                    double widthOld = Prop.MainWindow.Width;
                    double widthNew = Math.Min(Math.Max(Prop.MainWindow.MinWidth, Prop.MainWindow.ActualWidth - e.HorizontalChange), Prop.MainWindow.MaxWidth);

                    Prop.MainWindow.Left = Prop.MainWindow.Left + (widthOld - widthNew);
                    Prop.MainWindow.Width = widthNew;
                }
                // Bottom and right drags only change the size, clamped the same way. For example,
                // dragging the right edge by +40 on a 600-wide window with MaxWidth 620 yields
                // 620.
                if (direction.Contains("B"))
                {
                    Prop.MainWindow.Height = Math.Min(Math.Max(Prop.MainWindow.MinHeight, Prop.MainWindow.ActualHeight + e.VerticalChange), Prop.MainWindow.MaxHeight);
                }
                if (direction.Contains("R"))
                {
                    Prop.MainWindow.Width = Math.Min(Math.Max(Prop.MainWindow.MinWidth, Prop.MainWindow.ActualWidth + e.HorizontalChange), Prop.MainWindow.MaxWidth);
                }

                // Marking the event handled stops DragDelta from routing further up the element
                // tree.
                e.Handled = true;
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_DEBUG, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
