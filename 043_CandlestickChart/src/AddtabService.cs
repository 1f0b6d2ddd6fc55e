using System.Windows;
using Puzzle.Predefine.Interfaces;

namespace CandlestickChart
{
    /// <summary>
    /// What a widget does when a tab cannot be opened or switched in its window.
    /// </summary>
    internal static class AddtabService
    {
        /// <summary>
        /// Tells the user why, then closes the widget's window, on the UI thread.
        /// </summary>
        public static void ExitMultiWindowsTip(string message, IMdiWindow mdiWindow)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                MessageBox.Show(message);
                if (mdiWindow != null)
                {
                    mdiWindow.CloseMdiWindow();
                }
            });
        }
    }
}
