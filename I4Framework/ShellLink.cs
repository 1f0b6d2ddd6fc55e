using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace I4Framework
{
    /// <summary>A Windows shortcut (.lnk) file, read and written through the shell's IShellLink.</summary>
    public class ShellLink
    {
        /// <summary>
        /// Values are the ShowWindow codes for normal, maximized and minimized without activation.
        /// </summary>
        public enum LinkDisplayMode { edmNormal = 1, edmMaximized = 3, edmMinimized = 7 }

        /// <summary>
        /// Creating the shell's ShellLink object and casting it to IShellLinkW does a
        /// QueryInterface; every property goes through this one instance.
        /// </summary>
        private readonly IShellLinkW link = (IShellLinkW)new CShellLink();

        public ShellLink()
        {
        }

        /// <summary>Opens the shortcut file path.</summary>
        public ShellLink(string path)
        {
            ((IPersistFile)link).Load(path, 0);
        }

        public string Target
        {
            // 260 is the classic MAX_PATH; a longer target comes back cut to the buffer.
            get { StringBuilder s = new StringBuilder(260); link.GetPath(s, s.Capacity, IntPtr.Zero, 0); return s.ToString(); }
            set { link.SetPath(value); }
        }

        public string Arguments
        {
            get { StringBuilder s = new StringBuilder(1024); link.GetArguments(s, s.Capacity); return s.ToString(); }
            set { link.SetArguments(value); }
        }

        public string WorkingDirectory
        {
            get { StringBuilder s = new StringBuilder(260); link.GetWorkingDirectory(s, s.Capacity); return s.ToString(); }
            set { link.SetWorkingDirectory(value); }
        }

        public string Description
        {
            get { StringBuilder s = new StringBuilder(1024); link.GetDescription(s, s.Capacity); return s.ToString(); }
            set { link.SetDescription(value); }
        }

        public string IconPath
        {
            // The icon index is discarded here, and the setter always writes index 0.
            get { StringBuilder s = new StringBuilder(260); link.GetIconLocation(s, s.Capacity, out int _); return s.ToString(); }
            set { link.SetIconLocation(value, 0); }
        }

        public LinkDisplayMode DisplayMode
        {
            // A show command outside the three enum values is cast through unchanged.
            get { link.GetShowCmd(out int cmd); return (LinkDisplayMode)cmd; }
            set { link.SetShowCmd((int)value); }
        }

        /// <summary>Writes the shortcut to path.</summary>
        public void Save(string path)
        {
            ((IPersistFile)link).Save(path, true);
        }

        /// <summary>
        /// Class ID of the shell's ShellLink object.
        /// </summary>
        [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
        private class CShellLink
        {
        }

        /// <summary>
        /// Method order must match the IShellLinkW vtable exactly; removing or reordering the
        /// unused entries (GetIDList, hotkey, Resolve) would make every later call hit the wrong
        /// slot.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
        private interface IShellLinkW
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, int fFlags);
            void GetIDList(out IntPtr ppidl);
            void SetIDList(IntPtr pidl);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cch);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
            void GetHotkey(out short pwHotkey);
            void SetHotkey(short wHotkey);
            void GetShowCmd(out int piShowCmd);
            void SetShowCmd(int iShowCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cch, out int piIcon);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, int dwReserved);
            void Resolve(IntPtr hwnd, int fFlags);
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
        }
    }
}
