/*
 * Declares raw P/Invoke signatures for three user32 window calls and the show-command values, with
 * no wrappers, so callers pass window handles and show-command integers themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace I4Framework
{
    /// <summary>The window calls of user32 that the apps use to bring other programs' windows forward.</summary>
    public static class Win32
    {
        /// <summary>
        /// Same value as ShowWindowCommands.Normal; either can be passed as nCmdShow, the enum
        /// after an int cast.
        /// </summary>
        public const int SW_SHOWNORMAL = 1;

        public enum ShowWindowCommands
        {
            Hide = 0, Normal = 1, ShowMinimized = 2, Maximize = 3, ShowNoActivate = 4, Show = 5,
            Minimize = 6, ShowMinNoActive = 7, ShowNA = 8, Restore = 9, ShowDefault = 10, ForceMinimize = 11
        }

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
