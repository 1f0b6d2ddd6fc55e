using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace I4Framework
{
    /// <summary>
    /// The running app's properties. The host sets them at start (AppRootPath, AppID, AppCulture,
    /// CommandLineArguments, MainWindow, MainPage, ...); a folder that the host does not set is
    /// derived from AppRootPath:
    ///   AppGlobalRootPath\I4Framework.PermanentData.xml global permanent data (the install's: the
    ///                                                    launcher's folder, AppRootPath when unset)
    ///   AppRootPath\CommonCom\                          CommonComPath (Config, Images, culture strings)
    ///   AppRootPath\&lt;culture&gt;\                       AppCulturePath (its Dictionaries\ hold the
    ///                                                    culture's resource dictionaries and images)
    ///   AppRootPath\Users\&lt;AppID&gt;\                   AppUsersRootPath = AppUsersPath (the app's data)
    /// Every folder ends with a separator, so callers append file names.
    /// </summary>
    public static class Prop
    {
        private static string appRootPath, appGlobalRootPath, appManagerPath, commonComPath, appCulturePath,
            appDictionariesAPath, appDictionariesRPath, appUsersRootPath, appUsersPath;

        public static string AppID { get; set; } = "";

        public static string AppCulture { get; set; } = "zh-CHT";

        public static string[] CommandLineArguments { get; set; } = new string[0];

        /// <summary>The app's service key as the host was given it (kept as given, never decoded).</summary>
        public static string AppServiceKey { get; set; } = "";

        /// <summary>File name of the program that runs the app.</summary>
        public static string FinalExeName { get; set; } = "";

        /// <summary>The launcher's registration name; empty when none.</summary>
        public static string AppManagerRegister { get; set; } = "";

        public static string MainWindowTitle { get; set; } = "";

        public static bool IsShowMainWindow { get; set; } = true;

        public static bool IsDoubleClickToMaximize { get; set; } = true;

        public static bool IsExitingWithoutConfirmation { get; set; }

        public static double WindowNormalWidth { get; set; } = 1024;

        public static double WindowNormalHeight { get; set; } = 768;

        /// <summary>The main window the host built; the apps look its named parts up.</summary>
        public static Window MainWindow
        {
            get { return WpfState.MainWindow; }
            set { WpfState.MainWindow = value; }
        }

        /// <summary>The page the host shows in the main window's frame.</summary>
        public static Page MainPage
        {
            get { return WpfState.MainPage; }
            set { WpfState.MainPage = value; }
        }

        public static string AppRootPath
        {
            get { return appRootPath ?? Folder(AppDomain.CurrentDomain.BaseDirectory); }
            set { appRootPath = Folder(value); }
        }

        public static string AppGlobalRootPath
        {
            get { return appGlobalRootPath ?? AppRootPath; }
            set { appGlobalRootPath = Folder(value); }
        }

        public static string AppManagerPath
        {
            get { return appManagerPath ?? AppRootPath; }
            set { appManagerPath = Folder(value); }
        }

        public static string CommonComPath
        {
            get { return commonComPath ?? Folder(Path.Combine(AppRootPath, "CommonCom")); }
            set { commonComPath = Folder(value); }
        }

        public static string AppCulturePath
        {
            get { return appCulturePath ?? Folder(Path.Combine(AppRootPath, AppCulture)); }
            set { appCulturePath = Folder(value); }
        }

        /// <summary>The culture's dictionary folder, absolute.</summary>
        public static string AppDictionariesAPath
        {
            get { return appDictionariesAPath ?? Folder(Path.Combine(AppCulturePath, "Dictionaries")); }
            set { appDictionariesAPath = Folder(value); }
        }

        /// <summary>The culture's dictionary folder relative to the program's folder (for pack://siteoforigin).</summary>
        public static string AppDictionariesRPath
        {
            get
            {
                if (appDictionariesRPath != null) return appDictionariesRPath;
                Uri from = new Uri(Folder(AppDomain.CurrentDomain.BaseDirectory));
                return Uri.UnescapeDataString(from.MakeRelativeUri(new Uri(AppDictionariesAPath)).ToString());
            }
            set { appDictionariesRPath = value; }
        }

        public static string AppUsersRootPath
        {
            get { return appUsersRootPath ?? Folder(Path.Combine(AppRootPath, "Users", AppID)); }
            set { appUsersRootPath = Folder(value); }
        }

        public static string AppUsersPath
        {
            get { return appUsersPath ?? AppUsersRootPath; }
            set { appUsersPath = Folder(value); }
        }

        private static string Folder(string path)
        {
            if (path == null) return null;
            return path.EndsWith("\\") || path.EndsWith("/") ? path : path + Path.DirectorySeparatorChar;
        }

        /// <summary>The splash screen the host shows at start; Func.CloseSplashScreen closes it.</summary>
        public static SplashScreen SplashScreen
        {
            get { return WpfState.SplashScreen; }
            set { WpfState.SplashScreen = value; }
        }

        /// <summary>WPF-typed state, apart from Prop so that reading paths loads no WPF assembly.</summary>
        private static class WpfState
        {
            internal static Window MainWindow;
            internal static Page MainPage;
            internal static SplashScreen SplashScreen;
        }
    }
}
