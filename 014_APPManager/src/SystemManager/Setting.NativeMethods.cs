/*
 * Imports the Win32 SetThreadExecutionState function into the Setting control; being private, only
 * the Setting class itself can call it.
 */
using System.Management;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Setting.xaml 的互動邏輯
    /// </summary>
    public partial class Setting : UserControl
    {

        /// <summary>
        /// The native call returns the thread's previous execution-state flags, or zero if it
        /// fails.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState", CallingConvention = CallingConvention.StdCall)]
        private static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);
    }
}
