using System;
using System.Runtime.InteropServices;

namespace APPManager.Helper
{
    /// <summary>
    /// The launcher's global low-level mouse hook. The launcher only ever removes it (when it
    /// locks, logs out or closes): UnSetMouseHook releases a hook if one is held.
    /// </summary>
    public static class MouseHook
    {
        private static IntPtr hookId = IntPtr.Zero;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        public static void UnSetMouseHook()
        {
            if (hookId != IntPtr.Zero)
            {
                UnhookWindowsHookEx(hookId);
                hookId = IntPtr.Zero;
            }
        }
    }
}
