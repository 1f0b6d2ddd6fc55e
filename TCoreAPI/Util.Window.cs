using System.Windows;
using Forms = System.Windows.Forms;

namespace TCoreAPI
{
    /// <summary>
    /// Message boxes and window placement.
    /// </summary>
    public static partial class Util
    {
        /// <summary>
        /// Asks the user to confirm, in a modal DialogWindow over owner (the main window when
        /// null), and gives the closed window: DialogResult false means No. type 4: market
        /// orders for the products named by text would go out without a market; type 5: text
        /// orders would be cancelled. Any other type shows text as it is.
        /// </summary>
        public static Window ShowDialogMessage(int type, string text, Window owner = null)
        {
            string message;
            switch (type)
            {
                case 4:
                    message = Text("DialogMessage", "4", "{0}: no market price, market orders may not fill. Continue?");
                    break;
                case 5:
                    message = Text("DialogMessage", "5", "Cancel {0} orders?");
                    break;
                default:
                    message = "{0}";
                    break;
            }
            return ShowConfirm(string.Format(message, text), owner);
        }

        /// <summary>
        /// Shows the trade server's notice for a market order on symbol (GetNoMarketTrans) and
        /// asks to go on; the closed window's DialogResult false means No.
        /// </summary>
        public static Window ShowMarketDialogMessage(string notice, Window owner, string symbol)
        {
            string name = GetSymbolName(symbol);
            return ShowConfirm(notice + System.Environment.NewLine + "(" + (name != "" ? name : symbol) + ")", owner);
        }

        static Window ShowConfirm(string text, Window owner)
        {
            DialogWindow dialog = new DialogWindow(false);
            dialog.txtBlock1.Text = text;
            Window main = Application.Current != null ? Application.Current.MainWindow : null;
            if (owner == null && main != null && main.IsLoaded)
            {
                owner = main;
            }
            if (owner != null && owner.IsLoaded)
            {
                dialog.Owner = owner;
            }
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            dialog.ShowDialog();
            return dialog;
        }

        /// <summary>
        /// Centres a window on the screen under the mouse pointer (a maximized owner may span
        /// another screen than the one the user works on).
        /// </summary>
        public static void ShowWindowInCurrentScreen(Window window)
        {
            System.Drawing.Rectangle area = Forms.Screen.FromPoint(Forms.Control.MousePosition).WorkingArea;
            double scaleX = 1, scaleY = 1;
            PresentationSource source = PresentationSource.FromVisual(window);
            if (source != null && source.CompositionTarget != null)
            {
                scaleX = source.CompositionTarget.TransformToDevice.M11;
                scaleY = source.CompositionTarget.TransformToDevice.M22;
            }
            double width = double.IsNaN(window.ActualWidth) || window.ActualWidth <= 0 ? window.Width : window.ActualWidth;
            double height = double.IsNaN(window.ActualHeight) || window.ActualHeight <= 0 ? window.Height : window.ActualHeight;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = area.Left / scaleX + (area.Width / scaleX - (double.IsNaN(width) ? 0 : width)) / 2;
            window.Top = area.Top / scaleY + (area.Height / scaleY - (double.IsNaN(height) ? 0 : height)) / 2;
        }
    }
}
