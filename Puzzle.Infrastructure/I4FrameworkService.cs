using I4Framework;
using Puzzle.Predefine.Interfaces;
using System.Diagnostics;
using static I4Framework.Define;

namespace Puzzle.Infrastructure
{
    /// <summary>
    /// The widgets' bridge to the framework host, over I4Framework's messages as the framework apps
    /// use them: an app is started by sending "appId" or "appId?arguments" to the I4_ExecApp
    /// receivers, a container app to the I4_ExecMCApp receivers; the host's receiver of those
    /// groups hands them to the launcher, which starts the process. A child window is this app
    /// started again with the child's arguments and this process's id (PID=), by which the child
    /// follows its parent.
    /// </summary>
    public class I4FrameworkService : II4FrameworkService
    {
        public void StartChildWindow(string name)
        {
            Func.SendMessage(this, MessageType.ModuleCall, name + ",PID=" + Process.GetCurrentProcess().Id, "I4_ExecApp");
        }

        public void ExecI4App(string name)
        {
            Func.SendMessage(this, MessageType.ModuleCall, name, "I4_ExecApp");
        }

        public void ExecMCApp(string exe)
        {
            Func.SendMessage(this, MessageType.ModuleCall, exe, "I4_ExecMCApp");
        }

        public string GetAppCommonProperty(string strKey, string strDefaultValue = "")
        {
            return Func.GetAppCommonProperty(strKey, strDefaultValue)?.ToString();
        }
    }
}
