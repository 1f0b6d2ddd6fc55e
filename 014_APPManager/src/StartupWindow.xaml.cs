/*
 * Builds the splash window's title text and logo in the constructor and applies dark colors once
 * the window has loaded. The title starts from the login title resource, falls back to App.Name,
 * and gets a culture-specific postfix and an optional simulation marker. It is replaced entirely
 * when a DebugMode.txt file exists. The logo comes from a configured splash image or else from an
 * icon file, and debug mode then swaps in a second icon when it is present.
 */
using I4Framework;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// StartupWindow.xaml 的互動邏輯
    /// </summary>
    public partial class StartupWindow : Window
    {

        public StartupWindow()
        {
            InitializeComponent();
            this.Loaded += StartupWindow_Loaded;

            //登入視窗Title
            string systemNameStr = Func.GetResource("App.LoginWindowTitle", "").ToString();
            if (systemNameStr == "")
            {
                systemNameStr = Func.GetResource("App.Name", "").ToString();
            }
            // The postfix is stored under a key with the culture appended, e.g. Postfix.en-US; an
            // empty value adds nothing.
            systemNameStr += Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
            // Any failure while reading the session file is ignored, and the title just lacks the
            // marker.
            try
            {
                string session_type = "";
                string session_file = Prop.AppRootPath + "SessionType.ini";
                if (File.Exists(session_file))
                {
                    string[] lines = File.ReadAllLines(session_file);
                    // Only the last non-blank line counts; e.g. lines "SIM", "", "X" leave X, so
                    // no marker is added.
                    foreach (string line in lines)
                    {
                        if (line.Trim() == "")
                        {
                            continue;
                        }
                        session_type = line.Trim();
                    }
                }
                if (session_type == "SIM")
                {
                    systemNameStr += Func.GetResource("TCoreLogin.k042", "(SIM)").ToString();
                }
            }
            catch (Exception ex)
            {
            }
            if (File.Exists(Prop.AppRootPath + "DebugMode.txt"))
            {
                // Debug mode discards everything built above, including the postfix and the
                // marker.
                systemNameStr = Func.GetAppGlobalPermanentData("TCSystemName", "", false) + " (DebugMode)";
            }
            text_name.Text = systemNameStr;

            string splaceLogo= Func.GetAppCommonProperty("SplashScreen.AppLogo", "").ToString();
            if (splaceLogo != "")
            {
                // A configured logo name wins over the icon file and is loaded as PNG from the
                // Images folder; the window icon is left unchanged.
                image_logo.Source =(ImageSource) Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/" + splaceLogo, ImageFormat.Png, true);
            }
            else if (File.Exists(Prop.AppDictionariesAPath + "Images/AppLogo.ico"))
            {
                //Windows Icon
                string rpath = Prop.AppDictionariesRPath;
                // The existence check uses the absolute dictionaries path, while the icon loads
                // through a site-of-origin pack URI built from the relative path, so both must
                // name the same folder.
                var iconuri = new Uri("pack://siteoforigin:,,,/" + rpath + "Images/AppLogo.ico");
                this.Icon = BitmapFrame.Create(iconuri);
                image_logo.Source = Icon;
            }

            if (File.Exists(Prop.AppRootPath + "DebugMode.txt"))
            {
                // In debug mode the second icon replaces both the logo and the window icon, even
                // when a configured logo was set above.
                if (File.Exists(Prop.AppDictionariesAPath + "Images/AppLogo2.ico"))
                {
                    string rpath = Prop.AppDictionariesRPath;
                    var iconuri = new Uri("pack://siteoforigin:,,,/" + rpath + "Images/AppLogo2.ico");
                    this.Icon = BitmapFrame.Create(iconuri);
                    image_logo.Source = Icon;
                }
            }
        }

        private void StartupWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainContent.AppExtendedResources == "Dark")
                {
                    border.BorderBrush = new BrushConverter().ConvertFromString("#575757") as Brush;
                    border.Background = new BrushConverter().ConvertFromString("#2D2D30") as Brush;
                    text_msg.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Wraps a GDI icon's handle in a WPF image source at the icon's own size; the icon must
        /// still be valid while this runs.
        /// </summary>
        public static System.Windows.Media.ImageSource ToImageSource(System.Drawing.Icon icon)
        {
            ImageSource imageSource =
                System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                    icon.Handle,
                    System.Windows.Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            return imageSource;
        }

    }
}
