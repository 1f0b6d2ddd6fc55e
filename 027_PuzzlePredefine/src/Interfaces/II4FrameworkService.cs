/*
 * Opens child windows and applications by name, and reads a common property that has a default
 * value.
 */
using System.Windows;

namespace Puzzle.Predefine.Interfaces
{
    public interface II4FrameworkService
    {
        void StartChildWindow(string name);

        void ExecI4App(string name);

        void ExecMCApp(string exe);

        string GetAppCommonProperty(string strKey, string strDefaultValue = "");
    }
}
